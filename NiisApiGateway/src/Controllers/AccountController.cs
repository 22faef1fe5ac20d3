/*
 * Serves the account endpoints: password login, re-login from a bearer token, password change and
 * setup, profile view and update, and a two-step forgotten-password flow. Login runs
 * ValidateUserLogin first. It then looks up the account, and CheckTrangThaiDangNhapCuaTaiKhoan
 * maps it to a status number that LoginSuccess or LoginFailed turns into the JSON body. The
 * endpoints that need a logged-in caller read the user id from the caller's claims through
 * BaseController helpers. Business objects come from Get, which caches one instance per type on
 * the controller. Apart from the 400 for an invalid model, failures still travel in an HTTP 200
 * response, with the application code (100, 201, 401 or 500) inside JsonResultObject.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;
using Business.Business;
using Business.CommonHelper;
using Business.CommonBusiness.TaiKhoan;
using Model.TCMR;
using NiisApiGateway.Common;
using NiisApiGateway.FwCore;
using NiisApiGateway.Models;
using NiisCore.Validation;
using Business.Exceptions;
using NiisApiGateway.Resources;
namespace NiisApiGateway.Controllers
{
    [RoutePrefix("")]
    public class AccountController : BaseController
    {
        /// <summary>
        /// Open to anonymous callers. An invalid model returns HTTP 400 with the ModelState errors.
        /// Otherwise CheckLoginFlow fills the body, and its Code and Message alone tell success
        /// from rejected credentials.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("auth")]
        public HttpResponseMessage Login([FromBody]UserLoginModel userLogin)
        {
            HttpResponseMessage response = null;
            if (ModelState.IsValid)
            {
                var result = new JsonResultObject { Code = 100, Message = NiisResources.SUCCESS, Data = null };
                CheckLoginFlow(userLogin, out result);
                // CreateResponse without a status gives HTTP 200, so a client has to read Code in
                // the body to tell a rejected login from a successful one.
                response = Request.CreateResponse(result);
            }
            else
            {
                response = Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
            return response;
        }

        private void CheckLoginFlow(UserLoginModel userLogin, out JsonResultObject result)
        {
            // On a missing user name or password, ValidateUserLogin has already set a 201 result.
            // Returning here keeps that result and skips the database lookup.
            if (!ValidateUserLogin(userLogin, out result)) return;            

            ApiNguoiDungBusiness apiNguoiDungBusiness = Get<ApiNguoiDungBusiness>();
            LichSuDangNhapBusiness lichSuDangNhapBusiness = Get<LichSuDangNhapBusiness>();

            // Kiểm tra tồn tại của tên đăng nhập trong bảng NGUOIDUNG
            DM_NGUOIDUNG dmNguoiDung = apiNguoiDungBusiness.GetNguoiDungByTenDangNhapNew(userLogin.usr);
            // Status numbers: 1 no such user, 2 wrong password, 3 account not active, 4 success.
            // Only 4 leads to LoginSuccess.
            int checkLogin = CheckTrangThaiDangNhapCuaTaiKhoan(dmNguoiDung, userLogin);
            
            if (checkLogin == 4)
            {
                result = LoginSuccess(userLogin, dmNguoiDung);
            }
            else
            {
                result = LoginFailed(checkLogin);
            }
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure wins. For example, an inactive
        /// account given a wrong password gets 2, not 3, and the state check runs only after the
        /// password matches.
        /// </summary>
        private int CheckTrangThaiDangNhapCuaTaiKhoan(DM_NGUOIDUNG dmNguoiDung, UserLoginModel userLogin )
        {
            if ( dmNguoiDung == null  )
            {
                return 1;
            }

            // Nếu tồn tại tên đăng nhập, kiểm tra thì kiểm tra đúng mật khẩu => đăng nhập
            string encodedPassword = MaHoaMatKhau.Encode_Data(userLogin.pwd + dmNguoiDung.MAHOA_MK, dmNguoiDung.THUAT_TOAN);
            // The typed password is concatenated with the account's MAHOA_MK value and encoded
            // with the algorithm named in THUAT_TOAN. The result is then compared with the stored
            // MATKHAU by exact, case-sensitive string equality.
            if ( !encodedPassword.Equals(dmNguoiDung.MATKHAU) )
            {
                return 2;
            }

            // Nếu tồn tại tên đăng nhập, kiểm tra thì kiểm tra đúng mật khẩu, sau cùng check trạng thái của tài khoản  phải là 1
            if ( dmNguoiDung.TRANGTHAI != 1 )
            {
                return 3;
            }

            return 4;
        }

        /// <summary>
        /// Builds the success body from the account details that ThongTinTaiKhoan returns, not from
        /// the row used for the password check. It copies them into a NguoiDung, issues a token and
        /// records login history.
        /// </summary>
        private JsonResultObject LoginSuccess(UserLoginModel userLogin, DM_NGUOIDUNG dmNguoiDung)
        {
            var resultData = new JsonResultObject
            {
                Code = 100,
                Message = NiisResources.SUCCESS
            };

            var nguoiDungDtoDb = Get<DmNguoidungBusiness>().ThongTinTaiKhoan(dmNguoiDung.DM_NGUOIDUNG_ID);
            NguoiDung user = new NguoiDung();
            user.nguoi_dung_id = nguoiDungDtoDb.nguoi_dung_id;
            user.ma_vai_tro = nguoiDungDtoDb.ma_vai_tro;
            user.ten_dang_nhap = nguoiDungDtoDb.ten_dang_nhap;
            // Accounts without a facility keep co_so null, which also skips the login-history
            // write below.
            if (nguoiDungDtoDb.co_so != null)
            {
                user.co_so = new CoSoTiemChung()
                {
                    cap_co_so = nguoiDungDtoDb.co_so.cap_co_so,
                    co_so_id = nguoiDungDtoDb.co_so.co_so_id,
                    dia_chi = nguoiDungDtoDb.co_so.dia_chi,
                    geo_code = nguoiDungDtoDb.co_so.geo_code,
                    huyen_id = nguoiDungDtoDb.co_so.huyen_id,
                    ten_huyen = nguoiDungDtoDb.co_so.ten_huyen,
                    tinh_id = nguoiDungDtoDb.co_so.tinh_id,
                    ten_tinh = nguoiDungDtoDb.co_so.ten_tinh,
                    xa_id = nguoiDungDtoDb.co_so.xa_id,
                    ten_xa = nguoiDungDtoDb.co_so.ten_xa,
                    loai_co_so = nguoiDungDtoDb.co_so.loai_co_so,
                    ten_co_so = nguoiDungDtoDb.co_so.ten_co_so,
                    so_dien_thoai = nguoiDungDtoDb.co_so.so_dien_thoai,
                    email = nguoiDungDtoDb.co_so.email,
                };
            }

            // The value handed to the token is a second encoding of password plus MAHOA_MK through
            // VtEncodeData, which takes no algorithm argument, unlike the THUAT_TOAN-based check
            // above.
            string encryptPass = NiisApiGateway.FwCore.VtEncodeData.Encode_Data(userLogin.pwd + dmNguoiDung.MAHOA_MK);
            // .Result blocks the request thread until CreateToken completes; a failure in the task
            // surfaces as an AggregateException.
            var result = NiisApiGateway.FwCore.Authenticate.CreateToken(user, encryptPass).Result;

            LoginResultModel data = new LoginResultModel
            {
                user_info = user,
                Token = result.Token,
                TokenType = result.TokenType,
            };
            resultData.Data = data;
            // The login history needs a facility id, so it is written only for accounts with a
            // facility; it is written only after the token is built.
            if (user.co_so != null)
            {
                Get<LichSuDangNhapBusiness>().ThemMoiLichSuDangNhapNew(userLogin.usr, (int)user.co_so.co_so_id);
            }

            return resultData;
        }

        /// <summary>
        /// Codes 1 and 2, and any other value except 3, give 201 with the same
        /// wrong-username-or-password message, so the response does not reveal whether the user
        /// name exists. Code 3 gives 401 with the locked-or-inactive message.
        /// </summary>
        private JsonResultObject LoginFailed(int checkLogin)
        {
            var resultData = new JsonResultObject();
            resultData.Code = 201;

            switch (checkLogin)
            {
                case 1:
                    resultData.Message = NiisResources.ERROR_WRONG_USERNAME_OR_PASS;
                    break;
                case 3:
                    resultData.Code = 401;
                    resultData.Message = NiisResources.ERROR_USER_IS_LOCK_OR_INACTIVE;
                    break;
                default:
                    resultData.Message = NiisResources.ERROR_WRONG_USERNAME_OR_PASS;
                    break;
            }

            return resultData;
        }

        /// <summary>
        /// Returns false with a 201 lack-of-info result when either field is null or empty;
        /// whitespace-only values pass. On success the 100 placeholder is left for the caller to
        /// overwrite.
        /// </summary>
        private bool ValidateUserLogin(UserLoginModel userLogin, out JsonResultObject result)
        {
            result = new JsonResultObject { Code = 100, Message = NiisResources.SUCCESS, Data = null };
            if (string.IsNullOrEmpty(userLogin.usr) || string.IsNullOrEmpty(userLogin.pwd))
            {
                result = new JsonResultObject
                {
                    Code = 201,
                    Message = NiisResources.ERROR_LACK_OF_INFO,
                };
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the login payload again for a caller who already holds a token. It reloads the
        /// account by the userId claim and echoes the presented Authorization header instead of
        /// minting a new token. An unknown user gives 500 user-not-exist, and any exception gives
        /// 500 server error without logging.
        /// </summary>
        [HttpGet]
        [Route("auth_by_token")]
        [Authorize]
        public HttpResponseMessage DangNhapBangToken()
        {
            var apiNguoiDungBusiness = Get<ApiNguoiDungBusiness>();
            var apiCoSoTiemChungBusiness = Get<CosotiemchungBusiness>();
            var dmNguoidungBusiness = Get<DmNguoidungBusiness>();
            try
            {
                // decimal.Parse throws on a non-numeric claim, and the catch below turns that into
                // the 500 server-error body.
                decimal nguoiDungId = decimal.Parse(GetTokenNguoiDungId());
                var nguoiDungDtoDb = dmNguoidungBusiness.ThongTinTaiKhoan(nguoiDungId);

                if (nguoiDungDtoDb != null)
                {
                    // The account state is checked after the lookup, so a token issued before an
                    // account was locked gets 401 here.
                    if (nguoiDungDtoDb.trang_thai != 1)
                    {
                        return InitialResponse(401, NiisResources.ERROR_USER_IS_LOCK_OR_INACTIVE, null);
                    }

                    NguoiDung user = new NguoiDung();
                    user.nguoi_dung_id = nguoiDungDtoDb.nguoi_dung_id;
                    user.ma_vai_tro = nguoiDungDtoDb.ma_vai_tro;
                    user.ten_dang_nhap = nguoiDungDtoDb.ten_dang_nhap;
                    if (nguoiDungDtoDb.co_so != null)
                    {
                        user.co_so = new CoSoTiemChung()
                        {
                            cap_co_so = nguoiDungDtoDb.co_so.cap_co_so,
                            co_so_id = nguoiDungDtoDb.co_so.co_so_id,
                            dia_chi = nguoiDungDtoDb.co_so.dia_chi,
                            geo_code = nguoiDungDtoDb.co_so.geo_code,
                            huyen_id = nguoiDungDtoDb.co_so.huyen_id,
                            ten_huyen = nguoiDungDtoDb.co_so.ten_huyen,
                            tinh_id = nguoiDungDtoDb.co_so.tinh_id,
                            ten_tinh = nguoiDungDtoDb.co_so.ten_tinh,
                            xa_id = nguoiDungDtoDb.co_so.xa_id,
                            ten_xa = nguoiDungDtoDb.co_so.ten_xa,
                            loai_co_so = nguoiDungDtoDb.co_so.loai_co_so,
                            ten_co_so = nguoiDungDtoDb.co_so.ten_co_so,
                            so_dien_thoai = nguoiDungDtoDb.co_so.so_dien_thoai,
                            email = nguoiDungDtoDb.co_so.email,
                        };
                    }

                    var token = string.Empty;
                    var tokenType = string.Empty;
                    // If no Authorization header is present, Token and TokenType go back as empty
                    // strings.
                    if (Request.Headers.Authorization != null)
                    {
                        token = Request.Headers.Authorization.Parameter;
                        tokenType = Request.Headers.Authorization.Scheme;
                    }

                    LoginResultModel loginResult = new LoginResultModel
                    {
                        user_info = user,
                        Token = token,
                        TokenType = tokenType,
                    };
                    return InitialResponse(100, NiisResources.SUCCESS, loginResult);
                }
                else
                {
                    return InitialResponse(500, NiisResources.ERROR_USER_NOT_EXIST, null);
                }
            }
            catch (Exception)
            {
                return InitialResponse(500, NiisResources.ERROR_SERVER, null);
            }
        }

        /// <summary>
        /// The strength check runs before the user id is read, so a weak new password is rejected
        /// with code 500 without touching the database.
        /// </summary>
        [HttpPost]
        [Route("thay_doi_mat_khau")]
        public HttpResponseMessage ThayDoiMatKhau(ThayDoiMatKhauInputDto input)
        {
            if (!ValidationUtil.KiemTraMatKhauManh(input.MatKhauMoi))
            {
                return InitialResponse(500, NiisResources.ACCOUNT_INVALID_NEW_PASSWORD, null);
            }
            var dmNguoidungBusiness = Get<DmNguoidungBusiness>();
            try
            {
                decimal userId = decimal.Parse(GetTokenNguoiDungId());
                dmNguoidungBusiness.ThayDoiMatKhau(userId, input);
                return InitialResponse(100, NiisResources.SUCCESS, null);
            }
            catch (UserFriendlyException ex)
            {
                // UserFriendlyException messages go to the client unchanged; any other exception
                // is logged and replaced by the generic server-error text. The other handlers in
                // this controller follow the same pattern.
                log.Error(ex.Message, ex);
                return InitialResponse(500, ex.Message, null);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null);
            }            
        }
        
        [HttpPost]
        [Route("tai_khoan/cap_nhat")]
        public HttpResponseMessage CapNhatTaiKhoan(CapNhatTaiKhoanInputDto input)
        {
            var dmNguoidungBusiness = Get<DmNguoidungBusiness>();
            try
            {
                decimal userId = decimal.Parse(GetTokenNguoiDungId());
                // The id from the token claim overwrites whatever UserId the request body carried,
                // so the update targets the caller's own id.
                input.UserId = userId;
                dmNguoidungBusiness.CapNhatTaiKhoan(input);
                return InitialResponse(100, NiisResources.SUCCESS, null);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, ex.Message, null);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null);
            }
        }

        /// <summary>
        /// Returns the ThongTinTaiKhoan result as it is, not the reshaped NguoiDung built at login.
        /// </summary>
        [HttpGet]
        [Route("tai_khoan")]
        public HttpResponseMessage XemChiTiet()
        {
            var dmNguoidungBusiness = Get<DmNguoidungBusiness>();
            try
            {
                decimal userId = decimal.Parse(GetTokenNguoiDungId());
                var data = dmNguoidungBusiness.ThongTinTaiKhoan(userId);
                return InitialResponse(100, NiisResources.SUCCESS, data);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, ex.Message, null);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null);
            }
        }

        /// <summary>
        /// First step of the reset: the business layer produces a reset code for the email given in
        /// the query string. Success carries no data.
        /// </summary>
        [HttpGet]
        [Route("quen_mat_khau")]
        public async Task<HttpResponseMessage> QuenMatKhau(string email)
        {
            var dmNguoidungBusiness = Get<DmNguoidungBusiness>();
            try
            {
                await dmNguoidungBusiness.GetPasswordResetCode(email);
                return InitialResponse(100, NiisResources.SUCCESS, null);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, ex.Message, null);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null);
            }
        }

        /// <summary>
        /// Second step: exchanges email plus reset code for a fresh token. A null result still
        /// returns code 100 with null Data, so a client must check Data to know whether a token was
        /// issued.
        /// </summary>
        [HttpPost]
        [Route("quen_mat_khau")]
        public async Task<HttpResponseMessage> XacNhanQuenMatKhau(QuenMatKhauInputDto input)
        {
            var dmNguoidungBusiness = Get<DmNguoidungBusiness>();
            try
            {
                var nguoiDungDto = await dmNguoidungBusiness.XacNhanQuenMatKhau(input.Email, input.ResetPasswordCode);
                if (nguoiDungDto != null)
                {
                    var user = new NguoiDung();
                    user.nguoi_dung_id = nguoiDungDto.nguoi_dung_id;
                    // Only co_so_id is copied here, unlike the full facility copy made at login.
                    user.co_so = new CoSoTiemChung()
                    {
                        co_so_id = nguoiDungDto.co_so.co_so_id,
                    };

                    user.ten_dang_nhap = nguoiDungDto.ten_dang_nhap;
                    user.ma_vai_tro = nguoiDungDto.ma_vai_tro;

                    // null is passed where login passes the encoded password value.
                    var result = NiisApiGateway.FwCore.Authenticate.CreateToken(user, null).Result;
                    var ret = new
                    {
                        Token = result.Token,
                        TokenType = result.TokenType
                    };
                    return InitialResponse(100, NiisResources.SUCCESS, ret);
                }
                else
                {
                    return InitialResponse(100, NiisResources.SUCCESS, null);
                }
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, ex.Message, null);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null);
            }
        }

        /// <summary>
        /// Same flow as ThayDoiMatKhau, with the strength check first, but it calls ThietLapMatKhau
        /// in the business layer.
        /// </summary>
        [HttpPost]
        [Route("thiet_lap_mat_khau")]
        public HttpResponseMessage ThietLapMatKhau(ThayDoiMatKhauInputDto input)
        {
            if (!ValidationUtil.KiemTraMatKhauManh(input.MatKhauMoi))
            {
                return InitialResponse(500, NiisResources.ACCOUNT_INVALID_NEW_PASSWORD, null);
            }
            var dmNguoidungBusiness = Get<DmNguoidungBusiness>();
            try
            {
                decimal userId = decimal.Parse(GetTokenNguoiDungId());
                dmNguoidungBusiness.ThietLapMatKhau(userId, input);
                return InitialResponse(100, NiisResources.SUCCESS, null);
            }
            catch (UserFriendlyException ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, ex.Message, null);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null);
            }
        }
    }
}
