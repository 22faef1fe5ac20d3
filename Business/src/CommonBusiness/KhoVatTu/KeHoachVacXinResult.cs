/*
 * Holds three shapes for one record type. KeHoachVacXinResult is a flat row of names, ids, a
 * quantity and int flags. KeHoachVacXin holds header values with nullable DIA_PHUONG_ID and
 * CO_SO_ID. KeHoachVacXinChiTiet holds one detail line, which points to its header through
 * KE_HOACH_VAC_XIN_ID.
 */
using Business.DTO;

namespace Business.CommonBusiness.KhoVatTu
{
    public class KeHoachVacXinResult
    {
        public string TEN_DIA_PHUONG { get; set; }
        public decimal DIA_PHUONG_ID { get; set; }
        public string TEN_VAT_TU { get; set; }
        public decimal VAT_TU_ID { get; set; }
        public decimal KE_HOACH_VAC_XIN_ID { get; set; }
        public decimal SO_LUONG { get; set; }
        /// <summary>
        /// CAP_DUOI, DU_LIEU_CU and TRANG_THAI are plain ints that read 0 when unset. Their allowed
        /// values are not set in this class.
        /// </summary>
        public int CAP_DUOI { get; set; }
        public int DU_LIEU_CU { get; set; }
        public int TRANG_THAI { get; set; }
        public string GHI_CHU { get; set; }
        public string GHI_CHU_CT { get; set; }
    }

    public class KeHoachVacXin
    {
        /// <summary>
        /// Both location ids are nullable, so a header can carry either one, both or neither.
        /// </summary>
        public decimal? DIA_PHUONG_ID { get; set; }
        public int NAM { get; set; }
        public decimal? CO_SO_ID { get; set; }
        public decimal NGUOI_TAO { get; set; }
        public decimal NGUOI_SUA { get; set; }
        public string LY_DO_TU_CHOI { get; set; }
       

    }

    public class KeHoachVacXinChiTiet
    {
        public decimal KE_HOACH_VAC_XIN_CHI_TIET_ID { get; set; }
        /// <summary>
        /// This is the header id repeated on each detail line.
        /// </summary>
        public decimal KE_HOACH_VAC_XIN_ID { get; set; }
        public decimal VAT_TU_ID { get; set; }
        /// <summary>
        /// The proposed and approved quantities are separate decimals with no check between them.
        /// </summary>
        public decimal SO_LUONG_DE_XUAT { get; set; }
        public decimal SO_LUONG_PHE_DUYET { get; set; }
        public decimal NGUOI_TAO { get; set; }
        public decimal NGUOI_SUA { get; set; }
        public string GHI_CHU { get; set; }
    }
}
