/*
 * Builds an export list of children's vaccination records for an area, with one entry per subject
 * and the dates of that subject's doses spread over per-vaccine fields. A single SQL query is
 * built from fixed text plus optional filters taken from the search object. It is run once and
 * returns one row per antigen record of each qualifying dose. The rows are grouped in memory by
 * the subject's columns. For each group, a second query reads the subject's antigen records and
 * copies their dates into numbered dose slots, so each subject causes extra round trips to the
 * database.
 */
using Business.CommonBusiness;
using Dapper;
using DAL;
using Model;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns one SoTiemChungA2KhangNguyenBO per subject, in the order the main query yields
        /// them. searchBO controls the birth, area and dose-date filters. userInfo is not read
        /// here.
        /// </summary>
        public List<SoTiemChungA2KhangNguyenBO> LayDanhSachTiemChungTreTrenDiaBan_2_XuatDS(TCMR_TYPE cnn, BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // Base query with one row per antigen record of each dose. Registration province,
            // district and commune use inner joins, so a subject with a missing or unmatched
            // registration ID is dropped. Residence places, hamlets and ethnicity use left joins
            // and give null names when absent. Because the WHERE keeps only d.IS_ACTIVE = 0,
            // DA_XOA is always 0 in the result. NVL makes a null NGUNG_THEO_DOI count as 0.
            var strQueryLayDanhSachChung = @"SELECT lstkn.DOI_TUONG_ID, INITCAP(d.HO_TEN) AS HO_TEN,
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

            // Every filter below adds fixed SQL text and binds its value as a named parameter, so
            // search values never become part of the SQL string itself.
            DynamicParameters p = new DynamicParameters();
            // LOAI_BAO_CAO 1 filters by a birth-date range. Any other value filters by birth year
            // instead.
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                // The upper bound is exclusive, at midnight after TOI_NGAY. With TOI_NGAY as day
                // D, births at any time on day D still match, because TO_DATE(D) + 1 is the start
                // of the next day. Both strings must be in dd/MM/yyyy form, or Oracle raises an
                // error.
                strQueryLayDanhSachChung += " AND d.NGAY_SINH  >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH  < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
                p.Add("NGAYSINH_TU_NGAY", searchBO.NGAYSINH_TU_NGAY);
                p.Add("NGAYSINH_TOI_NGAY", searchBO.NGAYSINH_TOI_NGAY);
            }
            else
            {
                // Keeps births from the year before YEAR onward, with no upper limit. For example,
                // YEAR = N keeps children born in N-1, N, and any later year.
                strQueryLayDanhSachChung += " AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 ";
                p.Add("P_NAM", searchBO.YEAR);
            }

            // Only one area filter is applied, on the registration address, chosen by CAP_ID.
            // Values other than 4, 3 and 2 add no area filter, so all registered areas are
            // returned.
            if (searchBO.CAP_ID == 4)
            {
                strQueryLayDanhSachChung += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                p.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                strQueryLayDanhSachChung += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                p.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                strQueryLayDanhSachChung += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                p.Add("P_TINH_ID", searchBO.TINH_ID);
            }

            // For LOAI_SO_LIEU 1, doses are limited to a vaccination-date window. TRUNC drops the
            // time of day, and BETWEEN includes both end days. Other values apply no dose-date
            // filter.
            if (searchBO.LOAI_SO_LIEU == 1)
            {
                strQueryLayDanhSachChung += " AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')) ";
                p.Add("TU_NGAY", searchBO.TU_NGAY);
                p.Add("TOI_NGAY", searchBO.TOI_NGAY);
            }
            // Sorting happens before grouping, and LINQ GroupBy keeps groups in order of first
            // appearance, so the final list stays ordered by birth date, newest first.
            strQueryLayDanhSachChung += " order by d.NGAY_SINH DESC";
            // Starts as an empty list and is replaced by the query result. The grouping below then
            // works on whatever the query returned.
            var queryLayDanhSachChung = new List<SoTiemChungA2KhangNguyenBO>();
            

            List<SoTiemChungA2KhangNguyenBO> listReturn = new List<SoTiemChungA2KhangNguyenBO>();

            try
            {
                // If the query throws, the error is written to the console and then raised to the
                // caller.
                queryLayDanhSachChung = this.Query<SoTiemChungA2KhangNguyenBO>(strQueryLayDanhSachChung, cnn.NIIS_VALUE, p, null, true, 20).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }

            // The key is an anonymous type, which compares by value over all listed members. All
            // of them come from the subject and its lookup names, so every antigen row of one
            // subject falls into the same group. Adding a member that varies per dose, such as
            // NGAY_TIEM, would split a subject into several entries.
            var groupResult = queryLayDanhSachChung.GroupBy(z => new
            {
                z.DOI_TUONG_ID,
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

            foreach (var item in groupResult)
            {
                // Copies the subject's details from the group key. The dose-date fields keep their
                // default values until the antigen records below fill them.
                SoTiemChungA2KhangNguyenBO muiTiemBO = new SoTiemChungA2KhangNguyenBO()
                {
                    DOI_TUONG_ID = item.Key.DOI_TUONG_ID,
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

                // Each row in the group stands for one antigen record of the subject. Rows with a
                // null KHANG_NGUYEN_ID are skipped.
                foreach (var subItem in item)
                { 
                    if (subItem.KHANG_NGUYEN_ID != null)
                    {
                        // Reads all antigen records of the subject by DOI_TUONG_ID alone. Unlike
                        // the main query, it does not check dose status, the active flag or the
                        // date window, so every stored record for the subject is included.
                        // NGAY_TIEM is truncated to the day. The query does not depend on subItem
                        // beyond its DOI_TUONG_ID, so each pass over the same group reads the same
                        // rows and writes the same fields.
                        var strQueryThongTin = @"select KHANG_NGUYEN_ID AS VACXIN_ID,  trunc(NGAY_TIEM) NGAY_TIEM,LICH_SU_TIEM_ID AS MUI_TIEM_ID ,STT AS THU_TU_MUI_TIEM, VGBSS_24H from LICH_SU_TIEM_KHANG_NGUYEN WHERE DOI_TUONG_ID= :IDDOITUONG order by STT";
                        Dapper.DynamicParameters pThongTin = new Dapper.DynamicParameters();
                        pThongTin.Add("IDDOITUONG", subItem.DOI_TUONG_ID);
                        // This call passes only the SQL, the value from cnn and the parameters,
                        // unlike the main query's call.
                        var TTin = this.Query<DSMuiTiem>(strQueryThongTin, cnn.NIIS_VALUE, pThongTin).ToList();
                        // With no records, the entry keeps only the subject details and empty dose
                        // fields.
                        if (TTin != null && TTin.Count > 0)
                        {
                            // Records come in STT order, so when two records map to the same
                            // field, the one with the higher STT is written last and wins. For
                            // example, VGB doses 4 and 5 both map to VGB_4_PLUS, which ends with
                            // the date of dose 5.
                            foreach (var mt in TTin)
                            {
                                // VACXIN_ID holds the KHANG_NGUYEN_ID of the record. Only the IDs
                                // listed as cases are copied, and any other antigen is ignored.
                                switch (mt.VACXIN_ID)
                                {
                                    case 3: //VGB
                                        // VGBSS is set for every record of this antigen, whatever
                                        // its dose number, so it ends with the date of the last
                                        // such record by STT.
                                        muiTiemBO.VGBSS = mt.NGAY_TIEM;
                                        // VGBSS_24H 0 fills VGBSS_TRUOC_24H and 1 fills
                                        // VGBSS_SAU_24H. Null or any other value fills neither.
                                        if (mt.VGBSS_24H == 0)
                                        {
                                            muiTiemBO.VGBSS_TRUOC_24H = mt.NGAY_TIEM;
                                        }
                                        else if (mt.VGBSS_24H == 1)
                                        {
                                            muiTiemBO.VGBSS_SAU_24H = mt.NGAY_TIEM;
                                        }
                                        // Doses 1 to 3 each have their own slot, and every dose
                                        // numbered above 3 shares VGB_4_PLUS.
                                        if (mt.THU_TU_MUI_TIEM == 1)
                                        {
                                            muiTiemBO.VGB_1 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM == 2)
                                        {
                                            muiTiemBO.VGB_2 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM == 3)
                                        {
                                            muiTiemBO.VGB_3 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM > 3)
                                        {
                                            muiTiemBO.VGB_4_PLUS = mt.NGAY_TIEM;
                                        }
                                        break;
                                    case 270: //Lao
                                        // Only the first dose is recorded. Later doses of this
                                        // antigen are ignored.
                                        if (mt.THU_TU_MUI_TIEM == 1)
                                        {
                                            muiTiemBO.LAO = mt.NGAY_TIEM;
                                        }
                                        break;
                                    case 5://BH
                                        // This uses the same four-slot layout as VGB: doses 1, 2
                                        // and 3, then one slot shared by every later dose.
                                        if (mt.THU_TU_MUI_TIEM == 1)
                                        {
                                            muiTiemBO.BACH_HAU_1 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM == 2)
                                        {
                                            muiTiemBO.BACH_HAU_2 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM == 3)
                                        {
                                            muiTiemBO.BACH_HAU_3 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM > 3)
                                        {
                                            muiTiemBO.BACH_HAU_4 = mt.NGAY_TIEM;
                                        }
                                        break;
                                    case 290://Ho Ga
                                        // Same four-slot layout as the previous case: doses 1, 2
                                        // and 3, with any later dose in HO_GA_4.
                                        if (mt.THU_TU_MUI_TIEM == 1)
                                        {
                                            muiTiemBO.HO_GA_1 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM == 2)
                                        {
                                            muiTiemBO.HO_GA_2 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM == 3)
                                        {
                                            muiTiemBO.HO_GA_3 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM > 3)
                                        {
                                            muiTiemBO.HO_GA_4 = mt.NGAY_TIEM;
                                        }
                                        break;
                                    case 291://UV
                                        // The final branch uses >= 4, which has the same effect as
                                        // > 3 for whole-number dose numbers.
                                        if (mt.THU_TU_MUI_TIEM == 1)
                                        {
                                            muiTiemBO.UON_VAN_1 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM == 2)
                                        {
                                            muiTiemBO.UON_VAN_2 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM == 3)
                                        {
                                            muiTiemBO.UON_VAN_3 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM >= 4)
                                        {
                                            muiTiemBO.UON_VAN_4 = mt.NGAY_TIEM;
                                        }
                                        break;
                                    case 172://HIB
                                        // This antigen has three slots, and dose 3 and every later
                                        // dose share HIB_3.
                                        if (mt.THU_TU_MUI_TIEM == 1)
                                        {
                                            muiTiemBO.HIB_1 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM == 2)
                                        {
                                            muiTiemBO.HIB_2 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM >= 3)
                                        {
                                            muiTiemBO.HIB_3 = mt.NGAY_TIEM;
                                        }
                                        break;
                                    case 2://Bai liet
                                        // Only doses 1 to 3 are copied. Dose 4 and above leave no
                                        // trace in the result.
                                        if (mt.THU_TU_MUI_TIEM == 1)
                                        {
                                            muiTiemBO.BAI_LIET_1 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM == 2)
                                        {
                                            muiTiemBO.BAI_LIET_2 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM == 3)
                                        {
                                            muiTiemBO.BAI_LIET_3 = mt.NGAY_TIEM;
                                        }
                                        break;
                                    case 8://SOI
                                        // This antigen has two slots: dose 1, then SOI_2 for dose
                                        // 2 and every later dose.
                                        if (mt.THU_TU_MUI_TIEM == 1)
                                        {
                                            muiTiemBO.SOI_1 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM > 1)
                                        {
                                            muiTiemBO.SOI_2 = mt.NGAY_TIEM;
                                        }
                                        break;
                                    case 176://RUBELLA
                                        // Same two-slot layout: the first dose goes to RUBELLA,
                                        // and any later dose goes to RUBELLA_2.
                                        if (mt.THU_TU_MUI_TIEM == 1)
                                        {
                                            muiTiemBO.RUBELLA= mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM > 1)
                                        {
                                            muiTiemBO.RUBELLA_2 = mt.NGAY_TIEM;
                                        }
                                        break;
                                    case 9: //VNNB
                                        // This antigen has three slots, and dose 3 and every later
                                        // dose share VNNB_3.
                                        if (mt.THU_TU_MUI_TIEM == 1)
                                        {
                                            muiTiemBO.VNNB_1 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM == 2)
                                        {
                                            muiTiemBO.VNNB_2 = mt.NGAY_TIEM;
                                        }
                                        else if (mt.THU_TU_MUI_TIEM > 2)
                                        {
                                            muiTiemBO.VNNB_3 = mt.NGAY_TIEM;
                                        }
                                        break;
                                    default:
                                        break;
                                }

                            }
                        }
                    }
                }

                // Each group adds exactly one entry, even when no antigen record matched a case
                // above.
                listReturn.Add(muiTiemBO);
            }

            // An empty list is returned when the main query finds no rows.
            return listReturn;
        }
    }
}
