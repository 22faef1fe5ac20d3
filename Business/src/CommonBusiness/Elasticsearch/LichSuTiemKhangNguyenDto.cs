/*
 * A per-antigen dose-order entry nested in LichSuTiemDto.LICH_SU_TIEM_KHANG_NGUYEN, where these
 * fields are indexed.
 */
using Nest;
namespace Business.CommonBusiness.Elasticsearch
{
    public class LichSuTiemKhangNguyenDto
    {
        public int KHANG_NGUYEN_ID { get; set; }
        public int THU_TU_MUI_TIEM_KHANG_NGUYEN { get; set; }
        public int? THU_TU_MUI_VGB { get; set; }
        public int? THU_TU_MUI_VNNB { get; set; }
    }
}
