/*
 * Carries one record as JSON with lower-case snake-case keys set by the attributes. The three
 * nullable ids can hold null, which the long ids and plain value types cannot.
 */
#region references
using Newtonsoft.Json;
#endregion
namespace Business.CommonBusiness.KeHoachTiem
{
    public class CanBoBuoiTiemDto
    {
        [JsonProperty("can_bo_id")]
        public long CanBoId { get; set; }
        [JsonProperty("ten_can_bo")]
        public string TenCanBo { get; set; }
        [JsonProperty("co_so_id")]
        public long CoSoId { get; set; }
        [JsonProperty("so_dien_thoai")]
        public string SoDienThoai { get; set; }
        /// <summary>
        /// This key ends in a capital "Id", unlike the other all-lower-case keys, so the JSON it
        /// writes uses exactly "trinh_do_chuyen_mon_Id".
        /// </summary>
        [JsonProperty("trinh_do_chuyen_mon_Id")]
        public int? TrinhDoChuyenMonId { get; set; }
        [JsonProperty("ten_trinh_do_chuyen_mon")]
        public string TenTrinhDoChuyenMon { get; set; }
        [JsonProperty("chuc_vu_id")]
        public int? ChucVuId { get; set; }
        [JsonProperty("ten_chuc_vu")]
        public string TenChucVu{ get; set; }
        [JsonProperty("vai_tro_id")]
        public short? VaiTroId { get; set; }
    }
}
