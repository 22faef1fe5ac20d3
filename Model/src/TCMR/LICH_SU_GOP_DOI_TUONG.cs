/*
 * Holds one record keyed by LICH_SU_GOP_DOI_TUONG_ID that pairs DOI_TUONG_ID_NGUON with
 * DOI_TUONG_ID_DICH; both are nullable, and nothing here stops them from being equal.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class LICH_SU_GOP_DOI_TUONG
    {
        /// <summary>
        /// Lich su gop doi tuong thua
        /// </summary>
        [Key]
        public decimal LICH_SU_GOP_DOI_TUONG_ID { get; set; }
        public Nullable<decimal> DOI_TUONG_ID_NGUON { get; set; }
        public Nullable<decimal> DOI_TUONG_ID_DICH { get; set; }
        public Nullable<short> TRANG_THAI { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        /// <summary>
        /// This is a string, unlike the decimal LICH_SU_TIEM_ID in other models, so matching it
        /// against those needs a conversion.
        /// </summary>
        public string LICH_SU_TIEM_ID { get; set; }
    }
}
