/*
 * Builds subject searches in two forms that mirror each other: a NEST query over DoiTuongBO
 * documents in Elasticsearch, and a SQL count over doi_tuong_2. It also reads pregnancy history
 * through the Entity Framework context and vaccination history through raw SQL. Both search forms
 * share two rules. A keyword containing 15 or more consecutive digits becomes an exact code
 * lookup. A phanloai of 1 or 2 limits results to rows created by the current user; any other
 * phanloai filters instead by the optional tinhId, huyenId and xaId values.
 */
using AutoMapper;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;
using LichSuTiemKhangNguyenBO = Business.CommonBusiness.LichSuTiemKhangNguyenBO;
using Business.CommonHelper;
using Dapper;
using DAL;
using DAL.Mongo;
using Model.TCMR;
using Nest;
using Nest.JsonNetSerializer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Transactions;
using System.Data.Entity;
using Elasticsearch.Net;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using Oracle.ManagedDataAccess.Client;
using Payment.Utility;
using System.Data;
using System.Data.Entity.SqlServer;
using System.Text.RegularExpressions;
using Business.CommonBusiness.Dashboard;
using MongoDB.Bson;
using Hl7.Fhir.Model;
using Z.EntityFramework.Plus;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Combines NEST term and match-phrase clauses with the overloaded &amp; and || operators.
        /// The code branch first checks phanloai, then whether the keyword looks like a code. Only
        /// the non-code branches add the IsActive == 0 term, the user or area terms and the keyword
        /// phrase clauses.
        /// </summary>
        private QueryContainer BuildQueryContainer(QueryContainerDescriptor<DoiTuongBO> query, int? tinhId, int? huyenId,
            int? xaId, string keyword, UserInfoBO userInfo, int phanloai)
        {
            #region phan loai = 2
            // For phanloai 1 or 2, the area ids are ignored entirely and results are limited to
            // documents whose NguoiTao equals the caller's UserID.
            if (phanloai == 2 || phanloai == 1)
            {

                // The regex is not anchored, so any keyword containing a run of 15 digits takes
                // this branch. For example, "x123456789012345" qualifies, and the whole keyword,
                // letters included, is used as the exact term value. The match runs on the
                // un-analysed .keyword subfield, and no IsActive filter is added here.
                if (new Regex(@"\d{15,}").Match(keyword).Success)
                {
                    var typeQuery = query.Term(t => t.Field(x => x.MaDoiTuong.Suffix("keyword")).Value(keyword))
                                     & query.Term(x => x.NguoiTao, userInfo.UserID);
                    return typeQuery;
                }

                var tQuery = query.Term(x => x.IsActive, 0);
                // Later clauses are only attached while the container is non-null, because &=
                // extends whatever tQuery currently holds.
                if (!QueryContainer.ReferenceEquals(tQuery, null))
                {
                    tQuery &= query.Term(x => x.NguoiTao, userInfo.UserID);
                }
                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    // The keyword is stripped of diacritics so it can be compared with the
                    // *UnSigned fields, which hold the unaccented forms.
                    var keywordUnSigned = CommonConvert.ConvertToUnSign(keyword);
                    if (!QueryContainer.ReferenceEquals(tQuery, null))
                    {
                        // The four match-phrase clauses are OR-ed together first and the result is
                        // then AND-ed onto tQuery. So a document matches if the phrase appears in
                        // any one of the four fields.
                        tQuery &= query.MatchPhrase(m => m.Field(f => f.HoTenUnSigned).Query(keywordUnSigned)) ||
                                               query.MatchPhrase(m => m.Field(f => f.TenBoUnSigned).Query(keywordUnSigned)) ||
                                               query.MatchPhrase(m => m.Field(f => f.TenMeUnSigned).Query(keywordUnSigned)) ||
                                               query.MatchPhrase(m => m.Field(f => f.SoCmtUnSigned).Query(keywordUnSigned));
                    }
                }
                return tQuery;
            }

            #endregion

            // Any other phanloai with a code-like keyword: an exact code match among IsActive == 0
            // documents, with no user or area restriction.
            if (new Regex(@"\d{15,}").Match(keyword).Success)
            {
                var typeQuery = query.Term(t => t.Field(x => x.MaDoiTuong.Suffix("keyword")).Value(keyword))
                                 & query.Term(x => x.IsActive, 0);
                return typeQuery;
            }

            // Each area id that has a value adds one more required term. With tinhId = 5 and xaId
            // = 12, for example, the query requires IsActive 0, TinhDangKyId 5 and XaDangKyId 12,
            // while the district is left open.
            var baseQuery = query.Term(x => x.IsActive, 0);
            if (tinhId.HasValue)
            {
                if (!QueryContainer.ReferenceEquals(baseQuery, null))
                {
                    baseQuery &= query.Term(x => x.TinhDangKyId, tinhId);
                }
            }
            if (huyenId.HasValue)
            {
                if (!QueryContainer.ReferenceEquals(baseQuery, null))
                {
                    baseQuery &= query.Term(x => x.HuyenDangKyId, huyenId);
                }
            }
            if (xaId.HasValue)
            {
                if (!QueryContainer.ReferenceEquals(baseQuery, null))
                {
                    baseQuery &= query.Term(x => x.XaDangKyId, xaId);
                }
            }

            // The same four-field phrase match as the phanloai 1/2 branch, applied on top of the
            // area filters.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                var keywordUnSigned = CommonConvert.ConvertToUnSign(keyword);
                if (!QueryContainer.ReferenceEquals(baseQuery, null))
                {
                    baseQuery &= query.MatchPhrase(m => m.Field(f => f.HoTenUnSigned).Query(keywordUnSigned)) ||
                                           query.MatchPhrase(m => m.Field(f => f.TenBoUnSigned).Query(keywordUnSigned)) ||
                                           query.MatchPhrase(m => m.Field(f => f.TenMeUnSigned).Query(keywordUnSigned)) ||
                                           query.MatchPhrase(m => m.Field(f => f.SoCmtUnSigned).Query(keywordUnSigned));
                }
            }
            return baseQuery;
        }
        /// <summary>
        /// Returns the number of matching doi_tuong_2 rows through QueryFirst with a 10-second
        /// command timeout. The filters follow BuildQueryContainer's branching, but the name search
        /// covers only ho_ten_en, and the code branch also keeps is_active = 0.
        /// </summary>
        public int TongSoDoiTuong(int? tinhId, int? huyenId, int? xaId, string keyword, UserInfoBO userInfo, int phanloai)
        {
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword is lowercased before diacritics are removed. The code regex below
                // therefore runs on this converted value, not on the caller's original text.
                keyword = CommonConvert.ConvertToUnSign(keyword.ToLower());
            }
            else
            {
                // A null or empty keyword becomes "" so the regex match runs safely and both
                // keyword clauses are skipped.
                keyword = "";
            }
            if (phanloai == 2 || phanloai == 1)
            {

                var parameters = new DynamicParameters();
                var sql = new StringBuilder();
                // Every later fragment starts with a space, because Append and AppendLine are
                // mixed and the clauses must not run into each other.
                sql.Append(string.Format(@"SELECT count(1) /*+ index(d DOI_TUONG_MA_DOI_TUONG) */
                                FROM doi_tuong_2 d
                                WHERE d.is_active = 0"));

                Regex rgx = new Regex(@"\d{15,}");
                // A code-like keyword replaces all other filters: the count covers only rows whose
                // ma_doi_tuong equals it exactly, regardless of creator.
                if (rgx.Match(keyword).Success)
                {
                    sql.AppendLine(" and d.ma_doi_tuong = :keyword1");
                    parameters.Add("keyword1", keyword);
                }
                else
                {
                    // Without a code, the count is limited to rows created by the current user,
                    // matching the nguoi_tao filter in the search query.
                    sql.Append(" and d.nguoi_tao = :userId");
                    parameters.Add("userId", userInfo.UserID);
                    if (!string.IsNullOrWhiteSpace(keyword))
                    {
                        sql.AppendLine(" and contains(d.ho_ten_en, :keyword1) > 0 ");
                        // contains(...) > 0 is an Oracle Text search on ho_ten_en. Wrapping the
                        // keyword in braces makes Oracle Text treat the whole string as literal
                        // text, so operator words or symbols inside it are not interpreted.
                        parameters.Add("keyword1", "{" + keyword + "}");
                    }
                }
                return QueryFirst<int>(sql.ToString(), parameters, commandTimeout: 10);

            }
            // For other phanloai values, the count is built the same way but filters by area ids
            // instead of creator.
            var parameters2 = new DynamicParameters();
            var sql2 = new StringBuilder();
            sql2.Append(string.Format(@"SELECT count(1) /*+ index(d DOI_TUONG_MA_DOI_TUONG) */
                                FROM doi_tuong_2 d
                                WHERE d.is_active = 0"));

            Regex regex = new Regex(@"\d{15,}");
            if (regex.Match(keyword).Success)
            {
                sql2.AppendLine(" and d.ma_doi_tuong = :keyword1");
                parameters2.Add("keyword1", keyword);
            }
            else
            {
                // Each area id that has a value adds its own bound parameter and an AND clause; a
                // null id leaves that level unfiltered.
                if (tinhId.HasValue)
                {
                    sql2.AppendLine(" and d.tinh_dang_ky_id = :tinhId3");
                    parameters2.Add("tinhId3", tinhId);
                }
                if (huyenId.HasValue)
                {
                    sql2.AppendLine(" and d.huyen_dang_ky_id = :huyenId3");
                    parameters2.Add("huyenId3", huyenId);
                }
                if (xaId.HasValue)
                {
                    sql2.AppendLine(" and d.xa_dang_ky_id = :xaId3");
                    parameters2.Add("xaId3", xaId);
                }
                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    // The same braced Oracle Text search as above. It is reached only when the
                    // keyword is not a code.
                    sql2.AppendLine(" and contains(d.ho_ten_en, :keyword1) > 0 ");
                    parameters2.Add("keyword1", "{" + keyword + "}");
                }
            }

            return QueryFirst<int>(sql2.ToString(), parameters2, commandTimeout: 10);
        }
        /// <summary>
        /// Returns the subject's IS_ACTIVE == 0 pregnancy records in ascending LAN_MANG_THAI order,
        /// or an empty list when there are none.
        /// </summary>
        public List<LICH_SU_MANG_THAI> GetDsLichSuMangThai(decimal doiTuongId)
        {
            return context.LICH_SU_MANG_THAI.Where(l => l.IS_ACTIVE == 0 && l.DOI_TUONG_ID == doiTuongId)
                 .OrderBy(l => l.LAN_MANG_THAI).ToList();
        }
        /// <summary>
        /// Returns vaccination history rows mapped to LichSuTiemKhangNguyenBO. With viewMode true
        /// there is one row per dose; with viewMode false there is one row per antigen of each
        /// dose. Both forms share the same active flag and facility lookup.
        /// </summary>
        public List<LichSuTiemKhangNguyenBO> GetDsLichSuTiemChung(decimal doiTuongId,bool viewMode)
        {
            // The subject is looked up first only to pick the is_active value used in both
            // queries.
            var doiTuong = context.DOI_TUONG_2.Find(doiTuongId);
            var active = "0";
            // The flag becomes "1" only when the subject exists with IS_ACTIVE 1. A missing
            // subject compares null to 1 and keeps "0". The value is interpolated into the SQL,
            // but it can only ever be "0" or "1".
            if (doiTuong?.IS_ACTIVE == 1)
            {
                active = "1";
            }

            if (viewMode)
            {
                // Per-dose listing, newest dose first. The c1 join gives the facility where the
                // dose was given. The c2 join gives the facility of the user who created the
                // record, found through dm_nguoidung. Both are left joins, so missing facilities
                // yield null names rather than dropping the dose. The antigen list comes as text
                // from vacxin_2.KHANG_NGUYEN.
                string str = $@"SELECT l.lich_su_tiem_id,
                                             l.trang_thai_mui_tiem,
                                             l.vacxin_id,
                                             l.ngay_tiem,
                                             v.ten_vacxin,
                                             v.KHANG_NGUYEN AS DS_KHANG_NGUYEN,
                                             v.tcmr,
                                             v.DUONG_DUNG,
                                             l.thu_tu_mui_tiem,
                                             l.so_mui_uv,
                                             l.loai_co_so_tiem,
                                             l.co_so_id,
                                             c2.tencoso AS TEN_CO_SO_CAP_NHAT,
                                             c1.tencoso AS TEN_CO_SO,
                                             c1.TINH_ID,
                                             c1.HUYEN_ID,
                                             c1.XA_ID,
                                             c1.TENTINH AS TEN_TINH,
                                             c1.TENHUYEN AS TEN_HUYEN,
                                             c1.TENXA AS TEN_XA,
                                             l.DIA_DIEM_TIEM_KHAC,
                                             lsp.thu_tu_mui_tiem AS STT_DPT_VGB_HIB
                                        FROM doi_tuong_2 d
                                             JOIN lich_su_tiem_2 l ON d.doi_tuong_2_id = l.doi_tuong_id
                                             JOIN vacxin_2 v ON l.vacxin_id = v.vacxin_id
                                             LEFT JOIN (SELECT c.coso_id,
                                                               c.tencoso,
                                                               c.tinh_id,
                                                               c.huyen_id,
                                                               c.xa_id,
                                                               t.tentinh,
                                                               h.tenhuyen,
                                                               x.tenxa
                                                          FROM cosotiemchung c
                                                               LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                               LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                               LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                         WHERE c.is_active = 0) c1
                                                ON l.co_so_id = c1.coso_id
                                             LEFT JOIN dm_nguoidung nd on l.nguoi_tao = nd.dm_nguoidung_id

                                             LEFT JOIN (SELECT c.coso_id,
                                                               c.tencoso,
                                                               c.tinh_id,
                                                               c.huyen_id,
                                                               c.xa_id,
                                                               t.tentinh,
                                                               h.tenhuyen,
                                                               x.tenxa
                                                          FROM cosotiemchung c
                                                               LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                               LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                               LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                         WHERE c.is_active = 0) c2
                                                ON nd.coso_id = c2.coso_id

                                             LEFT JOIN lich_su_dpt_vgb_hib lsp
                                                ON l.lich_su_tiem_id = lsp.lich_su_tiem_id
                                       WHERE     d.is_active = {active}
                                             AND l.is_active = {active}
                                             AND v.is_active = 0
                                             AND d.doi_tuong_2_id = :doiTuongId
                                    ORDER BY l.ngay_tiem DESC";

                var parameters = new DynamicParameters();
                // The subject id is bound as a parameter rather than interpolated like the active
                // flag.
                parameters.Add("doiTuongId", doiTuongId);


                return Query<LichSuTiemKhangNguyenBO>(str.ToString(), parameters).ToList();

            }

            // Per-antigen listing, built from lich_su_tiem_khang_nguyen and joined to the dose and
            // the vaccine. A dose covering three active antigens yields three rows. The date is
            // taken from the per-antigen table. Rows are ordered by that date ascending, then by
            // antigen display order, id and name, and finally by stt.
            string str2 = $@"SELECT l.lich_su_tiem_id,
                                                 l.trang_thai_mui_tiem,
                                                 l.vacxin_id,
                                                 kn.khangnguyen_id AS KHANG_NGUYEN_ID,
                                                 kn.tenkhangnguyen AS TEN_KHANG_NGUYEN,
                                                 lstkn.stt,
                                                 v.tcmr,v.DUONG_DUNG,
                                                 lstkn.ngay_tiem,
                                                 v.ten_vacxin,
                                                 l.loai_co_so_tiem,
                                                 l.co_so_id,
                                                 c1.tencoso AS TEN_CO_SO,
                                                 c1.TINH_ID,
                                                 c1.HUYEN_ID,
                                                 c1.XA_ID,
                                                 c1.TENTINH AS TEN_TINH,
                                                 c1.TENHUYEN AS TEN_HUYEN,
                                                 c1.TENXA AS TEN_XA,
                                                 l.DIA_DIEM_TIEM_KHAC
                                            FROM doi_tuong_2 d
                                                 JOIN lich_su_tiem_khang_nguyen lstkn
                                                    ON d.doi_tuong_2_id = lstkn.doi_tuong_id
                                                 JOIN khangnguyen kn ON lstkn.khang_nguyen_id = kn.khangnguyen_id
                                                 JOIN lich_su_tiem_2 l ON lstkn.lich_su_tiem_id = l.lich_su_tiem_id
                                                 JOIN vacxin_2 v ON l.vacxin_id = v.vacxin_id
                                                 LEFT JOIN (SELECT c.coso_id,
                                                                   c.tencoso,
                                                                   c.tinh_id,
                                                                   c.huyen_id,
                                                                   c.xa_id,
                                                                   t.tentinh,
                                                                   h.tenhuyen,
                                                                   x.tenxa
                                                              FROM cosotiemchung c
                                                                   LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                                   LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                                   LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                             WHERE c.is_active = 0) c1
                                                    ON l.co_so_id = c1.coso_id
                                           WHERE     d.is_active = {active}
                                                 AND l.is_active = {active}
                                                 AND v.is_active = 0
                                                 AND d.doi_tuong_2_id = :doiTuongId
                                                 AND kn.is_active = 0
                                        ORDER BY lstkn.ngay_tiem,
                                                 kn.thu_tu_hien_thi,
                                                 kn.khangnguyen_id,
                                                 kn.tenkhangnguyen,
                                                 lstkn.stt";

            var parameters2 = new DynamicParameters();
            parameters2.Add("doiTuongId", doiTuongId);

            // An empty list is returned when the subject has no matching active history rows.
            return Query<LichSuTiemKhangNguyenBO>(str2.ToString(), parameters2).ToList();
            
        }
    }
}
