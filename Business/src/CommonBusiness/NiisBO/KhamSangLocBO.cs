/*
 * Holds one screening record plus a list of question rows. Only four properties reach JSON:
 * ngay_gio_kham, can_bo_id, du_dieu_kien_tiem and ds_cau_hoi. Every other property carries
 * JsonIgnore, so Json.NET neither writes nor fills it. Answers therefore travel in JSON only as
 * DS_CAU_HOI rows, while the numbered CAU_HOI_* fields and the per-row fields at the top exist
 * only in code. Nothing in the class copies values between the numbered fields and the list, so
 * they stay in step only if callers keep them so.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Business.CommonBusiness.NiisBO
{
    public class KhamSangLocBO
    {
        [JsonIgnore]
        public decimal? KHAM_SANG_LOC_ID { get; set; }

        [JsonIgnore]
        public decimal? DOI_TUONG_ID { get; set; }

        [JsonIgnore]
        public string MA_DOI_TUONG { get; set; }

        [JsonIgnore]
        public decimal? KE_HOACH_TIEM_ID { get; set; }

        [JsonIgnore]
        public string MA_CAU_HOI { get; set; }

        [JsonIgnore]
        public string NOI_DUNG { get; set; }

        /// <summary>
        /// This KET_QUA is decimal?, but DS_CAU_HOI.KET_QUA is short?, so moving values between
        /// them needs a conversion.
        /// </summary>
        [JsonIgnore]
        public decimal? KET_QUA { get; set; }

        [JsonProperty(PropertyName = "ngay_gio_kham")]
        public string NGAY_GIO_KHAM { get; set; }

        /// <summary>
        /// CAN_BO_ID and DU_DIEU_KIEN_TIEM are nullable, so a missing or null key stays null rather
        /// than becoming 0.
        /// </summary>
        [JsonProperty(PropertyName = "can_bo_id")]
        public decimal? CAN_BO_ID { get; set; }

        [JsonProperty(PropertyName = "du_dieu_kien_tiem")]
        public short? DU_DIEU_KIEN_TIEM { get; set; }

        [JsonIgnore]
        public short? CAU_HOI_1 { get; set; }

        [JsonIgnore]
        public short? CAU_HOI_2 { get; set; }

        [JsonIgnore]
        public short? CAU_HOI_3 { get; set; }

        [JsonIgnore]
        public short? CAU_HOI_4 { get; set; }

        [JsonIgnore]
        public short? CAU_HOI_5 { get; set; }

        [JsonIgnore]
        public short? CAU_HOI_6 { get; set; }

        [JsonIgnore]
        public short? CAU_HOI_1_SS { get; set; }

        [JsonIgnore]
        public short? CAU_HOI_2_SS { get; set; }

        [JsonIgnore]
        public short? CAU_HOI_3_SS { get; set; }

        [JsonIgnore]
        public short? CAU_HOI_4_SS { get; set; }

        [JsonIgnore]
        public short? CAU_HOI_5_SS { get; set; }

        [JsonIgnore]
        public short? CAU_HOI_6_SS { get; set; }

        [JsonIgnore]
        public short? CAU_HOI_7 { get; set; }

        [JsonIgnore]
        public short? CAU_HOI_8 { get; set; }

        /// <summary>
        /// CAU_HOI_9 is a string, unlike the short? answers before it.
        /// </summary>
        [JsonIgnore]
        public string CAU_HOI_9 { get; set; }

        [JsonProperty(PropertyName = "ds_cau_hoi")]
        public List<DS_CAU_HOI> DS_CAU_HOI { get; set; }
    }

    /// <summary>
    /// One question row in ds_cau_hoi: a code, text and nullable numeric result.
    /// </summary>
    public class DS_CAU_HOI
    {
        [JsonProperty(PropertyName = "ma_cau_hoi")]
        public string MA_CAU_HOI { get; set; }

        [JsonProperty(PropertyName = "noi_dung")]
        public string NOI_DUNG { get; set; }

        [JsonProperty(PropertyName = "ket_qua")]
        public short? KET_QUA { get; set; }
    }
}
