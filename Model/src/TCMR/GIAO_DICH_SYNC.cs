/*
 * Holds one record of four non-nullable values; unlike its sibling classes, no property here
 * carries [Key].
 */
using System;

namespace Model.TCMR
{
    public partial class GIAO_DICH_SYNC
    {
        public decimal ID { get; set; }
        public decimal GIAO_DICH_ID { get; set; }
        public System.DateTime ACTION_TIME { get; set; }
        public decimal ACTION_TYPE { get; set; }
    }
}
