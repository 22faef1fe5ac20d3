/*
 * A search object plus the KHANG_NGUYEN_INFO rows it carries. The area ids are non-nullable Int32,
 * so an omitted level arrives as 0, not null.
 */
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    [Serializable]
    public class BieuDoSearchBO
    {
        /// <summary>
        /// The constructor creates an empty list, so DanhSachVacXin is never null unless a caller
        /// assigns null.
        /// </summary>
        public BieuDoSearchBO()
        {
            DanhSachVacXin = new List<KHANG_NGUYEN_INFO>();
        }
        public List<KHANG_NGUYEN_INFO> DanhSachVacXin { get; set; }
        public Int32 CAP_ID { get; set; }
        public Int32 VUNG_MIEN_ID { get; set; }
        public Int32 TINH_ID { get; set; }
        public Int32 HUYEN_ID { get; set; }
        public Int32 XA_ID { get; set; }
        /// <summary>
        /// The date bounds are strings. They must be parsed before use as dates, and a malformed
        /// value is not caught here.
        /// </summary>
        public string TU_NGAY { get; set; }
        public string TOI_NGAY { get; set; }
    }

    /// <summary>
    /// The counts and rates are ints, so any rate held here is a whole number. TONG_SO_TRE is a
    /// string and needs parsing to be used as a number.
    /// </summary>
    public class KHANG_NGUYEN_INFO
    {
        public Decimal KHANG_NGUYEN_ID { get; set; }
        public string TEN_KHANG_NGUYEN { get; set; }
        public Int16 LAN_TIEM { get; set; }
        public int SO_TRE_TCMR { get; set; }
        public int TY_LE_TCMR { get; set; }
        public int SO_TRE_TCDV { get; set; }
        public int TY_LE_TCDV { get; set; }
        public string TONG_SO_TRE { get; set; }
    }
}
