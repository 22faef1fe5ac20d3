/*
 * Same shape as PhieuXuatCapPhatDto without any co_so_nhap, can_bo_nhap or trang_thai_giao_dich_id
 * field, so it names only the xuat side.
 */
namespace Business.CommonBusiness.NiisBO
{
    public class PhieuXuatSuDungDto
    {
        public long phieu_xuat_id { get; set; }
        public string ma_phieu_xuat { get; set; }
        public int co_so_xuat_id { get; set; }
        public string ten_co_so_xuat { get; set; }
        public string can_bo_xuat { get; set; }
        public string ngay_xuat { get; set; }
        public string ghi_chu { get; set; }
    }
}
