/*
 * Builds an Elasticsearch (NEST) query for searching DoiTuongCovidBO documents from the filters in
 * a SearchDoiTuongBO. It starts from a clause that excludes deleted records. For each filter that
 * is set, it ANDs in one more clause, and filters left empty add nothing. LoaiDiaChi chooses
 * whether the address filters check the permanent-residence fields, the temporary-residence fields
 * or either set. The creating-unit filter first looks up a user in the database through
 * DmNguoidungBusiness and then filters on that user's id.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Dapper;
using Elasticsearch.Net;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using Nest;
using Nest.JsonNetSerializer;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.Entity;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Model.TCMR;
using DAL;
using System.Runtime.Caching;
using Payment.Utility;
using System.Xml.XPath;

namespace Business.Business
{
    #region OBJECT BUSINESS CLASS
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns a QueryContainer that the caller passes to a search request, so every clause
        /// added here narrows that search.
        /// </summary>
        private QueryContainer BuildQueryContainerAdvancedCovid(QueryContainerDescriptor<DoiTuongCovidBO> query, SearchDoiTuongBO searchBO, UserInfoBO userInfo, bool BaoCaoPN = false)
        {
            // This is the base clause. NEST's overloaded && merges each later clause into one bool
            // query with must clauses, and || builds a bool should clause where one branch must
            // match.
            var mustSearch = query.Term(m => m.Field(f => f.IsDeleted).Value(false));

            // A null gender and -1 both skip this filter, so -1 works as "any gender".
            if (searchBO.GioiTinh.HasValue && searchBO.GioiTinh != -1)
            {
                mustSearch = mustSearch && query.Term(m => m.Field(f => f.GioiTinh).Value(searchBO.GioiTinh));
            }
            // LoaiDiaChi 0 matches either address type, 1 matches permanent only and 2 matches
            // temporary only. Any other value adds no address filter, even when region or area ids
            // are set.
            if (searchBO.LoaiDiaChi == 0)
            {
                // This guard only skips the block when every location id is null. Each id that is
                // set still adds its own clause below.
                if (searchBO.VungMienId != null || searchBO.TinhId != null || searchBO.HuyenId != null || searchBO.XaId != null || searchBO.ThonApId != null)
                {
                    if (searchBO.VungMienId != null)//tìm theo miền bệnh nhân
                    {
                        //tim theo tỉnh thường trú hoặc tỉnh tạm trú
                        mustSearch = mustSearch && (query.Term(m => m.Field(f => f.TinhThuongTruVungMienId, searchBO.VungMienId)) || query.Term(m => m.Field(f => f.TinhTamTruVungMienId, searchBO.VungMienId)));
                    }
                    // Each level gets its own OR, so the levels are not tied to the same address.
                    // For example, TinhId matching the permanent province and HuyenId matching the
                    // temporary district still gives a hit.
                    if (searchBO.TinhId != null)//tìm theo tỉnh
                    {
                        mustSearch = mustSearch && (query.Term(m => m.Field(f => f.TinhThuongTruMaTinh, searchBO.TinhId)) || query.Term(m => m.Field(f => f.TinhTamTruMaTinh, searchBO.TinhId)));
                    }
                    if (searchBO.HuyenId != null)//tìm theo Huyện
                    {
                        mustSearch = mustSearch && (query.Term(m => m.Field(f => f.HuyenThuongTruMaHuyen, searchBO.HuyenId)) || query.Term(m => m.Field(f => f.HuyenTamTruMaHuyen, searchBO.HuyenId)));
                    }
                    if (searchBO.XaId != null)//tìm theo xã
                    {
                        mustSearch = mustSearch && (query.Term(m => m.Field(f => f.XaThuongTruMaXa, searchBO.XaId)) || query.Term(m => m.Field(f => f.XaTamTruMaXa, searchBO.XaId)));
                    }
                    if (searchBO.ThonApId != null)//tìm theo thôn áp
                    {
                        mustSearch = mustSearch && (query.Term(m => m.Field(f => f.ThonThuongTruMaThon, searchBO.ThonApId)) || query.Term(m => m.Field(f => f.ThonTamTruMaThon, searchBO.ThonApId)));
                    }
                }
            }
            else if (searchBO.LoaiDiaChi == 1)
            {
                // In mode 1 each level tests only the permanent-residence field, so a record whose
                // temporary address alone matches is excluded.
                if (searchBO.VungMienId != null)//tìm theo miền bệnh nhân
                {
                    //tim theo tỉnh thường trú 
                    mustSearch = mustSearch && (query.Term(m => m.Field(f => f.TinhThuongTruVungMienId, searchBO.VungMienId)));
                }
                if (searchBO.TinhId != null)//tìm theo tỉnh
                {
                    mustSearch = mustSearch && (query.Term(m => m.Field(f => f.TinhThuongTruMaTinh, searchBO.TinhId)));
                }
                if (searchBO.HuyenId != null)//tìm theo Huyện
                {
                    mustSearch = mustSearch && (query.Term(m => m.Field(f => f.HuyenThuongTruMaHuyen, searchBO.HuyenId)));
                }
                if (searchBO.XaId != null)//tìm theo xã
                {
                    mustSearch = mustSearch && (query.Term(m => m.Field(f => f.XaThuongTruMaXa, searchBO.XaId)));
                }
                if (searchBO.ThonApId != null)//tìm theo thôn áp
                {
                    mustSearch = mustSearch && (query.Term(m => m.Field(f => f.ThonThuongTruMaThon, searchBO.ThonApId)));
                }
            }
            else if (searchBO.LoaiDiaChi == 2)
            {
                // Mode 2 mirrors mode 1 but tests only the temporary-residence fields.
                if (searchBO.VungMienId != null)//tìm theo miền bệnh nhân
                {
                    //tim theo tỉnh tạm trú
                    mustSearch = mustSearch && (query.Term(m => m.Field(f => f.TinhTamTruVungMienId, searchBO.VungMienId)));
                }
                if (searchBO.TinhId != null)//tìm theo tỉnh
                {
                    mustSearch = mustSearch && (query.Term(m => m.Field(f => f.TinhTamTruMaTinh, searchBO.TinhId)));
                }
                if (searchBO.HuyenId != null)//tìm theo Huyện
                {
                    mustSearch = mustSearch && (query.Term(m => m.Field(f => f.HuyenTamTruMaHuyen, searchBO.HuyenId)));
                }
                if (searchBO.XaId != null)//tìm theo xã
                {
                    mustSearch = mustSearch && (query.Term(m => m.Field(f => f.XaTamTruMaXa, searchBO.XaId)));
                }
                if (searchBO.ThonApId != null)//tìm theo thôn áp
                {
                    mustSearch = mustSearch && (query.Term(m => m.Field(f => f.ThonTamTruMaThon, searchBO.ThonApId)));
                }
            }

            if (searchBO.DonViTao != null)
            {
                // A new Entities context is created for each call that has a creating-unit filter,
                // and only the matched user's MA_NGUOIDUNG is used.
                DmNguoidungBusiness _nguoiDungBusiness = new DmNguoidungBusiness(new Entities());
                var nguoiTao = _nguoiDungBusiness.GetByCoSoId(searchBO.DonViTao.Value);
                if (nguoiTao != null)
                {
                    // Records are matched by the id of the user who created them, not by a unit id
                    // stored on the record.
                    mustSearch = mustSearch && (query.Term(m => m.Field(f => f.NguoiTaoId, nguoiTao.MA_NGUOIDUNG)));
                }
                else
                {
                    // When no user is found, the filter is kept as a term on a fixed value rather
                    // than dropped. Verbatim stops NEST from treating that empty value as
                    // conditionless and removing the clause.
                    mustSearch = mustSearch && (query.Term(m => m.Field(f => f.NguoiTaoId).Value("").Verbatim()));
                }
            }
            if (searchBO.DanTocId != null)
            {
                mustSearch = mustSearch && (query.Term(m => m.Field(f => f.DanTocId, searchBO.DanTocId)));
            }
            if (searchBO.NgaySinhTu != null)
            {
                // ParseExact requires the exact dd/MM/yyyy form and throws FormatException
                // otherwise. For example, "05/03/2020" parses to 5 March, while "2020-03-05"
                // throws.
                DateTime ngaysinhtu = DateTime.ParseExact(searchBO.NgaySinhTu, "dd/MM/yyyy", null);
                // Both date bounds are inclusive and are added as separate clauses. Supplying only
                // one of them gives an open-ended range.
                mustSearch = mustSearch && (query.DateRange(m => m.Field(f => f.NGHE_SINH).GreaterThanOrEquals(ngaysinhtu)));
            }
            if (searchBO.NgaySinhToi != null)
            {
                DateTime ngaysinhtoi = DateTime.ParseExact(searchBO.NgaySinhToi, "dd/MM/yyyy", null);
                mustSearch = mustSearch && (query.DateRange(m => m.Field(f => f.NGHE_SINH).LessThanOrEquals(ngaysinhtoi)));
            }
            // A whitespace-only code is treated as absent. A Term query is not analyzed, so the
            // code must match the indexed value exactly, including case.
            if (!string.IsNullOrWhiteSpace(searchBO.MaDoiTuong))
            {
                mustSearch = mustSearch && (query.Term(m => m.Field(f => f.Code, searchBO.MaDoiTuong)));
            }
            if (!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
            {
                // MatchPhrase analyzes the text, and its words must appear together and in the
                // same order in TEN_BN. Partial words are not matched.
                mustSearch = mustSearch && (query.MatchPhrase(m => m.Field(f => f.TEN_BN, searchBO.TenDoiTuong)));
            }
            if (!string.IsNullOrWhiteSpace(searchBO.TenMe))
            {
                // Parent names are matched as phrases in the same way, against TenMeText and
                // TenBoText.
                mustSearch = mustSearch && (query.MatchPhrase(m => m.Field(f => f.TenMeText, searchBO.TenMe)));
                
            }
            if (!string.IsNullOrWhiteSpace(searchBO.TenBo))
            {
                mustSearch = mustSearch && (query.MatchPhrase(m => m.Field(f => f.TenBoText, searchBO.TenBo)));

            }
            // This is an exact, unanalyzed match on the identifier.
            if (!string.IsNullOrWhiteSpace(searchBO.MaDinhDanh))
            {
                mustSearch = mustSearch && (query.Term(m => m.Field(f => f.MaDinhDanh, searchBO.MaDinhDanh)));
            }
            // maCoSoDuyet is an exact match against coSoDuyetId.
            if (!string.IsNullOrWhiteSpace(searchBO.maCoSoDuyet))
            {
                mustSearch = mustSearch && (query.Term(m => m.Field(f => f.coSoDuyetId, searchBO.maCoSoDuyet)));
            }
            if (!string.IsNullOrWhiteSpace(searchBO.SoDienThoai))
            {
                // A number given once is checked against all four phone fields. A hit in any one
                // of them satisfies this clause.
                mustSearch = mustSearch && (
                        query.Term(m => m.Field(f => f.DienThoaiDiDong, searchBO.SoDienThoai))
                        || query.Term(m => m.Field(f => f.DienThoaiCoDinh, searchBO.SoDienThoai))
                        || query.Term(m => m.Field(f => f.DienThoaiKhac, searchBO.SoDienThoai))
                        || query.Term(m => m.Field(f => f.DienThoaiKhac2, searchBO.SoDienThoai))
                );
            }

            // When no optional filter was set, the result is just the not-deleted clause.
            return mustSearch;
        }
    }
    #endregion
}
