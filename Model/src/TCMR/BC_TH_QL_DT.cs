/*
 * Maps a TCMR.BC_TH_QL_DT header row, identified by area, LOAI_CO_SO, province, district and
 * commune ids, CO_SO_ID and LOAI_DOI_TUONG. BC_TH_QL_DT_VALUE rows point back to it through
 * BC_TH_QL_DT_ID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("BC_TH_QL_DT", Schema = "TCMR")]
    public class BC_TH_QL_DT
    {
        public Nullable<decimal> KHU_VUC_ID { get; set; }
        public Nullable<decimal> LOAI_CO_SO { get; set; }
        public Nullable<decimal> TINH_ID { get; set; }
        public Nullable<decimal> HUYEN_ID { get; set; }
        public Nullable<decimal> XA_ID { get; set; }
        public Nullable<decimal> CO_SO_ID { get; set; }
        public Nullable<short> LOAI_DOI_TUONG { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        /// <summary>
        /// NGUOI_TAO is a string here, while entities such as CAN_BO store the creator as a decimal
        /// id.
        /// </summary>
        public string NGUOI_TAO { get; set; }
        [Key]
        public decimal BC_TH_QL_DT_ID { get; set; }
    }
}
