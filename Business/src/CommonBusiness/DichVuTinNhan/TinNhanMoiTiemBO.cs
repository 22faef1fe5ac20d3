/*
 * Same layout as TinNhanMoiUongVitaminABO apart from its id, date and list-id names. THOI_GIAN_GUI
 * is nullable, while NGAY_DU_DINH_TIEM and NGAY_TAO default to DateTime.MinValue.
 */
using System;

namespace Business.CommonBusiness.DichVuTinNhan
{
    public class TinNhanMoiTiemBO
    {
        public decimal TIN_NHAN_MOI_TIEM_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public string NOI_DUNG { get; set; }
        public decimal NGUOI_TAO { get; set; }
        public decimal CO_SO_TAO { get; set; }
        public DateTime NGAY_TAO { get; set; }
        public int TRANG_THAI { get; set; }
        /// <summary>
        /// An int, not a bool, so any value is storable and 0 is the default.
        /// </summary>
        public int IS_ACTIVE { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string NOI_DUNG_EN { get; set; }
        public DateTime? THOI_GIAN_GUI { get; set; }
        public string NGAY_GUI { get; set; }
        public string GIO_GUI { get; set; }
        public DateTime NGAY_DU_DINH_TIEM { get; set; }
        public decimal DANH_SACH_TRE_TIEM_ID { get; set; }
    }
}
