/*
 * Data row for one woman's tetanus (UV) dose history, with personal and address details plus up to
 * five dose dates and a count of further doses. Dose dates, pregnancy dates and two sets of
 * numbered int? fields run in parallel from 1 to 5. The single-dose fields near the end
 * (VACXIN_ID, NGAY_TIEM, TRANG_THAI_MUI_TIEM) describe one dose at a time. There is no logic;
 * every value is left as set by the caller.
 */
using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// All dates and numbers are nullable, so a missing dose stays null instead of 0.
    /// </summary>
    public class SoTiemUonVanA23PhuNuBO
    {
        public decimal DOI_TUONG_ID { get; set; }
        public string HO_TEN { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string DIA_CHI { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        public string TEN_THON_AP { get; set; }
        public string NGHE_NGHIEP { get; set; }
        public string DAN_TOC { get; set; }
        /// <summary>
        /// Doses 1 to 5 have their own dates; Ngay_tiem_UV_5plus holds a single date for anything
        /// past the fifth.
        /// </summary>
        public DateTime? Ngay_tiem_UV_1 { get; set; }

        public DateTime? Ngay_tiem_UV_2 { get; set; }
        public DateTime? Ngay_tiem_UV_3 { get; set; }
        public DateTime? Ngay_tiem_UV_4 { get; set; }
        public DateTime? Ngay_tiem_UV_5 { get; set; }
        public DateTime? Ngay_tiem_UV_5plus { get; set; }
        /// <summary>
        /// Ngay_MT_1 to _5 share the 1-to-5 numbering of the dose dates.
        /// </summary>
        public DateTime? Ngay_MT_1 { get; set; }
        public DateTime? Ngay_MT_2 { get; set; }
        public DateTime? Ngay_MT_3 { get; set; }
        public DateTime? Ngay_MT_4 { get; set; }
        public DateTime? Ngay_MT_5 { get; set; }
        /// <summary>
        /// ThangThai_n and TrangThai_n are separate properties; both sets exist and are filled
        /// independently.
        /// </summary>
        public int? ThangThai_1 { get; set; }
        public int? ThangThai_2 { get; set; }
        public int? ThangThai_3 { get; set; }
        public int? ThangThai_4 { get; set; }
        public int? ThangThai_5 { get; set; }
        public int? TrangThai_1 { get; set; }
        public int? TrangThai_2 { get; set; }
        public int? TrangThai_3 { get; set; }
        public int? TrangThai_4 { get; set; }
        public int? TrangThai_5 { get; set; }

        public string GHI_CHU { get; set; }
        public int? VACXIN_ID { get; set; }
        /// <summary>
        /// Kept apart from the dated dose fields above.
        /// </summary>
        public int? SO_MUI_UV { get; set; }
        public int? TRANG_THAI_MUI_TIEM { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        /// <summary>
        /// A pregnancy number, date and status for one record, beside the numbered date columns.
        /// </summary>
        public int? LAN_MANG_THAI { get; set; }
        public DateTime? NGAY_MANG_THAI { get; set; }
        public short? TINH_TRANG_MANG_THAI { get; set; }
        public short? QUAN_LY { get; set; }
    }
}
