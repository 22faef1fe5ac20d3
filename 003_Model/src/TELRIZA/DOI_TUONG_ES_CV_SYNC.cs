namespace Model.TELRIZA
{
    using System;
    
    public partial class DOI_TUONG_ES_CV_SYNC
    {
        /// <summary>
        /// Same shape as the search sync queue, but a separate table, so each queue is drained on
        /// its own.
        /// </summary>
        public decimal DOI_TUONG_ID { get; set; }
        public System.DateTime ACTION_TIME { get; set; }
        public Nullable<short> ACTION_TYPE { get; set; }
    }
}
