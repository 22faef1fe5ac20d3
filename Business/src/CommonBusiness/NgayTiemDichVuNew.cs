/*
 * Has the same three members as NgayTiemDichVu plus a string, with no shared base type, so
 * converting between them means copying each field.
 */
using System;

namespace Business.CommonBusiness
{
    public class NgayTiemDichVuNew
    {
        public String KEY { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        public Int16? TRANG_THAI_MUI_TIEM { get; set; }
        public String NOI_TIEM { get; set; }
    }
}
