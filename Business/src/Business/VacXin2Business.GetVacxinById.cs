/*
 * Looks up one VACXIN_2 row by id, keeping only rows whose IS_ACTIVE is 0, and projects it into a
 * Vacxin2BO whose antigen names and ids come from correlated subqueries over the link and antigen
 * tables.
 */
using Model.TCMR;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Web;

using Business.CommonBusiness;
using Dapper;

namespace Business.Business
{
    public partial class VacXin2Business : GenericBussiness<Model.TCMR.VACXIN_2>
    {
        /// <summary>
        /// FirstOrDefault gives the default value when no row with IS_ACTIVE 0 has this id.
        /// </summary>
        public Vacxin2BO GetVacxinById(int vacxinId)
        {
            // Both antigen subqueries join VACXIN_KHANG_NGUYEN to KHANGNGUYEN with IS_ACTIVE 0 on
            // each side. For example, if vaccine 5 links antigens 1 and 2 and only antigen 2 has
            // IS_ACTIVE 1, only antigen 1 appears.
            return context.VACXIN_2.Where(vx => vx.IS_ACTIVE == (short)0 && vx.VACXIN_ID == vacxinId).Select(vx => new Vacxin2BO
            {
                VACXIN_ID = vx.VACXIN_ID,
                TEN_VACXIN = vx.TEN_VACXIN,
                TEN_THUONG_MAI = vx.TEN_THUONG_MAI,
                LOAI_DICH_VU = vx.TCMR,
                KHANG_NGUYEN = context.VACXIN_KHANG_NGUYEN.SelectMany(vk => context.KHANGNGUYEN.Where(kn1 => kn1.IS_ACTIVE == (short)0 && kn1.KHANGNGUYEN_ID == vk.KHANG_NGUYEN_ID), (vk, kn) => new {
                    vk,
                    kn
                }).Where(pair => pair.vk.IS_ACTIVE == 0m && pair.vk.VACXIN_ID == vx.VACXIN_ID).Select(pair => pair.kn.TENKHANGNGUYEN),
                KHANG_NGUYEN_ID = context.VACXIN_KHANG_NGUYEN.SelectMany(vk => context.KHANGNGUYEN.Where(kn1 => kn1.IS_ACTIVE == (short)0 && kn1.KHANGNGUYEN_ID == vk.KHANG_NGUYEN_ID), (vk, kn) => new {
                    vk,
                    kn
                }).Where(pair => pair.vk.IS_ACTIVE == 0m && pair.vk.VACXIN_ID == vx.VACXIN_ID).Select(pair => pair.kn.KHANGNGUYEN_ID)
            }).FirstOrDefault();
        }
    }
}
