using Model.TCMR;
using System.Linq;

namespace Business.Business
{
    /// <summary>
    /// Intake records (TIEP_DON) of a vaccination plan. Written from its callers: the plan and
    /// eHealth jobs save intakes and ask whether a subject already went through intake.
    /// </summary>
    public class TiepDonBusiness : GenericBussiness<TIEP_DON>
    {
        public TiepDonBusiness(Entities context = null) : base(context)
        {
        }

        /// <summary>
        /// An id of 0 inserts a new intake, any other id updates it; returns the id after saving.
        /// </summary>
        public decimal Save(TIEP_DON tiepDon)
        {
            if (tiepDon.TIEP_DON_ID == 0)
            {
                repository.Insert(tiepDon);
            }
            else
            {
                repository.Update(tiepDon);
            }
            repository.Save();
            return tiepDon.TIEP_DON_ID;
        }

        /// <summary>
        /// The active intake of this subject in this plan, or null when there is none.
        /// </summary>
        public TIEP_DON KiemTraDoiTuongDaTiepDon(decimal KeHoachTiemID, decimal DoiTuongID)
        {
            return this.All.Where(o => o.KE_HOACH_TIEM_ID == KeHoachTiemID && o.DOI_TUONG_ID == DoiTuongID && o.IS_ACTIVE == 0).FirstOrDefault();
        }
    }
}
