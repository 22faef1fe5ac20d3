/*
 * Searches an Elasticsearch index for records whose MA_LOAI_DOI_TUONG equals NBS, filtered by
 * region, birth-date range, code, names and phone number, and maps each hit to a DoiTuongNBSBO
 * row. SearchTreNhiemBenhCacLoai ANDs one NEST clause for each supplied argument into a single
 * query and runs a scrolled search. ReadScroll collects the hits. GetDiaChiDangKy then builds each
 * row's registered address from the detail text and names looked up by id. App settings decide
 * whether the search runs and which server, index and type it uses.
 */
using AutoMapper;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;
using Business.CommonHelper;
using Elasticsearch.Net;
using Model.TCMR;
using Nest;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        #region Custom
        /// <summary>
        /// Joins the detail text and the thon, xa, huyen and tinh names in that order, each
        /// followed by ", ". The result keeps a trailing separator, e.g. detail "12 A", xa "X",
        /// tinh "T" gives "12 A, X, T, ". An empty string comes back when nothing is set.
        /// </summary>
        public string GetDiaChiDangKy(DoiTuongBO doiTuong)
        {
            string diaChi = string.Empty;
            if (!string.IsNullOrEmpty(doiTuong.RESIDENCE_ADDRESS_DETAIL))
            {
                diaChi += doiTuong.RESIDENCE_ADDRESS_DETAIL + ", ";
            }

            // A null or zero id skips that part, and so does a lookup that returns null. Each
            // present id costs one GetById call per record, so a search result of n rows can make
            // up to 4n lookups.
            if (doiTuong.THON_AP_DANG_KY_ID != null && doiTuong.THON_AP_DANG_KY_ID != 0)
            {
                var thonAp = new ThonApBusiness().GetById(doiTuong.THON_AP_DANG_KY_ID);
                if (thonAp != null) diaChi += thonAp.THON_AP_NAME + ", ";
            }

            if (doiTuong.XA_DANG_KY_ID != null && doiTuong.XA_DANG_KY_ID != 0)
            {
                var xa = new XaBusiness().GetById(doiTuong.XA_DANG_KY_ID);
                if (xa != null) diaChi += xa.XA_NAME + ", ";
            }

            if (doiTuong.HUYEN_DANG_KY_ID != null && doiTuong.HUYEN_DANG_KY_ID != 0)
            {
                var huyen = new HuyenBusiness().GetById(doiTuong.HUYEN_DANG_KY_ID);
                if (huyen != null) diaChi += huyen.HUYEN_NAME + ", ";
            }

            if (doiTuong.TINH_DANG_KY_ID != null && doiTuong.TINH_DANG_KY_ID != 0)
            {
                var tinh = new TinhBusiness().GetById(doiTuong.TINH_DANG_KY_ID);
                if (tinh != null) diaChi += tinh.TINH_NAME + ", ";
            }

            return diaChi;
        }
        #endregion
        public List<DoiTuongNBSBO> SearchTreNhiemBenhCacLoai(int? TINH_ID, int? HUYEN_ID, int? XA_ID, int? THON_ID,
            string NGAY_SINH_TU_NGAY, string NGAY_SINH_TOI_NGAY, string MA_TRE, string TEN_TRE, string TEN_NGUOI_THAN,
            string SO_DIEN_THOAI)
        {
            // A missing setting or "0" returns null rather than an empty list, so callers must
            // handle null. Any other value enables the search.
            var useElasticsearch = ConfigurationManager.AppSettings[CommonConstants.ElasticsearchEnable];
            if (useElasticsearch == null || useElasticsearch == "0") return null;
            #region Query
            // This type filter is the root, and every later clause is ANDed onto it with NEST's &&
            // operator, which builds a bool query.
            QueryContainer query = new QueryContainerDescriptor<DoiTuongBO>().Term(t => t.MA_LOAI_DOI_TUONG, NBS);

            // Tim kiem theo tinh huyen xa
            if (TINH_ID > 0)
            {
                query = query && (new QueryContainerDescriptor<DoiTuongBO>().Term(f => f.TINH_ID, TINH_ID) || new QueryContainerDescriptor<DoiTuongBO>().Term(f => f.TINH_DANG_KY_ID, TINH_ID));
            }
            if (HUYEN_ID > 0)
            {
                query = query && (new QueryContainerDescriptor<DoiTuongBO>().Term(f => f.HUYEN_ID, HUYEN_ID) || new QueryContainerDescriptor<DoiTuongBO>().Term(f => f.HUYEN_DANG_KY_ID, HUYEN_ID));
            }
            if (XA_ID > 0)
            {
                query = query && (new QueryContainerDescriptor<DoiTuongBO>().Term(f => f.XA_ID, XA_ID) || new QueryContainerDescriptor<DoiTuongBO>().Term(f => f.XA_DANG_KY_ID, XA_ID));
            }
            if (THON_ID > 0)
            {
                query = query && (new QueryContainerDescriptor<DoiTuongBO>().Term(f => f.THON_AP_ID, THON_ID) || new QueryContainerDescriptor<DoiTuongBO>().Term(f => f.THON_AP_DANG_KY_ID, THON_ID));
            }


            // Tìm kiem theo ngay sinh tu ngay
            if (!string.IsNullOrEmpty(NGAY_SINH_TU_NGAY))
            {
                // ParseExact throws FormatException unless the text is exactly dd/MM/yyyy. The
                // parsed midnight is treated as local time before the UTC conversion. At UTC+7,
                // "05/03/2020" becomes 2020-03-04T17:00Z.
                DateTime ngaySinhTuNgay = DateTime.ParseExact(NGAY_SINH_TU_NGAY, "dd/MM/yyyy", null).ToUniversalTime();
                // GreaterThanOrEquals is inclusive, so a child born exactly at this instant is
                // returned.
                query = query && new QueryContainerDescriptor<DoiTuongBO>().DateRange(c => c.Field(n => n.NGAY_SINH).GreaterThanOrEquals(ngaySinhTuNgay));
            }

            // Tim kiem theo ngay sinh toi ngay
            if (!string.IsNullOrEmpty(NGAY_SINH_TOI_NGAY))
            {
                // This is also local midnight of the given day, converted to UTC, so the bound is
                // the start of that day.
                DateTime ngaySinhToiNgay = DateTime.ParseExact(NGAY_SINH_TOI_NGAY, "dd/MM/yyyy", null).ToUniversalTime();
                // LessThanOrEquals is inclusive too, so births at the upper instant are included.
                query = query && new QueryContainerDescriptor<DoiTuongBO>().DateRange(c => c.Field(n => n.NGAY_SINH).LessThanOrEquals(ngaySinhToiNgay));
            }

            // Tim kiem theo ma tre
            if (!string.IsNullOrEmpty(MA_TRE))
            {
                // An exact term match, with no lowering or trimming of the code.
                query = query && new QueryContainerDescriptor<DoiTuongBO>().Term(c => c.MA_DOI_TUONG, MA_TRE);
            }

            // Tìm kiem theo ten tre
            if (!string.IsNullOrEmpty(TEN_TRE))
            {
                // The name is lowered and passed through ConvertToUnSign, then matched as a phrase
                // against HO_TEN_EN, so its words must appear in order.
                string TEN_TRE_EN = TEN_TRE.ToLower().ConvertToUnSign();
                query = query && new QueryContainerDescriptor<DoiTuongBO>().MatchPhrase(c => c.Field(f => f.HO_TEN_EN).Query(TEN_TRE_EN));
            }

            // Tìm kiem theo ten nguoi than
            if (!string.IsNullOrEmpty(TEN_NGUOI_THAN))
            {
                string TEN_NGUOI_THAN_EN = TEN_NGUOI_THAN.ConvertToUnSign().ToLower();
                // One phrase match on any of the mother, father or guardian fields is enough.
                query = query && (new QueryContainerDescriptor<DoiTuongBO>().MatchPhrase(c => c.Field(f => f.TEN_ME_EN).Query(TEN_NGUOI_THAN_EN)) || new QueryContainerDescriptor<DoiTuongBO>().MatchPhrase(c => c.Field(f => f.TEN_BO_EN).Query(TEN_NGUOI_THAN_EN)) || new QueryContainerDescriptor<DoiTuongBO>().MatchPhrase(c => c.Field(f => f.TEN_NGUOI_BAO_HO_EN).Query(TEN_NGUOI_THAN_EN)));
            }

            // Tim kiem theo so dien thoai
            if (!string.IsNullOrEmpty(SO_DIEN_THOAI))
            {
                // The trimmed number must equal one of the four phone fields exactly. No partial
                // match is made.
                query = query && (new QueryContainerDescriptor<DoiTuongBO>().Term(c => c.SO_DIEN_THOAI, SO_DIEN_THOAI.Trim()) || new QueryContainerDescriptor<DoiTuongBO>().Term(c => c.DIEN_THOAI_BO, SO_DIEN_THOAI.Trim()) || new QueryContainerDescriptor<DoiTuongBO>().Term(c => c.DIEN_THOAI_ME, SO_DIEN_THOAI.Trim()) || new QueryContainerDescriptor<DoiTuongBO>().Term(c => c.DIEN_THOAI_NGUOI_BAO_HO, SO_DIEN_THOAI.Trim()));
            }
            #endregion
            #region Search Elasticsearch
            // A missing ElasticsearchUri setting makes the Uri constructor throw before any
            // request is sent.
            ConnectionSettings connectionSettings = new ConnectionSettings(new Uri(ConfigurationManager.AppSettings[CommonConstants.ElasticsearchUri]));

            // Khai báo model, index mặc định sử dụng khi search
            connectionSettings.DefaultMappingFor<DoiTuongBO>(m => m
                 .IndexName(CommonConstants.ElasticsearchIndex)
                 .TypeName(CommonConstants.ElasticsearchType));
            // A new client and connection settings are created on every call.
            ElasticClient client = new ElasticClient(connectionSettings);
            // The hits are read in pages of 1000 through a scroll until every matching document
            // is read. A hit with no birth date gets a null NGAY_SINH.
            var res = client.Search<DoiTuongBO>(s => s
                .Size(1000)
                .Scroll("1m")
                .Query(c => query)
                );
            List<DoiTuongBO> lst = ReadScroll(client, res);
            // The dates that were sent to the filters in UTC are turned back into local time
            // before formatting, so the shown date matches the local day.
            var rs = lst.Select(d => new DoiTuongNBSBO()
                {
                    DOI_TUONG_2_ID = d.DOI_TUONG_2_ID,
                    HO_TEN = d.HO_TEN,
                    MA_DOI_TUONG = d.MA_DOI_TUONG,
                    NGAY_SINH = d.NGAY_SINH.HasValue ? d.NGAY_SINH.Value.ToLocalTime().ToString("dd/MM/yyyy") : null,
                    TEN_ME = d.TEN_ME,
                    DIEN_THOAI_ME = d.DIEN_THOAI_ME,
                    DIA_CHI_DANG_KY = GetDiaChiDangKy(d)
                }).ToList();
            #endregion
            return rs;
        }
    }
}
