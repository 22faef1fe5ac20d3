/*
 * Flat record for one khang_nguyen entry of a doi_tuong. lich_su_tiem_id is nullable, so an entry
 * can carry no linked id, while khang_nguyen_id defaults to 0.
 */
using System.Web;

namespace Business.CommonBusiness.API
{
    public class LichSuTiemKhangNguyen
    {
        public decimal? lich_su_tiem_id { get; set; }
        public decimal khang_nguyen_id { get; set; }
        public decimal doi_tuong_id { get; set; }
        public string ten_khang_nguyen { get; set; }
        public int? trang_thai { get; set; }
        public string ngay_tiem { get; set; }
        public int? thu_tu_mui_tiem { get; set; }
        public int? thu_tu_hien_thi { get; set; }
    }

    
}
