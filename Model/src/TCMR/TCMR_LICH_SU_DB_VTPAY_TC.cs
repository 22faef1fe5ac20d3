/*
 * Each instance is one history row in which every value except ID and NGAY_DONG_BO is a string.
 * CMD_POST stands alone, while the other _POST fields each pair with a same-named field without
 * the suffix, giving two copies per row.
 */
using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Lịch sử đồng bộ lịch sử - VTPAY
    /// </summary>
    public class TCMR_LICH_SU_DB_VTPAY_TC
    {
        public decimal ID { get; set; }
        public string CMD_POST { get; set; }
        public string MERCHANT_CODE_POST { get; set; }
        public string ORDER_ID_POST { get; set; }
        public string VERSION_POST { get; set; }
        public string CHECK_SUM_POST { get; set; }
        public string MERCHANT_CODE { get; set; }
        public string ORDER_ID { get; set; }
        public string ERROR_CODE { get; set; }
        public string VT_TRANSACTION_ID { get; set; }
        /// <summary>
        /// PAYMENT_STATUS is text here; the top-up classes keep it as a nullable short.
        /// </summary>
        public string PAYMENT_STATUS { get; set; }
        public string VERSION { get; set; }
        public string CHECK_SUM { get; set; }
        public Nullable<System.DateTime> NGAY_DONG_BO { get; set; }
        public string NGUOI_DONG_BO { get; set; }
    }
}
