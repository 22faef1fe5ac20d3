/*
 * Counts vaccination-history records in an Elasticsearch index for a report, split by whether the
 * bcs vaccine was given after 24 hours. The one method builds a NEST boolean query from the search
 * object, locality id, facility type and congDon flag, and sends it as a single search. It adds a
 * terms aggregation on the after-24h flag. It then copies the bucket counts for flag values "1"
 * and "0" into a new TCTEMau02TCMR and returns it.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;
using Dapper;
using DAL;
using Nest;
using Newtonsoft.Json;
using NiisCore;
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Security;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<Model.TCMR.LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Counts approved records whose bcs vaccine date exists, in the locality, age-in-months
        /// range and birth-date range, split by the da_tiem_vacxin_bcs_sau_24h flag. Any exception,
        /// including a failed search or a missing aggregation, is passed on to the caller.
        /// </summary>
        public async Task<TCTEMau02TCMR> TimKiemDoiTuongLichSuTiemVGBSS_24HTheoDiaPhuongMau0203Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, Int16? loaiCoSo, bool congDon = false)
        {
            // The catch rethrows with a bare throw, which keeps the original stack trace, so
            // callers see the real failure point inside NEST or the bucket reading below.
            try
            {
                // The index name comes from app settings; a missing key makes ToString throw,
                // which the catch passes on.
                var defaultIndex = ConfigurationManager.AppSettings[CommonHelper.Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                // The client from GetElasticClient is used for just the one Search call, and the
                // index comes from defaultIndex rather than any default set on the client.
                var elasticClient = GetElasticClient();

                // A size of 0 asks Elasticsearch for no hit documents, only the aggregation. The
                // doi_tuong_id doc-value field request below therefore has no hits to fill, and
                // the counts come only from the bucket DocCount values.
                int pageSize = 0;
                // When congDon is set, only chon_hien_thi_tiem_chung = 1 applies instead of the
                // locality terms. Otherwise diaPhuongId may match any of the level 1, district
                // and level 3 fields, since the three terms are joined with OR. Both
                // range filters are inclusive at each end. With no loaiCoSo,
                // chon_hien_thi_tiem_chung = 1 stands in for the facility-type term. When LichTiem
                // is null or 3, the else branch applies; a null LichTiem makes its term
                // conditionless, so that term is left out of the query.
                ISearchResponse<DoiTuongLichSuTiemBo> response = elasticClient.Search<DoiTuongLichSuTiemBo>(s => s
                    .Size(pageSize)
                    .DocValueFields(f => f
                        .Fields(nameof(DoiTuongLichSuTiemBo.doi_tuong_id))
                    )
                    .Index(defaultIndex)
                    .Query(q =>
                        q.Bool(b =>
                            b.Must(
                                rt => (congDon ? rt
                                    .Term(t => t
                                        .Field(f => f.chon_hien_thi_tiem_chung)
                                        .Value(1)
                                    ) : rt
                                    .Term(t => t
                                        .Field(f => f.dia_chi_id_level_1)
                                        .Value(diaPhuongId)
                                    ) ||
                                    rt.Term(t => t
                                        .Field(f => f.huyen_hien_tai_id)
                                        .Value(diaPhuongId)
                                    ) ||
                                    rt.Term(t => t
                                        .Field(f => f.dia_chi_id_level_3)
                                        .Value(diaPhuongId)
                                    )) &&
                                    rt.Range(r => r
                                        .Field(ff => ff.tuoi_tinh_so_thang_den_cuoi_hien_tai)
                                        .LessThanOrEquals(searchBO.TuoiDenThang)
                                        .GreaterThanOrEquals(searchBO.TuoiTuThang)
                                    ) &&
                                    rt.DateRange(dr => dr
                                        .Field(ff => ff.ngay_sinh)
                                        .LessThanOrEquals(searchBO.DenNgay)
                                        .GreaterThanOrEquals(searchBO.TuNgay)
                                    ) &&
                                    rt.Term(t => t
                                        .Field(f => f.trang_thai)
                                        .Value(CommonConstant.TRANG_THAI_BAN_GHI_DA_DUYET)
                                    ) &&
                                    rt.Exists(e => e
                                        .Field(ff => ff.ngay_nhan_vaccine_bcs)
                                    ) &&
                                    (loaiCoSo.HasValue ? rt
                                        .Term(t => t
                                            .Field(f => f.co_so_tiem_chung_loai)
                                            .Value(loaiCoSo)
                                        ) : rt
                                        .Term(t => t
                                            .Field(f => f.chon_hien_thi_tiem_chung)
                                            .Value(1)
                                        )) && (searchBO.LichTiem.HasValue && searchBO.LichTiem.Value != 3 ?
                                            rt.Term(t => t
                                                .Field(f => f.lich_sy_tiem_chung_nhac_lai)
                                                .Value(searchBO.LichTiem.Value)
                                            ) :
                                                rt.Bool(bb =>
                                                    bb.Must(
                                                        rtt => rtt.Term(t => t
                                                            .Field(f => f.lich_sy_tiem_chung_nhac_lai)
                                                            .Value(searchBO.LichTiem)
                                                        ),
                                                        rtt => rtt.Bool(bbb =>
                                                                        bbb.MustNot(
                                                                            rttt => rttt.Term(t => t
                                                                                .Field(f => f.da_bi_loai_tiem)
                                                                                .Value(true)
                                                                            )
                                                                        )
                                                        )
                                                    )
                                                )
                                        )
                            )
                        )
                    )
                    .Aggregations(aggs => aggs
                        .Terms("VGBSS_24H", l => l
                            .Field(ff => ff.da_tiem_vacxin_bcs_sau_24h)
                        )
                    )
                ); ;
                // The result starts with both counts at their default values. A flag value with no
                // matching documents produces no bucket and leaves its field untouched.
                TCTEMau02TCMR result = new TCTEMau02TCMR();
                // The name passed to Terms must match the aggregation name "VGBSS_24H" given in
                // the request. If only one of them is renamed, the lookup finds nothing and
                // reading Buckets fails.
                var bucketsVGBSS = response.Aggregations.Terms("VGBSS_24H").Buckets;
                // Only the buckets whose key is "1" or "0" set a field. A bucket with any other
                // key is skipped, so documents with another flag value match the query but show up
                // in neither count.
                foreach (var item in bucketsVGBSS)
                {
                    if (item.Key == "1")
                    {
                        // DocCount is a nullable long, so a missing count becomes 0 and any other
                        // value is cast to int. For example, a "1" bucket with DocCount 42 sets
                        // VGBSS_SAU_24 to 42.
                        result.VGBSS_SAU_24 = item.DocCount.HasValue ? (int)item.DocCount.Value : default(int);
                    }
                    else if (item.Key == "0")
                    {
                        // The "0" bucket fills VGBSS_TRUOC_24. For example, with 42 approved
                        // records flagged 1 and 17 flagged 0 in the same locality, age and
                        // birth-date ranges, the result holds 42 and 17.
                        result.VGBSS_TRUOC_24 = item.DocCount.HasValue ? (int)item.DocCount.Value : default(int);
                    }
                }
                // Only the two VGBSS counts are set here. Every other member of TCTEMau02TCMR
                // keeps the value it got when it was constructed.
                return result;
            }catch (Exception)
            {
                // Nothing is logged or wrapped here, so any handling is left to the caller.
                throw;
            }
        }
    }
}
