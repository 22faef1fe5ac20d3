using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Name/value setting row. VALUE is always a string, so numeric or date settings must be parsed
    /// by the reader, and a missing name yields no row.
    /// </summary>
    public class SYSTEM_PARAMETER
    {
        /// <summary>
        /// Khóa chính
        /// </summary>
        [Key]
        public decimal SYSTEM_PARAMETER_ID { get; set; }
        /// <summary>
        /// Tên của cấu hình
        /// </summary>
        public string NAME { get; set; }
        /// <summary>
        /// Giá trị
        /// </summary>
        public string VALUE { get; set; }
    }
}
