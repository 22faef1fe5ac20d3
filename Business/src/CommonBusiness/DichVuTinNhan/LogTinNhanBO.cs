/*
 * Plain record. MOBILE_NETWORK and DICH_VU_DANG_KY_ID are nullable, and NGAY_GUI and GIO_GUI are
 * unformatted strings kept beside the DateTime THOI_GIAN_GUI.
 */
using System;

namespace Business.CommonBusiness.DichVuTinNhan
{
    public class LogTinNhanBO
    {
        public decimal LOG_TIN_NHAN_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public DateTime THOI_GIAN_GUI { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string NOI_DUNG { get; set; }
        public Int16 LOAI_TIN_NHAN { get; set; }
        public decimal? DICH_VU_DANG_KY_ID { get; set; }
        public Int16? MOBILE_NETWORK { get; set; }
        public string NGAY_GUI { get; set; }
        public string GIO_GUI { get; set; }
    }
}
