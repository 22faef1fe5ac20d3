/*
 * Holds one record of non-nullable decimals and two strings, keyed by a decimal.
 */
namespace Model.TCMR
{
    using System.ComponentModel.DataAnnotations;
    public partial class KHUNG_THOI_GIAN_DAT_TIEM
    {
        [Key]
        public decimal KHUNG_THOI_GIAN_DAT_TIEM_ID { get; set; }
        public decimal DAI_LY_ID { get; set; }
        public decimal NGAY_TRONG_TUAN { get; set; }
        /// <summary>
        /// Start and end times are strings, so neither a time format nor a start-before-end order
        /// is enforced here.
        /// </summary>
        public string THOI_GIAN_BAT_DAU { get; set; }
        public string THOI_GIAN_KET_THUC { get; set; }
        public decimal KHOANG_THOI_GIAN { get; set; }
    }
}
