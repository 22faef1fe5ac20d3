/*
 * Serves three read-only TCMR report endpoints that pass query-string filters straight to a report
 * business object and return its result as a code-100 success. Each action needs an authenticated
 * caller plus the PhanQuyenApi permission keyed by its own route string. None of them catches
 * exceptions from the report query.
 */
using System.Net.Http;
using System.Web.Http;
using Business.Business;
using Business.Business.NiisBusiness;
using Business.CommonBusiness.NiisBO;
using Model.TCMR;
using NiisApiGateway.Common;
using NiisApiGateway.Filters;
using NiisApiGateway.Resources;

namespace NiisApiGateway.Controllers
{
    [RoutePrefix("")]
    public class BaoCaoTcmrController : BaseController
    {
        [Route("bao_cao/tcmr/tcte02")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("bao_cao/tcmr/tcte02")]
        public HttpResponseMessage XemBaoCaoTcte02(int loai_co_so, int vung_mien_id, int tinh_id, int huyen_id, int co_so_id,
            string tu_ngay, string toi_ngay, int loai_so_lieu)
        {
            // Created per request with its parameterless constructor, unlike Get, which passes the
            // controller's Entities context.
            var b = new NiisBaoCaoTcmr02Business();
            BaoCaoTcte02 result = b.XemBaoCao(loai_co_so, vung_mien_id, tinh_id, huyen_id, co_so_id, tu_ngay, toi_ngay, loai_so_lieu);
            return InitialResponse(100, NiisResources.SUCCESS, result);
        }

        [Route("bao_cao/tcmr/tcte03")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("bao_cao/tcmr/tcte03")]
        public HttpResponseMessage XemBaoCaoTcte03(int loai_co_so, int vung_mien_id, int tinh_id, int huyen_id, int co_so_id,
            string tu_ngay, string toi_ngay, int loai_so_lieu)
        {
            var b = new NiisBaoCaoTcmr03Business();
            BaoCaoTcte03 result = b.XemBaoCao(loai_co_so, vung_mien_id, tinh_id, huyen_id, co_so_id, tu_ngay, toi_ngay, loai_so_lieu);
            return InitialResponse(100, NiisResources.SUCCESS, result);
        }

        [Route("bao_cao/tcmr/tinh_hinh_su_dung_vacxin")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("bao_cao/tcmr/tinh_hinh_su_dung_vacxin")]
        public HttpResponseMessage XemBaoCaoTinhHinhSuDungVacxin(int cap, int vung_mien_id, int tinh_id, int huyen_id, int co_so_id,
            string tu_ngay, string toi_ngay, int loai_so_lieu)
        {
            var b = new NiisBaoCaoSuDungVacxinTcmr();
            var result =  b.XemBaoCao(cap, vung_mien_id, tinh_id, huyen_id, co_so_id, tu_ngay, toi_ngay);
            return InitialResponse(100, NiisResources.SUCCESS, result);
        }
    }
}
