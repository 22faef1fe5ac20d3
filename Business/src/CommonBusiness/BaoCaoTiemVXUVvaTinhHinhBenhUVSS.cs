/*
 * Holds one row per TEN_DIA_PHUONG with int counts. SO_PHU_NU_CO_THAI is followed by five
 * SO_PNCT_UV counts, and SO_PHU_NU_15_35 by three SO_PN1535_UV counts. Unset counts read 0.
 */
namespace Business.CommonBusiness
{
    public class BaoCaoTiemVXUVvaTinhHinhBenhUVSS
    {
        public string TEN_DIA_PHUONG { get; set; }

        public int SO_PHU_NU_CO_THAI { get; set; }

        public int SO_PNCT_UV1 { get; set; }

        public int SO_PNCT_UV2 { get; set; }

        public int SO_PNCT_UV3 { get; set; }

        public int SO_PNCT_UV4 { get; set; }

        public int SO_PNCT_UV5 { get; set; }

        public int SO_PHU_NU_15_35 { get; set; }

        public int SO_PN1535_UV1 { get; set; }

        public int SO_PN1535_UV2 { get; set; }

        public int SO_PN1535_UV3 { get; set; }
    }
}
