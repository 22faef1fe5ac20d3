/*
 * Maps a DoiTuongDatTiemCovidInput to JSON keys, and every member except TRANG_THAI is serialized.
 * GIOI_TINH and DAT_TIEM_ID are non-nullable, so a missing key yields 0. BUOI_TIEM is short? and
 * stays null when absent.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class DoiTuongDatTiemCovidInput
    {
        [JsonProperty(PropertyName = "ho_ten")]
        public string HO_TEN { get; set; }
        [JsonProperty(PropertyName = "ngay_sinh")]
        public string NGAY_SINH { get; set; }
        [JsonProperty(PropertyName = "gioi_tinh")]
        public short GIOI_TINH { get; set; }
        [JsonProperty(PropertyName = "so_dien_thoai")]
        public string SO_DIEN_THOAI { get; set; }
        [JsonProperty(PropertyName = "cmnd")]
        public string CMND { get; set; }
        [JsonProperty(PropertyName = "the_bhyt")]
        public string THE_BHYT { get; set; }
        [JsonProperty(PropertyName = "xa_dang_ky_id")]
        public string XA_DANG_KY_ID { get; set; }
        [JsonProperty(PropertyName = "huyen_dang_ky_id")]
        public string HUYEN_DANG_KY_ID { get; set; }
        [JsonProperty(PropertyName = "tinh_dang_ky_id")]
        public string TINH_DANG_KY_ID { get; set; }
        /// <summary>
        /// MA_COSO_DUYET binds to ma_coso_kcb_dat_tiem here, not to ma_coso_duyet as in
        /// DoiTuongCovidPortalInput. JSON written for one shape therefore does not fill this field
        /// in the other.
        /// </summary>
        [JsonProperty(PropertyName = "ma_coso_kcb_dat_tiem")]
        public string MA_COSO_DUYET { get; set; }
        /// <summary>
        /// JsonIgnoreAttribute is the full name of JsonIgnore. TRANG_THAI is never read from or
        /// written to JSON and stays 0 unless set in code.
        /// </summary>
        [JsonIgnoreAttribute]
        public short TRANG_THAI { get; set; }
        [JsonProperty(PropertyName = "dat_tiem_id")]
        public int DAT_TIEM_ID { get; set; }        
        [JsonProperty(PropertyName = "ngay_dang_ky_tiem")]
        public string NGAY_DANG_KY_TIEM { get; set; }
        [JsonProperty(PropertyName = "buoi_tiem")]
        public short? BUOI_TIEM { get; set; }
        [JsonProperty(PropertyName = "ten_vacxin")]
        public string TEN_VACXIN { get; set; }
    }
}
