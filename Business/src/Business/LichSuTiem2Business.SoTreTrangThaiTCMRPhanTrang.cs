/*
 * Builds report data for a person registry from two sources. One is a raw SQL query that returns
 * people with an age-band label. The other is Elasticsearch searches over doi_tuong_2 documents
 * that return the distinct area IDs having matching records. Each public search method picks one
 * area level from BaoCaoSearchBO and passes the same BaoCaoSearchBO to its paired private builder,
 * which turns it into a bool query of date ranges plus one area term. The method then runs a terms
 * aggregation on that level's field and flattens the aggregation buckets into a list of keys. The
 * two Elasticsearch pairs differ only in which date and area fields they test, and no state is
 * kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Data;


using Model;
using System.Data.SqlClient;

using Nest;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Z.EntityFramework.Plus;

namespace Business.Business
{
    /// <summary>
    /// Groups the report queries: the SQL method reads through DataContext, while each
    /// Elasticsearch method obtains a client at the start of its own call.
    /// </summary>
    public class LichSuTiem2Business : GenericBussiness<Model.TCMR.LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Runs a fixed SQL query and maps each row onto jTablePersonViewModel by column name, so
        /// the aliases ID, FULL_NAME, DOB and NHOM_TUOI must match the view model's property names.
        /// </summary>
        public List<jTablePersonViewModel> Xa_GetPersonAll_BaoCaoDanhMucCds_Test(UserOption userOption)
        {
            // The empty list is replaced by the query result, and ToList yields an empty list
            // rather than null when no row matches.
            List<jTablePersonViewModel> data = new List<jTablePersonViewModel>();

            // The age band uses only the difference of calendar years, ignoring month and day. A
            // difference of 30 hits '28' first because the CASE tests run top to bottom, 20 gives
            // '18-27', 12 gives '10-17', and a null DOB or a difference under 10 falls to '<10'.
            // Because the WHERE tests p.XA_ID, people without a map row are dropped despite the
            // left join. DISTINCT keeps one row for a person mapped to both listed XA_ID values.
            data = DataContext.Database.SqlQuery<jTablePersonViewModel>(
                @"select distinct 
                    h.ID, 
                    h.FULL_NAME, 
                    h.DOB,
                    case 
                      when h.DOB is not null AND extract(year from CURRENT_TIMESTAMP) - extract(year from h.DOB) >= 28  
                      then '28'
                      when h.DOB is not null AND extract(year from CURRENT_TIMESTAMP) - extract(year from h.DOB) >= 18 
                      then '18-27'
                      when h.DOB is not null AND extract(year from CURRENT_TIMESTAMP) - extract(year from h.DOB) >= 10 
                      then '10-17'
                      else '<10'
                    end as NHOM_TUOI 
                FROM HC_PERSON h left join PERSON_XA_MAP p on p.HC_PERSON_ID = h.ID
                WHERE p.XA_ID  IN ('00001.01.23.X150','00001.02.28.X076')"
            ).ToList();
            return data;
        }

        /// <summary>
        /// Carries one ID per area level, named like the XA, HUYEN, TINH and VUNG_MIEN filters used
        /// by the search builders below.
        /// </summary>
        public class DiaChiBO
        {
            public string XA_ID { get; set; }
            public string HUYEN_ID { get; set; }
            public string TINH_ID { get; set; }
            public string VUNG_MIEN_ID { get; set; }
        }

        /// <summary>
        /// Builds the query for GetSoTreDuoi1TuoiTrangThaiTCMRPhanTrang. NGAY_SINH must fall in the
        /// half-open range from TU_NGAY inclusive to DEN_NGAY exclusive. At most one area term, on
        /// a registration field ending in _DANG_KY_ID, is added.
        /// </summary>
        private QueryContainer BuildQueryContainerSoTreDuoi1Tuoi(QueryContainerDescriptor<DoiTuongBO> r, BaoCaoSearchBO searchBO)
        {

            var container = new QueryContainer();
            // Both bounds are converted to UTC before comparison. With gte and lt, two
            // back-to-back periods that share a boundary instant never count the same document
            // twice.
            var dateQuery = new QueryContainer(r.DateRange(d => d.Field(f => f.NGAY_SINH).GreaterThanOrEquals((searchBO.TU_NGAY).ToUniversalTime()).LessThan((searchBO.DEN_NGAY).ToUniversalTime())));
            var queryName = new List<QueryContainer>(); queryName.Add(dateQuery);
            // mustNot is never filled here, so the bool query carries only must clauses.
            var mustNot = new List<QueryContainer>();
            // Area filters form a priority chain where only the most specific non-empty ID is
            // applied. With both XA_ID and TINH_ID set, only the XA_ID term is added. With none
            // set, the date range alone restricts the documents.
            if (!string.IsNullOrEmpty(searchBO.XA_ID))
            {
                // A term query is not analyzed, so the ID must equal the indexed token exactly,
                // including case.
                var queryXa = new QueryContainer(r.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID)));
                queryName.Add(queryXa);

            }
            else if (!string.IsNullOrEmpty(searchBO.HUYEN_ID))
            {
                var queryHuyen = new QueryContainer(r.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID)));
                queryName.Add(queryHuyen);
            }
            else if (!string.IsNullOrEmpty(searchBO.TINH_ID))
            {
                var queryTinh = new QueryContainer(r.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID)));
                queryName.Add(queryTinh);
            }
            else if (!string.IsNullOrEmpty(searchBO.VUNG_MIEN_ID))
            {
                var queryVung = new QueryContainer(r.Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID)));
                queryName.Add(queryVung);
            }

            // Every clause in queryName goes into Must, so a document matches only when the birth
            // date and the area term both hold.
            container = new QueryContainer(new BoolQuery { Must = queryName, MustNot = mustNot });
            return container;
        }
        /// <summary>
        /// Returns the distinct area IDs, at the level chosen from searchBO, among documents in
        /// indexName born in the search range. XA_ID wins over HUYEN_ID, which wins over TINH_ID.
        /// When only VUNG_MIEN_ID is set, or no ID at all, no search runs and the list comes back
        /// empty.
        /// </summary>
        public List<object> GetSoTreDuoi1TuoiTrangThaiTCMRPhanTrang(BaoCaoSearchBO searchBO, string indexName)
        {
            var listResult = new List<object>();
            // Each name is used both as the aggregation name in the request and as the lookup key
            // for nested buckets. Indexes 0, 1 and 2 must therefore stay paired with the XA, HUYEN
            // and TINH registration fields used in the branches below.
            var listAggregationsName = new List<string> { "XA_DANG_KY_ID", "HUYEN_DANG_KY_ID", "TINH_DANG_KY_ID" };
            var defaultIndex = indexName;
            string defaultType = "doi_tuong_2";

            // A client is fetched on each call from ElasticSearchContance.Instance.
            var client = ElasticSearchContance.Instance.Client();

            // A PageSize of zero or less becomes 10, so -5 gives 10 and 25 stays 25. It sets the
            // number of hits in the response, while the result list comes from aggregation
            // buckets, whose count is capped separately by Size(100).
            var PageSize = searchBO.PageSize <= 0 ? 10 : searchBO.PageSize;

            StringBuilder sw = new StringBuilder();
            // The branch order mirrors the builder's chain, so the aggregated field is the one the
            // query filters on. With XA_ID set, the buckets hold that one key, or none when
            // nothing matches.
            if (!string.IsNullOrEmpty(searchBO.XA_ID))
            {
                // Sends the builder's query plus one terms aggregation named XA_DANG_KY_ID on the
                // same field. It returns up to 100 buckets, ordered by document count as
                // Elasticsearch does by default.
                var queryfilter = client.Search<DoiTuongBO>(query => query
                    .Index(defaultIndex)
                    .Type(defaultType)
                    .Size(PageSize)
                    .Query(q => BuildQueryContainerSoTreDuoi1Tuoi(q, searchBO))
                    .Aggregations(agg => agg
                          .Terms(listAggregationsName[0], t => t.Field(f => f.XA_DANG_KY_ID).Size(100))
                    )
                );
                sw.Append(queryfilter.GetRequest());
                // Keys are read only when the response carries aggregations; otherwise listResult
                // stays empty.
                if (queryfilter != null && queryfilter.Aggregations != null)
                {
                    // Values enumerates every aggregate in the response, which here is the single
                    // terms aggregation requested above.
                    var bucket = queryfilter.Aggregations.Values;
                    if (bucket != null)
                    {
                        foreach (var b in bucket)
                        {
                            // A terms aggregation result arrives as a BucketAggregate whose Items
                            // are its buckets.
                            var item = b as BucketAggregate;
                            foreach (var it in item.Items)
                            {
                                // A terms bucket is a KeyedBucket<string> whose Key is the area
                                // ID. List.Contains keeps each key once, in the order first seen,
                                // even if it appears again.
                                var itemK = it as KeyedBucket<string>;
                                if (itemK != null)
                                {
                                    if (itemK.Key != null)
                                    {
                                        if (!listResult.Contains(itemK.Key))
                                        {
                                            listResult.Add(itemK.Key);
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other bucket kind is handled as a single-bucket wrapper
                                    // holding a nested terms aggregation under the same name, and
                                    // its keys are collected the same way.
                                    var itemS = it as SingleBucketAggregate;
                                    if (itemS.Aggregations.Terms(listAggregationsName[0]) != null)
                                    {

                                        var nested = itemS.Aggregations.Terms(listAggregationsName[0]);
                                        if (nested != null)
                                        {
                                            // Nested keys join the same list, so a key found both
                                            // at top level and nested still appears once.
                                            foreach (var bItem in nested.Items)
                                            {

                                                if (bItem.Key != null)
                                                {
                                                    if (!listResult.Contains(bItem.Key))
                                                    {
                                                        listResult.Add(bItem.Key);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(searchBO.HUYEN_ID))
            {
                // Repeats the XA_ID flow for HUYEN_ID, with aggregation name and field
                // HUYEN_DANG_KY_ID taken from index 1.
                var queryfilter = client.Search<DoiTuongBO>(query => query
                    .Index(defaultIndex)
                    .Type(defaultType)
                    .Size(PageSize)
                    .Query(q => BuildQueryContainerSoTreDuoi1Tuoi(q, searchBO))
                      .Aggregations(agg => agg
                        .Terms(listAggregationsName[1], t => t.Field(f => f.HUYEN_DANG_KY_ID).Size(100))
                        )
                );
                sw.Append(queryfilter.GetRequest());
                if (queryfilter != null && queryfilter.Aggregations != null)
                {
                    var bucket = queryfilter.Aggregations.Values;
                    if (bucket != null)
                    {
                        foreach (var b in bucket)
                        {
                            var item = b as BucketAggregate;
                            foreach (var it in item.Items)
                            {
                                var itemK = it as KeyedBucket<string>;
                                if (itemK != null)
                                {
                                    if (itemK.Key != null)
                                    {
                                        if (!listResult.Contains(itemK.Key))
                                        {
                                            listResult.Add(itemK.Key);
                                        }
                                    }
                                }
                                else
                                {
                                    var itemS = it as SingleBucketAggregate;
                                    // Index 1 here must match the name sent in the request above,
                                    // or the nested lookup returns nothing.
                                    if (itemS.Aggregations.Terms(listAggregationsName[1]) != null)
                                    {

                                        var nested = itemS.Aggregations.Terms(listAggregationsName[1]);
                                        if (nested != null)
                                        {
                                            foreach (var bItem in nested.Items)
                                            {
                                                if (bItem.Key != null)
                                                {
                                                    if (!listResult.Contains(bItem.Key))
                                                    {
                                                        listResult.Add(bItem.Key);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(searchBO.TINH_ID))
            {
                // Repeats the same flow for TINH_ID, with aggregation name and field
                // TINH_DANG_KY_ID taken from index 2.
                var queryfilter = client.Search<DoiTuongBO>(query => query
                    .Index(defaultIndex)
                    .Type(defaultType)
                    .Size(PageSize)
                    .Query(q => BuildQueryContainerSoTreDuoi1Tuoi(q, searchBO))
                      .Aggregations(agg => agg
                        .Terms(listAggregationsName[2], t => t.Field(f => f.TINH_DANG_KY_ID).Size(100))
                        )

                );
                sw.Append(queryfilter.GetRequest());
                if (queryfilter != null && queryfilter.Aggregations != null)
                {
                    var bucket = queryfilter.Aggregations.Values;
                    if (bucket != null)
                    {
                        foreach (var b in bucket)
                        {
                            var item = b as BucketAggregate;
                            foreach (var it in item.Items)
                            {
                                var itemK = it as KeyedBucket<string>;
                                if (itemK != null)
                                {
                                    if (itemK.Key != null)
                                    {
                                        if (!listResult.Contains(itemK.Key))
                                        {
                                            listResult.Add(itemK.Key);
                                        }
                                    }
                                }
                                else
                                {
                                    var itemS = it as SingleBucketAggregate;
                                    // Index 2 pairs this nested lookup with the TINH_DANG_KY_ID
                                    // aggregation sent above.
                                    if (itemS.Aggregations.Terms(listAggregationsName[2]) != null)
                                    {

                                        var nested = itemS.Aggregations.Terms(listAggregationsName[2]);
                                        if (nested != null)
                                        {
                                            foreach (var bItem in nested.Items)
                                            {
                                                if (bItem.Key != null)
                                                {
                                                    if (!listResult.Contains(bItem.Key))
                                                    {
                                                        listResult.Add(bItem.Key);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }

            // The list order follows bucket order, and the list is empty when no branch ran or no
            // document matched.
            return listResult;

        }

        /// <summary>
        /// Builds the query for GetSoTreTrangThaiTCMRPhanTrang. loaiDuLieu and loaiBaoCao choose
        /// which date fields must lie in the same half-open range from TU_NGAY to DEN_NGAY. The
        /// area term uses XA_ID, HUYEN_ID, TINH_ID or VUNG_MIEN_ID instead of the registration
        /// fields.
        /// </summary>
        private QueryContainer BuildQueryContainerSoTreTCDD_DuBL_BaoVeUVSS(QueryContainerDescriptor<DoiTuongBO> r, BaoCaoSearchBO searchBO, int loaiDuLieu, string loaiBaoCao)
        {

            var container = new QueryContainer();
            var queryName = new List<QueryContainer>();
            var mustNot = new List<QueryContainer>();

            // Only the value 1 filters on NGAY_DU_MUI_BAI_LIET; 0, 2 or any other value takes the
            // else branch.
            if (loaiDuLieu == 1)
            {
                var dateToUniversalTimeQuery = new QueryContainer(r.DateRange(d => d.Field(f => f.NGAY_DU_MUI_BAI_LIET).GreaterThanOrEquals(searchBO.TU_NGAY.ToUniversalTime()).LessThan(searchBO.DEN_NGAY.ToUniversalTime())));
                queryName.Add(dateToUniversalTimeQuery);

                // The string comparison is ordinal and case-sensitive, so only the exact text
                // soTreDungTcmrTrong1Nam adds the birth-date range. For loaiDuLieu 1 with that
                // name, both NGAY_DU_MUI_BAI_LIET and NGAY_SINH must be in range. For any other
                // name, only NGAY_DU_MUI_BAI_LIET is tested.
                if (loaiBaoCao == "soTreDungTcmrTrong1Nam")
                {
                    var dateQuery = new QueryContainer(r.DateRange(d => d.Field(f => f.NGAY_SINH).GreaterThanOrEquals(searchBO.TU_NGAY.ToUniversalTime()).LessThan(searchBO.DEN_NGAY.ToUniversalTime())));
                    queryName.Add(dateQuery);

                }

            }
            else
            {
                // Both NGAY_TIEM_CHUNG_DAY_DU and NGAY_SINH must lie in the same range, so a
                // document counts only if both dates fall in the period.
                var dateToUniversalTimeQuery = new QueryContainer(r.DateRange(d => d.Field(f => f.NGAY_TIEM_CHUNG_DAY_DU).GreaterThanOrEquals(searchBO.TU_NGAY.ToUniversalTime()).LessThan(searchBO.DEN_NGAY.ToUniversalTime())));
                queryName.Add(dateToUniversalTimeQuery);
                var dateQuery = new QueryContainer(r.DateRange(d => d.Field(f => f.NGAY_SINH).GreaterThanOrEquals(searchBO.TU_NGAY.ToUniversalTime()).LessThan(searchBO.DEN_NGAY.ToUniversalTime())));
                queryName.Add(dateQuery);
            }
            // Uses the same most-specific-first chain as the other builder, applied to the
            // non-registration area fields.
            if (!string.IsNullOrEmpty(searchBO.XA_ID))
            {
                var queryXa = new QueryContainer(r.Term(t => t.Field(f => f.XA_ID).Value(searchBO.XA_ID)));
                queryName.Add(queryXa);

            }
            else if (!string.IsNullOrEmpty(searchBO.HUYEN_ID))
            {
                var queryHuyen = new QueryContainer(r.Term(t => t.Field(f => f.HUYEN_ID).Value(searchBO.HUYEN_ID)));
                queryName.Add(queryHuyen);
            }
            else if (!string.IsNullOrEmpty(searchBO.TINH_ID))
            {
                var queryTinh = new QueryContainer(r.Term(t => t.Field(f => f.TINH_ID).Value(searchBO.TINH_ID)));
                queryName.Add(queryTinh);
            }
            else if (!string.IsNullOrEmpty(searchBO.VUNG_MIEN_ID))
            {
                var queryVung = new QueryContainer(r.Term(t => t.Field(f => f.VUNG_MIEN_ID).Value(searchBO.VUNG_MIEN_ID)));
                queryName.Add(queryVung);
            }

            // All date and area clauses are combined under Must, so each one must hold for a
            // document to match.
            container = new QueryContainer(new BoolQuery { Must = queryName, MustNot = mustNot });
            return container;
        }
        /// <summary>
        /// Follows the same flow as GetSoTreDuoi1TuoiTrangThaiTCMRPhanTrang, passing loaiDuLieu and
        /// loaiBaoCao through unchanged to the builder. For example, with HUYEN_ID set and
        /// loaiDuLieu 2, documents with that HUYEN_ID whose NGAY_TIEM_CHUNG_DAY_DU and NGAY_SINH
        /// lie in range are bucketed by HUYEN_ID.
        /// </summary>
        public List<object> GetSoTreTrangThaiTCMRPhanTrang(BaoCaoSearchBO searchBO, string loaiBaoCao, int loaiDuLieu, string indexName)
        {
            var listResult = new List<object>();
            // Names are paired by index with XA_ID, HUYEN_ID and TINH_ID, matching the fields
            // aggregated in the three branches below.
            var listAggregationsName = new List<string> { "XA_ID", "HUYEN_ID", "TINH_ID" };
            var defaultIndex = indexName;
            string defaultType = "doi_tuong_2";

            var client = ElasticSearchContance.Instance.Client();

            // Zero or negative sizes default to 10 hits; bucket count is capped separately at 100
            // per aggregation.
            var PageSize = searchBO.PageSize <= 0 ? 10 : searchBO.PageSize;

            StringBuilder sw = new StringBuilder();
            // XA_ID takes priority over HUYEN_ID and TINH_ID, as in the builder; VUNG_MIEN_ID
            // alone runs no search.
            if (!string.IsNullOrEmpty(searchBO.XA_ID))
            {
                // Aggregates on XA_ID, the same field the query restricts, under the name at index
                // 0.
                var queryfilter = client.Search<DoiTuongBO>(query => query
                    .Index(defaultIndex)
                    .Type(defaultType)
                    .Size(PageSize)
                    .Query(q => BuildQueryContainerSoTreTCDD_DuBL_BaoVeUVSS(q, searchBO, loaiDuLieu, loaiBaoCao))
                    .Aggregations(agg => agg
                          .Terms(listAggregationsName[0], t => t.Field(f => f.XA_ID).Size(100))
                    )
                );
                sw.Append(queryfilter.GetRequest());
                // Without aggregations in the response, nothing is added and the empty list is
                // returned.
                if (queryfilter != null && queryfilter.Aggregations != null)
                {
                    var bucket = queryfilter.Aggregations.Values;
                    if (bucket != null)
                    {
                        foreach (var b in bucket)
                        {
                            // Each aggregate is read as a BucketAggregate whose Items hold the
                            // terms buckets.
                            var item = b as BucketAggregate;
                            foreach (var it in item.Items)
                            {
                                // Keyed buckets contribute their non-null Key once, preserving
                                // first-seen order.
                                var itemK = it as KeyedBucket<string>;
                                if (itemK != null)
                                {
                                    if (itemK.Key != null)
                                    {
                                        if (!listResult.Contains(itemK.Key))
                                        {
                                            listResult.Add(itemK.Key);
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-keyed items are read as single-bucket aggregates that
                                    // may hold a nested terms result under the same name.
                                    var itemS = it as SingleBucketAggregate;
                                    if (itemS.Aggregations.Terms(listAggregationsName[0]) != null)
                                    {

                                        var nested = itemS.Aggregations.Terms(listAggregationsName[0]);
                                        if (nested != null)
                                        {
                                            foreach (var bItem in nested.Items)
                                            {

                                                if (bItem.Key != null)
                                                {
                                                    if (!listResult.Contains(bItem.Key))
                                                    {
                                                        listResult.Add(bItem.Key);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(searchBO.HUYEN_ID))
            {
                // The HUYEN_ID branch aggregates on HUYEN_ID under the name at index 1.
                var queryfilter = client.Search<DoiTuongBO>(query => query
                    .Index(defaultIndex)
                    .Type(defaultType)
                    .Size(PageSize)
                    .Query(q => BuildQueryContainerSoTreTCDD_DuBL_BaoVeUVSS(q, searchBO, loaiDuLieu, loaiBaoCao))
                      .Aggregations(agg => agg
                        .Terms(listAggregationsName[1], t => t.Field(f => f.HUYEN_ID).Size(100))
                        )
                );
                sw.Append(queryfilter.GetRequest());
                if (queryfilter != null && queryfilter.Aggregations != null)
                {
                    var bucket = queryfilter.Aggregations.Values;
                    if (bucket != null)
                    {
                        foreach (var b in bucket)
                        {
                            var item = b as BucketAggregate;
                            foreach (var it in item.Items)
                            {
                                var itemK = it as KeyedBucket<string>;
                                if (itemK != null)
                                {
                                    if (itemK.Key != null)
                                    {
                                        if (!listResult.Contains(itemK.Key))
                                        {
                                            listResult.Add(itemK.Key);
                                        }
                                    }
                                }
                                else
                                {
                                    var itemS = it as SingleBucketAggregate;
                                    // Index 1 must match the aggregation name sent in this
                                    // branch's request.
                                    if (itemS.Aggregations.Terms(listAggregationsName[1]) != null)
                                    {

                                        var nested = itemS.Aggregations.Terms(listAggregationsName[1]);
                                        if (nested != null)
                                        {
                                            foreach (var bItem in nested.Items)
                                            {
                                                if (bItem.Key != null)
                                                {
                                                    if (!listResult.Contains(bItem.Key))
                                                    {
                                                        listResult.Add(bItem.Key);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(searchBO.TINH_ID))
            {
                // The TINH_ID branch aggregates on TINH_ID under the name at index 2.
                var queryfilter = client.Search<DoiTuongBO>(query => query
                    .Index(defaultIndex)
                    .Type(defaultType)
                    .Size(PageSize)
                    .Query(q => BuildQueryContainerSoTreTCDD_DuBL_BaoVeUVSS(q, searchBO, loaiDuLieu, loaiBaoCao))
                      .Aggregations(agg => agg
                        .Terms(listAggregationsName[2], t => t.Field(f => f.TINH_ID).Size(100))
                        )

                );
                sw.Append(queryfilter.GetRequest());
                if (queryfilter != null && queryfilter.Aggregations != null)
                {
                    var bucket = queryfilter.Aggregations.Values;
                    if (bucket != null)
                    {
                        foreach (var b in bucket)
                        {
                            var item = b as BucketAggregate;
                            foreach (var it in item.Items)
                            {
                                var itemK = it as KeyedBucket<string>;
                                if (itemK != null)
                                {
                                    if (itemK.Key != null)
                                    {
                                        if (!listResult.Contains(itemK.Key))
                                        {
                                            listResult.Add(itemK.Key);
                                        }
                                    }
                                }
                                else
                                {
                                    var itemS = it as SingleBucketAggregate;
                                    // Index 2 must match the aggregation name sent in this
                                    // branch's request.
                                    if (itemS.Aggregations.Terms(listAggregationsName[2]) != null)
                                    {

                                        var nested = itemS.Aggregations.Terms(listAggregationsName[2]);
                                        if (nested != null)
                                        {
                                            foreach (var bItem in nested.Items)
                                            {
                                                if (bItem.Key != null)
                                                {
                                                    if (!listResult.Contains(bItem.Key))
                                                    {
                                                        listResult.Add(bItem.Key);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }

            // Returns the collected keys in bucket order, or an empty list when no area ID was
            // given or nothing matched.
            return listResult;

        }
    }
}
