/*
 * A serializable search key. BAO_CAO_ID and NAM are required values, while XA_ID and CO_SO_ID are
 * nullable and may be left unset.
 */
using System;

namespace Business.CommonBusiness
{
    [Serializable]
    public class BaoCaoSoDoiTuongSearchBO
    {
        public Decimal BAO_CAO_ID { get; set; }
        public Decimal? XA_ID { get; set; }
        public Decimal? CO_SO_ID { get; set; }
        public Int16 NAM { get; set; }
    }
}
