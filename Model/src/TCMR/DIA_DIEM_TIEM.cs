/*
 * Maps a TCMR.DIA_DIEM_TIEM row linking a KE_HOACH_TIEM_ID to a THON_AP_ID. Unlike
 * DIA_DIEM_DINH_DUONG, its plan id is nullable and its IS_ACTIVE is a byte.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    [Table("DIA_DIEM_TIEM", Schema = "TCMR")]

    public class DIA_DIEM_TIEM
    {
        [Key]
        public decimal DIA_DIEM_TIEM_ID { get; set; }
        public Nullable<decimal> KE_HOACH_TIEM_ID { get; set; }
        public Nullable<decimal> THON_AP_ID { get; set; }
        public Nullable<byte> IS_ACTIVE { get; set; }
    }
}
