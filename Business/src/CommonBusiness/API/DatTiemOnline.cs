/*
 * JSON shapes read and written with Newtonsoft. They are paged wrappers (a list plus page_number,
 * page_size and total_items), flat records, and records that nest DAT_TIEM_CO_SO, CO_SO_DAT_TIEM
 * or DS_VACXIN lists. Most properties carry JsonProperty with a key spelled like the property, so
 * renaming the C# property keeps the JSON key. Classes without attributes serialize under their
 * property names. Non-nullable numbers read as 0 when a key is missing, and every date and time
 * here stays a string, so nothing is parsed.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Business.CommonBusiness.API
{
    /// <summary>
    /// A paging wrapper with int counters and no attributes. data stays null when the JSON lacks
    /// it, and an absent total_items reads as 0.
    /// </summary>
    public class Co_So_Dat_Tiem_BO
    {
        public List<CO_SO_DAT_TIEM> data { get; set; }
        public int page_number { get; set; }
        public int page_size { get; set; }
        public int total_items { get; set; }
    }
    /// <summary>
    /// Lấy danh sách cơ sở đặt tiêm
    /// </summary>
    public class CO_SO_DAT_TIEM
    {
        /// <summary>
        /// Every property in CO_SO_DAT_TIEM is pinned to a key with its own spelling. tinh_id,
        /// huyen_id and xa_id are int?, so an absent key stays null, while loai_co_so and cap_co_so
        /// are short and fall back to 0.
        /// </summary>
        [JsonProperty(PropertyName = "co_so_id")]
        public int co_so_id { get; set; }
        [JsonProperty(PropertyName = "ten_co_so")]
        public string ten_co_so { get; set; }
        [JsonProperty(PropertyName = "tinh_id")]
        public int? tinh_id { get; set; }
        [JsonProperty(PropertyName = "ten_tinh")]
        public string ten_tinh { get; set; }
        [JsonProperty(PropertyName = "huyen_id")]
        public int? huyen_id { get; set; }
        [JsonProperty(PropertyName = "ten_huyen")]
        public string ten_huyen { get; set; }
        [JsonProperty(PropertyName = "xa_id")]
        public int? xa_id { get; set; }
        [JsonProperty(PropertyName = "ten_xa")]
        public string ten_xa { get; set; }
        [JsonProperty(PropertyName = "loai_co_so")]
        public short loai_co_so { get; set; }
        [JsonProperty(PropertyName = "cap_co_so")]
        public short cap_co_so { get; set; }
        [JsonProperty(PropertyName = "dia_chi")]
        public string dia_chi { get; set; }
        [JsonProperty(PropertyName = "email")]
        public string email { get; set; }
        [JsonProperty(PropertyName = "so_dien_thoai")]
        public string so_dien_thoai { get; set; }
        /// <summary>
        /// latitude and longitude are decimal here but double in DAT_TIEM_CO_SO and LICH_DAT_TIEM,
        /// so copying them across needs an explicit cast.
        /// </summary>
        [JsonProperty(PropertyName = "latitude")]
        public decimal latitude { get; set; }
        [JsonProperty(PropertyName = "longitude")]
        public decimal longitude { get; set; }
        [JsonProperty(PropertyName = "logo_url")]
        public string logo_url { get; set; }
    }
    /// <summary>
    /// thoi_gian_bat_dau and thoi_gian_ket_thuc are raw strings, so nothing checks their format or
    /// their order. khoang_thoi_gian is a plain int and is 0 when absent.
    /// </summary>
    public class KHOANG_THOI_GIAN
    {
        [JsonProperty(PropertyName = "thoi_gian_bat_dau")]
        public string thoi_gian_bat_dau { get; set; }
        [JsonProperty(PropertyName = "thoi_gian_ket_thuc")]
        public string thoi_gian_ket_thuc { get; set; }
        [JsonProperty(PropertyName = "khoang_thoi_gian")]
        public int khoang_thoi_gian { get; set; }
    }
    /// <summary>
    /// da_duoc_dat is an int rather than a bool, so any number sent in the JSON is kept as it is.
    /// khung_thoi_gian is an unparsed string.
    /// </summary>
    public class KHUNG_THOI_GIAN
    {
        [JsonProperty(PropertyName = "khung_thoi_gian")]
        public string khung_thoi_gian { get; set; }
        [JsonProperty(PropertyName = "da_duoc_dat")]
        public int da_duoc_dat { get; set; }
    }
    /// <summary>
    /// can_nang and chieu_cao are non-nullable decimal, so a missing value reads as 0, whereas
    /// z_score is decimal? and stays null when absent. ngay_do and ngay_sinh are unparsed strings,
    /// and so_thang is not derived from them here.
    /// </summary>
    public class CHI_SO_DINH_DUONG_DOI_TUONG
    {
        [JsonProperty(PropertyName = "doi_tuong_id")]
        public decimal doi_tuong_id { get; set; }
        [JsonProperty(PropertyName = "ma_doi_tuong")]
        public string ma_doi_tuong { get; set; }
        [JsonProperty(PropertyName = "can_nang")]
        public decimal can_nang { get; set; }
        [JsonProperty(PropertyName = "chieu_cao")]
        public decimal chieu_cao { get; set; }
        [JsonProperty(PropertyName = "z_score")]
        public decimal? z_score { get; set; }
        [JsonProperty(PropertyName = "ngay_do")]
        public string ngay_do { get; set; }
        [JsonProperty(PropertyName = "ngay_sinh")]
        public string ngay_sinh { get; set; }
        [JsonProperty(PropertyName = "so_thang")]
        public int so_thang { get; set; }
        /// <summary>
        /// Each int index is paired with a string field (nang_theo_tuoi_str, cao_theo_tuoi_str),
        /// and nothing in this class keeps the two in step.
        /// </summary>
        [JsonProperty(PropertyName = "chi_so_nang_theo_tuoi")]
        public int chi_so_nang_theo_tuoi { get; set; }
        [JsonProperty(PropertyName = "nang_theo_tuoi_str")]
        public string nang_theo_tuoi_str { get; set; }
        [JsonProperty(PropertyName = "chi_so_cao_theo_tuoi")]
        public int chi_so_cao_theo_tuoi { get; set; }
        [JsonProperty(PropertyName = "cao_theo_tuoi_str")]
        public string cao_theo_tuoi_str { get; set; }
    }

    /// <summary>
    /// Has no JSON attributes, so keys follow the property names. co_so and ds_vacxin stay null
    /// unless set, and doi_tuong_id and trang_thai default to 0.
    /// </summary>
    public class DAT_TIEM_TM_BO
    {
        public string ngay_dat_tiem { get; set; }
        public decimal doi_tuong_id { get; set; }
        public string ma_doi_tuong { get; set; }
        public DAT_TIEM_CO_SO co_so { get; set; }
        public string thoi_gian { get; set; }
        public int trang_thai { get; set; }
        public List<DS_VACXIN> ds_vacxin { get; set; }
    }
    /// <summary>
    /// Has the same fields as CO_SO_DAT_TIEM except ten_tinh, ten_huyen, ten_xa and logo_url, with
    /// double coordinates and no attributes.
    /// </summary>
    public class DAT_TIEM_CO_SO
    {
        public int co_so_id { get; set; }
        public string ten_co_so { get; set; }
        public int? tinh_id { get; set; }
        public int? huyen_id { get; set; }
        public int? xa_id { get; set; }
        public string dia_chi { get; set; }
        public short loai_co_so { get; set; }
        public short cap_co_so { get; set; }
        public string email { get; set; }
        public string so_dien_thoai { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
    }
    /// <summary>
    /// vacxin_id is decimal here but int in LICH_DAT_TIEM's flat vacxin_id, so moving a value from
    /// this class into that one needs an explicit cast.
    /// </summary>
    public class DS_VACXIN
    {
        public decimal vacxin_id { get; set; }
        public string ten_vacxin { get; set; }
        public string khang_nguyen { get; set; }
    }
    /// <summary>
    /// Holds the same data in two shapes. The flat co_so_id to longitude fields and the vacxin_id,
    /// ten_vacxin and khang_nguyen fields are JsonIgnore, and only the nested co_so and ds_vacxin
    /// are written and read by Newtonsoft. Setting only the flat fields therefore leaves co_so and
    /// ds_vacxin null in the JSON unless the nested objects are built from them.
    /// </summary>
    public class LICH_DAT_TIEM
    {
        [JsonProperty(PropertyName = "dat_tiem_id")]
        public decimal dat_tiem_id { get; set; }
        [JsonProperty(PropertyName = "ngay_dat_tiem")]
        public string ngay_dat_tiem { get; set; }
        [JsonProperty(PropertyName = "doi_tuong_id")]
        public decimal doi_tuong_id { get; set; }
        [JsonProperty(PropertyName = "ma_doi_tuong")]
        public string ma_doi_tuong { get; set; }
        /// <summary>
        /// Has no attribute, so co_so is written under its own name and is null when unset.
        /// </summary>
        public DAT_TIEM_CO_SO co_so { get; set; }
        [JsonIgnore]
        public int co_so_id { get; set; }
        [JsonIgnore]
        public string ten_co_so { get; set; }
        [JsonIgnore]
        public int? tinh_id { get; set; }
        [JsonIgnore]
        public int? huyen_id { get; set; }
        [JsonIgnore]
        public int? xa_id { get; set; }
        [JsonIgnore]
        public string dia_chi { get; set; }
        [JsonIgnore]
        public short loai_co_so { get; set; }
        [JsonIgnore]
        public short cap_co_so { get; set; }
        [JsonIgnore]
        public string email { get; set; }
        [JsonIgnore]
        public string so_dien_thoai { get; set; }
        [JsonIgnore]
        public double latitude { get; set; }
        [JsonIgnore]
        public double longitude { get; set; }
        [JsonProperty(PropertyName = "thoi_gian")]
        public string thoi_gian { get; set; }
        [JsonProperty(PropertyName = "trang_thai")]
        public int trang_thai { get; set; }
        [JsonIgnore]
        public int vacxin_id { get; set; }
        [JsonIgnore]
        public string ten_vacxin { get; set; }
        [JsonIgnore]
        public string khang_nguyen { get; set; }
        /// <summary>
        /// Serialized under its own name. Because the flat vacxin fields above are excluded, this
        /// list is the only vacxin data in the JSON.
        /// </summary>
        public List<DS_VACXIN> ds_vacxin { get; set; }
    }
    public class DS_DAT_TIEM_TRUC_TUYEN
    {
        public List<LICH_DAT_TIEM> data { get; set; }
        public int page_number { get; set; }
        public int page_size { get; set; }
        public int total_items { get; set; }
    }
    /// <summary>
    /// NGAY_DANG_KY maps to the lower-case key ngay_dang_ky, and dai_ly_id is kept out of JSON
    /// entirely. co_so_dang_ky nests a full CO_SO_DAT_TIEM, and trang_thai and khoa are
    /// non-nullable int that read as 0 when absent.
    /// </summary>
    public class DichVu_ThanhVien_TheoDoiBO
    {
        [JsonProperty(PropertyName = "doi_tuong_id")]
        public decimal doi_tuong_id { get; set; }
        [JsonProperty(PropertyName = "ngay_dang_ky")]
        public string NGAY_DANG_KY { get; set; }
        [JsonProperty(PropertyName = "so_dien_thoai")]
        public string so_dien_thoai { get; set; }
        [JsonProperty(PropertyName = "ten_nguoi_dang_ky")]
        public string ten_nguoi_dang_ky { get; set; }
        [JsonProperty(PropertyName = "ten_dich_vu")]
        public string ten_dich_vu { get; set; }
        [JsonProperty(PropertyName = "han_su_dung")]
        public string han_su_dung { get; set; }
        [JsonProperty(PropertyName = "trang_thai")]
        public int trang_thai { get; set; }
        [JsonProperty(PropertyName = "khoa")]
        public int khoa { get; set; }
        [JsonIgnore]
        public decimal dai_ly_id { get; set; }
        [JsonProperty(PropertyName = "co_so_dang_ky")]
        public CO_SO_DAT_TIEM co_so_dang_ky { get; set; }
    }

    /// <summary>
    /// Both phone numbers are plain strings with no format or equality check here, and an absent
    /// doi_tuong_id reads as 0.
    /// </summary>
    public class Doi_So_Dien_Thoai_Dang_Ky
    {
        [JsonProperty(PropertyName = "doi_tuong_id")]
        public decimal doi_tuong_id { get; set; }
        [JsonProperty(PropertyName = "so_dien_thoai_cu")]
        public string so_dien_thoai_cu { get; set; }
        [JsonProperty(PropertyName = "so_dien_thoai_moi")]
        public string so_dien_thoai_moi { get; set; }
    }
}
