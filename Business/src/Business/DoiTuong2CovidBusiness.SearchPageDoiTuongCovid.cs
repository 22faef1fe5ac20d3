/*
 * Runs a paged Elasticsearch search for active people records and returns one page of documents
 * along with the total hit count. The caller's optional filters become term, date-range and phrase
 * clauses, all joined with AND onto a base clause that requires IS_ACTIVE to be 1. The index name
 * and server address come from app settings, with built-in fallbacks when the settings are absent.
 * Results are sorted newest birth date first, with DOI_TUONG_2_ID breaking ties so the page order
 * is stable.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Model.TCMR;
using AutoMapper;
using DAL;
using DAL.Mongo;
using NiisCore;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using Nest;
using Dapper;
using Business;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Elasticsearch.Net;
using CommonHelper = Business.CommonHelper;
using CommonModel = Model.CommonModel;
using System.Data;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// PAGE_NUMBER is 1-based: with PAGE_SIZE 20 and PAGE_NUMBER 3, From is 20 * 2 = 40, so
        /// hits 41 to 60 are returned. String filters that are null or empty are skipped.
        /// </summary>
        public ElasticSearchResultBO SearchPageDoiTuongCovid(int PAGE_SIZE, int PAGE_NUMBER, int? TINH_ID, int? HUYEN_ID, int? XA_ID,
          int? THON_ID, string NGAY_SINH_TU_NGAY, string NGAY_SINH_TOI_NGAY,
          string MA_TRE,
          string TEN_TRE,
          string TEN_NGUOI_THAN,
          string SO_DIEN_THOAI
        )
        {
            // A fresh client is built from these settings on every call, so configuration changes
            // apply to the next search.
            var defaultIndex = ConfigurationManager.AppSettings["DoiTuongCovidIndexName"] ?? "niis_tcmr";
            var node = new Uri(ConfigurationManager.AppSettings["ElasticSeachUrl"] ?? "http://203.0.113.10:9200/");

            var settings = new ConnectionSettings(node).DefaultIndex(defaultIndex);

            var client = new ElasticClient(settings);
            var res = client.Search<DoiTuongCovidBO>(s => s
                        .Index(defaultIndex)
                        .Type("doi_tuong_2_covid")
                        .From(PAGE_SIZE * (PAGE_NUMBER - 1))
                        .Size(PAGE_SIZE)

                        .Query(q =>
                        {
                            // Each filter below is appended with &&, so a record must satisfy
                            // every supplied filter.
                            var query = q.Term(m => m.Field(f => f.IS_ACTIVE).Value(1));
                            // Null or non-positive IDs add no filter. A province matches either
                            // the TINH_ID field or the TINH_DANG_KY_ID field.
                            if (TINH_ID != null && TINH_ID > 0)
                                query = query && (q.Term(t => t.Field(f => f.TINH_ID).Value(TINH_ID)) || q.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(TINH_ID)));
                            if (HUYEN_ID != null && HUYEN_ID > 0)
                                query = query && (q.Term(t => t.Field(f => f.HUYEN_ID).Value(HUYEN_ID)));
                            if (XA_ID != null && XA_ID > 0)
                                query = query && (q.Term(t => t.Field(f => f.XA_ID).Value(XA_ID)));
                            if (THON_ID != null && THON_ID > 0)
                                query = query && (q.Term(t => t.Field(f => f.THON_ID).Value(THON_ID)));
                            if (!string.IsNullOrEmpty(NGAY_SINH_TU_NGAY))
                            {
                                // Any date that is not in dd/MM/yyyy form makes ParseExact throw,
                                // and the search fails. The parsed Unspecified date is treated as
                                // local time and converted to UTC before it is compared.
                                var ngaySinhTuNgay = DateTime.ParseExact(NGAY_SINH_TU_NGAY, "dd/MM/yyyy", null).ToUniversalTime();
                                query = query && q.DateRange(dr => dr.Field(f => f.NGAY_SINH).GreaterThanOrEquals(ngaySinhTuNgay));
                            }
                            if (!string.IsNullOrEmpty(NGAY_SINH_TOI_NGAY))
                            {
                                var ngaySinhToiNgay = DateTime.ParseExact(NGAY_SINH_TOI_NGAY, "dd/MM/yyyy", null).ToUniversalTime();
                                // Both date bounds are inclusive, and either bound may be given on
                                // its own.
                                query = query && q.DateRange(dr => dr.Field(f => f.NGAY_SINH).LessThanOrEquals(ngaySinhToiNgay));
                            }
                            // MA_TRE is matched as an exact term with no lowercasing or accent
                            // stripping.
                            if (!string.IsNullOrEmpty(MA_TRE))
                                query = query && q.Term(t => t.Field(f => f.MA_TRE).Value(MA_TRE));
                            if (!string.IsNullOrEmpty(TEN_TRE))
                            {
                                // The name is lowercased and then stripped of accents to search
                                // TEN_TRE_EN. The raw input is also phrase-matched against
                                // TEN_TRE, and either match is enough.
                                var tenTreEn = CommonHelper.CommonConvert.ConvertToUnSign(TEN_TRE.ToLower());
                                query = query && (
                                    q.MatchPhrase(m => m.Field(f => f.TEN_TRE_EN).Query(tenTreEn))
                                    || q.MatchPhrase(m => m.Field(f => f.TEN_TRE).Query(TEN_TRE))
                                );
                            }
                            if (!string.IsNullOrEmpty(TEN_NGUOI_THAN))
                            {
                                // Only the accent-stripped, lowercased form is used here, and it
                                // is phrase-matched against the father, mother or guardian name.
                                var tenNguoiThanEn = CommonHelper.CommonConvert.ConvertToUnSign(TEN_NGUOI_THAN).ToLower();
                                query = query && (
                                    q.MatchPhrase(m => m.Field(f => f.TEN_CHA).Query(tenNguoiThanEn)) ||
                                    q.MatchPhrase(m => m.Field(f => f.TEN_ME).Query(tenNguoiThanEn)) ||
                                    q.MatchPhrase(m => m.Field(f => f.TEN_NGUOI_GIAM_HO).Query(tenNguoiThanEn))
                                );
                            }
                            // The phone number must exactly equal one of the three stored numbers.
                            if (!string.IsNullOrEmpty(SO_DIEN_THOAI))
                                query = query && (
                                    q.Term(t => t.Field(f => f.SO_DIEN_THOAI_CHA).Value(SO_DIEN_THOAI)) ||
                                    q.Term(t => t.Field(f => f.SO_DIEN_THOAI_ME).Value(SO_DIEN_THOAI)) ||
                                    q.Term(t => t.Field(f => f.SO_DIEN_THOAI_NGUOI_GIAM_HO).Value(SO_DIEN_THOAI))
                                );
                            return query;
                        })
                    .Sort(o => o
                    .Descending(f => f.NGAY_SINH)
                    .Descending(f => f.DOI_TUONG_2_ID)
                    ));

            // res.Total counts every hit across all pages, while Documents holds only the current
            // page.
            return new ElasticSearchResultBO()
            {
                TotalItem = (int)res.Total,
                Data = res.Documents.ToList()
            };
        }
    }
}
