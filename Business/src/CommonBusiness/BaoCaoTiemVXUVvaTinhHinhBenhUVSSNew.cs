/*
 * Carries every field of BaoCaoTiemVXUVvaTinhHinhBenhUVSS under the same names and types, so a
 * copy by name fills them all. It adds a _TN twin for each UV count, plus PU_NANG and PU_NHE.
 */
namespace Business.CommonBusiness
{
    public class BaoCaoTiemVXUVvaTinhHinhBenhUVSSNew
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


    /// <summary>
    /// There are five PNCT _TN twins here. The three PN1535 _TN twins are split, and the third
    /// comes after PU_NHE.
    /// </summary>
    public int SO_PNCT_UV1_TN { get; set; }
    public int SO_PNCT_UV2_TN { get; set; }
    public int SO_PNCT_UV3_TN { get; set; }
    public int SO_PNCT_UV4_TN { get; set; }
    public int SO_PNCT_UV5_TN { get; set; }

    public int SO_PN1535_UV1_TN { get; set; }
    public int SO_PN1535_UV2_TN { get; set; }

    /// <summary>
    /// These are plain ints, unlike the PUSTC_NHE and PUSTC_NANG decimals in BC_TCMR04_TIEM_UV_BO.
    /// </summary>
    public int PU_NANG { get; set; }

    public int PU_NHE { get; set; }

    public int SO_PN1535_UV3_TN { get; set; }
    }
}
