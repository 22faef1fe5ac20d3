/*
 * Serves read-only GET endpoints that return reference lists: provinces, districts and communes;
 * hamlets for one commune id; active post-vaccination reactions; vaccines; antigens; and staff
 * positions and qualifications. Each action gets a business object, mostly through the inherited
 * Get<T>, reads a list from it, and wraps that list with InitialResponse along with a result code
 * and message. Every route needs an authenticated caller, and most also pass through PhanQuyenApi,
 * keyed by the route path. Where an error is caught, the reply still has HTTP 200, so clients must
 * read the result code rather than the status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using NiisApiGateway.Models;
using Business.CommonBusiness;
using System.Web.Http.ModelBinding.Binders;
using Business.Business;
using Model.TCMR;
using System.Net.Http;
using NiisApiGateway.Filters;
using Business.Business.NiisBusiness;
using Business.CommonBusiness.NiisBO;

namespace NiisApiGateway.Controllers
{
    [RoutePrefix("")]
    public class DanhMucController : BaseController
    {
        /// <summary>
        /// Returns provinces, districts and communes in one payload, so a caller can load all three
        /// lists with a single request. Each list is fetched with the argument -1, and its handling
        /// lies in the business methods.
        /// </summary>
        [Route("don_vi_hanh_chinh/tinh_huyen_xa")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("don_vi_hanh_chinh/tinh_huyen_xa")]
        public HttpResponseMessage DanhSachTinhHuyenXa()
        {
            try
            {
                var tinhBusiness = this.Get<TinhBusiness>();
                var huyenBusiness = this.Get<HuyenBusiness>();
                var xaBusiness = this.Get<XaBusiness>();

                return InitialResponse(AppConstant.CODE_SUCCESS, Resources.NiisResources.SUCCESS, new
                {
                    danhSachTinh = tinhBusiness.GetSimpleTinhByVungMien(-1),
                    danhSachHuyen = huyenBusiness.GetSimpleHuyenByTinhId(-1),
                    danhSachXa = xaBusiness.GetXaByHuyenForBrowserCache(-1)
                }, HttpStatusCode.OK);
            }
            catch
            {
                // The exception is dropped without logging, and the caller gets the error code, a
                // null payload and HTTP 200.
                return InitialResponse(AppConstant.CODE_ERROR_EXCEPTION, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("don_vi_hanh_chinh/thon_ap")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("don_vi_hanh_chinh/thon_ap")]
        public HttpResponseMessage DanhSachThonAp(int xa_id)
        {
            try
            {
                // xa_id comes from the query string, because Web API binds simple parameters from
                // the URI by default.
                var dsThonAp = this.Get<ThonApBusiness>().GetSimpleThonApByXaId(xa_id);
                return InitialResponse(AppConstant.CODE_SUCCESS, Resources.NiisResources.SUCCESS, dsThonAp, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(AppConstant.CODE_ERROR_EXCEPTION, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Only [Authorize] guards this route; it has no PhanQuyenApi check.
        /// </summary>
        [Route("phan_ung_sau_tiem")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage PhanUngSauTiem()
        {
            try
            {
                var phanUngSauTiemBusiness = this.Get<GenericBussiness<PHAN_UNG_SAU_TIEM>>();
                // Queries the entity set directly through the business object's context and keeps
                // only rows whose IS_ACTIVE equals STATUS_ACTIVED. ToList runs the query inside
                // the try, so a database failure reaches the catch and is logged.
                var lstPhanUngSauTiem = (from x in phanUngSauTiemBusiness.context.PHAN_UNG_SAU_TIEM
                                         where x.IS_ACTIVE == AppConstant.STATUS_ACTIVED
                                         select new
                                         {
                                             // The id is cast to int in the projection, so the
                                             // JSON carries a plain integer.
                                             phan_ung_id = (int)x.PHAN_UNG_SAU_TIEM_ID,
                                             ten_phan_ung = x.MO_TA,
                                             phan_ung_cha_id = x.PHAN_UNG_CHA_ID
                                         })
                                         .ToList();

                return InitialResponse(AppConstant.CODE_SUCCESS, Resources.NiisResources.SUCCESS, lstPhanUngSauTiem, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(AppConstant.CODE_ERROR_EXCEPTION, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("vacxin")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("vacxin")]
        public HttpResponseMessage DanhMucVacxin()
        {
            // There is no try here, so an exception from GetDsVacxin leaves the action instead of
            // becoming the error-code reply used above.
            List<VacxinBO> dsVacxin = this.Get<NiisVacxinBusiness>().GetDsVacxin();

            return InitialResponse(AppConstant.CODE_SUCCESS, Resources.NiisResources.SUCCESS, dsVacxin, HttpStatusCode.OK);
        }

        [Route("khang_nguyen/mui_co_ban")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("khang_nguyen/mui_co_ban")]
        public HttpResponseMessage DanhSachMuiKhangNguyenCoBan()
        {
            // Two classes named KhangNguyenBO exist in different namespaces, and the full names
            // keep the types in this action and the next one apart.
            List<Business.CommonBusiness.KhangNguyenBO> ds = this.Get<PhacDoKhangNguyenBusiness>().GetListVacXinTiemTheoKNCoBan();

            return InitialResponse(AppConstant.CODE_SUCCESS, Resources.NiisResources.SUCCESS, ds, HttpStatusCode.OK);
        }

        [Route("khang_nguyen")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("khang_nguyen")]
        public HttpResponseMessage DanhMucKhangNguyen()
        {
            // The business object is created with new rather than obtained through Get<T>.
            List<Business.CommonBusiness.NiisBO.KhangNguyenBO> dsKhangNguyen = new NiisKhangNguyenBusiness().GetDsKhangNguyen();
            return InitialResponse(AppConstant.CODE_SUCCESS, Resources.NiisResources.SUCCESS, dsKhangNguyen, HttpStatusCode.OK);
        }

        /// <summary>
        /// Like the next route, this one is guarded only by [Authorize], without PhanQuyenApi.
        /// </summary>
        [Route("chuc_vu")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage DanhMucChucVu()
        {
            var dsChucVu = this.Get<ChucVuBusiness>().GetAllChucVu();
            // The query is lazy: the id and name projection runs when the sequence is enumerated,
            // after it has been handed to InitialResponse, not at this line.
            var dsChucVuBO = from cv in dsChucVu select new
            {
                chuc_vu_id = cv.CHUC_VU_ID,
                ten_chuc_vu = cv.TEN_CHUC_VU
            };
            return InitialResponse(AppConstant.CODE_SUCCESS, Resources.NiisResources.SUCCESS, dsChucVuBO, HttpStatusCode.OK);
        }

        [Route("trinh_do_chuyen_mon")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage TrinhDoChuyenMon()
        {
            var dsTrinhDoChuyenMon = this.Get<TrinhDoChuyenMonBusiness>().GetAllTrinhDoChuyenMon();
            // The same deferred projection applies here, exposing only the id and the name.
            var dsTrinhDoChuyenMonBO = from tdcm in dsTrinhDoChuyenMon
                                       select new
                                       {
                                           trinh_do_chuyen_mon_id = tdcm.TRINH_DO_CHUYEN_MON_ID,
                                           ten_trinh_do = tdcm.TEN_TRINH_DO
                                       };
            return InitialResponse(AppConstant.CODE_SUCCESS, Resources.NiisResources.SUCCESS, dsTrinhDoChuyenMonBO, HttpStatusCode.OK);
        }

    }
}
