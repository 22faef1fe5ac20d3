/*
 * Carries no JSON attributes, so a serializer uses the snake_case property names as written.
 * ngay_nhap is a plain string, and the detail lines are a list of ChiTietPhieuDto.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness.NiisBO
{
    public class ThemPhieuNhapCapPhatInput
    {
        public string ma_phieu_nhap { get; set; }
        public long phieu_xuat_id { get; set; }
        public string can_bo_nhap { get; set; }
        public string ngay_nhap { get; set; }
        public string ghi_chu { get; set; }
        public List<ChiTietPhieuDto> ds_chi_tiet { get; set; }
    }
}
