/*
 * Exposes HTTP endpoints that create, update, read, search and delete person records and their
 * pregnancy-history entries. It also handles batch intake, lookup and deletion of Covid
 * vaccination registrations. Each action checks its input, collecting readable messages in a list,
 * then obtains a business object through Get<T>() and calls it, using the caller's token for login
 * name, user id and facility. Every reply goes through InitialResponse with HTTP 200, so success
 * or failure travels in the body code: 100 for success, 500 for failure, and 400 or 404 in the
 * Covid delete. The pregnancy rule check KiemTraHopLeLichSuMangThai is shared by the person
 * validator and the pregnancy endpoints.
 */
using Newtonsoft.Json.Linq;
using NiisApiGateway.Common;
using NiisApiGateway.Filters;
using NiisApiGateway.Resources;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Http;
using System.Web.Script.Serialization;
using System.Net;
using System.Net.Http;
using Business.CommonBusiness;
using Business.CommonBusiness.NiisBO;
using Business.Business.NiisBusiness;
using Business.DTO;
using Business.Exceptions;
using Business.Business;
using System.Globalization;
using System.Text.RegularExpressions;
using NiisApiGateway.NiisJobSmsService;
using DoiTuongBO = Business.CommonBusiness.NiisBO.DoiTuongBO;
using DoiTuongCovidBO = Business.CommonBusiness.NiisBO.DoiTuongCovidBO;
using LichSuMangThaiBO = Business.CommonBusiness.NiisBO.LichSuMangThaiBO;

