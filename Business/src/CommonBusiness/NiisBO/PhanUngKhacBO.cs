/*
 * Maps a free-form reaction entry: a date string and a note, neither checked.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class PhanUngKhacBO
    {
        [JsonProperty(PropertyName = "ngay_phan_ung")]
        public string NGAY_PHAN_UNG { get; set; }

        [JsonProperty(PropertyName = "ghi_chu")]
        public string GHI_CHU { get; set; }
    }
}
