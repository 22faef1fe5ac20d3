using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    /// <summary>
    /// Phan anh bang Mui_tiem
    /// </summary>
    public class MUI_TIEM_2
    {

        [Key]
        public int MUI_TIEM_ID { get; set; } //1 - MUI_TIEM_ID

        public string TEN_MUI_TIEM { get; set; } //2 - TEN_MUI_TIEM

        public short THU_TU_MUI_TIEM { get; set; } //3 - THU_TU_MUI_TIEM

        public string GHI_CHU { get; set; } //4 - GHI_CHU

        /// <summary>
        /// Interval, expiry and age are each read together with their own unit field.
        /// </summary>
        public Nullable<decimal> KHOANG_CACH { get; set; } //5 - KHOANG_CACH

        public Nullable<decimal> NGAY_HET_HIEU_LUC { get; set; } //6 - NGAY_HET_HIEU_LUC

        public Nullable<decimal> TUOI { get; set; } //7 - TUOI

        public Nullable<decimal> DON_VI_TUOI { get; set; } //8 - DON_VI_TUOI

        /// <summary>
        /// Points to the dose that must come before this one in a stepwise schedule.
        /// </summary>
        public Nullable<int> MUI_TIEM_PHU_THUOC_ID { get; set; } //9 - MUI_TIEM_PHU_THUOC_ID, sử dụng cho phác đồ tiêm từng bước

        public Nullable<int> VACXIN_ID { get; set; } //10 - VACXIN_ID

        public Nullable<short> IS_ACTIVE { get; set; } //11 - IS_ACTIVE

        /// <summary>
        /// 1: tiêm 1 gói, 2: tiêm 2 gói, 3: tiêm 3 gói
        /// </summary>
        public Nullable<short> GOI_TIEM { get; set; } //12 - GOI_TIEM

        /// <summary>
        /// vị trí đke
        /// </summary>
        public Nullable<short> DON_VI_KHOANG_CACH { get; set; } // 13 -DON_VI_KHOANG_CACH

        /// <summary>
        /// vị trí đke
        /// </summary>
        public Nullable<short> DON_VI_NGAY_HET_HIEU_LUC { get; set; } // 14 -DON_VI_NGAY_HET_HIEU_LUC
    }

}
