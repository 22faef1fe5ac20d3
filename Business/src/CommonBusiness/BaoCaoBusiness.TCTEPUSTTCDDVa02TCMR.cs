/*
 * Builds and runs raw Oracle SQL reports that count immunization-related records per location:
 * children flagged TRE_DUOC_BAO_VE_UVSS, post-vaccination reactions, fully vaccinated children and
 * per-vaccine doses for the 02TCMR form. Most methods share one shape: an AllLocation subquery
 * lists every place at the level set by SearchParam.CAP_ID, a DATA2 subquery groups matching
 * records by LocationId, and a LEFT JOIN with NVL2 keeps places with no records at zero. The SQL
 * fragments come from the shared BuildQuery* helpers of this partial class. The OracleParameter
 * list is filled in the order the fragments are concatenated: PARENTID, then the date parameters,
 * then PARENTID2, with the PARENTID entries added only when CAP_ID is above zero. Methods ending
 * in CongDonByDiaPhuong count from the start of SearchParam.YEAR up to TOI_NGAY instead of over a
 * TU_NGAY–TOI_NGAY range, and BaoCaoTCTE02TCMR_TIEM_TAI_CO_SO fetches places and counts separately
 * and merges them in memory by place name.
 */
using Business.Business;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Linq.Expressions;
using Oracle.ManagedDataAccess.Client;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Counts, per location, active DOI_TUONG_2 rows flagged TRE_DUOC_BAO_VE_UVSS=1 that have a
        /// LICH_SU_TIEM_KHANG_NGUYEN row with KHANG_NGUYEN_ID 172 and STT 1 dated in YEAR on or
        /// before TOI_NGAY. COUNT runs over joined rows, not distinct subjects.
        /// </summary>
        public List<TCTEBVUVSS> BaoCaoTCTE_BVUVSS_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
        {
            // NVL2 returns the count when DATA2 matched and 0 otherwise, so a place missing from
            // DATA2 after the LEFT JOIN reports 0 instead of null.
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, "
                           + " NVL2(DATA2.SO_TRE_DUOC_BAO_VE_UVSS,DATA2.SO_TRE_DUOC_BAO_VE_UVSS,0) AS SO_TRE_DUOC_BAO_VE_UVSS ";
            query += "FROM (SELECT ";
            query += BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT "; query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query += " COUNT (dt.DOI_TUONG_2_ID) AS SO_TRE_DUOC_BAO_VE_UVSS  FROM DOI_TUONG_2 dt, LICH_SU_TIEM_KHANG_NGUYEN kn  ";
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // Age is measured on the report end date, not on the vaccination date: TOI_NGAY minus
            // the birth date must be at most 730 days, so a child 730 days old on TOI_NGAY is
            // included and one 731 days old is not. The text ends with XA_DANG_KY_ID= so the next
            // fragment supplies its right-hand side.
            query += " WHERE dt.IS_ACTIVE=" + (short)0 + "  AND kn.DOI_TUONG_ID=dt.DOI_TUONG_2_ID "
                + " AND dt.TRE_DUOC_BAO_VE_UVSS=1  "
                + " AND kn.KHANG_NGUYEN_ID=172 "
                + " AND kn.STT=1 "
                + " AND kn.NGAY_TIEM IS NOT NULL AND  EXTRACT(year FROM kn.NGAY_TIEM)=:YEAR "
                + " AND TRUNC(kn.NGAY_TIEM) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') "
                + " AND TO_DATE(:TOI_NGAY2,'DD/MM/YYYY') " + " - TRUNC(dt.NGAY_SINH) "
                + " <= 2 * 365 "
                + " AND dt.XA_DANG_KY_ID= ";
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // DATA2 must expose a LocationId column for this join to line up with the AllLocation
            // rows.
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            List<OracleParameter> parameters = new List<OracleParameter>();
            // At CAP_ID 0 no parent value is bound at all.
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            parameters.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            // The same end date is bound twice because the SQL uses two placeholders for it,
            // TOI_NGAY and TOI_NGAY2.
            parameters.Add(new OracleParameter("TOI_NGAY2", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            // Database.SqlQuery maps result columns to properties by name, so the SELECT aliases
            // must match the property names of TCTEBVUVSS.
            var results = context.Database.SqlQuery<TCTEBVUVSS>(query, parameters.ToArray()).ToList();

            return results;
        }
        /// <summary>
        /// Counts distinct children with reactions whose PHAN_UNG_CHA_ID is 2 (PU_NHE) or 3
        /// (PU_NANG) and whose reaction date falls between TU_NGAY and TOI_NGAY inclusive.
        /// </summary>
        public List<TCTEPUST> BaoCaoTCTE_PUST(BaoCaoSearchBO SearchParam)
        {
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, "
                           + "NVL2(DATA2.PU_NHE,DATA2.PU_NHE,0) AS PU_NHE,NVL2(DATA2.PU_NANG,DATA2.PU_NANG,0) AS PU_NANG ";
            query += "FROM (SELECT ";
            query += BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT "; query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // COUNT(DISTINCT CASE ...) counts each DOI_TUONG_ID once per category. A child with
            // three category-2 reactions adds 1 to PU_NHE, and a child with reactions in both
            // categories adds 1 to each column. Other categories yield null, which COUNT skips.
            query += " COUNT(DISTINCT((CASE WHEN pu.PHAN_UNG_CHA_ID=2 THEN tdst.DOI_TUONG_ID ELSE null END))) AS PU_NHE, "
                + "  COUNT(DISTINCT((CASE WHEN pu.PHAN_UNG_CHA_ID=3 THEN tdst.DOI_TUONG_ID ELSE null END))) AS PU_NANG "
                + " FROM DOI_TUONG_2 dt, LICH_SU_PHAN_UNG_SAU_TIEM lspu, THEO_DOI_SAU_TIEM tdst, PHAN_UNG_SAU_TIEM pu ";
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // Reaction date minus birth date must lie between 0 and 1825 days, so reactions dated
            // before the recorded birth date are excluded. TRUNC drops the time of day, so a
            // reaction at any hour of TOI_NGAY still passes the BETWEEN.
            query += " WHERE l.IS_ACTIVE=" + (short)0 + "  AND dt.IS_ACTIVE=" + (short)0 + "  AND lspu.IS_ACTIVE=" + (short)0 + "  AND tdst.IS_ACTIVE=" + (short)0 + "  "
                + " AND lspu.THEO_DOI_SAU_TIEM_ID=tdst.THEO_DOI_SAU_TIEM_ID "
                + " AND lspu.PHAN_UNG_ID=pu.PHAN_UNG_SAU_TIEM_ID "
                + " AND tdst.DOI_TUONG_ID=dt.DOI_TUONG_2_ID "
                + " AND lspu.NGAY_PHAN_UNG IS NOT NULL  "
                + " AND pu.PHAN_UNG_CHA_ID IS NOT NULL "
                + " AND (TRUNC(lspu.NGAY_PHAN_UNG) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) "
                + " AND TRUNC(lspu.NGAY_PHAN_UNG) - TRUNC(dt.NGAY_SINH) "
                + "  between 0 and 365*5 "
                + " AND dt.XA_DANG_KY_ID= ";
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            List<OracleParameter> parameters = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            // TU_NGAY and TOI_NGAY are bound as given and parsed in SQL with DD/MM/YYYY, so the
            // SearchParam values must follow that format.
            parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            var results = context.Database.SqlQuery<TCTEPUST>(query, parameters.ToArray()).ToList();

            return results;
        }
        /// <summary>
        /// Same counts as BaoCaoTCTE_PUST, but the window is cumulative: the reaction year must
        /// equal YEAR and the date must be on or before TOI_NGAY. If TOI_NGAY falls in a later
        /// year, all of YEAR counts; if it falls in an earlier year, nothing matches.
        /// </summary>
        public List<TCTEPUST> BaoCaoTCTE_PUST_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
        {
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, "
                           + "NVL2(DATA2.PU_NHE,DATA2.PU_NHE,0) AS PU_NHE,NVL2(DATA2.PU_NANG,DATA2.PU_NANG,0) AS PU_NANG ";
            query += "FROM (SELECT ";
            query += BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT "; query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query += " COUNT(DISTINCT((CASE WHEN pu.PHAN_UNG_CHA_ID=2 THEN tdst.DOI_TUONG_ID ELSE null END))) AS PU_NHE, "
                   + "  COUNT(DISTINCT((CASE WHEN pu.PHAN_UNG_CHA_ID=3 THEN tdst.DOI_TUONG_ID ELSE null END))) AS PU_NANG "
                   + " FROM DOI_TUONG_2 dt, LICH_SU_PHAN_UNG_SAU_TIEM lspu, THEO_DOI_SAU_TIEM tdst, PHAN_UNG_SAU_TIEM pu ";
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            query += " WHERE l.IS_ACTIVE=" + (short)0 + "  AND dt.IS_ACTIVE=" + (short)0 + "  AND lspu.IS_ACTIVE=" + (short)0 + "  AND tdst.IS_ACTIVE=" + (short)0 + "  "
                    + " AND lspu.THEO_DOI_SAU_TIEM_ID=tdst.THEO_DOI_SAU_TIEM_ID "
                    + " AND lspu.PHAN_UNG_ID=pu.PHAN_UNG_SAU_TIEM_ID "
                    + " AND tdst.DOI_TUONG_ID=dt.DOI_TUONG_2_ID "
                    + " AND lspu.NGAY_PHAN_UNG IS NOT NULL  "
                    + " AND pu.PHAN_UNG_CHA_ID IS NOT NULL "
                    + " AND EXTRACT(year FROM lspu.NGAY_PHAN_UNG)=:YEAR"
                    + " AND TRUNC(lspu.NGAY_PHAN_UNG) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') "
                    + " AND TRUNC(lspu.NGAY_PHAN_UNG) - TRUNC(dt.NGAY_SINH) "
                    + "  between 0 and 365*5 "
                    + " AND dt.XA_DANG_KY_ID= ";
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            List<OracleParameter> parameters = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            // Only YEAR and TOI_NGAY are bound; this query has no TU_NGAY placeholder.
            parameters.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            var results = context.Database.SqlQuery<TCTEPUST>(query, parameters.ToArray()).ToList();

            return results;
        }
        /// <summary>
        /// For each location, counts active DOI_TUONG_2 rows whose NGAY_TIEM_CHUNG_DAY_DU lies
        /// between TU_NGAY and TOI_NGAY.
        /// </summary>
        public List<TCTETCDD> BaoCaoTCTE_GetTCDD(BaoCaoSearchBO SearchParam)
        {
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, "
                           + "NVL2(DATA2.SO_TCDD,DATA2.SO_TCDD,0) AS SO_TCDD,NVL2(DATA2.SO_TIEM_DU_8MUI,DATA2.SO_TIEM_DU_8MUI,0) AS SO_TIEM_DU_8MUI ";
            query += "FROM (SELECT ";
            query += BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT "; query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // SO_TIEM_DU_8MUI counts every row that passes the filter, while SO_TCDD counts only
            // rows with TIEM_CHUNG_DAY_DU=1, so SO_TCDD is at most SO_TIEM_DU_8MUI.
            query += " SUM (CASE WHEN c.TIEM_CHUNG_DAY_DU=1 THEN 1 ELSE 0 END) AS SO_TCDD, "
                + " COUNT (c.DOI_TUONG_2_ID) AS SO_TIEM_DU_8MUI "
                + " FROM DOI_TUONG_2 c ";
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // NVL treats a null NGUNG_THEO_DOI as 0, so only rows with a non-zero value there are
            // excluded.
            query += " WHERE l.IS_ACTIVE=" + (short)0 + "  AND c.IS_ACTIVE=" + (short)0 + "  "
                + " AND c.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL AND  NVL(c.NGUNG_THEO_DOI,0) = 0"
                + " AND (TRUNC(c.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) "
                + " AND c.XA_DANG_KY_ID= ";
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            List<OracleParameter> parameters = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            var results = context.Database.SqlQuery<TCTETCDD>(query, parameters.ToArray()).ToList();

            return results;
        }
        /// <summary>
        /// Cumulative form of BaoCaoTCTE_GetTCDD, covering YEAR up to TOI_NGAY. Its WHERE clause
        /// has no NGUNG_THEO_DOI condition, so rows with that flag set are counted as well.
        /// </summary>
        public List<TCTETCDD> BaoCaoTCTE_GetTCDD_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
        {
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, "
                           + "NVL2(DATA2.SO_TCDD,DATA2.SO_TCDD,0) AS SO_TCDD,NVL2(DATA2.SO_TIEM_DU_8MUI,DATA2.SO_TIEM_DU_8MUI,0) AS SO_TIEM_DU_8MUI ";
            query += "FROM (SELECT ";
            query += BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT "; query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query += " SUM (CASE WHEN c.TIEM_CHUNG_DAY_DU=1 THEN 1 ELSE 0 END) AS SO_TCDD, "
                + " COUNT (c.DOI_TUONG_2_ID) AS SO_TIEM_DU_8MUI "
                + " FROM DOI_TUONG_2 c ";
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            query += " WHERE l.IS_ACTIVE=" + (short)0 + "  AND c.IS_ACTIVE=" + (short)0 + "  "
                + " AND c.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL AND  EXTRACT(year FROM c.NGAY_TIEM_CHUNG_DAY_DU)=:YEAR"
                + " AND TRUNC(c.NGAY_TIEM_CHUNG_DAY_DU) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') "
                + " AND c.XA_DANG_KY_ID= ";
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            List<OracleParameter> parameters = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            parameters.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            var results = context.Database.SqlQuery<TCTETCDD>(query, parameters.ToArray()).ToList();

            return results;
        }
        /// <summary>
        /// Per-vaccine 02TCMR counts grouped by the child's registered commune (XA_DANG_KY_ID).
        /// Doses count only when TRANG_THAI_MUI_TIEM is 2, a VACXIN_ID is present and the dose date
        /// lies between TU_NGAY and TOI_NGAY.
        /// </summary>
        public List<TCTEMau02TCMR> BaoCaoTCTE02TCMR(BaoCaoSearchBO SearchParam)
        {
            // The summary columns are fixed zeros so each row still fills every field of
            // TCTEMau02TCMR. The per-vaccine columns are appended by
            // BuildQuerySelectDataTCTE02FromJoin.
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, "
                           + " 0 AS SO_TRE_DUOI_1_TUOI,  0 AS SO_TCDD , 0 AS SO_TIEM_DU_8MUI, 0 AS SO_TRE_DUOC_BAO_VE_UVSS , 0 AS PU_NHE , 0 AS PU_NANG , ";
            query += BuildQuerySelectDataTCTE02FromJoin();
            query += "FROM (SELECT ";
            query += BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT "; query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // The DATA2 column list comes from BuildQuerySelectDataTCTE02FromTable and is placed
            // after the location columns.
            query += BuildQuerySelectDataTCTE02FromTable();
            query += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst ";
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            query += " WHERE dt.IS_ACTIVE=" + (short)0 + " AND l.IS_ACTIVE=" + (short)0 + "  AND lst.IS_ACTIVE=" + (short)0 + "  "
                    + " AND lst.TRANG_THAI_MUI_TIEM = 2  "
                    + " AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  "
                    + " AND lst.NGAY_TIEM IS NOT NULL AND lst.VACXIN_ID IS NOT NULL AND  "
                    + " (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) "
                    + " AND dt.XA_DANG_KY_ID= ";
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            List<OracleParameter> parameters = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            var results = context.Database.SqlQuery<TCTEMau02TCMR>(query, parameters.ToArray()).ToList();
            return results;
        }
        /// <summary>
        /// Same per-vaccine counts, but a dose goes to the commune of the facility where it was
        /// given (CS.XA_ID) rather than the child's registered commune, and only doses with
        /// LOAI_CO_SO_TIEM 0 count. It runs two queries and merges the results in memory instead of
        /// using a SQL LEFT JOIN.
        /// </summary>
        public List<TCTEMau02TCMR> BaoCaoTCTE02TCMR_TIEM_TAI_CO_SO(BaoCaoSearchBO SearchParam)
        {
            // lay ds cac tinh thanh,quan huyen, xa
            List<TCTEMau02TCMR> ds_all = BaoCaoTCTE02TCMR_ALLLocation(SearchParam);
            // With no places there is nothing to merge into, so the null or empty list is returned
            // unchanged.
            if (ds_all == null || ds_all.Count == 0) return ds_all;

            // them dk vao query cu
            string query = " SELECT 0 AS SO_TRE_DUOI_1_TUOI,  0 AS SO_TCDD , 0 AS SO_TIEM_DU_8MUI, 0 AS SO_TRE_DUOC_BAO_VE_UVSS , 0 AS PU_NHE , 0 AS PU_NANG, ";
            // There is no AllLocation wrapper, so this query returns only places with at least one
            // matching dose; ds_all supplies the zero rows for the rest.
            query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query += BuildQuerySelectDataTCTE02FromTable();
            query += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, COSOTIEMCHUNG CS ";
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The CO_SO_ID join to COSOTIEMCHUNG drops doses whose facility has no row there.
            query += " WHERE dt.IS_ACTIVE=" + (short)0 + " AND l.IS_ACTIVE=" + (short)0 + "  AND lst.IS_ACTIVE=" + (short)0 + "  "
                    + " AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL AND lst.VACXIN_ID IS NOT NULL AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID "
                    + " AND " + " TRUNC(lst.NGAY_TIEM) >= TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TRUNC(lst.NGAY_TIEM) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') "
                    + " AND lst.LOAI_CO_SO_TIEM = 0 "
                    + " AND lst.CO_SO_ID=CS.COSO_ID AND CS.XA_ID= ";
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);

            List<OracleParameter> parameters = new List<OracleParameter>();
            // The dates are formatted from the DateTime fields as dd/MM/yyyy to match the TO_DATE
            // format. They are bound before PARENTID, following the order of the assembled text.
            parameters.Add(new OracleParameter("TU_NGAY", SearchParam.dtTU_NGAY.ToString("dd/MM/yyyy")));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.dtTOI_NGAY.ToString("dd/MM/yyyy")));
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }

            // get danh sach du lieu tu table
            List<TCTEMau02TCMR> dsFromTable
                = context.Database.SqlQuery<TCTEMau02TCMR>(query, parameters.ToArray()).ToList();
            // If no doses matched, every place keeps its zero row from ds_all.
            if (dsFromTable == null || dsFromTable.Count == 0) return ds_all;

            // Keys are place names, so Dictionary.Add throws ArgumentException if two places in
            // ds_all share a TEN_DIA_PHUONG.
            Dictionary<string, TCTEMau02TCMR> dic_temp = new Dictionary<string, TCTEMau02TCMR>();
            for (int i = 0; i < ds_all.Count; i++)
            {
                string location = ds_all.ElementAt(i).TEN_DIA_PHUONG;
                dic_temp.Add(location, ds_all.ElementAt(i));
            }
            // A counted row replaces the zero row with the same name, and counted rows whose name
            // is not in ds_all are dropped. Example: if ds_all holds A, B and C and dsFromTable
            // holds B and D, the result is A with zeros, B with counts, and C with zeros.
            for (int i = 0; i < dsFromTable.Count; i++)
            {
                string location = dsFromTable.ElementAt(i).TEN_DIA_PHUONG;
                if (dic_temp.ContainsKey(location))
                    dic_temp[location] = dsFromTable.ElementAt(i);
            }
            List<TCTEMau02TCMR> ret_ds = new List<TCTEMau02TCMR>();
            // Assigning to an existing key adds no entries, so the output has ds_all.Count rows,
            // read back in dictionary enumeration order.
            for (int i = 0; i < dic_temp.Count; i++)
            {
                ret_ds.Add(dic_temp.ElementAt(i).Value);
            }
            return ret_ds;
        }
        /// <summary>
        /// Returns one all-zero TCTEMau02TCMR row per place at the level set by CAP_ID. It serves
        /// as the full place list for BaoCaoTCTE02TCMR_TIEM_TAI_CO_SO.
        /// </summary>
        public List<TCTEMau02TCMR> BaoCaoTCTE02TCMR_ALLLocation(BaoCaoSearchBO SearchParam)
        {
            string query = "SELECT 0 AS SO_TRE_DUOI_1_TUOI,  0 AS SO_TCDD , 0 AS SO_TIEM_DU_8MUI, 0 AS SO_TRE_DUOC_BAO_VE_UVSS , 0 AS PU_NHE , 0 AS PU_NANG , "
                           + " 0 AS VGBSS_TRUOC_24, 0 AS VGBSS_SAU_24, 0 AS BCG,0 AS DPT1,0 AS OPV1,0 AS DPT2,0 AS OPV2,0 AS DPT3,0 AS OPV3,0 AS IPV,0 AS SOI1, ";
            // lua theo co cap nguoi dung
            if (SearchParam.CAP_ID == 0)
            {
                // CAP_ID 0 lists all active provinces with their VUNG_MIEN, 1 lists the provinces
                // whose VUNG_MIEN equals PARENTID, 2 lists the districts of a province, and 3
                // lists the communes of a district. No branch appends a FROM clause for CAP_ID
                // values outside 0 to 4.
                query += "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG , l.VUNG_MIEN AS VUNG_MIEN_ID  FROM TINH l WHERE l.IS_ACTIVE=" + (short)0 + "  ";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                query += "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG   FROM TINH l WHERE l.IS_ACTIVE=" + (short)0 + "  AND l.VUNG_MIEN=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                query += "l.HUYEN_ID AS LocationId, l.TENHUYEN AS TEN_DIA_PHUONG   FROM HUYEN l WHERE l.IS_ACTIVE=" + (short)0 + "  AND l.TINH_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                query += "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG   FROM XA l WHERE l.IS_ACTIVE=" + (short)0 + "  AND l.HUYEN_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                // CAP_ID 4 yields at most one row, the commune whose XA_ID equals PARENTID.
                query += "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG   FROM XA l WHERE l.IS_ACTIVE=" + (short)0 + "  AND l.XA_ID=:PARENTID ";
            }

            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);

            List<OracleParameter> parameters = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                // PARENTID is the only parameter, and the list stays empty at CAP_ID 0, where the
                // query has no placeholder.
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            var results = context.Database.SqlQuery<TCTEMau02TCMR>(query, parameters.ToArray()).ToList();
            return results;
        }
    }
}
