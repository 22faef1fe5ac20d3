/*
 * Builds three Elasticsearch count reports over the vaccination-history index for one area ID,
 * each filling a KetQuaTiemVGBBO. Each report reads the index name from app settings, gets a
 * client from GetElasticClient and filters through the shared BuildQueryContainerLichSuTiemMau05.
 * Its Loaidata argument adds an update-type or cohort filter: the Mau05 report passes 1 and the
 * other two pass 3. Each search asks for no hits and reads only aggregation buckets, copying a
 * count into a field when the bucket key matches. Fields whose key never appears keep their
 * default, and any exception is rethrown to the caller.
 */
using AutoMapper;
using Business.CommonBusiness;
using Business.CommonBusiness.BaoCao;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;
using DAL.Mongo;
using Elasticsearch.Net;
using Hl7.Fhir.Model;
using Hl7.Fhir.Serialization;
using MongoDB.Bson;
using MongoDB.Driver;
using Nest;
using NPOI.SS.Formula.Functions;
using Payment.Utility;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<Model.TCMR.LICH_SU_TIEM_2>
    {
        #region Báo cáo Mẫu Số 05 trên elasticsearch
        /// <summary>
        /// Counts dose entries per vaccine and dose order for the Mau05 report. The counts come
        /// from a nested aggregation, so they count NGAY_TIEM entries, not parent documents: one
        /// record holding two matching entries with VACXIN_ID 4 and dose order 1 adds 2 to OPV1.
        /// </summary>
        public async Task<KetQuaTiemVGBBO> TimKiemDoiTuongLichSuTiemTheoDiaPhuongMau05Elastic(BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            try
            {
                // The app-settings indexer returns null for a missing key, and calling ToString on
                // that throws before any search is sent.
                var defaultIndex = System.Configuration.ConfigurationManager.AppSettings[CommonHelper.Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                var elastic = GetElasticClient();

                // Take(0) returns no hits, so only the aggregations carry the result. The outer
                // terms aggregation keeps at most 5000 vaccine buckets and the inner one at most
                // 100 dose-order buckets, so keys beyond those limits are dropped from the counts.
                var searchResponse = elastic.Search<DoiTuongLichSuTiemBo>(s => s
                    .Index(defaultIndex)
                    .Take(0)
                    .Source(source => source.Includes(camps => camps.Fields(t => t.LICH_SU_TIEM_ID, t => t.NGAY_TIEM_ID, t => t.NGAY_TIEM)))
                    .Query(query => BuildQueryContainerLichSuTiemMau05(query, searchBO, diaPhuongId, 1))
                    .DocValueFields(value => value
                        .Field(Infer.Field<DoiTuongLichSuTiemBo>(f => f.LICH_SU_TIEM_ID))
                        .Field(Infer.Field<DoiTuongLichSuTiemBo>(f => f.NGAY_TIEM_ID)))
                     .Aggregations(aa => aa
                        .Nested("GroupNested", nes => nes
                            .Path(f => f.NGAY_TIEM)
                            .Aggregations(aa1 => aa1
                                .Terms("VACXIN_ID", st => st
                                    .Field(f => f.NGAY_TIEM.First().VACXIN_ID)
                                    .Size(5000)
                                    .Aggregations(ag => ag
                                        .Terms("THU_TU_MUI_TIEM", st1 => st1
                                            .Field(f => f.NGAY_TIEM.First().THU_TU_MUI_TIEM)
                                            .Size(100))))))));

                // Starts with every count at the class's default, so a vaccine or dose with no
                // bucket is reported as that default.
                KetQuaTiemVGBBO retVal = new KetQuaTiemVGBBO();
                // The names "GroupNested", "VACXIN_ID" and "THU_TU_MUI_TIEM" must match the names
                // given in the aggregation request above, or these lookups find nothing.
                var OPV1Aggregate = searchResponse.Aggregations.Nested("GroupNested").Terms("VACXIN_ID");
                // Terms keys are unique within one aggregation, so each field below is assigned at
                // most once and plain assignment is enough.
                foreach (var item in OPV1Aggregate.Buckets)
                {
                    // Bucket keys arrive as strings, so the numeric IDs are compared in text form.
                    // Only dose order 1 is read for key "2".
                    if (item.Key == "2")
                    {
                        foreach (var itemnested1 in item.Terms("THU_TU_MUI_TIEM").Buckets)
                        {
                            if (itemnested1.Key == "1")
                            {
                                // A missing DocCount becomes 0. The long count is cast to int.
                                retVal.BCG = itemnested1.DocCount.HasValue ? (int)itemnested1.DocCount.Value : 0;
                            }
                        }
                    }
                    // Key "4" feeds three fields by dose order 1, 2 and 3. Any other dose order
                    // under this key is ignored.
                    if (item.Key == "4")
                    {
                        foreach (var itemnested1 in item.Terms("THU_TU_MUI_TIEM").Buckets)
                        {
                            if (itemnested1.Key == "1")
                            {
                                retVal.OPV1 = itemnested1.DocCount.HasValue ? (int)itemnested1.DocCount.Value : 0;
                            }
                            else if (itemnested1.Key == "2")
                            {
                                retVal.OPV2 = itemnested1.DocCount.HasValue ? (int)itemnested1.DocCount.Value : 0;
                            }
                            else if (itemnested1.Key == "3")
                            {
                                retVal.OPV3 = itemnested1.DocCount.HasValue ? (int)itemnested1.DocCount.Value : 0;
                            }
                        }
                    }
                    // Key "52" fills IPV from dose order 1 only.
                    if (item.Key == "52")
                    {
                        foreach (var itemnested1 in item.Terms("THU_TU_MUI_TIEM").Buckets)
                        {
                            if (itemnested1.Key == "1")
                            {
                                retVal.IPV = itemnested1.DocCount.HasValue ? (int)itemnested1.DocCount.Value : 0;
                            }
                        }
                    }
                    // Key "6" fills SOI1 from dose order 1 only. Buckets with any other vaccine
                    // key are skipped entirely.
                    if (item.Key == "6")
                    {
                        foreach (var itemnested1 in item.Terms("THU_TU_MUI_TIEM").Buckets)
                        {
                            if (itemnested1.Key == "1")
                            {
                                retVal.SOI1 = itemnested1.DocCount.HasValue ? (int)itemnested1.DocCount.Value : 0;
                            }
                        }
                    }
                }
                // The async method has no awaits, so the search runs synchronously and the task
                // completes with the filled object.
                return retVal;
            }

            catch (Exception e)
            {
                // Any failure, including a parse error on a date string or an index key that is
                // missing from config, is passed on to the caller.
                throw;
            }
        }

        /// <summary>
        /// Combines filters with NEST's &amp;&amp; operator, which produces a bool query whose
        /// clauses must all match. The IS_REMOVE term is always present, and each optional block
        /// adds further clauses. The diaPhuongId argument is matched against a different area field
        /// depending on CAP_ID and LOAI_DOI_TUONG.
        /// </summary>
        private Nest.QueryContainer BuildQueryContainerLichSuTiemMau05(QueryContainerDescriptor<DoiTuongLichSuTiemBo> query, BaoCaoSearchBO searchBO, decimal diaPhuongId, int Loaidata)
        {
            Nest.QueryContainer mustContainer = query.Term(t => t.IS_REMOVE, (int)searchBO.IS_REMOVE);
            // The history-update term is added only when the search asks for it. Otherwise records
            // are not filtered on IS_HISTORY_UPDATE.
            if (searchBO.IS_SEARCH_HISTORY_UPDATE == (int)Constant.EnumType.TRUE)
            {
                mustContainer = mustContainer && query.Term(t => t.IS_HISTORY_UPDATE, (int)searchBO.IS_SEARCH_HISTORY_UPDATE);
            }
            // Loại ngày
            if (searchBO.LOAI_NGAY_TIEM == (int)AppConstant.LOAI_DATE.TU_NGAY)
            {
                // ParseExact needs exactly "dd/MM/yyyy" and throws on any other shape or on null.
                // The null provider means the current culture is used.
                DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);
                mustContainer = mustContainer && query.DateRange(dr => dr.Field(fr => fr.NGAY_TIEM_DATE).GreaterThanOrEquals(tuNgay));
                // One day is added and LessThan is used below, so for a TOI_NGAY of day D every
                // time on D matches and midnight of D+1 does not.
                DateTime toiNgay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null).AddDays(1);
                mustContainer = mustContainer && query.DateRange(dr => dr.Field(fr => fr.NGAY_TIEM_DATE).LessThan(toiNgay));
            }
            // Loại ngày sinh
            if (searchBO.LOAI_NGAY_SINH == (int)AppConstant.LOAI_DATE.TU_NGAY)
            {
                // Birth dates use the same inclusive-start, next-day-exclusive-end pattern as the
                // injection-date range above.
                DateTime tuNgaySinh = DateTime.ParseExact(searchBO.NGAYSINH_TU_NGAY, "dd/MM/yyyy", null);
                mustContainer = mustContainer && query.DateRange(dr => dr.Field(fr => fr.NGAY_SINH).GreaterThanOrEquals(tuNgaySinh));
                DateTime toiNgaySinh = DateTime.ParseExact(searchBO.NGAYSINH_TOI_NGAY, "dd/MM/yyyy", null).AddDays(1);
                mustContainer = mustContainer && query.DateRange(dr => dr.Field(fr => fr.NGAY_SINH).LessThan(toiNgaySinh));
            }
            else
            {
                // Reached only when no birth-date range was chosen. With an injection-date range
                // and Loaidata 1, 2 or 3, births are limited to a floor derived from the start
                // year.
                if (searchBO.LOAI_NGAY_TIEM == (int)AppConstant.LOAI_DATE.TU_NGAY && searchBO.LOAI_NGAY_SINH != (int)AppConstant.LOAI_DATE.TU_NGAY && (Loaidata == 1 || Loaidata == 2 || Loaidata == 3))
                {
                    DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);
                    // For a TU_NGAY in year Y, only births from January 1 of year Y-1 onward
                    // match. No upper birth bound is set here.
                    DateTime tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 1, 1, 1);
                    mustContainer = mustContainer && query.DateRange(dr => dr.Field(fr => fr.NGAY_SINH).GreaterThanOrEquals(tuNgaySinhLayDuLieu));
                }
            }
            // Chi tuyến + DPHC
            #region #Region sửa theo BA mới
            if (Loaidata == 1)
            {
                // The three terms are joined with ||, so a record matches if its LAST_UPDATE_TYPE
                // equals any one of them.
                mustContainer = mustContainer && ((query.Term(tt => tt.LAST_UPDATE_TYPE, (int)Constant.TYPE_UPDATE.TIEM_CHUNG_DENGUE))// Tiêm nhắc lại
                                            || (query.Term(tt => tt.LAST_UPDATE_TYPE, (int)Constant.TYPE_UPDATE.TIEM_CHUNG_JEV))
                                            || (query.Term(tt => tt.LAST_UPDATE_TYPE, (int)Constant.TYPE_UPDATE.TIEM_CHUNG_UONV)));
            }
            else if (Loaidata == 2)
            {
                // Loaidata 2 checks the top-level LAST_UPDATE_TYPE against a single value.
                mustContainer = mustContainer && query.Term(tt => tt.LAST_UPDATE_TYPE, (int)Constant.TYPE_UPDATE.THEM_MOI_LICH_SU_TIEM); // Thêm mới lịch sử
            }
            else if (Loaidata == 3)
            {
                // Loaidata 3 checks the same value inside the nested NGAY_TIEM entries, so a
                // record matches when at least one entry carries it. A nested aggregation over
                // matched records still counts all of their NGAY_TIEM entries, not only the
                // entries that met this condition.
                mustContainer = mustContainer && query.Nested(nce => nce.Path(path => path.NGAY_TIEM).Query(childNce => childNce.Term(tt => tt.NGAY_TIEM.First().LAST_UPDATE_TYPE, (int)Constant.TYPE_UPDATE.THEM_MOI_LICH_SU_TIEM))); // Thêm mới lịch sử
            }
            else if (Loaidata == 4)
            {
                // The age window applies only when an injection-date range was chosen. Without
                // one, only the cohort filter below applies.
                if (searchBO.LOAI_NGAY_TIEM == (int)AppConstant.LOAI_DATE.TU_NGAY)
                {
                    DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);
                    // For a TU_NGAY in year Y, births from January 1 of Y-2 up to, but not
                    // including, January 1 of Y match, which covers the two years before Y.
                    DateTime tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 2, 1, 1);
                    DateTime toiNgaySinhLayDuLieu = new DateTime(tuNgay.Year, 1, 1);
                    mustContainer = mustContainer && query.DateRange(dr => dr.Field(fr => fr.NGAY_SINH).GreaterThanOrEquals(tuNgaySinhLayDuLieu));
                    mustContainer = mustContainer && query.DateRange(dr => dr.Field(fr => fr.NGAY_SINH).LessThan(toiNgaySinhLayDuLieu));
                }
                // Requires at least one nested COHORT_LIST entry with this cohort type.
                mustContainer = mustContainer && query.Nested(nce => nce.Path(path => path.COHORT_LIST).Query(childNce => childNce.Term(tt => tt.COHORT_LIST.First().COHORT_TYPE_ID, (int)Constant.COHORT_TYPE_ID.COHORT_THUC_PHAM_ID))); // ĐTNC
            }
            else if (Loaidata == 5)
            {
                if (searchBO.LOAI_NGAY_TIEM == (int)AppConstant.LOAI_DATE.TU_NGAY)
                {
                    DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);
                    // The window here is five years: births from January 1 of Y-5 to before
                    // January 1 of Y.
                    DateTime tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 5, 1, 1);
                    DateTime toiNgaySinhLayDuLieu = new DateTime(tuNgay.Year, 1, 1);
                    mustContainer = mustContainer && query.DateRange(dr => dr.Field(fr => fr.NGAY_SINH).GreaterThanOrEquals(tuNgaySinhLayDuLieu));
                    mustContainer = mustContainer && query.DateRange(dr => dr.Field(fr => fr.NGAY_SINH).LessThan(toiNgaySinhLayDuLieu));
                }
                mustContainer = mustContainer && query.Nested(nce => nce.Path(path => path.COHORT_LIST).Query(childNce => childNce.Term(tt => tt.COHORT_LIST.First().COHORT_TYPE_ID, (int)Constant.COHORT_TYPE_ID.COHORT_LAO_HOA_HOC_ID))); // Lão hoá học
            }
            #endregion

            #region Cap + Loai doi tuong
            // When CAP_ID matches none of the listed levels, or LOAI_DOI_TUONG is neither 1 nor 2,
            // no area clause is added and the search covers every area.
            if (searchBO.CAP_ID == (int)Constant.KEYS_ID.TINH)
            {
                // At the province, district and commune levels, both object types filter on the
                // same area field.
                if (searchBO.LOAI_DOI_TUONG == 1)
                {
                    mustContainer = mustContainer && query.Term(t => t.TINHID, diaPhuongId);
                }
                else
                    if (searchBO.LOAI_DOI_TUONG == 2)
                {
                    mustContainer = mustContainer && query.Term(t => t.TINHID, diaPhuongId);
                }
            }
            else if (searchBO.CAP_ID == (int)Constant.KEYS_ID.HUYEN)
            {
                if (searchBO.LOAI_DOI_TUONG == 1)
                {
                    mustContainer = mustContainer && query.Term(t => t.HUYENID, diaPhuongId);
                }
                else
                    if (searchBO.LOAI_DOI_TUONG == 2)
                {
                    mustContainer = mustContainer && query.Term(t => t.HUYENID, diaPhuongId);
                }
            }
            else if (searchBO.CAP_ID == (int)Constant.KEYS_ID.XA)
            {
                if (searchBO.LOAI_DOI_TUONG == 1)
                {
                    mustContainer = mustContainer && query.Term(t => t.XAID, diaPhuongId);
                }
                else
                    if (searchBO.LOAI_DOI_TUONG == 2)
                {
                    mustContainer = mustContainer && query.Term(t => t.XAID, diaPhuongId);
                }
            }
            else if (searchBO.CAP_ID == (int)Constant.KEYS_ID.ALLDIAPHUONG || searchBO.CAP_ID == (int)Constant.KEYS_ID.TRUNGUONG)
            {
                // At the all-areas and central levels, type 1 matches the ID against TUYENID and
                // type 2 matches it against KHOID.
                if (searchBO.LOAI_DOI_TUONG == 1)
                {
                    mustContainer = mustContainer && query.Term(t => t.TUYENID, diaPhuongId);
                }
                else
                    if (searchBO.LOAI_DOI_TUONG == 2)
                {
                    mustContainer = mustContainer && query.Term(t => t.KHOID, diaPhuongId);
                }
            }
            #endregion
            // The returned container becomes the search query, and all of its clauses must match.
            return mustContainer;
        }
        #endregion

        #region Báo cáo Mẫu Số 06.3 trên elasticsearch
        /// <summary>
        /// Counts nested antigen entries for the 06.3 report. Only antigen key "290" is read, and
        /// its counts are split by dose order into DPT1, DPT2 and DPT3.
        /// </summary>
        public async Task<KetQuaTiemVGBBO> TimKiemDoiTuongLichSuTiemDPT_VGB_HIBTheoDiaPhuongMau05Elastic(BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            try
            {
                var defaultIndex = System.Configuration.ConfigurationManager.AppSettings[CommonHelper.Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                var elastic = GetElasticClient();

                // Uses Loaidata 3, so records must have a nested NGAY_TIEM entry with the
                // new-history update type. The aggregation goes one level deeper, into
                // KHANG_NGUYEN inside each NGAY_TIEM entry.
                var searchResponse = elastic.Search<DoiTuongLichSuTiemBo>(s => s
                    .Index(defaultIndex)
                    .Take(0)
                    .Source(source => source.Includes(camps => camps.Fields(t => t.LICH_SU_TIEM_ID, t => t.NGAY_TIEM_ID, t => t.KHANG_NGUYEN, t => t.NGAY_TIEM)))
                    .Query(query => BuildQueryContainerLichSuTiemMau05(query, searchBO, diaPhuongId, 3))
                    .DocValueFields(value => value
                        .Field(Infer.Field<DoiTuongLichSuTiemBo>(f => f.LICH_SU_TIEM_ID))
                        .Field(Infer.Field<DoiTuongLichSuTiemBo>(f => f.NGAY_TIEM_ID)))
                    .Aggregations(aa => aa
                        .Nested("GroupNested", nes => nes
                            .Path(f => f.NGAY_TIEM)
                            .Aggregations(aa1 => aa1
                                .Terms("KHANG_NGUYEN_ID", st => st
                                    .Field(f => f.NGAY_TIEM.First().KHANG_NGUYEN.First().KHANG_NGUYEN_ID)
                                    .Order(TermsOrder.KeyAscending)
                                    .Size(5000)
                                    .Aggregations(ag => ag
                                        .Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN", st1 => st1
                                            .Field(f => f.NGAY_TIEM.First().KHANG_NGUYEN.First().THU_TU_MUI_TIEM)
                                            .Size(100))))))));

                // DPT3 is accumulated with +=, so it starts from the object's default value.
                KetQuaTiemVGBBO retVal = new KetQuaTiemVGBBO();
                // The lookup names must match "KHANG_NGUYEN_ID" and "THU_TU_MUI_TIEM_KHANG_NGUYEN"
                // from the request.
                var OPV1Aggregate = searchResponse.Aggregations.Nested("GroupNested").Terms("KHANG_NGUYEN_ID");
                foreach (var item in OPV1Aggregate.Buckets)
                {
                    // Buckets for any antigen other than "290" are skipped.
                    if (item.Key == "290")
                    {
                        foreach (var itemnested1 in item.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN").Buckets)
                        {
                            if (itemnested1.Key == "1")
                            {
                                retVal.DPT1 = itemnested1.DocCount.HasValue ? (int)itemnested1.DocCount.Value : 0;
                            }
                            else if (itemnested1.Key == "2")
                            {
                                retVal.DPT2 = itemnested1.DocCount.HasValue ? (int)itemnested1.DocCount.Value : 0;
                            }
                            else
                            {
                                // Every dose order other than 1 and 2 is summed into DPT3: with
                                // buckets 3 holding 10 and 4 holding 2, DPT3 becomes 12. The inner
                                // bucket limit of 100 bounds which dose orders can be summed.
                                retVal.DPT3 += itemnested1.DocCount.HasValue ? (int)itemnested1.DocCount.Value : 0;
                            }
                        }
                    }
                }
                // DPT1 and DPT2 remain at their default when dose order 1 or 2 has no bucket.
                return retVal;
            }

            catch (Exception e)
            {
                // The unused exception variable is rethrown with its original stack trace kept.
                throw;
            }
        }
        #endregion

        #region Báo cáo Mẫu Số 06.2 + 06.7 trên elasticsearch
        /// <summary>
        /// Splits matching records for the 06.2 and 06.7 reports by the top-level VGBSS_24H value,
        /// using the same Loaidata 3 filter as the 06.3 report. This aggregation is not nested, so
        /// each count is a number of records, not of dose entries.
        /// </summary>
        public async Task<KetQuaTiemVGBBO> TimKiemDoiTuongLichSuTiemVGBSS_24HTheoDiaPhuongMau05Elastic(BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            try
            {
                var defaultIndex = System.Configuration.ConfigurationManager.AppSettings[CommonHelper.Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                var elastic = GetElasticClient();

                // Only one terms aggregation is requested, and Take(0) again means no hits are
                // read.
                var searchResponse = elastic.Search<DoiTuongLichSuTiemBo>(s => s
                    .Index(defaultIndex)
                    .Take(0)
                    .Source(source => source.Includes(camps => camps.Fields(t => t.LICH_SU_TIEM_ID, t => t.NGAY_TIEM_ID, t => t.KHANG_NGUYEN, t => t.NGAY_TIEM)))
                    .Query(query => BuildQueryContainerLichSuTiemMau05(query, searchBO, diaPhuongId, 3))
                    .DocValueFields(value => value
                        .Field(Infer.Field<DoiTuongLichSuTiemBo>(f => f.LICH_SU_TIEM_ID))
                        .Field(Infer.Field<DoiTuongLichSuTiemBo>(f => f.NGAY_TIEM_ID)))
                    .Aggregations(aa => aa
                        .Terms("VGBSS_24H", st => st
                            .Field(f => f.VGBSS_24H)
                            .Order(TermsOrder.KeyAscending)
                            .Size(5000))));

                KetQuaTiemVGBBO retVal = new KetQuaTiemVGBBO();
                // Keys other than "0" and "1" are ignored, so records with any other VGBSS_24H
                // value appear in neither field.
                var OPV1Aggregate = searchResponse.Aggregations.Terms("VGBSS_24H");
                foreach (var item in OPV1Aggregate.Buckets)
                {
                    //TRUOC 24 H == 0 , SAU 24H = 1
                    if (item.Key == "1")
                    {
                        // A missing DocCount becomes 0, the same as in the other reports.
                        retVal.VGBSS_SAU_24 = item.DocCount.HasValue ? (int)item.DocCount.Value : 0;
                    }
                    else if (item.Key == "0")
                    {
                        retVal.VGBSS_TRUOC_24 = item.DocCount.HasValue ? (int)item.DocCount.Value : 0;
                    }
                }
                // Only the two VGBSS fields are set here, and every other count field keeps its
                // default.
                return retVal;
            }
            catch (Exception e)
            {
                // Errors are passed on to the caller here as well, the same as in the other reports.
                throw;
            }
        }
        #endregion

    }
}
