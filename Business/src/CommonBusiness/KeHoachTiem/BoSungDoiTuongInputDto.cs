/*
 * Holds four values read from or written to JSON, under the upper-case snake-case keys in the
 * attributes rather than the C# property names.
 */
#region references
using Newtonsoft.Json;
#endregion
namespace Business.CommonBusiness.KeHoachTiem
{
    public class BoSungDoiTuongInputDto
    {
        [JsonProperty(PropertyName = "MA_DOI_TUONG")]
        public string MaDoiTuong { get; set; }

        [JsonProperty(PropertyName = "KE_HOACH_TIEM_ID")]
        public long KeHoachTiemId { get; set; }

        /// <summary>
        /// Both short fields hold only -32768 to 32767, a narrower range than the long
        /// KeHoachTiemId.
        /// </summary>
        [JsonProperty(PropertyName = "THU_TU_NGAY_TIEM")]
        public short ThuTuNgayTiem { get; set; }

        [JsonProperty(PropertyName = "THOI_GIAN_TIEM")]
        public short ThoiGianTiem { get; set; }
    }
}
