/*
 * A data holder keyed by KE_HOACH_DINH_DUONG_ID. It keeps NGAY_BAT_DAU both as a nullable DateTime
 * and as text in NGAY_BAT_DAU_STR, and holds the NGAY_SINH range bounds as strings. THON_AP_ID
 * here is int?, unlike the decimal? in DIA_DIEM_DINH_DUONG_BO.
 */
using System;
namespace Business.CommonBusiness
{
    public class KE_HOACH_DINH_DUONG_BO
    {
        public decimal? CO_SO_ID { get; set; }
        public string DIA_DIEM { get; set; }
        public decimal KE_HOACH_DINH_DUONG_ID { get; set; }
        public DateTime? NGAY_BAT_DAU { get; set; }
        public string NGAY_BAT_DAU_STR { get; set; }
        public string NGAY_SINH_TOI_NGAY { get; set; }
        public string NGAY_SINH_TU_NGAY { get; set; }
        public string NGUOI_KY_THU_MOI { get; set; }
        public decimal? TRANG_THAI { get; set; }
        public int? THON_AP_ID { get; set; }
        public short? IS_ACTIVE { get; set; }
    }
}
