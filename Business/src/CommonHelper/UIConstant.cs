/*
 * Gathers the fixed codes that the business layer shares: enums backed by short or int, plus int,
 * short and string constants. They cover facility types, administrative levels, user roles,
 * vaccination results, stock-document kinds, sorting, date formats, patient-ID service settings
 * and HL7 identifier strings. Nothing here holds state or runs logic; callers compare stored or
 * exchanged values against these members, so each value is a contract with existing data. Some
 * ideas are coded twice with different numbers, so a value from one set must not be cast into
 * another. Because the members are const, their values are compiled into every caller, and
 * changing one means rebuilding the callers.
 */
namespace Business.CommonHelper
{
    public class UIConstant
    {
        #region Loại danh sách cơ sở tiêm
        /// <summary>
        /// Uses 0 for TCMR, while LOAI_CO_SO below uses 1 for TCMR, so these two enums cannot be
        /// cast into each other. KHONG_RO is -1, which the short backing allows. Casting an
        /// undefined number to any of these enums does not throw, so check unknown input with
        /// Enum.IsDefined.
        /// </summary>
        public enum LOAI_CO_SO_TIEM : short
        {
            TCMR = 0,
            TCDV = 1,
            BENH_VIEN = 2,
            KHAC = 3,
            KHONG_RO = -1
        }
        #endregion

        /// <summary>
        /// Levels run from 0 for the top level to 4 for the lowest, and the same numbers appear as
        /// strings in the VAITRO_ID_TW to VAITRO_ID_XA role constants.
        /// </summary>
        public enum CAP_PHAN_LOAI : short
        {
            TRUNG_UONG = 0,
            KHU_VUC = 1,
            TINH_THANHPHO = 2,
            QUAN_HUYEN = 3,
            XA_PHUONG = 4,
        }

        /// <summary>
        /// Shares names with LOAI_CO_SO_TIEM but shifts TCMR to 1 and TCDV to 2. KHAC and KHONG_RO
        /// keep the same numbers in both.
        /// </summary>
        public enum LOAI_CO_SO : short
        {
            TCMR = 1, TCDV = 2, KHAC = 3, KHONG_RO = -1
        }
        public enum PHAN_LOAI_CO_SO : short
        {
            CO_SO_CONG = 0,
            CO_SO_TU = 1,
            BENH_VIEN = 2
        }

        /// <summary>
        /// Values start at 1, not 0, so a default(PHAN_UNG_SAU_TIEM) of 0 matches no named member.
        /// </summary>
        public enum PHAN_UNG_SAU_TIEM : short
        {
            KHONG_CO_PHAN_UNG = 1,
            PHAN_UNG_THONG_THUONG = 2,
            PHAN_UNG_NANG = 3,
            PHAN_UNG_KHAC = 4,
            PHAN_UNG_COVID = 5,
        }
        /// <summary>
        /// 1: Theo dõi lại sau tiêm(Đang theo dõi tồn tại mũi tiêm chưa tiêm,
        /// hoặc bộ lô, chống chỉ định KDY tiêm)
        /// 0:Không được theo dõi(Người đã hoàn thành lịch tiêm trong tabe này,
        /// mặc dù ngày kết thúc theo dõi có thể còn hạn)
        /// 2: Tất cả đối tượng ( Chọn tham số kết quả tiêm >= 0)
        /// </summary>
        public enum THANH_VIEN_THEO_DOI : short
        {
            /// <summary>
            /// The members are not in numeric order. CHO_PHE_DUYET, declared last, has the highest
            /// value, 3, so a check such as value &gt;= 0 also takes it in.
            /// </summary>
            TAT_CA = 2,
            DANG_THEO_DOI = 1,
            KHONG_THEO_DOI = 0,
            CHO_PHE_DUYET = 3
        }
        /// <summary>
        /// This is the only enum here backed by int instead of short.
        /// </summary>
        public enum DIA_CHI_TRUY_VAN : int
        {
            //Lấy tất cả địa chỉ của đối tượng (bao gồm địa chỉ tạm trú, địa chỉ hộ khẩu)
            TAT_CA = 0,
            //Chỉ lấy địa chỉ hộ khẩu của đối tượng
            HO_KHAU = 1,
            //Chỉ lấy tạm trú của đối tượng
            TAM_TRU = 2,
        }

