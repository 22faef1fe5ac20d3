/*
 * Builds a vaccination-history report filter from the incoming query string and sends four
 * Elasticsearch searches over the configured indexes, one per report section: registration (mode
 * 2), VGBSS_24H (mode 3), successful doses (mode 4) and VNNB doses (mode 5). All four share the
 * same search object and area id. They differ only in the mode passed to
 * BuildQueryContainerLichSuTiemMau05 and in their aggregations. The dose-based searches group
 * nested LICH_SU_TIEM_KHANG_NGUYEN entries by antigen id and then by dose order.
 */
using AutoMapper;
using Business.Business;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using DAL;
using DAL.Mongo;
using Nest;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<Model.TCMR.LICH_SU_TIEM_2>
    {
        public List<TH_LICH_SU_TIEM_1MUI_BO> GetLichSuTiemChung1MuiElasticsearch(TCMRQueyString searchInput)
        {
            var listDiaBanID = searchInput.SelectedDonVi_Id;
            // The selected unit id is converted to an int once, so that every query builder call
            // below gets the same numeric area id.
            var diaPhuongId = Convert.ToInt32(listDiaBanID);
            // Maps the report level code onto the level constants the query builder receives: 1
            // gives the national level, 5 the province level and 6 the district level. Any other
            // value leaves capBaoCao at 0.
            int capBaoCao = 0;
            if (searchInput.TINH_BAO_CAO == 1)
            {
                capBaoCao = (int)CommonConstant.QUOC_GIA_CAP;
            }
            else if (searchInput.TINH_BAO_CAO == 5)
            {
                capBaoCao = (int)CommonConstant.TINH_CAP;
            }
            else if (searchInput.TINH_BAO_CAO == 6)
            {
                capBaoCao = (int)CommonConstant.HUYEN_CAP;
            }
            // Copies the date range, user type and history key into the search object. PAGE_SIZE
            // 20 and PAGE_NUMBER 1 are fixed here and are separate from the hit count set on each
            // request below.
            var searchBO = new BaoCaoSearchBO
            {
                KEY_LICH_SU_TIEM_1_MUI = searchInput.KEY_LICH_SU_TIEM,
                USER_TYPE = (int)searchInput.USER_TYPE,
                TINH_BAO_CAO = capBaoCao,
                TU_NGAY = searchInput.TU_Ngay,
                DEN_NGAY = searchInput.DEN_Ngay,
                PAGE_SIZE = 20,
                PAGE_NUMBER = 1
            };
            List<TH_LICH_SU_TIEM_1MUI_BO> result = new List<TH_LICH_SU_TIEM_1MUI_BO>();

            // Every search runs over the whole index list taken from the shared
            // ElasticsearchConfig instance.
            var defaultIndex = ElasticsearchConfig.Instance.GetIndexList();
            // Each request asks for up to 10000 hits alongside its aggregations. In the
            // registration search, the antigen terms aggregation has no explicit size, while the
            // successful and VNNB searches allow up to 200 antigen buckets. Every dose-order
            // aggregation allows 20 buckets. The First() calls inside the field expressions only
            // name the nested field path for NEST.
            var PageSize = 10000;
            //DANG KY
            var searchBaoCaoDangKyResult = _client.SearchAsync<DoiTuongLichSuTiemBo>(query =>
                query.Index(defaultIndex)
                .Type("_doc")
                .Size(PageSize)
                .Query(q =>
                BuildQueryContainerLichSuTiemMau05(q, searchBO, diaPhuongId, 2)
                )
                .Aggregations(agg =>
                    agg.Nested("GroupNested", nested => nested
                    .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                    .Aggregations(k => k
                        .Terms("KHANG_NGUYEN_ID", t => t.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID)
                            .Aggregations(a => a
                                .Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN", x => x.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().THU_TU_MUI_TIEM_KHANG_NGUYEN).Size(20))
                                ))
                    ))));
            //GO BO TEM
            var searchBaoCaoGoBo24hResult = _client.SearchAsync<DoiTuongLichSuTiemBo>(query =>
                query.Index(defaultIndex)
                .Type("_doc")
                .Size(PageSize)
                .Query(q =>
                BuildQueryContainerLichSuTiemMau05(q, searchBO, diaPhuongId, 3)
                )
                .Aggregations(agg =>
                    agg.Terms("VGBSS_24H", t => t.Field(f => f.VGBSS_24H))
                ));
            // THANH CONG
            var searchAggriationResult = _client.SearchAsync<DoiTuongLichSuTiemBo>(query =>
                query.Index(defaultIndex)
                .Type("_doc")
                .Size(PageSize)
                .Query(q =>
                BuildQueryContainerLichSuTiemMau05(q, searchBO, diaPhuongId, 4)
                )
                .Aggregations(agg =>
                    agg.Nested("GroupNested", nested => nested
                    .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                    .Aggregations(k => k
                        .Terms("KHANG_NGUYEN_ID", t => t.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID).Size(200)
                            .Aggregations(a => a
                                .Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN", x => x.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().THU_TU_MUI_TIEM_KHANG_NGUYEN).Size(20))
                                ))
                    ))));
            // VNNB
            var searchBaoCaoVNNBResult = _client.SearchAsync<DoiTuongLichSuTiemBo>(query =>
                query.Index(defaultIndex)
                .Type("_doc")
                .Size(PageSize)
                .Query(q =>
                BuildQueryContainerLichSuTiemMau05(q, searchBO, diaPhuongId, 5)
                )
                .Aggregations(agg =>
                    agg.Nested("GroupNested", nested => nested
                    .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                    .Aggregations(k => k
                        .Terms("KHANG_NGUYEN_ID", t => t.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID).Size(200)
                            .Aggregations(a => a
                                .Terms("THU_TU_MUI_VNNB", x => x.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().THU_TU_MUI_VNNB).Size(20))
                                ))
                    ))));
            return result;
        }
    }
}
