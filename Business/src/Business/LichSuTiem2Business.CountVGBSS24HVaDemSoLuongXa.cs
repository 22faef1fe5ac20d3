/*
 * Runs report queries against the "dm_tre_microcovid_mivaza" Elasticsearch index through NEST.
 * Each counting method builds its own client from the ELASTICSEARCH_SERVER app setting, sends one
 * search, and reads terms-aggregation buckets instead of hits. CountVGBSS_24H takes its filter
 * from BuildQueryContainerLichSuTiemVGBSS_24H. DemSoLuongXaTrongBangDoiTuongElasticSearch takes
 * its filter from BuildQueryContainerSoTreMau03. BuildQueryContainerLichSuTiemDSS combines a
 * vaccination-date window, a birth-date floor and a set of OR'ed area terms.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;
using Model.TCMR;
using Nest;
using Nest.JsonNetSerializer;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Configuration;
using Business.CommonHelper;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Groups the matching vaccination records by VGBSS_24H and returns the document count of
        /// the "0" bucket, or 0 when that bucket or the aggregation is absent.
        /// </summary>
        public int CountVGBSS_24H(CommonBusiness.BaoCaoSearchBO searchBO, bool congDon, int diaPhuongId, int loai, int totalCount)
        {

            // The client is created on every call. The default index is also mapped for
            // DoiTuongLichSuTiemBo, so typed requests resolve to the same index even without
            // .Index().
            var connectionSettings = new ConnectionSettings(new Uri(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_SERVER]));
            connectionSettings.DefaultIndex("dm_tre_microcovid_mivaza");
            connectionSettings.DefaultMappingFor<DoiTuongLichSuTiemBo>(i => i.IndexName("dm_tre_microcovid_mivaza"));

            var elasticClient = new Nest.ElasticClient(connectionSettings);
            var defaultIndex = "dm_tre_microcovid_mivaza";
            int PageSize = 1000;
            // Up to 1000 hits are requested, but only the aggregation is read. Its terms bucket
            // list follows the Elasticsearch default size.
            var searchResults = elasticClient.Search<DoiTuongLichSuTiemBo>(r => r
            .Index(defaultIndex)
            .Type("_doc")
            .Size(PageSize)
            .Query(q => BuildQueryContainerLichSuTiemVGBSS_24H(q, searchBO, diaPhuongId, congDon))
            .Aggregations(
            agg => agg
            .Terms("VGBSS_24H", t => t.Field(f => f.VGBSS_24H)))
           );


            // A missing or empty aggregation falls through to the return of 0 below.
            if (searchResults.Aggregations.Terms("VGBSS_24H") != null
              && searchResults.Aggregations.Terms("VGBSS_24H").Buckets.Count > 0)
            {
                // Key "0" is the dose given within 24 hours of birth and key "1" after 24 hours, so
                // this is the count of the "0" bucket, or 0 when there is none. The long DocCount is
                // narrowed to int.
                return (int)(searchResults.Aggregations.Terms("VGBSS_24H").Buckets.FirstOrDefault(b => b.Key == "0")?.DocCount ?? 0);
            }

            return 0;
        }
        /// <summary>
        /// Each DateRange and Term is joined with NEST's &amp;&amp; and || operators, which build
        /// one bool query. The result is the three date filters AND any one of the area terms.
        /// </summary>
        public QueryContainer BuildQueryContainerLichSuTiemDSS(QueryContainerDescriptor<DoiTuongLichSuTiemBo> q, BaoCaoSearchBO searchBO, decimal diaPhuongId, bool congDon)
        {
            var tuNgay = searchBO.dtTU_NGAY.Date;
            // The upper bound is exclusive and one day past dtTOI_NGAY. A date of 2021-03-31 at
            // midnight therefore admits every injection up to 2021-04-01 00:00.
            var toiNgay = searchBO.dtTOI_NGAY.AddDays(1);

            // Keeps children born no earlier than one year before the start date. For example, a
            // start of 2021-03-15 means a birth date on or after 2020-03-15.
            var tuNgaySinhLayDuLieu = searchBO.dtTU_NGAY.AddYears(-1);
            return q.DateRange(r => r.Field(f => f.NGAY_TIEM)
            .GreaterThanOrEquals(tuNgay.ToUniversalTime()))
            &&
            q.DateRange(r => r.Field(f => f.NGAY_TIEM).LessThan(toiNgay.ToUniversalTime())
            )
                &&
                q.DateRange(r => r.Field(f => f.NGAY_SINH).GreaterThanOrEquals(tuNgaySinhLayDuLieu.ToUniversalTime()))
                &&
                (q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID))
               ||
               q.Term(t =>
               t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID))
               ||
               q.Term(t =>
               t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID))
               ||
                q.Term(t =>
               t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID))
               ||
               q.Term(t =>
                t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId))
                ||
               q.Term(t =>
                t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId))
                ||
               q.Term(t =>
                t.Field(f => f.HUYEN_DANG_KY_ID).Value(diaPhuongId))
                ||
               q.Term(t =>
               t.Field(f => f.TINH_DANG_KY_ID).Value(diaPhuongId))
                );
        }



        /// <summary>
        /// Runs a terms aggregation on one level of the registration area, chosen by loaiDoiTuong.
        /// </summary>
        public int DemSoLuongXaTrongBangDoiTuongElasticSearch(int loaiDoiTuong, BaoCaoSearchBO searchBO, int totalCount)
        {

            var connectionSettings = new ConnectionSettings(new Uri(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_SERVER]));

            connectionSettings.DefaultIndex("dm_tre_microcovid_mivaza");
            // Maps DoiTuongBO to the same index under type "doi_tuong_2", matching the .Type()
            // used in each search.
            connectionSettings.DefaultMappingFor<DoiTuongBO>(i => i.IndexName("dm_tre_microcovid_mivaza").TypeName("doi_tuong_2"));

            var elasticClient = new Nest.ElasticClient(connectionSettings);

            var defaultIndex = "dm_tre_microcovid_mivaza";

            int PageSize = 1000;

            ISearchResponse<DoiTuongBO> searchResults;

            // Only the values 3, 4 and 5 issue a search, grouping by ward, district or province in
            // that order. Any other value sends no request.
            if (loaiDoiTuong == 3)
            {
                searchResults = elasticClient.Search<DoiTuongBO>(r => r
            .Index(defaultIndex)
            .Type("doi_tuong_2")
            .Size(PageSize)
            .Query(q => BuildQueryContainerSoTreMau03(q, searchBO, loaiDoiTuong))
            .Aggregations(
            agg => agg
            .Terms("XA_DANG_KY_ID", t => t.Field(f => f.XA_DANG_KY_ID).Size(100)))
           );
            }
            if (loaiDoiTuong == 4)
            {
                searchResults = elasticClient.Search<DoiTuongBO>(r => r
            .Index(defaultIndex)
            .Type("doi_tuong_2")
            .Size(PageSize)
            .Query(q => BuildQueryContainerSoTreMau03(q, searchBO, loaiDoiTuong))
            .Aggregations(
            agg => agg
            .Terms("HUYEN_DANG_KY_ID", t => t.Field(f => f.HUYEN_DANG_KY_ID).Size(100)))
           );
            }
            if (loaiDoiTuong == 5)
            {
                searchResults = elasticClient.Search<DoiTuongBO>(r => r
            .Index(defaultIndex)
            .Type("doi_tuong_2")
            .Size(PageSize)
            .Query(q => BuildQueryContainerSoTreMau03(q, searchBO, loaiDoiTuong))
            .Aggregations(
            agg => agg
            .Terms("TINH_DANG_KY_ID", t => t.Field(f => f.TINH_DANG_KY_ID).Size(100)))
           );
            }

            // The returned value is the totalCount argument as passed in.
            return totalCount;
        }
    }
}
