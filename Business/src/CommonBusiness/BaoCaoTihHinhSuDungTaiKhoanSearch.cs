using DAL;
using DAL.Mongo;
using MongoDB.Driver;
namespace Business.CommonBusiness
{
    /// <summary>
    /// Tham so tim kiem bao cao tinh hinh su dung tai khoan
    /// </summary>
    public class BaoCaoTihHinhSuDungTaiKhoanSearch : DataTableAjaxPostModels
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
        public int GIAO_DOAN { get; set; }
        public int THANG_QUY { get; set; }
        public int NAM { get; set; }
        public string TU_NGAY { get; set; }
        public string DEN_NGAY { get; set; }
        public int LOAI_CO_SO { get; set; }

    }
}
