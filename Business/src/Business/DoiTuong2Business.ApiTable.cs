/*
 * Builds parameterized Oracle SQL over the DOI_TUONG_2 table and its lookup tables, then runs it
 * through this.context.Database.SqlQuery to return either a match count, one projected record or
 * one full entity row. Each method appends optional predicates to a StringBuilder. For each
 * placeholder it adds an OracleParameter, in the same order the placeholders appear in the text.
 * Only rows with is_active = 0 are considered, in the main table and in every joined lookup. The
 * methods share no state besides the context, but the count method writes a converted keyword back
 * into DIEU_KIEN.tu_khoa on the caller's object.
 */
using Business.CommonBusiness.API_TB;
using Business.CommonHelper;
using Model.TCMR;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
       // tìm kiếm nhanh đối tượng
        public int TongDoiTuongTimKiemNhanh_APITABLE(DieuKienTimKiemNhanhDoiTuong DIEU_KIEN)
        {
            var sql = new StringBuilder();
            // Each placeholder appended below gets its own entry here, even when the same value is
            // bound twice, so every name in the text has one parameter and the list order follows
            // the text order.
            var parameters = new List<OracleParameter>();


            // Row filters go inside this inner select on doi_tuong_2, so they narrow rows before
            // the lookup joins. The statement stays open here until the join text closes it, so
            // every predicate added in between must start with "and".
            sql.AppendLine(@" select  Count(*)
                                         from 
                                            (select * from doi_tuong_2
    
                                            where is_active = 0");
            // loai_dia_chi picks which address the area filter uses: 1 checks tinh_id, huyen_id,
            // xa_id and thon_ap_id; 2 checks the matching dang_ky columns. Any other value takes
            // the last branch and accepts a match on either address, and that includes null, which
            // Convert.ToInt32 turns into 0.
            if (Convert.ToInt32(DIEU_KIEN.loai_dia_chi) == 1)
            {
                // Each level is independent, so any subset of the four ids may be given; a null id
                // adds no condition at that level.
                if (DIEU_KIEN.tinh_id != null)
                {
                    sql.AppendLine(" and  tinh_id = :tinh_id2 ");
                    parameters.Add(new OracleParameter("tinh_id2", DIEU_KIEN.tinh_id));
                }
                if (DIEU_KIEN.huyen_id != null)
                {
                    sql.AppendLine(" and huyen_id = :huyen_id2 ");
                    parameters.Add(new OracleParameter("huyen_id2", DIEU_KIEN.huyen_id));
                }
                if (DIEU_KIEN.xa_id != null)
                {
                    sql.AppendLine(" and xa_id = :xa_id2 ");
                    parameters.Add(new OracleParameter("xa_id2", DIEU_KIEN.xa_id));
                }
                if (DIEU_KIEN.thon_ap_id != null)
                {
                    sql.AppendLine(" and thon_ap_id = :thon_ap_id2 ");
                    parameters.Add(new OracleParameter("thon_ap_id2", DIEU_KIEN.thon_ap_id));
                }
            }
          else  if (Convert.ToInt32(DIEU_KIEN.loai_dia_chi) == 2)
            {
                // Suffix 1 marks the dang_ky columns here and in the combined branch, and suffix 2
                // marks the other columns, so names stay distinct when the combined branch binds
                // both.
                if (DIEU_KIEN.tinh_id != null)
                {
                    sql.AppendLine(" and tinh_dang_ky_id = :tinh_id1 ");
                    parameters.Add(new OracleParameter("tinh_id1", DIEU_KIEN.tinh_id));
                }
                if (DIEU_KIEN.huyen_id != null)
                {
                    sql.AppendLine(" and huyen_dang_ky_id = :huyen_id1 ");
                    parameters.Add(new OracleParameter("huyen_id1", DIEU_KIEN.huyen_id));
                }
                if (DIEU_KIEN.xa_id != null)
                {
                    sql.AppendLine(" and xa_dang_ky_id = :xa_id1 ");
                    parameters.Add(new OracleParameter("xa_id1", DIEU_KIEN.xa_id));
                }
                if (DIEU_KIEN.thon_ap_id != null)
                {
                    sql.AppendLine(" and thon_ap_dang_ky_id = :thon_ap_id1 ");
                    parameters.Add(new OracleParameter("thon_ap_id1", DIEU_KIEN.thon_ap_id));
                }
            }
            else
            {  // cả 2 địa chỉ
                // Example: tinh_id = 5 and huyen_id = null append " and (tinh_dang_ky_id =
                // :tinh_id1 or tinh_id = :tinh_id2)" with two parameters both holding 5. A row
                // then passes if either address lies in province 5. Each level is ORed on its own,
                // so the province and the district may match on different addresses.
                if (DIEU_KIEN.tinh_id != null)
                {
                    sql.AppendLine(" and (tinh_dang_ky_id = :tinh_id1 or tinh_id = :tinh_id2) ");
                    parameters.Add(new OracleParameter("tinh_id1", DIEU_KIEN.tinh_id));
                    parameters.Add(new OracleParameter("tinh_id2", DIEU_KIEN.tinh_id));
                }
                if (DIEU_KIEN.huyen_id != null)
                {
                    sql.AppendLine(" and (huyen_dang_ky_id = :huyen_id1 or huyen_id = :huyen_id2) ");
                    parameters.Add(new OracleParameter("huyen_id1", DIEU_KIEN.huyen_id));
                    parameters.Add(new OracleParameter("huyen_id2", DIEU_KIEN.huyen_id));
                }
                if (DIEU_KIEN.xa_id != null)
                {
                    sql.AppendLine(" and (xa_dang_ky_id = :xa_id1 or xa_id = :xa_id2) ");
                    parameters.Add(new OracleParameter("xa_id1", DIEU_KIEN.xa_id));
                    parameters.Add(new OracleParameter("xa_id2", DIEU_KIEN.xa_id));
                }
                if (DIEU_KIEN.thon_ap_id != null)
                {
                    sql.AppendLine(" and (thon_ap_dang_ky_id = :thon_ap_id1 or thon_ap_id = :thon_ap_id2) ");
                    parameters.Add(new OracleParameter("thon_ap_id1", DIEU_KIEN.thon_ap_id));
                    parameters.Add(new OracleParameter("thon_ap_id2", DIEU_KIEN.thon_ap_id));
                }
            }

            // tungay and toingay are bound as text and parsed by to_date, so they must be in
            // dd/mm/yyyy form. trunc drops the time of day, which makes both bounds inclusive by
            // whole date: toingay '31/12/2020' still keeps a birth recorded at 23:00 on that day.
            if (DIEU_KIEN.tungay != null)
            {
                sql.AppendLine(" and trunc(ngay_sinh) >= to_date(:ngay_sinh_tu_ngay, 'dd/mm/yyyy') ");
                parameters.Add(new OracleParameter("ngay_sinh_tu_ngay", DIEU_KIEN.tungay));
            }
            if (DIEU_KIEN.toingay != null)
            {
                sql.AppendLine(" and trunc(ngay_sinh) <= to_date(:ngay_sinh_toi_ngay, 'dd/mm/yyyy') ");
                parameters.Add(new OracleParameter("ngay_sinh_toi_ngay", DIEU_KIEN.toingay));
            }


            //lọc theo giới tính
            if (DIEU_KIEN.gioi_tinh != null)
            {
                sql.AppendLine(" and gioi_tinh = :gioi_tinh ");
                parameters.Add(new OracleParameter("gioi_tinh", DIEU_KIEN.gioi_tinh));
            }
            // don_vi_tao 1 keeps only records whose nguoi_tao equals DIEU_KIEN.userId, 2 keeps
            // only records made by anyone else, and other values add no creator filter. Both
            // branches bind the same name, which works because only one of them runs. With a null
            // userId, or a null nguoi_tao, neither comparison is true, so such rows drop out under
            // 1 and 2.
            if (Convert.ToInt32(DIEU_KIEN.don_vi_tao) == 1)
            {
                sql.AppendLine(" and nguoi_tao =:don_vi_tao ");
                parameters.Add(new OracleParameter("don_vi_tao", DIEU_KIEN.userId));
            }
            else if (Convert.ToInt32(DIEU_KIEN.don_vi_tao) == 2)
            {
                sql.AppendLine(" and nguoi_tao !=:don_vi_tao ");
                parameters.Add(new OracleParameter("don_vi_tao", DIEU_KIEN.userId));
            }
            if (DIEU_KIEN.dan_toc_id != null)
            {
                sql.AppendLine(" and dan_toc_id =:dan_toc_id ");
                parameters.Add(new OracleParameter("dan_toc_id", DIEU_KIEN.dan_toc_id));
            }

            // Closes the inner select as dt and left-joins the lookup tables for both addresses. A
            // left join keeps dt rows whose lookup row is missing or inactive, so these joins do
            // not remove rows from the count.
            sql.AppendLine(@" ) dt    
   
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

            if (!String.IsNullOrEmpty(DIEU_KIEN.tu_khoa))
            {
                // The keyword is lowercased and passed through ConvertToUnSign, and the result is
                // stored back in DIEU_KIEN.tu_khoa, so a caller that reuses the same object sees
                // the converted text. instr is case-sensitive, so only this converted form is
                // searched for.
                DIEU_KIEN.tu_khoa = CommonConvert.ConvertToUnSign(DIEU_KIEN.tu_khoa.ToLower());
                // A row matches if any one of these columns contains the keyword as a substring.
                // The columns are the code and id fields, the _en name columns, phone numbers and
                // identity numbers. Unlike the earlier filters, this condition sits in the outer
                // WHERE, after the joins.
                sql.AppendLine(@" AND (instr(ma_doi_tuong, :tu_khoa1) > 0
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

                // Thirteen copies of the same trimmed value, one per placeholder tu_khoa1 to
                // tu_khoa13, added in the order they appear in the text.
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
            // Count(*) always yields exactly one row, so FirstOrDefault returns the count itself,
            // which is 0 when nothing matches.
            return this.context.Database.SqlQuery<int>(sql.ToString(), parameters.ToArray()).FirstOrDefault();
        }


        /// <summary>
        /// Loads one active record by doi_tuong_id. The ethnicity and both address sets come back
        /// with names and ids resolved from the lookup tables.
        /// </summary>
        public DoiTuong_TimKiemNhanh GetThongTinDoiTuong_APITABLE(int phanloai,decimal? userId,decimal? doi_tuong_id)
        {
            var sql = new StringBuilder();
            var parameters = new List<OracleParameter>();

            // Aliases such as ho_khau_tinh, tam_tru_xa and ho_ten_nguoi_giam_ho are the column
            // names SqlQuery maps onto DoiTuong_TimKiemNhanh properties, so renaming one requires
            // renaming the matching property. Dates come back as dd/mm/yyyy text, not as date
            // values. DISTINCT collapses identical rows if a join yields more than one.
            sql.AppendLine(@" select  DISTINCT dt.DOI_TUONG_2_ID doi_tuong_id, dt.MA_DOI_TUONG, dt.HO_TEN ,
                                            TO_CHAR(dt.NGAY_SINH, 'dd/mm/yyyy') ngay_sinh , dt.GIOI_TINH                                     ,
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
                             
                                      FROM DOI_TUONG_2 dt 
                                      LEFT JOIN DAN_TOC dtoc  ON dtoc.DAN_TOC_ID = dt.DAN_TOC_ID    AND dtoc.IS_ACTIVE =0  
                                      LEFT JOIN TINH t   ON t.TINH_ID    = dt.TINH_ID   AND t.IS_ACTIVE =0  
                                      LEFT JOIN HUYEN h  ON h.HUYEN_ID   = dt.HUYEN_ID   AND h.IS_ACTIVE =0  
                                      LEFT JOIN XA x   ON x.XA_ID      = dt.XA_ID   AND x.IS_ACTIVE =0  
                                      LEFT JOIN THON_AP ta  ON ta.THON_AP_ID = dt.THON_AP_ID  AND ta.IS_ACTIVE =0  
                                      LEFT JOIN TINH t_tt   ON t_tt.TINH_ID    = dt.TINH_DANG_KY_ID    AND t_tt.IS_ACTIVE =0  
                                      LEFT JOIN HUYEN h_tt    ON h_tt.HUYEN_ID   = dt.HUYEN_DANG_KY_ID     AND h_tt.IS_ACTIVE =0  
                                      LEFT JOIN XA x_tt    ON x_tt.XA_ID      = dt.XA_DANG_KY_ID    AND x_tt.IS_ACTIVE =0  
                                      LEFT JOIN THON_AP ta_tt    ON ta_tt.THON_AP_ID = dt.THON_AP_DANG_KY_ID   AND ta_tt.IS_ACTIVE =0  
                           
                                      WHERE dt.IS_ACTIVE     =0 
                                      AND   dt.doi_tuong_2_id =:doi_tuong_id");

            // Only phanloai 1 and 2 limit the lookup to the creator. Other values return the
            // record whoever created it. A null userId under 1 or 2 compares nguoi_tao to null,
            // which matches no row.
                // This parameter is added before userId, matching the order of :doi_tuong_id and
                // :userId in the text, so positional binding gives the same result.
                parameters.Add(new OracleParameter("doi_tuong_id", doi_tuong_id));
            if (phanloai == 2 || phanloai == 1)
            {
                sql.AppendLine(" and nguoi_tao = :userId");
                parameters.Add(new OracleParameter("userId", userId));

            }

            // FirstOrDefault returns null when no row survives the id, active and creator
            // conditions.
            return this.context.Database.SqlQuery<DoiTuong_TimKiemNhanh>(sql.ToString(), parameters.ToArray()).FirstOrDefault();
        }


        /// <summary>
        /// Fetches the full DOI_TUONG_2 row for one active id, optionally limited to an area where
        /// each non-null level must match either the address column or its dang_ky counterpart.
        /// Example: tinhId = 1 and huyenId = 10 accept a row with tinh_id = 1 and huyen_dang_ky_id
        /// = 10, since each level is checked on its own. No thon_ap or creator condition is
        /// applied.
        /// </summary>
        public DOI_TUONG_2 GetThongTinDoiTuongDelete_APITABLE(int? tinhId, int? huyenId, int? xaId, decimal? doi_tuong_id)
        {
            var sql = new StringBuilder();
            var parameters = new List<OracleParameter>();

            // Only dt.* is selected, so the left joins add no columns to the result, and as outer
            // joins they drop no rows; the result maps straight onto DOI_TUONG_2.
            sql.AppendLine(@" SELECT  
                                                dt.*
                             
                                      FROM DOI_TUONG_2 dt 
                                      LEFT JOIN DAN_TOC dtoc  ON dtoc.DAN_TOC_ID = dt.DAN_TOC_ID    AND dtoc.IS_ACTIVE =0  
                                      LEFT JOIN TINH t   ON t.TINH_ID    = dt.TINH_ID   AND t.IS_ACTIVE =0  
                                      LEFT JOIN HUYEN h  ON h.HUYEN_ID   = dt.HUYEN_ID   AND h.IS_ACTIVE =0  
                                      LEFT JOIN XA x   ON x.XA_ID      = dt.XA_ID   AND x.IS_ACTIVE =0  
                                      LEFT JOIN THON_AP ta  ON ta.THON_AP_ID = dt.THON_AP_ID  AND ta.IS_ACTIVE =0  
                                      LEFT JOIN TINH t_tt   ON t_tt.TINH_ID    = dt.TINH_DANG_KY_ID    AND t_tt.IS_ACTIVE =0  
                                      LEFT JOIN HUYEN h_tt    ON h_tt.HUYEN_ID   = dt.HUYEN_DANG_KY_ID     AND h_tt.IS_ACTIVE =0  
                                      LEFT JOIN XA x_tt    ON x_tt.XA_ID      = dt.XA_DANG_KY_ID    AND x_tt.IS_ACTIVE =0  
                                      LEFT JOIN THON_AP ta_tt    ON ta_tt.THON_AP_ID = dt.THON_AP_DANG_KY_ID   AND ta_tt.IS_ACTIVE =0  
                           
                                      WHERE dt.IS_ACTIVE     =0 
                                      AND   dt.doi_tuong_2_id =:doi_tuong_id");
            // doi_tuong_id is bound first because :doi_tuong_id comes first in the text, and the
            // area parameters follow in the order of their placeholders.
            parameters.Add(new OracleParameter("doi_tuong_id", doi_tuong_id));

            // Each area level is optional; with all three null, only the id and is_active checks
            // remain.
            if (tinhId != null)
            {
                sql.AppendLine(" and (dt.tinh_id=:tinhId_1 or dt.tinh_dang_ky_id=:tinhId_2)");
                parameters.Add(new OracleParameter("tinhId_1", tinhId));
                parameters.Add(new OracleParameter("tinhId_2", tinhId));
            }
            if (huyenId != null)
            {
                sql.AppendLine(" and (dt.huyen_id=:huyenId_1 or dt.huyen_dang_ky_id=:huyenId_2)");
                parameters.Add(new OracleParameter("huyenId_1", huyenId));
                parameters.Add(new OracleParameter("huyenId_2", huyenId));
            }
            if (xaId != null)
            {
                // xa columns are qualified with dt because x and x_tt also expose XA_ID. tinh_id
                // and huyen_id are qualified the same way, since the lookup tables carry
                // same-named columns.
                sql.AppendLine(" and (dt.xa_id=:xaId_1 or dt.xa_dang_ky_id=:xaId_2)");
                parameters.Add(new OracleParameter("xaId_1", xaId));
                parameters.Add(new OracleParameter("xaId_2", xaId));
            }

            // Returns null when the id is absent or inactive, or when the row falls outside the
            // given area.
            return this.context.Database.SqlQuery<DOI_TUONG_2>(sql.ToString(), parameters.ToArray()).FirstOrDefault();
        }
    }
}
