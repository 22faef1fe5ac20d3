/*
 * Exposes the injection-booking endpoints for the caller's facility: searching bookable doses,
 * approving or rejecting a booking, viewing one booking, and managing booking time frames and
 * holidays. Each action reads the facility id from the caller's token, creates a new
 * DatTiemBusiness, passes it that token value along with the request data, and wraps the result
 * with InitialResponse. The outcome is carried in the body code, 100 for success and 500 for
 * failure, while every response these actions build uses HTTP 200. Actions share no state between
 * calls, and access is gated by the Authorize and PhanQuyenApi attributes, each keyed by the
 * action's own route.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Business.Business.NiisBusiness;
using Business.CommonBusiness.NiisBO;
using Business.Exceptions;
using NiisApiGateway.Filters;
using NiisApiGateway.Resources;

namespace NiisApiGateway.Controllers
{
    /// <summary>
    /// The empty prefix makes each Route attribute below the full path, so these routes sit at the
    /// API root.
    /// </summary>
    [RoutePrefix("")]
    public class DatTiemController : BaseController
    {
        /// <summary>
        /// Thuật toán:
        /// 1. Tạo file quan_ly_mui_tiem_da_dang_ky
        /// 2. Tạo file quan_ly_mui_tiem_chua_dang_ky
        /// 3. Từ quan_ly_doi_tuong, loại trừ đối tượng đã tiêm/uống tại cơ sở hiện tại, loại trừ ngày đã xếp lịch, loại trừ ngày đã phê duyệt
        ///     => lưu file tam
        /// 4. Nhóm theo mũi tiêm, đối tượng, lịch tiêm
        /// 5. Lưu file quan_ly_tiem_chua_dang_ky
        /// </summary>
        [Route("dat_tiem/tim_kiem")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("dat_tiem/tim_kiem")]
        public HttpResponseMessage TimKiemDatTiem(TimKiemDatTiemInput input)
        {
            // Both token reads run before the try, so if reading the token or the decimal cast
            // throws, the catch below does not turn that error into a 500 body.
            var coSoId = (decimal)GetTokenCoSoId();
            var tuyenCoSoId = GetTokenCoSoId();
            try
            {
                var bus = new DatTiemBusiness();
                // Only the raw token value goes to the business layer, and whatever the search
                // returns becomes the response data.
                var result = bus.TimKiemDatTiem(input, tuyenCoSoId);

                return InitialResponse(100, NiisResources.SUCCESS, result, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // Exception details are only logged; the client gets the generic server-error text
                // with body code 500 but HTTP status 200.
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Thuật toán:
        /// 1. Lấy quan_ly_mui_tiem_da_dang_ky trong file Quan_Ly_Tiem
        /// 2. Đánh dấu là trạng thái = 3 (Phê duyệt lịch)
        /// 3. Nếu nằm trong danh sách đã lên/nhỡ lịch thì chính là lịch tiêm phát sinh. Nếu không thì tạo mới lịch Quan_Ly_Tiem
        /// 4. Để đối tượng có thể đặt lịch tiêm bình thường thì cần có file Quan_Ly_Tiem (mới)
        /// </summary>
        [Route("dat_tiem/phe_duyet")]

        [HttpPost]
        [Authorize]
        [PhanQuyenApi("dat_tiem/phe_duyet")]
        public HttpResponseMessage PheDuyet(PheDuyetDatTiemInput input)
        {
            var coSoId = (decimal)GetTokenCoSoId();
            var tuyenCoSoId = GetTokenCoSoId();
            try
            {
                var bus = new DatTiemBusiness();
                var result = bus.PheDuyet(input, tuyenCoSoId);

                // The business call returns a count, and any value above zero counts as approved.
                // A result of 1 gives code 100, while 0 or a negative value falls through to the
                // failure message.
                if (result > 0)
                {
                    return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);
                }

                // One message covers every failure reason: the plan was deleted, does not exist,
                // or the caller lacks approval rights. A non-positive count cannot tell these
                // reasons apart.
                return InitialResponse(500, "Không thể duyệt kế hoạch. Lý do: kế hoạch đã bị xóa, hoặc không tồn tại hoặc bạn không có quyền phê duyệt", null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Thuật toán: Thay đổi trạng thái bản ghi tiêm phát sinh tương ứng thành 4
        /// </summary>
        [Route("dat_tiem/tu_choi")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("dat_tiem/tu_choi")]
        public HttpResponseMessage TuChoi(PheDuyetDatTiemInput input)
        {
            var coSoId = (decimal)GetTokenCoSoId();
            var tuyenCoSoId = GetTokenCoSoId();
            try
            {
                var bus = new DatTiemBusiness();
                var result = bus.TuChoi(input, tuyenCoSoId);

                // This uses the same rule as PheDuyet: a positive count means the rejection was
                // applied, and anything else gives the fixed failure message.
                if (result > 0)
                {
                    return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);
                }

                return InitialResponse(500, "Không thể từ chối kế hoạch. Lý do: kế hoạch đã bị xóa, hoặc không tồn tại hoặc bạn không có quyền phê duyệt", null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("dat_tiem/{lich_dat_tiem_id}")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("dat_tiem/{lich_dat_tiem_id}")]
        public HttpResponseMessage XemChiTiet([FromUri] decimal lich_dat_tiem_id)
        {
            var tuyenCoSoId = GetTokenCoSoId();
            try
            {
                var bus = new DatTiemBusiness();
                var result = bus.XemChiTiet(lich_dat_tiem_id, tuyenCoSoId);

                return InitialResponse(100, NiisResources.SUCCESS, result, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex);
                // User-facing exceptions pass their own message to the client, while the general
                // catch below hides the message. The specific catch must stay first for this split
                // to work.
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("khung_thoi_gian_dat_tiem")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("khung_thoi_gian_dat_tiem")]
        public HttpResponseMessage GetKhungThoiGianDatTiem()
        {
            // There is no try block here. An exception from the token read or the business call
            // leaves the action and is handled by the Web API pipeline instead of InitialResponse.
            var cqQuanLyId = GetTokenCoSoId();
            var result = new DatTiemBusiness().GetKhungThoiGianDatTiem(cqQuanLyId);

            return InitialResponse(100, NiisResources.SUCCESS, result, HttpStatusCode.OK);
        }

        [Route("khung_thoi_gian_dat_tiem/{khung_thoi_gian_dat_tiem_id}")]
        [HttpDelete]
        [Authorize]
        [PhanQuyenApi("khung_thoi_gian_dat_tiem/{khung_thoi_gian_dat_tiem_id}")]
        public HttpResponseMessage XoaKhungThoiGianDatTiem([FromUri] decimal khung_thoi_gian_dat_tiem_id)
        {
            var cqQuanLyId = GetTokenCoSoId();
            try
            {
                // Nothing is returned or checked, so success is reported whenever the delete
                // completes without throwing.
                new DatTiemBusiness().XoaKhungThoiGianDatTiem(khung_thoi_gian_dat_tiem_id, cqQuanLyId);
                return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex);
                // The business message is sent twice, once as the response message and once as the
                // response data.
                return InitialResponse(500, ex.Message, ex.Message, HttpStatusCode.OK);
            }
            
            catch (Exception ex)
            {
                // This branch does not log. It returns the raw exception message, where the
                // sibling actions return the generic server-error text.
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
        }

        [Route("khung_thoi_gian_dat_tiem")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("khung_thoi_gian_dat_tiem")]
        public HttpResponseMessage ThemKhungThoiGianDatTiem([FromBody]KhungThoiGianDatTiemBO input)
        {
            var cqQuanLyId = GetTokenCoSoId();
            try
            {
                // Whatever ThemKhungThoiGianDatTiem returns is passed back as the response data.
                var result = new DatTiemBusiness().ThemKhungThoiGianDatTiem(input, cqQuanLyId);
                return InitialResponse(100, NiisResources.SUCCESS, result, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex);
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ngay_le")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("ngay_le")]
        public HttpResponseMessage GetDsNgayLe()
        {
            var cqQuanLyId = GetTokenCoSoId();
            try
            {
                var result = new DatTiemBusiness().GetDsNgayLe(cqQuanLyId);
                return InitialResponse(100, NiisResources.SUCCESS, result, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex);
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ngay_le/{ngay_le_id}")]
        [HttpDelete]
        [Authorize]
        [PhanQuyenApi("ngay_le/{ngay_le_id}")]
        public HttpResponseMessage XoaNgayLe([FromUri]decimal ngay_le_id)
        {
            var cqQuanLyId = GetTokenCoSoId();
            try
            {
                // The delete returns nothing that is checked here, so success is reported whenever
                // no exception is thrown.
                new DatTiemBusiness().XoaNgayLe(ngay_le_id, cqQuanLyId);

                return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex);
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ngay_le")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("ngay_le")]
        public HttpResponseMessage ThemNgayLe([FromBody]NgayLeBO input)
        {
            var cqQuanLyId = GetTokenCoSoId();
            // The user id is parsed before the try, so a user id claim that is not a decimal
            // number throws a FormatException that the catches below never see.
            var nguoiDungId = decimal.Parse(GetTokenNguoiDungId());
            try
            {
                var bus = new DatTiemBusiness();
                // The creator comes from the token and overwrites any NguoiTao value sent in the
                // request body.
                input.NguoiTao = nguoiDungId;
                var result = bus.ThemNgayLe(input, cqQuanLyId);

                return InitialResponse(100, NiisResources.SUCCESS, result, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex);
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }
    }
}
