/*
 * Shared numeric, string and enum codes with no behaviour: const fields, one static readonly list
 * and enums. Most enums use short (Int16) as their underlying type, so casting to or from short
 * keeps the listed number exactly. Several numbers repeat across members, so a bare value does not
 * show which member it came from.
 */
using System;
using System.Collections.Generic;

namespace NiisApiGateway.Common
{
    public class Constant
    {
        /// <summary>
        /// IS_ACTIVE is 0 and UN_ACTIVE is 1. ISACTIVE further down holds the same 0 as a short.
        /// </summary>
        public const int IS_ACTIVE = 0;

        public const int UN_ACTIVE = 1;

        /// <summary>
        /// 600 lies above the 100–599 range of standard HTTP status codes, so it cannot be mistaken
        /// for one.
        /// </summary>
        public const int STATUSCODE_ERROR_USER = 600;

        public const int THOI_GIAN_HET_HAN_MA_OTP = 5;
        public const int THOI_GIAN_DANG_KY_TRONG_MOT_PHUT = 1;
        public const int THOI_GIAN_TAM_KHOA_DANG_KY_THEO_DEVICE = 5;

        public const int MAX_MESSAGE = 100;
        public const int INTERVAL_DEFAULT = 10;
        /// <summary>
        /// This is the same number as COSO_HINH_THUC.XA, so the two compare equal once the enum is
        /// cast.
        /// </summary>
        public const int CO_SO_CAP_XA = 4;
        /// <summary>
        /// Phân loại mở rộng dùng chung cho nhiều nghiệp vụ (thường nhờ vào loại hình đơn vị khi liên kết)
        /// </summary>
        public const int PHAN_LOAI_MO_RONG = 0;
        public const int SMS_PRICING_DEFAULT = 100;

        public const int THOI_GIAN_KHOA_SAI_DANG_NHAP = 10;
        public const int THOI_GIAN_KHOA_SAI_MA_THE_CAO = 30;
        public const int PAGE_SIZE_20 = 20;

        /// <summary>
        /// The result is twelve digits, two each for year, month, day, 24-hour hour, minute and
        /// second. With only a two-digit year, these strings sort chronologically only within one
        /// century.
        /// </summary>
        public const string YYMMDDHHMMSS_FORMAT = "yyMMddHHmmss";
        public const string PROVIDER_NAME = "YTDP";
        public const string SERVICE_NAME = "TNTC";
        public const string TEN_GIAO_DICH_THE_CAO = "Nạp tiền thẻ cào";
        /// <summary>
        /// {0} is a composite-format slot for string.Format, so any literal brace added to this
        /// text would have to be doubled.
        /// </summary>
        public const string NOI_DUNG_DANG_KY_DICH_VU = "Đăng ký dịch vụ {0} qua Cổng thông thông tin";

        public const int TY_GIA_VND_XU = 1000;

        public static class TOPUP_RESULT
        {
            /// <summary>
            /// No code is in both SUCCESS and INVALID, and "06" is in neither, so testing against
            /// INVALID alone leaves such codes unclassified.
            /// </summary>
            public static readonly List<string> INVALID = new List<string>() { "01", "02", "03", "04", "05", "07" };
            public const string SUCCESS = "00";
        }

        public const string DATETIMEFORMAT_HHMM = "dd/MM/yyyy HH:mm";

        public const string DATETIMEFORMAT_HHMMSS = "dd/MM/yyyy HH:mm:ss";

        /// <summary>
        /// hh is a 12-hour clock and tt the AM/PM designator, whose text comes from the formatting
        /// culture; the two formats above use a 24-hour HH instead.
        /// </summary>
        public const string DATETIMEFORMAT_HHMMSS_TT = "dd/MM/yyyy hh:mm:ss tt";

        public enum LOGIN_CODE : short
        {
            DANG_NHAP_THANH_CONG = 100,
            SAI_THONG_TIN = 201,
            TAI_KHOAN_BI_KHOA = 401
        }

        public enum CODE : Int16
        {
            SUCCESS = 1,
            ERROR = 2,
            LOCKED = 3,
            ERROR_NOT_ENOUGH_MONEY = 21
        }
        /// <summary>
        /// Value 6 is unassigned, so code that loops over or range-checks these members cannot
        /// assume consecutive numbers.
        /// </summary>
        public enum COSO_HINH_THUC : short
        {
            TRUNG_UONG = 0,
            KHU_VUC = 1,
            TINH = 2,
            HUYEN = 3,
            XA = 4,
            CO_SO_DICH_VU = 5,
            BENH_VIEN = 7
        }

        public enum SMS_TYPE : short
        {
            KHONG_DAU = 0,
            CO_DAU = 1
        }

        public enum LOAI_GIAO_DICH_VAS : short
        {
            NAP_TIEN = 1,
            DANG_KY_DICH_VU = 2
        }

        public enum LOCK_STATUS : short
        {
            DA_KHOA = 1,
            KHONG_KHOA = 0
        }
        public enum NGUOI_CHAM_SOC : short
        {
            ME = 1,
            BO = 2,
            KHAC = 3
        }
        public enum PHAN_LOAI_CO_SO : short
        {
            CO_SO_CONG = 0,
            CO_SO_TU = 1,
            BENH_VIEN = 2
        }

        public enum TRANSACTION_CODE : short
        {
            THANH_CONG = 1,
            TAI_KHOAN_KHONG_DU = 2
        }

        public enum SO_LAN_DANG_KY_TOI_DA : short
        {
            TRONG_MOT_PHUT = 3,
            TRONG_MOT_NGAY = 5
        }

