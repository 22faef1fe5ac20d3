/*
 * Nests three levels for JSON: a DoiTuongKeHoachBO holds one DoiTuongBO under doi_tuong and a list
 * of DS_MUI_TIEM_KE_HOACH, and each of those holds one VACXIN. DOI_TUONG_ID is ignored at every
 * level. DS_MUI_TIEM_KE_HOACH also keeps ignored flat copies of the vacxin fields, so the JSON
 * carries those values only inside the nested vacxin object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Business.CommonBusiness.NiisBO
{
    public class DoiTuongKeHoachBO
    {
        [JsonIgnore]
        public decimal? DOI_TUONG_ID { get; set; }
        [JsonProperty(PropertyName = "doi_tuong")]
        public DoiTuongBO DOI_TUONG { get; set; }
        [JsonProperty(PropertyName = "loai_doi_tuong")]
        public short? LOAI_DOI_TUONG { get; set; }
        [JsonProperty(PropertyName = "trang_thai")]
        public short? TRANG_THAI { get; set; }
        [JsonProperty(PropertyName = "ngay_du_dinh_tiem")]
        public string NGAY_DU_DINH_TIEM { get; set; }
        [JsonProperty(PropertyName = "ds_mui_tiem_ke_hoach")]
        public List<DS_MUI_TIEM_KE_HOACH> DS_MUI_TIEM_KE_HOACH { get; set; }
    }

    /// <summary>
    /// Only thu_tu_mui_tiem and the vacxin object reach the wire. The flat VACXIN_ID, TEN_VACXIN
    /// and KHANG_NGUYEN here are ignored, and nothing in this class copies them into VACXIN.
    /// </summary>
    public class DS_MUI_TIEM_KE_HOACH
    {
        [JsonIgnore]
        public decimal? DOI_TUONG_ID { get; set; }
        [JsonProperty(PropertyName = "thu_tu_mui_tiem")]
        public short? THU_TU_MUI_TIEM { get; set; }
        [JsonIgnore]
        public decimal? VACXIN_ID { get; set; }
        [JsonIgnore]
        public string TEN_VACXIN { get; set; }
        [JsonIgnore]
        public string KHANG_NGUYEN { get; set; }
        /// <summary>
        /// The property and its type share the name VACXIN, which C# allows. Member access reaches
        /// the object, and the name still resolves to the type where a type is expected.
        /// </summary>
        [JsonProperty(PropertyName = "vacxin")]
        public VACXIN VACXIN { get; set; }
    }

    public class VACXIN
    {
        /// <summary>
        /// DOI_TUONG_ID and THU_TU_MUI_TIEM repeat names from the enclosing types but are not
        /// serialized. Inside the vacxin object, only vacxin_id, ten_vacxin and khang_nguyen
        /// appear.
        /// </summary>
        [JsonIgnore]
        public decimal? DOI_TUONG_ID { get; set; }
        [JsonIgnore]
        public short? THU_TU_MUI_TIEM { get; set; }
        [JsonProperty(PropertyName = "vacxin_id")]
        public decimal? VACXIN_ID { get; set; }
        [JsonProperty(PropertyName = "ten_vacxin")]
        public string TEN_VACXIN { get; set; }
        [JsonProperty(PropertyName = "khang_nguyen")]
        public string KHANG_NGUYEN { get; set; }
    }
}
