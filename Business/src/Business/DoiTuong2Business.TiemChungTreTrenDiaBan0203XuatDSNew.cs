/*
 * Builds one Oracle query that lists the children tied to vaccination facilities in the selected
 * area, runs it through Dapper, and folds the returned rows into one report entry per child. The
 * facility subquery is chosen by CAP_ID and LOAI_CO_SO. It becomes the cs_temp CTE, which both
 * halves of a UNION ALL join against. The first half returns one row per completed dose, by
 * antigen, in the date range. The second half returns one status-only row for each child whose
 * full-vaccination, polio or uvss date falls in that range. The C# loop then copies status flags
 * and per-vaccine dose dates from every row of a group into a single DanhSachDoiTuongBC0203.
 */
using System.Collections.Generic;
using Business.CommonBusiness;
using System.Linq;
using Dapper;
using Model.TCMR;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns one entry per distinct child for the 02/03 list. searchBO supplies the area
        /// level (CAP_ID), the facility kind (LOAI_CO_SO), the dose filter (LOAI_TY_LE), the
        /// immunization form (LOAI_BAO_CAO), TU_NGAY and TOI_NGAY as DD/MM/YYYY text, YEAR, and the
        /// area ids bound below.
        /// </summary>
        public List<DanhSachDoiTuongBC0203> LayDanhSachTiemChungTreTrenDiaBan_02_03_XuatDS_new(BaoCaoSearchBO searchBO)
        {
            // Holds the SELECT of facility ids for the chosen level. For a CAP_ID other than 0 to
            // 4 it stays empty, and the CTE body below is left with nothing inside its
            // parentheses.
            var string_sql_cs = "";
            // Level 4 selects active facilities of one commune by P_XA_ID and adds no LOAI_CO_SO
            // filter.
            if (searchBO.CAP_ID == 4)
            {
                // IS_ACTIVE = 0 marks a usable row, here and in every other table the query reads.
                string_sql_cs = "SELECT COSO_ID\r\n" +
                              "                              FROM COSOTIEMCHUNG\r\n" +
                              "                              WHERE IS_ACTIVE =0\r\n" +
                              "                              AND " + "COSOTIEMCHUNG.XA_ID = " + ":P_XA_ID ";
            }
            else if (searchBO.CAP_ID == 3)
            {
                // Level 3 limits facilities to one district and province through P_HUYEN_ID and
                // P_TINH_ID. The join to XA drops facilities whose XA_ID has no commune row.
                string_sql_cs = "SELECT cs.COSO_ID\r\n" +
                              "                              FROM COSOTIEMCHUNG cs, XA x\r\n" +
                              "                              WHERE \r\n" +
                              "                              cs.IS_ACTIVE =0\r\n" +
                              "                              AND cs.XA_ID = x.XA_ID\r\n" +
                              "                              AND cs.HUYEN_ID  = " + ":P_HUYEN_ID\r\n" +
                              "                              AND cs.TINH_ID = " + ":P_TINH_ID ";
                // LOAI_CO_SO picks the PHANLOAI/hinhthuc pairs. Case 0 ORs the three single cases
                // together, and any value outside 0 to 3 adds no filter. For example, CAP_ID 3
                // with LOAI_CO_SO 2 appends "PHANLOAI=1 AND hinhthuc=3".
                switch (searchBO.LOAI_CO_SO)
                {
                    case 0:
                        // Each appended fragment starts with AND and ends with a space, so it
                        // chains onto the WHERE above without merging into the next token.
                        string_sql_cs += "AND ( (cs.PHANLOAI=0 AND cs.hinhthuc=4 ) OR (cs.PHANLOAI=1 AND cs.hinhthuc=3 ) OR (cs.PHANLOAI=2 AND cs.hinhthuc=3 ) ) ";
                        break;
                    case 1:
                        string_sql_cs += "AND cs.PHANLOAI=0 AND cs.hinhthuc=4 ";
                        break;
                    case 2:
                        string_sql_cs += "AND cs.PHANLOAI=1 AND cs.hinhthuc=3 ";
                        break;
                    case 3:
                        string_sql_cs += "AND cs.PHANLOAI=2 AND cs.hinhthuc=3 ";
                        break;
                    default: break;
                }
            }
            else if (searchBO.CAP_ID == 2)
            {
                // Level 2 matches facilities to districts and keeps those whose district lies in
                // province P_TINH_ID.
                string_sql_cs = "SELECT COSOTIEMCHUNG.COSO_ID\r\n" +
                              "                              FROM COSOTIEMCHUNG, HUYEN\r\n" +
                              "                              WHERE  COSOTIEMCHUNG.IS_ACTIVE =0\r\n" +
                              "                              AND" +
                              " COSOTIEMCHUNG.HUYEN_ID = HUYEN.HUYEN_ID\r\n" +
                              "                              AND HUYEN.TINH_ID    = " + ":P_TINH_ID ";
                // The same four choices as level 3, but every hinhthuc value is one lower: 3 for
                // PHANLOAI 0, and 2 for PHANLOAI 1 and 2.
                switch (searchBO.LOAI_CO_SO)
                {
                    case 0:
                        string_sql_cs += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=3 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=2 ) ) ";
                        break;
                    case 1:
                        string_sql_cs += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=3 ";
                        break;
                    case 2:
                        string_sql_cs += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=2 ";
                        break;
                    case 3:
                        string_sql_cs += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=2 ";
                        break;
                    default: break;
                }
            }
            else if (searchBO.CAP_ID == 1)
            {
                // Level 1 keeps facilities in active provinces whose VUNG_MIEN equals
                // P_VUNG_MIEN_ID.
                string_sql_cs = "SELECT COSOTIEMCHUNG.COSO_ID\r\n" +
                              "                            FROM COSOTIEMCHUNG, TINH\r\n" +
                              "                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0\r\n" +
                              "                            AND COSOTIEMCHUNG.TINH_ID = TINH.TINH_ID\r\n" +
                              "                            AND TINH.IS_ACTIVE = 0\r\n" +
                              "                            AND TINH.VUNG_MIEN = " + ":P_VUNG_MIEN_ID ";
                // At this level PHANLOAI 0 pairs with hinhthuc 2, and PHANLOAI 1 and 2 pair with
                // hinhthuc 1.
                switch (searchBO.LOAI_CO_SO)
                {
                    case 0:
                        string_sql_cs += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=1) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=1) ) ";
                        break;
                    case 1:
                        string_sql_cs += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ";
                        break;
                    case 2:
                        // This fragment ends without a trailing space. It still ends cleanly,
                        // because the CTE text below adds a line break right after string_sql_cs.
                        string_sql_cs += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=1";
                        break;
                    case 3:
                        string_sql_cs += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=1";
                        break;
                    default: break;
                }
            }
            else if (searchBO.CAP_ID == 0)
            {
                // Level 0 has no area parameter. It takes every active facility that has a
                // matching province row, narrowed only by LOAI_CO_SO.
                string_sql_cs = "SELECT COSOTIEMCHUNG.COSO_ID\r\n" +
                              "                            FROM COSOTIEMCHUNG, TINH\r\n" +
                              "                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0\r\n" +
                              "                            AND COSOTIEMCHUNG.TINH_ID = TINH.TINH_ID ";
                // PHANLOAI 0 again pairs with hinhthuc 2, while PHANLOAI 1 and 2 pair with
                // hinhthuc 0.
                switch (searchBO.LOAI_CO_SO)
                {
                    case 0:
                        string_sql_cs += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=0) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=0) ) ";
                        break;
                    case 1:
                        string_sql_cs += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2  ";
                        break;
                    case 2:
                        string_sql_cs += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=0";
                        break;
                    case 3:
                        string_sql_cs += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=0";
                        break;
                    default: break;
                }
            }
            // The statement is put together in order: the CTE and the first SELECT up to the
            // cs_temp join, then the optional LOAI_TY_LE join condition, then the remaining joins
            // and WHERE, then the LOAI_BAO_CAO filter, then the UNION ALL half. Each piece must be
            // appended at its place, because each extends the clause before it.
            var string_sql = "";
            // First half: one row per dose, by antigen. du_bl, tcdd, tre_duoc_bao_ve_uvss and
            // their dates are fixed at 0 or null here, so only second-half rows carry those flags.
            // quanly_vanglai is 1 when the dose facility equals the child's own co_so_id.
            // thu_tu_mui_tiem prefers the lich_su_dpt_vgb_hib value when that left join finds a
            // row. vgbss_sau_24 is the inverse of vgbss_24h: 1 becomes 0, 0 becomes 1, and any
            // other value, null included, passes through.
            string_sql = "WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap\r\n" +
                  "                  (" + string_sql_cs + "\r\n" +
                  "                  )\r\n" +
                  "                SELECT\r\n" +
                  "                    d.doi_tuong_2_id   AS doi_tuong_id,\r\n" +
                  "                    initcap(d.ho_ten) AS ho_ten,\r\n" +
                  "                    d.ma_doi_tuong,\r\n" +
                  "                    d.ngay_sinh,\r\n" +
                  "                    d.gioi_tinh,\r\n" +
                  "                    initcap(d.ten_me) AS ho_ten_me,\r\n" +
                  "                    initcap(d.ten_bo) AS ho_ten_bo,\r\n" +
                  "                    initcap(d.ten_nguoi_bao_ho) AS ho_ten_nguoi_bao_ho,\r\n" +
                  "                    d.dien_thoai_me,\r\n" +
                  "                    d.dien_thoai_bo,\r\n" +
                  "                    d.dien_thoai_nguoi_bao_ho,\r\n" +
                  "                    d.nguoi_cham_soc,\r\n" +
                  "                    d.dia_chi_dang_ky,\r\n" +
                  "                    t_dk.tentinh       AS ten_tinh_dang_ky,\r\n" +
                  "                    h2.tenhuyen        AS ten_huyen_dang_ky,\r\n" +
                  "                    x2.tenxa           AS ten_xa_dang_ky,\r\n" +
                  "                    ta2.ten_thon_ap    AS ten_thon_ap_dang_ky,\r\n" +
                  "                    dtoc.ten_dan_toc,\r\n" +
                  "                    0 AS du_bl,\r\n" +
                  "                    0 AS tcdd,\r\n" +
                  "                    0 AS tre_duoc_bao_ve_uvss,\r\n" +
                  "                    null AS ngay_bvuvss,\r\n" +
                  "                    null AS ngay_du_mui_bai_liet,\r\n" +
                  "                    null AS ngay_tiem_chung_day_du,\r\n" +
                  "                    NVL(d.ngung_theo_doi,0) as ngung_theo_doi,\r\n" +
                  "                    CASE\r\n" +
                  "                        WHEN lst.co_so_id = d.co_so_id THEN\r\n" +
                  "                            1\r\n" +
                  "                        ELSE\r\n" +
                  "                            0\r\n" +
                  "                    END quanly_vanglai,\r\n" +
                  "                    lst.vacxin_id,\r\n" +
                  "                    NVL(ls_dpt.thu_tu_mui_tiem, lst.thu_tu_mui_tiem) as  thu_tu_mui_tiem,\r\n" +
                  "                    lskn.khang_nguyen_id ,\r\n" +
                  "                    lskn.stt, \r\n" +
                  "                    lskn.vgbss_24h as vgbss_truoc_24,\r\n" +
                  "                    (case lskn.vgbss_24h\r\n" +
                  "                        when 1 then 0\r\n" +
                  "                        when 0 then 1\r\n" +
                  "                        else lskn.vgbss_24h\r\n" +
                  "                    end\r\n" +
                  "                    ) as vgbss_sau_24,\r\n" +
                  "                    vx.dpt_vgb_hib,\r\n" +
                  "                    lst.NGAY_TIEM,\r\n" +
                  "                    (\r\n" +
                  "                        Select count(*)\r\n" +
                  "                        From theo_doi_sau_tiem  st\r\n" +
                  "                        JOIN lich_su_phan_ung_sau_tiem   lsst ON st.theo_doi_sau_tiem_id = lsst.theo_doi_sau_tiem_id\r\n" +
                  "                                                                AND 0 = lsst.is_active\r\n" +
                  "                                                                AND lsst.ngay_phan_ung >= to_date(:tu_ngay, 'DD/MM/YYYY')\r\n" +
                  "                                                                AND lsst.ngay_phan_ung < ( to_date(:toi_ngay, 'DD/MM/YYYY') + 1 )\r\n" +
                  "                        JOIN phan_ung_sau_tiem                pu ON lsst.phan_ung_id = pu.phan_ung_sau_tiem_id\r\n" +
                  "                                                      AND 0 = pu.is_active\r\n" +
                  "        \r\n" +
                  "                        WHERE lst.ke_hoach_tiem_id = st.ke_hoach_tiem_id\r\n" +
                  "                              AND lst.doi_tuong_id = st.doi_tuong_id\r\n" +
                  "                              AND st.is_active = 0\r\n" +
                  "                              AND pu.phan_ung_cha_id = 2\r\n" +
                  "                    ) as so_pu_nhe,\r\n" +
                  "                    (\r\n" +
                  "                        Select count(*)\r\n" +
                  "                        From theo_doi_sau_tiem  st\r\n" +
                  "                        JOIN lich_su_phan_ung_sau_tiem   lsst ON st.theo_doi_sau_tiem_id = lsst.theo_doi_sau_tiem_id\r\n" +
                  "                                                                AND 0 = lsst.is_active\r\n" +
                  "                                                                AND lsst.ngay_phan_ung >= to_date(:tu_ngay, 'DD/MM/YYYY')\r\n" +
                  "                                                                AND lsst.ngay_phan_ung < ( to_date(:toi_ngay, 'DD/MM/YYYY') + 1 )\r\n" +
                  "                        JOIN phan_ung_sau_tiem                pu ON lsst.phan_ung_id = pu.phan_ung_sau_tiem_id\r\n" +
                  "                                                      AND 0 = pu.is_active\r\n" +
                  "        \r\n" +
                  "                        WHERE lst.ke_hoach_tiem_id = st.ke_hoach_tiem_id\r\n" +
                  "                              AND lst.doi_tuong_id = st.doi_tuong_id\r\n" +
                  "                              AND st.is_active = 0\r\n" +
                  "                              AND pu.phan_ung_cha_id = 3\r\n" +
                  "                    ) as so_pu_nang,\r\n" +
                  "                    d.is_active\r\n" +
                  "                FROM\r\n" +
                  "                    doi_tuong_2                      d\r\n" +
                  "                    JOIN lich_su_tiem_2              lst ON d.doi_tuong_2_id = lst.doi_tuong_id\r\n" +
                  "                    JOIN cs_temp                          cs ON lst.co_so_id = cs.coso_id ";
            // This condition joins the ON clause of the cs_temp inner join, so it narrows the rows
            // just as a WHERE would. Value 1 keeps doses given at the facility stored in
            // dt_co_so_id, value 2 keeps doses given elsewhere, and any other value keeps both.
            if (searchBO.LOAI_TY_LE == 1)
            {
                string_sql += " AND lst.co_so_id = lst.dt_co_so_id ";
            }
            else if (searchBO.LOAI_TY_LE == 2)
            {
                string_sql += "  AND lst.co_so_id != lst.dt_co_so_id ";
            }
            // lich_su_tiem_khang_nguyen is an inner join, so a dose produces one row per antigen
            // record. A dose with no antigen record disappears. The WHERE keeps active doses with
            // trang_thai_mui_tiem 2, given with an active vaccine flagged tcmr = 1, between
            // TU_NGAY and TOI_NGAY. Adding 1 day to TOI_NGAY takes in every time on the last day,
            // up to but not including the next midnight.
            string_sql += " JOIN vacxin_2                         vx ON lst.vacxin_id = vx.vacxin_id\r\n" +
                  "                    JOIN lich_su_tiem_khang_nguyen   lskn ON lskn.lich_su_tiem_id = lst.lich_su_tiem_id\r\n" +
                  "                    LEFT JOIN tinh                             t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id\r\n" +
                  "                    LEFT JOIN huyen                            h2 ON d.huyen_dang_ky_id = h2.huyen_id\r\n" +
                  "                    LEFT JOIN xa                               x2 ON d.xa_dang_ky_id = x2.xa_id\r\n" +
                  "                    LEFT JOIN thon_ap                          ta2 ON d.thon_ap_dang_ky_id = ta2.thon_ap_id\r\n" +
                  "                    LEFT JOIN dan_toc                          dtoc ON d.dan_toc_id = dtoc.dan_toc_id\r\n" +
                  "                    LEFT JOIN lich_su_dpt_vgb_hib              ls_dpt ON lst.lich_su_tiem_id = ls_dpt.lich_su_tiem_id\r\n" +
                  "            --      LEFT JOIN theo_doi_sau_tiem                st ON lst.ke_hoach_tiem_id = st.ke_hoach_tiem_id\r\n" +
                  "            --                                        AND lst.doi_tuong_id = st.doi_tuong_id\r\n" +
                  "            --                                        AND st.is_active = 0\r\n" +
                  "            --      LEFT JOIN lich_su_phan_ung_sau_tiem        lsst ON st.theo_doi_sau_tiem_id = lsst.theo_doi_sau_tiem_id\r\n" +
                  "            --                                                  AND 0 = lsst.is_active\r\n" +
                  "            --                                                  AND lsst.ngay_phan_ung >= to_date(:TU_NGAY, 'DD/MM/YYYY')\r\n" +
                  "            --                                                  AND lsst.ngay_phan_ung < ( to_date(:TOI_NGAY, 'DD/MM/YYYY') + 1 )\r\n" +
                  "            --      LEFT JOIN phan_ung_sau_tiem                pu ON lsst.phan_ung_id = pu.phan_ung_sau_tiem_id\r\n" +
                  "            --                                        AND 0 = pu.is_active\r\n" +
                  "                WHERE\r\n" +
                  "                    lst.is_active = 0\r\n" +
                  "                    AND lst.trang_thai_mui_tiem = 2\r\n" +
                  "                    AND vx.tcmr = 1\r\n" +
                  "                    AND lst.ngay_tiem >= to_date(:TU_NGAY, 'DD/MM/YYYY')\r\n" +
                  "                    AND lst.ngay_tiem < to_date(:TOI_NGAY, 'DD/MM/YYYY') + 1 \r\n" +
                  "                    AND vx.is_active = 0\r\n" +
                  "                ";
            // LOAI_BAO_CAO picks HINH_THUC_TIEM_CHUNG 1, 2 or 3. Any other value accepts all
            // three. Form 1 also requires a birth year of at least P_NAM minus 1.
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                // With YEAR set to N, this keeps form-1 doses only for children born in year N-1
                // or later.
                string_sql += " AND lst.HINH_THUC_TIEM_CHUNG  = 1 AND EXTRACT (YEAR FROM d.NGAY_SINH) >= " + ":P_NAM - 1   ";
            }
            else if (searchBO.LOAI_BAO_CAO == 2)
            {
                string_sql += " AND lst.HINH_THUC_TIEM_CHUNG  = 2 ";
            }
            else if (searchBO.LOAI_BAO_CAO == 3)
            {
                string_sql += " AND lst.HINH_THUC_TIEM_CHUNG  = 3 ";
            }
            else
            {
                // Forms 2 and 3 pass without an age limit. Form 1 keeps the same birth-year
                // condition as LOAI_BAO_CAO 1.
                string_sql += " AND ( (lst.HINH_THUC_TIEM_CHUNG = 3 ) or (lst.HINH_THUC_TIEM_CHUNG = 2 ) or (lst.HINH_THUC_TIEM_CHUNG = 1 AND EXTRACT (YEAR FROM d.NGAY_SINH) >= " + ":P_NAM - 1   ))  ";
            }
            // Second half: one status row per active child who is still followed, whose own
            // co_so_id is in cs_temp, and who was born in P_NAM-1 or later, when at least one of
            // ngay_tiem_chung_day_du, ngay_du_mui_bai_liet or ngay_bvuvss falls in the range.
            // UNION ALL needs the same column count and order as the first half. The dose columns
            // are therefore filled with 0 or null, and quanly_vanglai is fixed at 1. This half
            // ignores LOAI_TY_LE and LOAI_BAO_CAO.
            string_sql += "\r\n" +
                  "            UNION ALL\r\n" +
                  "                SELECT\r\n" +
                  "                    d.doi_tuong_2_id   AS doi_tuong_id,\r\n" +
                  "                    initcap(d.ho_ten) AS ho_ten,\r\n" +
                  "                    d.ma_doi_tuong,\r\n" +
                  "                    d.ngay_sinh,\r\n" +
                  "                    d.gioi_tinh,\r\n" +
                  "                    initcap(d.ten_me) AS ho_ten_me,\r\n" +
                  "                    initcap(d.ten_bo) AS ho_ten_bo,\r\n" +
                  "                    initcap(d.ten_nguoi_bao_ho) AS ho_ten_nguoi_bao_ho,\r\n" +
                  "                    d.dien_thoai_me,\r\n" +
                  "                    d.dien_thoai_bo,\r\n" +
                  "                    d.dien_thoai_nguoi_bao_ho,\r\n" +
                  "                    d.nguoi_cham_soc,\r\n" +
                  "                    d.dia_chi_dang_ky,\r\n" +
                  "                    t_dk.tentinh       AS ten_tinh_dang_ky,\r\n" +
                  "                    h2.tenhuyen        AS ten_huyen_dang_ky,\r\n" +
                  "                    x2.tenxa           AS ten_xa_dang_ky,\r\n" +
                  "                    ta2.ten_thon_ap    AS ten_thon_ap_dang_ky,\r\n" +
                  "                    dtoc.ten_dan_toc,\r\n" +
                  "                    d.du_mui_bai_liet as du_bl,\r\n" +
                  "                    d.tiem_chung_day_du as tcdd,\r\n" +
                  "                    d.tre_duoc_bao_ve_uvss,\r\n" +
                  "                    d.ngay_bvuvss,\r\n" +
                  "                    d.ngay_du_mui_bai_liet,\r\n" +
                  "                    d.ngay_tiem_chung_day_du,\r\n" +
                  "                    nvl(d.ngung_theo_doi, 0) as ngung_theo_doi,\r\n" +
                  "                    1 as quanly_vanglai,\r\n" +
                  "                    0 as vacxin_id,\r\n" +
                  "                    0 as thu_tu_mui_tiem,\r\n" +
                  "                    0 as khang_nguyen_id,\r\n" +
                  "                    0 as stt,\r\n" +
                  "                    0 as vgbss_truoc_24,\r\n" +
                  "                    0 as vgbss_sau_24,\r\n" +
                  "                    0 as dpt_vgb_hib,\r\n" +
                  "                    null as ngay_tiem,\r\n" +
                  "                    0 as so_pu_nhe,\r\n" +
                  "                    0 as so_pu_nang,\r\n" +
                  "                    d.is_active\r\n" +
                  "\r\n" +
                  "                FROM\r\n" +
                  "                    doi_tuong_2   d\r\n" +
                  "                    JOIN cs_temp       cs ON d.co_so_id = cs.coso_id\r\n" +
                  "                    LEFT JOIN tinh          t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id\r\n" +
                  "                    LEFT JOIN huyen         h2 ON d.huyen_dang_ky_id = h2.huyen_id\r\n" +
                  "                    LEFT JOIN xa            x2 ON d.xa_dang_ky_id = x2.xa_id\r\n" +
                  "                    LEFT JOIN thon_ap       ta2 ON d.thon_ap_dang_ky_id = ta2.thon_ap_id\r\n" +
                  "                    LEFT JOIN dan_toc       dtoc ON d.dan_toc_id = dtoc.dan_toc_id\r\n" +
                  "                WHERE\r\n" +
                  "                    d.is_active = 0\r\n" +
                  "                    AND nvl(d.ngung_theo_doi, 0) = 0\r\n" +
                  "                    AND EXTRACT(YEAR FROM d.ngay_sinh) >= :p_nam - 1\r\n" +
                  "                    AND (( d.ngay_tiem_chung_day_du >= to_date(:tu_ngay, 'DD/MM/YYYY')\r\n" +
                  "                          AND d.ngay_tiem_chung_day_du < to_date(:toi_ngay, 'DD/MM/YYYY') + 1 )\r\n" +
                  "                    OR ( d.ngay_du_mui_bai_liet >= to_date(:tu_ngay, 'DD/MM/YYYY')\r\n" +
                  "                         AND d.ngay_du_mui_bai_liet < to_date(:toi_ngay, 'DD/MM/YYYY') + 1 )\r\n" +
                  "                    OR ( d.ngay_bvuvss >= to_date(:tu_ngay, 'DD/MM/YYYY')\r\n" +
                  "                         AND d.ngay_bvuvss < to_date(:toi_ngay, 'DD/MM/YYYY') + 1 )) \r\n" +
                  "            ";
            // Every parameter is added whatever CAP_ID is. The SQL text only names those that its
            // chosen branches placed in it. TU_NGAY and TOI_NGAY are passed as given, and to_date
            // in the SQL parses them as DD/MM/YYYY.
            var dyParams = new DynamicParameters();
            dyParams.Add("P_XA_ID", searchBO.XA_ID);
            dyParams.Add("TU_NGAY", searchBO.TU_NGAY);
            dyParams.Add("TOI_NGAY", searchBO.TOI_NGAY);
            dyParams.Add("P_NAM", searchBO.YEAR);

            dyParams.Add("P_TINH_ID", searchBO.TINH_ID);
            dyParams.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            dyParams.Add("P_VUNG_MIEN_ID", searchBO.VUNG_MIEN_ID);
            // Filled with one entry per group, in the order in which each group's first row is
            // returned, since GroupBy keeps first-appearance order. The SQL has no ORDER BY.
            var result = new List<DanhSachDoiTuongBC0203>();

            // Rows are merged per child by value, not by doi_tuong_id. Two children whose
            // displayed fields all match fall into one group. Rows of one child with
            // quanly_vanglai 0 and 1 stay in one entry, which takes the highest value.
            foreach (var group in Query<DanhSachDoiTuongBC0203>(string_sql, dyParams).ToList()
                .GroupBy(z => new { z.ho_ten, z.ma_doi_tuong, z.ngay_sinh, z.gioi_tinh, z.ho_ten_me, z.ho_ten_bo, z.ho_ten_nguoi_bao_ho, z.dien_thoai_me, z.dien_thoai_bo, z.dien_thoai_nguoi_bao_ho, z.nguoi_cham_soc, z.dia_chi_dang_ky, z.ten_tinh_dang_ky, z.ten_huyen_dang_ky, z.ten_xa_dang_ky, z.ten_thon_ap_dang_ky, z.ten_dan_toc, z.ngung_theo_doi, z.is_active }))
            {
                //Tao doi tuong
                var dtuongBC0203_TH = new DanhSachDoiTuongBC0203()
                {
                    ho_ten = group.Key.ho_ten,
                    ma_doi_tuong = group.Key.ma_doi_tuong,
                    ngay_sinh = group.Key.ngay_sinh,
                    gioi_tinh = group.Key.gioi_tinh,
                    ho_ten_me = group.Key.ho_ten_me,
                    ho_ten_bo = group.Key.ho_ten_bo,
                    ho_ten_nguoi_bao_ho = group.Key.ho_ten_nguoi_bao_ho,
                    dien_thoai_nguoi_bao_ho = group.Key.dien_thoai_nguoi_bao_ho,
                    dien_thoai_me = group.Key.dien_thoai_me,
                    dien_thoai_bo = group.Key.dien_thoai_bo,
                    nguoi_cham_soc = group.Key.nguoi_cham_soc,
                    dia_chi_dang_ky = group.Key.dia_chi_dang_ky,
                    ten_tinh_dang_ky = group.Key.ten_tinh_dang_ky,
                    ten_huyen_dang_ky = group.Key.ten_huyen_dang_ky,
                    ten_xa_dang_ky = group.Key.ten_xa_dang_ky,
                    ten_thon_ap_dang_ky = group.Key.ten_thon_ap_dang_ky,
                    ten_dan_toc = group.Key.ten_dan_toc,
                    quanly_vanglai = group.Max(z => z.quanly_vanglai),
                    ngung_theo_doi = group.Key.ngung_theo_doi,
                    is_active = group.Key.is_active,
                };
                // Each row of the group is merged into the one entry. A field set by an earlier
                // row is overwritten by a later row that sets it again. Which value survives
                // therefore depends on the row order the database returns.
                foreach (var itemDetail in group)
                {
                    // Only second-half rows can have tcdd 1; first-half rows carry 0. Dapper fills
                    // TCDD from the tcdd column because it matches names without regard to case.
                    if (itemDetail.TCDD == 1)
                    {
                        dtuongBC0203_TH.TCDD = itemDetail.TCDD;
                        dtuongBC0203_TH.ngay_tiem_chung_day_du = itemDetail.ngay_tiem_chung_day_du;
                    }
                    // The polio completion flag and its date are taken together from the row that
                    // reports du_bl 1.
                    if (itemDetail.du_bl == 1)
                    {
                        dtuongBC0203_TH.du_bl = itemDetail.du_bl;
                        dtuongBC0203_TH.ngay_du_mui_bai_liet = itemDetail.ngay_du_mui_bai_liet;
                    }
                    // The uvss flag is copied only with a non-null ngay_bvuvss. A row with the
                    // flag set but no date leaves the entry unchanged.
                    if (itemDetail.tre_duoc_bao_ve_uvss == 1)
                    {
                        if (itemDetail.ngay_bvuvss != null)
                        {
                            dtuongBC0203_TH.tre_duoc_bao_ve_uvss = itemDetail.tre_duoc_bao_ve_uvss;
                            dtuongBC0203_TH.ngay_bvuvss = itemDetail.ngay_bvuvss;
                        }
                    }
                    // Counts are not summed across rows. The last row with a positive count wins:
                    // rows with 2 and then 1 leave 1.
                    if (itemDetail.so_pu_nhe > 0)
                    {
                        dtuongBC0203_TH.so_pu_nhe = itemDetail.so_pu_nhe;
                    }
                    if (itemDetail.so_pu_nang > 0)
                    {
                        dtuongBC0203_TH.so_pu_nang = itemDetail.so_pu_nang;
                    }

                    // Doses of vaccines flagged dpt_vgb_hib fill only dpt1 to dpt3 by dose order,
                    // and skip the vaccine and antigen switches below. An order outside 1 to 3
                    // sets nothing.
                    if (itemDetail.dpt_vgb_hib == 1)
                    {
                        switch (itemDetail.thu_tu_mui_tiem)
                        {
                            case 1://Mui 1 DPT-VGB-HIB
                                dtuongBC0203_TH.dpt1 = itemDetail.NGAY_TIEM;
                                break;
                            case 2://Mui 2 DPT-VGB-HIB
                                dtuongBC0203_TH.dpt2 = itemDetail.NGAY_TIEM;
                                break;
                            case 3://Mui 3 DPT-VGB-HIB
                                dtuongBC0203_TH.dpt3 = itemDetail.NGAY_TIEM;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // Second-half rows reach this branch with vacxin_id 0 and khang_nguyen_id
                        // 0, so both switches fall to default and those rows add only status
                        // fields. For a dose row, the vaccine switch and the antigen switch both
                        // run on the same row. Repeating the dose once per antigen row rewrites
                        // the same date.
                        switch (itemDetail.vacxin_id.Value)
                        {
                            case 2://BCG
                                dtuongBC0203_TH.bcg = itemDetail.NGAY_TIEM;
                                break;
                            case 4://Bai_Liet
                                switch (itemDetail.thu_tu_mui_tiem)
                                {
                                    case 1://Mui 1 Bai_Liet
                                        dtuongBC0203_TH.bl1 = itemDetail.NGAY_TIEM;
                                        break;
                                    case 2://Mui 2 Bai_Liet
                                        dtuongBC0203_TH.bl2 = itemDetail.NGAY_TIEM;
                                        break;
                                    case 3://Mui 3 Bai_Liet
                                        dtuongBC0203_TH.bl3 = itemDetail.NGAY_TIEM;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case 52://IPV
                                if (itemDetail.thu_tu_mui_tiem == 1)
                                    dtuongBC0203_TH.ipv = itemDetail.NGAY_TIEM;
                                if (itemDetail.thu_tu_mui_tiem == 2)
                                    dtuongBC0203_TH.ipv2 = itemDetail.NGAY_TIEM;
                                break;

                            default:
                                break;
                        }
                        // Antigen-based columns are filled independently of the vaccine id, so a
                        // vaccine not listed above can still set vgb24h, vgbs24h or soi through
                        // its antigen.
                        switch (itemDetail.khang_nguyen_id.Value)
                        {
                            case 3://VGB SS
                                // vgbss_sau_24 is the inverse of vgbss_truoc_24. A row with 1 sets
                                // vgb24h, a row with 0 sets vgbs24h, and any other value sets
                                // neither.
                                if (itemDetail.vgbss_truoc_24 == 1)
                                    dtuongBC0203_TH.vgb24h = itemDetail.NGAY_TIEM;
                                if (itemDetail.vgbss_sau_24 == 1)
                                    dtuongBC0203_TH.vgbs24h = itemDetail.NGAY_TIEM;
                                break;
                            case 8://Soi
                                // Only the antigen row with stt 1 fills soi. Later doses of
                                // antigen 8 are not recorded here.
                                if (itemDetail.stt == 1)
                                    dtuongBC0203_TH.soi = itemDetail.NGAY_TIEM;
                                break;
                            default:
                                break;
                        }

                    }

                }
                // The entry is added after all rows of its group are merged. Fields that no row
                // set keep their default values.
                result.Add(dtuongBC0203_TH);

            }


            // An empty query result gives an empty list rather than null.
            return result;
        }
    }
}
