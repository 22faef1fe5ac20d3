/*
 * Lists, for one vaccination facility, each pairing of a person in doi_tuong_2_covid with a
 * selected COVID vaccine that is due on a given start date, together with the dose number that
 * would come next. The Oracle query is built as a string in three pieces. The same optional
 * filters (workplace, group and birth-date range) are inserted into both the base subject set and
 * the dose-history subquery. Dapper binds the named parameters, expands the list parameters for
 * the IN clauses and maps each row onto DoiTuongVacxinBO. People already placed on an active plan
 * that overlaps the requested date window are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Dapper;
using Model.TCMR;
using Model;
using Business.CommonBusiness;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Returns the due pairs as a list. ngayBatDauTiem is the reference date for every age,
        /// validity and interval check, and with soNgay it also defines the window used to skip
        /// people already scheduled. The birth-date bounds are strings passed straight to Oracle's
        /// to_date with a dd/mm/yyyy mask, so they must be in that form; a null or empty string
        /// drops that bound. A null or empty dsDonViCongTac or nhomDoiTuong likewise drops its
        /// filter.
        /// </summary>
        public List<DoiTuongVacxinBO> LayDanhSachTreCanTiemCovid2TheoDiaBanCoSoTiem(int soNgay, DateTime ngayBatDauTiem, List<int> dsVacxinIds, int[] thonApIds, string ngaySinhTuNgay, string ngaySinhToiNgay, int cosoId, List<string> dsDonViCongTac, List<string> nhomDoiTuong)
        {
            // The using block disposes the connection when the method leaves, including when the
            // query throws.
            using (IDbConnection Conn = GetDbConnection())
            {
                Conn.Open();
                // Named values for the Oracle ':' placeholders; each optional filter below adds
                // its value only in the branch that appends its clause.
                var Parammeters = new DynamicParameters();
                // cosoId picks the facility; the XA_ID values of its COSOTIEMCHUNG rows decide
                // which subjects are considered, both in tt1 and in the history subquery.
                Parammeters.Add("cosoId", cosoId);
                // ngayBatDau is the reference date for every age, validity and interval test.
                // Those tests add a count to a birth or dose date in days when the unit column is
                // 0, in months through ADD_MONTHS when it is 1, and in years (count × 12 months)
                // otherwise; for example, TUOI 18 with DON_VI_TUOI 2 is reached on the 18th
                // birthday. The date is sent as a dd/MM/yyyy string and parsed back with TO_DATE
                // and the same mask, so the two must change together.
                Parammeters.Add("ngayBatDau", ngayBatDauTiem.ToString("dd/MM/yyyy"));
                // A list value that Dapper expands into a value list for each 'IN :dsVacxinIds';
                // it limits the vaccines in tt1, the vaccines in the history subquery and the
                // history rows that are counted.
                Parammeters.Add("dsVacxinIds", dsVacxinIds);
                // soNgay only feeds the final exclusion. The window runs from ngayBatDau to
                // ngayBatDau + soNgay - 1. A person is dropped for every vaccine if listed on a
                // plan running from ngay_bat_dau to ngay_bat_dau + so_ngay_tiem - 1 that overlaps
                // this window, where the list, detail and plan rows all have is_active 0. For
                // example, a start of 10/03 with soNgay 5 gives 10/03–14/03; a plan from 08/03
                // lasting 3 days ends on 10/03 and excludes the person, while one ending on 09/03
                // does not.
                Parammeters.Add("soNgay", soNgay);

                // First piece: it opens the rdt CTE and builds tt1, the cross product of every
                // subject whose XA_ID belongs to the facility and every selected vaccine with
                // COVID = 1, with both sides requiring is_active = 0. Each pair starts at LAN_TIEM
                // 0. The CASE then turns the recorded dose count from tt2 into the next dose
                // number: two recorded doses give 3. With no history, tt2 is null, the comparison
                // is not true, and the ELSE branch gives 1. The string ends inside tt1's WHERE so
                // that filters can be appended.
                string sql = " WITH rdt (DOI_TUONG_ID, VACXIN_ID, TEN_VACXIN, LAN_TIEM) AS\r\n" +
                              "                              (SELECT aa.doi_tuong_2_id AS DOI_TUONG_ID,\r\n" +
                              "                                aa.VACXIN_ID,\r\n" +
                              "                                aa.TEN_VACXIN,\r\n" +
                              "                                aa.lan_tiem\r\n" +
                              "                              FROM\r\n" +
                              "                                (SELECT tt1.doi_tuong_Id AS doi_tuong_2_id,\r\n" +
                              "                                  tt1.ngay_sinh,\r\n" +
                              "                                  tt1.vacxin_id,\r\n" +
                              "                                  tt1.ten_vacxin,\r\n" +
                              "                                  (\r\n" +
                              "                                  CASE\r\n" +
                              "                                    WHEN tt2.lan_tiem > tt1.lan_tiem\r\n" +
                              "                                    THEN tt2.lan_tiem + 1\r\n" +
                              "                                    ELSE tt1.lan_tiem + 1\r\n" +
                              "                                  END) AS lan_tiem\r\n" +
                              "                                FROM\r\n" +
                              "                                  (SELECT d.doi_tuong_2_id AS DOI_TUONG_ID,\r\n" +
                              "                                    d.ngay_sinh,\r\n" +
                              "                                    v.vacxin_id,\r\n" +
                              "                                    v.ten_vacxin,\r\n" +
                              "                                    0 AS LAN_TIEM\r\n" +
                              "                                  FROM doi_tuong_2_covid d,\r\n" +
                              "                                    vacxin_2 v\r\n" +
                              "                                  WHERE v.vacxin_id IN :dsVacxinIds\r\n" +
                              "                                  AND v.COVID        = 1\r\n" +
                              "                                  AND 0              = v.is_active\r\n" +
                              "                                  AND d.XA_ID       in \r\n" +
                              "                                    (\r\n" +
                              "                                        select XA_ID from COSOTIEMCHUNG where COSO_ID= :cosoId \r\n" +
                              "                                    )\r\n" +
                              "                                  AND 0              = d.is_active\r\n" +
                              "                               --   AND 1             <> d.ngung_theo_doi\r\n" +
                              "                            ";
                // Optional filters for tt1. Each block appends one AND clause and registers its
                // value. The same four blocks are repeated after the second piece, where they
                // narrow the history subquery to the same people.
                if (dsDonViCongTac != null && dsDonViCongTac.Count > 0)
                {
                    // Both sides are upper-cased, so the workplace match ignores case.
                    sql += " AND UPPER(d.NOI_CONG_TAC) IN :NOI_CONG_TAC ";
                    // ConvertAll builds a new upper-cased list, so the caller's list is not
                    // changed.
                    Parammeters.Add("NOI_CONG_TAC", dsDonViCongTac.ConvertAll(o => o.ToUpper()));

                }
                // Restricts subjects to the given DT_T_COVID groups.
                if (nhomDoiTuong != null && nhomDoiTuong.Count > 0)
                {
                    // Unlike the workplace filter, these values are bound as given and compared
                    // without case folding.
                    sql += " AND d.DT_T_COVID IN :DT_T_COVID ";
                    Parammeters.Add("DT_T_COVID", nhomDoiTuong);
                }
                // Lower birth-date bound; >= keeps people born on that day itself.
                if (!String.IsNullOrEmpty(ngaySinhTuNgay))
                {
                    sql += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                    Parammeters.Add("ngaySinhTuNgay", ngaySinhTuNgay);
                }
                // Upper birth-date bound, applied only when a value is given.
                if (!String.IsNullOrEmpty(ngaySinhToiNgay))
                {
                    // Adding 1 to the parsed date and comparing with < includes the whole of the
                    // last day even when ngay_sinh carries a time. For example, an upper bound of
                    // 31/12/2010 keeps a birth at 31/12/2010 15:00 and drops one on 01/01/2011.
                    sql += " AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                    Parammeters.Add("ngaySinhToiNgay", ngaySinhToiNgay);
                }

                // Second piece: it closes tt1 and opens tt2, which counts, per subject and
                // vaccine, the lich_su_tiem_2 rows with trang_thai_mui_tiem 2 and is_active 0.
                // Because of the LEFT JOIN to tt1, pairs without such rows still appear, with null
                // counts. The inner set aa repeats tt1's vaccine and facility conditions, and the
                // optimizer hint asks for a hash join between aa and the history table.
                sql += "\r\n                                   -- AND   TRUNC (TO_DATE ( :ngayBatDau,'dd/MM/yyyy'))- TRUNC (d.ngay_sinh) > 17 * 365\r\n" +
                              "                                  ) tt1\r\n" +
                              "                                LEFT JOIN\r\n" +
                              "                                  (SELECT\r\n" +
                              "                                    /*+ use_hash(aa,bb) */\r\n" +
                              "                                    aa.doi_tuong_2_id AS DOI_TUONG_ID,\r\n" +
                              "                                    aa.VACXIN_ID,\r\n" +
                              "                                    aa.TEN_VACXIN,\r\n" +
                              "                                    COUNT (1) LAN_TIEM,\r\n" +
                              "                                    MAX(cc.thu_tu_mui_tiem) AS STT_DPT_VGB_HIB\r\n" +
                              "                                  FROM\r\n" +
                              "                                    (SELECT d.doi_tuong_2_id,\r\n" +
                              "                                      d.ngay_sinh,\r\n" +
                              "                                      v.vacxin_id,\r\n" +
                              "                                      v.ten_vacxin\r\n" +
                              "                                    FROM doi_tuong_2_covid d,\r\n" +
                              "                                      vacxin_2 v\r\n" +
                              "                                    WHERE v.vacxin_id IN :dsVacxinIds\r\n" +
                              "                                    AND v.COVID        = 1\r\n" +
                              "                                    AND 0              = v.is_active\r\n" +
                              "                                    AND d.XA_ID       in \r\n" +
                              "                                    (\r\n" +
                              "                                        select XA_ID from COSOTIEMCHUNG where COSO_ID= :cosoId \r\n" +
                              "                                    )\r\n" +
                              "                                    AND 0              = d.is_active\r\n" +
                              "                                  --  AND 1             <> d.ngung_theo_doi\r\n" +
                              "                                   ";
                // Same workplace filter as in tt1, now applied to the subjects inside tt2.
                if (dsDonViCongTac != null && dsDonViCongTac.Count > 0)
                {
                    sql += " AND UPPER(d.NOI_CONG_TAC) IN :NOI_CONG_TAC ";
                    // Registers NOI_CONG_TAC again with the same upper-cased values, so both
                    // clauses read one name carrying one set of values.
                    Parammeters.Add("NOI_CONG_TAC", dsDonViCongTac.ConvertAll(o => o.ToUpper()));
                }
                // Group filter for the history subquery, mirroring tt1.
                if (nhomDoiTuong != null && nhomDoiTuong.Count > 0)
                {
                    sql += " AND d.DT_T_COVID IN :DT_T_COVID ";
                    Parammeters.Add("DT_T_COVID", nhomDoiTuong);
                }
                // Birth-date bounds for the history subquery, mirroring tt1 with the same strings
                // and masks.
                if (!String.IsNullOrEmpty(ngaySinhTuNgay))
                {
                    sql += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                    Parammeters.Add("ngaySinhTuNgay", ngaySinhTuNgay);
                }
                if (!String.IsNullOrEmpty(ngaySinhToiNgay))
                {
                    // Same whole-day upper bound as in tt1.
                    sql += " AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                    Parammeters.Add("ngaySinhToiNgay", ngaySinhToiNgay);
                }
                // Closes tt2 and filters rdt. A pair stays only if all of these hold: some active
                // mui_tiem_2 dose of the vaccine has a thu_tu_mui_tiem of at least LAN_TIEM, and
                // the start date lies between birth plus TUOI and birth plus ngay_het_hieu_luc (-1
                // means no upper limit); no status-3 history row shares an antigen with the
                // vaccine; the person has no status-2 dose of another COVID vaccine; every active
                // antigen of the vaccine has a matching phac_do_khang_nguyen row (not phac_do_id
                // 1) for its next dose number, age window and, past the first dose, interval since
                // the latest earlier dose.
                sql += "\r\n                                      --     AND   TRUNC ( TO_DATE ( :ngayBatDau, 'dd/MM/yyyy'))- TRUNC (d.ngay_sinh) > 17 * 365\r\n" +
                              "                                    AND v.is_active = d.is_active\r\n" +
                              "                                    ) aa\r\n" +
                              "                                  JOIN lich_su_tiem_2 bb\r\n" +
                              "                                  ON aa.doi_tuong_2_id = bb.doi_tuong_id\r\n" +
                              "                                  AND aa.vacxin_id     = bb.vacxin_id\r\n" +
                              "                                  LEFT JOIN lich_su_dpt_vgb_hib cc\r\n" +
                              "                                  ON bb.lich_su_tiem_id      = cc.lich_su_tiem_id\r\n" +
                              "                                  WHERE 1                    = 1\r\n" +
                              "                                  AND bb.is_active           = 0\r\n" +
                              "                                  AND bb.trang_thai_mui_tiem = 2\r\n" +
                              "                                  AND bb.vacxin_id          IN :dsVacxinIds\r\n" +
                              "                                  GROUP BY aa.doi_tuong_2_id,\r\n" +
                              "                                    aa.VACXIN_ID,\r\n" +
                              "                                    aa.TEN_VACXIN\r\n" +
                              "                                  ) tt2 ON tt1.doi_tuong_id = tt2.doi_tuong_id\r\n" +
                              "                                AND tt1.vacxin_id           = tt2.vacxin_id\r\n" +
                              "                                ) aa\r\n" +
                              "                              WHERE 1 = 1\r\n" +
                              "                              AND EXISTS\r\n" +
                              "                                (SELECT m.mui_tiem_id\r\n" +
                              "                                FROM vacxin_2 v2\r\n" +
                              "                                JOIN mui_tiem_2 m\r\n" +
                              "                                ON v2.vacxin_id                                      = m.vacxin_id\r\n" +
                              "                                WHERE v2.vacxin_id                                   = aa.vacxin_id\r\n" +
                              "                                AND m.is_active                                      = 0\r\n" +
                              "                                AND v2.COVID                                         = 1\r\n" +
                              "                                AND ((TRUNC ( TO_DATE ( :ngayBatDau, 'dd/MM/yyyy')) >= (\r\n" +
                              "                                  CASE m.DON_VI_TUOI\r\n" +
                              "                                    WHEN 0\r\n" +
                              "                                    THEN m.TUOI + TRUNC ( aa.ngay_sinh)\r\n" +
                              "                                    WHEN 1\r\n" +
                              "                                    THEN TRUNC ( ADD_MONTHS ( aa.ngay_sinh, m.TUOI))\r\n" +
                              "                                    ELSE TRUNC ( ADD_MONTHS ( aa.ngay_sinh, m.TUOI * 12))\r\n" +
                              "                                  END)))\r\n" +
                              "                                AND ( ( TRUNC ( TO_DATE ( :ngayBatDau, 'dd/MM/yyyy')) <= (\r\n" +
                              "                                  CASE m.DON_VI_NGAY_HET_HIEU_LUC\r\n" +
                              "                                    WHEN 0\r\n" +
                              "                                    THEN m.ngay_het_hieu_luc + TRUNC ( aa.ngay_sinh)\r\n" +
                              "                                    WHEN 1\r\n" +
                              "                                    THEN TRUNC ( ADD_MONTHS ( aa.ngay_sinh, m.ngay_het_hieu_luc))\r\n" +
                              "                                    ELSE TRUNC ( ADD_MONTHS ( aa.ngay_sinh, m.ngay_het_hieu_luc * 12))\r\n" +
                              "                                  END))\r\n" +
                              "                                OR m.ngay_het_hieu_luc = -1)\r\n" +
                              "                                AND aa.LAN_TIEM       <= m.thu_tu_mui_tiem\r\n" +
                              "                                )\r\n" +
                              "                              AND NOT EXISTS\r\n" +
                              "                                ( --- loai bo cac vacxin co khang nguyen bi chong chi dinh\r\n" +
                              "                                SELECT 1\r\n" +
                              "                                FROM vacxin_khang_nguyen vk\r\n" +
                              "                                JOIN lich_su_tiem_2 l\r\n" +
                              "                                ON vk.vacxin_id = l.vacxin_id\r\n" +
                              "                                JOIN vacxin_khang_nguyen vk2\r\n" +
                              "                                ON vk.khang_nguyen_id     = vk2.khang_nguyen_id\r\n" +
                              "                                WHERE vk2.vacxin_id       = aa.vacxin_id\r\n" +
                              "                                AND l.trang_thai_mui_tiem = 3\r\n" +
                              "                                AND l.is_active           = 0\r\n" +
                              "                                AND l.doi_tuong_id        = aa.doi_tuong_2_id\r\n" +
                              "                                AND vk.is_active          = 0\r\n" +
                              "                                AND vk2.is_active         = 0\r\n" +
                              "                                )\r\n" +
                              "                              AND NOT EXISTS\r\n" +
                              "                                ( --- loai bo cac doi tuong da tiem vacxin co khang nguyen covid khac\r\n" +
                              "                                SELECT 1\r\n" +
                              "                                FROM vacxin_2 vk\r\n" +
                              "                                JOIN lich_su_tiem_2 l\r\n" +
                              "                                ON vk.vacxin_id           = l.vacxin_id\r\n" +
                              "                                WHERE vk.vacxin_id       != aa.vacxin_id\r\n" +
                              "                                AND l.trang_thai_mui_tiem = 2\r\n" +
                              "                                AND l.is_active           = 0\r\n" +
                              "                                AND l.doi_tuong_id        = aa.doi_tuong_2_id\r\n" +
                              "                                AND vk.is_active          = 0\r\n" +
                              "                                AND vk.COVID              = 1\r\n" +
                              "                                )\r\n" +
                              "                              AND (SELECT COUNT (vk4.khang_nguyen_id)\r\n" +
                              "                                FROM vacxin_khang_nguyen vk4 --- chon toan bo khang nguyen\r\n" +
                              "                                WHERE vk4.vacxin_id = aa.vacxin_id\r\n" +
                              "                                AND vk4.is_active   = 0 -- cua vacxin cho truoc\r\n" +
                              "                                AND EXISTS\r\n" +
                              "                                  ( -- va toan bo khang nguyen phai thoa man phac do\r\n" +
                              "                                  SELECT *\r\n" +
                              "                                  FROM phac_do_khang_nguyen pdkn1\r\n" +
                              "                                  WHERE pdkn1.phac_do_id   <> 1 -- khong tinh mui vgbss\r\n" +
                              "                                  AND pdkn1.khang_nguyen_id = vk4.khang_nguyen_id\r\n" +
                              "                                  AND pdkn1.is_active       = 0 --- phac do chua bi xoa\r\n" +
                              "                                  AND pdkn1.lan_tiem        =\r\n" +
                              "                                    (SELECT (COUNT (stt) + 1) --- khang nguyen tiem lan nay phai thoa man ve tuoi tiem va ngay hieu luc\r\n" +
                              "                                    FROM lich_su_tiem_khang_nguyen\r\n" +
                              "                                    WHERE doi_tuong_id  = aa.doi_tuong_2_id\r\n" +
                              "                                    AND khang_nguyen_id = vk4.khang_nguyen_id\r\n" +
                              "                                    AND vgbss_24h      IS NULL\r\n" +
                              "                                    ) --- truy van tu bang lich_su_khang_nguyen de biet xem lan tiem khang nguyen nay la lan thu may\r\n" +
                              "                                  AND ( (TRUNC ( TO_DATE ( :ngayBatDau, 'dd/MM/yyyy')) >= (\r\n" +
                              "                                    CASE pdkn1.DON_VI_TUOI\r\n" +
                              "                                      WHEN 0\r\n" +
                              "                                      THEN pdkn1.TUOI + TRUNC ( aa.ngay_sinh)\r\n" +
                              "                                      WHEN 1\r\n" +
                              "                                      THEN TRUNC ( ADD_MONTHS ( aa.ngay_sinh, pdkn1.TUOI))\r\n" +
                              "                                      ELSE TRUNC ( ADD_MONTHS ( aa.ngay_sinh, pdkn1.TUOI * 12))\r\n" +
                              "                                    END))\r\n" +
                              "                                  OR pdkn1.tuoi                                         = -1) --- thoa man ve tuoi\r\n" +
                              "                                  AND ( (TRUNC ( TO_DATE ( :ngayBatDau, 'dd/MM/yyyy')) <= (\r\n" +
                              "                                    CASE pdkn1.DON_VI_NGAY_HET_HIEU_LUC\r\n" +
                              "                                      WHEN 0\r\n" +
                              "                                      THEN pdkn1.ngay_het_hieu_luc + TRUNC ( aa.ngay_sinh)\r\n" +
                              "                                      WHEN 1\r\n" +
                              "                                      THEN TRUNC ( ADD_MONTHS ( aa.ngay_sinh, pdkn1.ngay_het_hieu_luc))\r\n" +
                              "                                      ELSE TRUNC ( ADD_MONTHS ( aa.ngay_sinh, pdkn1.ngay_het_hieu_luc * 12))\r\n" +
                              "                                    END))\r\n" +
                              "                                  OR pdkn1.ngay_het_hieu_luc = -1) --- thoa man ve hieu luc\r\n" +
                              "                                  AND ( ( EXISTS\r\n" +
                              "                                    (SELECT l2.lich_su_tiem_id\r\n" +
                              "                                    FROM lich_su_tiem_2 l2 --- khoang cach voi lan tiem khang nguyen gan nhat phai thoa man\r\n" +
                              "                                    WHERE l2.is_active     = 0\r\n" +
                              "                                    AND l2.lich_su_tiem_id =\r\n" +
                              "                                      (SELECT MAX(lich_su_tiem_id)\r\n" +
                              "                                      FROM lich_su_tiem_khang_nguyen\r\n" +
                              "                                      WHERE khang_nguyen_id = vk4.khang_nguyen_id\r\n" +
                              "                                      AND doi_tuong_id      = aa.doi_tuong_2_id\r\n" +
                              "                                      AND stt               = ( pdkn1.lan_tiem - 1)\r\n" +
                              "                                      )\r\n" +
                              "                                    AND (TRUNC ( TO_DATE ( :ngayBatDau, 'dd/MM/yyyy')) >= (\r\n" +
                              "                                      CASE pdkn1.DON_VI_KHOANG_CACH\r\n" +
                              "                                        WHEN 0\r\n" +
                              "                                        THEN pdkn1.khoang_cach + TRUNC ( l2.ngay_tiem)\r\n" +
                              "                                        WHEN 1\r\n" +
                              "                                        THEN TRUNC ( ADD_MONTHS ( l2.ngay_tiem, pdkn1.khoang_cach))\r\n" +
                              "                                        ELSE TRUNC ( ADD_MONTHS ( l2.ngay_tiem, pdkn1.khoang_cach * 12))\r\n" +
                              "                                      END))\r\n" +
                              "                                    )\r\n" +
                              "                                  AND (pdkn1.lan_tiem > 1))\r\n" +
                              "                                  OR pdkn1.lan_tiem   = 1)\r\n" +
                              "                                  ))                  =\r\n" +
                              "                                (SELECT COUNT (khang_nguyen_id)\r\n" +
                              "                                FROM vacxin_khang_nguyen\r\n" +
                              "                                WHERE vacxin_id = aa.vacxin_id\r\n" +
                              "                                AND is_active   = 0\r\n" +
                              "                                )\r\n" +
                              "                              )\r\n" +
                              "                            SELECT r1.DOI_TUONG_ID,\r\n" +
                              "                              r1.VACXIN_ID,\r\n" +
                              "                              r1.TEN_VACXIN,\r\n" +
                              "                              r1.LAN_TIEM\r\n" +
                              "                            FROM rdt r1\r\n" +
                              "                            JOIN vacxin_2 v\r\n" +
                              "                            ON r1.vacxin_id            = v.vacxin_id\r\n" +
                              "                            WHERE r1.DOI_TUONG_ID NOT IN\r\n" +
                              "                              (SELECT ds.doi_tuong_id\r\n" +
                              "                              FROM danh_sach_tre_tiem ds\r\n" +
                              "                              JOIN DOI_TUONG_2_COVID d1\r\n" +
                              "                              ON d1.doi_tuong_2_id=ds.doi_tuong_id\r\n" +
                              "                              JOIN ke_hoach_tiem_chi_tiet kct\r\n" +
                              "                              ON ds.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id\r\n" +
                              "                              JOIN ke_hoach_tiem k\r\n" +
                              "                              ON k.ke_hoach_tiem_id  = kct.ke_hoach_tiem_id\r\n" +
                              "                              WHERE ( (k.ngay_bat_dau    >= to_date( :ngayBatDau, 'dd/mm/yyyy')\r\n" +
                              "                              AND k.ngay_bat_dau  <= to_date( :ngayBatDau, 'dd/mm/yyyy') + :soNgay - 1)\r\n" +
                              "                              OR (k.ngay_bat_dau  + k.so_ngay_tiem - 1 >= to_date( :ngayBatDau, 'dd/mm/yyyy')\r\n" +
                              "                              AND k.ngay_bat_dau  + k.so_ngay_tiem - 1 <= to_date( :ngayBatDau, 'dd/mm/yyyy') + :soNgay - 1)\r\n" +
                              "                              OR (k.ngay_bat_dau  <= to_date( :ngayBatDau, 'dd/mm/yyyy')\r\n" +
                              "                              AND k.ngay_bat_dau  + k.so_ngay_tiem - 1  >= to_date( :ngayBatDau, 'dd/mm/yyyy') )\r\n" +
                              "                              OR (k.ngay_bat_dau  <= to_date( :ngayBatDau, 'dd/mm/yyyy') + :soNgay - 1\r\n" +
                              "                              AND k.ngay_bat_dau  >= to_date( :ngayBatDau, 'dd/mm/yyyy') + :soNgay - 1) )\r\n" +
                              "                              AND k.is_active   = 0\r\n" +
                              "                              AND kct.is_active = 0\r\n" +
                              "                              AND ds.is_active  = 0\r\n" +
                              "                              )\r\n" +
                              "                            GROUP BY r1.DOI_TUONG_ID,\r\n" +
                              "                              r1.VACXIN_ID,\r\n" +
                              "                              r1.TEN_VACXIN,\r\n" +
                              "                              r1.LAN_TIEM,\r\n" +
                              "                              v.dpt_vgb_hib\r\n\r\n                ";

                // The antigen dose number is the count of the person's lich_su_tiem_khang_nguyen
                // rows for that antigen with vgbss_24h null, plus 1. A vaccine with no active
                // antigen rows passes the antigen test, because both counts are 0. The final GROUP
                // BY returns each DOI_TUONG_ID, VACXIN_ID, TEN_VACXIN and LAN_TIEM combination
                // once. Dapper maps these columns by name onto DoiTuongVacxinBO.
                IEnumerable<DoiTuongVacxinBO> results = Conn.Query<DoiTuongVacxinBO>(sql, Parammeters);

                // Dapper's Query buffers rows by default, so the rows are already read when the
                // connection closes; disposal at the end of the using block would close it as
                // well.
                Conn.Close();
                // When no rows match, the result is an empty list, not null.
                return results.ToList<DoiTuongVacxinBO>();
            }
        }
    }
}
