using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    /// <summary>
    /// Phan anh bang Nha_san_xuat
    /// </summary>
    public class NHA_SAN_XUAT
    {
        [Key]
        public decimal NHA_SAN_XUAT_ID { get; set; } //1 - NHA_SAN_XUAT_ID

        public string TEN_NHA_SAN_XUAT { get; set; } //2 - TEN_NHA_SAN_XUAT

        public Nullable<DateTime> NGAY_TAO { get; set; } //3 - NGAY_TAO

        public Nullable<decimal> NGUOI_TAO { get; set; } //4 - NGUOI_TAO

        public Nullable<DateTime> NGAY_SUA { get; set; } //5 - NGAY_SUA

        public Nullable<decimal> NGUOI_SUA { get; set; } //6 - NGUOI_SUA

        public Nullable<short> IS_ACTIVE { get; set; } //7 - IS_ACTIVE

        /// <summary>
        /// Its type, short, matches the country table's key.
        /// </summary>
        public Nullable<short> QUOC_GIA_ID { get; set; } //8 - QUOC_GIA_ID

        /// <summary>
        /// Ghi chu
        /// </summary>
        public string GHI_CHU { get; set; } //9 - GHI_CHU

        /// <summary>
        /// Dia chi
        /// </summary>
        public string DIA_CHI { get; set; } //10 - DIA_CHI

        /// <summary>
        /// Ma dinh danh cua nha san xuat vacxin (danh cho nhung nha san xuat vacxin lien he vung an)
        /// </summary>
        public string MVX_CODE { get; set; } //11 - NHA_SAN_XUAT_CODE
    }

}
