using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Danh sach ip duoc gui request
    /// </summary>
    public class TCDV_IP_WHITE_LIST
    {
        /// <summary>
        /// Primary key. IP is free text, so the format used to match it against a request address
        /// must stay the same as the stored one.
        /// </summary>
        [Key]
        public decimal TCDV_IP_WHITE_LIST_ID { get; set; }

        /// <summary>
        /// Danh sach ip
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// Mo ta
        /// </summary>
        public string MO_TA { get; set; }
    }
}
