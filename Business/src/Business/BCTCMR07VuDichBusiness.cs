/*
 * Reads and saves outbreak reports (BC_TCMR07_VU_DICH) and queries them with their detail rows
 * through hand-built Oracle SQL. Single reports go through the generic repository: a lookup by ID,
 * and a save that inserts or updates depending on the ID. The two list queries share one pattern:
 * a LEFT JOIN to the active detail rows, fixed filters on month, year, disease and level, and
 * results mapped by column name onto BCTCMR07VuDichBO. The second query sums the reports that were
 * sent upward, giving one row per district.
 */
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Entity;
using System.Net.Http;
using System.Net.Http.Formatting;
using Business.CommonBusiness;
using System.Net.Http.Headers;
using Oracle.ManagedDataAccess.Client;
using DAL.Repository;

namespace Business.Business
{
    public class BCTCMR07VuDichBusiness : GenericBussiness<BC_TCMR07_VU_DICH>
    {
        /// <summary>
        /// The base class gets null, and the repository is built on the context passed in here
        /// (which may also be null).
        /// </summary>
        public BCTCMR07VuDichBusiness(Entities context = null) : base((Entities)null)
        {
            repository = new GenericRepository<BC_TCMR07_VU_DICH>(context);
        }
        public BCTCMR07VuDichBusiness(string connectionString) : base(connectionString)
        {
            // No parameter is named context here, so this is the inherited context member, read
            // after the base constructor has run.
            repository = new GenericRepository<BC_TCMR07_VU_DICH>(context);
        }
        public BC_TCMR07_VU_DICH GetBC07ByID(decimal BaoCaoID)
        {
            // Returns null when no active report has this ID. Inactive rows are never returned,
            // even when the ID matches.
            return this.All.Where(b => b.IS_ACTIVE == (int)isActive.Active && b.BAO_CAO_ID == BaoCaoID).FirstOrDefault();
        }
        public decimal SaveVuDich(BC_TCMR07_VU_DICH BaoCao)
        {
            try
            {
                // An ID of 0 means a new report, which is inserted; any other ID is treated as an
                // existing row and updated.
                if (BaoCao.BAO_CAO_ID == 0)
                {
                    repository.Insert(BaoCao);
                }
                else
                {
                    repository.Update(BaoCao);
                }
                repository.Save();
                // The ID is read from the entity after Save, so callers get the value the entity
                // holds once the insert or update has been saved.
                return BaoCao.BAO_CAO_ID;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the original message, not
                // the original exception type.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// lấy báo cáo cho danh sách tổng hợp các xã
        /// </summary>
        public List<BCTCMR07VuDichBO> GetDsVuDichByParams(BaoCaoVuDichSearchBO Params)
        {
            // Fixed values such as the active flag and the status are added to the SQL as numeric
            // literals. Values from the search object are bound as named Oracle parameters.
            List<OracleParameter> lstParameters = new List<OracleParameter>();
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT bc.BAO_CAO_ID, bc.TRANG_THAI, ");
            sqlQuery.Append("  bc.XA_ID, bc.HUYEN_ID, bc.TINH_ID, ");
            sqlQuery.Append("  bcct.NGAY_KHOI_PHAT, bcct.TEN_DIA_PHUONG, ");
            sqlQuery.Append("  bcct.BAO_CAO_CHI_TIET_ID, ");
            sqlQuery.Append("  bcct.DUOI_1T_MAC, ");
            sqlQuery.Append("  bcct.DUOI_1T_TIEM_VACXIN, ");
            sqlQuery.Append("  bcct.DUOI_1T_CHET, ");
            sqlQuery.Append("  bcct.TU_1T_4T_MAC, ");
            sqlQuery.Append("  bcct.TU_1T_4T_TIEM_VACXIN, ");
            sqlQuery.Append("  bcct.TU_1T_4T_CHET, ");
            sqlQuery.Append("  bcct.TU_5T_9T_MAC, ");
            sqlQuery.Append("  bcct.TU_5T_9T_TIEM_VACXIN, ");
            sqlQuery.Append("  bcct.TU_5T_9T_CHET, ");
            sqlQuery.Append("  bcct.TU_10T_14T_MAC, ");
            sqlQuery.Append("  bcct.TU_10T_14T_TIEM_VACXIN, ");
            sqlQuery.Append("  bcct.TU_10T_14T_CHET, ");
            sqlQuery.Append("  bcct.TU_15T_MAC, ");
            sqlQuery.Append("  bcct.TU_15T_TIEM_VACXIN, ");
            sqlQuery.Append("  bcct.TU_15T_CHET, ");
            // In Oracle, adding NULL to a number gives NULL, so a total is NULL if any age-group
            // value is NULL. Otherwise, for example, 2+3+0+1+4 gives TONG_SO_MAC 10.
            sqlQuery.Append("  (bcct.DUOI_1T_MAC + bcct.TU_1T_4T_MAC + bcct.TU_5T_9T_MAC + bcct.TU_10T_14T_MAC + bcct.TU_15T_MAC) TONG_SO_MAC, ");
            sqlQuery.Append("  (bcct.DUOI_1T_TIEM_VACXIN + bcct.TU_1T_4T_TIEM_VACXIN + bcct.TU_5T_9T_TIEM_VACXIN + bcct.TU_10T_14T_TIEM_VACXIN + bcct.TU_15T_TIEM_VACXIN) TONG_SO_TIEM_VACXIN, ");
            sqlQuery.Append("  (bcct.DUOI_1T_CHET + bcct.TU_1T_4T_CHET + bcct.TU_5T_9T_CHET + bcct.TU_10T_14T_CHET + bcct.TU_15T_CHET) TONG_SO_CHET, ");
            sqlQuery.Append("  bcct.SO_PHIEU_DIEU_TRA, ");
            sqlQuery.Append("  bcct.KQXN_SO_MAU, ");
            sqlQuery.Append("  bcct.KQXN_DUONG_TINH, ");
            // The dates come back as DD/MM/YYYY strings, not as date values.
            sqlQuery.Append("  TO_CHAR(bcct.THOI_GIAN_DICH_TU_NGAY, 'DD/MM/YYYY') THOI_GIAN_DICH_TU_NGAY, ");
            sqlQuery.Append("  TO_CHAR(bcct.THOI_GIAN_DICH_TOI_NGAY, 'DD/MM/YYYY') THOI_GIAN_DICH_TOI_NGAY, ");
            sqlQuery.Append("  bcct.DIA_PHUONG_ID, ");
            sqlQuery.Append("  bc.CAP, ");
            sqlQuery.Append("  bc.THANG, ");
            sqlQuery.Append("  bc.NAM, ");
            sqlQuery.Append("  bc.BENH_TRUYEN_NHIEM_ID, ");
            sqlQuery.Append("  bc.NGUOI_TAO ");
            sqlQuery.Append("FROM BC_TCMR07_VU_DICH bc ");
            sqlQuery.Append("LEFT JOIN BC_TCMR07_VU_DICH_CHI_TIET bcct ");
            // The active check for details sits in the ON clause, not in WHERE. A report with no
            // active detail rows still appears once, with its detail columns NULL.
            sqlQuery.Append("ON bc.BAO_CAO_ID = bcct.BAO_CAO_ID AND bcct.IS_ACTIVE =  " + (short)isActive.Active);
            sqlQuery.Append("WHERE bc.IS_ACTIVE          =  " + (short)isActive.Active);
            // Month, year, disease and level are always applied, so each call needs all four.
            sqlQuery.Append(" AND bc.THANG                = :pTHANG ");
            lstParameters.Add(new OracleParameter("pTHANG", Params.Thang));
            sqlQuery.Append("AND bc.NAM                  = :pNAM ");
            lstParameters.Add(new OracleParameter("pNAM", Params.Nam));
            sqlQuery.Append("AND bc.BENH_TRUYEN_NHIEM_ID = :pBENH_ID ");
            lstParameters.Add(new OracleParameter("pBENH_ID", Params.BenhID));
            sqlQuery.Append("AND bc.CAP                  = :pCAP_ID ");
            lstParameters.Add(new OracleParameter("pCAP_ID", Params.CapID));
            // Commune, district and province filters are optional: a value of 0 or below leaves
            // that filter out. Several of them can apply together.
            if (Params.XaID > 0)
            {
                sqlQuery.Append("AND bc.XA_ID                = :pXA_ID ");
                lstParameters.Add(new OracleParameter("pXA_ID", Params.XaID));
            }
            if (Params.HuyenID > 0)
            {
                sqlQuery.Append("AND bc.HUYEN_ID                = :pHUYEN_ID ");
                lstParameters.Add(new OracleParameter("pHUYEN_ID", Params.HuyenID));
            }
            if (Params.TinhID > 0)
            {
                sqlQuery.Append("AND bc.TINH_ID                = :pTINH_ID ");
                lstParameters.Add(new OracleParameter("pTINH_ID", Params.TinhID));
            }
            // Any non-null TrangThai, whatever its value, limits the rows to reports with status
            // SentToUpperLevel.
            if (Params.TrangThai != null)
                sqlQuery.Append(" AND bc.TRANG_THAI   = " + (short)BaoCaoStatus.SentToUpperLevel);
            if (Params.BaoCaoID > 0)
            {
                sqlQuery.Append(" AND bc.BAO_CAO_ID       = :pBAO_CAO_ID");
                lstParameters.Add(new OracleParameter("pBAO_CAO_ID", Params.BaoCaoID));
            }
            // Columns are mapped onto BCTCMR07VuDichBO properties by name, so each alias in the
            // SELECT must match a property. ToList runs the query at once.
            return context.Database.SqlQuery<BCTCMR07VuDichBO>(sqlQuery.ToString(), lstParameters.ToArray()).ToList();
        }



        /// <summary>
        /// Adds up the detail figures of sent reports for the given month, year, disease, level and
        /// province, and returns one row per HUYEN_ID under the alias DIA_PHUONG_ID. For example,
        /// two commune reports in one district with DUOI_1T_MAC 2 and 3 give a single row with 5.
        /// </summary>
        public List<BCTCMR07VuDichBO> TongHopSoLieuCacXaTrongHuyen(BaoCaoVuDichSearchBO Params)
        {
            List<OracleParameter> lstParameters = new List<OracleParameter>();
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT bc.HUYEN_ID DIA_PHUONG_ID,  SUM(bcct.DUOI_1T_MAC) DUOI_1T_MAC, ");
            sqlQuery.Append("  SUM(bcct.DUOI_1T_TIEM_VACXIN) DUOI_1T_TIEM_VACXIN, ");
            sqlQuery.Append("  SUM(bcct.DUOI_1T_CHET) DUOI_1T_CHET, ");
            sqlQuery.Append("  SUM(bcct.TU_1T_4T_MAC) TU_1T_4T_MAC, ");
            sqlQuery.Append("  SUM(bcct.TU_1T_4T_TIEM_VACXIN) TU_1T_4T_TIEM_VACXIN, ");
            sqlQuery.Append("  SUM(bcct.TU_1T_4T_CHET) TU_1T_4T_CHET, ");
            sqlQuery.Append("  SUM(bcct.TU_5T_9T_MAC) TU_5T_9T_MAC, ");
            sqlQuery.Append("  SUM(bcct.TU_5T_9T_TIEM_VACXIN) TU_5T_9T_TIEM_VACXIN, ");
            sqlQuery.Append("  SUM(bcct.TU_5T_9T_CHET) TU_5T_9T_CHET, ");
            sqlQuery.Append("  SUM(bcct.TU_10T_14T_MAC) TU_10T_14T_MAC, ");
            sqlQuery.Append("  SUM(bcct.TU_10T_14T_TIEM_VACXIN) TU_10T_14T_TIEM_VACXIN, ");
            sqlQuery.Append("  SUM(bcct.TU_10T_14T_CHET) TU_10T_14T_CHET, ");
            sqlQuery.Append("  SUM(bcct.TU_15T_MAC) TU_15T_MAC, ");
            sqlQuery.Append("  SUM(bcct.TU_15T_TIEM_VACXIN) TU_15T_TIEM_VACXIN, ");
            sqlQuery.Append("  SUM(bcct.TU_15T_CHET) TU_15T_CHET, ");
            // SUM skips NULLs, but a detail row with any NULL age-group value has a NULL total.
            // That row then adds nothing to TONG_SO_MAC, even when its other groups hold numbers.
            sqlQuery.Append("  SUM((bcct.DUOI_1T_MAC + bcct.TU_1T_4T_MAC + bcct.TU_5T_9T_MAC + bcct.TU_10T_14T_MAC + bcct.TU_15T_MAC)) TONG_SO_MAC, ");
            sqlQuery.Append("  SUM((bcct.DUOI_1T_TIEM_VACXIN + bcct.TU_1T_4T_TIEM_VACXIN + bcct.TU_5T_9T_TIEM_VACXIN + bcct.TU_10T_14T_TIEM_VACXIN + bcct.TU_15T_TIEM_VACXIN)) TONG_SO_TIEM_VACXIN, ");
            sqlQuery.Append("  SUM((bcct.DUOI_1T_CHET + bcct.TU_1T_4T_CHET + bcct.TU_5T_9T_CHET + bcct.TU_10T_14T_CHET + bcct.TU_15T_CHET)) TONG_SO_CHET, ");
            sqlQuery.Append("  SUM(bcct.SO_PHIEU_DIEU_TRA) SO_PHIEU_DIEU_TRA, ");
            sqlQuery.Append("  SUM(bcct.KQXN_SO_MAU) KQXN_SO_MAU, ");
            sqlQuery.Append("  SUM(bcct.KQXN_DUONG_TINH) KQXN_DUONG_TINH, ");
            // The earliest onset date and the earliest start of the outbreak period are kept,
            // together with the latest end. Only the two period dates are turned into strings.
            sqlQuery.Append("  MIN(bcct.NGAY_KHOI_PHAT) NGAY_KHOI_PHAT, ");
            sqlQuery.Append("  TO_CHAR(MIN(bcct.THOI_GIAN_DICH_TU_NGAY), 'DD/MM/YYYY') THOI_GIAN_DICH_TU_NGAY, ");
            sqlQuery.Append("  TO_CHAR(MAX(bcct.THOI_GIAN_DICH_TOI_NGAY), 'DD/MM/YYYY') THOI_GIAN_DICH_TOI_NGAY ");
            sqlQuery.Append("FROM BC_TCMR07_VU_DICH bc ");
            sqlQuery.Append("LEFT JOIN BC_TCMR07_VU_DICH_CHI_TIET bcct ");
            sqlQuery.Append("ON bc.BAO_CAO_ID            = bcct.BAO_CAO_ID AND bcct.IS_ACTIVE          =  " + (short)isActive.Active);
            sqlQuery.Append("WHERE bc.IS_ACTIVE          =  " + (short)isActive.Active);
            // Unlike the list query, this status filter always applies, so only reports sent to
            // the upper level are counted.
            sqlQuery.Append(" AND bc.TRANG_THAI                = " + (short)BaoCaoStatus.SentToUpperLevel);
            sqlQuery.Append(" AND bc.THANG                = :pTHANG ");
            lstParameters.Add(new OracleParameter("pTHANG", Params.Thang));
            sqlQuery.Append("AND bc.NAM                  = :pNAM ");
            lstParameters.Add(new OracleParameter("pNAM", Params.Nam));
            sqlQuery.Append("AND bc.BENH_TRUYEN_NHIEM_ID = :pBENH_ID ");
            lstParameters.Add(new OracleParameter("pBENH_ID", Params.BenhID));
            sqlQuery.Append("AND bc.CAP                  = :pCAP_ID ");
            lstParameters.Add(new OracleParameter("pCAP_ID", Params.CapID));
            // The province filter always applies here, even when TinhID is 0, in which case only
            // rows with TINH_ID 0 would match.
            sqlQuery.Append("AND bc.TINH_ID                = :pTINH_ID ");
            lstParameters.Add(new OracleParameter("pTINH_ID", Params.TinhID));
            // Grouping is by district only, so all communes and reports within a district fold
            // into one row.
            sqlQuery.Append("GROUP BY bc.HUYEN_ID  ");
            return context.Database.SqlQuery<BCTCMR07VuDichBO>(sqlQuery.ToString(), lstParameters.ToArray()).ToList();
        }

    }
}
