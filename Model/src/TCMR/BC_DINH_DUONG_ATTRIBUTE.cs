/*
 * Describes one attribute keyed by ATTRIBUTE_ID. PARENT_ATTRIBUTE_ID has the same decimal type, so
 * an attribute can point at another one, or at none when it is null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class BC_DINH_DUONG_ATTRIBUTE
    {
        [Key]
        public decimal ATTRIBUTE_ID { get; set; }

        public string TEN_THUOC_TINH { get; set; }

        public Nullable<byte> BAT_BUOC { get; set; }

        public byte KIEU_DU_LIEU { get; set; }

        public Nullable<decimal> PARENT_ATTRIBUTE_ID { get; set; }
    }
}
