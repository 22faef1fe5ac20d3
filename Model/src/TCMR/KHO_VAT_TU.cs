/*
 * Holds one stock line in a warehouse: item, lot, quantity and unit price, production and expiry
 * dates, cold-chain indicator values, entry and exit dates and supplier ids, with KHO_ID and
 * VAT_TU_ID required and every other column optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class KHO_VAT_TU
    {
        [Key]
        public decimal KHO_VAT_TU_ID { get; set; }
        public decimal KHO_ID { get; set; }
        public decimal VAT_TU_ID { get; set; }
        /// <summary>
        /// The quantity may be null, so sums need to treat null rows explicitly.
        /// </summary>
        public Nullable<decimal> SO_LUONG { get; set; }
        public Nullable<decimal> DON_GIA { get; set; }
        public string SO_LO { get; set; }
        public Nullable<System.DateTime> NGAY_SAN_XUAT { get; set; }
        public Nullable<System.DateTime> HAN_DUNG { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        /// <summary>
        /// CHI_THI_DONG_BANG and CHI_THI_NHIET_DO match the type of GIAO_DICH_VAT_TU's
        /// CHI_THI_DONG_BANG_ID and CHI_THI_NHIET_DO_ID but drop the _ID suffix, so mappings
        /// between the two must rename them.
        /// </summary>
        public Nullable<short> CHI_THI_DONG_BANG { get; set; }
        public Nullable<short> CHI_THI_NHIET_DO { get; set; }
        public Nullable<System.DateTime> NGAY_NHAP_KHO { get; set; }
        public Nullable<System.DateTime> NGAY_XUAT_KHO { get; set; }
        public Nullable<decimal> NHA_SAN_XUAT_ID { get; set; }
        /// <summary>
        /// NHA_CUNG_CAP_ID is an int here but a decimal in KHO_CHI_TIET.
        /// </summary>
        public Nullable<int> NHA_CUNG_CAP_ID { get; set; }
        public Nullable<short> NGUON_CUNG_CAP_ID { get; set; }
        public string GHI_CHU { get; set; }
    }
}
