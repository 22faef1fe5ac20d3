/*
 * One serializable row per EHEALTH_CAU_HINH_DONG_BO_ID. CAP and the three area levels are strings
 * here, unlike the numeric ids in the other classes.
 */
using System;

namespace Business.CommonBusiness
{
    [Serializable]
    public class CauHinh_DongBo_HoSoSucKhoe_BO
    {
        public Decimal EHEALTH_CAU_HINH_DONG_BO_ID { get; set; }
        public String CAP { get; set; }
        public String TINH { get; set; }
        public String HUYEN { get; set; }
        public String XA { get; set; }
    }
}
