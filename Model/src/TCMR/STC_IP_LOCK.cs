using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Bang ip bi khoa
    /// </summary>
    public class STC_IP_LOCK
    {
        /// <summary>
        /// Dia chi IP
        /// </summary>
        [Key]
        public string IP_ADDRESS { get; set; }

        /// <summary>
        /// Thoi gian hết khoa
        /// </summary>
        public Nullable<System.DateTime> THOI_GIAN_MO_KHOA { get; set; }
    }
}
