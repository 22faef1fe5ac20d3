/*
 * Page-shaped result: a decimal TongSoDaGui, an int StartIndex and a list of BaoCaoDaGui rows.
 * Each row has string send date and time, nullable THANG/NAM and an int TRANG_THAI.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness.BaoCao
{
    public class LichSuGuiBaoCaoModel
    {
        public decimal TongSoDaGui { get; set; }
        public int StartIndex { get; set; }
        public List<BaoCaoDaGui> DsBaoCaoDaGui { get; set; }
    }

    public class BaoCaoDaGui
    {
        public string TEN_DIA_PHUONG { get; set; }
        public decimal BC_TIEM_CHUNG_ID { get; set; }
        public string NGAY_GUI { get; set; }
        public string GIO_GUI { get; set; }
        public int? THANG { get; set; }
        public int? NAM { get; set; }
        public int TRANG_THAI { get; set; }
    }
}
