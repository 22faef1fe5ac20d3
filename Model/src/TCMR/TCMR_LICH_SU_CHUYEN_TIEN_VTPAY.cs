using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Lịch sử chuyển tiền
    /// </summary>
    public class TCMR_LICH_SU_CHUYEN_TIEN_VTPAY
    {
        /// <summary>
        /// Id
        /// </summary>
        public decimal ID { get; set; }

        /// <summary>
        /// Đại lý chuyển
        /// </summary>
        public decimal DAI_LY_CHUYEN_ID { get; set; }

        /// <summary>
        /// Mã cộng tác viên chuyển   
        /// </summary>
        public string MA_CONG_TAC_VIEN_CHUYEN { get; set; }

        /// <summary>
        /// Tiền chuyển
        /// </summary>
        public decimal AMOUNT { get; set; }

        /// <summary>
        /// Đại lí nhận
        /// </summary>
        public decimal DAI_LY_NHAN_ID { get; set; }

        /// <summary>
        /// Mã cộng tác viên nhận
        /// </summary>
        public string MA_CONG_TAC_VIEN_NHAN { get; set; }

        /// <summary>
        /// Nội dung chuyển khoản
        /// </summary>
        public string MO_TA { get; set; }

        /// <summary>
        /// Ghi chú
        /// </summary>
        public string GHI_CHU { get; set; }
        /// <summary>
        /// Active flag held as decimal.
        /// </summary>
        public Nullable<decimal> IS_ACTIVE { get; set; }
        /// <summary>
        /// Transfer time, kept apart from creation time.
        /// </summary>
        public Nullable<System.DateTime> NGAY_CHUYEN { get; set; }
        /// <summary>
        /// Audit fields, with the users held as strings.
        /// </summary>
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public string NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public string NGUOI_SUA { get; set; }
    }
}
