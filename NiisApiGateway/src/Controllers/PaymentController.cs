/*
 * Exposes three payment endpoints that hand their work to NiisPaymentBusiness. The QR code
 * endpoint needs an authenticated caller with payment/qrcode permission and takes the facility id
 * from the token. The verify and result endpoints accept anonymous posts, log the serialized input
 * and return the business response as it is. All three turn UserFriendlyException into its own
 * message and any other exception into ERROR_SERVER, both as Code 500 with HTTP 200.
 */
using Business;
using Business.Business.NiisBusiness;
using Business.CommonBusiness.DichVuTCDV;
using Business.Exceptions;
using Model.TCMR;
using NiisApiGateway.Filters;
using NiisApiGateway.FwCore;
using NiisApiGateway.Resources;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Script.Serialization;

namespace NiisApiGateway.Controllers
{
    /// <summary>
    /// The prefix is empty, so each Route is used as written: the two callback routes include
    /// "api/" and the QR route does not.
    /// </summary>
    [RoutePrefix("")]
    public class PaymentController : BaseController
    {
        [Route("payment/qrcode")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("payment/qrcode")]
        public async Task<HttpResponseMessage> GetQrCode(decimal amount)
        {
            log.Info("QR CODE? Amount " + amount);

            // Read outside the try, so a failure here does not become a Code 500 response.
            var coSoId = GetTokenCoSoId();

            try
            {
                var business = new NiisPaymentBusiness();
                var qrCodeBO = await business.GetQrCode(amount, coSoId);

                // Wrapped in the standard Code, Message and Data envelope, unlike the success
                // responses of the two endpoints below.
                return InitialResponse(100, NiisResources.SUCCESS, qrCodeBO, HttpStatusCode.OK);
            }
            catch (UserFriendlyException usx)
            {
                log.Error(usx);
                return InitialResponse(500, usx.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }

        }
        [Route("api/payment/verifydata")]
        [HttpPost]
        [System.Web.Http.AllowAnonymous]
        public async Task<HttpResponseMessage> VerifyData(PaymentVerifyDataInput input)
        {
            log.Info("VERIFY DATA " + new JavaScriptSerializer().Serialize(input));

            try
            {
                var business = new NiisPaymentBusiness();
                var response = await business.VerifyData(input);

                // The business response is serialized directly, so success bodies take its shape,
                // while errors still use the InitialResponse envelope.
                return Request.CreateResponse(response);
            }
            catch (UserFriendlyException usx)
            {
                log.Error(usx);
                return InitialResponse(500, usx.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("api/payment/getresult")]
        [HttpPost]
        [System.Web.Http.AllowAnonymous]
        public async Task<HttpResponseMessage> GetResult(PaymentGetResultInput input)
        {
            log.Info("GET RESULT" + new JavaScriptSerializer().Serialize(input));
            // The same input is logged a second time, without the prefix.
            log.Info(new JavaScriptSerializer().Serialize(input));

            try
            {
                var business = new NiisPaymentBusiness();
                var response = await business.GetResult(input);

                return Request.CreateResponse(response);
            }
            catch (UserFriendlyException usx)
            {
                log.Error(usx);
                return InitialResponse(500, usx.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }
    }
}
