/*
 * Searches the DOI_TUONG_2_COVID records in two ways: with parameterised Oracle SQL run through
 * Dapper, and with paged queries against an Elasticsearch index whose name comes from app
 * settings. The two raw-query methods start from a fixed SELECT on rows with IS_ACTIVE = 0, append
 * one AND clause per supplied filter, and return a single row. The two Elasticsearch methods join
 * optional filters with &&, so a filter that is switched off adds no condition. They turn a
 * 1-based page number into an offset and wrap the hits and total count in a PagedList.
 */
using Model.TCMR;
using Business.CommonHelper;
using Business.DTO;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Transactions;
using Dapper;
using System.Data.SqlClient;
using DAL;
using Business.CommonBusiness;
using System.Text.RegularExpressions;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongCovidBO = Business.CommonBusiness.Elasticsearch.DoiTuongCovidBO;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;
using Nest;
using System.Configuration;
using AutoMapper;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Returns one row matching every filter the caller supplies. An id that is null or not
        /// positive leaves its column unfiltered, and so does a null or empty string.
        /// </summary>
        public DOI_TUONG_2_COVID GetDoiTuongByParamsRawQuery(string MA_TRE, string TEN_TRE, int? TINH_ID, int? HUYEN_ID, int? XA_ID, int? THON_ID, string NGAY_SINH_TU_NGAY, string NGAY_SINH_TOI_NGAY, string TEN_NGUOI_THAN, string SO_DIEN_THOAI, string MA_COSO_DUYET)
        {
            // Each placeholder appended to the SQL text gets its value added here under the same
            // name, so the values reach Oracle as bind variables and not as SQL text.
            DynamicParameters queryParams = new DynamicParameters();
            StringBuilder strBuilderQueryForSearch = new StringBuilder();
            // The base text ends after a WHERE condition with a trailing space, so every later
            // fragment can begin with AND.
            strBuilderQueryForSearch.Append($@"SELECT *
                                FROM DOI_TUONG_2_COVID DT2
                                WHERE DT2.IS_ACTIVE       = 0 ");
            if (TINH_ID != null && TINH_ID > 0)
            {
                // A row matches if either the current province or the registered province equals
                // the id; the two placeholders carry the same value under separate names.
                strBuilderQueryForSearch.Append(" AND (DT2.TINH_ID = :pTINH_ID OR DT2.TINH_DANG_KY_ID = :pTINH_ID2) ");
                queryParams.Add("pTINH_ID", TINH_ID);
                queryParams.Add("pTINH_ID2", TINH_ID);
            }

            if (HUYEN_ID != null && HUYEN_ID > 0)
            {
                // Same either-or rule as the province filter, applied to district columns.
                strBuilderQueryForSearch.Append(" AND (DT2.HUYEN_ID = :pHUYEN_ID OR DT2.HUYEN_DANG_KY_ID = :pHUYEN_ID2) ");
                queryParams.Add("pHUYEN_ID", HUYEN_ID);
                queryParams.Add("pHUYEN_ID2", HUYEN_ID);
            }

            if (XA_ID != null && XA_ID > 0)
            {
                // Same either-or rule, applied to commune columns.
                strBuilderQueryForSearch.Append(" AND (DT2.XA_ID = :pXA_ID OR DT2.XA_DANG_KY_ID = :pXA_ID2) ");
                queryParams.Add("pXA_ID", XA_ID);
                queryParams.Add("pXA_ID2", XA_ID);
            }

            if (THON_ID != null && THON_ID > 0)
            {
                // The village filter checks THON_AP_ID only; it has no registered-address
                // alternative.
                strBuilderQueryForSearch.Append(" AND DT2.THON_AP_ID = :pTHON_AP_ID ");
                queryParams.Add("pTHON_AP_ID", THON_ID);
            }

            if (!string.IsNullOrEmpty(NGAY_SINH_TU_NGAY))
            {
                // The lower bound is inclusive from midnight of the given day, and the string must
                // be in DD/MM/YYYY form for Oracle's to_date.
                strBuilderQueryForSearch.Append(" AND DT2.NGAY_SINH >= TRUNC(to_date(:pNGAY_SINH_TU_NGAY, 'DD/MM/YYYY'))");
                queryParams.Add("pNGAY_SINH_TU_NGAY", NGAY_SINH_TU_NGAY);

            }

            if (!string.IsNullOrEmpty(NGAY_SINH_TOI_NGAY))
            {
                // Adding one day to the truncated date and using < keeps births at any time on the
                // last day, e.g. '15/03/2020' becomes NGAY_SINH < 16/03/2020 00:00.
                strBuilderQueryForSearch.Append(" AND DT2.NGAY_SINH < TRUNC(to_date(:pNGAY_SINH_TOI_NGAY, 'DD/MM/YYYY'))  + 1");
                queryParams.Add("pNGAY_SINH_TOI_NGAY", NGAY_SINH_TOI_NGAY);
            }

            if (!string.IsNullOrEmpty(MA_TRE))
            {
                // The pattern is not anchored, so it succeeds when the code contains a run of 15
                // or more digits anywhere. Such a code is matched exactly; any other code is
                // matched as a prefix, e.g. "HN01" is bound as "HN01%".
                Regex onlyNumber = new Regex(@"\d{15,}");
                if (onlyNumber.Match(MA_TRE).Success)
                {
                    strBuilderQueryForSearch.Append(" AND DT2.MA_DOI_TUONG = :pMA_DOI_TUONG ");
                    queryParams.Add("pMA_DOI_TUONG", MA_TRE);

                }
                else
                {
                    strBuilderQueryForSearch.Append(" AND DT2.MA_DOI_TUONG LIKE :pMA_DOI_TUONG ");
                    queryParams.Add("pMA_DOI_TUONG", $"{MA_TRE}%");
                }
            }

            if (!string.IsNullOrEmpty(TEN_TRE))
            {
                // The name is lowered, stripped of diacritics and then found as a substring with
                // INSTR > 0, with both sides lowered in SQL. When TEN_TRE is given, TEN_NGUOI_THAN
                // is ignored.
                string urlDecoder = CommonConvert.ConvertToUnSign(TEN_TRE.ToLower());

                strBuilderQueryForSearch.Append(" AND INSTR(lower(DT2.HO_TEN_EN),lower(:pHO_TEN_EN)) > 0");
                queryParams.Add("pHO_TEN_EN", urlDecoder);
            }
            else if (!string.IsNullOrEmpty(TEN_NGUOI_THAN))
            {
                // Here diacritics are removed before lowering, and the column is compared as
                // stored, without lower().
                string urlDecoder = CommonConvert.ConvertToUnSign(TEN_NGUOI_THAN).ToLower();

                strBuilderQueryForSearch.Append(" AND INSTR(DT2.HO_TEN_EN,:pHO_TEN_EN) > 0");
                queryParams.Add("pHO_TEN_EN", urlDecoder);
            }

            if (!string.IsNullOrEmpty(SO_DIEN_THOAI))
            {
                // Surrounding spaces are trimmed before binding, and the number matches anywhere
                // inside the stored phone string.
                SO_DIEN_THOAI = SO_DIEN_THOAI.Trim();
                strBuilderQueryForSearch.Append(" AND INSTR(DT2.SO_DIEN_THOAI, :pSO_DIEN_THOAI) > 0 ");
                queryParams.Add("pSO_DIEN_THOAI", SO_DIEN_THOAI);
            }

            // There is no ORDER BY, so when several rows match, Oracle decides which one comes
            // first.
            return QueryFirst<DOI_TUONG_2_COVID>(strBuilderQueryForSearch.ToString(), queryParams, commandType: CommandType.Text);
        }

        /// <summary>
        /// Applies the same filters in the same way as GetDoiTuongByParamsRawQuery, and adds an
        /// exact identity-number filter and a gender filter.
        /// </summary>
        public DOI_TUONG_2_COVID GetDoiTuongByParamsRawQuery1(string MA_TRE, string TEN_TRE, int? TINH_ID, int? HUYEN_ID, int? XA_ID, int? THON_ID, string NGAY_SINH_TU_NGAY, string NGAY_SINH_TOI_NGAY, string TEN_NGUOI_THAN, string SO_DIEN_THOAI, string MA_COSO_DUYET,string CMND, int GIOI_TINH)
        {
            DynamicParameters queryParams = new DynamicParameters();
            StringBuilder strBuilderQueryForSearch = new StringBuilder();
            strBuilderQueryForSearch.Append($@"SELECT *
                                FROM DOI_TUONG_2_COVID DT2
                                WHERE DT2.IS_ACTIVE       = 0 ");
            if (TINH_ID != null && TINH_ID > 0)
            {
                strBuilderQueryForSearch.Append(" AND (DT2.TINH_ID = :pTINH_ID OR DT2.TINH_DANG_KY_ID = :pTINH_ID2) ");
                queryParams.Add("pTINH_ID", TINH_ID);
                queryParams.Add("pTINH_ID2", TINH_ID);
            }

            if (HUYEN_ID != null && HUYEN_ID > 0)
            {
                strBuilderQueryForSearch.Append(" AND (DT2.HUYEN_ID = :pHUYEN_ID OR DT2.HUYEN_DANG_KY_ID = :pHUYEN_ID2) ");
                queryParams.Add("pHUYEN_ID", HUYEN_ID);
                queryParams.Add("pHUYEN_ID2", HUYEN_ID);
            }

            if (XA_ID != null && XA_ID > 0)
            {
                strBuilderQueryForSearch.Append(" AND (DT2.XA_ID = :pXA_ID OR DT2.XA_DANG_KY_ID = :pXA_ID2) ");
                queryParams.Add("pXA_ID", XA_ID);
                queryParams.Add("pXA_ID2", XA_ID);
            }

            if (THON_ID != null && THON_ID > 0)
            {
                strBuilderQueryForSearch.Append(" AND DT2.THON_AP_ID = :pTHON_AP_ID ");
                queryParams.Add("pTHON_AP_ID", THON_ID);
            }

            if (!string.IsNullOrEmpty(NGAY_SINH_TU_NGAY))
            {
                strBuilderQueryForSearch.Append(" AND DT2.NGAY_SINH >= TRUNC(to_date(:pNGAY_SINH_TU_NGAY, 'DD/MM/YYYY'))");
                queryParams.Add("pNGAY_SINH_TU_NGAY", NGAY_SINH_TU_NGAY);

            }

            if (!string.IsNullOrEmpty(NGAY_SINH_TOI_NGAY))
            {
                strBuilderQueryForSearch.Append(" AND DT2.NGAY_SINH < TRUNC(to_date(:pNGAY_SINH_TOI_NGAY, 'DD/MM/YYYY'))  + 1");
                queryParams.Add("pNGAY_SINH_TOI_NGAY", NGAY_SINH_TOI_NGAY);
            }

            if (!string.IsNullOrEmpty(MA_TRE))
            {
                Regex onlyNumber = new Regex(@"\d{15,}");
                if (onlyNumber.Match(MA_TRE).Success)
                {
                    strBuilderQueryForSearch.Append(" AND DT2.MA_DOI_TUONG = :pMA_DOI_TUONG ");
                    queryParams.Add("pMA_DOI_TUONG", MA_TRE);

                }
                else
                {
                    strBuilderQueryForSearch.Append(" AND DT2.MA_DOI_TUONG LIKE :pMA_DOI_TUONG ");
                    queryParams.Add("pMA_DOI_TUONG", $"{MA_TRE}%");
                }
            }

            if (!string.IsNullOrEmpty(TEN_TRE))
            {
                string urlDecoder = CommonConvert.ConvertToUnSign(TEN_TRE.ToLower());

                strBuilderQueryForSearch.Append(" AND INSTR(lower(DT2.HO_TEN_EN),lower(:pHO_TEN_EN)) > 0");
                queryParams.Add("pHO_TEN_EN", urlDecoder);
            }
            else if (!string.IsNullOrEmpty(TEN_NGUOI_THAN))
            {
                string urlDecoder = CommonConvert.ConvertToUnSign(TEN_NGUOI_THAN).ToLower();

                strBuilderQueryForSearch.Append(" AND INSTR(DT2.HO_TEN_EN,:pHO_TEN_EN) > 0");
                queryParams.Add("pHO_TEN_EN", urlDecoder);
            }

            if (!string.IsNullOrEmpty(SO_DIEN_THOAI))
            {
                SO_DIEN_THOAI = SO_DIEN_THOAI.Trim();
                strBuilderQueryForSearch.Append(" AND INSTR(DT2.SO_DIEN_THOAI, :pSO_DIEN_THOAI) > 0 ");
                queryParams.Add("pSO_DIEN_THOAI", SO_DIEN_THOAI);
            }

            if (!string.IsNullOrEmpty(CMND))
            {
                // The identity number must equal MA_DINH_DANH exactly; no trimming or prefix
                // matching is applied.
                strBuilderQueryForSearch.Append(" AND DT2.MA_DINH_DANH = :pCMND ");
                queryParams.Add("pCMND", CMND);
            }
            // A GIOI_TINH of -1 leaves gender unfiltered; any other value, including 0, is matched
            // exactly.
            if (GIOI_TINH != -1)
            {
                strBuilderQueryForSearch.Append(" AND dt2.GIOI_TINH = :gioiTinh ");
                queryParams.Add("gioiTinh", GIOI_TINH);
            }
            return QueryFirst<DOI_TUONG_2_COVID>(strBuilderQueryForSearch.ToString(), queryParams, commandType: CommandType.Text);
        }

        /// <summary>
        /// Runs a paged Elasticsearch query over DoiTuongCovidBO documents and converts each hit to
        /// a DoiTuongNBSBO.
        /// </summary>
        public PagedList<DoiTuongNBSBO> TimKiemDoiTuongNhapBoSungElastic(
            string MA_TRE,
            string TEN_TRE,
            int? TINH_ID,
            int? HUYEN_ID,
            int? XA_ID,
            int? THON_ID,
            string NGAY_SINH_TU_NGAY,
            string NGAY_SINH_TOI_NGAY,
            string TEN_NGUOI_THAN,
            string SO_DIEN_THOAI,
            string MA_COSO_DUYET,
            int PAGE_NUMBER,
            int PAGE_SIZE)
        {
            // The indexer returns null for a missing key, so calling ToString on it throws before
            // any search is sent.
            string defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_COVID_INDEX].ToString();

            // The offset is (PAGE_NUMBER - 1) * PAGE_SIZE, so page 3 of size 20 starts at hit 40
            // and page 1 at hit 0. Each ternary yields the bare descriptor q when its filter is
            // off, and that descriptor adds no condition to the && chain. Ids are compared with 0
            // only. Names and codes use analysed match queries, dates are parsed with
            // DateTime.Parse in the current culture and both bounds are inclusive, and the phone
            // number is a phrase match allowing a slop of 2.
            var response = GetElasticClient().Search<DoiTuongCovidBO>(s => s
                    .Index(defaultIndex)
                    .From((PAGE_NUMBER - 1) * PAGE_SIZE)
                    .Size(PAGE_SIZE)
                    .Query(q =>
                    ((TINH_ID != 0) ? q.Term(t => t.Field(f => f.TINH_ID).Value(TINH_ID)) : q)
                    && ((HUYEN_ID != 0) ? q.Term(t => t.Field(f => f.HUYEN_ID).Value(HUYEN_ID)) : q)
                    && ((XA_ID != 0) ? q.Term(t => t.Field(f => f.XA_ID).Value(XA_ID)) : q)
                    && ((THON_ID != 0) ? q.Term(t => t.Field(f => f.THON_AP_ID).Value(THON_ID)) : q)
                    && (TEN_TRE != null ? q.Match(t => t.Field(f => f.HO_TEN_EN).Query(CommonConvert.ConvertToUnSign(TEN_TRE).Trim())) : q)
                    && (MA_TRE != null ? q.Match(t => t.Field(f => f.MA_DOI_TUONG).Query(MA_TRE)) : q)
                    && (!string.IsNullOrEmpty(NGAY_SINH_TU_NGAY) ? q.DateRange(dr => dr.Field(f => f.NGAY_SINH).GreaterThanOrEquals(DateTime.Parse(NGAY_SINH_TU_NGAY))) : q)
                    && (!string.IsNullOrEmpty(NGAY_SINH_TOI_NGAY) ? q.DateRange(dr => dr.Field(f => f.NGAY_SINH).LessThanOrEquals(DateTime.Parse(NGAY_SINH_TOI_NGAY))) : q)
                    && (SO_DIEN_THOAI != null ? q.MatchPhrase(m => m.Field(f => f.SO_DIEN_THOAI).Query(SO_DIEN_THOAI).Slop(2)) : q)
                    ));

            // Documents holds only the current page; response.Total counts every hit.
            IReadOnlyCollection<DoiTuongCovidBO> documents = response.Documents;

            // Total is a long and is cast to int. Each document is converted through
            // DoiTuongNBSBO.print.
            return new PagedList<DoiTuongNBSBO>()
            {
                TotalItem = (int)response.Total,
                PageNumber = PAGE_NUMBER,
                PageSize = PAGE_SIZE,
                DataList = documents.Select(s => new DoiTuongNBSBO().print(s)).ToList()
            };
        }

        #region Tìm kiếm sử dụng Client Elasticsearch
        /// <summary>
        /// Combines the caller's scope from userInfo with the filters in searchBO and returns one
        /// page of DOI_TUONG_2, newest update first.
        /// </summary>
        public PagedList<DOI_TUONG_2> TimKiemDoiTuongCovidElasticNangCao(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            // Any exception, including a date string DateTime.Parse rejects, yields an empty page
            // 1 of size 20, so the caller sees the same result as a search with no hits.
            try
            {
                // Paging works as in TimKiemDoiTuongNhapBoSungElastic: the offset is (PageNumber -
                // 1) * PageSize.
                string defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_COVID_INDEX].ToString();
                // A province user sees only records whose current or registered province is in
                // DS_TINH_ID and whose DA_GUI_NBS_SO_CHUNG_TU is 1. A district user is limited the
                // same way by DS_HUYEN_ID. The searchBO province and district lists always apply,
                // each matching current or registered ids. Flag filters apply only when the flag
                // is "1". IS_REMOVE reads the IS_RESET field, with values 1 to 3. DOI_TUONG codes
                // map crosswise: "2" selects stored "3" and "3" selects stored "2".
                var response = GetElasticClient()
                    .Search<DoiTuongBO>(s => s
                    .Index(defaultIndex)
                    .From((searchBO.PageNumber - 1) * searchBO.PageSize)
                    .Size(searchBO.PageSize)
                    .Query(q =>
                    (userInfo.isTinh == true ? (q.Terms(m => m.Field(f => f.TINH_ID).Terms(userInfo.DS_TINH_ID)) || q.Terms(m => m.Field(f => f.TINH_DK).Terms(userInfo.DS_TINH_ID))) && q.Terms(m => m.Field(f => f.DA_GUI_NBS_SO_CHUNG_TU).Terms(1)): q) //Tỉnh chỉ search số TInh hiện tại và đơn vị trực thuộc - đã lên NBS số chứng từ
                    && (userInfo.isHuyen == true ? (q.Terms(m => m.Field(f => f.HUYEN_ID).Terms(userInfo.DS_HUYEN_ID)) || q.Terms(m => m.Field(f => f.HUYEN_DK).Terms(userInfo.DS_HUYEN_ID))) : q) //Huyện chỉ search huyện hiện tại
                    && (searchBO.TU_NGAY != null ? q.DateRange(dr => dr.Field(f => f.NGAY_CAP_NHAT).GreaterThanOrEquals(DateTime.Parse(searchBO.TU_NGAY))) : q)
                    && (searchBO.DEN_NGAY != null ? q.DateRange(dr => dr.Field(f => f.NGAY_CAP_NHAT).LessThanOrEquals(DateTime.Parse(searchBO.DEN_NGAY))) : q)
                    //Phân quyền
                    && (q.Terms(m => m.Field(f => f.TINH_ID).Terms(searchBO.DS_TINH_ID)) || q.Terms(m => m.Field(f => f.TINH_DK).Terms(searchBO.DS_TINH_ID)))
                    && (q.Terms(m => m.Field(f => f.HUYEN_ID).Terms(searchBO.DS_HUYEN_ID)) || q.Terms(m => m.Field(f => f.HUYEN_DK).Terms(searchBO.DS_HUYEN_ID)))
                    //Trả thẻ/Lấy mẫu
                    && (searchBO.IS_KAPS == "1" ? q.Terms(m => m.Field(f => f.IS_KAPS).Terms(searchBO.IS_KAPS)) : q) //GenQRCode
                    && (searchBO.IS_KAPS_3845 == "1" ? q.Terms(m => m.Field(f => f.IS_KAPS_3845).Terms(searchBO.IS_KAPS_3845)) : q) //PrintQRCode
                    && (searchBO.IS_KAPS_120 == "1" ? q.Terms(m => m.Field(f => f.IS_KAPS_120).Terms(searchBO.IS_KAPS_120)) : q) //Nhận thẻ
                    //Reset
                    && (searchBO.IS_UPDATE_TINH == "1" ? q.Terms(m => m.Field(f => f.IS_UPDATE_TINH).Terms("1", "2", "3")) : q) //Chờ cập nhật lại tỉnh
                    && (searchBO.IS_RESET == "1" ? q.Terms(m => m.Field(f => f.IS_RESET).Terms(searchBO.IS_RESET)) : q) //Xác nhận lại cấp Xã
                    && (searchBO.IS_REMOVE == "1" ? q.Terms(m => m.Field(f => f.IS_RESET).Terms("1", "2", "3")) : q) //Chờ loại khỏi danh sách
                    && (searchBO.DOI_TUONG == "1" ? q.Terms(m => m.Field(f => f.DOI_TUONG).Terms("1")) : q) //NCC
                    && (searchBO.DOI_TUONG == "2" ? q.Terms(m => m.Field(f => f.DOI_TUONG).Terms("3")) : q) //BKCN-LLVT
                    && (searchBO.DOI_TUONG == "3" ? q.Terms(m => m.Field(f => f.DOI_TUONG).Terms("2")) : q) //NLĐTN
                    )
                    .Sort(ss => ss.Descending(d => d.NGAY_CAP_NHAT))
                    .Aggregations(a => a.Max("max_NGAY_CAP_NHAT", m => m
                        .Field(b => b.NGAY_CAP_NHAT))
                    )
                );

                // The max aggregation is computed by the server, but only the documents and total
                // are used below.
                IReadOnlyCollection<DoiTuongBO> documents = response.Documents;

                // AutoMapper converts the whole list of DoiTuongBO hits into DOI_TUONG_2 entities,
                // and the long total is cast to int.
                return new PagedList<DOI_TUONG_2>()
                {
                    DataList = Mapper.Map<List<DoiTuongBO>, List<DOI_TUONG_2>>(documents.ToList()),
                    TotalItem = (int)response.Total,
                    PageNumber = searchBO.PageNumber,
                    PageSize = searchBO.PageSize
                };

            }
            catch (Exception)
            {
                // The fallback ignores the requested paging and reports page 1 with size 20.
                return new PagedList<DOI_TUONG_2>()
                {
                    DataList = new List<DOI_TUONG_2>(),
                    TotalItem = 0,
                    PageNumber = 1,
                    PageSize = 20,
                };
            }
        }
        #endregion
    }
}
