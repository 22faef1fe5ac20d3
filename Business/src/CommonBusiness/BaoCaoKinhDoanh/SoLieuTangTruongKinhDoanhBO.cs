using System;

namespace Business.CommonBusiness.BaoCaoKinhDoanh
{
    /// <summary>
    /// One growth data point. StrDate is a nullable DateTime, not a string.
    /// </summary>
    public class SoLieuTangTruongKinhDoanhBO
    {
        /// <summary>
        /// Ngay
        /// </summary>
        public int Ngay { get; set; }

        /// <summary>
        /// StrDate
        /// </summary>
        public DateTime? StrDate { get; set; }

        /// <summary>
        /// SoLieu
        /// </summary>
        public decimal SoLieu { get; set; }
    }
}
