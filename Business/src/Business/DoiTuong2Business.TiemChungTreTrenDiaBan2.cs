/*
 * Builds a per-child register of vaccine doses for one area. A single Oracle query returns one row
 * per antigen dose of each child, limited by status, optional birth and dose date ranges, and an
 * administrative level. The rows are grouped in memory by every per-child column, so each child
 * becomes one record. That record's shared fields are copied once, and each dose date is placed in
 * a column chosen by KHANG_NGUYEN_ID and the dose number STT. The SQL text and the
 * DynamicParameters bag grow together, so each appended condition also adds the binds it names.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using AutoMapper;
using Dapper;
using System.Linq;
using Business.CommonBusiness;
using log4net.Plugin;
   
namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    {
        
        // lay tat ca danh sach tiem chung
        public List<SoTiemChungA2KhangNguyenBO> LayDanhSachTiemChungTreTrenDiaBan_2(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {

            // The history and antigen tables are inner joined, so a child appears only if at least
            // one antigen row passes the WHERE filter. TINH, HUYEN, XA and THON_AP names for
            // DIA_CHI are LEFT JOINs, so a missing name just comes back null. The registered TINH,
            // HUYEN and XA are inner joins, so a child whose registered ID has no match in its
            // lookup table is dropped. The text ends inside the WHERE clause, so the conditions
            // below can be appended with AND.
            var sql = @"SELECT INITCAP(d.HO_TEN) AS HO_TEN,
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
                                
                    ";

            // Bind names added here must match the :NAME placeholders appended to the SQL. When no
            // optional condition is chosen, the bag stays empty.
            var parameters = new DynamicParameters();

            // Only LOAI_BAO_CAO 1 limits by birth date; any other value applies no birth range.
            if (searchBO.LOAI_BAO_CAO == 1)
                {
                    // The upper bound is the day after NGAYSINH_TOI_NGAY and is exclusive, so a
                    // birth at any time on the last day counts. For 01/01/2023 to 31/01/2023 the
                    // test is NGAY_SINH >= 01/01/2023 00:00 and < 01/02/2023 00:00. Both values
                    // are parsed by TO_DATE with the dd/MM/yyyy mask.
                    sql += " AND d.NGAY_SINH  >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH  < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
                    parameters.Add("NGAYSINH_TU_NGAY", searchBO.NGAYSINH_TU_NGAY);
                    parameters.Add("NGAYSINH_TOI_NGAY", searchBO.NGAYSINH_TOI_NGAY);
                }

            // CAP_ID picks which registered area ID filters the rows: 4 uses XA_DANG_KY_ID, 3 uses
            // HUYEN_DANG_KY_ID and 2 uses TINH_DANG_KY_ID. Any other value adds no area condition,
            // so every registered area is returned. Only the ID for the chosen level is read from
            // searchBO.
            if (searchBO.CAP_ID == 4)
            {
                sql += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                parameters.Add("P_XA_ID", searchBO.XA_ID);

            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                parameters.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                parameters.Add("P_TINH_ID", searchBO.TINH_ID);
            }

            // LOAI_SO_LIEU 1 adds a dose date range; any other value applies none.
            if(searchBO.LOAI_SO_LIEU == 1)
            {
                // TRUNC drops the time, so BETWEEN takes in the whole end day: a dose at 14:00 on
                // 31/01 counts for a range ending 31/01. This filter uses the history row's
                // NGAY_TIEM, while the output cells take the antigen row's NGAY_TIEM.
                sql += " AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')) ";
                parameters.Add("TU_NGAY", searchBO.TU_NGAY);
                parameters.Add("TOI_NGAY", searchBO.TOI_NGAY);
            }

            // Birth date descending is the only ordering. It fixes the output order, since GroupBy
            // keeps groups in the order they first appear. Rows of one child still come in no
            // defined order, which matters wherever several rows fill the same cell below.
            sql += " order by d.NGAY_SINH DESC";

            // Holds one record per group, in the group order set by the ORDER BY.
            var view = new List<SoTiemChungA2KhangNguyenBO>();
            // Runs the built SQL with the collected binds and groups the rows in memory. Every
            // antigen row repeats its child's columns, so grouping on all of them yields one group
            // per child. The anonymous-type key compares its members by value, including DA_XOA
            // and NGUNG_THEO_DOI.
            var objData = Query<SoTiemChungA2KhangNguyenBO>(sql, parameters).ToList()
                .GroupBy(z => new {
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
                    z.TEN_DAN_TOC,
                    z.DIA_CHI_DANG_KY,
                    z.TEN_TINH_DANG_KY,
                    z.TEN_HUYEN_DANG_KY,
                    z.TEN_XA_DANG_KY,
                    z.TEN_THON_AP_DANG_KY,
                    z.TCDD,
                    z.DU_MUI_BAI_LIET,
                    z.SO_MUI_UV_ME_TIEM,
                    z.DA_XOA,
                    z.NGUNG_THEO_DOI
                });
            // Dose cells not set below keep their defaults. For example, a child with no antigen 8
            // row leaves SOI_1 and SOI_2 unset.
            foreach (var item in objData)
            {
                // Shared fields are taken from the group key rather than from a row, since every
                // row of the group holds the same values.
                var dt = new SoTiemChungA2KhangNguyenBO();
                dt.HO_TEN = item.Key.HO_TEN;
                dt.MA_DOI_TUONG = item.Key.MA_DOI_TUONG;
                dt.NGAY_SINH = item.Key.NGAY_SINH;
                dt.GIOI_TINH = item.Key.GIOI_TINH;

                dt.HO_TEN_ME = item.Key.HO_TEN_ME;
                dt.HO_TEN_BO = item.Key.HO_TEN_BO;
                dt.HO_TEN_NGUOI_BAO_HO = item.Key.HO_TEN_NGUOI_BAO_HO;

                dt.DIEN_THOAI_NGUOI_BAO_HO = item.Key.DIEN_THOAI_NGUOI_BAO_HO;
                dt.DIEN_THOAI_ME = item.Key.DIEN_THOAI_ME;
                dt.DIEN_THOAI_BO = item.Key.DIEN_THOAI_BO;
                dt.NGUOI_CHAM_SOC = item.Key.NGUOI_CHAM_SOC;

                dt.DIA_CHI = item.Key.DIA_CHI;
                dt.TEN_TINH = item.Key.TEN_TINH;
                dt.TEN_HUYEN = item.Key.TEN_HUYEN;
                dt.TEN_XA = item.Key.TEN_XA;
                dt.TEN_THON_AP = item.Key.TEN_THON_AP;

                dt.TEN_DAN_TOC = item.Key.TEN_DAN_TOC;
                dt.DIA_CHI_DANG_KY = item.Key.DIA_CHI_DANG_KY;
                dt.TEN_TINH_DANG_KY = item.Key.TEN_TINH_DANG_KY;
                dt.TEN_HUYEN_DANG_KY = item.Key.TEN_HUYEN_DANG_KY;
                dt.TEN_XA_DANG_KY = item.Key.TEN_XA_DANG_KY;
                dt.TEN_THON_AP_DANG_KY = item.Key.TEN_THON_AP_DANG_KY;

                dt.SO_MUI_UV_ME_TIEM = item.Key.SO_MUI_UV_ME_TIEM;
                dt.TCDD = item.Key.TCDD;
                dt.DU_MUI_BAI_LIET = item.Key.DU_MUI_BAI_LIET;

                dt.DA_XOA = item.Key.DA_XOA;
                dt.NGUNG_THEO_DOI = item.Key.NGUNG_THEO_DOI;

                // Apart from the antigen 3 VGBSS cells, each row fills at most one dose cell, and
                // continue skips the remaining antigen tests once it does. When several rows map
                // to one cell, such as antigen 5 rows with STT 4 and 5 both going to BACH_HAU_4,
                // the last one iterated wins. Rows whose ID or STT match no test below are left
                // out.
                foreach (var thongTinLSTiem in item)
                {
                    // VGBSS holds the child's earliest antigen 3 row, the birth dose. VGBSS_24H
                    // splits a flagged row's date into the before or after 24 hour column; other
                    // values fill neither.
                    if (thongTinLSTiem.KHANG_NGUYEN_ID == 3) //1. UVVS-GAN B
                    {
                        // Computed over the whole group on every antigen 3 row, so the result does
                        // not depend on row order: rows dated 02/03 and 01/03 both give 01/03.
                        dt.VGBSS = item.Where(k => k.KHANG_NGUYEN_ID == 3).Min(k => k.NGAY_TIEM);
                        // Tested before STT, so a single row can fill a 24 hour column and also
                        // one of VGB_1 to VGB_4_PLUS.
                        if (thongTinLSTiem.VGBSS_24H == 0)
                        {
                            dt.VGBSS_TRUOC_24H = thongTinLSTiem.NGAY_TIEM;
                        }
                        else if (thongTinLSTiem.VGBSS_24H == 1)
                        {
                            dt.VGBSS_SAU_24H = thongTinLSTiem.NGAY_TIEM;
                        }

                        // STT is the dose number: doses 1 to 3 each have their own column, and
                        // every later dose shares VGB_4_PLUS.
                        if (thongTinLSTiem.STT == 1)
                        {
                            dt.VGB_1 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT == 2)
                        {
                            dt.VGB_2 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }


                        if (thongTinLSTiem.STT == 3)
                        {
                            dt.VGB_3 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT > 3)
                        {
                            dt.VGB_4_PLUS = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                    }

                    // Only dose 1 of antigen 270 is kept; any other STT of this antigen fills
                    // nothing.
                    if (thongTinLSTiem.KHANG_NGUYEN_ID == 270) //2. LAO
                    {
                        if (thongTinLSTiem.STT == 1)
                        {
                            dt.LAO = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }
                    }

                    // Doses 1 to 3 have their own columns, and every later dose shares BACH_HAU_4.
                    if (thongTinLSTiem.KHANG_NGUYEN_ID == 5) //3. BẠCH HẦU- HO GÀ - VIÊM PHỔI
                    {
                        if (thongTinLSTiem.STT == 1)
                        {
                            dt.BACH_HAU_1 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT == 2)
                        {
                            dt.BACH_HAU_2 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT == 3)
                        {
                            dt.BACH_HAU_3 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT > 3)
                        {
                            dt.BACH_HAU_4 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }
                    }

                    // Same layout as antigen 5: doses 1 to 3, then HO_GA_4 for every later dose.
                    if (thongTinLSTiem.KHANG_NGUYEN_ID == 290) //4. HO GÀ
                    {
                        if (thongTinLSTiem.STT == 1)
                        {
                            dt.HO_GA_1 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT == 2)
                        {
                            dt.HO_GA_2 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT == 3)
                        {
                            dt.HO_GA_3 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT > 3)
                        {
                            dt.HO_GA_4 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }
                    }


                    // STT >= 4 selects the same doses as > 3 for whole numbers, so UON_VAN_4 takes
                    // every dose after the third.
                    if (thongTinLSTiem.KHANG_NGUYEN_ID == 291) //5. UỐN VÁN
                    {
                        if (thongTinLSTiem.STT == 1)
                        {
                            dt.UON_VAN_1 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT == 2)
                        {
                            dt.UON_VAN_2 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT == 3)
                        {
                            dt.UON_VAN_3 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT >= 4)
                        {
                            dt.UON_VAN_4 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }
                    }

                    // Doses 1 and 2 have their own columns, and the third and every later dose
                    // share HIB_3.
                    if (thongTinLSTiem.KHANG_NGUYEN_ID == 172) //6. HIB
                    {
                        if (thongTinLSTiem.STT == 1)
                        {
                            dt.HIB_1 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT == 2)
                        {
                            dt.HIB_2 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT >= 3)
                        {
                            dt.HIB_3 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }
                    }

                    // Only doses 1 to 3 are mapped for antigen 2; a row with a higher STT fills no
                    // cell.
                    if (thongTinLSTiem.KHANG_NGUYEN_ID == 2) // 7. BẠI LIỆT
                    {
                        if (thongTinLSTiem.STT == 1)
                        {
                            dt.BAI_LIET_1 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT == 2)
                        {
                            dt.BAI_LIET_2 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT == 3)
                        {
                            dt.BAI_LIET_3 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }
                    }

                    // Dose 1 goes to SOI_1, and every later dose shares SOI_2.
                    if (thongTinLSTiem.KHANG_NGUYEN_ID == 8) //8. SỞI
                    {
                        if (thongTinLSTiem.STT == 1)
                        {
                            dt.SOI_1 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT > 1)
                        {
                            dt.SOI_2 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }
                    }

                    // Dose 1 goes to RUBELLA, and every later dose shares RUBELLA_2.
                    if (thongTinLSTiem.KHANG_NGUYEN_ID == 176) //10. RUBELLA
                    {
                        if (thongTinLSTiem.STT == 1)
                        {
                            dt.RUBELLA = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT > 1)
                        {
                            dt.RUBELLA_2 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }
                    }

                    // Doses 1 and 2 have their own columns, and every dose after the second shares
                    // VNNB_3.
                    if (thongTinLSTiem.KHANG_NGUYEN_ID == 9) //9. ViÊm não Nhật Bản
                    {
                        if (thongTinLSTiem.STT == 1)
                        {
                            dt.VNNB_1 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT == 2)
                        {
                            dt.VNNB_2 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                        if (thongTinLSTiem.STT > 2)
                        {
                            dt.VNNB_3 = thongTinLSTiem.NGAY_TIEM;
                            continue;
                        }

                    }


                }
                // Added only after all of the child's rows are placed, so the record is complete
                // when stored.
                view.Add(dt);
            }      

            // When the query returns no rows, this is an empty list.
            return view;
        }

    }
}
