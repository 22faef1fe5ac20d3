using Newtonsoft.Json;
using MongoDB.Bson;
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness.EHealth
{
    /// <summary>
    /// Queue item for one COVID dose; fields marked JsonIgnore are local bookkeeping and never
    /// sent.
    /// </summary>
    public class MuiTiemCovid
    {
        /// <summary>
        /// Local document id, held back from the outgoing JSON.
        /// </summary>
        [JsonIgnore]
        public ObjectId id { get; set; }

        /// <summary>
        /// Send-attempt counter, kept locally only.
        /// </summary>
        [JsonIgnore]
        public int so_lan_gui { get; set; }

        public string patientId { get; set; }

        public string personalPhoneNumber { get; set; }

        /// <summary>
        /// Local patient key as decimal; patientId below is the outgoing string form.
        /// </summary>
        [JsonIgnore]
        public decimal doiTuongId { get; set; }

        /// <summary>
        /// DateTime source for birthday, which is sent as a long.
        /// </summary>
        [JsonIgnore]
        public DateTime? ngay_sinh { get; set; }

        [JsonIgnore]
        public DateTime? ngay_tiem { get; set; }

        public string fullname { get; set; }

        /// <summary>
        /// Numeric form of ngay_sinh for the wire.
        /// </summary>
        public long? birthday { get; set; }

        public string batchNumber { get; set; } //Số lô

        public string doctorName { get; set; } //Tên bác sĩ

        public long? expiryDate { get; set; } //Hạn sử dụng (Ngày/tháng/năm), Là lúc epiDoctor chọn lô ở tiếp đón

        public string healthfacilitiesId { get; set; } //Mã cơ sở y tế, cơ sở tiêm chủng -> Lấy ở điểm tiếp đón, trường lô

        /// <summary>
        /// Numeric counterpart of ngay_tiem.
        /// </summary>
        public long? injectionDate { get; set; } //Thời gian tiêm, Là thời gian thực hiện tiêm

        public string injectionPlace { get; set; } //Địa chỉ nơi tiêm chủng -> Là cơ sở tiêm chủng lấy ở tham số h.hfa trên QuocGia

        public int? planIdTC { get; set; }
        //  PlanId: Id kế hoạch trong EPi -> kế hoạch trong Covid (planIdTC) -> gửi lên hệ thống tích hợp dưới dim "planIdTC"
    }

    /// <summary>
    /// Post-injection reaction report; patientId is an int here but a string in MuiTiemCovid.
    /// </summary>
    public class PUSTCovid
    {
        [JsonIgnore]
        public ObjectId id { get; set; }

        [JsonIgnore]
        public int so_lan_gui { get; set; }

        public string medicalIdentifierCode { get; set; }

        /// <summary>
        /// Non-nullable, so a missing id serializes as 0.
        /// </summary>
        public int patientId { get; set; }

        public int? patientResultId { get; set; }

        public int planIdTC { get; set; }

        public string resultDate { get; set; } // Ngày thực hiện siêu âm

        public int? reactionAfterInjection { get; set; } //Có phản ứng sau tiêm

        public int? solveReactionAfterInjection { get; set; } //Cách xử lý phản ứng sau tiêm, 1,2,3,4

        public int? placeSolve { get; set; } //LocationId

        public string placeSolveOther { get; set; } //Nơi xử trí khác

        public int? currentStatus { get; set; } //CurrentLocationId

        public string currentStatusOther { get; set; } // Nơi đến sau xử trí khác

        public int reportHealthfacilities { get; set; } // Có báo cáo với cơ sở

        public string healthfacilitiesId { get; set; } // Id cơ sở xử trí 

        /// <summary>
        /// Ids only; the symptoms list below carries the detail.
        /// </summary>
        public List<int> symptomsIds { get; set; } //Danh sách id triệu chứng

        public List<PUSTCovidSymptom> symptoms { get; set; } //Danh sách triệu chứng

        public int? vaccineId { get; set; } //VaccineTypeId

        public long? injectionDate { get; set; } //Ngày tiêm chủng

        public int? doctorId { get; set; } //Id bác sĩ nhập câu hỏi xử trí

        public string doctorUsername { get; set; } //Username bác sĩ

        public int? dataSource { get; set; } //DataSource

        public int? resultId { get; set; } //Id phản ứng sau tiêm QT

        public string symptomOther { get; set; } //Triệu chứng khác

        public string vaccineName { get; set; } //Tên vacxin

        public short isSync { get; set; } //Đã đồng bộ hẳn chưa

        public short injectionsNumber { get; set; } //Lần tiêm chủng thứ mấy

        // Format cần gửi createDate và updateDate là "yyyy-MM-dd HH:mm:ss"
        public string createDate { get; set; } //Ngày tạo xử trí sau tiêm

        /// <summary>
        /// Same "yyyy-MM-dd HH:mm:ss" format as createDate.
        /// </summary>
        public string updateDate { get; set; } //Ngày cập nhật xử trí sau tiêm
    }

    public class PUSTCovidSymptom
    {
        public int? symptomId { get; set; } //id triệu chứng

        public string symptomName { get; set; } //Tên triệu chứng

        public string symptomOther { get; set; } //Triệu chứng khác

        public string symptomDesc { get; set; } //Mô tả triệu chứng

        public int? isSymptom { get; set; } //Trường is_symptom: 1-triệu chứng chính, 2-triệu chứng thông thường

        public string symptomStartDate { get; set; } //Thời điểm triệu chứng bắt đầu

        public string symptomEndDate { get; set; } //Thời điểm triệu chứng kết thúc
    }

    /// <summary>
    /// COVID injection plan with its team, patients and doctors, ready to send.
    /// </summary>
    public class KeHoachTiemCovid
    {
        [JsonIgnore]
        public ObjectId id { get; set; }

        [JsonIgnore]
        public int so_lan_gui { get; set; }

        /// <summary>
        /// Decimal here, while other classes hold planIdTC as int.
        /// </summary>
        public decimal planIdTC { get; set; }

        public EkipImmunizationDTO ekipImmunizationDTO { get; set; }

        public string injectionAppointmentDate { get; set; }

        public string injectionAppointmentToDate { get; set; }

        /// <summary>
        /// Underscore-prefixed fields are still serialized, because they carry no JsonIgnore.
        /// </summary>
        public string _injectionAppointmentDateConverted { get; set; }

        public int? injectionNumber { get; set; } //Số mũi tiêm

        public string injectionPlace { get; set; } //"Nơi tiêm chủng

        public string batchNumber { get; set; } //Mã lô

        /// <summary>
        /// Soft delete flag.
        /// </summary>
        public bool isDelete { get; set; } //Trạng Thái Xóa(True hoặc False)

        public bool isSmsCovidPlan { get; set; } //Có gửi tin nhắn cho phiếu trong kế hoạch tiêm không

        public int? planId { get; set; } //PlanId bên Epi

        public string planName { get; set; } //Tên kế hoạch tại epi

        public int? status { get; set; } //Trạng thái kế hoạch

        public string provinceId { get; set; } //Mã tỉnh nơi kế hoạch tiêm

        public int? vaccineId { get; set; } //VaccineId

        public string vaccineName { get; set; } //Tên vaccine

        public string districtId { get; set; } //Mã quận nơi kế hoạch tiêm

        public string villageId { get; set; } //Mã thôn nơi kế hoạch tiêm

        public string wardId { get; set; } //Mã phường nơi kế hoạch tiêm

        public int? injectionAppointmentStatus { get; set; } //Có lịch hẹn tiêm không

        // Id Cơ sở tiêm -> bắt buộc để sử dụng nhiều thuộc tính cho bên sở y tế
        public string healthfacilityId { get; set; }

        public int? producerId { get; set; } //Id nhà sản xuất tại epi

        public string producerName { get; set; } //Tên nhà sản xuất

        public string expiryDate { get; set; } //Ngày hết hạn tiêm

        public string _expiryDateConverted { get; set; }

        public List<CovidPlanDetailsDTOS> covidPlanDetailsDTOS { get; set; } //Danh sách trẻ trong kế hoạch

        public List<CovidPositionPlanDTOS> covidPositionPlanDTOS { get; set; } //Danh sách bác sĩ trong kế hoạch
    }

    /// <summary>
    /// Reception step for one plan detail.
    /// </summary>
    public class CovidTiepDonDTO
    {
        public int? patientId { get; set; }

        public int planDetailId { get; set; }

        public int? planId { get; set; }

        public int planIdTC { get; set; }

        public string receptionDay { get; set; }

        public string doctorName { get; set; }

        public int? doctorId { get; set; }

        public int stepsNumber { get; set; } //N-> KytuCoVid

        public int dataSource { get; set; } //3 -> Tiếp đón tích hợp DM nhà nước
    }

    /// <summary>
    /// Pre-injection screening form; yes/no answers map to 1/0, and null means no answer.
    /// </summary>
    public class CovidKSLDTO
    {
        /// <summary>
        /// Sdt trẻ
        /// </summary>
        public string personalPhoneNumber { get; set; }

        /// <summary>
        /// Họ tên trẻ
        /// </summary>
        public string fullname { get; set; }

        /// <summary>
        /// (ddMMyyyy){“birthday” : “01032016” }
        /// </summary>
        public string birthday { get; set; }

        /// <summary>
        /// Có vòng chỉ thị xét nghiệm Covid/Truy vết F1 không
        /// 1: Có
        /// 0: Không
        /// </summary>
        public short? testCovid { get; set; }

        /// <summary>
        /// Có vòng chỉ thị kiểm tra bệnh mạn tính
        /// 1: Có
        /// 0: Không
        /// </summary>
        public short? isDiseases { get; set; }

        /// <summary>
        /// "editCheckbox3":"yes" --> 1 : Có sốt
        /// "editCheckbox3":"no" --> 0 : Không
        /// </summary>
        public short? isFever { get; set; }

        /// <summary>
        /// "editCheckbox6":"40" --> 40
        ///     "editCheckbox6":"70" --> 70
        /// </summary>
        public decimal? bodyTemperature { get; set; }

        /// <summary>
        /// "editCheckbox4":"yes" --> 1 : Có phản ứng nặng
        /// "editCheckbox4":"no" --> 0 : Không
        /// </summary>
        public short? severeReaction { get; set; }

        /// <summary>
        /// "editCheckbox10":"yes" --> 1 : Tiêm vacxin trong 14 ngày
        /// "editCheckbox10":"no" --> 0 : Không
        /// </summary>
        public short? injectionVaccineFor14day { get; set; }

        /// <summary>
        /// "editCheckbox5":"yes" --> 1 : Đủ điều kiện tiêm
        /// "editCheckbox5":"no" --> 0 : Không
        /// </summary>
        public short? injectionEligible { get; set; }

        /// <summary>
        /// "declineInjectReason":"Cho_tre_qua_muc_tiem" --> drop Cho_tre_qua_muc_tiem --> “Cho trẻ qua mức tiêm”
        ///  "declineInjectReason":"Tre_dang_bi_bai_breastfeeding" --> drop Tre_dang_bi_bai_breastfeeding --> “Trẻ đang bị bài bài breastfeeding”
        /// </summary>
        public string reason { get; set; }

        /// <summary>
        /// doc_EpiClientId
        /// </summary>
        public int doctorId { get; set; }

        /// <summary>
        /// doc_HA
        /// </summary>
        public string doctorUsername { get; set; }

        /// <summary>
        /// Thời gian khám khám bệnh
        /// “examinationDate” : 1560916169000
        /// </summary>
        public long examinationDate { get; set; }

        /// <summary>
        /// plan_EpiClientId
        /// </summary>
        public int planId { get; set; }

        /// <summary>
        /// cクa plan_fromTC9
        /// </summary>
        public int planIdTC { get; set; }

        /// <summary>
        /// "editCheckbox8b":"yes" --> 1 : Có dấu hiệu bất thường khác
        /// "editCheckbox8b":"no" --> 0 : Không
        /// </summary>
        public short? otherAnomalousIndicator { get; set; }

        /// <summary>
        /// Giải trình bất thường trong trường hợp può có dấu hiệu bất thường khác ở trên
        /// </summary>
        public string otherAnomalousIndicatorsExplain { get; set; }

        /// <summary>
        /// “editCheckbox11”:”yes” –> 1 : Tiền sủ dị ứng vacxin
        /// “editCheckbox11” :”no” --> 0: Không
        /// </summary>
        public short? allergicReaction { get; set; }

        /// <summary>
        /// "pregnant":"yes" --> 1 : Là mẹ mang thai
        /// "pregnant":"no" --> 0 : Không
        /// </summary>
        public int pregnant { get; set; }

        /// <summary>
        /// “medicalHistory”:”Dừa,sữa bò,đậu phộng”
        /// </summary>
        public string medicalHistory { get; set; }

        /// <summary>
        /// “allergyHistory”:”Không”
        /// </summary>
        public string allergyHistory { get; set; }

        /// <summary>
        /// “drugHistory”:”Không”
        /// </summary>
        public string drugHistory { get; set; }

        /// <summary>
        /// Mang thai bao nhiêu tuần
        /// </summary>
        public int weekOfPregnant { get; set; }

        /// <summary>
        /// Integer fields below default to 0 when unset, which the receiver cannot tell apart from
        /// a real 0.
        /// </summary>
        public int dataSource { get; set; }

        public int breath { get; set; }

        public int pulse { get; set; }

        public int bloodPressureMax { get; set; }

        public int bloodPressureMin { get; set; }

        public int spo2Score { get; set; }

        public int isAbnormalSigns { get; set; }

        public int isPerceptualDisorder { get; set; }

        public int isCoagulation { get; set; }

        public int isImmunodeficiency { get; set; }

        public int isImmunoglobulinFor90day { get; set; }

        public string healthfacilitiesId { get; set; }

        /// <summary>
        /// 1: Đồng ý tiêm chủng
        /// 0: Không đồng ý tiêm chủng
        /// </summary>
        public int isConfirmedToImmunize { get; set; }
    }

    /// <summary>
    /// The property name repeats the class name, which gives a nested key of the same name in the
    /// JSON.
    /// </summary>
    public class EkipImmunizationDTO
    {
        public EkipImmunizationOverviewDTO ekipImmunizationDTO { get; set; }

        public List<EkipImmunizationDetailDTOS> ekipImmunizationDetailDTOS { get; set; }
    }

    public class EkipImmunizationOverviewDTO
    {
        public string ekipName { get; set; }

        public string ekipCode { get; set; }

        public string healthfacilitiesId { get; set; }

        public string healthfacilitiesName { get; set; }

        public string dateFrom { get; set; }

        public string dateTo { get; set; }

        public string immunizationPlace { get; set; }

        public string telephoneNumber { get; set; }

        public string provinceId { get; set; }

        public string districtId { get; set; }

        public string wardId { get; set; }
    }

    public class EkipImmunizationDetailDTOS
    {
        public string memberName { get; set; }

        public string practisingCertificate { get; set; }

        public string identification { get; set; }

        public string description { get; set; }

        public string telephone { get; set; }

        public string rank { get; set; }

        /// <summary>
        /// String, not bool, so the value must match what the receiving service expects.
        /// </summary>
        public string isLeader { get; set; }
    }

    /// <summary>
    /// One patient in a plan.
    /// </summary>
    public class CovidPlanDetailsDTOS
    {
        public bool isDelete { get; set; }

        public bool isSms { get; set; }

        public string isSmsSuccessful { get; set; }

        public CovidPatientTCQG covidPatientTCQG { get; set; }

        public string smsDate { get; set; }
    }

    public class CovidPositionPlanDTOS
    {
        public int position { get; set; }

        public string doctorId { get; set; }

        public string doctorName { get; set; }

        public bool isDelete { get; set; }
    }

    /// <summary>
    /// Patient as held by the national registry; birthday is MM/dd/yyyy, unlike the ddMMyyyy used
    /// elsewhere.
    /// </summary>
    public class CovidPatientTCQG
    {
        public decimal? patientIdTC { get; set; } // Id của đối tượng cung tiêm chủng
        public string birthday { get; set; }  // MM/dd/yyyy
        public string currentAddress { get; set; } // Địa chỉ trên QLTC
        public string districtId { get; set; }  // Mã quận theo CSDL update từ tổng cục
        public string fullName { get; set; } // Họ tên
        public string genderId { get; set; } // Giới tính, Nam là “M”, Nữ là “F”
        public string healthNumberInsurance { get; set; } // BHYT
        public string healthfacilitiesId { get; set; } // Id Cơ sở tiêm
        public string personalPhoneNumber { get; set; } // Sđt trẻ
        public string provinceId { get; set; } // Mã tỉnh theo CSDL update từ tổng cục
        public string residentAddress { get; set; } // Địa chỉ thường trú trong CSDL tiêm chủng
        public string residentDistrict { get; set; } // Mã quận thường trú theo CSDL hiện tại của mình
        public string residentProvince { get; set; } // Mã tỉnh thường trú theo CSDL hiện tại của mình
        public string residentVillage { get; set; } // Mã thôn thường trú theo CSDL hiện tại của mình
        public string residentWard { get; set; } // Mã phường thường trú theo CSDL hiện tại của mình
        public int? villageId { get; set; } // Mã thôn theo CSDL update từ tổng cục
        public string wardId { get; set; } // Mã phường theo CSDL update từ tổng cục
        public string nationId { get; set; } // Mã quốc tịch 
        public string identification { get; set; } // Số cmt/cccd
        public string email { get; set; }
        public string ethnicity { get; set; } // Danh sách dân tộc
        public string medicalIdentifierCode { get; set; } // Mã y tế
        public string objectOther { get; set; } // Ghi chú, ngày về nước
        public string tcqgId { get; set; } // Id của đối tượng trên CSDL update của tổng cục
        /// <summary>
        /// Escaped with @ because object is a keyword; it still serializes as "object".
        /// </summary>
        public int @object { get; set; } // 0:trẻ em, 1: Người lớn
        public string workPlace { get; set; } // Nơi làm việc
        public string jobName { get; set; } // Nghề nghiệp
        public int? patientId { get; set; } // Lưu Id của TC để sau này fill vào cái này nếu sau này có gửi lại thì đỡ phải sửa lại
     
        public int isTCQGRequest { get; set; } //1: Là đối tượng update vào tiêm chủng của TCQG
                                               //   0: không phải

    }

    /// <summary>
    /// Generic reply; data holds an id when it is set.
    /// </summary>
    public class ResponseHSSK
    {
        public int status { get; set; }

        public string message { get; set; }

        public int? data { get; set; }
    }

    /// <summary>
    /// Reply to creating patients, pairing each registry id with its health-record id.
    /// </summary>
    public class ResponseTaoDoiTuongHSSK
    {
        public ResponseTaoDoiTuongHSSKMessage mess { get; set; }

        public List<ResponseTaoDoiTuongHSSKObject> data { get; set; }
    }

    public class ResponseTaoDoiTuongHSSKMessage
    {
        public int code { get; set; }

        public string description { get; set; }
    }

    public class ResponseTaoDoiTuongHSSKObject
    {
        public int tcqgId { get; set; }

        public int hsskId { get; set; }
    }

    public class ResponseTaoKeHoachTiemHSSK
    {
        public ResponseTaoKeHoachTiemHSSKData data { get; set; }
    }

    public class ResponseTaoKeHoachTiemHSSKData
    {
        public List<ResponseTaoKeHoachTiemHSSKObject> listData { get; set; }
    }

    /// <summary>
    /// Maps the local patientId to the registry patientIdTC.
    /// </summary>
    public class ResponseTaoKeHoachTiemHSSKObject
    {
        public int? patientId { get; set; } // Epi

        public int? patientIdTC { get; set; } // Tiêm chủng

        // + Với từng đối tượng hsskId có id riêng, cần truyền hsskId bên client vào phần epiClientId trong đối tượng cung của TC -> để khi lấy danh sách đối tượng của TC tra về được dim này để lưu next
        // + Đối tượng bên hsskId đã đồng bộ sang tiêm chủng với id là patientId -> tra về 
        // <> Truyền dim hsskId vào trong Covid Patient ở TC theo dim "epiClientId"
    }
}
