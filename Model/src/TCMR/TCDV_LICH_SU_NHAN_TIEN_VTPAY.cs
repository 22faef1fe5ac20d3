using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Lịch sử nhận tiền
    /// </summary>
    public class TCDV_LICH_SU_NHAN_TIEN_VTPAY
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
        /// Receive-side twin of the transfer record, with NGAY_NHAN in place of NGAY_CHUYEN. The
        /// active flag is decimal.
        /// </summary>
        public Nullable<decimal> IS_ACTIVE { get; set; }
        /// <summary>
        /// Time the money was received.
        /// </summary>
        public Nullable<System.DateTime> NGAY_NHAN { get; set; }
        /// <summary>
        /// Audit fields, with the users held as strings.
        /// </summary>
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public string NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public string NGUOI_SUA { get; set; }
    }
}
