/*
 * Flat PhieuXuatCapPhatDto row with ids and names for both co_so_xuat and co_so_nhap, can_bo names
 * as strings and ngay_xuat as a string. trang_thai_giao_dich_id is non-nullable and reads 0 until
 * set.
 */
namespace Business.CommonBusiness.NiisBO
{
    public class PhieuXuatCapPhatDto
    {
        public long phieu_xuat_id { get; set; }
        public string ma_phieu_xuat { get; set; }
        public int co_so_xuat_id { get; set; }
        public string ten_co_so_xuat { get; set; }
        public string can_bo_xuat { get; set; }
        public int co_so_nhap_id { get; set; }
        public string ten_co_so_nhap { get; set; }
        public string can_bo_nhap { get; set; }
        public string ngay_xuat { get; set; }
        public string ghi_chu { get; set; }
        public int trang_thai_giao_dich_id { get; set; }

    }
}
