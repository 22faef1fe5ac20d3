
/*
 * Two data carriers with no logic: one full record, and one set of search criteria that includes
 * page number and page size.
 */
namespace Business.CommonBusiness.DanhMuc
{
    public class NhaPhatTrienBO
    {
        public decimal NHA_PHAT_TRIEN_ID { get; set; }
        public string TEN_CONG_TY { get; set; }
        public string TEN_PHAN_MEM { get; set; }
        public string TEN_NGUOI_DAI_DIEN { get; set; }
        public string SO_DIEN_THOAI_NGUOI_DAI_DIEN { get; set; }
        public string TEN_NGUOI_LIEN_HE { get; set; }
        public string SO_DIEN_THOAI_NGUOI_LIEN_HE { get; set; }
        public short? TRANG_THAI { get; set; }
        public string API_KEY { get; set; }
        public string APP_ID { get; set; }
        public string GIAY_PHEP_KINH_DOANH { get; set; }
    }
    public class NhaPhatTrienSearchBO
    {
        public string TEN_PHAN_MEM { get; set; }
        public string TEN_CONG_TY { get; set; }
        /// <summary>
        /// Unlike the nullable TRANG_THAI on NhaPhatTrienBO, this is a plain short, so an unset
        /// value reads as 0 and can't be told apart from an explicit 0.
        /// </summary>
        public short TRANG_THAI { get; set; }
        public int PAGE_NUMBER { get; set; }
        public int PAGE_SIZE { get; set; }
    }
}
