/*
 * Builds a report of children registered in an area who had doses given within a date range, with
 * one row per child and one date column per dose. One SQL query joins the child, their dose
 * history, each dose's KHANG_NGUYEN_ID rows and place names. It then adds an area filter picked by
 * searchBO.CAP_ID and orders by birth date. The flat rows are grouped per child in memory, and
 * each row's NGAY_TIEM is copied into a column chosen by KHANG_NGUYEN_ID and the dose number STT.
 * TCDD is computed in SQL from the same date window that filters the doses.
 */
#region Using

using Business.CommonBusiness;
using Dapper;
using System.Collections.Generic;
using System.Linq;

#endregion Using

namespace Business.Business
{
    public partial class DoiTuong2Business
    {
        #region Tiêm chủng
        /// <summary>
        /// Returns one SoTiemChungA2KhangNguyenBO per child, in newest-birth-date-first order. It
        /// returns an empty list when no dose row matches the range and area.
        /// </summary>
        public List<SoTiemChungA2KhangNguyenBO> LayDanhSachTiemChungTreTrenDiaBan_1(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // TCDD is 1 only when TIEM_CHUNG_DAY_DU is 1 and NGAY_TIEM_CHUNG_DAY_DU falls inside
            // the same window; otherwise it is 0. The registered province, district and commune
            // use inner joins, so a child lacking any of them yields no rows. Current-address
            // places, both THON_AP joins and DAN_TOC are left joins and may come back null. TRUNC
            // drops the time of day, so a dose late on TOI_NGAY still counts. Both bounds are
            // parsed as DD/MM/YYYY strings.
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
                                  t_dk.TENTINH  AS TEN_TINH_DANG_KY,
                                  h2.TENHUYEN AS TEN_HUYEN_DANG_KY,
                                  x2.TENXA    AS TEN_XA_DANG_KY,
                                  ta2.TEN_THON_AP AS TEN_THON_AP_DANG_KY,
                                  dtoc.TEN_DAN_TOC,
                                  (CASE WHEN d.TIEM_CHUNG_DAY_DU = 1 AND d.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL " +
                                 @" AND (TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) then 1 else 0 end)   AS TCDD,
                                  d.DU_MUI_BAI_LIET,
                                  d.SO_MUI_UVSS_ME_TIEM AS SO_MUI_UV_ME_TIEM,
                                  lstkn.NGAY_TIEM,
                                  lstkn.KHANG_NGUYEN_ID,
                                  lstkn.STT,
                                  lstkn.VGBSS_24H,
                                  lstkn.STT_VGB,
                                  d.IS_ACTIVE  as DA_XOA,
                                  NVL(d.NGUNG_THEO_DOI,0) as NGUNG_THEO_DOI
                                  
                                FROM DOI_TUONG_2 d
                                JOIN LICH_SU_TIEM_2 lst
                                ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn
                                ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID
                                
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

                                WHERE  lst.IS_ACTIVE = 0
                                AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                                
                               
                    ";

            // The TCDD test and the WHERE range both read these two values. The TCDD flag and the
            // dose filter therefore always share one window.
            DynamicParameters dyParam = new DynamicParameters();
            dyParam.Add("TU_NGAY", searchBO.TU_NGAY);
            dyParam.Add("TOI_NGAY", searchBO.TOI_NGAY);

            // CAP_ID 4 filters on the registered commune, 3 on the registered district and 2 on
            // the registered province. Any other value adds no area filter, so every area is
            // returned. Each clause starts with AND because it extends the WHERE already in the
            // query text.
            if (searchBO.CAP_ID == 4)   //TRAM Y TE XA
            {
                sql += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                dyParam.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                dyParam.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                dyParam.Add("P_TINH_ID", searchBO.TINH_ID);
            }

            // ORDER BY must be appended after every filter, or the AND clauses would follow it and
            // break the SQL. GroupBy keeps groups in order of first appearance, so the youngest
            // children come first.
            sql += " order by d.NGAY_SINH DESC";

            var items = new List<SoTiemChungA2KhangNguyenBO>();

            // A child with several doses comes back as several rows whose per-child columns
            // repeat. Grouping on all of them collapses those rows into one group. Two rows share
            // a group only when every listed field is equal, including MA_DOI_TUONG. A child whose
            // TCDD or other key field differed between rows would split into separate groups.
            foreach (var item in this.Query<SoTiemChungA2KhangNguyenBO>(sql, dyParam).ToList().GroupBy(z => new
            {
                z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH,
                z.HO_TEN_ME, z.HO_TEN_BO, z.HO_TEN_NGUOI_BAO_HO, 
                z.DIEN_THOAI_ME, z.DIEN_THOAI_BO, z.DIEN_THOAI_NGUOI_BAO_HO,
                z.NGUOI_CHAM_SOC, z.DIA_CHI,
                z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA,
                z.TEN_THON_AP, z.TEN_DAN_TOC, z.DIA_CHI_DANG_KY, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY,
                z.TCDD, z.DU_MUI_BAI_LIET, z.SO_MUI_UV_ME_TIEM, z.DA_XOA, z.NGUNG_THEO_DOI
            }))
            {
                // Per-child values come straight from the group key. Every dose column keeps its
                // default until a matching row below sets it, so a dose never given stays empty.
                SoTiemChungA2KhangNguyenBO obj = new SoTiemChungA2KhangNguyenBO()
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
                    TEN_DAN_TOC = item.Key.TEN_DAN_TOC,
                    DIA_CHI_DANG_KY = item.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = item.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = item.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = item.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = item.Key.TEN_THON_AP_DANG_KY,
                    SO_MUI_UV_ME_TIEM = item.Key.SO_MUI_UV_ME_TIEM,
                    TCDD = item.Key.TCDD,
                    DU_MUI_BAI_LIET = item.Key.DU_MUI_BAI_LIET,
                    DA_XOA = item.Key.DA_XOA,
                    NGUNG_THEO_DOI = item.Key.NGUNG_THEO_DOI
                };

                // Each row in the group is one dose of one KHANG_NGUYEN_ID. When two rows map to
                // the same column, the row met later overwrites the earlier date.
                foreach (var khangNguyen in item)
                {
                    // Rows without a KHANG_NGUYEN_ID are skipped and fill no column.
                    if (khangNguyen.KHANG_NGUYEN_ID.HasValue)
                    {
                        // Only the ids listed as cases fill columns; any other id falls to default
                        // and is dropped.
                        switch (khangNguyen.KHANG_NGUYEN_ID)
                        {
                            case 3: //Vieam gan B
                                // Only the earliest hepatitis B dose of the child writes VGBSS
                                // and the before/after-24h columns, as the birth dose.
                                if (khangNguyen.NGAY_TIEM == item.Where(k => k.KHANG_NGUYEN_ID == 3).Min(k => k.NGAY_TIEM))
                                {
                                    // The minimum is taken over this child's id-3 rows only. For
                                    // example, doses on day 1 and day 30 leave VGBSS at the day-1
                                    // date. Two rows sharing the earliest date would both pass the
                                    // test.
                                    obj.VGBSS = khangNguyen.NGAY_TIEM;
                                    // VGBSS_24H 0 sets the before-24h column and 1 sets the
                                    // after-24h column. A null VGBSS_24H fails both tests (null ==
                                    // 0 is false and null ?? 0 is 0), so neither is set.
                                    if (khangNguyen.VGBSS_24H == 0)
                                    {
                                        obj.VGBSS_TRUOC_24H = khangNguyen.NGAY_TIEM;
                                    }
                                    else if ((khangNguyen.VGBSS_24H ?? 0) == 1)
                                    {
                                        obj.VGBSS_SAU_24H = khangNguyen.NGAY_TIEM;
                                    }
                                }

                                // STT 1 to 3 map to VGB_1 to VGB_3, and any STT above 3 goes to
                                // VGB_4_PLUS, so STT 5 lands there too. A null STT becomes 0 and
                                // matches no branch, so that dose is not shown.
                                if ((khangNguyen.STT ?? 0) == 1)
                                {
                                    obj.VGB_1 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) == 2)
                                {
                                    obj.VGB_2 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) == 3)
                                {
                                    obj.VGB_3 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) > 3)
                                {
                                    obj.VGB_4_PLUS = khangNguyen.NGAY_TIEM;
                                }
                                break;
                            // Only the first dose is recorded for this id. Rows with any other STT
                            // are ignored.
                            case 270: //Lao
                                if ((khangNguyen.STT ?? 0) == 1)
                                {
                                    obj.LAO = khangNguyen.NGAY_TIEM;
                                }
                                break;

                            // STT 1 to 3 fill BACH_HAU_1 to BACH_HAU_3. Every later dose shares
                            // BACH_HAU_4, which keeps the last such row seen.
                            case 5://BLT
                                if ((khangNguyen.STT ?? 0) == 1)
                                {
                                    obj.BACH_HAU_1 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) == 2)
                                {
                                    obj.BACH_HAU_2 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) == 3)
                                {
                                    obj.BACH_HAU_3 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) > 3)
                                {
                                    obj.BACH_HAU_4 = khangNguyen.NGAY_TIEM;
                                }
                                break;
                            // Same layout as case 5: three numbered columns, then HO_GA_4 for STT
                            // above 3.
                            case 290: //ho ga
                                if ((khangNguyen.STT ?? 0) == 1)
                                {
                                    obj.HO_GA_1 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) == 2)
                                {
                                    obj.HO_GA_2 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) == 3)
                                {
                                    obj.HO_GA_3 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) > 3)
                                {
                                    obj.HO_GA_4 = khangNguyen.NGAY_TIEM;
                                }
                                break;
                            // For whole-number STT, >= 4 here picks the same doses as > 3 in the
                            // other cases.
                            case 291:   //UVSS
                                if ((khangNguyen.STT ?? 0) == 1)
                                {
                                    obj.UON_VAN_1 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) == 2)
                                {
                                    obj.UON_VAN_2 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) == 3)
                                {
                                    obj.UON_VAN_3 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) >= 4)
                                {
                                    obj.UON_VAN_4 = khangNguyen.NGAY_TIEM;
                                }

                                break;
                            // Only two numbered columns come before the catch-all. HIB_3 takes STT
                            // 3 and every dose after it.
                            case 172:   //hib
                                if ((khangNguyen.STT ?? 0) == 1)
                                {
                                    obj.HIB_1 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) == 2)
                                {
                                    obj.HIB_2 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) >= 3)
                                {
                                    obj.HIB_3 = khangNguyen.NGAY_TIEM;
                                }
                                break;
                            // This id has no catch-all, so a dose with STT above 3 is not shown.
                            case 2: //bai liet
                                if ((khangNguyen.STT ?? 0) == 1)
                                {
                                    obj.BAI_LIET_1 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) == 2)
                                {
                                    obj.BAI_LIET_2 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) == 3)
                                {
                                    obj.BAI_LIET_3 = khangNguyen.NGAY_TIEM;
                                }
                                break;
                            // STT 1 fills SOI_1, and STT 2 or more all share SOI_2.
                            case 8:    //Soi
                                if ((khangNguyen.STT ?? 0) == 1)
                                {
                                    obj.SOI_1 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) > 1)
                                {
                                    obj.SOI_2 = khangNguyen.NGAY_TIEM;
                                }
                                break;
                            // The two tests are separate ifs, not else-if. Because STT cannot be
                            // both 1 and above 1, at most one column is set per row.
                            case 176:   //rubella
                                if ((khangNguyen.STT ?? 0) == 1)
                                {
                                    obj.RUBELLA = khangNguyen.NGAY_TIEM;
                                }
                                if ((khangNguyen.STT ?? 0) > 1)
                                {
                                    obj.RUBELLA_2 = khangNguyen.NGAY_TIEM;
                                }
                                break;
                            // STT 1 and 2 have their own columns, and STT 3 or more share VNNB_3.
                            case 9: //VNNB
                                if ((khangNguyen.STT ?? 0) == 1)
                                {
                                    obj.VNNB_1 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) == 2)
                                {
                                    obj.VNNB_2 = khangNguyen.NGAY_TIEM;
                                }
                                else if ((khangNguyen.STT ?? 0) > 2)
                                {
                                    obj.VNNB_3 = khangNguyen.NGAY_TIEM;
                                }
                                break;
                            default: break;
                        }
                    }
                }

                // A child is added even when none of their rows hit a case. Such a child appears
                // with only the per-child fields filled.
                items.Add(obj);

            }
            // The list holds one entry per distinct group key, in the order set by the SQL ORDER
            // BY.
            return items;
        }
        #endregion Tiêm chủng
    }
}
