/*
 * Maps one JSON object with snake_case keys onto upper-case properties through Newtonsoft.Json
 * JsonProperty attributes, for serializing and deserializing with Json.NET. Every field except
 * LICH_SU_TIEM_ID is nullable, so a JSON null or a missing key leaves it null.
 */
using Newtonsoft.Json;
using System;

namespace Business.CommonBusiness.Bccs
{
    public class LichSuTiemBO
    {

        [JsonProperty("is_active")]
        public int? IS_ACTIVE { get; set; }
        [JsonProperty("vacxin_id")]
        public int? VACXIN_ID { get; set; }
        [JsonProperty("vi_tri_tiem")]
        public int? VI_TRI_TIEM { get; set; }
        [JsonProperty("tinh_dang_ky_id")]
        public int? TINH_DANG_KY_ID { get; set; }
        [JsonProperty("huyen_dang_ky_id")]
        public int? HUYEN_DANG_KY_ID { get; set; }
        [JsonProperty("xa_dang_ky_id")]
        public int? XA_DANG_KY_ID { get; set; }
        [JsonProperty("tinh_thuong_tru_id")]
        public int? TINH_THUONG_TRU_ID { get; set; }
        [JsonProperty("huyen_thuong_tru_id")]
        public int? HUYEN_THUONG_TRU_ID { get; set; }
        [JsonProperty("xa_thuong_tru_id")]
        public int? XA_THUONG_TRU_ID { get; set; }
        /// <summary>
        /// LICH_SU_TIEM_ID is a non-nullable int. A missing key leaves it 0, and a JSON null makes
        /// Json.NET throw during deserialization under its default settings.
        /// </summary>
        [JsonProperty("lich_su_tiem_id")]
        public int LICH_SU_TIEM_ID { get; set; }
        /// <summary>
        /// Read through Json.NET's date handling. On output it is written in Json.NET's default ISO
        /// 8601 form unless the serializer settings change that.
        /// </summary>
        [JsonProperty("ngay_tiem")]
        public DateTime? NGAY_TIEM { get; set; }
        [JsonProperty("mui_tiem_id")]
        public int? MUI_TIEM_ID { get; set; }
        [JsonProperty("can_bo_tiem")]
        public int? CAN_BO_TIEM { get; set; }
        /// <summary>
        /// String fields pass through as text, and no format is checked here.
        /// </summary>
        [JsonProperty("duong_tiem")]
        public string DUONG_TIEM { get; set; }
        [JsonProperty("dia_diem_tiem_khac")]
        public string DIA_DIEM_TIEM_KHAC { get; set; }
        [JsonProperty("doi_tuong_id")]
        public int? DOI_TUONG_ID { get; set; }
        [JsonProperty("trang_thai_mui_tiem")]
        public int? TRANG_THAI_MUI_TIEM { get; set; }
        [JsonProperty("xa_id")]
        public int? XA_ID { get; set; }
        [JsonProperty("huyen_id")]
        public int? HUYEN_ID { get; set; }
        [JsonProperty("tinh_id")]
        public int? TINH_ID { get; set; }
        [JsonProperty("co_so_id")]
        public int? CO_SO_ID { get; set; }
        [JsonProperty("lo_vacxin")]
        public string LO_VACXIN { get; set; }
        [JsonProperty("ke_hoach_tiem_id")]
        public int? KE_HOACH_TIEM_ID { get; set; }
    }
}
