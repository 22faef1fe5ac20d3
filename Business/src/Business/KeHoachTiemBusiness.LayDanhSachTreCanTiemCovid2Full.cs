/*
 * Builds a list of people and COVID vaccines, each with the next dose number due on a given start
 * date, and checks for conflicting plans, contraindicated antigens and repeat doses on one day,
 * all against Oracle. The list query runs through Dapper on a connection from GetDbConnection. The
 * checks use either the inherited QueryFirst helper or the Entity Framework context's raw SqlQuery
 * with OracleParameter lists. Dates always cross into SQL as dd/MM/yyyy strings parsed by to_date,
 * and the queries repeatedly keep only rows with is_active = 0. The methods share only the
 * inherited connection source and context, so no call order is required.
 */
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<Model.TCMR.KE_HOACH_TIEM>
    {
        /// <summary>
        /// Returns one row per person and COVID vaccine in dsVacxinIds, with LAN_TIEM as the dose
        /// number due. Besides the dose-schedule and exclusion tests, every active antigen of the
        /// vaccine must match a phac_do_khang_nguyen row other than phac_do_id 1. That row's
        /// lan_tiem must equal the person's prior count of that antigen plus one. The start date
        /// must fall inside its age and expiry window, where -1 means unbounded. From the second
        /// antigen dose on, the previous dose must lie at least khoang_cach before the start date.
        /// Example: one prior antigen dose and khoang_cach 28 with unit 0 need 28 days since it.
        /// </summary>
        public List<DoiTuongVacxinBO> LayDanhSachTreCanTiemCovid2Full(int soNgay, DateTime ngayBatDauTiem, List<int> dsVacxinIds, int[] thonApIds, string ngaySinhTuNgay, string ngaySinhToiNgay, List<string> dsDonViCongTac, List<string> nhomDoiTuong)
        {
            using (var cnn = GetDbConnection())
            {
                // The connection is opened explicitly before Dapper runs, and the using block
                // disposes it even if the query throws.
                cnn.Open();
                // DynamicParameters is keyed by name, so the later Add calls that repeat a filter
                // name replace the earlier entry with the same value, and both subqueries bind to
                // one list.
                var parameters = new DynamicParameters();
                // The SQL parses this with to_date and the 'dd/MM/yyyy' mask, so the format string
                // here must stay in step with every to_date call that reads ngayBatDau.
                parameters.Add("ngayBatDau", ngayBatDauTiem.ToString("dd/MM/yyyy"));
                // Dapper expands a list bound to an IN clause into one bind variable per element,
                // so ":dsVacxinIds" needs no parentheses in the SQL.
                parameters.Add("dsVacxinIds", dsVacxinIds);
                // soNgay sets the window from ngayBatDau to ngayBatDau + soNgay - 1 used in the
                // final exclusion. A person is dropped if they are on an active plan whose span
                // overlaps that window, for every vaccine. Example: with soNgay 7 the window is
                // day D to D+6. A plan starting D-3 with so_ngay_tiem 5 ends on D+1, so its people
                // are excluded.
                parameters.Add("soNgay", soNgay);


                // tt1 pairs every active person with every requested active COVID vaccine at dose
                // count 0. tt2, left-joined on person and vaccine, holds the count of recorded
                // doses. The CASE yields count + 1 when history exists. Otherwise it yields 0 + 1,
                // because a missing tt2 row gives a null comparison that falls to ELSE. Example:
                // two recorded doses give LAN_TIEM 3, and none give 1.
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
                                  AND 0              = d.is_active
                               --   AND 1             <> d.ngung_theo_doi
                            ";
                // The optional filters below narrow the people in tt1. NOI_CONG_TAC is compared in
                // upper case on both sides, so the match ignores case.
                if (dsDonViCongTac != null && dsDonViCongTac.Count > 0)
                {
                    sql += " AND UPPER(d.NOI_CONG_TAC) IN :NOI_CONG_TAC ";
                    parameters.Add("NOI_CONG_TAC", dsDonViCongTac.ConvertAll(o => o.ToUpper()));
                }
                if (nhomDoiTuong != null && nhomDoiTuong.Count > 0)
                {
                    sql += " AND d.DT_T_COVID IN :DT_T_COVID ";
                    parameters.Add("DT_T_COVID", nhomDoiTuong);
                }
                if (!string.IsNullOrEmpty(ngaySinhTuNgay))
                {
                    // The lower birth bound is inclusive.
                    sql += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                    parameters.Add("ngaySinhTuNgay", ngaySinhTuNgay);
                }
                if (!string.IsNullOrEmpty(ngaySinhToiNgay))
                {
                    // Adding one day to the upper bound and using "<" includes any time of day on
                    // the ngaySinhToiNgay date itself.
                    sql += " AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                    parameters.Add("ngaySinhToiNgay", ngaySinhToiNgay);
                }
                // tt2 counts, per person and vaccine, the lich_su_tiem_2 rows with
                // trang_thai_mui_tiem 2 for the same people as tt1. It also takes the highest
                // thu_tu_mui_tiem from lich_su_dpt_vgb_hib when present. Only rows that join to
                // lich_su_tiem_2 appear, so people without such doses get no tt2 row.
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
                                    AND 0              = d.is_active
                                  --  AND 1             <> d.ngung_theo_doi
                                   ";
                // The same filters are repeated here so that tt2 counts history only for the
                // people tt1 lists. Removing either copy would change which rows meet in the left
                // join.
                if (dsDonViCongTac != null && dsDonViCongTac.Count > 0)
                {
                    sql += " AND UPPER(d.NOI_CONG_TAC) IN :NOI_CONG_TAC ";
                    parameters.Add("NOI_CONG_TAC", dsDonViCongTac.ConvertAll(o => o.ToUpper()));
                }
                if (nhomDoiTuong != null && nhomDoiTuong.Count > 0)
                {
                    sql += " AND d.DT_T_COVID IN :DT_T_COVID ";
                    parameters.Add("DT_T_COVID", nhomDoiTuong);
                }
                if (!string.IsNullOrEmpty(ngaySinhTuNgay))
                {
                    sql += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                    parameters.Add("ngaySinhTuNgay", ngaySinhTuNgay);
                }
                if (!string.IsNullOrEmpty(ngaySinhToiNgay))
                {
                    sql += " AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                    parameters.Add("ngaySinhToiNgay", ngaySinhToiNgay);
                }
                // A pair is kept only if an active mui_tiem_2 rule for the vaccine has
                // thu_tu_mui_tiem at least LAN_TIEM. That rule's age window must also contain the
                // start date. Unit 0 adds days, unit 1 adds months, and any other unit adds years
                // as months times 12, so TUOI 6 with unit 1 means six months after birth. The pair
                // is dropped if any vaccine sharing an antigen has an active status 3 record for
                // the person. It is also dropped if another active COVID vaccine already has a
                // status 2 record for them.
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

                // Dapper maps the DOI_TUONG_ID, VACXIN_ID, TEN_VACXIN and LAN_TIEM columns onto
                // DoiTuongVacxinBO properties by name. Query buffers rows by default, so closing
                // the connection before ToList still leaves the full result.
                var retval = cnn.Query<DoiTuongVacxinBO>(sql, parameters);
                cnn.Close();
                return retval.ToList();
            }
        }

        /// <summary>
        /// Reports whether an active plan of the same facility and loai_ke_hoach overlaps the
        /// requested dates. Each existing plan covers ngay_bat_dau through ngay_bat_dau +
        /// so_ngay_tiem - 1. Only the given start and end dates are tested against that span, each
        /// on its own.
        /// </summary>
        public bool KiemTraTrungKeHoachTiem(string ngayBatDau, string ngayKetThuc, int cosoId, short loaiKeHoach, int[] thonApIds, short? hinhThucTiem)
        {
            // The first branch matches plans with a location in thonApIds and an equal
            // HINH_THUC_TIEM_CHUNG. If hinhThucTiem is null, that equality is never true in SQL
            // and only the second branch can match. The second branch matches plans with no active
            // dia_diem_tiem row, ignoring thonApIds and the form. UNION ALL keeps duplicates,
            // which the check never counts.
            string sql = @"SELECT k.ke_hoach_tiem_id
                              FROM ke_hoach_tiem k
                                   JOIN dia_diem_tiem ddt ON ddt.ke_hoach_tiem_id = k.ke_hoach_tiem_id
                             WHERE     k.is_active = 0
                                   AND k.co_so_id = :cosoId
                                   AND k.loai_ke_hoach = :loaiKeHoach
                                    AND k.HINH_THUC_TIEM_CHUNG = :hinhThucTiem
                                   AND ddt.THON_AP_ID IN :thonApIds
                                   AND (   (    TRUNC (TO_DATE ( :ngayBatDau, 'dd/MM/yyyy')) >=
                                                   TRUNC (k.ngay_bat_dau)
                                            AND TRUNC (TO_DATE ( :ngayBatDau, 'dd/MM/yyyy')) <=
                                                   (TRUNC (k.ngay_bat_dau) + k.so_ngay_tiem - 1))
                                        OR (    TRUNC (TO_DATE ( :ngayKetThuc, 'dd/MM/yyyy')) >=
                                                   TRUNC (k.ngay_bat_dau)
                                            AND TRUNC (TO_DATE ( :ngayKetThuc, 'dd/MM/yyyy')) <=
                                                   (TRUNC (k.ngay_bat_dau) + k.so_ngay_tiem - 1)))
                            UNION ALL
                            SELECT k.ke_hoach_tiem_id
                              FROM ke_hoach_tiem k
                             WHERE     k.is_active = 0
                                   AND k.co_so_id = :cosoId
                                   AND k.loai_ke_hoach = :loaiKeHoach
                                   AND NOT EXISTS
                                          (SELECT *
                                             FROM DIA_DIEM_TIEM ddt
                                            WHERE     ddt.KE_HOACH_TIEM_ID = k.ke_hoach_tiem_id
                                                  AND ddt.IS_ACTIVE = 0)
                                   AND (   (    TRUNC (TO_DATE ( :ngayBatDau, 'dd/MM/yyyy')) >=
                                                   TRUNC (k.ngay_bat_dau)
                                            AND TRUNC (TO_DATE ( :ngayBatDau, 'dd/MM/yyyy')) <=
                                                   (TRUNC (k.ngay_bat_dau) + k.so_ngay_tiem - 1))
                                        OR (    TRUNC (TO_DATE ( :ngayKetThuc, 'dd/MM/yyyy')) >=
                                                   TRUNC (k.ngay_bat_dau)
                                            AND TRUNC (TO_DATE ( :ngayKetThuc, 'dd/MM/yyyy')) <=
                                                   (TRUNC (k.ngay_bat_dau) + k.so_ngay_tiem - 1)))";

            // The Dapper parameters are bound by name, so their order need not follow the SQL.
            // thonApIds is expanded into one bind variable per element for the IN clause.
            var parameters = new DynamicParameters();
            parameters.Add("cosoId", cosoId);
            parameters.Add("loaiKeHoach", loaiKeHoach);
            parameters.Add("ngayBatDau", ngayBatDau);
            parameters.Add("ngayKetThuc", ngayKetThuc);
            parameters.Add("thonApIds", thonApIds);
            parameters.Add("hinhThucTiem", hinhThucTiem);

            // The result is true exactly when QueryFirst yields a non-null plan id.
            var kiemTra = QueryFirst<decimal?>(sql, parameters, null, null, CommandType.Text);

            if (kiemTra.HasValue)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns true if the person has an active status 3 record dated on or before ngayTiem.
        /// That record must be for an active vaccine sharing at least one active antigen with
        /// vacxinId.
        /// </summary>
        public bool KiemTraChongChiDinhKhangNguyen(int doiTuongId, int vacxinId, string ngayTiem)
        {
            // TRUNC on both sides compares whole days, so a record later on the same calendar day
            // as ngayTiem still counts.
            string sql = @"select l.LICH_SU_TIEM_ID from LICH_SU_TIEM_2 l
                            join VACXIN_2 v on l.VACXIN_ID = v.VACXIN_ID
                            join VACXIN_KHANG_NGUYEN vk on vk.VACXIN_ID = v.VACXIN_ID
                            where l.DOI_TUONG_ID = :doiTuongId
                              and vk.KHANG_NGUYEN_ID in   (select vk2.KHANG_NGUYEN_ID 
                                                           from VACXIN_KHANG_NGUYEN vk2 
                                                           where vk2.VACXIN_ID = :vacxinId and vk2.is_active = 0)
                              and l.TRANG_THAI_MUI_TIEM = 3 and trunc(l.NGAY_TIEM) <= trunc(to_date(:ngayTiem, 'dd/MM/yyyy')) and l.is_active = 0 and v.is_active = 0 and vk.is_active = 0";
            // Keep the list in the order the placeholders appear in the SQL, so binding by
            // position and binding by name give the same result.
            List<OracleParameter> parameters = new List<OracleParameter>
            {
             new OracleParameter("doiTuongId", doiTuongId),
             new OracleParameter("vacxinId", vacxinId),
             new OracleParameter("ngayTiem", ngayTiem),
            };
            // FirstOrDefault returns null when no row matches, which makes the method return
            // false.
            decimal? kiemTra = context.Database.SqlQuery<decimal?>(sql, parameters.ToArray()).FirstOrDefault();

            if (kiemTra.HasValue)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns true if the person already has a status 2 or 3 record for this vaccine on the
        /// ngayTiem day. Some vaccines are excused from the check first.
        /// </summary>
        public bool KiemTraTiemTrungVacxinTrongNgay(int doiTuongId, int vacxinId, string ngayTiem)
        {
            // A vacxinId equal to vgbss returns false without querying, so any number of such
            // records on one day is accepted.
            int vgbss = 233;
            if (vacxinId == vgbss)
            {
                return false;
            }
            // The two checks run through a separate VacXin2Business built over its own new
            // Entities context. A positive count from either check returns false before the
            // history is read.
            VacXin2Business vacXinBo = new VacXin2Business(new Model.TCMR.Entities());
            if (vacXinBo.KiemTraVacXinChuaDuyNhatKNUonVan(vacxinId) > 0)
            {
                return false;
            }
            if (vacXinBo.KiemTraVacXinChuaDuyNhatKNDai(vacxinId) > 0)
            {
                return false;
            }
            // Only records with trang_thai_mui_tiem 2 or 3 count, and TRUNC makes any time on the
            // same calendar day a match.
            string sql = @"select count(*) from lich_su_tiem_2 
                                where vacxin_id = :vacxinId 
                                and doi_tuong_id = :doiTuongId and trunc(ngay_tiem) = trunc(to_date(:ngayTiem, 'dd/mm/yyyy')) 
                                and trang_thai_mui_tiem IN (2,3)
                                and is_active = 0";
            // The order of this list follows the order of the placeholders in the SQL.
            List<OracleParameter> parameters = new List<OracleParameter> {
                new OracleParameter("vacxinId", vacxinId),
                new OracleParameter("doiTuongId", doiTuongId),
                new OracleParameter("ngayTiem", ngayTiem),
            };
            // COUNT(*) always returns one row. Any value of 1 or more returns true, for example
            // two same-day records give 2 and true.
            return context.Database.SqlQuery<int>(sql, parameters.ToArray()).FirstOrDefault() >= 1;
        }

        /// <summary>
        /// Like the vaccine check, but it matches any vaccine that carries the given antigen
        /// through an active VACXIN_KHANG_NGUYEN link. It has no exemptions.
        /// </summary>
        public bool KiemTraTiemTrungKhangNguyenTrongNgay(int doiTuongId, int khangNguyenId, string ngayTiem)
        {
            // The active-link condition sits in the join, so inactive vaccine-antigen links never
            // produce a row. The vaccine's own is_active is not tested here.
            string sql = @"SELECT COUNT(*)
                                FROM lich_su_tiem_2 lst
                                JOIN VACXIN_KHANG_NGUYEN vxkn on lst.VACXIN_ID = vxkn.VACXIN_ID and vxkn.is_active = 0
                                WHERE vxkn.KHANG_NGUYEN_ID = :khangNguyenId
                                AND lst.doi_tuong_id = :doiTuongId
                                AND lst.trang_thai_mui_tiem IN (2,3)
                                AND TRUNC(lst.ngay_tiem) = TRUNC(to_date(:ngayTiem, 'dd/mm/yyyy'))
                                AND lst.is_active = 0";
            List<OracleParameter> parameters = new List<OracleParameter> {
                new OracleParameter("khangNguyenId", khangNguyenId),
                new OracleParameter("doiTuongId", doiTuongId),
                new OracleParameter("ngayTiem", ngayTiem),
            };
            // A count of 1 or more means the antigen was already given or recorded that day, and
            // the method returns true.
            return context.Database.SqlQuery<int>(sql, parameters.ToArray()).FirstOrDefault() >= 1;
        }
    }
}
