using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Phan anh bang Phac_do_khang_nguyen
    /// </summary>
    public class PHAC_DO_KHANG_NGUYEN
    {
        /**
         * ID phac do khang nguyen
         * Kế thừa KHANG_NGUYEN_ID từ bảng khang nguyên
         */
        [Key, Column(Order = 0)]
        public decimal PHAC_DO_ID { get; set; } //1 - PHAC_DO_ID
        /**
         * ID loai khang nguyen
         */
        [Key, Column(Order = 1)]
        public short KHANG_NGUYEN_ID { get; set; } //2 - KHANG_NGUYEN_ID
        /**
         * Ten mui tiem(DPT)(DPT-VGB-HIB)
         */
        public string TEN_KHANG_NGUYEN { get; set; } //3 - TEN_MUI_TIEM
        /**
         * Lan tiem hien thoi cua phac do
         */
        public Nullable<short> LAN_TIEM { get; set; } //4 - LAN_TIEM
        /**
         * Khoang cach giua hia lan tiem lien tiep
         */
        public Nullable<int> KHOANG_CACH { get; set; } //5 - KHOANG_CACH
        /// <summary>
        /// Expiry, age and interval are each read with the matching unit field.
        /// </summary>
        public Nullable<decimal> NGAY_HET_HIEU_LUC { get; set; } //6 - NGAY_HET_HIEU_LUC
        public Nullable<decimal> TUOI { get; set; } //7 - TUOI
        public Nullable<short> DON_VI_TUOI { get; set; } //8 - DON_VI_TUOI
        public short IS_ACTIVE { get; set; } //9 - IS_ACTIVE
        public Nullable<short> GOI_TIEM { get; set; } //10 - GOI_TIEM
        public Nullable<short> DON_VI_KHOANG_CACH { get; set; } //11 - DON_VI_KHOANG_CACH
        public Nullable<short> DON_VI_NGAY_HET_HIEU_LUC { get; set; } //12 - DON_VI_NGAY_HET_HIEU_LUC

    }

}
