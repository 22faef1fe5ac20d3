/*
 * Flat data holder for one member row with no logic of its own, so each value is only what the
 * filling code assigns. Most ids and numeric fields are nullable, so a missing value stays null
 * instead of zero.
 */
namespace Business.CommonBusiness
{
    public class DoiTuong_DSThanhVien
    {
        public decimal? doi_tuong_id { get; set; }
        public string ma_doi_tuong { get; set; }
        public string ho_ten { get; set; }
        /// <summary>
        /// Kept as a string rather than a date, so its format is whatever the source supplies;
        /// parse it before comparing or sorting.
        /// </summary>
        public string ngay_sinh { get; set; }
        public int? gioi_tinh { get; set; }
        public string dan_toc { get; set; }
        public string dien_thoai { get; set; }
        public decimal? co_so_id { get; set; }
        public string ten_co_so { get; set; }
        /// <summary>
        /// The ho_khau_ group pairs four nullable ids with four matching text names plus a
        /// free-text field; the tam_tru_ group below repeats that same shape.
        /// </summary>
        public decimal? ho_khau_tinh_id { get; set; }
        public decimal? ho_khau_huyen_id { get; set; }
        public decimal? ho_khau_xa_id { get; set; }
        public decimal? ho_khau_thon_ap_id { get; set; }
        public string ho_khau_tinh { get; set; }
        public string ho_khau_huyen { get; set; }
        public string ho_khau_xa { get; set; }
        public string ho_khau_thon_ap { get; set; }
        public string ho_khau_dia_chi { get; set; }
        public decimal? tam_tru_tinh_id { get; set; }
        public decimal? tam_tru_huyen_id { get; set; }
        public decimal? tam_tru_xa_id { get; set; }
        public decimal? tam_tru_thon_ap_id { get; set; }
        public string tam_tru_tinh { get; set; }
        public string tam_tru_huyen { get; set; }
        public string tam_tru_xa { get; set; }
        public string tam_tru_thon_ap { get; set; }
        public string tam_tru_dia_chi { get; set; }
        public decimal? theo_doi { get; set; }
        /// <summary>
        /// A string, unlike the nullable decimal flag just above it.
        /// </summary>
        public string hien_thi_mac_dinh { get; set; }
        public string avatar { get; set; }
    }
}
