/*
 * Gives TCMR_TYPE records the shared generic business operations by building a generic repository
 * over the supplied context, which defaults to null.
 */
using DAL.Repository;
using Model.TCMR;
using System.Linq.Expressions;

namespace Business.Business
{
    public class TCMRTypeBusiness : GenericBussiness<TCMR_TYPE>
    {
        public TCMRTypeBusiness(Entities context = null)
        {
            repository = new GenericRepository<TCMR_TYPE>(context);
        }
    }
}