        public enum TINH_SO_CONG_DON_BAO_CAO : short
        {
            MAC_DINH = 0,
            CONG = 1,
            CONG_DON = 2
        }

        public enum TRANG_THAI_BC05_TRUYENNHIEM : short
        {
            DANG_SOAN_THAO = 0,
            DA_GUI = 1
        }

        /// <summary>
        /// Here an injected dose is 2, but the int constant DA_TIEM in the results region is 0.
        /// Only CHONG_CHI_DINH (3) and KHONG_DONG_Y_TIEM (4) carry the same number in both sets.
        /// </summary>
        public enum TRANG_THAI_MUI_TIEM : short
        {
            CHUA_TIEM = 1,
            DA_TIEM = 2,
            CHONG_CHI_DINH = 3,
            KHONG_DONG_Y_TIEM = 4
        }

        #region Vai trò danh mục
        /// <summary>
        /// Role ids are strings, while the facility-kind ints below are numbers. For example,
        /// VAITRO_ID_TIEM_LUU_DONG "10" and COSO_TIEM_LUU_DONG 10 must be converted before they are
        /// compared.
        /// </summary>
        public const string VAITRO_ID_XA = "4";
        public const string VAITRO_ID_HUYEN = "3";
        public const string VAITRO_ID_DICHVU = "5";
        public const string VAITRO_ID_ADMIN = "6";
        public const string VAITRO_ID_KHUVUC = "1";
        public const string VAITRO_ID_TINH = "2";
        /// <summary>
        /// Sits among the role ids but holds a space, hyphen, space string rather than an id.
        /// </summary>
        public const string COSO_NAME = " - ";
        public const string VAITRO_ID_TW = "0";
        public const string VAITRO_ID_BENHVIEN = "7";
        public const string VAITRO_ID_TIEM_LUU_DONG = "10";

        public const int COSO_THUONG = 0;
        public const int COSO_DICHVU = 1;
        public const int COSO_BENHVIEN = 2;
        public const int COSO_TIEM_LUU_DONG = 10;

        public const int HINHTHUC_TIEMMR = 0;
        #endregion

        #region Loại biên bản KĐ
        /// <summary>
        /// Receipt kinds start with N_ and issue kinds start with X_, so the first letter alone
        /// tells the direction.
        /// </summary>
        public const string NHAP_NHA_CUNG_CAP = "N_NCC";
        public const string NHAP_CAP_PHAT = "N_CAP";
        public const string NHAP_TRA_LAI = "N_TRA";

        public const string XUAT_CAP_PHAT = "X_CAP";
        public const string XUAT_SU_DUNG = "X_SUD";
        public const string XUAT_HUY = "X_HUY";
        public const string XUAT_TRA_LAI = "X_TRA";
        #endregion

        #region Kết quả tiêm chủng
        /// <summary>
        /// Result codes run from 0 to 4 and differ from the TRANG_THAI_MUI_TIEM enum at 0 (DA_TIEM)
        /// and 2.
        /// </summary>
        public const int DA_TIEM = 0;
        public const int BO_LO = 1;
        public const int CHUA_TOI = 2;
        public const int CHONG_CHI_DINH = 3;
        public const int KHONG_DONG_Y_TIEM = 4;
        #endregion

        #region Dịch hệ
        public const int KHANG_NGUYEN_UON_VAN = 291;
        #endregion

        #region Dịch vụ tiêm chủng
        public const int VGBSS_ID = 1;
        #endregion

