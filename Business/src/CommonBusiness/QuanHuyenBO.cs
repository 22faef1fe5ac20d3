using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Thông tin chi tiết quận huyện
    /// </summary>
    public class QuanHuyenBO
    {
        public int DM_QUANHUYEN_ID { get; set; }
        public string MA_QUANHUYEN { get; set; }
        public string TEN_QUANHUYEN { get; set; }
        public string TEN_TINH { get; set; }
        public string MOTA { get; set; }
        public Int16 TRANGTHAI { get; set; }
        public DateTime? NGAYTAO_QH { get; set; }
        public DateTime? NGAYSUA_QH { get; set; }
        /// <summary>
        /// This is non-nullable, so an unset province ID reads as 0.
        /// </summary>
        public int DM_TINH_ID { get; set; }

        /// <summary>
        /// CheckCreate = 1: tạo mới tỉnh: ko thể tạo mới mã huyện trùng mã tỉnh
        /// CheckCreate = 2: tạo mới huyện: ko thể tạo mới mã huyện trùng mã huyện
        /// </summary>
        public int CheckCreate { get; set; }
    }



}
