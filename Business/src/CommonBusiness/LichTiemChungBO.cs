/*
 * Holds one row of summary values as plain auto-properties with no logic. Names and the date are
 * strings, so no date format is checked here, and the Int32 counts read 0 when a source leaves
 * them unset.
 */
using System;

namespace Business.CommonBusiness
{
    public class LichTiemChungBO
    {
        public String TEN_TINH { get; set; }
        public String TEN_HUYEN { get; set; }
        public String TEN_XA { get; set; }
        public String NGAY_TIEM_CHUNG { get; set; }
        public Int32 SO_NGAY_TIEM { get; set; }
        public String LOAI_KE_HOACH { get; set; }
        public Int32 TONG_SO_DOI_TUONG { get; set; }
        public Int32 SO_DOI_TUONG_DA_DKDV { get; set; }
        public Int32 SO_DOI_TUONG_CHUA_DKDV { get; set; }
        public Int32 SO_DOI_TUONG_DA_NHAN_SMS { get; set; }
        public Int32 SO_DOI_TUONG_CHUA_NHAN_SMS { get; set; }
    }
}
