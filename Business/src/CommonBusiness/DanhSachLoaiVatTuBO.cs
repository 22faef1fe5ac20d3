/*
 * Eight auto-properties with no logic. Only LOAI_VAT_TU_ID is non-nullable and reads 0 when unset;
 * the short?, decimal? and DateTime? fields read null.
 */
using System;

namespace Business.CommonBusiness
{
    public class DanhSachLoaiVatTuBO
    {
        public short? IS_ACTIVE { get; set; }
        public decimal LOAI_VAT_TU_ID { get; set; }
        public string MA_LOAI_VAT_TU { get; set; }
        public DateTime? NGAY_SUA { get; set; }
        public DateTime? NGAY_TAO { get; set; }
        public decimal? NGUOI_SUA { get; set; }
        public decimal? NGUOI_TAO { get; set; }
        public string TEN_LOAI_TU { get; set; }
    }
}
