/*
 * Searches active vaccines by name or trade name and returns each with its service type and the
 * names and ids of its active antigens, found through the vaccine-antigen link table.
 */
using Business.CommonBusiness;
using Model.TCMR;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    public partial class VacXin2Business : GenericBussiness<VACXIN_2>
    {
        public List<Vacxin2BO> SearchVacxin2(string keyword)
        {
            // Only the stored names are lowercased, so the keyword must already be lowercase to
            // match. Both antigen lists use the same join, and each needs the link row and the
            // antigen to be active.
            var query = context.VACXIN_2.Where(vx => vx.IS_ACTIVE == COMMON.LAYDULIEU && (vx.TEN_VACXIN.ToLower().Contains(keyword) || vx.TEN_THUONG_MAI.ToLower().Contains(keyword)))
            .Select(vx => new Vacxin2BO
            {
                VACXIN_ID = vx.VACXIN_ID,
                TEN_VACXIN = vx.TEN_VACXIN,
                TEN_THUONG_MAI = vx.TEN_THUONG_MAI,
                LOAI_DICH_VU = vx.TCMR,
                KHANG_NGUYEN = from vk in context.VACXIN_KHANG_NGUYEN
                               from kn in context.KHANGNGUYEN.Where(kn1 => kn1.IS_ACTIVE == COMMON.LAYDULIEU && kn1.KHANGNGUYEN_ID == vk.KHANG_NGUYEN_ID)
                               where vk.IS_ACTIVE == COMMON.LAYDULIEU && vk.VACXIN_ID == vx.VACXIN_ID
                               select kn.TENKHANGNGUYEN,
                KHANG_NGUYEN_ID = from vk in context.VACXIN_KHANG_NGUYEN
                                  from kn in context.KHANGNGUYEN.Where(kn1 => kn1.IS_ACTIVE == COMMON.LAYDULIEU && kn1.KHANGNGUYEN_ID == vk.KHANG_NGUYEN_ID)
                                  where vk.IS_ACTIVE == COMMON.LAYDULIEU && vk.VACXIN_ID == vx.VACXIN_ID
                                  select kn.KHANGNGUYEN_ID
            });
            // The query runs against the database only here, and no match yields an empty list.
            return query.ToList();
        }
    }
}
