/*
 * A measurement record in which only the two ids and NGAY_DO are required. Every other value is
 * nullable, including the unit codes stored beside CAN_NANG and CHIEU_CAO.
 */
using System;

namespace Business.CommonBusiness
{
    public class ThongTinDinhDuongBO
    {
        public decimal SO_DO_CO_THE_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public Int16? GIOI_TINH { get; set; }
        /// <summary>
        /// Not nullable, so an unset instance carries DateTime.MinValue here.
        /// </summary>
        public DateTime NGAY_DO { get; set; }
        public Double? CAN_NANG { get; set; }
        public Double? CHIEU_CAO { get; set; }
        public Int16? DON_VI_CAN_NANG { get; set; }
        public Int16? DON_VI_CHIEU_CAO { get; set; }
        public Int16? BU_SUA_ME { get; set; }
        public Int16? UONG_VITAMIN_A { get; set; }
    }
}
