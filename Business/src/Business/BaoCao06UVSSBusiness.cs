/*
 * Reads and writes BC_TCMR06_UVSS report headers and their BC_TCMR06_UVSS_CHI_TIET detail rows in
 * Oracle. Saving goes through the generic repository. Every read builds its SQL text by hand and
 * runs it either through the inherited context's Database.SqlQuery or through the inherited Query
 * helper with Dapper parameters. Most reads share one pattern: they keep only rows with IS_ACTIVE
 * = 0, narrow by the caller's level (XA, HUYEN or TINH) and its place id, then by THANG and NAM.
 * The lower-level queries look one level below the caller's level and consider only reports with
 * TRANG_THAI = 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Model.TCMR;
using Business.CommonBusiness;
using DAL.Repository;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using Business.CommonHelper;

namespace Business.Business
{
    public class BaoCao06UVSSBusiness : GenericBussiness<BC_TCMR06_UVSS>
    {
        /// <summary>
        /// Builds the repository over the supplied context, which may be null, while handing the
        /// base constructor null. The methods below read through the inherited context member, not
        /// through this argument.
        /// </summary>
        public BaoCao06UVSSBusiness(Entities context = null)
            : base((Entities)null)
        {
            repository = new GenericRepository<BC_TCMR06_UVSS>(context);
        }

        /// <summary>
        /// No parameter shadows the name here, so the repository is built over the inherited
        /// context once the base constructor has run with the connection string.
        /// </summary>
        public BaoCao06UVSSBusiness(string connectionString)
            : base (connectionString)
        {
            repository = new GenericRepository<BC_TCMR06_UVSS>(context);
        }

        // luu thong tin bao cao 06
        public decimal SaveBC06(BC_TCMR06_UVSS BaoCao)
        {
            try
            {
                // A zero BAO_CAO_ID marks a report not yet stored, so it is inserted. Any other id
                // is treated as an existing row and updated.
                if (BaoCao.BAO_CAO_ID == 0)
                {
                    repository.Insert(BaoCao);
                }
                else
                {
                    repository.Update(BaoCao);
                }
                // Nothing reaches the database until Save, and both branches rely on this single
                // call.
                repository.Save();
                // The id is read after Save, so a key written back to the entity during saving is
                // what the caller gets. For an update it is simply the id that was passed in.
                return BaoCao.BAO_CAO_ID;
            }
            catch (Exception ex)
            {
                // Rewraps any failure as a plain Exception holding only the original message, so
                // callers cannot catch by the original exception type or see its inner details.
                throw new Exception(ex.Message);
            }
        }

        // lay thong tin cua bao cao 06
        public BC_TCMR06_UVSS GetBaoCao06ByID(decimal BAO_CAO_ID)
        {
            // Returns null when no active report has this id. A row whose IS_ACTIVE is anything
            // other than 0 is treated as absent.
            return context.BC_TCMR06_UVSS.Where(o => o.BAO_CAO_ID == BAO_CAO_ID && o.IS_ACTIVE == 0).FirstOrDefault();
        }

        // lay danh sach dien bien ban dau bao cao 06 
        public List<BaoCao06UVSSBO> GetSoLieuBaoCao06UVSSPhanTrang(BaoCao06SearchBO SearchParam, int PageSize)
        {
            // Parameters are collected in the same order as their placeholders appear in the final
            // SQL: the level-specific ones first, then pTHANG and pNAM. Adding a condition means
            // adding its parameter at the matching spot.
            List<OracleParameter> listParam = new List<OracleParameter>();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT bcct.HO_TEN_TRE, ");
            strSql.Append("  bcct.GIOI_TINH, ");
            strSql.Append("  bcct.HO_TEN_ME, ");
            strSql.Append("  bcct.DIA_CHI, ");
            strSql.Append("  TO_CHAR(bcct.NGAY_SINH, 'DD/MM/YYYY') NGAY_SINH, ");
            strSql.Append("  TO_CHAR(bcct.NGAY_CHET, 'DD/MM/YYYY') NGAY_CHET, ");
            strSql.Append("  bcct.DUOC_DIEU_TRA, ");
            strSql.Append("  bcct.UON_VAN_SO_SINH, ");
            strSql.Append("  bcct.SO_LIEU_UVSS_ME_TIEM_CO_PHIEU, ");
            strSql.Append("  bcct.SO_LIEU_UVSS_ME_TIEM_KO_PHIEU, ");
            strSql.Append("  bcct.BAO_CAO_CHI_TIET_ID, ");
            strSql.Append("  bc.BAO_CAO_ID, ");
            strSql.Append("  bc.TRANG_THAI, ");
            strSql.Append("  bc.NGUOI_TAO, ");
            strSql.Append("  bc.CAP ");
            strSql.Append("FROM BC_TCMR06_UVSS bc ");
            // The LEFT JOIN, with the detail activity check inside ON, keeps a report that has no
            // active details. Such a report returns one row whose child columns are null, so it
            // still shows up with its BAO_CAO_ID and status.
            strSql.Append("LEFT JOIN BC_TCMR06_UVSS_CHI_TIET bcct ");
            strSql.Append("ON bc.BAO_CAO_ID   = bcct.BAO_CAO_ID ");
            strSql.Append("AND bcct.IS_ACTIVE = 0 ");
            strSql.Append("WHERE bc.IS_ACTIVE = 0 ");
            // CAP_ID chooses both which place id is matched and the CAP value the report must
            // carry. For example, CAP_ID = XA filters on XA_ID = SearchParam.XA_ID and CAP = XA.
            // Any other CAP_ID adds no place filter, so reports from every place for that month
            // and year come back.
            if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.XA)
            {
                strSql.Append("AND bc.XA_ID       = :pXA_ID ");
                strSql.Append("AND bc.CAP       = :pCAP_ID ");
                listParam.Add(new OracleParameter("pXA_ID", SearchParam.XA_ID));
                listParam.Add(new OracleParameter("pCAP_ID", SearchParam.CAP_ID));
            }
            else if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.HUYEN)
            {
                strSql.Append("AND bc.HUYEN_ID       = :pHUYEN_ID ");
                strSql.Append("AND bc.CAP       = :pCAP_ID ");
                listParam.Add(new OracleParameter("pHUYEN_ID", SearchParam.HUYEN_ID));
                listParam.Add(new OracleParameter("pCAP_ID", SearchParam.CAP_ID));
            }
            else if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.TINH)
            {
                strSql.Append("AND bc.TINH_ID       = :pTINH_ID ");
                strSql.Append("AND bc.CAP       = :pCAP_ID ");
                listParam.Add(new OracleParameter("pTINH_ID", SearchParam.TINH_ID));
                listParam.Add(new OracleParameter("pCAP_ID", SearchParam.CAP_ID));
            }
            strSql.Append("AND bc.THANG       = :pTHANG ");
            strSql.Append("AND bc.NAM         = :pNAM ");
            // Ordering happens inside the inner query so that ROWNUM, assigned by the outer
            // wrapper, numbers rows in name order. In ascending order Oracle puts null names last,
            // which is where rows for empty reports land.
            strSql.Append("ORDER BY bcct.HO_TEN_TRE ");
            // Slices rows by ROWNUM: page N of size S keeps RowNo from (N-1)*S+1 to N*S, so
            // PageNumber 3 with PageSize 20 gives rows 41 to 60. The bounds are concatenated into
            // the text as integers rather than bound. PageNumber 0 yields the range -19 to 0,
            // which matches nothing because RowNo starts at 1.
            string QueryTotal = "SELECT * FROM (SELECT DT3.*, ROWNUM AS RowNo FROM (" + strSql.ToString() + ") DT3) DT4 WHERE RowNo >= " + (((SearchParam.PageNumber - 1) * PageSize) + 1) + " AND RowNo <= " + PageSize * SearchParam.PageNumber;
            // These are added after the level parameters to follow placeholder order, pTHANG
            // before pNAM.
            listParam.Add(new OracleParameter("pTHANG", SearchParam.THANG));
            listParam.Add(new OracleParameter("pNAM", SearchParam.NAM));
            // Rows map by column name onto BaoCao06UVSSBO. A page past the last row returns an
            // empty list.
            return context.Database.SqlQuery<BaoCao06UVSSBO>(QueryTotal, listParam.ToArray()).ToList();
        }

        /// <summary>
        /// Counts active detail rows under the same filters as the list methods. Because of the
        /// inner join, a report with no active details adds 0, whereas the list methods return one
        /// null-detail row for it. The count can therefore be lower than the number of listed rows.
        /// </summary>
        public int CountTongSoLuongCaBenh(BaoCao06SearchBO SearchParam)
        {
            List<OracleParameter> listParam = new List<OracleParameter>();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT COUNT(*) ");
            strSql.Append("FROM BC_TCMR06_UVSS bc ");
            strSql.Append("JOIN BC_TCMR06_UVSS_CHI_TIET bcct ");
            strSql.Append("ON bc.BAO_CAO_ID   = bcct.BAO_CAO_ID ");
            strSql.Append("WHERE bc.IS_ACTIVE = 0 ");
            strSql.Append("AND bcct.IS_ACTIVE = 0 ");
            if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.XA)
            {
                strSql.Append("AND bc.XA_ID       = :pXA_ID ");
                strSql.Append("AND bc.CAP       = :pCAP_ID ");
                listParam.Add(new OracleParameter("pXA_ID", SearchParam.XA_ID));
                listParam.Add(new OracleParameter("pCAP_ID", SearchParam.CAP_ID));
            }
            else if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.HUYEN)
            {
                strSql.Append("AND bc.HUYEN_ID       = :pHUYEN_ID ");
                strSql.Append("AND bc.CAP       = :pCAP_ID ");
                listParam.Add(new OracleParameter("pHUYEN_ID", SearchParam.HUYEN_ID));
                listParam.Add(new OracleParameter("pCAP_ID", SearchParam.CAP_ID));
            }
            else if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.TINH)
            {
                strSql.Append("AND bc.TINH_ID       = :pTINH_ID ");
                strSql.Append("AND bc.CAP       = :pCAP_ID ");
                listParam.Add(new OracleParameter("pTINH_ID", SearchParam.TINH_ID));
                listParam.Add(new OracleParameter("pCAP_ID", SearchParam.CAP_ID));
            }
            strSql.Append("AND bc.THANG       = :pTHANG ");
            strSql.Append("AND bc.NAM         = :pNAM ");
            listParam.Add(new OracleParameter("pTHANG", SearchParam.THANG));
            listParam.Add(new OracleParameter("pNAM", SearchParam.NAM));
            // COUNT(*) always yields exactly one row, so FirstOrDefault returns the count itself,
            // which is 0 when nothing matches.
            return context.Database.SqlQuery<int>(strSql.ToString(), listParam.ToArray()).FirstOrDefault();
        }

        // lay danh sach dien bien ban dau bao cao 06 
        public List<BaoCao06UVSSBO> GetSoLieuBaoCao06UVSS(BaoCao06SearchBO SearchParam)
        {
            // Runs the same query as the paged version without the ROWNUM slice and returns every
            // matching row. The columns are in a different order, but results map by column name
            // onto the same BaoCao06UVSSBO.
            List<OracleParameter> listParam = new List<OracleParameter>();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT bcct.HO_TEN_TRE, ");
            strSql.Append("  bcct.GIOI_TINH, ");
            strSql.Append("  bcct.HO_TEN_ME, ");
            strSql.Append("  bcct.DIA_CHI, ");
            strSql.Append("  TO_CHAR(bcct.NGAY_SINH, 'DD/MM/YYYY') NGAY_SINH, ");
            strSql.Append("  TO_CHAR(bcct.NGAY_CHET, 'DD/MM/YYYY') NGAY_CHET, ");
            strSql.Append("  bcct.DUOC_DIEU_TRA, ");
            strSql.Append("  bcct.UON_VAN_SO_SINH, ");
            strSql.Append("  bcct.SO_LIEU_UVSS_ME_TIEM_CO_PHIEU, ");
            strSql.Append("  bcct.SO_LIEU_UVSS_ME_TIEM_KO_PHIEU, ");
            strSql.Append("  bc.TRANG_THAI, ");
            strSql.Append("  bc.NGUOI_TAO, ");
            strSql.Append("  bc.CAP, ");
            strSql.Append("  bcct.BAO_CAO_CHI_TIET_ID, ");
            strSql.Append("  bc.BAO_CAO_ID ");
            strSql.Append("FROM BC_TCMR06_UVSS bc ");
            strSql.Append("LEFT JOIN BC_TCMR06_UVSS_CHI_TIET bcct ");
            strSql.Append("ON bc.BAO_CAO_ID   = bcct.BAO_CAO_ID ");
            strSql.Append("AND bcct.IS_ACTIVE = 0 ");
            strSql.Append("WHERE bc.IS_ACTIVE = 0 ");
            if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.XA)
            {
                strSql.Append("AND bc.XA_ID       = :pXA_ID ");
                strSql.Append("AND bc.CAP       = :pCAP_ID ");
                listParam.Add(new OracleParameter("pXA_ID", SearchParam.XA_ID));
                listParam.Add(new OracleParameter("pCAP_ID", SearchParam.CAP_ID));
            }
            else if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.HUYEN)
            {
                strSql.Append("AND bc.HUYEN_ID       = :pHUYEN_ID ");
                strSql.Append("AND bc.CAP       = :pCAP_ID ");
                listParam.Add(new OracleParameter("pHUYEN_ID", SearchParam.HUYEN_ID));
                listParam.Add(new OracleParameter("pCAP_ID", SearchParam.CAP_ID));
            }
            else if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.TINH)
            {
                strSql.Append("AND bc.TINH_ID       = :pTINH_ID ");
                strSql.Append("AND bc.CAP       = :pCAP_ID ");
                listParam.Add(new OracleParameter("pTINH_ID", SearchParam.TINH_ID));
                listParam.Add(new OracleParameter("pCAP_ID", SearchParam.CAP_ID));
            }
            strSql.Append("AND bc.THANG       = :pTHANG ");
            strSql.Append("AND bc.NAM         = :pNAM ");
            strSql.Append("ORDER BY bcct.HO_TEN_TRE ");
            listParam.Add(new OracleParameter("pTHANG", SearchParam.THANG));
            listParam.Add(new OracleParameter("pNAM", SearchParam.NAM));
            return context.Database.SqlQuery<BaoCao06UVSSBO>(strSql.ToString(), listParam.ToArray()).ToList();
        }

        // lay danh sach dien bien ban dau bao cao 06 tuyen duoi
        public List<BaoCao06UVSSBO> BC06TongHopTuyenDuoi(BaoCao06SearchBO SearchParam)
        {
            // Uses DynamicParameters with the inherited Query helper rather than OracleParameter
            // with SqlQuery. Names are given without the colon that the placeholders carry.
            DynamicParameters parammeters = new DynamicParameters();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT bcct.HO_TEN_TRE, ");
            strSql.Append("  bcct.GIOI_TINH, ");
            strSql.Append("  bcct.HO_TEN_ME, ");
            strSql.Append("  bcct.DIA_CHI, ");
            strSql.Append("  TO_CHAR(bcct.NGAY_SINH, 'DD/MM/YYYY') NGAY_SINH, ");
            strSql.Append("  TO_CHAR(bcct.NGAY_CHET, 'DD/MM/YYYY') NGAY_CHET, ");
            strSql.Append("  bcct.DUOC_DIEU_TRA, ");
            strSql.Append("  bcct.UON_VAN_SO_SINH, ");
            strSql.Append("  bcct.SO_LIEU_UVSS_ME_TIEM_CO_PHIEU, ");
            strSql.Append("  bcct.SO_LIEU_UVSS_ME_TIEM_KO_PHIEU, ");
            strSql.Append("  bcct.BAO_CAO_CHI_TIET_ID, ");
            strSql.Append("  bc.BAO_CAO_ID ");
            strSql.Append("FROM BC_TCMR06_UVSS bc ");
            strSql.Append("LEFT JOIN BC_TCMR06_UVSS_CHI_TIET bcct ");
            strSql.Append("ON bc.BAO_CAO_ID   = bcct.BAO_CAO_ID ");
            strSql.Append("AND bcct.IS_ACTIVE = 0 ");

            // For a HUYEN caller, collects commune-level reports in that district, with CAP forced
            // to XA rather than the caller's CAP_ID. Inner joins require active XA, HUYEN and TINH
            // rows plus an active COSOTIEMCHUNG row with PHANLOAI 0 on the commune. Reports
            // failing any join are dropped, and a commune with two such facility rows repeats
            // every detail row.
            if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.HUYEN)
            {
                strSql.Append("JOIN XA x ");
                strSql.Append("ON bc.XA_ID     = x.XA_ID ");                
                strSql.Append("AND x.IS_ACTIVE = 0 ");

                strSql.Append("JOIN HUYEN h ");
                strSql.Append("ON bc.HUYEN_ID  = h.HUYEN_ID ");
                strSql.Append("AND h.IS_ACTIVE = 0 ");

                strSql.Append("JOIN TINH t ");
                strSql.Append("ON bc.TINH_ID      = t.TINH_ID ");
                strSql.Append("AND t.IS_ACTIVE    = 0 ");

                strSql.Append("JOIN COSOTIEMCHUNG cstc ");
                strSql.Append("ON cstc.XA_ID       = x.XA_ID ");
                strSql.Append("AND cstc.PHANLOAI = 0 ");
                strSql.Append("AND cstc.IS_ACTIVE  = 0 ");

                strSql.Append("WHERE bc.IS_ACTIVE = 0 ");
                strSql.Append("AND bc.HUYEN_ID       = :pHUYEN_ID ");
                strSql.Append("AND bc.CAP       = :pCAP_ID ");
                parammeters.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
                parammeters.Add("pCAP_ID", (int)Constant.CAP_DIA_DANH.XA);
            }
            else if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.TINH)
            {
                // For a TINH caller, collects district-level reports in the province, with CAP
                // forced to HUYEN. The facility join needs a district-level COSOTIEMCHUNG row,
                // meaning one whose XA_ID is null.
                strSql.Append("JOIN HUYEN h ");
                strSql.Append("ON bc.HUYEN_ID  = h.HUYEN_ID ");
                strSql.Append("AND h.IS_ACTIVE = 0 ");

                strSql.Append("JOIN TINH t ");
                strSql.Append("ON bc.TINH_ID      = t.TINH_ID ");
                strSql.Append("AND t.IS_ACTIVE    = 0 ");

                strSql.Append("JOIN COSOTIEMCHUNG cstc ");
                strSql.Append("ON cstc.HUYEN_ID       = h.HUYEN_ID ");
                strSql.Append("AND cstc.XA_ID is null AND cstc.PHANLOAI = 0 ");
                strSql.Append("AND cstc.IS_ACTIVE  = 0 ");

                strSql.Append("WHERE bc.IS_ACTIVE = 0 ");
                strSql.Append("AND bc.TINH_ID       = :pTINH_ID ");
                strSql.Append("AND bc.CAP       = :pCAP_ID ");
                parammeters.Add("pTINH_ID", SearchParam.TINH_ID);
                parammeters.Add("pCAP_ID", (int)Constant.CAP_DIA_DANH.HUYEN);
            }
            strSql.Append("AND bc.THANG       = :pTHANG ");
            strSql.Append("AND bc.NAM         = :pNAM ");
            // Only lower-level reports with TRANG_THAI = 1 are gathered. Reports in any other
            // status are left out of the roll-up.
            strSql.Append("AND bc.TRANG_THAI  = 1 ");
            strSql.Append("ORDER BY bcct.HO_TEN_TRE ");
            parammeters.Add("pTHANG", SearchParam.THANG);
            parammeters.Add("pNAM", SearchParam.NAM);
            return Query<BaoCao06UVSSBO>(strSql.ToString(), parammeters).ToList();
        }
        // lay danh sach dien bien ban dau bao cao 06 
        public List<BaoCao06UVSSBO> GetSoLieuBC06ByBaoCaoID(decimal BAO_CAO_ID)
        {
            // Returns one report's details by id, adding THANG and NAM so the caller knows the
            // period. An absent or inactive report yields an empty list. A report with no active
            // details yields a single row with null detail columns.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT bcct.HO_TEN_TRE, ");
            strSql.Append("  bcct.GIOI_TINH, ");
            strSql.Append("  bcct.HO_TEN_ME, ");
            strSql.Append("  bcct.DIA_CHI, ");
            strSql.Append("  TO_CHAR(bcct.NGAY_SINH, 'DD/MM/YYYY') NGAY_SINH, ");
            strSql.Append("  TO_CHAR(bcct.NGAY_CHET, 'DD/MM/YYYY') NGAY_CHET, ");
            strSql.Append("  bcct.DUOC_DIEU_TRA, ");
            strSql.Append("  bcct.UON_VAN_SO_SINH, ");
            strSql.Append("  bcct.SO_LIEU_UVSS_ME_TIEM_CO_PHIEU, ");
            strSql.Append("  bcct.SO_LIEU_UVSS_ME_TIEM_KO_PHIEU, ");
            strSql.Append("  bcct.BAO_CAO_CHI_TIET_ID, ");
            strSql.Append("  bc.BAO_CAO_ID, ");
            strSql.Append("  bc.THANG, ");
            strSql.Append("  bc.NAM ");
            strSql.Append("FROM BC_TCMR06_UVSS bc ");
            strSql.Append("LEFT JOIN BC_TCMR06_UVSS_CHI_TIET bcct ");
            strSql.Append("ON bc.BAO_CAO_ID   = bcct.BAO_CAO_ID ");
            strSql.Append("AND bcct.IS_ACTIVE = 0 ");
            strSql.Append("WHERE bc.IS_ACTIVE = 0 ");
            strSql.Append("AND bc.BAO_CAO_ID       = :pBAO_CAO_ID ");
            strSql.Append("ORDER BY bcct.HO_TEN_TRE ");
            List<OracleParameter> listParam = new List<OracleParameter>();
            listParam.Add(new OracleParameter("pBAO_CAO_ID", BAO_CAO_ID));
            return context.Database.SqlQuery<BaoCao06UVSSBO>(strSql.ToString(), listParam.ToArray()).ToList();
        }

        /// <summary>
        /// Lists the places one level below the caller that have no active TRANG_THAI = 1 report
        /// for the month and year. That means communes of the district for a HUYEN caller and
        /// districts of the province for a TINH caller, each with an id and name shaped as
        /// DIA_PHUONG_ID and TEN_DIA_PHUONG.
        /// </summary>
        public List<DiaPhuongBO> GetThongTinXaChuaGuiBaoCao(BaoCao06SearchBO SearchParam)
        {
            List<OracleParameter> listParam = new List<OracleParameter>();
            StringBuilder strSql = new StringBuilder();
            if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.HUYEN)
            {
                strSql.Append("SELECT x.XA_ID DIA_PHUONG_ID, ");
                strSql.Append("  x.TENXA TEN_DIA_PHUONG ");
                strSql.Append("FROM XA x ");
                strSql.Append("JOIN COSOTIEMCHUNG cstc ");
                // Only communes with an active COSOTIEMCHUNG row of PHANLOAI 0 are candidates, so
                // a commune without one never appears as missing.
                strSql.Append("ON x.XA_ID         = cstc.XA_ID ");
                strSql.Append("AND cstc.PHANLOAI   = 0 ");
                strSql.Append("WHERE x.HUYEN_ID   = :pHUYEN_ID1 ");
                strSql.Append("AND x.IS_ACTIVE    = 0 ");
                strSql.Append("AND cstc.IS_ACTIVE = 0 ");
                strSql.Append("AND x.XA_ID NOT   IN ");
                strSql.Append("  (SELECT bc.XA_ID ");
                strSql.Append("  FROM BC_TCMR06_UVSS bc ");
                strSql.Append("  WHERE bc.TRANG_THAI = 1 ");
                strSql.Append("  AND bc.IS_ACTIVE    = 0 ");
                strSql.Append("  AND bc.HUYEN_ID     = :pHUYEN_ID2 ");
                strSql.Append("  AND bc.CAP          = :pCAP_ID ");
                strSql.Append("  AND bc.THANG        = :pTHANG ");
                strSql.Append("  AND bc.NAM          = :pNAM ");
                strSql.Append("  ) ");
                strSql.Append("ORDER BY x.XA_ID");
                // The district id is supplied twice under two names because the text has two
                // placeholders, one in the outer filter and one in the subquery. Each placeholder
                // gets its own list entry, in text order.
                listParam.Add(new OracleParameter("pHUYEN_ID1", SearchParam.HUYEN_ID));
                listParam.Add(new OracleParameter("pHUYEN_ID2", SearchParam.HUYEN_ID));
                // The subquery matches reports stored at XA level, the level directly below the
                // HUYEN caller.
                listParam.Add(new OracleParameter("pCAP_ID", (int)Constant.CAP_DIA_DANH.XA));
                listParam.Add(new OracleParameter("pTHANG", SearchParam.THANG));
                listParam.Add(new OracleParameter("pNAM", SearchParam.NAM));
            }
            else if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.TINH)
            {
                strSql.Append("SELECT h.HUYEN_ID DIA_PHUONG_ID, ");
                strSql.Append("  h.TENHUYEN TEN_DIA_PHUONG ");
                strSql.Append("FROM HUYEN h ");
                strSql.Append("JOIN COSOTIEMCHUNG cstc ");
                strSql.Append("ON h.HUYEN_ID       = cstc.HUYEN_ID ");
                // District candidates need a district-level facility row, which is marked by XA_ID
                // IS NULL.
                strSql.Append("AND cstc.XA_ID     IS NULL ");
                strSql.Append("AND cstc.PHANLOAI   = 0 ");
                strSql.Append("WHERE h.TINH_ID     = :pTINH_ID1 ");
                strSql.Append("AND h.IS_ACTIVE     = 0 ");
                strSql.Append("AND cstc.IS_ACTIVE  = 0 ");
                strSql.Append("AND h.HUYEN_ID NOT IN ");
                strSql.Append("  (SELECT bc.HUYEN_ID ");
                strSql.Append("  FROM BC_TCMR06_UVSS bc ");
                strSql.Append("  WHERE bc.TRANG_THAI = 1 ");
                strSql.Append("  AND bc.IS_ACTIVE    = 0 ");
                strSql.Append("  AND bc.TINH_ID      = :pTINH_ID2 ");
                strSql.Append("  AND bc.CAP          = :pCAP_ID ");
                strSql.Append("  AND bc.THANG        = :pTHANG ");
                strSql.Append("  AND bc.NAM          = :pNAM ");
                strSql.Append("  ) ");
                strSql.Append("ORDER BY h.HUYEN_ID");
                listParam.Add(new OracleParameter("pTINH_ID1", SearchParam.TINH_ID));
                listParam.Add(new OracleParameter("pTINH_ID2", SearchParam.TINH_ID));
                // The subquery matches reports stored at HUYEN level, the level directly below the
                // TINH caller.
                listParam.Add(new OracleParameter("pCAP_ID", (int)Constant.CAP_DIA_DANH.HUYEN));
                listParam.Add(new OracleParameter("pTHANG", SearchParam.THANG));
                listParam.Add(new OracleParameter("pNAM", SearchParam.NAM));
            }
            return context.Database.SqlQuery<DiaPhuongBO>(strSql.ToString(), listParam.ToArray()).ToList();
        }

        /// <summary>
        /// Returns the headers of submitted reports (TRANG_THAI = 1) from one level below the
        /// caller. It uses the same place and facility joins as BC06TongHopTuyenDuoi but fetches no
        /// detail rows.
        /// </summary>
        public List<BC_TCMR06_UVSS> GetDsBaoCaoDaGuiTuyenTren(BaoCao06SearchBO SearchParam)
        {
            List<OracleParameter> listParam = new List<OracleParameter>();
            StringBuilder strSql = new StringBuilder();
            // SELECT * spans the joined tables as well, and the rows are mapped by column name
            // onto BC_TCMR06_UVSS.
            strSql.Append("SELECT * ");
            strSql.Append("FROM BC_TCMR06_UVSS bc ");
            if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.HUYEN)
            {
                strSql.Append("JOIN XA x ");
                strSql.Append("ON bc.XA_ID     = x.XA_ID ");
                strSql.Append("AND x.IS_ACTIVE = 0 ");

                strSql.Append("JOIN HUYEN h ");
                strSql.Append("ON bc.HUYEN_ID  = h.HUYEN_ID ");
                strSql.Append("AND h.IS_ACTIVE = 0 ");

                strSql.Append("JOIN TINH t ");
                strSql.Append("ON bc.TINH_ID      = t.TINH_ID ");
                strSql.Append("AND t.IS_ACTIVE    = 0 ");

                strSql.Append("JOIN COSOTIEMCHUNG cstc ");
                strSql.Append("ON cstc.XA_ID       = x.XA_ID ");
                strSql.Append("AND cstc.PHANLOAI = 0 ");
                strSql.Append("AND cstc.IS_ACTIVE  = 0 ");

                strSql.Append("WHERE bc.TRANG_THAI = 1 ");
                strSql.Append("AND bc.IS_ACTIVE    = 0 ");
                strSql.Append("AND bc.HUYEN_ID       = :pHUYEN_ID ");
                strSql.Append("AND bc.CAP       = :pCAP_ID ");
                listParam.Add(new OracleParameter("pHUYEN_ID", SearchParam.HUYEN_ID));
                // The CAP filter is XA rather than the caller's level, so a district sees its
                // communes' reports.
                listParam.Add(new OracleParameter("pCAP_ID", (int)Constant.CAP_DIA_DANH.XA));
            }
            else if (SearchParam.CAP_ID == (int)Constant.CAP_DIA_DANH.TINH)
            {
                strSql.Append("JOIN HUYEN h ");
                strSql.Append("ON bc.HUYEN_ID  = h.HUYEN_ID ");
                strSql.Append("AND h.IS_ACTIVE = 0 ");

                strSql.Append("JOIN TINH t ");
                strSql.Append("ON bc.TINH_ID      = t.TINH_ID ");
                strSql.Append("AND t.IS_ACTIVE    = 0 ");

                strSql.Append("JOIN COSOTIEMCHUNG cstc ");
                strSql.Append("ON cstc.HUYEN_ID      = h.HUYEN_ID ");
                strSql.Append("AND cstc.XA_ID is null AND cstc.PHANLOAI = 0 ");
                strSql.Append("AND cstc.IS_ACTIVE  = 0 ");

                strSql.Append("WHERE bc.TRANG_THAI = 1 ");
                strSql.Append("AND bc.IS_ACTIVE    = 0 ");
                strSql.Append("AND bc.TINH_ID       = :pTINH_ID ");
                strSql.Append("AND bc.CAP       = :pCAP_ID ");
                listParam.Add(new OracleParameter("pTINH_ID", SearchParam.TINH_ID));
                // The CAP filter is HUYEN, so a province sees its districts' reports.
                listParam.Add(new OracleParameter("pCAP_ID", (int)Constant.CAP_DIA_DANH.HUYEN));
            }
            strSql.Append("AND bc.THANG        = :pTHANG ");
            // This last fragment has no trailing space, so any condition appended after it needs a
            // leading space.
            strSql.Append("AND bc.NAM          = :pNAM");
            listParam.Add(new OracleParameter("pTHANG", SearchParam.THANG));
            listParam.Add(new OracleParameter("pNAM", SearchParam.NAM));
            return context.Database.SqlQuery<BC_TCMR06_UVSS>(strSql.ToString(), listParam.ToArray()).ToList();
        }
    }
}
