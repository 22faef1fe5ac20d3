using System.Linq;
using Model.TCMR;

namespace Business.Business.NiisBusiness
{
    /// <summary>
    /// The stock settings looked up by facility, as the stock screens ask for them.
    /// </summary>
    public static class CauHinhKhoExtensions
    {
        /// <summary>
        /// The live settings of the facility's live warehouse (KHO.CO_SO_QUAN_LY); null when the
        /// facility has none.
        /// </summary>
        public static CAU_HINH_KHO GetCauHinhKhoByCoSoID(this CauHinhKhoBusiness cauHinhKhoBusiness, decimal coSoId)
        {
            var context = cauHinhKhoBusiness.context;
            return (from k in context.KHO
                    from ch in context.CAU_HINH_KHO
                    where ch.KHO_ID == k.KHO_ID && k.CO_SO_QUAN_LY == coSoId && k.IS_ACTIVE == Constants.ACTIVE && ch.IS_ACTIVE == Constants.ACTIVE
                    select ch).FirstOrDefault();
        }
    }
}
