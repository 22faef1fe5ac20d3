/*
 * Flat carrier for one detail row, with auto-properties and no behavior, so nothing here validates
 * or links the fields. Callers fill and read them directly. Nullable fields (decimal?, DateTime?,
 * short?) report null when unset. Non-nullable decimal and short fields such as VAT_TU_ID,
 * TONG_SO_LUONG, TONG_TIEN and TCMR read as zero, so zero there cannot signal absence.
 */
using System;
namespace Business.CommonBusiness
{
    public class ChiTietPhieuNhapBO
    {
        public decimal GIAO_DICH_ID { get; set; }
        public string MA_LOAI_GIAO_DICH { get; set; }
        public decimal? NGUON_GIAO_DICH { get; set; }
        public DateTime? NGAY_NHAP { get; set; }
        public decimal? SO_LUONG { get; set; }
        /// <summary>
        /// SO_LUONG_NHAP_CU is non-nullable, unlike SO_LUONG, so it reads 0 rather than null when
        /// not assigned.
        /// </summary>
        public decimal SO_LUONG_NHAP_CU { get; set; }
        public decimal? DON_GIA { get; set; }
        public decimal? KHO_XUAT_ID { get; set; }
        public decimal? KHO_NHAP_ID { get; set; }
        public string TEN_KHO_NHAP { get; set; }
        public string TEN_NGUOI_NHAP { get; set; }
        public string MA_GIAO_DICH { get; set; }
        public string MA_GIAO_DICH_XUAT { get; set; }
        public decimal? NHA_CUNG_CAP_ID { get; set; }
        public decimal? NGUON_CUNG_CAP_ID { get; set; }
        public string TEN_KHO_XUAT { get; set; }
        public string TEN_NGUOI_XUAT { get; set; }
        public DateTime? NGAY_XUAT { get; set; }
        public string TITLE { get; set; }
        public string TEN_VAT_TU { get; set; }
        public string DON_VI_TINH { get; set; }
        public decimal VAT_TU_ID { get; set; }
        public string QUY_CACH_DONG_GOI { get; set; }
        public string SO_LO { get; set; }
        public DateTime? NGAY_SAN_XUAT { get; set; }
        public DateTime? HAN_SU_DUNG { get; set; }
        /// <summary>
        /// TONG_SO_LUONG and TONG_TIEN are stored values and are not computed here from SO_LUONG
        /// and DON_GIA, so whoever fills the object must keep them consistent.
        /// </summary>
        public decimal TONG_SO_LUONG { get; set; }
        public decimal TONG_TIEN { get; set; }
        public string TEN_NHA_CUNG_CAP { get; set; }
        public string GHI_CHU { get; set; }
        /// <summary>
        /// The short? fields CHI_THI_DONG_BANG_ID and CHI_THI_NHIET_DO_ID and the strings
        /// CHI_THI_DONG_BANG and CHI_THI_NHIET_DO are set independently, and the class does not tie
        /// them together.
        /// </summary>
        public short? CHI_THI_DONG_BANG_ID { get; set; }
        public short? CHI_THI_NHIET_DO_ID { get; set; }
        public string CHI_THI_DONG_BANG { get; set; }
        public string CHI_THI_NHIET_DO { get; set; }
        public decimal GIAO_DICH_VAT_TU { get; set; }
        public decimal? NGUOI_XUAT_ID { get; set; }
        public decimal? NHA_SAN_XUAT_ID { get; set; }
        public decimal SO_LUONG_QUY_DOI { get; set; }
        public decimal LOAI_VAT_TU_ID { get; set; }
        public string NHA_SAN_XUAT { get; set; }
        public decimal? CAN_BO_XUAT_ID { get; set; }
        public decimal CAN_BO_NHAP_ID { get; set; }
        public string TEN_NGUON_CUNG_CAP { get; set; }
        public short TCMR { get; set; }
    }
}
