/*
 * One chart point. THANG_TUOI is always present, while CAN_NANG and CHIEU_CAO are nullable floats,
 * so either can be missing.
 */
using System;

namespace Business.CommonBusiness
{
    [Serializable]
    public class BieuDoDinhDuongBO
    {
        public short THANG_TUOI { get; set; }
        public float? CAN_NANG { get; set; }
        public float? CHIEU_CAO { get; set; }
    }
}
