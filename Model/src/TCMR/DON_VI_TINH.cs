/*
 * Entity row keyed by a short DON_VI_TINH_ID. LOAI_DON_VI_TINH is a non-nullable short, so Entity
 * Framework maps it as required and an unset instance holds 0.
 */
namespace Model.TCMR
{
    using System;
    using System.ComponentModel.DataAnnotations;
    
    public partial class DON_VI_TINH
    {
        [Key]
        public short DON_VI_TINH_ID { get; set; }
        public string MA_DON_VI_TINH { get; set; }
        public string MO_TA { get; set; }
        public short LOAI_DON_VI_TINH { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        /// <summary>
        /// NGUOI_TAO and NGUOI_SUA are nullable decimals here, not strings as in DM_CHUCNANG.
        /// </summary>
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public string RESOURCE_KEY { get; set; }
    }
}
