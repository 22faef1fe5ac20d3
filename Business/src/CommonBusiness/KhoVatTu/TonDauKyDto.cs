/*
 * Holds an opening-balance header of month, year, storage and site, keyed by a nullable
 * TonDauKyId.
 */
using Business.DTO;

namespace Business.CommonBusiness.KhoVatTu
{
    public class TonDauKyDto
    {
        public decimal? TonDauKyId { get; set; }
        public decimal? KhoId { get; set; }
        public int Thang { get; set; }
        public int Nam { get; set; }
        public int? CoSoId { get; set; }
    }
}
