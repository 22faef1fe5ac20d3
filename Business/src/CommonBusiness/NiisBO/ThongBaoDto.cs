/*
 * Maps a ThongBaoDto to snake_case JSON keys, with every member serialized. Unlike the string
 * dates elsewhere in this namespace, THOI_GIAN_GUI is a DateTime, which Newtonsoft.Json by default
 * writes in ISO 8601 form and parses back from date strings. CO_SO_GUI_ID, CO_SO_NHAN_ID,
 * LOAI_THONG_BAO and THONG_BAO_ID are non-nullable and read 0 when missing, and THOI_GIAN_GUI
 * reads DateTime.MinValue.
 */
using Newtonsoft.Json;
using System;

namespace Business.CommonBusiness.NiisBO
{
    public class ThongBaoDto
    {
        [JsonProperty("action_url")]
        public string ACTION_URL { get; set; }
        [JsonProperty("co_so_gui_id")]
        public int CO_SO_GUI_ID { get; set; }
        [JsonProperty("co_so_nhan_id")]
        public int CO_SO_NHAN_ID { get; set; }
        [JsonProperty("loai_thong_bao")]
        public short LOAI_THONG_BAO { get; set; }
        [JsonProperty("nguoi_tao")]
        public decimal? NGUOI_TAO { get; set; }
        [JsonProperty("noi_dung")]
        public string NOI_DUNG { get; set; }
        [JsonProperty("thoi_gian_gui")]
        public DateTime THOI_GIAN_GUI { get; set; }
        [JsonProperty("thong_bao_id")]
        public decimal THONG_BAO_ID { get; set; }
        [JsonProperty("tieu_de")]
        public string TIEU_DE { get; set; }
        [JsonProperty("trang_thai")]
        public short? TRANG_THAI { get; set; }
        [JsonProperty("ten_co_so_gui")]
        public string TEN_CO_SO_GUI { get; set; }
        [JsonProperty("ten_co_so_nhan")]
        public string TEN_CO_SO_NHAN { get; set; }
    }
}
