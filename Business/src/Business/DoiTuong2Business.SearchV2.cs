/*
 * Looks up people for a search form, either in an Elasticsearch index or through an external
 * registration API, and wraps the hits in a ServiceResult. Search_V2 is the entry point. It fills
 * in defaults and decides from the birth year whether the person counts as an adult, writing both
 * back into the caller's searchBO, which the fetch methods then read. GetFromElasticsearch runs a
 * strict query first, then a chain of looser fallback queries, each only when the one before
 * returned no hits, and scrolls through every page of the last query run. GetFromHCMApi posts the
 * search fields as JSON and maps each returned record onto the same DoiTuongCovidBO shape.
 */
using Business;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongCovidBO = Business.CommonBusiness.Elasticsearch.DoiTuongCovidBO;
using DAL;
using Elasticsearch.Net;
using Model;
using Newtonsoft.Json;
using Nest;
using Nest.JsonNetSerializer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    { 

        /// <summary>
        /// Returns a ServiceResult whose Data holds the matched records and two timestamps, or
        /// IsError with a message if fetching throws. searchBO is changed in place: its name,
        /// gender and LaNguoiLon fields are set here before either fetch method sees them.
        /// </summary>
        public ServiceResult Search_V2(SearchDoiTuongBO searchBO)
        {
            if (searchBO.HOTEN_BAMSINH == null)
                searchBO.HOTEN_BAMSINH = "";
            ServiceResult result = new ServiceResult();

            // A missing gender becomes 0. The Elasticsearch passes turn this into the text "0", so
            // a search without a gender still filters on gender value 0.
            if (!searchBO.GioiTinh.HasValue)
                searchBO.GioiTinh = 0;

            // Nếu dưới 14 tuổi thì phải nhập theo HCM
            if (!string.IsNullOrEmpty(searchBO.NgaySinh))
            {
                // Only the first four characters, the year, are read, matching the yyyyMMdd form
                // the fetch methods parse. Age is a plain difference of calendar years. Someone
                // born 13 calendar years before the current year gives 13 < 14, so they count as a
                // child. Someone born 14 years before counts as an adult even if their birthday
                // this year hasn't come yet.
                int namSinh = Int32.Parse(searchBO.NgaySinh.Substring(0, 4));
                if ((DateTime.Today.Year - namSinh) < 14)
                {
                    searchBO.LaNguoiLon = false;
                }
                else
                {
                    searchBO.LaNguoiLon = true;
                }
            }
            else
            {
                // With no birth date the person is treated as a child, so HCM-sourced searches go
                // to Elasticsearch rather than to the API.
                searchBO.LaNguoiLon = false;
            }

            List<DoiTuongCovidBO> res = new List<DoiTuongCovidBO>();
            // This default is overwritten right after whichever fetch returns. ThoiGianVao
            // therefore records when the fetch finished, and ThoiGianRa is taken a moment later
            // when the result is built.
            DateTime ngayVao = DateTime.Now;
            try
            {
                // Routing rule: when the source code is "HCM", children are searched in
                // Elasticsearch and adults through the HCM API. For any other source code, every
                // search goes to Elasticsearch.
                if (WebConfigurationUtil.EHEALTH_SOURCE_CODE == "HCM")
                {
                    if (searchBO.LaNguoiLon == false)
                    {
                        res = GetFromElasticsearch(searchBO);
                        ngayVao = DateTime.Now;
                    }
                    else
                    {
                        res = GetFromHCMApi(searchBO);
                        ngayVao = DateTime.Now;
                    }

                    
                }
                else
                {
                    res = GetFromElasticsearch(searchBO);
                    ngayVao = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                // Any exception from either fetch path is turned into an error result: a fixed
                // message prefix followed by the exception text, with no Data set.
                result.Message = "Rất tiếc, chương trình đã phát sinh lỗi. " + ex.Message;
                result.IsError = true;
                return result;
            }

            // Data is an anonymous object, so callers see it only through its serialized property
            // names Service, ThoiGianVao and ThoiGianRa. Both times use DateTime.ToString() with
            // the current culture.
            result.Data = new
            {
                Service = res,
                ThoiGianVao = ngayVao.ToString(),
                ThoiGianRa = DateTime.Now.ToString()
            };

            return result;
        }


        /// <summary>
        /// Queries the external registration service and converts its records. It returns an empty
        /// list, with no request made, unless the EHEALTH_FLAG setting equals "search2".
        /// </summary>
        public List<DoiTuongCovidBO> GetFromHCMApi(SearchDoiTuongBO searchBO)
        {
            List<DoiTuongCovidBO> result = new List<DoiTuongCovidBO>();

            if (WebConfigurationUtil.EHEALTH_FLAG != "search2")
            {                
                return result;
            }

            // The endpoint path is appended directly to EHEALTH_APIURL, so that setting must end
            // with a slash for the URL to be well formed.
            string hcmUrl = WebConfigurationUtil.EHEALTH_APIURL + "khaibaoyte/api/dangky/hosokhaibaoyte";

            DateTime? dateTimeNgaySinh = null;
            if (searchBO.NgaySinh != null && searchBO.NgaySinh != "")
            {
                dateTimeNgaySinh = DateTimeUtil.FromStringToDateTime(searchBO.NgaySinh, "yyyyMMdd");
            }

            // Only the birth year is sent, not the full date, together with gender, phone,
            // insurance card and identifier as taken from the search object.
            HCMModel.OBRITIX.HS_THONGTINNGUOIKB_SEARCH param = new HCMModel.OBRITIX.HS_THONGTINNGUOIKB_SEARCH();
            param.GioiTinh = searchBO.GioiTinh;
            param.NamSinh = dateTimeNgaySinh.Value.Year;
            param.SdtHanhChinh = searchBO.SoDienThoai;
            param.TheBHYT = searchBO.theBHYT;
            param.MaDinhDanh = searchBO.MaDinhDanh;

            string strContent = JsonConvert.SerializeObject(param);
            string strResult = NetCommon.PostJsonData(hcmUrl, strContent);

            // The reply is expected to carry its records in the @object list. A null or empty list
            // yields an empty result rather than an error.
            HCMModel.HS_RESPONSE_OBRITIX_OBJ response = JsonConvert.DeserializeObject<HCMModel.HS_RESPONSE_OBRITIX_OBJ>(strResult);

            if (response.@object == null || response.@object.Count <= 0)
                return result;

            foreach (var item in response.@object)
            {
                DoiTuongCovidBO tmp = new DoiTuongCovidBO();

                tmp.HO_TEN = item.HOTENNGUOIKHAISINHTOKHAI;
                tmp.GIOI_TINH = item.GIOITINH;
                tmp.SO_DIEN_THOAI = item.SOTIENHTKTRONGNUOC;

                tmp.DOI_TUONG_CHE_DOS = item.DOITUONGCHEDO;

                tmp.DIA_CHI = item.DIACHIHTKTRONGNUOC;

                // The location IDs are copied from the search request, not from the returned
                // record, so every mapped record carries the region, province, district, commune
                // and hamlet the user searched by.
                tmp.VUNG_MIEN_DANG_KY_ID = searchBO.VungMienId;
                tmp.TINH_DANG_KY_ID = searchBO.TinhId;
                tmp.HUYEN_DANG_KY_ID = searchBO.HuyenId;
                tmp.XA_DANG_KY_ID = searchBO.XaId;
                tmp.THON_AP_DANG_KY_ID = searchBO.ThonApId;

                // The birth date is assembled from the record's separate day, month and year parts
                // in day/month/year order.
                tmp.NGAY_SINH = item.NGAYSINHCON + '/' + item.THANGSINHCON + '/' + item.NAMSINHCON;
                // The declaration time arrives as text and is parsed with the pattern "yyyyMMdd
                // HH:mm:ss".
                tmp.THOI_GIAN_KHAI_BAO = DateTimeUtil.FromStringToDateTime(item.NGAY_CAP, "yyyyMMdd HH:mm:ss");
                tmp.THE_BHYT = item.THE_BHYT;
                tmp.MA_DINH_DANH = item.MA_DINH_DANH;

                result.Add(tmp);
            }
            

            return result;
        }

        /// <summary>
        /// Builds a new client on each call, runs up to seven queries against the "doituong2"
        /// index, and keeps the documents from the last query run. Every query pins LA_NGUOI_LON.
        /// Passes 3 and 4 search adult records and passes 5 to 7 search child records, whatever
        /// LaNguoiLon says.
        /// </summary>
        public List<DoiTuongCovidBO> GetFromElasticsearch(SearchDoiTuongBO searchBO)
        {
            var uri = new Uri(WebConfigurationUtil.ES_HOST);
            const string DefaultIndex = "doituong2";

            // The serializer caps nesting at 40 levels and skips reference loops. The
            // DoiTuongCovidBO mapping fixes both the index name and the document type
            // "TYPE_DTKB_V2" used for every request below.
            var settings = new ConnectionSettings(uri)
                       .SetJsonSerializerSettingsModifier((s) =>
                       {
                           s.MaxDepth = 40;
                           s.ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore;
                       })
                        .DefaultIndex(DefaultIndex)
                        .DefaultMappingFor<DoiTuongCovidBO>(m =>
                        m.IndexName(DefaultIndex)
                        .TypeName("TYPE_DTKB_V2")

                        );

            // Use MemoryStream/Fiddler to snoop on the traffic
            settings.DisableDirectStreaming();

            var client = new ElasticClient(settings);



            // First, strictest pass. Clauses are combined with &&, which NEST turns into a bool
            // query where every clause must match. Scroll("3m") asks Elasticsearch to keep a
            // scroll context alive for three minutes, so later pages can be fetched by the loop at
            // the end.
            var response = client.Search<DoiTuongCovidBO>(s => s.Query(q =>
                        {
                            // MatchAll plus a match on LA_NGUOI_LON using the bool's text form
                            // ("True" or "False") restricts hits to adult or child records
                            // according to the age decision made in Search_V2.
                            var query = q.MatchAll() && q.
                                        Match(m => m
                                            .Field(f => f.LA_NGUOI_LON)
                                            .Query(searchBO.LaNguoiLon.ToString())
                                        );
                            if (searchBO.LaNguoiLon == true)
                            {
                                // Each location level matches if the ID equals either the record's
                                // own field or its registration field. A value whose text form is
                                // empty or blank adds no clause.
                                if (!string.IsNullOrWhiteSpace(searchBO.VungMienId.ToString()))
                                    query = query && (q.Term(t => t.Field(f => f.VUNG_MIEN_ID).Value(searchBO.VungMienId))
                                        || q.Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VungMienId)));

                                if (!string.IsNullOrWhiteSpace(searchBO.TinhId.ToString()))
                                    query = query && (q.Term(t => t.Field(f => f.TINH_ID).Value(searchBO.TinhId))
                                        || q.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TinhId)));

                                if (!string.IsNullOrWhiteSpace(searchBO.HuyenId.ToString()))
                                    query = query && (q.Term(t => t.Field(f => f.HUYEN_ID).Value(searchBO.HuyenId))
                                        || q.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HuyenId)));

                                if (!string.IsNullOrWhiteSpace(searchBO.XaId.ToString()))
                                    query = query && (q.Term(t => t.Field(f => f.XA_ID).Value(searchBO.XaId))
                                        || q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XaId)));

                                if (!string.IsNullOrWhiteSpace(searchBO.ThonApId.ToString()))
                                    query = query && (q.Term(t => t.Field(f => f.THON_AP_ID).Value(searchBO.ThonApId))
                                        || q.Term(t => t.Field(f => f.THON_AP_DANG_KY_ID).Value(searchBO.ThonApId)));
                            }
                            else
                            {
                                // The child branch applies the same location filters as the adult
                                // branch; the two branches differ only in the identity clauses
                                // that follow.
                                if (!string.IsNullOrWhiteSpace(searchBO.VungMienId.ToString()))
                                    query = query && (q.Term(t => t.Field(f => f.VUNG_MIEN_ID).Value(searchBO.VungMienId))
                                        || q.Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VungMienId)));

                                if (!string.IsNullOrWhiteSpace(searchBO.TinhId.ToString()))
                                    query = query && (q.Term(t => t.Field(f => f.TINH_ID).Value(searchBO.TinhId))
                                        || q.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TinhId)));

                                if (!string.IsNullOrWhiteSpace(searchBO.HuyenId.ToString()))
                                    query = query && (q.Term(t => t.Field(f => f.HUYEN_ID).Value(searchBO.HuyenId))
                                        || q.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HuyenId)));

                                if (!string.IsNullOrWhiteSpace(searchBO.XaId.ToString()))
                                    query = query && (q.Term(t => t.Field(f => f.XA_ID).Value(searchBO.XaId))
                                        || q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XaId)));

                                if (!string.IsNullOrWhiteSpace(searchBO.ThonApId.ToString()))
                                    query = query && (q.Term(t => t.Field(f => f.THON_AP_ID).Value(searchBO.ThonApId))
                                        || q.Term(t => t.Field(f => f.THON_AP_DANG_KY_ID).Value(searchBO.ThonApId)));
                            }

                            if (searchBO.LaNguoiLon == true)
                            {
                                // Name, phone and insurance card are exact term matches on the
                                // trimmed input. The name and card use the keyword subfield, so
                                // case and spacing must match the stored value exactly.
                                if (searchBO.TenDoiTuong != null && searchBO.TenDoiTuong.Trim() != "")
                                    query = query && q.Term(f => f.HO_TEN.Suffix("keyword"), searchBO.TenDoiTuong.Trim());

                                if (searchBO.SoDienThoai != null && searchBO.SoDienThoai.Trim() != "")
                                    query = query && q.Term(m => m
                                        .Field(f => f.SO_DIEN_THOAI)
                                        .Value(searchBO.SoDienThoai.Trim())
                                    );

                                // An insurance card value of "DN" is treated as no card and adds
                                // no clause, here and in the fourth pass.
                                if (searchBO.theBHYT != null && searchBO.theBHYT.Trim() != "" && searchBO.theBHYT.Trim() != "DN")
                                    query = query && q.Term(f => f.THE_BHYT.Suffix("keyword"), searchBO.theBHYT.Trim());
                                
                                if(searchBO.MaDinhDanh != null && searchBO.MaDinhDanh.Trim() != "")
                                    query = query && q.Term(f => f.MA_DINH_DANH, searchBO.MaDinhDanh.Trim());

                                return query;
                            } else
                            {
                                

                                if (searchBO.MaDinhDanh != null && searchBO.MaDinhDanh.Trim() != "")
                                    query = query && q.Term(f => f.MA_DINH_DANH, searchBO.MaDinhDanh.Trim());
                                // The birth date arrives as yyyyMMdd and is reformatted to
                                // dd/MM/yyyy before being matched against NGAY_SINH, which implies
                                // the index stores it in that form.
                                if (searchBO.NgaySinh != null && searchBO.NgaySinh.Trim() != "")
                                {
                                    var ngaySinhStr = DateTimeUtil.FromStringToDateTime(searchBO.NgaySinh, "yyyyMMdd").ToStringWithFormat("dd/MM/yyyy");
                                    query = query && q.Match(m => m
                                        .Field(f => f.NGAY_SINH)
                                        .Query(ngaySinhStr)
                                    );
                                }


                                // Unlike the fallback passes, this gender term targets the
                                // GIOI_TINH field itself rather than its keyword subfield.
                                if (searchBO.GioiTinh != null)
                                    query = query && q.Term(f => f.GIOI_TINH, searchBO.GioiTinh.ToString().Trim());

                                return query;
                            }
                        }
                        )
                      .Index(DefaultIndex)                      
                      .Scroll("3m")
                  );

            // Second pass, reached only when the first found nothing. It drops the location,
            // phone, card and identifier filters and keeps just the adult flag, gender and exact
            // name.
            if (response.Hits.Count == 0 && searchBO.LaNguoiLon == true && !string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
            {
                // Second pass, for adult searches with a name: gender plus exact name.
                response = client.Search<DoiTuongCovidBO>(s => s.Query(q =>
                {
                    var query = q.MatchAll() && q.
                                Match(m => m
                                    .Field(f => f.LA_NGUOI_LON)
                                    .Query(true.ToString())
                                );


                    // Search_V2 has already set a missing gender to 0, so when called from there
                    // this clause is always present, with value "0".
                    if (!string.IsNullOrWhiteSpace(searchBO.GioiTinh.ToString()))
                        query = query && q
                            .Term(f => f.GIOI_TINH.Suffix("keyword"), searchBO.GioiTinh.ToString().Trim());

                    if (!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
                        query = query && q
    .Term(f => f.HO_TEN.Suffix("keyword"), searchBO.TenDoiTuong.Trim());

                    return query;

                }
                )
              .Index(DefaultIndex)
              .Scroll("3m")
          );
            }

            // Third pass, adult records by phone number alone. It runs when every earlier pass
            // found nothing, even for a child search, because it does not check LaNguoiLon.
            if (response.Hits.Count == 0 && !string.IsNullOrWhiteSpace(searchBO.SoDienThoai))
            {
                response = client.Search<DoiTuongCovidBO>(s => s.Query(q =>
                {
                    var query = q.MatchAll() && q.
                                Match(m => m
                                    .Field(f => f.LA_NGUOI_LON)
                                    .Query(true.ToString())
                                );


                    // This is an analysed match, not the exact term used in the first pass, so a
                    // stored number may still be found when only its tokens line up.
                    if (!string.IsNullOrWhiteSpace(searchBO.SoDienThoai))
                        query = query
                            && q.Match(m => m
                                    .Field(f => f.SO_DIEN_THOAI)
                                    .Query(searchBO.SoDienThoai.Trim())
                                );

                    return query;

                }
                )
              .Index(DefaultIndex)
              .Scroll("3m")
          );
            }

            // Fourth pass, adult records by insurance card alone, again as an analysed match and
            // regardless of LaNguoiLon.
            if (response.Hits.Count == 0 && !string.IsNullOrWhiteSpace(searchBO.theBHYT) && searchBO.theBHYT.Trim() != "DN")
            {
                response = client.Search<DoiTuongCovidBO>(s => s.Query(q =>
                {
                    var query = q.MatchAll() && q.
                                Match(m => m
                                    .Field(f => f.LA_NGUOI_LON)
                                    .Query(true.ToString())
                                );


                    if (!string.IsNullOrWhiteSpace(searchBO.theBHYT)
                        && searchBO.theBHYT.Trim() != "DN")
                        query = query
                            && q.Match(m => m
                                    .Field(f => f.THE_BHYT)
                                    .Query(searchBO.theBHYT.Trim())
                                );

                    return query;

                }
                )
              .Index(DefaultIndex)
              .Scroll("3m")
          );
            }
            // Fifth pass, child records, taken when a birth date or identifier was given. It
            // combines birth date, gender and identifier, each added only if present, except that
            // gender is present whenever Search_V2 has filled it in.
            if (response.Hits.Count == 0 && (!string.IsNullOrWhiteSpace(searchBO.NgaySinh) || !string.IsNullOrWhiteSpace(searchBO.MaDinhDanh)))
            {
                response = client.Search<DoiTuongCovidBO>(s => s.Query(q =>
                {
                    var query = q.MatchAll() && q.
                                Match(m => m
                                    .Field(f => f.LA_NGUOI_LON)
                                    .Query(false.ToString())
                                );
                    DateTime? ngaySinh = null;
                    if (searchBO.NgaySinh != null && searchBO.NgaySinh.Trim() != "")
                    {
                        ngaySinh = DateTimeUtil.FromStringToDateTime(searchBO.NgaySinh, "yyyyMMdd");
                        var ngaySinhStr = ngaySinh.Value.ToStringWithFormat("dd/MM/yyyy");

                        query = query
                            && q.Match(m => m
                                    .Field(f => f.NGAY_SINH)
                                    .Query(ngaySinhStr)
                                );
                    }



                    if (!string.IsNullOrWhiteSpace(searchBO.GioiTinh.ToString()))
                        query = query && q
                            .Term(f => f.GIOI_TINH.Suffix("keyword"), searchBO.GioiTinh.ToString().Trim());

                    if (!string.IsNullOrWhiteSpace(searchBO.MaDinhDanh))
                        query = query && q.Term(f => f.MA_DINH_DANH, searchBO.MaDinhDanh.Trim());


                    return query;

                }
                )
              .Index(DefaultIndex)
              .Scroll("3m")
          );
            }

            if (response.Hits.Count == 0 && !string.IsNullOrWhiteSpace(searchBO.NgaySinh))
            {
                // Sixth pass, for non-adults: gender and birth date together.
                response = client.Search<DoiTuongCovidBO>(s => s.Query(q =>
                {
                    var query = q.MatchAll() && q.
                                Match(m => m
                                    .Field(f => f.LA_NGUOI_LON)
                                    .Query(false.ToString())
                                );
                    // The birth date is converted the same way as in the first pass: yyyyMMdd in,
                    // dd/MM/yyyy matched.
                    query = query && q.Match(m => m
                                    .Field(f => f.NGAY_SINH)
                                    .Query(DateTimeUtil.FromStringToDateTime(searchBO.NgaySinh, "yyyyMMdd").ToStringWithFormat("dd/MM/yyyy"))
                                );


                    if (!string.IsNullOrWhiteSpace(searchBO.GioiTinh.ToString()))
                        query = query && q
                            .Term(f => f.GIOI_TINH.Suffix("keyword"), searchBO.GioiTinh.ToString().Trim());

                    return query;

                }
                )
              .Index(DefaultIndex)
              .Scroll("3m")
          );
            }

            if (response.Hits.Count == 0 && !string.IsNullOrWhiteSpace(searchBO.NgaySinh))
            {
                // Last pass, for non-adults: birth date alone. It runs only when the earlier
                // passes found nothing.
                response = client.Search<DoiTuongCovidBO>(s => s.Query(q =>
                {
                    var query = q.MatchAll() && q.
                                Match(m => m
                                    .Field(f => f.LA_NGUOI_LON)
                                    .Query(false.ToString())
                                );

                    DateTime? ngaySinh = null;
                    if (searchBO.NgaySinh != null && searchBO.NgaySinh.Trim() != "")
                    {
                        ngaySinh = DateTimeUtil.FromStringToDateTime(searchBO.NgaySinh, "yyyyMMdd");
                        var ngaySinhStr = ngaySinh.Value.ToStringWithFormat("dd/MM/yyyy");

                        query = query
                            && q.Match(m => m
                                    .Field(f => f.NGAY_SINH)
                                    .Query(ngaySinhStr)
                                );
                    }
                    return query;

                }
                )
              .Index(DefaultIndex)
              .Scroll("3m")
          );
            }


            // Only the documents of the last query run are used. If it returned none, an empty
            // list is returned and the scroll loop is skipped.
            var listed = response.Documents.ToList();
            if (listed.Count == 0)
                return new List<DoiTuongCovidBO>();

            // Each document's NGAY_SINH is replaced by what its ngaySinhString() returns, both for
            // this first page and for every scrolled page below.
            foreach (var half in listed)
            {
                half.NGAY_SINH = half.ngaySinhString();
            }

            // No page size is set, so Elasticsearch's default applies to the first page. The loop
            // follows the scroll id page by page, renewing the three-minute keep-alive each time,
            // and stops at the first empty page.
            var scrollid = response.ScrollId;
            while (scrollid != null)
            {
                var results = client.Scroll<DoiTuongCovidBO>("3m", scrollid);
                if (results.Documents.Any())
                {
                    foreach (var doc in results.Documents)
                    {
                        doc.NGAY_SINH = doc.ngaySinhString();   
                        listed.Add(doc);
                    }
                    scrollid = results.ScrollId;
                }
                else
                {
                    scrollid = null;
                }
            };

            // The combined list is returned in reverse of fetch order. For example, pages [a, b]
            // then [c] give [c, b, a].
            listed.Reverse();
            return listed;


        }
    } // End Class   
}