        #region Chống chỉ định
        /// <summary>
        /// Has the same value, 3, as LOAI_CO_SO_TIEM.KHAC.
        /// </summary>
        public const int LOAI_CO_SO_TIEM_KHAC = 3;
        #endregion

        #region PHẢN ỨNG SAU TIÊM
        /// <summary>
        /// Only four labels appear here. PHAN_UNG_SAU_TIEM has a fifth value, 5, which has no label
        /// in this class.
        /// </summary>
        public const string KHONG_CO_PHAN_UNG = "Không có phản ứng";
        public const string PHAN_UNG_THONG_THUONG = "Phản ứng thông thường";
        public const string TAI_BIEN_NANG = "Tai biến nặng";
        public const string PHAN_UNG_KHAC = "Phản ứng khác";
        #endregion


        #region Phân loại cơ sở tiêm chủng
        /// <summary>
        /// Ids 1 to 6 pair by position with the six labels below, so keep the two lists in step
        /// when adding a kind.
        /// </summary>
        public const short TAI_NHA_ID = 1;
        public const short TRAM_Y_TE_ID = 2;
        public const short BENH_VIEN_TUYEN_HUYEN_ID = 3;
        public const short BENH_VIEN_TUYEN_TINH_ID = 4;
        public const short Y_TE_TU_NHAN_ID = 5;
        public const short KHAC_ID = 6;

        public const string TAI_NHA = "Tại nhà";
        public const string TRAM_Y_TE = "Trạm y tế";
        public const string BENH_VIEN_TUYEN_HUYEN = "Bệnh viện tuyến huyện";
        public const string BENH_VIEN_TUYEN_TINH = "Bệnh viện tuyến tỉnh, trung ương";
        public const string Y_TE_TU_NHAN = "Y tế tư nhân";
        public const string KHAC = "Khác";

        #endregion

        #region Mũi tiêm dịch vụ
        /// <summary>
        /// Holds the same value as VGBSS_ID in the injection-service region.
        /// </summary>
        public const int VGBSS_ID_INT = 1;
        public const int BCG_ID_INT = 2;
        #endregion


        public const short LOAI_VAT_TU_DUNG_MOI = 2;
        /// <summary>
        /// The field codes (0 to 4) and the direction codes (0 or 1) form separate axes, so a 0
        /// alone does not say which axis is meant.
        /// </summary>
        public const int SORT_BY_TEN = 0;
        public const int SORT_BY_MA_DOI_TUONG = 1;
        public const int SORT_BY_NGAY_SINH = 2;
        public const int SORT_BY_TRANG_THAI_TIEM = 3;
        public const int SORT_BY_DIA_CHI = 4;
        public const int SORT_TANG_DAN = 0;
        public const int SORT_GIAM_DAN = 1;

        /// <summary>
        /// These are .NET custom format strings. HH is the 24-hour clock and h the 12-hour clock,
        /// and tt prints the culture's AM/PM designator, which is empty in some cultures.
        /// DATETIMEFORMAT_YYMMDD puts the two-digit year first, so its strings sort in date order
        /// within one century.
        /// </summary>
        public const string DATETIMEFORMAT_HHMM = "dd/MM/yyyy HH:mm";
        public const string DATETIMEFORMAT = "dd/MM/yyyy";
        public const string DATETIMEFORMAT_DDMMYY = "dd/MM/yy";
        public const string DATETIMEFORMAT_YYMMDD = "yy/MM/dd";
        public const string DATETIMEFORMAT_HHMMSS = "dd/MM/yyyy HH:mm:ss";
        public const string DATETIMEFORMAT_HHMMSS_TT = "dd/MM/yyyy h:mm:ss tt";


