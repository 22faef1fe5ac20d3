using DAL;
using DAL.Mongo;
using MongoDB.Driver;
namespace Business.CommonBusiness
{
    /// <summary>
    /// Tham so tim kiem bao cao phan ung sau tiem
    /// </summary>
    public class BaoCaoCovidPhanUngSauTiemSearch : DataTableAjaxPostModels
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
        /// Vác xin
        /// </summary>
        public int? VACXIN { get; set; }
        /// <summary>
        /// Đối tượng tiêm chủng
        /// </summary>
        public int? DOI_TUONG_TIEM_CHUNG { get; set; }
    }
}
