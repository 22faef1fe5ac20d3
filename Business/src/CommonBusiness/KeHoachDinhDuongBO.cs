/*
 * Keyed by a decimal id, with NGAY_BAT_DAU and DIA_DIEM held as strings and two Int32 totals.
 */
using System;

namespace Business.CommonBusiness
{
    public class KeHoachDinhDuongBO
    {
        public decimal KE_HOACH_DINH_DUONG_ID { get; set; }
        public string NGAY_BAT_DAU { get; set; }
        public string DIA_DIEM { get; set; }
        public Int32 TONG_DOI_TUONG { get; set; }
        public Int32 TONG_UONG_CAN_DO { get; set; }
    }
}
