/*
 * Builds and runs one large Oracle query that lists, for one facility, each tracked child under
 * about six years old together with each requested vaccine that child is due for and the dose
 * number due, as of a planned start date. The SQL text is put together by string concatenation. It
 * has a base union branch, optional extra branches for vaccine ids 52 and 376, and a final wrapper
 * that filters and rewrites the union. The child filters, the area fragment and the single
 * DynamicParameters bag are shared by every branch, so a placeholder added once serves every place
 * that names it. Dapper runs the statement on a connection the method opens itself and maps each
 * row to DoiTuongVacxinBO.
 */
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Returns one DoiTuongVacxinBO per child, vaccine and due dose number for facility cosoId,
        /// judged on the day of ngayBatDauTiem. dsVacxinIds must not be null, because Any is called
        /// on it. Ids 52 and 376 are filtered out of the base branch and only come back through
        /// their own union branches. 716 is excluded from the base branch and from the 376 branch,
        /// so it is never returned. thonApIds may be null or empty for no area filter, and may hold
        /// -1 to match children with no registered area. The two birth-date strings are optional
        /// bounds written day/month/year.
        /// </summary>
        public List<DoiTuongVacxinBO> LayDanhSachTreCanTiem(int cosoId,
            DateTime ngayBatDauTiem,
            List<int> dsVacxinIds,
            int[] thonApIds, string ngaySinhTuNgay, string ngaySinhToiNgay)
        {
            // The connection comes from the base class and is disposed by the using block even
            // when building or running the query throws, so the Close call near the end is not the
            // only way it is released.
            using (var conn = this.GetDbConnection())
            {
                // Opened before any SQL is built. Nothing runs on it until the Query call at the
                // end, so it sits idle while the string is assembled.
                conn.Open();
                // One parameter bag serves the whole statement. Every branch refers to the same
                // placeholder names (:cosoId, :ngayBatDau, :dsVacxinIds, :thonApIds and the two
                // birth bounds), so each name only has to be present once, however many branches
                // use it. Adding a name that is already present, as the later branches do, stores
                // the new entry under that name in place of the old one, and here the new value
                // always equals the old.
                var paramNew = new DynamicParameters();

                // Base union branch. The innermost subquery, tt1, cross joins every active,
                // tracked child of the facility with every requested vaccine, and each pair starts
                // at dose count 0. tt2 counts the completed doses per pair, and the middle SELECT
                // turns the two into the next dose number. When tt2 has a DPT-VGB-Hib order
                // (stt_dpt_vgb_hib) that is not null, the result is that order plus 1 if it is
                // above 0, otherwise 1. Without an order, the result is the count plus 1. A pair
                // with no tt2 row has null columns, every comparison fails, and the result is 0 +
                // 1 = 1. Two recorded doses with no order give 3; order 3 gives 4.
                string sql = " SELECT aa.doi_tuong_2_id AS DOI_TUONG_ID,\r\n" +
                            "       aa.VACXIN_ID,\r\n" +
                            "       aa.TEN_VACXIN,\r\n" +
                            "       aa.lan_tiem\r\n" +
                            "  FROM (SELECT tt1.doi_tuong_Id AS doi_tuong_2_id,\r\n" +
                            "               tt1.ngay_sinh,\r\n" +
                            "               tt1.vacxin_id,\r\n" +
                            "               tt1.ten_vacxin,\r\n" +
                            "               (CASE\r\n" +
                            "                   WHEN tt2.stt_dpt_vgb_hib is not null\r\n" +
                            "                   THEN\r\n" +
                            "                       (CASE\r\n" +
                            "                           WHEN tt2.stt_dpt_vgb_hib > tt1.lan_tiem\r\n" +
                            "                           THEN\r\n" +
                            "                               tt2.stt_dpt_vgb_hib + 1\r\n" +
                            "                           ELSE\r\n" +
                            "                               tt1.lan_tiem + 1\r\n" +
                            "                           END)\r\n" +
                            "                   ELSE\r\n" +
                            "                       (CASE\r\n" +
                            "                           WHEN tt2.lan_tiem > tt1.lan_tiem\r\n" +
                            "                           THEN\r\n" +
                            "                               tt2.lan_tiem + 1\r\n" +
                            "                           ELSE\r\n" +
                            "                               tt1.lan_tiem + 1\r\n" +
                            "                           END)\r\n" +
                            "               END)\r\n" +
                            "                  AS lan_tiem\r\n" +
                            "          FROM (SELECT d.doi_tuong_2_id AS DOI_TUONG_ID,\r\n" +
                            "                       d.ngay_sinh,\r\n" +
                            "                       v.vacxin_id,\r\n" +
                            "                       v.ten_vacxin,\r\n" +
                            "                       0 AS LAN_TIEM\r\n" +
                            "                  FROM doi_tuong_2 d, vacxin_2 v\r\n" +
                            "                 WHERE     v.vacxin_id IN\r\n" +
                            "                             :dsVacxinIds\r\n" +
                            "                       AND v.vacxin_id != 52\r\n" +
                            "                       AND v.vacxin_id != 716\r\n" +
                            "                       AND v.vacxin_id != 376\r\n" +
                            "                       AND 0 = v.is_active\r\n" +
                            "                       AND :cosoId = d.co_so_id ";
                // Optional lower birth bound for tt1. Oracle parses the string with the
                // day/month/year mask, so a value in another layout is rejected by the database
                // when the query runs, not here. Null or empty adds neither the condition nor the
                // parameter.
                if (!string.IsNullOrEmpty(ngaySinhTuNgay))
                {
                    sql += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                    // Added only when the condition text uses it. The tt2 and IPV fragments
                    // further down test the same strings again and reuse this entry without adding
                    // it.
                    paramNew.Add("ngaySinhTuNgay", ngaySinhTuNgay);
                }
                // Optional upper birth bound, handled the same way as the lower one: null or empty
                // means no condition and no parameter.
                if (!string.IsNullOrEmpty(ngaySinhToiNgay))
                {
                    // The bound takes in the whole given day. The test is strictly less than the
                    // parsed date plus one day, so a child born late on that day still matches,
                    // while one born at midnight of the following day does not.
                    sql += " AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                    // Bound as the raw string. The conversion to a date happens only inside the
                    // SQL.
                    paramNew.Add("ngaySinhToiNgay", ngaySinhToiNgay);
                }

                // Holds the area condition text, so the same fragment can be appended to both tt1
                // and tt2. It stays empty, adding no condition, when thonApIds is null or empty.
                string findThonAp = "";
                // The null check comes first, so a null array never reaches Length or Contains.
                if (thonApIds != null && thonApIds.Length > 0)
                {
                    // -1 is read as a marker meaning children with no registered area, not as an
                    // id. {-1, 5, 7} becomes null area OR area in (5, 7). {-1} alone becomes null
                    // area only, with no list parameter bound. {5, 7} without the marker becomes
                    // the plain IN test.
                    if (thonApIds.Contains(-1))
                    {
                    // Strips the marker, so only real ids are bound to :thonApIds and -1 never
                    // reaches the IN list.
                    var thonApIdNotNull = thonApIds.Where(t => t != -1).ToArray();
                    
                        // An IN over an empty list cannot be sent, so the marker-only case below
                        // switches to a pure null test instead.
                        if(thonApIdNotNull.Length > 0)
                        {
                            // The OR is wrapped in its own parentheses so it stays inside the AND
                            // chain of tt1's WHERE clause. Without them, the null-area alternative
                            // would bypass the facility and activity conditions.
                            findThonAp = " And ((d.thon_ap_dang_ky_id is null) OR (d.thon_ap_dang_ky_id IN :thonApIds)) ";
                            // Binds the filtered array, not the caller's array, so the IN list
                            // holds real ids only.
                            paramNew.Add("thonApIds", thonApIdNotNull);
                        }
                        else
                        {
                            // This text has no :thonApIds placeholder, so no parameter is added
                            // for it.
                            findThonAp = "AND d.thon_ap_dang_ky_id is null ";
                        }

                    }
                    else
                    {
                        // Without the marker, children whose area is null never match, because an
                        // IN test on a null value is not true.
                        findThonAp = " AND d.thon_ap_dang_ky_id IN :thonApIds ";
                        // The caller's array is bound as given, since it contains no marker.
                        paramNew.Add("thonApIds", thonApIds);
                    }
                }
                // First use of the area fragment, inside tt1. The same string is appended again
                // inside tt2, so both sides of the LEFT JOIN cover the same children.
                sql += findThonAp;
                // Closes tt1. The child must be active, must have ngung_theo_doi other than 1 (a
                // null value also fails that test), and must be younger than 6 * 365 = 2190 days
                // on the start date, counted on truncated dates. A child born exactly 2190 days
                // before the start date is excluded; one born 2189 days before is kept. The text
                // then opens tt2. Its use_hash hint only steers how Oracle joins and does not
                // change the rows. tt2 repeats tt1's vaccine and facility filters, so it only
                // counts pairs that tt1 can produce.
                sql += "                     AND 0 = d.is_active\r\n" +
                            "                       AND 1 <> d.ngung_theo_doi\r\n" +
                            "                       AND   TRUNC (\r\n" +
                            "                                TO_DATE ( :ngayBatDau,\r\n" +
                            "                                         'dd/MM/yyyy'))\r\n" +
                            "                           - TRUNC (d.ngay_sinh) < 6 * 365) tt1\r\n" +
                            "               LEFT JOIN\r\n" +
                            "               (  SELECT /*+ use_hash(aa,bb) */ aa.doi_tuong_2_id AS DOI_TUONG_ID,\r\n" +
                            "                         aa.VACXIN_ID,\r\n" +
                            "                         aa.TEN_VACXIN,\r\n" +
                            "                          COUNT (1) LAN_TIEM, max(cc.thu_tu_mui_tiem) as STT_DPT_VGB_HIB\r\n" +
                            "                    FROM (SELECT d.doi_tuong_2_id,\r\n" +
                            "                                 d.ngay_sinh,\r\n" +
                            "                                 v.vacxin_id,\r\n" +
                            "                                 v.ten_vacxin\r\n" +
                            "                            FROM doi_tuong_2 d, vacxin_2 v\r\n" +
                            "                           WHERE     v.vacxin_id IN :dsVacxinIds\r\n" +
                            "                                 AND v.vacxin_id != 52 \r\n" +
                            "                                   AND v.vacxin_id != 716\r\n" +
                            "                                 AND v.vacxin_id != 376\r\n" +
                            "                                 AND 0 = v.is_active\r\n" +
                            "                                 AND :cosoId = d.co_so_id ";
                // The start date is sent as text and parsed again by TO_DATE with the matching
                // day/month/year pattern, so all comparisons work on whole days and the time of
                // day is dropped.
                paramNew.Add("ngayBatDau", ngayBatDauTiem.ToString("dd/MM/yyyy"));
                // Bound once and used by every IN :dsVacxinIds placeholder of the base branch, in
                // tt1, in tt2 and in tt2's history filter.
                paramNew.Add("dsVacxinIds", dsVacxinIds);
                // Restricts both tt1 and tt2, in every branch, to children of one facility.
                paramNew.Add("cosoId", cosoId);
                // tt2 has to apply the same birth bounds as tt1. The parameters were already added
                // above, so only the text is appended here.
                if (!string.IsNullOrEmpty(ngaySinhTuNgay))
                {
                    // Same lower bound as in tt1, reusing :ngaySinhTuNgay.
                    sql += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                }
                // Same upper bound as in tt1, with the plus-one-day rule.
                if (!string.IsNullOrEmpty(ngaySinhToiNgay))
                {
                    // Reuses :ngaySinhToiNgay, which is already in the bag.
                    sql += " AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                }

                // Same area fragment as in tt1, bound to the same :thonApIds entry.
                sql += findThonAp;

                // Closes tt2. Each pair is joined to its history rows that are active with status
                // 2, and the count treats those as completed doses. The left join to
                // lich_su_dpt_vgb_hib adds any recorded order number, and its maximum becomes
                // STT_DPT_VGB_HIB. The history join is inner, so pairs without such rows drop out
                // of tt2 and get nulls through the outer LEFT JOIN on child and vaccine. Three
                // status-2 rows, one of them linked to order 2, give LAN_TIEM 3 and
                // STT_DPT_VGB_HIB 2. Since 2 > 0, the next dose computed above is 3.
                sql += " AND 0 = d.is_active\r\n" +
                            "                                                 AND 1 <> d.ngung_theo_doi\r\n" +
                            "                                                 AND   TRUNC (\r\n" +
                            "                                                          TO_DATE ( :ngayBatDau,\r\n" +
                            "                                                                   'dd/MM/yyyy'))\r\n" +
                            "                                                     - TRUNC (d.ngay_sinh) < 6 * 365\r\n" +
                            "                                                 AND v.is_active = d.is_active) aa\r\n" +
                            "                                         JOIN lich_su_tiem_2 bb on aa.doi_tuong_2_id = bb.doi_tuong_id AND aa.vacxin_id = bb.vacxin_id\r\n" +
                            "                                         LEFT JOIN lich_su_dpt_vgb_hib cc on bb.lich_su_tiem_id = cc.lich_su_tiem_id\r\n" +
                            "                                   WHERE     1 = 1\r\n" +
                            "                                         AND bb.is_active = 0\r\n" +
                            "                                         AND bb.trang_thai_mui_tiem = 2\r\n" +
                            "                                         AND bb.vacxin_id IN :dsVacxinIds\r\n" +
                            "                                         AND bb.vacxin_id != 52\r\n" +
                            "                                         AND bb.vacxin_id != 376\r\n" +
                            "                                GROUP BY aa.doi_tuong_2_id,\r\n" +
                            "                                         aa.VACXIN_ID,\r\n" +
                            "                                         aa.TEN_VACXIN) tt2\r\n" +
                            "                  ON     tt1.doi_tuong_id = tt2.doi_tuong_id\r\n" +
                            "                     AND tt1.vacxin_id = tt2.vacxin_id) aa\r\n" +
                            " WHERE     1 = 1\r\n";
                // Keeps a pair only when the vaccine has an active schedule row in mui_tiem_2 that
                // fits on the start date. Offsets are added to the birth date by unit code: 0 adds
                // days by plain date arithmetic, 1 adds months with ADD_MONTHS, and any other code
                // adds years as months times 12. The start date must be on or after birth plus
                // TUOI, and on or before birth plus ngay_het_hieu_luc unless that is -1. The due
                // dose must not exceed the row's thu_tu_mui_tiem. TUOI has no -1 escape here. TUOI
                // 2 with unit 1 means eligible from two months after birth.
                sql +=    " AND EXISTS\r\n" +
                            "              (SELECT m.mui_tiem_id\r\n" +
                            "                 FROM vacxin_2 v2\r\n" +
                            "                      JOIN mui_tiem_2 m\r\n" +
                            "                         ON v2.vacxin_id = m.vacxin_id\r\n" +
                            "                WHERE     v2.vacxin_id = aa.vacxin_id\r\n" +
                            "                      AND m.is_active = 0\r\n" +
                            "                      AND ((TRUNC (\r\n" +
                            "                                   TO_DATE (\r\n" +
                            "                                       :ngayBatDau,\r\n" +
                            "                                       'dd/MM/yyyy')) >=\r\n" +
                            "                                   (CASE m.DON_VI_TUOI\r\n" +
                            "                                       WHEN 0\r\n" +
                            "                                       THEN\r\n" +
                            "                                           m.TUOI\r\n" +
                            "                                           + TRUNC (\r\n" +
                            "                                               aa.ngay_sinh)\r\n" +
                            "                                       WHEN 1\r\n" +
                            "                                       THEN\r\n" +
                            "                                           TRUNC (\r\n" +
                            "                                               ADD_MONTHS (\r\n" +
                            "                                               aa.ngay_sinh,\r\n" +
                            "                                               m.TUOI))\r\n" +
                            "                                       ELSE\r\n" +
                            "                                           TRUNC (\r\n" +
                            "                                               ADD_MONTHS (\r\n" +
                            "                                               aa.ngay_sinh,\r\n" +
                            "                                                   m.TUOI\r\n" +
                            "                                               * 12))\r\n" +
                            "                                   END)))\r\n" +
                            "                      AND (   (  TRUNC (\r\n" +
                            "                                    TO_DATE ( :ngayBatDau,\r\n" +
                            "                                             'dd/MM/yyyy'))\r\n" +
                            "                                 <= (CASE m.DON_VI_NGAY_HET_HIEU_LUC\r\n" +
                            "                                                  WHEN 0\r\n" +
                            "                                                  THEN\r\n" +
                            "                                                       m.ngay_het_hieu_luc\r\n" +
                            "                                                     + TRUNC (\r\n" +
                            "                                                          aa.ngay_sinh)\r\n" +
                            "                                                  WHEN 1\r\n" +
                            "                                                  THEN\r\n" +
                            "                                                     TRUNC (\r\n" +
                            "                                                        ADD_MONTHS (\r\n" +
                            "                                                           aa.ngay_sinh,\r\n" +
                            "                                                           m.ngay_het_hieu_luc))\r\n" +
                            "                                                  ELSE\r\n" +
                            "                                                     TRUNC (\r\n" +
                            "                                                        ADD_MONTHS (\r\n" +
                            "                                                           aa.ngay_sinh,\r\n" +
                            "                                                             m.ngay_het_hieu_luc\r\n" +
                            "                                                           * 12))\r\n" +
                            "                                               END))\r\n" +
                            "                           OR m.ngay_het_hieu_luc = -1)\r\n" +
                            "                      AND aa.LAN_TIEM <=\r\n" +
                            "                             m.thu_tu_mui_tiem)\r\n";

                // Drops the pair when the child has an active status-3 history row for any vaccine
                // that shares an active antigen with this one. The shared antigen is found by
                // joining vacxin_khang_nguyen to itself on the antigen id. Because of that
                // self-join, a status-3 record on one vaccine id blocks every other vaccine id
                // that carries the same antigen, not only the vaccine that was recorded.
                sql +=    " AND NOT EXISTS\r\n" +
                            "              ( --- loai bo cac vacxin co khang nguyen bi chong chi dinh\r\n" +
                            "               SELECT 1\r\n" +
                            "                 FROM vacxin_khang_nguyen vk\r\n" +
                            "                      JOIN lich_su_tiem_2 l\r\n" +
                            "                         ON vk.vacxin_id = l.vacxin_id\r\n" +
                            "                      JOIN vacxin_khang_nguyen vk2\r\n" +
                            "                         ON vk.khang_nguyen_id = vk2.khang_nguyen_id\r\n" +
                            "                WHERE     vk2.vacxin_id = aa.vacxin_id\r\n" +
                            "                      AND l.trang_thai_mui_tiem = 3\r\n" +
                            "                      AND l.is_active = 0\r\n" +
                            "                      AND l.doi_tuong_id = aa.doi_tuong_2_id\r\n" +
                            "                      AND vk.is_active = 0\r\n" +
                            "                      AND vk2.is_active = 0)\r\n";

                // Two conditions joined by AND. The NOT EXISTS drops the pair when any active
                // antigen of the vaccine has at least as many antigen-history rows for the child
                // (with vgbss_24h null) as it has regimen rows with phac_do_id other than 1. So 3
                // regimen rows against 3 history rows drops it. The COUNT equality then requires
                // every active antigen of the vaccine to have a next-dose regimen row that meets
                // its rules. If even one fails, the counts differ and the pair is dropped. A
                // vaccine with no active antigen passes both, since no group forms and 0 equals 0.
                sql += " AND NOT EXISTS\r\n" +
                            "              (  SELECT vk3.khang_nguyen_id, COUNT (pdkn.phac_do_id)\r\n" +
                            "                   FROM vacxin_khang_nguyen vk3\r\n" +
                            "                        JOIN phac_do_khang_nguyen pdkn\r\n" +
                            "                           ON pdkn.khang_nguyen_id =\r\n" +
                            "                                 vk3.khang_nguyen_id\r\n" +
                            "                  WHERE     vk3.is_active = 0\r\n" +
                            "                        AND vk3.vacxin_id = aa.vacxin_id\r\n" +
                            "                       AND pdkn.phac_do_id <> 1 --- khong tinh mui VGBSSS\r\n" +
                            "               GROUP BY vk3.khang_nguyen_id\r\n" +
                            "                 HAVING COUNT (*) <=\r\n" +
                            "                           (SELECT COUNT (lstkn.stt)\r\n" +
                            "                              FROM lich_su_tiem_khang_nguyen lstkn\r\n" +
                            "                             WHERE     lstkn.doi_tuong_id =\r\n" +
                            "                                          aa.doi_tuong_2_id\r\n" +
                            "                                   AND lstkn.khang_nguyen_id =\r\n" +
                            "                                          vk3.khang_nguyen_id\r\n" +
                            "                                   AND lstkn.vgbss_24h IS NULL))\r\n" +
                            "              AND (SELECT COUNT (vk4.khang_nguyen_id)\r\n" +
                            "                     FROM vacxin_khang_nguyen vk4 --- chon toan bo khang nguyen\r\n" +
                            "                    WHERE     vk4.vacxin_id = aa.vacxin_id\r\n" +
                            "                          AND vk4.is_active = 0      -- cua vacxin cho truoc\r\n" +
                            "                          AND EXISTS\r\n" +
                            "                                 ( -- va toan bo khang nguyen phai thoa man phac do\r\n" +
                            "                                  SELECT *\r\n" +
                            "                                    FROM phac_do_khang_nguyen pdkn1\r\n" +
                            "                                   WHERE     pdkn1.phac_do_id <> 1 -- khong tinh mui vgbss\r\n" +
                            "                                         AND pdkn1.khang_nguyen_id =\r\n" +
                            "                                                vk4.khang_nguyen_id\r\n" +
                            "                                         AND pdkn1.is_active = 0 --- phac do chua bi xoa\r\n" +
                            "                                         AND pdkn1.lan_tiem =\r\n" +
                            "                                                (SELECT (COUNT (stt) + 1) --- khang nguyen tiem lan nay phai thoa man ve tuoi tiem va ngay hieu luc\r\n" +
                            "                                                   FROM lich_su_tiem_khang_nguyen\r\n" +
                            "                                                  WHERE     doi_tuong_id =\r\n" +
                            "                                                               aa.doi_tuong_2_id\r\n" +
                            "                                                        AND khang_nguyen_id =\r\n" +
                            "                                                               vk4.khang_nguyen_id\r\n" +
                            "                                                        AND vgbss_24h\r\n" +
                            "                                                               IS NULL) --- truy van tu bang lich_su_khang_nguyen de biet xem lan tiem khang nguyen nay la lan thu may\r\n" +
                            "                                         AND (   (TRUNC (\r\n" +
                            "                                                     TO_DATE (\r\n" +
                            "                                                        :ngayBatDau,\r\n" +
                            "                                                        'dd/MM/yyyy')) >=\r\n" +
                            "                                                     (CASE pdkn1.DON_VI_TUOI\r\n" +
                            "                                                         WHEN 0\r\n" +
                            "                                                         THEN\r\n" +
                            "                                                              pdkn1.TUOI\r\n" +
                            "                                                            + TRUNC (\r\n" +
                            "                                                                 aa.ngay_sinh)\r\n" +
                            "                                                         WHEN 1\r\n" +
                            "                                                         THEN\r\n" +
                            "                                                            TRUNC (\r\n" +
                            "                                                               ADD_MONTHS (\r\n" +
                            "                                                                  aa.ngay_sinh,\r\n" +
                            "                                                                  pdkn1.TUOI))\r\n" +
                            "                                                         ELSE\r\n" +
                            "                                                            TRUNC (\r\n" +
                            "                                                               ADD_MONTHS (\r\n" +
                            "                                                                  aa.ngay_sinh,\r\n" +
                            "                                                                    pdkn1.TUOI\r\n" +
                            "                                                                  * 12))\r\n" +
                            "                                                      END))\r\n" +
                            "                                              OR pdkn1.tuoi = -1) --- thoa man ve tuoi\r\n" +
                            "                                         AND (   (TRUNC (\r\n" +
                            "                                                     TO_DATE (\r\n" +
                            "                                                        :ngayBatDau,\r\n" +
                            "                                                        'dd/MM/yyyy')) <=\r\n" +
                            "                                                     (CASE pdkn1.DON_VI_NGAY_HET_HIEU_LUC\r\n" +
                            "                                                         WHEN 0\r\n" +
                            "                                                         THEN\r\n" +
                            "                                                              pdkn1.ngay_het_hieu_luc\r\n" +
                            "                                                            + TRUNC (\r\n" +
                            "                                                                 aa.ngay_sinh)\r\n" +
                            "                                                         WHEN 1\r\n" +
                            "                                                         THEN\r\n" +
                            "                                                            TRUNC (\r\n" +
                            "                                                               ADD_MONTHS (\r\n" +
                            "                                                                  aa.ngay_sinh,\r\n" +
                            "                                                                  pdkn1.ngay_het_hieu_luc))\r\n" +
                            "                                                         ELSE\r\n" +
                            "                                                            TRUNC (\r\n" +
                            "                                                               ADD_MONTHS (\r\n" +
                            "                                                                  aa.ngay_sinh,\r\n" +
                            "                                                                    pdkn1.ngay_het_hieu_luc\r\n" +
                            "                                                                  * 12))\r\n" +
                            "                                                      END))\r\n" +
                            "                                              OR pdkn1.ngay_het_hieu_luc =\r\n" +
                            "                                                    -1) --- thoa man ve hieu luc\r\n" +
                            "                                         AND (   (    EXISTS\r\n" +
                            "                                                         (SELECT l2.lich_su_tiem_id\r\n" +
                            "                                                            FROM lich_su_tiem_2\r\n" +
                            "                                                                 l2 --- khoang cach voi lan tiem khang nguyen gan nhat phai thoa man\r\n" +
                            "                                                           WHERE     l2.is_active =\r\n" +
                            "                                                                        0\r\n" +
                            "                                                                 AND l2.lich_su_tiem_id =\r\n" +
                            "                                                                        (SELECT max(lich_su_tiem_id)\r\n" +
                            "                                                                           FROM lich_su_tiem_khang_nguyen\r\n" +
                            "                                                                          WHERE     khang_nguyen_id =\r\n" +
                            "                                                                                       vk4.khang_nguyen_id\r\n" +
                            "                                                                                AND doi_tuong_id =\r\n" +
                            "                                                                                       aa.doi_tuong_2_id\r\n" +
                            "                                                                                AND stt =\r\n" +
                            "                                                                                       (  pdkn1.lan_tiem\r\n" +
                            "                                                                                        - 1))\r\n" +
                            "                                                                 AND (TRUNC (\r\n" +
                            "                                                                         TO_DATE (\r\n" +
                            "                                                                            :ngayBatDau,\r\n" +
                            "                                                                            'dd/MM/yyyy')) >=\r\n" +
                            "                                                                         (CASE pdkn1.DON_VI_KHOANG_CACH\r\n" +
                            "                                                                             WHEN 0\r\n" +
                            "                                                                             THEN\r\n" +
                            "                                                                                  pdkn1.khoang_cach\r\n" +
                            "                                                                                + TRUNC (\r\n" +
                            "                                                                                     l2.ngay_tiem)\r\n" +
                            "                                                                             WHEN 1\r\n" +
                            "                                                                             THEN\r\n" +
                            "                                                                                TRUNC (\r\n" +
                            "                                                                                   ADD_MONTHS (\r\n" +
                            "                                                                                      l2.ngay_tiem,\r\n" +
                            "                                                                                      pdkn1.khoang_cach))\r\n" +
                            "                                                                             ELSE\r\n" +
                            "                                                                                TRUNC (\r\n" +
                            "                                                                                   ADD_MONTHS (\r\n" +
                            "                                                                                      l2.ngay_tiem,\r\n" +
                            "                                                                                        pdkn1.khoang_cach\r\n" +
                            "                                                                                      * 12))\r\n" +
                            "                                                                          END)))\r\n" +
                            "                                                  AND (pdkn1.lan_tiem > 1))\r\n" +
                            "                                              OR pdkn1.lan_tiem = 1))) =\r\n" +
                            "                     (SELECT COUNT (khang_nguyen_id)\r\n" +
                            "                        FROM vacxin_khang_nguyen\r\n" +
                            "                       WHERE vacxin_id = aa.vacxin_id AND is_active = 0)";


                // Vaccine 52, the id the wrapper's own SQL comments label IPV, gets a branch of
                // its own. It is appended only when 52 was requested, because the base branch
                // filters that id out. Any throws here if dsVacxinIds is null.
                if (dsVacxinIds.Any(x => x == 52))
                {
                    // UNION ALL skips the duplicate-removing sort a plain UNION would need. The
                    // branches cover different vaccine ids, so their rows cannot coincide anyway.
                    sql += " UNION ALL ";

                    // Same shape as the base branch, but fixed to vaccine 52 and limited to
                    // children born on or after a hard-coded date, in addition to the caller's
                    // bounds. This branch has no lich_su_dpt_vgb_hib join, so its lan_tiem uses
                    // only the completed-dose count: no history gives 1, and two completed doses
                    // give 3.
                    sql += " SELECT aa.doi_tuong_2_id AS DOI_TUONG_ID,\r\n" +
                            "       aa.VACXIN_ID,\r\n" +
                            "       aa.TEN_VACXIN,\r\n" +
                            "       aa.lan_tiem\r\n" +
                            "  FROM (SELECT tt1.doi_tuong_Id AS doi_tuong_2_id,\r\n" +
                            "               tt1.ngay_sinh,\r\n" +
                            "               tt1.vacxin_id,\r\n" +
                            "               tt1.ten_vacxin,\r\n" +
                            "               (CASE\r\n" +
                            "                   WHEN tt2.lan_tiem > tt1.lan_tiem\r\n" +
                            "                   THEN\r\n" +
                            "                      tt2.lan_tiem + 1\r\n" +
                            "                   ELSE\r\n" +
                            "                      tt1.lan_tiem + 1\r\n" +
                            "                END)\r\n" +
                            "                  AS lan_tiem\r\n" +
                            "          FROM (SELECT d.doi_tuong_2_id AS DOI_TUONG_ID,\r\n" +
                            "                       d.ngay_sinh,\r\n" +
                            "                       v.vacxin_id,\r\n" +
                            "                       v.ten_vacxin,\r\n" +
                            "                       0 AS LAN_TIEM\r\n" +
                            "                  FROM doi_tuong_2 d, vacxin_2 v\r\n" +
                            "                 WHERE    v.vacxin_id = 52\r\n" +
                            "                       AND d.NGAY_SINH   >= TO_DATE('01/03/2018','dd/MM/yyyy')\r\n" +
                            "                       AND 0 = v.is_active\r\n" +
                            "                       AND :cosoId = d.co_so_id ";
                    // Text only. The base branch always runs before this one and has already added
                    // the birth-bound parameters when the strings were non-empty.
                    if (!string.IsNullOrEmpty(ngaySinhTuNgay))
                    {
                        sql += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                    }
                    // Upper bound with the same plus-one-day rule, so the whole final day is
                    // included.
                    if (!string.IsNullOrEmpty(ngaySinhToiNgay))
                    {
                        sql += " AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                    }

                    // Rebuilds the area fragment from the same thonApIds, giving the same text as
                    // before. :thonApIds is stored again with equal contents.
                    if (thonApIds != null && thonApIds.Length > 0)
                    {
                        // The same -1 marker rule as in the base branch: null area, real ids, or
                        // both.
                        if (thonApIds.Contains(-1))
                        {
                        // Marker removed again, so the bound list matches the one bound by the
                        // base branch.
                        var thonApIdNotNull = thonApIds.Where(t => t != -1).ToArray();
                        
                            if(thonApIdNotNull.Length > 0)
                            {
                                // Parenthesised for the same reason as in the base branch, so the
                                // OR stays within this tt1's AND chain.
                                findThonAp = " And ((d.thon_ap_dang_ky_id is null) OR (d.thon_ap_dang_ky_id IN :thonApIds)) ";
                                paramNew.Add("thonApIds", thonApIdNotNull);
                            }
                            else
                            {
                                // Marker-only case: a pure null test with no list parameter.
                                findThonAp = "AND d.thon_ap_dang_ky_id is null ";
                            }

                        }
                        else
                        {
                            // No marker: a plain IN test, under which null areas never match.
                            findThonAp = " AND d.thon_ap_dang_ky_id IN :thonApIds ";
                            paramNew.Add("thonApIds", thonApIds);
                        }
                    }
                    // Area filter for this branch's tt1.
                    sql += findThonAp;
                    // Closes tt1 with the same child rules used everywhere else: active, still
                    // followed, and under 2190 days old on the start date. It then opens tt2,
                    // which joins history by listing tables with commas and putting the join
                    // conditions in its WHERE clause. That is the same inner join as an explicit
                    // JOIN.
                    sql += "                     AND 0 = d.is_active\r\n" +
                            "                       AND 1 <> d.ngung_theo_doi\r\n" +
                            "                       AND   TRUNC (\r\n" +
                            "                                TO_DATE ( :ngayBatDau,\r\n" +
                            "                                         'dd/MM/yyyy'))\r\n" +
                            "                           - TRUNC (d.ngay_sinh) < 6 * 365) tt1\r\n" +
                            "               LEFT JOIN\r\n" +
                            "               (  SELECT /*+ use_hash(aa,bb) */ aa.doi_tuong_2_id AS DOI_TUONG_ID,\r\n" +
                            "                         aa.VACXIN_ID,\r\n" +
                            "                         aa.TEN_VACXIN,\r\n" +
                            "                          COUNT (1) LAN_TIEM\r\n" +
                            "                    FROM (SELECT d.doi_tuong_2_id,\r\n" +
                            "                                 d.ngay_sinh,\r\n" +
                            "                                 v.vacxin_id,\r\n" +
                            "                                 v.ten_vacxin\r\n" +
                            "                            FROM doi_tuong_2 d, vacxin_2 v\r\n" +
                            "                           WHERE      v.vacxin_id = 52\r\n" +
                            "                                 AND d.NGAY_SINH >= TO_DATE('01/03/2018','dd/MM/yyyy')\r\n" +
                            "                                 AND 0 = v.is_active\r\n" +
                            "                                 AND :cosoId = d.co_so_id ";
                    // tt2 repeats the birth bounds so that its counts only cover children tt1
                    // keeps.
                    if (!string.IsNullOrEmpty(ngaySinhTuNgay))
                    {
                        sql += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                    }
                    // Same upper bound for tt2, reusing the existing parameter.
                    if (!string.IsNullOrEmpty(ngaySinhToiNgay))
                    {
                        sql += " AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                    }

                    // Same area fragment, keeping tt2 aligned with this branch's tt1.
                    sql += findThonAp;

                    // Counts active status-2 history rows of vaccine 52 per child. A child with
                    // none has no tt2 row and gets dose 1 through the outer LEFT JOIN. The
                    // birth-date floor appears in both tt1 and tt2, so children born earlier are
                    // neither listed nor counted.
                    sql += " AND 0 = d.is_active\r\n" +
                            "                                                 AND 1 <> d.ngung_theo_doi\r\n" +
                            "                                                 AND   TRUNC (\r\n" +
                            "                                                          TO_DATE ( :ngayBatDau,\r\n" +
                            "                                                                   'dd/MM/yyyy'))\r\n" +
                            "                                                     - TRUNC (d.ngay_sinh) < 6 * 365\r\n" +
                            "                                                 AND v.is_active = d.is_active) aa,\r\n" +
                            "                                         lich_su_tiem_2 bb\r\n" +
                            "                           WHERE     1 = 1\r\n" +
                            "                                 AND aa.doi_tuong_2_id = bb.doi_tuong_id\r\n" +
                            "                                 AND aa.vacxin_id = bb.vacxin_id\r\n" +
                            "                                 AND bb.is_active = 0\r\n" +
                            "                                 AND bb.trang_thai_mui_tiem = 2\r\n" +
                            "                                 AND bb.vacxin_id = 52\r\n" +
                            "                        GROUP BY aa.doi_tuong_2_id,\r\n" +
                            "                                 aa.VACXIN_ID,\r\n" +
                            "                                 aa.TEN_VACXIN) tt2\r\n" +
                            "                  ON     tt1.doi_tuong_id = tt2.doi_tuong_id\r\n" +
                            "                     AND tt1.vacxin_id = tt2.vacxin_id) aa\r\n" +
                            " WHERE     1 = 1\r\n";
                    // Same schedule-window test as the base branch, checked against vaccine 52's
                    // rows in mui_tiem_2 and this branch's dose number.
                    sql +=
                   " AND EXISTS\r\n" +
                            "              (SELECT m.mui_tiem_id\r\n" +
                            "                 FROM vacxin_2 v2\r\n" +
                            "                      JOIN mui_tiem_2 m\r\n" +
                            "                         ON v2.vacxin_id = m.vacxin_id\r\n" +
                            "                WHERE     v2.vacxin_id = aa.vacxin_id\r\n" +
                            "                      AND m.is_active = 0\r\n" +
                            "                      AND ((TRUNC (\r\n" +
                            "                                   TO_DATE (\r\n" +
                            "                                       :ngayBatDau,\r\n" +
                            "                                       'dd/MM/yyyy')) >=\r\n" +
                            "                                   (CASE m.DON_VI_TUOI\r\n" +
                            "                                       WHEN 0\r\n" +
                            "                                       THEN\r\n" +
                            "                                           m.TUOI\r\n" +
                            "                                           + TRUNC (\r\n" +
                            "                                               aa.ngay_sinh)\r\n" +
                            "                                       WHEN 1\r\n" +
                            "                                       THEN\r\n" +
                            "                                           TRUNC (\r\n" +
                            "                                               ADD_MONTHS (\r\n" +
                            "                                               aa.ngay_sinh,\r\n" +
                            "                                               m.TUOI))\r\n" +
                            "                                       ELSE\r\n" +
                            "                                           TRUNC (\r\n" +
                            "                                               ADD_MONTHS (\r\n" +
                            "                                               aa.ngay_sinh,\r\n" +
                            "                                                   m.TUOI\r\n" +
                            "                                               * 12))\r\n" +
                            "                                   END)))\r\n" +
                            "                      AND (   (  TRUNC (\r\n" +
                            "                                    TO_DATE ( :ngayBatDau,\r\n" +
                            "                                             'dd/MM/yyyy'))\r\n" +
                            "                                 <= (CASE m.DON_VI_NGAY_HET_HIEU_LUC\r\n" +
                            "                                                  WHEN 0\r\n" +
                            "                                                  THEN\r\n" +
                            "                                                       m.ngay_het_hieu_luc\r\n" +
                            "                                                     + TRUNC (\r\n" +
                            "                                                          aa.ngay_sinh)\r\n" +
                            "                                                  WHEN 1\r\n" +
                            "                                                  THEN\r\n" +
                            "                                                     TRUNC (\r\n" +
                            "                                                        ADD_MONTHS (\r\n" +
                            "                                                           aa.ngay_sinh,\r\n" +
                            "                                                           m.ngay_het_hieu_luc))\r\n" +
                            "                                                  ELSE\r\n" +
                            "                                                     TRUNC (\r\n" +
                            "                                                        ADD_MONTHS (\r\n" +
                            "                                                           aa.ngay_sinh,\r\n" +
                            "                                                             m.ngay_het_hieu_luc\r\n" +
                            "                                                           * 12))\r\n" +
                            "                                               END))\r\n" +
                            "                           OR m.ngay_het_hieu_luc = -1)\r\n" +
                            "                      AND aa.LAN_TIEM <=\r\n" +
                            "                             m.thu_tu_mui_tiem)\r\n";

                    // Same shared-antigen status-3 exclusion as the base branch. The IPV branch
                    // ends here without the antigen regimen check, so its further dose filtering
                    // happens only in the wrapper's vaccine-52 conditions. The trailing whitespace
                    // only pads the text before the next branch or the closing parenthesis of the
                    // WITH clause.
                    sql +=
            " AND NOT EXISTS\r\n" +
                            "              ( --- loai bo cac vacxin co khang nguyen bi chong chi dinh\r\n" +
                            "               SELECT 1\r\n" +
                            "                 FROM vacxin_khang_nguyen vk\r\n" +
                            "                      JOIN lich_su_tiem_2 l\r\n" +
                            "                         ON vk.vacxin_id = l.vacxin_id\r\n" +
                            "                      JOIN vacxin_khang_nguyen vk2\r\n" +
                            "                         ON vk.khang_nguyen_id = vk2.khang_nguyen_id\r\n" +
                            "                WHERE     vk2.vacxin_id = aa.vacxin_id\r\n" +
                            "                      AND l.trang_thai_mui_tiem = 3\r\n" +
                            "                      AND l.is_active = 0\r\n" +
                            "                      AND l.doi_tuong_id = aa.doi_tuong_2_id\r\n" +
                            "                      AND vk.is_active = 0\r\n" +
                            "                      AND vk2.is_active = 0)\r\n" +
                            "                          \r\n" +
                            "                            ";
                }


                // Branch for vaccine 376, appended only when requested, because the base branch
                // excludes that id. It follows the base branch's logic, including the DPT-VGB-Hib
                // order column and both antigen checks, restricted to this single id.
                if (dsVacxinIds.Any(x => x == 376))
                {
                    // Joins onto whatever came before: the base branch alone, or the base branch
                    // plus the IPV branch.
                    sql += " UNION ALL ";

                    // lan_tiem follows the base branch rule: the recorded DPT-VGB-Hib order plus 1
                    // when the order is above 0, 1 when it is 0 or less, and otherwise the
                    // completed count plus 1.
                    sql += " SELECT aa.doi_tuong_2_id AS DOI_TUONG_ID,\r\n" +
                            "       aa.VACXIN_ID,\r\n" +
                            "       aa.TEN_VACXIN,\r\n" +
                            "       aa.lan_tiem\r\n" +
                            "  FROM (SELECT tt1.doi_tuong_Id AS doi_tuong_2_id,\r\n" +
                            "               tt1.ngay_sinh,\r\n" +
                            "               tt1.vacxin_id,\r\n" +
                            "               tt1.ten_vacxin,\r\n" +
                            "               (CASE\r\n" +
                            "                   WHEN tt2.stt_dpt_vgb_hib is not null\r\n" +
                            "                   THEN\r\n" +
                            "                       (CASE\r\n" +
                            "                           WHEN tt2.stt_dpt_vgb_hib > tt1.lan_tiem\r\n" +
                            "                           THEN\r\n" +
                            "                               tt2.stt_dpt_vgb_hib + 1\r\n" +
                            "                           ELSE\r\n" +
                            "                               tt1.lan_tiem + 1\r\n" +
                            "                           END)\r\n" +
                            "                   ELSE\r\n" +
                            "                       (CASE\r\n" +
                            "                           WHEN tt2.lan_tiem > tt1.lan_tiem\r\n" +
                            "                           THEN\r\n" +
                            "                               tt2.lan_tiem + 1\r\n" +
                            "                           ELSE\r\n" +
                            "                               tt1.lan_tiem + 1\r\n" +
                            "                           END)\r\n" +
                            "               END)\r\n" +
                            "                  AS lan_tiem\r\n" +
                            "          FROM (SELECT d.doi_tuong_2_id AS DOI_TUONG_ID,\r\n" +
                            "                       d.ngay_sinh,\r\n" +
                            "                       v.vacxin_id,\r\n" +
                            "                       v.ten_vacxin,\r\n" +
                            "                       0 AS LAN_TIEM\r\n" +
                            "                  FROM doi_tuong_2 d, vacxin_2 v\r\n" +
                            "                 WHERE     v.vacxin_id = 376\r\n" +
                            "                       AND v.vacxin_id != 52\r\n" +
                            "                       AND v.vacxin_id != 716\r\n" +
                            "                       AND 0 = v.is_active\r\n" +
                            "                       AND :cosoId = d.co_so_id ";
                    // Birth bounds for this branch's tt1, with the same null or empty skip as
                    // before.
                    if (!string.IsNullOrEmpty(ngaySinhTuNgay))
                    {
                        sql += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                        // Stores the parameter again under the same name with the same string, so
                        // the bound value does not change.
                        paramNew.Add("ngaySinhTuNgay", ngaySinhTuNgay);
                    }
                    // Upper bound for tt1 of this branch, with the plus-one-day rule.
                    if (!string.IsNullOrEmpty(ngaySinhToiNgay))
                    {
                        sql += " AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                        // Same name and same string as the base branch's entry, so the final bag
                        // holds one value for it.
                        paramNew.Add("ngaySinhToiNgay", ngaySinhToiNgay);
                    }

                    // Area filter rebuilt once more, giving the same text and list as in the
                    // earlier branches.
                    if (thonApIds != null && thonApIds.Length > 0)
                    {
                        // The -1 marker rule again, evaluated on the unchanged thonApIds.
                        if (thonApIds.Contains(-1))
                        {
                        var thonApIdNotNull = thonApIds.Where(t => t != -1).ToArray();
                        
                            // The filtered list is empty only when every element was -1.
                            if(thonApIdNotNull.Length > 0)
                            {
                                findThonAp = " And ((d.thon_ap_dang_ky_id is null) OR (d.thon_ap_dang_ky_id IN :thonApIds)) ";
                                // Stores the filtered ids under :thonApIds again, with contents
                                // equal to the earlier entry.
                                paramNew.Add("thonApIds", thonApIdNotNull);
                            }
                            else
                            {
                                // Null-only test, with no parameter needed.
                                findThonAp = "AND d.thon_ap_dang_ky_id is null ";
                            }

                        }
                        else
                        {
                            // Plain IN test when no marker is present.
                            findThonAp = " AND d.thon_ap_dang_ky_id IN :thonApIds ";
                            // The caller's array again, equal to what the base branch bound.
                            paramNew.Add("thonApIds", thonApIds);
                        }
                    }
                    // Area filter for this branch's tt1.
                    sql += findThonAp;
                    // Closes tt1 with the shared child rules. It then opens tt2 restricted to
                    // vaccine 376, which carries the maximum order column like the base branch.
                    sql += "                     AND 0 = d.is_active\r\n" +
                            "                       AND 1 <> d.ngung_theo_doi\r\n" +
                            "                       AND   TRUNC (\r\n" +
                            "                                TO_DATE ( :ngayBatDau,\r\n" +
                            "                                         'dd/MM/yyyy'))\r\n" +
                            "                           - TRUNC (d.ngay_sinh) < 6 * 365) tt1\r\n" +
                            "               LEFT JOIN\r\n" +
                            "               (  SELECT /*+ use_hash(aa,bb) */ aa.doi_tuong_2_id AS DOI_TUONG_ID,\r\n" +
                            "                         aa.VACXIN_ID,\r\n" +
                            "                         aa.TEN_VACXIN,\r\n" +
                            "                          COUNT (1) LAN_TIEM, max(cc.thu_tu_mui_tiem) as STT_DPT_VGB_HIB\r\n" +
                            "                    FROM (SELECT d.doi_tuong_2_id,\r\n" +
                            "                                 d.ngay_sinh,\r\n" +
                            "                                 v.vacxin_id,\r\n" +
                            "                                 v.ten_vacxin\r\n" +
                            "                            FROM doi_tuong_2 d, vacxin_2 v\r\n" +
                            "                           WHERE      v.vacxin_id = 376\r\n" +
                            "                                  AND v.vacxin_id != 52           \r\n" +
                            "                                 AND v.vacxin_id != 716\r\n" +
                            "                                 AND 0 = v.is_active\r\n" +
                            "                                 AND :cosoId = d.co_so_id ";
                    // Stores the start date, the vaccine list and the facility again under the
                    // names the base branch used. They are rebuilt from the same arguments, so the
                    // bound values stay the same.
                    paramNew.Add("ngayBatDau", ngayBatDauTiem.ToString("dd/MM/yyyy"));
                    // Not named by this branch's text, which fixes the id to 376, but still needed
                    // by the base branch's IN placeholders.
                    paramNew.Add("dsVacxinIds", dsVacxinIds);
                    paramNew.Add("cosoId", cosoId);
                   
                    // Birth bounds for this branch's tt2, reusing the parameters.
                    if (!string.IsNullOrEmpty(ngaySinhTuNgay))
                    {
                        sql += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                    }
                    // Upper bound for tt2 with the plus-one-day rule.
                    if (!string.IsNullOrEmpty(ngaySinhToiNgay))
                    {
                        sql += " AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                    }

                    // Same area fragment as this branch's tt1, so tt2 counts only children tt1
                    // lists.
                    sql += findThonAp;

                    // Counts active status-2 history rows of vaccine 376 per child, with the
                    // largest linked order number, and joins the result back to tt1 on child and
                    // vaccine. A child with no such rows ends up due dose 1.
                    sql += " AND 0 = d.is_active\r\n" +
                            "                                                 AND 1 <> d.ngung_theo_doi\r\n" +
                            "                                                 AND   TRUNC (\r\n" +
                            "                                                          TO_DATE ( :ngayBatDau,\r\n" +
                            "                                                                   'dd/MM/yyyy'))\r\n" +
                            "                                                     - TRUNC (d.ngay_sinh) < 6 * 365\r\n" +
                            "                                                 AND v.is_active = d.is_active) aa\r\n" +
                            "                                         JOIN lich_su_tiem_2 bb on aa.doi_tuong_2_id = bb.doi_tuong_id AND aa.vacxin_id = bb.vacxin_id\r\n" +
                            "                                         LEFT JOIN lich_su_dpt_vgb_hib cc on bb.lich_su_tiem_id = cc.lich_su_tiem_id\r\n" +
                            "                                   WHERE     1 = 1\r\n" +
                            "                                         AND bb.is_active = 0\r\n" +
                            "                                         AND bb.trang_thai_mui_tiem = 2\r\n" +
                            "                                         AND bb.vacxin_id =376\r\n" +
                            "                                         AND bb.vacxin_id != 52\r\n" +
                            "                                GROUP BY aa.doi_tuong_2_id,\r\n" +
                            "                                         aa.VACXIN_ID,\r\n" +
                            "                                         aa.TEN_VACXIN) tt2\r\n" +
                            "                  ON     tt1.doi_tuong_id = tt2.doi_tuong_id\r\n" +
                            "                     AND tt1.vacxin_id = tt2.vacxin_id) aa\r\n" +
                            " WHERE     1 = 1\r\n";

                    // Schedule-window test for vaccine 376, the same as the base branch's: age
                    // floor, expiry ceiling or -1, and the dose number within thu_tu_mui_tiem.
                    sql +=
                   " AND EXISTS\r\n" +
                            "              (SELECT m.mui_tiem_id\r\n" +
                            "                 FROM vacxin_2 v2\r\n" +
                            "                      JOIN mui_tiem_2 m\r\n" +
                            "                         ON v2.vacxin_id = m.vacxin_id\r\n" +
                            "                WHERE     v2.vacxin_id = aa.vacxin_id\r\n" +
                            "                      AND m.is_active = 0\r\n" +
                            "                      AND ((TRUNC (\r\n" +
                            "                                   TO_DATE (\r\n" +
                            "                                       :ngayBatDau,\r\n" +
                            "                                       'dd/MM/yyyy')) >=\r\n" +
                            "                                   (CASE m.DON_VI_TUOI\r\n" +
                            "                                       WHEN 0\r\n" +
                            "                                       THEN\r\n" +
                            "                                           m.TUOI\r\n" +
                            "                                           + TRUNC (\r\n" +
                            "                                               aa.ngay_sinh)\r\n" +
                            "                                       WHEN 1\r\n" +
                            "                                       THEN\r\n" +
                            "                                           TRUNC (\r\n" +
                            "                                               ADD_MONTHS (\r\n" +
                            "                                               aa.ngay_sinh,\r\n" +
                            "                                               m.TUOI))\r\n" +
                            "                                       ELSE\r\n" +
                            "                                           TRUNC (\r\n" +
                            "                                               ADD_MONTHS (\r\n" +
                            "                                               aa.ngay_sinh,\r\n" +
                            "                                                   m.TUOI\r\n" +
                            "                                               * 12))\r\n" +
                            "                                   END)))\r\n" +
                            "                      AND (   (  TRUNC (\r\n" +
                            "                                    TO_DATE ( :ngayBatDau,\r\n" +
                            "                                             'dd/MM/yyyy'))\r\n" +
                            "                                 <= (CASE m.DON_VI_NGAY_HET_HIEU_LUC\r\n" +
                            "                                                  WHEN 0\r\n" +
                            "                                                  THEN\r\n" +
                            "                                                       m.ngay_het_hieu_luc\r\n" +
                            "                                                     + TRUNC (\r\n" +
                            "                                                          aa.ngay_sinh)\r\n" +
                            "                                                  WHEN 1\r\n" +
                            "                                                  THEN\r\n" +
                            "                                                     TRUNC (\r\n" +
                            "                                                        ADD_MONTHS (\r\n" +
                            "                                                           aa.ngay_sinh,\r\n" +
                            "                                                           m.ngay_het_hieu_luc))\r\n" +
                            "                                                  ELSE\r\n" +
                            "                                                     TRUNC (\r\n" +
                            "                                                        ADD_MONTHS (\r\n" +
                            "                                                           aa.ngay_sinh,\r\n" +
                            "                                                             m.ngay_het_hieu_luc\r\n" +
                            "                                                           * 12))\r\n" +
                            "                                               END))\r\n" +
                            "                           OR m.ngay_het_hieu_luc = -1)\r\n" +
                            "                      AND aa.LAN_TIEM <=\r\n" +
                            "                             m.thu_tu_mui_tiem)\r\n";

                    // Shared-antigen status-3 exclusion, the same as in the base branch.
                    sql +=
            " AND NOT EXISTS\r\n" +
                            "              ( --- loai bo cac vacxin co khang nguyen bi chong chi dinh\r\n" +
                            "               SELECT 1\r\n" +
                            "                 FROM vacxin_khang_nguyen vk\r\n" +
                            "                      JOIN lich_su_tiem_2 l\r\n" +
                            "                         ON vk.vacxin_id = l.vacxin_id\r\n" +
                            "                      JOIN vacxin_khang_nguyen vk2\r\n" +
                            "                         ON vk.khang_nguyen_id = vk2.khang_nguyen_id\r\n" +
                            "                WHERE     vk2.vacxin_id = aa.vacxin_id\r\n" +
                            "                      AND l.trang_thai_mui_tiem = 3\r\n" +
                            "                      AND l.is_active = 0\r\n" +
                            "                      AND l.doi_tuong_id = aa.doi_tuong_2_id\r\n" +
                            "                      AND vk.is_active = 0\r\n" +
                            "                      AND vk2.is_active = 0)\r\n";

                    // The same antigen regimen check as the base branch. For each antigen, the
                    // next dose is its count of history rows with vgbss_24h null, plus 1. A
                    // regimen row with that lan_tiem must exist, be active and have phac_do_id
                    // other than 1. Age and expiry use unit codes 0 for days, 1 for months and any
                    // other for years, with -1 meaning no limit. From dose 2 on, the history entry
                    // whose stt is one lower gives the latest lich_su_tiem_id. That shot must be
                    // active, and the start date must be at least khoang_cach after its ngay_tiem.
                    // One prior dose with khoang_cach 1 and unit 1 means due a month after it.
                    sql += " AND NOT EXISTS\r\n" +
                            "              (  SELECT vk3.khang_nguyen_id, COUNT (pdkn.phac_do_id)\r\n" +
                            "                   FROM vacxin_khang_nguyen vk3\r\n" +
                            "                        JOIN phac_do_khang_nguyen pdkn\r\n" +
                            "                           ON pdkn.khang_nguyen_id =\r\n" +
                            "                                 vk3.khang_nguyen_id\r\n" +
                            "                  WHERE     vk3.is_active = 0\r\n" +
                            "                        AND vk3.vacxin_id = aa.vacxin_id\r\n" +
                            "                       AND pdkn.phac_do_id <> 1 --- khong tinh mui VGBSSS\r\n" +
                            "               GROUP BY vk3.khang_nguyen_id\r\n" +
                            "                 HAVING COUNT (*) <=\r\n" +
                            "                           (SELECT COUNT (lstkn.stt)\r\n" +
                            "                              FROM lich_su_tiem_khang_nguyen lstkn\r\n" +
                            "                             WHERE     lstkn.doi_tuong_id =\r\n" +
                            "                                          aa.doi_tuong_2_id\r\n" +
                            "                                   AND lstkn.khang_nguyen_id =\r\n" +
                            "                                          vk3.khang_nguyen_id\r\n" +
                            "                                   AND lstkn.vgbss_24h IS NULL))\r\n" +
                            "              AND (SELECT COUNT (vk4.khang_nguyen_id)\r\n" +
                            "                     FROM vacxin_khang_nguyen vk4 --- chon toan bo khang nguyen\r\n" +
                            "                    WHERE     vk4.vacxin_id = aa.vacxin_id\r\n" +
                            "                          AND vk4.is_active = 0      -- cua vacxin cho truoc\r\n" +
                            "                          AND EXISTS\r\n" +
                            "                                 ( -- va toan bo khang nguyen phai thoa man phac do\r\n" +
                            "                                  SELECT *\r\n" +
                            "                                    FROM phac_do_khang_nguyen pdkn1\r\n" +
                            "                                   WHERE     pdkn1.phac_do_id <> 1 -- khong tinh mui vgbss\r\n" +
                            "                                         AND pdkn1.khang_nguyen_id =\r\n" +
                            "                                                vk4.khang_nguyen_id\r\n" +
                            "                                         AND pdkn1.is_active = 0 --- phac do chua bi xoa\r\n" +
                            "                                         AND pdkn1.lan_tiem =\r\n" +
                            "                                                (SELECT (COUNT (stt) + 1) --- khang nguyen tiem lan nay phai thoa man ve tuoi tiem va ngay hieu luc\r\n" +
                            "                                                   FROM lich_su_tiem_khang_nguyen\r\n" +
                            "                                                  WHERE     doi_tuong_id =\r\n" +
                            "                                                               aa.doi_tuong_2_id\r\n" +
                            "                                                        AND khang_nguyen_id =\r\n" +
                            "                                                               vk4.khang_nguyen_id\r\n" +
                            "                                                        AND vgbss_24h\r\n" +
                            "                                                               IS NULL) --- truy van tu bang lich_su_khang_nguyen de biet xem lan tiem khang nguyen nay la lan thu may\r\n" +
                            "                                         AND (   (TRUNC (\r\n" +
                            "                                                     TO_DATE (\r\n" +
                            "                                                        :ngayBatDau,\r\n" +
                            "                                                        'dd/MM/yyyy')) >=\r\n" +
                            "                                                     (CASE pdkn1.DON_VI_TUOI\r\n" +
                            "                                                         WHEN 0\r\n" +
                            "                                                         THEN\r\n" +
                            "                                                              pdkn1.TUOI\r\n" +
                            "                                                            + TRUNC (\r\n" +
                            "                                                                 aa.ngay_sinh)\r\n" +
                            "                                                         WHEN 1\r\n" +
                            "                                                         THEN\r\n" +
                            "                                                            TRUNC (\r\n" +
                            "                                                               ADD_MONTHS (\r\n" +
                            "                                                                  aa.ngay_sinh,\r\n" +
                            "                                                                  pdkn1.TUOI))\r\n" +
                            "                                                         ELSE\r\n" +
                            "                                                            TRUNC (\r\n" +
                            "                                                               ADD_MONTHS (\r\n" +
                            "                                                                  aa.ngay_sinh,\r\n" +
                            "                                                                    pdkn1.TUOI\r\n" +
                            "                                                                  * 12))\r\n" +
                            "                                                      END))\r\n" +
                            "                                              OR pdkn1.tuoi = -1) --- thoa man ve tuoi\r\n" +
                            "                                         AND (   (TRUNC (\r\n" +
                            "                                                     TO_DATE (\r\n" +
                            "                                                        :ngayBatDau,\r\n" +
                            "                                                        'dd/MM/yyyy')) <=\r\n" +
                            "                                                     (CASE pdkn1.DON_VI_NGAY_HET_HIEU_LUC\r\n" +
                            "                                                         WHEN 0\r\n" +
                            "                                                         THEN\r\n" +
                            "                                                              pdkn1.ngay_het_hieu_luc\r\n" +
                            "                                                            + TRUNC (\r\n" +
                            "                                                                 aa.ngay_sinh)\r\n" +
                            "                                                         WHEN 1\r\n" +
                            "                                                         THEN\r\n" +
                            "                                                            TRUNC (\r\n" +
                            "                                                               ADD_MONTHS (\r\n" +
                            "                                                                  aa.ngay_sinh,\r\n" +
                            "                                                                  pdkn1.ngay_het_hieu_luc))\r\n" +
                            "                                                         ELSE\r\n" +
                            "                                                            TRUNC (\r\n" +
                            "                                                               ADD_MONTHS (\r\n" +
                            "                                                                  aa.ngay_sinh,\r\n" +
                            "                                                                    pdkn1.ngay_het_hieu_luc\r\n" +
                            "                                                                  * 12))\r\n" +
                            "                                                      END))\r\n" +
                            "                                              OR pdkn1.ngay_het_hieu_luc =\r\n" +
                            "                                                    -1) --- thoa man ve hieu luc\r\n" +
                            "                                         AND (   (    EXISTS\r\n" +
                            "                                                         (SELECT l2.lich_su_tiem_id\r\n" +
                            "                                                            FROM lich_su_tiem_2\r\n" +
                            "                                                                 l2 --- khoang cach voi lan tiem khang nguyen gan nhat phai thoa man\r\n" +
                            "                                                           WHERE     l2.is_active =\r\n" +
                            "                                                                        0\r\n" +
                            "                                                                 AND l2.lich_su_tiem_id =\r\n" +
                            "                                                                        (SELECT max(lich_su_tiem_id)\r\n" +
                            "                                                                           FROM lich_su_tiem_khang_nguyen\r\n" +
                            "                                                                          WHERE     khang_nguyen_id =\r\n" +
                            "                                                                                       vk4.khang_nguyen_id\r\n" +
                            "                                                                                AND doi_tuong_id =\r\n" +
                            "                                                                                       aa.doi_tuong_2_id\r\n" +
                            "                                                                                AND stt =\r\n" +
                            "                                                                                       (  pdkn1.lan_tiem\r\n" +
                            "                                                                                        - 1))\r\n" +
                            "                                                                 AND (TRUNC (\r\n" +
                            "                                                                         TO_DATE (\r\n" +
                            "                                                                            :ngayBatDau,\r\n" +
                            "                                                                            'dd/MM/yyyy')) >=\r\n" +
                            "                                                                         (CASE pdkn1.DON_VI_KHOANG_CACH\r\n" +
                            "                                                                             WHEN 0\r\n" +
                            "                                                                             THEN\r\n" +
                            "                                                                                  pdkn1.khoang_cach\r\n" +
                            "                                                                                + TRUNC (\r\n" +
                            "                                                                                     l2.ngay_tiem)\r\n" +
                            "                                                                             WHEN 1\r\n" +
                            "                                                                             THEN\r\n" +
                            "                                                                                TRUNC (\r\n" +
                            "                                                                                   ADD_MONTHS (\r\n" +
                            "                                                                                      l2.ngay_tiem,\r\n" +
                            "                                                                                      pdkn1.khoang_cach))\r\n" +
                            "                                                                             ELSE\r\n" +
                            "                                                                                TRUNC (\r\n" +
                            "                                                                                   ADD_MONTHS (\r\n" +
                            "                                                                                      l2.ngay_tiem,\r\n" +
                            "                                                                                        pdkn1.khoang_cach\r\n" +
                            "                                                                                      * 12))\r\n" +
                            "                                                                          END)))\r\n" +
                            "                                                  AND (pdkn1.lan_tiem > 1))\r\n" +
                            "                                              OR pdkn1.lan_tiem = 1))) =\r\n" +
                            "                     (SELECT COUNT (khang_nguyen_id)\r\n" +
                            "                        FROM vacxin_khang_nguyen\r\n" +
                            "                       WHERE vacxin_id = aa.vacxin_id AND is_active = 0)";
                }
                // Wraps the union in a WITH clause named rdt, so the wrapper can read the
                // candidate rows several times: as its main source, to look for other vaccines of
                // the same child, and in the MINUS. The header names the columns, so each branch
                // only has to match by position. For vaccines whose dpt_vgb_hib flag is 1,
                // LAN_TIEM becomes the largest thu_tu_mui_tiem over all of the child's
                // lich_su_dpt_vgb_hib rows plus 1, with NVL turning a missing row into 0. Orders 1
                // and 2 give 3; no rows gives 1. Otherwise rdt's value is kept.
                sql = @"with rdt (DOI_TUONG_ID, VACXIN_ID, TEN_VACXIN, LAN_TIEM) as (" + sql + ")"+

                @"SELECT r1.DOI_TUONG_ID, r1.VACXIN_ID, r1.TEN_VACXIN, (case 
                                        when v.dpt_vgb_hib = 1 then MAX(NVL(lsdpt.THU_TU_MUI_TIEM,0)) + 1
                                        else r1.LAN_TIEM
                                        end) LAN_TIEM
                    FROM rdt r1
                    JOIN vacxin_2 v on r1.vacxin_id = v.vacxin_id
                    LEFT JOIN LICH_SU_DPT_VGB_HIB lsdpt ON r1.DOI_TUONG_ID = lsdpt.DOI_TUONG_ID
                    WHERE (
                      CASE
                         WHEN (
                          ( 
                          (r1.vacxin_id = 52  AND r1.LAN_TIEM = 1)
                          AND NOT EXISTS
                          (SELECT * FROM LICH_SU_IPV WHERE doi_tuong_id = r1.DOI_TUONG_ID)
                          )
                          AND NOT EXISTS (SELECT * FROM LICH_SU_TIEM_2 WHERE doi_tuong_id = r1.DOI_TUONG_ID and  IS_ACTIVE = 0 and TRANG_THAI_MUI_TIEM = 2 and vacxin_id in (11, 21, 306, 307, 358))
                        OR (
                          (r1.vacxin_id = 52  AND r1.LAN_TIEM = 2) AND EXISTS
                          (SELECT * FROM LICH_SU_IPV WHERE doi_tuong_id = r1.DOI_TUONG_ID and  rownum = 1)
                        AND NOT EXISTS (SELECT * FROM LICH_SU_TIEM_2 WHERE doi_tuong_id = r1.DOI_TUONG_ID and  IS_ACTIVE = 0 and TRANG_THAI_MUI_TIEM = 2 and vacxin_id in (11, 21, 306, 307, 358))
                          )
                        OR (
                          (r1.vacxin_id = 52  AND r1.LAN_TIEM = 2) 
                          AND EXISTS (SELECT * FROM LICH_SU_IPV WHERE doi_tuong_id = r1.DOI_TUONG_ID and  rownum = 2)
                          AND NOT EXISTS (SELECT * FROM LICH_SU_TIEM_2 WHERE doi_tuong_id = r1.DOI_TUONG_ID and  IS_ACTIVE = 0 and TRANG_THAI_MUI_TIEM = 2 and vacxin_id in (11, 21, 306, 307, 358, 4) )
                          )  
                        )--- IPV
                        THEN 1
                        WHEN r1.vacxin_id = 6 --- Soi
                        AND NOT EXISTS
                          (SELECT * FROM rdt WHERE vacxin_id = 10 AND doi_tuong_id = r1.DOI_TUONG_ID) --- MR
                        THEN 1
                        WHEN ((r1.vacxin_id = 5 AND r1.LAN_TIEM = 1) --- DPT4
                        OR r1.vacxin_id    = 53) --- VIEM GAN B
                        AND NOT EXISTS
                          (SELECT * FROM rdt WHERE vacxin_id = 3 AND doi_tuong_id = r1.DOI_TUONG_ID) --- Quinvaxem
                        THEN 1
                        WHEN (r1.vacxin_id != 52 --- IPV
                        AND r1.vacxin_id   != 6 --- Soi
                        AND r1.vacxin_id   != 5 --- DPT4
                        AND r1.vacxin_id   != 53) --- Viem Gan B
                        THEN 1
                        ELSE 0
                      END) = 1 GROUP BY r1.DOI_TUONG_ID, r1.VACXIN_ID, r1.TEN_VACXIN, r1.LAN_TIEM, v.dpt_vgb_hib" + @"
                        MINUS
                        SELECT r1.doi_tuong_id,
                          r1.vacxin_id,
                          r1.ten_vacxin,
                          r1.lan_tiem
                        FROM rdt r1
                        JOIN vacxin_2 v ON r1.vacxin_id = v.vacxin_id
                        JOIN lich_su_tiem_2 lst2
                        ON r1.doi_tuong_id   = lst2.doi_tuong_id
                        WHERE r1.vacxin_id   = 7
                          AND lst2.vacxin_id           = 171
                          AND lst2.is_active           = 0
                          AND lst2.trang_thai_mui_tiem = 2
                        GROUP BY r1.doi_tuong_id,
                          r1.vacxin_id,
                          r1.ten_vacxin,
                          r1.lan_tiem,
                          v.dpt_vgb_hib 
                ";

                // The wrapper's CASE keeps a row only when it yields 1, and it tests rdt's
                // LAN_TIEM, not the replaced value. Vaccine 52 passes at dose 1 with no
                // LICH_SU_IPV row, or at dose 2 with one, provided the child has no completed
                // active shot among a fixed list of ids. Vaccine 6 needs no vaccine 10 row for the
                // child in rdt. Vaccine 5 at dose 1, and vaccine 53, need no vaccine 3 row. Other
                // ids pass. Vaccine 5 at any other dose gets 0 and is dropped. Dapper maps columns
                // to DoiTuongVacxinBO properties by name.
                var query = conn.Query<DoiTuongVacxinBO>(sql, paramNew);
                // Dapper's Query buffers rows by default, so every row has already been read when
                // the connection closes. The using block disposes it again on exit.
                conn.Close();
                // The list holds the rows that survive the final MINUS. The MINUS removes vaccine
                // 7 rows for children who have an active, completed shot of vaccine 171, matching
                // on all four selected columns, and like any MINUS it returns distinct rows. An
                // empty list means no child is due for any requested vaccine on the start date.
                return query.ToList();
            }
        }
    }
}
