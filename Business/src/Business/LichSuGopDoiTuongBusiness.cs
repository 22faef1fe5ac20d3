/*
 * Business wrapper for LICH_SU_GOP_DOI_TUONG records that adds only constructors. Each one stores
 * a LichSuGopDoiTuongRepository over either the supplied context or the context the base builds
 * from a connection string.
 */
using DAL;
using DAL.Repository;
using Model.TCMR;

namespace Business.Business
{
    public class LichSuGopDoiTuongBusiness : GenericBussiness<LICH_SU_GOP_DOI_TUONG>
    {
        public LichSuGopDoiTuongBusiness(Entities context = null)
            : base((Entities)null)
        {
            this.repository = new LichSuGopDoiTuongRepository(context);
        }

        public LichSuGopDoiTuongBusiness(string connectionString)
            : base(connectionString)
        {
            this.repository = new LichSuGopDoiTuongRepository(this.context);
        }
    }
}
