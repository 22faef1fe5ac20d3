/*
 * Queries DOI_TUONG_2 records in two ways. Two methods run parameterized Oracle SQL through
 * Dapper: one counts rows with IS_ACTIVE = 0 that match optional location, birth-date, code, name
 * and phone filters, and the other lists such rows born within a date range. A third method sends
 * a comparable filtered, paged search to Elasticsearch through NEST and maps the hits into
 * DoiTuongNBSBO items. It calls GetDiaChiDangKy to join the registered-address parts into one
 * string. The methods share no state, and each builds its own query and parameters per call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dapper;
using Model.TCMR;
using Business.CommonHelper;
using Business.DTO;
using Business;
using Business.CommonBusiness;
using Nest;
using System.Configuration;
using System.Linq;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;
using System.Text.RegularExpressions;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
     

        /// <summary>
        /// Counts matching rows by appending one AND clause per supplied argument to the base
        /// query. Null or non-positive ids and null or empty strings add nothing, so with no
        /// filters it counts every row with IS_ACTIVE = 0. Bind names use Oracle's colon prefix.
        /// </summary>
        public int GetTongDoiTuongByParamsRawQuery(string MA_TRE, string TEN_TRE, int? TINH_ID, int? HUYEN_ID, int? XA_ID, int? THON_ID, string NGAY_SINH_TU_NGAY, string NGAY_SINH_TOI_NGAY, string TEN_NGUOI_THAN, string SO_DIEN_THOAI)
        {
            DynamicParameters parameters = new DynamicParameters();
            StringBuilder query = new StringBuilder();
            query.Append(@"SELECT COUNT(1)
                                FROM DOI_TUONG_2 DT2
                                WHERE DT2.IS_ACTIVE       = 0 ");

            // Province, and district and commune below, match either the current or the registered
            // location column; the same value is bound under two names, one per placeholder.
            if (TINH_ID != null && TINH_ID > 0)
            {
                query.Append(" AND (DT2.TINH_ID = :pTINH_ID OR DT2.TINH_DANG_KY_ID = :pTINH_ID2) ");
                parameters.Add("pTINH_ID", TINH_ID);
                parameters.Add("pTINH_ID2", TINH_ID);
            }
            if (HUYEN_ID != null && HUYEN_ID > 0)
            {
                query.Append(" AND (DT2.HUYEN_ID = :pHUYEN_ID OR DT2.HUYEN_DANG_KY_ID = :pHUYEN_ID2) ");
                parameters.Add("pHUYEN_ID", HUYEN_ID);
                parameters.Add("pHUYEN_ID2", HUYEN_ID);
            }
            if (XA_ID != null && XA_ID > 0)
            {
                query.Append(" AND (DT2.XA_ID = :pXA_ID OR DT2.XA_DANG_KY_ID = :pXA_ID2) ");
                parameters.Add("pXA_ID", XA_ID);
                parameters.Add("pXA_ID2", XA_ID);
            }
            if (THON_ID != null && THON_ID > 0)
            {
                // Hamlet matches only THON_AP_ID, with no registered-location alternative.
                query.Append(" AND DT2.THON_AP_ID = :pTHON_AP_ID ");
                parameters.Add("pTHON_AP_ID", THON_ID);
            }
            if (!String.IsNullOrEmpty(NGAY_SINH_TU_NGAY))
            {
                // The date is parsed as DD/MM/YYYY and truncated to midnight, so the lower bound
                // includes the whole start day.
                query.Append(" AND DT2.NGAY_SINH >= TRUNC(to_date(:pNGAY_SINH_TU_NGAY, 'DD/MM/YYYY'))");
                parameters.Add("pNGAY_SINH_TU_NGAY", NGAY_SINH_TU_NGAY);
            }
            if (!String.IsNullOrEmpty(NGAY_SINH_TOI_NGAY))
            {
                // Adding one day and using < keeps the whole end day: for 31/12/2020 the bound
                // becomes NGAY_SINH < 01/01/2021 00:00.
                query.Append(" AND DT2.NGAY_SINH < TRUNC(to_date(:pNGAY_SINH_TOI_NGAY, 'DD/MM/YYYY'))  + 1");
                parameters.Add("pNGAY_SINH_TOI_NGAY", NGAY_SINH_TOI_NGAY);
            }
            if (!String.IsNullOrEmpty(MA_TRE))
            {
                // The pattern is unanchored, so any run of 15 or more digits anywhere in MA_TRE
                // selects an exact match; otherwise the code becomes a prefix search, e.g. "0123"
                // is bound as '0123%'.
                var regexItem = new Regex(@"\d{15,}");
                if (regexItem.Match(MA_TRE).Success)
                {
                    query.Append(" AND DT2.MA_DOI_TUONG = :pMA_DOI_TUONG ");
                    parameters.Add("pMA_DOI_TUONG", MA_TRE);
                }
                else
                {
                    query.Append(" AND DT2.MA_DOI_TUONG LIKE :pMA_DOI_TUONG ");
                    parameters.Add("pMA_DOI_TUONG", string.Format("{0}%", MA_TRE));
                }
            }

            // Only one name filter is used and TEN_TRE wins over TEN_NGUOI_THAN; both search
            // HO_TEN_EN. The value is lowercased, passed through ConvertToUnSign and wrapped in
            // braces, so "an" would be bound as "{an}", and INSTR looks for that braced text as a
            // substring.
            if (!String.IsNullOrEmpty(TEN_TRE))
            {
                var codau = CommonConvert.ConvertToUnSign(TEN_TRE.ToLower());
                query.Append(" AND INSTR(DT2.HO_TEN_EN,:pHO_TEN_EN) > 0");
                parameters.Add("pHO_TEN_EN", string.Format("{{{0}}}", codau));
            }
            else if (!String.IsNullOrEmpty(TEN_NGUOI_THAN))
            {
                // Here ConvertToUnSign runs before ToLower, the reverse of the TEN_TRE branch;
                // reusing the parameter name works because the branches are exclusive.
                var codau = CommonConvert.ConvertToUnSign(TEN_NGUOI_THAN).ToLower();
                query.Append(" AND INSTR(DT2.HO_TEN_EN,:pHO_TEN_EN) > 0");
                parameters.Add("pHO_TEN_EN", string.Format("{{{0}}}", codau));
            }
            if (!String.IsNullOrEmpty(SO_DIEN_THOAI))
            {
                // The trimmed phone is matched as a substring anywhere in SO_DIEN_THOAI.
                SO_DIEN_THOAI = SO_DIEN_THOAI.Trim();
                query.Append(" AND INSTR(DT2.SO_DIEN_THOAI, :pSO_DIEN_THOAI) > 0 ");
                parameters.Add("pSO_DIEN_THOAI", SO_DIEN_THOAI);
            }
            
            // QueryFirst reads the single COUNT(1) value as the result.
            return QueryFirst<int>(query.ToString(), parameters, commandType: System.Data.CommandType.Text);
        }

        /// <summary>
        /// Hàm get Danh sách đối tượng theo ngày sinh
        /// </summary>
        /// <param name="tuNgay">Từ ngày</param>
        /// <param name="denNgay">Đến ngày</param>
        /// <returns></returns>
        public List<DOI_TUONG_2> GetDsDoiTuongTheoNgaySinh(string tuNgay, string denNgay)
        {
            // BETWEEN includes both bounds. Dates are parsed as dd-mm-yyyy, a different format
            // from the count method's DD/MM/YYYY, and rows come ordered by province, district and
            // commune.
            const string query = @"
                        SELECT
                            *
                        FROM
                            doi_tuong_2
                        WHERE
                            is_active = 0
                            and ngay_sinh between to_date(:tuNgay, 'dd-mm-yyyy') and to_date(:denNgay, 'dd-mm-yyyy')
                        order by 
                            tinh_id, huyen_id, xa_id
                        ";
            var param = new DynamicParameters();
            // nameof yields "tuNgay" and "denNgay", which must match the :tuNgay and :denNgay
            // placeholders.
            param.Add(nameof(tuNgay), tuNgay);
            param.Add(nameof(denNgay), denNgay);
            
            return Query<DOI_TUONG_2>(query, param).ToList();
        }
        /// <summary>
        /// Searches Elasticsearch with filters similar to GetTongDoiTuongByParamsRawQuery and
        /// returns one page of results together with the total hit count.
        /// </summary>
        public PagedList<DoiTuongNBSBO> TimKiemDoiTuongNhapBoSungElastic(string MA_TRE, string TEN_TRE, int? TINH_ID, int? HUYEN_ID, int? XA_ID, int? THON_ID, string NGAY_SINH_TU_NGAY, string NGAY_SINH_TOI_NGAY, string TEN_NGUOI_THAN, string SO_DIEN_THOAI, int PAGE_NUMBER, int PAGE_SIZE)
        {
            // The index name comes from app settings; if the key is missing, calling ToString on
            // null throws NullReferenceException.
            var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
            
            // Each unary + turns a NEST query into a non-scoring filter, and && joins them into
            // one bool query. A term with a null value, a query_string with empty text and a null
            // operand are all conditionless, so NEST omits them and unspecified filters drop out.
            // TEN_NGUOI_THAN takes precedence over TEN_TRE here. Date bounds are inclusive, and
            // DateTime.Parse throws on unparsable text. From skips (PAGE_NUMBER -
            // ELASTICSEARCH_PAGE_START_VALUE) * PAGE_SIZE hits; with a start value of 1, page 3 of
            // size 20 starts at hit 40.
            var searchResponse = GetElasticClient()
                .Search<DoiTuongBO>(s => s
                .Index(defaultIndex)                
                .Query(x =>
                    (+x.Bool(z => z.Filter(
                            b => b.Term(t =>
                            t.IS_ACTIVE, 0)
                            )))
                    && (+x.Bool(y =>
            y
                        .Filter(
                   p => (TINH_ID.HasValue ? p.Term(t => t.TINH_ID, TINH_ID) : p.Term(t => t.TINH_ID, TINH_ID)),
                   p => (HUYEN_ID.HasValue ? p.Term(t => t.HUYEN_ID, HUYEN_ID) : p.Term(t => t.HUYEN_ID, HUYEN_ID)),
                   p => (XA_ID.HasValue ? p.Term(t => t.XA_ID, XA_ID) : p.Term(t => t.XA_ID, XA_ID)),
                   p => p.Term(t => t.THON_AP_ID, THON_ID)

                        )))
                        && (!string.IsNullOrEmpty(MA_TRE) ?
                        +x.Bool(y => y.Must(s => s.QueryString(m => m.Query(string.Format("{0}", MA_TRE)).Fields(o => o.Field(p => p.MA_DOI_TUONG)))))
                        : +x.Bool(y => y.Must(s => s.QueryString(m => m.Query(string.Format("{0}", MA_TRE)).Fields(o => o.Field(p => p.MA_DOI_TUONG))))))
                        
                     && (!string.IsNullOrEmpty(TEN_NGUOI_THAN) ?
                     +x.Bool(y => y.Must(s => s.QueryString(m => m.Query(string.Format("{0}", TEN_NGUOI_THAN)).Fields(o => o.Field(p => p.HO_TEN_EN)))))
                     : (!string.IsNullOrEmpty(TEN_TRE) ?
                     +x.Bool(y => y.Must(s => s.QueryString(m => m.Query(string.Format("{0}", TEN_TRE)).Fields(o => o.Field(p => p.HO_TEN_EN)))))
                     : +x.Bool(y => y.Must(s => s.QueryString(m => m.Query(string.Format("{0}", TEN_NGUOI_THAN)).Fields(o => o.Field(p => p.HO_TEN_EN)))))))
                     
                    
                      && (!string.IsNullOrEmpty(NGAY_SINH_TU_NGAY) && !string.IsNullOrEmpty(NGAY_SINH_TOI_NGAY) ?
                     +x.Bool(y => y.Filter(s => s.DateRange(r => r
                                      .Field(f => f.NGAY_SINH_DT)
                                      .GreaterThanOrEquals(DateTime.Parse(NGAY_SINH_TU_NGAY))
                                      .LessThanOrEquals(DateTime.Parse(NGAY_SINH_TOI_NGAY))
                                      .Format("dd/MM/yyyy"))))
                     : (!string.IsNullOrEmpty(NGAY_SINH_TU_NGAY) ?
                     +x.Bool(y => y.Filter(s => s.DateRange(r => r
                                      .Field(f => f.NGAY_SINH_DT)
                                      .GreaterThanOrEquals(DateTime.Parse(NGAY_SINH_TU_NGAY))
                                      .Format("dd/MM/yyyy"))))
                     : (!string.IsNullOrEmpty(NGAY_SINH_TOI_NGAY) ? +x.Bool(y => y.Filter(s => s.DateRange(r => r
                                      .Field(f => f.NGAY_SINH_DT)
                                      .LessThanOrEquals(DateTime.Parse(NGAY_SINH_TOI_NGAY))
                                      .Format("dd/MM/yyyy")))) : null))
                     )

                     && (!string.IsNullOrEmpty(SO_DIEN_THOAI) ?
                    +x.Bool(y => y.Filter(s => s.Wildcard(z => z.SO_DIEN_THOAI, SO_DIEN_THOAI.ToLower().Trim())))
                    : null)
                     && +x.Bool(y => y.Filter(s => s.QueryString(m => m.Query(string.Format("({0}) OR ({1})", defaultIndex, "")))))
                 )
                .From((PAGE_NUMBER - Constant.ELASTICSEARCH_PAGE_START_VALUE) * PAGE_SIZE)
                .Size(PAGE_SIZE)
                );

            // Documents holds only the hits of the requested page.
            var listDoiTuong = searchResponse.Documents;

            // TotalItem is the full match count cast to int, not the page length. The registered
            // address is built only when at least one of its five parts is non-blank; string
            // concatenation treats nulls as empty, so a row with all parts null gets null rather
            // than an empty string.
            return new PagedList<DoiTuongNBSBO>()
            {
                TotalItem = (int)searchResponse.Total,
                PageNumber = PAGE_NUMBER,
                PageSize = PAGE_SIZE,
                DataList = listDoiTuong.Select(x => new DoiTuongNBSBO
                {
                    ID = (decimal)x.ID,
                    MA_DOI_TUONG = x.MA_DOI_TUONG,
                    HO_TEN = x.HO_TEN,
                    HO_TEN_KHONG_DAU = x.HO_TEN_KHONG_DAU,
                    NGAY_SINH = x.NGAY_SINH_DT,
                    NGAY_SINH_KHONG_DAY_DU = x.NGAY_SINH_KHONG_DAY_DU,
                    GIOI_TINH = x.GIOI_TINH,
                    DIA_CHI_DANG_KY = !string.IsNullOrWhiteSpace(x.DIA_CHI_DANG_KY + x.TEN_THON_AP_DANG_KY + x.TEN_XA_DANG_KY + x.TEN_HUYEN_DANG_KY + x.TEN_TINH_DANG_KY) ? GetDiaChiDangKy(x) : null,
                    SO_DIEN_THOAI = x.SO_DIEN_THOAI,
                    TEN_NGUOI_THAN = x.TEN_NGUOI_THAN,
                    CMND_SO = x.CMND_SO,
                    CMND_NGAY_CAP = x.CMND_NGAY_CAP,
                    CMND_NOI_CAP = x.CMND_NOI_CAP,
                    MA_QUOC_TICH = x.MA_QUOC_TICH,
                    TEN_DAN_TOC = x.TEN_DAN_TOC,
                    MA_QUOC_GIA = x.MA_QUOC_GIA,
                    MA_DAN_TOC_BYT = x.MA_DAN_TOC_BYT,
                    MA_DAN_TOC = x.MA_DAN_TOC,
                    MA_QUOC_TICH_BYT = x.MA_QUOC_TICH_BYT
                }).ToList()
            };
        }
        /// <summary>
        /// Joins the non-blank registered-address parts in the order DIA_CHI_DANG_KY,
        /// TEN_THON_AP_DANG_KY, TEN_XA_DANG_KY, TEN_HUYEN_DANG_KY, TEN_TINH_DANG_KY, each followed
        /// by ", ".
        /// </summary>
        private string GetDiaChiDangKy(DoiTuongBO doiTuongBO)
        {
            StringBuilder diaChi = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(doiTuongBO.DIA_CHI_DANG_KY))
            {
                diaChi.Append(doiTuongBO.DIA_CHI_DANG_KY);
                diaChi.Append(", ");
            }
            if (!string.IsNullOrWhiteSpace(doiTuongBO.TEN_THON_AP_DANG_KY))
            {
                diaChi.Append(doiTuongBO.TEN_THON_AP_DANG_KY);
                diaChi.Append(", ");
            }
            if (!string.IsNullOrWhiteSpace(doiTuongBO.TEN_XA_DANG_KY))
            {
                diaChi.Append(doiTuongBO.TEN_XA_DANG_KY);
                diaChi.Append(", ");
            }
            if (!string.IsNullOrWhiteSpace(doiTuongBO.TEN_HUYEN_DANG_KY))
            {
                diaChi.Append(doiTuongBO.TEN_HUYEN_DANG_KY);
                diaChi.Append(", ");
            }
            if (!string.IsNullOrWhiteSpace(doiTuongBO.TEN_TINH_DANG_KY))
            {
                diaChi.Append(doiTuongBO.TEN_TINH_DANG_KY);
                diaChi.Append(", ");
            }
            // Trim removes the final space and TrimEnd then removes the final comma; the order
            // matters because the comma is not last until the space is gone. For example, "12 A",
            // "X" and "Z" as the only non-blank parts give "12 A, X, Z".
            return diaChi.ToString().Trim().TrimEnd(',');
        }
    }
}
