/*
 * Entity row with no key attribute. Its decimal ID matches Entity Framework's Id naming
 * convention, which makes it the primary key unless configured otherwise.
 */
namespace Model.TCMR
{
    using System;
    
    public partial class DOI_TUONG_DANG_KY_DICH_VU
    {
        public decimal ID { get; set; }
        /// <summary>
        /// DOI_TUONG_ID and DICH_VU_ID are a required decimal and int, so an unset instance holds 0
        /// in both. The remaining columns are nullable or strings.
        /// </summary>
        public decimal DOI_TUONG_ID { get; set; }
        public int DICH_VU_ID { get; set; }
        public Nullable<System.DateTime> NGAY_DANG_KY { get; set; }
        public string CO_SO_DANG_KY { get; set; }
        public string NGUOI_DANG_KY { get; set; }
        public Nullable<decimal> SO_TIEN { get; set; }
        public Nullable<int> SO_TIN_NHAN { get; set; }
        public Nullable<System.DateTime> NGAY_HET_HAN { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public string SO_DIEN_THOAI_NHAN_TIN_NHAN { get; set; }
        public string NGUOI_NHAN_TIN_NHAN { get; set; }
    }
}
