/*
 * Declares flat account records; LoginResultModel nests NguoiDung, which nests CoSoTiemChung under
 * co_so. Only Token and TokenType carry JsonProperty attributes, so every other key is the
 * property name as written.
 */
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Security.Policy;


namespace NiisApiGateway.Models
{
    public class UserLoginModel
    {
        /// <summary>
        /// With no attributes the keys are usr, pwd and notificationToken.
        /// </summary>
        public string usr { get; set; }
        public string pwd { get; set; }
        public string notificationToken { get;set; }
    }
    public class NguoiDung
    {
        public decimal nguoi_dung_id { get; set; }
        public string ten_dang_nhap { get; set; }
        public CoSoTiemChung co_so { get; set; }
        public short? ma_vai_tro { get; set; }
    }

    public class CoSoTiemChung
    {
        /// <summary>
        /// co_so_id is decimal and loai_co_so and cap_co_so are non-nullable shorts here, whereas
        /// CoSoModel uses int and short? for the same keys.
        /// </summary>
        public decimal co_so_id { get; set; }
        public string ten_co_so { get; set; }
        public int? tinh_id { get; set; }
        public int? huyen_id { get; set; }
        public int? xa_id { get; set; }
        public short loai_co_so { get; set; }
        public short cap_co_so { get; set; }
        public string geo_code { get; set; }
        public string ten_tinh { get; set; }
        public string ten_huyen { get; set; }
        public string ten_xa { get; set; }
        public string dia_chi { get; set; }
        public string email { get; set; }
        public string so_dien_thoai { get; set; }


    }

    public class LoginResultModel
    {
        public NguoiDung user_info { get; set; }
        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }
        [JsonProperty(PropertyName = "tokenType")]
        public string TokenType { get; set; }

    }
}
