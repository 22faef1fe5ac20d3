/*
 * Maps one code and name pair, used as a list item inside reaction objects.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class KetQuaPhanUngSauTiem
    {
        [JsonProperty(PropertyName = "ma_ket_qua")]
        public short MA_KET_QUA { get; set; }

        [JsonProperty(PropertyName = "ten_ket_qua")]
        public string TEN_KET_QUA { get; set; }
    }
}
