/*
 * Holds two property-bag classes with no behavior. The first is a report row of place ids and
 * names, codes, an amount, dates and a status. The second is a log record whose fields are split
 * into a _POST set and an unsuffixed set. Nothing here validates the values or links the two
 * classes, so whoever fills and reads them owns their consistency.
 */
using Business.DTO;
using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Every *_ID and ID property is nullable, so a row can leave any level unset. RowNo, PHAN_LOAI
    /// and SO_TIEN are not nullable and read as 0 when never set. Each nullable date and TRANG_THAI
    /// has a string partner ending in _TS, and nothing here keeps the pair in step.
    /// </summary>
    public class BaoCaoGiaoDichDongBo
    {
        public int RowNo { get; set; }
        public int? VUNG_MIEN_ID { get; set; }
        public string TEN_VUNG_MIEN { get; set; }
        public int? TINH_ID { get; set; }
        public string TEN_TINH { get; set; }
        public int? HUYEN_ID { get; set; }
        public string TEN_HUYEN { get; set; }
        public int? XA_ID { get; set; }
        public string TEN_XA { get; set; }
        public int? THON_AP_ID { get; set; }
        public string TEN_THON_AP { get; set; }
        public int PHAN_LOAI { get; set; }
        public int? CO_SO_ID { get; set; }
        public string TEN_CO_SO { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public string MA_TIEM_CHUNG { get; set; }
        public string MA_DONG_BO_BCCS { get; set; }
        public decimal SO_TIEN { get; set; }
        public DateTime? NGAY_NAP_TIEN { get; set; }
        public string NGAY_NAP_TIEN_TS { get; set; }
        public DateTime? NGAY_DONG_BO { get; set; }
        public string NGAY_DONG_BO_TS { get; set; }
        public int? TRANG_THAI { get; set; }
        public string TRANG_THAI_TS { get; set; }
        public int? ID { get; set; }
        public string NGUYEN_NHAN { get; set; }
    }

    /// <summary>
    /// Unlike the report row, ID and NGAY_DONG_BO are not nullable, so an unset instance carries 0
    /// and DateTime.MinValue.
    /// </summary>
    public class LICH_SU_DB_VTPAY_TC
    {
        public int ID { get; set; }
        /// <summary>
        /// Four of the five _POST properties have an unsuffixed twin below (MERCHANT_CODE,
        /// ORDER_ID, VERSION, CHECK_SUM), and the class stores both without comparing them.
        /// </summary>
        public string CDM_POST { get; set; }
        public string MERCHANT_CODE_POST { get; set; }
        public string ORDER_ID_POST { get; set; }
        public string VERSION_POST { get; set; }
        public string CHECK_SUM_POST { get; set; }
        public string MERCHANT_CODE { get; set; }
        public string ORDER_ID { get; set; }
        public string ERROR_CODE { get; set; }
        public string VT_TRANSACTION_ID { get; set; }
        public string PAYMENT_STATUS { get; set; }
        public string VERSION { get; set; }
        public string CHECK_SUM { get; set; }
        public DateTime NGAY_DONG_BO { get; set; }
        public string NGUOI_DONG_BO { get; set; }
    }
}
