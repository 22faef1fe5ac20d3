using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    /// <summary>
    /// DTO for revenue infor
    /// </summary>
    public class RevenueInforDTO
    {
        /*
         * Mã nhân viên tạo giao dịch, là mã đăng nhập của nhân viên trên hệ thống Casa.
         */
        public string createUserCode { get; set; }
        public string custName { get; set; }
        public string companyName { get; set; }
        public string address { get; set; }
        public string tin { get; set; }
        public string telNumber { get; set; }
        public string transCode { get; set; }
        public string payMethod { get; set; }
        public string email { get; set; }
        public string payMethodType { get; set; }
        public string stockModelCode { get; set; }
        /// <summary>
        /// Amount product paid by customer
        /// </summary>
        public string amount { get; set; }
        public string saleTransDate { get; set; }
        public string revenueObjectCode { get; set; }
        public string transType { get; set; }
        public string saleTransType { get; set; }
        public string _return { get; set; }
        public string responseCode { get; set; }
        public string transactionId { get; set; }

    }
}
