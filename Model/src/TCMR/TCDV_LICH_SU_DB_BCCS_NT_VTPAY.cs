/*
 * Each instance is one history row in which almost every value is text; only ID (decimal) and
 * CREATEDATE (nullable DateTime) are typed. The field names and types match
 * TCMR_LICH_SU_DB_BCCS_NT_VTPAY one for one, so rows can be copied across by property name.
 */
using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Lịch sử cho đại lý nhận tiền VTPAY -> BCCS
    /// </summary>
    public class TCDV_LICH_SU_DB_BCCS_NT_VTPAY
    {
        public decimal ID { get; set; }
        public string CREATEUSERCODE { get; set; }
        public string CUSTNAME { get; set; }
        public string COMPANYNAME { get; set; }
        public string ADDRESS { get; set; }
        public string TIN { get; set; }
        public string TELNUMBER { get; set; }
        public string TRANSCODE { get; set; }
        public string PAYMETHOD { get; set; }
        public string EMAIL { get; set; }
        public string PAYMETHODTYPE { get; set; }
        public string STOCKMODELCODE { get; set; }
        /// <summary>
        /// AMOUNT is a string here, unlike the decimal AMOUNT of the VTPAY top-up classes, so it
        /// must be parsed before any sum or comparison.
        /// </summary>
        public string AMOUNT { get; set; }
        public string SALETRANSDATE { get; set; }
        public string REVENUEOBJECTCODE { get; set; }
        public string TRANSTYPE { get; set; }
        public string SALETRANSTYPE { get; set; }
        public string RETURN { get; set; }
        public Nullable<System.DateTime> CREATEDATE { get; set; }
        public string RESPONSECODE { get; set; }
        public string TRANSACTIONID { get; set; }
    }
}
