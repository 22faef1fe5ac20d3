/*
 * Finds people in DOI_TUONG_2 by address area, birth-date range, gender and full-vaccination flag,
 * and returns them as DoiTuong_TruyVanSoLieuTiemDayDu rows.
 * GetStringBuilder_TruyVanSolieuTiem_DayDu builds only a FROM/WHERE fragment plus its Oracle
 * parameters in an ObjectQuery_TruyVanSoLieu. GetDSDoiTuongTruyVanSoLieuTiem_DayDu picks which
 * address lists to fetch from LOAI_DIA_CHI, merges them, drops exact duplicates and sorts by
 * MA_DOI_TUONG. GetDSDoiTuongTruyVanSoLieuTiem_Hk runs a full SELECT that filters on the plain
 * address columns and builds a display address from the registered-address names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using Newtonsoft.Json;
using Business.CommonBusiness;

namespace Business.Business
{

    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Builds a query fragment with no SELECT list, so whatever runs it has to put a select
        /// clause in front. Each filter appends SQL text and its parameters in the same step, so
        /// the args list stays in the order the placeholders appear.
        /// </summary>
        public ObjectQuery_TruyVanSoLieu GetStringBuilder_TruyVanSolieuTiem_DayDu(int LOAI_DIA_CHI,decimal? KHU_VUC_ID, decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, decimal? THON_AP_ID, string TU_NGAY, string DEN_NGAY,int GIOI_TINH,int TINH_TRANG)
        {
            ObjectQuery_TruyVanSoLieu query = new ObjectQuery_TruyVanSoLieu();
            List<OracleParameter> args = new List<OracleParameter>();
            System.Text.StringBuilder SQL = new StringBuilder();
            // The joins use two sets of aliases. t, h, x and ta hang off the plain
            // TINH_ID/HUYEN_ID/XA_ID/THON_AP_ID columns. t_tt, h_tt, x_tt and ta_tt hang off the
            // *_DANG_KY_ID columns.
            SQL.Append("FROM DOI_TUONG_2 dt2 ");
            // Each join also requires IS_ACTIVE=0 in its ON clause. Because these are LEFT JOINs,
            // a lookup row that fails that test comes back as NULLs and does not remove the
            // person.
            SQL.Append("LEFT JOIN TINH t ON t.TINH_ID = dt2.TINH_ID AND t.IS_ACTIVE=0 ");
            SQL.Append("LEFT JOIN VUNG_MIEN vm ON vm.VUNG_MIEN_ID = t.VUNG_MIEN  AND vm.IS_ACTIVE =0  ");
            SQL.Append("LEFT JOIN HUYEN h ON h.HUYEN_ID = dt2.HUYEN_ID  AND h.IS_ACTIVE =0  ");
            SQL.Append("LEFT JOIN XA x ON x.XA_ID = dt2.XA_ID AND x.IS_ACTIVE =0  ");
            SQL.Append("LEFT JOIN THON_AP ta ON ta.THON_AP_ID = dt2.THON_AP_ID AND ta.IS_ACTIVE =0  ");
            SQL.Append("LEFT JOIN TINH t_tt ON t_tt.TINH_ID = dt2.TINH_DANG_KY_ID AND t_tt.IS_ACTIVE =0  ");
            SQL.Append("LEFT JOIN HUYEN h_tt ON h_tt.HUYEN_ID = dt2.HUYEN_DANG_KY_ID  AND h_tt.IS_ACTIVE =0  ");
            SQL.Append("LEFT JOIN XA x_tt ON x_tt.XA_ID = dt2.XA_DANG_KY_ID AND x_tt.IS_ACTIVE =0  ");
            SQL.Append("LEFT JOIN THON_AP ta_tt ON ta_tt.THON_AP_ID = dt2.THON_AP_DANG_KY_ID AND ta_tt.IS_ACTIVE =0  ");
            // Only people with IS_ACTIVE=0 are kept. Every later condition is added with AND after
            // this line.
            SQL.Append("WHERE dt2.IS_ACTIVE=0  ");
            // LOAI_DIA_CHI 0 matches on either address set, 1 matches only the plain columns, and
            // any other value matches only the registered (_tt) columns.
            if (LOAI_DIA_CHI == 0)
            {
                if (TINH_ID.HasValue)
                {
                    // The same value is bound twice under two names so that each placeholder has
                    // its own parameter. For example, TINH_ID 5 keeps a person whose plain or
                    // registered province is 5.
                    SQL.Append(" AND (t.TINH_ID =:tinhId1  OR t_tt.TINH_ID =:tinhId2) ");
                    args.Add(new OracleParameter("tinhId1", TINH_ID));
                    args.Add(new OracleParameter("tinhId2", TINH_ID));
                }
                if (HUYEN_ID.HasValue)
                {
                    SQL.Append(" AND (h.HUYEN_ID =:huyenId1  OR h_tt.HUYEN_ID =:huyenId2) ");
                    args.Add(new OracleParameter("huyenId1", HUYEN_ID));
                    args.Add(new OracleParameter("huyenId2", HUYEN_ID));
                }
                if (XA_ID.HasValue)
                {
                    SQL.Append(" AND (x.XA_ID =:xaId1  OR x_tt.XA_ID =:xaId2) ");
                    args.Add(new OracleParameter("xaId1", XA_ID));
                    args.Add(new OracleParameter("xaId2", XA_ID));
                }
                if (THON_AP_ID.HasValue)
                {
                    SQL.Append(" AND (ta.THON_AP_ID =:thonAp1  OR ta_tt.THON_AP_ID =:thonAp2) ");
                    args.Add(new OracleParameter("thonAp1", THON_AP_ID));
                    args.Add(new OracleParameter("thonAp2", THON_AP_ID));
                }
            }
            else if (LOAI_DIA_CHI == 1)
            {
                // Each level is optional and they combine with AND. Passing only TINH_ID and XA_ID
                // filters on both and ignores district and hamlet.
                if (TINH_ID.HasValue)
                {
                    SQL.Append(" AND t.TINH_ID =:tinhId ");
                    args.Add(new OracleParameter("tinhId", TINH_ID));
                }
                if (HUYEN_ID.HasValue)
                {
                    SQL.Append(" AND h.HUYEN_ID =:huyenId ");
                    args.Add(new OracleParameter("huyenId", HUYEN_ID));
                }
                if (XA_ID.HasValue)
                {
                    SQL.Append(" AND x.XA_ID =:xaId ");
                    args.Add(new OracleParameter("xaId", XA_ID));
                }
                if (THON_AP_ID.HasValue)
                {
                    SQL.Append(" AND ta.THON_AP_ID =:thonAp ");
                    args.Add(new OracleParameter("thonAp", THON_AP_ID));
                }
            }
            else
            {
                // Same checks as the branch above, but on the registered-address aliases.
                if (TINH_ID.HasValue)
                {
                    SQL.Append(" AND t_tt.TINH_ID =:tinhId ");
                    args.Add(new OracleParameter("tinhId", TINH_ID));
                }
                if (HUYEN_ID.HasValue)
                {
                    SQL.Append(" AND h_tt.HUYEN_ID =:huyenId ");
                    args.Add(new OracleParameter("huyenId", HUYEN_ID));
                }
                if (XA_ID.HasValue)
                {
                    SQL.Append(" AND x_tt.XA_ID =:xaId ");
                    args.Add(new OracleParameter("xaId", XA_ID));
                }
                if (THON_AP_ID.HasValue)
                {
                    SQL.Append(" AND ta_tt.THON_AP_ID =:thonAp ");
                    args.Add(new OracleParameter("thonAp", THON_AP_ID));
                }
            }
            //from tuoi, den tuoi
            if (TU_NGAY!=null && DEN_NGAY != null)
            {
                // Both bounds are inclusive and compare whole days through trunc. The strings are
                // parsed with the 'dd-MM-yyyy' mask, so TU_NGAY "01-01-2020" and DEN_NGAY
                // "31-12-2020" keep births during 2020.
                SQL.Append(" AND (trunc(dt2.NGAY_SINH) >= trunc(to_date(:tuNgay,'dd-MM-yyyy')) and trunc(dt2.NGAY_SINH) <= trunc(to_date(:denNgay,'dd-MM-yyyy'))) ");
                args.Add(new OracleParameter("tuNgay", TU_NGAY));
                args.Add(new OracleParameter("denNgay", DEN_NGAY));
            }
            // Exactly one of the three date branches applies, or none when both strings are null.
            // With only one bound set, the range is left open on the other side.
            if (TU_NGAY != null && DEN_NGAY == null)
            {
                SQL.Append(" AND trunc(dt2.NGAY_SINH) >= trunc(to_date(:tuNgay,'dd-MM-yyyy')) ");
                args.Add(new OracleParameter("tuNgay", TU_NGAY));
            }
            // This fragment has no trailing space, but the next append starts with a space, so the
            // SQL stays well formed.
            if (TU_NGAY == null && DEN_NGAY != null)
            {
                SQL.Append(" AND trunc(dt2.NGAY_SINH) <= trunc(to_date(:denNgay,'dd-MM-yyyy'))");
                args.Add(new OracleParameter("denNgay", DEN_NGAY));
            }
            //GIOI_TINH
            if (GIOI_TINH != -1)
            {
                // GIOI_TINH -1 means no gender filter. Any other value is compared directly with
                // the column.
                SQL.Append(" AND dt2.GIOI_TINH=:gioiTinh");
                args.Add(new OracleParameter("gioiTinh", GIOI_TINH));
            }
           
            //TINH_TRANG = -1: Tat ca
            //TINH_TRANG = 0: Chua TCMR
            //TINH_TRANG = 1: Da TCMR
            if (TINH_TRANG == -1)
            {
                // With -1 the condition accepts 0, 1 and NULL, so only rows with some other flag
                // value drop out. TINH_TRANG values other than -1, 0 and 1 add no condition at
                // all.
                SQL.Append(" AND (dt2.TIEM_CHUNG_DAY_DU =0 OR  dt2.TIEM_CHUNG_DAY_DU =1 OR  dt2.TIEM_CHUNG_DAY_DU IS NULL)");
            }
            if (TINH_TRANG == 0)
            {
                // A NULL flag counts the same as 0 here.
                SQL.Append(" AND ( dt2.TIEM_CHUNG_DAY_DU =0 OR  dt2.TIEM_CHUNG_DAY_DU IS NULL) ");
            }
            if (TINH_TRANG == 1)
            {
                SQL.Append(" AND dt2.TIEM_CHUNG_DAY_DU =1  ");
            }
            // The fragment and its arguments go back together, so they must be used as a pair.
            query.SQL = SQL;
            query.args = args;
            return query;
        }
      
        /// <summary>
        /// LOAI_DIA_CHI 0 fetches both lists, 1 fetches only the _Hk list, and any other value
        /// fetches only the _TT list. The results are merged, duplicates are collapsed and the list
        /// is sorted. KHU_VUC_ID and the other filters are passed through unchanged.
        /// </summary>
        public List<DoiTuong_TruyVanSoLieuTiemDayDu> GetDSDoiTuongTruyVanSoLieuTiem_DayDu(int LOAI_DIA_CHI, decimal? KHU_VUC_ID, decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, decimal? THON_AP_ID, string TU_NGAY, string DEN_NGAY, int GIOI_TINH, int TINH_TRANG)
        {
            try
            {
                List<DoiTuong_TruyVanSoLieuTiemDayDu> DS = new List<DoiTuong_TruyVanSoLieuTiemDayDu>();
                List<DoiTuong_TruyVanSoLieuTiemDayDu> DSHk = null;
                List<DoiTuong_TruyVanSoLieuTiemDayDu> DSTT = null;
                // The two conditions overlap only at 0, which is why value 0 runs both queries.
                if (LOAI_DIA_CHI == 0 || LOAI_DIA_CHI == 1)
                {
                    DSHk = GetDSDoiTuongTruyVanSoLieuTiem_Hk(LOAI_DIA_CHI, KHU_VUC_ID, TINH_ID, HUYEN_ID, XA_ID, THON_AP_ID, TU_NGAY, DEN_NGAY, GIOI_TINH, TINH_TRANG);
                }
                // Any LOAI_DIA_CHI other than 1, including 2 or negative values, reaches this
                // call.
                if (LOAI_DIA_CHI != 1)
                {
                    DSTT = GetDSDoiTuongTruyVanSoLieuTiem_TT(LOAI_DIA_CHI, KHU_VUC_ID, TINH_ID, HUYEN_ID, XA_ID, THON_AP_ID, TU_NGAY, DEN_NGAY, GIOI_TINH, TINH_TRANG);
                }


                // A list that was never fetched stays null and is skipped. An empty list adds
                // nothing either way.
                if (DSHk != null && DSHk.Any())
                {
                    DS.AddRange(DSHk);
                }
                if (DSTT != null && DSTT.Any())
                {
                    DS.AddRange(DSTT);
                }

                //Xư lý dữ liệu trùng
                DS = DS.GroupBy(o => new
                {
                    o.GIOI_TINH,
                    o.HO_TEN,
                    o.MA_DOI_TUONG,
                    o.NGAY_SINH,
                    o.SO_DIEN_THOAI,
                    o.TIEM_CHUNG_DAY_DU,
                    o.DIA_CHI
                }).Select(o =>
                {
                    // Rows are grouped on all seven fields through an anonymous-type key, which
                    // compares by value. One output row is rebuilt per group, so a person returned
                    // by both queries with identical fields appears once. Rows that differ in any
                    // field, such as DIA_CHI, stay separate.
                    return new DoiTuong_TruyVanSoLieuTiemDayDu()
                    {
                        DIA_CHI = o.Key.DIA_CHI,
                        GIOI_TINH = o.Key.GIOI_TINH,
                        HO_TEN = o.Key.HO_TEN,
                        TIEM_CHUNG_DAY_DU = o.Key.TIEM_CHUNG_DAY_DU,
                        SO_DIEN_THOAI = o.Key.SO_DIEN_THOAI,
                        MA_DOI_TUONG = o.Key.MA_DOI_TUONG,
                        NGAY_SINH = o.Key.NGAY_SINH,
                    };
                }).ToList();
                // MA_DOI_TUONG is a string produced by to_char in the SQL, so the sort is by text.
                // For example, "10" sorts before "9".
                DS = DS.OrderBy(o => o.MA_DOI_TUONG).ToList();
                return DS;
            }
            catch (Exception)
            {
                // A bare throw passes the exception to the caller with its original stack trace.
                throw;
            }
        }


        /// <summary>
        /// Returns people filtered on the plain address columns (t, h, x, ta). The DIA_CHI column
        /// is built only from DIA_CHI_DANG_KY and the _tt names. The date, gender and TINH_TRANG
        /// filters are the same as in GetStringBuilder_TruyVanSolieuTiem_DayDu.
        /// </summary>
        private List<DoiTuong_TruyVanSoLieuTiemDayDu> GetDSDoiTuongTruyVanSoLieuTiem_Hk(int LOAI_DIA_CHI, decimal? KHU_VUC_ID, decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, decimal? THON_AP_ID, string TU_NGAY, string DEN_NGAY, int GIOI_TINH, int TINH_TRANG)
        {
            //DIA_CHI tam tru
            string diachi2 = " CASE WHEN dt2.DIA_CHI_DANG_KY IS NOT NULL THEN dt2.DIA_CHI_DANG_KY ||\r\n" +
                        "                                  ( CASE WHEN ta_tt.TEN_THON_AP IS NOT NULL THEN ', ' || ta_tt.TEN_THON_AP  \r\n" +
                        "                                    || (CASE WHEN x_tt.TENXA IS NOT NULL THEN ', ' || x_tt.TENXA \r\n" +
                        "                                        || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN \r\n" +
                        "                                             || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                                 ELSE NULL END ) \r\n" +
                        "                                            ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                                 ELSE NULL END )\r\n" +
                        "                                            END ) \r\n" +
                        "                                    ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN \r\n" +
                        "                                            || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH\r\n" +
                        "                                                ELSE \r\n" +
                        "                                                 (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                                  ELSE NULL END ) \r\n" +
                        "                                                END ) \r\n" +
                        "                                           ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                                    ELSE NULL END )  END )\r\n" +
                        "                                    END )\r\n" +
                        "                              ELSE  (CASE WHEN x_tt.TENXA IS NOT NULL THEN ', ' ||  x_tt.TENXA \r\n" +
                        "                                       || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN \r\n" +
                        "                                           || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                           ELSE NULL END ) \r\n" +
                        "                                       ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                                  ELSE NULL END )  END ) \r\n" +
                        "                                    ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN \r\n" +
                        "                                            || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH\r\n" +
                        "                                                ELSE \r\n" +
                        "                                                 (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                                  ELSE NULL END ) \r\n" +
                        "                                                END ) \r\n" +
                        "                                           ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                                    ELSE NULL END )  END )\r\n" +
                        "                                    END ) \r\n" +
                        "                              END ) \r\n" +
                        "  \r\n" +
                        " \r\n" +
                        "                            ELSE \r\n" +
                        "   \r\n" +
                        "                                ( CASE WHEN ta_tt.TEN_THON_AP IS NOT NULL THEN ta_tt.TEN_THON_AP  \r\n" +
                        "                                        || (CASE WHEN x_tt.TENXA IS NOT NULL THEN ', ' || x_tt.TENXA \r\n" +
                        "                                            || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN \r\n" +
                        "                                                 || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                                     ELSE NULL END ) \r\n" +
                        "                                                ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                                     ELSE NULL END )\r\n" +
                        "                                                END ) \r\n" +
                        "                                        ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN \r\n" +
                        "                                                || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH\r\n" +
                        "                                                    ELSE \r\n" +
                        "                                                     (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                                      ELSE NULL END ) \r\n" +
                        "                                                    END ) \r\n" +
                        "                                               ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                                        ELSE NULL END )  END )\r\n" +
                        "                                        END )\r\n" +
                        "                                  ELSE  (CASE WHEN x_tt.TENXA IS NOT NULL THEN  x_tt.TENXA \r\n" +
                        "                                           || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN \r\n" +
                        "                                               || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                               ELSE NULL END ) \r\n" +
                        "                                           ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                                      ELSE NULL END )  END ) \r\n" +
                        "                                        ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN \r\n" +
                        "                                                || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH\r\n" +
                        "                                                    ELSE \r\n" +
                        "                                                     (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                                      ELSE NULL END ) \r\n" +
                        "                                                    END ) \r\n" +
                        "                                               ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH\r\n" +
                        "                                                        ELSE NULL END )  END )\r\n" +
                        "                                        END ) \r\n" +
                        "                                  END )\r\n" +
                        "                              END AS DIA_CHI ";
            // The nested CASE above joins DIA_CHI_DANG_KY, hamlet, commune, district and province
            // names, skipping any part that is NULL. When DIA_CHI_DANG_KY is present, every later
            // part gets a ", " prefix. For example, "12 A" with no hamlet, commune "X", no
            // district and province "T" gives "12 A, X, T". When DIA_CHI_DANG_KY is NULL, the
            // first name present has no leading comma.
            List<OracleParameter> args = new List<OracleParameter>();
            System.Text.StringBuilder SQL = new StringBuilder();
            // The column aliases match the property names of DoiTuong_TruyVanSoLieuTiemDayDu,
            // which is how SqlQuery maps each column to a property. Ids, names and phone numbers
            // are turned into text, and the birth date becomes a 'dd/mm/yyyy' string.
            SQL.Append("SELECT to_char(dt2.MA_DOI_TUONG) MA_DOI_TUONG, to_char(dt2.HO_TEN) HO_TEN  ,dt2.GIOI_TINH, to_char(dt2.NGAY_SINH, 'dd/mm/yyyy') NGAY_SINH, to_char(dt2.SO_DIEN_THOAI) SO_DIEN_THOAI, ");
            // The address expression is spliced in as a literal string and uses the _tt aliases.
            // Those aliases are only valid because the joins below define them.
            SQL.Append(diachi2);
            SQL.Append(" , dt2.TIEM_CHUNG_DAY_DU  ");
            SQL.Append("FROM DOI_TUONG_2 dt2 ");
            SQL.Append("LEFT JOIN TINH t ON t.TINH_ID = dt2.TINH_ID AND t.IS_ACTIVE=0 ");
            SQL.Append("LEFT JOIN VUNG_MIEN vm ON vm.VUNG_MIEN_ID = t.VUNG_MIEN  AND vm.IS_ACTIVE =0  ");
            SQL.Append("LEFT JOIN HUYEN h ON h.HUYEN_ID = dt2.HUYEN_ID  AND h.IS_ACTIVE =0  ");
            SQL.Append("LEFT JOIN XA x ON x.XA_ID = dt2.XA_ID AND x.IS_ACTIVE =0  ");
            SQL.Append("LEFT JOIN THON_AP ta ON ta.THON_AP_ID = dt2.THON_AP_ID AND ta.IS_ACTIVE =0  ");
            SQL.Append("LEFT JOIN TINH t_tt ON t_tt.TINH_ID = dt2.TINH_DANG_KY_ID AND t_tt.IS_ACTIVE =0  ");
            SQL.Append("LEFT JOIN HUYEN h_tt ON h_tt.HUYEN_ID = dt2.HUYEN_DANG_KY_ID  AND h_tt.IS_ACTIVE =0  ");
            SQL.Append("LEFT JOIN XA x_tt ON x_tt.XA_ID = dt2.XA_DANG_KY_ID AND x_tt.IS_ACTIVE =0  ");
            SQL.Append("LEFT JOIN THON_AP ta_tt ON ta_tt.THON_AP_ID = dt2.THON_AP_DANG_KY_ID AND ta_tt.IS_ACTIVE =0  ");
            // Unlike the builder's LOAI_DIA_CHI 0 branch, there is no OR on the registered address
            // here. The area filters below test only the plain-address aliases.
            SQL.Append("WHERE dt2.IS_ACTIVE=0  ");
            // Each optional level adds one AND condition with a single named parameter, and the
            // parameter is added right after its SQL text.
            if (TINH_ID.HasValue)
            {
                SQL.Append(" AND t.TINH_ID =:tinhId ");
                args.Add(new OracleParameter("tinhId", TINH_ID));
            }
            if (HUYEN_ID.HasValue)
            {
                SQL.Append(" AND h.HUYEN_ID =:huyenId ");
                args.Add(new OracleParameter("huyenId", HUYEN_ID));
            }
            if (XA_ID.HasValue)
            {
                SQL.Append(" AND x.XA_ID =:xaId ");
                args.Add(new OracleParameter("xaId", XA_ID));
            }
            if (THON_AP_ID.HasValue)
            {
                SQL.Append(" AND ta.THON_AP_ID =:thonAp ");
                args.Add(new OracleParameter("thonAp", THON_AP_ID));
            }
            //from tuoi, den tuoi
            if (TU_NGAY != null && DEN_NGAY != null)
            {
                // Inclusive whole-day bounds on birth date, parsed with the 'dd-MM-yyyy' mask,
                // exactly as in the builder.
                SQL.Append(" AND (trunc(dt2.NGAY_SINH) >= trunc(to_date(:tuNgay,'dd-MM-yyyy')) and trunc(dt2.NGAY_SINH) <= trunc(to_date(:denNgay,'dd-MM-yyyy'))) ");
                args.Add(new OracleParameter("tuNgay", TU_NGAY));
                args.Add(new OracleParameter("denNgay", DEN_NGAY));
            }
            if (TU_NGAY != null && DEN_NGAY == null)
            {
                SQL.Append(" AND trunc(dt2.NGAY_SINH) >= trunc(to_date(:tuNgay,'dd-MM-yyyy')) ");
                args.Add(new OracleParameter("tuNgay", TU_NGAY));
            }
            if (TU_NGAY == null && DEN_NGAY != null)
            {
                SQL.Append(" AND trunc(dt2.NGAY_SINH) <= trunc(to_date(:denNgay,'dd-MM-yyyy'))");
                args.Add(new OracleParameter("denNgay", DEN_NGAY));
            }
            //GIOI_TINH
            if (GIOI_TINH != -1)
            {
                // GIOI_TINH -1 skips the gender condition.
                SQL.Append(" AND dt2.GIOI_TINH=:gioiTinh");
                args.Add(new OracleParameter("gioiTinh", GIOI_TINH));
            }
         
            //TINH_TRANG = -1: Tat ca
            //TINH_TRANG = 0: Chua TCMR
            //TINH_TRANG = 1: Da TCMR
            if (TINH_TRANG == -1)
            {
                // -1 accepts flags 0, 1 and NULL, 0 accepts 0 or NULL, and 1 accepts only 1. Any
                // other TINH_TRANG adds no condition.
                SQL.Append(" AND (dt2.TIEM_CHUNG_DAY_DU =0 OR  dt2.TIEM_CHUNG_DAY_DU =1 OR  dt2.TIEM_CHUNG_DAY_DU IS NULL)");
            }
            if (TINH_TRANG == 0)
            {
                SQL.Append(" AND ( dt2.TIEM_CHUNG_DAY_DU =0 OR  dt2.TIEM_CHUNG_DAY_DU IS NULL) ");
            }
            if (TINH_TRANG == 1)
            {
                SQL.Append(" AND dt2.TIEM_CHUNG_DAY_DU =1  ");
            }
            // The query runs on the spot through context.Database.SqlQuery. The args array is
            // passed in the order the placeholders were appended.
            List<DoiTuong_TruyVanSoLieuTiemDayDu> list = context.Database.SqlQuery<DoiTuong_TruyVanSoLieuTiemDayDu>(SQL.ToString(), args.ToArray()).ToList();
            // An empty result comes back as an empty list.
            if (list != null)
            {
                return list;
            }
            else
            {
                return new List<DoiTuong_TruyVanSoLieuTiemDayDu>();
            }
        }
    }

}
