/*
 * Looks up the result of an earlier payment transaction through a service client. It sends partner
 * credentials from app settings and a newly built request id, then closes the client.
 */
using Business.NiisSmsGateway;
using DAL.Mongo;
using Payment.Utility;
using System;
using System.Configuration;

namespace Business.Business
{
    public class TheCaoBusiness:GenericBussiness<Object>
    {
        public TheCaoBusiness() : base(null)
        {
        }

        public Payment.Utility.Object.LoaderObject.TopupLoaderResult TraCuuGiaoDich(string originTransId)
        {
            NiisSmsGateway.PaymentServiceClient _paymentService = new PaymentServiceClient();
            var partnerId = ConfigurationManager.AppSettings["PartnerID"];
            var passPhase = ConfigurationManager.AppSettings["Passphase"];
            var sequenceID = new Random().Next(0, 1000).ToString("000");
            // The request id is a 12-digit local timestamp, then the partner id, then three random
            // digits; Next(0, 1000) gives 0 to 999, and the "000" format turns 7 into 007.
            string TransId = string.Format("{0}{1}{2}", DateTime.Now.ToString("yyMMddHHmmss"), partnerId, sequenceID);
            try
            {
                return _paymentService.QueryResultTransaction(partnerId, passPhase, originTransId, TransId);
            }
            finally
            {
                // If Close throws, Abort releases the client, and the query result or its
                // exception still reaches the caller.
                try { _paymentService.Close(); } catch { _paymentService.Abort(); }
            }
        }
    }
}
