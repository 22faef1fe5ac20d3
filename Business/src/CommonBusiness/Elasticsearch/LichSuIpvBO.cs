/*
 * One IPV vaccination-history row, keyed by subject and history ids, with vaccine, injection date
 * and dose order.
 */
using System;
using Nest;
namespace Business.CommonBusiness.Elasticsearch
{
    public class LichSuIpvBO
    {
        public decimal DOI_TUONG_ID { get; set; }
        public decimal LICH_SU_TIEM_ID { get; set; }
        public int VACXIN_ID { get; set; }
        public DateTime NGAY_TIEM { get; set; }
        public int THU_TU_MUI_TIEM { get; set; }
    }
}
