/*
 * Holds the gateway's relative route strings as compile-time constants, grouped in nested static
 * classes so that one member name (LOGIN_PATH, TIM_KIEM, KHAM_SANG_LOC, PHAN_UNG_SAU_TIEM) can
 * carry a different path in each group. No entry starts with a slash, and segments written in
 * braces, such as {ma_doi_tuong}, are placeholders, not literal text. Every member is const, so
 * its value is copied into each referencing assembly at compile time, and other assemblies must be
 * rebuilt to see a changed path. Always refer to a member through its nested class, because a bare
 * name can be ambiguous.
 */
using System.Web;

namespace NiisApiGateway.Common
{
    public class ApiRegister
    {
        public const string PREFIX_DEFAULT_API = "";
        /// <summary>
        /// TIEP_DON, DANH_SACH_DOI_TUONG_TIEM_COVID and KHAM_SANG_LOC each repeat LOGIN_PATH =
        /// getToken and LAY_TOKEN = lay_token, while LOGIN.LOGIN_PATH is auth, so the group chosen
        /// decides the path.
        /// </summary>
        public static class TIEP_DON
        {
            public const string LOGIN_PATH = "getToken";
            public const string LAY_TOKEN = "lay_token";
            public const string NHAN_TIEP_DON = "nhan_tiep_don";
        }
        public static class DANH_SACH_DOI_TUONG_TIEM_COVID
        {
            public const string DANH_SACH_DT_TIEM_COVID = "ds_doi_tuong_tiem_covid";
            public const string LOGIN_PATH = "getToken";
            public const string LAY_TOKEN = "lay_token";
            /// <summary>
            /// TIM_KIEM is DANH_SACH_DT_TIEM_COVID plus one placeholder segment, so any single
            /// value after ds_doi_tuong_tiem_covid/ fits its shape.
            /// </summary>
            public const string TIM_KIEM = "ds_doi_tuong_tiem_covid/{ma_doi_tuong}";
            public const string KET_QUA_TIEM_COVID = "ket_qua_doi_tuong_tiem_covid";
        }
        public static class CAN_BO
        {
            public const string DANH_SACH_CAN_BO = "can_bo";
        }
        public static class PAYMENT
        {
            public const string QR_CODE = "payment/qrcode";
            /// <summary>
            /// VERIFY_DATA and GET_RESULT begin with an api/ segment that QR_CODE and every other
            /// group lack, so any prefix joined to them gives paths one segment deeper.
            /// </summary>
            public const string VERIFY_DATA = "api/payment/verifydata";
            public const string GET_RESULT = "api/payment/getresult";
        }
        public static class DANH_MUC
        {
            public const string DANH_SACH_TINH = "don_vi_hanh_chinh/tinh";
            public const string DANH_SACH_HUYEN = "don_vi_hanh_chinh/huyen";
            public const string DANH_SACH_XA = "don_vi_hanh_chinh/xa";
            public const string DANH_SACH_CO_SO = "don_vi_hanh_chinh/co_so";
            public const string DANH_SACH_TINH_HUYEN_XA = "don_vi_hanh_chinh/tinh_huyen_xa";
            public const string DANH_SACH_THON_AP = "don_vi_hanh_chinh/thon_ap";
            /// <summary>
            /// The first six entries share the don_vi_hanh_chinh/ prefix; PHAN_UNG_SAU_TIEM here is
            /// a bare segment, unlike the longer template with the same name in LICH_SU_TIEM.
            /// </summary>
            public const string PHAN_UNG_SAU_TIEM = "phan_ung_sau_tiem";
            public const string TRINH_DO_CHUYEN_MON = "trinh_do_chuyen_mon";
            public const string CHUC_VU= "chuc_vu";
        }
        public static class LOGIN
        {
            public const string LOGIN_PATH = "auth";
            public const string LOGIN_BY_TOKEN = "auth_by_token";
            public const string THAY_DOI_MAT_KHAU = "thay_doi_mat_khau";
            public const string QUEN_MAT_KHAU = "quen_mat_khau";
            public const string THIET_LAP_MAT_KHAU = "thiet_lap_mat_khau";
            public const string TAI_KHOAN = "tai_khoan";
            public const string CAP_NHAT_TAI_KHOAN = "tai_khoan/cap_nhat";
        }
        public static class DAN_TOC
        {
            public const string DS_DAN_TOC = "dan_toc";
        }
        public static class DASHBOARD_TINH
        {
            /// <summary>
            /// Most paths in this group sit under dashboard/tinh/. BIEU_DO_TCDD,
            /// BIEU_DO_TIEM_CHUNG_KHANG_NGUYEN and BIEU_DO_TIEN_DO_TIEM_CHUNG_DAY_DU_DUOI_1_TUOI
            /// leave out the tinh segment, and each has a _TINH twin that includes it.
            /// </summary>
            public const string SO_LIEU_TONG_QUAN = "dashboard/tinh/solieutongquan";
            public const string BIEU_DO_TCDD = "dashboard/bieudotcdd";
            public const string BIEU_DO_TCDD_TINH = "dashboard/tinh/bieudotcdd";
            public const string BIEU_DO_TCCD_CAC_HUYEN = "dashboard/tinh/bieudotcdd_diaphuong";
            public const string BIEU_DO_TIEM_CHUNG_KHANG_NGUYEN = "dashboard/bieudo_tc_khangnguyen";
            public const string BIEU_DO_TIEM_CHUNG_KHANG_NGUYEN_TINH = "dashboard/tinh/bieudo_tc_khangnguyen";
            public const string BIEU_DO_TOP_TIEM_CHUNG_KHANG_NGUYEN = "dashboard/tinh/bieudo_top_tc_khangnguyen";
            public const string BIEU_DO_TIEN_DO_TIEM_CHUNG_DAY_DU_DUOI_1_TUOI = "dashboard/bieu_do_tien_do_tiem_chung_duoi_1_tuoi";
            public const string BIEU_DO_TIEN_DO_TIEM_CHUNG_DAY_DU_DUOI_1_TUOI_TINH = "dashboard/tinh/bieu_do_tien_do_tiem_chung_duoi_1_tuoi";
            public const string BIEU_DO_TIEM_CHUNG_THEO_LOAI_HINH_DICH_VU = "dashboard/tinh/bieu_do_tiem_chung_theo_loai_hinh_dich_vu";
        }
        public static class BAO_CAO_TCMR
        {
            public const string TCTE02 = "bao_cao/tcmr/tcte02";
            public const string TCTE03 = "bao_cao/tcmr/tcte03";
            public const string TINH_HINH_SU_DUNG_VACXIN = "bao_cao/tcmr/tinh_hinh_su_dung_vacxin";
        }
        public static class DICH_VU
        {
            public const string DANG_KY_DICH_VU = "dich_vu/dang_ky";
            public const string HUY_DANG_KY_DICH_VU = "dich_vu/huy_dang_ky";
            public const string DOI_SO_DIEN_THOAI = "dich_vu/doi_so_dien_thoai";
            public const string GUI_TIN_NHAN_CHU_DONG = "dich_vu/gui_tin_nhan_chu_dong";
            public const string GUI_TIN_NHAN_THEO_GOI = "dich_vu/gui_tin_nhan_theo_goi";
            public const string NAP_TIEN = "dich_vu/nap_tien";
            public const string SO_DU_TAI_KHOAN = "dich_vu/so_du";
            /// <summary>
            /// PHAN_MEM_DICH_VU and PHAN_MEM_DANG_KY sit under phan_mem/, not dich_vu/ like the
            /// rest of the group, and SO_DU_TAI_KHOAN maps to the shorter segment so_du.
            /// </summary>
            public const string PHAN_MEM_DICH_VU = "phan_mem/dich_vu";
            public const string PHAN_MEM_DANG_KY = "phan_mem/dang_ky";
        }
        public static class DAT_TIEM
        {
            /// <summary>
            /// CHI_TIET puts a placeholder where TIM_KIEM, PHE_DUYET and TU_CHOI have fixed words.
            /// A path such as dat_tiem/tim_kiem therefore also fits the CHI_TIET shape, and which
            /// one wins depends on how the routes are matched.
            /// </summary>
            public const string CHI_TIET = "dat_tiem/{lich_dat_tiem_id}";
            public const string TIM_KIEM = "dat_tiem/tim_kiem";
            public const string PHE_DUYET = "dat_tiem/phe_duyet";
            public const string TU_CHOI = "dat_tiem/tu_choi";
            /// <summary>
            /// Each list path here has a _CHI_TIET form that adds one id placeholder; for example,
            /// ngay_le becomes ngay_le/{ngay_le_id}.
            /// </summary>
            public const string KHUNG_THOI_GIAN_DAT_TIEM = "khung_thoi_gian_dat_tiem";
            public const string KHUNG_THOI_GIAN_DAT_TIEM_CHI_TIET = "khung_thoi_gian_dat_tiem/{khung_thoi_gian_dat_tiem_id}";
            public const string NGAY_LE = "ngay_le";
            public const string NGAY_LE_CHI_TIET = "ngay_le/{ngay_le_id}";
        }
        public static class THONG_BAO
        {
            public const string TIM_KIEM_THONG_BAO = "thong_bao/tim_kiem";
            public const string CAP_NHAT_TRANG_THAI = "thong_bao/cap_nhat_trang_thai";
            public const string CAP_NHAT_TRANG_THAI_TOAN_BO = "thong_bao/cap_nhat_trang_thai_toan_bo";
        }
        public static class LICH_SU_TIEM
        {
            public const string LICH_SU_TIEM_VACXIN = "lich_su_tiem/{ma_doi_tuong}/vacxin";
            /// <summary>
            /// PHAN_UNG_SAU_TIEM and KHAM_SANG_LOC hold two placeholders, {ma_doi_tuong} and
            /// {lich_su_tiem_id}, so a filled path needs a value for each.
            /// </summary>
            public const string PHAN_UNG_SAU_TIEM = "lich_su_tiem/{ma_doi_tuong}/vacxin/{lich_su_tiem_id}/phan_ung_sau_tiem";
            public const string KHAM_SANG_LOC = "lich_su_tiem/{ma_doi_tuong}/vacxin/{lich_su_tiem_id}/kham_sang_loc";
            public const string LICH_SU_TIEM_KHANG_NGUYEN = "lich_su_tiem/{ma_doi_tuong}/khang_nguyen";
            /// <summary>
            /// This is the bare lich_su_tiem/{ma_doi_tuong}, the same one-segment shape that
            /// KIEM_TRA_MUI_TIEM fills with the fixed word kiem_tra_mui_tiem.
            /// </summary>
            public const string LICH_SU_TIEM_VACXIN_KHANG_NGUYEN = "lich_su_tiem/{ma_doi_tuong}";
            public const string KIEM_TRA_MUI_TIEM = "lich_su_tiem/kiem_tra_mui_tiem";
            public const string LICH_SU_TIEM_THEM_PHAN_UNG_SAU_TIEM = "lich_su_tiem/tao_phan_ung_sau_tiem";
            public const string DS_LICH_SU_TIEM_THEM_PHAN_UNG_SAU_TIEM = "lich_su_tiem/tao_phan_ung_sau_tiem/danh_sach";
            /// <summary>
            /// The COVID entries move to the lich_su_tiem_covid prefix, and this one uses {hssk_id}
            /// instead of {ma_doi_tuong}. The last two entries are flat segments with no
            /// placeholder.
            /// </summary>
            public const string LICH_SU_TIEM_VACXIN_COVID = "lich_su_tiem_covid/{hssk_id}/vacxin";
            public const string LICH_SU_TIEM_THEM_KET_QUA_TIEM_COVID = "lich_su_tiem_covid/tao_ket_qua_tiem";
            public const string LICH_SU_TIEM_UPDATE_DONG_BO_KET_QUA_TIEM_COVID = "lich_su_tiem_covid/cap_nhat_dong_bo_ket_qua_tiem/danh_sach";
            public const string LICH_SU_TIEM_COVID = "lich_su_tiem_covid_new";
            public const string LICH_SU_TIEM_COVID_CHI_TIET = "lich_su_tiem_covid_chi_tiet_new";
        }
        public static class DINH_DUONG
        {
            public const string LICH_SU_DINH_DUONG = "dinh_duong/{ma_doi_tuong}";
            public const string Z_SCORE = "dinh_duong/z_score";
        }
        
