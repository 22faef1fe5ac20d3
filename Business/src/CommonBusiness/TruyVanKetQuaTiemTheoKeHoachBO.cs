/*
 * Defines a result row, a search filter, and an input view that pairs result rows with one total
 * row.
 */
using System;

namespace Business.CommonBusiness
{
    public class TruyVanKetQuaTiemTheoKeHoachBO
    {
        public string TEN_DIA_PHUONG { get; set; }
        /// <summary>
        /// Every field here is nullable, so missing counts or ids stay null instead of 0, and
        /// totals built from these rows must handle null.
        /// </summary>
        public int? SO_KE_HOACH_TIEM { get; set; }
        public int? SO_GOI_TIEM { get; set; }
        public int? SO_DUOC_TIEM { get; set; }
        public int? SO_HOAN_TIEM { get; set; }
        public int? KE_HOACH_TIEM_ID { get; set; }
        public DateTime? DOT_TIEM { get; set; }
        public int? LOAI_KE_HOACH { get; set; }
        public int? HINH_THUC { get; set; }
        public int? DIA_PHUONG_ID { get; set; }
    }
    public class TruyVanKetQuaTiemTheoKeHoachSearchBO
    {
        /// <summary>
        /// Filter ids are non-nullable ints, so an unset filter reads 0. TU_NGAY and TOI_NGAY are
        /// plain strings that this class does not parse.
        /// </summary>
        public int CAP_ID { get; set; }
        public int VUNG_MIEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int XA_ID { get; set; }
        public int CO_SO_ID { get; set; }
        public string TU_NGAY { get; set; }
        public string TOI_NGAY { get; set; }
    }
    public class TruyVanKetQuaTiemTheoKeHoachBOInputView
    {
        public System.Collections.Generic.List<TruyVanKetQuaTiemTheoKeHoachBO> DataDiaPhuong { get; set; }
        /// <summary>
        /// DataCong reuses the row type to hold a single total row beside the DataDiaPhuong list.
        /// </summary>
        public TruyVanKetQuaTiemTheoKeHoachBO DataCong { get; set; }
    }
}
