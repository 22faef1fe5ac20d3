/*
 * Maps a TCMR.DAI_LY row tied to a required CO_SO_ID. It holds a code, a phone number, a status,
 * MA_CONG_TAC_VIEN, two balances and a GUI_TIN_NHAN_NHAC_LICH flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Model.TCMR
{
    [Table("DAI_LY", Schema = "TCMR")]
    public class DAI_LY
    {
        [Key]
        public decimal DAI_LY_ID { get; set; }
        public decimal CO_SO_ID { get; set; }
        public string MA_DAI_LY { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public Nullable<short> TRANG_THAI { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        /// <summary>
        /// SO_DU_TAI_KHOAN is a non-nullable decimal, so it starts at 0 on a new object;
        /// SO_DU_TAI_KHOAN_VTPAY is nullable and can be absent.
        /// </summary>
        public decimal SO_DU_TAI_KHOAN { get; set; }
        public Nullable<short> GUI_TIN_NHAN_NHAC_LICH { get; set; }
        public Nullable<decimal> SO_DU_TAI_KHOAN_VTPAY { get; set; }
    }
}
