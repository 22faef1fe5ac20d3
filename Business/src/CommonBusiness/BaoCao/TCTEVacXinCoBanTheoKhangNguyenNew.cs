/*
 * One row per DIA_PHUONG_ID and TUOI_HIEN_TAI value, mixing int counts with double TY_LE_ fields.
 * The ratios are stored values and are not computed here, so nothing ties a TY_LE_ field to the
 * count beside it.
 */
namespace Business.CommonBusiness.BaoCao
{
    public class TCTEVacXinCoBanTheoKhangNguyenNew
    {
        public int DIA_PHUONG_ID { get; set; }
        /// <summary>
        /// TUOI_HIEN_TAI is a string, so sorting or grouping by it compares text: "10" orders
        /// before "9".
        /// </summary>
        public string TUOI_HIEN_TAI { get; set; }
        public int BCG { get; set; }
        /// <summary>
        /// Doubles default to 0.0 when unset, so a row with no ratio data reads as zero rather than
        /// as missing.
        /// </summary>
        public double TY_LE_BCG { get; set; }
        public int VGBSS_TRUOC_24 { get; set; }
        public double TY_LE_TRUOC_24 { get; set; }
        public int VGBSS_SAU_24 { get; set; }
        public int VGB1 { get; set; }
        public int VGB2 { get; set; }
        public int VGB3 { get; set; }
        public double TY_LE_VGB3 { get; set; }
        public int VGB4 { get; set; }
        public int OPV1 { get; set; }
        public int OPV2 { get; set; }
        /// <summary>
        /// OPV3_PLUS and IPV3_PLUS each fold everything from the third dose on into one int,
        /// whereas VGB has a separate VGB4 column.
        /// </summary>
        public int OPV3_PLUS { get; set; }
        public int IPV1 { get; set; }
        public int IPV2 { get; set; }
        public int IPV3_PLUS { get; set; }
        public int DU_BL { get; set; }
        public double TY_LE_DU_BL { get; set; }
        public int BACHHAU1 { get; set; }
        public int BACHHAU2 { get; set; }
        public int BACHHAU3 { get; set; }
        public double TY_LE_BH3 { get; set; }
        public int HOGA1 { get; set; }
        public int HOGA2 { get; set; }
        public int HOGA3 { get; set; }
        public double TY_LE_HG3 { get; set; }
        public int UONVAN1 { get; set; }
        public int UONVAN2 { get; set; }
        public int UONVAN3 { get; set; }
        public double TY_LE_UV3 { get; set; }
        public int HIB1 { get; set; }
        public int HIB2 { get; set; }
        public int HIB3 { get; set; }
        public double TY_LE_HIB3 { get; set; }
        public int SOI { get; set; }
        public double TY_LE_SOI { get; set; }
        public int TCDD { get; set; }
        public double TY_LE_TCDD { get; set; }
        public int PHONG_UVSS { get; set; }
        public double TY_LE_PHONG_UVSS { get; set; }

    }
}
