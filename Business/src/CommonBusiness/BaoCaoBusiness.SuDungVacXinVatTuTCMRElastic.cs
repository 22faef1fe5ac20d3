/*
 * Builds a per-lot report of vaccine and supply use from transactions stored in an Elasticsearch
 * index. A single query filters by unit, three store IDs and an inclusive NGAY_DUYET range, and
 * each hit is cut down to its transaction kind and its item rows. A loop then sorts those rows
 * into six fixed buckets by kind. One of two branches turns every bucket into a list of ResultLine
 * totals, and LOAI_VAC_XIN decides which item filter that branch uses. The buckets, the per-bucket
 * lists and the outer result are all local to one call, so nothing carries over between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Business;
using Model;
using Newtonsoft.Json;
using Dapper;
using Newtonsoft.Json.Linq;
using DAL.Mongo;
using MongoDB.Driver.Core.Operations;
using System.Data;
using System.Data.Common;
using Business.CommonBusiness.Elasticsearch;
using Nest;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns six lists in fixed order: kinds 1 to 3 merged, then kinds 4, 5, 6, 7 and 8. Each
        /// list holds one line per lot of an item, totalled over active rows. Callers read the
        /// lists by position, so that order must stay as it is.
        /// </summary>
        public List<List<ResultLine>> LayDuLieuBaoCaoSuDungVacXinVatTuTCMRElastic(BaoCaoSearchBO SearchParam)
        {
            // re stays empty until the end of whichever branch runs, and that branch then adds
            // exactly six lists at once. If anything throws before that point, the method returns
            // nothing at all rather than a short list.
            List<List<ResultLine>> re = new List<List<ResultLine>>();
            // Any exception is passed on to the caller, so callers that read positions 0 to 5
            // never get an outer list without its six lists.
            try
            {
                // The transactions are read from this index name. Every condition below sits in
                // one Must clause, so a document must satisfy all of them.
                string defaultIndex = "tc_gd";
                // The unit filter is an exact term on DVT.ID, while the store fields use match
                // phrase. A store ID is converted with ToString, so a value of zero still searches
                // for "0" and is not a wildcard. The hits are read in pages of 1000 through a
                // scroll until every matching document is read.
                var res = GetElasticClient().Search<GIAODICH>(s => s
                    .Index(defaultIndex)
                    .Size(1000)
                    .Scroll("1m")
                    .Query(q => q
                        .Bool(b => b
                            .Must(mb => mb
                                .Term("DVT.ID", SearchParam.LOAI_DVT.ToString())
                                , mbs => mbs
                            .MatchPhrase(np => np
                                .Field("KHO_LAY_VAC_XIN.ID")
                                .Query(SearchParam.KHO_LAY_VAC_XIN_ID.ToString())
                                ), mbs => mbs
                            .MatchPhrase(np => np
                                .Field("KHO_CHUYEN_DEN.ID")
                                .Query(SearchParam.KHO_CHUYEN_DEN_ID.ToString())
                                ), mbs => mbs
                            .MatchPhrase(np => np
                                .Field("KHO_CHUYEN_NHAN_DEN.ID")
                                .Query(SearchParam.KHO_CHUYEN_NHAN_DEN_ID.ToString())
                                ), mbs => mbs
                            .TermRange(c => c
                                .Field("NGAY_DUYET").GreaterThanOrEquals(SearchParam.DATE_FROM.ToString())
                                ), mbs => mbs
                            .TermRange(c => c
                                .Field("NGAY_DUYET").LessThanOrEquals(SearchParam.DATE_TO.ToString())
                                )
                                )
                            )
                        )
                    );
                // The hits end up in one in-memory List, so all later steps work on memory rather
                // than on the index. Memory use therefore grows with the number of transactions
                // that match the filters and the date range.
                List<GIAODICH> giaodich = ReadScroll(GetElasticClient(), res);
                // Only the transaction kind and its item rows are kept. Every other field of the
                // indexed document is not needed below.
                IEnumerable<DANHSACHGIAODICH> DSGD = giaodich.Select(l => new DANHSACHGIAODICH
                {
                    LOAI_GIAO_DICH = l.LOAI_GIAO_DICH,
                    DANH_SACH_GIAO_DICH_VAT_TU = l.DANH_SACH_GIAO_DICH_VAT_TU
                });
                // These six buckets are built before sorting because the loop and both report
                // branches reach them by index 0 to 5. Adding, removing or reordering a bucket
                // shifts every later index.
                List<DANHSACHGIAODICH> giaodichFakeVatTuQuocGia = new List<DANHSACHGIAODICH>();
                // Bucket 0 gathers kinds 1, 2 and 3. Its LOAI_GIAO_DICH value is only a label and
                // is never compared in this method.
                giaodichFakeVatTuQuocGia.Add(new DANHSACHGIAODICH()
                {
                    LOAI_GIAO_DICH = 123,
                    DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>()
                });

                // Buckets 1 to 5 each hold exactly one kind, from 4 to 8, in that order.
                giaodichFakeVatTuQuocGia.Add(new DANHSACHGIAODICH()
                {
                    LOAI_GIAO_DICH = 4,
                    DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>()
                });

                // Bucket 2 takes kind 5. No bucket's LOAI_GIAO_DICH is ever read back, so which
                // kind lands where depends only on the index used in the loop below.
                giaodichFakeVatTuQuocGia.Add(new DANHSACHGIAODICH()
                {
                    LOAI_GIAO_DICH = 5,
                    DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>()
                });

                // Bucket 3 takes kind 6. Its index 3 must match both the loop's target for kind 6
                // and the lstBC_3 blocks in both branches that read it.
                giaodichFakeVatTuQuocGia.Add(new DANHSACHGIAODICH()
                {
                    LOAI_GIAO_DICH = 6,
                    DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>()
                });

                // Bucket 4 takes kind 7, and both branches read it later as
                // giaodichFakeVatTuQuocGia[4] when they build lstBC_4.
                giaodichFakeVatTuQuocGia.Add(new DANHSACHGIAODICH()
                {
                    LOAI_GIAO_DICH = 7,
                    DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>()
                });

                // Bucket 5 is the last and takes kind 8. A further kind would need its own bucket
                // here, a case in the loop, and a block and a re.Add in each report branch.
                giaodichFakeVatTuQuocGia.Add(new DANHSACHGIAODICH()
                {
                    LOAI_GIAO_DICH = 8,
                    DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>()
                });

                // A transaction of any kind outside 1 to 8 falls through every branch and is left
                // out of the report.
                foreach (var item in DSGD)
                {
                    // AddRange copies item rows into the bucket's list. A null
                    // DANH_SACH_GIAO_DICH_VAT_TU throws here, which ends the whole report through
                    // the catch.
                    if (item.LOAI_GIAO_DICH == 1 || item.LOAI_GIAO_DICH == 2 || item.LOAI_GIAO_DICH == 3)
                    {
                        // Rows of kinds 1, 2 and 3 are mixed in one list before grouping. So a lot
                        // seen under kind 1 and again under kind 3, with the same item and expiry,
                        // comes out as one summed line, not two.
                        giaodichFakeVatTuQuocGia[0].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(item.DANH_SACH_GIAO_DICH_VAT_TU);
                    }
                    else if (item.LOAI_GIAO_DICH == 4)
                    {
                        // DSGD is a deferred Select, so each pass of this loop builds its
                        // projected object from giaodich on demand. The projection runs only once,
                        // because this is the only place DSGD is enumerated.
                        giaodichFakeVatTuQuocGia[1].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(item.DANH_SACH_GIAO_DICH_VAT_TU);
                    }
                    else if (item.LOAI_GIAO_DICH == 5)
                    {
                        // The else-if chain stops at the first kind that matches, so a
                        // transaction's rows go into at most one bucket and are never counted
                        // twice.
                        giaodichFakeVatTuQuocGia[2].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(item.DANH_SACH_GIAO_DICH_VAT_TU);
                    }
                    else if (item.LOAI_GIAO_DICH == 6)
                    {
                        // Kind 6 rows go to position 3.
                        giaodichFakeVatTuQuocGia[3].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(item.DANH_SACH_GIAO_DICH_VAT_TU);
                    }
                    else if (item.LOAI_GIAO_DICH == 7)
                    {
                        // Kind 7 rows go to position 4.
                        giaodichFakeVatTuQuocGia[4].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(item.DANH_SACH_GIAO_DICH_VAT_TU);
                    }
                    else if (item.LOAI_GIAO_DICH == 8)
                    {
                        // Kind 8 rows go to position 5. Inside each bucket, rows stay in the order
                        // the search returned their transactions, and that order later fixes the
                        // order of the result lines.
                        giaodichFakeVatTuQuocGia[5].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(item.DANH_SACH_GIAO_DICH_VAT_TU);
                    }
                }

                // When a vaccine type is given, rows are matched on VACXINDUNGCU. A value of zero
                // means no type was chosen, and rows are then matched on the two TCMR groups
                // instead.
                if (SearchParam.LOAI_VAC_XIN != 0)
                {
                    //BC_0
                    List<ResultLine> lstBC_0 = new List<ResultLine>();
                    // An empty bucket still produces an empty list at its position, so the result
                    // keeps six entries.
                    if (giaodichFakeVatTuQuocGia[0].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                    {
                        // Rows with no VAT_TU are dropped before anything reads VAT_TU's fields.
                        // Only rows with IS_ACTIVE equal to 0 are counted.
                        var lstStoreBc0 = (from l in giaodichFakeVatTuQuocGia[0].DANH_SACH_GIAO_DICH_VAT_TU
                                           where l.VAT_TU != null
                                           && l.VAT_TU.VACXINDUNGCU == SearchParam.LOAI_VAC_XIN
                                           && l.IS_ACTIVE == 0
                                           group l by new { l.SO_LO, l.VAT_TU_ID, l.HAN_DUNG } into g
                                           select new
                                           {
                                               // Rows sharing lot, item ID and expiry date are
                                               // summed. For example, lot A of item 7 appears as
                                               // 100 in one transaction and 50 in another, both
                                               // with the same expiry date, which gives one line of
                                               // 150. If the expiry dates differ, the result is two
                                               // lines instead.
                                               value = g.Sum(s => s.SO_LUONG),
                                               name = g.First().VAT_TU.TEN_VAT_TU,
                                               vat_tu_id = g.First().VAT_TU.VAT_TU_ID,
                                               so_lo = g.First().SO_LO,
                                               han_dung = g.Min(s => s.HAN_DUNG)
                                           });
                        // Result lines keep the order in which groups first appear in the bucket.
                        // No sorting is applied.
                        foreach (var item in lstStoreBc0)
                        {
                            // Name and VatTuID come from the first row of the group, and VatTuID
                            // is read from VAT_TU rather than from the grouping key. Because
                            // HAN_DUNG is part of the key, the minimum taken above always equals
                            // the group's own date.
                            ResultLine lstStoreBc0_ResultLine = new ResultLine()
                            {
                                Value = item.value,
                                Name = item.name,
                                VatTuID = item.vat_tu_id,
                                SO_LO = item.so_lo,
                                HAN_DUNG = item.han_dung.ToLocalTime(),
                            };
                            // Each group gives exactly one line. lstBC_0 therefore ends with as
                            // many lines as there are distinct lot, item and expiry keys among the
                            // rows that passed the filter.
                            lstBC_0.Add(lstStoreBc0_ResultLine);
                        }
                    }

                    //BC_1
                    List<ResultLine> lstBC_1 = new List<ResultLine>();
                    // Same totals as bucket 0, for transaction kind 4.
                    if (giaodichFakeVatTuQuocGia[1].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                    {
                        // This query is deferred and runs only when the foreach below enumerates
                        // it. An exception from the filter, the grouping or the sum therefore
                        // appears at that foreach, not on this line.
                        var lstStoreBc1 = (from l in giaodichFakeVatTuQuocGia[1].DANH_SACH_GIAO_DICH_VAT_TU
                                           where l.VAT_TU != null
                                           && l.VAT_TU.VACXINDUNGCU == SearchParam.LOAI_VAC_XIN
                                           && l.IS_ACTIVE == 0
                                           group l by new { l.SO_LO, l.VAT_TU_ID, l.HAN_DUNG } into g
                                           select new
                                           {
                                               // A group is never empty, so the sum always has at
                                               // least one term and First() in the lines below
                                               // always finds a row.
                                               value = g.Sum(s => s.SO_LUONG),
                                               name = g.First().VAT_TU.TEN_VAT_TU,
                                               vat_tu_id = g.First().VAT_TU.VAT_TU_ID,
                                               so_lo = g.First().SO_LO,
                                               han_dung = g.Min(s => s.HAN_DUNG),
                                           });
                        // Enumerating lstStoreBc1 here is the step that actually filters, groups
                        // and sums the kind 4 rows.
                        foreach (var item in lstStoreBc1)
                        {
                            // The fields copy across one to one except HAN_DUNG. ToLocalTime moves
                            // the stored expiry into the time zone of the machine running the
                            // code.
                            ResultLine lstStoreBc1_ResultLine = new ResultLine()
                            {
                                Value = item.value,
                                Name = item.name,
                                VatTuID = item.vat_tu_id,
                                SO_LO = item.so_lo,
                                HAN_DUNG = item.han_dung.ToLocalTime(),
                            };
                            // An item with no active rows, or whose VACXINDUNGCU differs from
                            // LOAI_VAC_XIN, never reaches this Add. It is missing from lstBC_1
                            // rather than listed with a zero.
                            lstBC_1.Add(lstStoreBc1_ResultLine);
                        }
                    }

                    //BC_2
                    List<ResultLine> lstBC_2 = new List<ResultLine>();
                    // Same totals for transaction kind 5.
                    if (giaodichFakeVatTuQuocGia[2].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                    {
                        // The grouping key is an anonymous type, which compares its three parts by
                        // value. Two kind 5 rows share a line only when SO_LO, the row's own
                        // VAT_TU_ID and HAN_DUNG are all equal.
                        var lstStoreBc2 = (from l in giaodichFakeVatTuQuocGia[2].DANH_SACH_GIAO_DICH_VAT_TU
                                           where l.VAT_TU != null
                                           && l.VAT_TU.VACXINDUNGCU == SearchParam.LOAI_VAC_XIN
                                           && l.IS_ACTIVE == 0
                                           group l by new { l.SO_LO, l.VAT_TU_ID, l.HAN_DUNG } into g
                                           select new
                                           {
                                               // Example: two active rows of 30 and 20 with the
                                               // same key, plus a row of 10 with IS_ACTIVE not 0,
                                               // give a value of 50. The inactive row is dropped
                                               // before grouping.
                                               value = g.Sum(s => s.SO_LUONG),
                                               name = g.First().VAT_TU.TEN_VAT_TU,
                                               vat_tu_id = g.First().VAT_TU.VAT_TU_ID,
                                               so_lo = g.First().SO_LO,
                                               han_dung = g.Min(s => s.HAN_DUNG),
                                           });
                        // The kind 5 query runs here.
                        foreach (var item in lstStoreBc2)
                        {
                            // Name is TEN_VAT_TU from the first row of the group. Later rows in
                            // the same group are not checked, even if they carry different VAT_TU
                            // data.
                            ResultLine lstStoreBc2_ResultLine = new ResultLine()
                            {
                                Value = item.value,
                                Name = item.name,
                                VatTuID = item.vat_tu_id,
                                SO_LO = item.so_lo,
                                HAN_DUNG = item.han_dung.ToLocalTime(),
                            };
                            // lstBC_2 fills position 2 of the result, for kind 5.
                            lstBC_2.Add(lstStoreBc2_ResultLine);
                        }
                    }

                    //BC_3
                    List<ResultLine> lstBC_3 = new List<ResultLine>();
                    // Same totals for transaction kind 6.
                    if (giaodichFakeVatTuQuocGia[3].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                    {
                        // For kind 6, VACXINDUNGCU must equal LOAI_VAC_XIN exactly. This branch
                        // runs only for a non-zero type, so rows whose VACXINDUNGCU is 0 can never
                        // match here.
                        var lstStoreBc3 = (from l in giaodichFakeVatTuQuocGia[3].DANH_SACH_GIAO_DICH_VAT_TU
                                           where l.VAT_TU != null
                                           && l.VAT_TU.VACXINDUNGCU == SearchParam.LOAI_VAC_XIN
                                           && l.IS_ACTIVE == 0
                                           group l by new { l.SO_LO, l.VAT_TU_ID, l.HAN_DUNG } into g
                                           select new
                                           {
                                               // The same lot, item and expiry seen under kind 6
                                               // and under kind 7 sits in different buckets. It is
                                               // summed separately and shows up as one line in
                                               // position 3 and another in position 4.
                                               value = g.Sum(s => s.SO_LUONG),
                                               name = g.First().VAT_TU.TEN_VAT_TU,
                                               vat_tu_id = g.First().VAT_TU.VAT_TU_ID,
                                               so_lo = g.First().SO_LO,
                                               han_dung = g.Min(s => s.HAN_DUNG),
                                           });
                        // lstStoreBc3 is a deferred query, so enumerating it a second time would
                        // redo the whole filter and grouping. It is enumerated only here.
                        foreach (var item in lstStoreBc3)
                        {
                            // so_lo comes from the first row, but it always equals the key's
                            // SO_LO, because every row in the group shares it.
                            ResultLine lstStoreBc3_ResultLine = new ResultLine()
                            {
                                Value = item.value,
                                Name = item.name,
                                VatTuID = item.vat_tu_id,
                                SO_LO = item.so_lo,
                                HAN_DUNG = item.han_dung.ToLocalTime(),
                            };
                            // lstBC_3 becomes position 3, for kind 6.
                            lstBC_3.Add(lstStoreBc3_ResultLine);
                        }
                    }

                    //BC_4
                    List<ResultLine> lstBC_4 = new List<ResultLine>();
                    // Same totals for transaction kind 7.
                    if (giaodichFakeVatTuQuocGia[4].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                    {
                        // For kind 7, the IS_ACTIVE test is exact equality with 0, so any other
                        // value, not only 1, excludes a row.
                        var lstStoreBc4 = (from l in giaodichFakeVatTuQuocGia[4].DANH_SACH_GIAO_DICH_VAT_TU
                                           where l.VAT_TU != null
                                           && l.VAT_TU.VACXINDUNGCU == SearchParam.LOAI_VAC_XIN
                                           && l.IS_ACTIVE == 0
                                           group l by new { l.SO_LO, l.VAT_TU_ID, l.HAN_DUNG } into g
                                           select new
                                           {
                                               // SO_LUONG is summed across every kind 7 transaction
                                               // in the date range, not per transaction, because
                                               // the bucket has already merged their rows.
                                               value = g.Sum(s => s.SO_LUONG),
                                               name = g.First().VAT_TU.TEN_VAT_TU,
                                               vat_tu_id = g.First().VAT_TU.VAT_TU_ID,
                                               so_lo = g.First().SO_LO,
                                               han_dung = g.Min(s => s.HAN_DUNG),
                                           });
                        // The kind 7 query runs here.
                        foreach (var item in lstStoreBc4)
                        {
                            // A new ResultLine is built for each group, so no line object is
                            // shared between lines or between lists.
                            ResultLine lstStoreBc4_ResultLine = new ResultLine()
                            {
                                Value = item.value,
                                Name = item.name,
                                VatTuID = item.vat_tu_id,
                                SO_LO = item.so_lo,
                                HAN_DUNG = item.han_dung.ToLocalTime(),
                            };
                            // lstBC_4 becomes position 4, for kind 7.
                            lstBC_4.Add(lstStoreBc4_ResultLine);
                        }
                    }

                    //BC_5
                    List<ResultLine> lstBC_5 = new List<ResultLine>();
                    // Same totals for transaction kind 8.
                    if (giaodichFakeVatTuQuocGia[5].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                    {
                        // Kind 8 is the only kind in the last bucket, so these totals cover kind 8
                        // rows alone.
                        var lstStoreBc5 = (from l in giaodichFakeVatTuQuocGia[5].DANH_SACH_GIAO_DICH_VAT_TU
                                           where l.VAT_TU != null
                                           && l.VAT_TU.VACXINDUNGCU == SearchParam.LOAI_VAC_XIN
                                           && l.IS_ACTIVE == 0
                                           group l by new { l.SO_LO, l.VAT_TU_ID, l.HAN_DUNG } into g
                                           select new
                                           {
                                               // Example: three kind 8 rows for the same lot and
                                               // item with one expiry date, with quantities 5, 5
                                               // and 10, give a single line with value 20.
                                               value = g.Sum(s => s.SO_LUONG),
                                               name = g.First().VAT_TU.TEN_VAT_TU,
                                               vat_tu_id = g.First().VAT_TU.VAT_TU_ID,
                                               so_lo = g.First().SO_LO,
                                               han_dung = g.Min(s => s.HAN_DUNG),
                                           });
                        // The kind 8 query runs here.
                        foreach (var item in lstStoreBc5)
                        {
                            ResultLine lstStoreBc5_ResultLine = new ResultLine()
                            {
                                Value = item.value,
                                Name = item.name,
                                VatTuID = item.vat_tu_id,
                                SO_LO = item.so_lo,
                                HAN_DUNG = item.han_dung.ToLocalTime(),
                            };
                            // lstBC_5, the kind 8 list, takes position 5, the last slot of re.
                            lstBC_5.Add(lstStoreBc5_ResultLine);
                        }
                    }

                    // The position in re is the bucket index, and this order matches the one in
                    // the other branch.
                    re.Add(lstBC_0);
                    // Each list is added even when it is empty. After these six calls re.Count is
                    // 6, and index i always holds the totals of bucket i.
                    re.Add(lstBC_1);
                    re.Add(lstBC_2);
                    re.Add(lstBC_3);
                    re.Add(lstBC_4);
                    re.Add(lstBC_5);
                }
                else
                {
                    //BC_0
                    List<ResultLine> lstBC_0 = new List<ResultLine>();
                    // With no vaccine type given, items in TCMR group 1 or group 2 are both
                    // counted. Items with any other TCMR value are left out.
                    if (giaodichFakeVatTuQuocGia[0].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                    {
                        // Only the filter differs from the typed branch. Grouping, the active-row
                        // check and the output fields are the same, so a change to one branch
                        // usually belongs in both.
                        var lstStoreBc0 = (from l in giaodichFakeVatTuQuocGia[0].DANH_SACH_GIAO_DICH_VAT_TU
                                           where l.VAT_TU != null
                                           && (l.VAT_TU.TCMR == 1 || l.VAT_TU.TCMR == 2)
                                           && l.IS_ACTIVE == 0
                                           group l by new { l.SO_LO, l.VAT_TU_ID, l.HAN_DUNG } into g
                                           select new
                                           {
                                               // Example: in bucket 0, an item with TCMR 1 and
                                               // another with TCMR 2 both pass the filter. They
                                               // still give separate lines, because VAT_TU_ID is
                                               // part of the key. An item with TCMR 0 or 3 is
                                               // dropped.
                                               value = g.Sum(s => s.SO_LUONG),
                                               name = g.First().VAT_TU.TEN_VAT_TU,
                                               vat_tu_id = g.First().VAT_TU.VAT_TU_ID,
                                               so_lo = g.First().SO_LO,
                                               han_dung = g.Min(s => s.HAN_DUNG)
                                           });
                        // This foreach runs the bucket 0 query. In this branch the rows'
                        // VACXINDUNGCU values play no part.
                        foreach (var item in lstStoreBc0)
                        {
                            // The mapping is the same as in the typed branch, including the
                            // ToLocalTime step on HAN_DUNG.
                            ResultLine lstStoreBc0_ResultLine = new ResultLine()
                            {
                                Value = item.value,
                                Name = item.name,
                                VatTuID = item.vat_tu_id,
                                SO_LO = item.so_lo,
                                HAN_DUNG = item.han_dung.ToLocalTime(),
                            };
                            // lstBC_0 here again covers kinds 1 to 3 together.
                            lstBC_0.Add(lstStoreBc0_ResultLine);
                        }
                    }

                    //BC_1
                    List<ResultLine> lstBC_1 = new List<ResultLine>();
                    // Kind 4, both groups.
                    if (giaodichFakeVatTuQuocGia[1].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                    {
                        // The parentheses around the two TCMR tests matter. Without them && binds
                        // tighter than ||, so a row with a null VAT_TU would reach VAT_TU.TCMR ==
                        // 2 and throw, and TCMR 1 rows would skip the IS_ACTIVE test.
                        var lstStoreBc1 = (from l in giaodichFakeVatTuQuocGia[1].DANH_SACH_GIAO_DICH_VAT_TU
                                           where l.VAT_TU != null
                                           && (l.VAT_TU.TCMR == 1 || l.VAT_TU.TCMR == 2)
                                           && l.IS_ACTIVE == 0
                                           group l by new { l.SO_LO, l.VAT_TU_ID, l.HAN_DUNG } into g
                                           select new
                                           {
                                               // TCMR is not part of the key, so items from group 1
                                               // and group 2 stay on separate lines only because
                                               // their lot, item ID or expiry differ.
                                               value = g.Sum(s => s.SO_LUONG),
                                               name = g.First().VAT_TU.TEN_VAT_TU,
                                               vat_tu_id = g.First().VAT_TU.VAT_TU_ID,
                                               so_lo = g.First().SO_LO,
                                               han_dung = g.Min(s => s.HAN_DUNG),
                                           });
                        // The kind 4 query for this branch runs here.
                        foreach (var item in lstStoreBc1)
                        {
                            ResultLine lstStoreBc1_ResultLine = new ResultLine()
                            {
                                Value = item.value,
                                Name = item.name,
                                VatTuID = item.vat_tu_id,
                                SO_LO = item.so_lo,
                                HAN_DUNG = item.han_dung.ToLocalTime(),
                            };
                            // Position 1 again holds kind 4, as it does in the typed branch.
                            lstBC_1.Add(lstStoreBc1_ResultLine);
                        }
                    }

                    //BC_2
                    List<ResultLine> lstBC_2 = new List<ResultLine>();
                    // Kind 5, both groups.
                    if (giaodichFakeVatTuQuocGia[2].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                    {
                        // For kind 5, a row whose item has TCMR 1 passes here whatever its
                        // VACXINDUNGCU is, since LOAI_VAC_XIN is zero in this branch and is never
                        // tested.
                        var lstStoreBc2 = (from l in giaodichFakeVatTuQuocGia[2].DANH_SACH_GIAO_DICH_VAT_TU
                                           where l.VAT_TU != null
                                           && (l.VAT_TU.TCMR == 1 || l.VAT_TU.TCMR == 2)
                                           && l.IS_ACTIVE == 0
                                           group l by new { l.SO_LO, l.VAT_TU_ID, l.HAN_DUNG } into g
                                           select new
                                           {
                                               // Example: two rows of 40 and 15 with the same key,
                                               // where the row of 15 has a null VAT_TU, give a
                                               // value of 40. The null row is filtered out before
                                               // grouping.
                                               value = g.Sum(s => s.SO_LUONG),
                                               name = g.First().VAT_TU.TEN_VAT_TU,
                                               vat_tu_id = g.First().VAT_TU.VAT_TU_ID,
                                               so_lo = g.First().SO_LO,
                                               han_dung = g.Min(s => s.HAN_DUNG),
                                           });
                        // The filter, grouping and sum for kind 5 run here.
                        foreach (var item in lstStoreBc2)
                        {
                            ResultLine lstStoreBc2_ResultLine = new ResultLine()
                            {
                                Value = item.value,
                                Name = item.name,
                                VatTuID = item.vat_tu_id,
                                SO_LO = item.so_lo,
                                HAN_DUNG = item.han_dung.ToLocalTime(),
                            };
                            // lstBC_2 goes to position 2, for kind 5.
                            lstBC_2.Add(lstStoreBc2_ResultLine);
                        }
                    }

                    //BC_3
                    List<ResultLine> lstBC_3 = new List<ResultLine>();
                    // Kind 6, both groups.
                    if (giaodichFakeVatTuQuocGia[3].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                    {
                        // A kind 6 bucket that has rows but none that pass the filter still gives
                        // an empty lstBC_3, the same result as an empty bucket.
                        var lstStoreBc3 = (from l in giaodichFakeVatTuQuocGia[3].DANH_SACH_GIAO_DICH_VAT_TU
                                           where l.VAT_TU != null
                                           && (l.VAT_TU.TCMR == 1 || l.VAT_TU.TCMR == 2)
                                           && l.IS_ACTIVE == 0
                                           group l by new { l.SO_LO, l.VAT_TU_ID, l.HAN_DUNG } into g
                                           select new
                                           {
                                               // Here too a line's value covers only rows with
                                               // IS_ACTIVE equal to 0, summed across every kind 6
                                               // transaction that was read.
                                               value = g.Sum(s => s.SO_LUONG),
                                               name = g.First().VAT_TU.TEN_VAT_TU,
                                               vat_tu_id = g.First().VAT_TU.VAT_TU_ID,
                                               so_lo = g.First().SO_LO,
                                               han_dung = g.Min(s => s.HAN_DUNG),
                                           });
                        // The kind 6 query runs here.
                        foreach (var item in lstStoreBc3)
                        {
                            ResultLine lstStoreBc3_ResultLine = new ResultLine()
                            {
                                Value = item.value,
                                Name = item.name,
                                VatTuID = item.vat_tu_id,
                                SO_LO = item.so_lo,
                                HAN_DUNG = item.han_dung.ToLocalTime(),
                            };
                            // lstBC_3 becomes position 3, for kind 6.
                            lstBC_3.Add(lstStoreBc3_ResultLine);
                        }
                    }

                    //BC_4
                    List<ResultLine> lstBC_4 = new List<ResultLine>();
                    // Kind 7, both groups.
                    if (giaodichFakeVatTuQuocGia[4].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                    {
                        // For kind 7, rows must be active and belong to TCMR group 1 or 2. All
                        // three tests must hold for a row to be counted.
                        var lstStoreBc4 = (from l in giaodichFakeVatTuQuocGia[4].DANH_SACH_GIAO_DICH_VAT_TU
                                           where l.VAT_TU != null
                                           && (l.VAT_TU.TCMR == 1 || l.VAT_TU.TCMR == 2)
                                           && l.IS_ACTIVE == 0
                                           group l by new { l.SO_LO, l.VAT_TU_ID, l.HAN_DUNG } into g
                                           select new
                                           {
                                               // Example: one lot of a TCMR 2 item appears with two
                                               // different expiry dates under kind 7. Because
                                               // HAN_DUNG is part of the key, it gives two lines.
                                               value = g.Sum(s => s.SO_LUONG),
                                               name = g.First().VAT_TU.TEN_VAT_TU,
                                               vat_tu_id = g.First().VAT_TU.VAT_TU_ID,
                                               so_lo = g.First().SO_LO,
                                               han_dung = g.Min(s => s.HAN_DUNG),
                                           });
                        // The kind 7 query runs here.
                        foreach (var item in lstStoreBc4)
                        {
                            ResultLine lstStoreBc4_ResultLine = new ResultLine()
                            {
                                Value = item.value,
                                Name = item.name,
                                VatTuID = item.vat_tu_id,
                                SO_LO = item.so_lo,
                                HAN_DUNG = item.han_dung.ToLocalTime(),
                            };
                            // lstBC_4 becomes position 4, for kind 7.
                            lstBC_4.Add(lstStoreBc4_ResultLine);
                        }
                    }

                    //BC_5
                    List<ResultLine> lstBC_5 = new List<ResultLine>();
                    // Kind 8, both groups.
                    if (giaodichFakeVatTuQuocGia[5].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                    {
                        // Kind 8 is the last bucket. Its rows are filtered on the TCMR groups the
                        // same way as the earlier kinds.
                        var lstStoreBc5 = (from l in giaodichFakeVatTuQuocGia[5].DANH_SACH_GIAO_DICH_VAT_TU
                                           where l.VAT_TU != null
                                           && (l.VAT_TU.TCMR == 1 || l.VAT_TU.TCMR == 2)
                                           && l.IS_ACTIVE == 0
                                           group l by new { l.SO_LO, l.VAT_TU_ID, l.HAN_DUNG } into g
                                           select new
                                           {
                                               // The value is the sum of SO_LUONG over the group's
                                               // active kind 8 rows, and the name comes from the
                                               // first of those rows.
                                               value = g.Sum(s => s.SO_LUONG),
                                               name = g.First().VAT_TU.TEN_VAT_TU,
                                               vat_tu_id = g.First().VAT_TU.VAT_TU_ID,
                                               so_lo = g.First().SO_LO,
                                               han_dung = g.Min(s => s.HAN_DUNG),
                                           });
                        // The kind 8 query runs here.
                        foreach (var item in lstStoreBc5)
                        {
                            ResultLine lstStoreBc5_ResultLine = new ResultLine()
                            {
                                Value = item.value,
                                Name = item.name,
                                VatTuID = item.vat_tu_id,
                                SO_LO = item.so_lo,
                                HAN_DUNG = item.han_dung.ToLocalTime(),
                            };
                            // lstBC_5 becomes position 5, the last of the six lists.
                            lstBC_5.Add(lstStoreBc5_ResultLine);
                        }
                    }

                    // The order here must stay identical to the typed branch so callers read the
                    // same positions.
                    re.Add(lstBC_0);
                    // Position i holds bucket i here as well, so each caller reads the same slots
                    // whichever branch ran.
                    re.Add(lstBC_1);
                    re.Add(lstBC_2);
                    re.Add(lstBC_3);
                    re.Add(lstBC_4);
                    re.Add(lstBC_5);
                }

                // This return is reached only after one branch has added its six lists, so the
                // returned list always has six entries.
                return re;
            }
            catch (Exception ex)
            {
                // Any failure is passed on to the caller.
                var t = ex.Message;
                // A bare throw passes on the same exception with its original stack trace. The
                // caller sees the exception that actually arose, not a wrapper around it.
                throw;
            }
        }
    }
}
