/*
 * Flat NguoiDung record whose uppercase property names are used verbatim by any JSON mapping.
 * NGUOI_DUNG_ID, TRANG_THAI, CO_SO_ID and DM_VAI_TRO_ID are nullable, so unset values stay null.
 */
namespace Business.CommonBusiness.API
{
    public class NguoiDung
    {
        public decimal? NGUOI_DUNG_ID { get; set; }
        public string TEN_DANG_NHAP { get; set; }
        public string MAT_KHAU_MA_HOA { get; set; }
        public string MAT_KHAU_SALT { get; set; }
        public string THUAT_TOAN { get; set; }
        public string EMAIL { get; set; }
        public string DIEN_THOAI { get; set; }
        public short? TRANG_THAI { get; set; }
        public int? CO_SO_ID { get; set; }
        public short? DM_VAI_TRO_ID { get; set; }
    }
}
