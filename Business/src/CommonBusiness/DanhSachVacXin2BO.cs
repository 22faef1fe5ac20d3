/*
 * Data holder that can copy its values into a VACXIN_2 model object through convertToMuitiem. The
 * copy renames fields on the way, for example NGAYTAO to NGAY_TAO and NGUOISUA to NGUOI_SUA.
 * SO_LUONG_KHANG_NGUYEN has no counterpart in that mapping.
 */
using Model.TCMR;
using System;

namespace Business.CommonBusiness
{
    public class DanhSachVacXin2BO
    {
        public int VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public string TEN_THUONG_MAI { get; set; }
        public DateTime? NGAYSUA { get; set; }
        public DateTime? NGAYTAO { get; set; }
        public decimal? NGUOISUA { get; set; }
        public decimal? NGUOITAO { get; set; }
        public Int16? IS_ACTIVE { get; set; }
        public Int16? TCMR { get; set; }
        public decimal VAT_TU_ID { get; set; }
        /// <summary>
        /// Builds a new VACXIN_2 on each call from ten of this object's fields. The copied values
        /// are value types or immutable strings, so later edits to this object do not change the
        /// returned one.
        /// </summary>
        public VACXIN_2 convertToMuitiem()
        {
            if (this != null)
            {
                VACXIN_2 item = new VACXIN_2()
                {
                    VACXIN_ID = this.VACXIN_ID,
                    TEN_VACXIN = TEN_VACXIN,
                    TEN_THUONG_MAI = TEN_THUONG_MAI,
                    NGAY_TAO = NGAYTAO,
                    NGUOI_TAO = NGUOITAO,
                    NGAY_SUA = NGAYSUA,
                    NGUOI_SUA = NGUOISUA,
                    IS_ACTIVE = IS_ACTIVE,
                    TCMR = TCMR,
                    VAT_TU_ID = VAT_TU_ID
                };
                return item;
            }
            return null;
        }

        /// <summary>
        /// SO_LUONG_KHANG_NGUYEN is not included in convertToMuitiem, so its value is dropped when
        /// converting.
        /// </summary>
        public int SO_LUONG_KHANG_NGUYEN
        {
            get;
            set;
        }
    }
}
