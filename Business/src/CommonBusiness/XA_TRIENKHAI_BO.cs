using DAL;
using DAL.Mongo;
using MongoDB.Driver;

namespace Business.CommonBusiness
{
    public class XA_TRIENKHAI_BO
    {
        /// <summary>
        /// TINH
        /// </summary>
        public string TINH { get; set; }
        /// <summary>
        /// HUYEN
        /// </summary>
        public string HUYEN { get; set; }
        /// <summary>
        /// XA
        /// </summary>
        public string XA { get; set; }
    }
}
