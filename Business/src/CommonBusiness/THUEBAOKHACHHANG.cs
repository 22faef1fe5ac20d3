/*
 * Holds one record of thirty-six fields, every one a string: tax and registration codes, WARD,
 * DISTRICT and PROVINCE code and name pairs, contact details, account and contract numbers,
 * timestamps and CHARGE_N1 to CHARGE_N3. TAX_CODE and ISDN_ACCOUNT also appear, with the same
 * names, in THONGTINGIAODICHTHANHTOAN.
 */
using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    public class THUEBAOKHACHHANG
    {
        /// <summary>
        /// STT is a string too, so sorting on it orders text, not numbers: "10" comes before "9".
        /// </summary>
        public string STT { get; set; }
        public string TAX_CODE { get; set; }
        public string BUSINESS_REG_NUM { get; set; }
        public string CUSTOMER_NAME { get; set; }
        public string WARD_CODE { get; set; }
        public string WARD_NAME { get; set; }
        public string DISTRICT_CODE { get; set; }
        public string DISTRICT_NAME { get; set; }
        public string PROVINCE_CODE { get; set; }
        public string PROVINCE_NAME { get; set; }
        public string ADDRESS { get; set; }
        public string TEL { get; set; }
        public string SUB_ID { get; set; }
        public string ISDN_ACCOUNT { get; set; }
        public string SERIAL { get; set; }
        public string FIRST_CONNECT { get; set; }
        public string STATUS { get; set; }
        public string CONTRACT_NO { get; set; }
        public string CREATE_USER { get; set; }
        public string CUST_ID { get; set; }
        public string ACTION_ID { get; set; }
        public string PRODUCT_CODE { get; set; }
        /// <summary>
        /// UPDATE_TIME, EXPIRED_TIME and the other date fields below are plain text with no format
        /// fixed here.
        /// </summary>
        public string UPDATE_TIME { get; set; }
        public string EXPIRED_TIME { get; set; }
        /// <summary>
        /// CHARGE_N1 to CHARGE_N3 are text and must be parsed before they are added up.
        /// </summary>
        public string CHARGE_N1 { get; set; }
        public string CHARGE_N2 { get; set; }
        public string CHARGE_N3 { get; set; }
        public string CUST_TYPE { get; set; }
        public string BARRING_DATETIME { get; set; }
        public string PAY_DATETIME { get; set; }
        public string SUB_TYPE { get; set; }
        public string BUSINESS_TYPE { get; set; }
        public string ESTABLISH_DATE { get; set; }
        public string ACCOUNT_DELEGATE { get; set; }
        public string FIELD_BUSINESS { get; set; }
        public string CONTACT_NAME { get; set; }
    }
}
