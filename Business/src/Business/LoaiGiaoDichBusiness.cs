/*
 * Looks up LOAI_GIAO_DICH records through the generic business base, whose repository is replaced
 * by a LoaiGiaoDichRepository built on the same optional context.
 */
using DAL.Repository;
using Model.TCMR;
using System.Linq;

namespace Business.Business
{
    public class LoaiGiaoDichBusiness : GenericBussiness<LOAI_GIAO_DICH>
    {
        public LoaiGiaoDichBusiness(Entities context = null)
            : base(context)
        {
            this.repository = new LoaiGiaoDichRepository(context);
        }
        public LOAI_GIAO_DICH getLoaiGiaoDichByMa(string ma)
        {
            // Gives the first row whose code equals ma, or null when none matches.
            return this.All.Where(t => t.MA_LOAI_GIAO_DICH == ma).FirstOrDefault();
        }
    }
}
