/*
 * Builds Elasticsearch report queries over vaccination-history documents and turns their
 * aggregation results into dose counts for one area. Both public methods share the filter from
 * BuildQueryContainerAdvancedNested. That filter combines an injection-date window, a birth-date
 * floor, active-flag terms on the document and its nested antigen entries, and an area term chosen
 * by CAP_ID and congDon. The first method groups nested antigen entries by antigen id and dose
 * order and copies selected bucket counts into a TCTEVacXinCoBanTheoKhangNguyen. The second counts
 * distinct people into VGB4. Each search asks for zero hits, so only aggregations come back.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.BaoCao;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;
using Model.TCMR;
using Nest;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Fills a TCTEVacXinCoBanTheoKhangNguyen from counts of nested antigen entries, grouped
        /// first by antigen id and then by dose order, for documents that pass the shared filter.
        /// The counts are of nested entries, so one person with several entries under the same
        /// antigen and dose adds more than one.
        /// </summary>
        public async Task<TCTEVacXinCoBanTheoKhangNguyen> TimKiemDoiTuongLichSuTiemKhangNguyenTheoDiaPhuongMau0201Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, bool congDon = false)
        {
            try
            {
                // If the configured key is absent, AppSettings yields null and ToString throws a
                // NullReferenceException before any search is made.
                string defaultIndex = System.Configuration.ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                ElasticClient client = GetElasticClient();
                // A size of 0 returns no hit documents, only the aggregation results read below.
                int PageSize = 0;
                // The aggregation steps into the nested LICH_SU_TIEM_KHANG_NGUYEN entries and
                // makes up to 10000 antigen-id buckets, each split by dose order. The dose-order
                // terms set no size, so Elasticsearch's default bucket count applies. The First()
                // calls only name the nested field path for NEST and are not run against data.
                var rs = client.Search<DoiTuongLichSuTiemBo>(s => s
                    .Index(defaultIndex)
                    .Query(query => BuildQueryContainerAdvancedNested(query, searchBO, diaPhuongId, congDon))
                    .Size(PageSize)
                    .Aggregations(a => a
                        .Nested("GroupNested", g => g
                            .Path(f => f.LICH_SU_TIEM_KHANG_NGUYEN)
                            .Aggregations(info => info
                                .Terms("KHANG_NGUYEN_ID", f => f.Field(p => p.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID).Size(10000)
                                    .Aggregations(aa => aa
                                        .TopHits("top", t => t
                                            .Size(1)
                                        )
                                        .Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN", tm => tm
                                            .Field(p => p.LICH_SU_TIEM_KHANG_NGUYEN.First().THU_TU_MUI_TIEM_KHANG_NGUYEN)
                                        )
                                    )
                                )
                            )
                        )
                    )
                );
                TCTEVacXinCoBanTheoKhangNguyen tCTEVacXins = new TCTEVacXinCoBanTheoKhangNguyen();
                // Terms bucket keys come back as strings, so the checks below compare against the
                // text form of the ids and dose numbers.
                var termsAgg = rs.Aggregations.Nested("GroupNested").Terms("KHANG_NGUYEN_ID");

                // Only five antigen keys are handled; buckets with any other key are skipped and
                // change no field.
                foreach (var bucket in termsAgg.Buckets)
                {
                    // For this antigen, only the dose-1 bucket is used, and it fills BCG.
                    if (bucket.Key == "270")
                    {
                        var termsAgg1504 = bucket.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN");
                        foreach (var bucket1504 in termsAgg1504.Buckets)
                        {
                            if (bucket1504.Key == "1")
                            {
                                // DocCount is a nullable long; a missing value becomes 0 and the
                                // value is cast to int.
                                tCTEVacXins.BCG = (int)(bucket1504.DocCount.HasValue ? bucket1504.DocCount.Value : 0);
                            }
                        }
                    }
                    else if (bucket.Key == "3")
                    {
                        // Doses 1 to 4 map to VGB1 to VGB4, and any other dose number in this
                        // bucket is dropped.
                        var termsAggVGB = bucket.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN");
                        foreach (var bucketVGB in termsAggVGB.Buckets)
                        {
                            if (bucketVGB.Key == "1")
                            {
                                tCTEVacXins.VGB1 = (int)(bucketVGB.DocCount.HasValue ? bucketVGB.DocCount.Value : 0);
                            }
                            else if (bucketVGB.Key == "2")
                            {
                                tCTEVacXins.VGB2 = (int)(bucketVGB.DocCount.HasValue ? bucketVGB.DocCount.Value : 0);
                            }
                            else if (bucketVGB.Key == "3")
                            {
                                tCTEVacXins.VGB3 = (int)(bucketVGB.DocCount.HasValue ? bucketVGB.DocCount.Value : 0);
                            }
                            else if (bucketVGB.Key == "4")
                            {
                                tCTEVacXins.VGB4 = (int)(bucketVGB.DocCount.HasValue ? bucketVGB.DocCount.Value : 0);
                            }
                        }
                    }
                    else if (bucket.Key == "290")
                    {
                        // One dose bucket fills three fields with the same count; for example, a
                        // dose-2 bucket with DocCount 57 sets BACHHAU2, HOGA2 and UONVAN2 to 57.
                        // Only doses 1 to 3 are read.
                        var termsAggDPT = bucket.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN");
                        foreach (var bucketDPT in termsAggDPT.Buckets)
                        {
                            if (bucketDPT.Key == "1")
                            {
                                tCTEVacXins.BACHHAU1 = (int)(bucketDPT.DocCount.HasValue ? bucketDPT.DocCount.Value : 0);
                                tCTEVacXins.HOGA1 = (int)(bucketDPT.DocCount.HasValue ? bucketDPT.DocCount.Value : 0);
                                tCTEVacXins.UONVAN1 = (int)(bucketDPT.DocCount.HasValue ? bucketDPT.DocCount.Value : 0);
                            }
                            else if (bucketDPT.Key == "2")
                            {
                                tCTEVacXins.BACHHAU2 = (int)(bucketDPT.DocCount.HasValue ? bucketDPT.DocCount.Value : 0);
                                tCTEVacXins.HOGA2 = (int)(bucketDPT.DocCount.HasValue ? bucketDPT.DocCount.Value : 0);
                                tCTEVacXins.UONVAN2 = (int)(bucketDPT.DocCount.HasValue ? bucketDPT.DocCount.Value : 0);
                            }
                            else if (bucketDPT.Key == "3")
                            {
                                tCTEVacXins.BACHHAU3 = (int)(bucketDPT.DocCount.HasValue ? bucketDPT.DocCount.Value : 0);
                                tCTEVacXins.HOGA3 = (int)(bucketDPT.DocCount.HasValue ? bucketDPT.DocCount.Value : 0);
                                tCTEVacXins.UONVAN3 = (int)(bucketDPT.DocCount.HasValue ? bucketDPT.DocCount.Value : 0);
                            }
                        }
                    }
                    else if (bucket.Key == "172")
                    {
                        // Doses 1 to 3 map to HIB1 to HIB3; higher dose numbers are dropped.
                        var termsAggHIB = bucket.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN");
                        foreach (var bucketHIB in termsAggHIB.Buckets)
                        {
                            if (bucketHIB.Key == "1")
                            {
                                tCTEVacXins.HIB1 = (int)(bucketHIB.DocCount.HasValue ? bucketHIB.DocCount.Value : 0);
                            }
                            else if (bucketHIB.Key == "2")
                            {
                                tCTEVacXins.HIB2 = (int)(bucketHIB.DocCount.HasValue ? bucketHIB.DocCount.Value : 0);
                            }
                            else if (bucketHIB.Key == "3")
                            {
                                tCTEVacXins.HIB3 = (int)(bucketHIB.DocCount.HasValue ? bucketHIB.DocCount.Value : 0);
                            }
                        }
                    }
                    else if (bucket.Key == "8")
                    {
                        // Only the dose-1 bucket is used here, and it fills SOI.
                        var termsAggSoi = bucket.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN");
                        foreach (var bucketSoi in termsAggSoi.Buckets)
                        {
                            if (bucketSoi.Key == "1")
                            {
                                tCTEVacXins.SOI = (int)(bucketSoi.DocCount.HasValue ? bucketSoi.DocCount.Value : 0);
                            }
                        }
                    }
                }
                // A field whose antigen or dose bucket never appeared keeps the value given when
                // the object was constructed.
                return tCTEVacXins;
            }
            catch (Exception)
            {
                // The bare throw passes the original exception, from configuration, date parsing
                // or the search, to the caller with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// Counts the people who match the shared filter, as the number of distinct DOI_TUONG_ID
        /// values (exact up to 40000, an estimate above), and stores that count in VGB4 only.
        /// Every other field stays 0.
        /// </summary>
        public async Task<TCTEVacXinCoBanTheoKhangNguyen> TimKiemDoiTuongLichSuTiemVGB4TheoDiaPhuongMau0201Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, bool congDon = false)
        {
            try
            {
                string defaultIndex = System.Configuration.ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                ElasticClient client = GetElasticClient();
                int PageSize = 0;
                // Only a cardinality aggregation on DOI_TUONG_ID is requested, with a precision
                // threshold of 40000, over the same filtered documents as the first method.
                var rs = client.Search<DoiTuongLichSuTiemBo>(s => s
                    .Index(defaultIndex)
                    .Query(query => BuildQueryContainerAdvancedNested(query, searchBO, diaPhuongId, congDon))
                    .Size(PageSize)
                    .Aggregations(a => a
                        .Cardinality("DOI_TUONG_ID", f => f.Field(p => p.DOI_TUONG_ID).PrecisionThreshold(40000))
                    )
                );
                TCTEVacXinCoBanTheoKhangNguyen tCTEVacXins = new TCTEVacXinCoBanTheoKhangNguyen();
                var statistics = rs.Aggregations.Cardinality("DOI_TUONG_ID");
                // The count is of distinct people, and not the number of documents.
                tCTEVacXins.VGB4 = statistics.Value.HasValue ? (int)statistics.Value.Value : 0;
                return tCTEVacXins;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Joins every clause with &amp;=, so a document must satisfy all of them. diaPhuongId is a
        /// decimal here, and the int passed by both callers widens to it without loss.
        /// </summary>
        private QueryContainer BuildQueryContainerAdvancedNested(QueryContainerDescriptor<DoiTuongLichSuTiemBo> query, BaoCaoSearchBO searchBO, decimal diaPhuongId, bool congDon)
        {
            // NEST treats the starting empty container as conditionless, so combining it with the
            // first clause leaves only that clause.
            QueryContainer queryContainer = new QueryContainer();
            // Both dates must be in dd/MM/yyyy form; any other format, or a null value, makes
            // ParseExact throw. Callers in this file pass that on.
            DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);
            // The lower bound includes the whole start day from midnight. ParseExact returns an
            // unspecified-kind DateTime, which ToUniversalTime treats as local time before
            // converting.
            queryContainer &= query.DateRange(r => r
                       .Field(f => f.NGAY_TIEM)
                       .GreaterThanOrEquals(tuNgay.ToUniversalTime())
                       );
            DateTime toiNgay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null);
            // Moving the end one day forward and using a strict LessThan makes the whole end day
            // count; an end date of day D becomes a bound of midnight on day D+1.
            toiNgay = toiNgay.AddDays(1);

            queryContainer &= query.DateRange(r => r
                       .Field(f => f.NGAY_TIEM)
                       .LessThan(toiNgay.ToUniversalTime())
                       );
            
            // bổ sung trường where thông tin lịch sử tiêm khác phục vụ 
            var tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 1, 1, 1);

            // The birth-date floor is 1 January of the year before the start date's year; a start
            // date in year Y keeps only people born on or after 1 January of Y-1.
            queryContainer &= query.DateRange(r => r
                       .Field(f => f.NGAY_SINH)
                       .GreaterThanOrEquals(tuNgaySinhLayDuLieu.ToUniversalTime())
                       );

            // Only documents whose LST_IS_ACTIVE equals 0 pass.
            queryContainer &= query.Term(t => t
                       .Field(f => f.LST_IS_ACTIVE).Value(0)
                       );

            // The nested query keeps a document when at least one of its nested antigen entries
            // has IS_ACTIVE 0. It does not limit which nested entries the aggregations in the
            // first method count.
            queryContainer &= query.Nested(n => n
                .Name("QueryNested")
                .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                .Query(q => q
                    .Term(t => t
                        .Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().IS_ACTIVE).Value(0)
                    )
                )
            );

            // With congDon set, the area comes from searchBO's own ids at the level given by
            // CAP_ID, and diaPhuongId is not used.
            if (congDon)
            {
                if (searchBO.CAP_ID == 4)
                {
                    queryContainer &= query.Term(t => t
                       .Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID)
                       );
                }
                else if (searchBO.CAP_ID == 3)
                {
                    queryContainer &= query.Term(t => t
                       .Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID)
                       );
                }
                else if (searchBO.CAP_ID == 2)
                {
                    queryContainer &= query.Term(t => t
                       .Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID)
                       );
                }
                else if (searchBO.CAP_ID == 1)
                {
                    queryContainer &= query.Term(t => t
                       .Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID)
                       );
                }
            }
            else
            {
                // Without congDon, diaPhuongId is matched at a level picked by CAP_ID. Values 4
                // and 3 both compare it with XA_DANG_KY_ID, 2 with HUYEN_DANG_KY_ID, and 0 or 1
                // with TINH_DANG_KY_ID.
                if (searchBO.CAP_ID == 4)
                {
                    queryContainer &= query.Term(t => t
                       .Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId)
                       );
                }
                else if (searchBO.CAP_ID == 3)
                {
                    queryContainer &= query.Term(t => t
                       .Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId)
                       );
                }
                else if (searchBO.CAP_ID == 2)
                {
                    queryContainer &= query.Term(t => t
                       .Field(f => f.HUYEN_DANG_KY_ID).Value(diaPhuongId)
                       );
                }
                else if (searchBO.CAP_ID == 0 || searchBO.CAP_ID == 1)
                {
                    queryContainer &= query.Term(t => t
                       .Field(f => f.TINH_DANG_KY_ID).Value(diaPhuongId)
                       );
                }
            }
            // When CAP_ID matches none of the branches above, the query has no area clause and
            // covers every area that passes the other filters.
            return queryContainer;
        }
    }
}