namespace NiisApiGateway.Controllers
{
    /// <summary>
    /// The empty prefix means each action's Route attribute carries its whole path. The class
    /// declares no fields of its own, so nothing is shared between requests here.
    /// </summary>
    [RoutePrefix("")]
    public class DoiTuongController : BaseController
    {
        /// <summary>
        /// Creates a person record in a fixed order: full field validation, then the duplicate
        /// check, then the insert, then registration of phone numbers with the SMS service.
        /// Validation comes first, so the duplicate query never runs on input that already failed.
        /// The reply echoes the posted DoiTuongBO object rather than the DOI_TUONG_2 entity
        /// returned by the insert.
        /// </summary>
        [Route("doi_tuong")]
        [HttpPost]
        [Authorize]
        [PhanQuyenApi("doi_tuong")]
        public HttpResponseMessage ThemMoiDoiTuong([FromBody] DoiTuongBO doiTuongBO)
        {
            try
            {
                List<string> messages = new List<string>();
                if (!KiemTraThongTinDoiTuong(doiTuongBO, messages))
                {
                    // All failed rules come back together as the data payload, so the client sees
                    // every problem in one reply. The body code is 500 while the HTTP status stays
                    // 200.
                    return InitialResponse(500, NiisResources.ERROR_VALIDATION_INPUT, messages, HttpStatusCode.OK);
                }

                //Kiem tra ton tai
                NiisDoiTuongBusiness niisDoiTuongBusiness = Get<NiisDoiTuongBusiness>();

                // When KiemTrungDoiTuong returns true, the request stops before any insert. The
                // message is formatted with the name and CMND taken from the request, not from the
                // matching stored record.
                if (niisDoiTuongBusiness.KiemTrungDoiTuong(doiTuongBO))
                {
                    return InitialResponse(500, string.Format(NiisResources.PATIENT_EXIST_CHILD_WITH_NATIONAL_ID, doiTuongBO.HO_TEN, doiTuongBO.CMND), null, HttpStatusCode.OK);
                }

                // The login name is read only after both checks pass and is handed to ThemMoiTreEm
                // with the validated object.
                string tenDangNhap = GetTokenTenDangNhap();

                // The returned entity supplies DOI_TUONG_2_ID, which the SMS registration below
                // needs, so the insert must complete before that step.
                DOI_TUONG_2 doiTuong = niisDoiTuongBusiness.ThemMoiTreEm(doiTuongBO, tenDangNhap);

                #region Insert SmsService

                //Them moi doi tuong_theo_doi
                try
                {
                    // The SMS registration has its own try so that a failure there is only logged.
                    // The person record is already stored by this point, and the caller still
                    // receives success.
                    NiisSmsServiceClient smsClient = new NiisSmsServiceClient();
                    // Four phone fields are passed in this order: the person's own number, then
                    // the mother's, the father's and the guardian's as the field names read. Empty
                    // values are passed exactly as they arrived.
                    smsClient.ThemMoiDoiTuongTheoDoi(doiTuong.DOI_TUONG_2_ID, doiTuongBO.SO_DIEN_THOAI, doiTuongBO.DIEN_THOAI_ME, doiTuongBO.DIEN_THOAI_BO, doiTuongBO.DIEN_THOAI_NGUOI_BAO_HO);
                }
                catch (Exception ex)
                {
                    // neu them ban ghi theo doi loi -> ghi log loi -> response ket qua
                    log.ErrorFormat("Loi tao ban ghi DOI_TUONG_THEO_DOI. Chi tiet: {0}", ex.Message);
                }

                #endregion
                // Code 100 with the request object is returned whether or not the SMS step
                // succeeded.
                return InitialResponse(100, NiisResources.SUCCESS, doiTuongBO, HttpStatusCode.OK);

            }
            catch (Exception e)
            {
                // Anything thrown outside the SMS block is logged and reported as a generic server
                // error. This includes a parse failure inside validation or an error from the
                // insert.
                log.Error(e);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Validates a person record for both create and update. It never stops early: every
        /// failing rule appends its message and clears result, so one call can return many
        /// messages. It checks name, gender, birth date, caregivers, six address ids and their
        /// digit consistency, and pregnancy entries. Pregnancy entries are passed on to
        /// KiemTraHopLeLichSuMangThai for the detailed rules.
        /// </summary>
        private bool KiemTraThongTinDoiTuong(DoiTuongBO doiTuongBO, List<string> messages)
        {
            //Khai bao thong tin chung
            bool result = true;

            //Kiem tra ho ten
            if (string.IsNullOrWhiteSpace(doiTuongBO.HO_TEN))
            {
                messages.Add(NiisResources.PATIENT_FULLNAME_IS_REQUIRED);
                result = false;
            }

            //Kiem tra gioi tinh > 0 & <= 2
            if (doiTuongBO.GIOI_TINH == null)
            {
                {
                    // A null gender gives only the required message; the range test below is
                    // skipped for it.
                    messages.Add(NiisResources.PATIENT_GENDER_IS_REQUIRED);
                    result = false;
                }
            }
            else if (doiTuongBO.GIOI_TINH != 1 && doiTuongBO.GIOI_TINH != 0 && doiTuongBO.GIOI_TINH != 2)
            {
                // Only 0, 1 and 2 are accepted, so a value of 3 or -1 adds the invalid-gender
                // message.
                messages.Add(NiisResources.PATIENT_INVALID_GENDER);
                result = false;
            }

            // ngay sinh
            if (string.IsNullOrWhiteSpace(doiTuongBO.NGAY_SINH))
            {
                // An empty or whitespace-only birth date is reported as missing. Only a birth date
                // that parses reaches the future-date and caregiver checks.
                messages.Add(NiisResources.PATIENT_BIRTHDATE_IS_REQUIRED);
                result = false;
            }
            else if (!DateTime.TryParseExact(doiTuongBO.NGAY_SINH, "dd/MM/yyyy", null, DateTimeStyles.None, out DateTime ngaySinh))
            {
                // The pattern is fixed at dd/MM/yyyy, so values such as 30/02/2020 or 2020-02-15
                // are reported as invalid.
                messages.Add(NiisResources.PATIENT_INVALID_BIRTHDATE);
                result = false;
            }
            else
            {
                // Kiem tra neu ngay sinh lon hon ngay hien tai -> bao loi validate
                DateTime dateTimeNow = DateTime.Now;
                // Truncating the current time to midnight makes a birth date of today pass,
                // because the parsed date is also at midnight. A birth date of tomorrow fails.
                dateTimeNow = dateTimeNow.Date;
                if (dateTimeNow.CompareTo(ngaySinh) < 0)
                {
                    messages.Add(NiisResources.PATIENT_BIRTHDATE_SHOULD_NOT_BE_AFTER_CURRENT_DATE);
                    result = false;
                }
                else
                {
                    // Age here is only the difference between calendar years. In 2024, a birth
                    // date of 31/12/2012 gives 12 and needs no caregiver, while 01/01/2013 gives
                    // 11 and requires at least one entry in DS_NGUOI_CHAM_SOC.
                    if (DateTime.Now.Year - ngaySinh.Year < 12)
                    {
                        if (doiTuongBO.DS_NGUOI_CHAM_SOC == null || doiTuongBO.DS_NGUOI_CHAM_SOC.Count <= 0)
                        {
                            messages.Add(NiisResources.PATIENT_CAREGIVER_IS_REQUIRED);
                            result = false;
                        }
                    }
                }
            }

            // ho khau tinh
            if (doiTuongBO.HO_KHAU_TINH_ID <= 0)
            {
                // An address id of zero or below counts as missing. Each of the six permanent and
                // temporary levels is checked on its own, so a blank address can add six messages.
                messages.Add(NiisResources.PATIENT_PERMANENT_RESIDENCE_PROVINCE_IS_REQUIRED);
                result = false;
            }

            // ho khau huyen
            if (doiTuongBO.HO_KHAU_HUYEN_ID <= 0)
            {
                messages.Add(NiisResources.PATIENT_PERMANENT_RESIDENCE_DISTRICT_IS_REQUIRED);
                result = false;
            }

            // ho khau xa
            if (doiTuongBO.HO_KHAU_XA_ID <= 0)
            {
                messages.Add(NiisResources.PATIENT_PERMANENT_RESIDENCE_COMMUNE_IS_REQUIRED);
                result = false;
            }

            //tam tru tinh
            if (doiTuongBO.TAM_TRU_TINH_ID <= 0)
            {
                messages.Add(NiisResources.PATIENT_TEMPORARY_RESIDENCE_PROVINCE_IS_REQUIRED);
                result = false;
            }

            //tam tru huyen
            if (doiTuongBO.TAM_TRU_HUYEN_ID <= 0)
            {
                messages.Add(NiisResources.PATIENT_TEMPORARY_RESIDENCE_DISTRICT_IS_REQUIRED);
                result = false;
            }

            //tam tru xa
            if (doiTuongBO.TAM_TRU_XA_ID <= 0)
            {
                messages.Add(NiisResources.PATIENT_TEMPORARY_RESIDENCE_COMMUNE_IS_REQUIRED);
                result = false;
            }

            // Kiem tra address lien quan
            if (doiTuongBO.HO_KHAU_TINH_ID > 0 && doiTuongBO.HO_KHAU_HUYEN_ID > 0 && doiTuongBO.HO_KHAU_XA_ID > 0)
            {
                // The three ids must agree by their digits. With whole-number ids and truncating
                // division, the province must equal the commune over 10000, the district must
                // equal the commune over 100, and the province must equal the district over 100.
                // For example, commune 10203 with district 102 and province 1 passes; the same
                // commune with district 103 fails because 10203 / 100 is 102.
                if ((doiTuongBO.HO_KHAU_XA_ID / 10000) != doiTuongBO.HO_KHAU_TINH_ID
                   || (doiTuongBO.HO_KHAU_XA_ID / 100) != doiTuongBO.HO_KHAU_HUYEN_ID
                   || (doiTuongBO.HO_KHAU_HUYEN_ID / 100) != doiTuongBO.HO_KHAU_TINH_ID)
                {
                    messages.Add(NiisResources.PATIENT_PERMANENT_RESIDENCE_PROVINCE_DISTRICT_COMMUNE_DOES_NOT_MATCH);
                    result = false;
                }
            }

            // The same digit rule is applied to the temporary address, and only when all three of
            // its ids are positive. A missing level therefore yields only the required message
            // above and no mismatch message on top.
            if (doiTuongBO.TAM_TRU_TINH_ID > 0 && doiTuongBO.TAM_TRU_HUYEN_ID > 0 && doiTuongBO.TAM_TRU_XA_ID > 0)
            {
                if ((doiTuongBO.TAM_TRU_XA_ID / 10000) != doiTuongBO.TAM_TRU_TINH_ID
                   || (doiTuongBO.TAM_TRU_XA_ID / 100) != doiTuongBO.TAM_TRU_HUYEN_ID
                   || (doiTuongBO.TAM_TRU_HUYEN_ID / 100) != doiTuongBO.TAM_TRU_TINH_ID)
                {
                    messages.Add(NiisResources.PATIENT_TEMPORARY_RESIDENCE_PROVINCE_DISTRICT_COMMUNE_DOES_NOT_MATCH);
                    result = false;
                }
            }

            // kiem tra lich su mang thai
            if (doiTuongBO.DS_LICH_SU_MANG_THAI != null)
            {
                // Any non-null list, even an empty one, is refused unless gender is 1. Only for
                // gender 1 are the individual entries examined.
                if (doiTuongBO.GIOI_TINH != 1)
                {
                    messages.Add(NiisResources.PATIENT_ONLY_WOMAN_HAS_PREGNANT_HISTORY);
                    result = false;
                }
                else
                {
                    foreach (LichSuMangThaiBO lichSuMangThaiBO in doiTuongBO.DS_LICH_SU_MANG_THAI)
                    {
                        // Each entry's date is read with ParseExact, not TryParseExact. A value
                        // not in dd/MM/yyyy throws here, and the calling action answers with its
                        // generic server error instead of a validation message.
                        DateTime ngayMangThai = DateTime.ParseExact(lichSuMangThaiBO.NGAY_MANG_THAI, "dd/MM/yyyy", null);
                        // Dates are compared as yyyyMMdd strings, whose alphabetical order matches
                        // date order for four-digit years. For example, 20200115 sorts before
                        // 20200201.
                        string dateTimeMangThai = ngayMangThai.ToString("yyyyMMdd");
                        DateTime ngaySinhDoiTuong = DateTime.ParseExact(doiTuongBO.NGAY_SINH, "dd/MM/yyyy", null);
                        if (dateTimeMangThai.CompareTo(ngaySinhDoiTuong.ToString("yyyyMMdd")) < 0)
                        {
                            messages.Add(NiisResources.PATIENT_PREGNANT_DATE_SHOULD_NOT_BEFORE_BIRTHDATE);
                            result = false;
                            // An entry dated before the person's birth skips the detailed check,
                            // so it contributes only this one message.
                            continue;
                        }
                        // The detailed check appends its own messages. It repeats the date-format
                        // rules and also enforces the 12-year minimum age and the delivery-date
                        // rules.
                        if (!KiemTraHopLeLichSuMangThai(doiTuongBO, lichSuMangThaiBO, messages))
                        {
                            result = false;
                            continue;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Updates an existing person record found by MA_DOI_TUONG. Validation is the same as for
        /// creation, but KiemTrungDoiTuong is not called here. A code that matches no record
        /// returns the deleted-or-missing message. After the update, the phone numbers are sent
        /// again to the SMS service.
        /// </summary>
        [Route("doi_tuong")]
        [Authorize]
        [HttpPut]
        [PhanQuyenApi("doi_tuong")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> CapNhatDoiTuong([FromBody] DoiTuongBO doiTuongBO)
        {
            try
            {
                List<string> messages = new List<string>();
                if (!KiemTraThongTinDoiTuong(doiTuongBO, messages))
                {
                    return InitialResponse(500, NiisResources.ERROR_VALIDATION_INPUT, messages, HttpStatusCode.OK);
                }

                // decimal.Parse throws if the token's user id is not numeric, and the catch below
                // turns that into a server error.
                decimal userId = decimal.Parse(GetTokenNguoiDungId());
                string userName = GetTokenTenDangNhap();

                #region Xu ly business
                NiisDoiTuongBusiness doiTuongBusiness = Get<NiisDoiTuongBusiness>();
                // The stored record is fetched before the update, both to confirm it exists and to
                // obtain the DOI_TUONG_2_ID used by the SMS step.
                DOI_TUONG_2 doiTuongExists = await doiTuongBusiness.GetByMaDoiTuong(doiTuongBO.MA_DOI_TUONG);

                if (doiTuongExists != null)
                {
                    // Thuc hien cap nhat thong tin doi tuong.
                    await doiTuongBusiness.CapNhatThongTinTreEm(doiTuongBO, userName);

                    #region Insert SmsService             

                    //Them moi doi tuong_theo_doi
                    try
                    {
                        NiisSmsServiceClient smsClient = new NiisSmsServiceClient();
                        // The id comes from the stored record, not from the request, so the
                        // follow-up is tied to the record that was just updated.
                        smsClient.ThemMoiDoiTuongTheoDoi(doiTuongExists.DOI_TUONG_2_ID, doiTuongBO.SO_DIEN_THOAI, doiTuongBO.DIEN_THOAI_ME, doiTuongBO.DIEN_THOAI_BO, doiTuongBO.DIEN_THOAI_NGUOI_BAO_HO);
                    }
                    catch (Exception ex)
                    {
                        // neu them ban ghi theo doi loi -> ghi log loi -> response ket qua
                        log.ErrorFormat("Loi tao ban ghi DOI_TUONG_THEO_DOI. Chi tiet: {0}", ex.Message);
                    }
                    #endregion
                }
                else
                {
                    // The update call is never made in this branch.
                    return InitialResponse(500, NiisResources.PATIENT_THE_CHILD_WAS_DELETED_OR_DOES_NOT_EXIST, null, HttpStatusCode.OK);
                }
                #endregion

                // Unlike creation, a successful update returns no data.
                return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);

            }
            catch (Exception e)
            {
                log.Error(e);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Returns one person record by its code. Region ids are passed through Tranform before the
        /// birth date is read. Pregnancy history is attached only for gender 1 with a calendar-year
        /// age of at least 12.
        /// </summary>
        [Route("doi_tuong/{ma_doi_tuong}")]
        [Authorize]
        [HttpGet]
        [PhanQuyenApi("doi_tuong/{ma_doi_tuong}")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> XemThongTinChiTietDoiTuong([FromUri] string ma_doi_tuong)
        {
            try
            {
                // Trim runs inside the try. A whitespace-only code gives PARAM_INVALID, and a null
                // code ends in the catch as a server error.
                if (string.IsNullOrEmpty(ma_doi_tuong.Trim()))
                {
                    return InitialResponse(500, NiisResources.PARAM_INVALID, null, HttpStatusCode.OK);
                }

                NiisDoiTuongBusiness doiTuongBusiness = Get<NiisDoiTuongBusiness>();
                // A null result means no record has this code and leads to ERROR_NOT_EXIST_OBJECT.
                DoiTuongBO doiTuong = await doiTuongBusiness.GetDoiTuongByMaDoiTuong(ma_doi_tuong);

                if (doiTuong != null)
                {
                    // Transfrom Region id
                    doiTuong = doiTuongBusiness.Tranform(doiTuong);

                    // The stored birth date must be in dd/MM/yyyy. ParseExact throws otherwise,
                    // and the reply becomes the generic server error.
                    DateTime ngaySinh = DateTime.ParseExact(doiTuong.NGAY_SINH, "dd/MM/yyyy", null);
                    // Nếu giới tính là nữ -> Response về Lịch sử mang thai
                    if (doiTuong.GIOI_TINH == 1 && DateTime.Now.Year - ngaySinh.Year >= 12) // Do tuoi >= 12
                    {
                        // Age is taken by year subtraction: for a birth date of 01/12/2012, the
                        // difference in 2024 is 12, so history is loaded. DOI_TUONG_ID.Value
                        // throws if the record carries no id.
                        doiTuong.DS_LICH_SU_MANG_THAI = await doiTuongBusiness.GetLichSuMangThai(doiTuong.DOI_TUONG_ID.Value);
                    }


                    return InitialResponse(100, NiisResources.SUCCESS, doiTuong, HttpStatusCode.OK);
                }
                else
                {
                    return InitialResponse(500, NiisResources.ERROR_NOT_EXIST_OBJECT, null, HttpStatusCode.OK);
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message, e);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Follows the same lookup flow as the detail endpoint above, but through the Covid
        /// business object. Pregnancy history is attached for every record with gender 1, with no
        /// age condition. Exceptions are answered with a server error and are not logged.
        /// </summary>
        [Route("doi_tuong_tiem_covid/{ma_doi_tuong}")]
        [Authorize]
        [HttpGet]
        public async System.Threading.Tasks.Task<HttpResponseMessage> CovidXemThongTinChiTietDoiTuong([FromUri] string ma_doi_tuong)
        {
            try
            {
                if (string.IsNullOrEmpty(ma_doi_tuong.Trim()))
                {
                    return InitialResponse(500, NiisResources.PARAM_INVALID, null, HttpStatusCode.OK);
                }

                NiisDoiTuongCovidBusiness doiTuongCovidBusiness = Get<NiisDoiTuongCovidBusiness>();
                // The lookup is by the code from the route, and a null result means no matching
                // Covid record.
                DoiTuongCovidBO doiTuongCovid = await doiTuongCovidBusiness.GetDoiTuongByMaDoiTuong(ma_doi_tuong);

                if (doiTuongCovid != null)
                {
                    // Transfrom Region id
                    doiTuongCovid = doiTuongCovidBusiness.Tranform(doiTuongCovid);

                    // Nếu giới tính là nữ -> Response về Lịch sử mang thai
                    if (doiTuongCovid.GIOI_TINH == 1)
                    {
                        doiTuongCovid.DS_LICH_SU_MANG_THAI = await doiTuongCovidBusiness.GetLichSuMangThai(doiTuongCovid.DOI_TUONG_ID.Value);
                    }
                    return InitialResponse(100, NiisResources.SUCCESS, doiTuongCovid, HttpStatusCode.OK);
                }
                else
                {
                    return InitialResponse(500, NiisResources.ERROR_NOT_EXIST_OBJECT, null, HttpStatusCode.OK);
                }
            }
            catch (Exception e)
            {
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        #region Lich su mang thai
        /// <summary>
        /// Lists the pregnancy entries of one person. Only the internal id is resolved first, and
        /// entries are then fetched by that id. An unknown code returns ERROR_NOT_EXIST_OBJECT,
        /// while a null list returns success with null data.
        /// </summary>
        [Route("doi_tuong/{ma_doi_tuong}/lich_su_mang_thai")]
        [Authorize]
        [HttpGet]
        [PhanQuyenApi("doi_tuong/{ma_doi_tuong}/lich_su_mang_thai")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> XemLichSuMangThai([FromUri] string ma_doi_tuong)
        {
            if (string.IsNullOrEmpty(ma_doi_tuong.Trim()))
            {
                return InitialResponse(500, NiisResources.PARAM_INVALID, null, HttpStatusCode.OK);
            }

            #region Business
            NiisDoiTuongBusiness doiTuongBusiness = Get<NiisDoiTuongBusiness>();

            #endregion

            try
            {
                // A null id is how an unknown code is detected here; no full record is loaded.
                decimal? doiTuongId = await doiTuongBusiness.GetDoiTuongIdByMaDoiTuong(ma_doi_tuong);

                if (doiTuongId != null)
                {
                    List<LichSuMangThaiBO> dsLichSuMangThai = await doiTuongBusiness.GetLichSuMangThai(doiTuongId.Value);

                    // Each entry is copied into a new object with six fields, and MA_DOI_TUONG is
                    // filled from the route value. The reply therefore carries the code the caller
                    // used, and any other fields on the fetched entries are dropped.
                    if (dsLichSuMangThai != null)
                    {
                        //Transform ma doi tuong
                        return InitialResponse(100, NiisResources.SUCCESS, dsLichSuMangThai.Select(x => new LichSuMangThaiBO
                        {
                            LICH_SU_MANG_THAI_ID = x.LICH_SU_MANG_THAI_ID,
                            MA_DOI_TUONG = ma_doi_tuong,
                            NGAY_MANG_THAI = x.NGAY_MANG_THAI,
                            NGAY_SINH_EM_BE = x.NGAY_SINH_EM_BE,
                            LAN_MANG_THAI = x.LAN_MANG_THAI,
                            TRANG_THAI = x.TRANG_THAI
                        }).ToList(), HttpStatusCode.OK);
                    }
                    else
                    {
                        return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);
                    }
                }
                else
                {
                    return InitialResponse(500, NiisResources.ERROR_NOT_EXIST_OBJECT, null, HttpStatusCode.OK);
                }
            }
            catch (Exception e)
            {
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Adds one pregnancy entry. The person is looked up by the MA_DOI_TUONG in the body, not
        /// by the route parameter. The order matters: field rules run first, then DOI_TUONG_ID is
        /// copied onto the entry, because the two database checks that follow receive the entry
        /// itself. Only after both checks pass is the row inserted.
        /// </summary>
        [Route("doi_tuong/{ma_doi_tuong}/lich_su_mang_thai")]
        [Authorize]
        [HttpPost]
        [PhanQuyenApi("doi_tuong/{ma_doi_tuong}/lich_su_mang_thai")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> ThemLichSuMangThai([FromUri] string ma_doi_tuong, [FromBody] LichSuMangThaiBO lichSuMangThaiBO)
        {
            // A body without a code is rejected before any token or database access.
            if (string.IsNullOrEmpty(lichSuMangThaiBO.MA_DOI_TUONG))
            {
                return InitialResponse(500, NiisResources.PARAM_INVALID, null, HttpStatusCode.OK);
            }

            #region Business
            try
            {
                List<string> messages = new List<string>();
                NiisDoiTuongBusiness doiTuongBusiness = Get<NiisDoiTuongBusiness>();
                // The token's user id is passed to the insert; a non-numeric id throws into the
                // catch below.
                decimal userId = decimal.Parse(GetTokenNguoiDungId());

                // The full person record is needed because the field rules compare the pregnancy
                // date with the stored birth date.
                DoiTuongBO doiTuongBO = await doiTuongBusiness.GetDoiTuongByMaDoiTuong(lichSuMangThaiBO.MA_DOI_TUONG);

                if (doiTuongBO != null)
                {
                    // Field errors come back as the data payload under PARAM_INVALID, not under
                    // ERROR_VALIDATION_INPUT as in the person endpoints.
                    if (!KiemTraHopLeLichSuMangThai(doiTuongBO, lichSuMangThaiBO, messages))
                    {
                        return InitialResponse(500, NiisResources.PARAM_INVALID, messages, HttpStatusCode.OK);
                    }

                    lichSuMangThaiBO.DOI_TUONG_ID = doiTuongBO.DOI_TUONG_ID;

                    // When KiemTraTrungLanMangThai reports true, the entry is rejected with the
                    // same-dates message and nothing is inserted.
                    if (await doiTuongBusiness.KiemTraTrungLanMangThai(lichSuMangThaiBO) == true)
                    {
                        messages.Add(NiisResources.PATIENT_PREGNANT_DATES_SHOULD_NOT_BE_THE_SAME);
                        return InitialResponse(500, NiisResources.PARAM_INVALID, messages, HttpStatusCode.OK);
                    }

                    // When KiemTraNgayMangThaiGiuaCacLanMangThai reports true, the entry is
                    // rejected with the invalid-dates message.
                    if (await doiTuongBusiness.KiemTraNgayMangThaiGiuaCacLanMangThai(lichSuMangThaiBO) == true)
                    {
                        messages.Add(NiisResources.PATIENT_INVALID_PREGNANT_DATES);
                        return InitialResponse(500, NiisResources.PARAM_INVALID, messages, HttpStatusCode.OK);
                    }

                    // The id returned by the insert is written onto the posted object, which is
                    // then echoed back so the client learns the new id.
                    lichSuMangThaiBO.LICH_SU_MANG_THAI_ID = await doiTuongBusiness.ThemLichSuMangThai(lichSuMangThaiBO, userId);
                    return InitialResponse(100, NiisResources.SUCCESS, lichSuMangThaiBO, HttpStatusCode.OK);
                    
                }
                else
                {
                    return InitialResponse(500, NiisResources.ERROR_NOT_EXIST_OBJECT, null, HttpStatusCode.OK);
                }
            }
            catch (Exception e)
            {
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
            #endregion

        }

        /// <summary>
        /// Updates one pregnancy entry. It uses the same body-code lookup and field rules as the
        /// add endpoint, but skips the two database date checks. Success is recognised only when
        /// CapNhatLichSuMangThai returns exactly 1; 0 or any other value gives the
        /// record-does-not-exist message.
        /// </summary>
        [Route("doi_tuong/{ma_doi_tuong}/lich_su_mang_thai")]
        [Authorize]
        [HttpPut]
        [PhanQuyenApi("doi_tuong/{ma_doi_tuong}/lich_su_mang_thai")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> CapNhatLichSuMangThai([FromUri] string ma_doi_tuong, [FromBody] LichSuMangThaiBO lichSuMangThaiBO)
        {
            if (string.IsNullOrEmpty(lichSuMangThaiBO.MA_DOI_TUONG))
            {
                return InitialResponse(500, NiisResources.PARAM_INVALID, null, HttpStatusCode.OK);
            }
            #region Business
            try
            {
                decimal userId = decimal.Parse(GetTokenNguoiDungId());
                NiisDoiTuongBusiness doiTuongBusiness = Get<NiisDoiTuongBusiness>();

                // As with adding, the body's MA_DOI_TUONG chooses the person, and the route value
                // is not read.
                DoiTuongBO doiTuongBO = await doiTuongBusiness.GetDoiTuongByMaDoiTuong(lichSuMangThaiBO.MA_DOI_TUONG);
                if (doiTuongBO != null)
                {
                    List<string> messages = new List<string>();
                    if (!KiemTraHopLeLichSuMangThai(doiTuongBO, lichSuMangThaiBO, messages))
                    {
                        return InitialResponse(500, NiisResources.PARAM_INVALID, messages, HttpStatusCode.OK);
                    }

                    // The person's id is set on the entry before the update call, so the entry is
                    // matched together with its owner.
                    lichSuMangThaiBO.DOI_TUONG_ID = doiTuongBO.DOI_TUONG_ID;

                    if (await doiTuongBusiness.CapNhatLichSuMangThai(lichSuMangThaiBO, userId) == 1)
                    {
                        return InitialResponse(100, NiisResources.SUCCESS, lichSuMangThaiBO, HttpStatusCode.OK);
                    }
                    else
                    {
                        // In this branch, the message goes in the data position as a single string
                        // rather than a list.
                        return InitialResponse(500, NiisResources.ERROR_VALIDATION_INPUT, NiisResources.PATIENT_PREGNANT_RECORD_DOES_NOT_EXIST, HttpStatusCode.OK);
                    }

                }
                else
                {
                    return InitialResponse(500, NiisResources.ERROR_NOT_EXIST_OBJECT, null, HttpStatusCode.OK);
                }
            }
            catch (Exception e)
            {
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
            #endregion
        }

        /// <summary>
        /// Deletes one pregnancy entry. The check against vaccination history runs first, so an
        /// entry tied to an immunisation record never reaches the delete call.
        /// </summary>
        [Route("doi_tuong/{ma_doi_tuong}/lich_su_mang_thai/{lich_su_mang_thai_id}")]
        [Authorize]
        [HttpDelete]
        [PhanQuyenApi("doi_tuong/{ma_doi_tuong}/lich_su_mang_thai/{lich_su_mang_thai_id}")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> XoaLichSuMangThai([FromUri] string ma_doi_tuong, [FromUri] decimal? lich_su_mang_thai_id)
        {
            // Both route values are required; an empty code or a missing id stops here before the
            // token is read.
            if (string.IsNullOrEmpty(ma_doi_tuong) || lich_su_mang_thai_id == null)
            {
                return InitialResponse(500, NiisResources.PARAM_INVALID, null, HttpStatusCode.OK);
            }

            #region Business
            NiisDoiTuongBusiness doiTuongBusiness = Get<NiisDoiTuongBusiness>();

            try
            {
                decimal userId = decimal.Parse(GetTokenNguoiDungId());
                // Only the internal id is needed, and it is also passed to the link check so that
                // the entry is examined within this person's records.
                decimal? doiTuongId = await doiTuongBusiness.GetDoiTuongIdByMaDoiTuong(ma_doi_tuong);
                if (doiTuongId != null)
                {
                    //Business: Kiem tra lich su mang thai co xoa duoc khong
                    NiisLichSuTiemBusiness lichSuTiemBusiness = Get<NiisLichSuTiemBusiness>();
                    if ((await lichSuTiemBusiness.KiemTraLichSuMangThaiGanVoiLichSuTiem(lich_su_mang_thai_id.Value, doiTuongId.Value)) == true)
                    {
                        return InitialResponse(500, NiisResources.PATIENT_CANNOT_DELETE_THE_PREGNANT_RECORD_THAT_WAS_BE_LINKED_TO_IMMUNIZATION_RECORD, null, HttpStatusCode.OK);
                    }

                    // A positive delete count means success. A count of zero returns body code 100
                    // with the not-exist message, so callers must read the message and not only
                    // the code.
                    if (await doiTuongBusiness.XoaLichSuMangThai(doiTuongId.Value, lich_su_mang_thai_id.Value, userId) > 0)
                    {
                        return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);
                    }
                    else
                    {
                        return InitialResponse(100, NiisResources.PATIENT_PREGNANT_RECORD_DOES_NOT_EXIST, null, HttpStatusCode.OK);
                    }

                }
                else
                {
                    return InitialResponse(500, NiisResources.ERROR_NOT_EXIST_OBJECT, null, HttpStatusCode.OK);
                }


            }
            catch (Exception e)
            {
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
            #endregion
        }

        /// <summary>
        /// Checks one pregnancy entry against the person's birth date. Like the person validator,
        /// it keeps going after a failure and appends one message per broken rule. The pregnancy
        /// date is held in ngayMangThai, which stays at year 1 unless parsing succeeds. The
        /// delivery-date checks use that year to decide whether the order comparison can be made.
        /// </summary>
        private bool KiemTraHopLeLichSuMangThai(DoiTuongBO doiTuongBO, LichSuMangThaiBO lichSuMangThaiBO, List<string> messages)
        {
            bool isValidate = true;
            // The pregnancy number must be between 1 and 10; 0 and 11 each produce their own
            // message.
            if (lichSuMangThaiBO.LAN_MANG_THAI <= 0)
            {
                messages.Add(NiisResources.PATIENT_PREGNANT_NUMBER_SHOULD_BE_GREATER_THAN_ZERO);
                isValidate = false;
            }
            else if (lichSuMangThaiBO.LAN_MANG_THAI > 10)
            {
                messages.Add(NiisResources.PATIENT_PREGNANT_NUMBER_SHOULD_BE_LESS_THAN_TEN);
                isValidate = false;
            }

            // trang thai mang thai
            if (lichSuMangThaiBO.TRANG_THAI == null)
            {
                // A missing status reuses the pregnancy-date-required message. Any value other
                // than 1, 2 or 3 is invalid.
                messages.Add(NiisResources.PATIENT_PREGNANT_DATE_IS_REQUIRED);
                isValidate = false;
            }
            else if (lichSuMangThaiBO.TRANG_THAI != 2 && lichSuMangThaiBO.TRANG_THAI != 3 && lichSuMangThaiBO.TRANG_THAI != 1)
            {
                messages.Add(NiisResources.PATIENT_INVALID_PREGNANT_STATUS);
                isValidate = false;
            }

            //ngay mang thai
            DateTime ngayMangThai = new DateTime(1, 1, 1);
            // A failed TryParseExact also leaves the date at year 1, so after this block year 1
            // means there is no usable pregnancy date.
            if (string.IsNullOrWhiteSpace(lichSuMangThaiBO.NGAY_MANG_THAI))
            {
                messages.Add(NiisResources.PATIENT_PREGNANT_DATE_IS_REQUIRED);
                isValidate = false;
            }
            else if (!DateTime.TryParseExact(lichSuMangThaiBO.NGAY_MANG_THAI, "dd/MM/yyyy", null, DateTimeStyles.None, out ngayMangThai))
            {
                messages.Add(NiisResources.PATIENT_INVALID_PREGNANT_DATE);
                isValidate = false;
            }
            else
            {
                // Kiem tra ngay mang thai lon hon ngay hien tai
                if (ngayMangThai.ToString("yyyyMMdd").CompareTo(DateTime.Now.ToString("yyyyMMdd")) > 0)
                {
                    // A pregnancy date equal to today passes, because this comparison only rejects
                    // dates strictly greater than today.
                    messages.Add(NiisResources.PATIENT_PREGNANT_DATE_SHOULD_NOT_BE_AFTER_CURRENT_DATE);
                    isValidate = false;
                }

                // Kiem tra do tuoi cua nguoi me khi mang thai
                DateTime ngaySinh = DateTime.ParseExact(doiTuongBO.NGAY_SINH, "dd/MM/yyyy", null).AddYears(12);
                // The person must be at least 12 years old on the pregnancy date: a birth date of
                // 15/03/2000 makes 15/03/2012 the earliest accepted date. The birth date is read
                // with ParseExact, so it must already be in dd/MM/yyyy.
                if (ngayMangThai.ToString("yyyyMMdd").CompareTo(ngaySinh.ToString("yyyyMMdd")) < 0)
                {
                    messages.Add(NiisResources.PATIENT_PREGNANT_NOT_ENOUGH_AGE_TO_BE_PREGNANT);
                    isValidate = false;
                }
            }

            //ngay sinh em be
            if (lichSuMangThaiBO.TRANG_THAI == 2 || lichSuMangThaiBO.TRANG_THAI == 3)
            {
                // Statuses 2 and 3 require a delivery date. Status 1 skips every delivery check,
                // even if a delivery date is sent.
                if (string.IsNullOrWhiteSpace(lichSuMangThaiBO.NGAY_SINH_EM_BE))
                {
                    messages.Add(NiisResources.PATIENT_DELIVERY_DATE_IS_REQUIRED);
                    isValidate = false;
                }
                else
                {
                    if (!DateTime.TryParseExact(lichSuMangThaiBO.NGAY_SINH_EM_BE, "dd/MM/yyyy", null, DateTimeStyles.None, out DateTime ngaySinhEmbe))
                    {
                        messages.Add(NiisResources.PATIENT_INVALID_DELIVERY_DATE);
                        isValidate = false;
                    }
                    else
                    {
                        // Kiem tra ngay sinh em be lon hon ngay hien tai
                        if (ngaySinhEmbe.ToString("yyyyMMdd").CompareTo(DateTime.Now.ToString("yyyyMMdd")) > 0)
                        {
                            // A delivery date of today is accepted; only later days fail.
                            messages.Add(NiisResources.PATIENT_DELIVERY_DATE_SHOULD_NOT_BE_AFTER_CURRENT_DATE);
                            isValidate = false;
                        }

                        // Kiem tra ngay sinh em be phai lon hon ngay mang thai
                        if (ngayMangThai.Year != 1)
                        {
                            // This order check runs only when the pregnancy date parsed.
                            // Otherwise, the delivery date is checked against today alone.
                            if (ngaySinhEmbe.ToString("yyyyMMdd").CompareTo(ngayMangThai.ToString("yyyyMMdd")) < 0)
                            {
                                messages.Add(NiisResources.PATIENT_DELIVERY_DATE_SHOULD_NOT_BE_BEFORE_PREGNANT_DATE);
                                isValidate = false;
                            }
                            else
                            {
                                // Status 2 also requires at least 147 days between the two dates.
                                // A pregnancy dated 01/01/2020 makes 27/05/2020 the earliest
                                // accepted delivery date.
                                if (lichSuMangThaiBO.TRANG_THAI == 2)
                                {
                                    // Chi kiem tra khi me sinh non
                                    if (ngaySinhEmbe.ToString("yyyyMMdd").CompareTo(ngayMangThai.AddDays(147).ToString("yyyyMMdd")) < 0) // 21 tuan
                                    {
                                        messages.Add(NiisResources.PATIENT_DELIVERY_DATE_IS_UNREASONABLE);
                                        isValidate = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return isValidate;
        }
        #endregion
        /// <summary>
        /// Deletes a person record by its code. A DoiTuongKhongTonTaiException from the business
        /// call maps to ERROR_NOT_EXIST_OBJECT, while a returned count of zero maps to
        /// ERROR_SERVER.
        /// </summary>
        [Route("doi_tuong/{ma_doi_tuong}")]
        [HttpDelete]
        [Authorize]
        [PhanQuyenApi("doi_tuong/{ma_doi_tuong}")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> XoaThongTinDoiTuong(string ma_doi_tuong)
        {
            // The user id is parsed before the code check and outside the try block.
            decimal userId = decimal.Parse(GetTokenNguoiDungId());

            if (string.IsNullOrEmpty(ma_doi_tuong))
            {
                return InitialResponse(500, NiisResources.PARAM_INVALID, null, HttpStatusCode.OK);
            }

            #region Business
            NiisDoiTuongBusiness doiTuongBusiness = Get<NiisDoiTuongBusiness>();

            try
            {
                // Thuc hien xoa doi tuong theo ma.
                if (await doiTuongBusiness.XoaDoiTuongTheoMa(ma_doi_tuong, userId) > 0)
                {
                    return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);
                }
                else
                {
                    return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
                }
            }
            catch (DoiTuongKhongTonTaiException)
            {
                return InitialResponse(500, NiisResources.ERROR_NOT_EXIST_OBJECT, null, HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
            #endregion
        }

        #region Tim kiem

        /// <summary>
        /// Searches person records using query-string filters. After validation, a caller whose
        /// token has facility type 0 has province, district and commune replaced by those of the
        /// facility. A keyword containing 15 or more digits in a row goes to the database search,
        /// which makes a separate count call. Every other case goes to TimKiemElastic, which
        /// returns a finished paged list.
        /// </summary>
        [Route("doi_tuong/tim_kiem")]
        [HttpGet]
        [PhanQuyenApi("doi_tuong/tim_kiem")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> TimKiem(string keyword, int? loai_dia_chi, int? vung_mien_id, int? tinh_id, int? huyen_id, int? xa_id, short? gioi_tinh, string ngay_sinh_tu_ngay, string ngay_sinh_toi_ngay, short? don_vi_tao, short? dan_toc_id, int page_size, int page_number)
        {
            // The query values are copied into one search object that both the validator and the
            // business calls read.
            DoiTuongSearchBO searchBO = new DoiTuongSearchBO
            {
                Keyword = keyword,
                LoaiDiaChi = loai_dia_chi,
                VungMienId = vung_mien_id,
                TinhId = tinh_id,
                HuyenId = huyen_id,
                XaId = xa_id,
                GioiTinh = gioi_tinh,
                NgaySinhToiNgay = ngay_sinh_toi_ngay,
                NgaySinhTuNgay = ngay_sinh_tu_ngay,
                DonViTao = don_vi_tao,
                DanTocId = dan_toc_id,
                PageNumber = page_number,
                PageSize = page_size
            };
            try
            {
                List<string> messages = new List<string>();
                // Validation runs on the caller's own filters before the facility override, so a
                // facility user must still supply at least one condition.
                if (!KiemTraTinhHopLeThamSoTimKiem(searchBO, messages))
                {
                    return InitialResponse(500, NiisResources.ERROR_VALIDATION_INPUT, messages, HttpStatusCode.OK);
                }

                #region Xử lý
                decimal userId = Convert.ToDecimal(GetTokenNguoiDungId());
                // The facility type decides whether the area override below applies.
                int phanLoaiCoSoId = GetTokenPhanLoaiCoSoId();
                PagedList<DoiTuongBO> dsDoiTuong = new PagedList<DoiTuongBO>();
                NiisDoiTuongBusiness niisDoiTuongBusiness = Get<NiisDoiTuongBusiness>();
                CosotiemchungBusiness cosotiemchungBusiness = Get<CosotiemchungBusiness>();

                // Neu user don vi -> tim kiem theo xa phu trach cua don vi do.
                if (phanLoaiCoSoId == 0)
                {
                    // Only token type 0 takes this path. If the facility is not found, the
                    // caller's filters stay as they were sent.
                    int coSoId = GetTokenCoSoId();
                    COSOTIEMCHUNG cosotiemchung = cosotiemchungBusiness.GetCoSoByCoSoID(coSoId);
                    if (cosotiemchung != null)
                    {
                        // These assignments overwrite any area the caller sent, including a null
                        // district or commune taken from the facility.
                        searchBO.TinhId = (int?)cosotiemchung.TINH_ID;
                        searchBO.HuyenId = cosotiemchung.HUYEN_ID;
                        searchBO.XaId = cosotiemchung.XA_ID;
                    }
                }

                // Cho phep tim kiem theo tu khoa: uu tien nhat -> tong the voi cac dieu kien rang buoc.
                if (!string.IsNullOrWhiteSpace(searchBO.Keyword))
                {
                    // The pattern is not anchored, so it matches anywhere in the text.
                    // '012345678901234' (15 digits) and 'abc123456789012345' go to the database
                    // path, while a 14-digit number goes to TimKiemElastic.
                    Regex regex = new Regex(@"\d{15,}");
                    Match match = regex.Match(keyword);
                    if (match.Success)
                    {
                        // The database path builds the page itself. Rows and total come from two
                        // calls with the same search object, and page size and number are copied
                        // from the request.
                        dsDoiTuong.DataList = await niisDoiTuongBusiness.TimKiem(searchBO, userId);
                        dsDoiTuong.PageSize = searchBO.PageSize;
                        dsDoiTuong.PageNumber = searchBO.PageNumber;
                        dsDoiTuong.TotalItem = await niisDoiTuongBusiness.TimKiemCount(searchBO, userId);
                    }
                    else
                    {
                        // TimKiemElastic supplies the data, the total and the paging values in one
                        // object.
                        dsDoiTuong = niisDoiTuongBusiness.TimKiemElastic(searchBO, userId);
                    }
                }
                else
                {
                    dsDoiTuong = niisDoiTuongBusiness.TimKiemElastic(searchBO, userId);
                }
                #endregion

                return InitialResponse(100, NiisResources.SUCCESS, dsDoiTuong, HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                // Errors are logged and then fall through to the server-error reply after the
                // catch.
                log.Error("Loi tim kiem doi tuong", e);
            }
            return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
        }

        /// <summary>
        /// A posted variant of the search that adds ThonApId and NgungTheoDoi and has no facility
        /// override. A null keyword is treated as empty, so it takes the TimKiemElastic path.
        /// </summary>
        [Route("doi_tuong/tim_kiem")]
        [HttpPost]
        [PhanQuyenApi("doi_tuong/tim_kiem")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> TimKiemNangCao(TimKiemDoiTuongInputDto input)
        {
            DoiTuongSearchBO searchBO = new DoiTuongSearchBO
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
                PageSize = input.PageSize,
                NgungTheoDoi = input.NgungTheoDoi
            };
            try
            {
                List<string> messages = new List<string>();
                // ThonApId and NgungTheoDoi are not among the conditions the validator counts, so
                // a request that sets only those two is rejected as having no condition.
                if (!KiemTraTinhHopLeThamSoTimKiem(searchBO, messages))
                {
                    return InitialResponse(500, NiisResources.ERROR_VALIDATION_INPUT, messages, HttpStatusCode.OK);
                }

                #region Xử lý
                decimal userId = Convert.ToDecimal(GetTokenNguoiDungId());
                PagedList<DoiTuongBO> dsDoiTuong = new PagedList<DoiTuongBO>();
                NiisDoiTuongBusiness niisDoiTuongBusiness = Get<NiisDoiTuongBusiness>();

                Regex regex = new Regex(@"\d{15,}");
                // The same 15-digit rule as the GET search picks between the database path and
                // TimKiemElastic.
                Match match = regex.Match(input.TuKhoa ?? string.Empty);
                if (match.Success)
                {
                    dsDoiTuong.DataList = await niisDoiTuongBusiness.TimKiem(searchBO, userId);
                    dsDoiTuong.PageSize = searchBO.PageSize;
                    dsDoiTuong.PageNumber = searchBO.PageNumber;
                    dsDoiTuong.TotalItem = await niisDoiTuongBusiness.TimKiemCount(searchBO, userId);
                }
                else
                {
                    dsDoiTuong = niisDoiTuongBusiness.TimKiemElastic(searchBO, userId);
                }

                #endregion

                return InitialResponse(100, NiisResources.SUCCESS, dsDoiTuong, HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                log.Error("Loi tim kiem doi tuong", e);
            }
            return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
        }

        /// <summary>
        /// Kiem tra API tim kiem doi tuong
        /// </summary>
        /// <param name="searchBO"></param>
        /// <param name="messages"></param>
        /// <returns></returns>
        private bool KiemTraTinhHopLeThamSoTimKiem(DoiTuongSearchBO searchBO, List<string> messages)
        {
            // When at least one filter is present, every remaining rule runs: both dates must be
            // in dd/MM/yyyy, the page size must be at most 100, and the page number must be at
            // least 1. Page sizes of zero or below are not checked here.
            bool isValidate = true;
            #region Tim kiem
            if (string.IsNullOrWhiteSpace(searchBO.Keyword)
                && searchBO.LoaiDiaChi == null
                && searchBO.VungMienId == null
                && searchBO.TinhId == null
                && searchBO.HuyenId == null
                && searchBO.XaId == null
                && searchBO.GioiTinh == null
                && string.IsNullOrEmpty(searchBO.NgaySinhTuNgay)
                && string.IsNullOrEmpty(searchBO.NgaySinhToiNgay)
                && searchBO.DonViTao == null
                && searchBO.DanTocId == null
                )
            {
                messages.Add(NiisResources.PATIENT_YOU_SHOULD_PROVIDE_AT_LEAST_ONE_SEARCH_CONDITION);
                // Returning at once means that, with no filter at all, date and paging problems
                // are not reported; the single message is the only one.
                return false;
            }

            //Kiem tra ngay sinh tu ngay 
            if (!string.IsNullOrEmpty(searchBO.NgaySinhTuNgay) && !DateTime.TryParseExact(searchBO.NgaySinhTuNgay, "dd/MM/yyyy", null, DateTimeStyles.None, out DateTime ngaySinhTuNgay))
            {
                messages.Add(NiisResources.PATIENT_INVALID_BIRTHDATE_FROM);
                isValidate = false;
            }

            //Kiem tra ngay sinh den ngay
            if (!string.IsNullOrEmpty(searchBO.NgaySinhToiNgay) && !DateTime.TryParseExact(searchBO.NgaySinhToiNgay, "dd/MM/yyyy", null, DateTimeStyles.None, out DateTime ngaySinhToiNgay))
            {
                messages.Add(NiisResources.PATIENT_INVALID_BIRTHDATE_TO);
                isValidate = false;
            }

            // Page Size khong duoc lon hon 100
            if (searchBO.PageSize > 100)
            {
                messages.Add(NiisResources.PATIENT_PAGE_SIZE_SHOULD_NOT_BE_GREATER_THAN_100);
                isValidate = false;
            }

            // Page Number phai lon hon 0
            if (searchBO.PageNumber <= 0)
            {
                messages.Add(NiisResources.PATIENT_INVALID_PAGE_NUMBER);
                isValidate = false;
            }

            #endregion
            return isValidate;
        }

        #endregion

        #region API dong bo du lieu
        /// <summary>
        /// Returns one page of the records that GetDoiTuongByNguoiTao yields for the caller's user
        /// id. Each record is passed through Tranform and, for gender 1, given its pregnancy
        /// history. Page number 0 is accepted, and page size may be anywhere from 0 to 100; any
        /// other value gets an invalid-parameter reply with a literal message.
        /// </summary>
        [HttpGet]
        [Route("doi_tuong/dong_bo")]
        [Authorize]
        [PhanQuyenApi("doi_tuong/dong_bo")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> DongBoDuLieu(int page_number, int page_size)
        {
            if (page_number < 0 || page_size < 0 || page_size > 100)
            {
                return InitialResponse(500, "Tham số không hợp lệ", null, HttpStatusCode.OK);
            }

            decimal userId = decimal.Parse(GetTokenNguoiDungId());
            NiisDoiTuongBusiness doiTuongBusiness = Get<NiisDoiTuongBusiness>();

            // The business call takes page size before page number, the reverse of this action's
            // parameter order.
            List<DoiTuongBO> dsDoiTuong = await doiTuongBusiness.GetDoiTuongByNguoiTao(userId, page_size, page_number);

            if (dsDoiTuong != null)
            {
                List<DoiTuongBO> doiTuongResult = new List<DoiTuongBO>();
                // Pregnancy lookups are awaited one after another, so a page with many gender-1
                // records makes that many extra calls in sequence.
                foreach (DoiTuongBO item in dsDoiTuong)
                {
                    DoiTuongBO transformedDoiTuong = doiTuongBusiness.Tranform(item);
                    if (transformedDoiTuong.GIOI_TINH == 1)
                    {
                        transformedDoiTuong.DS_LICH_SU_MANG_THAI = await doiTuongBusiness.GetLichSuMangThai(transformedDoiTuong.DOI_TUONG_ID.Value);
                    }
                    doiTuongResult.Add(transformedDoiTuong);
                }
                return InitialResponse(100, NiisResources.SUCCESS, doiTuongResult, HttpStatusCode.OK);
            }
            else
            {
                // A null list from the business call is reported as success with null data.
                return InitialResponse(100, NiisResources.SUCCESS, null, HttpStatusCode.OK);

            }

        }

        #endregion

        #region Covid portal
        /// <summary>
        /// Accepts a batch of Covid registrations. The validator returns the usable records and
        /// adds one 400 entry to lstObj for each rejected record. The usable records are then saved
        /// in a single call. Result entries are keyed by DAT_TIEM_ID, and the reply code is 100
        /// even when every record failed, so clients must read each STATUS.
        /// </summary>
        [Route("doi_tuong_tiem_covid/portal/danh_sach")]
        [HttpPost]
        [Authorize]
        public HttpResponseMessage ThemMoiDanhSachDoiTuongTiemCovidPortal(List<DoiTuongCovidPortalInput> dsDoiTuongCovidPortal)
        {
            try
            {
                DoiTuong2CovidBusiness doituong2covidBusiness = Get<DoiTuong2CovidBusiness>();
                List<object> lstObj = new List<object>();

                // After this call, lstObj already holds the rejections, and the result list holds
                // converted records ready for saving.
                List<DoiTuongCovidBO> dsDoiTuongPortalBO = ValidateThongTinDoiTuongCovidPortal(dsDoiTuongCovidPortal, ref lstObj);

                string tenDangNhap = GetTokenTenDangNhap();

                List<DOI_TUONG_2_COVID> dsInsert = new List<DOI_TUONG_2_COVID>();

                // An empty valid list skips the save and leaves dsInsert empty; the loops below
                // then have nothing to add.
                if (dsDoiTuongPortalBO.Count > 0)
                {
                    dsInsert = doituong2covidBusiness.SaveDsDoiTiemCovidApi(dsDoiTuongPortalBO, tenDangNhap);
                }

                // Success is judged for the batch as a whole. Any inserted row marks every valid
                // record 201, and no inserted rows mark every valid record 500.
                if (dsInsert.Count > 0)
                {
                    foreach (DoiTuongCovidBO doiTuong in dsDoiTuongPortalBO)
                    {
                        lstObj.Add(new
                        {
                            DAT_TIEM_ID = doiTuong.DAT_TIEM_ID,
                            MESSAGES = new List<string> { "Thêm đối tượng thành công" },
                            STATUS = (int)HttpStatusCode.Created
                        });
                    }
                }
                else
                {
                    foreach (DoiTuongCovidBO doiTuong in dsDoiTuongPortalBO)
                    {
                        lstObj.Add(new
                        {
                            DAT_TIEM_ID = doiTuong.DAT_TIEM_ID,
                            MESSAGES = new List<string> { "Thêm đối tượng không thành công" },
                            STATUS = (int)HttpStatusCode.InternalServerError
                        });
                    }
                }
                // Both the request and the response are serialised into the info log on every
                // successful pass.
                log.Info(string.Format("api-portal body: {0}, response: {1}", new JavaScriptSerializer().Serialize(dsDoiTuongCovidPortal), new JavaScriptSerializer().Serialize(lstObj)));
                return InitialResponse(100, NiisResources.SUCCESS, lstObj, HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                log.Error(e);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }
        #endregion

        #region Them moi doi tuong dat tiem covid
        /// <summary>
        /// Accepts a batch of Covid booking entries. Entries that fail validation get a 400 result.
        /// The rest go to SaveDsDoiTuongTiemCovidTelecare in one call, even when that list is
        /// empty, and its single boolean decides 201 or 500 for all of them. Entries are identified
        /// by name and phone joined with ' - '.
        /// </summary>
        [Route("doi_tuong_tiem_covid/dat_tiem/danh_sach")]
        [HttpPost]
        [Authorize]
        public HttpResponseMessage ThemMoiDanhSachDoiTuongDatTiemCovid(List<DoiTuongDatTiemCovidInput> lstDoiTuongCovidBO)
        {
            try
            {
                List<object> lstObj = new List<object>();
                List<DoiTuongDatTiemCovidInput> dsDoiTuongValidated = ValidateThongTinDoiTuongDatTiemCovid(lstDoiTuongCovidBO, ref lstObj);
                DoiTuong2CovidBusiness doituong2covidBusiness = Get<DoiTuong2CovidBusiness>();

                // The validated entries are passed on exactly as received, with their region codes
                // unchanged.
                bool isSuccess = doituong2covidBusiness.SaveDsDoiTuongTiemCovidTelecare(dsDoiTuongValidated);

                if (isSuccess)
                {
                    foreach (var doituong in dsDoiTuongValidated)
                    {
                        lstObj.Add(new
                        {
                            HO_TEN = doituong.HO_TEN + " - " + doituong.SO_DIEN_THOAI,
                            STATUS = (int)HttpStatusCode.Created,
                            MESSAGES = new List<string> { "Thành công" }
                        });
                    }
                }
                else
                {
                    foreach (var doituong in dsDoiTuongValidated)
                    {
                        lstObj.Add(new
                        {
                            HO_TEN = doituong.HO_TEN + " - " + doituong.SO_DIEN_THOAI,
                            STATUS = (int)HttpStatusCode.InternalServerError,
                            MESSAGES = new List<string> { "Không thành công" }
                        });
                    }
                }
                return InitialResponse(100, NiisResources.SUCCESS, lstObj, HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Validates booking entries against reference data that is loaded in full on every call.
        /// Provinces, districts and communes are keyed by GSO_ID, vaccines by lower-cased trimmed
        /// name, and facilities by upper-cased trimmed MA_CSKCB. Only whether a key is present is
        /// tested, and valid entries are returned unchanged. Each failed entry is appended to the
        /// caller's lstObj with status 400 and its messages.
        /// </summary>
        private List<DoiTuongDatTiemCovidInput> ValidateThongTinDoiTuongDatTiemCovid(List<DoiTuongDatTiemCovidInput> lstDoiTuong, ref List<object> lstObj)
        {
            List<DoiTuongDatTiemCovidInput> result = new List<DoiTuongDatTiemCovidInput>();

            TinhBusiness tinhBusiness = Get<TinhBusiness>();
            HuyenBusiness huyenBusiness = Get<HuyenBusiness>();
            XaBusiness xaBusiness = Get<XaBusiness>();
            VacXin2Business vacXinBusiness = Get<VacXin2Business>();
            CosotiemchungBusiness csTiemChungBusiness = Get<CosotiemchungBusiness>();

            Dictionary<string, string> tinhDictionary = new Dictionary<string, string>();
            Dictionary<string, string> huyenDictionary = new Dictionary<string, string>();
            Dictionary<string, string> xaDictionary = new Dictionary<string, string>();
            Dictionary<string, int> vacdictionary = new Dictionary<string, int>();
            Dictionary<string, string> csTiemChung = new Dictionary<string, string>();

            List<TINH> dsTinh = tinhBusiness.GetDsTatCaTinh();
            List<HUYEN> dsHuyen = huyenBusiness.GetAllHuyen();
            List<XA> dsXa = xaBusiness.GetAllXa();
            List<VACXIN_2> dsVacxin = vacXinBusiness.GetAllVacXin();
            List<COSOTIEMCHUNG> dsCsTiemChung = csTiemChungBusiness.GetAllCoSoXa();

            foreach (var tinh in dsTinh)
            {
                // Blank GSO_IDs are skipped, and the first row with a given code wins, so a code
                // repeated in the table does not make Dictionary.Add throw.
                string key = tinh.GSO_ID;
                if (!string.IsNullOrWhiteSpace(key))
                {
                    if (!tinhDictionary.ContainsKey(key))
                    {
                        tinhDictionary.Add(key, tinh.TINH_ID.ToString());
                    }
                }
            }

            foreach (var huyen in dsHuyen)
            {
                string key = huyen.GSO_ID;
                if (!string.IsNullOrWhiteSpace(key))
                {
                    if (!huyenDictionary.ContainsKey(key))
                    {
                        huyenDictionary.Add(key, huyen.HUYEN_ID.ToString());
                    }
                }
            }

            foreach (var xa in dsXa)
            {
                string key = xa.GSO_ID;
                if (!string.IsNullOrWhiteSpace(key))
                {
                    if (!xaDictionary.ContainsKey(key))
                    {
                        xaDictionary.Add(key, xa.XA_ID.ToString());
                    }
                }
            }

            foreach (var vacxin in dsVacxin)
            {
                // Vaccine names are lower-cased and trimmed on both sides of the lookup, so ' Abc
                // ' in a request matches 'abc' in the table.
                string key = vacxin.TEN_VACXIN.ToLower().Trim();
                if (!string.IsNullOrWhiteSpace(key))
                {
                    if (!vacdictionary.ContainsKey(key))
                    {
                        vacdictionary.Add(key, vacxin.VACXIN_ID);
                    }
                }
            }

            foreach (var csTiemChungItem in dsCsTiemChung)
            {
                string key = csTiemChungItem.MA_CSKCB.ToUpper().Trim();
                if (!string.IsNullOrWhiteSpace(key))
                {
                    if (!csTiemChung.ContainsKey(key))
                    {
                        // The stored value joins COSO_ID and PHANLOAI with a hyphen, for example
                        // 12-3.
                        string value = (csTiemChungItem.COSO_ID.ToString() + "-" + csTiemChungItem.PHANLOAI.ToString());
                        csTiemChung.Add(key, value);
                    }
                }
            }

            foreach (var doiTuong in lstDoiTuong)
            {
                List<string> lstMessages = new List<string>();
                bool isValid = true;
                if (string.IsNullOrWhiteSpace(doiTuong.HO_TEN))
                {
                    lstMessages.Add("Trường Họ và tên không được để trống.");
                    isValid = false;
                }

                if (string.IsNullOrWhiteSpace(doiTuong.NGAY_SINH))
                {
                    lstMessages.Add("Trường ngày sinh không được để trống.");
                    isValid = false;
                }
                else if (!DateTime.TryParseExact(doiTuong.NGAY_SINH, "yyyyMMdd", null, DateTimeStyles.None, out DateTime ngaySinh))
                {
                    // Booking dates use yyyyMMdd, unlike the dd/MM/yyyy used by the person
                    // endpoints: 19900215 parses, and 15/02/1990 does not.
                    lstMessages.Add("Trường ngày sinh không đúng định dạng yyyyMMdd");
                    isValid = false;
                }

                if (doiTuong.GIOI_TINH < 0 || doiTuong.GIOI_TINH > 2)
                {
                    lstMessages.Add("Trường giới tính chỉ nhận giá trị 0,1,2");
                    isValid = false;
                }

                if (string.IsNullOrWhiteSpace(doiTuong.SO_DIEN_THOAI))
                {
                    lstMessages.Add("Trường số điện thoại không được để trống.");
                    isValid = false;
                }

                // The vaccine name is optional but must be known when present. The facility check
                // is in the else branch, so it runs only when the vaccine passes. An unknown
                // vaccine reports only that problem. A blank vaccine with a null facility code
                // becomes an empty key, which is never stored, so the entry is rejected.
                if (!string.IsNullOrWhiteSpace(doiTuong.TEN_VACXIN) && !vacdictionary.ContainsKey(doiTuong.TEN_VACXIN.ToLower().Trim()))
                {
                    lstMessages.Add("Trường tên vacxin không tồn tại trong hệ thống.");
                    isValid = false;
                }
                else if (!csTiemChung.ContainsKey((doiTuong.MA_COSO_DUYET ?? string.Empty).ToUpper().Trim()))
                {
                    lstMessages.Add("Trường mã cơ sở duyệt không tồn tại trong hệ thống.");
                    isValid = false;
                }

                if (string.IsNullOrWhiteSpace(doiTuong.XA_DANG_KY_ID))
                {
                    lstMessages.Add("Trường xã đăng kí không được để trống.");
                    isValid = false;
                }
                else if (!xaDictionary.ContainsKey(doiTuong.XA_DANG_KY_ID))
                {
                    // Region codes are looked up here without trimming, so a code with surrounding
                    // spaces is not found. Province, district and commune are each checked only
                    // for existence, not against each other.
                    lstMessages.Add("Trường xã đăng kí không tồn tại trong hệ thống.");
                    isValid = false;
                }

                if (string.IsNullOrWhiteSpace(doiTuong.HUYEN_DANG_KY_ID))
                {
                    lstMessages.Add("Trường huyện đăng kí không được để trống.");
                    isValid = false;
                }
                else if (!huyenDictionary.ContainsKey(doiTuong.HUYEN_DANG_KY_ID))
                {
                    lstMessages.Add("Trường huyện đăng kí không tồn tại trong hệ thống.");
                    isValid = false;
                }

                if (string.IsNullOrWhiteSpace(doiTuong.TINH_DANG_KY_ID))
                {
                    lstMessages.Add("Trường tỉnh đăng kí không được để trống.");
                    isValid = false;
                }
                else if (!tinhDictionary.ContainsKey(doiTuong.TINH_DANG_KY_ID))
                {
                    lstMessages.Add("Trường tỉnh đăng kí không tồn tại trong hệ thống.");
                    isValid = false;
                }

                if (!string.IsNullOrWhiteSpace(doiTuong.NGAY_DANG_KY_TIEM))
                {
                    // The booking date is optional; only a value that is present must parse as
                    // yyyyMMdd.
                    if (!DateTime.TryParseExact(doiTuong.NGAY_DANG_KY_TIEM, "yyyyMMdd", null, DateTimeStyles.None, out DateTime ngaySinhTiem))
                    {
                        lstMessages.Add("Trường ngày đăng ký tiêm không đúng định dạng yyyyMMdd");
                        isValid = false;
                    }
                }

                // The status must be 0, 1 or 2, the same range used for gender above.
                if (doiTuong.TRANG_THAI < 0 || doiTuong.TRANG_THAI > 2)
                {
                    lstMessages.Add("Trường trạng thái chỉ nhận giá trị 0,1,2");
                    isValid = false;
                }

                // Valid entries bypass the result object, so at this stage only rejected entries
                // appear in lstObj.
                if (isValid)
                {
                    result.Add(doiTuong);
                    continue;
                }

                lstObj.Add(new
                {
                    HO_TEN = doiTuong.HO_TEN + " - " + doiTuong.SO_DIEN_THOAI,
                    STATUS = (int)HttpStatusCode.BadRequest,
                    MESSAGES = lstMessages
                });

            }
            return result;
        }
        #endregion

        #region TIEM COVID INPUT PORTAL VALIDATE
        /// <summary>
        /// Validates portal registrations and converts each valid one into a DoiTuongCovidBO ready
        /// for saving. The reference maps here hold int ids: provinces, districts and communes by
        /// GSO_ID, and facilities by MA_CSKCB. Only after every field rule passes does it query the
        /// database for duplicates. A match turns the record into a rejection that lists the
        /// matched records.
        /// </summary>
        private List<DoiTuongCovidBO> ValidateThongTinDoiTuongCovidPortal(List<DoiTuongCovidPortalInput> lstDoiTuong, ref List<object> lstObj)
        {
            List<DoiTuongCovidBO> result = new List<DoiTuongCovidBO>();
            // This pattern allows an empty string, but the length check that runs first makes an
            // empty phone impossible, so it only rules out non-digits.
            Regex digitsOnly = new Regex(@"^[0-9]*$");
            Regex lettersAndDigitOnly = new Regex(@"^[a-zA-Z0-9]+$");

            TinhBusiness tinhBusiness = Get<TinhBusiness>();
            HuyenBusiness huyenBusiness = Get<HuyenBusiness>();
            XaBusiness xaBusiness = Get<XaBusiness>();
            CosotiemchungBusiness csTiemChungBusiness = Get<CosotiemchungBusiness>();
            DoiTuong2Business doiTuong2Business = Get<DoiTuong2Business>();
            DoiTuong2CovidBusiness doiTuong2CovidBusiness = Get<DoiTuong2CovidBusiness>();

            Dictionary<string, int> tinhDictionary = new Dictionary<string, int>();
            Dictionary<string, int> huyenDictionary = new Dictionary<string, int>();
            Dictionary<string, int> xaDictionary = new Dictionary<string, int>();
            Dictionary<string, int> csTiemChung = new Dictionary<string, int>();

            // Reference tables are loaded on every call, before any entry is examined.
            List<TINH> dsTinh = tinhBusiness.GetDsTatCaTinh();
            List<HUYEN> dsHuyen = huyenBusiness.GetAllHuyen();
            List<XA> dsXa = xaBusiness.GetAllXa();
            List<COSOTIEMCHUNG> dsCsTiemChung = csTiemChungBusiness.GetAllCoSoXa();

            foreach (var tinh in dsTinh)
            {
                string key = tinh.GSO_ID;
                if (!string.IsNullOrWhiteSpace(key))
                {
                    if (!tinhDictionary.ContainsKey(key))
                    {
                        tinhDictionary.Add(key, (int)tinh.TINH_ID);
                    }
                }
            }

            foreach (var huyen in dsHuyen)
            {
                string key = huyen.GSO_ID;
                if (!string.IsNullOrWhiteSpace(key))
                {
                    if (!huyenDictionary.ContainsKey(key))
                    {
                        huyenDictionary.Add(key, (int)huyen.HUYEN_ID);
                    }
                }
            }

            foreach (var xa in dsXa)
            {
                string key = xa.GSO_ID;
                if (!string.IsNullOrWhiteSpace(key))
                {
                    if (!xaDictionary.ContainsKey(key))
                    {
                        xaDictionary.Add(key, (int)xa.XA_ID);
                    }
                }
            }

            foreach (var csTiemChungItem in dsCsTiemChung)
            {
                string key = csTiemChungItem.MA_CSKCB.ToUpper().Trim();
                if (!string.IsNullOrWhiteSpace(key))
                {
                    if (!csTiemChung.ContainsKey(key))
                    {
                        csTiemChung.Add(key, csTiemChungItem.COSO_ID);
                    }
                }
            }

            foreach (var doiTuong in lstDoiTuong)
            {
                List<string> lstMessages = new List<string>();
                bool isValid = true;

                // DAT_TIEM_ID is required because it is the key under which every result for this
                // entry is reported.
                if (string.IsNullOrWhiteSpace(doiTuong.DAT_TIEM_ID))
                {
                    lstMessages.Add("Trường đặt tiêm id không được để trống.");
                    isValid = false;
                }

                if (string.IsNullOrWhiteSpace(doiTuong.HO_TEN))
                {
                    lstMessages.Add("Trường Họ và tên không được để trống.");
                    isValid = false;
                }

                if (string.IsNullOrWhiteSpace(doiTuong.NGAY_SINH))
                {
                    lstMessages.Add("Trường ngày sinh không được để trống.");
                    isValid = false;
                }
                else if (!DateTime.TryParseExact(doiTuong.NGAY_SINH, "yyyyMMdd", null, DateTimeStyles.None, out DateTime ngaySinh))
                {
                    lstMessages.Add("Trường ngày sinh không đúng định dạng yyyyMMdd");
                    isValid = false;
                }
                else
                {
                    // The date is parsed a second time to check its range: years before 1900 and
                    // moments after now fail. Because the parsed value is at midnight, a birth
                    // date of today passes.
                    if (DateTime.TryParseExact(doiTuong.NGAY_SINH, "yyyyMMdd", null, DateTimeStyles.None, out DateTime ngaySinhInput))
                    {
                        if (ngaySinhInput.Year < 1900 || DateTime.Compare(ngaySinhInput, DateTime.Now) > 0)
                        {
                            lstMessages.Add("Năm sinh không nhỏ hơn 1900 và không lớn hơn ngày hiện tại");
                            isValid = false;
                        }
                    }
                }

                // Gender is nullable here and required; 0, 1 and 2 are the only accepted values.
                if (doiTuong.GIOI_TINH == null)
                {
                    lstMessages.Add("Trường giới tính không được để trống");
                    isValid = false;
                }
                else if (doiTuong.GIOI_TINH < 0 || doiTuong.GIOI_TINH > 2)
                {
                    lstMessages.Add("Trường giới tính chỉ nhận giá trị 0,1,2");
                    isValid = false;
                }

                if (doiTuong.MA_NHOM_TUONG_UU_TIEN == null)
                {
                    lstMessages.Add("Trường mã nhóm đối tượng ưu tiên không được để trống");
                    isValid = false;
                }
                else if (doiTuong.MA_NHOM_TUONG_UU_TIEN < 1 || doiTuong.MA_NHOM_TUONG_UU_TIEN > 10)
                {
                    lstMessages.Add("Trường mã nhóm đối tượng ưu tiên chỉ nhận giá trị 1-10");
                    isValid = false;
                }

                if (string.IsNullOrWhiteSpace(doiTuong.SO_DIEN_THOAI))
                {
                    lstMessages.Add("Trường số điện thoại không được để trống.");
                    isValid = false;
                }
                else
                {
                    // Phone length from 10 to 20 is checked first, and only then are non-digit
                    // characters reported. A 9-character value containing letters therefore gives
                    // only the length message.
                    if (doiTuong.SO_DIEN_THOAI.Length < 10 || doiTuong.SO_DIEN_THOAI.Length > 20)
                    {
                        lstMessages.Add("Trường số điện thoại gồm 10-20 kí tự.");
                        isValid = false;
                    }
                    else if (!digitsOnly.IsMatch(doiTuong.SO_DIEN_THOAI))
                    {
                        lstMessages.Add("Trường số điện thoại chỉ gồm các số 0-9");
                        isValid = false;
                    }
                }

                if (!string.IsNullOrWhiteSpace(doiTuong.CMND))
                {
                    // CMND is optional. When present, it must be 8, 9 or 12 characters, and all of
                    // them digits.
                    if (doiTuong.CMND.Length != 8 && doiTuong.CMND.Length != 9 && doiTuong.CMND.Length != 12)
                    {
                        lstMessages.Add("Trường CMND chỉ có 8,9 hoặc 12 kí tự.");
                        isValid = false;
                    }
                    else if (!digitsOnly.IsMatch(doiTuong.CMND))
                    {
                        lstMessages.Add("Trường CMND chỉ gồm các kí tự 0-9");
                        isValid = false;
                    }
                }

                if (!string.IsNullOrWhiteSpace(doiTuong.THE_BHYT))
                {
                    // The insurance card is optional. When present, it must be 10 or 15
                    // characters, all ASCII letters or digits.
                    if (doiTuong.THE_BHYT.Length != 10 && doiTuong.THE_BHYT.Length != 15)
                    {
                        lstMessages.Add("Trường thẻ BHYT chỉ có 10 hoặc 15 kí tự.");
                        isValid = false;
                    }
                    else if (!lettersAndDigitOnly.IsMatch(doiTuong.THE_BHYT))
                    {
                        lstMessages.Add("Trường BHYT chỉ gồm các kí tự a-z A-Z 0-9");
                        isValid = false;
                    }
                }

                // The facility code is required here, unlike in the booking validator, and is
                // matched after upper-casing and trimming.
                if (string.IsNullOrWhiteSpace(doiTuong.MA_COSO_DUYET))
                {
                    lstMessages.Add("Trường mã cơ sở duyệt không được để trống.");
                    isValid = false;
                }
                else if (!csTiemChung.ContainsKey(doiTuong.MA_COSO_DUYET.ToUpper().Trim()))
                {
                    lstMessages.Add("Trường mã cơ sở duyệt không tồn tại trong hệ thống.");
                    isValid = false;
                }

                if (string.IsNullOrWhiteSpace(doiTuong.MA_XA_DANG_KY))
                {
                    lstMessages.Add("Trường xã đăng kí không được để trống.");
                    isValid = false;
                }
                else if (!xaDictionary.ContainsKey(doiTuong.MA_XA_DANG_KY.Trim()))
                {
                    // Region codes are trimmed before lookup in this validator.
                    lstMessages.Add("Trường xã đăng kí không tồn tại trong hệ thống.");
                    isValid = false;
                }

                if (string.IsNullOrWhiteSpace(doiTuong.MA_HUYEN_DANG_KY))
                {
                    lstMessages.Add("Trường huyện đăng kí không được để trống.");
                    isValid = false;
                }
                else if (!huyenDictionary.ContainsKey(doiTuong.MA_HUYEN_DANG_KY.Trim()))
                {
                    lstMessages.Add("Trường huyện đăng kí không tồn tại trong hệ thống.");
                    isValid = false;
                }

                if (string.IsNullOrWhiteSpace(doiTuong.MA_TINH_DANG_KY))
                {
                    lstMessages.Add("Trường tỉnh đăng kí không được để trống.");
                    isValid = false;
                }
                else if (!tinhDictionary.ContainsKey(doiTuong.MA_TINH_DANG_KY.Trim()))
                {
                    lstMessages.Add("Trường tỉnh đăng kí không tồn tại trong hệ thống.");
                    isValid = false;
                }

                // A new object is created for every entry but is filled only when all checks pass.
                DoiTuongCovidBO item = new DoiTuongCovidBO();

                if (isValid)
                {
                    item.DAT_TIEM_ID = doiTuong.DAT_TIEM_ID.Trim();
                    item.HO_TEN = doiTuong.HO_TEN.Trim();
                    item.GIOI_TINH = doiTuong.GIOI_TINH;
                    // The date is converted to the format the person endpoints use: 19900215
                    // becomes 15/02/1990.
                    item.NGAY_SINH = DateTime.ParseExact(doiTuong.NGAY_SINH, "yyyyMMdd", null).ToString("dd/MM/yyyy");
                    item.DT_T_COVID = doiTuong.MA_NHOM_TUONG_UU_TIEN;
                    item.SO_DIEN_THOAI = doiTuong.SO_DIEN_THOAI.Trim();
                    item.THE_BHYT = string.IsNullOrWhiteSpace(doiTuong.THE_BHYT) ? "" : doiTuong.THE_BHYT.Trim();
                    item.CMND = string.IsNullOrWhiteSpace(doiTuong.CMND) ? "" : doiTuong.CMND.Trim();
                    // The indexers cannot throw here, because the same trimmed keys passed
                    // ContainsKey above.
                    item.TAM_TRU_TINH_ID = tinhDictionary[doiTuong.MA_TINH_DANG_KY.Trim()];
                    item.TAM_TRU_HUYEN_ID = huyenDictionary[doiTuong.MA_HUYEN_DANG_KY.Trim()];
                    item.TAM_TRU_XA_ID = xaDictionary[doiTuong.MA_XA_DANG_KY.Trim()];
                    // The permanent address is set equal to the registration address, so both
                    // carry the same three ids.
                    item.HO_KHAU_TINH_ID = item.TAM_TRU_TINH_ID;
                    item.HO_KHAU_HUYEN_ID = item.TAM_TRU_HUYEN_ID;
                    item.HO_KHAU_XA_ID = item.TAM_TRU_XA_ID;
                    item.MA_COSO_DUYET = doiTuong.MA_COSO_DUYET.Trim();

                    //Check duplicate
                    SearchDoiTuongBO input = new SearchDoiTuongBO
                    {
                        TenDoiTuong = Ultilities.FirstLetterToUpper(item.HO_TEN.Trim()),
                        GioiTinh = item.GIOI_TINH,
                        ngaySinh = DateTime.ParseExact(doiTuong.NGAY_SINH, "yyyyMMdd", null).ToString("ddMMyyyy"),
                        TinhId = item.TAM_TRU_TINH_ID,
                        HuyenId = item.TAM_TRU_HUYEN_ID,
                        XaId = item.TAM_TRU_XA_ID,
                        theBHYT = item.THE_BHYT,
                        MaDinhDanh = item.CMND,
                        SoDienThoai = item.SO_DIEN_THOAI,
                        LoaiDiaChi = (short)2,
                        PageNumber = 1,
                        PageSize = 200
                    };

                    // The duplicate query uses the title-cased name, the birth date as ddMMyyyy
                    // (15/02/1990 becomes 15021990), the registration area, card, CMND and phone,
                    // with address type 2 and one page of up to 200 matches. The insurance card
                    // takes priority, then CMND; only when neither is present is the general
                    // person match used.
                    List<DOI_TUONG_2_COVID> dsTrung;
                    if (!string.IsNullOrWhiteSpace(item.THE_BHYT))
                    {
                        dsTrung = doiTuong2CovidBusiness.CheckTrung_BHYT_Oracle(input);
                    }
                    else if (!string.IsNullOrWhiteSpace(item.CMND))
                    {
                        dsTrung = doiTuong2CovidBusiness.CheckTrung_CMND_Oracle(input);
                    }
                    else
                    {
                        dsTrung = doiTuong2CovidBusiness.CheckTrung_DoiTuong_Oracle(input);
                    }

                    if (dsTrung != null && dsTrung.Count > 0)
                    {
                        string tmpDs = string.Empty;
                        foreach (var db_doiTuong in dsTrung)
                        {
                            // Each match appends 'code - name - phone, ' to a single message, so
                            // the list ends with a trailing comma.
                            tmpDs = tmpDs + db_doiTuong.MA_DOI_TUONG + " - " + db_doiTuong.HO_TEN + " - " + db_doiTuong.SO_DIEN_THOAI + ", ";
                        }
                        lstMessages.Add(string.Format("Đối tượng trùng {0}", tmpDs));
                        isValid = false;
                    }

                }

                // A duplicate clears isValid inside the block above, so this second test sends the
                // entry to lstObj with status 400 instead of to the result.
                if (isValid)
                {
                    result.Add(item);
                }
                else
                {
                    lstObj.Add(new
                    {
                        DAT_TIEM_ID = doiTuong.DAT_TIEM_ID,
                        MESSAGES = lstMessages,
                        STATUS = (int)HttpStatusCode.BadRequest
                    });
                }
            }
            return result;
        }
        #endregion

        #region Xoa doi tuong tiem covid
        /// <summary>
        /// Deletes a Covid registration by its HSSK id. Body codes here follow HTTP meanings: 400
        /// for a missing or non-numeric id, 404 when no record matches, 100 on success, and 500
        /// with the exception text on failure.
        /// </summary>
        [Route("doi_tuong_tiem_covid/{hssk_id}")]
        [HttpDelete]
        [Authorize]
        public async System.Threading.Tasks.Task<HttpResponseMessage> XoaDoiTuongTiemCovidHssk(string hssk_id)
        {
            decimal userId = decimal.Parse(GetTokenNguoiDungId());
            int coSoId = GetTokenCoSoId();
            if (string.IsNullOrEmpty(hssk_id))
            {
                // The token values above are read before this check, so they are parsed even for
                // an empty id.
                return InitialResponse(400, "Thiếu hssk_id", null, HttpStatusCode.OK);
            }
            else
            {
                decimal doiTuongId;
                if (!decimal.TryParse(hssk_id, out doiTuongId))
                {
                    return InitialResponse(400, "hssk_id không đúng định dạng", null, HttpStatusCode.OK);
                }
            }

            DoiTuong2CovidBusiness doiTuong2CovidBusiness = Get<DoiTuong2CovidBusiness>();
            // The id is parsed again here; the TryParse check above guarantees this parse
            // succeeds.
            DOI_TUONG_2_COVID doiTuong = doiTuong2CovidBusiness.GetDoiTuongByHsskID(decimal.Parse(hssk_id));

            if (doiTuong != null)
            {
                // Only the delete call is inside the try, and its exception message is passed back
                // to the caller in the reply.
                try
                {
                    // Thuc hien xoa doi tuong theo id.
                    await doiTuong2CovidBusiness.XoaDoiTuong(doiTuong.DOI_TUONG_2_ID, userId);

                    return InitialResponse(100, "Xóa đối tượng thành công", null, HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    return InitialResponse(500, string.Format("Có lỗi xảy ra: {0}", ex.Message), null, HttpStatusCode.OK);
                }
            }
            else
            {
                return InitialResponse(404, NiisResources.ERROR_NOT_EXIST_OBJECT, null, HttpStatusCode.OK);
            }
        }
        #endregion

        /// <summary>
        /// Title-cases text using the current culture: 'nguyen van a' becomes 'Nguyen Van A'.
        /// ToTitleCase leaves words written entirely in capitals as they are. Null or empty input
        /// returns null rather than the input itself.
        /// </summary>
        public static string FirstLetterToUpper(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str);
            }
            return null;
        }
    }
}
