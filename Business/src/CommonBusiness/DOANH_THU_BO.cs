/*
 * Four data shapes: a per-location total, two per-transaction detail rows, and a container that
 * pairs a list of totals with an optional overall sum. Money values use decimal, while NGAY_NAP is
 * a string, so it carries whatever text a caller supplies rather than a DateTime. None of the
 * classes computes anything.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class DoanhThuTheCaoBO
    {
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        public decimal TONG_TIEN { get; set; }
    }

    public class DoanhThuTheCaoChiTietBO
    {
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        public string TEN_DANG_NHAP { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public string MA_THE_CAO { get; set; }
        public string SO_SERI { get; set; }
        public decimal GIA_TRI_THE_CAO { get; set; }
        /// <summary>
        /// NGAY_NAP is text, so sorting or comparing these rows by it orders them as strings, not
        /// as dates.
        /// </summary>
        public string NGAY_NAP { get; set; }
    }

    public class DoanhThuVTPayChiTietBO
    {
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        public string TEN_DANG_NHAP { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public string ORDER_ID { get; set; }
        public string CUST_MSISDN { get; set; }
        public string NGAY_NAP { get; set; }
        public decimal TONG_TIEN { get; set; }
    }

    public class DOANH_THU_TONG_QUAN
    {
        /// <summary>
        /// The list starts null, not empty, so a caller must assign it before adding items or
        /// enumerating.
        /// </summary>
        public List<DoanhThuTheCaoBO> DOANH_THU_THE_CAO_TONG_QUAN { get; set; }
        /// <summary>
        /// This sum is set on its own; nothing here derives it from the TONG_TIEN values in the
        /// list, so the two can disagree if filled separately.
        /// </summary>
        public decimal? SUM_DOANH_THU_TONG_QUAN { get; set; }
    }
}
