/*
 * Declares ThemPhanUngSauTiemModel, a flat record plus one list of nested PhanUngTT objects;
 * Newtonsoft.Json binds both to snake_case keys and fills the list from a JSON array of objects
 * under "danh_sach_phan_ung_tt".
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;

namespace NiisApiGateway.Models.LichSuTiem
{
    public class ThemPhanUngSauTiemModel
    {
        /// <summary>
        /// HSSK_ID and THEO_DOI_SAU_TIEM_ID_HSSK are nullable, so a missing key leaves null rather
        /// than 0.
        /// </summary>
        [JsonProperty(PropertyName = "hssk_id")]
        public int? HSSK_ID { get; set; }
        [JsonProperty(PropertyName = "theo_doi_sau_tiem_id_hssk")]
        public int? THEO_DOI_SAU_TIEM_ID_HSSK { get; set; }
        [JsonProperty(PropertyName = "ho_ten")]
        public string hoTen { get; set; }
        [JsonProperty(PropertyName = "ngay_sinh")]
        public string ngaySinh { get; set; }
        [JsonProperty(PropertyName = "tinh_id")]
        public string tinh { get; set; }
        [JsonProperty(PropertyName = "huyen_id")]
        public string huyen { get; set; }
        [JsonProperty(PropertyName = "xa_id")]
        public string xa { get; set; }
        [JsonProperty(PropertyName = "so_dien_thoai")]
        public string soDienThoai { get; set; }
        [JsonProperty(PropertyName = "ke_hoach_tiem_id")]
        public string KeHoachTiemID { get; set; }
        /// <summary>
        /// NgayTao and NgaySua are strings, so any date format passes through unchanged.
        /// </summary>
        [JsonProperty(PropertyName = "ngay_tao")]
        public string NgayTao { get; set; }
        [JsonProperty(PropertyName = "ngay_sua")]
        public string NgaySua { get; set; }
        /// <summary>
        /// DanhSachPhanUngTT is null when the key is absent and empty for []; check both before
        /// iterating.
        /// </summary>
        [JsonProperty(PropertyName = "danh_sach_phan_ung_tt")]
        public List<PhanUngTT> DanhSachPhanUngTT { get; set; }
        [JsonProperty(PropertyName = "mo_ta_phan_ung_thong_thuong")]
        public string MoTaPhanUngThongThuong { get; set; }
        [JsonProperty(PropertyName = "ten_can_bo_theo_doi")]
        public string ten_can_bo_theo_doi { get; set; }
        /// <summary>
        /// Type and IsCoPhanUng are plain ints: an absent key gives 0, which cannot be told apart
        /// from an explicit 0.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }
        [JsonProperty(PropertyName = "is_co_phan_ung")]
        public int IsCoPhanUng { get; set; }
        [JsonProperty(PropertyName = "ten_vacxin")]
        public string tenVacxin { get; set; }
        [JsonProperty(PropertyName = "thu_tu_mui_tiem")]
        public int? thuTuMuiTiem { get; set; }
        [JsonProperty(PropertyName = "phan_ung_khac")]
        public string phanUngKhac { get; set; }
    }

    /// <summary>
    /// Each item keeps NgayGioPhanUngTT and NgayGioKetThucPhanUngTT as unparsed strings; Mota is
    /// written as "mo_ta_phan_ung", a key distinct from the outer "mo_ta_phan_ung_thong_thuong".
    /// </summary>
    public class PhanUngTT
    {
        [JsonProperty(PropertyName = "ngay_gio_phan_ung")]
        public string NgayGioPhanUngTT { get; set; }
        [JsonProperty(PropertyName = "ngay_gio_ket_thuc_phan_ung")]
        public string NgayGioKetThucPhanUngTT { get; set; }
        [JsonProperty(PropertyName = "ten_phan_ung")]
        public string TenPhanUng { get; set; }
        [JsonProperty(PropertyName = "mo_ta_phan_ung")]
        public string Mota { get; set; }

    }
}
