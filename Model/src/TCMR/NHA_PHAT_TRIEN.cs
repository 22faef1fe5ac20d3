/*
 * Holds one record keyed by NHA_PHAT_TRIEN_ID as plain settable properties; the class has no
 * constructor logic, validation or methods, so every value it holds is exactly what a caller
 * assigned.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    /// <summary>
    /// Phan anh bang Nha_phat_trien
    /// </summary>
    public class NHA_PHAT_TRIEN
    {

        [Key]
        public decimal NHA_PHAT_TRIEN_ID { get; set; } //1 - NHA_PHAT_TRIEN_ID

        public string TEN_CONG_TY { get; set; } //2 - TEN_CONG_TY

        public string TEN_PHAN_MEM { get; set; } //3 - TEN_PHAN_MEM

        public string GIAY_PHEP_KINH_DOANH { get; set; } //4 - GIAY_PHEP_KINH_DOANH

        public string TEN_NGUOI_DAI_DIEN { get; set; } //5 - TEN_NGUOI_DAI_DIEN

        public string SO_DIEN_THOAI_NGUOI_DAI_DIEN { get; set; } //6 - SO_DIEN_THOAI_NGUOI_DAI_DIEN

        public string TEN_NGUOI_LIEN_HE { get; set; } //7 - TEN_NGUOI_LIEN_HE

        public string SO_DIEN_THOAI_NGUOI_LIEN_HE { get; set; } //8 - SO_DIEN_THOAI_NGUOI_LIEN_HE

        public Nullable<short> TRANG_THAI { get; set; } //9 - TRANG_THAI

        /// <summary>
        /// A plain string that the class neither hashes nor hides; it is related to SECRET_KEY_SALT
        /// only by name.
        /// </summary>
        public string SECRET_KEY { get; set; } //10 - SECRET_KEY

        public string ACCESS_KEY_ID { get; set; } //11 - ACCESS_KEY_ID

        public Nullable<short> IS_ACTIVE { get; set; } //12 - IS_ACTIVE

        /// <summary>
        /// TEN_CONG_TY_EN and TEN_PHAN_MEM_EN sit beside TEN_CONG_TY and TEN_PHAN_MEM but are set
        /// independently, and nothing copies one into the other.
        /// </summary>
        public string TEN_CONG_TY_EN { get; set; } //13 - TEN_CONG_TY_EN

        public string TEN_PHAN_MEM_EN { get; set; } //14 - TEN_PHAN_MEM_EN

        public string SECRET_KEY_SALT { get; set; } //15 - SECRET_KEY_SALT

        public Nullable<DateTime> NGAY_TAO { get; set; } //16 - NGAY_TAO

        public Nullable<DateTime> NGAY_SUA { get; set; } //17 - NGAY_SUA

        public Nullable<decimal> NGUOI_TAO { get; set; } //18 - NGUOI_TAO

        public Nullable<decimal> NGUOI_SUA { get; set; } //19 - NGUOI_SUA

    }

}
