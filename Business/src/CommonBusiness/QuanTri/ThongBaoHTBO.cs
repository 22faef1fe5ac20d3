/*
 * NGAY_HET_HAN and DANH_SACH_NGUOI_NHAN are plain strings, so this class parses neither a date nor
 * a list.
 */
namespace Business.CommonBusiness.QuanTri
{
    public class ThongBaoHTBO
    {
        public decimal THONG_BAO_HE_THONG_ID { get; set; }
        public string NOI_DUNG { get; set; }
        public string NGAY_HET_HAN { get; set; }
        public string DANH_SACH_NGUOI_NHAN { get; set; }
        public short IS_ACTIVE { get; set; }
    }
}
