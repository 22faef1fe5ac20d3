/*
 * Maps a TCMR.CAUHINH_THOIGIAN row, a start and end time for a MA_BUOC step code. The row can
 * optionally be tied to a DM_VAITRO_ID and is switched by HIEU_LUC.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("CAUHINH_THOIGIAN", Schema = "TCMR")]
    public class CAUHINH_THOIGIAN
    {
        [Key]
        public int CAUHINH_THOIGIAN_ID { get; set; }
        public string MA_BUOC { get; set; }
        /// <summary>
        /// Both bounds are nullable, and nothing in this class checks that THOIGIAN_BATDAU comes
        /// before THOIGIAN_KETTHUC.
        /// </summary>
        public Nullable<System.DateTime> THOIGIAN_BATDAU { get; set; }
        public Nullable<System.DateTime> THOIGIAN_KETTHUC { get; set; }
        public Nullable<short> DM_VAITRO_ID { get; set; }
        public Nullable<System.DateTime> NGAYTAO { get; set; }
        public string NGUOITAO { get; set; }
        public Nullable<System.DateTime> NGAYSUA { get; set; }
        public string NGUOISUA { get; set; }
        public Nullable<short> HIEU_LUC { get; set; }
        public Nullable<decimal> TIMESTAMP { get; set; }
    }
}
