/*
 * Defines the JSON shapes of several output records; each class is flat and Newtonsoft.Json writes
 * every property under the key named in its JsonProperty attribute. The classes share no state and
 * call nothing, so they only fix field names and types. Several property names differ from their
 * keys, and the key, not the property, is what a JSON consumer sees.
 */
using Newtonsoft.Json;
using System.Web;

namespace NiisApiGateway.Models.Dashboard
{
    /// <summary>
    /// SO_TIEM_DICH_VU and SO_TIEM_MO_RONG are written as "so_luong_tiem_dich_vu" and
    /// "so_luong_tiem_mo_rong"; renaming these properties leaves the output unchanged.
    /// </summary>
    public class BieuDoTiemKhangNguyenLoaiHinhDichVuOutput
    {
        [JsonProperty(PropertyName = "khang_nguyen_id")] 
        public int KHANG_NGUYEN_ID { get; set; }
        [JsonProperty(PropertyName = "ten_khang_nguyen")] 
        public string TEN_KHANG_NGUYEN { get; set; }
        [JsonProperty(PropertyName = "thu_tu_mui_tiem")] 
        public int THU_TU_MUI_TIEM { get; set; }
        [JsonProperty(PropertyName = "so_luong_tiem_dich_vu")] 
        public int SO_TIEM_DICH_VU { get; set; }
        [JsonProperty(PropertyName = "so_luong_tiem_mo_rong")] 
        public int SO_TIEM_MO_RONG { get; set; }
        [JsonProperty(PropertyName = "so_luong_can_tiem")] 
        public int SO_LUONG_CAN_TIEM { get; set; }
    }
    /// <summary>
    /// Shares its first four keys (dia_phuong_id, cap_dia_phuong, ten_dia_phuong, geo_code) with
    /// BieuDoTiemChungKhangNguyenOutput, so both serialize those fields identically; TongDoiTuong
    /// and TiemChungDayDu use snake_case keys despite PascalCase property names.
    /// </summary>
    public class BieuDoTiemChungDayDuOutput
    {
        [JsonProperty(PropertyName = "dia_phuong_id")] 
        public int DIA_PHUONG_ID { get; set; }
        [JsonProperty(PropertyName = "cap_dia_phuong")] 
        public int CAP_DIA_PHUONG { get; set; }
        [JsonProperty(PropertyName = "ten_dia_phuong")] 
        public string TEN_DIA_PHUONG { get; set; }
        [JsonProperty(PropertyName = "geo_code")] 
        public string GEO_CODE { get; set; }
        [JsonProperty(PropertyName = "tong_doi_tuong")] 
        public int TongDoiTuong { get; set; }
        [JsonProperty(PropertyName = "tiem_chung_day_du")] 
        public int TiemChungDayDu { get; set; }
    }
    /// <summary>
    /// Same first four fields as BieuDoTiemChungDayDuOutput plus KHANG_NGUYEN_ID and
    /// TEN_KHANG_NGUYEN; DaTiem is written as "da_tiem".
    /// </summary>
    public class BieuDoTiemChungKhangNguyenOutput
    {
        [JsonProperty(PropertyName = "dia_phuong_id")] 
        public int DIA_PHUONG_ID { get; set; }
        [JsonProperty(PropertyName = "cap_dia_phuong")] 
        public int CAP_DIA_PHUONG { get; set; }
        [JsonProperty(PropertyName = "ten_dia_phuong")] 
        public string TEN_DIA_PHUONG { get; set; }
        [JsonProperty(PropertyName = "geo_code")] 
        public string GEO_CODE { get; set; }
        [JsonProperty(PropertyName = "khang_nguyen_id")] 
        public int KHANG_NGUYEN_ID { get; set; }
        [JsonProperty(PropertyName = "ten_khang_nguyen")] 
        public string TEN_KHANG_NGUYEN { get; set; }
        [JsonProperty(PropertyName = "tong_doi_tuong")] 
        public int TongDoiTuong { get; set; }
        [JsonProperty(PropertyName = "da_tiem")] 
        public int DaTiem { get; set; }
    }
    /// <summary>
    /// Here keys keep PascalCase and match the property names, and SoTreLuyke is written with a
    /// lower-case k while TongTreLuyKe uses an upper-case K; output reproduces each spelling as
    /// given. The arrays stay null until assigned.
    /// </summary>
    public class BieuDoTienDoTCDDDuoi1Tuoi
    {
        [JsonProperty(PropertyName = "Data")] 
        public int[] Data { get; set; }
        [JsonProperty(PropertyName = "LuyKe")] 
        public int[] LuyKe { get; set; }
        [JsonProperty(PropertyName = "ListThang")] 
        public string[] ListThang { get; set; }
        [JsonProperty(PropertyName = "TongTreLuyKe")]
        public int[] TongTreLuyKe { get; set; }
        [JsonProperty(PropertyName = "TongTreThang")]
        public int[] TongTreThang { get; set; }
        [JsonProperty(PropertyName = "SoTreLuyke")]
        public int[] SoTreLuyke { get; set; }
        [JsonProperty(PropertyName = "Max")]
        public int Max { get; set; }
    }
    /// <summary>
    /// TCCD is written as "so_tiem_chung_day_du"; Thang and Nam are separate ints under "thang" and
    /// "nam", with no range check.
    /// </summary>
    public class BieuDoTienDoTiemChungDayDuDuoi1Tuoi
    {
        [JsonProperty(PropertyName = "thang")]
        public int Thang { get; set; }
        [JsonProperty(PropertyName = "nam")]
        public int Nam { get; set; }
        [JsonProperty(PropertyName = "so_tiem_chung_day_du")]
        public int TCCD { get; set; }
        [JsonProperty(PropertyName = "tong_so_doi_tuong")]
        public int TongSoDoiTuong { get; set; }

    }
    /// <summary>
    /// Every count is a non-nullable int, so a key missing from incoming JSON reads as 0 rather
    /// than null.
    /// </summary>
    public class SoLieuTongQuanOutput
    {
        [JsonProperty(PropertyName = "tong_doi_tuong")]
        public int TongDoiTuong { get; set; }
        [JsonProperty(PropertyName = "tre_duoi_1t")]
        public int TreDuoi1Tuoi { get; set; }
        [JsonProperty(PropertyName = "tre_18th_24th")]
        public int Tre18Th24Th { get; set; }
        [JsonProperty(PropertyName = "tre_1t_5t")]
        public int Tre1T5T { get; set; }
        [JsonProperty(PropertyName = "tre_2t_10t")]
        public int Tre2T10T { get; set; }
        [JsonProperty(PropertyName = "phu_nu_15t_35t")]
        public int PhuNu15T35T { get; set; }
        [JsonProperty(PropertyName = "phu_nu_co_thai")]
        public int PhuNuCoThai { get; set; }
    }
}
