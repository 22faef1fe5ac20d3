/*
 * Builds Elasticsearch queries and aggregations that count children and vaccination records for
 * the 0201-style vaccination reports. A private builder combines filters on DoiTuongBO for active
 * status, report date window, birth window, vaccination status and administrative area into one
 * AND query. Both public methods search the vaccination history index named in app settings with
 * size zero. They delegate filtering to BuildQueryContainerLichSuTiem and read only aggregation
 * results into a new TCTEVacXinCoBanTheoKhangNguyen. The first method yields a distinct-child
 * count for OPV3_PLUS; the second yields per-dose record counts for OPV1, OPV2 and OPV3_PLUS.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Model.TCMR;
using DAL;
using Business.CommonBusiness;
using Business.CommonBusiness.BaoCao;
using Business.CommonBusiness.DanhMuc;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;
using Newtonsoft.Json;
using Business.CommonHelper;
using AutoMapper;

using System;
using System.Data;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using System.Configuration;
using Dapper;
using Nest;


namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// loaiBaoCao picks the birth window ("0203" or "0201"), loaiDuLieu picks the status filter
        /// (1 to 3), and searchBO's CAP_ID picks one area filter; any other value of these simply
        /// adds no filter of that kind.
        /// </summary>
        private QueryContainer BuildQueryContainerSoTreTCDD_DuBL_BaoVeUVSS(QueryContainerDescriptor<DoiTuongBO> query, BaoCaoSearchBO searchBO, int loaiDuLieu, string loaiBaoCao)
        {
            // Every filter after this one is joined with &=, so each step can only narrow the
            // match set and never widen it.
            var queryContainer = query.Match(m => m
                .Field(f => f.IS_ACTIVE)
                .Query(((short)0).ToString()));

            // ParseExact accepts only the exact dd/MM/yyyy form and throws on any other form or on
            // null. Because the parsed value has unspecified kind, ToUniversalTime below treats it
            // as server local time.
            DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);
            DateTime toiNgay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null).AddDays(1); //Thời điểm cần lấy số liệu là ngày toiNgay 00:00h

            // Both report types use a birth window that runs from 1 January of an earlier year up
            // to, but not including, toiNgay. For example, if TU_NGAY falls in year Y, "0203"
            // starts at 1 January of Y-3 and "0201" starts at 1 January of Y-1.
            if (loaiBaoCao == "0203")
            {
                #region lấy dữ liệu mẫu 0203 (trẻ sinh từ 01/01 của năm (tuNgay - 3) đến hết ngày toiNgay)
                DateTime ngaySinhTuNgay = new DateTime(tuNgay.Year - 3, 1, 1);
                queryContainer &= query
                    .DateRange(r => r
                        .Field(f => f.NGAY_SINH)
                        .GreaterThanOrEquals(ngaySinhTuNgay.ToUniversalTime()));
                queryContainer &= query
                    .DateRange(r => r
                        .Field(f => f.NGAY_SINH)
                        .LessThan(toiNgay.ToUniversalTime()));
                #endregion
            }
            else if (loaiBaoCao == "0201")
            {
                #region lấy dữ liệu mẫu 0201 (trẻ sinh từ 01/01 của năm (tuNgay - 1) đến hết ngày toiNgay)
                DateTime ngaySinhTuNgay = new DateTime(tuNgay.Year - 1, 1, 1);
                queryContainer &= query
                    .DateRange(r => r
                        .Field(f => f.NGAY_SINH)
                        .GreaterThanOrEquals(ngaySinhTuNgay.ToUniversalTime()));
                queryContainer &= query
                    .DateRange(r => r
                        .Field(f => f.NGAY_SINH)
                        .LessThan(toiNgay.ToUniversalTime()));
                #endregion
            }


            // Types 1 and 2 need the completion date to fall in the half-open range from tuNgay up
            // to toiNgay, and they also need the matching flag to equal 1. Records whose flag is
            // set but whose date lies outside that range are left out.
            if (loaiDuLieu == 1)
            {
                #region lấy dữ liệu trẻ TCDD
                queryContainer &= query
                .DateRange(d => d
                    .Field(f => f.NGAY_TIEM_CHUNG_DAY_DU)
                    .GreaterThanOrEquals(tuNgay.ToUniversalTime()));
                queryContainer &= query
                .DateRange(d => d
                    .Field(f => f.NGAY_TIEM_CHUNG_DAY_DU)
                    .LessThan(toiNgay.ToUniversalTime()));
                queryContainer &= query.Term(t => t
                    .Field(f => f.TIEM_CHUNG_DAY_DU)
                    .Value(1));
                #endregion
            }
            else if (loaiDuLieu == 2)
            {
                #region lấy dữ liệu trẻ DU_MUI_BAI_LIET
                queryContainer &= query
                .DateRange(d => d
                    .Field(f => f.NGAY_DU_MUI_BAI_LIET)
                    .GreaterThanOrEquals(tuNgay.ToUniversalTime()));
                queryContainer &= query
                .DateRange(d => d
                    .Field(f => f.NGAY_DU_MUI_BAI_LIET)
                    .LessThan(toiNgay.ToUniversalTime()));
                queryContainer &= query.Term(t => t
                    .Field(f => f.DU_MUI_BAI_LIET)
                    .Value(1));
                #endregion
            }
            else if (loaiDuLieu == 3)
            {
                #region lấy dữ liệu trẻ TRE_DUOC_BAO_VE_UVSS
                // Type 3 filters birth date instead of a completion date. When it is combined with
                // a "0201" or "0203" birth window, the narrower tuNgay to toiNgay range is the one
                // that takes effect.
                queryContainer &= query
                .DateRange(d => d
                    .Field(f => f.NGAY_SINH)
                    .GreaterThanOrEquals(tuNgay.ToUniversalTime()));
                queryContainer &= query
                .DateRange(d => d
                    .Field(f => f.NGAY_SINH)
                    .LessThan(toiNgay.ToUniversalTime()));
                queryContainer &= query.Term(t => t
                    .Field(f => f.TRE_DUOC_BAO_VE_UVSS)
                    .Value(1));
                #endregion
            }


            //Cap xa phuong (bắt buộc nhập nếu có chọn cấp)
            if (searchBO.CAP_ID == 4 && searchBO.XA_ID > 0)
            {
                // Only the first branch whose level matches applies. If the chosen level's id is 0
                // or less, or CAP_ID is outside 1 to 4, the query is not filtered by area at all.
                queryContainer &= query.Term(t => t
                    .Field(f => f.XA_ID)
                    .Value(searchBO.XA_ID));
            }
            else if (searchBO.CAP_ID == 3 && searchBO.HUYEN_ID > 0)
            {
                queryContainer &= query.Term(t => t
                    .Field(f => f.HUYEN_ID)
                    .Value(searchBO.HUYEN_ID));
            }
            else if (searchBO.CAP_ID == 2 && searchBO.TINH_ID > 0)
            {
                queryContainer &= query.Term(t => t
                    .Field(f => f.TINH_ID)
                    .Value(searchBO.TINH_ID));
            }
            else if (searchBO.CAP_ID == 1 && searchBO.VUNG_MIEN_ID > 0)
            {
                queryContainer &= query.Term(t => t
                    .Field(f => f.VUNG_MIEN_ID)
                    .Value(searchBO.VUNG_MIEN_ID));
            }

            return queryContainer;
        }



        //OPV3_PLUS
        public async Task<TCTEVacXinCoBanTheoKhangNguyen> TimKiemDoiTuongLichSuTiemOPV3TheoDiaPhuongMau0201Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, bool congDon = false)
        {
            // Counts the distinct children that match the history filter built with OPV3: true, so
            // that a child with several matching records is counted once.
            try
            {
                // AppSettings returns null for a missing key, so a missing index setting makes
                // ToString throw here, and the catch below passes that error on.
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                var elasticClient = GetElasticClient();
                var pageSize = 0;

                // Size 0 returns no documents, only the aggregation, because just the count of
                // distinct children is used.
                var response = elasticClient
                .Search<DoiTuongLichSuTiemBo>(s => s
                    .Index(defaultIndex)
                    .Size(pageSize)
                    .Query(query => BuildQueryContainerLichSuTiem(query, searchBO, diaPhuongId, congDon, OPV3: true)
                    )
                    .Aggregations(aggs => aggs
                        .Cardinality("DOI_TUONG_ID", t => t.Field(f => f.DOI_TUONG_ID).PrecisionThreshold(40000))
                        ));

                // The cardinality value is nullable; the assignment below turns a null value into
                // 0 and truncates the double to an int.
                var soTre = response.Aggregations.Cardinality("DOI_TUONG_ID").Value;

                var TCTEVacXinCoBanTheoKhangNguyen = new TCTEVacXinCoBanTheoKhangNguyen();

                // OPV3_PLUS here is the number of distinct children, not the number of doses; it is
                // exact up to 40000 children and an estimate above that.
                TCTEVacXinCoBanTheoKhangNguyen.OPV3_PLUS = soTre.HasValue ? (int)soTre.Value : 0;

                return TCTEVacXinCoBanTheoKhangNguyen;
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers see failures unchanged.
                throw;
            }
        }

        /// <summary>
        /// Unlike the OPV3 method above, this one counts history records, not distinct children:
        /// each dose bucket's DocCount is the number of matching records.
        /// </summary>
        public async Task<TCTEVacXinCoBanTheoKhangNguyen> TimKiemDoiTuongLichSuTiemTheoDiaPhuongMau0201Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, bool congDon = false)
        {
            try
            {
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                var elasticClient = GetElasticClient();
                var pageSize = 0;

                // The aggregation groups records by VACXIN_ID and then, inside each vaccine, by
                // THU_TU_MUI_TIEM. MinimumDocumentCount(0) keeps dose buckets even when they hold
                // no records in the current filter.
                var response = elasticClient
                .Search<DoiTuongLichSuTiemBo>(s => s
                    .Index(defaultIndex)
                    .Size(pageSize)
                    .Query(query => BuildQueryContainerLichSuTiem(query, searchBO, diaPhuongId, congDon)
                    )
                    .Aggregations(aggs => aggs
                        .Terms("VACXIN_ID", v => v
                        .Field(f => f.VACXIN_ID)
                        .Aggregations(a => a
                            .Terms("THU_TU_MUI_TIEM", t => t
                                .Field(f => f.THU_TU_MUI_TIEM)
                                .MinimumDocumentCount(0)
                            )                           
                    )
                        )));

                var TCTEVacXinCoBanTheoKhangNguyen = new TCTEVacXinCoBanTheoKhangNguyen();

                var vacxin_ids = response.Aggregations.Terms("VACXIN_ID").Buckets;

                foreach (var vacxin_id in vacxin_ids)
                {
                    // Bucket keys come back as strings, so the vaccine id is compared as text.
                    // Buckets for every other vaccine are read but ignored.
                    if (vacxin_id.Key == "4")
                    {
                        var thu_tu_muis = vacxin_id.Terms("THU_TU_MUI_TIEM").Buckets;

                        foreach (var thu_tu_mui in thu_tu_muis)
                        {
                            // Dose orders 1, 2 and 3 map to OPV1, OPV2 and OPV3_PLUS, and any
                            // higher dose order is not added to OPV3_PLUS. For example, a "3"
                            // bucket with 120 records gives OPV3_PLUS = 120, even if one child has
                            // two dose-3 records.
                            if (thu_tu_mui.Key == "1")
                            {
                                TCTEVacXinCoBanTheoKhangNguyen.OPV1 = thu_tu_mui.DocCount.HasValue ? (int)thu_tu_mui.DocCount.Value : 0;
                            }
                            else if (thu_tu_mui.Key == "2")
                            {
                                TCTEVacXinCoBanTheoKhangNguyen.OPV2 = thu_tu_mui.DocCount.HasValue ? (int)thu_tu_mui.DocCount.Value : 0;
                            }
                            else if (thu_tu_mui.Key == "3")
                            {
                                TCTEVacXinCoBanTheoKhangNguyen.OPV3_PLUS = thu_tu_mui.DocCount.HasValue ? (int)thu_tu_mui.DocCount.Value : 0;
                            }
                        }
                    }
                }

                // Any field with no matching bucket keeps whatever value the new object was
                // created with.
                return TCTEVacXinCoBanTheoKhangNguyen;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
