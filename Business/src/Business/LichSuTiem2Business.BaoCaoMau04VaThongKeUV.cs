/*
 * Computes vaccination report figures from the Elasticsearch index named by
 * Constant.DefaultSearchIndex, reading terms aggregations rather than hits. Two Mau04 methods
 * share BuildQuerySoMuiUVMau04, which limits documents to an injection date range, a birth date
 * window, a GIOI_TINH value of 1, a location and a minimum SO_MUI_UV. One of them counts documents
 * per SO_MUI_UV value, and the other counts distinct DOI_TUONG_ID values at three thresholds.
 * GetBaoCaoThongKeUV uses another query builder and flattens a two-level vaccine and dose-order
 * aggregation into rows. Each public method catches any exception, logs it through _logError and
 * returns what it had built so far.
 */
using DAL;
using DAL.Mongo;
using Elasticsearch.Net;
using Model;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using Nest;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Counts matching documents, not people, for each SO_MUI_UV value from 1 to 3, with the
        /// query requiring SO_MUI_UV of at least 1. Tong sums only those three buckets, so
        /// documents with a higher value are left out; for example buckets 1:50, 2:30, 3:20 and 4:5
        /// give Tong 100. A value with no bucket keeps whatever CreateDefaultBaoCaoMau04 set.
        /// </summary>
        public BaoCaoMau04 GetBaoCaoMau04_phanTram_UV2(BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            BaoCaoMau04 baoCaoMau04 = CreateDefaultBaoCaoMau04();
            try
            {
                string defaultIndex = Constant.DefaultSearchIndex;
                int PageSize = 10000;
                ISearchResponse<DoiTuongLichSuTiemBo> searchResponse;
                searchResponse = Elastic.Client.Search<DoiTuongLichSuTiemBo>(query => query.Index(defaultIndex).Type("_doc").Size(PageSize).Query(q => BuildQuerySoMuiUVMau04(q, searchBO, diaPhuongId, 1, true))
                                                                    .Aggregations(agg => agg
                                                                            .Terms("SO_MUI_UV", t => t.Field(f => f.SO_MUI_UV))
                                                                            ));
                var suggestions = searchResponse.Aggregations.Terms("SO_MUI_UV");
                // Bucket keys are strings, so the match is on the text forms "1", "2" and "3".
                int tong = suggestions.Buckets.Where(x => x.Key == "1" || x.Key == "2" || x.Key == "3").Sum(x => (int)x.DocCount);
                baoCaoMau04.Tong = tong;
                var sl1 = suggestions.Buckets.FirstOrDefault(x => x.Key == "1");
                if (sl1 != null)
                    baoCaoMau04.GtUV1 = (int)sl1.DocCount;

                var sl2 = suggestions.Buckets.FirstOrDefault(x => x.Key == "2");
                if (sl2 != null)
                    baoCaoMau04.GtUV2 = (int)sl2.DocCount;

                var sl3 = suggestions.Buckets.FirstOrDefault(x => x.Key == "3");
                if (sl3 != null)
                    baoCaoMau04.GtUV3 = (int)sl3.DocCount;
            }
            catch (Exception ex)
            {
                // Any failure is logged and the report is returned with the fields set before it,
                // including one raised while building an invalid date from the search criteria.
                _logError.Error(ex);
            }
            return baoCaoMau04;
        }
        /// <summary>
        /// Counts distinct people by running three searches that differ only in the SO_MUI_UV
        /// threshold and counting the DOI_TUONG_ID buckets each returns, so a person is counted
        /// once however many of their documents match. Each count is bounded by the 10000-bucket
        /// size of the terms aggregation. Tong uses threshold 2, GtUV1 uses threshold 3, and the
        /// third search uses threshold 5.
        /// </summary>
        public BaoCaoMau04 GetBaoCaoMau04_nguoi_IndependentV2(BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            BaoCaoMau04 baoCaoMau04 = CreateDefaultBaoCaoMau04();
            try
            {
                string defaultIndex = Constant.DefaultSearchIndex;
                int PageSize = 10000;
                ISearchResponse<DoiTuongLichSuTiemBo> searchResponse;
                searchResponse = Elastic.Client.Search<DoiTuongLichSuTiemBo>(query => query.Index(defaultIndex).Type("_doc").Size(PageSize).Query(q => BuildQuerySoMuiUVMau04(q, searchBO, diaPhuongId, 2))
                                                                    .Aggregations(agg => agg
                                                                            .Terms("DOI_TUONG_ID", t => t.Field(f => f.DOI_TUONG_ID).Size(10000))
                                                                            ));
                var suggestions = searchResponse.Aggregations.Terms("DOI_TUONG_ID");
                baoCaoMau04.Tong = suggestions.Buckets.Count;
                // This overwrites searchResponse, but the first aggregation result stays in
                // suggestions, which the GtUV2 intersection below still needs.
                searchResponse = Elastic.Client.Search<DoiTuongLichSuTiemBo>(query => query.Index(defaultIndex).Type("_doc").Size(PageSize).Query(q => BuildQuerySoMuiUVMau04(q, searchBO, diaPhuongId, 3, true))
                                                                   .Aggregations(agg => agg
                                                                           .Terms("DOI_TUONG_ID", t => t.Field(f => f.DOI_TUONG_ID).Size(10000))
                                                                           ));
                var suggestions2 = searchResponse.Aggregations.Terms("DOI_TUONG_ID");
                baoCaoMau04.GtUV1 = suggestions2.Buckets.Count;
                searchResponse = Elastic.Client.Search<DoiTuongLichSuTiemBo>(query => query.Index(defaultIndex).Type("_doc").Size(PageSize).Query(q => BuildQuerySoMuiUVMau04(q, searchBO, diaPhuongId, 5))
                                                                   .Aggregations(agg => agg
                                                                           .Terms("DOI_TUONG_ID", t => t.Field(f => f.DOI_TUONG_ID).Size(10000))
                                                                           ));
                var suggestions3 = searchResponse.Aggregations.Terms("DOI_TUONG_ID");

                // Keeps only people from the threshold-5 search who also appear in the threshold-2
                // set; for example ids {A, B} against {A, C, D} give 1. The lookup scans the first
                // bucket list once per id, so its cost grows with the product of the two bucket
                // counts.
                baoCaoMau04.GtUV2 = suggestions3.Buckets.Where(x => suggestions.Buckets.Any(y => y.Key == x.Key)).Count();
                // GtUV3 is the remainder after GtUV1, which already includes the people in GtUV2.
                // For example, Tong 100 and GtUV1 40 give GtUV3 60.
                baoCaoMau04.GtUV3 = baoCaoMau04.Tong - baoCaoMau04.GtUV1;
            }
            catch (Exception ex)
            {
                // A failure in a later search leaves the earlier counts in place, so a partly
                // filled report can be returned.
                _logError.Error(ex);
            }
            return baoCaoMau04;
        }
        /// <summary>
        /// Returns one row per vaccine and dose-order pair, from a VACXIN_ID aggregation capped at
        /// 50 vaccines, each with a THU_TU_MUI_TIEM sub-aggregation capped at 20 values. SoLuong
        /// holds the vaccine's total document count and repeats on each of its rows; for example
        /// vaccine 7 with 30 documents, split 20 and 10 over doses 1 and 2, gives rows (7, 30, 1,
        /// 20) and (7, 30, 2, 10).
        /// </summary>
        public List<BaoCaoThongKeUV> GetBaoCaoThongKeUV(BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            List<BaoCaoThongKeUV> lstBaoCaoThongKeUV = new List<BaoCaoThongKeUV>();
            try
            {
                string defaultIndex = Constant.DefaultSearchIndex;
                int PageSize = 10000;
                ISearchResponse<DoiTuongLichSuTiemBo> searchResponse;
                searchResponse = Elastic.Client.Search<DoiTuongLichSuTiemBo>(query => query.Index(defaultIndex).Type("_doc").Size(PageSize).Query(q => BuildQueryContainerLichSuTiemMau05(q, searchBO, diaPhuongId, 1))
                                                                    .Aggregations(agg => agg
                                                                            .Terms("VACXIN_ID", t => t.Field(f => f.VACXIN_ID).Size(50).Aggregations(a =>
                                                                            a.Terms("THU_TU_MUI_TIEM", x => x.Field(f => f.THU_TU_MUI_TIEM).Size(20))))
                                                                            ));
                var suggestions = searchResponse.Aggregations.Terms("VACXIN_ID");
                foreach (var bucket in suggestions.Buckets)
                {
                    var ThuTuMuiTiem = bucket.Terms("THU_TU_MUI_TIEM");
                    foreach (var bucketThuTuMuiTiem in ThuTuMuiTiem.Buckets)
                    {
                        // Keys are parsed with Convert.ToInt32, so a non-numeric key throws, and
                        // the catch then returns only the rows added before it.
                        lstBaoCaoThongKeUV.Add(
                            new BaoCaoThongKeUV
                            {
                                VacxinID = Convert.ToInt32(bucket.Key),
                                SoLuong = (int)bucket.DocCount,
                                SoMuiUV = Convert.ToInt32(bucketThuTuMuiTiem.Key),
                                SoLuongUV = (int)bucketThuTuMuiTiem.DocCount

                            });
                    }
                }
            }
            catch (Exception ex)
            {
                _logError.Error(ex);
            }
            return lstBaoCaoThongKeUV;
        }
        /// <summary>
        /// Builds the filter shared by both Mau04 reports as an AND of queries. Both date bounds
        /// take their year from DenNam, so the range stays within one calendar year. An impossible
        /// day or month makes the DateTime constructor throw, and the callers' catch handles it.
        /// The dates have unspecified kind, so ToUniversalTime treats them as local time when
        /// converting.
        /// </summary>
        private QueryContainer BuildQuerySoMuiUVMau04(QueryContainerDescriptor<DoiTuongLichSuTiemBo> q, BaoCaoSearchBO searchBO, decimal diaPhuongId, int? uvplus, bool hasThang = false)
        {
            DateTime tuNgay = new DateTime(Convert.ToInt32(searchBO.DenNam), Convert.ToInt32(searchBO.TuThang), Convert.ToInt32(searchBO.TuNgay), 0, 0, 0);
            DateTime toiNgay = new DateTime(Convert.ToInt32(searchBO.DenNam), Convert.ToInt32(searchBO.DenThang), Convert.ToInt32(searchBO.DenNgay), 23, 59, 59);

            // The birth window is measured back from the start date: a start in year Y admits
            // births from the same day in Y-35 up to, but not including, the same day in Y-15.
            DateTime phuNU35t = tuNgay.AddYears(-35);
            DateTime phuNU15t = tuNgay.AddYears(-15);

            return q.DateRange(r => r.Field(f => f.NGAY_TIEM).GreaterThanOrEquals(tuNgay.ToUniversalTime()))
                  && q.DateRange(r => r.Field(f => f.NGAY_TIEM).LessThan(toiNgay.ToUniversalTime()))
                  && (q.DateRange(r => r.Field(f => f.NGAY_SINH).GreaterThanOrEquals(phuNU35t.ToUniversalTime())) && q.DateRange(r => r.Field(f => f.NGAY_SINH).LessThan(phuNU15t.ToUniversalTime()))
                        && q.Term(t => t.Value(1).Field(f => f.GIOI_TINH)))
                                  && ((diaPhuongId == 0 && (q.Term(t => t.Value(diaPhuongId).Field(f => f.XA_DANG_KY_ID))
                                   || q.Term(t => t.Value(diaPhuongId).Field(f => f.CO_SO_XA_ID))))
                                || (diaPhuongId != 0 && (q.Term(t => t.Value(diaPhuongId).Field(f => f.XA_DANG_KY_ID))
                                   || q.Term(t => t.Value(diaPhuongId).Field(f => f.CO_SO_XA_ID))
                                   || q.Term(t => t.Value(diaPhuongId).Field(f => f.HUYEN_DANG_KY_ID))
                                   || q.Term(t => t.Value(diaPhuongId).Field(f => f.CO_SO_HUYEN_ID))
                                   || q.Term(t => t.Value(diaPhuongId).Field(f => f.TINH_DANG_KY_ID))
                                   || q.Term(t => t.Value(diaPhuongId).Field(f => f.CO_SO_TINH_ID)))))
                                     && q.NumericRange(t => t.Field(f => f.SO_MUI_UV).GreaterThanOrEquals(uvplus));
        }
    }
}
