/*
 * A search filter that carries the date range twice, as strings and as DateTime values. The class
 * never converts one form into the other.
 */
using System;

namespace Business.CommonBusiness
{
    public class ThongKeSearchBO
    {
        public int CAP_ID { get; set; }
        public int VUNG_MIEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int XA_ID { get; set; }
        public int CO_SO_ID { get; set; }
        public int KHO_ID { get; set; }
        public int YEAR { get; set; }
        public string TU_NGAY { get; set; }
        public string TOI_NGAY { get; set; }

        public string KhangNguyenIDs { get; set; }
        public string VACXIN_IDs { get; set; }

        /// <summary>
        /// dtTU_NGAY and dtTOI_NGAY are not nullable and read as DateTime.MinValue when not set,
        /// regardless of TU_NGAY and TOI_NGAY.
        /// </summary>
        public DateTime dtTU_NGAY { get; set; }
        public DateTime dtTOI_NGAY { get; set; }

        public Int16 LOAI_VAC_XIN { get; set; }
    }
}
