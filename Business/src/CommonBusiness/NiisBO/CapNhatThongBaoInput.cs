/*
 * JSON input that carries an array of long ids together with a single short status value for the
 * whole array.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class CapNhatThongBaoInput
    {
        [JsonProperty("thong_bao_id")]
        public long[] ThongBaoId { get; set; }
        [JsonProperty("trang_thai")]
        public short TrangThai { get; set; }
    }
}
