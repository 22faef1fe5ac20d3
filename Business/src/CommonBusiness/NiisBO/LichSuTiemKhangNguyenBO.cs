/*
 * Maps one history row per id under khang_nguyen_id, each carrying a single id and name, where
 * LichSuTiemVacxinBO nests a list of them. The date is a raw string.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class LichSuTiemKhangNguyenBO
    {
        /// <summary>
        /// The first two ids are non-nullable decimals: unset they serialize as 0, and a JSON null
        /// fails deserialization. Every later field is nullable or a string.
        /// </summary>
        [JsonProperty(PropertyName = "lich_su_tiem_id")]
        public decimal LICH_SU_TIEM_ID { get; set; }

        [JsonProperty(PropertyName = "doi_tuong_id")]
        public decimal DOI_TUONG_ID { get; set; }

        [JsonProperty(PropertyName = "khang_nguyen_id")]
        public int? KHANG_NGUYEN_ID { get; set; }

        [JsonProperty(PropertyName = "ten_khang_nguyen")]
        public string TEN_KHANG_NGUYEN { get; set; }

        [JsonProperty(PropertyName = "vacxin_id")]
        public int? VACXIN_ID { get; set; }

        [JsonProperty(PropertyName = "ten_vacxin")]
        public string TEN_VACXIN { get; set; }

        [JsonProperty(PropertyName = "trang_thai")]
        public short? TRANG_THAI { get; set; }

        [JsonProperty(PropertyName = "ngay_tiem")]
        public string NGAY_TIEM { get; set; }

        [JsonProperty(PropertyName = "thu_tu_mui_tiem")]
        public short? THU_TU_MUI_TIEM { get; set; }

        /// <summary>
        /// CO_SO_ID, the name string and DIA_DIEM_TIEM_KHAC are independent; nothing here requires
        /// either the id or the free-text place.
        /// </summary>
        [JsonProperty(PropertyName = "co_so_id")]
        public decimal? CO_SO_ID { get; set; }

        [JsonProperty(PropertyName = "co_so_tiem_chung")]
        public string CO_SO_TIEM_CHUNG { get; set; }

        [JsonProperty(PropertyName = "loai_co_so")]
        public short? LOAI_CO_SO { get; set; }

        [JsonProperty(PropertyName = "dia_diem_tiem_khac")]
        public string DIA_DIEM_TIEM_KHAC { get; set; }

        [JsonProperty(PropertyName = "hinh_thuc_tiem_chung")]
        public short? HINH_THUC_TIEM_CHUNG { get; set; }
    }
}
