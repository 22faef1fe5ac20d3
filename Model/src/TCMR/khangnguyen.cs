/*
 * Holds one record of class KHANGNGUYEN, keyed by a short; all its other properties are nullable
 * or strings.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class KHANGNGUYEN
    {
        [Key]
        public short KHANGNGUYEN_ID { get; set; }
        public string TENKHANGNGUYEN { get; set; }
        public string CHUTHICH { get; set; }
        public Nullable<System.DateTime> NGAYTAO { get; set; }
        /// <summary>
        /// NGUOITAO and NGUOISUA are strings here, unlike the nullable decimal NGUOI_TAO and
        /// NGUOI_SUA of the other classes.
        /// </summary>
        public string NGUOITAO { get; set; }
        public Nullable<System.DateTime> NGAYSUA { get; set; }
        public string NGUOISUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<System.DateTime> LAST_MODIFIED_DATE { get; set; }
        /// <summary>
        /// TIMESTAMP is a nullable decimal with no attribute, so it is an ordinary value like the
        /// other properties.
        /// </summary>
        public Nullable<decimal> TIMESTAMP { get; set; }
        public Nullable<short> THU_TU_HIEN_THI { get; set; }
        public string MO_TA { get; set; }
    }
}
