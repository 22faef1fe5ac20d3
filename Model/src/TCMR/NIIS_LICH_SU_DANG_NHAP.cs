using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    /// <summary>
    /// Lịch sử đăng nhập của phần mềm mới
    /// </summary>
    public class NIIS_LICH_SU_DANG_NHAP
    {
        /// <summary>
        /// ID
        /// </summary>
        [Key]
        public decimal NIIS_LICH_SU_DANG_NHAP_ID { get; set; }

        /// <summary>
        /// Username login
        /// </summary>
        public string TEN_DANG_NHAP { get; set; }

        /// <summary>
        /// thoi gian dang nhap
        /// </summary>
        public Nullable<DateTime> THOI_GIAN_DANG_NHAP { get; set; }    

        /// <summary>
        /// trang thai dang nhap
        /// </summary>
        public Nullable<short> TRANG_THAI_DANG_NHAP { get; set; }

        /// <summary>
        /// IP address
        /// </summary>
        public string IP_ADDRESS { get; set; }
    }
}
