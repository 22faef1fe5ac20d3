/*
 * Holds one record as settable properties with no behavior; LICH_SU_DANG_KY_ID carries [Key],
 * which marks it as the primary key for mappers that read DataAnnotations, such as Entity
 * Framework.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class LICH_SU_DANG_KY
    {
        [Key]
        public decimal LICH_SU_DANG_KY_ID { get; set; }
        public Nullable<decimal> THUE_BAO_ID { get; set; }
        public Nullable<decimal> DOI_TUONG_ID { get; set; }
        public Nullable<System.DateTime> NGAY_DANG_KY { get; set; }
        public string NOI_DUNG_DANG_KY { get; set; }
        public string MA_DAI_LY { get; set; }
        public Nullable<decimal> IS_ACTIVE { get; set; }
        public Nullable<decimal> DICH_VU_ID { get; set; }
        public Nullable<decimal> DAI_LY_ID { get; set; }
        public Nullable<short> HINH_THUC_DANG_KY { get; set; }
        public Nullable<short> TRANG_THAI { get; set; }
        /// <summary>
        /// Nullable, so null stays distinct from 0, and any caller that sums this value must decide
        /// how to treat null.
        /// </summary>
        public Nullable<decimal> PHI_DICH_VU { get; set; }
    }
}
