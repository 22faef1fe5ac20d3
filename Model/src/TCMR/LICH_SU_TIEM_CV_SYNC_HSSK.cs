/*
 * Holds one record keyed by LICH_SU_TIEM_2_ID; DOI_TUONG_2_ID, CO_SO_ID and NGAY_TIEM are required
 * value types, while KE_HOACH_TIEM_ID and SO_LAN_GUI may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class LICH_SU_TIEM_CV_SYNC_HSSK
    {
        [Key]
        public decimal LICH_SU_TIEM_2_ID { get; set; }
        public decimal DOI_TUONG_2_ID { get; set; }
        public decimal CO_SO_ID { get; set; }
        public System.DateTime NGAY_TIEM { get; set; }
        public Nullable<decimal> KE_HOACH_TIEM_ID { get; set; }
        public Nullable<decimal> SO_LAN_GUI { get; set; }
    }
}
