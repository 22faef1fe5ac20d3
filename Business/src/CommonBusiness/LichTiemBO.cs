/*
 * Carries one LICHTIEMID with its HEADER and NHOMDOITUONG text, with no logic.
 */
namespace Business.CommonBusiness
{
    public class LichTiemBO
    {
        public int LICHTIEMID { get; set; }
        public string HEADER { get; set; }
        public string NHOMDOITUONG { get; set; }
    }
}
