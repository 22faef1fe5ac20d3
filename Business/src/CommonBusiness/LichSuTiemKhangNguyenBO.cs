/*
 * Per-subject counters: a decimal DOI_TUONG_ID, two non-nullable shorts and a nullable COVID
 * short, declared partial.
 */
using System;

namespace Business.CommonBusiness
{
    public partial class LichSuTiemKhangNguyenBO
    {
        public decimal DOI_TUONG_ID { get; set; }
        public short STT_VGB { get; set; }
        public short VGBSS_24h { get; set; }
        public short? COVID { get; set; }
    }
}
