/*
 * Reads growth-chart series for one child and runs a paged quick search over DOI_TUONG_2 records,
 * all through raw Oracle SQL run with context.Database.SqlQuery. The two chart methods share one
 * query shape: a fixed 0–60 month series left-joined to the latest measurement taken in each month
 * of age, and they differ only in returning CAN_NANG or CHIEU_CAO. The search method builds its
 * WHERE clause step by step from a DieuKienTimKiemNhanhDoiTuong object, adding one OracleParameter
 * per placeholder as it goes. It then joins lookup tables for display names, sorts, and pages the
 * rows. The methods share no state beyond the inherited context.
 */
using AutoMapper;
using Business.CommonHelper;
using Business.CommonBusiness;
using DAL;
using log4net;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Migrations;
using System.Web.Script.Serialization;
using System.Data.Entity.Validation;
using System.Text;
using Z.EntityFramework.Plus;
using Business.CommonBusiness.API;
using Business.CommonBusiness.API_TB;
using DAL.Mongo;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    {
        /// <summary>
        /// Lấy số liệu hiển thị trên biểu đồ cân nặng
        /// </summary>
        public List<BieuDoDinhDuongBO> LaySoLieuBieuDoCanNang(decimal doiTuongId)
        {
            // Builds one row per month of age from 0 to 60, each carrying the weight from the last
            // SO_DO_CO_THE record (IS_ACTIVE = 0) whose date falls in that month of the child's
            // life, or null when that month has none.
            var commandText = new StringBuilder();
            commandText.Append("SELECT tb1.THANG_TUOI, ");
            commandText.Append("  tb2.CAN_NANG ");
            commandText.Append("FROM ");
            // CONNECT BY on dual yields level 1..61, so subtracting 1 gives the month series
            // 0..60; this series is what forces a row for every month even without data.
            commandText.Append("  (SELECT level-1 THANG_TUOI FROM dual CONNECT BY level <= 61 ");
            commandText.Append("  ) tb1 ");
            commandText.Append("LEFT JOIN ");
            commandText.Append("  (SELECT SO_DO_CO_THE_ID, ");
            commandText.Append("    NGAY_DO, ");
            commandText.Append("    CAN_NANG, ");
            commandText.Append("    THANG_TUOI ");
            commandText.Append("  FROM ");
            commandText.Append("    (SELECT sdct.SO_DO_CO_THE_ID, ");
            commandText.Append("      sdct.ngay_do, ");
            // The window MAX over the month-of-age key gives every measurement in the same month
            // the date of that month's newest measurement, which the outer filter below compares
            // against.
            commandText.Append("      MAX(sdct.NGAY_DO) OVER (PARTITION BY ");
            commandText.Append("      CASE ");
            // Month of age is the whole-month difference between NGAY_DO and NGAY_SINH, reduced by
            // one when the day of month has not yet been reached: born 15/03/2020 and measured
            // 10/05/2020 gives 2 - 1 = 1, while measured 20/05/2020 gives 2.
            commandText.Append("        WHEN extract(DAY FROM sdct.NGAY_DO) < extract(DAY FROM dt.NGAY_SINH) ");
            commandText.Append("        THEN TO_CHAR(extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM dt.NGAY_SINH) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM dt.NGAY_SINH))) - 1) ");
            commandText.Append("        WHEN extract(DAY FROM sdct.NGAY_DO) >= extract(DAY FROM dt.NGAY_SINH) ");
            commandText.Append("        THEN TO_CHAR(extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM dt.NGAY_SINH) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM dt.NGAY_SINH)))) ");
            // Oracle treats '' as NULL, so a row whose NGAY_DO or NGAY_SINH is null gets a null
            // month and can never match the month series.
            commandText.Append("        ELSE '' ");
            commandText.Append("      END) AS max_ngay_do, ");
            commandText.Append("      sdct.CAN_NANG, ");
            commandText.Append("      CASE ");
            commandText.Append("        WHEN extract(DAY FROM sdct.NGAY_DO) < extract(DAY FROM dt.NGAY_SINH) ");
            commandText.Append("        THEN TO_CHAR(extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM dt.NGAY_SINH) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM dt.NGAY_SINH))) - 1) ");
            commandText.Append("        WHEN extract(DAY FROM sdct.NGAY_DO) >= extract(DAY FROM dt.NGAY_SINH) ");
            commandText.Append("        THEN TO_CHAR(extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM dt.NGAY_SINH) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM dt.NGAY_SINH)))) ");
            commandText.Append("        ELSE '' ");
            commandText.Append("      END AS THANG_TUOI ");
            commandText.Append("    FROM DOI_TUONG_2 dt ");
            commandText.Append("    JOIN SO_DO_CO_THE sdct ");
            commandText.Append("    ON dt.DOI_TUONG_2_ID    = sdct.DOI_TUONG_ID ");
            // The only input is the child id, bound by name; the join to DOI_TUONG_2 is there to
            // supply NGAY_SINH for the age calculation.
            commandText.Append("    WHERE sdct.DOI_TUONG_ID = :pDOI_TUONG_ID ");
            commandText.Append("    AND sdct.IS_ACTIVE      = 0 ");
            commandText.Append("    ORDER BY sdct.NGAY_DO ");
            commandText.Append("    ) ");
            // Keeps only each month's newest measurement; two records on that same date would both
            // survive and give that month two rows.
            commandText.Append("  WHERE NGAY_DO           = max_ngay_do ");
            // The left join keeps all 61 months, so a month with no kept measurement comes back
            // with a null weight; measurements aged above 60 months or below 0 match nothing and
            // are dropped.
            commandText.Append("  ) tb2 ON tb1.THANG_TUOI = tb2.THANG_TUOI ");
            commandText.Append("ORDER BY tb1.THANG_TUOI");
            var parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("pDOI_TUONG_ID", doiTuongId));
            // SqlQuery maps columns to BieuDoDinhDuongBO properties by name, so the THANG_TUOI and
            // CAN_NANG aliases must match that class.
            var results = context.Database.SqlQuery<BieuDoDinhDuongBO>(
               commandText.ToString(),
               parameters.ToArray()).ToList();
            return results;
        }

        /// <summary>
        /// Same query and month-of-age rule as LaySoLieuBieuDoCanNang, returning CHIEU_CAO instead
        /// of CAN_NANG; the two SQL texts must be changed together to keep both charts on the same
        /// month boundaries.
        /// </summary>
        public List<BieuDoDinhDuongBO> LaySoLieuBieuDoChieuCao(decimal doiTuongId)
        {
            var commandText = new StringBuilder();
            commandText.Append("SELECT tb1.THANG_TUOI, ");
            commandText.Append("  tb2.CHIEU_CAO ");
            commandText.Append("FROM ");
            commandText.Append("  (SELECT level-1 THANG_TUOI FROM dual CONNECT BY level <= 61 ");
            commandText.Append("  ) tb1 ");
            commandText.Append("LEFT JOIN ");
            commandText.Append("  (SELECT SO_DO_CO_THE_ID, ");
            commandText.Append("    NGAY_DO, ");
            commandText.Append("    CHIEU_CAO, ");
            commandText.Append("    THANG_TUOI ");
            commandText.Append("  FROM ");
            commandText.Append("    (SELECT sdct.SO_DO_CO_THE_ID, ");
            commandText.Append("      sdct.ngay_do, ");
            commandText.Append("      MAX(sdct.NGAY_DO) OVER (PARTITION BY ");
            commandText.Append("      CASE ");
            commandText.Append("        WHEN extract(DAY FROM sdct.NGAY_DO) < extract(DAY FROM dt.NGAY_SINH) ");
            commandText.Append("        THEN TO_CHAR(extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM dt.NGAY_SINH) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM dt.NGAY_SINH))) - 1) ");
            commandText.Append("        WHEN extract(DAY FROM sdct.NGAY_DO) >= extract(DAY FROM dt.NGAY_SINH) ");
            commandText.Append("        THEN TO_CHAR(extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM dt.NGAY_SINH) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM dt.NGAY_SINH)))) ");
            commandText.Append("        ELSE '' ");
            commandText.Append("      END) AS max_ngay_do, ");
            commandText.Append("      sdct.CHIEU_CAO, ");
            commandText.Append("      CASE ");
            commandText.Append("        WHEN extract(DAY FROM sdct.NGAY_DO) < extract(DAY FROM dt.NGAY_SINH) ");
            commandText.Append("        THEN TO_CHAR(extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM dt.NGAY_SINH) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM dt.NGAY_SINH))) - 1) ");
            commandText.Append("        WHEN extract(DAY FROM sdct.NGAY_DO) >= extract(DAY FROM dt.NGAY_SINH) ");
            commandText.Append("        THEN TO_CHAR(extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM dt.NGAY_SINH) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM dt.NGAY_SINH)))) ");
            commandText.Append("        ELSE '' ");
            commandText.Append("      END AS THANG_TUOI ");
            commandText.Append("    FROM DOI_TUONG_2 dt ");
            commandText.Append("    JOIN SO_DO_CO_THE sdct ");
            commandText.Append("    ON dt.DOI_TUONG_2_ID    = sdct.DOI_TUONG_ID ");
            commandText.Append("    WHERE sdct.DOI_TUONG_ID = :pDOI_TUONG_ID ");
            commandText.Append("    AND sdct.IS_ACTIVE      = 0 ");
            commandText.Append("    ORDER BY sdct.NGAY_DO ");
            commandText.Append("    ) ");
            commandText.Append("  WHERE NGAY_DO           = max_ngay_do ");
            commandText.Append("  ) tb2 ON tb1.THANG_TUOI = tb2.THANG_TUOI ");
            commandText.Append("ORDER BY tb1.THANG_TUOI");
            var parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("pDOI_TUONG_ID", doiTuongId));
            var results = context.Database.SqlQuery<BieuDoDinhDuongBO>(
               commandText.ToString(),
               parameters.ToArray()).ToList();
            return results;
        }

        /// <summary>
        /// Quick search over DOI_TUONG_2 rows with IS_ACTIVE = 0: filters go inside the inner
        /// subquery, the keyword filter goes after the lookup joins, and the result is sorted and
        /// cut to one page.
        /// </summary>
        public List<DoiTuong_TimKiemNhanh> TimKiemNhanhDoiTuong_APITABLE(DieuKienTimKiemNhanhDoiTuong DIEU_KIEN)
        {
            var commandText = new StringBuilder();
            var parameters = new List<OracleParameter>();

            // Column aliases are what SqlQuery maps onto DoiTuong_TimKiemNhanh properties;
            // ngay_sinh is a dd/mm/yyyy string for display, while ngay_sinh_sx keeps the raw date
            // so the final ORDER BY sorts chronologically.
            commandText.AppendLine(@" select  DISTINCT dt.DOI_TUONG_2_ID doi_tuong_id, dt.MA_DOI_TUONG, dt.HO_TEN ,
                                                TO_CHAR(dt.NGAY_SINH, 'dd/mm/yyyy') ngay_sinh , dt.NGAY_SINH ngay_sinh_sx, dt.GIOI_TINH                                     ,
                                                dtoc.DAN_TOC_ID,dtoc.TEN_DAN_TOC ,dt.SO_DIEN_THOAI dien_thoai ,dt.MA_DINH_DANH,
                                                t.TENTINH ho_khau_tinh ,t.TINH_ID ho_khau_tinh_id, h.TENHUYEN ho_khau_huyen,h.HUYEN_ID ho_khau_huyen_id,
                                                x.TENXA ho_khau_xa,x.XA_ID ho_khau_xa_id, ta.TEN_THON_AP ho_khau_thon_ap, ta.THON_AP_ID ho_khau_thon_ap_id,dt.DIA_CHI ho_khau_dia_chi  ,
                                                t_tt.TENTINH tam_tru_tinh,t_tt.TINH_ID tam_tru_tinh_id,h_tt.TENHUYEN tam_tru_huyen,h_tt.HUYEN_ID tam_tru_huyen_id,
                                                x_tt.TENXA tam_tru_xa,x_tt.XA_ID tam_tru_xa_id,ta_tt.TEN_THON_AP tam_tru_thon_ap,ta_tt.THON_AP_ID tam_tru_thon_ap_id, dt.DIA_CHI_DANG_KY tam_tru_dia_chi ,
                                                dt.TIEM_CHUNG_DAY_DU, TO_CHAR(dt.NGAY_TIEM_CHUNG_DAY_DU, 'dd/mm/yyyy') NGAY_TIEM_CHUNG_DAY_DU, dt.SO_MUI_UVSS_ME_TIEM, dt.TRE_DUOC_BAO_VE_UVSS bao_ve_uvss, dt.NGUNG_THEO_DOI, dt.NGUOI_CHAM_SOC,
                                                dt.TEN_ME ho_ten_me, dt.DIEN_THOAI_ME, dt.NAM_SINH_ME, dt.CMT_ME,
                                                dt.TEN_BO ho_ten_bo, dt.DIEN_THOAI_BO, dt.NAM_SINH_BO, dt.CMT_BO,
                                                dt.TEN_NGUOI_BAO_HO ho_ten_nguoi_giam_ho, dt.DIEN_THOAI_NGUOI_BAO_HO dien_thoai_nguoi_giam_ho, dt.NAM_SINH_NGUOI_BAO_HO nam_sinh_nguoi_giam_ho,
                                                dt.CMT_NGUOI_BAO_HO cmt_nguoi_giam_ho, 
                                                dt.GHI_CHU
                                        from 
                                            (select * from doi_tuong_2
    
                                            where is_active = 0");
            // loai_dia_chi picks which address columns the area filters use: 1 means
            // TINH_ID/HUYEN_ID/XA_ID/THON_AP_ID, 2 means the *_DANG_KY_ID columns, and any other
            // value, including a null that converts to 0, matches either set.
            if (Convert.ToInt32(DIEU_KIEN.loai_dia_chi) == 1)
            {
                if (DIEU_KIEN.tinh_id != null)
                {
                    // These columns are the ones joined below as the ho_khau_* address, and each
                    // level given is ANDed, so tinh_id plus xa_id must both match.
                    commandText.AppendLine(@" and  tinh_id = :tinh_id2 ");
                    parameters.Add(new OracleParameter("tinh_id2", DIEU_KIEN.tinh_id));
                }
                if (DIEU_KIEN.huyen_id != null)
                {
                    commandText.AppendLine(@" and huyen_id = :huyen_id2 ");
                    parameters.Add(new OracleParameter("huyen_id2", DIEU_KIEN.huyen_id));
                }
                if (DIEU_KIEN.xa_id != null)
                {
                    commandText.AppendLine(@" and xa_id = :xa_id2 ");
                    parameters.Add(new OracleParameter("xa_id2", DIEU_KIEN.xa_id));
                }
                if (DIEU_KIEN.thon_ap_id != null)
                {
                    commandText.AppendLine(@" and thon_ap_id = :thon_ap_id2 ");
                    parameters.Add(new OracleParameter("thon_ap_id2", DIEU_KIEN.thon_ap_id));
                }
            }
            else if (Convert.ToInt32(DIEU_KIEN.loai_dia_chi) == 2)
            {
                // These *_DANG_KY_ID columns are the ones joined below as the tam_tru_* address.
                if (DIEU_KIEN.tinh_id != null)
                {
                    commandText.AppendLine(@" and tinh_dang_ky_id = :tinh_id1 ");
                    parameters.Add(new OracleParameter("tinh_id1", DIEU_KIEN.tinh_id));
                }
                if (DIEU_KIEN.huyen_id != null)
                {
                    commandText.AppendLine(@" and huyen_dang_ky_id = :huyen_id1 ");
                    parameters.Add(new OracleParameter("huyen_id1", DIEU_KIEN.huyen_id));
                }
                if (DIEU_KIEN.xa_id != null)
                {
                    commandText.AppendLine(@" and xa_dang_ky_id = :xa_id1 ");
                    parameters.Add(new OracleParameter("xa_id1", DIEU_KIEN.xa_id));
                }
                if (DIEU_KIEN.thon_ap_id != null)
                {
                    commandText.AppendLine(@" and thon_ap_dang_ky_id = :thon_ap_id1 ");
                    parameters.Add(new OracleParameter("thon_ap_id1", DIEU_KIEN.thon_ap_id));
                }
                
            }
            else
            {
                // Each level accepts a match on either address set; the same value is bound twice
                // because the SQL text names two placeholders, and parameters are added in the
                // order they appear in the text.
                if (DIEU_KIEN.tinh_id != null)
                {
                    commandText.AppendLine(@" and (tinh_dang_ky_id = :tinh_id1 or tinh_id = :tinh_id2) ");
                    parameters.Add(new OracleParameter("tinh_id1", DIEU_KIEN.tinh_id));
                    parameters.Add(new OracleParameter("tinh_id2", DIEU_KIEN.tinh_id));
                }
                if (DIEU_KIEN.huyen_id != null)
                {
                    commandText.AppendLine(@" and (huyen_dang_ky_id = :huyen_id1 or huyen_id = :huyen_id2) ");
                    parameters.Add(new OracleParameter("huyen_id1", DIEU_KIEN.huyen_id));
                    parameters.Add(new OracleParameter("huyen_id2", DIEU_KIEN.huyen_id));
                }
                if (DIEU_KIEN.xa_id != null)
                {
                    commandText.AppendLine(@" and (xa_dang_ky_id = :xa_id1 or xa_id = :xa_id2) ");
                    parameters.Add(new OracleParameter("xa_id1", DIEU_KIEN.xa_id));
                    parameters.Add(new OracleParameter("xa_id2", DIEU_KIEN.xa_id));
                }
                if (DIEU_KIEN.thon_ap_id != null)
                {
                    commandText.AppendLine(@" and (thon_ap_dang_ky_id = :thon_ap_id1 or thon_ap_id = :thon_ap_id2) ");
                    parameters.Add(new OracleParameter("thon_ap_id1", DIEU_KIEN.thon_ap_id));
                    parameters.Add(new OracleParameter("thon_ap_id2", DIEU_KIEN.thon_ap_id));
                }

            }
            // The bound value goes through to_date with 'dd/mm/yyyy', so tungay must be a string
            // in that form; trunc drops the time of day so the bound date itself is included.
            if (DIEU_KIEN.tungay != null)
            {
                commandText.AppendLine(@" and trunc(ngay_sinh) >= to_date(:ngay_sinh_tu_ngay, 'dd/mm/yyyy') ");
                parameters.Add(new OracleParameter("ngay_sinh_tu_ngay", DIEU_KIEN.tungay));
            }
            if (DIEU_KIEN.toingay != null)
            {
                // Inclusive upper bound: toingay 31/12/2020 keeps a child born at 15:00 that day
                // because the birth date is truncated before comparing.
                commandText.AppendLine(@" and trunc(ngay_sinh) <= to_date(:ngay_sinh_toi_ngay, 'dd/mm/yyyy') ");
                parameters.Add(new OracleParameter("ngay_sinh_toi_ngay", DIEU_KIEN.toingay));
            }
            if (DIEU_KIEN.gioi_tinh != null)
            {
                commandText.AppendLine(@" and gioi_tinh = :gioi_tinh ");
                parameters.Add(new OracleParameter("gioi_tinh", DIEU_KIEN.gioi_tinh));
            }
            // don_vi_tao 1 keeps only records whose nguoi_tao equals userId, 2 keeps only those
            // created by someone else, and any other value adds no filter; the placeholder is
            // named don_vi_tao but carries userId.
            if (Convert.ToInt32(DIEU_KIEN.don_vi_tao) == 1)
            {
                commandText.AppendLine(@" and nguoi_tao =:don_vi_tao ");
                parameters.Add(new OracleParameter("don_vi_tao", DIEU_KIEN.userId));
            }
            else if (Convert.ToInt32(DIEU_KIEN.don_vi_tao) == 2)
            {
                commandText.AppendLine(@" and nguoi_tao !=:don_vi_tao ");
                parameters.Add(new OracleParameter("don_vi_tao", DIEU_KIEN.userId));
            }
            if (DIEU_KIEN.dan_toc_id != null)
            {
                commandText.AppendLine(@" and dan_toc_id =:dan_toc_id ");
                parameters.Add(new OracleParameter("dan_toc_id", DIEU_KIEN.dan_toc_id));
            }


            // Closes the filtered subquery, then left-joins lookups for ethnicity and both address
            // hierarchies; the IS_ACTIVE test sits in each ON clause so a missing or inactive
            // lookup row yields null names instead of dropping the record.
            commandText.AppendLine(@" ) dt    
   
                                        LEFT JOIN DAN_TOC dtoc  ON dtoc.DAN_TOC_ID = dt.DAN_TOC_ID    AND dtoc.IS_ACTIVE =0  
                                        LEFT JOIN TINH t   ON t.TINH_ID    = dt.TINH_ID   AND t.IS_ACTIVE =0  
                                        LEFT JOIN HUYEN h  ON h.HUYEN_ID   = dt.HUYEN_ID   AND h.IS_ACTIVE =0  
                                        LEFT JOIN XA x   ON x.XA_ID      = dt.XA_ID   AND x.IS_ACTIVE =0  
                                        LEFT JOIN THON_AP ta  ON ta.THON_AP_ID = dt.THON_AP_ID  AND ta.IS_ACTIVE =0  
                                        LEFT JOIN TINH t_tt   ON t_tt.TINH_ID    = dt.TINH_DANG_KY_ID    AND t_tt.IS_ACTIVE =0  
                                        LEFT JOIN HUYEN h_tt    ON h_tt.HUYEN_ID   = dt.HUYEN_DANG_KY_ID     AND h_tt.IS_ACTIVE =0  
                                        LEFT JOIN XA x_tt    ON x_tt.XA_ID      = dt.XA_DANG_KY_ID    AND x_tt.IS_ACTIVE =0  
                                        LEFT JOIN THON_AP ta_tt    ON ta_tt.THON_AP_ID = dt.THON_AP_DANG_KY_ID   AND ta_tt.IS_ACTIVE =0      
    
                                    WHERE dt.is_active = 0  ");
            // An empty or null keyword skips this filter; otherwise the keyword is matched as a
            // substring with instr against codes, phone numbers, ID numbers and the *_en name
            // columns.
            if (!String.IsNullOrEmpty(DIEU_KIEN.tu_khoa))
            {
                // The lowercased keyword is run through ConvertToUnSign and written back into
                // DIEU_KIEN, so the caller's object holds the converted keyword after this call.
                DIEU_KIEN.tu_khoa = CommonConvert.ConvertToUnSign(DIEU_KIEN.tu_khoa.ToLower());
                commandText.AppendLine(@" AND (instr(ma_doi_tuong, :tu_khoa1) > 0
                                             or instr(ma_dinh_danh, :tu_khoa2) > 0
                                             or instr(ho_ten_en, :tu_khoa3) > 0
                                             or instr(ten_me_en, :tu_khoa4) > 0 
                                             or instr(ten_bo_en, :tu_khoa5) > 0
                                             or instr(ten_nguoi_bao_ho_en, :tu_khoa6) > 0
                                              or instr(so_dien_thoai, :tu_khoa7) > 0
                                              or instr(dien_thoai_me, :tu_khoa8) > 0
                                              or instr(dien_thoai_bo, :tu_khoa9) > 0
                                              or instr(dien_thoai_nguoi_bao_ho, :tu_khoa10) > 0
                                              or instr(cmt_me, :tu_khoa11) > 0
                                              or instr(cmt_bo, :tu_khoa12) > 0
                                              or instr(cmt_nguoi_bao_ho, :tu_khoa13) > 0
                                                                        )");
                // Thirteen placeholders appear in the keyword clause, so the same trimmed value is
                // added thirteen times, in the same order as tu_khoa1 to tu_khoa13 appear.
                parameters.Add(new OracleParameter("tu_khoa1", DIEU_KIEN.tu_khoa.ToString().Trim()));
                parameters.Add(new OracleParameter("tu_khoa2", DIEU_KIEN.tu_khoa.ToString().Trim()));
                parameters.Add(new OracleParameter("tu_khoa3", DIEU_KIEN.tu_khoa.ToString().Trim()));
                parameters.Add(new OracleParameter("tu_khoa4", DIEU_KIEN.tu_khoa.ToString().Trim()));
                parameters.Add(new OracleParameter("tu_khoa5", DIEU_KIEN.tu_khoa.ToString().Trim()));
                parameters.Add(new OracleParameter("tu_khoa6", DIEU_KIEN.tu_khoa.ToString().Trim()));
                parameters.Add(new OracleParameter("tu_khoa7", DIEU_KIEN.tu_khoa.ToString().Trim()));
                parameters.Add(new OracleParameter("tu_khoa8", DIEU_KIEN.tu_khoa.ToString().Trim()));
                parameters.Add(new OracleParameter("tu_khoa9", DIEU_KIEN.tu_khoa.ToString().Trim()));
                parameters.Add(new OracleParameter("tu_khoa10", DIEU_KIEN.tu_khoa.ToString().Trim()));
                parameters.Add(new OracleParameter("tu_khoa11", DIEU_KIEN.tu_khoa.ToString().Trim()));
                parameters.Add(new OracleParameter("tu_khoa12", DIEU_KIEN.tu_khoa.ToString().Trim()));
                parameters.Add(new OracleParameter("tu_khoa13", DIEU_KIEN.tu_khoa.ToString().Trim()));
            }
            // Newest births come first, with ties on birth date ordered by name; both columns come
            // from the DISTINCT select list.
            commandText.AppendLine(@" order by ngay_sinh_sx desc, dt.ho_ten");
            // SqlQuery returns a DbRawSqlQuery, which is not an IQueryable, so Skip and Take run
            // in memory after all matching rows are read; page 3 with size 20 skips 40 and keeps
            // rows 41–60, and a page number of 0 or less skips nothing.
            var Datas = context.Database.SqlQuery<DoiTuong_TimKiemNhanh>(
            commandText.ToString(),
            parameters.ToArray()).Skip((DIEU_KIEN.value_page_number - 1) * DIEU_KIEN.value_page_size).Take(DIEU_KIEN.value_page_size).ToList();
            return Datas;
        }
    }
}
