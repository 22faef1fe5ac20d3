/*
 * Computes business dashboard figures from Oracle by running hand-built SQL through the Entities
 * context and mapping each result row onto a BO by column alias. Every public query method first
 * asks CosotiemchungBusiness.CheckPhanQuyenKinhDoanhNorrodorICT about the facility, then builds
 * its SQL text and its bind list around the answer. GetSoLieuTongQuanKinhDoanh runs two single-row
 * aggregates and merges them into one object. GetSoLieuTangTruongKinhDoanh dispatches to one of
 * three daily-series queries. Each series query generates one calendar row per day between two
 * dd/mm/yyyy strings and left-joins that day's matching rows to it.
 */
using Business.CommonBusiness.BaoCaoKinhDoanh;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
namespace Business.Business
{
    /// <summary>
    /// Dashboard figures for one facility's agents, or for every agent when the facility passes
    /// CheckPhanQuyenKinhDoanhNorrodorICT. Each query joins DAI_LY and filters on CO_SO_ID only
    /// when that check fails.
    /// </summary>
    public class BaoCaoKinhDoanhBusiness
    {
        /// <summary>
        /// Each method hands this context to the CosotiemchungBusiness it creates, so the
        /// permission check and the report queries run on the same context instance.
        /// </summary>
        public Entities context;
        public BaoCaoKinhDoanhBusiness()
        {
            // Without an argument, the instance builds and keeps its own context.
            context = new Entities();
        }
        public BaoCaoKinhDoanhBusiness(Entities context)
        {
            // Lets a caller share one context across several business objects.
            this.context = context;
        }
        /// <summary>
        /// Returns subscription counts together with current-year service totals. Both queries use
        /// the same permission result, so the two halves always cover the same set of agents.
        /// </summary>
        public SoLieuTongQuanKinhDoanhBO GetSoLieuTongQuanKinhDoanh(int? CosoId)
        {
            // Receives the subscription query's row. Only its two subscription fields survive,
            // because they are copied into resultTemp at the end.
            var result = new SoLieuTongQuanKinhDoanhBO();
            var resultTemp = new SoLieuTongQuanKinhDoanhBO();
            var coSoTiemChungBU = new CosotiemchungBusiness(this.context);           
            // The SQL is assembled from pieces in a fixed order: FROM and joins, the optional
            // agent join, WHERE, the optional agent filter, the closing parenthesis of TBL, and
            // then the outer select. Reordering the pieces breaks the SQL text.
            var query = @"WITH 
                                TBL AS( 
                                SELECT TB.THUE_BAO_ID AS THUE_BAO_ID, DV.MA_DICH_VU AS MA_DICH_VU, 
                                TB.NGAY_HIEU_LUC AS NGAY_HIEU_LUC 
                                FROM THUE_BAO TB
                                JOIN LICH_SU_DANG_KY LSDK ON TB.THUE_BAO_ID = LSDK.THUE_BAO_ID
                                JOIN DICH_VU DV ON LSDK.DICH_VU_ID = DV.DICH_VU_ID";
            // True means the facility sees figures for all agents. False means the query is
            // narrowed to this facility's agents through DAI_LY.
            var isPhanQuyen = coSoTiemChungBU.CheckPhanQuyenKinhDoanhNorrodorICT(CosoId);
            if(!isPhanQuyen)
            {
                // This must be appended before the WHERE text, because it continues the FROM
                // clause of TBL.
                query += " JOIN DAI_LY DL ON LSDK.DAI_LY_ID = DL.DAI_LY_ID";
            }
            query += @" WHERE TB.IS_ACTIVE = 0 
                                AND LSDK.IS_ACTIVE = 0
                                AND DV.IS_ACTIVE = 0";
            if(!isPhanQuyen)
            {
                // Both branches end with the parenthesis that closes the TBL definition opened in
                // the first literal. Dropping it from either branch leaves the WITH clause
                // unbalanced.
                query += " AND DL.IS_ACTIVE = 0 AND DL.CO_SO_ID = :COSOID AND DL.TRANG_THAI = 1)";
            }
            else
            {
                query += ")";
            }
            // DISTINCT collapses duplicate subscription rows, such as a subscription with several
            // registration-history rows for the same service. TongThueBaoHeThong counts every
            // matching 'STC' row with no date limit. TongThueBaoThangHienTai counts only rows
            // whose effective day falls between the first of the current month and now. NVL turns
            // the null SUM of an empty set into 0, matching COUNT(*), which already returns 0.
            query += @", TBL_THUEBAO AS (SELECT DISTINCT * FROM TBL WHERE TBL.MA_DICH_VU = 'STC')
                            SELECT COUNT(*) AS TongThueBaoHeThong,  NVL(SUM(CASE WHEN trunc(TBL_THUEBAO.ngay_hieu_luc) 
                            BETWEEN TRUNC(SYSDATE,'MONTH') AND SYSDATE then 1 else 0 end),0) AS TongThueBaoThangHienTai 
                            FROM TBL_THUEBAO";
            if (!isPhanQuyen)
            {             
                // COSOID is bound only on this branch, since only this branch's SQL contains the
                // :COSOID placeholder.
                List<Oracle.ManagedDataAccess.Client.OracleParameter> parameters = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
                parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("COSOID", CosoId));
                // An aggregate without GROUP BY returns exactly one row, so FirstOrDefault takes
                // that row.
                result = context.Database.SqlQuery<SoLieuTongQuanKinhDoanhBO>(query, parameters.ToArray()).FirstOrDefault();
            }
            else
            {
                result = context.Database.SqlQuery<SoLieuTongQuanKinhDoanhBO>(query).FirstOrDefault();
            }
            // Totals registrations, fees and profit over the current year for every service except
            // 'STC'. Each figure also gets a current-month variant, built with the same CASE test
            // on NGAY_DANG_KY as the first query.
            query = @"SELECT COUNT(*) AS TongDichVuNamHienTai,
                         NVL(SUM(
                            CASE
                            WHEN TRUNC(LSDK.NGAY_DANG_KY) BETWEEN TRUNC(SYSDATE,'MONTH') AND SYSDATE
                            THEN 1
                            ELSE 0
                        END),0)                AS TongDichVuThangHienTai,
                        NVL(SUM(DV.PHI_DICH_VU),0) AS TongDoanhThuNamHienTai,
                        NVL(SUM(
                            CASE
                            WHEN TRUNC(LSDK.NGAY_DANG_KY) BETWEEN TRUNC(SYSDATE,'MONTH') AND SYSDATE
                            THEN DV.PHI_DICH_VU
                            ELSE 0
                        END),0) AS TongDoanhThuThangHienTai,
                        NVL(SUM(DV.LOI_NHUAN),0) AS LoiNhuanNamHienTai,
                        NVL(SUM(CASE
                            WHEN TRUNC(LSDK.NGAY_DANG_KY) BETWEEN TRUNC(SYSDATE,'MONTH') AND SYSDATE
                            THEN DV.LOI_NHUAN
                            ELSE 0
                        END),0) AS LoiNhuanThangHienTai
                        FROM LICH_SU_DANG_KY LSDK
                        JOIN DICH_VU DV
                        ON LSDK.DICH_VU_ID   = DV.DICH_VU_ID";
            if (!isPhanQuyen)
            {
                query += " JOIN DAI_LY DL ON LSDK.DAI_LY_ID = DL.DAI_LY_ID";
            }
            // The window runs from the start of the current year to one second before the next
            // year begins. ADD_MONTHS by 12 gives the next year's start, and subtracting
            // 1/24/60/60 of a day gives 23:59:59 on the last day of the year.
            query += @" WHERE LSDK.IS_ACTIVE = 0
                            AND TRUNC(LSDK.NGAY_DANG_KY) BETWEEN TRUNC(SYSDATE,'YEAR') 
                            AND ADD_MONTHS(TRUNC(sysdate, 'YEAR'), 12)-1/24/60/60
                            AND DV.IS_ACTIVE     = 0
                            AND LSDK.DICH_VU_ID IS NOT NULL
                            AND DV.MA_DICH_VU   <> 'STC'";
            if (!isPhanQuyen)
            {
                query += " AND DL.IS_ACTIVE = 0 AND DL.CO_SO_ID = :COSOID AND DL.TRANG_THAI = 1";
            }
            // This repeats the earlier test so the COSOID bind stays paired with the :COSOID
            // filter appended just above.
            if (!isPhanQuyen)
            {            
                List<Oracle.ManagedDataAccess.Client.OracleParameter> parameters = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
                parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("COSOID", CosoId));
                resultTemp = context.Database.SqlQuery<SoLieuTongQuanKinhDoanhBO>(query, parameters.ToArray()).FirstOrDefault();
            }
            else
            {
                resultTemp = context.Database.SqlQuery<SoLieuTongQuanKinhDoanhBO>(query).FirstOrDefault();
            }
            // Merges the two halves. Only the two subscription fields come from the first query,
            // and every other field comes from the revenue query.
            resultTemp.TongThueBaoHeThong = result.TongThueBaoHeThong;
            resultTemp.TongThueBaoThangHienTai = result.TongThueBaoThangHienTai;

