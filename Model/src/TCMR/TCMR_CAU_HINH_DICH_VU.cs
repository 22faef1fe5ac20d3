using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Bảng Cấu hình dịch vụ 
    /// </summary>
    public class TCMR_CAU_HINH_DICH_VU
    {
        /// <summary>
        /// Bảng Cấu hình dịch vụ 
        /// </summary>
        [Key]
        public decimal TCMR_CAU_HINH_DICH_VU_ID { get; set; }

        /// <summary>
        /// Locality; nullable.
        /// </summary>
        public Nullable<decimal> DIA_PHUONG_ID { get; set; }

        /// <summary>
        /// Level; nullable.
        /// </summary>
        public Nullable<short> CAP { get; set; }

        /// <summary>
        /// Service; nullable.
        /// </summary>
        public Nullable<decimal> DICH_VU_ID { get; set; }
    }
}
