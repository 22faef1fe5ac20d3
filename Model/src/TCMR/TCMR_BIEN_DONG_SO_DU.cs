/*
 * Each instance is one balance-change row, all nullable except the key. It matches
 * TCDV_BIEN_DONG_SO_DU field for field except NGAY_TAO and NGUOI_TAO, which are nullable DateTime
 * and decimal here but strings there, so copying between them needs conversion.
 */
using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    public class TCMR_BIEN_DONG_SO_DU
    {
        [Key]
        public decimal TCMR_BIEN_DONG_SO_DU_ID { get; set; }

        public Nullable<System.DateTime> THOI_GIAN_GIAO_DICH { get; set; }

        public Nullable<decimal> SO_TIEN { get; set; }

        public Nullable<decimal> SO_DU_TRUOC_GIAO_DICH { get; set; }

        public Nullable<decimal> SO_DU_SAU_GIAO_DICH { get; set; }

        public string META_DATA { get; set; }

        public Nullable<System.DateTime> NGAY_TAO { get; set; }

        public Nullable<decimal> NGUOI_TAO { get; set; }

        public Nullable<decimal> LOAI_GIAO_DICH { get; set; }

        public Nullable<decimal> DAI_LY_ID { get; set; }

        public Nullable<short> LOAI_VI { get; set; }
    }
}
