/*
 * Pairs a numeric NHOMDOITUONGID with its TENNHOM text and nothing else.
 */
using System;

namespace Business.CommonBusiness
{
    public class NhomDoiTuongBO
    {
        public Int32 NHOMDOITUONGID { get; set; }
        public string TENNHOM { get; set; }
    }
}
