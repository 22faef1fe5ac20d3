/*
 * Builds and runs one Oracle query through Dapper. For one facility, it lists each subject in
 * doi_tuong_2_covid paired with each requested COVID-flagged vaccine for which a next dose is
 * allowed on the start date, together with that dose number. The SQL is built as a fixed head,
 * optional filters appended when their inputs are given, a fixed middle, the same optional filters
 * again, and a fixed tail. All values travel as bind parameters in one DynamicParameters object
 * that is filled as the text grows. The rows come back as a list of DoiTuongVacxinBO.
 */
using Business.CommonBusiness;
using Dapper;
using DAL;
using Model;
using Model.TCMR;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Lấy danh sách Trẻ cần tiêm covid 2
        /// </summary>
        public List<DoiTuongVacxinBO> LayDanhSachTreCanTiemCovid2TheoCoSoTiem(int soNgay, DateTime ngayBatDauTiem, List<int> dsVacxinIds, int[] thonApIds, String ngaySinhTuNgay, String ngaySinhToiNgay, int cosoId,
            List<string> dsDonViCongTac, List<string> nhomDoiTuong)
        {
            // GetDbConnection comes from the base class. The using block disposes the connection
            // even if building or running the query throws.
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // Every :name placeholder in the SQL is bound from this one object by name, so a
                // name used in several places needs only one entry.
                var p = new DynamicParameters();
                p.Add("cosoId", cosoId);
                // The start date travels as text and is parsed back by to_date with the same
                // dd/MM/yyyy pattern everywhere it appears. The format string here must stay in
                // step with those calls. TRUNC then compares whole days only.
                p.Add("ngayBatDau", ngayBatDauTiem.ToString("dd/MM/yyyy"));
                // Dapper expands a list value placed after IN into one bind variable per element
                // and adds the parentheses itself. That is why the SQL writes IN :dsVacxinIds
                // bare, in three places.
                p.Add("dsVacxinIds", dsVacxinIds);
                // soNgay is the length in days of the planning window. The final exclusion treats
                // that window as ngayBatDau through ngayBatDau + soNgay - 1.
                p.Add("soNgay", soNgay);
                // tt1 cross joins every matching subject with every requested vaccine, using a
                // placeholder count of 0. tt2 supplies the recorded count. The CASE yields that
                // count + 1, or 1 when there is no history, because a NULL count fails the
                // comparison; for example, 2 recorded rows give LAN_TIEM 3. The CTE then keeps a
                // pair only if a dose slot fits, no status 3 record exists for a vaccine sharing
                // an antigen, no status 2 record exists for a different COVID vaccine, and every
                // antigen meets its protocol.
                string sql = $@" WITH rdt (DOI_TUONG_ID, VACXIN_ID, TEN_VACXIN, LAN_TIEM) AS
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
                                  AND :cosoId        = d.CO_SO_ID
                                  AND 0              = d.is_active
                                --  AND 1             <> d.ngung_theo_doi
                            ";
                if (dsDonViCongTac != null && dsDonViCongTac.Count > 0)
                {
                    // The workplace filter applies only for a non-null, non-empty list. Both the
                    // column and the values are upper-cased, so the match ignores letter case.
                    sql += " AND UPPER(d.NOI_CONG_TAC) IN :NOI_CONG_TAC ";
                    // ConvertAll builds a new upper-cased list, so the caller's list is left
                    // unchanged.
                    p.Add("NOI_CONG_TAC", dsDonViCongTac.ConvertAll(o => o.ToUpper())); ;
                }
                if (!String.IsNullOrEmpty(ngaySinhTuNgay))
                {
                    // The lower birth-date bound is inclusive. The string is parsed as dd/mm/yyyy,
                    // so callers must pass that format.
                    sql += $@" AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                    p.Add("ngaySinhTuNgay", ngaySinhTuNgay);
                }
                if (!String.IsNullOrEmpty(ngaySinhToiNgay))
                {
                    // Adding one day to the upper bound and testing with < keeps a birth recorded
                    // at any time on the bound day. A birth on the following day falls out.
                    sql += $@" AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                    p.Add("ngaySinhToiNgay", ngaySinhToiNgay);
                }
                if (nhomDoiTuong != null && nhomDoiTuong.Count > 0)
                {
                    // A null or empty nhomDoiTuong list means no group filter at all.
                    sql += $@" AND d.DT_T_COVID IN :DT_T_COVID ";
                    p.Add("DT_T_COVID", nhomDoiTuong);
                }
                // Closes tt1 and opens tt2. For each subject and vaccine, tt2 counts the
                // lich_su_tiem_2 rows with is_active 0 and trang_thai_mui_tiem 2. STT_DPT_VGB_HIB
                // takes the highest thu_tu_mui_tiem among the linked lich_su_dpt_vgb_hib rows. The
                // use_hash hint guides only the join method, not the result.
                sql += $@"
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
                                    AND :cosoId        = d.CO_SO_ID
                                    AND 0              = d.is_active
                                 --   AND 1             <> d.ngung_theo_doi
                                   ";
                // The filters repeat here so that tt2 counts history for exactly the subjects in
                // tt1. Adding a parameter name a second time replaces its entry with the same
                // value, so each name still binds once and serves both places.
                if (dsDonViCongTac != null && dsDonViCongTac.Count > 0)
                {
                    sql += " AND UPPER(d.NOI_CONG_TAC) IN :NOI_CONG_TAC ";
                    p.Add("NOI_CONG_TAC", dsDonViCongTac.ConvertAll(o => o.ToUpper())); ;
                }
                if (!String.IsNullOrEmpty(ngaySinhTuNgay))
                {
                    sql += $@" AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                    p.Add("ngaySinhTuNgay", ngaySinhTuNgay);
                }
                if (!String.IsNullOrEmpty(ngaySinhToiNgay))
                {
                    sql += $@" AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                    p.Add("ngaySinhToiNgay", ngaySinhToiNgay);
                }
                if (nhomDoiTuong != null && nhomDoiTuong.Count > 0)
                {
                    sql += $@" AND d.DT_T_COVID IN :DT_T_COVID ";
                    p.Add("DT_T_COVID", nhomDoiTuong);
                }
                // The first EXISTS needs an active mui_tiem_2 row whose age window holds the start
                // date and whose thu_tu_mui_tiem is not below the next LAN_TIEM. Unit 0 adds days,
                // 1 adds months, anything else adds years, and -1 drops the upper limit; so TUOI 6
                // with DON_VI_TUOI 1 opens at ADD_MONTHS(ngay_sinh, 6). The antigen test takes
                // each antigen's next step as its prior lich_su_tiem_khang_nguyen count plus 1. It
                // checks that step's windows and, above step 1, a khoang_cach gap after the
                // highest-id prior dose. Every active antigen must pass, so a vaccine with none
                // passes.
                sql += $@"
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
                // The outer SELECT drops every subject listed in an active danh_sach_tre_tiem row
                // of an active plan whose days overlap the window. With soNgay 3, the window runs
                // from ngayBatDau to ngayBatDau + 2. A plan starting the day before with
                // so_ngay_tiem 2 ends on ngayBatDau, so it excludes that subject for all vaccines.
                // GROUP BY with no aggregates returns each row combination once. Dapper maps each
                // column to the DoiTuongVacxinBO member with the same name, ignoring case.
                var results = conn.Query<DoiTuongVacxinBO>(sql, p);

                // Query buffers by default, so all rows are already read when Close runs.
                conn.Close();

                // When no pair qualifies, the caller gets an empty list rather than null.
                return results.ToList();
            }
        }


    }
    }
