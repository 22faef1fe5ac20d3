/*
 * Mutable row with three non-nullable decimal keys that read 0 when unset, one string and two
 * optional dates, with no checks on the dates.
 */
using Model.TCMR;
using System;

namespace Business.CommonBusiness
{
    public class TCMR_THUE_BAO_BO
    {
        public decimal TCMR_THUE_BAO_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public DateTime? NGAY_BAT_DAU { get; set; }
        public DateTime? NGAY_HET_HAN { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public decimal DICH_VU_ID { get; set; }
        
    }
}
