/*
 * Has the same members as ThongTinDinhDuongBO plus THANG_TUOI and LOAI_CAP_NHAT. The two are
 * separate types with no conversion between them.
 */
using System;

namespace Business.CommonBusiness
{
    public class ThongTinDinhDuongMobile
    {
        public decimal SO_DO_CO_THE_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public Int16? GIOI_TINH { get; set; }
        public DateTime NGAY_DO { get; set; }
        /// <summary>
        /// THANG_TUOI is stored, not computed from NGAY_SINH and NGAY_DO, so it can disagree with
        /// them.
        /// </summary>
        public int THANG_TUOI { get; set; }
        public Double? CAN_NANG { get; set; }
        public Double? CHIEU_CAO { get; set; }
        public Int16? DON_VI_CAN_NANG { get; set; }
        public Int16? DON_VI_CHIEU_CAO { get; set; }
        public Int16? BU_SUA_ME { get; set; }
        public Int16? UONG_VITAMIN_A { get; set; }
        public Int16? LOAI_CAP_NHAT { get; set; }
    }
}
