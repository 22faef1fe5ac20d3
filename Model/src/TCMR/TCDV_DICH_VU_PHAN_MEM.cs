/*
 * Each instance describes one software service: code, name, fee, description, usage period, scale
 * and injection-count bounds, with creator/editor stamps. Every field except the key is nullable
 * or a string, so readers must handle missing fee, period and bounds.
 */
using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    public class TCDV_DICH_VU_PHAN_MEM
    {
        [Key]
        public decimal TCDV_DICH_VU_PHAN_MEM_ID { get; set; }

        public string MA_DICH_VU { get; set; }

        public string TEN_DICH_VU { get; set; }

        public Nullable<decimal> PHI_DICH_VU { get; set; }

        public string MO_TA { get; set; }

        public Nullable<System.DateTime> NGAY_TAO { get; set; }

        public Nullable<decimal> NGUOI_TAO { get; set; }

        public Nullable<System.DateTime> NGAY_SUA { get; set; }

        public Nullable<decimal> NGUOI_SUA { get; set; }

        public Nullable<short> IS_ACTIVE { get; set; }

        /// <summary>
        /// THOI_GIAN_SU_DUNG holds only a number; DON_VI_THOI_GIAN beside it is the field named for
        /// its unit.
        /// </summary>
        public Nullable<int> THOI_GIAN_SU_DUNG { get; set; }

        public Nullable<short> DON_VI_THOI_GIAN { get; set; }

        public Nullable<decimal> LOAI_DICH_VU { get; set; }

        /// <summary>
        /// Same name and decimal type as the key of TCDV_QUY_MO_PHAN_MEM.
        /// </summary>
        public Nullable<decimal> TCDV_QUY_MO_PHAN_MEM_ID { get; set; }

        public Nullable<decimal> SO_MUI_TIEM_MAX { get; set; }

        public Nullable<decimal> SO_MUI_TIEM_MIN { get; set; }
    }
}
