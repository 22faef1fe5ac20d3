/*
 * Maps a TCMR.CAUHINH_HETHONG row: a GIA_TRI value stored as text under a LOAI_CAU_HINH and
 * MA_CAU_HINH pair, with a description, audit fields and a decimal TIMESTAMP.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("CAUHINH_HETHONG", Schema = "TCMR")]
    public class CAUHINH_HETHONG
    {
        public string LOAI_CAU_HINH { get; set; }
        public string MA_CAU_HINH { get; set; }
        /// <summary>
        /// The key sits between other columns; with a single [Key] property, declaration order does
        /// not affect the mapping.
        /// </summary>
        [Key]
        public int CAUHINH_HETHONG_ID { get; set; }
        public string GIA_TRI { get; set; }
        public Nullable<System.DateTime> NGAYTAO { get; set; }
        public string NGUOITAO { get; set; }
        public Nullable<System.DateTime> NGAYSUA { get; set; }
        public string NGUOISUA { get; set; }
        public string MO_TA { get; set; }
        public Nullable<decimal> TIMESTAMP { get; set; }
    }
}
