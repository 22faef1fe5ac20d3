/*
 * Builds and runs one SQL report that counts basic-vaccine doses per antigen and children under
 * one year old for each location at the chosen administrative level. A list of all locations from
 * BuildQueryAllLocations drives the query. Two LEFT JOINs add to it: dose totals pivoted from the
 * BC_02_01_TRUNGGIAN table over a date range, and under-one counts from DOI_TUONG_2 grouped by
 * location. The level in CAP_ID decides both the grouping column and the parent filter. The helper
 * fragments and the bound parameters must agree on the names LocationId and PARENTID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Business;
using Dapper;
using Business.CommonBusiness.BaoCao;
using System.Globalization;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per location, taken from the AllLocation subquery, with every count
        /// column filled in. Locations that have no dose or child rows get zeros instead of being
        /// dropped.
        /// </summary>
        public List<TCTEVacXinCoBanTheoKhangNguyen> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyenFromTempTable(BaoCaoSearchBO SearchParam)
        {
            // Name of the BC_02_01_TRUNGGIAN column that dose rows are grouped and joined on. The
            // trailing spaces keep it apart from the SQL text it is spliced into.
            string locationId = "";
            // Extra predicate that limits dose rows to one parent unit; it stays empty at the top
            // levels.
            string whereParentId = "";

            // Levels 0 and 1 group by province with no parent filter. Level 2 groups by district
            // within the province PARENTID, and level 3 groups by commune within the district
            // PARENTID.
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1 )
            {
                locationId = "TINH_ID ";
            } else if (SearchParam.CAP_ID == 2)
            {
                locationId = "HUYEN_ID ";
                whereParentId = " AND bc.TINH_ID = :PARENTID ";

            } else if (SearchParam.CAP_ID == 3)
            {
                locationId = "XA_ID  ";                
                whereParentId = " AND bc.HUYEN_ID = :PARENTID ";
                
            }else if (SearchParam.CAP_ID == 4)
            {
                // Level 4 also groups by commune but filters on XA_ID itself, so at most one
                // commune row comes back.
                locationId = "XA_ID ";               
                whereParentId = " AND bc.XA_ID = :PARENTID ";
            }

            // nvl(...,0) turns the NULLs from unmatched LEFT JOIN rows into zero counts, so every
            // location row has numbers in every column.
            var QUERY = @"SELECT AllLocation.LocationId                                  AS DIA_PHUONG_ID,
                                AllLocation.TEN_DIA_PHUONG      AS TEN_DIA_PHUONG,
                                nvl(DATA3.SO_TRE_DUOI_1T,0)            AS SO_TRE_DUOI_1_TUOI,
                                nvl(bctc.TCDD,0)                       AS TCDD,
                                nvl(bctc.SO_TIEM_DU_8MUI,0)            AS SO_TIEM_DU_8MUI,
                                nvl(bctc.PHONG_UVSS,0)                 AS PHONG_UVSS,
                                nvl(bctc.BCG,0)                        AS BCG,
                                nvl(bctc.VGBSS_TRUOC_24,0)             AS VGBSS_TRUOC_24,
                                nvl(bctc.VGBSS_SAU_24,0)               AS VGBSS_SAU_24,
                                nvl(bctc.VGB1,0)                       AS VGB1,
                                nvl(bctc.VGB2,0)                       AS VGB2,
                                nvl(bctc.VGB3,0)                       AS VGB3,
                                nvl(bctc.VGB4,0)                       AS VGB4,
                                nvl(bctc.OPV1,0)                       AS OPV1,
                                nvl(bctc.OPV2,0)                       AS OPV2,
                                nvl(bctc.OPV3_PLUS,0)                  AS OPV3_PLUS,
                                
                                nvl(bctc.IPV1,0)                       AS IPV1,
                                nvl(bctc.IPV2,0)                       AS IPV2,
                                nvl(bctc.IPV3_PLUS,0)                  AS IPV3_PLUS,
                                nvl(bctc.DU_BL,0)                      AS DU_BL,
                                nvl(bctc.BACHHAU1,0)                   AS BACHHAU1,
                                nvl(bctc.BACHHAU2,0)                   AS BACHHAU2,
                                nvl(bctc.BACHHAU3,0)                   AS BACHHAU3,
                                nvl(bctc.HOGA1,0)                      AS HOGA1,
                                nvl(bctc.HOGA2,0)                      AS HOGA2,
                                nvl(bctc.HOGA3,0)                      AS HOGA3,
                                nvl(bctc.UONVAN1,0)                    AS UONVAN1,
                                nvl(bctc.UONVAN2,0)                    AS UONVAN2,
                                nvl(bctc.UONVAN3,0)                    AS UONVAN3,
                                nvl(bctc.HIB1,0)                       AS HIB1,
                                nvl(bctc.HIB2,0)                       AS HIB2,
                                nvl(bctc.HIB3,0)                       AS HIB3,
                                nvl(bctc.SOI,0)                        AS SOI"
                                ;

            // AllLocation is the driving side of both outer joins, so its LocationId and
            // TEN_DIA_PHUONG columns fix which rows the report has.
            QUERY = QUERY + " FROM" +  "(SELECT " + BuildQueryAllLocations(SearchParam) +") AllLocation ";            
            // Pivots antigen rows into columns: each CASE adds so_doi_tuong only for one
            // khang_nguyen code. For one location, rows ('BCG',5), ('BCG',3) and ('OPV1',2) give
            // BCG=8, OPV1=2 and 0 for the others. The date range uses the yyyyMMdd parameters
            // bound below.
            QUERY = QUERY + @" LEFT JOIN 
                    (select bc." + locationId + @" AS LocationId
                        , sum( case when bc.khang_nguyen = 'TCDD' then nvl(bc.so_doi_tuong,0) else 0 end) AS TCDD
                        , sum( case when bc.khang_nguyen = 'SO_TIEM_DU_8MUI' then nvl(bc.so_doi_tuong,0) else 0 end) AS SO_TIEM_DU_8MUI
                        , sum( case when bc.khang_nguyen = 'PHONG_UVSS' then nvl(bc.so_doi_tuong,0) else 0 end) AS PHONG_UVSS
                        , sum( case when bc.khang_nguyen = 'BCG' then nvl(bc.so_doi_tuong,0) else 0 end) AS BCG
                        , sum( case when bc.khang_nguyen = 'VGBSS_TRUOC_24' then nvl(bc.so_doi_tuong,0) else 0 end) AS VGBSS_TRUOC_24
                        , sum( case when bc.khang_nguyen = 'VGBSS_SAU_24' then nvl(bc.so_doi_tuong,0) else 0 end) AS VGBSS_SAU_24
                        , sum( case when bc.khang_nguyen = 'VGB1' then nvl(bc.so_doi_tuong,0) else 0 end) AS VGB1
                        , sum( case when bc.khang_nguyen = 'VGB2' then nvl(bc.so_doi_tuong,0) else 0 end) AS VGB2
                        , sum( case when bc.khang_nguyen = 'VGB3' then nvl(bc.so_doi_tuong,0) else 0 end) AS VGB3
                        , sum( case when bc.khang_nguyen = 'VGB4' then nvl(bc.so_doi_tuong,0) else 0 end) AS VGB4
                        , sum( case when bc.khang_nguyen = 'OPV1' then nvl(bc.so_doi_tuong,0) else 0 end) AS OPV1
                        , sum( case when bc.khang_nguyen = 'OPV2' then nvl(bc.so_doi_tuong,0) else 0 end) AS OPV2
                        , sum( case when bc.khang_nguyen = 'OPV3_PLUS' then nvl(bc.so_doi_tuong,0) else 0 end) AS OPV3_PLUS
                        , sum( case when bc.khang_nguyen = 'IPV1' then nvl(bc.so_doi_tuong,0) else 0 end) AS IPV1
                        , sum( case when bc.khang_nguyen = 'IPV2' then nvl(bc.so_doi_tuong,0) else 0 end) AS IPV2
                        , sum( case when bc.khang_nguyen = 'IPV3_PLUS' then nvl(bc.so_doi_tuong,0) else 0 end) AS IPV3_PLUS
                        , sum( case when bc.khang_nguyen = 'DU_BL' then nvl(bc.so_doi_tuong,0) else 0 end) AS DU_BL
                        , sum( case when bc.khang_nguyen = 'BACHHAU1' then nvl(bc.so_doi_tuong,0) else 0 end) AS BACHHAU1
                        , sum( case when bc.khang_nguyen = 'BACHHAU2' then nvl(bc.so_doi_tuong,0) else 0 end) AS BACHHAU2
                        , sum( case when bc.khang_nguyen = 'BACHHAU3' then nvl(bc.so_doi_tuong,0) else 0 end) AS BACHHAU3
                        , sum( case when bc.khang_nguyen = 'HOGA1' then nvl(bc.so_doi_tuong,0) else 0 end) AS HOGA1
                        , sum( case when bc.khang_nguyen = 'HOGA2' then nvl(bc.so_doi_tuong,0) else 0 end) AS HOGA2
                        , sum( case when bc.khang_nguyen = 'HOGA3' then nvl(bc.so_doi_tuong,0) else 0 end) AS HOGA3
                        , sum( case when bc.khang_nguyen = 'UONVAN1' then nvl(bc.so_doi_tuong,0) else 0 end) AS UONVAN1
                        , sum( case when bc.khang_nguyen = 'UONVAN2' then nvl(bc.so_doi_tuong,0) else 0 end) AS UONVAN2
                        , sum( case when bc.khang_nguyen = 'UONVAN3' then nvl(bc.so_doi_tuong,0) else 0 end) AS UONVAN3
                        , sum( case when bc.khang_nguyen = 'HIB1' then nvl(bc.so_doi_tuong,0) else 0 end) AS HIB1
                        , sum( case when bc.khang_nguyen = 'HIB2' then nvl(bc.so_doi_tuong,0) else 0 end) AS HIB2
                        , sum( case when bc.khang_nguyen = 'HIB3' then nvl(bc.so_doi_tuong,0) else 0 end) AS HIB3
                        , sum( case when bc.khang_nguyen = 'SOI' then nvl(bc.so_doi_tuong,0) else 0 end) AS SOI
                 from BC_02_01_TRUNGGIAN bc      
                 WHERE bc.ngay >= :ngay_bc_tu_ngay and bc.ngay <= :ngay_bc_toi_ngay " + whereParentId +
            @" 
                 group by bc."+ locationId+ @" ORDER BY  bc." + locationId + @" ASC
                 ) bctc ON bctc.LocationId = AllLocation.LocationId ";

            //cac doi tuong duoi 1 tuoi tren dia phuong
            QUERY = QUERY + " LEFT JOIN(SELECT ";
            // The helper's text is followed directly by SUM. It must therefore supply the location
            // column, aliased LocationId for the DATA3 join, and end with a separator.
            QUERY = QUERY + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // Picks the birth year to count. When P_NAM is the current year N, children born in
            // N-1 are counted. For any other P_NAM, children born in P_NAM itself are counted.
            // Each matching child adds 1.
            QUERY = QUERY + @"  SUM (CASE WHEN EXTRACT (YEAR FROM sysdate) = :P_NAM AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM - 1 THEN 1 
                        WHEN EXTRACT (YEAR FROM sysdate) != :P_NAM AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T ";
            // DOI_TUONG_2 and COSOTIEMCHUNG are joined by the comma syntax, and the WHERE clause
            // below adds the join condition. The helper on the next line appends the location
            // table aliased l.
            QUERY = QUERY + @" FROM DOI_TUONG_2 sdt, COSOTIEMCHUNG cs ";
            QUERY = QUERY + BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // Keeps only child, facility and location rows whose IS_ACTIVE is 0, and children
            // whose NGUNG_THEO_DOI is 0 or NULL. The clause ends with "cs.XA_ID =", which the next
            // helper finishes.
            QUERY = QUERY + @" WHERE sdt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND l.IS_ACTIVE="+ 0 +
               "  AND sdt.IS_ACTIVE = "+ 0 + " AND NVL(sdt.NGUNG_THEO_DOI,0) = 0 AND cs.XA_ID  = ";
            // Supplies the right-hand side of cs.XA_ID = and any level-specific filter for the
            // under-one subquery.
            QUERY = QUERY + BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            // GROUP BY and ORDER BY come from helpers so they match the location column chosen in
            // the SELECT helper.
            QUERY = QUERY + "GROUP BY ";
            QUERY = QUERY + BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            QUERY = QUERY + BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // Joins the under-one counts on the shared LocationId alias. A location with no
            // tracked children gets 0 through the nvl in the outer SELECT.
            QUERY = QUERY + ") DATA3  ON DATA3.LocationId=AllLocation.LocationId ";
            var parms = new DynamicParameters();
            // PARENTID is bound whenever CAP_ID is above zero. Its value comes from
            // BuildQueryGetParentId. The dose subquery refers to it only at levels 2 to 4.
            if (SearchParam.CAP_ID > 0)
            {
                parms.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            // TU_NGAY and TOI_NGAY are bound as the raw dd/MM/yyyy strings, apart from the
            // reformatted dates used by the dose filter.
            parms.Add("TU_NGAY", SearchParam.TU_NGAY);
            parms.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            // ParseExact throws a FormatException if a date string does not match dd/MM/yyyy, so
            // the query is never run with a bad range.
            var FROM_DATE = DateTime.ParseExact(SearchParam.TU_NGAY, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            var TO_DATE = DateTime.ParseExact(SearchParam.TOI_NGAY, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            // yyyyMMdd text keeps calendar order under text comparison, which the >= and <= range
            // on bc.ngay depends on.
            parms.Add("ngay_bc_tu_ngay", FROM_DATE.ToString("yyyyMMdd"));
            parms.Add("ngay_bc_toi_ngay", TO_DATE.ToString("yyyyMMdd"));
            // P_NAM is bound once but referenced four times in the under-one CASE expression.
            parms.Add("P_NAM", SearchParam.YEAR);

            // Runs the assembled SQL through the base class Query helper. Result columns are
            // mapped by their aliases onto TCTEVacXinCoBanTheoKhangNguyen properties, then the
            // results are materialized into a list.
            return Query<TCTEVacXinCoBanTheoKhangNguyen>(QUERY, parms).ToList();
        }
    }
}
