/*
 * Flat set of strings, an optional price and an optional date held in one object, with nothing
 * computed.
 */
using System;

namespace Business.CommonBusiness
{
    public class InPhieuThuDichVuBO
    {
        public string DON_VI { get; set; }
        public string DIA_CHI_DON_VI { get; set; }
        public string TEN_NGUOI_DANG_KY { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string DIA_CHI_DOI_TUONG { get; set; }
        /// <summary>
        /// GIA_BAN and NGAY_DANG_KY can be null, so any formatting of them must handle a missing
        /// value.
        /// </summary>
        public decimal? GIA_BAN { get; set; }
        public DateTime? NGAY_DANG_KY { get; set; }
        public string TEN_DICH_VU { get; set; }
        public string HO_TEN { get; set; }
        public string MA_DOI_TUONG { get; set; }
    }
}
