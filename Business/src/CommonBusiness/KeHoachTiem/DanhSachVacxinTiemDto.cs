/*
 * Properties use snake-case names with no JSON attributes, so a serializer writes the property
 * names exactly as declared.
 */
#region references
#endregion
namespace Business.CommonBusiness.KeHoachTiem
{
    public class DanhSachVacxinTiemDto
    {
        public long? lich_su_tiem_id { get; set; }
        public int vacxin_id { get; set; }
        public string ten_vacxin { get; set; }
        public int thu_tu_mui_tiem { get; set; }
        public int? vgbss_24h { get; set; }
        public int? so_mui_uv { get; set; }
        public int? vat_tu_vacxin_id { get; set; }
        public string so_lo_vat_tu_vacxin { get; set; }
        /// <summary>
        /// Unlike vat_tu_vacxin_id this id is a non-nullable int, so it reads 0 when not set.
        /// </summary>
        public int vat_tu_dung_moi_id { get; set; }
        public string so_lo_vat_tu_dung_moi { get; set; }
        public int? trang_thai_mui_tiem { get; set; }
    }
}
