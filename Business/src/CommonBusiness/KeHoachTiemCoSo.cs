namespace Business.CommonBusiness
{
    using Newtonsoft.Json;

    /// <summary>
    /// Ties a vaccination plan to a commune and facility along with its creator.
    /// </summary>
    public class KeHoachTiemCoSo
    {
        public decimal KE_HOACH_TIEM_ID { get; set; }
        public int XA_ID { get; set; }
        public decimal CO_SO_ID { get; set; }
        public decimal NGUOI_TAO { get; set; }
    }

    /// <summary>
    /// BO chứa trạng thái kế hoạch tại cơ sở để trả về cho winport
    /// </summary>
    public class Trangthaikehoach
    {
        public int Done { get; set; }
    }
}
