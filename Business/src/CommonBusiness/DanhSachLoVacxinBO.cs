/*
 * Holds one row of values plus two read-only computed properties: SOCON derives a balance from six
 * nullable int counters, and STRHANSUDUNG formats HANSUDUNG as text. Both are recalculated on
 * every read, so they follow the current field values and cannot be assigned.
 */
using System;
namespace Business.CommonBusiness
{
    public class DanhSachLoVacxinBO
    {
        public int? COSO_ID { get; set; }
        public short DONVITINH { get; set; }
        public string GHICHU { get; set; }
        public DateTime HANSUDUNG { get; set; }
        public short? IS_ACTIVE { get; set; }
        public DateTime? LAST_MODIFIED_DATE { get; set; }
        public int? LO_ID { get; set; }
        public string MALO { get; set; }
        public DateTime NGAYNHAP { get; set; }
        public DateTime? NGAYSUA { get; set; }
        public DateTime NGAYTAO { get; set; }
        public string NGUOISUA { get; set; }
        public string NGUOITAO { get; set; }
        public int? SOHIENCON { get; set; }
        public int? SOHOAN { get; set; }
        public int? SOHUY { get; set; }
        public int SOLUONG { get; set; }
        public int? SONHAP { get; set; }
        /// <summary>
        /// Adds SOTON, SONHAP and SOHOAN and subtracts SOTIEM, SOHUY and SOSUDUNG, counting each
        /// null as 0. The local sohienCon reads SOTON, not SOHIENCON. Example: SOTON 10, SONHAP 5,
        /// SOHOAN 2, SOTIEM 3, SOHUY 1 and SOSUDUNG null give 17 - 4 = 13. The result can be
        /// negative.
        /// </summary>
        public int SOCON { get
            {
                var sohienCon = SOTON ?? 0;
                var sonhap = SONHAP ?? 0;
                var sotiem = SOTIEM ?? 0;
                var sohuy = SOHUY ?? 0;
                var sosudung = SOSUDUNG ?? 0;
                var sohoan = SOHOAN ?? 0;
                return (sohienCon + sonhap + sohoan) - (sotiem + sohuy + sosudung);
            }
        }
        public int? SOTIEM { get; set; }
        public int? SOSUDUNG { get; set; }
        public int? SOTON { get; set; }
        public int VACXIN_ID { get; set; }
        public int? DUNGMOI_ID { get; set; }
        public string TENVACXIN { get; set; }
        public string KHANGNGUYEN_ID { get; set; }
        public string TENKHANGNGUYEN { get; set; }
        public long? NHASANXUAT_ID { get; set; }
        public short HINHTHUCTIEM { get; set; }
        public string TENNHASANXUAT { get; set; }
        public string TENNHACUNGCAP { get; set; }
        public long? NHACUNGCAP_ID { get; set; }
        public int? TINH_ID { get; set; }
        public int? HUYEN_ID { get; set; }
        public int? XA_ID { get; set; }
        public string STRHANSUDUNG
        {
            // The "/" in a .NET custom format stands for the current culture's date separator, so
            // the output depends on culture. Day and month are two digits and the year is four.
            get { return HANSUDUNG.ToString("dd/MM/yyyy"); }
        }
        public string DONVIHOAN { get; set; }
    }
}
