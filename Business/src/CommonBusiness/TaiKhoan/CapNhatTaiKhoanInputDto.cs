/*
 * Only Email and SoDienThoai get snake_case keys; UserId keeps its C# name as the JSON key and may
 * be null.
 */
namespace Business.CommonBusiness.TaiKhoan
{
    using Newtonsoft.Json;
    public class CapNhatTaiKhoanInputDto
    {
        public decimal? UserId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("so_dien_thoai")]
        public string SoDienThoai { get; set; }
    }
}
