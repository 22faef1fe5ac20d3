namespace Business.CommonBusiness
{
    /// <summary>
    /// One row of the account-usage report: accounts of one area or facility and its logins in
    /// this period and the one before.
    /// </summary>
    public class BaoCaoTinhHinhSuDungTaiKhoanBO
    {
        public decimal RowNo { get; set; }
        public string TEN_CO_SO { get; set; }
        public decimal? TONG_SO_TAI_KHOAN { get; set; }
        public decimal? SO_TK_HOAT_DONG { get; set; }
        public decimal? SO_TK_NGUNG_HOAT_DONG { get; set; }
        public decimal? TONG_DN_KY_NAY { get; set; }
        public decimal? TONG_DN_KY_LIEN_TRUOC { get; set; }
        public string LAN_DN_GAN_NHAT { get; set; }
    }

    /// <summary>
    /// Logins of one facility on one day.
    /// </summary>
    public class BaoCaoTinhHinhSuDungTaiKhoanChiTietBO
    {
        public decimal RowNo { get; set; }
        public string TEN_CO_SO { get; set; }
        public string THOI_GIAN { get; set; }
        public decimal SO_LAN_DANG_NHAP { get; set; }
    }
}
