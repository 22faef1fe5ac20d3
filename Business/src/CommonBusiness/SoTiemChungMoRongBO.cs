/*
 * Data row for one scheduled or given dose of a person, with its expected date window, creator and
 * place.
 */
using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// class dung chung cho tiem mo rong 
    /// </summary>
    public class SoTiemChungMoRongBO
    {
        public decimal SOTIEMCHUNG_ID { get; set; }
        public long DOITUONG_ID { get; set; }
        public short MUITIEM_CHITIET_ID { get; set; }
        public long LICHSUTIEM_ID { get; set; }

        /// <summary>
        /// Expected window as a nullable min and max pair; either end may be null.
        /// </summary>
        public DateTime? NGAYTIEMDUKIENMIN { get; set; }
        public DateTime? NGAYTIEMDUKIENMAX { get; set; }
        public decimal NGUOITAO { get; set; }
        public DateTime? NGAYTAO { get; set; }
        public short ISACTIVATE { get; set; }
        public string TEN_MUITIEM { get; set; }
        public string TEN_MUITIEM_CHITIET { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime NGAYDATIEM { get; set; }
        public string TENCOSOTIEM { get; set; }
    }
}
