/*
 * Reads and writes rows of tcmr_cau_hinh_dich_vu, each of which links a DICH_VU_ID to a
 * DIA_PHUONG_ID at a level given by CAP. The queries join CAP 2 to TINH, CAP 3 to HUYEN and CAP 4
 * to COSOTIEMCHUNG. Single-row insert, update and delete go through Dapper, while the list insert
 * and list replace use an Oracle command inside one ReadCommitted transaction. TimKiem builds a
 * filtered, grouped, paged listing, and GetDsDichVu resolves the services for a place by falling
 * back from the CAP 4 level to CAP 3, then CAP 2, then the active catalogue. Every method opens
 * and closes its own connection, so calls share no state.
 */
using Business.CommonBusiness.DichVuVAS;
using Business.DTO;
using Dapper;
using DAL;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Business.Business
{
    /// <summary>
    /// Has no fields of its own; each method takes a fresh connection from the inherited
    /// GetDbConnection and closes it before returning.
    /// </summary>
    public class TCMRCauHinhDichVuBusiness : GenericBussiness<object>
    {
        public TCMRCauHinhDichVuBusiness() : base(null)
        {
        }

        /// <summary>
        /// Inserts one row from the BO's DIA_PHUONG_ID, CAP and DICH_VU_ID and returns Dapper's
        /// affected-row count, 1 on success. The id column is not in the column list, so its value
        /// is not set here, and database errors reach the caller unhandled.
        /// </summary>
        public async Task<int> ThemMoiCauHinhDichVu(TcmrCauHinhDichVuBO cauhinhBO)
        {
            var query = $@"INSERT
                            INTO tcmr_cau_hinh_dich_vu
                                (
                                dia_phuong_id,
                                cap,
                                dich_vu_id
                                )
                                VALUES
                                (
                                :dia_phuong_id,
                                :cap,
                                :dich_vu_id
                                )";

            var parameters = new DynamicParameters();
            parameters.Add("dia_phuong_id", cauhinhBO.DIA_PHUONG_ID);
            parameters.Add("cap", cauhinhBO.CAP);
            parameters.Add("dich_vu_id", cauhinhBO.DICH_VU_ID);

            using (var connection = GetDbConnection())
            {
                connection.Open();
                var result = await connection.ExecuteAsync(query, parameters);

                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Inserts one row per id in lsDichVuId, all with the same diaPhuongId and cap, inside one
        /// transaction so either every row is kept or none. The return value is the count from the
        /// last insert only, normally 1, not the total. With an empty list no insert runs and -1 is
        /// returned after an empty commit.
        /// </summary>
        public int ThemMoiDsCauHinhDichVu(TcmrCauHinhDichVuAddBO cauhinhBO)
        {
            // The cast throws InvalidCastException if GetDbConnection returns anything other than
            // an OracleConnection.
            using (var connection = (OracleConnection)GetDbConnection())
            {
                connection.Open();
                var command = connection.CreateCommand();
                var objTran = connection.BeginTransaction(IsolationLevel.ReadCommitted);
                // The command has to be tied to the transaction explicitly so that each insert
                // runs inside it until Commit or Rollback.
                command.Transaction = objTran;
                var rowsAffected = -1;
                try
                {
                    foreach (var dichVuId in cauhinhBO.lsDichVuId)
                    {
                        command.CommandText = $@"INSERT
                                                INTO tcmr_cau_hinh_dich_vu
                                                    (
                                                    dia_phuong_id,
                                                    cap,
                                                    dich_vu_id
                                                    )
                                                    VALUES
                                                    (
                                                    :dia_phuong_id,
                                                    :cap,
                                                    :dich_vu_id
                                                    )";
                        // The same command object is reused on every pass, so its parameters are
                        // cleared first; otherwise each pass would add another set of same-named
                        // parameters.
                        command.Parameters.Clear();
                        command.Parameters.Add(new OracleParameter("dia_phuong_id", cauhinhBO.diaPhuongId));
                        command.Parameters.Add(new OracleParameter("cap", cauhinhBO.cap));
                        command.Parameters.Add(new OracleParameter("dich_vu_id", dichVuId));
                        rowsAffected = command.ExecuteNonQuery();
                    }
                    // Reached only after every insert succeeded. For example, with three ids where
                    // the second insert breaks a constraint, control jumps to the catch and none
                    // of the three rows remain.
                    objTran.Commit();
                    connection.Close();
                }
                catch (Exception)
                {
                    // Errors are not rethrown. The caller sees only the return value, which is -1
                    // when any insert fails.
                    rowsAffected = -1;
                    objTran.Rollback();
                    connection.Close();
                }
                return rowsAffected;
            }
        }

        /// <summary>
        /// Overwrites place, level and service of the row whose TCMR_CAU_HINH_DICH_VU_ID matches.
        /// Returns 0 when no row has that id, and then nothing changes.
        /// </summary>
        public async Task<int> ChinhSuaCauHinhDichVu(TcmrCauHinhDichVuBO cauhinhBO)
        {
            var query = $@"UPDATE tcmr_cau_hinh_dich_vu
                                SET dia_phuong_id      = :dia_phuong_id,
                                  cap    = :cap,
                                  dich_vu_id        = :dich_vu_id
                                WHERE tcmr_cau_hinh_dich_vu_id    = :cau_hinh_dich_vu_id";

            var parameters = new DynamicParameters();
            parameters.Add("dia_phuong_id", cauhinhBO.DIA_PHUONG_ID);
            parameters.Add("cap", cauhinhBO.CAP);
            parameters.Add("dich_vu_id", cauhinhBO.DICH_VU_ID);
            parameters.Add("cau_hinh_dich_vu_id", cauhinhBO.TCMR_CAU_HINH_DICH_VU_ID);
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var result = await connection.ExecuteAsync(query, parameters);

                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Replaces the whole service list of one level and place. It deletes every row for that
        /// cap and diaPhuongId, then inserts one row per id in lsDichVuId, all in one transaction.
        /// If any insert fails, the rollback also undoes the delete, so the old list stays. On
        /// success the last insert's count is returned; with an empty list the delete alone is
        /// committed and -1 is returned.
        /// </summary>
        public int ChinhSuaiDsCauHinhDichVu(TcmrCauHinhDichVuAddBO cauhinhBO)
        {
            using (var connection = (OracleConnection)GetDbConnection())
            {
                connection.Open();
                var command = connection.CreateCommand();
                var objTran = connection.BeginTransaction(IsolationLevel.ReadCommitted);
                command.Transaction = objTran;
                var rowsAffected = -1;
                try
                {
                    // The delete's own row count is discarded; only the insert counts feed the
                    // return value.
                    command.CommandText = $@"DELETE FROM TCMR_CAU_HINH_DICH_VU WHERE CAP = :cap AND DIA_PHUONG_ID = :diaphuongId";
                    command.Parameters.Clear();
                    command.Parameters.Add(new OracleParameter("cap", cauhinhBO.cap));
                    command.Parameters.Add(new OracleParameter("diaphuongId", cauhinhBO.diaPhuongId));
                    command.ExecuteNonQuery();
                    foreach (var dichVuId in cauhinhBO.lsDichVuId)
                    {
                        command.CommandText = $@"INSERT
                                                INTO tcmr_cau_hinh_dich_vu
                                                    (
                                                    dia_phuong_id,
                                                    cap,
                                                    dich_vu_id
                                                    )
                                                    VALUES
                                                    (
                                                    :dia_phuong_id,
                                                    :cap,
                                                    :dich_vu_id
                                                    )";
                        command.Parameters.Clear();
                        command.Parameters.Add(new OracleParameter("dia_phuong_id", cauhinhBO.diaPhuongId));
                        command.Parameters.Add(new OracleParameter("cap", cauhinhBO.cap));
                        command.Parameters.Add(new OracleParameter("dich_vu_id", dichVuId));
                        rowsAffected = command.ExecuteNonQuery();
                    }
                    objTran.Commit();
                    connection.Close();
                }
                catch (Exception)
                {
                    rowsAffected = -1;
                    objTran.Rollback();
                    connection.Close();
                }
                return rowsAffected;
            }
        }

        

        /// <summary>
        /// Returns one page of configurations, one row per level and place, with that place's
        /// service names joined into a comma-separated string. The same filtered query text is used
        /// twice, wrapped in COUNT(*) for TotalItem and wrapped with ROW_NUMBER for the page slice,
        /// so the total and the page always use the same filters.
        /// </summary>
        public async Task<PagedList<GetTcmrCauHinhDichVuOutput>> TimKiem(GetTcmrCauHinhDichVuInput input)
        {
            //Xây những condition cho truy vấn
            var parameters = new DynamicParameters();
            #region condition
            // The CAP test sits in each LEFT JOIN's ON clause, so a row joins only the place
            // source for its own level, and the CASE columns read names and DIAPHUONGID from that
            // source. Because the joins are outer, a place with no IS_ACTIVE 0 match still
            // appears, with null names. A CAP other than 2, 3 or 4 falls into the ELSE branches,
            // which read cs columns that are joined only for CAP 4, so it gets nulls.
            var query = $@" SELECT chdv.CAP,
                                      CASE
                                        WHEN chdv.CAP = 2
                                        THEN t.TENTINH
                                        WHEN chdv.CAP = 3
                                        THEN h.TENTINH
                                        ELSE cs.TENTINH
                                      END AS TENTINH,
                                      CASE
                                        WHEN chdv.CAP = 2
                                        THEN NULL
                                        WHEN chdv.CAP = 3
                                        THEN h.TENHUYEN
                                        ELSE cs.TENHUYEN
                                      END AS TENHUYEN,
                                      CASE
                                        WHEN chdv.CAP = 4
                                        THEN cs.TENCOSO
                                        ELSE NULL
                                      END AS TENCOSO,
                                      CASE
                                        WHEN chdv.CAP = 2
                                        THEN t.TINH_ID
                                        WHEN chdv.CAP = 3
                                        THEN h.HUYEN_ID
                                        ELSE cs.COSO_ID
                                      END AS DIAPHUONGID,
                                      LISTAGG(TO_CHAR(dv.TEN_DICH_VU), ',') WITHIN GROUP (
                                    ORDER BY dv.TEN_DICH_VU) DICH_VU
                                    FROM tcmr_cau_hinh_dich_vu chdv
                                    JOIN dich_vu dv
                                    ON chdv.DICH_VU_ID = dv.DICH_VU_ID
                                    LEFT JOIN TINH t
                                    ON t.TINH_ID    = chdv.DIA_PHUONG_ID
                                    AND chdv.CAP    = 2
                                    AND t.IS_ACTIVE = 0
                                    LEFT JOIN
                                      (SELECT h.HUYEN_ID,
                                        h.TENHUYEN,
                                        t.TENTINH,
                                        t.TINH_ID
                                      FROM HUYEN h
                                      LEFT JOIN TINH t
                                      ON t.TINH_ID      = h.TINH_ID
                                      WHERE h.IS_ACTIVE = 0
                                      AND t.IS_ACTIVE   = 0
                                      ) h ON h.HUYEN_ID = chdv.DIA_PHUONG_ID
                                    AND chdv.CAP        = 3
                                    LEFT JOIN
                                      (SELECT cs.COSO_ID,
                                        cs.TENCOSO,
                                        t.TENTINH,
                                        h.TENHUYEN,
                                        t.TINH_ID,
                                        h.HUYEN_ID,
                                        cs.TEN_CO_SO_EN
                                      FROM COSOTIEMCHUNG cs
                                      LEFT JOIN TINH t
                                      ON t.TINH_ID = cs.TINH_ID
                                      LEFT JOIN HUYEN h
                                      ON h.HUYEN_ID                     = cs.HUYEN_ID
                                      AND h.IS_ACTIVE                   = 0
                                      WHERE cs.IS_ACTIVE                = 0
                                      AND t.IS_ACTIVE                   = 0
                                      ) cs ON cs.COSO_ID                = chdv.DIA_PHUONG_ID
                                    AND chdv.CAP                        = 4
                                    WHERE dv.IS_ACTIVE                  = 0 ";
            // No Cap, or a Cap of 1 or less, adds no level filter and lists all levels together. A
            // value above 1 keeps only that exact level.
            if (input.Cap.HasValue)
            {
                if (input.Cap.Value > 1)
                {
                    query += " AND TO_NUMBER(chdv.CAP) = :cap ";
                    parameters.Add("cap", input.Cap);
                }

            }
            // Place filters depend on the level: Cap 2 checks the TINH join, Cap 3 the HUYEN
            // subquery and Cap 4 the COSOTIEMCHUNG subquery. An id of -1 or lower means no filter,
            // so Cap 3 with TinhId -1 and HuyenId 5 adds only h.HUYEN_ID = 5. Without a Cap, all
            // place ids are ignored.
            if (input.Cap.HasValue)
            {
                if (input.Cap.Value == 2)
                {
                    if (input.TinhId.HasValue)
                    {
                        if (input.TinhId.Value > decimal.MinusOne)
                        {
                            query += " AND t.TINH_ID = :tinhId ";
                            parameters.Add("tinhId", input.TinhId.Value);
                        }
                    }
                }
            }
            if (input.Cap.HasValue)
            {
                if (input.Cap.Value == 3)
                {
                    if (input.TinhId.HasValue)
                    {
                        if (input.TinhId.Value > decimal.MinusOne)
                        {
                            query += " AND h.TINH_ID = :hTinhId ";
                            parameters.Add("hTinhId", input.TinhId.Value);
                        }
                    }

                    if (input.HuyenId.HasValue)
                    {
                        if (input.HuyenId.Value > decimal.MinusOne)
                        {
                            query += " AND h.HUYEN_ID = :huyenId ";
                            parameters.Add("huyenId", input.HuyenId.Value);
                        }
                    }
                }
            }
            if (input.Cap.HasValue)
            {
                if (input.Cap.Value == 4)
                {
                    if (input.TinhId.HasValue)
                    {
                        if (input.TinhId.Value > -1)
                        {
                            query += " AND cs.TINH_ID = :csTinhId ";
                            parameters.Add("csTinhId", input.TinhId.Value);
                        }
                    }
                    if (input.HuyenId.HasValue)
                    {
                        if (input.HuyenId.Value > -1)
                        {
                            query += " AND cs.HUYEN_ID = :cshuyenId ";
                            parameters.Add("csHuyenId", input.HuyenId.Value);
                        }
                    }
                    if (input.CoSoId.HasValue)
                    {
                        if (input.CoSoId.Value > -1)
                        {
                            query += " AND cs.COSO_ID = :cosoId ";
                            parameters.Add("cosoId", input.CoSoId.Value);
                        }
                    }
                }
            }
            // Case-insensitive substring match on either cs name column. Only CAP 4 rows carry cs
            // values, and INSTR on null yields null, so any non-empty TenCoSo removes every CAP 2
            // and CAP 3 row.
            if (!string.IsNullOrEmpty(input.TenCoSo))
            {
                query += " AND (INSTR(LOWER(cs.TEN_CO_SO_EN),LOWER(:tencoso1)) > 0 OR INSTR(LOWER(cs.TENCOSO),LOWER(:tencoso2)) > 0) ";
                parameters.Add("tencoso1", input.TenCoSo);
                parameters.Add("tencoso2", input.TenCoSo);

            }


            // Grouping on every name and id column of the three joins gives one row per level and
            // place, which LISTAGG then aggregates. A non-aggregated column added to the SELECT
            // must also be added here, or Oracle rejects the statement.
            query += @" GROUP BY chdv.CAP,
                                    t.TENTINH,
                                    h.TENTINH,
                                    cs.TENTINH,
                                    t.TINH_ID,
                                    h.TINH_ID,
                                    cs.TINH_ID,
                                    h.TENHUYEN,
                                    cs.TENHUYEN,
                                    h.HUYEN_ID,
                                    cs.HUYEN_ID,
                                    cs.TENCOSO,
                                    cs.COSO_ID
                                  ORDER BY chdv.CAP,
                                    t.TENTINH,
                                    h.TENTINH,
                                    cs.TENTINH,
                                    t.TINH_ID,
                                    h.TINH_ID,
                                    cs.TINH_ID,
                                    h.TENHUYEN,
                                    cs.TENHUYEN,
                                    h.HUYEN_ID,
                                    cs.HUYEN_ID,
                                    cs.TENCOSO,
                                    cs.COSO_ID ";

            #endregion
            // Numbers the grouped rows in a fixed order so a page can be cut by row number; rows
            // with the same CAP and names are ordered by DIAPHUONGID.
            var queryBuilder = string.Format("SELECT TBL.*, ROW_NUMBER() OVER(ORDER BY CAP, TENTINH, TENHUYEN, TENCOSO, DIAPHUONGID) AS ROWNO " +
                                                 "FROM ({0}) TBL ", query);
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var countTotaBulder = string.Format("SELECT COUNT(*) FROM ({0})", query);
                // The count runs before FromRn and ToRn are added, so it is given only the filter
                // parameters.
                var countTotal = await connection.QueryFirstOrDefaultAsync<int>(countTotaBulder, parameters);

                string pagedQuery = @"SELECT * FROM ( " + queryBuilder +
                                        ") WHERE RowNo >= :FromRn AND RowNo <= :ToRn ORDER BY RowNo";
                // Bounds are 1-based and inclusive: PageNumber 3 with PageSize 20 gives rows 41 to
                // 60. PageNumber 0 gives -19 to 0, so no rows come back.
                parameters.Add("FromRn", (input.PageNumber - 1) * input.PageSize + 1);
                parameters.Add("ToRn", input.PageNumber * input.PageSize);
                var rs = await connection.QueryAsync<GetTcmrCauHinhDichVuOutput>(pagedQuery, parameters);

                connection.Close();
                return new PagedList<GetTcmrCauHinhDichVuOutput>
                {
                    PageNumber = input.PageNumber,
                    PageSize = input.PageSize,
                    DataList = rs.ToList(),
                    TotalItem = countTotal
                };
            }
        }
        /// <summary>
        /// Deletes one configuration by its id and returns the number of rows removed, which is 0
        /// if the id does not exist.
        /// </summary>
        public async Task<int> DeleteByCauHinhDichVuId(decimal cauHinhDichVuId)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var query = $@"DELETE FROM TCMR_CAU_HINH_DICH_VU WHERE TCMR_CAU_HINH_DICH_VU_ID = :CauHinhDichVuId";
                var result = await connection.ExecuteAsync(query, new
                {
                    CauHinhDichVuId = cauHinhDichVuId
                });
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Removes the full service list of one level and place by matching CAP and DIA_PHUONG_ID,
        /// and returns how many rows were deleted.
        /// </summary>
        public async Task<int> DeleteCauHinhDichVu(TcmrCauHinhDichVuBO cauhinhBO)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var query = $@"DELETE FROM TCMR_CAU_HINH_DICH_VU WHERE CAP = :cap AND DIA_PHUONG_ID = :diaphuongId";
                var result = await connection.ExecuteAsync(query, new
                {
                    CAP = cauhinhBO.CAP,
                    diaphuongId = cauhinhBO.DIA_PHUONG_ID
                });
                connection.Close();
                return result;
            }
        }
        /// <summary>
        /// Lists configuration rows together with their service's MA_DICH_VU and TEN_DICH_VU,
        /// keeping only services with IS_ACTIVE 0. A CAP of 1 or less skips the level filter and a
        /// DIA_PHUONG_ID of -1 or less skips the place filter, so CAP 0 with DIA_PHUONG_ID -1
        /// returns every configuration. It runs synchronously.
        /// </summary>
        public List<TcmrCauHinhDichVuResultBO> GetCauHinhDichVu(TcmrCauHinhDichVuBO cauhinhBO)
        {
            var query = new StringBuilder();
            // The 0 is formatted into the SQL text itself rather than bound as a parameter.
            query.AppendFormat(@"SELECT chdv.*,
                                dv.MA_DICH_VU,
                                dv.TEN_DICH_VU
                                FROM tcmr_cau_hinh_dich_vu chdv
                                JOIN dich_vu dv
                                ON dv.DICH_VU_ID = chdv.DICH_VU_ID
                                WHERE dv.IS_ACTIVE = {0} ", 0);

            var parameters = new DynamicParameters();

            if (cauhinhBO.CAP > 1)
            {
                query.Append(" AND cap = :cap ");
                parameters.Add("cap", cauhinhBO.CAP);
            }

            if (cauhinhBO.DIA_PHUONG_ID > decimal.MinusOne)
            {
                query.Append(" AND dia_phuong_id = :dia_phuong_id");
                parameters.Add("dia_phuong_id", cauhinhBO.DIA_PHUONG_ID);
            }

            using (var connection = GetDbConnection())
            {
                connection.Open();

                var result = connection.Query<TcmrCauHinhDichVuResultBO>(query.ToString(), parameters).ToList();

                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Picks the services for a place by trying the most specific configured level first:
        /// CoSoId at CAP 4, then HuyenId at CAP 3, then TinhId at CAP 2. It moves on only when the
        /// previous level returned no rows, and if none yields any, it returns the active
        /// catalogue. For example, CoSoId 12 with no rows and HuyenId 4 with three services returns
        /// those three, and the CAP 2 query never runs.
        /// </summary>
        public List<DICH_VU> GetDsDichVu(SearchDichVuCauHinhBO searchBO)
        {
            List<DICH_VU> lsResult = new List<DICH_VU>();
            var queryBuilder = new StringBuilder();
            var parameters = new DynamicParameters();
            queryBuilder.AppendFormat(@"SELECT *
                                FROM dich_vu dv
                                WHERE dv.IS_ACTIVE = {0} ", 0);

            // When LoaiDichVu is 0 or less, no branch adds anything, so the id and code exclusions
            // apply only together with the type filter. TinhId 701 differs from the other cases
            // only in not excluding the three MA_DICH_VU codes.
            if (searchBO.TinhId.HasValue && searchBO.TinhId.Value > decimal.MinusOne)
            {
                if (searchBO.TinhId.Value == 701)
                {
                    //xã
                    if (searchBO.LoaiDichVu > 0)
                    {
                        queryBuilder.Append(" and dv.DICH_VU_ID not in (93, 94, 95, 96, 97, 98, 99, 100) AND dv.LOAI_DICH_VU = :loaidichvu ");
                        parameters.Add("loaidichvu", searchBO.LoaiDichVu);
                    }
                }
                else
                {
                    //để cứng lại cho nhanh
                    if (searchBO.LoaiDichVu > 0)
                    {
                        queryBuilder.Append(" and dv.DICH_VU_ID not in (93, 94, 95, 96, 97, 98, 99, 100) AND dv.MA_DICH_VU NOT IN ('TCHCM1N', 'TCHCM2N', 'TCHCM5N') AND dv.LOAI_DICH_VU = :loaidichvu ");
                        parameters.Add("loaidichvu", searchBO.LoaiDichVu);
                    }
                }
            }
            else
            {
                if (searchBO.LoaiDichVu > 0)
                {
                    queryBuilder.Append(" and dv.DICH_VU_ID not in (93, 94, 95, 96, 97, 98, 99, 100) AND dv.MA_DICH_VU NOT IN ('TCHCM1N', 'TCHCM2N', 'TCHCM5N') AND dv.LOAI_DICH_VU = :loaidichvu ");
                    parameters.Add("loaidichvu", searchBO.LoaiDichVu);
                }

            }


            // Captured before the configuration subquery is appended, so it serves as the final
            // fallback that ignores configuration.
            var queryStart = queryBuilder.ToString();

            // The subquery's parenthesis is left open here; each level branch below closes it
            // after adding its CAP and DIA_PHUONG_ID conditions.
            queryBuilder.Append(@"AND dv.DICH_VU_ID IN
                            (SELECT DICH_VU_ID FROM TCMR_CAU_HINH_DICH_VU chdv WHERE (1=1) ");
            var queryDefault = queryBuilder.ToString();

            using (var connection = GetDbConnection())
            {
                connection.Open();

                //Xét tới cơ sở 
                if (searchBO.CoSoId.HasValue)
                {
                    if (searchBO.CoSoId.Value > decimal.MinusOne)
                    {
                        // A level counts as configured only if some of its services also pass the
                        // active and type filters. A level whose rows are all filtered out falls
                        // through to the next level.
                        var query = queryDefault + " AND CAP = 4 AND DIA_PHUONG_ID = :dia_phuong_id) ORDER BY dv.TEN_DICH_VU";
                        parameters.Add("dia_phuong_id", searchBO.CoSoId.Value);
                        lsResult = connection.Query<DICH_VU>(query, parameters).ToList();
                    }
                }
                //Xét tới huyện
                if (lsResult.Count == 0)
                {
                    if (searchBO.HuyenId.HasValue)
                    {
                        if (searchBO.HuyenId.Value > decimal.MinusOne)
                        {
                            var query = queryDefault + " AND CAP = 3 AND DIA_PHUONG_ID = :dia_phuong_id) ORDER BY dv.TEN_DICH_VU";
                            // The dia_phuong_id name is reused at each level, so this value
                            // replaces any CoSoId already added under that name on the same
                            // DynamicParameters.
                            parameters.Add("dia_phuong_id", searchBO.HuyenId.Value);
                            lsResult = connection.Query<DICH_VU>(query, parameters).ToList();
                        }
                    }
                }
                //Xét tới tỉnh
                if (lsResult.Count == 0)
                {
                    if (searchBO.TinhId.HasValue)
                    {
                        if (searchBO.TinhId.Value > decimal.MinusOne)
                        {
                            var query = queryDefault + " AND CAP = 2 AND DIA_PHUONG_ID = :dia_phuong_id) ORDER BY dv.TEN_DICH_VU";
                            parameters.Add("dia_phuong_id", searchBO.TinhId.Value);
                            lsResult = connection.Query<DICH_VU>(query, parameters).ToList();
                        }
                    }
                }
                //cấu hình mặc định
                if (lsResult.Count == 0)
                {
                    // Built from queryStart, so it has no open subquery parenthesis and binds no
                    // place id.
                    var query = queryStart + " ORDER BY dv.TEN_DICH_VU";

                    // Only :loaidichvu is passed here, if that filter was added, as the query
                    // text binds nothing else.
                    var defaultParameters = new DynamicParameters();
                    if (searchBO.LoaiDichVu > 0)
                    {
                        defaultParameters.Add("loaidichvu", searchBO.LoaiDichVu);
                    }
                    lsResult = connection.Query<DICH_VU>(query, defaultParameters).ToList();
                }

                connection.Close();
                return lsResult;
            }
        }
    }
}
