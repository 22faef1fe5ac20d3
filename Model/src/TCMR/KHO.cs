/*
 * Holds one warehouse: its code, name, location, managing facility, administrative area ids, type,
 * audit columns and closing-day settings; stock rows in KHO_CHI_TIET and KHO_VAT_TU refer to it
 * through KHO_ID.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class KHO
    {
        [Key]
        public decimal KHO_ID { get; set; }
        public string MA_KHO { get; set; }
        public string TEN_KHO { get; set; }
        public string DIA_DIEM { get; set; }
        /// <summary>
        /// The managing facility id is required.
        /// </summary>
        public decimal CO_SO_QUAN_LY { get; set; }
        /// <summary>
        /// The commune, district and province ids are nullable decimals, while HUYEN.TINH_ID is a
        /// short, so joins on province need a conversion.
        /// </summary>
        public Nullable<decimal> XA_ID { get; set; }
        public Nullable<decimal> HUYEN_ID { get; set; }
        public Nullable<decimal> TINH_ID { get; set; }
        public Nullable<short> LOAI_KHO { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        /// <summary>
        /// NGAY_KHOA_SO is a byte paired with a text time in GIO_KHOA_SO.
        /// </summary>
        public Nullable<byte> NGAY_KHOA_SO { get; set; }
        public string GIO_KHOA_SO { get; set; }

    }
}
