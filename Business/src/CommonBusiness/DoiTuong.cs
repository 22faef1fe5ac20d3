/*
 * Mutable record whose properties use lower-case names. Apart from the decimal key and the
 * optional decimal theo_doi, every value is a string, including ngay_sinh and gioi_tinh, so dates
 * and codes arrive as text that this class neither parses nor checks.
 */
namespace Business.CommonBusiness
{
    public class DoiTuong
    {
        public decimal doi_tuong_id { get; set; }
        public string ma_doi_tuong { get; set; }
        public string ho_ten { get; set; }
        public string ngay_sinh { get; set; }
        public string gioi_tinh { get; set; }
        public string dan_toc { get; set; }
        public string dien_thoai { get; set; }
        /// <summary>
        /// The ho_khau group and the tam_tru group are two parallel sets of five address strings;
        /// they are independent and neither falls back to the other.
        /// </summary>
        public string ho_khau_tinh { get; set; }
        public string ho_khau_huyen { get; set; }
        public string ho_khau_xa { get; set; }
        public string ho_khau_thon_ap { get; set; }
        public string ho_khau_dia_chi { get; set; }
        public string tam_tru_tinh { get; set; }
        public string tam_tru_huyen { get; set; }
        public string tam_tru_xa { get; set; }
        public string tam_tru_thon_ap { get; set; }
        public string tam_tru_dia_chi { get; set; }
        /// <summary>
        /// theo_doi is the only nullable number here, so a null means unset rather than 0.
        /// </summary>
        public decimal? theo_doi { get; set; }
        public string hien_thi_mac_dinh { get; set; }
        public string avatar { get; set; }
    }
}
