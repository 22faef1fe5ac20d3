using Model.TCMR;
using System.Linq;

namespace Business.Business
{
    public partial class DaiLyBusiness
    {
        /// <summary>
        /// The active agent (DAI_LY) of a facility, or null when the facility has none; its
        /// DAI_LY_ID picks the agent's own message templates.
        /// </summary>
        public DAI_LY GetDaiLyByCoSoID(decimal? coSoId)
        {
            return All.Where(o => o.CO_SO_ID == coSoId && o.IS_ACTIVE == Constants.ACTIVE).FirstOrDefault();
        }
    }
}
