/*
 * Returns the ethnic group list to authorized callers in the standard envelope. On failure it logs
 * only the exception message and answers Code 500.
 */
using Business.Business.NiisBusiness;
using Model.TCMR;
using NiisApiGateway.Filters;
using NiisApiGateway.Resources;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace NiisApiGateway.Controllers
{
    [RoutePrefix("")]
    public class DanTocController : BaseController
    {
        [RouteAttribute("dan_toc")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("dan_toc")]
        public async Task<HttpResponseMessage> DanhSachDanToc()
        {
            try
            {
                // A new business instance is created on each request instead of being obtained
                // through Get<>.
                var niisDanTocBusiness = new NiisDanTocBusiness();
                return InitialResponse(100, NiisResources.SUCCESS, await niisDanTocBusiness.GetDsDanToc());
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Lỗi API danh sách dân tộc. Chi tiết: {0}", ex.Message);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null);
            }
        }
    }
}
