using Business.CommonBusiness.DichVuVAS;

namespace Business.CommonBusiness.DichVuTCDV
{
    /// <summary>
    /// Links one service to one locality at a given CAP level (TCDV_CAU_HINH_DICH_VU).
    /// </summary>
    public class TcdvCauHinhDichVuBO
    {
        public decimal Tcdv_CAU_HINH_DICH_VU_ID { get; set; }
        public decimal DIA_PHUONG_ID { get; set; }
        public short CAP { get; set; }
        public decimal DICH_VU_ID { get; set; }
    }
    /// <summary>
    /// A stored link row plus the service name and code for display.
    /// </summary>
    public class TcdvCauHinhDichVuResultBO : TcdvCauHinhDichVuBO
    {
        public string TEN_DICH_VU { get; set; }
        public string MA_DICH_VU { get; set; }
    }
    /// <summary>
    /// The TCDV settings take the same add request, search input and search row as the TCMR ones.
    /// </summary>
    public class TcdvCauHinhDichVuAddBO : TcmrCauHinhDichVuAddBO { }
    public class GetTcdvCauHinhDichVuInput : GetTcmrCauHinhDichVuInput { }
    public class GetTcdvCauHinhDichVuOutput : GetTcmrCauHinhDichVuOutput { }
}
