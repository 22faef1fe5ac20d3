using DAL.Repository;
using Model;
using Model.TCMR;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    /// <summary>
    /// Reads job titles.
    /// </summary>
    public class ChucVuBusiness : GenericBussiness<CHUC_VU>
    {
        public ChucVuBusiness(Entities context = null)
            : base(null)
        {
            repository = new ChucVuRepository(this.context);
        }
        /// <summary>
        /// Lay tat ca chuc vu
        /// </summary>
        /// <returns></returns>
        public List<CHUC_VU> GetAllChucVu()
        {
            // Only titles whose IS_ACTIVE equals Constants.IS_ACTIVE are returned; the list is empty,
            // never null, when none match.
            var listData = context.CHUC_VU.Where(c => c.IS_ACTIVE == Constants.IS_ACTIVE).ToList();
            return listData.ToList();
        }
    }
}
