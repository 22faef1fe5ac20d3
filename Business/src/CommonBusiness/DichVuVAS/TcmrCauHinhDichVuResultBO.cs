/*
 * Same fields as TcmrCauHinhDichVuBO, plus the TEN_DICH_VU and MA_DICH_VU strings next to
 * DICH_VU_ID.
 */
namespace Business.CommonBusiness.DichVuVAS
{
    public class TcmrCauHinhDichVuResultBO
    {
        public decimal TCMR_CAU_HINH_DICH_VU_ID { get; set; }
        public decimal DIA_PHUONG_ID { get; set; }
        public short CAP { get; set; }
        public decimal DICH_VU_ID { get; set; }
        public string TEN_DICH_VU { get; set; }
        public string MA_DICH_VU { get; set; }
    }
}
