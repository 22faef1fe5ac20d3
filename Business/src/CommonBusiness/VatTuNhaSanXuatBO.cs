/*
 * Holds one NHA_SAN_XUAT entry for a VAT_TU item: its ids, packaging text, both DON_VI_TINH codes
 * and SO_LUONG_QUY_DOI. The nullable numbers stay null when absent.
 */
namespace Business.CommonBusiness
{
    public class VatTuNhaSanXuatBO
    {
        public string TEN_NHA_SAN_XUAT { get; set; }
        public decimal? NHA_SAN_XUAT_ID { get; set; }
        public decimal? VAT_TU_NHA_SAN_XUAT_ID { get; set; }
        public int? SO_LUONG_QUY_DOI { get; set; }
        public string QUY_CACH_DONG_GOI { get; set; }
        public short? DON_VI_TINH { get; set; }
        public short? DON_VI_TINH_QUY_DOI { get; set; }
        public string MO_TA { get; set; }
        public string MO_TA_DON_VI_QUY_DOI { get; set; }

    }
}
