/*
 * Maps one article: title, body, excerpt, source, photo URL and creator, with only the
 * KIEN_THUC_ID key non-nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class KIEN_THUC
    {
        [Key]
        public decimal KIEN_THUC_ID { get; set; }
        public string TIEU_DE { get; set; }
        public string NOI_DUNG { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public string NGUON_BAI_VIET { get; set; }
        public string PHOTO_URL { get; set; }
        /// <summary>
        /// TRICH_DOAN is held apart from NOI_DUNG, so the excerpt is not derived from the body
        /// here.
        /// </summary>
        public string TRICH_DOAN { get; set; }
    }
}
