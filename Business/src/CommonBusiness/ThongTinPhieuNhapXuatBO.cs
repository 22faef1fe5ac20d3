/*
 * Ten auto-properties with no logic. GIAO_DICH_ID is the only non-nullable one; NGUOI_XUAT,
 * KHO_XUAT, KHO_NHAP and NGUON_GIAO_DICH_ID are decimal? and read null when unset, while
 * CAN_BO_XUAT is a string.
 */
using System;

namespace Business.CommonBusiness
{
    public class ThongTinPhieuNhapXuatBO
    {
        public decimal GIAO_DICH_ID { get; set; }
        public string MA_LOAI_GIAO_DICH { get; set; }
        public decimal? NGUOI_XUAT { get; set; }
        public DateTime? NGAY_GIAO_DICH { get; set; }
        public decimal? KHO_XUAT { get; set; }
        public decimal? KHO_NHAP { get; set; }
        public string MA_GIAO_DICH { get; set; }
        public string GHI_CHU { get; set; }
        public string CAN_BO_XUAT { get; set; }
        public decimal? NGUON_GIAO_DICH_ID { get; set; }
    }
}
