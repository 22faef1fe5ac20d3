using Model.TCMR;

namespace Business.DTO
{
    /// <summary>
    /// Summary shape for vaccine lists. The list queries fill only VACXIN_ID, TEN_VACXIN and TCMR,
    /// so every other member stays null there.
    /// </summary>
    public class VacxinDTO
    {
        public decimal VACXIN_ID { get; set; }

        public string TEN_VACXIN { get; set; }
        public string TEN_VACXIN_ENG { get; set; }

        public short? TCMR { get; set; }// là vacxin tiêm chủng mở rộng

        public decimal? NHOM_DOITUONG_ID { get; set; }

        public string MA_PHUGIA { get; set; }// gửi phiếu phụ gia trước khi nhập loại vacxin này.

        public VACXIN_2 VACXIN { get; set; }

        public string DC_BQ { get; set; } // dùng để in ra phiếu màu xanh

        public string CACH_PHA { get; set; }
    }
}
