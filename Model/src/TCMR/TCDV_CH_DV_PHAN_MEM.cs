using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Cau hinh dich vu phan mem
    /// </summary>
    public class TCDV_CH_DV_PHAN_MEM
    {
        /// <summary>
        /// Primary key. This mirrors TCDV_CAU_HINH_DICH_VU but points to a software service through
        /// DICH_VU_PHAN_MEM_ID rather than DICH_VU_ID.
        /// </summary>
        [Key]
        public decimal TCDV_CH_DV_PHAN_MEM_ID { get; set; }

        /// <summary>
        /// Ma dia phuong
        /// </summary>
        public Nullable<decimal> DIA_PHUONG_ID { get; set; }

        /// <summary>
        /// Cap
        /// </summary>
        public Nullable<short> CAP { get; set; }

        /// <summary>
        /// Dich vu id
        /// </summary>
        public Nullable<decimal> DICH_VU_PHAN_MEM_ID { get; set; }
    }
}
