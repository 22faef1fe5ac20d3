/*
 * Builds one Oracle report query that counts vaccination results per location for the period and
 * year in SearchParam, runs it, and maps each row to BaoCao.TCTEVacXinCoBanTheoKhangNguyen. The
 * outer query starts from the location list produced by BuildQueryAllLocations and LEFT JOINs six
 * grouped subqueries (DATA2, DATA3, DATA4, DATA5, DATA7, DATA8), each keyed on LocationId. Every
 * subquery is built from the same BuildQuery*ForLichSuTiem helpers in a fixed order: select
 * columns, FROM additions, a WHERE that ends in an open comparison, then GROUP BY and ORDER BY.
 * The bind values are added only once the SQL text is complete, and both go to Query.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using Dapper;
using log4net;
using Newtonsoft.Json;
using Business.Business;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        #region Báo cáo vaccin cơ bản theo kháng nguyên

        /// <summary>
        /// Lấy dữ liệu báo cáo tên vaccin cơ bản theo kháng nguyên
        /// </summary>
        public List<BaoCao.TCTEVacXinCoBanTheoKhangNguyen> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen(BaoCaoSearchBO SearchParam)
        {
            // The outer select list reads from the joined subqueries by alias. NVL2(x, y, 0)
            // returns y when x is not null and 0 otherwise, so a location missing from a LEFT
            // JOINed subquery reports 0 rather than NULL. SO_TRE_DUOI_1_TUOI is the one DATA
            // column taken straight from DATA3 without NVL2, so it stays NULL for a location that
            // has no DATA3 row.
            var sql =
                " SELECT AllLocation.LocationId                       AS DIA_PHUONG_ID,\r\n                              AllLocation.TEN_DIA_PHUONG                        AS TEN_DIA_PHUONG,\r\n                              DATA3.SO_TRE_DUOI_1T                              AS SO_TRE_DUOI_1_TUOI,\r\n                              NVL2(DATA7.SO_TCDD,DATA7.SO_TCDD,0)               AS TCDD ,\r\n                              NVL2(DATA7.SO_TIEM_DU_8MUI,DATA7.SO_TIEM_DU_8MUI,0)     AS SO_TIEM_DU_8MUI,\r\n                              NVL2(DATA8.SO_TRE_DUOC_BAO_VE_UVSS,DATA8.SO_TRE_DUOC_BAO_VE_UVSS,0) AS PHONG_UVSS ,\r\n                              NVL2(DATA2.BCG,DATA2.BCG,0)                       AS BCG,\r\n                              NVL2(DATA2.VGBSS_TRUOC_24,DATA2.VGBSS_TRUOC_24,0) AS VGBSS_TRUOC_24,\r\n                              NVL2(DATA2.VGBSS_SAU_24,DATA2.VGBSS_SAU_24,0)     AS VGBSS_SAU_24,\r\n                              NVL2(DATA2.VGB1,DATA2.VGB1,0)                     AS VGB1,\r\n                              NVL2(DATA2.VGB2,DATA2.VGB2,0)                     AS VGB2,\r\n                              NVL2(DATA2.VGB3,DATA2.VGB3,0)                     AS VGB3,\r\n                              NVL2(DATA2.VGB3,DATA2.VGB4,0)                     AS VGB4,\r\n                              NVL2(DATA5.OPV1,DATA5.OPV1,0)                     AS OPV1,\r\n                              NVL2(DATA5.OPV2,DATA5.OPV2,0)                     AS OPV2,\r\n                              NVL2(DATA5.OPV3_PLUS,DATA5.OPV3_PLUS,0)           AS OPV3_PLUS,\r\n\r\n                              NVL2(DATA5.IPV1,DATA5.IPV1,0)                     AS IPV1,\r\n                              NVL2(DATA5.IPV2,DATA5.IPV2,0)                     AS IPV2,\r\n                              NVL2(DATA5.IPV3_PLUS,DATA5.IPV3_PLUS,0)           AS IPV3_PLUS,\r\n                              NVL2(DATA4.SO_IPV,DATA4.SO_IPV,0)                 AS DU_BL,\r\n\r\n                              NVL2(DATA2.BACHHAU1,DATA2.BACHHAU1,0)             AS BACHHAU1,\r\n                              NVL2(DATA2.BACHHAU2,DATA2.BACHHAU2,0)             AS BACHHAU2,\r\n                              NVL2(DATA2.BACHHAU3,DATA2.BACHHAU3,0)             AS BACHHAU3,\r\n\r\n                              NVL2(DATA2.HOGA1,DATA2.HOGA1,0)                   AS HOGA1,\r\n                              NVL2(DATA2.HOGA2,DATA2.HOGA2,0)                   AS HOGA2,\r\n                              NVL2(DATA2.HOGA3,DATA2.HOGA3,0)                   AS HOGA3,\r\n\r\n                              NVL2(DATA2.UONVAN1,DATA2.UONVAN1,0)               AS UONVAN1,\r\n                              NVL2(DATA2.UONVAN2,DATA2.UONVAN2,0)               AS UONVAN2,\r\n                              NVL2(DATA2.UONVAN3,DATA2.UONVAN3,0)               AS UONVAN3,\r\n\r\n                              NVL2(DATA2.HIB1,DATA2.HIB1,0)                     AS HIB1,\r\n                              NVL2(DATA2.HIB2,DATA2.HIB2,0)                     AS HIB2,\r\n                              NVL2(DATA2.HIB3,DATA2.HIB3,0)                     AS HIB3,\r\n                             \r\n                              NVL2(DATA2.SOI,DATA2.SOI,0)                       AS SOI "
                +
                " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";

            // DATA2 counts injected antigen doses per location, with one SUM or COUNT for each
            // pair of khang_nguyen_id and STT dose number. vgbss_truoc_24 counts the first dose of
            // antigen 3 when vgbss_24h is 0 or the injection falls on the birth's calendar day.
            // vgbss_sau_24 needs vgbss_24h = 1, a later calendar day and a raw difference of at
            // most 7 days. Because the raw difference includes the time of day, a birth at D 08:00
            // with an injection at D+7 10:00 gives about 7.08 and is left out.
            sql = sql + " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam) +
                  "  SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 3\r\n                   and kn.STT = 1\r\n                   AND (kn.vgbss_24h = 0 OR trunc(dt.ngay_sinh) = trunc(lst.ngay_tiem)) \r\n                THEN 1\r\n                ELSE 0\r\n            END) AS vgbss_truoc_24,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 3\r\n                    and kn.STT = 1\r\n                    and kn.vgbss_24h = 1\r\n                    and trunc(lst.ngay_tiem) - trunc(dt.ngay_sinh) > 0  and lst.ngay_tiem - dt.ngay_sinh <= 7 -- điều kiện bổ sung\r\n                   THEN 1\r\n                ELSE 0\r\n            END) AS vgbss_sau_24,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 3\r\n                     AND kn.stt = 1 \r\n                     THEN 1\r\n                ELSE 0\r\n            END) AS vgb1,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 3\r\n                     AND kn.stt = 2\r\n                  THEN 1\r\n                ELSE 0\r\n            END) AS vgb2,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 3\r\n                     AND kn.stt = 3\r\n                    THEN 1\r\n                ELSE 0\r\n            END) AS vgb3,\r\n            count(CASE WHEN kn.khang_nguyen_id = 3 AND kn.stt = 4 THEN dt.doi_tuong_2_id END) AS vgb4,\r\n            count(CASE WHEN kn.khang_nguyen_id = 270 AND kn.stt = 1 THEN dt.doi_tuong_2_id END) AS bcg,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 5\r\n                     AND kn.stt = 1\r\n                 THEN 1\r\n                ELSE 0\r\n            END) AS bachhau1,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 5\r\n                     AND kn.stt = 2\r\n                THEN 1\r\n                ELSE 0\r\n            END) AS bachhau2,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 5\r\n                     AND kn.stt = 3\r\n                THEN 1\r\n                ELSE 0\r\n            END) AS bachhau3,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 290\r\n                     AND kn.stt = 1\r\n                THEN 1\r\n                ELSE 0\r\n            END) AS hoga1,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 290\r\n                     AND kn.stt = 2\r\n                THEN 1\r\n                ELSE 0\r\n            END) AS hoga2,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 290\r\n                     AND kn.stt = 3\r\n                THEN 1\r\n                ELSE 0\r\n            END) AS hoga3,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 291\r\n                     AND kn.stt = 1\r\n                THEN 1\r\n                ELSE 0\r\n            END) AS uonvan1,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 291\r\n                     AND kn.stt = 2\r\n                THEN 1\r\n                ELSE 0\r\n            END) AS uonvan2,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 291\r\n                     AND kn.stt = 3\r\n                THEN 1\r\n                ELSE 0\r\n            END) AS uonvan3,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 172\r\n                     AND kn.stt = 1\r\n                THEN 1\r\n                ELSE 0\r\n            END) AS hib1,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 172\r\n                     AND kn.stt = 2\r\n                THEN 1\r\n                ELSE 0\r\n            END) AS hib2,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 172\r\n                     AND kn.stt = 3\r\n                THEN 1\r\n                ELSE 0\r\n            END) AS hib3,\r\n            SUM(CASE\r\n                WHEN kn.khang_nguyen_id = 8\r\n                     AND kn.stt = 1 THEN 1\r\n                ELSE 0\r\n            END) AS soi";
            // These are comma joins, so all the join conditions between the three tables are in
            // the WHERE clause that follows. Each LICH_SU_TIEM_KHANG_NGUYEN row yields one output
            // row, which means one injection can feed several antigen columns.
            sql += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // (short) 0 is written into the SQL as the literal 0, the value these filters treat as
            // active. Only rows with TRANG_THAI_MUI_TIEM = 2 and a non-null NGAY_TIEM count. The
            // day-truncated NGAY_TIEM must lie between TU_NGAY and TOI_NGAY inclusive, and the
            // birth year must be at least P_NAM - 1.
            sql += " WHERE dt.IS_ACTIVE=" + (short) 0 + " AND l.IS_ACTIVE=" +
                   (short) 0 +
                   "  AND lst.IS_ACTIVE=" + (short) 0 +
                   " AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND kn.doi_tuong_id = lst.doi_tuong_id  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID " +
                   " AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )" +
                   "  AND NVL(dt.NGUNG_THEO_DOI,0) = 0 " +
                   "  AND EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1 " +
                   "  AND dt.XA_DANG_KY_ID = ";
            // The string above ends in "XA_DANG_KY_ID = ", and this helper supplies its right-hand
            // side. GROUP BY must follow directly, so these appends have to stay in this order.
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // The subquery must expose a LocationId column for this ON clause. This file relies on
            // the select helper to provide it.
            sql += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // DATA3 counts tracked children per location and uses no injection records. It has no
            // TU_NGAY or TOI_NGAY filter, only the birth-year test in the CASE.
            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // The birth year counted depends on the current year. With P_NAM = N, running in year
            // N counts births in N-1, while running in any other year counts births in N. Rows
            // that match neither branch add 0.
            sql +=
                "  SUM (CASE WHEN EXTRACT (YEAR FROM sysdate) = :P_NAM AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM - 1 THEN 1 " +
                " WHEN EXTRACT (YEAR FROM sysdate) != :P_NAM AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T ";

            // The location here comes from the facility's commune (cs.XA_ID through CO_SO_ID), not
            // from the child's XA_DANG_KY_ID as in DATA2. Facility and child must both be active.
            sql += " FROM DOI_TUONG_2 sdt, COSOTIEMCHUNG cs ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            sql += " WHERE sdt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND l.IS_ACTIVE=" + (short) 0 +
                   "  AND sdt.IS_ACTIVE = " + (short) 0 +
                   " AND NVL(sdt.NGUNG_THEO_DOI,0) = 0 " +
                   " AND cs.XA_ID  = ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA3  ON DATA3.LocationId=AllLocation.LocationId ";

            // DATA4 counts children per location whose DU_MUI_BAI_LIET is 1 and whose
            // NGAY_DU_MUI_BAI_LIET falls in the period. The outer select counts rows from an inner
            // query grouped by child.
            sql +=
                " LEFT JOIN ( select temp.locationid,\r\n                                temp.ten_dia_phuong,\r\n                                count(temp.ma_doi_tuong) as SO_IPV\r\n                        from(SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sql += " c.ma_doi_tuong ";
            // Joining lich_su_tiem_2 keeps only children with at least one injection record, but
            // it also repeats a child once per record. The inner GROUP BY on ma_doi_tuong folds
            // those repeats into one row per child.
            sql += " FROM DOI_TUONG_2 c, lich_su_tiem_2 lst ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            sql += " WHERE l.IS_ACTIVE=" + (short) 0 +
                   "  AND c.IS_ACTIVE=" + (short) 0 +
                   "  AND c.NGAY_DU_MUI_BAI_LIET IS NOT NULL " +
                   " AND c.DU_MUI_BAI_LIET = 1 " +
                   " AND c.doi_tuong_2_id = lst.doi_tuong_id" +
                   " AND (TRUNC(c.NGAY_DU_MUI_BAI_LIET) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) " +
                   "and EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1 " +
                   " AND TRUNC(c.NGAY_SINH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " +
                   " AND NVL(c.NGUNG_THEO_DOI,0) = 0 " +
                   " AND c.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);

            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            // Adding ma_doi_tuong to the helper's grouping gives one row per child and location. A
            // child with three injection records therefore counts as 1 in SO_IPV, not 3.
            sql += ",c.ma_doi_tuong ";
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") Temp GROUP BY\r\n                        temp.locationid,\r\n                        temp.ten_dia_phuong\r\n                     ) DATA4 ON DATA4.LocationId=AllLocation.LocationId ";
            // DATA5 splits doses of antigen 2 by route. duong_dung = 2 feeds the OPV columns and
            // duong_dung = 1 feeds the IPV columns. STT 1 and 2 each get their own column, and
            // every STT above 2 is pooled into the 3_PLUS column.
            sql = sql + " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // count(distinct ...) counts each child at most once per column. The joins to
            // vacxin_khang_nguyen can repeat a dose row, and repeated doses at the same STT would
            // otherwise inflate the numbers.
            sql +=
                "  count(distinct CASE WHEN lstkn.stt = 1 AND vx.duong_dung = 2  THEN dt.doi_tuong_2_id END) AS OPV1,\r\n                       count(distinct CASE WHEN lstkn.stt = 2 AND vx.duong_dung = 2  THEN dt.doi_tuong_2_id END) AS OPV2,\r\n                       count(distinct CASE WHEN lstkn.stt > 2 AND vx.duong_dung = 2  THEN dt.doi_tuong_2_id END) AS OPV3_PLUS, ";
            sql +=
                "  count(distinct CASE WHEN lstkn.stt = 1 AND vx.duong_dung = 1  THEN dt.doi_tuong_2_id END) AS IPV1,\r\n                       count(distinct CASE WHEN lstkn.stt = 2 AND vx.duong_dung = 1  THEN dt.doi_tuong_2_id END) AS IPV2,\r\n                       count(distinct CASE WHEN lstkn.stt > 2 AND vx.duong_dung = 1  THEN dt.doi_tuong_2_id END) AS IPV3_PLUS ";
            // Unlike the other subqueries, this one uses ANSI joins and puts the active-row,
            // TRANG_THAI_MUI_TIEM and NGUNG_THEO_DOI filters in the ON clauses. With inner joins,
            // this filters the same rows a WHERE clause would.
            sql += " FROM\r\n            doi_tuong_2 dt\r\n            join lich_su_tiem_2              lst on dt.doi_tuong_2_id = lst.doi_tuong_id and dt.is_active = " +
                   (short) 0 + "  AND lst.is_active =" + (short) 0 +
                   " AND lst.trang_thai_mui_tiem = 2 AND nvl(dt.ngung_theo_doi, 0) = 0\r\n            join lich_su_tiem_khang_nguyen   lstkn on  lstkn.lich_su_tiem_id = lst.lich_su_tiem_id\r\n            join vacxin_khang_nguyen         vx_kn on lstkn.khang_nguyen_id = vx_kn.khang_nguyen_id  AND vx_kn.is_active = " +
                   (short) 0 +
                   "\r\n            join vacxin_2                    vx on vx.vacxin_id = lst.vacxin_id and vx.is_active = " +
                   (short) 0;
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // Births later than TOI_NGAY are excluded here as well as by birth year. The antigen
            // is restricted through vx_kn.khang_nguyen_id, and vx_kn is joined on
            // lstkn.khang_nguyen_id.
            sql += "WHERE\r\n            lst.ngay_tiem IS NOT NULL\r\n" +
                   "AND EXTRACT(YEAR FROM dt.ngay_sinh) >= :p_nam - 1\r\n" +
                   "AND trunc(dt.ngay_sinh) <= TO_DATE(:toi_ngay, 'DD/MM/YYYY')\r\n" +
                   "AND ( trunc(lst.ngay_tiem) BETWEEN TO_DATE(:tu_ngay, 'DD/MM/YYYY') AND TO_DATE(:toi_ngay, 'DD/MM/YYYY') )\r\n" +
                   "AND vx_kn.khang_nguyen_id = 2 AND dt.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA5  ON DATA5.LocationId=AllLocation.LocationId ";

            // DATA7 counts children per location who have tiem_chung_day_du = 1 and an
            // NGAY_TIEM_CHUNG_DAY_DU inside the period. It reads only DOI_TUONG_2 plus whatever
            // the location helper adds. so_tcdd and so_tiem_du_8mui hold the same COUNT, and both
            // feed the outer TCDD and SO_TIEM_DU_8MUI columns.
            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sql += " COUNT(c.doi_tuong_2_id) as so_tcdd,\r\n                        COUNT(c.doi_tuong_2_id) AS so_tiem_du_8mui ";
            sql += " FROM DOI_TUONG_2 c ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            sql += " WHERE l.IS_ACTIVE=" + (short) 0 +
                   "  AND c.IS_ACTIVE=" + (short) 0 +
                   "  AND c.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL " +
                   " AND (TRUNC(c.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) " +
                   "and EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1 " +
                   " AND TRUNC(c.NGAY_SINH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " +
                   " AND NVL(c.NGUNG_THEO_DOI,0) = 0 " +
                   "AND c.tiem_chung_day_du = 1 " +
                   " AND c.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA7  ON DATA7.LocationId=AllLocation.LocationId ";


            // DATA8 counts children per location flagged TRE_DUOC_BAO_VE_UVSS = 1 whose
            // ngay_bvuvss falls in the period. Like DATA3, it places the child by the facility's
            // commune through COSOTIEMCHUNG.
            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sql +=
                " COUNT (dt.DOI_TUONG_2_ID) AS SO_TRE_DUOC_BAO_VE_UVSS  FROM DOI_TUONG_2 dt , COSOTIEMCHUNG cs ";

            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The birth filters here match DATA4 and DATA7: birth year at least P_NAM - 1 and
            // birth date no later than TOI_NGAY. Children with NGUNG_THEO_DOI set to a non-zero
            // value are left out.
            sql += " WHERE dt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND dt.IS_ACTIVE=" + (short) 0
                   + " AND dt.TRE_DUOC_BAO_VE_UVSS=1 " +
                   " AND (trunc(dt.ngay_bvuvss) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))" +
                   " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 " +
                   " AND EXTRACT(year FROM dt.NGAY_SINH) >= :P_NAM - 1" +
                   " AND TRUNC(dt.NGAY_SINH) <= TO_DATE(:toi_ngay,'DD/MM/YYYY') " +
                   " AND cs.XA_ID = ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA8  ON DATA8.LocationId=AllLocation.LocationId ";



            // All subqueries share the same named binds, so each name is added only once. The SQL
            // passes TU_NGAY and TOI_NGAY through TO_DATE with the DD/MM/YYYY mask.
            var parameters = new DynamicParameters();

            // PARENTID is bound only when CAP_ID is positive. Its value comes from
            // BuildQueryGetParentId.
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            parameters.Add("P_NAM", SearchParam.YEAR);
            // Each result row is one location from AllLocation, because every data subquery is
            // LEFT JOINed to it. The selected aliases must match the property names of
            // TCTEVacXinCoBanTheoKhangNguyen to be filled.
            return Query<BaoCao.TCTEVacXinCoBanTheoKhangNguyen>(sql, parameters).ToList();
        }
        #endregion
    }
}
