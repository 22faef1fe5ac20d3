/*
 * Flat LichSuGiaoDichVas row: a decimal so_tien, a string ngay_giao_dich, and an optional
 * loai_giao_dich code with its name.
 */
using System.Web;

namespace Business.CommonBusiness.API
{
    public class LichSuGiaoDichVas
    {
        public decimal lich_su_giao_dich_id { get; set; }
        public string ngay_giao_dich { get; set; }
        public decimal so_tien { get; set; }
        public short? loai_giao_dich { get; set; }
        public string ten_giao_dich { get; set; }
    }
}
