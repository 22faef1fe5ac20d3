/*
 * Pairs a stock line id with two quantities, all nullable. The same quantity names appear in
 * GiaoDichVatTuDto.
 */
namespace Business.CommonBusiness.KhoVatTu
{
    public class KiemTraTonKhoLechVoiTheKho
    {
        public decimal? KHO_CHI_TIET_ID { get; set; }
        public decimal? SoLuongTonLucGiaoDich { get; set; }
        public decimal? SoLuongTon { get; set; }
    }
}
