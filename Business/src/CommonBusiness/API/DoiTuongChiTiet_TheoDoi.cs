/*
 * Carries one doi_tuong's detail record for JSON through Newtonsoft.Json. Lowercase properties
 * serialize under their own names, and DS_NGUOI_CHAM_SOC is renamed to ds_nguoi_cham_soc. Every
 * uppercase parent and guardian field is marked JsonIgnore, so it is neither written to nor read
 * from JSON and only holds values assigned in code. Each address level comes as a numeric id
 * paired with a display name.
 */
using Business.CommonBusiness.NiisBO;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Business.CommonBusiness.API
{
    public class DoiTuongChiTiet_TheoDoi
    {
        
        /// <summary>
        /// Non-nullable decimal, so an omitted value stays 0 instead of null. The same holds for
        /// co_so_id and the tinh, huyen and xa ids below. Only the thon_ap ids are nullable.
        /// </summary>
        public decimal doi_tuong_id { get; set; }

        public string ma_doi_tuong { get; set; }

        public string ho_ten { get; set; }

        public string ngay_sinh { get; set; }

        public int gioi_tinh { get; set; }

        public int? dan_toc_id { get; set; }

        public string ten_dan_toc { get; set; }

        public string dien_thoai { get; set; }

        public decimal co_so_id { get; set; }

        public string ten_co_so { get; set; }

        public decimal ho_khau_tinh_id { get; set; }

        public decimal ho_khau_huyen_id { get; set; }

        public decimal ho_khau_xa_id { get; set; }

        public decimal? ho_khau_thon_ap_id { get; set; }

        public string ho_khau_tinh { get; set; }

        public string ho_khau_huyen { get; set; }

        public string ho_khau_xa { get; set; }

        public string ho_khau_thon_ap { get; set; }

        public string ho_khau_dia_chi { get; set; }

        public decimal tam_tru_tinh_id { get; set; }

        public decimal tam_tru_huyen_id { get; set; }

        public decimal tam_tru_xa_id { get; set; }

        public decimal? tam_tru_thon_ap_id { get; set; }

        public string tam_tru_tinh { get; set; }

        public string tam_tru_huyen { get; set; }

        public string tam_tru_xa { get; set; }

        public string tam_tru_thon_ap { get; set; }

        public string tam_tru_dia_chi { get; set; }

        /// <summary>
        /// This is decimal? and hien_thi_mac_dinh is a string, whereas DoiTuongSuaBO uses short?
        /// and decimal?, so copying between the two classes needs conversion.
        /// </summary>
        public decimal? theo_doi { get; set; }

        public string hien_thi_mac_dinh { get; set; }

        public string avatar { get; set; }

        public decimal? avatar_id { get; set; }

        public string avatar_file_type { get; set; }

        [JsonProperty(PropertyName = "ds_nguoi_cham_soc")]
        public List<NGUOI_CHAM_SOC> DS_NGUOI_CHAM_SOC { get; set; }

        /// <summary>
        /// This property's name is the same as the list's element type. C# resolves that name to
        /// the imported type in type positions such as List&lt;NGUOI_CHAM_SOC&gt;, not to this
        /// property.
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
    }
}
