/*
 * Keyed by ID alone through Entity Framework's Id convention. ACTION_TIME is an ordinary required
 * column.
 */
namespace Model.TCMR
{
    using System;
    
    public partial class ELASTIC_SYNC
    {
        public decimal ID { get; set; }
        public System.DateTime ACTION_TIME { get; set; }
        public Nullable<short> ACTION_TYPE { get; set; }
    }
}
