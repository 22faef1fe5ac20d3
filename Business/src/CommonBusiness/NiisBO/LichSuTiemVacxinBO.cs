/*
 * Maps one dose record to JSON, nesting a list of KhangNguyenBO and an optional PhanUngSauTiemBO,
 * so one object carries the dose, its ids and any reaction report. Dates stay strings, and
 * measurements travel with separate unit codes that nothing here converts.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Business.CommonBusiness.NiisBO
{
    public class LichSuTiemVacxinBO
    {
        [JsonProperty(PropertyName = "lich_su_tiem_id")]
        public decimal? LICH_SU_TIEM_ID { get; set; }

        [JsonProperty(PropertyName = "doi_tuong_id")]
        public decimal? DOI_TUONG_ID { get; set; }

        /// <summary>
        /// JSON-ignored, like THEO_DOI_SAU_TIEM_ID below, so neither value survives a JSON round
        /// trip and callers must set them in code.
        /// </summary>
        [JsonIgnore]
        public decimal? KE_HOACH_TIEM_ID { get; set; }

        /// <summary>
        /// VACXIN_ID is a plain int, so a missing key deserializes as 0 and a JSON null fails. The
        /// other ids are nullable.
        /// </summary>
        [JsonProperty(PropertyName = "vacxin_id")]
        public int VACXIN_ID { get; set; }

        [JsonProperty(PropertyName = "ten_vacxin")]
        public string TEN_VACXIN { get; set; }

        /// <summary>
        /// Nested items drop their own VACXIN_ID in JSON, so the link to this record comes only
        /// from the nesting.
        /// </summary>
        [JsonProperty(PropertyName = "khang_nguyen")]
        public List<KhangNguyenBO> KHANG_NGUYEN { get; set; }

        [JsonProperty(PropertyName = "trang_thai")]
        public short? TRANG_THAI { get; set; }

        [JsonProperty(PropertyName = "ngay_tiem")]
        public string NGAY_TIEM { get; set; }

        [JsonProperty(PropertyName = "thu_tu_mui_tiem")]
        public short? THU_TU_MUI_TIEM { get; set; }

        [JsonProperty(PropertyName = "so_mui_uv")]
        public short? SO_MUI_UV { get; set; }

        [JsonProperty(PropertyName = "lich_su_mang_thai_id")]
        public decimal? LICH_SU_MANG_THAI_ID { get; set; }

        [JsonProperty(PropertyName = "co_so_id")]
        public decimal? CO_SO_ID { get; set; }

        [JsonProperty(PropertyName = "co_so_tiem_chung")]
        public string CO_SO_TIEM_CHUNG { get; set; }

        [JsonProperty(PropertyName = "loai_co_so")]
        public short? LOAI_CO_SO { get; set; }

        [JsonProperty(PropertyName = "dia_diem_tiem_khac")]
        public string DIA_DIEM_TIEM_KHAC { get; set; }

        [JsonProperty(PropertyName = "seo")]
        public short? SEO { get; set; }

        [JsonProperty(PropertyName = "truoc_24h")]
        public short? TRUOC_24H { get; set; }

        /// <summary>
        /// Weight and height are decimal? values whose meaning depends on the short unit codes
        /// beside them. Compare or sum them only after reading those codes.
        /// </summary>
        [JsonProperty(PropertyName = "can_nang")]
        public decimal? CAN_NANG { get; set; }

        [JsonProperty(PropertyName = "don_vi_can_nang")]
        public short? DON_VI_CAN_NANG { get; set; }

        [JsonProperty(PropertyName = "chieu_cao")]
        public decimal? CHIEU_CAO { get; set; }

        [JsonProperty(PropertyName = "don_vi_chieu_cao")]
        public short? DON_VI_CHIEU_CAO { get; set; }

        [JsonProperty(PropertyName = "hinh_thuc_tiem_chung")]
        public short? HINH_THUC_TIEM_CHUNG { get; set; }

        [JsonProperty(PropertyName = "lo_vacxin")]
        public string LO_VACXIN { get; set; }

        [JsonProperty(PropertyName = "dong_vacxin")]
        public string DONG_VACXIN { get; set; }

        /// <summary>
        /// Null when no reaction is reported. Otherwise its LOAI_PHAN_UNG sits beside three
        /// optional sub-objects.
        /// </summary>
        [JsonProperty(PropertyName = "phan_ung_sau_tiem")]
        public PhanUngSauTiemBO PHAN_UNG_SAU_TIEM { get; set; }

        [JsonIgnore]
        public decimal? THEO_DOI_SAU_TIEM_ID { get; set; }
    }
}
