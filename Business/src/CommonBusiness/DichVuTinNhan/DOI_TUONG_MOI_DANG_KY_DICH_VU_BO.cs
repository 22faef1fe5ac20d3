/*
 * Groups string codes and message texts with non-nullable decimal ids. An id that is never
 * assigned reads zero rather than null.
 */
namespace Business.CommonBusiness.DichVuTinNhan
{
    public class DOI_TUONG_MOI_DANG_KY_DICH_VU_BO
    {
        public decimal DOI_TUONG_2_ID { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string MA_DANG_KY_DICH_VU { get; set; }
        public string NOI_DUNG_MA_HOA { get; set; }
        public string NOI_DUNG_TIN_NHAN { get; set; }
        public decimal TINH_ID { get; set; }
        public decimal HUYEN_ID { get; set; }
        public decimal XA_ID { get; set; }
    }
}
