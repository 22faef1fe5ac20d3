/*
 * Shared base for the API controllers. It lazily creates one Entities context per controller
 * instance, reads the name and userId claims of the current HTTP user, and resolves business
 * objects. Get caches each business type by its full type name in ListBusiness, so every business
 * object a controller resolves shares that single context. InitialResponse wraps code, message and
 * data in JsonResultObject with HTTP 200 by default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web;
using System.Web.Http;
using Business.Business;
using Model.TCMR;
using log4net;
using NiisApiGateway.Common;

namespace NiisApiGateway.Controllers
{
    public class BaseController : ApiController
    {
        protected static readonly ILog log = LogManager.GetLogger("BaseController");
        protected Model.TCMR.Entities Context;

        public Entities GetContext()
        {
            if (Context == null)
            {
                Context = new Entities();
            }
            return Context;
        }

        public string GetTokenTenDangNhap()
        {
            // FirstOrDefault().Value throws NullReferenceException when the claim is missing,
            // instead of returning null.
            var userName = ((ClaimsPrincipal)HttpContext.Current.User).Claims.Where(x => x.Type == ClaimTypes.Name).FirstOrDefault().Value;
            return userName;
        }

        public string GetTokenNguoiDungId()
        {
            var className = ((ClaimsPrincipal)HttpContext.Current.User).Claims.Where(x => x.Type == "userId").FirstOrDefault().Value;
            return className;
        }

        /// <summary>
        /// Each call resolves the facility again from the userId claim, through a new
        /// CosotiemchungBusiness bound to the shared context.
        /// </summary>
        public int GetTokenCoSoId()
        {
            var nguoiDungId = decimal.Parse(((ClaimsPrincipal)HttpContext.Current.User).Claims.Where(x => x.Type == "userId").FirstOrDefault().Value);
            
            var coSo = new CosotiemchungBusiness(GetContext()).GetCoSoByNguoiDungID(nguoiDungId);
            return coSo.COSO_ID;
        }

        public int GetTokenPhanLoaiCoSoId()
        {
            var nguoiDungId = decimal.Parse(((ClaimsPrincipal)HttpContext.Current.User).Claims.Where(x => x.Type == "userId").FirstOrDefault().Value);

            var coSo = new CosotiemchungBusiness(GetContext()).GetCoSoByNguoiDungID(nguoiDungId);
            return coSo.PHANLOAI;
        }

        protected Dictionary<string, object> ListBusiness = new Dictionary<string, object>();

        public virtual B Get<B>()
        {
            var nameOfService = typeof(B).ToString();
            if (ListBusiness.ContainsKey(nameOfService))
                return (B)ListBusiness[nameOfService];
            else
            {
                try
                {
                    // B needs a public constructor taking exactly Entities. If there is none, the
                    // call throws, the error is logged and default(B) is returned without caching,
                    // which is null for class types.
                    var entity = (B)typeof(B).GetConstructor(new Type[] { typeof(Model.TCMR.Entities) })
                        .Invoke(new object[] { GetContext() });
                    entity.GetType().GetProperty("CurrentUsername");
                        
                    ListBusiness[nameOfService] = entity;
                    return entity;
                }
                catch (Exception ex)
                {
                    log.Error("Unable to create Context:" + ex.Message);
                    return default(B);
                }
            }
        }

        public HttpResponseMessage InitialResponse(int Code, string Message, object Data, HttpStatusCode StatusCode = HttpStatusCode.OK)
        {
            var result = new JsonResultObject { Code = Code, Message = Message, Data = Data };
            return Request.CreateResponse(StatusCode, result);
        }
    }
}
