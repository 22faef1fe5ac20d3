using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Thue bao phan mem
    /// </summary>
    public class TCDV_THUE_BAO_PHAN_MEM
    {
        /// <summary>
        /// Primary key. It links back to its registration through TCDV_DANG_KY_PHAN_MEM_ID, and the
        /// registration points forward through its own TCDV_THUE_BAO_PHAN_MEM_ID.
        /// </summary>
        [Key]
        public decimal TCDV_THUE_BAO_PHAN_MEM_ID { get; set; }

        /// <summary>
        /// Co so y te
        /// </summary>
        public Nullable<decimal> CO_SO_ID { get; set; }
        /// <summary>
        /// Đại lý
        /// </summary>
        public Nullable<decimal> DAI_LY_ID { get; set; }
        /// <summary>
        /// Ngày tạo
        /// </summary>
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        /// <summary>
        /// Người tạo
        /// </summary>
        public Nullable<decimal> NGUOI_TAO { get; set; }
        /// <summary>
        /// Ngày sửa
        /// </summary>
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        /// <summary>
        /// Người sửa
        /// </summary>
        public Nullable<decimal> NGUOI_SUA { get; set; }
        /// <summary>
        /// Trạng thái thuê bao
        /// </summary>
        public Nullable<decimal> IS_ACTIVE { get; set; }

        /// <summary>
        /// Dịch vụ phần mềm
        /// </summary>
        public Nullable<decimal> TCDV_DICH_VU_PHAN_MEM_ID { get; set; }

        /// <summary>
        /// Hạn sử dụng
        /// </summary>
        public Nullable<System.DateTime> HAN_SU_DUNG { get; set; }

        /// <summary>
        /// Đăng ký phần mềm
        /// </summary>
        public Nullable<decimal> TCDV_DANG_KY_PHAN_MEM_ID { get; set; }

        /// <summary>
        /// Ngày bắt đầu
        /// </summary>
        public Nullable<System.DateTime> NGAY_BAT_DAU { get; set; }
    }
}
