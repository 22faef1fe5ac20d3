/*
 * Maps a TCMR.CAU_HINH_DAI_LY row: settings keyed by DAI_LY_ID, with morning and afternoon times,
 * a contact phone, two message templates and a place.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("CAU_HINH_DAI_LY", Schema = "TCMR")]
    public class CAU_HINH_DAI_LY
    {
        /// <summary>
        /// DAI_LY_ID is the whole key, so there is at most one settings row per DAI_LY_ID.
        /// </summary>
        [Key]
        public decimal DAI_LY_ID { get; set; }
        /// <summary>
        /// The times are strings, not DateTime, so the caller does any parsing or comparison.
        /// </summary>
        public string THOI_GIAN_TIEM_SANG { get; set; }
        public string THOI_GIAN_TIEM_CHIEU { get; set; }
        public string DIEN_THOAI_LIEN_HE { get; set; }
        public string MAU_TIN_NHAN_MOI_TIEM { get; set; }
        public string MAU_TIN_NHAN_NHAC_LICH { get; set; }
        public string DIA_DIEM_TIEM { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
    }
}
