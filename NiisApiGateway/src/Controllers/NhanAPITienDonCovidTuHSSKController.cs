/*
 * Records a subject's reception against a vaccination plan and issues login tokens to callers of
 * that endpoint. The reception action checks four required fields and parses the reception time.
 * It then updates the reception already stored for the plan and subject, or inserts one if there
 * is none. In both cases it finds the plan-detail row and, if the linked list entry's TRANG_THAI
 * is unset or below 1, calls CapNhatDanhSachTreTiemCovid for it. Login checks the credentials,
 * classifies the outcome with a numeric code and, on success, builds the user model, creates a
 * token and writes a login history entry. Most failures come back in the JSON Code and Message
 * with HTTP 200.
 */
using Business;
using Business.Business;
using Business.Business.Bccs;
using Business.CommonBusiness.API;
using NguoiDung = NiisApiGateway.Models.NguoiDung;
using Business.CommonHelper;
using NiisApiGateway.Common;
using NiisApiGateway.FwCore;
using NiisApiGateway.Models;
using NiisApiGateway.Resources;
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace NiisApiGateway.Controllers
{
    public class NhanAPITienDonCovidTuHSSKController : BaseController
    {
        [Route("nhan_tiep_don")]
        [HttpPost]
        [Authorize]
        public HttpResponseMessage GetKetQuaTiepDonCovid([FromBody] TiepDonBO tiepDon)
        {
            HttpResponseMessage response;
            // Called outside the try, so an exception raised here does not become the ERROR_SERVER
            // response below; its return value is not used.
            GetTokenTenDangNhap();
            try
            {
                var dsDoiTuongTiemCovidBusiness = new DSDoiTuongTiemCovidBusiness();
                // All four checks must pass. The numeric ids count as missing only when zero, and
                // NGAY_TIEP_DON only when null, so an empty string gets past here and fails the
                // date parse. A null body throws inside the try and ends in the catch.
                if (tiepDon.NGAY_TIEP_DON != null && tiepDon.HSSK_ID != 0 && tiepDon.CAN_BO_TIEP_DON != 0 && tiepDon.KE_HOACH_TIEM_ID != 0)
                {
                    // The subject id is looked up before the date is checked, so this query also
                    // runs for requests that then fail the format check.
                    var doiTuongId = dsDoiTuongTiemCovidBusiness.GetDoiTuongCovidID(tiepDon.HSSK_ID);
                    // If the date string does not match exactly, nothing is written and an error
                    // is returned. An example that matches is "05/08/2021 14:30".
                    DateTime convertedDate;
                    if (!DateTime.TryParseExact(tiepDon.NGAY_TIEP_DON, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out convertedDate))
                    {
                        // Returns at once with Code 500 but HTTP status 200, so callers must read
                        // Code rather than the status.
                        return InitialResponse(500, "Sai định dạng trường: ngay_tiep_don", null, HttpStatusCode.OK);
                    }
                    // A non-null result means a reception already exists for this plan and
                    // subject, so a repeated request updates that row instead of inserting a
                    // second one.
                    var tiepDonBo = dsDoiTuongTiemCovidBusiness.KiemTraDoiTuongDaTiepDon(tiepDon.KE_HOACH_TIEM_ID, doiTuongId);
                    if (tiepDonBo != null)
                    {
                        // Only the staff id and time are overwritten; the plan and subject of the
                        // found row stay as they were.
                        dsDoiTuongTiemCovidBusiness.CapNhatTiepDonCovid(tiepDonBo.TIEP_DON_ID,
                            tiepDon.CAN_BO_TIEP_DON,
                            convertedDate);

                        // Same follow-up as in the insert branch: the plan-detail id is resolved
                        // from subject and plan, then used to load the list entry.
                        var keHoachTiemChiTietId = dsDoiTuongTiemCovidBusiness.GetKeHoachTiemChiTiet(doiTuongId, tiepDon.KE_HOACH_TIEM_ID);
                        var treTiem = dsDoiTuongTiemCovidBusiness.GetByKeHoachTiemChiTietAndDoiTuong(keHoachTiemChiTietId,
                            doiTuongId);
                        // Only entries whose status is unset or below 1 are touched. An entry at 1
                        // or higher, for example TRANG_THAI 2, keeps its status and no update call
                        // is made.
                        if (treTiem != null && (treTiem.TRANG_THAI == null || treTiem.TRANG_THAI < 1))
                        {
                            // The status is set on the loaded object, but the update call receives
                            // only the entry id.
                            treTiem.TRANG_THAI = 1;
                            dsDoiTuongTiemCovidBusiness.CapNhatDanhSachTreTiemCovid(treTiem.DANH_SACH_TRE_TIEM_ID);
                        }
                    }
                    else
                    {
                        // Insert branch: the lookups below run after the insert, with the same
                        // subject and plan ids.
                        dsDoiTuongTiemCovidBusiness.ThemmoiTiepDonCovid(tiepDon.CAN_BO_TIEP_DON, convertedDate, doiTuongId, tiepDon.KE_HOACH_TIEM_ID);
                        var keHoachTiemChiTietId = dsDoiTuongTiemCovidBusiness.GetKeHoachTiemChiTiet(doiTuongId,
                            tiepDon.KE_HOACH_TIEM_ID);
                        var treTiem = dsDoiTuongTiemCovidBusiness.GetByKeHoachTiemChiTietAndDoiTuong(keHoachTiemChiTietId,
                            doiTuongId);
                        if (treTiem != null && (treTiem.TRANG_THAI == null || treTiem.TRANG_THAI < 1))
                        {
                            treTiem.TRANG_THAI = 1;
                            dsDoiTuongTiemCovidBusiness.CapNhatDanhSachTreTiemCovid(treTiem.DANH_SACH_TRE_TIEM_ID);
                        }
                    }
                    // On success the request body itself is echoed back as Data.
                    response = InitialResponse(100, NiisResources.SUCCESS, tiepDon, HttpStatusCode.OK);
                }
                else
                {
                    // Each missing field adds its name and the others stay empty, so separators
                    // remain. For example, HSSK_ID 0 and CAN_BO_TIEP_DON 0 give "Thiếu trường bắt
                    // buộc: doi_tuong_id  can_bo_tiep_don ", with HSSK_ID reported as
                    // doi_tuong_id.
                    string doiTuongIdString = "";
                    string keHoachTiemIdString = "";
                    string ngaytiepDonString = "";
                    string canBoTiepDon = "";
                    if (tiepDon.HSSK_ID == 0) doiTuongIdString = "doi_tuong_id";
                    if (tiepDon.KE_HOACH_TIEM_ID == 0) keHoachTiemIdString = "ke_hoach_tiem_id";
                    if (tiepDon.CAN_BO_TIEP_DON == 0) canBoTiepDon = "can_bo_tiep_don";
                    if (tiepDon.NGAY_TIEP_DON == null) ngaytiepDonString = "ngay_tiep_don";
                    response = InitialResponse(500, "Thiếu trường bắt buộc: " + doiTuongIdString + " " + keHoachTiemIdString + " " + canBoTiepDon + " " + ngaytiepDonString, null, HttpStatusCode.OK);
                }
            }
            catch (Exception)
            {
                // Any exception from the business calls ends here; its details are neither logged
                // nor returned.
                response = InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }

            return response;
        }

        // POST lay_token: NhanAPIKhamSangLocCovidTuHSSKController.Login, the same login (Web API refuses a route on several controllers)
        [AllowAnonymous]
        [HttpPost]
        public HttpResponseMessage Login([FromBody] UserLoginModel userLogin)
        {
            HttpResponseMessage response = null;
            // An invalid model gives HTTP 400 with the ModelState errors, unlike the other login
            // failures, which use HTTP 200.
            if (ModelState.IsValid)
            {
                // This value is always replaced, because CheckLoginFlow must assign its out
                // parameter.
                JsonResultObject result = new JsonResultObject
                {
                    Code = 100,
                    Message = NiisResources.SUCCESS,
                    Data = null
                };
                CheckLoginFlow(userLogin, out result);
                response = Request.CreateResponse(result);
            }
            else
            {
                response = Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
            return response;
        }

        /// <summary>
        /// Runs validation, user lookup and classification in that order; the database is queried
        /// only when both usr and pwd are non-empty.
        /// </summary>
        private void CheckLoginFlow(UserLoginModel userLogin, out JsonResultObject result)
        {
            if (!ValidateUserLogin(userLogin, out result))
            {
                return;
            }
            var apiNguoiDungBusiness = Get<ApiNguoiDungBusiness>();
            var lichSuDangNhapBusiness = Get<LichSuDangNhapBusiness>();

            var dmNguoiDung = apiNguoiDungBusiness.GetNguoiDungByTenDangNhapNew(userLogin.usr);
            var checkLogin = CheckTrangThaiDangNhapCuaTaiKhoan(dmNguoiDung, userLogin);

            // 4 is the only success code returned by CheckTrangThaiDangNhapCuaTaiKhoan; every
            // other code goes to LoginFailed.
            if (checkLogin == 4)
            {
                result = LoginSuccess(userLogin, dmNguoiDung);
            }
            else
            {
                result = LoginFailed(checkLogin);
            }
        }

        private bool ValidateUserLogin(UserLoginModel userLogin, out JsonResultObject result)
        {
            result = new JsonResultObject
            {
                Code = 100,
                Message = NiisResources.SUCCESS,
                Data = null
            };
            // A null or empty user name or password gives Code 201 with ERROR_LACK_OF_INFO and
            // skips the lookup.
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
        /// Returns 1 for no user, 2 for a password mismatch, 3 for an inactive account and 4 for
        /// success. The checks run in that order, so a locked account given a wrong password
        /// reports 2, not 3.
        /// </summary>
        private int CheckTrangThaiDangNhapCuaTaiKhoan(Model.TCMR.DM_NGUOIDUNG dmNguoiDung, UserLoginModel userLogin)
        {
            if (dmNguoiDung == null)
            {
                return 1;
            }

            // The submitted password with the stored MAHOA_MK appended is encoded with the stored
            // THUAT_TOAN, and the result must equal MATKHAU exactly.
            var matKhau = MaHoaMatKhau.Encode_Data(userLogin.pwd + dmNguoiDung.MAHOA_MK, dmNguoiDung.THUAT_TOAN);

            if (!matKhau.Equals(dmNguoiDung.MATKHAU))
            {
                return 2;
            }

            // Only TRANGTHAI equal to 1 counts as active; null, 0 or 2 all give 3.
            if (dmNguoiDung.TRANGTHAI == null || dmNguoiDung.TRANGTHAI != 1)
            {
                return 3;
            }

            return 4;
        }

        private JsonResultObject LoginSuccess(UserLoginModel userLogin, Model.TCMR.DM_NGUOIDUNG dmNguoiDung)
        {
            var response = new JsonResultObject
            {
                Code = 100,
                Message = NiisResources.SUCCESS
            };

            var cosotiemchungBusiness = Get<CosotiemchungBusiness>();

            // co_so is always created, so the fields below can be set when the facility is found
            // and stay at their defaults when it is not.
            var nguoiDungModel = new NguoiDung
            {
                nguoi_dung_id = dmNguoiDung.DM_NGUOIDUNG_ID,
                ten_dang_nhap = dmNguoiDung.TENDANGNHAP,
                co_so = new CoSoTiemChung(),
                ma_vai_tro = dmNguoiDung.DM_VAITRO_ID,
            };

            var coSoTiemChung = cosotiemchungBusiness.GetCoSoByCoSoID(dmNguoiDung.COSO_ID);
            if (coSoTiemChung != null)
            {
                nguoiDungModel.co_so.co_so_id = coSoTiemChung.COSO_ID;
                nguoiDungModel.co_so.ten_co_so = coSoTiemChung.TENCOSO;
                nguoiDungModel.co_so.tinh_id = coSoTiemChung.TINH_ID != null ? (int?)coSoTiemChung.TINH_ID : null;
                nguoiDungModel.co_so.huyen_id = coSoTiemChung.HUYEN_ID;
                nguoiDungModel.co_so.xa_id = coSoTiemChung.XA_ID;
                nguoiDungModel.co_so.loai_co_so = coSoTiemChung.PHANLOAI;
                nguoiDungModel.co_so.cap_co_so = coSoTiemChung.HINHTHUC;
            }

            // geo_code is filled only when PHANLOAI is 0. HINHTHUC 2 reads from TinhBusiness by
            // TINH_ID, 3 from HuyenBusiness by HUYEN_ID and 4 from XaBusiness by XA_ID. Any other
            // value leaves geo_code unset.
            if (coSoTiemChung != null && coSoTiemChung.PHANLOAI == 0)
            {
                if (coSoTiemChung.HINHTHUC == 2)
                {
                    nguoiDungModel.co_so.geo_code = Get<TinhBusiness>()
                        .GetTinhById(coSoTiemChung.TINH_ID.Value).GEO_CODE;
                }
                else if (coSoTiemChung.HINHTHUC == 3)
                {
                    nguoiDungModel.co_so.geo_code = Get<HuyenBusiness>()
                        .GetHuyenById(coSoTiemChung.HUYEN_ID.Value).GEO_CODE;
                }
                else if (coSoTiemChung.HINHTHUC == 4)
                {
                    nguoiDungModel.co_so.geo_code = Get<XaBusiness>()
                        .GetXaById(coSoTiemChung.XA_ID.Value).GEO_CODE;
                }
            }

            // The token is built from the user model and from VtEncodeData.Encode_Data of the
            // password with MAHOA_MK appended, a different encoder from the one used to check the
            // password.
            var token = Authenticate.CreateToken(nguoiDungModel,
                VtEncodeData.Encode_Data(userLogin.pwd + dmNguoiDung.MAHOA_MK));

            // .Result blocks until the token task finishes.
            var data = token.Result;

            var loginModel = new LoginResultModel
            {
                user_info = nguoiDungModel,
                Token = data.Token,
                TokenType = data.TokenType
            };
            response.Data = loginModel;
            
            var lichSuDangNhapBusiness = Get<LichSuDangNhapBusiness>();
            // The history entry is written only after the token has been built, with the facility
            // id taken from the user model.
            lichSuDangNhapBusiness.ThemMoiLichSuDangNhapNew(userLogin.usr, (int)nguoiDungModel.co_so.co_so_id);

            return response;
        }

        private JsonResultObject LoginFailed(int checkLogin)
        {
            var response = new JsonResultObject
            {
                Code = 201
            };
            // Only code 3 changes Code, to 401. Codes 1, 2 and any other value share one message,
            // so the caller cannot tell an unknown user from a wrong password.
            switch (checkLogin)
            {
                case 1:
                    response.Message = NiisResources.ERROR_WRONG_USERNAME_OR_PASS;
                    break;
                case 3:
                    response.Code = 401;
                    response.Message = NiisResources.ERROR_USER_IS_LOCK_OR_INACTIVE;
                    break;
                default:
                    response.Message = NiisResources.ERROR_WRONG_USERNAME_OR_PASS;
                    break;
            }
            return response;
        }
    }
}
