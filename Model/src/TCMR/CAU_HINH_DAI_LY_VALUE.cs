using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    /// <summary>
    /// The key is DAI_LY_ID together with ATTRIBUTE_ID, so the model allows one value row per
    /// attribute for each agent.
    /// </summary>
    [Table("CAU_HINH_DAI_LY_VALUE", Schema = "TCMR")]
    public class CAU_HINH_DAI_LY_VALUE
    {
        [Key, Column(Order = 0)]
        public decimal DAI_LY_ID { get; set; }
        /// <summary>
        /// A string here, while CAU_HINH_DAI_LY_ATTRIBUTE.ATTRIBUTE_ID is decimal, so joins need
        /// conversion.
        /// </summary>
        [Key, Column(Order = 1)]
        public string ATTRIBUTE_ID { get; set; }
        /// <summary>
        /// Only one of the typed value columns is expected to be filled, chosen by the attribute's
        /// KIEU_DU_LIEU.
        /// </summary>
        public Nullable<decimal> NUMBER_VAL { get; set; }
        public string STRING_VAL { get; set; }
        public Nullable<System.DateTime> DATE_VAL { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
    }
}
