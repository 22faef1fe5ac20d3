using System.Collections.Generic;
using System.Linq;
using Business.CommonBusiness.NiisBO;
using Business.CommonHelper;
using Model.TCMR;

namespace Business.Business.NiisBusiness
{
    /// <summary>
    /// The vaccine catalogue as the API returns it.
    /// </summary>
    public class NiisVacxinBusiness : GenericBussiness<VACXIN_2>
    {
        public NiisVacxinBusiness(Entities context = null) : base(context)
        {
        }

        /// <summary>
        /// Live vaccines ordered by name; TEN_KHONG_DAU is the name in lower case without
        /// diacritics.
        /// </summary>
        public List<VacxinBO> GetDsVacxin()
        {
            return All.Where(x => x.IS_ACTIVE == Constants.ACTIVE).OrderBy(x => x.TEN_VACXIN).ToList()
                .Select(x => new VacxinBO
                {
                    VACXIN_ID = x.VACXIN_ID,
                    TEN_VACXIN = x.TEN_VACXIN,
                    KHANG_NGUYEN = x.KHANG_NGUYEN,
                    TCMR = x.TCMR,
                    TEN_KHONG_DAU = CommonConvert.ConvertToUnSign((x.TEN_VACXIN ?? "").ToLower())
                }).ToList();
        }
    }
}
