using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Phan anh bang Lich_su_tiem_khang_nguyen
    /// </summary>
    public class LICH_SU_TIEM_KHANG_NGUYEN
    {
        [Key, Column(Order = 1)]
        public decimal KHANG_NGUYEN_ID { get; set; } //1 - KHANG_NGUYEN_ID

        /// <summary>
        /// Per-antigen order, and the hepatitis B order is kept separately because of the birth
        /// dose.
        /// </summary>
        public Nullable<byte> STT { get; set; } //2 - STT

        [Key, Column(Order = 0)]
        public decimal LICH_SU_TIEM_ID { get; set; } //3 - LICH_SU_TIEM_ID

        public decimal DOI_TUONG_ID { get; set; } //5 - DOI_TUONG_ID

        public Nullable<short> VGBSS_24H { get; set; } //6 - VGBSS_24H

        public Nullable<byte> STT_VGB { get; set; } //7 - STT_VGB

        public Nullable<DateTime> NGAY_TIEM { get; set; } //8 - NGAY_TIEM

        /// <summary>
        /// vungan_qlnn
        /// </summary>
        public Nullable<int> TINH_DANG_KY_ID { get; set; } //9 - TINH_DANG_KY_ID

        /// <summary>
        /// vungan_qlnn
        /// </summary>
        public Nullable<int> HUYEN_DANG_KY_ID { get; set; } //10 - HUYEN_DANG_KY_ID
        /// <summary>
        /// vungan_qlnn
        /// </summary>
        public Nullable<int> XA_DANG_KY_ID { get; set; } //11 - XA_DANG_KY_ID
    }

}