        public static class DOI_TUONG
        {
            public const string TIM_KIEM_DOI_TUONG = "doi_tuong/tim_kiem";
            public const string TIM_KIEM_DOI_TUONG_BO_SUNG = "doi_tuong/tim_kiem_bo_sung";
            /// <summary>
            /// THEM_DOI_TUONG is the bare doi_tuong root. Here a placeholder fills the one position
            /// where TIM_KIEM_DOI_TUONG, TIM_KIEM_DOI_TUONG_BO_SUNG and DONG_BO_DU_LIEU have fixed
            /// words.
            /// </summary>
            public const string THONG_TIN_DOI_TUONG = "doi_tuong/{ma_doi_tuong}";
            public const string THONG_TIN_DOI_TUONG_COVID = "doi_tuong_tiem_covid/{ma_doi_tuong}";
            /// <summary>
            /// This differs from THONG_TIN_DOI_TUONG_COVID only in its placeholder name, so a
            /// filled path such as doi_tuong_tiem_covid/123 does not show which of the two produced
            /// it.
            /// </summary>
            public const string THONG_TIN_DOI_TUONG_COVID_HSSK = "doi_tuong_tiem_covid/{hssk_id}";
            public const string THEM_DOI_TUONG = "doi_tuong";
            public const string LICH_SU_MANG_THAI = "doi_tuong/{ma_doi_tuong}/lich_su_mang_thai";
            public const string THONG_TIN_LICH_SU_MANG_THAI = "doi_tuong/{ma_doi_tuong}/lich_su_mang_thai/{lich_su_mang_thai_id}";
            public const string DONG_BO_DU_LIEU = "doi_tuong/dong_bo";
            public const string THEM_DOI_TUONG_TIEM_COVID = "doi_tuong_tiem_covid";
            public const string DS_THEM_DOI_TUONG_TIEM_COVID_TELECARE = "doi_tuong_tiem_covid/dat_tiem/danh_sach";
            public const string DS_THEM_DOI_TUONG_TIEM_COVID = "doi_tuong_tiem_covid/danh_sach";
            public const string DS_THEM_DOI_TUONG_TIEM_COVID_PORTAL = "doi_tuong_tiem_covid/portal/danh_sach";
            /// <summary>
            /// The other danh_sach paths sit under doi_tuong_tiem_covid/, but this one uses its own
            /// import_doi_tuong_tiem_covid prefix.
            /// </summary>
            public const string IMPORT_DS_THEM_DOI_TUONG_TIEM_COVID = "import_doi_tuong_tiem_covid/danh_sach";
        }

