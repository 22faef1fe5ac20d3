/*
 * A row of three place names, then three age bands, each with TONG, DA_DKDV and CHUA_DKDV decimal
 * counts.
 */
using Business.DTO;

namespace Business.CommonBusiness
{
    public class SoLieuTreTheoDoTuoiBO
    {
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        /// <summary>
        /// Nothing here checks that TONG equals DA_DKDV plus CHUA_DKDV. For example, 10, 7 and 2
        /// would be stored as given.
        /// </summary>
        public decimal DUOI_1T_TONG { get; set; }
        public decimal DUOI_1T_DA_DKDV { get; set; }
        public decimal DUOI_1T_CHUA_DKDV { get; set; }
        public decimal TU_1T_DEN_2T_TONG { get; set; }
        public decimal TU_1T_DEN_2T_DA_DKDV { get; set; }
        public decimal TU_1T_DEN_2T_CHUA_DKDV { get; set; }
        public decimal TU_2T_DEN_5T_TONG { get; set; }
        public decimal TU_2T_DEN_5T_DA_DKDV { get; set; }
        public decimal TU_2T_DEN_5T_CHUA_DKDV { get; set; }
    }
}
