/*
 * Reads and maintains service-package rows in the DICH_VU table, along with registrations and
 * registration history, for an Oracle database. Two data paths sit side by side. Entity
 * Framework's context runs raw SQL with OracleParameter objects or LINQ over context.DICH_VU.
 * Dapper runs queries on connections that each method opens from GetDbConnection. The only state
 * the class holds is the context and repository it inherits. Methods that use them share whatever
 * unit of work the caller supplied, while each Dapper method works on its own fresh connection.
 * Error handling differs by method: some return null on any exception, some throw
 * UserFriendlyException with a message for the user, and the rest let database errors propagate.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.API;
using Business.CommonBusiness.DichVuVAS;
using Business.Exceptions;
using DAL.Repository;
using Dapper;
using Model;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Business.Business
{
    /// <summary>
    /// Business layer for DICH_VU rows. Across these queries, rows with IS_ACTIVE = 0 are the live
    /// ones, and the delete methods hide a row by changing IS_ACTIVE rather than removing it.
    /// </summary>
    public class DichVuBusiness : GenericBussiness<DICH_VU>
    {
        /// <summary>
        /// The repository inherited from the base class is replaced with a DichVuRepository built
        /// on the same context, so Save, Insert and Update act on that context.
        /// </summary>
        public DichVuBusiness(Entities context = null) : base(context)
        {
            repository = new DichVuRepository(context);
        }

        /// <summary>
        /// An id of 0 means a new row and is inserted; any other id updates the existing row. Both
        /// paths then commit through repository.Save().
        /// </summary>
        public void Save(DICH_VU dv)
        {
            try
            {
                if (dv.DICH_VU_ID == 0)
                {
                    repository.Insert(dv);
                }
                else
                    repository.Update(dv);
                repository.Save();
            }
            catch (Exception e)
            {
                // Only the message is carried over, so the original exception type, inner
                // exception and stack trace do not reach the caller.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Returns active services ordered by name. A page_number of -1 returns every row; any
        /// other value wraps the query in a ROWNUM window. Any database error yields null rather
        /// than an exception, so callers must check for null as well as for an empty list.
        /// </summary>
        public List<DichVu> GetDanhSachDichVuGiaTriGiaTang(int? page_number, int? page_size)
        {
            List<OracleParameter> parameterList = new List<OracleParameter>();

            string SQLQuery = "";

            string queryGetDataOrderby = @"select distinct  dv.DICH_VU_ID , to_char(dv.MA_DICH_VU) ma_dich_vu
                            , to_char(dv.TEN_DICH_VU) ten_dich_vu, to_char(dv.MO_TA) mo_ta, dv.PHI_DICH_VU
                            , dv.SO_TIN_NHAN so_tin_nhan,  dv.THOI_GIAN_NHAN 
                            from DICH_VU dv                         
                        where dv.IS_ACTIVE = 0                       
                        order by dv.TEN_DICH_VU
                            ";
            // -1 is the sentinel for no paging.
            if (page_number == -1)
            {
                SQLQuery = queryGetDataOrderby;
            }
            else
                SQLQuery = @"SELECT * FROM (SELECT DT3.*, ROWNUM AS RowNo FROM (" + queryGetDataOrderby + @") DT3) DT4 WHERE RowNo >= " + ((page_number - 1) * page_size + 1)
                                  + @" AND RowNo <= " + ((page_size) * page_number);

            try
            {
                var dvs = context.Database.SqlQuery<DichVu>(SQLQuery, parameterList.ToArray()).ToList();
                if (dvs != null)
                    return dvs;

                return new List<DichVu>();
            }
            catch (Exception ex)
            {
                return null;
            }

        }
        /// <summary>
        /// Loads one active service by id. It returns null both when no row matches and when the
        /// query throws, so the two cases look the same to the caller.
        /// </summary>
        public DichVu GetDichVuThongTinChiTiet(decimal dich_vu_id)
        {
            List<OracleParameter> parameterList = new List<OracleParameter>();

            string SQLQuery = @"select distinct  dv.DICH_VU_ID , to_char(dv.MA_DICH_VU) ma_dich_vu
                            , to_char(dv.TEN_DICH_VU) ten_dich_vu, to_char(dv.MO_TA) mo_ta, dv.PHI_DICH_VU
                            , dv.SO_TIN_NHAN so_tin_nhan,  dv.THOI_GIAN_NHAN 
                             FROM DICH_VU dv                            
                            WHERE dv.IS_ACTIVE =0  
                            AND dv.DICH_VU_ID =:dich_vu_id                           
                            ";
            parameterList.Add(new OracleParameter("dich_vu_id", dich_vu_id));
            try
            {
                var dvs = context.Database.SqlQuery<DichVu>(SQLQuery, parameterList.ToArray()).FirstOrDefault();
                if (dvs != null)
                    return dvs;

                return null;
            }
            catch (Exception ex)
            {
                return null;
            }

        }
        /// <summary>
        /// Finds the single active registration that matches a login name, a service and a target
        /// object. All four joined rows (registration, service, DOI_TUONG_2 and THUE_BAO) must be
        /// active. Dates come back as dd/mm/yyyy strings. A missing row and a failed query both
        /// give null.
        /// </summary>
        public DichVuDangKy GetDichVuDangKyThongTinChiTiet(string ten_dang_nhap, decimal dich_vu_id, decimal doi_tuong_id)
        {
            List<OracleParameter> parameterList = new List<OracleParameter>();

            string SQLQuery = @"SELECT dvdk.DICH_VU_DANG_KY_ID, dvdk.DICH_VU_ID, dvdk.DOI_TUONG_ID, dvdk.THUE_BAO_ID
                            , to_char(dvdk.NGAY_BAT_DAU, 'dd/mm/yyyy') ngay_bat_dau, to_char(dvdk.NGAY_HET_HAN, 'dd/mm/yyyy') ngay_het_han 
                            ,to_char(dvdk.NGAY_GIA_HAN, 'dd/mm/yyyy') ngay_gia_han  , dvdk.SO_TIN_NHAN so_tin_nhan
                            FROM   DICH_VU_DANG_KY dvdk 
                            JOIN DICH_VU dv ON dv.DICH_VU_ID = dvdk.DICH_VU_ID 
                            JOIN DOI_TUONG_2 dt ON dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID 
                            JOIN THUE_BAO tb ON tb.THUE_BAO_ID = dvdk.THUE_BAO_ID
                            WHERE dvdk.IS_ACTIVE =0 AND dv.IS_ACTIVE=0 AND dt.IS_ACTIVE=0  AND tb.IS_ACTIVE=0 
                            AND tb.TEN_DANG_NHAP=:ten_dang_nhap
                            AND dvdk.DICH_VU_ID =:dich_vu_id
                            AND dvdk.DOI_TUONG_ID=:doi_tuong_id
                            ";
            parameterList.Add(new OracleParameter("ten_dang_nhap", ten_dang_nhap));
            parameterList.Add(new OracleParameter("dich_vu_id", dich_vu_id));
            parameterList.Add(new OracleParameter("doi_tuong_id", doi_tuong_id));

            try
            {
                var dvs = context.Database.SqlQuery<DichVuDangKy>(SQLQuery, parameterList.ToArray()).FirstOrDefault();
                if (dvs != null)
                    return dvs;

                return null;
            }
            catch (Exception ex)
            {
                return null;
            }

        }
        /// <summary>
        /// Lists registration history for a subscriber, newest registration first, wrapped in
        /// LichSuDangKyDichVu.dich_vu. Unlike the methods above, it has no try/catch, so database
        /// errors reach the caller.
        /// </summary>
        public LichSuDangKyDichVu GetLichSuDangKyDichVu(string userId, decimal? doi_tuong_id, int? page_number, int? page_size)
        {
            string SQLQuery = string.Empty;
            StringBuilder queryGetData = new StringBuilder();

            List<OracleParameter> parameterList = new List<OracleParameter>();
            queryGetData.Append("SELECT lsdk.DICH_VU_ID dich_vu_id, ");
            queryGetData.Append("  dv.TEN_DICH_VU ten_dich_vu, ");
            queryGetData.Append("  TO_CHAR(lsdk.NGAY_DANG_KY, 'dd/MM/yyyy') ngay_dang_ky, ");
            queryGetData.Append("  lsdk.DOI_TUONG_ID doi_tuong_Id ");
            queryGetData.Append("FROM DICH_VU dv ");
            queryGetData.Append("JOIN LICH_SU_DANG_KY lsdk ");
            queryGetData.Append("ON dv.DICH_VU_ID      = lsdk.DICH_VU_ID ");
            queryGetData.Append("WHERE dv.IS_ACTIVE    = 0 ");
            queryGetData.Append("AND lsdk.IS_ACTIVE    = 0 ");

            // The target-object filter and its bind variable are added only together. If the
            // parameter were added without the placeholder, the parameter list would no longer
            // match the SQL text.
            if (doi_tuong_id != null)
            {
                queryGetData.Append("AND lsdk.DOI_TUONG_ID = :pDOI_TUONG_ID ");
                parameterList.Add(new OracleParameter("pDOI_TUONG_ID", doi_tuong_id));
            }

            queryGetData.Append("AND lsdk.THUE_BAO_ID  = :pTHUE_BAO_ID ");
            // userId is compared with THUE_BAO_ID, not with a login name.
            parameterList.Add(new OracleParameter("pTHUE_BAO_ID", userId));

            queryGetData.Append("ORDER by lsdk.NGAY_DANG_KY DESC ");

            List<LichSuDangKy> dk;

            // Uses the same -1 sentinel and ROWNUM window as GetDanhSachDichVuGiaTriGiaTang. For
            // example, page 2 with size 5 keeps rows 6 to 10.
            if (page_number == -1)
            {
                SQLQuery = queryGetData.ToString();
            }
            else
                SQLQuery = @"SELECT * FROM (SELECT DT3.*, ROWNUM AS RowNo FROM (" + queryGetData.ToString() + @") DT3) DT4 WHERE RowNo >= " + ((page_number - 1) * page_size + 1)
                          + @" AND RowNo <= " + ((page_size) * page_number);

            dk = context.Database.SqlQuery<LichSuDangKy>(SQLQuery, parameterList.ToArray()).ToList();


            return new LichSuDangKyDichVu()
            {
                dich_vu = dk,
            };
        }
        /// <summary>
        /// Counts the rows that GetLichSuDangKyDichVu would return without paging. It builds the
        /// same joins, the same optional DOI_TUONG_ID filter and the same THUE_BAO_ID filter. If
        /// the filters in one method change, this count drifts unless the other is changed too.
        /// </summary>
        public int CountTotalItemsLichSuDangKy(string userId, decimal? doi_tuong_id)
        {
            StringBuilder queryGetData = new StringBuilder();
            List<OracleParameter> parameterList = new List<OracleParameter>();
            queryGetData.Append("SELECT COUNT(*) FROM (SELECT lsdk.NGAY_DANG_KY ");
            queryGetData.Append("FROM DICH_VU dv ");
            queryGetData.Append("JOIN LICH_SU_DANG_KY lsdk ");
            queryGetData.Append("ON dv.DICH_VU_ID      = lsdk.DICH_VU_ID ");
            queryGetData.Append("WHERE dv.IS_ACTIVE    = 0 ");
            queryGetData.Append("AND lsdk.IS_ACTIVE    = 0 ");
            if (doi_tuong_id != null)
            {
                queryGetData.Append("AND lsdk.DOI_TUONG_ID = :pDOI_TUONG_ID ");
                parameterList.Add(new OracleParameter("pDOI_TUONG_ID", doi_tuong_id));
            }
            queryGetData.Append("AND lsdk.THUE_BAO_ID  = :pTHUE_BAO_ID ");
            parameterList.Add(new OracleParameter("pTHUE_BAO_ID", userId));
            queryGetData.Append("ORDER by lsdk.NGAY_DANG_KY DESC) ");
            // FirstOrDefault gives 0 if the query produced no row.
            return context.Database.SqlQuery<int>(queryGetData.ToString(), parameterList.ToArray()).FirstOrDefault();
        }
        /// <summary>
        /// Looks up an active service by its code, not by its numeric id. The match ignores case
        /// because both the column and the argument are lowercased, so "ABC" and "abc" find the
        /// same row. A null code throws NullReferenceException at ToLower.
        /// </summary>
        public DICH_VU GetDichVuByID(string ma_dich_vu)
        {
            StringBuilder queryGetData = new StringBuilder();
            queryGetData.Append("SELECT * ");
            queryGetData.Append("FROM DICH_VU dv ");
            queryGetData.Append("WHERE dv.IS_ACTIVE = 0 ");
            queryGetData.Append("AND LOWER(dv.MA_DICH_VU)  = :pMA_DICH_VU");
            List<OracleParameter> parameterList = new List<OracleParameter>();
            parameterList.Add(new OracleParameter("pMA_DICH_VU", ma_dich_vu.ToLower()));
            return context.Database.SqlQuery<DICH_VU>(queryGetData.ToString(), parameterList.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Returns active services of type 1 only, sorted by name, through the base class's Query
        /// helper.
        /// </summary>
        public List<DichVuBO> GetDsTatCaDichVu()
        {
            string sql = "select dv.DICH_VU_ID, dv.TEN_DICH_VU, dv.PHI_DICH_VU from DICH_VU dv where is_active = 0 and loai_dich_vu = 1 order by dv.TEN_DICH_VU";
            var ds = Query<DichVuBO>(sql);
            return ds.ToList();
        }

        /// <summary>
        /// Picks the services available for a place. It tries configuration rows in
        /// TCMR_CAU_HINH_DICH_VU from the most specific level to the least: CoSoId at CAP 4, then
        /// HuyenId at CAP 3, then TinhId at CAP 2. The first level that yields rows wins. For
        /// example, with CoSoId = 5 and matching CAP 4 rows, the district and province settings are
        /// never consulted.
        /// </summary>
        public List<DichVuBO> GetDsDichVu(SearchDichVuCauHinhBO searchBO)
        {
            List<DichVuBO> ds = new List<DichVuBO>();
            StringBuilder sb = new StringBuilder(string.Empty);
            DynamicParameters parameters = new DynamicParameters();
            sb.AppendFormat(@"SELECT dv.DICH_VU_ID, dv.TEN_DICH_VU, dv.PHI_DICH_VU
                                FROM dich_vu dv
                                WHERE dv.IS_ACTIVE = {0} ", (int)ActiveType.Active);

            // Only the TinhId value 701 skips the exclusion of the three listed codes. Every other
            // TinhId, including null, excludes them. Both branches add the type filter only when
            // LoaiDichVu is above 0.
            if (searchBO.TinhId == 701)
            {
                if (searchBO.LoaiDichVu > 0)
                {
                    sb.Append(" AND dv.LOAI_DICH_VU = :loaidichvu ");
                    parameters.Add("loaidichvu", searchBO.LoaiDichVu);
                }
            }
            else
            {
                if (searchBO.LoaiDichVu > 0)
                {
                    sb.Append(" AND dv.MA_DICH_VU NOT IN ('TCHCM1N', 'TCHCM2N', 'TCHCM5N') AND dv.LOAI_DICH_VU = :loaidichvu ");
                    parameters.Add("loaidichvu", searchBO.LoaiDichVu);
                }
            }

            // The text is captured before the configuration subquery is appended. The last
            // fallback reuses it, so that fallback keeps the type and region filters but not the
            // open subquery.
            string sqlDsDvYcauHoaChat = sb.ToString();

            // The subquery is left open after WHERE (1=1). Each level below appends its own CAP
            // and DIA_PHUONG_ID conditions and then the closing parenthesis.
            sb.Append(@"AND dv.DICH_VU_ID IN
                            (SELECT DICH_VU_ID FROM TCMR_CAU_HINH_DICH_VU chdv WHERE (1=1) ");
            string sqlStr = sb.ToString();
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // A level is tried only when its id is non-null and greater than -1, so -1 acts as
                // "not chosen".
                if (searchBO.CoSoId != null)
                {
                    if (searchBO.CoSoId > -1)
                    {
                        var sql = sqlStr + " AND CAP = 4 AND DIA_PHUONG_ID = :dia_phuong_id) ORDER BY dv.TEN_DICH_VU";
                        // Dapper's DynamicParameters replaces a value added again under the same
                        // name. The later levels can therefore reuse :dia_phuong_id with their own
                        // id.
                        parameters.Add("dia_phuong_id", searchBO.CoSoId.Value);
                        ds = connection.Query<DichVuBO>(sql, parameters).ToList();
                    }
                }

                // This level runs only if the earlier levels gave nothing. That happens when
                // CoSoId was skipped or its configuration had no rows.
                if (ds.Count == 0)
                {
                    if (searchBO.HuyenId != null)
                    {
                        if (searchBO.HuyenId > -1)
                        {
                            var sql = sqlStr + " AND CAP = 3 AND DIA_PHUONG_ID = :dia_phuong_id) ORDER BY dv.TEN_DICH_VU";
                            parameters.Add("dia_phuong_id", searchBO.HuyenId.Value);
                            ds = connection.Query<DichVuBO>(sql, parameters).ToList();
                        }
                    }
                }

                if (ds.Count == 0)
                {
                    if (searchBO.TinhId != null)
                    {
                        if (searchBO.TinhId > -1)
                        {
                            var sql = sqlStr + " AND CAP = 2 AND DIA_PHUONG_ID = :dia_phuong_id) ORDER BY dv.TEN_DICH_VU";
                            parameters.Add("dia_phuong_id", searchBO.TinhId.Value);
                            ds = connection.Query<DichVuBO>(sql, parameters).ToList();
                        }
                    }
                }

                // This is the final fallback. When no configuration row matches any level, the
                // type and region filters alone decide the list. That list may be empty too. Only
                // :loaidichvu is passed, if that filter was added, as this text binds nothing else.
                if (ds.Count == 0)
                {
                    var sql = sqlDsDvYcauHoaChat + " ORDER BY dv.TEN_DICH_VU";
                    var defaultParameters = new DynamicParameters();
                    if (searchBO.LoaiDichVu > 0)
                    {
                        defaultParameters.Add("loaidichvu", searchBO.LoaiDichVu);
                    }
                    ds = connection.Query<DichVuBO>(sql, defaultParameters).ToList();
                }
                connection.Close();
                return ds;
            }
        }

        /// <summary>
        /// Takes ids as a comma-separated string. Each part that parses as a long gets its own bind
        /// variable, and parts that don't parse are skipped. For example, "3, x,7" binds
        /// :dich_vu_id0 = 3 and :dich_vu_id1 = 7 and drops "x".
        /// </summary>
        public List<DichVuBO> GetDsDichVuByDsDichVuId(string strDichVuIds)
        {
            DynamicParameters parameters = new DynamicParameters();
            List<string> paramNames = new List<string>();
            foreach (var part in (strDichVuIds ?? string.Empty).Split(','))
            {
                long id;
                if (long.TryParse(part.Trim(), out id))
                {
                    // The name uses the running count of accepted ids, so names stay contiguous
                    // even when parts are skipped.
                    string name = "dich_vu_id" + paramNames.Count;
                    paramNames.Add(":" + name);
                    parameters.Add(name, id);
                }
            }
            // A null string, an empty string or one with no numeric parts returns an empty list
            // without querying. This also avoids building an empty IN ().
            if (paramNames.Count == 0)
                return new List<DichVuBO>();
            var sql = "select dv.DICH_VU_ID, dv.TEN_DICH_VU, dv.PHI_DICH_VU from DICH_VU dv where dv.DICH_VU_ID in (" + string.Join(", ", paramNames) + ")  and dv.is_active = 0 order by dv.DICH_VU_ID";
            var ds = Query<DichVuBO>(sql, parameters);
            return ds.ToList();
        }

        /// <summary>
        /// A loaiDichVu of -1 returns active services of every type. Any other value keeps only
        /// that type. Results are ordered by id.
        /// </summary>
        public List<DichVuBO> GetDsDichVuByLoaiDichVu(int loaiDichVu)
        {
            DynamicParameters parameters = new DynamicParameters();
            StringBuilder sb = new StringBuilder(@"select dv.DICH_VU_ID, dv.TEN_DICH_VU, dv.PHI_DICH_VU from DICH_VU dv where dv.is_active = 0 ");
            if (loaiDichVu != -1)
            {
                sb.Append("AND dv.LOAI_DICH_VU = :loai_dich_vu ");
                parameters.Add("loai_dich_vu", loaiDichVu);
            }
            sb.Append(" order by dv.DICH_VU_ID");
            var ds = Query<DichVuBO>(sb.ToString(), parameters);
            return ds.ToList();
        }

        /// <summary>
        /// Reads a different table, TCDV_DICH_VU_PHAN_MEM. Its id is aliased to DICH_VU_ID so rows
        /// map onto the same DichVuBO shape as the other list methods.
        /// </summary>
        public List<DichVuBO> GetDsGoiDVPhanMem()
        {
            DynamicParameters parameters = new DynamicParameters();
            StringBuilder sb = new StringBuilder("SELECT dv.TCDV_DICH_VU_PHAN_MEM_ID as DICH_VU_ID, dv.TEN_DICH_VU, dv.PHI_DICH_VU FROM TCDV_DICH_VU_PHAN_MEM dv where IS_ACTIVE = 0 ");
            sb.Append(" order by dv.TCDV_DICH_VU_PHAN_MEM_ID");
            var ds = Query<DichVuBO>(sb.ToString(), parameters);
            return ds.ToList();
        }

        /// <summary>
        /// Lists active type-1 services with columns aliased to DichVuTCMRBO property names. Dapper
        /// buffers the results by default, so the list is read before the connection is closed and
        /// ToList still works afterwards.
        /// </summary>
        public List<DichVuTCMRBO> GetDsDichTCMR()
        {
            var sql = @"SELECT DICH_VU_ID AS DichVuId,
                                  MA_DICH_VU AS MaDichVu,
                                  TEN_DICH_VU AS TenDichVu,
                                  MO_TA AS MoTa,
                                  PHI_DICH_VU AS PhiDichVu, 
                                  GIA_BAN as GiaBan,
                                  SO_TIN_NHAN as SoTinNhan,
                                  THOI_GIAN_NHAN AS ThoiGianNhan,
                                  LOAI_DICH_VU AS LoaiDichVu,
                                  DON_VI_THOI_GIAN as DonViThoiGian
                                FROM DICH_VU
                                WHERE IS_ACTIVE = 0
                                AND LOAI_DICH_VU = :LoaiDichVu ORDER BY TEN_DICH_VU";

            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("LoaiDichVu", 1);

            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var query = connection.Query<DichVuTCMRBO>(sql, parameters);
                connection.Close();

                return query.ToList();
            }
        }

        /// <summary>
        /// Reports whether a service code is already present. The query has no IS_ACTIVE filter, so
        /// rows that were soft-deleted also count. The match is exact, with no case folding.
        /// </summary>
        private bool MaDichVuTinNhanDaTonTai(string maDichVu, decimal? excludeDichVuId = null)
        {
            string sql = "SELECT 1 FROM DICH_VU WHERE MA_DICH_VU = :MaDichVu";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("MaDichVu", maDichVu);

            // When an id is given, the condition keeps only the row with that id, so the result is
            // true only if that specific row has the code.
            if (excludeDichVuId != null)
            {
                sql += " AND DICH_VU_ID = :DichVuId";
                parameters.Add("DichVuId", excludeDichVuId);
            }

            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                int? countMaDichVu = connection.QueryFirstOrDefault<int?>(sql, parameters);
                connection.Close();

                // QueryFirstOrDefault returns null when no row matches, and that comparison is
                // false, so a missing code gives false.
                if (countMaDichVu == 1)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Adds a type-1 service. A code already present in any row, active or not, raises
        /// UserFriendlyException instead of inserting. A null MaDichVu throws
        /// NullReferenceException at Trim.
        /// </summary>
        public void ThemMoiDichVuTCMR(DichVuTCMRBO input)
        {
            if (!MaDichVuTinNhanDaTonTai(input.MaDichVu.Trim()))
            {
                string insertTCMRDVSql = @"INSERT
                            INTO DICH_VU
                                (
                                MA_DICH_VU,
                                TEN_DICH_VU,
                                MO_TA,
                                PHI_DICH_VU,
                                NGAY_TAO,
                                NGUOI_TAO,
                                IS_ACTIVE,
                                SO_TIN_NHAN,
                                THOI_GIAN_NHAN,
                                DON_VI_THOI_GIAN,
                                LOAI_DICH_VU,
                                GIA_BAN
                                )
                                VALUES
                                (
                                :MaDichVu,
                                :TenDichVu,
                                :MoTa,
                                :PhiDichVu,
                                sysdate,
                                :NguoiTao,
                                0,
                                :SoTinNhan,
                                :ThoiGianNhan,
                                :DonViThoiGian,
                                :LoaiDichVu,
                                :GiaBan
                                )";
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("MaDichVu", input.MaDichVu);
                parameters.Add("TenDichVu", input.TenDichVu);
                parameters.Add("MoTa", input.MoTa);
                parameters.Add("PhiDichVu", input.PhiDichVu);
                parameters.Add("NguoiTao", input.NguoiTao);
                parameters.Add("SoTinNhan", input.SoTinNhan);
                parameters.Add("ThoiGianNhan", input.ThoiGianNhan);
                parameters.Add("DonViThoiGian", input.DonViThoiGian);
                // The type is fixed at 1 here, so input.LoaiDichVu is ignored. NGAY_TAO and
                // IS_ACTIVE are set inside the SQL.
                parameters.Add("LoaiDichVu", 1);
                parameters.Add("GiaBan", input.GiaBan);

                using (IDbConnection connection = GetDbConnection())
                {
                    connection.Open();
                    int insertTCMRDV = connection.Execute(insertTCMRDVSql, parameters);
                    connection.Close();
                    // Execute returns the number of affected rows, and 0 is reported as a failed
                    // insert.
                    if (insertTCMRDV == 0)
                    {
                        throw new UserFriendlyException("Thêm mới gói cước TCMR không thành công");
                    }
                }
            }
            else
            {
                throw new UserFriendlyException("Mã gói cước đã tồn tại");
            }
        }

        /// <summary>
        /// Loads one active type-1 service by id. Unlike the nullable lookups above, a missing row
        /// throws UserFriendlyException.
        /// </summary>
        public DichVuTCMRBO GetDichVuTCMR(int dichVuId)
        {
            string sql = @"SELECT DICH_VU_ID AS DichVuId,
                                  MA_DICH_VU AS MaDichVu,
                                  TEN_DICH_VU AS TenDichVu,
                                  MO_TA AS MoTa,
                                  PHI_DICH_VU AS PhiDichVu, GIA_BAN as GiaBan, SO_TIN_NHAN as SoTinNhan,
                                  THOI_GIAN_NHAN AS ThoiGianNhan,
                                  LOAI_DICH_VU AS LoaiDichVu,
                                  DON_VI_THOI_GIAN as DonViThoiGian
                                FROM DICH_VU
                                WHERE IS_ACTIVE = 0
                                AND LOAI_DICH_VU = :LoaiDichVu AND DICH_VU_ID = :DichVuId ORDER BY TEN_DICH_VU";

            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("LoaiDichVu", 1);

            parameters.Add("DichVuId", dichVuId);
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var item = connection.QueryFirstOrDefault<DichVuTCMRBO>(sql, parameters);
                connection.Close();

                if (item == null)
                {
                    throw new UserFriendlyException("Gói dịch vụ không tồn tại hoặc đã bị xóa");
                }

                return item;
            }
        }

        /// <summary>
        /// Updates an active type-1 service in place and stamps NGAY_SUA with sysdate. MA_DICH_VU,
        /// IS_ACTIVE and LOAI_DICH_VU are not in the SET list and keep their values.
        /// </summary>
        public void CapNhatDichVuTCMR(DichVuTCMRBO input)
        {
            string sql = @"UPDATE DICH_VU
                            SET NGAY_SUA       = sysdate,
                              NGUOI_SUA        = :NguoiSua,
                              TEN_DICH_VU      = :TenDichVu,
                              MO_TA            = :MoTa,
                              PHI_DICH_VU      = :PhiDichVu,
                              SO_TIN_NHAN      = :SoTinNhan,
                              THOI_GIAN_NHAN   = :ThoiGianNhan,
                              DON_VI_THOI_GIAN = :DonViThoiGian,
                              GIA_BAN          = :GiaBan
                            WHERE DICH_VU_ID   = :DichVuId
                            AND IS_ACTIVE      = 0
                            AND LOAI_DICH_VU   = :LoaiDichVu";

            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("NguoiSua", input.NguoiSua);
            parameters.Add("TenDichVu", input.TenDichVu);
            parameters.Add("MoTa", input.MoTa);
            parameters.Add("PhiDichVu", input.PhiDichVu);
            parameters.Add("NguoiTao", input.NguoiTao);
            parameters.Add("SoTinNhan", input.SoTinNhan);
            parameters.Add("ThoiGianNhan", input.ThoiGianNhan);
            parameters.Add("DonViThoiGian", input.DonViThoiGian);
            parameters.Add("GiaBan", input.GiaBan);
            parameters.Add("LoaiDichVu", 1);
            parameters.Add("DichVuId", input.DichVuId);

            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                int update = connection.Execute(sql, parameters);
                connection.Close();
                // Zero affected rows means the id is missing, the row is inactive or its type is
                // not 1. All three cases give the same message.
                if (update == 0)
                {
                    throw new UserFriendlyException("Cập nhật gói cước tcmr không thành công. Lý do: gói cước không tồn tại hoặc đã bị xóa.");
                }
            }
        }

        /// <summary>
        /// Soft-deletes a type-1 service by setting IS_ACTIVE to 1. The NOT EXISTS clause blocks
        /// the delete while any active row in TCDV_DICH_VU_DANG_KY refers to the service.
        /// </summary>
        public void XoaDichVuTCMR(DichVuTCMRBO input)
        {
            string sql = @"UPDATE DICH_VU dv
                            SET dv.NGAY_SUA     = sysdate,
                                dv.NGUOI_SUA      = :NguoiSua,
                                dv.IS_ACTIVE      = 1
                            WHERE dv.DICH_VU_ID = :DichVuId
                            AND dv.IS_ACTIVE    = 0
                            AND dv.LOAI_DICH_VU = :LoaiDichVu
                            AND NOT EXISTS
                                (SELECT *
                                FROM TCDV_DICH_VU_DANG_KY dvdk
                                WHERE dvdk.IS_ACTIVE = 0
                                AND dvdk.DICH_VU_ID  = :DichVuId
                                )";

            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("NguoiSua", input.NguoiSua);
            parameters.Add("LoaiDichVu", 1);
            parameters.Add("DichVuId", input.DichVuId);
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                int delete = connection.Execute(sql, parameters);
                connection.Close();
                // Zero rows covers a missing id, a row that is already inactive, a type other than
                // 1, and a service that still has registrations.
                if (delete == 0)
                {
                    throw new UserFriendlyException("Xóa gói cước tcmr không thành công. Lý do: gói cước không tồn tại hoặc đã bị xóa hoặc đã có khách hàng đăng ký.");
                }
            }
        }

        /// <summary>
        /// Passing -1 makes the first test in the WHERE clause true, so active services of every
        /// type are returned. Any other value keeps only that type. The same value is bound under
        /// two names, one for each placeholder.
        /// </summary>
        public async Task<List<DICH_VU>> GetDsDichVu(int loaiDichVu)
        {
            string sql = "select * from DICH_VU where is_active = 0 and (:loaiDichVu1 = -1 or (LOAI_DICH_VU = :loaiDichVu2)) order by TEN_DICH_VU";
            var parameterList = new List<OracleParameter>();
            parameterList.Add(new OracleParameter("loaiDichVu1", loaiDichVu));
            parameterList.Add(new OracleParameter("loaiDichVu2", loaiDichVu));
            return await context.Database.SqlQuery<DICH_VU>(sql, parameterList.ToArray()).ToListAsync();
        }

        /// <summary>
        /// Returns the active DICH_VU entity with this id, or null from FirstOrDefaultAsync when
        /// none matches.
        /// </summary>
        public async Task<DICH_VU> GetDichVuByDichVuId(int dichVudId)
        {
            string sql = "select * from DICH_VU where is_active = 0 and DICH_VU_ID = :dichVuId";
            var parameterList = new List<OracleParameter>();
            parameterList.Add(new OracleParameter("dichVuId", dichVudId));
            return await context.Database.SqlQuery<DICH_VU>(sql, parameterList.ToArray()).FirstOrDefaultAsync();            
        }

        /// <summary>
        /// Runs the same SQL as GetDichVuByDichVuId but maps the row onto DichVuBO instead of the
        /// entity.
        /// </summary>
        public async Task<DichVuBO> GetDichVuById(int dichVudId)
        {
            string sql = "select * from DICH_VU where is_active = 0 and DICH_VU_ID = :dichVuId";
            var parameterList = new List<OracleParameter>();
            parameterList.Add(new OracleParameter("dichVuId", dichVudId));
            return await context.Database.SqlQuery<DichVuBO>(sql, parameterList.ToArray()).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Uses a LINQ query on the context rather than raw SQL, and returns null when the id is
        /// missing or the row is inactive.
        /// </summary>
        public DICH_VU GetDichVuItemByID(decimal DICH_VU_ID)
        {
            return context.DICH_VU.Where(o => o.DICH_VU_ID == DICH_VU_ID && o.IS_ACTIVE == (int)ActiveType.Active).FirstOrDefault();
        }

        /// <summary>
        /// Inserts the service only if no row has the same name, ignoring case. The input name is
        /// trimmed but stored names are compared as they are. The check counts inactive rows as
        /// well. It returns ResultAction.success or ResultAction.duplicate cast to a byte.
        /// </summary>
        public byte AddDichVuItem(DICH_VU item)
        {
            string TEN_DICH_VU = item.TEN_DICH_VU;
            var countByTen = context.DICH_VU.Where(i => i.TEN_DICH_VU.ToLower().Equals(TEN_DICH_VU.ToLower().Trim())).Count();
            if (countByTen == 0)
            {
                // The row is forced active before insert, whatever IS_ACTIVE the caller set.
                item.IS_ACTIVE = (int)ActiveType.Active;
                Insert(item);
                Save();
                return (byte)ResultAction.success;
            }
            return (byte)ResultAction.duplicate;
        }

        /// <summary>
        /// Soft-deletes by setting IS_ACTIVE to Deactive and committing. The lookup has no active
        /// filter. An unknown id makes temp null, which throws NullReferenceException on the next
        /// line.
        /// </summary>
        public void DelDichVuItem(decimal DICH_VU_ID)
        {
            var temp = context.DICH_VU.Where(i => i.DICH_VU_ID == DICH_VU_ID).FirstOrDefault();
            temp.IS_ACTIVE = (int)ActiveType.Deactive;
            Update(temp);
            Save();
        }

        /// <summary>
        /// The duplicate-name check leaves out the row being edited, so keeping its own name is
        /// allowed. It uses the same case-insensitive comparison as AddDichVuItem.
        /// </summary>
        public byte EditDichVuItem(DICH_VU item)
        {
            if (context.DICH_VU.Where(i => i.DICH_VU_ID != item.DICH_VU_ID && i.TEN_DICH_VU.ToLower().Equals(item.TEN_DICH_VU.ToLower().Trim())).Count() == 0)
            {
                var temp = context.DICH_VU.Where(i => i.DICH_VU_ID == item.DICH_VU_ID).FirstOrDefault();
                // Only the fields assigned below are copied from the input. IS_ACTIVE, GIA_BAN,
                // DON_VI_THOI_GIAN and any fields not listed keep their stored values. An unknown
                // id leaves temp null and throws here.
                temp.MA_DICH_VU = item.MA_DICH_VU;
                temp.TEN_DICH_VU = item.TEN_DICH_VU;
                temp.LOAI_DICH_VU = item.LOAI_DICH_VU;
                temp.MO_TA = item.MO_TA;
                temp.PHI_DICH_VU = item.PHI_DICH_VU;
                temp.SO_TIN_NHAN = item.SO_TIN_NHAN;
                temp.THOI_GIAN_NHAN = item.THOI_GIAN_NHAN;

                Update(temp);
                Save();
                return (byte)ResultAction.success;
            }
            return (byte)ResultAction.duplicate;
        }
    }
}