        public static class CO_SO_TIEM_CHUNG
        {
            public const string XEM_CHI_TIET = "co_so_tiem_chung/{co_so_id}";
            /// <summary>
            /// The fixed word tim_kiem takes the same position after co_so_tiem_chung/ as
            /// {co_so_id} in XEM_CHI_TIET.
            /// </summary>
            public const string TIM_KIEM = "co_so_tiem_chung/tim_kiem";
        }
        
        public static class KE_HOACH_TIEM
        {
            /// <summary>
            /// TIM_KIEM is the bare ke_hoach_tiem root. Every other entry hangs below
            /// {ke_hoach_tiem_id}, and those under danh_sach_hen_tiem/{danh_sach_tre_tiem_id} need
            /// both ids filled.
            /// </summary>
            public const string TIM_KIEM = "ke_hoach_tiem";
            public const string TIM_KIEM_DOI_TUONG_BO_SUNG = "ke_hoach_tiem/{ke_hoach_tiem_id}/tim_kiem_doi_tuong_bo_sung";
            public const string CHI_TIET_KE_HOACH_TIEM = "ke_hoach_tiem/{ke_hoach_tiem_id}";
            public const string DANH_SACH_DOI_TUONG_THEO_KE_HOACH = "ke_hoach_tiem/{ke_hoach_tiem_id}/doi_tuong";
            public const string TIM_KIEM_DANH_SACH_HEN_TIEM = "ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/tim_kiem";
            public const string DANH_SACH_HEN_TIEM = "ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem";
            public const string DANH_SACH_HEN_TIEM_BO_SUNG = "ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/bo_sung";
            /// <summary>
            /// The tim_kiem and bo_sung entries above take the same position as
            /// {danh_sach_tre_tiem_id} here.
            /// </summary>
            public const string DANH_SACH_HEN_TIEM_CHI_TIET = "ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}";
            public const string TIEP_DON = "ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/tiep_don";
            public const string KHAM_SANG_LOC = "ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/kham_sang_loc";
            public const string THANH_PHAN_BUOI_TIEM = "ke_hoach_tiem/{ke_hoach_tiem_id}/thanh_phan_buoi_tiem";
            public const string KET_THUC = "ke_hoach_tiem/{ke_hoach_tiem_id}/ket_thuc";
            public const string DANH_SACH_VACXIN_TIEM = "ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/vacxin";
            public const string THUC_HIEN_TIEM = "ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/thuc_hien_tiem";
            public const string THEO_DOI_SAU_TIEM = "ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/theo_doi_sau_tiem";
            public const string TINH_TOAN_MUI_TIEM = "ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/tinh_toan_thu_tu_mui_tiem";
        }

