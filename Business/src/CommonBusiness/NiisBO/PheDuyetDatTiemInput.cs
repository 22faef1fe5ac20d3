/*
 * Carries lich_dat_tiem_id and a free-text ghi_chu for one approval request.
 */
namespace Business.CommonBusiness.NiisBO
{
    public class PheDuyetDatTiemInput
    {
        public decimal lich_dat_tiem_id { get; set; }
        public string ghi_chu { get; set; }
    }
}
