/*
 * Maps one history row to JSON. Both dates stay raw strings with no parsing. The numeric
 * DOI_TUONG_ID is JSON-ignored, so the subject travels only as the ma_doi_tuong string.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class LichSuMangThaiBO
    {
        /// <summary>
        /// This id matches the lich_su_mang_thai_id key that LichSuTiemVacxinBO also carries.
        /// </summary>
        [JsonProperty(PropertyName = "lich_su_mang_thai_id")]
        public decimal? LICH_SU_MANG_THAI_ID { get; set; }

        [JsonProperty(PropertyName = "lan_mang_thai")]
        public short? LAN_MANG_THAI { get; set; }

        [JsonProperty(PropertyName = "ngay_mang_thai")]
        public string NGAY_MANG_THAI { get; set; }

        [JsonProperty(PropertyName = "trang_thai")]
        public short? TRANG_THAI { get; set; }

        [JsonProperty(PropertyName = "ngay_sinh_em_be")]
        public string NGAY_SINH_EM_BE { get; set; }

        [JsonIgnore]
        public decimal? DOI_TUONG_ID { get; set; }

        [JsonProperty(PropertyName = "ma_doi_tuong")]
        public string MA_DOI_TUONG { get; set; }
    }
}
