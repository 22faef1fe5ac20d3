/*
 * Plain data holder with no behavior. Only TRANG_THAI, HUYEN_ID and XA_ID are nullable, while
 * DAI_LY_ID, CO_SO_ID, TINH_ID and the short fields read zero when unset.
 */
namespace Business.CommonBusiness
{
    public class DaiLyBO
    {
        public decimal DAI_LY_ID { get; set; }
        public string TEN_CO_SO { get; set; }
        public string MA_DAI_LY { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public short? TRANG_THAI { get; set; }
        public int TINH_ID { get; set; }
        public int? HUYEN_ID { get; set; }
        public int? XA_ID { get; set; }
        public decimal CO_SO_ID { get; set; }
        public short LOAI_CO_SO { get; set; }
        public short HINH_THUC { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public decimal SO_DU_TAI_KHOAN { get; set; }
        /// <summary>
        /// NGAY_KICH_HOAT is kept as a string rather than a DateTime, so no date parsing or
        /// validation happens here.
        /// </summary>
        public string NGAY_KICH_HOAT { get; set; }
        public short GUI_TIN_NHAN_NHAC_LICH { get; set; }
        public string MA_CONG_TAC_VIEN_MG { get; set; }
    }
}
