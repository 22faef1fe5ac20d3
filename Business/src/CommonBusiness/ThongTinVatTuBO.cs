/*
 * Holds name strings and a lot number for one item. HanDung is a non-nullable DateTime, so an
 * unset value reads as DateTime.MinValue.
 */
using System;

namespace Business.CommonBusiness
{
    public class ThongTinVatTuBO
    {
        public string TenLoaiVatTu { get; set; }
        public string TenVatTu { get; set; }
        public string TenNhaSanXuat { get; set; }
        public string TenNhaCungCap { get; set; }
        public string SoLo { get; set; }
        public DateTime HanDung { get; set; }      
    }
}
