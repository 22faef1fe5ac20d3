/*
 * Serves authorized reads of the COVID vaccination target list (all entries, or one by code) and
 * an anonymous token endpoint. Login runs in order: CheckLoginFlow validates input, looks up the
 * user, and checks status with CheckTrangThaiDangNhapCuaTaiKhoan. It then calls LoginSuccess or
 * LoginFailed, which produce the JsonResultObject returned as the body. A successful login builds
 * a user profile with the facility and its geo code, issues a token, and records a login history
 * entry. An invalid model state answers HTTP 400 carrying the ModelState errors.
 */
using Business.Business;
using Business.Business.Bccs;
using Business.CommonBusiness.Bccs;
using Model.TCMR;
using NiisApiGateway.Common;
using NiisApiGateway.Models;
using NiisApiGateway.Resources;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Business.CommonHelper;
using NiisApiGateway.FwCore;

namespace NiisApiGateway.Controllers
{
    [RoutePrefix("")]
    public class DanhSachDoiTuongTiemCovidController : BaseController
    {
        [Route("ds_doi_tuong_tiem_covid")]
        [HttpGet]
        [Authorize]
        public async Task<HttpResponseMessage> getDSDTTiemCovid()
        {
            // This is read outside the try so the catch can log the caller.
            string userName = GetTokenTenDangNhap();
            try
            {
                var dsDTTC = await new DSDoiTuongTiemCovidBusiness().GetDSDoiTuongTiemCovid();
                return InitialResponse(100, NiisResources.SUCCESS, dsDTTC);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Lỗi xem thông tin chi tiết cơ sở. Tác nhân: {0}, Chi tiết: {1}", userName, ex.Message));
                return InitialResponse(500, NiisResources.ERROR_SERVER, null);
            }
        }



        [HttpPost]
        [AllowAnonymous]
        [Route("getToken")]
        public HttpResponseMessage Login([FromBody] UserLoginModel userLogin)
        {
            HttpResponseMessage response = null;

            if (ModelState.IsValid)
            {
                // CheckLoginFlow receives this as an out argument, so this initial object is
                // always replaced before it is used.
                JsonResultObject jsonResult = new JsonResultObject
                {
                    Code = 100,
                    Message = NiisResources.SUCCESS,
                    Data = null
                };
                CheckLoginFlow(userLogin, out jsonResult);
                // CreateResponse without a status gives HTTP 200. A login failure therefore shows
                // only in the body Code, which is 201 or 401.
                response = Request.CreateResponse(jsonResult);
            }
            else
            {
                response = Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }


            return response;
        }

        #region [Function Private]
        private void CheckLoginFlow(UserLoginModel userLogin, out JsonResultObject result)
        {
            // When validation fails, result already holds the Code 201 missing-information reply
            // set by ValidateUserLogin.
            if (!ValidateUserLogin(userLogin, out result))
            {
                return;
            }

            ApiNguoiDungBusiness apiNguoiDungBusiness = Get<ApiNguoiDungBusiness>();
            LichSuDangNhapBusiness lichSuDangNhapBusiness = Get<LichSuDangNhapBusiness>();
            // A null user is not rejected here; the status check below maps it to ErroNotAccount.
            var user = apiNguoiDungBusiness.GetNguoiDungByTenDangNhapNew(userLogin.usr);

            int checkLogin = CheckTrangThaiDangNhapCuaTaiKhoan(user, userLogin);
            if (checkLogin == (int)CheckUser.Ok)
            {
                result = LoginSuccess(userLogin, user);
            }
            else
            {
                result = LoginFailed(checkLogin);
            }
        }
        private bool ValidateUserLogin(UserLoginModel userLogin, out JsonResultObject result)
        {
            // A success default is set first so the out parameter is assigned on every path.
            result = new JsonResultObject
            {
                Code = 100,
                Message = NiisResources.SUCCESS,
                Data = null
            };

            // Null or empty counts as missing, while whitespace-only values pass through to the
            // lookup.
            if (string.IsNullOrEmpty(userLogin.usr) || string.IsNullOrEmpty(userLogin.pwd))
            {
                result = new JsonResultObject
                {
                    Code = 201,
                    Message = NiisResources.ERROR_LACK_OF_INFO
                };
                return false;
            }

            return true;
        }

        /// <summary>
        /// Kiểm tra trạng thái đăng nhập của user
        /// </summary>
        private int CheckTrangThaiDangNhapCuaTaiKhoan(DM_NGUOIDUNG dmNguoiDung, UserLoginModel userLogin)
        {
            // The checks run in a fixed order: existence, then password, then status. A locked
            // account given a wrong password is therefore reported as a wrong password.
            if (dmNguoiDung == null)
            {
                return (int)CheckUser.ErroNotAccount;
            }

            // Kiểm tra mật khẩu có đúng hay không
            if (!MaHoaMatKhau.Encode_Data(userLogin.pwd + dmNguoiDung.MAHOA_MK, dmNguoiDung.THUAT_TOAN).Equals(dmNguoiDung.MATKHAU))
            {
                return (int)CheckUser.ErroPassWordFalse;
            }

            // Only TRANGTHAI 1 may log in; any other value is treated as locked or inactive.
            if (dmNguoiDung.TRANGTHAI != 1)
            {
                return (int)CheckUser.ErroLockOrActive;
            }

            return (int)CheckUser.Ok;
        }

