/*
 * Entity row keyed by the string DON_VI_ID, with no navigation properties.
 */
namespace Model.TCMR
{
    using System;
    using System.ComponentModel.DataAnnotations;
    
    public partial class DM_DONVI
    {
        [Key]
        public string DON_VI_ID { get; set; }
        public string TEN_DON_VI { get; set; }
        public string CAP_TD { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public string MA_DVC1 { get; set; }
        public string MA_DVC2 { get; set; }
        public string MA_DVC3 { get; set; }
        /// <summary>
        /// These three ids are short here, but DOI_TUONG_2 holds TINH_ID, HUYEN_ID and XA_ID as
        /// int, so comparing the two widens these values.
        /// </summary>
        public Nullable<short> TINH_ID { get; set; }
        public Nullable<short> HUYEN_ID { get; set; }
        public Nullable<short> XA_ID { get; set; }
    }
}
