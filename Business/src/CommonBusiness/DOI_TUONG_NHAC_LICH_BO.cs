/*
 * A flat record with no logic in which nearly every value type is nullable, so a missing value
 * stays null rather than zero. DOI_TUONG_2_ID is the one non-nullable numeric member; numeric
 * values use decimal?, while IS_ACTIVE and VAS use short?.
 */
using System;

namespace Business.CommonBusiness
{
    public class DOI_TUONG_NHAC_LICH_BO
    {
        public string DIA_CHI { get; set; }
        public string VT_TRANSACTION_ID { get; set; }
        public decimal? PAYMENT_STATUS { get; set; }
        public string BILLCODE { get; set; }
        public decimal? AMOUNT { get; set; }
        public DateTime? NGAY_DANG_KY_DICH_VU { get; set; }
        public string SO_DIEN_THOAI_NHAN_TIN { get; set; }
        public string HO_TEN_NHAN_HOADON { get; set; }
        public decimal? DICHVU_DANGKY_ID { get; set; }
        public decimal? NGUOI_SUA { get; set; }
        public decimal? NGUOI_TAO { get; set; }
        public DateTime? NGAY_SUA { get; set; }
        public DateTime? NGAY_TAO { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public string HO_TEN { get; set; }
        /// <summary>
        /// Not nullable, so a freshly constructed instance holds 0 here.
        /// </summary>
        public decimal DOI_TUONG_2_ID { get; set; }
        public short? IS_ACTIVE { get; set; }
        public decimal? XUAT_HOADON { get; set; }
        public short? VAS { get; set; }
        public string COMMAND { get; set; }
    }
}
