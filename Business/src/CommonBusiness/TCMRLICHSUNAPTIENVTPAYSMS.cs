/*
 * Holds one record of BILLCODE, ORDER_ID, AMOUNT, PAYMENT_STATUS, CHECK_SUM and related codes,
 * with NGAY_NAP as a real DateTime.
 */
using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;
using Nest;
using System;

namespace Business.CommonBusiness
{
    public class TCMRLICHSUNAPTIENVTPAYSMS
    {
        public decimal ID { get; set; }
        public string BILLCODE { get; set; }
        public string PRIORITY { get; set; }
        public string TYPE { get; set; }
        public string MERCHANT_CODE { get; set; }
        public string ORDER_ID { get; set; }
        /// <summary>
        /// Unlike CHI_PHI_VBI.AMOUNT, this AMOUNT is decimal, so no parsing is needed.
        /// </summary>
        public decimal AMOUNT { get; set; }
        public string VERSION { get; set; }
        public string CUST_MSISDN { get; set; }
        public string ERROR_CODE { get; set; }
        /// <summary>
        /// PAYMENT_STATUS is an int code and ERROR_CODE a string; they default to 0 and null when
        /// unset.
        /// </summary>
        public int PAYMENT_STATUS { get; set; }
        public string VT_TRANSACTION_ID { get; set; }
        public string CHECK_SUM { get; set; }//CheckSum msg tu 8387
        public int DAI_LY_ID { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public DateTime NGAY_NAP { get; set; }
    }
}
