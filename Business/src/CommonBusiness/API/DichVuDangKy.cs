/*
 * Flat record for one DichVuDangKy row. The three ngay_ fields are plain strings, so callers set
 * and read their format and nothing here checks it. so_tin_nhan is nullable, so an omitted value
 * stays null instead of 0.
 */
namespace Business.CommonBusiness.API
{
    public class DichVuDangKy
    {
        public decimal dich_vu_dang_ky_id { get; set; }
        public decimal dich_vu_id { get; set; }
        public string ten_dich_vu { get; set; }
        public decimal doi_tuong_id { get; set; }
        public decimal thue_bao_id { get; set; }
        public string ngay_bat_dau { get; set; }
        public string ngay_het_han { get; set; }
        public string ngay_gia_han { get; set; }
        public decimal? so_tin_nhan { get; set; }
    }
}
