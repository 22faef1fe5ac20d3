/*
 * Plain data carriers that Newtonsoft.Json reads from and writes to snake_case JSON. Each
 * property's JsonProperty attribute binds it to one key, and each DSDoiTuongTiemCovidBO holds a
 * nested list of CAN_BO items. No type here contains logic, so all checks and conversions happen
 * in the code that fills or reads them.
 */
using System;
using System.Collections.Generic;
using Model;
using Newtonsoft.Json;

namespace Business.CommonBusiness.Bccs
{
    public class DSDoiTuongTiemCovidBO
    {
        [JsonProperty("ho_ten_en")]
        public string HO_TEN_EN { get; set; }
        [JsonProperty("ke_hoach_tiem_id")]
        public string KE_HOACH_TIEM_ID { get; set; }
        [JsonProperty("ngay_bat_dau")]
        public string NGAY_BAT_DAU { get; set; }
        [JsonProperty("so_ngay_tiem")]
        public string SO_NGAY_TIEM { get; set; }
        [JsonProperty("dia_diem_tiem")]
        public string DIA_DIEM_TIEM { get; set; }
        [JsonProperty("hinh_thuc_tiem_chung")]
        public string HINH_THUC_TIEM_CHUNG { get; set; }
        [JsonProperty("ke_hoach_tiem_chi_tiet_id")]
        public string KE_HOACH_TIEM_CHI_TIET_ID { get; set; }
        /// <summary>
        /// A non-nullable int: if the JSON has no doi_tuong_2_id, the property stays 0. A JSON null
        /// here makes Newtonsoft.Json throw while deserializing.
        /// </summary>
        [JsonProperty("doi_tuong_2_id")]
        public int DOI_TUONG_2_ID { get; set; }
        [JsonProperty("ma_doi_tuong")]
        public string MA_DOI_TUONG { get; set; }
        [JsonProperty("ho_ten")]
        public string HO_TEN { get; set; }
        /// <summary>
        /// Nullable, so a missing or null ngay_sinh stays null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("ngay_sinh")]
        public DateTime? NGAY_SINH { get; set; }
        [JsonProperty("gioi_tinh")]
        public short? GIOI_TINH { get; set; }
        [JsonProperty("dia_chi")]
        public string DIA_CHI { get; set; }
        [JsonProperty("xa_id")]
        public string XA_ID { get; set; }
        [JsonProperty("huyen_id")]
        public string HUYEN_ID { get; set; }
        [JsonProperty("tinh_id")]
        public string TINH_ID { get; set; }
        [JsonProperty("so_dien_thoai")]
        public string SO_DIEN_THOAI { get; set; }
        [JsonProperty("ma_dinh_danh")]
        public string MA_DINH_DANH { get; set; }
        /// <summary>
        /// The C# name differs from the JSON key; the attribute, not the property name, fixes the
        /// key dt_tiem_covid.
        /// </summary>
        [JsonProperty("dt_tiem_covid")]
        public int DT_T_COVID { get; set; }
        [JsonProperty("du_mui_covid")]
        public int DU_MUI_COVID { get; set; }
        [JsonProperty("ngay_du_mui_covid")]
        public DateTime? NGAY_DU_MUI_COVID { get; set; }
        [JsonProperty("the_bhyt")]
        public string THE_BHYT { get; set; }
        [JsonProperty("hssk_id")]
        public decimal? HSSK_ID { get; set; }
        [JsonProperty("ma_dd_yte")]
        public string MA_DD_YTE { get; set; }
        /// <summary>
        /// Stays null, not empty, when ds_can_bo is absent from the JSON, so check it before
        /// iterating.
        /// </summary>
        [JsonProperty("ds_can_bo")]
        public List<CAN_BO> DS_CAN_BO { get; set; }
    }

    public class CAN_BO
    {
        /// <summary>
        /// Bound to ho_ten_can_bo, so the JSON key and the C# name differ.
        /// </summary>
        [JsonProperty("ho_ten_can_bo")]
        public string TEN_CAN_BO { get; set; }
        [JsonProperty("vai_tro")]
        public string VAI_TRO { get; set; }
        [JsonProperty("can_bo_id")]
        public string CAN_BO_ID { get; set; }
    }
}
