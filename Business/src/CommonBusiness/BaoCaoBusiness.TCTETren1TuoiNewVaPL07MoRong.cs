/*
 * Builds and runs two Oracle report queries for the partial BaoCaoBusiness class.
 * BaoCaoTCTETren1TuoiNew puts together an aggregated count query over
 * lich_su_tiem_khang_nguyen_full. It uses shared location fragments plus the age-windowed
 * SUM(CASE) columns built here, left-joins the counts onto the full location list, binds dates
 * through DynamicParameters and returns one row per location. BaoCaoPL07SuDungVacxinMoRong builds
 * a per-lot quantity query for one warehouse and one movement type, binds OracleParameters and
 * runs it through the EF context. In both methods each placeholder added under a condition has its
 * parameter added under the same condition, so the SQL text and the parameter list must be changed
 * together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Business;
using Oracle.ManagedDataAccess.Client;
using Dapper;
namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns the aggregate part of the SELECT list as nine SUM(CASE ...) columns. Each column
        /// counts history rows whose khang_nguyen_id and stt match a fixed pair and whose age at
        /// ngay_tiem falls in a window. The lower bound floors months_between but the upper bound
        /// does not. With the 12–36 window, 11.9 months floors to 11 and is excluded, 36.0 counts,
        /// and 36.2 is excluded. The text ends after the thuonghan alias with no trailing comma, so
        /// FROM can follow it directly.
        /// </summary>
        private string BuildQuerySelectDataTCTETren1Tuoi_03_01_New(int loaiBc)
        {
            string sql = " SUM(\r\n                                CASE\r\n                                    WHEN kn.khang_nguyen_id = 8\r\n                                         AND kn.stt = 2 ";
            sql += " AND floor(months_between(kn.ngay_tiem, kn.ngay_sinh)) >= 12\r\n                          AND months_between(kn.ngay_tiem, kn.ngay_sinh) <= 36 ";
            sql += " THEN\r\n                                        1\r\n                                    ELSE\r\n                                        0\r\n                                END\r\n                            ) AS soi2,\r\n                            SUM(\r\n                                CASE\r\n                                    WHEN kn.khang_nguyen_id = 176\r\n                                         AND kn.stt = 1 ";
            sql += " AND floor(months_between(kn.ngay_tiem, kn.ngay_sinh)) >= 12\r\n                          AND months_between(kn.ngay_tiem, kn.ngay_sinh) <= 36 ";
            sql += " THEN \r\n                                        1\r\n                                    ELSE\r\n                                        0\r\n                                END\r\n                            ) AS rubella,\r\n                            SUM(\r\n                                CASE\r\n                                    WHEN kn.khang_nguyen_id = 5\r\n                                         AND kn.stt = 4 ";
            sql += " AND floor(months_between(kn.ngay_tiem, kn.ngay_sinh)) >= 12\r\n                          AND months_between(kn.ngay_tiem, kn.ngay_sinh) <= 36 ";
            sql += " THEN \r\n                                        1\r\n                                    ELSE\r\n                                        0\r\n                                END\r\n                            ) AS bh4,\r\n                            SUM(\r\n                                CASE\r\n                                    WHEN kn.khang_nguyen_id = 290\r\n                                         AND kn.stt = 4 ";
            sql += " AND floor(months_between(kn.ngay_tiem, kn.ngay_sinh)) >= 12\r\n                          AND months_between(kn.ngay_tiem, kn.ngay_sinh) <= 36 ";
            sql += " THEN \r\n                                        1\r\n                                    ELSE\r\n                                        0\r\n                                END\r\n                            ) AS hg4,\r\n                            SUM(\r\n                                CASE\r\n                                    WHEN kn.khang_nguyen_id = 291\r\n                                         AND kn.stt = 4  ";
            sql += " AND floor(months_between(kn.ngay_tiem, kn.ngay_sinh)) >= 12\r\n                          AND months_between(kn.ngay_tiem, kn.ngay_sinh) <= 36 ";
            sql += " THEN \r\n                                        1\r\n                                    ELSE\r\n                                        0\r\n                                END\r\n                            ) AS uv4,\r\n                            SUM(\r\n                                CASE\r\n                                    WHEN kn.khang_nguyen_id = 9\r\n                                         AND kn.stt = 1 ";
            // The vnnb columns use a wider window, up to 72 months, instead of 36.
            sql += "  AND floor(months_between(kn.ngay_tiem, kn.ngay_sinh)) >= 12\r\n                           AND months_between(kn.ngay_tiem, kn.ngay_sinh) <= 72  ";
            sql += " THEN \r\n                                        1\r\n                                    ELSE\r\n                                        0\r\n                                END\r\n                            ) AS vnnb1,\r\n                            SUM(\r\n                                CASE\r\n                                    WHEN kn.khang_nguyen_id = 9\r\n                                         AND kn.stt = 2 ";
            sql += "  AND floor(months_between(kn.ngay_tiem, kn.ngay_sinh)) >= 12\r\n                           AND months_between(kn.ngay_tiem, kn.ngay_sinh) <= 72  ";
            // The OR is parenthesized so the age window still applies to rows matched only by
            // vac_xin_id 171.
            sql += " THEN \r\n                                        1\r\n                                    ELSE\r\n                                        0\r\n                                END\r\n                            ) AS vnnb2,\r\n                            SUM(\r\n                                CASE\r\n                                    WHEN ((kn.khang_nguyen_id = 9\r\n                                         AND kn.stt = 3) OR kn.vac_xin_id = 171)";
            sql += "  AND floor(months_between(kn.ngay_tiem, kn.ngay_sinh)) >= 12\r\n                           AND months_between(kn.ngay_tiem, kn.ngay_sinh) <= 72  ";
            // thuonghan has no age window, so it counts matching rows at any age.
            sql += " THEN \r\n                                        1\r\n                                    ELSE\r\n                                        0\r\n                                END\r\n                            ) AS vnnb3,\r\n                            SUM(\r\n                                CASE\r\n                                    WHEN kn.khang_nguyen_id = 13\r\n                                         AND kn.stt = 1 THEN\r\n                                        1\r\n                                    ELSE\r\n                                        0\r\n                                END\r\n                            ) AS thuonghan ";
            return sql;
        }

        /// <summary>
        /// Builds the age report query and returns one row per location from the all-locations
        /// subquery. The LEFT JOIN onto DATA2 keeps locations with no matching history rows. The
        /// SO_* target columns are emitted as constant 0. A loaiBC of 2 makes both date filters
        /// optional, while any other value always filters by injection date.
        /// </summary>
        public List<TCTETren1Tuoi> BaoCaoTCTETren1Tuoi_New(BaoCaoSearchBO SearchParam, int loaiBC = 1)
        {
            string sql = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, 0 AS SO_TRE_18_THANG,  0 AS SO_DOI_TUONG_TIEM_VNNB_1_2 , 0 AS SO_DOI_TUONG_TIEM_VNNB_3, 0 AS SO_DOI_TUONG_TIEM_THUONG_HAN, ";
            sql += BuildQuerySelectDataTCTETren1TuoiFromJoin();
            sql += "FROM (SELECT ";
            sql += BuildQueryAllLocations(SearchParam);
            sql += ") AllLocation ";
            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sql += BuildQuerySelectDataTCTETren1Tuoi_03_01_New(loaiBC);
            sql += @" FROM lich_su_tiem_khang_nguyen_full kn ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The ngay_tiem IS NOT NULL test matters for thuonghan. The other columns' age windows
            // already turn a null ngay_tiem into ELSE 0, but thuonghan has no date condition and
            // would count such rows.
            sql += " WHERE  1 = 1\r\n\r\n                        AND l.is_active = 0\r\n                        AND kn.lst_active = 0\r\n                        AND kn.trang_thai_mui_tiem = 2\r\n                        AND kn.ngay_tiem IS NOT NULL ";
            // With loaiBC 2 each range is added only when its flag is 1. If neither LOAI_SO_LIEU
            // nor LOAI_NGAY_SINH is 1, no date limit applies and all history is counted.
            if (loaiBC == 2)
            {
                if (SearchParam.LOAI_SO_LIEU == 1)
                {
                    // The upper bound is "< toi_ngay + 1", so every time on the last day is
                    // included. A row at 23:59 on toi_ngay passes, while one at 00:00 the next day
                    // does not.
                    sql += " AND kn.ngay_tiem >= to_date(:tu_ngay, 'DD/MM/YYYY') AND kn.ngay_tiem < to_date(:toi_ngay, 'DD/MM/YYYY') + 1 ";
                }
                if (SearchParam.LOAI_NGAY_SINH == 1)
                {
                    sql += " AND kn.ngay_sinh >= to_date(:tu_ngay_sinh, 'DD/MM/YYYY') AND kn.ngay_sinh < to_date(:toi_ngay_sinh, 'DD/MM/YYYY') + 1 ";
                }
            }
            else
            {
                sql += " AND kn.ngay_tiem >= to_date(:tu_ngay, 'DD/MM/YYYY') AND kn.ngay_tiem < to_date(:toi_ngay, 'DD/MM/YYYY') + 1 ";
            }
            // This line supplies only the column and the equals sign. The operand comes from the
            // location where-fragment appended next.
            sql += " AND kn.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiemKhangNguyenFull(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            // This ORDER BY sits inside the DATA2 subquery, so it does not fix the order of the
            // final joined rows.
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam); ;
            // Both the all-locations fragment and the history location fragment must produce a
            // LocationId column for this join.
            sql += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            var parameters = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            // These branches mirror the WHERE-clause branches above exactly. Changing one without
            // the other leaves a placeholder unbound or binds a name the SQL never uses.
            if (loaiBC == 2)
            {
                if (SearchParam.LOAI_SO_LIEU == 1)
                {
                    parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
                    parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);
                }
                if (SearchParam.LOAI_NGAY_SINH == 1)
                {
                    parameters.Add("tu_ngay_sinh", SearchParam.NGAYSINH_TU_NGAY);
                    parameters.Add("toi_ngay_sinh", SearchParam.NGAYSINH_TOI_NGAY);
                }
            }
            else
            {
                parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
                parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            }
            List<TCTETren1Tuoi> result = new List<TCTETren1Tuoi>();
            // On any failure the error is written to the console and rethrown.
            try
            {
                result = Query<TCTETren1Tuoi>(sql, parameters).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
            return result;
        }
        /// <summary>
        /// Returns per-lot rows for the warehouse SearchParam.KHO_ID. Only the quantity column
        /// named by type is summed, and the other seven quantity columns come back as constant 0.
        /// The type argument must be one of the seven strings tested below. Rows are grouped by
        /// item, lot, expiry, manufacturer, supplier id and TCMR flag, and ordered by HAN_DUNG.
        /// </summary>
        public List<PL07SuDungVacxinBO> BaoCaoPL07SuDungVacxinMoRong(BaoCaoSearchBO SearchParam, string type)
        {
            // TEN_NHA_CUNG_CAP is the fixed label 'TCMR QG' when vt.TCMR is 1, and otherwise the
            // MIN supplier name in the group. Because gdct.NHA_CUNG_CAP_ID is a grouping key, a
            // group holds at most one supplier id. Through the outer join, that name is null when
            // the lot has no supplier link.
            string sql = "SELECT gdct.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID, ' ' AS TEN_VACXIN,  vx.KHANG_NGUYEN AS LOAI_VACXIN_SU_DUNG, vx.TEN_VACXIN AS TEN_THUONG_MAI,  nsx.TEN_NHA_SAN_XUAT AS NHA_SAN_XUAT, gdct.SO_LO AS SO_LO, gdct.HAN_DUNG AS HAN_DUNG,   CASE WHEN vt.TCMR = 1 THEN TO_CHAR('TCMR QG') ELSE TO_CHAR(MIN(ncc.Ten_Nha_cung_cap)) END AS TEN_NHA_CUNG_CAP,  0 AS TON_THANG_TRUOC, 0 AS LOAI_GIAO_DICH, 0 AS SO_LUONG_GIAO_DICH, 0 AS SO_HIEN_CON, ";
            if (type == "SO_NHAP_THANG_TRUOC")
            {
                // Counts receipts before the period: types 1–3 into KHO_ID whose truncated date is
                // strictly before TU_NGAY. A transaction at 10:00 on TU_NGAY truncates to TU_NGAY
                // and fails this test. SO_NHAP counts it instead, so the two windows do not
                // overlap.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL AND gd.KHO_NHAP=:KHO_ID  AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_THANG_TRUOC,  0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_NHAP, 0 AS SO_SU_DUNG, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_XUAT_THANG_TRUOC")
            {
                // Counts issues before the period, using types 4–7 against KHO_XUAT with the same
                // strictly-before-TU_NGAY window.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7) AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=:KHO_ID  AND TRUNC(gd.NGAY_GIAO_DICH) < TO_DATE(:TU_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_THANG_TRUOC,  0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP, 0 AS SO_SU_DUNG, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_NHAP")
            {
                // BETWEEN is inclusive at both ends on truncated dates, so transactions at any
                // time on TU_NGAY or TOI_NGAY are counted.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL AND gd.KHO_NHAP=:KHO_ID  AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))  THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP,  0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_HUY")
            {
                // SO_HUY counts only type 6 and SO_TIEM only type 5. Both are single types from
                // the 4–7 issue set, over the same inclusive period.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 6 AND gd.KHO_XUAT IS NOT NULL  AND gd.KHO_XUAT=:KHO_ID  AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))  THEN gdct.SO_LUONG ELSE 0 END) AS SO_HUY,  0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_TIEM")
            {
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH = 5 AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=:KHO_ID  AND (TRUNC(gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))  THEN gdct.SO_LUONG ELSE 0 END) AS SO_TIEM,  0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_NHAP_HIEN_TAI")
            {
                // Running total of receipts up to and including TOI_NGAY, with no lower bound.
                // SO_XUAT_HIEN_TAI below does the same for issue types 4–7.
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2,3) AND gd.KHO_NHAP IS NOT NULL AND gd.KHO_NHAP=:KHO_ID  AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_NHAP_HIEN_TAI,  0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_XUAT_HIEN_TAI")
            {
                sql += " SUM(CASE WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7) AND gd.KHO_XUAT IS NOT NULL AND gd.KHO_XUAT=:KHO_ID  AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') THEN gdct.SO_LUONG ELSE 0 END) AS SO_XUAT_HIEN_TAI,  0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI ";
            }
            // The supplier tables use Oracle (+) outer joins, so lots without a
            // VAT_TU_NHA_CUNG_CAP or NHA_CUNG_CAP row still appear. The IS NULL alternatives keep
            // those outer-joined rows from being removed by the IS_ACTIVE tests. Only
            // LOAI_VAT_TU_ID 1 items are included, and each must have a VACXIN_2 row and an active
            // manufacturer link matching the transaction's NHA_SAN_XUAT_ID.
            sql += " FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdct, VAT_TU vt, VACXIN_2 vx, VAT_TU_NHA_SAN_XUAT vtnsx, NHA_SAN_XUAT nsx,  VAT_TU_NHA_CUNG_CAP vtncc, NHA_CUNG_CAP ncc " +
                    " WHERE gd.IS_ACTIVE=" + 0.ToString() +
                          "  AND gdct.IS_ACTIVE=" + 0.ToString() +
                          " AND vt.IS_ACTIVE = 0 AND vx.IS_ACTIVE = 0 AND vtnsx.IS_ACTIVE = 0 AND nsx.IS_ACTIVE = 0   AND gdct.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdct.VAT_TU_ID=vt.VAT_TU_ID AND gd.NGAY_GIAO_DICH IS NOT NULL  AND vt.VAT_TU_ID=vx.VAT_TU_ID AND vt.LOAI_VAT_TU_ID=1 AND vtnsx.VAT_TU_ID=vt.VAT_TU_ID AND vtnsx.NHA_SAN_XUAT_ID=gdct.NHA_SAN_XUAT_ID AND vtnsx.NHA_SAN_XUAT_ID=nsx.NHA_SAN_XUAT_ID  AND gdct.VAT_TU_ID  = vtncc.VAT_TU_ID (+) AND gdct.NHA_CUNG_CAP_ID  = vtncc.NHA_CUNG_CAP_ID(+) AND vtncc.NHA_CUNG_CAP_ID  = ncc.NHA_CUNG_CAP_ID (+)  AND ( vtncc.IS_ACTIVE = 0 OR vtncc.IS_ACTIVE IS NULL) AND ( ncc.IS_ACTIVE =0 OR ncc.IS_ACTIVE IS NULL)  AND TO_NUMBER(gdct.SO_LUONG) >= 0 AND gd.LOAI_GIAO_DICH > 0 ";
            // A LOAI_VAC_XIN of zero or less adds no TCMR filter.
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                sql += " AND vt.TCMR=:LOAI_VAC_XIN ";
            }
            // Keeps only transactions on the warehouse side the chosen SUM reads: KHO_NHAP for the
            // three receipt types and KHO_XUAT otherwise. Lots whose movements on that side all
            // fall outside the date window still appear, with 0.
            if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
            {
                sql += " AND gd.KHO_NHAP=:KHO_NHAP_ID ";
            }
            else
            {
                sql += " AND gd.KHO_XUAT=:KHO_XUAT_ID ";
            }
            sql += "GROUP BY gdct.VAT_TU_ID, gdct.SO_LO, vx.VACXIN_ID, vt.TEN_VAT_TU,nsx.TEN_NHA_SAN_XUAT,gdct.HAN_DUNG,vx.KHANG_NGUYEN,vx.TEN_VACXIN, gdct.NHA_CUNG_CAP_ID,vt.TCMR ORDER BY gdct.HAN_DUNG";

            // Parameters are added in the order their placeholders first appear in the SQL: KHO_ID
            // inside the SUM, then the dates, LOAI_VAC_XIN, and finally the warehouse-side id.
            // Each placeholder is used once, so keep this order if the command binds by position.
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("KHO_ID", SearchParam.KHO_ID));

            // Date parameters follow the placeholders each type's SUM uses. The before-period
            // types use TU_NGAY only, the period types use both, and the running totals use
            // TOI_NGAY only.
            if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
            {
                parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            }
            else if (type == "SO_NHAP" || type == "SO_HUY" || type == "SO_TIEM")
            {
                parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }
            else if (type == "SO_NHAP_HIEN_TAI" || type == "SO_XUAT_HIEN_TAI")
            {
                parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                parameters.Add(new OracleParameter("LOAI_VAC_XIN", SearchParam.LOAI_VAC_XIN));
            }
            
            // KHO_ID is bound a second time under the side-specific name that matches the
            // placeholder chosen at the warehouse filter above.
            if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
            {
                parameters.Add(new OracleParameter("KHO_NHAP_ID", SearchParam.KHO_ID));
            }
            else
            {
                parameters.Add(new OracleParameter("KHO_XUAT_ID", SearchParam.KHO_ID));
            }

            var conn = context.Database.Connection;
            
            // Runs through the EF context's SqlQuery instead of the inherited Query helper used
            // above, passing the OracleParameter array directly.
            return context.Database.SqlQuery<PL07SuDungVacxinBO>(sql, parameters.ToArray()).ToList();
        }
    }
}
