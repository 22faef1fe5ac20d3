using DAL;
using DAL.Mongo;
using MongoDB.Driver;

namespace Business.CommonBusiness
{
    /// <summary>
    /// So doi tuong tiem theo vacxin
    /// </summary>
    public class BaoCaoSoDTTiemVacxin
    {
        public int VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public int SoDoiTuongTiem { get; set; }
        public int STT { get; set; }
    }

    /// <summary>
    /// So doi tuong tiem theo khang nguyen
    /// </summary>
    public class BaoCaoKhangNguyen
    {
        public int KHANGNGUYEN_ID { get; set; }
        public string TENKHANGNGUYEN { get; set; }
        public int SoDoiTuongTiem { get; set; }
        public int THU_TU_HIEN_THI { get; set; }
    }
}