        public enum TRANG_THAI_DANG_NHAP : short
        {
            TAI_KHOAN_KHONG_TON_TAI = 1,
            TAI_KHOAN_SAI_THONG_TIN = 2,
            TAI_KHOAN_BI_KHOA = 3,
            TAI_KHOAN_DUNG_THONG_TIN = 4
        }

        /// <summary>
        /// Trạng thái đăng nhập thiết bị
        /// </summary>
        public enum TRANG_THAI_DANG_NHAP_THIET_BI : short
        {
            CHUA_TON_TAI_THIET_BI_DANG_NHAP = 1,
            THIET_BI_DANG_BI_KHOA = 2,
            THIET_BI_KHONG_BI_KHOA = 3,
        }

        /// <summary>
        /// Each value equals the standard HTTP status number, so casting to int gives the status
        /// code directly.
        /// </summary>
        public enum CLIENT_ERROR : Int16
        {
            Bad_Request = 400,
            Unauthorized = 401,
            Forbidden = 403,
            Not_Found = 404,
            Method_Not_Allowed = 405
        }

        public enum TABLET_CODE : short
        {
            SUCCESS = 100,
            ERROR = 500,
            CONFIRM = 301,
            DUPLICATE = 302
        }

        /// <summary>
        /// Trạng thái lịch sử đăng ký
        /// </summary>
        public enum TRANG_THAI_LICH_SU_DANG_KY : short
        {
            THANH_CONG = 1,
            THAT_BAI = 2,
            KHONG_HOP_LE = 3
        }

        public enum TRANG_THAI_LICH_SU_DANG_NHAP : short
        {
            DANG_NHAP_DUNG = 1,
            DANG_NHAP_SAI = 0
        }

        public enum HIEU_LUC : short
        {
            KHONG = 0,
            CO = 1
        }

        public enum TRANG_THAI_SMS : short
        {
            CHUA_GUI = 0,
            DA_GUI = 1
        }

        public enum HEN_TIEM_TRANGTHAITIEM : short
        {
            CHUA_BAT_DAU = 0,
            TIEP_DON = 1,
            SANG_LOC = 2,
            THUC_HIEN_TIEM = 3,
            THEO_DOI_SAU_TIEM = 4
        }

        public enum TRANG_THAI_THUC_HIEN_TIEM : short
        {
            CHUA_HOAN_THANH = 0,
            DA_HOAN_THANH = 1
        }

        public enum TRANG_THAI_PHE_DUYET : short
        {
            CHUA_PHE_DUYET = 0,
            DA_PHE_DUYET = 1,
            TU_CHOI = 2
        }

        /// <summary>
        /// The underlying type here is int, as it is for HINH_THUC_DANG_KY_DICH_VU, not short, so
        /// assigning these to a short needs an explicit cast.
        /// </summary>
        public enum HIEN_THI_MAC_DINH : int
        {
            HIEN_THI = 0,
            KHONG_HIEN_THI = 1
        }

        public enum HINH_THUC_DANG_KY_DICH_VU : int
        {
            MT = 1,
            MO = 2,
            THE_CAO = 3
        }

        public enum THEO_DOI : short
        {
            KHONG_THEO_DOI = 0,
            THEO_DOI = 1
        }

        public enum TRANG_THAI_HIEN_THI : short
        {
            KHONG_MAC_DINH = 0,
            MAC_DINH = 1
        }

        /// <summary>
        /// Trạng thái lịch sử tiêm
        /// </summary>
        public enum TRANG_THAI_LST : short
        {
            /// <summary>
            /// No member has the value 0, so a default or uninitialised TRANG_THAI_LST holds 0,
            /// which matches none of the named states.
            /// </summary>
            CHUA_TIEM = 1,
            DA_TIEM = 2,
            CHONG_CHI_DINH = 3,
            KHONG_DONG_Y_TIEM = 4
        }

        public enum VAITROBUOITIEM : short
        {
            NGUOI_PHU_TRACH = 1,
            NGUOI_TIEP_DON = 2,
            NGUOI_KHAM_SANG_LOC = 3,
            NGUOI_TIEM = 4,
            NGUOI_QL_SAU_TIEM = 5
        }


        public const short ISACTIVE = 0;

        /// <summary>
        /// This is kept as a string, unlike the short codes below, so comparing it with a numeric
        /// id needs a conversion.
        /// </summary>
        public const string PHAN_UNG_THONG_THUONG_KHAC_ID = "7";

        public const short KHONG_CO_PHAN_UNG = 1;
        public const short PHAN_UNG_THONG_THUONG = 2;
        public const short PHAN_UNG_NANG = 3;
        public const short PHAN_UNG_KHAC = 4;
        public const short PHAN_UNG_COVID = 5;

        /// <summary>
        /// Tình trạng sau tiêm
        /// </summary>
        public const short TINHTRANG_KHOI_ID = 1;
        /// <summary>
        /// Each text follows its id, and ids 1 to 4 map in order to the four strings in this block,
        /// so change an id and its text together.
        /// </summary>
        public const string TINHTRANG_KHOI = "Khỏi";
        public const short TINHTRANG_DICHUNG_ID = 2;
        public const string TINHTRANG_DICHUNG = "Di chứng";
        public const short TINHTRANG_TUVONG_ID = 3;
        public const string TINHTRANG_TUVONG = "Tử vong";
        public const short TINHTRANG_KHAC_ID = 4;
        public const string TINHTRANG_KHAC = "Khác";
        public static class OS_TYPE
        {
            /// <summary>
            /// All values are lowercase and one contains a space. String == in C# is ordinal and
            /// case-sensitive, so input must match the spelling and case exactly to compare equal
            /// that way.
            /// </summary>
            public const string ANDROID = "android";

            public const string IOS = "ios";

            public const string WINDOW_PHONE = "windows phone";
        }
    }
}
