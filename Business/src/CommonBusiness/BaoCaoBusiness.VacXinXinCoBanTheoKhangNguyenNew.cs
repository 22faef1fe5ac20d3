/*
 * Builds and runs one Oracle report query that counts, per location, doses of each basic antigen,
 * children under one, polio completion, full immunisation and neonatal tetanus protection. The
 * query starts from a list of all locations and LEFT JOINs six grouped subqueries (DATA2, DATA3,
 * DATA4, DATA5, DATA7, DATA8) on LocationId, so locations with no matching records still appear.
 * Shared helpers of the partial class emit the SELECT, FROM, GROUP BY and ORDER BY fragments for
 * the chosen administrative level, and a local where-builder finishes the registered-commune
 * condition for the dose tables. Bind variables added at the end must follow the same date and
 * level branches taken while building the text. A small helper also fills a reminder message
 * template with a name and an antigen name.
 */
using Business.Business;
using Business.CommonBusiness.BaoCao;
using Dapper;
using Model;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Business.CommonBusiness;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// LoaiBC chooses the date filter. With 2, SearchParam.LOAI_SO_LIEU and LOAI_BAO_CAO choose
        /// between event-date and birth-date windows. With any other value, each subquery is
        /// filtered by its own event date within TU_NGAY..TOI_NGAY. SearchParam.CAP_ID picks the
        /// location level, and the where-builder below handles CAP_ID 0 to 4.
        /// </summary>
        public List<TCTEVacXinCoBanTheoKhangNguyen> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyenNew(BaoCaoSearchBO SearchParam, int LoaiBC = 1)
        {
            // NVL2(x, x, 0) returns x when it is not null and 0 otherwise, which turns the nulls
            // from unmatched LEFT JOINs into zero counts. SO_TRE_DUOI_1_TUOI is taken as it is, so
            // it can be null for a location with no matching children.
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

                              NVL2(DATA5.OPV1,DATA5.OPV1,0)                     AS OPV1,
                              NVL2(DATA5.OPV2,DATA5.OPV2,0)                     AS OPV2,
                              NVL2(DATA5.OPV3_PLUS,DATA5.OPV3_PLUS,0)           AS OPV3_PLUS,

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
            // AllLocation is the driving row source: every location row it yields stays in the
            // result, because every other subquery is LEFT JOINed to it.
            sql += $" FROM (SELECT {BuildQueryAllLocations(SearchParam)}) AllLocation ";
            // DATA2 counts antigen doses from lich_su_tiem_khang_nguyen_full, one column per
            // antigen and dose ordinal. The SUM columns are appended directly after the shared
            // select fragment, so that fragment has to end in a way that lets another column
            // follow.
            sql += $" LEFT JOIN (SELECT {BuildQuerySelectLocationsForLichSuTiem(SearchParam)}";
            // Each SUM(CASE ... THEN 1 ELSE 0) counts dose rows with a matching khang_nguyen_id
            // and ordinal stt, so two rows for the same child and dose add 2. The birth-dose
            // hepatitis B columns also need the vgbss_truoc_24 or vgbss_sau_24 flag, and the
            // commented-out date tests are not part of the condition. vgb4 uses count(distinct
            // doi_tuong_id) over stt >= 4, so a child with doses 4 and 5 counts once. bcg counts a
            // CASE that yields doi_tuong_id or null; count skips nulls, so it counts matching
            // rows, not distinct children.
            sql += @"  SUM(CASE
                WHEN kn.khang_nguyen_id = 3
                   and kn.STT = 1
                   AND kn.vgbss_truoc_24 = 1 
                    -- OR trunc(dt.ngay_sinh) = trunc(kn.ngay_tiem)
                THEN 1
                ELSE 0
            END) AS vgbss_truoc_24,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 3
                    and kn.STT = 1
                    and kn.vgbss_sau_24 = 1
                   -- and kn.ngay_tiem - dt.ngay_sinh > 0  and kn.ngay_tiem - dt.ngay_sinh <= 7 -- điều kiện bổ sung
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
            count(distinct CASE WHEN kn.khang_nguyen_id = 3 
                    AND kn.stt >= 4 
                    THEN kn.doi_tuong_id END) AS vgb4,
            count(CASE WHEN kn.khang_nguyen_id = 270 
                AND kn.stt = 1 THEN kn.doi_tuong_id END
                ) AS bcg,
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
            // All DATA2 conditions refer to the kn alias. The location FROM fragment appended next
            // must supply the l alias and the level-specific aliases that the WHERE clause and the
            // where-builder refer to.
            sql += " FROM lich_su_tiem_khang_nguyen_full kn";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // Appending the literal 0 produces IS_ACTIVE=0 and lst_active=0. Only rows with those
            // values are counted, together with the next line's administered doses
            // (trang_thai_mui_tiem = 2) and children still followed (ngung_theo_doi = 0).
            sql += " WHERE l.IS_ACTIVE=" + 0 + "  AND kn.lst_active=" + 0;
            sql += " AND kn.trang_thai_mui_tiem = 2 AND kn.ngung_theo_doi = 0";
            // With LoaiBC 2 the two flags work independently. LOAI_SO_LIEU 1 adds a dose-date
            // window. LOAI_BAO_CAO 1 then adds a birth-date window, and any other value adds a
            // birth-year floor. Both can apply together, and when LOAI_SO_LIEU is not 1 there is
            // no dose-date limit at all.
            if (LoaiBC == 2)
            {
                if (SearchParam.LOAI_SO_LIEU == 1)
                {
                    // The upper bound is to_date(TOI_NGAY) + 1 with a strict less-than, so a dose
                    // given at any hour of the TOI_NGAY day is counted, but one at midnight of the
                    // next day is not. With P_NAM = N, the year floor keeps children born in N-1
                    // or later. The trunc comparison drops doses dated before the birth day.
                    sql += " AND kn.ngay_tiem >= to_date(:TU_NGAY, 'DD/MM/YYYY') AND kn.ngay_tiem < to_date(:TOI_NGAY, 'DD/MM/YYYY') + 1 AND EXTRACT (YEAR FROM kn.NGAY_SINH) >= :P_NAM - 1 AND trunc(kn.NGAY_SINH) <= trunc(kn.NGAY_TIEM)";
                }
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    // The birth-date window uses the same exclusive +1 day bound on TOI_NGAY_SINH.
                    // Its two bind values are added only when LoaiBC is 2 and LOAI_BAO_CAO is 1,
                    // the same condition that writes these placeholders.
                    sql += " AND kn.ngay_sinh >= to_date(:TU_NGAY_SINH, 'DD/MM/YYYY') AND kn.ngay_sinh < to_date(:TOI_NGAY_SINH, 'DD/MM/YYYY') + 1 AND trunc(kn.NGAY_SINH) <= trunc(kn.NGAY_TIEM)";
                }
                else
                {
                    sql += " AND EXTRACT (YEAR FROM kn.NGAY_SINH) >= :P_NAM - 1 AND trunc(kn.NGAY_SINH) <= trunc(kn.NGAY_TIEM)";
                }
            }
            else
            {
                // For any LoaiBC other than 2, the dose-date window and the birth-year floor
                // always apply, which matches the unconditional TU_NGAY/TOI_NGAY binding further
                // down.
                sql += " AND kn.ngay_tiem >= to_date(:TU_NGAY, 'DD/MM/YYYY') AND kn.ngay_tiem < to_date(:TOI_NGAY, 'DD/MM/YYYY') + 1 AND EXTRACT (YEAR FROM kn.NGAY_SINH) >= :P_NAM - 1 AND trunc(kn.NGAY_SINH) <= trunc(kn.NGAY_TIEM)";
            }
            // Above level 2 the registered province is also fixed to :TINH_ID, which is bound only
            // under the same CAP_ID > 2 test.
            if (SearchParam.CAP_ID > 2)
            {
                sql += " AND kn.TINH_DANG_KY_ID = :TINH_ID ";
            }
            // The right side of this equality comes from the where-builder. Its text starts with a
            // location column such as x.XA_ID or l.XA_ID and then continues with further AND
            // conditions.
            sql += " AND kn.XA_DANG_KY_ID = ";
            sql += BuildQueryWhereLocationsForLichSuTiemKhangNguyenFull(SearchParam);
            // The GROUP BY and ORDER BY text comes from the same shared builders used by every
            // subquery, so all subqueries group on the same location columns that the LocationId
            // join relies on.
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // Joining on LocationId attaches DATA2's columns to each AllLocation row. Locations
            // without a match get nulls, which the outer NVL2 calls turn into 0.
            sql += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            // DATA3 counts children from DOI_TUONG_2 linked to an active vaccination facility
            // (cs). It has no date window and no LoaiBC branch.
            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // The CASE compares the current year with P_NAM. For P_NAM = N, a run during year N
            // counts children born in N-1, and a run in any other year counts children born in N.
            // Children born in other years add 0.
            sql += "  SUM (CASE WHEN EXTRACT (YEAR FROM sysdate) = :P_NAM AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM - 1 THEN 1  WHEN EXTRACT (YEAR FROM sysdate) != :P_NAM AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T ";
            sql += " FROM DOI_TUONG_2 sdt, COSOTIEMCHUNG cs ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // Child and facility are matched on facility id and on registered province, district
            // and commune. A child whose registered commune differs from its facility's commune is
            // therefore left out.
            sql += " WHERE sdt.CO_SO_ID = cs.COSO_ID and sdt.TINH_DANG_KY_ID = cs.TINH_ID and sdt.HUYEN_DANG_KY_ID = cs.HUYEN_ID and sdt.XA_DANG_KY_ID = cs.XA_ID AND cs.IS_ACTIVE = 0 AND l.IS_ACTIVE=" + 0 + "  AND sdt.IS_ACTIVE = " + 0;
            sql += " AND NVL(sdt.NGUNG_THEO_DOI,0) = 0 AND cs.XA_ID  = ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA3  ON DATA3.LocationId=AllLocation.LocationId ";
            // DATA4 counts children who completed the polio series. The inner query returns one
            // row per location and ma_doi_tuong, and the outer count over those rows gives the
            // number of distinct children per location.
            sql += @" LEFT JOIN ( select temp.locationid,
                                temp.ten_dia_phuong,
                                count(temp.ma_doi_tuong) as SO_IPV
                        from(SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sql += " c.ma_doi_tuong ";
            sql += " FROM DOI_TUONG_2 c ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            sql += " WHERE l.IS_ACTIVE=" + 0 + "  AND c.IS_ACTIVE=" + 0;
            // A child qualifies only when DU_MUI_BAI_LIET is 1 and NGAY_DU_MUI_BAI_LIET is set.
            // The date windows below apply to that completion date, not to a dose date.
            sql += "  AND c.NGAY_DU_MUI_BAI_LIET IS NOT NULL  AND c.DU_MUI_BAI_LIET = 1 ";
            // Same LoaiBC branching as DATA2, but on NGAY_DU_MUI_BAI_LIET and without a
            // dose-before-birth test, because each row here is a child rather than a dose.
            if (LoaiBC == 2)
            {
                if (SearchParam.LOAI_SO_LIEU == 1)
                {
                    sql += " AND c.NGAY_DU_MUI_BAI_LIET >= TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND c.NGAY_DU_MUI_BAI_LIET < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1 and EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1 ";

                }
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    sql += " AND c.NGAY_SINH >= TO_DATE(:TU_NGAY_SINH, 'DD/MM/YYYY') AND c.NGAY_SINH < TO_DATE(:TOI_NGAY_SINH, 'DD/MM/YYYY') + 1";
                }
                else
                {
                    sql += " AND EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1  ";
                }
            }
            else
            {
                sql += " AND c.NGAY_DU_MUI_BAI_LIET >= TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND c.NGAY_DU_MUI_BAI_LIET < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1 and EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1 ";
            }
            sql += " AND NVL(c.NGUNG_THEO_DOI,0) = 0  AND c.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            // Adding ma_doi_tuong to the grouping collapses repeated records of one child into a
            // single row before the outer count.
            sql += @",c.ma_doi_tuong ";
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // The outer query reads temp.locationid and temp.ten_dia_phuong, so the shared select
            // fragment must produce columns with those names.
            sql += @") Temp GROUP BY
                        temp.locationid,
                        temp.ten_dia_phuong
                     ) DATA4 ON DATA4.LocationId=AllLocation.LocationId ";
            // DATA5 counts oral and injected polio doses from lich_su_tiem_2_full. These columns
            // use count over a CASE with no ELSE, which counts only the rows where the CASE is not
            // null.
            sql += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // The OPV columns read vacxin_id 4 and thu_tu_mui_tiem from the dose row, while the
            // IPV columns read the ordinal from the joined ipv row. The 3-plus columns count
            // distinct doi_tuong_id, so a child with a third and a fourth dose adds 1. The dose 1
            // and dose 2 columns count rows.
            sql += @"   count( CASE WHEN kn.thu_tu_mui_tiem = 1 AND kn.vacxin_id = 4  THEN 1 END) AS OPV1,
                        count( CASE WHEN kn.thu_tu_mui_tiem = 2 AND kn.vacxin_id = 4  THEN 1 END) AS OPV2,
                        count( distinct CASE WHEN kn.thu_tu_mui_tiem >= 3 AND kn.vacxin_id = 4  THEN kn.doi_tuong_id END) AS OPV3_PLUS ,
                        count( CASE WHEN ipv.thu_tu_mui_tiem = 1  THEN 1 END) AS IPV1,
                        count( CASE WHEN ipv.thu_tu_mui_tiem = 2  THEN 1 END) AS IPV2,
                        count( distinct CASE WHEN ipv.thu_tu_mui_tiem >= 3  THEN kn.doi_tuong_id END) AS IPV3_PLUS ";
            sql += @" FROM
                    lich_su_tiem_2_full kn, 
                    lich_su_ipv ipv ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The (+) makes ipv the optional side of an Oracle outer join, so doses without an IPV
            // record still reach the OPV counts. For those rows ipv.thu_tu_mui_tiem is null, every
            // IPV CASE yields null, and count ignores them.
            sql += @"WHERE
                   kn.lich_su_tiem_id = ipv.lich_su_tiem_id (+)
                   AND kn.ngay_tiem IS NOT NULL AND kn.is_active = 0 AND kn.trang_thai_mui_tiem = 2 and trunc(kn.ngay_sinh) <= trunc(kn.ngay_tiem)
                   AND kn.ngung_theo_doi = 0
             ";
            // The province filter and the LoaiBC date branches repeat those of DATA2, so both dose
            // sources are restricted in the same way.
            if (SearchParam.CAP_ID > 2)
            {
                sql += " AND kn.TINH_DANG_KY_ID = :TINH_ID ";
            }
            if (LoaiBC == 2)
            {
                if (SearchParam.LOAI_SO_LIEU == 1)
                {
                    sql += @" AND kn.ngay_tiem >= to_date(:tu_ngay, 'DD/MM/YYYY')
                        AND kn.ngay_tiem < to_date(:toi_ngay, 'DD/MM/YYYY') + 1
                        AND EXTRACT(YEAR FROM kn.ngay_sinh) >= :p_nam - 1
                        ";
                }
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    sql += " AND kn.NGAY_SINH >= TO_DATE(:TU_NGAY_SINH,'DD/MM/YYYY') AND kn.NGAY_SINH < TO_DATE(:TOI_NGAY_SINH,'DD/MM/YYYY') + 1 ";
                }
                else
                {
                    sql += " AND EXTRACT (YEAR FROM kn.NGAY_SINH) >= :P_NAM - 1  ";
                }
            }
            else
            {
                sql += @" AND kn.ngay_tiem >= to_date(:tu_ngay, 'DD/MM/YYYY')
                        AND kn.ngay_tiem < to_date(:toi_ngay, 'DD/MM/YYYY') + 1
                        AND EXTRACT(YEAR FROM kn.ngay_sinh) >= :p_nam - 1
                        ";
            }
            sql += "  AND kn.XA_DANG_KY_ID = ";
            sql += BuildQueryWhereLocationsForLichSuTiemKhangNguyenFull(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA5  ON DATA5.LocationId=AllLocation.LocationId ";
            sql += " LEFT JOIN (SELECT ";
            // DATA7 counts children marked fully immunised (tiem_chung_day_du = 1 with
            // NGAY_TIEM_CHUNG_DAY_DU set). Both output columns are the same count of
            // doi_tuong_2_id.
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sql += @" COUNT(c.doi_tuong_2_id) as so_tcdd,
                        COUNT(c.doi_tuong_2_id) AS so_tiem_du_8mui ";
            sql += " FROM DOI_TUONG_2 c ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            sql += " WHERE l.IS_ACTIVE=" + 0 + "  AND c.IS_ACTIVE=" + 0;
            sql += "  AND c.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL ";
            // The date windows here apply to NGAY_TIEM_CHUNG_DAY_DU, not to individual doses. The
            // branch layout matches DATA4.
            if (LoaiBC == 2)
            {
                if (SearchParam.LOAI_SO_LIEU == 1)
                {
                    sql += @"   AND c.NGAY_TIEM_CHUNG_DAY_DU >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')  
                            AND c.NGAY_TIEM_CHUNG_DAY_DU  < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1 
                            and EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1 ";
                }
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    sql += " AND c.NGAY_SINH >= TO_DATE(:TU_NGAY_SINH,'DD/MM/YYYY') AND c.NGAY_SINH < TO_DATE(:TOI_NGAY_SINH,'DD/MM/YYYY') + 1";
                }
                else
                {
                    sql += " AND EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1  ";
                }
            }
            else
            {
                sql += @"   AND c.NGAY_TIEM_CHUNG_DAY_DU >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')  
                            AND c.NGAY_TIEM_CHUNG_DAY_DU  < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1 
                            and EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1 ";
            }
            sql += " AND NVL(c.NGUNG_THEO_DOI,0) = 0 AND c.tiem_chung_day_du = 1  AND c.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA7  ON DATA7.LocationId=AllLocation.LocationId ";
            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // DATA8 counts distinct children flagged TRE_DUOC_BAO_VE_UVSS = 1 and linked to an
            // active facility on the same four keys as DATA3. A child repeated through the joins
            // still counts once.
            sql += " COUNT (distinct dt.DOI_TUONG_2_ID) AS SO_TRE_DUOC_BAO_VE_UVSS  FROM DOI_TUONG_2 dt , COSOTIEMCHUNG cs ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            sql += " WHERE dt.CO_SO_ID = cs.COSO_ID and dt.TINH_DANG_KY_ID = cs.TINH_ID and dt.HUYEN_DANG_KY_ID = cs.HUYEN_ID and dt.XA_DANG_KY_ID = cs.XA_ID and cs.IS_ACTIVE = 0 AND dt.IS_ACTIVE=" + 0 + " AND dt.TRE_DUOC_BAO_VE_UVSS = 1 ";
            // The date windows apply to ngay_bvuvss, with the same LoaiBC and flag structure as
            // the other child-level subqueries.
            if (LoaiBC == 2)
            {
                if (SearchParam.LOAI_SO_LIEU == 1)
                {
                    sql += "   AND dt.ngay_bvuvss >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')  AND dt.ngay_bvuvss < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1  AND EXTRACT(year FROM dt.NGAY_SINH) >= :P_NAM - 1 ";
                }
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    sql += " AND dt.NGAY_SINH >= TO_DATE(:TU_NGAY_SINH,'DD/MM/YYYY') AND dt.NGAY_SINH < TO_DATE(:TOI_NGAY_SINH,'DD/MM/YYYY') + 1";
                }
                else
                {
                    sql += " AND EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1  ";
                }
            }
            else
            {
                sql += "   AND dt.ngay_bvuvss >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')  AND dt.ngay_bvuvss < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1  AND EXTRACT(year FROM dt.NGAY_SINH) >= :P_NAM - 1 ";
            }
            // Here the commune equality uses the facility's XA_ID instead of the child's
            // registered commune. The four-key facility join above already makes the two equal.
            sql += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND cs.XA_ID = ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA8  ON DATA8.LocationId=AllLocation.LocationId ";

            // Each bind value is added under the same condition that wrote its placeholder into
            // the text, so every placeholder in the final SQL gets a value.
            DynamicParameters param = new DynamicParameters();

            // The local where-builder refers to :PARENTID only for CAP_ID 1 to 4, so at level 0 it
            // is not added.
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            // Under LoaiBC 2, each date pair is bound only for the flag that added it. With
            // neither flag set to 1, only P_NAM and the location values are bound.
            if (LoaiBC == 2)
            {
                if (SearchParam.LOAI_SO_LIEU == 1)
                {
                    param.Add("TU_NGAY", SearchParam.TU_NGAY);
                    param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
                }
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    param.Add("TU_NGAY_SINH", SearchParam.NGAYSINH_TU_NGAY);
                    param.Add("TOI_NGAY_SINH", SearchParam.NGAYSINH_TOI_NGAY);
                }
            }
            else
            {
                param.Add("TU_NGAY", SearchParam.TU_NGAY);
                param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            }
            // TINH_ID goes with the province filter that DATA2 and DATA5 add under the same CAP_ID
            // > 2 condition.
            if (SearchParam.CAP_ID > 2)
            {
                param.Add("TINH_ID", SearchParam.TINH_ID);
            }
            // P_NAM is bound in every case because DATA3's under-one count always uses it,
            // whatever LoaiBC and the flags are.
            param.Add("P_NAM", SearchParam.YEAR);
            // Query<T> from the generic base runs the text with these parameters. The list holds
            // one entry per row the outer query returns.
            return Query<TCTEVacXinCoBanTheoKhangNguyen>(sql, param).ToList();
        }

        /// <summary>
        /// Returns the tail of the "kn.XA_DANG_KY_ID = " condition for the dose tables aliased kn.
        /// It first gives the location column to compare with, then links kn's registered district
        /// and province to the location aliases and adds the parent filter for the level. The
        /// aliases x, h, t, l and m must match the ones the FROM fragment introduces for the same
        /// CAP_ID.
        /// </summary>
        private string BuildQueryWhereLocationsForLichSuTiemKhangNguyenFull(BaoCaoSearchBO SearchParam)
        {
            string result = "";
            // Levels 0 and 1 compare the commune with x, the district with h, the province with l,
            // and l's region with m. Level 1 also keeps only region :PARENTID, while level 0 adds
            // no parent filter.
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)
            {
                result += @" x.XA_ID AND kn.huyen_dang_ky_id = h.HUYEN_ID AND kn.tinh_dang_ky_id = l.TINH_ID AND l.VUNG_MIEN=m.VUNG_MIEN_ID ";
                if (SearchParam.CAP_ID == 1)
                {
                    result += " AND m.VUNG_MIEN_ID=:PARENTID ";
                }
            }
            else if (SearchParam.CAP_ID == 2)
            {
                // At level 2, l is matched on HUYEN_ID and the registered province must equal
                // :PARENTID.
                result += @" x.XA_ID AND kn.huyen_dang_ky_id = l.HUYEN_ID AND kn.tinh_dang_ky_id = t.TINH_ID AND kn.tinh_dang_ky_id=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                // Level 3 compares the commune with l.XA_ID and keeps only district :PARENTID.
                result += @" l.XA_ID AND kn.huyen_dang_ky_id = h.HUYEN_ID AND kn.huyen_dang_ky_id = :PARENTID ";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                // Level 4 keeps the single commune :PARENTID.
                result += @" l.XA_ID AND kn.xa_dang_ky_id = :PARENTID ";
            }
            // Any other CAP_ID returns an empty string. Callers must therefore pass 0 to 4,
            // because the caller has already written the "=" before this text.
            return result;
        }

        /// <summary>
        /// Loads a template through MauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan with the values -1
        /// and 100, then fills in its placeholders.
        /// </summary>
        private async Task<string> GetNoiDungNhacLich(decimal DaiLyId, string HoTen, string TenKhangNguyen)
        {
            int type = -1;
            MauTinNhanBusiness mauTinNhanBus = new MauTinNhanBusiness();
            string noiDung = await mauTinNhanBus.GetNoiDungTheoLoaiTinNhan(type, 100);
            // Replace swaps every occurrence, so a template containing {HO_TEN} twice gets HoTen
            // twice. {KHANG_NGUYEN} is filled with TenKhangNguyen in the same way.
            noiDung = noiDung.Replace("{HO_TEN}", HoTen).Replace("{KHANG_NGUYEN}", TenKhangNguyen).ToString();
            return noiDung;
        }
    }
}
