/*
 * Shares its name with DichVuTinNhan.LogTinNhanBO but has different fields, so code that imports
 * both namespaces must qualify it. LOAI_TIN_NHAN is an int here, not an Int16.
 */
using System;

namespace Business.CommonBusiness.DichVuVAS.TinNhan
{
    public class LogTinNhanBO
    {
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public DateTime NGAY_SINH { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public DateTime THOI_GIAN_GUI { get; set; }
        public string NOI_DUNG { get; set; }
        public int LOAI_TIN_NHAN { get; set; }
        public decimal LOG_TIN_NHAN_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
    }
}
