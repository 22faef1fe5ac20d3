namespace Model.TCMR
{
    using System.Collections.Generic;
    using EnumHelper = Model.EnumHelper;
    using Model.EMR;

    public partial class VACXIN_2
    {
        public decimal VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public string TEN_TAT { get; set; }
        public string MA_UTOMF { get; set; }
        public string TEN_TACDONG_PHU { get; set; }
        public string NHA_SANXUAT { get; set; }

        /// <summary>
        /// The list queries sort on this value first and copy it into VacxinDTO.TCMR.
        /// </summary>
        public short? TCMR { get; set; }// ptiện show vaxin TCMR hay vaxin dịch vụ. cx là chương trình tiêm chủng
        public string DC_NHAPVE { get; set; }
        public string MA_THAUSO { get; set; }
        public short? IS_AUTHENTIC { get; set; }// Có phải vaxin chính hãng ko
        public string AUTHENTIC_INFO { get; set; }
        public string DC_BQ { get; set; }
        public string TEN_VACXIN_ENG { get; set; }
        /// <summary>
        /// The list queries treat 0 as active, so null or any other value hides the vaccine.
        /// </summary>
        public short? IS_ACTIVE { get; set; }
        public string MA_TUONG_TAC_THUOC { get; set; }
        public decimal? NHOM_DOITUONG_ID { get; set; }
        /// <summary>
        /// Only the value 1 marks a COVID-19 vaccine for Covid_GetAllVacxinDTO. Null and all other
        /// values count as not COVID.
        /// </summary>
        public decimal? COVID { get; set; }
        public string MA_PHUGIA { get; set; }// gửi phiếu phụ gia trước khi nhập loại vacxin này.

        public virtual IList<VACXIN_OBJECTTYPE> objecttype { get; set; }
        public virtual IList<VACXIN_KHOA> ListVACXIN_KHOA { get; set; }
        public virtual IList<VACXIN_NHOMBENH> ListVACXIN_NHOMBENH { get; set; }
        public string COMBINATION { get; set; }
        public string TCHC_VNVX_CODE { get; set; }
        public string TCHC_VNVX_NAME { get; set; }
    }
}
