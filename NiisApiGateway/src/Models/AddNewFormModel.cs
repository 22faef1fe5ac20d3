/*
 * Holds one flat record whose properties Newtonsoft.Json binds to snake_case keys through
 * JsonProperty, so the C# property names never appear in the JSON. Date fields such as NgaySinh,
 * NgayTiemMui1 and NgayTiemMui2 stay plain strings, so no date format is checked or converted
 * here.
 */
using Newtonsoft.Json;
using System.Web;

namespace NiisApiGateway.Models
{
    public class AddNewFormModel
    {
        [JsonProperty(PropertyName = "ho_ten")]
        public string HoTen { get; set; }

        [JsonProperty(PropertyName = "ngay_sinh")]
        public string NgaySinh { get; set; }

        /// <summary>
        /// GioiTinh and NhomDoiTuongUuTien are short: a JSON number outside -32768 to 32767 makes
        /// deserialization fail, and an absent key leaves 0.
        /// </summary>
        [JsonProperty(PropertyName = "gioi_tinh")]
        public short GioiTinh { get; set; }

        [JsonProperty(PropertyName = "nhom_doi_tuong_uu_tien")]
        public short NhomDoiTuongUuTien { get; set; }

        [JsonProperty(PropertyName = "noi_cong_tac")]
        public string NoiCongTac { get; set; }

        [JsonProperty(PropertyName = "so_dien_thoai")]
        public string SoDienThoai { get; set; }

        [JsonProperty(PropertyName = "cmnd")]
        public string CMND { get; set; }

        [JsonProperty(PropertyName = "the_bhyt")]
        public string TheBHYT { get; set; }

        /// <summary>
        /// The property is DiaChiDangKyChiTiet but the key is "dia_chi_chi_tiet"; renaming the
        /// property leaves the JSON unchanged, while editing the attribute changes the key that is
        /// read and written.
        /// </summary>
        [JsonProperty(PropertyName = "dia_chi_chi_tiet")]
        public string DiaChiDangKyChiTiet { get; set; }

        [JsonProperty(PropertyName = "tinh_dang_ky")]
        public string TinhDangKy { get; set; }

        [JsonProperty(PropertyName = "huyen_dang_ky")]
        public string HuyenDangKy { get; set; }

        [JsonProperty(PropertyName = "xa_dang_ky")]
        public string XaDangKy { get; set; }

        [JsonProperty(PropertyName = "ten_vacxin")]
        public string TenVacxin { get; set; }

        [JsonProperty(PropertyName = "ngay_tiem_mui1")]
        public string NgayTiemMui1 { get; set; }

        [JsonProperty(PropertyName = "lo_vacxin_mui1")]
        public string LoVacxinMui1 { get; set; }

        [JsonProperty(PropertyName = "dia_diem_tiem_mui1")]
        public string DiaDiemTiemMui1 { get; set; }

        [JsonProperty(PropertyName = "ngay_tiem_mui2")]
        public string NgayTiemMui2 { get; set; }

        [JsonProperty(PropertyName = "lo_vacxin_mui2")]
        public string LoVacxinMui2 { get; set; }

        [JsonProperty(PropertyName = "dia_diem_tiem_mui2")]
        public string DiaDiemTiemMui2 { get; set; }
    }
}
