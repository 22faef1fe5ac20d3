/*
 * Holds a nullable decimal QUOC_GIA_ID together with its name and code text.
 */
namespace Business.CommonBusiness
{
    public class QuanLyQuocGiaBO
    {
        public decimal? QUOC_GIA_ID { get; set; }
        public string TEN_QUOC_GIA { get; set; }
        public string MA_QUOC_GIA { get; set; }
    }
}
