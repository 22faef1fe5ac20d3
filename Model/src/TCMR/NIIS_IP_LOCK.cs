using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    /// <summary>
    /// Luu thong tin bi khoa IP (danh sach den)
    /// </summary>
    public class NIIS_IP_LOCK
    {
        /// <summary>
        /// IP address
        /// </summary>
        [Key]
        public string IP_ADDRESS { get; set; }

        /// <summary>
        /// thoi gian mo khoa
        /// </summary>
        public Nullable<DateTime> THOI_GIAN_MO_KHOA { get; set; }   
    }
}
