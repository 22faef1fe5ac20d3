/*
 * Builds Oracle SQL statistics on vaccination plans, registered subjects and facility activity by
 * joining SQL fragments picked from search-object fields such as CAP_ID, location ids,
 * LOAI_DOI_TUONG and LOAI_CO_SO, then runs them through the shared context's Database.SqlQuery
 * with OracleParameter lists. Most private builders return correlated scalar subqueries that name
 * an outer alias (cstc or AllLocation), so their text only works inside the statement that defines
 * that alias. One path counts per facility, skips facilities already stored for the day and
 * inserts rows into BC_TINH_HINH_QL_DOI_TUONG, which GetData later sums over a date range. Dates
 * pass as 'DD/MM/YYYY' strings read with TO_DATE.
 */
using Business.Business;
using Business.CommonBusiness.ThongKe;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Business.CommonBusiness
{
    public class ThongKeBusiness : GenericBussiness<Object>
    {
        /// <summary>
        /// Created once in the constructor and used by every query here;
        /// ThongKeTinhHinhQLDoiTuongTheoCSTest also hands it to CosotiemchungBusiness, so both work
        /// on the same context instance.
        /// </summary>
        public Model.TCMR.Entities context;

        /// <summary>
        /// Passes null to the base constructor; the raw SQL below goes through context, while
        /// KiemTraDaGuiTuyenTren and InsertThongKeTinhHinhQLDoiTuongTheoCSTest also call QueryFirst
        /// and GetNextSEQValue, which are not defined in this class and so come from the base type.
        /// </summary>
        public ThongKeBusiness()
            : base(null)
        {
            context = new Model.TCMR.Entities();
        }

        /*Thống kê kết quả muiu tiêm chủng hàng tháng.
         * Thống kê đơn vị tiêm trong đơn vị.
         * Chỉ thống kê trên đối tượng trong phạm vi quản lý.
         * */

        public List<ThongKeKetQuaTiemHangThangBO> ThongKeKetQuaTiemChungHangThang(ThongKeSearchBO SearchParam)
        {
            // Returns one row per vaccine with SO_DU_KIEN, the distinct planned subjects, and two
            // sums of history rows with TRANG_THAI_MUI_TIEM = 2, split by whether the subject's
            // registration commune equals the facility's commune. sWhere limits which facilities'
            // plans are read and sWhereVac limits vaccines by their TCMR value; both start empty
            // so that, with no criteria, the SQL keeps only its fixed filters.
            string sWhere = string.Empty;
            string sWhereVac = string.Empty;
            // A CAP_ID of 0, or any value other than 1 to 4, leaves sWhere empty, so the IN
            // subquery lists every facility and only the IS_ACTIVE tests elsewhere in the
            // statement narrow the scope.
            if (SearchParam.CAP_ID != 0)
            {
                // The branch tests compare CAP_ID with the level numbers, and the chosen branch
                // decides which placeholder appears in sWhere. The parameter block further down
                // repeats exactly these tests so the placeholder gets a value.
                if (SearchParam.CAP_ID == 1)
                {
                    // Filters on the facility's VUNG_MIEN_ID column; each branch also requires the
                    // facility itself to have IS_ACTIVE = 0.
                    sWhere = " WHERE cstc.VUNG_MIEN_ID = :VUNG_MIEN_ID AND cstc.IS_ACTIVE = 0 ";
                }
                else if (SearchParam.CAP_ID == 2)
                {
                    //toan tinh
                    sWhere = " WHERE cstc.TINH_ID = :TINH_DANG_KY_ID AND cstc.IS_ACTIVE = 0 ";
                }
                else if (SearchParam.CAP_ID == 3)
                {
                    //toan huyen
                    sWhere = " WHERE cstc.HUYEN_ID = :HUYEN_DANG_KY_ID AND cstc.IS_ACTIVE = 0 ";
                }
                else if (SearchParam.CAP_ID == 4)
                {
                    //toan xa
                    //neu xa + tenCS
                    if (SearchParam.CO_SO_ID > 0)
                    {
                        // A positive CO_SO_ID narrows the commune level to that one facility and
                        // XA_ID is then not read; for example CAP_ID 4 with CO_SO_ID 0 and XA_ID
                        // 15 falls to the else branch and later binds 15 to :XA_DANG_KY_ID.
                        sWhere = " WHERE cstc.COSO_ID = :CO_SO_ID AND cstc.IS_ACTIVE = 0 ";
                    }
                    else//neu dk la xa
                    {
                        sWhere = " WHERE cstc.XA_ID = :XA_DANG_KY_ID AND cstc.IS_ACTIVE = 0 ";
                    }

                }
            }


            //tim kiem theo loai vaccine
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                // Compares the vaccine's TCMR column with LOAI_VAC_XIN; zero or a negative value
                // adds no vaccine filter, so all active vaccines found in the plans are reported.
                sWhereVac = " AND vx.TCMR=:LOAI_VAC_XIN ";
            }

            // The innermost query collects active plan-detail rows whose NGAY_DU_DINH_TIEM falls
            // in the range, with their children, vaccines and facility commune. LICH_SU_TIEM_2 is
            // right-joined on plan, subject and vaccine, and its IS_ACTIVE test sits in the ON
            // clause, so subjects without an active history row stay in with a null
            // TRANG_THAI_MUI_TIEM. Example for one vaccine: A registered in the facility's commune
            // with status 2, B from another commune with status 2, C with no history gives
            // SO_DU_KIEN 3, THUC_TIEM_QUAN_LY 1, THUC_TIEM_VANG_LAI 1.
            string sql = @"SELECT tbl1.VACXIN_ID, tbl1.TEN_VACXIN , Count(DISTINCT tbl1.DOI_TUONG_ID) AS SO_DU_KIEN,
                            NVL(SUM(CASE WHEN (tbl1.XA_DANG_KY_ID = tbl1.XA_ID) AND (tbl1.TRANG_THAI_MUI_TIEM = 2) THEN 1 ELSE 0 END),0) AS THUC_TIEM_QUAN_LY,
                            NVL(SUM(CASE WHEN (tbl1.XA_DANG_KY_ID <> tbl1.XA_ID) AND (tbl1.TRANG_THAI_MUI_TIEM = 2) THEN 1 ELSE 0 END),0) AS THUC_TIEM_VANG_LAI
                            FROM (
                            SELECT DISTINCT lst.IS_ACTIVE, lst.TRANG_THAI_MUI_TIEM, tbl.DOI_TUONG_ID, tbl.XA_ID, tbl.XA_DANG_KY_ID, tbl.VACXIN_ID, tbl.TEN_VACXIN 
                            FROM LICH_SU_TIEM_2 lst RIGHT JOIN (
                            SELECT DISTINCT cstc.XA_ID, dstt.DOI_TUONG_ID, dstt.TRANG_THAI, dt.XA_DANG_KY_ID, vx.VACXIN_ID, vx.TEN_VACXIN , khtct.KE_HOACH_TIEM_CHI_TIET_ID, 
                            khtct.TONG_SO_TRE, khtct.NGAY_DU_DINH_TIEM, khtct.KE_HOACH_TIEM_ID
                            FROM KE_HOACH_TIEM_CHI_TIET khtct JOIN DANH_SACH_TRE_TIEM dstt ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                            JOIN DOI_TUONG_2 dt ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID
                            JOIN KE_HOACH_TIEM kht ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                            JOIN DANH_SACH_VACXIN_TIEM dsvxt ON dsvxt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID 
                            AND dsvxt.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                            JOIN VACXIN_2 vx ON dsvxt.VACXIN_ID = vx.VACXIN_ID
                            JOIN COSOTIEMCHUNG cstc ON cstc.COSO_ID = kht.CO_SO_ID
                            WHERE TRUNC(khtct.NGAY_DU_DINH_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) 
                            AND kht.CO_SO_ID IN (SELECT cstc.COSO_ID FROM COSOTIEMCHUNG cstc " + sWhere + @")
                            AND dt.IS_ACTIVE = 0 AND kht.IS_ACTIVE = 0 AND khtct.IS_ACTIVE = 0 AND dstt.IS_ACTIVE = 0 
                            AND dsvxt.IS_ACTIVE = 0 AND vx.IS_ACTIVE = 0 AND cstc.IS_ACTIVE = 0 " + sWhereVac + @") tbl
                            ON lst.KE_HOACH_TIEM_ID = tbl.KE_HOACH_TIEM_ID AND lst.DOI_TUONG_ID = tbl.DOI_TUONG_ID AND lst.VACXIN_ID = tbl.VACXIN_ID and lst.IS_ACTIVE = 0 
                            ) tbl1
                            GROUP BY tbl1.VACXIN_ID, tbl1.TEN_VACXIN
                            ORDER BY tbl1.VACXIN_ID";


            // TU_NGAY and TOI_NGAY are bound as text and parsed in SQL with 'DD/MM/YYYY', so
            // callers must pass day/month/year strings; another layout makes TO_DATE fail or read
            // day and month swapped.
            List<OracleParameter> lstParam = new List<OracleParameter>();
            lstParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID != 0)
            {
                if (SearchParam.CAP_ID == 1)
                {
                    lstParam.Add(new OracleParameter("VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID));
                }
                else if (SearchParam.CAP_ID == 2)
                {
                    //toan tinh
                    lstParam.Add(new OracleParameter("TINH_DANG_KY_ID", SearchParam.TINH_ID));
                }
                else if (SearchParam.CAP_ID == 3)
                {
                    //toan huyen
                    lstParam.Add(new OracleParameter("HUYEN_DANG_KY_ID", SearchParam.HUYEN_ID));
                }
                else if (SearchParam.CAP_ID == 4)
                {
                    //toan xa
                    if (SearchParam.CO_SO_ID > 0)
                    {
                        // Uses the same CO_SO_ID > 0 test as the commune branch above, so exactly
                        // one of :CO_SO_ID and :XA_DANG_KY_ID is bound, the one that sWhere
                        // contains.
                        lstParam.Add(new OracleParameter("CO_SO_ID", SearchParam.CO_SO_ID));
                    }
                    else//neu dk la xa
                    {
                        lstParam.Add(new OracleParameter("XA_DANG_KY_ID", SearchParam.XA_ID));
                    }

                }
            }
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                // Added under the same LOAI_VAC_XIN > 0 test that put :LOAI_VAC_XIN into
                // sWhereVac, so the placeholder and its value appear together or not at all.
                lstParam.Add(new OracleParameter("LOAI_VAC_XIN", SearchParam.LOAI_VAC_XIN));
            }
            // Runs the statement and maps columns to ThongKeKetQuaTiemHangThangBO by name. Because
            // tbl1 is SELECT DISTINCT, two active history rows for one subject and vaccine with
            // the same status add 1 to a sum, not 2, while COUNT(DISTINCT DOI_TUONG_ID) counts the
            // subject once whatever its rows.
            return context.Database.SqlQuery<ThongKeKetQuaTiemHangThangBO>(sql, lstParam.ToArray()).ToList();
        }

        public List<TinhHinhQLDoiTuongTheoCSBO> ThongKeTinhHinhQLDoiTuongTheoCSOld(TinhHinhQLDoiTuongTheoCSSearchBO SearchParam)
        {
            // Collects extra select-list columns for each group named in LOAI_DOI_TUONG; with a
            // null or empty LOAI_DOI_TUONG it stays empty and rows carry only csID and DIA_PHUONG.
            string sSelectDoiTuong = string.Empty;

            // Contains matches substrings, so a value such as "TRE_DUOI_1_TUOI;TRE_TU_1T_5T;" adds
            // both age groups and the order within the string does not matter. Each group's text
            // begins with a comma so it can follow the fixed columns, and its four subqueries
            // correlate on cstc from the outer FROM.
            if (!string.IsNullOrEmpty(SearchParam.LOAI_DOI_TUONG) && SearchParam.LOAI_DOI_TUONG.Contains("TRE_DUOI_1_TUOI"))//trẻ < 1 tuổi
            {
                sSelectDoiTuong += "," + QueryKiemTraDoiTuongTrung("duoi_1") + " as DUOI_1T_SO_TRUNG_LAP, "
                                   + QueryLayDOITUONG("ngung_goi_tiem", "duoi_1") + " as DUOI_1T_SO_NGUNG_GOI_TIEM, "
                                   + QueryLayDOITUONG("bi_xoa", "duoi_1") + " as DUOI_1T_SO_BI_XOA, "
                                   + QueryLayDOITUONG("tong_so", "duoi_1") + " as DUOI_1T_TONG_SO_DOI_TUONG ";
            }

            if (!string.IsNullOrEmpty(SearchParam.LOAI_DOI_TUONG) && SearchParam.LOAI_DOI_TUONG.Contains("TRE_TU_1T_5T"))//trẻ từ 1 tuổi - 5 tuổi
            {
                sSelectDoiTuong += "," + QueryKiemTraDoiTuongTrung("tu_1_den_5") + " as  TU_1T_5T_SO_TRUNG_LAP,"
                                   + QueryLayDOITUONG("ngung_goi_tiem", "tu_1_den_5") + " as TU_1T_5T_SO_NGUNG_GOI_TIEM, "
                                   + QueryLayDOITUONG("bi_xoa", "tu_1_den_5") + " as TU_1T_5T_SO_BI_XOA, "
                                   + QueryLayDOITUONG("tong_so", "tu_1_den_5") + " as TU_1T_5T_TONG_SO_DOI_TUONG ";
            }

            if (!string.IsNullOrEmpty(SearchParam.LOAI_DOI_TUONG) && SearchParam.LOAI_DOI_TUONG.Contains("PHU_NU_CO_THAI"))//phụ nữ có thai
            {
                sSelectDoiTuong +=
                    "," + QueryKiemTraDoiTuongTrung("pn_mang_thai") + " as  PN_CO_THAI_SO_TRUNG_LAP,"
                    + QueryLayDOITUONG("ngung_goi_tiem", "pn_mang_thai") + " as PN_CO_THAI_SO_NGUNG_GOI_TIEM, "
                    + QueryLayDOITUONG("bi_xoa", "pn_mang_thai") + " as PN_CO_THAI_SO_BI_XOA, "
                    + QueryLayDOITUONG("tong_so", "pn_mang_thai") + " as PN_CO_THAI_TONG_SO_DOI_TUONG ";
            }

            string sqlWhere = "";
            if (SearchParam.CO_SO_ID > 0)
            {
                // The id is written into the SQL text rather than bound, so no parameter is added
                // for it; it narrows the location scope to one facility.
                sqlWhere = "  and cstc.coso_id =  " + SearchParam.CO_SO_ID;
            }


            // The WHERE starts with IS_ACTIVE = 0 and then takes the location, HINHTHUC and
            // PHANLOAI conditions from BuildQueryAllLocationsTHQLDTCS, whose output is placed
            // right after "AND".
            string sql = "select cstc.COSO_ID AS csID, cstc.TENCOSO AS DIA_PHUONG " + sSelectDoiTuong + " FROM COSOTIEMCHUNG cstc WHERE cstc.IS_ACTIVE=" + 0
                        + "  AND " + BuildQueryAllLocationsTHQLDTCS(SearchParam) + sqlWhere
                        + " ORDER by csID";

            List<OracleParameter> lstParam = new List<OracleParameter>();
            // The subquery fragments use only the :TU_NGAY and :TOI_NGAY placeholders, so these
            // two parameters are the only ones supplied here.
            lstParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

            List<TinhHinhQLDoiTuongTheoCSBO> lstresult = context.Database.SqlQuery<TinhHinhQLDoiTuongTheoCSBO>(sql, lstParam.ToArray()).ToList();

            if (lstresult != null)
            {
                return lstresult;
            }
            return new List<TinhHinhQLDoiTuongTheoCSBO>();
          

        }

        /// <summary>
        /// Works like ThongKeTinhHinhQLDoiTuongTheoCSOld but with aliases matching
        /// BaoCaoTinhHinhQuanLyDoiTuongBO, extra _TL_DA_XOA columns from
        /// QueryKiemTraDoiTuongTrungDaXoa, and a scope condition on HINHTHUC and PHANLOAI alone. It
        /// returns a single object, the first row by CO_SO_ID, or null when no facility matches.
        /// The catch rethrows, so callers still receive the exception.
        /// </summary>
        public BaoCaoTinhHinhQuanLyDoiTuongBO ThongKeTinhHinhQLDoiTuongTheoCSJob(TinhHinhQLDoiTuongTheoCSSearchBO SearchParam)
        {
            try
            {
                string sSelectDoiTuong = string.Empty;

                if (!string.IsNullOrEmpty(SearchParam.LOAI_DOI_TUONG) && SearchParam.LOAI_DOI_TUONG.Contains("TRE_DUOI_1_TUOI"))//trẻ < 1 tuổi
                {
                    // For each group the five columns are, in order: duplicate groups among active
                    // records, duplicate groups among JOB_1 rows with IS_ACTIVE = 1, records with
                    // ngung_theo_doi = 1, records with IS_ACTIVE = 1, and all records created in
                    // the range.
                    sSelectDoiTuong += "," + QueryKiemTraDoiTuongTrung("duoi_1") + " as DUOI_1_TUOI_TL, "
                        + QueryKiemTraDoiTuongTrungDaXoa("duoi_1") + " as DUOI_1_TUOI_TL_DA_XOA, "
                        + QueryLayDOITUONG("ngung_goi_tiem", "duoi_1") + " as DUOI_1_TUOI_SO_NGT, "
                        + QueryLayDOITUONG("bi_xoa", "duoi_1") + " as DUOI_1_TUOI_BI_XOA, "
                        + QueryLayDOITUONG("tong_so", "duoi_1") + " as DUOI_1_TUOI_TONG_SO ";
                }

                if (!string.IsNullOrEmpty(SearchParam.LOAI_DOI_TUONG) && SearchParam.LOAI_DOI_TUONG.Contains("TRE_TU_1T_5T"))//trẻ từ 1 tuổi - 5 tuổi
                {
                    sSelectDoiTuong += "," + QueryKiemTraDoiTuongTrung("tu_1_den_5") + " as  TU_1_DEN_5_TUOI_TL,"
                                       + QueryKiemTraDoiTuongTrungDaXoa("tu_1_den_5") + " as TU_1_DEN_5_TUOI_TL_DA_XOA, "
                                       + QueryLayDOITUONG("ngung_goi_tiem", "tu_1_den_5") + " as TU_1_DEN_5_TUOI_NGT, "
                                       + QueryLayDOITUONG("bi_xoa", "tu_1_den_5") + " as TU_1_DEN_5_TUOI_BI_XOA, "
                                       + QueryLayDOITUONG("tong_so", "tu_1_den_5") + " as TU_1_DEN_5_TUOI_TONG_SO ";
                }

                if (!string.IsNullOrEmpty(SearchParam.LOAI_DOI_TUONG) && SearchParam.LOAI_DOI_TUONG.Contains("PHU_NU_CO_THAI"))//phụ nữ có thai
                {
                    sSelectDoiTuong +=
                        "," + QueryKiemTraDoiTuongTrung("pn_mang_thai") + " as  PHU_NU_CO_THAI_TL,"
                        + QueryKiemTraDoiTuongTrungDaXoa("pn_mang_thai") + " as PHU_NU_CO_THAI_TL_DA_XOA, "
                        + QueryLayDOITUONG("ngung_goi_tiem", "pn_mang_thai") + " as PHU_NU_CO_THAI_NGT, "
                        + QueryLayDOITUONG("bi_xoa", "pn_mang_thai") + " as PHU_NU_CO_THAI_BI_XOA, "
                        + QueryLayDOITUONG("tong_so", "pn_mang_thai") + " as PHU_NU_CO_THAI_TONG_SO ";
                }

                string sqlWhere = "";
                if (SearchParam.CO_SO_ID > 0)
                {
                    sqlWhere = "  and cstc.coso_id =  " + SearchParam.CO_SO_ID;
                }


                // NGAY_TAO in the result is the range start parsed from :TU_NGAY1, not SYSDATE, so
                // a row built for an earlier range carries that range's first day.
                string sql = "select cstc.tinh_id, cstc.huyen_id, cstc.phanloai AS LOAI_CO_SO, cstc.vung_mien_id AS KHU_VUC, TO_DATE(:TU_NGAY1,'DD/MM/YYYY') AS NGAY_TAO, cstc.COSO_ID AS CO_SO_ID, cstc.HINHTHUC AS HINHTHUC, cstc.TENCOSO AS BC_DIA_PHUONG " + sSelectDoiTuong +
                            " FROM COSOTIEMCHUNG cstc WHERE cstc.IS_ACTIVE=" + 0 
                            + "  AND " + BuildQueryAllLocationsTHQLDTCSJob(SearchParam) + sqlWhere
                            + " ORDER by CO_SO_ID";

                List<OracleParameter> lstParam = new List<OracleParameter>();
                lstParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                // TU_NGAY1 carries the same value as TU_NGAY under its own name because the select
                // list uses :TU_NGAY1 apart from the :TU_NGAY placeholders inside the subqueries.
                lstParam.Add(new OracleParameter("TU_NGAY1", SearchParam.TU_NGAY));
                lstParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

                var data = context.Database.SqlQuery<BaoCaoTinhHinhQuanLyDoiTuongBO>(sql, lstParam.ToArray());

                if (data != null)
                {
                    // Rows are ordered by CO_SO_ID, so when several facilities match, the one with
                    // the lowest id is returned and the rest are discarded.
                    return data.FirstOrDefault();
                }
                return new BaoCaoTinhHinhQuanLyDoiTuongBO();


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds daily snapshots: for each facility from GetAllTYT(0, 0) it sets a search for that
        /// facility's district and id with today as both range ends, skips the facility if
        /// KiemTraDaGuiTuyenTren finds a stored row for today, and otherwise counts all three
        /// groups and inserts each result row. One SearchParam instance is reused; every field the
        /// queries read is overwritten at the top of each iteration, so no value carries over from
        /// the previous facility.
        /// </summary>
        public void ThongKeTinhHinhQLDoiTuongTheoCSTest()
        {
            TinhHinhQLDoiTuongTheoCSSearchBO SearchParam = new TinhHinhQLDoiTuongTheoCSSearchBO();

            BaoCaoTinhHinhQuanLyDoiTuongInputView view = new BaoCaoTinhHinhQuanLyDoiTuongInputView();

            CosotiemchungBusiness bs = new CosotiemchungBusiness(context);

            foreach (var item in bs.GetAllTYT(0, 0))
            {
                try
                {
                    // Value on a null TINH_ID or HUYEN_ID throws InvalidOperationException; the
                    // catch below rethrows it, so one facility without these ids ends the whole
                    // loop and later facilities get no snapshot on that run.
                    SearchParam.TINH_ID = item.TINH_ID.Value;
                    SearchParam.HUYEN_ID = item.HUYEN_ID.Value;
                    SearchParam.CO_SO_ID = item.COSO_ID;
                    // -1 makes BuildQueryAllLocationsTHQLDTCS accept PHANLOAI 0, 1 and 2.
                    SearchParam.LOAI_CO_SO = -1;
                    SearchParam.LOAI_DOI_TUONG = "TRE_DUOI_1_TUOI" + ";"
                        + "TRE_TU_1T_5T" + ";"
                        + "PHU_NU_CO_THAI" + ";";

                    SearchParam.VUNG_MIEN_ID = 1;
                    // CAP_ID 3 with a positive HUYEN_ID selects the district branch of
                    // BuildQueryAllLocationsTHQLDTCS, giving "cstc.HUYEN_ID = id and
                    // cstc.HINHTHUC=4"; together with the CO_SO_ID equality added below, the query
                    // returns that facility's row only if its HINHTHUC is 4.
                    SearchParam.CAP_ID = 3;

                    // The "dd/MM/yyyy" text matches the 'DD/MM/YYYY' mask used by TO_DATE
                    // throughout, and the same string fills both range ends so the range covers
                    // today only.
                    string sTimeNow = DateTime.Now.ToString("dd/MM/yyyy");
                    SearchParam.TU_NGAY = sTimeNow;
                    SearchParam.TOI_NGAY = sTimeNow;

                    // Checked before any counting, so a facility that already has a row for today
                    // is neither recounted nor inserted again when the loop runs a second time the
                    // same day.
                    if (KiemTraDaGuiTuyenTren(SearchParam))//da tao thi khong can gui lan nua
                    {
                        continue;
                    }

                    string sSelectDoiTuong = string.Empty;

                    if (!string.IsNullOrEmpty(SearchParam.LOAI_DOI_TUONG) && SearchParam.LOAI_DOI_TUONG.Contains("TRE_DUOI_1_TUOI"))//trẻ < 1 tuổi
                    {
                        // Unlike the Job method, this select has no _TL_DA_XOA columns, so those
                        // properties keep whatever default the BO gives them when they reach the
                        // insert.
                        sSelectDoiTuong += "," + QueryKiemTraDoiTuongTrung("duoi_1") + " as DUOI_1_TUOI_TL, "
                                           + QueryLayDOITUONG("ngung_goi_tiem", "duoi_1") + " as DUOI_1_TUOI_SO_NGT, "
                                           + QueryLayDOITUONG("bi_xoa", "duoi_1") + " as DUOI_1_TUOI_BI_XOA, "
                                           + QueryLayDOITUONG("tong_so", "duoi_1") + " as DUOI_1_TUOI_TONG_SO ";
                    }

                    if (!string.IsNullOrEmpty(SearchParam.LOAI_DOI_TUONG) && SearchParam.LOAI_DOI_TUONG.Contains("TRE_TU_1T_5T"))//trẻ từ 1 tuổi - 5 tuổi
                    {
                        sSelectDoiTuong += "," + QueryKiemTraDoiTuongTrung("tu_1_den_5") + " as  TU_1_DEN_5_TUOI_TL,"
                                           + QueryLayDOITUONG("ngung_goi_tiem", "tu_1_den_5") + " as TU_1_DEN_5_TUOI_NGT, "
                                           + QueryLayDOITUONG("bi_xoa", "tu_1_den_5") + " as TU_1_DEN_5_TUOI_BI_XOA, "
                                           + QueryLayDOITUONG("tong_so", "tu_1_den_5") + " as TU_1_DEN_5_TUOI_TONG_SO ";
                    }

                    if (!string.IsNullOrEmpty(SearchParam.LOAI_DOI_TUONG) && SearchParam.LOAI_DOI_TUONG.Contains("PHU_NU_CO_THAI"))//phụ nữ có thai
                    {
                        sSelectDoiTuong +=
                            "," + QueryKiemTraDoiTuongTrung("pn_mang_thai") + " as  PHU_NU_CO_THAI_TL,"
                            + QueryLayDOITUONG("ngung_goi_tiem", "pn_mang_thai") + " as PHU_NU_CO_THAI_NGT, "
                            + QueryLayDOITUONG("bi_xoa", "pn_mang_thai") + " as PHU_NU_CO_THAI_BI_XOA, "
                            + QueryLayDOITUONG("tong_so", "pn_mang_thai") + " as PHU_NU_CO_THAI_TONG_SO ";
                    }

                    string sqlWhere = "";
                    if (SearchParam.CO_SO_ID > 0)
                    {
                        sqlWhere = "  and cstc.coso_id =  " + SearchParam.CO_SO_ID;
                    }

                    // NGAY_TAO is SYSDATE here, but the insert writes SYSDATE itself and does not
                    // read this property.
                    string sql = "select cstc.tinh_id, cstc.huyen_id, cstc.phanloai AS LOAI_CO_SO, cstc.vung_mien_id AS KHU_VUC, SYSDATE AS NGAY_TAO, cstc.COSO_ID AS CO_SO_ID, cstc.HINHTHUC AS HINHTHUC, cstc.TENCOSO AS BC_DIA_PHUONG " + sSelectDoiTuong +
                                " FROM COSOTIEMCHUNG cstc WHERE cstc.IS_ACTIVE=" + 0
                                + "  AND " + BuildQueryAllLocationsTHQLDTCS(SearchParam) + sqlWhere
                                + " ORDER by CO_SO_ID";

                    List<OracleParameter> lstParam = new List<OracleParameter>();
                    lstParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                    lstParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

                    List<BaoCaoTinhHinhQuanLyDoiTuongBO> lstresult = context.Database.SqlQuery<BaoCaoTinhHinhQuanLyDoiTuongBO>(sql, lstParam.ToArray()).ToList();

                    view.DataDiaPhuong = lstresult;

                    foreach (var data in view.DataDiaPhuong)
                    {
                        // The bool result is ignored and the insert returns false instead of
                        // throwing, so a failed row does not stop the loop; that facility then has
                        // no row for today and is picked up again by the next run.
                        InsertThongKeTinhHinhQLDoiTuongTheoCSTest(data);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }



        }
        /// <summary>
        /// Writes one snapshot row: an ID from GetNextSEQValue for BC_TINH_HINH_QL_DOI_TUONG_SEQ,
        /// 24 bound values and SYSDATE as NGAY_TAO, which KiemTraDaGuiTuyenTren and GetData later
        /// match through TRUNC(NGAY_TAO). Any exception, from the sequence call or the insert, is
        /// caught and reported as false.
        /// </summary>
        private bool InsertThongKeTinhHinhQLDoiTuongTheoCSTest(BaoCaoTinhHinhQuanLyDoiTuongBO data)
        {
            try
            {
                decimal newId = GetNextSEQValue("BC_TINH_HINH_QL_DOI_TUONG_SEQ");
                string query = string.Empty;
                // The 25 columns and the VALUES list line up one to one; NGAY_TAO takes SYSDATE
                // instead of a placeholder, which is why 24 parameters follow. The placeholders
                // say TRUNG_LAP and NGUNG_GOI_TIEM where the columns and BO properties say TL and
                // NGT, so renaming a column means changing the column list, its placeholder and
                // its parameter line together.
                query = @"INSERT
                                    INTO BC_TINH_HINH_QL_DOI_TUONG
                                      (
                                       ID,
                                       KHU_VUC,
                                       LOAI_CO_SO,
                                       TINH_ID,
                                       HUYEN_ID,
                                       CO_SO_ID,
                                       LOAI_DOI_TUONG,
                                       NGAY_TAO,
                                       BC_DIA_PHUONG,
                                       DUOI_1_TUOI_TL ,
                                       DUOI_1_TUOI_TL_DA_XOA,
                                       DUOI_1_TUOI_SO_NGT,
                                       DUOI_1_TUOI_BI_XOA,
                                       DUOI_1_TUOI_TONG_SO,
                                       TU_1_DEN_5_TUOI_TL ,
                                       TU_1_DEN_5_TUOI_TL_DA_XOA,
                                       TU_1_DEN_5_TUOI_NGT ,
                                       TU_1_DEN_5_TUOI_BI_XOA ,
                                       TU_1_DEN_5_TUOI_TONG_SO,
                                       PHU_NU_CO_THAI_TL,
                                       PHU_NU_CO_THAI_TL_DA_XOA,
                                       PHU_NU_CO_THAI_NGT,
                                       PHU_NU_CO_THAI_BI_XOA,
                                       PHU_NU_CO_THAI_TONG_SO,
                                       HINHTHUC
                                      )
                                      VALUES
                                      (
                                       :P_ID,
                                       :P_KHU_VUC,
                                       :P_LOAI_CO_SO,
                                       :P_TINH_ID,
                                       :P_HUYEN_ID,
                                       :P_CO_SO_ID,
                                       :P_LOAI_DOI_TUONG,
                                       SYSDATE,
                                       :P_BC_DIA_PHUONG,
                                       :P_DUOI_1_TUOI_TRUNG_LAP ,
                                       :P_DUOI_1_TUOI_TL_DA_XOA,
                                       :P_DUOI_1_TUOI_SO_NGUNG_GOI_TIEM,
                                       :P_DUOI_1_TUOI_BI_XOA,
                                       :P_DUOI_1_TUOI_TONG_SO,
                                       :P_TU_1_DEN_5_TUOI_TRUNG_LAP ,
                                       :P_TU_1_DEN_5_TUOI_TL_DA_XOA,
                                       :P_TU_1_DEN_5_TUOI_NGUNG_GOI_TIEM ,
                                       :P_TU_1_DEN_5_TUOI_BI_XOA ,
                                       :P_TU_1_DEN_5_TUOI_TONG_SO,
                                       :P_PHU_NU_CO_THAI_TRUNG_LAP,
                                       :P_PHU_NU_CO_THAI_TL_DA_XOA,
                                       :P_PHU_NU_CO_THAI_NGUNG_GOI_TIEM,
                                       :P_PHU_NU_CO_THAI_BI_XOA,
                                       :P_PHU_NU_CO_THAI_TONG_SO,
                                       :P_HINHTHUC
                                       )";
                // Parameters are added in the order of the placeholders in VALUES, from :P_ID to
                // :P_HINHTHUC.
                List<OracleParameter> lstParam = new List<OracleParameter>();
                lstParam.Add(new OracleParameter("P_ID", newId));
                lstParam.Add(new OracleParameter("P_KHU_VUC", data.KHU_VUC));
                lstParam.Add(new OracleParameter("P_LOAI_CO_SO", data.LOAI_CO_SO));
                lstParam.Add(new OracleParameter("P_TINH_ID", data.TINH_ID));
                lstParam.Add(new OracleParameter("P_HUYEN_ID", data.HUYEN_ID));
                lstParam.Add(new OracleParameter("P_CO_SO_ID", data.CO_SO_ID));
                lstParam.Add(new OracleParameter("P_LOAI_DOI_TUONG", data.LOAI_DOI_TUONG));
                lstParam.Add(new OracleParameter("P_BC_DIA_PHUONG", data.BC_DIA_PHUONG));
                lstParam.Add(new OracleParameter("P_DUOI_1_TUOI_TRUNG_LAP", data.DUOI_1_TUOI_TL));
                lstParam.Add(new OracleParameter("P_DUOI_1_TUOI_TL_DA_XOA", data.DUOI_1_TUOI_TL_DA_XOA));
                lstParam.Add(new OracleParameter("P_DUOI_1_TUOI_SO_NGUNG_GOI_TIEM", data.DUOI_1_TUOI_SO_NGT));
                lstParam.Add(new OracleParameter("P_DUOI_1_TUOI_BI_XOA", data.DUOI_1_TUOI_BI_XOA));
                lstParam.Add(new OracleParameter("P_DUOI_1_TUOI_TONG_SO", data.DUOI_1_TUOI_TONG_SO));
                lstParam.Add(new OracleParameter("P_TU_1_DEN_5_TUOI_TRUNG_LAP", data.TU_1_DEN_5_TUOI_TL));
                lstParam.Add(new OracleParameter("P_TU_1_DEN_5_TUOI_TL_DA_XOA", data.TU_1_DEN_5_TUOI_TL_DA_XOA));
                lstParam.Add(new OracleParameter("P_TU_1_DEN_5_TUOI_NGUNG_GOI_TIEM", data.TU_1_DEN_5_TUOI_NGT));
                lstParam.Add(new OracleParameter("P_TU_1_DEN_5_TUOI_BI_XOA", data.TU_1_DEN_5_TUOI_BI_XOA));
                lstParam.Add(new OracleParameter("P_TU_1_DEN_5_TUOI_TONG_SO", data.TU_1_DEN_5_TUOI_TONG_SO));
                lstParam.Add(new OracleParameter("P_PHU_NU_CO_THAI_TRUNG_LAP", data.PHU_NU_CO_THAI_TL));
                lstParam.Add(new OracleParameter("P_PHU_NU_CO_THAI_TL_DA_XOA", data.PHU_NU_CO_THAI_TL_DA_XOA));
                lstParam.Add(new OracleParameter("P_PHU_NU_CO_THAI_NGUNG_GOI_TIEM", data.PHU_NU_CO_THAI_NGT));
                lstParam.Add(new OracleParameter("P_PHU_NU_CO_THAI_BI_XOA", data.PHU_NU_CO_THAI_BI_XOA));
                lstParam.Add(new OracleParameter("P_PHU_NU_CO_THAI_TONG_SO", data.PHU_NU_CO_THAI_TONG_SO));
                lstParam.Add(new OracleParameter("P_HINHTHUC", data.HINHTHUC));
                // SqlQuery only describes the statement; ToList enumerates it, which is what sends
                // the INSERT. The statement returns no rows, so the list is empty and success is
                // shown only by the absence of an exception.
                var lstdata = context.Database.SqlQuery<int>(query, lstParam.ToArray()).ToList();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Reads stored snapshots, sums them per facility over the NGAY_TAO range, and left-joins
        /// the sums onto active COSOTIEMCHUNG rows chosen by whereCS, so facilities in scope with
        /// no snapshot still appear with zeros from nvl. wherevl filters the snapshot rows and
        /// whereCS filters the facility list; both are built from the same search fields.
        /// </summary>
        public List<BaoCaoTinhHinhQuanLyDoiTuongBO> GetData(TinhHinhQLDoiTuongTheoCSSearchBO SearchParam)
        {
            List<OracleParameter> lstParams = new List<OracleParameter>();
            // hinhThuc ends as the level of the deepest location given: 2 with no region or with a
            // region only, 3 once TINH_ID is non-zero, 4 once HUYEN_ID is non-zero; it filters
            // both the snapshots and the facility list.
            int hinhThuc = 0;
       
           
            lstParams.Add(new OracleParameter("P_TU_NGAY", SearchParam.TU_NGAY.ToString()));
            lstParams.Add(new OracleParameter("P_TOI_NGAY", SearchParam.TOI_NGAY.ToString()));


            string wherevl = "";
            string whereCS = "";

            if(SearchParam.VUNG_MIEN_ID == 0)
            {
                hinhThuc = 2;
                // With no region, province or facility, whereCS tests HINHTHUC alone, so every
                // active facility with HINHTHUC 2 is listed.
                whereCS = " cs.HINHTHUC = :P_HINHTHUC";
            }
            // Kiểm tra khu vực
            if (SearchParam.VUNG_MIEN_ID != 0)
            {
                hinhThuc = 2;
                // The region is matched on KHU_VUC in the snapshots, which the Job and Test
                // queries fill from cstc.vung_mien_id, and on VUNG_MIEN_ID in the facility list.
                wherevl += " AND bc.KHU_VUC = :P_KHU_VUC";
                whereCS = " cs.VUNG_MIEN_ID = :P_KHU_VUC AND cs.HINHTHUC = :P_HINHTHUC";
                
                lstParams.Add(new OracleParameter("P_KHU_VUC", SearchParam.VUNG_MIEN_ID));
            }
            // Kiểm tra tỉnh
            if (SearchParam.TINH_ID != 0)
            {
                // Each deeper level overwrites whereCS but appends to wherevl. Example:
                // VUNG_MIEN_ID 1, TINH_ID 5, HUYEN_ID 0, LOAI_CO_SO -1, CO_SO_ID 0 gives hinhThuc
                // 3, whereCS " cs.TINH_ID = :P_TINH_ID AND cs.HINHTHUC = :P_HINHTHUC" and wherevl
                // " AND bc.KHU_VUC = :P_KHU_VUC AND bc.TINH_ID = :P_TINH_ID" before the HINHTHUC
                // test is appended.
                hinhThuc = 3;
                wherevl += " AND bc.TINH_ID = :P_TINH_ID";
                whereCS = " cs.TINH_ID = :P_TINH_ID AND cs.HINHTHUC = :P_HINHTHUC";
              
                lstParams.Add(new OracleParameter("P_TINH_ID", SearchParam.TINH_ID));
            }
            // Kiểm tra huyện
            if (SearchParam.HUYEN_ID != 0)
            {
                hinhThuc = 4;
                wherevl += " AND bc.HUYEN_ID = :P_HUYEN_ID";
                whereCS = " cs.HUYEN_ID = :P_HUYEN_ID AND cs.HINHTHUC = :P_HINHTHUC";
               
                lstParams.Add(new OracleParameter("P_HUYEN_ID", SearchParam.HUYEN_ID));
            }

            // Kiểm tra loại xã phường
            if (SearchParam.LOAI_CO_SO != -1)
            {
                // Appended after the location choice, so on the facility side it survives only
                // when CO_SO_ID is zero; the snapshot side keeps it in every case.
                whereCS += " AND cs.PHANLOAI = :P_LOAI_CO_SO";
                wherevl += " AND bc.LOAI_CO_SO = :P_LOAI_CO_SO";
                lstParams.Add(new OracleParameter("P_LOAI_CO_SO", SearchParam.LOAI_CO_SO));
            }

           


            //Kiểm tra cơ sở
            if (SearchParam.CO_SO_ID != 0)
            {
                wherevl += " AND bc.CO_SO_ID = :P_CO_SO_ID";
                // A non-zero CO_SO_ID replaces whereCS with the facility id alone, dropping the
                // location, HINHTHUC and PHANLOAI tests from the facility list, while wherevl
                // keeps all its earlier tests on the snapshots.
                whereCS = " cs.COSO_ID = :P_CO_SO_ID";
                lstParams.Add(new OracleParameter("P_CO_SO_ID", SearchParam.CO_SO_ID));
            } 
            // wherevl ends up inside the CTE's WHERE clause, so it also carries the CTE's GROUP BY
            // and ORDER BY; the bare HINHTHUC refers to bc, the only table in the CTE.
            wherevl += " AND HINHTHUC = :P_HINHTHUC" + " GROUP BY bc.co_so_id, bc.loai_co_so, bc.BC_DIA_PHUONG ORDER by bc.loai_co_so, bc.BC_DIA_PHUONG";
            whereCS += " ORDER by cs.PHANLOAI, cs.TENCOSO";
            // wherevl contains :P_HINHTHUC on every path, so this parameter is added
            // unconditionally, after all the others.
            lstParams.Add(new OracleParameter("P_HINHTHUC", hinhThuc));

            // Example: a facility with three snapshot rows in the range whose DUOI_1_TUOI_TONG_SO
            // are 4, 5 and 6 gets 15 in DATA_TEMP; a facility in scope with no snapshot gets null
            // from the left join and 0 from nvl. Each sum keeps the column name the BO expects.
            string queryDefault = "WITH DATA_TEMP AS (Select DISTINCT  bc.co_so_id,bc.loai_co_so, \r\n" +
                "                                       bc.BC_DIA_PHUONG,\r\n" +
                "                                       sum(bc.DUOI_1_TUOI_TL) AS DUOI_1_TUOI_TL ,\r\n" +
                "                                       sum(bc.DUOI_1_TUOI_TL_DA_XOA) AS DUOI_1_TUOI_TL_DA_XOA ,\r\n" +
                "                                       sum(bc.DUOI_1_TUOI_SO_NGT) AS DUOI_1_TUOI_SO_NGT,\r\n" +
                "                                       sum(bc.DUOI_1_TUOI_BI_XOA) AS DUOI_1_TUOI_BI_XOA,\r\n" +
                "                                       sum(bc.DUOI_1_TUOI_TONG_SO) AS DUOI_1_TUOI_TONG_SO,\r\n" +
                "                                       sum(bc.TU_1_DEN_5_TUOI_TL) AS TU_1_DEN_5_TUOI_TL ,\r\n" +
                "                                       sum(bc.TU_1_DEN_5_TUOI_TL_DA_XOA) AS TU_1_DEN_5_TUOI_TL_DA_XOA ,\r\n" +
                "                                       sum(bc.TU_1_DEN_5_TUOI_NGT) AS TU_1_DEN_5_TUOI_NGT ,\r\n" +
                "                                       sum(bc.TU_1_DEN_5_TUOI_BI_XOA) AS TU_1_DEN_5_TUOI_BI_XOA  ,\r\n" +
                "                                       sum(bc.TU_1_DEN_5_TUOI_TONG_SO) AS TU_1_DEN_5_TUOI_TONG_SO,\r\n" +
                "                                       sum(bc.PHU_NU_CO_THAI_TL) AS PHU_NU_CO_THAI_TL,\r\n" +
                "                                       sum(bc.PHU_NU_CO_THAI_TL_DA_XOA) AS PHU_NU_CO_THAI_TL_DA_XOA,\r\n" +
                "                                       sum(bc.PHU_NU_CO_THAI_NGT) AS PHU_NU_CO_THAI_NGT,\r\n" +
                "                                       sum(bc.PHU_NU_CO_THAI_BI_XOA) AS PHU_NU_CO_THAI_BI_XOA,\r\n" +
                "                                       sum(bc.PHU_NU_CO_THAI_TONG_SO) AS PHU_NU_CO_THAI_TONG_SO from BC_TINH_HINH_QL_DOI_TUONG bc WHERE \r\n" +
                "            TRUNC(bc.NGAY_TAO) BETWEEN TRUNC(TO_DATE(:P_TU_NGAY,'DD/MM/YYYY')) And TRUNC(TO_DATE(:P_TOI_NGAY,'DD/MM/YYYY') )  " + wherevl + ")\r\n" +
                "            SELECT cs.PHANLOAI, cs.TENCOSO as BC_DIA_PHUONG,\r\n" +
                "               nvl(d.DUOI_1_TUOI_TL,0) as DUOI_1_TUOI_TL,\r\n" +
                "                nvl(d.DUOI_1_TUOI_TL_DA_XOA,0) as DUOI_1_TUOI_TL_DA_XOA,\r\n" +
                "                nvl(d.DUOI_1_TUOI_SO_NGT,0) as DUOI_1_TUOI_SO_NGT,\r\n" +
                "                nvl(d.DUOI_1_TUOI_BI_XOA,0) as DUOI_1_TUOI_BI_XOA,\r\n" +
                "                nvl(d.DUOI_1_TUOI_TONG_SO,0) as DUOI_1_TUOI_TONG_SO,\r\n" +
                "                nvl(d.TU_1_DEN_5_TUOI_TL,0) as TU_1_DEN_5_TUOI_TL,\r\n" +
                "                nvl(d.TU_1_DEN_5_TUOI_TL_DA_XOA,0) as TU_1_DEN_5_TUOI_TL_DA_XOA,\r\n" +
                "                nvl(d.TU_1_DEN_5_TUOI_NGT,0) as TU_1_DEN_5_TUOI_NGT,\r\n" +
                "                nvl(d.TU_1_DEN_5_TUOI_BI_XOA,0) as TU_1_DEN_5_TUOI_BI_XOA,\r\n" +
                "                nvl(d.TU_1_DEN_5_TUOI_TONG_SO,0) as TU_1_DEN_5_TUOI_TONG_SO,\r\n" +
                "                nvl(d.PHU_NU_CO_THAI_TL,0) as PHU_NU_CO_THAI_TL,\r\n" +
                "                nvl(d.PHU_NU_CO_THAI_TL_DA_XOA,0) as PHU_NU_CO_THAI_TL_DA_XOA,\r\n" +
                "                nvl(d.PHU_NU_CO_THAI_NGT,0) as PHU_NU_CO_THAI_NGT,\r\n" +
                "                nvl(d.PHU_NU_CO_THAI_BI_XOA,0) as PHU_NU_CO_THAI_BI_XOA,\r\n" +
                "                nvl(d.PHU_NU_CO_THAI_TONG_SO,0) as PHU_NU_CO_THAI_TONG_SO\r\n" +
                "               FROM cosotiemchung cs left join DATA_TEMP d on cs.coso_id = d.co_so_id\r\n" +
                "               WHERE cs.IS_ACTIVE = 0 AND " + whereCS;
            var details = context.Database.SqlQuery<BaoCaoTinhHinhQuanLyDoiTuongBO>(queryDefault, lstParams.ToArray()).ToList();


            if (details != null)
            {
                return details;
            }
            return new List<BaoCaoTinhHinhQuanLyDoiTuongBO>();
        }
        /// <summary>
        /// Returns true when at least one snapshot row exists for searchBO.CO_SO_ID whose NGAY_TAO,
        /// truncated to the day, equals the date parsed from searchBO.TU_NGAY. The loop sets
        /// TU_NGAY to today, so there it tells whether today's row is already stored. Parameters go
        /// through Dapper DynamicParameters to the inherited QueryFirst.
        /// </summary>
        public bool KiemTraDaGuiTuyenTren(TinhHinhQLDoiTuongTheoCSSearchBO searchBO)
        {
            string sTimeNow = DateTime.Now.ToString("dd/MM/yyyy");
            string qr = @" SELECT COUNT(*) FROM BC_TINH_HINH_QL_DOI_TUONG
                        where TRUNC(NGAY_TAO) = TO_DATE(:P_NGAY_TAO,'DD/MM/YYYY')
                        AND CO_SO_ID = :P_CO_SO_ID";

            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("P_NGAY_TAO", searchBO.TU_NGAY);
            dynamicParameters.Add("P_CO_SO_ID", searchBO.CO_SO_ID);
            var count = QueryFirst<int>(qr, dynamicParameters);

            if (count > 0)
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// Returns a parenthesized scalar subquery counting DOI_TUONG_2 records created in the
        /// :TU_NGAY to :TOI_NGAY range by users whose DM_NGUOIDUNG.Coso_id equals the outer
        /// cstc.COSO_ID, so it is valid only inside a query that defines cstc. phanloaiDT picks the
        /// status test and doiTuong the group test; an unrecognized value of either adds no test.
        /// </summary>
        private string QueryLayDOITUONG(string phanloaiDT, string doiTuong)
        {
            string temp = "";
            string whereDoiTuong = "";
            string where = "";
            string joinLSMangThai= "";

            // "ngung_goi_tiem" requires IS_ACTIVE = 0 and ngung_theo_doi = 1, "bi_xoa" requires
            // IS_ACTIVE = 1, and "tong_so" adds nothing, so its total includes records of both
            // IS_ACTIVE values.
            if (phanloaiDT == "ngung_goi_tiem")
            {
                where += " AND dt.IS_ACTIVE = 0 AND dt.ngung_theo_doi = 1";
            }
            else if (phanloaiDT == "bi_xoa")
            {
                where += " AND dt.IS_ACTIVE = 1";
            }
            else if (phanloaiDT == "tong_so")
            {
                // Không thêm gì thêm dieu kien vi query van lay tat ca data
            }

            if (doiTuong == "duoi_1")
            {
                // Age is measured at record creation, from NGAY_SINH to NGAY_TAO, not at today's
                // date: a record created 11.5 months after birth counts here, one created at
                // exactly 12 months falls to tu_1_den_5.
                whereDoiTuong += " AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) < 12 ";
            }
            else if (doiTuong == "tu_1_den_5")
            {
                // Both ends are inclusive: 12 and 60 months count, while 60.5 months falls in no
                // group.
                whereDoiTuong += " AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) >= 12 AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) <= 60";
            }
            else if (doiTuong == "pn_mang_thai")
            {
               
                // The pregnancy group filters on the history row's ngay_sinh_em_be using the same
                // date range; because the test sits in WHERE, records with no matching
                // LICH_SU_MANG_THAI row drop out, since a null date fails BETWEEN.
                whereDoiTuong += " AND TRUNC(lsmt.ngay_sinh_em_be) BETWEEN TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))";
                joinLSMangThai = " left join LICH_SU_MANG_THAI lsmt on dt.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID";
            }

            // where comes before whereDoiTuong and both begin with " AND" so they can follow the
            // date test. The LEFT JOIN to DM_NGUOIDUNG still leaves out records whose creator has
            // no user row, because nd.Coso_id = cstc.COSO_ID is then null.
            temp += @"(SELECT count(* )
            FROM doi_tuong_2 dt
            LEFT JOIN DM_NGUOIDUNG nd ON dt.nguoi_tao = nd.dm_nguoidung_id "+ joinLSMangThai + @" WHERE TRUNC(dt.NGAY_TAO) BETWEEN TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " + where + whereDoiTuong + @" and nd.Coso_id = cstc.COSO_ID
            )  ";


            return temp;
        }

        /// <summary>
        /// Returns a scalar subquery giving the number of duplicate groups, not duplicate records,
        /// among active DOI_TUONG_2 records created in range. Records match when ten_me (ho_ten for
        /// the pregnancy group), ngay_sinh, gioi_tinh, the three registration ids and the creator's
        /// facility are all equal. Example: three matching records form one group and count 1; two
        /// separate matching pairs count 2.
        /// </summary>
        private string QueryKiemTraDoiTuongTrung(string loaiDoiTuong)
        {
            string temp = "";
            string joinLSMangThai = "";
            string whereDoiTuong = "";
            string duoiSelect = "";

            if (loaiDoiTuong == "duoi_1")
            {
                whereDoiTuong += " AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) < 12 ";
                // The child groups key on ten_me and pn_mang_thai keys on ho_ten; duoiSelect is
                // placed both in the select list and in the GROUP BY, so the two uses stay
                // identical.
                duoiSelect += "ten_me";
            }
            else if (loaiDoiTuong == "tu_1_den_5")
            {
                whereDoiTuong += " AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) >= 12 AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) <= 60";
                duoiSelect += "ten_me";
            }
            else if (loaiDoiTuong == "pn_mang_thai")
            {
                duoiSelect += "ho_ten";
                joinLSMangThai += " left join LICH_SU_MANG_THAI lsmt on dt.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID";
                whereDoiTuong += " AND TRUNC(lsmt.ngay_sinh_em_be) BETWEEN TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))";
            }
             // The inner count(*) column exists only for HAVING count(*) > 1; the outer count(*)
             // then counts the surviving groups for the facility picked by ktTrung.coso_id =
             // cstc.coso_id.
             temp += @" (select count (*)  from (
                SELECT count(*), "+ duoiSelect + @",ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id , cs.coso_id
                FROM doi_tuong_2  dt
                left join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id 
                left join cosotiemchung cs on nd.coso_id = cs.coso_id " + joinLSMangThai + @"
                WHERE dt.IS_ACTIVE = 0 
                And TRUNC(dt.NGAY_TAO) BETWEEN TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) And TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))  
                " + whereDoiTuong + @"
                Group By " + duoiSelect + @",ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id , cs.coso_id
                having count(*) > 1) ktTrung
                where ktTrung.coso_id = cstc.coso_id) ";

            return temp;
        }

        /// <summary>
        /// Same duplicate-group count as QueryKiemTraDoiTuongTrung, but over
        /// BC_TH_QL_DOI_TUONG_JOB_1 rows with IS_ACTIVE = 1, with the pregnancy join on
        /// dt.DOI_TUONG_ID instead of DOI_TUONG_2_ID. Only ThongKeTinhHinhQLDoiTuongTheoCSJob calls
        /// it.
        /// </summary>
        private string QueryKiemTraDoiTuongTrungDaXoa(string loaiDoiTuong)
        {
            string temp = "";
            string joinLSMangThai = "";
            string whereDoiTuong = "";
            string duoiSelect = "";

            if (loaiDoiTuong == "duoi_1")
            {
                whereDoiTuong += " AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) < 12 ";
                duoiSelect += "ten_me";
            }
            else if (loaiDoiTuong == "tu_1_den_5")
            {
                whereDoiTuong += " AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) >= 12 AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) <= 60";
                duoiSelect += "ten_me";
            }
            else if (loaiDoiTuong == "pn_mang_thai")
            {
                duoiSelect += "ho_ten";
                joinLSMangThai += " left join LICH_SU_MANG_THAI lsmt on dt.DOI_TUONG_ID = lsmt.DOI_TUONG_ID";
                whereDoiTuong += " AND TRUNC(lsmt.ngay_sinh_em_be) BETWEEN TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))";
            }
            temp += @" (select count (*)  from (
                SELECT count(*), " + duoiSelect + @",ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id , cs.coso_id
                FROM BC_TH_QL_DOI_TUONG_JOB_1  dt
                left join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id 
                left join cosotiemchung cs on nd.coso_id = cs.coso_id " + joinLSMangThai + @"
                WHERE dt.IS_ACTIVE = 1 
                And TRUNC(dt.NGAY_TAO) BETWEEN TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) And TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))  
                " + whereDoiTuong + @"
                Group By " + duoiSelect + @",ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id , cs.coso_id
                having count(*) > 1) ktTrung
                where ktTrung.coso_id = cstc.coso_id) ";

            return temp;
        }

        /// <summary>
        /// Returns a condition on HINHTHUC and PHANLOAI only, with no location ids. Example:
        /// HINHTHUC 4 and LOAI_CO_SO -1 give "cstc.HINHTHUC =4 and cstc.PHANLOAI in (0,1,2)". Both
        /// values are written into the text rather than bound.
        /// </summary>
        private string BuildQueryAllLocationsTHQLDTCSJob(TinhHinhQLDoiTuongTheoCSSearchBO SearchParam)
        {
            string sReturn = "cstc.HINHTHUC =" + SearchParam.HINHTHUC;
            // A LOAI_CO_SO of 0 or more selects one PHANLOAI; any negative value accepts 0, 1 and
            // 2, so a facility with another PHANLOAI is not counted either way unless asked for
            // directly.
            if (SearchParam.LOAI_CO_SO >= 0)
            {
                sReturn += " and cstc.PHANLOAI = " + SearchParam.LOAI_CO_SO;
            }
            else
            {
                sReturn += " and cstc.PHANLOAI in (0,1,2)";
            }
            return sReturn;
        }

        /// <summary>
        /// Maps CAP_ID and its id to a facility scope. The tests are separate ifs, but CAP_ID holds
        /// one value so at most one adds text. Example: CAP_ID 2, TINH_ID 7, LOAI_CO_SO 1 gives "
        /// cstc.TINH_ID = 7 and cstc.XA_ID is null and cstc.HINHTHUC=3 and cstc.PHANLOAI = 1".
        /// Levels 0 and 1 take facilities with no HUYEN_ID and HINHTHUC 2, level 2 those with no
        /// XA_ID and HINHTHUC 3, level 3 those with HINHTHUC 4.
        /// </summary>
        private string BuildQueryAllLocationsTHQLDTCS(TinhHinhQLDoiTuongTheoCSSearchBO SearchParam)
        {
            string sReturn = "";

            if (SearchParam.CAP_ID == 0)//Toàn quốc
            {
                //query lay pham vi tinh hinh quan ly doi tuong 
                sReturn += " cstc.HUYEN_ID is null AND cstc.HINHTHUC=2 ";//trả hệ sỐ vùng miến
            }
            if (SearchParam.CAP_ID == 1 && SearchParam.VUNG_MIEN_ID > 0)//vùng miền
            {
                sReturn += " cstc.VUNG_MIEN_ID= " + SearchParam.VUNG_MIEN_ID + " AND cstc.HUYEN_ID is  null and cstc.HINHTHUC=2";//trả hệ sỐ tỉnh

            }
            if (SearchParam.CAP_ID == 2 && SearchParam.TINH_ID > 0)//Tỉnh
            {
                sReturn += "  cstc.TINH_ID = " + SearchParam.TINH_ID + " and cstc.XA_ID is null and cstc.HINHTHUC=3";//trả hệ số huyen
            }
            if (SearchParam.CAP_ID == 3 && SearchParam.HUYEN_ID > 0)//huyện
            {
                sReturn += "  cstc.HUYEN_ID= " + SearchParam.HUYEN_ID + " and cstc.HINHTHUC=4 ";//trả hệ số xã
            }


            if (SearchParam.LOAI_CO_SO >= 0)
            {
                sReturn += " and cstc.PHANLOAI = " + SearchParam.LOAI_CO_SO;
            }
            else
            {
                sReturn += " and cstc.PHANLOAI in (0,1,2)";
            }

            return sReturn;
        }




        /// <summary>
        /// Counts per facility and display name from BC_TINH_HINH_QL_DOI_TUONG_JOB_1 with
        /// conditional COUNT(CASE ...) columns, then fills the six duplicate counts from separate
        /// queries matched on CO_SO_ID. A CASE without ELSE yields null for rows that fail its WHEN
        /// test and COUNT skips nulls, so each column counts only rows meeting its test.
        /// </summary>
        public async Task<List<BaoCaoTinhHinhQuanLyDoiTuongBO1>> ThongKeTinhHinhQLDoiTuongTheoCSAsync(TinhHinhQLDoiTuongTheoCSSearchBO SearchParam)
        {
            string sSelectDoiTuong = string.Empty;

            // The three fragments are written to follow each other in this order. Each begins
            // with a comma and none ends with one. Their comma placement must be kept in
            // step when one is changed.
            if (!string.IsNullOrEmpty(SearchParam.LOAI_DOI_TUONG) && SearchParam.LOAI_DOI_TUONG.Contains("TRE_DUOI_1_TUOI"))//trẻ < 1 tuổi
            {
                sSelectDoiTuong += @",COUNT(
                                            CASE
                                                WHEN trunc(dt.ngay_tao) BETWEEN trunc(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND trunc(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                                     AND months_between(dt.ngay_tao, dt.ngay_sinh) < 12 AND dt.IS_ACTIVE = 0
                                                         AND dt.ngung_theo_doi = 1 THEN
                                                    1
                                            END
                                        ) AS DUOI_1_TUOI_SO_NGT ,
                                        COUNT(
                                            CASE
                                                WHEN trunc(dt.ngay_tao) BETWEEN trunc(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND trunc(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                                     AND months_between(dt.ngay_tao, dt.ngay_sinh) < 12
                                                         AND dt.is_active = 1 THEN
                                                    1
                                            END
                                        ) AS DUOI_1_TUOI_BI_XOA,
                                        COUNT(
                                            CASE
                                                WHEN trunc(dt.ngay_tao) BETWEEN trunc(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND trunc(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                                     AND months_between(dt.ngay_tao, dt.ngay_sinh) < 12 THEN
                                                    1
                                            END
                                        ) AS DUOI_1_TUOI_TONG_SO";
            }

            if (!string.IsNullOrEmpty(SearchParam.LOAI_DOI_TUONG) && SearchParam.LOAI_DOI_TUONG.Contains("TRE_TU_1T_5T"))//trẻ từ 1 tuổi - 5 tuổi
            {
                // The 12 to 60 month band is inclusive at both ends; NGT requires ngung_theo_doi =
                // 1 and IS_ACTIVE = 0, BI_XOA requires is_active = 1, and TONG_SO takes every row
                // in the band created in range.
                sSelectDoiTuong += @", COUNT(CASE WHEN trunc(dt.ngay_tao) BETWEEN trunc(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND trunc(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                                     AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) >= 12 AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) <= 60
                                                     AND dt.ngung_theo_doi = 1 AND dt.IS_ACTIVE = 0 THEN 1 END
                                        ) AS TU_1_DEN_5_TUOI_NGT,
                                        COUNT( CASE WHEN trunc(dt.ngay_tao) BETWEEN trunc(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND trunc(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                                     AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) >= 12 AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) <= 60
                                                     AND dt.is_active = 1 THEN 1 END
                                        ) AS TU_1_DEN_5_TUOI_BI_XOA,
                                        COUNT( CASE WHEN trunc(dt.ngay_tao) BETWEEN trunc(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND trunc(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                                AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) >= 12 AND MONTHS_BETWEEN(dt.NGAY_TAO, dt.NGAY_SINH) <= 60 THEN 1 END
                                        ) AS TU_1_DEN_5_TUOI_TONG_SO";
            }

            if (!string.IsNullOrEmpty(SearchParam.LOAI_DOI_TUONG) && SearchParam.LOAI_DOI_TUONG.Contains("PHU_NU_CO_THAI"))//phụ nữ có thai
            {
                // The pregnancy columns require the joined LICH_SU_MANG_THAI row's ngay_sinh_em_be
                // in the range; JOB_1 rows with no history row have a null date and fall outside
                // all three columns.
                sSelectDoiTuong +=
                    @", COUNT( CASE WHEN trunc(dt.ngay_tao) BETWEEN trunc(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND trunc(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                                AND TRUNC(lsmt.ngay_sinh_em_be) BETWEEN TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))
                                                AND dt.ngung_theo_doi = 1 AND dt.IS_ACTIVE = 0 THEN 1 END
                                        ) AS PHU_NU_CO_THAI_NGT,
                                        COUNT( CASE WHEN trunc(dt.ngay_tao) BETWEEN trunc(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND trunc(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                                AND TRUNC(lsmt.ngay_sinh_em_be) BETWEEN TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))
                                                AND dt.is_active = 1 THEN 1 END
                                        ) AS PHU_NU_CO_THAI_BI_XOA,
                                        COUNT( CASE WHEN trunc(dt.ngay_tao) BETWEEN trunc(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND trunc(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                                AND TRUNC(lsmt.ngay_sinh_em_be) BETWEEN TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) THEN 1 END
                                        ) AS PHU_NU_CO_THAI_TONG_SO";
            }


            string sqlWhere = "";
            if (SearchParam.CO_SO_ID > 0)
            {
                sqlWhere = "  and cstc.coso_id =  " + SearchParam.CO_SO_ID;
            }


            // The GROUP BY on co_so_id, bc_dia_phuong and phanloai gives one result per facility
            // and display name, ordered by phanloai then name; the scope comes from
            // BuildQueryAllLocationsTHQLDTCS, so its CAP_ID rules apply here as well.
            string sqlBase = "select cstc.phanloai AS LOAI_CO_SO, dt.co_so_id, dt.bc_dia_phuong AS BC_DIA_PHUONG " + sSelectDoiTuong +
                " FROM BC_TINH_HINH_QL_DOI_TUONG_JOB_1 dt JOIN COSOTIEMCHUNG cstc ON dt.CO_SO_ID = cstc.COSO_ID left join LICH_SU_MANG_THAI lsmt on dt.DOI_TUONG_ID = lsmt.DOI_TUONG_ID WHERE cstc.IS_ACTIVE=" + 0
                + "  AND " + BuildQueryAllLocationsTHQLDTCS(SearchParam) + sqlWhere
                + " group by dt.co_so_id, dt.bc_dia_phuong,cstc.phanloai ORDER by cstc.phanloai,bc_dia_phuong";


            List<OracleParameter> lstParam = new List<OracleParameter>();
            lstParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

            List<BaoCaoTinhHinhQuanLyDoiTuongBO1> results = context.Database.SqlQuery<BaoCaoTinhHinhQuanLyDoiTuongBO1>(sqlBase, lstParam.ToArray()).ToList();

            // The six helper methods contain no await, so each returns an already completed task
            // and the queries run one after another on this thread. Each list holds one row per
            // facility and display name in the same location scope as the main query.
            var trungLapDuoi1Tuoi = await GetDuoi1TuoiTrungLapAsync(SearchParam);
            var trungLapDuoi1TuoiBiXoa = await GetDuoi1TuoiTrungLapDaXoaAsync(SearchParam);
            var trungLapTu1Den5Tuoi = await GetTu1Den5TuoiTrungLapAsync(SearchParam);
            var trungLapTu1Den5TuoiDaXoa = await GetTu1Den5TuoiTrungLapDaXoaAsync(SearchParam);
            var trungLapPhuNuCoThai = await GetPhuNuCoThaiTrungLap(SearchParam, 0);
            var phuNuCoThaiTrungLapDaXoa = await GetPhuNuCoThaiTrungLapDaXoa(SearchParam);

            // Merge the trungLap data into the main results
            foreach (var item in results)
            {
                // If a list holds several rows for one CO_SO_ID, for instance under two display
                // names, the last one written wins; a facility missing from a list keeps its
                // default value. .Value throws if the duplicate count came back null.
                foreach (var trungLap in trungLapDuoi1Tuoi.Where(x => x.CO_SO_ID == item.CO_SO_ID))
                {
                    item.DUOI_1_TUOI_TL = trungLap.DUOI_1_TUOI_TL.Value;
                }

                foreach (var trungLap in trungLapDuoi1TuoiBiXoa.Where(x => x.CO_SO_ID == item.CO_SO_ID))
                {
                    item.DUOI_1_TUOI_TL_DA_XOA = trungLap.DUOI_1_TUOI_TL_DA_XOA;
                }

                foreach (var trungLap in trungLapTu1Den5Tuoi.Where(x => x.CO_SO_ID == item.CO_SO_ID))
                {
                    item.TU_1_DEN_5_TUOI_TL = trungLap.TU_1_DEN_5_TUOI_TL;
                }

                foreach (var trungLap in trungLapTu1Den5TuoiDaXoa.Where(x => x.CO_SO_ID == item.CO_SO_ID))
                {
                    item.TU_1_DEN_5_TUOI_TL_DA_XOA = trungLap.TU_1_DEN_5_TUOI_TL_DA_XOA;
                }

                foreach (var trungLap in trungLapPhuNuCoThai.Where(x => x.CO_SO_ID == item.CO_SO_ID))
                {
                    item.PHU_NU_CO_THAI_TL = trungLap.PHU_NU_CO_THAI_TL;
                }

                foreach (var trungLap in phuNuCoThaiTrungLapDaXoa.Where(x => x.CO_SO_ID == item.CO_SO_ID))
                {
                    item.PHU_NU_CO_THAI_TL_DA_XOA = trungLap.PHU_NU_CO_THAI_TL_DA_XOA;
                }
            }

            if (results != null)
            {
                return results;
            }
            return new List<BaoCaoTinhHinhQuanLyDoiTuongBO1>();


        }


        /// <summary>
        /// Returns one row per facility and display name in scope, each with the number of
        /// duplicate groups among that facility's JOB_1 rows created in range whose age at creation
        /// is under 12 months. Groups key on ten_me, ngay_sinh, gioi_tinh, the three registration
        /// ids and co_so_id, and no IS_ACTIVE test applies, so rows of either IS_ACTIVE value take
        /// part.
        /// </summary>
        private async Task<List<BaoCaoTinhHinhQuanLyDoiTuongDuoi1TuoiTrungLap>> GetDuoi1TuoiTrungLapAsync(TinhHinhQLDoiTuongTheoCSSearchBO SearchParam)
        {
            string sqlWhere = "";
            if (SearchParam.CO_SO_ID > 0)
            {
                sqlWhere = "  and cstc.coso_id =  " + SearchParam.CO_SO_ID;
            }

            // The correlation dt1.CO_SO_ID = DT.CO_SO_ID limits the inner scan to the outer
            // facility; kttrung.co_so_id = dt.co_so_id repeats the same limit on the grouped rows.
            string sql = @"select dt.co_so_id AS co_so_id,
                            dt.bc_dia_phuong AS BC_DIA_PHUONG,
                            (SELECT COUNT(*) FROM (SELECT
                                        COUNT(*),
                                        ten_me,
                                        ngay_sinh,
                                        gioi_tinh,
                                        tinh_dang_ky_id,
                                        huyen_dang_ky_id,
                                        xa_dang_ky_id,
                                        dt1.co_so_id
                                    FROM
                                        bc_tinh_hinh_ql_doi_tuong_job_1   dt1
                    
                                    WHERE
                                        trunc(dt1.ngay_tao) BETWEEN TRUNC(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND TRUNC(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                        AND MONTHS_BETWEEN(dt1.NGAY_TAO, dt1.ngay_sinh) < 12
                                        AND dt1.CO_SO_ID = DT.CO_SO_ID 
                                    GROUP BY
                                        ten_me,
                                        ngay_sinh,
                                        gioi_tinh,
                                        tinh_dang_ky_id,
                                        huyen_dang_ky_id,
                                        xa_dang_ky_id,
                                        dt1.co_so_id
                                    HAVING
                                        COUNT(*) > 1
                                ) kttrung
                                    where
                                kttrung.co_so_id = dt.co_so_id
                        ) AS DUOI_1_TUOI_TL
                FROM BC_TINH_HINH_QL_DOI_TUONG_JOB_1 dt JOIN COSOTIEMCHUNG cstc ON dt.CO_SO_ID = cstc.COSO_ID left join LICH_SU_MANG_THAI lsmt on dt.DOI_TUONG_ID = lsmt.DOI_TUONG_ID WHERE cstc.IS_ACTIVE=" + 0
                        + "  AND " + BuildQueryAllLocationsTHQLDTCS(SearchParam) + sqlWhere
                        + " group by dt.co_so_id, dt.bc_dia_phuong ORDER by co_so_id";


            List<OracleParameter> lstParam = new List<OracleParameter>();
            lstParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

            List<BaoCaoTinhHinhQuanLyDoiTuongDuoi1TuoiTrungLap> lstresult = context.Database.SqlQuery<BaoCaoTinhHinhQuanLyDoiTuongDuoi1TuoiTrungLap>(sql, lstParam.ToArray()).ToList();

            if (lstresult != null)
            {
                return lstresult;
            }
            return new List<BaoCaoTinhHinhQuanLyDoiTuongDuoi1TuoiTrungLap>();
          
        }
        /// <summary>
        /// Differs from GetDuoi1TuoiTrungLapAsync only by dt1.IS_ACTIVE = 1 in the inner WHERE, so
        /// groups form among IS_ACTIVE = 1 rows alone; an IS_ACTIVE = 0 copy and an IS_ACTIVE = 1
        /// copy of the same child do not make a group here.
        /// </summary>
        private async Task<List<BaoCaoTinhHinhQuanLyDoiTuongDuoi1TuoiTrungLapDaXoa>> GetDuoi1TuoiTrungLapDaXoaAsync(TinhHinhQLDoiTuongTheoCSSearchBO SearchParam)
        {
            string sqlWhere = "";
            if (SearchParam.CO_SO_ID > 0)
            {
                sqlWhere = "  and cstc.coso_id =  " + SearchParam.CO_SO_ID;
            }

            string sql = @"select dt.co_so_id AS co_so_id, dt.bc_dia_phuong AS BC_DIA_PHUONG, (SELECT COUNT(*) FROM (SELECT
                                        COUNT(*),
                                        ten_me,
                                        ngay_sinh,
                                        gioi_tinh,
                                        tinh_dang_ky_id,
                                        huyen_dang_ky_id,
                                        xa_dang_ky_id,
                                        dt1.co_so_id
                                    FROM
                                        bc_tinh_hinh_ql_doi_tuong_job_1   dt1
                    
                                    WHERE
                                        trunc(dt1.ngay_tao) BETWEEN TRUNC(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND TRUNC(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                        AND MONTHS_BETWEEN(dt1.NGAY_TAO, dt1.ngay_sinh) < 12
                                        AND dt1.CO_SO_ID = DT.CO_SO_ID  AND dt1.IS_ACTIVE = 1
                                    GROUP BY
                                        ten_me,
                                        ngay_sinh,
                                        gioi_tinh,
                                        tinh_dang_ky_id,
                                        huyen_dang_ky_id,
                                        xa_dang_ky_id,
                                        dt1.co_so_id
                                    HAVING
                                        COUNT(*) > 1
                                ) kttrung
                                    where
                                kttrung.co_so_id = dt.co_so_id
                        ) AS DUOI_1_TUOI_TL_DA_XOA FROM BC_TINH_HINH_QL_DOI_TUONG_JOB_1 dt JOIN COSOTIEMCHUNG cstc ON dt.CO_SO_ID = cstc.COSO_ID left join LICH_SU_MANG_THAI lsmt on dt.DOI_TUONG_ID = lsmt.DOI_TUONG_ID WHERE cstc.IS_ACTIVE=" + 0
                        + "  AND " + BuildQueryAllLocationsTHQLDTCS(SearchParam) + sqlWhere
                        + " group by dt.co_so_id, dt.bc_dia_phuong ORDER by co_so_id";


            List<OracleParameter> lstParam = new List<OracleParameter>();
            lstParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

            List<BaoCaoTinhHinhQuanLyDoiTuongDuoi1TuoiTrungLapDaXoa> lstresult = context.Database.SqlQuery<BaoCaoTinhHinhQuanLyDoiTuongDuoi1TuoiTrungLapDaXoa>(sql, lstParam.ToArray()).ToList();

            if (lstresult != null)
            {
                return lstresult;
            }
            return new List<BaoCaoTinhHinhQuanLyDoiTuongDuoi1TuoiTrungLapDaXoa>();
           

        }
        /// <summary>
        /// Same pattern for ages 12 to 60 months inclusive with no IS_ACTIVE test. Example: two
        /// JOB_1 rows at one facility with equal ten_me, ngay_sinh, gioi_tinh and registration ids,
        /// created at 24 and 25 months of age, form one group and give 1.
        /// </summary>
        private async Task<List<BaoCaoTinhHinhQuanLyDoiTuongTu1Den5TuoiTrungLap>> GetTu1Den5TuoiTrungLapAsync(TinhHinhQLDoiTuongTheoCSSearchBO SearchParam)
        {
            string sqlWhere = "";
            if (SearchParam.CO_SO_ID > 0)
            {
                sqlWhere = "  and cstc.coso_id =  " + SearchParam.CO_SO_ID;
            }

            string sql = @"select dt.co_so_id AS co_so_id, dt.bc_dia_phuong AS BC_DIA_PHUONG, (SELECT COUNT(*) FROM (SELECT
                                        COUNT(*),
                                        ten_me,
                                        ngay_sinh,
                                        gioi_tinh,
                                        tinh_dang_ky_id,
                                        huyen_dang_ky_id,
                                        xa_dang_ky_id,
                                        dt1.co_so_id
                                    FROM
                                        bc_tinh_hinh_ql_doi_tuong_job_1   dt1
                    
                                    WHERE
                                        trunc(dt1.ngay_tao) BETWEEN trunc(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND trunc(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                        AND MONTHS_BETWEEN(dt1.NGAY_TAO, dt1.NGAY_SINH) >= 12 AND MONTHS_BETWEEN(dt1.NGAY_TAO, dt1.NGAY_SINH) <= 60
                                        AND dt1.CO_SO_ID = DT.CO_SO_ID 
                                    GROUP BY
                                        ten_me,
                                        ngay_sinh,
                                        gioi_tinh,
                                        tinh_dang_ky_id,
                                        huyen_dang_ky_id,
                                        xa_dang_ky_id,
                                        dt1.co_so_id
                                    HAVING
                                        COUNT(*) > 1
                                ) kttrung
                                    where
                                kttrung.co_so_id = dt.co_so_id
                        ) AS TU_1_DEN_5_TUOI_TL FROM BC_TINH_HINH_QL_DOI_TUONG_JOB_1 dt JOIN COSOTIEMCHUNG cstc ON dt.CO_SO_ID = cstc.COSO_ID left join LICH_SU_MANG_THAI lsmt on dt.DOI_TUONG_ID = lsmt.DOI_TUONG_ID WHERE cstc.IS_ACTIVE=" + 0
                        + "  AND " + BuildQueryAllLocationsTHQLDTCS(SearchParam) + sqlWhere
                        + " group by dt.co_so_id, dt.bc_dia_phuong ORDER by co_so_id";


            List<OracleParameter> lstParam = new List<OracleParameter>();
            lstParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

            List<BaoCaoTinhHinhQuanLyDoiTuongTu1Den5TuoiTrungLap> lstresult = context.Database.SqlQuery<BaoCaoTinhHinhQuanLyDoiTuongTu1Den5TuoiTrungLap>(sql, lstParam.ToArray()).ToList();

            if(lstresult != null)
            {
                return lstresult;
            }
            return new List<BaoCaoTinhHinhQuanLyDoiTuongTu1Den5TuoiTrungLap>();
           

        }

        /// <summary>
        /// The 12 to 60 month band restricted to IS_ACTIVE = 1 rows, the counterpart of
        /// GetTu1Den5TuoiTrungLapAsync with the status test added.
        /// </summary>
        private async Task<List<BaoCaoTinhHinhQuanLyDoiTuongTu1Den5TuoiTrungLapDaXoa>> GetTu1Den5TuoiTrungLapDaXoaAsync(TinhHinhQLDoiTuongTheoCSSearchBO SearchParam)
        {
            string sqlWhere = "";
            if (SearchParam.CO_SO_ID > 0)
            {
                sqlWhere = "  and cstc.coso_id =  " + SearchParam.CO_SO_ID;
            }

            string sql = @"select dt.co_so_id AS co_so_id, dt.bc_dia_phuong AS BC_DIA_PHUONG, (SELECT COUNT(*) FROM (SELECT
                                        COUNT(*),
                                        ten_me,
                                        ngay_sinh,
                                        gioi_tinh,
                                        tinh_dang_ky_id,
                                        huyen_dang_ky_id,
                                        xa_dang_ky_id,
                                        dt1.co_so_id
                                    FROM
                                        bc_tinh_hinh_ql_doi_tuong_job_1   dt1
                    
                                    WHERE
                                        trunc(dt1.ngay_tao) BETWEEN trunc(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND trunc(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                        AND MONTHS_BETWEEN(dt1.NGAY_TAO, dt1.NGAY_SINH) >= 12 AND MONTHS_BETWEEN(dt1.NGAY_TAO, dt1.NGAY_SINH) <= 60
                                        AND dt1.CO_SO_ID = DT.CO_SO_ID AND dt1.IS_ACTIVE = 1
                                    GROUP BY
                                        ten_me,
                                        ngay_sinh,
                                        gioi_tinh,
                                        tinh_dang_ky_id,
                                        huyen_dang_ky_id,
                                        xa_dang_ky_id,
                                        dt1.co_so_id
                                    HAVING
                                        COUNT(*) > 1
                                ) kttrung
                                    where
                                kttrung.co_so_id = dt.co_so_id
                        ) AS TU_1_DEN_5_TUOI_TL_DA_XOA FROM BC_TINH_HINH_QL_DOI_TUONG_JOB_1 dt JOIN COSOTIEMCHUNG cstc ON dt.CO_SO_ID = cstc.COSO_ID left join LICH_SU_MANG_THAI lsmt on dt.DOI_TUONG_ID = lsmt.DOI_TUONG_ID WHERE cstc.IS_ACTIVE=" + 0
                        + "  AND " + BuildQueryAllLocationsTHQLDTCS(SearchParam) + sqlWhere
                        + " group by dt.co_so_id, dt.bc_dia_phuong ORDER by co_so_id";


            List<OracleParameter> lstParam = new List<OracleParameter>();
            lstParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

            List<BaoCaoTinhHinhQuanLyDoiTuongTu1Den5TuoiTrungLapDaXoa> lstresult = context.Database.SqlQuery<BaoCaoTinhHinhQuanLyDoiTuongTu1Den5TuoiTrungLapDaXoa>(sql, lstParam.ToArray()).ToList();

            if(lstresult != null)
            {
                return lstresult;
            }
            return new List<BaoCaoTinhHinhQuanLyDoiTuongTu1Den5TuoiTrungLapDaXoa>();
           

        }

        /// <summary>
        /// Counts duplicate groups among JOB_1 rows joined to LICH_SU_MANG_THAI whose
        /// ngay_sinh_em_be lies in the range; the history test sits in WHERE, so rows with no
        /// history row drop out. The grouping key here is ten_me with ngay_sinh, gioi_tinh, the
        /// registration ids and co_so_id.
        /// </summary>
        private async Task<List<BaoCaoTinhHinhQuanLyDoiTuongPhuNuCoThaiTrungLap>> GetPhuNuCoThaiTrungLap(TinhHinhQLDoiTuongTheoCSSearchBO SearchParam, int is_Active)
        {
            string sqlWhere = "";
            if (SearchParam.CO_SO_ID > 0)
            {
                sqlWhere = "  and cstc.coso_id =  " + SearchParam.CO_SO_ID;
            }


            string sql = @"select dt.co_so_id AS co_so_id, dt.bc_dia_phuong AS BC_DIA_PHUONG, (SELECT COUNT(*) FROM (SELECT
                                        COUNT(*),
                                        ten_me,
                                        ngay_sinh,
                                        gioi_tinh,
                                        tinh_dang_ky_id,
                                        huyen_dang_ky_id,
                                        xa_dang_ky_id,
                                        dt1.co_so_id
                                    FROM
                                        bc_tinh_hinh_ql_doi_tuong_job_1 dt1 LEFT JOIN lich_su_mang_thai lsmt ON dt1.doi_tuong_id = lsmt.DOI_TUONG_ID
                    
                                    WHERE
                                        trunc(dt1.ngay_tao) BETWEEN trunc(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND trunc(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                        AND TRUNC(lsmt.ngay_sinh_em_be) BETWEEN TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))
                                        AND dt1.CO_SO_ID = DT.CO_SO_ID 
                                    GROUP BY
                                        ten_me,
                                        ngay_sinh,
                                        gioi_tinh,
                                        tinh_dang_ky_id,
                                        huyen_dang_ky_id,
                                        xa_dang_ky_id,
                                        dt1.co_so_id
                                    HAVING
                                        COUNT(*) > 1
                                ) kttrung
                                    where
                                kttrung.co_so_id = dt.co_so_id
                        ) AS PHU_NU_CO_THAI_TL FROM BC_TINH_HINH_QL_DOI_TUONG_JOB_1 dt JOIN COSOTIEMCHUNG cstc ON dt.CO_SO_ID = cstc.COSO_ID WHERE cstc.IS_ACTIVE=" + 0
                        + "  AND " + BuildQueryAllLocationsTHQLDTCS(SearchParam) + sqlWhere
                        + " group by dt.co_so_id, dt.bc_dia_phuong ORDER by co_so_id";


            List<OracleParameter> lstParam = new List<OracleParameter>();
            lstParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

            List<BaoCaoTinhHinhQuanLyDoiTuongPhuNuCoThaiTrungLap> lstResults = context.Database.SqlQuery<BaoCaoTinhHinhQuanLyDoiTuongPhuNuCoThaiTrungLap>(sql, lstParam.ToArray()).ToList();

            if (lstResults != null)
            {
                return lstResults;
            }
            return new List<BaoCaoTinhHinhQuanLyDoiTuongPhuNuCoThaiTrungLap>();
           

        }
        /// <summary>
        /// Same as GetPhuNuCoThaiTrungLap with dt1.IS_ACTIVE = 1 added to the inner WHERE.
        /// </summary>
        private async Task<List<BaoCaoTinhHinhQuanLyDoiTuongPhuNuCoThaiTrungLapDaXoa>> GetPhuNuCoThaiTrungLapDaXoa(TinhHinhQLDoiTuongTheoCSSearchBO SearchParam)
        {
            string sqlWhere = "";
            if (SearchParam.CO_SO_ID > 0)
            {
                sqlWhere = "  and cstc.coso_id =  " + SearchParam.CO_SO_ID;
            }


            string sql = @"select dt.co_so_id AS co_so_id, dt.bc_dia_phuong AS BC_DIA_PHUONG, (SELECT COUNT(*) FROM (SELECT
                                        COUNT(*),
                                        ten_me,
                                        ngay_sinh,
                                        gioi_tinh,
                                        tinh_dang_ky_id,
                                        huyen_dang_ky_id,
                                        xa_dang_ky_id,
                                        dt1.co_so_id
                                    FROM
                                        bc_tinh_hinh_ql_doi_tuong_job_1 dt1 LEFT JOIN lich_su_mang_thai lsmt ON dt1.doi_tuong_id = lsmt.DOI_TUONG_ID
                    
                                    WHERE
                                        trunc(dt1.ngay_tao) BETWEEN trunc(TO_DATE(:tu_ngay, 'DD/MM/YYYY')) AND trunc(TO_DATE(:toi_ngay, 'DD/MM/YYYY'))
                                        AND TRUNC(lsmt.ngay_sinh_em_be) BETWEEN TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))
                                        AND dt1.CO_SO_ID = DT.CO_SO_ID AND dt1.IS_ACTIVE = 1 
                                    GROUP BY
                                        ten_me,
                                        ngay_sinh,
                                        gioi_tinh,
                                        tinh_dang_ky_id,
                                        huyen_dang_ky_id,
                                        xa_dang_ky_id,
                                        dt1.co_so_id
                                    HAVING
                                        COUNT(*) > 1
                                ) kttrung
                                    where
                                kttrung.co_so_id = dt.co_so_id
                        ) AS PHU_NU_CO_THAI_TL_DA_XOA FROM BC_TINH_HINH_QL_DOI_TUONG_JOB_1 dt JOIN COSOTIEMCHUNG cstc ON dt.CO_SO_ID = cstc.COSO_ID WHERE cstc.IS_ACTIVE=" + 0
                        + "  AND " + BuildQueryAllLocationsTHQLDTCS(SearchParam) + sqlWhere
                        + " group by dt.co_so_id, dt.bc_dia_phuong ORDER by co_so_id";


            List<OracleParameter> lstParam = new List<OracleParameter>();
            lstParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

            List<BaoCaoTinhHinhQuanLyDoiTuongPhuNuCoThaiTrungLapDaXoa> lstResult = context.Database.SqlQuery<BaoCaoTinhHinhQuanLyDoiTuongPhuNuCoThaiTrungLapDaXoa>(sql, lstParam.ToArray()).ToList();


            if (lstResult != null)
            {
                return lstResult;
            }
            return new List<BaoCaoTinhHinhQuanLyDoiTuongPhuNuCoThaiTrungLapDaXoa>();
           

        }

        /// <summary>
        /// Produces one row per location from BuildQueryAllLocations, each column a subquery
        /// correlated on AllLocation.LocationId. The number passed to each builder picks its filter
        /// and also suffixes its date placeholders, so :TU_NGAY1 to :TU_NGAY10 each belong to one
        /// column, which is why ten pairs are bound below. Example: BuildDTQuery with 7 emits
        /// :TU_NGAY7 and :TOI_NGAY7; BuildTYTQuery emits no date placeholders.
        /// </summary>
        public List<ThongKeSuDungTaiKhoanTuyenQuanLyBO> ThongKeSuDungTKTuyenQuanLy(BaoCaoSearchBO SearchParam)
        {

            string sql = @" SELECT AllLocation.TEN_DIA_PHUONG AS DiaPhuong , " + BuildTYTQuery(SearchParam, 1) + @" as SoTYT, " + BuildTYTQuery(SearchParam, 2) + @" as SoBenhVienPhongSinh, " + BuildTYTQuery(SearchParam, 3) + @" as SoCSTCDV, "
                        + BuildTreQuery(SearchParam, 1) + @" as SoTreDuoi1Tuoi, " + BuildTreQuery(SearchParam, 2) + @" as SoTre1Den5Tuoi, " + BuildTreQuery(SearchParam, 3) + @" as SoPhuNu15Den35, "
                        + BuildSoPhuNuMangThaiQuery(SearchParam, 4) + @" as SoPhuNuCoThai, " + BuildDemTrungQuery(SearchParam, 5) + @" as SoDTTrungLap, " + BuildDTQuery(SearchParam, 6) + @" as SoDTNgungTheoDoi, "
                        + BuildDTQuery(SearchParam, 7) + @" as SoDTBiXoa, " + BuildKHTiemQuery(SearchParam, 8) + @" as SoTYTTaoKHTiem, " + BuildPhieuCapPhat(SearchParam, 9) + @" as SoPhieuNhapCapPhat, "
                        + BuildPhieuCapPhat(SearchParam, 10) + @" as SoPhieuXuatCapPhattCapPhat
                        ";

            // BuildQueryAllLocations returns a select list with its FROM, WHERE and ORDER BY, so
            // it is wrapped in "SELECT ... ) AllLocation" to give the alias that every column
            // subquery names.
            sql += " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";

            List<OracleParameter> lstParam = new List<OracleParameter>();
            // BuildQueryGetParentId returns the id matching CAP_ID, or 0 at the national level,
            // where the location query has no :PARENTID.
            lstParam.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            lstParam.Add(new OracleParameter("TU_NGAY1", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY1", SearchParam.TOI_NGAY));
            lstParam.Add(new OracleParameter("TU_NGAY2", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY2", SearchParam.TOI_NGAY));
            lstParam.Add(new OracleParameter("TU_NGAY3", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY3", SearchParam.TOI_NGAY));
            lstParam.Add(new OracleParameter("TU_NGAY4", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY4", SearchParam.TOI_NGAY));
            lstParam.Add(new OracleParameter("TU_NGAY5", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY5", SearchParam.TOI_NGAY));
            lstParam.Add(new OracleParameter("TU_NGAY6", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY6", SearchParam.TOI_NGAY));
            lstParam.Add(new OracleParameter("TU_NGAY7", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY7", SearchParam.TOI_NGAY));
            lstParam.Add(new OracleParameter("TU_NGAY8", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY8", SearchParam.TOI_NGAY));
            lstParam.Add(new OracleParameter("TU_NGAY9", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY9", SearchParam.TOI_NGAY));
            lstParam.Add(new OracleParameter("TU_NGAY10", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY10", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID != 0)
            {
                lstParam.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }

            return context.Database.SqlQuery<ThongKeSuDungTaiKhoanTuyenQuanLyBO>(sql, lstParam.ToArray()).ToList();
        }
        /// <summary>
        /// Counts active COSOTIEMCHUNG rows under the current location, with no date test. Example:
        /// CAP_ID 2 and type 1 count facilities whose huyen_id equals the district's LocationId and
        /// whose hinhthuc is 4. CAP_ID 0 and 1 both compare tinh_id because the location list is
        /// then provinces.
        /// </summary>
        private string BuildTYTQuery(BaoCaoSearchBO SearchParam, int type)
        {
            //Nếu là TYT = 1 .hình thức bằng 4 là Tram Y te
            //Nếu là Bệnh viện dự phòng tiêm chủng = 2. Loại cơ sở bằng 2
            //Nếu là Cơ sở tiêm chủng dịch vụ = 3 - Loại cơ sở bằng 1
            string sWhere = "";
            if (type == 1)// la TYT
            {
                sWhere = " and cstc.hinhthuc=4 ";
            }
            else if (type == 2)//bệnh viên phòng sinh
            {
                sWhere = " and cstc.phanloai=2 ";
            }
            else if (type == 3)//cơ sở tiêm chủng tại các cơ sở y tế tfu nhn
            {
                sWhere = " and cstc.phanloai=1 ";
            }

            string sReturn = "";
            if (SearchParam.CAP_ID == 0)//Toàn quốc
            {
                //query lay tat ca tinh
                sReturn += "(select count(*) from COSOTIEMCHUNG cstc where cstc.tinh_id = AllLocation.LocationId and cstc.is_active= 0 " + sWhere + " )";
            }
            else if (SearchParam.CAP_ID == 1)//vùng miền
            {
                sReturn += "(select count(*) from COSOTIEMCHUNG cstc where cstc.tinh_id = AllLocation.LocationId and cstc.is_active= 0 " + sWhere + ")";
            }
            else if (SearchParam.CAP_ID == 2)//Tỉnh
            {
                //query lay tat ca huyen
                sReturn += "(select count(*) from COSOTIEMCHUNG cstc where cstc.huyen_id = AllLocation.LocationId and cstc.is_active= 0 " + sWhere + ")";
            }
            else if (SearchParam.CAP_ID == 3)//huyện
            {
                //query lay tat ca xa
                sReturn += "(select count(*) from COSOTIEMCHUNG cstc where cstc.xa_id = AllLocation.LocationId and cstc.is_active= 0 " + sWhere + ")";
            }

            return sReturn;
        }

        /// <summary>
        /// Counts active DOI_TUONG_2 records created in range whose creator's facility, reached
        /// through DM_NGUOIDUNG, lies in the location. Levels 0 to 2 compare NGAY_TAO untruncated
        /// against midnight of the parsed dates, so a record created after midnight on the end day
        /// falls outside; level 3 truncates NGAY_TAO first.
        /// </summary>
        private string BuildTreQuery(BaoCaoSearchBO SearchParam, int type)
        {
            string sWhere = "";
            //Nếu là dưới 1 tuổi = 1 \.MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH) nhỏ hơn 12
            //Nếu là từ 1-5 tuổi  = 2\. MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH) lớn hơn 12 12-60
            //Nếu là từ 15 -35  tuổi = 3.

            if (type == 1)// la duoi 1 tuoi
            {
                sWhere = " And MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)  <12 ";
            }
            else if (type == 2)
            {
                sWhere = " And MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)  >= 12 " +
                    " And MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)  <= 60 ";
            }
            else if (type == 3)//
            {
                // Type 3 works in whole years through FLOOR(months/12): a record created at 180
                // months counts as 15, at 431 months as 35 and still counts, at 432 months as 36
                // and does not.
                sWhere = " And FLOOR(MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)/12)  >= 15 " +
                  " And FLOOR(MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)/12)  <= 35 ";
            }



            string sReturn = "";
            if (SearchParam.CAP_ID == 0)//Toàn quốc
            {
                //query lay tat ca tinh
                sReturn += "(Select count(*) from DOI_TUONG_2 dt Left join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id Left join COSOTIEMCHUNG cs on cs.COSO_ID = nd.coso_id WHERE dt.IS_ACTIVE = 0 " + sWhere + @" AND dt.NGAY_TAO " +
                    "between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') And cs.TINH_ID = AllLocation.LocationId) ";
            }
            else if (SearchParam.CAP_ID == 1)//vùng miền
            {
                sReturn += "(Select count(*) from DOI_TUONG_2 dt Left join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id Left join COSOTIEMCHUNG cs on cs.COSO_ID = nd.coso_id WHERE dt.IS_ACTIVE = 0 " + sWhere + @" AND dt.NGAY_TAO " +
                    "between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') And cs.TINH_ID = AllLocation.LocationId) ";
            }
            else if (SearchParam.CAP_ID == 2)//Tỉnh
            {
                //query lay tat ca huyen
                sReturn += "(Select count(*) from DOI_TUONG_2 dt Left join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id Left join COSOTIEMCHUNG cs on cs.COSO_ID = nd.coso_id  WHERE dt.IS_ACTIVE = 0 " + sWhere + @" AND dt.NGAY_TAO " +
                                "between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') And cs.HUYEN_ID = AllLocation.LocationId) ";
            }
            else if (SearchParam.CAP_ID == 3)//huyện
            {
                //query lay tat ca xa
                sReturn += " (Select count(*) from DOI_TUONG_2 dt  Left join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id  Left join COSOTIEMCHUNG cs on cs.COSO_ID = nd.coso_id  WHERE dt.IS_ACTIVE = 0 " + sWhere + @" AND (TRUNC(dt.NGAY_TAO) " +
                    "BETWEEN TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY')) And cs.XA_ID = AllLocation.LocationId) ";
            }

            return sReturn;
        }

        /// <summary>
        /// Counts active subjects joined to LICH_SU_MANG_THAI whose ngay_sinh_em_be is in range,
        /// placed by the subject's own TINH_ID, HUYEN_ID or XA_ID rather than by the creator's
        /// facility as in BuildTreQuery; the date is compared untruncated at each level.
        /// </summary>
        private string BuildSoPhuNuMangThaiQuery(BaoCaoSearchBO SearchParam, int type)
        {
            string sReturn = "";
            if (SearchParam.CAP_ID == 0)//Toàn quốc
            {
                sReturn += " (Select count(*) From Doi_Tuong_2 dt Left Join Lich_Su_Mang_Thai ls on ls.doi_tuong_id = dt.doi_tuong_2_id " +
                    " WHERE dt.IS_ACTIVE = 0 AND ls.ngay_sinh_em_be " +
                    " between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') And dt.TINH_ID = AllLocation.LocationId) ";
            }
            else if (SearchParam.CAP_ID == 1)//vùng miền
            {
                sReturn += " (Select count(*) From Doi_Tuong_2 dt Left Join Lich_Su_Mang_Thai ls on ls.doi_tuong_id = dt.doi_tuong_2_id " +
                    " WHERE dt.IS_ACTIVE = 0 AND ls.ngay_sinh_em_be " +
                    " between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') And dt.TINH_ID = AllLocation.LocationId) ";
            }
            else if (SearchParam.CAP_ID == 2)//Tỉnh
            {
                sReturn += " (Select count(*) From Doi_Tuong_2 dt Left Join Lich_Su_Mang_Thai ls on ls.doi_tuong_id = dt.doi_tuong_2_id " +
                    " WHERE dt.IS_ACTIVE = 0 AND ls.ngay_sinh_em_be between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') And dt.HUYEN_ID = AllLocation.LocationId) ";
            }
            else if (SearchParam.CAP_ID == 3)//huyện
            {
                sReturn += " (Select count(*) From Doi_Tuong_2 dt Left Join Lich_Su_Mang_Thai ls on ls.doi_tuong_id = dt.doi_tuong_2_id " +
                    " WHERE dt.IS_ACTIVE = 0 AND ls.ngay_sinh_em_be between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') And dt.XA_ID = AllLocation.LocationId) ";
            }


            return sReturn;
        }

        /// <summary>
        /// Counts duplicate groups among active DOI_TUONG_2 records created in range, keyed on
        /// ho_ten, ngay_sinh, gioi_tinh and the three registration ids, with no facility in the
        /// key; the location matches on the registration id of the level. Example at CAP_ID 2:
        /// three records sharing the key with huyen_dang_ky_id equal to the district's LocationId
        /// add 1.
        /// </summary>
        private string BuildDemTrungQuery(BaoCaoSearchBO SearchParam, int type)
        {
            string sReturn = "";
            if (SearchParam.CAP_ID == 0)//Toàn quốc
            {
                sReturn = "(select count(*) from ( SELECT count(*) as counts, ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id" +
                              " FROM doi_tuong_2 " +
                             "WHERE is_active = 0 And doi_tuong_2.NGAY_TAO between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
                             " group by ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id  ) where counts > 1 and tinh_dang_ky_id = AllLocation.LocationId)";
            }
            else if (SearchParam.CAP_ID == 1)//vùng miền
            {
                sReturn = "(select count(*) from ( SELECT count(*) as counts, ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id" +
                              " FROM doi_tuong_2 " +
                             "WHERE is_active = 0 And doi_tuong_2.NGAY_TAO between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
                             " group by ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id  ) where counts > 1 and tinh_dang_ky_id = AllLocation.LocationId)";
            }
            else if (SearchParam.CAP_ID == 2)//Tỉnh
            {
                sReturn = "(select count(*) from ( SELECT count(*) as counts, ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id" +
                              " FROM doi_tuong_2 " +
                             "WHERE is_active = 0 And doi_tuong_2.NGAY_TAO between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
                             " group by ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id  ) where counts > 1 and huyen_dang_ky_id = AllLocation.LocationId)";
            }
            else if (SearchParam.CAP_ID == 3)//huyện
            {
                sReturn = "(select count(*) from ( SELECT count(*) as counts, ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id" +
                              " FROM doi_tuong_2 " +
                             "WHERE doi_tuong_2.is_active = 0 And doi_tuong_2.NGAY_TAO between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
                             " group by ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id  ) where counts > 1 and xa_dang_ky_id = AllLocation.LocationId)";
            }
            return sReturn;
        }

        /// <summary>
        /// Type 6 counts active records joined to Doi_Tuong_Ngung_Theo_Doi with trang_thai = 1 and
        /// that row's NGAY_TAO in range; type 7 counts records with IS_ACTIVE = 1 and NGAY_SUA in
        /// range. sWhere carries the WHERE keyword itself, so the location test below is appended
        /// with "And".
        /// </summary>
        private string BuildDTQuery(BaoCaoSearchBO SearchParam, int type)
        {
            string sWhere = "";
            //Nếu là ngừng theo dõi = 6.
            //Nếu là bị xóa = 7.

            if (type == 6)// La ngung theo doi
            {
                sWhere = " Left Join Doi_Tuong_Ngung_Theo_Doi ntd on dt.doi_tuong_2_id = ntd.doi_tuong_id " +
                    " WHERE dt.IS_ACTIVE = 0 AND ntd.trang_thai=1 " +
                    "And ntd.NGAY_TAO between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') ";
            }
            else if (type == 7)//bị xóa
            {
                sWhere = " WHERE dt.IS_ACTIVE = 1 " +
                    "And dt.NGAY_SUA between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY')";
            }

            string sReturn = "";
            if (SearchParam.CAP_ID == 0)//Toàn quốc
            {
                //query lay tat ca tinh
                sReturn += " (Select count(*) From Doi_Tuong_2 dt " + sWhere + " And dt.TINH_ID = AllLocation.LocationId) ";
            }
            else if (SearchParam.CAP_ID == 1)//vùng miền
            {
                sReturn += " (Select count(*) From Doi_Tuong_2 dt " + sWhere + " And dt.TINH_ID = AllLocation.LocationId) ";
            }
            else if (SearchParam.CAP_ID == 2)//Tỉnh
            {
                //query lay tat ca huyen
                sReturn += " (Select count(*) From Doi_Tuong_2 dt " + sWhere + " And dt.HUYEN_ID = AllLocation.LocationId) ";
            }
            else if (SearchParam.CAP_ID == 3)//huyện
            {
                //query lay tat ca xa
                sReturn += " (Select count(*) From Doi_Tuong_2 dt " + sWhere + " And dt.XA_ID = AllLocation.LocationId) ";
            }

            return sReturn;
        }
        /// <summary>
        /// Counts joined rows of active facilities with hinhthuc = 4 and their active KE_HOACH_TIEM
        /// rows created in range, so a facility with three such plans adds 3. The kht tests sit in
        /// WHERE, so facilities with no plan drop out despite the LEFT JOIN.
        /// </summary>
        private string BuildKHTiemQuery(BaoCaoSearchBO SearchParam, int type)
        {
            string sReturn = "";
            if (SearchParam.CAP_ID == 0)//Toàn quốc
            {
                //query lay tat ca tinh
                sReturn += "(select count(*) from COSOTIEMCHUNG cstc Left Join KE_HOACH_TIEM kht on cstc.COSO_ID = kht.CO_SO_ID where cstc.tinh_id = AllLocation.LocationId and cstc.is_active= 0"
                    + " And cstc.hinhthuc=4 "
                    + " And kht.IS_ACTIVE = 0"
                    + " And kht.NGAY_TAO between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " + " )";// tran ý te
            }
            else if (SearchParam.CAP_ID == 1)//vùng miền
            {
                sReturn += "(select count(*) from COSOTIEMCHUNG cstc Left Join KE_HOACH_TIEM kht on cstc.COSO_ID = kht.CO_SO_ID where cstc.tinh_id = AllLocation.LocationId and cstc.is_active= 0"
                  + " And cstc.hinhthuc=4 "
                  + " And kht.IS_ACTIVE = 0"
                  + " And kht.NGAY_TAO between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " + " )";// tran ý te
            }
            else if (SearchParam.CAP_ID == 2)//Tỉnh
            {
                //query lay tat ca huyen
                sReturn += "(select count(*) from COSOTIEMCHUNG cstc Left Join KE_HOACH_TIEM kht on cstc.COSO_ID = kht.CO_SO_ID where cstc.huyen_id = AllLocation.LocationId and cstc.is_active= 0"
                 + " And cstc.hinhthuc=4 "
                 + " And kht.IS_ACTIVE = 0"
                 + " And kht.NGAY_TAO between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " + " )";// tran ý te
            }
            else if (SearchParam.CAP_ID == 3)//huyện
            {
                //query lay tat ca xa
                sReturn += "(select count(*) from COSOTIEMCHUNG cstc Left Join KE_HOACH_TIEM kht on cstc.COSO_ID = kht.CO_SO_ID where cstc.xa_id = AllLocation.LocationId and cstc.is_active= 0"
                  + " And cstc.hinhthuc=4 "
                  + " And kht.IS_ACTIVE = 0"
                  + " And kht.NGAY_TAO between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " + " )";// tran ý te
            }

            return sReturn;
        }
        /// <summary>
        /// Type 9 selects loai_giao_dich 2 and type 10 selects 4, written into the text.
        /// Transactions reach a location through their creator's user row and facility, and the
        /// receiving KHO must be active. At CAP_ID 0 and 1 it counts districts of the province with
        /// at least one matching transaction, at 2 communes of the district, and at 3 it returns 1
        /// or 0 for the commune. Example: five matching transactions from facilities in two
        /// districts give 2.
        /// </summary>
        private string BuildPhieuCapPhat(BaoCaoSearchBO SearchParam, int type)
        {
            //Nếu là phiếu nhập kho cấp phát - loại giao dịch = 2;
            //Nếu là phiếu xuất kho cấp phát - Loại giao dịch = 4;
            string sWhere = "";
            if (type == 9)// la phiếu nhập kho cấp phát
            {
                sWhere = "2";
            }
            else if (type == 10)//Nếu là phiếu xuất kho cấp phát
            {
                sWhere = "4";
            }




            string sReturn = "";
            if (SearchParam.CAP_ID == 0)//Toàn quốc
            {
                //query lay tat ca tinh 
                sReturn += " ( select count (*) from ( select x.HUYEN_id,x.Tinh_id from Huyen x " +
                            "left join cosotiemchung cs on cs.HUYEN_id = x.HUYEN_id " +
                            "left join dm_nguoidung nd on nd.coso_id = cs.coso_id" +
                            " left join giao_dich gd on gd.nguoi_tao = nd.DM_NGUOIDUNG_ID " +
                            "left join kho k on gd.kho_nhap = k.kho_id " +
                            "Where gd.is_active = 0 and cs.is_active = 0 " +
                            "And gd.loai_giao_dich = " + sWhere + " and k.is_active = 0  And TRUNC(gd.NGAY_TAO) " +
                            "between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
                            " Group by x.HUYEN_id,x.Tinh_id ) where Tinh_id =  AllLocation.LocationId ) ";
            }
            else if (SearchParam.CAP_ID == 1)//vùng miền 
            {
                sReturn += " ( select count (*) from ( select x.HUYEN_id,x.Tinh_id from Huyen x " +
                           "left join cosotiemchung cs on cs.HUYEN_id = x.HUYEN_id " +
                           "left join dm_nguoidung nd on nd.coso_id = cs.coso_id" +
                           " left join giao_dich gd on gd.nguoi_tao = nd.DM_NGUOIDUNG_ID " +
                           "left join kho k on gd.kho_nhap = k.kho_id " +
                           "Where gd.is_active = 0 and cs.is_active = 0 " +
                           "And gd.loai_giao_dich = " + sWhere + " and k.is_active = 0 And TRUNC(gd.NGAY_TAO) " +
                       "between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
                           " Group by x.HUYEN_id,x.Tinh_id ) where Tinh_id =  AllLocation.LocationId ) ";
            }
            else if (SearchParam.CAP_ID == 2)//Tỉnh
            {
                sReturn += " ( select count (*) from ( select x.xa_id, x.HUYEN_id from Xa x " +
                             "left join cosotiemchung cs on cs.xa_id = x.xa_id " +
                             "left join dm_nguoidung nd on nd.coso_id = cs.coso_id" +
                             " left join giao_dich gd on gd.nguoi_tao = nd.DM_NGUOIDUNG_ID " +
                             "left join kho k on gd.kho_nhap = k.kho_id " +
                             "Where gd.is_active = 0 and cs.is_active = 0 " +
                             "And gd.loai_giao_dich = " + sWhere + " and k.is_active = 0  And TRUNC(gd.NGAY_TAO) " +
                         "between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
                             " Group by x.xa_id, x.HUYEN_id ) where HUYEN_id =  AllLocation.LocationId ) ";

            }
            else if (SearchParam.CAP_ID == 3)//huyện
            {
                //query lay tat ca xa

                sReturn += "( select case when count(*) >0 then 1 else 0 end counts from Xa x " +
                             "left join cosotiemchung cs on cs.xa_id = x.xa_id " +
                             "left join dm_nguoidung nd on nd.coso_id = cs.coso_id" +
                             " left join giao_dich gd on gd.nguoi_tao = nd.DM_NGUOIDUNG_ID " +
                             "left join kho k on gd.kho_nhap = k.kho_id " +
                             "Where x.Xa_id = AllLocation.LocationId and gd.is_active = 0 and cs.is_active = 0 " +
                             "And gd.loai_giao_dich = " + sWhere + " and k.is_active = 0 " +
                             "And TRUNC(gd.NGAY_TAO) between TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') ) ";
            }

            return sReturn;
        }
        /// <summary>
        /// Returns the body for the AllLocation alias: provinces at levels 0 and 1, with level 1
        /// limited to VUNG_MIEN = :PARENTID, districts of :PARENTID at 2, communes of :PARENTID at
        /// 3, and the single commune :PARENTID at 4, each as LocationId and TEN_DIA_PHUONG followed
        /// by the ORDER BY.
        /// </summary>
        private string BuildQueryAllLocations(BaoCaoSearchBO SearchParam)//có 1 hàm global cũng tương tự nhưng cái phía dưới là dùng trong thống kê sử dụng của tài khoản
        {
            string sReturn = "";

            if (SearchParam.CAP_ID == 0)//Toàn quốc
            {
                //query lay pham vi tinh hinh quan ly doi tuong 
                sReturn += "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG , l.VUNG_MIEN AS VUNG_MIEN_ID "
                        + " FROM TINH l WHERE l.IS_ACTIVE="
                        + 0 + "  ";
            }
            else if (SearchParam.CAP_ID == 1)//vùng miền
            {
                //query lay tu truoc vung mien truyen 
                sReturn += "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG "
                        + "  FROM TINH l WHERE l.IS_ACTIVE="
                        + 0 + "  AND l.VUNG_MIEN=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 2)//Tỉnh
            {
                //query lay tu tinh_id truyen
                sReturn += "l.HUYEN_ID AS LocationId, l.TENHUYEN AS TEN_DIA_PHUONG "
                        + "  FROM HUYEN l WHERE l.IS_ACTIVE="
                        + 0 + "  AND l.TINH_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 3)//huyện
            {
                //query lay tu huyen_id truyen
                sReturn += "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG "
                        + "  FROM XA l WHERE l.IS_ACTIVE="
                        + 0 + "  AND l.HUYEN_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 4)//Xã
            {
                //query lay tu xa_id truyen
                sReturn += "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG "
                        + "  FROM XA l WHERE l.IS_ACTIVE="
                        + 0 + "  AND l.XA_ID=:PARENTID ";
            }

            sReturn += BuildQueryOrderByLocations(SearchParam);

            return sReturn;
        }

        /// <summary>
        /// Sorts by the same id column that the select list exposes as LocationId for each level.
        /// </summary>
        private string BuildQueryOrderByLocations(BaoCaoSearchBO SearchParam)
        {
            string sReturn = " ORDER BY ";
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)//Toàn quốc
            {
                sReturn += " l.TINH_ID ASC ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                sReturn += " l.HUYEN_ID ASC ";
            }
            else if (SearchParam.CAP_ID == 3 || SearchParam.CAP_ID == 4)
            {
                sReturn += " l.XA_ID ASC ";
            }
            return sReturn;
        }

        /// <summary>
        /// Supplies the value for :PARENTID; levels 1 to 4 map to VUNG_MIEN_ID, TINH_ID, HUYEN_ID
        /// and XA_ID, and any other CAP_ID yields 0.
        /// </summary>
        private int BuildQueryGetParentId(BaoCaoSearchBO SearchParam)
        {
            if (SearchParam.CAP_ID == 1)//vùng miền
            {
                return SearchParam.VUNG_MIEN_ID;
            }
            else if (SearchParam.CAP_ID == 2)//Tỉnh
            {
                return SearchParam.TINH_ID;
            }
            else if (SearchParam.CAP_ID == 3)//huyện
            {
                return SearchParam.HUYEN_ID;
            }
            else if (SearchParam.CAP_ID == 4)//Xã
            {
                return SearchParam.XA_ID;
            }
            return 0;
        }

        public List<ThongKeSuDungTaiKhoanTuyenCoSoBO> ThongKeSuDungTKTuyenCoSo(BaoCaoSearchBO SearchParam)
        {
            string sql = @" select cs.coso_id, cs.tencoso, cs.xa_id 
                            from cosotiemchung cs where xa_id = :XA_ID
                        ";
            sql += " FROM (SELECT C.COSO_ID, C.TENCOSO, C.XA_ID, C.HUYEN_ID, C.TINH_ID WHERE C.IS_ACTIVE="
                    + 0 + BuildQueryCoSo(SearchParam)
                    +@") CS ";

            List<OracleParameter> lstParam = new List<OracleParameter>();
            lstParam.Add(new OracleParameter("TU_NGAY1", SearchParam.TU_NGAY));
            lstParam.Add(new OracleParameter("TOI_NGAY1", SearchParam.TOI_NGAY));
     

            return context.Database.SqlQuery<ThongKeSuDungTaiKhoanTuyenCoSoBO>(sql, lstParam.ToArray()).ToList();
        }

        /// <summary>
        /// Levels 0 to 2 return the same fragments as BuildQueryAllLocations without an ORDER BY;
        /// levels 3 and 4 both select facilities whose XA_ID equals :PARENTID; level 5 returns only
        /// an extra COSO_ID condition.
        /// </summary>
        private string BuildQueryCoSo(BaoCaoSearchBO SearchParam)
        {
            string sReturn = "";

            if (SearchParam.CAP_ID == 0)//Toàn quốc
            {
                //query lay pham vi tinh hinh quan ly doi tuong 
                sReturn += "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG , l.VUNG_MIEN AS VUNG_MIEN_ID "
                        + " FROM TINH l WHERE l.IS_ACTIVE="
                        + 0 + "  ";
            }
            else if (SearchParam.CAP_ID == 1)//vùng miền
            {
                //query lay tu truoc vung mien truyen 
                sReturn += "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG "
                        + "  FROM TINH l WHERE l.IS_ACTIVE="
                        + 0 + "  AND l.VUNG_MIEN=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 2)//Tỉnh
            {
                //query lay tu tinh_id truyen
                sReturn += "l.HUYEN_ID AS LocationId, l.TENHUYEN AS TEN_DIA_PHUONG "
                        + "  FROM HUYEN l WHERE l.IS_ACTIVE="
                        + 0 + "  AND l.TINH_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 3)//huyện
            {
                sReturn += "C.COSO_ID, C.TENCOSO, C.XA_ID "
                        + "  FROM COSOTIEMCHUNG C WHERE C.IS_ACTIVE="
                        + 0 + "  AND C.XA_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 4)//Xã
            {
                //query lay tu xa_id truyen
                sReturn += "C.COSO_ID, C.TENCOSO, C.XA_ID "
                        + "  FROM COSOTIEMCHUNG C WHERE C.IS_ACTIVE="
                        + 0 + "  AND C.XA_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 5)//Cơ sở
            {
                //query lay tu coso_id truyen
                sReturn += " AND C.COSO_ID=:PARENTID ";
            }
            return sReturn;
        }
    }
}
