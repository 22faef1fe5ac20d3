/*
 * Maps one locality row of a report as plain int counts. Each group pairs a subject count with _tt
 * and _dk figures, and the JSON keys keep the same grouping. Every count defaults to 0 when its
 * key is missing, so an absent figure and a real zero look the same once deserialized. Nothing
 * here checks a figure against its subject count or sums rows into totals.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class SoLieuBaoCaoTcte03
    {
        [JsonProperty(PropertyName = "ten_dia_phuong")]
        public string TenDiaPhuong { get; set; }

        /// <summary>
        /// The two counts that follow share this single subject total, so any ratio for them
        /// divides by SoTre18Thang.
        /// </summary>
        [JsonProperty(PropertyName = "so_tre_18_thang")]
        public int SoTre18Thang { get; set; }

        [JsonProperty(PropertyName = "mr_tt")]
        public int Mr_tt { get; set; }

        [JsonProperty(PropertyName = "dpt4_tt")]
        public int Dpt4_tt { get; set; }

        [JsonProperty(PropertyName = "mr_dk")]
        public int Mr_dk { get; set; }

        [JsonProperty(PropertyName = "dpt4_dk")]
        public int Dpt4_dk { get; set; }

        /// <summary>
        /// Doses 1 and 2 share this subject count, while dose 3 has its own below.
        /// </summary>
        [JsonProperty(PropertyName = "so_doi_tuong_vnnb_12")]
        public int SoDoiTuongVnnb12 { get; set; }

        [JsonProperty(PropertyName = "vnnb_1_tt")]
        public int Vnnb1_tt { get; set; }

        [JsonProperty(PropertyName = "vnnb_1_dk")]
        public int Vnnb1_dk { get; set; }

        [JsonProperty(PropertyName = "vnnb_2_tt")]
        public int Vnnb2_tt { get; set; }

        [JsonProperty(PropertyName = "vnnb_2_dk")]
        public int Vnnb2_dk { get; set; }

        [JsonProperty(PropertyName = "so_doi_tuong_vnnb_3")]
        public int SoDoiTuongVnnb3 { get; set; }

        [JsonProperty(PropertyName = "vnnb_3_tt")]
        public int Vnnb3_tt { get; set; }

        [JsonProperty(PropertyName = "vnnb_3_dk")]
        public int Vnnb3_dk { get; set; }

        [JsonProperty(PropertyName = "so_doi_tuong_thuong_han")]
        public int SoDoiTuongThuongHan { get; set; }

        [JsonProperty(PropertyName = "thuong_han_tt")]
        public int ThuongHan_tt { get; set; }

        /// <summary>
        /// Json.NET maps this property through its JsonProperty key, so its CLR spelling does not
        /// change the JSON output.
        /// </summary>
        [JsonProperty(PropertyName = "thuong_han_dk")]
        public int THuongHan_dk { get; set; }
    }
}
