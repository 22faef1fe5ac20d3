/*
 * One injection's position within an antigen group (STT) and a separate STT_VGB order, keyed by
 * subject and history ids.
 */
using System;

namespace Business.CommonBusiness.Elasticsearch
{
    public class LichSuTiemKhangNguyenBO
    {
        public decimal DOI_TUONG_ID { get; set; }
        public int KHANG_NGUYEN_ID { get; set; }
        public int STT { get; set; }
        public decimal LICH_SU_TIEM_ID { get; set; }
        public int? VGBSS_24H { get; set; }
        public int STT_VGB { get; set; }
        public DateTime NGAY_TIEM { get; set; }
    }
}
