namespace Business.CommonBusiness.DichVuVAS
{
    /// <summary>
    /// One summary report row per locality, keyed by DIA_PHUONG_ID, with amounts in VND. The 1N, 2N
    /// and 3N counts share one description and differ only by suffix, so keep each one mapped to
    /// its own column.
    /// </summary>
    public class BaoCaoKinhDoanhTongHopBO
    {
        public decimal DIA_PHUONG_ID { get; set; }

        /// <summary>
        /// Địa phương ( Tên Tỉnh/ Tên Huyện/ Tên Xã )
        /// </summary>
        public string TEN_DIA_PHUONG { get; set; }

        /// <summary>
        /// Doanh thu thẻ cào ( Đơn vị tính : VNĐ )
        /// </summary>
        public decimal DOANH_THU_THE_CAO { get; set; }

        /// <summary>
        /// Doanh thu tiêu dùng ( Đơn vị tính : VNĐ )
        /// </summary>
        public decimal DOANH_THU_TIEU_DUNG { get; set; }
        /// <summary>
        /// Thuê bao đóng cước tin nhắn mẹ và trẻ
        /// </summary>
        public int THUE_BAO_TCMR_1N { get; set; }
        /// <summary>
        /// Thuê bao đóng cước tin nhắn mẹ và trẻ
        /// </summary>
        public int THUE_BAO_TCMR_2N { get; set; }
        /// <summary>
        /// Thuê bao đóng cước tin nhắn mẹ và trẻ
        /// </summary>
        public int THUE_BAO_TCMR_3N { get; set; }
        /// <summary>
        /// Thuê bao đóng cước dịch vụ khác
        /// </summary>
        public int THUE_BAO_TCDV_1N { get; set; }
        /// <summary>
        /// Thuê bao đóng cước dịch vụ khác
        /// </summary>
        public int THUE_BAO_TCDV_2N { get; set; }
        /// <summary>
        /// Thuê bao đóng cước dịch vụ khác
        /// </summary>
        public int THUE_BAO_TCDV_3N { get; set; }
    }
}
