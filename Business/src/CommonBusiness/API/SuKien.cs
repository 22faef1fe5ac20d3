/*
 * Flat SuKien record in which thoi_gian_bat_dau and thoi_gian_ket_thuc are strings. doi_tuong_id
 * and the short trang_thai are non-nullable, so omitted values read as 0.
 */
namespace Business.CommonBusiness.API
{
    public class SuKien
    {
        public string ten_su_kien { get; set; }

        public string dia_diem { get; set; }

        public string thoi_gian_bat_dau { get; set; }

        public string thoi_gian_ket_thuc { get; set; }

        public decimal doi_tuong_id { get; set; }

        public string ten_doi_tuong { get; set; }

        public short trang_thai { get; set; }
    }
}
