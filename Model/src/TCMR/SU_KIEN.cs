using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Su Kien
    /// </summary>
    public class SU_KIEN
    {
        /// <summary>
        /// Primary key. Both start and end times are nullable and no check ties them, so an event
        /// may have an end before its start or no dates at all.
        /// </summary>
        [Key]
        public decimal SU_KIEN_ID { get; set; }

        /// <summary>
        /// Ten su kien
        /// </summary>
        public string TEN_SU_KIEN { get; set; }

        /// <summary>
        /// Dia diem to chuc
        /// </summary>
        public string DIA_DIEM { get; set; }

        /// <summary>
        /// Thoi gian bat dau
        /// </summary>
        public Nullable<System.DateTime> THOI_GIAN_BAT_DAU { get; set; }

        /// <summary>
        /// Thoi gian ket thuc
        /// </summary>
        public Nullable<System.DateTime> THOI_GIAN_KET_THUC { get; set; }

        /// <summary>
        /// Doi tuong su dung
        /// </summary>
        public Nullable<decimal> DOI_TUONG_ID { get; set; }

        /// <summary>
        /// Ten doi tuong
        /// </summary>
        public string TEN_DOI_TUONG { get; set; }

        /// <summary>
        /// Trang thai
        /// </summary>
        public Nullable<short> IS_ACTIVE { get; set; }
    }
}
