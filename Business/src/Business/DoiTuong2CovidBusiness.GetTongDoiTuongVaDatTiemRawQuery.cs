/*
 * Runs three Oracle queries over person records. The first counts active DOI_TUONG_2 rows,
 * narrowed by optional area, birth-date, code, name, phone and MA_COSO_DUYET filters. The second
 * returns one page of active DOI_TUONG_2_COVID people joined to their active DOI_TUONG_NGAY_TIEM
 * rows whose NGAY_TIEM lies in a date window. The third counts such dated rows for one
 * MA_COSO_DUYET. The first two build SQL in a StringBuilder: a clause is appended, and its named
 * value added to one DynamicParameters object, only when the matching input is set, and the result
 * runs through the QueryFirst and Query helpers on this object. The third passes OracleParameter
 * values to the Entity Framework context, and the three methods share no state between calls.
 */
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Linq.Expressions;
using Business.CommonHelper;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        #region Search
        /// <summary>
        /// Returns how many active (IS_ACTIVE = 0) rows of DOI_TUONG_2 match every filter that is
        /// set. A null or empty string and a null or non-positive id leave that filter out, so
        /// passing nothing counts every active row. It reads DOI_TUONG_2, while the other two
        /// methods read DOI_TUONG_2_COVID.
        /// </summary>
        public int GetTongDoiTuongByParamsRawQuery(
            string MA_TRE, string TEN_TRE, int? TINH_ID, int? HUYEN_ID, int? XA_ID,
               int? THON_ID, string NGAY_SINH_TU_NGAY, string NGAY_SINH_TOI_NGAY, string TEN_NGUOI_THAN, string SO_DIEN_THOAI, String MA_COSO_DUYET
              
               )
        {
            // Holds the value for each :name placeholder appended below; a name must be added here
            // whenever its clause is appended, or the query fails on an unbound placeholder.
            var pr = new DynamicParameters();

            StringBuilder sql = new StringBuilder();
            // COUNT(1) without GROUP BY returns exactly one row, 0 when nothing matches, so
            // QueryFirst below never meets an empty result. Each later clause begins with a space
            // and AND, so any combination can follow this base WHERE.
            sql.Append(@"SELECT COUNT(1)
                                FROM DOI_TUONG_2 DT2
                                WHERE DT2.IS_ACTIVE       = 0 ");


            // A lifted comparison on int?: null > 0 is false, so a null id skips the filter just
            // as 0 or a negative id does; the same holds for the other ids.
            if (TINH_ID > 0)
            {
                // A row matches if either TINH_ID or TINH_DANG_KY_ID equals the value; HUYEN and
                // XA below follow the same either-column rule.
                sql.Append(" AND (DT2.TINH_ID = :pTINH_ID OR DT2.TINH_DANG_KY_ID = :pTINH_ID2) ");
                // The same value is bound under two names, one per placeholder, so each occurrence
                // in the SQL text has its own binding.
                pr.Add("pTINH_ID", TINH_ID);
                pr.Add("pTINH_ID2", TINH_ID);
            }

            if (HUYEN_ID > 0)
            {
                sql.Append(" AND (DT2.HUYEN_ID = :pHUYEN_ID OR DT2.HUYEN_DANG_KY_ID = :pHUYEN_ID2) ");
                pr.Add("pHUYEN_ID", HUYEN_ID);
                pr.Add("pHUYEN_ID2", HUYEN_ID);
            }

            if (XA_ID > 0)
            {
                sql.Append(" AND (DT2.XA_ID = :pXA_ID OR DT2.XA_DANG_KY_ID = :pXA_ID2) ");
                pr.Add("pXA_ID", XA_ID);
                pr.Add("pXA_ID2", XA_ID);
            }

            // Unlike the three levels above, THON compares only THON_AP_ID, with no registration
            // column.
            if (THON_ID > 0)
            {
                sql.Append(" AND DT2.THON_AP_ID = :pTHON_AP_ID ");
                pr.Add("pTHON_AP_ID", THON_ID);
            }

            if (!string.IsNullOrEmpty(NGAY_SINH_TU_NGAY))
            {
				// Oracle parses the text as DD/MM/YYYY when the query runs, so a string in another
				// layout fails in to_date at execution, not here.
				sql.Append(" AND DT2.NGAY_SINH >= TRUNC(to_date(:pNGAY_SINH_TU_NGAY, 'DD/MM/YYYY'))");
                pr.Add("pNGAY_SINH_TU_NGAY", NGAY_SINH_TU_NGAY);
            }

            if (!string.IsNullOrEmpty(NGAY_SINH_TOI_NGAY))
            {
				// Adding 1 to the truncated date makes the bound exclusive at the next midnight,
				// keeping the whole end day: '05/03/2020' gives NGAY_SINH < 06/03/2020 00:00,
				// which still admits a value of 05/03/2020 18:00.
				sql.Append(" AND DT2.NGAY_SINH < TRUNC(to_date(:pNGAY_SINH_TOI_NGAY, 'DD/MM/YYYY'))  + 1");
				pr.Add("pNGAY_SINH_TOI_NGAY", NGAY_SINH_TOI_NGAY);
            }

            if (!string.IsNullOrEmpty(MA_TRE))
            {
                // Match is not anchored, so a run of 15 or more digits anywhere in the input
                // selects the exact branch: '123456789012345' and 'x123456789012345' both do,
                // while '12345' falls to the prefix branch.
                Regex regMA_TRE = new Regex(@"\d{15,}");
                if (regMA_TRE.Match(MA_TRE).Success)
                {
                    sql.Append(" AND DT2.MA_DOI_TUONG = :pMA_DOI_TUONG ");
                    pr.Add("pMA_DOI_TUONG", MA_TRE);
                }
                else
                {
                    // Shorter or non-digit input becomes a prefix search: 'ABC' is bound as 'ABC%'
                    // and matches any MA_DOI_TUONG beginning with ABC.
                    sql.Append(" AND DT2.MA_DOI_TUONG LIKE :pMA_DOI_TUONG ");
                    pr.Add("pMA_DOI_TUONG", string.Format("{0}%", MA_TRE));
                }
            }

            // TEN_TRE takes precedence: when it is set, TEN_NGUOI_THAN is ignored. Both branches
            // bind the same pHO_TEN_EN name against the same HO_TEN_EN column, so the else-if
            // keeps that name from being added twice.
            if (!string.IsNullOrEmpty(TEN_TRE))
            {
				// The input is lowercased, then passed through CommonConvert.ConvertToUnSign;
				// HO_TEN_EN is used as stored, and Oracle's INSTR is case-sensitive, so a match
				// needs the column text in the same converted lowercase form.
				string search = CommonConvert.ConvertToUnSign(TEN_TRE.ToLower());
				// INSTR(...) > 0 means the search text occurs anywhere in HO_TEN_EN; a NULL
				// HO_TEN_EN yields NULL, and that row drops out.
				sql.Append(" AND INSTR(DT2.HO_TEN_EN,:pHO_TEN_EN) > 0");
				pr.Add("pHO_TEN_EN", string.Format("{0}", search));
            }
            else if (!string.IsNullOrEmpty(TEN_NGUOI_THAN))
            {
				// Here the conversion runs before ToLower, the opposite order from the TEN_TRE
				// branch.
				string search = CommonConvert.ConvertToUnSign(TEN_NGUOI_THAN).ToLower();
				sql.Append(" AND INSTR(DT2.HO_TEN_EN,:pHO_TEN_EN) > 0");
				pr.Add("pHO_TEN_EN", string.Format("{0}", search));
            }

            if (!string.IsNullOrEmpty(SO_DIEN_THOAI))
            {
                // Trimming happens after the empty check, so an all-space input becomes '' and is
                // still bound; Oracle treats '' as NULL, INSTR returns NULL, and no row matches.
                SO_DIEN_THOAI = SO_DIEN_THOAI.Trim();
                // Substring match: '0912' finds any stored number that contains those digits in
                // that order.
                sql.Append(" AND INSTR(DT2.SO_DIEN_THOAI, :pSO_DIEN_THOAI) > 0 ");
                pr.Add("pSO_DIEN_THOAI", SO_DIEN_THOAI);
            }

            if (!string.IsNullOrEmpty(MA_COSO_DUYET))
            {
                sql.Append(" AND DT2.MA_COSO_DUYET = :pMA_COSO_DUYET ");
                pr.Add("pMA_COSO_DUYET", MA_COSO_DUYET);
            }

            var sqlquery = sql.ToString();
            var param = pr;
            // A null timeout leaves the command timeout at the provider's default.
            int? timeOutSeconds = null;
            // QueryFirst<int> reads the single COUNT value from the one row.
            var res = this.QueryFirst<int>(sqlquery, param, commandTimeout: timeOutSeconds, commandType: CommandType.Text);
            return res;

        }

        /// <summary>
        /// Returns one page of active DOI_TUONG_2_COVID rows joined to active DOI_TUONG_NGAY_TIEM
        /// rows with TRANG_THAI = 0 and NGAY_TIEM inside the window, optionally narrowed to one
        /// MA_COSO_DUYET and sorted by birth date. Each matching DOI_TUONG_NGAY_TIEM row gives its
        /// own output row, so a person with two such rows in the window appears twice.
        /// </summary>
        public List<CommonBusiness.DoiTuongNBSBO> GetDanhsachDoiTuongDatTiemByParamsRawQuery(
            string MA_TRE, string TEN_TRE, int? TINH_ID, int? HUYEN_ID, int? XA_ID,
               int? THON_ID, string NGAY_SINH_TU_NGAY, string NGAY_SINH_TOI_NGAY, string TEN_NGUOI_THAN, string SO_DIEN_THOAI,String MA_COSO_DUYET, int PAGE_NUMBER, int PAGE_SIZE, DateTime NgayBatDauTiem, DateTime NgayKetThuc)
        {

            List<OracleParameter> lstParams = new List<OracleParameter>();

            var pr = new DynamicParameters();
           
            // DIA_CHI_DANG_KY below joins the DIA_CHI_DANG_KY text with the TEN_THON_AP, TENXA,
            // TENHUYEN and TENTINH names, skipping NULL parts with ', ' between them. Address 'A'
            // with TEN_THON_AP NULL and names 'X', 'H', 'T' gives 'A, X, H, T'. No address with
            // only 'X' and 'T' gives 'X, T'. All parts NULL gives NULL.
            StringBuilder sql = new StringBuilder();
            // TEN_ME is chosen by NGUOI_CHAM_SOC. A value of 1 gives a prefixed TEN_ME, or NULL
            // when TEN_ME is NULL through NVL2. A value of 2 gives the prefix joined to TEN_BO,
            // which in Oracle is the bare prefix when TEN_BO is NULL. A value of 3 gives
            // TEN_NGUOI_BAO_HO, and any other value gives NULL. DIEN_THOAI_ME takes the matching
            // carer's phone, else the row's own SO_DIEN_THOAI.
            sql.Append(@"SELECT dt2.DOI_TUONG_2_ID DOI_TUONG_2_ID,
                                    dt2.MA_DOI_TUONG MA_DOI_TUONG,
                                    dt2.HO_TEN HO_TEN,
                                    dt2.SO_DIEN_THOAI SO_DIEN_THOAI,
                                    TO_CHAR(dt2.NGAY_SINH, 'dd/mm/yyyy') NGAY_SINH,
                                    CASE
                                    WHEN dt2.NGUOI_CHAM_SOC = 1
                                    THEN NVL2(dt2.TEN_ME,'(Mẹ) '
                                        || dt2.TEN_ME,NULL)
                                    WHEN dt2.NGUOI_CHAM_SOC = 2
                                    THEN '(Bố) '
                                        || dt2.TEN_BO
                                    WHEN dt2.NGUOI_CHAM_SOC = 3
                                    THEN dt2.TEN_NGUOI_BAO_HO
                                    END AS TEN_ME,
                                    CASE
                                    WHEN dt2.NGUOI_CHAM_SOC = 1
                                    THEN dt2.DIEN_THOAI_ME
                                    WHEN dt2.NGUOI_CHAM_SOC = 2
                                    THEN dt2.DIEN_THOAI_BO
                                    WHEN dt2.NGUOI_CHAM_SOC = 3
                                    THEN dt2.DIEN_THOAI_NGUOI_BAO_HO
                                    ELSE dt2.SO_DIEN_THOAI
                                    END AS DIEN_THOAI_ME ,
                                    CASE
                                        WHEN dt2.DIA_CHI_DANG_KY IS NOT NULL
                                        THEN dt2.DIA_CHI_DANG_KY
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
                                      END AS DIA_CHI_DANG_KY
                                FROM DOI_TUONG_2_COVID DT2
LEFT JOIN DOI_TUONG_NGAY_TIEM dtnt ON  dtnt.DOI_TUONG_2_ID = DT2.DOI_TUONG_2_ID
                                LEFT JOIN THON_AP ta
                                ON DT2.THON_AP_DANG_KY_ID = ta.THON_AP_ID
                                LEFT JOIN XA x
                                ON DT2.XA_DANG_KY_ID = x.XA_ID AND x.IS_ACTIVE =0
                                LEFT JOIN HUYEN h
                                ON DT2.HUYEN_DANG_KY_ID = h.HUYEN_ID AND h.IS_ACTIVE =0
                                LEFT JOIN TINH t
                                ON DT2.TINH_DANG_KY_ID              = t.TINH_ID AND t.IS_ACTIVE =0
                                WHERE DT2.IS_ACTIVE       = 0
AND dtnt.IS_ACTIVE =  0 AND dtnt.TRANG_THAI = 0 AND  dtnt.NGAY_TIEM <= :NgayKetThuc AND dtnt.NGAY_TIEM >= :NgayBatDauTiem");
            // XA, HUYEN and TINH are joined on the registration ids with IS_ACTIVE = 0 inside ON,
            // so an inactive or absent area blanks its name in the address without removing the
            // person. DOI_TUONG_NGAY_TIEM is LEFT JOINed, but the WHERE tests its columns, so
            // people with no qualifying row are dropped as with an inner join. An empty
            // MA_COSO_DUYET leaves every facility in.
            if (!string.IsNullOrEmpty(MA_COSO_DUYET))
            {
                sql.Append(" AND DT2.MA_COSO_DUYET  = :pMA_COSO_DUYET ");
                pr.Add("pMA_COSO_DUYET", MA_COSO_DUYET);
            }


            // The page order rests on this sort. DOI_TUONG_2_ID gives people with the same birth
            // date a fixed order, so across pages no row repeats or is skipped.
            sql.Append(" ORDER BY DT2.NGAY_SINH, DT2.DOI_TUONG_2_ID ");


            // ROWNUM is taken in the middle query over the already sorted inner query, so RowNo
            // follows the ORDER BY. The range test sits in the outer query because Oracle's ROWNUM
            // >= n on the same level returns nothing for n > 1.
            string sqlPagination = @"SELECT * FROM (SELECT DT3.*, ROWNUM AS RowNo FROM (" + sql + @") DT3) DT4 WHERE RowNo >= :pFromRn AND RowNo <= :pToRn";
            // Page 3 with size 20 gives RowNo 41 through 60 inclusive; PAGE_NUMBER 0 gives -19
            // through 0 and therefore an empty list, since RowNo starts at 1.
            pr.Add("pFromRn", (PAGE_NUMBER - 1) * PAGE_SIZE + 1);
            pr.Add("pToRn", PAGE_SIZE * (PAGE_NUMBER));
            // .Date drops the time part, so the window opens at 00:00 of the start day.
            pr.Add("NgayBatDauTiem", NgayBatDauTiem.Date);
            // One day less one second is added to the end value: 10/03 00:00 gives 10/03 23:59:59,
            // so the whole end day is inside. A time part is kept, so 10/03 08:00 gives 11/03
            // 07:59:59.
            pr.Add("NgayKetThuc", NgayKetThuc.AddDays(1).AddSeconds(-1));           
            
            // With buffered: true every row of the page is read before returning, and ToList
            // copies them into the returned list.
            var res = this.Query<CommonBusiness.DoiTuongNBSBO>(sqlPagination, pr, buffered: true, commandType: CommandType.Text).ToList();
            return res;

        }

        /// <summary>
        /// Counts active DOI_TUONG_NGAY_TIEM rows with TRANG_THAI = 0 and NGAY_TIEM between
        /// NgayBatDauTiem and NgayKetThuc inclusive that belong to an active DOI_TUONG_2_COVID row
        /// with the given MA_COSO_DUYET. The dates are used exactly as passed, without the midnight
        /// and end-of-day widening of the paged list, so whole-day counts need those times from the
        /// caller.
        /// </summary>
        public int GetTongDoiTuongDatTiemByParamsRawQuery(string MA_COSO_DUYET, DateTime NgayBatDauTiem, DateTime NgayKetThuc)
        {
            List<OracleParameter> lstParams = new List<OracleParameter>();

            // The WHERE tests dt columns, so schedule rows without a matching person drop out as
            // with an inner join. A null MA_COSO_DUYET makes the equality unknown in Oracle,
            // giving 0.
            var sql = @"SELECT dtnt.* FROM DOI_TUONG_NGAY_TIEM dtnt LEFT JOIN DOI_TUONG_2_COVID dt ON dtnt.DOI_TUONG_2_ID = dt.DOI_TUONG_2_ID
                    WHERE dt.MA_COSO_DUYET = :macosoduyet AND dt.IS_ACTIVE = 0 AND dtnt.IS_ACTIVE =  0 AND dtnt.TRANG_THAI = 0 AND  dtnt.NGAY_TIEM <= :NgayKetThuc AND dtnt.NGAY_TIEM >= :NgayBatDauTiem";
            // Parameters are added in the order their placeholders appear in the SQL; keep them in
            // step, because the Oracle managed provider binds by position unless BindByName is
            // set.
            lstParams.Add(new OracleParameter("macosoduyet", MA_COSO_DUYET));
            lstParams.Add(new OracleParameter("NgayKetThuc", NgayKetThuc));
            lstParams.Add(new OracleParameter("NgayBatDauTiem", NgayBatDauTiem));
            // SqlQuery maps each selected row to a DOI_TUONG_NGAY_TIEM, and Count() enumerates
            // them in memory, so every matching row is fetched just to produce the number.
            var result = context.Database.SqlQuery<DOI_TUONG_NGAY_TIEM>(sql, lstParams.ToArray()).Count();
            return result;

        }

        #endregion

        
    }
}
