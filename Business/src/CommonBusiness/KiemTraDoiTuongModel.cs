/*
 * Nests a ThongTinKeHoachModel and a ThongTinLichSuTiemModel under one object. Both inner classes
 * hold only strings, so values such as NGAY_TAO_KE_HOACH and NGAY_NHAP_LICH_SU are kept as text.
 */
namespace Business.CommonBusiness
{
    public class KiemTraDoiTuongModel
    {
        public ThongTinKeHoachModel KE_HOACH { get; set; }
        public ThongTinLichSuTiemModel LICH_SU_TIEM { get; set; }
    }
    public class ThongTinKeHoachModel
    {
        public string NGAY_TAO_KE_HOACH { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string TEN_DOI_TUONG { get; set; }
    }
    public class ThongTinLichSuTiemModel
    {
        public string NGAY_NHAP_LICH_SU { get; set; }
        public string TEN_DANG_NHAP { get; set; }
    }
}
