/*
 * Counts distinct DOI_TUONG_ID values among records in an Elasticsearch index that match a date
 * window, a minimum SO_MUI_UV value, status flags and an area filter, and returns the count in one
 * field of a new UonVanPhuNu. Each public method reads the index name from app settings and sends
 * a zero-size search built by the shared private query builder. It groups the hits with a terms
 * aggregation on DOI_TUONG_ID and stores the bucket count. The three methods differ only in the
 * threshold (2, 3 or 5), whether the age-band branch is on, and which field they fill. No state is
 * kept between calls: each builds its own client and model.
 */
using AutoMapper;
using Business.CommonBusiness.BaoCao;
using Business.CommonBusiness.DanhMuc;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;
using DAL.Mongo;
using Model.TCMR;
using System;
using System.Configuration;
using System.Threading.Tasks;
using System.Data;
using Newtonsoft.Json;
using Dapper;
using DAL;
using Business.CommonBusiness;
using MongoDB.Driver;
using Nest;
using System.Linq;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Joins every filter with AND into one query. For example, TU_NGAY "15/03/2020" gives
        /// phuNU35t 1985-01-01 and phuNU15t 2006-01-01, so the age branch keeps NGAY_SINH in years
        /// 1985 through 2005, because the upper bound is exclusive.
        /// </summary>
        private QueryContainer BuildQuerySoMuiUVMau04(QueryContainerDescriptor<global::Business.CommonBusiness.Elasticsearch.DoiTuongLichSuTiemBo> query, BaoCaoSearchBO searchBO, decimal diaPhuongId, int? uvplus, bool phuNu1535 = false)
        {
            // ParseExact throws on a null or non-"dd/MM/yyyy" date. The callers pass this on.
            // The parsed date has an unspecified kind, so ToUniversalTime
            // treats it as local time.
            DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);

            QueryContainer queryContainer = query.DateRange(r => r.Field(f => f.NGAY_TIEM).GreaterThanOrEquals(tuNgay.ToUniversalTime()));

            var dDenNgay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null);
            // Adding one day and then using LessThan makes TOI_NGAY cover its whole day: TOI_NGAY
            // "31/03/2020" keeps NGAY_TIEM up to, but not including, 2020-04-01 00:00 local time.
            var toiNgay = dDenNgay.AddDays(1);

            queryContainer &= query.DateRange(r => r.Field(f => f.NGAY_TIEM).LessThan(toiNgay.ToUniversalTime()));

            DateTime phuNU35t = new DateTime((tuNgay.Year - 35), 1, 1);
            DateTime phuNU15t = new DateTime((tuNgay.Year - 14), 1, 1);

            if (phuNu1535)
            {
                // The negated range keeps documents whose LICH_SU_MANG_THAI_ID is below zero or
                // absent. This is the opposite of the else branch, which requires a value of at
                // least zero.
                queryContainer &= (!query.Range(t => t.Field(f => f.LICH_SU_MANG_THAI_ID).GreaterThanOrEquals(0)));
                queryContainer &= query.DateRange(r => r.Field(f => f.NGAY_SINH).GreaterThanOrEquals(phuNU35t.ToUniversalTime()));

                queryContainer &= query.DateRange(r => r.Field(f => f.NGAY_SINH).LessThan(phuNU15t.ToUniversalTime()));
            }
            else
            {
                queryContainer &= query.Range(t => t.Field(f => f.LICH_SU_MANG_THAI_ID).GreaterThanOrEquals(0));
            }

            // Each of the three status fields must equal 0 for a record to count.
            queryContainer &= query.Term(t => t.Field(f => f.LST_IS_ACTIVE).Value(0));

            queryContainer &= query.Term(t => t.Field(f => f.NGUNG_THEO_DOI).Value(0));

            queryContainer &= query.Term(t => t.Field(f => f.DT_IS_ACTIVE).Value(0));

            // Keeps records whose SO_MUI_UV is at least uvplus. Every caller in this class passes
            // a number, never null.
            queryContainer &= query.Range(t => t.Field(f => f.SO_MUI_UV).GreaterThanOrEquals(uvplus));

            // LOAI_SO_LIEU picks the field kind: 1 matches a *_DANG_KY_ID field and 2 a CO_SO_*
            // field. CAP_ID 4 and 3 use the same XA fields, 2 uses the HUYEN fields, and 0 or 1
            // the TINH fields. Any other CAP_ID or LOAI_SO_LIEU adds no area term, so the count
            // then spans the whole index under the remaining filters.
            if (searchBO.CAP_ID == 4)
            {
                if (searchBO.LOAI_SO_LIEU == 1)
                {
                    queryContainer &= query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                }
                else if (searchBO.LOAI_SO_LIEU == 2)
                {
                    queryContainer &= query.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(diaPhuongId));
                }
            }
            else if (searchBO.CAP_ID == 3)
            {
                if (searchBO.LOAI_SO_LIEU == 1)
                {

                    queryContainer &= query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                }
                else if (searchBO.LOAI_SO_LIEU == 2)
                {

                    queryContainer &= query.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(diaPhuongId));
                }
            }
            else if (searchBO.CAP_ID == 2)
            {
                if (searchBO.LOAI_SO_LIEU == 1)
                {

                    queryContainer &= query.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(diaPhuongId));
                }
                else if (searchBO.LOAI_SO_LIEU == 2)
                {

                    queryContainer &= query.Term(t => t.Field(f => f.CO_SO_HUYEN_ID).Value(diaPhuongId));
                }
            }
            else if (searchBO.CAP_ID == 0 || searchBO.CAP_ID == 1)
            {
                if (searchBO.LOAI_SO_LIEU == 1)
                {
                    queryContainer &= query.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(diaPhuongId));
                }
                else if (searchBO.LOAI_SO_LIEU == 2)
                {

                    queryContainer &= query.Term(t => t.Field(f => f.CO_SO_TINH_ID).Value(diaPhuongId));
                }

            }
            return queryContainer;
        }

        /// <summary>
        /// Marked async but contains no await, so the search runs synchronously before the task is
        /// returned. The int diaPhuongId widens to decimal for the builder. Uses threshold 2
        /// without the age branch and sets only SO_PNCT_UV2_PLUS, leaving the other model fields at
        /// their defaults.
        /// </summary>
        public async Task<UonVanPhuNu> LichSuTiemUV2PlusTheoDiaPhuongMau04Elastic(BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            try
            {
                // ToString on the indexer result throws NullReferenceException when the setting
                // key is missing.
                var defaultIndex = ConfigurationManager.AppSettings[global::Business.CommonHelper.Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();

                var client = GetElasticClient();
                // A size of 0 returns no documents, only the aggregation, which is all the count
                // needs.
                var PageSize = 0;
                // The terms aggregation size of Int32.MaxValue gives every distinct DOI_TUONG_ID
                // its own bucket. Several matching records for one id fall into one bucket, so
                // three records spread over two ids count as 2.
                var sResult = client.Search<DoiTuongLichSuTiemBo>(s => s
                                .Index(defaultIndex)
                                .Size(PageSize)
                                .Query(mt => BuildQuerySoMuiUVMau04(mt, searchBO, diaPhuongId, 2))
                                .Aggregations(a => a
                                    .Terms("DOI_TUONG_ID", ts => ts
                                        .Field(p => p.DOI_TUONG_ID)
                                        .Size(Int32.MaxValue)
                                    )
                        )
                );

                var model = new UonVanPhuNu();

                var listBucketDH = ((MultiBucketAggregate<KeyedBucket<string>>)sResult.Aggregations.Terms("DOI_TUONG_ID")).Buckets;
                model.SO_PNCT_UV2_PLUS = listBucketDH.Count();
                return model;
            }
            catch (Exception ex)
            {
                // A bare throw rethrows with the original stack trace, so callers see the same
                // exception as without the try block.
                throw;
            }

        }

        /// <summary>
        /// Same flow with threshold 3 and the age branch on. It sets only SO_PN1535_UV3.
        /// </summary>
        public async Task<UonVanPhuNu> LichSuTiemUV3PlusTheoDiaPhuongMau04Elastic(BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            try
            {
                var defaultIndex = ConfigurationManager.AppSettings[global::Business.CommonHelper.Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();

                var client = GetElasticClient();
                var PageSize = 0;
                var sResult = client.Search<DoiTuongLichSuTiemBo>(s => s
                                .Index(defaultIndex)
                                .Size(PageSize)
                                .Query(mt => BuildQuerySoMuiUVMau04(mt, searchBO, diaPhuongId, 3, true))
                                .Aggregations(a => a
                                    .Terms("DOI_TUONG_ID", ts => ts
                                        .Field(p => p.DOI_TUONG_ID)
                                        .Size(Int32.MaxValue)
                                    )
                    )
                );

                var model = new UonVanPhuNu();

                model.SO_PN1535_UV3 = ((MultiBucketAggregate<KeyedBucket<string>>)sResult.Aggregations.Terms("DOI_TUONG_ID")).Buckets.Count();
                return model;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Same flow with threshold 5 and no age branch. It sets only SO_PNCT_UV5.
        /// </summary>
        public async Task<UonVanPhuNu> LichSuTiemUV5PlusTheoDiaPhuongMau04Elastic(BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            try
            {
                var defaultIndex = ConfigurationManager.AppSettings[global::Business.CommonHelper.Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();

                var client = GetElasticClient();
                var PageSize = 0;
                var sResult = client.Search<DoiTuongLichSuTiemBo>(s => s
                                .Index(defaultIndex)
                                .Size(PageSize)
                                .Query(mt => BuildQuerySoMuiUVMau04(mt, searchBO, diaPhuongId, 5))
                                .Aggregations(a => a
                                    .Terms("DOI_TUONG_ID", ts => ts
                                        .Field(p => p.DOI_TUONG_ID)
                                        .Size(Int32.MaxValue)
                                    )
                    )
                );

                var model = new UonVanPhuNu();

                // The count is the number of buckets, not a document total.
                model.SO_PNCT_UV5 = ((MultiBucketAggregate<KeyedBucket<string>>)sResult.Aggregations.Terms("DOI_TUONG_ID")).Buckets.Count();
                return model;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
