/*
 * Describes one LichSuTiemVacxin entry for a doi_tuong, with string dates and optional int fields.
 * It nests three further strings in a PhanUngSauTiem object.
 */
using System.Web;

namespace Business.CommonBusiness.API
{
    public class LichSuTiemVacxin
    {
        public decimal lich_su_tiem_id { get; set; }
        public decimal doi_tuong_id { get; set; }
        public decimal vacxin_id { get; set; }
        public string ten_vacxin { get; set; }
        public string khang_nguyen { get; set; }
        public int? trang_thai { get; set; }
        public string ngay_tiem { get; set; }
        public int? thu_tu_mui_tiem { get; set; }
        public string co_so_tiem_chung { get; set; }
        public int? seo { get; set; }
        public int? truoc_24h { get; set; }
        public string lo_vacxin { get; set; }
        /// <summary>
        /// Null when no PhanUngSauTiem data is attached. LichSuTiemVacxinDraft keeps the same three
        /// strings flat instead.
        /// </summary>
        public PhanUngSauTiem phan_ung_sau_tiem { get; set; }
    }

    public class PhanUngSauTiem
    {
        public string ngay_phan_ung { get; set; }
        public string loai_phan_ung { get; set; }
        public string ket_qua { get; set; }
    }
}
