namespace Business.CommonBusiness.NiisBO
{
    using Newtonsoft.Json;

    /// <summary>
    /// Staff record; each code field pairs with a display name field.
    /// </summary>
    public class CanBoBO
    {
        [JsonProperty("can_bo_id")]
        public long CAN_BO_ID { get; set; }

        /// <summary>  
        ///     <para>Họ và tên</para>
        /// </summary>
        [JsonProperty("ho_ten")]
        public string HO_TEN { get; set; }

        /// <summary>  
        ///     <para>Trình độ</para>
        /// </summary>
        [JsonProperty("trinh_do")]
        public int? TRINH_DO { get; set; }

        /// <summary>  
        ///     <para>Tên trình độ</para>
        /// </summary>
        [JsonProperty("ten_trinh_do")]
        public string TEN_TRINH_DO { get; set; }

        /// <summary>  
        ///     <para>Chức vụ</para>
        /// </summary>
        [JsonProperty("chuc_vu")]
        public int? CHUC_VU { get; set; }

        /// <summary>  
        ///     <para>Tên chức vụ</para>
        /// </summary>
        [JsonProperty("ten_chuc_vu")]
        public string TEN_CHUC_VU { get; set; }

        /// <summary>  
        ///     <para>Ghi chú</para>
        /// </summary>
        [JsonProperty("ghi_chu")]
        public string GHI_CHU { get; set; }
    }
}
