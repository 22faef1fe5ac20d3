/*
 * Builds SQL text that reads dt2 rows with a composed address column, runs a filtered listing
 * query through Dapper, and maps a select-box status value to another code.
 * GetThongTinDoiTuongRawQuery returns only the opening SELECT list, ending in a comma, so a caller
 * has to add more columns and a FROM clause defining its aliases.
 * GetDSDoiTuongTruyVanSoLieuTiemFilter writes its own column list and gets both the FROM/WHERE
 * text and the bind parameters from GetStringBuilder_TruyVanSolieuTiemFilter. It then adds
 * ordering and runs the query. Both address expressions join the free-text address with
 * TEN_THON_AP, TENXA, TENHUYEN and TENTINH in that order, leaving out any part that is null.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Text;
using Model;
using System.Linq.Expressions;
using Dapper;
using Business.CommonBusiness;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<Model.TCMR.LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Returns a fixed SELECT head, not a complete statement. It ends with a comma after
        /// DIA_CHI, so the caller must append at least one more column and a FROM clause that
        /// defines dt2, ta, x, h and t. NGAY_SINH comes back as text in dd/mm/yyyy form, not as a
        /// date, so whatever maps these rows needs a string field for it.
        /// </summary>
        public string GetThongTinDoiTuongRawQuery()
        {
            // When dt2.DIA_CHI is present, it comes first and ', ' goes before each further
            // present part, in the order TEN_THON_AP, TENXA, TENHUYEN, TENTINH. When it is null,
            // the outer ELSE starts with TEN_THON_AP, or with TENXA if that is also null, and adds
            // no leading separator. Example: DIA_CHI '12 A', TEN_THON_AP null, TENXA 'X', TENHUYEN
            // 'H' and TENTINH 'T' take the ELSE of the TEN_THON_AP test and give '12 A, X, H, T'.
            // On Oracle, where || treats a NULL operand as empty text, arms ending in ELSE NULL
            // add nothing. If all five parts are null, the column is NULL.
            return @"SELECT dt2.DOI_TUONG_2_ID, 
                            dt2.MA_DOI_TUONG,
                            dt2.HO_TEN ,
                            TO_CHAR(dt2.NGAY_SINH, 'dd/mm/yyyy') NGAY_SINH,
                            dt2.GIOI_TINH,
                            CASE
                            WHEN dt2.DIA_CHI IS NOT NULL
                            THEN dt2.DIA_CHI
                              || (
                              CASE
                                WHEN ta.TEN_THON_AP IS NOT NULL
                                THEN ', '
                                  || ta.TEN_THON_AP
                                  || (
                                  CASE
                                    WHEN x.TENXA IS NOT NULL
                                    THEN ', '
                                      || x.TENXA
                                      || (
                                      CASE
                                        WHEN h.TENHUYEN IS NOT NULL
                                        THEN ', '
                                          || h.TENHUYEN
                                          || (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE NULL
                                          END)
                                        ELSE (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE NULL
                                          END)
                                      END)
                                    ELSE (
                                      CASE
                                        WHEN h.TENHUYEN IS NOT NULL
                                        THEN ', '
                                          || h.TENHUYEN
                                          || (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                          END)
                                        ELSE (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE NULL
                                          END)
                                      END)
                                  END)
                                ELSE (
                                  CASE
                                    WHEN x.TENXA IS NOT NULL
                                    THEN ', '
                                      || x.TENXA
                                      || (
                                      CASE
                                        WHEN h.TENHUYEN IS NOT NULL
                                        THEN ', '
                                          || h.TENHUYEN
                                          || (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE NULL
                                          END)
                                        ELSE (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE NULL
                                          END)
                                      END)
                                    ELSE (
                                      CASE
                                        WHEN h.TENHUYEN IS NOT NULL
                                        THEN ', '
                                          || h.TENHUYEN
                                          || (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                          END)
                                        ELSE (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE NULL
                                          END)
                                      END)
                                  END)
                              END)
                            ELSE (
                              CASE
                                WHEN ta.TEN_THON_AP IS NOT NULL
                                THEN ta.TEN_THON_AP
                                  || (
                                  CASE
                                    WHEN x.TENXA IS NOT NULL
                                    THEN ', '
                                      || x.TENXA
                                      || (
                                      CASE
                                        WHEN h.TENHUYEN IS NOT NULL
                                        THEN ', '
                                          || h.TENHUYEN
                                          || (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE NULL
                                          END)
                                        ELSE (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE NULL
                                          END)
                                      END)
                                    ELSE (
                                      CASE
                                        WHEN h.TENHUYEN IS NOT NULL
                                        THEN ', '
                                          || h.TENHUYEN
                                          || (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                          END)
                                        ELSE (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE NULL
                                          END)
                                      END)
                                  END)
                                ELSE (
                                  CASE
                                    WHEN x.TENXA IS NOT NULL
                                    THEN x.TENXA
                                      || (
                                      CASE
                                        WHEN h.TENHUYEN IS NOT NULL
                                        THEN ', '
                                          || h.TENHUYEN
                                          || (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE NULL
                                          END)
                                        ELSE (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE NULL
                                          END)
                                      END)
                                    ELSE (
                                      CASE
                                        WHEN h.TENHUYEN IS NOT NULL
                                        THEN ', '
                                          || h.TENHUYEN
                                          || (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                          END)
                                        ELSE (
                                          CASE
                                            WHEN t.TENTINH IS NOT NULL
                                            THEN ', '
                                              || t.TENTINH
                                            ELSE NULL
                                          END)
                                      END)
                                  END)
                              END)
                          END AS DIA_CHI,";
        }

        /// <summary>
        /// Lists rows for the given filter values, with formatted columns and a composed registered
        /// address, sorted by dt2.MA_DOI_TUONG. Every filter argument is passed unchanged to
        /// GetStringBuilder_TruyVanSolieuTiemFilter, which supplies the rest of the SQL and its
        /// bind parameters; this method adds only the select list and the ORDER BY. It returns the
        /// mapped rows, which may be an empty list, or null when running the query or reading its
        /// rows throws. Errors while building the SQL are not caught here.
        /// </summary>
        public List<DoiTuong_TruyVanSoLieuTiem> GetDSDoiTuongTruyVanSoLieuTiemFilter(int LOAI_DIA_CHI, decimal? KHU_VUC_ID, decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, decimal? THON_AP_ID,
            string TU_NGAY, string DEN_NGAY, int GIOI_TINH, List<int> TINH_TRANG, int TINH_TRANG_THEO_DOI, Int32 LOAI_TRUY_VAN)
        {

            Dapper.DynamicParameters args = new Dapper.DynamicParameters();
            // Accumulates the statement in a fixed order: plain columns, address, lst1 columns,
            // the builder's text, then ORDER BY. Each piece starts or ends with a space or a comma
            // so the joined parts form valid SQL.
            StringBuilder sql = new StringBuilder();
            // Follows the same composition rule as DIA_CHI in GetThongTinDoiTuongRawQuery, but is
            // built from dt2.DIA_CHI_DANG_KY and the _tt aliases, so the query has to join ta_tt,
            // x_tt, h_tt and t_tt. Example: DIA_CHI_DANG_KY null, TEN_THON_AP 'A', TENXA null,
            // TENHUYEN 'H' and TENTINH null give 'A' || ', H' || NULL. On Oracle that is 'A, H'.
            // With all five parts null, the column is NULL.
            string com_diachi = @" CASE WHEN dt2.DIA_CHI_DANG_KY IS NOT NULL THEN dt2.DIA_CHI_DANG_KY ||
                                  ( CASE WHEN ta_tt.TEN_THON_AP IS NOT NULL THEN ', ' || ta_tt.TEN_THON_AP  
                                    || (CASE WHEN x_tt.TENXA IS NOT NULL THEN ', ' || x_tt.TENXA 
                                        || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                             || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                 ELSE NULL END ) 
                                            ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                 ELSE NULL END )
                                            END ) 
                                    ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                            || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH
                                                ELSE 
                                                 (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                  ELSE NULL END ) 
                                                END ) 
                                           ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                    ELSE NULL END )  END )
                                    END )
                              ELSE  (CASE WHEN x_tt.TENXA IS NOT NULL THEN ', ' ||  x_tt.TENXA 
                                       || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                           || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                           ELSE NULL END ) 
                                       ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                  ELSE NULL END )  END ) 
                                    ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                            || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH
                                                ELSE 
                                                 (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                  ELSE NULL END ) 
                                                END ) 
                                           ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                    ELSE NULL END )  END )
                                    END ) 
                              END ) 
  
 
                            ELSE 
   
                                ( CASE WHEN ta_tt.TEN_THON_AP IS NOT NULL THEN ta_tt.TEN_THON_AP  
                                        || (CASE WHEN x_tt.TENXA IS NOT NULL THEN ', ' || x_tt.TENXA 
                                            || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                                 || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                     ELSE NULL END ) 
                                                ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                     ELSE NULL END )
                                                END ) 
                                        ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                                || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH
                                                    ELSE 
                                                     (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                      ELSE NULL END ) 
                                                    END ) 
                                               ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                        ELSE NULL END )  END )
                                        END )
                                  ELSE  (CASE WHEN x_tt.TENXA IS NOT NULL THEN  x_tt.TENXA 
                                           || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                               || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                               ELSE NULL END ) 
                                           ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                      ELSE NULL END )  END ) 
                                        ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                                || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH
                                                    ELSE 
                                                     (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                      ELSE NULL END ) 
                                                    END ) 
                                               ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                        ELSE NULL END )  END )
                                        END ) 
                                  END )
                              END AS DIA_CHI ";

            // to_char turns the code, name and phone columns into character values and NGAY_SINH
            // into dd/mm/yyyy text. The aliases keep the original column names because Dapper
            // fills DoiTuong_TruyVanSoLieuTiem by matching result column names to its members.
            sql.Append(@"SELECT to_char(dt2.MA_DOI_TUONG) MA_DOI_TUONG, to_char(dt2.HO_TEN) HO_TEN ,dt2.GIOI_TINH, to_char(dt2.NGAY_SINH, 'dd/mm/yyyy') NGAY_SINH, to_char(dt2.SO_DIEN_THOAI) SO_DIEN_THOAI, ");
            // com_diachi ends with the alias DIA_CHI and no trailing comma; the next append
            // supplies the leading comma before the lst1 columns.
            sql.Append(com_diachi);

            // lst1 is not introduced anywhere in this method, so the builder's SQL text has to
            // define it. Its list_vacxin and TRANG_THAI_MUI_TIEM columns are renamed TEN_VACXIN
            // and TRANG_THAI for mapping.
            sql.Append(@" , lst1.list_vacxin TEN_VACXIN , lst1.TRANG_THAI_MUI_TIEM TRANG_THAI ");

             // Nothing appended so far contains a FROM clause. The fragment returned here
             // therefore has to start one and define dt2 and every alias used in the select list.
             // It may also carry WHERE conditions that refer to parameters in its args.
             sql.Append(this.GetStringBuilder_TruyVanSolieuTiemFilter(LOAI_DIA_CHI, KHU_VUC_ID, TINH_ID, HUYEN_ID, XA_ID, THON_AP_ID, TU_NGAY, DEN_NGAY, GIOI_TINH, TINH_TRANG, TINH_TRANG_THEO_DOI, LOAI_TRUY_VAN).SQL.ToString());
             // Sorting is by the code column alone, so rows sharing the same dt2.MA_DOI_TUONG come
             // back in no guaranteed order relative to each other.
             sql.Append(" ORDER BY dt2.MA_DOI_TUONG   ");

             // The builder runs a second time with the same arguments, this time for its
             // parameters, and those are bound to the SQL text taken from the first call. The
             // parameter names it writes must therefore come out the same on every call with equal
             // inputs, or the bound values will not match the placeholders.
             args = this.GetStringBuilder_TruyVanSolieuTiemFilter(LOAI_DIA_CHI, KHU_VUC_ID, TINH_ID, HUYEN_ID, XA_ID, THON_AP_ID, TU_NGAY, DEN_NGAY, GIOI_TINH, TINH_TRANG, TINH_TRANG_THEO_DOI, LOAI_TRUY_VAN).args;

            // Only the database call and the reading of its rows sit inside this try; exceptions
            // thrown while building the SQL above reach the caller unchanged.
            try
            {
                List<DoiTuong_TruyVanSoLieuTiem> data;

                // ToList forces every row to be read before the method returns, so a failure
                // partway through the result set is also caught below rather than surfacing later
                // in the caller.
                data = this.Query<DoiTuong_TruyVanSoLieuTiem>(sql.ToString(), args).ToList();

                if (data != null)
                {
                    return data;
                }
                else
                {
                    return new List<DoiTuong_TruyVanSoLieuTiem>();
                }


            }
            catch (Exception)
            {

                // Any exception is swallowed and reported only as null. Callers must tell this
                // apart from an empty list, which means the query ran and matched no rows.
                return null;
            }
        }

        /// <summary>
        /// Translates the index chosen in a select box into another status code: 0 gives 2, 1 gives
        /// 1 and 2 gives 3. The checks run in order and each returns at once, so at most one of
        /// them applies. Any other value, negatives included, falls through to the default and
        /// never raises an error.
        /// </summary>
        public int GetTinhTrangTheoSelectFilter(int TinhTrang)
        {
            if (TinhTrang == 0) return 2; // neu tinh trang theo select la Cảnh báo lịch hiện tại
            if (TinhTrang == 1) return 1; // neu tinh trang theo select la Cảnh báo lịch quá khứ
            if (TinhTrang == 2) return 3; // neu tinh trang theo select la Cảnh báo đúng lịch
         
            // Example: TinhTrang 3 or -1 matches none of the three tests above and returns 4.
            return 4;
           

        }

    }
}
