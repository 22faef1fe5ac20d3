using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Link row joining an agent to an attached document in TAI_LIEU_DINH_KEM, with a document
    /// type. Both foreign keys are nullable, so a half-linked row can exist, and nothing here stops
    /// the same document being linked twice.
    /// </summary>
    public class TCDV_DL_TL_DINH_KEM
    {
        /// <summary>
        /// Khóa chính
        /// </summary>
        public decimal ID { get; set; }
        /// <summary>
        /// Khóa ngoại, ID đại lý
        /// </summary>
        public Nullable<decimal> DAI_LY_ID { get; set; }
        /// <summary>
        /// Khóa ngoại, Id tài liệu đính kèm
        /// </summary>
        public Nullable<decimal> TAI_LIEU_DINH_KEM_ID { get; set; }
        /// <summary>
        /// Lauaj tài liệu
        /// </summary>
        public Nullable<short> LOAI_TAI_LIEU { get; set; }
        /// <summary>
        /// Tình trạng tài liên hoạt động
        /// </summary>
        public Nullable<short> IS_ACTIVE { get; set; }
        /// <summary>
        /// Người tạo tài liệu
        /// </summary>
        public Nullable<decimal> NGUOI_TAO { get; set; }
        /// <summary>
        /// Ngày người dùng tạo tài liệu
        /// </summary>
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        /// <summary>
        /// Người cập nhật tài liệu
        /// </summary>
        public Nullable<decimal> NGUOI_SUA { get; set; }
        /// <summary>
        /// Ngày cập nhật tài liệu
        /// </summary>
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
    }
}
