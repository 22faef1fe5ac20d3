/*
 * Builds Oracle SQL text for the TCTE03TCMR vaccination report and runs it through the Entity
 * Framework context as raw queries mapped to TCTEMau03TCMR rows. CAP_ID picks the level being
 * reported (0 and 1 use TINH, 2 uses HUYEN, 3 and 4 use XA), and every fragment builder aliases
 * that level's table as l, so the SELECT, FROM, WHERE, GROUP BY and ORDER BY pieces join up. Each
 * report lists every active location at that level with zero counts, then fills in counts
 * aggregated from LICH_SU_TIEM_2 and DOI_TUONG_2. This happens either through an SQL LEFT JOIN or
 * by merging two result lists in C# keyed by TEN_DIA_PHUONG. Parent filters use the :PARENTID
 * placeholder, whose value comes from BuildQueryGetParentId.
 */
using System.Collections.Generic;
using System.Linq;
using Business.Business;
using Model;
using Oracle.ManagedDataAccess.Client;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns the body of a location-list subquery without the leading SELECT, which callers
        /// add before it. It is already ordered by the level's id. CAP_ID 0 lists all active TINH
        /// rows and also exposes VUNG_MIEN, while levels 1 to 4 narrow the list to children of
        /// :PARENTID. Level 4 matches XA_ID to the parent value itself, so at most one row comes
        /// back. Any other CAP_ID contributes only the ORDER BY part.
        /// </summary>
        private string BuildQueryAllLocations(BaoCaoSearchBO SearchParam)
        {
            string queriy = "";
            if (SearchParam.CAP_ID == 0)
            {
                queriy = queriy + "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG , l.VUNG_MIEN AS VUNG_MIEN_ID  FROM TINH l WHERE l.IS_ACTIVE=" + 0 + "  ";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                queriy = queriy + "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG   FROM TINH l WHERE l.IS_ACTIVE=" + 0 + "  AND l.VUNG_MIEN=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                queriy = queriy + "l.HUYEN_ID AS LocationId, l.TENHUYEN AS TEN_DIA_PHUONG   FROM HUYEN l WHERE l.IS_ACTIVE=" + 0 + "  AND l.TINH_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                queriy = queriy + "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG   FROM XA l WHERE l.IS_ACTIVE=" + 0 + "  AND l.HUYEN_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                queriy = queriy + "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG   FROM XA l WHERE l.IS_ACTIVE=" + 0 + "  AND l.XA_ID=:PARENTID ";
            }
            // The ORDER BY uses the same CAP_ID mapping, so it always names a column of the l
            // table chosen above.
            queriy = queriy + BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            return queriy;
        }
        /// <summary>
        /// Same location list as BuildQueryAllLocations, but the parent id is written into the SQL
        /// as a number instead of the :PARENTID bind placeholder. The query it returns therefore
        /// needs no parameters. For example, CAP_ID 2 with TINH_ID 5 gives "... FROM HUYEN l WHERE
        /// l.IS_ACTIVE=0 AND l.TINH_ID=5 ORDER BY l.HUYEN_ID ASC".
        /// </summary>
        private string BuildQueryAllLocationsEdit(BaoCaoSearchBO SearchParam)
        {
            string queriy = "";
            if (SearchParam.CAP_ID == 0)
            {
                queriy = queriy + "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG , l.VUNG_MIEN AS VUNG_MIEN_ID  FROM TINH l WHERE l.IS_ACTIVE=" + 0 + "  ";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                // Inside these branches CAP_ID is already 1 to 4, so the ternary always takes the
                // BuildQueryGetParentId path.
                queriy = queriy + "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG   FROM TINH l WHERE l.IS_ACTIVE=" + 0 + "  AND l.VUNG_MIEN=" + (SearchParam.CAP_ID > 0 ? BuildQueryGetParentId(SearchParam).ToString() : "") + " ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                queriy = queriy + "l.HUYEN_ID AS LocationId, l.TENHUYEN AS TEN_DIA_PHUONG   FROM HUYEN l WHERE l.IS_ACTIVE=" + 0 + "  AND l.TINH_ID=" + (SearchParam.CAP_ID > 0 ? BuildQueryGetParentId(SearchParam).ToString() : "") + " ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                queriy = queriy + "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG   FROM XA l WHERE l.IS_ACTIVE=" + 0 + "  AND l.HUYEN_ID=" + (SearchParam.CAP_ID > 0 ? BuildQueryGetParentId(SearchParam).ToString() : "") + " ";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                queriy = queriy + "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG   FROM XA l WHERE l.IS_ACTIVE=" + 0 + "  AND l.XA_ID=" + (SearchParam.CAP_ID > 0 ? BuildQueryGetParentId(SearchParam).ToString() : "") + " ";
            }
            queriy = queriy + BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            return queriy;
        }
        /// <summary>
        /// Gives the leading SELECT columns of the aggregated subquery: the level's id as
        /// LocationId and its name as TEN_DIA_PHUONG. It ends with ", " because the caller appends
        /// the aggregated data columns straight after it. CAP_ID 0 and 1 both report at TINH level.
        /// </summary>
        private string BuildQuerySelectLocationsForLichSuTiem(BaoCaoSearchBO SearchParam)
        {
            string queriy = "";
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)
            {
                queriy = queriy + "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG , ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                queriy = queriy + "l.HUYEN_ID AS LocationId, l.TENHUYEN AS TEN_DIA_PHUONG , ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                queriy = queriy + "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG , ";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                queriy = queriy + "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG , ";
            }
            return queriy;
        }
        /// <summary>
        /// Gives extra comma-separated tables that the caller appends after "DOI_TUONG_2 dt,
        /// LICH_SU_TIEM_2 lst". The aliases match what the WHERE fragment expects. For CAP_ID 0 and
        /// 1, x/h/l/m cover XA, HUYEN, TINH and VUNG_MIEN. For 2, x/l/t cover XA, HUYEN and TINH.
        /// For 3, l/h cover XA and HUYEN. For 4, only XA is l.
        /// </summary>
        private string BuildQueryFromLocationsForLichSuTiem(BaoCaoSearchBO SearchParam)
        {
            string queriy = "";
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)
            {
                queriy = queriy + ",XA x,HUYEN h,VUNG_MIEN m, TINH l ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                queriy = queriy + ",XA x,HUYEN l,TINH t ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                queriy = queriy + ",XA l,HUYEN h ";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                queriy = queriy + ",XA l ";
            }
            return queriy;
        }
        private string BuildQueryFromLocationsForLichSuTiem_Join(BaoCaoSearchBO SearchParam)
        {
            string queriy = "";
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)
            {
                queriy = queriy + " \r\n                          join XA l on l.XA_ID = sdt.XA_ID\r\n                          join HUYEN h on h.HUYEN_ID = sdt.HUYEN_ID  \r\n                          join TINH l on l.TINH_ID = sdt.HUYEN_ID\r\n                          join VUNG_MIEN m on m.VUNG_MIEN = sdt.HUYEN_ID ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                queriy = queriy + " join XA l on l.XA_ID = sdt.XA_ID\r\n                          join HUYEN h on h.HUYEN_ID = sdt.HUYEN_ID  \r\n                          join TINH l on l.TINH_ID = sdt.HUYEN_ID \r\n                        ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                queriy = queriy + "join XA l on l.XA_ID = sdt.XA_ID\r\n                         join HUYEN h on h.HUYEN_ID = sdt.HUYEN_ID ";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                queriy = queriy + "join XA l on l.XA_ID = sdt.XA_ID ";
            }
            return queriy;
        }
        /// <summary>
        /// Continues a condition the caller leaves open, such as "dt.XA_DANG_KY_ID= " or "CS.XA_ID=
        /// ", which is why the text starts with a bare XA id column. For CAP_ID 2 the combined text
        /// reads "dt.XA_DANG_KY_ID= x.XA_ID AND x.HUYEN_ID=l.HUYEN_ID AND l.TINH_ID=t.TINH_ID AND
        /// t.TINH_ID=:PARENTID". That chains each commune row up to the HUYEN and TINH being
        /// filtered.
        /// </summary>
        private string BuildQueryWhereLocationsForLichSuTiem(BaoCaoSearchBO SearchParam)
        {
            string queriy = "";
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)
            {
                // CAP_ID 0 walks the chain XA to HUYEN to TINH to VUNG_MIEN with no parent filter.
                // CAP_ID 1 adds the VUNG_MIEN restriction below.
                queriy = queriy + " x.XA_ID AND x.HUYEN_ID=h.HUYEN_ID AND h.TINH_ID=l.TINH_ID AND l.VUNG_MIEN=m.VUNG_MIEN_ID ";
                if (SearchParam.CAP_ID == 1)
                {
                    queriy = queriy + " AND m.VUNG_MIEN_ID=:PARENTID ";
                }
            }
            else if (SearchParam.CAP_ID == 2)
            {
                queriy = queriy + " x.XA_ID AND x.HUYEN_ID=l.HUYEN_ID AND l.TINH_ID=t.TINH_ID AND t.TINH_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                queriy = queriy + " l.XA_ID AND l.HUYEN_ID=h.HUYEN_ID AND h.HUYEN_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                queriy = queriy + " l.XA_ID AND l.XA_ID=:PARENTID ";
            }
            return queriy;
        }
        /// <summary>
        /// GROUP BY must list the same id and name columns that
        /// BuildQuerySelectLocationsForLichSuTiem selects, so the two methods share the same CAP_ID
        /// grouping.
        /// </summary>
        private string BuildQueryGroupByLocationsForLichSuTiem(BaoCaoSearchBO SearchParam)
        {
            string queriy = "";
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)
            {
                queriy = queriy + " l.TINH_ID,l.TENTINH ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                queriy = queriy + " l.HUYEN_ID,l.TENHUYEN ";
            }
            else if (SearchParam.CAP_ID == 3 || SearchParam.CAP_ID == 4)
            {
                queriy = queriy + " l.XA_ID,l.TENXA ";
            }
            return queriy;
        }
        /// <summary>
        /// Returns " ORDER BY " followed by the level's id column. For a CAP_ID outside 0 to 4 the
        /// keyword has no column after it.
        /// </summary>
        private string BuildQueryOrderByLocationsForLichSuTiem(BaoCaoSearchBO SearchParam)
        {
            string queriy = " ORDER BY ";
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)
            {
                queriy = queriy + " l.TINH_ID ASC ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                queriy = queriy + " l.HUYEN_ID ASC ";
            }
            else if (SearchParam.CAP_ID == 3 || SearchParam.CAP_ID == 4)
            {
                queriy = queriy + " l.XA_ID ASC ";
            }
            return queriy;
        }
        /// <summary>
        /// Maps CAP_ID to the search field that filters the level above the reported one. CAP_ID 1
        /// uses VUNG_MIEN_ID, 2 uses TINH_ID, 3 uses HUYEN_ID and 4 uses XA_ID itself. For example,
        /// CAP_ID 3 with HUYEN_ID 42 binds :PARENTID to 42.
        /// </summary>
        private int BuildQueryGetParentId(BaoCaoSearchBO SearchParam)
        {
            if (SearchParam.CAP_ID == 1)
            {
                return SearchParam.VUNG_MIEN_ID;
            }
            else if (SearchParam.CAP_ID == 2)
            {
                return SearchParam.TINH_ID;
            }
            else if (SearchParam.CAP_ID == 3)
            {
                return SearchParam.HUYEN_ID;
            }
            else if (SearchParam.CAP_ID == 4)
            {
                return SearchParam.XA_ID;
            }
            // CAP_ID 0 and unknown levels return 0. Callers only bind a parent value when CAP_ID >
            // 0.
            return 0;
        }
        /// <summary>
        /// Runs a single SQL statement for the given date range. All locations (AllLocation) LEFT
        /// JOIN per-location dose counts (DATA2), so locations with no matching doses still appear
        /// with counts turned to 0. Doses are attributed through the subject's registered commune,
        /// dt.XA_DANG_KY_ID.
        /// </summary>
        public List<TCTEMau03TCMR> BaoCaoTCTE03TCMR(BaoCaoSearchBO SearchParam)
        {
            // The four SO_ columns are fixed zeros in the SQL, while MR through THUONGHAN come
            // from the joined data via BuildQuerySelectDataTCTE03FromJoin.
            string query = @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, 0 AS SO_TRE_18_THANG,  0 AS SO_DOI_TUONG_TIEM_VNNB_1_2 , 0 AS SO_DOI_TUONG_TIEM_VNNB_3, 0 AS SO_DOI_TUONG_TIEM_THUONG_HAN, ";
            query = query + BuildQuerySelectDataTCTE03FromJoin();
            query = query + "FROM (SELECT ";
            query = query + BuildQueryAllLocations(SearchParam);
            query = query + @") AllLocation ";
            query = query + @" LEFT JOIN (SELECT ";
            query = query + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query = query + BuildQuerySelectDataTCTE03FromTable();
            // The comma joins here are completed by the location tables from
            // BuildQueryFromLocationsForLichSuTiem and the join conditions from
            // BuildQueryWhereLocationsForLichSuTiem.
            query = query + " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst ";
            query = query + BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // Keeps only rows where the subject, the location and the dose are active,
            // TRANG_THAI_MUI_TIEM is 2, and the truncated dose day falls within the inclusive
            // range. TU_NGAY and TOI_NGAY are bound as given, so they must already use the
            // DD/MM/YYYY form that TO_DATE parses.
            query = query + " WHERE dt.IS_ACTIVE=" + 0 + " AND l.IS_ACTIVE=" + 0 + " "
                          + " AND lst.IS_ACTIVE=" + 0 + " "
                          + " AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID "
                          + " AND lst.NGAY_TIEM IS NOT NULL AND lst.VACXIN_ID IS NOT NULL AND " // Ngay tiem khac null,Vac xin Id  khac null
                          + "  (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) " // Ngay tiem nam trong khoang tu_ngay -den ngay 
                          + " AND dt.XA_DANG_KY_ID= ";
            // Appending this right after "dt.XA_DANG_KY_ID= " completes that comparison. Putting
            // any other text between them would break the statement.
            query = query + BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query = query + "GROUP BY ";
            query = query + BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query = query + BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // DATA2 is matched to AllLocation by LocationId. Both select the same id column for
            // the current CAP_ID.
            query = query + ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            // Parameters are added in the order their placeholders occur in the text: the parent
            // filter inside AllLocation, the two dates, then a second parent value for the filter
            // in the DATA2 WHERE clause.
            List<object> ListParam = new List<object>();
            if (SearchParam.CAP_ID > 0)
            {
                ListParam.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            ListParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            ListParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                ListParam.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            return context.Database.SqlQuery<TCTEMau03TCMR>(query, ListParam.ToArray()).ToList();
        }

        /// <summary>
        /// Returns every active location at the chosen level with every count column set to 0. The
        /// merging reports below use this list as their base.
        /// </summary>
        public List<TCTEMau03TCMR> BaoCaoTCTE03TCMR_ALLLocation(BaoCaoSearchBO SearchParam)
        {
            // The location columns and their filter repeat BuildQueryAllLocations, with SELECT
            // written inline here.
            string query = @"SELECT 0 AS SO_TRE_18_THANG,  0 AS SO_DOI_TUONG_TIEM_VNNB_1_2 , 0 AS SO_DOI_TUONG_TIEM_VNNB_3, 0 AS SO_DOI_TUONG_TIEM_THUONG_HAN,  0 AS MR,0 AS DPT4,0 AS VNNB1,0 AS VNNB2,0 AS VNNB3,0 AS THUONGHAN, ";
            if (SearchParam.CAP_ID == 0)
            {
                query = query + "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG , l.VUNG_MIEN AS VUNG_MIEN_ID  FROM TINH l WHERE l.IS_ACTIVE=" + 0 + "  ";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                query = query + "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG   FROM TINH l WHERE l.IS_ACTIVE=" + 0 + "  AND l.VUNG_MIEN=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                query = query + "l.HUYEN_ID AS LocationId, l.TENHUYEN AS TEN_DIA_PHUONG   FROM HUYEN l WHERE l.IS_ACTIVE=" + 0 + "  AND l.TINH_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                query = query + "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG   FROM XA l WHERE l.IS_ACTIVE=" + 0 + "  AND l.HUYEN_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 4)
            {
                query = query + "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG   FROM XA l WHERE l.IS_ACTIVE=" + 0 + "  AND l.XA_ID=:PARENTID ";
            }
            query = query + BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // Only the location filter needs a parameter, and for CAP_ID 0 there is none.
            List<object> ListParam = new List<object>();
            if (SearchParam.CAP_ID > 0)
            {
                ListParam.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            return context.Database.SqlQuery<TCTEMau03TCMR>(query, ListParam.ToArray()).ToList();
        }

        /// <summary>
        /// Counts doses given at a facility, where LOAI_CO_SO_TIEM is 0, and attributes them
        /// through the facility's commune, CS.XA_ID, instead of the subject's registered commune.
        /// It first loads the zero-filled location list. It then runs the aggregate query and
        /// replaces a location's zero row with the aggregated row that has the same TEN_DIA_PHUONG.
        /// If the aggregate returns nothing, the zero list is returned unchanged.
        /// </summary>
        public List<TCTEMau03TCMR> BaoCaoTCTE03TCMR_TIEM_TAI_CO_SO(BaoCaoSearchBO SearchParam)
        {
            // An empty location list ends the report early, so the aggregate query is never run.
            List<TCTEMau03TCMR> AllItem = BaoCaoTCTE03TCMR_ALLLocation(SearchParam);
            if (AllItem == null || AllItem.Count == 0)
            {
                return AllItem;
            }
            // Unlike the joined report, this statement has no outer location select, so the merge
            // below supplies locations with no doses.
            string query = @" SELECT  0 AS SO_TRE_18_THANG,  0 AS SO_DOI_TUONG_TIEM_VNNB_1_2 , 0 AS SO_DOI_TUONG_TIEM_VNNB_3, 0 AS SO_DOI_TUONG_TIEM_THUONG_HAN, ";
            query = query + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query = query + BuildQuerySelectDataTCTE03FromTable();
            query = query + " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, COSOTIEMCHUNG CS ";
            query = query + BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The date range is written as two inclusive comparisons on the truncated dose day.
            // This gives the same bounds as BETWEEN.
            query = query + " WHERE  dt.IS_ACTIVE=" + 0 + " AND l.IS_ACTIVE=" + 0 + ""
                          + " AND lst.IS_ACTIVE = " + 0 + ""
                          + "  AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID AND lst.TRANG_THAI_MUI_TIEM = 2 "
                          + " AND lst.NGAY_TIEM IS NOT NULL AND lst.VACXIN_ID IS NOT NULL AND " // Ngay tiem khac null,Vac xin Id  khac null
                          + "  TRUNC(lst.NGAY_TIEM) >= TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TRUNC(lst.NGAY_TIEM) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " // Ngay tiem nam trong khoang tu_ngay -den ngay 
                          + " AND lst.LOAI_CO_SO_TIEM = 0 " //Điểm tiêm tại cơ sở
                          + " AND lst.CO_SO_ID=CS.COSO_ID AND CS.XA_ID= ";
            query = query + BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query = query + "GROUP BY ";
            query = query + BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query = query + BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            List<object> ListParam = new List<object>();
            // The DateTime fields are formatted as dd/MM/yyyy to match the 'DD/MM/YYYY' mask in
            // TO_DATE.
            ListParam.Add(new OracleParameter("TU_NGAY", SearchParam.dtTU_NGAY.ToString("dd/MM/yyyy")));
            ListParam.Add(new OracleParameter("TOI_NGAY", SearchParam.dtTOI_NGAY.ToString("dd/MM/yyyy")));
            if (SearchParam.CAP_ID > 0)
            {
                ListParam.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            // An empty result means no location had qualifying doses, so every location keeps its
            // zero row.
            List<TCTEMau03TCMR> GetData = context.Database.SqlQuery<TCTEMau03TCMR>(query, ListParam.ToArray()).ToList();
            if (GetData == null || GetData.Count == 0)
            {
                return AllItem;
            }
            //Gán vào danh sách dữ liệu
            Dictionary<string, TCTEMau03TCMR> KqList = new Dictionary<string, TCTEMau03TCMR>();
            // Keys are location names. Two locations with the same TEN_DIA_PHUONG make
            // Dictionary.Add throw, and so does a null name.
            for (int i = 0; i < AllItem.Count; i++)
            {
                string DIA_PHUONG = AllItem.ElementAt(i).TEN_DIA_PHUONG;
                KqList.Add(DIA_PHUONG, AllItem.ElementAt(i));
            }
            //Update giá trị
            for (int i = 0; i < GetData.Count; i++)
            {
                // Aggregated rows whose name is not among the active locations are dropped. A
                // matching row replaces the zero row as a whole object.
                string DIA_PHUONG = GetData.ElementAt(i).TEN_DIA_PHUONG;
                if (KqList.ContainsKey(DIA_PHUONG))
                {
                    KqList[DIA_PHUONG] = GetData.ElementAt(i);
                }
            }
            // The merged rows are copied out of the dictionary into a list.
            List<TCTEMau03TCMR> KqListFinal = new List<TCTEMau03TCMR>();
            for (int i = 0; i < KqList.Count; i++)
            {
                KqListFinal.Add(KqList.ElementAt(i).Value);
            }
            return KqListFinal;
        }

        /// <summary>
        /// Year-to-date variant of BaoCaoTCTE03TCMR. It counts doses whose year equals :YEAR and
        /// whose day is on or before TOI_NGAY, using the same AllLocation LEFT JOIN DATA2
        /// structure.
        /// </summary>
        public List<TCTEMau03TCMR> BaoCaoTCTE03TCMR_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
        {
            string query = @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, 0 AS SO_TRE_18_THANG,  0 AS SO_DOI_TUONG_TIEM_VNNB_1_2 , 0 AS SO_DOI_TUONG_TIEM_VNNB_3, 0 AS SO_DOI_TUONG_TIEM_THUONG_HAN, ";
            query = query + BuildQuerySelectDataTCTE03FromJoin();
            query = query + "FROM (SELECT ";
            query = query + BuildQueryAllLocations(SearchParam);
            query = query + @") AllLocation ";
            query = query + @" LEFT JOIN (SELECT ";
            query = query + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query = query + BuildQuerySelectDataTCTE03FromTable();
            query = query + " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst ";
            query = query + BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // EXTRACT(year) sets the start of the year as the lower bound, and TOI_NGAY sets the
            // upper bound.
            query = query + " WHERE dt.IS_ACTIVE=" + 0 + " AND l.IS_ACTIVE=" + 0 + ""
                          + " AND lst.IS_ACTIVE = " + 0 + " "
                          + " AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID "
                          + " AND lst.NGAY_TIEM IS NOT NULL AND lst.VACXIN_ID IS NOT NULL AND " // Ngay tiem khac null,Vac xin Id  khac null
                          + "  EXTRACT(year FROM lst.NGAY_TIEM)=:YEAR " //NAM
                          + " AND TRUNC(lst.NGAY_TIEM) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " // Ngay tiem <= den ngay 
                          + " AND dt.XA_DANG_KY_ID= ";
            query = query + BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query = query + "GROUP BY ";
            query = query + BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query = query + BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            query = query + ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            List<object> ListParam = new List<object>();
            if (SearchParam.CAP_ID > 0)
            {
                ListParam.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            // Bound in placeholder order: parent filter, YEAR, TOI_NGAY, then the second parent
            // value.
            ListParam.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            ListParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                ListParam.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            return context.Database.SqlQuery<TCTEMau03TCMR>(query, ListParam.ToArray()).ToList();
        }

        /// <summary>
        /// Year-to-date facility variant that uses the same merge as
        /// BaoCaoTCTE03TCMR_TIEM_TAI_CO_SO. Doses must fall in :YEAR, be on or before TOI_NGAY, and
        /// have been given at a facility whose commune matches the location chain.
        /// </summary>
        public List<TCTEMau03TCMR> BaoCaoTCTE03TCMR_CongDonByDiaPhuong_TIEM_TAI_CO_SO(BaoCaoSearchBO SearchParam)
        {
            List<TCTEMau03TCMR> AllItem = BaoCaoTCTE03TCMR_ALLLocation(SearchParam);
            if (AllItem == null || AllItem.Count == 0)
            {
                return AllItem;
            }
            string query = @" SELECT  0 AS SO_TRE_18_THANG,  0 AS SO_DOI_TUONG_TIEM_VNNB_1_2 , 0 AS SO_DOI_TUONG_TIEM_VNNB_3, 0 AS SO_DOI_TUONG_TIEM_THUONG_HAN, ";
            query = query + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query = query + BuildQuerySelectDataTCTE03FromTable();
            query = query + " FROM  DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, COSOTIEMCHUNG CS ";
            query = query + BuildQueryFromLocationsForLichSuTiem(SearchParam);
            query = query + " WHERE dt.IS_ACTIVE=" + 0 + " AND l.IS_ACTIVE=" + 0 + " "
                          + " AND lst.IS_ACTIVE=" + 0 + " "
                          + " AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID "
                          + " AND lst.NGAY_TIEM IS NOT NULL AND lst.VACXIN_ID IS NOT NULL AND " // Ngay tiem khac null,Vac xin Id  khac null
                          + "  EXTRACT(year FROM lst.NGAY_TIEM)=:YEAR" //NAM
                          + " AND TO_CHAR(lst.NGAY_TIEM,'YYYYMMDD') <= :TOI_NGAY  "
                          + " AND lst.LOAI_CO_SO_TIEM = 0 " //Điểm tiêm tại cơ sở
                          + " AND lst.CO_SO_ID=CS.COSO_ID AND CS.XA_ID= ";
            query = query + BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query = query + "GROUP BY ";
            query = query + BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query = query + BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            List<object> ListParam = new List<object>();
            ListParam.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            // The day is compared as YYYYMMDD text on both sides. Fixed-width digit strings
            // ordered year, month, day sort the same way as the dates they represent, so the <=
            // works as a date comparison.
            ListParam.Add(new OracleParameter("TOI_NGAY", SearchParam.dtTOI_NGAY.ToString("yyyyMMdd")));
            if (SearchParam.CAP_ID > 0)
            {
                ListParam.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            // If no rows come back, the zero-filled location list is returned. Otherwise the
            // name-keyed merge below fills it.
            List<TCTEMau03TCMR> GetData = context.Database.SqlQuery<TCTEMau03TCMR>(query, ListParam.ToArray()).ToList();
            if (GetData == null || GetData.Count == 0)
            {
                return AllItem;
            }
            //Gán vào danh sách dữ liệu
            Dictionary<string, TCTEMau03TCMR> KqList = new Dictionary<string, TCTEMau03TCMR>();
            for (int i = 0; i < AllItem.Count; i++)
            {
                string DIA_PHUONG = AllItem.ElementAt(i).TEN_DIA_PHUONG;
                KqList.Add(DIA_PHUONG, AllItem.ElementAt(i));
            }
            //Update giá trị
            for (int i = 0; i < GetData.Count; i++)
            {
                string DIA_PHUONG = GetData.ElementAt(i).TEN_DIA_PHUONG;
                if (KqList.ContainsKey(DIA_PHUONG))
                {
                    KqList[DIA_PHUONG] = GetData.ElementAt(i);
                }
            }
            List<TCTEMau03TCMR> KqListFinal = new List<TCTEMau03TCMR>();
            for (int i = 0; i < KqList.Count; i++)
            {
                KqListFinal.Add(KqList.ElementAt(i).Value);
            }
            return KqListFinal;
        }

        /// <summary>
        /// Outer SELECT columns for the joined reports. NVL2(x,x,0) returns x when it is not null
        /// and 0 otherwise. A location with no DATA2 row therefore reports 0 for MR, DPT4, VNNB1,
        /// VNNB2, VNNB3 and THUONGHAN.
        /// </summary>
        private string BuildQuerySelectDataTCTE03FromJoin()
        {
            return @" NVL2(DATA2.MR,DATA2.MR,0) AS MR,NVL2(DATA2.DPT4,DATA2.DPT4,0) AS DPT4,NVL2(DATA2.VNNB1,DATA2.VNNB1,0) AS VNNB1,NVL2(DATA2.VNNB2,DATA2.VNNB2,0) AS VNNB2,NVL2(DATA2.VNNB3,DATA2.VNNB3,0) AS VNNB3,NVL2(DATA2.THUONGHAN,DATA2.THUONGHAN,0) AS THUONGHAN ";
        }
    }
}
