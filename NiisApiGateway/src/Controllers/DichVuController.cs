/*
 * Exposes the paid-service endpoints of a facility account: registering and cancelling a
 * subscriber service, changing a subscriber's phone number, sending text messages, topping up with
 * a card, reading the balance, and listing and registering software services. Every action reads
 * the facility from the token, and most also read the user. Each then creates a new
 * TcdvDichVuBusiness, delegates to one or two of its methods, and shapes the result into a small
 * anonymous object for InitialResponse. Success uses body code 100 with a fixed message and
 * failure uses code 500, both with HTTP 200. How much of an exception reaches the client differs
 * by action: some return ex.Message for every exception, while others do so only for
 * ArgumentException and hide the rest behind the generic server-error text.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using Business.Business.DichVuTCDV;
using Business.Exceptions;
using NiisApiGateway.Filters;
using NiisApiGateway.Models.DichVu;

namespace NiisApiGateway.Controllers
{
    [RoutePrefix("")]
    public class DichVuController : BaseController
    {
        #region DANG KY - HUY DANG KY DICH VU

        /// <summary>
        /// Đăng ký dịch vụ tổng đài
        /// </summary>
        /// <param name="input">MaDoiTuong; loại ví có 3 giá trị: 1 - TCDV, 2 - VP trả sau, 3 - VP trả trước</param>
        [Route("dich_vu/dang_ky")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("dich_vu/dang_ky")]
        public async Task<System.Net.Http.HttpResponseMessage> DangKyDichVu(DangKyDichVuModel input)
        {
            try
            {
                // The user id claim is parsed inside the try, so a non-numeric value lands in the
                // catch-all and its message goes back to the client.
                var userId = decimal.Parse(GetTokenNguoiDungId());
                var coSoId = GetTokenCoSoId();

                var bus = new TcdvDichVuBusiness();
                var res = await bus.DangKyDichVu(
                    coSoId, input.MaDichVu, input.MaDoiTuong, input.SoDienThoai, userId, input.LoaiVi);

                // Only the expiry date from the business result is returned, as two-digit day and
                // month and four-digit year. The '/' in the pattern is the current culture's date
                // separator, so the output text depends on the server culture.
                return InitialResponse(100, "Đăng ký dịch vụ thành công",
                    new { NgayHetHan = res.NgayHetHan.ToString("dd/MM/yyyy") }, System.Net.HttpStatusCode.OK);
            }
            catch (ArgumentException ex)
            {
                log.Error(ex);
                return InitialResponse(500, ex.Message, null, System.Net.HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // Both catches behave the same here, so any exception message, not only an
                // argument error, is sent to the client.
                return InitialResponse(500, ex.Message, null, System.Net.HttpStatusCode.OK);
            }
        }

        [Route("dich_vu/huy_dang_ky")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("dich_vu/huy_dang_ky")]
        public async Task<System.Net.Http.HttpResponseMessage> HuyDangKyDichVu(DangKyDichVuModel input)
        {
            try
            {
                var userId = decimal.Parse(GetTokenNguoiDungId());
                var coSoId = GetTokenCoSoId();

                var bus = new TcdvDichVuBusiness();
                // Cancellation goes ahead only when exactly one registration record matches the
                // facility, service, subscriber and phone. A count of 0, or of 2 or more, falls
                // through to the message below.
                if (bus.KiemTraSoBanGhiTrongTCDV_DangKy(coSoId, input.MaDichVu, input.MaDoiTuong, input.SoDienThoai) == 1)
                {
                    // The id returned by HuyDangKy is passed back to the client inside the
                    // response data.
                    var id = await bus.HuyDangKy(
                        coSoId, input.MaDichVu, input.MaDoiTuong, input.SoDienThoai, userId, input.LoaiVi);
                    return InitialResponse(100, "Hủy đăng ký dịch vụ thành công",
                        new {Id = id}, System.Net.HttpStatusCode.OK);
                }
                // The message says cancelling multiple registrations is not supported yet. The
                // zero-count case gets the same text, and Id 0 shows that no cancel call was made.
                return InitialResponse(500, "Hệ thống chưa hỗ trợ hủy dịch vụ cho thuê bao đăng ký dịch vụ nhiều lần",
                    new {Id = 0}, System.Net.HttpStatusCode.OK);
            }
            catch (ArgumentException ex)
            {
                log.Error(ex);
                return InitialResponse(500, ex.Message, null, System.Net.HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return InitialResponse(500, ex.Message, null, System.Net.HttpStatusCode.OK);
            }
        }

        #endregion

        #region DOI SO DIEN THOAI

        /// <summary>
        /// Đổi số điện thoại trên giao diện self:
        /// gọi Stored thực hiện insert vào bảng TCDV_DR_Queue
        /// </summary>
        [Route("dich_vu/doi_so_dien_thoai")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("dich_vu/doi_so_dien_thoai")]
        public async Task<System.Net.Http.HttpResponseMessage> DoiSoDienThoai(DoiSoDienThoaiModel input)
        {
            try
            {
                var userId = decimal.Parse(GetTokenNguoiDungId());
                var coSoId = GetTokenCoSoId();

                var bus = new TcdvDichVuBusiness();
                // The call yields no value, so success is reported whenever it completes without
                // throwing.
                await bus.DoiSoDienThoai(coSoId, input.MaDichVu, input.MaDoiTuong, input.SoDienThoaiCu, input.SoDienThoaiMoi, userId);

                return InitialResponse(100, "Đổi số điện thoại thành công", null, System.Net.HttpStatusCode.OK);
            }
            catch (UserFriendlyException ex)
            {
                // All three catches log the input, the exception and its inner exception, and all
                // return ex.Message. They differ only in which exception type they match.
                log.ErrorFormat("Input: {0}. Exception: {1}. Inner Exception: {2}", input, ex, ex.InnerException);
                return InitialResponse(500, ex.Message, null, System.Net.HttpStatusCode.OK);
            }
            catch (ArgumentException ex)
            {
                log.ErrorFormat("Input: {0}. Exception: {1}. Inner Exception: {2}", input, ex, ex.InnerException);
                return InitialResponse(500, ex.Message, null, System.Net.HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Input: {0}. Exception: {1}. Inner Exception: {2}", input, ex, ex.InnerException);
                return InitialResponse(500, ex.Message, null, System.Net.HttpStatusCode.OK);
            }
        }

        #endregion

        #region GUI TIN NHAN

        /// <summary>
        /// Gửi tin nhắn theo gói
        /// </summary>
        [Route("dich_vu/gui_tin_nhan_theo_goi")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("dich_vu/gui_tin_nhan_theo_goi")]
        public System.Net.Http.HttpResponseMessage GuiTinNhanTheoGoi(GuiTinNhanModel input)
        {
            try
            {
                var userId = decimal.Parse(GetTokenNguoiDungId());
                var coSoId = GetTokenCoSoId();

                var bus = new TcdvDichVuBusiness();
                // Unlike GuiTinNhanChuDong, this call passes the subscriber code and no wallet
                // type.
                bus.GuiTinNhanTheoGoi(
                    input.MaDoiTuong, input.SoDienThoai, input.NoiDung, coSoId, userId);
                return InitialResponse(100, "Gửi tin nhắn thành công", null, System.Net.HttpStatusCode.OK);
            }
            catch (ArgumentException ex)
            {
                log.Error(ex);
                return InitialResponse(500, ex.Message, null, System.Net.HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // Argument errors show their message to the client, while any other exception is
                // logged and replaced by the generic server-error text.
                return InitialResponse(500, NiisApiGateway.Resources.NiisResources.ERROR_SERVER, null, System.Net.HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Gửi tin nhắn chủ động:
        /// gửi tin nhắn bình thường rồi CALL PROC insert table CDR_LOG (vào hệ thống tổng đài, lưu cước)
        /// </summary>
        /// <param name="input">LoaiVi: 1 - Tiền chiến dịch; 2 - Trả sau; 3 - Trả trước</param>
        [Route("dich_vu/gui_tin_nhan_chu_dong")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("dich_vu/gui_tin_nhan_chu_dong")]
        public System.Net.Http.HttpResponseMessage GuiTinNhanChuDong(GuiTinNhanModel input)
        {
            try
            {
                var userId = decimal.Parse(GetTokenNguoiDungId());
                var coSoId = GetTokenCoSoId();

                var bus = new TcdvDichVuBusiness();
                // This call takes no subscriber code but forwards the wallet type from the
                // request.
                bus.GuiTinNhanChuDong(input.SoDienThoai, input.NoiDung, coSoId, userId, input.LoaiVi);
                return InitialResponse(100, "Gửi tin nhắn thành công", null, System.Net.HttpStatusCode.OK);
            }
            catch (ArgumentException ex)
            {
                log.Error(ex);
                return InitialResponse(500, ex.Message, null, System.Net.HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return InitialResponse(500, NiisApiGateway.Resources.NiisResources.ERROR_SERVER, null, System.Net.HttpStatusCode.OK);
            }
        }

        #endregion

        #region NAP TIEN

        [Route("dich_vu/nap_tien")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("dich_vu/nap_tien")]
        public System.Net.Http.HttpResponseMessage NapTien(NapTienModel input)
        {
            try
            {
                var userName = GetTokenTenDangNhap();
                // As in DangKy_PhanMem, the user id claim is passed on as the raw string rather
                // than parsed, together with the login name.
                var userId = GetTokenNguoiDungId();
                var coSoId = GetTokenCoSoId();

                var bus = new TcdvDichVuBusiness();
                var result = bus.NapTien(
                    userName, userId, coSoId, input.MaTheCao, input.SoSeri);

                // The business result is a pair: the first item is sent as MenhGia and the second
                // as SoDu.
                return InitialResponse(100, "Nạp tiền thành công",
                    new { MenhGia = result.Item1, SoDu = result.Item2 }, System.Net.HttpStatusCode.OK);
            }
            catch (ArgumentException ex)
            {
                log.Error(ex);
                return InitialResponse(500, ex.Message, null, System.Net.HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return InitialResponse(500, NiisApiGateway.Resources.NiisResources.ERROR_SERVER, null, System.Net.HttpStatusCode.OK);
            }
        }

        #endregion

        #region SO DU

        [Route("dich_vu/so_du")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("dich_vu/so_du")]
        public System.Net.Http.HttpResponseMessage SoDuTaiKhoan()
        {
            // The facility id is read before the try so it can go into the log message in the
            // catch. If the read itself throws, that catch does not apply.
            var coSoId = GetTokenCoSoId();
            try
            {
                var bus = new TcdvDichVuBusiness();
                var soDu = bus.SoDuTaiKhoan(coSoId);
                return InitialResponse(100, NiisApiGateway.Resources.NiisResources.SUCCESS, new { SoDu = soDu }, System.Net.HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("CO_SO_ID: {0}", coSoId), ex);
                return InitialResponse(500, NiisApiGateway.Resources.NiisResources.ERROR_SERVER, null,
                    System.Net.HttpStatusCode.OK);
            }
        }

        #endregion

        #region DICH VU PHAN MEM

        [Route("phan_mem/dich_vu")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("phan_mem/dich_vu")]
        public System.Net.Http.HttpResponseMessage PhanMemDichVu()
        {
            var coSoId = GetTokenCoSoId();
            try
            {
                var bus = new TcdvDichVuBusiness();
                var cauHinh = bus.GetDichVu_CauHinh_PM(coSoId);
                var dsDichVu = new System.Collections.Generic.List<Business.CommonBusiness.DichVuTCDV.TcdvDichVu_PM_BO>();
                // With no configuration rows, whether the result is null or empty, the list comes
                // from the services outside the configuration, with both filters left null.
                if (cauHinh == null || Enumerable.Count(cauHinh) == 0)
                {
                    dsDichVu = bus.GetDichVuPMNotInCauHinh(coSoId, null, null);
                }
                else
                {
                    // Otherwise only services whose ids appear in the configuration are fetched.
                    var ds = bus.GetDichVuPM(coSoId, null, Enumerable.ToArray(Enumerable.Select(cauHinh, x => x.DICH_VU_ID)));
                    // This is an inner join on DICH_VU_ID, and every field is copied from the
                    // service row, so the configuration only decides which services appear and in
                    // what order. Join keeps the configuration's order: config ids 5 then 3 give
                    // service 5 then service 3. A config id with no service row is dropped, and an
                    // id listed twice yields the service twice.
                    dsDichVu = Enumerable.ToList(Enumerable.Join(cauHinh, ds, Item1 => Item1.DICH_VU_ID, Item2 => Item2.DICH_VU_ID, (Item1, Item2) => new Business.CommonBusiness.DichVuTCDV.TcdvDichVu_PM_BO()
                    {
                        DICH_VU_ID = Item2.DICH_VU_ID,
                        MA_DICH_VU = Item2.MA_DICH_VU,
                        TEN_DICH_VU = Item2.TEN_DICH_VU,
                        THOI_GIAN_SU_DUNG = Item2.THOI_GIAN_SU_DUNG,
                        DON_VI_THOI_GIAN_SU_DUNG = Item2.DON_VI_THOI_GIAN_SU_DUNG,
                        PHI_DICH_VU = Item2.PHI_DICH_VU,
                        LOAI_DICH_VU = Item2.LOAI_DICH_VU,
                        SO_MUI_TIEM_TOI_DA = Item2.SO_MUI_TIEM_TOI_DA
                    }));
                }
                // The projection renames fields for the client and leaves DICH_VU_ID out of the
                // output.
                return InitialResponse(100, NiisApiGateway.Resources.NiisResources.SUCCESS, Enumerable.ToList(Enumerable.Select(dsDichVu, x => new
                {
                    MaDichVu = x.MA_DICH_VU,
                    TenDichVu = x.TEN_DICH_VU,
                    ThoiGianSuDung = x.THOI_GIAN_SU_DUNG,
                    DonViThoiGianSuDung = x.DON_VI_THOI_GIAN_SU_DUNG,
                    PhiDichVu = x.PHI_DICH_VU,
                    LoaiDichVu = x.LOAI_DICH_VU,
                    SoMuiTiemToiDa = x.SO_MUI_TIEM_TOI_DA
                })), System.Net.HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("CO_SO_ID: {0}", coSoId), ex);
                return InitialResponse(500, NiisApiGateway.Resources.NiisResources.ERROR_SERVER, null,
                    System.Net.HttpStatusCode.OK);
            }
        }

        [Route("phan_mem/dang_ky")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("phan_mem/dang_ky")]
        public System.Net.Http.HttpResponseMessage DangKy_PhanMem(DangKyPhanMemModel input)
        {
            try
            {
                var tenDangNhap = this.GetTokenTenDangNhap();
                var userId = GetTokenNguoiDungId();
                var coSoId = GetTokenCoSoId();

                // A missing wallet type defaults to 2, which the notes in this class list as the
                // postpaid wallet.
                if (!input.LOAI_VI.HasValue)
                {
                    input.LOAI_VI = 2;
                }

                var bus = new TcdvDichVuBusiness();
                // The id starts at 0 and DangKyPhanMem sets it through the ref parameter. It is
                // sent back together with the expiry that the call returns.
                decimal id = 0;
                var hanSuDung = bus.DangKyPhanMem(tenDangNhap, userId, coSoId, input.MA_DICH_VU, input.SO_LUONG, input.LOAI_VI, ref id);

                return InitialResponse(100, "Đăng ký dịch vụ phần mềm thành công.", new { Id = id, HSD = hanSuDung },
                    System.Net.HttpStatusCode.OK);
            }
            catch (ArgumentException ex)
            {
                log.Error(ex);
                return InitialResponse(500, ex.Message, null, System.Net.HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return InitialResponse(500, NiisApiGateway.Resources.NiisResources.ERROR_SERVER, null,
                    System.Net.HttpStatusCode.OK);
            }
        }

        #endregion
    }
}
