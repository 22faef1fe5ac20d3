using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Cryptography;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using Business.Business;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Fills one measure column for facility CO_SO_ID, chosen by type, and returns 0 for every
        /// other measure. type must be one of the seven values tested below. Any other value,
        /// SO_CAP_PHAT included, leaves the select list ending in a comma with no warehouse join,
        /// and the statement fails.
        /// </summary>
        public List<PL07SuDungVacxinBO> BaoCaoPL07SuDungVacxinMoRongTrongDiaBan(BaoCaoSearchBO SearchParam, string type)
        {
            string stringSQL = "SELECT gdct.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID,' ' AS TEN_VACXIN,  vx.KHANG_NGUYEN AS LOAI_VACXIN_SU_DUNG, vx.TEN_VACXIN AS TEN_THUONG_MAI,  nsx.TEN_NHA_SAN_XUAT AS NHA_SAN_XUAT, gdct.SO_LO AS SO_LO, gdct.HAN_DUNG AS HAN_DUNG, gdct.DON_GIA AS DON_GIA,   0 AS TON_THANG_TRUOC, 0 AS LOAI_GIAO_DICH, 0 AS SO_LUONG_GIAO_DICH, 0 AS SO_HIEN_CON, ";

            if (type == "SO_NHAP_THANG_TRUOC")
            {
                // The date test sits inside the CASE rather than in WHERE. Lots whose movements
                // all fall outside the window therefore still come back as rows with a sum of 0.
                // The strict "<" on TRUNC dates counts every receipt before the start day and none
                // on the start day itself.
                stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL " +
                                 " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_THANG_TRUOC, " +
                             " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_NHAP, 0 AS SO_SU_DUNG, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_XUAT_THANG_TRUOC")
            {
                // Issues use codes 4 to 7 on KHO_XUAT, while receipts use 1 to 3 on KHO_NHAP.
                // SO_TIEM (5) and SO_HUY (6) are subsets of this issue range.
                stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7) AND gd.KHO_XUAT IS NOT NULL " +
                                 " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_THANG_TRUOC, " +
                             " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP, 0 AS SO_SU_DUNG, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_NHAP")
            {
                // BETWEEN on TRUNC dates includes both ends, so movements on the TOI_NGAY day
                // count whatever their time. With the strict "<" used for the previous period, a
                // movement never lands in both the previous and the in-period sum.
                stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL " +
                                 " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                                 " THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP, " +
                             " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_HUY")
            {
                stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 6 AND gd.KHO_XUAT IS NOT NULL " +
                                 " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                                 " THEN gdct.SO_LUONG ELSE 0 END) AS SO_HUY, " +
                             " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_TIEM")
            {
                stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 5 AND gd.KHO_XUAT IS NOT NULL " +
                                 " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                                 " THEN gdct.SO_LUONG ELSE 0 END) AS SO_TIEM, " +
                             " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_NHAP_HIEN_TAI")
            {
                // This is a running total up to and including TOI_NGAY with no lower bound. For
                // receipts it equals SO_NHAP_THANG_TRUOC plus SO_NHAP over the same codes and
                // warehouse side.
                stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL " +
                                 " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_HIEN_TAI, " +
                             " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_XUAT_HIEN_TAI")
            {
                stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7) AND gd.KHO_XUAT IS NOT NULL " +
                                 " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_HIEN_TAI, " +
                             " 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI ";
            }

            // These are comma joins. kho and coso are linked to the transaction only by the
            // type-specific block further down, and that block is also the only thing that limits
            // rows to CO_SO_ID. VACXIN_ID 1 is excluded for every type.
            stringSQL += " FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdct, VAT_TU vt, VACXIN_2 vx, VAT_TU_NHA_SAN_XUAT vtnsx, NHA_SAN_XUAT nsx, " +
                         " KHO kho, COSOTIEMCHUNG coso " +
                         " WHERE gd.IS_ACTIVE=" + 0 + "  AND gdct.IS_ACTIVE=" + 0 + " AND vt.IS_ACTIVE = 0 " +
                         " AND vx.IS_ACTIVE = 0 " +
                         " AND vtnsx.IS_ACTIVE = 0 " +
                         " AND nsx.IS_ACTIVE = 0 " +
                         " AND kho.IS_ACTIVE = 0 " +
                         " AND coso.IS_ACTIVE = 0 " +

                         " AND gdct.GIAO_DICH_ID = gd.GIAO_DICH_ID " +
                         " AND gdct.VAT_TU_ID=vt.VAT_TU_ID " +
                         " AND gd.NGAY_GIAO_DICH IS NOT NULL " +
                         " AND vt.VAT_TU_ID=vx.VAT_TU_ID " +
                         " AND vt.LOAI_VAT_TU_ID=1" +
                         " AND vtnsx.VAT_TU_ID=vt.VAT_TU_ID " +
                         " AND vtnsx.NHA_SAN_XUAT_ID=gdct.NHA_SAN_XUAT_ID " +
                         " AND vtnsx.NHA_SAN_XUAT_ID=nsx.NHA_SAN_XUAT_ID " +
                         " AND vx.VACXIN_ID != 1 " +
                         "";

            // Receipts are tied to the facility through KHO_NHAP and issues through KHO_XUAT. A
            // transaction with both set counts as incoming for the facility that owns KHO_NHAP and
            // as outgoing for the one that owns KHO_XUAT.
            if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP"
                || type == "SO_NHAP_HIEN_TAI")
            {
                stringSQL += " AND gd.KHO_NHAP=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID " +
                             " AND coso.COSO_ID =:CO_SO_ID";
            }
            else if (type == "SO_XUAT_THANG_TRUOC" || type == "SO_HUY"
                || type == "SO_TIEM" || type == "SO_XUAT_HIEN_TAI")
            {
                stringSQL += " AND gd.KHO_XUAT=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID " +
                             " AND coso.COSO_ID =:CO_SO_ID";
            }
            // Rows with a negative SO_LUONG are dropped. TO_NUMBER can raise an Oracle error on
            // non-numeric text, and that fails the whole query instead of skipping the row.
            stringSQL += "" +
                         " AND TO_NUMBER(gdct.SO_LUONG) >= 0 AND gd.LOAI_GIAO_DICH > 0 ";
            // A LOAI_VAC_XIN of 0 or less means no TCMR filter. The placeholder and its parameter
            // are added under the same test, so they stay in step.
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                stringSQL += " AND vt.TCMR=:LOAI_VAC_XIN ";
            }

            // Grouping includes SO_LO, HAN_DUNG and DON_GIA, so one vaccine yields a separate row
            // for each lot, expiry and unit price. The earliest expiry comes first.
            stringSQL += "GROUP BY " +
                          "gdct.VAT_TU_ID, gdct.SO_LO, vx.VACXIN_ID, vt.TEN_VAT_TU,nsx.TEN_NHA_SAN_XUAT,gdct.HAN_DUNG,vx.KHANG_NGUYEN,vx.TEN_VACXIN,vt.TCMR ,gdct.DON_GIA " +
                          "ORDER BY gdct.HAN_DUNG";

            // Parameters are added in the order their placeholders first appear in the SQL:
            // TU_NGAY, TOI_NGAY, CO_SO_ID, then LOAI_VAC_XIN. Each name appears only once in the
            // text, so binding by name and binding by position give the same result.
            List<OracleParameter> op = new List<OracleParameter>();

            if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
            {
                op.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                op.Add(new OracleParameter("CO_SO_ID", SearchParam.CO_SO_ID));
            }
            else if (type == "SO_NHAP" || type == "SO_HUY" || type == "SO_TIEM")
            {
                op.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                op.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                op.Add(new OracleParameter("CO_SO_ID", SearchParam.CO_SO_ID));
            }
            else if (type == "SO_NHAP_HIEN_TAI" || type == "SO_XUAT_HIEN_TAI")
            {
                op.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                op.Add(new OracleParameter("CO_SO_ID", SearchParam.CO_SO_ID));
            }
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                op.Add(new OracleParameter("LOAI_VAC_XIN", SearchParam.LOAI_VAC_XIN));
            }

            // Database.SqlQuery maps result columns to properties by name. Every alias above must
            // match a property of PL07SuDungVacxinBO.
            return this.context.Database.SqlQuery<PL07SuDungVacxinBO>(stringSQL, op.ToArray()).ToList();
        }

        /// <summary>
        /// Returns one row per TCMR vaccine (VACXIN_2 with TCMR=1) for warehouse KHO_ID and fills
        /// the single measure chosen by type. The outer left join keeps vaccines with no matching
        /// movement, with their measures at 0.
        /// </summary>
        public List<TinhHinhSuDungVacxinDungCuTiemChung> BaoCaoTinhHinhSuDungVacxinDungCuTCMRTaiDonVi(BaoCaoSearchBO SearchParam, string type)
        {
            // Every failure is caught and returned as an empty list, including an unsupported type
            // that leaves a dangling comma in the select list. Callers cannot tell an error apart
            // from having no TCMR vaccines.
            try
            {
                string stringSQL = string.Empty;
                stringSQL = "SELECT AllVXVT.LoaiVacXinVatTu AS LoaiVacXinVatTu, AllVXVT.VAT_TU_ID, AllVXVT.VACXIN_ID AS VACXIN_ID, 0 AS SoDoiTuongDuocTiem, "
                      + " 0 AS HeSoSuDung , 0 AS HienConSuDungTrongMayThang, 0 AS SoTonCuTaiKhoDonVi , 0 AS SoTonCuTaiTuyenDuoi , 0 AS SoHienConTaiKhoDonVi , "
                      + " 0 AS SoHienConTaiTuyenDuoi, NVL2(AllVXVT.STT_TCMR,AllVXVT.STT_TCMR,0) AS STT_TCMR, "
                      + " NVL2(AllVXVT.LOAI_VAT_TU,AllVXVT.LOAI_VAT_TU,0) AS LOAI_VAT_TU,";

                // NVL2(x, x, 0) gives x when it is not null and 0 otherwise. Only the two expiry
                // columns can still be null, when no stock with a positive quantity exists.
                stringSQL += "NVL2(DATA.SoMoiNhap,DATA.SoMoiNhap,0) AS SoMoiNhap,"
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
                              + "NVL2(DATA.SO_CAP_PHAT,DATA.SO_CAP_PHAT,0) AS SO_CAP_PHAT ";

                stringSQL += "FROM "
                             + "(SELECT vx.TEN_VACXIN AS LoaiVacXinVatTu, vx.VAT_TU_ID AS VAT_TU_ID, "
                             + " vx.VACXIN_ID AS VACXIN_ID, vx.STT_TCMR AS STT_TCMR, vx.LOAI_VAT_TU AS LOAI_VAT_TU "
                             + " FROM VACXIN_2 vx WHERE vx.TCMR=1 AND vx.IS_ACTIVE=" + 0
                             + ") AllVXVT ";
                #region main data
                // The warehouse is tested twice: inside each CASE as :KHO_ID, and in the WHERE as
                // :KHO_NHAP_ID or :KHO_XUAT_ID. Both are bound to SearchParam.KHO_ID below.
                stringSQL += " LEFT JOIN (SELECT gdct.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID, ";
                if (type == "SO_NHAP_THANG_TRUOC")
                {
                    stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL AND gd.KHO_NHAP=:KHO_ID " +
                                 " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_THANG_TRUOC, " +
                                 " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                                 " 0 AS SoMoiNhap, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                                 " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT " +
                                 " ";
                }
                else if (type == "SO_XUAT_THANG_TRUOC")
                {
                    // Issue codes here run from 4 to 8, and SO_NHAP below takes only codes 1 and
                    // 2. The PL07 method uses 4 to 7 and 1 to 3, so the two reports can give
                    // different totals for the same movements.
                    stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=:KHO_ID " +
                                 " AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_THANG_TRUOC, " +
                                 " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                                 " 0 AS SoMoiNhap, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                                 " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT " +
                                 " ";
                }
                else if (type == "SO_NHAP")
                {
                    stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2) AND gd.KHO_NHAP IS NOT NULL AND gd.KHO_NHAP=:KHO_ID " +
                                 " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                                 " THEN gdct.SO_LUONG ELSE 0 END) AS SoMoiNhap, " +
                                 " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                                 " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoHuyTaiKhoDonVi, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                                 " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT " +
                                 " ";
                }
                else if (type == "SO_HUY")
                {
                    // SO_HUY and SO_TIEM land in SoHuyTaiKhoDonVi and SoSuDung, while the other
                    // types keep their own names.
                    stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 6 AND gd.KHO_XUAT IS NOT NULL " +
                                 " AND gd.KHO_XUAT=:KHO_ID " +
                                 " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                                 " THEN gdct.SO_LUONG ELSE 0 END) AS SoHuyTaiKhoDonVi, " +
                                 " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                                 " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoSuDung, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                                 " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT " +
                                 " ";
                }
                else if (type == "SO_TIEM")
                {
                    stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 5 AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=:KHO_ID " +
                                 " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                                 " THEN gdct.SO_LUONG ELSE 0 END) AS SoSuDung, " +
                                 " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                                 " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                                 " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT " +
                                 " ";
                }
                else if (type == "SO_NHAP_HIEN_TAI")
                {
                    // The expiry subquery is correlated on gdct.VAT_TU_ID, which Oracle accepts
                    // only because that column is in the GROUP BY. It gives the earliest HAN_DUNG
                    // among KHO_CHI_TIET rows with a positive SO_LUONG, or NULL when there are
                    // none.
                    stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL AND gd.KHO_NHAP=:KHO_ID " +
                                 " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_HIEN_TAI, " +
                                 " (SELECT MIN(kvt.HAN_DUNG) FROM KHO_CHI_TIET kvt WHERE " +
                                 " kvt.KHO_ID = :KHO_ID_1 AND kvt.VAT_TU_ID = gdct.VAT_TU_ID AND kvt.SO_LUONG > 0) AS HanDungGanNhatTaiKhoDonVi, " +
                                 " NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                                 " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                                 " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_XUAT_HIEN_TAI, 0 AS SO_CAP_PHAT " +
                                 " ";
                }

                else if (type == "SO_XUAT_HIEN_TAI")
                {
                    stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=:KHO_ID " +
                                 " AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_HIEN_TAI, " +
                                 " (SELECT MIN(kvt.HAN_DUNG) FROM KHO_CHI_TIET kvt WHERE " +
                                 " kvt.KHO_ID = :KHO_ID_1 AND kvt.VAT_TU_ID = gdct.VAT_TU_ID AND kvt.SO_LUONG > 0) AS HanDungGanNhatTaiKhoDonVi, " +
                                 " NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                                 " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                                 " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC, 0 AS SoSuDung, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_CAP_PHAT " +
                                 " ";
                }

                else if (type == "SO_CAP_PHAT")
                {
                    // This type fills SO_CAP_PHAT and leaves SoCapPhat at 0. The outer select
                    // returns both columns.
                    stringSQL += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 4 AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=:KHO_ID " +
                                 " AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) " +
                                 " THEN gdct.SO_LUONG ELSE 0 END) AS SO_CAP_PHAT, " +
                                 " NULL AS HanDungGanNhatTaiKhoDonVi, NULL AS HanDungGanNhatTaiTuyenDuoi, " +
                                 " 0 AS SO_XUAT_THANG_TRUOC, 0 AS SoCapPhat, 0 AS SoHuyTaiKhoDonVi, 0 AS SoMoiNhap, 0 AS SoHuyTaiTuyenDuoi, 0 AS SoHienConTaiKhoDonVi, " +
                                 " 0 AS SoHienConTaiTuyenDuoi, 0 AS SO_NHAP_THANG_TRUOC,0 AS SoSuDung, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI " +
                                 " ";
                }

                // WHERE holds no date bound. The date window lives only in each CASE, so a
                // material with movements only outside the window yields a DATA row with a sum of
                // 0.
                stringSQL += " FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdct, VAT_TU vt, VACXIN_2 vx "
                           + " WHERE gd.IS_ACTIVE=" + 0 + "  AND gdct.IS_ACTIVE=" + 0
                           + "  AND gdct.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdct.VAT_TU_ID=vt.VAT_TU_ID "
                           + " AND gd.NGAY_GIAO_DICH IS NOT NULL "
                           + " AND vt.VAT_TU_ID=vx.VAT_TU_ID " + " AND vx.TCMR=1 "
                           + " AND TO_NUMBER(gdct.SO_LUONG) >= 0 AND gd.LOAI_GIAO_DICH > 0 ";
                // Every type not listed here filters on the issuing warehouse. This covers
                // SO_XUAT_THANG_TRUOC, SO_HUY, SO_TIEM, SO_XUAT_HIEN_TAI and SO_CAP_PHAT.
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
                {
                    stringSQL += " AND gd.KHO_NHAP=:KHO_NHAP_ID ";
                }
                else
                {
                    stringSQL += " AND gd.KHO_XUAT=:KHO_XUAT_ID ";
                }

                // DATA is grouped by VAT_TU_ID and VACXIN_ID but joined on VACXIN_ID alone. A
                // vaccine whose movements span more than one VAT_TU_ID returns one row per
                // VAT_TU_ID.
                stringSQL += "GROUP BY gdct.VAT_TU_ID, vx.VACXIN_ID) DATA ON DATA.VACXIN_ID=ALLVXVT.VACXIN_ID ";

                #endregion

                // Oracle sorts NULL last in ascending order, so vaccines without an STT_TCMR end
                // the list.
                stringSQL += " ORDER BY AllVXVT.STT_TCMR ";

                // Parameters follow the order of their first placeholders: KHO_ID, then TU_NGAY
                // and TOI_NGAY, then KHO_ID_1, then the WHERE warehouse. KHO_ID_1, KHO_NHAP_ID and
                // KHO_XUAT_ID carry the same value as KHO_ID under distinct names, so no
                // placeholder name repeats and the list order matches the text.
                List<OracleParameter> op = new List<OracleParameter>();
                op.Add(new OracleParameter("KHO_ID", SearchParam.KHO_ID));
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
                {
                    op.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                }
                else if (type == "SO_NHAP" || type == "SO_HUY" || type == "SO_TIEM" || type == "SO_CAP_PHAT")
                {
                    op.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                    op.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                }
                else if (type == "SO_NHAP_HIEN_TAI" || type == "SO_XUAT_HIEN_TAI")
                {
                    op.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
                    op.Add(new OracleParameter("KHO_ID_1", SearchParam.KHO_ID));
                }
                if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
                {
                    op.Add(new OracleParameter("KHO_NHAP_ID", SearchParam.KHO_ID));
                }
                else
                {
                    op.Add(new OracleParameter("KHO_XUAT_ID", SearchParam.KHO_ID));
                }

                // Column aliases must match the property names of
                // TinhHinhSuDungVacxinDungCuTiemChung, because SqlQuery maps by name.
                return this.context.Database.SqlQuery<TinhHinhSuDungVacxinDungCuTiemChung>(stringSQL, op.ToArray()).ToList();
            }
            catch (Exception)
            {
                return new List<TinhHinhSuDungVacxinDungCuTiemChung>();
            }
        }
    }



}
