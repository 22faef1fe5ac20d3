/*
 * Builds a per-child list of dose dates for children up to five years old in a report area. One
 * SQL query returns a row for each antigen record of a dose given in the reporting window, and the
 * rows are grouped back into one object per child. For each grouped row with an antigen, a second
 * query loads that child's antigen history to fill three dose-date columns. The VNNB columns are
 * then copied from the list LayDanhSachTiemChungTreTrenDiaBan returns for the same search. All SQL
 * goes through the buffered Dapper Query helper of GenericBussiness on its own connection, so only
 * saved data is seen.
 */
using Dapper;
using Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using Z.EntityFramework.Plus;
using Business.CommonBusiness;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    {
        /// <summary>
        /// Hàm lấy danh sách bao cáo số tiêm chủng tuổi từ 1 - 5
        /// </summary>
        /// <returns></returns>
        public List<SoTiemChungA2KhangNguyenBO> LayDanhSachTiemChungTreTrenDiaBan_Tren1Tuoi_XuatDS(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // This is the cut-off for the three dose columns: a child counts only if born on or
            // before 30 June of the year before YEAR. With YEAR 2023 the cut-off is 30/06/2022.
            // Together with the birth-year test below, only children born 01/01/2021 to 30/06/2022
            // get those dates.
            DateTime ngayBaoCaoTruoc = new DateTime(searchBO.YEAR - 1, 6, 30);
            // TRUNC drops the time, so doses given on TOI_NGAY itself still count. The inner joins
            // to the registered province, district and commune drop any child missing one of them.
            // TCDD is 1 only when the full-vaccination flag is set and its date falls in the same
            // window. The birth-year test keeps children born in YEAR-5 or later, for example 2018
            // onward for 2023.
            string SQLCALL = @"SELECT d.DOI_TUONG_2_ID AS DOI_TUONG_ID, INITCAP(d.HO_TEN) AS HO_TEN,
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

                                WHERE  lst.IS_ACTIVE = 0 AND d.IS_ACTIVE = 0 AND lst.HINH_THUC_TIEM_CHUNG = 1
                                AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                                AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 5 AND NVL(d.NGUNG_THEO_DOI,0) = 0
                               
                    ";
            var param = new DynamicParameters();

            // TO_DATE reads TU_NGAY and TOI_NGAY with the DD/MM/YYYY mask, and each name is bound
            // in two places of the SQL.
            param.Add("TU_NGAY", searchBO.TU_NGAY);
            param.Add("TOI_NGAY", searchBO.TOI_NGAY);
            param.Add("P_NAM", searchBO.YEAR);

            // CAP_ID picks the area column matched against the child's registered address: 4 for
            // commune, 3 for district, 2 for province. Any other value adds no area filter, so
            // every matching child in the database is returned.
            if (searchBO.CAP_ID == 4)
            {
                SQLCALL += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                param.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                SQLCALL += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                param.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                SQLCALL += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                param.Add("P_TINH_ID", searchBO.TINH_ID);
            }
            // This is appended last so it follows any area filter. The grouping below keeps the
            // order in which keys first appear, so the result stays newest birth date first.
            SQLCALL += " order by d.NGAY_SINH DESC";
            List<SoTiemChungA2KhangNguyenBO> list_ketqua = new List<SoTiemChungA2KhangNguyenBO>();
            // The key holds every column that belongs to the child rather than to the dose, so the
            // many dose rows of one child collapse into one group. Of each row, only
            // KHANG_NGUYEN_ID, DOI_TUONG_ID and NGAY_SINH are read again below.
            var groups = from x in Query<SoTiemChungA2KhangNguyenBO>(SQLCALL, param).ToList()
                         group x by new { x.DOI_TUONG_ID, x.HO_TEN, x.MA_DOI_TUONG, x.NGAY_SINH, x.GIOI_TINH, x.HO_TEN_ME, x.HO_TEN_BO, x.HO_TEN_NGUOI_BAO_HO, x.DIEN_THOAI_ME, x.DIEN_THOAI_BO, x.DIEN_THOAI_NGUOI_BAO_HO,
                             x.NGUOI_CHAM_SOC, x.DIA_CHI, x.TEN_TINH, x.TEN_HUYEN, x.TEN_XA, x.TEN_THON_AP, x.TEN_DAN_TOC,
                             x.DIA_CHI_DANG_KY, x.TEN_TINH_DANG_KY, x.TEN_HUYEN_DANG_KY, x.TEN_XA_DANG_KY, x.TEN_THON_AP_DANG_KY,
                             x.TCDD, x.DU_MUI_BAI_LIET, x.SO_MUI_UV_ME_TIEM, x.DA_XOA, x.NGUNG_THEO_DOI
                         };
            foreach (var g in groups)
            {
                // The key is copied into a new object. BACH_HAU_4, SOI_2 and RUBELLA start unset
                // and are filled only by the loop below.
                var doituong = new SoTiemChungA2KhangNguyenBO
                {
                    DOI_TUONG_ID = g.Key.DOI_TUONG_ID,
                    HO_TEN = g.Key.HO_TEN,
                    MA_DOI_TUONG = g.Key.MA_DOI_TUONG,
                    NGAY_SINH = g.Key.NGAY_SINH,
                    GIOI_TINH = g.Key.GIOI_TINH,
                    HO_TEN_ME = g.Key.HO_TEN_ME,
                    HO_TEN_BO = g.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = g.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = g.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = g.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = g.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = g.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = g.Key.DIA_CHI,
                    TEN_TINH = g.Key.TEN_TINH,
                    TEN_HUYEN = g.Key.TEN_HUYEN,
                    TEN_XA = g.Key.TEN_XA,
                    TEN_THON_AP = g.Key.TEN_THON_AP,
                    TEN_DAN_TOC = g.Key.TEN_DAN_TOC,
                    DIA_CHI_DANG_KY = g.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = g.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = g.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = g.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = g.Key.TEN_THON_AP_DANG_KY,
                    SO_MUI_UV_ME_TIEM = g.Key.SO_MUI_UV_ME_TIEM,
                    TCDD = g.Key.TCDD,
                    DU_MUI_BAI_LIET = g.Key.DU_MUI_BAI_LIET,
                    DA_XOA = g.Key.DA_XOA,
                    NGUNG_THEO_DOI = g.Key.NGUNG_THEO_DOI
                };
                foreach (var row in g)
                {
                    if (row.KHANG_NGUYEN_ID != null)
                    {
                        // Loads the child's whole history for this vaccination form, limited
                        // neither to the report window nor to active records. The rows are ordered
                        // by STT, so when two records share an antigen id and dose number, the
                        // later one overwrites the earlier.
                        string SQLCALLKN = @" Select lstkn.KHANG_NGUYEN_ID AS VACXIN_ID, trunc(lstkn.NGAY_TIEM) NGAY_TIEM, lstkn.LICH_SU_TIEM_ID AS MUI_TIEM_ID , lstkn.STT AS THU_TU_MUI_TIEM, lstkn.VGBSS_24H   From LICH_SU_TIEM_KHANG_NGUYEN lstkn JOIN LICH_SU_TIEM_2 lst ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID WHERE lstkn.DOI_TUONG_ID = :IDDOITUONG AND lst.hinh_thuc_tiem_chung = 1 order by lstkn.STT";
                        var paramKhangNguyen = new DynamicParameters();
                        paramKhangNguyen.Add("IDDOITUONG", row.DOI_TUONG_ID);
                        List<DSMuiTiem> DSMuiTiem = Query<DSMuiTiem>(SQLCALLKN, paramKhangNguyen).ToList();
                        if (DSMuiTiem != null && DSMuiTiem.Count > 0)
                        {
                            foreach (var item in DSMuiTiem)
                            {
                                // Each case fills one column from one antigen id and dose number:
                                // 5 with dose 4 gives BACH_HAU_4, 8 with dose 2 gives SOI_2, and
                                // 176 with dose 1 gives RUBELLA. Other antigens and doses are
                                // ignored. Every case applies the same age window, and
                                // NGAY_SINH.Value throws if the birth date is null.
                                switch (item.VACXIN_ID)
                                {
                                    case 5:
                                        if (item.THU_TU_MUI_TIEM == 4)
                                        {
                                            // For YEAR 2023, a child born 15/03/2022 passes both
                                            // tests. One born 10/09/2022 passes the year test but
                                            // fails the date test against ngayBaoCaoTruoc, and one
                                            // born in 2020 fails the year test.
                                            if (row.NGAY_SINH.Value.Year >= searchBO.YEAR - 2)
                                            {
                                                if (row.NGAY_SINH.Value <= ngayBaoCaoTruoc)
                                                {
                                                    doituong.BACH_HAU_4 = item.NGAY_TIEM;
                                                }
                                            }
                                        }
                                        break;

                                    case 8:
                                        if (item.THU_TU_MUI_TIEM == 2)
                                        {
                                            if (row.NGAY_SINH.Value.Year >= searchBO.YEAR - 2)
                                            {
                                                if (row.NGAY_SINH.Value <= ngayBaoCaoTruoc)
                                                {
                                                    doituong.SOI_2 = item.NGAY_TIEM;
                                                }
                                            }
                                        }
                                        break;
                                    case 176:
                                        if (item.THU_TU_MUI_TIEM == 1)
                                        {
                                            if (row.NGAY_SINH.Value.Year >= searchBO.YEAR - 2)
                                            {
                                                if (row.NGAY_SINH.Value <= ngayBaoCaoTruoc)
                                                {
                                                    doituong.RUBELLA = item.NGAY_TIEM;
                                                }
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
                list_ketqua.Add(doituong);
            }
            // The VNNB doses come from a separate list built for the same search, not from the
            // antigen history read above.
            List<DoiTuongTiem> ListDoiTuongVnnb = this.LayDanhSachTiemChungTreTrenDiaBan(searchBO);
            list_ketqua.ForEach(e =>
            {
                // The columns are reset first, so a child absent from that list ends with null
                // VNNB columns. When the list holds the child more than once, only its first entry
                // is used.
                e.VNNB_1 = null;
                e.VNNB_2 = null;
                e.VNNB_3 = null;
                var firstOrDefault = ListDoiTuongVnnb.Where(tt => tt.DOI_TUONG_ID == e.DOI_TUONG_ID).FirstOrDefault();
                if (firstOrDefault != null)
                {
                    e.VNNB_1 = firstOrDefault.VNNB1;
                    e.VNNB_2 = firstOrDefault.VNNB2;
                    e.VNNB_3 = firstOrDefault.VNNB3;
                }
            });
            // Holds one entry per child, ordered by birth date descending, and is empty when no
            // dose falls in the window.
            return list_ketqua;
        }
    }
}
