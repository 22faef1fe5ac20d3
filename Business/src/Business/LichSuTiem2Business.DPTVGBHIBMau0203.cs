/*
 * Reads vaccination history from Elasticsearch for one locality and returns the number of DPT
 * doses given as first, second and third-or-later shots. The main query comes from
 * BuildQueryContainerLichSuTiemDPT_VGB_HIB. A nested aggregation over the vaccine-use records then
 * keeps only matching uses and groups them by antigen ID and dose order. The method reads only
 * these aggregation counts, not the hits, and copies them into a TCTEMau02TCMR report.
 */
using System.Threading.Tasks;
using Elasticsearch.Net;
using Nest;
using System;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Web;
using Business.CommonBusiness;
using Business.CommonHelper;
using Model;
using Model.TCMR;
using AutoMapper;
using System.IO;
using Newtonsoft.Json;
using NiisCore;
using System.Data.SqlClient;
using Nest.JsonNetSerializer;
using static Business.CommonBusiness.Elasticsearch.ElasticsearchBO;
using DAL.Mongo;
using System.Linq.Expressions;
using Z.EntityFramework.Plus;
using Business.CommonBusiness.Elasticsearch;
using Dapper;

namespace Business.Business {
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2> {
         /// <summary>
         /// The query takes the date range, flags and scope from searchBO, diaPhuongId, loaiCoSo
         /// and congDon; the aggregation filter keeps vaccine uses of this locality.
         /// </summary>
         public async Task<TCTEMau02TCMR> TimKiemDoiTuongLichSuTiemDPT_VGB_HIBTheoDiaPhuongMau0203Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, short? loaiCoSo, bool congDon = false) {
            string defaultIndex = string.Empty;
            try {
                //default index trên elastic
                defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();

                ElasticClient connection = ElasticsearchBO.GetElasticClient();
                // With a size of zero the search returns no hit documents, only the aggregation
                // results read below.
                int PageSize = 0;
                // The lambda ignores its descriptor parameter and builds a new one. Inside the
                // nested aggregation, every Must term has to match: hidden-client flag "True",
                // reaction type Ngung, this locality's ID and antigen "290". Because they sit in
                // an aggregation filter, their boosts do not change any count. Bucket counts are
                // numbers of matching nested vaccine-use records, not of parent documents.
                var result = connection.Search<DoiTuongLichSuTiemBo>(s => new SearchDescriptor<DoiTuongLichSuTiemBo>()
                .Index(defaultIndex)
                .Size(PageSize)
                .Query(q => BuildQueryContainerLichSuTiemDPT_VGB_HIB(q, searchBO, diaPhuongId, loaiCoSo, congDon))
                .Aggregations(a => a
                    .Nested("GroupNested", n => n
                        .Path(p => p.suDungVacxins)
                            .Filter(f => f
                                .Bool(ff => ff
                                     .Must(ffm => ffm
                                         .Term(t => t.Field("suDungVacxins.khangNguyens.hideClient").Value("True")),
                                        ffm => ffm
                                     .Term(t => t.Field("suDungVacxins.loaiPhanUng").Value((int)EnumTiemChung.PhanUng.Ngung).Boost(0.1)),
                                        ffm => ffm
                                     .Term(t => t.Field("suDungVacxins.suDungVacXinDiaPhuongID").Value(diaPhuongId).Boost(0.1)),
                                        ffm => ffm
                                 .Terms(t => t
                                        .Field("suDungVacxins.khangNguyens.khangNguyenPhongBenhID")
                                     .Terms(new string[]{"290"})
                                     .Boost(0.1)
                                 )
                                    )
                                )
                            )
                                        .Aggregations(tu => tu
                                             .Terms("KHANG_NGUYEN_ID", x => x
                                               .Field("suDungVacxins.khangNguyens.khangNguyenPhongBenhID")
                                                .Order(o => o
                                                .Ascending("_term")
                                             )
                                                .Size(100)
                                                .Aggregations(anq => anq
                                                    .Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN", xq => xq
                                                        .Field("suDungVacxins.khangNguyens.thuTuMuiTiemTrenKhangNguyen")
                                                        .Order(o => o
                                                        .Ascending("_term")
                                                    )
                                                    .Size(50)
                                                )
                                            )
                                        )

                                    )
                )));

                // Fields that no bucket sets keep the values they have after construction, so a
                // locality with no matching records gets an unfilled report.
                var DPT_VGB_HIB_summary = new TCTEMau02TCMR();
                // This takes the antigen-ID buckets produced inside the nested "GroupNested"
                // aggregation. There are at most 100 of them, sorted ascending by key.
                var KHANG_NGUYEN_IDNested = result.Aggregations.Nested("GroupNested").Terms("KHANG_NGUYEN_ID");
                foreach (var khangnguyen in KHANG_NGUYEN_IDNested.Buckets) {

                    /*Số trẻ được tiêm DPT mũi1, 2, 3 - lọc bỏ chích ngừa hoặc quên*/
                    if (khangnguyen.Key == "290") {//DPT
                        var thuTuMuiTiemTrenKhangNguyen = khangnguyen.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN");
                        // This walks at most 50 dose-order buckets. Their keys are compared as
                        // strings.
                        foreach (var thuTuMuiTiemKhangNguyen in thuTuMuiTiemTrenKhangNguyen.Buckets) {
                            if (thuTuMuiTiemKhangNguyen.Key == "1") {
                                // A missing DocCount counts as 0, and the long count is cast to
                                // int.
                                DPT_VGB_HIB_summary.DPT1 = thuTuMuiTiemKhangNguyen.DocCount.HasValue ? (int)thuTuMuiTiemKhangNguyen.DocCount.Value : 0;
                            } else if (thuTuMuiTiemKhangNguyen.Key == "2") {
                                DPT_VGB_HIB_summary.DPT2 = thuTuMuiTiemKhangNguyen.DocCount.HasValue ? (int)thuTuMuiTiemKhangNguyen.DocCount.Value : 0;
                            } else {
                                // Every key other than "1" and "2" lands here, so the counts are
                                // summed rather than assigned. For example, buckets 1:40, 2:35,
                                // 3:30 and 4:5 give DPT1 = 40, DPT2 = 35 and DPT3 = 35.
                                DPT_VGB_HIB_summary.DPT3 += thuTuMuiTiemKhangNguyen.DocCount.HasValue ? (int)thuTuMuiTiemKhangNguyen.DocCount.Value : 0;
                            }
                        }
                    }
                }
                // The async method runs synchronously and returns this report as a completed task.
                return DPT_VGB_HIB_summary;
            } catch (Exception) {
                // Any failure, including a missing app setting, which throws on ToString, is
                // passed on to the caller rather than returned as an empty report.
                throw;

            }
        }
    }
}
