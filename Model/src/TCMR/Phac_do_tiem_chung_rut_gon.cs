using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    /// <summary>
    /// Phan anh bang Phac_do_tiem_chung_rut_gon
    /// </summary>
    public class PHAC_DO_TIEM_CHUNG_RUT_GON
    {
        /**
         * ID phac do
         * Bằng PHAC_DO_ID trong bảng PHAN_KHANG_NGUYEN
         */
        [Key]
        public decimal PHAC_DO_ID { get; set; } //1 - PHAC_DO_ID

        /**
         * ID khang nguyen cua loai phac do
         */
        public Nullable<decimal> KHANG_NGUYEN_ID { get; set; } //2 - KHANG_NGUYEN_ID

        /**
         * Thu tu of phac do
         */
        public Nullable<short> THU_TU { get; set; } //3 - THU_TU
        /**
         * So mui tiem
         */
        public Nullable<short> TONG_SO_MUI { get; set; } //4 - TONG_SO_MUI
        public string MO_TA { get; set; } //5 - MO_TA
        public Nullable<int> TUOI_TIEM { get; set; } //6 - TUOI_TIEM
        public Nullable<short> DON_VI_TUOI_TIEM { get; set; } //7 - DON_VI_TUOI_TIEM    
    }

}
