/*
 * Holds one CO_SO record: contact fields, VUNG_MIEN, TINH, HUYEN and optional XA IDs with their
 * names, and nullable CAP_CO_SO and LOAI_CO_SO codes.
 */
using Newtonsoft.Json;

namespace Business.DTO
{
    public class CoSoDTO
    {
        public int CO_SO_ID { get; set; }
        public string TEN_CO_SO { get; set; }
        public string EMAIL { get; set; }
        public string DIA_CHI { get; set; }
        public string DIEN_THOAI { get; set; }
        public int VUNG_MIEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int? XA_ID { get; set; }
        public string TEN_XA { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_TINH { get; set; }
        public short? CAP_CO_SO { get; set; }
        public short? LOAI_CO_SO { get; set; }
        /// <summary>
        /// JsonIgnore drops these from Newtonsoft.Json output and ignores them when reading JSON.
        /// </summary>
        [JsonIgnore]
        public string MA_CO_SO { get; set; }
        [JsonIgnore]
        public string MA_CSKCB { get; set; }
    }
}
