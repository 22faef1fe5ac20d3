/*
 * Loads person records with GIOI_TINH = 1 from DOI_TUONG_2 together with their dose history, and
 * turns them into one row per person with dose dates for vaccine 40 placed in slots UV_1 to UV_5.
 * The two SQL methods run the same base query and differ only in the filter: search conditions
 * built by BuildQueryBySearchCondition, or an explicit list of ids. In both, the LEFT JOIN to
 * LICH_SU_TIEM_2 returns one row per dose, and the rows are regrouped in memory by the person
 * columns. The third method gets its documents from Elasticsearch instead, paging with a scroll
 * cursor, and maps them to DOI_TUONG_2 with AutoMapper.
 */
using System;
using Business.CommonHelper;
using log4net;
using Model.TCMR;
using System.Linq;
using Dapper;


using AutoMapper;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Generic;

using Business.CommonBusiness;
using Nest;


namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        
        /// <summary>
        /// Returns one item per distinct group of person columns, ordered by NGAY_SINH descending.
        /// A person with no qualifying dose still appears, with empty dose slots.
        /// </summary>
        public List<SoTiemChungA2PhuNuBO> GetAllDoiTuongA21PhuNu(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            // Each dose joins as its own row, so one person yields several rows that are merged
            // later. The inner JOINs on TINH, HUYEN and XA for both address sets drop any person
            // whose ids match no row there. The age test counts days, not calendar years: 15*365 =
            // 5475 to 35*365 = 12775 days since birth. The OR branch keeps people whose latest
            // NGAY_MANG_THAI is under 280 days ago. Its subquery is keyed on lsmt.DOI_TUONG_ID,
            // which is null when no active lsmt row with TRANG_THAI = 1 joined, so in that case
            // only the age range applies.
            var sql = @"SELECT INITCAP(d.HO_TEN) AS HO_TEN,
                                      d.MA_DOI_TUONG,
                                      d.NGAY_SINH,
                                      d.SO_DIEN_THOAI,
                                      d.GIOI_TINH,
                                      d.DIA_CHI,
                                      t.TENTINH  AS TEN_TINH,
                                      h.TENHUYEN AS TEN_HUYEN,
                                      x.TENXA    AS TEN_XA,
                                      ta.TEN_THON_AP,
                                      d.DIA_CHI_DANG_KY,
                                      t_dk.TENTINH                    AS TEN_TINH_DANG_KY,
                                      h2.TENHUYEN                   AS TEN_HUYEN_DANG_KY,
                                      x2.TENXA                      AS TEN_XA_DANG_KY,
                                      ta2.TEN_THON_AP               AS TEN_THON_AP_DANG_KY,
                                      d.TIEM_CHUNG_DAY_DU AS TCDD,
                                      l.NGAY_TIEM,
                                      l.VACXIN_ID,
                                      l.THU_TU_MUI_TIEM,
                                      l.TRANG_THAI_MUI_TIEM,
                                      l.IS_ACTIVE AS LICH_SU_TIEM_ACTIVE,
                                      lsmt.TRANG_THAI TINH_TRANG_MANG_THAI
                                    FROM DOI_TUONG_2 d
                                    LEFT JOIN LICH_SU_TIEM_2 l
                                    ON d.DOI_TUONG_2_ID = l.DOI_TUONG_ID
                                    JOIN TINH t
                                    ON d.TINH_ID = t.TINH_ID
                                    JOIN HUYEN h
                                    ON d.HUYEN_ID = h.HUYEN_ID
                                    JOIN XA x
                                    ON d.XA_ID = x.XA_ID
                                    LEFT JOIN THON_AP ta
                                    ON d.THON_AP_ID = ta.THON_AP_ID
                                    
                                    JOIN TINH t_dk
                                    ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                                    JOIN HUYEN h2
                                    ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                                    JOIN XA x2
                                    ON d.XA_DANG_KY_ID = x2.XA_ID
                                    LEFT JOIN THON_AP ta2
                                    ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID
                                    LEFT JOIN LICH_SU_MANG_THAI lsmt
                                    ON d.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID
                                    AND lsmt.IS_ACTIVE            = 0
                                    AND lsmt.TRANG_THAI           = 1
                                    WHERE d.IS_ACTIVE   = 0
                                    AND d.GIOI_TINH     = 1
                                    AND ((TRUNC(sysdate) - TRUNC(d.NGAY_SINH) >= 15*365
                                    AND TRUNC(sysdate)   - TRUNC(d.NGAY_SINH) <= 35*365)
                                    OR TRUNC(sysdate)    -
                                      (SELECT MAX(lsmt2.NGAY_MANG_THAI)
                                      FROM LICH_SU_MANG_THAI lsmt2
                                      WHERE lsmt2.DOI_TUONG_ID      = lsmt.DOI_TUONG_ID
                                      )                             < 280) ";
            // The same parameter object is passed to BuildQueryBySearchCondition, which returns
            // SQL text whose bind values must land in this object before Query runs.
            var parameters = new DynamicParameters();

            // The returned text is appended after the closing parenthesis of the WHERE clause and
            // before ORDER BY, so it has to continue the condition list.
            sql += BuildQueryBySearchCondition(searchBO, parameters, userInfo);
            // LINQ GroupBy yields groups in the order each key first appears, so this SQL ordering
            // carries through to the returned list.
            sql += " order by d.NGAY_SINH DESC";

            var list = new List<SoTiemChungA2PhuNuBO>();
            // The key is an anonymous type compared field by field. Two records with identical
            // values in every key field fall into one group, and a person whose rows differ in any
            // key field, such as TINH_TRANG_MANG_THAI from several lsmt rows, splits into several
            // groups. The dose columns are not in the key, which is how a person's doses collect
            // under one entry.
            var result = Query<SoTiemChungA2PhuNuBO>(sql, parameters).ToList()
                     .GroupBy(z => new { z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.SO_DIEN_THOAI, z.GIOI_TINH, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP, z.DIA_CHI_DANG_KY, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY, z.TCDD, z.TINH_TRANG_MANG_THAI });
            foreach (var r in result)
            {
                // The person fields are copied from the group key. The dose fields stay at their
                // defaults until the loop below fills them.
                var item = new SoTiemChungA2PhuNuBO
                {
                    HO_TEN = r.Key.HO_TEN,
                    MA_DOI_TUONG = r.Key.MA_DOI_TUONG,
                    NGAY_SINH = r.Key.NGAY_SINH,
                    GIOI_TINH = r.Key.GIOI_TINH,
                    SO_DIEN_THOAI = r.Key.SO_DIEN_THOAI,
                    DIA_CHI = r.Key.DIA_CHI,
                    TEN_TINH = r.Key.TEN_TINH,
                    TEN_HUYEN = r.Key.TEN_HUYEN,
                    TEN_XA = r.Key.TEN_XA,
                    TEN_THON_AP = r.Key.TEN_THON_AP,
                    DIA_CHI_DANG_KY = r.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = r.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = r.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = r.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = r.Key.TEN_THON_AP_DANG_KY,
                    TCDD = r.Key.TCDD,
                    TINH_TRANG_MANG_THAI = r.Key.TINH_TRANG_MANG_THAI
                    
                };

                // Walks the rows of one person, one row per joined dose.
                foreach (var k in r)
                {
                    if (k.LICH_SU_TIEM_ACTIVE == 0)
                    {
                        // Only doses whose status is 2 or 3 count. Every other status is skipped
                        // before anything is written.
                        if (k.TRANG_THAI_MUI_TIEM != 2 && k.TRANG_THAI_MUI_TIEM != 3) continue;
                        // This is set for a qualifying dose of any vaccine, so the item ends up
                        // with the status of the last qualifying row in group order, not only of
                        // vaccine 40.
                        item.TRANG_THAI_MUI_TIEM = k.TRANG_THAI_MUI_TIEM;
                        // Only vaccine 40 fills the UV slots. The dose order picks the slot, and
                        // orders outside 1 to 5 are ignored.
                        if (k.VACXIN_ID == 40)
                        {
                            if (k.THU_TU_MUI_TIEM == 1)
                            {
                                // If two qualifying rows share the same dose order, the later row
                                // in group order overwrites the date and status written here.
                                item.UV_1 = k.NGAY_TIEM;
                                item.UV_1_TRANG_THAI = k.TRANG_THAI_MUI_TIEM;
                            }
                            else if (k.THU_TU_MUI_TIEM == 2)
                            {
                                item.UV_2 = k.NGAY_TIEM;
                                item.UV_2_TRANG_THAI = k.TRANG_THAI_MUI_TIEM;
                            }
                            else if (k.THU_TU_MUI_TIEM == 3)
                            {
                                item.UV_3 = k.NGAY_TIEM;
                                item.UV_3_TRANG_THAI = k.TRANG_THAI_MUI_TIEM;
                            }
                            else if (k.THU_TU_MUI_TIEM == 4)
                            {
                                item.UV_4 = k.NGAY_TIEM;
                                item.UV_4_TRANG_THAI = k.TRANG_THAI_MUI_TIEM;
                            }
                            else if (k.THU_TU_MUI_TIEM == 5)
                            {
                                item.UV_5 = k.NGAY_TIEM;
                                item.UV_5_TRANG_THAI = k.TRANG_THAI_MUI_TIEM;
                            }
                        }
                    }
                }

                list.Add(item);
            }
            // When the query returns no rows, this is an empty list, not null.
            return list;

        }

        /// <summary>
        /// Same result shape and grouping as GetAllDoiTuongA21PhuNu, but filtered by the given
        /// DOI_TUONG_2_ID values instead of search conditions and the user.
        /// </summary>
        public List<SoTiemChungA2PhuNuBO> GetAllDoiTuongA21PhuNu_New(List<decimal> Lst_DoiTuong)
        {
            var sql = @"SELECT INITCAP(d.HO_TEN) AS HO_TEN,
                                      d.MA_DOI_TUONG,
                                      d.NGAY_SINH,
                                --      CASE WHEN d.SO_DIEN_THOAI is not null THEN 'xxxxxx'|| SUBSTR(d.SO_DIEN_THOAI,7)
                                --       ELSE '' END SO_DIEN_THOAI,
                                      d.SO_DIEN_THOAI,
                                      d.GIOI_TINH,
                                      d.DIA_CHI,
                                      t.TENTINH  AS TEN_TINH,
                                      h.TENHUYEN AS TEN_HUYEN,
                                      x.TENXA    AS TEN_XA,
                                      ta.TEN_THON_AP,
                                      d.DIA_CHI_DANG_KY,
                                      t_dk.TENTINH                    AS TEN_TINH_DANG_KY,
                                      h2.TENHUYEN                   AS TEN_HUYEN_DANG_KY,
                                      x2.TENXA                      AS TEN_XA_DANG_KY,
                                      ta2.TEN_THON_AP               AS TEN_THON_AP_DANG_KY,
                                      d.TIEM_CHUNG_DAY_DU AS TCDD,
                                      l.NGAY_TIEM,
                                      l.VACXIN_ID,
                                      l.THU_TU_MUI_TIEM,
                                      l.TRANG_THAI_MUI_TIEM,
                                      l.IS_ACTIVE AS LICH_SU_TIEM_ACTIVE,
                                      lsmt.TRANG_THAI TINH_TRANG_MANG_THAI
                                    FROM DOI_TUONG_2 d
                                    LEFT JOIN LICH_SU_TIEM_2 l
                                    ON d.DOI_TUONG_2_ID = l.DOI_TUONG_ID
                                    JOIN TINH t
                                    ON d.TINH_ID = t.TINH_ID
                                    JOIN HUYEN h
                                    ON d.HUYEN_ID = h.HUYEN_ID
                                    JOIN XA x
                                    ON d.XA_ID = x.XA_ID
                                    LEFT JOIN THON_AP ta
                                    ON d.THON_AP_ID = ta.THON_AP_ID
                                    
                                    JOIN TINH t_dk
                                    ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                                    JOIN HUYEN h2
                                    ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                                    JOIN XA x2
                                    ON d.XA_DANG_KY_ID = x2.XA_ID
                                    LEFT JOIN THON_AP ta2
                                    ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID
                                    LEFT JOIN LICH_SU_MANG_THAI lsmt
                                    ON d.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID
                                    AND lsmt.IS_ACTIVE            = 0
                                    AND lsmt.TRANG_THAI           = 1
                                    WHERE d.IS_ACTIVE   = 0
                                    AND d.GIOI_TINH     = 1
                                    AND ((TRUNC(sysdate) - TRUNC(d.NGAY_SINH) >= 15*365
                                    AND TRUNC(sysdate)   - TRUNC(d.NGAY_SINH) <= 35*365)
                                    OR TRUNC(sysdate)    -
                                      (SELECT MAX(lsmt2.NGAY_MANG_THAI)
                                      FROM LICH_SU_MANG_THAI lsmt2
                                      WHERE lsmt2.DOI_TUONG_ID      = lsmt.DOI_TUONG_ID
                                      )                             < 280) ";
            // The id filter is added with AND after the base WHERE clause, so the age and
            // GIOI_TINH conditions still apply to every id given.
            sql += " AND d.DOI_TUONG_2_ID IN :LST_DOI_TUONG_ID  order by d.NGAY_SINH DESC";

            var parameters = new DynamicParameters();
            // Dapper expands a list parameter used with IN into one bind per element, so each id
            // in Lst_DoiTuong becomes its own bound value.
            parameters.Add("LST_DOI_TUONG_ID", Lst_DoiTuong);

            var list = new List<SoTiemChungA2PhuNuBO>();
            // Rows are grouped by the same person columns as in GetAllDoiTuongA21PhuNu, so one
            // entry is built per key.
            var result = Query<SoTiemChungA2PhuNuBO>(sql, parameters).ToList()
                     .GroupBy(z => new { z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.SO_DIEN_THOAI, z.GIOI_TINH, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP, z.DIA_CHI_DANG_KY, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY, z.TCDD, z.TINH_TRANG_MANG_THAI });
            foreach (var r in result)
            {
                var item = new SoTiemChungA2PhuNuBO
                {
                    HO_TEN = r.Key.HO_TEN,
                    MA_DOI_TUONG = r.Key.MA_DOI_TUONG,
                    NGAY_SINH = r.Key.NGAY_SINH,
                    GIOI_TINH = r.Key.GIOI_TINH,
                    SO_DIEN_THOAI = r.Key.SO_DIEN_THOAI,
                    DIA_CHI = r.Key.DIA_CHI,
                    TEN_TINH = r.Key.TEN_TINH,
                    TEN_HUYEN = r.Key.TEN_HUYEN,
                    TEN_XA = r.Key.TEN_XA,
                    TEN_THON_AP = r.Key.TEN_THON_AP,
                    DIA_CHI_DANG_KY = r.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = r.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = r.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = r.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = r.Key.TEN_THON_AP_DANG_KY,
                    TCDD = r.Key.TCDD,
                    TINH_TRANG_MANG_THAI = r.Key.TINH_TRANG_MANG_THAI

                };

                // Dose rows go through the same status filter and vaccine 40 slot logic as
                // GetAllDoiTuongA21PhuNu.
                foreach (var k in r)
                {
                    if (k.LICH_SU_TIEM_ACTIVE == 0)
                    {
                        if (k.TRANG_THAI_MUI_TIEM != 2 && k.TRANG_THAI_MUI_TIEM != 3) continue;
                        item.TRANG_THAI_MUI_TIEM = k.TRANG_THAI_MUI_TIEM;
                        if (k.VACXIN_ID == 40)
                        {
                            if (k.THU_TU_MUI_TIEM == 1)
                            {
                                item.UV_1 = k.NGAY_TIEM;
                                item.UV_1_TRANG_THAI = k.TRANG_THAI_MUI_TIEM;
                            }
                            else if (k.THU_TU_MUI_TIEM == 2)
                            {
                                item.UV_2 = k.NGAY_TIEM;
                                item.UV_2_TRANG_THAI = k.TRANG_THAI_MUI_TIEM;
                            }
                            else if (k.THU_TU_MUI_TIEM == 3)
                            {
                                item.UV_3 = k.NGAY_TIEM;
                                item.UV_3_TRANG_THAI = k.TRANG_THAI_MUI_TIEM;
                            }
                            else if (k.THU_TU_MUI_TIEM == 4)
                            {
                                item.UV_4 = k.NGAY_TIEM;
                                item.UV_4_TRANG_THAI = k.TRANG_THAI_MUI_TIEM;
                            }
                            else if (k.THU_TU_MUI_TIEM == 5)
                            {
                                item.UV_5 = k.NGAY_TIEM;
                                item.UV_5_TRANG_THAI = k.TRANG_THAI_MUI_TIEM;
                            }
                        }
                    }
                }

                // Entries are added in group order, which follows the SQL ordering by NGAY_SINH
                // descending.
                list.Add(item);
            }
            return list;

        }


        /// <summary>
        /// Writes GioiTinh and LuaTuoi onto the caller's searchBO before building the query, so the
        /// caller's object still holds these values after the call returns.
        /// </summary>
        public List<DOI_TUONG_2> GetAllDoiTuongA21PhuNu_Elastic_New(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            searchBO.GioiTinh = 1;
            searchBO.LuaTuoi = 2;//Độ 15-35


            // The index name comes from application settings. If the key is absent, the indexer
            // returns null and ToString throws before any search is sent.
            var defaultIndex = System.Configuration.ConfigurationManager.AppSettings
             [Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
            var conn = GetElasticClient();
            // Each scroll page asks for up to 5000 documents. For example, 12000 hits take the
            // first search plus two scroll calls: 5000, then 10000, then 12000 collected.
            int PageSize = 5000;

            // The query is built by BuildQueryContainerAdvanced from searchBO and userInfo. The
            // results are sorted by NGAY_SINH descending with DOI_TUONG_2_ID descending as a tie
            // breaker. The 2m argument keeps the scroll context alive between page requests.
            var searchResult = conn.Search<CommonBusiness.Elasticsearch.DoiTuongBO>(query =>
                 query.Index(defaultIndex)
                 .Type("doi_tuong_2")
                 .Size(PageSize)
                 .Scroll("2m")
                 .Query(q =>
                     this.BuildQueryContainerAdvanced(q, searchBO, userInfo,true))
                     .Sort(q => q.Descending(f => f.NGAY_SINH ).Descending(f => f.DOI_TUONG_2_ID))
             );



            // Total is the hit count reported by the first response, and it is the target the loop
            // below compares against.
            decimal TotalPage = searchResult.Total;
            var docs = searchResult.Documents;
            // Stops once the collected count reaches the total hit count or a page comes back
            // empty. Union drops documents equal to ones already kept, so repeated documents keep
            // the count below the total and the loop runs again.
            while (TotalPage > (decimal)docs.Count)
            {
                // Every scroll request uses the ScrollId from the initial search response and asks
                // for the context to be kept for another 2 minutes.
                var scrollResult = conn.Scroll<CommonBusiness.Elasticsearch.DoiTuongBO>("2m", searchResult.ScrollId);
                // An empty page means the cursor has nothing more to return, so the loop ends even
                // though fewer documents than Total were collected.
                if (!scrollResult.Documents.Any())
                {
                    break;
                }
                // Union returns the old documents first and then the new ones, so the sort order
                // from Elasticsearch is kept across pages.
                docs = docs.Union(scrollResult.Documents).ToList();
            }


            // This needs an AutoMapper map between DoiTuongBO and DOI_TUONG_2 to be registered
            // before the call. The result holds one DOI_TUONG_2 per collected document.
            return Mapper.Map<List<CommonBusiness.Elasticsearch.DoiTuongBO>, List<DOI_TUONG_2>>(docs.ToList());

        }

    }

}
