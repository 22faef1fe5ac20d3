/*
 * Reads and writes rows that link a DIA_PHUONG_ID and CAP to entries of dich_vu (table
 * Tcdv_cau_hinh_dich_vu) or of TCDV_DICH_VU_PHAN_MEM (table TCDV_CH_DV_PHAN_MEM). Single-row
 * inserts, updates and deletes go through Dapper on a connection from GetDbConnection. List writes
 * open an Oracle transaction and run one INSERT per id, so a failure leaves none of that call's
 * rows. List edits first delete every row for the CAP and DIA_PHUONG_ID pair and then insert
 * inside the same transaction. The search methods build a grouped, paged query from optional
 * filters, and GetDsDichVu falls back level by level until a query returns rows.
 */
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Business.CommonBusiness.DichVuTCDV;
using Business.CommonBusiness.DichVuVAS;
using Business.DTO;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    /// <summary>
    /// Each method gets its own connection from GetDbConnection in the GenericBussiness base and
    /// disposes it, so no state is shared between calls. The list-writing methods cast that
    /// connection to OracleConnection to use OracleTransaction, so they need the Oracle provider
    /// and would throw InvalidCastException otherwise.
    /// </summary>
    public class TCDVCauHinhDichVuBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Inserts one row from the BO's DIA_PHUONG_ID, CAP and DICH_VU_ID and returns the affected
        /// count from ExecuteAsync, 1 on success. The key column Tcdv_cau_hinh_dich_vu_id, which
        /// the update and delete-by-id methods use, is not set here. Database exceptions are not
        /// caught and reach the caller.
        /// </summary>
        public async Task<int> ThemMoiCauHinhDichVu(TcdvCauHinhDichVuBO cauhinhBO)
        {
            var sqlCommand = @"INSERT
                            INTO Tcdv_cau_hinh_dich_vu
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
            // Dapper matches these names to the :name placeholders in the SQL text; the Oracle
            // colon prefix is left off when adding.
            var parameters = new DynamicParameters();
            parameters.Add("dia_phuong_id", cauhinhBO.DIA_PHUONG_ID);
            parameters.Add("cap", cauhinhBO.CAP);
            parameters.Add("dich_vu_id", cauhinhBO.DICH_VU_ID);
            using (var connection = GetDbConnection())
            {
                // The using block disposes the connection even if ExecuteAsync throws, so the
                // explicit Close below runs only on the success path.
                connection.Open();
                var res = await
                    connection.ExecuteAsync(sqlCommand, parameters);
                connection.Close();
                return res;
            }
        }
        /// <summary>
        /// Inserts one row per id in lsDichVuId, all sharing diaPhuongId and cap, inside one
        /// ReadCommitted transaction. Returns the affected count of the last INSERT, which is 1, or
        /// -1 when any statement fails and everything is rolled back. With an empty lsDichVuId no
        /// insert runs, the commit still happens and -1 is returned, so -1 covers that case as well
        /// as failure.
        /// </summary>
        public int ThemMoiDsCauHinhDichVu(TcdvCauHinhDichVuAddBO cauhinhBO)
        {
            using (OracleConnection _conn = (OracleConnection)GetDbConnection())
            {
                _conn.Open();
                OracleCommand _cmd = _conn.CreateCommand();
                // Assigned to the command so that every statement in the loop runs under this one
                // transaction and is undone together by the rollback.
                OracleTransaction _txn = _conn.BeginTransaction(IsolationLevel.ReadCommitted);
                _cmd.Transaction = _txn;
                int res = -1;
                try
                {
                    // A null lsDichVuId throws inside the try, so that case also ends in rollback
                    // and -1.
                    foreach (var dvId in cauhinhBO.lsDichVuId)
                    {
                        // The same text is set on every pass; only the parameter values change
                        // between ids.
                        _cmd.CommandText = @"INSERT
                                                INTO Tcdv_cau_hinh_dich_vu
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
                        // Cleared on each pass so the command holds exactly three parameters;
                        // without it the collection would grow by three per id.
                        _cmd.Parameters.Clear();
                        // ODP.NET binds by position unless BindByName is set, so these Adds must
                        // stay in placeholder order: dia_phuong_id, cap, dich_vu_id.
                        _cmd.Parameters.Add(new OracleParameter("dia_phuong_id", cauhinhBO.diaPhuongId));
                        _cmd.Parameters.Add(new OracleParameter("cap", cauhinhBO.cap));
                        _cmd.Parameters.Add(new OracleParameter("dich_vu_id", dvId));
                        // Overwritten on every pass, so after the loop res holds only the last
                        // statement's count, not the total for the list.
                        res = _cmd.ExecuteNonQuery();
                    }
                    // Commits only after every id is inserted; for ids 5, 7 and 9, a failure on 9
                    // also undoes the rows for 5 and 7.
                    _txn.Commit();
                    _conn.Close();
                }
                catch (Exception)
                {
                    // Reset because res may already hold 1 from an id inserted before the failing
                    // one.
                    res = -1;
                    // The exception is swallowed after the rollback; the caller only sees -1 and
                    // gets no error detail.
                    _txn.Rollback();
                    _conn.Close();
                }
                return res;
            }
        }

        /// <summary>
        /// Same flow as ThemMoiDsCauHinhDichVu, but writes to TCDV_CH_DV_PHAN_MEM with each id
        /// stored in DICH_VU_PHAN_MEM_ID. Return values follow the same rules: the last count on
        /// success, -1 on failure or an empty list.
        /// </summary>
        public int ThemMoiDsCauHinhDichVuPhanMem(TcdvCauHinhDichVuAddBO cauhinhBO)
        {
            using (OracleConnection _conn = (OracleConnection)GetDbConnection())
            {
                _conn.Open();
                OracleCommand _cmd = _conn.CreateCommand();
                OracleTransaction _txn = _conn.BeginTransaction(IsolationLevel.ReadCommitted);
                _cmd.Transaction = _txn;
                int res = -1;
                try
                {
                    foreach (var dvId in cauhinhBO.lsDichVuId)
                    {
                        _cmd.CommandText = @"INSERT
                                                INTO TCDV_CH_DV_PHAN_MEM
                                                    (
                                                    dia_phuong_id,
                                                    cap,
                                                    DICH_VU_PHAN_MEM_ID
                                                    )
                                                    VALUES
                                                    (
                                                    :dia_phuong_id,
                                                    :cap,
                                                    :DICH_VU_PHAN_MEM_ID
                                                    )";
                        // Cleared on each pass so only the three parameters for the current id are
                        // bound.
                        _cmd.Parameters.Clear();
                        // Added in placeholder order, dia_phuong_id, cap, DICH_VU_PHAN_MEM_ID,
                        // which matters under positional binding.
                        _cmd.Parameters.Add(new OracleParameter("dia_phuong_id", cauhinhBO.diaPhuongId));
                        _cmd.Parameters.Add(new OracleParameter("cap", cauhinhBO.cap));
                        _cmd.Parameters.Add(new OracleParameter("DICH_VU_PHAN_MEM_ID", dvId));
                        res = _cmd.ExecuteNonQuery();
                    }
                    _txn.Commit();
                    _conn.Close();
                }
                catch (Exception)
                {
                    // Reset because an earlier id may already have set res to 1; the exception
                    // itself is swallowed after the rollback.
                    res = -1;
                    _txn.Rollback();
                    _conn.Close();
                }
                return res;
            }
        }

        /// <summary>
        /// Updates the row whose Tcdv_cau_hinh_dich_vu_id equals the BO's Tcdv_CAU_HINH_DICH_VU_ID
        /// and overwrites all three columns. Returns 0 when no row has that id, so a missing row
        /// can be detected by the count. Exceptions are not caught here.
        /// </summary>
        public async Task<int> ChinhSuaCauHinhDichVu(TcdvCauHinhDichVuBO cauhinhBO)
        {
            var sqlCommand = @"UPDATE Tcdv_cau_hinh_dich_vu
                                SET dia_phuong_id      = :dia_phuong_id,
                                  cap    = :cap,
                                  dich_vu_id        = :dich_vu_id
                                WHERE Tcdv_cau_hinh_dich_vu_id    = :cau_hinh_dich_vu_id";
            var parameters = new DynamicParameters();
            parameters.Add("dia_phuong_id", cauhinhBO.DIA_PHUONG_ID);
            parameters.Add("cap", cauhinhBO.CAP);
            parameters.Add("dich_vu_id", cauhinhBO.DICH_VU_ID);
            // The placeholder is named cau_hinh_dich_vu_id while the column is
            // Tcdv_cau_hinh_dich_vu_id; Dapper matches on the placeholder name, so this Add must
            // keep that name.
            parameters.Add("cau_hinh_dich_vu_id", cauhinhBO.Tcdv_CAU_HINH_DICH_VU_ID);
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var res = await
                    connection.ExecuteAsync(sqlCommand, parameters);
                connection.Close();
                return res;
            }
        }

        /// <summary>
        /// Replaces the whole dich_vu set for one cap and diaPhuongId: deletes the existing rows,
        /// then inserts one per id in lsDichVuId, all in one transaction. If any insert fails, the
        /// rollback also restores the deleted rows. With an empty list the rows are deleted, the
        /// commit runs, and -1 is returned, so that call leaves the pair with no rows.
        /// </summary>
        public int ChinhSuaiDsCauHinhDichVu(TcdvCauHinhDichVuAddBO cauhinhBO)
        {
            using (OracleConnection _conn = (OracleConnection)GetDbConnection())
            {
                _conn.Open();
                OracleCommand _cmd = _conn.CreateCommand();
                OracleTransaction _txn = _conn.BeginTransaction(IsolationLevel.ReadCommitted);
                _cmd.Transaction = _txn;
                int res = -1;
                try
                {
                    // Deletes by the CAP and DIA_PHUONG_ID pair rather than by key, so rows for
                    // other pairs, and rows in TCDV_CH_DV_PHAN_MEM, are untouched.
                    _cmd.CommandText = @"DELETE FROM Tcdv_CAU_HINH_DICH_VU WHERE CAP = :cap AND DIA_PHUONG_ID = :diaphuongId";
                    _cmd.Parameters.Clear();
                    // Added in placeholder order, cap then diaphuongId, which matters under
                    // positional binding.
                    _cmd.Parameters.Add(new OracleParameter("cap", cauhinhBO.cap));
                    _cmd.Parameters.Add(new OracleParameter("diaphuongId", cauhinhBO.diaPhuongId));
                    // The delete count is discarded; the returned res reflects only the inserts.
                    _cmd.ExecuteNonQuery();

                    foreach (var dvId in cauhinhBO.lsDichVuId)
                    {
                        // The command text is switched from the DELETE to the INSERT on the first
                        // pass and reset to the same INSERT on the later passes.
                        _cmd.CommandText = @"INSERT
                                                INTO Tcdv_cau_hinh_dich_vu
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
                        // Clears the two DELETE parameters before the first insert, and the
                        // previous id's three parameters after that.
                        _cmd.Parameters.Clear();
                        _cmd.Parameters.Add(new OracleParameter("dia_phuong_id", cauhinhBO.diaPhuongId));
                        _cmd.Parameters.Add(new OracleParameter("cap", cauhinhBO.cap));
                        _cmd.Parameters.Add(new OracleParameter("dich_vu_id", dvId));
                        res = _cmd.ExecuteNonQuery();
                    }
                    // The delete and the inserts become visible to other sessions together at
                    // commit; under ReadCommitted, other readers see the old set until then.
                    _txn.Commit();
                    _conn.Close();
                }
                catch (Exception)
                {
                    // Reset because res may hold 1 from an insert that ran before the failure; the
                    // rollback undoes the delete as well.
                    res = -1;
                    _txn.Rollback();
                    _conn.Close();
                }
                return res;
            }
        }

        /// <summary>
        /// Same replace-all flow as ChinhSuaiDsCauHinhDichVu, applied to TCDV_CH_DV_PHAN_MEM and
        /// its DICH_VU_PHAN_MEM_ID column, with the same return rules.
        /// </summary>
        public int ChinhSuaiDsCauHinhDichVuPhanMem(TcdvCauHinhDichVuAddBO cauhinhBO)
        {
            using (OracleConnection _conn = (OracleConnection)GetDbConnection())
            {
                _conn.Open();
                OracleCommand _cmd = _conn.CreateCommand();
                OracleTransaction _txn = _conn.BeginTransaction(IsolationLevel.ReadCommitted);
                _cmd.Transaction = _txn;
                int res = -1;
                try
                {
                    // Removes every TCDV_CH_DV_PHAN_MEM row for the pair before the new list is
                    // written; Tcdv_CAU_HINH_DICH_VU is not touched.
                    _cmd.CommandText = @"DELETE FROM TCDV_CH_DV_PHAN_MEM WHERE CAP = :cap AND DIA_PHUONG_ID = :diaphuongId";
                    _cmd.Parameters.Clear();
                    _cmd.Parameters.Add(new OracleParameter("cap", cauhinhBO.cap));
                    _cmd.Parameters.Add(new OracleParameter("diaphuongId", cauhinhBO.diaPhuongId));
                    _cmd.ExecuteNonQuery();

                    foreach (var dvId in cauhinhBO.lsDichVuId)
                    {
                        _cmd.CommandText = @"INSERT
                                                INTO TCDV_CH_DV_PHAN_MEM
                                                    (
                                                    dia_phuong_id,
                                                    cap,
                                                    DICH_VU_PHAN_MEM_ID
                                                    )
                                                    VALUES
                                                    (
                                                    :dia_phuong_id,
                                                    :cap,
                                                    :DICH_VU_PHAN_MEM_ID
                                                    )";
                        // Clears the previous parameters so the three below are the only ones
                        // bound, in placeholder order.
                        _cmd.Parameters.Clear();
                        _cmd.Parameters.Add(new OracleParameter("dia_phuong_id", cauhinhBO.diaPhuongId));
                        _cmd.Parameters.Add(new OracleParameter("cap", cauhinhBO.cap));
                        _cmd.Parameters.Add(new OracleParameter("DICH_VU_PHAN_MEM_ID", dvId));
                        res = _cmd.ExecuteNonQuery();
                    }
                    _txn.Commit();
                    _conn.Close();
                }
                catch (Exception)
                {
                    // On failure the rollback restores the rows deleted above, and only -1 reaches
                    // the caller.
                    res = -1;
                    _txn.Rollback();
                    _conn.Close();
                }
                return res;
            }
        }

        /// <summary>
        /// Pages rows from Tcdv_cau_hinh_dich_vu, one per CAP and DIA_PHUONG_ID, with the names of
        /// the linked active dich_vu entries joined by commas in DICH_VU. The filter text and its
        /// parameters grow together. The grouped query is then wrapped twice, once for ROW_NUMBER
        /// paging and once for COUNT, and both run on one connection with the same parameter set.
        /// Returns the page plus TotalItem, the number of grouped rows before paging.
        /// </summary>
        public async Task<PagedList<GetTcdvCauHinhDichVuOutput>> TimKiem(GetTcdvCauHinhDichVuInput input)
        {
            StringBuilder queryBuilder = new StringBuilder();
            var parameters = new DynamicParameters();

            // AppendFormat writes 0 into each {0}, so the text holds IS_ACTIVE = 0 checks rather
            // than bind variables. Each CASE reads the join for chdv.CAP: TINH for 2, the HUYEN
            // subquery for 3, the COSOTIEMCHUNG subquery otherwise. Every join repeats its CAP
            // test, so only one can match a row. The joins are LEFT, so a row whose TINH, HUYEN or
            // COSOTIEMCHUNG entry is inactive still appears with null names. A CAP outside 2 to 4
            // takes the ELSE branches, which read null cs columns.
            queryBuilder.AppendFormat(@"SELECT chdv.CAP,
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
                                    FROM tcdv_cau_hinh_dich_vu chdv
                                    JOIN dich_vu dv
                                    ON chdv.DICH_VU_ID = dv.DICH_VU_ID
                                    LEFT JOIN TINH t
                                    ON t.TINH_ID    = chdv.DIA_PHUONG_ID
                                    AND chdv.CAP    = 2
                                    AND t.IS_ACTIVE = {0}
                                    LEFT JOIN
                                      (SELECT h.HUYEN_ID,
                                        h.TENHUYEN,
                                        t.TENTINH,
                                        t.TINH_ID
                                      FROM HUYEN h
                                      LEFT JOIN TINH t
                                      ON t.TINH_ID      = h.TINH_ID
                                      WHERE h.IS_ACTIVE = {0}
                                      AND t.IS_ACTIVE   = {0}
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
                                      AND h.IS_ACTIVE                   = {0}
                                      WHERE cs.IS_ACTIVE                = {0}
                                      AND t.IS_ACTIVE                   = {0}
                                      ) cs ON cs.COSO_ID                = chdv.DIA_PHUONG_ID
                                    AND chdv.CAP                        = 4
                                    WHERE dv.IS_ACTIVE                  = {0} ", (short)0);

            // Cap null or 1 or below adds no level filter, so all levels are listed; TO_NUMBER
            // converts CAP before the compare.
            if (input.Cap != null)
                if (input.Cap.Value > 1)
                {
                    queryBuilder.Append("AND TO_NUMBER(chdv.CAP) = :cap ");
                    parameters.Add("cap", input.Cap);
                }

            // Without Cap set, TinhId, HuyenId and CoSoId are all ignored. For Cap 2 only TinhId
            // applies, checked against the TINH join; null or -1 means no filter.
            if (input.Cap != null)
                if (input.Cap.Value == 2)
                {
                    if (input.TinhId != null)
                        if (input.TinhId.Value > -1)
                        {
                            queryBuilder.Append("AND t.TINH_ID = :tinhId ");
                            parameters.Add("tinhId", input.TinhId.Value);
                        }
                }

            // For Cap 3 the filters read the HUYEN subquery's own TINH_ID and HUYEN_ID, so TinhId
            // selects the HUYEN rows belonging to that TINH, and both ids combine with AND.
            if (input.Cap != null)
                if (input.Cap.Value == 3)
                {
                    if (input.TinhId != null)
                        if (input.TinhId.Value > -1)
                        {
                            queryBuilder.Append("AND h.TINH_ID = :hTinhId ");
                            parameters.Add("hTinhId", input.TinhId.Value);
                        }
                    if (input.HuyenId != null)
                        if (input.HuyenId.Value > -1)
                        {
                            queryBuilder.Append("AND h.HUYEN_ID = :huyenId ");
                            parameters.Add("huyenId", input.HuyenId.Value);
                        }
                }

            // For Cap 4 all three ids narrow the COSOTIEMCHUNG subquery and combine with AND, so a
            // HuyenId that does not belong to the given TinhId returns no rows.
            if (input.Cap != null)
                if (input.Cap.Value == 4)
                {
                    if (input.TinhId != null)
                        if (input.TinhId.Value > -1)
                        {
                            queryBuilder.Append("AND cs.TINH_ID = :csTinhId ");
                            parameters.Add("csTinhId", input.TinhId.Value);
                        }
                    if (input.HuyenId != null)
                        if (input.HuyenId.Value > -1)
                        {
                            queryBuilder.Append("AND cs.HUYEN_ID = :cshuyenId ");
                            parameters.Add("csHuyenId", input.HuyenId.Value);
                        }
                    if (input.CoSoId != null)
                        if (input.CoSoId.Value > -1)
                        {
                            queryBuilder.Append("AND cs.COSO_ID = :cosoId ");
                            parameters.Add("cosoId", input.CoSoId.Value);
                        }
                }

            // Case-insensitive substring match on TEN_CO_SO_EN or TENCOSO. Both come from the cs
            // join, which is null for rows whose CAP is not 4, and INSTR on null yields null, so a
            // non-empty TenCoSo drops every row that is not CAP 4. The value is bound twice, once
            // per placeholder name.
            if (!string.IsNullOrEmpty(input.TenCoSo))
            {
                queryBuilder.Append("AND (INSTR(LOWER(cs.TEN_CO_SO_EN),LOWER(:tencoso1)) > 0 OR INSTR(LOWER(cs.TENCOSO),LOWER(:tencoso2)) > 0) ");
                parameters.Add("tencoso1", input.TenCoSo);
                parameters.Add("tencoso2", input.TenCoSo);
            }

            // Groups by every name and id column of the three joins, so LISTAGG yields one DICH_VU
            // string per CAP and DIA_PHUONG_ID. The final row order comes from ROWNO in the outer
            // query, not from this ORDER BY.
            queryBuilder.Append(@"GROUP BY chdv.CAP,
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
                                    cs.COSO_ID ");

            // paging processing.
            StringBuilder pagedQueryBuilder = new StringBuilder();
            // ROW_NUMBER numbers the grouped rows from 1 in CAP, TENTINH, TENHUYEN, TENCOSO,
            // DIAPHUONGID order; the outer query then keeps one page of those numbers.
            pagedQueryBuilder.AppendFormat(@"SELECT TBL.*,
                                        ROW_NUMBER() OVER(ORDER BY CAP, TENTINH, TENHUYEN, TENCOSO, DIAPHUONGID) AS ROWNO 
                                        FROM ({0}) TBL", queryBuilder.ToString());

            StringBuilder countQueryBuilder = new StringBuilder();
            // Counts the same grouped rows without paging; this is TotalItem.
            countQueryBuilder.AppendFormat(@"SELECT COUNT(*)
                                            FROM ({0})", queryBuilder.ToString());

            // Both bounds are inclusive, and ORDER BY RowNo keeps the page in numbered order.
            var query = "SELECT * FROM (" + pagedQueryBuilder.ToString() + ") WHERE RowNo >= :FromRn AND RowNo <= :ToRn ORDER BY RowNo";

            // PageNumber is 1-based: PageNumber 3 with PageSize 10 gives FromRn 21 and ToRn 30.
            // PageNumber 0 gives FromRn -9 and ToRn 0, which no row number reaches, so the page is
            // empty.
            parameters.Add("FromRn", ((input.PageNumber - 1) * input.PageSize) + 1);
            parameters.Add("ToRn", input.PageNumber * input.PageSize);


            // execute
            using (var connection = GetDbConnection())
            {
                connection.Open();

                // The page and the count share one parameter set, so the count applies exactly the
                // same filters as the page.
                IEnumerable<GetTcdvCauHinhDichVuOutput> dataList = await connection.QueryAsync<GetTcdvCauHinhDichVuOutput>(query, parameters);

                // COUNT(*) always returns one row; QueryFirstOrDefaultAsync would give 0 if none
                // came back.
                int totalItem = await connection.QueryFirstOrDefaultAsync<int>(countQueryBuilder.ToString(), parameters);

                connection.Close();

                return new PagedList<GetTcdvCauHinhDichVuOutput>()
                {
                    PageNumber = input.PageNumber,
                    PageSize = input.PageSize,
                    DataList = dataList.ToList(),
                    TotalItem = totalItem
                };
            }
        }

        /// <summary>
        /// Same search and paging as TimKiem, but over TCDV_CH_DV_PHAN_MEM joined to
        /// TCDV_DICH_VU_PHAN_MEM by DICH_VU_PHAN_MEM_ID, so DICH_VU lists names from that table.
        /// </summary>
        public async Task<PagedList<GetTcdvCauHinhDichVuOutput>> TimKiemGoiDVPhanMem(GetTcdvCauHinhDichVuInput input)
        {
            StringBuilder queryBuilder = new StringBuilder();
            var parameters = new DynamicParameters();

            // Same CASE and join layout as in TimKiem: the join used for a row follows its CAP,
            // and IS_ACTIVE = 0 is written into the text by AppendFormat.
            queryBuilder.AppendFormat(@"SELECT chdv.CAP,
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
                                    FROM TCDV_CH_DV_PHAN_MEM chdv
                                    JOIN TCDV_DICH_VU_PHAN_MEM dv
                                    ON chdv.DICH_VU_PHAN_MEM_ID = dv.TCDV_DICH_VU_PHAN_MEM_ID
                                    LEFT JOIN TINH t
                                    ON t.TINH_ID    = chdv.DIA_PHUONG_ID
                                    AND chdv.CAP    = 2
                                    AND t.IS_ACTIVE = {0}
                                    LEFT JOIN
                                      (SELECT h.HUYEN_ID,
                                        h.TENHUYEN,
                                        t.TENTINH,
                                        t.TINH_ID
                                      FROM HUYEN h
                                      LEFT JOIN TINH t
                                      ON t.TINH_ID      = h.TINH_ID
                                      WHERE h.IS_ACTIVE = {0}
                                      AND t.IS_ACTIVE   = {0}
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
                                      AND h.IS_ACTIVE                   = {0}
                                      WHERE cs.IS_ACTIVE                = {0}
                                      AND t.IS_ACTIVE                   = {0}
                                      ) cs ON cs.COSO_ID                = chdv.DIA_PHUONG_ID
                                    AND chdv.CAP                        = 4
                                    WHERE dv.IS_ACTIVE                  = {0} ", (short)0);

            // CAP is compared here without the TO_NUMBER used in TimKiem; Cap null or 1 or below
            // still means all levels.
            if (input.Cap != null)
                if (input.Cap.Value > 1)
                {
                    queryBuilder.Append("AND chdv.CAP = :cap ");
                    parameters.Add("cap", input.Cap);
                }

            // TinhId, HuyenId and CoSoId apply only for the matching Cap, as in TimKiem; a value
            // of -1 or null skips each one.
            if (input.Cap != null)
                if (input.Cap.Value == 2)
                {
                    if (input.TinhId != null)
                        if (input.TinhId.Value > -1)
                        {
                            queryBuilder.Append("AND t.TINH_ID = :tinhId ");
                            parameters.Add("tinhId", input.TinhId.Value);
                        }
                }

            if (input.Cap != null)
                if (input.Cap.Value == 3)
                {
                    if (input.TinhId != null)
                        if (input.TinhId.Value > -1)
                        {
                            queryBuilder.Append("AND h.TINH_ID = :hTinhId ");
                            parameters.Add("hTinhId", input.TinhId.Value);
                        }
                    if (input.HuyenId != null)
                        if (input.HuyenId.Value > -1)
                        {
                            queryBuilder.Append("AND h.HUYEN_ID = :huyenId ");
                            parameters.Add("huyenId", input.HuyenId.Value);
                        }
                }

            // For Cap 4 the three ids combine with AND against the COSOTIEMCHUNG subquery.
            if (input.Cap != null)
                if (input.Cap.Value == 4)
                {
                    if (input.TinhId != null)
                        if (input.TinhId.Value > -1)
                        {
                            queryBuilder.Append("AND cs.TINH_ID = :csTinhId ");
                            parameters.Add("csTinhId", input.TinhId.Value);
                        }
                    if (input.HuyenId != null)
                        if (input.HuyenId.Value > -1)
                        {
                            queryBuilder.Append("AND cs.HUYEN_ID = :cshuyenId ");
                            parameters.Add("csHuyenId", input.HuyenId.Value);
                        }
                    if (input.CoSoId != null)
                        if (input.CoSoId.Value > -1)
                        {
                            queryBuilder.Append("AND cs.COSO_ID = :cosoId ");
                            parameters.Add("cosoId", input.CoSoId.Value);
                        }
                }

            // As in TimKiem, a non-empty TenCoSo keeps only CAP 4 rows, since the cs columns are
            // null for the others.
            if (!string.IsNullOrEmpty(input.TenCoSo))
            {
                queryBuilder.Append("AND (INSTR(LOWER(cs.TEN_CO_SO_EN),LOWER(:tencoso1)) > 0 OR INSTR(LOWER(cs.TENCOSO),LOWER(:tencoso2)) > 0) ");
                parameters.Add("tencoso1", input.TenCoSo);
                parameters.Add("tencoso2", input.TenCoSo);
            }

            queryBuilder.Append(@"GROUP BY chdv.CAP,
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
                                    cs.COSO_ID ");

            // paging processing.
            StringBuilder pagedQueryBuilder = new StringBuilder();
            // Numbers the grouped rows from 1 so the outer query can cut out one page.
            pagedQueryBuilder.AppendFormat(@"SELECT TBL.*,
                                        ROW_NUMBER() OVER(ORDER BY CAP, TENTINH, TENHUYEN, TENCOSO, DIAPHUONGID) AS ROWNO 
                                        FROM ({0}) TBL", queryBuilder.ToString());

            StringBuilder countQueryBuilder = new StringBuilder();
            countQueryBuilder.AppendFormat(@"SELECT COUNT(*)
                                            FROM ({0})", queryBuilder.ToString());

            // PageNumber 1 with PageSize 20 gives FromRn 1 and ToRn 20, so rows 1 to 20 inclusive.
            var query = "SELECT * FROM (" + pagedQueryBuilder.ToString() + ") WHERE RowNo >= :FromRn AND RowNo <= :ToRn ORDER BY RowNo";

            parameters.Add("FromRn", ((input.PageNumber - 1) * input.PageSize) + 1);
            parameters.Add("ToRn", input.PageNumber * input.PageSize);


            // execute
            using (var connection = GetDbConnection())
            {
                connection.Open();

                IEnumerable<GetTcdvCauHinhDichVuOutput> dataList = await connection.QueryAsync<GetTcdvCauHinhDichVuOutput>(query, parameters);

                // Runs on the same open connection and parameter set as the page query, so
                // TotalItem counts the same filtered rows.
                int totalItem = await connection.QueryFirstOrDefaultAsync<int>(countQueryBuilder.ToString(), parameters);

                connection.Close();

                return new PagedList<GetTcdvCauHinhDichVuOutput>()
                {
                    PageNumber = input.PageNumber,
                    PageSize = input.PageSize,
                    DataList = dataList.ToList(),
                    TotalItem = totalItem
                };
            }
        }

        /// <summary>
        /// Deletes one Tcdv_CAU_HINH_DICH_VU row by key and returns the count, 0 when no row has
        /// that id; TCDV_CH_DV_PHAN_MEM is not touched.
        /// </summary>
        public async Task<int> DeleteByCauHinhDichVuId(decimal cauHinhDichVuId)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var sqlCommand = @"DELETE FROM Tcdv_CAU_HINH_DICH_VU WHERE Tcdv_CAU_HINH_DICH_VU_ID = :CauHinhDichVuId";
                var res = await connection.ExecuteAsync(sqlCommand, new { CauHinhDichVuId = cauHinhDichVuId });
                connection.Close();
                return res;
            }
        }

        /// <summary>
        /// Deletes every Tcdv_CAU_HINH_DICH_VU row for the BO's CAP and DIA_PHUONG_ID pair; other
        /// BO fields are ignored. No transaction is opened, and the count of removed rows is
        /// returned.
        /// </summary>
        public async Task<int> DeleteCauHinhDichVu(TcdvCauHinhDichVuBO cauhinhBO)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var sqlCommand = @"DELETE FROM Tcdv_CAU_HINH_DICH_VU WHERE CAP = :cap AND DIA_PHUONG_ID = :diaphuongId";
                var res = await connection.ExecuteAsync(sqlCommand, new { cap = cauhinhBO.CAP, diaphuongId = cauhinhBO.DIA_PHUONG_ID });
                connection.Close();
                return res;
            }
        }

        /// <summary>
        /// Same pair-based delete as DeleteCauHinhDichVu, applied to TCDV_CH_DV_PHAN_MEM only.
        /// </summary>
        public async Task<int> DeleteCauHinhDichVuPhanMem(TcdvCauHinhDichVuBO cauhinhBO)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var sqlCommand = @"DELETE FROM TCDV_CH_DV_PHAN_MEM WHERE CAP = :cap AND DIA_PHUONG_ID = :diaphuongId";
                var res = await connection.ExecuteAsync(sqlCommand, new { cap = cauhinhBO.CAP, diaphuongId = cauhinhBO.DIA_PHUONG_ID });
                connection.Close();
                return res;
            }
        }

        /// <summary>
        /// Lists Tcdv_cau_hinh_dich_vu rows with the linked MA_DICH_VU and TEN_DICH_VU, for active
        /// dich_vu entries only, and runs synchronously. CAP 1 or lower and DIA_PHUONG_ID -1 or
        /// lower each drop their own filter, so a BO with CAP 0 and DIA_PHUONG_ID -1 returns every
        /// row for active entries.
        /// </summary>
        public List<TcdvCauHinhDichVuResultBO> GetCauHinhDichVu(TcdvCauHinhDichVuBO cauhinhBO)
        {
            var queryBuilder = new StringBuilder();
            queryBuilder.AppendFormat(@"SELECT chdv.*,
                                dv.MA_DICH_VU,
                                dv.TEN_DICH_VU
                                FROM Tcdv_cau_hinh_dich_vu chdv
                                JOIN dich_vu dv
                                ON dv.DICH_VU_ID = chdv.DICH_VU_ID
                                WHERE dv.IS_ACTIVE = {0} ", (short)0);

            var parameters = new DynamicParameters();
            // CAP 3 with DIA_PHUONG_ID 12 adds both conditions; CAP 1 with DIA_PHUONG_ID 12 adds
            // only the DIA_PHUONG_ID condition.
            if (cauhinhBO.CAP > 1)
            {
                queryBuilder.Append(" AND cap = :cap ");
                parameters.Add("cap", cauhinhBO.CAP);
            }

            if (cauhinhBO.DIA_PHUONG_ID > -1)
            {
                queryBuilder.Append(" AND dia_phuong_id = :dia_phuong_id");
                parameters.Add("dia_phuong_id", cauhinhBO.DIA_PHUONG_ID);

            }
            using (var connection = GetDbConnection())
            {
                connection.Open();

                // With buffered set to true, Dapper reads every row before returning, so the list
                // is complete before the connection closes.
                var dataList = connection.Query<TcdvCauHinhDichVuResultBO>(queryBuilder.ToString(), parameters, null, true, null, null).ToList();

                connection.Close();

                return dataList;
            }
        }

        /// <summary>
        /// Same lookup as GetCauHinhDichVu over TCDV_CH_DV_PHAN_MEM and TCDV_DICH_VU_PHAN_MEM;
        /// MA_DICH_VU and TEN_DICH_VU come from that table.
        /// </summary>
        public List<TcdvCauHinhDichVuResultBO> GetCauHinhGoiDichVuPhanMem(TcdvCauHinhDichVuBO cauhinhBO)
        {
            var queryBuilder = new StringBuilder();
            queryBuilder.AppendFormat(@"SELECT chdv.*,
                                dv.MA_DICH_VU,
                                dv.TEN_DICH_VU
                                FROM TCDV_CH_DV_PHAN_MEM chdv
                                JOIN TCDV_DICH_VU_PHAN_MEM dv
                                ON dv.TCDV_DICH_VU_PHAN_MEM_ID = chdv.DICH_VU_PHAN_MEM_ID
                                WHERE dv.IS_ACTIVE = {0} ", (short)0);

            var parameters = new DynamicParameters();
            // CAP and DIA_PHUONG_ID filters follow the same thresholds as GetCauHinhDichVu: above
            // 1 and above -1.
            if (cauhinhBO.CAP > 1)
            {
                queryBuilder.Append(" AND cap = :cap ");
                parameters.Add("cap", cauhinhBO.CAP);
            }

            if (cauhinhBO.DIA_PHUONG_ID > -1)
            {
                queryBuilder.Append(" AND dia_phuong_id = :dia_phuong_id");
                parameters.Add("dia_phuong_id", cauhinhBO.DIA_PHUONG_ID);

            }
            using (var connection = GetDbConnection())
            {
                connection.Open();

                // Buffered, so all rows are in memory before Close.
                var dataList = connection.Query<TcdvCauHinhDichVuResultBO>(queryBuilder.ToString(), parameters, null, true, null, null).ToList();

                connection.Close();

                return dataList;
            }
        }


        /// <summary>
        /// Returns active dich_vu entries, optionally of one LOAI_DICH_VU, set for the most
        /// specific level given: CAP 4 rows for CoSoId, else CAP 3 for HuyenId, else CAP 2 for
        /// TinhId, and if none yields rows, all active entries of that type. For example, CoSoId 40
        /// with no CAP 4 rows and HuyenId 7 with rows returns the CAP 3 list for 7 and never
        /// queries TinhId. All queries share one connection.
        /// </summary>
        public List<Model.TCMR.DICH_VU> GetDsDichVu(SearchDichVuCauHinhBO searchBO)
        {
            var lstDichVu = new List<Model.TCMR.DICH_VU>();
            var queryBuilder = new StringBuilder();
            var parameters = new DynamicParameters();
            queryBuilder.AppendFormat(@"SELECT *
                                FROM dich_vu dv
                                WHERE dv.IS_ACTIVE = {0} ", (short)0);

            // LoaiDichVu of 0 or below means any type.
            if (searchBO.LoaiDichVu > 0)
            {
                queryBuilder.Append(" AND dv.LOAI_DICH_VU = :loaidichvu ");
                parameters.Add("loaidichvu", searchBO.LoaiDichVu);
            }

            // Saved before the subquery is opened, for use by the final fallback query.
            var commandWithoutWhere = queryBuilder.ToString();
            // Leaves the IN subquery open; each level branch appends its CAP and DIA_PHUONG_ID
            // test plus the closing parenthesis, and (1=1) lets those tests begin with AND.
            queryBuilder.Append(@"AND dv.DICH_VU_ID IN
                            (SELECT DICH_VU_ID FROM Tcdv_CAU_HINH_DICH_VU chdv WHERE (1=1) ");

            var dkComandWithoutWhere = queryBuilder.ToString();
            using (var connection = GetDbConnection())
            {
                connection.Open();

                // CAP 4 is tried first, and only for a CoSoId above -1.
                if (searchBO.CoSoId != null)
                    if (searchBO.CoSoId.Value > -1)
                    {
                        string commandstirng = dkComandWithoutWhere + " AND CAP = 4 AND DIA_PHUONG_ID = :dia_phuong_id) ORDER BY dv.TEN_DICH_VU";

                        // Each level branch adds dia_phuong_id with its own value;
                        // DynamicParameters keeps one entry per name, so a later Add replaces the
                        // earlier value.
                        parameters.Add("dia_phuong_id", searchBO.CoSoId.Value);
                        lstDichVu = connection.Query<Model.TCMR.DICH_VU>(commandstirng, parameters, null, true, null, null).ToList();

                    }

                // Reached when CoSoId was not given or its query returned no rows.
                if (lstDichVu.Count == 0)
                {
                    if (searchBO.HuyenId != null)
                        if (searchBO.HuyenId.Value > -1)
                        {
                            string commandstirng = dkComandWithoutWhere + " AND CAP = 3 AND DIA_PHUONG_ID = :dia_phuong_id) ORDER BY dv.TEN_DICH_VU";
                            parameters.Add("dia_phuong_id", searchBO.HuyenId.Value);
                            lstDichVu = connection.Query<Model.TCMR.DICH_VU>(commandstirng, parameters, null, true, null, null).ToList();
                        }
                }

                // Reached when neither the CAP 4 nor the CAP 3 query returned rows or neither was
                // run.
                if (lstDichVu.Count == 0)
                {
                    if (searchBO.TinhId != null)
                        if (searchBO.TinhId.Value > -1)
                        {
                            string commandstirng = dkComandWithoutWhere + " AND CAP = 2 AND DIA_PHUONG_ID = :dia_phuong_id) ORDER BY dv.TEN_DICH_VU";
                            parameters.Add("dia_phuong_id", searchBO.TinhId.Value);
                            lstDichVu = connection.Query<Model.TCMR.DICH_VU>(commandstirng, parameters, null, true, null, null).ToList();
                        }
                }

                // This uses the text saved before the subquery, so no setting rows are needed. Only
                // :loaidichvu is passed, if that filter was added, as this text binds nothing else.
                if (lstDichVu.Count == 0)
                {
                    string commandstirng = commandWithoutWhere + " ORDER BY dv.TEN_DICH_VU";
                    var defaultParameters = new DynamicParameters();
                    if (searchBO.LoaiDichVu > 0)
                    {
                        defaultParameters.Add("loaidichvu", searchBO.LoaiDichVu);
                    }
                    lstDichVu = connection.Query<Model.TCMR.DICH_VU>(commandstirng, defaultParameters, null, true, null, null).ToList();
                }

                // An empty list is returned only when even the fallback finds no active entries of
                // the requested type.
                connection.Close();

                return lstDichVu;
            }
        }

    }
}
