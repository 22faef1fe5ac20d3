/*
 * Builds a nested report of people counts by area, limited to records whose NGUOI_TAO equals the
 * given user. The search filters become one Elasticsearch bool query, all hits are read through a
 * scroll, and the hits are counted in memory against province, district, commune and hamlet lists
 * loaded from the database. The returned list starts with a grand-total entry, followed by one
 * entry per province. Each province's ChildData holds its districts, each district's ChildData
 * holds its communes, and each commune's ChildData holds its hamlets. DoiTuongBaoCaoTongHop_V2
 * changes searchBO in place, so area ids set from MaDiaBan stay on the caller's object after the
 * call.
 */
using AutoMapper;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonBusiness.NiisBO;
using DAL;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Nest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using Model.TCMR;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;
using DoiTuongSearchBO = Business.CommonBusiness.NiisBO.DoiTuongSearchBO;

namespace Business.Business.NiisBusiness
{
    public partial class NiisDoiTuongBusiness : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns the report for the records that match searchBO and whose NGUOI_TAO equals
        /// userId; the steps below explain how each Total is counted.
        /// </summary>
        public List<DoiTuongReportExportModel> DoiTuongBaoCaoTongHop_V2(DoiTuongSearchBO searchBO,
            decimal userId)
        {
            var model = new List<DoiTuongReportExportModel>();
            var keyword = searchBO.Keyword;
            // The keyword stays as typed for the MA_DOI_TUONG term, and its diacritic-free form is
            // used for the _EN phrase matches and the other keyword terms. A null or empty keyword
            // passes through unchanged.
            var keywordUnsigned = string.IsNullOrEmpty(keyword) ? keyword : ISearchService.RemoveDiacritics(keyword);

            // MaDiaBan is routed by its length alone into one of TinhId, HuyenId or XaId,
            // overwriting what that field held. For example, a code with MA_HUYEN_LENGTH
            // characters sets HuyenId and leaves TinhId and XaId as the caller sent them. A length
            // matching none of the three constants is ignored.
            if (!string.IsNullOrEmpty(searchBO.MaDiaBan))
            {
                switch (searchBO.MaDiaBan.Length)
                {
                    case CommonConstant.MA_TINH_LENGTH:
                        searchBO.TinhId = searchBO.MaDiaBan;
                        break;
                    case CommonConstant.MA_HUYEN_LENGTH:
                        searchBO.HuyenId = searchBO.MaDiaBan;
                        break;
                    case CommonConstant.MA_XA_LENGTH:
                        searchBO.XaId = searchBO.MaDiaBan;
                        break;
                    default: break;
                }
            }

            // Each birth-date bound is built only when it is given and stays null otherwise. Both
            // bounds are inclusive, and the dates are passed through ToUniversalTime before they
            // are sent.
            QueryContainer ngaySinhTuNgayFilter = null;
            if (searchBO.NgaySinhTuNgay.HasValue)
            {
                var ngaySinhTuNgay = searchBO.NgaySinhTuNgay.Value;
                ngaySinhTuNgayFilter = new QueryContainerDescriptor<DoiTuongBO>()
                    .DateRange(q => q
                        .Field(field => field.NGAY_SINH)
                        .GreaterThanOrEquals((DateMath)ngaySinhTuNgay.ToUniversalTime())
                    );
            }

            QueryContainer ngaySinhToiNgayFilter = null;
            if (searchBO.NgaySinhToiNgay.HasValue)
            {
                var ngaySinhToiNgay = searchBO.NgaySinhToiNgay.Value;
                ngaySinhToiNgayFilter = new QueryContainerDescriptor<DoiTuongBO>()
                    .DateRange(q => q
                        .Field(field => field.NGAY_SINH)
                        .LessThanOrEquals((DateMath)ngaySinhToiNgay.ToUniversalTime())
                    );
            }

            // In Must every clause has to hold, so a given TinhId requires both TINH_ID and
            // TINH_DANG_KY_ID to equal it; district, commune, hamlet and region ids work the same
            // way. NEST drops a term whose value is null, so unset filters add nothing. NGUOI_TAO
            // is always matched against userId. The Should clauses look for the keyword in the
            // code, names, ids and phone numbers. The date bounds go in Filter, and the whole bool
            // query is ANDed with the raw SEARCH_MIN_SHOULD_MATCH_QUERY_RAW1 query.
            Func<QueryContainerDescriptor<DoiTuongBO>, QueryContainer> querySelector = q => q
            .Bool(
                b => b
                    .Must(
                        m => m
                            .Term(t => t.Field(f => f.TINH_ID).Value(searchBO.TinhId)),
                        m => m
                            .Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TinhId)),
                        m => m
                            .Term(t => t.Field(f => f.HUYEN_ID).Value(searchBO.HuyenId)),
                        m => m
                            .Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HuyenId)),
                        m => m
                            .Term(t => t.Field(f => f.XA_ID).Value(searchBO.XaId)),
                        m => m
                            .Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XaId)),
                        m => m
                            .Term(t => t.Field(f => f.THON_AP_ID).Value(searchBO.ThonApId)),
                        m => m
                            .Term(t => t.Field(f => f.THON_AP_DANG_KY_ID).Value(searchBO.ThonApId)),
                        m => m
                            .Term(t => t.Field(f => f.VUNG_MIEN_ID).Value(searchBO.VungMienId)),
                        m => m
                            .Term(t => t.Field(f => f.TINH_ID).Value(searchBO.TinhId)),
                        m => m
                            .Term(t => t.Field(f => f.HUYEN_ID).Value(searchBO.HuyenId)),
                        m => m
                            .Term(t => t.Field(f => f.XA_ID).Value(searchBO.XaId)),
                        m => m
                            .Term(t => t.Field(f => f.THON_AP_ID).Value(searchBO.ThonApId)),
                        m => m
                            .Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VungMienId)),
                        m => m
                            .Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TinhId)),
                        m => m
                            .Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HuyenId)),
                        m => m
                            .Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XaId)),
                        m => m
                            .Term(t => t.Field(f => f.THON_AP_DANG_KY_ID).Value(searchBO.ThonApId)),
                        m => m
                            .Term(t => t.Field(f => f.NGUOI_TAO).Value(userId)),
                        m => m
                            .Term(t => t.Field(f => f.NGUOI_TAO).Value(userId)),
                        m => m
                            .Term(t => t.Field(f => f.DAN_TOC_ID).Value(searchBO.DanTocId)),
                        m => m
                            .Term(t => t.Field(f => f.NGUNG_THEO_DOI).Value(searchBO.NgungTheoDoi))
                    )
                    .Should(
                        c => c
                            .Term(t => t.Field(f => f.MA_DOI_TUONG).Value(keyword)),
                        s => s
                            .MatchPhrase(mq =>
                                mq.Field(f => f.HO_TEN_EN)
                                    .Query(keywordUnsigned)
                            ),
                        s => s
                            .MatchPhrase(mq =>
                                mq.Field(f => f.TEN_ME_EN)
                                    .Query(keywordUnsigned)
                            ),
                        s => s
                            .MatchPhrase(mq =>
                                mq.Field(f => f.TEN_BO_EN)
                                    .Query(keywordUnsigned)
                            ),
                        s => s
                            .MatchPhrase(mq =>
                                mq.Field(f => f.TEN_NGUOI_BAO_HO_EN)
                                    .Query(keywordUnsigned)
                            ),
                        m => m
                            .Term(t => t.Field(f => f.MA_DINH_DANH).Value(keywordUnsigned)),
                        m => m
                            .Term(t => t.Field(f => f.CMT_BO).Value(keywordUnsigned)),
                        m => m
                            .Term(t => t.Field(f => f.CMT_ME).Value(keywordUnsigned)),
                        m => m
                            .Term(t => t.Field(f => f.CMT_NGUOI_BAO_HO).Value(keywordUnsigned)),
                        m => m
                            .Term(t => t.Field(f => f.DIEN_THOAI_BO).Value(keywordUnsigned)),
                        m => m
                            .Term(t => t.Field(f => f.DIEN_THOAI_ME).Value(keywordUnsigned))
                        )
                    .Filter(ngaySinhTuNgayFilter, ngaySinhToiNgayFilter)
            ) && q.Raw(CommonConstant.SEARCH_MIN_SHOULD_MATCH_QUERY_RAW1);

            // Every matching document is read, in scroll batches of 1000, so the counts built
            // below cover the whole result and not one page of it.
            var searchResult = IElasticsearch.Search<DoiTuongBO>(x => x
                .Size(1000)
                .Scroll("1m")
                .Query(q =>
                    querySelector(q)
                )
            );
            // ReadScroll receives the client and the first scroll response, and its result is the
            // only source of documents for every count below.
            var documents = ReadScroll(IElasticsearch, searchResult);

            // Each hit is reduced to its area, place, ethnicity, risk-group, follow-up and
            // vaccine-indication fields. The list is materialized once, so the counts below scan
            // memory. Only tinhId, huyenId, xaId, thonApId and chidinhtiem are read by those
            // counts.
            var listResult = documents.Select(dt => new
            {
                tinhId = dt.TINH_ID,
                tinhDkId = dt.TINH_DANG_KY_ID,
                huyenId = dt.HUYEN_ID,
                huyenDkId = dt.HUYEN_DANG_KY_ID,
                xaId = dt.XA_ID,
                xaDkId = dt.XA_DANG_KY_ID,
                thonApId = dt.THON_AP_ID,
                thonApDkId = dt.THON_AP_DANG_KY_ID,
                vungMienId = dt.VUNG_MIEN_ID,
                vungMienDkId = dt.VUNG_MIEN_DANG_KY_ID,
                noiDangKyId = dt.NOI_DANG_KY_ID,
                noiDieuTriId = dt.NOI_DIEU_TRI_ID,
                danTocId = dt.DAN_TOC_ID,
                nhomNguyCaoId = dt.NHOM_NGUY_CO_ID,
                ngungTheoDoi = dt.NGUNG_THEO_DOI,
                chidinhtiem = dt.CHI_DINH_LOAI_VAC_XIN
            }).ToList();

            // linqConns is the same list under a second name; both names refer to one object.
            var linqConns = listResult;
            // Grand total of all matching people. It must stay the first element of the returned
            // list.
            model.Add(new DoiTuongReportExportModel()
            {
                Total = listResult.Count()
            });

            // Provinces, districts and communes are limited to rows whose LA_*_TCMR column is 1.
            // Each list narrows to the one requested id when the matching search id is set, and
            // keeps all flagged rows when it is null. These lists only choose which report rows
            // appear; they do not change which documents were found.
            var danhSachTinh = Context.TINH.Where(tinh => tinh.LA_TINH_TCMR == 1
               && (tinh.TINH_ID == searchBO.TinhId || searchBO.TinhId == null)).ToList();
            var danhSachHuyen = Context.HUYEN.Where(huyen => huyen.LA_HUYEN_TCMR == 1
                && (huyen.HUYEN_ID == searchBO.HuyenId || searchBO.HuyenId == null)).ToList();
            var danhSachXa = Context.XA.Where(xa => xa.LA_XA_TCMR == 1
                && (xa.XA_ID == searchBO.XaId || searchBO.XaId == null)).ToList();
            // Hamlets have no flag check, so every hamlet is listed unless ThonApId picks one.
            var danhSachThonAp = Context.THON_AP.Where(thon => (thon.THON_AP_ID == searchBO.ThonApId
                || searchBO.ThonApId == null)).ToList();

            // Holds the distinct vaccine codes (MA) in group DIEU_KIEN_XEM_HO_SO_DOI_TUONG,
            // against which each record's chidinhtiem is tested in the counts.
            var listDM_VACCINE = Context.DM_VACCINE
                .Where(v => v.NHOM_VACCINE == CommonConstant.DIEU_KIEN_XEM_HO_SO_DOI_TUONG)
                .Select(v => v.MA).Distinct().ToList();

            // Provinces become top-level entries after the grand total, in the order the query
            // returned them.
            foreach (var tinh in danhSachTinh)
            {
                var chiTietTinhItem = new DoiTuongReportExportModel()
                {
                    Id = tinh.TINH_ID,
                    Name = tinh.TEN,
                    Level = CommonEnum.TCMRDiaDanhEnum.TINH.GetStringValue(),
                };

                // A record counts when its province matches and a source condition holds. If
                // NguonTiemChung differs from SEARCH_TIEM_CHUNG_NOI_DUNG_DANH_DAU_CHI_DINH, every
                // such record counts. Otherwise a record counts only when its chidinhtiem is in
                // listDM_VACCINE and NguonTiemChung also equals
                // SEARCH_TIEM_CHUNG_NOI_DUNG_DANH_DAU_VAC_XIN. The same source condition is
                // repeated at every level.
                var count = linqConns.Where(dt => dt.tinhId == tinh.TINH_ID
                && (searchBO.NguonTiemChung != CommonConstant.SEARCH_TIEM_CHUNG_NOI_DUNG_DANH_DAU_CHI_DINH
                || (listDM_VACCINE.Contains(dt.chidinhtiem) && searchBO.NguonTiemChung == CommonConstant.SEARCH_TIEM_CHUNG_NOI_DUNG_DANH_DAU_VAC_XIN))).Count();
                chiTietTinhItem.Total = count;

                // Districts are joined to the province by HUYEN.TINH_ID, so a district row appears
                // under its province even when its count is 0.
                foreach (var huyen in danhSachHuyen.Where(h => h.TINH_ID == tinh.TINH_ID))
                {
                    var chiTietHuyenItem = new DoiTuongReportExportModel()
                    {
                        Id = huyen.HUYEN_ID,
                        Name = huyen.TEN,
                        Level = TCMRDiaDanhEnum.HUYEN.GetStringValue()
                    };

                    // For example, with three hits, two in province A and one of those in district
                    // X, province A gets Total 2 and district X gets Total 1. The province id is
                    // checked again here, so a hit counts under a district only when its province
                    // also matches.
                    count = linqConns.Where(dt => dt.tinhId == tinh.TINH_ID && dt.huyenId == huyen.HUYEN_ID
                    && (searchBO.NguonTiemChung != CommonConstant.SEARCH_TIEM_CHUNG_NOI_DUNG_DANH_DAU_CHI_DINH
                    || (listDM_VACCINE.Contains(dt.chidinhtiem) && searchBO.NguonTiemChung == CommonConstant.SEARCH_TIEM_CHUNG_NOI_DUNG_DANH_DAU_VAC_XIN))).Count();
                    chiTietHuyenItem.Total = count;

                    // Communes attach to their district by XA.HUYEN_ID. Each count scans the whole
                    // hit list again, so the work grows with the number of areas times the number
                    // of hits.
                    foreach (var xa in danhSachXa.Where(x => x.HUYEN_ID == huyen.HUYEN_ID))
                    {
                        var chiTietXaItem = new DoiTuongReportExportModel()
                        {
                            Id = xa.XA_ID,
                            Name = xa.TEN,
                            Level = TCMRDiaDanhEnum.XA.GetStringValue()
                        };

                        // A commune count needs the record's province, district and commune ids
                        // all to match the current rows.
                        count = linqConns.Where(dt => dt.tinhId == tinh.TINH_ID && dt.huyenId == huyen.HUYEN_ID && dt.xaId == xa.XA_ID
                        && (searchBO.NguonTiemChung != CommonConstant.SEARCH_TIEM_CHUNG_NOI_DUNG_DANH_DAU_CHI_DINH
                        || (listDM_VACCINE.Contains(dt.chidinhtiem) && searchBO.NguonTiemChung == CommonConstant.SEARCH_TIEM_CHUNG_NOI_DUNG_DANH_DAU_VAC_XIN))).Count();

                        chiTietXaItem.Total = count;

                        // Hamlets attach to the commune by THON_AP.XA_ID.
                        foreach (var thonAp in danhSachThonAp.Where(t => t.XA_ID == xa.XA_ID))
                        {
                            var chiTietThonApItem = new DoiTuongReportExportModel()
                            {
                                Id = thonAp.THON_AP_ID,
                                Name = thonAp.TEN,
                                Level = TCMRDiaDanhEnum.THON_AP.GetStringValue()
                            };

                            // Unlike the higher levels, a hamlet count checks only the record's
                            // thonApId, not its province, district or commune.
                            count = linqConns.Where(dt => dt.thonApId == thonAp.THON_AP_ID
                            && (searchBO.NguonTiemChung != CommonConstant.SEARCH_TIEM_CHUNG_NOI_DUNG_DANH_DAU_CHI_DINH
                            || (listDM_VACCINE.Contains(dt.chidinhtiem) && searchBO.NguonTiemChung == CommonConstant.SEARCH_TIEM_CHUNG_NOI_DUNG_DANH_DAU_VAC_XIN))).Count();
                            chiTietThonApItem.Total = count;
                            // Each child is added after its Total is set, and a commune is added
                            // to its district only after all its hamlets are attached.
                            chiTietXaItem.ChildData.Add(chiTietThonApItem);
                        }

                        chiTietHuyenItem.ChildData.Add(chiTietXaItem);
                    }

                    chiTietTinhItem.ChildData.Add(chiTietHuyenItem);
                }

                // A province is appended only after its whole subtree is built, so the list reads
                // as the grand total followed by each province in turn.
                model.Add(chiTietTinhItem);
            }

            // An empty hit list still yields the grand-total entry with Total 0, plus one
            // zero-count entry per listed province.
            return model;
        }
    }
}
