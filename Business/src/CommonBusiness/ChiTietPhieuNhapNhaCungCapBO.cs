/*
 * Holds one transaction row per GIAO_DICH_ID with quantity, price, warehouse and supplier fields.
 * No total is computed in this class.
 */
using System;

namespace Business.CommonBusiness
{
    public class ChiTietPhieuNhapNhaCungCapBO
    {
        public DateTime? NGAY_GIAO_DICH { get; set; }
        public decimal SO_LUONG { get; set; }
        /// <summary>
        /// DON_GIA is nullable while SO_LUONG is not, so a price can be missing even when a
        /// quantity is present.
        /// </summary>
        public decimal? DON_GIA { get; set; }
        public string TEN_KHO_NHAP { get; set; }
        public string MA_GIAO_DICH { get; set; }
        public decimal? NGUON_GIAO_DICH_ID { get; set; }
        public decimal? KHO_XUAT { get; set; }
        public string GHI_CHU { get; set; }
        public decimal GIAO_DICH_ID { get; set; }
        public decimal? NHA_CUNG_CAP_ID { get; set; }
        public string CAN_BO_NHAP { get; set; }
        /// <summary>
        /// TONG_SO_LUONG and TONG_TIEN are non-nullable, so unset totals read 0. No code here
        /// checks them against SO_LUONG or DON_GIA.
        /// </summary>
        public decimal TONG_SO_LUONG { get; set; }
        public decimal TONG_TIEN { get; set; }
        public decimal KHO_NHAP { get; set; }
        public string MA_LOAI_GIAO_DICH { get; set; }
    }
}
