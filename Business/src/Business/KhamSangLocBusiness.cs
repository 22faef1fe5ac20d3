using Model.TCMR;
using System.Linq;

namespace Business.Business
{
    /// <summary>
    /// Screening records (KHAM_SANG_LOC) of a vaccination plan. Written from its callers: the plan
    /// and eHealth classes save screenings and ask whether a subject was already screened.
    /// </summary>
    public class KhamSangLocBusiness : GenericBussiness<KHAM_SANG_LOC>
    {
        public KhamSangLocBusiness(Entities context = null) : base(context)
        {
        }

        /// <summary>
        /// Saves through the base class (a new screening is inserted, any other updated); returns the id.
        /// </summary>
        public new decimal Save(KHAM_SANG_LOC khamSangLoc)
        {
            base.Save(khamSangLoc);
            return khamSangLoc.KHAM_SANG_LOC_ID;
        }

        /// <summary>
        /// The active screening of this subject in this plan, or null when there is none.
        /// </summary>
        public KHAM_SANG_LOC KiemTraDoiTuongDaKhamSangloc(decimal KeHoachTiemID, decimal DoiTuongID)
        {
            return this.All.Where(o => o.KE_HOACH_TIEM_ID == KeHoachTiemID && o.DOI_TUONG_ID == DoiTuongID && o.IS_ACTIVE == Constants.ACTIVE).FirstOrDefault();
        }
    }
}
