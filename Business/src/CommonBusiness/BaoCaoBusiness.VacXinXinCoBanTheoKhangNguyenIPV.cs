/*
 * Builds and runs Oracle SQL for vaccination reports that give one row of dose counts per
 * location. Each method selects the full location list from BuildQueryAllLocations and left-joins
 * a grouped subquery of completed injections, so a location with no matching injections still
 * appears, with zeros. The location helpers must be spliced in a fixed order, with select, from,
 * where, group-by and order-by fragments between the method's own SQL text. The first method
 * counts doses per antigen plus OPV doses; the other three count IPV doses 1, 2 and 3 or more.
 * Dapper maps each result row onto the named report type.
 */
using Business.Business;
using Business.CommonBusiness.BaoCao;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dapper;

using System.Transactions;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        #region Báo cáo
        #region 02-TCTE (Sử dụng vắc xin cơ bản theo khảng nguyên )
        /// <summary>
        /// Returns one TCTEVacXinCoBanTheoKhangNguyen row per location. SearchParam chooses whether
        /// an injection-date range applies and whether children are picked by a birth-date range or
        /// by birth year. TU_NGAY, TOI_NGAY, NGAYSINH_TU_NGAY and NGAYSINH_TOI_NGAY are read as
        /// 'DD/MM/YYYY' strings by TO_DATE, so other formats make the query fail.
        /// </summary>
        public List<TCTEVacXinCoBanTheoKhangNguyen> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_02(BaoCaoSearchBO SearchParam)
        {
            // Outer select list. Several columns are the constant 0 in this report, among them the
            // IPV columns, which the IPV methods below compute separately. The NVL2 wrappers turn
            // the nulls that an unmatched location gets from the left join into 0.
            var SQL_QUERY = " SELECT AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,\r\n                              0                                                 AS SO_TRE_DUOI_1_TUOI,\r\n                              0                                                 AS SO_TCDD ,\r\n                              0                                                 AS SO_TIEM_DU_8MUI,\r\n                              0                                                 AS SO_TRE_DUOC_BAO_VE_UVSS ,\r\n                              NVL2(DATA2.BCG,DATA2.BCG,0)                       AS BCG,\r\n                              NVL2(DATA2.VGBSS_TRUOC_24,DATA2.VGBSS_TRUOC_24,0) AS VGBSS_TRUOC_24,\r\n                              NVL2(DATA2.VGBSS_SAU_24,DATA2.VGBSS_SAU_24,0)     AS VGBSS_SAU_24,\r\n                              NVL2(DATA2.VGB1,DATA2.VGB1,0)                     AS VGB1,\r\n                              NVL2(DATA2.VGB2,DATA2.VGB2,0)                     AS VGB2,\r\n                              NVL2(DATA2.VGB3,DATA2.VGB3,0)                     AS VGB3,\r\n                              NVL2(DATA2.VGB3,DATA2.VGB4,0)                     AS VGB4,\r\n\r\n                              NVL2(DATA2.OPV1,DATA2.OPV1,0)                     AS OPV1,\r\n                              NVL2(DATA2.OPV2,DATA2.OPV2,0)                     AS OPV2,\r\n                              NVL2(DATA2.OPV3,DATA2.OPV3,0)                     AS OPV3_PLUS,\r\n                              0                                                 AS IPV1,\r\n                              0                                                 AS IPV2,\r\n                              0                                                 AS IPV3_PLUS,\r\n                              0                                                 AS DU_BL,\r\n\r\n                              NVL2(DATA2.BACHHAU1,DATA2.BACHHAU1,0)             AS BACHHAU1,\r\n                              NVL2(DATA2.BACHHAU2,DATA2.BACHHAU2,0)             AS BACHHAU2,\r\n                              NVL2(DATA2.BACHHAU3,DATA2.BACHHAU3,0)             AS BACHHAU3,\r\n\r\n                              NVL2(DATA2.HOGA1,DATA2.HOGA1,0)                   AS HOGA1,\r\n                              NVL2(DATA2.HOGA2,DATA2.HOGA2,0)                   AS HOGA2,\r\n                              NVL2(DATA2.HOGA3,DATA2.HOGA3,0)                   AS HOGA3,\r\n\r\n                              NVL2(DATA2.UONVAN1,DATA2.UONVAN1,0)               AS UONVAN1,\r\n                              NVL2(DATA2.UONVAN2,DATA2.UONVAN2,0)               AS UONVAN2,\r\n                              NVL2(DATA2.UONVAN3,DATA2.UONVAN3,0)               AS UONVAN3,\r\n\r\n                              NVL2(DATA2.HIB1,DATA2.HIB1,0)                     AS HIB1,\r\n                              NVL2(DATA2.HIB2,DATA2.HIB2,0)                     AS HIB2,\r\n                              NVL2(DATA2.HIB3,DATA2.HIB3,0)                     AS HIB3,\r\n                             \r\n                              NVL2(DATA2.SOI,DATA2.SOI,0)                       AS SOI ";

            // The AllLocation subquery provides every location to report on, and the LEFT JOIN
            // keeps locations that have no counted injections.
            SQL_QUERY += " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            // The aggregate list is appended directly after this fragment, so the fragment has to
            // leave the select list open for more columns. It must also yield a LocationId column,
            // because the join at the end matches on DATA2.LocationId.
            SQL_QUERY += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);

            // Each SUM counts joined antigen rows that match one KHANG_NGUYEN_ID and one dose
            // number STT. The VGBSS pair splits by the VGBSS_24H flag instead of STT. The OPV
            // columns use COUNT DISTINCT on LICH_SU_TIEM_ID, because an injection joined to
            // several antigen rows appears once per row. For example, one OPV dose 1 injection
            // with three antigen rows gives 3 rows, and COUNT DISTINCT counts it as 1. OPV3 takes
            // every dose number of 3 or more and is renamed OPV3_PLUS in the outer select.
            SQL_QUERY += "  SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=3\r\n                          AND kn.VGBSS_24H       =0\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS VGBSS_TRUOC_24,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=3\r\n                          AND kn.VGBSS_24H       =1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS VGBSS_SAU_24,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=3\r\n                          AND kn.STT             =1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS VGB1,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=3\r\n                          AND kn.STT             =2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS VGB2,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=3\r\n                          AND kn.STT             =3\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS VGB3,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=3\r\n                          AND kn.STT             =4\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS VGB4,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=270\r\n                          AND kn.STT             =1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS BCG,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=5\r\n                          AND kn.STT             =1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS BACHHAU1,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=5\r\n                          AND kn.STT             =2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS BACHHAU2,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=5\r\n                          AND kn.STT             =3\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS BACHHAU3,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=290\r\n                          AND kn.STT             =1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS HOGA1,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=290\r\n                          AND kn.STT             =2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS HOGA2,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=290\r\n                          AND kn.STT             =3\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS HOGA3,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=291\r\n                          AND kn.STT             =1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS UONVAN1,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=291\r\n                          AND kn.STT             =2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS UONVAN2,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=291\r\n                          AND kn.STT             =3\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS UONVAN3,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=172\r\n                          AND kn.STT             =1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS HIB1,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=172\r\n                          AND kn.STT             =2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS HIB2,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=172\r\n                          AND kn.STT             =3\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS HIB3,\r\n                        COUNT( DISTINCT\r\n                        CASE\r\n                          WHEN lst.VACXIN_ID = 4\r\n                          AND lst.THU_TU_MUI_TIEM      = 1\r\n                          THEN lst.LICH_SU_TIEM_ID\r\n                          ELSE NULL\r\n                        END) AS OPV1,\r\n                        COUNT( DISTINCT\r\n                        CASE\r\n                          WHEN lst.VACXIN_ID = 4\r\n                          AND lst.THU_TU_MUI_TIEM      = 2\r\n                          THEN lst.LICH_SU_TIEM_ID\r\n                          ELSE NULL\r\n                        END) AS OPV2,\r\n                        COUNT( DISTINCT\r\n                        CASE\r\n                          WHEN lst.VACXIN_ID = 4\r\n                          AND lst.THU_TU_MUI_TIEM      >=3\r\n                          THEN lst.LICH_SU_TIEM_ID\r\n                          ELSE NULL\r\n                        END) AS OPV3,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN kn.KHANG_NGUYEN_ID=8\r\n                          AND kn.STT             =1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS SOI ";


            // These are comma joins, so the join conditions live in the WHERE clause. Leaving out
            // one of them would multiply rows across the tables.
            SQL_QUERY += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
            // Location tables are added after the three fixed tables. The WHERE clause below
            // refers to alias l, so this fragment has to introduce it.
            SQL_QUERY += BuildQueryFromLocationsForLichSuTiem(SearchParam);

            // Only rows whose IS_ACTIVE equals 0 are kept, and only injections with status 2 and a
            // non-null NGAY_TIEM. The last two conditions tie each injection to its subject and to
            // its antigen rows.
            SQL_QUERY += " WHERE dt.IS_ACTIVE=" + 0 + " AND l.IS_ACTIVE=" + 0 + "  AND lst.IS_ACTIVE=" + 0
                        + "  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID  ";

            // The parameter bag is created before the conditional filters, because each branch
            // below appends SQL and binds its placeholders together.
            var param = new DynamicParameters();
            // When LOAI_SO_LIEU is anything but 1, no injection-date filter is added, and
            // injections from any date are counted.
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                // TRUNC drops the time of day, so injections at any hour on TOI_NGAY still fall
                // inside BETWEEN.
                SQL_QUERY += " AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
                param.Add("TU_NGAY", SearchParam.TU_NGAY);
                param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            }

            // LOAI_BAO_CAO 1 selects children by an explicit birth-date range. Any other value
            // falls back to the birth-year rule.
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                // Adding 1 day to the upper bound and using < makes the whole end day inclusive.
                // For example, NGAYSINH_TOI_NGAY '31/12/2020' becomes < 01/01/2021.
                SQL_QUERY += " AND dt.NGAY_SINH  >= TO_DATE(:P_NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND dt.NGAY_SINH  < TO_DATE(:P_NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
                param.Add("P_NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                param.Add("P_NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);

            }
            else
            {
                // Keeps children born in the year before YEAR or later. For example, YEAR 2021
                // keeps birth years 2020 and up.
                SQL_QUERY += " AND EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1  ";
                param.Add("P_NAM", SearchParam.YEAR);
            }
            // Subjects with NGUNG_THEO_DOI set to a non-zero value are excluded. The text ends
            // with '=', so the next fragment must begin with the value XA_DANG_KY_ID is compared
            // to.
            SQL_QUERY += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND dt.XA_DANG_KY_ID= ";
            SQL_QUERY += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            // Grouping by the location columns turns each SUM and COUNT into a per-location total.
            SQL_QUERY += "GROUP BY ";
            SQL_QUERY += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            SQL_QUERY += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // This closes the DATA2 subquery and joins its totals back to the full location list.
            SQL_QUERY += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // A :PARENTID placeholder in the generated fragments gets a value only when CAP_ID is
            // positive. The value itself comes from BuildQueryGetParentId.
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }



            var results_list = new List<TCTEVacXinCoBanTheoKhangNguyen>();
            // Any failure, including the 20-second command timeout, is written to the console and
            // then rethrown to the caller.
            try
            {

                // The command is capped at 20 seconds. Any exception leaves results_list
                // unreturned, because the catch rethrows.
                results_list = Query<TCTEVacXinCoBanTheoKhangNguyen>(SQL_QUERY, param,
                                               commandType: System.Data.CommandType.Text,
                                               commandTimeout: 20).ToList();




            }
            catch (Exception ex)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            return results_list;
        }
        #endregion

        #region 02-01-TCTE (Sử dụng vắc xin cơ bản theo khảng nguyên )
        /// <summary>
        /// Returns per-location counts of IPV doses 1, 2 and 3 or more. Unlike the method above, it
        /// always filters by injection date and always selects children by birth year, from YEAR -
        /// 1 onward. No command timeout is passed to Query.
        /// </summary>
        public List<TCTE_LOAI_IPV> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_IPV(BaoCaoSearchBO SearchParam)
        {
            // NVL2 turns each missing count into 0 for locations the left join did not match.
            var SQL_QUERY = " SELECT AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,\r\n                               NVL2(DATA2.IPV1,DATA2.IPV1,0)                     AS IPV1,\r\n                               NVL2(DATA2.IPV2,DATA2.IPV2,0)                     AS IPV2,\r\n                               NVL2(DATA2.IPV3_PLUS,DATA2.IPV3_PLUS,0)           AS IPV3_PLUS ";

            SQL_QUERY += " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            // As in the method above, this fragment must leave the select list open and yield
            // LocationId for the final join.
            SQL_QUERY += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);

            // Counts LICH_SU_IPV rows by their own THU_TU_MUI_TIEM, not by the injection's dose
            // number. A row with dose 4 or higher lands in IPV3_PLUS.
            SQL_QUERY += "  SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM=1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV1,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM=2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV2,\r\n                       SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM >= 3\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV3_PLUS ";


            // The IPV table replaces the antigen table, so each counted row is an IPV record
            // linked to a completed injection.
            SQL_QUERY += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_IPV ipv ";
            SQL_QUERY += BuildQueryFromLocationsForLichSuTiem(SearchParam);

            // Besides the shared active, status and subject filters, this keeps only injections
            // with HINH_THUC_TIEM_CHUNG = 1. The birth-year rule here is P_NAM - 1: with YEAR
            // 2021, children born in 2020 or later. The injection-date range is always applied.
            SQL_QUERY += " WHERE dt.IS_ACTIVE=" + 0 + " AND l.IS_ACTIVE=" + 0 + "  AND lst.IS_ACTIVE=" + 0
                        + "  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=ipv.LICH_SU_TIEM_ID and lst.HINH_THUC_TIEM_CHUNG = 1  and EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1 AND   (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )  AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND dt.XA_DANG_KY_ID= ";            
            SQL_QUERY += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            SQL_QUERY += "GROUP BY ";
            SQL_QUERY += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            SQL_QUERY += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            SQL_QUERY += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // Parameters are added after the SQL text is complete, which works here because every
            // placeholder except PARENTID is always present.
            var param = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            // These three bindings are unconditional, matching the placeholders fixed in the WHERE
            // text above.
            param.Add("TU_NGAY", SearchParam.TU_NGAY);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            param.Add("P_NAM", SearchParam.YEAR);


            // Any database error propagates straight to the caller, with no logging here.
            return Query<TCTE_LOAI_IPV>(SQL_QUERY, param,
                                           commandType: System.Data.CommandType.Text).ToList();

        }

        /// <summary>
        /// Same query as LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_IPV except for the
        /// birth-year bound, which here is P_NAM - 2. For example, YEAR 2021 keeps children born in
        /// 2019 or later, one more birth year than the IPV method above.
        /// </summary>
        public List<TCTE_LOAI_IPV> LayDuLieuBaoCao0201_VacXinXinCoBanTheoKhangNguyen_IPV(BaoCaoSearchBO SearchParam)
        {
            var SQL_QUERY = " SELECT AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,\r\n                               NVL2(DATA2.IPV1,DATA2.IPV1,0)                     AS IPV1,\r\n                               NVL2(DATA2.IPV2,DATA2.IPV2,0)                     AS IPV2,\r\n                               NVL2(DATA2.IPV3_PLUS,DATA2.IPV3_PLUS,0)           AS IPV3_PLUS ";

            SQL_QUERY += " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            SQL_QUERY += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);

            // IPV dose buckets are identical to the IPV method above: 1, 2, and 3 or more.
            SQL_QUERY += "  SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM=1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV1,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM=2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV2,\r\n                       SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM >= 3\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV3_PLUS ";


            SQL_QUERY += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_IPV ipv ";
            SQL_QUERY += BuildQueryFromLocationsForLichSuTiem(SearchParam);

            // The birth-year filter subtracts 2 from P_NAM. Apart from that, the conditions match
            // the IPV method above, including the HINH_THUC_TIEM_CHUNG = 1 and injection-date
            // filters.
            SQL_QUERY += " WHERE dt.IS_ACTIVE=" + 0 + " AND l.IS_ACTIVE=" + 0 + "  AND lst.IS_ACTIVE=" + 0
                        + "  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=ipv.LICH_SU_TIEM_ID and lst.HINH_THUC_TIEM_CHUNG = 1  and EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 2 AND   (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )  AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND dt.XA_DANG_KY_ID= ";            
            SQL_QUERY += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            SQL_QUERY += "GROUP BY ";
            SQL_QUERY += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            SQL_QUERY += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            SQL_QUERY += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // PARENTID is bound only when CAP_ID is positive. The dates and year are always bound.
            var param = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            param.Add("TU_NGAY", SearchParam.TU_NGAY);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            param.Add("P_NAM", SearchParam.YEAR);


            // Runs with Query's default command timeout, because none is given.
            return Query<TCTE_LOAI_IPV>(SQL_QUERY, param,
                                           commandType: System.Data.CommandType.Text).ToList();

        }



        /// <summary>
        /// Builds the same SQL and parameters as the overload above, with birth year P_NAM - 2. It
        /// differs only in forwarding cnn.NIIS_VALUE to Query alongside the SQL and parameters.
        /// </summary>
        public List<TCTE_LOAI_IPV> LayDuLieuBaoCao0201_VacXinXinCoBanTheoKhangNguyen_IPV(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            var SQL_QUERY = " SELECT AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,\r\n                               NVL2(DATA2.IPV1,DATA2.IPV1,0)                     AS IPV1,\r\n                               NVL2(DATA2.IPV2,DATA2.IPV2,0)                     AS IPV2,\r\n                               NVL2(DATA2.IPV3_PLUS,DATA2.IPV3_PLUS,0)           AS IPV3_PLUS ";

            SQL_QUERY += " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            SQL_QUERY += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);

            // The dose buckets match the other IPV methods, so changing one copy of this text
            // without the others makes the reports disagree.
            SQL_QUERY += "  SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM=1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV1,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM=2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV2,\r\n                       SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM >= 3\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV3_PLUS ";


            SQL_QUERY += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_IPV ipv ";
            SQL_QUERY += BuildQueryFromLocationsForLichSuTiem(SearchParam);

            // This WHERE text must match the overload above, including the P_NAM - 2 birth-year
            // rule. It still needs the location fragment that follows to supply alias l and the
            // XA_DANG_KY_ID value.
            SQL_QUERY += " WHERE dt.IS_ACTIVE=" + 0 + " AND l.IS_ACTIVE=" + 0 + "  AND lst.IS_ACTIVE=" + 0
                        + "  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=ipv.LICH_SU_TIEM_ID and lst.HINH_THUC_TIEM_CHUNG = 1  and EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 2 AND   (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )  AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND dt.XA_DANG_KY_ID= ";
            SQL_QUERY += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            SQL_QUERY += "GROUP BY ";
            SQL_QUERY += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            SQL_QUERY += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            SQL_QUERY += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // Bindings are identical to the overload above. PARENTID depends on CAP_ID, while
            // TU_NGAY, TOI_NGAY and P_NAM are always set.
            var param = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            param.Add("TU_NGAY", SearchParam.TU_NGAY);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            param.Add("P_NAM", SearchParam.YEAR);


            // cnn.NIIS_VALUE is the only input that differs from the overload above, and it is
            // passed to Query between the SQL text and the parameters.
            return Query<TCTE_LOAI_IPV>(SQL_QUERY, cnn.NIIS_VALUE, param,
                                           commandType: System.Data.CommandType.Text).ToList();

        }
        #endregion





        #endregion
    }
}
