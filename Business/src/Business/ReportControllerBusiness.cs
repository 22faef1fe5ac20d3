/*
 * Wraps REPORT_CONTROLLER in the generic business base, building its repository on the passed
 * context, which defaults to null.
 */
using DAL.Repository;
using Model.TCMR;
using DAL;
using Dapper;
using DAL.Mongo;

namespace Business.Business
{
    public class ReportControllerBusiness : GenericBussiness<REPORT_CONTROLLER>
    {
        public ReportControllerBusiness(Model.TCMR.Entities context = null) : base((Model.TCMR.Entities)null)
        {
            repository = new GenericRepository<REPORT_CONTROLLER>(context);
        }

    }
}
