/*
 * Keyed record whose THANG, NAM, CO_SO_ID and byte TRANG_THAI are required value types that read
 * as zero when unset, while the creator and editor fields stay nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class BC_DINH_DUONG_ENTITY
    {
        [Key]
        public decimal BAO_CAO_ID { get; set; }

        public short THANG { get; set; }

        public short NAM { get; set; }

        public decimal CO_SO_ID { get; set; }

        public byte TRANG_THAI { get; set; }

        public Nullable<decimal> NGUOI_TAO { get; set; }

        public Nullable<DateTime> NGAY_TAO { get; set; }

        public Nullable<decimal> NGUOI_SUA { get; set; }

        public Nullable<DateTime> NGAY_SUA { get; set; }

        public Nullable<decimal> IS_ACTIVE { get; set; }
    }
}
