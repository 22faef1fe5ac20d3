/*
 * Per-vaccine stock counters sit alongside lot, schedule and dose ids. SOTON, SOHIENCON, SOHUY and
 * MUITIEM_ID are nullable while the other counts default to 0, so code that sums them must handle
 * null separately. LICHTIEM_ID is a long, wider than the other ids.
 */
using System;

namespace Business.CommonBusiness
{
    public class ThongTinVacXinBO
    {
        public string TENVACXIN { get; set; }
        public int VACXIN_ID { get; set; }
        public int? SOTON { get; set; }
        public int SODUTRU { get; set; }
        public int SONHAP { get; set; }
        public int? SOHIENCON { get; set; }
        public int SOTIEM { get; set; }
        public int SONHAPMOI { get; set; }
        public int LO_ID { get; set; }
        public int? SOHUY { get; set; }
        public long LICHTIEM_ID { get; set; }
        public int? MUITIEM_ID { get; set; }
        public DateTime NGAYTIEM { get; set; }
    }
}
