/*
 * Carries one row of totals with no logic: a decimal KE_HOACH_TIEM_ID key, a nullable short
 * status, a date and two integer counts.
 */
using DAL;
using Model;
using System;

namespace Business.CommonBusiness
{
    public class KetQuaTiemBO
    {
        public decimal KE_HOACH_TIEM_ID { get; set; }
        public short? TRANG_THAI { get; set; }
        public DateTime NGAY_TIEM { get; set; }
        public int TONG_DOI_TUONG { get; set; }
        public int TONG_DA_TIEM { get; set; }
        public string TRANG_THAI_KH { get; set; }
    }
}
