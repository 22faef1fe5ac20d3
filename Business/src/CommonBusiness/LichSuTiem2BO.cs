/*
 * One history row per dose, carrying raw IDs such as TINH_ID, HUYEN_ID and XA_ID next to name
 * strings such as TEN_TINH, TEN_HUYEN and TEN_XA, with no logic of its own.
 */
using System;
using System.Linq;

namespace Business.CommonBusiness
{
    public class LichSuTiem2BO
    {
        public decimal? DOI_TUONG_ID { get; set; }
        public int? MUI_TIEM_ID { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        public string TEN_MUI_TIEM { get; set; }
        public string DIA_DIEM_TIEM_KHAC { get; set; }
        public string DIA_DIEM_TIEM { get; set; }
        public short? THU_TU_MUI_TIEM { get; set; }
        public int? TINH_ID { get; set; }
        public int? HUYEN_ID { get; set; }
        public int? XA_ID { get; set; }
        public int? TRANG_THAI_MUI_TIEM { get; set; }
        public short? TRANG_THAI_LST { get; set; }
        public string TEN_LO_VAC_XIN { get; set; }
        public decimal? LICH_SU_TIEM_ID { get; set; }
        public short? LOAI_VAC_XIN { get; set; }
        public short? VGBSS_24H { get; set; }
        public decimal? TUOI { get; set; }
        /// <summary>
        /// An IQueryable is a deferred query: it runs when enumerated, and again on each
        /// enumeration, so its source must still be usable at that point; copy it to a list to keep
        /// fixed values.
        /// </summary>
        public IQueryable<string> DS_KHANG_NGUYEN { get; set; }
        public string TEN_VACXIN { get; set; }
        public decimal? CO_SO_ID { get; set; }
        public string TEN_CO_SO { get; set; }
        public int? LOAI_CO_SO { get; set; }
        public int? VACXIN_ID { get; set; }
        public string VACXIN_NAME { get; set; }
        public DateTime? NGAY_MANG_THAI { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_XA { get; set; }
        public string TEN_HUYEN { get; set; }
    }
}
