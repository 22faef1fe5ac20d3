/*
 * One result row. RowNo and LOAI_CO_SO are non-nullable and default to zero. The place and creator
 * ids are nullable, mixing decimal? and int?. Several message-text strings sit side by side with
 * no relation enforced between them.
 */
namespace Business.CommonBusiness.DichVuVAS
{
    public class GetMauTinNhanOutput
    {
        public int RowNo { get; set; }
        public decimal? DAI_LY_ID { get; set; }
        public decimal? CO_SO_ID { get; set; }
        public int LOAI_CO_SO { get; set; }
        public string TEN_CO_SO { get; set; }
        public int? TINH_ID { get; set; }
        public int? HUYEN_ID { get; set; }
        public int? XA_ID { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        /// <summary>
        /// Each NOI_DUNG_* string is independent and may be null.
        /// </summary>
        public string NOI_DUNG { get; set; }
        public string NOI_DUNG_KICH_HOAT { get; set; }
        public string NOI_DUNG_MOI_TIEM { get; set; }
        public string NOI_DUNG_NHAC_LICH { get; set; }
        public string NOI_DUNG_CHUYEN_LICH { get; set; }
        public string NOI_DUNG_HUY_LICH { get; set; }
        public decimal? NGUOI_TAO { get; set; }
        public decimal? NGUOI_SUA { get; set; }
    }
}
