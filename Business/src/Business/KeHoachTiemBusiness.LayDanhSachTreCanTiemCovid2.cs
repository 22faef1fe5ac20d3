/*
 * Builds and runs one Oracle query that lists each active COVID subject of a facility, paired with
 * each requested COVID vaccine the subject is due for on a start date and the dose number that
 * would come next. The SQL is assembled as a string in three fixed pieces, with optional filter
 * clauses spliced in between. The same optional filters are inserted twice, so the candidate set
 * and the dose-history count cover the same subjects. All values go into one Dapper
 * DynamicParameters bag that is bound when the query runs. A pair is kept only when it passes
 * checks on the dose schedule, the antigen protocol, contraindications and other COVID vaccines.
 * Subjects already listed in an active plan that overlaps the requested window are dropped.
 */
namespace Business.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Model.TCMR;
    using System.Linq.Expressions;
    using Dapper;
    using NiisCore.Common;
    using DAL;
    using Model;
    using global::Business.CommonBusiness;

    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Returns one DoiTuongVacxinBO per subject and vaccine pair that is eligible on
        /// ngayBatDauTiem. soNgay is used only to size the plan window for the exclusion at the
        /// end. The birth-date bounds are dd/mm/yyyy text passed straight to to_date. A null or
        /// empty optional argument adds no clause.
        /// </summary>
        public List<DoiTuongVacxinBO> LayDanhSachTreCanTiemCovid2(string cosoId, int soNgay, DateTime ngayBatDauTiem, List<int> dsVacxinIds, int[] thonApIds = null, string ngaySinhTuNgay = null,
                                                                                    string ngaySinhToiNgay = null, List<string> dsDonViCongTac = null,
                                                                                    List<string> nhomDoiTuong = null)
        {
            // The using block disposes the connection even when the query throws. On the success
            // path the explicit Close runs before disposal.
            using (var conn = GetDbConnection())
            {
                conn.Open();
                var param = new DynamicParameters();
                param.Add("cosoId", cosoId);
                // The start date is sent as text and turned back into a date in SQL with
                // TRUNC(TO_DATE(...)) using the same day-month-year mask. Every age, expiry and
                // interval test therefore compares whole days.
                param.Add("ngayBatDau", ngayBatDauTiem.ToString("dd/MM/yyyy"));
                // Dapper expands a list used after "IN :dsVacxinIds" into one bind variable per
                // element. The query refers to this list three times: in the candidate set, in the
                // history subject set and in the history rows.
                param.Add("dsVacxinIds", dsVacxinIds);
                // The plan window ends on ngayBatDau + soNgay - 1. For example, 01/03 with 7 days
                // ends on 07/03.
                param.Add("soNgay", soNgay);
                
                // The first piece opens the CTE rdt and its candidate set tt1. Every active
                // subject whose MA_COSO_DUYET equals cosoId is cross-joined with every active
                // COVID vaccine in the list, each pair starting at dose count 0. The CASE turns
                // the history count from tt2 into the next dose number. With 2 completed doses it
                // yields 3. With no history the left join gives NULL, the comparison is not true,
                // and the ELSE branch yields 0 + 1 = 1. The WHERE text is left open so the filters
                // below can be appended with AND.
                var sql = @" WITH rdt (DOI_TUONG_ID, VACXIN_ID, TEN_VACXIN, LAN_TIEM) AS
                              (SELECT aa.doi_tuong_2_id AS DOI_TUONG_ID,
                                aa.VACXIN_ID,
                                aa.TEN_VACXIN,
                                aa.lan_tiem
                              FROM
                                (SELECT tt1.doi_tuong_Id AS doi_tuong_2_id,
                                  tt1.ngay_sinh,
                                  tt1.vacxin_id,
                                  tt1.ten_vacxin,
                                  (
                                  CASE
                                    WHEN tt2.lan_tiem > tt1.lan_tiem
                                    THEN tt2.lan_tiem + 1
                                    ELSE tt1.lan_tiem + 1
                                  END) AS lan_tiem
                                FROM
                                  (SELECT d.doi_tuong_2_id AS DOI_TUONG_ID,
                                    d.ngay_sinh,
                                    v.vacxin_id,
                                    v.ten_vacxin,
                                    0 AS LAN_TIEM
                                  FROM doi_tuong_2_covid d,
                                    vacxin_2 v
                                  WHERE v.vacxin_id IN :dsVacxinIds
                                  AND v.COVID        = 1
                                  AND 0              = v.is_active
                                  AND :cosoId        = d.MA_COSO_DUYET
                                  AND 0              = d.is_active
                            --      AND (d.ngung_theo_doi is null or d.ngung_theo_doi = 0 )        
                            ";
                // Both sides are upper-cased, so work-unit names match regardless of letter case.
                // A null or empty list adds no clause instead of an empty IN.
                if (dsDonViCongTac != null && dsDonViCongTac.Count > 0)
                {
                    sql += " AND UPPER(d.NOI_CONG_TAC) IN :NOI_CONG_TAC ";
                    param.Add("NOI_CONG_TAC", dsDonViCongTac.ConvertAll(o => o.ToUpper()));
                }

                // Group codes are matched exactly as given against DT_T_COVID.
                if (nhomDoiTuong != null && nhomDoiTuong.Count > 0)
                {
                    sql += " AND d.DT_T_COVID IN :DT_T_COVID ";
                    param.Add("DT_T_COVID", nhomDoiTuong);
                }

                // The lower birth-date bound is inclusive.
                if (!string.IsNullOrEmpty(ngaySinhTuNgay))
                {
                    sql += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                    param.Add("ngaySinhTuNgay", ngaySinhTuNgay);
                }

                if (!string.IsNullOrEmpty(ngaySinhToiNgay))
                {
                    // Adding one day and using a strict less-than keeps births at any time on the
                    // end day. A bound of 31/12/2000 admits 31/12/2000 23:59 but not 01/01/2001.
                    sql += " AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                    param.Add("ngaySinhToiNgay", ngaySinhToiNgay);
                }

                // The second piece closes tt1 and opens tt2. tt2 counts, per subject and vaccine,
                // the active history rows with trang_thai_mui_tiem 2 for the listed vaccines. tt2
                // is left-joined, so subjects with no history stay in the candidate set.
                sql += @"
                                   -- AND   TRUNC (TO_DATE ( :ngayBatDau,'dd/MM/yyyy'))- TRUNC (d.ngay_sinh) > 17 * 365
                                  ) tt1
                                LEFT JOIN
                                  (SELECT
                                    /*+ use_hash(aa,bb) */
                                    aa.doi_tuong_2_id AS DOI_TUONG_ID,
                                    aa.VACXIN_ID,
                                    aa.TEN_VACXIN,
                                    COUNT (1) LAN_TIEM,
                                    MAX(cc.thu_tu_mui_tiem) AS STT_DPT_VGB_HIB
                                  FROM
                                    (SELECT d.doi_tuong_2_id,
                                      d.ngay_sinh,
                                      v.vacxin_id,
                                      v.ten_vacxin
                                    FROM doi_tuong_2_covid d,
                                      vacxin_2 v
                                    WHERE v.vacxin_id IN :dsVacxinIds
                                    AND v.COVID        = 1
                                    AND 0              = v.is_active
                                    AND :cosoId        = d.MA_COSO_DUYET
                                    AND 0              = d.is_active
                                 --   AND 1             <> d.ngung_theo_doi
                                   ";
                // The same filters are repeated for the subject set inside tt2, so histories are
                // counted only for subjects that tt1 can hold. The parameter names are reused, so
                // each Add supplies the same value already bound under that name.
                if (dsDonViCongTac != null && dsDonViCongTac.Count > 0)
                {
                    sql += " AND UPPER(d.NOI_CONG_TAC) IN :NOI_CONG_TAC ";
                    param.Add("NOI_CONG_TAC", dsDonViCongTac.ConvertAll(o => o.ToUpper()));
                }
                if (nhomDoiTuong != null && nhomDoiTuong.Count > 0)
                {
                    sql += " AND d.DT_T_COVID IN :DT_T_COVID ";
                    param.Add("DT_T_COVID", nhomDoiTuong);
                }

                // These birth-date clauses must stay identical to the ones in tt1, because each
                // name binds a single value shared by both places.
                if (!string.IsNullOrEmpty(ngaySinhTuNgay))
                {
                    sql += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                    param.Add("ngaySinhTuNgay", ngaySinhTuNgay);
                }

                if (!string.IsNullOrEmpty(ngaySinhToiNgay))
                {
                    sql += " AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                    param.Add("ngaySinhToiNgay", ngaySinhToiNgay);
                }

                // The third piece closes tt2 and filters each pair. A mui_tiem_2 dose must exist
                // whose start age is reached on the start date, where a unit of 0 means days, 1
                // means months and any other value means years. That dose's expiry must not be
                // passed, or be -1, and its order must be at least the next dose number. A pair is
                // dropped if the subject has an active status-3 record for any vaccine that shares
                // an antigen, or an active status-2 record of another COVID vaccine. Every active
                // antigen must also satisfy a protocol row for its next antigen dose: age, expiry
                // and, after the first dose, the interval.
                sql += @"
                                      --     AND   TRUNC ( TO_DATE ( :ngayBatDau, 'dd/MM/yyyy'))- TRUNC (d.ngay_sinh) > 17 * 365
                                    AND v.is_active = d.is_active
                                    ) aa
                                  JOIN lich_su_tiem_2 bb
                                  ON aa.doi_tuong_2_id = bb.doi_tuong_id
                                  AND aa.vacxin_id     = bb.vacxin_id
                                  LEFT JOIN lich_su_dpt_vgb_hib cc
                                  ON bb.lich_su_tiem_id      = cc.lich_su_tiem_id
                                  WHERE 1                    = 1
                                  AND bb.is_active           = 0
                                  AND bb.trang_thai_mui_tiem = 2
                                  AND bb.vacxin_id          IN :dsVacxinIds
                                  GROUP BY aa.doi_tuong_2_id,
                                    aa.VACXIN_ID,
                                    aa.TEN_VACXIN
                                  ) tt2 ON tt1.doi_tuong_id = tt2.doi_tuong_id
                                AND tt1.vacxin_id           = tt2.vacxin_id
                                ) aa
                              WHERE 1 = 1
                              AND EXISTS
                                (SELECT m.mui_tiem_id
                                FROM vacxin_2 v2
                                JOIN mui_tiem_2 m
                                ON v2.vacxin_id                                      = m.vacxin_id
                                WHERE v2.vacxin_id                                   = aa.vacxin_id
                                AND m.is_active                                      = 0
                                AND v2.COVID                                         = 1
                                AND ((TRUNC ( TO_DATE ( :ngayBatDau, 'dd/MM/yyyy')) >= (
                                  CASE m.DON_VI_TUOI
                                    WHEN 0
                                    THEN m.TUOI + TRUNC ( aa.ngay_sinh)
                                    WHEN 1
                                    THEN TRUNC ( ADD_MONTHS ( aa.ngay_sinh, m.TUOI))
                                    ELSE TRUNC ( ADD_MONTHS ( aa.ngay_sinh, m.TUOI * 12))
                                  END)))
                                AND ( ( TRUNC ( TO_DATE ( :ngayBatDau, 'dd/MM/yyyy')) <= (
                                  CASE m.DON_VI_NGAY_HET_HIEU_LUC
                                    WHEN 0
                                    THEN m.ngay_het_hieu_luc + TRUNC ( aa.ngay_sinh)
                                    WHEN 1
                                    THEN TRUNC ( ADD_MONTHS ( aa.ngay_sinh, m.ngay_het_hieu_luc))
                                    ELSE TRUNC ( ADD_MONTHS ( aa.ngay_sinh, m.ngay_het_hieu_luc * 12))
                                  END))
                                OR m.ngay_het_hieu_luc = -1)
                                AND aa.LAN_TIEM       <= m.thu_tu_mui_tiem
                                )
                              AND NOT EXISTS
                                ( --- loai bo cac vacxin co khang nguyen bi chong chi dinh
                                SELECT 1
                                FROM vacxin_khang_nguyen vk
                                JOIN lich_su_tiem_2 l
                                ON vk.vacxin_id = l.vacxin_id
                                JOIN vacxin_khang_nguyen vk2
                                ON vk.khang_nguyen_id     = vk2.khang_nguyen_id
                                WHERE vk2.vacxin_id       = aa.vacxin_id
                                AND l.trang_thai_mui_tiem = 3
                                AND l.is_active           = 0
                                AND l.doi_tuong_id        = aa.doi_tuong_2_id
                                AND vk.is_active          = 0
                                AND vk2.is_active         = 0
                                )
                              AND NOT EXISTS
                                ( --- loai bo cac doi tuong da tiem vacxin co khang nguyen covid khac
                                SELECT 1
                                FROM vacxin_2 vk
                                JOIN lich_su_tiem_2 l
                                ON vk.vacxin_id           = l.vacxin_id
                                WHERE vk.vacxin_id       != aa.vacxin_id
                                AND l.trang_thai_mui_tiem = 2
                                AND l.is_active           = 0
                                AND l.doi_tuong_id        = aa.doi_tuong_2_id
                                AND vk.is_active          = 0
                                AND vk.COVID              = 1
                                )
                              AND (SELECT COUNT (vk4.khang_nguyen_id)
                                FROM vacxin_khang_nguyen vk4 --- chon toan bo khang nguyen
                                WHERE vk4.vacxin_id = aa.vacxin_id
                                AND vk4.is_active   = 0 -- cua vacxin cho truoc
                                AND EXISTS
                                  ( -- va toan bo khang nguyen phai thoa man phac do
                                  SELECT *
                                  FROM phac_do_khang_nguyen pdkn1
                                  WHERE pdkn1.phac_do_id   <> 1 -- khong tinh mui vgbss
                                  AND pdkn1.khang_nguyen_id = vk4.khang_nguyen_id
                                  AND pdkn1.is_active       = 0 --- phac do chua bi xoa
                                  AND pdkn1.lan_tiem        =
                                    (SELECT (COUNT (stt) + 1) --- khang nguyen tiem lan nay phai thoa man ve tuoi tiem va ngay hieu luc
                                    FROM lich_su_tiem_khang_nguyen
                                    WHERE doi_tuong_id  = aa.doi_tuong_2_id
                                    AND khang_nguyen_id = vk4.khang_nguyen_id
                                    AND vgbss_24h      IS NULL
                                    ) --- truy van tu bang lich_su_khang_nguyen de biet xem lan tiem khang nguyen nay la lan thu may
                                  AND ( (TRUNC ( TO_DATE ( :ngayBatDau, 'dd/MM/yyyy')) >= (
                                    CASE pdkn1.DON_VI_TUOI
                                      WHEN 0
                                      THEN pdkn1.TUOI + TRUNC ( aa.ngay_sinh)
                                      WHEN 1
                                      THEN TRUNC ( ADD_MONTHS ( aa.ngay_sinh, pdkn1.TUOI))
                                      ELSE TRUNC ( ADD_MONTHS ( aa.ngay_sinh, pdkn1.TUOI * 12))
                                    END))
                                  OR pdkn1.tuoi                                         = -1) --- thoa man ve tuoi
                                  AND ( (TRUNC ( TO_DATE ( :ngayBatDau, 'dd/MM/yyyy')) <= (
                                    CASE pdkn1.DON_VI_NGAY_HET_HIEU_LUC
                                      WHEN 0
                                      THEN pdkn1.ngay_het_hieu_luc + TRUNC ( aa.ngay_sinh)
                                      WHEN 1
                                      THEN TRUNC ( ADD_MONTHS ( aa.ngay_sinh, pdkn1.ngay_het_hieu_luc))
                                      ELSE TRUNC ( ADD_MONTHS ( aa.ngay_sinh, pdkn1.ngay_het_hieu_luc * 12))
                                    END))
                                  OR pdkn1.ngay_het_hieu_luc = -1) --- thoa man ve hieu luc
                                  AND ( ( EXISTS
                                    (SELECT l2.lich_su_tiem_id
                                    FROM lich_su_tiem_2 l2 --- khoang cach voi lan tiem khang nguyen gan nhat phai thoa man
                                    WHERE l2.is_active     = 0
                                    AND l2.lich_su_tiem_id =
                                      (SELECT MAX(lich_su_tiem_id)
                                      FROM lich_su_tiem_khang_nguyen
                                      WHERE khang_nguyen_id = vk4.khang_nguyen_id
                                      AND doi_tuong_id      = aa.doi_tuong_2_id
                                      AND stt               = ( pdkn1.lan_tiem - 1)
                                      )
                                    AND (TRUNC ( TO_DATE ( :ngayBatDau, 'dd/MM/yyyy')) >= (
                                      CASE pdkn1.DON_VI_KHOANG_CACH
                                        WHEN 0
                                        THEN pdkn1.khoang_cach + TRUNC ( l2.ngay_tiem)
                                        WHEN 1
                                        THEN TRUNC ( ADD_MONTHS ( l2.ngay_tiem, pdkn1.khoang_cach))
                                        ELSE TRUNC ( ADD_MONTHS ( l2.ngay_tiem, pdkn1.khoang_cach * 12))
                                      END))
                                    )
                                  AND (pdkn1.lan_tiem > 1))
                                  OR pdkn1.lan_tiem   = 1)
                                  ))                  =
                                (SELECT COUNT (khang_nguyen_id)
                                FROM vacxin_khang_nguyen
                                WHERE vacxin_id = aa.vacxin_id
                                AND is_active   = 0
                                )
                              )
                            SELECT r1.DOI_TUONG_ID,
                              r1.VACXIN_ID,
                              r1.TEN_VACXIN,
                              r1.LAN_TIEM
                            FROM rdt r1
                            JOIN vacxin_2 v
                            ON r1.vacxin_id            = v.vacxin_id
                            WHERE r1.DOI_TUONG_ID NOT IN
                              (SELECT ds.doi_tuong_id
                              FROM danh_sach_tre_tiem ds
                              JOIN DOI_TUONG_2_COVID d1
                              ON d1.doi_tuong_2_id=ds.doi_tuong_id
                              JOIN ke_hoach_tiem_chi_tiet kct
                              ON ds.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                              JOIN ke_hoach_tiem k
                              ON k.ke_hoach_tiem_id  = kct.ke_hoach_tiem_id
                              WHERE ( (k.ngay_bat_dau    >= to_date( :ngayBatDau, 'dd/mm/yyyy')
                              AND k.ngay_bat_dau  <= to_date( :ngayBatDau, 'dd/mm/yyyy') + :soNgay - 1)
                              OR (k.ngay_bat_dau  + k.so_ngay_tiem - 1 >= to_date( :ngayBatDau, 'dd/mm/yyyy')
                              AND k.ngay_bat_dau  + k.so_ngay_tiem - 1 <= to_date( :ngayBatDau, 'dd/mm/yyyy') + :soNgay - 1)
                              OR (k.ngay_bat_dau  <= to_date( :ngayBatDau, 'dd/mm/yyyy')
                              AND k.ngay_bat_dau  + k.so_ngay_tiem - 1  >= to_date( :ngayBatDau, 'dd/mm/yyyy') )
                              OR (k.ngay_bat_dau  <= to_date( :ngayBatDau, 'dd/mm/yyyy') + :soNgay - 1
                              AND k.ngay_bat_dau  >= to_date( :ngayBatDau, 'dd/mm/yyyy') + :soNgay - 1) )
                              AND k.is_active   = 0
                              AND kct.is_active = 0
                              AND ds.is_active  = 0
                              )
                            GROUP BY r1.DOI_TUONG_ID,
                              r1.VACXIN_ID,
                              r1.TEN_VACXIN,
                              r1.LAN_TIEM,
                              v.dpt_vgb_hib

                ";
                // The final SELECT returns the rdt rows, grouped, but leaves out any subject with
                // an active list entry in an active plan whose days overlap the window from
                // ngayBatDau to ngayBatDau + soNgay - 1. This holds whatever vaccine that plan
                // covers. A plan runs from ngay_bat_dau to ngay_bat_dau + so_ngay_tiem - 1. For
                // example, with the window 01/03–07/03, a plan starting 25/02 for 10 days ends on
                // 06/03, so its subjects are excluded. Dapper maps the four selected columns onto
                // DoiTuongVacxinBO by name.
                var daTaiTrCanTiemList = conn.Query<DoiTuongVacxinBO>(sql, param).ToList();
                // The rows are already read into the list, so closing here does not affect the
                // result. The using block still disposes the connection afterwards.
                conn.Close();
                // If no pair qualifies, the caller receives an empty list, not null.
                return daTaiTrCanTiemList;
            }
        }
    }
}
