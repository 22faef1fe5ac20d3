using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Payment.Utility;
using System.Net.Http;

namespace Business.CommonBusiness.EHealth
{
    /// <summary>
    /// All fields are strings, including the ids and birthday.
    /// </summary>
    public class DoiTuongFromQRCode
    {
        public string patientId { get; set; }
        public string fullname { get; set; }
        public string birthday { get; set; }
        public string gender { get; set; }
        public string province_id { get; set; } //Mã tỉnh theo bộ Y Tế(CSDL hện tại V4.5)
        public string district_id { get; set; } //Mã quận/huyện theo bộ y tế(CSDL Hiện tại V4.5)
        public string ward_id { get; set; }  //Mã phường xã theo bộ Y Tế (CSDL hiện tại V4.5)
        public string province_name { get; set; }//Tên tỉnh(Để phục vụ lấy mã tỉnh và đổ dữ liệu lên phiếu tiếp đón)
        public string district_name { get; set; }   //Tên quận/huyện(Để phục vụ lấy mã Quận/huyện và đổ dữ liệu lên phiếu tiếp đón)
        public string ward_name { get; set; }     //Tên phường/Xã(Để phục vụ lấy mã phường/xã và đổ dữ liệu lên phiếu tiếp đón)
        public string personalPhoneNumber { get; set; }
        public string healthInsuranceNumber { get; set; }
        public string identification { get; set; }
    }

    /// <summary>
    /// Typed as object because the shape of the message is not fixed here.
    /// </summary>
    public class GetHSSKIdFromQRCode
    {
        public object mess { get; set; }
        public DoiTuongFromQRCode data { get; set; }
    }
}
