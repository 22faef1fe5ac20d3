/*
 * Reads and changes XA rows, together with the HUYEN, TINH, COSOTIEMCHUNG, THON_AP, DOI_TUONG_2
 * and DM_NGUOIDUNG data linked to them, through three routes: LINQ over the inherited context, raw
 * SQL through context.Database, and Dapper queries on the base class's connection. Most reads
 * filter on an active flag. GopXaPhuong runs a multi-table merge in one transaction, moving the
 * rows that reference one XA onto another XA and then optionally renaming the target.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Business.CommonBusiness;
using DAL.Repository;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    public class XaBusiness : GenericBussiness<XA>
    {
        #region Constructor
        /// <summary>
        /// Both constructors build an XaRepository over the context held by the base class, so the
        /// LINQ and raw-SQL methods below share one context.
        /// </summary>
        public XaBusiness(Entities context = null) : base(context)
        {
            this.repository = new XaRepository(context);
        }

        public XaBusiness(string connectionString) : base(connectionString)
        {
            this.repository = new XaRepository(context);
        }

        #endregion Constructor

        public List<XA> GetByHuyen(int HuyenID)
        {
            // A HuyenID of -1 makes the first condition true, so every active row comes back. Any
            // other value limits the rows to that HUYEN_ID. The same value is bound twice because
            // each placeholder gets its own parameter.
            string query = string.Format("select * from xa where (:huyenId1 = -1 OR huyen_id = :huyenId2) and is_active = {0}", Constants.ACTIVE);
            var param = new List<OracleParameter>();
            param.Add(new OracleParameter("huyenId1", HuyenID));
            param.Add(new OracleParameter("huyenId2", HuyenID));
            return context.Database.SqlQuery<XA>(query, param.ToArray()).ToList();
        }

        public List<XaBO> GetXaByHuyenForBrowserCache(int HuyenID)
        {
            // The query uses the same -1 switch as GetByHuyen but selects only three columns.
            // TENXA is aliased to ten_xa so that Dapper can map it onto XaBO.
            string query = string.Format("select xa_id, huyen_id, tenxa as ten_xa from xa where (:huyenId1 = -1 OR huyen_id = :huyenId2) and is_active = {0}",Constants.ACTIVE);            
            DynamicParameters param = new DynamicParameters();
            param.Add("huyenId1", HuyenID);
            param.Add("huyenId2", HuyenID);
            return Query<XaBO>(query, param).ToList();
        }
        
        public List<XaPhuongBO> GetListXaPhuongByHuyenID(int? HUYEN_ID = 0)
        {
            // A null, zero or negative HUYEN_ID makes the predicate false for every row, so the
            // result is an empty list rather than every XA. The active flag is not checked here.
            return context.XA.Where(h => HUYEN_ID > 0 ? h.HUYEN_ID == HUYEN_ID : false)
                              .Select(h => new XaPhuongBO
                              {
                                  DM_XAPHUONG_ID = h.XA_ID,
                                  TEN_XAPHUONG = h.TENXA
                              }).ToList();
        }

        public XA GetXaById(int? XA_ID)
        {
            return All.FirstOrDefault(t => t.XA_ID == XA_ID && t.IS_ACTIVE == Constants.IS_ACTIVE);
        }

        public XA GetXaByCoSoId(int cosoId)
        {
            // This returns the XA of the first COSOTIEMCHUNG row with the given COSO_ID, or null
            // if there is none. Neither table is filtered on its active flag.
            return (from x in context.XA
                    join c in context.COSOTIEMCHUNG on x.XA_ID equals c.XA_ID
                    where c.COSO_ID == cosoId
                    select x).FirstOrDefault();
        }

        public XA GetXaByTenxa(string tenxa, int huyenId)
        {
            // The stored name is lowercased and every occurrence of "xã", "phường", "thị trấn" and
            // "tt" is removed before trimming. Only the argument is lowercased, so callers must
            // pass the bare name. For example, "Xã Tân An" becomes "tân an" and matches "Tân An".
            return context.XA
                .Where(x => x.TENXA.ToLower().Replace("xã", "").Replace("phường", "").Replace("thị trấn", "").Replace("tt", "").Trim().Equals(tenxa.ToLower())
                && x.HUYEN_ID == huyenId && x.IS_ACTIVE == Constants.IS_ACTIVE).FirstOrDefault();
        }

        public string GetTenXaByXaID(int XA_ID)
        {
            try
            {
                string result = string.Empty;
                var iqable = context.XA.Where(x => x.XA_ID == XA_ID && x.IS_ACTIVE == Constants.IS_ACTIVE);
                if (iqable != null)
                {
                    try
                    {
                        // When no active row matches, FirstOrDefault yields null and reading TENXA
                        // throws. The inner catch turns that case into an empty string.
                        result = iqable.FirstOrDefault().TENXA;
                    }
                    catch (Exception)
                    {
                        result = "";
                    }
                }
                return result;
            }
            catch (Exception)
            {
            }
            // Null is returned only if building the query itself throws. A missing row gives ""
            // instead.
            return null;
        }

        public void Update(int xaId, string tenXa)
        {
            // The name is changed whatever the row's active flag is. No row changes if xaId does
            // not exist.
            var query = "UPDATE XA SET TENXA = :tenXa WHERE XA_ID = :xaId";
            var parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("tenXa", tenXa));
            parameters.Add(new OracleParameter("xaId", xaId));

            this.context.Database.ExecuteSqlCommand(query, parameters.ToArray());
        }

        public List<XA> GetXaByOrderHuyenId(int HUYEN_ID)
        {
            return All.Where(o => o.HUYEN_ID == HUYEN_ID && o.IS_ACTIVE == Constants.IS_ACTIVE).OrderBy(o => o.TENXA).ToList();
        }

        public int GetCountXaByHuyenId(int huyenId)
        {
            // Rows are counted whatever their active flag is.
            string query = "SELECT COUNT(*) FROM XA WHERE HUYEN_ID = :huyenId";
            return QueryFirst<int>(query, new { huyenId = huyenId });
        }

        public int GetCountXaByTinhId(int tinhId)
        {
            // This counts XA rows reached through HUYEN from the given TINH, with no active filter
            // on any of the three tables.
            string query = "SELECT COUNT(*) FROM TINH t JOIN HUYEN h on t.TINH_ID = h.TINH_ID JOIN XA x on h.HUYEN_ID = x.HUYEN_ID WHERE t.TINH_ID = :tinhId";
            return QueryFirst<int>(query, new { tinhId = tinhId });
        }

        public async Task GopXaPhuong(int xaPhuongGop, int xaPhuongMoi, int huyenThemMoi, string tenXaMoi, string tenDangNhapMoi)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();

                // The rows this query returns are read into a list and discarded. The query runs
                // before the transaction begins.
                string queryKiemTraDoiTuongChuaDuyet = "select * from DOI_TUONG_2 where IS_ACTIVE = 0 and XA_ID = :XA_ID or XA_DANG_KY_ID = :XA_ID";
                this.Query<DOI_TUONG_2>(queryKiemTraDoiTuongChuaDuyet, new { XA_ID = xaPhuongGop }).ToList();

                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        string update_doituong1 = "UPDATE DOI_TUONG_2 SET XA_ID = :XA_ID_MOI, NGAY_SUA = sysdate WHERE IS_ACTIVE = 0 and XA_ID = :XA_ID_CU";
                        string update_doituong2 = "UPDATE DOI_TUONG_2 SET XA_DANG_KY_ID = :XA_ID_MOI, CO_SO_ID = :CO_SO_ID_MOI, NGAY_SUA = sysdate WHERE IS_ACTIVE = 0 and XA_DANG_KY_ID = :XA_ID_CU";

                        // FirstOrDefault yields 0 when the target XA has no matching COSOTIEMCHUNG
                        // row. That 0 is then written as CO_SO_ID by update_doituong2.
                        string getCosoId = "select coso_id from cosotiemchung where is_active = 0 and xa_id = :XA_ID_MOI";
                        var param = new DynamicParameters();
                        param.Add("XA_ID_MOI", xaPhuongMoi);
                        param.Add("XA_ID_CU", xaPhuongGop);
                        // The param object carries XA_ID_MOI, XA_ID_CU and, from the next line,
                        // CO_SO_ID_MOI. Both DOI_TUONG_2 updates share it. Only rows with
                        // IS_ACTIVE = 0 are moved, first by XA_ID and then by XA_DANG_KY_ID.
                        var coSoIdMoi = connection.Query<int>(getCosoId, param).FirstOrDefault();
                        param.Add("CO_SO_ID_MOI", coSoIdMoi);

                        await connection.ExecuteAsync(update_doituong1, param);
                        await connection.ExecuteAsync(update_doituong2, param);
                        
                        // The merged XA is flagged with IS_ACTIVE = 1 after its DOI_TUONG_2 rows
                        // have been moved.
                        string updateTrangThaiXa = "UPDATE XA SET IS_ACTIVE = 1 WHERE XA_ID = :XA_ID_CU";
                        var param1 = new DynamicParameters();
                        param1.Add("XA_ID_CU", xaPhuongGop);

                        await connection.ExecuteAsync(updateTrangThaiXa, param1);
                        
                        string updateLayChung = "update thon_ap set xa_id=:XA_ID_MOI where xa_id=:XA_ID_CU and is_active = 0";
                        var param3 = new DynamicParameters();
                        param3.Add("XA_ID_CU", xaPhuongGop);
                        param3.Add("XA_ID_MOI", xaPhuongMoi);
                        await connection.ExecuteAsync(updateLayChung, param3);
                        
                        string getTenCoSoCu = "select tencoso from cosotiemchung where xa_id =:XA_ID_CU";
                        var paramGetTenCoso = new DynamicParameters();
                        paramGetTenCoso.Add("XA_ID_CU", xaPhuongGop);
                        // If the old XA has no COSOTIEMCHUNG row, tenCosoCu is null. The new name
                        // then becomes just " - Đã sát nhập", and the update matches no rows.
                        string tenCosoCu = this.Query<string>(getTenCoSoCu, paramGetTenCoso).FirstOrDefault()?.ToString();
                        
                        string updateTenCoSo = "update cosotiemchung set tencoso = :TENCOSO_MOI where xa_id=:XA_ID_CU";
                        // For example, "TYT A" becomes "TYT A - Đã sát nhập". Every COSOTIEMCHUNG
                        // row on the old XA gets this name.
                        var tenCosoMoi = tenCosoCu + " - Đã sát nhập";
                        var param4 = new DynamicParameters();
                        param4.Add("XA_ID_CU", xaPhuongGop);
                        param4.Add("TENCOSO_MOI", tenCosoMoi);
                        await connection.ExecuteAsync(updateTenCoSo, param4);


                        // When a new name is given, both the target XA and its COSOTIEMCHUNG rows
                        // are renamed. The latter become "TYT " plus that name.
                        if (!string.IsNullOrEmpty(tenXaMoi))
                        {

                            var updateTenCstc = "update cosotiemchung set tencoso = :tenCstc where xa_id = :xaId";
                            var updateTenXa = "update xa set tenxa = :tenXaMoi where xa_id = :xaId";

                            var tenCstc = "TYT " + tenXaMoi;

                            var param5 = new DynamicParameters();
                            param5.Add("tenCstc", tenCstc);
                            param5.Add("xaId", xaPhuongMoi);
                            param5.Add("tenXaMoi", tenXaMoi);

                            await connection.ExecuteAsync(updateTenCstc, param5);
                            await connection.ExecuteAsync(updateTenXa, param5);
                        }
                        
                        if (!string.IsNullOrEmpty(tenDangNhapMoi))
                        {
                            
                            // The COSO_ID comes from CosotiemchungBusiness rather than from
                            // coSoIdMoi, and only the first entry in the list is used. If the list
                            // is empty, the parameter is null.
                            var csIds = await GetBusiness<CosotiemchungBusiness>().GetDsCoSo(null, null,huyenThemMoi, xaPhuongMoi);

                            var updateTendangnhap = "update dm_nguoidung set tendangnhap = :tenDangNhapMoi where coso_id = :coSoId";
                            var param6 = new DynamicParameters();
                            param6.Add("coSoId", csIds.FirstOrDefault()?.CO_SO_ID);
                            param6.Add("tenDangNhapMoi", tenDangNhapMoi);

                            await connection.ExecuteAsync(updateTendangnhap, param6);
                        }
                        
                        // The commit happens only after every step has succeeded. Any exception
                        // rolls the transaction back, logs the original exception, and rethrows a
                        // new Exception that carries only the message.
                        transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        transaction.Rollback();
                        log.Error("Loi XaPhuongGop: ", e);
                        throw new Exception(e.Message);
                    }
                }
                connection.Close();
            }
        }

        public XA GetXaByGSOID(string gsoID)
        {
            return context.XA.Where(h => h.GSO_ID == gsoID && h.IS_ACTIVE == Constants.IS_ACTIVE).FirstOrDefault();
        }

        public bool checkTrungTenXa(string tenXa, int huyenThemMoi)
        {
            try
            {
                using (var connection = GetDbConnection())
                {
                    // The name must match exactly and the active flag is ignored, so a merged XA
                    // still counts as a duplicate.
                    var query = "select xa_id from xa where tenxa = :tenXa and huyen_id = :huyenThemMoi ";
                    var param = new DynamicParameters();
                    param.Add("tenXa", tenXa);
                    param.Add("huyenThemMoi", huyenThemMoi);

                    dynamic result = connection.Query(query, param).FirstOrDefault();
                    if (result != null)
                        return true;
                    return false;
                }
            }
            catch (Exception e)
            {
                log.Error("Loi XaPhuongGop: ", e);
                // A failed lookup reports the name as taken, which makes callers treat an error
                // like a duplicate.
                return true;
            }
        }

        public List<BaoCaoSearchBO> GetDsTinhHuyenXaId()
        {
            string query = "select t.tinh_id,h.huyen_id,x.xa_id ";
            // The query returns one row per active XA whose HUYEN and TINH are also active. The
            // active values are formatted into the SQL, so the parameter array is empty.
            query += string.Format("from xa x,huyen h, tinh t where x.is_active = {0} and h.is_active = {1} and t.is_active = {2} and x.huyen_id = h.huyen_id and h.tinh_id = t.tinh_id", Constants.ACTIVE, Constants.ACTIVE, Constants.ACTIVE);
            var param = new List<OracleParameter>();
            return context.Database.SqlQuery<BaoCaoSearchBO>(query, param.ToArray()).ToList();
        }

        public List<XA> GetAllXa()
        {
            // The query loads every row that has the active flag, with no HUYEN filter and no
            // ordering.
            return All.Where(x => x.IS_ACTIVE == Constants.IS_ACTIVE).ToList();
        }
    }
}
