/*
 * Display row for one DOI_TUONG record: an integer DOI_TUONG_2_ID and almost everything else as
 * strings, dates included, so any date formatting happens wherever the object is filled.
 */
namespace Business.CommonBusiness
{
    public class LocTrungDoiTuongBO
    {
        public int DOI_TUONG_2_ID { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public string NGAY_SINH { get; set; }
        public string GIOI_TINH { get; set; }
        public string MA_DINH_DANH { get; set; }
        public string DAN_TOC { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string TENTINH { get; set; }
        public string TENXA { get; set; }
        public string TENHUYEN { get; set; }
        public string TENTINH_DANG_KY { get; set; }
        public string TENXA_DANG_KY { get; set; }
        public string TENHUYEN_DANG_KY { get; set; }
        /// <summary>
        /// Three parallel groups of four strings follow, suffixed _ME, _BO and _NGUOI_BAO_HO, each
        /// with TEN, NAM_SINH, CMT and DIEN_THOAI fields.
        /// </summary>
        public string TEN_ME { get; set; }
        public string NAM_SINH_ME { get; set; }
        public string CMT_ME { get; set; }
        public string DIEN_THOAI_ME { get; set; }
        public string TEN_BO { get; set; }
        public string NAM_SINH_BO { get; set; }
        public string CMT_BO { get; set; }
        public string DIEN_THOAI_BO { get; set; }
        public string TEN_NGUOI_BAO_HO { get; set; }
        public string NAM_SINH_NGUOI_BAO_HO { get; set; }
        public string CMT_NGUOI_BAO_HO { get; set; }
        public string DIEN_THOAI_NGUOI_BAO_HO { get; set; }
        public string TENCOSO { get; set; }
        /// <summary>
        /// Besides the ID, NGUOI_CHAM_SOC is the only non-string field; as a non-nullable int it
        /// reads 0 when unset.
        /// </summary>
        public int NGUOI_CHAM_SOC { get; set; }
        public string SO_DIEN_THOAI_CHAM_SOC { get; set; }
        public string DIA_CHI_DANG_KY { get; set; }
        public string DIA_CHI_NGUOI_TAO { get; set; }
        public string NGAY_TAO { get; set; }
        public string NGAY_CAP_NHAT_CUOI { get; set; }
    }
}
