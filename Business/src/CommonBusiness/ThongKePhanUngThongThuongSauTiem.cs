/*
 * A per-lot report row: vaccine descriptors as strings, followed by three decimal counters.
 */
namespace Business.CommonBusiness
{
    public class ThongKePhanUngThongThuongSauTiem
    {
        public string LOAI_VAC_XIN { get; set; }
        public string TEN_VACXIN { get; set; }
        public string TEN_NHA_SAN_XUAT { get; set; }
        public string SO_DANG_KY { get; set; }
        public string HAN_DUNG { get; set; }
        public string LO_VACXIN { get; set; }
        /// <summary>
        /// The three counters are decimal, not int, and read as 0 when not set.
        /// </summary>
        public decimal SOT_NHO_HON_39 { get; set; }
        public decimal SUNG_DAU_VIEM { get; set; }
        public decimal KHAC { get; set; }
        public string MA_CSKCB { get; set; }
        public string MA_VACXIN { get; set; }
    }
}
