/*
 * Runs one paged Oracle query over the active DOI_TUONG_2 rows and returns each row with a
 * ready-to-show caregiver name, caregiver phone and a single address string built from joined
 * lookup tables. The method starts from a fixed SELECT. For each filter the caller supplied, it
 * appends one WHERE clause and adds that clause's bind values to a shared DynamicParameters set in
 * the same step. After the filters it appends the ORDER BY and wraps the whole text in a ROWNUM
 * subquery that cuts out one page. Query then maps the rows to DoiTuongNBSBO. Filter values reach
 * the SQL only as bind parameters, never as text.
 */
using Business.CommonBusiness;
using Business.CommonHelper;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns a single page of matches. An area id filter is left out when its id is null,
        /// zero or negative, and a text filter is left out when its string is null or empty, so a
        /// call with no filters pages through every active row. PAGE_NUMBER counts from 1.
        /// </summary>
        public List<DoiTuongNBSBO> GetDanhsachDoiTuongByParamsRawQuery(
            string MA_TRE,
            string TEN_TRE,
            int? TINH_ID,
            int? HUYEN_ID,
            int? XA_ID,
            int? THON_ID,
            string NGAY_SINH_TU_NGAY,
            string NGAY_SINH_TOI_NGAY,
            string TEN_NGUOI_THAN,
            string SO_DIEN_THOAI,
            int PAGE_NUMBER,
            int PAGE_SIZE
            )
        {
            List<OracleParameter> oraParams = new List<OracleParameter>();
            // Collects every bind value for the final statement, including the two paging bounds
            // added after the filters. Each appended clause uses only placeholder names that are
            // added here in the same branch.
            DynamicParameters param = new DynamicParameters();

            // Holds the inner query; the filters and the ORDER BY are appended in that order,
            // because the text is later wrapped whole as a subquery.
            StringBuilder sqlRaw = new StringBuilder();

            // TEN_ME shows whoever NGUOI_CHAM_SOC names as caregiver. For 1 it is the mother's
            // name prefixed with "(Mẹ) ", or NULL when there is no mother's name (NVL2). For 2 it
            // is "(Bố) " plus the father's name, and in Oracle concatenating NULL leaves just the
            // prefix. For 3 it is the guardian's name. Any other value gives NULL. DIEN_THOAI_ME
            // picks the matching caregiver phone and otherwise falls back to SO_DIEN_THOAI. The
            // XA, HUYEN and TINH joins only match lookup rows with IS_ACTIVE = 0, so inactive ones
            // yield NULL names; the THON_AP join has no such condition.
            sqlRaw.Append(@"SELECT dt2.DOI_TUONG_2_ID DOI_TUONG_2_ID,
                                    dt2.MA_DOI_TUONG MA_DOI_TUONG,
                                    dt2.HO_TEN HO_TEN,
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
                                FROM DOI_TUONG_2 DT2
                                LEFT JOIN THON_AP ta
                                ON DT2.THON_AP_DANG_KY_ID = ta.THON_AP_ID
                                LEFT JOIN XA x
                                ON DT2.XA_DANG_KY_ID = x.XA_ID AND x.IS_ACTIVE =0
                                LEFT JOIN HUYEN h
                                ON DT2.HUYEN_DANG_KY_ID = h.HUYEN_ID AND h.IS_ACTIVE =0
                                LEFT JOIN TINH t
                                ON DT2.TINH_DANG_KY_ID              = t.TINH_ID AND t.IS_ACTIVE =0
                                WHERE DT2.IS_ACTIVE       = 0 ");

            // A null TINH_ID compares as false here, so null, zero and negative ids all skip the
            // filter. A row matches if either its own province or its registered province equals
            // the id.
            if (TINH_ID > 0)
            {
                // The value is bound under two placeholder names, one per comparison, and both
                // receive the same id.
                sqlRaw.Append(" AND (DT2.TINH_ID = :pTINH_ID OR DT2.TINH_DANG_KY_ID = :pTINH_ID2) ");
                param.Add("pTINH_ID", TINH_ID);
                param.Add("pTINH_ID2", TINH_ID);
            }
            // Same rule as the province filter: it applies only to a positive id and matches
            // either the district or the registered district.
            if (HUYEN_ID > 0)
            {
                sqlRaw.Append(" AND (DT2.HUYEN_ID = :pHUYEN_ID OR DT2.HUYEN_DANG_KY_ID = :pHUYEN_ID2) ");
                param.Add("pHUYEN_ID", HUYEN_ID);
                param.Add("pHUYEN_ID2", HUYEN_ID);
            }
            // Same rule again for the commune, matching XA_ID or XA_DANG_KY_ID.
            if (XA_ID > 0)
            {
                sqlRaw.Append(" AND (DT2.XA_ID = :pXA_ID OR DT2.XA_DANG_KY_ID = :pXA_ID2) ");
                param.Add("pXA_ID", XA_ID);
                param.Add("pXA_ID2", XA_ID);
            }
            // Unlike the three filters above, this one checks a single column, THON_AP_ID.
            if (THON_ID > 0)
            {
                sqlRaw.Append(" AND DT2.THON_AP_ID = :pTHON_AP_ID ");
                param.Add("pTHON_AP_ID", THON_ID);
            }

            // The date strings are parsed by Oracle with TO_DATE in DD/MM/YYYY form. An input the
            // database cannot parse makes the whole query fail rather than dropping the filter.
            // TRUNC sets the lower bound to midnight, so the start day is included.
            if (!String.IsNullOrEmpty(NGAY_SINH_TU_NGAY))
            {
                sqlRaw.Append(" AND DT2.NGAY_SINH >= TRUNC(to_date(:pNGAY_SINH_TU_NGAY, 'DD/MM/YYYY'))");
                param.Add("pNGAY_SINH_TU_NGAY", NGAY_SINH_TU_NGAY);

            }
            if (!String.IsNullOrEmpty(NGAY_SINH_TOI_NGAY))
            {
                // Comparing with "less than the end day plus one" makes the end day inclusive,
                // even for birth dates that carry a time. For end day D, a value at any time on D
                // passes, but midnight of D+1 does not.
                sqlRaw.Append(" AND DT2.NGAY_SINH < TRUNC(to_date(:pNGAY_SINH_TOI_NGAY, 'DD/MM/YYYY'))  + 1");
                param.Add("pNGAY_SINH_TOI_NGAY", NGAY_SINH_TOI_NGAY);
            }

            if (!String.IsNullOrEmpty(MA_TRE))
            {
                // Match searches the whole string, so any run of 15 or more digits anywhere in
                // MA_TRE selects the exact-match branch. Shorter or non-numeric codes fall to the
                // prefix search.
                Regex regex = new Regex(@"\d{15,}");
                if (regex.Match(MA_TRE).Success)
                {
                    // Exact equality is used for full-length codes. Both branches bind the same
                    // placeholder name, and only one of them runs.
                    sqlRaw.Append(" AND DT2.MA_DOI_TUONG = :pMA_DOI_TUONG ");
                    param.Add("pMA_DOI_TUONG", MA_TRE);
                }
                else
                {
                    sqlRaw.Append(" AND DT2.MA_DOI_TUONG LIKE :pMA_DOI_TUONG ");
                    // A trailing % turns the code into a prefix search; for input "123" the bound
                    // value is "123%", which matches any code starting with 123.
                    param.Add("pMA_DOI_TUONG", $"{MA_TRE}%");
                }

            }

            // TEN_TRE takes precedence. TEN_NGUOI_THAN is only read when TEN_TRE is null or empty,
            // so the pHO_TEN_EN placeholder is bound exactly once.
            if (!String.IsNullOrEmpty(TEN_TRE))
            {
                // Here the text is lowercased before ConvertToUnSign runs.
                var str = CommonConvert.ConvertToUnSign(TEN_TRE.ToLower());
                sqlRaw.Append(@" AND INSTR(DT2.HO_TEN_EN,:pHO_TEN_EN) > 0");
                // INSTR(...) > 0 keeps rows whose HO_TEN_EN contains the bound string anywhere.
                // That string is the converted name wrapped in braces.
                param.Add("pHO_TEN_EN", "{" + str + "}");

            }
            else if (!String.IsNullOrEmpty(TEN_NGUOI_THAN))
            {
                // In this branch ConvertToUnSign runs first and the result is lowercased
                // afterward, the reverse of the TEN_TRE branch. The same brace-wrapped value is
                // then searched for in HO_TEN_EN.
                var str = CommonConvert.ConvertToUnSign(TEN_NGUOI_THAN).ToLower();
                sqlRaw.Append(@" AND INSTR(DT2.HO_TEN_EN,:pHO_TEN_EN) > 0");
                param.Add("pHO_TEN_EN", "{" + str + "}");
            }

            if (!String.IsNullOrEmpty(SO_DIEN_THOAI))
            {
                // Trimming drops surrounding spaces from the typed number so they do not prevent a
                // substring match. A string of only spaces passes the IsNullOrEmpty check and
                // binds as an empty string.
                SO_DIEN_THOAI = SO_DIEN_THOAI.Trim();
                // A row matches if the number appears anywhere inside any of its four phone
                // columns. A partial number such as a few trailing digits therefore also matches.
                sqlRaw.Append(
                    @" AND (INSTR(DT2.DIEN_THOAI_BO, :pDIEN_THOAI_BO) > 0 " +
                    @"  or INSTR(DT2.DIEN_THOAI_ME, :pDIEN_THOAI_ME) > 0 " +
                    @"  or INSTR(DT2.DIEN_THOAI_NGUOI_BAO_HO, :pDIEN_THOAI_NGUOI_BAO_HO) > 0 " +
                    @"  or INSTR(DT2.SO_DIEN_THOAI, :pSO_DIEN_THOAI) >0) ");

                // The one trimmed number is bound four times, once under each placeholder name in
                // the clause above.
                param.Add("pDIEN_THOAI_BO", SO_DIEN_THOAI);
                param.Add("pDIEN_THOAI_ME", SO_DIEN_THOAI);
                param.Add("pDIEN_THOAI_NGUOI_BAO_HO", SO_DIEN_THOAI);
                param.Add("pSO_DIEN_THOAI", SO_DIEN_THOAI);

            }

            // NGAY_SINH orders the rows, and DOI_TUONG_2_ID gives children born on the same day a
            // fixed order between them, so rows keep their place across page boundaries.
            sqlRaw.Append(@" ORDER BY DT2.NGAY_SINH, DT2.DOI_TUONG_2_ID ");

            // ROWNUM is assigned in the middle SELECT, over rows the inner query has already
            // sorted, so RowNo follows the ORDER BY. The range test sits in the outermost query
            // because Oracle numbers rows only as it returns them. A bare "ROWNUM >= n" with n
            // above 1 would return nothing. Each returned row also carries the extra RowNo column.
            string sqlQuery = "SELECT * FROM (SELECT DT3.*, ROWNUM AS RowNo FROM (" + sqlRaw.ToString()  + ") DT3) DT4 WHERE RowNo >= :pFromRn AND RowNo <= :pToRn";

            // The page is the inclusive RowNo range from (PAGE_NUMBER - 1) * PAGE_SIZE + 1 to
            // PAGE_NUMBER * PAGE_SIZE. For page 3 of size 20 that is rows 41 to 60. Page 0 gives
            // -19 to 0 and returns nothing, and a page past the last match returns an empty list.
            param.Add("pFromRn", ((PAGE_NUMBER - 1) * PAGE_SIZE) + 1);
            param.Add("pToRn", ((PAGE_SIZE * PAGE_NUMBER)));

            string parsedSql = sqlQuery;


            // The SQL text and every collected parameter go to Query in one call. The rows of the
            // requested page come back as a list in RowNo order.
            return Query<DoiTuongNBSBO>(parsedSql, param, null, true, null, CommandType.Text).ToList();

        }


    }
}
