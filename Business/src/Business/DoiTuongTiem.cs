/*
 * A plain mutable record with no logic, holding a decimal ID, a name, an optional short number and
 * nullable dates.
 */
using System;

namespace Business.Business
{
    public class DoiTuongTiem
    {
        public decimal DOI_TUONG_ID { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public string HO_TEN { get; set; }

        public DateTime? NGAY_TIEM { get; set; }
        public short? STT { get; set; }

        /// <summary>
        /// Each of these three dates may be null on its own.
        /// </summary>
        public DateTime? VNNB1 { get; set; }
        public DateTime? VNNB2 { get; set; }
        public DateTime? VNNB3 { get; set; }
    }
}
