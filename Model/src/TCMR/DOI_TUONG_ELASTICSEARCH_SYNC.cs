/*
 * Composite key of DOI_TUONG_ID then ACTION_TIME, so the same id can appear in many rows but not
 * twice at one time.
 */
namespace Model.TCMR
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class DOI_TUONG_ELASTICSEARCH_SYNC
    {
        /// <summary>
        /// Column Order fixes the key order, so DbSet.Find takes the id first and the time second.
        /// </summary>
        [Key, Column(Order = 0)]
        public decimal DOI_TUONG_ID { get; set; }
        [Key, Column(Order = 1)]
        public System.DateTime ACTION_TIME { get; set; }
        public Nullable<short> ACTION_TYPE { get; set; }
    }
}
