/*
 * Holds one record keyed by LICH_SU_NAP_TIEN_ID; only the string properties can be null, so
 * SO_TIEN, SO_TIEN_QUY_DOI and IS_ACTIVE default to 0 when not set.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class LICH_SU_NAP_TIEN
    {
        [Key]
        public decimal LICH_SU_NAP_TIEN_ID { get; set; }
        /// <summary>
        /// A string here, while other models hold THUE_BAO_ID as decimal, so comparisons across
        /// them need a conversion.
        /// </summary>
        public string THUE_BAO_ID { get; set; }
        public System.DateTime NGAY_NAP { get; set; }
        public string MA_THE_CAO { get; set; }
        public string SO_SE_RI { get; set; }
        public decimal SO_TIEN { get; set; }
        public decimal SO_TIEN_QUY_DOI { get; set; }
        public string MA_LOI_GIAO_DICH { get; set; }
        public short IS_ACTIVE { get; set; }
    }
}
