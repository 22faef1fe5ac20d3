using DAL;
using DAL.Mongo;
using MongoDB.Driver;
namespace Business.CommonBusiness
{
    /// <summary>
    /// Tham so tim kiem bao cao theo doi tien do phan hoi
    /// </summary>
    public class BaoCaoCovidTheoDoiTienDoPhanHoiSearch : DataTableAjaxPostModels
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
        /// Kỳ báo cáo
        /// 1. Hàng ngày
        /// 2. Tháng
        /// 3. Quý
        /// </summary>
        public int KY_BAO_CAO { get; set; }
        /// <summary>
        /// Năm
        /// </summary>
        public int? NAM { get; set; }
        /// <summary>
        /// Từ tháng/Quý
        /// </summary>
        public int? THANG_QUY { get; set; }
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
        public int MUI_TIEM { get; set; }
        /// <summary>
        /// Cơ sở y tế
        /// </summary>
        public int? CO_SO_Y_TE { get; set; }

    }
}
