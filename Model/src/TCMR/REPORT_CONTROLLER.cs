using System;

namespace Model.TCMR
{
    /// <summary>
    /// Registry of reports identified by their code, which allows each report to be enabled or
    /// disabled.
    /// </summary>
    public class REPORT_CONTROLLER
    {
        /// <summary>
        /// ID bao cao
        /// </summary>
        public decimal ID { get; set; }

        /// <summary>
        /// Ma bao cao
        /// </summary>
        public string CODE { get; set; }

        /// <summary>
        /// Ten bao cao
        /// </summary>
        public string NAME { get; set; }

        /// <summary>
        /// Trang thai
        /// </summary>
        public Nullable<short> IS_ACTIVE { get; set; }

        /// <summary>
        /// nguoi tao
        /// </summary>
        public Nullable<decimal> CREATE_USER { get; set; }

        /// <summary>
        /// ngay tao
        /// </summary>
        public Nullable<DateTime> CREATE_DATE { get; set; }
    }
}
