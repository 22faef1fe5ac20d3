/*
 * Reads DOI_TUONG_2 records for listing, counting and quick search, using raw SQL run through
 * Dapper, plus one search against an Elasticsearch index. GetAllDoiTuong and the two count methods
 * share BuildQueryBySearchCondition, which appends its clauses after a fixed WHERE and adds its
 * bind values to the same DynamicParameters. TimKiemNhanhDoiTuong pages in SQL with row_number. It
 * has a separate path for long numeric codes, and that path also pulls in the matching "G" record
 * or records from the merge history. TimKiemNhanhDoiTuongElastic pages in the index with From/Size
 * and copies only a few fields into each result.
 */
using Business.CommonHelper;
using Business.DTO;
using Dapper;
using Model.TCMR;
using Nest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Business.CommonBusiness;
using System.Configuration;
using System.Data;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// tinh is joined twice, once on tinh_id and once on tinh_dang_ky_id, so each row carries
        /// both vung_mien values. Because these are inner joins, a row whose province id matches no
        /// tinh row is dropped.
        /// </summary>
        public List<DOI_TUONG_2> GetAllDoiTuong(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            StringBuilder queryString = new StringBuilder();
            DynamicParameters param = new DynamicParameters();
            queryString.Append(@"SELECT d.*,
                                    t.vung_mien    AS vung_mien_id,
                                    t_dk.vung_mien AS vung_mien_dang_ky_id
                                FROM doi_tuong_2 d
                                JOIN tinh t
                                ON t.tinh_id = d.tinh_id
                                JOIN tinh t_dk
                                ON t_dk.tinh_id = d.tinh_dang_ky_id
                                WHERE d.is_active = 0");
            // The builder's text goes straight after "d.is_active = 0", so it must continue that
            // predicate. Every bind variable it writes has to be added to param before the query
            // runs.
            queryString.Append(BuildQueryBySearchCondition(searchBO, param, userInfo));
            queryString.Append(" ORDER BY d.NGAY_SINH DESC");
            return this.Query<DOI_TUONG_2>(queryString.ToString(), param).ToList();
        }
        /// <summary>
        /// Follows danh_sach_tre_tiem to KE_HOACH_TIEM_CHI_TIET to KE_HOACH_TIEM and requires
        /// is_active = 0 on every table in that chain. There is no DISTINCT, so a record listed
        /// under several detail rows of the same KE_HOACH_TIEM comes back once per row.
        /// </summary>
        public List<DOI_TUONG_2> GetAllDoiTuongByKehoachtiem(decimal KE_HOACH_TIEM_ID)
        {
            string queryString = @"SELECT d.*  FROM doi_tuong_2 d JOIN danh_sach_tre_tiem dstiem
                                  ON dstiem.doi_tuong_id = d.doi_tuong_2_id
                                JOIN KE_HOACH_TIEM_CHI_TIET khtct
                                ON khtct.ke_hoach_tiem_chi_tiet_id = dstiem.ke_hoach_tiem_chi_tiet_id
                                JOIN KE_HOACH_TIEM kht
                                ON kht.ke_hoach_tiem_id = khtct.ke_hoach_tiem_id
                                WHERE kht.ke_hoach_tiem_id = :kehoachtiemid and khtct.is_active=0 and kht.is_active=0 and dstiem.is_active=0 and d.is_active=0";
            DynamicParameters param = new DynamicParameters();
            param.Add("kehoachtiemid", KE_HOACH_TIEM_ID);
            return this.Query<DOI_TUONG_2>(queryString, param).ToList();
        }
        /// <summary>
        /// The active filter here comes from the IS_ACTIVE enum, not a literal. Dapper expands the
        /// list parameter in IN :LST_DOI_TUONG_ID into one bind value per element.
        /// </summary>
        public List<DOI_TUONG_2> GetAllDoiTuong_New(List<decimal> Lst_DoiTuong)
        {
            string queryString = @" SELECT d.*,
                                    t.vung_mien    AS vung_mien_id,
                                    t_dk.vung_mien AS vung_mien_dang_ky_id
                                FROM doi_tuong_2 d
                                JOIN tinh t
                                ON t.tinh_id = d.tinh_id
                                JOIN tinh t_dk
                                ON t_dk.tinh_id = d.tinh_dang_ky_id
                                WHERE d.IS_ACTIVE       =" + (short)IS_ACTIVE.ACTIVE + @" AND d.DOI_TUONG_2_ID IN :LST_DOI_TUONG_ID  order by d.NGAY_SINH DESC ";
            DynamicParameters param = new DynamicParameters();
            param.Add("LST_DOI_TUONG_ID", Lst_DoiTuong);
            return this.Query<DOI_TUONG_2>(queryString, param).ToList();
        }
        /// <summary>
        /// Uses the same joins and filter builder as GetAllDoiTuong, so the count matches that
        /// list's row set. It opens its own connection instead of calling this.Query.
        /// </summary>
        public int TongSoDoiTuong(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                StringBuilder queryString = new StringBuilder();
                DynamicParameters param = new DynamicParameters();
                queryString.Append(@"SELECT count(1)
                                FROM doi_tuong_2 d
                                JOIN tinh t
                                ON t.tinh_id = d.tinh_id
                                JOIN tinh t_dk
                                ON t_dk.tinh_id = d.tinh_dang_ky_id
                                WHERE d.is_active = 0");
                queryString.Append(BuildQueryBySearchCondition(searchBO, param, userInfo));
                int count = conn.QueryFirst<int>(queryString.ToString(), param);
                conn.Close();
                return count;
            }
        }
        /// <summary>
        /// Applies the same filter builder to DOI_TUONG_2_COVID under the alias d. Every column the
        /// builder references must therefore exist in both tables.
        /// </summary>
        public int TongSoDoiTuongCovid(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                StringBuilder queryString = new StringBuilder();
                DynamicParameters param = new DynamicParameters();
                queryString.Append(@"SELECT count(1)
                                FROM DOI_TUONG_2_COVID d
                                JOIN tinh t
                                ON t.tinh_id = d.tinh_id
                                JOIN tinh t_dk
                                ON t_dk.tinh_id = d.tinh_dang_ky_id
                                WHERE d.is_active = 0");
                queryString.Append(BuildQueryBySearchCondition(searchBO, param, userInfo));
                int count = conn.QueryFirst<int>(queryString.ToString(), param);
                conn.Close();
                return count;
            }
        }
        /// <summary>
        /// A null or empty keyword becomes "" so that the Regex.Match calls below always receive a
        /// string.
        /// </summary>
        public List<DOI_TUONG_2> TimKiemNhanhDoiTuong(int? tinhId, int? huyenId, int? xaId, string keyword, UserInfoBO userInfo, int phanloai, int pageSize, int pageNumber)
        {
            if (!string.IsNullOrEmpty(keyword))
            {
                keyword = CommonConvert.ConvertToUnSign(keyword.ToLower());
            }
            else
            {
                keyword = "";
            }
            // With phanloai 1 or 2, a name search is limited to rows whose nguoi_tao is the
            // current user. Any other value filters by registration location instead.
            if (phanloai == 2 || phanloai == 1)
            {
                DynamicParameters param = new DynamicParameters();
                StringBuilder queryString = new StringBuilder();
                // row_number numbers every matching row by ngay_sinh descending and then ho_ten
                // ascending. The wrapper added below keeps one page of that numbering.
                queryString.Append(@"SELECT /*+ index(d DOI_TUONG_MA_DOI_TUONG) */ d.*, row_number() over (order by d.ngay_sinh desc, d.ho_ten asc) as rn
                                FROM doi_tuong_2 d
                                WHERE d.is_active = 0");
                // The pattern is unanchored, so any run of 15 or more digits matches. The whole
                // uppercased keyword is then compared to ma_doi_tuong, not just the digits. On
                // this path the nguoi_tao filter is skipped.
                Regex regex1 = new Regex(@"\d{15,}");
                Match match1 = regex1.Match(keyword);
                if (match1.Success)
                {
                    queryString.AppendLine(" and d.ma_doi_tuong = :keyword1");
                    param.Add("keyword1", keyword.ToUpper());
                }
                else
                {
                    queryString.Append(" and d.nguoi_tao = :userId");
                    param.Add("userId", userInfo.UserID);
                    if (!string.IsNullOrWhiteSpace(keyword))
                    {
                        // The braces wrap the keyword for contains() on ho_ten_en, for example
                        // "nguyen van a" becomes "{nguyen van a}".
                        queryString.AppendLine($" and contains(d.ho_ten_en, :keyword1) > 0 ");
                        param.Add("keyword1", $"{{{keyword}}}");
                    }
                }
                // Paging example: pageNumber 3 with pageSize 20 gives fromRn 40 and toRn 60, so
                // rows 41 to 60. A pageNumber of 0 or less yields a window with no row numbers, so
                // nothing comes back.
                queryString = new StringBuilder("select * from (" + queryString.ToString() + ") p where p.rn > :fromRn and p.rn <= :toRn order by p.rn");


                param.Add("fromRn", (pageNumber - 1) * pageSize);
                param.Add("toRn", pageNumber * pageSize);
                IEnumerable<DOI_TUONG_2> listDoiTuong = this.Query<DOI_TUONG_2>(queryString.ToString(), param, null, true, 10);
                var doituong = listDoiTuong.ToList();
                // If the code matched an active row, the row whose code is that code plus "G" is
                // added through Union. That extra lookup has no is_active filter and ignores
                // paging.
                if (match1.Success)
                {
                    if (doituong != null && doituong.Count > 0)
                    {
                        var doituongid = doituong.FirstOrDefault().DOI_TUONG_2_ID;
                        var ma = doituong.FirstOrDefault().MA_DOI_TUONG;
                        string sql = "SELECT * FROM DOI_TUONG_2 where MA_DOI_TUONG = :maGop";
                        var d = this.Query<DOI_TUONG_2>(sql, new { maGop = ma + "G" });
                        listDoiTuong = listDoiTuong.Union(d);
                    }
                    else
                    {
                        // tìm dối tượng đã gộp 
                        var doituonggop = @"SELECT * FROM  DOI_TUONG_2  where doi_tuong_2_id in (SELECT ls.DOI_TUONG_ID_NGUON FROM  DOI_TUONG_2 dt
                                            join LICH_SU_GOP_DOI_TUONG ls on dt.doi_tuong_2_id = ls.doi_tuong_id_nguon
                                            where dt.is_active = 1 and ( dt.ma_doi_tuong=:ma OR  dt.ma_doi_tuong=:maG ) )
                                            UNION All
                                            SELECT * FROM  DOI_TUONG_2 where DOI_TUONG_2_ID in (SELECT lich_su_gop_doi_tuong.doi_tuong_id_dich FROM  LICH_SU_GOP_DOI_TUONG WHERE DOI_TUONG_ID_DICH IN(SELECT ls.DOI_TUONG_ID_DICH FROM  DOI_TUONG_2 dt
                                          join LICH_SU_GOP_DOI_TUONG ls on dt.doi_tuong_2_id = ls.doi_tuong_id_nguon
                                          where dt.is_active = 1 and (  dt.ma_doi_tuong= :ma OR  dt.ma_doi_tuong=:maG ) ))";
                        // Runs when no active row has the code. The first half returns rows with
                        // is_active = 1 whose code is the keyword or keyword+"G" and which appear
                        // as doi_tuong_id_nguon in LICH_SU_GOP_DOI_TUONG. The second half returns
                        // the doi_tuong_id_dich records those source rows point to. UNION ALL
                        // keeps duplicates, and the result is not paged.
                        listDoiTuong = this.Query<DOI_TUONG_2>(doituonggop, new { ma = keyword.ToUpper(), maG = keyword.ToUpper() + "G" });
                    }

                }
                return listDoiTuong.ToList();
            }
            else
            {
                // No creator filter here. The tinh, huyen and xa filters are each added only when
                // given and only outside the code path. They compare against the registration
                // columns.
                DynamicParameters param = new DynamicParameters();
                StringBuilder queryString = new StringBuilder();
                queryString.Append(@"SELECT d.*, row_number() over (order by d.ngay_sinh desc, d.ho_ten asc) as rn
                                FROM doi_tuong_2 d
                                WHERE d.is_active = 0");
                Regex regex1 = new Regex(@"\d{15,}");
                Match match1 = regex1.Match(keyword);
                if (match1.Success)
                {
                    queryString.AppendLine(" and d.ma_doi_tuong = :keyword1");
                    param.Add("keyword1", keyword.ToUpper());
                }
                else
                {
                    if (tinhId != null)
                    {
                        queryString.AppendLine(" and d.tinh_dang_ky_id = :tinhId3");
                        param.Add("tinhId3", tinhId);
                    }
                    if (huyenId != null)
                    {
                        queryString.AppendLine(" and d.huyen_dang_ky_id = :huyenId3");
                        param.Add("huyenId3", huyenId);
                    }
                    if (xaId != null)
                    {
                        queryString.AppendLine(" and d.xa_dang_ky_id = :xaId3");
                        param.Add("xaId3", xaId);
                    }
                    if (!string.IsNullOrWhiteSpace(keyword))
                    {
                        queryString.AppendLine($" and contains(d.ho_ten_en, :keyword1) > 0 ");
                        param.Add("keyword1", $"{{{keyword}}}");
                    }
                }
                // Same row-number window as the other branch: rows numbered from (pageNumber - 1)
                // * pageSize + 1 to pageNumber * pageSize.
                queryString = new StringBuilder("select * from (" + queryString.ToString() + ") p where p.rn > :fromRn and p.rn <= :toRn order by p.rn");
                param.Add("fromRn", (pageNumber - 1) * pageSize);
                param.Add("toRn", pageNumber * pageSize);
                IEnumerable<DOI_TUONG_2> listDoiTuong = this.Query<DOI_TUONG_2>(queryString.ToString(), param, null, true, 10);
                var doituong = listDoiTuong.ToList();
                // Same follow-up as the first branch: the "G" record when the code was found,
                // otherwise the LICH_SU_GOP_DOI_TUONG lookup, which replaces the empty page.
                if (match1.Success)
                {
                    if (doituong != null && doituong.Count > 0)
                    {
                        var doituongid = doituong.FirstOrDefault().DOI_TUONG_2_ID;
                        var ma = doituong.FirstOrDefault().MA_DOI_TUONG;
                        string sql = "SELECT * FROM DOI_TUONG_2 where MA_DOI_TUONG = :maGop";
                        var d = this.Query<DOI_TUONG_2>(sql, new { maGop = ma + "G" });
                        listDoiTuong = listDoiTuong.Union(d);
                    }
                    else
                    {
                        // tìm dối tượng đã gộp 
                        var doituonggop = @"SELECT * FROM  DOI_TUONG_2  where doi_tuong_2_id in (SELECT ls.DOI_TUONG_ID_NGUON FROM  DOI_TUONG_2 dt
                                            join LICH_SU_GOP_DOI_TUONG ls on dt.doi_tuong_2_id = ls.doi_tuong_id_nguon
                                            where dt.is_active = 1 and ( dt.ma_doi_tuong=:ma OR  dt.ma_doi_tuong=:maG ))
                                            UNION All
                                            SELECT * FROM  DOI_TUONG_2 where DOI_TUONG_2_ID in (SELECT lich_su_gop_doi_tuong.doi_tuong_id_dich FROM  LICH_SU_GOP_DOI_TUONG WHERE DOI_TUONG_ID_DICH IN(SELECT ls.DOI_TUONG_ID_DICH FROM  DOI_TUONG_2 dt
                                          join LICH_SU_GOP_DOI_TUONG ls on dt.doi_tuong_2_id = ls.doi_tuong_id_nguon
                                          where dt.is_active = 1 and ( dt.ma_doi_tuong= :ma OR  dt.ma_doi_tuong=:maG) ))";
                        listDoiTuong = this.Query<DOI_TUONG_2>(doituonggop, new { ma = keyword.ToUpper(), maG = keyword.ToUpper() + "G" });
                    }

                }
                return listDoiTuong.ToList();
            }
        }
        /// <summary>
        /// The index name is read from app settings, and calling ToString on a missing key throws
        /// before any search. Sorting by DOI_TUONG_2_ID after NGAY_SINH gives rows with the same
        /// birth date a fixed order across pages. From uses the same (pageNumber - 1) * pageSize
        /// offset as the SQL version.
        /// </summary>
        public PagedList<DOI_TUONG_2> TimKiemNhanhDoiTuongElastic(int? tinhId, int? huyenId, int? xaId, string keyword, UserInfoBO userInfo, int phanloai, int pageSize, int pageNumber)
        {
            string defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
            var doituongres = GetElasticClient().Search<DoiTuongBO>(s => s
                            .Index(Indices.Index(defaultIndex))
                            .Type(Types.Type("doi_tuong_2"))
                            .From((pageNumber - 1) * pageSize)
                            .Size(pageSize)
                            .Query(q => BuildQueryContainer(q, tinhId, huyenId, xaId, keyword, userInfo, phanloai))
                            .Sort(q => q
                                .Descending(f => f.NGAY_SINH)
                                .Descending(f => f.DOI_TUONG_2_ID)));
            // Only DOI_TUONG_2_ID, HO_TEN, NGAY_SINH, GIOI_TINH and TIEM_CHUNG_DAY_DU are copied,
            // so every other property of the returned objects keeps its default.
            var documents = doituongres.Documents;
            var dataList = new List<DOI_TUONG_2>();
            foreach (var item in documents)
            {
                var dt = new DOI_TUONG_2();
                dt.DOI_TUONG_2_ID = item.DOI_TUONG_2_ID;
                dt.HO_TEN = item.HO_TEN;
                dt.NGAY_SINH = item.NGAY_SINH;
                dt.GIOI_TINH = item.GIOI_TINH;
                dt.TIEM_CHUNG_DAY_DU = item.TIEM_CHUNG_DAY_DU;
                dataList.Add(dt);
            }
            // TotalItem is the hit total reported by the search, cast from long to int, not the
            // count of documents on this page.
            return new PagedList<DOI_TUONG_2>()
            {
                DataList = dataList,
                PageNumber = pageNumber,
                PageSize = pageSize,
                TotalItem = (int)doituongres.Total,
            };
        }
    }
}
