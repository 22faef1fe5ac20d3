/*
 * Keyed detail row tied to a header by a required BAO_CAO_ID and to a place by DIA_PHUONG_ID,
 * TEN_DIA_PHUONG and CAP. It holds a required NGAY_KHOI_PHAT, nullable int counts by age prefix,
 * KQXN_ sample counts and an optional date range.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class BC_TCMR07_VU_DICH_CHI_TIET
    {
        [Key]
        public decimal BAO_CAO_CHI_TIET_ID { get; set; }

        public decimal BAO_CAO_ID { get; set; }

        public Nullable<DateTime> NGAY_TAO { get; set; }

        public Nullable<DateTime> NGAY_SUA { get; set; }

        public Nullable<decimal> NGUOI_TAO { get; set; }

        public Nullable<decimal> NGUOI_SUA { get; set; }

        public decimal DIA_PHUONG_ID { get; set; }

        public string TEN_DIA_PHUONG { get; set; }

        public short CAP { get; set; }

        public DateTime NGAY_KHOI_PHAT { get; set; }

        /// <summary>
        /// The count grid is five age prefixes times MAC, TIEM_VACXIN and CHET, so 5 times 3 gives
        /// 15 nullable ints, with no stored total.
        /// </summary>
        public Nullable<int> DUOI_1T_MAC { get; set; }

        public Nullable<int> DUOI_1T_TIEM_VACXIN { get; set; }

        public Nullable<int> DUOI_1T_CHET { get; set; }

        public Nullable<int> TU_1T_4T_MAC { get; set; }

        public Nullable<int> TU_1T_4T_TIEM_VACXIN { get; set; }

        public Nullable<int> TU_1T_4T_CHET { get; set; }

        public Nullable<int> TU_5T_9T_MAC { get; set; }

        public Nullable<int> TU_5T_9T_TIEM_VACXIN { get; set; }

        public Nullable<int> TU_5T_9T_CHET { get; set; }

        public Nullable<int> TU_10T_14T_MAC { get; set; }

        public Nullable<int> TU_10T_14T_TIEM_VACXIN { get; set; }

        public Nullable<int> TU_10T_14T_CHET { get; set; }

        public Nullable<int> TU_15T_MAC { get; set; }

        public Nullable<int> TU_15T_TIEM_VACXIN { get; set; }

        public Nullable<int> TU_15T_CHET { get; set; }

        public Nullable<int> SO_PHIEU_DIEU_TRA { get; set; }

        public Nullable<int> KQXN_SO_MAU { get; set; }

        public Nullable<int> KQXN_DUONG_TINH { get; set; }

        /// <summary>
        /// THOI_GIAN_DICH_TU_NGAY and THOI_GIAN_DICH_TOI_NGAY are independent nullable dates:
        /// either may be missing, and the class does not require the first to come before the
        /// second.
        /// </summary>
        public Nullable<DateTime> THOI_GIAN_DICH_TU_NGAY { get; set; }

        public Nullable<DateTime> THOI_GIAN_DICH_TOI_NGAY { get; set; }

        public Nullable<short> IS_ACTIVE { get; set; }
    }
}
