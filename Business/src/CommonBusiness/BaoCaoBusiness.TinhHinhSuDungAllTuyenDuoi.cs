/*
 * Builds and runs one Oracle report query that lists every VACXIN_2 row flagged TCMR=1 and
 * attaches a single transaction total, chosen by the type argument, summed over facilities in the
 * searched area other than the given one. The outer select supplies the vaccine list and default
 * zeros, while a grouped subquery over transactions, their item lines, warehouses and facilities
 * computes the chosen measure and is left-joined on VACXIN_ID. The type string drives three
 * matching choices: which SUM column is emitted, whether warehouses are joined on the receiving or
 * the issuing side, and which date parameters are bound. Results are mapped by column alias onto
 * TinhHinhSuDungVacxinDungCuTiemChung.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Bson.Serialization;
using System.Data.SqlClient;
using DAL.Mongo;
using Oracle.ManagedDataAccess.Client;
using Business.Business;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>

    {
        /// <summary>
        /// Returns one row per TCMR vaccine with only the measure named by type filled in.
        /// SearchParam supplies the date range and the area level, and CO_SO_ID_SEARCH names a
        /// facility whose own transactions are left out of the totals.
        /// </summary>
        public List<TinhHinhSuDungVacxinDungCuTiemChung> BaoCaoTinhHinhSuDungVacxinDungCuTCMRTai_AllTuyenDuoi(BaoCaoSearchBO SearchParam, string type, decimal CO_SO_ID_SEARCH)
        {
            // Any exception while building or executing the query yields an empty list, so a
            // caller cannot tell a failure from a report with no rows.
            try
            {
                string Query = string.Empty;

                // Columns such as SoDoiTuongDuocTiem and HeSoSuDung are emitted as constant 0, so
                // this query never computes them.
                Query = "SELECT ";
                Query += " AllVXVT.LoaiVacXinVatTu AS LoaiVacXinVatTu, AllVXVT.VAT_TU_ID, AllVXVT.VACXIN_ID AS VACXIN_ID, 0 AS SoDoiTuongDuocTiem, ";
                Query += " 0 AS HeSoSuDung , 0 AS HienConSuDungTrongMayThang, 0 AS SoTonCuTaiKhoDonVi , 0 AS SoTonCuTaiTuyenDuoi , 0 AS SoHienConTaiKhoDonVi , ";
                // NVL2(x, x, 0) returns x when it is not null and 0 otherwise. A vaccine with no
                // matching transactions gets all-null DATA columns from the left join, so its null
                // SoMoiNhap, for example, comes back as 0.
                Query += " 0 AS SoHienConTaiTuyenDuoi, NVL2(AllVXVT.STT_TCMR,AllVXVT.STT_TCMR,0) AS STT_TCMR, ";
                Query += " NVL2(AllVXVT.LOAI_VAT_TU,AllVXVT.LOAI_VAT_TU,0) AS LOAI_VAT_TU,";
                Query += "NVL2(DATA.SoMoiNhap,DATA.SoMoiNhap,0) AS SoMoiNhap,";
                Query += "NVL2(DATA.SoCapPhat,DATA.SoCapPhat,0) AS SoCapPhat,";
                Query += "NVL2(DATA.SoSuDung,DATA.SoSuDung,0) AS SoSuDung,";
                Query += "NVL2(DATA.SoHuyTaiKhoDonVi,DATA.SoHuyTaiKhoDonVi,0) AS SoHuyTaiKhoDonVi,";
                Query += "NVL2(DATA.SoHuyTaiTuyenDuoi,DATA.SoHuyTaiTuyenDuoi,0) AS SoHuyTaiTuyenDuoi,";
                Query += "NVL2(DATA.SoHienConTaiKhoDonVi,DATA.SoHienConTaiKhoDonVi,0) AS SoHienConTaiKhoDonVi,";
                // The expiry columns fall back to null rather than 0 because they hold dates.
                Query += "NVL2(DATA.HanDungGanNhatTaiKhoDonVi,DATA.HanDungGanNhatTaiKhoDonVi,null) AS HanDungGanNhatTaiKhoDonVi,";
                Query += "NVL2(DATA.SoHienConTaiTuyenDuoi,DATA.SoHienConTaiTuyenDuoi,0) AS SoHienConTaiTuyenDuoi,";
                Query += "NVL2(DATA.HanDungGanNhatTaiTuyenDuoi,DATA.HanDungGanNhatTaiTuyenDuoi,null) AS HanDungGanNhatTaiTuyenDuoi,";
                Query += "NVL2(DATA.SO_NHAP_THANG_TRUOC,DATA.SO_NHAP_THANG_TRUOC,0) AS SO_NHAP_THANG_TRUOC,";
                Query += "NVL2(DATA.SO_XUAT_THANG_TRUOC,DATA.SO_XUAT_THANG_TRUOC,0) AS SO_XUAT_THANG_TRUOC,";
                Query += "NVL2(DATA.SO_NHAP_HIEN_TAI,DATA.SO_NHAP_HIEN_TAI,0) AS SO_NHAP_HIEN_TAI,";
                Query += "NVL2(DATA.SO_XUAT_HIEN_TAI,DATA.SO_XUAT_HIEN_TAI,0) AS SO_XUAT_HIEN_TAI, ";
                Query += "NVL2(DATA.SO_CAP_PHAT,DATA.SO_CAP_PHAT,0) AS SO_CAP_PHAT ";
                Query += "FROM ";
                // This drives the row set: every VACXIN_2 row with TCMR=1 and IS_ACTIVE equal to 0
                // appears, whether or not it has any transactions.
                Query += "(SELECT vx.TEN_VACXIN AS LoaiVacXinVatTu, vx.VAT_TU_ID AS VAT_TU_ID, ";
                Query += " vx.VACXIN_ID AS VACXIN_ID, vx.STT_TCMR AS STT_TCMR, vx.LOAI_VAT_TU AS LOAI_VAT_TU ";
                Query += " FROM VACXIN_2 vx WHERE vx.TCMR=1 AND vx.IS_ACTIVE=" + 0;
                Query += ") AllVXVT ";

                // Each branch below emits one SUM under its own alias and fills the other DATA
                // columns with 0 or NULL, so the subquery exposes the same columns for each listed
                // type and the outer NVL2 list can reference them.
                Query += " LEFT JOIN (SELECT gdct.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID, ";

                if (type=="SO_NHAP_THANG_TRUOC")
                {
                    // Sums receipts of transaction types 1, 2 and 3 dated strictly before TU_NGAY,
                    // with no lower bound, so the result is a running total up to the start of the
                    // range.
                    Query += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL " +
                                             " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_THANG_TRUOC, " +
                                " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +

                                 " 0 AS SoMoiNhap, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                                 " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT " ;
                }
                else if (type == "SO_XUAT_THANG_TRUOC")
                {
                    // Uses the same cut-off as the branch above, but sums issue types 4 to 8 on
                    // the issuing warehouse.
                    Query += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL " +
                                             " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_THANG_TRUOC, " +
                           " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +

                            " 0 AS SoMoiNhap, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                            " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_NHAP")
                {
                    // Only types 1 and 2 count here, unlike the 1, 2, 3 used by the cumulative
                    // receipt sums. For example, in-range lines of 100 (type 1), 50 (type 2) and
                    // 20 (type 3) give SoMoiNhap 150, while SO_NHAP_HIEN_TAI would count 170.
                    // BETWEEN includes both ends of the range.
                    Query += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2) AND gd.KHO_NHAP IS NOT NULL " +
                                        " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                                        " THEN gdct.SO_LUONG ELSE 0 END) AS SoMoiNhap, " +
                             " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +

                             " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                             " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_HUY")
                {
                    // Only type 6 issues inside the range count. The result is reported as
                    // SoHuyTaiTuyenDuoi, and SoHuyTaiKhoDonVi stays 0.
                    Query += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 6 AND gd.KHO_XUAT IS NOT NULL " +
                                             " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                                             " THEN gdct.SO_LUONG ELSE 0 END) AS SoHuyTaiTuyenDuoi ," +
                            " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +

                            " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoMoiNhap, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHienConTaiKhoDonVi, " +
                            " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_TIEM")
                {
                    // Only type 5 issues inside the range count, and the total is reported as
                    // SoSuDung.
                    Query += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 5 AND gd.KHO_XUAT IS NOT NULL " +
                                             " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                                             " THEN gdct.SO_LUONG ELSE 0 END) AS SoSuDung, " +
                            " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +

                            " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                            " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_NHAP_HIEN_TAI")
                {
                    // Sums receipts up to and including TOI_NGAY. MIN(HAN_DUNG) runs over every
                    // joined line in the group, not only the lines the CASE counts, so it gives
                    // the earliest HAN_DUNG seen.
                    Query += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL " +
                                       " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_HIEN_TAI, " +
                                     "  MIN(gdct.HAN_DUNG) AS HanDungGanNhatTaiTuyenDuoi ," +
                                     " NULL AS HanDungGanNhatTaiKhoDonVi, " +

                                    " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                                    " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_XUAT_HIEN_TAI")
                {
                    // Mirrors the branch above for issue types 4 to 8; its MIN also fills
                    // HanDungGanNhatTaiTuyenDuoi.
                    Query += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL " +
                                      " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_HIEN_TAI, " +
                                    "  MIN(gdct.HAN_DUNG) AS HanDungGanNhatTaiTuyenDuoi ," +
                                     " NULL AS HanDungGanNhatTaiKhoDonVi, " +

                                    " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                                    " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_CAP_PHAT")
                {
                    // Allocations are type 4 issues out of the facility's warehouse.
                    Query += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 4 AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=kho.KHO_ID " +
                                             " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                                             " THEN gdct.SO_LUONG ELSE 0 END) AS SO_CAP_PHAT, " +
                            " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +

                            " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                            " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
                }

                // The comma-separated tables are joined by conditions in the WHERE clause. kho and
                // coso are tied in only by the type-specific clause added after it.
                Query += " FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdct, VAT_TU vt, VACXIN_2 vx, " +
                    " KHO kho, COSOTIEMCHUNG coso ";
                // Only transactions and item lines with IS_ACTIVE equal to 0 are summed, and only
                // when the transaction has a date and its item maps to a TCMR vaccine.
                Query += " WHERE gd.IS_ACTIVE=" + 0 +
                        "  AND gdct.IS_ACTIVE=" + 0 +
                        "  AND gdct.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdct.VAT_TU_ID=vt.VAT_TU_ID AND gd.NGAY_GIAO_DICH IS NOT NULL " +
                        " AND vt.VAT_TU_ID=vx.VAT_TU_ID " +
                        " AND vx.TCMR=1 ";

                // Receipt types match the warehouse on KHO_NHAP and issue types match it on
                // KHO_XUAT, so each total is credited to the facility that owns the warehouse on
                // that side of the transaction.
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
                {
                    Query += " AND gd.KHO_NHAP=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID ";
                }
                else if (type == "SO_XUAT_THANG_TRUOC" || type == "SO_HUY" || type == "SO_TIEM" || type == "SO_XUAT_HIEN_TAI" || type == "SO_CAP_PHAT")
                {
                    Query += " AND gd.KHO_XUAT=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID ";
                }

                // Excludes lines whose quantity converts to a negative number and transactions
                // whose LOAI_GIAO_DICH is 0 or less.
                Query += " AND TO_NUMBER(gdct.SO_LUONG) >= 0 AND gd.LOAI_GIAO_DICH > 0 ";

                #region Search
                // CAP_ID picks the area level. 0 applies no area filter, while 1 to 4 compare the
                // facility's VUNG_MIEN_ID, TINH_ID, HUYEN_ID or XA_ID with PARENTID. Each listed
                // level also requires HINHTHUC to be set.
                switch (SearchParam.CAP_ID)
                {
                    case 0:
                        Query += " AND coso.HINHTHUC IS NOT NULL  ";
                        break;
                    case 1:
                        Query += " AND coso.VUNG_MIEN_ID=:PARENTID ";
                        Query += " AND coso.HINHTHUC IS NOT NULL  ";
                        break;
                    case 2:
                        Query += " AND coso.TINH_ID=:PARENTID ";
                        Query += " AND coso.HINHTHUC IS NOT NULL  ";
                        break;
                    case 3:
                        Query += " AND coso.HUYEN_ID=:PARENTID ";
                        Query += " AND coso.HINHTHUC IS NOT NULL  ";
                        break;
                    case 4:
                        Query += " AND coso.XA_ID=:PARENTID ";
                        Query += " AND coso.HINHTHUC IS NOT NULL  ";
                        break;
                }

                // Excludes the facility passed as CO_SO_ID_SEARCH, so the totals cover only the
                // other facilities that match.
                Query += " AND coso.COSO_ID !=:CO_SO_ID ";
                #endregion
                // The subquery groups by item and vaccine, then joins back on VACXIN_ID only.
                Query += "GROUP BY gdct.VAT_TU_ID, vx.VACXIN_ID) DATA ON DATA.VACXIN_ID=ALLVXVT.VACXIN_ID ";
                // Sorting uses the raw STT_TCMR, not its null-to-0 replacement, so rows without
                // STT_TCMR follow Oracle's default ascending null placement, which is last.
                Query += " ORDER BY AllVXVT.STT_TCMR  ";

                // Parameters are added in the order their placeholders first appear in the SQL
                // (TU_NGAY, TOI_NGAY, PARENTID, CO_SO_ID), so names and positions line up. Only
                // the placeholders the chosen type emits are bound.
                List<OracleParameter> parameters1 = new List<OracleParameter>();
                #region Add parameter
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
                {
                    // These two types use only the TU_NGAY cut-off.
                    parameters1.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                }
                else if (type == "SO_NHAP" || type == "SO_HUY" || type == "SO_TIEM" || type == "SO_CAP_PHAT")
                {
                    parameters1.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                    parameters1.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                }
                else if (type == "SO_NHAP_HIEN_TAI" || type == "SO_XUAT_HIEN_TAI")
                {
                    // The up-to-TOI_NGAY types use only the TOI_NGAY cut-off.
                    parameters1.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                }
                // PARENTID is bound only when CAP_ID is positive, matching the levels that add the
                // :PARENTID filter. Its value is whatever BuildQueryGetParentId returns.
                if (SearchParam.CAP_ID > 0)
                    parameters1.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));

                // CO_SO_ID is bound for every call because its filter is added unconditionally.
                parameters1.Add(new OracleParameter("CO_SO_ID", CO_SO_ID_SEARCH));
                #endregion

                // SqlQuery maps result columns to properties by name, and ToList executes the
                // query inside the try block, so database errors reach the handler below.
                return context.Database.SqlQuery<TinhHinhSuDungVacxinDungCuTiemChung>(Query, parameters1.ToArray()).ToList();
            }
            catch (Exception)
            {
                return new List<TinhHinhSuDungVacxinDungCuTiemChung>();
            }
        }
    }
}
