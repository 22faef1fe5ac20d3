/*
 * One row per item and lot, with names, ids and decimal quantity columns. HAN_DUNG is a string
 * rather than a date, so comparisons on it are textual unless the reader parses it. The quantity
 * columns and DON_GIA are nullable, so sums across rows must handle null, while LOAI_GIAO_DICH is
 * a non-nullable int.
 */
namespace Business.CommonBusiness
{
    public class VacxinNhapCapPhatTonBO
    {
        public decimal VAT_TU_ID { get; set; }
        public string TEN_VAT_TU { get; set; }
        public string TEN_NHA_SAN_XUAT { get; set; }
        public decimal? NHA_SAN_XUAT_ID { get; set; }
        public string SO_LO { get; set; }
        public string TEN_NHA_CUNG_CAP { get; set; }
        public decimal? NHA_CUNG_CAP_ID { get; set; }
        public string HAN_DUNG { get; set; }
        public decimal? DON_GIA { get; set; }
        public int LOAI_GIAO_DICH { get; set; }
        public decimal? NHAP_KHO { get; set; }
        public decimal? CAP_PHAT { get; set; }
        public decimal? SU_DUNG { get; set; }
        public decimal? HUY { get; set; }
        public decimal? TON_THANG_TRUOC { get; set; }
        public decimal? SO_HIEN_CON { get; set; }
       
    }
}
