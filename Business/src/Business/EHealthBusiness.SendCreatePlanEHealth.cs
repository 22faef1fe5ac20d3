/*
 * Builds a vaccination-plan payload from a stored plan and sends it as JSON to a remote
 * health-record service under a bearer token. The plan is loaded first, then its facility and that
 * facility's province, district and ward codes. Next come the facility's staff, the first vaccine
 * lot and vaccine, and every patient attached to the plan; these are mapped into nested objects
 * that end up in one root object. After a successful post the reply is handed to
 * UpdateHsskIdSauKhiTaoKeHoachTiem. The method's boolean result only reflects whether the plan was
 * found and whether the HTTP status was a success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using AutoMapper;
using Business.Business.KhoVatTu;
using Business.CommonBusiness;
using Business.CommonBusiness.EHealth;
using DAL.Mongo;
using log4net;
using Model.TCMR;
using System.Text;
using System.Web.Script.Serialization;
using Z.EntityFramework.Plus;

namespace Business.Business
{
    public partial class EHealthBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Returns false when the plan is missing or the service answers with a non-success status;
        /// other missing records, transport exceptions and unreadable replies are logged or thrown.
        /// </summary>
        public async Task<bool> SendCreatePlanEHealth(decimal KeHoachTiemID)
        {
            // Starts as true and is cleared only by the non-success status branch below, so a
            // success status with an unreadable body still returns true.
            bool kqGui = true;

            // Each helper shares this instance's context, so all lookups below read through the
            // same data session.
            DoiTuong2CovidBusiness doiTuong2Covid = new DoiTuong2CovidBusiness(this.context);
            CosotiemchungBusiness csBusi = new CosotiemchungBusiness(this.context);
            KeHoachTiemBusiness KeHoachTiemBusi = new KeHoachTiemBusiness(this.context);
            KeHoachTiemChiTietBusiness KeHoachTiemChiTietBusi = new KeHoachTiemChiTietBusiness(this.context);
            CanBoBusiness csBusiness = new CanBoBusiness(this.context);
            ThanhPhanBuoiTiemNewBusiness ThanhPhanBuoiTiemNewBusi = new ThanhPhanBuoiTiemNewBusiness(this.context);
            DanhSachTreTiemBusiness DanhSachTreTiemBusi = new DanhSachTreTiemBusiness(this.context);
            DanhSachVacxinTiemBusiness DanhSachVacxinTiemBusi = new DanhSachVacxinTiemBusiness(this.context);
            KhoVatTuBusiness vt2Busi = new KhoVatTuBusiness(this.context);
            TinhBusiness tinhBusi = new TinhBusiness(this.context);
            HuyenBusiness huyenBusi = new HuyenBusiness(this.context);
            XaBusiness xaBusi = new XaBusiness(this.context);
            // Unlike the other helpers, this store helper is built without the shared context.
            var khoData = new global::Business.Business.KhoVatTu.KhoBusiness();
            NhaSanXuatVatTuBusiness vatTuBusiness = new NhaSanXuatVatTuBusiness(this.context);
            QuocGiaBusiness quocGiaBusi = new QuocGiaBusiness(this.context);
            DanTocBusiness danTocBusiness = new DanTocBusiness(this.context);
            VacXin2Business vacxinBusi = new VacXin2Business(this.context);


            //Map data
            CommonBusiness.EHealth.KeHoachTiemCovid data = new CommonBusiness.EHealth.KeHoachTiemCovid();
            var keHoachTiem = KeHoachTiemBusi.GetKeHoachTiemByID(KeHoachTiemID);
            // A missing plan is logged and reported as false.
            if (keHoachTiem == null)
            {
                log.ErrorFormat("Gui ke hoach tiem import sang he thong HSSK: Khong tim thay ke hoach tiem id {0}", KeHoachTiemID);
                return false;
            }
            // A plan with no facility id is looked up as facility 0.
            var coSoTiemChung = csBusi.GetCoSoByCoSoID(keHoachTiem.CO_SO_ID ?? 0);
            // A missing facility is only logged; every facility-derived field below then becomes
            // null through the null-conditional reads, and the send still goes ahead.
            if (coSoTiemChung == null)
            {
                log.ErrorFormat("Gui ke hoach tiem import sang he thong HSSK: Khong tim thay co so tiem chung id {0}", keHoachTiem.CO_SO_ID);
            }
            var tinh = tinhBusi.GetTinhById(coSoTiemChung?.TINH_ID);
            var huyen = huyenBusi.GetHuyenById(coSoTiemChung?.HUYEN_ID);
            var xa = xaBusi.GetXaById(coSoTiemChung?.XA_ID);

            var ekipImmu = new CommonBusiness.EHealth.EkipImmunizationDTO();
            ekipImmu.ekipImmunizationDTO = new CommonBusiness.EHealth.EkipImmunizationOverviewDTO();
            ekipImmu.ekipImmunizationDTO.ekipName = coSoTiemChung?.TENCOSO;
            ekipImmu.ekipImmunizationDTO.ekipCode = "";
            ekipImmu.ekipImmunizationDTO.healthfacilitiesId = coSoTiemChung?.COSO_ID.ToString();
            ekipImmu.ekipImmunizationDTO.healthfacilitiesName = coSoTiemChung?.MA_CSKCB;
            // The pattern is year-month-day, so the 5th of March 2021 becomes "2021-03-05", unlike
            // the dd/MM/yyyy dates used in the plan body.
            ekipImmu.ekipImmunizationDTO.dateFrom = keHoachTiem?.NGAY_BAT_DAU?.ToString("yyyy-MM-dd");
            // The end is the start plus the full day count, so a start on day 5 with 3 days gives
            // day 8. The appointment end below subtracts one and gives day 7.
            ekipImmu.ekipImmunizationDTO.dateTo = keHoachTiem?.NGAY_BAT_DAU?.AddDays((double)keHoachTiem.SO_NGAY_TIEM).ToString("yyyy-MM-dd");
            ekipImmu.ekipImmunizationDTO.immunizationPlace = coSoTiemChung?.TENCOSO;
            ekipImmu.ekipImmunizationDTO.telephoneNumber = coSoTiemChung?.DIENTHOAI;
            ekipImmu.ekipImmunizationDTO.provinceId = tinh?.GSO_ID;
            ekipImmu.ekipImmunizationDTO.districtId = huyen?.GSO_ID;
            ekipImmu.ekipImmunizationDTO.wardId = xa?.GSO_ID;

            //map cam bo
            ekipImmu.ekipImmunizationDetailDTOS = new List<CommonBusiness.EHealth.EkipImmunizationDetailDTOS>();
            // One staff list, taken from the plan's facility, feeds both the team members here and
            // every role list below.
            var listCanbo = csBusiness.GetListCanBoByCoSoID(keHoachTiem.CO_SO_ID ?? 0);
            foreach (var item in listCanbo)
            {
                ekipImmu.ekipImmunizationDetailDTOS.Add(new CommonBusiness.EHealth.EkipImmunizationDetailDTOS()
                {
                    memberName = item?.TEN_CAN_BO,
                    practisingCertificate = "",
                    identification = "",
                    description = item?.GHI_CHU,
                    telephone = item?.DIENTHOAI,
                    rank = "",
                    isLeader = ""
                });
            }
            // Only the id and name are kept, which is all the position entries read.
            var danhSachCanBoModels = listCanbo.Select(c => new CommonBusiness.CAN_BO_MODEL { CAN_BO_ID = c.CAN_BO_ID, TEN_CAN_BO = c.TEN_CAN_BO }).ToList();

            // All four role lists point at the same list instance, so every staff member is placed
            // in every role. The first member acts as both responsible officer and invitation
            // signer, and both are null when the facility has no staff.
            var ekipTiemDichVu = new CommonBusiness.E_KIP_TIEM_DICH_VU
            {
                ListCanBoTiepDon = danhSachCanBoModels,
                ListCanBoSangLoc = danhSachCanBoModels,
                ListCanBoTiem = danhSachCanBoModels,
                ListCanBoSauTiem = danhSachCanBoModels,
                CanBoKyThuMoi = danhSachCanBoModels.Count > 0 ? danhSachCanBoModels[0] : null,
                CanBoPhuTrach = danhSachCanBoModels.Count > 0 ? danhSachCanBoModels[0] : null,
            };

            // Position entries are numbered 1 to 6. Positions 1 and 6 always get exactly one entry
            // each, while positions 2 to 5 get one entry per staff member. With 3 staff the list
            // holds 4×3+2 = 14 entries; with none it holds 2 entries whose doctor id and name are
            // null.
            var hssk = new List<CommonBusiness.EHealth.CovidPositionPlanDTOS>();
            {
                var item = new CommonBusiness.EHealth.CovidPositionPlanDTOS();
                item.doctorId = ekipTiemDichVu?.CanBoPhuTrach?.CAN_BO_ID?.ToString();
                item.doctorName = ekipTiemDichVu?.CanBoPhuTrach?.TEN_CAN_BO;
                item.isDelete = false;
                item.position = 1;
                hssk.Add(item);
            }

            // Each of these four loops has the same body and differs only in the position number
            // it writes.
            foreach (var can in ekipTiemDichVu.ListCanBoTiepDon)
            {
                var item = new CommonBusiness.EHealth.CovidPositionPlanDTOS();
                item.doctorId = can?.CAN_BO_ID?.ToString();
                item.doctorName = can?.TEN_CAN_BO;
                item.isDelete = false;
                item.position = 2;
                hssk.Add(item);
            }
            foreach (var can in ekipTiemDichVu.ListCanBoSangLoc)
            {
                var item = new CommonBusiness.EHealth.CovidPositionPlanDTOS();
                item.doctorId = can?.CAN_BO_ID?.ToString();
                item.doctorName = can?.TEN_CAN_BO;
                item.isDelete = false;
                item.position = 3;
                hssk.Add(item);
            }
            foreach (var can in ekipTiemDichVu.ListCanBoTiem)
            {
                var item = new CommonBusiness.EHealth.CovidPositionPlanDTOS();
                item.doctorId = can?.CAN_BO_ID?.ToString();
                item.doctorName = can?.TEN_CAN_BO;
                item.isDelete = false;
                item.position = 4;
                hssk.Add(item);
            }
            foreach (var can in ekipTiemDichVu.ListCanBoSauTiem)
            {
                var item = new CommonBusiness.EHealth.CovidPositionPlanDTOS();
                item.doctorId = can?.CAN_BO_ID?.ToString();
                item.doctorName = can?.TEN_CAN_BO;
                item.isDelete = false;
                item.position = 5;
                hssk.Add(item);
            }
            {
                var item = new CommonBusiness.EHealth.CovidPositionPlanDTOS();
                item.doctorId = ekipTiemDichVu?.CanBoKyThuMoi?.CAN_BO_ID?.ToString();
                item.doctorName = ekipTiemDichVu?.CanBoKyThuMoi?.TEN_CAN_BO;
                item.isDelete = false;
                item.position = 6;
                hssk.Add(item);
            }

            // Only the first lot returned for the plan is used; its expiry comes from the store
            // detail looked up by that lot's item id.
            var vacxinSoLo = vt2Busi.GetDanhSachSoLoVacXin(KeHoachTiemID).FirstOrDefault();
            CommonBusiness.KhoVatTu.KhoChiTietDto vatTuViewModel = null;
            if (vacxinSoLo != null)
            {
                vatTuViewModel = khoData.GetKhoChiTietById(vacxinSoLo.VatTuID);
            }
            // Only the first vaccine is used. When there is none, a fixed vaccine name is sent
            // instead.
            var vacxin = vacxinBusi.GetDanhSachVacxinByKeHoachTiem(KeHoachTiemID)?.FirstOrDefault();

            data.planIdTC = KeHoachTiemID;
            data.ekipImmunizationDTO = ekipImmu;
            data.injectionAppointmentDate = keHoachTiem?.NGAY_BAT_DAU?.ToString("dd/MM/yyyy");
            // Subtracting one makes the end date inclusive: a plan of 1 day starts and ends on the
            // same date.
            data.injectionAppointmentToDate = keHoachTiem?.NGAY_BAT_DAU?.AddDays((double)(keHoachTiem.SO_NGAY_TIEM - 1)).ToString("dd/MM/yyyy");
            
            data._injectionAppointmentDateConverted = null;
            data.injectionNumber = null;
            data.injectionPlace = coSoTiemChung?.TENCOSO;
            // With no vaccine lot, the batch number is an empty string rather than null.
            data.batchNumber = vacxinSoLo != null ? vacxinSoLo.SoLo : "";
            data.isDelete = false;
            data.isSmsCovidPlan = false;
            // The name joins facility name, start date and plan id with spaces; a missing facility
            // leaves a leading space.
            data.planName = $"{coSoTiemChung?.TENCOSO} {keHoachTiem?.NGAY_BAT_DAU?.ToString("dd/MM/yyyy")} {KeHoachTiemID}";
            data.status = 1;
            data.vaccineId = null;
            data.vaccineName = vacxin != null ? vacxin.TEN_VACXIN : "COVID-19 Vaccine AstraZeneca";
            data.provinceId = tinh?.GSO_ID;
            data.districtId = huyen?.GSO_ID;
            data.wardId = xa?.GSO_ID;
            data.injectionAppointmentStatus = null;
            data.healthfacilityId = coSoTiemChung?.MA_CSKCB;
            data.producerId = null;
            // The producer name is a fixed value and does not follow the vaccine found above.
            data.producerName = "AstraZeneca";
            // The expiry is null when either the lot or its store detail was not found.
            data.expiryDate = vatTuViewModel?.HanDung?.ToString("dd/MM/yyyy");
            data._expiryDateConverted = null;
            data.covidPositionPlanDTOS = hssk;

            data.covidPlanDetailsDTOS = new List<CommonBusiness.EHealth.CovidPlanDetailsDTOS>();
            var danhSachTiem = doiTuong2Covid.GetAllDoiTuongByKehoachtiem(KeHoachTiemID);

            // Every address lookup below runs again for each patient, and the province and ward
            // lookups run twice per patient.
            foreach (var item in danhSachTiem)
            {
                QUOC_GIA data_QG = null;
                // Nationality is looked up only when the patient has a country id; otherwise the
                // nation code is sent as null.
                if (item.QUOC_GIA_ID.HasValue)
                {
                    data_QG = quocGiaBusi.GetByID(item.QUOC_GIA_ID.Value);
                }

                var tcqg = new CommonBusiness.EHealth.CovidPatientTCQG();
                tcqg.patientIdTC = item.DOI_TUONG_2_ID;
                // A missing birth date is not sent as null: it formats the default DateTime value
                // instead.
                tcqg.birthday = item.NGAY_SINH.GetValueOrDefault().ToString("dd/MM/yyyy");
                tcqg.currentAddress = item.DIA_CHI;
                // Both this district and the resident district come from the registered district
                // id. A missing id gives an empty string, but an id that matches no district gives
                // null.
                tcqg.districtId = item.HUYEN_DANG_KY_ID != null ? huyenBusi.GetHuyenById((int)item.HUYEN_DANG_KY_ID.Value)?.GSO_ID : "";
                tcqg.fullName = item.HO_TEN;
                // The gender value is converted by mapGioiTinhHSSK before it is sent.
                tcqg.genderId = mapGioiTinhHSSK(item.GIOI_TINH);
                tcqg.healthNumberInsurance = item.THE_BHYT;
                tcqg.healthfacilitiesId = coSoTiemChung?.MA_CSKCB;
                tcqg.personalPhoneNumber = item.SO_DIEN_THOAI;
                tcqg.provinceId = tinhBusi.GetTinhById(item.TINH_ID)?.GSO_ID;
                tcqg.residentAddress = item.DIA_CHI_DANG_KY;
                tcqg.residentDistrict = item.HUYEN_DANG_KY_ID != null ? huyenBusi.GetHuyenById((int)item.HUYEN_DANG_KY_ID.Value)?.GSO_ID : "";
                tcqg.residentProvince = tinhBusi.GetTinhById(item.TINH_ID)?.GSO_ID;
                tcqg.residentVillage = null;
                // The ward and resident ward both come from the registered ward id, with the same
                // empty-string versus null split as the districts.
                tcqg.residentWard = item.XA_DANG_KY_ID != null ? xaBusi.GetXaById((int)item.XA_DANG_KY_ID.Value)?.GSO_ID : "";
                tcqg.villageId = null;
                tcqg.wardId = item.XA_DANG_KY_ID != null ? xaBusi.GetXaById((int)item.XA_DANG_KY_ID.Value)?.GSO_ID : "";
                tcqg.patientId = (int?)item?.HSSK_ID;
                // Patients with no category value are sent with 10.
                tcqg.@object = item?.DT_T_COVID != null ? (int)item?.DT_T_COVID : 10;
                // Empty strings in identification, workplace and job are sent as null, so the
                // receiver never gets "" for these three fields.
                tcqg.identification = string.IsNullOrEmpty(item.MA_DINH_DANH) ? null : item.MA_DINH_DANH;
                tcqg.workPlace = string.IsNullOrEmpty(item.NOI_CONG_TAC) ? null : item.NOI_CONG_TAC;
                tcqg.nationId = data_QG?.MA_QUOC_GIA;
                tcqg.ethnicity = item.DAN_TOC_ID != null ? danTocBusiness.GetDanTocById(item.DAN_TOC_ID)?.GSO_ID : null;
                tcqg.medicalIdentifierCode = item.MA_DD_YTE;
                tcqg.jobName = string.IsNullOrEmpty(item.NGHE_NGHIEP) ? null : item.NGHE_NGHIEP;

                // Each patient is wrapped with the delete and SMS flags off and no SMS date.
                var list = new CommonBusiness.EHealth.CovidPlanDetailsDTOS();

                list.isDelete = false;
                list.isSms = false;
                list.isSmsSuccessful = null;
                list.covidPatientTCQG = tcqg;
                list.smsDate = null;

                data.covidPlanDetailsDTOS.Add(list);
            }
            //end map

            string DataString = new JavaScriptSerializer().Serialize(new CommonBusiness.EHealth.BaseResponsePost<CommonBusiness.EHealth.KeHoachTiemCovid>(data));
            // Only the plan id and the number of patients are written to the log.
            log.InfoFormat("Gui ke hoach tiem import sang he thong HSSK: Ke hoach tiem id {0}, so doi tuong {1}", KeHoachTiemID, data.covidPlanDetailsDTOS.Count);
            var content = new StringContent(DataString, Encoding.UTF8, "application/json");

            // The token is fetched on every call, after the whole payload has been built.
            var token = await GetToken_HSSK_New();
            string SEND_URL = "http://10.254.143.37:8003/api/v1/immunization/covid-plans/create-TCQG";

            var client = new HttpClient();

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            // A transport failure throws here and leaves the method, so none of the status logging
            // below runs.
            var response = await client.PostAsync(SEND_URL, content);
            var result = await response.Content.ReadAsStringAsync();


            ResponseTaoKeHoachTiemHSSK body = null;
            // A non-success status logs the reply text and makes the method return false without
            // calling the update step.
            if (!response.IsSuccessStatusCode)
            {
                var resresult = await response.Content.ReadAsStringAsync();
                log.ErrorFormat("Gui ke hoach tiem import sang he thong HSSK: Co loi. Ke hoach tiem id {0}. Response: {1}", KeHoachTiemID, resresult);
                kqGui = false;
            }
            else
            {
                log.InfoFormat("Gui ke hoach tiem import sang he thong HSSK: Thanh cong. Ke hoach tiem id {0}", KeHoachTiemID);
                try
                {
                    // If the reply cannot be read as ResponseTaoKeHoachTiemHSSK, the error is only
                    // logged and body stays null.
                    body = await response.Content.ReadAsAsync<ResponseTaoKeHoachTiemHSSK>();
                }
                catch (Exception)
                {
                    log.ErrorFormat("Gui ke hoach tiem import sang he thong HSSK: Loi doc du lieu tra ve");
                }

                // This runs after any success status, so it receives null when the read above
                // failed.
                UpdateHsskIdSauKhiTaoKeHoachTiem(body);
            }

            return kqGui;
        }
    }
}
