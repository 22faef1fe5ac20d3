// A stand-in for Payment.Utility's top-up result, written from the project's callers: the payment
// service's contract (Business.NiisSmsGateway.IPaymentService) returns it, the agent top-up
// (DaiLyBusiness, TcdvDichvuBusiness) reads it, and LOG_NAP_TIEN_DAI_LY keeps it in MongoDB.
using System;

namespace Payment.Utility.Object.LoaderObject
{
    public class TopupLoaderResult
    {
        /// <summary>"00" when the card was accepted.</summary>
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public decimal Amount { get; set; }
        public DateTime TopupTime { get; set; }
    }
}
