/*
 * Two property bags carry the rows of the 02/03 and 03/03 report exports and hold no logic. The
 * 02/03 row mixes typed fields for the child and its registration with object-typed vaccine
 * columns, whose content depends on which step filled them. The 03/03 row keeps its dose columns
 * as nullable dates.
 */
using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// One row of the report 02/03 export: a child, where it is registered and, per vaccine
    /// column, the dose. The list query fills the vaccine columns with the dose id, the merged
    /// export with its date, so they are typed object.
    /// </summary>
    public class DanhSachDoiTuongBC0203
    {
        /// <summary>
        /// Non-nullable, so an unset id reads as 0 rather than null.
        /// </summary>
        public decimal doi_tuong_id { get; set; }
        public decimal? coso_id { get; set; }
        public string ho_ten { get; set; }
        public string ma_doi_tuong { get; set; }
        public DateTime? ngay_sinh { get; set; }
        public short? gioi_tinh { get; set; }
        public string ho_ten_me { get; set; }
        public string ho_ten_bo { get; set; }
        public string ho_ten_nguoi_bao_ho { get; set; }
        public string dien_thoai_me { get; set; }
        public string dien_thoai_bo { get; set; }
        public string dien_thoai_nguoi_bao_ho { get; set; }
        public short? nguoi_cham_soc { get; set; }
        public string dia_chi_dang_ky { get; set; }
        public string ten_tinh_dang_ky { get; set; }
        public string ten_huyen_dang_ky { get; set; }
        public string ten_xa_dang_ky { get; set; }
        public string ten_thon_ap_dang_ky { get; set; }
        public string ten_dan_toc { get; set; }
        /// <summary>
        /// An int, so it reads 0 when unset and cannot tell a missing value from zero.
        /// </summary>
        public int quanly_vanglai { get; set; }
        /// <summary>
        /// Read against Constant.NGUNG_THEO_DOI: null or 0 means the subject is still followed, and
        /// 1 means following stopped.
        /// </summary>
        public short? ngung_theo_doi { get; set; }
        public short? is_active { get; set; }
        public short? tiem_chung_day_du { get; set; }
        public short? du_mui_bai_liet { get; set; }
        /// <summary>
        /// Unlike the nullable short flags above, this int and du_bl default to 0 when unset, so a
        /// zero may also mean no value.
        /// </summary>
        public int TCDD { get; set; }
        public DateTime? ngay_tiem_chung_day_du { get; set; }
        public int du_bl { get; set; }
        public DateTime? ngay_du_mui_bai_liet { get; set; }
        public short? tre_duoc_bao_ve_uvss { get; set; }
        public DateTime? ngay_bvuvss { get; set; }
        public int? pu_nhe { get; set; }
        public int? pu_nang { get; set; }
        /// <summary>
        /// The counts are plain ints, so they read 0 when unset, while pu_nhe and pu_nang above can
        /// stay null.
        /// </summary>
        public int so_pu_nhe { get; set; }
        public int so_pu_nang { get; set; }
        public DateTime? ngay_phan_ung { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        public decimal? vacxin_id { get; set; }
        public decimal? khang_nguyen_id { get; set; }
        public short? dpt_vgb_hib { get; set; }
        public short? thu_tu_mui_tiem { get; set; }
        public short? stt { get; set; }
        /// <summary>
        /// Non-nullable ints that read 0 when unset.
        /// </summary>
        public int vgbss_truoc_24 { get; set; }
        public int vgbss_sau_24 { get; set; }
        /// <summary>
        /// Typed object so that one class serves both fillings. A reader must check the runtime
        /// type, a dose id or a date, before casting any of these columns.
        /// </summary>
        public object bcg { get; set; }
        public object vgb24h { get; set; }
        public object vgbs24h { get; set; }
        public object dpt1 { get; set; }
        public object dpt2 { get; set; }
        public object dpt3 { get; set; }
        public object bl1 { get; set; }
        public object bl2 { get; set; }
        public object bl3 { get; set; }
        public object ipv { get; set; }
        public object ipv2 { get; set; }
        public object soi { get; set; }
    }

    /// <summary>
    /// One dose row of the report 03/03 export: the child and the date of the booster dose.
    /// </summary>
    public class DanhSachDoiTuongBC0303
    {
        public string ma_doi_tuong { get; set; }
        public string ho_ten { get; set; }
        public DateTime? ngay_sinh { get; set; }
        public short? gioi_tinh { get; set; }
        public string ho_ten_me { get; set; }
        public string ho_ten_bo { get; set; }
        public string dien_thoai_me { get; set; }
        public string dien_thoai_bo { get; set; }
        public string ten_tinh_dang_ky { get; set; }
        public string ten_huyen_dang_ky { get; set; }
        public string ten_xa_dang_ky { get; set; }
        public string ten_thon_ap_dang_ky { get; set; }
        public string ten_dan_toc { get; set; }
        public int quanly_vanglai { get; set; }
        /// <summary>
        /// Each dose column is a nullable date, so a child without that dose keeps null here rather
        /// than a default date.
        /// </summary>
        public DateTime? soi_rubella { get; set; }
        public DateTime? dpt4 { get; set; }
        public DateTime? VNNB_1 { get; set; }
        public DateTime? VNNB_2 { get; set; }
        public DateTime? VNNB_3 { get; set; }
        /// <summary>
        /// Same rule as ngung_theo_doi of the 02/03 row: null or 0 while followed, 1 when stopped.
        /// </summary>
        public short? ngung_theo_doi { get; set; }
    }
}
