/*
 * Maps a TCMR.DIA_DIEM_DINH_DUONG row linking a required KE_HOACH_DINH_DUONG_ID to an optional
 * THON_AP_ID, with an active flag; the plan id saves 0 if unset.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    [Table("DIA_DIEM_DINH_DUONG", Schema = "TCMR")]

    public class DIA_DIEM_DINH_DUONG
    {
        [Key]
        public decimal DIA_DIEM_DINH_DUONG_ID { get; set; }
        public decimal KE_HOACH_DINH_DUONG_ID { get; set; }
        public Nullable<decimal> THON_AP_ID { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
    }
}
