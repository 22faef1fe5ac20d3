/*
 * Each instance holds one top-up row of bill, order, customer number and transaction fields.
 * AMOUNT and DAI_LY_ID are non-nullable decimals that default to 0 when unset, while
 * PAYMENT_STATUS and NGAY_NAP may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Lịch sử nap tien VTPAY
    /// </summary>
    public class TCMR_LICH_SU_NAP_TIEN_VTPAY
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
        /// The field names and types match TCDV_LICH_SU_NAP_TIEN_VTPAY one for one.
        /// </summary>
        public decimal DAI_LY_ID { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public Nullable<System.DateTime> NGAY_NAP { get; set; }
    }
}
