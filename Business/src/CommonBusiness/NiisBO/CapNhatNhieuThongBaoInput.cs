/*
 * Request body pairing an array of ids under thong_bao_ids with one short status under trang_thai.
 */
namespace Business.CommonBusiness.NiisBO
{
    using Newtonsoft.Json;

    public class CapNhatNhieuThongBaoInput
    {
        [JsonProperty("thong_bao_ids")]
        public long[] ThongBaoIds { get; set; }

        [JsonProperty("trang_thai")]
        public short TrangThai { get; set; }
    }
}
