/*
 * Per-locality row for the over-one report, holding int dose counts and double TY_LE_ ratios. The
 * ratios are stored fields, not computed here, so they stay 0 unless the filler sets them. VNNB
 * and THUONGHAN also carry SO_DOI_TUONG_ counts next to their dose counts.
 */
namespace Business.CommonBusiness
{
    public class TCTETren1Tuoi
    {
        /// <summary>
        /// Plain int id, while the similar TCUVPN row uses decimal?.
        /// </summary>
        public int DIA_PHUONG_ID { get; set; }
        public string TEN_DIA_PHUONG { get; set; }
        public int SO_TRE_18_THANG { get; set; }
        public int SOI2 { get; set; }        
        public int RUBELLA { get; set; }
        public int BH4 { get; set; }
        public int HG4 { get; set; }
        public int UV4 { get; set; }
        public int VNNB1 { get; set; }
        public int VNNB2 { get; set; }
        public int SO_DOI_TUONG_TIEM_VNNB_1_2 { get; set; }
        public int VNNB3 { get; set; }
        public int SO_DOI_TUONG_TIEM_VNNB_3 { get; set; }
        public int THUONGHAN { get; set; }
        public int SO_DOI_TUONG_TIEM_THUONG_HAN { get; set; }


        public double TY_LE_SOI2 { get; set; }        
        public double TY_LE_RUBELLA { get; set; }
        public double TY_LE_BH4 { get; set; }
        public double TY_LE_HG4 { get; set; }
        public double TY_LE_UV4 { get; set; }
        public double TY_LE_VNNB1 { get; set; }
        public double TY_LE_VNNB2 { get; set; }
        public double TY_LE_VNNB3 { get; set; }
    }
}
