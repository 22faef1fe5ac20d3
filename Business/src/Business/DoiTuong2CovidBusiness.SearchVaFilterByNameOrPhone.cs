/*
 * Builds and runs Elasticsearch queries with NEST over the doi_tuong_2_covid type of the index
 * named by the es_index app setting. BuildQueryContainerAdvanced turns a SearchDoiTuongBO into one
 * query by AND-ing a clause for each filter that is set. Search runs that query one page at a
 * time, maps each hit into a DoiTuongCovidBO, and can then narrow the page with a nested-count
 * lookup. FilterByNameOrPhone builds its own, smaller query from the same search object, fetches
 * up to a fixed maximum of hits with only a few source fields, and returns a flat lookup list. The
 * methods use no fields, so nothing is shared between calls.
 */
using System;
using System.Linq;
using DAL;
using Model.TCMR;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongCovidBO = Business.CommonBusiness.Elasticsearch.DoiTuongCovidBO;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;
using Business.CommonBusiness;
using Nest;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        #region QueryContainer

        /// <summary>
        /// Starts from an empty QueryContainer and ANDs in one clause for each search field that is
        /// set. In each `&amp;=` line the whole right-hand side, including any `||` chain, is built
        /// first, so a multi-field clause becomes queryContainer AND (a OR b ...). When RangeAge is
        /// not set, the age clause further down still restricts results.
        /// </summary>
        public QueryContainer BuildQueryContainerAdvanced(QueryContainerDescriptor<DoiTuongBO> query,
                                        SearchDoiTuongBO searchBO,
                                        UserInfoBO userInfo,
                                        bool IsExport = false)
        {
            // In NEST, AND-ing an empty container with another leaves just the other operand, so
            // the first filter that is set becomes the whole query.
            QueryContainer queryContainer = new QueryContainer();
            // Inclusive lower bound on NGAY_SINH. The date is passed as given, without the UTC
            // conversion applied to the age cutoffs further down.
            if (searchBO.NgaySinhTuNgay != null && searchBO.NgaySinhTuNgay.HasValue)
            {
                var ngaySinhTuNgay = searchBO.NgaySinhTuNgay ?? new DateTime(1900, 1, 1);
                queryContainer &= query.DateRange(r => r
                    .Field(f => f.NGAY_SINH)
                    .GreaterThanOrEquals(ngaySinhTuNgay));
            }

            // Inclusive upper bound on NGAY_SINH. With both dates set, the two clauses together
            // form a closed range, and births exactly on either end date are kept.
            if (searchBO.NgaySinhToiNgay != null && searchBO.NgaySinhToiNgay.HasValue)
            {
                var ngaySinhToiNgay = searchBO.NgaySinhToiNgay ?? DateTime.Now;
                queryContainer &= query.DateRange(r => r
                    .Field(f => f.NGAY_SINH)
                    .LessThanOrEquals(ngaySinhToiNgay));
            }

            if (!string.IsNullOrEmpty(searchBO.TenTre))
            {
                // The name is passed through ConvertSQLServer.ConvertToUnSign, trimmed and
                // lower-cased, then matched as a phrase against HO_TEN_EN with the standard
                // analyzer. Its words must therefore appear next to each other and in the same
                // order.
                var TEN_TRE_EN = ConvertSQLServer.ConvertToUnSign(searchBO.TenTre).Trim().ToLower();
                queryContainer &= query.MatchPhrase(m => m
                                    .Field(f => f.HO_TEN_EN)
                                    .Analyzer("standard")
                                    .Query(TEN_TRE_EN));
            }

            if (!string.IsNullOrEmpty(searchBO.TenNguoiThan))
            {
                // The relative's name is normalised the same way as the name above and may match
                // TEN_ME_EN, TEN_BO_EN or TEN_NGUOI_BAO_HO_EN; any one of the three is enough.
                var TEN_NGUOI_THAN_EN = ConvertSQLServer.ConvertToUnSign(searchBO.TenNguoiThan).Trim().ToLower();

                queryContainer &= query.MatchPhrase(m => m
                                    .Field(f => f.TEN_ME_EN)
                                    .Query(TEN_NGUOI_THAN_EN))
                                    || query.MatchPhrase(m => m
                                    .Field(f => f.TEN_BO_EN)
                                    .Query(TEN_NGUOI_THAN_EN))
                                    || query.MatchPhrase(m => m
                                    .Field(f => f.TEN_NGUOI_BAO_HO_EN)
                                    .Query(TEN_NGUOI_THAN_EN));
            }

            if (!string.IsNullOrEmpty(searchBO.MaTheBHYT))
            {
                // Exact term match on MA_SO_THE. Term queries are not analyzed, and unlike the
                // phone number this value is sent untrimmed.
                queryContainer &= query.Term(t => t
                                    .Field(f => f.MA_SO_THE)
                                    .Value(searchBO.MaTheBHYT));
            }

            if (searchBO.GioiTinh != null)
            {
                // The value of GioiTinh is sent in its string form through a match query on
                // GIOI_TINH.
                queryContainer &= query.Match(m => m
                .Field(fg => fg.GIOI_TINH)
                .Query(searchBO.GioiTinh.Value.ToString()));
            }

            // Each cutoff is the current local time minus the integer value of the named RangeAge
            // member in years. The cutoffs are converted to UTC where they are used.
            var ago5Year = DateTime.Now.AddYears(-(int)RangeAge.FiveYear);
            var ago10month = DateTime.Now.AddMonths((int)RangeAge.TenMonth);
            var ago15Year = DateTime.Now.AddYears(-(int)RangeAge.FifteenYear);
            var DateNow = DateTime.Now;
            // With no RangeAge set, only births at or after ago5Year are kept.
            if (ReferenceEquals(searchBO.RangeAge, null))
            {
                queryContainer &= query.DateRange(m => m
                .Field(f => f.NGAY_SINH)
                .GreaterThanOrEquals(ago5Year.ToUniversalTime()));
            }
            else
            {
                // FifteenYear and OtherRangeAge both keep births at or before ago15Year.
                // MoreFifteenYear keeps births after ago15Year and at or before ago5Year. Any
                // other RangeAge value adds no age clause.
                switch (searchBO.RangeAge)
                {
                    case RangeAge.FifteenYear:
                        queryContainer &= query.DateRange(m => m
                            .Field(f => f.NGAY_SINH)
                            .LessThanOrEquals(ago15Year.ToUniversalTime()));
                        break;
                    case RangeAge.MoreFifteenYear:
                        queryContainer &= query.DateRange(m => m
                            .Field(f => f.NGAY_SINH)
                            .GreaterThan(ago15Year.ToUniversalTime()).LessThanOrEquals(ago5Year.ToUniversalTime()));
                        break;
                    case RangeAge.OtherRangeAge:
                        queryContainer &= query.DateRange(m => m
                            .Field(f => f.NGAY_SINH)
                            .LessThanOrEquals(ago15Year.ToUniversalTime()));
                        break;
                }
            }

            // Each region level matches when either its ID field or its DANG_KY counterpart holds
            // the value. The levels are ANDed, so setting both TinhId and HuyenId requires both to
            // match, each on either of its two fields.
            if (searchBO.VungMienId != null)
            {
                queryContainer &= (query.Term(t => t
                                    .Field(f => f.VUNG_MIEN_ID)
                                    .Value(searchBO.VungMienId)))
                                    || (query.Term(t => t
                                    .Field(f => f.VUNG_MIEN_DANG_KY_ID)
                                    .Value(searchBO.VungMienId)));
            }

            if (searchBO.TinhId != null)
            {
                queryContainer &= query.Term(t => t
                                    .Field(f => f.TINH_ID)
                                    .Value(searchBO.TinhId))
                                    || query.Term(t => t
                                    .Field(f => f.TINH_DANG_KY_ID)
                                    .Value(searchBO.TinhId));
            }

            if (searchBO.HuyenId != null)
            {
                queryContainer &= query.Term(t => t
                                    .Field(f => f.HUYEN_ID)
                                    .Value(searchBO.HuyenId))
                                    || query.Term(t => t
                                    .Field(f => f.HUYEN_DANG_KY_ID)
                                    .Value(searchBO.HuyenId));
            }

            if (searchBO.XaId != null)
            {
                queryContainer &= query.Term(t => t
                                    .Field(f => f.XA_ID)
                                    .Value(searchBO.XaId))
                                    || query.Term(t => t
                                    .Field(f => f.XA_DANG_KY_ID)
                                    .Value(searchBO.XaId));
            }

            if (searchBO.ThonApId != null)
            {
                queryContainer &= query.Term(t => t
                                    .Field(f => f.THON_AP_ID)
                                    .Value(searchBO.ThonApId))
                                    || query.Term(t => t
                                    .Field(f => f.THON_AP_DANG_KY_ID)
                                    .Value(searchBO.ThonApId));
            }

            if (searchBO.MaTre != null)
            {
                // Exact term match on MA_DOI_TUONG.
                queryContainer &= query.Term(t => t
                         .Field(f => f.MA_DOI_TUONG)
                         .Value(searchBO.MaTre));
            }

            if (!string.IsNullOrEmpty(searchBO.TenNguoiThan))
            {
                var TEN_NGUOI_THAN_EN = ConvertSQLServer.ConvertToUnSign(searchBO.TenNguoiThan).Trim().ToLower(); ;
                queryContainer &= query.MatchPhrase(m => m
                .Field(f => f.TEN_ME_EN)
                .Query(TEN_NGUOI_THAN_EN))
                || query.MatchPhrase(m => m
                .Field(f => f.TEN_BO_EN)
                .Query(TEN_NGUOI_THAN_EN))
                || query.MatchPhrase(m => m
                .Field(f => f.TEN_NGUOI_BAO_HO_EN)
                .Query(TEN_NGUOI_THAN_EN));
            }

            if (!string.IsNullOrEmpty(searchBO.SoDienThoai))
            {
                // The trimmed number must equal SO_DIEN_THOAI, DIEN_THOAI_BO, DIEN_THOAI_ME or
                // DIEN_THOAI_NGUOI_BAO_HO exactly. Only surrounding spaces are removed, so a
                // number written with different inner spacing or separators will not match.
                queryContainer &= query.Term(t => t
                         .Field(f => f.SO_DIEN_THOAI)
                         .Value(searchBO.SoDienThoai.Trim()))
                                   || query.Term(t => t
        .Field(f => f.DIEN_THOAI_BO)
        .Value(searchBO.SoDienThoai.Trim()))
                                   || query.Term(t => t
        .Field(f => f.DIEN_THOAI_ME)
        .Value(searchBO.SoDienThoai.Trim()))
                                   || query.Term(t => t
        .Field(f => f.DIEN_THOAI_NGUOI_BAO_HO)
        .Value(searchBO.SoDienThoai.Trim()))
                                   ;
            }

            // The container holds only the clauses added above and is handed to the Query call in
            // Search.
            return queryContainer;
        }
        #endregion

        #region Search ES
        /// <summary>
        /// PageNumber is 1-based. With PageSize 20 and PageNumber 3, From is 20 * 2 = 40, so the
        /// first two pages are skipped; a PageNumber of 0 would give a negative From.
        /// </summary>
        public GenericSearchBO<DoiTuongCovidBO> Search(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            var defaultIndex = System.Configuration.ConfigurationManager.AppSettings["es_index"];
            // Results are sorted by NGAY_SINH descending, with DOI_TUONG_2_ID descending as a
            // tie-breaker, so hits with equal birth dates keep a fixed order across pages.
            var response = ElasticsearchBusiness.Client().Search<DoiTuongBO>(query => query
           .Index(defaultIndex)
            .Type("doi_tuong_2_covid")
            .From(searchBO.PageSize * (searchBO.PageNumber - 1))
            .Size(searchBO.PageSize)
            .Query(q =>
                BuildQueryContainerAdvanced(q, searchBO, userInfo)
            )
            .Sort(q => q
                .Descending(f => f.NGAY_SINH)
                .Descending(f => f.DOI_TUONG_2_ID)
            )
            );
            // Documents without DOI_TUONG_2_ID are dropped. Grouping by MA_DOI_TUONG and
            // flattening each group back with DefaultIfEmpty keeps every document, because no
            // group is empty. The documents are reordered so that those sharing a code sit next to
            // each other, in the order their code first appeared on the page; no duplicates are
            // removed.
            var lstResult = (from p in response.Documents
                             where p.DOI_TUONG_2_ID != null
                             group p by p.MA_DOI_TUONG into x
                             from r in x.DefaultIfEmpty()
                             select new DoiTuongCovidBO()
                             {
                                 // Most fields are copied as they are. NGAY_TAO takes
                                 // NGAY_VIEN_CHUYEN when TRANG_THAI_GUI_ID is 500 and NGAY_TAO
                                 // otherwise. SO_NGAY_THEO_DOI defaults to 14 and SO_LAN_THEO_DOI
                                 // to 1 when missing. CO_BAO_HIEM is true whenever MA_SO_THE is
                                 // non-null, even if it is empty.
                                 DOI_TUONG_2_ID = r.DOI_TUONG_2_ID,
                                 MA_DOI_TUONG = r.MA_DOI_TUONG,
                                 HO_TEN = r.HO_TEN,
                                 NGAY_SINH = r.NGAY_SINH,
                                 TEN_BO = r.TEN_BO,
                                 TEN_ME = r.TEN_ME,
                                 DIEN_THOAI_ME = r.DIEN_THOAI_ME,
                                 DIEN_THOAI_BO = r.DIEN_THOAI_BO,
                                 DIEN_THOAI_NGUOI_BAO_HO = r.DIEN_THOAI_NGUOI_BAO_HO,
                                 SO_DIEN_THOAI = r.SO_DIEN_THOAI,
                                 GIOI_TINH = r.GIOI_TINH,
                                 TINH_ID = r.TINH_ID,
                                 TINH_TEN = r.TINH_TEN,
                                 HUYEN_ID = r.HUYEN_ID,
                                 HUYEN_TEN = r.HUYEN_TEN,
                                 XA_ID = r.XA_ID,
                                 XA_TEN = r.XA_TEN,
                                 THON_AP_ID = r.THON_AP_ID,
                                 THON_AP_TEN = r.THON_AP_TEN,
                                 SO_NHA = r.SO_NHA,
                                 DIA_CHI = r.DIA_CHI,
                                 TINH_DANG_KY_ID = r.TINH_DANG_KY_ID,
                                 TINH_DANG_KY_TEN = r.TINH_DANG_KY_TEN,
                                 HUYEN_DANG_KY_ID = r.HUYEN_DANG_KY_ID,
                                 HUYEN_DANG_KY_TEN = r.HUYEN_DANG_KY_TEN,
                                 XA_DANG_KY_ID = r.XA_DANG_KY_ID,
                                 XA_DANG_KY_TEN = r.XA_DANG_KY_TEN,
                                 THON_AP_DANG_KY_ID = r.THON_AP_DANG_KY_ID,
                                 THON_AP_DANG_KY_TEN = r.THON_AP_DANG_KY_TEN,
                                 SO_NHA_DANG_KY = r.SO_NHA_DANG_KY,
                                 DIA_CHI_DANG_KY = r.DIA_CHI_DANG_KY,
                                 VUNG_MIEN_ID = r.VUNG_MIEN_ID,
                                 VUNG_MIEN_TEN = r.VUNG_MIEN_TEN,
                                 VUNG_MIEN_DANG_KY_ID = r.VUNG_MIEN_DANG_KY_ID,
                                 VUNG_MIEN_DANG_KY_TEN = r.VUNG_MIEN_DANG_KY_TEN,
                                 NGAY_TAO = r.TRANG_THAI_GUI_ID != 500 ? r.NGAY_TAO : r.NGAY_VIEN_CHUYEN,
                                 SO_NGAY_THEO_DOI = r.SO_NGAY_THEO_DOI ?? 14,
                                 NGAY_THEO_DOI = r.NGAY_THEO_DOI,
                                 SO_LAN_THEO_DOI = r.SO_LAN_THEO_DOI ?? 1,
                                 TRANG_THAI_ACTIVE = r.TRANG_THAI_ACTIVE,
                                 TRANG_THAI_THEO_DOI_ID = r.TRANG_THAI_THEO_DOI_ID,
                                 TRANG_THAI_THEO_DOI_TEN = r.TRANG_THAI_THEO_DOI_TEN,
                                 TRANG_THAI_GUI_ID = r.TRANG_THAI_GUI_ID,
                                 TRANG_THAI_CHUYEN_DEN_ID = r.TRANG_THAI_CHUYEN_DEN_ID,
                                 TRANG_THAI_GUI_TEN = r.TRANG_THAI_GUI_TEN,
                                 TRANG_THAI_CHUYEN_DEN_TEN = r.TRANG_THAI_CHUYEN_DEN_TEN,
                                 DAT_PORT = r.DAT_PORT,
                                 DAT_COMORBIDITY = r.DAT_COMORBIDITY,
                                 NGUOI_TIEP_XUC = r.NGUOI_TIEP_XUC,
                                 NGUOI_TIEP_XUC_DIEN_THOAI = r.NGUOI_TIEP_XUC_DIEN_THOAI,
                                 CO_BAO_HIEM = r.MA_SO_THE != null,
                                 LAN_REPORT_CUOI = r.LAN_REPORT_CUOI
                             }).ToList();

            // When IsAbleDatThuc is set, the DAT_COMORBIDITY value copied from each document on
            // this page is overwritten. The page is then cut down to the items matching the
            // requested value.
            if (searchBO.IsAbleDatThuc != null)
            {
                var lstDoiTuongID = lstResult.Select(obj => obj.DOI_TUONG_2_ID).ToList();
                // CountNestedLocal is called for the doi_tuong_2_covid_da_theo_doi type with this
                // page's IDs. Any PARENT_ID it returns marks the item with the same
                // DOI_TUONG_2_ID.
                var getAllDoiTuongNested = ElasticsearchBusiness.CountNestedLocal(defaultIndex, "doi_tuong_2_covid_da_theo_doi"
                    , "DOI_TUONG_2_ID", lstDoiTuongID);
                var lstDatIds = getAllDoiTuongNested.Select(obj => obj.PARENT_ID).ToList();

                foreach (var item in lstResult)
                {
                    // Contains scans the whole ID list on every item, so the cost grows with the
                    // page size times the number of returned parents.
                    if (lstDatIds.Contains(item.DOI_TUONG_2_ID))
                    {
                        item.DAT_COMORBIDITY = true;
                    }
                    else
                    {
                        item.DAT_COMORBIDITY = false;
                    }
                }
                // Filtering happens after paging, so a page can hold fewer than PageSize items, or
                // none at all, while more matches exist on other pages.
                if (searchBO.IsAbleDatThuc.Value)
                {
                    lstResult = lstResult.Where(m => m.DAT_COMORBIDITY == true).ToList();
                }
                else
                {
                    lstResult = lstResult.Where(m => m.DAT_COMORBIDITY == false).ToList();
                }
            }

            // TotalRecords is the hit total Elasticsearch reports for the query. It is counted
            // before the null-ID removal and the IsAbleDatThuc filtering above.
            return new GenericSearchBO<DoiTuongCovidBO>()
            {
                SearchResults = lstResult,
                TotalRecords = response.Total
            };
        }
        #endregion

        #region Filter
        /// <summary>
        /// Builds a narrower query than BuildQueryContainerAdvanced from the same search object,
        /// using only name, phone, Huyen, Xa, ThonAp and MaTre, with no province, region,
        /// birth-date or age filter. The query is typed on DoiTuongCovidBO rather than DoiTuongBO
        /// and fetches all hits up to ConstantLogic.TOTAL_SIZE_COVID in a single request.
        /// </summary>
        public GenericSearchBO<DoiTuongNBSBO> FilterByNameOrPhone(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            // The filter values are copied once into locals, which the query lambdas below
            // capture.
            var HUYEN_ID = searchBO.HuyenId;
            var XA_ID = searchBO.XaId;
            var THON_ID = searchBO.ThonApId;
            var MA_TRE = searchBO.MaTre;
            var TEN_TRE = searchBO.TenTre;
            var SO_DIEN_THOAI = searchBO.SoDienThoai;

            QueryContainer queryContainer = new QueryContainer();
            if (!string.IsNullOrEmpty(TEN_TRE))
            {
                // Unlike the advanced search, the name is used exactly as typed against HO_TEN,
                // with no conversion, trimming or lower-casing.
                queryContainer &= new QueryContainerDescriptor<DoiTuongCovidBO>().MatchPhrase(m => m
                                    .Field(f => f.HO_TEN)
                                    .Analyzer("standard")
                                    .Query(TEN_TRE));
            }

            if (!string.IsNullOrEmpty(SO_DIEN_THOAI))
            {
                // Same exact four-field phone match as in BuildQueryContainerAdvanced: the trimmed
                // number must equal one of the four phone fields.
                queryContainer &= new QueryContainerDescriptor<DoiTuongCovidBO>().Term(t => t
                         .Field(f => f.SO_DIEN_THOAI)
                         .Value(SO_DIEN_THOAI.Trim()))
                                   || new QueryContainerDescriptor<DoiTuongCovidBO>().Term(t => t
        .Field(f => f.DIEN_THOAI_BO)
        .Value(SO_DIEN_THOAI.Trim()))
                                   || new QueryContainerDescriptor<DoiTuongCovidBO>().Term(t => t
        .Field(f => f.DIEN_THOAI_ME)
        .Value(SO_DIEN_THOAI.Trim()))
                                   || new QueryContainerDescriptor<DoiTuongCovidBO>().Term(t => t
        .Field(f => f.DIEN_THOAI_NGUOI_BAO_HO)
        .Value(SO_DIEN_THOAI.Trim()))
                                   ;
            }
            if (HUYEN_ID != null)
            {
                // Each region level matches either its ID field or its DANG_KY ID field, and the
                // levels are ANDed together.
                queryContainer &= new QueryContainerDescriptor<DoiTuongCovidBO>().Term(t => t
                                    .Field(f => f.HUYEN_ID)
                                    .Value(HUYEN_ID))
                                    || new QueryContainerDescriptor<DoiTuongCovidBO>().Term(t => t
                                    .Field(f => f.HUYEN_DANG_KY_ID)
                                    .Value(HUYEN_ID));
            }

            if (XA_ID != null)
            {
                queryContainer &= new QueryContainerDescriptor<DoiTuongCovidBO>().Term(t => t
                                    .Field(f => f.XA_ID)
                                    .Value(XA_ID))
                                    || new QueryContainerDescriptor<DoiTuongCovidBO>().Term(t => t
                                    .Field(f => f.XA_DANG_KY_ID)
                                    .Value(XA_ID));
            }

            if (THON_ID != null)
            {
                queryContainer &= new QueryContainerDescriptor<DoiTuongCovidBO>().Term(t => t
                                    .Field(f => f.THON_AP_ID)
                                    .Value(THON_ID))
                                    || new QueryContainerDescriptor<DoiTuongCovidBO>().Term(t => t
                                    .Field(f => f.THON_AP_DANG_KY_ID)
                                    .Value(THON_ID));
            }

            // MaTre is skipped here when it is empty, not only when it is null.
            if (!string.IsNullOrEmpty(MA_TRE))
            {
                queryContainer &= new QueryContainerDescriptor<DoiTuongCovidBO>().Term(t => t
                         .Field(f => f.MA_DOI_TUONG)
                         .Value(MA_TRE));
            }

            var defaultIndex = System.Configuration.ConfigurationManager.AppSettings["es_index"];
            // From 0 with Size TOTAL_SIZE_COVID means one request with no paging, so matches
            // beyond that count are not returned. Only the nine listed source fields are fetched;
            // every other property of the returned DoiTuongCovidBO keeps its default value.
            var response = ElasticsearchBusiness.Client().Search<DoiTuongCovidBO>(query => query
           .Index(defaultIndex)
            .Type("doi_tuong_2_covid")
            .From(0)
            .Size(ConstantLogic.TOTAL_SIZE_COVID)
            .Query(q =>
                queryContainer
            )
            .Sort(q => q
                .Descending(f => f.NGAY_SINH)
                .Descending(f => f.DOI_TUONG_2_ID)
            )
            .Source(s => s
                .Includes(
                    f => f.Field(p => p.DOI_TUONG_2_ID)
                    .Field(p => p.HO_TEN)
                    .Field(p => p.DIEN_THOAI_ME)
                    .Field(p => p.DIEN_THOAI_BO)
                    .Field(p => p.DIEN_THOAI_NGUOI_BAO_HO)
                    .Field(p => p.SO_DIEN_THOAI)
                    .Field(p => p.MA_DOI_TUONG)
                    .Field(p => p.TEN_ME)
                    .Field(p => p.NGAY_SINH)
                    )
            )
            );
            // NGAY_SINH is converted to local time and formatted as dd/MM/yyyy, or stays null when
            // missing. Distinct then compares items using whatever equality DoiTuongNBSBO defines.
            var lstResult = response.Documents.Select(d => new DoiTuongNBSBO
                             {
                                 DOI_TUONG_2_ID = d.DOI_TUONG_2_ID,
                                 HO_TEN = d.HO_TEN,
                                 MA_DOI_TUONG = d.MA_DOI_TUONG,
                                 NGAY_SINH = d.NGAY_SINH.HasValue ? d.NGAY_SINH.Value.ToLocalTime().ToString("dd/MM/yyyy") : null,
                                 TEN_ME = d.TEN_ME,
                                 DIEN_THOAI_ME = d.DIEN_THOAI_ME,
                                 DIA_CHI_DANG_KY = GetDiaChiDangKy(d),
                                 SO_DIEN_THOAI = d.SO_DIEN_THOAI
                             })
                             .Distinct()
                             .ToList();
            // TotalRecords is the number of items actually returned after Distinct, so it never
            // exceeds TOTAL_SIZE_COVID.
            return new GenericSearchBO<DoiTuongNBSBO>()
            {
                SearchResults = lstResult,
                TotalRecords = lstResult.Count
            };
        }
        #endregion
    }
}
