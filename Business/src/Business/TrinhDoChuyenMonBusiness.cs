using System.Collections.Generic;
using System.Linq;
using Business.CommonHelper;
using Model.TCMR;

namespace Business.Business
{
    public class TrinhDoChuyenMonBusiness : GenericBussiness<TRINH_DO_CHUYEN_MON>
    {
        public TrinhDoChuyenMonBusiness(Entities context = null)
            : base(context)
        {
        }

        /// <summary>
        /// Lay tat ca trinh do chuyen mon dang hoat dong
        /// </summary>
        public List<TRINH_DO_CHUYEN_MON> GetAllTrinhDoChuyenMon()
        {
            return context.TRINH_DO_CHUYEN_MON.Where(c => c.IS_ACTIVE == Constant.CommonConstant.STATUS_ACTIVE).ToList();
        }
    }
}
