/*
 * Defines the JSON shape of a LichDatTiemBO entry and of its link rows to vacxin ids. JsonProperty
 * gives the uppercase properties lowercase keys, and LICH_DAT_TIEM_ID goes out as dat_tiem_id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using Business.CommonBusiness.NiisBO;
using Newtonsoft.Json;

namespace Business.CommonBusiness.API
{
    public class LichDatTiemBO
    {
        [JsonProperty("dat_tiem_id")]
        public decimal LICH_DAT_TIEM_ID { get; set; }

        [JsonProperty("thue_bao_id")]
        public decimal? THUE_BAO_ID { get; set; }

        [JsonProperty("doi_tuong_id")]
        public decimal DOI_TUONG_ID { get; set; }

        [JsonProperty("so_dien_thoai")]
        public string SO_DIEN_THOAI { get; set; }

        /// <summary>
        /// Excluded from JSON. Only NGAY_DAT_TIEM_STRING travels, under the key ngay_dat_tiem, and
        /// nothing here derives one value from the other, so code that sets one must also set the
        /// other.
        /// </summary>
        [JsonIgnore]
        public DateTime NGAY_DAT_TIEM { get; set; }

        [JsonProperty("ngay_dat_tiem")]
        public string NGAY_DAT_TIEM_STRING { get; set; }

        [JsonProperty("thoi_gian")]
        public string KHUNG_THOI_GIAN { get; set; }

        [JsonProperty("trang_thai")]
        public int TRANG_THAI { get; set; }

        [JsonProperty("co_so_id")]
        public decimal CO_SO_ID { get; set; }

        [JsonProperty("ds_vacxin")] public List<VacxinBO> DS_VACXIN { get; set; }
    }

    /// <summary>
    /// One row that joins a LICH_DAT_TIEM_ID to a VACXIN_ID. Its dat_tiem_id key is the same key
    /// LichDatTiemBO uses for its id.
    /// </summary>
    public class LichDatTiemVacXinBO
    {
        [JsonProperty("dat_tiem_vacxin_id")]
        public decimal LICH_DAT_TIEM_VACXIN_ID { get; set; }

        [JsonProperty("dat_tiem_id")]
        public decimal LICH_DAT_TIEM_ID { get; set; }

        [JsonProperty("vacxin_id")]
        public decimal VACXIN_ID { get; set; }
    }
}
