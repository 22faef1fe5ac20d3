/*
 * Maps a TCMR.CAU_HINH_DAI_LY_ATTRIBUTE row, a definition with a name, a type code, a BAT_BUOC
 * flag and a description.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("CAU_HINH_DAI_LY_ATTRIBUTE", Schema = "TCMR")]
    public class CAU_HINH_DAI_LY_ATTRIBUTE
    {
        [Key]
        public decimal ATTRIBUTE_ID { get; set; }
        public string TEN_THUOC_TINH { get; set; }
        /// <summary>
        /// KIEU_DU_LIEU is a short code, while CAU_HINH_DAI_LY_VALUE holds NUMBER_VAL, STRING_VAL
        /// and DATE_VAL side by side.
        /// </summary>
        public Nullable<short> KIEU_DU_LIEU { get; set; }
        public Nullable<short> BAT_BUOC { get; set; }
        public string MO_TA { get; set; }
    }
}
