using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Thue bao sms
    /// </summary>
    public class TCDV_THUE_BAO_SMS
    {
        /// <summary>
        /// Primary key. Start and expiry dates are required here, though they are nullable on
        /// TCDV_DICH_VU_DANG_KY.
        /// </summary>
        [Key]
        public decimal TCDV_THUE_BAO_SMS_ID { get; set; }

        /// <summary>
        /// Doi tuong
        /// </summary>
        public decimal DOI_TUONG_ID { get; set; }

        /// <summary>
        /// Ma doi tuong
        /// </summary>
        public string MA_DOI_TUONG { get; set; }

        /// <summary>
        /// Dich vu ID
        /// </summary>
        public decimal DICH_VU_ID { get; set; }

        /// <summary>
        /// Ngay bat dau
        /// </summary>
        public System.DateTime NGAY_BAT_DAU { get; set; }

        /// <summary>
        /// Ngay het han
        /// </summary>
        public System.DateTime NGAY_HET_HAN { get; set; }

        /// <summary>
        /// So dien thoai
        /// </summary>
        public string SO_DIEN_THOAI { get; set; }

        /// <summary>
        /// Agent id, not nullable.
        /// </summary>
        public decimal DAI_LY_ID { get; set; }

        /// <summary>
        /// Audit fields.
        /// </summary>
        public Nullable<System.DateTime> NGAY_TAO { get; set; }

        public Nullable<decimal> NGUOI_TAO { get; set; }

        public Nullable<System.DateTime> NGAY_SUA { get; set; }

        public Nullable<decimal> NGUOI_SUA { get; set; }

        /// <summary>
        /// Active flag.
        /// </summary>
        public Nullable<short> IS_ACTIVE { get; set; }
    }
}
