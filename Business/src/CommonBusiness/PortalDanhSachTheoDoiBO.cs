/*
 * Links a PORTAL_USER_ID to a DOITUONGTIEM_ID under its own DANHSACH_ID.
 */
namespace Business.CommonBusiness
{
    public class PortalDanhSachTheoDoiBO
    {
        public int DANHSACH_ID { get; set; }
        public int PORTAL_USER_ID { get; set; }
        public int DOITUONGTIEM_ID { get; set; }
    }
}
