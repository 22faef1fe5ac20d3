/*
 * Counts DoiTuongLichSuTiemBo documents in an Elasticsearch index by KHANG_NGUYENs entry and dose
 * order, one kind of count per public method. A private helper builds the shared filter: a date
 * window on NGAY_TIEM, a birth-date floor, fixed LST_IS_ACTIVE and VACXIN_ID terms, and a location
 * term chosen by CAP_ID. Each public method adds two nested conditions on KHANG_NGUYENs and asks
 * for no hits, only a nested terms aggregation by KHANG_NGUYEN_ID and then by dose order. It
 * copies the matching bucket counts into a new TCTETren1Tuoi. Every call builds its own client and
 * result, so the methods share no state and can run in any order.
 */
using System;
using System.Linq;
using System.Transactions;
using System.Data.Entity;
using DAL;
using Model.TCMR;
using System.Net.Http;
using Business.CommonBusiness.Elasticsearch;
using Nest;
using System.Configuration;
using System.Threading.Tasks;
using Business.CommonBusiness;
using Business.CommonHelper;

namespace Business.Business
{
    /// <summary>
    /// Lớp xử lí dữ liệu lịch sử tiêm trẻ em
    /// </summary>
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        #region private 

        /// <summary>
        /// Hàm dùng để tạo câu query tìm kiếm elasticsearch database tc =  lich_su_tiem
        /// </summary>
        /// <param name="query"></param>
        /// <param name="searchBO"></param>
        /// <returns></returns>
        private QueryContainer BuildQueryContainerLichSuTiem(QueryContainerDescriptor<DoiTuongLichSuTiemBo> query, BaoCaoSearchBO searchBO, decimal diaPhuongId, bool congDon, bool OPV3 = false)
        {
            // The dates must be in dd/MM/yyyy. Any other format throws a FormatException, which
            // the public search methods pass on to their caller.
            var tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);

            // The lower bound is inclusive, from midnight at the start of TU_NGAY. ParseExact
            // gives a DateTime of Unspecified kind, which ToUniversalTime treats as local time
            // before it converts to UTC.
            QueryContainer queryContainer = query.DateRange(r => r.Field(f => f.NGAY_TIEM).GreaterThanOrEquals(tuNgay.ToUniversalTime()));

