/*
 * Builds a tetanus vaccination register of female subjects as one row per person with up to five
 * dose slots. Two SQL branches pick the women: those aged 15 or older, and those under 15 who have
 * a pregnancy history. Each branch also carries the latest pregnancy date, and both take the
 * caller's search filter. The outer query joins the combined set to address names, qualifying dose
 * records and the pregnancy linked to each dose. The flat rows are then grouped per person in
 * memory, and each dose fills the slot for its dose number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using Business.CommonBusiness;
using NiisCore;
using AutoMapper;
using NPOI.SS.Util;
using Dapper;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns people in birth-date order, youngest first, each with dose dates, statuses and,
        /// where computable, months between pregnancy and dose. Everyone who passes both branches'
        /// filters and has registered province, district and commune rows is included, even with no
        /// qualifying dose.
        /// </summary>
        public List<SoTiemUonVanA23PhuNuBO> GetAllDoiTuongA23PhuNuTiemVacXinUonVan(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            // One parameter bag is shared by both branches, so the SQL fragments that
            // BuildQueryBySearchCondition appends to each branch bind against the same
            // DynamicParameters object.
            DynamicParameters parameters = new DynamicParameters();
            // First branch: active women (GIOI_TINH = 1) whose 15th birthday is today or earlier.
            // The check is today minus (birth date + 180 months) ≥ 0, so someone born exactly 15
            // years ago gives 0 and is kept, while one day short gives −1 and drops to the second
            // branch. The LEFT JOIN keeps women with no pregnancy rows, and MAX picks the latest
            // pregnancy date among rows with TRANG_THAI = 1.
            var query_1 = @"SELECT d.DOI_TUONG_2_ID,
                                               d.HO_TEN,
                                               d.MA_DOI_TUONG,
                                               d.NGAY_SINH,
                                               d.SO_DIEN_THOAI,
                                               d.GIOI_TINH,
                                               d.DIA_CHI,
                                               d.DAN_TOC_ID,
                                               d.TINH_ID,
                                               d.HUYEN_ID,
                                               d.XA_ID,
                                               d.THON_AP_ID,
                                               d.DIA_CHI_DANG_KY,
                                               d.TINH_DANG_KY_ID,
                                               d.HUYEN_DANG_KY_ID,
                                               d.XA_DANG_KY_ID,
                                               d.THON_AP_DANG_KY_ID,
                                               d.TIEM_CHUNG_DAY_DU,
                                               MAX(lsmt3.NGAY_MANG_THAI) AS NGAY_MANG_THAI
                                          FROM doi_tuong_2 d
                                               JOIN tinh t ON d.tinh_id = t.tinh_id
                                               JOIN tinh t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id
                                               LEFT JOIN LICH_SU_MANG_THAI lsmt3
                                                  ON (    lsmt3.IS_ACTIVE = 0
                                                      AND d.DOI_TUONG_2_ID = lsmt3.DOI_TUONG_ID
                                                      AND lsmt3.TRANG_THAI = 1)
                                         WHERE     d.IS_ACTIVE = 0 AND d.GIOI_TINH = 1
                                               AND (  TRUNC (SYSDATE)
                                                    - ADD_MONTHS (TRUNC (d.ngay_sinh), 12 * 15) >= 0)";
            // The search condition must come right after the WHERE clause and before GROUP BY. The
            // GROUP BY lists every selected non-aggregate column, so each person collapses to one
            // row carrying the MAX pregnancy date.
            query_1 += BuildQueryBySearchCondition(searchBO, parameters, userInfo) + @" GROUP BY d.DOI_TUONG_2_ID,
                                       d.HO_TEN,
                                       d.MA_DOI_TUONG,
                                       d.NGAY_SINH,
                                       d.SO_DIEN_THOAI,
                                       d.GIOI_TINH,
                                       d.DIA_CHI,
                                       d.DAN_TOC_ID,
                                       d.TINH_ID,
                                       d.HUYEN_ID,
                                       d.XA_ID,
                                       d.THON_AP_ID,
                                       d.DIA_CHI_DANG_KY,
                                       d.TINH_DANG_KY_ID,
                                       d.HUYEN_DANG_KY_ID,
                                       d.XA_DANG_KY_ID,
                                       d.THON_AP_DANG_KY_ID,
                                       d.TIEM_CHUNG_DAY_DU";

            // Second branch: women under 15, the opposite of the first branch's age test, so the
            // two sets never overlap and UNION ALL cannot list a person twice. An under-15 woman
            // qualifies only if some active pregnancy row exists for her. The EXISTS does not
            // check TRANG_THAI, so she can qualify and still get a null latest pregnancy date from
            // the joined rows.
            var query_2 = @"SELECT d.DOI_TUONG_2_ID,
                                                               d.HO_TEN,
                                                               d.MA_DOI_TUONG,
                                                               d.NGAY_SINH,
                                                               d.SO_DIEN_THOAI,
                                                               d.GIOI_TINH,
                                                               d.DIA_CHI,
                                                               d.DAN_TOC_ID,
                                                               d.TINH_ID,
                                                               d.HUYEN_ID,
                                                               d.XA_ID,
                                                               d.THON_AP_ID,
                                                               d.DIA_CHI_DANG_KY,
                                                               d.TINH_DANG_KY_ID,
                                                               d.HUYEN_DANG_KY_ID,
                                                               d.XA_DANG_KY_ID,
                                                               d.THON_AP_DANG_KY_ID,
                                                               d.TIEM_CHUNG_DAY_DU,
                                                               MAX (lsmt3.NGAY_MANG_THAI) AS NGAY_MANG_THAI
                                                          FROM doi_tuong_2 d
                                                               JOIN tinh t ON d.tinh_id = t.tinh_id
                                                               JOIN tinh t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id
                                                               LEFT JOIN LICH_SU_MANG_THAI lsmt3
                                                                  ON (    lsmt3.IS_ACTIVE = 0
                                                                      AND d.DOI_TUONG_2_ID = lsmt3.DOI_TUONG_ID
                                                                      AND lsmt3.TRANG_THAI = 1)
                                                         WHERE     d.IS_ACTIVE = 0 AND d.GIOI_TINH = 1
                                                               AND ( (      TRUNC (SYSDATE)
                                                                          - ADD_MONTHS (TRUNC (d.ngay_sinh), 12 * 15) < 0
                                                                      AND EXISTS
                                                                             (SELECT lich_su_mang_thai_id
                                                                                FROM lich_su_mang_thai
                                                                               WHERE     doi_tuong_id = d.doi_tuong_2_id
                                                                                     AND is_active = 0)))";

            // Same filter and grouping as the first branch, appended to this branch so both halves
            // of the union are narrowed identically.
            query_2 += BuildQueryBySearchCondition(searchBO, parameters, userInfo) + @" GROUP BY d.DOI_TUONG_2_ID,
                                                                           d.HO_TEN,
                                                                           d.MA_DOI_TUONG,
                                                                           d.NGAY_SINH,
                                                                           d.SO_DIEN_THOAI,
                                                                           d.GIOI_TINH,
                                                                           d.DIA_CHI,
                                                                           d.DAN_TOC_ID,
                                                                           d.TINH_ID,
                                                                           d.HUYEN_ID,
                                                                           d.XA_ID,
                                                                           d.THON_AP_ID,
                                                                           d.DIA_CHI_DANG_KY,
                                                                           d.TINH_DANG_KY_ID,
                                                                           d.HUYEN_DANG_KY_ID,
                                                                           d.XA_DANG_KY_ID,
                                                                           d.THON_AP_DANG_KY_ID,
                                                                           d.TIEM_CHUNG_DAY_DU";

            // Outer query: one row per person per qualifying dose (status 2 or 3, dose number
            // present). The LEFT JOIN keeps people with no such dose as a single row with null
            // dose columns. TINH_TRANG_MANG_THAI is 1 while the latest pregnancy date plus 10
            // months has not passed. For example, a pregnancy date 3 months ago gives 1, and 11
            // months ago gives null. The inner joins to province, district and commune drop anyone
            // whose registered IDs match no row there. The pregnancy join goes through the dose's
            // own LICH_SU_MANG_THAI_ID, so LAN_MANG_THAI and NGAY_MANG_THAI on a row belong to the
            // pregnancy linked to that dose, not the latest one.
            var query = @"SELECT d.DOI_TUONG_2_ID DOI_TUONG_ID,
                                 INITCAP (d.HO_TEN) AS HO_TEN,
                                 d.MA_DOI_TUONG,
                                 d.NGAY_SINH,
                                 d.SO_DIEN_THOAI,
                                 d.GIOI_TINH,
                                 dt.TEN_DAN_TOC DAN_TOC,
                                 d.DIA_CHI_DANG_KY as DIA_CHI,
                                 t_dk.TENTINH AS TEN_TINH,
                                 h2.TENHUYEN AS TEN_HUYEN,
                                 x2.TENXA AS TEN_XA,
                                 ta2.TEN_THON_AP AS TEN_THON_AP,
                                 d.TIEM_CHUNG_DAY_DU AS TCDD,
                                 l.NGAY_TIEM,
                                 l.VACXIN_ID,
                                 l.SO_MUI_UV SO_MUI_UV,
                                 l.TRANG_THAI_MUI_TIEM,
                                 lsmt.LAN_MANG_THAI,
                                 lsmt.NGAY_MANG_THAI,
                                 (CASE
                                     WHEN ADD_MONTHS (d.NGAY_MANG_THAI, 10) >= TRUNC (SYSDATE) THEN 1
                                     ELSE NULL
                                  END)
                                    AS TINH_TRANG_MANG_THAI
                                FROM (" + query_1 + @" UNION ALL " + query_2 + @") d 
                                LEFT JOIN LICH_SU_TIEM_2 l
                                  ON(d.DOI_TUONG_2_ID = l.DOI_TUONG_ID
                                      AND l.IS_ACTIVE = 0
                                      AND l.TRANG_THAI_MUI_TIEM IN(2, 3)
                                      AND l.SO_MUI_UV IS NOT NULL)
                               
                               JOIN TINH t_dk ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                               JOIN HUYEN h2 ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                               JOIN XA x2 ON d.XA_DANG_KY_ID = x2.XA_ID
                               LEFT JOIN THON_AP ta2 ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID
                               LEFT JOIN DAN_TOC dt ON dt.DAN_TOC_ID = d.DAN_TOC_ID
                               LEFT JOIN LICH_SU_MANG_THAI lsmt
                                  ON(l.LICH_SU_MANG_THAI_ID = lsmt.LICH_SU_MANG_THAI_ID
                                      AND lsmt.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                                      AND lsmt.IS_ACTIVE = 0)";
            // Sorting here sets the final list order, because LINQ GroupBy yields groups in the
            // order their first row appears.
            query += " order by d.NGAY_SINH DESC";
            List<SoTiemUonVanA23PhuNuBO> lstDoiTuongSTUV = new List<SoTiemUonVanA23PhuNuBO>();
            // All rows are loaded into memory before grouping, so the result size grows with the
            // number of doses, not just the number of people.
            var xx = this.Query<SoTiemUonVanA23PhuNuBO>(query, parameters, commandType: System.Data.CommandType.Text).ToList();
            // The key holds only per-person fields, including TINH_TRANG_MANG_THAI, which comes
            // from the person-level pregnancy date and is the same on all of that person's rows.
            // Anonymous-type equality compares every member, so a person's dose rows land in one
            // group.
            var yy = xx.GroupBy(z => new
            {
                DOI_TUONG_ID = z.DOI_TUONG_ID,
                HO_TEN = z.HO_TEN,
                MA_DOI_TUONG = z.MA_DOI_TUONG,
                NGAY_SINH = z.NGAY_SINH,
                SO_DIEN_THOAI = z.SO_DIEN_THOAI,
                DIA_CHI = z.DIA_CHI,
                TEN_TINH = z.TEN_TINH,
                TEN_HUYEN = z.TEN_HUYEN,
                TEN_XA = z.TEN_XA,
                TEN_THON_AP = z.TEN_THON_AP,
                DAN_TOC = z.DAN_TOC,
                TINH_TRANG_MANG_THAI = z.TINH_TRANG_MANG_THAI,
            });
            // Each group becomes one output object, so a person appears once however many doses
            // they have.
            foreach (var y in yy)
            {
                // Identity, address and pregnancy-status fields are copied from the key. Dose
                // slots start empty and are filled only by matching rows below.
                var objSTUV = new SoTiemUonVanA23PhuNuBO()
                {
                    DOI_TUONG_ID = y.Key.DOI_TUONG_ID,
                    HO_TEN = y.Key.HO_TEN,
                    MA_DOI_TUONG = y.Key.MA_DOI_TUONG,
                    NGAY_SINH = y.Key.NGAY_SINH,
                    SO_DIEN_THOAI = y.Key.SO_DIEN_THOAI,
                    DIA_CHI = y.Key.DIA_CHI,
                    TEN_TINH = y.Key.TEN_TINH,
                    TEN_HUYEN = y.Key.TEN_HUYEN,
                    TEN_XA = y.Key.TEN_XA,
                    TEN_THON_AP = y.Key.TEN_THON_AP,
                    DAN_TOC = y.Key.DAN_TOC,
                    TINH_TRANG_MANG_THAI = y.Key.TINH_TRANG_MANG_THAI,
                };
                // Each row fills the slot named by its dose number. If two rows share a number,
                // the later row in query order overwrites the earlier. A row with no dose number,
                // from a person without qualifying doses, matches no branch and leaves every slot
                // empty.
                foreach (var z in y)
                {
                    // For every dose slot, LAN_MANG_THAI is overwritten too, so the object ends up
                    // holding the pregnancy number of the last dose row processed.
                    if (z.SO_MUI_UV == 1)
                    {
                        objSTUV.Ngay_tiem_UV_1 = z.NGAY_TIEM;
                        objSTUV.LAN_MANG_THAI = z.LAN_MANG_THAI;
                        objSTUV.TrangThai_1 = z.TRANG_THAI_MUI_TIEM;
                        // A month count is computed only when both dates exist and the dose came
                        // after the pregnancy date. A dose on or before that date leaves
                        // ThangThai_1 unset. The helper receives the dose date first, then the
                        // pregnancy date.
                        if (z.NGAY_MANG_THAI != null && z.NGAY_TIEM != null && objSTUV.Ngay_tiem_UV_1 > z.NGAY_MANG_THAI)
                        {
                            objSTUV.ThangThai_1 = LaySoThangNgayTiemNgayMangThai2((DateTime)objSTUV.Ngay_tiem_UV_1, (DateTime)z.NGAY_MANG_THAI);
                        }
                    }
                    else if (z.SO_MUI_UV == 2)
                    {
                        objSTUV.Ngay_tiem_UV_2 = z.NGAY_TIEM;
                        objSTUV.LAN_MANG_THAI = z.LAN_MANG_THAI;
                        objSTUV.TrangThai_2 = z.TRANG_THAI_MUI_TIEM;
                        // Same rule for the second dose: without a pregnancy date, or for a dose
                        // not later than it, ThangThai_2 stays unset.
                        if (z.NGAY_MANG_THAI != null && z.NGAY_TIEM != null && objSTUV.Ngay_tiem_UV_2 > z.NGAY_MANG_THAI)
                        {
                            objSTUV.ThangThai_2 = LaySoThangNgayTiemNgayMangThai2((DateTime)objSTUV.Ngay_tiem_UV_2, (DateTime)z.NGAY_MANG_THAI);
                        }

                    }
                    else if (z.SO_MUI_UV == 3)
                    {
                        objSTUV.Ngay_tiem_UV_3 = z.NGAY_TIEM;
                        objSTUV.LAN_MANG_THAI = z.LAN_MANG_THAI;
                        objSTUV.TrangThai_3 = z.TRANG_THAI_MUI_TIEM;
                        // Same rule for the third dose, writing ThangThai_3 only when the dose
                        // postdates its linked pregnancy.
                        if (z.NGAY_MANG_THAI != null && z.NGAY_TIEM != null && objSTUV.Ngay_tiem_UV_3 > z.NGAY_MANG_THAI)
                        {
                            objSTUV.ThangThai_3 = LaySoThangNgayTiemNgayMangThai2((DateTime)objSTUV.Ngay_tiem_UV_3, (DateTime)z.NGAY_MANG_THAI);
                        }
                    }
                    else if (z.SO_MUI_UV == 4)
                    {
                        objSTUV.Ngay_tiem_UV_4 = z.NGAY_TIEM;
                        objSTUV.LAN_MANG_THAI = z.LAN_MANG_THAI;
                        objSTUV.TrangThai_4 = z.TRANG_THAI_MUI_TIEM;
                        // Same rule for the fourth dose, writing ThangThai_4 only when the dose
                        // postdates its linked pregnancy.
                        if (z.NGAY_MANG_THAI != null && z.NGAY_TIEM != null && objSTUV.Ngay_tiem_UV_4 > z.NGAY_MANG_THAI)
                        {
                            objSTUV.ThangThai_4 = LaySoThangNgayTiemNgayMangThai2((DateTime)objSTUV.Ngay_tiem_UV_4, (DateTime)z.NGAY_MANG_THAI);
                        }
                    }
                    else if (z.SO_MUI_UV >= 5)
                    {
                        objSTUV.Ngay_tiem_UV_5 = z.NGAY_TIEM;
                        objSTUV.LAN_MANG_THAI = z.LAN_MANG_THAI;
                        objSTUV.TrangThai_5 = z.TRANG_THAI_MUI_TIEM;
                        if (z.NGAY_MANG_THAI != null && z.NGAY_TIEM != null && objSTUV.Ngay_tiem_UV_5 > z.NGAY_MANG_THAI)
                        {
                            objSTUV.ThangThai_5 = LaySoThangNgayTiemNgayMangThai2((DateTime)objSTUV.Ngay_tiem_UV_5, (DateTime)z.NGAY_MANG_THAI);
                        }
                    }
                }
                // Added after all of the person's rows are applied, so every slot reflects the
                // complete group.
                lstDoiTuongSTUV.Add(objSTUV);
            }
            // Returns an empty list when no person matches, never null.
            return lstDoiTuongSTUV;
        }
    }
}
