/*
 * Wraps a list of LichSuDangKy entries under a dich_vu key. Each entry holds a dich_vu_id, a name,
 * a string date and an optional doi_tuong_id.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness.API
{
    public class LichSuDangKyDichVu
    {
        public List<LichSuDangKy> dich_vu { get; set; }
    }

    public class LichSuDangKy
    {
        public decimal dich_vu_id { get; set; }
        public string ten_dich_vu { get; set; }
        public string ngay_dang_ky { get; set; }
        public decimal? doi_tuong_id { get; set; }
    }
}
