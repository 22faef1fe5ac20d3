/*
 * Builds and runs Oracle report queries that count, for each location, rows of DOI_TUONG_2 that
 * reached TIEM_CHUNG_DAY_DU or DU_MUI_BAI_LIET within the chosen filters. Every method puts the
 * location list from BuildQueryAllLocations in a subquery and LEFT JOINs it on LocationId to a
 * per-location aggregate. That aggregate is built from the ...ForLichSuTiem builders. NULL counts
 * are then turned into 0, so locations with no matches still appear. Filter text is concatenated
 * into the SQL, while bind values are collected separately, so each placeholder written into the
 * text needs a parameter of the same name added in the same relative order. The _02 variants
 * switch filters on LOAI_SO_LIEU and LOAI_BAO_CAO, and the overloads taking a TCMR_TYPE run
 * through the inherited Query method with Dapper DynamicParameters instead of
 * context.Database.SqlQuery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DAL;
using System.Security.Cryptography;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using Model;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Business.Business;
using Dapper;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        #region  BÁO CÁO TỔNG HỢP THỰC HIỆN TIÊM TCMR
        /// <summary>
        /// Counts, for each location, DOI_TUONG_2 rows whose NGAY_TIEM_CHUNG_DAY_DU lies between
        /// TU_NGAY and TOI_NGAY. SO_TCDD holds the rows flagged TIEM_CHUNG_DAY_DU = 1, and
        /// SO_TIEM_DU_8MUI holds all matching rows. Here the completion-date range and the
        /// birth-year threshold are applied unconditionally, unlike in the _02 variants.
        /// </summary>
        public List<TCTETCDD> LayDuLieuBaoCao_01KN1TTCMR_TCDD_v2(BaoCaoSearchBO SearchParam)
        {
            string cauTruyVan = "";
            // NVL2(x, x, 0) yields x when it is not NULL and 0 otherwise. A location with no
            // joined DATA2 row gets NULL from the LEFT JOIN, so it is reported as 0 rather than
            // NULL.
            cauTruyVan += @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, NVL2(DATA2.SO_TCDD,DATA2.SO_TCDD,0) AS SO_TCDD,NVL2(DATA2.SO_TIEM_DU_8MUI,DATA2.SO_TIEM_DU_8MUI,0) AS SO_TIEM_DU_8MUI ";
            cauTruyVan += "FROM (SELECT ";
            cauTruyVan += BuildQueryAllLocations(SearchParam);
            cauTruyVan += ") AllLocation ";
            // join tiem chung day du
            cauTruyVan += " LEFT JOIN (SELECT ";
            cauTruyVan += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // The SUM counts only rows with the flag equal to 1, while COUNT of the non-null key
            // counts every row that passes the WHERE. For example, 5 rows with 3 flagged give
            // SO_TCDD 3 and SO_TIEM_DU_8MUI 5.
            cauTruyVan += " SUM (CASE WHEN c.TIEM_CHUNG_DAY_DU=1 THEN 1 ELSE 0 END) AS SO_TCDD,  COUNT (c.DOI_TUONG_2_ID) AS SO_TIEM_DU_8MUI ";
            cauTruyVan += " FROM DOI_TUONG_2 c ";
            cauTruyVan += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The alias l is not declared in this text; it comes from the FROM builder output
            // appended just above. Both location and subject rows must have IS_ACTIVE = 0.
            cauTruyVan += " WHERE l.IS_ACTIVE=0";
            cauTruyVan += "  AND c.IS_ACTIVE=0";
            cauTruyVan += "  AND c.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL";
            // TRUNC removes the time of day, so both bounds are whole days inclusive. With
            // 01/01/2024 to 31/01/2024, a row stamped 31/01/2024 15:00 is kept. The bounds arrive
            // as strings that TO_DATE parses as DD/MM/YYYY.
            cauTruyVan += " AND  (TRUNC(c.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
            // NVL keeps rows whose NGUNG_THEO_DOI is NULL or 0. The birth-year test keeps years
            // from P_NAM - 1 upward; for YEAR 2024, births in 2023 and later pass.
            cauTruyVan += " AND NVL(c.NGUNG_THEO_DOI,0) = 0  and EXTRACT(YEAR FROM c.NGAY_SINH) >= :P_NAM - 1 ";
            // The comparison is left open after "=", and the WHERE builder's text supplies its
            // right-hand side.
            cauTruyVan += " AND c.XA_DANG_KY_ID= ";
            cauTruyVan += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            cauTruyVan += "GROUP BY ";
            cauTruyVan += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            // The ORDER BY text is placed inside the DATA2 subquery, directly after the GROUP BY
            // list.
            cauTruyVan += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            cauTruyVan += ") DATA2 ";
            // The LEFT JOIN keeps every location from AllLocation, even those without any
            // aggregate row.
            cauTruyVan += " ON DATA2.LocationId=AllLocation.LocationId ";

            #region Oracle Parameter
            List<OracleParameter> parameters = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            parameters.Add(new OracleParameter("P_NAM", SearchParam.YEAR));
            if (SearchParam.CAP_ID > 0)
            {
                // PARENTID2 gets its value from a second call to BuildQueryGetParentId with the
                // same SearchParam, so it carries the same value as PARENTID under a separate
                // name.
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }


            #endregion
            // PARENTID is added only when CAP_ID is above 0, so the location builders are expected
            // to emit the :PARENTID placeholder only in that case. The list is filled in the order
            // the placeholders appear in the text: PARENTID, TU_NGAY, TOI_NGAY, P_NAM, PARENTID2.
            return context.Database.SqlQuery<TCTETCDD>(cauTruyVan, parameters.ToArray()).ToList();
        }


        #region  BÁO CÁO TỔNG HỢP THỰC HIỆN TIÊM TCMR
        /// <summary>
        /// Same report as the method above, but the filters are optional. LOAI_SO_LIEU controls the
        /// completion-date range, and LOAI_BAO_CAO chooses between a birth-date range and the
        /// birth-year threshold. Each parameter is added at the moment its placeholder text is
        /// appended, so the list order follows the text.
        /// </summary>
        public List<TCTETCDD> LayDuLieuBaoCao_01KN1TTCMR_TCDD_02(BaoCaoSearchBO SearchParam)
        {
            List<OracleParameter> parameters = new List<OracleParameter>();
            string cauTruyVan = "";
            cauTruyVan += @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, NVL2(DATA2.SO_TCDD,DATA2.SO_TCDD,0) AS SO_TCDD,NVL2(DATA2.SO_TIEM_DU_8MUI,DATA2.SO_TIEM_DU_8MUI,0) AS SO_TIEM_DU_8MUI ";
            cauTruyVan += "FROM (SELECT ";
            cauTruyVan += BuildQueryAllLocations(SearchParam);
            if (SearchParam.CAP_ID > 0)
            {
                // PARENTID is added right after the location text, matching where its placeholder
                // would appear, before any filter parameters.
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            cauTruyVan += ") AllLocation ";
            // join tiem chung day du
            cauTruyVan += " LEFT JOIN (SELECT ";
            cauTruyVan += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            cauTruyVan += " SUM (CASE WHEN c.TIEM_CHUNG_DAY_DU=1 THEN 1 ELSE 0 END) AS SO_TCDD,  COUNT (c.DOI_TUONG_2_ID) AS SO_TIEM_DU_8MUI ";
            cauTruyVan += " FROM DOI_TUONG_2 c ";
            cauTruyVan += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            cauTruyVan += " WHERE l.IS_ACTIVE=0";
            cauTruyVan += "  AND c.IS_ACTIVE=0";
            cauTruyVan += "  AND c.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL  ";

            // When LOAI_SO_LIEU is anything other than 1, no completion-date bounds are written.
            // Every row with a non-null NGAY_TIEM_CHUNG_DAY_DU can then be counted, and TU_NGAY
            // and TOI_NGAY are not bound.
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                cauTruyVan += " AND (TRUNC(c.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
                parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }

            // With LOAI_BAO_CAO equal to 1, the birth-date range replaces the birth-year
            // threshold. Each side is added only when its string is non-empty, so either end can
            // stay open.
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                if (!string.IsNullOrEmpty(SearchParam.NGAYSINH_TU_NGAY))
                {
                    // A birth on the start date itself passes, because the comparison is
                    // greater-or-equal against midnight of that day.
                    cauTruyVan += " AND c.NGAY_SINH >= TO_DATE(:P_NGAYSINH_TU_NGAY, 'dd/MM/yyyy') ";
                    parameters.Add(new OracleParameter("P_NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY));
                }
                if (!string.IsNullOrEmpty(SearchParam.NGAYSINH_TOI_NGAY))
                {
                    // Adding 1 to the parsed date makes the bound exclusive at the next midnight,
                    // so the whole end day is included. With '15/03/2020', the bound is 16/03/2020
                    // 00:00, and a birth at 15/03/2020 23:30 passes.
                    cauTruyVan += " AND c.NGAY_SINH < TO_DATE(:P_NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
                    parameters.Add(new OracleParameter("P_NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY));
                }
            }
            else
            {
                cauTruyVan += "  AND EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1 ";
                parameters.Add(new OracleParameter("P_NAM", SearchParam.YEAR));
            }
            // PARENTID2 is added after all filter parameters but before the WHERE builder's text
            // is appended, which keeps it last, in line with the position of that text.
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            cauTruyVan += " AND NVL(c.NGUNG_THEO_DOI,0) = 0  AND c.XA_DANG_KY_ID= ";
            cauTruyVan += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            cauTruyVan += "GROUP BY ";
            cauTruyVan += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            cauTruyVan += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            cauTruyVan += ") DATA2 ";
            cauTruyVan += " ON DATA2.LocationId=AllLocation.LocationId ";


            var listResult = new List<TCTETCDD>();
            try
            {
                // The 20-second limit is set on context.Database and is not restored afterwards,
                // so it stays on that object once this call returns.
                context.Database.CommandTimeout = 20;
                return context.Database.SqlQuery<TCTETCDD>(cauTruyVan, parameters.ToArray()).ToList();
            }
            catch (System.Exception ex)
            {

                // Whatever the exception type, this fixed message and the exception are written to
                // the console. The bare throw then rethrows the same exception with its original
                // stack trace.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            return listResult;
        }

        /// <summary>
        /// Builds the same SQL text as the overload above, but collects the values in Dapper
        /// DynamicParameters, which hold them by name. It then executes through the inherited Query
        /// method, passing cnn.NIIS_VALUE as its second argument.
        /// </summary>
        public List<TCTETCDD> LayDuLieuBaoCao_01KN1TTCMR_TCDD_02(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            DynamicParameters parameters = new DynamicParameters();
            string cauTruyVan = "";
            cauTruyVan += @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, NVL2(DATA2.SO_TCDD,DATA2.SO_TCDD,0) AS SO_TCDD,NVL2(DATA2.SO_TIEM_DU_8MUI,DATA2.SO_TIEM_DU_8MUI,0) AS SO_TIEM_DU_8MUI ";
            cauTruyVan += "FROM (SELECT ";
            cauTruyVan += BuildQueryAllLocations(SearchParam);
            if (SearchParam.CAP_ID > 0)
            {
                // PARENTID is recorded only when CAP_ID is above 0, which is the same condition
                // the other methods use for this value.
                parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            cauTruyVan += ") AllLocation ";
            // join tiem chung day du
            cauTruyVan += " LEFT JOIN (SELECT ";
            cauTruyVan += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            cauTruyVan += " SUM (CASE WHEN c.TIEM_CHUNG_DAY_DU=1 THEN 1 ELSE 0 END) AS SO_TCDD,  COUNT (c.DOI_TUONG_2_ID) AS SO_TIEM_DU_8MUI ";
            cauTruyVan += " FROM DOI_TUONG_2 c ";
            cauTruyVan += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            cauTruyVan += " WHERE l.IS_ACTIVE=0";
            cauTruyVan += "  AND c.IS_ACTIVE=0";
            cauTruyVan += "  AND c.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL  ";

            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                cauTruyVan += " AND (TRUNC(c.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
                // The date strings are passed as they are, and TO_DATE in the SQL does the
                // parsing.
                parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
                parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            }

            // The birth-date filters follow the same rules as the previous overload: each bound is
            // optional when LOAI_BAO_CAO is 1, and otherwise the P_NAM - 1 year threshold applies.
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                if (!string.IsNullOrEmpty(SearchParam.NGAYSINH_TU_NGAY))
                {
                    cauTruyVan += " AND c.NGAY_SINH >= TO_DATE(:P_NGAYSINH_TU_NGAY, 'dd/MM/yyyy') ";
                    parameters.Add("P_NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                }
                if (!string.IsNullOrEmpty(SearchParam.NGAYSINH_TOI_NGAY))
                {
                    cauTruyVan += " AND c.NGAY_SINH < TO_DATE(:P_NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
                    parameters.Add("P_NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);
                }
            }
            else
            {
                cauTruyVan += "  AND EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1 ";
                parameters.Add("P_NAM", SearchParam.YEAR);
            }
            cauTruyVan += " AND NVL(c.NGUNG_THEO_DOI,0) = 0  AND c.XA_DANG_KY_ID= ";
            cauTruyVan += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            cauTruyVan += "GROUP BY ";
            cauTruyVan += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            cauTruyVan += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            cauTruyVan += ") DATA2 ";
            cauTruyVan += " ON DATA2.LocationId=AllLocation.LocationId ";

            var listResult = new List<TCTETCDD>();
            try
            {
                // Runs the query with a 20-second timeout. Any exception is logged and rethrown, as
                // in the overload above.
                return Query<TCTETCDD>(cauTruyVan, cnn.NIIS_VALUE, parameters, null, true, 20, System.Data.CommandType.Text).ToList();
            }
            catch (System.Exception ex)
            {

                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            return listResult;
        }

        #endregion

        #endregion

        /// <summary>
        /// Counts, for each location, distinct ma_doi_tuong values among DOI_TUONG_2 rows with
        /// DU_MUI_BAI_LIET = 1, a non-null NGAY_DU_MUI_BAI_LIET inside TU_NGAY..TOI_NGAY, and at
        /// least one lich_su_tiem_2 row. The aggregate is built in two levels: an inner grouping by
        /// location and subject, and an outer count per location.
        /// </summary>
        public List<TCTEIPV> LayDuLieuBaoCao_01KN1TTCMR_IPV(BaoCaoSearchBO SearchParam)
        {
            string cauTruyVan = "";
            cauTruyVan += @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, NVL2(DATA2.SO_IPV,DATA2.SO_IPV,0) AS SO_IPV ";
            cauTruyVan += "FROM (SELECT ";
            cauTruyVan += BuildQueryAllLocations(SearchParam);
            cauTruyVan += ") AllLocation ";
            // The outer query reads locationid and ten_dia_phuong from Temp, so the select
            // builder's columns appended below have to carry those names.
            cauTruyVan += @" LEFT JOIN ( select temp.locationid,
                                temp.ten_dia_phuong,
                                count(temp.ma_doi_tuong) as SO_IPV
                        from(SELECT ";
            cauTruyVan += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            cauTruyVan += " c.ma_doi_tuong ";
            // This is a comma join to lich_su_tiem_2, matched in the WHERE below. A subject yields
            // one row for each history entry and is dropped entirely when it has none.
            cauTruyVan += " FROM DOI_TUONG_2 c, lich_su_tiem_2 lst ";
            cauTruyVan += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            cauTruyVan += " WHERE l.IS_ACTIVE=0";
            cauTruyVan += "  AND c.IS_ACTIVE=0";
            cauTruyVan += "  AND c.NGAY_DU_MUI_BAI_LIET IS NOT NULL";
            cauTruyVan += "  AND c.DU_MUI_BAI_LIET = 1";
            cauTruyVan += "  AND c.doi_tuong_2_id = lst.doi_tuong_id";
            // TRUNC makes both ends whole inclusive days, as in
            // LayDuLieuBaoCao_01KN1TTCMR_TCDD_v2.
            cauTruyVan += " AND (TRUNC(c.NGAY_DU_MUI_BAI_LIET) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
            cauTruyVan += "and EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1 ";
            // TOI_NGAY_2 is bound to the same TOI_NGAY value under a second name. It limits births
            // to dates on or before the last day of the range.
            cauTruyVan += " AND TRUNC(c.NGAY_SINH) <= TO_DATE(:TOI_NGAY_2,'DD/MM/YYYY')  ";
            cauTruyVan += " AND NVL(c.NGUNG_THEO_DOI,0) = 0  AND c.XA_DANG_KY_ID= ";
            cauTruyVan += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            cauTruyVan += "GROUP BY ";
            cauTruyVan += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            // Adding ma_doi_tuong to the grouping collapses each subject's history rows into one
            // inner row per location and subject. The outer COUNT then counts subjects, not
            // history entries. For example, a subject with 4 lich_su_tiem_2 rows contributes 1 to
            // SO_IPV.
            cauTruyVan += ",c.ma_doi_tuong ";
            cauTruyVan += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            cauTruyVan += @") Temp GROUP BY
                        temp.locationid,
                        temp.ten_dia_phuong
                     ) DATA2 ON DATA2.LocationId=AllLocation.LocationId ";

            #region Oracle Parameter
            List<OracleParameter> parameters = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            parameters.Add(new OracleParameter("P_NAM", SearchParam.YEAR));
            // TOI_NGAY_2 is added after P_NAM, which is where its placeholder follows in the text.
            parameters.Add(new OracleParameter("TOI_NGAY_2", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }

            #endregion
            return context.Database.SqlQuery<TCTEIPV>(cauTruyVan, parameters.ToArray()).ToList();
        }

        /// <summary>
        /// Counts, for each location, rows with DU_MUI_BAI_LIET = 1 directly from DOI_TUONG_2,
        /// without joining lich_su_tiem_2. Filters are optional, as in the TCDD _02 variant. Unlike
        /// that method, the SQL text is finished first and the parameters are added afterwards in a
        /// separate block, so the conditions in the two places must be changed together.
        /// </summary>
        public List<TCTEIPV> LayDuLieuBaoCao_01KN1TTCMR_IPV_02(BaoCaoSearchBO SearchParam)
        {
            string cauTruyVan = "";
            cauTruyVan += @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, NVL2(DATA2.SO_IPV,DATA2.SO_IPV,0) AS SO_IPV ";
            cauTruyVan += "FROM (SELECT ";
            cauTruyVan += BuildQueryAllLocations(SearchParam);
            cauTruyVan += ") AllLocation ";
            cauTruyVan += " LEFT JOIN (SELECT ";
            cauTruyVan += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // The WHERE does not require DU_MUI_BAI_LIET = 1, so the CASE does the filtering. Rows
            // with a non-null date but another flag value are grouped but add 0.
            cauTruyVan += " SUM (CASE WHEN c.DU_MUI_BAI_LIET=1 THEN 1 ELSE 0 END) AS SO_IPV ";
            cauTruyVan += " FROM DOI_TUONG_2 c ";
            cauTruyVan += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            cauTruyVan += " WHERE l.IS_ACTIVE=0";
            cauTruyVan += "  AND c.IS_ACTIVE=0";
            cauTruyVan += "  AND c.NGAY_DU_MUI_BAI_LIET IS NOT NULL  ";

            List<OracleParameter> parameters = new List<OracleParameter>();
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                // The range is half-open and is applied to the raw column without TRUNC. With
                // TOI_NGAY '31/12/2023', rows up to, but not including, 01/01/2024 00:00 match.
                cauTruyVan += " AND c.NGAY_DU_MUI_BAI_LIET >= TO_DATE(:TU_NGAY, 'dd/MM/yyyy') " +
                    " AND c.NGAY_DU_MUI_BAI_LIET < TO_DATE(:TOI_NGAY, 'dd/MM/yyyy') + 1 ";
            }

            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                // An empty or null birth-date bound leaves that side of the range open. The
                // matching parameters are added below under the same conditions.
                if (!string.IsNullOrEmpty(SearchParam.NGAYSINH_TU_NGAY))
                {
                    cauTruyVan += " AND c.NGAY_SINH >= TO_DATE(:P_NGAYSINH_TU_NGAY, 'dd/MM/yyyy') ";
                }
                if (!string.IsNullOrEmpty(SearchParam.NGAYSINH_TOI_NGAY))
                {
                    cauTruyVan += " AND c.NGAY_SINH < TO_DATE(:P_NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
                }
            }
            else
            {
                // Written only when LOAI_BAO_CAO is not 1, and the P_NAM parameter is added under
                // the same else branch below.
                cauTruyVan += " AND EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1  ";
            }
            cauTruyVan += " AND NVL(c.NGUNG_THEO_DOI,0) = 0  AND c.XA_DANG_KY_ID= ";
            cauTruyVan += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            cauTruyVan += "GROUP BY ";
            cauTruyVan += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            cauTruyVan += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            cauTruyVan += ") DATA2 ";
            cauTruyVan += " ON DATA2.LocationId=AllLocation.LocationId ";

            #region Oracle Parameter
            // This block repeats the text-building conditions in the same sequence: PARENTID, the
            // date range, the birth-date bounds or P_NAM, and then PARENTID2. That matches the
            // order in which their placeholders appear.
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }

            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                if (!string.IsNullOrEmpty(SearchParam.NGAYSINH_TU_NGAY))
                {
                    parameters.Add(new OracleParameter("P_NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY));
                }
                if (!string.IsNullOrEmpty(SearchParam.NGAYSINH_TOI_NGAY))
                {
                    parameters.Add(new OracleParameter("P_NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY));
                }
            }
            else
            {
                parameters.Add(new OracleParameter("P_NAM", SearchParam.YEAR));
            }
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }

            #endregion
            var listResult = new List<TCTEIPV>();
            try
            {
                // As in the TCDD _02 overload, the 20-second limit is set on context.Database and
                // remains set after the query.
                context.Database.CommandTimeout = 20;
                return context.Database.SqlQuery<TCTEIPV>(cauTruyVan, parameters.ToArray()).ToList();
            }
            catch (System.Exception ex)
            {

                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            return listResult;
        }

        /// <summary>
        /// A DynamicParameters version of the method above, executed through the inherited Query
        /// method with cnn.NIIS_VALUE. P_NAM is added while the text is built, and the other values
        /// are added in the block after it. Because DynamicParameters holds values by name, the
        /// order of adds differs from the placeholder order here.
        /// </summary>
        public List<TCTEIPV> LayDuLieuBaoCao_01KN1TTCMR_IPV_02(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            string cauTruyVan = "";
            cauTruyVan += @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, NVL2(DATA2.SO_IPV,DATA2.SO_IPV,0) AS SO_IPV ";
            cauTruyVan += "FROM (SELECT ";
            cauTruyVan += BuildQueryAllLocations(SearchParam);
            cauTruyVan += ") AllLocation ";
            cauTruyVan += " LEFT JOIN (SELECT ";
            cauTruyVan += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            cauTruyVan += " SUM (CASE WHEN c.DU_MUI_BAI_LIET=1 THEN 1 ELSE 0 END) AS SO_IPV ";
            cauTruyVan += " FROM DOI_TUONG_2 c ";
            cauTruyVan += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            cauTruyVan += " WHERE l.IS_ACTIVE=0";
            cauTruyVan += "  AND c.IS_ACTIVE=0";
            cauTruyVan += "  AND c.NGAY_DU_MUI_BAI_LIET IS NOT NULL  ";

            DynamicParameters parameters = new DynamicParameters();
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                // The completion-date bounds appear only when LOAI_SO_LIEU is 1, and the matching
                // TU_NGAY and TOI_NGAY values are added under the same condition further down.
                cauTruyVan += " AND c.NGAY_DU_MUI_BAI_LIET >= TO_DATE(:TU_NGAY, 'dd/MM/yyyy') " +
                    " AND c.NGAY_DU_MUI_BAI_LIET < TO_DATE(:TOI_NGAY, 'dd/MM/yyyy') + 1 ";
            }

            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                if (!string.IsNullOrEmpty(SearchParam.NGAYSINH_TU_NGAY))
                {
                    cauTruyVan += " AND c.NGAY_SINH >= TO_DATE(:P_NGAYSINH_TU_NGAY, 'dd/MM/yyyy') ";
                }
                if (!string.IsNullOrEmpty(SearchParam.NGAYSINH_TOI_NGAY))
                {
                    cauTruyVan += " AND c.NGAY_SINH < TO_DATE(:P_NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
                }
            }
            else
            {
                cauTruyVan += " AND EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1  ";
                parameters.Add("P_NAM", SearchParam.YEAR);
            }
            cauTruyVan += " AND NVL(c.NGUNG_THEO_DOI,0) = 0  AND c.XA_DANG_KY_ID= ";
            cauTruyVan += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            cauTruyVan += "GROUP BY ";
            cauTruyVan += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            cauTruyVan += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            cauTruyVan += ") DATA2 ";
            cauTruyVan += " ON DATA2.LocationId=AllLocation.LocationId ";

            #region Oracle Parameter
            // PARENTID is added only for CAP_ID above 0, using the same BuildQueryGetParentId
            // value as the other methods.
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
                parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            }

            // The birth-date values are added only when their strings are non-empty, mirroring the
            // text conditions above. P_NAM is not added here because it was already added in the
            // else branch during text building.
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                if (!string.IsNullOrEmpty(SearchParam.NGAYSINH_TU_NGAY))
                {
                    parameters.Add("P_NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                }
                if (!string.IsNullOrEmpty(SearchParam.NGAYSINH_TOI_NGAY))
                {
                    parameters.Add("P_NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);
                }
            }

            #endregion
            var listResult = new List<TCTEIPV>();
            try
            {
                // Failures are written to the console and rethrown.
                return Query<TCTEIPV>(cauTruyVan, cnn.NIIS_VALUE, parameters, null, true, 20, System.Data.CommandType.Text).ToList();
            }
            catch (System.Exception ex)
            {

                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            return listResult;
        }

    }
}
