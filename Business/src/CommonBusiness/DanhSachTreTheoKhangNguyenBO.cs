/*
 * Holds two int counts beside a decimal key, a name and an int display order, without computing
 * anything itself.
 */
using Model.TCMR;
using System;

namespace Business.CommonBusiness
{
    public class DanhSachTreTheoKhangNguyenBO
    {
        public decimal KHANG_NGUYEN_ID { get; set; }
        public String TEN_KHANG_NGUYEN { get; set; }

        public int DA_TIEM { get; set; }

        public int CHUA_TIEM { get; set; }
        public int THU_TU_HIEN_THI { get; set; }
    }
}
