/*
 * Builds Oracle report queries about a facility's vaccine stock, vaccination reactions and doses.
 * Each query runs as raw SQL through the shared Entities context, and its rows are mapped by
 * column alias onto report objects. The stock methods take a type string that picks one measure:
 * they compute that measure and zero-fill the rest, so a caller runs one call per measure and
 * combines the rows. Date bounds come from BaoCaoSearchBO as 'DD/MM/YYYY' strings bound as Oracle
 * parameters, and LOAI_VAC_XIN is applied either in SQL or in memory after the query. The methods
 * share no state beyond the context, so they can be called in any order; the two wrapped in
 * try/catch turn any failure into an empty list or null.
 */
using AutoMapper;
using Model;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;
using Oracle.ManagedDataAccess.Client;
using Business.CommonHelper;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Each instance owns one Entities context, created in its constructor, and every report method
    /// queries through it. Each method materializes its rows with ToList or FirstOrDefault before
    /// returning, so no reader stays open after a call.
    /// </summary>
    public class BaoCaoTuyenBenhVienBusiness
    {
        /// <summary>
        /// This is public and created per instance. Every query here runs raw SQL through
        /// context.Database.SqlQuery.
        /// </summary>
        public Entities context;

        /// <summary>
        /// Uses the Entities default constructor, so every report method on this instance runs
        /// against whatever connection that constructor resolves.
        /// </summary>
        public BaoCaoTuyenBenhVienBusiness()
        {
            context = new Entities();
        }

        /// <summary>
        /// Passes the caller's connection string straight to Entities, so the same reports can run
        /// against another database without other changes.
        /// </summary>
        public BaoCaoTuyenBenhVienBusiness(string connectionString)
        {
            context = new Entities(connectionString);
        }

        /// <summary>
        /// The type argument must be one of SO_NHAP_THANG_TRUOC, SO_XUAT_THANG_TRUOC, SO_NHAP,
        /// SO_HUY, SO_TIEM, SO_NHAP_HIEN_TAI or SO_XUAT_HIEN_TAI; the comparisons are exact and
        /// case-sensitive. Results from several calls line up on VAT_TU_ID, SO_LO, HAN_DUNG and
        /// supplier. For example, a batch with 120 units received and 45 issued before TU_NGAY
        /// returns SO_NHAP_THANG_TRUOC 120 from one call and SO_XUAT_THANG_TRUOC 45 from another,
        /// leaving 75 carried in.
        /// </summary>
        public List<PL07SuDungVacxinBO> BaoCaoPL07SuDungVacxinMoRong(BaoCaoSearchBO SearchParam, string type)
        {
            // Each call returns only one measure. The other measure columns are literal zeros so
            // that every type maps onto the same PL07SuDungVacxinBO shape, and the caller merges
            // the lists. If type matches no branch, no aggregate is appended and the SELECT list
            // ends in a dangling comma.
            string sql = "SELECT gdct.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID, ' ' AS TEN_VACXIN,  vx.KHANG_NGUYEN AS LOAI_VACXIN_SU_DUNG, vx.TEN_VACXIN AS TEN_THUONG_MAI,  nsx.TEN_NHA_SAN_XUAT AS NHA_SAN_XUAT, gdct.SO_LO AS SO_LO, gdct.HAN_DUNG AS HAN_DUNG,   CASE WHEN vt.TCMR = 1 THEN TO_CHAR('TCMR QG') ELSE (SELECT TO_CHAR(TEN_NHA_CUNG_CAP) FROM NHA_CUNG_CAP ncc WHERE ncc.NHA_CUNG_CAP_ID = gdct.NHA_CUNG_CAP_ID AND ncc.IS_ACTIVE = 0) END  AS TEN_NHA_CUNG_CAP,  0 AS TON_THANG_TRUOC, 0 AS LOAI_GIAO_DICH, 0 AS SO_LUONG_GIAO_DICH, 0 AS SO_HIEN_CON, ";
            // Receipts are transaction types 1, 2 and 3 counted against KHO_NHAP. Issues are types
            // 4 to 8 counted against KHO_XUAT. "THANG_TRUOC" sums everything strictly before
            // TU_NGAY and gives the opening balance.
            if (type == "SO_NHAP_THANG_TRUOC")
            {
                // The CASE repeats the warehouse test that the WHERE clause also applies through
                // KHO_NHAP_ID. Both placeholders receive the same KHO_ID, so rows for other
                // warehouses contribute nothing either way. The comparison is strictly less than,
                // so a receipt dated on TU_NGAY itself falls into SO_NHAP, not here.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL AND gd.KHO_NHAP=:KHO_ID" +
                        " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_THANG_TRUOC" +
                        ", 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_NHAP, 0 AS SO_SU_DUNG, 0 AS SO_HUY, 0 AS SO_TIEM" +
                        ", 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_XUAT_THANG_TRUOC")
            {
                // Types 5 and 6, which SO_TIEM and SO_HUY measure on their own, are included in
                // this 4 to 8 range. The carried-out total therefore already contains injected and
                // destroyed quantities.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=:KHO_ID" +
                    " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_THANG_TRUOC" +
                    ", 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP, 0 AS SO_SU_DUNG, 0 AS SO_HUY, 0 AS SO_TIEM" +
                    ", 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_NHAP")
            {
                // BETWEEN includes both ends, so receipts dated on the first or the last day of
                // the period both count. Together with the strict less-than of
                // SO_NHAP_THANG_TRUOC, each receipt before TOI_NGAY falls into exactly one of the
                // two measures.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL AND gd.KHO_NHAP=:KHO_ID" + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " + " THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP" + ", 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_HUY" + ", 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_HUY")
            {
                // Only transaction type 6 leaving the warehouse within the period is counted.
                // Other issue types inside the same period add nothing to SO_HUY.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 6 AND gd.KHO_XUAT IS NOT NULL " + " AND gd.KHO_XUAT=:KHO_ID " + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " + " THEN gdct.SO_LUONG ELSE 0 END) AS SO_HUY" + ", 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP" + ", 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_TIEM")
            {
                // Only transaction type 5 leaving the warehouse within the period is counted,
                // using the same inclusive date bounds as SO_NHAP and SO_HUY.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 5 AND gd.KHO_XUAT IS NOT NULL " + " AND gd.KHO_XUAT=:KHO_ID " + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " + " THEN gdct.SO_LUONG ELSE 0 END) AS SO_TIEM" + ", 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP" + ", 0 AS SO_HUY, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_NHAP_HIEN_TAI")
            {
                // This sum is cumulative from the earliest transaction up to and including
                // TOI_NGAY, with no lower bound. Stock on hand follows as SO_NHAP_HIEN_TAI minus
                // SO_XUAT_HIEN_TAI: 300 received and 180 issued up to TOI_NGAY leave 120.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL " + " AND gd.KHO_NHAP=:KHO_ID " + " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " + " THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_HIEN_TAI" + ", 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP" + ", 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_XUAT_HIEN_TAI")
            {
                // This is the cumulative issue counterpart of SO_NHAP_HIEN_TAI. It covers all of
                // types 4 to 8 up to and including TOI_NGAY.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL " + " AND gd.KHO_XUAT=:KHO_ID " + " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " + " THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_HIEN_TAI" + ", 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP" + ", 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI ";
            }

            // The comma-separated tables are inner joins made in the WHERE clause. A transaction
            // line drops out if its item has no VACXIN_2 row, if no VAT_TU_NHA_SAN_XUAT row pairs
            // the item with the line's manufacturer, or if any of those rows is inactive.
            sql += " FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdct, VAT_TU vt, VACXIN_2 vx, VAT_TU_NHA_SAN_XUAT vtnsx, NHA_SAN_XUAT nsx ";
            // TRUNC drops the time of day, so a transaction at 23:00 on TOI_NGAY still falls
            // inside BETWEEN. The dates are bound as 'DD/MM/YYYY' strings, so TU_NGAY and TOI_NGAY
            // must use that format.
            sql += " WHERE gd.IS_ACTIVE=" + Constant.IS_ACTIVE + "  AND gdct.IS_ACTIVE=" + Constant.IS_ACTIVE + " AND vt.IS_ACTIVE = 0 AND vx.IS_ACTIVE = 0 AND vtnsx.IS_ACTIVE = 0 AND nsx.IS_ACTIVE = 0  " +
                " AND gdct.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdct.VAT_TU_ID=vt.VAT_TU_ID AND gd.NGAY_GIAO_DICH IS NOT NULL " +
                " AND vt.VAT_TU_ID=vx.VAT_TU_ID AND vt.LOAI_VAT_TU_ID=1" +
                " AND vtnsx.VAT_TU_ID=vt.VAT_TU_ID AND vtnsx.NHA_SAN_XUAT_ID=gdct.NHA_SAN_XUAT_ID AND vtnsx.NHA_SAN_XUAT_ID=nsx.NHA_SAN_XUAT_ID " +
                " AND TO_NUMBER(gdct.SO_LUONG) >= 0 AND gd.LOAI_GIAO_DICH > 0 ";
            // LOAI_VAC_XIN of 0 or less means all vaccines. A positive value must equal vt.TCMR.
            // Among the vaccines, 1 marks the national programme.
            if (SearchParam.LOAI_VAC_XIN > 0)
                sql += " AND vt.TCMR=:LOAI_VAC_XIN ";
            // The warehouse filter follows the direction of the measure: receipt measures filter
            // on KHO_NHAP and every other measure on KHO_XUAT. The parameter list below picks the
            // matching name by the same rule.
            if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
                sql += " AND gd.KHO_NHAP=:KHO_NHAP_ID ";
            else
                sql += " AND gd.KHO_XUAT=:KHO_XUAT_ID ";

            // The grouping runs per item, batch, expiry, manufacturer and supplier, so one batch
            // bought from two suppliers yields two rows. Rows are sorted by expiry so the
            // earliest-expiring batch comes first.
            sql += "GROUP BY gdct.VAT_TU_ID, gdct.SO_LO, vx.VACXIN_ID, vt.TEN_VAT_TU,nsx.TEN_NHA_SAN_XUAT,gdct.HAN_DUNG,vx.KHANG_NGUYEN,vx.TEN_VACXIN," +
                "gdct.NHA_CUNG_CAP_ID,vt.TCMR ORDER BY gdct.HAN_DUNG";

            // Parameters are added in the same order as their placeholders appear in the SQL text:
            // KHO_ID, then the dates, then LOAI_VAC_XIN, then KHO_NHAP_ID or KHO_XUAT_ID. Keep
            // both sides in step when adding a placeholder.
            List<OracleParameter> parms = new List<OracleParameter>();
            // KHO_ID goes first because its placeholder sits in the SELECT list, ahead of every
            // WHERE placeholder in the text. The same value is bound again later under KHO_NHAP_ID
            // or KHO_XUAT_ID.
            parms.Add(new OracleParameter("KHO_ID", SearchParam.KHO_ID));
            // The carried-in and carried-out measures reference only TU_NGAY, so TOI_NGAY is not
            // bound for them.
            if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
            {
                parms.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            }
            else if (type == "SO_NHAP" || type == "SO_HUY" || type == "SO_TIEM")
            {
                // Period measures use both bounds: TU_NGAY first, then TOI_NGAY, in the order they
                // appear inside BETWEEN.
                parms.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                parms.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }
            else if (type == "SO_NHAP_HIEN_TAI" || type == "SO_XUAT_HIEN_TAI")
            {
                // Cumulative measures have no lower date bound, so only TOI_NGAY is bound and
                // TU_NGAY is ignored.
                parms.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }
            // This test matches the one that added the vt.TCMR placeholder, so the placeholder and
            // its value are present or absent together. A value of 0 or less binds nothing.
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                parms.Add(new OracleParameter("LOAI_VAC_XIN", SearchParam.LOAI_VAC_XIN));
            }

            // The same direction test as the SQL filter picks the parameter name. The bound value
            // is KHO_ID in both cases.
            if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
                parms.Add(new OracleParameter("KHO_NHAP_ID", SearchParam.KHO_ID));
            else
                parms.Add(new OracleParameter("KHO_XUAT_ID", SearchParam.KHO_ID));

            var conn = context.Database.Connection;
            // SqlQuery maps each result column onto the PL07SuDungVacxinBO property of the same
            // name. Every alias in the SELECT list, including the zero-filled ones, must therefore
            // match a property. ToList runs the query immediately.
            return context.Database.SqlQuery<PL07SuDungVacxinBO>(sql, parms.ToArray()).ToList();
        }

        /// <summary>
        /// This is the same measure-per-call scheme as BaoCaoPL07SuDungVacxinMoRong. It is scoped
        /// to every warehouse managed by facility CO_SO_ID rather than to one KHO_ID, and it also
        /// groups by unit price DON_GIA.
        /// </summary>
        public List<PL07SuDungVacxinBO> BaoCaoPL07SuDungVacxinMoRongTrongDiaBan(BaoCaoSearchBO SearchParam, string type)
        {
            // DON_GIA is selected and grouped here, so one batch received at two prices gives two
            // rows.
            string sql = "SELECT gdct.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID,' ' AS TEN_VACXIN,  vx.KHANG_NGUYEN AS LOAI_VACXIN_SU_DUNG, vx.TEN_VACXIN AS TEN_THUONG_MAI,  nsx.TEN_NHA_SAN_XUAT AS NHA_SAN_XUAT, gdct.SO_LO AS SO_LO, gdct.HAN_DUNG AS HAN_DUNG,  gdct.DON_GIA AS DON_GIA,  0 AS TON_THANG_TRUOC, 0 AS LOAI_GIAO_DICH, 0 AS SO_LUONG_GIAO_DICH, 0 AS SO_HIEN_CON, ";
            // The SUM conditions in this method carry no warehouse test. The warehouse scope comes
            // only from the kho and coso joins added below, so every warehouse whose CO_SO_QUAN_LY
            // equals PARENTID is summed together.
            if (type == "SO_NHAP_THANG_TRUOC")
            {
                // Receipts into any of the facility's warehouses before TU_NGAY are counted. The
                // condition is otherwise the same as in BaoCaoPL07SuDungVacxinMoRong.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL" +
                        " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_THANG_TRUOC" +
                        ", 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_NHAP, 0 AS SO_SU_DUNG, 0 AS SO_HUY, 0 AS SO_TIEM" +
                        ", 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_XUAT_THANG_TRUOC")
            {
                // Issues of types 4 to 8 from any of the facility's warehouses before TU_NGAY are
                // counted, with the direction fixed by the KHO_XUAT join below.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL" +
                    " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_THANG_TRUOC" +
                    ", 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP, 0 AS SO_SU_DUNG, 0 AS SO_HUY, 0 AS SO_TIEM" +
                    ", 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_NHAP")
            {
                // Period receipts use the same inclusive TU_NGAY to TOI_NGAY bounds as the
                // single-warehouse method.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL " + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " + " THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP" + ", 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_HUY" + ", 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_HUY")
            {
                // Type 6 issues within the period are counted, summed over all warehouses of the
                // facility.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 6 AND gd.KHO_XUAT IS NOT NULL " + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " + " THEN gdct.SO_LUONG ELSE 0 END) AS SO_HUY" + ", 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP" + ", 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_TIEM")
            {
                // Type 5 issues within the period are counted, summed over all warehouses of the
                // facility.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 5 AND gd.KHO_XUAT IS NOT NULL " + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " + " THEN gdct.SO_LUONG ELSE 0 END) AS SO_TIEM" + ", 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP" + ", 0 AS SO_HUY, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_NHAP_HIEN_TAI")
            {
                // Cumulative receipts up to TOI_NGAY are counted with no lower bound. Stock on
                // hand is this value minus SO_XUAT_HIEN_TAI from another call.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL " + " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " + " THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_HIEN_TAI" + ", 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP" + ", 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_XUAT_HIEN_TAI")
            {
                // Cumulative issues up to TOI_NGAY are counted, the counterpart of
                // SO_NHAP_HIEN_TAI.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL " + " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " + " THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_HIEN_TAI" + ", 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP" + ", 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI ";
            }

            // KHO and COSOTIEMCHUNG are joined here so that transactions can be tied to the
            // facility that manages each warehouse.
            sql += " FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdct, VAT_TU vt, VACXIN_2 vx, VAT_TU_NHA_SAN_XUAT vtnsx, NHA_SAN_XUAT nsx, " +
                " KHO kho, COSOTIEMCHUNG coso ";
            // Besides the active-row checks on every joined table, the vaccine with VACXIN_ID 1 is
            // excluded from every measure here. BaoCaoPL07SuDungVacxinMoRong has no such
            // exclusion.
            sql += " WHERE gd.IS_ACTIVE=" + Constant.IS_ACTIVE + "  AND gdct.IS_ACTIVE=" + Constant.IS_ACTIVE +
                " AND vt.IS_ACTIVE = 0 AND vx.IS_ACTIVE = 0 AND vtnsx.IS_ACTIVE = 0 AND nsx.IS_ACTIVE = 0 " +
                " AND kho.IS_ACTIVE = 0 AND coso.IS_ACTIVE = 0" +
                " AND gdct.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdct.VAT_TU_ID=vt.VAT_TU_ID AND gd.NGAY_GIAO_DICH IS NOT NULL " +
                " AND vt.VAT_TU_ID=vx.VAT_TU_ID AND vt.LOAI_VAT_TU_ID=1" +
                " AND vtnsx.VAT_TU_ID=vt.VAT_TU_ID AND vtnsx.NHA_SAN_XUAT_ID=gdct.NHA_SAN_XUAT_ID AND vtnsx.NHA_SAN_XUAT_ID=nsx.NHA_SAN_XUAT_ID " +
                " AND vx.VACXIN_ID != 1 ";

            // The warehouse is joined through KHO_NHAP for receipt measures and through KHO_XUAT
            // for all others. A type outside these lists joins KHO and COSOTIEMCHUNG without a
            // condition.
            if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
            {
                // Receipt measures tie each transaction to the warehouse it went into and then to
                // that warehouse's managing facility.
                sql += " AND gd.KHO_NHAP=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID ";
            }
            else if (type == "SO_XUAT_THANG_TRUOC" || type == "SO_HUY" || type == "SO_TIEM" || type == "SO_XUAT_HIEN_TAI")
            {
                // Issue measures tie each transaction to the warehouse it left and then to that
                // warehouse's managing facility.
                sql += " AND gd.KHO_XUAT=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID ";
            }
            // Only lines whose SO_LUONG converts to a number of 0 or more, and only transactions
            // with a positive LOAI_GIAO_DICH, are summed. A SO_LUONG that cannot convert makes
            // TO_NUMBER raise an error.
            sql += " AND TO_NUMBER(gdct.SO_LUONG) >= 0 AND gd.LOAI_GIAO_DICH > 0 ";
            // PARENTID is compared with coso.COSO_ID itself, so only warehouses managed directly
            // by CO_SO_ID count, not those of its child facilities.
            sql += " AND coso.COSO_ID=:PARENTID ";
            if (SearchParam.LOAI_VAC_XIN > 0)
                sql += " AND vt.TCMR=:LOAI_VAC_XIN ";
            // Unlike the single-warehouse method, the grouping has no NHA_CUNG_CAP_ID. A batch
            // bought from two suppliers at the same DON_GIA merges into one row, while two prices
            // still split it.
            sql += "GROUP BY gdct.VAT_TU_ID, gdct.SO_LO, vx.VACXIN_ID, vt.TEN_VAT_TU,nsx.TEN_NHA_SAN_XUAT,gdct.HAN_DUNG,vx.KHANG_NGUYEN,vx.TEN_VACXIN,vt.TCMR,gdct.DON_GIA " +
                " ORDER BY gdct.HAN_DUNG";

            // Parameters follow placeholder order: dates, PARENTID, then LOAI_VAC_XIN.
            List<OracleParameter> parms = new List<OracleParameter>();
            // There is no KHO_ID here. Date parameters come first because their placeholders are
            // in the SELECT list, ahead of PARENTID in the WHERE clause.
            if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
            {
                parms.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            }
            else if (type == "SO_NHAP" || type == "SO_HUY" || type == "SO_TIEM")
            {
                parms.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                parms.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }
            else if (type == "SO_NHAP_HIEN_TAI" || type == "SO_XUAT_HIEN_TAI")
            {
                parms.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }
            // CO_SO_ID is bound as PARENTID after the dates and before LOAI_VAC_XIN, following
            // their order in the SQL text.
            parms.Add(new OracleParameter("PARENTID", SearchParam.CO_SO_ID));
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                parms.Add(new OracleParameter("LOAI_VAC_XIN", SearchParam.LOAI_VAC_XIN));
            }

            var conn = context.Database.Connection;
            // Rows map by alias onto PL07SuDungVacxinBO, the same shape as the single-warehouse
            // method, with DON_GIA filled in as well.
            return context.Database.SqlQuery<PL07SuDungVacxinBO>(sql, parms.ToArray()).ToList();
        }

        /// <summary>
        /// This counts common reactions (parent reaction 2) per vaccine batch whose reaction date
        /// lies in the period at facility CO_SO_ID. Reaction ids 5, 6 and 7 fill the three count
        /// columns. Any other child reaction still produces a row, with all three counts at zero.
        /// </summary>
        public List<BaoCaoPhanUngThongThuong> BaoCaoPL08PhanUngThongThuong(BaoCaoSearchBO SearchParam)
        {
            // NVL2(x, x, default) returns x when it is not null and the default otherwise, so
            // missing values reach the model as 0 or empty rather than null. In Oracle, '' is
            // itself null.
            string sql = "SELECT   ' ' AS SO_DANG_KY,  NVL2(DATA.VAT_TU_ID,DATA.VAT_TU_ID,0) AS VAT_TU_ID, NVL2(DATA.VACXIN_ID,DATA.VACXIN_ID,0) AS VACXIN_ID, NVL2(DATA.LOAI_VACXIN_SU_DUNG,DATA.LOAI_VACXIN_SU_DUNG,'') AS LOAI_VACXIN_SU_DUNG, NVL2(DATA.TEN_THUONG_MAI,DATA.TEN_THUONG_MAI,'') AS TEN_THUONG_MAI, NVL2(DATA.SO_LO,DATA.SO_LO,'') AS SO_LO, NVL2(DATA.HAN_DUNG,DATA.HAN_DUNG,null) AS HAN_DUNG, NVL2(DATA.NHA_SAN_XUAT,DATA.NHA_SAN_XUAT,'') AS NHA_SAN_XUAT, NVL2(DATA.SOT_DUOI_39,DATA.SOT_DUOI_39,0) AS SOT_DUOI_39, NVL2(DATA.SUNG_DAU,DATA.SUNG_DAU,0) AS SUNG_DAU, NVL2(DATA.TRIEU_CHUNG_KHAC,DATA.TRIEU_CHUNG_KHAC,0) AS TRIEU_CHUNG_KHAC," +
                         " (SELECT vt.TCMR FROM VAT_TU vt WHERE vt.VAT_TU_ID =  DATA.VAT_TU_ID AND vt.IS_ACTIVE = 0) AS TCMR " +
                         " FROM ( SELECT vx.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID, vx.KHANG_NGUYEN AS LOAI_VACXIN_SU_DUNG,   vx.TEN_THUONG_MAI AS TEN_THUONG_MAI, lst.LO_VACXIN AS SO_LO, " +
                         " kho.HAN_DUNG AS HAN_DUNG, nsx.TEN_NHA_SAN_XUAT AS NHA_SAN_XUAT, " +
                         "  SUM (CASE WHEN pu.PHAN_UNG_SAU_TIEM_ID=5 THEN 1 ELSE 0 END) AS SOT_DUOI_39, " +
                         " SUM (CASE WHEN pu.PHAN_UNG_SAU_TIEM_ID=6 THEN 1 ELSE 0 END) AS SUNG_DAU, " +
                         " SUM (CASE WHEN pu.PHAN_UNG_SAU_TIEM_ID=7 THEN 1 ELSE 0 END) AS TRIEU_CHUNG_KHAC " +
                         " FROM DOI_TUONG_2 dt, LICH_SU_PHAN_UNG_SAU_TIEM lspu, THEO_DOI_SAU_TIEM tdst, PHAN_UNG_SAU_TIEM pu, " +
                         " VACXIN_2 vx, LICH_SU_TIEM_2 lst " + " " +
                         " LEFT JOIN KHO_CHI_TIET kho ON lst.VAT_TU_VACXIN_ID=kho.KHO_CHI_TIET_ID " +
                         " LEFT JOIN NHA_SAN_XUAT nsx ON kho.NHA_SAN_XUAT_ID=nsx.NHA_SAN_XUAT_ID" +
                         " WHERE lst.CO_SO_ID = :pCO_SO_ID " +
                         " AND dt.IS_ACTIVE=" + Constant.IS_ACTIVE + " " +
                         "  AND lspu.IS_ACTIVE=" + Constant.IS_ACTIVE + " " +
                         "  AND lst.IS_ACTIVE=" + Constant.IS_ACTIVE + " " +
                         "  AND tdst.IS_ACTIVE=" + Constant.IS_ACTIVE +
                         " AND pu.PHAN_UNG_CHA_ID=2" +
                         " AND lst.TRANG_THAI_MUI_TIEM=2 AND lspu.THEO_DOI_SAU_TIEM_ID=tdst.THEO_DOI_SAU_TIEM_ID AND lspu.PHAN_UNG_ID=pu.PHAN_UNG_SAU_TIEM_ID AND " +
                         "  tdst.DOI_TUONG_ID=dt.DOI_TUONG_2_ID AND lspu.NGAY_PHAN_UNG IS NOT NULL " +
                         " AND pu.PHAN_UNG_CHA_ID IS NOT NULL AND " +
                         "   (TRUNC(lspu.NGAY_PHAN_UNG) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) " +
                         " AND lst.DOI_TUONG_ID=tdst.DOI_TUONG_ID AND lst.KE_HOACH_TIEM_ID=tdst.KE_HOACH_TIEM_ID AND lst.VACXIN_ID=vx.VACXIN_ID " +
                         " group by vx.VAT_TU_ID ,vx.VACXIN_ID, vx.KHANG_NGUYEN, vx.TEN_THUONG_MAI ," +
                         "lst.LO_VACXIN, kho.HAN_DUNG, nsx.TEN_NHA_SAN_XUAT " +
                         ") DATA ";

            // The inner query groups by vaccine, batch number LO_VACXIN, expiry and manufacturer.
            // Expiry and manufacturer come through LEFT JOINs on KHO_CHI_TIET, so a dose with no
            // stock line still counts, with a null HAN_DUNG and an empty manufacturer. Each SUM
            // adds 1 per reaction record. For example, three records of reaction 5 and one of
            // reaction 6 on the same batch give SOT_DUOI_39 3 and SUNG_DAU 1.
            List<OracleParameter> parms = new List<OracleParameter>();
            // pCO_SO_ID is bound first because it is the first placeholder in the inner WHERE
            // clause, ahead of the two dates.
            parms.Add(new OracleParameter("pCO_SO_ID", SearchParam.CO_SO_ID));
            // The reaction date NGAY_PHAN_UNG, not the injection date, is what must fall between
            // TU_NGAY and TOI_NGAY inclusive.
            parms.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            parms.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

            // The query returns rows for every vaccine type at the facility; any narrowing by
            // LOAI_VAC_XIN happens afterwards in memory.
            var listBaoCaoPhanUngThongThuong = context.Database.SqlQuery<BaoCaoPhanUngThongThuong>(sql, parms.ToArray()).ToList();
            // The TCMR filter runs in memory after the query, because TCMR comes from a scalar
            // subquery on the outer select. A VAT_TU_ID with no active VAT_TU row gives a null
            // TCMR and is dropped whenever a filter is set.
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                // Only rows whose subquery TCMR equals LOAI_VAC_XIN are kept. For example,
                // LOAI_VAC_XIN 1 keeps only batches whose VAT_TU row has TCMR 1.
                return listBaoCaoPhanUngThongThuong.Where(r => r.TCMR == SearchParam.LOAI_VAC_XIN).ToList();
            }
            // When LOAI_VAC_XIN is 0 or less, every row from the query is returned unfiltered.
            return listBaoCaoPhanUngThongThuong;
        }

        /// <summary>
        /// This lists severe reactions (parent reaction 2 replaced by 3) one row per person and
        /// dose. All reaction descriptions for that dose are joined into TRIEU_CHUNG, and treatment
        /// details come from XU_TRI_SAU_TIEM.
        /// </summary>
        public List<BaoCaoTaiBienNang> BaoCaoPL09TaiBienNangBenhVien(BaoCaoSearchBO SearchParam)
        {
            // One row per person and dose results from grouping on the person, vaccine, batch,
            // injection date, site and treatment fields. LISTAGG joins every matching reaction
            // description in order of reaction id, and reaction 14 contributes its free text
            // PHAN_UNG_KHAC instead of pu.MO_TA. For example, reactions 9 and 14 give the MO_TA of
            // 9, then a comma, then the free text. The province, district and commune tables are
            // inner-joined, so a person missing any of them gives no row, while THON_AP is
            // left-joined and can come back null.
            string sql = "SELECT  NVL2(DATA.DOI_TUONG_ID,DATA.DOI_TUONG_ID,0) AS DOI_TUONG_ID,  DATA.TEN_TINH AS TEN_TINH, DATA.TEN_HUYEN AS TEN_HUYEN, DATA.TEN_XA AS TEN_XA, DATA.TEN_THON_AP AS TEN_THON_AP," +
                " NVL2(DATA.HO_TEN,DATA.HO_TEN,'') AS HO_TEN, NVL2(DATA.GIOI_TINH,DATA.GIOI_TINH,0) AS GIOI_TINH, NVL2(DATA.NGAY_SINH,DATA.NGAY_SINH,null) AS NGAY_SINH, NVL2(DATA.DIA_CHI,DATA.DIA_CHI,'') AS DIA_CHI, NVL2(DATA.VAT_TU_ID,DATA.VAT_TU_ID,0) AS VAT_TU_ID, NVL2(DATA.VACXIN_ID,DATA.VACXIN_ID,0) AS VACXIN_ID, NVL2(DATA.LOAI_VACXIN_SU_DUNG,DATA.LOAI_VACXIN_SU_DUNG,'') AS LOAI_VACXIN_SU_DUNG, NVL2(DATA.TEN_THUONG_MAI,DATA.TEN_THUONG_MAI,'') AS TEN_THUONG_MAI, NVL2(DATA.SO_LO,DATA.SO_LO,'') AS SO_LO, NVL2(DATA.HAN_DUNG,DATA.HAN_DUNG,null) AS HAN_DUNG, NVL2(DATA.NHA_SAN_XUAT,DATA.NHA_SAN_XUAT,'') AS NHA_SAN_XUAT, NVL2(DATA.NHA_CUNG_CAP,DATA.NHA_CUNG_CAP,'') AS NHA_CUNG_CAP, NVL2(DATA.TEN_CO_SO_TIEM,DATA.TEN_CO_SO_TIEM,'') AS TEN_CO_SO_TIEM, NVL2(DATA.NGAY_TIEM,DATA.NGAY_TIEM,null) AS NGAY_TIEM, ' ' AS GHI_CHU,  NVL2(DATA.VI_TRI_TIEM,DATA.VI_TRI_TIEM,0) AS VI_TRI_TIEM, NVL2(DATA.TRIEU_CHUNG,DATA.TRIEU_CHUNG,'') AS TRIEU_CHUNG, NVL2(DATA.XU_TRI,DATA.XU_TRI,'') AS XU_TRI, NVL2(DATA.KET_QUA,DATA.KET_QUA,0) AS KET_QUA, NVL2(DATA.NGUYEN_NHAN,DATA.NGUYEN_NHAN,'') AS NGUYEN_NHAN," +
                " NVL2(DATA.MO_TA_TINH_TRANG,DATA.MO_TA_TINH_TRANG,'') AS MO_TA_TINH_TRANG, " +
                " (SELECT vt.TCMR FROM VAT_TU vt WHERE vt.VAT_TU_ID =  DATA.VAT_TU_ID AND vt.IS_ACTIVE = 0) AS TCMR " +
                " FROM ( SELECT dt.DOI_TUONG_2_ID AS DOI_TUONG_ID, dt.HO_TEN AS HO_TEN, dt.GIOI_TINH AS GIOI_TINH, dt.NGAY_SINH AS NGAY_SINH, " +
                " dt.DIA_CHI_DANG_KY AS DIA_CHI, vx.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID, vx.KHANG_NGUYEN AS LOAI_VACXIN_SU_DUNG,   " +
                " vx.TEN_THUONG_MAI AS TEN_THUONG_MAI, lst.LO_VACXIN AS SO_LO, CS.TENCOSO AS TEN_CO_SO_TIEM," +
                " kho.HAN_DUNG AS HAN_DUNG, nsx.TEN_NHA_SAN_XUAT AS NHA_SAN_XUAT, ncc.TEN_NHA_CUNG_CAP AS NHA_CUNG_CAP, " +
                "  lst.NGAY_TIEM AS NGAY_TIEM, lst.VI_TRI_TIEM AS VI_TRI_TIEM, " +
                " LISTAGG(TO_CHAR(CASE lspu.phan_ung_id WHEN 14 THEN CAST(lspu.PHAN_UNG_KHAC AS VARCHAR(200)) " +
                " ELSE CAST(pu.MO_TA AS VARCHAR(200)) END ), ', ') WITHIN GROUP ( ORDER BY lspu.phan_ung_id) AS TRIEU_CHUNG, " +
                " xutri.CACH_XU_TRI AS XU_TRI, xutri.TINH_TRANG AS KET_QUA, xutri.KET_LUAN AS NGUYEN_NHAN, xutri.MO_TA_TINH_TRANG as MO_TA_TINH_TRANG, " +
                " t.TENTINH AS TEN_TINH, h.TENHUYEN AS TEN_HUYEN, x.TENXA AS TEN_XA, ta.TEN_THON_AP AS TEN_THON_AP " +
                " FROM DOI_TUONG_2 dt left join THON_AP ta on dt.THON_AP_DANG_KY_ID = ta.THON_AP_ID, " +
                " LICH_SU_PHAN_UNG_SAU_TIEM lspu, THEO_DOI_SAU_TIEM tdst, PHAN_UNG_SAU_TIEM pu, " +
                "VACXIN_2 vx,  COSOTIEMCHUNG CS, XU_TRI_SAU_TIEM xutri, TINH t, HUYEN h, XA x, LICH_SU_TIEM_2 lst LEFT JOIN KHO_CHI_TIET kho ON lst.VAT_TU_VACXIN_ID=kho.KHO_CHI_TIET_ID " +
                " LEFT JOIN NHA_CUNG_CAP ncc ON kho.NHA_CUNG_CAP_ID=ncc.NHA_CUNG_CAP_ID " +
                " LEFT JOIN NHA_SAN_XUAT nsx ON kho.NHA_SAN_XUAT_ID=nsx.NHA_SAN_XUAT_ID" +
                " WHERE lst.CO_SO_ID = :pCO_SO_ID " +
                " AND dt.IS_ACTIVE=" + Constant.IS_ACTIVE + " " +
                "  AND lspu.IS_ACTIVE=" + Constant.IS_ACTIVE + " " +
                "  AND xutri.IS_ACTIVE=" + Constant.IS_ACTIVE + " " +
                "  AND lst.IS_ACTIVE=" + Constant.IS_ACTIVE + " " +
                "  AND dt.TINH_DANG_KY_ID=t.TINH_ID " +
                " AND dt.HUYEN_DANG_KY_ID=h.HUYEN_ID AND dt.XA_DANG_KY_ID=x.XA_ID " +
                " AND lst.TRANG_THAI_MUI_TIEM=2 " +
                " AND tdst.IS_ACTIVE=" + Constant.IS_ACTIVE +
                " AND pu.PHAN_UNG_CHA_ID=3" +
                " AND lspu.THEO_DOI_SAU_TIEM_ID=tdst.THEO_DOI_SAU_TIEM_ID AND lspu.PHAN_UNG_ID=pu.PHAN_UNG_SAU_TIEM_ID AND " +
                " tdst.DOI_TUONG_ID=dt.DOI_TUONG_2_ID AND lspu.NGAY_PHAN_UNG IS NOT NULL " +
                " AND pu.PHAN_UNG_CHA_ID IS NOT NULL AND " +
                "   (TRUNC(lspu.NGAY_PHAN_UNG) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) " +
                " AND lst.DOI_TUONG_ID=tdst.DOI_TUONG_ID AND lst.KE_HOACH_TIEM_ID=tdst.KE_HOACH_TIEM_ID AND lst.VACXIN_ID=vx.VACXIN_ID " +
                " AND lst.CO_SO_ID= CS.COSO_ID " +
                " AND xutri.THEO_DOI_SAU_TIEM_ID=tdst.THEO_DOI_SAU_TIEM_ID " +
                " group by dt.DOI_TUONG_2_ID, dt.HO_TEN, dt.GIOI_TINH, dt.NGAY_SINH, " +
                " dt.DIA_CHI_DANG_KY, vx.VAT_TU_ID, vx.VACXIN_ID, vx.KHANG_NGUYEN, vx.TEN_THUONG_MAI, " +
                " lst.LO_VACXIN, CS.TENCOSO,  " +
                " kho.HAN_DUNG, nsx.TEN_NHA_SAN_XUAT, ncc.TEN_NHA_CUNG_CAP, " +
                "  lst.NGAY_TIEM, lst.VI_TRI_TIEM, xutri.CACH_XU_TRI, xutri.TINH_TRANG, xutri.KET_LUAN, xutri.MO_TA_TINH_TRANG, t.TENTINH, h.TENHUYEN, x.TENXA, ta.TEN_THON_AP" + ") DATA ";

            // Parameters follow placeholder order in the text: pCO_SO_ID, then TU_NGAY, then
            // TOI_NGAY.
            List<OracleParameter> parms = new List<OracleParameter>();
            parms.Add(new OracleParameter("pCO_SO_ID", SearchParam.CO_SO_ID));
            parms.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            parms.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

            // XU_TRI_SAU_TIEM is inner-joined with an active check, so a severe reaction with no
            // active treatment record gives no row. A follow-up with two treatment records yields
            // two rows, because the treatment fields are part of the grouping.
            var listBaoCaoTaiBienNang = context.Database.SqlQuery<BaoCaoTaiBienNang>(sql, parms.ToArray()).ToList();
            // As in BaoCaoPL08PhanUngThongThuong, the TCMR value comes from a scalar subquery and
            // is compared in memory. A null TCMR never equals a positive LOAI_VAC_XIN.
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                return listBaoCaoTaiBienNang.Where(r => r.TCMR == SearchParam.LOAI_VAC_XIN).ToList();
            }
            return context.Database.SqlQuery<BaoCaoTaiBienNang>(sql, parms.ToArray()).ToList();
        }

        /// <summary>
        /// This counts distinct people given at least one completed dose (TRANG_THAI_MUI_TIEM = 2)
        /// of each vaccine at CO_SO_ID within the period. Someone who got two doses of the same
        /// vaccine counts once.
        /// </summary>
        public List<BaoCaoSoDTTiemVacxin> BaoCaoSoDTTiemVacxin_BenhVien(BaoCaoSearchBO SearchParam)
        {
            // The period is tested on the injection date, truncated so that the whole of TOI_NGAY
            // counts. NVL2 gives STT 0 when the vaccine has no STT_TCMR. There is no ORDER BY, so
            // rows come back in whatever order Oracle produces.
            string sql = "SELECT COUNT (DISTINCT (lst.DOI_TUONG_ID)) AS SoDoiTuongTiem,\r\n" +
                                      "vx.VACXIN_ID                             AS VACXIN_ID,\r\n" +
                                      "vx.TEN_VACXIN                            AS TEN_VACXIN,\r\n" +
                                      "NVL2(vx.STT_TCMR,vx.STT_TCMR,0)          AS STT\r\n" +
                                    "FROM DOI_TUONG_2 dt,\r\n" +
                                      "LICH_SU_TIEM_2 lst,\r\n" +
                                      "VACXIN_2 vx\r\n" +
                                    "WHERE dt.IS_ACTIVE            =0\r\n" +
                                    "AND lst.IS_ACTIVE           =0\r\n" +
                                    "AND dt.DOI_TUONG_2_ID       =lst.DOI_TUONG_ID\r\n" +
                                    "AND lst.TRANG_THAI_MUI_TIEM = 2\r\n" +
                                    "AND lst.VACXIN_ID           =vx.VACXIN_ID\r\n" +
                                    "AND lst.NGAY_TIEM          IS NOT NULL\r\n" +
                                    "AND lst.CO_SO_ID=:CO_SO_ID\r\n" +
                                    "AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )";
            // This list holds only the ids that parsed. Its indices name the bind variables, both
            // in the IN list and in the parameter loop.
            List<long> vacxinIds = new List<long>();
            // VACXIN_IDs is a comma-separated list such as "3, 7,x". It yields ids 3 and 7, and
            // entries that do not parse are skipped. Each id gets its own bind variable
            // :VACXIN_ID_0, :VACXIN_ID_1 and so on, matching the loop below. If nothing parses,
            // the IN list is empty and the SQL is invalid.
            if (SearchParam.VACXIN_IDs != null && SearchParam.VACXIN_IDs.Trim() != "")
            {
                // Splitting "3,,7" yields an empty entry between the commas. That entry fails
                // TryParse and is skipped, leaving ids 3 and 7.
                foreach (string item in SearchParam.VACXIN_IDs.Split(','))
                {
                    long id;
                    // TryParse rejects non-numeric text and numbers outside the long range, and
                    // such entries drop out without raising an error.
                    if (long.TryParse(item.Trim(), out id))
                        vacxinIds.Add(id);
                }
                // Select with an index produces the names, not the values. Two ids give
                // ":VACXIN_ID_0,:VACXIN_ID_1", so the ids themselves are always bound as
                // parameters rather than placed in the text.
                sql = sql + " AND vx.VACXIN_ID IN (" + string.Join(",", vacxinIds.Select((id, i) => ":VACXIN_ID_" + i)) + ")";
            }
            // GROUP BY is appended after the optional IN clause so that it stays at the end of the
            // statement whether or not a vaccine list was given.
            sql += " GROUP BY vx.VACXIN_ID,vx.TEN_VACXIN, vx.STT_TCMR ";

            List<OracleParameter> parms = new List<OracleParameter>();
            // These three follow their placeholder order in the text: CO_SO_ID, TU_NGAY, TOI_NGAY.
            // The vaccine ids come after them because the IN clause is appended last.
            parms.Add(new OracleParameter("CO_SO_ID", SearchParam.CO_SO_ID));
            parms.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            parms.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            // The loop walks vacxinIds with the same index that built the names in the IN list, so
            // "VACXIN_ID_0" carries vacxinIds[0] and so on.
            for (int i = 0; i < vacxinIds.Count; i++)
            {
                parms.Add(new OracleParameter("VACXIN_ID_" + i, vacxinIds[i]));
            }

            // Rows map by alias onto BaoCaoSoDTTiemVacxin. A vaccine with no completed dose in the
            // period has no row at all, rather than a zero.
            var listBaoCaoSoDTTiemVacxin = context.Database.SqlQuery<BaoCaoSoDTTiemVacxin>(sql, parms.ToArray()).ToList();
            return listBaoCaoSoDTTiemVacxin;
        }

        /// <summary>
        /// This returns every national-programme vaccine (the AllVXVT list) left-joined to one
        /// measure summed over warehouses of child facilities of CO_SO_ID with PHANLOAI 2 and a
        /// non-null HINHTHUC. Vaccines with no transactions still appear with zeros. Any failure is
        /// swallowed and an empty list is returned.
        /// </summary>
        public List<TinhHinhSuDungVacxinDungCuTiemChung> BaoCaoTinhHinhSuDungVacxinDungCuTCMRTaiTuyenDuoiBenhVien(BaoCaoSearchBO SearchParam, string type)
        {
            // Any exception raised while building or running the query, including an Oracle error,
            // is caught below and turned into an empty list.
            try
            {
                // Columns taken from AllVXVT or written as literal zeros do not depend on the
                // measure. Only the DATA columns below change with type.
                string sql = "SELECT AllVXVT.LoaiVacXinVatTu AS LoaiVacXinVatTu, AllVXVT.VAT_TU_ID, AllVXVT.VACXIN_ID AS VACXIN_ID, 0 AS SoDoiTuongDuocTiem, " +
                    " 0 AS HeSoSuDung , 0 AS HienConSuDungTrongMayThang, 0 AS SoTonCuTaiKhoDonVi , 0 AS SoTonCuTaiTuyenDuoi , 0 AS SoHienConTaiKhoDonVi ," +
                    " 0 AS SoHienConTaiTuyenDuoi, " +
                    "NVL2(AllVXVT.STT_TCMR,AllVXVT.STT_TCMR,0) AS STT_TCMR, " +
                    "NVL2(AllVXVT.LOAI_VAT_TU,AllVXVT.LOAI_VAT_TU,0) AS LOAI_VAT_TU, ";
                // The outer select reads each of these DATA columns by name. Every branch of the
                // inner query must therefore expose all of them, which is why each branch
                // zero-fills the measures it does not compute. NVL2 turns a vaccine with no DATA
                // match into zeros and null expiries.
                sql += "NVL2(DATA.SoMoiNhap,DATA.SoMoiNhap,0) AS SoMoiNhap,";
                sql += "NVL2(DATA.SoCapPhat,DATA.SoCapPhat,0) AS SoCapPhat,";
                sql += "NVL2(DATA.SoSuDung,DATA.SoSuDung,0) AS SoSuDung,";
                sql += "NVL2(DATA.SoHuyTaiKhoDonVi,DATA.SoHuyTaiKhoDonVi,0) AS SoHuyTaiKhoDonVi,";
                sql += "NVL2(DATA.SoHuyTaiTuyenDuoi,DATA.SoHuyTaiTuyenDuoi,0) AS SoHuyTaiTuyenDuoi,";
                sql += "NVL2(DATA.SoHienConTaiKhoDonVi,DATA.SoHienConTaiKhoDonVi,0) AS SoHienConTaiKhoDonVi,";
                sql += "NVL2(DATA.HanDungGanNhatTaiKhoDonVi,DATA.HanDungGanNhatTaiKhoDonVi,null) AS HanDungGanNhatTaiKhoDonVi,";
                sql += "NVL2(DATA.SoHienConTaiTuyenDuoi,DATA.SoHienConTaiTuyenDuoi,0) AS SoHienConTaiTuyenDuoi,";
                sql += "NVL2(DATA.HanDungGanNhatTaiTuyenDuoi,DATA.HanDungGanNhatTaiTuyenDuoi,null) AS HanDungGanNhatTaiTuyenDuoi,";
                sql += "NVL2(DATA.SO_NHAP_THANG_TRUOC,DATA.SO_NHAP_THANG_TRUOC,0) AS SO_NHAP_THANG_TRUOC,";
                sql += "NVL2(DATA.SO_XUAT_THANG_TRUOC,DATA.SO_XUAT_THANG_TRUOC,0) AS SO_XUAT_THANG_TRUOC,";
                sql += "NVL2(DATA.SO_NHAP_HIEN_TAI,DATA.SO_NHAP_HIEN_TAI,0) AS SO_NHAP_HIEN_TAI,";
                sql += "NVL2(DATA.SO_XUAT_HIEN_TAI,DATA.SO_XUAT_HIEN_TAI,0) AS SO_XUAT_HIEN_TAI, ";
                // SO_CAP_PHAT and SoCapPhat are separate columns. Only SO_CAP_PHAT is ever filled
                // by a branch, while SoCapPhat stays 0 for every type.
                sql += "NVL2(DATA.SO_CAP_PHAT,DATA.SO_CAP_PHAT,0) AS SO_CAP_PHAT ";

                // AllVXVT is the left side of the join, so the row set is fixed by active vaccines
                // with TCMR 1, and VAT_TU_ID comes from VACXIN_2 rather than from the
                // transactions.
                sql += "FROM (" +
                       "SELECT vx.TEN_VACXIN AS LoaiVacXinVatTu, vx.VAT_TU_ID AS VAT_TU_ID,  vx.VACXIN_ID AS VACXIN_ID, vx.STT_TCMR AS STT_TCMR, vx.LOAI_VAT_TU AS LOAI_VAT_TU " +
                       " FROM VACXIN_2 vx WHERE vx.TCMR=1 AND vx.IS_ACTIVE=" + Constant.IS_ACTIVE + ") AllVXVT ";
                // The inner query computes the chosen measure per transaction item and vaccine,
                // then attaches it to the vaccine list by VACXIN_ID.
                sql += " LEFT JOIN (" +
                       "SELECT gdct.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID, ";

                // When type matches no branch, the inner SELECT list ends in a comma right before
                // FROM. Oracle then rejects the statement, and the catch returns an empty list.
                if (type == "SO_NHAP_THANG_TRUOC")
                {
                    // The SUM has no warehouse test of its own. Which warehouses count is decided
                    // by the kho and coso joins below: receipts into warehouses of child
                    // facilities of CO_SO_ID.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL" +
                            " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_THANG_TRUOC" +
                            ", NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                            " 0 AS SoMoiNhap, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                            " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_XUAT_THANG_TRUOC")
                {
                    // Issues of types 4 to 8 before TU_NGAY from warehouses of child facilities
                    // are counted, with the result written to SO_XUAT_THANG_TRUOC.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL" + " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_THANG_TRUOC" +
                            ", NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                            " 0 AS SoMoiNhap, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                            " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_NHAP")
                {
                    // Unlike the other reports, new receipts here count only types 1 and 2, not 3.
                    // The opening and current totals still use 1, 2 and 3.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2) AND gd.KHO_NHAP IS NOT NULL " + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " + "THEN gdct.SO_LUONG ELSE 0 END) AS SoMoiNhap" +
                        ", NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                        " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                        " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_HUY")
                {
                    // Type SO_HUY fills SoHuyTaiTuyenDuoi, and SoHuyTaiKhoDonVi always stays 0. A
                    // caller reading the destroyed count must use that property.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 6 AND gd.KHO_XUAT IS NOT NULL " + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " + "THEN gdct.SO_LUONG ELSE 0 END) AS SoHuyTaiTuyenDuoi" +
                        ", NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                        " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoMoiNhap, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHienConTaiKhoDonVi, " +
                        " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_TIEM")
                {
                    // Type SO_TIEM fills SoSuDung from type 5 issues within the period, using
                    // inclusive date bounds.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 5 AND gd.KHO_XUAT IS NOT NULL" +
                        " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " + "THEN gdct.SO_LUONG ELSE 0 END) AS SoSuDung" +
                        ", NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                        " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                        " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_NHAP_HIEN_TAI")
                {
                    // The current-total branches also return the earliest expiry among all
                    // transactions of the item, regardless of whether stock remains.
                    // GetHanDungGanNhatTuyenDuoi_TuyenBenhVien gives the expiry of stock still on
                    // hand.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL" +
                            " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_HIEN_TAI " +
                        "  , MIN(gdct.HAN_DUNG) AS HanDungGanNhatTaiTuyenDuoi , NULL AS HanDungGanNhatTaiKhoDonVi, " +
                        " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                        " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_XUAT_HIEN_TAI")
                {
                    // As in the receipt branch, MIN(gdct.HAN_DUNG) is taken over every grouped
                    // row. The WHERE clause has no date bound, so lines dated after TOI_NGAY also
                    // feed this expiry, while only the SUM is limited to TOI_NGAY.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL" +
                            " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_HIEN_TAI " +
                            ", MIN(gdct.HAN_DUNG) AS HanDungGanNhatTaiTuyenDuoi , NULL AS HanDungGanNhatTaiKhoDonVi, " +
                            " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                            " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_CAP_PHAT")
                {
                    // SO_CAP_PHAT counts only type 4 issues within the period. The CASE repeats
                    // the KHO_XUAT = kho.KHO_ID test that the join below already applies, so the
                    // extra check changes no total.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 4 AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=kho.KHO_ID" +
                        " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                        " THEN gdct.SO_LUONG ELSE 0 END) AS SO_CAP_PHAT" +
                        ", NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                        " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                        " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
                }

                // Unlike the other stock queries, this one joins no manufacturer tables, does not
                // restrict vt.LOAI_VAT_TU_ID, and checks IS_ACTIVE only on the two transaction
                // tables. Items linked to a programme vaccine count whatever their item type or
                // the active flag of the vaccine, warehouse or facility.
                sql += " FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdct, VAT_TU vt, VACXIN_2 vx, " +
                       " KHO kho, COSOTIEMCHUNG coso " +
                       " WHERE gd.IS_ACTIVE=" + Constant.IS_ACTIVE + "  AND gdct.IS_ACTIVE=" + Constant.IS_ACTIVE +
                       "  AND gdct.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdct.VAT_TU_ID=vt.VAT_TU_ID AND gd.NGAY_GIAO_DICH IS NOT NULL " +
                       " AND vt.VAT_TU_ID=vx.VAT_TU_ID " +
                       " AND vx.TCMR=1 " +
                       " AND coso.PHANLOAI = 2 ";

                // TCMR đổi phân loại kho, Type so nhap va so xuat khac nhau (kho tu tuyen duoi)
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
                {
                    // Receipt measures follow the destination warehouse to its managing facility,
                    // which must be a child of CO_SO_ID with PHANLOAI 2.
                    sql += " AND gd.KHO_NHAP=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID ";
                }
                else if (type == "SO_XUAT_THANG_TRUOC" || type == "SO_HUY" || type == "SO_TIEM" || type == "SO_XUAT_HIEN_TAI" || type == "SO_CAP_PHAT")
                {
                    // Issue measures, SO_CAP_PHAT included, follow the source warehouse to its
                    // managing facility.
                    sql += " AND gd.KHO_XUAT=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID ";
                }

                // Lines with a negative quantity and transactions with a LOAI_GIAO_DICH of 0 or
                // less are left out of every measure.
                sql += " AND TO_NUMBER(gdct.SO_LUONG) >= 0 AND gd.LOAI_GIAO_DICH > 0 ";

                // The test is on COSO_ID_CHA, so warehouses belonging to CO_SO_ID itself are not
                // summed; only those of its child facilities are.
                sql += " AND coso.COSO_ID_CHA             =:CO_SO_ID ";
                // Child facilities whose HINHTHUC is null are left out, along with all their
                // warehouses.
                sql += " AND coso.HINHTHUC IS NOT NULL ";

                // The join is on VACXIN_ID only. If one vaccine has transactions under two
                // VAT_TU_IDs, it appears on two rows.
                sql += " GROUP BY gdct.VAT_TU_ID, vx.VACXIN_ID" + ") DATA ON DATA.VACXIN_ID=ALLVXVT.VACXIN_ID " +
                    " ORDER BY AllVXVT.VACXIN_ID  ";

                // Only CO_SO_ID is bound outside the date block, and it is added last to match its
                // placeholder position.
                List<OracleParameter> parms = new List<OracleParameter>();
                // SO_CAP_PHAT joins the period measures that bind both TU_NGAY and TOI_NGAY,
                // because its CASE uses BETWEEN.
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
                {
                    parms.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                }
                else if (type == "SO_NHAP" || type == "SO_HUY" || type == "SO_TIEM" || type == "SO_CAP_PHAT")
                {
                    parms.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                    parms.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                }
                else if (type == "SO_NHAP_HIEN_TAI" || type == "SO_XUAT_HIEN_TAI")
                {
                    parms.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                }
                // CO_SO_ID is bound last because its placeholder follows every date placeholder in
                // the statement text.
                parms.Add(new OracleParameter("CO_SO_ID", SearchParam.CO_SO_ID));
                var conn = context.Database.Connection;
                // On success the result has at least one row per active programme vaccine, because
                // of the left join. An empty list therefore normally means the catch below ran.
                return context.Database.SqlQuery<TinhHinhSuDungVacxinDungCuTiemChung>(sql, parms.ToArray()).ToList();
            }
            catch (Exception)
            {
                // Both invalid SQL and database errors end here, and the caller gets no exception.
                return new List<TinhHinhSuDungVacxinDungCuTiemChung>();
            }
        }
        /// <summary>
        /// This finds the nearest expiry among batches of VAT_TU_ID still held by child facilities
        /// (PHANLOAI 2) of CO_SO_ID as of TOI_NGAY. It returns null when nothing remains or when
        /// any error occurs.
        /// </summary>
        public DateTime? GetHanDungGanNhatTuyenDuoi_TuyenBenhVien(BaoCaoSearchBO SearchParam, Int32 VAT_TU_ID)
        {
            // Any failure while building or running the query makes the method return null, the
            // same value it returns when no stock remains.
            try
            {
                // Receipts (types 1 to 3) and issues (types 4 to 7) are summed per item, expiry,
                // manufacturer and batch. For example, a batch with 50 received and 50 issued
                // gives 0 and is ignored, while one with 50 received and 20 issued gives 30 and
                // counts.
                String sql = "WITH SO_NHAP_HIEN_TAI_tbl AS " +
                                  "(SELECT gdct.VAT_TU_ID    AS VAT_TU_ID,\r\n" +
                                      "vx.VACXIN_ID       AS VACXIN_ID,\r\n" +
                                      "SUM(gdct.SO_LUONG) AS SO_NHAP_HIEN_TAI,\r\n" +
                                      "gdct.HAN_DUNG      AS HanDungGanNhatTaiTuyenDuoi,\r\n" +
                                      "gdct.NHA_SAN_XUAT_ID,\r\n" +
                                      "gdct.SO_LO \r\n" +
                                  "FROM GIAO_DICH gd,\r\n" +
                                      "GIAO_DICH_VAT_TU gdct,\r\n" +
                                      "VAT_TU vt,\r\n" +
                                      "VACXIN_2 vx,\r\n" +
                                      "KHO kho,\r\n" +
                                      "COSOTIEMCHUNG coso \r\n" +
                                  "WHERE gd.IS_ACTIVE            =0 \r\n" +
                                  "AND gdct.IS_ACTIVE            =0 \r\n" +
                                  "AND gdct.GIAO_DICH_ID         = gd.GIAO_DICH_ID \r\n" +
                                  "AND gdct.VAT_TU_ID            =vt.VAT_TU_ID \r\n" +
                                  "AND gd.NGAY_GIAO_DICH        IS NOT NULL \r\n" +
                                  "AND vt.VAT_TU_ID              =vx.VAT_TU_ID \r\n" +
                                  "AND vt.LOAI_VAT_TU_ID         =1 \r\n" +
                                  "AND vx.TCMR                   =1 \r\n" +
                                  "AND gd.KHO_NHAP               = kho.KHO_ID \r\n" +
                                  "AND kho.CO_SO_QUAN_LY         =coso.COSO_ID \r\n" +
                                  "AND TO_NUMBER(gdct.SO_LUONG) >= 0 \r\n" +
                                  "AND gd.LOAI_GIAO_DICH        IN (1,2,3)  \r\n" + 
                                  "AND gdct.VAT_TU_ID            = :VAT_TU_ID_1 \r\n" +
                                  "AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY_1,'DD/MM/YYYY')  \r\n" +
                                  "AND coso.PHANLOAI             = 2  \r\n" +   //2 la tinh    
                                  "AND coso.COSO_ID_CHA             =:CO_SO_ID  \r\n" + 
                                  "GROUP BY gdct.VAT_TU_ID ,\r\n" +
                                    "vx.VACXIN_ID,\r\n" +
                                    "gdct.HAN_DUNG,\r\n" +
                                    "gdct.NHA_SAN_XUAT_ID,\r\n" +
                                    "gdct.SO_LO \r\n" +
                                  "),\r\n" +
                        "SO_XUAT_HIEN_TAI_tbl AS( " +
                                "SELECT gdct.VAT_TU_ID     AS VAT_TU_ID,\r\n" +
                                    "vx.VACXIN_ID       AS VACXIN_ID,\r\n" +
                                    "SUM(gdct.SO_LUONG) AS SO_XUAT_HIEN_TAI,\r\n" +
                                    "gdct.HAN_DUNG      AS HanDungGanNhatTaiTuyenDuoi,\r\n" +
                                    "gdct.NHA_SAN_XUAT_ID,\r\n" +
                                    "gdct.SO_LO \r\n" +
                                "FROM GIAO_DICH gd,\r\n" +
                                    "GIAO_DICH_VAT_TU gdct,\r\n" +
                                    "VAT_TU vt,\r\n" +
                                    "VACXIN_2 vx,\r\n" +
                                    "KHO kho,\r\n" +
                                    "COSOTIEMCHUNG coso \r\n" +
                                "WHERE gd.IS_ACTIVE            =0 \r\n" +
                                "AND gdct.IS_ACTIVE            =0 \r\n" +
                                "AND gdct.GIAO_DICH_ID         = gd.GIAO_DICH_ID \r\n" +
                                "AND gdct.VAT_TU_ID            =vt.VAT_TU_ID \r\n" +
                                "AND gd.NGAY_GIAO_DICH        IS NOT NULL \r\n" +
                                "AND vt.VAT_TU_ID              =vx.VAT_TU_ID \r\n" +
                                "AND vt.LOAI_VAT_TU_ID         =1 \r\n" +
                                "AND vx.TCMR                   =1 \r\n" +
                                "AND gd.KHO_XUAT               =kho.KHO_ID \r\n" +
                                "AND kho.CO_SO_QUAN_LY         =coso.COSO_ID \r\n" +
                                "AND TO_NUMBER(gdct.SO_LUONG) >= 0 \r\n" +
                                "AND gd.LOAI_GIAO_DICH        IN (4,5,6,7)  \r\n" + 
                                "AND gdct.VAT_TU_ID            = :VAT_TU_ID_2 \r\n" +
                                "AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY_2,'DD/MM/YYYY')  \r\n" +
                                "AND coso.PHANLOAI             = 2  \r\n" +   //2 la tinh    
                                "AND coso.COSO_ID_CHA             =:CO_SO_ID   \r\n" + 
                                "GROUP BY gdct.VAT_TU_ID,\r\n" +
                                  "vx.VACXIN_ID,\r\n" +
                                  "gdct.HAN_DUNG,\r\n" +
                                  "gdct.NHA_SAN_XUAT_ID,\r\n" +
                                  "gdct.SO_LO \r\n" +
                                "),\r\n" +
                        "HAN_DUNG_GAN_NHAT_tbl AS ( " +
                                "SELECT NVL(tbl1.SO_NHAP_HIEN_TAI,0) - NVL(tbl2.SO_XUAT_HIEN_TAI,0) AS SO_HIEN_CON,\r\n" +
                                  "tbl1.HanDungGanNhatTaiTuyenDuoi \r\n" +
                                "FROM SO_NHAP_HIEN_TAI_tbl tbl1\r\n" +
                                "LEFT JOIN SO_XUAT_HIEN_TAI_tbl tbl2  \r\n" +
                                "ON tbl1.VAT_TU_ID        = tbl2.VAT_TU_ID\r\n" +
                                "AND tbl1.NHA_SAN_XUAT_ID = tbl2.NHA_SAN_XUAT_ID\r\n" +
                                "AND tbl1.SO_LO           = tbl2.SO_LO  ) \r\n" +
                    "SELECT MIN(tbl.HanDungGanNhatTaiTuyenDuoi) AS HAN_DUNG_GAN_NHAT\r\n" +
                    "FROM HAN_DUNG_GAN_NHAT_tbl tbl \r\n" +
                    "WHERE tbl.SO_HIEN_CON > 0";

                // Each CTE has its own VAT_TU_ID and TOI_NGAY names, while both CTEs use
                // :CO_SO_ID. The list carries six values in the order VAT_TU_ID, TOI_NGAY,
                // CO_SO_ID, once for each CTE.
                List<OracleParameter> parms = new List<OracleParameter>();
                // The same VAT_TU_ID and TOI_NGAY are bound twice, once for each CTE. A batch
                // counts as still held when its receipts up to TOI_NGAY exceed its issues of types
                // 4 to 7; unlike SO_XUAT_HIEN_TAI, type 8 is not subtracted here. With the LEFT
                // JOIN, a batch of 40 received and never issued keeps SO_HIEN_CON 40, and its
                // expiry takes part in the MIN.
                parms.Add(new OracleParameter("VAT_TU_ID_1", VAT_TU_ID));
                parms.Add(new OracleParameter("TOI_NGAY_1", SearchParam.TOI_NGAY));
                parms.Add(new OracleParameter("CO_SO_ID_1", SearchParam.CO_SO_ID));
                parms.Add(new OracleParameter("VAT_TU_ID_2", VAT_TU_ID));
                parms.Add(new OracleParameter("TOI_NGAY_2", SearchParam.TOI_NGAY));
                parms.Add(new OracleParameter("CO_SO_ID_2", SearchParam.CO_SO_ID));


                var conn = context.Database.Connection;
                // MIN over no rows still returns one row holding null, so the result is null when
                // no stock remains.
                return context.Database.SqlQuery<DateTime?>(sql, parms.ToArray()).FirstOrDefault();
            }
            catch (Exception)
            {
                // The caller cannot tell a failed query from a case where every batch has been
                // fully issued, because both produce null.
                return null;
            }
        }

    }
}
