/*
 * Reads active vaccine rows (IS_ACTIVE equal to 0) from VACXIN_2 to fill lookup lists. Some lists
 * use LINQ over the context sets and return anonymous id/text pairs or VacxinDTO objects. Others
 * send raw SQL through context.Database.SqlQuery, filtered on loai_vat_tu = 1 and optionally on
 * the covid column. The methods share only the inherited context and can be called in any order.
 */
namespace Business.Business
{
    using Business;
    using global::Business.DTO;
    using Model.TCMR;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web.UI.WebControls;
    using System.Data.Entity;
    using Oracle.ManagedDataAccess.Client;

    public partial class VacXin2Business : GenericBussiness<VACXIN_2>
    {
        public  object findVacxinByName(string keyword)
        {
            // Matching ignores case because both sides are lowercased; only the keyword is
            // trimmed. A null keyword throws at ToLower before any query runs.
            return context.VACXIN_2
                .Where((vx) => vx.IS_ACTIVE == ((short)0) && vx.TEN_VACXIN.ToLower().Contains(keyword.ToLower().Trim()))
                .Select((vx) => new { id = vx.VACXIN_ID, text = vx.TEN_VACXIN })
                .ToList();
        }

        public async Task<List<VACXIN_2>> GetDsVacxin()
        {
            // string.Format writes 0 straight into the SQL text, so the statement reads "is_active
            // = 0" and the OracleParameter list stays empty.
            var sql = string.Format(@"select * from vacxin_2 where is_active = {0} and loai_vat_tu = 1 order by VACXIN_ID, TCMR",
                (short)0);
            var lstParam = new List<OracleParameter>();
            return await context.Database.SqlQuery<VACXIN_2>(sql, lstParam.ToArray()).ToListAsync();

        }

        public async Task<List<VACXIN_2>> GetDsVacxinKhongCovid()
        {
            // The "covid is null" test keeps rows with no covid value, since "covid != 1" is not
            // true for NULL. With GetDsVacxinCovid, each active row with loai_vat_tu 1 lands in
            // exactly one of the two lists.
            var sql = string.Format(@"select * from vacxin_2 where is_active = {0} and loai_vat_tu = 1 and (covid != {1} or covid is null) order by VACXIN_ID, TCMR",
                (short)0,
                1);
            var lstParam = new List<OracleParameter>();
            return await context.Database.SqlQuery<VACXIN_2>(sql, lstParam.ToArray()).ToListAsync();

        }

        public async Task<List<VACXIN_2>> GetDsVacxinCovid()
        {
            var sql = string.Format(@"select * from vacxin_2 where is_active = {0} and loai_vat_tu = 1 and covid = {1} order by VACXIN_ID, TCMR",
                (short)0,
                1);
            var lstParam = new List<OracleParameter>();
            return await context.Database.SqlQuery<VACXIN_2>(sql, lstParam.ToArray()).ToListAsync();
        }

        public object GetAllVacxinSelect2()
        {
            // Unlike the SQL lists, this one applies no loai_vat_tu filter.
            return context.VACXIN_2
                .Where((vx) => vx.IS_ACTIVE == ((short)0))
                .Select((vx) => new { id = vx.VACXIN_ID, text = vx.TEN_VACXIN })
                .ToList();
        }
        public List<VacxinDTO> GetDsVacxinUonVanPhuNu()
        {
            var khangNguyenUonVanId = 291;
            // As an inner join, a vaccine appears once for each VACXIN_KHANG_NGUYEN row linking it
            // to id 291, and not at all without one.
            var query =
                   from vx in context.VACXIN_2
                   join vxkn in context.VACXIN_KHANG_NGUYEN
                   on vx.VACXIN_ID equals vxkn.VACXIN_ID
                   where vx.IS_ACTIVE == (short)0
                   && vxkn.KHANG_NGUYEN_ID == khangNguyenUonVanId
                   select new { vx, vxkn };

            // Results are sorted by name, and only VACXIN_ID and TEN_VACXIN are filled in each
            // VacxinDTO.
            return query.OrderBy(x => x.vx.TEN_VACXIN)
                        .Select(x => new VacxinDTO
                        {
                            VACXIN_ID = x.vx.VACXIN_ID,
                            TEN_VACXIN = x.vx.TEN_VACXIN
                        })
                        .ToList();
        }
    }
}
