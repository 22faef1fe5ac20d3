/*
 * Flat PhieuNhapCapPhatDto row carrying both a phieu_nhap id and code and a phieu_xuat id and
 * code. It also holds the ids and names of both co_so sides and both can_bo names as strings.
 * ngay_nhap and ngay_xuat are kept as unparsed date strings.
 */
namespace Business.CommonBusiness.NiisBO
{
    public class PhieuNhapCapPhatDto
    {
        public long phieu_nhap_id { get; set; }
        public string ma_phieu_nhap { get; set; }
        public long phieu_xuat_id { get; set; }
        public string ma_phieu_xuat { get; set; }
        public int co_so_xuat_id { get; set; }
        public string ten_co_so_xuat { get; set; }
        public int co_so_nhap_id { get; set; }
        public string ten_co_so_nhap { get; set; }
        public string can_bo_nhap { get; set; }
        public string can_bo_xuat { get; set; }
        public string ngay_nhap { get; set; }
        public string ngay_xuat { get; set; }
        public string ghi_chu { get; set; }
    }
}