        #region Apis lấy ID Bệnh nhân
        #region Biến toàn cục của Apis ID BN Library hs sức khỏe
        /// <summary>
        /// The login, get and update paths are joined to this base address. HSSK_GET_TOKEN, by
        /// contrast, is a complete address on its own.
        /// </summary>
        public const string HSSK_GET_PID_BASE_URL = "http://10.60.108.33:8084";
        public const string HSSK_LOGIN_PATH = "/Services/PID/thongTinBenhNhan/Login";
        public const string HSSK_GET_PID_PATH = "/Services/PID/thongTinBenhNhan/GetPID";
        /// <summary>
        /// These credentials are compile-time constants, so changing them means rebuilding every
        /// assembly that reads them.
        /// </summary>
        public const string HSSK_LOGIN_USR = "service_user";
        public const string HSSK_LOGIN_PWD = "<PASSWORD>";
        public const string HSSK_UPDATE_PID_PATH = "/Services/PID/thongTinBenhNhan/UpdatePID";
        public const string HSSK_GET_TOKEN = "http://10.60.109.21:8080/auth/realms/hsskv2/protocol/openid-connect/token";
        #endregion

        #endregion


        #region Biến chứa giá trị hl7r4

        #region HL7 resource Patient
        /// <summary>
        /// These are HL7 system and extension identifiers. Receivers match them as exact strings,
        /// so scheme, host, path and case must stay character for character, including the http and
        /// https differences between entries.
        /// </summary>
        public const string HL7R4_IDEN_DINH_DANH_BENH_NHAN = "http://hssk.kcb.vn/identifier";
        public const string HL7R4_CODESYS_LOAI_HSSK = "https://www.moh.gov.vn/CodeSystem/LoaiHssk";
        public const string HL7R4_EXT_MA_HO_GIA_DINH = "https://www.moh.gov.vn/extension/TTBN/MaHoGiaDinh";
        public const string HL7R4_EXT_MA_QH_CHU_HO = "https://www.moh.gov.vn/extension/TTBN/MaQHCHuHo";


        public const string HL7R4_EXT_JOB = "https://www.moh.gov.vn/extension/Job";
        public const string HL7R4_CODESYS_NGHE_NGHIEP = "https://www.moh.gov.vn/CodeSystem/NgheNghiep";

        public const string HL7R4_EXT_ETHINIC = "https://www.moh.gov.vn/extension/Ethnic";

        // Extension
        public const string HL7R4_EXT_SoMuiUV = "http://dmdc.kcb.vn/extension/TTBN/soMuiUV";
        public const string HL7R4_EXT_NgayUVSS = "http://dmdc.kcb.vn/extension/TTBN/ngayUVSS";
        public const string HL7R4_EXT_TreEmBVUVSS = "http://dmdc.kcb.vn/extension/TTBN/treEmBVUVSS";
        public const string HL7R4_EXT_TrangThaiLienThong = "http://dmdc.kcb.vn/extension/TTBN/TTLT";
        public const string HL7R4_EXT_TiemChungDayDu = "http://dmdc.kcb.vn/extension/TiemChung/TiemChungDayDu";
        public const string HL7R4_EXT_NgayTiemChungDayDu = "http://dmdc.kcb.vn/extension/TiemChung/NgayTiemChungDayDu";
        public const string HL7R4_EXT_DuMuiBaiLiet = "http://dmdc.kcb.vn/extension/TiemChung/DuMuiBaiLiet";
        public const string HL7R4_EXT_NgayDuMuiBaiLiet = "http://dmdc.kcb.vn/extension/TiemChung/NgayDuMuiBaiLiet";


