/*
 * Searches the doi_tuong_2 person records in two ways: as paged Oracle SQL run through Dapper, and
 * as an Elasticsearch query run through NEST. TimKiem and TimKiemCount both take their filter text
 * and bind values from BuildQueryBySearchCondition, so a caller can pass the same search object to
 * each to get one page and a total. TimKiemElastic returns the page and the total together from a
 * single search. Pages are 1-based in both paths, and every returned row goes through Tranform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Business.CommonBusiness.NiisBO;
using Model.TCMR;
using Dapper;
using Business.CommonHelper;
using Business.DTO;
using System.Configuration;
using System.Text;
using Nest;
using ElasticDoiTuongBO = Business.CommonBusiness.Elasticsearch.DoiTuongBO;

namespace Business.Business.NiisBusiness
{
    public partial class NiisDoiTuongBusiness : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns one page of records, latest birth date first, with dates already formatted as
        /// dd/mm/yyyy strings by Oracle.
        /// </summary>
        public async Task<List<DoiTuongBO>> TimKiem(DoiTuongSearchBO searchBO, decimal userId)
        {
            var sqlQuery = new StringBuilder();
            // Shared with BuildQueryBySearchCondition, which adds its own bind values here before
            // fromRn and toRn are added.
            var parameters = new DynamicParameters();
            // Province, district and commune are inner joins for both address sets, so a record
            // with no match in any of them is dropped. Hamlet and ethnic group are left joins with
            // is_active = 0 inside the ON clause, so a missing or non-matching row only leaves
            // that name null. ROW_NUMBER runs after WHERE, so rn numbers only the filtered rows.
            sqlQuery.Append(@"SELECT
                                    d.doi_tuong_2_id as doi_tuong_id, d.ma_doi_tuong,
                                    d.ngung_theo_doi,
                                    d.ho_ten,
                                    TO_CHAR(d.ngay_sinh, 'dd/mm/yyyy') AS ngay_sinh,
                                    d.gioi_tinh,
                                    d.dan_toc_id,
                                    dt.ten_dan_toc,
                                    d.so_dien_thoai,
                                    d.ma_dinh_danh       AS cmnd,
                                    d.tiem_chung_day_du,
                                    nvl2(d.ngay_tiem_chung_day_du, TO_CHAR(d.ngay_tiem_chung_day_du, 'dd/mm/yyyy'), NULL) AS ngay_tiem_chung_day_du,
                                    d.so_mui_uvss_me_tiem,
                                    d.tre_duoc_bao_ve_uvss,
                                    NVL2(d.ngay_bvuvss, TO_CHAR(d.ngay_bvuvss, 'dd/mm/yyyy'), null) AS ngay_bvuvss,
                                    d.nguoi_cham_soc,
                                    d.ten_me,
                                    d.dien_thoai_me,
                                    d.nam_sinh_me,
                                    d.cmt_me,
                                    d.ten_bo,
                                    d.dien_thoai_bo,
                                    d.nam_sinh_bo,
                                    d.cmt_bo,
                                    d.ten_nguoi_bao_ho,
                                    d.dien_thoai_nguoi_bao_ho,
                                    d.nam_sinh_nguoi_bao_ho,
                                    d.cmt_nguoi_bao_ho,
                                    d.tinh_id            AS ho_khau_tinh_id,
                                    d.huyen_id           AS ho_khau_huyen_id,                                    
                                    d.xa_id              AS ho_khau_xa_id,
                                    d.thon_ap_id           AS ho_khau_thon_ap_id,
                                    t.tentinh            AS ho_khau_ten_tinh,
                                    h.tenhuyen           AS ho_khau_ten_huyen,
                                    x.tenxa              AS ho_khau_ten_xa,
                                    ta.ten_thon_ap       AS ho_khau_ten_thon_ap,
                                    d.dia_chi            AS ho_khau_dia_chi,
                                    d.tinh_dang_ky_id    AS tam_tru_tinh_id,
                                    d.huyen_dang_ky_id   AS tam_tru_huyen_id,
                                    d.xa_dang_ky_id      AS tam_tru_xa_id,
                                    d.thon_ap_dang_ky_id           AS tam_tru_thon_ap_id,
                                    t_dk.tentinh         AS tam_tru_ten_tinh,
                                    h_dk.tenhuyen        AS tam_tru_ten_huyen,
                                    x_dk.tenxa           AS tam_tru_ten_xa,
                                    ta_dk.ten_thon_ap    AS tam_tru_ten_thon_ap,
                                    d.dia_chi_dang_ky    AS tam_tru_dia_chi,
                                    d.ghi_chu,
                                    d.the_bhyt,
                                    t.vung_mien          AS vung_mien_id,
                                    t_dk.vung_mien       AS vung_mien_dang_ky_id,
                                    ROW_NUMBER() OVER(
                                        ORDER BY
                                            d.ngay_sinh DESC
                                    ) AS rn
                                FROM
                                    doi_tuong_2   d
                                    JOIN tinh          t ON d.tinh_id = t.tinh_id
                                    JOIN tinh          t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id
                                    JOIN huyen         h ON d.huyen_id = h.huyen_id
                                    JOIN huyen         h_dk ON d.huyen_dang_ky_id = h_dk.huyen_id
                                    JOIN xa            x ON d.xa_id = x.xa_id
                                    JOIN xa            x_dk ON d.xa_dang_ky_id = x_dk.xa_id
                                    LEFT JOIN thon_ap       ta ON d.thon_ap_id = ta.thon_ap_id
                                                            AND ta.is_active = 0
                                    LEFT JOIN thon_ap       ta_dk ON d.thon_ap_dang_ky_id = ta_dk.thon_ap_id
                                                               AND ta_dk.is_active = 0
                                    LEFT JOIN dan_toc       dt ON d.dan_toc_id = dt.dan_toc_id
                                                            AND dt.is_active = 0
                                WHERE
                                    d.is_active = 0 ");
            // The condition text goes after the trailing space of "d.is_active = 0 " and inside
            // the inner query, so rn is assigned to filtered rows only.
            sqlQuery.Append(BuildQueryBySearchCondition(searchBO, parameters, userId));
            // The outer query keeps only rows inside the page window and orders them by rn,
            // because the inner query's order is not carried through the subquery.
            var pagedSql = $@"select p.* from ({sqlQuery.ToString()}) p where p.rn >= :fromRn and p.rn <= :toRn order by p.rn";
            // Bounds are inclusive and 1-based like ROW_NUMBER. For example, PageSize 20 and
            // PageNumber 3 give fromRn 41 and toRn 60; PageNumber 0 gives -19 to 0, which matches
            // no row.
            var fromRn = searchBO.PageSize * (searchBO.PageNumber - 1) + 1;
            var toRn = searchBO.PageSize * searchBO.PageNumber;
            parameters.Add("fromRn", fromRn);
            parameters.Add("toRn", toRn);
            using (var connection = GetDbConnection())
            {
                // The connection is opened explicitly and closed before the rows are mapped; the
                // using block still disposes it if the query throws.
                connection.Open();
                var resultQuery = await connection.QueryAsync<DoiTuongBO>(pagedSql, parameters);
                connection.Close();
                // Dapper's QueryAsync returns an empty sequence when nothing matches, so no match
                // normally yields an empty list, not null.
                if (resultQuery != null)
                {
                    List<DoiTuongBO> resultList = new List<DoiTuongBO>();
                    foreach (var item in resultQuery)
                    {
                        // Each row is passed through Tranform before it is returned, the same step
                        // the Elasticsearch path applies.
                        resultList.Add(Tranform(item));
                    }
                    return resultList;
                }

                return null;
            }
        }
        /// <summary>
        /// Counts the records matching the same search condition, returning a single integer.
        /// </summary>
        public async Task<int> TimKiemCount(DoiTuongSearchBO searchBO, decimal userId)
        {
            var sqlQuery = new StringBuilder();
            // A fresh parameters object is used, so the condition builder binds its values again
            // and no paging bounds are involved.
            var parameters = new DynamicParameters();
            // Only the two province joins, t and t_dk, are repeated here; the district, commune,
            // hamlet and ethnic-group joins of TimKiem are not.
            sqlQuery.Append(@"SELECT count(1)
                                  FROM doi_tuong_2 d
                                       JOIN tinh t ON d.tinh_id = t.tinh_id
                                       JOIN tinh t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id
                                 WHERE d.is_active = 0 ");
            sqlQuery.Append(BuildQueryBySearchCondition(searchBO, parameters, userId));
            using (var connection = GetDbConnection())
            {
                connection.Open();
                // Reads the single count(1) value; the default of 0 would apply only if no row
                // came back.
                var res = await connection.QueryFirstOrDefaultAsync<int>(sqlQuery.ToString(), parameters);
                connection.Close();
                return res;
            }
        }
        /// <summary>
        /// Runs the same kind of search against Elasticsearch and returns the page together with
        /// its total hit count.
        /// </summary>
        public PagedList<DoiTuongBO> TimKiemElastic(DoiTuongSearchBO searchBO, decimal userId)
        {
            // The app setting must exist, because calling ToString on a missing key's null value
            // throws NullReferenceException.
            var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
            var client = GetElasticClient();
            // From is a zero-based offset: PageSize 20 and PageNumber 3 skip 40 hits and return
            // the next 20, the same window as rn 41 to 60 in SQL. Sorting by ID after birth date
            // gives records with equal birth dates a fixed order across pages.
            var response = client.Search<ElasticDoiTuongBO>(s => s.Index(defaultIndex).Type("doi_tuong_2")
                .From(searchBO.PageSize * (searchBO.PageNumber - 1))
                .Size(searchBO.PageSize)
                .Query(q => BuildQueryContainerElastic(q, searchBO, userId))
                .Sort(q => q.Descending(f => f.NGAY_SINH).Descending(f => f.DOI_TUONG_2_ID))
            );
            // Documents holds only the current page, while response.Total counts every hit and is
            // narrowed to int.
            var result = response.Documents;
            // NGAY_SINH.Value throws if a document has no birth date. It is converted to local
            // time and formatted dd/MM/yyyy to match the SQL output, while NGAY_TIEM_CHUNG_DAY_DU
            // is formatted without conversion and stays null when absent. Only IDs are copied
            // here; the ethnic-group name, place names and region IDs that the SQL path selects
            // are not set before Tranform runs.
            return new PagedList<DoiTuongBO>()
            {
                TotalItem = (int)response.Total,
                PageNumber = searchBO.PageNumber,
                PageSize = searchBO.PageSize,
                DataList = result.Select(d =>
                    new DoiTuongBO
                    {
                        DOI_TUONG_ID = d.DOI_TUONG_2_ID,
                        MA_DOI_TUONG = d.MA_DOI_TUONG,
                        NGUNG_THEO_DOI = d.NGUNG_THEO_DOI,
                        HO_TEN = d.HO_TEN,
                        NGAY_SINH = d.NGAY_SINH.Value.ToLocalTime().ToString("dd/MM/yyyy"),
                        GIOI_TINH = d.GIOI_TINH,
                        DAN_TOC_ID = (int?)d.DAN_TOC_ID,
                        SO_DIEN_THOAI = d.SO_DIEN_THOAI,
                        CMND = d.MA_DINH_DANH,
                        THE_BHYT = d.THE_BHYT,
                        GHI_CHU = d.GHI_CHU,
                        TIEM_CHUNG_DAY_DU = d.TIEM_CHUNG_DAY_DU,
                        NGAY_TIEM_CHUNG_DAY_DU = d.NGAY_TIEM_CHUNG_DAY_DU?.ToString("dd/MM/yyyy"),
                        SO_MUI_UVSS_ME_TIEM = d.SO_MUI_UVSS_ME_TIEM,
                        TRE_DUOC_BAO_VE_UVSS = d.TRE_DUOC_BAO_VE_UVSS,
                        NGUOI_CHAM_SOC = d.NGUOI_CHAM_SOC,
                        TEN_ME = d.TEN_ME,
                        DIEN_THOAI_ME = d.DIEN_THOAI_ME,
                        NAM_SINH_ME = (int?)d.NAM_SINH_ME,
                        CMT_ME = d.CMT_ME,
                        TEN_BO = d.TEN_BO,
                        DIEN_THOAI_BO = d.DIEN_THOAI_BO,
                        NAM_SINH_BO = (int?)d.NAM_SINH_BO,
                        CMT_BO = d.CMT_BO,
                        TEN_NGUOI_BAO_HO = d.TEN_NGUOI_BAO_HO,
                        DIEN_THOAI_NGUOI_BAO_HO = d.DIEN_THOAI_NGUOI_BAO_HO,
                        NAM_SINH_NGUOI_BAO_HO = (int?)d.NAM_SINH_NGUOI_BAO_HO,
                        CMT_NGUOI_BAO_HO = d.CMT_NGUOI_BAO_HO,
                        HO_KHAU_TINH_ID = d.TINH_ID,
                        HO_KHAU_HUYEN_ID = d.HUYEN_ID,
                        HO_KHAU_XA_ID = d.XA_ID,
                        HO_KHAU_DIA_CHI = d.DIA_CHI,
                        TAM_TRU_TINH_ID = (int)d.TINH_DANG_KY_ID,
                        TAM_TRU_HUYEN_ID = (int)d.HUYEN_DANG_KY_ID,
                        TAM_TRU_XA_ID = (int)d.XA_DANG_KY_ID,
                        TAM_TRU_DIA_CHI = d.DIA_CHI_DANG_KY
                    }).Select(d => Tranform(d)).ToList()
            };
        }
    }
}
