/*
 * Groups CAN_BO_MODEL entries into two single slots, CanBoPhuTrach and CanBoKyThuMoi, and four
 * lists. None are initialized, so each is null until set.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class E_KIP_TIEM_DICH_VU
    {
        public CAN_BO_MODEL CanBoPhuTrach { get; set; }
        public List<CAN_BO_MODEL> ListCanBoTiepDon { get; set; }
        public List<CAN_BO_MODEL> ListCanBoSangLoc { get; set; }
        public List<CAN_BO_MODEL> ListCanBoTiem { get; set; }
        public List<CAN_BO_MODEL> ListCanBoSauTiem { get; set; }
        public CAN_BO_MODEL CanBoKyThuMoi { get; set; }
    }
}