        public static class KHAM_SANG_LOC
        {
            public const string LOGIN_PATH = "getToken";
            public const string LAY_TOKEN = "lay_token";
            public const string NHAN_KHAM_SANG_LOC = "nhan_kham_sang_loc";
        }

        public static class VACXIN
        {
            public const string DANH_MUC_VACXIN = "vacxin";
        }

        public static class KHANG_NGUYEN
        {
            public const string DANH_SACH_KHANG_NGUYEN_MUI_CO_BAN = "khang_nguyen/mui_co_ban";
            public const string DANH_MUC_KHANG_NGUYEN = "khang_nguyen";
        }

        public static class KHO
        {
            /// <summary>
            /// The eight paths combine two bases, theo_dia_ban and theo_csyt, with optional _xuat
            /// and _so_lo suffixes, always in the order _xuat then _so_lo, which gives 2×2×2
            /// entries.
            /// </summary>
            public const string PHAN_BO_VACXIN_THEO_DIA_BAN = "kho/phan_bo_vacxin_theo_dia_ban";
            public const string PHAN_BO_VACXIN_THEO_CSYT = "kho/phan_bo_vacxin_theo_csyt";
            public const string PHAN_BO_VACXIN_THEO_DIA_BAN_SO_LO = "kho/phan_bo_vacxin_theo_dia_ban_so_lo";
            public const string PHAN_BO_VACXIN_THEO_CSYT_SO_LO = "kho/phan_bo_vacxin_theo_csyt_so_lo";
            public const string PHAN_BO_VACXIN_THEO_DIA_BAN_XUAT = "kho/phan_bo_vacxin_theo_dia_ban_xuat";
            public const string PHAN_BO_VACXIN_THEO_CSYT_XUAT = "kho/phan_bo_vacxin_theo_csyt_xuat";
            public const string PHAN_BO_VACXIN_THEO_DIA_BAN_XUAT_SO_LO = "kho/phan_bo_vacxin_theo_dia_ban_xuat_so_lo";
            public const string PHAN_BO_VACXIN_THEO_CSYT_XUAT_SO_LO = "kho/phan_bo_vacxin_theo_csyt_xuat_so_lo";
        }

