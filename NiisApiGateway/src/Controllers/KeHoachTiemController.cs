/*
 * Serves HTTP endpoints for ke_hoach_tiem records and for the per-child steps under a record's
 * danh_sach_hen_tiem list: tiep_don, kham_sang_loc, vacxin, thu_tu_mui_tiem, thuc_hien_tiem and
 * theo_doi_sau_tiem. Each action takes route, query or body values and, where needed, the user id
 * or co so id from the caller's token. It then hands them to a new NiisKeHoachTiemBusiness, or to
 * NiisDoiTuongBusiness for the subject search. Successes and failures both go back through
 * InitialResponse with HTTP status OK, and its first argument carries the outcome: 100 for
 * success, 500 for failure. Actions with a try block echo a UserFriendlyException's message to the
 * client, and log any other exception and replace it with the generic ERROR_SERVER text.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http;
using Business.Business.NiisBusiness;
using Business.CommonBusiness;
using Business.CommonBusiness.KeHoachTiem;
using Business.CommonBusiness.NiisBO;
using Business.DTO;
using Business.Exceptions;
using Model.TCMR;
using NiisApiGateway.Filters;
using KeHoachTiemBO = Business.CommonBusiness.NiisBO.KeHoachTiemBO;
using DoiTuongBO = Business.CommonBusiness.NiisBO.DoiTuongBO;

namespace NiisApiGateway.Controllers
{
    /// <summary>
    /// Each action declares its full route, and the empty prefix adds nothing to it. Every action
    /// carries Authorize. Many also carry PhanQuyenApi, which repeats that action's own route
    /// template word for word, so a path change has to be made in both attributes.
    /// </summary>
    [RoutePrefix("")]
    public class KeHoachTiemController : BaseController
    {
        [Route("ke_hoach_tiem")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage TimKiem(string ngay_bat_dau_tu_ngay, string ngay_bat_dau_toi_ngay, int page_number, int page_size ,int? trang_thai)
        {
            // The co so id comes from the token, not from the query string. The two date bounds go
            // to Search as raw strings, so any parsing happens there. There is no try block, so an
            // exception leaves the action instead of becoming a code-500 body.
            var coSoId = GetTokenCoSoId();
            var dsKeHoachTiem = new NiisKeHoachTiemBusiness().Search(ngay_bat_dau_tu_ngay, ngay_bat_dau_toi_ngay, coSoId, trang_thai, page_number, page_size);
            return InitialResponse(100, Resources.NiisResources.SUCCESS, dsKeHoachTiem, HttpStatusCode.OK);
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/thanh_phan_buoi_tiem")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}/thanh_phan_buoi_tiem")]
        public HttpResponseMessage GetThanhPhanBuoiTiem([FromUri] long ke_hoach_tiem_id)
        {
            // There is no try block here, so an exception from the lookup propagates out of the
            // action.
            var kq = new NiisKeHoachTiemBusiness().GetThanhPhanBuoiTiem(ke_hoach_tiem_id);
            return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/thanh_phan_buoi_tiem")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}/thanh_phan_buoi_tiem")]
        public HttpResponseMessage CapNhatThanhPhanBuoiTiem([FromUri] long ke_hoach_tiem_id, CapNhatThanhPhanBuoiTiemInputDto input)
        {
            try
            {
                var coSoId = GetTokenCoSoId();

                // The business method returns nothing. Success means no exception was thrown, so
                // the response carries a null payload.
                new NiisKeHoachTiemBusiness().CapNhatThanhPhanBuoiTiem(coSoId, ke_hoach_tiem_id, input);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, null, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ex)
            {
                // The message of a UserFriendlyException is meant for the user, so it is logged
                // and then echoed to the client as the response text.
                log.Error(ex.Message, ex);
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                // Any other exception is logged in full, but the client only sees the generic
                // ERROR_SERVER resource text.
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/ket_thuc")]
        [HttpPost]
        [Authorize]
        public HttpResponseMessage KetThucKeHoach([FromUri] long ke_hoach_tiem_id, CapNhatThanhPhanBuoiTiemInputDto input)
        {
            try
            {
                var coSoId = GetTokenCoSoId();

                // This action makes the same business call, with the same input type and co so id,
                // as the thanh_phan_buoi_tiem POST. The two routes differ in path and in this one
                // having no PhanQuyenApi.
                new NiisKeHoachTiemBusiness().CapNhatThanhPhanBuoiTiem(coSoId, ke_hoach_tiem_id, input);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, null, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem")]
        public HttpResponseMessage LayDanhSachHenTiem([FromUri] long ke_hoach_tiem_id, GetDanhSachHenTiemInputDto input)
        {
            // The route id overwrites any KeHoachTiemId sent in the body, so the URL decides which
            // record is read. If the body is missing, input is null and this assignment throws,
            // with nothing here to catch it.
            input.KeHoachTiemId = ke_hoach_tiem_id;
            var kq = new NiisKeHoachTiemBusiness().GetDanhSachHenTiem(input);
            return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}")]
        public HttpResponseMessage KeHoachTiemChiTiet([FromUri] long ke_hoach_tiem_id)
        {
            try
            {
                // Only the generic catch is present, so even a UserFriendlyException from the
                // lookup is reported as ERROR_SERVER rather than with its own message.
                var kq = new NiisKeHoachTiemBusiness().ThongTinChiTietKeHoachTiem(ke_hoach_tiem_id);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}")]
        [HttpPost]
        [Authorize]
        public HttpResponseMessage CapNhatKeHoachTiem([FromUri] long ke_hoach_tiem_id, [FromBody] KeHoachTiemBO input)
        {
            try
            {
                // As in LayDanhSachHenTiem, the route id replaces any id in the body before the
                // update runs.
                input.KeHoachTiemId = ke_hoach_tiem_id;
                // The token's user id must be a decimal integer string. long.Parse throws
                // otherwise, and the catch below turns that into ERROR_SERVER.
                var nguoiDungId = long.Parse(GetTokenNguoiDungId());
                var coSoId = GetTokenCoSoId();
                var kq = new NiisKeHoachTiemBusiness().CapNhatKeHoachTiem(input, nguoiDungId, coSoId);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}")]
        [HttpDelete]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}")]
        public HttpResponseMessage XoaDoiTuongKhoiKeHoach([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id)
        {
            try
            {
                // The business call can fail by throwing or by returning false. A false result
                // yields the same generic error as an unexpected exception, but nothing is logged
                // for it.
                var kq = new NiisKeHoachTiemBusiness().XoaDoiTuongKhoiKeHoach(ke_hoach_tiem_id, danh_sach_tre_tiem_id);
                if (kq)
                {
                    return InitialResponse(100, Resources.NiisResources.SUCCESS, null, HttpStatusCode.OK);
                }

                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}")]
        public HttpResponseMessage ThongTinHenTiemCuaDoiTuong([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id)
        {
            try
            {
                // A UserFriendlyException raised during the lookup reaches the client with its own
                // message. Every other failure becomes ERROR_SERVER.
                var kq = new NiisKeHoachTiemBusiness().LayThongTinHenTiemDoiTuong(ke_hoach_tiem_id, danh_sach_tre_tiem_id);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/bo_sung")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/bo_sung")]
        public HttpResponseMessage BoSungDoiTuong([FromUri] long ke_hoach_tiem_id, List<BoSungDoiTuongInputDto> input)
        {
            try
            {
                var nguoiDungId = long.Parse(GetTokenNguoiDungId());
                // The whole list goes over together with the caller's user id, and whatever
                // BoSungDoiTuongVaoKeHoach returns becomes the payload.
                var tte = new NiisKeHoachTiemBusiness().BoSungDoiTuongVaoKeHoach(input, nguoiDungId);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, tte, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/tim_kiem_doi_tuong_bo_sung")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}/tim_kiem_doi_tuong_bo_sung")]
        public async Task<HttpResponseMessage> TimKiemBoSungDoiTuong([FromUri] long ke_hoach_tiem_id, TimKiemDoiTuongInputDto input)
        {
            // The search criteria are copied field by field from the request, and TuKhoa becomes
            // Keyword. This mapping sits before the try, so a missing body throws a
            // NullReferenceException that the catch below never sees.
            var searchBO = new DoiTuongSearchBO
            {
                Keyword = input.TuKhoa,
                LoaiDiaChi = input.LoaiDiaChi,
                VungMienId = input.VungMienId,
                TinhId = input.TinhId,
                HuyenId = input.HuyenId,
                XaId = input.XaId,
                ThonApId = input.ThonApId,
                GioiTinh = input.GioiTinh,
                NgaySinhToiNgay = input.NgaySinhToiNgay,
                NgaySinhTuNgay = input.NgaySinhTuNgay,
                DonViTao = input.DonViTao,
                DanTocId = input.DanTocId,
                PageNumber = input.PageNumber,
                PageSize = input.PageSize
            };

            try
            {
                // The user id is converted to decimal, unlike the long.Parse used elsewhere in
                // this controller. This decimal value is what every search call below receives.
                var userId = Convert.ToDecimal(GetTokenNguoiDungId());
                GetTokenPhanLoaiCoSoId();
                var dsDoiTuong = new PagedList<DoiTuongBO>();
                var doiTuongBusiness = Get<NiisDoiTuongBusiness>();
                var keHoachTiemBusiness = Get<NiisKeHoachTiemBusiness>();
                // The pattern is not anchored, so it succeeds when the keyword contains a run of
                // 15 or more digits anywhere. For example, 15 digits followed by a name match and
                // take the database path, while a 12-digit keyword or a plain name goes to
                // TimKiemElastic. A null keyword is matched as empty text, so it never matches.
                var ruleSoCmnd = new Regex(@"\d{15,}");
                var matchSoCmnd = ruleSoCmnd.Match(input.TuKhoa ?? string.Empty);
                if (matchSoCmnd.Success)
                {
                    // The database path fills the page in two calls: one for the rows and a
                    // separate count for TotalItem. The page number and page size are copied from
                    // the request, not taken from the result.
                    dsDoiTuong.DataList = await doiTuongBusiness.TimKiem(searchBO, userId);
                    dsDoiTuong.PageSize = searchBO.PageSize;
                    dsDoiTuong.PageNumber = searchBO.PageNumber;
                    dsDoiTuong.TotalItem = await doiTuongBusiness.TimKiemCount(searchBO, userId);
                }
                else
                {
                    // The elastic path returns a complete PagedList, which replaces the empty one
                    // created above, paging figures included.
                    dsDoiTuong = doiTuongBusiness.TimKiemElastic(searchBO, userId);
                }
                // When rows were found, the page and the route's plan id go to
                // KiemTraDoiTuongTrongKeHoach. Its returned list replaces DataList, while
                // TotalItem, PageNumber and PageSize are kept from the search.
                if (dsDoiTuong.DataList != null && dsDoiTuong.DataList.Count > 0)
                {
                    var lstDataInPlan = keHoachTiemBusiness.KiemTraDoiTuongTrongKeHoach(ke_hoach_tiem_id, dsDoiTuong.DataList);
                    return InitialResponse(100, Resources.NiisResources.SUCCESS, new PagedList<object>
                    {
                        TotalItem = dsDoiTuong.TotalItem,
                        PageNumber = dsDoiTuong.PageNumber,
                        PageSize = dsDoiTuong.PageSize,
                        DataList = lstDataInPlan
                    }, HttpStatusCode.OK);
                }

                // An empty or null result still returns success with the paging figures. DataList
                // is set to null rather than an empty list, so callers must handle null.
                return InitialResponse(100, Resources.NiisResources.SUCCESS, new PagedList<object>
                {
                    TotalItem = dsDoiTuong.TotalItem,
                    PageNumber = dsDoiTuong.PageNumber,
                    PageSize = dsDoiTuong.PageSize,
                    DataList = null
                }, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                // The log uses a fixed text instead of the exception message, and the client gets
                // only ERROR_SERVER.
                log.Error("Loi tim kiem doi tuong", ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/tiep_don")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/tiep_don")]
        public HttpResponseMessage LayThongTinTiepDon([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id)
        {
            // There is no validation and no try block. The lookup's result becomes the payload as
            // is, and any exception propagates.
            var kq = new NiisKeHoachTiemBusiness().GetThongTinTiepDon(ke_hoach_tiem_id, danh_sach_tre_tiem_id);
            return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
        }


        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/tiep_don")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/tiep_don")]
        public HttpResponseMessage ThemThongTinTiepDon([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id, TiepDonDto tiepDonDto)
        {
            // The checks run in a fixed order and stop at the first failure: the health worker id,
            // then whether the reception time is present, then its format, then the route ids.
            // Each failure returns code 500 with its own resource message and no payload.
            if (!tiepDonDto.CanBoTiepDonId.HasValue)
            {
                return InitialResponse(500, Resources.NiisResources.PLAN_YOU_SHOULD_ENTER_HEALTH_WORKER_THAT_IS_INRESPONSIBLE_FOR_WELCOMING, null, HttpStatusCode.OK);
            }

            if (string.IsNullOrEmpty(tiepDonDto.NgayTiepDon))
            {
                return InitialResponse(500, Resources.NiisResources.PLAN_YOU_SHOULD_ENTER_WELCOMING_DATE_TIME, null, HttpStatusCode.OK);
            }

            try
            {
                // The parsed value is thrown away, because this line only validates the text. The
                // format needs a two-digit day and month, a four-digit year, a space, and 24-hour
                // hours and minutes. Because the provider is null, the current culture applies,
                // and the '/' and ':' in the format stand for that culture's date and time
                // separators.
                DateTime.ParseExact(tiepDonDto.NgayTiepDon, "dd/MM/yyyy HH:mm", null);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.PLAN_INVALID_WELCOMING_DATE_TIME, null, HttpStatusCode.OK);
            }

            // Zero route ids are rejected here. The business call that follows receives only
            // tiepDonDto and the token's user id.
            if (ke_hoach_tiem_id == 0|| danh_sach_tre_tiem_id == 0)
            {
                return InitialResponse(500, Resources.NiisResources.PLAN_INVALID_CHILD_INFORMATION, null, HttpStatusCode.OK);
            }

            try
            {
                var nguoiDungId = long.Parse(GetTokenNguoiDungId());
                var kq = new NiisKeHoachTiemBusiness().ThemThongTinTiepDon(tiepDonDto, nguoiDungId);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }


        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/tiep_don")]
        [HttpPut]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/tiep_don")]
        public HttpResponseMessage CapNhatThongTinTiepDon([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id, TiepDonDto tiepDonDto)
        {
            // An update needs an existing reception record, so a TiepDonId that is null or zero is
            // rejected first. The same checks as ThemThongTinTiepDon come after it.
            if (tiepDonDto.TiepDonId == null || tiepDonDto.TiepDonId == 0)
            {
                return InitialResponse(500, Resources.NiisResources.PLAN_INVALID_WELCOMING_INFORMATION, null, HttpStatusCode.OK);
            }

            if (!tiepDonDto.CanBoTiepDonId.HasValue)
            {
                return InitialResponse(500, Resources.NiisResources.PLAN_YOU_SHOULD_ENTER_HEALTH_WORKER_THAT_IS_INRESPONSIBLE_FOR_WELCOMING, null, HttpStatusCode.OK);
            }

            if (string.IsNullOrEmpty(tiepDonDto.NgayTiepDon))
            {
                return InitialResponse(500, Resources.NiisResources.PLAN_YOU_SHOULD_ENTER_WELCOMING_DATE_TIME, null, HttpStatusCode.OK);
            }

            try
            {
                DateTime.ParseExact(tiepDonDto.NgayTiepDon, "dd/MM/yyyy HH:mm", null);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.PLAN_INVALID_WELCOMING_DATE_TIME, null, HttpStatusCode.OK);
            }

            if (ke_hoach_tiem_id == 0 || danh_sach_tre_tiem_id == 0)
            {
                return InitialResponse(500, Resources.NiisResources.PLAN_INVALID_CHILD_INFORMATION, null, HttpStatusCode.OK);
            }

            // Unlike the POST, the token parsing and the update sit outside any try. Their
            // failures propagate instead of becoming a code-500 body.
            var nguoiDungId = long.Parse(GetTokenNguoiDungId());
            var kq = new NiisKeHoachTiemBusiness().CapNhatThongTinTiepDon(tiepDonDto, nguoiDungId);
            return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/tiep_don")]
        [HttpDelete]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/tiep_don")]
        public HttpResponseMessage XoaThongTinTiepDon([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id)
        {
            // There are no input checks and no try block. The token's user id, both route ids and
            // the business result are used as they come.
            var nguoiDungId = long.Parse(GetTokenNguoiDungId());
            var kq = new NiisKeHoachTiemBusiness().XoaThongTinTiepDon(ke_hoach_tiem_id, danh_sach_tre_tiem_id, nguoiDungId);
            return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/kham_sang_loc")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage LayThongTinKhamSangLoc([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id)
        {
            try
            {
                // The error mapping here matches the other lookups: a UserFriendlyException keeps
                // its message, and anything else becomes ERROR_SERVER.
                var kq = new NiisKeHoachTiemBusiness().LayThongTinKhamSangLoc(ke_hoach_tiem_id, danh_sach_tre_tiem_id);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/kham_sang_loc")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/kham_sang_loc")]
        public HttpResponseMessage ThemThongTinKhamSangLoc([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id, [FromBody] KhamSangLocDto input)
        {
            try
            {
                var nguoiDungId = long.Parse(GetTokenNguoiDungId());
                // The route ids are not used here, so the record is identified only by the body
                // and the token's user id. Any exception, including one from long.Parse, becomes
                // ERROR_SERVER.
                var kq = new NiisKeHoachTiemBusiness().ThemThongTinKhamSangLoc(input, nguoiDungId);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }


        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/kham_sang_loc")]
        [HttpDelete]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/kham_sang_loc")]
        public HttpResponseMessage XoaThongTinKhamSangLoc([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id)
        {
            var nguoiDungId = long.Parse(GetTokenNguoiDungId());
            // There is no try block, so a bad token user id or a business failure propagates out
            // of the action.
            var kq = new NiisKeHoachTiemBusiness().XoaThongTinKhamSangLoc(ke_hoach_tiem_id, danh_sach_tre_tiem_id, nguoiDungId);
            return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/kham_sang_loc")]
        [HttpPut]
        [Authorize]
        [PhanQuyenApi("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/kham_sang_loc")]
        public HttpResponseMessage CapNhatThongTinKhamSangLoc([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id, [FromBody] KhamSangLocDto input)
        {
            var nguoiDungId = long.Parse(GetTokenNguoiDungId());
            // Unlike ThemThongTinKhamSangLoc, this action has no try block. The route ids are not
            // used, and only the body and the user id reach the business call.
            var kq = new NiisKeHoachTiemBusiness().CapNhatThongTinKhamSangLoc(input, nguoiDungId);
            return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/vacxin")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage GetDanhSachVacxinTiem([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id)
        {
            try
            {
                // Any exception from the lookup, whatever its type, is reported as ERROR_SERVER.
                var kq = new NiisKeHoachTiemBusiness().GetDanhSachVacxinTiem(ke_hoach_tiem_id, danh_sach_tre_tiem_id);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/tinh_toan_thu_tu_mui_tiem")]
        [HttpPost]
        [Authorize]
        public async Task<HttpResponseMessage> TinhToanMuiTiem([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id, [FromBody] DanhSachVacxinTiemDto vacxinTiem)
        {
            try
            {
                // Both route ids and the single posted vaccine entry go to TinhToanThuTuMuiTiem,
                // and its awaited result becomes the payload.
                var kq = await new NiisKeHoachTiemBusiness().TinhToanThuTuMuiTiem(ke_hoach_tiem_id, danh_sach_tre_tiem_id, vacxinTiem);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/vacxin")]
        [HttpPost]
        [Authorize]
        public HttpResponseMessage CapNhatDanhSachVacxinTiem([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id, [FromBody] List<DanhSachVacxinTiemDto> vacxinTiem)
        {
            try
            {
                // The whole posted list is written with both route ids. On success no payload is
                // returned, only code 100.
                new NiisKeHoachTiemBusiness().CapNhatDanhSachVacxinTiem(vacxinTiem, ke_hoach_tiem_id, danh_sach_tre_tiem_id);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/thuc_hien_tiem")]
        [HttpGet]
        [Authorize]
        public async Task<HttpResponseMessage> LayThongTinThucHienTiem([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id)
        {
            try
            {
                // ConfigureAwait(true) resumes on the captured request context, which is the same
                // as a plain await.
                var kq = await new NiisKeHoachTiemBusiness().GetThongTinThucHienTiem(ke_hoach_tiem_id, danh_sach_tre_tiem_id).ConfigureAwait(true);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/thuc_hien_tiem")]
        [HttpPost]
        [Authorize]
        public async Task<HttpResponseMessage> ThucHienTiem([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id, [FromBody] ThucHienTiemDto thucHienTiemDto)
        {
            try
            {
                // Validation failures here are reported differently from the reception checks.
                // PARAM_INVALID is the message, and the specific reason travels as the payload.
                if (string.IsNullOrEmpty(thucHienTiemDto.ThoiGianHoanThanh))
                {
                    return InitialResponse(500, Resources.NiisResources.PARAM_INVALID, Resources.NiisResources.PLAN_COMPLETION_TIME_IS_REQUIRED, HttpStatusCode.OK);
                }
                try
                {
                    // Only the format is checked, with the same pattern and culture rule as the
                    // reception time. The parse exception is swallowed without logging.
                    DateTime.ParseExact(thucHienTiemDto.ThoiGianHoanThanh, "dd/MM/yyyy HH:mm", null);
                }
                catch (Exception)
                {
                    return InitialResponse(500, Resources.NiisResources.PARAM_INVALID, Resources.NiisResources.PLAN_INVALID_COMPLETION_TIME, HttpStatusCode.OK);
                }
                // The token values are read only after the completion time passes. So an invalid
                // time is reported before any problem with the token's user id.
                var nguoiDungId = long.Parse(GetTokenNguoiDungId());
                var coSoId = GetTokenCoSoId();
                // Success means this awaited call finished without throwing. Any exception it
                // raises, including a UserFriendlyException, becomes ERROR_SERVER.
                await new NiisKeHoachTiemBusiness().CapNhatThongThucHienTiem(ke_hoach_tiem_id, danh_sach_tre_tiem_id, thucHienTiemDto, nguoiDungId, coSoId);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/theo_doi_sau_tiem")]
        [HttpPost]
        [Authorize]
        public async Task<HttpResponseMessage> TheoDoiSauTiem([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id, [FromBody] TheoDoiSauTiemDto theoDoiSauTiemDto)
        {
            try
            {
                var nguoiDungId = long.Parse(GetTokenNguoiDungId());
                var coSoId = GetTokenCoSoId();
                // This follows the same pattern as ThucHienTiem, but this action does no
                // validation of the follow-up data before the awaited update.
                await new NiisKeHoachTiemBusiness().CapNhatTheoDoiSauTiem(ke_hoach_tiem_id, danh_sach_tre_tiem_id, theoDoiSauTiemDto, nguoiDungId, coSoId);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        [Route("ke_hoach_tiem/{ke_hoach_tiem_id}/danh_sach_hen_tiem/{danh_sach_tre_tiem_id}/theo_doi_sau_tiem")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage LayThongTinTheoDoiSauTiem([FromUri] long ke_hoach_tiem_id, [FromUri] long danh_sach_tre_tiem_id)
        {
            try
            {
                var nguoiDungId = long.Parse(GetTokenNguoiDungId());
                var coSoId = GetTokenCoSoId();
                // Only the route ids are passed to the lookup. A UserFriendlyException it raises
                // is echoed to the client with its own message.
                var kq = new NiisKeHoachTiemBusiness().LayThongTinTheoDoiSauTiem(ke_hoach_tiem_id, danh_sach_tre_tiem_id);
                return InitialResponse(100, Resources.NiisResources.SUCCESS, kq, HttpStatusCode.OK);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }
    }
}
