/*
 * Receives COVID vaccination results from an authenticated caller and also issues login tokens.
 * GetKetQuaTiemCovid requires six fields of the posted LichSuTiemBO. When all six are present it
 * passes the whole object to DSDoiTuongTiemCovidBusiness and echoes it back; otherwise it answers
 * with the names of the missing fields. The login methods follow the same chain as the screening
 * controller's login: validate the input, look up the account, check its status, then build a
 * token or a failure code. Body and Test are plain JSON shapes.
 */
using Business.Business.Bccs;
using Business.CommonBusiness.Bccs;
using NiisApiGateway.Common;
using NiisApiGateway.Models;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;

namespace NiisApiGateway.Controllers
{
    public class NhanApiKetQuaTiemCovidTuAppHSSKController : BaseController
    {
        #region GetIMR_COVID
        [Route("ket_qua_doi_tuong_tiem_covid")]
        [HttpPost]
        [Authorize]
        public HttpResponseMessage GetKetQuaTiemCovid([FromBody] LichSuTiemBO lich_su_tiem)
        {
            var username = GetTokenTenDangNhap();
            HttpResponseMessage response;
            try
            {
                DSDoiTuongTiemCovidBusiness dSDoiTuongTiemCovidBusiness = new DSDoiTuongTiemCovidBusiness();

                // Only these six fields are checked, and only for null; other fields of
                // LichSuTiemBO go to the business call unchecked.
                if (lich_su_tiem.DOI_TUONG_ID != null && lich_su_tiem.KE_HOACH_TIEM_ID != null && lich_su_tiem.LO_VACXIN != null && lich_su_tiem.VACXIN_ID != null
                    && lich_su_tiem.NGAY_TIEM != null && lich_su_tiem.CO_SO_ID != null)
                {
                    // The whole request object is handed to the business layer as is, and the same
                    // object is echoed in the success body.
                    dSDoiTuongTiemCovidBusiness.CapNhatDoiTuongTrongKeHoachTiemCovid(lich_su_tiem);
                    response = InitialResponse(100, NiisApiGateway.Resources.NiisResources.SUCCESS, lich_su_tiem, HttpStatusCode.OK);
                }
                else
                {
                    // Fields that are present stay empty strings, so only missing names appear in
                    // the message. For example, with only LO_VACXIN and CO_SO_ID missing, the list
                    // reads " lo_vacxin " and " co_so_id " padded by the joining spaces.
                    string doi_tuong_id = "";
                    string ke_hoach_tiem_id = "";
                    string lo_vacxin = "";
                    string vacxin_id = "";
                    string ngay_tiem = "";
                    string co_so_id = "";
                    if (lich_su_tiem.DOI_TUONG_ID == null)
                    {
                        doi_tuong_id = "doi_tuong_id";
                    }
                    if (lich_su_tiem.KE_HOACH_TIEM_ID == null)
                    {
                        ke_hoach_tiem_id = " ke_hoach_tiem_id ";
                    }
                    if (lich_su_tiem.LO_VACXIN == null)
                    {
                        lo_vacxin = " lo_vacxin ";
                    }
                    if (lich_su_tiem.VACXIN_ID == null)
                    {
                        vacxin_id = " vacxin_id ";
                    }
                    if (lich_su_tiem.NGAY_TIEM == null)
                    {
                        ngay_tiem = " ngay_tiem ";
                    }
                    if (lich_su_tiem.CO_SO_ID == null)
                    {
                        co_so_id = " co_so_id ";
                    }
                    // Missing fields are reported as code 500 inside the body while the HTTP
                    // status stays 200, so callers must read the body code.
                    response = InitialResponse(500, "Thiếu trường bắt buộc: " + doi_tuong_id + " " + ke_hoach_tiem_id + " " + lo_vacxin + " " + vacxin_id + " " + ngay_tiem + " " + co_so_id, null, HttpStatusCode.OK);
                }
            }
            catch (Exception ex)
            {
                // The log line records the token's username and the exception message. The caller
                // receives only the generic server-error text, again with HTTP 200.
                log.Error(string.Format("Lỗi xem thông tin chi tiết cơ sở. Tác nhân: {0}, Chi tiết: {1}", username, ex.Message));
                response = InitialResponse(500, NiisApiGateway.Resources.NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
            return response;


        }

        #endregion

        #region API LOGIN 
        /// <summary>
        /// Same status values as in the screening controller; LOGIN_PASSWORD_INCORRECT is never
        /// matched by name in LoginFailed and is handled by its default case.
        /// </summary>
        private const int LOGIN_USERNAME_NOT_FOUND = 1;
        private const int LOGIN_PASSWORD_INCORRECT = 2;
        private const int LOGIN_USERNAME_CANNOT_USE = 3;
        private const int LOGIN_SUCCESS = 4;

        [AllowAnonymous]
        [HttpPost]
        // POST lay_token: NhanAPIKhamSangLocCovidTuHSSKController.Login, the same login (Web API refuses a route on several controllers)
        public HttpResponseMessage Login([FromBody]UserLoginModel userLogin)
        {
            HttpResponseMessage response = null;
            // Invalid binding gives HTTP 400. Every login outcome after that is HTTP 200, with
            // Code 100, 201 or 401 in the body.
            if (ModelState.IsValid)
            {
                var result = new NiisApiGateway.Common.JsonResultObject()
                {
                    Code = 100,
                    Message = NiisApiGateway.Resources.NiisResources.SUCCESS,
                    Data = null
                };
                // CheckLoginFlow always assigns result through the out parameter, replacing the
                // placeholder built above.
                CheckLoginFlow(userLogin, out result);
                response = Request.CreateResponse(result);
            }
            else
            {
                response = Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
            return response;
        }
        private void CheckLoginFlow(NiisApiGateway.Models.UserLoginModel userLogin, out NiisApiGateway.Common.JsonResultObject result)
        {
            // Empty usr or pwd ends the flow here with code 201, and no account lookup is made.
            if (!ValidateUserLogin(userLogin, out result))
                return;

            var apiNguoiDungBusiness = Get<Business.Business.ApiNguoiDungBusiness>();
            var lsdnBusiness = Get<Business.Business.LichSuDangNhapBusiness>();
            var nguoiDung = apiNguoiDungBusiness.GetNguoiDungByTenDangNhapNew(userLogin.usr);
            int loginStatus = CheckTrangThaiDangNhapCuaTaiKhoan(nguoiDung, userLogin);
            if (loginStatus == LOGIN_SUCCESS)
            {
                result = LoginSuccess(userLogin, nguoiDung);
            }
            else
            {
                result = LoginFailed(loginStatus);
            }
        }
        private bool ValidateUserLogin(NiisApiGateway.Models.UserLoginModel userLogin, out NiisApiGateway.Common.JsonResultObject result)
        {
            result = new NiisApiGateway.Common.JsonResultObject()
            {
                Code = 100,
                Message = NiisApiGateway.Resources.NiisResources.SUCCESS,
                Data = null
            
            };
            if (string.IsNullOrEmpty(userLogin.usr) || string.IsNullOrEmpty(userLogin.pwd))
            {
                result = new NiisApiGateway.Common.JsonResultObject()
                {
                    Code = 201,
                    Message = NiisApiGateway.Resources.NiisResources.ERROR_LACK_OF_INFO
                };
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns 1 for no account, and 2 when hashing pwd joined with MAHOA_MK under THUAT_TOAN
        /// does not equal MATKHAU. It returns 3 when TRANGTHAI is not 1, and 4 otherwise, checked
        /// in that order.
        /// </summary>
        private int CheckTrangThaiDangNhapCuaTaiKhoan(Model.TCMR.DM_NGUOIDUNG dmNguoiDung, NiisApiGateway.Models.UserLoginModel userLogin)
        {
            int rs = LOGIN_SUCCESS;
            if (dmNguoiDung == null)
            {
                return LOGIN_USERNAME_NOT_FOUND;
            }
            else if (!Business.CommonHelper.MaHoaMatKhau.Encode_Data(userLogin.pwd + dmNguoiDung.MAHOA_MK, dmNguoiDung.THUAT_TOAN).Equals(dmNguoiDung.MATKHAU))
            {
                return LOGIN_PASSWORD_INCORRECT;
            }
            else if (dmNguoiDung.TRANGTHAI != 1)
            {
                return LOGIN_USERNAME_CANNOT_USE;
            }
            return rs;
        }
        private Common.JsonResultObject LoginSuccess(NiisApiGateway.Models.UserLoginModel userLogin, Model.TCMR.DM_NGUOIDUNG dmNguoiDung)
        {
            Common.JsonResultObject result = new Common.JsonResultObject();
            result.Code = 100;
            result.Message = NiisApiGateway.Resources.NiisResources.SUCCESS;
            var cosoTiemChungBusiness = Get<Business.Business.CosotiemchungBusiness>();
            NguoiDung nguoiDung = new NguoiDung();
            nguoiDung.nguoi_dung_id = dmNguoiDung.DM_NGUOIDUNG_ID;
            nguoiDung.ten_dang_nhap = dmNguoiDung.TENDANGNHAP;
            nguoiDung.co_so = new CoSoTiemChung();
            nguoiDung.ma_vai_tro = dmNguoiDung.DM_VAITRO_ID;
            // The facility lookup uses the account's COSO_ID; when it returns null, only the
            // account fields are set on nguoiDung.
            var dmCSTC = cosoTiemChungBusiness.GetCoSoByCoSoID(dmNguoiDung.COSO_ID);
            if (dmCSTC != null)
            {
                nguoiDung.co_so.co_so_id = dmCSTC.COSO_ID;
                nguoiDung.co_so.ten_co_so = dmCSTC.TENCOSO;
                nguoiDung.co_so.tinh_id = dmCSTC.TINH_ID == null ? (int?)null : (int)dmCSTC.TINH_ID;
                nguoiDung.co_so.huyen_id = dmCSTC.HUYEN_ID;
                nguoiDung.co_so.xa_id = dmCSTC.XA_ID;
                nguoiDung.co_so.loai_co_so = dmCSTC.PHANLOAI;
                nguoiDung.co_so.cap_co_so = dmCSTC.HINHTHUC;
            }

            // Only facilities with PHANLOAI 0 get a geo code, taken from the province, district or
            // commune table according to HINHTHUC 2, 3 or 4.
            if (dmCSTC != null && dmCSTC.PHANLOAI == 0)   //Là cơ sở Cha -> trả IMR_GEO_CODE
            {
                if (dmCSTC.HINHTHUC == 2)    //Tỉnh
                {
                    nguoiDung.co_so.geo_code = Get<Business.Business.TinhBusiness>().GetTinhById((int)dmCSTC.TINH_ID).GEO_CODE;
                }
                else if (dmCSTC.HINHTHUC == 3)   //Huyện
                {
                    nguoiDung.co_so.geo_code = Get<Business.Business.HuyenBusiness>().GetHuyenById((int)dmCSTC.HUYEN_ID).GEO_CODE;
                }
                else if (dmCSTC.HINHTHUC == 4)   //Xã
                {
                    nguoiDung.co_so.geo_code = Get<Business.Business.XaBusiness>().GetXaById((int)dmCSTC.XA_ID).GEO_CODE;
                }
            }
            // Blocks on the token task; the resulting token and token type are copied into the
            // LoginResultModel returned in Data.
            var token = FwCore.Authenticate.CreateToken(nguoiDung, FwCore.VtEncodeData.Encode_Data(userLogin.pwd + dmNguoiDung.MAHOA_MK)).Result;
            LoginResultModel model = new LoginResultModel();
            model.user_info = nguoiDung;
            model.Token = token.Token;
            model.TokenType = token.TokenType;
            result.Data = model;
            // The history record is written only on success, after the token exists, using the
            // co_so_id filled from the facility.
            Get<Business.Business.LichSuDangNhapBusiness>().ThemMoiLichSuDangNhapNew(userLogin.usr, (int)nguoiDung.co_so.co_so_id);
            return result;
        }
        /// <summary>
        /// Maps status 3 to code 401 with the locked-or-inactive message. Every other failing
        /// status gets code 201 and the shared wrong-username-or-password message.
        /// </summary>
        private Common.JsonResultObject LoginFailed(int checkLogin)
        {
            Common.JsonResultObject result = new Common.JsonResultObject();
            result.Code = 201;
            switch (checkLogin)
            {
                case LOGIN_USERNAME_NOT_FOUND:
                    result.Message = NiisApiGateway.Resources.NiisResources.ERROR_WRONG_USERNAME_OR_PASS;
                    break;
                case LOGIN_USERNAME_CANNOT_USE:
                    result.Code = 401;
                    result.Message = NiisApiGateway.Resources.NiisResources.ERROR_USER_IS_LOCK_OR_INACTIVE;
                    break;
                default:
                    result.Message = NiisApiGateway.Resources.NiisResources.ERROR_WRONG_USERNAME_OR_PASS;
                    break;
            }
            return result;
        }
        #endregion

    }
    /// <summary>
    /// Request shape with a username and a password string, serialized under the property names as
    /// declared.
    /// </summary>
    public class Body
    {
        public String username { get; set; }
        public String password { get; set; }
    }

    /// <summary>
    /// Envelope that serializes to the lowercase JSON keys code, message and data, with data
    /// holding a list of DSDoiTuongTiemCovidBO.
    /// </summary>
    public class Test
    {
        [Newtonsoft.Json.JsonProperty("code")]
        public int code { get; set; }
        [Newtonsoft.Json.JsonProperty("message")]
        public String message { get; set; }
        [Newtonsoft.Json.JsonProperty("data")]
        public System.Collections.Generic.List<DSDoiTuongTiemCovidBO> data { get; set; }
    }

}
