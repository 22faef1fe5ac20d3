/*
 * Models the nested LichSuTiemVacxinTablet payload. Each entry may hold a PhanUngSauTiemTablet,
 * which can hold up to three sub-objects. PhanUngThongThuong and PhanUngNang carry lists of
 * KetQuaPhanUng codes, and PhanUngNang also lists NoiXuTri entries. Property names serve as JSON
 * keys, except doi_tuong_id.
 */
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;

namespace Business.CommonBusiness.API
{
    public class LichSuTiemVacxinTablet
    {
        public decimal? lich_su_tiem_id { get; set; }
        /// <summary>
        /// JsonIgnore keeps this value out of both written JSON and JSON that is read, so code must
        /// assign it.
        /// </summary>
        [JsonIgnore]
        public decimal doi_tuong_id { get; set; }
        /// <summary>
        /// This is int? here, while LichSuTiemVacxin and LichSuTiemVacxinDraft use a decimal
        /// vacxin_id.
        /// </summary>
        public int? vacxin_id { get; set; }
        public string ten_vacxin { get; set; }
        public int? trang_thai { get; set; }
        public string ngay_tiem { get; set; }
        public int? thu_tu_mui_tiem { get; set; }
        public decimal? co_so_id { get; set; }
        public string co_so_tiem_chung { get; set; }
        public short? loai_co_so_tiem { get; set; }
        public string dia_diem_tiem_khac { get; set; }
        public short? seo { get; set; }
        public short? truoc_24h { get; set; }
        public string lo_vacxin { get; set; }
        public PhanUngSauTiemTablet phan_ung_sau_tiem { get; set; }
    }

    public class PhanUngSauTiemTablet
    {
        /// <summary>
        /// Nothing here ties this code to which of the three sub-objects is set, so any mix
        /// deserializes, including all three null.
        /// </summary>
        public short? loai_phan_ung { get; set; }
        public PhanUngThongThuong phan_ung_thong_thuong { get; set; }
        public PhanUngNang phan_ung_nang { get; set; }
        public PhanUngKhac phan_ung_khac { get; set; }

    }

    public class PhanUngThongThuong
    {
        public string ngay_phan_ung { get; set; }
        public List<KetQuaPhanUng> ket_qua { get; set; }
        public string ket_qua_khac { get; set; }
    }
    public class PhanUngNang
    {
        public string ngay_phan_ung { get; set; }
        public List<KetQuaPhanUng> ket_qua { get; set; }
        public string ket_qua_khac { get; set; }
        public string tien_su_benh_tat { get; set; }
        public short? xu_tri_sau_tiem { get; set; }
        public List<NoiXuTri> noi_xu_tri { get; set; }
        public short? tinh_trang_hien_tai { get; set; }
        public string ghi_chu_tinh_trang_hien_tai { get; set; }
        public string ngay_tu_vong { get; set; }
    }

    public class PhanUngKhac
    {
        public string ngay_phan_ung { get; set; }
        public string ghi_chu { get; set; }
    }

    /// <summary>
    /// Uses uppercase string properties with no JSON attributes, so its keys stay NOIXUTRIID and
    /// CACHXUTRI, unlike NoiXuTri, whose id is a short.
    /// </summary>
    public class CachXuTriBO
    {
        public string NOIXUTRIID { get; set; }
        public string CACHXUTRI { get; set; }
    }

    public class NoiXuTri
    {
        public short noi_xu_tri_id { get; set; }
        public string ten_noi_xu_tri { get; set; }
        public string cach_xu_tri { get; set; }
    }

    public class KetQuaPhanUng
    {
        public short? ma_ket_qua { get; set; }
        public string ten_ket_qua { get; set; }
    }
}
