using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Tham so bao cao
    /// </summary>
    public class BaoCaoSearchParamBO
    {
        /// <summary>
        /// CAP_ID
        /// </summary>
        public int CAP_ID { get; set; }
        /// <summary>
        /// VUNG_MIEN_ID
        /// </summary>
        public int VUNG_MIEN_ID { get; set; }
        /// <summary>
        /// TINH_ID
        /// </summary>
        public int TINH_ID { get; set; }
        /// <summary>
        /// HUYEN_ID
        /// </summary>
        public int HUYEN_ID { get; set; }
        /// <summary>
        /// CO_SO_ID
        /// </summary>
        public int CO_SO_ID { get; set; }
        /// <summary>
        /// Thang bao cao
        /// </summary>
        public string THANG_BAO_CAO { get; set; }
        /// <summary>
        /// Thang
        /// </summary>
        public int THANG { get; set; }
        /// <summary>
        /// Nam
        /// </summary>
        public int NAM { get; set; }
        public List<BenhTruyenNhiemSaveBO> LIST_BENH_SAVE { get; set; }
        public List<BC_TCMR04_TIEM_UV_BO> LIST_UVSS_SAVE { get; set; }
    }
}
