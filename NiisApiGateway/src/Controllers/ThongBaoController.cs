/*
 * Serves the thong_bao routes by passing requests to NiisThongBaoBusiness, obtained through Get<>,
 * and wrapping the outcome with InitialResponse as code 100 on success. The search and the bulk
 * status update are scoped by GetTokenCoSoId. The single status update forwards only the request
 * body. Failures in the two update actions are logged and returned as ERROR_SERVER with HTTP
 * status OK.
 */
using Business.Business.NiisBusiness;
using Business.CommonBusiness.NiisBO;
using NiisApiGateway.Resources;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace NiisApiGateway.Controllers
{
    [RoutePrefix("")]
    public class ThongBaoController : BaseController
    {
        /// <summary>
        /// Tìm kiếm thông báo
        /// </summary>
        /// <param name="input">{
        /// "page_size": 10, 
        /// "page_no": 0
        /// }</param>
        [Route("thong_bao/tim_kiem")]
        [HttpPost]
        [Authorize]
        [Filters.PhanQuyenApi("thong_bao/tim_kiem")]
        public async Task<HttpResponseMessage> TimKiemThongBao(TimKiemThongBaoInput input)
        {
            // The scope comes from the token. Note that this business call takes input first and
            // coSoId second.
            int coSoId = GetTokenCoSoId();

            // There is no try block here, so a business exception is not turned into a code-500
            // body.
            var output = await Get<NiisThongBaoBusiness>().TimKiemThongBao(input, coSoId);
            return InitialResponse(100, NiisResources.SUCCESS, output, HttpStatusCode.OK);
        }

        /// <summary>
        /// Cập nhật trạng thái của thông báo
        /// </summary>
        [Route("thong_bao/cap_nhat_trang_thai")]
        [HttpPost]
        [Authorize]
        public async Task<HttpResponseMessage> CapNhatTrangThai(CapNhatThongBaoInput input)
        {
            try
            {
                // Only the body is forwarded, with no token scope. This action carries Authorize
                // but no PhanQuyenApi attribute.
                await Get<NiisThongBaoBusiness>().CapNhatTrangThai(input);
                return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Cập nhật trạng thái toàn bộ thông báo
        /// </summary>
        [Route("thong_bao/cap_nhat_trang_thai_toan_bo")]
        [HttpPost]
        [Authorize]
        public async Task<HttpResponseMessage> CapNhatTrangThaiToanBo(CapNhatThongBaoInput input)
        {
            try
            {
                int coSoId = GetTokenCoSoId();
                // Of the whole body, only TrangThai is used; it is applied across the scope given
                // by GetTokenCoSoId.
                await Get<NiisThongBaoBusiness>().CapNhatTrangThaiToanBo(coSoId, input.TrangThai);
                return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }
    }
}
