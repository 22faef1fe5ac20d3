/*
 * Maps a TCMR.BC_TIEM_CHUNG report header keyed by type, month, year and area or CO_SO ids. Its
 * figures are not columns here; they are BC_TIEM_CHUNG_VALUE rows that point back through
 * BC_TIEM_CHUNG_ID, and each value row names a BC_TIEM_CHUNG_ATTRIBUTE.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("BC_TIEM_CHUNG", Schema = "TCMR")]
    public class BC_TIEM_CHUNG
    {
        [Key]
        public decimal BC_TIEM_CHUNG_ID { get; set; }
        /// <summary>
        /// LOAI_BAO_CAO, THANG, NAM, TRANG_THAI and IS_ACTIVE are non-nullable, so a new object
        /// left unset holds 0 in each and is saved that way.
        /// </summary>
        public decimal LOAI_BAO_CAO { get; set; }
        public decimal THANG { get; set; }
        public decimal NAM { get; set; }
        public Nullable<decimal> TINH_ID { get; set; }
        public Nullable<decimal> HUYEN_ID { get; set; }
        public Nullable<decimal> XA_ID { get; set; }
        public Nullable<decimal> CO_SO_ID { get; set; }
        public short TRANG_THAI { get; set; }
        public string GHI_CHU { get; set; }
        public short IS_ACTIVE { get; set; }
        public Nullable<short> CAP { get; set; }
        public Nullable<short> PHAN_LOAI { get; set; }
        public Nullable<System.DateTime> NGAY_GUI { get; set; }
        public Nullable<decimal> NGUOI_TU_CHOI { get; set; }
    }
}
