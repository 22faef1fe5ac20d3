/*
 * Carries eight of DoiTuongCovidBO's properties with the same names and types, a narrow shape for
 * search results that need only identity and birth data.
 */
using Nest;
using System;

namespace Business.CommonBusiness.Elasticsearch
{
    public class DoiTuongSearchBO
    {
        public string type { get; set; }
        public decimal DOI_TUONG_2_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public string HO_TEN_EN { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public Nullable<System.DateTime> NGAY_SINH { get; set; }
        public Nullable<short> GIOI_TINH { get; set; }
    }
}
