/*
 * A data holder in which every field except the decimal KE_HOACH_TIEM_ID may be null. IS_ACTIVE is
 * a decimal here rather than the short used by the other classes. NGAY_BAT_DAU, NGAY_KET_THUC and
 * SO_NGAY_TIEM are stored independently.
 */
using System;
namespace Business.CommonBusiness
{
    public class KeHoachTiemBO
    {
        public decimal? CO_SO_ID { get; set; }
        public short? DONE { get; set; }
        public decimal? IS_ACTIVE { get; set; }
        public decimal KE_HOACH_TIEM_ID { get; set; }
        public DateTime? NGAY_BAT_DAU { get; set; }
        public DateTime? NGAY_SUA { get; set; }
        public DateTime? NGAY_TAO { get; set; }
        public decimal? NGUOI_KY_THU_MOI { get; set; }
        public decimal? NGUOI_SUA { get; set; }
        public decimal? NGUOI_TAO { get; set; }
        public int? SO_NGAY_TIEM { get; set; }
        public DateTime? NGAY_KET_THUC { get; set; }
    }
}
