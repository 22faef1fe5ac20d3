/*
 * A flat service-usage row: all strings except one decimal fee.
 */
using Business.DTO;

namespace Business.CommonBusiness
{
    public class TieuDungDichVuBO
    {
        public string TEN_TINH { get; set; }
        public string MA_CHI_NHANH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_CO_SO { get; set; }
        public string TEN_DANG_NHAP { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public string TEN_NGUOI_DANG_KY { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        /// <summary>
        /// NGAY_DANG_KY is text in whatever format it was written in. PHI_DICH_VU is the only
        /// non-string member and defaults to 0.
        /// </summary>
        public string NGAY_DANG_KY { get; set; }
        public string MA_DICH_VU { get; set; }
        public string TEN_DICH_VU { get; set; }
        public decimal PHI_DICH_VU { get; set; }
        public string LOAI_VI { get; set; }
    }
}
