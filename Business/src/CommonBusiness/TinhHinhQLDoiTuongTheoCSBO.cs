/*
 * Pairs a list of rows with one extra row of the same type, which nothing here computes from the
 * list. Each row holds a place name, then four int counters for each of three groups.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class TinhHinhQLDoiTuongTheoCSInputView
    {
        public List<TinhHinhQLDoiTuongTheoCSBO> DataDiaPhuong { get; set; }
        public TinhHinhQLDoiTuongTheoCSBO DataCong { get; set; }
    }

    public class TinhHinhQLDoiTuongTheoCSBO
    {
        public string DIA_PHUONG { get; set; }
        /// <summary>
        /// Each group repeats the same four counters in the same order: SO_TRUNG_LAP,
        /// SO_NGUNG_GOI_TIEM, SO_BI_XOA and TONG_SO_DOI_TUONG. Nothing checks that the first three
        /// fit within the total.
        /// </summary>
        public int DUOI_1T_SO_TRUNG_LAP { get; set; }
        public int DUOI_1T_SO_NGUNG_GOI_TIEM { get; set; }
        public int DUOI_1T_SO_BI_XOA { get; set; }
        public int DUOI_1T_TONG_SO_DOI_TUONG { get; set; }
        public int TU_1T_5T_SO_TRUNG_LAP { get; set; }
        public int TU_1T_5T_SO_NGUNG_GOI_TIEM { get; set; }
        public int TU_1T_5T_SO_BI_XOA { get; set; }
        public int TU_1T_5T_TONG_SO_DOI_TUONG { get; set; }

        public int PN_CO_THAI_SO_TRUNG_LAP { get; set; }
        public int PN_CO_THAI_SO_NGUNG_GOI_TIEM { get; set; }
        public int PN_CO_THAI_SO_BI_XOA { get; set; }
        public int PN_CO_THAI_TONG_SO_DOI_TUONG { get; set; }
    }
}
