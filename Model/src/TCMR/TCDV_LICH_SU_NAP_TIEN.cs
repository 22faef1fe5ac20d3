using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Scratch-card top-up log.
    /// </summary>
    public class TCDV_LICH_SU_NAP_TIEN
    {
        /// <summary>
        /// Primary key.
        /// </summary>
        [Key]
        public decimal LICH_SU_NAP_TIEN_ID { get; set; }

        /// <summary>
        /// Agent id, nullable.
        /// </summary>
        public Nullable<decimal> DAI_LY_ID { get; set; }

        /// <summary>
        /// Ngày nạp
        /// </summary>
        public System.DateTime NGAY_NAP { get; set; }

        /// <summary>
        /// Mã thẻ cào
        /// </summary>
        public string MA_THE_CAO { get; set; }

        /// <summary>
        /// Số seri thẻ cào(card_code)
        /// </summary>
        public string SO_SERI { get; set; }

        /// <summary>
        /// Số tiền nạp
        /// </summary>
        public Nullable<decimal> SO_TIEN { get; set; }

        /// <summary>
        /// Result code from the top-up.
        /// </summary>
        public string CODE { get; set; }

        /// <summary>
        /// Result message.
        /// </summary>
        public string MESSAGE { get; set; }

        /// <summary>
        /// Raw top-up result.
        /// </summary>
        public string TOP_UP_RESULT { get; set; }

        /// <summary>
        /// Tên đăng nhập website mua thẻ cào
        /// </summary>
        public string TEN_DANG_NHAP { get; set; }

        /// <summary>
        /// Collaborator code.
        /// </summary>
        public string MA_CONG_TAC_VIEN { get; set; }
    }
}
