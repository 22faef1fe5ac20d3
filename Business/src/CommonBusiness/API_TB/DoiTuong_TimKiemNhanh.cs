/*
 * Holds one row of the quick subject search. The property names match the SQL column aliases, so a
 * mapper fills them by name. Nothing here computes or checks a value.
 */
namespace Business.CommonBusiness.API_TB
{
    /// <summary>
    /// One row of the quick subject search: the SQL column aliases, with the types of the columns
    /// they come from. Dates come as dd/mm/yyyy text. The ho_khau_* set is the current address and
    /// tam_tru_* the registered one.
    /// </summary>
    public class DoiTuong_TimKiemNhanh
    {
        /// <summary>
        /// The only non-nullable column, so every row must carry an id.
        /// </summary>
        public decimal doi_tuong_id { get; set; }
        public string ma_doi_tuong { get; set; }
        public string ho_ten { get; set; }
        /// <summary>
        /// Day-first text compares by day before year, so sorting these strings does not give date
        /// order.
        /// </summary>
        public string ngay_sinh { get; set; }
        public short? gioi_tinh { get; set; }
        public short? dan_toc_id { get; set; }
        public string ten_dan_toc { get; set; }
        public string dien_thoai { get; set; }
        public string ma_dinh_danh { get; set; }
        /// <summary>
        /// Each address level comes as a name and an id pair, so a caller can display it without
        /// another lookup.
        /// </summary>
        public string ho_khau_tinh { get; set; }
        public short? ho_khau_tinh_id { get; set; }
        public string ho_khau_huyen { get; set; }
        public int? ho_khau_huyen_id { get; set; }
        public string ho_khau_xa { get; set; }
        public int? ho_khau_xa_id { get; set; }
        public string ho_khau_thon_ap { get; set; }
        public int? ho_khau_thon_ap_id { get; set; }
        public string ho_khau_dia_chi { get; set; }
        public string tam_tru_tinh { get; set; }
        public short? tam_tru_tinh_id { get; set; }
        public string tam_tru_huyen { get; set; }
        public int? tam_tru_huyen_id { get; set; }
        public string tam_tru_xa { get; set; }
        public int? tam_tru_xa_id { get; set; }
        public string tam_tru_thon_ap { get; set; }
        public int? tam_tru_thon_ap_id { get; set; }
        public string tam_tru_dia_chi { get; set; }
        /// <summary>
        /// A nullable flag paired with the completion date text that follows.
        /// </summary>
        public short? tiem_chung_day_du { get; set; }
        public string ngay_tiem_chung_day_du { get; set; }
        public short? so_mui_uvss_me_tiem { get; set; }
        public short? bao_ve_uvss { get; set; }
        public short? ngung_theo_doi { get; set; }
        public short? nguoi_cham_soc { get; set; }
        /// <summary>
        /// Mother, father and guardian each have the same four fields: name, phone, a birth year
        /// only, and cmt as text.
        /// </summary>
        public string ho_ten_me { get; set; }
        public string dien_thoai_me { get; set; }
        public short? nam_sinh_me { get; set; }
        public string cmt_me { get; set; }
        public string ho_ten_bo { get; set; }
        public string dien_thoai_bo { get; set; }
        public short? nam_sinh_bo { get; set; }
        public string cmt_bo { get; set; }
        public string ho_ten_nguoi_giam_ho { get; set; }
        public string dien_thoai_nguoi_giam_ho { get; set; }
        public short? nam_sinh_nguoi_giam_ho { get; set; }
        public string cmt_nguoi_giam_ho { get; set; }
        public string ghi_chu { get; set; }
    }
}
