/*
 * Same shape as DOI_TUONG_ELASTICSEARCH_SYNC: a composite key ordered DOI_TUONG_ID then
 * ACTION_TIME. Find takes the id first, and one id may hold many rows at distinct times.
 */
namespace Model.TCMR
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class DOI_TUONG_ES_CV_SYNC
    {
        [Key, Column(Order = 0)]
        public decimal DOI_TUONG_ID { get; set; }
        [Key, Column(Order = 1)]
        public System.DateTime ACTION_TIME { get; set; }
        public Nullable<short> ACTION_TYPE { get; set; }
    }
}
