/*
 * Builds and runs an Oracle report query that lists every vaccine in VACXIN_2 with TCMR=1 and
 * IS_ACTIVE=0, together with one transaction total for facilities below a chosen administrative
 * level. The type argument picks the total: the query computes that single column and returns zero
 * or null for every other count, so several totals need several calls. Facility scope comes from
 * SearchParam.CAP_ID plus a parent id from BuildQueryGetParentId, and dates come from TU_NGAY and
 * TOI_NGAY. Rows are mapped by column name onto TinhHinhSuDungVacxinDungCuTiemChung through the
 * data context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;
using System.Data.SqlClient;
using DAL;
using Oracle.ManagedDataAccess.Client;
using Hl7.Fhir.Rest;
using Model;
using Hl7.Fhir.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Business.Business;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        #region Báo cáo tình hình sử dụng vắc xin dụng cụ TCMR tại tuyến dưới
        /// <summary>
        /// type should be one of SO_NHAP_THANG_TRUOC, SO_XUAT_THANG_TRUOC, SO_NHAP, SO_HUY,
        /// SO_TIEM, SO_NHAP_HIEN_TAI, SO_XUAT_HIEN_TAI or SO_CAP_PHAT; for any other value no
        /// aggregate column, warehouse join or date parameter is appended.
        /// </summary>
        public List<TinhHinhSuDungVacxinDungCuTiemChung> BaoCaoTinhHinhSuDungVacxinDungCuTCMRTaiTuyenDuoi(BaoCaoSearchBO SearchParam, string type)
        {
            // Any exception while building or running the query ends in the catch below, which
            // returns an empty list, so a query error looks the same as a report with no data.
            try
            {
                #region CÚ PHÁP QUERY
                // Outer select: one row per vaccine from AllVXVT; columns the query never computes
                // are emitted as constant 0 so every property of the result type still receives a
                // value.
                string sqlQuery = "SELECT AllVXVT.LoaiVacXinVatTu AS LoaiVacXinVatTu, AllVXVT.VAT_TU_ID, AllVXVT.VACXIN_ID AS VACXIN_ID, 0 AS SoDoiTuongDuocTiem, " +
                    " 0 AS HeSoSuDung , 0 AS HienConSuDungTrongMayThang, 0 AS SoTonCuTaiKhoDonVi , 0 AS SoTonCuTaiTuyenDuoi ," +
                    " 0 AS SoHienConTaiKhoDonVi ,  0 AS SoHienConTaiTuyenDuoi, " +
                    " NVL2(AllVXVT.STT_TCMR,AllVXVT.STT_TCMR,0) AS STT_TCMR,  NVL2(AllVXVT.LOAI_VAT_TU,AllVXVT.LOAI_VAT_TU,0) AS LOAI_VAT_TU,";
                // NVL2(x, x, 0) yields x when it is not null and 0 otherwise, so a vaccine with no
                // matching transactions, left unmatched by the LEFT JOIN, reports 0 instead of
                // null.
                sqlQuery += "NVL2(DATA.SoMoiNhap,DATA.SoMoiNhap,0) AS SoMoiNhap,";
                sqlQuery += "NVL2(DATA.SoCapPhat,DATA.SoCapPhat,0) AS SoCapPhat,";
                sqlQuery += "NVL2(DATA.SoSuDung,DATA.SoSuDung,0) AS SoSuDung,";
                sqlQuery += "NVL2(DATA.SoHuyTaiKhoDonVi,DATA.SoHuyTaiKhoDonVi,0) AS SoHuyTaiKhoDonVi,";
                sqlQuery += "NVL2(DATA.SoHuyTaiTuyenDuoi,DATA.SoHuyTaiTuyenDuoi,0) AS SoHuyTaiTuyenDuoi,";
                sqlQuery += "NVL2(DATA.SoHienConTaiKhoDonVi,DATA.SoHienConTaiKhoDonVi,0) AS SoHienConTaiKhoDonVi,";
                // Expiry columns fall back to null rather than 0, since they hold dates.
                sqlQuery += "NVL2(DATA.HanDungGanNhatTaiKhoDonVi,DATA.HanDungGanNhatTaiKhoDonVi,null) AS HanDungGanNhatTaiKhoDonVi,";
                sqlQuery += "NVL2(DATA.SoHienConTaiTuyenDuoi,DATA.SoHienConTaiTuyenDuoi,0) AS SoHienConTaiTuyenDuoi,";
                sqlQuery += "NVL2(DATA.HanDungGanNhatTaiTuyenDuoi,DATA.HanDungGanNhatTaiTuyenDuoi,null) AS HanDungGanNhatTaiTuyenDuoi,";
                sqlQuery += "NVL2(DATA.SO_NHAP_THANG_TRUOC,DATA.SO_NHAP_THANG_TRUOC,0) AS SO_NHAP_THANG_TRUOC,";
                sqlQuery += "NVL2(DATA.SO_XUAT_THANG_TRUOC,DATA.SO_XUAT_THANG_TRUOC,0) AS SO_XUAT_THANG_TRUOC,";
                sqlQuery += "NVL2(DATA.SO_NHAP_HIEN_TAI,DATA.SO_NHAP_HIEN_TAI,0) AS SO_NHAP_HIEN_TAI,";
                sqlQuery += "NVL2(DATA.SO_XUAT_HIEN_TAI,DATA.SO_XUAT_HIEN_TAI,0) AS SO_XUAT_HIEN_TAI, ";
                sqlQuery += "NVL2(DATA.SO_CAP_PHAT,DATA.SO_CAP_PHAT,0) AS SO_CAP_PHAT ";
                // AllVXVT is the full vaccine list, so the report includes vaccines even when no
                // transaction touched them.
                sqlQuery += "FROM (SELECT vx.TEN_VACXIN AS LoaiVacXinVatTu, vx.VAT_TU_ID AS VAT_TU_ID,  vx.VACXIN_ID AS VACXIN_ID, vx.STT_TCMR AS STT_TCMR, vx.LOAI_VAT_TU AS LOAI_VAT_TU ";
                // The (short)0 cast only concatenates the literal 0 into the SQL text; it is not a
                // bind parameter.
                sqlQuery += " FROM VACXIN_2 vx WHERE vx.TCMR=1 AND vx.IS_ACTIVE=" + (short)0 + ") AllVXVT ";
                // DATA aggregates transaction lines per VAT_TU_ID and VACXIN_ID; its column list
                // is finished by exactly one of the type branches below.
                sqlQuery += " LEFT JOIN (SELECT gdct.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID,  ";
                // Stock received before the start date: transaction types 1, 2 and 3 into a
                // receiving warehouse, dated strictly before TU_NGAY, so a TU_NGAY of 01/03 counts
                // up to the end of the last day of February.
                if (type == "SO_NHAP_THANG_TRUOC")
                {
                    sqlQuery += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL " +
                        " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_THANG_TRUOC, " +
                        " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                    " 0 AS SoMoiNhap, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                    " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_XUAT_THANG_TRUOC")
                {
                    // Same window as the previous branch, but for transaction types 4 to 7 leaving
                    // an issuing warehouse.
                    sqlQuery += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7) AND gd.KHO_XUAT IS NOT NULL " +
                        " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_THANG_TRUOC, " +
                    " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                    " 0 AS SoMoiNhap, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                    " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_NHAP")
                {
                    // Receipts inside the period: only types 1 and 2 (type 3 is left out here),
                    // with TRUNC dropping the time so both TU_NGAY and TOI_NGAY count in full.
                    sqlQuery += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2) AND gd.KHO_NHAP IS NOT NULL " +
                        " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                        " THEN gdct.SO_LUONG ELSE 0 END) AS SoMoiNhap, " +
                    " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                    " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                    " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_HUY")
                {
                    // Type 6 issues in the period are reported in the SoHuyTaiTuyenDuoi column.
                    sqlQuery += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 6 AND gd.KHO_XUAT IS NOT NULL " +
                        " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                        " THEN gdct.SO_LUONG ELSE 0 END) AS SoHuyTaiTuyenDuoi ," +
                    " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                    " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoMoiNhap, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHienConTaiKhoDonVi, " +
                    " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_TIEM")
                {
                    // Type 5 issues in the period are reported in the SoSuDung column.
                    sqlQuery += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 5 AND gd.KHO_XUAT IS NOT NULL " +
                        " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                        " THEN gdct.SO_LUONG ELSE 0 END) AS SoSuDung, " +
                    " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                    " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                    " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }

                else if (type == "SO_NHAP_HIEN_TAI")
                {
                    // Cumulative receipts up to and including TOI_NGAY, with no lower bound;
                    // MIN(HAN_DUNG) gives the earliest expiry among the matched lines and is
                    // returned as HanDungGanNhatTaiTuyenDuoi.
                    sqlQuery += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL " +
                        " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_HIEN_TAI, " +
                    " MIN(gdct.HAN_DUNG) AS HanDungGanNhatTaiTuyenDuoi , NULL AS HanDungGanNhatTaiKhoDonVi, " +
                    " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                    " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }

                else if (type == "SO_XUAT_HIEN_TAI")
                {
                    // Cumulative issues of types 4 to 7 up to TOI_NGAY, also returning the
                    // earliest expiry among the matched lines.
                    sqlQuery += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7) AND gd.KHO_XUAT IS NOT NULL " +
                        " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_HIEN_TAI, " +
                    " MIN(gdct.HAN_DUNG) AS HanDungGanNhatTaiTuyenDuoi , NULL AS HanDungGanNhatTaiKhoDonVi, " +
                    " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                    " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_CAP_PHAT ";
                }
                else if (type == "SO_CAP_PHAT")
                {
                    // Like the other issue totals, this one counts the facility's issuing warehouse.
                    sqlQuery += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 4 AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=kho.KHO_ID " +
                        " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                        " THEN gdct.SO_LUONG ELSE 0 END) AS SO_CAP_PHAT, " +
                    " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                    " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                    " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
                }

                // Comma joins: the conditions in the WHERE text below are the only link between
                // these tables, including the warehouse-to-facility link added per type.
                sqlQuery += " FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdct, VAT_TU vt, VACXIN_2 vx, " +
                   " KHO kho, COSOTIEMCHUNG coso ";
                // Only transaction headers and lines with IS_ACTIVE=0 and a set date are counted,
                // restricted to material type 1 linked to a TCMR vaccine and to facilities with
                // PHANLOAI 0.
                sqlQuery += " WHERE gd.IS_ACTIVE=" + (short)0 + "  AND gdct.IS_ACTIVE=" + (short)0 +
                    "  AND gdct.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdct.VAT_TU_ID=vt.VAT_TU_ID AND gd.NGAY_GIAO_DICH IS NOT NULL " +
                    " AND vt.VAT_TU_ID=vx.VAT_TU_ID AND vt.LOAI_VAT_TU_ID=1 " +
                    " AND vx.TCMR=1 " +
                    " AND coso.PHANLOAI = 0 ";
                // Receipt totals attach the facility through the receiving warehouse KHO_NHAP.
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
                {
                    sqlQuery += " AND gd.KHO_NHAP=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID ";
                }
                else if (type == "SO_XUAT_THANG_TRUOC" || type == "SO_HUY" || type == "SO_TIEM" || type == "SO_XUAT_HIEN_TAI" || type == "SO_CAP_PHAT")
                {
                    // Issue totals attach the facility through the issuing warehouse KHO_XUAT.
                    sqlQuery += " AND gd.KHO_XUAT=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID ";
                }

                // TO_NUMBER converts SO_LUONG before the test, so lines with negative quantities
                // are left out.
                sqlQuery += " AND TO_NUMBER(gdct.SO_LUONG) >= 0 AND gd.LOAI_GIAO_DICH > 0 ";
                // CAP_ID 0 covers every facility with HINHTHUC above 0 and binds no parent id.
                if (SearchParam.CAP_ID == 0)
                {
                    sqlQuery += " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 0 ";
                }
                else if (SearchParam.CAP_ID == 1)
                {
                    // Each level n from 1 to 4 filters by its own area column and keeps facilities
                    // whose HINHTHUC is above n; for example CAP_ID 2 with parent 7 keeps
                    // facilities with TINH_ID 7 and HINHTHUC of 3 or more.
                    sqlQuery += " AND coso.VUNG_MIEN_ID=:PARENTID ";
                    sqlQuery += " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 1 ";
                }
                else if (SearchParam.CAP_ID == 2)
                {
                    sqlQuery += " AND coso.TINH_ID=:PARENTID ";
                    sqlQuery += " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 2 ";
                }
                else if (SearchParam.CAP_ID == 3)
                {
                    sqlQuery += " AND coso.HUYEN_ID=:PARENTID ";
                    sqlQuery += " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 3 ";
                }
                else if (SearchParam.CAP_ID == 4)
                {
                    sqlQuery += " AND coso.XA_ID=:PARENTID ";
                    sqlQuery += " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 4 ";
                }

                // Aggregates are joined to the vaccine list on VACXIN_ID only.
                sqlQuery += "GROUP BY gdct.VAT_TU_ID, vx.VACXIN_ID) DATA ON DATA.VACXIN_ID=ALLVXVT.VACXIN_ID ";

                // Rows are sorted by vaccine id.
                sqlQuery += " ORDER BY AllVXVT.VACXIN_ID  ";
                #endregion

                #region OracleParameter
                // Parameters are added in the order their placeholders appear in the SQL text
                // (TU_NGAY, TOI_NGAY, then PARENTID); keep that order when adding placeholders.
                List<OracleParameter> lstParam = new List<OracleParameter>();
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
                {
                    // TO_DATE reads these values with the DD/MM/YYYY mask, so they must be in that
                    // form.
                    lstParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                }
                else if (type == "SO_NHAP" || type == "SO_HUY" || type == "SO_TIEM" || type == "SO_CAP_PHAT")
                {
                    lstParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                    lstParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                }
                else if (type == "SO_NHAP_HIEN_TAI" || type == "SO_XUAT_HIEN_TAI")
                {
                    lstParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                }
                // PARENTID is bound only when CAP_ID is above 0, matching the branches that add
                // the :PARENTID filter.
                if (SearchParam.CAP_ID > 0)
                {
                    // The value returned by BuildQueryGetParentId is bound to :PARENTID.
                    lstParam.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
                }
                #endregion
                // SqlQuery maps result columns to properties by name, which is why each branch
                // aliases every column the result type expects.
                return context.Database.SqlQuery<TinhHinhSuDungVacxinDungCuTiemChung>(sqlQuery, lstParam.ToArray()).ToList();
            }
            catch (Exception)
            {
                // Any failure produces an empty list rather than an exception, so callers cannot
                // tell an error from an empty report.
                return new List<TinhHinhSuDungVacxinDungCuTiemChung>();
            }
        }
        #endregion
    }
}
