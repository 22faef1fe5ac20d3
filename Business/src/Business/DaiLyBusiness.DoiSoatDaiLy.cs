/*
 * Records VTPay payment results and credits agents' VTPay balances. Also reads, updates and
 * soft-deletes agent (DAI_LY) rows, builds a per-agent, per-service reconciliation report with its
 * row count, and reads balances and a facility login name. Most queries are assembled as SQL text
 * with Oracle bind parameters and run through context.Database; CapNhatVTpaySmS and
 * GetTaiKhoanTcqg open their own connections. Location filters come in pairs: one method appends a
 * WHERE fragment with a named placeholder, and its companion picks the value to bind. The two must
 * pick the same level so that a parameter is bound only when its placeholder is present.
 */
using Business.CommonBusiness;
using Business.CommonHelper;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<DAI_LY>
    {
        /// <summary>
        /// Writes the callback result onto the order row and, on a first successful payment, adds
        /// the order amount to the agent's VTPay balance. All statements share one ReadCommitted
        /// transaction, so the status change and the credit commit together or not at all. Returns
        /// false after a rollback on any exception. Returns true otherwise, including when the
        /// order is unknown or already paid and nothing changes.
        /// </summary>
        public bool CapNhatVTpaySmS(string order_Id, string errorcode, int paystatus, string vttransactionid, string checksum, string mactv)
        {
            using (OracleConnection cn = new OracleConnection(ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString))
            {
                cn.Open();
                OracleCommand cmd = cn.CreateCommand();
                OracleTransaction trans = cn.BeginTransaction(IsolationLevel.ReadCommitted);
                cmd.Transaction = trans;
                try
                {
                    // get dai_ly_id
                    cmd.CommandText = @"select DAI_LY_ID from TCMR_LICH_SU_NAP_TIEN_VTPAY where ID = :P_ORDER_ID ";
                    cmd.Parameters.Clear();         
                    cmd.Parameters.Add(new OracleParameter("P_ORDER_ID", order_Id));
                    // If order_Id matches no row, ExecuteScalar returns null; the later update
                    // then affects no row because its ID condition fails, and no credit follows.
                    object dlid = cmd.ExecuteScalar();

                    cmd.CommandText = @"select AMOUNT from TCMR_LICH_SU_NAP_TIEN_VTPAY where ID = :P_ORDER_ID ";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new OracleParameter("P_ORDER_ID", order_Id));
                    // The amount is read from the same order row before the update and is used
                    // only for the balance credit.
                    object amount = cmd.ExecuteScalar();

                    //update TCMR_LICH_SU_NAP_TIEN_VTPAY: một đơn đã thanh toán (PAYMENT_STATUS = 1) không được cập nhật lại
                    cmd.CommandText = @"update TCMR_LICH_SU_NAP_TIEN_VTPAY set ERROR_CODE = :ERROR_CODE, PAYMENT_STATUS = :PAYMENT_STATUS, VT_TRANSACTION_ID = :VT_TRANSACTION_ID,
                            CHECK_SUM = :CHECK_SUM, MA_CONG_TAC_VIEN = :MA_CONG_TAC_VIEN where ID = :P_ORDER_ID and DAI_LY_ID = :DAI_LY_ID and NVL(PAYMENT_STATUS, 0) <> 1 ";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new OracleParameter("ERROR_CODE", errorcode));
                    cmd.Parameters.Add(new OracleParameter("PAYMENT_STATUS", paystatus));
                    cmd.Parameters.Add(new OracleParameter("VT_TRANSACTION_ID", vttransactionid));
                    cmd.Parameters.Add(new OracleParameter("CHECK_SUM", checksum));
                    cmd.Parameters.Add(new OracleParameter("MA_CONG_TAC_VIEN", mactv));
                    cmd.Parameters.Add(new OracleParameter("P_ORDER_ID", order_Id));
                    cmd.Parameters.Add(new OracleParameter("DAI_LY_ID", dlid));
                    // NVL(PAYMENT_STATUS, 0) <> 1 stops a repeated callback from touching an order
                    // already marked paid. The first callback with paystatus 1 updates 1 row; an
                    // identical second one updates 0 rows and so gets no second credit.
                    int soDonCapNhat = cmd.ExecuteNonQuery();

                    //update DAI_LY: cộng số dư tài khoản VTPay, chỉ khi đơn chưa thanh toán nay thanh toán thành công
                    cmd.CommandText = @"update DAI_LY set SO_DU_TAI_KHOAN_VTPAY = SO_DU_TAI_KHOAN_VTPAY + :amount where DAI_LY_ID = :DAI_LY_ID ";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new OracleParameter("amount", amount));
                    cmd.Parameters.Add(new OracleParameter("DAI_LY_ID", dlid));
                    // The credit needs both a success status and an actually updated order row. A
                    // callback with any other paystatus still stores its error code and status but
                    // leaves the balance alone. Only status 1 is protected, so a later success
                    // callback can still overwrite an earlier failure and credit.
                    if (paystatus == 1 && soDonCapNhat > 0) cmd.ExecuteNonQuery();
                    trans.Commit();
                    cn.Close();
                    return true;
                }
                catch (Exception)
                {
                    // Undoes the order status update as well when a later step, such as the
                    // balance credit, throws.
                    trans.Rollback();
                    cn.Close();
                    return false;
                }
            }          
        }
        /// <summary>
        /// Picks the most specific positive location level, with commune over district over
        /// province. For example, TINH_ID 5, HUYEN_ID 12 and XA_ID 0 give the district clause.
        /// Returns an empty string when none is positive, in which case pLOCATION_ID must not be
        /// bound; the caller's query must expose the alias tt.
        /// </summary>
        private string BuildQueryWhereLocations(DaiLySearchBO SearchParam)
        {
            return SearchParam.XA_ID > 0 ? " AND tt.XA_ID=:pLOCATION_ID " :
                   SearchParam.HUYEN_ID > 0 ? " AND tt.HUYEN_ID=:pLOCATION_ID " :
                   SearchParam.TINH_ID > 0 ? " AND tt.TINH_ID=:pLOCATION_ID " : "";
        }
        /// <summary>
        /// Uses the same priority as BuildQueryWhereLocations, so the example above yields 12; it
        /// returns 0 when no level is positive.
        /// </summary>
        private int BuildQueryGetLocationId(DaiLySearchBO SearchParam)
        {
            return SearchParam.XA_ID > 0 ? SearchParam.XA_ID :
                   SearchParam.HUYEN_ID > 0 ? SearchParam.HUYEN_ID :
                   SearchParam.TINH_ID > 0 ? SearchParam.TINH_ID : 0;
        }

        /// <summary>
        /// Escapes backslash first so the backslashes added for %, _, [ and ] are not doubled
        /// again. It then passes the text through CommonConvert.ConvertToUnSign and wraps it in %
        /// for a contains match. For example, "a_b" becomes "%a\_b%". A null input returns "%".
        /// </summary>
        public static String toOracleSearchLikeNameText(string searchText)
        {
            if (searchText == null)
            {
                return "%";
            }
            searchText = searchText.Replace("\\", "\\\\");
            searchText = searchText.Replace("%", "\\%");
            searchText = searchText.Replace("_", "\\_");
            searchText = searchText.Replace("[", "\\[");
            searchText = searchText.Replace("]", "\\]");
            searchText = CommonConvert.ConvertToUnSign(searchText);
            searchText = "%" + searchText + "%";
            return searchText;
        }
        /// <summary>
        /// Applies the same escaping and conversion but appends % only, giving a prefix match:
        /// "DL0" becomes "DL0%". There is no null check, so the argument must be non-null.
        /// </summary>
        public String toOracleSearchLikeMaDaiLy(string maDaiLy)
        {
            maDaiLy = maDaiLy.Replace("\\", "\\\\");
            maDaiLy = maDaiLy.Replace("%", "\\%");
            maDaiLy = maDaiLy.Replace("_", "\\_");
            maDaiLy = maDaiLy.Replace("[", "\\[");
            maDaiLy = maDaiLy.Replace("]", "\\]");
            maDaiLy = CommonConvert.ConvertToUnSign(maDaiLy);
            maDaiLy += "%";
            return maDaiLy;
        }
        /// <summary>
        /// Xóa thông tin Đại lý theo ID
        /// </summary>
        public int DeleteDaiLyByID(decimal DaiLyID)
        {
            try
            {
                // Soft delete: sets IS_ACTIVE to 1 instead of removing the row, so the agent drops
                // out of the queries here that filter on IS_ACTIVE = 0. Returns the number of rows
                // affected. That is 0 both for an unknown id and when an exception is swallowed.
                String sql = "UPDATE DAI_LY SET IS_ACTIVE = " + ((decimal)1).ToString() + " WHERE DAI_LY_ID = :pDAI_LY_ID";
                List<OracleParameter> Parameters = new List<OracleParameter>();
                Parameters.Add(new OracleParameter("pDAI_LY_ID", DaiLyID));

                return context.Database.ExecuteSqlCommand(sql, Parameters.ToArray());
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Cập nhật thông tin Đại lý
        /// </summary>
        public int UpdateDaiLy(DAI_LY DaiLy)
        {
            try
            {
                // Overwrites only facility, code, phone and status; all other columns keep their
                // values. The parameters are added in the same order as their placeholders appear
                // in the SQL text. The method returns rows affected, or 0 on a missing id or any
                // exception.
                String sql = "UPDATE DAI_LY SET CO_SO_ID = :pCO_SO_ID, MA_DAI_LY = :pMA_DAI_LY, " +
                                "SO_DIEN_THOAI = :pSO_DIEN_THOAI, TRANG_THAI = :pTRANG_THAI " +
                               "WHERE DAI_LY_ID = :pDAI_LY_ID";
                List<OracleParameter> Parameters = new List<OracleParameter>();
                Parameters.Add(new OracleParameter("pCO_SO_ID", DaiLy.CO_SO_ID));
                Parameters.Add(new OracleParameter("pMA_DAI_LY", DaiLy.MA_DAI_LY));
                Parameters.Add(new OracleParameter("pSO_DIEN_THOAI", DaiLy.SO_DIEN_THOAI));
                Parameters.Add(new OracleParameter("pTRANG_THAI", DaiLy.TRANG_THAI));
                Parameters.Add(new OracleParameter("pDAI_LY_ID", DaiLy.DAI_LY_ID));

                return context.Database.ExecuteSqlCommand(sql, Parameters.ToArray());
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Lấy thông tin 1 Đại lý theo ID
        /// </summary>
        public DaiLyBO GetDaiLyByIDRawQuery(decimal DaiLyID)
        {
            // The inner join to the derived table tt keeps only agents whose facility is active,
            // so an agent with an inactive or missing facility yields null from FirstOrDefault.
            // Province, district and commune are left-joined, so an inactive one leaves its id
            // null without dropping the row. The column aliases match DaiLyBO property names,
            // which is how SqlQuery maps the result.
            var Parameters = new List<OracleParameter>();
            StringBuilder strbld = new StringBuilder();
            strbld.Append("SELECT dl.DAI_LY_ID , dl.MA_DAI_LY, dl.SO_DIEN_THOAI, dl.TRANG_THAI, dl.MA_CONG_TAC_VIEN, dl.GUI_TIN_NHAN_NHAC_LICH,  ");
            strbld.Append("tt.TINH_ID, tt.HUYEN_ID, tt.XA_ID, tt.COSO_ID CO_SO_ID, tt.PHANLOAI LOAI_CO_SO, mg.MA_CTV_MOI_GIOI MA_CONG_TAC_VIEN_MG, tt.HINHTHUC HINH_THUC  ");
            strbld.Append(" FROM DAI_LY dl");
            strbld.Append(" JOIN " +
                        "(SELECT cs.COSO_ID, cs.PHANLOAI, t.TINH_ID, h.HUYEN_ID,  x.XA_ID, cs.HINHTHUC " +
                        " FROM COSOTIEMCHUNG cs ");

            strbld.Append(" LEFT JOIN TINH t " +
                        " ON t.TINH_ID  = cs.TINH_ID " +
                        " AND t.IS_ACTIVE = " + ((decimal)DashboardStatus.RecordStatusContants.ACTIVE).ToString());
            strbld.Append(" LEFT JOIN HUYEN h " +
                        " ON h.HUYEN_ID   = cs.HUYEN_ID " +
                        " AND h.IS_ACTIVE = " + ((decimal)DashboardStatus.RecordStatusContants.ACTIVE).ToString());
            strbld.Append(" LEFT JOIN Xa x " +
                        " ON x.XA_ID         = cs.XA_ID " +
                        " AND x.IS_ACTIVE    = " + ((decimal)DashboardStatus.RecordStatusContants.ACTIVE).ToString());
            strbld.Append(" WHERE cs.IS_ACTIVE = " + ((decimal)DashboardStatus.RecordStatusContants.ACTIVE).ToString() + "");
            strbld.Append(") tt ON tt.COSO_ID = dl.CO_SO_ID ");

            // The broker row is optional: with no active MOI_GIOI row for the agent,
            // MA_CONG_TAC_VIEN_MG comes back null.
            strbld.Append(" LEFT JOIN MOI_GIOI mg " +
                    " ON mg.DAI_LY_ID  = dl.DAI_LY_ID " +
                    " AND mg.IS_ACTIVE = " + ((decimal)DashboardStatus.RecordStatusContants.ACTIVE).ToString());

            strbld.Append(" WHERE dl.IS_ACTIVE = " + ((decimal)DashboardStatus.RecordStatusContants.ACTIVE).ToString() + "");

            strbld.Append(" AND dl.DAI_LY_ID    = :pDAI_LY_ID ");
            Parameters.Add(new OracleParameter("pDAI_LY_ID", DaiLyID));
            return context.Database.SqlQuery<DaiLyBO>(strbld.ToString(), Parameters.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Finds active agents whose code starts with the trimmed, upper-cased MaDaiLy. Because it
        /// is a prefix match, "DL01" also matches "DL010". When DaiLyID &gt; 0, that agent's own
        /// row is excluded; pass 0 to include all agents. A null MaDaiLy throws on Trim.
        /// </summary>
        public List<DaiLyBO> GetDsDaiLyGiongMaDaiLy(string MaDaiLy, decimal DaiLyID)
        {
            var Parameters = new List<OracleParameter>();
            StringBuilder strbld = new StringBuilder();
            strbld.Append("SELECT dl.DAI_LY_ID, dl.MA_DAI_LY ");
            strbld.Append(" FROM DAI_LY dl");

            strbld.Append(" WHERE dl.IS_ACTIVE = " + ((decimal)DashboardStatus.RecordStatusContants.ACTIVE).ToString() + "");

            strbld.Append(" AND dl.MA_DAI_LY  like :pMA_DAI_LY ");
            Parameters.Add(new OracleParameter("pMA_DAI_LY", toOracleSearchLikeMaDaiLy(MaDaiLy.Trim().ToUpper())));

            if (DaiLyID > 0)
            {
                strbld.Append(" AND dl.DAI_LY_ID  != :pDAI_LY_ID ");
                Parameters.Add(new OracleParameter("pDAI_LY_ID", DaiLyID));
            }
            return context.Database.SqlQuery<DaiLyBO>(strbld.ToString(), Parameters.ToArray()).ToList();
        }

        /// <summary>
        /// Kiểm tra cơ sở đã khóa Đại lý chưa ?
        /// </summary>
        public bool CheckDaiLyIsLocked(int CoSoId)
        {
            // Returns true when no agent row exists with IS_ACTIVE 0, TRANG_THAI 1 and this
            // facility id, and false when at least one does.
            string sql = @"SELECT * FROM DAI_LY DL 
                                WHERE DL.IS_ACTIVE = 0 
                                AND DL.CO_SO_ID = :COSOID 
                                AND DL.TRANG_THAI = 1";
            List<OracleParameter> Parameters = new List<OracleParameter>();
            Parameters.Add(new OracleParameter("COSOID", CoSoId));         

            if (context.Database.SqlQuery<DAI_LY>(sql, Parameters.ToArray()).FirstOrDefault() == null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// DICHVU_DANGKY counts registrations and sums PHI_DICH_VU and LOI_NHUAN per agent and
        /// service. Its date range takes dd/MM/yyyy strings, compares whole days, and includes both
        /// ends. DIAPHUONG supplies the province, district and facility names per agent, and the
        /// inner join keeps only agents present in both. CHIA_SE is revenue minus profit: 500000
        /// minus 150000 gives 350000. NVL2 turns null sums into 0.
        /// </summary>
        public List<DoiSoat_DaiLy_View> GetDanhSachDoiSoatDaiLy(BaoCaoSearchBO SearchParam, int PAGE_NUMBER, int PAGE_SIZE, int typeExport)
        {
            List<OracleParameter> Parameters = new List<OracleParameter>();
            StringBuilder strbld = new StringBuilder();
            strbld.Append("SELECT DIAPHUONG.TENTINH TEN_TINH , DIAPHUONG.TENHUYEN TEN_HUYEN , DIAPHUONG.TENCOSO TEN_CO_SO_TIEM_CHUNG , DIAPHUONG.MA_DAI_LY ");
            strbld.Append(",DICHVU_DANGKY.TEN_DICH_VU, NVL2(DICHVU_DANGKY.SOLUONG, DICHVU_DANGKY.SOLUONG,0) SO_LUONG ");
            strbld.Append(",NVL2(DICHVU_DANGKY.DOANTHU, DICHVU_DANGKY.DOANTHU,0)  DOANH_THU ");
            strbld.Append(",NVL2(DICHVU_DANGKY.DOANTHU, DICHVU_DANGKY.DOANTHU,0) - NVL2(DICHVU_DANGKY.LOINHUAN, DICHVU_DANGKY.LOINHUAN,0)  CHIA_SE ");
            strbld.Append(",NVL2(DICHVU_DANGKY.LOINHUAN, DICHVU_DANGKY.LOINHUAN,0)  LOI_NHUAN ");
            strbld.Append("FROM      (SELECT lsdk.DAI_LY_ID, dv.DICH_VU_ID , dv.TEN_DICH_VU , count(dv.DICH_VU_ID ) SOLUONG, SUM(dv.PHI_DICH_VU) DOANTHU ");
            strbld.Append(", SUM(dv.LOI_NHUAN) LOINHUAN ");
            strbld.Append("FROM DICH_VU dv ");
            strbld.Append("JOIN LICH_SU_DANG_KY lsdk ON lsdk.DICH_VU_ID = dv.DICH_VU_ID ");
            strbld.Append("WHERE dv.IS_ACTIVE =0 and lsdk.IS_ACTIVE=0 ");
            strbld.Append("and trunc(lsdk.NGAY_DANG_KY) >= trunc(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) ");
            strbld.Append("and trunc(lsdk.NGAY_DANG_KY) <= trunc(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ");
            strbld.Append("GROUP BY lsdk.DAI_LY_ID,dv.DICH_VU_ID, dv.TEN_DICH_VU ");
            strbld.Append("ORDER BY lsdk.DAI_LY_ID) DICHVU_DANGKY ");
            strbld.Append("JOIN(");
            strbld.Append("SELECT  cstc.COSO_ID ,t.TENTINH , h.TENHUYEN , dl.DAI_LY_ID, cstc.TENCOSO, dl.MA_DAI_LY, h.HUYEN_ID, x.XA_ID ");
            strbld.Append("FROM DAI_LY dl ");
            strbld.Append("JOIN COSOTIEMCHUNG cstc ON dl.CO_SO_ID =cstc.COSO_ID ");
            strbld.Append("LEFT JOIN TINH t ON t.TINH_ID = cstc.TINH_ID ");
            strbld.Append("LEFT JOIN HUYEN h ON h.HUYEN_ID = cstc.HUYEN_ID ");
            strbld.Append("LEFT JOIN XA x ON x.XA_ID = cstc.XA_ID      ");
            // Because this WHERE tests IS_ACTIVE on t, h and x, a facility with no matching
            // province, district or commune row is dropped despite the LEFT JOINs.
            strbld.Append("WHERE dl.IS_ACTIVE =0 and cstc.IS_ACTIVE =0 and t.IS_ACTIVE =0 and h.IS_ACTIVE =0 and x.IS_ACTIVE =0 ");
            strbld.Append(BuildQueryAllLocations(SearchParam));
            strbld.Append("group by cstc.COSO_ID , t.TENTINH , h.TENHUYEN , dl.DAI_LY_ID, cstc.TENCOSO, dl.MA_DAI_LY, h.HUYEN_ID, x.XA_ID    ");
            strbld.Append(") DIAPHUONG   ON DIAPHUONG.DAI_LY_ID = DICHVU_DANGKY.DAI_LY_ID ");
            strbld.Append("ORDER BY DIAPHUONG.TENTINH , DIAPHUONG.TENHUYEN ,DIAPHUONG.TENCOSO ");

            Parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            Parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            // PARENTID is bound only when CAP_ID is non-zero, mirroring BuildQueryAllLocations,
            // which adds no placeholder for CAP_ID 0. TU_NGAY, TOI_NGAY and PARENTID are added in
            // the order their placeholders appear.
            if (SearchParam.CAP_ID != 0)
            {
                Parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }

            if (typeExport == 1)
            {
                // ROWNUM is numbered over the already ordered query, so pages follow province,
                // district and facility order. With a 1-based PAGE_NUMBER 3 and PAGE_SIZE 20, rows
                // 41 to 60 are returned. Any typeExport other than 1 returns every row.
                String pqrQuery = "SELECT * FROM (SELECT DT3.*, ROWNUM AS RowNo FROM (" + strbld.ToString() + ") DT3) DT4 WHERE RowNo >= " + (((PAGE_NUMBER - 1) * PAGE_SIZE) + 1) + " AND RowNo <= " + (PAGE_SIZE * PAGE_NUMBER) + "";
                return context.Database.SqlQuery<DoiSoat_DaiLy_View>(pqrQuery, Parameters.ToArray()).ToList();
            }
            return context.Database.SqlQuery<DoiSoat_DaiLy_View>(strbld.ToString(), Parameters.ToArray()).ToList();
        }
        /// <summary>
        /// Counts the rows the reconciliation list would return, one per agent and service pair,
        /// using the same joins, date range and location filter. Any change to the list query's
        /// FROM or WHERE must be repeated here, or the page total will not match the rows.
        /// </summary>
        public decimal GetTongDanhSachDoiSoatDaiLy(BaoCaoSearchBO SearchParam)
        {
            List<OracleParameter> Parameters = new List<OracleParameter>();
            StringBuilder strbld = new StringBuilder();
            strbld.Append("SELECT Count(*) FROM (SELECT DIAPHUONG.TENTINH , DIAPHUONG.TENHUYEN ,DIAPHUONG.TENCOSO ");
            strbld.Append("FROM      (SELECT lsdk.DAI_LY_ID, dv.DICH_VU_ID , dv.TEN_DICH_VU   ");
            strbld.Append("FROM DICH_VU dv ");
            strbld.Append("JOIN LICH_SU_DANG_KY lsdk ON lsdk.DICH_VU_ID = dv.DICH_VU_ID ");
            strbld.Append("WHERE dv.IS_ACTIVE =0 and lsdk.IS_ACTIVE=0 ");
            strbld.Append("and trunc(lsdk.NGAY_DANG_KY) >= trunc(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) ");
            strbld.Append("and trunc(lsdk.NGAY_DANG_KY) <= trunc(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ");
            strbld.Append("GROUP BY lsdk.DAI_LY_ID,dv.DICH_VU_ID, dv.TEN_DICH_VU ");
            strbld.Append("ORDER BY lsdk.DAI_LY_ID) DICHVU_DANGKY ");
            strbld.Append("JOIN(");
            strbld.Append("SELECT  cstc.COSO_ID ,t.TENTINH , h.TENHUYEN , dl.DAI_LY_ID, cstc.TENCOSO, dl.MA_DAI_LY, h.HUYEN_ID, x.XA_ID ");
            strbld.Append("FROM DAI_LY dl ");
            strbld.Append("JOIN COSOTIEMCHUNG cstc ON dl.CO_SO_ID =cstc.COSO_ID ");
            strbld.Append("LEFT JOIN TINH t ON t.TINH_ID = cstc.TINH_ID ");
            strbld.Append("LEFT JOIN HUYEN h ON h.HUYEN_ID = cstc.HUYEN_ID ");
            strbld.Append("LEFT JOIN XA x ON x.XA_ID = cstc.XA_ID      ");
            strbld.Append("WHERE dl.IS_ACTIVE =0 and cstc.IS_ACTIVE =0 and t.IS_ACTIVE =0 and h.IS_ACTIVE =0 and x.IS_ACTIVE =0 ");
            strbld.Append(BuildQueryAllLocations(SearchParam));
            strbld.Append("group by cstc.COSO_ID , t.TENTINH , h.TENHUYEN , dl.DAI_LY_ID, cstc.TENCOSO, dl.MA_DAI_LY, h.HUYEN_ID, x.XA_ID    ");
            strbld.Append(") DIAPHUONG   ON DIAPHUONG.DAI_LY_ID = DICHVU_DANGKY.DAI_LY_ID ");
            strbld.Append("ORDER BY DIAPHUONG.TENTINH , DIAPHUONG.TENHUYEN ,DIAPHUONG.TENCOSO ) ");

            Parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            Parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID != 0)
            {
                Parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            return context.Database.SqlQuery<decimal>(strbld.ToString(), Parameters.ToArray()).FirstOrDefault();
        }
        /// <summary>
        /// Maps CAP_ID 1 to region, 2 to province, 3 to district and 4 to commune, and anything
        /// else to 0. For example, CAP_ID 3 with HUYEN_ID 42 binds 42 as PARENTID.
        /// </summary>
        private int BuildQueryGetParentId(BaoCaoSearchBO SearchParam)
        {
            return SearchParam.CAP_ID == 1 ? SearchParam.VUNG_MIEN_ID :
                SearchParam.CAP_ID == 2 ? SearchParam.TINH_ID :
                SearchParam.CAP_ID == 3 ? SearchParam.HUYEN_ID :
                SearchParam.CAP_ID == 4 ? SearchParam.XA_ID : 0;
        }

        /// <summary>
        /// The fragment refers to the aliases cstc, t, h and x inside the DIAPHUONG subquery.
        /// CAP_ID 0 adds only a space, meaning no location filter, and values outside 0 to 4 add
        /// nothing.
        /// </summary>
        private string BuildQueryAllLocations(BaoCaoSearchBO SearchParam)
        {
            string mybuildsql = "";

            if (SearchParam.CAP_ID == 0)
            {
                mybuildsql += " ";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                mybuildsql += " and cstc.VUNG_MIEN_ID = :PARENTID ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                mybuildsql += " and t.TINH_ID =:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                mybuildsql += " and h.HUYEN_ID =:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                mybuildsql += " and x.XA_ID =:PARENTID ";
            }
            return mybuildsql;
        }

        /// <summary>
        /// Here -1 marks a level as not chosen; the most specific chosen level wins. A province
        /// with district -1 filters by province. A chosen district with commune -1 filters by
        /// district. Otherwise the filter is by commune. With province -1, no filter is added.
        /// </summary>
        private string BuildLocationBaoCaoKinhDoanh(BaoCaoSearchBO SearchParam)
        {
            string BuildSql = String.Empty;
            if (SearchParam.TINH_ID != -1)
            {
                if (SearchParam.HUYEN_ID == -1)
                {
                    BuildSql += " and t.TINH_ID =:PARENTID ";
                }
                else if (SearchParam.XA_ID == -1)
                {
                    BuildSql += " and h.HUYEN_ID =:PARENTID ";
                }
                else
                {
                    BuildSql += " and x.XA_ID =:PARENTID ";
                }
            }
            return BuildSql;
        }
        /// <summary>
        /// Follows the same cascade as BuildLocationBaoCaoKinhDoanh. For example, TINH_ID 1,
        /// HUYEN_ID 7 and XA_ID -1 return 7. The value should be bound only when that method
        /// returned a non-empty fragment.
        /// </summary>
        private int GetParentIdBaoCaoKinhDoanh(BaoCaoSearchBO SearchParam)
        {
            return SearchParam.HUYEN_ID == -1 ? SearchParam.TINH_ID :
                SearchParam.XA_ID == -1 ? SearchParam.HUYEN_ID : SearchParam.XA_ID;
        }
        /// <summary>
        /// Reads the main account balance. An unknown daiLyId yields 0 from FirstOrDefaultAsync,
        /// the same as a zero balance.
        /// </summary>
        public async Task<decimal> LaySoDuTaiKhoan(int daiLyId)
        {
            string sql = "select SO_DU_TAI_KHOAN from DAI_LY where DAI_LY_ID = :daiLyId";
            List<OracleParameter> Parameters = new List<OracleParameter>();
            Parameters.Add(new OracleParameter("daiLyId", daiLyId));

            return await context.Database.SqlQuery<decimal>(sql, Parameters.ToArray()).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Reads the VTPay balance column, the one that CapNhatVTpaySmS credits.
        /// </summary>
        public async Task<decimal> LaySoDuTaiKhoanVTPay(int daiLyId)
        {
            string sql = "select SO_DU_TAI_KHOAN_VTPAY from DAI_LY where DAI_LY_ID = :daiLyId";
            List<OracleParameter> Parameters = new List<OracleParameter>();
            Parameters.Add(new OracleParameter("daiLyId", daiLyId));

            return await context.Database.SqlQuery<decimal>(sql, Parameters.ToArray()).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Lấy thông tin tài khoản TCQG này  theo đại lý
        /// </summary>
        public string GetTaiKhoanTcqg(decimal daiLyId)
        {
            // Returns the login name of a user attached to the agent's facility, with user,
            // facility and agent all required to have IS_ACTIVE 0. With several matching users
            // there is no ORDER BY, so which one QueryFirstOrDefault returns is not fixed; with
            // none it returns null.
            var sql = @"SELECT dm.tendangnhap
                            FROM dm_nguoidung dm
                            JOIN cosotiemchung c
                            ON dm.coso_id = c.coso_id
                            JOIN dai_ly dl
                            ON c.coso_id       = dl.co_so_id
                            WHERE dm.is_active = 0
                            AND c.is_active    = 0
                            AND dl.is_active   = 0
                            AND dl.dai_ly_id   = :DaiLyId";
            // Dapper binds the anonymous object's DaiLyId property to :DaiLyId by name. The using
            // block disposes the connection even if the query throws.
            using (var cn = GetDbConnection())
            {
                cn.Open();
                var result = cn.QueryFirstOrDefault<string>(sql, new { DaiLyId = daiLyId });
                cn.Close();
                return result;
            }       
        }
    }
}
