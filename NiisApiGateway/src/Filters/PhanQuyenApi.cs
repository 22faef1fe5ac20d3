using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using System.Web.Http.Controllers;
using Model.TCMR;
using NiisApiGateway.Common;
using NiisApiGateway.Resources;

namespace NiisApiGateway.Filters
{
    /// <summary>
    /// API permission of an action: the caller must be signed in, have API permission switched on
    /// (DM_NGUOIDUNG.PHANQUYEN_API = 1, set by DmNguoidungBusiness.UpdatePhanQuyenApi) and hold an
    /// active grant (DM_NGUOIDUNG_API) of the active DM_API whose LINK_API is the given route.
    /// Without a sign-in the answer is 401; without the permission, 403 with ERROR_NOT_AUTHORIZED.
    /// </summary>
    public class PhanQuyenApi : AuthorizeAttribute
    {
        private const short PHANQUYEN_API_ON = 1;
        private readonly string _linkApi;

        public PhanQuyenApi(string linkApi)
        {
            _linkApi = linkApi;
        }

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            if (!base.IsAuthorized(actionContext))
                return false;
            var userId = decimal.Parse(((ClaimsPrincipal)actionContext.RequestContext.Principal).FindFirst("userId").Value);
            using (var context = new Entities())
            {
                return context.DM_NGUOIDUNG.Any(x => x.DM_NGUOIDUNG_ID == userId && x.PHANQUYEN_API == PHANQUYEN_API_ON)
                    && context.DM_NGUOIDUNG_API.Any(x => x.NGUOIDUNG_ID == userId && x.IS_ACTIVE == Constant.IS_ACTIVE
                        && x.DM_API.IS_ACTIVE == Constant.IS_ACTIVE && x.DM_API.LINK_API == _linkApi);
            }
        }

        protected override void HandleUnauthorizedRequest(HttpActionContext actionContext)
        {
            if (!base.IsAuthorized(actionContext))
            {
                base.HandleUnauthorizedRequest(actionContext);
                return;
            }
            actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Forbidden, new JsonResultObject
            {
                Code = (int)Constant.CLIENT_ERROR.Forbidden,
                Message = NiisResources.ERROR_NOT_AUTHORIZED
            });
        }
    }
}
