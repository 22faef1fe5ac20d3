using Model.TCMR;
using System.Linq;

namespace Business.Business
{
    /// <summary>
    /// Intake records (TIEP_DON) of a vaccination plan. Written from its callers: the plan and
    /// eHealth classes save intakes and ask whether a subject already went through intake.
    /// </summary>
    public class TiepDonBusiness : GenericBussiness<TIEP_DON>
    {
        public TiepDonBusiness(Entities context = null) : base(context)
        {
        }

        /// <summary>
        /// Saves through the base class (a new intake is inserted, any other updated); returns the id.
        /// </summary>
        public new decimal Save(TIEP_DON tiepDon)
        {
            base.Save(tiepDon);
            return tiepDon.TIEP_DON_ID;
        }

        /// <summary>
        /// The active intake of this subject in this plan, or null when there is none.
        /// </summary>
        public TIEP_DON KiemTraDoiTuongDaTiepDon(decimal KeHoachTiemID, decimal DoiTuongID)
        {
            return this.All.Where(o => o.KE_HOACH_TIEM_ID == KeHoachTiemID && o.DOI_TUONG_ID == DoiTuongID && o.IS_ACTIVE == Constants.ACTIVE).FirstOrDefault();
        }
    }
}
