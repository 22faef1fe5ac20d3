/*
 * Holds one printable issue line with raw decimal amounts, plus get-only text forms of DON_GIA and
 * THANH_TIEN that are formatted on each read.
 */
using Business;
using Newtonsoft.Json;
using System.Web;

namespace Business.CommonBusiness
{
    public class VatTuPhieuXuatBO
    {
        public string TEN_NHAN_HIEU { get; set; }
        public string QUY_CACH_DONG_GOI { get; set; }
        public string SO_LO { get; set; }
        public string HAN_DUNG { get; set; }
        public string CHI_THI_DONG_BANG { get; set; }
        public string CHI_THI_NHIET_DO { get; set; }
        public string DON_VI_TINH { get; set; }
        public decimal SO_LUONG { get; set; }
        public string STR_SO_LUONG { get; set; }
        public decimal DON_GIA { get; set; }
        public decimal THANH_TIEN { get; set; }
        public string STR_DON_GIA { get; set; }
        public string STR_THANH_TIEN { get; set; }
        public string DON_GIA_STRING
        {
            // The format "#,##.##" groups thousands and keeps at most two decimals in the current
            // culture, so 1234567.891 gives "1,234,567.89" under en-US and 12.00 gives "12".
            get { return DON_GIA.ToString("#,##.##"); }
        }
        public string THANH_TIEN_STRING
        {
            get { return THANH_TIEN.ToString("#,##.##"); }
        }
    }
}
