/*
 * Loads every VACXIN_2 row whose IS_ACTIVE is 0 into a Vacxin2BO, attaching the names and ids of
 * its linked antigens found through the VACXIN_KHANG_NGUYEN link table.
 */
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using Model;
using System.Data.Entity;
using Business.CommonBusiness;
using System.Data.SqlClient;
using System.Data;
using System.Linq.Expressions;

namespace Business.Business
{
    public partial class VacXin2Business : GenericBussiness<VACXIN_2>
    {
        /// <summary>
        /// The whole projection runs as one query when ToList is called. A vaccine with no
        /// qualifying links is still returned, with empty KHANG_NGUYEN and KHANG_NGUYEN_ID
        /// sequences.
        /// </summary>
        public List<Vacxin2BO> GetAllVacxin()
        {
            // Both subqueries repeat the same join and filters, so a link counts only when both
            // the link row and the antigen row have IS_ACTIVE equal to 0.
            var vaccines = context.VACXIN_2.Where(vx => vx.IS_ACTIVE == 0)
                .Select(v => new Vacxin2BO
                {
                    VACXIN_ID = v.VACXIN_ID,
                    TEN_VACXIN = v.TEN_VACXIN,
                    TEN_THUONG_MAI = v.TEN_THUONG_MAI,
                    LOAI_DICH_VU = v.TCMR,
                    KHANG_NGUYEN = from vk in context.VACXIN_KHANG_NGUYEN
                                   from kn in context.KHANGNGUYEN.Where(kn1 => kn1.IS_ACTIVE == 0 && kn1.KHANGNGUYEN_ID == vk.KHANG_NGUYEN_ID)
                                   where vk.IS_ACTIVE == 0 && vk.VACXIN_ID == v.VACXIN_ID
                                   select kn.TENKHANGNGUYEN,
                    KHANG_NGUYEN_ID = from vk in context.VACXIN_KHANG_NGUYEN
                                      from kn in context.KHANGNGUYEN.Where(kn1 => kn1.IS_ACTIVE == 0 && kn1.KHANGNGUYEN_ID == vk.KHANG_NGUYEN_ID)
                                      where vk.IS_ACTIVE == 0 && vk.VACXIN_ID == v.VACXIN_ID
                                      select kn.KHANGNGUYEN_ID,
                }).ToList<Vacxin2BO>();
            return vaccines;
        }
    }
}
