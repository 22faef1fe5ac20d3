/*
 * Builds NEST (Elasticsearch) query pieces over GiaoDichElasticBO transaction documents for one
 * warehouse and one material. The ol partial supplies warehouse clauses that match the receiving
 * or issuing warehouse id against kho.KHO_ID, plus date-range clauses bounded by tuNgay and
 * toiNgay. The om partial combines these with a material-id term into full search requests against
 * khoScope's index and type. Both classes store delegates to their own methods in fields using the
 * `x ?? (x = Method)` pattern, so each method group becomes a delegate once per instance. The
 * stored delegates still read the current field values every time they run.
 */
using DAL;
using DAL.Mongo;
using Elasticsearch.Net;
using Nest;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Serialization;
using MongoDB.Driver;
using MongoDB.Bson;
using Model.TCMR;
using Business.Business;
using Business.CommonBusiness.Elasticsearch;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        private sealed partial class ol
        {
            /// <summary>
            /// A bool query with only should clauses requires at least one of them to match, so a
            /// transaction qualifies when this warehouse is either its receiving or its issuing
            /// side. The two term delegates are stored in flx and fly on the first call and reused
            /// after that.
            /// </summary>
            internal IBoolQuery KhoNhapHoacKhoXuat(BoolQueryDescriptor<GiaoDichElasticBO> b)
            {
                return b.Should(
                    flx ?? (flx = KhoNhapTerm),
                    fly ?? (fly = KhoXuatTerm));
            }

            /// <summary>
            /// Plain term equality on KHO_NHAP_ID, so kho must be set before the query is built.
            /// </summary>
            internal QueryContainer KhoNhapTerm(QueryContainerDescriptor<GiaoDichElasticBO> bs)
            {
                return bs.Term(p => p.KHO_NHAP_ID, kho.KHO_ID);
            }

            internal QueryContainer KhoXuatTerm(QueryContainerDescriptor<GiaoDichElasticBO> bs)
            {
                return bs.Term(p => p.KHO_XUAT_ID, kho.KHO_ID);
            }

            /// <summary>
            /// LessThan is strict, so a transaction stamped exactly at tuNgay is excluded here but
            /// included by NhapTrongKy's GreaterThanOrEquals, and no boundary transaction falls
            /// into both. ToUniversalTime shifts a Local or Unspecified value by the machine's
            /// offset, so 00:00 at UTC+7 becomes 17:00 UTC on the previous day, while a Utc value
            /// passes through unchanged.
            /// </summary>
            internal IDateRangeQuery NhapTruocTuNgay(DateRangeQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.NGAY_GIAO_DICH).LessThan(tuNgay.ToUniversalTime());
            }

            /// <summary>
            /// Same warehouse match as KhoNhapTerm, but shaped for the q.Term(...) overload that
            /// takes a TermQueryDescriptor function.
            /// </summary>
            internal ITermQuery KhoNhapTruocTuNgay(TermQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.KHO_NHAP_ID).Value(kho.KHO_ID);
            }

            internal IDateRangeQuery XuatTruocTuNgay(DateRangeQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.NGAY_GIAO_DICH).LessThan(tuNgay.ToUniversalTime());
            }

            internal ITermQuery KhoXuatTruocTuNgay(TermQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.KHO_XUAT_ID).Value(kho.KHO_ID);
            }

            /// <summary>
            /// The upper bound is strict here, while the period clauses include toiNgay. A
            /// transaction exactly at toiNgay therefore counts as inside the period but not as
            /// before toiNgay.
            /// </summary>
            internal IDateRangeQuery NhapTruocToiNgay(DateRangeQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.NGAY_GIAO_DICH).LessThan(toiNgay.ToUniversalTime());
            }

            internal ITermQuery KhoNhapTruocToiNgay(TermQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.KHO_NHAP_ID).Value(kho.KHO_ID);
            }

            internal IDateRangeQuery XuatTruocToiNgay(DateRangeQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.NGAY_GIAO_DICH).LessThan(toiNgay.ToUniversalTime());
            }

            internal ITermQuery KhoXuatTruocToiNgay(TermQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.KHO_XUAT_ID).Value(kho.KHO_ID);
            }

            /// <summary>
            /// Both ends are inclusive, covering tuNgay through toiNgay, each converted to UTC the
            /// same way as the before-date clauses.
            /// </summary>
            internal IDateRangeQuery NhapTrongKy(DateRangeQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.NGAY_GIAO_DICH)
                    .GreaterThanOrEquals(tuNgay.ToUniversalTime())
                    .LessThanOrEquals(toiNgay.ToUniversalTime());
            }

            internal ITermQuery KhoNhapTrongKy(TermQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.KHO_NHAP_ID).Value(kho.KHO_ID);
            }

            internal IDateRangeQuery XuatTrongKy(DateRangeQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.NGAY_GIAO_DICH)
                    .GreaterThanOrEquals(tuNgay.ToUniversalTime())
                    .LessThanOrEquals(toiNgay.ToUniversalTime());
            }

            internal ITermQuery KhoXuatTrongKy(TermQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.KHO_XUAT_ID).Value(kho.KHO_ID);
            }

            /// <summary>
            /// Same inclusive tuNgay to toiNgay range as XuatTrongKy.
            /// </summary>
            internal IDateRangeQuery XuatTrongKy2(DateRangeQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.NGAY_GIAO_DICH)
                    .GreaterThanOrEquals(tuNgay.ToUniversalTime())
                    .LessThanOrEquals(toiNgay.ToUniversalTime());
            }

            internal ITermQuery KhoXuatTrongKy2(TermQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.KHO_XUAT_ID).Value(kho.KHO_ID);
            }

            internal IDateRangeQuery XuatTrongKy3(DateRangeQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.NGAY_GIAO_DICH)
                    .GreaterThanOrEquals(tuNgay.ToUniversalTime())
                    .LessThanOrEquals(toiNgay.ToUniversalTime());
            }

            internal ITermQuery KhoXuatTrongKy3(TermQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field(p => p.KHO_XUAT_ID).Value(kho.KHO_ID);
            }
        }

        private sealed partial class om
        {
            /// <summary>
            /// Material whose VAT_TU_ID the material term clauses match.
            /// </summary>
            public VAT_TU vt;
            /// <summary>
            /// Supplies the warehouse, date bounds, index and type, and holds the flw and flz slots
            /// that GiaoDichGanNhatQuery fills. It must be assigned before any search descriptor
            /// here is invoked, or the call throws NullReferenceException.
            /// </summary>
            public ol khoScope;
            /// <summary>
            /// Delegate slots that stay null until a method first stores a delegate in them.
            /// </summary>
            public Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery> vatTuTerm;
            public Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer> giaoDichQuery;
            public Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery> vatTuTerm2;
            public Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery> vatTuTerm3;
            public Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery> vatTuTerm4;
            public Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery> vatTuTerm5;
            public Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery> vatTuTerm6;
            public Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer> giaoDichQuery2;
            public Func<SearchDescriptor<GiaoDichElasticBO>, ISearchRequest> timGiaoDich2;
            public Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery> vatTuTerm7;
            public Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer> giaoDichQuery3;
            public Func<SearchDescriptor<GiaoDichElasticBO>, ISearchRequest> timGiaoDich3;
            public Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery> vatTuTerm8;
            public Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer> giaoDichQuery4;
            public Func<SearchDescriptor<GiaoDichElasticBO>, ISearchRequest> timGiaoDich4;
            public Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery> vatTuTerm9;
            public Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer> giaoDichQuery5;
            public Func<SearchDescriptor<GiaoDichElasticBO>, ISearchRequest> timGiaoDich5;

            /// <summary>
            /// Returns at most 1000 hits, newest first by NGAY_GIAO_DICH, so matching transactions
            /// beyond the first 1000 are not returned.
            /// </summary>
            internal ISearchRequest TimGiaoDichGanNhat(SearchDescriptor<GiaoDichElasticBO> s)
            {
                return s.Index(khoScope.index)
                    .Type(khoScope.type)
                    .Size(1000)
                    .Query(giaoDichQuery ?? (giaoDichQuery = GiaoDichGanNhatQuery))
                    .Sort(ss => ss.Descending(p => p.NGAY_GIAO_DICH));
            }

            internal QueryContainer GiaoDichGanNhatQuery(QueryContainerDescriptor<GiaoDichElasticBO> q)
            {
                // Applying && to QueryContainer values merges them into one bool must, so all four
                // clauses must hold. These are the date range from khoScope.flw (initialised from
                // khoScope.fmq), the term stored on BaoCaoBusiness.nm, the material term, and the
                // either-warehouse bool.
                return q.DateRange(khoScope.flw ?? (khoScope.flw = khoScope.fmq))
                    && q.Term(BaoCaoBusiness.nm.ekn ?? (BaoCaoBusiness.nm.ekn = BaoCaoBusiness.nm.ejh.evw))
                    && q.Term(vatTuTerm ?? (vatTuTerm = VatTuTerm))
                    && q.Bool(khoScope.flz ?? (khoScope.flz = khoScope.KhoNhapHoacKhoXuat));
            }

            /// <summary>
            /// The field is given as a dotted string path because VAT_TU_ID sits on the entries of
            /// the DANH_SACH_GIAO_DICH_VAT_TU collection rather than on the transaction itself, so
            /// a lambda on GiaoDichElasticBO cannot reach it.
            /// </summary>
            internal ITermQuery VatTuTerm(TermQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Value(vt.VAT_TU_ID);
            }

            internal ITermQuery VatTuTerm2(TermQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Value(vt.VAT_TU_ID);
            }

            internal ITermQuery VatTuTerm3(TermQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Value(vt.VAT_TU_ID);
            }

            internal ITermQuery VatTuTerm4(TermQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Value(vt.VAT_TU_ID);
            }

            internal ITermQuery VatTuTerm5(TermQueryDescriptor<GiaoDichElasticBO> c)
            {
                return c.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Value(vt.VAT_TU_ID);
            }

            /// <summary>
            /// Returns at most 100 hits and sets no sort, so Elasticsearch's default
            /// relevance-score order applies. The query comes from giaoDichQuery2, which falls back
            /// to fol on first use.
            /// </summary>
            internal ISearchRequest TimGiaoDich(SearchDescriptor<GiaoDichElasticBO> s)
            {
                return s.Index(khoScope.index)
                    .Type(khoScope.type)
                    .Size(100)
                    .Query(giaoDichQuery2 ?? (giaoDichQuery2 = fol));
            }
        }
    }
}
