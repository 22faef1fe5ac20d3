/*
 * Builds the Elasticsearch (NEST) query used to search DoiTuongBO documents from the fields of a
 * DoiTuongSearchBO and the current user id. It starts from a single IS_ACTIVE term and ANDs on one
 * clause for each search field that is set, using exact terms, date ranges and match phrases.
 * Fields left null, empty or at their "all" value add nothing. LoaiDiaChi decides which of two
 * parallel sets of location fields the location ids are tested against. The keyword becomes either
 * one exact code match or an OR across name, code, identity and phone fields.
 */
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
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;
using DoiTuongSearchBO = Business.CommonBusiness.NiisBO.DoiTuongSearchBO;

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
            // Every filter below is ANDed onto this base term, so deleted records are always
            // excluded whatever else is set, as in the database search.
            var queryContainer = query.Term(x => x.IS_ACTIVE, 0);

            // A GioiTinh of -1 is treated like null and adds no gender filter; any other value,
            // for example 1, adds an exact term GIOI_TINH = 1.
            if (searchBO.GioiTinh != null && searchBO.GioiTinh != -1)
            {
                queryContainer &= query.Term(x => x.GIOI_TINH, searchBO.GioiTinh);
            }

            // With LoaiDiaChi null or 0, each given location id may match either the plain field
            // or its DANG_KY counterpart. A LoaiDiaChi other than null, 0, 1 or 2 adds no location
            // filter at all, even when ids are supplied.
            if (searchBO.LoaiDiaChi == null || searchBO.LoaiDiaChi == 0)
            {
                if (searchBO.VungMienId != null)
                {
                    // The pairs are ANDed independently. VungMienId 3 with TinhId 7 gives
                    // (VUNG_MIEN_ID=3 OR VUNG_MIEN_DANG_KY_ID=3) AND (TINH_ID=7 OR
                    // TINH_DANG_KY_ID=7), so one level can match through one field set and another
                    // level through the other.
                    queryContainer &= (query.Term(x => x.VUNG_MIEN_ID, searchBO.VungMienId) | query.Term(x => x.VUNG_MIEN_DANG_KY_ID, searchBO.VungMienId));
                }
                if (searchBO.TinhId != null)
                {
                    queryContainer &= (query.Term(x => x.TINH_ID, searchBO.TinhId) | query.Term(x => x.TINH_DANG_KY_ID, searchBO.TinhId));
                }
                if (searchBO.HuyenId != null)
                {
                    queryContainer &= (query.Term(x => x.HUYEN_ID, searchBO.HuyenId) | query.Term(x => x.HUYEN_DANG_KY_ID, searchBO.HuyenId));
                }
                if (searchBO.XaId != null)
                {
                    queryContainer &= (query.Term(x => x.XA_ID, searchBO.XaId) | query.Term(x => x.XA_DANG_KY_ID, searchBO.XaId));
                }
                if (searchBO.ThonApId != null)
                {
                    queryContainer &= (query.Term(x => x.THON_AP_ID, searchBO.ThonApId) | query.Term(x => x.THON_AP_DANG_KY_ID, searchBO.ThonApId));
                }
            }
            else if (searchBO.LoaiDiaChi == 1)
            {
                // LoaiDiaChi 1 tests each given id only against the fields without the DANG_KY
                // suffix.
                if (searchBO.VungMienId != null)
                {
                    queryContainer &= query.Term(x => x.VUNG_MIEN_ID, searchBO.VungMienId);
                }
                if (searchBO.TinhId != null)
                {
                    queryContainer &= query.Term(x => x.TINH_ID, searchBO.TinhId);
                }
                if (searchBO.HuyenId != null)
                {
                    queryContainer &= query.Term(x => x.HUYEN_ID, searchBO.HuyenId);
                }
                if (searchBO.XaId != null)
                {
                    queryContainer &= query.Term(x => x.XA_ID, searchBO.XaId);
                }
                if (searchBO.ThonApId != null)
                {
                    queryContainer &= query.Term(x => x.THON_AP_ID, searchBO.ThonApId);
                }
            }
            else if (searchBO.LoaiDiaChi == 2)
            {
                // LoaiDiaChi 2 tests each given id only against the DANG_KY fields.
                if (searchBO.VungMienId != null)
                {
                    queryContainer &= query.Term(x => x.VUNG_MIEN_DANG_KY_ID, searchBO.VungMienId);
                }
                if (searchBO.TinhId != null)
                {
                    queryContainer &= query.Term(x => x.TINH_DANG_KY_ID, searchBO.TinhId);
                }
                if (searchBO.HuyenId != null)
                {
                    queryContainer &= query.Term(x => x.HUYEN_DANG_KY_ID, searchBO.HuyenId);
                }
                if (searchBO.XaId != null)
                {
                    queryContainer &= query.Term(x => x.XA_DANG_KY_ID, searchBO.XaId);
                }
                if (searchBO.ThonApId != null)
                {
                    queryContainer &= query.Term(x => x.THON_AP_DANG_KY_ID, searchBO.ThonApId);
                }
            }

            // DonViTao compares NGUOI_TAO with the userId argument, not with any value taken from
            // searchBO.
            if (searchBO.DonViTao != null)
            {
                if (searchBO.DonViTao == 1)
                {
                    // DonViTao 1 keeps only records whose NGUOI_TAO equals userId.
                    queryContainer &= query.Term(x => x.NGUOI_TAO, userId);
                }
                else if (searchBO.DonViTao == 2)
                {
                    // With DonViTao 2 the filter keeps records created by anyone but this user,
                    // including records with no creator. Other DonViTao values add no filter.
                    queryContainer &= !(query.Term(x => x.NGUOI_TAO, userId));
                }
            }

            // DanTocId is an exact term, with no "all" sentinel value as GioiTinh has.
            if (searchBO.DanTocId != null)
            {
                queryContainer &= query.Term(x => x.DAN_TOC_ID, searchBO.DanTocId);
            }

            if (!string.IsNullOrEmpty(searchBO.NgaySinhTuNgay))
            {
                // ParseExact is given a null provider, so the current culture applies. A value not
                // in dd/MM/yyyy throws FormatException, which is not caught here. For example,
                // "05/03/2020" parses as 5 March 2020 at midnight.
                var ngaySinhTuNgay = DateTime.ParseExact(searchBO.NgaySinhTuNgay, "dd/MM/yyyy", null);
                queryContainer &= query.DateRange(r => r.Field(fld => fld.NGAY_SINH).GreaterThanOrEquals(ngaySinhTuNgay));
            }

            // Either bound may be set on its own. When both are set, they form a closed, inclusive
            // range on NGAY_SINH.
            if (!string.IsNullOrEmpty(searchBO.NgaySinhToiNgay))
            {
                var ngaySinhToiNgay = DateTime.ParseExact(searchBO.NgaySinhToiNgay, "dd/MM/yyyy", null);
                queryContainer &= query.DateRange(r => r.Field(fld => fld.NGAY_SINH).LessThanOrEquals(ngaySinhToiNgay));
            }

            // NGUNG_THEO_DOI is matched exactly whenever it is non-null, so both of its values act
            // as filters.
            if (searchBO.NgungTheoDoi != null)
            {
                queryContainer &= query.Term(x => x.NGUNG_THEO_DOI, searchBO.NgungTheoDoi);
            }

            // A keyword that is null, empty or only whitespace adds no keyword clause.
            var keyword = searchBO.Keyword;
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // The keyword is trimmed, lowered and unsigned before the digit test, so both
                // branches work on this normalised form.
                keyword = CommonConvert.ConvertToUnSign(searchBO.Keyword.Trim().ToLower());
                var regexPattern = new Regex(@"\d{15,}");

                // The pattern is unanchored, so any run of 15 or more digits anywhere in the
                // keyword sends the whole lowered, unsigned keyword to an exact term match on
                // MA_DOI_TUONG, and name fields are then not searched at all. For example,
                // "012345678901234" takes this branch, and so does "abc012345678901234".
                if (regexPattern.Match(keyword).Success)
                {
                    queryContainer &= query.Term(x => x.MA_DOI_TUONG, keyword);
                }
                else
                {
                    // The keyword was already unsigned above, so this second conversion works on
                    // text that has already been converted. In the OR below, any single clause is
                    // enough to match. Name fields use MatchPhrase on their _EN variants, so the
                    // words must appear in order. Codes, identity numbers and phone numbers must
                    // equal the whole keyword as exact terms.
                    var keywordUnsigned = CommonConvert.ConvertToUnSign(keyword);

                    // search den tung tu de dam bao tinh chinh xac trong tim kiem
                    queryContainer &= (query.MatchPhrase(x => x.Field(fld => fld.HO_TEN_EN).Query(keywordUnsigned))
                                       | query.MatchPhrase(x => x.Field(fld => fld.TEN_ME_EN).Query(keywordUnsigned))
                                       | query.MatchPhrase(x => x.Field(fld => fld.TEN_BO_EN).Query(keywordUnsigned))
                                       | query.MatchPhrase(x => x.Field(fld => fld.TEN_NGUOI_BAO_HO_EN).Query(keywordUnsigned))
                                       | query.Term(x => x.Field(fld => fld.MA_DOI_TUONG).Value(keywordUnsigned))
                                       | query.Term(x => x.Field(fld => fld.MA_DINH_DANH).Value(keywordUnsigned))
                                       | query.Term(x => x.Field(fld => fld.CMT_ME).Value(keywordUnsigned))
                                       | query.Term(x => x.Field(fld => fld.CMT_BO).Value(keywordUnsigned))
                                       | query.Term(x => x.Field(fld => fld.CMT_NGUOI_BAO_HO).Value(keywordUnsigned))
                                       | query.Term(x => x.Field(fld => fld.DIEN_THOAI_ME).Value(keywordUnsigned))
                                       | query.Term(x => x.Field(fld => fld.DIEN_THOAI_BO).Value(keywordUnsigned)));
                }
            }

            // If no search field is set, the container holds only the base IS_ACTIVE term.
            return queryContainer;
        }
    }
}