        public const string HL7R4_CODESYS_DAN_TOC = "http://dmdc.kcb.vn/extension/dmdcdantoc";
        public const string HL7R4_EXT_RELGION = "https://www.moh.gov.vn/extension/Relgion";
        public const string HL7R4_CODESYS_TON_GIAO = "https://www.moh.gov.vn/CodeSystem/TonGiao";
        public const string HL7R4_EXT_EDUCATION = "https://www.moh.gov.vn/extension/Education";
        public const string HL7R4_CODESYS_TRINH_DO_HOC_VAN = "https://www.moh.gov.vn/CodeSystem/TrinhDoHocVan";
        public const string HL7R4_EXT_NATIONALITY = "https://www.moh.gov.vn/extension/Nationality";
        public const string HL7R4_CODESYS_QUOC_TICH = "https://www.moh.gov.vn/CodeSystem/QuocTich";
        public const string HL7R4_IDEN_MA_BENH_NHAN = "https://www.moh.gov.vn/identifier/MaBenhNhan";
        public const string HL7R4_IDEN_CMND = "https://www.moh.gov.vn/identifier/CMND";
        public const string HL7R4_IDEN_SO_THE_KHUYET_TAT = "https://wwwmoh.gov.vn/identifier/SoTheKhuyetTat";
        public const string HL7R4_EXT_DIACHI_TINH = "http://dmdc.kcb.vn/extension/DiaChi/Tinh";
        public const string HL7R4_EXT_DIACHI_HUYEN = "http://dmdc.kcb.vn/extension/DiaChi/Huyen";
        public const string HL7R4_EXT_DIACHI_XA = "http://dmdc.kcb.vn/extension/DiaChi/Xa";
        public const string HL7R4_EXT_DIACHI_THON = "https://www.moh.gov.vn/extension/DiaChi/Thon";
        public const string HL7R4_CODESYS_DVHC = "https://www.moh.gov.vn/CodeSystem/DVHC";

        // Người bảo hộ
        public const string HL7R4_EXT_NGUOIBAOHO_CMND = "http://dmdc.kcb.vn/extension/NguoiBaoHo/CMND";
        /// <summary>
        /// Refers to the HL7 v3 RoleCode terminology, used to code the relationship between a
        /// guardian and the patient.
        /// </summary>
        public const string HL7R4_CODESYS_V3ROLECODE = "http://terminology.hl7.org/CodeSystem/v3-RoleCode";
        public const string HL7R4_CODESYS_MOIQUANHEGIADINH = "http://dmdc.kcb.vn/dmdcmoiquanhegiadinh";
        public const string HL7R4_DMDCCSKCB = "http://dmdc.kcb.vn/dmdccskcb";
        #endregion

        #region HL7 resource Immunization
        /// <summary>
        /// Identifies the coding systems and extensions used when a vaccination is sent as an
        /// Immunization resource.
        /// </summary>
        public const string HL7R4_CODESYS_VACXIN = "http://dmdc.kcb.vn/CodeSystem/Vaccine";
        public const string HL7R4_CODESYS_KHANG_NGUYEN = "https://www.moh.gov.vn/CodeSystem/KhangNguyen";
        public const string HL7R4_CODESYS_OBSERVATION = "https://www.moh.gov.vn/CodeSystem/Observation";

        public const string HL7R4_EXT_LOAIVACXIN = "http://dmdc.kcb.vn/extension/TiemChung/LoaiVacXin";
        public const string HL7R4_EXT_VGBBSS24H = "http://dmdc.kcb.vn/extension/TiemChung/VGBBss24h";
        public const string HL7R4_EXT_MOTAKETQUA = "https://www.moh.gov.vn/extension/TiemChung/MO_TA_KET_QUA";
        public const string HL7R4_EXT_COSEO = "http://dmdc.kcb.vn/extension/TiemChung/CoSeo";

        public const string HL7R4_IDEN_MUITIEMID = "https://dmdc.kcb.vn/identifier/muiTiemID";

        /// <summary>
        /// Holds a LOINC code reference whose exact text is compared like the other identifiers
        /// here.
        /// </summary>
        public const string HL7R4_LOINC_81956_5 = "https://loinc.org/81956-5/";

        public const string HL7R4_EXT_TRANGTHAI = "http://dmdc.kcb.vn/extension/TiemChung/TrangThai";
        #endregion


        #endregion


    }
}
