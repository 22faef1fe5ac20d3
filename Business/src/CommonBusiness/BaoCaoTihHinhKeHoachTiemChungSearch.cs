using DAL;
using DAL.Mongo;
using MongoDB.Driver;
namespace Business.CommonBusiness
{
    /// <summary>
    /// Tham so tim kiem bao cao ke hoach tiem chung
    /// </summary>
    public class BaoCaoTihHinhKeHoachTiemChungSearch : DataTableAjaxPostModels
    {
        /// <summary>
        /// Khu vực
        /// </summary>
        public int? KHU_VUC { get; set; }
        /// <summary>
        /// Tỉnh
        /// </summary>
        public int? TINH { get; set; }
        /// <summary>
        /// Huyện
        /// </summary>
        public int? HUYEN { get; set; }
        /// <summary>
        /// Xã
        /// </summary>
        public int? XA { get; set; }
        public int LOAI_BAO_CAO { get; set; }
        public int LOAI_KE_HOACH { get; set; }
        public int TINH_TRANG { get; set; }
        public string TU_NGAY { get; set; }
        public string DEN_NGAY { get; set; }

    }
}
