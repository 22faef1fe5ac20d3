/*
 * Defines JSON shapes for Lich_Tiem_BO and DAT_TIEM_DOI_TUONG_BO listings. Both carry a full set
 * of flat doi_tuong columns marked JsonIgnore, which are neither written to nor read from JSON.
 * Only the DoiTuong object carries doi_tuong data out, and these classes copy nothing between the
 * two. Lich_Tiem_BO likewise sends its coordinates only through Location. LICH_SU_TIEM_BO and
 * DAT_TIEM_BO wrap the items in a page with optional number, size and total.
 */
using Business.CommonBusiness.NiisBO;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;

namespace Business.CommonBusiness.API
{
    public class Lich_Tiem_BO
    {
        public decimal? lich_tiem_id { get; set; }

        /// <summary>
        /// Every JsonIgnore field from here down to avatar is skipped in both directions, so a
        /// request body cannot set them. Any of their values meant for the client has to be placed
        /// in DoiTuong.
        /// </summary>
        [JsonIgnore]
        public decimal? doi_tuong_id { get; set; }
        [JsonIgnore]
        public string ma_doi_tuong { get; set; }
        [JsonIgnore]
        public string ho_ten { get; set; }
        [JsonIgnore]
        public string ngay_sinh { get; set; }
        [JsonIgnore]
        public int? gioi_tinh { get; set; }
        [JsonIgnore]
        public string dan_toc { get; set; }
        [JsonIgnore]
        public string dien_thoai { get; set; }
        [JsonIgnore]
        public decimal? ho_khau_tinh_id { get; set; }
        [JsonIgnore]
        public decimal? ho_khau_huyen_id { get; set; }
        [JsonIgnore]
        public decimal? ho_khau_xa_id { get; set; }
        [JsonIgnore]
        public decimal? ho_khau_thon_ap_id { get; set; }
        [JsonIgnore]
        public string ho_khau_tinh { get; set; }
        [JsonIgnore]
        public string ho_khau_huyen { get; set; }
        [JsonIgnore]
        public string ho_khau_xa { get; set; }
        [JsonIgnore]
        public string ho_khau_thon_ap { get; set; }
        [JsonIgnore]
        public string ho_khau_dia_chi { get; set; }
        [JsonIgnore]
        public decimal? tam_tru_tinh_id { get; set; }
        [JsonIgnore]
        public decimal? tam_tru_huyen_id { get; set; }
        [JsonIgnore]
        public decimal? tam_tru_xa_id { get; set; }
        [JsonIgnore]
        public decimal? tam_tru_thon_ap_id { get; set; }
        [JsonIgnore]
        public string tam_tru_tinh { get; set; }
        [JsonIgnore]
        public string tam_tru_huyen { get; set; }
        [JsonIgnore]
        public string tam_tru_xa { get; set; }
        [JsonIgnore]
        public string tam_tru_thon_ap { get; set; }
        [JsonIgnore]
        public string tam_tru_dia_chi { get; set; }
        [JsonIgnore]
        public decimal? theo_doi { get; set; }
        [JsonIgnore]
        public string hien_thi_mac_dinh { get; set; }
        [JsonIgnore]
        public string avatar { get; set; }
        /// <summary>
        /// Serialized under the key DoiTuong. If code never sets it, it stays null and the JSON
        /// carries no doi_tuong data at all.
        /// </summary>
        public DoiTuong_DSThanhVien DoiTuong { get; set; }

        /// <summary>
        /// The dates and ngay_gio_hen_tiem are strings. buoi_tiem and loai_gio_hen_tiem are
        /// optional int codes whose values are not checked here.
        /// </summary>
        public string ngay_tiem { get; set; }
        public int? buoi_tiem { get; set; }

        public string ngay_gio_hen_tiem { get; set; }
        public int? loai_gio_hen_tiem { get; set; }
        public string noi_dung { get; set; }

        public string dia_diem { get; set; }
        public string so_dien_thoai_lien_he { get; set; }
        /// <summary>
        /// Ignored in JSON, so the client gets coordinates only through Location. As float, a value
        /// near 105 moves in steps of about 0.0000076, which keeps roughly five decimal places.
        /// </summary>
        [JsonIgnore]
        public float? longitude { get; set; }
        [JsonIgnore]
        public float? latitude { get; set; }
        public LOCATION Location { get; set; }
    }

