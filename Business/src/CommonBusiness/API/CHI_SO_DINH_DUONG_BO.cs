/*
 * A plain data holder with no logic. It has three int fields, gioi_tinh, loai_chi_so and thang,
 * next to a median and six low/high float values, and every field is nullable.
 */
namespace Business.CommonBusiness.API
{
    using System;
    
    public class CHI_SO_DINH_DUONG_BO
    {
        public Nullable<int> gioi_tinh { get; set; }
        public Nullable<int> loai_chi_so { get; set; }
        public Nullable<int> thang { get; set; }
        public Nullable<float> median { get; set; }
        /// <summary>
        /// low_1 and high_1 are float? here but decimal? in Dinh_Duong_BO's can_nang and chieu_cao
        /// bounds, so copying a value across needs an explicit (decimal) cast.
        /// </summary>
        public Nullable<float> low_1 { get; set; }
        public Nullable<float> low_2 { get; set; }
        public Nullable<float> low_3 { get; set; }
        public Nullable<float> high_1 { get; set; }
        public Nullable<float> high_2 { get; set; }
        public Nullable<float> high_3 { get; set; }
    }
}
