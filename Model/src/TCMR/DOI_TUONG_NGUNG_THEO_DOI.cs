/*
 * Entity row whose decimal ID is the key by Entity Framework's Id convention. Every other column,
 * the foreign ids included, is nullable.
 */
namespace Model.TCMR
{
    using System;
    
    public partial class DOI_TUONG_NGUNG_THEO_DOI
    {
        public decimal ID { get; set; }
        public Nullable<decimal> DOI_TUONG_ID { get; set; }
        public Nullable<decimal> LY_DO_ID { get; set; }
        public string LY_DO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<decimal> TRANG_THAI { get; set; }
    }
}
