/*
 * Plain data holder with no behavior; the two nullable decimals may be null, while the other
 * decimals read as zero when never set.
 */
namespace Business.CommonBusiness
{
    public class DichVu
    {
        public decimal dich_vu_id { get; set; }
        public string ma_dich_vu { get; set; }
        public string ten_dich_vu { get; set; }
        public string mo_ta { get; set; }
        public decimal phi_dich_vu { get; set; }
        public decimal? so_tin_nhan { get; set; }
        public decimal? thoi_gian_nhan { get; set; }
    }
}
