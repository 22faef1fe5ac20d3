/*
 * Holds one KhungThoiGianDatTiemBO row whose property names are already snake_case, so default
 * JSON naming emits them unchanged, with thoi_gian_bat_dau and thoi_gian_ket_thuc as strings.
 */
namespace Business.CommonBusiness.NiisBO
{
    public class KhungThoiGianDatTiemBO
    {
        public decimal khung_thoi_gian_dat_tiem_id { get; set; }
        public int ngay_trong_tuan { get; set; }
        public string thoi_gian_bat_dau { get; set; }
        public string thoi_gian_ket_thuc { get; set; }
        public int khoang_thoi_gian { get; set; }
    }
}
