using Model.TCMR;

namespace Business.Business
{
    /// <summary>
    /// Pregnancy history rows (LICH_SU_MANG_THAI) of the subjects.
    /// </summary>
    public class LichSuMangThaiBusiness : GenericBussiness<LICH_SU_MANG_THAI>
    {
        public LichSuMangThaiBusiness(Entities context = null) : base(context)
        {
        }
    }
}
