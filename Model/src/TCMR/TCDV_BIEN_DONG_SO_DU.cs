using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Bien dong so du
    /// </summary>
    public class TCDV_BIEN_DONG_SO_DU
    {
        /// <summary>
        /// Primary key. NGAY_TAO and NGUOI_TAO are strings here, unlike the DateTime and decimal
        /// used in TCMR_BIEN_DONG_SO_DU, so values must be converted when copying between the two.
        /// </summary>
        [Key]
        public decimal TCDV_BIEN_DONG_SO_DU_ID { get; set; }

        /// <summary>
        /// Thoi diem giao dich
        /// </summary>
        public Nullable<System.DateTime> THOI_GIAN_GIAO_DICH { get; set; }

        /// <summary>
        /// Loai giao dich
        /// </summary>
        public Nullable<decimal> LOAI_GIAO_DICH { get; set; }

        /// <summary>
        /// So tien
        /// </summary>
        public Nullable<decimal> SO_TIEN { get; set; }

        /// <summary>
        /// So du truoc giao dich
        /// </summary>
        public Nullable<decimal> SO_DU_TRUOC_GIAO_DICH { get; set; }

        /// <summary>
        /// So du sau giao dich
        /// </summary>
        public Nullable<decimal> SO_DU_SAU_GIAO_DICH { get; set; }

        /// <summary>
        /// Meta data 
        /// </summary>
        public string META_DATA { get; set; }

        /// <summary>
        /// Ngay tao
        /// </summary>
        public string NGAY_TAO { get; set; }

        /// <summary>
        /// Nguoi tao
        /// </summary>
        public string NGUOI_TAO { get; set; }

        /// <summary>
        /// Dai ly
        /// </summary>
        public Nullable<decimal> DAI_LY_ID { get; set; }

        /// <summary>
        /// Wallet type, nullable; by the comments on other records 1 is the main wallet and 2 the
        /// secondary one.
        /// </summary>
        public Nullable<short> LOAI_VI { get; set; }
    }
}
