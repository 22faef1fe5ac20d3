/*
 * A flat data holder keyed by GIAO_DICH_ID. NGAY_GIAO_DICH and HAN_SU_DUNG are kept as strings.
 * Ids such as NHA_SAN_XUAT_ID and the KHO values are nullable decimals, and LOAI_GIAO_DICH is a
 * plain int. TEN_KHO_NHAP and TEN_KHO_XUAT carry names next to the KHO_NHAP and KHO_XUAT ids.
 */
namespace Business.CommonBusiness
{
    public class GiaoDichSoQuanLyBO
    {   public string NGAY_GIAO_DICH { get; set; }
        public decimal GIAO_DICH_ID { get; set; }
        public string MA_GIAO_DICH { get; set; }
        public string SO_LO { get; set; }
        public string HAN_SU_DUNG { get; set; }
        public decimal? DON_GIA { get; set; }
        public string TEN_NHA_SAN_XUAT { get; set; }
        public decimal? NHA_SAN_XUAT_ID { get; set; }
        public decimal? NHA_CUNG_CAP_ID { get; set; }
        public string CHI_THI_DONG_BANG { get; set; }
        public string CHI_THI_NHIET_DO { get; set; }
        public string GHI_CHU { get; set; }
        public decimal? KHO_ID { get; set; }
        public decimal? KHO_NHAP { get; set; }
        public decimal? KHO_XUAT { get; set; }
        public int LOAI_GIAO_DICH { get; set; }
        public string TEN_KHO_NHAP { get; set; }
        public string TEN_KHO_XUAT { get; set; }
        /// <summary>
        /// The SO_ quantities from here down to SO_HIEN_CO are non-nullable decimals, so an unset
        /// one reads as 0, never null.
        /// </summary>
        public decimal SO_NHAP_NCC { get; set; }
        public decimal SO_NHAP_CP { get; set; }
        public decimal SO_NHAP_TL { get; set; }
        public decimal SO_XUAT_CP { get; set; }
        public decimal SO_XUAT_SD { get; set; }
        public decimal SO_XUAT_H { get; set; }
        public decimal SO_XUAT_TL { get; set; }
        public decimal SO_XUAT_KD { get; set; }
        public decimal SO_HIEN_CO { get; set; }
    }
}
