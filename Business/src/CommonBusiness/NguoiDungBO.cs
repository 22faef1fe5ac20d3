using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// A user account as the account form sends it; MATKHAUMOI is the new password on an update.
    /// </summary>
    public class NguoiDungBO
    {
        public decimal DM_NGUOIDUNG_ID { get; set; }
        public string TENDANGNHAP { get; set; }
        public string MATKHAU { get; set; }
        public string MATKHAUMOI { get; set; }
        public Nullable<short> TRANGTHAI { get; set; }
        public string DIENTHOAI { get; set; }
        public string EMAIL { get; set; }
        public Nullable<int> COSO_ID { get; set; }
        public Nullable<short> DM_VAITRO_ID { get; set; }
    }
}
