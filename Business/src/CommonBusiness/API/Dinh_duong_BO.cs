/*
 * A plain holder for one measurement row. It has float? can_nang and chieu_cao with int? unit
 * codes, string ngay_do and thang_tuoi, and decimal? low_1/high_1 bounds for each value, all
 * nullable so absent values stay null.
 */
namespace Business.CommonBusiness.API
{
    using System;
    
    public class Dinh_Duong_BO
    {
        public System.Nullable<decimal> doi_tuong_id { get; set; }
        public string thue_bao { get; set; }
        public System.Nullable<decimal> so_do_id { get; set; }
        public Nullable<float> can_nang { get; set; }
        public Nullable<float> chieu_cao { get; set; }
        public Nullable<int> don_vi_can_nang { get; set; }
        public Nullable<int> don_vi_chieu_cao { get; set; }
        public string ngay_do { get; set; }
        public string thang_tuoi { get; set; }
        /// <summary>
        /// Comparing can_nang (float?) with these decimal? bounds needs an explicit conversion, and
        /// a lifted comparison with null on either side yields false.
        /// </summary>
        public Nullable<decimal> can_nang_low_1 { get; set; }
        public Nullable<decimal> can_nang_high_1 { get; set; }
        public Nullable<decimal> chieu_cao_low_1 { get; set; }
        public Nullable<decimal> chieu_cao_high_1 { get; set; }
        public Nullable<int> uong_vitamin_a { get; set; }
        public Nullable<int> bu_sua_me { get; set; }
    }
}
