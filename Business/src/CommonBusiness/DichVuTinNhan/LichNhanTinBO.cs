/*
 * Plain record whose DateTime fields need the System import. THOI_GIAN_GUI is the only nullable
 * time, so it can stay unset. NGAY_SINH and THOI_GIAN_NHAC fall back to DateTime.MinValue.
 */
using System;

namespace Business.CommonBusiness.DichVuTinNhan
{
    public class LichNhanTinBO
    {
        public decimal LICH_NHAN_TIN_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public string HO_TEN { get; set; }
        public DateTime NGAY_SINH { get; set; }
        public decimal DICH_VU_DANG_KY_ID { get; set; }
        public decimal DICH_VU_ID { get; set; }
        public string TEN_DICH_VU { get; set; }
        public DateTime THOI_GIAN_NHAC { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string NOI_DUNG { get; set; }
        public string NOI_DUNG_EN { get; set; }
        /// <summary>
        /// A non-nullable int, so an unassigned record reads 0 here.
        /// </summary>
        public int TRANG_THAI_GUI { get; set; }
        public DateTime? THOI_GIAN_GUI { get; set; }
        public string DANH_SACH_DICH_VU_CHI_TIET { get; set; }
    }
}
