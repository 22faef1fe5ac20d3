/*
 * Builds an Elasticsearch query, using NEST's typed query descriptors, that selects GIAODICH
 * transaction documents for one warehouse within a date window. The end date from the search
 * parameters is widened to the last millisecond of its day, and an optional start date adds a
 * lower bound. Every matched document must also have IS_ACTIVE equal to "0". A transaction counts
 * for the warehouse when its LOAI_GIAO_DICH is 1, 2 or 3 and KHO_NHAP_ID equals KHO_ID, or when it
 * is 4 through 8 and KHO_XUAT_ID equals KHO_ID.
 */
using System;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data;
using Dapper;
using AutoMapper;
using System.Data.Entity.Core.Objects;
using System.Web;
using System.Net.Http;
using Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Business.Business;
using Nest.JsonNetSerializer;
using Nest;
using Business.CommonBusiness.Elasticsearch;
using static Business.CommonBusiness.BaoCaoBusiness;
using MongoDB.Bson;
using static Nest.Infer;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>

    {
        /// <summary>
        /// SearchParam.TOI_NGAY must hold a string that DateTime.Parse accepts, while a null
        /// TU_NGAY drops the lower date bound. NEST overloads &amp;&amp; and || on query containers
        /// to merge them into bool queries, so the result is one combined bool query.
        /// </summary>
        private QueryContainer BuildQueryContainerAdvancedImport(QueryContainerDescriptor<GIAODICH> query, BaoCaoSearchBO SearchParam, bool BaoCaoPN = false)
        {
            // Parsing follows the current culture, so the string's format must suit the server
            // culture. A null or unparseable value throws before any query is built.
            DateTime toiNgay = DateTime.Parse(SearchParam.TOI_NGAY);
            // Moves the bound to the last millisecond of the given day, so a value at midnight
            // becomes 23:59:59.999 of that same day and LessThanOrEquals covers the whole day. If
            // the string already carried a time of day, the shift starts from that time instead.
            toiNgay = toiNgay.AddDays(1).AddMilliseconds(-1);


            // The two branches differ only in the lower date bound, and the type-and-warehouse
            // filter is repeated in each, so any change to the transaction types must be made in
            // both. TU_NGAY is parsed without any shift, so the window starts at whatever time
            // that string gives, which is midnight for a bare date. KHO_ID is joined with an empty
            // string so that it is passed as match text.
            var query1 = SearchParam.TU_NGAY == null

                                ? (
                                    (query.DateRange(m => m.Field(f => f.NGAY_GIAO_DICH).LessThanOrEquals(toiNgay))
                                   && query.Match(m => m.Field(f => f.IS_ACTIVE).Query("0"))
                                   ) &&
                                   ((

                                   (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("1"))
                                   && query.Match(m => m.Field(f => f.KHO_NHAP_ID).Query(SearchParam.KHO_ID + "")))
                                    || (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("2"))
                                   && query.Match(m => m.Field(f => f.KHO_NHAP_ID).Query(SearchParam.KHO_ID + "")))
                                   || (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("3"))
                                   && query.Match(m => m.Field(f => f.KHO_NHAP_ID).Query(SearchParam.KHO_ID + "")))
                                   || (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("4"))
                                   && query.Match(m => m.Field(f => f.KHO_XUAT_ID).Query(SearchParam.KHO_ID + "")))
                                   || (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("5"))
                                   && query.Match(m => m.Field(f => f.KHO_XUAT_ID).Query(SearchParam.KHO_ID + "")))
                                   || (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("6"))
                                   && query.Match(m => m.Field(f => f.KHO_XUAT_ID).Query(SearchParam.KHO_ID + "")))
                                   || (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("7"))
                                   && query.Match(m => m.Field(f => f.KHO_XUAT_ID).Query(SearchParam.KHO_ID + "")))
                                   || (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("8"))
                                   && query.Match(m => m.Field(f => f.KHO_XUAT_ID).Query(SearchParam.KHO_ID + "")))
                                   )
                                   )

                                 )

                                 : ((
                                        query.DateRange(m => m.Field(f => f.NGAY_GIAO_DICH).GreaterThanOrEquals(DateTime.Parse(SearchParam.TU_NGAY)))
                                     && query.DateRange(m => m.Field(f => f.NGAY_GIAO_DICH).LessThanOrEquals(toiNgay)))

                                     && query.Match(m => m.Field(f => f.IS_ACTIVE).Query("0"))

                                     &&  ((

                                     (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("1"))
                                     && query.Match(m => m.Field(f => f.KHO_NHAP_ID).Query(SearchParam.KHO_ID + "")))
                                      || (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("2"))
                                     && query.Match(m => m.Field(f => f.KHO_NHAP_ID).Query(SearchParam.KHO_ID + "")))
                                     || (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("3"))
                                     && query.Match(m => m.Field(f => f.KHO_NHAP_ID).Query(SearchParam.KHO_ID + "")))
                                     || (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("4"))
                                     && query.Match(m => m.Field(f => f.KHO_XUAT_ID).Query(SearchParam.KHO_ID + "")))
                                     || (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("5"))
                                     && query.Match(m => m.Field(f => f.KHO_XUAT_ID).Query(SearchParam.KHO_ID + "")))
                                     || (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("6"))
                                     && query.Match(m => m.Field(f => f.KHO_XUAT_ID).Query(SearchParam.KHO_ID + "")))
                                     || (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("7"))
                                     && query.Match(m => m.Field(f => f.KHO_XUAT_ID).Query(SearchParam.KHO_ID + "")))
                                     || (query.Match(m => m.Field(f => f.LOAI_GIAO_DICH).Query("8"))
                                     && query.Match(m => m.Field(f => f.KHO_XUAT_ID).Query(SearchParam.KHO_ID + "")))
                                     )
                                     )
                                    );


            // Nothing is sent to Elasticsearch here, because the container only describes the
            // query.
            return query1;
        }

    }
}
