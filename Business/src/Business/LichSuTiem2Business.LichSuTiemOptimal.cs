/*
 * Builds reduced vaccination-history lists in memory and reactivates matching vaccination
 * documents in Elasticsearch. GetLichSuTiemOptimal filters the class's Entities against
 * dose-catalogue rows from the data layer. Each Delete method runs a few fixed searches and, for
 * every hit, builds one bool query from LstIsActiveQuery, a nested antigen clause and
 * Parametertest. It then runs an update-by-query that sets LST_IS_ACTIVE to 1 and MUI_TIEM_ID to a
 * fixed id, re-searches up to 500 documents with the same query and writes each one's nested
 * antigen list back.
 */
using Business.CommonBusiness.Elasticsearch;
using Model.TCMR;
using Nest;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        public List<LICH_SU_TIEM_2> GetLichSuTiemOptimal(LichSuTiemView input)
        {
            var lichSuTiemOptimal = new List<LICH_SU_TIEM_2>();
            // The date ordering comes before grouping, so taking the first record of each
            // vaccine/dose-order pair picks the earliest-dated one. For example, two records for
            // the same vaccine at dose 1 dated in March and May give the March record.
            var lichSuTiemListToUpdate = Entities.Where(o => o.NGAY_TIEM != null).OrderBy(o => o.NGAY_TIEM).GroupBy(o => new { o.VACXIN_ID, o.THU_TU_MUI_TIEM }, (key, g) => g.First()).ToList();
            // Catalogue doses matching this order and type filter are the ones whose history
            // records get dropped below, ordered by id.
            var dmMuiTiemList = dal.MUI_TIEM_2Dal.GetAll(x => (x.THU_TU_MUI_TIEM > 3 && x.THU_TU_MUI_TIEM <= 6 && x.LOAI_VACXIN == 2) || (x.THU_TU_MUI_TIEM > 3 && x.THU_TU_MUI_TIEM <= 2 && x.LOAI_VACXIN == 3)).OrderBy(x => x.MUI_TIEM_ID).ToList();
            // If no catalogue dose matches, the method returns an empty list, not the unfiltered
            // history.
            if (dmMuiTiemList != null && dmMuiTiemList.Count > 0)
            {
                var muiTiemIdsToRemove = dmMuiTiemList.Select(x => x.MUI_TIEM_ID).ToList();
                // Ascending dose order matters because the FirstOrDefault calls below depend on
                // it.
                var lichSuTiem = Entities.Where(x => !muiTiemIdsToRemove.Contains(x.MUI_TIEM_ID)).OrderBy(x => x.THU_TU_MUI_TIEM).ToList();
                // Any value other than true takes the else branch.
                if(input.IPV == true)
                {
                    // With the history sorted by dose order, this takes the lowest dose above 3
                    // for the input vaccine. For doses 1 to 5 that is dose 4.
                    lichSuTiemListToUpdate.Add(lichSuTiem.FirstOrDefault(x => x.VACXIN_ID == input.VACXIN_ID && x.THU_TU_MUI_TIEM > 3));
                }
                else
                {
                    // Because the list is sorted ascending, this is the vaccine's lowest-order
                    // record whenever any record is at or below the input order. An input order of
                    // 2 with doses 1, 2 and 3 yields dose 1.
                    lichSuTiemListToUpdate.Add(lichSuTiem.FirstOrDefault(x => x.VACXIN_ID == input.VACXIN_ID && x.THU_TU_MUI_TIEM <= input.THU_TU_MUI_TIEM));
                }
                // Except uses the element type's equality to remove both the earliest-dated
                // records and the one chosen above.
                lichSuTiemOptimal = lichSuTiem.Except(lichSuTiemListToUpdate).ToList();
            }
            return lichSuTiemOptimal;
        }

        public void DeleteElasticsearchLichSuTiemOptimalIPV(LichSuTiemView input)
        {
            var Client = ElasticsearchUtil.GetClient();
            // The three searches run independently with no size, so each returns Elasticsearch's
            // default page of hits. A document matching several of them is processed once per
            // match.
            var responses = new ISearchResponse<DoiTuongLichSuTiemBo>[]
            {
                Client.Search<DoiTuongLichSuTiemBo>(s => s.Index(ConstantElasticsearch.Index).Query(q => q.Term(t => t.Field(f => f.IPV).Value(1)))),
                Client.Search<DoiTuongLichSuTiemBo>(s => s.Index(ConstantElasticsearch.Index).Query(q => q.Range(r => r.Field(f => f.THU_TU_IPV).GreaterThanOrEquals(3)))),
                Client.Search<DoiTuongLichSuTiemBo>(s => s.Index(ConstantElasticsearch.Index).Query(q => q.Term(t => t.Field(f => f.LST_IS_ACTIVE).Value(0))))
            };

            foreach (var response in responses)
            {
                foreach (var doc in response.Documents)
                {
                    // The First() inside the field expression only lets NEST resolve the nested
                    // field path. It is not evaluated against data, and the term must match an
                    // element of LICH_SU_TIEM_KHANG_NGUYEN.
                    var query = LstIsActiveQuery(input)
                    && new QueryContainerDescriptor<DoiTuongLichSuTiemBo>().Nested(n => n
                        .Name("QueryNested")
                        .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                        .Query(nq => nq.Term(t => t.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID).Value(8))
                    )
                );

                    query &= Parametertest(doc.PARAMETER_TIEM);

                    if (query != null)
                    {
                        var client = ElasticsearchUtil.GetClient();
                        // Conflicts.Proceed makes version conflicts be counted rather than
                        // aborting the whole update-by-query.
                        client.UpdateByQuery<DoiTuongLichSuTiemBo>(e => e
                            .Index(ConstantElasticsearch.Index)
                            .Query(r => query)
                            .Conflicts(Conflicts.Proceed)
                            .Script(s => s
                                .Source("ctx._source.LST_IS_ACTIVE = params.LST_IS_ACTIVE; ctx._source.MUI_TIEM_ID = params.MUI_TIEM_ID")
                                .Params(p => p.Add("LST_IS_ACTIVE", 1).Add("MUI_TIEM_ID", 14))
                            )
                        );

                        // The same query is searched again, capped at 500 hits, to fetch documents
                        // for the per-document update.
                        var responsequery = client.Search<DoiTuongLichSuTiemBo>(a => a
                                .Size(500)
                                .Index(ConstantElasticsearch.Index)
                                .Query(q => query)
                            );
                        foreach (var doc1 in responsequery.Documents)
                        {
                            // DT_ID serves as the document id, and only the nested antigen list is
                            // sent as a partial document.
                            client.Update<DoiTuongLichSuTiemBo>(doc1.DT_ID.ToString(), u => u
                                .Index(ConstantElasticsearch.Index)
                                .Doc(new DoiTuongLichSuTiemBo { LICH_SU_TIEM_KHANG_NGUYEN = doc1.LICH_SU_TIEM_KHANG_NGUYEN })
                            );
                        }
                    }
                }
            }
        }

        public void DeleteElasticsearchLichSuTiemOptimal(LichSuTiemView input)
        {
            var Client = ElasticsearchUtil.GetClient();
            // This method differs from the IPV variant in its source searches, its nested
            // conditions and the MUI_TIEM_ID it writes.
            var responses = new ISearchResponse<DoiTuongLichSuTiemBo>[]
            {
                Client.Search<DoiTuongLichSuTiemBo>(s => s.Index(ConstantElasticsearch.Index).Query(q => q.Range(r => r.Field(f => f.THU_TU_MUI_TIEM).GreaterThanOrEquals(3)))),
                Client.Search<DoiTuongLichSuTiemBo>(s => s.Index(ConstantElasticsearch.Index).Query(q => q.Term(t => t.Field(f => f.LST_IS_ACTIVE).Value(0))))
            };

            foreach (var response in responses)
            {
                foreach (var doc in response.Documents)
                {
                    // Both nested conditions sit in one nested query, so the antigen id and the
                    // order above 3 must hold on the same element of LICH_SU_TIEM_KHANG_NGUYEN.
                    // For example, an element with antigen 3 at order 2 does not match even if
                    // another element has order 4.
                    var query = LstIsActiveQuery(input)
                    && new QueryContainerDescriptor<DoiTuongLichSuTiemBo>().Nested(n => n
                        .Name("QueryNested")
                        .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                        .Query(nq => nq.Term(t => t.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID).Value(3))
                            && nq.Range(r => r.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().THU_TU_MUI_TIEM_KHANG_NGUYEN).GreaterThan(3))
                        )
                    );

                    query &= Parametertest(doc.PARAMETER_TIEM);

                    if (query != null)
                    {
                        var client = ElasticsearchUtil.GetClient();
                        client.UpdateByQuery<DoiTuongLichSuTiemBo>(e => e
                            .Index(ConstantElasticsearch.Index)
                            .Query(r => query)
                            .Conflicts(Conflicts.Proceed)
                            .Script(s => s
                                .Source("ctx._source.LST_IS_ACTIVE = params.LST_IS_ACTIVE;ctx._source.MUI_TIEM_ID = params.MUI_TIEM_ID")
                                .Params(p => p.Add("LST_IS_ACTIVE", 1).Add("MUI_TIEM_ID", 15))
                            )
                        );

                        var responsequery = client.Search<DoiTuongLichSuTiemBo>(a => a
                                .Size(500)
                                .Index(ConstantElasticsearch.Index)
                                .Query(q => query)
                            );
                        foreach (var doc1 in responsequery.Documents)
                        {
                            client.Update<DoiTuongLichSuTiemBo>(doc1.DT_ID.ToString(), u => u
                                .Index(ConstantElasticsearch.Index)
                                .Doc(new DoiTuongLichSuTiemBo { LICH_SU_TIEM_KHANG_NGUYEN = doc1.LICH_SU_TIEM_KHANG_NGUYEN })
                            );
                        }
                    }
                }
            }
        }

        private QueryContainer Parametertest(string PARAMETER_TIEM)
        {
            // In C#, && binds tighter than ||, so the IS_ACTIVE match stands alone on the left. On
            // the right the same match is paired with the NGUNG_THEO_DOI term.
            return new QueryContainerDescriptor<DoiTuongBO>()
                    .Match(m => m.Field(f => f.IS_ACTIVE).Query(((short)0).ToString()))
                    || new QueryContainerDescriptor<DoiTuongBO>()
                    .Match(m => m.Field(f => f.IS_ACTIVE).Query(((short)0).ToString()))
                    && new QueryContainerDescriptor<DoiTuongBO>()
                    .Term(t => t.Field(f => f.NGUNG_THEO_DOI).Value(0));
        }

        private static QueryContainer LstIsActiveQuery(LichSuTiemView input)
        {
            // All six clauses are ANDed into one bool query. Field names are inferred from
            // DoiTuongBO or DoiTuongLichSuTiemBo per clause, and the casted short renders as the
            // string "0" for the match.
            return new QueryContainerDescriptor<DoiTuongBO>()
                .Match(m => m.Field(f => f.IS_ACTIVE).Query(((short)0).ToString()))
                && new QueryContainerDescriptor<DoiTuongBO>()
                .Term(t => t.Field(f => f.TIEM_CHUNG_DAY_DU).Value(1))
                && new QueryContainerDescriptor<DoiTuongBO>()
                .Term(t => t.Field(f => f.DU_MUI_BAI_LIET).Value(1))
                && new QueryContainerDescriptor<DoiTuongBO>()
                .Term(t => t.Field(f => f.TRE_DUOC_BAO_VE_UVSS).Value(1))
                && new QueryContainerDescriptor<DoiTuongLichSuTiemBo>()
                .Term(t => t.Field(f => f.IPV).Value(1))
                && new QueryContainerDescriptor<DoiTuongLichSuTiemBo>()
                .Term(t => t.Field(f => f.LST_IS_ACTIVE).Value(0));
        }
    }
}
