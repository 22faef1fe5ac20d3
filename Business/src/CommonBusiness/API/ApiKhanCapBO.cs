/*
 * Plain property classes that carry data between the business layer and the API.
 * ApiThongBaoBusiness fills Thong_Bao_BO and STC_THONG_BAO from query results. The other classes
 * hold records whose dates are kept as strings and whose optional fields are nullable.
 * Newtonsoft.Json attributes fix the JSON key names on the search and message classes.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness.API
{
    public class LichSuTiemVacxinTabletDraft
    {
        public decimal? lich_su_tiem_id { get; set; }
        public decimal doi_tuong_id { get; set; }
        public int? vacxin_id { get; set; }
        public string ten_vacxin { get; set; }
        public int? trang_thai { get; set; }
        /// <summary>
        /// Dates such as ngay_tiem, ngay_phan_ung and ngay_tu_vong are held as strings, so their
        /// format is set by whatever fills them and is not checked here.
        /// </summary>
        public string ngay_tiem { get; set; }
        public int? thu_tu_mui_tiem { get; set; }
        public decimal? co_so_id { get; set; }
        public string co_so_tiem_chung { get; set; }
        public short? loai_co_so_tiem { get; set; }
        public short? seo { get; set; }
        public short? truoc_24h { get; set; }
        public string lo_vacxin { get; set; }

        // Phản ứng sau tiêm
        public string ngay_phan_ung { get; set; }
        public short? loai_phan_ung { get; set; }
        public string id_trieu_chung { get; set; }
        public string ket_qua_khac { get; set; }

        public string tien_su_benh_tat { get; set; }
        public string cach_xu_tri { get; set; }

        public short? tinh_trang_hien_tai { get; set; }
        public string ghi_chu_tinh_trang_hien_tai { get; set; }
        public string ngay_tu_vong { get; set; }
        public string ghi_chu { get; set; }
        public string dia_diem_tiem_khac { get; set; }

        public LichSuTiemVacxinTabletDraft() { }
    }
    public class TRIEU_CHUNG_OBJ
    {
        public short? PHAN_UNG_ID { get; set; }
        public string MO_TA_PHAN_UNG { get; set; }
    }
    public class PhacDoKhangNguyen
    {
        /// <summary>
        /// phac_do_id and khang_nguyen_id are not nullable, so a missing value reads as 0, while
        /// the other numeric fields can be null.
        /// </summary>
        public decimal phac_do_id { get; set; }
        public decimal? doi_tuong_id { get; set; }
        public decimal khang_nguyen_id { get; set; }
        public string ten_khang_nguyen { get; set; }
        public short? thu_tu { get; set; }
        public short? tong_so_mui { get; set; }
        public string mo_ta { get; set; }
        public short? tuoi_tiem { get; set; }
        public short? don_vi_tuoi_tiem { get; set; }
    }
    public class KHANGNGUYENMOTA
    {
        public decimal khang_nguyen_id { get; set; }
        public string ten_khang_nguyen { get; set; }
        public string mo_ta { get; set; }
    }
    /// <summary>
    /// total_items holds the count of all the user's notifications, not just the rows in items.
    /// page_number and page_size echo the request.
    /// </summary>
    public class Thong_Bao_BO
    {
        public int page_size { get; set; }
        public int page_number { get; set; }
        public decimal total_items { get; set; }
        public List<STC_THONG_BAO> items { get; set; }
    }

    public class STC_THONG_BAO
    {
        /// <summary>
        /// These are filled from the aliased columns THONG_BAO_ID, NOI_DUNG, NGAY_TAO and
        /// trang_thai_doc. ngay_tao arrives already formatted as dd/MM/yyyy.
        /// </summary>
        public decimal thong_bao_id { get; set; }
        /// <summary>
        /// In list results noi_dung may be shortened and end with "....."; the detail query returns
        /// it whole.
        /// </summary>
        public string noi_dung { get; set; }
        public string ngay_tao { get; set; }
        /// <summary>
        /// Carries DA_DOC: the value 1 is what the unread count matches, and 2 is what marking as
        /// read writes.
        /// </summary>
        public short trang_thai_doc { get; set; }
    }
    public class TimKiemDatTiemBO
    {
        /// <summary>
        /// JsonProperty maps snake_case JSON keys onto these PascalCase properties, so requests
        /// must send doi_tuong_ids, trang_thai, page_number and page_size.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("doi_tuong_ids")]
        public List<decimal> DoiTuongIds { get; set; }
        [Newtonsoft.Json.JsonProperty("trang_thai")]
        public List<int> TrangThai { get; set; }
        [Newtonsoft.Json.JsonProperty("page_number")]
        public int PageNumber { get; set; }
        [Newtonsoft.Json.JsonProperty("page_size")]
        public int PageSize { get; set; }
    }
    public class TIN_NHAN_DA_NHAN_BO
    {
        /// <summary>
        /// Each JsonProperty name equals its property name, so the JSON keys stay fixed to these
        /// snake_case names.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "tin_nhan_id")]
        public decimal tin_nhan_id { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "noi_dung")]
        public string noi_dung { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "ngay_gui")]
        public string ngay_gui { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "so_dien_thoai")]
        public string so_dien_thoai { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "loai_tin_nhan")]
        public string loai_tin_nhan { get; set; }
    }
}
