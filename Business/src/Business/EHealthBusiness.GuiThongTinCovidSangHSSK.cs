/*
 * Sends COVID vaccination plan data from the local immunization database to the HSSK health-record
 * service as JSON HTTP POSTs with bearer tokens. It also keeps a MongoDB queue of plans waiting to
 * be sent, each with a send counter. The plan-creation and subject-update methods turn each
 * subject into a CovidPatientTCQG, resolving province, district and ward ids to their GSO_ID
 * codes. After a successful post, they pass the response to UpdateHsskIdSauKhiTaoKeHoachTiem,
 * which stores the remote patient ids locally. The reception and result-deletion calls later read
 * that stored HSSK_ID, and reception refuses to send without it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Model;
using DAL;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using Business.CommonBusiness.EHealth;
using AutoMapper;
using Model.TCMR;
using DAL.Mongo;
using MongoDB.Driver;
using MongoDB.Bson;

namespace Business.Business
{
    public partial class EHealthBusiness:GenericBussiness<object>
    {
        #region e-Health COVID

        #region CRUD KeHoachTiem (MongoDB)

        /// <summary>
        /// Wraps the queued plan, posts it to the plan-creation endpoint, and returns false on any
        /// non-success status. It returns true after a success status even when the response body
        /// cannot be parsed. In that case resultData stays null and the id write-back does nothing.
        /// </summary>
        public async Task<bool> GuiThongTinKeHoachTiemCovidSangHSSK(CommonBusiness.EHealth.KeHoachTiemCovid thongTinkeHoachTiem)
        {
            // The anonymous wrapper serializes as {"keHoachTiem": {...}}, so the plan object is
            // nested under that key rather than sent at the top level.
            var body = new { keHoachTiem = thongTinkeHoachTiem };

            var strData = JsonConvert.SerializeObject(body);
            // The null-conditional operators let this log line run with a null plan or a null
            // detail list; a missing list is reported as 0 subjects.
            log.InfoFormat("Gui ke hoach tiem sang he thong HSSK: Ke hoach tiem id {0}, so doi tuong {1}", thongTinkeHoachTiem?.planIdTC, thongTinkeHoachTiem?.covidPlanDetailsDTOS?.Count ?? 0);
            var content = new StringContent(strData, System.Text.Encoding.UTF8, "application/json");

            // A fresh token is requested on every call. The create, update, plan-delete and
            // result-delete methods use GetToken_HSSK_New, while reception and screening use
            // GetToken_HSSK.
            var token = await GetToken_HSSK_New();
            var postUri = "http://203.0.113.10:8003/api/v1/immunization/covid-plans/create-TCQG";

            // Each call builds its own HttpClient with the bearer token as a default header, so no
            // client or header state is shared between methods.
            var httpClient = new HttpClient() { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", token) } };

            var response = await httpClient.PostAsync(postUri, content);
            var body1 = await response.Content.ReadAsStringAsync();

            // On a non-2xx status the response text is logged with the plan id and the method
            // returns before any local HSSK ids are written.
            if (!response.IsSuccessStatusCode)
            {
                var planIdTc = thongTinkeHoachTiem.planIdTC;
                var msg = await response.Content.ReadAsStringAsync();
                log.ErrorFormat("Gui ke hoach tiem sang he thong HSSK: Co loi. Ke hoach tiem id {0}. Response: {1}", planIdTc, msg);
                return false;
            }

            log.InfoFormat("Gui ke hoach tiem sang he thong HSSK: Thanh cong. Ke hoach tiem id {0}", thongTinkeHoachTiem.planIdTC);
            ResponseTaoKeHoachTiemHSSK resultData = null;
            // A parse failure is only logged. resultData stays null, and
            // UpdateHsskIdSauKhiTaoKeHoachTiem treats null as "nothing to update".
            try
            {
                resultData = await response.Content.ReadAsAsync<ResponseTaoKeHoachTiemHSSK>();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Gui ke hoach tiem sang he thong HSSK: Loi doc du lieu tra ve");
            }

            // Stores the HSSK patient ids returned for the plan's subjects so that later reception
            // and deletion calls can reference them.
            UpdateHsskIdSauKhiTaoKeHoachTiem(resultData);
            return true;
        }

        /// <summary>
        /// Cập nhật lại số lần gửi của KeHoachTiem trên MongoDB
        /// </summary>
        /// <param name="kht"></param>
        /// <returns></returns>
        public async Task UpdateSoLanGuiKeHoachTiem(CommonBusiness.EHealth.KeHoachTiemCovid kht)
        {
            // The repository is built per call from the TC_JOB_EHEALTH connection string, the same
            // one the other queue methods use.
            MongoDbRepository<CommonBusiness.EHealth.KeHoachTiemCovid> repo
                = new MongoDbRepository<CommonBusiness.EHealth.KeHoachTiemCovid>(ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString);
            var filter = Builders<CommonBusiness.EHealth.KeHoachTiemCovid>.Filter.Eq(x => x.id, kht.id);
            // The new counter is the value carried by kht plus one, not a server-side increment.
            // kht should therefore hold the count as read from the collection: a document read
            // with so_lan_gui = 1 is written as 2.
            var updateBuider = Builders<CommonBusiness.EHealth.KeHoachTiemCovid>.Update.Set(x => x.so_lan_gui, kht.so_lan_gui + 1);
            // Only the document whose id matches kht.id is touched; if none matches, nothing
            // changes and no error is raised.
            await repo.Collection.UpdateOneAsync(filter, updateBuider);
        }

        /// <summary>
        /// Xóa KeHoachTiem trên MongoDB
        /// </summary>
        /// <param name="lstKhtId"></param>
        /// <returns></returns>
        public async Task DeleteKeHoachTiemDongBoThanhCong(List<ObjectId> lstKhtId)
        {
            MongoDbRepository<CommonBusiness.EHealth.KeHoachTiemCovid> repo
                = new MongoDbRepository<CommonBusiness.EHealth.KeHoachTiemCovid>(ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString);
            // Removes every queued plan whose id is in the list; an empty list matches no
            // documents.
            var filter = Builders<CommonBusiness.EHealth.KeHoachTiemCovid>.Filter.In(x => x.id, lstKhtId);
            await repo.Collection.DeleteManyAsync(filter);
        }

        /// <summary>
        /// Returns the queued plans that are still eligible for sending, read synchronously from
        /// MongoDB.
        /// </summary>
        public List<CommonBusiness.EHealth.KeHoachTiemCovid> GetListKeHoachTiemDongBo()
        {
            MongoDbRepository<CommonBusiness.EHealth.KeHoachTiemCovid> repo
                = new MongoDbRepository<CommonBusiness.EHealth.KeHoachTiemCovid>(ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString);
            // Only entries sent fewer than 3 times are returned. Counts 0, 1 and 2 are retried,
            // while an entry incremented to 3 by UpdateSoLanGuiKeHoachTiem drops out of this list.
            var filter = Builders<CommonBusiness.EHealth.KeHoachTiemCovid>.Filter.Lt(x => x.so_lan_gui, 3);
            var kehoachtiemMongoFilter = repo.Collection.Find(filter);
            // ToList loads every matching document into memory in one go.
            return kehoachtiemMongoFilter.ToList();
        }

        #endregion

        /// <summary>
        /// Builds the full subject list of a plan from the relational database and posts it to the
        /// creation URL held in eHealthURL. It returns false if the plan is missing or the post
        /// fails.
        /// </summary>
        public async Task<bool> GuiThongTinKeHoachTiemCovidSangHSSK_Import(decimal KeHoachTiemID)
        {
            // Chuyển list đối tượng sang đối tượng theo chuẩn Bộ Y tế
            DoiTuong2CovidBusiness.MaxOfSoLanTiemMui1Mui2Mui3 = 0;
            // GetAllDoiTuongByKehoachtiem supplies every subject registered to the plan; each
            // becomes one entry in the npc array below.
            DoiTuong2CovidBusiness doiTuong2CovidBusiness = new DoiTuong2CovidBusiness(context);
            var list = doiTuong2CovidBusiness.GetAllDoiTuongByKehoachtiem(KeHoachTiemID);

            List<CommonBusiness.EHealth.CovidPatientTCQG> listCovidPatients2HSSK = new List<CommonBusiness.EHealth.CovidPatientTCQG>();

            CosotiemchungBusiness CoSoTiemChungBusiness = new CosotiemchungBusiness(context);
            KeHoachTiemBusiness KehoachtiemBusiness = new KeHoachTiemBusiness(context);
            var kehoachtiem = KehoachtiemBusiness.GetKeHoachTiemByID(KeHoachTiemID);
            // A missing plan ends the method before any lookups or HTTP traffic.
            if (kehoachtiem == null)
            {
                log.ErrorFormat("Gui ke hoach tiem sang he thong HSSK: Khong tim thay ke hoach tiem id {0}", KeHoachTiemID);
                return false;
            }

            // CO_SO_ID is cast from a nullable value, so a plan with a null CO_SO_ID throws
            // InvalidOperationException here.
            var cosotiemchung = CoSoTiemChungBusiness.GetCoSoByCoSoID((decimal)kehoachtiem.CO_SO_ID);
            // A missing facility is only logged; the loop continues and healthfacilitiesId is sent
            // as null for every subject.
            if (cosotiemchung == null)
            {
                log.ErrorFormat("Gui ke hoach tiem sang he thong HSSK: Khong tim thay co so tiem chung id {0}", kehoachtiem.CO_SO_ID);
            }
            TinhBusiness TinhBusiness = new TinhBusiness(context);
            HuyenBusiness HuyenBusiness = new HuyenBusiness(context);
            XaBusiness XaBusiness = new XaBusiness(context);
            QuocGiaBusiness QuocGiaBusiness = new QuocGiaBusiness(context);
            DanTocBusiness DantocBusiness = new DanTocBusiness(context);
            // Each subject triggers several lookups. Province, district and ward are each fetched
            // twice (once for the current fields and once for the resident fields), plus nation
            // and ethnicity when their ids are present.
            foreach (var item in list)
            {
                QUOC_GIA QGCurr = null;
                // The nation lookup runs only when QUOC_GIA_ID has a value; otherwise nationId is
                // sent as null.
                if (item.QUOC_GIA_ID != null)
                    QGCurr = QuocGiaBusiness.GetByID((decimal)item.QUOC_GIA_ID);
                // NGAY_SINH, TINH_ID, HUYEN_DANG_KY_ID and XA_DANG_KY_ID are cast directly, so a
                // null in any of them throws. Both currentAddress and residentAddress take DIA_CHI
                // here. Empty identification, work place and job become null. @object falls back
                // to 10 when DT_T_COVID is null. Unlike the update method, this payload does not
                // set patientIdTC.
                CommonBusiness.EHealth.CovidPatientTCQG client2 = new CommonBusiness.EHealth.CovidPatientTCQG
                {
                    birthday = ((DateTime)item.NGAY_SINH).ToString("dd/MM/yyyy"),
                    currentAddress = item.DIA_CHI,
                    districtId = HuyenBusiness.GetHuyenById((int)item.HUYEN_DANG_KY_ID)?.GSO_ID,
                    fullName = item.HO_TEN,
                    genderId = mapGioiTinhHSSK(item.GIOI_TINH),
                    healthNumberInsurance = item.THE_BHYT,
                    healthfacilitiesId = cosotiemchung?.MA_CSKCB,
                    personalPhoneNumber = item.SO_DIEN_THOAI,
                    provinceId = TinhBusiness.GetTinhById((int)item.TINH_ID)?.GSO_ID,
                    residentAddress = item.DIA_CHI,
                    residentDistrict = HuyenBusiness.GetHuyenById((int)item.HUYEN_DANG_KY_ID)?.GSO_ID,
                    residentProvince = TinhBusiness.GetTinhById((int)item.TINH_ID)?.GSO_ID,
                    residentVillage = null,
                    residentWard = XaBusiness.GetXaById((int)item.XA_DANG_KY_ID)?.GSO_ID,
                    villageId = null,
                    wardId = XaBusiness.GetXaById((int)item.XA_DANG_KY_ID)?.GSO_ID,

                    patientId = item?.HSSK_ID == null ? (int?)null : (int?)item.HSSK_ID,

                    identification = string.IsNullOrEmpty(item.MA_DINH_DANH) ? null : item.MA_DINH_DANH,
                    workPlace = string.IsNullOrEmpty(item.NOI_CONG_TAC) == true ? null : item.NOI_CONG_TAC,
                    nationId = QGCurr != null ? QGCurr.MA_QUOC_GIA : null,
                    ethnicity = (item.DAN_TOC_ID) != null ? DantocBusiness.GetDanTocById(item.DAN_TOC_ID)?.GSO_ID : null,
                    @object = item.DT_T_COVID == null ? 10 : (int)item.DT_T_COVID,
                    medicalIdentifierCode = item.MA_DD_YTE,
                    jobName = string.IsNullOrEmpty(item.NGHE_NGHIEP) == true ? null : item.NGHE_NGHIEP,
                };
                // One entry is added per subject, so the npc count logged below equals the number
                // of subjects loaded for the plan.
                listCovidPatients2HSSK.Add(client2);

            }
            // Here planIdTC sits at the top level next to the npc array, unlike the keHoachTiem
            // wrapper used by GuiThongTinKeHoachTiemCovidSangHSSK.
            var body = new
            {
                planIdTC = KeHoachTiemID,
                npc = listCovidPatients2HSSK
            };
            // Newtonsoft.Json serializes this body; the update, deletion and QR methods use
            // JavaScriptSerializer instead.
            var strData = JsonConvert.SerializeObject(body);
            log.InfoFormat("Gui ke hoach tiem sang he thong HSSK: Ke hoach tiem id {0}, so doi tuong {1}", KeHoachTiemID, listCovidPatients2HSSK.Count);
            var content = new StringContent(strData, System.Text.Encoding.UTF8, "application/json");
            

            var token = await GetToken_HSSK_New();
            var httpClient = new HttpClient() { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", token) } };


            // The endpoint comes from the eHealthURL constants rather than being written inline
            // like the other calls in this class.
            var postUri = CommonBusiness.EHealth.eHealthURL.url_HSSK_taoKeHoachTiem_New;


            var response = await httpClient.PostAsync(postUri, content);
            var body1 = await response.Content.ReadAsStringAsync();

            // On a non-2xx status the response is logged and false is returned; no HSSK ids are
            // written back.
            if (!response.IsSuccessStatusCode)
            {
                var msg = await response.Content.ReadAsStringAsync();
                log.ErrorFormat("Gui ke hoach tiem sang he thong HSSK: Co loi. Ke hoach tiem id {0}. Response: {1}", KeHoachTiemID, msg);
                return false;
            }

            log.InfoFormat("Gui ke hoach tiem sang he thong HSSK: Thanh cong. Ke hoach tiem id {0}", KeHoachTiemID);
            ResponseTaoKeHoachTiemHSSK resultData = null;
            // As in the queued send, a body that cannot be read as ResponseTaoKeHoachTiemHSSK is
            // logged, and the method still returns true.
            try
            {
                resultData = await response.Content.ReadAsAsync<ResponseTaoKeHoachTiemHSSK>();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Gui ke hoach tiem sang he thong HSSK: Loi doc du lieu tra ve");
            }

            UpdateHsskIdSauKhiTaoKeHoachTiem(resultData);
            return true;
        }

        /// <summary>
        /// Copies HSSK patient ids from a create or update response onto local subjects. Null or
        /// empty response data is a no-op. Items lacking either patientIdTC or patientId are
        /// skipped. A subject that already has an HSSK_ID keeps it, so repeated responses never
        /// overwrite an existing link.
        /// </summary>
        private void UpdateHsskIdSauKhiTaoKeHoachTiem(ResponseTaoKeHoachTiemHSSK result)
        {
            DoiTuong2CovidBusiness doiTuong2CovidBusiness = new DoiTuong2CovidBusiness(context);

            // Update doi tuong id  =====================================
            if (result != null &&
              result.data != null &&
              result.data.listData != null &&
              result.data.listData.Count > 0
              )
            {
                foreach (var item in result.data.listData)
                {
                    // Both ids are needed: patientIdTC finds the local row and patientId is the
                    // value stored.
                    if (item.patientIdTC != null && item.patientId != null)
                    {
                        var doiTuong = doiTuong2CovidBusiness.GetDoiTuongByID((decimal)item.patientIdTC);
                        if (doiTuong != null)
                        {
                            // Only empty links are filled. For example, a response item with
                            // patientIdTC 1001 and patientId 55 updates subject 1001 only if its
                            // HSSK_ID is still null.
                            if (doiTuong.HSSK_ID == null)
                            {
                                // This only changes the loaded object; the database write is done
                                // by Update_HsskId on the next line.
                                doiTuong.HSSK_ID = (decimal?)item.patientId;
                                doiTuong2CovidBusiness.Update_HsskId((int)item.patientIdTC, (int)item.patientId);
                                log.InfoFormat("Cap nhat hssk id cho doi tuong id {0}", doiTuong.DOI_TUONG_2_ID);
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Sends a partial subject list for a plan: type 0 labels the call as a removal and type 1
		/// as an addition. The type is also passed to HSSK as status. It returns false when the
		/// plan is missing or the post fails. Only additions parse the response to store new HSSK
		/// ids.
		/// </summary>
		public async Task<bool> GuiThongTinCapNhatDoiTuongTrongKeHoachTiemCovidSangHSSK(List<decimal> dsDoiTuongID, decimal KeHoachTiemID, int type)
		{
            DoiTuong2CovidBusiness doiTuong2CovidBusiness = new DoiTuong2CovidBusiness(context);
            CosotiemchungBusiness CoSoTiemChungBusiness = new CosotiemchungBusiness(context);
            KeHoachTiemBusiness KehoachtiemBusiness = new KeHoachTiemBusiness(context);
            TinhBusiness TinhBusiness = new TinhBusiness(context);
            HuyenBusiness HuyenBusiness = new HuyenBusiness(context);
            XaBusiness XaBusiness = new XaBusiness(context);
            QuocGiaBusiness QuocGiaBusiness = new QuocGiaBusiness(context);
            DanTocBusiness DantocBusiness = new DanTocBusiness(context);

            bool taskResult = true;
            string strType = "";
            // strType is used only as a log prefix; any type other than 0 or 1 leaves it empty but
            // the request is still sent with that status.
            switch (type)
            {
                case 0: strType = "Xoa doi tuong"; break;
                case 1: strType = "Bo xung doi tuong"; break;
            }

            List<CommonBusiness.EHealth.CovidPatientTCQG> listCovidPatients2HSSK = new List<CommonBusiness.EHealth.CovidPatientTCQG>();

            // A missing plan returns false before any subject is loaded or sent.
            var kehoachtiem = KehoachtiemBusiness.GetKeHoachTiemByID(KeHoachTiemID);
            if (kehoachtiem == null) {
                log.ErrorFormat(strType + " cho ke hoach tiem sang HSSK: Khong tim thay ke hoach tiem id {0}", KeHoachTiemID);
                return false;
            }
            // GetValueOrDefault turns a null CO_SO_ID into 0, so this path looks up facility 0
            // instead of throwing like the import method.
            var cosotiemchung = CoSoTiemChungBusiness.GetCoSoByCoSoID(kehoachtiem.CO_SO_ID.GetValueOrDefault());
            if (cosotiemchung == null) {
                log.ErrorFormat(strType + " cho ke hoach tiem sang HSSK: Khong tim thay co so tiem chung id {0}", kehoachtiem.CO_SO_ID);
            }
            // Ids with no matching subject are logged and skipped, so npc can be shorter than
            // dsDoiTuongID. It can even be empty, and an empty array is still posted.
            foreach (var item in dsDoiTuongID)
            {
                var doiTuong = doiTuong2CovidBusiness.GetDoiTuongByID(item);
                if (doiTuong != null)
                {
                    QUOC_GIA QGCurr = null;
                    if (doiTuong.QUOC_GIA_ID != null)
                        QGCurr = QuocGiaBusiness.GetByID((decimal)doiTuong.QUOC_GIA_ID);

                    // Differs from the import mapping: patientIdTC carries the local
                    // DOI_TUONG_2_ID so response items can be matched back, and residentAddress
                    // comes from DIA_CHI_DANG_KY. A null NGAY_SINH becomes DateTime's default and
                    // is sent as that default's day, month and year rather than throwing.
                    CommonBusiness.EHealth.CovidPatientTCQG client2 = new CommonBusiness.EHealth.CovidPatientTCQG
                    {
                        // Thông tin chung
                        patientIdTC = doiTuong.DOI_TUONG_2_ID,
                        birthday = doiTuong.NGAY_SINH.GetValueOrDefault().ToString("dd/MM/yyyy"),
                        currentAddress = doiTuong.DIA_CHI,
                        districtId = HuyenBusiness.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID)?.GSO_ID,
                        fullName = doiTuong.HO_TEN,
                        genderId = mapGioiTinhHSSK(doiTuong.GIOI_TINH),
                        healthNumberInsurance = doiTuong.THE_BHYT,
                        healthfacilitiesId = cosotiemchung?.MA_CSKCB,
                        personalPhoneNumber = doiTuong.SO_DIEN_THOAI,
                        provinceId = TinhBusiness.GetTinhById((int)doiTuong.TINH_ID)?.GSO_ID,
                        residentAddress = doiTuong.DIA_CHI_DANG_KY,
                        residentDistrict = HuyenBusiness.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID)?.GSO_ID,
                        residentProvince = TinhBusiness.GetTinhById((int)doiTuong.TINH_ID)?.GSO_ID,
                        residentVillage = null,
                        residentWard = XaBusiness.GetXaById((int)doiTuong.XA_DANG_KY_ID)?.GSO_ID,
                        villageId = null,
                        wardId = XaBusiness.GetXaById((int)doiTuong.XA_DANG_KY_ID)?.GSO_ID,

                        // Update HSSK Id
                        patientId = doiTuong?.HSSK_ID == null ? (int?)null : (int?)doiTuong.HSSK_ID,

                        // Special
                        @object = doiTuong.DT_T_COVID == null ? 10 : (int)doiTuong.DT_T_COVID,
                        identification = string.IsNullOrEmpty(doiTuong.MA_DINH_DANH) ? null : doiTuong.MA_DINH_DANH,
                        workPlace = string.IsNullOrEmpty(doiTuong.NOI_CONG_TAC) == true ? null : doiTuong.NOI_CONG_TAC,

                        nationId = QGCurr != null ? QGCurr.MA_QUOC_GIA : null,

                        ethnicity = (doiTuong.DAN_TOC_ID) != null ? DantocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID)?.GSO_ID : null,

                        medicalIdentifierCode = doiTuong.MA_DD_YTE,
                        jobName = string.IsNullOrEmpty(doiTuong.NGHE_NGHIEP) == true ? null : doiTuong.NGHE_NGHIEP,
                    };
                    listCovidPatients2HSSK.Add(client2);
                }
                else
                {
                    log.InfoFormat(strType + " cho ke hoach tiem sang HSSK: Khong tim thay doi tuong id {0}", item);
                }
            }
            // The body carries planIdTC, status = type, the subject array and a fixed roleId of 0.
            JavaScriptSerializer json_serializer = new JavaScriptSerializer();
            var body = json_serializer.Serialize(
                new
                {
                    planIdTC = KeHoachTiemID,
                    status = type,

                    npc = listCovidPatients2HSSK,
                    roleId = 0
                }
            );
            log.InfoFormat(strType + " cho ke hoach tiem sang HSSK: Ke hoach tiem id {0}, so doi tuong {1}", KeHoachTiemID, listCovidPatients2HSSK.Count);
            var content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");

            var token = await GetToken_HSSK_New();
            // Additions and removals both go to the same update endpoint; HSSK tells them apart
            // only by the status field.
            var postUri = "http://203.0.113.10:8003/api/v1/immunization/covid-plans/update-TCQG";

            var httpClient = new HttpClient() { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", token) } };

            var response = await httpClient.PostAsync(postUri, content);
            var body1 = await response.Content.ReadAsStringAsync();

            // Failure is recorded in taskResult instead of returning early, so both branches reach
            // the single return at the end.
            if (!response.IsSuccessStatusCode)
            {
                var msg = await response.Content.ReadAsStringAsync();
                log.ErrorFormat(strType + " cho ke hoach tiem sang HSSK: Co loi. Ke hoach tiem id {0}. Response: {1}", KeHoachTiemID, msg);
                taskResult = false;
            }
            else
            {
                log.InfoFormat(strType + " cho ke hoach tiem sang HSSK: Thanh Cong. Ke hoach tiem id {0}", KeHoachTiemID);

                // Only additions (type 1) can create new HSSK patients, so only they parse the
                // response and write ids back.
                if (type == 1)
                {
                    ResponseTaoKeHoachTiemHSSK resultData = null;
                    try
                    {
                        resultData = await response.Content.ReadAsAsync<ResponseTaoKeHoachTiemHSSK>();
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat(strType + " cho ke hoach tiem sang HSSK: Loi doc du lieu tra ve");
                    }

                    UpdateHsskIdSauKhiTaoKeHoachTiem(resultData);
                }
            }
            return taskResult;
		}

        /// <summary>
        /// 26/5/2021 Xóa kế hoạch tiêm
        /// </summary>
        /// <param name="KeHoachTiemID"></param>
		public async Task<bool> GuiThongTinXoaKeHoachTiemCovidSangHSSK(decimal KeHoachTiemID)
        {
            // Deletes a whole plan on HSSK by appending the plan id to the delete path. No local
            // data is read or changed, and success is decided only by the HTTP status.
            bool taskResult = true;
            var token = await GetToken_HSSK_New();

            var postUri = "http://203.0.113.10:8003/api/v1/immunization/covid-plans/delete-TCQG/" + KeHoachTiemID.ToString();

            var httpClient = new HttpClient() { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", token) } };

            // The POST has no content; the plan id in the path is the only input HSSK receives.
            var response = await httpClient.PostAsync(postUri, null);
            var body1 = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                var msg = await response.Content.ReadAsStringAsync();
                log.ErrorFormat("Xoa ke hoach tiem sang HSSK: Co loi. Ke hoach tiem id {0}. Response: {1}", KeHoachTiemID, msg);
                taskResult = false;
            }
            else
            {
                log.InfoFormat("Xoa ke hoach tiem sang HSSK: Thanh cong. Ke hoach tiem id {0}.", KeHoachTiemID);
            }
            return taskResult;
        }

        /// <summary>
        /// 26/5/2021 Gửi lên HSSK thông báo đã xóa mũi tiêm đối tượng trong database TCMR
        /// </summary>
        /// <param name="DoiTuongID"></param>
        /// <param name="KeHoachTiemID"></param>
        /// <returns></returns>
		public async Task<bool> GuiThongTinXoaKetQuaTiemCovidSangHSSK(decimal DoiTuongID, decimal KeHoachTiemID)
		{
            // Asks HSSK to delete a subject's vaccination result within a plan, identified by the
            // subject's stored HSSK patient id.
            DoiTuong2CovidBusiness doiTuong2CovidBusiness = new DoiTuong2CovidBusiness(context);

            // If the subject is missing or has never been linked, patientId stays null. The
            // request is still sent with "patientId": null, and the outcome depends only on HSSK's
            // status code.
            decimal? HSSK_ID = null;
            var dt = doiTuong2CovidBusiness.GetDoiTuongByID(DoiTuongID);
            if (dt != null)
            {
                HSSK_ID = dt.HSSK_ID;
            }
            else
            {
                log.InfoFormat("Xoa ket qua tiem sang HSSK: Khong tim thay doi tuong id {0}", DoiTuongID);
            }

            bool taskResult = true;
            JavaScriptSerializer json_serializer = new JavaScriptSerializer();
            var body = json_serializer.Serialize(
                new
                {
                    patientId = HSSK_ID,
                    planIdTC = KeHoachTiemID
                }
            );
            // The full JSON body is logged so the ids sent for each deletion can be traced.
            log.InfoFormat("Xoa ket qua tiem sang HSSK: Body {0}", body);
            var content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");

            var token = await GetToken_HSSK_New();
            var postUri = "http://203.0.113.10:8003/api/v1/immunization/covid-patient/delete-covid-patient-result";

            var httpClient = new HttpClient() { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", token) } };

            var response = await httpClient.PostAsync(postUri, content);
            var body1 = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                var msg = await response.Content.ReadAsStringAsync();
                log.ErrorFormat("Xoa ket qua tiem sang HSSK: Co loi. Doi tuong id {0}. Ke hoach tiem id {1}. Response: {2}", DoiTuongID, KeHoachTiemID, msg);
                taskResult = false;
            }
            else
            {
                log.InfoFormat("Xoa ket qua tiem sang HSSK: Thanh cong. Doi tuong id {0}. Ke hoach tiem id {1}.", DoiTuongID, KeHoachTiemID);
            }

            return taskResult;
        }
        /// <summary>
        /// Converts the local gender code to the HSSK text value: 0 gives "male", 1 gives "female",
        /// and null or any other code gives "unknown".
        /// </summary>
        private string mapGioiTinhHSSK(short? gioiTinh)
        {
            if (gioiTinh == 0)
                return "male";
            if (gioiTinh == 1)
                return "female";
            return "unknown";
        }

        /// <summary>
        /// Thông tin đối tượng covid in Qr code của medic
        /// </summary>
        /// <returns>Danh sách đối tượng covid</returns>
        public async Task<List<CommonBusiness.EHealth.DoiTuongCovidInQRCode>> LayThongTinDoiTuongCovidInQRCode(decimal?[] lstDoiTuongHsskId)
        {
            // Looks up QR-code data for several subjects at once by their HSSK ids, sent as the
            // patientOther array.
            JavaScriptSerializer json_serializer = new JavaScriptSerializer();
            var body = json_serializer.Serialize(
                new
                {
                    patientOther = lstDoiTuongHsskId
                }
            );
            var content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");

            // This call authenticates with GetToken_Telecare and targets a different service from
            // the HSSK plan endpoints.
            var token = await GetToken_Telecare();

            // The page size is set to the number of ids, so one page can hold every requested
            // subject. For example, 3 ids give pagesize=3. Reading Length means the array must not
            // be null.
            var postUri = "http://203.0.113.18:8086/api/v1/patients/list-family-covid-patient-tc?pagesize=" + lstDoiTuongHsskId.Length.ToString();

            var httpClient = new HttpClient() { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", token) } };

            var response = await httpClient.PostAsync(postUri, content);

            // A failed request returns an empty list without logging, so callers cannot tell an
            // error from "no results".
            if (!response.IsSuccessStatusCode)
            {
                return new List<CommonBusiness.EHealth.DoiTuongCovidInQRCode>();
            }

            var resultData = await response.Content.ReadAsAsync<GetDoiTuongCovidFamilyOutPut>();
            // A response without data or listData also yields an empty list rather than null.
            return resultData?.data?.listData ?? new List<CommonBusiness.EHealth.DoiTuongCovidInQRCode>();
        }

        /// <summary>
        /// Gửi thông tin Tiếp đón tiêm chủng COVID-19 lên HSSK
        /// </summary>
        /// <param name="KeHoachTiemID"></param>
        /// <param name="TiepDonID"></param>
        /// <param name="DoiTuongID"></param>
        /// <returns></returns>
        public async Task<bool> GuiThongTinTiepDonCovidSangHSSK(decimal KeHoachTiemID, decimal TiepDonID, decimal DoiTuongID)
        {
            // Posts the reception step for one subject in a plan. It requires the subject to
            // already have an HSSK id, otherwise it returns false without sending anything.
            DoiTuong2CovidBusiness doiTuong2CovidBusiness = new DoiTuong2CovidBusiness(context);
            CanBoBusiness canBoBusiness = new CanBoBusiness(context);
            TiepDonBusiness tiepDonBusiness = new TiepDonBusiness(context);

            // Loads the plan's officers with role 2. The receiving officer's name is sent only
            // when this list is non-empty.
            var lstCanBo = canBoBusiness.GetCanBoByKeHoachTiemIdAndVaiTro(KeHoachTiemID, 2);

            var tiepDon = tiepDonBusiness.KiemTraDoiTuongDaTiepDon(KeHoachTiemID, DoiTuongID);
            string doctorName = null;
            string receptionDay = null;
            if (tiepDon != null)
            {
                // The reception time is formatted as day/month/year plus 24-hour time with
                // seconds; NGAY_TIEP_DON must be non-null for this cast.
                receptionDay = ((DateTime)tiepDon.NGAY_TIEP_DON).ToString("dd/MM/yyyy HH:mm:ss");
                var canBo = canBoBusiness.GetCanBoByID(tiepDon.CAN_BO_TIEP_DON);
                // doctorName stays null when the plan has no role-2 officers, even if the
                // receiving officer is found.
                if (lstCanBo != null && lstCanBo.Count > 0)
                {
                    if (canBo != null)
                    {
                        lstCanBo.Add(canBo);
                    }
                    doctorName = canBo?.TEN_CAN_BO;
                }
            }


            DOI_TUONG_2_COVID doiTuong = doiTuong2CovidBusiness.GetDoiTuongByID(DoiTuongID);

            // The HSSK patient id comes from an earlier plan create or update write-back; without
            // it there is no patient to attach the reception to.
            if (doiTuong == null || doiTuong.HSSK_ID == null)
            {
                log.ErrorFormat("Khong the gui thong tin ke hoach tiem {0} sang he thong HSSK. Doi tuong id {1} chua co hssk id", KeHoachTiemID, DoiTuongID);
                return false;
            }

            bool taskResult = true;

            // dataSource 1 and stepsNumber 1 are fixed values in this payload; the HSSK id and
            // plan id are narrowed to int.
            var tiepdonCovid = new CommonBusiness.EHealth.CovidTiepDonDTO()
            {
                dataSource = 1,
                stepsNumber = 1,
                patientId = (int)doiTuong.HSSK_ID,
                planIdTC = (int)KeHoachTiemID,
                doctorName = doctorName,
                receptionDay = receptionDay
            };
            JavaScriptSerializer json_serializer = new JavaScriptSerializer();


            // The DTO is wrapped as {"data": {...}}.
            var body = json_serializer.Serialize(new { data = tiepdonCovid });
            var content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");

            // Reception and screening use GetToken_HSSK and a different host from the plan
            // endpoints.
            var token = await GetToken_HSSK();
            var postUri = "http://203.0.113.21:8000/api/v1/patients/step-reception-vaccinated";

            var httpClient = new HttpClient() { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", token) } };

            var response = await httpClient.PostAsync(postUri, content);
            var body1 = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                var msg = await response.Content.ReadAsStringAsync();
                log.ErrorFormat("Khong the gui thong tin ke hoach tiem {0} sang he thong HSSK. Chi tiết: {1}", KeHoachTiemID, msg);
                taskResult = false;
            }
            else
            {
                log.InfoFormat("Gui thong tin ke hoach tiem {0} sang he thong HSSK thanh cong", KeHoachTiemID);
            }

            return taskResult;

        }


        /// <summary>
        /// Posts the screening-examination results for one subject in a plan to the same step
        /// endpoint used for reception. It returns false when no screening record exists or the
        /// post fails.
        /// </summary>
        public async Task<bool> GuiThongTinKSLCovidSangHSSK(decimal KeHoachTiemID, decimal DoiTuongID)
        {
            DoiTuong2CovidBusiness doiTuong2CovidBusiness = new DoiTuong2CovidBusiness(context);
            DoiTuong2Business doiTuong2Business = new DoiTuong2Business(context);
            CanBoBusiness canBoBusiness = new CanBoBusiness(context);

            // The subject is not null-checked here; its fields are read directly when the DTO is
            // built, so it must exist.
            DOI_TUONG_2_COVID doiTuong = doiTuong2CovidBusiness.GetDoiTuongByID(DoiTuongID);
            KhamSangLocBusiness KhamSangLocBusiness = new KhamSangLocBusiness(context);
            var lstCanBo = canBoBusiness.GetCanBoByKeHoachTiemIdAndVaiTro(KeHoachTiemID, 2);

            var tiepDon = KhamSangLocBusiness.KiemTraDoiTuongDaKhamSangloc(KeHoachTiemID, DoiTuongID);
            string doctorName = null;
            string receptionDay = null;

            if (tiepDon != null)
            {
                // NGAY_KHAM_SANG_LOC is cast to DateTime and must be non-null whenever a screening
                // record is found.
                receptionDay = ((DateTime)tiepDon.NGAY_KHAM_SANG_LOC).ToString("dd/MM/yyyy HH:mm:ss");

                var canBo = canBoBusiness.GetCanBoByID(tiepDon.CAN_BO_KHAM_SANG_LOC_ID);
                // As in reception, doctorName is filled only when the plan has role-2 officers and
                // the screening officer is found.
                if (lstCanBo != null && lstCanBo.Count > 0)
                {
                    if (canBo != null)
                    {
                        lstCanBo.Add(canBo);
                    }
                    doctorName = canBo?.TEN_CAN_BO;
                }
            }

            // This check comes after the date and officer lookups above, which are skipped when
            // tiepDon is null.
            if (tiepDon == null)
            {
                log.ErrorFormat("Khong the gui thong tin ke hoach tiem {0} sang he thong HSSK. Khong tim thay kham sang loc doi tuong id {1}", KeHoachTiemID, DoiTuongID);
                return false;
            }

            // Fever is flagged outside the open range 35.5–37.5: 37.5 and 35.5 both give 1, while
            // 36.8 gives 0.
            short? isFever = 0;
            if ((double)tiepDon.THAN_NHIET <= 35.5 || (double)tiepDon.THAN_NHIET >= 37.5)
                isFever = 1;

            bool taskResult = true;

            // HUYET_AP must be "max/min": "120/80" gives bloodPressureMax 120 and bloodPressureMin
            // 80. A value without '/' throws IndexOutOfRangeException, and non-numeric parts throw
            // FormatException. Questions 6 to 10 and 12 default to 0 when null; questions 1 to 5
            // are passed through unchanged.
            var tiepdoKSLCovidonCovid = new CommonBusiness.EHealth.CovidKSLDTO()
            {
                personalPhoneNumber = doiTuong.SO_DIEN_THOAI,
                fullname = doiTuong.HO_TEN,
                birthday = ((DateTime)doiTuong.NGAY_SINH).ToString("dd/MM/yyyy"),

                testCovid = tiepDon.CAU_HOI_COVID_V2_5,
                isDiseases = tiepDon.CAU_HOI_COVID_V2_1,
                isFever = isFever,
                bodyTemperature = tiepDon.THAN_NHIET,
                severeReaction = tiepDon.CAU_HOI_COVID_V2_3,
                injectionVaccineFor14day = tiepDon.CAU_HOI_COVID_V2_4,
                injectionEligible = tiepDon.DU_DIEU_KIEN_TIEM,
                reason = tiepDon.LY_DO,
                doctorUsername = doctorName,
                examinationDate = convertDateTimeToLongMilliseconds((DateTime)tiepDon.NGAY_KHAM_SANG_LOC),
                planIdTC = (int)KeHoachTiemID,
                allergicReaction = tiepDon.CAU_HOI_COVID_V2_2,
                allergyHistory = tiepDon.DI_UNG,
                weekOfPregnant = (int)tiepDon.TUOI_THAI,
                dataSource = 1,
                breath = (int)tiepDon.NHIP_THO,
                pulse = (int)tiepDon.MACH,
                bloodPressureMax = int.Parse(tiepDon.HUYET_AP.Split('/')[0]),
                bloodPressureMin = int.Parse(tiepDon.HUYET_AP.Split('/')[1]),
                spo2Score = (int)tiepDon.SPO2,
                isAbnormalSigns = tiepDon.CAU_HOI_COVID_V2_10 ?? 0,
                isPerceptualDisorder = tiepDon.CAU_HOI_COVID_V2_12 ?? 0,
                isCoagulation = tiepDon.CAU_HOI_COVID_V2_8 ?? 0,
                isImmunodeficiency = tiepDon.CAU_HOI_COVID_V2_7 ?? 0,
                isImmunoglobulinFor90day = tiepDon.CAU_HOI_COVID_V2_6 ?? 0,
                healthfacilitiesId = tiepDon.CHUYEN_DEN,
                pregnant = tiepDon.CAU_HOI_COVID_V2_9 ?? 0
            };

            JavaScriptSerializer json_serializer = new JavaScriptSerializer();

            // Like reception, the DTO is wrapped under a "data" key.
            var body = json_serializer.Serialize(new { data = tiepdoKSLCovidonCovid });
            var content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");

            var token = await GetToken_HSSK();
            // Same endpoint as the reception step; HSSK receives a screening DTO instead of a
            // reception DTO.
            var postUri = "http://203.0.113.21:8000/api/v1/patients/step-reception-vaccinated";

            var httpClient = new HttpClient() { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", token) } };

            var response = await httpClient.PostAsync(postUri, content);
            var body1 = await response.Content.ReadAsStringAsync();

            // A non-2xx status is logged with the response text and reported as false; no local
            // data changes either way.
            if (!response.IsSuccessStatusCode)
            {
                var msg = await response.Content.ReadAsStringAsync();
                log.ErrorFormat("Khong the gui thong tin ke hoach tiem {0} sang he thong HSSK. Chi tiết: {1}", KeHoachTiemID, msg);
                taskResult = false;
            }
            else
            {
                log.InfoFormat("Gui thong tin ke hoach tiem {0} sang he thong HSSK thanh cong", KeHoachTiemID);
            }

            return taskResult;

        }

        #endregion
    }
}
