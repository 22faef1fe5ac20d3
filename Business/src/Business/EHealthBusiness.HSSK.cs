using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Business.Business
{
    /// <summary>
    /// The constructor, sign-in with the HSSK and Telecare services, the subject removal sent to HSSK
    /// and the small helpers the sending code shares.
    /// Each token call posts the account of its settings (NAME_TOKEN_URL, NAME_USERNAME,
    /// NAME_PASSWORD) and returns the access token, or null when the service refuses.
    /// </summary>
    public partial class EHealthBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Wraps the QR code as the Telecare request body: { "data": ... }.
        /// </summary>
        public class cf<T>
        {
            public T data { get; set; }

            public cf(T data)
            {
                this.data = data;
            }
        }

        public EHealthBusiness(Model.TCMR.Entities context = null) : base(context)
        {
        }

        /// <summary>
        /// Tells HSSK (setting HSSK_XOA_DOI_TUONG_COVID_URL) that a COVID subject merged into
        /// another is gone. False when the subject has no HSSK id or HSSK refuses.
        /// </summary>
        public async Task<bool> XoaDoiTuongCovidToHSSK(decimal doiTuongId)
        {
            var hsskId = context.DOI_TUONG_2_COVID.Where(x => x.DOI_TUONG_2_ID == doiTuongId).Select(x => x.HSSK_ID).FirstOrDefault();
            if (hsskId == null) return false;
            var body = JsonConvert.SerializeObject(new { patientId = hsskId });
            var token = await GetToken_HSSK_New();
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                var response = await client.PostAsync(ConfigurationManager.AppSettings["HSSK_XOA_DOI_TUONG_COVID_URL"], new StringContent(body, Encoding.UTF8, "application/json"));
                if (!response.IsSuccessStatusCode)
                {
                    log.ErrorFormat("Xoa doi tuong covid {0} sang HSSK: Co loi. Response: {1}", doiTuongId, await response.Content.ReadAsStringAsync());
                    return false;
                }
                return true;
            }
        }

        public async Task<string> GetToken_HSSK()
        {
            return (await DangNhap<GetTokenEvotekOutput>("HSSK"))?.accessToken;
        }

        public async Task<string> GetToken_HSSK_New()
        {
            return (await DangNhap<GetTokenEvotekOutput>("HSSK_NEW"))?.accessToken;
        }

        public async Task<string> GetToken_HSSK_V1()
        {
            return (await DangNhap<GetTokenEvotekOutput>("HSSK_V1"))?.accessToken;
        }

        public async Task<string> GetToken_HSSK_GuiThongTinTiemChungTreEmPhuNu()
        {
            return (await DangNhap<GetTokenEvotekOutput>("HSSK_TCTEPN"))?.accessToken;
        }

        public async Task<string> GetToken_Telecare()
        {
            return (await DangNhap<GetTokenTelecareOutput>("TELECARE"))?.data?.access_token;
        }

        private static async Task<T> DangNhap<T>(string tenDichVu) where T : class
        {
            var settings = ConfigurationManager.AppSettings;
            var body = JsonConvert.SerializeObject(new { username = settings[tenDichVu + "_USERNAME"], password = settings[tenDichVu + "_PASSWORD"] });
            using (var client = new HttpClient())
            {
                var response = await client.PostAsync(settings[tenDichVu + "_TOKEN_URL"], new StringContent(body, Encoding.UTF8, "application/json"));
                if (!response.IsSuccessStatusCode)
                {
                    log.ErrorFormat("Dang nhap {0} khong thanh cong: {1}", tenDichVu, response.StatusCode);
                    return null;
                }
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC, the date form the HSSK services read.
        /// </summary>
        private static long convertDateTimeToLongMilliseconds(DateTime dateTime)
        {
            return new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
        }

        private static string To_XML(object obj)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                return writer.ToString();
            }
        }
    }
}
