/*
 * One report row for a place, mapped to snake_case JSON keys through Newtonsoft attributes. Every
 * count is a non-nullable int, so a key missing from the JSON deserializes to 0 rather than null.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class SoLieuBaoCaoTcte02
    {
        [JsonProperty(PropertyName = "ten_dia_phuong")]
        public string TenDiaPhuong { get; set; }
        [JsonProperty(PropertyName = "so_tre_duoi_1_tuoi")]
        public int SoTreDuoi1Tuoi { get; set; }
        /// <summary>
        /// Properties ending _TT map to keys ending _tt, and those ending _DK map to keys ending
        /// _dk. Each block repeats the same twelve columns in the same order, from bcg to tcdd.
        /// </summary>
        [JsonProperty(PropertyName = "bcg_tt")]
        public int BCG_TT { get; set; }
        /// <summary>
        /// The property name drops underscores that the JSON key keeps, so vgbss_truoc_24h_tt binds
        /// to VGBSSTruoc24H_TT only through this attribute. A rename must keep the PropertyName
        /// string.
        /// </summary>
        [JsonProperty(PropertyName = "vgbss_truoc_24h_tt")]
        public int VGBSSTruoc24H_TT { get; set; }
        [JsonProperty(PropertyName = "vgbss_sau_24h_tt")]
        public int VGBSSSau24H_TT { get; set; }
        [JsonProperty(PropertyName = "dpt_vgb_hib_1_tt")]
        public int DPT_VGB_HIB_1_TT { get; set; }
        [JsonProperty(PropertyName = "dpt_vgb_hib_2_tt")]
        public int DPT_VGB_HIB_2_TT { get; set; }
        [JsonProperty(PropertyName = "dpt_vgb_hib_3_tt")]
        public int DPT_VGB_HIB_3_TT { get; set; }
        [JsonProperty(PropertyName = "opv_1_tt")]
        public int OPV_1_TT { get; set; }
        [JsonProperty(PropertyName = "opv_2_tt")]
        public int OPV_2_TT { get; set; }
        [JsonProperty(PropertyName = "opv_3_tt")]
        public int OPV_3_TT { get; set; }
        [JsonProperty(PropertyName = "ipv_tt")]
        public int IPV_TT { get; set; }
        [JsonProperty(PropertyName = "soi_1_tt")]
        public int SOI_1_TT { get; set; }
        [JsonProperty(PropertyName = "tcdd_tt")]
        public int TCDD_TT { get; set; }
        /// <summary>
        /// The _DK block starts here and matches the _TT block column for column.
        /// </summary>
        [JsonProperty(PropertyName = "bcg_dk")]
        public int BCG_DK { get; set; }
        [JsonProperty(PropertyName = "vgbss_truoc_24h_dk")]
        public int VGBSSTruoc24H_DK { get; set; }
        [JsonProperty(PropertyName = "vgbss_sau_24h_dk")]
        public int VGBSSSau24H_DK { get; set; }
        [JsonProperty(PropertyName = "dpt_vgb_hib_1_dk")]
        public int DPT_VGB_HIB_1_DK { get; set; }
        [JsonProperty(PropertyName = "dpt_vgb_hib_2_dk")]
        public int DPT_VGB_HIB_2_DK { get; set; }
        [JsonProperty(PropertyName = "dpt_vgb_hib_3_dk")]
        public int DPT_VGB_HIB_3_DK { get; set; }
        [JsonProperty(PropertyName = "opv_1_dk")]
        public int OPV_1_DK { get; set; }
        [JsonProperty(PropertyName = "opv_2_dk")]
        public int OPV_2_DK { get; set; }
        [JsonProperty(PropertyName = "opv_3_dk")]
        public int OPV_3_DK { get; set; }
        [JsonProperty(PropertyName = "ipv_dk")]
        public int IPV_DK { get; set; }
        [JsonProperty(PropertyName = "soi_1_dk")]
        public int SOI_1_DK { get; set; }
        [JsonProperty(PropertyName = "tcdd_dk")]
        public int TCDD_DK { get; set; }
        /// <summary>
        /// The last three keys, bvuvss, pust_nhe and pust_nghiem_trong, belong to neither block and
        /// carry no suffix.
        /// </summary>
        [JsonProperty(PropertyName = "bvuvss")]
        public int BVUVSS { get; set; }
        /// <summary>
        /// PUST_Nhe and PUST_NghiemTrong use mixed case in C# but lowercase snake_case in JSON, so
        /// the attribute, not the property name, decides the key on the wire.
        /// </summary>
        [JsonProperty(PropertyName = "pust_nhe")]
        public int PUST_Nhe { get; set; }
        [JsonProperty(PropertyName = "pust_nghiem_trong")]
        public int PUST_NghiemTrong { get; set; }
    }
}
