/*
 * Holds USER_ID, USERNAME, PASSWORD, HOTEN and SODIENTHOAI as plain settable properties.
 */
namespace Business.CommonBusiness
{
    public class PortalUserBO
    {
        public int USER_ID { get; set; }
        public string USERNAME { get; set; }
        public string PASSWORD { get; set; }
        public string HOTEN { get; set; }
        public string SODIENTHOAI { get; set; }
    }
}
