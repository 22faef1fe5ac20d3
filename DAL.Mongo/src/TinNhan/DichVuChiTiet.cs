namespace DAL.Mongo.TinNhan
{
    /// <summary>
    /// This form requires the detail id, unlike DICH_VU_CHI_TIET_BO. Every other field stays
    /// nullable, so a partly filled detail row still fits.
    /// </summary>
    public class DichVuChiTiet
    {
        /// <summary>
        /// This is non-nullable, so a missing id reads back as 0 rather than null.
        /// </summary>
        public decimal DICH_VU_CHI_TIET_ID { get; set; }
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
