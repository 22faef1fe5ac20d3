/*
 * A serializable pair of CAP_ID and TEN_CAP. Neither field can be null.
 */
using System;

namespace Business.CommonBusiness
{
    [Serializable]
    public class CapBO
    {
        public Int32 CAP_ID { get; set; }
        public String TEN_CAP { get; set; }
    }
}
