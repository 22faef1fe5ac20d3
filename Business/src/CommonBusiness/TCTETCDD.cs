/*
 * Per-locality SO_TCDD count beside the SO_TIEM_DU_8MUI count.
 */
namespace Business.CommonBusiness
{
    public class TCTETCDD
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int SO_TCDD { get; set; }
        public int SO_TIEM_DU_8MUI { get; set; }
    }
}
