/*
 * Builds Oracle SQL reports over vaccine stock transactions and post-vaccination reaction records,
 * runs them through the Entity Framework context held in the context field, and maps result
 * columns by name onto report objects. The two PL07 methods take a type string that selects
 * exactly one summed quantity column, returning every other quantity column as a literal zero.
 * They differ in scope: the first filters by one warehouse id, the second covers every warehouse
 * managed by one facility. The PL08 and PL09 methods read reactions for one facility within a date
 * range and apply the optional vaccine-type filter in memory after the query. Search values are
 * bound as OracleParameter objects, while the IS_ACTIVE constants are written into the SQL text.
 */
using Microsoft.SqlServer.Server;
using Model.TCMR;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using Oracle.ManagedDataAccess.Client;


namespace Business.CommonBusiness
{
    /// <summary>
    /// Each instance owns a single context, and the methods keep no other state between calls, so
    /// they can be called in any order.
    /// </summary>
    public class BaoCaoTuyenDichVuBusiness
    {
        /// <summary>
        /// Every report method sends its raw SQL through this context's Database property.
        /// </summary>
        public Entities context;
        public BaoCaoTuyenDichVuBusiness()
        {
            // Connection selection is left to the parameterless Entities constructor.
            this.context = new Model.TCMR.Entities();
        }

        public BaoCaoTuyenDichVuBusiness(string connectionString)
        {
            // Points the same queries at the database named by the given connection string.
            this.context = new Model.TCMR.Entities(connectionString);
        }
        /// <summary>
        /// Returns one row per vaccine item, lot, expiry date, manufacturer, supplier and TCMR
        /// value for the warehouse SearchParam.KHO_ID. Each row carries one summed quantity chosen
        /// by type. type must be one of the seven strings tested below, because no other value adds
        /// the summed column.
        /// </summary>
        public List<PL07SuDungVacxinBO> BaoCaoPL07SuDungVacxinMoRong(BaoCaoSearchBO SearchParam, string type)
        {
            // The four leading zero columns and the single-space TEN_VACXIN keep the row shape of
            // PL07SuDungVacxinBO; none of them is computed here. When vt.TCMR is 1 the supplier
            // column holds a fixed label; otherwise it holds the name from a NHA_CUNG_CAP lookup
            // on the row's supplier id.
            string sql = "SELECT gdct.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID, ' ' AS TEN_VACXIN,  vx.KHANG_NGUYEN AS LOAI_VACXIN_SU_DUNG, vx.TEN_VACXIN AS TEN_THUONG_MAI,  nsx.TEN_NHA_SAN_XUAT AS NHA_SAN_XUAT, gdct.SO_LO AS SO_LO, gdct.HAN_DUNG AS HAN_DUNG,  "
                          + "   CASE WHEN vt.TCMR = 1 THEN TO_CHAR('TCMR QG') ELSE (SELECT TO_CHAR(TEN_NHA_CUNG_CAP) FROM NHA_CUNG_CAP ncc WHERE ncc.NHA_CUNG_CAP_ID = gdct.NHA_CUNG_CAP_ID AND ncc.IS_ACTIVE = 0) END  AS TEN_NHA_CUNG_CAP,  "
                          + "   0 AS TON_THANG_TRUOC, 0 AS LOAI_GIAO_DICH, 0 AS SO_LUONG_GIAO_DICH, 0 AS SO_HIEN_CON, ";
            // Sums receipts (codes 1, 2, 3) into this warehouse dated strictly before TU_NGAY. A
            // transaction dated on TU_NGAY itself is counted by SO_NHAP instead. Example: receipts
            // of 100 and 50 for one lot, both before TU_NGAY, give SO_NHAP_THANG_TRUOC 150 on that
            // lot's row.
            if (type == "SO_NHAP_THANG_TRUOC")
            {
                sql += " " +
                    " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) " + 
                    " AND gd.KHO_NHAP IS NOT NULL AND gd.KHO_NHAP=:KHO_ID " +
                    " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') " +
                    "THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_THANG_TRUOC, " +
                    " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_NHAP, 0 AS SO_SU_DUNG, 0 AS SO_HUY, " +
                    "0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_XUAT_THANG_TRUOC")
            {
                // Sums issues (codes 4 to 7) out of this warehouse dated strictly before TU_NGAY.
                // It mirrors the SO_NHAP_THANG_TRUOC branch but uses the KHO_XUAT side.
                sql += " " +
                    " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7) " +
                    "AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=:KHO_ID " +
                    "AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') " +
                    "THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_THANG_TRUOC, " +
                    " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP, 0 AS SO_SU_DUNG, 0 AS SO_HUY, " +
                    "0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_NHAP")
            {
                // BETWEEN is inclusive at both ends, and TRUNC drops the time of day, so every
                // transaction on TU_NGAY or TOI_NGAY is counted whatever its hour.
                sql += " " +
                    " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) " +
                    "AND gd.KHO_NHAP IS NOT NULL AND gd.KHO_NHAP=:KHO_ID " +
                    " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                    "THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP, " +
                    " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_HUY, " +
                    "0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_HUY")
            {
                // Counts only code 6 issued from this warehouse within the inclusive date range.
                // Within the issue codes this is a subset of what the SO_XUAT_* branches sum.
                sql += " " +
                    " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 6 AND gd.KHO_XUAT IS NOT NULL " +
                    " AND gd.KHO_XUAT=:KHO_ID " +
                    " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                    "THEN gdct.SO_LUONG ELSE 0 END) AS SO_HUY, " +
                    " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP, " +
                    "0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_TIEM")
            {
                // Counts only code 5 issued from this warehouse within the inclusive date range.
                sql += " " +
                    " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 5 AND gd.KHO_XUAT IS NOT NULL " +
                    "AND gd.KHO_XUAT=:KHO_ID " +
                    " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                    "THEN gdct.SO_LUONG ELSE 0 END) AS SO_TIEM, " +
                    " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, " +
                    "0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_NHAP_HIEN_TAI")
            {
                // Receipts are cumulative up to and including TOI_NGAY, with no lower bound, so
                // the total covers the whole history before that day as well as the period itself.
                sql += " " +
                    " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL " +
                    "AND gd.KHO_NHAP=:KHO_ID  " +
                    "AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " +
                    "THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_HIEN_TAI, " +
                    " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, " +
                    "0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_XUAT_HIEN_TAI")
            {
                // Issues are cumulative up to and including TOI_NGAY, with the same shape as
                // SO_NHAP_HIEN_TAI on the KHO_XUAT side.
                sql += " " +
                    " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7) " +
                    "AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=:KHO_ID " +
                    "AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " +
                    "THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_HIEN_TAI, " +
                    " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, " +
                    "0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI ";
            }
            // The tables are joined by the comma list and the WHERE conditions. Only IS_ACTIVE 0
            // rows and items with LOAI_VAT_TU_ID 1 that have a VACXIN_2 row are kept. The
            // manufacturer must match both the item's VAT_TU_NHA_SAN_XUAT link and the transaction
            // line. Lines with a negative SO_LUONG are excluded, as are transactions with a
            // non-positive type code.
            sql +=
                " FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdct, VAT_TU vt, VACXIN_2 vx, VAT_TU_NHA_SAN_XUAT vtnsx, NHA_SAN_XUAT nsx " +

