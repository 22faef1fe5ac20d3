/*
 * Runs paged searches over person records, either as SQL over DOI_TUONG_2_COVID or as
 * Elasticsearch queries against indexes named in app settings. Each method turns the 1-based
 * PageNumber and PageSize into an offset and passes the filter building to a
 * BuildQueryBySearchCondition overload. It then copies the rows or hits into model objects; the
 * Elasticsearch methods also wrap them in a PagedList with the total hit count. Those three
 * methods catch every exception and return an empty page 1 of size 20 instead of throwing.
 */
using AutoMapper;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongCovidBO = Business.CommonBusiness.Elasticsearch.DoiTuongCovidBO;
using DoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;
using Business.CommonHelper;
using Business.DTO;
using DAL;
using Dapper;
using Model;
using Model.TCMR;
using Nest;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web;
using static Business.CommonHelper.Constant;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Pages with a SQL window instead of Elasticsearch, and returns only the page's rows with
        /// no total count.
        /// </summary>
        public List<DOI_TUONG_2_COVID> TimKiemDoiTuongTiemCovid(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            // The using block disposes the connection even if the query throws, and the explicit
            // Close below only runs on success.
            using (var cnn = GetDbConnection())
            {
                cnn.Open();
                var param = new DynamicParameters();
                // Ordering the row numbers by birth date and then by DOI_TUONG_2_ID gives ties a
                // fixed order, so consecutive pages neither overlap nor skip rows. The aliases set
                // the column names Dapper matches against result properties.
                var select = new StringBuilder(@"SELECT d.DOI_TUONG_2_ID, d.NGAY_SINH, d.HO_TEN, d.MA_DOI_TUONG, d.TIEM_CHUNG_DAY_DU, d.GIOI_TINH,
                                    t.vung_mien    AS vung_mien_id,
                                    t_dk.vung_mien AS vung_mien_dang_ky_id,
                                    row_number() over (order by d.ngay_sinh desc, d.DOI_TUONG_2_ID) as rn
                                FROM DOI_TUONG_2_COVID d
                                JOIN tinh t on d.tinh_id = t.tinh_id
                                JOIN tinh t_dk on d.tinh_dang_ky_id = t_dk.tinh_id
                                WHERE d.is_active = 0");

                // The overload appends its conditions after the WHERE clause and adds their values
                // to param, so it must run before the query executes.
                select.Append(BuildQueryBySearchConditionCovid(searchBO, param, userInfo));
                // The inner select is wrapped so rn can be filtered, because a window-function
                // alias can't be used in its own WHERE clause.
                var query = $"select * from ({select}) p where p.rn > :fromRn and p.rn <= :toRn order by p.rn";
                // Example: PageSize 20 and PageNumber 3 give fromRn 40 and toRn 60, selecting rows
                // 41 to 60.
                param.Add("fromRn", searchBO.PageSize * (searchBO.PageNumber - 1));
                param.Add("toRn", searchBO.PageSize * (searchBO.PageNumber));
                var result = cnn.Query<DOI_TUONG_2_COVID>(query, param).ToList();
                cnn.Close();
                return result;
            }
        }

        /// <summary>
        /// Runs the same query as TimKiemDoiTuongElasticNangCao but fetches only five source fields
        /// and copies only those, so every other property of the returned objects keeps its default
        /// value.
        /// </summary>
        public PagedList<DOI_TUONG_2> TimKiemDoiTuongElasticNangCaoMaxLength(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            try
            {
                int pageNumber = searchBO.PageNumber;
                int pageSize = searchBO.PageSize;
                // If the setting is missing, ToString throws a NullReferenceException, which the
                // catch below turns into an empty page.
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
                // From is the zero-based hit offset. PageNumber 1 with PageSize 20 gives From 0,
                // and PageNumber 2 gives From 20. Hits are sorted by MA_DOI_TUONG descending.
                var response = GetElasticClient().Search<DoiTuongBO>(
                    q => q.Index(defaultIndex)
                        .Query(query =>
                        query.Bool(k => BuildQueryBySearchConditionV2(searchBO, k, userInfo))
                        ).Source(x => x
                            .Includes(f => f.Fields(
                                ff => ff.DOI_TUONG_2_ID,
                                ff => ff.TIEM_CHUNG_DAY_DU,
                                ff => ff.GIOI_TINH,
                                ff => ff.HO_TEN,
                                ff => ff.NGAY_SINH
                            ))
                        ).Sort(sort => sort.Descending(p => p.MA_DOI_TUONG))
                        .From(pageSize * (pageNumber - 1))
                        .Size(pageSize)
                    );

                var documents = response.Documents;
                List<DOI_TUONG_2> listResults = new List<DOI_TUONG_2>();

                foreach (var rec in documents)
                {
                    // Only the fields listed in Includes are filled in each document, so copying
                    // any other field here would copy an empty value.
                    var dt = new DOI_TUONG_2
                    {
                        DOI_TUONG_2_ID = rec.DOI_TUONG_2_ID,
                        HO_TEN = rec.HO_TEN,
                        NGAY_SINH = rec.NGAY_SINH,
                        GIOI_TINH = rec.GIOI_TINH,
                        TIEM_CHUNG_DAY_DU = rec.TIEM_CHUNG_DAY_DU,
                    };
                    listResults.Add(dt);
                }

                // Return the result of the search
                return new PagedList<DOI_TUONG_2>
                {
                    DataList = listResults,
                    TotalItem = (int)response.Total,
                    PageNumber = searchBO.PageNumber,
                    PageSize = searchBO.PageSize
                };
            }
            catch (Exception ex)
            {
                // This fallback ignores the requested paging, so callers can't tell a failed
                // search from one that found nothing.
                return new PagedList<DOI_TUONG_2>
                {
                    DataList = new List<DOI_TUONG_2>(),
                    TotalItem = 0,
                    PageNumber = 1,
                    PageSize = 20
                };
            }
        }

        /// <summary>
        /// Returns whole source documents and maps them with AutoMapper, so a
        /// DoiTuongBO-to-DOI_TUONG_2 map must be configured or Map throws and the catch yields an
        /// empty page.
        /// </summary>
        public PagedList<DOI_TUONG_2> TimKiemDoiTuongElasticNangCao(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            try
            {
                int pageNumber = searchBO.PageNumber;
                int pageSize = searchBO.PageSize;

                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
                var response = GetElasticClient().Search<DoiTuongBO>(
                    q => q.Index(defaultIndex)
                        .Query(query =>
                        query.Bool(k => BuildQueryBySearchConditionV2(searchBO, k, userInfo))
                        ).Sort(sort => sort.Descending(p => p.MA_DOI_TUONG))
                        .From(pageSize * (pageNumber - 1))
                        .Size(pageSize)
                    );

                var documents = response.Documents;

                // TotalItem is the index's total match count, not the number of hits in this page,
                // so callers can work out the page count.
                return new PagedList<DOI_TUONG_2>
                {
                    DataList = Mapper.Map<List<DoiTuongBO>, List<DOI_TUONG_2>>(documents.ToList()),
                    TotalItem = (int)response.Total,
                    PageNumber = searchBO.PageNumber,
                    PageSize = searchBO.PageSize
                };
            }
            catch (Exception ex)
            {
                return new PagedList<DOI_TUONG_2>
                {
                    DataList = new List<DOI_TUONG_2>(),
                    TotalItem = 0,
                    PageNumber = 1,
                    PageSize = 20
                };
            }
        }

        /// <summary>
        /// Searches the separate COVID index and sorts by DOI_TUONG_2_ID descending instead of
        /// MA_DOI_TUONG.
        /// </summary>
        public PagedList<DOI_TUONG_2_COVID> TimKiemDoiTuongCovidElasticNangCao(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            try
            {
                int pageNumber = searchBO.PageNumber;
                int pageSize = searchBO.PageSize;

                // This reads a different setting key from the other two searches, so each index
                // name is configured on its own.
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_COVID_INDEX].ToString();
                // The Covid overload takes the bool-query descriptor here, unlike the SQL method,
                // which passes DynamicParameters.
                var response = GetElasticClient().Search<DoiTuongCovidBO>(
                    q => q.Index(defaultIndex)
                        .Query(query =>
                        query.Bool(k => BuildQueryBySearchConditionCovid(searchBO, k, userInfo))
                        ).Sort(sort => sort.Descending(p => p.DOI_TUONG_2_ID))
                            .Source(so => so.Includes(i => i.Fields(
                                    p => p.DOI_TUONG_2_ID,
                                    p => p.HO_TEN,
                                    p => p.NGAY_SINH,
                                    p => p.GIOI_TINH,
                                    p => p.DU_MUI_COVID 
                            )))
                        .From(pageSize * (pageNumber - 1))
                        .Size(pageSize)
                    );
                var documents = response.Documents;
                List<DOI_TUONG_2_COVID> listResult = new List<DOI_TUONG_2_COVID>();
                // Each hit is copied into a new DOI_TUONG_2_COVID using only the five fetched
                // fields, DU_MUI_COVID among them.
                foreach (var rec in documents)
                {
                    var dt = new DOI_TUONG_2_COVID
                    {
                        DOI_TUONG_2_ID = rec.DOI_TUONG_2_ID,
                        HO_TEN = rec.HO_TEN,
                        NGAY_SINH = rec.NGAY_SINH,
                        GIOI_TINH = rec.GIOI_TINH,
                        DU_MUI_COVID = rec.DU_MUI_COVID
                    };
                    listResult.Add(dt);
                }
                return new PagedList<DOI_TUONG_2_COVID>
                {
                    DataList = listResult,
                    TotalItem = (int)response.Total,
                    PageNumber = searchBO.PageNumber,
                    PageSize = searchBO.PageSize
                };
            }
            catch (Exception ex)
            {
                // On any failure this returns the same empty page 1 of size 20 as the other
                // searches.
                return new PagedList<DOI_TUONG_2_COVID>
                {
                    DataList = new List<DOI_TUONG_2_COVID>(),
                    TotalItem = 0,
                    PageNumber = 1,
                    PageSize = 20
                };
            }
        }
    }
}
