using System.Configuration;

namespace Business.CommonBusiness.EHealth
{
    /// <summary>
    /// Body of a post to the HSSK services: { "data": ... }.
    /// </summary>
    public class BaseResponsePost<T>
    {
        public T data { get; set; }

        public BaseResponsePost(T data)
        {
            this.data = data;
        }
    }

    /// <summary>
    /// Addresses of the HSSK services, from the settings.
    /// </summary>
    public static class eHealthURL
    {
        public static string url_HSSK_taoKeHoachTiem_New
        {
            get { return ConfigurationManager.AppSettings["HSSK_TAO_KE_HOACH_TIEM_URL"]; }
        }
    }
}
