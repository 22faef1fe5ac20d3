/*
 * Builds and runs two Oracle aggregate reports of childhood vaccinations per location. The first
 * method starts from the location list of BuildQueryAllLocations and left-joins seven grouped
 * subqueries (DATA2 through DATA8) on LocationId; each subquery counts one family of doses or
 * child flags. The second method does the same with a single subquery of cumulative counts for
 * antigen id 2. Both splice the shared location helpers into the SELECT, FROM, WHERE, GROUP BY and
 * ORDER BY of every subquery, so each subquery must expose LocationId and join alias l. The two
 * methods bind TU_NGAY, TOI_NGAY, P_NAM and, when CAP_ID is positive, PARENTID by name, then run
 * the SQL through Query.
 */
using Business.CommonBusiness;
using Dapper;
using DAL;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per location in AllLocation, with counts that fall back to 0 (all but
        /// SO_TRE_DUOI_1_TUOI) where a subquery has no row for that location. cnn supplies the
        /// NIIS_VALUE passed to Query along with the SQL. Most counts are limited to events dated
        /// within TU_NGAY..TOI_NGAY and to children born in year P_NAM - 1 or later; the under-one
        /// count uses a different window.
        /// </summary>
        public List<global::Business.CommonBusiness.BaoCao.TCTEVacXinCoBanTheoKhangNguyen> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen0201_cnn(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            // NVL2(x, x, 0) yields x when it is not null and 0 otherwise, turning the nulls of an
            // unmatched LEFT JOIN into zeros. SO_TRE_DUOI_1_TUOI is selected bare, so it comes
            // back null for a location with no DATA3 row. Dapper fills the result objects by
            // column name, so these aliases must match the properties of
            // TCTEVacXinCoBanTheoKhangNguyen.
            string sql = @" SELECT AllLocation.LocationId                       AS DIA_PHUONG_ID,
                              AllLocation.TEN_DIA_PHUONG                        AS TEN_DIA_PHUONG,
                              DATA3.SO_TRE_DUOI_1T                              AS SO_TRE_DUOI_1_TUOI,
                              NVL2(DATA7.SO_TCDD,DATA7.SO_TCDD,0)               AS TCDD ,
                              NVL2(DATA7.SO_TIEM_DU_8MUI,DATA7.SO_TIEM_DU_8MUI,0)     AS SO_TIEM_DU_8MUI,
                              NVL2(DATA8.SO_TRE_DUOC_BAO_VE_UVSS,DATA8.SO_TRE_DUOC_BAO_VE_UVSS,0) AS PHONG_UVSS ,
                              NVL2(DATA2.BCG,DATA2.BCG,0)                       AS BCG,
                              NVL2(DATA2.VGBSS_TRUOC_24,DATA2.VGBSS_TRUOC_24,0) AS VGBSS_TRUOC_24,
                              NVL2(DATA2.VGBSS_SAU_24,DATA2.VGBSS_SAU_24,0)     AS VGBSS_SAU_24,
                              NVL2(DATA2.VGB1,DATA2.VGB1,0)                     AS VGB1,
                              NVL2(DATA2.VGB2,DATA2.VGB2,0)                     AS VGB2,
                              NVL2(DATA2.VGB3,DATA2.VGB3,0)                     AS VGB3,
                              NVL2(DATA2.VGB3,DATA2.VGB4,0)                     AS VGB4,
                              NVL2(DATA6.OPV1,DATA6.OPV1,0)                     AS OPV1,
                              NVL2(DATA6.OPV2,DATA6.OPV2,0)                     AS OPV2,
                              NVL2(DATA6.OPV3_PLUS,DATA6.OPV3_PLUS,0)           AS OPV3_PLUS,

                              NVL2(DATA5.IPV1,DATA5.IPV1,0)                     AS IPV1,
                              NVL2(DATA5.IPV2,DATA5.IPV2,0)                     AS IPV2,
                              NVL2(DATA5.IPV3_PLUS,DATA5.IPV3_PLUS,0)           AS IPV3_PLUS,
                              NVL2(DATA4.SO_IPV,DATA4.SO_IPV,0)                 AS DU_BL,

                              NVL2(DATA2.BACHHAU1,DATA2.BACHHAU1,0)             AS BACHHAU1,
                              NVL2(DATA2.BACHHAU2,DATA2.BACHHAU2,0)             AS BACHHAU2,
                              NVL2(DATA2.BACHHAU3,DATA2.BACHHAU3,0)             AS BACHHAU3,

                              NVL2(DATA2.HOGA1,DATA2.HOGA1,0)                   AS HOGA1,
                              NVL2(DATA2.HOGA2,DATA2.HOGA2,0)                   AS HOGA2,
                              NVL2(DATA2.HOGA3,DATA2.HOGA3,0)                   AS HOGA3,

                              NVL2(DATA2.UONVAN1,DATA2.UONVAN1,0)               AS UONVAN1,
                              NVL2(DATA2.UONVAN2,DATA2.UONVAN2,0)               AS UONVAN2,
                              NVL2(DATA2.UONVAN3,DATA2.UONVAN3,0)               AS UONVAN3,

                              NVL2(DATA2.HIB1,DATA2.HIB1,0)                     AS HIB1,
                              NVL2(DATA2.HIB2,DATA2.HIB2,0)                     AS HIB2,
                              NVL2(DATA2.HIB3,DATA2.HIB3,0)                     AS HIB3,
                             
                              NVL2(DATA2.SOI,DATA2.SOI,0)                       AS SOI ";
            // AllLocation drives the result: every location it yields gets a row, because all the
            // count subqueries below are attached with LEFT JOIN.
            sql = sql + " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            // DATA2 counts antigen rows from LICH_SU_TIEM_KHANG_NGUYEN by antigen id and dose
            // number STT. The helper output sits directly ahead of the first SUM column.
            sql = sql + " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // vgbss_truoc_24 and vgbss_sau_24 are subsets of vgb1 (antigen 3, STT 1), split by the
            // vgbss_24h flag and the gap between birth and injection. A dose counts as before when
            // vgbss_24h is 0 or it was given on the calendar day of birth. It counts as after when
            // the flag is 1, the calendar days differ and the raw gap is at most 7 days. Example:
            // a child born at 23:00 and injected at 01:00 the next day with flag 1 has a truncated
            // gap of 1 > 0 and a raw gap of about 0.08 day, so the dose counts as after. The same
            // dose with flag 0 counts as before; a dose with flag 1 given on the day of birth
            // stays only in vgb1.
            sql += @"  SUM(CASE
                WHEN kn.khang_nguyen_id = 3
                   and kn.STT = 1
                   AND (kn.vgbss_24h = 0 OR trunc(dt.ngay_sinh) = trunc(lst.ngay_tiem)) 
                THEN 1
                ELSE 0
            END) AS vgbss_truoc_24,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 3
                    and kn.STT = 1
                    and kn.vgbss_24h = 1
                    and trunc(lst.ngay_tiem) - trunc(dt.ngay_sinh) > 0  and lst.ngay_tiem - dt.ngay_sinh <= 7 -- điều kiện bổ sung
                   THEN 1
                ELSE 0
            END) AS vgbss_sau_24,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 3
                     AND kn.stt = 1 
                     THEN 1
                ELSE 0
            END) AS vgb1,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 3
                     AND kn.stt = 2
                  THEN 1
                ELSE 0
            END) AS vgb2,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 3
                     AND kn.stt = 3
                    THEN 1
                ELSE 0
            END) AS vgb3,
            count(CASE WHEN kn.khang_nguyen_id = 3 AND kn.stt = 4 THEN dt.doi_tuong_2_id END) AS vgb4,
            count(CASE WHEN kn.khang_nguyen_id = 270 AND kn.stt = 1 THEN dt.doi_tuong_2_id END) AS bcg,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 5
                     AND kn.stt = 1
                 THEN 1
                ELSE 0
            END) AS bachhau1,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 5
                     AND kn.stt = 2
                THEN 1
                ELSE 0
            END) AS bachhau2,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 5
                     AND kn.stt = 3
                THEN 1
                ELSE 0
            END) AS bachhau3,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 290
                     AND kn.stt = 1
                THEN 1
                ELSE 0
            END) AS hoga1,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 290
                     AND kn.stt = 2
                THEN 1
                ELSE 0
            END) AS hoga2,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 290
                     AND kn.stt = 3
                THEN 1
                ELSE 0
            END) AS hoga3,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 291
                     AND kn.stt = 1
                THEN 1
                ELSE 0
            END) AS uonvan1,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 291
                     AND kn.stt = 2
                THEN 1
                ELSE 0
            END) AS uonvan2,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 291
                     AND kn.stt = 3
                THEN 1
                ELSE 0
            END) AS uonvan3,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 172
                     AND kn.stt = 1
                THEN 1
                ELSE 0
            END) AS hib1,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 172
                     AND kn.stt = 2
                THEN 1
                ELSE 0
            END) AS hib2,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 172
                     AND kn.stt = 3
                THEN 1
                ELSE 0
            END) AS hib3,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 8
                     AND kn.stt = 1 THEN 1
                ELSE 0
            END) AS soi";
            // The equality conditions in the WHERE below link these three tables. Each matching
            // antigen row adds one to its column, so a child with several matching rows is counted
            // several times.
            sql += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // A row is counted only when each table has IS_ACTIVE 0, TRANG_THAI_MUI_TIEM is 2, the
            // injection date is not null and NGUNG_THEO_DOI is null or 0. TRUNC makes the range
            // inclusive of whole days, so an injection late on the TOI_NGAY day still counts. Both
            // bounds must be text in DD/MM/YYYY form for TO_DATE. With P_NAM = N, only children
            // born in year N-1 or later qualify. The clause ends at XA_DANG_KY_ID =, so the next
            // helper must supply the right-hand side.
            sql += @" WHERE dt.IS_ACTIVE=0 AND l.IS_ACTIVE=0  AND lst.IS_ACTIVE=0 AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND kn.doi_tuong_id = lst.doi_tuong_id  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID  AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )  AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1  AND dt.XA_DANG_KY_ID = ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            // Every non-aggregated location column from the select helper must appear in this
            // GROUP BY, or Oracle rejects the subquery.
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // LocationId is the only join key, so the location column of each subquery must carry
            // that name.
            sql += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            
            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // The birth cohort here comes from the server's current year, not from TU_NGAY or
            // TOI_NGAY. When the current year equals P_NAM, it counts children born in P_NAM - 1;
            // otherwise it counts those born in P_NAM. Example: a report with P_NAM = N run during
            // year N counts births of N-1, and the same report run in year N+1 counts births of N.
            sql += @"  SUM (CASE WHEN EXTRACT (YEAR FROM sysdate) = :P_NAM AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM - 1 THEN 1  WHEN EXTRACT (YEAR FROM sysdate) != :P_NAM AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T ";
            sql += " FROM DOI_TUONG_2 sdt, COSOTIEMCHUNG cs ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // DATA3 places children by the commune of their facility (cs.XA_ID), not by
            // XA_DANG_KY_ID as the dose subqueries do, and it applies no injection or date-range
            // filter.
            sql += @" WHERE sdt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND l.IS_ACTIVE=0  AND sdt.IS_ACTIVE = 0 AND NVL(sdt.NGUNG_THEO_DOI,0) = 0 AND cs.XA_ID  = ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA3  ON DATA3.LocationId=AllLocation.LocationId ";

            // DATA4 counts children with DU_MUI_BAI_LIET = 1 whose NGAY_DU_MUI_BAI_LIET falls in
            // the range. The inner query reduces them to one row per location and ma_doi_tuong,
            // and the outer query counts those rows.
            sql += @" LEFT JOIN ( select temp.locationid,
                                temp.ten_dia_phuong,
                                count(temp.ma_doi_tuong) as SO_IPV
                        from(SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sql += " c.ma_doi_tuong ";
            sql += " FROM DOI_TUONG_2 c, lich_su_tiem_2 lst ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The join to lich_su_tiem_2 has no other condition on lst, so it repeats each child
            // once per history row and drops children who have none. The grouping on ma_doi_tuong
            // below removes the repeats.
            sql += @" WHERE l.IS_ACTIVE=0  AND c.IS_ACTIVE=0  AND c.NGAY_DU_MUI_BAI_LIET IS NOT NULL  AND c.DU_MUI_BAI_LIET = 1  AND c.doi_tuong_2_id = lst.doi_tuong_id AND (TRUNC(c.NGAY_DU_MUI_BAI_LIET) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) and EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1  AND TRUNC(c.NGAY_SINH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY')   AND NVL(c.NGUNG_THEO_DOI,0) = 0  AND c.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            // Adding ma_doi_tuong to the grouping makes each child appear once per location before
            // the outer count.
            sql += ",c.ma_doi_tuong ";
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // The outer query groups by temp.locationid and temp.ten_dia_phuong, so the inner
            // select helper must yield columns with those names.
            sql += @") Temp GROUP BY
                        temp.locationid,
                        temp.ten_dia_phuong
                     ) DATA4 ON DATA4.LocationId=AllLocation.LocationId ";
            // DATA5 and DATA6 differ only in vx.duong_dung (1 here, 2 below) and in how the
            // vaccine is reached: through LICH_SU_IPV here, and through LICH_SU_TIEM_2 there.
            // Both count only antigen id 2.
            sql += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // count ignores nulls, so each CASE counts the rows whose dose number matches, and
            // IPV3_PLUS takes every STT of 3 or more. These are row counts, not counts of distinct
            // children.
            sql += @"  count(CASE WHEN lstkn.stt = 1 THEN dt.doi_tuong_2_id END) AS IPV1,
                       count (CASE WHEN lstkn.stt = 2 THEN dt.doi_tuong_2_id END) AS IPV2,
                       count (CASE WHEN lstkn.stt >= 3 THEN dt.doi_tuong_2_id END) AS IPV3_PLUS ";
            sql += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst , LICH_SU_TIEM_KHANG_NGUYEN lstkn, LICH_SU_IPV ipv, VACXIN_KHANG_NGUYEN vx_kn,VACXIN_2 vx";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // Besides falling in the injection range, a counted dose must belong to a child born
            // no later than TOI_NGAY and born in year P_NAM - 1 or later.
            sql += @" WHERE dt.IS_ACTIVE=0 AND l.IS_ACTIVE=0  AND lst.IS_ACTIVE=0  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL AND lstkn.lich_su_tiem_id= lst.lich_su_tiem_id AND lst.LICH_SU_TIEM_ID=ipv.LICH_SU_TIEM_ID AND lstkn.khang_nguyen_id = vx_kn.khang_nguyen_id   AND vx_kn.is_active = 0 AND vx_kn.vacxin_id = vx.vacxin_id AND ipv.vacxin_id = vx.vacxin_id and vx.is_active = 0 and vx.duong_dung = 1 and EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1 AND TRUNC(dt.NGAY_SINH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') AND   (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )  AND vx_kn.khang_nguyen_id = 2 AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND dt.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA5  ON DATA5.LocationId=AllLocation.LocationId ";

            sql += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // The counting works as in DATA5, and the aliases here are the OPV columns the outer
            // select reads.
            sql += @"  count(
                            CASE WHEN lstkn.stt = 1 THEN dt.doi_tuong_2_id END
                            ) AS opv1,
                        count(
                            CASE WHEN lstkn.stt = 2 THEN dt.doi_tuong_2_id END
                            ) AS opv2,
                       count(
                            CASE WHEN lstkn.stt >= 3 THEN dt.doi_tuong_2_id END
                            ) AS OPV3_PLUS ";
            sql += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst , LICH_SU_TIEM_KHANG_NGUYEN lstkn, VACXIN_KHANG_NGUYEN vx_kn,VACXIN_2 vx";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            sql += @" WHERE dt.IS_ACTIVE=0 AND l.IS_ACTIVE=0  AND lst.IS_ACTIVE=0 AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL AND lstkn.lich_su_tiem_id= lst.lich_su_tiem_id AND lstkn.khang_nguyen_id = vx_kn.khang_nguyen_id  AND vx_kn.is_active = 0 AND vx_kn.vacxin_id = vx.vacxin_id AND lst.vacxin_id = vx.vacxin_id and vx.is_active = 0 and vx.duong_dung = 2 and EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1 AND TRUNC(dt.NGAY_SINH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') AND   (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )  AND vx_kn.khang_nguyen_id = 2 AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND dt.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA6  ON DATA6.LocationId=AllLocation.LocationId ";

           

            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // Both columns are the same COUNT, so TCDD and SO_TIEM_DU_8MUI are always equal for a
            // location.
            sql += @" COUNT(c.doi_tuong_2_id) as so_tcdd,
                        COUNT(c.doi_tuong_2_id) AS so_tiem_du_8mui ";
            sql += " FROM DOI_TUONG_2 c ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // DATA7 counts children with tiem_chung_day_du = 1 whose NGAY_TIEM_CHUNG_DAY_DU falls
            // in the range. No injection history is joined, so each child is counted once.
            sql += @" WHERE l.IS_ACTIVE=0  AND c.IS_ACTIVE=0  AND c.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL  AND (TRUNC(c.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) and EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1   AND TRUNC(c.NGAY_SINH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') AND NVL(c.NGUNG_THEO_DOI,0) = 0 AND c.tiem_chung_day_du = 1  AND c.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA7  ON DATA7.LocationId=AllLocation.LocationId ";

            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // DATA8 counts children with TRE_DUOC_BAO_VE_UVSS = 1 and, like DATA3, places them by
            // the XA_ID of their facility.
            sql += @" COUNT (dt.DOI_TUONG_2_ID) AS SO_TRE_DUOC_BAO_VE_UVSS " + @" FROM DOI_TUONG_2 dt , COSOTIEMCHUNG cs ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The day of ngay_bvuvss must fall inside TU_NGAY..TOI_NGAY, and the birth rules match
            // those of the other subqueries.
            sql += @" WHERE dt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND dt.IS_ACTIVE=0 AND dt.TRE_DUOC_BAO_VE_UVSS=1  AND (trunc(dt.ngay_bvuvss) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))  AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND EXTRACT(year FROM dt.NGAY_SINH) >= :P_NAM - 1 AND TRUNC(dt.NGAY_SINH) <= TO_DATE(:toi_ngay,'DD/MM/YYYY')  AND cs.XA_ID = ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA8  ON DATA8.LocationId=AllLocation.LocationId ";

            DynamicParameters dyParam = new DynamicParameters();
            // PARENTID is bound only when CAP_ID is positive, so the helper SQL may reference
            // :PARENTID only in that case.
            if (SearchParam.CAP_ID > 0)
            {
                dyParam.Add("PARENTID", this.BuildQueryGetParentId(SearchParam));
            }
            // A single value for each name serves every occurrence of :TU_NGAY, :TOI_NGAY and
            // :P_NAM in all subqueries.
            dyParam.Add("TU_NGAY", SearchParam.TU_NGAY);
            dyParam.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            dyParam.Add("P_NAM", SearchParam.YEAR);

            // Runs the text command against the connection value taken from cnn and materialises
            // the rows into a list.
            return Query<global::Business.CommonBusiness.BaoCao.TCTEVacXinCoBanTheoKhangNguyen>(sql, cnn.NIIS_VALUE, dyParam, null, true, null, CommandType.Text).ToList();
        }

        /// <summary>
        /// Returns per-location counts of distinct children who received doses 1, 2 and 3+ of
        /// antigen id 2 from a vaccine with duong_dung 2. Only injections dated in year P_NAM up to
        /// TOI_NGAY count. Unlike the first method, it takes no connection argument and calls Query
        /// without one.
        /// </summary>
        public List<TCTE_LOAI_OPV> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_OPV_CongDon(BaoCaoSearchBO SearchParam)
        {
            string sql = @" SELECT AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,
                               NVL2(DATA2.OPV1,DATA2.OPV1,0)                     AS OPV1,
                               NVL2(DATA2.OPV2,DATA2.OPV2,0)                     AS OPV2,
                               NVL2(DATA2.OPV3_PLUS,DATA2.OPV3_PLUS,0)           AS OPV3_PLUS ";
            sql = sql + " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            sql = sql + " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // count(distinct ...) counts a child once per column even when several of its rows
            // match. Because the duong_dung test sits inside each CASE, rows for other vaccines
            // pass the WHERE but add nothing to any column.
            sql += @"  count (distinct CASE WHEN lstkn.stt = 1 AND vx.duong_dung = 2  THEN dt.doi_tuong_2_id END) AS OPV1,
                       count (distinct CASE WHEN lstkn.stt = 2 AND vx.duong_dung = 2  THEN dt.doi_tuong_2_id END) AS OPV2,
                       count (distinct CASE WHEN lstkn.stt > 2 AND vx.duong_dung = 2  THEN dt.doi_tuong_2_id END) AS OPV3_PLUS ";
            sql += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst ,   LICH_SU_TIEM_KHANG_NGUYEN lstkn, vacxin_khang_nguyen   vx_kn, vacxin_2 vx";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The window runs from the start of year P_NAM, via EXTRACT on NGAY_TIEM, to TOI_NGAY
            // inclusive. Example: with P_NAM = N and TOI_NGAY in year N, every injection from the
            // first day of N through TOI_NGAY counts.
            sql += @" WHERE dt.IS_ACTIVE=0 AND l.IS_ACTIVE=0  AND lst.IS_ACTIVE=0  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID   AND lstkn.lich_su_tiem_id = lst.lich_su_tiem_id AND lstkn.khang_nguyen_id = vx_kn.khang_nguyen_id AND vx_kn.is_active = 0 AND lst.vacxin_id = vx.vacxin_id AND vx.is_active = 0 AND lst.NGAY_TIEM IS NOT NULL and EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1 AND TRUNC(dt.NGAY_SINH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') AND  EXTRACT(year FROM lst.NGAY_TIEM)=:P_NAM AND TRUNC(lst.NGAY_TIEM) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY')  AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND vx_kn.khang_nguyen_id = 2 AND dt.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            DynamicParameters dyParam = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                dyParam.Add("PARENTID", this.BuildQueryGetParentId(SearchParam));
            }
            dyParam.Add("TU_NGAY", SearchParam.TU_NGAY);
            dyParam.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            dyParam.Add("P_NAM", SearchParam.YEAR);
            // The aliases TEN_DIA_PHUONG, OPV1, OPV2 and OPV3_PLUS must match the properties of
            // TCTE_LOAI_OPV for the rows to be filled.
            return Query<TCTE_LOAI_OPV>(sql, dyParam, null, true, null, CommandType.Text).ToList();
        }
    }
}
