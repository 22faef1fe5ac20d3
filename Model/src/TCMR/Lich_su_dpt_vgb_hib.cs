/*
 * Holds one record keyed by LICH_SU_DPT_VGB_HIB1; every member is a non-nullable value type, so
 * none can be null and any left unset read 0 or DateTime.MinValue.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class LICH_SU_DPT_VGB_HIB
    {
        [Key]
        public decimal LICH_SU_DPT_VGB_HIB1 { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public decimal LICH_SU_TIEM_ID { get; set; }
        public decimal VACXIN_ID { get; set; }
        public DateTime NGAY_TIEM { get; set; }
        public decimal THU_TU_MUI_TIEM { get; set; }
    }
}
