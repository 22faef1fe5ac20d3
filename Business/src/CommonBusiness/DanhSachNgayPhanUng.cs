/*
 * A flat row of ids, a lot string, a numeric code and vaccine descriptors, with the date values
 * kept as text.
 */
namespace Business.CommonBusiness
{
    public class DanhSachNgayPhanUng
    {
        public decimal DOI_TUONG_2_ID { get; set; }
        public decimal VACXIN_ID { get; set; }
        public string LO_VACXIN { get; set; }
        public int PHAN_UNG_ID { get; set; }
        /// <summary>
        /// NGAY_TIEM and HAN_DUNG are strings, not DateTime, so their format is whatever the code
        /// filling them supplies.
        /// </summary>
        public string NGAY_TIEM { get; set; }

        public string TEN_VACXIN { get; set; }
        public string LOAI_VAC_XIN { get; set; }
        public string TEN_NHA_SAN_XUAT { get; set; }
        public string SO_DANG_KY { get; set; }
        public string HAN_DUNG { get; set; }
    }
}