    /// <summary>
    /// Both values are optional. An instance with two nulls still serializes as an object, not as
    /// null.
    /// </summary>
    public class LOCATION
    {
        public float? longitude { get; set; }
        public float? latitude { get; set; }
    }

    /// <summary>
    /// Page wrapper for Lich_Tiem_BO items. The paging fields are decimal?, and nothing here
    /// relates the list length to page_size or total_items.
    /// </summary>
    public class LICH_SU_TIEM_BO
    {
        public List<Lich_Tiem_BO> Lich_Tiem { get; set; }
        public decimal? page_number { get; set; }
        public decimal? page_size { get; set; }
        public decimal? total_items { get; set; }
    }

    /// <summary>
    /// Counterpart of Lich_Tiem_BO for DAT_TIEM_BO: the same ignored flat doi_tuong fields and
    /// DoiTuong object, plus string ngay_tiem and thoi_gian, code strings and float? price fields.
    /// </summary>
    public class DAT_TIEM_DOI_TUONG_BO
    {
        [JsonIgnore]
        public decimal? doi_tuong_id { get; set; }
        [JsonIgnore]
        public string ma_doi_tuong { get; set; }
        [JsonIgnore]
        public string ho_ten { get; set; }
        [JsonIgnore]
        public string ngay_sinh { get; set; }
        [JsonIgnore]
        public int? gioi_tinh { get; set; }
        [JsonIgnore]
        public string dan_toc { get; set; }
        [JsonIgnore]
        public string dien_thoai { get; set; }
        [JsonIgnore]
        public decimal? ho_khau_tinh_id { get; set; }
        [JsonIgnore]
        public decimal? ho_khau_huyen_id { get; set; }
        [JsonIgnore]
        public decimal? ho_khau_xa_id { get; set; }
        [JsonIgnore]
        public decimal? ho_khau_thon_ap_id { get; set; }
        [JsonIgnore]
        public string ho_khau_tinh { get; set; }
        [JsonIgnore]
        public string ho_khau_huyen { get; set; }
        [JsonIgnore]
        public string ho_khau_xa { get; set; }
        [JsonIgnore]
        public string ho_khau_thon_ap { get; set; }
        [JsonIgnore]
        public string ho_khau_dia_chi { get; set; }
        [JsonIgnore]
        public decimal? tam_tru_tinh_id { get; set; }
        [JsonIgnore]
        public decimal? tam_tru_huyen_id { get; set; }
        [JsonIgnore]
        public decimal? tam_tru_xa_id { get; set; }
        [JsonIgnore]
        public decimal? tam_tru_thon_ap_id { get; set; }
        [JsonIgnore]
        public string tam_tru_tinh { get; set; }
        [JsonIgnore]
        public string tam_tru_huyen { get; set; }
        [JsonIgnore]
        public string tam_tru_xa { get; set; }
        [JsonIgnore]
        public string tam_tru_thon_ap { get; set; }
        [JsonIgnore]
        public string tam_tru_dia_chi { get; set; }
        [JsonIgnore]
        public decimal? theo_doi { get; set; }
        [JsonIgnore]
        public string hien_thi_mac_dinh { get; set; }
        [JsonIgnore]
        public string avatar { get; set; }
        public DoiTuong_DSThanhVien DoiTuong { get; set; }

        public string ngay_tiem { get; set; }
        public string thoi_gian { get; set; }
        public string ma_co_so { get; set; }
        public string ma_dich_vu { get; set; }
        public string ma_chiet_khau { get; set; }
        /// <summary>
        /// ty_le_chiet_khau, gia_dich_vu, gia_truoc_chiet_khau and gia_sau_chiet_khau are
        /// independent floats. No code here computes one from another, so whoever fills the object
        /// must keep them consistent.
        /// </summary>
        public float? ty_le_chiet_khau { get; set; }
        public float? gia_dich_vu { get; set; }
        public float? gia_truoc_chiet_khau { get; set; }
        public float? gia_sau_chiet_khau { get; set; }
    }

    /// <summary>
    /// Page wrapper for DAT_TIEM_DOI_TUONG_BO items, with the same optional paging fields as
    /// LICH_SU_TIEM_BO.
    /// </summary>
    public class DAT_TIEM_BO
    {
        public List<DAT_TIEM_DOI_TUONG_BO> DAT_TIEM { get; set; }
        public decimal? page_number { get; set; }
        public decimal? page_size { get; set; }
        public decimal? total_items { get; set; }
    }
}
