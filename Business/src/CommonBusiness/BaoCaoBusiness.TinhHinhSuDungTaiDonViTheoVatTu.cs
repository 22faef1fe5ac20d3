/*
 * Builds and runs one Oracle report query that lists qualifying materials from VAT_TU and attaches
 * a single transaction total chosen by a type string. An inner query over VAT_TU fixes the row
 * set. A grouped subquery over GIAO_DICH and GIAO_DICH_VAT_TU sums quantities for the warehouse in
 * SearchParam.KHO_ID, and a LEFT JOIN keeps materials that have no matching transactions. The type
 * string drives three later steps: which SUM expression the subquery emits, whether it filters on
 * KHO_NHAP or KHO_XUAT, and which parameters are bound, so those branches must stay consistent.
 * Rows are mapped onto TinhHinhSuDungVacxinDungCuTiemChung through the context's raw SQL query.
 */
using Business.Business;
using DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per material with only the column named by type computed; other measure
        /// columns come back as 0 or NULL. Handled type values are SO_NHAP_THANG_TRUOC,
        /// SO_XUAT_THANG_TRUOC, SO_NHAP, SO_HUY, SO_TIEM, SO_NHAP_HIEN_TAI, SO_XUAT_HIEN_TAI and
        /// SO_CAP_PHAT. Any other value, including null, appends no aggregate and leaves a trailing
        /// comma in the subquery's select list, so the query fails and the catch returns an empty
        /// list.
        /// </summary>
        public List<TinhHinhSuDungVacxinDungCuTiemChung> BaoCaoTinhHinhSuDungVacxinDungCuTCMRTaiDonViTheoVatTu(BaoCaoSearchBO SearchParam, string type)
        {
            try
            {
                string sql = string.Empty;

                // Columns fixed at 0 here are never computed. Name, id, STT_TCMR and LOAI_VAT_TU
                // come from the AllVXVT row set, and NVL2(x, x, 0) yields x when it is not null
                // and 0 otherwise.
                string selectStr = "SELECT AllVXVT.LoaiVacXinVatTu AS LoaiVacXinVatTu, AllVXVT.VAT_TU_ID, 0 AS VACXIN_ID, 0 AS SoDoiTuongDuocTiem, " +
                " 0 AS HeSoSuDung , 0 AS HienConSuDungTrongMayThang, 0 AS SoTonCuTaiKhoDonVi , 0 AS SoTonCuTaiTuyenDuoi , 0 AS SoHienConTaiKhoDonVi, " +
                " 0 AS SoHienConTaiTuyenDuoi, NVL2(AllVXVT.STT_TCMR, AllVXVT.STT_TCMR, 0) AS STT_TCMR, NVL2(AllVXVT.LOAI_VAT_TU, AllVXVT.LOAI_VAT_TU, 0) AS LOAI_VAT_TU, ";

                // Each DATA column falls back to 0, or to NULL for the expiry dates, because the
                // LEFT JOIN leaves DATA null for a material with no matching transactions; for
                // example, a material never moved through the warehouse shows 0 in every count.
                selectStr += "NVL2(DATA.SoMoiNhap, DATA.SoMoiNhap, 0) AS SoMoiNhap,";

                selectStr += "NVL2(DATA.SoCapPhat, DATA.SoCapPhat, 0) AS SoCapPhat,";

                selectStr += "NVL2(DATA.SoSuDung, DATA.SoSuDung, 0) AS SoSuDung,";

                selectStr += "NVL2(DATA.SoHuyTaiKhoDonVi, DATA.SoHuyTaiKhoDonVi, 0) AS SoHuyTaiKhoDonVi,";

                selectStr += "NVL2(DATA.SoHuyTaiTuyenDuoi, DATA.SoHuyTaiTuyenDuoi, 0) AS SoHuyTaiTuyenDuoi,";

                selectStr += "NVL2(DATA.SoHienConTaiKhoDonVi, DATA.SoHienConTaiKhoDonVi, 0) AS SoHienConTaiKhoDonVi,";

                selectStr += "NVL2(DATA.HanDungGanNhatTaiKhoDonVi, DATA.HanDungGanNhatTaiKhoDonVi, NULL) AS HanDungGanNhatTaiKhoDonVi,";

                selectStr += "NVL2(DATA.SoHienConTaiTuyenDuoi, DATA.SoHienConTaiTuyenDuoi, 0) AS SoHienConTaiTuyenDuoi,";

                selectStr += "NVL2(DATA.HanDungGanNhatTaiTuyenDuoi, DATA.HanDungGanNhatTaiTuyenDuoi, NULL) AS HanDungGanNhatTaiTuyenDuoi,";

                selectStr += "NVL2(DATA.SO_NHAP_THANG_TRUOC, DATA.SO_NHAP_THANG_TRUOC, 0) AS SO_NHAP_THANG_TRUOC,";

                selectStr += "NVL2(DATA.SO_XUAT_THANG_TRUOC, DATA.SO_XUAT_THANG_TRUOC, 0) AS SO_XUAT_THANG_TRUOC,";

                selectStr += "NVL2(DATA.SO_NHAP_HIEN_TAI, DATA.SO_NHAP_HIEN_TAI, 0) AS SO_NHAP_HIEN_TAI,";

                selectStr += "NVL2(DATA.SO_XUAT_HIEN_TAI, DATA.SO_XUAT_HIEN_TAI, 0) AS SO_XUAT_HIEN_TAI, ";

                selectStr += "NVL2(DATA.SO_CAP_PHAT, DATA.SO_CAP_PHAT, 0) AS SO_CAP_PHAT ";

                // The row set is every VAT_TU with TCMR = 1, LOAI_VAT_TU_ID 1, 3 or 4 and
                // IS_ACTIVE = 0. It alone decides which rows the report has, whatever the
                // transactions are.
                sql = selectStr + " FROM " +
                " (SELECT vt.TEN_VAT_TU AS LoaiVacXinVatTu, vt.VAT_TU_ID  AS VAT_TU_ID, " +
                " vt.STT_TCMR AS STT_TCMR, " +
                " vt.LOAI_VAT_TU_ID      AS LOAI_VAT_TU"
                + " FROM VAT_TU vt WHERE    vt.TCMR = 1 " +
                " and (vt.LOAI_VAT_TU_ID =1 or vt.LOAI_VAT_TU_ID =3 or vt.LOAI_VAT_TU_ID =4)" +
                " AND vt.IS_ACTIVE=0";

                sql += ") AllVXVT ";

                // Every branch below must alias every DATA column the outer select reads: its
                // computed column plus zeros or NULLs for the rest. Otherwise the outer reference
                // to DATA fails.
                sql += " LEFT JOIN " +
                " (SELECT gdct.VAT_TU_ID AS VAT_TU_ID, ";

                if (type == "SO_NHAP_THANG_TRUOC")
                {
                    // Receipts of transaction types 1, 2 and 3 into the warehouse, dated strictly
                    // before TU_NGAY. TRUNC drops the time of day, so a receipt late on the
                    // previous day counts but one on TU_NGAY itself does not. Example: receipts of
                    // 10 and 5 units before TU_NGAY give SO_NHAP_THANG_TRUOC = 15.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL AND gd.KHO_NHAP=:KHO_ID " +
                 " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_THANG_TRUOC, " +
                 " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                 " 0 AS SoMoiNhap, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                 " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_XUAT_THANG_TRUOC")
                {
                    // Issues of types 4, 5, 6, 7 and 8 out of the warehouse before TU_NGAY, the
                    // outgoing counterpart of the branch above.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=:KHO_ID " +
                    " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_THANG_TRUOC, " +
                    " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                    " 0 AS SoMoiNhap, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                    " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_NHAP")
                {
                    // Only types 1 and 2 count as new receipts here, not the 1, 2, 3 used for the
                    // balances. BETWEEN is inclusive, so transactions dated on both TU_NGAY and
                    // TOI_NGAY are summed.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2) AND gd.KHO_NHAP IS NOT NULL AND gd.KHO_NHAP=:KHO_ID " +
                            " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                            " THEN gdct.SO_LUONG ELSE 0 END) AS SoMoiNhap, " +
                            " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                            " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                            " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_HUY")
                {
                    // Type 6 issues from the warehouse in the range fill SoHuyTaiKhoDonVi.
                    // SoHuyTaiTuyenDuoi stays 0 in every branch.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 6 AND gd.KHO_XUAT IS NOT NULL " +
                            " AND gd.KHO_XUAT=:KHO_ID " +
                            " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                            " THEN gdct.SO_LUONG ELSE 0 END) AS SoHuyTaiKhoDonVi, " +
                            " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                            " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                            " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_TIEM")
                {
                    // Type 5 issues from the warehouse within the inclusive date range fill
                    // SoSuDung.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 5 AND gd.KHO_XUAT IS NOT NULL " +
                    " AND gd.KHO_XUAT=:KHO_ID " +
                            " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                            " THEN gdct.SO_LUONG ELSE 0 END) AS SoSuDung, " +
                            " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                            " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                            " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_NHAP_HIEN_TAI")
                {
                    // Cumulative receipts of types 1, 2 and 3 up to and including TOI_NGAY, with
                    // no lower bound. The scalar subquery gives the earliest HAN_DUNG among
                    // KHO_CHI_TIET lots of this material that still have SO_LUONG > 0, or NULL
                    // when there are none. It may reference gdct.VAT_TU_ID because that is the
                    // GROUP BY column, and it uses its own placeholder KHO_ID_1, bound to the same
                    // warehouse.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL AND gd.KHO_NHAP=:KHO_ID" +
                    " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_HIEN_TAI, " +
                    " (SELECT MIN(kvt.HAN_DUNG) FROM KHO_CHI_TIET kvt WHERE kvt.KHO_ID = :KHO_ID_1 AND kvt.VAT_TU_ID = gdct.VAT_TU_ID AND kvt.SO_LUONG > 0) AS HanDungGanNhatTaiKhoDonVi, " +
                    " NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                    " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                    " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_XUAT_HIEN_TAI")
                {
                    // Cumulative issues of types 4 to 8 up to and including TOI_NGAY, with the
                    // same earliest-expiry subquery as the cumulative receipts branch.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL " +
                    " AND gd.KHO_XUAT=:KHO_ID AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_HIEN_TAI, " +
                    " (SELECT MIN(kvt.HAN_DUNG) FROM KHO_CHI_TIET kvt WHERE kvt.KHO_ID = :KHO_ID_1 AND kvt.VAT_TU_ID = gdct.VAT_TU_ID AND kvt.SO_LUONG > 0) AS HanDungGanNhatTaiKhoDonVi, " +
                    " NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                    " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                    " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_CAP_PHAT  ";
                }
                else if (type == "SO_CAP_PHAT")
                {
                    // Type 4 issues in the range fill SO_CAP_PHAT. The separately named SoCapPhat
                    // column stays 0 in every branch.
                    sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 4 AND gd.KHO_XUAT IS NOT NULL " +
                    " AND gd.KHO_XUAT=:KHO_ID " +
                            " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                            " THEN gdct.SO_LUONG ELSE 0 END) AS SO_CAP_PHAT, " +
                            " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                            " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                            " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC,0 AS SoSuDung, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI  ";
                }

                // Joins each detail row to its transaction and material. Only rows with IS_ACTIVE
                // = 0 on both transaction and detail, a non-null date, LOAI_GIAO_DICH > 0 and a
                // non-negative quantity reach the SUMs.
                sql += " FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdct, VAT_TU vt " +
                " WHERE gd.IS_ACTIVE=0" + "  AND gdct.IS_ACTIVE=0" +
                "  AND gdct.GIAO_DICH_ID = gd.GIAO_DICH_ID " +
                " AND gdct.VAT_TU_ID=vt.VAT_TU_ID " +
                " AND gd.NGAY_GIAO_DICH IS NOT NULL  AND TO_NUMBER(gdct.SO_LUONG) >= 0 AND gd.LOAI_GIAO_DICH > 0 ";

                // Receipt types keep only transactions into the warehouse and all other types keep
                // only transactions out of it, before grouping. Both placeholders are bound to the
                // same SearchParam.KHO_ID that the CASE tests.
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
                {
                    sql += " AND gd.KHO_NHAP=:KHO_NHAP_ID ";
                }
                else
                {
                    sql += " AND gd.KHO_XUAT=:KHO_XUAT_ID ";
                }

                // Grouping by material yields one DATA row per material with at least one
                // surviving transaction. Materials outside the AllVXVT set drop out at the join.
                sql += "GROUP BY gdct.VAT_TU_ID) DATA ON DATA.VAT_TU_ID=ALLVXVT.VAT_TU_ID ";

                sql += " ORDER BY AllVXVT.STT_TCMR ";

                // Parameters are added in the order their placeholders appear in the SQL text:
                // KHO_ID, then the dates and KHO_ID_1 as the branch uses them, then the warehouse
                // filter placeholder. Keep that order when editing either side.
                List<OracleParameter> listPara = new List<OracleParameter>();
                listPara.Add(new OracleParameter("KHO_ID", SearchParam.KHO_ID));
                // Before-period types reference only TU_NGAY. Range types need both bounds, and
                // cumulative types need TOI_NGAY plus KHO_ID_1 for the expiry subquery.
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
                {
                    listPara.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                }
                else if (type == "SO_NHAP" || type == "SO_HUY" || type == "SO_TIEM" || type == "SO_CAP_PHAT")
                {
                    listPara.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                    listPara.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                }
                else if (type == "SO_NHAP_HIEN_TAI" || type == "SO_XUAT_HIEN_TAI")
                {
                    listPara.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                    listPara.Add(new OracleParameter("KHO_ID_1", SearchParam.KHO_ID));
                }

                // Uses the same type grouping as the KHO_NHAP/KHO_XUAT split above, so the bound
                // name matches the placeholder that was emitted.
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
                {
                    listPara.Add(new OracleParameter("KHO_NHAP_ID", SearchParam.KHO_ID));
                }
                else
                {
                    listPara.Add(new OracleParameter("KHO_XUAT_ID", SearchParam.KHO_ID));
                }

                // SqlQuery maps result columns to properties by name. ToList runs the query inside
                // the try, so database errors reach the catch below.
                var hsnh = context.Database.SqlQuery<TinhHinhSuDungVacxinDungCuTiemChung>(sql, listPara.ToArray()).ToList();
                return hsnh;
            }
            catch (Exception)
            {
                // Any failure returns an empty list instead of throwing. A successful run returns
                // one row per qualifying material even when every count is 0, so an empty list
                // means either an error or no qualifying materials.
                return new List<TinhHinhSuDungVacxinDungCuTiemChung>();
            }
        }
    }
}
