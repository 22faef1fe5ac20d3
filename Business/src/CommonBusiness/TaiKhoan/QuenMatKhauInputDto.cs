/*
 * Binds the JSON keys email and reset_password_code to two strings, which stay null when a key is
 * absent.
 */
namespace Business.CommonBusiness.TaiKhoan
{
    using Newtonsoft.Json;

    public class QuenMatKhauInputDto
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("reset_password_code")]
        public string ResetPasswordCode { get; set; }
    }
}
