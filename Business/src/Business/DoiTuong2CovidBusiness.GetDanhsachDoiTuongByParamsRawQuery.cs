/*
 * Searches the DOI_TUONG_2_COVID table for one page of records by building an Oracle SQL statement
 * as text and binding every user-supplied value as a named parameter. A fixed SELECT picks the
 * caregiver's name and phone according to NGUOI_CHAM_SOC and assembles a comma-separated address
 * from the registered address and the hamlet, commune, district and province tables. Each optional
 * filter then appends one AND clause together with its parameter values, so clause text and
 * parameter names must change together. The filtered query is sorted, wrapped in a ROWNUM window
 * for paging, and run through the Query method inherited from GenericBussiness, whose rows come
 * back as a list of DoiTuongNBSBO.
 */
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Every filter argument is optional: a null or non-positive id and a null or empty string
        /// add no condition, so passing only the paging values lists every row with IS_ACTIVE = 0
        /// in birth-date order. PAGE_NUMBER counts from 1. The two birth-date strings must be in
        /// DD/MM/YYYY form, because Oracle's to_date parses them with that mask and the whole query
        /// fails on text it cannot parse. TEN_NGUOI_THAN is only used when TEN_TRE is null or
        /// empty.
        /// </summary>
        public List<DoiTuongNBSBO> GetDanhsachDoiTuongByParamsRawQuery(string MA_TRE, string TEN_TRE, int? TINH_ID, int? HUYEN_ID, int? XA_ID, int? THON_ID, string NGAY_SINH_TU_NGAY, string NGAY_SINH_TOI_NGAY,string TEN_NGUOI_THAN, string SO_DIEN_THOAI, string MA_COSO_DUYET, int PAGE_NUMBER, int PAGE_SIZE)
        {
            List<Oracle.ManagedDataAccess.Client.OracleParameter> lstParam = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            // Holds a value for every :p placeholder appended below, keyed by the name without the
            // colon; a placeholder whose name was never added here leaves the statement unable to
            // run, so an Append and its Add calls must be edited as a pair.
            var parameters = new DynamicParameters();

            // In the fixed SELECT below, NGUOI_CHAM_SOC chooses the caregiver: 1 the mother, 2 the
            // father, 3 the guardian. The name is returned in the TEN_ME column, prefixed '(Mẹ) '
            // or '(Bố) ' for a parent and unprefixed for a guardian, and is NULL for any other
            // code; NVL2 keeps a mother row with no TEN_ME at NULL instead of a bare prefix. The
            // matching phone is returned in DIEN_THOAI_ME, falling back to SO_DIEN_THOAI when the
            // code is none of the three.
            StringBuilder mySQL = new StringBuilder();
            // DIA_CHI_DANG_KY is rebuilt by joining the registered address text, then the hamlet,
            // commune, district and province names, leaving out NULL parts and putting ', '
            // between those present. For example, with a registered address and all four names
            // present the result is address, hamlet, commune, district, province; with no
            // registered address, no hamlet, and commune X plus province Y, it is 'X, Y'. The
            // joins are LEFT, so a record without a match still appears; the commune, district and
            // province joins only match rows whose IS_ACTIVE is 0, so an inactive one counts as
            // missing, while the hamlet join has no such condition.
            mySQL.Append(@"SELECT dt2.DOI_TUONG_2_ID DOI_TUONG_2_ID,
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
                                FROM DOI_TUONG_2_COVID DT2
                                LEFT JOIN THON_AP ta
                                ON DT2.THON_AP_DANG_KY_ID = ta.THON_AP_ID
                                LEFT JOIN XA x
                                ON DT2.XA_DANG_KY_ID = x.XA_ID AND x.IS_ACTIVE =0
                                LEFT JOIN HUYEN h
                                ON DT2.HUYEN_DANG_KY_ID = h.HUYEN_ID AND h.IS_ACTIVE =0
                                LEFT JOIN TINH t
                                ON DT2.TINH_DANG_KY_ID              = t.TINH_ID AND t.IS_ACTIVE =0
                                WHERE DT2.IS_ACTIVE       = 0 ");

            // Comparing an int? with > 0 is false when it is null, so a null, zero or negative id
            // adds nothing. A row passes if either TINH_ID or TINH_DANG_KY_ID equals the id; each
            // of the two placeholders is bound under its own name to the same value.
            if (TINH_ID > 0)
            {
                mySQL.Append(" AND (DT2.TINH_ID = :pTINH_ID OR DT2.TINH_DANG_KY_ID = :pTINH_ID2) ");
                parameters.Add("pTINH_ID", TINH_ID);
                parameters.Add("pTINH_ID2", TINH_ID);

            }
            // Same rule as the province filter, for HUYEN_ID or HUYEN_DANG_KY_ID; the clauses are
            // ANDed, so giving a province and a district requires both to match.
            if (HUYEN_ID > 0)
            {
                mySQL.Append(" AND (DT2.HUYEN_ID = :pHUYEN_ID OR DT2.HUYEN_DANG_KY_ID = :pHUYEN_ID2) ");
                parameters.Add("pHUYEN_ID", HUYEN_ID);
                parameters.Add("pHUYEN_ID2", HUYEN_ID);
            }
            // Same either-column rule again, for XA_ID or XA_DANG_KY_ID.
            if (XA_ID > 0)
            {
                mySQL.Append(" AND (DT2.XA_ID = :pXA_ID OR DT2.XA_DANG_KY_ID = :pXA_ID2) ");
                parameters.Add("pXA_ID", XA_ID);
                parameters.Add("pXA_ID2", XA_ID);
            }
            // Unlike the three levels above, the hamlet filter checks only THON_AP_ID, not
            // THON_AP_DANG_KY_ID, which is the column the address join uses.
            if (THON_ID > 0)
            {
                mySQL.Append(" AND DT2.THON_AP_ID = :pTHON_AP_ID ");
                parameters.Add("pTHON_AP_ID", THON_ID);
            }

            // TRUNC sets the lower bound to midnight of the given day and the comparison is
            // inclusive, so births at any time on that day are kept.
            if (!string.IsNullOrEmpty(NGAY_SINH_TU_NGAY))
            {
                mySQL.Append(" AND DT2.NGAY_SINH >= TRUNC(to_date(:pNGAY_SINH_TU_NGAY, 'DD/MM/YYYY'))");
                parameters.Add("pNGAY_SINH_TU_NGAY", NGAY_SINH_TU_NGAY);
            }

            // Adding one day to the truncated date and using a strict < makes the whole end day
            // inclusive: for a day D, a birth at 23:59 on D matches, while one at 00:00 on D+1
            // does not.
            if (!string.IsNullOrEmpty(NGAY_SINH_TOI_NGAY))
            {
                mySQL.Append(" AND DT2.NGAY_SINH < TRUNC(to_date(:pNGAY_SINH_TOI_NGAY, 'DD/MM/YYYY'))  + 1");
                parameters.Add("pNGAY_SINH_TOI_NGAY", NGAY_SINH_TOI_NGAY);
            }

            if (!string.IsNullOrEmpty(MA_TRE))
            {
                // The pattern is not anchored, so it succeeds whenever MA_TRE contains a run of 15
                // or more digits anywhere in it, not only when the whole value is digits.
                Regex checkNumberRegex = new Regex("\\d{15,}");
                // A long numeric code is compared for equality; anything else, such as '0123',
                // becomes a prefix search LIKE '0123%'. Only one branch runs, so pMA_DOI_TUONG is
                // added once.
                if (checkNumberRegex.Match(MA_TRE).Success)
                {
                    mySQL.Append(" AND DT2.MA_DOI_TUONG = :pMA_DOI_TUONG ");
                    parameters.Add("pMA_DOI_TUONG", MA_TRE);
                }
                else
                {
                    // Only a trailing % is appended; the characters of MA_TRE go into the LIKE
                    // pattern as given, and the prefix must match from the first character.
                    mySQL.Append(" AND DT2.MA_DOI_TUONG LIKE :pMA_DOI_TUONG ");
                    parameters.Add("pMA_DOI_TUONG", string.Format("{0}%", MA_TRE));
                }
            }

            // The child-name and relative-name filters are exclusive: when TEN_TRE is non-empty,
            // TEN_NGUOI_THAN is ignored even if it is also supplied.
            if (!string.IsNullOrEmpty(TEN_TRE))
            {
                // The name is lowercased before ConvertToUnSign and matched with INSTR as a
                // substring of HO_TEN_EN, so any part of the name matches; the column is compared
                // as stored, without LOWER, unlike the relative-name columns below.
                string ho_ten_en = CommonHelper.CommonConvert.ConvertToUnSign(TEN_TRE.ToLower());
                mySQL.Append(" AND INSTR(DT2.HO_TEN_EN,:pHO_TEN_EN) > 0");
                parameters.Add("pHO_TEN_EN", string.Format("{0}",ho_ten_en));
            }
            else if (!string.IsNullOrEmpty(TEN_NGUOI_THAN))
            {
                // Like the child's name, the relative's name is matched without diacritics, here
                // against the unaccented mother, father and guardian names.
                string tennguoithan = CommonHelper.CommonConvert.ConvertToUnSign(TEN_NGUOI_THAN).ToLower();

                // Each of the three unaccented name columns is lowercased in SQL and has its own
                // placeholder bound to the same text; a row matches if any one of them contains
                // it.
                mySQL.Append(" AND (INSTR(LOWER(DT2.TEN_ME_EN),:pTEN_ME) > 0 OR INSTR(LOWER(DT2.TEN_BO_EN),:pTEN_BO) > 0 OR INSTR(LOWER(DT2.TEN_NGUOI_BAO_HO_EN),:pTEN_NGUOI_BAO_HO) > 0)");
                parameters.Add("pTEN_ME", tennguoithan);
                parameters.Add("pTEN_BO", tennguoithan);
                parameters.Add("pTEN_NGUOI_BAO_HO", tennguoithan);
           
            }
            // The emptiness check happens before trimming, so a value made only of spaces still
            // adds this clause and is bound as an empty string.
            if (!string.IsNullOrEmpty(SO_DIEN_THOAI))
            {
                SO_DIEN_THOAI = SO_DIEN_THOAI.Trim();
                // The number is searched as a substring of all four phone columns regardless of
                // NGUOI_CHAM_SOC, so a partial value such as '0912' matches a row whose father,
                // mother, guardian or own phone contains it anywhere.
                mySQL.Append(" AND (INSTR(DT2.DIEN_THOAI_BO, :pDIEN_THOAI_BO) > 0   or INSTR(DT2.DIEN_THOAI_ME, :pDIEN_THOAI_ME) > 0  or INSTR(DT2.DIEN_THOAI_NGUOI_BAO_HO, :pDIEN_THOAI_NGUOI_BAO_HO) > 0  or INSTR(DT2.SO_DIEN_THOAI, :pSO_DIEN_THOAI) >0) ");
                parameters.Add("pDIEN_THOAI_BO", SO_DIEN_THOAI);
                parameters.Add("pDIEN_THOAI_ME", SO_DIEN_THOAI);
                parameters.Add("pDIEN_THOAI_NGUOI_BAO_HO", SO_DIEN_THOAI);
                parameters.Add("pSO_DIEN_THOAI", SO_DIEN_THOAI);

            }

            // Exact equality on MA_COSO_DUYET, with no prefix or substring matching.
            if (!string.IsNullOrEmpty(MA_COSO_DUYET))
            {
                mySQL.Append(" AND DT2.MA_COSO_DUYET = :pMA_COSO_DUYET ");
                parameters.Add("pMA_COSO_DUYET", MA_COSO_DUYET);
            }

            // The sort must stay inside the inner query so that ROWNUM numbers rows after sorting.
            // DOI_TUONG_2_ID gives rows with equal birth dates a fixed order, so they keep their
            // place across page boundaries.
            mySQL.Append(" ORDER BY DT2.NGAY_SINH, DT2.DOI_TUONG_2_ID ");

            // ROWNUM is assigned in the middle query over the already sorted rows and filtered in
            // the outer one, because in Oracle a condition such as ROWNUM >= n at the same level
            // returns no rows when n is above 1. RowNo is also returned as a column of every row.
            var sql = "SELECT * FROM (SELECT DT3.*, ROWNUM AS RowNo FROM (" + mySQL.ToString() + ") DT3) DT4 WHERE RowNo >= :pFromRn AND RowNo <= :pToRn";
            // The window is inclusive at both ends: PAGE_NUMBER 3 with PAGE_SIZE 20 gives rows 41
            // to 60. PAGE_NUMBER 0 gives -19 to 0 and PAGE_SIZE 0 gives 1 to 0, so both yield an
            // empty list rather than an error.
            parameters.Add("pFromRn", ((PAGE_NUMBER - 1) * PAGE_SIZE) + 1);
            // A last page that is not full simply returns fewer rows, since RowNo never reaches
            // this bound.
            parameters.Add("pToRn", PAGE_SIZE * PAGE_NUMBER);
            string query = sql;
            // The statement runs as plain text with the collected parameters; ToList turns the
            // rows into a List, which is empty when no row falls inside the page window.
            return this.Query<DoiTuongNBSBO>(query, parameters, commandType: System.Data.CommandType.Text, buffered: true).ToList();
        }
    }
}
