/*
 * Builds a per-child export of vaccination dates for children registered in an area. A SQL query
 * over the child, dose-history and antigen tables is assembled from the search options, run once,
 * and its rows are grouped so that each child forms one group. For each group, a second query
 * reads that child's antigen rows in STT order. A switch on antigen id and dose number then writes
 * each date into a fixed column of the output row. Query errors are written to the console and
 * rethrown, so no partial list is returned.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Model;
using Business.CommonBusiness;
using System;
using Model.TCMR;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
     

        /// <summary>
        /// Returns one row per child registered in the chosen area, with the date of each dose
        /// filled into per-vaccine columns. If the main query fails, the error is passed on to the
        /// caller.
        /// </summary>
        public List<SoTiemChungA2KhangNguyenBO> LayDanhSachTiemChungTreTrenDiaBan_2_XuatDS(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            

            // The registration province, district and commune use inner joins, so a child missing
            // any of those ids, or holding one not found in those tables, is dropped. Residence,
            // hamlet and ethnicity use left joins and yield null names when absent. Because the
            // WHERE keeps only IS_ACTIVE = 0 and NGUNG_THEO_DOI 0 or null, DA_XOA and
            // NGUNG_THEO_DOI are always 0 in the output. The query ends inside a WHERE clause, so
            // every fragment appended below starts with AND.
            string sSql = @"SELECT lstkn.DOI_TUONG_ID, INITCAP(d.HO_TEN) AS HO_TEN,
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
                                  d.TIEM_CHUNG_DAY_DU   AS TCDD,
                                  d.DU_MUI_BAI_LIET,
                                  d.SO_MUI_UVSS_ME_TIEM AS SO_MUI_UV_ME_TIEM,
                                  lstkn.NGAY_TIEM,
                                  lstkn.KHANG_NGUYEN_ID,
                                  lstkn.STT,
                                  lstkn.VGBSS_24H,
                                  lstkn.STT_VGB,
                                  d.IS_ACTIVE as DA_XOA,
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

                                WHERE lst.IS_ACTIVE = 0
                                AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                AND NVL(d.NGUNG_THEO_DOI,0) = 0 AND d.IS_ACTIVE   =0
                    ";

            // Each SQL fragment added below binds its values by name here, so a fragment and its
            // p.Add calls must change together.
            var p = new DynamicParameters();

            if (searchBO.LOAI_BAO_CAO == 1)
            {
                // The end date is pushed one day forward with a strict "<", so births at any time
                // on the last day count: 01/01/2023 to 31/12/2023 gives NGAY_SINH < 01/01/2024.
                sSql += " AND d.NGAY_SINH  >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH  < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
                p.Add("NGAYSINH_TU_NGAY", searchBO.NGAYSINH_TU_NGAY);
                p.Add("NGAYSINH_TOI_NGAY", searchBO.NGAYSINH_TOI_NGAY);
            }
            else
            {
                // This has no upper bound. For YEAR 2024 it keeps births in 2023 or any later
                // year.
                sSql += " AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 ";
                p.Add("P_NAM", searchBO.YEAR);
            }


            // These filters use the registration address, not the residence. A CAP_ID other than
            // 2, 3 or 4 adds no area filter at all.
            if (searchBO.CAP_ID == 4)
            {
                sSql += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                p.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                sSql += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                p.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                sSql += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                p.Add("P_TINH_ID", searchBO.TINH_ID);
            }
            // Any LOAI_SO_LIEU other than 1 leaves dose dates unfiltered.
            if (searchBO.LOAI_SO_LIEU == 1)
            {
                // TRUNC drops the time and BETWEEN includes both ends. With 01/03/2024 to
                // 31/03/2024, a dose at 16:00 on 31/03 counts. This only decides which dose rows,
                // and so which children, come back from the main query.
                sSql += " AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')) ";
                p.Add("TU_NGAY", searchBO.TU_NGAY);
                p.Add("TOI_NGAY", searchBO.TOI_NGAY);
            }

            // GroupBy keeps groups in the order their keys first appear, so the returned list
            // stays newest-born first.
            sSql += " order by d.NGAY_SINH DESC";

            // Grouping an empty list only gives dsQuery its anonymous grouping type, so it can be
            // declared before the try and assigned inside it. The key must match the one in the
            // try field for field, or the assignment will not compile.
            var dsQuery = new List<SoTiemChungA2KhangNguyenBO>()
                    .GroupBy(z =>  new { z.DOI_TUONG_ID, z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_ME, z.HO_TEN_BO, z.HO_TEN_NGUOI_BAO_HO, 
                              z.DIEN_THOAI_ME, z.DIEN_THOAI_BO, z.DIEN_THOAI_NGUOI_BAO_HO, z.NGUOI_CHAM_SOC, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP,
                              z.TEN_DAN_TOC, z.DIA_CHI_DANG_KY, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY, z.TCDD, z.DU_MUI_BAI_LIET, z.SO_MUI_UV_ME_TIEM, z.DA_XOA, z.NGUNG_THEO_DOI
                          });
            
            var dsSoTiem = new List<SoTiemChungA2KhangNguyenBO>();
            // Rows are loaded into a list, then grouped on every per-child column. The per-dose
            // columns (NGAY_TIEM, KHANG_NGUYEN_ID, STT, VGBSS_24H, STT_VGB) are left out of the
            // key, so all dose rows of one child fall into a single group. If any key column
            // differed between rows of the same child, that child would produce two output rows.
            // The command timeout passed is 20.
            try
            {
                // Dapper
                dsQuery = Query<SoTiemChungA2KhangNguyenBO>(sSql, p, commandTimeout: 20)
                    .ToList()
                    .GroupBy(z =>  new { z.DOI_TUONG_ID, z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_ME, z.HO_TEN_BO, z.HO_TEN_NGUOI_BAO_HO, 
                              z.DIEN_THOAI_ME, z.DIEN_THOAI_BO, z.DIEN_THOAI_NGUOI_BAO_HO, z.NGUOI_CHAM_SOC, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP,
                              z.TEN_DAN_TOC, z.DIA_CHI_DANG_KY, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY, z.TCDD, z.DU_MUI_BAI_LIET, z.SO_MUI_UV_ME_TIEM, z.DA_XOA, z.NGUNG_THEO_DOI
                          });
            }
            catch (Exception ex)
            {
                // This prints the same message for any exception, not only timeouts. The bare
                // throw keeps the original stack trace.
                Console.WriteLine("Got expected SqlException due to command timeout " );
                Console.WriteLine(ex);
                throw;
            }

            // Only the key values are copied onto the new row. The per-dose values from the main
            // query are not used for the date columns; those come from the sub-query below.
            foreach (var item in dsQuery)
            {
                var addedRow = new SoTiemChungA2KhangNguyenBO();
                addedRow.DOI_TUONG_ID = item.Key.DOI_TUONG_ID;
                addedRow.HO_TEN = item.Key.HO_TEN;
                addedRow.MA_DOI_TUONG = item.Key.MA_DOI_TUONG;
                addedRow.NGAY_SINH = item.Key.NGAY_SINH;
                addedRow.GIOI_TINH = item.Key.GIOI_TINH;
                addedRow.HO_TEN_ME = item.Key.HO_TEN_ME;
                addedRow.HO_TEN_BO = item.Key.HO_TEN_BO;
                addedRow.HO_TEN_NGUOI_BAO_HO = item.Key.HO_TEN_NGUOI_BAO_HO;
                addedRow.DIEN_THOAI_NGUOI_BAO_HO = item.Key.DIEN_THOAI_NGUOI_BAO_HO;
                addedRow.DIEN_THOAI_ME = item.Key.DIEN_THOAI_ME;
                addedRow.DIEN_THOAI_BO = item.Key.DIEN_THOAI_BO;
                addedRow.NGUOI_CHAM_SOC = item.Key.NGUOI_CHAM_SOC;
                addedRow.DIA_CHI = item.Key.DIA_CHI;
                addedRow.TEN_TINH = item.Key.TEN_TINH;
                addedRow.TEN_HUYEN = item.Key.TEN_HUYEN;
                addedRow.TEN_XA = item.Key.TEN_XA;
                addedRow.TEN_THON_AP = item.Key.TEN_THON_AP;
                addedRow.TEN_DAN_TOC = item.Key.TEN_DAN_TOC;
                addedRow.DIA_CHI_DANG_KY = item.Key.DIA_CHI_DANG_KY;
                addedRow.TEN_TINH_DANG_KY = item.Key.TEN_TINH_DANG_KY;
                addedRow.TEN_HUYEN_DANG_KY = item.Key.TEN_HUYEN_DANG_KY;
                addedRow.TEN_XA_DANG_KY = item.Key.TEN_XA_DANG_KY;
                addedRow.TEN_THON_AP_DANG_KY = item.Key.TEN_THON_AP_DANG_KY;
                addedRow.SO_MUI_UV_ME_TIEM = item.Key.SO_MUI_UV_ME_TIEM;
                addedRow.TCDD = item.Key.TCDD;
                addedRow.DU_MUI_BAI_LIET = item.Key.DU_MUI_BAI_LIET;
                addedRow.DA_XOA = item.Key.DA_XOA;
                addedRow.NGUNG_THEO_DOI = item.Key.NGUNG_THEO_DOI;
                // Each dose row of the group is visited, but it only triggers the sub-query. Its
                // own NGAY_TIEM and STT are not read.
                foreach (SoTiemChungA2KhangNguyenBO sku in item)
                {
                    // Rows with a null antigen id are skipped. If every row of a group is null,
                    // the child is still added with only the personal columns filled.
                    if (sku.KHANG_NGUYEN_ID != null)
                    {
                        // The sub-query reads every antigen row of the child by DOI_TUONG_ID,
                        // without the main query's IS_ACTIVE, status or dose-date filters. The
                        // date columns can therefore show doses outside the chosen date range. It
                        // runs once per non-null row with the same child id and returns the same
                        // list each time. Later passes either rewrite the same dates or leave
                        // VGBSS unchanged through ??, so the final row is the same after one pass
                        // or many.
                        string dssSQL = "select KHANG_NGUYEN_ID AS VACXIN_ID,  NGAY_TIEM,LICH_SU_TIEM_ID AS MUI_TIEM_ID ,STT AS THU_TU_MUI_TIEM, VGBSS_24H from LICH_SU_TIEM_KHANG_NGUYEN WHERE DOI_TUONG_ID= :IDDOITUONG order by STT";
                        var subPara = new DynamicParameters();
                        subPara.Add("IDDOITUONG", sku.DOI_TUONG_ID);

                        var resultSub = Query<DSMuiTiem>(dssSQL, subPara).ToList();

                        // An empty result leaves all date columns of this child unset.
                        if (resultSub != null && resultSub.Count >0)
                        {
                            foreach (DSMuiTiem muiTiem in resultSub)
                            {
                                int iVACXIN_ID = muiTiem.VACXIN_ID;
                                int iThuTuMuiTiem = muiTiem.THU_TU_MUI_TIEM;
                                // Antigen ids with no case are ignored, and a THU_TU_MUI_TIEM of 0
                                // or below matches no dose branch. Rows arrive in STT order, so
                                // when several STT values write the same column, the date from the
                                // highest STT remains.
                                switch (iVACXIN_ID)
                                {
                                    case 3:
                                        // Only the first dose of this vaccine in STT order, the
                                        // birth dose, fills VGBSS.
                                        addedRow.VGBSS = addedRow.VGBSS ?? muiTiem.NGAY_TIEM;

                                        // A VGBSS_24H other than 0 or 1 sets neither column.
                                        // Unlike VGBSS, these two columns end with the last
                                        // matching row's date, not the first.
                                        if (muiTiem.VGBSS_24H == 0)
                                        {
                                            addedRow.VGBSS_TRUOC_24H = muiTiem.NGAY_TIEM;
                                        }else if (muiTiem.VGBSS_24H == 1)
                                        {
                                            addedRow.VGBSS_SAU_24H = muiTiem.NGAY_TIEM;
                                        }

                                        if (iThuTuMuiTiem   == 1)
                                        {
                                            addedRow.VGB_1 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem == 2)
                                        {
                                            addedRow.VGB_2 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem == 3)
                                        {
                                            addedRow.VGB_3 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem > 3)
                                        {
                                            // STT 4 and STT 5 both write here, so VGB_4_PLUS ends
                                            // up with the STT 5 date.
                                            addedRow.VGB_4_PLUS = muiTiem.NGAY_TIEM;
                                        }


                                        break;
                                    // Only the first dose fills LAO, and later doses of this
                                    // antigen are ignored.
                                    case 270:
                                        if (iThuTuMuiTiem == 1)
                                        {
                                            addedRow.LAO = muiTiem.NGAY_TIEM;
                                        }

                                        break;
                                    case 5:
                                        if (iThuTuMuiTiem == 1)
                                        {
                                            addedRow.BACH_HAU_1 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem == 2)
                                        {
                                            addedRow.BACH_HAU_2 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem == 3)
                                        {
                                            addedRow.BACH_HAU_3 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem > 3)
                                        {
                                            // For doses at STT 1 to 5 with dates D1 to D5, the
                                            // columns end as D1, D2, D3 and D5, because D4 is
                                            // overwritten.
                                            addedRow.BACH_HAU_4 = muiTiem.NGAY_TIEM;
                                        }

                                        break;
                                    case 290:
                                        if (iThuTuMuiTiem == 1)
                                        {
                                            addedRow.HO_GA_1 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem == 2)
                                        {
                                            addedRow.HO_GA_2 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem == 3)
                                        {
                                            addedRow.HO_GA_3 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem > 3)
                                        {
                                            addedRow.HO_GA_4 = muiTiem.NGAY_TIEM;
                                        }

                                        break;
                                    case 291:
                                        if (iThuTuMuiTiem == 1)
                                        {
                                            addedRow.UON_VAN_1 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem == 2)
                                        {
                                            addedRow.UON_VAN_2 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem == 3)
                                        {
                                            addedRow.UON_VAN_3 = muiTiem.NGAY_TIEM;
                                        } else if (iThuTuMuiTiem >= 4)
                                        {
                                            // For an int, ">= 4" picks the same doses as "> 3" in
                                            // the neighbouring cases, and the highest STT still
                                            // wins.
                                            addedRow.UON_VAN_4 = muiTiem.NGAY_TIEM;
                                        }

                                        break;
                                    case 172:
                                        if (iThuTuMuiTiem == 1)
                                        {
                                            addedRow.HIB_1 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem == 2)
                                        {
                                            addedRow.HIB_2 = muiTiem.NGAY_TIEM;
                                        }

                                        // This is a separate if, but its range does not overlap
                                        // the branches above. Every dose from STT 3 upward writes
                                        // HIB_3, and the last one wins.
                                        if (iThuTuMuiTiem >= 3)
                                        {
                                            addedRow.HIB_3 = muiTiem.NGAY_TIEM;
                                        }

                                        break;
                                    // Doses beyond STT 3 have no column here and are dropped.
                                    case 2:
                                        if (iThuTuMuiTiem == 1)
                                        {
                                            addedRow.BAI_LIET_1 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem == 2)
                                        {
                                            addedRow.BAI_LIET_2 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem == 3)
                                        {
                                            addedRow.BAI_LIET_3 = muiTiem.NGAY_TIEM;
                                        }

                                        break;
                                    // SOI_2 keeps the date of the highest STT above 1. With doses
                                    // at STT 2 and 3, it holds the STT 3 date.
                                    case 8:
                                        if (iThuTuMuiTiem == 1)
                                        {
                                            addedRow.SOI_1 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem > 1)
                                        {
                                            addedRow.SOI_2 = muiTiem.NGAY_TIEM;
                                        }
                                        break;
                                    // This follows the same split as the case above: the first
                                    // dose goes to RUBELLA, and the highest later STT goes to
                                    // RUBELLA_2.
                                    case 176:
                                        if (iThuTuMuiTiem == 1)
                                        {
                                            addedRow.RUBELLA = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem > 1)
                                        {
                                            addedRow.RUBELLA_2 = muiTiem.NGAY_TIEM;
                                        }
                                        break;
                                    // Third and later doses all write VNNB_3, and the highest STT
                                    // remains.
                                    case 9:
                                        if (iThuTuMuiTiem == 1)
                                        {
                                            addedRow.VNNB_1 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem == 2)
                                        {
                                            addedRow.VNNB_2 = muiTiem.NGAY_TIEM;
                                        }
                                        else if (iThuTuMuiTiem > 2)
                                        {
                                            addedRow.VNNB_3 = muiTiem.NGAY_TIEM;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }

                // The row is added whether or not any date column was filled.
                dsSoTiem.Add(addedRow);
            }
            // If the main query matched nothing, this is an empty list, not null.
            return dsSoTiem;
        }

    }
}
