/*
 * Default JSON naming emits these snake_case names as written, with co_so as a nested CoSoDto,
 * while trang_thai is ignored in both directions.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class NguoiDungDto
    {
        public decimal nguoi_dung_id { get; set; }
        public string ten_dang_nhap { get; set; }
        public short? ma_vai_tro { get; set; }
        [JsonIgnore]
        public short? trang_thai { get; set; }
        public CoSoDto co_so { get; set; }
    }
}
