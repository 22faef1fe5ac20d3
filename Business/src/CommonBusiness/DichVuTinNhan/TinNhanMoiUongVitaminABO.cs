/*
 * Same layout as TinNhanMoiTiemBO apart from its id, date and list-id names. THOI_GIAN_GUI may
 * stay null, while NGAY_DU_DINH_UONG and NGAY_TAO default to DateTime.MinValue.
 */
using System;

namespace Business.CommonBusiness.DichVuTinNhan
{
    public class TinNhanMoiUongVitaminABO
    {
        public decimal TIN_NHAN_MOI_UONG_VTM_A_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public string NOI_DUNG { get; set; }
        public decimal NGUOI_TAO { get; set; }
        public decimal CO_SO_TAO { get; set; }
        public DateTime NGAY_TAO { get; set; }
        public int TRANG_THAI { get; set; }
        /// <summary>
        /// An int rather than a bool, so values other than 0 and 1 pass through unchecked.
        /// </summary>
        public int IS_ACTIVE { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string NOI_DUNG_EN { get; set; }
        public DateTime? THOI_GIAN_GUI { get; set; }
        public string NGAY_GUI { get; set; }
        public string GIO_GUI { get; set; }
        public DateTime NGAY_DU_DINH_UONG { get; set; }
        public decimal DANH_SACH_DINH_DUONG_ID { get; set; }
    }
}
