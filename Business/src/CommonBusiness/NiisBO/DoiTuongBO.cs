/*
 * Describes one DoiTuongBO record and how Newtonsoft.Json maps it. Members marked JsonProperty are
 * read and written under the snake_case key they name. Members marked JsonIgnore are skipped in
 * both directions, so they hold values only when other code sets them. Several data appear twice,
 * once in a JSON-visible shape and once in an ignored shape: NGAY_SINH as a string beside
 * DT_NGAY_SINH as DateTime?, the flat parent and guardian fields beside the DS_NGUOI_CHAM_SOC
 * list, and the flat pregnancy fields beside DS_LICH_SU_MANG_THAI. Nothing in the class keeps the
 * two shapes in step.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness.NiisBO
{
    public class DoiTuongBO
    {
        [JsonIgnore]
        public decimal? DOI_TUONG_ID { get; set; }
        [JsonProperty(PropertyName = "ma_doi_tuong")]
        public string MA_DOI_TUONG { get; set; }
        [JsonProperty(PropertyName = "ho_ten")]
        public string HO_TEN { get; set; }
        [JsonIgnore]
        public string HO_TEN_EN { get; set; }
        /// <summary>
        /// NGAY_SINH travels as a plain string and is never parsed here. DT_NGAY_SINH below holds
        /// the DateTime? form, is never written to JSON, and code that sets one must set the other
        /// itself.
        /// </summary>
        [JsonProperty(PropertyName = "ngay_sinh")]
        public string NGAY_SINH { get; set; }
        [JsonIgnore]
        public DateTime? DT_NGAY_SINH { get; set; }
        [JsonProperty(PropertyName = "gioi_tinh")]
        public short? GIOI_TINH { get; set; }        
        [JsonProperty(PropertyName = "dan_toc_id")]
        public int? DAN_TOC_ID { get; set; }
        [JsonProperty(PropertyName = "ten_dan_toc")]
        public string TEN_DAN_TOC { get; set; }
        [JsonProperty(PropertyName = "so_dien_thoai")]
        public string SO_DIEN_THOAI { get; set; }
        [JsonProperty(PropertyName = "cmnd")]
        public string CMND { get; set; }
        [JsonProperty(PropertyName = "the_bhyt")]
        public string THE_BHYT { get; set; }
        /// <summary>
        /// TIEM_CHUNG_DAY_DU is a short? flag that stays null when the key is missing. Its date
        /// follows the same two-shape pattern as NGAY_SINH: the string NGAY_TIEM_CHUNG_DAY_DU is on
        /// the wire and the ignored DT_NGAY_TIEM_CHUNG_DAY_DU holds the DateTime.
        /// </summary>
        [JsonProperty(PropertyName = "tiem_chung_day_du")]
        public short? TIEM_CHUNG_DAY_DU { get; set; }
        [JsonProperty(PropertyName = "ngay_tiem_chung_day_du")]
        public string NGAY_TIEM_CHUNG_DAY_DU { get; set; }
        /// <summary>
        /// Uses the positional JsonProperty constructor, which sets the same key that PropertyName
        /// = sets elsewhere in the class.
        /// </summary>
        [JsonProperty("ngung_theo_doi")]
        public short? NGUNG_THEO_DOI { get; set; }
        [JsonIgnore]
        public DateTime? DT_NGAY_TIEM_CHUNG_DAY_DU { get; set; }
        [JsonProperty(PropertyName = "so_mui_uvss_me_tiem")]
        public short? SO_MUI_UVSS_ME_TIEM { get; set; }
        [JsonProperty(PropertyName = "tre_duoc_bao_ve_uvss")]
        public short? TRE_DUOC_BAO_VE_UVSS { get; set; }
        [JsonProperty(PropertyName = "ngay_bvuvss")]
        public string NGAY_BVUVSS { get; set; }
        /// <summary>
        /// The fields from NGUOI_CHAM_SOC through CMT_NGUOI_BAO_HO are never serialized, so in JSON
        /// this data reaches the wire only as entries of DS_NGUOI_CHAM_SOC.
        /// </summary>
        [JsonIgnore]
        public short? NGUOI_CHAM_SOC { get; set; }
        [JsonIgnore]
        public string TEN_ME { get; set; }
        [JsonIgnore]
        public int? NAM_SINH_ME { get; set; }
        [JsonIgnore]
        public string DIEN_THOAI_ME { get; set; }
        [JsonIgnore]
        public string CMT_ME { get; set; }
        [JsonIgnore]
        public string TEN_BO { get; set; }
        [JsonIgnore]
        public int? NAM_SINH_BO { get; set; }
        [JsonIgnore]
        public string CMT_BO { get; set; }
        [JsonIgnore]
        public string DIEN_THOAI_BO { get; set; }
        [JsonIgnore]
        public string TEN_NGUOI_BAO_HO { get; set; }
        [JsonIgnore]
        public string DIEN_THOAI_NGUOI_BAO_HO { get; set; }
        [JsonIgnore]
        public int? NAM_SINH_NGUOI_BAO_HO { get; set; }
        [JsonIgnore]
        public string CMT_NGUOI_BAO_HO { get; set; }
        /// <summary>
        /// HO_KHAU_TINH_ID, HO_KHAU_HUYEN_ID and HO_KHAU_XA_ID are non-nullable int, so a missing
        /// key deserializes to 0 and 0 is written back out. Only HO_KHAU_THON_AP_ID is int? and can
        /// carry null.
        /// </summary>
        [JsonProperty(PropertyName = "ho_khau_tinh_id")]
        public int HO_KHAU_TINH_ID { get; set; }
        [JsonProperty(PropertyName = "ho_khau_ten_tinh")]
        public string HO_KHAU_TEN_TINH { get; set; }
        [JsonProperty(PropertyName = "ho_khau_huyen_id")]
        public int HO_KHAU_HUYEN_ID { get; set; }
        [JsonProperty(PropertyName = "ho_khau_ten_huyen")]
        public string HO_KHAU_TEN_HUYEN { get; set; }
        [JsonProperty(PropertyName = "ho_khau_xa_id")]
        public int HO_KHAU_XA_ID { get; set; }
        [JsonProperty(PropertyName = "ho_khau_ten_xa")]
        public string HO_KHAU_TEN_XA { get; set; }
        [JsonProperty(PropertyName = "ho_khau_thon_ap_id")]
        public int? HO_KHAU_THON_AP_ID { get; set; }
        [JsonProperty(PropertyName = "ho_khau_ten_thon_ap")]        
        public string HO_KHAU_TEN_THON_AP { get; set; }
        [JsonProperty(PropertyName = "ho_khau_dia_chi")]
        public string HO_KHAU_DIA_CHI { get; set; }
        /// <summary>
        /// The TAM_TRU group is typed the same way as the HO_KHAU group: the TINH, HUYEN and XA ids
        /// default to 0, while TAM_TRU_THON_AP_ID may be null.
        /// </summary>
        [JsonProperty(PropertyName = "tam_tru_tinh_id")]
        public int TAM_TRU_TINH_ID { get; set; }
        [JsonProperty(PropertyName = "tam_tru_ten_tinh")]
        public string TAM_TRU_TEN_TINH { get; set; }
        [JsonProperty(PropertyName = "tam_tru_huyen_id")]
        public int TAM_TRU_HUYEN_ID { get; set; }
        [JsonProperty(PropertyName = "tam_tru_ten_huyen")]
        public string TAM_TRU_TEN_HUYEN { get; set; }
        [JsonProperty(PropertyName = "tam_tru_xa_id")]
        public int TAM_TRU_XA_ID { get; set; }
        [JsonProperty(PropertyName = "tam_tru_ten_xa")]
        public string TAM_TRU_TEN_XA { get; set; }
        [JsonProperty(PropertyName = "tam_tru_thon_ap_id")]
        public int? TAM_TRU_THON_AP_ID { get; set; }
        [JsonProperty(PropertyName = "tam_tru_ten_thon_ap")]
        public string TAM_TRU_TEN_THON_AP { get; set; }
        [JsonProperty(PropertyName = "tam_tru_dia_chi")]
        public string TAM_TRU_DIA_CHI { get; set; }
        /// <summary>
        /// In this type position NGUOI_CHAM_SOC resolves to the class declared below, not to the
        /// short? property of the same name, because C# considers only types when resolving a type
        /// argument.
        /// </summary>
        [JsonProperty(PropertyName = "ds_nguoi_cham_soc")]
        public List<NGUOI_CHAM_SOC> DS_NGUOI_CHAM_SOC { get; set; }
        /// <summary>
        /// LICH_SU_MANG_THAI_ID through NGAY_SINH_EM_BE are not serialized. Of this group, only
        /// DS_LICH_SU_MANG_THAI, a list of LichSuMangThaiBO, reaches JSON.
        /// </summary>
        [JsonIgnore]
        public decimal? LICH_SU_MANG_THAI_ID { get; set; }
        [JsonIgnore]
        public short? LAN_MANG_THAI { get; set; }
        [JsonIgnore]
        public string NGAY_MANG_THAI { get; set; }
        [JsonIgnore]
        public short? TRANG_THAI_LS_MANG_THAI { get; set; }
        [JsonIgnore]
        public string NGAY_SINH_EM_BE { get; set; }
        [JsonProperty(PropertyName = "ds_lich_su_mang_thai")]
        public List<LichSuMangThaiBO> DS_LICH_SU_MANG_THAI { get; set; }
        /// <summary>
        /// KE_HOACH_TIEM_ID is a non-nullable long that is never serialized, so it reads 0 unless
        /// code assigns it.
        /// </summary>
        [JsonIgnore]
        public long KE_HOACH_TIEM_ID { get; set; }
        [JsonProperty(PropertyName = "ghi_chu")]
        public string GHI_CHU { get; set; }
    }

    /// <summary>
    /// Element type of DS_NGUOI_CHAM_SOC. Its keys ho_ten, so_dien_thoai and cmnd reuse names from
    /// the top level of DoiTuongBO, but they bind here only when nested inside the
    /// ds_nguoi_cham_soc array.
    /// </summary>
    public class NGUOI_CHAM_SOC
    {
        [JsonProperty(PropertyName = "ho_ten")]
        public string HO_TEN { get; set; }
        [JsonProperty(PropertyName = "nam_sinh")]
        public int? NAM_SINH { get; set; }
        [JsonProperty(PropertyName = "so_dien_thoai")]
        public string SO_DIEN_THOAI { get; set; }
        [JsonProperty(PropertyName = "cmnd")]
        public string CMND { get; set; }
        /// <summary>
        /// QUAN_HE and MAC_DINH are short? codes, so a missing key leaves them null.
        /// </summary>
        [JsonProperty(PropertyName = "quan_he")]
        public short? QUAN_HE { get; set; }
        [JsonProperty(PropertyName = "mac_dinh")]
        public short? MAC_DINH { get; set; }
    }
}
