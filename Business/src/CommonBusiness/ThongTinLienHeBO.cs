/*
 * A contact-information row of nullable place ids, names and update dates. It also has one
 * read-only property that renders the phone-update date as text.
 */
using System;

namespace Business.CommonBusiness
{
    public class ThongTinLienHeBO
    {
        public int RowNo { get; set; }
        public int? VUNG_MIEN_ID { get; set; }
        public string TEN_VUNG_MIEN { get; set; }
        public int? TINH_ID { get; set; }
        public string TEN_TINH { get; set; }
        public int? HUYEN_ID { get; set; }
        public string TEN_HUYEN { get; set; }
        public int? XA_ID { get; set; }
        public string TEN_XA { get; set; }
        public int? THON_AP_ID { get; set; }
        public string TEN_THON_AP { get; set; }
        public int? CO_SO_ID { get; set; }
        public string TEN_CO_SO { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public string SO_DIEN_THOAI_CSTC { get; set; }
        public DateTime? NGAY_CAP_NHAT { get; set; }
        public DateTime? NGAY_CAP_NHAT_SDT { get; set; }

        /// <summary>
        /// Has no setter. It returns NGAY_CAP_NHAT_SDT as a two-digit day, two-digit month and
        /// four-digit year, or "" when no date is set. For example, day 5 of month 3 gives "05/03/"
        /// followed by the year.
        /// </summary>
        public string NGAY_CAP_NHAT_SDT_ST
        {
            get
            {
                // No culture is passed, so '/' in the format is replaced by the current culture's
                // date separator.
                if (NGAY_CAP_NHAT_SDT.HasValue)
                    return NGAY_CAP_NHAT_SDT.Value.ToString("dd/MM/yyyy");
                else
                    return "";
            }
        }
    }
}
