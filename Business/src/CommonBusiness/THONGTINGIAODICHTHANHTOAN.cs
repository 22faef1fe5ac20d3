/*
 * Holds one record of ten string fields, from TAX_CODE and BUSINESS_LIENCES to the TRANS_ fields.
 */
using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    public class THONGTINGIAODICHTHANHTOAN
    {
        public string TAX_CODE { get; set; }
        public string BUSINESS_LIENCES { get; set; }
        /// <summary>
        /// TRANS_DATETIME and TRANS_AMOUNT are text, so any date or number handling is left to the
        /// caller.
        /// </summary>
        public string TRANS_DATETIME { get; set; }
        public string TELECOM_SERVICE_ID { get; set; }
        public string ISDN_ACCOUNT { get; set; }
        public string TRANS_AMOUNT { get; set; }
        public string TRANS_CONTENT { get; set; }
        public string TRANS_CODE { get; set; }
        public string TRANS_CHANNEL { get; set; }
        public string TRANS_STATUS { get; set; }
    }
}
