/*
 * Carries one notification row: sender and receiver ids with their display names, a type code,
 * title, body, link, send time, and an optional status and creator.
 */
using System;

namespace Business.CommonBusiness
{
    public class ThongBaoBO
    {
        public string ACTION_URL { set; get; }
        public int CO_SO_GUI { set; get; }
        public int CO_SO_NHAN { set; get; }       
        public short LOAI_THONG_BAO { set; get; }
        public decimal? NGUOI_TAO { set; get; }
        public string NOI_DUNG { set; get; }
        public DateTime THOI_GIAN_GUI { set; get; }
        public decimal THONG_BAO_ID { set; get; }
        public string TIEU_DE { set; get; }
        /// <summary>
        /// TRANG_THAI and NGUOI_TAO are nullable, but THOI_GIAN_GUI is not, so an unset send time
        /// reads as DateTime.MinValue.
        /// </summary>
        public short? TRANG_THAI { set; get; }
        public string TEN_CO_SO_GUI { set; get; }
        public string TEN_CO_SO_NHAN { set; get; }
    }
}
