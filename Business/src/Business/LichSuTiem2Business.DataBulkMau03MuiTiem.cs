/*
 * Counts vaccination-history records in Elasticsearch for a report.
 * GetDataBulkElasticsearchMau03_MuiTiem searches the current year's alias with the filter from
 * BuildQueryContainerAdvancedMau03, groups the nested antigen entries by antigen and dose order,
 * and returns the hit total. BuildQueryContainerAdvanced and BuildQueryContainerAdvancedMau03 both
 * return one bool query in which every collected clause must match. Both add a locality filter for
 * non-admin callers, so which documents are counted depends on the caller's role.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Model.TCMR;
using System.Linq;
using DAL;
using System.Threading.Tasks;
using Nest;

namespace Business.Business
{
    public class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// The search asks for one hit. searchResponse.Total still reports how many documents
        /// matched the whole query, and that count is the only value copied into the result.
        /// </summary>
        public async Task<EDM_ES_DataBo> GetDataBulkElasticsearchMau03_MuiTiem(BaoCaoSearchBO searchBO, int diaPhuongId, bool congDon)
        {
            // The alias is built from the INDEX_DOI_TUONG constant and the current calendar year,
            // so the search only reaches that year's alias.
            var defaultIndex = Business.CommonBusiness.Elasticsearch.ElasticsearchUtility.GetAliasName(new string[] { Business.CommonBusiness.Elasticsearch.ElasticsearchConstant.INDEX_DOI_TUONG }, DateTime.Now.Year.ToString());
            var PageSize = 1;

            // The nested aggregation must name LICH_SU_TIEM_KHANG_NGUYEN as its path so the terms
            // buckets read fields inside each nested entry. It keeps at most 200 antigen buckets,
            // each split into at most 20 dose-order buckets.
            var searchResponse = await Business.CommonBusiness.Elasticsearch.ElasticsearchUtility.GetClient().SearchAsync<DoiTuongLichSuTiemBo>(query => query
                  .Index(defaultIndex)
                  .Type("_doc")
                  .Size(PageSize)
                  .Query(q => BuildQueryContainerAdvancedMau03(q, searchBO, diaPhuongId, congDon, ElasticsearchConstant.LI_DO_KHONG_TIEM_VACCINE_NGAY_VNNB))
                  .Aggregations(agg => agg
                        .Nested("GroupNested", nested => nested
                                .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                                .Aggregations(k => k
                                    .Terms("KHANG_NGUYEN_ID", t => t
                                        .Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID)
                                        .Size(200)
                                        .Aggregations(a => a.Terms("THU_TU_MUI_VNNB", x => x.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().THU_TU_MUI_VNNB).Size(20)))))
                )
            ));
            
            var result = new EDM_ES_DataBo()
            {
                total = searchResponse.Total,
            };

            return result;
        }

        /// <summary>
        /// Builds a bool query over NGAY_TIEM in the half-open range [TU_NGAY, DEN_NGAY), with both
        /// bounds converted to UTC.
        /// </summary>
        public QueryContainer BuildQueryContainerAdvanced(QueryContainerDescriptor<DoiTuongLichSuTiemBo> q, BaoCaoSearchBO searchBO, decimal diaPhuongId, bool congDon)
        {
            List<Func<QueryContainerDescriptor<DoiTuongLichSuTiemBo>, QueryContainer>> must = new List<Func<QueryContainerDescriptor<DoiTuongLichSuTiemBo>, QueryContainer>>();

            must.Add(m => m.DateRange(r => r.Field(f => f.NGAY_TIEM)
                .GreaterThanOrEquals(searchBO.TU_NGAY.ToUniversalTime())));
            must.Add(m => m.DateRange(r => r.Field(f => f.NGAY_TIEM)
                .LessThan(searchBO.DEN_NGAY.ToUniversalTime())));

            // Only the most specific area that is set becomes a filter, in the order commune,
            // district, province, region. For example, with both XA_ID and TINH_ID set, only
            // XA_DANG_KY_ID is filtered. With none set, no area term is added.
            if (searchBO.XA_ID != null)
            {
                must.Add(m => m.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID)));
            } else
            {
                if (searchBO.HUYEN_ID != null)
                {
                    must.Add(m => m.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID)));
                } else
                {
                    if (searchBO.TINH_ID != null)
                    {
                        must.Add(m => m.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID)));
                    } else
                    {
                        if (searchBO.VUNG_MIEN_ID != null)
                        {
                            must.Add(m => m.Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID)));
                        }
                    }
                }
            }

            // When congDon is false, results are limited to the commune diaPhuongId, on top of any
            // area filter above.
            if (!congDon)
            {
                must.Add(m => m.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId)));
            }

            
            // For non-admins, the should list is wrapped in its own bool. With no must clause
            // beside it, at least one should term has to match. With congDon, that means
            // diaPhuongId matches either the registered province or the registered district.
            // Without it, diaPhuongId must match the commune.
            if (!Utility.IsRoleADMIN())
            {
                List<Func<QueryContainerDescriptor<DoiTuongLichSuTiemBo>, QueryContainer>> pShoulds = new List<Func<QueryContainerDescriptor<DoiTuongLichSuTiemBo>, QueryContainer>>();

                if (congDon)
                {
                    pShoulds.Add(m => m.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(diaPhuongId)));
                    pShoulds.Add(m => m.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(diaPhuongId)));
                } else
                {
                    pShoulds.Add(m => m.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId)));
                }
                must.Add(m => m.Bool(b => b
                    .Should(pShoulds.ToArray())
                ));
            }

            return q.Bool(b => b
                .Must(must)
            );
        }

        /// <summary>
        /// Same locality and role rules as BuildQueryContainerAdvanced, but the time filter is on
        /// birth date relative to now, not on the searchBO dates.
        /// </summary>
        public QueryContainer BuildQueryContainerAdvancedMau03(QueryContainerDescriptor<DoiTuongLichSuTiemBo> q, BaoCaoSearchBO searchBO, decimal diaPhuongId, bool congDon, decimal lydo)
        {
            List<Func<QueryContainerDescriptor<DoiTuongLichSuTiemBo>, QueryContainer>> must = new List<Func<QueryContainerDescriptor<DoiTuongLichSuTiemBo>, QueryContainer>>();

            // The two clauses keep births from seven months ago up to, but not including, one
            // month ago. A run on the 15th keeps the 15th seven months back through the 14th one
            // month back.
            must.Add(m => m.DateRange(r => r.Field(f => f.NGAY_SINH)
                .GreaterThanOrEquals(DateTime.Now.AddMonths(-7).ToUniversalTime())));
            must.Add(m => m.DateRange(r => r.Field(f => f.NGAY_SINH)
                .LessThan(DateTime.Now.AddMonths(-1).ToUniversalTime())));

            if (!congDon)
            {
                must.Add(m => m.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId)));
            }

            if (!Utility.IsRoleADMIN())
            {
                List<Func<QueryContainerDescriptor<DoiTuongLichSuTiemBo>, QueryContainer>> pShoulds = new List<Func<QueryContainerDescriptor<DoiTuongLichSuTiemBo>, QueryContainer>>();

                if (congDon)
                {
                    pShoulds.Add(m => m.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(diaPhuongId)));
                    pShoulds.Add(m => m.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(diaPhuongId)));
                }
                else
                {
                    pShoulds.Add(m => m.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId)));
                }
                must.Add(m => m.Bool(b => b
                    .Should(pShoulds.ToArray())
                ));
            }

            return q.Bool(b => b
                .Must(must)
            );
        }
    }
}
