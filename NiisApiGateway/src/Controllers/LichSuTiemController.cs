/*
 * Exposes the vaccination-history HTTP endpoints. They look up a subject by code or health-record
 * id, validate an incoming shot record, and pass reads, inserts, updates, deletes and dose checks
 * to NiisLichSuTiemBusiness. Write endpoints first run the shared validator
 * KiemTraTinhHopLichSuTiem, then resolve the subject, then compare the shot date with the birth
 * date and today, and only then stamp DOI_TUONG_ID and persist. After an insert or update, the
 * saved record is reloaded with XemChiTiet and returned. Every response goes through
 * InitialResponse with HTTP 200; the outcome is carried in its first argument: 100 for success,
 * 500 for errors, and 301 for a dose-schedule warning.
 */
using Business.Business;
using Business.Business.NiisBusiness;
using Business.CommonBusiness.KeHoachTiem;
using Business.CommonBusiness.NiisBO;
using Business.Exceptions;
using Model.TCMR;
using NiisApiGateway.Filters;
using NiisApiGateway.Models;
using NiisApiGateway.Models.LichSuTiem;
using NiisApiGateway.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace NiisApiGateway.Controllers
{
    /// <summary>
    /// The empty prefix means each Route template below is the full path. PhanQuyenApi is given the
    /// same template string as its route, on top of Authorize.
    /// </summary>
    [RoutePrefix("")]
    public class LichSuTiemController : BaseController
    {
        [HttpGet]
        [Route("lich_su_tiem/{ma_doi_tuong}/vacxin")]
        [Authorize]
        [PhanQuyenApi("lich_su_tiem/{ma_doi_tuong}/vacxin")]
        public async Task<HttpResponseMessage> XemLichSuTiemVacXin(string ma_doi_tuong)
        {
            try
            {
                // Only null or "" is rejected here; a whitespace-only code goes on to the subject
                // lookup and ends as ERROR_NOT_EXIST_OBJECT if nothing matches.
                if (!string.IsNullOrEmpty(ma_doi_tuong))
                {
                    //get đối tượng
                    var doi_tuong = await Get<NiisDoiTuongBusiness>().GetByMaDoiTuong(ma_doi_tuong);

                    if (doi_tuong != null)
                    {
                        //Lấy thông tin lịch sử tiêm vacxin
                        var lichSuTiem = await Get<NiisLichSuTiemBusiness>().XemLichSuTiemVacxin(doi_tuong.DOI_TUONG_2_ID);
                        // The history is looked up by DOI_TUONG_2_ID from the loaded subject, not
                        // by the code taken from the URL.
                        return InitialResponse(100, NiisResources.SUCCESS, lichSuTiem, HttpStatusCode.OK); ;
                    }
                    else
                    {
                        return InitialResponse(500, NiisResources.ERROR_NOT_EXIST_OBJECT, null, HttpStatusCode.OK);
                    }
                }
                else
                {
                    return InitialResponse(500, NiisResources.PARAM_INVALID, null, HttpStatusCode.OK);
                }
            }
            catch (Exception ex)
            {
                // Any failure from the lookup or the business call is returned with its raw
                // exception message as the response text.
                return InitialResponse(500, ex.Message.ToString(), null, HttpStatusCode.OK);
            }
        }

        //FOR KNBL
        [HttpGet]
        [Route("lich_su_tiem/{ma_doi_tuong}")]
        [Authorize]
        [PhanQuyenApi("lich_su_tiem/{ma_doi_tuong}")]
        public async Task<HttpResponseMessage> XemLichSuTiemVacxinKhangNguyen(string ma_doi_tuong)
        {
            // Unlike the sibling GET endpoints, this one uses IsNullOrWhiteSpace, so a blank code
            // gets PARAM_INVALID. It has no try block, so a business exception is not turned into
            // a 500 response here.
            if (!string.IsNullOrWhiteSpace(ma_doi_tuong))
            {
                //get đối tượng
                var doi_tuong = await Get<NiisDoiTuongBusiness>().GetByMaDoiTuong(ma_doi_tuong);

                if (doi_tuong != null)
                {
                    //Lấy thông tin lịch sử tiêm vacxin, khang nguyên
                    var data = await Get<NiisLichSuTiemBusiness>().XemLichSuTiemVacxinKhangNguyen(doi_tuong.DOI_TUONG_2_ID);

                    // The business call returns a pair: the first item becomes LichSuTiem and the
                    // second becomes TienSuBenh in the anonymous payload.
                    return InitialResponse(100, NiisResources.SUCCESS,
                        new { LichSuTiem = data.Item1, TienSuBenh = data.Item2 }, HttpStatusCode.OK);
                }
                else
                {
                    return InitialResponse(500, NiisResources.ERROR_NOT_EXIST_OBJECT, null, HttpStatusCode.OK);
                }
            }
            else
            {
                return InitialResponse(500, NiisResources.PARAM_INVALID, null, HttpStatusCode.OK);
            }
        }

        [HttpGet]
        [Route("lich_su_tiem/{ma_doi_tuong}/khang_nguyen")]
        [Authorize]
        [PhanQuyenApi("lich_su_tiem/{ma_doi_tuong}/khang_nguyen")]
        public async Task<HttpResponseMessage> XemLichSuTiemKhangNguyen(string ma_doi_tuong)
        {
            try
            {
                if (!string.IsNullOrEmpty(ma_doi_tuong))
                {
                    //get đối tượng
                    var doi_tuong = await Get<NiisDoiTuongBusiness>().GetByMaDoiTuong(ma_doi_tuong);

                    if (doi_tuong != null)
                    {
                        //Lấy thông tin lịch sử tiêm vacxin
                        var lichSuTiem = await Get<NiisLichSuTiemBusiness>().XemLichSuTiemKhangNguyen(doi_tuong.DOI_TUONG_2_ID);
                        return InitialResponse(100, NiisResources.SUCCESS, lichSuTiem, HttpStatusCode.OK); ;
                    }
                    else
                    {
                        return InitialResponse(500, NiisResources.ERROR_NOT_EXIST_OBJECT, null, HttpStatusCode.OK);
                    }
                }
                else
                {
                    return InitialResponse(500, NiisResources.PARAM_INVALID, null, HttpStatusCode.OK);
                }
            }
            catch (Exception ex)
            {
                return InitialResponse(500, ex.Message.ToString(), null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// thêm mới lịch sử tiêm vaccine phần mềm TCMR trả về
        /// </summary>
        /// <returns></returns>
        [Route("lich_su_tiem/{ma_doi_tuong}/vacxin")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("lich_su_tiem/{ma_doi_tuong}/vacxin")]
        public async Task<HttpResponseMessage> ThemLichSuTiem([FromUri] string ma_doi_tuong, [FromBody] LichSuTiemVacxinBO lichSuTiem, bool canh_bao = false)
        {
            // Trim is called before the emptiness test, so a code made only of spaces counts as
            // empty.
            if (string.IsNullOrEmpty(ma_doi_tuong.Trim()))
            {
                return InitialResponse(500, NiisResources.PARAM_INVALID, null, HttpStatusCode.OK);
            }
            // The validator collects every problem before returning, so the client receives the
            // full message list at once and not only the first error.
            if (!KiemTraTinhHopLichSuTiem(lichSuTiem, out List<string> messages))
            {
                return InitialResponse(500, NiisResources.PARAM_INVALID, messages, HttpStatusCode.OK);
            }

            var doiTuongBusiness = Get<NiisDoiTuongBusiness>();
            var lichSuTiemBusiness = Get<NiisLichSuTiemBusiness>();
            // This uses GetDoiTuongByMaDoiTuong, not the GetByMaDoiTuong used by the GET
            // endpoints; its result must expose NGAY_SINH and DOI_TUONG_ID.
            var doi_tuong = await doiTuongBusiness.GetDoiTuongByMaDoiTuong(ma_doi_tuong);
            if (doi_tuong != null)
            {
                // NGAY_TIEM is already known to parse, because the validator rejected other
                // formats. Both dates are cut to yyyyMMdd and compared as digit strings, so the
                // time of day is ignored: a shot at 23:59 on the birth day compares equal, not
                // less, and is accepted.
                if (DateTime.ParseExact(lichSuTiem.NGAY_TIEM, "HH:mm dd/MM/yyyy", null).ToString("yyyyMMdd")
                        .CompareTo(DateTime.ParseExact(doi_tuong.NGAY_SINH, "dd/MM/yyyy", null).ToString("yyyyMMdd")) < 0)
                {
                    messages.Add(NiisResources.IMMUNIZATION_RECORD_OCCURRENCE_DATE_SHOULD_BE_AFTER_BIRTHDATE);
                    return InitialResponse(500, NiisResources.PARAM_INVALID, messages, HttpStatusCode.OK);
                }
                // This compares by calendar day against the server's local date, so any time later
                // on today is still accepted.
                if (DateTime.ParseExact(lichSuTiem.NGAY_TIEM, "HH:mm dd/MM/yyyy", null).ToString("yyyyMMdd")
                        .CompareTo(DateTime.Now.ToString("yyyyMMdd")) > 0)
                {
                    messages.Add(NiisResources.IMMUNIZATION_RECORD_OCCURRENCE_DATE_SHOULD_NOT_BE_AFTER_CURRENT_DATE);
                    return InitialResponse(500, NiisResources.PARAM_INVALID, messages, HttpStatusCode.OK);
                }
                // The dose-schedule check runs only when the caller sets canh_bao. When it fails,
                // the response uses code 301 and nothing is saved; with canh_bao left false, the
                // same record skips this check.
                if (canh_bao && !lichSuTiemBusiness.KiemTraMuiTiemTheoPhacDo(ma_doi_tuong, lichSuTiem, out string messagesWarning))
                {
                    messages.Add(messagesWarning);
                    return InitialResponse(301, NiisResources.PARAM_INVALID, messages, HttpStatusCode.OK);
                }
                // The subject id always comes from the resolved subject, replacing whatever
                // DOI_TUONG_ID the request body carried.
                lichSuTiem.DOI_TUONG_ID = doi_tuong.DOI_TUONG_ID.Value;
                // A null HINH_THUC_TIEM_CHUNG defaults to 3; any value the client sent is kept.
                if (lichSuTiem.HINH_THUC_TIEM_CHUNG != null)
                {
                    lichSuTiem.HINH_THUC_TIEM_CHUNG = lichSuTiem.HINH_THUC_TIEM_CHUNG;
                }
                else
                {
                    lichSuTiem.HINH_THUC_TIEM_CHUNG = 3;
                }
                try
                {
                    // The acting user id comes from the token string and is parsed as decimal;
                    // ThemLichSuTiem returns the new record's id.
                    var lichSuTiemId = await lichSuTiemBusiness.ThemLichSuTiem(lichSuTiem, decimal.Parse(GetTokenNguoiDungId()));
                    // The record is read back by its new id, so the response shows the stored
                    // record rather than an echo of the request body.
                    var result = await lichSuTiemBusiness.XemChiTiet(lichSuTiemId);

                    return InitialResponse(100, NiisResources.SUCCESS, result, HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message, ex);
                    return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
                }
            }
            return InitialResponse(500, NiisResources.ERROR_NOT_EXIST_OBJECT, null, HttpStatusCode.OK);
        }

        /// <summary>
        /// Thêm mới lịch sử tiêm covid đối với NKQ đối với TCMR trả về
        /// </summary>
        /// <returns></returns>
        [Route("lich_su_tiem_covid/{hssk_id}/vacxin")]
        [HttpPost]
        [Authorize]
        public async Task<HttpResponseMessage> ThemLichSuTiemCovid([FromUri] string hssk_id, [FromBody] LichSuTiemVacxinBO lichSuTiem)
        {
            // This COVID variant keys the subject by hssk_id instead of the subject code, and it
            // carries only Authorize with no PhanQuyenApi check.
            if (string.IsNullOrEmpty(hssk_id.Trim()))
            {
                return InitialResponse(500, NiisResources.PARAM_INVALID, null, HttpStatusCode.OK);
            }
            // The validator's bool result is ignored here; the decision rests only on the message
            // list after the next line edits it.
            KiemTraTinhHopLichSuTiem(lichSuTiem, out List<string> messages);
            // The validator adds the COVID-not-allowed message at most once, so removing it once
            // lets a COVID vaccine through. All other messages still block. For example, a COVID
            // vaccine with status 9 leaves one message and is rejected.
            messages.Remove(NiisResources.IMMUNIZATION_RECORD_COVID_VACCINE_IS_NOT_ALLOWED);
            if (messages.Count > 0)
            {
                return InitialResponse(500, NiisResources.PARAM_INVALID, messages, HttpStatusCode.OK);
            }

            // The subject is found through its health-record id; a null result falls through to
            // ERROR_NOT_EXIST_OBJECT at the end of the method.
            var doi_tuong = await Get<NiisDoiTuongBusiness>().GetDoiTuongCovidByHSSKId(hssk_id);
            if (doi_tuong != null)
            {
                if (DateTime.ParseExact(lichSuTiem.NGAY_TIEM, "HH:mm dd/MM/yyyy", null).ToString("yyyyMMdd")
                        .CompareTo(DateTime.ParseExact(doi_tuong.NGAY_SINH, "dd/MM/yyyy", null).ToString("yyyyMMdd")) < 0)
                {
                    messages.Add(NiisResources.IMMUNIZATION_RECORD_OCCURRENCE_DATE_SHOULD_BE_AFTER_BIRTHDATE);
                    return InitialResponse(500, NiisResources.PARAM_INVALID, messages, HttpStatusCode.OK);
                }
                if (DateTime.ParseExact(lichSuTiem.NGAY_TIEM, "HH:mm dd/MM/yyyy", null).ToString("yyyyMMdd")
                        .CompareTo(DateTime.Now.ToString("yyyyMMdd")) > 0)
                {
                    messages.Add(NiisResources.IMMUNIZATION_RECORD_OCCURRENCE_DATE_SHOULD_NOT_BE_AFTER_CURRENT_DATE);
                    return InitialResponse(500, NiisResources.PARAM_INVALID, messages, HttpStatusCode.OK);
                }

                // The form is always forced to 3 here, whatever the body sent, and no
                // dose-schedule warning step exists on this path.
                lichSuTiem.DOI_TUONG_ID = doi_tuong.DOI_TUONG_ID.Value;
                lichSuTiem.HINH_THUC_TIEM_CHUNG = 3;
                var lichSuTiemBusiness = Get<NiisLichSuTiemBusiness>();
                try
                {
                    var lichSuTiemId = await lichSuTiemBusiness.ThemLichSuTiem(lichSuTiem, decimal.Parse(GetTokenNguoiDungId()));
                    var result = await lichSuTiemBusiness.XemChiTiet(lichSuTiemId);

                    return InitialResponse(100, NiisResources.SUCCESS, result, HttpStatusCode.OK);
                }
                catch (Exception)
                {
                    return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
                }
            }
            return InitialResponse(500, NiisResources.ERROR_NOT_EXIST_OBJECT, null, HttpStatusCode.OK);
        }

        /// <summary>
        /// Cập nhật mũi tiêm phần mềm TCMR trả về
        /// </summary>
        /// <returns></returns>
        [Route("lich_su_tiem/{ma_doi_tuong}/vacxin")]
        [HttpPut]
        [Authorize]
        [PhanQuyenApi("lich_su_tiem/{ma_doi_tuong}/vacxin")]
        public async Task<HttpResponseMessage> CapNhatLichSuTiem([FromUri] string ma_doi_tuong, [FromBody] LichSuTiemVacxinBO lichSuTiem)
        {
            // An update needs the existing record id and a shot date before any other check. A
            // null NGAY_TIEM is turned away here, before the validator would report it.
            if (string.IsNullOrEmpty(ma_doi_tuong.Trim()) || lichSuTiem.LICH_SU_TIEM_ID == null || lichSuTiem.NGAY_TIEM == null)
            {
                return InitialResponse(500, NiisResources.PARAM_INVALID, null, HttpStatusCode.OK);
            }
            // The validator also rejects a future shot date, so this path has only the birth-date
            // check left after the subject lookup.
            if (!KiemTraTinhHopLichSuTiem(lichSuTiem, out List<string> messages))
            {
                return InitialResponse(500, NiisResources.PARAM_INVALID, messages, HttpStatusCode.OK);
            }

            var doi_tuong = await Get<NiisDoiTuongBusiness>().GetDoiTuongByMaDoiTuong(ma_doi_tuong);
            if (doi_tuong != null)
            {
                if (DateTime.ParseExact(lichSuTiem.NGAY_TIEM, "HH:mm dd/MM/yyyy", null).ToString("yyyyMMdd")
                        .CompareTo(DateTime.ParseExact(doi_tuong.NGAY_SINH, "dd/MM/yyyy", null).ToString("yyyyMMdd")) < 0)
                {
                    messages.Add(NiisResources.IMMUNIZATION_RECORD_OCCURRENCE_DATE_SHOULD_BE_AFTER_BIRTHDATE);
                    return InitialResponse(500, NiisResources.PARAM_INVALID, messages, HttpStatusCode.OK);
                }

                // As with insert, the subject id from the lookup overrides the body, tying the
                // updated record to the subject named in the URL.
                lichSuTiem.DOI_TUONG_ID = doi_tuong.DOI_TUONG_ID.Value;
                var lichSuTiemBusiness = Get<NiisLichSuTiemBusiness>();
                try
                {
                    // CapNhatLichSuTiem returns no value; the record is then reloaded by the
                    // LICH_SU_TIEM_ID the client sent, which was checked non-null above.
                    await lichSuTiemBusiness.CapNhatLichSuTiem(lichSuTiem, decimal.Parse(GetTokenNguoiDungId()));
                    var result = await lichSuTiemBusiness.XemChiTiet(lichSuTiem.LICH_SU_TIEM_ID.Value);
                    return InitialResponse(100, NiisResources.SUCCESS, result, HttpStatusCode.OK);
                }
                catch (ValidationException exception)
                {
                    // A ValidationException from the business layer has its message returned to
                    // the client in the list, under the ERROR_SERVER text.
                    messages.Add(exception.Message);
                    return InitialResponse(500, NiisResources.ERROR_SERVER, messages, HttpStatusCode.OK);
                }

                catch (Exception ex)
                {
                    // Any other failure is logged with its stack and the client sees only the
                    // generic ERROR_SERVER text.
                    log.Error(ex.Message, ex);
                    return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
                }
            }
            return InitialResponse(500, NiisResources.ERROR_NOT_EXIST_OBJECT, null, HttpStatusCode.OK);

        }

        //Cập nhật/thêm thông tin phản ứng sau tiêm
        [Route("lich_su_tiem/{ma_doi_tuong}/vacxin/{lich_su_tiem_id}/phan_ung_sau_tiem")]
        [HttpPost]
        [Authorize]
        public async Task<HttpResponseMessage> CapNhatPhanUngSauTiem([FromUri] string ma_doi_tuong, [FromUri] long lich_su_tiem_id, [FromBody] PhanUngSauTiemBO pust)
        {
            try
            {
                // Here the token user id is parsed as long, not decimal as in the insert and
                // update paths, and the facility id from the token is also passed on.
                long NGUOI_DUNG_ID = long.Parse(GetTokenNguoiDungId());
                int COSO_ID = GetTokenCoSoId();
                await Get<NiisLichSuTiemBusiness>().CapNhatPhanUngSauTiem(ma_doi_tuong, lich_su_tiem_id, pust, NGUOI_DUNG_ID, COSO_ID);
                return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK); ;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Xem thông tin khám sàng lọc
        /// </summary>
        /// <param name="ma_doi_tuong"></param>
        /// <param name="lich_su_tiem_id"></param>
        /// <returns></returns>
        [Route("lich_su_tiem/{ma_doi_tuong}/vacxin/{lich_su_tiem_id}/kham_sang_loc")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage XemThongTinKhamSangLoc([FromUri] string ma_doi_tuong, [FromUri] long lich_su_tiem_id)
        {
            try
            {
                long NGUOI_DUNG_ID = long.Parse(GetTokenNguoiDungId());
                int COSO_ID = GetTokenCoSoId();
                // This call is synchronous. The token user and facility ids read above are not
                // passed to it; only the subject code and record id are.
                var result = Get<NiisLichSuTiemBusiness>().XemThongTinKhamSangLoc(ma_doi_tuong, lich_su_tiem_id);
                return InitialResponse(100, NiisResources.SUCCESS, result, HttpStatusCode.OK); ;
            }
            catch (UserFriendlyException ex)
            {
                // A UserFriendlyException message is passed to the client as is; every other
                // exception is replaced by ERROR_SERVER below.
                log.Error(ex.Message, ex);
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        //Xóa lịch sử tiêm dựa trên mã đối tượng
        [Route("lich_su_tiem/{ma_doi_tuong}/vacxin")]
        [HttpDelete]
        [Authorize]
        [PhanQuyenApi("lich_su_tiem/{ma_doi_tuong}/vacxin")]
        public async Task<HttpResponseMessage> XoaLichSuTiem([FromUri] string ma_doi_tuong, decimal lich_su_tiem_id)
        {
            // The value read from the token's user id is stored under the name DOI_TUONG_ID and
            // passed as the third argument of XoaLichSuTiem. The record id comes from the query
            // string, since it is not in the route template.
            decimal DOI_TUONG_ID = decimal.Parse(GetTokenNguoiDungId());
            var _business = Get<NiisLichSuTiemBusiness>();
            try
            {
                await _business.XoaLichSuTiem(ma_doi_tuong, lich_su_tiem_id, DOI_TUONG_ID);
                return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK); ;
            }
            catch (Exception ex)
            {
                // The exception message is returned directly, so business-layer errors such as a
                // missing record reach the client as raw text.
                return InitialResponse(500, ex.Message, null, HttpStatusCode.OK);
            }
        }

        //Kiểm tra lịch sử tiêm vaccine/khang nguyen theo danh sách ma đối tượng
        [Route("lich_su_tiem/kiem_tra_mui_tiem")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("lich_su_tiem/kiem_tra_mui_tiem")]
        public HttpResponseMessage KiemTraMuiTiem(KiemTraMuiTiemModel input)
        {
            // All three required-field checks run before returning, so one request can get up to
            // three messages.
            var messages = new List<string>();

            if (input.DsMaDoiTuong == null || input.DsMaDoiTuong.Length == 0)
                messages.Add(NiisResources.IMMUNIZATION_RECORD_OBJECT_IDS_ARE_REQUIRED);

            // Either a vaccine id or an antigen id is enough; only both being null is an error.
            if (input.VacxinId == null && input.KhangNguyenId == null)
                messages.Add(NiisResources.IMMUNIZATION_RECORD_VACCINE_OR_ANTIGEN_IS_REQUIRED);

            if (input.ThuTuMuiTiem == null)
                messages.Add(NiisResources.IMMUNIZATION_RECORD_DOSE_NUMBER_IS_REQUIRED);

            if (messages.Count > 0)
                return InitialResponse(500, NiisResources.PARAM_INVALID, messages, HttpStatusCode.OK);

            // The whole list of subject codes is checked in one business call, with the given
            // vaccine or antigen and dose number.
            var result = Get<NiisLichSuTiemBusiness>().KiemTraMuiTiem(input.DsMaDoiTuong, input.VacxinId,
                input.KhangNguyenId, input.ThuTuMuiTiem);
            return InitialResponse(100, NiisResources.SUCCESS, result, HttpStatusCode.OK);
        }

        /// <summary>
        /// Shared validator for insert, update and COVID insert. It checks every field in turn,
        /// adds one message per problem, and returns false if any check failed. Later checks never
        /// stop early, so one request can get several messages.
        /// </summary>
        private bool KiemTraTinhHopLichSuTiem(LichSuTiemVacxinBO lichSuTiem, out List<string> messages)
        {
            // The vaccine's COVID field is compared with this value to mark a vaccine as COVID.
            var COVID = 1;
            messages = new List<string>();
            var result = true;
            // Ids of zero or below count as missing. The vaccine lookup just after still runs on
            // the same id.
            if (lichSuTiem.VACXIN_ID <= 0)
            {
                messages.Add(NiisResources.IMMUNIZATION_RECORD_VACCINE_IS_REQUIRED);
                result = false;
            }
            // This always adds the COVID message for a COVID vaccine; ThemLichSuTiemCovid removes
            // that one message to allow such vaccines.
            if (Get<VacXin2Business>().GetVacXinByID(lichSuTiem.VACXIN_ID).COVID == COVID)
            {
                messages.Add(NiisResources.IMMUNIZATION_RECORD_COVID_VACCINE_IS_NOT_ALLOWED);
                result = false;
            }

            // Only statuses 1 through 5 are accepted; any other value, including 0, adds the
            // invalid-status message.
            if (lichSuTiem.TRANG_THAI != 2 && lichSuTiem.TRANG_THAI != 1 && lichSuTiem.TRANG_THAI != 3 && lichSuTiem.TRANG_THAI != 4 && lichSuTiem.TRANG_THAI != 5)
            {
                messages.Add(NiisResources.IMMUNIZATION_RECORD_INVALID_STATUS);
                result = false;
            }

            // Year 1 serves as a marker for "no usable shot date". TryParseExact also sets its out
            // value to DateTime.MinValue, year 1, on failure, so both the missing case and the
            // bad-format case leave the marker that the reaction-date checks test with Year != 1.
            var occurrenceDate = new DateTime(1, 1, 1);
            if (string.IsNullOrWhiteSpace(lichSuTiem.NGAY_TIEM))
            {
                messages.Add(NiisResources.IMMUNIZATION_RECORD_OCCURRENCE_DATE_IS_REQUIRED);
                result = false;
            }
            else
            {
                // The format needs both time and date, as in HH:mm dd/MM/yyyy; a bare date such as
                // dd/MM/yyyy does not parse and gets the format message.
                if (!DateTime.TryParseExact(lichSuTiem.NGAY_TIEM, "HH:mm dd/MM/yyyy", null, DateTimeStyles.None, out occurrenceDate))
                {
                    messages.Add(NiisResources.IMMUNIZATION_RECORD_INVALID_OCCURRENCE_DATE_FORMAT);
                    result = false;
                }
                else if (occurrenceDate.ToString("yyyyMMdd").CompareTo(DateTime.Now.ToString("yyyyMMdd")) > 0)
                {
                    messages.Add(NiisResources.IMMUNIZATION_RECORD_OCCURRENCE_DATE_SHOULD_NOT_BE_AFTER_CURRENT_DATE);
                    result = false;
                }
            }

            //Kiểm tra trước 24h và seo
            if (lichSuTiem.VACXIN_ID == 1)
            { //vaccine BCG
                // For vaccine 1, TRUOC_24H may be null, 0 or 1; any other number is rejected. It
                // is not checked for other vaccines.
                if (lichSuTiem.TRUOC_24H != null && lichSuTiem.TRUOC_24H != 0 && lichSuTiem.TRUOC_24H != 1)
                {
                    messages.Add(NiisResources.IMMUNIZATION_RECORD_BEFORE_24H_VALUE_IS_INVALID);
                    result = false;
                }
            }
            else if (lichSuTiem.VACXIN_ID == 2)
            { //Vaccine Viêm gan B
                // For vaccine 2, SEO follows the same null, 0 or 1 rule; it is not checked for
                // other vaccines.
                if (lichSuTiem.SEO != null && lichSuTiem.SEO != 0 && lichSuTiem.SEO != 1)
                {
                    messages.Add(NiisResources.IMMUNIZATION_RECORD_SCAR_VALUE_IS_INVALID);
                    result = false;
                }
            }

            //Kiểm tra phản ứng sau tiêm
            if (lichSuTiem.PHAN_UNG_SAU_TIEM != null)
            {
                // Reaction type 2 needs PHAN_UNG_THONG_THUONG; type 3 needs PHAN_UNG_NANG; type 4
                // needs PHAN_UNG_KHAC. Type 1 needs no detail block, and any other value is
                // rejected.
                if (lichSuTiem.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG == 2)
                {
                    //Kiểm tra thông tin bắt buộc
                    if (lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG == null)
                    {
                        messages.Add(NiisResources.IMMUNIZATION_RECORD_NORMAL_REACTION_INFORMATION_IS_REQUIRED);
                        result = false;
                    }
                    else
                    {
                        // Only type 2 checks for a blank reaction date first. In types 3 and 4 an
                        // empty date goes straight to TryParseExact and gets the invalid-date
                        // message instead of the required one.
                        if (string.IsNullOrWhiteSpace(lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.NGAY_PHAN_UNG))
                        {
                            messages.Add(NiisResources.IMMUNIZATION_RECORD_REACTION_DATE_IS_REQUIRED);
                            result = false;
                        }
                        else
                        {
                            // Reaction dates use the same HH:mm dd/MM/yyyy format as the shot
                            // date.
                            if (!DateTime.TryParseExact(lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.NGAY_PHAN_UNG, "HH:mm dd/MM/yyyy", null, DateTimeStyles.None, out DateTime reactionDate))
                            {
                                messages.Add(NiisResources.IMMUNIZATION_RECORD_INVALID_REACTION_DATE);
                                result = false;
                            }
                            else
                            {
                                if (reactionDate.ToString("yyyyMMdd").CompareTo(DateTime.Now.ToString("yyyyMMdd")) > 0)
                                {
                                    messages.Add(NiisResources.IMMUNIZATION_RECORD_REACTION_DATE_SHOULD_NOT_BE_AFTER_CURRENT_DATE);
                                    result = false;
                                }
                                else if (occurrenceDate.Year != 1 && reactionDate.ToString("yyyyMMdd").CompareTo(occurrenceDate.ToString("yyyyMMdd")) < 0)
                                {
                                    // The comparison is by day only, so a reaction at 08:00 for a
                                    // shot at 10:00 on the same day passes. When the shot date was
                                    // unusable (year 1), this comparison is skipped.
                                    messages.Add(NiisResources.IMMUNIZATION_RECORD_REACTION_DATE_SHOULD_NOT_BE_BEFORE_OCCURRENCE_DATE);
                                    result = false;
                                }

                                // KET_QUA is checked only when the reaction date parsed, so a bad
                                // date and a missing result give just the date message.
                                if (lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.KET_QUA == null)
                                {
                                    messages.Add(NiisResources.IMMUNIZATION_RECORD_REACTION_RESULT_IS_REQUIRED);
                                    result = false;
                                }
                            }
                        }
                    }
                }
                else if (lichSuTiem.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG == 3)
                {
                    //Kiểm tra thông tin bắt buộc
                    if (lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG == null)
                    {
                        messages.Add(NiisResources.IMMUNIZATION_RECORD_CRITICAL_REACTION_INFORMATION_IS_REQUIRED);
                        result = false;
                    }
                    else
                    {
                        // Severe reactions follow the type-2 date rules, but with no separate
                        // blank-date message.
                        if (!DateTime.TryParseExact(lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGAY_PHAN_UNG, "HH:mm dd/MM/yyyy", null, DateTimeStyles.None, out DateTime reactionDate))
                        {
                            messages.Add(NiisResources.IMMUNIZATION_RECORD_INVALID_REACTION_DATE);
                            result = false;
                        }
                        else
                        {
                            if (reactionDate.ToString("yyyyMMdd").CompareTo(DateTime.Now.ToString("yyyyMMdd")) > 0)
                            {
                                messages.Add(NiisResources.IMMUNIZATION_RECORD_REACTION_DATE_SHOULD_NOT_BE_AFTER_CURRENT_DATE);
                                result = false;
                            }
                            else if (occurrenceDate.Year != 1 && reactionDate.ToString("yyyyMMdd").CompareTo(occurrenceDate.ToString("yyyyMMdd")) < 0)
                            {
                                messages.Add(NiisResources.IMMUNIZATION_RECORD_REACTION_DATE_SHOULD_NOT_BE_BEFORE_OCCURRENCE_DATE);
                                result = false;
                            }

                            if (lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.KET_QUA == null)
                            {
                                messages.Add(NiisResources.IMMUNIZATION_RECORD_REACTION_RESULT_IS_REQUIRED);
                                result = false;
                            }
                        }

                        //Kiểm tra ngày tử vong nếu tình trạng hiện tại là tử vong
                        if (lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI == 3)
                        {
                            // When the current status is 3, a death date is required; the check
                            // runs whether or not the reaction date above was valid.
                            if (!string.IsNullOrWhiteSpace(lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGAY_TU_VONG))
                            {
                                // The death date takes only dd/MM/yyyy, with no time part, unlike
                                // the shot and reaction dates.
                                if (!DateTime.TryParseExact(lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGAY_TU_VONG, "dd/MM/yyyy", null, DateTimeStyles.None, out DateTime deathDate))
                                {
                                    messages.Add(NiisResources.IMMUNIZATION_RECORD_INVALID_DEATH_DATE);
                                    result = false;
                                }
                                else
                                {
                                    // A future death date reuses the invalid-death-date message
                                    // and has no message of its own.
                                    if (deathDate.ToString("yyyyMMdd").CompareTo(DateTime.Now.ToString("yyyyMMdd")) > 0)
                                    {
                                        messages.Add(NiisResources.IMMUNIZATION_RECORD_INVALID_DEATH_DATE);
                                        result = false;
                                    }
                                }
                            }
                            else
                            {
                                messages.Add(NiisResources.IMMUNIZATION_RECORD_DEATH_DATE_REQUIRED);
                                result = false;
                            }
                        }
                    }
                }
                else if (lichSuTiem.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG == 4)
                {
                    //Kiểm tra thông tin bắt buộc
                    if (lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_KHAC == null)
                    {
                        messages.Add(NiisResources.IMMUNIZATION_RECORD_OTHER_REACTION_INFORMATION_IS_REQUIRED);
                        result = false;
                    }
                    else
                    {
                        // Other reactions check only the date and its order against today and the
                        // shot day; no KET_QUA is required for this type.
                        if (!DateTime.TryParseExact(lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_KHAC.NGAY_PHAN_UNG, "HH:mm dd/MM/yyyy", null, DateTimeStyles.None, out DateTime reactionDate))
                        {
                            messages.Add(NiisResources.IMMUNIZATION_RECORD_INVALID_REACTION_DATE);
                            result = false;
                        }
                        else
                        {
                            if (reactionDate.ToString("yyyyMMdd").CompareTo(DateTime.Now.ToString("yyyyMMdd")) > 0)
                            {
                                messages.Add(NiisResources.IMMUNIZATION_RECORD_REACTION_DATE_SHOULD_NOT_BE_AFTER_CURRENT_DATE);
                                result = false;
                            }
                            else if (occurrenceDate.Year != 1 && reactionDate.ToString("yyyyMMdd").CompareTo(occurrenceDate.ToString("yyyyMMdd")) < 0)
                            {
                                messages.Add(NiisResources.IMMUNIZATION_RECORD_REACTION_DATE_SHOULD_NOT_BE_BEFORE_OCCURRENCE_DATE);
                                result = false;
                            }
                        }
                    }
                }
                else if (lichSuTiem.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG != 1)
                {
                    // Type 1 falls through with no further checks; any type other than 1 to 4 adds
                    // the invalid-type message.
                    messages.Add(NiisResources.IMMUNIZATION_RECORD_INVALID_REACTION_TYPE);
                    result = false;
                }
            }

            // False if at least one message was added above; the callers decide from this value or
            // from the message count.
            return result;
        }
    }
}
