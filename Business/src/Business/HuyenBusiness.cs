using System.Collections.Generic;
using System.Linq;
using Business.CommonBusiness;
using Model.TCMR;

namespace Business.Business
{
    /// <summary>
    /// Reads districts; only live rows (IS_ACTIVE 0) are returned.
    /// </summary>
    public class HuyenBusiness : GenericBussiness<HUYEN>
    {
        public HuyenBusiness(Entities context = null) : base(context)
        {
        }

        public List<HUYEN> GetAllHuyen()
        {
            return All.Where(h => h.IS_ACTIVE == Constants.ACTIVE).ToList();
        }

        /// <summary>
        /// Null when the id is null, unknown or deleted.
        /// </summary>
        public HUYEN GetHuyenById(int? huyenId)
        {
            return All.FirstOrDefault(h => h.HUYEN_ID == huyenId && h.IS_ACTIVE == Constants.ACTIVE);
        }

        public HUYEN GetHuyenByGSOID(string gsoId)
        {
            return All.FirstOrDefault(h => h.GSO_ID == gsoId && h.IS_ACTIVE == Constants.ACTIVE);
        }

        public List<HUYEN> GetHuyenByTinhId(int tinhId)
        {
            return All.Where(h => h.TINH_ID == tinhId && h.IS_ACTIVE == Constants.ACTIVE).OrderBy(h => h.THU_TU).ThenBy(h => h.TENHUYEN).ToList();
        }

        /// <summary>
        /// -1 lists the districts of every province.
        /// </summary>
        public List<HuyenBO> GetSimpleHuyenByTinhId(int tinhId)
        {
            return All.Where(h => (tinhId == -1 || h.TINH_ID == tinhId) && h.IS_ACTIVE == Constants.ACTIVE)
                .Select(h => new HuyenBO { HUYEN_ID = h.HUYEN_ID, TINH_ID = h.TINH_ID, TEN_HUYEN = h.TENHUYEN }).ToList();
        }

        /// <summary>
        /// An empty string when the district is unknown or deleted.
        /// </summary>
        public string GetTenHuyenByHuyenID(int? huyenId)
        {
            return GetHuyenById(huyenId)?.TENHUYEN ?? string.Empty;
        }
    }
}
