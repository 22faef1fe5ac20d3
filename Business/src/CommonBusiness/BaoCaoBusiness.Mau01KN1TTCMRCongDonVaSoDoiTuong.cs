/*
 * Builds and runs Oracle report queries that count children in DOI_TUONG_2 per locality: those
 * fully vaccinated, those who completed polio doses, and infants under one year. Every query
 * left-joins a list of all localities (AllLocation) to an aggregate subquery (DATA2) grouped by
 * location. The Build* location helpers of this partial class supply the select, from, where,
 * group-by and order-by fragments of both parts. When CAP_ID is positive, parent ids from
 * BuildQueryGetParentId are bound. The _02 variants add or substitute explicit birth-date bounds.
 * The first four methods run through context.Database.SqlQuery with OracleParameter lists, and the
 * infant-count methods run through the Query helper with DynamicParameters.
 */
using Business.Business;
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per locality for children who are still followed and have a
        /// full-vaccination date in range. Only children born in YEAR-1 or YEAR count. SO_TCDD and
        /// SO_TIEM_DU_8MUI come from the joined aggregate.
        /// </summary>
        public List<TCTETCDD> LayDuLieuBaoCao_01KN1TTCMR_GetTCDD_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
        {
            // NVL2 turns a missing aggregate row into 0, so the LEFT JOIN keeps every locality
            // with zero counts. Removing it would return NULLs for places with no records.
            var sql = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, NVL2(DATA2.SO_TCDD,DATA2.SO_TCDD,0) AS SO_TCDD,NVL2(DATA2.SO_TIEM_DU_8MUI,DATA2.SO_TIEM_DU_8MUI,0) AS SO_TIEM_DU_8MUI ";
            sql += "FROM (SELECT ";
            // BuildQueryAllLocations supplies the column list and source of the outer locality
            // set. It must expose TEN_DIA_PHUONG and LocationId, because the outer SELECT and the
            // final join read both.
            sql += BuildQueryAllLocations(SearchParam);
            sql += ") AllLocation ";
            sql += " LEFT JOIN (SELECT ";
            // This fragment is followed directly by the SUM aggregate, so it must leave the select
            // list open for more items and must yield the LocationId column used by the join.
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // SO_TCDD counts only fully vaccinated rows, while SO_TIEM_DU_8MUI counts every row
            // that passed the filter.
            sql += " SUM (CASE WHEN c.TIEM_CHUNG_DAY_DU=1 THEN 1 ELSE 0 END) AS SO_TCDD,  COUNT (c.DOI_TUONG_2_ID) AS SO_TIEM_DU_8MUI ";
            sql += " FROM DOI_TUONG_2 c ";
            // The location FROM fragment comes after DOI_TUONG_2 c and must introduce the alias l,
            // because the WHERE clause below filters on l.IS_ACTIVE.
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The active flag 0 is concatenated as a literal rather than bound, so it does not
            // take a parameter slot.
            sql += " WHERE l.IS_ACTIVE=" + 0;
            // Rows are kept only when IS_ACTIVE is 0, for the location and the child alike.
            sql += "  AND c.IS_ACTIVE=" + 0;
            // The completion year is only bounded below by YEAR; the upper bound comes from
            // TOI_NGAY, compared by day because of the TRUNC.
            sql += "  AND c.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL AND "
                + " EXTRACT(year FROM c.NGAY_TIEM_CHUNG_DAY_DU) >= :YEAR "
                + "AND TRUNC(c.NGAY_TIEM_CHUNG_DAY_DU) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') "
                + " AND c.NGAY_SINH  >= TO_DATE('01/01/' || :Year_1, 'dd/MM/yyyy') "
                + "AND c.NGAY_SINH  < TO_DATE('01/01/' || :Year_2, 'dd/MM/yyyy') "
                + " AND NVL(c.NGUNG_THEO_DOI,0) = 0 "
                + " AND c.XA_DANG_KY_ID= ";
            // The WHERE fragment completes the c.XA_DANG_KY_ID= comparison left open above, so it
            // must begin with the value or column being compared.
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            // The ORDER BY fragment sits inside the DATA2 subquery, before the closing
            // parenthesis, not after the outer join.
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // A LocationId present in DATA2 but missing from AllLocation is dropped, because the
            // LEFT JOIN keeps only the rows of the left side.
            sql += ") DATA2 " // select count total data
                + " ON DATA2.LocationId=AllLocation.LocationId ";
            // Values are added in the order their placeholders occur in the text: YEAR, TOI_NGAY,
            // Year_1, Year_2, with the two optional parent ids before and after them.
            var parameters = new List<OracleParameter>();
            // PARENTID is bound only when CAP_ID is positive, which is assumed to match when the
            // location builders emit :PARENTID.
            if (SearchParam.CAP_ID > 0)
            {
                // BuildQueryGetParentId is called here and again for PARENTID2, so each slot gets
                // its own call on the same SearchParam.
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            // YEAR is only the floor for the completion year. With YEAR=2024 and TOI_NGAY
            // 15/02/2025, a completion on 10/02/2025 still counts.
            parameters.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            // TO_DATE reads TOI_NGAY with the DD/MM/YYYY mask, so its text must be in
            // day/month/year form.
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            // Year_1 and Year_2 frame births from 1 January of YEAR-1 up to, but not including, 1
            // January of YEAR+1. Example: YEAR=2024 admits births from 2023-01-01 through
            // 2024-12-31.
            parameters.Add(new OracleParameter("Year_1", SearchParam.YEAR - 1));
            parameters.Add(new OracleParameter("Year_2", SearchParam.YEAR + 1));
            // This check repeats the first one, so PARENTID and PARENTID2 are either both bound or
            // both absent.
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }

            // SqlQuery maps result columns to TCTETCDD properties by name, so the aliases
            // TEN_DIA_PHUONG, SO_TCDD and SO_TIEM_DU_8MUI are what the mapping reads.
            return context.Database.SqlQuery<TCTETCDD>(sql, parameters.ToArray()).ToList<TCTETCDD>();
        }
        /// <summary>
        /// Same counts as the method above, but the birth window comes from NGAYSINH_TU_NGAY and
        /// NGAYSINH_TOI_NGAY instead of YEAR. Both bounds are always written into the text, with no
        /// empty check.
        /// </summary>
        public List<TCTETCDD> LayDuLieuBaoCao_01KN1TTCMR_GetTCDD_CongDonByDiaPhuong_02(BaoCaoSearchBO SearchParam)
        {
            var sql = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, NVL2(DATA2.SO_TCDD,DATA2.SO_TCDD,0) AS SO_TCDD,NVL2(DATA2.SO_TIEM_DU_8MUI,DATA2.SO_TIEM_DU_8MUI,0) AS SO_TIEM_DU_8MUI ";
            sql += "FROM (SELECT ";
            sql += BuildQueryAllLocations(SearchParam);
            sql += ") AllLocation ";
            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sql += " SUM (CASE WHEN c.TIEM_CHUNG_DAY_DU=1 THEN 1 ELSE 0 END) AS SO_TCDD,  COUNT (c.DOI_TUONG_2_ID) AS SO_TIEM_DU_8MUI ";
            sql += " FROM DOI_TUONG_2 c ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            sql += " WHERE l.IS_ACTIVE=" + 0;
            sql += "  AND c.IS_ACTIVE=" + 0;
            sql += "  AND c.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL AND "
                + " EXTRACT(year FROM c.NGAY_TIEM_CHUNG_DAY_DU) >= :YEAR "
                + "AND TRUNC(c.NGAY_TIEM_CHUNG_DAY_DU) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') "
                + " AND c.NGAY_SINH >= TO_DATE(:P_NGAYSINH_TU_NGAY, 'dd/MM/yyyy') "
                + "AND c.NGAY_SINH < TO_DATE(:P_NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 "
                + " AND NVL(c.NGUNG_THEO_DOI,0) = 0 "
                + " AND c.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA2 " // select count total data
                + " ON DATA2.LocationId=AllLocation.LocationId ";
            var parameters = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            // YEAR is still bound here because the completion-year floor uses it, even though
            // births no longer depend on it.
            parameters.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            parameters.Add(new OracleParameter("P_NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY));
            // The upper birth bound is the day after NGAYSINH_TOI_NGAY and is exclusive.
            // NGAYSINH_TOI_NGAY 31/12/2023 admits births up to 31/12/2023 23:59 and rejects
            // 01/01/2024 00:00.
            parameters.Add(new OracleParameter("P_NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }

            return context.Database.SqlQuery<TCTETCDD>(sql, parameters.ToArray()).ToList<TCTETCDD>();
        }
        /// <summary>
        /// Counts per locality the children with DU_MUI_BAI_LIET = 1 among those still followed who
        /// have a polio completion date in the window. No birth-date filter applies here.
        /// </summary>
        public List<TCTEIPV> LayDuLieuBaoCao_01KN1TTCMR_GetIPV_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
        {
            var sql = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, NVL2(DATA2.SO_IPV,DATA2.SO_IPV,0) AS SO_IPV ";
            sql += "FROM (SELECT ";
            sql += BuildQueryAllLocations(SearchParam);
            sql += ") AllLocation ";
            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // Rows that have a completion date but a flag other than 1 still pass the WHERE clause
            // and add 0, so a locality can appear in DATA2 with SO_IPV 0.
            sql += " SUM (CASE WHEN c.DU_MUI_BAI_LIET=1 THEN 1 ELSE 0 END) AS SO_IPV ";
            sql += " FROM DOI_TUONG_2 c ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            sql += " WHERE l.IS_ACTIVE=" + 0;
            sql += "  AND c.IS_ACTIVE=" + 0;
            // TRUNC with 'year' moves TU_NGAY to 1 January of its year, so TU_NGAY 15/06/2024
            // becomes 01/01/2024. Adding 1 to TOI_NGAY keeps every time on its last day, so
            // TOI_NGAY 30/06/2024 admits 30/06/2024 23:59.
            sql += "  AND c.NGAY_DU_MUI_BAI_LIET IS NOT NULL AND "
                + " c.NGAY_DU_MUI_BAI_LIET >= TRUNC(To_Date(:TU_NGAY, 'DD/MM/YYYY'),'year') "
                + "AND c.NGAY_DU_MUI_BAI_LIET <  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1 "
                + " AND NVL(c.NGUNG_THEO_DOI,0) = 0 "
                + " AND c.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA2 " // select count total data
                + " ON DATA2.LocationId=AllLocation.LocationId ";
            var parameters = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            // Apart from the parent ids, only TU_NGAY and TOI_NGAY are bound, because this query
            // has no year placeholder.
            parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }

            return context.Database.SqlQuery<TCTEIPV>(sql, parameters.ToArray()).ToList<TCTEIPV>();
        }
        /// <summary>
        /// Same polio count with an added birth-date window that always runs from NGAYSINH_TU_NGAY
        /// to the end of NGAYSINH_TOI_NGAY. The completion-date window is unchanged.
        /// </summary>
        public List<TCTEIPV> LayDuLieuBaoCao_01KN1TTCMR_GetIPV_CongDonByDiaPhuong_02(BaoCaoSearchBO SearchParam)
        {
            var sql = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, NVL2(DATA2.SO_IPV,DATA2.SO_IPV,0) AS SO_IPV ";
            sql += "FROM (SELECT ";
            sql += BuildQueryAllLocations(SearchParam);
            sql += ") AllLocation ";
            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sql += " SUM (CASE WHEN c.DU_MUI_BAI_LIET=1 THEN 1 ELSE 0 END) AS SO_IPV ";
            sql += " FROM DOI_TUONG_2 c ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            sql += " WHERE l.IS_ACTIVE=" + 0;
            sql += "  AND c.IS_ACTIVE=" + 0;
            sql += "  AND c.NGAY_DU_MUI_BAI_LIET IS NOT NULL AND "
                + " c.NGAY_DU_MUI_BAI_LIET >= TRUNC(To_Date(:TU_NGAY, 'DD/MM/YYYY'),'year') "
                + "AND c.NGAY_DU_MUI_BAI_LIET <  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1 "
                + " AND c.NGAY_SINH >= TO_DATE(:P_NGAYSINH_TU_NGAY, 'dd/MM/yyyy') "
                + "AND c.NGAY_SINH < TO_DATE(:P_NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 "
                + " AND NVL(c.NGUNG_THEO_DOI,0) = 0 "
                + " AND c.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA2 " // select count total data
                + " ON DATA2.LocationId=AllLocation.LocationId ";
            var parameters = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            // The birth bounds are added after the completion-date values, matching their order in
            // the WHERE text.
            parameters.Add(new OracleParameter("P_NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY));
            parameters.Add(new OracleParameter("P_NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }

            return context.Database.SqlQuery<TCTEIPV>(sql, parameters.ToArray()).ToList<TCTEIPV>();
        }
        /// <summary>
        /// Counts infants per locality among children still followed at active facilities that lie
        /// in the locality, using the year rule in the CASE below.
        /// </summary>
        public List<BaoCaoSoDoiTuongBO> LayDuLieuBaoCao_01KN1TTCMR_SoDoiTuong(BaoCaoSearchBO SearchParam)
        {
            // YEAR is written into the SQL text as an integer for the NAM column. The other id
            // columns are fixed at 0.
            var sql = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, 0 AS BAO_CAO_ID,  0 AS XA_ID , 0 AS CO_SO_ID, " + (SearchParam.YEAR.ToString()) + " AS NAM, "
                + " NVL2(DATA2.SO_TRE_DUOI_1T,DATA2.SO_TRE_DUOI_1T,0) AS SO_TRE_DUOI_1T ";
            sql += " FROM (SELECT ";
            sql += BuildQueryAllLocations(SearchParam);
            sql += ") AllLocation ";
            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // When the current year equals YEAR, infants are those born in YEAR-1; for any other
            // YEAR they are those born in YEAR itself. Example: run in 2024 with YEAR=2024 counts
            // births in 2023, while YEAR=2022 counts births in 2022.
            sql += "  SUM (CASE WHEN EXTRACT (YEAR FROM sysdate) = :P_NAM1 "
                + " AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM2 - 1 THEN 1 "
                + " WHEN EXTRACT (YEAR FROM sysdate) != :P_NAM3 "
                + " AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM4 THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T ";
            // Here the child table is aliased sdt and the facility table cs. The location FROM
            // fragment follows them and again supplies the alias l.
            sql += " FROM DOI_TUONG_2 sdt, COSOTIEMCHUNG cs ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);

            // The old-style comma join links each record to its facility. Only active facilities
            // count, and the locality is matched through the facility's XA_ID rather than the
            // child's registration.
            sql += " WHERE sdt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND l.IS_ACTIVE=" + 0;

            sql += "  AND sdt.IS_ACTIVE = " + 0;
            // NVL maps a null NGUNG_THEO_DOI to 0, so children with no stop flag are kept.
            sql += " AND NVL(sdt.NGUNG_THEO_DOI,0) = 0 AND cs.XA_ID  = ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA2 " // select count total data
                + " ON DATA2.LocationId=AllLocation.LocationId ";

            // DynamicParameters are added by name, one per placeholder name used in the text.
            DynamicParameters parameters = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add("PARENTID",BuildQueryGetParentId(SearchParam));
            }
            // The same year is bound four times because each placeholder in the CASE has its own
            // name; all four must carry the same value.
            parameters.Add("P_NAM1", SearchParam.YEAR);
            parameters.Add("P_NAM2", SearchParam.YEAR);
            parameters.Add("P_NAM3", SearchParam.YEAR);
            parameters.Add("P_NAM4", SearchParam.YEAR);
           
            try
            {
                // This first call's result is discarded and any exception it throws is swallowed;
                // the query is then run again below, so a failure there still reaches the caller.
                Query<BaoCaoSoDoiTuongBO>(sql, parameters, null, true, null, System.Data.CommandType.Text).ToList();
            }
            catch (Exception)
            {
            }

            return Query<BaoCaoSoDoiTuongBO>(sql, parameters, null, true, null, System.Data.CommandType.Text).ToList();
        }
        /// <summary>
        /// The counting rule for SO_TRE_DUOI_1T depends on LOAI_BAO_CAO. The joins, the active
        /// filters and the facility locality match are the same as in the single-year method.
        /// </summary>
        public List<BaoCaoSoDoiTuongBO> LayDuLieuBaoCao_01KN1TTCMR_SoDoiTuong_02(BaoCaoSearchBO SearchParam)
        {
            var sql = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, 0 AS BAO_CAO_ID,  0 AS XA_ID , 0 AS CO_SO_ID, " + (SearchParam.YEAR.ToString()) + " AS NAM, "
                + " NVL2(DATA2.SO_TRE_DUOI_1T,DATA2.SO_TRE_DUOI_1T,0) AS SO_TRE_DUOI_1T ";
            sql += " FROM (SELECT ";
            sql += BuildQueryAllLocations(SearchParam);
            sql += ") AllLocation ";

            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // The parameter object is created before the branch, so each branch can add only the
            // values its CASE needs.
            DynamicParameters parameters = new DynamicParameters();
            // LOAI_BAO_CAO of 1 counts births in an inclusive date range; every other value uses
            // the year rule from the single-year variant.
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                // BETWEEN is inclusive on both ends, but TO_DATE yields midnight, so a birth
                // stored with a time on the last day falls outside the range.
                sql += "  SUM (CASE WHEN sdt.NGAY_SINH BETWEEN TO_DATE(:NGAY_SINH_TU_NGAY, 'dd/MM/yyyy') and TO_DATE(:NGAY_SINH_TOI_NGAY, 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T ";
                // Births outside the range still pass the WHERE clause and add 0. With the range
                // 01/01/2023 to 31/12/2023, a birth on 15/05/2023 adds 1 and one on 02/01/2024
                // adds 0.
                parameters.Add("NGAY_SINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                parameters.Add("NGAY_SINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);
            }
            else
            {
                // This is the same year rule as the single-year method, and its four P_NAM values
                // are added after the query text is complete.
                sql += "  SUM (CASE WHEN EXTRACT (YEAR FROM sysdate) = :P_NAM1 "
                + " AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM2 - 1 THEN 1 "
                + " WHEN EXTRACT (YEAR FROM sysdate) != :P_NAM3 "
                + " AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM4 THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T ";
            }
            
            sql += " FROM DOI_TUONG_2 sdt, COSOTIEMCHUNG cs ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);

            sql += " WHERE sdt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND l.IS_ACTIVE=" + 0;

            sql += "  AND sdt.IS_ACTIVE = " + 0;
            sql += " AND NVL(sdt.NGUNG_THEO_DOI,0) = 0 AND cs.XA_ID  = ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA2 " // select count total data
                + " ON DATA2.LocationId=AllLocation.LocationId ";

            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            // These year parameters are added even when the birth-date branch leaves no
            // placeholder for them.
            parameters.Add("P_NAM1", SearchParam.YEAR);
            parameters.Add("P_NAM2", SearchParam.YEAR);
            parameters.Add("P_NAM3", SearchParam.YEAR);
            parameters.Add("P_NAM4", SearchParam.YEAR);
            // vals1 is returned only after a successful query, because the catch block rethrows.
            List<BaoCaoSoDoiTuongBO> vals1 = new List<BaoCaoSoDoiTuongBO>();
            try
            {
                // The command timeout is 20 seconds. On a timeout or any other failure, the error
                // is written to the console and rethrown.
                vals1 = Query<BaoCaoSoDoiTuongBO>(sql, parameters, null, true, 20, CommandType.Text).ToList();
            }
            catch (Exception e)
            {

                // The same two lines are printed for every exception type, not only timeouts,
                // before it is rethrown.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e);
                throw;
            }


            return vals1;
        }
        /// <summary>
        /// cnn is read only for NIIS_VALUE inside the try block. A null cnn throws there after the
        /// SQL is built, and the exception is logged and rethrown.
        /// </summary>
        public List<BaoCaoSoDoiTuongBO> LayDuLieuBaoCao_01KN1TTCMR_SoDoiTuong_02(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            var sql = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, 0 AS BAO_CAO_ID,  0 AS XA_ID , 0 AS CO_SO_ID, " + (SearchParam.YEAR.ToString()) + " AS NAM, "
                + " NVL2(DATA2.SO_TRE_DUOI_1T,DATA2.SO_TRE_DUOI_1T,0) AS SO_TRE_DUOI_1T ";
            sql += " FROM (SELECT ";
            sql += BuildQueryAllLocations(SearchParam);
            sql += ") AllLocation ";

            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            DynamicParameters parameters = new DynamicParameters();
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                sql += "  SUM (CASE WHEN sdt.NGAY_SINH BETWEEN TO_DATE(:NGAY_SINH_TU_NGAY, 'dd/MM/yyyy') and TO_DATE(:NGAY_SINH_TOI_NGAY, 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T ";
                parameters.Add("NGAY_SINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                parameters.Add("NGAY_SINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);
            }
            else
            {
                sql += "  SUM (CASE WHEN EXTRACT (YEAR FROM sysdate) = :P_NAM1 "
                + " AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM2 - 1 THEN 1 "
                + " WHEN EXTRACT (YEAR FROM sysdate) != :P_NAM3 "
                + " AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM4 THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T ";
            }

            sql += " FROM DOI_TUONG_2 sdt, COSOTIEMCHUNG cs ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);

            sql += " WHERE sdt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND l.IS_ACTIVE=" + 0;

            sql += "  AND sdt.IS_ACTIVE = " + 0;
            sql += " AND NVL(sdt.NGUNG_THEO_DOI,0) = 0 AND cs.XA_ID  = ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA2 " // select count total data
                + " ON DATA2.LocationId=AllLocation.LocationId ";

            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            parameters.Add("P_NAM1", SearchParam.YEAR);
            parameters.Add("P_NAM2", SearchParam.YEAR);
            parameters.Add("P_NAM3", SearchParam.YEAR);
            parameters.Add("P_NAM4", SearchParam.YEAR);
            List<BaoCaoSoDoiTuongBO> vals1 = new List<BaoCaoSoDoiTuongBO>();
            try
            {
                // Same as the single-argument overload except that the query runs against the
                // connection chosen by cnn.NIIS_VALUE.
                vals1 = Query<BaoCaoSoDoiTuongBO>(sql,cnn.NIIS_VALUE, parameters, null, true, 20, CommandType.Text).ToList();
            }
            catch (Exception e)
            {

                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e);
                throw;
            }


            return vals1;
        }
    }
}
