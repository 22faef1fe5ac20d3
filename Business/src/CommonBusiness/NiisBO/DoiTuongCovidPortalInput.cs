/*
 * Holds one DoiTuongCovidPortalInput as bound to snake_case JSON keys. The MA_XA, MA_HUYEN and
 * MA_TINH _DANG_KY codes and DAT_TIEM_ID are strings. In DoiTuongDatTiemCovidInput, by contrast,
 * the location fields are named as ids and DAT_TIEM_ID is an int.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class DoiTuongCovidPortalInput
    {
        [JsonProperty(PropertyName = "ho_ten")]
        public string HO_TEN { get; set; }
        [JsonProperty(PropertyName = "ngay_sinh")]
        public string NGAY_SINH { get; set; }
        [JsonProperty(PropertyName = "gioi_tinh")]
        public short? GIOI_TINH { get; set; }
        /// <summary>
        /// The property name drops DOI from the key ma_nhom_doi_tuong_uu_tien. Only the key matters
        /// for JSON binding, so renaming the property leaves the wire format alone, while changing
        /// the key breaks it.
        /// </summary>
        [JsonProperty(PropertyName = "ma_nhom_doi_tuong_uu_tien")]
        public short? MA_NHOM_TUONG_UU_TIEN { get; set; }
        [JsonProperty(PropertyName = "so_dien_thoai")]
        public string SO_DIEN_THOAI { get; set; }
        [JsonProperty(PropertyName = "cmnd")]
        public string CMND { get; set; }
        [JsonProperty(PropertyName = "the_bhyt")]
        public string THE_BHYT { get; set; }       
        [JsonProperty(PropertyName = "ma_xa_dang_ky")]
        public string MA_XA_DANG_KY { get; set; }
        [JsonProperty(PropertyName = "ma_huyen_dang_ky")]
        public string MA_HUYEN_DANG_KY { get; set; }
        [JsonProperty(PropertyName = "ma_tinh_dang_ky")]
        public string MA_TINH_DANG_KY { get; set; }
        [JsonProperty(PropertyName = "ma_coso_duyet")]
        public string MA_COSO_DUYET { get; set; }
        [JsonProperty(PropertyName = "dat_tiem_id")]
        public string DAT_TIEM_ID { get; set; }

    }
}
