/*
 * Flat record that extends OrderedDto; its display-related shorts are nullable, so an unset value
 * stays null instead of reading as 0.
 */
using Business.DTO;
using Newtonsoft.Json;

namespace Business.CommonBusiness.QuanTri
{
    public class ChucNangDto : OrderedDto
    {
        public decimal ChucNangId { get; set; }
        public string TenChucNang { get; set; }
        public string MaChucNang { get; set; }
        public string Url { get; set; }
        public string Icon { get; set; }
        public short? TrangThai { get; set; }
        public short? ThuTuHienThi { get; set; }
        public short? IsHidden { get; set; }
        /// <summary>
        /// JsonIgnore keeps NguoiTao out of JSON in both directions.
        /// </summary>
        [JsonIgnore]
        public string NguoiTao { get; set; }
    }
}
