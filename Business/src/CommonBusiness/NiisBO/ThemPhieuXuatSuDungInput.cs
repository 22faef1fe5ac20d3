/*
 * Request body holding header fields as strings, a nullable phieu_xuat_id that may be absent, and
 * ds_chi_tiet as a list of ChiTietPhieuDto. ds_chi_tiet has no initializer, so it is null when the
 * key is missing.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness.NiisBO
{
    public class ThemPhieuXuatSuDungInput
    {
        public string ma_phieu_xuat { get; set; }
        public long? phieu_xuat_id { get; set; }
        public string can_bo_xuat { get; set; }
        public string ngay_xuat { get; set; }
        public string ghi_chu { get; set; }
        public List<ChiTietPhieuDto> ds_chi_tiet { get; set; }
    }
}