        public static class KHO_VAT_TU
        {
            public const string TON_KHO = "kho_vat_tu/ton_kho";
            /// <summary>
            /// Each of nhap_cap_phat, xuat_cap_phat and xuat_su_dung has a tim_kiem path and an
            /// id-placeholder detail path at the same depth. Only nhap_cap_phat and xuat_su_dung
            /// have bare-root constants, and the cap_nhat and xoa actions add one more segment
            /// after the id.
            /// </summary>
            public const string TIM_KIEM_PHIEU_NHAP_CAP_PHAT = "kho_vat_tu/nhap_cap_phat/tim_kiem";
            public const string CHI_TIET_PHIEU_NHAP_CAP_PHAT = "kho_vat_tu/nhap_cap_phat/{phieu_nhap_cap_phat_id}";
            public const string TIM_KIEM_PHIEU_XUAT_CAP_PHAT = "kho_vat_tu/xuat_cap_phat/tim_kiem";
            public const string CHI_TIET_PHIEU_XUAT_CAP_PHAT = "kho_vat_tu/xuat_cap_phat/{phieu_xuat_cap_phat_id}";
            public const string TIM_KIEM_PHIEU_XUAT_SU_DUNG = "kho_vat_tu/xuat_su_dung/tim_kiem";
            public const string CHI_TIET_PHIEU_XUAT_SU_DUNG = "kho_vat_tu/xuat_su_dung/{phieu_xuat_su_dung_id}";
            public const string PHIEU_NHAP_CAP_PHAT = "kho_vat_tu/nhap_cap_phat";
            public const string PHIEU_XUAT_SU_DUNG = "kho_vat_tu/xuat_su_dung";
            public const string CAP_NHAT_PHIEU_XUAT_SU_DUNG = "kho_vat_tu/xuat_su_dung/{phieu_xuat_su_dung_id}/cap_nhat";
            public const string XOA_PHIEU_XUAT_SU_DUNG = "kho_vat_tu/xuat_su_dung/{phieu_xuat_su_dung_id}/xoa";
            public const string XOA_PHIEU_NHAP_CAP_PHAT = "kho_vat_tu/nhap_cap_phat/{phieu_nhap_cap_phat_id}/xoa";
        }
    }
}
