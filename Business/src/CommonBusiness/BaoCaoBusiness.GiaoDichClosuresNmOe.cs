/*
 * Builds NEST query pieces for a report over stock transactions stored in Elasticsearch. The
 * nested class nm holds small match-query builders. Each one pins LOAI_GIAO_DICH to one value from
 * "1" to "8", or IS_ACTIVE to "0", on GIAODICH or GIAODICHCAPPHAT documents. The nested class oe
 * carries the parameters of one report request: index, type, date window, warehouse and item ID.
 * It turns them into search descriptors whose clauses read those fields only when NEST invokes
 * them, so the fields must be set before a search is built. Each delegate in oe is created on
 * first use and cached in a field, so one instance reuses the same delegates across calls.
 */
using Business.CommonBusiness.Elasticsearch;
using DAL.Mongo;
using Elasticsearch.Net;
using log4net;
using Microsoft.CSharp.RuntimeBinder;
using Model.TCMR;
using Nest;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        #region Bao cao vat tu

        private sealed partial class nm
        {
            /// <summary>
            /// Builds a match query on GIAODICH.LOAI_GIAO_DICH for the text "2". The cast to
            /// FieldNameQueryDescriptorBase only exposes the generic Field method and does not
            /// change the descriptor that is returned.
            /// </summary>
            internal IMatchQuery fek(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("2");
            }

            /// <summary>
            /// Same shape as fek, matching LOAI_GIAO_DICH against "3". The methods fem through feq
            /// continue the sequence with "4", "5", "6", "7" and "8".
            /// </summary>
            internal IMatchQuery fel(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("3");
            }

            internal IMatchQuery fem(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("4");
            }

            internal IMatchQuery fen(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("5");
            }

            internal IMatchQuery feo(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("6");
            }

            internal IMatchQuery fep(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("7");
            }

            internal IMatchQuery feq(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("8");
            }

            /// <summary>
            /// Matches IS_ACTIVE rather than a transaction type. The value "0" is passed as a
            /// string and the match query compares it with whatever is indexed in that field.
            /// </summary>
            internal IMatchQuery fer(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.IS_ACTIVE)).Query("0");
            }

            /// <summary>
            /// Starts a second run of LOAI_GIAO_DICH matchers, from "1" here through "8" in fez,
            /// each built exactly like fek to feq.
            /// </summary>
            internal IMatchQuery fes(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("1");
            }

            internal IMatchQuery fet(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("2");
            }

            internal IMatchQuery feu(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("3");
            }

            internal IMatchQuery fev(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("4");
            }

            internal IMatchQuery few(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("5");
            }

            internal IMatchQuery fex(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("6");
            }

            internal IMatchQuery fey(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("7");
            }

            internal IMatchQuery fez(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("8");
            }

            /// <summary>
            /// Another IS_ACTIVE "0" matcher on GIAODICH. It is followed by a third run of
            /// LOAI_GIAO_DICH matchers, from "1" in ffb to "8" in ffi.
            /// </summary>
            internal IMatchQuery ffa(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.IS_ACTIVE)).Query("0");
            }

            internal IMatchQuery ffb(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("1");
            }

            internal IMatchQuery ffc(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("2");
            }

            internal IMatchQuery ffd(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("3");
            }

            internal IMatchQuery ffe(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("4");
            }

            internal IMatchQuery fff(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("5");
            }

            internal IMatchQuery ffg(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("6");
            }

            internal IMatchQuery ffh(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("7");
            }

            internal IMatchQuery ffi(MatchQueryDescriptor<GIAODICH> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICH>, IMatchQuery, GIAODICH>)m).Field<object>((Expression<Func<GIAODICH, object>>)(f => f.LOAI_GIAO_DICH)).Query("8");
            }

            /// <summary>
            /// From here the matchers target GIAODICHCAPPHAT documents instead of GIAODICH: ffj
            /// matches IS_ACTIVE "0", ffk matches LOAI_GIAO_DICH "4" and ffl matches LOAI_GIAO_DICH
            /// "3".
            /// </summary>
            internal IMatchQuery ffj(MatchQueryDescriptor<GIAODICHCAPPHAT> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICHCAPPHAT>, IMatchQuery, GIAODICHCAPPHAT>)m).Field<object>((Expression<Func<GIAODICHCAPPHAT, object>>)(f => f.IS_ACTIVE)).Query("0");
            }

            internal IMatchQuery ffk(MatchQueryDescriptor<GIAODICHCAPPHAT> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICHCAPPHAT>, IMatchQuery, GIAODICHCAPPHAT>)m).Field<object>((Expression<Func<GIAODICHCAPPHAT, object>>)(f => f.LOAI_GIAO_DICH)).Query("4");
            }

            internal IMatchQuery ffl(MatchQueryDescriptor<GIAODICHCAPPHAT> m)
            {
                return ((FieldNameQueryDescriptorBase<MatchQueryDescriptor<GIAODICHCAPPHAT>, IMatchQuery, GIAODICHCAPPHAT>)m).Field<object>((Expression<Func<GIAODICHCAPPHAT, object>>)(f => f.LOAI_GIAO_DICH)).Query("3");
            }
        }

        private sealed partial class oe
        {
            /// <summary>
            /// Index name placed into every search built by fhg and fhn.
            /// </summary>
            public string index;

            /// <summary>
            /// Mapping type name passed to Types.Type alongside index in both searches.
            /// </summary>
            public string type;

            /// <summary>
            /// Inclusive lower bound of the NGAY_GIAO_DICH window. fhi converts it with
            /// ToUniversalTime, so a value whose Kind is Unspecified is treated as local time.
            /// </summary>
            public DateTime tuNgay;

            /// <summary>
            /// Inclusive upper bound of the same window, converted to UTC the same way as tuNgay.
            /// </summary>
            public DateTime toiNgay;

            /// <summary>
            /// Warehouse whose KHO_ID is compared with both the receiving and the issuing warehouse
            /// fields. It must be non-null whenever fhk or fhl runs, because both read kho.KHO_ID
            /// directly.
            /// </summary>
            public KHO kho;

            /// <summary>
            /// Item ID compared by fhm with DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID.
            /// </summary>
            public int vatTuID;
            /// <summary>
            /// The delegate fields start out null and are filled on first use by the x ?? (x = ...)
            /// pattern, so later builds on the same instance reuse the stored delegate instead of
            /// allocating a new one.
            /// </summary>
            public Func<DateRangeQueryDescriptor<GiaoDichElasticBO>, IDateRangeQuery> fgq; //ngay giao dich
            public Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer> fgr; //kho nhap id
            public Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer> fgs; //kho xuat id
            public Func<BoolQueryDescriptor<GiaoDichElasticBO>, IBoolQuery> fgt;
            public Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery> fgu; //vat tu id
            public Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer> fgv;
            public Func<DateRangeQueryDescriptor<GiaoDichElasticBO>, IDateRangeQuery> fgw;
            public Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery> fgx;
            public Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery> fgy;
            public Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer> fgz;
            public Func<SearchDescriptor<GiaoDichElasticBO>, ISearchRequest> fha;
            public Func<DateRangeQueryDescriptor<GiaoDichElasticBO>, IDateRangeQuery> fhb;
            public Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery> fhc;
            public Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery> fhd;
            public Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer> fhe;
            public Func<SearchDescriptor<GiaoDichElasticBO>, ISearchRequest> fhf;

            /// <summary>
            /// Builds the transaction listing search. It targets index and type, applies the
            /// combined filter from fhh and sorts hits by NGAY_GIAO_DICH ascending, so earlier
            /// transactions come first. The sort lambda is created anew on every call, while the
            /// query delegate is cached in fgv.
            /// </summary>
            internal ISearchRequest fhg(SearchDescriptor<GiaoDichElasticBO> s)
            {
                return s.Index(Indices.Index(new string[] {   index })).Type(Types.Type(new string[]
                {
                    type
                })).Query(fgv ?? (fgv = new Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer>(fhh))).Sort(new Func<SortDescriptor<GiaoDichElasticBO>, IPromise<IList<ISort>>>((SortDescriptor<GiaoDichElasticBO> ss) =>
                {
                    return ((SortDescriptor<GiaoDichElasticBO>)ss).Ascending((Expression<Func<GiaoDichElasticBO, object>>)(p => p.NGAY_GIAO_DICH));
                }
                ));
            }

            /// <summary>
            /// Joins four clauses with NEST's &amp;&amp; operator, which merges them into one bool
            /// query whose clauses must all match. The clauses are the date window from fhi, a term
            /// clause built by nm.ejh.eus and cached in the static nm.ejj, the warehouse condition
            /// from fhj and the item condition from fhm.
            /// </summary>
            internal QueryContainer fhh(QueryContainerDescriptor<GiaoDichElasticBO> q)
            {
                return q.DateRange(fgq ?? (fgq = new Func<DateRangeQueryDescriptor<GiaoDichElasticBO>, IDateRangeQuery>(fhi))) 
                    && q.Term(BaoCaoBusiness.nm.ejj ?? (BaoCaoBusiness.nm.ejj = new Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery>(BaoCaoBusiness.nm.ejh.eus)))
                    && q.Bool(fgt ?? (fgt = new Func<BoolQueryDescriptor<GiaoDichElasticBO>, IBoolQuery>(fhj))) && q.Term(fgu ?? (fgu = new Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery>(fhm)));
            }

            /// <summary>
            /// Range on NGAY_GIAO_DICH, inclusive at both ends through GreaterThanOrEquals and
            /// LessThanOrEquals. For example, in a UTC+7 zone a local tuNgay at 07:00 becomes 00:00
            /// UTC, so the bounds sent to Elasticsearch are shifted by the machine's offset.
            /// </summary>
            internal IDateRangeQuery fhi(DateRangeQueryDescriptor<GiaoDichElasticBO> c)
            {
                return ((FieldNameQueryDescriptorBase<DateRangeQueryDescriptor<GiaoDichElasticBO>, IDateRangeQuery, GiaoDichElasticBO>)c).Field<object>((Expression<Func<GiaoDichElasticBO, object>>)(p => p.NGAY_GIAO_DICH)).GreaterThanOrEquals((DateMath)this.tuNgay.ToUniversalTime()).LessThanOrEquals((DateMath)this.toiNgay.ToUniversalTime());
            }

            /// <summary>
            /// Places the two warehouse clauses in a should list. This bool query has no must or
            /// filter clauses, so Elasticsearch requires at least one should clause to match. A
            /// transaction therefore qualifies when kho is either its receiving or its issuing
            /// warehouse.
            /// </summary>
            internal IBoolQuery fhj(BoolQueryDescriptor<GiaoDichElasticBO> b)
            {
                var bc = new Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer>[]
                {
                    fgr ?? (fgr = new Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer>(fhk)),
                    fgs ?? (fgs = new Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer>(fhl))
                };
                return b.Should(bc);
            }

            /// <summary>
            /// Term on KHO_NHAP_ID equal to kho.KHO_ID. The null boost and null name arguments
            /// leave those query options unset.
            /// </summary>
            internal QueryContainer fhk(QueryContainerDescriptor<GiaoDichElasticBO> bs)
            {
                return bs.Term((Expression<Func<GiaoDichElasticBO, object>>)(p => p.KHO_NHAP_ID), (object)this.kho.KHO_ID, default(Nullable<double>), (string)null);
            }

            /// <summary>
            /// Same as fhk but on KHO_XUAT_ID, the other side of the transfer.
            /// </summary>
            internal QueryContainer fhl(QueryContainerDescriptor<GiaoDichElasticBO> bs)
            {
                return bs.Term((Expression<Func<GiaoDichElasticBO, object>>)(p => p.KHO_XUAT_ID), (object)this.kho.KHO_ID, default(Nullable<double>), (string)null);
            }

            /// <summary>
            /// Term on a field path given as a string, so the name is sent exactly as written
            /// instead of being inferred from a property expression. The dotted path reaches
            /// VAT_TU_ID inside the DANH_SACH_GIAO_DICH_VAT_TU entries.
            /// </summary>
            internal ITermQuery fhm(TermQueryDescriptor<GiaoDichElasticBO> c)
            {
                return ((TermQueryDescriptorBase<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery, GiaoDichElasticBO>)((FieldNameQueryDescriptorBase<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery, GiaoDichElasticBO>)c).Field((Field)"DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID")).Value(this.vatTuID);
            }

            /// <summary>
            /// Second search over the same index and type, filtered by fho. It adds no sort, so
            /// hits come back in Elasticsearch's default order.
            /// </summary>
            internal ISearchRequest fhn(SearchDescriptor<GiaoDichElasticBO> s)
            {
                return s.Index(Indices.Index(new string[] { index })).Type(Types.Type(new string[]
                {
                    type
                })).Query(fgz ?? (fgz = new Func<QueryContainerDescriptor<GiaoDichElasticBO>, QueryContainer>(fho)));
            }

            /// <summary>
            /// ANDs five clauses into one bool query. These are a date range from fhp, a term
            /// clause and a terms clause built by nm.ejh and cached in static fields of nm, and two
            /// term clauses from the instance methods fhq and fhr.
            /// </summary>
            internal QueryContainer fho(QueryContainerDescriptor<GiaoDichElasticBO> q)
            {
                return q.DateRange(fgw ?? (fgw = new Func<DateRangeQueryDescriptor<GiaoDichElasticBO>, IDateRangeQuery>(fhp))) 
                && q.Term(BaoCaoBusiness.nm.ejl ?? (BaoCaoBusiness.nm.ejl = new Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery>(BaoCaoBusiness.nm.ejh.euu))) 
                && q.Term(fgx ?? (fgx = new Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery>(fhq))) 
                && q.Terms(BaoCaoBusiness.nm.ejm ?? (BaoCaoBusiness.nm.ejm = new Func<TermsQueryDescriptor<GiaoDichElasticBO>, ITermsQuery>(BaoCaoBusiness.nm.ejh.euv)))
                && q.Term(fgy ?? (fgy = new Func<TermQueryDescriptor<GiaoDichElasticBO>, ITermQuery>(fhr)));

            }


        }


        #endregion Bao cao vat tu


    }
}
