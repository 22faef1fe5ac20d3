/*
 * Records COVID vaccination screening results sent by an authenticated caller, and issues bearer
 * tokens at login. GetKetQuaKhamSangLocCovid first parses the examination date. It then finds the
 * person and their injection status in the plan, and either updates their existing screening
 * record or inserts a new one. After that it adjusts the matching vaccination-list entry, doing
 * all data work through one DSDoiTuongTiemCovidBusiness instance. Login runs CheckLoginFlow, which
 * chains input validation, the account lookup, the status check, and then LoginSuccess or
 * LoginFailed; the four private constants carry the status between these steps.
 */
using NiisApiGateway.Common;
using NiisApiGateway.Models;
using System;
using System.Net.Http;
using System.Net;
using System.Web.Http;
using System.Security.Claims;
using System.Net.Mail;
using System.Net.Mime;
using System.Web.Http.Results;
using System.Security.Principal;
using Newtonsoft.Json;
using System.Globalization;
using System.Net.Http.Headers;
using Business.CommonBusiness.API;
using NguoiDung = NiisApiGateway.Models.NguoiDung;
using Business.Business.Bccs;
using Model.TCMR;
using Business.CommonBusiness.Bccs;

namespace NiisApiGateway.Controllers
{
    public class NhanAPIKhamSangLocCovidTuHSSKController : BaseController
    {
        #region GetIMR_COVID
        [Route("nhan_kham_sang_loc")]
        [HttpPost]
        [Authorize]
        public HttpResponseMessage GetKetQuaKhamSangLocCovid([FromBody] KhamSangLocBO khamSangLoc)
        {
            var username = GetTokenTenDangNhap();
            // Any exception from the parsing or business calls below is caught and becomes an HTTP
            // 500 with a fixed text, so the caller never sees exception details.
            try
            {
                DSDoiTuongTiemCovidBusiness dSDoiTuongTiemCovidBusiness = new DSDoiTuongTiemCovidBusiness();

                // When examinationDate is null the whole block is skipped and control falls
                // through to the final 500 response.
                if (khamSangLoc.examinationDate != null)
                {
                    DateTime clinicalDate;
                    // The date must match the pattern exactly. For example, "05/03/2021 14:30"
                    // parses, but "05/03/2021 14:30:00" is rejected with a 400 before any lookup
                    // is made.
                    if (!DateTime.TryParseExact(khamSangLoc.examinationDate, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out clinicalDate))
                        return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Invalid examination date format.");

                    // Resolves the internal person id from personalId, then reads that person's
                    // injection status inside the plan given by planIdTC.
                    var DOI_TUONG_ID = dSDoiTuongTiemCovidBusiness.GetDoiTuongCovidID(khamSangLoc.personalId);
                    var TRANG_THAI_TIEM = dSDoiTuongTiemCovidBusiness.GetTrangThaiTiem(DOI_TUONG_ID, khamSangLoc.planIdTC);

                    // Only a status of exactly 2 blocks recording. A null status or any other
                    // value, for example 1, proceeds. When the status is 2, the method returns the
                    // final 500 instead.
                    if (TRANG_THAI_TIEM == null || (int?)TRANG_THAI_TIEM != 2)
                    {
                        // A non-null result means a screening record already exists for this plan
                        // and person, so it is updated in place. Otherwise a new one is inserted
                        // with the same arguments.
                        if (dSDoiTuongTiemCovidBusiness.KiemTraDoiTuongDaKhamSangloc(khamSangLoc.planIdTC, DOI_TUONG_ID) != null)
                        {
                            // Blood pressure is stored as one "max/min" string; for example 120
                            // and 80 give "120/80". Because C# concatenation treats null as empty,
                            // two null values give "/".
                            dSDoiTuongTiemCovidBusiness.CapNhatKhamSangLocCovid(khamSangLoc.isDiseases, khamSangLoc.isallergyHistory, khamSangLoc.severeReaction,
                            khamSangLoc.injectionVaccineFor14day, khamSangLoc.testCovid, khamSangLoc.isImmunoglobulinFor90day, khamSangLoc.isImmunodeficiency,
                            khamSangLoc.isCoagulation, khamSangLoc.pregnant, khamSangLoc.isAbnormalSigns, khamSangLoc.isChestAbnormalSigns,
                            khamSangLoc.isPerceptualDisorder, khamSangLoc.injectionEligible, khamSangLoc.planIdTC, clinicalDate, khamSangLoc.bodyTemperature,
                            khamSangLoc.reason, khamSangLoc.job, khamSangLoc.unit, khamSangLoc.pulse, khamSangLoc.bloodPressureMax + "/" + khamSangLoc.bloodPressureMin,
                            khamSangLoc.breath, khamSangLoc.spo2Score, khamSangLoc.allergyHistory, khamSangLoc.move, DOI_TUONG_ID, khamSangLoc.doctorid);

                            // The plan-detail id is looked up after the screening write, and then
                            // used with the person id to find their vaccination-list entry.
                            var KE_HOACH_TIEM_CHI_TIET_ID = dSDoiTuongTiemCovidBusiness.GetKeHoachTiemChiTiet(DOI_TUONG_ID, khamSangLoc.planIdTC);
                            Model.TCMR.DANH_SACH_TRE_TIEM DanhSachTreTiem = dSDoiTuongTiemCovidBusiness.GetByKeHoachTiemChiTietAndDoiTuong(KE_HOACH_TIEM_CHI_TIET_ID, DOI_TUONG_ID);

                            // The list entry is adjusted only when it exists and its status is 1
                            // or 2. Entries with any other status, or no entry at all, are left
                            // untouched.
                            if (DanhSachTreTiem != null && ((int?)DanhSachTreTiem.TRANG_THAI == 1 || (int?)DanhSachTreTiem.TRANG_THAI == 2))
                            {
                                // The status is set to 1 on the loaded object, but the update call
                                // below receives only the entry id.
                                DanhSachTreTiem.TRANG_THAI = ((short)1);
                                dSDoiTuongTiemCovidBusiness.CapNhatDanhSachTreTiemKhamSangLocCovid(DanhSachTreTiem.DANH_SACH_TRE_TIEM_ID);
                            }
                        }
                        else
                        {
                            // Insert path for a person with no screening record in this plan; the
                            // argument order matches the update call above.
                            dSDoiTuongTiemCovidBusiness.ThemmoiKhamSangLocCovid(khamSangLoc.isDiseases, khamSangLoc.isallergyHistory, khamSangLoc.severeReaction,
                            khamSangLoc.injectionVaccineFor14day, khamSangLoc.testCovid, khamSangLoc.isImmunoglobulinFor90day, khamSangLoc.isImmunodeficiency,
                            khamSangLoc.isCoagulation, khamSangLoc.pregnant, khamSangLoc.isAbnormalSigns, khamSangLoc.isChestAbnormalSigns,
                            khamSangLoc.isPerceptualDisorder, khamSangLoc.injectionEligible, khamSangLoc.planIdTC, clinicalDate, khamSangLoc.bodyTemperature,
                            khamSangLoc.reason, khamSangLoc.job, khamSangLoc.unit, khamSangLoc.pulse, khamSangLoc.bloodPressureMax + "/" + khamSangLoc.bloodPressureMin,
                            khamSangLoc.breath, khamSangLoc.spo2Score, khamSangLoc.allergyHistory, khamSangLoc.move
                            , DOI_TUONG_ID, khamSangLoc.doctorid);

                            decimal KE_HOACH_TIEM_CHI_TIET_ID = dSDoiTuongTiemCovidBusiness.GetKeHoachTiemChiTiet(DOI_TUONG_ID, khamSangLoc.planIdTC);
                            Model.TCMR.DANH_SACH_TRE_TIEM DanhSachTreTiem = dSDoiTuongTiemCovidBusiness.GetByKeHoachTiemChiTietAndDoiTuong(KE_HOACH_TIEM_CHI_TIET_ID, DOI_TUONG_ID);

                            // Same list-entry adjustment as in the update branch, so both branches
                            // leave the entry in the same state.
                            if (DanhSachTreTiem != null && ((int?)DanhSachTreTiem.TRANG_THAI == 1 || (int?)DanhSachTreTiem.TRANG_THAI == 2))
                            {
                                DanhSachTreTiem.TRANG_THAI = ((short)1);
                                dSDoiTuongTiemCovidBusiness.CapNhatDanhSachTreTiemKhamSangLocCovid(DanhSachTreTiem.DANH_SACH_TRE_TIEM_ID);
                            }
                        }
                        // Success echoes the request body back with code 100 and HTTP 200.
                        return InitialResponse(100, NiisApiGateway.Resources.NiisResources.SUCCESS, khamSangLoc, HttpStatusCode.OK);
                    }
                }
            }
            catch (Exception)
            {
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "The screening result could not be recorded.");
            }
            // Reached when examinationDate is null or the injection status is 2; nothing was
            // written in either case.
            return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "The screening result was not recorded.");

        }

        #endregion

        #region API LOGIN 
        /// <summary>
        /// Status values passed from CheckTrangThaiDangNhapCuaTaiKhoan to CheckLoginFlow and
        /// LoginFailed; only LOGIN_SUCCESS leads to a token.
        /// </summary>
        private const int LOGIN_USERNAME_NOT_FOUND = 1;
        private const int LOGIN_PASSWORD_INCORRECT = 2;
        private const int LOGIN_USERNAME_CANNOT_USE = 3;
        private const int LOGIN_SUCCESS = 4;

        /// <summary>
        /// Reachable without a token, since it is the endpoint that issues one.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("lay_token")]
        public HttpResponseMessage Login([FromBody]UserLoginModel userLogin)
        {
            HttpResponseMessage response = null;
            // Model-binding errors return a 400 carrying the ModelState. Every other outcome,
            // including a wrong password, is HTTP 200 with the real result in the body's Code.
            if (ModelState.IsValid)
            {
                var result = new NiisApiGateway.Common.JsonResultObject()
                {
                    Code = 100,
                    Message = NiisApiGateway.Resources.NiisResources.SUCCESS,
                    Data = null
                };
                // The out parameter always overwrites the default result built just above.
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
            // Stops before any account lookup when username or password is empty, leaving the 201
            // result set by ValidateUserLogin.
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
        /// <summary>
        /// Returns false with code 201 when usr or pwd is null or empty. Otherwise it returns true
        /// with a code 100 placeholder.
        /// </summary>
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
        /// The checks run in a fixed order: missing account, then password, then active flag. A
        /// locked account with a wrong password therefore reports the password status, and the lock
        /// is only revealed to a caller who sends the correct password.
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
        /// <summary>
        /// Builds the token's user info from the account and its facility, adds a region geo code
        /// for parent facilities, creates the token, and logs the login.
        /// </summary>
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
            var dmCSTC = cosoTiemChungBusiness.GetCoSoByCoSoID(dmNguoiDung.COSO_ID);
            // If the facility is not found, co_so stays a fresh CoSoTiemChung with unset fields.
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

            // The geo code depends on the facility level. Level 2 takes the province's code, 3 the
            // district's, and 4 the commune's; any other level leaves geo_code unset.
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
            // The token is created from the user info and an encoding of the password joined with
            // the account's MAHOA_MK. Reading .Result blocks this request thread until the token
            // task finishes.
            var token = FwCore.Authenticate.CreateToken(nguoiDung, FwCore.VtEncodeData.Encode_Data(userLogin.pwd + dmNguoiDung.MAHOA_MK)).Result;
            LoginResultModel model = new LoginResultModel();
            model.user_info = nguoiDung;
            model.Token = token.Token;
            model.TokenType = token.TokenType;
            result.Data = model;
            // The login-history entry records the username and the facility id placed in co_so
            // above.
            Get<Business.Business.LichSuDangNhapBusiness>().ThemMoiLichSuDangNhapNew(userLogin.usr, (int)nguoiDung.co_so.co_so_id);
            return result;
        }
        /// <summary>
        /// Codes 1 and 2 (the latter through default) share code 201 and one message, so the reply
        /// does not show whether the username or the password was wrong. Code 3 is distinguished
        /// with 401.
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
}
