/*
 * Holds one spreadsheet row: the DOI_TUONG_2 record, address text split into four parts, and one
 * nullable date for each dose column.
 */
using System;
using Model.TCMR;

namespace Business.CommonBusiness
{
    public class DanhSachThongTinDoiTuongExcelBO
    {
        public DOI_TUONG_2 DS_DOI_TUONG { get; set; }
        public string DIA_CHI { get; set; }
        public string TINH { get; set; }
        public string HUYEN { get; set; }
        public string XA { get; set; }
        /// <summary>
        /// Every date column is nullable, so a dose with no recorded date stays null instead of
        /// defaulting to 1 January 0001.
        /// </summary>
        public DateTime? BCG_NGAY_TIEM { get; set; }
        public DateTime? VGBSS_NGAY_TIEM { get; set; }
        public DateTime? DPT_VGB_HIB_1 { get; set; }
        public DateTime? DPT_VGB_HIB_2 { get; set; }
        public DateTime? DPT_VGB_HIB_3 { get; set; }
        public DateTime? OPV_1 { get; set; }
        public DateTime? OPV_2 { get; set; }
        public DateTime? OPV_3 { get; set; }
        public DateTime? SOI_1 { get; set; }
        public DateTime? MR { get; set; }
        public DateTime? DPT_4 { get; set; }
        public DateTime? VNNB_1 { get; set; }
        public DateTime? VNNB_2 { get; set; }
        public DateTime? VNNB_3 { get; set; }
    }
}
