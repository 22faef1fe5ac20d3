/*
 * Pairs one DichVu with one DichVuDangKy in a single object, and either reference may be null.
 */
namespace Business.CommonBusiness.API
{
    public class DoiTuongChiTietDichVu
    {
        public DichVu dich_vu { get; set; }
        public DichVuDangKy dich_vu_dang_ky { get; set; }
    }
}
