/*
 * Builds and runs Oracle report queries over shot history (lich_su_tiem_2) and subjects
 * (doi_tuong_2) for the TT34 Mau2 and Mau3 lists. Each list is limited to the facilities chosen by
 * the administrative level in the search object. Each of the three query methods first calls
 * BuildCSTiemChung for a facility SELECT and wraps it as the TEMP_CO_SO_TIEM_CHUNG common table
 * expression. It then joins the shots to that set and adds text filters chosen from LOAI_TY_LE
 * and, for Mau2, LOAI_BAO_CAO. Search values reach the database only as Dapper bind variables,
 * because the spliced fragments are fixed text picked in C#; rows are mapped to the report types
 * through the inherited Query helper.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.BaoCao;
using Dapper;
using DAL.Mongo;
using Model.TCMR;
using MongoDB.Bson;
using MongoDB.Driver;
using Nest;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Oracle.ManagedDataAccess.Client;
using Payment.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns subject details for subjects with at least one shot at a selected facility that
        /// is active, in state 2 and dated within TU_NGAY..TOI_NGAY, compared as whole days.
        /// Registration place names and ethnicity come from LEFT JOINs, so a missing lookup row
        /// leaves that name null instead of dropping the subject.
        /// </summary>
        public async Task<List<DanhSachDoiTuongBaoCaoTT34Mau2>> LayDanhSachTiemChungTreTrenDiaBan_TT34_Mau2_Async(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // The facility SELECT depends on CAP_ID and on the bind variable it names. It is
            // spliced in as text, so its placeholder must be among the parameters added below.
            string BST = BuildCSTiemChung(searchBO);
            string SQLWhereTyLe = "";
            // LOAI_TY_LE 1 keeps shots given at the subject's own facility (d.co_so_id) and 2
            // keeps shots given elsewhere. Any other value adds no condition, so both kinds are
            // counted.
            switch (searchBO.LOAI_TY_LE)
            {
                case 1:
                    SQLWhereTyLe += " and d.co_so_id = lst.CO_SO_ID ";
                    break;
                case 2:
                    SQLWhereTyLe += " and d.co_so_id != lst.CO_SO_ID ";
                    break;
            }
            string SQlWhereLoaiBaoCao = "";
            // LOAI_BAO_CAO 1 or 2 keeps only shots with that HINH_THUC_TIEM_CHUNG value, and every
            // other value, 0 included, accepts both. Shots with any HINH_THUC_TIEM_CHUNG other
            // than 1 or 2 are excluded in all three cases.
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                SQlWhereLoaiBaoCao += " AND lst.HINH_THUC_TIEM_CHUNG  = 1 ";
            }
            else if (searchBO.LOAI_BAO_CAO == 2)
            {
                SQlWhereLoaiBaoCao += " AND lst.HINH_THUC_TIEM_CHUNG  = 2 ";
            }
            else
            {
                SQlWhereLoaiBaoCao += " AND (lst.HINH_THUC_TIEM_CHUNG = 2 or lst.HINH_THUC_TIEM_CHUNG = 1) ";
            }
            // DISTINCT collapses the several qualifying shot rows of one subject into a single
            // row, because only subject columns are selected. trunc drops the time part of
            // ngay_tiem, so a shot given late in the day on TOI_NGAY still falls inside the range.
            string sql = $@" WITH TEMP_CO_SO_TIEM_CHUNG AS ( {BST})
                                    ,TEMP_DOI_TUONG AS (
                                         SELECT DISTINCT
                                             d.doi_tuong_2_id   AS doi_tuong_id,
                                             initcap(d.ho_ten) AS ho_ten,
                                             d.ma_doi_tuong,
                                             d.ngay_sinh,
                                             d.gioi_tinh,
                                             initcap(d.ten_me) AS ho_ten_me,
                                             initcap(d.ten_bo) AS ho_ten_bo,
                                             initcap(d.ten_nguoi_bao_ho) AS ho_ten_nguoi_bao_ho,
                                             d.dien_thoai_me,
                                             d.dien_thoai_bo,
                                             d.dien_thoai_nguoi_bao_ho,
                                             d.nguoi_cham_soc,
                                             d.dia_chi_dang_ky,
                                             t_dk.tentinh       AS ten_tinh_dang_ky,
                                             h2.tenhuyen        AS ten_huyen_dang_ky,
                                             x2.tenxa           AS ten_xa_dang_ky,
                                             ta2.ten_thon_ap    AS ten_thon_ap_dang_ky,
                                             dtoc.ten_dan_toc,
                                             d.ngay_bvuvss,
                                             d.ngung_theo_doi,
                                             d.co_so_id
                                        FROM
                                            lich_su_tiem_2 lst
                                            JOIN TEMP_CO_SO_TIEM_CHUNG cs ON LST.CO_SO_ID = cs.COSO_ID
                                            JOIN doi_tuong_2 d ON d.doi_tuong_2_id = lst.doi_tuong_id  AND d.is_active = 0 AND lst.is_active = 0 AND lst.trang_thai_mui_tiem = 2
                                            LEFT JOIN tinh t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id
                                            LEFT JOIN huyen h2 ON d.huyen_dang_ky_id = h2.huyen_id
                                            LEFT JOIN xa x2 ON d.xa_dang_ky_id = x2.xa_id
                                            LEFT JOIN thon_ap ta2 ON d.thon_ap_dang_ky_id = ta2.thon_ap_id
                                            LEFT JOIN dan_toc dtoc ON d.dan_toc_id = dtoc.dan_toc_id
                                            WHERE
                                            lst.ngay_tiem IS NOT NULL
                                            AND ( trunc(lst.ngay_tiem) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) 
                                            {SQlWhereLoaiBaoCao}{SQLWhereTyLe}
                                    )  
                                         SELECT * FROM  TEMP_DOI_TUONG
                                     ";
            // All six values are added on every call. A given query needs only the two dates and
            // whichever of P_XA_ID, P_HUYEN_ID, P_TINH_ID or P_VUNG_MIEN_ID the facility SELECT
            // uses, and none of these four for CAP_ID 0.
            var param = new DynamicParameters();
            param.Add("P_XA_ID", searchBO.XA_ID);
            // The dates are read by TO_DATE with the DD/MM/YYYY mask, so text values must arrive
            // in that day/month/year format.
            param.Add("TU_NGAY", searchBO.TU_NGAY);
            param.Add("TOI_NGAY", searchBO.TOI_NGAY);
            param.Add("P_TINH_ID", searchBO.TINH_ID);
            param.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            param.Add("P_VUNG_MIEN_ID", searchBO.VUNG_MIEN_ID);
            var query = new List<DanhSachDoiTuongBaoCaoTT34Mau2>();
            try
            {
                // The 360 is the command timeout in seconds. On any exception the error is written
                // to the console and rethrown to the caller.
                query = Query<DanhSachDoiTuongBaoCaoTT34Mau2>(sql, param, null, true, 360, CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                // The first line prints the same fixed text whatever the exception type and the
                // second prints the real exception. Bare throw then rethrows it with its original
                // stack trace.
                Console.WriteLine($"Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            return query;
        }

        /// <summary>
        /// Builds a per-subject dose table for vacxin_id 40. Subjects are picked by having an
        /// active state-2 shot with a non-null so_mui_uv, dated within the range, at a selected
        /// facility. Their dose dates are then gathered without that date limit, so a subject with
        /// one dose inside the range also shows doses given before or after it.
        /// </summary>
        public async Task<List<DanhSachDoiTuongBaoCaoTT34Mau3>> LayDanhSachMuiTiemTrenDiaBan_TT34_Mau3_Async(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            string BST = BuildCSTiemChung(searchBO);
            string SQLWhereTyLe = "";
            // Means the same as in the Mau2 list, but this filter is spliced into both common
            // table expressions. Inside TEMP_DATA1 the alias dt names TEMP_DOI_TUONG, whose
            // co_so_id column holds the subject's facility.
            switch (searchBO.LOAI_TY_LE)
            {
                case 1:
                    SQLWhereTyLe += " and dt.co_so_id = lst.CO_SO_ID ";
                    break;
                case 2:
                    SQLWhereTyLe += " and dt.co_so_id != lst.CO_SO_ID ";
                    break;
            }
            // TEMP_DATA1 pivots dose numbers 1..5 into columns uv_1..uv_5: each CASE yields
            // ngay_tiem only for its own so_mui_uv, and MAX per DOI_TUONG_ID keeps the non-null
            // value. Example: rows with so_mui_uv 1 and 2 fill uv_1 and uv_2 and leave uv_3..uv_5
            // null, while two rows with so_mui_uv 2 keep the later date. Only rows with
            // lich_su_mang_thai_id set enter the pivot, so a picked subject without such rows is
            // absent. One whose such rows are all other vaccines gets five nulls, and dose numbers
            // above 5 are dropped.
            string sql = $@" WITH TEMP_CO_SO_TIEM_CHUNG AS ( {BST})
                                    ,TEMP_DOI_TUONG AS (
                                         SELECT DISTINCT
                                             dt.doi_tuong_2_id   AS doi_tuong_id,
                                             dt.ngay_sinh,
                                             dt.co_so_id
                                         FROM
                                            lich_su_tiem_2 lst
                                            JOIN TEMP_CO_SO_TIEM_CHUNG cs ON LST.CO_SO_ID = cs.COSO_ID
                                            JOIN doi_tuong_2 dt ON dt.doi_tuong_2_id = lst.doi_tuong_id  AND dt.is_active = 0 AND lst.is_active = 0 AND lst.trang_thai_mui_tiem = 2
                                        WHERE
                                            lst.ngay_tiem IS NOT NULL
                                            AND lst.so_mui_uv IS NOT NULL
                                            AND ( trunc(lst.ngay_tiem) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) 
                                            {SQLWhereTyLe}  
                                    ),
                                    TEMP_DATA1 AS (
                                   SELECT DOI_TUONG_ID,
                                        MAX(uv_1) uv_1,
                                        MAX(uv_2) uv_2,
                                        MAX(uv_3) uv_3,
                                        MAX(uv_4) uv_4,
                                        MAX(uv_5) uv_5
                                        FROM (SELECT DISTINCT
                                            lst.doi_tuong_id   AS doi_tuong_id,
                                            lst.co_so_id,
                                            CASE WHEN lst.vacxin_id = 40 AND lst.so_mui_uv = 1 THEN lst.ngay_tiem END uv_1,
                                            CASE WHEN lst.vacxin_id = 40 AND lst.so_mui_uv = 2 THEN lst.ngay_tiem END uv_2,
                                            CASE WHEN lst.vacxin_id = 40 AND lst.so_mui_uv = 3 THEN lst.ngay_tiem END uv_3,
                                            CASE WHEN lst.vacxin_id = 40 AND lst.so_mui_uv = 4 THEN lst.ngay_tiem END uv_4,
                                            CASE WHEN lst.vacxin_id = 40 AND lst.so_mui_uv = 5 THEN lst.ngay_tiem END uv_5
                                        FROM
                                            lich_su_tiem_2 lst 
                                            JOIN TEMP_DOI_TUONG dt ON dt.doi_tuong_id = lst.doi_tuong_id AND lst.is_active = 0 AND lst.trang_thai_mui_tiem = 2
                                            JOIN TEMP_CO_SO_TIEM_CHUNG CS ON CS.COSO_ID = LST.CO_SO_ID
                                        WHERE
                                            lst.lich_su_mang_thai_id IS NOT NULL
                                            {SQLWhereTyLe}
                                            ) P GROUP BY DOI_TUONG_ID
                                        ) 
                                        SELECT * FROM  TEMP_DATA1";
            var param = new DynamicParameters();
            param.Add("P_XA_ID", searchBO.XA_ID);
            param.Add("TU_NGAY", searchBO.TU_NGAY);
            param.Add("TOI_NGAY", searchBO.TOI_NGAY);
            param.Add("P_TINH_ID", searchBO.TINH_ID);
            param.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            param.Add("P_VUNG_MIEN_ID", searchBO.VUNG_MIEN_ID);
            var query = new List<DanhSachDoiTuongBaoCaoTT34Mau3>();
            try
            {
                // On failure the exception is written to the console and rethrown to the caller.
                query = Query<DanhSachDoiTuongBaoCaoTT34Mau3>(sql, param, null, true, 360, CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            return query;
        }

        /// <summary>
        /// Returns the same subject detail columns as the Mau2 list, mapped into the Mau3 type. It
        /// keeps subjects with an active state-2 shot of vacxin_id 40 at a selected facility within
        /// the range, with lich_su_mang_thai_id set and a positive so_mui_uv. There is no
        /// LOAI_BAO_CAO filter here.
        /// </summary>
        public async Task<List<DanhSachDoiTuongBaoCaoTT34Mau3>> LayDanhSachTiemChungTreTrenDiaBan_TT34_Mau3_Async(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            string BST = BuildCSTiemChung(searchBO);
            string SQLWhereTyLe = "";
            switch (searchBO.LOAI_TY_LE)
            {
                case 1:
                    SQLWhereTyLe += " and d.co_so_id = lst.CO_SO_ID ";
                    break;
                case 2:
                    SQLWhereTyLe += " and d.co_so_id != lst.CO_SO_ID ";
                    break;
            }
            // nvl turns a null so_mui_uv into 0, so those shots fail the > 0 test. No explicit
            // ngay_tiem IS NOT NULL test is needed, because a null date makes the BETWEEN unknown
            // and drops the row.
            string sql = $@" WITH TEMP_CO_SO_TIEM_CHUNG AS ( {BST})
                                    ,TEMP_DOI_TUONG AS (
                                         SELECT DISTINCT
                                             d.doi_tuong_2_id   AS doi_tuong_id,
                                             initcap(d.ho_ten) AS ho_ten,
                                             d.ma_doi_tuong,
                                             d.ngay_sinh,
                                             d.gioi_tinh,
                                             initcap(d.ten_me) AS ho_ten_me,
                                             initcap(d.ten_bo) AS ho_ten_bo,
                                             initcap(d.ten_nguoi_bao_ho) AS ho_ten_nguoi_bao_ho,
                                             d.dien_thoai_me,
                                             d.dien_thoai_bo,
                                             d.dien_thoai_nguoi_bao_ho,
                                             d.nguoi_cham_soc,
                                             d.dia_chi_dang_ky,
                                             t_dk.tentinh       AS ten_tinh_dang_ky,
                                             h2.tenhuyen        AS ten_huyen_dang_ky,
                                             x2.tenxa           AS ten_xa_dang_ky,
                                             ta2.ten_thon_ap    AS ten_thon_ap_dang_ky,
                                             dtoc.ten_dan_toc,
                                             d.ngay_bvuvss,
                                             d.ngung_theo_doi,
                                             d.co_so_id
                                        FROM
                                            lich_su_tiem_2 lst
                                            JOIN TEMP_CO_SO_TIEM_CHUNG cs ON LST.CO_SO_ID = cs.COSO_ID
                                            JOIN doi_tuong_2 d ON d.doi_tuong_2_id = lst.doi_tuong_id  AND d.is_active = 0 AND lst.is_active = 0 AND lst.trang_thai_mui_tiem = 2 
                                            LEFT JOIN tinh t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id
                                            LEFT JOIN huyen h2 ON d.huyen_dang_ky_id = h2.huyen_id
                                            LEFT JOIN xa x2 ON d.xa_dang_ky_id = x2.xa_id
                                            LEFT JOIN thon_ap ta2 ON d.thon_ap_dang_ky_id = ta2.thon_ap_id
                                            LEFT JOIN dan_toc dtoc ON d.dan_toc_id = dtoc.dan_toc_id
                                            WHERE
                                            lst.lich_su_mang_thai_id IS NOT NULL
                                            AND (trunc(lst.ngay_tiem) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) 
                                            AND nvl(lst.so_mui_uv,0) > 0
                                            AND lst.vacxin_id = 40
                                            {SQLWhereTyLe}
                                    )  
                                         SELECT * FROM  TEMP_DOI_TUONG
                                     ";

            var param = new DynamicParameters();
            param.Add("P_XA_ID", searchBO.XA_ID);
            param.Add("TU_NGAY", searchBO.TU_NGAY);
            param.Add("TOI_NGAY", searchBO.TOI_NGAY);
            param.Add("P_TINH_ID", searchBO.TINH_ID);
            param.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            param.Add("P_VUNG_MIEN_ID", searchBO.VUNG_MIEN_ID);
            var query = new List<DanhSachDoiTuongBaoCaoTT34Mau3>();
            try
            {
                // On any exception the error is written to the console and rethrown to the
                // caller.
                query = Query<DanhSachDoiTuongBaoCaoTT34Mau3>(sql, param, null, true, 360, CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            return query;
        }
        /// <summary>
        /// Returns the facility SELECT used as TEMP_CO_SO_TIEM_CHUNG, with columns COSO_ID,
        /// TENCOSO, ID and PHANLOAI, ordered by PHANLOAI then COSO_ID. CAP_ID chooses the scope and
        /// its bind variable: 4 uses P_XA_ID, 3 uses P_HUYEN_ID, 2 uses P_TINH_ID, 1 uses
        /// P_VUNG_MIEN_ID, and 0 has no area filter. Only facilities with IS_ACTIVE 0 are kept.
        /// </summary>
        public string BuildCSTiemChung(BaoCaoSearchBO SearchParam)
        {
            string BeforeWHere = "";

            // At CAP_ID 4 the facility type is fixed to PHANLOAI 0 with hinhthuc 4, and
            // LST_LOAI_CO_SO is not read.
            if (SearchParam.CAP_ID == 4)
            {
                BeforeWHere = $@"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID , cs.PHANLOAI
                              FROM COSOTIEMCHUNG cs
                              WHERE IS_ACTIVE = 0
                              and phanloai = 0 and hinhthuc = 4
                              AND cs.XA_ID = :P_XA_ID ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                // The LEFT JOIN with NVL(x.IS_ACTIVE,0) keeps a facility whose XA_ID matches no XA
                // row. It drops the facility only when the joined XA row has an IS_ACTIVE other
                // than 0.
                BeforeWHere = $@"SELECT cs.COSO_ID,
                                cs.TENCOSO TENCOSO,   
                                x.XA_ID ID , cs.PHANLOAI
                              FROM COSOTIEMCHUNG cs 
                              LEFT JOIN XA x ON cs.XA_ID = x.XA_ID 
                              WHERE 
                                cs.IS_ACTIVE = 0 AND NVL(x.IS_ACTIVE,0) = 0
                              AND cs.HUYEN_ID  = :P_HUYEN_ID ";
                // LST_LOAI_CO_SO codes 1, 2 and 3 map to PHANLOAI 0, 1 and 2, paired here with
                // hinhthuc 4, 3 and 3. Each code present adds one clause, joined by OR in the
                // order of the checks and not of the list. Example: [3, 1] gives AND ( (PHANLOAI
                // 0, hinhthuc 4) OR (PHANLOAI 2, hinhthuc 3) ). Duplicates change nothing, since
                // Exists only tests presence.
                if (SearchParam.LST_LOAI_CO_SO != null && SearchParam.LST_LOAI_CO_SO.Count() > 0)
                {
                    string SQLWheree = "";
                    if (SearchParam.LST_LOAI_CO_SO.Exists(s => s == 1))
                    {
                        SQLWheree += (SQLWheree.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 0 AND cs.hinhthuc = 4) ";
                    }
                    if (SearchParam.LST_LOAI_CO_SO.Exists(s => s == 2))
                    {
                        SQLWheree += (SQLWheree.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 1 AND cs.hinhthuc = 3) ";
                    }
                    if (SearchParam.LST_LOAI_CO_SO.Exists(s => s == 3))
                    {
                        SQLWheree += (SQLWheree.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 2 AND cs.hinhthuc = 3 ) ";
                    }
                    BeforeWHere += $@" AND ({SQLWheree})";
                }
                else
                {
                    // A null or empty list selects all three facility types of this level.
                    BeforeWHere += " AND ( (cs.PHANLOAI = 0 AND cs.hinhthuc = 4 ) OR (cs.PHANLOAI = 1 AND cs.hinhthuc = 3 ) OR (cs.PHANLOAI=2 AND cs.hinhthuc = 3 ) ) ";
                }
            }
            else if (SearchParam.CAP_ID == 2)
            {
                // At CAP_ID 2 the same codes pair with hinhthuc 3, 2 and 2. The checks run in the
                // order 1, 3, 2, so with [1, 2, 3] the PHANLOAI 2 clause comes before the PHANLOAI
                // 1 clause, which leaves the OR result unchanged.
                BeforeWHere = $@"SELECT cs.COSO_ID,
                                cs.TENCOSO TENCOSO,
                                 HUYEN.HUYEN_ID ID , cs.PHANLOAI 
                              FROM COSOTIEMCHUNG cs
                              LEFT JOIN HUYEN ON cs.HUYEN_ID = HUYEN.HUYEN_ID 
                              WHERE  cs.IS_ACTIVE = 0  AND NVL(HUYEN.IS_ACTIVE,0) = 0
                              AND cs.TINH_ID    = :P_TINH_ID ";
                if (SearchParam.LST_LOAI_CO_SO != null && SearchParam.LST_LOAI_CO_SO.Count() > 0)
                {
                    string SQLWheree = "";
                    if (SearchParam.LST_LOAI_CO_SO.Exists(s => s == 1))
                    {
                        SQLWheree += (SQLWheree.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 0 AND cs.hinhthuc = 3) ";
                    }
                    if (SearchParam.LST_LOAI_CO_SO.Exists(s => s == 3))
                    {
                        SQLWheree += (SQLWheree.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 2 AND cs.hinhthuc = 2 ) ";
                    }
                    if (SearchParam.LST_LOAI_CO_SO.Exists(s => s == 2))
                    {
                        SQLWheree += (SQLWheree.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 1 AND cs.hinhthuc = 2) ";
                    }
                    BeforeWHere += $@" AND ({SQLWheree})";
                }
                else
                {
                    BeforeWHere += " AND ( (cs.PHANLOAI = 0 AND cs.hinhthuc = 3 ) OR (cs.PHANLOAI = 2 AND cs.hinhthuc = 2 ) OR (cs.PHANLOAI= 1 AND cs.hinhthuc = 2 ) ) ";
                }
            }
            else if (SearchParam.CAP_ID == 1)
            {
                // At CAP_ID 1 the scope is VUNG_MIEN_ID and ID carries the province id. Codes 1, 2
                // and 3 pair with hinhthuc 2, 1 and 1.
                BeforeWHere = $@"SELECT cs.COSO_ID, cs.TENCOSO TENCOSO, TINH.TINH_ID ID, cs.PHANLOAI
                            FROM COSOTIEMCHUNG cs
                            LEFT JOIN TINH ON cs.TINH_ID = TINH.TINH_ID
                            WHERE cs.IS_ACTIVE = 0   AND NVL(TINH.IS_ACTIVE,0) = 0
                            AND cs.VUNG_MIEN_ID = :P_VUNG_MIEN_ID ";
                if (SearchParam.LST_LOAI_CO_SO != null && SearchParam.LST_LOAI_CO_SO.Count() > 0)
                {
                    string SQLWheree = "";

                    if (SearchParam.LST_LOAI_CO_SO.Exists(s => s == 1))
                    {
                        SQLWheree += (SQLWheree.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 0 AND cs.hinhthuc = 2) ";
                    }
                    if (SearchParam.LST_LOAI_CO_SO.Exists(s => s == 3))
                    {
                        SQLWheree += (SQLWheree.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 2 AND cs.hinhthuc = 1 ) ";
                    }
                    if (SearchParam.LST_LOAI_CO_SO.Exists(s => s == 2))
                    {
                        SQLWheree += (SQLWheree.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 1 AND cs.hinhthuc = 1) ";
                    }
                    BeforeWHere += $@" AND ({SQLWheree}) ";
                }
                else
                {
                    BeforeWHere += " AND ( (cs.PHANLOAI = 0 AND cs.hinhthuc = 2 ) OR (cs.PHANLOAI = 2 AND cs.hinhthuc = 1 ) OR (cs.PHANLOAI= 1 AND cs.hinhthuc = 1 ) ) ";
                }
            }
            else if (SearchParam.CAP_ID == 0)
            {
                // CAP_ID 0 applies no area filter, and codes 1, 2 and 3 pair with hinhthuc 2, 0
                // and 0. PHANLOAI 0 facilities are therefore matched by the same hinhthuc as at
                // CAP_ID 1.
                BeforeWHere = $@"SELECT cs.COSO_ID, cs.TENCOSO TENCOSO, TINH.TINH_ID ID, cs.PHANLOAI
                            FROM COSOTIEMCHUNG cs
                            LEFT JOIN TINH ON cs.TINH_ID = TINH.TINH_ID  
                            WHERE cs.IS_ACTIVE = 0  AND NVL(TINH.IS_ACTIVE,0)  = 0 ";
                if (SearchParam.LST_LOAI_CO_SO != null && SearchParam.LST_LOAI_CO_SO.Count() > 0)
                {
                    string SQLWheree = "";

                    if (SearchParam.LST_LOAI_CO_SO.Exists(s => s == 1))
                    {
                        SQLWheree += (SQLWheree.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 0 AND cs.hinhthuc = 2) ";
                    }
                    if (SearchParam.LST_LOAI_CO_SO.Exists(s => s == 3))
                    {
                        SQLWheree += (SQLWheree.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 2 AND cs.hinhthuc = 0 ) ";
                    }
                    if (SearchParam.LST_LOAI_CO_SO.Exists(s => s == 2))
                    {
                        SQLWheree += (SQLWheree.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 1 AND cs.hinhthuc = 0) ";
                    }
                    BeforeWHere += $@" AND ({SQLWheree})";
                }
                else
                {
                    BeforeWHere += " AND ( (cs.PHANLOAI = 0 AND cs.hinhthuc = 2 ) OR (cs.PHANLOAI = 2 AND cs.hinhthuc = 0 ) OR (cs.PHANLOAI= 1 AND cs.hinhthuc = 0 ) ) ";
                }
            }
            // The ORDER BY is appended after all branches, so it follows the type clauses and ends
            // each facility SELECT.
            BeforeWHere += $@" ORDER BY cs.PHANLOAI,cs.COSO_ID";
            return BeforeWHere;
        }
    }

}
