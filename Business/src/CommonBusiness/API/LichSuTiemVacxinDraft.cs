/*
 * Flat variant of LichSuTiemVacxin: the PhanUngSauTiem strings sit directly on the object, and it
 * adds loai_co_so_tiem and dia_diem_tiem_khac.
 */
using System.Web;

namespace Business.CommonBusiness.API
{
    public class LichSuTiemVacxinDraft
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
        public int? loai_co_so_tiem { get; set; }
        public string dia_diem_tiem_khac { get; set; }
        public int? seo { get; set; }
        public int? truoc_24h { get; set; }
        public string lo_vacxin { get; set; }

        public string ngay_phan_ung { get; set; }
        /// <summary>
        /// Numeric code kept beside the loai_phan_ung text; nothing here checks that the two agree.
        /// </summary>
        public short? loai_phan_ung_id { get; set; }
        public string loai_phan_ung { get; set; }
        public string ket_qua { get; set; }
    }
}
