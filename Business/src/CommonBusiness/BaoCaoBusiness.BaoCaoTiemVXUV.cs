/*
 * Builds Oracle SQL by string concatenation and runs it through context.Database.SqlQuery to
 * count, per location, shots with status 2 of vaccines linked to antigen 291. The counts are split
 * by dose number and by whether the shot carries a pregnancy-history id. The plain and
 * year-to-date (CongDon) variants left-join a per-location aggregate onto the full location list
 * and zero-fill the gaps with NVL2. The TIEM_TAI_CO_SO variants group shots by the facility's
 * commune, then lay those rows over the zero rows from BaoCaoTiemVXUV_ALLLocation in C#, matching
 * on TEN_DIA_PHUONG. CAP_ID picks the location level and whether a PARENTID bind value is needed,
 * and the parameter lists follow the order in which placeholders appear in the SQL text.
 */
using DAL;
using DAL.Mongo;
using System.Collections.Generic;
using System.Linq;
using Business.Business;
using System.Web;
using System.Data.Entity;
using Newtonsoft.Json;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Net.Http;
using Oracle.ManagedDataAccess.Client;
using Model;
using Payment.Utility;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns SUM(CASE) columns that count shot rows by vaccine id and dose number, and it
        /// expects the shot table to be aliased lst. MR counts vaccine 10 dose 1 plus vaccine 6
        /// dose 2, THUONGHAN counts every dose of vaccine 9, and the last column has no trailing
        /// comma, so FROM must follow directly.
        /// </summary>
        private string BuildQuerySelectDataTCTE03FromTable()
        {
            return " SUM (CASE WHEN (lst.VACXIN_ID=10  AND lst.THU_TU_MUI_TIEM=1) OR (lst.VACXIN_ID=6  AND lst.THU_TU_MUI_TIEM=2) THEN 1 ELSE 0 END) AS MR,  "
                + "SUM (CASE WHEN lst.VACXIN_ID=5 AND lst.THU_TU_MUI_TIEM=1 THEN 1 ELSE 0 END) AS DPT4, "
                + "  SUM (CASE WHEN lst.VACXIN_ID=7 AND lst.THU_TU_MUI_TIEM=1 THEN 1 ELSE 0 END) AS VNNB1, "
                + "  SUM (CASE WHEN lst.VACXIN_ID=7 AND lst.THU_TU_MUI_TIEM=2 THEN 1 ELSE 0 END) AS VNNB2, "
                + "  SUM (CASE WHEN lst.VACXIN_ID=7 AND lst.THU_TU_MUI_TIEM=3 THEN 1 ELSE 0 END) AS VNNB3, "
                + "  SUM (CASE WHEN lst.VACXIN_ID=9 THEN 1 ELSE 0 END) AS THUONGHAN  ";
        }
        #region "BV23. BÁO CÁO TIÊM VACXIN UỐN VÁN VÀ TÌNH HÌNH MẮC BỆNH UỐN VÁN SƠ SINH"

        public List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS> BaoCaoTiemVXUV(BaoCaoSearchBO SearchParam)
        {
            //Số phụ nữ đang mang thai đủ 6 tuần (3 tháng) là số (số bà mẹ được tiêm phòng UV2) => Không hiển thị số phụ nữ đang mang thai

            #region "SQL Select"
            //Số phụ nữ có thai, số phụ nữ 15-35 tuổi
            string sql = @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, 0 AS SO_PHU_NU_CO_THAI, 0 AS SO_PHU_NU_15_35 , ";

            // Zero-filled counters read from the DATA2 subquery, which is joined below.
            sql += BuildQuerySelectDataUVFromJoin();

            #region "SQL Data Source"            
            sql += "FROM (SELECT ";
            // All locations at the requested level form the left side, so places with no shots
            // still get a row.
            sql += BuildQueryAllLocations(SearchParam);
            sql += ") AllLocation ";

            // DATA2 is the per-location aggregate. Its location columns are selected before the
            // SUM columns, and the two are grouped by the same location expressions.
            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sql += BuildQuerySelectDataUVFromTable();
            sql += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, VACXIN_2 vx, VACXIN_KHANG_NGUYEN kn ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // All three rows (subject, location and shot) must have IS_ACTIVE = 0 to be counted.
            sql += " WHERE dt.IS_ACTIVE=0 AND l.IS_ACTIVE=0  AND lst.IS_ACTIVE=0";
            // In Oracle, date minus date gives days, so NGAY_SINH must lie no more than 3650 days
            // before TU_NGAY1. For example, someone born 3000 days earlier is kept and someone
            // born 4000 days earlier is dropped; a birth date after the start date gives a
            // negative difference and is also kept.
            sql += "  AND dt.GIOI_TINH=1 AND TO_DATE(:TU_NGAY1,'DD/MM/YYYY') - dt.NGAY_SINH <= 3650 "
                + " AND lst.TRANG_THAI_MUI_TIEM = 2"
                + " AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID "
                + " AND lst.NGAY_TIEM IS NOT NULL AND lst.VACXIN_ID IS NOT NULL AND lst.VACXIN_ID=vx.VACXIN_ID "
                + " AND vx.VACXIN_ID=kn.VACXIN_ID AND kn.KHANG_NGUYEN_ID=291 "
                + " AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) "
                + " AND dt.XA_DANG_KY_ID= "
                + BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            // The ORDER BY sits inside the joined subquery.
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA2 ";
            // Both sides must expose the location id under the alias LocationId;
            // BaoCaoTiemVXUV_ALLLocation shows the same alias.
            sql += " ON DATA2.LocationId=AllLocation.LocationId ";
            #endregion
            #endregion

            #region "SQL Parameters"
            // The parameters are added in placeholder order: PARENTID before the dates and
            // PARENTID2 after them, both only when CAP_ID is above 0. Keep this list in step with
            // any edit to the SQL text.
            List<OracleParameter> parameters = new List<OracleParameter>();
            
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            
            // TU_NGAY1 and TU_NGAY carry the same value under separate names, so each placeholder
            // has its own entry; both are read with the DD/MM/YYYY mask.
            parameters.Add(new OracleParameter("TU_NGAY1", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            #endregion
    
            // SqlQuery maps result columns by name onto BaoCaoTiemVXUVvaTinhHinhBenhUVSS
            // properties, so every alias in the SELECT must match a property.
            return context.Database.SqlQuery<BaoCaoTiemVXUVvaTinhHinhBenhUVSS>(sql, parameters.ToArray()).ToList();
        }
        /// <summary>
        /// Counts shots by the commune of the vaccination facility (COSOTIEMCHUNG.XA_ID) instead of
        /// the subject's registered commune. The full location list is fetched first, and the
        /// grouped data rows then replace matching entries.
        /// </summary>
        public List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS> BaoCaoTiemVXUV_TIEM_TAI_CO_SO(BaoCaoSearchBO SearchParam)
        {
            List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS> lstResult_AllLocation = BaoCaoTiemVXUV_ALLLocation(SearchParam);
            // With no locations there is nothing to fill, so the list is returned as-is and the
            // shot query is skipped.
            if (lstResult_AllLocation == null || lstResult_AllLocation.Count == 0)
            {//Không có data thì ko query db
                return lstResult_AllLocation;
            }
            #region "SQL Select"
            //Số phụ nữ có thai, số phụ nữ 15-35 tuổi
            string sql = @" SELECT 0 AS SO_PHU_NU_CO_THAI, 0 AS SO_PHU_NU_15_35 , ";

            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);

            sql += BuildQuerySelectDataUVFromTable();
            #region "SQL Data Source"           
            sql += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, VACXIN_2 vx, VACXIN_KHANG_NGUYEN kn, COSOTIEMCHUNG CS ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            sql += " WHERE dt.IS_ACTIVE=0 AND l.IS_ACTIVE=0  AND lst.IS_ACTIVE=0";
            // Unlike BaoCaoTiemVXUV, the period is compared as YYYYMMDD text, which sorts the same
            // as the dates. For example, a shot on day 20240105 passes a range of 20240101 to
            // 20240131.
            sql += "  AND lst.TRANG_THAI_MUI_TIEM = 2 "
                  + "  AND dt.GIOI_TINH=1 AND TO_DATE(:TU_NGAY1,'DD/MM/YYYY') - dt.NGAY_SINH <= 3650 "
                  + " AND lst.TRANG_THAI_MUI_TIEM = 2"
                  + " AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID "
                  + " AND lst.NGAY_TIEM IS NOT NULL AND lst.VACXIN_ID IS NOT NULL AND lst.VACXIN_ID=vx.VACXIN_ID "
                  + " AND vx.VACXIN_ID=kn.VACXIN_ID AND kn.KHANG_NGUYEN_ID=291 "
                  + " AND TO_CHAR(lst.NGAY_TIEM,'YYYYMMDD') >= :TU_NGAY AND TO_CHAR(lst.NGAY_TIEM,'YYYYMMDD') <= :TOI_NGAY "
                  + " AND lst.CO_SO_ID=CS.COSO_ID AND CS.XA_ID= "
                  + BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            #endregion
            #endregion

            #region "SQL Parameters"
            List<OracleParameter> parameters = new List<OracleParameter>();
            // TU_NGAY1 stays in DD/MM/YYYY for the birth-date check, while TU_NGAY and TOI_NGAY
            // are reformatted from the DateTime fields to yyyyMMdd to match the TO_CHAR
            // comparison.
            parameters.Add(new OracleParameter("TU_NGAY1", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("TU_NGAY", SearchParam.dtTU_NGAY.ToString("yyyyMMdd")));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.dtTOI_NGAY.ToString("yyyyMMdd")));
            
            // PARENTID is added after the dates, matching where the location filter is appended at
            // the end of the WHERE text.
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            #endregion

            List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS> lstResult_Data = null;
            lstResult_Data = context.Database.SqlQuery<BaoCaoTiemVXUVvaTinhHinhBenhUVSS>(sql, parameters.ToArray()).ToList();
            // When no shots match, the zero rows for every location are the answer.
            if (lstResult_Data == null || lstResult_Data.Count == 0)
            {
                return lstResult_AllLocation;
            }

            // The index is keyed by TEN_DIA_PHUONG; Dictionary.Add throws ArgumentException if two
            // locations share a name.
            Dictionary<string, BaoCaoTiemVXUVvaTinhHinhBenhUVSS> objDic_AllLocations = new Dictionary<string, BaoCaoTiemVXUVvaTinhHinhBenhUVSS>();
            for (int i = 0; i < lstResult_AllLocation.Count; i++)
            {
                string key = lstResult_AllLocation.ElementAt(i).TEN_DIA_PHUONG;
                objDic_AllLocations.Add(key, lstResult_AllLocation.ElementAt(i));
            }

            // A data row replaces the whole zero row of the location with the same name, and rows
            // whose name is not in the location list are dropped.
            for (int i = 0; i < lstResult_Data.Count; i++)
            {
                string key = lstResult_Data.ElementAt(i).TEN_DIA_PHUONG;
                if (objDic_AllLocations.ContainsKey(key))
                {
                    objDic_AllLocations[key] = lstResult_Data.ElementAt(i);
                }

            }
            // The output follows the dictionary's enumeration order, so it contains exactly one
            // row per location from the full list.
            List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS> lstResult = new List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS>();
            for (int i = 0; i < objDic_AllLocations.Count; i++)
            {
                lstResult.Add(objDic_AllLocations.ElementAt(i).Value);
            }
            return lstResult;
        }
        /// <summary>
        /// A year-to-date variant of BaoCaoTiemVXUV: it counts shots whose year equals YEAR and
        /// whose date is on or before TOI_NGAY, still filtered by the subject's registered commune.
        /// </summary>
        public List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS> BaoCaoTiemVXUV_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
        {
            #region "SQL Select"
            //Số phụ nữ có thai, số phụ nữ 15-35 tuổi
            string sql = @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, 0 AS SO_PHU_NU_CO_THAI, 0 AS SO_PHU_NU_15_35 , ";

            sql += BuildQuerySelectDataUVFromJoin();

            #region "SQL Data Source"                      
            sql += "FROM (SELECT ";
            sql += BuildQueryAllLocations(SearchParam);
            sql += ") AllLocation ";

            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sql += BuildQuerySelectDataUVFromTable();

            sql += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, VACXIN_2 vx, VACXIN_KHANG_NGUYEN kn ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            sql += " WHERE dt.IS_ACTIVE=0 AND l.IS_ACTIVE=0  AND lst.IS_ACTIVE=0";
            sql += "  AND dt.GIOI_TINH=1 AND TO_DATE(:TU_NGAY1,'DD/MM/YYYY') - dt.NGAY_SINH <= 3650 "
                + " AND lst.TRANG_THAI_MUI_TIEM = 2"
                + " AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID "
                + " AND lst.NGAY_TIEM IS NOT NULL AND lst.VACXIN_ID IS NOT NULL AND lst.VACXIN_ID=vx.VACXIN_ID "
                + " AND vx.VACXIN_ID=kn.VACXIN_ID AND kn.KHANG_NGUYEN_ID=291 "
                + " AND EXTRACT(year FROM lst.NGAY_TIEM)=:YEAR "
                + " AND TRUNC(lst.NGAY_TIEM) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') "
                + " AND dt.XA_DANG_KY_ID= "
                + BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA2 ";
            sql += " ON DATA2.LocationId=AllLocation.LocationId ";
            #endregion
            #endregion

            #region "SQL Parameters"
            List<OracleParameter> parameters = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            // The order PARENTID, TU_NGAY1, YEAR, TOI_NGAY, PARENTID2 follows the placeholders in
            // the text.
            parameters.Add(new OracleParameter("TU_NGAY1", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            #endregion

            return context.Database.SqlQuery<BaoCaoTiemVXUVvaTinhHinhBenhUVSS>(sql, parameters.ToArray()).ToList();
        }

        /// <summary>
        /// Combines the year-to-date window with facility-commune grouping and the same in-memory
        /// overlay onto the full location list as BaoCaoTiemVXUV_TIEM_TAI_CO_SO.
        /// </summary>
        public List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS> BaoCaoTiemVXUV_CongDonByDiaPhuong_TIEM_TAI_CO_SO(BaoCaoSearchBO SearchParam)
        {
            List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS> lstResult_AllLocation = BaoCaoTiemVXUV_ALLLocation(SearchParam);
            if (lstResult_AllLocation == null || lstResult_AllLocation.Count == 0)
            {//Không có data thì ko query db
                return lstResult_AllLocation;
            }
            #region "SQL Select"
            //Số phụ nữ có thai, số phụ nữ 15-35 tuổi
            string sql = @" SELECT  0 AS SO_PHU_NU_CO_THAI, 0 AS SO_PHU_NU_15_35 , ";

            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);

            sql += BuildQuerySelectDataUVFromTable();
            #region "SQL Data Source"           
            sql += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, VACXIN_2 vx, VACXIN_KHANG_NGUYEN kn, COSOTIEMCHUNG CS ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            sql += " WHERE dt.IS_ACTIVE=0 AND l.IS_ACTIVE=0  AND lst.IS_ACTIVE=0";
            sql += "  AND lst.TRANG_THAI_MUI_TIEM = 2 "
                  + "  AND dt.GIOI_TINH=1 AND TO_DATE(:TU_NGAY1,'DD/MM/YYYY') - dt.NGAY_SINH <= 3650 "
                  + " AND lst.TRANG_THAI_MUI_TIEM = 2"
                  + " AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID "
                  + " AND lst.NGAY_TIEM IS NOT NULL AND lst.VACXIN_ID IS NOT NULL AND lst.VACXIN_ID=vx.VACXIN_ID "
                  + " AND vx.VACXIN_ID=kn.VACXIN_ID AND kn.KHANG_NGUYEN_ID=291 "
                  + " AND EXTRACT(year FROM lst.NGAY_TIEM) = :YEAR "
                  + " AND TO_CHAR(lst.NGAY_TIEM,'YYYYMMDD') <= :TOI_NGAY "
                  + " AND lst.CO_SO_ID=CS.COSO_ID AND CS.XA_ID= "
                  + BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            #endregion
            #endregion

            #region "SQL Parameters"
            List<OracleParameter> parameters = new List<OracleParameter>();
            // There is no location subquery here, so the order is TU_NGAY1, YEAR, TOI_NGAY and
            // then PARENTID, as the placeholders occur.
            parameters.Add(new OracleParameter("TU_NGAY1", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.dtTOI_NGAY.ToString("yyyyMMdd")));

            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            #endregion

            List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS> lstResult_Data = null;
            lstResult_Data = context.Database.SqlQuery<BaoCaoTiemVXUVvaTinhHinhBenhUVSS>(sql, parameters.ToArray()).ToList();
            if (lstResult_Data == null || lstResult_Data.Count == 0)
            {
                return lstResult_AllLocation;
            }

            // The merge is the same as in BaoCaoTiemVXUV_TIEM_TAI_CO_SO: names must be unique in
            // the location list, and only names found there are kept.
            Dictionary<string, BaoCaoTiemVXUVvaTinhHinhBenhUVSS> objDic_AllLocations = new Dictionary<string, BaoCaoTiemVXUVvaTinhHinhBenhUVSS>();
            for (int i = 0; i < lstResult_AllLocation.Count; i++)
            {
                string key = lstResult_AllLocation.ElementAt(i).TEN_DIA_PHUONG;
                objDic_AllLocations.Add(key, lstResult_AllLocation.ElementAt(i));
            }

            for (int i = 0; i < lstResult_Data.Count; i++)
            {
                string key = lstResult_Data.ElementAt(i).TEN_DIA_PHUONG;
                if (objDic_AllLocations.ContainsKey(key))
                {
                    objDic_AllLocations[key] = lstResult_Data.ElementAt(i);
                }

            }
            List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS> lstResult = new List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS>();
            for (int i = 0; i < objDic_AllLocations.Count; i++)
            {
                lstResult.Add(objDic_AllLocations.ElementAt(i).Value);
            }
            return lstResult;
        }

        /// <summary>
        /// Lists every location at the CAP_ID level, with all counter columns set to 0, so the rows
        /// have the same shape as the data rows they are overlaid with. Only the CAP_ID 0 branch
        /// also returns VUNG_MIEN_ID.
        /// </summary>
        public List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS> BaoCaoTiemVXUV_ALLLocation(BaoCaoSearchBO SearchParam)
        {
            string sql = @"SELECT 0 AS SO_PHU_NU_CO_THAI, 0 AS SO_PHU_NU_15_35,  0 AS SO_PNCT_UV1, 0 AS SO_PNCT_UV2, 0 AS SO_PNCT_UV3,0 AS SO_PNCT_UV4,0 AS SO_PNCT_UV5,  0 AS SO_PN1535_UV1, 0 AS SO_PN1535_UV2, 0 AS SO_PN1535_UV3, ";
            // CAP_ID 0 lists all provinces, 1 lists provinces in region PARENTID, 2 lists
            // districts of province PARENTID, 3 lists communes of district PARENTID, and 4 lists
            // the single commune PARENTID.
            if (SearchParam.CAP_ID == 0)
            {
                sql += @"l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG , l.VUNG_MIEN AS VUNG_MIEN_ID "
                     + " FROM TINH l WHERE l.IS_ACTIVE=0  ";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                sql += @"l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG  "
                     + " FROM TINH l WHERE l.IS_ACTIVE=0  AND l.VUNG_MIEN=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                sql += @"l.HUYEN_ID AS LocationId, l.TENHUYEN AS TEN_DIA_PHUONG  "
                     + " FROM HUYEN l WHERE l.IS_ACTIVE=0  AND l.TINH_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                sql += @"l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG  "
                     + " FROM XA l WHERE l.IS_ACTIVE=0  AND l.HUYEN_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                sql += @"l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG  "
                     + " FROM XA l WHERE l.IS_ACTIVE=0  AND l.XA_ID=:PARENTID ";
            }
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);


            #region "SQL Parameters"
            List<OracleParameter> parameters = new List<OracleParameter>();
            // Only levels 1 to 4 contain :PARENTID, so the parameter is bound only when CAP_ID is
            // above 0.
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            #endregion

            return context.Database.SqlQuery<BaoCaoTiemVXUVvaTinhHinhBenhUVSS>(sql, parameters.ToArray()).ToList();
        }



        /// <summary>
        /// NVL2(x, x, 0) yields x when it is not null and 0 otherwise. A location with no matching
        /// DATA2 row from the left join therefore shows 0 instead of null.
        /// </summary>
        private string BuildQuerySelectDataUVFromJoin()
        {
            return @" NVL2(DATA2.SO_PNCT_UV1,DATA2.SO_PNCT_UV1,0) AS SO_PNCT_UV1, NVL2(DATA2.SO_PNCT_UV2,DATA2.SO_PNCT_UV2,0) AS SO_PNCT_UV2, NVL2(DATA2.SO_PNCT_UV3,DATA2.SO_PNCT_UV3,0) AS SO_PNCT_UV3, NVL2(DATA2.SO_PNCT_UV4,DATA2.SO_PNCT_UV4,0) AS SO_PNCT_UV4, NVL2(DATA2.SO_PNCT_UV5,DATA2.SO_PNCT_UV5,0) AS SO_PNCT_UV5, NVL2(DATA2.SO_PN1535_UV1,DATA2.SO_PN1535_UV1,0) AS SO_PN1535_UV1, NVL2(DATA2.SO_PN1535_UV2,DATA2.SO_PN1535_UV2,0) AS SO_PN1535_UV2, NVL2(DATA2.SO_PN1535_UV3,DATA2.SO_PN1535_UV3,0) AS SO_PN1535_UV3 ";
        }

        /// <summary>
        /// Shots with a positive LICH_SU_MANG_THAI_ID are counted under SO_PNCT by dose 1 to 5, and
        /// shots with a null id under SO_PN1535 by dose 1 to 3. A zero or negative id, or a dose
        /// above 3 without an id, lands in no column.
        /// </summary>
        private string BuildQuerySelectDataUVFromTable()
        {
            return " SUM (CASE WHEN lst.LICH_SU_MANG_THAI_ID IS NOT NULL AND lst.LICH_SU_MANG_THAI_ID > 0  AND lst.THU_TU_MUI_TIEM=1 THEN 1 ELSE 0 END) AS SO_PNCT_UV1,  "
                + "SUM (CASE WHEN lst.LICH_SU_MANG_THAI_ID IS NOT NULL AND lst.LICH_SU_MANG_THAI_ID > 0  AND lst.THU_TU_MUI_TIEM=2 THEN 1 ELSE 0 END) AS SO_PNCT_UV2, "
                + "  SUM (CASE WHEN lst.LICH_SU_MANG_THAI_ID IS NOT NULL AND lst.LICH_SU_MANG_THAI_ID > 0  AND lst.THU_TU_MUI_TIEM=3 THEN 1 ELSE 0 END) AS SO_PNCT_UV3, "
                + "  SUM (CASE WHEN lst.LICH_SU_MANG_THAI_ID IS NOT NULL AND lst.LICH_SU_MANG_THAI_ID > 0  AND lst.THU_TU_MUI_TIEM=4 THEN 1 ELSE 0 END) AS SO_PNCT_UV4, "
                + "  SUM (CASE WHEN lst.LICH_SU_MANG_THAI_ID IS NOT NULL AND lst.LICH_SU_MANG_THAI_ID > 0  AND lst.THU_TU_MUI_TIEM=5 THEN 1 ELSE 0 END) AS SO_PNCT_UV5, "
                + "  SUM (CASE WHEN lst.LICH_SU_MANG_THAI_ID IS NULL  AND lst.THU_TU_MUI_TIEM=1 THEN 1 ELSE 0 END) AS SO_PN1535_UV1, "
                + "  SUM (CASE WHEN lst.LICH_SU_MANG_THAI_ID IS NULL  AND lst.THU_TU_MUI_TIEM=2 THEN 1 ELSE 0 END) AS SO_PN1535_UV2, "
                + "  SUM (CASE WHEN lst.LICH_SU_MANG_THAI_ID IS NULL  AND lst.THU_TU_MUI_TIEM=3 THEN 1 ELSE 0 END) AS SO_PN1535_UV3  ";
        }
        #endregion
    }
}
