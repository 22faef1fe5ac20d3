/*
 * Holds one record of counts as settable properties with no logic. The decimal? counts stay null
 * when unset. NAM and the three int counts default to zero, so a zero there cannot be told apart
 * from a value that was never set.
 */
namespace Business.CommonBusiness
{
    public class BaoCaoSoDoiTuongBO
    {
        /// <summary>
        /// BAO_CAO_ID is a non-nullable decimal, so an id that was never assigned reads as 0.
        /// </summary>
        public decimal BAO_CAO_ID { set; get; }
        public decimal? SO_TRE_DUOI_1T { set; get; }
        public decimal? SO_TRE_18_THANG { set; get; }
        public decimal? SO_DOI_TUONG_TIEM_VNNB_1_2 { set; get; }
        public decimal? SO_DOI_TUONG_TIEM_VNNB_3 { set; get; }
        public decimal? SO_DOI_TUONG_TIEM_THUONG_HAN { set; get; }
        public decimal? SO_DOI_TUONG_TIEM_TA { set; get; }
        public decimal? SO_PHU_NU_CO_THAI { set; get; }
        public decimal? SO_PHU_NU_DO_TUOI_SINH_DE { set; get; }
        public decimal? DAN_SO_TRUNG_BINH { set; get; }
        public decimal? XA_ID { set; get; }
        public decimal? CO_SO_ID { set; get; }
        public string TEN_CO_SO { set; get; }
        public short NAM { set; get; }
        public int SO_TRE_DUOC_BAO_VE_UVSS { set; get; }
        public int SO_TCDD { set; get; }
        public int SO_TIEM_DU_8MUI { set; get; }
    }
}
