/*
 * Links a DIA_DIEM_DINH_DUONG_ID row to a required KE_HOACH_DINH_DUONG_ID and an optional
 * THON_AP_ID.
 */
namespace Business.CommonBusiness
{
    using System;
    public class DIA_DIEM_DINH_DUONG_BO
    {
        public decimal DIA_DIEM_DINH_DUONG_ID { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public decimal KE_HOACH_DINH_DUONG_ID { get; set; }
        public Nullable<decimal> THON_AP_ID { get; set; }
    }
}
