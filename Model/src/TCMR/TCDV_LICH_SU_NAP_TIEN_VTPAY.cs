/*
 * Each instance holds one top-up row with bill, order, customer number and transaction fields.
 * AMOUNT and DAI_LY_ID are non-nullable decimals, so an unset value reads as 0, not null;
 * PAYMENT_STATUS is a nullable short, not text as in the sync classes.
 */
using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Lịch sử nap tien VTPAY
    /// </summary>
    public class TCDV_LICH_SU_NAP_TIEN_VTPAY
    {
        public decimal ID { get; set; }
        public string BILLCODE { get; set; }
        public string PRIORITY { get; set; }
        public string TYPE { get; set; }
        public string MERCHANT_CODE { get; set; }
        public string ORDER_ID { get; set; }
        public decimal AMOUNT { get; set; }
        public string VERSION { get; set; }
        public string CUST_MSISDN { get; set; }
        public string ERROR_CODE { get; set; }
        public Nullable<short> PAYMENT_STATUS { get; set; }
        public string VT_TRANSACTION_ID { get; set; }
        public string CHECK_SUM { get; set; }
        /// <summary>
        /// Same field names and types as TCMR_LICH_SU_NAP_TIEN_VTPAY.
        /// </summary>
        public decimal DAI_LY_ID { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public Nullable<System.DateTime> NGAY_NAP { get; set; }
    }
}
