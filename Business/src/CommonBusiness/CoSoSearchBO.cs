/*
 * Five int values, none nullable, so an unset one reads as zero rather than null.
 */
namespace Business.CommonBusiness
{
    public class CoSoSearchBO
    {
        public int CapId { get; set; }
        public int TinhId { get; set; }
        public int HuyenId { get; set; }
        public int XaId { get; set; }
        public int CoSoId { get; set; }
    }
}
