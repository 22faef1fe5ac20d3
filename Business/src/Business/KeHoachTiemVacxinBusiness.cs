using Model.TCMR;
using System.Linq;

namespace Business.Business
{
    /// <summary>
    /// Vaccines of a vaccination plan (KE_HOACH_TIEM_VACXIN). Written from its caller, which asks
    /// whether a plan already lists a vaccine before adding it.
    /// </summary>
    public class KeHoachTiemVacxinBusiness : GenericBussiness<KE_HOACH_TIEM_VACXIN>
    {
        public KeHoachTiemVacxinBusiness(Entities context = null) : base(context)
        {
        }

        /// <summary>
        /// The live row of the plan for the vaccine, or null.
        /// </summary>
        public KE_HOACH_TIEM_VACXIN GetByKeHoachTiemVaVacXin(decimal keHoachTiemId, int vacxinId)
        {
            return All.Where(o => o.KE_HOACH_TIEM_ID == keHoachTiemId && o.VACXIN_ID == vacxinId && o.IS_ACTIVE == Constants.ACTIVE).FirstOrDefault();
        }
    }
}
