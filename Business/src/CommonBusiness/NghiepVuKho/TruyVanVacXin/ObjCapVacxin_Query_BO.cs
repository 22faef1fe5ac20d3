/*
 * Holds seven decimal quantities for one row. Here SO_HIEN_CON is a plain settable value and is
 * not computed as it is in SoLieuLoVacXinBO, and there is no SO_XUAT_KIEM_DINH.
 */
namespace Business.CommonBusiness.NghiepVuKho.TruyVanVacXin
{
    public class ObjCapVacxin_Query_BO
    {
        public decimal SO_NHAN { get; set; }
        public decimal SO_NHAP_TRA_LAI { get; set; }
        public decimal SO_XUAT_CAP_PHAT { get; set; }
        public decimal SO_XUAT_TRA_LAI { get; set; }
        public decimal SO_XUAT_SU_DUNG { get; set; }
        public decimal SO_XUAT_HUY { get; set; }
        public decimal SO_HIEN_CON { get; set; }
    }
}
