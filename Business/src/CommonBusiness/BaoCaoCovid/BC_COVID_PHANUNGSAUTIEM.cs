/*
 * One row with a CO_SO_Y_TE label, two total ints and one int count per column. Nothing here sums
 * the column counts into TONG_SO_PHAN_UNG or TONG_SO_DOI_TUONG_PHAN_UNG, and an unset count stays
 * 0.
 */
namespace Business.CommonBusiness.BaoCaoCovid
{
    public class BC_COVID_PHANUNGSAUTIEM
    {
        public string CO_SO_Y_TE { get; set; }
        public int TONG_SO_DOI_TUONG_PHAN_UNG { get; set; }
        public int TONG_SO_PHAN_UNG { get; set; }
        public int DAU_SUNG_TAI_CHO_TIEM { get; set; }
        public int NON_BUON_NON { get; set; }
        public int TIEU_CHAY_DAU_BUNG { get; set; }
        public int SOT_TREN_375_DO_C { get; set; }
        public int DAU_HONG { get; set; }
        public int CHAY_NUOC_MUI_HO { get; set; }
        public int ON_LANH { get; set; }
        public int CHONG_MAT { get; set; }
        public int NOI_HACH { get; set; }
        public int PHAT_BAN_NOI_MAN_NGUA_NGOAI_DA { get; set; }
        public int KHO_THO_THO_KHO_KHE { get; set; }
        public int DAU_DAU { get; set; }
        public int DAU_CO { get; set; }
        public int DAU_KHOP { get; set; }
        public int BON_CHON_KHO_CHIU { get; set; }
        public int CAC_TRIEU_TRUNG_KHAC { get; set; }
    }
}
