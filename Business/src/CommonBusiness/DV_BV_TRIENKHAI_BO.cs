using DAL;
using DAL.Mongo;
using MongoDB.Driver;

namespace Business.CommonBusiness
{
    public class DV_BV_TRIENKHAI_BO
    {
        /// <summary>
        /// TINH
        /// </summary>
        public string TINH { get; set; }
        /// <summary>
        /// TEN_CO_SO
        /// </summary>
        public string TEN_CO_SO { get; set; }
        /// <summary>
        /// SO_DOI_TUONG
        /// </summary>
        public decimal SO_DOI_TUONG { get; set; }
    }
}
