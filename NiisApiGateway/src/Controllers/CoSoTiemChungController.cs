/*
 * Serves facility lookups: an authorized detail call by id and two anonymous searches, a GET by
 * keyword and a POST with an input object. Detail copies chosen fields of the facility DTO into
 * CoSoModel. Both searches fill a PagedList whose page number and size echo the request, and whose
 * TotalItem comes from a separate count query using the same criteria. A missing facility and any
 * exception both answer Code 500 with a log entry.
 */
using Business.Business;
using Business.CommonBusiness.DanhMuc;
using Business.CommonHelper;
using Business.DTO;
using Model.TCMR;
using NiisApiGateway.Common;
using NiisApiGateway.Filters;
using NiisApiGateway.FwCore;
using NiisApiGateway.Models;
using NiisApiGateway.Resources;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace NiisApiGateway.Controllers
{
    [RoutePrefix("")]
    public class CoSoTiemChungController : BaseController
    {
        [RouteAttribute("co_so_tiem_chung/{co_so_id}")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("co_so_tiem_chung/{co_so_id}")]
        public async Task<HttpResponseMessage> XemChiTiet([FromUri(Name = "co_so_id")] int coSoId)
        {
            // The username is read before the try so that both log messages can name the caller.
            string userName = GetTokenTenDangNhap();
            try
            {
                var objCoSo = await Get<CosotiemchungBusiness>().GetCoSoDtoById(coSoId);
                if (objCoSo != null)
                {
                    // Mapping to CoSoModel limits the response to the fields listed here.
                    var coSoModel = new CoSoModel
                    {
                        CO_SO_ID = objCoSo.CO_SO_ID,
                        TEN_CO_SO = objCoSo.TEN_CO_SO,
                        CAP_CO_SO = objCoSo.CAP_CO_SO,
                        LOAI_CO_SO = objCoSo.LOAI_CO_SO,
                        TINH_ID = objCoSo.TINH_ID,
                        HUYEN_ID = objCoSo.HUYEN_ID,
                        XA_ID = objCoSo.XA_ID,
                        TEN_TINH = objCoSo.TEN_TINH,
                        TEN_HUYEN = objCoSo.TEN_HUYEN,
                        TEN_XA = objCoSo.TEN_XA
                    };
                    return InitialResponse(100, NiisResources.SUCCESS, coSoModel);
                }
                else
                {
                    log.Error(string.Format("Cơ sở bị xóa hoặc không tồn tại. Tác nhân: {0}, Cơ sở ID: {1}", userName, coSoId));
                    // A deleted or unknown facility is reported as Code 500 with a specific
                    // message, not as a not-found status.
                    return InitialResponse(500, NiisResources.FACILITY_THE_HEALTH_FACILITY_IS_DELETED_OR_DOES_NOT_EXIST, null);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Lỗi xem thông tin chi tiết cơ sở. Tác nhân: {0}, Chi tiết: {1}", userName, ex.Message));
                return InitialResponse(500, NiisResources.ERROR_SERVER, null);
            }
        }

        [RouteAttribute("co_so_tiem_chung/tim_kiem")]
        [HttpGet]
        [AllowAnonymous]
        [PhanQuyenApi("co_so_tiem_chung/tim_kiem")]
        public async Task<HttpResponseMessage> TimKiem(string keyword, int page_size, int page_number)
        {
            try
            {
                var cosoBusiness = this.Get<CosotiemchungBusiness>();
                PagedList<CoSoModel> pagedResult = new PagedList<CoSoModel>();
                // The business call takes page_number before page_size, which is the reverse of
                // this action's parameter order.
                var coso = await cosoBusiness.TimKiemCoSo(keyword, page_number, page_size);
                if (coso != null)
                {
                    pagedResult.DataList = coso.Select(c => new CoSoModel
                    {
                        CO_SO_ID = c.CO_SO_ID,
                        TEN_CO_SO = c.TEN_CO_SO,
                        CAP_CO_SO = c.CAP_CO_SO,
                        LOAI_CO_SO = c.LOAI_CO_SO,
                        TINH_ID = c.TINH_ID,
                        HUYEN_ID = c.HUYEN_ID,
                        XA_ID = c.XA_ID,
                        TEN_TINH = c.TEN_TINH,
                        TEN_HUYEN = c.TEN_HUYEN,
                        TEN_XA = c.TEN_XA,
                        DIA_CHI = c.DIA_CHI
                    }).ToList();
                }
                else
                {
                    // A null result yields a null DataList rather than an empty list, and the
                    // total is still counted.
                    pagedResult.DataList = null;
                }

                pagedResult.PageNumber = page_number;
                pagedResult.PageSize = page_size;

                // TotalItem counts every match for the keyword, not just this page. For example,
                // 45 matches at page_size 20 lets a client derive 3 pages.
                pagedResult.TotalItem = await cosoBusiness.TimKiemCount(keyword);
                return InitialResponse(100, NiisResources.SUCCESS, pagedResult);
            }
            catch (Exception ex)
            {
                log.Error("Loi tim kiem co so. Message: " + ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null);
            }
        }

        [RouteAttribute("co_so_tiem_chung/tim_kiem")]
        [AllowAnonymous]
        [HttpPost]
        [PhanQuyenApi("co_so_tiem_chung/tim_kiem")]
        public async Task<HttpResponseMessage> TimKiemNangCao(TimKiemCoSoTiemChungInput input)
        {
            try
            {
                var cosoBusiness = this.Get<CosotiemchungBusiness>();
                PagedList<CoSoDTO> pagedResult = new PagedList<CoSoDTO>();
                // Paging values are echoed from the body. DataList holds the business DTOs
                // directly, with no mapping to CoSoModel.
                pagedResult.PageNumber = input.PageNumber;
                pagedResult.PageSize = input.PageSize;
                pagedResult.DataList = await cosoBusiness.TimKiemCoSoTiemChungNangCao(input);
                pagedResult.TotalItem = await cosoBusiness.TimKiemCoSoTiemChungNangCaoCount(input);
                return InitialResponse(100, NiisResources.SUCCESS, pagedResult);
            }
            catch (Exception ex)
            {
                log.Error("Loi tim kiem co so. Message: " + ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null);
            }
        }
    }
}
