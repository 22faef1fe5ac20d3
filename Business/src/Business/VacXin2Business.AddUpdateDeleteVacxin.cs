/*
 * Manages vaccine records in VACXIN_2 and the queries built around them, using the context and
 * repository shared through the GenericBussiness base. Adding or updating a vaccine first saves
 * the vaccine row through the repository. It then parses a comma-separated id list and writes the
 * VACXIN_KHANG_NGUYEN link rows through VacxinKhangNguyenBusiness, whose Save runs last. Deleting
 * only changes the IS_ACTIVE flag and does not remove the row. The read methods either project
 * active vaccines with LINQ or run Oracle SQL through Database.SqlQuery, where column aliases must
 * match the result type's property names; the larger queries work out dose counts for one
 * DoiTuongID or list stock transactions for one item in one facility and warehouse.
 */
using Business.Business;
using Business.CommonBusiness;
using Model;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Text;

namespace Business.Business
{
    public partial class VacXin2Business : GenericBussiness<VACXIN_2>
    {
        /// <summary>
        /// Returns false, changing nothing, when no vaccine has vacxinId. Otherwise it overwrites
        /// the names, TCMR and edit stamp, saves, then rewrites the links so that only the ids in
        /// khangnguyen end at IS_ACTIVE 0.
        /// </summary>
        public bool UpdateVacxinDetail(int vacxinId, string tenvacxin, string tenthuongmai, int loaidichvu, string khangnguyen, decimal? nguoisua)
        {
            // Every existing link gets this value before the listed ids are reset to 0, so links
            // dropped from the list end at 1.
            int status = 1;
            var vacxin = this.context.VACXIN_2.Where(v => v.VACXIN_ID == vacxinId).FirstOrDefault();
            if (vacxin != null)
            {
                vacxin.TEN_VACXIN = tenvacxin;
                vacxin.TEN_THUONG_MAI = tenthuongmai;
                vacxin.TCMR = (short)loaidichvu;
                vacxin.NGUOI_SUA = nguoisua;
                vacxin.NGAY_SUA = DateTime.Now;

                // The vaccine row is saved here, before khangnguyen is parsed, so if parsing
                // throws below, the new fields stay stored while the links stay as they were.
                this.repository.Update(vacxin);
                this.repository.Save();

                // Each comma-separated part must be an integer: "3,7" gives [3, 7]. An empty
                // string or a part such as "a" makes Convert.ToInt32 throw, and a null khangnguyen
                // throws on Split.
                int[] listKhangnguyen = khangnguyen.Split(',').Select(i => Convert.ToInt32(i)).ToArray();
                var dsKhangNguyen = this.context.VACXIN_KHANG_NGUYEN.Where(vk => vk.VACXIN_ID == vacxinId);
                var vacxinKhangNguyenBusiness = GetBusiness<VacxinKhangNguyenBusiness>();

                // Worked case: with list "3,7" and existing links 3 and 5, this loop sets both to
                // 1; the next loop sets 3 back to 0 and inserts 7, so only 5 ends at 1.
                foreach (var vacxinKhangNguyen in dsKhangNguyen)
                {
                    vacxinKhangNguyen.IS_ACTIVE = status;
                    vacxinKhangNguyenBusiness.Update(vacxinKhangNguyen);
                }

                foreach (var khangnguyenId in listKhangnguyen)
                {
                    // Looks up an existing link for this pair, so an id that is already linked is
                    // updated rather than inserted a second time.
                    var vacxinKhangnguyen = this.context.VACXIN_KHANG_NGUYEN.Where(vk => vk.VACXIN_ID == vacxin.VACXIN_ID && vk.KHANG_NGUYEN_ID == khangnguyenId).FirstOrDefault();
                    if (vacxinKhangnguyen == null)
                    {
                        vacxinKhangnguyen = new VACXIN_KHANG_NGUYEN();
                        vacxinKhangnguyen.VACXIN_ID = vacxinId;
                        vacxinKhangnguyen.KHANG_NGUYEN_ID = (short)khangnguyenId;
                        vacxinKhangnguyen.IS_ACTIVE = 0;
                        vacxinKhangNguyenBusiness.Insert(vacxinKhangnguyen);
                    }
                    else
                    {
                        vacxinKhangnguyen.IS_ACTIVE = 0;
                        vacxinKhangNguyenBusiness.Update(vacxinKhangnguyen);
                    }
                }
                // A single save writes the flag changes from both loops together with the new link
                // rows.
                vacxinKhangNguyenBusiness.Save();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates an active vaccine with a creation stamp, saves it, then links each id in
        /// khangnguyen, parsed by the same rules as in UpdateVacxinDetail.
        /// </summary>
        public void AddNewVacxin(string tenvacxin, string tenthuongmai, int loaidichvu, string khangnguyen, decimal? nguoitao)
        {
            VACXIN_2 vacxin = new VACXIN_2();
            vacxin.TEN_VACXIN = tenvacxin;
            vacxin.TEN_THUONG_MAI = tenthuongmai;
            vacxin.TCMR = (short)loaidichvu;
            vacxin.NGUOI_TAO = nguoitao;
            vacxin.NGAY_TAO = DateTime.Now;
            vacxin.IS_ACTIVE = DsAction.ACTIVE;
            this.repository.Insert(vacxin);
            // The save comes before the links are built because each new link takes
            // vacxin.VACXIN_ID, which is read only after this insert has been saved.
            this.repository.Save();
            int[] dsKhangNguyen = khangnguyen.Split(',').Select(i => Convert.ToInt32(i)).ToArray();
            VacxinKhangNguyenBusiness vacxinKhangNguyenBusiness = GetBusiness<VacxinKhangNguyenBusiness>();

            foreach (var khangnguyenId in dsKhangNguyen)
            {
                VACXIN_KHANG_NGUYEN vacxinKhangnguyen = this.context.VACXIN_KHANG_NGUYEN.Where(vk => vk.VACXIN_ID == vacxin.VACXIN_ID && vk.KHANG_NGUYEN_ID == khangnguyenId).FirstOrDefault();

                if (vacxinKhangnguyen == null)
                {
                    vacxinKhangnguyen = new VACXIN_KHANG_NGUYEN();
                    vacxinKhangnguyen.VACXIN_ID = vacxin.VACXIN_ID;
                    vacxinKhangnguyen.KHANG_NGUYEN_ID = (short)khangnguyenId;
                    vacxinKhangnguyen.IS_ACTIVE = 0;
                    vacxinKhangNguyenBusiness.Insert(vacxinKhangnguyen);
                }
                else
                {
                    vacxinKhangnguyen.IS_ACTIVE = 0;
                    vacxinKhangNguyenBusiness.Update(vacxinKhangnguyen);
                }

            }
            // Links are written only here; if the Split and Convert step throws, the vaccine row
            // already exists with no links.
            vacxinKhangNguyenBusiness.Save();
        }

        public List<VacXinTheoKeHoach> GetListToanBoVacXin()
        {
            // Lists only rows at DsAction.ACTIVE, projected to id and name; the query runs on the
            // database when ToList is called.
            return context.VACXIN_2.Where(vx2 => vx2.IS_ACTIVE == DsAction.ACTIVE).Select(vx2 => new VacXinTheoKeHoach()
            {
                TenVacXin = vx2.TEN_VACXIN,
                VacxinID = vx2.VACXIN_ID
            }
            ).ToList();
        }

        public List<VacXinTheoKeHoach> GetListToanBoVacXinOrdered()
        {
            // DsAction.ACTIVE is formatted straight into the SQL text, so the parameter array is
            // empty. Rows are also limited to loai_vat_tu = 1, and the aliases VacxinID and
            // TenVacXin match the VacXinTheoKeHoach properties so SqlQuery can map them.
            string commandSql = string.Format("select vx.TCMR, vx.VACXIN_ID VacxinID, vx.TEN_VACXIN TenVacXin from vacxin_2 vx where vx.is_active = {0} and vx.loai_vat_tu = 1", DsAction.ACTIVE);
            List<OracleParameter> MyOracleParams = new List<OracleParameter>();
            return context.Database.SqlQuery<VacXinTheoKeHoach>(commandSql, MyOracleParams.ToArray()).ToList();
        }

        public List<VacXinTheoKeHoach> GetListToanBoVacXinKhongCovidOrdered()
        {

            // The "or vx.covid is null" part is needed because in SQL NULL != value is never true;
            // without it, vaccines with no covid value would be dropped along with those equal to
            // DsAction.LA_VAC_XIN_COVID.
            string commandSql = string.Format("select vx.TCMR, vx.VACXIN_ID VacxinID, vx.TEN_VACXIN TenVacXin from vacxin_2 vx where vx.is_active = {0} and vx.loai_vat_tu = 1 and (vx.covid != {1} or vx.covid is null)", DsAction.ACTIVE, DsAction.LA_VAC_XIN_COVID);
            List<OracleParameter> MyOracleParams = new List<OracleParameter>();
            return context.Database.SqlQuery<VacXinTheoKeHoach>(commandSql, MyOracleParams.ToArray()).ToList();
        }

        /// <summary>
        /// Soft delete: the row stays and only IS_ACTIVE changes, so lists filtered on
        /// DsAction.ACTIVE stop showing it. An id with no row leaves vacxin null, and the next line
        /// throws NullReferenceException.
        /// </summary>
        public void DeleteVacxin(int vacxinId)
        {

            var vacxin = this.context.VACXIN_2.Where(v => v.VACXIN_ID == vacxinId).FirstOrDefault();
            vacxin.IS_ACTIVE = DsAction.NONE_ACTIVE;
            this.repository.Update(vacxin);
            this.repository.Save();
        }
        /// <summary>
        /// Returns the highest THU_TU_MUI_TIEM among active history rows for DoiTuongID and
        /// VacxinID whose status is DsAction.DA_TIEM. Rows with orders 1 and 2 give 2, and NVL
        /// turns the no-row case into 0.
        /// </summary>
        public int GetSoMuiDaTiem(decimal DoiTuongID, int VacxinID)
        {
            var MyOracleParams = new List<OracleParameter>();
            var commandSql = new StringBuilder();
            commandSql.Append("SELECT NVL(MAX(lst.THU_TU_MUI_TIEM), 0) ");
            commandSql.Append("    FROM LICH_SU_TIEM_2 lst ");
            commandSql.Append("    WHERE lst.VACXIN_ID = :pVACXIN_ID ");
            commandSql.Append("    AND lst.DOI_TUONG_ID        = :pDOI_TUONG_ID ");
            commandSql.Append("    AND lst.TRANG_THAI_MUI_TIEM = :pTRANG_THAI_MUI_TIEM ");
            commandSql.Append("    AND lst.IS_ACTIVE           = 0 ");
            // Parameters are added in the order their placeholders appear in the SQL. ODP.NET
            // binds by position unless BindByName is set, so keep the two in step when editing the
            // text.
            MyOracleParams.Add(new OracleParameter("pVACXIN_ID", VacxinID));
            MyOracleParams.Add(new OracleParameter("pDOI_TUONG_ID", DoiTuongID));
            MyOracleParams.Add(new OracleParameter("pTRANG_THAI_MUI_TIEM", DsAction.DA_TIEM));

            return context.Database.SqlQuery<int>(commandSql.ToString(), MyOracleParams.ToArray()).FirstOrDefault();
        }
        /// <summary>
        /// For each active vaccine, TongSoMuiTiem is the highest dose order defined in MUI_TIEM_2
        /// (0 if none), and ThuTuMuiDaTiem is one past the highest order already given to
        /// DoiTuongID. Doses 1 to 3 defined with 1 and 2 recorded give 3 and 3; a vaccine never
        /// given yields ThuTuMuiDaTiem 1.
        /// </summary>
        public List<VacXinBS> GetDsVacXinCuaDoiTuongBoSung(decimal DoiTuongID)
        {
            var MyOracleParams = new List<OracleParameter>();
            var commandSql = new StringBuilder();
            commandSql.Append("SELECT VACXIN_ID as VacXinID,  TEN_VACXIN as TenVacXin, NVL(MaxThuTu,0) as TongSoMuiTiem, (NVL(MaxDaTiem,0) + 1) as ThuTuMuiDaTiem ");
            commandSql.Append("FROM ( ");
            commandSql.Append("  SELECT vx.VACXIN_ID VACXIN_ID, ");
            commandSql.Append("    vx.TEN_VACXIN TEN_VACXIN , ");
            commandSql.Append("    (SELECT MAX(mt.THU_TU_MUI_TIEM) ");
            commandSql.Append("    FROM MUI_TIEM_2 mt ");
            commandSql.Append("    WHERE vx.VACXIN_ID = mt.VACXIN_ID ");
            commandSql.Append("    AND mt.IS_ACTIVE   = 0 ");
            commandSql.Append("    ) MaxThuTu, ");
            commandSql.Append("    (SELECT MAX(lst.THU_TU_MUI_TIEM) ");
            commandSql.Append("    FROM LICH_SU_TIEM_2 lst ");
            commandSql.Append("    WHERE vx.VACXIN_ID          = lst.VACXIN_ID ");
            commandSql.Append("    AND lst.DOI_TUONG_ID        = :pDOI_TUONG_ID ");
            commandSql.Append("    AND lst.TRANG_THAI_MUI_TIEM = :pTRANG_THAI_MUI_TIEM ");
            commandSql.Append("    AND lst.IS_ACTIVE           = 0 ");
            commandSql.Append("    ) MaxDaTiem ");
            commandSql.Append("  FROM VACXIN_2 vx ");
            commandSql.Append("  WHERE vx.IS_ACTIVE = 0 ");
            // Grouping by id and name gives one row per vaccine; both scalar subqueries depend
            // only on vx.VACXIN_ID.
            commandSql.Append("  GROUP BY vx.VACXIN_ID, ");
            commandSql.Append("    vx.TEN_VACXIN ");
            commandSql.Append("  ) ");
            MyOracleParams.Add(new OracleParameter("pDOI_TUONG_ID", DoiTuongID));
            MyOracleParams.Add(new OracleParameter("pTRANG_THAI_MUI_TIEM", DsAction.DA_TIEM));

            return context.Database.SqlQuery<VacXinBS>(commandSql.ToString(), MyOracleParams.ToArray()).ToList();
        }

        /// <summary>
        /// Returns the same figures as GetDsVacXinCuaDoiTuongBoSung, but only for vaccines that
        /// have an active KE_HOACH_TIEM_VACXIN row in plan KeHoachTiemID.
        /// </summary>
        public List<VacXinBS> GetDsVacXinTrongKeHoachCuaDoiTuongBoSung(decimal DoiTuongID, decimal KeHoachTiemID)
        {
            var MyOracleParams = new List<OracleParameter>();
            var commandSql = new StringBuilder();
            commandSql.Append("SELECT VACXIN_ID as VacXinID,  TEN_VACXIN as TenVacXin, NVL(MaxThuTu,0) as TongSoMuiTiem, (NVL(MaxDaTiem,0) + 1) as ThuTuMuiDaTiem ");
            commandSql.Append("FROM ( ");
            commandSql.Append("  SELECT vx.VACXIN_ID VACXIN_ID, ");
            commandSql.Append("    vx.TEN_VACXIN TEN_VACXIN , ");
            commandSql.Append("    (SELECT MAX(mt.THU_TU_MUI_TIEM) ");
            commandSql.Append("    FROM MUI_TIEM_2 mt ");
            commandSql.Append("    WHERE vx.VACXIN_ID = mt.VACXIN_ID ");
            commandSql.Append("    AND mt.IS_ACTIVE   = 0 ");
            commandSql.Append("    ) MaxThuTu, ");
            commandSql.Append("    (SELECT MAX(lst.THU_TU_MUI_TIEM) ");
            commandSql.Append("    FROM LICH_SU_TIEM_2 lst ");
            commandSql.Append("    WHERE vx.VACXIN_ID          = lst.VACXIN_ID ");
            commandSql.Append("    AND lst.DOI_TUONG_ID        = :pDOI_TUONG_ID ");
            commandSql.Append("    AND lst.TRANG_THAI_MUI_TIEM = :pTRANG_THAI_MUI_TIEM ");
            commandSql.Append("    AND lst.IS_ACTIVE           = 0 ");
            commandSql.Append("    ) MaxDaTiem ");
            commandSql.Append("  FROM VACXIN_2 vx ");
            commandSql.Append("  JOIN KE_HOACH_TIEM_VACXIN khtvx ON khtvx.VACXIN_ID = vx.VACXIN_ID ");
            commandSql.Append("  WHERE vx.IS_ACTIVE = 0 and khtvx.IS_ACTIVE = 0 and khtvx.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID ");
            // The join can return several plan rows for one vaccine; grouping by id and name folds
            // them into one result row per vaccine.
            commandSql.Append("  GROUP BY vx.VACXIN_ID, ");
            commandSql.Append("    vx.TEN_VACXIN ");
            commandSql.Append("  ) ");
            // Added in placeholder order, with pKE_HOACH_TIEM_ID last because its placeholder
            // comes last in the WHERE clause.
            MyOracleParams.Add(new OracleParameter("pDOI_TUONG_ID", DoiTuongID));
            MyOracleParams.Add(new OracleParameter("pTRANG_THAI_MUI_TIEM", DsAction.DA_TIEM));
            MyOracleParams.Add(new OracleParameter("pKE_HOACH_TIEM_ID", KeHoachTiemID));

            return context.Database.SqlQuery<VacXinBS>(commandSql.ToString(), MyOracleParams.ToArray()).ToList();
        }

        /// <summary>
        /// Returns null when no active vaccine matches the id.
        /// </summary>
        public string GetTenVacxinById(int? vacXinId)
        {
            return context.VACXIN_2.Where(o => o.VACXIN_ID == vacXinId && o.IS_ACTIVE == DsAction.ACTIVE).Select(p => p.TEN_VACXIN).FirstOrDefault();
        }

        /// <summary>
        /// Builds a stock-card listing for SearchParam.VAC_XIN_ID as VAT_TU_ID. It takes every
        /// active transaction line in facility CO_SO_ID, optionally narrowed by lot and date range.
        /// Each line is joined to the opening stock for the same item, expiry, lot and maker held
        /// for warehouse KHO_ID.
        /// </summary>
        public List<DoiTuongTheKhoBO> GetDanhSachGiaoDichVacxinTheKhoByParams(SearchParamTruyVanVXLoBO SearchParam)
        {
            var MyOracleParams = new List<OracleParameter>();
            StringBuilder commandSql = new StringBuilder();

            // The warehouse joined depends on loai_giao_dich: types 1 to 3 match KHO_NHAP and
            // types 4 to 8 match KHO_XUAT, which ties each line to the facility that owns that
            // warehouse. Dates come back as dd/mm/yyyy text.
            commandSql.Append(@" SELECT tb_All_GIAODICH.LOAI_GIAO_DICH, TO_CHAR(tb_All_GIAODICH.NGAY_GIAO_DICH, 'dd/mm/yyyy') NGAY_GIAO_DICH,
                                 tb_All_GIAODICH.MA_GIAO_DICH, tb_All_GIAODICH.SO_LO, TO_CHAR(tb_All_GIAODICH.HAN_DUNG, 'dd/mm/yyyy') HAN_DUNG,
                                 tb_All_GIAODICH.GHI_CHU,  tb_TON_DAU.SO_LUONG TON_DAU, tb_All_GIAODICH.SO_LUONG
                          FROM                         
                           (SELECT gd.LOAI_GIAO_DICH, gd.NGAY_GIAO_DICH, gdvt.VAT_TU_ID, gd.MA_GIAO_DICH, gdvt.SO_LO,
                                      gdvt.HAN_DUNG, gd.GHI_CHU , gdvt.SO_LUONG ,gdvt.NHA_SAN_XUAT_ID
                            FROM GIAO_DICH gd
                                                        JOIN GIAO_DICH_VAT_TU gdvt ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdvt.IS_ACTIVE   =0
                                                        JOIN VAT_TU vt ON gdvt.VAT_TU_ID = vt.VAT_TU_ID AND vt.IS_ACTIVE = 0
                                                        JOIN KHO k ON k.IS_ACTIVE = 0 AND ((k.KHO_ID = gd.KHO_NHAP and gd.loai_giao_dich in (1, 2, 3)) 
                                                            OR (k.KHO_ID = gd.KHO_XUAT AND gd.loai_giao_dich in (4, 5, 6, 7, 8 )) )
                                                        JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = k.CO_SO_QUAN_LY AND cs.IS_ACTIVE = 0  
                                                        LEFT JOIN XA x ON x.XA_ID = cs.XA_ID and x.IS_ACTIVE = 0
                                                        LEFT JOIN HUYEN h ON h.HUYEN_ID = cs.HUYEN_ID and h.IS_ACTIVE = 0
                                                        LEFT JOIN TINH t ON t.TINH_ID = cs.TINH_ID and t.IS_ACTIVE = 0
                                                        LEFT JOIN VUNG_MIEN v ON v.VUNG_MIEN_ID = cs.VUNG_MIEN_ID and v.IS_ACTIVE = 0
                                
                                                  WHERE gd.IS_ACTIVE            = 0 
                                                        AND vt.VAT_TU_ID  =:VAT_TU_ID  ");
            // Each parameter is appended right after the text that holds its placeholder, so the
            // list keeps the SQL's order whether the optional filters are added or skipped.
            MyOracleParams.Add(new OracleParameter("VAT_TU_ID", SearchParam.VAC_XIN_ID));

            if (!string.IsNullOrWhiteSpace(SearchParam.SO_LO))
            {
                // INSTR > 0 is a substring match: a trimmed SO_LO of "12" also matches lot "A123".
                commandSql.Append(" AND INSTR(gdvt.SO_LO,:pSO_LO)   > 0 ");
                MyOracleParams.Add(new OracleParameter("pSO_LO", SearchParam.SO_LO.Trim()));

            }
            // TRUNC on both sides compares by day only, so a transaction late on the TOI_NGAY date
            // is still included; to_date reads each bound value with the DD/MM/YYYY mask.
            if (SearchParam.TU_NGAY != null)
            {
                commandSql.Append(" AND TRUNC(gd.NGAY_GIAO_DICH) >= TRUNC(to_date(:TU_NGAY, 'DD/MM/YYYY')) ");
                MyOracleParams.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            }

            if (SearchParam.TOI_NGAY != null)
            {
                commandSql.Append("  AND TRUNC(gd.NGAY_GIAO_DICH) <= TRUNC(to_date(:TOI_NGAY, 'DD/MM/YYYY')) ");
                MyOracleParams.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }
            // This text closes the transaction subquery and opens the opening-stock subquery, so
            // the CO_SO_ID value is added before the THANG and NAM filters that follow it in the
            // SQL.
            commandSql.Append(@"   AND cs.COSO_ID = :CO_SO_ID                                
                            ORDER BY gd.NGAY_GIAO_DICH DESC
                           ) tb_All_GIAODICH
                              LEFT JOIN (
                                   SELECT tdkct.VAT_TU_ID , tdkct.HAN_DUNG, tdkct.SO_LO, tdkct.NHA_SAN_XUAT_ID, tdkct.SO_LUONG
                                   FROM TON_DAU_KY tdk, TON_DAU_KY_CHI_TIET tdkct
                                   WHERE tdk.IS_ACTIVE =0 AND tdkct.IS_ACTIVE =0
                                   AND tdk.TON_DAU_KY_ID = tdkct.TON_DAU_KY_ID ");
            MyOracleParams.Add(new OracleParameter("CO_SO_ID", SearchParam.CO_SO_ID));

            // A THANG or NAM of 0 skips that filter, so opening-stock rows from every month or
            // year can then match, and one transaction line may join to several of them.
            if (SearchParam.THANG != 0)
            {
                commandSql.Append("AND tdk.THANG =:THANG_DAU_KY ");
                MyOracleParams.Add(new OracleParameter("THANG_DAU_KY", SearchParam.THANG));
            }
            if (SearchParam.NAM != 0)
            {
                commandSql.Append(" AND tdk.NAM =:NAM_DAU_KY ");
                MyOracleParams.Add(new OracleParameter("NAM_DAU_KY", SearchParam.NAM));
            }

            // The LEFT JOIN keeps transaction lines that have no opening-stock row; their TON_DAU
            // comes back as NULL.
            commandSql.Append(@"                  AND tdk.KHO_ID =:KHO_ID
                                  ) tb_TON_DAU
                              ON tb_TON_DAU.VAT_TU_ID =tb_All_GIAODICH.VAT_TU_ID 
                              AND tb_TON_DAU.HAN_DUNG =tb_All_GIAODICH.HAN_DUNG 
                              AND tb_TON_DAU.SO_LO =tb_All_GIAODICH.SO_LO
                              AND tb_TON_DAU.NHA_SAN_XUAT_ID =tb_All_GIAODICH.NHA_SAN_XUAT_ID");
            MyOracleParams.Add(new OracleParameter("KHO_ID", SearchParam.KHO_ID));

            // SqlQuery maps the selected column names onto the DoiTuongTheKhoBO properties.
            return context.Database.SqlQuery<DoiTuongTheKhoBO>(commandSql.ToString(), MyOracleParams.ToArray()).ToList();
        }
    }

}
