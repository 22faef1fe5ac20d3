/*
 * Groups small data holders for plan counts, supplier, producer, packaging and stock values. None
 * of them has any logic, so each property returns exactly what its setter stored.
 */
namespace Business.CommonBusiness
{
    public class ChiTietKeHoachTiem
    {
        public string NgayBatDau { get; set; }
        public string NgayKeHoach { get; set; }
        public int DuKienSang { get; set; }
        public int DaTiemSang { get; set; }
        public int DuKienChieu { get; set; }
        public int DaTiemChieu { get; set; }
        /// <summary>
        /// TongDuKien and TongDaTiem are ordinary settable values, and nothing here adds the
        /// morning and afternoon fields into them. For example, DuKienSang 30 and DuKienChieu 20
        /// only give TongDuKien 50 if a caller assigns it.
        /// </summary>
        public int TongDuKien { get; set; }
        public int TongDaTiem { get; set; }
        public short ThuTuNgayTiem { get; set; }
    }
    public class NhaCungCapVatTuBO
    {
        public int NHA_CUNG_CAP_ID { get; set; }
        public string TEN_NHA_CUNG_CAP { get; set; }
        public decimal VAT_TU_ID { get; set; }
        public decimal? VAT_TU_NHA_CUNG_CAP_ID { get; set; }
    }
    public class ThongTinNSXBO
    {
        public int NHA_SAN_XUAT_ID { get; set; }
        public string TEN_NHA_SAN_XUAT { get; set; }
        public decimal VAT_TU_ID { get; set; }
    }
    public class NHAP_KHO_NCC_OBJ
    {
        public string QUY_CACH_DONG_GOI { get; set; }
        public decimal? SO_LUONG_QUY_DOI { get; set; }
        public string DON_VI_TINH { get; set; }
    }
    public class NguonCungCapBO
    {
        public int NGUON_CUNG_CAP_ID { get; set; }
        public int TEN_NGUON_CUNG_CAP { get; set; }
    }
    public class NHIETDO_DONGBANG_OBJECT
    {
        public decimal KHO_VAT_TU_ID { get; set; }
        /// <summary>
        /// CHI_THI is nullable, so a missing value stays null rather than becoming 0.
        /// </summary>
        public short? CHI_THI { get; set; }
        public int TYPE_TON_KHO { get; set; }
    }
}
