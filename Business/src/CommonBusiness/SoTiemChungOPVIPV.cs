/*
 * Carries DOI_TUONG_ID and MA_DOI_TUONG with nine string columns from OPV_1 to IPV_5. These have
 * the same names and string type as in SoTiemChungA2KhangNguyenBO, so values copy across directly.
 */
using System;

namespace Business.CommonBusiness
{
    public class SoTiemChungOPVIPV
    {
        public Decimal DOI_TUONG_ID { get; set; }
        public String MA_DOI_TUONG { get; set; }
        public String OPV_1 { get; set; }
        public String OPV_2 { get; set; }
        public String OPV_3 { get; set; }
        public String OPV_4 { get; set; }
        public String IPV_1 { get; set; }
        public String IPV_2 { get; set; }
        public String IPV_3 { get; set; }
        public String IPV_4 { get; set; }
        public String IPV_5 { get; set; }
    }
}
