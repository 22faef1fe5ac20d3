using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Dang ky phan mem
    /// </summary>
    public class TCDV_DANG_KY_PHAN_MEM
    {
        /// <summary>
        /// Primary key. The facility, agent and service are all nullable, so a registration row can
        /// be saved before they are known.
        /// </summary>
        [Key]
        public decimal TCDV_DANG_KY_PHAN_MEM_ID { get; set; }

        /// <summary>
        /// Co so y te
        /// </summary>
        public Nullable<decimal> CO_SO_ID { get; set; }

        /// <summary>
        /// Dai ly
        /// </summary>
        public Nullable<decimal> DAI_LY_ID { get; set; }

        /// <summary>
        /// Dich vu dang ky
        /// </summary>
        public Nullable<decimal> TCDV_PHAN_MEM_DICH_VU_ID { get; set; }

        /// <summary>
        /// Ngay tao
        /// </summary>
        public Nullable<System.DateTime> NGAY_TAO { get; set; }

        /// <summary>
        /// Nguoi tao
        /// </summary>
        public Nullable<decimal> NGUOI_TAO { get; set; }

        /// <summary>
        /// Ngay sua
        /// </summary>
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        /// <summary>
        /// The editor is a string here while the creator is a decimal id, so the two cannot be
        /// compared directly.
        /// </summary>
        public string NGUOI_SUA { get; set; }

        /// <summary>
        /// Active flag, held as a nullable short.
        /// </summary>
        public Nullable<short> IS_ACTIVE { get; set; }

        /// <summary>
        /// Thue bao
        /// </summary>
        public Nullable<decimal> TCDV_THUE_BAO_PHAN_MEM_ID { get; set; }

        /// <summary>
        /// Quantity, nullable decimal; null is distinct from zero.
        /// </summary>
        public Nullable<decimal> SO_LUONG { get; set; }

        /// <summary>
        /// Cong tac vien
        /// </summary>
        public string MA_CONG_TAC_VIEN { get; set; }

        /// <summary>
        /// 0: chua gui;  1: gui
        /// </summary>
        public Nullable<short> GUI_BCCS { get; set; }
        /// <summary>
        /// Set together with GUI_BCCS when the row is sent; null while it has not been sent.
        /// </summary>
        public Nullable<System.DateTime> NGAY_GUI_BCCS { get; set; }

        /// <summary>
        /// Start date, nullable. The subscription row keeps its own start date as well.
        /// </summary>
        public Nullable<System.DateTime> NGAY_BAT_DAU { get; set; }
    }
}
