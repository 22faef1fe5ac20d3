/*
 * Counts children per administrative area for report forms by building Elasticsearch (NEST) bool
 * queries over DoiTuongBO documents and reading terms-aggregation buckets. Each public method
 * picks a grouping field from searchBO.CAP_ID and sends a search with size zero, so only
 * aggregations come back. Each bucket becomes a TCTESoLuongTheoDiaPhuong holding the area id and
 * the bucket's document count. The query builders shown here share one pattern: a match on
 * IS_ACTIVE, a birth-date window whose bounds are recomputed from the request's dates, and at most
 * one area term filter chosen by CAP_ID. A CAP_ID outside 0 to 4 makes the public methods return
 * an empty list without searching.
 */
using AutoMapper;
using Business.CommonBusiness;
using Business.CommonBusiness.BaoCao;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;
using Business.CommonHelper;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {

        /// <summary>
        /// Builds the filter for the Mau03 child counts. It ANDs an IS_ACTIVE match, a NGAY_SINH
        /// window with an inclusive lower bound and an exclusive upper bound, and an optional area
        /// term. For the three named loaiDoiTuong values the window is replaced by a fixed one-year
        /// span counted back from TU_NGAY's year. Any other value keeps the dates exactly as
        /// entered.
        /// </summary>
        private Nest.QueryContainer BuildQueryContainerSoTreMau03(Nest.QueryContainerDescriptor<DoiTuongBO> query, BaoCaoSearchBO searchBO, int loaiDoiTuong)
        {
            // The IS_ACTIVE match is the base container. Every later clause is joined to it with
            // &&, so a document must pass all of them.
            var qContainer = query.Match(m => m
                    .Field(f => f.IS_ACTIVE)
                    .Query("0")
                );
            // TU_NGAY and TOI_NGAY must be exactly dd/MM/yyyy. Null or any other shape throws
            // here, and the public callers pass that on.
            DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);
            DateTime toiNgay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null);
            // Only TU_NGAY's year feeds the fixed windows below. TOI_NGAY is overwritten in those
            // three branches, but it must still parse.
            var year = tuNgay.Year;
            if (loaiDoiTuong == (int)LOAI_DOI_TUONG_DAT_HEN.DU_LIEU_THANG)
            {
                // With TU_NGAY in year Y, the window runs from 1 July of Y-2 up to, but not
                // including, 1 July of Y-1.
                tuNgay = DateTime.ParseExact("01/07/" + (year - 2).ToString(), "dd/MM/yyyy", null);
                toiNgay = DateTime.ParseExact("01/07/" + (year - 1).ToString(), "dd/MM/yyyy", null);
            }
            else if (loaiDoiTuong == (int)LOAI_DOI_TUONG_DAT_HEN.DU_LIEU_QUY)
            {
                // With TU_NGAY in year Y, the window covers calendar year Y-1: from 1 January of
                // Y-1 up to 1 January of Y.
                tuNgay = DateTime.ParseExact("01/01/" + (year - 1).ToString(), "dd/MM/yyyy", null);
                toiNgay = DateTime.ParseExact("01/01/" + year.ToString(), "dd/MM/yyyy", null);
            }
            else if (loaiDoiTuong == (int)LOAI_DOI_TUONG_DAT_HEN.DU_LIEU_NAM)
            {
                // With TU_NGAY in year Y, the window covers calendar year Y-2: from 1 January of
                // Y-2 up to 1 January of Y-1.
                tuNgay = DateTime.ParseExact("01/01/" + (year - 2).ToString(), "dd/MM/yyyy", null);
                toiNgay = DateTime.ParseExact("01/01/" + (year - 1).ToString(), "dd/MM/yyyy", null);
            }

            // ParseExact gives an unspecified-kind DateTime, so ToUniversalTime treats it as
            // server local time. The bound therefore shifts by the server's UTC offset. Both
            // bounds are converted the same way, which keeps the span one year wide.
            qContainer = qContainer && query.DateRange(r => r
                    .Field(f => f.NGAY_SINH)
                    .GreaterThanOrEquals(tuNgay.ToUniversalTime())
                );

            // The upper bound is exclusive. A birth date exactly on toiNgay falls outside the
            // window, so the three fixed windows do not overlap from one year to the next.
            qContainer = qContainer && query.DateRange(r => r
                   .Field(f => f.NGAY_SINH)
                   .LessThan(toiNgay.ToUniversalTime())
               );
            // Only the branch matching CAP_ID can apply, because CAP_ID is fixed. If that level's
            // id is zero or negative, no area filter is added, and the count spans every area.
            // CAP_ID 0 never adds one.
            if (searchBO.CAP_ID == 4 && searchBO.XA_ID > 0)
            {
                qContainer = qContainer && query.Term(t => t
                    .Field(f => f.XA_DANG_KY_ID)
                    .Value(searchBO.XA_ID));
            }
            else if (searchBO.CAP_ID == 3 && searchBO.HUYEN_ID > 0)
            {
                qContainer = qContainer && query.Term(t => t
                    .Field(f => f.HUYEN_DANG_KY_ID)
                    .Value(searchBO.HUYEN_ID));
            }
            else if (searchBO.CAP_ID == 2 && searchBO.TINH_ID > 0)
            {
                qContainer = qContainer && query.Term(t => t
                    .Field(f => f.TINH_DANG_KY_ID)
                    .Value(searchBO.TINH_ID));
            }
            else if (searchBO.CAP_ID == 1 && searchBO.VUNG_MIEN_ID > 0)
            {
                qContainer = qContainer && query.Term(t => t
                    .Field(f => f.VUNG_MIEN_DANG_KY_ID)
                    .Value(searchBO.VUNG_MIEN_ID));
            }
            // The result is a single container. It is used as the Query of a search, with the
            // clauses combined into a bool query.
            return qContainer;
        }

        /// <summary>
        /// Returns one entry per area that has at least one matching child. Matching children are
        /// those selected by BuildQueryContainerSoTreDuoi1Tuoi. The grouping level is one step
        /// below the requested CAP_ID. For 3 and 4 it is commune; for 2 it is district; for 0 and 1
        /// it is province.
        /// </summary>
        public List<TCTESoLuongTheoDiaPhuong> TimKiemSoTreDuoi1TuoiTheoDiaPhuongMau0201Elastic(BaoCaoSearchBO searchBO)
        {
            try
            {
                var result = new List<TCTESoLuongTheoDiaPhuong>();
                // If the app setting is missing, the indexer returns null and ToString throws. The
                // catch below then passes that on.
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
                var client = GetElasticClient();
                // A size of zero returns no documents. Only the aggregation buckets are read from
                // the response.
                int PageSize = 0;
                // At CAP_ID 4, the query already filters on one commune, so at most one bucket
                // comes back. At CAP_ID 3, the district filter yields one bucket per commune in
                // that district.
                if (searchBO.CAP_ID == 4 || searchBO.CAP_ID == 3)
                {
                    // The terms size is int.MaxValue, so the default bucket limit cannot drop
                    // areas from the report.
                    var diaChiFilters = client.Search<DoiTuongBO>(s => s
                        .SearchType(global::Elasticsearch.Net.SearchType.QueryThenFetch)
                        .Size(PageSize)
                        .Query(query => BuildQueryContainerSoTreDuoi1Tuoi(query, searchBO))
                        .Aggregations(aggs => aggs
                            .Terms("XA_DANG_KY_ID", st => st
                                .Field(f => f.XA_DANG_KY_ID)
                                .Size(int.MaxValue)
                                .Aggregations(childaggs => childaggs
                                    .Cardinality("UNIQUE_TOTAL_SUM", sm => sm
                                        .Field(f => f.XA_DANG_KY_ID)
                                    )
                                )
                            )
                        )
                    );
                    // Areas with no matching children produce no bucket and no entry.
                    foreach (var itemDiaChiAg in diaChiFilters.Aggregations.Terms("XA_DANG_KY_ID").Buckets)
                    {
                        // If a bucket is not a KeyedBucket<string>, the cast yields null. Reading
                        // Key then throws.
                        var bucket = (itemDiaChiAg as Nest.KeyedBucket<string>);
                        TCTESoLuongTheoDiaPhuong item = new TCTESoLuongTheoDiaPhuong();
                        // Bucket keys are the area ids as strings. A non-numeric key throws, and
                        // the catch below passes that on.
                        item.DIA_PHUONG_ID = int.Parse(bucket.Key);
                        // SO_LUONG is the bucket's document count, meaning matching children in
                        // that area. A missing count is stored as 0.
                        item.SO_LUONG = bucket.DocCount.HasValue ? (int)(bucket.DocCount.Value) : 0;
                        result.Add(item);
                    }
                }
                else if (searchBO.CAP_ID == 2)
                {
                    // CAP_ID 2 filters to one province when TINH_ID is positive and groups by
                    // district-of-registration. The result holds one entry per district.
                    var diaChiFilters = client.Search<DoiTuongBO>(s => s
                        .SearchType(global::Elasticsearch.Net.SearchType.QueryThenFetch)
                        .Size(PageSize)
                        .Query(query => BuildQueryContainerSoTreDuoi1Tuoi(query, searchBO))
                        .Aggregations(aggs => aggs
                            .Terms("HUYEN_DANG_KY_ID", st => st
                                .Field(f => f.HUYEN_DANG_KY_ID)
                                .Size(int.MaxValue)
                                .Aggregations(childaggs => childaggs
                                    .Cardinality("UNIQUE_TOTAL_SUM", sm => sm
                                        .Field(f => f.HUYEN_DANG_KY_ID)
                                    )
                                )
                            )
                        )
                    );
                    foreach (var itemDiaChiAg in diaChiFilters.Aggregations.Terms("HUYEN_DANG_KY_ID").Buckets)
                    {
                        var bucket = (itemDiaChiAg as Nest.KeyedBucket<string>);
                        TCTESoLuongTheoDiaPhuong item = new TCTESoLuongTheoDiaPhuong();
                        item.DIA_PHUONG_ID = int.Parse(bucket.Key);
                        item.SO_LUONG = bucket.DocCount.HasValue ? (int)(bucket.DocCount.Value) : 0;
                        result.Add(item);
                    }
                }
                else if (searchBO.CAP_ID == 0 || searchBO.CAP_ID == 1)
                {
                    // CAP_ID 1 with a positive VUNG_MIEN_ID limits the count to one region. CAP_ID
                    // 0 adds no area filter. Both group by province-of-registration.
                    var diaChiFilters = client.Search<DoiTuongBO>(s => s
                        .SearchType(global::Elasticsearch.Net.SearchType.QueryThenFetch)
                        .Size(PageSize)
                        .Query(query => BuildQueryContainerSoTreDuoi1Tuoi(query, searchBO))
                        .Aggregations(aggs => aggs
                            .Terms("TINH_DANG_KY_ID", st => st
                                .Field(f => f.TINH_DANG_KY_ID)
                                .Size(int.MaxValue)
                                .Aggregations(childaggs => childaggs
                                    .Cardinality("UNIQUE_TOTAL_SUM", sm => sm
                                        .Field(f => f.TINH_DANG_KY_ID)
                                    )
                                )
                            )
                        )
                    );
                    foreach (var itemDiaChiAg in diaChiFilters.Aggregations.Terms("TINH_DANG_KY_ID").Buckets)
                    {
                        var bucket = (itemDiaChiAg as Nest.KeyedBucket<string>);
                        TCTESoLuongTheoDiaPhuong item = new TCTESoLuongTheoDiaPhuong();
                        item.DIA_PHUONG_ID = int.Parse(bucket.Key);
                        item.SO_LUONG = bucket.DocCount.HasValue ? (int)(bucket.DocCount.Value) : 0;
                        result.Add(item);
                    }
                }

                // For any CAP_ID not handled above, no search runs and the list is empty.
                return result;
            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception with its original stack trace. Callers
                // see parse, configuration and client errors unchanged.
                throw;
            }
        }

        /// <summary>
        /// Builds the filter for children in a single calendar year of birth. It ANDs an IS_ACTIVE
        /// match, NGUNG_THEO_DOI equal to 0, a NGAY_SINH window and the same CAP_ID area rule as
        /// the Mau03 builder.
        /// </summary>
        private Nest.QueryContainer BuildQueryContainerSoTreDuoi1Tuoi(Nest.QueryContainerDescriptor<DoiTuongBO> query, BaoCaoSearchBO searchBO)
        {
            // The window depends on the server's current local date. The same request can select a
            // different year when it is run in a later year.
            var today = DateTime.Now.Date;
            var qContainer = query.Match(m => m
                    .Field(f => f.IS_ACTIVE)
                    .Query("0")
                );
            qContainer = qContainer && query.Term(t => t
                .Field(f => f.NGUNG_THEO_DOI)
                .Value(0));
            DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);
            DateTime toiNgay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null);
            
            // If TU_NGAY is in the current year Y, the window is the previous calendar year, from
            // 1 January of Y-1 up to 1 January of Y. In that case both entered dates serve only to
            // choose this branch.
            if (today.Year == tuNgay.Year)
            {
                tuNgay = DateTime.ParseExact("01/01/" + (today.Year -1).ToString(), "dd/MM/yyyy", null);
                toiNgay = DateTime.ParseExact("01/01/" + today.Year.ToString(), "dd/MM/yyyy", null);
            }
            else
            {
                // Otherwise the year of TOI_NGAY is used. For example, TU_NGAY in Y-3 and TOI_NGAY
                // in Y-2 give 1 January of Y-2 up to 1 January of Y-1. TU_NGAY only decides the
                // branch.
                tuNgay = DateTime.ParseExact("01/01/" + (toiNgay.Year).ToString(), "dd/MM/yyyy", null);
                toiNgay = DateTime.ParseExact("01/01/" + (toiNgay.Year + 1).ToString(), "dd/MM/yyyy", null);
            }
            // As in the Mau03 builder, the bounds become UTC from server local time. The lower
            // bound is inclusive and the upper bound exclusive.
            qContainer = qContainer && query.DateRange(r => r
                    .Field(f => f.NGAY_SINH)
                    .GreaterThanOrEquals(tuNgay.ToUniversalTime())
                );

            qContainer = qContainer && query.DateRange(r => r
                   .Field(f => f.NGAY_SINH)
                   .LessThan(toiNgay.ToUniversalTime())
               );

            // Only the level named by CAP_ID is tried. If its id is not positive, no area filter
            // is added.
            if (searchBO.CAP_ID == 4 && searchBO.XA_ID > 0)
            {
                qContainer = qContainer && query.Term(t => t
                    .Field(f => f.XA_DANG_KY_ID)
                    .Value(searchBO.XA_ID));
            }
            else if (searchBO.CAP_ID == 3 && searchBO.HUYEN_ID > 0)
            {
                qContainer = qContainer && query.Term(t => t
                    .Field(f => f.HUYEN_DANG_KY_ID)
                    .Value(searchBO.HUYEN_ID));
            }
            else if (searchBO.CAP_ID == 2 && searchBO.TINH_ID > 0)
            {
                qContainer = qContainer && query.Term(t => t
                    .Field(f => f.TINH_DANG_KY_ID)
                    .Value(searchBO.TINH_ID));
            }
            else if (searchBO.CAP_ID == 1 && searchBO.VUNG_MIEN_ID > 0)
            {
                qContainer = qContainer && query.Term(t => t
                    .Field(f => f.VUNG_MIEN_DANG_KY_ID)
                    .Value(searchBO.VUNG_MIEN_ID));
            }
            return qContainer;
        }


        /// <summary>
        /// Counts children per area for the query built by
        /// BuildQueryContainerSoTreTCDD_DuBL_BaoVeUVSS. It passes loaiDuLieu and loaiBaoCao through
        /// to that builder. It uses the same CAP_ID-to-level mapping as the under-one-year count
        /// but groups on XA_ID, HUYEN_ID and TINH_ID rather than the registration fields.
        /// </summary>
        public List<TCTESoLuongTheoDiaPhuong> TimKiemSoTreTCDD_DuBL_BaoVeUVSS_TheoDiaPhuongMau0201Elastic(BaoCaoSearchBO searchBO, int loaiDuLieu, string loaiBaoCao)
        {
            try
            {
                var result = new List<TCTESoLuongTheoDiaPhuong>();
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
                var client = GetElasticClient();
                int PageSize = 0;
                // CAP_ID 3 and 4 both group by commune, taken from XA_ID.
                if (searchBO.CAP_ID == 4 || searchBO.CAP_ID == 3)
                {
                    // Every matching area is returned as a bucket, because the terms size is
                    // unbounded and no hits are fetched.
                    var diaChiFilters = client.Search<DoiTuongBO>(s => s
                        .SearchType(global::Elasticsearch.Net.SearchType.QueryThenFetch)
                        .Size(PageSize)
                        .Query(query => BuildQueryContainerSoTreTCDD_DuBL_BaoVeUVSS(query, searchBO, loaiDuLieu, loaiBaoCao))
                        .Aggregations(aggs => aggs
                            .Terms("XA_ID", st => st
                                .Field(f => f.XA_ID)
                                .Size(int.MaxValue)
                                .Aggregations(childaggs => childaggs
                                    .Cardinality("UNIQUE_TOTAL_SUM", sm => sm
                                        .Field(f => f.XA_ID)
                                    )
                                )
                            )
                        )
                    );
                    foreach (var itemDiaChiAg in diaChiFilters.Aggregations.Terms("XA_ID").Buckets)
                    {
                        var bucket = (itemDiaChiAg as Nest.KeyedBucket<string>);
                        TCTESoLuongTheoDiaPhuong item = new TCTESoLuongTheoDiaPhuong();
                        // Keys must parse as int. A failure here is passed on to the caller.
                        item.DIA_PHUONG_ID = int.Parse(bucket.Key);
                        // A missing count becomes 0. Otherwise SO_LUONG is the number of matching
                        // documents in the area.
                        item.SO_LUONG = bucket.DocCount.HasValue ? (int)(bucket.DocCount.Value) : 0;
                        result.Add(item);
                    }
                }
                else if (searchBO.CAP_ID == 2)
                {
                    // CAP_ID 2 groups by district, taken from HUYEN_ID.
                    var diaChiFilters = client.Search<DoiTuongBO>(s => s
                        .SearchType(global::Elasticsearch.Net.SearchType.QueryThenFetch)
                        .Size(PageSize)
                        .Query(query => BuildQueryContainerSoTreTCDD_DuBL_BaoVeUVSS(query, searchBO, loaiDuLieu, loaiBaoCao))
                        .Aggregations(aggs => aggs
                            .Terms("HUYEN_ID", st => st
                                .Field(f => f.HUYEN_ID)
                                .Size(int.MaxValue)
                                .Aggregations(childaggs => childaggs
                                    .Cardinality("UNIQUE_TOTAL_SUM", sm => sm
                                        .Field(f => f.HUYEN_ID)
                                    )
                                )
                            )
                        )
                    );
                    foreach (var itemDiaChiAg in diaChiFilters.Aggregations.Terms("HUYEN_ID").Buckets)
                    {
                        var bucket = (itemDiaChiAg as Nest.KeyedBucket<string>);
                        TCTESoLuongTheoDiaPhuong item = new TCTESoLuongTheoDiaPhuong();
                        item.DIA_PHUONG_ID = int.Parse(bucket.Key);
                        item.SO_LUONG = bucket.DocCount.HasValue ? (int)(bucket.DocCount.Value) : 0;
                        result.Add(item);
                    }
                }
                else if (searchBO.CAP_ID == 0 || searchBO.CAP_ID == 1)
                {
                    // CAP_ID 0 and 1 group by province, taken from TINH_ID.
                    var diaChiFilters = client.Search<DoiTuongBO>(s => s
                        .SearchType(global::Elasticsearch.Net.SearchType.QueryThenFetch)
                        .Size(PageSize)
                        .Query(query => BuildQueryContainerSoTreTCDD_DuBL_BaoVeUVSS(query, searchBO, loaiDuLieu, loaiBaoCao))
                        .Aggregations(aggs => aggs
                            .Terms("TINH_ID", st => st
                                .Field(f => f.TINH_ID)
                                .Size(int.MaxValue)
                                .Aggregations(childaggs => childaggs
                                    .Cardinality("UNIQUE_TOTAL_SUM", sm => sm
                                        .Field(f => f.TINH_ID)
                                    )
                                )
                            )
                        )
                    );
                    foreach (var itemDiaChiAg in diaChiFilters.Aggregations.Terms("TINH_ID").Buckets)
                    {
                        var bucket = (itemDiaChiAg as Nest.KeyedBucket<string>);
                        TCTESoLuongTheoDiaPhuong item = new TCTESoLuongTheoDiaPhuong();
                        item.DIA_PHUONG_ID = int.Parse(bucket.Key);
                        item.SO_LUONG = bucket.DocCount.HasValue ? (int)(bucket.DocCount.Value) : 0;
                        result.Add(item);
                    }
                }

                // For a CAP_ID outside 0 to 4, nothing is searched and an empty list is returned.
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
