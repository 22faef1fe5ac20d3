/*
 * Links one provider id to one item id, with the provider's name and an optional link-row id.
 */
using Business.DTO;

namespace Business.CommonBusiness.KhoVatTu
{
    public class NhaCungCapVatTuDto
    {
        public decimal NhaCungCapId { get; set; }
        public string TenNhaCungCap { get; set; }
        public decimal VatTuId { get; set; }
        public decimal? VatTuNhaCungCapId { get; set; }
    }
}
