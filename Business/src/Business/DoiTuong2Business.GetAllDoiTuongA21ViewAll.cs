/*
 * Builds one vaccination-record object per requested subject ID. A single SQL query joins each
 * subject to its address names, ethnicity, creating facility and injection history, so it returns
 * one row per injection, or one row with empty injection columns when the history join finds
 * nothing. The rows are grouped back into subjects by their descriptive columns. Each qualifying
 * injection row is then copied into fixed date, status and place fields chosen by vaccine and dose
 * order. Vaccines without fixed fields go into a per-subject list under "vaccineId_doseOrder"
 * keys, while one dictionary of every such key is shared by all returned subjects.
 */
using AutoMapper;
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using Business.CommonBusiness;
using Dapper;
using Business.CommonHelper;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Lst_DoiTuong holds DOI_TUONG_2_ID values and is bound as a list into the IN clause. The
        /// result follows the query's birth-date order, newest first, because GroupBy keeps the
        /// order in which groups first appear.
        /// </summary>
        public List<SoTiemChungA2BONew> GetAllDoiTuongA21_ViewAll(List<decimal> Lst_DoiTuong)
        {
            // TINH, HUYEN and XA use inner joins for both the current and the registered address,
            // so a subject whose IDs match no row there is dropped from the result. History,
            // vaccine, hamlet, ethnicity and facility use left joins and only leave columns null.
            // NVL takes the dose order from LICH_SU_DPT_VGB_HIB when a matching row exists and
            // falls back to the history row's own order. The stop-tracking reason subquery uses
            // Rownum = 1, so at most one reason is read per subject.
            string sql = @"SELECT INITCAP(d.HO_TEN) AS HO_TEN,
                                  d.MA_DOI_TUONG,
                                  d.NGAY_SINH,
                                  d.GIOI_TINH,
                                  INITCAP(d.ten_me)           AS HO_TEN_ME,
                                  INITCAP(d.ten_bo)           AS HO_TEN_BO,
                                  INITCAP(d.ten_nguoi_bao_ho) AS HO_TEN_NGUOI_BAO_HO,
                                  d.DIEN_THOAI_ME,
                                  d.DIEN_THOAI_BO,
                                  d.DIEN_THOAI_NGUOI_BAO_HO,
                                  d.NGUOI_CHAM_SOC,
                                  d.DIA_CHI,
                                  t.TENTINH  AS TEN_TINH,
                                  h.TENHUYEN AS TEN_HUYEN,
                                  x.TENXA    AS TEN_XA,
                                  ta.TEN_THON_AP,
                                  d.DIA_CHI_DANG_KY,
                                  dt.TEN_DAN_TOC,
                                  t_dk.TENTINH  AS TEN_TINH_DANG_KY,
                                  h2.TENHUYEN AS TEN_HUYEN_DANG_KY,
                                  x2.TENXA    AS TEN_XA_DANG_KY,
                                  ta2.TEN_THON_AP AS TEN_THON_AP_DANG_KY,
                                  d.TIEM_CHUNG_DAY_DU   AS TCDD,
                                  d.SO_MUI_UVSS_ME_TIEM AS SO_MUI_UV_ME_TIEM,
                                  l.NGAY_TIEM,
                                  l.VACXIN_ID,
                                  NVL(ls_dpt.THU_TU_MUI_TIEM ,l.THU_TU_MUI_TIEM) as THU_TU_MUI_TIEM,
                                  vx.DPT_VGB_HIB,
                                  l.VGBSS_24H,
                                  l.SEO,
                                  l.TRANG_THAI_MUI_TIEM,
                                  l.IS_ACTIVE AS LICH_SU_TIEM_ACTIVE,
                                  cs.TENCOSO as DON_VI_TAO_TRE,
                                  d.NGAY_TAO,
                                  ( SELECT TENCOSO FROM COSOTIEMCHUNG WHERE COSO_ID = l.CO_SO_ID) as NOI_TIEM,
                                  d.TIEM_CHUNG_DAY_DU,
                                  d.NGAY_TIEM_CHUNG_DAY_DU,
                                  d.NGUNG_THEO_DOI,
                                  (select LY_DO from DOI_TUONG_NGUNG_THEO_DOI where DOI_TUONG_ID = d.DOI_TUONG_2_ID AND TRANG_THAI = 1 AND Rownum = 1) as LY_DO_NGUNG_THEO_DOI
                                FROM DOI_TUONG_2 d
                                LEFT JOIN DAN_TOC DT ON d.DAN_TOC_ID = dt.DAN_TOC_ID
                                LEFT JOIN LICH_SU_TIEM_2 l
                                ON d.DOI_TUONG_2_ID = l.DOI_TUONG_ID
                                LEFT JOIN LICH_SU_DPT_VGB_HIB ls_dpt
                                ON l.LICH_SU_TIEM_ID = ls_dpt.LICH_SU_TIEM_ID
                                LEFT JOIN VACXIN_2 vx ON l.VACXIN_ID = vx.VACXIN_ID
                                JOIN TINH t
                                ON d.TINH_ID = t.TINH_ID
                                JOIN HUYEN h
                                ON d.HUYEN_ID = h.HUYEN_ID
                                JOIN XA x
                                ON d.XA_ID = x.XA_ID
                                LEFT JOIN THON_AP ta
                                ON d.THON_AP_ID = ta.THON_AP_ID
                                JOIN TINH t_dk
                                ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                                JOIN HUYEN h2
                                ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                                JOIN XA x2
                                ON d.XA_DANG_KY_ID = x2.XA_ID
                                LEFT JOIN THON_AP ta2
                                ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID
                                LEFT JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = d.CO_SO_ID
                                WHERE d.IS_ACTIVE       =" + (short)IS_ACTIVE.ACTIVE;

            // The list is bound as a parameter rather than concatenated into the SQL text; only
            // the IS_ACTIVE constant above is appended as a literal.
            sql += " AND d.DOI_TUONG_2_ID IN :LST_DOI_TUONG_ID  order by d.NGAY_SINH DESC ";

            var param = new DynamicParameters();
            param.Add("LST_DOI_TUONG_ID", Lst_DoiTuong);

            var listresult = new List<SoTiemChungA2BONew>();

            // Each element is one joined row, so a subject with five injections appears five times
            // with identical personal columns.
            var lstDoiTuongs = Query<SoTiemChungA2BONew>(sql, param).ToList();
            // The anonymous-type key compares every listed field by value and contains no
            // injection column. Rows of one subject therefore share a key, and their injection
            // data stays inside the group. If any of these columns differed between two rows of
            // the same subject, that subject would be split into two items.
            var groups = lstDoiTuongs.GroupBy(z => new { z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_ME, z.HO_TEN_BO, z.HO_TEN_NGUOI_BAO_HO, z.DIEN_THOAI_ME, z.DIEN_THOAI_BO, z.DIEN_THOAI_NGUOI_BAO_HO, z.NGUOI_CHAM_SOC, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP, z.DIA_CHI_DANG_KY, z.TEN_DAN_TOC, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY, z.TCDD, z.SO_MUI_UV_ME_TIEM, z.DON_VI_TAO_TRE, z.NGAY_TAO, z.TIEM_CHUNG_DAY_DU, z.NGAY_TIEM_CHUNG_DAY_DU, z.NGUNG_THEO_DOI, z.LY_DO_NGUNG_THEO_DOI });
            // Created once outside the loop, so it gathers keys from every subject. Its values are
            // only ever null; the keys alone carry the information.
            var dsVxDichVu = new Dictionary<string, int?>();

            foreach (var g in groups)
            {
                // Only the group key is copied here. Vaccine fields stay at their defaults unless
                // the loop below finds a matching row.
                var item = new SoTiemChungA2BONew
                {
                
            HO_TEN = g.Key.HO_TEN
            ,
            MA_DOI_TUONG = g.Key.MA_DOI_TUONG
            ,
            NGAY_SINH = g.Key.NGAY_SINH
            ,
            GIOI_TINH = g.Key.GIOI_TINH
            ,
            HO_TEN_ME = g.Key.HO_TEN_ME
            ,
            HO_TEN_BO = g.Key.HO_TEN_BO
            ,
            HO_TEN_NGUOI_BAO_HO = g.Key.HO_TEN_NGUOI_BAO_HO
            ,
            DIEN_THOAI_NGUOI_BAO_HO = g.Key.DIEN_THOAI_NGUOI_BAO_HO
            ,
            DIEN_THOAI_ME = g.Key.DIEN_THOAI_ME
            ,
            DIEN_THOAI_BO = g.Key.DIEN_THOAI_BO
            ,
            NGUOI_CHAM_SOC = g.Key.NGUOI_CHAM_SOC
            ,
            DIA_CHI = g.Key.DIA_CHI
            ,
            TEN_TINH = g.Key.TEN_TINH
            ,
            TEN_HUYEN = g.Key.TEN_HUYEN
            ,
            TEN_XA = g.Key.TEN_XA
            ,
            TEN_THON_AP = g.Key.TEN_THON_AP
            ,
            DIA_CHI_DANG_KY = g.Key.DIA_CHI_DANG_KY
            ,
            TEN_DAN_TOC = g.Key.TEN_DAN_TOC
            ,
            TEN_TINH_DANG_KY = g.Key.TEN_TINH_DANG_KY
            ,
            TEN_HUYEN_DANG_KY = g.Key.TEN_HUYEN_DANG_KY
            ,
            TEN_XA_DANG_KY = g.Key.TEN_XA_DANG_KY
            ,
            TEN_THON_AP_DANG_KY = g.Key.TEN_THON_AP_DANG_KY
            ,
            SO_MUI_UV_ME_TIEM = g.Key.SO_MUI_UV_ME_TIEM
            ,
            TCDD = g.Key.TCDD
            ,
            DON_VI_TAO_TRE = g.Key.DON_VI_TAO_TRE
            ,
            NGAY_TAO = g.Key.NGAY_TAO
            ,
            TIEM_CHUNG_DAY_DU = g.Key.TIEM_CHUNG_DAY_DU
            ,
            NGAY_TIEM_CHUNG_DAY_DU = g.Key.NGAY_TIEM_CHUNG_DAY_DU
            ,
            NGUNG_THEO_DOI = g.Key.NGUNG_THEO_DOI
            ,
            LY_DO_NGUNG_THEO_DOI = g.Key.LY_DO_NGUNG_THEO_DOI
             };
                // One list per subject, holding the injections that have no fixed field on the
                // item.
                var dsVxDichVuDoiTuong = new List<NgayTiemDichVuNew>();
                foreach (var ls in g)
                {
                    // Only rows with this history flag equal to 0 and a status of 2 or 3 are used.
                    // A subject with no qualifying rows is still returned, with only its personal
                    // fields set.
                    if (ls.LICH_SU_TIEM_ACTIVE == 0)
                    {
                        if (ls.TRANG_THAI_MUI_TIEM == 2 || ls.TRANG_THAI_MUI_TIEM == 3)
                        {
                            // This is overwritten by every qualifying row, so the item ends with
                            // the status of the last qualifying row in its group.
                            item.TRANG_THAI_MUI_TIEM = ls.TRANG_THAI_MUI_TIEM;

                            // The combined DPT-VGB-Hib slots are chosen from the vaccine's flag,
                            // not its ID. The row still goes through the switch below. If its ID
                            // matches no case there, it is also added to the dynamic list. Dose
                            // orders outside 1 to 3 fill no slot here.
                            if (ls.DPT_VGB_HIB == 1)
                            {
                                if (ls.THU_TU_MUI_TIEM == 1)
                                {
                                    item.DPT_VGB_HIB_1 = ls.NGAY_TIEM;
                                    item.DPT_VGB_HIB_1_TRANG_THAI = ls.TRANG_THAI_MUI_TIEM;
                                    item.NOI_TIEM_DPT_VGB_Hib1 = ls.NOI_TIEM;
                                }
                                else if (ls.THU_TU_MUI_TIEM == 2)
                                {
                                    item.DPT_VGB_HIB_2 = ls.NGAY_TIEM;
                                    item.DPT_VGB_HIB_2_TRANG_THAI = ls.TRANG_THAI_MUI_TIEM;
                                    item.NOI_TIEM_DPT_VGB_Hib2 = ls.NOI_TIEM;
                                }
                                else if (ls.THU_TU_MUI_TIEM == 3)
                                {
                                    item.DPT_VGB_HIB_3 = ls.NGAY_TIEM;
                                    item.DPT_VGB_HIB_3_TRANG_THAI = ls.TRANG_THAI_MUI_TIEM;
                                    item.NOI_TIEM_DPT_VGB_Hib3 = ls.NOI_TIEM;
                                }
                            }

                            // VACXIN_ID must have a value at this point, because .Value throws on
                            // null. When two rows share a vaccine and dose order, the later row
                            // overwrites the earlier one's fields.
                            switch (ls.VACXIN_ID.Value)
                            {
                                // VGBSS has no dose-order check, so any qualifying VGBSS row fills
                                // these fields, and the last one wins.
                                case (int)Constant.VACXIN_ID.VGBSS:
                                    item.VGBSS_NGAY_TIEM = ls.NGAY_TIEM;
                                    item.VGBSS_TRUOC_24H = ls.VGBSS_24H;
                                    item.VGBSS_TRANG_THAI = ls.TRANG_THAI_MUI_TIEM;
                                    item.NOI_TIEM_VGBSS = ls.NOI_TIEM;
                                    break;
                                // BCG keeps only dose 1. Rows with other dose orders are dropped
                                // here and never reach the default branch.
                                case (int)Constant.VACXIN_ID.BCG:
                                    if (ls.THU_TU_MUI_TIEM == 1)
                                    {
                                        item.BCG_NGAY_TIEM = ls.NGAY_TIEM;
                                        item.BCG_SEO = ls.SEO;
                                        item.BCG_TRANG_THAI = ls.TRANG_THAI_MUI_TIEM;
                                        item.NOI_TIEM_BCG = ls.NOI_TIEM;
                                    }
                                    break;
                                // Doses 1 to 3 fill OPV_1 to OPV_3. Any other dose order is
                                // ignored.
                                case (int)Constant.VACXIN_ID.OPV:
                                    if (ls.THU_TU_MUI_TIEM == 1)
                                    {
                                        item.OPV_1 = ls.NGAY_TIEM;
                                        item.OPV_1_TRANG_THAI = ls.TRANG_THAI_MUI_TIEM;
                                        item.NOI_TIEM_OPV1 = ls.NOI_TIEM;
                                    }
                                    else if (ls.THU_TU_MUI_TIEM == 2)
                                    {
                                        item.OPV_2 = ls.NGAY_TIEM;
                                        item.OPV_2_TRANG_THAI = ls.TRANG_THAI_MUI_TIEM;
                                        item.NOI_TIEM_OPV2 = ls.NOI_TIEM;
                                    }
                                    else if (ls.THU_TU_MUI_TIEM == 3)
                                    {
                                        item.OPV_3 = ls.NGAY_TIEM;
                                        item.OPV_3_TRANG_THAI = ls.TRANG_THAI_MUI_TIEM;
                                        item.NOI_TIEM_OPV3 = ls.NOI_TIEM;
                                    }
                                    break;
                                // Only dose 1 is kept for this vaccine ID.
                                case (int)Constant.VACXIN_ID.SOI:
                                    if (ls.THU_TU_MUI_TIEM == 1)
                                    {
                                        item.SOI_1 = ls.NGAY_TIEM;
                                        item.SOI_1_TRANG_THAI = ls.TRANG_THAI_MUI_TIEM;
                                        item.NOI_TIEM_SOI1 = ls.NOI_TIEM;
                                    }
                                    break;
                                // Dose 1 of this vaccine ID is stored in the DPT_4 fields, not in
                                // a DPT_1 slot.
                                case (int)Constant.VACXIN_ID.DPT:
                                    if (ls.THU_TU_MUI_TIEM == 1)
                                    {
                                        item.DPT_4 = ls.NGAY_TIEM;
                                        item.DPT_4_TRANG_THAI = ls.TRANG_THAI_MUI_TIEM;
                                        item.NOI_TIEM_DPT4 = ls.NOI_TIEM;
                                    }
                                    break;
                                // Dose 1 fills the MR fields, and its place goes into
                                // NOI_TIEM_SOI2MR.
                                case (int)Constant.VACXIN_ID.MR:
                                    if (ls.THU_TU_MUI_TIEM == 1)
                                    {
                                        item.MR = ls.NGAY_TIEM;
                                        item.MR_TRANG_THAI = ls.TRANG_THAI_MUI_TIEM;
                                        item.NOI_TIEM_SOI2MR = ls.NOI_TIEM;
                                    }
                                    break;
                                // Doses 1 to 3 map to VNNB_1 to VNNB_3. Other dose orders are
                                // ignored.
                                case (int)Constant.VACXIN_ID.VNNB:
                                    if (ls.THU_TU_MUI_TIEM == 1)
                                    {
                                        item.VNNB_1 = ls.NGAY_TIEM;
                                        item.VNNB_1_TRANG_THAI = ls.TRANG_THAI_MUI_TIEM;
                                        item.NOI_TIEM_VNNB1 = ls.NOI_TIEM;
                                    }
                                    else if (ls.THU_TU_MUI_TIEM == 2)
                                    {
                                        item.VNNB_2 = ls.NGAY_TIEM;
                                        item.VNNB_2_TRANG_THAI = ls.TRANG_THAI_MUI_TIEM;
                                        item.NOI_TIEM_VNNB2 = ls.NOI_TIEM;
                                    }
                                    else if (ls.THU_TU_MUI_TIEM == 3)
                                    {
                                        item.VNNB_3 = ls.NGAY_TIEM;
                                        item.VNNB_3_TRANG_THAI = ls.TRANG_THAI_MUI_TIEM;
                                        item.NOI_TIEM_VNNB3 = ls.NOI_TIEM;
                                    }
                                    break;
                                default:

                                    // For example, VACXIN_ID 15 with dose order 2 gives "15_2". A
                                    // null dose order formats as an empty string, giving "15_".
                                    var key = string.Format("{0}_{1}", ls.VACXIN_ID, ls.THU_TU_MUI_TIEM);
                                    // Add throws on a duplicate key, and the same vaccine and dose
                                    // can occur in many subjects or rows, so the key is checked
                                    // first.
                                    if (!dsVxDichVu.ContainsKey(key))
                                    {
                                        dsVxDichVu.Add(key, null);
                                    }

                                    // Unlike the dictionary, this list keeps every row, so two
                                    // injections with the same key both appear here.
                                    dsVxDichVuDoiTuong.Add(new NgayTiemDichVuNew
                                    {
                                        KEY = key,
                                        NGAY_TIEM = ls.NGAY_TIEM,
                                        TRANG_THAI_MUI_TIEM = ls.TRANG_THAI_MUI_TIEM,
                                        NOI_TIEM = ls.NOI_TIEM
                                    });
                                    break;
                            }
                        }
                    }
                }

                // Every item gets the same dictionary instance. Keys added while later subjects
                // are processed therefore also show up on earlier items, and after the loop each
                // item exposes the full set.
                item.DsVacxinDichVu = dsVxDichVu;
                item.DsVacxinDVDoiTuong = dsVxDichVuDoiTuong;
                listresult.Add(item);

            }

            // An empty list is returned when the query yields no rows.
            return listresult;
        }
    }
}
