/*
 * Looks up records in the DOI_TUONG_2_COVID table or in an Elasticsearch index, and returns them
 * as a PagedList of DOI_TUONG_2_COVID. The Oracle search adds one AND clause and its bound
 * parameter for each filter set in the search object. It pages the filtered rows by ROWNUM, then
 * runs a second query with the same filters only to count every match. The Elasticsearch search
 * reads a fixed set of source fields from the index named in the app settings. The two methods
 * share no state, and each copies its rows field by field into new DOI_TUONG_2_COVID objects.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongCovidBO = Business.CommonBusiness.Elasticsearch.DoiTuongCovidBO;
using Business.CommonHelper;
using Business.DTO;
using Dapper;
using log4net;
using Model.TCMR;
using Nest;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        #region ORACLE
        /// <summary>
        /// Returns one page of active rows (IS_ACTIVE = 0) that match every filter set in searchBO,
        /// with TotalItem holding the count of all matches, not just this page.
        /// </summary>
        public PagedList<DOI_TUONG_2_COVID> TimKiemDoiTuongCovidOracleNangCao(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            // Page bounds are 1-based and inclusive. Page 3 of size 20 gives startIndex 41 and
            // endIndex 60. A PageNumber of 0 or less gives an endIndex of 0 or below, which ROW_NO
            // never reaches, so the page comes back empty.
            var startIndex = (searchBO.PageNumber - 1) * searchBO.PageSize + 1;
            var endIndex = searchBO.PageNumber * searchBO.PageSize;

            try
            {
                var sqlParams = new DynamicParameters();
                // ROWNUM is taken in the inner query after its WHERE filters, so ROW_NO counts
                // only matching rows. Paging must test the aliased ROW_NO in the outer query,
                // because a condition such as ROWNUM >= 41 in the inner WHERE is never true in
                // Oracle.
                var strSql = $@" select * from 
                                        ( SELECT a.*, rownum AS ROW_NO FROM DOI_TUONG_2_COVID a WHERE  a.IS_ACTIVE = 0
                                       ";

                //Tìm kiếm theo mã cơ sở duyệt
                if (!string.IsNullOrEmpty(searchBO.maCoSoDuyet))
                {
                    // Each filter adds its clause and its parameter together, and the parameter
                    // name must match the :name placeholder. If it does not, the query fails and
                    // the catch below returns an empty page.
                    strSql += $@" AND a.MA_COSO_DUYET =:MA_COSO_DUYET ";
                    sqlParams.Add("MA_COSO_DUYET", searchBO.maCoSoDuyet);
                }

                // A GioiTinh of -1 is handled like null and adds no filter.
                if (searchBO.GioiTinh != null && (int?)searchBO.GioiTinh != -1)
                {
                    strSql += $@" AND a.GIOI_TINH =:GIOI_TINH ";
                    sqlParams.Add("GIOI_TINH", searchBO.GioiTinh);
                }

                if (!string.IsNullOrWhiteSpace(searchBO.MaDoiTuong))
                {
                    strSql += $" AND a.MA_DOI_TUONG =:MA_DOI_TUONG ";
                    sqlParams.Add("MA_DOI_TUONG", searchBO.MaDoiTuong);
                }

                if (!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
                {
                    // The name must match exactly, not by prefix or pattern.
                    strSql += $" AND a.HO_TEN =:HO_TEN ";
                    sqlParams.Add("HO_TEN", searchBO.TenDoiTuong);
                }

                if (searchBO.DanTocId != null)
                {
                    strSql += $" AND a.DAN_TOC_ID =:DAN_TOC_ID ";
                    sqlParams.Add("DAN_TOC_ID", searchBO.DanTocId);
                }

                if (!string.IsNullOrWhiteSpace(searchBO.MaDinhDanh))
                {
                    strSql += $" AND a.MA_DINH_DANH =:MA_DINH_DANH ";
                    sqlParams.Add("MA_DINH_DANH", searchBO.MaDinhDanh);
                }

                if (!string.IsNullOrWhiteSpace(searchBO.SoDienThoai))
                {
                    strSql += $" AND a.SO_DIEN_THOAI =:SO_DIEN_THOAI ";
                    sqlParams.Add("SO_DIEN_THOAI", searchBO.SoDienThoai);
                }

                if (searchBO.NgaySinhTu != null)
                {
                    // The lower birth-date bound is inclusive, and its value is turned into a date
                    // by to_date with the dd/MM/yyyy pattern.
                    strSql += $" AND a.NGAY_SINH >= to_date(:NGAY_SINH_TU, 'dd/MM/yyyy') ";
                    sqlParams.Add("NGAY_SINH_TU", searchBO.NgaySinhTu);
                }

                if (searchBO.NgaySinhToi != null)
                {
                    // The upper bound is exclusive. With NgaySinhToi 01/01/2000, a birth date of
                    // 01/01/2000 is left out.
                    strSql += $" AND a.NGAY_SINH < to_date(:NGAY_SINH_TOI, 'dd/MM/yyyy') ";
                    sqlParams.Add("NGAY_SINH_TOI", searchBO.NgaySinhToi);
                }

                if (searchBO.DonViTao.HasValue)
                {
                    // DonViTao is compared with the NGUOI_TAO column.
                    strSql += $" AND a.NGUOI_TAO =:NGUOI_TAO ";
                    sqlParams.Add("NGUOI_TAO", searchBO.DonViTao.Value);
                }

                if (searchBO.TinhId.HasValue)
                {
                    strSql += $" AND a.TINH_DANG_KY_ID =:TINH_DANG_KY_ID ";
                    sqlParams.Add("TINH_DANG_KY_ID", searchBO.TinhId);
                }

                if (searchBO.HuyenId.HasValue)
                {
                    strSql += $" AND a.HUYEN_DANG_KY_ID =:HUYEN_DANG_KY_ID ";
                    sqlParams.Add("HUYEN_DANG_KY_ID", searchBO.HuyenId);
                }

                if (searchBO.XaId.HasValue)
                {
                    strSql += $" AND a.XA_DANG_KY_ID =:XA_DANG_KY_ID ";
                    sqlParams.Add("XA_DANG_KY_ID", searchBO.XaId);
                }

                if (searchBO.ThonApId.HasValue)
                {
                    // One ThonApId matches rows whose THON_AP_DANG_KY_ID or THON_AP_ID equals it.
                    // The value is bound twice, under two names, so each placeholder has its own
                    // parameter.
                    strSql += $" AND (a.THON_AP_DANG_KY_ID =:THON_AP_DANG_KY_ID OR a.THON_AP_ID =:THON_AP_ID)";
                    sqlParams.Add("THON_AP_DANG_KY_ID", searchBO.ThonApId);
                    sqlParams.Add("THON_AP_ID", searchBO.ThonApId);
                }

                //Phân trang
                strSql += $@" 
                                 ) t
                                           WHERE t.ROW_NO >= :startIndex
                                AND t.ROW_NO   <= :endIndex ";
                sqlParams.Add("startIndex", startIndex);
                sqlParams.Add("endIndex", endIndex);

                // Rows are read as DOI_TUONG_2 and copied into the COVID type further down.
                var result1 = Query<DOI_TUONG_2>(strSql,sqlParams);
                
                //Count tổng số bản ghi
                var sqlParam = new DynamicParameters();
                // The count query repeats each filter of the page query, without the alias. A
                // filter added or changed above must be changed here in the same way, or TotalItem
                // stops matching the rows being paged.
                var strSql2 = $@" select * from DOI_TUONG_2_COVID WHERE  IS_ACTIVE = 0
                    ";
                //Tìm kiếm theo mã cơ sở duyệt
                if (!string.IsNullOrEmpty(searchBO.maCoSoDuyet))
                {
                    strSql2 += $@" AND MA_COSO_DUYET =:MA_COSO_DUYET ";
                    sqlParam.Add("MA_COSO_DUYET", searchBO.maCoSoDuyet);
                }

                if (searchBO.GioiTinh != null && (int?)searchBO.GioiTinh != -1)
                {
                    strSql2 += $@" AND GIOI_TINH =:GIOI_TINH ";
                    sqlParam.Add("GIOI_TINH", searchBO.GioiTinh);
                }

                if (!string.IsNullOrWhiteSpace(searchBO.MaDoiTuong))
                {
                    strSql2 += $" AND MA_DOI_TUONG =:MA_DOI_TUONG ";
                    sqlParam.Add("MA_DOI_TUONG", searchBO.MaDoiTuong);
                }

                if (!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
                {
                    strSql2 += $" AND HO_TEN =:HO_TEN ";
                    sqlParam.Add("HO_TEN", searchBO.TenDoiTuong);
                }

                if (searchBO.DanTocId != null)
                {
                    strSql2 += $" AND DAN_TOC_ID =:DAN_TOC_ID ";
                    sqlParam.Add("DAN_TOC_ID", searchBO.DanTocId);
                }

                if (!string.IsNullOrWhiteSpace(searchBO.MaDinhDanh))
                {
                    strSql2 += $" AND MA_DINH_DANH =:MA_DINH_DANH ";
                    sqlParam.Add("MA_DINH_DANH", searchBO.MaDinhDanh);
                }

                if (!string.IsNullOrWhiteSpace(searchBO.SoDienThoai))
                {
                    strSql2 += $" AND SO_DIEN_THOAI =:SO_DIEN_THOAI ";
                    sqlParam.Add("SO_DIEN_THOAI", searchBO.SoDienThoai);
                }

                if (searchBO.NgaySinhTu != null)
                {
                    strSql2 += $" AND NGAY_SINH >= to_date(:NGAY_SINH_TU, 'dd/MM/yyyy') ";
                    sqlParam.Add("NGAY_SINH_TU", searchBO.NgaySinhTu);
                }

                if (searchBO.NgaySinhToi != null)
                {
                    strSql2 += $" AND NGAY_SINH < to_date(:NGAY_SINH_TOI, 'dd/MM/yyyy') ";
                    sqlParam.Add("NGAY_SINH_TOI", searchBO.NgaySinhToi);
                }

                if (searchBO.DonViTao.HasValue)
                {
                    strSql2 += $" AND NGUOI_TAO =:NGUOI_TAO ";
                    sqlParam.Add("NGUOI_TAO", searchBO.DonViTao.Value);
                }

                if (searchBO.TinhId.HasValue)
                {
                    strSql2 += $" AND TINH_DANG_KY_ID =:TINH_DANG_KY_ID ";
                    sqlParam.Add("TINH_DANG_KY_ID", searchBO.TinhId);
                }

                if (searchBO.HuyenId.HasValue)
                {
                    strSql2 += $" AND HUYEN_DANG_KY_ID =:HUYEN_DANG_KY_ID ";
                    sqlParam.Add("HUYEN_DANG_KY_ID", searchBO.HuyenId);
                }

                if (searchBO.XaId.HasValue)
                {
                    strSql2 += $" AND XA_DANG_KY_ID =:XA_DANG_KY_ID ";
                    sqlParam.Add("XA_DANG_KY_ID", searchBO.XaId);
                }

                if (searchBO.ThonApId.HasValue)
                {
                    strSql2 += $" AND (THON_AP_DANG_KY_ID =:THON_AP_DANG_KY_ID OR THON_AP_ID =:THON_AP_ID)";
                    sqlParam.Add("THON_AP_DANG_KY_ID", searchBO.ThonApId);
                    sqlParam.Add("THON_AP_ID", searchBO.ThonApId);
                }
                // Every matching row is loaded and then counted in memory, so the cost grows with
                // the number of matches rather than with the page size.
                var result2 = Query<DOI_TUONG_2>(strSql2, sqlParam);
                var lstTemp= result1.ToList();
                var lst = new List<DOI_TUONG_2_COVID>();
                foreach (var item in lstTemp)
                {
                    // Only five fields are copied. Every other property of the result, such as
                    // MA_DOI_TUONG here, stays at its default.
                    var covid = new DOI_TUONG_2_COVID();
                    covid.DOI_TUONG_2_ID = item.DOI_TUONG_2_ID;
                    covid.HO_TEN = item.HO_TEN;
                    covid.NGAY_SINH = item.NGAY_SINH;
                    covid.GIOI_TINH = item.GIOI_TINH;
                    covid.DU_MUI_COVID = item.DU_MUI_COVID;
                    lst.Add(covid);
                }
                 // PageNumber and PageSize echo the request unchanged.
                 return new PagedList<DOI_TUONG_2_COVID>()
                {
                    DataList = lst,
                    TotalItem = result2.ToList().Count(),
                    PageNumber = searchBO.PageNumber,
                    PageSize = searchBO.PageSize
                };
            }
            catch (Exception)
            {
                // Any exception, whether from the database, the query or the mapping, is swallowed
                // and becomes an empty first page of size 20. A failed search therefore looks the
                // same to the caller as one with no hits.
                return new PagedList<DOI_TUONG_2_COVID>()
                {
                    DataList = new List<DOI_TUONG_2_COVID>(),
                    TotalItem = 0,
                    PageNumber = 1,
                    PageSize = 20
                };
            }
            
        }

        #endregion

        #region ElasticSearch
        /// <summary>
        /// Reads documents from the COVID Elasticsearch index and returns them as result rows.
        /// searchBO only supplies the PageNumber and PageSize that are echoed back, and no filter
        /// from it is applied.
        /// </summary>
        public PagedList<DOI_TUONG_2_COVID> CheckTrung_DoiTuong_ElasticCovid(SearchDoiTuongBO searchBO)
        {
            try
            {
                // If the setting is missing, ToString throws here, and the catch passes that to
                // the caller.
                string defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_COVID_INDEX].ToString();

                // Only the listed source fields are fetched. No query, from or size is set, so
                // Elasticsearch matches every document in the index and returns only its default
                // number of hits, which is 10.
                ISearchResponse<DoiTuongCovidBO> response = GetElasticClient().Search<DoiTuongCovidBO>(s => s
               .Source(source => source.Includes(i => i.Fields(
                                                    d => d.DOI_TUONG_2_ID,
                                                    d => d.HO_TEN,
                                                    d => d.NGAY_SINH,
                                                    d => d.GIOI_TINH,
                                                    d => d.MA_DINH_DANH,
                                                    d => d.SO_DIEN_THOAI,
                                                    d => d.DIA_CHI,
                                                    d => d.MA_DOI_TUONG,
                                                    d=>d.DU_MUI_COVID
                                                    ))
                  )
             .Index(defaultIndex)
             .Type("DoiTuongCovid")
               );

                var data = response.Documents;
                var lst = new List<DOI_TUONG_2_COVID>();
                foreach (var item in data)
                {
                    var covid = new DOI_TUONG_2_COVID();
                    // MA_DINH_DANH, SO_DIEN_THOAI and DIA_CHI are fetched but not copied, so they
                    // never reach the result.
                    covid.DOI_TUONG_2_ID = item.DOI_TUONG_2_ID;
                    covid.HO_TEN = item.HO_TEN;
                    covid.NGAY_SINH = item.NGAY_SINH;
                    covid.GIOI_TINH = item.GIOI_TINH;
                    covid.DU_MUI_COVID = item.DU_MUI_COVID;
                    covid.MA_DOI_TUONG= item.MA_DOI_TUONG;
                    lst.Add(covid);
                }
                 // TotalItem is the index-wide hit count from response.Total, cast from long to
                 // int, so it can be far larger than the number of rows in DataList.
                 return new PagedList<DOI_TUONG_2_COVID>()
                {
                    DataList = lst,
                    TotalItem = (int)response.Total,
                    PageNumber = searchBO.PageNumber,
                    PageSize = searchBO.PageSize
                };
            }
            catch (Exception)
            {
                // Any failure, including a bad configuration or an unreachable cluster, is passed
                // to the caller so it is not taken for a true zero-hit search.
                throw;
            }
            
        }
        #endregion
    }
}
