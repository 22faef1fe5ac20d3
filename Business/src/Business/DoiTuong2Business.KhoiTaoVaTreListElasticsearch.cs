/*
 * Builds and queries Elasticsearch documents of type doi_tuong_2, each a DoiTuongBO that carries
 * its LICH_SU_MANG_THAI history as a nested list. The two bulk loaders read every LichSuMangThai
 * row and group the rows by DOI_TUONG_2_ID. They attach each group, newest first, to its
 * DoiTuongBO and write that document to the given index, throwing when a write returns 0. The
 * three list searches share one pattern: parse yyyyMMdd date bounds, page with the class members
 * PAGE_SIZE and PAGE_NUMBER, OR three status cases, add optional filters and copy hits, total and
 * max score into a SearchTreBOV3. GetRandomDoituongs picks one record from GetAll() rather than
 * from Elasticsearch.
 */
using Business.CommonHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Model;
using Model.TCMR;
using Business.CommonBusiness;
using System.Threading.Tasks;
using Business.CommonBusiness.Elasticsearch;
using Nest;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        #region ELASTICSEARCH
        /// <summary>
        /// Rebuilds a document for every DOI_TUONG_2_ID that has at least one LichSuMangThai row.
        /// It reads the full record through DoiTuongBusiness.GetById and writes it with
        /// ThemMoiDoiTuongElasticsearch. Writes run one at a time in group order, so a failure part
        /// way leaves the earlier documents already in the index.
        /// </summary>
        public async Task<List<LichSuMangThaiBO>> KhoiTaoToanBoDuLieuElasticsearch(string index)
        {
            List<LichSuMangThaiBO> result = new List<LichSuMangThaiBO>();
            try
            {
                // The whole table is loaded into memory; a null or empty result skips all work and
                // the method returns its empty list.
                var listLishSuMangThai = new LichSuMangThaiBusiness().GetAll();
                if (listLishSuMangThai != null && listLishSuMangThai.Count > 0)
                {
                    // One group per DOI_TUONG_2_ID: rows with ids 5, 5 and 8 give two groups, so
                    // at most two documents are written.
                    var listLishSuMangThaiGroupByDOI = listLishSuMangThai.GroupBy(x => x.DOI_TUONG_2_ID).ToList();
                    if (listLishSuMangThaiGroupByDOI != null && listLishSuMangThaiGroupByDOI.Count > 0)
                    {
                        foreach (var itemGroup in listLishSuMangThaiGroupByDOI)
                        {
                            var doiTuongId = itemGroup.Key;
                            var doiTuongBO = new CommonBusiness.DoiTuongBO();
                            // The object created on the previous line is replaced here; when
                            // GetById returns null the group is skipped and no document is written
                            // for that id.
                            doiTuongBO = new DoiTuongBusiness().GetById(doiTuongId);
                            if (doiTuongBO != null)
                            {
                                if (itemGroup.ToList() != null && itemGroup.ToList().Count > 0)
                                {
                                    // CREATED_DATE descending puts the newest history row first in
                                    // LICH_SU_MANG_THAI.
                                    var listLshmt = itemGroup.OrderByDescending(o => o.CREATED_DATE).ToList();
                                    doiTuongBO.LICH_SU_MANG_THAI = listLshmt;
                                    // A return of 0 counts as a failed write; the exception leaves
                                    // the loop, so later groups are not processed.
                                    var taoMoiDoiTuongResult = await ThemMoiDoiTuongElasticsearch(index, doiTuongBO);
                                    if(taoMoiDoiTuongResult == 0)
                                    {
                                        throw new Exception("Lỗi khi thêm dữ liệu đối tượng id = " + doiTuongBO.ID + " vào elasticsearch, kiểm tra kết nối đến elasticsearch");
                                    }
                                }
                            }
                        }
                        
                    }
                }
            }
            catch(Exception ex)
            {
                // throw; rethrows the original exception with its stack trace, so on any failure
                // the caller gets the exception and no return value.
                result = null;
                throw;
            }
            // Nothing is added to result in this method, so a successful run returns an empty
            // list; success shows only as the absence of an exception.
            return result;
        }

        /// <summary>
        /// Variant that takes its candidates from Elasticsearch instead of GetById. It searches the
        /// index named by ES_Index for doi_tuong_2 documents and merges the matching history groups
        /// into their sources. It then writes them with TaoMoiDoiTuongElasticsearch to the index
        /// passed in and, unlike the method above, reports each written id in its result.
        /// </summary>
        public async Task<List<LichSuMangThaiBO>> KhoiTaoToanBoDuLieuElasticsearchOld(string index)
        {
            List<LichSuMangThaiBO> result = new List<LichSuMangThaiBO>();
            try
            {
                var listLishSuMangThai = new LichSuMangThaiBusiness().GetAll();
                if (listLishSuMangThai != null && listLishSuMangThai.Count > 0)
                {
                    var listLishSuMangThaiGroupByDOI = listLishSuMangThai.GroupBy(x => x.DOI_TUONG_2_ID).ToList();
                    if (listLishSuMangThaiGroupByDOI != null && listLishSuMangThaiGroupByDOI.Count > 0)
                    {
                        // The search reads from the index named by the ES_Index setting, while
                        // writes go to the index parameter; the two need not be the same.
                        var defaultIndex = AppConfig.GetConfigValue("ES_Index");
                        // These are class members that the search methods below also use for
                        // paging, so after this runs they stay at 10 and 1 for any later call that
                        // reads them.
                        PAGE_SIZE = 10;
                        PAGE_NUMBER = 1;

                        var connectElasticss = Functions.GetElasticClient("BabyCareConnection");
                        
                        // Blocking Search call. From = 10 * (1 - 1) = 0 and Size = 10, so each run
                        // handles only the first ten hits, highest DOI_TUONG_2_ID first. The match
                        // compares IS_ACTIVE with the text form of GENERAL.FALSE.
                        var search_DOIS = connectElasticss.Search<CommonBusiness.Elasticsearch.DoiTuongBO>(s =>
                                                                                s.Index(defaultIndex)
                                                                                 .Type(Nest.Types.Parse("doi_tuong_2"))
                                                                                 .From(PAGE_SIZE * (PAGE_NUMBER - 1))
                                                                                 .Size(PAGE_SIZE)
                                                                                 .Query(q => q.Match(m => m.Field(f => f.IS_ACTIVE).Query(GENERAL.FALSE.ToString())))
                                                                                 .Sort(o => o.Descending(f => f.DOI_TUONG_2_ID))
                                                                               );
                        // The check and cast only confirm the response type before Hits is read.
                        if(search_DOIS is ISearchResponse<CommonBusiness.Elasticsearch.DoiTuongBO>)
                        {
                            var ElasticsearchResponses = (ISearchResponse<CommonBusiness.Elasticsearch.DoiTuongBO>)search_DOIS;
                            if(ElasticsearchResponses != null)
                            {
                                if(ElasticsearchResponses.Hits != null && ElasticsearchResponses.Hits.Count() > 0)
                                {
                                    foreach (var hits in ElasticsearchResponses.Hits)
                                    {                                        
                                        // Linear scan over all groups for each hit; a hit whose id
                                        // has no history rows yields null and is skipped without a
                                        // write.
                                        var itemGroup = listLishSuMangThaiGroupByDOI.Where(x => x.Key == hits.Source.DOI_TUONG_2_ID).Select(s => s.ToList()).FirstOrDefault();

                                        if (itemGroup != null)
                                        {
                                            var listLshmt = itemGroup.OrderByDescending(o => o.CREATED_DATE).ToList();
                                            hits.Source.LICH_SU_MANG_THAI = listLshmt;
                                            // A return of 0 aborts the whole run by exception; any
                                            // other value counts as success.
                                            var taoMoiDoiTuongResult = await TaoMoiDoiTuongElasticsearch(index, hits.Source);
                                            if (taoMoiDoiTuongResult == 0)
                                            {
                                                throw new Exception("Lỗi khi thêm dữ liệu đối tượng id = " + hits.Source.DOI_TUONG_2_ID + " vào elasticsearch, kiểm tra kết nối đến elasticsearch");
                                            }
                                            else
                                            {
                                                // The result holds one LichSuMangThaiBO per written
                                                // document, carrying only DOI_TUONG_2_ID.
                                                result.Add(new LichSuMangThaiBO() { DOI_TUONG_2_ID = hits.Source.DOI_TUONG_2_ID });
                                            }
                                        }                                        
                                    }
                                }                                
                            }
                        }

                        
                    }
                }
            }
            catch (Exception ex)
            {
                result = null;
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns one page of doi_tuong_2 documents that match one of three status cases and an
        /// optional NGAY_SINH range, latest birth date first. The page comes from PAGE_SIZE and
        /// PAGE_NUMBER, not from searchOject: From = PAGE_SIZE * (PAGE_NUMBER - 1), so with 10 and
        /// 3 it skips 20 hits and returns hits 21 to 30.
        /// </summary>
        public async Task<SearchTreBOV3> TreList_Elastic_v2(string defaultIndex, GlobalSearchV3 searchOject)
        {
            SearchTreBOV3 result = new SearchTreBOV3();
            DateTime? dtTuNgay = null;
            DateTime? dtDenNgay = null;

            if (searchOject.NGAY_SINH_TU_NGAY != null && searchOject.NGAY_SINH_TU_NGAY != "")
            {
                // Null or empty strings leave the bound null. Text not in yyyyMMdd form makes
                // TryParseExact fail, and its out value DateTime.MinValue is still used as the
                // bound.
                DateTime.TryParseExact(searchOject.NGAY_SINH_TU_NGAY, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime resDtngay);
                dtTuNgay = resDtngay;
            }
            if (searchOject.NGAY_SINH_TOI_NGAY != null && searchOject.NGAY_SINH_TOI_NGAY != "")
            {
                DateTime.TryParseExact(searchOject.NGAY_SINH_TOI_NGAY, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime resDtngayToi);
                // The end bound moves one day ahead and is used with LessThan, so the whole end
                // day is included: an end string for day D gives D+1 at 00:00, which excludes only
                // values from D+1 onward.
                dtDenNgay = resDtngayToi.AddDays(1);
            }

            // The client is built from the connection named BabyCareConnection; the index to
            // search comes from the defaultIndex parameter.
            var connectElasticss = Functions.GetElasticClient("BabyCareConnection");

            // The query ORs three cases, each joining an IS_ACTIVE term (DANG_THEO_DOI twice, then
            // CHO_NHAP_THONG_TIN) with a nested clause on LICH_SU_MANG_THAI. That clause has a
            // TRANG_THAI term (DANG_THEO_DOI, TRE_CHET, CHO_NHAP_THONG_TIN) and an exists check on
            // NGAY_SINH_EM_BE. Unary + marks a clause as a non-scoring filter. With both date
            // bounds null, NEST treats the DateRange as conditionless and leaves it out. NGAY_SINH
            // then DOI_TUONG_2_ID descending gives ties a fixed order across pages.
            var search = await connectElasticss.SearchAsync<CommonBusiness.Elasticsearch.DoiTuongBO>(s =>
                                                                        s.Index(defaultIndex)
                                                                         .Type(Nest.Types.Parse("doi_tuong_2"))
                                                                         .From(PAGE_SIZE * (PAGE_NUMBER - 1))
                                                                         .Size(PAGE_SIZE)
                                                                         .Query(q => (+q.Term(t => t.Field(f => f.IS_ACTIVE).Value((int)LICH_SU_MANG_THAI.TRANG_THAI_THEO_DOI.DANG_THEO_DOI))
                                                                         +q.Nested(n => n.Path(p => p.LICH_SU_MANG_THAI).Query(nq => nq
                                                                                                                  + (nq.Term(f => f.Field(x => x.LICH_SU_MANG_THAI.First().TRANG_THAI).Value(LICH_SU_MANG_THAI.TRANG_THAI_THEO_DOI.DANG_THEO_DOI)))
                                                                                                                  + nq.Exists(e => e.Field(x => x.LICH_SU_MANG_THAI.First().NGAY_SINH_EM_BE))
                                                                                                                  ))
                                                                         || +q.Term(t => t.Field(f => f.IS_ACTIVE).Value((int)LICH_SU_MANG_THAI.TRANG_THAI_THEO_DOI.DANG_THEO_DOI))
                                                                         +q.Nested(n => n.Path(p => p.LICH_SU_MANG_THAI).Query(nq => nq
                                                                                                                  + (nq.Term(f => f.Field(x => x.LICH_SU_MANG_THAI.First().TRANG_THAI).Value(LICH_SU_MANG_THAI.TRANG_THAI_THEO_DOI.TRE_CHET)))
                                                                                                                  + nq.Exists(e => e.Field(x => x.LICH_SU_MANG_THAI.First().NGAY_SINH_EM_BE))
                                                                                                                  ))
                                                                         || (+q.Term(t => t.Field(f => f.IS_ACTIVE).Value((int)LICH_SU_MANG_THAI.TRANG_THAI_THEO_DOI.CHO_NHAP_THONG_TIN))
                                                                         + q.Nested(n => n.Path(p => p.LICH_SU_MANG_THAI).Query(nq => nq
                                                                                                                 + (nq.Term(f => f.Field(x => x.LICH_SU_MANG_THAI.First().TRANG_THAI).Value(LICH_SU_MANG_THAI.TRANG_THAI_THEO_DOI.CHO_NHAP_THONG_TIN)))
                                                                                                                 + nq.Exists(e => e.Field(x => x.LICH_SU_MANG_THAI.First().NGAY_SINH_EM_BE))
                                                                                                                 ))
                                                                          ))
                                                                         + q.DateRange(m => m.Field(f => f.NGAY_SINH).GreaterThanOrEquals(dtTuNgay).LessThan(dtDenNgay)))
                                                                         .Sort(o => o.Descending(f => f.NGAY_SINH)
                                                                                         .Descending(f => f.DOI_TUONG_2_ID)
                                                                             )
                                                                      );

            // Only a null response is checked; in that case result keeps its default values.
            if (search != null)
            {
                result.Hits = search.Hits.ToList();
                result.Total = search.HitsMetadata.Total.Value;
                result.MaxScore = Convert.ToDouble(search.HitsMetadata.MaxScore);
            }
            return result;
        }

        /// <summary>
        /// Picks one record at random among those with IS_ACTIVE equal to CHO_NHAP_THONG_TIN, a
        /// NGAY_SINH value, NGUNG_THEO_DOI equal to DANG_THEO_DOI and GIOI_TINH equal to NU. It
        /// then returns the full DoiTuongBO for that record. When none match or any step throws, it
        /// returns a new default DoiTuongBO.
        /// </summary>
        public CommonBusiness.DoiTuongBO GetRandomDoituongs()
        {
            CommonBusiness.DoiTuongBO result = new CommonBusiness.DoiTuongBO();
            try
            {
                // GetAll() is filtered in memory, so all rows are loaded before the Where runs;
                // the descending id order fixes which record each random index maps to.
                var getListDtrandom = GetAll().Where(x => x.IS_ACTIVE == (int)LICH_SU_MANG_THAI.TRANG_THAI_THEO_DOI.CHO_NHAP_THONG_TIN
                                && x.NGAY_SINH != null && x.NGUNG_THEO_DOI == Constant.NGUNG_THEO_DOI.DANG_THEO_DOI && x.GIOI_TINH == Constant.GIOI_TINH.NU).OrderByDescending(o => o.DOI_TUONG_2_ID).ToList();

                if(getListDtrandom != null)
                {
                    if(getListDtrandom.Count > 0)
                    {
                        // The bounds span the list's index range: with 4 matches the call receives
                        // 0 and 3.
                        int randomNumber = new Functions().GetRandomNumberBetween(0, getListDtrandom.Count() - 1);
                        var doi = getListDtrandom[randomNumber];
                        // The list item is used only for its id; the returned object is reloaded
                        // through DoiTuongBusiness.GetById.
                        result = new DoiTuongBusiness().GetById(doi.DOI_TUONG_2_ID);
                    }
                }


            }
            catch(Exception ex)
            {
                // Any exception is swallowed and replaced by an empty DoiTuongBO, so a caller sees
                // the same result for a failure as for no match.
                result = new CommonBusiness.DoiTuongBO();
            }
            return result;
        }

        /// <summary>
        /// Paged search like TreList_Elastic_v2 with extra filters from GlobalSearchV4. It runs
        /// match queries on TEN_TRE, TEN_NGUOI_THAN, MA_TRE and SO_DIEN_THOAI and term queries on
        /// TINH_ID, HUYEN_ID, XA_ID and THON_ID. The status cases compare IS_ACTIVE with
        /// DANG_THEO_DOI.DA_NHAP_THONG_TIN twice and then DANG_THEO_DOI.CHO_NHAP_THONG_TIN.
        /// </summary>
        public async Task<SearchTreBOV3> TreListPhanTrang_Elasticsearch_v2(string defaultIndex, GlobalSearchV4 searchOject)
        {
            SearchTreBOV3 result = new SearchTreBOV3();
            DateTime? dtTuNgay = null;
            DateTime? dtDenNgay = null;

            if (searchOject.NGAY_SINH_TU_NGAY != null && searchOject.NGAY_SINH_TU_NGAY != "")
            {
                // If the text does not parse, DateTime.MinValue's date becomes the bound.
                DateTime.TryParseExact(searchOject.NGAY_SINH_TU_NGAY, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime dateValue);
                // The start bound is cut to midnight and the end bound moves to the next midnight.
                // Combined with LessThan below, the end date itself is included.
                dtTuNgay = dateValue.Date;
            }
            if (searchOject.NGAY_SINH_TOI_NGAY != null && searchOject.NGAY_SINH_TOI_NGAY != "")
            {
                DateTime.TryParseExact(searchOject.NGAY_SINH_TOI_NGAY, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime dateValue);
                dtDenNgay = dateValue.Date.AddDays(1);
            }

            var connectElasticss = Functions.GetElasticClient("BabyCareConnection");

            // Any filter left empty drops out of the query: NEST treats a match with a null or
            // empty query, a term with a null value and a date range with no bounds as
            // conditionless and omits them. For that reason the literal text "null" in TEN_TRE is
            // mapped to "". That turns the name filter off rather than searching for the word.
            var search = await connectElasticss.SearchAsync<CommonBusiness.Elasticsearch.DoiTuongBO>(s =>
                                                                        s.Index(defaultIndex)
                                                                         .Type(Nest.Types.Parse("doi_tuong_2"))
                                                                         .From(PAGE_SIZE * (PAGE_NUMBER - 1))
                                                                         .Size(PAGE_SIZE)
                                                                         .Query(q => (+q.Term(t => t.Field(f => f.IS_ACTIVE).Value((int)DANG_THEO_DOI.DA_NHAP_THONG_TIN))
                                                                                   + q.Nested(n => n.Path(p => p.LICH_SU_MANG_THAI).Query(nq => nq
                                                                                                                 + (nq.Term(f => f.Field(x => x.LICH_SU_MANG_THAI.First().TRANG_THAI).Value(LICH_SU_MANG_THAI.TRANG_THAI_THEO_DOI.DANG_THEO_DOI)))
                                                                                                                 + nq.Exists(e => e.Field(x => x.LICH_SU_MANG_THAI.First().NGAY_SINH_EM_BE))
                                                                                                                 ))
                                                                                  || (+q.Term(t => t.Field(f => f.IS_ACTIVE).Value((int)DANG_THEO_DOI.DA_NHAP_THONG_TIN))
                                                                                  + q.Nested(n => n.Path(p => p.LICH_SU_MANG_THAI).Query(nq => nq
                                                                                                                 + (nq.Term(f => f.Field(x => x.LICH_SU_MANG_THAI.First().TRANG_THAI).Value(LICH_SU_MANG_THAI.TRANG_THAI_THEO_DOI.TRE_CHET)))
                                                                                                                 + nq.Exists(e => e.Field(x => x.LICH_SU_MANG_THAI.First().NGAY_SINH_EM_BE))
                                                                                                                 ))
                                                                                  ||(+q.Term(t => t.Field(f => f.IS_ACTIVE).Value((int)DANG_THEO_DOI.CHO_NHAP_THONG_TIN))
                                                                                      + q.Nested(n => n.Path(p => p.LICH_SU_MANG_THAI).Query(nq => nq
                                                                                                                 + (nq.Term(f => f.Field(x => x.LICH_SU_MANG_THAI.First().TRANG_THAI).Value(LICH_SU_MANG_THAI.TRANG_THAI_THEO_DOI.CHO_NHAP_THONG_TIN)))
                                                                                                                 + nq.Exists(e => e.Field(x => x.LICH_SU_MANG_THAI.First().NGAY_SINH_EM_BE))
                                                                                                                 ))
                                                                                   )))
                                                                         + q.DateRange(m => m.Field(f => f.NGAY_SINH).GreaterThanOrEquals(dtTuNgay).LessThan(dtDenNgay))
                                                                         + q.Match(m => m.Field(f => f.TEN_TRE).Query(searchOject.TEN_TRE != "null" ? searchOject.TEN_TRE : ""))
                                                                         + q.Match(m => m.Field(f => f.TEN_NGUOI_THAN).Query(searchOject.TEN_NGUOI_THAN))
                                                                         + q.Match(m => m.Field(f => f.MA_TRE).Query(searchOject.MA_TRE))
                                                                         + q.Match(m => m.Field(f => f.SO_DIEN_THOAI).Query(searchOject.SO_DIEN_THOAI))
                                                                         + q.Term(t => t.Field(f => f.TINH_ID).Value(searchOject.TINH_ID))
                                                                         + q.Term(t => t.Field(f => f.HUYEN_ID).Value(searchOject.HUYEN_ID))
                                                                         + q.Term(t => t.Field(f => f.XA_ID).Value(searchOject.XA_ID))
                                                                         + q.Term(t => t.Field(f => f.THON_ID).Value(searchOject.THON_ID))
                                                                        )
                                                                         .Sort(o => o.Descending(f => f.NGAY_SINH)
                                                                                         .Descending(f => f.DOI_TUONG_2_ID)
                                                                             )
                                                                      );

            // Total counts all matches, not only this page: 45 matches with PAGE_SIZE 10 still
            // report 45 while Hits holds at most 10.
            if (search != null)
            {
                result.Hits = search.Hits.ToList();
                result.Total = search.HitsMetadata.Total.Value;
                result.MaxScore = Convert.ToDouble(search.HitsMetadata.MaxScore);
            }
            return result;
        }

        /// <summary>
        /// Same field filters as TreListPhanTrang_Elasticsearch_v2, but the birth-date range
        /// applies both to the top-level NGAY_SINH and to the nested NGAY_SINH_EM_BE in each status
        /// case. The nested TRANG_THAI terms compare integer values of TRANG_THAI_THEO_DOI.
        /// </summary>
        public async Task<SearchTreBOV3> TreListPhanTrang_Elasticsearch_v3(string defaultIndex, GlobalSearchV4 searchOject)
        {
            SearchTreBOV3 result = new SearchTreBOV3();
            DateTime? dtTuNgay = null;
            DateTime? dtDenNgay = null;

            if (searchOject.NGAY_SINH_TU_NGAY != null && searchOject.NGAY_SINH_TU_NGAY != "")
            {
                DateTime.TryParseExact(searchOject.NGAY_SINH_TU_NGAY, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime dateValue);
                dtTuNgay = dateValue.Date;
            }
            if (searchOject.NGAY_SINH_TOI_NGAY != null && searchOject.NGAY_SINH_TOI_NGAY != "")
            {
                DateTime.TryParseExact(searchOject.NGAY_SINH_TOI_NGAY, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime dateValue);
                // Unlike v2, the end bound stays at midnight of the end day and is used with
                // LessThanOrEquals: a value on day D at 00:00 matches, one with a later time on
                // day D does not.
                dtDenNgay = dateValue.Date;
            }

            var connectElasticss = Functions.GetElasticClient("BabyCareConnection");

            // Each of the three cases adds a nested date range on NGAY_SINH_EM_BE to its status
            // term and exists check. Nested clauses are evaluated per LICH_SU_MANG_THAI entry, not
            // across the entries of one document. With no date bounds, the nested and top-level
            // ranges drop out as conditionless, and the cases match as in
            // TreListPhanTrang_Elasticsearch_v2.
            var search = await connectElasticss.SearchAsync<CommonBusiness.Elasticsearch.DoiTuongBO>(s =>
                                                                        s.Index(defaultIndex)
                                                                         .Type(Nest.Types.Parse("doi_tuong_2"))
                                                                         .From(PAGE_SIZE * (PAGE_NUMBER - 1))
                                                                         .Size(PAGE_SIZE)
                                                                         .Query(
                                                                            q =>
                                                                                    (
                                                                                        #region TRUONG HOP 1
                                                                                        (+q.Term(t => t.Field(f => f.IS_ACTIVE).Value((int)DANG_THEO_DOI.DA_NHAP_THONG_TIN))
                                                                                        + q.Nested(n => n.Path(p => p.LICH_SU_MANG_THAI).Query(nq => nq
                                                                                        + (nq.Term(f => f.Field(x => x.LICH_SU_MANG_THAI.First().TRANG_THAI).Value((int)TRANG_THAI_THEO_DOI.DANG_THEO_DOI)))
                                                                                        + nq.Exists(e => e.Field(x => x.LICH_SU_MANG_THAI.First().NGAY_SINH_EM_BE))
                                                                                        + nq.DateRange(m => m.Field(x => x.LICH_SU_MANG_THAI.First().NGAY_SINH_EM_BE).GreaterThanOrEquals(dtTuNgay).LessThanOrEquals(dtDenNgay))
                                                                                        )))
                                                                                        #endregion
                                                                                        #region TRUONG HOP 2
                                                                                        || (+q.Term(t => t.Field(f => f.IS_ACTIVE).Value((int)DANG_THEO_DOI.DA_NHAP_THONG_TIN))
                                                                                        + q.Nested(n => n.Path(p => p.LICH_SU_MANG_THAI).Query(nq => nq
                                                                                        + (nq.Term(f => f.Field(x => x.LICH_SU_MANG_THAI.First().TRANG_THAI).Value((int)TRANG_THAI_THEO_DOI.TRE_CHET)))
                                                                                        + nq.Exists(e => e.Field(x => x.LICH_SU_MANG_THAI.First().NGAY_SINH_EM_BE))
                                                                                        + nq.DateRange(m => m.Field(x => x.LICH_SU_MANG_THAI.First().NGAY_SINH_EM_BE).GreaterThanOrEquals(dtTuNgay).LessThanOrEquals(dtDenNgay))
                                                                                        )))
                                                                                        #endregion    
                                                                                        #region TRUONG HOP 3
                                                                                        || (
                                                                                        +q.Term(t => t.Field(f => f.IS_ACTIVE).Value((int)DANG_THEO_DOI.CHO_NHAP_THONG_TIN))
                                                                                        + q.Nested(n => n.Path(p => p.LICH_SU_MANG_THAI).Query(nq => nq
                                                                                        + (nq.Term(f => f.Field(x => x.LICH_SU_MANG_THAI.First().TRANG_THAI).Value((int)TRANG_THAI_THEO_DOI.CHO_NHAP_THONG_TIN)))
                                                                                        + nq.Exists(e => e.Field(x => x.LICH_SU_MANG_THAI.First().NGAY_SINH_EM_BE))
                                                                                        + nq.DateRange(m => m.Field(x => x.LICH_SU_MANG_THAI.First().NGAY_SINH_EM_BE).GreaterThanOrEquals(dtTuNgay).LessThanOrEquals(dtDenNgay))
                                                                                        )))
                                                                                        #endregion
                                                                                       )
                                                                                       + q.DateRange(m => m.Field(f => f.NGAY_SINH).GreaterThanOrEquals(dtTuNgay).LessThanOrEquals(dtDenNgay))
                                                                                       + q.Match(m => m.Field(f => f.TEN_TRE).Query(searchOject.TEN_TRE != "null" ? searchOject.TEN_TRE : ""))
                                                                                       + q.Match(m => m.Field(f => f.TEN_NGUOI_THAN).Query(searchOject.TEN_NGUOI_THAN))
                                                                                       + q.Match(m => m.Field(f => f.MA_TRE).Query(searchOject.MA_TRE))
                                                                                       + q.Match(m => m.Field(f => f.SO_DIEN_THOAI).Query(searchOject.SO_DIEN_THOAI))
                                                                                       + q.Term(t => t.Field(f => f.TINH_ID).Value(searchOject.TINH_ID))
                                                                                       + q.Term(t => t.Field(f => f.HUYEN_ID).Value(searchOject.HUYEN_ID))
                                                                                       + q.Term(t => t.Field(f => f.XA_ID).Value(searchOject.XA_ID))
                                                                                       + q.Term(t => t.Field(f => f.THON_ID).Value(searchOject.THON_ID))
                                                                                   )
                                                                                  .Sort(o => o.Descending(f => f.NGAY_SINH)
                                                                                  .Descending(f => f.DOI_TUONG_2_ID)
                                                                                 )
                                                                      );

            // As in the other searches, a null response leaves result at its defaults, and a null
            // max score becomes 0.
            if (search != null)
            {
                result.Hits = search.Hits.ToList();
                result.Total = search.HitsMetadata.Total.Value;
                result.MaxScore = Convert.ToDouble(search.HitsMetadata.MaxScore);
            }
            return result;
        }
        #endregion
    }
   
}
