/*
 * Pairs an int THANGTIEM with a decimal SOTRE, both of which read zero when unset.
 */
namespace Business.CommonBusiness
{
    public class DanhSachTreTCDDDuoi1TuoiTheoThang
    {
        public int THANGTIEM { get; set; }
        public decimal SOTRE { get; set; }
    }
}
