/*
 * Maps a TCMR.CHI_SO_DINH_DUONG reference row keyed by GIOI_TINH, LOAI_CHI_SO and THANG. It holds
 * a MEDIAN, three LOW and three HIGH values, and L, M, S and SD numbers.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("CHI_SO_DINH_DUONG", Schema = "TCMR")]
    public class CHI_SO_DINH_DUONG
    {
        [Key]
        public decimal CHI_SO_DINH_DUONG_ID { get; set; }
        /// <summary>
        /// GIOI_TINH, LOAI_CHI_SO and THANG are bytes, so each can only hold 0 to 255; a THANG of
        /// 300, for example, cannot be stored.
        /// </summary>
        public Nullable<byte> GIOI_TINH { get; set; }
        public Nullable<byte> LOAI_CHI_SO { get; set; }
        public Nullable<byte> THANG { get; set; }
        public Nullable<decimal> MEDIAN { get; set; }
        public Nullable<decimal> LOW_1 { get; set; }
        public Nullable<decimal> LOW_2 { get; set; }
        public Nullable<decimal> LOW_3 { get; set; }
        public Nullable<decimal> HIGH_1 { get; set; }
        public Nullable<decimal> HIGH_2 { get; set; }
        public Nullable<decimal> HIGH_3 { get; set; }
        public Nullable<decimal> L { get; set; }
        public Nullable<decimal> M { get; set; }
        public Nullable<decimal> S { get; set; }
        public Nullable<decimal> SD { get; set; }
    }
}
