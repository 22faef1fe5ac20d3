using Model.TCMR;

namespace Business.Business
{
    /// <summary>
    /// History rows (LICH_SU_GIAO_DICH) of stock transactions.
    /// </summary>
    public partial class LichSuGiaoDichBusiness : GenericBussiness<LICH_SU_GIAO_DICH>
    {
        public LichSuGiaoDichBusiness(Entities context = null) : base(context)
        {
        }
    }
}
