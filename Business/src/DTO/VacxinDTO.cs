/*
 * Holds a vaccine's ID, its name and a nullable TCMR short code.
 */
namespace Business.DTO
{
    public class VacxinDTO
    {
        public int VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public short? TCMR { get; set; }
    }
}
