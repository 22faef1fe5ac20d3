/*
 * Builds and runs one Oracle report query that returns one row per active TCMR item whose
 * LOAI_VAT_TU_ID is 1, 3 or 4. For each item it sums a single transaction measure over the
 * facilities chosen by the search level, leaving out facility CO_SO_ID_SEARCH. The `type` argument
 * picks that measure. The SQL fragment for each type puts the measure in its own column and
 * zero-fills the other measure columns, so every variant maps onto the same result type. Rows come
 * back in STT_TCMR order. Any exception yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Business;
using Oracle.ManagedDataAccess.Client;
using Model;
using Dapper;
using System.Data.Entity;
using System.Data.OleDb;
using System.Data.SqlClient;
using Business.CommonBusiness;
using Z.EntityFramework.Plus;
using Payment.Utility;
using System.Net.Mail;
using Nest;

using Hl7.Fhir.Model;
using Hl7.Fhir.Rest;
using Hl7.Fhir.Serialization;


namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Builds the SQL in three parts: an item list, a per-item aggregate chosen by `type`, and
        /// filters chosen by SearchParam.CAP_ID. It then binds only the placeholders that the
        /// chosen parts contain and maps the rows by column name.
        /// </summary>
        public List<TinhHinhSuDungVacxinDungCuTiemChung> BaoCaoTinhHinhSuDungVacxinDungCuTCMRTai_AllTuyenDuoi_TheoVatTu(BaoCaoSearchBO SearchParam, string type, decimal CO_SO_ID_SEARCH)
        {
            try
            {
                string cmdText = string.Empty;

                // NVL2(x,x,0) returns x when x is not null and 0 otherwise. Items with no matching
                // DATA row therefore show zero counts, while the two HanDung columns stay null.
                cmdText = @"SELECT AllVXVT.LoaiVacXinVatTu AS LoaiVacXinVatTu, AllVXVT.VAT_TU_ID, "
                + "  0 AS VACXIN_ID, 0 AS SoDoiTuongDuocTiem, "
                + " 0 AS HeSoSuDung , 0 AS HienConSuDungTrongMayThang, 0 AS SoTonCuTaiKhoDonVi , 0 AS SoTonCuTaiTuyenDuoi , 0 AS SoHienConTaiKhoDonVi , "
                + " 0 AS SoHienConTaiTuyenDuoi, NVL2(AllVXVT.STT_TCMR,AllVXVT.STT_TCMR,0) AS STT_TCMR, "
                + " NVL2(AllVXVT.LOAI_VAT_TU,AllVXVT.LOAI_VAT_TU,0) AS LOAI_VAT_TU,"

                 + "NVL2(DATA.SoMoiNhap,DATA.SoMoiNhap,0) AS SoMoiNhap,"
                 + "NVL2(DATA.SoCapPhat,DATA.SoCapPhat,0) AS SoCapPhat,"
                 + "NVL2(DATA.SoSuDung,DATA.SoSuDung,0) AS SoSuDung,"
                 + "NVL2(DATA.SoHuyTaiKhoDonVi,DATA.SoHuyTaiKhoDonVi,0) AS SoHuyTaiKhoDonVi,"
                 + "NVL2(DATA.SoHuyTaiTuyenDuoi,DATA.SoHuyTaiTuyenDuoi,0) AS SoHuyTaiTuyenDuoi,"
                 + "NVL2(DATA.SoHienConTaiKhoDonVi,DATA.SoHienConTaiKhoDonVi,0) AS SoHienConTaiKhoDonVi,"
                 + "NVL2(DATA.HanDungGanNhatTaiKhoDonVi,DATA.HanDungGanNhatTaiKhoDonVi,null) AS HanDungGanNhatTaiKhoDonVi,"
                 + "NVL2(DATA.SoHienConTaiTuyenDuoi,DATA.SoHienConTaiTuyenDuoi,0) AS SoHienConTaiTuyenDuoi,"
                 + "NVL2(DATA.HanDungGanNhatTaiTuyenDuoi,DATA.HanDungGanNhatTaiTuyenDuoi,null) AS HanDungGanNhatTaiTuyenDuoi,"

                 + "NVL2(DATA.SO_NHAP_THANG_TRUOC,DATA.SO_NHAP_THANG_TRUOC,0) AS SO_NHAP_THANG_TRUOC,"
                 + "NVL2(DATA.SO_XUAT_THANG_TRUOC,DATA.SO_XUAT_THANG_TRUOC,0) AS SO_XUAT_THANG_TRUOC,"
                 + "NVL2(DATA.SO_NHAP_HIEN_TAI,DATA.SO_NHAP_HIEN_TAI,0) AS SO_NHAP_HIEN_TAI,"
                 + "NVL2(DATA.SO_XUAT_HIEN_TAI,DATA.SO_XUAT_HIEN_TAI,0) AS SO_XUAT_HIEN_TAI, "
                 + "NVL2(DATA.SO_CAP_PHAT,DATA.SO_CAP_PHAT,0) AS SO_CAP_PHAT "

                + " FROM (SELECT vt.TEN_VAT_TU AS LoaiVacXinVatTu, vt.VAT_TU_ID  AS VAT_TU_ID, "
                + " vt.STT_TCMR AS STT_TCMR,  vt.LOAI_VAT_TU_ID      AS LOAI_VAT_TU"
                + " FROM VAT_TU vt WHERE    vt.TCMR = 1 and (vt.LOAI_VAT_TU_ID =1 or vt.LOAI_VAT_TU_ID =3 or vt.LOAI_VAT_TU_ID =4) AND vt.IS_ACTIVE=" + 0 + "";
                // Closes the item-list subquery, aliased AllVXVT, which holds one row per
                // qualifying VAT_TU row.
                cmdText += ") AllVXVT ";

                // A LEFT JOIN keeps items that have no transactions. DATA is grouped by VAT_TU_ID,
                // so each item joins to at most one row.
                cmdText += " LEFT JOIN (SELECT gdct.VAT_TU_ID AS VAT_TU_ID, ";

                // Receipts of types 1, 2 and 3 dated strictly before TU_NGAY. The start day itself
                // is excluded.
                if (type == "SO_NHAP_THANG_TRUOC")
                {
                    cmdText += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL "
                    + " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_THANG_TRUOC,"
                    + "  NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, "
                    + " 0 AS SoMoiNhap, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " 
                    + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_XUAT_THANG_TRUOC")
                {
                    // Issues of types 4 to 8 dated strictly before TU_NGAY. These are the outgoing
                    // counterpart of the SO_NHAP_THANG_TRUOC measure.
                    cmdText += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL "
                    + " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_THANG_TRUOC,"
                    + "  NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, "
                    + " 0 AS SoMoiNhap, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " 
                    + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_NHAP")
                {
                    // Only types 1 and 2 count here, and BETWEEN includes both TRUNC'd end days.
                    // Example: one item has 100 units of type 1 and 20 of type 3 in the range,
                    // giving SoMoiNhap = 100, whereas SO_NHAP_HIEN_TAI would give 120.
                    cmdText += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2) AND gd.KHO_NHAP IS NOT NULL "
                    + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) "
                    + " THEN gdct.SO_LUONG ELSE 0 END) AS SoMoiNhap, "
                    + "  NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, "
                    + " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " 
                    + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_HUY")
                {
                    // Only type 6 issues in the date range are counted, reported as
                    // SoHuyTaiTuyenDuoi. SoHuyTaiKhoDonVi stays zero.
                    cmdText += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 6 AND gd.KHO_XUAT IS NOT NULL "
                    + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) "
                    + " THEN gdct.SO_LUONG ELSE 0 END) AS SoHuyTaiTuyenDuoi ," 
                    + "  NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, "
                    + " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoMoiNhap, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHienConTaiKhoDonVi, "
                    + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_TIEM")
                {
                    // Only type 5 issues in the date range are counted, reported as SoSuDung.
                    cmdText += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 5 AND gd.KHO_XUAT IS NOT NULL "
                    + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) "
                    + " THEN gdct.SO_LUONG ELSE 0 END) AS SoSuDung, "
                    + "  NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, "
                    + " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, "
                    + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_NHAP_HIEN_TAI")
                {
                    // Cumulative receipts up to and including TOI_NGAY. MIN(HAN_DUNG) is taken
                    // over every joined row of the item, not just those matching the CASE, so it
                    // gives the earliest expiry on any active line.
                    cmdText += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL "
                    + " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_HIEN_TAI, "
                    + "  MIN(gdct.HAN_DUNG) AS HanDungGanNhatTaiTuyenDuoi , NULL AS HanDungGanNhatTaiKhoDonVi, "
                    + " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, "
                    + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_XUAT_HIEN_TAI")
                {
                    // Cumulative issues of types 4 to 8 up to and including TOI_NGAY, with the
                    // same earliest-expiry column as the receipt variant.
                    cmdText += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL "
                    + " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_HIEN_TAI, "
                    + "  MIN(gdct.HAN_DUNG) AS HanDungGanNhatTaiTuyenDuoi , NULL AS HanDungGanNhatTaiKhoDonVi, "
                    + " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, "
                    + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_CAP_PHAT")
                {
                    // Type 4 issues in the range fill SO_CAP_PHAT, while SoCapPhat stays zero. If
                    // `type` matches no branch, the SELECT ends in a trailing comma before FROM,
                    // the query fails, and the catch returns an empty list.
                    cmdText += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 4 AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=kho.KHO_ID "
                    + " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) "
                    + " THEN gdct.SO_LUONG ELSE 0 END) AS SO_CAP_PHAT, "
                    + "  NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, "
                    + " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, "
                    + " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI  ";
                }

                // Inner joins written in the WHERE clause. Active rows have IS_ACTIVE = 0.
                // Transactions with a null date are dropped before any date comparison.
                cmdText += " FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdct, VAT_TU vt,  "
                + " KHO kho, COSOTIEMCHUNG coso "
                + " WHERE gd.IS_ACTIVE=" + 0 + "  AND gdct.IS_ACTIVE=" + 0 + " "
                + " AND gdct.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdct.VAT_TU_ID=vt.VAT_TU_ID AND gd.NGAY_GIAO_DICH IS NOT NULL ";

                // Inbound measures tie the warehouse through KHO_NHAP, so coso is the receiving
                // facility.
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
                {
                    cmdText += " AND gd.KHO_NHAP=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID ";
                }
                else if (type == "SO_XUAT_THANG_TRUOC" || type == "SO_HUY" || type == "SO_TIEM" || type == "SO_XUAT_HIEN_TAI" || type == "SO_CAP_PHAT")
                {
                    // Outbound measures tie the warehouse through KHO_XUAT, so coso is the issuing
                    // facility. For SO_CAP_PHAT this makes the CASE test KHO_XUAT=kho.KHO_ID
                    // always true for joined rows.
                    cmdText += " AND gd.KHO_XUAT=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID ";
                }
                // TO_NUMBER converts SO_LUONG before the check, so negative quantities and
                // transactions with LOAI_GIAO_DICH of 0 or below add nothing.
                cmdText += " AND TO_NUMBER(gdct.SO_LUONG) >= 0 AND gd.LOAI_GIAO_DICH > 0 ";

                // Level 0 applies no area filter and keeps every facility whose HINHTHUC is set. A
                // CAP_ID outside 0 to 4 adds neither the area filter nor the HINHTHUC check.
                if (SearchParam.CAP_ID == 0)
                {
                    cmdText += " AND coso.HINHTHUC IS NOT NULL  ";
                }
                else if (SearchParam.CAP_ID == 1)
                {
                    // Levels 1 to 4 compare a different coso column (VUNG_MIEN_ID, TINH_ID,
                    // HUYEN_ID, XA_ID) with the same :PARENTID placeholder.
                    cmdText += " AND coso.VUNG_MIEN_ID=:PARENTID ";
                    cmdText += " AND coso.HINHTHUC IS NOT NULL  ";
                }
                else if (SearchParam.CAP_ID == 2)
                {
                    cmdText += " AND coso.TINH_ID=:PARENTID ";
                    cmdText += " AND coso.HINHTHUC IS NOT NULL  ";
                }
                else if (SearchParam.CAP_ID == 3)
                {
                    cmdText += " AND coso.HUYEN_ID=:PARENTID ";
                    cmdText += " AND coso.HINHTHUC IS NOT NULL  ";
                }
                else if (SearchParam.CAP_ID == 4)
                {
                    cmdText += " AND coso.XA_ID=:PARENTID ";
                    cmdText += " AND coso.HINHTHUC IS NOT NULL  ";
                }

                // The searched facility is always excluded, so the totals cover only the other
                // facilities in the area.
                cmdText += " AND coso.COSO_ID !=:CO_SO_ID ";

                // Aggregation happens per item inside DATA, and the join back uses DATA's
                // VAT_TU_ID.
                cmdText += "GROUP BY gdct.VAT_TU_ID ) DATA ON DATA.VAT_TU_ID=ALLVXVT.VAT_TU_ID ";
                // STT_TCMR orders the rows. Within the query it is the raw column, before the NVL2
                // substitution.
                cmdText += " ORDER BY AllVXVT.STT_TCMR  ";

                // Parameters are added in the same order as their placeholders appear in the SQL:
                // dates, then PARENTID, then CO_SO_ID.
                var param = new List<OracleParameter>();

                // Only the date placeholders present in the chosen SELECT fragment are bound. The
                // "before" measures use TU_NGAY alone, the range measures use both dates, and the
                // cumulative measures use TOI_NGAY alone.
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
                {
                    param.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                }
                else if (type == "SO_NHAP" || type == "SO_HUY" || type == "SO_TIEM" || type == "SO_CAP_PHAT")
                {
                    param.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                    param.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                }
                else if (type == "SO_NHAP_HIEN_TAI" || type == "SO_XUAT_HIEN_TAI")
                {
                    param.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                }

                // PARENTID is bound for any positive CAP_ID, matching levels 1 to 4 where the
                // placeholder was added. Its value is whatever BuildQueryGetParentId returns for
                // the search.
                if (SearchParam.CAP_ID > 0)
                {
                    param.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
                }

                // CO_SO_ID is bound on every path because the exclusion filter is always present.
                param.Add(new OracleParameter("CO_SO_ID", CO_SO_ID_SEARCH));


                var conn = context.Database.Connection;

                // SqlQuery maps result columns to TinhHinhSuDungVacxinDungCuTiemChung properties
                // by name, which is why every branch emits the same column aliases.
                var lstTinhHinhSDVx = context.Database.SqlQuery<TinhHinhSuDungVacxinDungCuTiemChung>(cmdText, param.ToArray()).ToList();

                return lstTinhHinhSDVx;
            }
            catch (Exception)
            {
                // Any failure, including a failed query for an unknown type, returns an empty list
                // rather than propagating the exception.
                return new List<TinhHinhSuDungVacxinDungCuTiemChung>();
            }
        }
    }
}
