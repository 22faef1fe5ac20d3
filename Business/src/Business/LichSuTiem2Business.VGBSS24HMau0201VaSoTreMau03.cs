/*
 * Runs two Elasticsearch report queries, each with Size 0, so that only aggregation buckets come
 * back. The first counts first-dose hepatitis B records in a date window. It builds its filter
 * through BuildQueryContainerLichSuTiemVGBSS_24H and maps the VGBSS_24H buckets onto one
 * TCTEVacXinCoBanTheoKhangNguyen. The second groups children by locality, picking the grouped
 * field from CAP_ID, and turns each bucket into a TCTESoLuongTheoDiaPhuong. Both read their index
 * name from app settings, get a client from GetElasticClient and rethrow any exception unchanged.
 */
using Business;
using Business.CommonBusiness.BaoCao;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;
using Elasticsearch.Net;
using Model;
using Model.TCMR;
using Nest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Threading.Tasks;
using Business.CommonHelper;
using System.Configuration;
using Business.CommonBusiness;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Counts first hepatitis B doses in the date range, split into given after 24 hours of
        /// birth (key "1") and within 24 hours (key "0"). Any failure, including a bad date or a
        /// missing aggregation, is passed on to the caller.
        /// </summary>
        public async Task<TCTEVacXinCoBanTheoKhangNguyen> TimKiemDoiTuongLichSuTiemVGBSS_24HTheoDiaPhuongMau0201Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, bool congDon = false)
        {
            try
            {
                // A missing app setting yields null here, and ToString then throws before any
                // search is sent.
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                var connection = GetElasticClient();
                // A page size of 0 returns no documents, so the result is read only from the
                // aggregation.
                int pageSize = 0;
                // The terms aggregation keeps its default bucket count, which covers this case
                // because only the keys "0" and "1" are read.
                var response = connection.Search<DoiTuongLichSuTiemBo>(s => s
                    .Index(defaultIndex)
                    .Query(query => BuildQueryContainerLichSuTiemVGBSS_24H(query, searchBO, diaPhuongId, congDon))
                    .From(0)
                    .Size(pageSize)
                    .Aggregations(a => a.Terms("VGBSS_24H", value => value.Field(f => f.VGBSS_24H)))
                );
                // Each count keeps its default value when its bucket is absent, for example when
                // no dose in the window was given within 24 hours.
                TCTEVacXinCoBanTheoKhangNguyen result = new TCTEVacXinCoBanTheoKhangNguyen();
                // The terms buckets are string-keyed, so the keys below are compared as strings.
                var VGBSS_24H = ((MultiBucketAggregate<KeyedBucket<string>>)response.Aggregations.Terms("VGBSS_24H")).Buckets;
                foreach (var item in VGBSS_24H)
                {
                    // Buckets with any key other than "1" or "0" are skipped.
                    if (item.Key == "1")
                    {
                        // DocCount is a nullable long, and a null count becomes 0.
                        result.VGBSS_SAU_24 = item.DocCount.HasValue ? (int)item.DocCount.Value : 0;
                    }
                    else if (item.Key == "0")
                    {
                        result.VGBSS_TRUOC_24 = item.DocCount.HasValue ? (int)item.DocCount.Value : 0;
                    }
                }
                return result;
            }
            catch (Exception)
            {
                // Rethrows the same exception with its original stack trace.
                throw;
            }
        }
        private QueryContainer BuildQueryContainerLichSuTiemVGBSS_24H(QueryContainerDescriptor<DoiTuongLichSuTiemBo> query,
          BaoCaoSearchBO searchBO, decimal diaPhuongId, bool congDon
          )
        {
            // The container is first replaced by the lower date bound and then narrowed with &&,
            // so every later clause must also match.
            QueryContainer container = new QueryContainer();
            DateTime today = DateTime.Now;
            var todayNoTime = today.Date;
            // Dates arrive as "dd/MM/yyyy" strings; a missing or differently formatted value
            // throws here and is passed on to the caller.
            DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);
            // The lower bound is inclusive at midnight of TU_NGAY. The parsed value has no kind,
            // so ToUniversalTime treats it as local time before sending it.
            container = query.DateRange(r => r
                    .Field(f => f.NGAY_TIEM)
                    .GreaterThanOrEquals(tuNgay.ToUniversalTime())
                );
            DateTime toiNgayNoTime = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null);
            // The upper bound is exclusive and moved forward one day so that the whole TOI_NGAY is
            // counted: a TOI_NGAY on the 10th gives NGAY_TIEM < midnight starting the 11th.
            DateTime toiNgay = toiNgayNoTime.AddDays(1);
            // Besides the window, a record must be dose number 1 and have LST_IS_ACTIVE equal to
            // 0. Its birth date must fall on or after 1 January of the year before TU_NGAY's year,
            // so a TU_NGAY in year Y gives a birth bound of 1 January of Y-1.
            container = container && query.DateRange(r => r
                    .Field(f => f.NGAY_TIEM)
                    .LessThan(toiNgay.ToUniversalTime())
                ) && query.Term(t => t.Field(f => f.THU_TU_MUI_TIEM).Value(1))

            // lấy từ đầu năm
            && query.DateRange(r => r
                    .Field(f => f.NGAY_SINH)
                    .GreaterThanOrEquals(new DateTime(tuNgay.Year - 1, 1, 1).ToUniversalTime()))
            && query.Term(t => t.Field(f => f.LST_IS_ACTIVE).Value(0)
                );
            // With congDon, the filter uses the searching unit's own id from searchBO at the same
            // level as CAP_ID. With congDon and CAP_ID 0, no locality filter is added.
            if (congDon)
            {
                if (searchBO.CAP_ID == 4)
                {
                    container = container && query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                }
                else if (searchBO.CAP_ID == 3)
                {
                    container = container && query.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID));
                }
                else if (searchBO.CAP_ID == 2)
                {
                    container = container && query.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID));
                }
                else if (searchBO.CAP_ID == 1)
                {
                    container = container && query.Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID));
                }
            }
            else
            {
                // Without congDon, diaPhuongId is matched one level below the user's level. CAP_ID
                // 4 and 3 both match XA_DANG_KY_ID. A CAP_ID outside 0 to 4 leaves the query
                // without any locality filter.
                if (searchBO.CAP_ID == 4)
                {
                    container = container && query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                }
                else if (searchBO.CAP_ID == 3)
                {
                    container = container && query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                }
                else if (searchBO.CAP_ID == 2)
                {
                    container = container && query.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(diaPhuongId));
                }
                else if (searchBO.CAP_ID == 0 || searchBO.CAP_ID == 1)
                {
                    container = container && query.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(diaPhuongId));
                }
            }
            // The returned container is used as the whole query of the first method's search.
            return container;
        }
        /// <summary>
        /// Counts registered children in one level below the user's unit: per commune for CAP_ID 4
        /// or 3, per district for 2, per province for 0 or 1. Any other CAP_ID returns an empty
        /// list, and any exception is passed on to the caller.
        /// </summary>
        public List<TCTESoLuongTheoDiaPhuong> TimKiemSoTreMau03TheoDiaPhuongElastic(BaoCaoSearchBO searchBO, int loaiDoiTuong)
        {
            try
            {
                // Only the branch that matches CAP_ID fills this list.
                List<TCTESoLuongTheoDiaPhuong> result = new List<TCTESoLuongTheoDiaPhuong>();
                // This reads a different index setting than the first method, so the two reports
                // search separate indexes.
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
                var connection = GetElasticClient();
                // Size 0 again, so only the aggregation buckets are read.
                int pageSize = 0;
                if (searchBO.CAP_ID == 4 || searchBO.CAP_ID == 3)
                {
                    // Size(int.MaxValue) on the terms aggregation asks for every commune as a
                    // bucket instead of the default top few.
                    var response = connection.Search<DoiTuongBO>(s => s
                        .Index(defaultIndex)
                        .Query(query => BuildQueryContainerSoTreMau03(query, searchBO, loaiDoiTuong))
                       .From(0)
                       .Size(pageSize)
                       .Aggregations(a => a.Terms("XA_DANG_KY_ID", value => value.Field(f => f.XA_DANG_KY_ID).Size(int.MaxValue)))
                       );
                    var dataList = ((MultiBucketAggregate<KeyedBucket<string>>)response.Aggregations.Terms("XA_DANG_KY_ID")).Buckets;
                    foreach (var dataItem in dataList)
                    {
                        TCTESoLuongTheoDiaPhuong data = new TCTESoLuongTheoDiaPhuong();
                        // Bucket keys are the locality ids as strings; a non-numeric key makes
                        // int.Parse throw, which is passed on to the caller.
                        data.DIA_PHUONG_ID = int.Parse(dataItem.Key);
                        // A null DocCount becomes 0.
                        data.SO_LUONG = dataItem.DocCount.HasValue ? (int)dataItem.DocCount.Value : 0;
                        result.Add(data);
                    }
                    return result;
                }
                // At CAP_ID 2 the count is grouped by district, with the same all-buckets size and
                // the same key parsing as the commune branch.
                if (searchBO.CAP_ID == 2)
                {
                    var response = connection.Search<DoiTuongBO>(s => s
                        .Index(defaultIndex)
                        .Query(query => BuildQueryContainerSoTreMau03(query, searchBO, loaiDoiTuong))
                       .From(0)
                       .Size(pageSize)
                       .Aggregations(a => a.Terms("HUYEN_DANG_KY_ID", value => value.Field(f => f.HUYEN_DANG_KY_ID).Size(int.MaxValue)))
                       );
                    var dataList = ((MultiBucketAggregate<KeyedBucket<string>>)response.Aggregations.Terms("HUYEN_DANG_KY_ID")).Buckets;
                    foreach (var dataItem in dataList)
                    {
                        TCTESoLuongTheoDiaPhuong data = new TCTESoLuongTheoDiaPhuong();
                        data.DIA_PHUONG_ID = int.Parse(dataItem.Key);
                        data.SO_LUONG = dataItem.DocCount.HasValue ? (int)dataItem.DocCount.Value : 0;
                        result.Add(data);
                    }
                    return result;
                }
                // CAP_ID 0 and 1 group by province. This branch has no return of its own and ends
                // at the shared return below.
                if (searchBO.CAP_ID == 0 || searchBO.CAP_ID == 1)
                {
                    var response = connection.Search<DoiTuongBO>(s => s
                        .Index(defaultIndex)
                        .Query(query => BuildQueryContainerSoTreMau03(query, searchBO, loaiDoiTuong))
                       .From(0)
                       .Size(pageSize)
                       .Aggregations(a => a.Terms("TINH_DANG_KY_ID", value => value.Field(f => f.TINH_DANG_KY_ID).Size(int.MaxValue)))
                       );
                    var dataList = ((MultiBucketAggregate<KeyedBucket<string>>)response.Aggregations.Terms("TINH_DANG_KY_ID")).Buckets;
                    foreach (var dataItem in dataList)
                    {
                        TCTESoLuongTheoDiaPhuong data = new TCTESoLuongTheoDiaPhuong();
                        data.DIA_PHUONG_ID = int.Parse(dataItem.Key);
                        data.SO_LUONG = dataItem.DocCount.HasValue ? (int)dataItem.DocCount.Value : 0;
                        result.Add(data);
                    }
                }
                // Reached after the province branch, or with an empty list for any unmatched
                // CAP_ID.
                return result;
            }
            catch (Exception)
            {
                // Rethrows the caught exception as it is, so callers see the original
                // Elasticsearch, parsing or cast failure.
                throw;
            }
        }
    }
}
