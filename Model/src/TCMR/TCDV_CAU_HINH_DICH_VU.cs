/*
 * Links a nullable locality ID, CAP level and service ID under a decimal key, with the same field
 * shape as TCMR_CAU_HINH_DICH_VU.
 */
using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Cau hinh dich vu
    /// </summary>
    public class TCDV_CAU_HINH_DICH_VU
    {
        [Key]
        public decimal TCDV_CAU_HINH_DICH_VU_ID { get; set; }

        public Nullable<decimal> DIA_PHUONG_ID { get; set; }

        public Nullable<short> CAP { get; set; }

        public Nullable<decimal> DICH_VU_ID { get; set; }
    }
}
