/*
 * Produces a report with one row per location, at the level chosen by SearchParam.CAP_ID, and
 * three counts per row computed by correlated Oracle subqueries. TruyVanHinThucNhacTiem is the
 * public entry point. It joins the three count fragments into a SELECT list and wraps the location
 * list from BuildQueryAllLocations as the inline view AllLocation. It then binds the date range
 * and parent id, and maps rows to HinhThucNhacTiemBO through the Entities context. The private
 * builders only return SQL text and share no state. Every count fragment reads
 * AllLocation.LocationId, so it is only valid inside that outer query.
 */
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;


namespace Business.CommonBusiness
{
    public class HinhThucNhacTiemBusiness
    {
        /// <summary>
        /// Created by the constructor for each instance; TruyVanHinThucNhacTiem runs its raw SQL
        /// through context.Database.
        /// </summary>
        public Entities context;
        public HinhThucNhacTiemBusiness()
        {
            context = new Entities();
        }
        /// <summary>
        /// Returns the location query without its leading SELECT, which the caller adds: LocationId
        /// and TEN_DIA_PHUONG from active TINH, HUYEN or XA rows, followed by the ORDER BY. Level 0
        /// takes every active TINH, while levels 1 to 4 filter on :PARENTID, whose value comes from
        /// BuildQueryGetParentId. For example, CAP_ID 2 lists the HUYEN rows whose TINH_ID equals
        /// SearchParam.TINH_ID. Only CAP_ID values 0 to 4 add a column list.
        /// </summary>
        private string BuildQueryAllLocations(BaoCaoSearchBO SearchParam)
        {

            string sql = "";
            if (SearchParam.CAP_ID == 0)
            {
                // This branch has no :PARENTID, which is why the caller binds PARENTID only for
                // non-zero CAP_ID. VUNG_MIEN_ID is produced only here, and the outer query does
                // not select it.
                sql += "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG , l.VUNG_MIEN AS VUNG_MIEN_ID " +
                      " FROM TINH l WHERE l.IS_ACTIVE=" + LocationCommon.IS_ACTIVE + "  ";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                sql += "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG  " +
                    " FROM TINH l WHERE l.IS_ACTIVE=" + LocationCommon.IS_ACTIVE + "  AND l.VUNG_MIEN=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                sql += "l.HUYEN_ID AS LocationId, l.TENHUYEN AS TEN_DIA_PHUONG  " +
                  " FROM HUYEN l WHERE l.IS_ACTIVE=" + LocationCommon.IS_ACTIVE + "  AND l.TINH_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                sql += "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG  " +
                 " FROM XA l WHERE l.IS_ACTIVE=" + LocationCommon.IS_ACTIVE + "  AND l.HUYEN_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                // Reads XA like level 3 but keeps only the one XA whose id equals the parent
                // value, so the report has at most one row.
                sql += "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG  " +
                  " FROM XA l WHERE l.IS_ACTIVE=" + LocationCommon.IS_ACTIVE + "  AND l.XA_ID=:PARENTID ";
            }
            sql += BuildQueryOrderByLocations(SearchParam);
            return sql;
        }
        /// <summary>
        /// Picks the sort column for the table chosen in BuildQueryAllLocations, so the two methods
        /// must change together when a level is added.
        /// </summary>
        private string BuildQueryOrderByLocations(BaoCaoSearchBO SearchParam)
        {
            string sql = " ORDER BY ";
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)
            {
                sql += " l.TINH_ID ASC ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                sql += " l.HUYEN_ID ASC ";
            }
            else if (SearchParam.CAP_ID == 3 || SearchParam.CAP_ID == 4)
            {
                sql += " l.XA_ID ASC ";
            }
            return sql;
        }
        /// <summary>
        /// Supplies the value bound to :PARENTID by choosing the search field that matches each
        /// level's filter column. Level 1 filters TINH by VUNG_MIEN, so it returns VUNG_MIEN_ID;
        /// level 4 returns XA_ID itself.
        /// </summary>
        private int BuildQueryGetParentId(BaoCaoSearchBO SearchParam)
        {
            if (SearchParam.CAP_ID == 1)
            {
                return SearchParam.VUNG_MIEN_ID;
            }
            else if (SearchParam.CAP_ID == 2)
            {
                return SearchParam.TINH_ID;
            }
            else if (SearchParam.CAP_ID == 3)
            {
                return SearchParam.HUYEN_ID;
            }
            else if (SearchParam.CAP_ID == 4)
            {
                return SearchParam.XA_ID;
            }
            // Level 0 lands here, but the 0 is never bound because PARENTID is added only for
            // non-zero CAP_ID.
            return 0;
        }
        /// <summary>
        /// Returns one HinhThucNhacTiemBO per location row. The list is empty when no active
        /// location matches, and null when building or running the query throws, so callers must
        /// check for both.
        /// </summary>
        public List<HinhThucNhacTiemBO> TruyVanHinThucNhacTiem(BaoCaoSearchBO SearchParam)
        {
            try
            {

                // Each count fragment uses its own parameter suffix (1, 2, and 3 plus 4), so every
                // placeholder name appears once in the text. The aliases must match the
                // HinhThucNhacTiemBO property names for SqlQuery to fill them.
                string sql = " SELECT AllLocation.TEN_DIA_PHUONG, " + BuildSQLSoNguoiDangKyNhacTiem(SearchParam, 1) + " as SoDKNhanSMS, " + BuildSQLSoDangKySTCDT(SearchParam, 2) + " as So_DK_STCDT, " + BuildSQLSoSTCDTActive(SearchParam, 3, 4) + " as SoTK_STCDT_HoatDong  ";
                sql += " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
                List<OracleParameter> parameters = new List<OracleParameter>();
                // TU_NGAY and TOI_NGAY are bound four times under the suffixed names. The SQL
                // parses them with TO_DATE and the 'DD/MM/YYYY' mask, so the values must use that
                // form. The list follows the order in which placeholders appear in the text (1, 2,
                // 3, 4, then PARENTID in the FROM clause); keep both in step when adding one.
                parameters.Add(new OracleParameter("TU_NGAY1", SearchParam.TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY1", SearchParam.TOI_NGAY));
                parameters.Add(new OracleParameter("TU_NGAY2", SearchParam.TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY2", SearchParam.TOI_NGAY));
                parameters.Add(new OracleParameter("TU_NGAY3", SearchParam.TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY3", SearchParam.TOI_NGAY));
                parameters.Add(new OracleParameter("TU_NGAY4", SearchParam.TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY4", SearchParam.TOI_NGAY));
                // Levels 1 to 4 all filter the inline view on :PARENTID.
                if (SearchParam.CAP_ID != 0)
                {
                    parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
                }
                return this.context.Database.SqlQuery<HinhThucNhacTiemBO>(sql, parameters.ToArray()).ToList();
            }
            catch (Exception)
            {
                // Any failure, including date text that TO_DATE rejects, is swallowed here and
                // reported only as null.
                return null;
            }
        }
        /// <summary>
        /// Builds the count for SoDKNhanSMS: DOI_TUONG_2 rows joined to DICH_VU_DANG_KY, limited to
        /// subjects whose COSOTIEMCHUNG lies inside the current AllLocation row. The WHERE tests on
        /// DV drop subjects with no DICH_VU_DANG_KY match despite the LEFT JOIN. COUNT(*) counts
        /// joined rows, so a subject with two matching DICH_VU_DANG_KY rows adds 2. Only the level
        /// 4 branch uses type; the other branches name :TU_NGAY1 directly, which equals the 1 the
        /// caller passes.
        /// </summary>
        private string BuildSQLSoNguoiDangKyNhacTiem(BaoCaoSearchBO SearchParam, int type)
        {
            string sql = "";
            // Levels 0 and 1 list TINH rows, so the COSOTIEMCHUNG row is walked up through XA and
            // HUYEN, all required active, and HUYEN.TINH_ID is compared to LocationId.
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)
            {
                // TRUNC drops the time of day, so a row stamped late on the TOI_NGAY day still
                // falls inside BETWEEN.
                sql = " ( SELECT COUNT(*) FROM DOI_TUONG_2 DT LEFT " +
                "               JOIN  DICH_VU_DANG_KY DV ON DV.DOI_TUONG_ID = DT.DOI_TUONG_2_ID " +
                "               JOIN COSOTIEMCHUNG CS ON DT.CO_SO_ID = CS.COSO_ID" +
                "               JOIN XA X ON X.XA_ID = CS.XA_ID" +
                "               JOIN HUYEN H ON X.HUYEN_ID = H.HUYEN_ID" +
                "               WHERE DV.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                "                 AND DT.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                "                 AND CS.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                "                 AND X.IS_ACTIVE = " + LocationCommon.IS_ACTIVE +
                "                 AND H.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                "                 AND TRUNC(DV.NGAY_BAT_DAU) BETWEEN TO_DATE(:TU_NGAY1, 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY1, 'DD/MM/YYYY') " +
                "                 AND H.TINH_ID = AllLocation.LocationId) ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                // Level 2 lists HUYEN rows, so a COSOTIEMCHUNG counts when its XA_ID belongs to
                // one of that HUYEN's XA rows.
                sql = " ( SELECT COUNT(*) FROM DOI_TUONG_2 DT LEFT " +
                "               JOIN  DICH_VU_DANG_KY DV ON DV.DOI_TUONG_ID = DT.DOI_TUONG_2_ID " +
                "               JOIN COSOTIEMCHUNG CS ON DT.CO_SO_ID = CS.COSO_ID" +
                "            WHERE DV.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                "              AND DT.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                "              AND CS.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                "              AND TRUNC(DV.NGAY_BAT_DAU) BETWEEN TO_DATE(:TU_NGAY1, 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY1, 'DD/MM/YYYY') " +
                "              AND CS.XA_ID IN (SELECT XA_ID FROM XA WHERE HUYEN_ID=AllLocation.LocationId)) ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                // Levels 3 and 4 list XA rows, so CS.XA_ID is compared to LocationId directly.
                sql = " (SELECT COUNT(*) FROM DOI_TUONG_2 DT LEFT " +
                "                    JOIN DICH_VU_DANG_KY DV ON DV.DOI_TUONG_ID = DT.DOI_TUONG_2_ID" +
                "                    JOIN COSOTIEMCHUNG CS ON DT.CO_SO_ID = CS.COSO_ID" +
                "                    WHERE DV.IS_ACTIVE = " + LocationCommon.IS_ACTIVE +
                "                      AND DT.IS_ACTIVE = " + LocationCommon.IS_ACTIVE +
                "                      AND CS.IS_ACTIVE = " + LocationCommon.IS_ACTIVE +
                "                      AND TRUNC(DV.NGAY_BAT_DAU) BETWEEN TO_DATE(:TU_NGAY1, 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY1, 'DD/MM/YYYY') " +
                "                      AND CS.XA_ID = AllLocation.LocationId) ";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                sql = "( SELECT COUNT(*) FROM DOI_TUONG_2 DT " +
                        "LEFT JOIN  DICH_VU_DANG_KY DV ON DV.DOI_TUONG_ID = DT.DOI_TUONG_2_ID " +
                        " JOIN COSOTIEMCHUNG CS ON DT.CO_SO_ID = CS.COSO_ID " +
                    " WHERE DV.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                    " AND DT.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                    " AND CS.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                    " AND TRUNC(DV.NGAY_BAT_DAU) BETWEEN TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
                    " AND CS.XA_ID = AllLocation.LocationId ) ";
            }
            return sql;
        }

        /// <summary>
        /// Builds the count for So_DK_STCDT: pairs of an active DOI_TUONG_2 and an active THUE_BAO
        /// where TEN_DANG_NHAP equals any of the subject's four phone columns. The THUE_BAO's
        /// NGAY_HIEU_LUC day must lie in the range bound under suffix type. Each matching pair
        /// counts once, so a subject whose dien_thoai_bo and dien_thoai_me match two different
        /// THUE_BAO rows adds 2. One THUE_BAO matching two of its columns adds 1.
        /// </summary>
        private string BuildSQLSoDangKySTCDT(BaoCaoSearchBO SearchParam, int type)
        {
            string sql = "";
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)
            {
                // Tables are joined in the WHERE clause; this branch adds XA and HUYEN so that
                // HUYEN.TINH_ID can be compared to LocationId.
                sql = " (SELECT COUNT(*) FROM DOI_TUONG_2 DT, THUE_BAO TB, COSOTIEMCHUNG CS, XA X, HUYEN H" +
                    "                    WHERE TB.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
            " AND DT.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
            " AND CS.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
            " AND CS.COSO_ID = DT.CO_SO_ID AND X.IS_ACTIVE = " + LocationCommon.IS_ACTIVE + " AND H.IS_ACTIVE=" + LocationCommon.IS_ACTIVE + " AND" +
            " X.XA_ID = CS.XA_ID AND X.HUYEN_ID = H.HUYEN_ID AND" +
            " ( dt.so_dien_thoai = tb.ten_dang_nhap or dt.dien_thoai_bo = tb.ten_dang_nhap or dt.dien_thoai_me = tb.ten_dang_nhap or dt.dien_thoai_nguoi_bao_ho = tb.ten_dang_nhap) " +
            " AND TRUNC(TB.NGAY_HIEU_LUC ) BETWEEN TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
            " AND H.TINH_ID=AllLocation.LocationId  ) ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                sql = " (SELECT COUNT(*) FROM DOI_TUONG_2 DT, THUE_BAO TB, COSOTIEMCHUNG CS" +
                    "                    WHERE TB.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                " AND DT.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                " AND CS.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                " AND CS.COSO_ID = DT.CO_SO_ID AND" +
                " ( dt.so_dien_thoai = tb.ten_dang_nhap or dt.dien_thoai_bo = tb.ten_dang_nhap or dt.dien_thoai_me = tb.ten_dang_nhap or dt.dien_thoai_nguoi_bao_ho = tb.ten_dang_nhap) " +
                " AND TRUNC(TB.NGAY_HIEU_LUC ) BETWEEN TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
                " AND CS.XA_ID IN (SELECT XA_ID FROM XA WHERE HUYEN_ID=AllLocation.LocationId) ) ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                sql = " (SELECT COUNT(*) FROM DOI_TUONG_2 DT, THUE_BAO TB, COSOTIEMCHUNG CS" +
                    "                    WHERE TB.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                " AND DT.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                " AND CS.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                " AND CS.COSO_ID = DT.CO_SO_ID AND" +
                " ( dt.so_dien_thoai = tb.ten_dang_nhap or dt.dien_thoai_bo = tb.ten_dang_nhap or dt.dien_thoai_me = tb.ten_dang_nhap or dt.dien_thoai_nguoi_bao_ho = tb.ten_dang_nhap) " +
                " AND TRUNC(TB.NGAY_HIEU_LUC ) BETWEEN TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
                " AND CS.XA_ID = AllLocation.LocationId ) ";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                // Produces the same text as level 3, since at both levels LocationId is an XA_ID.
                sql = " (SELECT COUNT(*) FROM DOI_TUONG_2 DT, THUE_BAO TB, COSOTIEMCHUNG CS" +
                    "                    WHERE TB.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                " AND DT.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                " AND CS.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                " AND CS.COSO_ID = DT.CO_SO_ID AND" +
                " ( dt.so_dien_thoai = tb.ten_dang_nhap or dt.dien_thoai_bo = tb.ten_dang_nhap or dt.dien_thoai_me = tb.ten_dang_nhap or dt.dien_thoai_nguoi_bao_ho = tb.ten_dang_nhap) " +
                " AND TRUNC(TB.NGAY_HIEU_LUC ) BETWEEN TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
                " AND CS.XA_ID = AllLocation.LocationId ) ";
            }
            return sql;
        }

        /// <summary>
        /// Builds the count for SoTK_STCDT_HoatDong. It uses the same DOI_TUONG_2 to THUE_BAO match
        /// as BuildSQLSoDangKySTCDT, checked under suffix type. It adds THUE_BAO_LOGS rows of that
        /// THUE_BAO whose START_TIME day lies in the range bound under type1. Each log row in range
        /// adds to the count, so one matched pair with three such logs adds 3. Both ranges receive
        /// the same TU_NGAY and TOI_NGAY values, under two names so each placeholder appears once.
        /// </summary>
        private string BuildSQLSoSTCDTActive(BaoCaoSearchBO SearchParam, int type, int type1)
        {
            string sql = "";
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)
            {
                sql = " ( SELECT COUNT(*) FROM DOI_TUONG_2 DT, THUE_BAO TB , THUE_BAO_LOGS TBL, COSOTIEMCHUNG CS, XA X, HUYEN H" +
            " WHERE TB.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
            " AND DT.IS_ACTIVE=" + LocationCommon.IS_ACTIVE + " AND TBL.THUE_BAO_ID = TB.THUE_BAO_ID " +
            " AND CS.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
            " AND CS.COSO_ID = DT.CO_SO_ID AND X.XA_ID = CS.XA_ID AND X.HUYEN_ID = H.HUYEN_ID " +
            " AND X.IS_ACTIVE = " + LocationCommon.IS_ACTIVE +
            " AND H.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
            " AND ( dt.so_dien_thoai = tb.ten_dang_nhap or dt.dien_thoai_bo = tb.ten_dang_nhap or dt.dien_thoai_me = tb.ten_dang_nhap or dt.dien_thoai_nguoi_bao_ho = tb.ten_dang_nhap) " +
            " AND TRUNC(TB.NGAY_HIEU_LUC ) BETWEEN TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
            " AND TRUNC(TBL.START_TIME ) BETWEEN TO_DATE(:TU_NGAY" + type1 + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type1 + ", 'DD/MM/YYYY') " +
            " AND H.TINH_ID=AllLocation.LocationId )";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                sql = " ( SELECT COUNT(*) FROM DOI_TUONG_2 DT, THUE_BAO TB , THUE_BAO_LOGS TBL, COSOTIEMCHUNG CS" +
                   " WHERE TB.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                   " AND DT.IS_ACTIVE=" + LocationCommon.IS_ACTIVE + " AND TBL.THUE_BAO_ID = TB.THUE_BAO_ID " +
                   " AND CS.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                   " AND CS.COSO_ID = DT.CO_SO_ID " +
                   "AND ( dt.so_dien_thoai = tb.ten_dang_nhap or dt.dien_thoai_bo = tb.ten_dang_nhap or dt.dien_thoai_me = tb.ten_dang_nhap or dt.dien_thoai_nguoi_bao_ho = tb.ten_dang_nhap) " +
                   " AND TRUNC(TB.NGAY_HIEU_LUC ) BETWEEN TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
                   " AND TRUNC(TBL.START_TIME ) BETWEEN TO_DATE(:TU_NGAY" + type1 + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type1 + ", 'DD/MM/YYYY') " +
                   " AND CS.XA_ID IN (SELECT XA_ID FROM XA WHERE HUYEN_ID=AllLocation.LocationId) )";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                sql = " ( SELECT COUNT(*) FROM DOI_TUONG_2 DT, THUE_BAO TB , THUE_BAO_LOGS TBL, COSOTIEMCHUNG CS" +
                   " WHERE TB.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                   " AND DT.IS_ACTIVE=" + LocationCommon.IS_ACTIVE + " AND TBL.THUE_BAO_ID = TB.THUE_BAO_ID " +
                   " AND CS.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                   " AND CS.COSO_ID = DT.CO_SO_ID " +
                   "AND ( dt.so_dien_thoai = tb.ten_dang_nhap or dt.dien_thoai_bo = tb.ten_dang_nhap or dt.dien_thoai_me = tb.ten_dang_nhap or dt.dien_thoai_nguoi_bao_ho = tb.ten_dang_nhap) " +
                   " AND TRUNC(TB.NGAY_HIEU_LUC ) BETWEEN TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
                   " AND TRUNC(TBL.START_TIME ) BETWEEN TO_DATE(:TU_NGAY" + type1 + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type1 + ", 'DD/MM/YYYY') " +
                   " AND CS.XA_ID = AllLocation.LocationId )";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                sql = " ( SELECT COUNT(*) FROM DOI_TUONG_2 DT, THUE_BAO TB , THUE_BAO_LOGS TBL, COSOTIEMCHUNG CS" +
                   " WHERE TB.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                   " AND DT.IS_ACTIVE=" + LocationCommon.IS_ACTIVE + " AND TBL.THUE_BAO_ID = TB.THUE_BAO_ID " +
                   " AND CS.IS_ACTIVE=" + LocationCommon.IS_ACTIVE +
                   " AND CS.COSO_ID = DT.CO_SO_ID " +
                   "AND ( dt.so_dien_thoai = tb.ten_dang_nhap or dt.dien_thoai_bo = tb.ten_dang_nhap or dt.dien_thoai_me = tb.ten_dang_nhap or dt.dien_thoai_nguoi_bao_ho = tb.ten_dang_nhap) " +
                   " AND TRUNC(TB.NGAY_HIEU_LUC ) BETWEEN TO_DATE(:TU_NGAY" + type + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type + ", 'DD/MM/YYYY') " +
                   " AND TRUNC(TBL.START_TIME ) BETWEEN TO_DATE(:TU_NGAY" + type1 + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type1 + ", 'DD/MM/YYYY') " +
                   " AND CS.XA_ID = AllLocation.LocationId )";
            }
            return sql;
        }



    }
}
