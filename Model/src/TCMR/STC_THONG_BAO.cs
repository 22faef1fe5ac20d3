using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Thong bao
    /// </summary>
    public class STC_THONG_BAO
    {
        /// <summary>
        /// Primary key. NGAY_GUI and DA_DOC are nullable, so a notice can exist before it is sent
        /// or read; a null means that step has not happened.
        /// </summary>
        [Key]
        public decimal STC_THONG_BAO_ID { get; set; }

        /// <summary>
        /// Noi dung chao hoi
        /// </summary>
        public string NOI_DUNG { get; set; }

        /// <summary>
        /// Ngay tao
        /// </summary>
        public System.DateTime NGAY_TAO { get; set; }

        /// <summary>
        /// Ngay gui cho nguoi dong
        /// </summary>
        public System.Nullable<System.DateTime> NGAY_GUI { get; set; }

        /// <summary>
        /// Da doc thong bao
        /// </summary>
        public Nullable<short> DA_DOC { get; set; }

        /// <summary>
        /// Id csdl thue bao
        /// </summary>
        public Nullable<decimal> THUE_BAO_ID { get; set; }
    }
}
