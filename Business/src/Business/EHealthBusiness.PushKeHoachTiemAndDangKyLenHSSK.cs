/*
 * Builds a COVID vaccination plan document for one KeHoachTiem record and inserts it into a
 * MongoDB collection; it does not call a remote service itself. PushKeHoachTiemAndDangKyLenHSSK
 * loads the plan, its facility and that facility's province, district and ward. It then fills
 * three parts in order: a team overview with the facility's staff, a position list built from the
 * plan's session team, and one detail entry per registered subject. Area fields carry each area
 * record's GSO_ID. It returns false only when the plan is missing; a missing facility is logged
 * and the document is still built.
 */
using AutoMapper;
using Business.Business.KhoVatTu;
using Business.CommonBusiness;
using Business.CommonBusiness.EHealth;
using Business.CommonBusiness.KhoVatTu;
using DAL.Mongo;
using log4net;
using log4net.Repository.Hierarchy;
using MongoDB.Driver;
using Newtonsoft.Json;
using Payment.Utility;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web.UI;

namespace Business.Business
{
    public partial class EHealthBusiness : GenericBussiness<Object>
    {
        /// <summary>
        /// Returns true once the insert finishes; exceptions from the lookups or the insert are not
        /// caught here and surface as a faulted task.
        /// </summary>
        public async Task<bool> PushKeHoachTiemAndDangKyLenHSSK(decimal KeHoachTiemID)
        {
            // Every helper except khoBusiness is built on this class's context, so all of them
            // read through that one context.
            var doiTuongBusiness = new DoiTuong2CovidBusiness(context);
            var coSoTiemChungBusiness = new CosotiemchungBusiness(context);
            var kehoachtiemBusiness = new KeHoachTiemBusiness(context);
            var canBoBusiness = new CanBoBusiness(context);
            var thanhphanBuoiTiemBusiness = new ThanhPhanBuoiTiemNewBusiness(context);
            var khoVatTuBusiness = new KhoVatTuBusiness(context);
            var tinhBusiness = new TinhBusiness(context);
            var huyenBusiness = new HuyenBusiness(context);
            var xaBusiness = new XaBusiness(context);
            var khoBusiness = new KhoVatTu.KhoBusiness();
            var quocGiaBusiness = new QuocGiaBusiness(context);
            var danTocBusiness = new DanTocBusiness(context);
            var vacxinBusiness = new VacXin2Business(context);


            var bodyCreatePlan = new KeHoachTiemCovid();
            var keHoachTiem = kehoachtiemBusiness.GetKeHoachTiemByID(KeHoachTiemID);

            // Nothing else can be built without the plan, so the call stops here and nothing is
            // written to MongoDB.
            if (keHoachTiem == null)
            {
                log.ErrorFormat("Gui ke hoach tiem sang he thong HSSK: Khong tim thay ke hoach tiem id {0}", KeHoachTiemID);
                return false;
            }

            // Gui ke hoach tiem
            var coSoTiemChung = coSoTiemChungBusiness.GetCoSoByCoSoID(keHoachTiem.CO_SO_ID ?? 0);

            // Unlike the missing-plan case, this only logs: the area lookups below then receive
            // null IDs, and every field read through coSoTiemChung?. becomes null.
            if (coSoTiemChung == null)
            {
                log.ErrorFormat("Gui ke hoach tiem sang he thong HSSK: Khong tim thay co so tiem chung id {0}",
                    keHoachTiem.CO_SO_ID);
            }

            var tinh = tinhBusiness.GetTinhById(coSoTiemChung?.TINH_ID);
            var huyen = huyenBusiness.GetHuyenById((int?)coSoTiemChung?.HUYEN_ID);
            var xa = xaBusiness.GetXaById((int?)coSoTiemChung?.XA_ID);

            // ekipImmunizationDTO
            var ekipImmunizationDTO = new EkipImmunizationDTO();
            ekipImmunizationDTO.ekipImmunizationDTO = new EkipImmunizationOverviewDTO();
            ekipImmunizationDTO.ekipImmunizationDTO.ekipName = coSoTiemChung?.TENCOSO;
            ekipImmunizationDTO.ekipImmunizationDTO.ekipCode = "";
            // The facility is identified here by COSO_ID, while healthfacilitiesName and the
            // plan's healthfacilityId carry MA_CSKCB.
            ekipImmunizationDTO.ekipImmunizationDTO.healthfacilitiesId = coSoTiemChung?.COSO_ID.ToString();
            ekipImmunizationDTO.ekipImmunizationDTO.healthfacilitiesName = coSoTiemChung?.MA_CSKCB;
            // The pattern is year-month-day, so a start of 5 March 2021 is sent as "2021-03-05".
            // Other dates in this payload use "dd/MM/yyyy".
            ekipImmunizationDTO.ekipImmunizationDTO.dateFrom =
                keHoachTiem?.NGAY_BAT_DAU.GetValueOrDefault().ToString("yyyy-MM-dd");
            // The end date adds the full SO_NGAY_TIEM. For a start of 5 March 2021 with
            // SO_NGAY_TIEM 3 this gives "2021-03-08", while injectionAppointmentToDate below
            // subtracts one day and gives "07/03/2021". A null NGAY_BAT_DAU falls back to
            // DateTime.MinValue.
            ekipImmunizationDTO.ekipImmunizationDTO.dateTo = keHoachTiem?.NGAY_BAT_DAU.GetValueOrDefault().AddDays(keHoachTiem.SO_NGAY_TIEM)
                .ToString("yyyy-MM-dd");
            ekipImmunizationDTO.ekipImmunizationDTO.immunizationPlace = coSoTiemChung?.TENCOSO;
            ekipImmunizationDTO.ekipImmunizationDTO.telephoneNumber = coSoTiemChung?.DIENTHOAI;
            // These are the GSO_IDs of the facility's province, district and ward, and they are
            // reused for the plan's own area fields. Each one is null when the facility or the
            // area record is missing.
            ekipImmunizationDTO.ekipImmunizationDTO.provinceId = tinh?.GSO_ID;
            ekipImmunizationDTO.ekipImmunizationDTO.districtId = huyen?.GSO_ID;
            ekipImmunizationDTO.ekipImmunizationDTO.wardId = xa?.GSO_ID;
            ekipImmunizationDTO.ekipImmunizationDetailDTOS = new List<EkipImmunizationDetailDTOS>();
            // CO_SO_ID falls back to 0 when null. The list depends only on the facility, not on
            // this plan.
            var listThanhVienTiem = canBoBusiness.GetListCanBoByCoSoID(keHoachTiem.CO_SO_ID ?? 0);

            foreach (var canBo in listThanhVienTiem)
            {
                // Fields with no source here are sent as empty strings rather than null.
                var ekipImmunizationDetailDTO = new EkipImmunizationDetailDTOS();
                ekipImmunizationDetailDTO.memberName = canBo?.TEN_CAN_BO;
                ekipImmunizationDetailDTO.practisingCertificate = "";
                ekipImmunizationDetailDTO.identification = "";
                ekipImmunizationDetailDTO.description = canBo?.GHI_CHU;
                ekipImmunizationDetailDTO.telephone = canBo?.DIENTHOAI;
                ekipImmunizationDetailDTO.rank = "";
                ekipImmunizationDetailDTO.isLeader = "";
                ekipImmunizationDTO.ekipImmunizationDetailDTOS.Add(ekipImmunizationDetailDTO);
            }

            // This ekip feeds the position list: one entry for CanBoPhuTrach, one per member of
            // each of the four lists, and one for CanBoKyThuMoi, with position codes 1 to 6 by
            // role.
            var themBuoiTiemWithBacSi = thanhphanBuoiTiemBusiness.GetEkipTiemByKeHoachTiem(KeHoachTiemID);

            // covidPositionPlanDTOS
            var covidPositionPlanDTOS = new List<CovidPositionPlanDTOS>();
            var covidPositionPlanDTO = new CovidPositionPlanDTOS();

            // bacsi
            covidPositionPlanDTO.doctorId = themBuoiTiemWithBacSi?.CanBoPhuTrach?.CAN_BO_ID.GetValueOrDefault().ToString();
            covidPositionPlanDTO.doctorName = themBuoiTiemWithBacSi?.CanBoPhuTrach?.TEN_CAN_BO;
            covidPositionPlanDTO.isDelete = false;
            covidPositionPlanDTO.position = 1;
            covidPositionPlanDTOS.Add(covidPositionPlanDTO);

            // tiepdon
            foreach (var canBo in themBuoiTiemWithBacSi.ListCanBoTiepDon)
            {
                covidPositionPlanDTO = new CovidPositionPlanDTOS();
                covidPositionPlanDTO.doctorId = canBo?.CAN_BO_ID.GetValueOrDefault().ToString();
                covidPositionPlanDTO.doctorName = canBo?.TEN_CAN_BO;
                covidPositionPlanDTO.isDelete = false;
                // The position value is all that separates the role lists. Each loop uses its own
                // code, 2 to 5, in the order shown.
                covidPositionPlanDTO.position = 2;
                covidPositionPlanDTOS.Add(covidPositionPlanDTO);
            }

            //sanglocsangtuyen
            foreach (var canBo in themBuoiTiemWithBacSi.ListCanBoSangLoc)
            {
                covidPositionPlanDTO = new CovidPositionPlanDTOS();
                covidPositionPlanDTO.doctorId = canBo?.CAN_BO_ID.GetValueOrDefault().ToString();
                covidPositionPlanDTO.doctorName = canBo?.TEN_CAN_BO;
                covidPositionPlanDTO.isDelete = false;
                covidPositionPlanDTO.position = 3;
                covidPositionPlanDTOS.Add(covidPositionPlanDTO);
            }

            // cantiem
            foreach (var canBo in themBuoiTiemWithBacSi.ListCanBoTiem)
            {
                covidPositionPlanDTO = new CovidPositionPlanDTOS();
                covidPositionPlanDTO.doctorId = canBo?.CAN_BO_ID.GetValueOrDefault().ToString();
                covidPositionPlanDTO.doctorName = canBo?.TEN_CAN_BO;
                covidPositionPlanDTO.isDelete = false;
                covidPositionPlanDTO.position = 4;
                covidPositionPlanDTOS.Add(covidPositionPlanDTO);
            }

            // cantab
            foreach (var canBo in themBuoiTiemWithBacSi.ListCanBoSauTiem)
            {
                covidPositionPlanDTO = new CovidPositionPlanDTOS();
                covidPositionPlanDTO.doctorId = canBo?.CAN_BO_ID.GetValueOrDefault().ToString();
                covidPositionPlanDTO.doctorName = canBo?.TEN_CAN_BO;
                covidPositionPlanDTO.isDelete = false;
                covidPositionPlanDTO.position = 5;
                covidPositionPlanDTOS.Add(covidPositionPlanDTO);
            }

            // thucky
            covidPositionPlanDTO = new CovidPositionPlanDTOS();
            // As with position 1, this entry is added even when CanBoKyThuMoi is null.
            covidPositionPlanDTO.doctorId = themBuoiTiemWithBacSi?.CanBoKyThuMoi?.CAN_BO_ID.GetValueOrDefault().ToString();
            covidPositionPlanDTO.doctorName = themBuoiTiemWithBacSi?.CanBoKyThuMoi?.TEN_CAN_BO;
            covidPositionPlanDTO.isDelete = false;
            covidPositionPlanDTO.position = 6;
            covidPositionPlanDTOS.Add(covidPositionPlanDTO);

            // vacxin
            var lotVacxin = khoVatTuBusiness.GetDanhSachSoLoVacXin(KeHoachTiemID).FirstOrDefault();
            KhoChiTietDto khoChiTietDto = null;
            // Without a lot, khoChiTietDto stays null and expiryDate is sent as null.
            if (lotVacxin != null)
            {
                khoChiTietDto = khoBusiness.GetKhoChiTietById(lotVacxin.VatTuID);
            }

            // vaccine
            var vaccine = vacxinBusiness.GetDanhSachVacxinByKeHoachTiem(KeHoachTiemID)?.FirstOrDefault();

            // chi tiet ke hoach tiem
            bodyCreatePlan.planIdTC = KeHoachTiemID;
            bodyCreatePlan.ekipImmunizationDTO = ekipImmunizationDTO;
            bodyCreatePlan.injectionAppointmentDate = keHoachTiem?.NGAY_BAT_DAU.GetValueOrDefault().ToString("dd/MM/yyyy");
            // The end date is inclusive: with SO_NGAY_TIEM 1, the plan starts and ends on the same
            // day.
            bodyCreatePlan.injectionAppointmentToDate = keHoachTiem?.NGAY_BAT_DAU.GetValueOrDefault().AddDays(keHoachTiem.SO_NGAY_TIEM - 1)
                .ToString("dd/MM/yyyy");
            bodyCreatePlan._injectionAppointmentDateConverted = null;
            bodyCreatePlan.injectionNumber = null;
            bodyCreatePlan.injectionPlace = coSoTiemChung?.TENCOSO;
            // A missing lot is marked by an empty string, not null.
            bodyCreatePlan.batchNumber = lotVacxin != null ? lotVacxin.SoLo : "";
            bodyCreatePlan.isDelete = false;
            bodyCreatePlan.isSmsCovidPlan = false;
            // Facility name, start date and plan id joined by spaces, e.g. "X 05/03/2021 42".
            // Without a facility, the null name concatenates as empty and leaves a leading space.
            bodyCreatePlan.planName = coSoTiemChung?.TENCOSO + " " + keHoachTiem?.NGAY_BAT_DAU.GetValueOrDefault().ToString("dd/MM/yyyy") + " " + KeHoachTiemID;
            bodyCreatePlan.status = 1; // gui moi tao la unexcuted 
            bodyCreatePlan.vaccineId = null;
            bodyCreatePlan.vaccineName = vaccine?.TEN_THUONG_MAI;
            bodyCreatePlan.provinceId = tinh?.GSO_ID;
            bodyCreatePlan.districtId = huyen?.GSO_ID;
            bodyCreatePlan.wardId = xa?.GSO_ID;
            bodyCreatePlan.injectionAppointmentStatus = null;
            bodyCreatePlan.healthfacilityId = coSoTiemChung?.MA_CSKCB;
            bodyCreatePlan.producerId = null;
            // The producer name is a fixed value, independent of the vaccine found above.
            bodyCreatePlan.producerName = "AstraZeneca";
            // Null when no lot or stock detail was found. A detail with no HanDung gives
            // "01/01/0001".
            bodyCreatePlan.expiryDate = khoChiTietDto?.HanDung.GetValueOrDefault().ToString("dd/MM/yyyy");
            bodyCreatePlan._expiryDateConverted = null;

            // xu ly doi tuong
            bodyCreatePlan.covidPositionPlanDTOS = covidPositionPlanDTOS;
            bodyCreatePlan.covidPlanDetailsDTOS = new List<CovidPlanDetailsDTOS>();
            // One detail entry is added per subject returned for the plan. An empty result still
            // inserts the plan, with an empty list.
            foreach (var doiTuong in doiTuongBusiness.GetAllDoiTuongByKehoachtiem(KeHoachTiemID))
            {
                // The country lookup runs only when QUOC_GIA_ID is set, and only its MA_QUOC_GIA
                // is used.
                var quocGia = doiTuong.QUOC_GIA_ID != null ? quocGiaBusiness.GetByID(doiTuong.QUOC_GIA_ID.Value) : null;
                var doiTuongCovidHssk = new CovidPatientTCQG();
                doiTuongCovidHssk.patientIdTC = doiTuong.DOI_TUONG_2_ID;
                // A missing birth date becomes "01/01/0001" through GetValueOrDefault.
                doiTuongCovidHssk.birthday =
                    doiTuong.NGAY_SINH.GetValueOrDefault().ToString("dd/MM/yyyy");
                doiTuongCovidHssk.currentAddress = doiTuong.DIA_CHI;
                // Area codes have three states: "" when the subject has no area ID, null when the
                // ID is set but the lookup finds nothing, otherwise the GSO_ID. districtId and
                // residentDistrict both come from HUYEN_DANG_KY_ID, with a separate lookup each.
                doiTuongCovidHssk.districtId = doiTuong.HUYEN_DANG_KY_ID == null
                    ? ""
                    : huyenBusiness.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID)?.GSO_ID;
                doiTuongCovidHssk.fullName = doiTuong.HO_TEN;
                doiTuongCovidHssk.genderId = mapGioiTinhHSSK(doiTuong.GIOI_TINH);
                doiTuongCovidHssk.healthNumberInsurance = doiTuong.THE_BHYT;
                doiTuongCovidHssk.healthfacilitiesId = coSoTiemChung?.MA_CSKCB;
                doiTuongCovidHssk.personalPhoneNumber = doiTuong.SO_DIEN_THOAI;
                // Province has no "" case: TINH_ID goes straight to the lookup, and the same value
                // also fills residentProvince.
                doiTuongCovidHssk.provinceId = tinhBusiness.GetTinhById(doiTuong.TINH_ID)?.GSO_ID;
                doiTuongCovidHssk.residentAddress = doiTuong.DIA_CHI_DANG_KY;
                doiTuongCovidHssk.residentDistrict = doiTuong.HUYEN_DANG_KY_ID == null
                    ? ""
                    : huyenBusiness.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID)?.GSO_ID;
                doiTuongCovidHssk.residentProvince = tinhBusiness.GetTinhById(doiTuong.TINH_ID)?.GSO_ID;
                doiTuongCovidHssk.residentVillage = null;
                // This follows the same three-state rule as the district fields, and wardId below
                // repeats it from XA_DANG_KY_ID.
                doiTuongCovidHssk.residentWard = doiTuong.XA_DANG_KY_ID == null
                    ? ""
                    : xaBusiness.GetXaById((int)doiTuong.XA_DANG_KY_ID)?.GSO_ID;
                doiTuongCovidHssk.villageId = null;
                doiTuongCovidHssk.wardId = doiTuong.XA_DANG_KY_ID == null
                    ? ""
                    : xaBusiness.GetXaById((int)doiTuong.XA_DANG_KY_ID)?.GSO_ID;
                doiTuongCovidHssk.patientId = doiTuong?.HSSK_ID == null ? (int?)null : (int?)doiTuong?.HSSK_ID;
                // A subject with no DT_T_COVID is sent with 10.
                doiTuongCovidHssk.@object = (int)(doiTuong?.DT_T_COVID ?? 10);
                // Empty strings become null here and for workPlace and jobName. Other text fields,
                // such as MA_DD_YTE, pass through unchanged.
                doiTuongCovidHssk.identification = string.IsNullOrEmpty(doiTuong.MA_DINH_DANH) ? null : doiTuong.MA_DINH_DANH;
                doiTuongCovidHssk.workPlace = string.IsNullOrEmpty(doiTuong.NOI_CONG_TAC) ? null : doiTuong.NOI_CONG_TAC;
                doiTuongCovidHssk.nationId = quocGia != null ? quocGia.MA_QUOC_GIA : null;
                doiTuongCovidHssk.ethnicity = doiTuong.DAN_TOC_ID != null ? danTocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID)?.GSO_ID : null;
                doiTuongCovidHssk.medicalIdentifierCode = doiTuong.MA_DD_YTE;
                doiTuongCovidHssk.jobName = string.IsNullOrEmpty(doiTuong.NGHE_NGHIEP) ? null : doiTuong.NGHE_NGHIEP;
          

                // Each subject is wrapped with its SMS flags off and no SMS date.
                var covidPlatDetailsDTO = new CovidPlanDetailsDTOS();
                covidPlatDetailsDTO.isDelete = false;
                covidPlatDetailsDTO.isSms = false;
                covidPlatDetailsDTO.isSmsSuccessful = null;
                covidPlatDetailsDTO.covidPatientTCQG = doiTuongCovidHssk;
                covidPlatDetailsDTO.smsDate = null;


                bodyCreatePlan.covidPlanDetailsDTOS.Add(covidPlatDetailsDTO);
            }

            // The connection string comes from the TC_JOB_EHEALTH entry; if that entry is absent,
            // reading ConnectionString throws before any insert.
            MongoDbRepository<KeHoachTiemCovid> mgbody = new MongoDbRepository<KeHoachTiemCovid>(ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString);
            await mgbody.Collection.InsertOneAsync(bodyCreatePlan);
            return true;
        }

  
    }
}
