using System.Linq;
using Model.TCMR;

namespace Business.Business
{
    /// <summary>
    /// Suppliers (NHA_CUNG_CAP) looked up by id.
    /// </summary>
    public class NhaCungCapNewBusiness : GenericBussiness<NHA_CUNG_CAP>
    {
        public NhaCungCapNewBusiness(Entities context = null) : base(context)
        {
        }

        /// <summary>
        /// Null when the supplier is unknown or deleted.
        /// </summary>
        public NHA_CUNG_CAP GetByNhaCungCapID(decimal nhaCungCapId)
        {
            return All.FirstOrDefault(x => x.NHA_CUNG_CAP_ID == nhaCungCapId && x.IS_ACTIVE == Constants.ACTIVE);
        }
    }
}
