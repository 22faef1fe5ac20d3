/*
 * Builds per-item usage totals by transaction type from transaction documents in the Elasticsearch
 * index "tc_gd". The single method queries one window of transactions within the requested date
 * range and type list. It sorts each transaction's item lines into six buckets by type, then
 * collapses each bucket into one total per item id. Types 1, 2 and 3 share the first bucket, and
 * types 4 to 8 each get their own, so the returned outer list keeps a fixed order. No state is
 * kept between calls; each call builds its lists from scratch.
 */
using AutoMapper;
using Business.Business;
using Business.CommonBusiness.Elasticsearch;
using Elasticsearch.Net;
using log4net;
using MongoDB.Bson;
using MongoDB.Driver;
using Nest;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using NPOI.XSSF.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Z.EntityFramework.Plus;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// This returns six lists of per-item totals, one for each transaction bucket. Any
        /// exception is passed on to the caller instead of yielding an empty outer list.
        /// </summary>
        public List<List<ResultLine>> LayDuLieuBaoCaoSuDungVacXinVatTuElastic(BaoCaoSearchBO SearchParam)
        {
            // Filled only after all six buckets are summed, so the method either returns this with
            // exactly six inner lists or throws.
            List<List<ResultLine>> result = new List<List<ResultLine>>();

            try
            {
                // Both date bounds are inclusive and sit in filter clauses, so they restrict hits
                // without scoring. The terms clause keeps only the transaction types listed in
                // lGDExport; a type outside 1 to 8 that passes here is dropped later. Skip and
                // Take come straight from the search parameters, so the totals below cover only
                // the hits in that window, not every matching transaction.
                var rs = GetElasticClient().Search<GIAODICH>(m => m
                                                                    .Index("tc_gd")
                                                                    .Query(q => q
                                                                        .Bool(r => r
                                                                             .Filter(s => s
                                                                                 .Range(c => c
                                                                                     .Field(f => f.NGAY_PHAT_SINH)
                                                                                     .GreaterThanOrEquals(SearchParam.FromDate)
                                                                                     )
                                                                                 , s => s
                                                                                 .Range(c => c
                                                                                     .Field(f => f.NGAY_PHAT_SINH)
                                                                                     .LessThanOrEquals(SearchParam.ToDate)
                                                                                     )
                                                                                 , s => s
                                                                                    .Terms(c => c
                                                                                        .Field(f => f.LOAI_GIAO_DICH)
                                                                                        .Terms(SearchParam.lGDExport)
                                                                                        )
                                                                                 )
                                                                         )
                                                                     )
                                                                    .Skip(SearchParam.CurrentPage - 1)
                                                                    .Take(SearchParam.PageSize)

                                                                );
                // Grouping needs only the item list and the type, so each hit is cut down to those
                // two fields. The projection is lazy and is walked once by the loop below.
                var giaodich = rs.Documents.Select(l => new
                {
                    DANH_SACH_GIAO_DICH_VAT_TU = l.DANH_SACH_GIAO_DICH_VAT_TU,
                    LOAI_GIAO_DICH = l.LOAI_GIAO_DICH
                });
                // From here on, buckets are reached by position. The LOAI_GIAO_DICH values set on
                // them are not read again in this method, so reordering these Add calls would
                // change which outer result list a type lands in.
                var ketqua = new List<DANHSACHGIAODICH>();
                // This first bucket collects types 1, 2 and 3 together, which is why its label is
                // not a single type number.
                ketqua.Add(new DANHSACHGIAODICH() { LOAI_GIAO_DICH = 123, DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>() });
                ketqua.Add(new DANHSACHGIAODICH() { LOAI_GIAO_DICH = 4, DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>() });
                ketqua.Add(new DANHSACHGIAODICH() { LOAI_GIAO_DICH = 5, DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>() });
                ketqua.Add(new DANHSACHGIAODICH() { LOAI_GIAO_DICH = 6, DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>() });
                ketqua.Add(new DANHSACHGIAODICH() { LOAI_GIAO_DICH = 7, DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>() });
                ketqua.Add(new DANHSACHGIAODICH() { LOAI_GIAO_DICH = 8, DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>() });

                // A transaction whose type matches none of the branches below contributes nothing
                // and raises no error.
                foreach (var gd in giaodich)
                {
                    if (gd.LOAI_GIAO_DICH == 1 || gd.LOAI_GIAO_DICH == 2 || gd.LOAI_GIAO_DICH == 3)
                    {
                        // AddRange throws if a record's item list is null. The catch below then
                        // passes that on to the caller.
                        ketqua[0].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(gd.DANH_SACH_GIAO_DICH_VAT_TU);
                    }
                    else if (gd.LOAI_GIAO_DICH == 4)
                    {
                        ketqua[1].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(gd.DANH_SACH_GIAO_DICH_VAT_TU);
                    }
                    else if (gd.LOAI_GIAO_DICH == 5)
                    {
                        ketqua[2].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(gd.DANH_SACH_GIAO_DICH_VAT_TU);
                    }
                    else if (gd.LOAI_GIAO_DICH == 6)
                    {
                        ketqua[3].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(gd.DANH_SACH_GIAO_DICH_VAT_TU);
                    }
                    else if (gd.LOAI_GIAO_DICH == 7)
                    {
                        ketqua[4].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(gd.DANH_SACH_GIAO_DICH_VAT_TU);
                    }
                    else if (gd.LOAI_GIAO_DICH == 8)
                    {
                        ketqua[5].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(gd.DANH_SACH_GIAO_DICH_VAT_TU);
                    }
                }
                //giao dịch số 1
                var giaodich1 = new List<ResultLine>();
                // Only item lines that have an item, whose TCMR is 1 and whose IS_ACTIVE is 0 are
                // counted. Lines are grouped by item id and their SO_LUONG values summed, and the
                // name and id come from the first line of each group, which the null filter keeps
                // non-null. For example, lines (id 10, 5), (id 10, 3) and (id 11, 2) give two
                // results: 10 with 8 and 11 with 2. An empty bucket gives an empty list whether or
                // not this check passes.
                if (ketqua[0].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                {
                    foreach (var item in ketqua[0].DANH_SACH_GIAO_DICH_VAT_TU.Where(w => w.VAT_TU != null).Where(w => w.VAT_TU.TCMR == 1).Where(w => w.IS_ACTIVE == 0).GroupBy(d => d.VAT_TU.VAT_TU_ID).Select(g => new ResultLine
                    {
                        Value = g.Sum(s => s.SO_LUONG),
                        Name = g.First().VAT_TU.TEN_VAT_TU,
                        VatTuID = (decimal?)g.First().VAT_TU.VAT_TU_ID,
                    }))
                    {
                        // Each result line is added in group order, which follows the first
                        // appearance of each item id in the bucket.
                        giaodich1.Add(item);
                    }
                }
                // giao dịch số 2
                var giaodich2 = new List<ResultLine>();
                // This applies the same filter, grouping and summing as the first bucket to the
                // type 4 bucket.
                if (ketqua[1].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                {
                    foreach (var item in ketqua[1].DANH_SACH_GIAO_DICH_VAT_TU.Where(w => w.VAT_TU != null).Where(w => w.VAT_TU.TCMR == 1).Where(w => w.IS_ACTIVE == 0).GroupBy(d => d.VAT_TU.VAT_TU_ID).Select(g => new ResultLine
                    {
                        Value = g.Sum(s => s.SO_LUONG),
                        Name = g.First().VAT_TU.TEN_VAT_TU,
                        VatTuID = (decimal?)g.First().VAT_TU.VAT_TU_ID,
                    }))
                    {
                        giaodich2.Add(item);
                    }
                }
                // giao dịch số 3
                var giaodich3 = new List<ResultLine>();
                // This applies the same rules to the type 5 bucket.
                if (ketqua[2].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                {
                    foreach (var item in ketqua[2].DANH_SACH_GIAO_DICH_VAT_TU.Where(w => w.VAT_TU != null).Where(w => w.VAT_TU.TCMR == 1).Where(w => w.IS_ACTIVE == 0).GroupBy(d => d.VAT_TU.VAT_TU_ID).Select(g => new ResultLine
                    {
                        Value = g.Sum(s => s.SO_LUONG),
                        Name = g.First().VAT_TU.TEN_VAT_TU,
                        VatTuID = (decimal?)g.First().VAT_TU.VAT_TU_ID,
                    }))
                    {
                        giaodich3.Add(item);
                    }
                }
                // giao dịch số 4
                var giaodich4 = new List<ResultLine>();
                // This applies the same rules to the type 6 bucket.
                if (ketqua[3].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                {
                    foreach (var item in ketqua[3].DANH_SACH_GIAO_DICH_VAT_TU.Where(w => w.VAT_TU != null).Where(w => w.VAT_TU.TCMR == 1).Where(w => w.IS_ACTIVE == 0).GroupBy(d => d.VAT_TU.VAT_TU_ID).Select(g => new ResultLine
                    {
                        Value = g.Sum(s => s.SO_LUONG),
                        Name = g.First().VAT_TU.TEN_VAT_TU,
                        VatTuID = (decimal?)g.First().VAT_TU.VAT_TU_ID,
                    }))
                    {
                        giaodich4.Add(item);
                    }
                }
                // giao dịch số 5
                var giaodich5 = new List<ResultLine>();
                // This applies the same rules to the type 7 bucket.
                if (ketqua[4].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                {
                    foreach (var item in ketqua[4].DANH_SACH_GIAO_DICH_VAT_TU.Where(w => w.VAT_TU != null).Where(w => w.VAT_TU.TCMR == 1).Where(w => w.IS_ACTIVE == 0).GroupBy(d => d.VAT_TU.VAT_TU_ID).Select(g => new ResultLine
                    {
                        Value = g.Sum(s => s.SO_LUONG),
                        Name = g.First().VAT_TU.TEN_VAT_TU,
                        VatTuID = (decimal?)g.First().VAT_TU.VAT_TU_ID,
                    }))
                    {
                        giaodich5.Add(item);
                    }
                }
                // giao dịch số 6
                var giaodich6 = new List<ResultLine>();
                // This applies the same rules to the type 8 bucket, the last one filled.
                if (ketqua[5].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                {
                    foreach (var item in ketqua[5].DANH_SACH_GIAO_DICH_VAT_TU.Where(w => w.VAT_TU != null).Where(w => w.VAT_TU.TCMR == 1).Where(w => w.IS_ACTIVE == 0).GroupBy(d => d.VAT_TU.VAT_TU_ID).Select(g => new ResultLine
                    {
                        Value = g.Sum(s => s.SO_LUONG),
                        Name = g.First().VAT_TU.TEN_VAT_TU,
                        VatTuID = (decimal?)g.First().VAT_TU.VAT_TU_ID,
                    }))
                    {
                        giaodich6.Add(item);
                    }
                }

                // Added in this order, result[0] holds the totals for types 1 to 3, and result[1]
                // through result[5] hold types 4 to 8. The inner lists carry no type label, so
                // position is the only link back to the type.
                result.Add(giaodich1);
                result.Add(giaodich2);
                result.Add(giaodich3);
                result.Add(giaodich4);
                result.Add(giaodich5);
                result.Add(giaodich6);
                return result;
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                // A throw with no operand rethrows the same exception with its original stack
                // trace. Reading the message above does not change what the caller receives.
                throw;
            }
        }

    }
}
