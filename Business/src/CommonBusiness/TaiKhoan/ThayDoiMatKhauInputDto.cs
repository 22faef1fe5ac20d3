/*
 * Binds mat_khau_cu and mat_khau_moi to two strings; nothing here compares or checks them.
 */
namespace Business.CommonBusiness.TaiKhoan
{
    using Newtonsoft.Json;

    public class ThayDoiMatKhauInputDto
    {
        [JsonProperty("mat_khau_cu")]
        public string MatKhauCu { get; set; }

        [JsonProperty("mat_khau_moi")]
        public string MatKhauMoi { get; set; }
    }
}
