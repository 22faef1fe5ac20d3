/*
 * Flat record with auto-properties only, and no validation or behaviour. Dates are plain strings,
 * so no format is enforced here. Two address groups, ho_khau_ and tam_tru_, repeat the same shape.
 * Three contact groups, for me, bo and nguoi_giam_ho, follow one pattern.
 */
namespace Business.CommonBusiness.API_TB
{
    public class DoiTuongNewBO
    {
        /// <summary>
        /// Nullable, so a record can exist before an id is assigned.
        /// </summary>
        public decimal? doi_tuong_id { get; set; }
        public string ma_doi_tuong { get; set; }
        public string ho_ten { get; set; }
        /// <summary>
        /// Kept as a string, so any text, including an empty one, is accepted.
        /// </summary>
        public string ngay_sinh { get; set; }
        public int? gioi_tinh { get; set; }
        public int? dan_toc_id { get; set; }
        public string ten_dan_toc { get; set; }
        public string dien_thoai { get; set; }
        public string ma_dinh_danh { get; set; }
        /// <summary>
        /// Each place level in this group pairs a name string with a decimal? id, and nothing here
        /// keeps the two consistent.
        /// </summary>
        public string ho_khau_tinh { get; set; }
        public decimal? ho_khau_tinh_id { get; set; }
        public string ho_khau_huyen { get; set; }
        public decimal? ho_khau_huyen_id { get; set; }
        public string ho_khau_xa { get; set; }
        public decimal? ho_khau_xa_id { get; set; }
        public string ho_khau_thon_ap { get; set; }
        public decimal? ho_khau_thon_ap_id { get; set; }
        public string ho_khau_dia_chi { get; set; }
        /// <summary>
        /// Same name-plus-id layout as the ho_khau_ group, ending with a free-text tam_tru_dia_chi.
        /// </summary>
        public string tam_tru_tinh { get; set; }
        public decimal? tam_tru_tinh_id { get; set; }
        public string tam_tru_huyen { get; set; }
        public decimal? tam_tru_huyen_id { get; set; }
        public string tam_tru_xa { get; set; }
        public decimal? tam_tru_xa_id { get; set; }
        public string tam_tru_thon_ap { get; set; }
        public decimal? tam_tru_thon_ap_id { get; set; }
        public string tam_tru_dia_chi { get; set; }
        /// <summary>
        /// These int? fields carry no range check; any int or null is stored as given.
        /// </summary>
        public int? tiem_chung_day_du { get; set; }
        public string ngay_tiem_chung_day_du { get; set; }
        public int? so_mui_uvss_me_tiem { get; set; }
        public int? bao_ve_uvss { get; set; }
        public int? ngung_theo_doi { get; set; }
        public int? nguoi_cham_soc { get; set; }
        /// <summary>
        /// Each contact group is a name, phone, int? birth year and cmt string, all unchecked.
        /// </summary>
        public string ho_ten_me { get; set; }
        public string dien_thoai_me { get; set; }
        public int? nam_sinh_me { get; set; }
        public string cmt_me { get; set; }
        public string ho_ten_bo { get; set; }
        public string dien_thoai_bo { get; set; }
        public int? nam_sinh_bo { get; set; }
        public string cmt_bo { get; set; }
        public string ho_ten_nguoi_giam_ho { get; set; }
        public string dien_thoai_nguoi_giam_ho { get; set; }
        public int? nam_sinh_nguoi_giam_ho { get; set; }
        public string cmt_nguoi_giam_ho { get; set; }
        public string ghi_chu { get; set; }
    }
}
