/*
 * Reads active vaccine rows, meaning those with IS_ACTIVE equal to 0, from the shared context and
 * returns them as lightweight VacxinDTO lists sorted by TCMR and then by name. The COVID variant
 * applies the same projection and order but also filters on the COVID column.
 */
using Business.DTO;
using Model.TCMR;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace Business.Business
{
    public partial class VacXin2Business : GenericBussiness<VACXIN_2>
    {
        /// <summary>
        /// Only VACXIN_ID, TEN_VACXIN and TCMR are filled, so the other DTO properties keep their
        /// defaults.
        /// </summary>
        public List<VacxinDTO> GetAllVacxinDTO()
        {
            return context.VACXIN_2.Where(vx => vx.IS_ACTIVE == 0)
                                   .OrderBy(vx => vx.TCMR)
                                   .ThenBy(vx => vx.TEN_VACXIN)
                                   .Select(vx => new VacxinDTO 
                                   { 
                                       VACXIN_ID = vx.VACXIN_ID, 
                                       TEN_VACXIN = vx.TEN_VACXIN,
                                       TCMR = vx.TCMR 
                                   })
                                   .OrderBy(v => v.TCMR)
                                   .ThenBy(v => v.TEN_VACXIN)
                                   .ToList();
        }
         public List<VacxinDTO> Covid_GetAllVacxinDTO()
        {
            // A vaccine with COVID 1 is dropped, while COVID 0, 2 or null is kept because of the
            // explicit null branch.
            return context.VACXIN_2.Where(vx => vx.IS_ACTIVE == 0 && (vx.COVID != 1 || (vx.COVID == null)))
                                   .OrderBy(vx => vx.TCMR)
                                   .ThenBy(vx => vx.TEN_VACXIN)
                                   .Select(vx => new VacxinDTO 
                                   { 
                                       VACXIN_ID = vx.VACXIN_ID, 
                                       TEN_VACXIN = vx.TEN_VACXIN,
                                       TCMR = vx.TCMR 
                                   })
                                   .OrderBy(v => v.TCMR)
                                   .ThenBy(v => v.TEN_VACXIN)
                                   .ToList();
        }
    }
}
