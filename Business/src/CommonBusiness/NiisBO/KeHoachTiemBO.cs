/*
 * Carries one plan record between JSON and code, mapping each property to a snake_case key. The
 * start date stays a raw string, and nothing here parses or checks it.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class KeHoachTiemBO
    {
        [JsonProperty(PropertyName = "ke_hoach_tiem_id")]
        public long KeHoachTiemId { get; set; }

        [JsonProperty(PropertyName = "ngay_bat_dau")]
        public string NgayBatDau { get; set; }

        /// <summary>
        /// The day count and both codes below are non-nullable shorts: a missing key leaves 0, and
        /// a JSON null fails deserialization.
        /// </summary>
        [JsonProperty(PropertyName = "so_ngay_tiem")]
        public short SoNgayTiem { get; set; }

        [JsonProperty(PropertyName = "loai_ke_hoach")]
        public short LoaiKeHoach { get; set; }

        [JsonProperty(PropertyName = "hinh_thuc_tiem_chung")]
        public short HinhThucTiemChung { get; set; }
        
        [JsonProperty(PropertyName = "dia_diem_tiem")]
        public string DiaDiemTiem { get; set; }
        
        /// <summary>
        /// HoanThanh is the only nullable number here, so absent and 0 stay distinct for it alone.
        /// </summary>
        [JsonProperty(PropertyName = "hoan_thanh")]
        public short? HoanThanh { get; set; }

        /// <summary>
        /// Both totals are plain ints set independently; nothing in the class keeps the first no
        /// larger than the second.
        /// </summary>
        [JsonProperty(PropertyName = "tong_doi_tuong_da_tiem")]
        public int TongDoiTuongDaTiem { get; set; }

        [JsonProperty(PropertyName = "tong_doi_tuong")]
        public int TongDoiTuong { get; set; }

        [JsonProperty(PropertyName = "vacxin")]
        public string Vacxin { get; set; }
    }
}
