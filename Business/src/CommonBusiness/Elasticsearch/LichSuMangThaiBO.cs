/*
 * Holds one LichSuMangThaiBO record. LAN_MANG_THAI, NGAY_MANG_THAI and IS_ACTIVE cannot be null,
 * so a missing date reads as DateTime.MinValue and a missing count as 0.
 */
using System;

namespace Business.CommonBusiness.Elasticsearch
{
    public class LichSuMangThaiBO
    {
        public decimal LICH_SU_MANG_THAI_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public int LAN_MANG_THAI { get; set; }
        public DateTime NGAY_MANG_THAI { get; set; }
        public int IS_ACTIVE { get; set; }
        public Nullable<short> TRANG_THAI { get; set; }
        public Nullable<DateTime> NGAY_SINH_EM_BE { get; set; }
    }
}
