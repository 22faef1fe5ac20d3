/*
 * Describes one person for Newtonsoft JSON, writing identity, address, registration and contact
 * fields under snake_case names. DOI_TUONG_ID, the ME, BO and NGUOI_BAO_HO columns, and the
 * columns from LICH_SU_MANG_THAI_ID to NGAY_SINH_EM_BE are JsonIgnore'd and hold flat values. The
 * JSON carries those groups instead as the ds_nguoi_cham_soc and ds_lich_su_mang_thai lists.
 * Nothing in this class fills the lists from the flat fields, so they stay null unless other code
 * builds them before serializing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class DoiTuongCovidBO
    {
        /// <summary>
        /// The id is kept out of JSON in both directions, so a freshly deserialized object has it
        /// null and it has to be set from elsewhere.
        /// </summary>
        [JsonIgnore]
        public decimal? DOI_TUONG_ID { get; set; }
        [JsonProperty(PropertyName = "ma_doi_tuong")]
        public string MA_DOI_TUONG { get; set; }
        [JsonProperty(PropertyName = "ho_ten")]
        public string HO_TEN { get; set; }
        [JsonProperty(PropertyName = "ngay_sinh")]
        public string NGAY_SINH { get; set; }
        [JsonProperty(PropertyName = "gioi_tinh")]
        public short? GIOI_TINH { get; set; }
        [JsonProperty(PropertyName = "dan_toc_id")]
        public int? DAN_TOC_ID { get; set; }
        [JsonProperty(PropertyName = "so_dien_thoai")]
        public string SO_DIEN_THOAI { get; set; }
        [JsonProperty(PropertyName = "cmnd")]
        public string CMND { get; set; }
        [JsonProperty(PropertyName = "tiem_chung_day_du")]
        public short? TIEM_CHUNG_DAY_DU { get; set; }
        [JsonProperty(PropertyName = "ngay_tiem_chung_day_du")]
        public string NGAY_TIEM_CHUNG_DAY_DU { get; set; }
        [JsonProperty(PropertyName = "so_mui_uvss_me_tiem")]
        public short? SO_MUI_UVSS_ME_TIEM { get; set; }
        [JsonProperty(PropertyName = "tre_duoc_bao_ve_uvss")]
        public short? TRE_DUOC_BAO_VE_UVSS { get; set; }
        [JsonProperty(PropertyName = "bao_ve_uvss")]
        public short? BAO_VE_UVSS { get; set; }
        [JsonProperty(PropertyName = "ngay_bvuvss")]
        public string NGAY_BVUVSS { get; set; }
        [JsonProperty(PropertyName = "the_bhyt")]
        public string THE_BHYT { get; set; }
        [JsonProperty(PropertyName = "ma_dd_yte")]
        public string MA_DD_YTE { get; set; }
        /// <summary>
        /// HSSK_ID is a nullable decimal, unlike the int address ids, so it can be absent without
        /// defaulting to 0.
        /// </summary>
        [JsonProperty(PropertyName = "hssk_id")]
        public decimal? HSSK_ID { get; set; }
        /// <summary>
        /// NGUOI_CHAM_SOC here is a short? value. In List&lt;NGUOI_CHAM_SOC&gt; below, the name
        /// still resolves to the type, because type-name lookup skips properties.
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

        #region   Hộ khẩu, tạm trú
        /// <summary>
        /// The address ids are non-nullable int, so a missing value in the JSON reads as 0 and
        /// cannot be told apart from an explicit 0.
        /// </summary>
        [JsonProperty(PropertyName = "ho_khau_tinh_id")]
        public int HO_KHAU_TINH_ID { get; set; }
        [JsonProperty(PropertyName = "ho_khau_huyen_id")]
        public int HO_KHAU_HUYEN_ID { get; set; }
        [JsonProperty(PropertyName = "ho_khau_xa_id")]
        public int HO_KHAU_XA_ID { get; set; }
        [JsonProperty(PropertyName = "ho_khau_dia_chi")]
        public string HO_KHAU_DIA_CHI { get; set; }
        [JsonProperty(PropertyName = "tam_tru_tinh_id")]
        public int TAM_TRU_TINH_ID { get; set; }
        [JsonProperty(PropertyName = "tam_tru_huyen_id")]
        public int TAM_TRU_HUYEN_ID { get; set; }
        [JsonProperty(PropertyName = "tam_tru_xa_id")]
        public int TAM_TRU_XA_ID { get; set; }
        [JsonProperty(PropertyName = "tam_tru_dia_chi")]
        public string TAM_TRU_DIA_CHI { get; set; }
        #endregion
        
        /// <summary>
        /// Stays null unless assigned, since nothing here initializes the list.
        /// </summary>
        [JsonProperty(PropertyName = "ds_nguoi_cham_soc")]
        public List<NGUOI_CHAM_SOC> DS_NGUOI_CHAM_SOC { get; set; }

        /// <summary>
        /// These JsonIgnore'd flat columns describe one entry, next to the DS_LICH_SU_MANG_THAI
        /// list that the JSON actually carries.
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
        /// DT_T_COVID and DU_MUI_COVID are nullable int, so an absent value stays null rather than
        /// 0.
        /// </summary>
        [JsonProperty(PropertyName = "dt_t_covid")]
        public int? DT_T_COVID { get; set; }
        [JsonProperty(PropertyName = "du_mui_covid")]
        public int? DU_MUI_COVID { get; set; }
        [JsonProperty(PropertyName = "ngay_du_mui_covid")]
        public string NGAY_DU_MUI_COVID { get; set; }
        [JsonProperty(PropertyName = "ma_coso_duyet")]
        public string MA_COSO_DUYET { get; set; }
        /// <summary>
        /// The JSON names drop the inner underscores, as in ma_tinh_tamtru, while the property
        /// names keep them. Renaming a property leaves the JSON unchanged, but changing a
        /// JsonProperty string changes it.
        /// </summary>
        [JsonProperty(PropertyName = "ma_tinh_tamtru")]
        public string MA_TINH_TAM_TRU { get; set; }
        [JsonProperty(PropertyName = "ma_huyen_tamtru")]
        public string MA_HUYEN_TAM_TRU { get; set; }
        [JsonProperty(PropertyName = "ma_xa_tamtru")]
        public string MA_XA_TAM_TRU { get; set; }
        [JsonProperty(PropertyName = "ma_tinh_dangky")]
        public string MA_TINH_DANG_KY { get; set; }
        [JsonProperty(PropertyName = "ma_huyen_dangky")]
        public string MA_HUYEN_DANG_KY { get; set; }
        [JsonProperty(PropertyName = "ma_xa_dangky")]
        public string MA_XA_DANG_KY { get; set; }
        [JsonProperty(PropertyName = "email")]
        public string EMAIL { get; set; }
        [JsonProperty(PropertyName = "noi_cong_tac")]
        public string NOI_CONG_TAC { get; set; }
        [JsonProperty(PropertyName = "nghe_nghiep")]
        public string NGHE_NGHIEP { get; set; }
        [JsonProperty(PropertyName = "noi_quan_ly")]
        public string NOI_QUAN_LY { get; set; }
        /// <summary>
        /// QUOC_GIA_ID and DAT_TIEM_ID are strings despite the id suffix, so numeric ids pass
        /// through as text with no conversion.
        /// </summary>
        [JsonProperty(PropertyName = "quoc_gia_id")]
        public string QUOC_GIA_ID { get; set; }
        [JsonProperty(PropertyName = "dat_tiem_id")]
        public string DAT_TIEM_ID { get; set; }
    }
}
