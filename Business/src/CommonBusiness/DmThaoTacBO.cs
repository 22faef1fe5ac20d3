using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// An action with the name of the function it belongs to.
    /// </summary>
    public class DmThaoTacBO
    {
        public int DM_THAOTAC_ID { get; set; }
        public Nullable<short> DM_CHUCNANG_ID { get; set; }
        public string TenChucNang { get; set; }
        public string THAOTAC { get; set; }
        public string TEN_THAOTAC { get; set; }
        public string MENU_LINK { get; set; }
        public Nullable<short> TRANGTHAI { get; set; }
        public Nullable<short> TT_HIENTHI { get; set; }
    }
}
