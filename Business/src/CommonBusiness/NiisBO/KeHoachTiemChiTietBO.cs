/*
 * Holds one dated row of a plan. The wire format carries only the date string, and a JSON-ignored
 * DateTime property converts it to and from a DateTime for callers.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Business.CommonBusiness.NiisBO
{
    public class KeHoachTiemChiTietBO
    {
        /// <summary>
        /// This id is decimal, while the matching key in KeHoachTiemBO is a long, so a caller
        /// copying between them must convert.
        /// </summary>
        [JsonProperty(PropertyName = "ke_hoach_tiem_id")]
        public decimal KeHoachTiemId { get; set; }

        [JsonProperty(PropertyName = "ke_hoach_tiem_chi_tiet_id")]
        public long KeHoachTiemChiTietId { get; set; }

        [JsonProperty(PropertyName = "thu_tu_ngay_tiem")]
        public int ThuTuNgayTiem { get; set; }

        [JsonProperty(PropertyName = "ngay_du_dinh_tiem")]
        public string NgayDuDinhTiem { get; set; }

        /// <summary>
        /// Ignored by Json.NET, so only NgayDuDinhTiem crosses the wire.
        /// </summary>
        [JsonIgnore]
        public DateTime DtNgayDuDinhTiem
        {
            get
            {
                DateTime result;
                // On null, empty or mismatched text TryParseExact fails and result stays
                // DateTime.MinValue, which the getter returns without signalling failure. Example:
                // "05/03/2024" yields 5 March 2024 at midnight.
                DateTime.TryParseExact(NgayDuDinhTiem, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out result);
                return result;
            }
            // The custom format writes "/" as the current culture's date separator, which the
            // getter also expects. The time of day is dropped, so setting 5 March 2024 14:30 reads
            // back as midnight.
            set { NgayDuDinhTiem = value.ToString("dd/MM/yyyy"); }
        }
    }
}
