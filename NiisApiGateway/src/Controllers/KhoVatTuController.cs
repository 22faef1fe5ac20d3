/*
 * Serves the kho_vat_tu routes by passing each request to NiisKhoVatTuBusiness, obtained through
 * Get<>, and wrapping the result with InitialResponse. Every business call receives the value of
 * GetTokenCoSoId first, so the scope comes from the caller's token and not from the request body.
 * The write and delete actions also read GetTokenNguoiDungId. The search actions check tu_ngay and
 * toi_ngay before calling the business layer. Success is reported as code 100 and failure as code
 * 500, and the HTTP status is OK in both cases. Actions without a try block let exceptions escape
 * instead of producing a code-500 body.
 */
using Business;
using Business.Business.NiisBusiness;
using Business.CommonBusiness.NiisBO;
using Business.DTO;
using Business.Exceptions;
using NiisApiGateway.Resources;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace NiisApiGateway.Controllers
{
    /// <summary>
    /// The empty prefix means each Route attribute below holds the full path; one path here serves
    /// both a POST and a GET action, told apart by the HttpPost and HttpGet attributes.
    /// </summary>
    [RoutePrefix("")]
    public class KhoVatTuController : BaseController
    {
        /// <summary>
        /// Xem tồn kho
        /// </summary>
        /// <param name="input">
        /// {
        /// "ten_vat_tu": "Tên vật tư",
        /// "ten_vac_xin": "Tên vắc xin",
        /// "phieu_page_size": 10,
        /// "phieu_page_no": 0,
        /// "hash_code": "123"
        /// }
        /// </param>
        /// <returns></returns>
        [Route("kho_vat_tu/ton_kho")]
        [HttpPost]
        [Authorize]
        [Filters.PhanQuyenApi("kho_vat_tu/ton_kho")]
        public async Task<HttpResponseMessage> XemTonKho(XemTonKhoInput input)
        {
            // The scope comes from the token, not from input, so a client cannot search another
            // scope by editing the body.
            int coSoId = GetTokenCoSoId();
            // There is no try block here, so an exception from the business call is not turned
            // into a code-500 response by this action.
            var output = await Get<NiisKhoVatTuBusiness>().XemTonKho(coSoId, input);
            return InitialResponse(100, NiisResources.SUCCESS, output, HttpStatusCode.OK);
        }

        /// <summary>
        /// Xem tồn kho theo tham số vacxin_id hoặc vat_tu_id
        /// </summary>
        [Route("kho_vat_tu/ton_kho")]
        [HttpGet]
        [Authorize]
        [Filters.PhanQuyenApi("kho_vat_tu/ton_kho")]
        public async Task<HttpResponseMessage> XemTonKhoTheoThamSo(int? vacxin_id = null, int? vat_tu_id = null)
        {
            // The try covers the token read and both business calls, so any exception from them
            // becomes ERROR_SERVER after logging.
            try
            {
                int coSoId = GetTokenCoSoId();
                var kvtBusiness = Get<NiisKhoVatTuBusiness>();

                // When both query parameters are given, vacxin_id wins and vat_tu_id is ignored.
                // For example, ?vacxin_id=3&vat_tu_id=7 looks up by vacxin 3 only.
                if (vacxin_id.HasValue)
                {
                    var output = await kvtBusiness.XemTonKhoTheoVacxin(coSoId, vacxin_id.Value);
                    return InitialResponse(100, NiisResources.SUCCESS, output, HttpStatusCode.OK);
                }
                else if (vat_tu_id.HasValue)
                {
                    var output = await kvtBusiness.XemTonKhoTheoVatTu(coSoId, vat_tu_id.Value);
                    return InitialResponse(100, NiisResources.SUCCESS, output, HttpStatusCode.OK);
                }
                else
                {
                    // This branch is reached when neither parameter is present. It is reported as
                    // code 500 in the body while the HTTP status stays OK.
                    return InitialResponse(500, NiisResources.INVENTORY_INVALID_PARAMETERS, null, HttpStatusCode.OK);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged in full, but the client only receives the generic
                // ERROR_SERVER resource.
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Tìm kiếm phiếu nhập cấp phát
        /// </summary>
        /// <param name="input">
        /// {
        /// "so_phieu": "ABCD",
        /// "loai": "cap_phat",
        /// "tinh_id": 1,
        /// "quan_huyen_id": 10,
        /// "xa_phuong_id": 100,
        /// "co_so_id": 100,
        /// "ten_vat_tu": "Tên vật tư",
        /// "ten_vac_xin": "Tên vắc xin",
        /// "tu_ngay": "17/12/2020",
        /// "toi_ngay": "17/12/2020",
        /// "trang_thai": 1,
        /// "page_size": 10,
        /// "page_no": 0
        /// }
        /// </param>
        /// <returns></returns>
        [Route("kho_vat_tu/nhap_cap_phat/tim_kiem")]
        [HttpPost]
        [Authorize]
        [Filters.PhanQuyenApi("kho_vat_tu/nhap_cap_phat/tim_kiem")]
        public async Task<HttpResponseMessage> TimKiemPhieuNhapCapPhat(TimKiemPhieuNhapCapPhatInput input)
        {
            // When a date field is empty, its variable keeps the default DateTime value (year 1).
            // That placeholder is never compared, because the order check below only runs when
            // both strings are present.
            DateTime tuNgay = new DateTime();
            DateTime toiNgay = new DateTime();
            if (!string.IsNullOrEmpty(input.TuNgay))
            {
                try
                {
                    // ParseExact needs the exact dd/MM/yyyy shape, and the null provider means the
                    // current culture is used. "17/12/2020" parses, while "7/12/2020" or
                    // "2020-12-17" throws and returns INVENTORY_INVALID_FROM_DATE_FORMAT.
                    tuNgay = DateTime.ParseExact(input.TuNgay, "dd/MM/yyyy", null);
                }
                catch (Exception)
                {
                    return InitialResponse(500, NiisResources.INVENTORY_INVALID_FROM_DATE_FORMAT, null, HttpStatusCode.OK);
                }
            }
            if (!string.IsNullOrEmpty(input.ToiNgay))
            {
                try
                {
                    // The same format rule applies to the end date, and a failure returns its own
                    // INVENTORY_INVALID_TO_DATE_FORMAT resource.
                    toiNgay = DateTime.ParseExact(input.ToiNgay, "dd/MM/yyyy", null);
                }
                catch (Exception)
                {
                    return InitialResponse(500, NiisResources.INVENTORY_INVALID_TO_DATE_FORMAT, null, HttpStatusCode.OK);
                }
            }
            if (!string.IsNullOrEmpty(input.TuNgay) && !string.IsNullOrEmpty(input.ToiNgay))
            {
                // Only a strictly later start is rejected. From 17/12/2020 to 17/12/2020 passes,
                // while from 18/12/2020 to 17/12/2020 returns
                // INVENTORY_FROM_DATE_SHOULD_BE_LESS_THAN_TO_DATE.
                if (tuNgay.CompareTo(toiNgay) > 0)
                {
                    return InitialResponse(500, NiisResources.INVENTORY_FROM_DATE_SHOULD_BE_LESS_THAN_TO_DATE, null, HttpStatusCode.OK);
                }
            }
            else if (string.IsNullOrEmpty(input.TuNgay) && string.IsNullOrEmpty(input.ToiNgay))
            {
                // At least one bound is required, and either one alone is enough. Only a request
                // with both fields null or empty is stopped here.
                return InitialResponse(500, NiisResources.INVENTORY_ONE_OF_FROM_DATE_OR_TO_DATE_IS_REQUIRED, null, HttpStatusCode.OK);
            }
            int coSoId = GetTokenCoSoId();
            // The parsed DateTime values serve only as checks; the business layer receives input
            // with its original date strings.
            PagedList<PhieuNhapCapPhatDto> output = await Get<NiisKhoVatTuBusiness>().TimKiemPhieuNhapCapPhat(coSoId, input);
            return InitialResponse(100, NiisResources.SUCCESS, output, HttpStatusCode.OK);
        }

        /// <summary>
        /// Tìm kiếm phiếu xuất sử dụng
        /// </summary>
        /// <param name="input">
        /// {
        /// "so_phieu": "ABCD",
        /// "loai": "xuat_su_dung",
        /// "xuat_vac_xin": "true",
        /// "tinh_id": 1,
        /// "quan_huyen_id": 10,
        /// "xa_phuong_id": 100,
        /// "co_so_id": 100,
        /// "ten_vat_tu": "Tên vật tư",
        /// "ten_vac_xin": "Tên vắc xin",
        /// "tu_ngay": "17/12/2020",
        /// "toi_ngay": "17/12/2020",
        /// "trang_thai": 1,
        /// "page_size": 10,
        /// "page_no": 0
        /// }
        /// </param>
        /// <returns></returns>
        [Route("kho_vat_tu/xuat_su_dung/tim_kiem")]
        [HttpPost]
        [Authorize]
        [Filters.PhanQuyenApi("kho_vat_tu/xuat_su_dung/tim_kiem")]
        public async Task<HttpResponseMessage> TimKiemPhieuXuatSuDung(TimKiemPhieuXuatSuDungInput input)
        {
            // Same validation sequence as the nhap_cap_phat search: each non-empty date must parse
            // as dd/MM/yyyy, the start must not be after the end, and at least one date is
            // required.
            DateTime tuNgay = new DateTime();
            DateTime toiNgay = new DateTime();
            if (!string.IsNullOrEmpty(input.TuNgay))
            {
                try
                {
                    tuNgay = DateTime.ParseExact(input.TuNgay, "dd/MM/yyyy", null);
                }
                catch (Exception)
                {
                    return InitialResponse(500, NiisResources.INVENTORY_INVALID_FROM_DATE_FORMAT, null, HttpStatusCode.OK);
                }
            }
            if (!string.IsNullOrEmpty(input.ToiNgay))
            {
                try
                {
                    toiNgay = DateTime.ParseExact(input.ToiNgay, "dd/MM/yyyy", null);
                }
                catch (Exception)
                {
                    return InitialResponse(500, NiisResources.INVENTORY_INVALID_TO_DATE_FORMAT, null, HttpStatusCode.OK);
                }
            }
            if (!string.IsNullOrEmpty(input.TuNgay) && !string.IsNullOrEmpty(input.ToiNgay))
            {
                if (tuNgay.CompareTo(toiNgay) > 0)
                {
                    return InitialResponse(500, NiisResources.INVENTORY_FROM_DATE_SHOULD_BE_LESS_THAN_TO_DATE, null, HttpStatusCode.OK);
                }
            }
            else if (string.IsNullOrEmpty(input.TuNgay) && string.IsNullOrEmpty(input.ToiNgay))
            {
                return InitialResponse(500, NiisResources.INVENTORY_ONE_OF_FROM_DATE_OR_TO_DATE_IS_REQUIRED, null, HttpStatusCode.OK);
            }
            int coSoId = GetTokenCoSoId();
            // As in the other searches, the business call gets the untouched input, not tuNgay or
            // toiNgay.
            PagedList<PhieuXuatSuDungDto> output = await Get<NiisKhoVatTuBusiness>().TimKiemPhieuXuatSuDung(coSoId, input);
            return InitialResponse(100, NiisResources.SUCCESS, output, HttpStatusCode.OK);
        }

        /// <summary>
        /// Tìm kiếm phiếu xuất cấp phát
        /// </summary>
        /// <param name="input">{
        /// "so_phieu": "ABCD",
        /// "loai": "xuat_cap_phat",
        /// "tinh_id": 1,
        /// "quan_huyen_id": 10,
        /// "xa_phuong_id": 100,
        /// "co_so_id": 100,
        /// "ten_vat_tu": "Tên vật tư",
        /// "ten_vac_xin": "Tên vắc xin",
        /// "tu_ngay": "17/12/2020",
        /// "toi_ngay": "17/12/2020",
        /// "trang_thai": 1,
        /// "page_size": 10,
        /// "page_no": 0
        /// }</param>
        /// <returns></returns>
        [Route("kho_vat_tu/xuat_cap_phat/tim_kiem")]
        [HttpPost]
        [Authorize]
        [Filters.PhanQuyenApi("kho_vat_tu/xuat_cap_phat/tim_kiem")]
        public async Task<HttpResponseMessage> TimKiemPhieuXuatCapPhat(TimKiemPhieuXuatCapPhatInput input)
        {
            // This search parses and orders the dates like the other two. Unlike them, it has no
            // check for both dates being empty.
            DateTime tuNgay = new DateTime();
            DateTime toiNgay = new DateTime();
            if (!string.IsNullOrEmpty(input.TuNgay))
            {
                try
                {
                    tuNgay = DateTime.ParseExact(input.TuNgay, "dd/MM/yyyy", null);
                }
                catch (Exception)
                {
                    return InitialResponse(500, NiisResources.INVENTORY_INVALID_FROM_DATE_FORMAT, null, HttpStatusCode.OK);
                }
            }
            if (!string.IsNullOrEmpty(input.ToiNgay))
            {
                try
                {
                    toiNgay = DateTime.ParseExact(input.ToiNgay, "dd/MM/yyyy", null);
                }
                catch (Exception)
                {
                    return InitialResponse(500, NiisResources.INVENTORY_INVALID_TO_DATE_FORMAT, null, HttpStatusCode.OK);
                }
            }
            // A request with neither date, or with only one, skips this block and goes straight to
            // the business call.
            if (!string.IsNullOrEmpty(input.TuNgay) && !string.IsNullOrEmpty(input.ToiNgay))
            {
                if (tuNgay.CompareTo(toiNgay) > 0)
                {
                    return InitialResponse(500, NiisResources.INVENTORY_FROM_DATE_SHOULD_BE_LESS_THAN_TO_DATE, null, HttpStatusCode.OK);
                }
            }
            int coSoId = GetTokenCoSoId();
            PagedList<PhieuXuatCapPhatDto> output = await Get<NiisKhoVatTuBusiness>().TimKiemPhieuXuatCapPhat(coSoId, input);
            return InitialResponse(100, NiisResources.SUCCESS, output, HttpStatusCode.OK);
        }

        /// <summary>
        /// Xem chi tiết phiếu xuất cấp phát
        /// </summary>
        /// <returns></returns>
        [Route("kho_vat_tu/xuat_cap_phat/{phieu_xuat_cap_phat_id}")]
        [HttpGet]
        [Authorize]
        [Filters.PhanQuyenApi("kho_vat_tu/xuat_cap_phat/{phieu_xuat_cap_phat_id}")]
        public async Task<HttpResponseMessage> XemChiTietPhieuXuatCapPhat(long phieu_xuat_cap_phat_id)
        {
            int coSoId = GetTokenCoSoId();
            // There is no try block in this action or the two detail actions that follow, so a
            // business exception is not mapped to an InitialResponse body here.
            List<ChiTietPhieuDto> output = await Get<NiisKhoVatTuBusiness>().XemChiTietPhieuXuatCapPhat(coSoId, phieu_xuat_cap_phat_id);
            return InitialResponse(100, NiisResources.SUCCESS, output, HttpStatusCode.OK);
        }

        /// <summary>
        /// Xem chi tiết phiếu nhập cấp phát
        /// </summary>
        /// <returns></returns>
        [Route("kho_vat_tu/nhap_cap_phat/{phieu_nhap_cap_phat_id}")]
        [HttpGet]
        [Authorize]
        [Filters.PhanQuyenApi("kho_vat_tu/nhap_cap_phat/{phieu_nhap_cap_phat_id}")]
        public async Task<HttpResponseMessage> XemChiTietPhieuNhapCapPhat(long phieu_nhap_cap_phat_id)
        {
            int coSoId = GetTokenCoSoId();
            List<ChiTietPhieuDto> output = await Get<NiisKhoVatTuBusiness>().XemChiTietPhieuNhapCapPhat(coSoId, phieu_nhap_cap_phat_id);
            return InitialResponse(100, NiisResources.SUCCESS, output, HttpStatusCode.OK);
        }

        /// <summary>
        /// Xem chi tiết phiếu xuất sử dụng
        /// </summary>
        /// <returns></returns>
        [Route("kho_vat_tu/xuat_su_dung/{phieu_xuat_su_dung_id}")]
        [HttpGet]
        [Authorize]
        [Filters.PhanQuyenApi("kho_vat_tu/xuat_su_dung/{phieu_xuat_su_dung_id}")]
        public async Task<HttpResponseMessage> XemChiTietPhieuXuatSuDung(long phieu_xuat_su_dung_id)
        {
            int coSoId = GetTokenCoSoId();
            List<ChiTietPhieuDto> output = await Get<NiisKhoVatTuBusiness>().XemChiTietPhieuXuatSuDung(coSoId, phieu_xuat_su_dung_id);
            return InitialResponse(100, NiisResources.SUCCESS, output, HttpStatusCode.OK);
        }

        /// <summary>
        /// Thêm phiếu nhập cấp phát
        /// </summary>
        /// <returns></returns>
        [Route("kho_vat_tu/nhap_cap_phat")]
        [HttpPost]
        [Authorize]
        [Filters.PhanQuyenApi("kho_vat_tu/nhap_cap_phat")]
        public HttpResponseMessage ThemPhieuNhapCapPhat(ThemPhieuNhapCapPhatInput input)
        {
            try
            {
                int coSoId = GetTokenCoSoId();
                // The user id string is parsed as a 32-bit int and then widened to long. A
                // non-numeric or out-of-range value throws inside the try and ends as
                // ERROR_SERVER.
                long nguoiTao_id = Int32.Parse(GetTokenNguoiDungId());
                // The business call is not awaited, and this action is synchronous.
                Get<NiisKhoVatTuBusiness>().ThemPhieuNhapCapPhat(coSoId, nguoiTao_id, input);
                return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ufEx)
            {
                // A UserFriendlyException message is sent back to the client verbatim and is not
                // logged. This catch must precede the general Exception catch, since C# rejects a
                // specific catch placed after a general one.
                return InitialResponse(500, ufEx.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                // Any other exception is logged, and the client receives only the generic
                // ERROR_SERVER resource.
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Thêm phiếu xuất sử dụng
        /// </summary>
        /// <returns></returns>
        [Route("kho_vat_tu/xuat_su_dung")]
        [HttpPost]
        [Authorize]
        [Filters.PhanQuyenApi("kho_vat_tu/xuat_su_dung")]
        public HttpResponseMessage ThemPhieuXuatSuDung(ThemPhieuXuatSuDungInput input)
        {
            try
            {
                int coSoId = GetTokenCoSoId();
                // Same token handling as the nhap_cap_phat creation above: the scope and user id
                // come from the token, and parse failures fall into the general catch.
                long nguoiTao_id = Int32.Parse(GetTokenNguoiDungId());
                Get<NiisKhoVatTuBusiness>().ThemPhieuXuatSuDung(coSoId, nguoiTao_id, input);
                return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ufEx)
            {
                return InitialResponse(500, ufEx.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Cập nhật phiếu xuất sử dụng
        /// </summary>
        /// <returns></returns>
        [Route("kho_vat_tu/xuat_su_dung/{phieu_xuat_su_dung_id}/cap_nhat")]
        [HttpPost]
        [Authorize]
        [Filters.PhanQuyenApi("kho_vat_tu/xuat_su_dung/{phieu_xuat_su_dung_id}/cap_nhat")]
        public HttpResponseMessage CapNhatPhieuXuatSuDung(ThemPhieuXuatSuDungInput input, [FromUri] long phieu_xuat_su_dung_id)
        {
            // The body's phieu_xuat_id must be present and equal to the route id. For example,
            // route 42 with body 42 proceeds, while body 41 or a missing id returns
            // INVENTORY_INVALID_WAREHOUSE_RELEASE_NOTE without calling the business layer.
            if (input.phieu_xuat_id == phieu_xuat_su_dung_id && input.phieu_xuat_id != null)
            {
                try
                {
                    int coSoId = GetTokenCoSoId();
                    long nguoiTao_id = Int32.Parse(GetTokenNguoiDungId());
                    Get<NiisKhoVatTuBusiness>().CapNhatPhieuXuatSuDung(coSoId, nguoiTao_id, input);
                    return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);
                }
                catch (UserFriendlyException ex)
                {
                    // Unlike the other handlers in this class, a UserFriendlyException is logged
                    // here before its message is returned.
                    log.Error(ex.Message, ex);
                    return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message, ex);
                    return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
                }
            }
            else
            {
                return InitialResponse(500, NiisResources.INVENTORY_INVALID_WAREHOUSE_RELEASE_NOTE, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Xóa phiếu xuất sử dụng
        /// </summary>
        /// <returns></returns>
        [Route("kho_vat_tu/xuat_su_dung/{phieu_xuat_su_dung_id}/xoa")]
        [HttpPost]
        [Authorize]
        [Filters.PhanQuyenApi("kho_vat_tu/xuat_su_dung/{phieu_xuat_su_dung_id}/xoa")]
        public HttpResponseMessage XoaPhieuXuatSuDung([FromUri] long phieu_xuat_su_dung_id)
        {
            try
            {
                int coSoId = GetTokenCoSoId();
                long nguoiTao_id = Int32.Parse(GetTokenNguoiDungId());
                // Only the route id is sent to the business layer; the action has no request body.
                Get<NiisKhoVatTuBusiness>().XoaPhieuXuatSuDung(coSoId, nguoiTao_id, phieu_xuat_su_dung_id);
                return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ufEx)
            {
                return InitialResponse(500, ufEx.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Xóa phiếu nhập cấp phát
        /// </summary>
        /// <returns></returns>
        [Route("kho_vat_tu/nhap_cap_phat/{phieu_nhap_cap_phat_id}/xoa")]
        [HttpPost]
        [Authorize]
        [Filters.PhanQuyenApi("kho_vat_tu/nhap_cap_phat/{phieu_nhap_cap_phat_id}/xoa")]
        public HttpResponseMessage XoaPhieuNhapCapPhat([FromUri] long phieu_nhap_cap_phat_id)
        {
            // These two reads happen before the try. If they fail, the exception leaves the action
            // instead of becoming an ERROR_SERVER response.
            int coSoId = GetTokenCoSoId();
            long nguoiTao_id = Int32.Parse(GetTokenNguoiDungId());
            try
            {
                Get<NiisKhoVatTuBusiness>().XoaPhieuNhapCapPhat(coSoId, nguoiTao_id, phieu_nhap_cap_phat_id);
                return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ufEx)
            {
                return InitialResponse(500, ufEx.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }
    }
}