            return resultTemp;
        }
        /// <summary>
        /// LoaiHinh is compared with the LoaiThongKeDoanhThu values. ThueBao and DoanhThu select
        /// their own series, and any other value, including unknown ones, falls through to the
        /// profit series.
        /// </summary>
        public List<SoLieuTangTruongKinhDoanhBO> GetSoLieuTangTruongKinhDoanh(int? CosoId, int LoaiHinh, string fromDate, string toDate)
        {
            switch (LoaiHinh)
            {
                case (int) LoaiThongKeDoanhThu.ThueBao:
                    return GetSoLieuTangTruongThueBao(CosoId,fromDate,toDate);
                case (int)LoaiThongKeDoanhThu.DoanhThu:
                    return GetSoLieuTangTruongDoanhThu(CosoId, fromDate, toDate);
                default:
                    return GetSoLieuTangTruongLoiNhuan(CosoId, fromDate, toDate);
            }
        }
        /// <summary>
        /// Returns one row per day from fromDate to toDate inclusive. Each row holds the number of
        /// distinct 'STC' subscriptions that took effect on that day.
        /// </summary>
        public List<SoLieuTangTruongKinhDoanhBO> GetSoLieuTangTruongThueBao(int? CosoId, string fromDate, string toDate)
        {
            var coSoTiemChungBU = new CosotiemchungBusiness(this.context);
            var result = new List<SoLieuTangTruongKinhDoanhBO>();
            // DAYS adds LEVEL-1 days to fromDate for LEVEL 1 up to the day span plus one. For
            // example, fromDate on the 1st and toDate on the 3rd of the same month give LEVEL
            // 1..3, which is three day rows. If toDate is before fromDate, only the fromDate row
            // is produced, since CONNECT BY always yields LEVEL 1.
            var query = @"WITH DAYS AS
                                (SELECT TO_DATE(:FROMDATE0,'dd/mm/yyyy') + LEVEL - 1 AS DAYNUM
                                FROM DUAL
                                    CONNECT BY LEVEL <= TO_DATE(:TODATE0,'dd/mm/yyyy') - TO_DATE(:FROMDATE1,'dd/mm/yyyy') + 1
                                ),
                                TBL_THUEBAO AS
                                (SELECT DISTINCT TB.THUE_BAO_ID, TB.NGAY_HIEU_LUC
                                FROM THUE_BAO TB
                                JOIN LICH_SU_DANG_KY LSDK
                                ON TB.THUE_BAO_ID = LSDK.THUE_BAO_ID
                                JOIN DICH_VU DV
                                ON LSDK.DICH_VU_ID = DV.DICH_VU_ID";
            var isPhanQuyen = coSoTiemChungBU.CheckPhanQuyenKinhDoanhNorrodorICT(CosoId);
            if(!isPhanQuyen)
            {
                query += " JOIN DAI_LY DL ON LSDK.DAI_LY_ID = DL.DAI_LY_ID";
            }
            // The same date window is applied inside the CTE, so the join below only ever sees
            // rows from the requested range.
            query += @"  WHERE TB.IS_ACTIVE = 0
                            AND LSDK.IS_ACTIVE = 0
                            AND DV.IS_ACTIVE   = 0
                            AND DV.MA_DICH_VU  = 'STC'
                            AND TRUNC(TB.NGAY_HIEU_LUC) BETWEEN TRUNC(TO_DATE(:FROMDATE2,'dd/mm/yyyy')) AND TRUNC(TO_DATE(:TODATE1,'dd/mm/yyyy'))";
            if (!isPhanQuyen)
            {
                query += " AND DL.IS_ACTIVE = 0 AND DL.CO_SO_ID = :COSOID AND DL.TRANG_THAI = 1)";
            }
            else
            {
                // Either branch has to close the TBL_THUEBAO definition before the outer SELECT is
                // appended.
                query += ")";
            }
            // The LEFT JOIN keeps every generated day, even days with no subscriptions. On those
            // days the CASE yields 0, so SoLieu is 0 rather than the day being missing. StrDate
            // carries the day value itself, and Ngay carries its day of month, from 1 to 31.
            query += @"SELECT DAYS.DAYNUM AS StrDate,
                            EXTRACT(DAY FROM DAYS.DAYNUM) AS Ngay,
                            SUM(
                                CASE
                                WHEN TRUNC(TBLTB.NGAY_HIEU_LUC) = DAYS.DAYNUM
                                THEN 1
                                ELSE 0
                            END) AS SoLieu
                        FROM DAYS
                        LEFT JOIN TBL_THUEBAO TBLTB
                        ON TRUNC(TBLTB.NGAY_HIEU_LUC) = DAYS.DAYNUM
                        GROUP BY DAYS.DAYNUM
                        ORDER BY DAYS.DAYNUM";
            // Each placeholder occurs once in the SQL text, and the parameters are added in the
            // same order the placeholders appear: FROMDATE0, TODATE0, FROMDATE1, FROMDATE2,
            // TODATE1, then COSOID. Keep both orders aligned if the SQL changes.
            List<Oracle.ManagedDataAccess.Client.OracleParameter> parameters = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("FROMDATE0", fromDate));
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("TODATE0", toDate));
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("FROMDATE1", fromDate));
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("FROMDATE2", fromDate));
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("TODATE1", toDate));
            if (!isPhanQuyen)
            {
                // COSOID goes last, because its placeholder comes after TODATE1 in the text and
                // exists only when isPhanQuyen is false.
                parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("COSOID", CosoId));
                result = context.Database.SqlQuery<SoLieuTangTruongKinhDoanhBO>(query, parameters.ToArray()).ToList();
            }
            else
            {
                result = context.Database.SqlQuery<SoLieuTangTruongKinhDoanhBO>(query, parameters.ToArray()).ToList();
            }
            return result;
        }
        /// <summary>
        /// Returns daily fee totals for non-'STC' registrations over the inclusive date range.
        /// There is no DISTINCT here, so each registration row adds its own service fee.
        /// </summary>
        public List<SoLieuTangTruongKinhDoanhBO> GetSoLieuTangTruongDoanhThu(int? CosoId, string fromDate, string toDate)
        {
            var coSoTiemChungBU = new CosotiemchungBusiness(this.context);
            var result = new List<SoLieuTangTruongKinhDoanhBO>();
            // TBL_DOANHTHU keeps every registration row, together with its service, inside the
            // requested window. The outer query reads only NGAY_DANG_KY and PHI_DICH_VU from it.
            var query = @"WITH DAYS AS
                                (SELECT TO_DATE(:FROMDATE0,'dd/mm/yyyy') + LEVEL - 1 AS DAYNUM
                                FROM DUAL
                                    CONNECT BY LEVEL <= TO_DATE(:TODATE0,'dd/mm/yyyy') - TO_DATE(:FROMDATE1,'dd/mm/yyyy') + 1
                                ),
                                TBL_DOANHTHU AS
                                (SELECT *
                                FROM LICH_SU_DANG_KY LSDK
                                JOIN DICH_VU DV
                                ON LSDK.DICH_VU_ID   = DV.DICH_VU_ID";
            var isPhanQuyen = coSoTiemChungBU.CheckPhanQuyenKinhDoanhNorrodorICT(CosoId);
            if (!isPhanQuyen)
            {
                query += " JOIN DAI_LY DL ON LSDK.DAI_LY_ID = DL.DAI_LY_ID";
            }
            query += @"  WHERE LSDK.IS_ACTIVE = 0
                            AND DV.IS_ACTIVE     = 0
                            AND LSDK.DICH_VU_ID IS NOT NULL
                            AND DV.MA_DICH_VU   <> 'STC'
                            AND TRUNC(LSDK.NGAY_DANG_KY) BETWEEN TRUNC(TO_DATE(:FROMDATE2,'dd/mm/yyyy')) AND TRUNC(TO_DATE(:TODATE1,'dd/mm/yyyy'))";
            // This filter also supplies the closing parenthesis for TBL_DOANHTHU, just as the else
            // branch does.
            if (!isPhanQuyen)
            {
                query += " AND DL.IS_ACTIVE = 0 AND DL.CO_SO_ID = :COSOID AND DL.TRANG_THAI = 1)";
            }
            else
            {
                query += ")";
            }
            // Each day's SoLieu is the sum of PHI_DICH_VU over that day's joined registrations. A
            // day with no registrations takes the ELSE 0 path and reports 0.
            query += @"SELECT DAYS.DAYNUM              AS StrDate,
                            EXTRACT(DAY FROM DAYS.DAYNUM) AS Ngay,
                            SUM(
                                CASE
                                    WHEN TRUNC(TBLDT.NGAY_DANG_KY) = DAYS.DAYNUM
                                THEN TBLDT.PHI_DICH_VU
                                ELSE 0
                                END) AS SoLieu
                            FROM DAYS
                            LEFT JOIN TBL_DOANHTHU TBLDT
                            ON TRUNC(TBLDT.NGAY_DANG_KY) = DAYS.DAYNUM
                            GROUP BY DAYS.DAYNUM
                            ORDER BY DAYS.DAYNUM";
            // The parameters follow the same placeholder order as in the subscription series, and
            // the SQL uses the same placeholder names.
            List<Oracle.ManagedDataAccess.Client.OracleParameter> parameters = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("FROMDATE0", fromDate));
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("TODATE0", toDate));
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("FROMDATE1", fromDate));
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("FROMDATE2", fromDate));
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("TODATE1", toDate));
            if (!isPhanQuyen)
            {
                parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("COSOID", CosoId));
                result = context.Database.SqlQuery<SoLieuTangTruongKinhDoanhBO>(query, parameters.ToArray()).ToList();
            }
            else
            {
                result = context.Database.SqlQuery<SoLieuTangTruongKinhDoanhBO>(query, parameters.ToArray()).ToList();
            }
            return result;
        }
        /// <summary>
        /// Same construction as the revenue series, except that each day sums LOI_NHUAN instead of
        /// PHI_DICH_VU.
        /// </summary>
        public List<SoLieuTangTruongKinhDoanhBO> GetSoLieuTangTruongLoiNhuan(int? CosoId, string fromDate, string toDate)
        {
            var coSoTiemChungBU = new CosotiemchungBusiness(this.context);
            var result = new List<SoLieuTangTruongKinhDoanhBO>();
            var query = @"WITH DAYS AS
                                (SELECT TO_DATE(:FROMDATE0,'dd/mm/yyyy') + LEVEL - 1 AS DAYNUM
                                FROM DUAL
                                    CONNECT BY LEVEL <= TO_DATE(:TODATE0,'dd/mm/yyyy') - TO_DATE(:FROMDATE1,'dd/mm/yyyy') + 1
                                ),
                                TBL_LOINHUAN AS
                                (SELECT *
                                FROM LICH_SU_DANG_KY LSDK
                                JOIN DICH_VU DV
                                ON LSDK.DICH_VU_ID   = DV.DICH_VU_ID";
            var isPhanQuyen = coSoTiemChungBU.CheckPhanQuyenKinhDoanhNorrodorICT(CosoId);
            if (!isPhanQuyen)
            {
                query += " JOIN DAI_LY DL ON LSDK.DAI_LY_ID = DL.DAI_LY_ID";
            }
            query += @"  WHERE LSDK.IS_ACTIVE = 0
                            AND DV.IS_ACTIVE     = 0
                            AND LSDK.DICH_VU_ID IS NOT NULL
                            AND DV.MA_DICH_VU   <> 'STC'
                            AND TRUNC(LSDK.NGAY_DANG_KY) BETWEEN TRUNC(TO_DATE(:FROMDATE2,'dd/mm/yyyy')) AND TRUNC(TO_DATE(:TODATE1,'dd/mm/yyyy'))";
            if (!isPhanQuyen)
            {
                query += " AND DL.IS_ACTIVE = 0 AND DL.CO_SO_ID = :COSOID AND DL.TRANG_THAI = 1)";
            }
            else
            {
                query += ")";
            }
            // SoLieu sums LOI_NHUAN for the registrations on each generated day. Days without
            // registrations report 0 through the CASE default.
            query += @"SELECT DAYS.DAYNUM              AS StrDate,
                            EXTRACT(DAY FROM DAYS.DAYNUM) AS Ngay,
                            SUM(
                                CASE
                                    WHEN TRUNC(TBLLN.NGAY_DANG_KY) = DAYS.DAYNUM
                                THEN TBLLN.LOI_NHUAN
                                ELSE 0
                                END) AS SoLieu
                            FROM DAYS
                            LEFT JOIN TBL_LOINHUAN TBLLN
                            ON TRUNC(TBLLN.NGAY_DANG_KY) = DAYS.DAYNUM
                            GROUP BY DAYS.DAYNUM
                            ORDER BY DAYS.DAYNUM";
            List<Oracle.ManagedDataAccess.Client.OracleParameter> parameters = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("FROMDATE0", fromDate));
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("TODATE0", toDate));
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("FROMDATE1", fromDate));
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("FROMDATE2", fromDate));
            parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("TODATE1", toDate));
            // COSOID is added only when the :COSOID placeholder was appended, and it keeps its
            // last position in the bind list.
            if (!isPhanQuyen)
            {
                parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("COSOID", CosoId));
                result = context.Database.SqlQuery<SoLieuTangTruongKinhDoanhBO>(query, parameters.ToArray()).ToList();
            }
            else
            {
                result = context.Database.SqlQuery<SoLieuTangTruongKinhDoanhBO>(query, parameters.ToArray()).ToList();
            }
            return result;
        }
    }
}
