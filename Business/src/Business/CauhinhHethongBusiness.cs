/*
 * Binds the generic business base to CAUHINH_HETHONG through a CauhinhHethongRepository sharing
 * the supplied context.
 */
using Model.TCMR;
using DAL.Repository;

namespace Business.Business
{
    public class CauhinhHethongBusiness : GenericBussiness<Model.TCMR.CAUHINH_HETHONG>
    {

        public CauhinhHethongBusiness(Model.TCMR.Entities context = null)
            : base(context)
        {
            repository = new CauhinhHethongRepository(context);
        }
    }
}