        private JsonResultObject LoginSuccess(UserLoginModel userLogin, DM_NGUOIDUNG dmNguoiDung)
        {
            var jsonResult = new JsonResultObject
            {
                Code = 100,
                Message = NiisResources.SUCCESS
            };

            var coSoTiemChungBusiness = Get<CosotiemchungBusiness>();
            // co_so starts as an empty object, so its fields stay at their defaults when no
            // facility is found.
            NguoiDung nguoiDung = new NguoiDung
            {
                nguoi_dung_id = dmNguoiDung.DM_NGUOIDUNG_ID,
                ten_dang_nhap = dmNguoiDung.TENDANGNHAP,
                co_so = new CoSoTiemChung(),
                ma_vai_tro = dmNguoiDung.DM_VAITRO_ID
            };

            var coSo = coSoTiemChungBusiness.GetCoSoByCoSoID(dmNguoiDung.COSO_ID);
            if (coSo != null)
            {
                nguoiDung.co_so.co_so_id = coSo.COSO_ID;
                nguoiDung.co_so.ten_co_so = coSo.TENCOSO;
                nguoiDung.co_so.tinh_id = coSo.TINH_ID == null ? null : (int?)coSo.TINH_ID;
                nguoiDung.co_so.huyen_id = coSo.HUYEN_ID;
                nguoiDung.co_so.xa_id = coSo.XA_ID;
                nguoiDung.co_so.loai_co_so = coSo.PHANLOAI;
                nguoiDung.co_so.cap_co_so = coSo.HINHTHUC;
            }
            //Set geo_code
            if (coSo != null && coSo.PHANLOAI == 0)
            { 
                if (coSo.HINHTHUC == 2 )
                {
                    var tinhBusiness = Get<TinhBusiness>();
                    // The cast requires TINH_ID to be set, and likewise HUYEN_ID and XA_ID need
                    // values for .Value below; a null throws.
                    nguoiDung.co_so.geo_code = tinhBusiness.GetTinhById((int)coSo.TINH_ID).GEO_CODE;

                }
                else if (coSo.HINHTHUC == 3)
                {
                    var huyenBusiness = Get<HuyenBusiness>();
                    nguoiDung.co_so.geo_code = huyenBusiness.GetHuyenById(coSo.HUYEN_ID.Value).GEO_CODE;

                }
                else if (coSo.HINHTHUC == 4)
                {
                    var xaBusiness = Get<XaBusiness>();
                    nguoiDung.co_so.geo_code = xaBusiness.GetXaById(coSo.XA_ID.Value).GEO_CODE;
                }
            }
            // The token receives the password plus MAHOA_MK encoded by VtEncodeData, which is a
            // different call from the MaHoaMatKhau check. .Result waits on the token
            // synchronously.
            var loginResult = Authenticate.CreateToken(nguoiDung, VtEncodeData.Encode_Data(userLogin.pwd + dmNguoiDung.MAHOA_MK)).Result;
            var loginResultModel = new LoginResultModel
            {
                user_info = nguoiDung,
                Token = loginResult.Token,
                TokenType = loginResult.TokenType
            };
            jsonResult.Data = loginResultModel;
            LichSuDangNhapBusiness lichSuDangNhapBusiness = Get<LichSuDangNhapBusiness>();
            // History is written after the token is built, so only successful logins are recorded,
            // with the username and facility id.
            lichSuDangNhapBusiness.ThemMoiLichSuDangNhapNew(userLogin.usr, (int)nguoiDung.co_so.co_so_id);

            return jsonResult;
        }
        /// <summary>
        /// Code defaults to 201, and only a locked or inactive account becomes 401. An unknown user
        /// and a wrong password share one message, so the reply does not reveal which one occurred.
        /// </summary>
        private JsonResultObject LoginFailed(int checkLogin)
        {
            JsonResultObject jsonResult = new JsonResultObject
            {
                Code = 201
            };
            switch (checkLogin)
            {
                case (int)CheckUser.ErroNotAccount:
                    {
                        jsonResult.Message = NiisResources.ERROR_WRONG_USERNAME_OR_PASS;
                        break;
                    }
                case (int)CheckUser.ErroLockOrActive:
                    {
                        jsonResult.Code = 401;
                        jsonResult.Message = NiisResources.ERROR_USER_IS_LOCK_OR_INACTIVE;
                        break;
                    }
                default:
                    {
                        jsonResult.Message = NiisResources.ERROR_WRONG_USERNAME_OR_PASS;
                        break;
                    }
            }
            return jsonResult;
        }

        [Route("ds_doi_tuong_tiem_covid/{ma_doi_tuong}")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage GetDoiTuongTiemCovid([FromUri(Name = "ma_doi_tuong")] string maDoiTuong)
        {
            try
            {
                // This lookup is synchronous, unlike the list endpoint. Failures return Code 500
                // without being logged.
                DSDoiTuongTiemCovidBO objCovid = new DSDoiTuongTiemCovidBusiness().GetDoiTuongTiemCovid(maDoiTuong);
                return InitialResponse(100, NiisResources.SUCCESS, objCovid);
            }
            catch (Exception)
            {
                return InitialResponse(500, NiisResources.ERROR_SERVER, null);
            }
        }

        #endregion [Function Private]
    }
}
