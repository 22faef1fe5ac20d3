/*
 * A plain data holder keyed by a decimal DANH_SACH_TRE_DINH_DUONG_ID, with required DOI_TUONG_ID
 * and KE_HOACH_DINH_DUONG_ID links. It also has nullable short codes, nullable decimal ids, and
 * optional NGAY_TAO and NGAY_SUA timestamps. It has no behaviour.
 */
using System;
namespace Business.CommonBusiness
{
    public class DANH_SACH_TRE_DINH_DUONG_BO
    {
        public decimal DANH_SACH_TRE_DINH_DUONG_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public short? IS_ACTIVE { get; set; }
        public decimal KE_HOACH_DINH_DUONG_ID { get; set; }
        public short? LOAI_DOI_TUONG { get; set; }
        public DateTime? NGAY_SUA { get; set; }
        public DateTime? NGAY_TAO { get; set; }
        public decimal? NGUOI_SUA { get; set; }
        public decimal? NGUOI_TAO { get; set; }
        public short? TRANG_THAI { get; set; }
    }
}
