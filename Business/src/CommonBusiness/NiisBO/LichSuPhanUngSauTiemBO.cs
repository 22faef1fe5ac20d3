/*
 * Holds reaction history fields with no JSON attributes, so Json.NET would use the CLR names as
 * keys. Unlike other classes here, the date is DateTime?.
 */
using System;

namespace Business.CommonBusiness.NiisBO
{
    public class LichSuPhanUngSauTiemBO
    {
        public decimal LICH_SU_PHAN_UNG_SAU_TIEM_ID { get; set; }
        public int? PHAN_UNG_ID { get; set; }
        public string GHI_CHU { get; set; }
        public DateTime? NGAY_PHAN_UNG { get; set; }
        public string PHAN_UNG_KHAC { get; set; }
        public int? PHAN_UNG_CHA_ID { get; set; }
        public string MO_TA { get; set; }
    }
}