            // Adding one day here and using LessThan below makes TOI_NGAY inclusive. For example,
            // an end date of the 15th keeps every record up to, but not including, midnight at the
            // start of the 16th.
            var toiNgay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null).AddDays(1);

            queryContainer &= query.DateRange(r => r.Field(f => f.NGAY_TIEM).LessThan(toiNgay.ToUniversalTime()));

            // The birth-date floor is 1 January of the year before TU_NGAY's year. A TU_NGAY in
            // year Y keeps only records born on or after 1 January of Y-1, however late in Y the
            // window starts.
            var tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 1, 1, 1);

            queryContainer &= query.DateRange(r => r.Field(f => f.NGAY_SINH).GreaterThanOrEquals(tuNgaySinhLayDuLieu.ToUniversalTime()));

            //là lịch sử tiêm hợp lệ
            queryContainer &= query.Term(t => t.Field(f => f.LST_IS_ACTIVE).Value(0));
            //là 1 mũi tiêm trẻ em
            queryContainer &= query.Term(t => t.Field(f => f.VACXIN_ID).Value(4));
            //là là mũi iyên cứu kiểm tra OPV lớn hơn hoặc bằng 3
            if (OPV3)
            {
                // This is added only when OPV3 is true. None of the four searches below pass it,
                // so for them THU_TU_MUI_TIEM is not limited.
                queryContainer &= query.Range(r => r.Field(f => f.THU_TU_MUI_TIEM).GreaterThanOrEquals(3));
            }

            // congDon decides where the location id comes from. When true, the id for the level is
            // read from searchBO itself (XA_ID, HUYEN_ID, TINH_ID or VUNG_MIEN_ID). When false,
            // diaPhuongId is used for whichever level applies.
            if (congDon)
            {
                // If CAP_ID matches none of these four levels, no location term is added and the
                // query covers every location. In this branch that includes CapXa_CapTinh.
                if (searchBO.CAP_ID == DefineVungMien.CapXa)
                {
                    queryContainer &= query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                }
                else if (searchBO.CAP_ID == DefineVungMien.CapHuyen)
                {
                    queryContainer &= query.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID));
                }
                else if (searchBO.CAP_ID == DefineVungMien.CapTinh)
                {
                    queryContainer &= query.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID));
                }
                else if (searchBO.CAP_ID == DefineVungMien.CapKhuVuc)
                {
                    queryContainer &= query.Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID));
                }
            }
            else
            {
                // In non-cumulative mode, CapXa_CapTinh is treated as province level. CapKhuVuc
                // filters on the registered region field with diaPhuongId.
                if (searchBO.CAP_ID == DefineVungMien.CapXa)
                {
                    // The public methods pass diaPhuongId as an int, which is widened to the
                    // decimal parameter with no loss.
                    queryContainer &= query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                }
                else if (searchBO.CAP_ID == DefineVungMien.CapHuyen)
                {
                    queryContainer &= query.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(diaPhuongId));
                }
                else if (searchBO.CAP_ID == DefineVungMien.CapXa_CapTinh || searchBO.CAP_ID == DefineVungMien.CapTinh)
                {
                    queryContainer &= query.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(diaPhuongId));
                }
                else if (searchBO.CAP_ID == DefineVungMien.CapKhuVuc)
                {
                    queryContainer &= query.Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(diaPhuongId));
                }
            }

            // The returned container is the AND of every term added above. The public methods
            // place it in a bool must clause next to their own nested conditions.
            return queryContainer;
        }

        #endregion private

        #region elasticsearch

        /// <summary>
        /// Hàm dùng để tìm kiếm lịch sử tiêm trên elasticsearch
        /// </summary>
        /// <param name="searchBO">thông tin tìm kiếm</param>
        /// <param name="diaPhuongId">iddiaPhuong của người cần tìm kiếm</param>
        /// <param name="congDon">true nếu là công dồn, false nếu không phải công dồn</param>
        /// <returns></returns>
        public async Task<TCTETren1Tuoi> TimKiemDoiTuongLichSuTiemKhangNguyenSoi2TheoDiaPhuongMau0301Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, bool congDon = false)
        {
            // Every failure is passed on to the caller: a missing config key, a bad date, a
            // connection error, or a missing aggregation.
            try
            {
                // If the app setting is absent, the indexer returns null and ToString throws. That
                // exception is passed on by the catch.
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();

                // A fresh client is obtained from GetElasticClient on each call; nothing is cached
                // in this class.
                var client = GetElasticClient();

                // The second Size call below replaces ElasticsearchConfig.Size with this 0, so the
                // search returns no hits and only the aggregation counts are read. The method has
                // no await, so the search runs synchronously and the returned task is already
                // complete.
                int PageSize = 0;

                // The three must clauses are combined with AND: the shared filter, a nested match
                // on order "2" and a separate nested match on KHANG_NGUYEN_ID 8. As two separate
                // nested queries, they can be met by different KHANG_NGUYENs entries of the same
                // document.
                var reponse = client.Search<DoiTuongLichSuTiemBo>(s =>
                        s.Index(defaultIndex)
                        .Size(ElasticsearchConfig.Size)
                        .Query(q => q.Bool(b => b.Must(m => BuildQueryContainerLichSuTiem(m, searchBO, diaPhuongId, congDon), //là lịch sử tiêm hợp lệ
                                                        a => a.Nested(nn => nn.Path(n => n.KHANG_NGUYENs)
                                                                            .Query(qn => qn.Term(dn => dn.Field("KHANG_NGUYENs.THU_TU_MUI_TIEM_KHANG_NGUYEN").Value("2")))),
                                                        an => an.Nested(nn => nn.Path(n => n.KHANG_NGUYENs)
                                                                            .Query(qn => qn.Term(dn => dn.Field("KHANG_NGUYENs.KHANG_NGUYEN_ID").Value(8)))))))
                                            .From(0)
                                            .Size(PageSize)
                                            .Aggregations(aggregation => aggregation.Nested("GroupNested", nt => nt.Path(np => np.KHANG_NGUYENs).Aggregations(nsubAgg => nsubAgg.Terms("KHANG_NGUYEN_ID", subCollectionType => subCollectionType.Field("KHANG_NGUYENs.KHANG_NGUYEN_ID").Aggregations(subch => subch.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN", subchitiet => subchitiet.Field("KHANG_NGUYENs.THU_TU_MUI_TIEM_KHANG_NGUYEN")))))))
                                       );

                // Fields that no bucket below sets keep whatever value a new TCTETren1Tuoi starts
                // with.
                TCTETren1Tuoi result = new TCTETren1Tuoi();

                //khang nguyen soi

                var khangnguyensoi = reponse.Aggregations.Nested("GroupNested").Terms("KHANG_NGUYEN_ID");

                // The aggregation covers every KHANG_NGUYENs entry of the matched documents, not
                // only the entries that met the nested queries. Buckets for other ids and orders
                // can therefore come back, and they are skipped here.
                foreach (var khangnguyen in khangnguyensoi.Buckets)
                {
                    // Terms bucket keys arrive as strings even for numeric fields, so ids and
                    // orders are compared as text.
                    if (khangnguyen.Key == "8")
                    {
                        foreach (var thutukhangnguyen in khangnguyen.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN").Buckets)
                        {
                            if (thutukhangnguyen.Key == "2")
                            {
                                // DocCount inside a nested aggregation counts KHANG_NGUYENs
                                // entries, not parent documents. A document holding two entries
                                // with id 8 and order 2 adds 2. If the bucket is absent, SOI2 is
                                // left untouched.
                                result.SOI2 = thutukhangnguyen.DocCount.HasValue ? (int)thutukhangnguyen.DocCount.Value : 0;
                            }
                        }
                    }
                }
                // Only SOI2 is written by this method.
                return result;
            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Hàm dùng để tìm kiếm lịch sử tiêm trên elasticsearch
        /// </summary>
        /// <param name="searchBO">thông tin tìm kiếm</param>
        /// <param name="diaPhuongId">iddiaPhuong của người cần tìm kiếm</param>
        /// <param name="congDon">true nếu là công dồn, false nếu không phải công dồn</param>
        /// <returns></returns>
        public async Task<TCTETren1Tuoi> TimKiemDoiTuongLichSuTiemKhangNguyenRubellaTheoDiaPhuongMau0301Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, bool congDon = false)
        {
            // Same flow and error handling as the SOI2 search, but KHANG_NGUYEN_ID 176 and order
            // "1" are used in both the query and the bucket lookup.
            try
            {
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();

                var client = GetElasticClient();

                int PageSize = 0;

                var reponse = client.Search<DoiTuongLichSuTiemBo>(s =>
                        s.Index(defaultIndex)
                        .Size(ElasticsearchConfig.Size)
                        .Query(q => q.Bool(b => b.Must(m => BuildQueryContainerLichSuTiem(m, searchBO, diaPhuongId, congDon), //là lịch sử tiêm hợp lệ
                                                        a => a.Nested(nn => nn.Path(n => n.KHANG_NGUYENs)
                                                                            .Query(qn => qn.Term(dn => dn.Field("KHANG_NGUYENs.THU_TU_MUI_TIEM_KHANG_NGUYEN").Value("1")))),
                                                        an => an.Nested(nn => nn.Path(n => n.KHANG_NGUYENs)
                                                                            .Query(qn => qn.Term(dn => dn.Field("KHANG_NGUYENs.KHANG_NGUYEN_ID").Value(176)))))))
                                            .From(0)
                                            .Size(PageSize)
                                            .Aggregations(aggregation => aggregation.Nested("GroupNested", nt => nt.Path(np => np.KHANG_NGUYENs).Aggregations(nsubAgg => nsubAgg.Terms("KHANG_NGUYEN_ID", subCollectionType => subCollectionType.Field("KHANG_NGUYENs.KHANG_NGUYEN_ID").Aggregations(subch => subch.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN", subchitiet => subchitiet.Field("KHANG_NGUYENs.THU_TU_MUI_TIEM_KHANG_NGUYEN")))))))
                                       );

                // Only RUBELLA is set on this result; other fields keep their starting values.
                TCTETren1Tuoi result = new TCTETren1Tuoi();

                var khangnguyensoi = reponse.Aggregations.Nested("GroupNested").Terms("KHANG_NGUYEN_ID");

                // As in the SOI2 search, buckets for other ids are returned because the
                // aggregation is not restricted to the nested matches.
                foreach (var khangnguyen in khangnguyensoi.Buckets)
                {
                    if (khangnguyen.Key == "176")
                    {
                        foreach (var thutukhangnguyen in khangnguyen.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN").Buckets)
                        {
                            if (thutukhangnguyen.Key == "1")
                            {
                                // If the order "1" bucket for id 176 does not come back, RUBELLA
                                // is not assigned.
                                result.RUBELLA = thutukhangnguyen.DocCount.HasValue ? (int)thutukhangnguyen.DocCount.Value : 0;
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Hàm dùng để tìm kiếm lịch sử tiêm trên elasticsearch
        /// </summary>
        /// <param name="searchBO">thông tin tìm kiếm</param>
        /// <param name="diaPhuongId">iddiaPhuong của người cần tìm kiếm</param>
        /// <param name="congDon">true nếu là công dồn, false nếu không phải công dồn</param>
        /// <returns></returns>
        public async Task<TCTETren1Tuoi> TimKiemDoiTuongLichSuTiemKhangNguyenDPT4TheoDiaPhuongMau0301Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, bool congDon = false)
        {
            // Same flow and error handling as the SOI2 search, with KHANG_NGUYEN_ID 5 and order
            // "4" in both the query and the bucket lookup.
            try
            {
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();

                var client = GetElasticClient();

                int PageSize = 0;

                var reponse = client.Search<DoiTuongLichSuTiemBo>(s =>
                        s.Index(defaultIndex)
                        .Size(ElasticsearchConfig.Size)
                        .Query(q => q.Bool(b => b.Must(m => BuildQueryContainerLichSuTiem(m, searchBO, diaPhuongId, congDon), //là lịch sử tiêm hợp lệ
                                                        a => a.Nested(nn => nn.Path(n => n.KHANG_NGUYENs)
                                                                            .Query(qn => qn.Term(dn => dn.Field("KHANG_NGUYENs.THU_TU_MUI_TIEM_KHANG_NGUYEN").Value("4")))),
                                                        an => an.Nested(nn => nn.Path(n => n.KHANG_NGUYENs)
                                                                            .Query(qn => qn.Term(dn => dn.Field("KHANG_NGUYENs.KHANG_NGUYEN_ID").Value(5)))))))
                                            .From(0)
                                            .Size(PageSize)
                                            .Aggregations(aggregation => aggregation.Nested("GroupNested", nt => nt.Path(np => np.KHANG_NGUYENs).Aggregations(nsubAgg => nsubAgg.Terms("KHANG_NGUYEN_ID", subCollectionType => subCollectionType.Field("KHANG_NGUYENs.KHANG_NGUYEN_ID").Aggregations(subch => subch.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN", subchitiet => subchitiet.Field("KHANG_NGUYENs.THU_TU_MUI_TIEM_KHANG_NGUYEN")))))))
                                       );

                TCTETren1Tuoi result = new TCTETren1Tuoi();

                var khangnguyendpt = reponse.Aggregations.Nested("GroupNested").Terms("KHANG_NGUYEN_ID");

                foreach (var khangnguyen in khangnguyendpt.Buckets)
                {
                    // Only id "5" and, inside it, order "4" are read; buckets for other orders of
                    // id 5 are ignored.
                    if (khangnguyen.Key == "5")
                    {
                        foreach (var thutukhangnguyen in khangnguyen.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN").Buckets)
                        {
                            if (thutukhangnguyen.Key == "4")
                            {
                                // A single bucket count is written into three fields, so BH4, HG4
                                // and UV4 always hold the same value after this method. If the
                                // bucket is absent, none of the three is set.
                                result.BH4 = thutukhangnguyen.DocCount.HasValue ? (int)thutukhangnguyen.DocCount.Value : 0;
                                result.HG4 = thutukhangnguyen.DocCount.HasValue ? (int)thutukhangnguyen.DocCount.Value : 0;
                                result.UV4 = thutukhangnguyen.DocCount.HasValue ? (int)thutukhangnguyen.DocCount.Value : 0;
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Hàm dùng để tìm kiếm lịch sử tiêm trên elasticsearch
        /// </summary>
        /// <param name="searchBO">thông tin tìm kiếm</param>
        /// <param name="diaPhuongId">iddiaPhuong của người cần tìm kiếm</param>
        /// <param name="congDon">true nếu là công dồn, false nếu không phải công dồn</param>
        /// <returns></returns>
        public async Task<TCTETren1Tuoi> TimKiemDoiTuongLichSuTiemKhangNguyenVNNBTheoDiaPhuongMau0301Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, bool congDon = false)
        {
            // Same flow and error handling as the other searches, with KHANG_NGUYEN_ID 9. Here the
            // nested order condition and the inner aggregation both use THU_TU_MUI_VNNB instead of
            // THU_TU_MUI_TIEM_KHANG_NGUYEN.
            try
            {
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();

                var client = GetElasticClient();

                int PageSize = 0;

                var reponse = client.Search<DoiTuongLichSuTiemBo>(s =>
                        s.Index(defaultIndex)
                        .Size(ElasticsearchConfig.Size)
                        .Query(q => q.Bool(b => b.Must(m => BuildQueryContainerLichSuTiem(m, searchBO, diaPhuongId, congDon), //là lịch sử tiêm hợp lệ
                                                        a => a.Nested(nn => nn.Path(n => n.KHANG_NGUYENs)
                                                                            .Query(qn => qn.Term(dn => dn.Field("KHANG_NGUYENs.THU_TU_MUI_VNNB").Value("")))),
                                                        an => an.Nested(nn => nn.Path(n => n.KHANG_NGUYENs)
                                                                            .Query(qn => qn.Term(dn => dn.Field("KHANG_NGUYENs.KHANG_NGUYEN_ID").Value(9)))))))
                                            .From(0)
                                            .Size(PageSize)
                                            .Aggregations(aggregation => aggregation.Nested("GroupNested", nt => nt.Path(np => np.KHANG_NGUYENs).Aggregations(nsubAgg => nsubAgg.Terms("KHANG_NGUYEN_ID", subCollectionType => subCollectionType.Field("KHANG_NGUYENs.KHANG_NGUYEN_ID").Aggregations(subch => subch.Terms("THU_TU_MUI_VNNB", subchitiet => subchitiet.Field("KHANG_NGUYENs.THU_TU_MUI_VNNB")))))))
                                       );

                TCTETren1Tuoi result = new TCTETren1Tuoi();

                var khangnguyensoi = reponse.Aggregations.Nested("GroupNested").Terms("KHANG_NGUYEN_ID");

                foreach (var khangnguyen in khangnguyensoi.Buckets)
                {
                    // Only the group for id "9" is read; buckets for any other KHANG_NGUYEN_ID are
                    // skipped.
                    if (khangnguyen.Key == "9")
                    {
                        // Unlike the other searches, three order buckets are read from the same id
                        // 9 group. Each of VNNB1, VNNB2 and VNNB3 is set only if its bucket comes
                        // back, and any other order key is ignored.
                        foreach (var thutukhangnguyen in khangnguyen.Terms("THU_TU_MUI_VNNB").Buckets)
                        {
                            if (thutukhangnguyen.Key == "1")
                            {
                                result.VNNB1 = thutukhangnguyen.DocCount.HasValue ? (int)thutukhangnguyen.DocCount.Value : 0;
                            }
                            else if (thutukhangnguyen.Key == "2")
                            {
                                result.VNNB2 = thutukhangnguyen.DocCount.HasValue ? (int)thutukhangnguyen.DocCount.Value : 0;
                            }
                            else if (thutukhangnguyen.Key == "3")
                            {
                                result.VNNB3 = thutukhangnguyen.DocCount.HasValue ? (int)thutukhangnguyen.DocCount.Value : 0;
                            }
                        }
                    }
                }
                // The result can hold up to three counts, one for each order bucket found.
                return result;
            }
            catch (Exception)
            {
                // Rethrown unchanged, like the other searches, so the caller sees the original
                // exception.
                throw;
            }
        }

        #endregion elasticsearch
    }
}
