/*
 * Maps a basic reaction: a date string, a list of code and name results, and free text for results
 * outside the list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Business.CommonBusiness.NiisBO
{
    public class PhanUngThongThuongBO
    {
        [JsonProperty(PropertyName = "ngay_phan_ung")]
        public string NGAY_PHAN_UNG { get; set; }

        [JsonProperty(PropertyName = "ket_qua")]
        public List<KetQuaPhanUngSauTiem> KET_QUA { get; set; }

        [JsonProperty(PropertyName = "ket_qua_khac")]
        public string KET_QUA_KHAC { get; set; }
    }
}
