/*
 * Reads and maintains hamlet (THON_AP) records of a commune (XA) through three routes: LINQ over
 * the generic repository's All set, the Entity Framework context directly, and raw SQL run with
 * Dapper or Database.SqlQuery. The raw SQL queries treat IS_ACTIVE = 0 as the active flag, and the
 * merge routine sets it to 1 on the hamlet it absorbs. Update both renames and inserts, and
 * GopThonAp moves DOI_TUONG_2 references from one hamlet to another before flagging the old row.
 */
using Business.CommonBusiness;
using DAL.Repository;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    public class ThonApBusiness : GenericBussiness<THON_AP>
    {
        public ThonApBusiness(Entities context = null) : base(null)
        {
            repository = new ThonApRepository(context);
        }

        public ThonApBusiness(string connectionString) : base(connectionString)
        {
            repository = new ThonApRepository(context);
        }

        /// <summary>
        /// Any exception raised by the query is swallowed, so callers get an empty list on failure,
        /// the same as when the commune has no active hamlets.
        /// </summary>
        public List<THON_AP> GetByXa(int XA_ID)
        {
            try
            {
                return All.Where(o => o.XA_ID == XA_ID && o.IS_ACTIVE == Constants.ACTIVE).OrderBy(t => t.TEN_THON_AP).ToList();
            }
            catch (Exception)
            {
            }
            return new List<THON_AP>();
        }

        public THON_AP GetThonApByTen(string tenThonAp, int XA_ID)
        {
            // Only the stored name is normalised: "Ấp Bình Hòa" lowercases to "ấp bình hòa", loses
            // "ấp" and is trimmed to "bình hòa", so it matches an input of "Bình Hòa". The input
            // is only lowercased, so an input of "Ấp Bình Hòa" does not match. Returns null when
            // nothing matches.
            return All.Where(o => o.XA_ID == XA_ID && o.IS_ACTIVE == Constants.ACTIVE && o.TEN_THON_AP.ToLower().Replace("ấp", "").Trim().Equals(tenThonAp.ToLower())).FirstOrDefault();
        }

        public List<THON_AP> GetListThonApByTen(string tenThonAp, int XA_ID)
        {
            return All.Where(o => o.XA_ID == XA_ID && o.IS_ACTIVE == Constants.ACTIVE && o.TEN_THON_AP.ToLower().Replace("ấp", "").Trim().Equals(tenThonAp.ToLower())).ToList();
        }

        public List<ThonApBO> GetListThonApByXaID(int? XA_ID = 0)
        {

            // A null or non-positive XA_ID makes the condition false for every row, so the result
            // is an empty list rather than every active hamlet. Only the ID and the name are
            // filled in.
            return context.THON_AP.Where(h => h.IS_ACTIVE == Constants.ACTIVE&&(XA_ID>0?h.XA_ID == XA_ID:false)).Select(h => new ThonApBO
            {

                THON_AP_ID = h.THON_AP_ID,
                TEN_THON_AP = h.TEN_THON_AP,
            }).ToList();
        }
        public THON_AP GetThonApById(int THON_AP_ID)
        {
            // Unlike the name lookups, this does not filter on IS_ACTIVE.
            return All.Where(t => t.THON_AP_ID == THON_AP_ID).FirstOrDefault();
        }

        public async Task<THON_AP> GetThonApByIdNonTracking(int THON_AP_ID)
        {
            var query = string.Format("SELECT * FROM THON_AP WHERE IS_ACTIVE = {0} AND THON_AP_ID = :thonApId", (short)0);
            var parameters = new List<Oracle.ManagedDataAccess.Client.OracleParameter>()
            {
                new Oracle.ManagedDataAccess.Client.OracleParameter("thonApId" , THON_AP_ID)
            };
            // Database.SqlQuery results are not tracked by the context, so changes to the returned
            // entity are not saved by Save().
            return await this.context.Database.SqlQuery<THON_AP>(query, parameters.ToArray()).FirstOrDefaultAsync();
        }

        public string GetTenThonByThonID(int THON_AP_ID)
        {
            string result = string.Empty;
            var thonAp = context.THON_AP.Where(t => t.THON_AP_ID == THON_AP_ID && t.IS_ACTIVE == Constants.ACTIVE).FirstOrDefault();
            // A missing row and an inactive row both give an empty string.
            if (thonAp is null)
            {
                return string.Empty;
            }
            return thonAp.TEN_THON_AP;
        }

        public async Task Update(int thonApId, string tenThonAp, int xaThonAp)
        {
            if (thonApId > 0)
            {
                // A positive id renames an existing active hamlet and leaves its XA_ID unchanged;
                // xaThonAp is only used when inserting.
                var item = await All.Where(t => t.THON_AP_ID == thonApId && t.IS_ACTIVE == Constants.ACTIVE).FirstOrDefaultAsync();
                item.TEN_THON_AP = tenThonAp;
                Update(item);
                Save();
            }
            else
            {
                var item = new THON_AP();
                item.TEN_THON_AP = tenThonAp;
                item.XA_ID = xaThonAp;
                item.IS_ACTIVE = Constants.ACTIVE;
                Insert(item);
                Save();
            }
        }
        /// <summary>
        /// Counts hamlets through the XA and HUYEN joins without any IS_ACTIVE filter, so inactive
        /// and merged rows are included.
        /// </summary>
        public int GetCountThonApByHuyenId(int huyenId)
        {
            var query = "SELECT COUNT(*) FROM THON_AP ta JOIN XA x on ta.XA_ID = x.XA_ID JOIN HUYEN h on x.HUYEN_ID = h.HUYEN_ID WHERE h.HUYEN_ID = :huyenId";
            return QueryFirst<int>(query, new { huyenId = huyenId }, null, null, CommandType.Text);
        }

        public int GetCountThonApByTinhId(int tinhId)
        {
            var query = "SELECT COUNT(*) FROM THON_AP ta JOIN XA x on ta.XA_ID = x.XA_ID JOIN HUYEN h on x.HUYEN_ID = h.HUYEN_ID JOIN TINH t on h.TINH_ID = t.TINH_ID WHERE t.TINH_ID = :tinhId";
            return QueryFirst<int>(query, new { tinhId = tinhId }, null, null, CommandType.Text);
        }

        /// <summary>
        /// Unlike GetListThonApByXaID, this also returns XA_ID.
        /// </summary>
        public List<ThonApBO> GetSimpleThonApByXaId(int? xaId)
        {
            var query = "SELECT THON_AP_ID, TEN_THON_AP, XA_ID FROM THON_AP WHERE IS_ACTIVE = 0 AND XA_ID = :xaId";
            return Query<ThonApBO>(query, new { xaId = xaId }, null, true, null, CommandType.Text).ToList();
        }

        /// <summary>
        /// For example, merging 12 into 7 points every active DOI_TUONG_2 row that has THON_AP_ID
        /// 12 or THON_AP_DANG_KY_ID 12 at 7 and stamps NGAY_SUA. Row 12 is then set to IS_ACTIVE =
        /// 1. The three statements run without a transaction, so a failure partway leaves the
        /// earlier updates in place. Errors are logged and swallowed, and the caller sees no
        /// failure.
        /// </summary>
        public async Task GopThonAp(int thonApGop, int thonApMoi, int xaThonAp) // Id thôn ấp cũ bị gộp, Id thôn ấp để gộp, xãThôn-ấp-Id
        {
            try
            {
                using (IDbConnection dbConnection = GetDbConnection())
                {
                    dbConnection.Open();

                    //doi_tuong
                    var queryDoiTuong = @"UPDATE DOI_TUONG_2 SET THON_AP_ID = :THON_AP_ID_MOI, NGAY_SUA = sysdate WHERE IS_ACTIVE = 0 and THON_AP_ID = :THON_AP_ID_CU";
                    var queryDoiTuongDangKy = @"UPDATE DOI_TUONG_2 SET THON_AP_DANG_KY_ID = :THON_AP_ID_MOI_2, NGAY_SUA = sysdate WHERE IS_ACTIVE = 0 and THON_AP_DANG_KY_ID = :THON_AP_ID_CU";
                    var paramsDoiTuong = new DynamicParameters();
                    paramsDoiTuong.Add("THON_AP_ID_MOI", thonApMoi);
                    // Each UPDATE uses its own name for the new id, and both share this parameter
                    // set.
                    paramsDoiTuong.Add("THON_AP_ID_MOI_2", thonApMoi);
                    paramsDoiTuong.Add("THON_AP_ID_CU", thonApGop);
                    await dbConnection.ExecuteAsync(queryDoiTuong, paramsDoiTuong);
                    await dbConnection.ExecuteAsync(queryDoiTuongDangKy, paramsDoiTuong);

                    //thon_ap
                    var queryThonApUpdate = @"UPDATE THON_AP SET IS_ACTIVE = 1 WHERE THON_AP_ID = :THON_AP_ID";
                    var paramsThonAp = new DynamicParameters();
                    paramsThonAp.Add("THON_AP_ID", thonApGop);
                    await dbConnection.ExecuteAsync(queryThonApUpdate, paramsThonAp);

                    dbConnection.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("Loi GopThonAp: ", ex);
            }
        }
    }
}
