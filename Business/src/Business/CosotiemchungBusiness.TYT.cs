/*
 * Lists commune health stations, optionally narrowed to a district and a province, by building the
 * SQL text and its bind parameters together and running them through the base class Query.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Model.TCMR;

namespace Business.Business
{
    public partial class CosotiemchungBusiness
    {
        public CosotiemchungBusiness(Entities context = null) : base(context)
        {
        }

        /// <summary>
        /// The active commune health stations (TYT: PHANLOAI 0, HINHTHUC 4); a huyenId or tinhId of
        /// 0 leaves that filter off.
        /// </summary>
        public List<COSOTIEMCHUNG> GetAllTYT(int huyenId, int tinhId)
        {
            var sql = "SELECT * FROM COSOTIEMCHUNG WHERE IS_ACTIVE = 0 AND PHANLOAI = 0 AND HINHTHUC = 4";
            var param = new DynamicParameters();
            // Each filter adds its clause and its parameter as a pair, so every :P_ name in the
            // text has a value; with both ids 0 every matching station is returned.
            if (huyenId != 0)
            {
                sql += " AND HUYEN_ID = :P_HUYEN_ID";
                param.Add("P_HUYEN_ID", huyenId);
            }
            if (tinhId != 0)
            {
                sql += " AND TINH_ID = :P_TINH_ID";
                param.Add("P_TINH_ID", tinhId);
            }
            return Query<COSOTIEMCHUNG>(sql, param).ToList();
        }
    }
}