                " WHERE gd.IS_ACTIVE="
                + 0 + "  AND gdct.IS_ACTIVE=" + 0 + " " +

                " AND vt.IS_ACTIVE = 0 AND vx.IS_ACTIVE = 0 AND vtnsx.IS_ACTIVE = 0 AND nsx.IS_ACTIVE = 0 " +
                "  AND gdct.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdct.VAT_TU_ID=vt.VAT_TU_ID AND gd.NGAY_GIAO_DICH IS NOT NULL " +
                " AND vt.VAT_TU_ID=vx.VAT_TU_ID AND vt.LOAI_VAT_TU_ID=1 AND vtnsx.VAT_TU_ID=vt.VAT_TU_ID " +
                "AND vtnsx.NHA_SAN_XUAT_ID=gdct.NHA_SAN_XUAT_ID AND vtnsx.NHA_SAN_XUAT_ID=nsx.NHA_SAN_XUAT_ID " +
                " AND TO_NUMBER(gdct.SO_LUONG) >= 0 AND gd.LOAI_GIAO_DICH > 0 ";

            //filter
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                // A LOAI_VAC_XIN of zero or below means no filter. The matching parameter is added
                // below under the same condition, so the placeholder and the value appear together
                // or not at all.
                sql += " AND vt.TCMR=:LOAI_VAC_XIN ";
            }
            // Receipt reports restrict the whole row set to transactions whose KHO_NHAP is the
            // warehouse, and every other type restricts on KHO_XUAT. The WHERE clause therefore
            // drops rows before the CASE inside SUM ever sees them.
            if (type == "SO_NHAP_THANG_TRUOC"
                    || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
            {
                sql += " AND gd.KHO_NHAP=:KHO_NHAP_ID ";
            }
            else 
            {
                sql += " AND gd.KHO_XUAT=:KHO_XUAT_ID ";
            }
            

            // Grouping includes gdct.NHA_CUNG_CAP_ID and vt.TCMR because the supplier CASE reads
            // them. The same lot bought from two suppliers therefore yields two rows. Rows come
            // out in ascending expiry order.
            sql += "GROUP BY gdct.VAT_TU_ID, gdct.SO_LO, vx.VACXIN_ID, vt.TEN_VAT_TU,nsx.TEN_NHA_SAN_XUAT," +
                    "gdct.HAN_DUNG,vx.KHANG_NGUYEN,vx.TEN_VACXIN, gdct.NHA_CUNG_CAP_ID,vt.TCMR "
                    + "ORDER BY gdct.HAN_DUNG"
                    ;


            // Parameters are added in the same order their placeholders first appear in the SQL
            // text: KHO_ID, dates, LOAI_VAC_XIN, then the warehouse side. Any change to the SQL
            // should keep both lists in step.
            var objParam = new List<OracleParameter>();
            objParam.Add(new OracleParameter("KHO_ID", SearchParam.KHO_ID));
            // Each date-parameter branch binds exactly the date placeholders that the matching SUM
            // branch above wrote.
            if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
            {
                objParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            }
            else if (type == "SO_NHAP"
                    || type == "SO_HUY" || type == "SO_TIEM")
            {
                objParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                objParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }
            else if (type == "SO_NHAP_HIEN_TAI"
                    || type == "SO_XUAT_HIEN_TAI")
            {
                objParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }

            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                objParam.Add(new OracleParameter("LOAI_VAC_XIN", SearchParam.LOAI_VAC_XIN));
            }

            // KHO_NHAP_ID or KHO_XUAT_ID both take the same KHO_ID value as the KHO_ID
            // placeholder. The branch test matches the one that wrote the placeholder into the
            // WHERE clause.
            if (type == "SO_NHAP_THANG_TRUOC"
                || type == "SO_NHAP"|| type == "SO_NHAP_HIEN_TAI")
            {
                objParam.Add(new OracleParameter("KHO_NHAP_ID", SearchParam.KHO_ID));
            }
            else
            {
                objParam.Add(new OracleParameter("KHO_XUAT_ID", SearchParam.KHO_ID));
            }


            var connection = context.Database.Connection;
            // SqlQuery maps each result column to the PL07SuDungVacxinBO property with the same
            // name, and ToList runs the query at once.
            return context.Database.SqlQuery<PL07SuDungVacxinBO>(sql, objParam.ToArray()).ToList();
        }

        /// <summary>
        /// Works like BaoCaoPL07SuDungVacxinMoRong but scopes by facility instead of by one
        /// warehouse. Every warehouse whose CO_SO_QUAN_LY is SearchParam.CO_SO_ID contributes to
        /// the sums. Example: two such warehouses receiving 30 and 20 of the same lot at the same
        /// price give one row with SO_NHAP 50.
        /// </summary>
        public List<PL07SuDungVacxinBO> BaoCaoPL07SuDungVacxinMoRongTrongDiaBan(BaoCaoSearchBO SearchParam, string type)
        {
            // DON_GIA is selected and grouped here, so one lot bought at two unit prices gives two
            // rows. There is no supplier column in this variant.
            string sql = "SELECT gdct.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID,"
                          + " ' ' AS TEN_VACXIN,  vx.KHANG_NGUYEN AS LOAI_VACXIN_SU_DUNG, vx.TEN_VACXIN AS TEN_THUONG_MAI,  nsx.TEN_NHA_SAN_XUAT AS NHA_SAN_XUAT, gdct.SO_LO AS SO_LO, gdct.HAN_DUNG AS HAN_DUNG,  "
                          + "  gdct.DON_GIA AS DON_GIA,  ";
            sql += "   0 AS TON_THANG_TRUOC, 0 AS LOAI_GIAO_DICH, 0 AS SO_LUONG_GIAO_DICH, 0 AS SO_HIEN_CON, ";
            if (type == "SO_NHAP_THANG_TRUOC")
            {
                // The CASE tests only that KHO_NHAP is set. The facility restriction comes from
                // the kho join added further down.
                sql += " " +
                    " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) " +
                    "AND gd.KHO_NHAP IS NOT NULL " +
                    " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') " +
                    "THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_THANG_TRUOC, " +
                    " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_NHAP, 0 AS SO_SU_DUNG, 0 AS SO_HUY, " +
                    "0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_XUAT_THANG_TRUOC")
            {
                // The issue side is restricted through the kho join on KHO_XUAT, which is added
                // further down for this type.
                sql += " " +
                    " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7) " +
                    "AND gd.KHO_XUAT IS NOT NULL " +
                    "AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') " +
                    "THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_THANG_TRUOC, " +
                    " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP, 0 AS SO_SU_DUNG, 0 AS SO_HUY, " +
                    "0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_NHAP")
            {
                sql += " " +
                    " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) " +
                    "AND gd.KHO_NHAP IS NOT NULL " +
                    " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                    "THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP, " +
                    " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_HUY, " +
                    "0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_HUY")
            {
                // Code 6 issues within the inclusive date range, counted across the facility's
                // warehouses.
                sql += " " +
                    " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 6 AND gd.KHO_XUAT IS NOT NULL " +
                    " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                    "THEN gdct.SO_LUONG ELSE 0 END) AS SO_HUY, " +
                    " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP, " +
                    "0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_TIEM")
            {
                // Code 5 issues within the inclusive date range, counted across the facility's
                // warehouses.
                sql += " " +
                    " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 5 AND gd.KHO_XUAT IS NOT NULL  " +
                    " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                    "THEN gdct.SO_LUONG ELSE 0 END) AS SO_TIEM, " +
                    " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, " +
                    "0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_NHAP_HIEN_TAI")
            {
                // Cumulative receipts up to and including TOI_NGAY across the facility's
                // warehouses.
                sql += " " +
                    " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL " +
                    "AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " +
                    "THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_HIEN_TAI, " +
                    " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, " +
                    "0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_XUAT_HIEN_TAI")
            {
                sql += " " +
                    " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7) " +
                    "AND gd.KHO_XUAT IS NOT NULL " +
                    "AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " +
                    "THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_HIEN_TAI, " +
                    " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, " +
                    "0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI ";
            }
            // KHO and COSOTIEMCHUNG are added to the comma join and must also be IS_ACTIVE 0.
            // Vaccine id 1 is excluded from every type in this variant.
            sql +=
                " FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdct, VAT_TU vt, VACXIN_2 vx, VAT_TU_NHA_SAN_XUAT vtnsx, NHA_SAN_XUAT nsx, " +
                " KHO kho, COSOTIEMCHUNG coso " +

                " WHERE gd.IS_ACTIVE="
                + 0 + "  AND gdct.IS_ACTIVE=" + 0 + " " +

                "  AND vt.IS_ACTIVE = 0 AND vx.IS_ACTIVE = 0 AND vtnsx.IS_ACTIVE = 0 AND nsx.IS_ACTIVE = 0 AND kho.IS_ACTIVE = 0 AND coso.IS_ACTIVE = 0 " +
                " AND gdct.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdct.VAT_TU_ID=vt.VAT_TU_ID AND gd.NGAY_GIAO_DICH IS NOT NULL " +

                " AND vt.VAT_TU_ID=vx.VAT_TU_ID AND vt.LOAI_VAT_TU_ID=1 AND vtnsx.VAT_TU_ID=vt.VAT_TU_ID " +
                "AND vtnsx.NHA_SAN_XUAT_ID=gdct.NHA_SAN_XUAT_ID AND vtnsx.NHA_SAN_XUAT_ID=nsx.NHA_SAN_XUAT_ID " +
                " AND vx.VACXIN_ID != 1 ";
            // Chooses which transaction side links to kho. Receipts go through KHO_NHAP and issues
            // through KHO_XUAT, so each total only counts warehouses managed by the facility on
            // the side being summed.
            if (type == "SO_NHAP_THANG_TRUOC"
                   || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
            {
                sql += " AND gd.KHO_NHAP=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID ";
            }
            else if (type == "SO_XUAT_THANG_TRUOC"
                     || type == "SO_HUY" || type == "SO_TIEM"
                     || type == "SO_XUAT_HIEN_TAI")
            {
                sql += " AND gd.KHO_XUAT=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID ";
            }
            sql += " AND TO_NUMBER(gdct.SO_LUONG) >= 0 AND gd.LOAI_GIAO_DICH > 0 ";
            // PARENTID is bound to SearchParam.CO_SO_ID. Because coso is joined to
            // kho.CO_SO_QUAN_LY, only warehouses managed by that facility remain.
            sql += " AND coso.COSO_ID=:PARENTID ";
            //filter
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                sql += " AND vt.TCMR=:LOAI_VAC_XIN ";
            }

            // Grouping drops the supplier and adds gdct.DON_GIA compared with the warehouse
            // variant. Rows are ordered by expiry date.
            sql += "GROUP BY gdct.VAT_TU_ID, gdct.SO_LO, vx.VACXIN_ID, vt.TEN_VAT_TU,nsx.TEN_NHA_SAN_XUAT," +
                    "gdct.HAN_DUNG,vx.KHANG_NGUYEN,vx.TEN_VACXIN,vt.TCMR " +
                    ",gdct.DON_GIA "
                    + "ORDER BY gdct.HAN_DUNG"
                    ;


            // The binding order follows the text: date placeholders from the SELECT, then
            // PARENTID, then the optional LOAI_VAC_XIN.
            var objParam = new List<OracleParameter>();
            if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
            {
                objParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            }
            else if (type == "SO_NHAP"
                    || type == "SO_HUY" || type == "SO_TIEM")
            {
                objParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                objParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }
            else if (type == "SO_NHAP_HIEN_TAI"
                    || type == "SO_XUAT_HIEN_TAI")
            {
                objParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }

            objParam.Add(new OracleParameter("PARENTID", SearchParam.CO_SO_ID));

            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                objParam.Add(new OracleParameter("LOAI_VAC_XIN", SearchParam.LOAI_VAC_XIN));
            }

            var connection = context.Database.Connection;
            // Columns map by name onto PL07SuDungVacxinBO, and the query runs immediately.
            return context.Database.SqlQuery<PL07SuDungVacxinBO>(sql, objParam.ToArray()).ToList();
        }

        /// <summary>
        /// Counts reactions under parent category 2 by reaction id 5, 6 or 7 per vaccine, lot,
        /// expiry date and manufacturer. The counted reactions are those recorded within the
        /// inclusive date range for doses given at SearchParam.CO_SO_ID with TRANG_THAI_MUI_TIEM 2.
        /// Example: three id-5 reactions and one id-6 reaction on one lot give SOT_DUOI_39 3,
        /// SUNG_DAU 1 and TRIEU_CHUNG_KHAC 0.
        /// </summary>
        public List<BaoCaoPhanUngThongThuong> BaoCaoPL08PhanUngThongThuong(BaoCaoSearchBO SearchParam)
        {
            // NVL2(x, x, d) returns x when it is not null and d otherwise, so missing counts and
            // ids come back as 0. TCMR is read per row by a scalar subquery so the in-memory
            // filter below can use it.
            var sql = "SELECT   ' ' AS SO_DANG_KY, " +
               " NVL2(DATA.VAT_TU_ID,DATA.VAT_TU_ID,0) AS VAT_TU_ID, NVL2(DATA.VACXIN_ID,DATA.VACXIN_ID,0) AS VACXIN_ID, NVL2(DATA.LOAI_VACXIN_SU_DUNG,DATA.LOAI_VACXIN_SU_DUNG,'') AS LOAI_VACXIN_SU_DUNG," + 
               " NVL2(DATA.TEN_THUONG_MAI,DATA.TEN_THUONG_MAI,'') AS TEN_THUONG_MAI, NVL2(DATA.SO_LO,DATA.SO_LO,'') AS SO_LO, NVL2(DATA.HAN_DUNG,DATA.HAN_DUNG,null) AS HAN_DUNG," + 
                                      "  NVL2(DATA.NHA_SAN_XUAT,DATA.NHA_SAN_XUAT,'') AS NHA_SAN_XUAT, " +
               " NVL2(DATA.SOT_DUOI_39,DATA.SOT_DUOI_39,0) AS SOT_DUOI_39, NVL2(DATA.SUNG_DAU,DATA.SUNG_DAU,0) AS SUNG_DAU, NVL2(DATA.TRIEU_CHUNG_KHAC,DATA.TRIEU_CHUNG_KHAC,0) AS TRIEU_CHUNG_KHAC, " +
                                        "  (SELECT vt.TCMR FROM VAT_TU vt WHERE vt.VAT_TU_ID =  DATA.VAT_TU_ID AND vt.IS_ACTIVE = 0) AS TCMR " +

                                    "FROM "+
                                    "( SELECT vx.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID, vx.KHANG_NGUYEN AS LOAI_VACXIN_SU_DUNG,  " +
                                    "vx.TEN_THUONG_MAI AS TEN_THUONG_MAI, lst.LO_VACXIN AS SO_LO,  kho.HAN_DUNG AS HAN_DUNG, nsx.TEN_NHA_SAN_XUAT AS NHA_SAN_XUAT,  " +
                                    "SUM (CASE WHEN pu.PHAN_UNG_SAU_TIEM_ID=5 THEN 1 ELSE 0 END) AS SOT_DUOI_39, " +
                                    "SUM (CASE WHEN pu.PHAN_UNG_SAU_TIEM_ID=6 THEN 1 ELSE 0 END) AS SUNG_DAU, " +
                                    "SUM (CASE WHEN pu.PHAN_UNG_SAU_TIEM_ID=7 THEN 1 ELSE 0 END) AS TRIEU_CHUNG_KHAC " +
                                    "FROM DOI_TUONG_2 dt, LICH_SU_PHAN_UNG_SAU_TIEM lspu, THEO_DOI_SAU_TIEM tdst, PHAN_UNG_SAU_TIEM pu, " +
                                    "VACXIN_2 vx, LICH_SU_TIEM_2 lst " +
                                    " LEFT JOIN KHO_CHI_TIET kho ON lst.VAT_TU_VACXIN_ID=kho.KHO_CHI_TIET_ID " +
                                    " LEFT JOIN NHA_SAN_XUAT nsx ON kho.NHA_SAN_XUAT_ID=nsx.NHA_SAN_XUAT_ID "+
                                    "WHERE lst.CO_SO_ID = :pCO_SO_ID " +
                                    " AND dt.IS_ACTIVE="
                                    + 0 + "  AND lspu.IS_ACTIVE=" + 0 + "  AND lst.IS_ACTIVE=" + 0 + "" +
                                    "  AND tdst.IS_ACTIVE=" + 0 + "" +
                " AND pu.PHAN_UNG_CHA_ID=2 AND lst.TRANG_THAI_MUI_TIEM=2 " +

                                    " AND lspu.THEO_DOI_SAU_TIEM_ID=tdst.THEO_DOI_SAU_TIEM_ID AND lspu.PHAN_UNG_ID=pu.PHAN_UNG_SAU_TIEM_ID AND  " +
                                    " tdst.DOI_TUONG_ID=dt.DOI_TUONG_2_ID AND lspu.NGAY_PHAN_UNG IS NOT NULL " +
                                    " AND pu.PHAN_UNG_CHA_ID IS NOT NULL AND   "+
                                    " (TRUNC(lspu.NGAY_PHAN_UNG) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) " +
                                    " AND lst.DOI_TUONG_ID=tdst.DOI_TUONG_ID AND lst.KE_HOACH_TIEM_ID=tdst.KE_HOACH_TIEM_ID AND lst.VACXIN_ID=vx.VACXIN_ID " +
                                    " group by vx.VAT_TU_ID ,vx.VACXIN_ID, vx.KHANG_NGUYEN, vx.TEN_THUONG_MAI " +
                                    ",lst.LO_VACXIN, kho.HAN_DUNG, nsx.TEN_NHA_SAN_XUAT ) DATA "
                                    ;


            // The bound order matches the text: pCO_SO_ID, then TU_NGAY, then TOI_NGAY.
            var objParams = new List<OracleParameter>();

            objParams.Add(new OracleParameter("pCO_SO_ID", SearchParam.CO_SO_ID));
            objParams.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            objParams.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));




            // A reaction reaches a dose through its follow-up record, which must share the dose's
            // DOI_TUONG_ID and KE_HOACH_TIEM_ID. The LEFT JOINs keep doses with no matching
            // KHO_CHI_TIET row; their expiry and manufacturer come back null or defaulted by NVL2.
            var listResult = this.context.Database.SqlQuery<BaoCaoPhanUngThongThuong>(sql, objParams.ToArray()).ToList();

            // The vaccine-type filter is applied after the query by comparing the TCMR column from
            // the subquery. A value of zero or below returns the unfiltered list.
            if(SearchParam.LOAI_VAC_XIN>0)
            {
                return listResult.Where(r => r.TCMR == SearchParam.LOAI_VAC_XIN).ToList();
            }


            return listResult;
        }

        /// <summary>
        /// Lists each person with reactions under parent category 3 at SearchParam.CO_SO_ID within
        /// the date range, one row per person, dose and treatment record. Each row carries the
        /// address names, lot details, treatment fields and a combined symptom text.
        /// </summary>
        public List<BaoCaoTaiBienNang> BaoCaoPL09TaiBienNangDichVu(BaoCaoSearchBO SearchParam)
        {
            // LISTAGG joins the symptom texts of a group with ", " in ascending reaction-id order.
            // For reaction id 14 the free text PHAN_UNG_KHAC is used instead of the catalogue
            // description. Example: one group with reactions 9 and 14 reads as the description of
            // 9, a comma and space, then the free text of 14. Each piece is cast to VARCHAR(200).
            var sql = "SELECT  NVL2(DATA.DOI_TUONG_ID,DATA.DOI_TUONG_ID,0) AS DOI_TUONG_ID, " +
                                    " DATA.TEN_TINH AS TEN_TINH, DATA.TEN_HUYEN AS TEN_HUYEN, DATA.TEN_XA AS TEN_XA, DATA.TEN_THON_AP AS TEN_THON_AP, " +
                                    " NVL2(DATA.HO_TEN,DATA.HO_TEN,'') AS HO_TEN, NVL2(DATA.GIOI_TINH,DATA.GIOI_TINH,0) AS GIOI_TINH, NVL2(DATA.NGAY_SINH,DATA.NGAY_SINH,null) AS NGAY_SINH," +
                                    " NVL2(DATA.DIA_CHI,DATA.DIA_CHI,'') AS DIA_CHI, NVL2(DATA.VAT_TU_ID,DATA.VAT_TU_ID,0) AS VAT_TU_ID, " +
                                    " NVL2(DATA.VACXIN_ID,DATA.VACXIN_ID,0) AS VACXIN_ID, NVL2(DATA.LOAI_VACXIN_SU_DUNG,DATA.LOAI_VACXIN_SU_DUNG,'') AS LOAI_VACXIN_SU_DUNG,"+
                                    " NVL2(DATA.TEN_THUONG_MAI,DATA.TEN_THUONG_MAI,'') AS TEN_THUONG_MAI, NVL2(DATA.SO_LO,DATA.SO_LO,'') AS SO_LO, NVL2(DATA.HAN_DUNG,DATA.HAN_DUNG,null) AS HAN_DUNG," +
                                    "  NVL2(DATA.NHA_SAN_XUAT,DATA.NHA_SAN_XUAT,'') AS NHA_SAN_XUAT, " +
                                    " NVL2(DATA.NHA_CUNG_CAP,DATA.NHA_CUNG_CAP,'') AS NHA_CUNG_CAP, NVL2(DATA.TEN_CO_SO_TIEM,DATA.TEN_CO_SO_TIEM,'') AS TEN_CO_SO_TIEM," +
                                    " NVL2(DATA.NGAY_TIEM,DATA.NGAY_TIEM,null) AS NGAY_TIEM, ' ' AS GHI_CHU, " +
                                    " NVL2(DATA.VI_TRI_TIEM,DATA.VI_TRI_TIEM,0) AS VI_TRI_TIEM, NVL2(DATA.TRIEU_CHUNG,DATA.TRIEU_CHUNG,'') AS TRIEU_CHUNG, " +
                                    "  NVL2(DATA.XU_TRI,DATA.XU_TRI,'') AS XU_TRI, NVL2(DATA.KET_QUA,DATA.KET_QUA,0) AS KET_QUA, NVL2(DATA.NGUYEN_NHAN,DATA.NGUYEN_NHAN,'') AS NGUYEN_NHAN," +
                                    "  NVL2(DATA.MO_TA_TINH_TRANG,DATA.MO_TA_TINH_TRANG,'') AS MO_TA_TINH_TRANG, " +
                                    "  (SELECT vt.TCMR FROM VAT_TU vt WHERE vt.VAT_TU_ID =  DATA.VAT_TU_ID AND vt.IS_ACTIVE = 0) AS TCMR " +
                                    "FROM ( SELECT dt.DOI_TUONG_2_ID AS DOI_TUONG_ID, dt.HO_TEN AS HO_TEN, dt.GIOI_TINH AS GIOI_TINH, dt.NGAY_SINH AS NGAY_SINH,  " +
                                    "dt.DIA_CHI_DANG_KY AS DIA_CHI, vx.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID, vx.KHANG_NGUYEN AS LOAI_VACXIN_SU_DUNG,  " +
                                    "vx.TEN_THUONG_MAI AS TEN_THUONG_MAI, lst.LO_VACXIN AS SO_LO, CS.TENCOSO AS TEN_CO_SO_TIEM, " +
                                    " kho.HAN_DUNG AS HAN_DUNG, nsx.TEN_NHA_SAN_XUAT AS NHA_SAN_XUAT, ncc.TEN_NHA_CUNG_CAP AS NHA_CUNG_CAP,  " +
                                    " lst.NGAY_TIEM AS NGAY_TIEM, lst.VI_TRI_TIEM AS VI_TRI_TIEM, " +
                                    " LISTAGG(TO_CHAR(CASE lspu.phan_ung_id WHEN 14 THEN CAST(lspu.PHAN_UNG_KHAC AS VARCHAR(200)) " +
                                    "  ELSE CAST(pu.MO_TA AS VARCHAR(200)) END ), ', ') " +
                                    "WITHIN GROUP ( ORDER BY lspu.phan_ung_id) AS TRIEU_CHUNG, " +
                                    " xutri.CACH_XU_TRI AS XU_TRI, xutri.TINH_TRANG AS KET_QUA, xutri.KET_LUAN AS NGUYEN_NHAN, xutri.MO_TA_TINH_TRANG as MO_TA_TINH_TRANG, " +
                                    " t.TENTINH AS TEN_TINH, h.TENHUYEN AS TEN_HUYEN, x.TENXA AS TEN_XA, ta.TEN_THON_AP AS TEN_THON_AP " +
                                    " FROM DOI_TUONG_2 dt left join THON_AP ta on dt.THON_AP_DANG_KY_ID = ta.THON_AP_ID,  " +
                                    " LICH_SU_PHAN_UNG_SAU_TIEM lspu, THEO_DOI_SAU_TIEM tdst, PHAN_UNG_SAU_TIEM pu, " +
                                    " VACXIN_2 vx, COSOTIEMCHUNG CS, XU_TRI_SAU_TIEM xutri, TINH t, HUYEN h, XA x, LICH_SU_TIEM_2 lst " +
                                    "  LEFT JOIN KHO_CHI_TIET kho ON lst.VAT_TU_VACXIN_ID=kho.KHO_CHI_TIET_ID "+
                                    "  LEFT JOIN NHA_CUNG_CAP ncc ON kho.NHA_CUNG_CAP_ID=ncc.NHA_CUNG_CAP_ID "+
                                    "  LEFT JOIN NHA_SAN_XUAT nsx ON kho.NHA_SAN_XUAT_ID=nsx.NHA_SAN_XUAT_ID " +
                                    " WHERE lst.CO_SO_ID = :pCO_SO_ID " +
                                    " AND dt.IS_ACTIVE="
                                    + 0 + "  AND lspu.IS_ACTIVE=" + 0 + "  AND xutri.IS_ACTIVE=" + 0 + "  AND lst.IS_ACTIVE=" + 0 +
                                    " AND dt.TINH_DANG_KY_ID=t.TINH_ID  AND dt.HUYEN_DANG_KY_ID=h.HUYEN_ID AND dt.XA_DANG_KY_ID=x.XA_ID " +
                                    "AND lst.TRANG_THAI_MUI_TIEM=2  AND tdst.IS_ACTIVE=" + 0 + "  AND pu.PHAN_UNG_CHA_ID=3 " +
                                    " AND lspu.THEO_DOI_SAU_TIEM_ID=tdst.THEO_DOI_SAU_TIEM_ID AND lspu.PHAN_UNG_ID=pu.PHAN_UNG_SAU_TIEM_ID AND  " +
                                    " tdst.DOI_TUONG_ID=dt.DOI_TUONG_2_ID AND lspu.NGAY_PHAN_UNG IS NOT NULL " +
                                    " AND pu.PHAN_UNG_CHA_ID IS NOT NULL AND   "+
                                    " (TRUNC(lspu.NGAY_PHAN_UNG) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) " +
                                    "  AND lst.DOI_TUONG_ID=tdst.DOI_TUONG_ID AND lst.KE_HOACH_TIEM_ID=tdst.KE_HOACH_TIEM_ID AND lst.VACXIN_ID=vx.VACXIN_ID " +
                                    " AND lst.CO_SO_ID= CS.COSO_ID  AND xutri.THEO_DOI_SAU_TIEM_ID=tdst.THEO_DOI_SAU_TIEM_ID "+
                                    " group by dt.DOI_TUONG_2_ID, dt.HO_TEN, dt.GIOI_TINH, dt.NGAY_SINH, " +
                                    "dt.DIA_CHI_DANG_KY, vx.VAT_TU_ID, vx.VACXIN_ID, vx.KHANG_NGUYEN, vx.TEN_THUONG_MAI, " +
                                    " lst.LO_VACXIN, CS.TENCOSO, " +
                                    " kho.HAN_DUNG, nsx.TEN_NHA_SAN_XUAT, ncc.TEN_NHA_CUNG_CAP, " +
                                    " lst.NGAY_TIEM, lst.VI_TRI_TIEM, xutri.CACH_XU_TRI, xutri.TINH_TRANG, xutri.KET_LUAN, " +
                                    " xutri.MO_TA_TINH_TRANG, t.TENTINH, h.TENHUYEN, x.TENXA, ta.TEN_THON_AP) DATA "
                                    ;

            // Parameters follow the order of the placeholders in the text: facility, then the two
            // dates.
            var objParams = new List<OracleParameter>();

            objParams.Add(new OracleParameter("pCO_SO_ID", SearchParam.CO_SO_ID));


            objParams.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            objParams.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

            // XU_TRI_SAU_TIEM and the province, district and commune tables are inner joins, so a
            // reaction without a treatment record or a full registered address is dropped. THON_AP
            // is left-joined, so a missing hamlet keeps the row.
            var listResult = this.context.Database.SqlQuery<BaoCaoTaiBienNang>(sql, objParams.ToArray()).ToList();

            // The TCMR comparison runs in memory on the already loaded rows, as in the PL08
            // report.
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                return listResult.Where(r => r.TCMR == SearchParam.LOAI_VAC_XIN).ToList();
            }

            // When no vaccine-type filter is set, the query runs a second time with the same
            // parameters, and that fresh result is returned instead of listResult.
            return this.context.Database.SqlQuery<BaoCaoTaiBienNang>(sql, objParams.ToArray()).ToList();
        }
    }
}
