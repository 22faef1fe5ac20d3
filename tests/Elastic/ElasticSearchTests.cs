using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Elasticsearch.Net;
using Nest;
using Xunit;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;

namespace Niis.Tests.Elastic
{
    // The search index as the business code uses it (the stand-in in stubs/ElasticStandIn): the
    // sync writes documents with a low-level bulk request, queries go through a NEST client built
    // like GenericBussiness.GetElasticClient, in the shapes of the history delete and the VGBSS_24H
    // count (the subject search runs through the program itself in tests/Jobs/DoiTuongJobsTests).
    public class ElasticSearchTests
    {
        // Read from the test's config file itself: under Mono, ConfigurationManager.AppSettings reads
        // back empty once an EF context of the same process has loaded its model.
        static string Setting(string key) => ConfigurationManager.OpenMappedExeConfiguration(
            new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile },
            ConfigurationUserLevel.None).AppSettings.Settings[key].Value;
        static readonly Uri Server = new Uri(Setting("ELASTICSEARCH_SERVER"));
        static readonly string DefaultIndex = Setting("ELASTICSEARCH_DEFAULT_INDEX");
        static readonly string HistoryIndex = Setting("ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX");

        static ElasticClient Client() => new ElasticClient(new ConnectionSettings(Server)
            .DefaultIndex(DefaultIndex)
            .DefaultFieldNameInferrer(x => x));

        // As ElasticsearchBusiness pushes changed records: one bulk "index" action per document.
        static void Sync(string index, string type, IEnumerable<(string id, object doc)> docs)
        {
            var low = new ElasticLowLevelClient(new ConnectionConfiguration(Server));
            low.Indices.Delete<StringResponse>(index);
            var body = new List<object>();
            foreach (var (id, doc) in docs)
            {
                body.Add(new { index = new { _index = index, _type = type, _id = id } });
                body.Add(doc);
            }
            var reply = low.Bulk<StringResponse>(PostData.MultiJson(body));
            Assert.True(reply.Success, reply.DebugInformation);
            Assert.DoesNotContain("\"errors\":true", reply.Body);
        }

        [Fact]
        public void HistoryDeleteRemovesOnlyThatSubjectsDocuments()
        {
            string index = HistoryIndex;
            Sync(index, "lich_su_tiem", new[] { (10m, 7m), (11m, 7m), (12m, 8m) }
                .Select(x => (x.Item1.ToString(), (object)new DoiTuongBO { DOI_TUONG_2_ID = x.Item1, DOI_TUONG_ID = x.Item2 })));
            var client = Client();

            // As XoaDuLieuDoiTuongLichSuTiemElastic: a match on DOI_TUONG_ID in the history index.
            var deleted = client.DeleteByQuery<DoiTuongBO>(query => query
                .Index(index)
                .Type("lich_su_tiem")
                .Query(q => q.Match(m => m.Field(f => f.DOI_TUONG_ID).Query(7m.ToString()))));

            Assert.True(deleted.IsValid, deleted.DebugInformation);
            Assert.Equal(2, deleted.Deleted);
            var left = client.Search<DoiTuongBO>(s => s.Index(index).Query(q => q.MatchAll()));
            Assert.Equal(new decimal[] { 12 }, left.Documents.Select(d => d.DOI_TUONG_2_ID));
        }

        [Fact]
        public void TermsAggregationCountsTheMostFrequentValueFirst()
        {
            string index = HistoryIndex;
            short?[] values = { 1, 0, 1, null, 1, 0 };
            Sync(index, "_doc", values.Select((v, i) => (i.ToString(), (object)new Business.CommonBusiness.Elasticsearch.DoiTuongLichSuTiemBo { VGBSS_24H = v, TINH_ID = i == 5 ? 1 : 0 })));

            // The shape of CountVGBSS_24H: hits capped, one terms aggregation on VGBSS_24H.
            var searchResults = Client().Search<Business.CommonBusiness.Elasticsearch.DoiTuongLichSuTiemBo>(r => r
                .Index(index)
                .Type("_doc")
                .Size(1000)
                .Query(q => q.Term(t => t.Field(f => f.TINH_ID).Value(0)))
                .Aggregations(agg => agg.Terms("VGBSS_24H", t => t.Field(f => f.VGBSS_24H))));

            Assert.True(searchResults.IsValid, searchResults.DebugInformation);
            var buckets = searchResults.Aggregations.Terms("VGBSS_24H").Buckets;
            Assert.Equal(new[] { ("1", 3L), ("0", 1L) }, buckets.Select(b => (b.Key, b.DocCount ?? 0)));
        }
    }
}
