using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonBusiness.NiisBO;
using Business.CommonHelper;
using DAL;
using Model;
using Model.TCMR;
using Nest;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.Entity;
using System.Text.RegularExpressions;
using DateTime = System.DateTime;

namespace Business.Business.NiisBusiness
{
    public partial class NiisDoiTuongBusiness : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Build query container
        /// </summary>
        /// <param name="query"></param>
        /// <param name="searchBO"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        private QueryContainer BuildQueryContainerElastic(QueryContainerDescriptor<DoiTuongBO> query, DoiTuongSearchBO searchBO, decimal userId)
        {
            // Every filter below is ANDed onto this base term, so household records are always
            // excluded whatever else is set. The value is compared as the string "0".
            var queryContainer = query.Term(x => x.LaHoGiaDinh, "0");

            if (searchBO.GioiTinh != null && searchBO.GioiTinh != -1)
            {
                // Any value other than -1 and 1, such as 0 or 2, matches records whose GioiTinh is
                // false.
                queryContainer &= query.Term(x => x.GioiTinh, searchBO.GioiTinh == 1 ? true : false);
            }

            // When LoaiDiaChi is null or 0, each set level matches either the permanent or the
            // temporary address. Value 1 uses only the permanent fields, value 2 only the
            // temporary ones, and any other value adds no address filter.
            if (searchBO.LoaiDiaChi == null || searchBO.LoaiDiaChi == 0)
            {
                if (searchBO.VungMienId != null)
                {
                    // Inside each level the two address fields are ORed, and the levels are ANDed.
                    // One person can therefore satisfy the province through the permanent address
                    // and the district through the temporary one.
                    queryContainer &= (query.Term(x => x.DiaChi_VungMienId, searchBO.VungMienId) | query.Term(x => x.DiaChi_TamTru_VungMienId, searchBO.VungMienId));
                }
                if (searchBO.TinhId != null)
                {
                    queryContainer &= (query.Term(x => x.DiaChi_ThuongTruTinhId, searchBO.TinhId) | query.Term(x => x.DiaChi_TamTruTinhId, searchBO.TinhId));
                }
                if (searchBO.HuyenId != null)
                {
                    queryContainer &= (query.Term(x => x.DiaChi_ThuongTruHuyenId, searchBO.HuyenId) | query.Term(x => x.DiaChi_TamTruHuyenId, searchBO.HuyenId));
                }
                if (searchBO.XaId != null)
                {
                    queryContainer &= (query.Term(x => x.DiaChi_ThuongTruXaId, searchBO.XaId) | query.Term(x => x.DiaChi_TamTruXaId, searchBO.XaId));
                }
                if (searchBO.ThonApId != null)
                {
                    queryContainer &= (query.Term(x => x.DiaChi_ThuongTruThonApId, searchBO.ThonApId) | query.Term(x => x.DiaChi_TamTruThonApId, searchBO.ThonApId));
                }
            }
            else if (searchBO.LoaiDiaChi == 1)
            {
                if (searchBO.VungMienId != null)
                {
                    queryContainer &= query.Term(x => x.DiaChi_VungMienId, searchBO.VungMienId);
                }
                if (searchBO.TinhId != null)
                {
                    queryContainer &= query.Term(x => x.DiaChi_ThuongTruTinhId, searchBO.TinhId);
                }
                if (searchBO.HuyenId != null)
                {
                    queryContainer &= query.Term(x => x.DiaChi_ThuongTruHuyenId, searchBO.HuyenId);
                }
                if (searchBO.XaId != null)
                {
                    queryContainer &= query.Term(x => x.DiaChi_ThuongTruXaId, searchBO.XaId);
                }
                if (searchBO.ThonApId != null)
                {
                    queryContainer &= query.Term(x => x.DiaChi_ThuongTruThonApId, searchBO.ThonApId);
                }
            }
            else if (searchBO.LoaiDiaChi == 2)
            {
                if (searchBO.VungMienId != null)
                {
                    queryContainer &= query.Term(x => x.DiaChi_TamTru_VungMienId, searchBO.VungMienId);
                }
                if (searchBO.TinhId != null)
                {
                    queryContainer &= query.Term(x => x.DiaChi_TamTruTinhId, searchBO.TinhId);
                }
                if (searchBO.HuyenId != null)
                {
                    queryContainer &= query.Term(x => x.DiaChi_TamTruHuyenId, searchBO.HuyenId);
                }
                if (searchBO.XaId != null)
                {
                    queryContainer &= query.Term(x => x.DiaChi_TamTruXaId, searchBO.XaId);
                }
                if (searchBO.ThonApId != null)
                {
                    queryContainer &= query.Term(x => x.DiaChi_TamTruThonApId, searchBO.ThonApId);
                }
            }

            if (searchBO.DonViTao != null)
            {
                if (searchBO.DonViTao == 1)
                {
                    queryContainer &= query.Term(x => x.DonVi, "1");
                }
                else if (searchBO.DonViTao == 2)
                {
                    // With DonViTao 2 the filter keeps records whose DonVi is anything but "1",
                    // including records with no DonVi. Other DonViTao values add no filter.
                    queryContainer &= !(query.Term(x => x.DonVi, "1"));
                }
            }

            if (searchBO.DanTocId != null)
            {
                queryContainer &= query.Term(x => x.DanTocId, searchBO.DanTocId);
            }

            if (!string.IsNullOrEmpty(searchBO.NgaySinhTuNgay))
            {
                // The date must be exactly dd/MM/yyyy, for example "05/03/2020". A null provider
                // means the current culture is used, and text in any other format throws
                // FormatException instead of being ignored.
                var ngaySinhTuNgay = DateTime.ParseExact(searchBO.NgaySinhTuNgay, "dd/MM/yyyy", null);
                // The lower bound is inclusive at midnight of the given day.
                queryContainer &= query.DateRange(r => r.Field(fld => fld.NgaySinh).GreaterThanOrEquals(ngaySinhTuNgay));
            }

            if (!string.IsNullOrEmpty(searchBO.NgaySinhToiNgay))
            {
                var ngaySinhToiNgay = DateTime.ParseExact(searchBO.NgaySinhToiNgay, "dd/MM/yyyy", null);
                // The upper bound is inclusive only at midnight, so if NgaySinh stores a time of
                // day, later times on that day fall outside the range.
                queryContainer &= query.DateRange(r => r.Field(fld => fld.NgaySinh).LessThanOrEquals(ngaySinhToiNgay));
            }

            if (searchBO.NgungTheoDoi != null)
            {
                queryContainer &= query.Term(x => x.NgungTheoDoi, searchBO.NgungTheoDoi);
            }

            var keyword = searchBO.Keyword;
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // The keyword is trimmed, lowercased and stripped of diacritics before any
                // matching, so the indexed name fields must hold the same unsigned lowercase form
                // for term and phrase matches to hit.
                keyword = CommonConvert.ConvertToUnSign(searchBO.Keyword.Trim().ToLower());
                var regexPattern = new Regex(@"\d{15,}");

                // The pattern is unanchored, so any run of 15 or more digits anywhere in the
                // keyword sends the whole lowered, unsigned keyword to an exact term match on
                // DinhDanhCaNhanGocId, and name fields are then not searched at all. For example,
                // "012345678901234" takes this branch, and so does "abc012345678901234".
                if (regexPattern.Match(keyword).Success)
                {
                    queryContainer &= query.Term(x => x.DinhDanhCaNhanGocId, keyword);
                }
                else
                {
                    // The keyword is already unsigned at this point, so converting it again only
                    // gives the same text to every name clause below.
                    var keywordUnsigned = CommonConvert.ConvertToUnSign(keyword);

                    // search den tung tu de dam bao tinh chinh xac trong tim kiem
                    queryContainer &= (query.MatchPhrase(x => x.Field(fld => fld.BiDanh).Query(keywordUnsigned))
                                       | query.MatchPhrase(x => x.Field(fld => fld.BiDanhSanhPham).Query(keywordUnsigned))
                                       | query.MatchPhrase(x => x.Field(fld => fld.BiDanhKhac).Query(keywordUnsigned))
                                       | query.MatchPhrase(x => x.Field(fld => fld.Ho).Query(keywordUnsigned))
                                       | query.Term(x => x.Field(fld => fld.HoSpNgoaiNguTu).Value(keywordUnsigned))
                                       | query.Term(x => x.Field(fld => fld.HoSpBiDanhHo).Value(keywordUnsigned))
                                       | query.Term(x => x.Field(fld => fld.HoSpDdmId).Value(keywordUnsigned))
                                       | query.Term(x => x.Field(fld => fld.HoSpHoId).Value(keywordUnsigned))
                                       | query.Term(x => x.Field(fld => fld.HoSpHoTen).Value(keywordUnsigned))
                                       | query.Term(x => x.Field(fld => fld.HoSpId).Value(keywordUnsigned))
                                       | query.Term(x => x.Field(fld => fld.HoSpMaSp).Value(keywordUnsigned)));
                }
            }

            return queryContainer;
        }
    }
}
