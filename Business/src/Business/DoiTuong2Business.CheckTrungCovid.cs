/*
 * Looks up records of the COVID person index, by different criteria, and returns them as pages of
 * DOI_TUONG_2_COVID, with one method instead reading every match from the main person index. Three
 * lookups send one query straight to Elasticsearch through query helpers of the class: by phone
 * (scoped by userInfo), by BHYT text and by SO_DINH_DANH. CheckTrung_Import_Oracle first selects
 * matching ids from the DOI_TUONG_2_COVID table with Dapper and then fetches those ids from the
 * index. Each of these four copies the same six fields from each hit and wraps them in a PagedList
 * whose total is the search's hit count. GetListDoiTuongElastic scrolls through the main index and
 * maps the results with AutoMapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using Model;
using Nest;
using Z.EntityFramework.Plus;
using AutoMapper;
using Business.DTO;
using System.Data.Entity;
using Business.CommonHelper;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongCovidBO = Business.CommonBusiness.Elasticsearch.DoiTuongCovidBO;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;
using Business.CommonBusiness;
using Dapper;
using Elasticsearch.Net;

namespace Business.Business
{
    public partial class DoiTuong2Business
    {
        /// <summary>
        /// The query comes from BuildQueryContainerAdvanced_CheckTrung_SoDienThoai_Covid, which
        /// receives both searchBO and userInfo. The request sets no size or offset, so DataList
        /// holds at most Elasticsearch's default of 10 hits, while TotalItem holds every match: 25
        /// matches give 10 items and TotalItem 25.
        /// </summary>
        public PagedList<DOI_TUONG_2_COVID> CheckTrung_SoDienThoai_ElasticCovid(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            try
            {
                // If the setting is absent, the indexer returns null and ToString throws before
                // any search is sent.
                string defaultIndex = System.Configuration.ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_COVID_INDEX].ToString();

                var jobs = GetElasticClient().Search<DoiTuongCovidBO>(query => query.Index(defaultIndex).Type("doi_tuong_2_covid").Query(q =>
                    BuildQueryContainerAdvanced_CheckTrung_SoDienThoai_Covid(q, searchBO, userInfo)));

                // Documents holds only the hits of this one response, not every match counted in
                // Total.
                IReadOnlyCollection<DoiTuongCovidBO> models = jobs.Documents;
                List<DOI_TUONG_2_COVID> dataList = new List<DOI_TUONG_2_COVID>();
                foreach (var item in models)
                {
                    // Only these six fields are copied; every other property of the result keeps
                    // its default value.
                    DOI_TUONG_2_COVID log = new DOI_TUONG_2_COVID();
                    log.DOI_TUONG_2_ID = item.DOI_TUONG_2_ID;
                    log.HO_TEN = item.HO_TEN;
                    log.NGAY_SINH = item.NGAY_SINH;
                    log.GIOI_TINH = item.GIOI_TINH;
                    log.DU_MUI_COVID = item.DU_MUI_COVID;
                    log.MA_DOI_TUONG = item.MA_DOI_TUONG;

                    dataList.Add(log);
                }

                // PageNumber and PageSize are echoed from the request and do not reflect which
                // hits were returned.
                PagedList<DOI_TUONG_2_COVID> temp = new PagedList<DOI_TUONG_2_COVID>()
                {
                    DataList = dataList,
                    TotalItem = (int)jobs.Total,
                    PageNumber = searchBO.PageNumber,
                    PageSize = searchBO.PageSize
                };
                return temp;
            }
            catch (Exception)
            {
                // Any failure, including a missing index setting or a search error, is passed to
                // the caller so it is not taken for a true zero-hit search.
                throw;
            }
        }

        public PagedList<DOI_TUONG_2_COVID> CheckTrung_Import_Oracle(SearchDoiTuongBO searchBO)
        {
            try
            {
                var param = new DynamicParameters();
                // Only rows with IS_ACTIVE = 0 are read. Each non-null criterion adds one AND
                // clause with a bind parameter, so no user value is placed in the SQL text. With
                // TenDoiTuong "an" and ngaySinh "19900115", the text gains "upper(a.HO_TEN) =
                // upper(:HO_TEN)" and "a.NGAY_SINH = to_date(:NGAY_SINH,'yyyyMMdd')". With no
                // criteria set, every row with IS_ACTIVE = 0 is read.
                string sql = $@" select a.* from DOI_TUONG_2_COVID a where a.IS_ACTIVE = 0 ";
                if (searchBO.TenDoiTuong != null)
                {
                    // Upper-casing both sides makes the name match case-insensitive, but the name
                    // must still match in full.
                    sql += " AND upper(a.HO_TEN) = upper(:HO_TEN) ";
                    param.Add("HO_TEN", searchBO.TenDoiTuong);
                }
                if (searchBO.ngaySinh != null)
                {
                    // The date value must follow the yyyyMMdd pattern, or Oracle fails to convert
                    // it and the error reaches the caller.
                    sql += " AND a.NGAY_SINH = to_date(:NGAY_SINH,'yyyyMMdd') ";
                    param.Add("NGAY_SINH", searchBO.ngaySinh);
                }
                if (searchBO.GioiTinh != null)
                {
                    sql += " AND a.GIOI_TINH =:GIOI_TINH ";
                    param.Add("GIOI_TINH", searchBO.GioiTinh);
                }
                if (searchBO.SoDienThoai != null)
                {
                    sql += " AND a.SO_DIEN_THOAI =:SO_DIEN_THOAI ";
                    param.Add("SO_DIEN_THOAI", searchBO.SoDienThoai);
                }
                if (searchBO.TinhId != null)
                {
                    sql += " AND a.TINH_DANG_KY_ID =:TINH_DANG_KY_ID ";
                    param.Add("TINH_DANG_KY_ID", searchBO.TinhId);
                }
                if (searchBO.HuyenId != null)
                {
                    sql += " AND a.HUYEN_DANG_KY_ID =:HUYEN_DANG_KY_ID ";
                    param.Add("HUYEN_DANG_KY_ID", searchBO.HuyenId);
                }
                if (searchBO.XaId != null)
                {
                    sql += " AND a.XA_DANG_KY_ID =:XA_DANG_KY_ID ";
                    param.Add("XA_DANG_KY_ID", searchBO.XaId);
                }
                // The ids of the rows matched above limit the search on the index below.
                var ids = Query<DOI_TUONG_2>(sql, param: param, buffered: true).Select(x => x.DOI_TUONG_2_ID).ToList();

                #region Tìm trên elastic search
                // Verbatim makes NEST send the terms clause as built, instead of dropping it as
                // conditionless when its list of ids is empty.
                string defaultIndex = System.Configuration.ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_COVID_INDEX].ToString();
                // The search is limited to the matched ids and uses the client's default page size,
                // ignoring the page values in searchBO.
                var jobs = GetElasticClient().Search<DoiTuongCovidBO>(query => query.Index(defaultIndex).Type("doi_tuong_2_covid").Query(q =>
                    q.Terms(t => t.Field(f => f.DOI_TUONG_2_ID).Terms(ids).Verbatim())));

                // The hits are converted exactly as in the phone lookup.
                IReadOnlyCollection<DoiTuongCovidBO> models = jobs.Documents;
                List<DOI_TUONG_2_COVID> dataList = new List<DOI_TUONG_2_COVID>();
                foreach (var item in models)
                {
                    DOI_TUONG_2_COVID log = new DOI_TUONG_2_COVID();
                    log.DOI_TUONG_2_ID = item.DOI_TUONG_2_ID;
                    log.HO_TEN = item.HO_TEN;
                    log.NGAY_SINH = item.NGAY_SINH;
                    log.GIOI_TINH = item.GIOI_TINH;
                    log.DU_MUI_COVID = item.DU_MUI_COVID;
                    log.MA_DOI_TUONG = item.MA_DOI_TUONG;
                    dataList.Add(log);
                }

                // TotalItem counts the index documents with the matched ids, so a row found in the
                // table but absent from the index is not counted.
                PagedList<DOI_TUONG_2_COVID> temp = new PagedList<DOI_TUONG_2_COVID>()
                {
                    DataList = dataList,
                    TotalItem = (int)jobs.Total,
                    PageNumber = searchBO.PageNumber,
                    PageSize = searchBO.PageSize
                };
                #endregion
                return temp;
            }
            catch (Exception)
            {
                // Failures in either the database query or the search are passed to the caller.
                throw;
            }
        }

        public PagedList<DOI_TUONG_2_COVID> CheckTrung_TheBHYT_ElasticCovid(SearchDoiTuongBO searchBO)
        {
            try
            {
                string defaultIndex = System.Configuration.ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_COVID_INDEX].ToString();

                // The single ThongTinBHYT value is passed to the helper together with the three
                // field names. A bool query with only should clauses matches a document when at
                // least one clause matches.
                var jobs = GetElasticClient().Search<DoiTuongCovidBO>(query => query.Index(defaultIndex).Type("doi_tuong_2_covid").Query(q =>
                    q.Bool(f => f.Should(z => Should_Build_QUERY_SEARCH_CONTAIN_WORDS(z, "TEN_QG", "NGAY_CAP_THE", "MA_DKBD", new List<string> { searchBO.ThongTinBHYT })
                    ))));
                IReadOnlyCollection<DoiTuongCovidBO> models = jobs.Documents;

                List<DOI_TUONG_2_COVID> dataList = new List<DOI_TUONG_2_COVID>();
                foreach (var item in models)
                {
                    DOI_TUONG_2_COVID log = new DOI_TUONG_2_COVID();
                    log.DOI_TUONG_2_ID = item.DOI_TUONG_2_ID;
                    log.HO_TEN = item.HO_TEN;
                    log.NGAY_SINH = item.NGAY_SINH;
                    log.GIOI_TINH = item.GIOI_TINH;
                    log.DU_MUI_COVID = item.DU_MUI_COVID;
                    log.MA_DOI_TUONG = item.MA_DOI_TUONG;
                    dataList.Add(log);
                }

                PagedList<DOI_TUONG_2_COVID> temp = new PagedList<DOI_TUONG_2_COVID>()
                {
                    DataList = dataList,
                    TotalItem = (int)jobs.Total,
                    PageNumber = searchBO.PageNumber,
                    PageSize = searchBO.PageSize
                };
                return temp;
            }
            catch (Exception)
            {
                // As in the methods above, the error is passed on unchanged.
                throw;
            }
        }
        public PagedList<DOI_TUONG_2_COVID> CheckTrung_CMND_ElasticCovid(SearchDoiTuongBO searchBO)
        {
            try
            {
                string defaultIndex = System.Configuration.ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_COVID_INDEX].ToString();

                // Unlike the phone lookup, no userInfo is passed here, so the query is not scoped
                // by the caller's user data.
                var jobs = GetElasticClient().Search<DoiTuongCovidBO>(query => query.Index(defaultIndex).Type("doi_tuong_2_covid").Query(q =>
                Build_QUERY_SEARCH_TRUOC_DAU_PHAY(q, "SO_DINH_DANH", searchBO.SoDinhDanh)));
                IReadOnlyCollection<DoiTuongCovidBO> models = jobs.Documents;

                List<DOI_TUONG_2_COVID> dataList = new List<DOI_TUONG_2_COVID>();
                foreach (var item in models)
                {
                    DOI_TUONG_2_COVID log = new DOI_TUONG_2_COVID();
                    log.DOI_TUONG_2_ID = item.DOI_TUONG_2_ID;
                    log.HO_TEN = item.HO_TEN;
                    log.NGAY_SINH = item.NGAY_SINH;
                    log.GIOI_TINH = item.GIOI_TINH;
                    log.DU_MUI_COVID = item.DU_MUI_COVID;
                    log.MA_DOI_TUONG = item.MA_DOI_TUONG;
                    dataList.Add(log);
                }
                PagedList<DOI_TUONG_2_COVID> temp = new PagedList<DOI_TUONG_2_COVID>()
                {
                    DataList = dataList,
                    TotalItem = (int)jobs.Total,
                    PageNumber = searchBO.PageNumber,
                    PageSize = searchBO.PageSize
                };
                return temp;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Reads from the main person index, not the COVID one. As in the methods above, errors
        /// reach the caller.
        /// </summary>
        public List<DOI_TUONG_2> GetListDoiTuongElastic(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            string defaultIndex = System.Configuration.ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
            var client = GetElasticClient();
            // Each scroll page asks for up to 10,000 documents, and the "2m" keeps the scroll
            // context open for two minutes between calls.
            int PageSize = 10000;

            // The sort is newest NGAY_SINH first, then highest DOI_TUONG_2_ID, so pages come back
            // in a stable order.
            ISearchResponse<DoiTuongBO> jobs = client.Search<DoiTuongBO>(query => query
                    .Index(defaultIndex)
                    .Type("doi_tuong_2")
                    .Size(PageSize)
                    .Scroll("2m")
                    .Query(q => BuildQueryContainerAdvanced(q, searchBO, userInfo, false))
                    .Sort(q => q.Descending(f => f.NGAY_SINH).Descending(f => f.DOI_TUONG_2_ID))
            );

            // Total is the hit count of the first response, and the loop compares the collected
            // count against it.
            decimal total_number = 0;

            total_number = jobs.Total;

            // models first holds only the first page of up to 10,000 documents.
            IReadOnlyCollection<DoiTuongBO> models = jobs.Documents;

            // Keeps scrolling until the collected count reaches the reported total or a page comes
            // back empty; each page is
            // unioned into the list, so documents already collected are compared by equality and
            // not added again. Every call reuses the first scroll id.
            while (total_number > models.Count)
            {
                // With 25,000 matches, the first page gives 10,000 and two scroll calls add 10,000
                // and then 5,000, after which the count equals the total and the loop stops.
                ISearchResponse<DoiTuongBO> duongphung = client.Scroll<DoiTuongBO>("2m", jobs.ScrollId);
                if (!duongphung.Documents.Any())
                {
                    // Without this exit, the loop would never end if the index returned fewer
                    // documents than the reported total.
                    break;
                }
                // Union yields a lazy sequence, so ToList materializes it before Count is read
                // again in the loop test.
                models = models.Union(duongphung.Documents).ToList();
            }

            // A map from DoiTuongBO to DOI_TUONG_2 must be configured in AutoMapper, or this call
            // throws.
            return Mapper.Map<List<DoiTuongBO>, List<DOI_TUONG_2>>(models.ToList());
        }
    }
}
