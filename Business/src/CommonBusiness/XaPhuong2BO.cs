/*
 * Carries the three XaBO fields and three more without JSON attributes, so the keys are the C#
 * names; HUYEN_ID, IS_ACTIVE and THU_TU may be null.
 */
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    public class XaPhuong2BO
    {
        public int XA_ID { get; set; }
        public string TEN_XA { get; set; }
        public int? HUYEN_ID { get; set; }
        public short? IS_ACTIVE { get; set; }
        public string MA_XA { get; set; }
        public int? THU_TU { get; set; }
    }
}
