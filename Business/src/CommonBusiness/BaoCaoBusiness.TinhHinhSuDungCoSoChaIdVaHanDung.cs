/*
 * Builds Oracle report queries over transactions for items flagged TCMR, using GIAO_DICH headers
 * and their GIAO_DICH_VAT_TU detail rows. The first method returns one row per listed item, in
 * STT_TCMR order. Only one measure, chosen by `type`, is filled; it is summed over the warehouses
 * of facilities whose COSO_ID_CHA is the given id, and every other measure is 0 or null. The two
 * DateTime? methods take one warehouse and one item and return the earliest HAN_DUNG among lots
 * whose receipts minus issues up to TOI_NGAY are still positive. All three run raw SQL through
 * context.Database.SqlQuery with bind parameters and turn any exception into an empty or null
 * result.
 */
using Business.Business;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per item from the outer VAT_TU list, left-joined to at most one
        /// aggregated DATA row, so items with no matching transaction still appear with zeros. The
        /// type string decides which measure the subquery sums and whether KHO_NHAP or KHO_XUAT
        /// ties a transaction to a warehouse. It also decides which date parameters are bound. The
        /// seven values tested below each complete the subquery's column list; for any other value
        /// no measure column follows the trailing comma, execution fails and the catch returns an
        /// empty list.
        /// </summary>
        public List<TinhHinhSuDungVacxinDungCuTiemChung> BaoCaoTinhHinhSuDungVacxinDungCuTCMRTai_AllTuyenDuoiCoSoChaId_TheoVatTu(BaoCaoSearchBO SearchParam, string type, decimal CO_SO_ID_SEARCH)
        {
            try
            {
                String sql = String.Empty;

                // VACXIN_ID is the constant 0 because rows are keyed by VAT_TU_ID only. NVL2(x, x,
                // 0) yields x when x is not null and 0 otherwise. This matters for items the LEFT
                // JOIN leaves unmatched: such an item gets SoMoiNhap = 0 rather than null.
                sql += "SELECT AllVXVT.LoaiVacXinVatTu AS LoaiVacXinVatTu, AllVXVT.VAT_TU_ID,  0 AS VACXIN_ID, 0 AS SoDoiTuongDuocTiem,  0 AS HeSoSuDung , 0 AS HienConSuDungTrongMayThang, 0 AS SoTonCuTaiKhoDonVi , 0 AS SoTonCuTaiTuyenDuoi , 0 AS SoHienConTaiKhoDonVi ,  0 AS SoHienConTaiTuyenDuoi, NVL2(AllVXVT.STT_TCMR,AllVXVT.STT_TCMR,0) AS STT_TCMR,  NVL2(AllVXVT.LOAI_VAT_TU,AllVXVT.LOAI_VAT_TU,0) AS LOAI_VAT_TU,";
                sql += "NVL2(DATA.SoMoiNhap,DATA.SoMoiNhap,0) AS SoMoiNhap,";
                sql += "NVL2(DATA.SoCapPhat,DATA.SoCapPhat,0) AS SoCapPhat,";
                sql += "NVL2(DATA.SoSuDung,DATA.SoSuDung,0) AS SoSuDung,";
                sql += "NVL2(DATA.SoHuyTaiKhoDonVi,DATA.SoHuyTaiKhoDonVi,0) AS SoHuyTaiKhoDonVi,";
                sql += "NVL2(DATA.SoHuyTaiTuyenDuoi,DATA.SoHuyTaiTuyenDuoi,0) AS SoHuyTaiTuyenDuoi,";
                sql += "NVL2(DATA.SoHienConTaiKhoDonVi,DATA.SoHienConTaiKhoDonVi,0) AS SoHienConTaiKhoDonVi,";
                // Both NVL2 outcomes here are DATA's value or null, so the expiry columns pass
                // DATA's value through unchanged.
                sql += "NVL2(DATA.HanDungGanNhatTaiKhoDonVi,DATA.HanDungGanNhatTaiKhoDonVi,null) AS HanDungGanNhatTaiKhoDonVi,";
                sql += "NVL2(DATA.SoHienConTaiTuyenDuoi,DATA.SoHienConTaiTuyenDuoi,0) AS SoHienConTaiTuyenDuoi,";
                sql += "NVL2(DATA.HanDungGanNhatTaiTuyenDuoi,DATA.HanDungGanNhatTaiTuyenDuoi,null) AS HanDungGanNhatTaiTuyenDuoi,";
                sql += "NVL2(DATA.SO_NHAP_THANG_TRUOC,DATA.SO_NHAP_THANG_TRUOC,0) AS SO_NHAP_THANG_TRUOC,";
                sql += "NVL2(DATA.SO_XUAT_THANG_TRUOC,DATA.SO_XUAT_THANG_TRUOC,0) AS SO_XUAT_THANG_TRUOC,";
                sql += "NVL2(DATA.SO_NHAP_HIEN_TAI,DATA.SO_NHAP_HIEN_TAI,0) AS SO_NHAP_HIEN_TAI,";
                sql += "NVL2(DATA.SO_XUAT_HIEN_TAI,DATA.SO_XUAT_HIEN_TAI,0) AS SO_XUAT_HIEN_TAI, ";
                sql += "NVL2(DATA.SO_CAP_PHAT,DATA.SO_CAP_PHAT,0) AS SO_CAP_PHAT ";
                // AllVXVT is the fixed item list: TCMR = 1, LOAI_VAT_TU_ID 1, 3 or 4, and
                // IS_ACTIVE = 0. It alone decides which rows come back and supplies the sort key.
                sql += " FROM (SELECT vt.TEN_VAT_TU AS LoaiVacXinVatTu, vt.VAT_TU_ID  AS VAT_TU_ID,  vt.STT_TCMR AS STT_TCMR,  vt.LOAI_VAT_TU_ID      AS LOAI_VAT_TU";
                sql += " FROM VAT_TU vt WHERE    vt.TCMR = " + 1 + " and (vt.LOAI_VAT_TU_ID =1 or vt.LOAI_VAT_TU_ID =3 or vt.LOAI_VAT_TU_ID =4) AND vt.IS_ACTIVE=" + (short)0;
                sql += ") AllVXVT ";

                // Every branch below must alias the full set of DATA columns, because the outer
                // SELECT references each DATA column by name whatever the type is. The chosen
                // measure is a SUM(CASE ...), and the rest are fixed 0 or NULL placeholders. A new
                // measure needs its alias added to every branch.
                sql += " LEFT JOIN (SELECT gdct.VAT_TU_ID AS VAT_TU_ID, ";
                if (type == "SO_NHAP_THANG_TRUOC")
                {
                    // Cumulative receipts of transaction types 1, 2 and 3 into a warehouse, dated
                    // strictly before TU_NGAY. This covers everything up to the day before the
                    // period starts.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL "
                    + " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_THANG_TRUOC, "
                    + " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, "
                    + " 0 AS SoMoiNhap, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, "
                    + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";

                }
                else if (type == "SO_XUAT_THANG_TRUOC")
                {
                    // Same cut-off as the receipt case, applied to issues of types 4 to 8 out of a
                    // warehouse dated before TU_NGAY.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL "
                    + " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_THANG_TRUOC, "
                    + " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, "
                    + " 0 AS SoMoiNhap, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, "
                    + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_NHAP")
                {
					// New receipts in the period count only types 1 and 2, while the cumulative
					// receipt measures also include 3. BETWEEN is inclusive and TRUNC drops the
					// time of day, so a transaction late on TOI_NGAY still counts.
					sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2) AND gd.KHO_NHAP IS NOT NULL "
                        + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) "
                        + " THEN gdct.SO_LUONG ELSE 0 END) AS SoMoiNhap, "

                    + " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, "
                    + " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, "
                    + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_HUY")
                {
                    // Type 6 issues in the period are summed into SoHuyTaiTuyenDuoi;
                    // SoHuyTaiKhoDonVi stays 0 in this query.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 6 AND gd.KHO_XUAT IS NOT NULL "
                        + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) "
                        + " THEN gdct.SO_LUONG ELSE 0 END) AS SoHuyTaiTuyenDuoi , "
                        + " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, "
                        + " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoMoiNhap, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHienConTaiKhoDonVi, "
                        + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }

                else if (type == "SO_TIEM")
                {
                    // Type 5 issues in the period are summed into SoSuDung.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 5 AND gd.KHO_XUAT IS NOT NULL "
                        + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) "
                        + " THEN gdct.SO_LUONG ELSE 0 END) AS SoSuDung, "
                        + " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, "
                        + " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, "
                        + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";

                }
                else if (type == "SO_NHAP_HIEN_TAI")
                {
					// Receipts up to and including TOI_NGAY. MIN(gdct.HAN_DUNG) sits outside the
					// CASE, so it is the earliest HAN_DUNG across all grouped detail rows of the
					// item, whatever their transaction type or date. That value goes into
					// HanDungGanNhatTaiTuyenDuoi.
					sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL "
                    + " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_HIEN_TAI,  "
                    + " MIN(gdct.HAN_DUNG) AS HanDungGanNhatTaiTuyenDuoi , NULL AS HanDungGanNhatTaiKhoDonVi, "
                    + " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, "
                    + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_XUAT_HIEN_TAI")
                {
                    // Issues up to and including TOI_NGAY. The MIN expiry here is taken over rows
                    // linked through KHO_XUAT, so it can differ from the one the receipt branch
                    // produces.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL "
                    + " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_HIEN_TAI, "
                    + "  MIN(gdct.HAN_DUNG) AS HanDungGanNhatTaiTuyenDuoi , NULL AS HanDungGanNhatTaiKhoDonVi, "
                    + " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, "
                    + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_CAP_PHAT")
                {
                    // Only type 4 issues out of the facility's warehouse within the period are counted.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 4 AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=kho.KHO_ID "
                    + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) "
                    + " THEN gdct.SO_LUONG ELSE 0 END) AS SO_CAP_PHAT, "
                    + " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, "
                    + " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, "
                    + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI  ";
                }

                // Comma joins: every join condition, including the type-dependent warehouse link,
                // is added to the WHERE clause that follows.
                sql += " FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdct, VAT_TU vt,  "
                + " KHO kho, COSOTIEMCHUNG coso ";
                // (short)0 concatenates as the literal 0, so only headers and detail rows with
                // IS_ACTIVE = 0 are counted.
                sql += " WHERE gd.IS_ACTIVE=" + (short)0
                + "  AND gdct.IS_ACTIVE=" + (short)0
                + "  AND gdct.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdct.VAT_TU_ID=vt.VAT_TU_ID AND gd.NGAY_GIAO_DICH IS NOT NULL ";

                // Receipt measures attribute a transaction to the warehouse in KHO_NHAP and issue
                // measures to the one in KHO_XUAT. From that warehouse, CO_SO_QUAN_LY leads to the
                // facility row filtered below.
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
                {
                    sql += " AND gd.KHO_NHAP=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID ";
                }
                else if (type == "SO_XUAT_THANG_TRUOC" || type == "SO_HUY" || type == "SO_TIEM" || type == "SO_XUAT_HIEN_TAI" || type == "SO_CAP_PHAT")
                {
                    sql += " AND gd.KHO_XUAT=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID ";
                }

                // Detail rows with negative quantity and transactions with LOAI_GIAO_DICH of 0 or
                // less are excluded from every measure.
                sql += " AND TO_NUMBER(gdct.SO_LUONG) >= 0 AND gd.LOAI_GIAO_DICH > 0 ";
                sql += " AND coso.HINHTHUC IS NOT NULL  ";
                // Only facilities whose COSO_ID_CHA equals the bound id are included; the
                // comparison spans exactly one level of the hierarchy.
                sql += " AND coso.COSO_ID_CHA   =:CO_SO_ID ";
                // Grouping by item gives at most one DATA row per VAT_TU_ID, so the LEFT JOIN
                // never duplicates outer rows.
                sql += " GROUP BY gdct.VAT_TU_ID ) DATA ON DATA.VAT_TU_ID=ALLVXVT.VAT_TU_ID ";
                sql += " ORDER BY AllVXVT.STT_TCMR  ";

                // Parameters are added in the order their placeholders appear in the SQL: TU_NGAY,
                // then TOI_NGAY, then CO_SO_ID. Each placeholder occurs once, so the list fits
                // both by-name and by-position binding. Each branch must bind exactly the dates
                // its SQL branch references.
                List<OracleParameter> param = new List<OracleParameter>();

                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
                {
                    // Before-period measures reference only the start date.
                    param.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                }
                else if (type == "SO_NHAP" || type == "SO_HUY" || type == "SO_TIEM" || type == "SO_CAP_PHAT")
                {
                    // In-period measures reference both dates.
                    param.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                    param.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                }
                else if (type == "SO_NHAP_HIEN_TAI" || type == "SO_XUAT_HIEN_TAI")
                {
                    // Cumulative-to-date measures reference only the end date.
                    param.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                }
                // Bound for every type, since the parent-facility filter is unconditional.
                param.Add(new OracleParameter("CO_SO_ID", CO_SO_ID_SEARCH));

                var cnn = context.Database.Connection;
                // SqlQuery maps result columns onto TinhHinhSuDungVacxinDungCuTiemChung properties
                // by name, so the SQL aliases must match those property names.
                var result = context.Database.SqlQuery<TinhHinhSuDungVacxinDungCuTiemChung>(sql, param.ToArray()).ToList();
                return result;
            }
            catch (Exception e)
            {
                // Any exception, including a database error, yields an empty list, the same result
                // as a report with no rows.
                return new List<TinhHinhSuDungVacxinDungCuTiemChung>();
            }
        }
        /// <summary>
        /// Returns the earliest expiry among the lots of one item still in stock at warehouse
        /// SearchParam.KHO_ID as of TOI_NGAY. Receipts (types 1 to 3 into the warehouse) and issues
        /// (types 4 to 8 out of it) are summed per VAT_TU_ID, VACXIN_ID, HAN_DUNG, NHA_SAN_XUAT_ID
        /// and SO_LO. Issues are then subtracted from receipts matched on VAT_TU_ID,
        /// NHA_SAN_XUAT_ID and SO_LO. The join to VACXIN_2 with vx.TCMR = 1 means an item without
        /// such a VACXIN_2 row returns null.
        /// </summary>
        public DateTime? GetHanDungGanNhatTaiDonVi(BaoCaoSearchBO SearchParam, int VAT_TU_ID)
        {
            try
            {
                // A lot with no issues gets NVL(..., 0), so its whole receipt counts as remaining.
                // SQL equality is never true for NULL, so a lot whose NHA_SAN_XUAT_ID or SO_LO is
                // null matches no issue row and keeps its full receipts. MIN over no qualifying
                // rows still returns one row holding NULL.
                String sql = @"WITH 
                            SO_NHAP_HIEN_TAI_tbl AS
                              (SELECT gdct.VAT_TU_ID AS VAT_TU_ID,
                                vx.VACXIN_ID         AS VACXIN_ID,
                                SUM(gdct.SO_LUONG)        AS SO_NHAP_HIEN_TAI,
                                gdct.HAN_DUNG        AS HanDungGanNhatTaiKhoDonVi,
                                gdct.NHA_SAN_XUAT_ID,
                                gdct.SO_LO
                              FROM GIAO_DICH gd,
                                GIAO_DICH_VAT_TU gdct,
                                VAT_TU vt,
                                VACXIN_2 vx
                              WHERE gd.IS_ACTIVE            =0
                              AND gdct.IS_ACTIVE            =0
                              AND gdct.GIAO_DICH_ID         = gd.GIAO_DICH_ID
                              AND gdct.VAT_TU_ID            =vt.VAT_TU_ID
                              AND gd.NGAY_GIAO_DICH        IS NOT NULL
                              AND vt.VAT_TU_ID              =vx.VAT_TU_ID                               
                              AND vx.TCMR                   =1
                              AND TO_NUMBER(gdct.SO_LUONG) >= 0
                              AND gd.LOAI_GIAO_DICH     IN (1,2,3)
                              AND gd.KHO_NHAP               =:KHO_NHAP_ID
                              AND gdct.VAT_TU_ID            = :VAT_TU_ID_1
                              AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY_1,'DD/MM/YYYY')
                            GROUP BY gdct.VAT_TU_ID ,vx.VACXIN_ID,gdct.HAN_DUNG, gdct.NHA_SAN_XUAT_ID,gdct.SO_LO
                              ),
                            SO_XUAT_HIEN_TAI_tbl AS(
                               SELECT gdct.VAT_TU_ID AS VAT_TU_ID,
                                  vx.VACXIN_ID         AS VACXIN_ID,
                                  SUM(gdct.SO_LUONG) AS SO_XUAT_HIEN_TAI,
                                  gdct.HAN_DUNG,
                                  gdct.NHA_SAN_XUAT_ID,
                                  gdct.SO_LO
                                FROM GIAO_DICH gd,
                                  GIAO_DICH_VAT_TU gdct,
                                  VAT_TU vt,
                                  VACXIN_2 vx
                                WHERE gd.IS_ACTIVE            =0
                                AND gdct.IS_ACTIVE            =0
                                AND gdct.GIAO_DICH_ID         = gd.GIAO_DICH_ID
                                AND gdct.VAT_TU_ID            =vt.VAT_TU_ID
                                AND gd.NGAY_GIAO_DICH        IS NOT NULL
                                AND vt.VAT_TU_ID              =vx.VAT_TU_ID 
                                AND vx.TCMR                   =1
                                AND TO_NUMBER(gdct.SO_LUONG) >= 0
                                AND gd.LOAI_GIAO_DICH     IN (4,5,6,7,8)
                                AND gd.KHO_XUAT               =:KHO_XUAT_ID
                                AND gdct.VAT_TU_ID = :VAT_TU_ID_2
                                AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY_2,'DD/MM/YYYY')
                                GROUP BY gdct.VAT_TU_ID,vx.VACXIN_ID,gdct.HAN_DUNG,gdct.NHA_SAN_XUAT_ID,gdct.SO_LO
                              ),
                            HAN_DUNG_GAN_NHAT_tbl AS (
                              SELECT NVL(tbl1.SO_NHAP_HIEN_TAI,0) -  NVL(tbl2.SO_XUAT_HIEN_TAI,0) AS SO_HIEN_CON, tbl1.HanDungGanNhatTaiKhoDonVi
                              FROM SO_NHAP_HIEN_TAI_tbl tbl1 LEFT JOIN SO_XUAT_HIEN_TAI_tbl tbl2 
                              ON tbl1.VAT_TU_ID = tbl2.VAT_TU_ID AND tbl1.NHA_SAN_XUAT_ID = tbl2.NHA_SAN_XUAT_ID AND tbl1.SO_LO = tbl2.SO_LO
                            )
                            SELECT MIN(tbl.HanDungGanNhatTaiKhoDonVi) AS HAN_DUNG_GAN_NHAT FROM HAN_DUNG_GAN_NHAT_tbl tbl
                            WHERE tbl.SO_HIEN_CON > 0";

                // Both CTEs need the warehouse, item and date, so each value is bound twice under
                // distinct names, in the order the placeholders appear. KHO_ID serves as both the
                // receiving and the issuing warehouse.
                List<OracleParameter> param = new List<OracleParameter>();
                param.Add(new OracleParameter("KHO_NHAP_ID", SearchParam.KHO_ID));
                param.Add(new OracleParameter("VAT_TU_ID_1", VAT_TU_ID));
                param.Add(new OracleParameter("TOI_NGAY_1", SearchParam.TOI_NGAY));
                param.Add(new OracleParameter("KHO_XUAT_ID", SearchParam.KHO_ID));
                param.Add(new OracleParameter("VAT_TU_ID_2", VAT_TU_ID));
                param.Add(new OracleParameter("TOI_NGAY_2", SearchParam.TOI_NGAY));
                var cnn = context.Database.Connection;
                // The aggregate always yields exactly one row, so FirstOrDefault reads that row's
                // value, which is null when no lot has stock left.
                var result = context.Database.SqlQuery<DateTime?>(sql, param.ToArray()).FirstOrDefault();
                return result;
            }
            catch (Exception)
            {
                // A failure returns null, the same value as when no lot remains in stock.
                return null;
            }

        }

        /// <summary>
        /// Same per-lot balance and earliest-expiry result as GetHanDungGanNhatTaiDonVi, but items
        /// are filtered by VAT_TU.TCMR = 1 directly instead of through VACXIN_2. It therefore also
        /// answers for TCMR items without a VACXIN_2 row. VACXIN_ID is the constant 0 and takes no
        /// part in grouping. Null means either no lot with a positive balance or a failed query.
        /// </summary>
        public DateTime? GetHanDungGanNhatTaiDonViTheoVatTu(BaoCaoSearchBO SearchParam, int VAT_TU_ID)
        {
            try
            {
                // Example: lot A has expiry E1, 40 received and 40 issued; lot B has a later
                // expiry E2, 10 received and nothing issued. The balances are 0 and 10, only B
                // passes SO_HIEN_CON > 0, and E2 is returned even though E1 is earlier.
                String sql = @"WITH   SO_NHAP_HIEN_TAI_tbl AS 
                          (SELECT gdct.VAT_TU_ID    AS VAT_TU_ID,
                              0       AS VACXIN_ID,
                              SUM(gdct.SO_LUONG) AS SO_NHAP_HIEN_TAI,
                              gdct.HAN_DUNG      AS HanDungGanNhatTaiKhoDonVi,
                              gdct.NHA_SAN_XUAT_ID,
                              gdct.SO_LO 
                          FROM GIAO_DICH gd,
                              GIAO_DICH_VAT_TU gdct,
                              VAT_TU vt 
                          WHERE gd.IS_ACTIVE            =0 
                          AND gdct.IS_ACTIVE            =0 
                          AND gdct.GIAO_DICH_ID         = gd.GIAO_DICH_ID 
                          AND gdct.VAT_TU_ID            =vt.VAT_TU_ID 
                          AND gd.NGAY_GIAO_DICH        IS NOT NULL  
                          AND vt.TCMR                   =1 
                          AND TO_NUMBER(gdct.SO_LUONG) >= 0 
                          AND gd.LOAI_GIAO_DICH        IN (1,2,3) 
                          AND gd.KHO_NHAP               =:KHO_NHAP_ID 
                          AND gdct.VAT_TU_ID            = :VAT_TU_ID_1 
                          AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY_1,'DD/MM/YYYY') 
                          GROUP BY gdct.VAT_TU_ID , 
                            gdct.HAN_DUNG,
                            gdct.NHA_SAN_XUAT_ID,
                            gdct.SO_LO 
                          ),
                            SO_XUAT_HIEN_TAI_tbl AS( 
                        SELECT gdct.VAT_TU_ID     AS VAT_TU_ID,
                            0       AS VACXIN_ID,
                            SUM(gdct.SO_LUONG) AS SO_XUAT_HIEN_TAI,
                            gdct.HAN_DUNG,
                            gdct.NHA_SAN_XUAT_ID,
                            gdct.SO_LO 
                        FROM GIAO_DICH gd,
                            GIAO_DICH_VAT_TU gdct,
                            VAT_TU vt 
                        WHERE gd.IS_ACTIVE            =0 
                        AND gdct.IS_ACTIVE            =0 
                        AND gdct.GIAO_DICH_ID         = gd.GIAO_DICH_ID 
                        AND gdct.VAT_TU_ID            =vt.VAT_TU_ID 
                        AND gd.NGAY_GIAO_DICH        IS NOT NULL  
                        AND vt.TCMR                   =1 
                        AND TO_NUMBER(gdct.SO_LUONG) >= 0 
                        AND gd.LOAI_GIAO_DICH        IN (4,5,6,7,8) 
                        AND gd.KHO_XUAT               =:KHO_XUAT_ID 
                        AND gdct.VAT_TU_ID            = :VAT_TU_ID_2 
                        AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY_2,'DD/MM/YYYY') 
                        GROUP BY gdct.VAT_TU_ID, 
                          gdct.HAN_DUNG,
                          gdct.NHA_SAN_XUAT_ID,
                          gdct.SO_LO  ),
                            HAN_DUNG_GAN_NHAT_tbl AS ( 
                        SELECT NVL(tbl1.SO_NHAP_HIEN_TAI,0) - NVL(tbl2.SO_XUAT_HIEN_TAI,0) AS SO_HIEN_CON,
                          tbl1.HanDungGanNhatTaiKhoDonVi 
                        FROM SO_NHAP_HIEN_TAI_tbl tbl1
                        LEFT JOIN SO_XUAT_HIEN_TAI_tbl tbl2  
                        ON tbl1.VAT_TU_ID        = tbl2.VAT_TU_ID
                        AND tbl1.NHA_SAN_XUAT_ID = tbl2.NHA_SAN_XUAT_ID
                        AND tbl1.SO_LO           = tbl2.SO_LO  ) 
                        SELECT MIN(tbl.HanDungGanNhatTaiKhoDonVi) AS HAN_DUNG_GAN_NHAT
                        FROM HAN_DUNG_GAN_NHAT_tbl tbl 
                        WHERE tbl.SO_HIEN_CON > 0";

                // Placeholder order is warehouse, item and date for receipts, then the same three
                // for issues, with KHO_ID used for both warehouse roles.
                List<OracleParameter> param = new List<OracleParameter>();
                param.Add(new OracleParameter("KHO_NHAP_ID", SearchParam.KHO_ID));
                param.Add(new OracleParameter("VAT_TU_ID_1", VAT_TU_ID));
                param.Add(new OracleParameter("TOI_NGAY_1", SearchParam.TOI_NGAY));
                param.Add(new OracleParameter("KHO_XUAT_ID", SearchParam.KHO_ID));
                param.Add(new OracleParameter("VAT_TU_ID_2", VAT_TU_ID));
                param.Add(new OracleParameter("TOI_NGAY_2", SearchParam.TOI_NGAY));
                var cnn = context.Database.Connection;
                // One aggregate row always comes back, so this is null exactly when no lot keeps a
                // positive balance.
                var result = context.Database.SqlQuery<DateTime?>(sql, param.ToArray()).FirstOrDefault();
                return result;
            }
            catch (Exception)
            {
                // Errors collapse to null, indistinguishable from having no stock.
                return null;
            }

        }

    }
}
