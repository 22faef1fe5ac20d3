/*
 * Flat, behavior-free holder for one row, exposing public auto-properties that callers set and
 * read directly. SO_LUONG_XUAT and VAT_TU_ID are non-nullable and read as zero until assigned.
 * SO_LUONG_TON, DON_GIA and the other decimal? and DateTime? fields stay null.
 */
using System;

namespace Business.CommonBusiness
{
    public class ChiTietPhieuXuatBO
    {
        public decimal GIAO_DICH_ID { get; set; }
        public string MA_LOAI_GIAO_DICH { get; set; }
        public string MA_GIAO_DICH { get; set; }
        public string TITLE { get; set; }
        public short? TRANG_THAI_ID { get; set; }
        public string DON_VI_NHAN { get; set; }
        public string TEN_KHO_XUAT { get; set; }
        public string NGUOI_XUAT { get; set; }
        public DateTime? NGAY_XUAT { get; set; }
        public string GHI_CHU { get; set; }
        public string TEN_VAT_TU { get; set; }
        /// <summary>
        /// SO_LUONG_TON is stored as given, and nothing here compares it with SO_LUONG_XUAT.
        /// </summary>
        public decimal? SO_LUONG_TON { get; set; }
        public decimal SO_LUONG_XUAT { get; set; }
        public string DON_VI_TINH { get; set; }
        public string NHA_SAN_XUAT { get; set; }
        public decimal? DON_GIA { get; set; }
        public decimal VAT_TU_ID { get; set; }
        public string SO_LO { get; set; }
        public DateTime? NGAY_SAN_XUAT { get; set; }
        public DateTime? HAN_SU_DUNG { get; set; }
        public decimal? NHA_SAN_XUAT_ID { get; set; }
        public string QUY_CACH_DONG_GOI { get; set; }
        public string CHI_THI_DONG_BANG { get; set; }
        public string CHI_THI_NHIET_DO { get; set; }
        public decimal? KHO_XUAT_ID { get; set; }
        public decimal? CAN_BO_XUAT_ID { get; set; }
        public string TEN_NGUOI_XUAT { get; set; }
        public string TEN_DON_VI_CHA { get; set; }
    }
}
