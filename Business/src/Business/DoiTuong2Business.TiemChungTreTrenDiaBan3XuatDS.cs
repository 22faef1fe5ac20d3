/*
 * Builds a per-child list of vaccination dates for one facility's report by reading an Oracle
 * database through Dapper. The method first runs a query with one row per dose, filtered by a date
 * window, report type and registration area. It groups those rows so each child appears once. For
 * each row it then runs two more lookups on that child's full history and places each recognised
 * dose into a named date field. Only children with at least one recognised dose are returned, in
 * the descending birth-date order that the main query sorts by.
 */
namespace Business.Business
{
    using CommonBusiness;
    using Dapper;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    // Model.TCMR.DOI_TUONG_2
    public partial class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    {
        /// <summary>
        /// TU_NGAY and TOI_NGAY must be text in DD/MM/YYYY form, because the SQL converts them with
        /// TO_DATE using that mask; both bounds are inclusive after TRUNC removes the time of day.
        /// Errors from the main query are logged and rethrown. Errors from the two lookups inside
        /// the loops reach the caller without that logging. An empty query result gives an empty
        /// list.
        /// </summary>
        public List<SoTiemChungA2BO> LayDanhSachTiemChungTreTrenDiaBan_3_XuatDS(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // Each row is one given dose (TRANG_THAI_MUI_TIEM = 2, active, dated inside the
            // window) of a vaccine flagged tcmr = 1, given at the facility, for an active child.
            // The registration province, district and commune use inner joins, so a child lacking
            // any of them is dropped. The reaction joins can repeat a dose row once per linked
            // reaction. TCDD is 1 only when the child's flag is 1 and its completion date also
            // falls inside the same window.
            string sql = @"SELECT d.DOI_TUONG_2_ID AS DOI_TUONG_ID, INITCAP(d.HO_TEN) AS HO_TEN,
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
                                  t_dk.TENTINH  AS TEN_TINH_DANG_KY,
                                  h2.TENHUYEN AS TEN_HUYEN_DANG_KY,
                                  x2.TENXA    AS TEN_XA_DANG_KY,
                                  ta2.TEN_THON_AP AS TEN_THON_AP_DANG_KY,
                                  dtoc.TEN_DAN_TOC,
                                  (CASE WHEN d.TIEM_CHUNG_DAY_DU = 1 AND d.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL  AND (TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) then 1 else 0 end)   AS TCDD,
                                  d.ngay_tiem_chung_day_du, 
                                  d.DU_MUI_BAI_LIET,
                                  d.ngay_du_mui_bai_liet,
                                  d.SO_MUI_UVSS_ME_TIEM AS SO_MUI_UV_ME_TIEM,
                                  lst.NGAY_TIEM,
                                  lst.VACXIN_ID,
                                  vx.DPT_VGB_HIB,
                                  NVL(ls_dpt.THU_TU_MUI_TIEM, lst.THU_TU_MUI_TIEM) as THU_TU_MUI_TIEM,
                                  lst.VGBSS_24H,
                                  d.IS_ACTIVE as DA_XOA,
                                  NVL(d.NGUNG_THEO_DOI,0) as NGUNG_THEO_DOI,
                                  d.ngay_bvuvss,
                                  CASE WHEN  PHAN_UNG_SAU_TIEM.is_active = 0 then PHAN_UNG_SAU_TIEM.phan_ung_cha_id else null end phan_ung_cha_id

                                FROM DOI_TUONG_2 d
                                JOIN LICH_SU_TIEM_2 lst
                                ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                JOIN VACXIN_2 vx ON lst.VACXIN_ID = vx.VACXIN_ID
                                LEFT JOIN LICH_SU_DPT_VGB_HIB ls_dpt
                                ON lst.LICH_SU_TIEM_ID = ls_dpt.LICH_SU_TIEM_ID
                                LEFT JOIN TINH t
                                ON d.TINH_ID = t.TINH_ID
                                LEFT JOIN HUYEN h
                                ON d.HUYEN_ID = h.HUYEN_ID
                                LEFT JOIN XA x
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
                                LEFT JOIN DAN_TOC dtoc
                                ON d.DAN_TOC_ID = dtoc.DAN_TOC_ID
                                LEFT JOIN THEO_DOI_SAU_TIEM ON THEO_DOI_SAU_TIEM.theo_doi_sau_tiem_id = lst.theo_doi_sau_tiem_id
                                LEFT JOIN LICH_SU_PHAN_UNG_SAU_TIEM ON THEO_DOI_SAU_TIEM.theo_doi_sau_tiem_id = LICH_SU_PHAN_UNG_SAU_TIEM.theo_doi_sau_tiem_id 
                                LEFT JOIN PHAN_UNG_SAU_TIEM ON LICH_SU_PHAN_UNG_SAU_TIEM.phan_ung_id = PHAN_UNG_SAU_TIEM.phan_ung_sau_tiem_id
 
                                WHERE  lst.IS_ACTIVE = 0
                                AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))      
                                and vx.tcmr=1  and d.IS_ACTIVE=0 and lst.CO_SO_ID= :CO_SO_ID  
                    ";
            // Parameters are bound by name and match the :NAME placeholders. The facility ID comes
            // from the logged-in user's info, not from the search object.
            var param = new DynamicParameters();
            param.Add("CO_SO_ID", userInfo.CoSoTiemID);
            // Report type 1 keeps doses with HINH_THUC_TIEM_CHUNG = 1 for children born in YEAR -
            // 1 or later. For example, YEAR = Y keeps children born in year Y-1 or later.
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                sql += " AND lst.HINH_THUC_TIEM_CHUNG  = 1   AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1  ";
                param.Add("P_NAM", searchBO.YEAR);
            }
            else if (searchBO.LOAI_BAO_CAO == 2)
            {
                // Type 2 has no birth-year condition, so P_NAM is neither used nor bound on this
                // branch.
                sql += " AND lst.HINH_THUC_TIEM_CHUNG  = 2 ";
            }
            else
            {
                // Any other report type accepts both forms: form 2 for any child, and form 1 only
                // under the same birth-year limit as type 1.
                sql += " AND ( (lst.HINH_THUC_TIEM_CHUNG = 2 ) or (lst.HINH_THUC_TIEM_CHUNG = 1  AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1) )  ";
                param.Add("P_NAM", searchBO.YEAR);
            }
            // Both dates are used twice in the SQL, once in the TCDD expression and once in the
            // WHERE clause, so the same values bound here drive both.
            param.Add("TU_NGAY", searchBO.TU_NGAY);
            param.Add("TOI_NGAY", searchBO.TOI_NGAY);
            // Area level 4 limits by registered commune, 3 by registered district and 2 by
            // registered province. Any other level adds no area limit, leaving only the facility
            // filter.
            if (searchBO.CAP_ID == 4)
            {
                sql += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                param.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                param.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                param.Add("P_TINH_ID", searchBO.TINH_ID);
            }
            // The ORDER BY has to be appended after every optional AND clause, otherwise the SQL
            // would not parse.
            sql += " order by d.NGAY_SINH DESC";
            var result = new List<SoTiemChungA2BO>();
            // Grouping an empty list with the same anonymous key gives lst the exact group type
            // that the query result is assigned to inside the try block.
            var lst = new List<SoTiemChungA2BO>()
                      .GroupBy(z => new { z.DOI_TUONG_ID, z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_ME, z.HO_TEN_BO, z.HO_TEN_NGUOI_BAO_HO, z.DIEN_THOAI_ME, z.DIEN_THOAI_BO, z.DIEN_THOAI_NGUOI_BAO_HO, z.NGUOI_CHAM_SOC, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP, z.TEN_DAN_TOC, z.DIA_CHI_DANG_KY, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY, z.TCDD, z.SO_MUI_UV_ME_TIEM, z.DA_XOA, z.NGUNG_THEO_DOI, z.ngay_du_mui_bai_liet, z.NGAY_TIEM_CHUNG_DAY_DU, z.ngay_bvuvss })
                      .ToList();
            try
            {
                // The group key covers every child-level column, including TCDD. The
                // phan_ung_cha_id varies per dose row, so it is left out of the key and each child
                // forms a single group. GroupBy keeps
                // first-occurrence order, so the rows stay newest birth date first.
                lst = this.Query<SoTiemChungA2BO>(sql, param, commandType: System.Data.CommandType.Text)
                          .ToList()
                          .GroupBy(z => new { z.DOI_TUONG_ID, z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_ME, z.HO_TEN_BO, z.HO_TEN_NGUOI_BAO_HO, z.DIEN_THOAI_ME, z.DIEN_THOAI_BO, z.DIEN_THOAI_NGUOI_BAO_HO, z.NGUOI_CHAM_SOC, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP, z.TEN_DAN_TOC, z.DIA_CHI_DANG_KY, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY, z.TCDD, z.SO_MUI_UV_ME_TIEM, z.DA_XOA, z.NGUNG_THEO_DOI, z.ngay_du_mui_bai_liet, z.NGAY_TIEM_CHUNG_DAY_DU, z.ngay_bvuvss })
                          .ToList();
            }
            catch (Exception e)
            {
                // If the main query throws, the error is written to the console and passed on to
                // the caller.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e);
                throw;
            }

            // There is one group per child; every dose row for that child is inside dp.
            foreach (var dp in lst)
            {
                // The counter only decides, at the end, whether the child is kept. Any value above
                // zero has the same effect, so repeated increments change nothing.
                int countveccin = 0;
                // The child-level fields are copied from the group key. The dose date fields stay
                // unset until the lookups below fill them.
                var result_tmp = new SoTiemChungA2BO()
                {
                    DOI_TUONG_ID = dp.Key.DOI_TUONG_ID,
                    HO_TEN = dp.Key.HO_TEN,
                    MA_DOI_TUONG = dp.Key.MA_DOI_TUONG,
                    NGAY_SINH = dp.Key.NGAY_SINH,
                    GIOI_TINH = dp.Key.GIOI_TINH,
                    HO_TEN_ME = dp.Key.HO_TEN_ME,
                    HO_TEN_BO = dp.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = dp.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = dp.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = dp.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = dp.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = dp.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = dp.Key.DIA_CHI,
                    TEN_TINH = dp.Key.TEN_TINH,
                    TEN_HUYEN = dp.Key.TEN_HUYEN,
                    TEN_XA = dp.Key.TEN_XA,
                    TEN_THON_AP = dp.Key.TEN_THON_AP,
                    TEN_DAN_TOC = dp.Key.TEN_DAN_TOC,
                    DIA_CHI_DANG_KY = dp.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = dp.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = dp.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = dp.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = dp.Key.TEN_THON_AP_DANG_KY,
                    TCDD = dp.Key.TCDD,
                    SO_MUI_UV_ME_TIEM = dp.Key.SO_MUI_UV_ME_TIEM,
                    DA_XOA = dp.Key.DA_XOA,
                    NGUNG_THEO_DOI = dp.Key.NGUNG_THEO_DOI,
                    ngay_du_mui_bai_liet = dp.Key.ngay_du_mui_bai_liet,
                    NGAY_TIEM_CHUNG_DAY_DU = dp.Key.NGAY_TIEM_CHUNG_DAY_DU,
                    ngay_bvuvss = dp.Key.ngay_bvuvss,
                    phan_ung_cha_id = dp.Max(z => z.phan_ung_cha_id)
                };
                // Both lookups depend only on the child ID, so they run again for every dose row
                // in the group. Each repeat assigns the same dates again.
                foreach (var dps in dp)
                {
                    // A row whose VACXIN_ID is null triggers no lookup, and it adds nothing to the
                    // counter.
                    if (dps.VACXIN_ID.HasValue)
                    {
                        // This reads the child's whole DPT_VGB_HIB history without any date window
                        // or facility filter, so doses outside the report period are filled in
                        // too.
                        string sql_tmp = "Select VACXIN_ID, NGAY_TIEM, LICH_SU_TIEM_ID as MUI_TIEM_ID , THU_TU_MUI_TIEM from LICH_SU_DPT_VGB_HIB where DOI_TUONG_ID= :DOITUONGID";
                        var param_tmp = new DynamicParameters();
                        param_tmp.Add("DOITUONGID", dps.DOI_TUONG_ID);
                        foreach (var lsh in this.Query<DSMuiTiem>(sql_tmp, param_tmp, commandType: System.Data.CommandType.Text).ToList())
                        {
                            // Only dose numbers 1 to 3 are recorded. Other numbers are skipped and
                            // do not count. If a dose number appears twice, the row read later
                            // sets the field.
                            if (lsh.THU_TU_MUI_TIEM == 1)
                            {
                                result_tmp.DPT_VGB_HIB_1 = lsh.NGAY_TIEM;
                                countveccin++;
                            }
                            else if (lsh.THU_TU_MUI_TIEM == 2)
                            {
                                result_tmp.DPT_VGB_HIB_2 = lsh.NGAY_TIEM;
                                countveccin++;
                            }
                            else if (lsh.THU_TU_MUI_TIEM == 3)
                            {
                                result_tmp.DPT_VGB_HIB_3 = lsh.NGAY_TIEM;
                                countveccin++;
                            }
                        }

                        // This reads every row in LICH_SU_TIEM_2 for the child, with no status or
                        // date filter. Sorting by vaccine and then dose number means that, where
                        // several rows map to one field, the highest dose number is read last and
                        // its date remains.
                        var sqltmp = "select VACXIN_ID, NGAY_TIEM, MUI_TIEM_ID , THU_TU_MUI_TIEM, VGBSS_24H from LICH_SU_TIEM_2 WHERE doi_tuong_id= :DOITUONGID order by VACXIN_ID, thu_tu_mui_tiem";
                        var param_tmpsqltmp = new DynamicParameters();
                        param_tmpsqltmp.Add("DOITUONGID", dps.DOI_TUONG_ID);
                        foreach (var lsh in this.Query<DSMuiTiem>(sqltmp, param_tmpsqltmp, commandType: System.Data.CommandType.Text).ToList())
                        {
                            // The vaccine IDs are matched as raw numbers. Only the cases below
                            // that set a field increase the counter.
                            switch (lsh.VACXIN_ID)
                            {
                                // For vaccine 2, only dose number 1 sets BCG_NGAY_TIEM.
                                case 2:
                                    if (lsh.THU_TU_MUI_TIEM == 1)
                                    {
                                        result_tmp.BCG_NGAY_TIEM = lsh.NGAY_TIEM;
                                        countveccin++;
                                    }
                                    break;
                                // For vaccine 1, the dose number is ignored and VGBSS_24H chooses
                                // the field: 0 sets the before field, 1 sets the after field, and
                                // any other value records nothing.
                                case 1:
                                    if (lsh.VGBSS_24H == 0)
                                    {
                                        result_tmp.NGAY_VGBSS_TRUOC_24H = lsh.NGAY_TIEM;
                                        countveccin++;
                                    }
                                    else if (lsh.VGBSS_24H == 1)
                                    {
                                        result_tmp.NGAY_VGBSS_SAU_24H = lsh.NGAY_TIEM;
                                        countveccin++;
                                    }
                                    break;
                                // For vaccine 4, dose numbers 1, 2 and 3 fill OPV_1 to OPV_3.
                                // Other dose numbers are ignored.
                                case 4:
                                    if (lsh.THU_TU_MUI_TIEM == 1)
                                    {
                                        result_tmp.OPV_1 = lsh.NGAY_TIEM;
                                        countveccin++;
                                    }
                                    else if (lsh.THU_TU_MUI_TIEM == 2)
                                    {
                                        result_tmp.OPV_2 = lsh.NGAY_TIEM;
                                        countveccin++;
                                    }
                                    else if (lsh.THU_TU_MUI_TIEM == 3)
                                    {
                                        result_tmp.OPV_3 = lsh.NGAY_TIEM;
                                        countveccin++;
                                    }
                                    break;
                                // Vaccines 52, 6, 10 and 5 take no dose number into account. For
                                // example, if vaccine 6 has doses 1 and 2, SOI_1 ends up holding
                                // the date of dose 2, because that row comes last.
                                case 52:
                                    countveccin++;
                                    result_tmp.IPV = lsh.NGAY_TIEM;
                                    break;
                                case 6:
                                    result_tmp.SOI_1 = lsh.NGAY_TIEM;
                                    countveccin++;
                                    break;
                                case 10:
                                    result_tmp.MR = lsh.NGAY_TIEM;
                                    countveccin++;
                                    break;
                                case 5:
                                    result_tmp.DPT_4 = lsh.NGAY_TIEM;
                                    countveccin++;
                                    break;
                                // For vaccine 7, dose numbers 1 to 3 fill VNNB_1 to VNNB_3. Other
                                // dose numbers are ignored.
                                case 7:
                                    if (lsh.THU_TU_MUI_TIEM == 1)
                                    {
                                        result_tmp.VNNB_1 = lsh.NGAY_TIEM;
                                        countveccin++;
                                    }
                                    else if (lsh.THU_TU_MUI_TIEM == 2)
                                    {
                                        result_tmp.VNNB_2 = lsh.NGAY_TIEM;
                                        countveccin++;
                                    }
                                    else if (lsh.THU_TU_MUI_TIEM == 3)
                                    {
                                        result_tmp.VNNB_3 = lsh.NGAY_TIEM;
                                        countveccin++;
                                    }
                                    break;
                                // Vaccines 3, 8, 9 and every unlisted ID record nothing and leave
                                // the counter unchanged.
                                case 3:
                                case 8:
                                case 9:
                                default:
                                    break;
                            }
                        }
                    }
                }
                // A child is left out when neither lookup produced a recognised dose, even though
                // the main query returned rows for that child.
                if(countveccin > 0)
                result.Add(result_tmp);
            }
            // The result keeps the group order, which follows the SQL sort by birth date, newest
            // first.
            return result;
        }
    }
}
