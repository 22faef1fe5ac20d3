using System.Configuration;

namespace Business.CommonHelper
{
    /// <summary>
    /// Values shared by the business classes. Levels (CAP_ID) follow one scale throughout:
    /// 0 central, 1 region, 2 province, 3 district, 4 commune.
    /// </summary>
    public class Constant
    {
        /// <summary>
        /// IS_ACTIVE 0 marks a live row; it is also written into raw SQL as text.
        /// </summary>
        public const int IS_ACTIVE = 0;

        /// <summary>
        /// Names of the appSettings entries that hold the Elasticsearch server, its account and
        /// index names.
        /// </summary>
        public const string ELASTICSEARCH_SERVER = "ELASTICSEARCH_SERVER";
        public const string ELASTICSEARCH_USERNAME = "ELASTICSEARCH_USERNAME";
        public const string ELASTICSEARCH_PASSWORD = "ELASTICSEARCH_PASSWORD";
        public const string ELASTICSEARCH_DEFAULT_INDEX = "ELASTICSEARCH_DEFAULT_INDEX";
        public const string ELASTICSEARCH_DEFAULT_COVID_INDEX = "ELASTICSEARCH_DEFAULT_COVID_INDEX";
        public const string ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX = "ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX";

        /// <summary>
        /// The vaccination-history index, where the DoiTuongLichSuTiemBo documents are written.
        /// </summary>
        public static readonly string DefaultSearchIndex = ConfigurationManager.AppSettings[ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX];

        /// <summary>
        /// Search pages are numbered from 1.
        /// </summary>
        public const int ELASTICSEARCH_PAGE_START_VALUE = 1;

        public static class Elasticsearch
        {
            public const string Field_DOI_TUONG_KHOA_SO_THEO_DP_TIEM = "DOI_TUONG_KHOA_SO_THEO_DP_TIEM";
        }

        /// <summary>
        /// Password hash algorithms, stored in DM_NGUOIDUNG.THUAT_TOAN and compared without case.
        /// </summary>
        public static class THUAT_TOAN
        {
            public const string MD5_SHA1 = "MD5_SHA1";
            public const string SHA1 = "SHA1";
            public const string SHA256 = "SHA256";
        }

        public enum GIOI_TINH : short
        {
            NAM = 0,
            NU = 1,
            KHONG_XAC_DINH = 2
        }

        /// <summary>
        /// DOI_TUONG_2.NGUNG_THEO_DOI: 0 (or null) while the subject is followed.
        /// </summary>
        public enum NGUNG_THEO_DOI : short
        {
            DANG_THEO_DOI = 0,
            NGUNG_THEO_DOI = 1
        }

        public enum CAP_DIA_DANH
        {
            TINH = 2,
            HUYEN = 3,
            XA = 4
        }

        public enum KEYS_ID
        {
            TRUNGUONG = 0,
            ALLDIAPHUONG = 1,
            TINH = 2,
            HUYEN = 3,
            XA = 4
        }

        public enum WITHMENU_LEVEL
        {
            TUYEN_TW = 0,
            TUYEN_TINH = 2,
            TUYEN_HUYEN = 3,
            TUYEN_XA = 4,
            TRAM_Y_TE = 5
        }

        /// <summary>
        /// Level ids as the search documents store them (CAP_NGUOI_TIEM_ID, CAP_GHI_NHAN_ID).
        /// </summary>
        public static class CapDonVi
        {
            public const int TW = 0;
            public const int TINH = 2;
            public const int HUYEN = 3;
            public const int XA = 4;
        }

        /// <summary>
        /// VACXIN_2.VACXIN_ID of the programme vaccines, as the report SQL names them.
        /// </summary>
        public enum VACXIN_ID
        {
            VGBSS = 1,
            BCG = 2,
            OPV = 4,
            DPT = 5,
            SOI = 6,
            VNNB = 7,
            MR = 10
        }

        /// <summary>
        /// Kind of the last change recorded on a vaccination-history document (LAST_UPDATE_TYPE).
        /// </summary>
        public enum TYPE_UPDATE
        {
            THEM_MOI_LICH_SU_TIEM = 1,
            TIEM_CHUNG_UONV = 2,
            TIEM_CHUNG_JEV = 3,
            TIEM_CHUNG_DENGUE = 4
        }

        public enum COHORT_TYPE_ID
        {
            COHORT_THUC_PHAM_ID = 1,
            COHORT_LAO_HOA_HOC_ID = 2
        }

        public enum EnumType
        {
            TRUE = 1
        }

        public static class CommonConstant
        {
            public enum ACTIVE_STATUS : short
            {
                NOT_DELETE = 0
            }

            public const short STATUS_ACTIVE = 0;
            /// <summary>DICH_VU_DANG_KY.KHOA of a subscription that is not locked.</summary>
            public const short KHOA_MO = 0;
            /// <summary>DANH_SACH_TRE_TIEM.DA_MOI_TIEM of a booking not yet invited.</summary>
            public const short TRANG_THAI_CHUA_MOI_TIEM = 0;
        }
    }
}
