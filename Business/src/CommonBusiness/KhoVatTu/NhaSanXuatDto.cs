/*
 * Holds a producer for one item, with its packing text, unit description and an int conversion
 * quantity.
 */
using Business.DTO;

namespace Business.CommonBusiness.KhoVatTu
{
    public class NhaSanXuatDto 
    {
        public decimal NhaSanXuatId { get; set; }
        public string TenNhaSanXuat { get; set; }
        public decimal VatTuId { get; set; }
        public string QuyCachDongGoi { get; set; }
        public string MoTaDonViTinh { get; set; }
        public int SoLuongQuyDoi { get; set; }
    }
}
