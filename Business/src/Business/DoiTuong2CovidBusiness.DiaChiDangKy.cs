/*
 * Produces one comma-joined text from a record's DIA_CHI_DANG_KY and its THON_AP, XA, HUYEN and
 * TINH names. It does this either in memory, from an already-loaded DoiTuongBO or DoiTuongCovidBO,
 * or in SQL for one DOI_TUONG_2_COVID row. It also lists the DOI_TUONG_2_COVID rows reachable from
 * a KE_HOACH_TIEM id through KE_HOACH_TIEM_CHI_TIET and danh_sach_tre_tiem, optionally narrowed to
 * hen_tiem = 1. The methods share no fields and need no call order. The SQL ones bind their values
 * through Dapper DynamicParameters and pass the text to the Query<T> method available to this
 * partial class.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongCovidBO = Business.CommonBusiness.Elasticsearch.DoiTuongCovidBO;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Model.TCMR;
using Dapper;
using System.Data.Common;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Joins the non-blank parts of the object in a fixed order: DIA_CHI_DANG_KY, then
        /// TEN_THON_AP_DANG_KY, TEN_XA_DANG_KY, TEN_HUYEN_DANG_KY and TEN_TINH_DANG_KY. Each kept
        /// part is written followed by ", ", and the last separator is cut off at the end. A null
        /// doiTuongBO makes the first property read throw NullReferenceException. When every part
        /// is blank the result is an empty string, not null.
        /// </summary>
        private string GetDiaChiDangKy(DoiTuongBO doiTuongBO)
        {
            var stringBuilder = new StringBuilder();

            // IsNullOrWhiteSpace drops null, empty and all-space values alike, so a blank part
            // leaves no empty slot such as ", , " between two kept parts; the same test guards
            // every part below.
            if (!string.IsNullOrWhiteSpace(doiTuongBO.DIA_CHI_DANG_KY))
            {
                stringBuilder.Append(doiTuongBO.DIA_CHI_DANG_KY);
                // Every kept part, including the last, gets this trailing separator; the return
                // statement removes the final one instead of tracking which part comes last.
                stringBuilder.Append(", ");
            }
            if (!string.IsNullOrWhiteSpace(doiTuongBO.TEN_THON_AP_DANG_KY))
            {
                stringBuilder.Append(doiTuongBO.TEN_THON_AP_DANG_KY);
                stringBuilder.Append(", ");
            }
            if (!string.IsNullOrWhiteSpace(doiTuongBO.TEN_XA_DANG_KY))
            {
                stringBuilder.Append(doiTuongBO.TEN_XA_DANG_KY);
                stringBuilder.Append(", ");
            }
            if (!string.IsNullOrWhiteSpace(doiTuongBO.TEN_HUYEN_DANG_KY))
            {
                stringBuilder.Append(doiTuongBO.TEN_HUYEN_DANG_KY);
                stringBuilder.Append(", ");
            }
            if (!string.IsNullOrWhiteSpace(doiTuongBO.TEN_TINH_DANG_KY))
            {
                stringBuilder.Append(doiTuongBO.TEN_TINH_DANG_KY);
                stringBuilder.Append(", ");
            }

            // Trim first removes the trailing space, and any leading whitespace of the first part,
            // which leaves the final comma at the very end for TrimEnd(',') to strip. Example: "12
            // A", blank, "X1", blank, "T1" builds "12 A, X1, T1, ". Trim gives "12 A, X1, T1," and
            // TrimEnd gives "12 A, X1, T1". TrimEnd removes every trailing comma, so a last part
            // that itself ends in commas loses those too.
            return stringBuilder.ToString().Trim().TrimEnd(',');
        }
        /// <summary>
        /// Same joining as the DoiTuongBO overload, reading the same five property names from a
        /// DoiTuongCovidBO. The two bodies are separate copies, so a change to the order, the
        /// separator or the blank test has to be made in both to keep their output alike.
        /// </summary>
        private string GetDiaChiDangKy(DoiTuongCovidBO doiTuongBO)
        {
            var stringBuilder = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(doiTuongBO.DIA_CHI_DANG_KY))
            {
                stringBuilder.Append(doiTuongBO.DIA_CHI_DANG_KY);
                stringBuilder.Append(", ");
            }
            if (!string.IsNullOrWhiteSpace(doiTuongBO.TEN_THON_AP_DANG_KY))
            {
                stringBuilder.Append(doiTuongBO.TEN_THON_AP_DANG_KY);
                stringBuilder.Append(", ");
            }
            if (!string.IsNullOrWhiteSpace(doiTuongBO.TEN_XA_DANG_KY))
            {
                stringBuilder.Append(doiTuongBO.TEN_XA_DANG_KY);
                stringBuilder.Append(", ");
            }
            if (!string.IsNullOrWhiteSpace(doiTuongBO.TEN_HUYEN_DANG_KY))
            {
                stringBuilder.Append(doiTuongBO.TEN_HUYEN_DANG_KY);
                stringBuilder.Append(", ");
            }
            if (!string.IsNullOrWhiteSpace(doiTuongBO.TEN_TINH_DANG_KY))
            {
                stringBuilder.Append(doiTuongBO.TEN_TINH_DANG_KY);
                stringBuilder.Append(", ");
            }

            // Same two-step trim as the other overload: drop the trailing space, then every
            // trailing comma; an object whose parts are all blank yields an empty string.
            return stringBuilder.ToString().Trim().TrimEnd(',');
        }

        /// <summary>
        /// Builds the joined text for one DOI_TUONG_2_COVID row in the database: the row's
        /// DIA_CHI_DANG_KY plus TEN_THON_AP, TENXA, TENHUYEN and TENTINH, taken from THON_AP, XA,
        /// HUYEN and TINH via its *_DANG_KY_ID columns. Each lookup is a LEFT JOIN that also
        /// requires IS_ACTIVE = 0 on the looked-up row, so a missing or non-zero lookup only turns
        /// that name into NULL. Returns null when no row comes back: the id matches nothing, the
        /// row's IS_ACTIVE is not 0, or doiTuongId is null, since = against a NULL bind value is
        /// never true.
        /// </summary>
        public string LayDiaChiDangKyThonXaHuyenTinh(decimal? doiTuongId)
        {
            // The nested CASE keeps the same part order as GetDiaChiDangKy. Each level tests one
            // part with IS NOT NULL and, when present, appends it, with ', ' before every part
            // that follows another; each ELSE branch moves on to test the next part. Branches
            // ending in ELSE NULL add nothing to the text only if the database treats a NULL
            // operand of || as empty text. Unlike the C# overloads, only NULL is skipped, so a
            // part made of spaces still gets its separator. The final || ' ' leaves one trailing
            // space on the result.
            string sql =
                @"SELECT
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
                              END  || ' ' AS DIA_CHI_DANG_KY
                            FROM DOI_TUONG_2_COVID DT2
                            LEFT JOIN THON_AP ta
                            ON DT2.THON_AP_DANG_KY_ID = ta.THON_AP_ID AND ta.IS_ACTIVE =0
                            LEFT JOIN XA x
                            ON DT2.XA_DANG_KY_ID = x.XA_ID AND x.IS_ACTIVE =0
                            AND x.IS_ACTIVE      =0
                            LEFT JOIN HUYEN h
                            ON DT2.HUYEN_DANG_KY_ID = h.HUYEN_ID AND h.IS_ACTIVE=0
                            AND h.IS_ACTIVE         =0
                            LEFT JOIN TINH t
                            ON DT2.TINH_DANG_KY_ID = t.TINH_ID AND t.IS_ACTIVE =0
                            AND t.IS_ACTIVE        =0
                            WHERE DT2.IS_ACTIVE    = 0 
                            AND DT2.DOI_TUONG_2_ID =:pDoiTuongId";
            // The key "pDoiTuongId" must match the :pDoiTuongId placeholder in the SQL text, so
            // the two have to be renamed together.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("pDoiTuongId", doiTuongId);
            // FirstOrDefault yields null when the query returns no row. If several rows ever
            // matched the id, only the first returned would be used, and no ORDER BY fixes which
            // one that is.
            return Query<string>(sql, parameters).FirstOrDefault();
        }

        /// <summary>
        /// Returns every DOI_TUONG_2_COVID row listed in danh_sach_tre_tiem under any
        /// KE_HOACH_TIEM_CHI_TIET of the given KE_HOACH_TIEM, or an empty list when nothing
        /// matches. The joins are inner and there is no DISTINCT, so a row linked through two list
        /// entries of the same plan comes back twice.
        /// </summary>
        public List<DOI_TUONG_2_COVID> GetAllDoiTuongByKehoachtiem(decimal KE_HOACH_TIEM_ID)
        {
            // All four tables need is_active = 0 for a row to qualify: a list entry, detail row or
            // plan with any other value hides the linked DOI_TUONG_2_COVID row.
            // danh_sach_tre_tiem.doi_tuong_id is matched against doi_tuong_2_id. Only d.* is
            // selected, so no columns of the joined tables reach the result.
            string sql = @"SELECT d.*  FROM doi_tuong_2_covid d JOIN danh_sach_tre_tiem dstiem
                                  ON dstiem.doi_tuong_id = d.doi_tuong_2_id
                                JOIN KE_HOACH_TIEM_CHI_TIET khtct
                                ON khtct.ke_hoach_tiem_chi_tiet_id = dstiem.ke_hoach_tiem_chi_tiet_id
                                JOIN KE_HOACH_TIEM kht
                                ON kht.ke_hoach_tiem_id = khtct.ke_hoach_tiem_id
                                WHERE kht.ke_hoach_tiem_id = :kehoachtiemid and khtct.is_active=0 and kht.is_active=0 and dstiem.is_active=0 and d.is_active=0";
            // The key "kehoachtiemid" has to match the :kehoachtiemid placeholder; the decimal id
            // is bound as a parameter rather than written into the SQL text.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("kehoachtiemid", KE_HOACH_TIEM_ID);
            // ToList runs the query through here, so the caller receives a filled list rather than
            // a deferred sequence.
            return Query<DOI_TUONG_2_COVID>(sql, parameters).ToList();
        }
        /// <summary>
        /// Same lookup as GetAllDoiTuongByKehoachtiem with one extra condition, d.hen_tiem = 1, so
        /// rows whose hen_tiem is 0, NULL or any other value are left out. Duplicates through
        /// several list entries of the plan can still occur.
        /// </summary>
        public List<DOI_TUONG_2_COVID> GetAllDoiTuongHenTiemByKehoachtiem(decimal KE_HOACH_TIEM_ID)
        {
            // Apart from the trailing hen_tiem test, this SQL repeats the previous query word for
            // word, so a change to the joins or the is_active filters has to be made in both
            // methods to keep their results consistent.
            string sql = @"SELECT d.*  FROM doi_tuong_2_covid d JOIN danh_sach_tre_tiem dstiem
                                  ON dstiem.doi_tuong_id = d.doi_tuong_2_id
                                JOIN KE_HOACH_TIEM_CHI_TIET khtct
                                ON khtct.ke_hoach_tiem_chi_tiet_id = dstiem.ke_hoach_tiem_chi_tiet_id
                                JOIN KE_HOACH_TIEM kht
                                ON kht.ke_hoach_tiem_id = khtct.ke_hoach_tiem_id
                                WHERE kht.ke_hoach_tiem_id = :kehoachtiemid and khtct.is_active=0 and kht.is_active=0 and dstiem.is_active=0 and d.is_active=0 and d.hen_tiem = 1";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("kehoachtiemid", KE_HOACH_TIEM_ID);
            // The plan id is bound under the same "kehoachtiemid" name used in the SQL, and the
            // rows come back as a list that is empty when none match.
            return Query<DOI_TUONG_2_COVID>(sql, parameters).ToList();
        }
    }
}
