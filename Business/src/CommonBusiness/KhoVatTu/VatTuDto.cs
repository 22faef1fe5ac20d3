/*
 * Holds one stock line id, a quantity and two short indicator ids.
 */
using Business.DTO;
namespace Business.CommonBusiness.KhoVatTu
{
    public class VatTuDto
    {
        public decimal KhoChiTietId { get; set; }
        public decimal SoLuong { get; set; }
        public short ChiThiDongBang { get; set; }
        public short ChiThiNhietDo { get; set; }
    }
}
