/*
 * Pairs a string key with an optional date and an optional Int16 status, both null until set.
 */
using System;

namespace Business.CommonBusiness
{
    public class NgayTiemDichVu
    {
        
        public String KEY { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        public Int16? TRANG_THAI_MUI_TIEM { get; set; }
    }
}
