using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Quy mo phan mem
    /// </summary>
    public class TCDV_QUY_MO_PHAN_MEM
    {
        /// <summary>
        /// Primary key. The maximum dose count is not nullable, so every scale must set one.
        /// </summary>
        [Key]
        public decimal TCDV_QUY_MO_PHAN_MEM_ID { get; set; }

        /// <summary>
        /// Số mũi tiêm tối đa
        /// </summary>
        public decimal SO_MUI_TIEM_TOI_DA { get; set; }

        /// <summary>
        /// Tình trạng hoạt động
        /// </summary>
        public short IS_ACTIVE { get; set; }
    }
}
