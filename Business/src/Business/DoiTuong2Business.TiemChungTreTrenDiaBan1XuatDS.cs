/*
 * Builds an export list with one row per child in a chosen registered area, holding the child's
 * details and the dates of their doses for each vaccine. A first Oracle query, run through
 * Dapper's Query helper, returns one row per dose record given within the date range to children
 * born in the report year or the year before. These rows are grouped so each child becomes one
 * result. A second query finds children whose TCDD or NGAY_BVUVSS date falls in the range, and
 * those absent from the first query are added without dose columns. For each grouped child, all of
 * the child's doses are then read again and spread into columns by vaccine and dose number.
 */
using AutoMapper;
using Business.CommonBusiness;
using Dapper;
using MongoDB.Bson.Serialization;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Globalization;
using System.Security.Cryptography;
using System.Data.SqlClient;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    {

        /// <summary>
        /// Returns the children found only by the second query first, in the order the database
        /// gives them. The grouped children follow, youngest first. TU_NGAY and TOI_NGAY must be
        /// dd/MM/yyyy strings.
        /// </summary>
        public List<SoTiemChungA2KhangNguyenBO> LayDanhSachTiemChungTreTrenDiaBan_1_XuatDS(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // ParseExact throws a FormatException for any other pattern. The parsed dates feed
            // only CheckNgay. The SQL receives the raw strings and converts them with TO_DATE
            // 'DD/MM/YYYY', so both patterns must stay in step.
            DateTime tungay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            DateTime denngay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", CultureInfo.CurrentCulture);

            // The inner joins to LICH_SU_TIEM_2 and LICH_SU_TIEM_KHANG_NGUYEN give one row per
            // dose record, so a child appears several times. The registered TINH, HUYEN and XA are
            // inner joins, so a child lacking any of those ids is dropped. The current-address
            // names are left joins and may be null. TCDD, NGAY_TCDD, NGAY_BVUVSS and NGAY_DMBL are
            // blanked unless their date, truncated to the day, lies in the range. For example, a
            // child with TIEM_CHUNG_DAY_DU = 1 dated before TU_NGAY gets TCDD 0. With P_NAM 2023,
            // only births in 2022 and 2023 pass.
            string sql = @"SELECT d.DOI_TUONG_2_ID AS DOI_TUONG_ID, INITCAP(d.HO_TEN) AS HO_TEN,
                                  d.MA_DOI_TUONG,
                                  d.NGAY_SINH,
                                  d.GIOI_TINH,
                                  INITCAP(d.ten_me)           AS HO_TEN_ME,
                                  INITCAP(d.ten_bo)           AS HO_TEN_BO,
                                  INITCAP(d.ten_nguoi_bao_ho) AS HO_TEN_NGUOI_BAO_HO,
                                  d.DIEN_THOAI_ME,
                                  d.DIEN_THOAI_BO,
                                  d.DIEN_THOAI_NGUOI_BAO_HO,
                                  d.NGUOI_CHAM_SOC,
                                  d.DIA_CHI,
                                  t.TENTINH  AS TEN_TINH,
                                  h.TENHUYEN AS TEN_HUYEN,
                                  x.TENXA    AS TEN_XA,
                                  ta.TEN_THON_AP,
                                  d.DIA_CHI_DANG_KY,
                                  t_dk.TENTINH  AS TEN_TINH_DANG_KY,
                                  h2.TENHUYEN AS TEN_HUYEN_DANG_KY,
                                  x2.TENXA    AS TEN_XA_DANG_KY,
                                  ta2.TEN_THON_AP AS TEN_THON_AP_DANG_KY,
                                  dtoc.TEN_DAN_TOC,
                                  (
                                    CASE
                                      WHEN d.TIEM_CHUNG_DAY_DU      = 1
                                      AND d.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL
                                      AND(
                                          TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')
                                        )
                                      THEN 1
                                      ELSE 0
                                    END) AS TCDD,
                                    --ngay tiem chung day du
                                    (
                                    CASE
                                      WHEN d.TIEM_CHUNG_DAY_DU      = 1
                                      AND d.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL
                                      AND(
                                          TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')
                                        )
                                      THEN d.NGAY_TIEM_CHUNG_DAY_DU
                                      ELSE NULL
                                    END) AS NGAY_TCDD,
                                  --ngay BVUVSS
                                  (
                                    CASE
                                      WHEN d.TRE_DUOC_BAO_VE_UVSS      = 1
                                      AND d.NGAY_BVUVSS IS NOT NULL
                                      AND(
                                          TRUNC(d.NGAY_BVUVSS) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')
                                        )
                                      THEN d.NGAY_BVUVSS
                                      ELSE NULL
                                    END) AS NGAY_BVUVSS,
                                  d.DU_MUI_BAI_LIET,
                                  --ngay Du Mui Tiem Bai Liet
                                  (
                                    CASE
                                      WHEN d.DU_MUI_BAI_LIET      = 1
                                      AND d.NGAY_DU_MUI_BAI_LIET IS NOT NULL
                                      AND(
                                          TRUNC(d.NGAY_DU_MUI_BAI_LIET) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')
                                        )
                                      THEN d.NGAY_DU_MUI_BAI_LIET
                                      ELSE NULL
                                    END) AS NGAY_DMBL,
                                  d.SO_MUI_UVSS_ME_TIEM AS SO_MUI_UV_ME_TIEM,
                                  lstkn.NGAY_TIEM,
                                  lstkn.KHANG_NGUYEN_ID,
                                  lstkn.STT,
                                  lstkn.VGBSS_24H,
                                  lstkn.STT_VGB,
                                  d.IS_ACTIVE  as DA_XOA,
                                  NVL(d.NGUNG_THEO_DOI,0) as NGUNG_THEO_DOI
                                  
                                FROM DOI_TUONG_2 d
                                JOIN LICH_SU_TIEM_2 lst
                                ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn
                                ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID
                                
                                LEFT JOIN TINH t
                                ON d.TINH_ID = t.TINH_ID
                                LEFT JOIN HUYEN h
                                ON d.HUYEN_ID = h.HUYEN_ID
                                LEFT JOIN XA x
                                ON d.XA_ID = x.XA_ID
                                LEFT JOIN THON_AP ta
                                ON d.THON_AP_ID = ta.THON_AP_ID

                                JOIN TINH t_dk
                                ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                                JOIN HUYEN h2
                                ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                                JOIN XA x2
                                ON d.XA_DANG_KY_ID = x2.XA_ID
                                LEFT JOIN THON_AP ta2
                                ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID

                                LEFT JOIN DAN_TOC dtoc
                                ON d.DAN_TOC_ID = dtoc.DAN_TOC_ID

                                WHERE  lst.IS_ACTIVE = 0 and d.IS_ACTIVE = 0
                                --AND lst.HINH_THUC_TIEM_CHUNG = 1
                                AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 
                                AND EXTRACT (YEAR FROM d.NGAY_SINH) <= :P_NAM
                                AND NVL(d.NGUNG_THEO_DOI,0) = 0
                                AND lst.TRANG_THAI_MUI_TIEM = 2  
                                AND lst.NGAY_TIEM IS NOT NULL
                                AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                    ";
            // Dapper binds these by name, so each of TU_NGAY and TOI_NGAY fills every placeholder
            // of that name in the SQL.
            DynamicParameters vParam = new DynamicParameters();
            vParam.Add("P_NAM", searchBO.YEAR);
            vParam.Add("TU_NGAY", searchBO.TU_NGAY);
            vParam.Add("TOI_NGAY", searchBO.TOI_NGAY);
            // CAP_ID 4 filters on XA_DANG_KY_ID, 3 on HUYEN_DANG_KY_ID and 2 on TINH_DANG_KY_ID.
            // Any other value adds no area filter, so children from every registered area are
            // returned.
            if (searchBO.CAP_ID == 4)
            {
                sql += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                vParam.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                vParam.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                vParam.Add("P_TINH_ID", searchBO.TINH_ID);
            }
            // The ORDER BY is appended after the optional area filter so the SQL stays valid.
            // GroupBy keeps the order in which each key first appears, so the grouped results also
            // come out by descending NGAY_SINH.
            sql += " order by d.NGAY_SINH DESC";


            // Picks active children at an active facility whose NGAY_BVUVSS or TCDD date falls in
            // the range. AND binds tighter than OR, so each date test pairs with its own flag. The
            // WHERE test on cs.is_active drops children with no matching facility, even though the
            // join is a left join. Unlike the first query, the birth year has no upper bound. TCDD
            // and NGAY_TCDD are copied as stored, without the range blanking. DU_MUI_BAI_LIET is
            // fixed at 0 and NGAY_DMBL at NULL.
            var select = @"SELECT
	                                                dt.doi_tuong_2_id        AS doi_tuong_id,
	                                                initcap(dt.ho_ten) AS ho_ten,
	                                                dt.ma_doi_tuong,
	                                                dt.ngay_sinh,
	                                                dt.gioi_tinh,
	                                                initcap(dt.ten_me) AS ho_ten_me,
	                                                initcap(dt.ten_bo) AS ho_ten_bo,
	                                                initcap(dt.ten_nguoi_bao_ho) AS ho_ten_nguoi_bao_ho,
	                                                dt.dien_thoai_me,
	                                                dt.dien_thoai_bo,
	                                                dt.dien_thoai_nguoi_bao_ho,
	                                                dt.nguoi_cham_soc,
	                                                dt.dia_chi,
	                                                t.tentinh               AS ten_tinh,
	                                                h.tenhuyen              AS ten_huyen,
	                                                x.tenxa                 AS ten_xa,
	                                                ta.ten_thon_ap,
	                                                dt.dia_chi_dang_ky,
                                                    t_dk.tentinh            AS ten_tinh_dang_ky,
                                                    h2.tenhuyen             AS ten_huyen_dang_ky,
                                                    x2.tenxa                AS ten_xa_dang_ky,
                                                    ta2.ten_thon_ap         AS ten_thon_ap_dang_ky,
	                                                dtoc.ten_dan_toc,
	                                                0 as du_mui_bai_liet,
	                                                dt.ngay_bvuvss,
	                                                dt.tiem_chung_day_du AS tcdd,
	                                                dt.ngay_tiem_chung_day_du as ngay_tcdd,
	                                                NULL AS ngay_dmbl
     
                                         FROM
                                             doi_tuong_2 dt
                                             LEFT JOIN cosotiemchung cs ON dt.co_so_id = cs.coso_id
                                             LEFT JOIN tinh t ON dt.tinh_id = t.tinh_id
                                             LEFT JOIN huyen h ON dt.huyen_id = h.huyen_id
                                            LEFT JOIN xa x ON dt.xa_id = x.xa_id
                                            LEFT JOIN thon_ap ta ON dt.thon_ap_id = ta.thon_ap_id
                                            JOIN tinh t_dk ON dt.tinh_dang_ky_id = t_dk.tinh_id
                                            JOIN huyen h2 ON dt.huyen_dang_ky_id = h2.huyen_id
                                            JOIN xa x2 ON dt.xa_dang_ky_id = x2.xa_id
                                            LEFT JOIN thon_ap ta2 ON dt.thon_ap_dang_ky_id = ta2.thon_ap_id
                                            LEFT JOIN dan_toc dtoc ON dt.dan_toc_id = dtoc.dan_toc_id
                                         WHERE
                                             cs.is_active = 0
                                             AND dt.is_active = 0
                                             AND (( dt.tre_duoc_bao_ve_uvss = 1 AND trunc(dt.ngay_bvuvss) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )
                                                   OR dt.tiem_chung_day_du = 1 AND ( trunc(dt.ngay_tiem_chung_day_du) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) )
                                             AND EXTRACT(YEAR FROM dt.ngay_sinh) >=:P_NAM - 1 ";



            // A separate parameter set for the second query, with the same CAP_ID rule as the
            // first. The two area filters must match, or the two lists would cover different
            // areas.
            DynamicParameters dParam = new DynamicParameters();
            dParam.Add("P_NAM", searchBO.YEAR);
            dParam.Add("TU_NGAY", searchBO.TU_NGAY);
            dParam.Add("TOI_NGAY", searchBO.TOI_NGAY);
            if (searchBO.CAP_ID == 4)
            {
                select += " AND dt.XA_DANG_KY_ID = :P_XA_ID ";
                dParam.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                select += " AND dt.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                dParam.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                select += " AND dt.TINH_DANG_KY_ID = :P_TINH_ID ";
                dParam.Add("P_TINH_ID", searchBO.TINH_ID);
            }

            // Runs before the main query with a 20 second timeout. It has no ORDER BY, so these
            // rows keep whatever order Oracle returns.
            var dsSoTiemChungA2 = Query<SoTiemChungA2KhangNguyenBO>(select, param: dParam, commandTimeout: 20).ToList();

            // Receives the children found only by the second query first, then one built row per
            // grouped child.
            List<SoTiemChungA2KhangNguyenBO> dsSoTiemChung = new List<SoTiemChungA2KhangNguyenBO>();

            // An empty grouping with the same anonymous key is built first so the variable has
            // that type before the try. If the query below throws, the error is logged and
            // raised to the caller.
            var soTiemChungGroup = new List<SoTiemChungA2KhangNguyenBO>().GroupBy(z => new { z.DOI_TUONG_ID, z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_ME, z.HO_TEN_BO, z.HO_TEN_NGUOI_BAO_HO, z.DIEN_THOAI_ME, z.DIEN_THOAI_BO, z.DIEN_THOAI_NGUOI_BAO_HO, z.NGUOI_CHAM_SOC, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP, z.TEN_DAN_TOC, z.DIA_CHI_DANG_KY, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY, z.TCDD, z.NGAY_TCDD, z.NGAY_BVUVSS, z.DU_MUI_BAI_LIET, z.NGAY_DMBL, z.SO_MUI_UV_ME_TIEM, z.DA_XOA, z.NGUNG_THEO_DOI
            });

            try
            {
                // The key holds every per-child column and leaves out the dose columns from lstkn.
                // All dose rows of one child therefore share one key, because those columns come
                // from the same DOI_TUONG_2 row. Both anonymous keys must list the same members in
                // the same order, or the assignment no longer compiles.
                soTiemChungGroup = Query<SoTiemChungA2KhangNguyenBO>(sql, param: vParam, commandTimeout: 20).ToList().GroupBy(z => new { z.DOI_TUONG_ID, z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_ME, z.HO_TEN_BO, z.HO_TEN_NGUOI_BAO_HO, z.DIEN_THOAI_ME, z.DIEN_THOAI_BO, z.DIEN_THOAI_NGUOI_BAO_HO, z.NGUOI_CHAM_SOC, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP, z.TEN_DAN_TOC, z.DIA_CHI_DANG_KY, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY, z.TCDD, z.NGAY_TCDD, z.NGAY_BVUVSS, z.DU_MUI_BAI_LIET, z.NGAY_DMBL, z.SO_MUI_UV_ME_TIEM, z.DA_XOA, z.NGUNG_THEO_DOI
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e);
                throw;
            }

            // A row from the second query is added only when no group has its DOI_TUONG_ID. Such a
            // child has no dose in the range, so its dose columns stay empty. Each row scans every
            // group to decide this.
            dsSoTiemChungA2.ForEach(tt =>
            {
                if (soTiemChungGroup.Where(e => e.Key.DOI_TUONG_ID == tt.DOI_TUONG_ID).FirstOrDefault() == null)
                {
                    dsSoTiemChung.Add(tt);
                }
            });

            // Each group yields exactly one output row, built from the key and then filled with
            // dose dates.
            foreach (var mm in soTiemChungGroup)
            {
                // All per-child values come from the group key, since they are equal across the
                // group's rows.
                SoTiemChungA2KhangNguyenBO soTiemChung = new SoTiemChungA2KhangNguyenBO()
                {
                    DOI_TUONG_ID = mm.Key.DOI_TUONG_ID,
                    HO_TEN = mm.Key.HO_TEN,
                    MA_DOI_TUONG = mm.Key.MA_DOI_TUONG,
                    NGAY_SINH = mm.Key.NGAY_SINH,
                    GIOI_TINH = mm.Key.GIOI_TINH,
                    HO_TEN_ME = mm.Key.HO_TEN_ME,
                    HO_TEN_BO = mm.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = mm.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = mm.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = mm.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = mm.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = mm.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = mm.Key.DIA_CHI,
                    TEN_TINH = mm.Key.TEN_TINH,
                    TEN_HUYEN = mm.Key.TEN_HUYEN,
                    TEN_XA = mm.Key.TEN_XA,
                    TEN_THON_AP = mm.Key.TEN_THON_AP,
                    TEN_DAN_TOC = mm.Key.TEN_DAN_TOC,
                    DIA_CHI_DANG_KY = mm.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = mm.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = mm.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = mm.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = mm.Key.TEN_THON_AP_DANG_KY,
                    SO_MUI_UV_ME_TIEM = mm.Key.SO_MUI_UV_ME_TIEM,
                    TCDD = mm.Key.TCDD,
                    NGAY_TCDD = mm.Key.NGAY_TCDD,
                    NGAY_BVUVSS = mm.Key.NGAY_BVUVSS,
                    DU_MUI_BAI_LIET = mm.Key.DU_MUI_BAI_LIET,
                    NGAY_DMBL = mm.Key.NGAY_DMBL,
                    DA_XOA = mm.Key.DA_XOA,
                    NGUNG_THEO_DOI = mm.Key.NGUNG_THEO_DOI
                };

                #region danh sách mũi tiêm
                // The per-child query below uses only tt.DOI_TUONG_ID, which is the same for every
                // row of the group. It therefore runs once per row, and each pass rewrites the
                // same columns. BCG and VGB4_PLUS restart at 0 on each pass; 0 means no matching
                // dose.
                foreach (var tt in mm)
                {
                    int BCG = 0;
                    int VGB4_PLUS = 0;
                    // The value comes from the inner join to LICH_SU_TIEM_KHANG_NGUYEN. A row
                    // where it is null adds no dose dates.
                    if (tt.KHANG_NGUYEN_ID.HasValue)
                    {
                        // Reads every dose of the child linked to an active LICH_SU_TIEM_2, with
                        // no date filter, so the columns can hold dates outside the report range.
                        // Rows come sorted by stt, so columns written on every match end with the
                        // highest-numbered dose. mui_tiem_id is the LICH_SU_TIEM_ID, used below to
                        // single out one dose.
                        var sqlselectgroup = @"SELECT
                                                    a.khang_nguyen_id   AS vacxin_id,
                                                    TRUNC(a.ngay_tiem)  AS NGAY_TIEM,
                                                    a.lich_su_tiem_id   AS mui_tiem_id,
                                                    a.stt               AS thu_tu_mui_tiem,
                                                    a.vgbss_24h
    
                                                FROM
                                                    lich_su_tiem_khang_nguyen   a
                                                    JOIN lich_su_tiem_2              lst ON a.lich_su_tiem_id = lst.lich_su_tiem_id AND lst.IS_ACTIVE = 0
                                                    
                                                WHERE
                                                    a.doi_tuong_id = :iddoituong 
                                                    --and lst.HINH_THUC_TIEM_CHUNG = 1 
                                                ORDER BY
                                                    stt
                                                    ";
                        DynamicParameters param = new DynamicParameters();
                        param.Add("IDDOITUONG", tt.DOI_TUONG_ID);

                        // No commandTimeout is passed here, unlike the two list queries.
                        var ds = Query<DSMuiTiem>(sqlselectgroup, param: param).ToList();
                        // This pre-pass stores the MUI_TIEM_ID of two doses, each the first in stt
                        // order that CheckNgay accepts against tungay and denngay. The first is
                        // the first LAO dose. The second is the first VGBSS_VIEM_GAN_B dose with
                        // THU_TU_MUI_TIEM above 3. These ids let the switch prefer an in-range
                        // dose over an earlier out-of-range one.
                        ds.ForEach(x =>
                        {
                            if (CheckNgay(tungay, denngay, x.NGAY_TIEM) && x.VACXIN_ID == (int)TYPE_OF_KHANG_NGUYEN.LAO && BCG == 0)
                            {
                                BCG = x.MUI_TIEM_ID;
                            }
                            if (CheckNgay(tungay, denngay, x.NGAY_TIEM) && x.VACXIN_ID == (int)TYPE_OF_KHANG_NGUYEN.VGBSS_VIEM_GAN_B && x.THU_TU_MUI_TIEM > 3 && VGB4_PLUS == 0)
                            {
                                VGB4_PLUS = x.MUI_TIEM_ID;
                            }
                        });
                        // ToList never returns null, so only the empty case skips the switch.
                        if (ds != null && ds.Count > 0)
                        {
                            foreach (var item in ds)
                            {
                                int VACXIN_ID = item.VACXIN_ID;

                                // Vaccine ids with no case here leave the row unchanged.
                                switch (VACXIN_ID)
                                {
                                    case (int)TYPE_OF_KHANG_NGUYEN.VGBSS_VIEM_GAN_B:
                                        // Only the first hepatitis B dose in STT order, the
                                        // birth dose, fills this column.
                                        soTiemChung.VGBSS = soTiemChung.VGBSS ?? item.NGAY_TIEM;
                                        //check benh nhan co tiem weong vaf sau 24h

                                        if (item.VGBSS_24H == 0 || item.NGAY_TIEM == tt.NGAY_SINH)
                                        {
                                            // Every hepatitis B dose passes this test, not just
                                            // the first. The last dose in stt order with VGBSS_24H
                                            // 0, or dated on NGAY_SINH, wins here. A flag of 1 on
                                            // another date goes to VGBSS_SAU_24H. Any other flag
                                            // value sets neither column.
                                            soTiemChung.VGBSS_TRUOC_24H = item.NGAY_TIEM;
                                        }
                                        else if (item.VGBSS_24H == 1)
                                        {
                                            soTiemChung.VGBSS_SAU_24H = item.NGAY_TIEM;
                                        }

                                        // Doses numbered 1 to 3 map straight onto VGB_1 to VGB_3;
                                        // higher numbers are handled just below.
                                        if (item.THU_TU_MUI_TIEM == 1)
                                        {
                                            soTiemChung.VGB_1 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM == 2)
                                        {
                                            soTiemChung.VGB_2 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM == 3)
                                        {
                                            soTiemChung.VGB_3 = item.NGAY_TIEM;
                                        }

                                        // The in-range dose from the pre-pass is used when one
                                        // exists; otherwise the first dose above 3, in any range,
                                        // is kept. For example, with stt 4 in January (out of
                                        // range) and stt 5 in March (in range), VGB_4_PLUS is
                                        // March. If neither is in range, it is the stt 4 date.
                                        if (VGB4_PLUS != 0)
                                        {
                                            if (item.MUI_TIEM_ID == VGB4_PLUS)
                                            {
                                                soTiemChung.VGB_4_PLUS = item.NGAY_TIEM;
                                            }
                                        }
                                        else if (soTiemChung.VGB_4_PLUS == null)
                                        {
                                            if (item.THU_TU_MUI_TIEM > 3)
                                            {
                                                soTiemChung.VGB_4_PLUS = item.NGAY_TIEM;
                                            }
                                        }
                                        break;
                                    // Same rule for LAO: the first in-range dose from the pre-pass
                                    // if found, else the first LAO dose in stt order.
                                    case (int)TYPE_OF_KHANG_NGUYEN.LAO:
                                        if (BCG != 0)
                                        {
                                            if (item.MUI_TIEM_ID == BCG) soTiemChung.LAO = item.NGAY_TIEM;
                                        }
                                        else if (soTiemChung.LAO == null) soTiemChung.LAO = item.NGAY_TIEM;
                                        break;
                                    // Doses 1 to 3 fill their own columns. Every later dose
                                    // overwrites BACH_HAU_4, so the highest stt ends up there.
                                    case (int)TYPE_OF_KHANG_NGUYEN.BACH_HAU:
                                        if (item.THU_TU_MUI_TIEM == 1)
                                        {
                                            soTiemChung.BACH_HAU_1 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM == 2)
                                        {
                                            soTiemChung.BACH_HAU_2 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM == 3)
                                        {
                                            soTiemChung.BACH_HAU_3 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM > 3)
                                        {
                                            soTiemChung.BACH_HAU_4 = item.NGAY_TIEM;
                                        }
                                        break;
                                    // Same mapping as BACH_HAU: any dose above 3 overwrites
                                    // HO_GA_4.
                                    case (int)TYPE_OF_KHANG_NGUYEN.HO_GA:
                                        if (item.THU_TU_MUI_TIEM == 1)
                                        {
                                            soTiemChung.HO_GA_1 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM == 2)
                                        {
                                            soTiemChung.HO_GA_2 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM == 3)
                                        {
                                            soTiemChung.HO_GA_3 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM > 3)
                                        {
                                            soTiemChung.HO_GA_4 = item.NGAY_TIEM;
                                        }
                                        break;
                                    // For integers, >= 4 matches the same doses as > 3 in the
                                    // cases above, so the highest stt lands in UON_VAN_4.
                                    case (int)TYPE_OF_KHANG_NGUYEN.UON_VAN:
                                        if (item.THU_TU_MUI_TIEM == 1)
                                        {
                                            soTiemChung.UON_VAN_1 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM == 2)
                                        {
                                            soTiemChung.UON_VAN_2 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM == 3)
                                        {
                                            soTiemChung.UON_VAN_3 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM >= 4)
                                        {
                                            soTiemChung.UON_VAN_4 = item.NGAY_TIEM;
                                        }
                                        break;
                                    // Only three HIB columns exist; doses numbered above 3 are
                                    // ignored.
                                    case (int)TYPE_OF_KHANG_NGUYEN.HIB:
                                        if (item.THU_TU_MUI_TIEM == 1)
                                        {
                                            soTiemChung.HIB_1 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM == 2)
                                        {
                                            soTiemChung.HIB_2 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM == 3)
                                        {
                                            soTiemChung.HIB_3 = item.NGAY_TIEM;
                                        }
                                        break;
                                    // Only the first SOI dose is kept; later doses set nothing.
                                    case (int)TYPE_OF_KHANG_NGUYEN.SOI:
                                        if (item.THU_TU_MUI_TIEM == 1)
                                        {
                                            soTiemChung.SOI_1 = item.NGAY_TIEM;
                                        }
                                        break;
                                    // Dose numbers above 2 all write VNNB_3, so the highest stt
                                    // ends up there.
                                    case (int)TYPE_OF_KHANG_NGUYEN.VIEM_NAO_NHAT_BAN:
                                        if (item.THU_TU_MUI_TIEM == 1)
                                        {
                                            soTiemChung.VNNB_1 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM == 2)
                                        {
                                            soTiemChung.VNNB_2 = item.NGAY_TIEM;
                                        }
                                        else if (item.THU_TU_MUI_TIEM > 2)
                                        {
                                            soTiemChung.VNNB_3 = item.NGAY_TIEM;
                                        }
                                        break;
                                }
                            }
                        }
                    }

                }
                #endregion
                // The row is added even when no dose matched any vaccine case, keeping only the
                // child's details.
                dsSoTiemChung.Add(soTiemChung);
            }
            // The list is built fresh for each call. It is empty when neither query returns a row.
            return dsSoTiemChung;
        }
    }
}
