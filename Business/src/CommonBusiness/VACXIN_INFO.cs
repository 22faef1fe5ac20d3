/*
 * One dose entry with vaccine id, order, status, decimal lot ids, lot numbers and several nullable
 * values. NGAY_MANG_THAI is a string, so any date parsing is left to the code that reads it.
 */
using System;

namespace Business.CommonBusiness
{
    public class VACXIN_INFO
    {
        public Int32 VACXIN_ID { get; set; }

        public Int16 THU_TU_MUI { get; set; }

        public Int16 TRANG_THAI_TIEM { get; set; }

        public decimal LO_VACXIN_ID { get; set; }

        public decimal LO_DUNG_MOI_ID { get; set; }

        public string SO_LO_VACXIN { get; set; }

        public string SO_LO_DUNG_MOI { get; set; }

        public Int16? VGBSS_TRUOC24H { get; set; }

        public decimal? CHIEU_DAI_NAM { get; set; }

        public decimal? CAN_NANG { get; set; }

        public Int16? SO_MUI_UV { get; set; }

        public decimal? LICH_SU_MANG_THAI_ID { get; set; }

        public String NGAY_MANG_THAI { get; set; }
    }
}
