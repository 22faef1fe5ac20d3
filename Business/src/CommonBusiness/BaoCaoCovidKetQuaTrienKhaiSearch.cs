using DAL;
using DAL.Mongo;
using MongoDB.Driver;
namespace Business.CommonBusiness
{
    /// <summary>
    /// Tham so tim kiem bao cao ket qua trien khai
    /// </summary>
    public class BaoCaoCovidKetQuaTrienKhaiSearch : DataTableAjaxPostModels
    {
        /// <summary>
        /// CAP_ID
        /// </summary>
        public int CAP_ID { get; set; }
        /// <summary>
        /// Vùng miền
        /// </summary>
        public int? VUNG_MIEN_ID { get; set; }
        /// <summary>
        /// Tỉnh
        /// </summary>
        public int? TINH_ID { get; set; }
        /// <summary>
        /// Huyện
        /// </summary>
        public int? HUYEN_ID { get; set; }
        /// <summary>
        /// Xã
        /// </summary>
        public int? XA_ID { get; set; }
        /// <summary>
        /// Từ ngày
        /// </summary>
        public string TU_NGAY { get; set; }
        /// <summary>
        /// Đến ngày
        /// </summary>
        public string DEN_NGAY { get; set; }
        /// <summary>
        /// Vacxin
        /// </summary>
        public int? VACXIN { get; set; }
        /// <summary>
        /// Mũi tiêm
        /// </summary>
        public int? MUI_TIEM { get; set; }
    }
}
