namespace DAL.Mongo.TinNhan
{
    /// <summary>
    /// This is the embedded form of DichVuChiTiet. Its DICH_VU_CHI_TIET_ID is nullable, so entries
    /// without a detail id can still be stored. The other fields match so values copy across one to
    /// one.
    /// </summary>
    public class DICH_VU_CHI_TIET_BO
    {        
        /// <summary>
        /// This can be null. LICH_NHAN_TIN joins it into a comma list, where a null shows as an
        /// empty slot.
        /// </summary>
        public decimal? DICH_VU_CHI_TIET_ID { get; set; }
        /// <summary>
        /// Gets or sets the DICH_VU_ID.
        /// </summary>
        public decimal? DICH_VU_ID { get; set; }
        /// <summary>
        /// Gets or sets the DON_VI_TUOI_TIEM.
        /// </summary>
        public short? DON_VI_TUOI_TIEM { get; set; }
        /// <summary>
        /// Gets or sets the IS_ACTIVE.
        /// </summary>
        public short? IS_ACTIVE { get; set; }
        /// <summary>
        /// Gets or sets the KHANG_NGUYEN.
        /// </summary>
        public string KHANG_NGUYEN { get; set; }
        /// <summary>
        /// Gets or sets the LOAI_TIN_NHAN_ID.
        /// </summary>
        public decimal? LOAI_TIN_NHAN_ID { get; set; }
        /// <summary>
        /// Gets or sets the TEN_VACXIN.
        /// </summary>
        public string TEN_VACXIN { get; set; }
        /// <summary>
        /// Gets or sets the THU_TU_MUI_TIEM.
        /// </summary>
        public short? THU_TU_MUI_TIEM { get; set; }
        /// <summary>
        /// Gets or sets the TUOI_TIEM.
        /// </summary>
        public int? TUOI_TIEM { get; set; }
        /// <summary>
        /// Gets or sets the VACXIN_ID.
        /// </summary>
        public int? VACXIN_ID { get; set; }      
    }
}
