/*
 * Returns the staff list for the caller's facility, taking the facility id from the bearer token
 * and not from the request. Success answers Code 100 with the list; any failure is logged and
 * answers Code 500 with no data.
 */
using Business.Business.NiisBusiness;
using Business.CommonBusiness.DanhMuc;
using Business.CommonBusiness.NiisBO;
using Business.CommonHelper;
using Model.TCMR;
using NiisApiGateway.Common;
using NiisApiGateway.Filters;
using NiisApiGateway.Models;
using NiisApiGateway.Resources;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace NiisApiGateway.Controllers
{
    [RoutePrefix("")]
    public class CanBoController : BaseController
    {
        [HttpGet]
        [Route("can_bo")]
        [Authorize]
        [PhanQuyenApi("can_bo")]
        public async Task<HttpResponseMessage> DanhSachCanBo()
        {
            // This is read outside the try, so a failure here is not turned into the Code 500
            // response.
            int userCoSoId = GetTokenCoSoId();
            try
            {
                var nguoiDungs = await new NiisCanBoBusiness().DanhSachCanBo(userCoSoId);
                return InitialResponse(100, NiisResources.SUCCESS, nguoiDungs, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null);
            }
        }
    }
}
