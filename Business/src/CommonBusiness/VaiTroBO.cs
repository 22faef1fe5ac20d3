/*
 * Role row with an int id, a code, a name and a short TRANGTHAI value.
 */
namespace Business.CommonBusiness
{
    public class VaiTroBO
    {
        public int DM_VAITRO_ID { get; set; }
        public string MA_VAITRO { get; set; }
        public string TEN_VAITRO { get; set; }
        public short TRANGTHAI { get; set; }
    }
}
