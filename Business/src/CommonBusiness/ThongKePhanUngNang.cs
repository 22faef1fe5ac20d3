/*
 * A flat report row for one person and one vaccination event: all strings except two int codes.
 */
namespace Business.CommonBusiness
{
    public class ThongKePhanUngNang
    {
        public string HO_TEN { get; set; }
        /// <summary>
        /// GIOI_TINH and TINH_TRANG are non-nullable ints, so an unset value reads as 0, the same
        /// as a stored code 0.
        /// </summary>
        public int GIOI_TINH { get; set; }
        public string NGAY_SINH { get; set; }
        public string DIACHI { get; set; }
        public string TEN_VACXIN { get; set; }
        public string TEN_NHA_SAN_XUAT { get; set; }
        public string SO_DANG_KY { get; set; }
        public string LO_VACXIN { get; set; }
        public string HAN_DUNG { get; set; }
        public string TEN_NHA_CUNG_CAP { get; set; }
        public string TENCOSO { get; set; }
        /// <summary>
        /// NGAY_TIEM, NGAY_SINH and HAN_DUNG are strings, so sorting them compares text. If they
        /// hold dd/MM/yyyy text, "02/01/…" sorts before "10/12/…" whatever the years are.
        /// </summary>
        public string NGAY_TIEM { get; set; }
        public string VI_TRI_TIEM { get; set; }
        public string TRIEU_CHUNG { get; set; }
        public string CACH_XU_TRI { get; set; }
        public int TINH_TRANG { get; set; }
        public string KET_LUAN { get; set; }
        public string KET_QUA { get; set; }
        public string MA_CSKCB { get; set; }
        public string MA_VACXIN { get; set; }
    }
}
