/*
 * Loads vaccination-book data from Oracle through Dapper for a given list of child ids, and
 * returns it in two shapes. GetAllDoiTuongA21_New runs one query that yields one row per child per
 * dose. It then groups those rows back into one object per child and copies each accepted dose
 * into fixed date and status fields by vaccine and dose number, with any other vaccine collected
 * into key-based lists. GetAllDoiTuongA21_Classic runs a similar query with a few extra columns
 * and returns its rows unchanged. Both keep only children whose IS_ACTIVE is 0, sort them by birth
 * date with the newest first, and share no state, so they can be called in any order.
 */
using System.Linq;
using Model.TCMR;
using Dapper;
using System.Collections.Generic;
using Model;
using System.Web.UI;
using Newtonsoft.Json;
using Business.CommonBusiness;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        #region SoTiemChungA2

        /// <summary>
        /// Returns one SoTiemChungA2BO_Lydo per child. The per-vaccine fields are filled only from
        /// doses whose history row has IS_ACTIVE 0 and a status of 2 or 3. A child with no history,
        /// or with no qualifying dose, still gets an object, because its group exists, but those
        /// fields stay unset.
        /// </summary>
        public List<SoTiemChungA2BO_Lydo> GetAllDoiTuongA21_New(List<decimal> Lst_DoiTuong)
        {

            // Plain JOINs to the province, district and commune tables, for both the residence and
            // the registration address, drop any child whose ids don't match. Only the hamlet
            // joins are LEFT and can come back null. Only one active row in DOI_TUONG_NGUNG_THEO_DOI
            // is joined per child, so it never multiplies the dose rows.
            string sql = @"SELECT INITCAP(d.HO_TEN) AS HO_TEN,
                                  d.MA_DOI_TUONG,
                                  d.NGAY_SINH,
                                  d.GIOI_TINH,
                                  INITCAP(d.ten_me)           AS HO_TEN_ME,
                                  INITCAP(d.ten_bo)           AS HO_TEN_BO,
                                  INITCAP(d.ten_nguoi_bao_ho) AS HO_TEN_NGUOI_BAO_HO,
                                  d.DIEN_THOAI_ME DIEN_THOAI_ME,
                                  d.DIEN_THOAI_BO DIEN_THOAI_BO,
                                  d.DIEN_THOAI_NGUOI_BAO_HO DIEN_THOAI_NGUOI_BAO_HO,
                               --   CASE WHEN d.DIEN_THOAI_ME is not null THEN 'xxxxxx'|| SUBSTR(d.DIEN_THOAI_ME,7)
                               --      ELSE '' END DIEN_THOAI_ME,
                               --   CASE WHEN d.DIEN_THOAI_BO is not null THEN 'xxxxxx'|| SUBSTR(d.DIEN_THOAI_BO,7)
                               --      ELSE '' END DIEN_THOAI_BO,
                               --   CASE WHEN d.DIEN_THOAI_NGUOI_BAO_HO is not null THEN 'xxxxxx'|| SUBSTR(d.DIEN_THOAI_NGUOI_BAO_HO,7)
                               --      ELSE '' END DIEN_THOAI_NGUOI_BAO_HO,
                                  d.NGUOI_CHAM_SOC,
                                  d.DIA_CHI,
                                  t.TENTINH  AS TEN_TINH,
                                  h.TENHUYEN AS TEN_HUYEN,
                                  x.TENXA    AS TEN_XA,
                                  ta.TEN_THON_AP,
                                  d.DIA_CHI_DANG_KY,
                                  t_dk.TENTINH  AS TEN_TINH_DANG_KY,
                                  h2.TENHUYEN AS TEN_HUYEN_DANG_KY,
                                  x2.TENXA    AS TEN_XA_DANG_KY,
                                  ta2.TEN_THON_AP AS TEN_THON_AP_DANG_KY,
                                  d.TIEM_CHUNG_DAY_DU   AS TCDD,
                                  d.ngung_theo_doi,
                                  d.ngay_tiem_chung_day_du,
                                  d.du_mui_bai_liet,
                                  d.ngay_bvuvss,
                                  d.tre_duoc_bao_ve_uvss,
                                  d.SO_MUI_UVSS_ME_TIEM AS SO_MUI_UV_ME_TIEM,
                                  l.NGAY_TIEM,
                                  l.VACXIN_ID,
                                  (Case when vx.IPV = 1 then ls_ipv.THU_TU_MUI_TIEM 
                                  when vx.DPT_VGB_HIB = 1 then ls_dpt.THU_TU_MUI_TIEM
                                  else l.THU_TU_MUI_TIEM end) as THU_TU_MUI_TIEM,
                                  vx.DPT_VGB_HIB,
                                  vx.IPV,
                                  l.VGBSS_24H,
                                  l.SEO,
                                  l.TRANG_THAI_MUI_TIEM,
                                  l.IS_ACTIVE AS LICH_SU_TIEM_ACTIVE,
                                  dtntd.ly_do AS LY_DO_NGUNG_THEO_DOI
                                FROM DOI_TUONG_2 d

                                LEFT JOIN  (SELECT doi_tuong_id, ly_do, ROW_NUMBER() OVER (PARTITION BY doi_tuong_id ORDER BY ID) AS rn
                                            FROM DOI_TUONG_NGUNG_THEO_DOI WHERE TRANG_THAI = 1)  dtntd ON dtntd.doi_tuong_id = d.doi_tuong_2_id AND dtntd.rn = 1

                                LEFT JOIN LICH_SU_TIEM_2 l  ON d.DOI_TUONG_2_ID = l.DOI_TUONG_ID
                                LEFT JOIN LICH_SU_DPT_VGB_HIB ls_dpt   ON l.LICH_SU_TIEM_ID = ls_dpt.LICH_SU_TIEM_ID
                                LEFT JOIN lich_su_ipv ls_ipv
                                ON l.LICH_SU_TIEM_ID = ls_ipv.LICH_SU_TIEM_ID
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

                                WHERE d.IS_ACTIVE       =0  AND d.DOI_TUONG_2_ID IN :LST_DOI_TUONG_ID  order by d.NGAY_SINH DESC ";
            // Dapper expands the list into the IN clause as one bind variable per id and adds the
            // parentheses itself, which is why the SQL writes none around :LST_DOI_TUONG_ID.
            var _param = new DynamicParameters();
            _param.Add("LST_DOI_TUONG_ID", Lst_DoiTuong);

            // Each row pairs one child with one LICH_SU_TIEM_2 row. In the SQL CASE,
            // THU_TU_MUI_TIEM comes from lich_su_ipv when the vaccine's IPV flag is 1, otherwise
            // from LICH_SU_DPT_VGB_HIB when its DPT_VGB_HIB flag is 1, and otherwise from the
            // history row itself. A child with no history gives a single row whose dose columns
            // are null. ToList reads every row before grouping starts.
            var _query = Query<SoTiemChungA2BO_Lydo>(sql, _param).ToList();
            // Rows are grouped by the values of these per-child columns, not by DOI_TUONG_2_ID, so
            // rows fall in one group only when every listed field is equal. Anonymous-type
            // equality compares each member by value, and nulls match each other. LINQ GroupBy
            // keeps the order in which keys first appear, so the groups stay in the NGAY_SINH DESC
            // order of the query.
            var data = _query.GroupBy(z => new
            {
                z.HO_TEN,
                z.MA_DOI_TUONG,
                z.NGAY_SINH,
                z.GIOI_TINH,
                z.HO_TEN_ME,
                z.HO_TEN_BO,
                z.HO_TEN_NGUOI_BAO_HO,
                z.DIEN_THOAI_ME,
                z.DIEN_THOAI_BO,
                z.DIEN_THOAI_NGUOI_BAO_HO,
                z.NGUOI_CHAM_SOC,
                z.DIA_CHI,
                z.TEN_TINH,
                z.TEN_HUYEN,
                z.TEN_XA,
                z.TEN_THON_AP,
                z.DIA_CHI_DANG_KY,
                z.TEN_TINH_DANG_KY,
                z.TEN_HUYEN_DANG_KY,
                z.TEN_XA_DANG_KY,
                z.TEN_THON_AP_DANG_KY,
                z.TCDD,
                z.SO_MUI_UV_ME_TIEM,
                z.LY_DO_NGUNG_THEO_DOI,
                z.DU_MUI_BAI_LIET,
                z.NGAY_TIEM_CHUNG_DAY_DU,
                z.TRE_DUOC_BAO_VE_UVSS,
                z.NGAY_BVUVSS,
                z.NGUNG_THEO_DOI               
            });

            // Output list, with one entry added per group in group order.
            var rs = new List<SoTiemChungA2BO_Lydo>();
            // Created once, outside the per-child loop, and handed to every output object below.
            // All children therefore share one dictionary, and its keys are the union of every
            // other-vaccine dose key seen across all of them. Each value is null; only the keys
            // carry information.
            var dsVacxinDichVu = new Dictionary<string, int?>();
            foreach (var item in data)
            {
                // Copies the grouped per-child fields straight from the key. The dose fields are
                // filled by the inner loop.
                var o = new SoTiemChungA2BO_Lydo
                {
                    HO_TEN = item.Key.HO_TEN,
                    MA_DOI_TUONG = item.Key.MA_DOI_TUONG,
                    NGAY_SINH = item.Key.NGAY_SINH,
                    GIOI_TINH = item.Key.GIOI_TINH,
                    HO_TEN_ME = item.Key.HO_TEN_ME,
                    HO_TEN_BO = item.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = item.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = item.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = item.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = item.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = item.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = item.Key.DIA_CHI,
                    TEN_TINH = item.Key.TEN_TINH,
                    TEN_HUYEN = item.Key.TEN_HUYEN,
                    TEN_XA = item.Key.TEN_XA,
                    TEN_THON_AP = item.Key.TEN_THON_AP,
                    DIA_CHI_DANG_KY = item.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = item.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = item.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = item.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = item.Key.TEN_THON_AP_DANG_KY,
                    SO_MUI_UV_ME_TIEM = item.Key.SO_MUI_UV_ME_TIEM,
                    TCDD = item.Key.TCDD,
                    LY_DO_NGUNG_THEO_DOI = item.Key.LY_DO_NGUNG_THEO_DOI,
                    DU_MUI_BAI_LIET = item.Key.DU_MUI_BAI_LIET,
                    NGAY_TIEM_CHUNG_DAY_DU = item.Key.NGAY_TIEM_CHUNG_DAY_DU,
                    TRE_DUOC_BAO_VE_UVSS = item.Key.TRE_DUOC_BAO_VE_UVSS,
                    NGAY_BVUVSS = item.Key.NGAY_BVUVSS,
                    NGUNG_THEO_DOI = item.Key.NGUNG_THEO_DOI

                };

                // Per-child list of other-vaccine doses. Unlike the dictionary above, it is new
                // for each child.
                var dsVacxinDVDoiTuong = new List<NgayTiemDichVu>();              

                // Walks this child's dose rows in the order the query returned them. The SQL
                // orders only by NGAY_SINH, so the order within one child is not fixed. When two
                // rows target the same field, the later one wins.
                foreach (var item1 in item)
                {
                    // Only active history rows with status 2 or 3 are used. Rows from a child with
                    // no history have a null or zero status and skip the whole block.
                    if (item1.LICH_SU_TIEM_ACTIVE == 0 &&
                    (item1.TRANG_THAI_MUI_TIEM == 2 || item1.TRANG_THAI_MUI_TIEM == 3))
                    {
                        // Overwritten by each qualifying row, so it ends up holding the status of
                        // the last qualifying dose in the group.
                        o.TRANG_THAI_MUI_TIEM = item1.TRANG_THAI_MUI_TIEM;

                        // Neu vac yvien dung bo ba hoac dpt-1
                        if (item1.DPT_VGB_HIB == 1)
                        {
                            // Mui dpt dau tien
                            if (item1.THU_TU_MUI_TIEM == 1)
                            {
                                // Dose numbers here come from LICH_SU_DPT_VGB_HIB through the SQL
                                // CASE. Numbers other than 1, 2 and 3 fill nothing in this block.
                                o.DPT_VGB_HIB_1 = item1.NGAY_TIEM;
                                o.DPT_VGB_HIB_1_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                            }

                            // Mui dpt thu 2
                            else if (item1.THU_TU_MUI_TIEM == 2)
                            {
                                // Second combined-vaccine dose; a later row with number 2 replaces
                                // this date and status.
                                o.DPT_VGB_HIB_2 = item1.NGAY_TIEM;
                                o.DPT_VGB_HIB_2_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                            }

                            // Mui dpt thu 3
                            else if (item1.THU_TU_MUI_TIEM == 3)
                            {
                                // Third combined-vaccine dose; same overwrite rule as doses 1 and
                                // 2.
                                o.DPT_VGB_HIB_3 = item1.NGAY_TIEM;
                                o.DPT_VGB_HIB_3_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                            }
                        }

                        // Neu vac yvien dung ipv
                        if (item1.IPV == 1)
                        {
                            // Mui ipv dau tien
                            if (item1.THU_TU_MUI_TIEM == 1)
                            {
                                // Checked separately from the DPT_VGB_HIB block, not as an else,
                                // so a vaccine flagged both ways fills both sets. By the SQL CASE
                                // its dose number then comes from lich_su_ipv. Numbers other than
                                // 1 to 3 fill nothing here.
                                o.IPV_1 = item1.NGAY_TIEM;
                                o.IPV_1_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                            }

                            // Mui ipv thu 2
                            else if (item1.THU_TU_MUI_TIEM == 2)
                            {
                                o.IPV_2 = item1.NGAY_TIEM;
                                o.IPV_2_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                            }

                            // Mui ipv thu 3
                            else if (item1.THU_TU_MUI_TIEM == 3)
                            {
                                o.IPV_3 = item1.NGAY_TIEM;
                                o.IPV_3_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                            }
                        }

                        // Rows flagged IPV or DPT_VGB_HIB still reach this switch. Unless their
                        // VACXIN_ID matches a named case, they also fall into default and are
                        // listed as other vaccines. If VACXIN_ID is null, .Value throws
                        // InvalidOperationException and the whole call fails.
                        switch (item1.VACXIN_ID.Value)
                        {
                            // Viem gan B
                            case (short)VAC_XIN.HEP:
                                // No dose-number check for this vaccine, so every qualifying HEP
                                // row overwrites the previous one and the last row in group order
                                // is kept.
                                o.VGBSS_NGAY_TIEM = item1.NGAY_TIEM;
                                o.VGBSS_TRUOC_24H = item1.VGBSS_24H;
                                o.VGBSS_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                                break;

                            // Bcg
                            case (short)VAC_XIN.BCG:
                                // Only dose 1 is stored. Any other dose number of this vaccine is
                                // dropped silently and does not go to the default branch.
                                if (item1.THU_TU_MUI_TIEM == 1)
                                {
                                    o.BCG_NGAY_TIEM = item1.NGAY_TIEM;
                                    o.BCG_SEO = item1.SEO;
                                    o.BCG_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                                }
                                break;

                            // opv
                            case (short)VAC_XIN.OPV:
                                // Doses 1 to 3 map to fixed fields. A dose numbered 4 or higher is
                                // dropped and not listed as another vaccine.
                                if (item1.THU_TU_MUI_TIEM == 1)
                                {
                                    o.OPV_1 = item1.NGAY_TIEM;
                                    o.OPV_1_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                                }
                                else if (item1.THU_TU_MUI_TIEM == 2)
                                {
                                    o.OPV_2 = item1.NGAY_TIEM;
                                    o.OPV_2_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                                }
                                else if (item1.THU_TU_MUI_TIEM == 3)
                                {
                                    o.OPV_3 = item1.NGAY_TIEM;
                                    o.OPV_3_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                                }
                                break;

                            // soii
                            case (short)VAC_XIN.SOI:
                                // Only dose 1 is kept; later doses of this vaccine are ignored.
                                if (item1.THU_TU_MUI_TIEM == 1)
                                {
                                    o.SOI_1 = item1.NGAY_TIEM;
                                    o.SOI_1_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                                }
                                break;

                            // dpt-4
                            case (short)VAC_XIN.DPT_4:
                                // Only a dose numbered 1 fills DPT_4; other numbers are ignored.
                                if (item1.THU_TU_MUI_TIEM == 1)
                                {
                                    o.DPT_4 = item1.NGAY_TIEM;
                                    o.DPT_4_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                                }
                                break;

                            // Mr
                            case (short)VAC_XIN.MR:
                                // Only dose 1 is stored in MR and MR_TRANG_THAI.
                                if (item1.THU_TU_MUI_TIEM == 1)
                                {
                                    o.MR = item1.NGAY_TIEM;
                                    o.MR_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                                }
                                break;

                            // Vnnb
                            case (short)VAC_XIN.VNNB:
                                // Three fixed slots like OPV; numbers outside 1 to 3 are dropped.
                                if (item1.THU_TU_MUI_TIEM == 1)
                                {
                                    o.VNNB_1 = item1.NGAY_TIEM;
                                    o.VNNB_1_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                                }
                                else if (item1.THU_TU_MUI_TIEM == 2)
                                {
                                    o.VNNB_2 = item1.NGAY_TIEM;
                                    o.VNNB_2_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                                }
                                else if (item1.THU_TU_MUI_TIEM == 3)
                                {
                                    o.VNNB_3 = item1.NGAY_TIEM;
                                    o.VNNB_3_TRANG_THAI = item1.TRANG_THAI_MUI_TIEM;
                                }
                                break;

                            // vaccine dich vu khac
                            default:
                                // Key built from the vaccine id and dose number, for example
                                // VACXIN_ID 15 with THU_TU_MUI_TIEM 2 gives "15_2". A null dose
                                // number formats as empty text and gives "15_".
                                var key = $"{item1.VACXIN_ID}_{item1.THU_TU_MUI_TIEM}";
                                // Guards against Dictionary.Add throwing on a key already recorded
                                // for this or an earlier child.
                                if (!dsVacxinDichVu.ContainsKey(key))
                                {
                                    dsVacxinDichVu.Add(key, null);
                                }

                                // Records this child's own date and status under the same key. A
                                // repeated dose appears here more than once, because the list has
                                // no duplicate check.
                                dsVacxinDVDoiTuong.Add(new NgayTiemDichVu
                                {
                                    KEY = key,
                                    NGAY_TIEM = item1.NGAY_TIEM,
                                    TRANG_THAI_MUI_TIEM = item1.TRANG_THAI_MUI_TIEM
                                });
                                break;
                        }
                    }
                }
                // Assigns the shared dictionary by reference. Objects added earlier also see keys
                // found for later children, so by the time the method returns every object reports
                // the full key set.
                o.DsVacxinDichVu = dsVacxinDichVu;
                // This child's own other-vaccine doses, matched to the shared keys through KEY.
                o.DsVacxinDVDoiTuong = dsVacxinDVDoiTuong;
                // Added once per group, after all of its rows are processed.
                rs.Add(o);
            }
            // Returns an empty list when no id matches.
            return rs;
        }

        #endregion
         

        #region Danh sách chi tiết lịch sử tiêm


        
        // Danh sach doi tuongA2
        public List<SoTiemChungA2BONew> GetAllDoiTuongA21_Classic(List<decimal> Lst_DoiTuong)
        {
            // Same child, address and dose joins as GetAllDoiTuongA21_New, with ethnicity, the
            // creating facility, the creation date and a per-dose NOI_TIEM subquery added. The
            // stop-tracking reason here uses ROWNUM = 1 with no ORDER BY, so when a child has
            // several active rows, which reason is returned depends on the order Oracle reads
            // them. This differs from the ROW_NUMBER by ID used in GetAllDoiTuongA21_New.
            string sql = @"SELECT INITCAP(d.HO_TEN) AS HO_TEN,
                                  d.MA_DOI_TUONG,
                                  d.NGAY_SINH,
                                  d.GIOI_TINH,
                                  INITCAP(d.ten_me)           AS HO_TEN_ME,
                                  INITCAP(d.ten_bo)           AS HO_TEN_BO,
                                  INITCAP(d.ten_nguoi_bao_ho) AS HO_TEN_NGUOI_BAO_HO,
                                    d.DIEN_THOAI_ME DIEN_THOAI_ME,
                                    d.DIEN_THOAI_BO DIEN_THOAI_BO,
                                    d.DIEN_THOAI_NGUOI_BAO_HO DIEN_THOAI_NGUOI_BAO_HO,

                               --   CASE WHEN d.DIEN_THOAI_ME is not null THEN 'xxxxxx'|| SUBSTR(d.DIEN_THOAI_ME,7)
                               --      ELSE '' END DIEN_THOAI_ME,
                               --   CASE WHEN d.DIEN_THOAI_BO is not null THEN 'xxxxxx'|| SUBSTR(d.DIEN_THOAI_BO,7)
                               --      ELSE '' END DIEN_THOAI_BO,
                               --   CASE WHEN d.DIEN_THOAI_NGUOI_BAO_HO is not null THEN 'xxxxxx'|| SUBSTR(d.DIEN_THOAI_NGUOI_BAO_HO,7)
                               --      ELSE '' END DIEN_THOAI_NGUOI_BAO_HO,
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
                                  
                                  (Case when vx.IPV = 1 then ls_ipv.THU_TU_MUI_TIEM 
                                  when vx.DPT_VGB_HIB = 1 then ls_dpt.THU_TU_MUI_TIEM
                                  else l.THU_TU_MUI_TIEM end) as THU_TU_MUI_TIEM,
                                  vx.DPT_VGB_HIB,
                                  vx.IPV,
                                  l.VGBSS_24H,
                                  l.SEO,
                                  l.TRANG_THAI_MUI_TIEM,
                                  l.IS_ACTIVE AS LICH_SU_TIEM_ACTIVE,
                                  cs.TENCOSO as DON_VI_TAO_TRE,
                                  d.NGAY_TAO,
                                  ( SELECT TENCOSO FROM COSOTIEMCHUNG WHERE COSO_ID = l.CO_SO_ID) as NOI_TIEM,
                                  d.TIEM_CHUNG_DAY_DU,
                                  d.NGAY_TIEM_CHUNG_DAY_DU,
                                  d.DU_MUI_BAI_LIET,
                                  d.NGAY_BVUVSS,
                                  d.TRE_DUOC_BAO_VE_UVSS,
                                  d.NGUNG_THEO_DOI,
                                  (select LY_DO from DOI_TUONG_NGUNG_THEO_DOI where DOI_TUONG_ID = d.DOI_TUONG_2_ID AND TRANG_THAI = 1 AND Rownum = 1) as LY_DO_NGUNG_THEO_DOI
                                FROM DOI_TUONG_2 d
                                LEFT JOIN DAN_TOC DT ON d.DAN_TOC_ID = dt.DAN_TOC_ID
                                LEFT JOIN LICH_SU_TIEM_2 l
                                ON d.DOI_TUONG_2_ID = l.DOI_TUONG_ID
                                LEFT JOIN LICH_SU_DPT_VGB_HIB ls_dpt
                                ON l.LICH_SU_TIEM_ID = ls_dpt.LICH_SU_TIEM_ID
                                LEFT JOIN lich_su_ipv ls_ipv
                                ON l.LICH_SU_TIEM_ID = ls_ipv.LICH_SU_TIEM_ID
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
                                WHERE d.IS_ACTIVE       =0 AND d.DOI_TUONG_2_ID IN :LST_DOI_TUONG_ID  order by d.NGAY_SINH DESC ";
            var _param = new DynamicParameters();
            // Dapper expands the id list into the IN clause, the same way as in
            // GetAllDoiTuongA21_New.
            _param.Add("LST_DOI_TUONG_ID", Lst_DoiTuong);

            // Rows are returned as read, one per child per dose history row. There is no grouping
            // and no filter on IS_ACTIVE or status of the dose rows, so inactive doses and every
            // status appear, and callers must do their own grouping.
            var _query = Query<SoTiemChungA2BONew>(sql, _param).ToList();
            return _query;
        }


        #endregion
    }
}
