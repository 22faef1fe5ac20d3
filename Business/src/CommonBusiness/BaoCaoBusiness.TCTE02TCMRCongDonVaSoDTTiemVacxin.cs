/*
 * Builds and runs Oracle SQL reports of completed vaccinations (TRANG_THAI_MUI_TIEM = 2): the
 * TCTE02 TCMR form by location and by facility, the under-one-year report, and counts per antigen
 * and per vaccine. Each report joins fixed SQL text with fragments from location helper methods
 * called on this class, chosen by SearchParam.CAP_ID and a parent id. Date, year and id values are
 * bound as OracleParameters, and context.Database.SqlQuery maps the rows to report objects. The
 * location reports LEFT JOIN aggregated shot data onto a list of all locations. Vaccine and
 * antigen id lists pass through BuildSafeIdList before they are placed inside IN clauses.
 */
using System.Linq;
using System.Linq.Expressions;
using Business.Business;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using System.Globalization;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Báo cáo TCTE_02 TCMR : Tình hình sử dụng vacxin, dụng cụ tiêm chủng
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        public List<TCTEMau02TCMR> BaoCaoTCTE02TCMR_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
        {
            // NGAY_DAU_NAM is 1 January of the year on the server clock (DateTime.Now), so the
            // under-one window follows today's year and does not depend on SearchParam.YEAR.
            DateTime dt = DateTime.Now;
            var NGAY_DAU_NAM = new DateTime(dt.Year, 1, 1);
            
            string sQuery = @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG,  ";


            // Correlated subquery counting active children registered in the current AllLocation
            // row who are at least 270 days old today and no more than 365 days old on
            // NGAY_DAU_NAM. For example, a child born 300 days before today and 200 days before
            // NGAY_DAU_NAM passes both tests. A child born 400 days before NGAY_DAU_NAM fails the
            // second test.
            sQuery += "(SELECT COUNT(*) FROM DOI_TUONG_2 dt2 "
                + BuildQueryFromLocationsForLichSuTiem(SearchParam)
                + "  WHERE dt2.IS_ACTIVE=0"
                + " AND l.IS_ACTIVE=0"
                + "  AND dt2.XA_DANG_KY_ID                      = "
                + BuildQueryWhereLocationsForLichSuTiemNew(SearchParam)
                + " AND " + (SearchParam.CAP_ID < 2 ? "l.TINH_ID" : SearchParam.CAP_ID == 2 ? "l.HUYEN_ID" : "l.XA_ID") + " = AllLocation.LocationId "
                + "  AND TRUNC(sysdate)                     - TRUNC(dt2.NGAY_SINH) >= 270 "
                + "  AND TO_DATE(:NGAY_DAU_NAM,'DD/MM/YYYY') - TRUNC(dt2.NGAY_SINH) <= 365 "
                + "  ) AS SO_TRE_DUOI_1_TUOI, ";

            // These count columns are returned as constant 0 by this query and are not computed
            // here.
            sQuery += " 0 AS SO_TCDD , 0 AS SO_TIEM_DU_8MUI, 0 AS SO_TRE_DUOC_BAO_VE_UVSS , 0 AS PU_NHE , 0 AS PU_NANG , ";
            sQuery += BuildQuerySelectDataTCTE02FromJoin();
            // AllLocation drives the result. The LEFT JOIN keeps every location even when DATA2
            // has no row with the same LocationId, so places with no shots still get a row.
            sQuery += "FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            sQuery += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sQuery += BuildQuerySelectDataTCTE02FromTable();
            // DATA2 aggregates active, completed shots that have a date and a vaccine, fall in
            // year :YEAR and are no later than :TOI_NGAY. Each shot is attached to a location
            // through the child's registration commune, dt.XA_DANG_KY_ID.
            sQuery += (" FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst "
                + BuildQueryFromLocationsForLichSuTiem(SearchParam))
                + " WHERE dt.IS_ACTIVE=0"
                + " AND l.IS_ACTIVE=0"
                + "  AND lst.IS_ACTIVE=0"
                + "  AND lst.TRANG_THAI_MUI_TIEM = 2"
                + " AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID "
                + " AND lst.NGAY_TIEM IS NOT NULL AND lst.VACXIN_ID IS NOT NULL AND "
                + "  EXTRACT(year FROM lst.NGAY_TIEM)=:YEAR "
                + " AND TRUNC(lst.NGAY_TIEM) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') "
                + " AND dt.XA_DANG_KY_ID= " + BuildQueryWhereLocationsForLichSuTiem(SearchParam)
                + "GROUP BY " + BuildQueryGroupByLocationsForLichSuTiem(SearchParam)
                + BuildQueryOrderByLocationsForLichSuTiem(SearchParam)
                + ") DATA2 "
                + " ON DATA2.LocationId=AllLocation.LocationId ";

            // ODP.NET binds by position unless BindByName is set. If positional binding applies,
            // the add order below must follow the order of placeholders in the final text: the
            // first parent id, NGAY_DAU_NAM, the second parent id, YEAR, TOI_NGAY, then the third
            // parent id. Reordering the query pieces or these adds could put values into the wrong
            // placeholders.
            List<OracleParameter> sqlParams = new List<OracleParameter>();

            if (SearchParam.CAP_ID > 0)
            {
                sqlParams.Add(new OracleParameter("PARENT_ID", BuildQueryGetParentId(SearchParam)));
            }
            sqlParams.Add(new OracleParameter("NGAY_DAU_NAM", NGAY_DAU_NAM.ToString("dd/MM/yyyy")));
           
            if (SearchParam.CAP_ID > 0)
            {
                sqlParams.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            sqlParams.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            sqlParams.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                sqlParams.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            
            return context.Database.SqlQuery<TCTEMau02TCMR>(sQuery, sqlParams.ToArray()).ToList();
        }

        /// <summary>
        /// Báo cáo TCTE_02 TCMR : Tình hình sử dụng vacxin, dụng cụ tiêm chủng tại cơ sở tiêm
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        public List<TCTEMau02TCMR> BaoCaoTCTE02TCMR_CongDonByDiaPhuong_TIEM_TAI_CO_SO(BaoCaoSearchBO SearchParam)
        {
            // allLocations gives one row per location. It is returned unchanged when it is empty,
            // and also when the facility query further down finds no rows.
            List<TCTEMau02TCMR> allLocations = BaoCaoTCTE02TCMR_ALLLocation(SearchParam);
            if (allLocations == null || allLocations.Count == 0)
            {
                return allLocations;
            }

             // Unlike the report above, shots are placed by the facility's commune (lst.CO_SO_ID
             // to CS.COSO_ID to CS.XA_ID), not by the child's registration commune. There is no
             // AllLocation join and no under-one count; SO_TRE_DUOI_1_TUOI stays 0.
             string sQuery = " SELECT 0 AS SO_TRE_DUOI_1_TUOI,  0 AS SO_TCDD , 0 AS SO_TIEM_DU_8MUI, 0 AS SO_TRE_DUOC_BAO_VE_UVSS , 0 AS PU_NHE , 0 AS PU_NANG, ";
            
            sQuery += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sQuery += BuildQuerySelectDataTCTE02FromTable();
            sQuery += (" FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, COSOTIEMCHUNG CS "
                + BuildQueryFromLocationsForLichSuTiem(SearchParam))
                + " WHERE dt.IS_ACTIVE=0"
                + " AND l.IS_ACTIVE=0"
                + "  AND lst.IS_ACTIVE=0"
                + "  AND lst.TRANG_THAI_MUI_TIEM = 2"
                + "  AND lst.NGAY_TIEM IS NOT NULL AND lst.VACXIN_ID IS NOT NULL AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID "
                + "  AND EXTRACT(year FROM lst.NGAY_TIEM) = :YEAR "
                + "  AND TRUNC(lst.NGAY_TIEM) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') "
                + "  AND lst.CO_SO_ID=CS.COSO_ID AND CS.XA_ID= " + BuildQueryWhereLocationsForLichSuTiem(SearchParam)
                + "GROUP BY " + BuildQueryGroupByLocationsForLichSuTiem(SearchParam)
                + BuildQueryOrderByLocationsForLichSuTiem(SearchParam);

            // Only YEAR, TOI_NGAY and, for CAP_ID > 0, one parent id are bound, in that order.
            List<OracleParameter> sqlParams = new List<OracleParameter>();
            sqlParams.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            sqlParams.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                sqlParams.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            
            List<TCTEMau02TCMR> getList = context.Database.SqlQuery<TCTEMau02TCMR>(sQuery, sqlParams.ToArray()).ToList();

            if (getList == null || getList.Count == 0)
            {
                return allLocations;
            }
            // The two lists are merged by TEN_DIA_PHUONG. A query row whose name matches a
            // location replaces that location's whole row, and query rows with names not in
            // allLocations are dropped. Two locations with the same name make Dictionary.Add throw
            // ArgumentException. Example: locations A, B, C and query rows B, D give A and C from
            // allLocations and B from the query.
            Dictionary<string, TCTEMau02TCMR> dicAllLocations = new Dictionary<string, TCTEMau02TCMR>();
            for (int i = 0; i < allLocations.Count; i++)
            {
                string key = allLocations.ElementAt(i).TEN_DIA_PHUONG;
                dicAllLocations.Add(key, allLocations.ElementAt(i));
            }

            for (int i = 0; i < getList.Count; i++)
            {
                string key = getList.ElementAt(i).TEN_DIA_PHUONG;
                if (dicAllLocations.ContainsKey(key))
                {
                    dicAllLocations[key] = getList.ElementAt(i);
                }
            }

            List<TCTEMau02TCMR> result = new List<TCTEMau02TCMR>();
            // The result is read back from the dictionary, which holds exactly one entry per
            // distinct location name.
            for (int i = 0; i < dicAllLocations.Count; i++)
            {
                result.Add(dicAllLocations.ElementAt(i).Value);
            }

            return result;
        }

        /// <summary>
        /// Báo cáo TCTE_Duoi1Tuoi
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        public List<TCTEDuoi1Tuoi> BaoCaoTCTEDuoi1Tuoi(BaoCaoSearchBO SearchParam)
        {
            // Same AllLocation LEFT JOIN shape as the TCTE02 report, with three differences. Each
            // shot is joined to its antigen history rows (kn), the date filter is the inclusive
            // range TU_NGAY to TOI_NGAY, and VACXIN_ID is not required.
            string sQuery = @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, ";

            // These TCTE02 count columns are returned as constant 0 in this report.
            sQuery += "0 AS SO_TRE_DUOI_1_TUOI,  0 AS SO_TCDD , 0 AS SO_TIEM_DU_8MUI, 0 AS SO_TRE_DUOC_BAO_VE_UVSS , 0 AS PU_NHE , 0 AS PU_NANG , ";
            sQuery += BuildQuerySelectDataTCTEDuoi1TuoiFromJoin();
            sQuery += "FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            sQuery += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sQuery += BuildQuerySelectDataTCTEDuoi1TuoiFromTable();
            sQuery += (" FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn "
                + BuildQueryFromLocationsForLichSuTiem(SearchParam))
                + " WHERE dt.IS_ACTIVE=0"
                + " AND l.IS_ACTIVE=0"
                + "  AND lst.IS_ACTIVE=0"
                + "  AND lst.TRANG_THAI_MUI_TIEM = 2"
                + " AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID "
                + " AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID "
                + "AND  (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) "
                + " AND dt.XA_DANG_KY_ID= " + BuildQueryWhereLocationsForLichSuTiem(SearchParam)
                + "GROUP BY " + BuildQueryGroupByLocationsForLichSuTiem(SearchParam)
                + BuildQueryOrderByLocationsForLichSuTiem(SearchParam)
                + ") DATA2 "
                + " ON DATA2.LocationId=AllLocation.LocationId ";

            // With positional binding the order must match the text: the parent id of the
            // all-locations piece, TU_NGAY, TOI_NGAY, then the parent id of the data piece. Both
            // parent ids are added only when CAP_ID > 0.
            List<OracleParameter> sqlParams = new List<OracleParameter>();

            if (SearchParam.CAP_ID > 0)
            {
                sqlParams.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            sqlParams.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            sqlParams.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                sqlParams.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            
            return context.Database.SqlQuery<TCTEDuoi1Tuoi>(sQuery, sqlParams.ToArray()).ToList();
        }

        /// <summary>
        /// Xuất báo cáo theo kháng nguyên
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        public List<BaoCaoKhangNguyen> BaoCaoTheoKhangNguyen(BaoCaoSearchBO SearchParam)
        {
            // COUNT(lstkn.KHANG_NGUYEN_ID) counts shot-antigen links, not people. A child with two
            // qualifying shots that both carry the same antigen adds 2 to that antigen's total.
            string sQuery = @"SELECT COUNT (lstkn.KHANG_NGUYEN_ID) AS SoDoiTuongTiem, kn.KHANGNGUYEN_ID AS KHANGNGUYEN_ID, " +
                " kn.TENKHANGNGUYEN AS TENKHANGNGUYEN, kn.THU_TU_HIEN_THI AS THU_TU_HIEN_THI ";

            sQuery += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN lstkn, KHANGNGUYEN kn ";
            // CAP_ID chooses which registration column of the child is compared with :PARENTID.
            // Level 0 uses WHERE 1=1 so every clause appended afterwards can start with AND.
            if (SearchParam.CAP_ID == 0)
            {
                sQuery += " WHERE 1=1 ";
            }
            else if (SearchParam.CAP_ID == 1)
            {//Cap vùng miền
                sQuery += " , TINH t WHERE dt.TINH_DANG_KY_ID=t.TINH_ID AND t.VUNG_MIEN=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 2)
            {//Cấp tỉnh
                sQuery += " WHERE dt.TINH_DANG_KY_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 3)
            {//Cấp huyện
                sQuery += " WHERE dt.HUYEN_DANG_KY_ID=:PARENTID ";
            }
            else if (SearchParam.CAP_ID == 4)
            {//Cấp xã
                sQuery += " WHERE dt.XA_DANG_KY_ID=:PARENTID ";
            }
            sQuery += " AND dt.IS_ACTIVE=0"
                + "  AND lst.IS_ACTIVE=0"
                + "  AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID"
                + " AND lst.TRANG_THAI_MUI_TIEM = 2"
                + " AND lstkn.KHANG_NGUYEN_ID=kn.KHANGNGUYEN_ID ";
            sQuery += " AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=lstkn.LICH_SU_TIEM_ID "
                + "AND  (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";

            // A null or blank list applies no antigen filter. Otherwise only numeric ids are kept,
            // and a list with none gives IN (NULL), which matches no rows.
            if (SearchParam.KhangNguyenIDs != null && SearchParam.KhangNguyenIDs.Trim() != "")
            {
                sQuery += " AND kn.KHANGNGUYEN_ID IN (" + BuildSafeIdList(SearchParam.KhangNguyenIDs) + ")";
            }

            // One row per antigen, ordered by the antigen's display order.
            sQuery += " GROUP BY  lstkn.KHANG_NGUYEN_ID,kn.KHANGNGUYEN_ID,kn.TENKHANGNGUYEN, kn.THU_TU_HIEN_THI " +
                " ORDER BY kn.THU_TU_HIEN_THI ASC ";

            List<OracleParameter> sqlParams = new List<OracleParameter>();

            // PARENTID is bound only when a CAP_ID branch above placed :PARENTID in the text. The
            // dates follow it, matching their position in the query.
            if (SearchParam.CAP_ID > 0)
            {
                sqlParams.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            sqlParams.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            sqlParams.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

            return context.Database.SqlQuery<BaoCaoKhangNguyen>(sQuery, sqlParams.ToArray()).ToList();
        }

        /// <summary>
        /// Xuất báo cáo số đối tượng tiêm cho từng loại vacxin
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        public List<BaoCaoSoDTTiemVacxin> BaoCaoSoDTTiemVacxin(BaoCaoSearchBO SearchParam)
        {
            // COUNT(DISTINCT DOI_TUONG_ID) counts each child once per vaccine, however many doses
            // they had in the range. NVL2 returns STT_TCMR when it is not null and 0 otherwise.
            string sQuery = @"SELECT COUNT (DISTINCT (lst.DOI_TUONG_ID)) AS SoDoiTuongTiem, vx.VACXIN_ID AS VACXIN_ID, " 
                + " vx.TEN_VACXIN AS TEN_VACXIN, NVL2(vx.STT_TCMR,vx.STT_TCMR,0) AS STT ";

            sQuery += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, VACXIN_2 vx ";
            // Each branch ends with WHERE or AND, so the next appended text starts with a bare
            // condition. Level 0 therefore needs no WHERE 1=1.
            if (SearchParam.CAP_ID == 0)
            {

                sQuery += " WHERE ";
            }
            else if (SearchParam.CAP_ID == 1)
            {//Cap vùng miền
                sQuery += " , TINH t WHERE dt.TINH_DANG_KY_ID=t.TINH_ID AND t.VUNG_MIEN=:PARENTID AND ";
            }
            else if (SearchParam.CAP_ID == 2)
            {//Cấp tỉnh
                sQuery += " WHERE dt.TINH_DANG_KY_ID=:PARENTID AND ";
            }
            else if (SearchParam.CAP_ID == 3)
            {//Cấp huyện
                sQuery += " WHERE dt.HUYEN_DANG_KY_ID=:PARENTID AND ";
            }
            else if (SearchParam.CAP_ID == 4)
            {//Cấp xã
                sQuery += " WHERE dt.XA_DANG_KY_ID=:PARENTID AND ";
            }
            sQuery += "  dt.IS_ACTIVE=0"
                + "  AND lst.IS_ACTIVE=0"
                + "  AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID"
                + " AND lst.TRANG_THAI_MUI_TIEM = 2"
                + " AND lst.VACXIN_ID=vx.VACXIN_ID ";
            sQuery += " AND lst.NGAY_TIEM IS NOT NULL "
                + " AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";

            // Same id-list handling as the antigen report: blank means no filter, and no numeric
            // id gives IN (NULL) with no rows.
            if (SearchParam.VACXIN_IDs != null && SearchParam.VACXIN_IDs.Trim() != "")
            {
                sQuery += " AND vx.VACXIN_ID IN (" + BuildSafeIdList(SearchParam.VACXIN_IDs) + ")";
            }

            // Sorting uses the raw STT_TCMR, not the STT alias. Oracle puts nulls last in
            // ascending order, so vaccines with no number come last even though their STT shows 0.
            sQuery += " GROUP BY vx.VACXIN_ID,vx.TEN_VACXIN, vx.STT_TCMR  ORDER BY vx.STT_TCMR ASC ";

            List<OracleParameter> sqlParams = new List<OracleParameter>();

            if (SearchParam.CAP_ID > 0)
            {
                sqlParams.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            sqlParams.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            sqlParams.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

            return context.Database.SqlQuery<BaoCaoSoDTTiemVacxin>(sQuery, sqlParams.ToArray()).ToList();
        }

        /// <summary>
        /// Xuất báo cáo số đối tượng tiêm cho từng loại vacxin tại cơ sở tiêm chủng
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        public List<BaoCaoSoDTTiemVacxin> BaoCaoSoDTTiemVacxinTaiCoSo(BaoCaoSearchBO SearchParam, int PHAN_LOAI_CO_SO)
        {
            // Counts children per vaccine like BaoCaoSoDTTiemVacxin, but keeps only shots given at
            // the facilities listed in the CO_SO_TIEM_CHUNG_tbl CTE, not shots selected by the
            // child's registration location.
            string sqlTemp = string.Empty;
            string sqlCTE = string.Empty;
            List<OracleParameter> sqlParams = new List<OracleParameter>();
            // A nonzero PHAN_LOAI_CO_SO limits the CTE to the single active facility
            // SearchParam.CO_SO_ID. Zero filters active facilities by their own region, province,
            // district or commune column according to CAP_ID. That branch binds the matching
            // SearchParam field directly instead of BuildQueryGetParentId.
            if (PHAN_LOAI_CO_SO != 0)//chỉ cho phép search 1 cơ sở cụ thể trong báo cáo
            {
                sqlCTE = @"    CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND  COSO_ID =:CO_SO_ID_1 )
                                                                            ";
                sqlParams.Add(new OracleParameter("CO_SO_ID_1", SearchParam.CO_SO_ID));
            }
            else if (PHAN_LOAI_CO_SO == 0)//cho phép search nhiều cơ sở
            {
                if (SearchParam.CAP_ID == 0)
                {
                    sqlCTE = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0  
                                                                                          )";
                }
                else if (SearchParam.CAP_ID == 1)
                {
                    sqlCTE = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND VUNG_MIEN_ID = :VUNG_MIEN_ID
                                                                                          )";
                    sqlParams.Add(new OracleParameter("VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID));
                }
                else if (SearchParam.CAP_ID == 2)
                {
                    sqlCTE = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND TINH_ID = :TINH_ID
                                                                                          )";
                    sqlParams.Add(new OracleParameter("TINH_ID", SearchParam.TINH_ID));
                }
                else if (SearchParam.CAP_ID == 3)
                {
                    sqlCTE = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND  HUYEN_ID = :HUYEN_ID
                                                                                          )";
                    sqlParams.Add(new OracleParameter("HUYEN_ID", SearchParam.HUYEN_ID));
                }
                else if (SearchParam.CAP_ID == 4)
                {
                    sqlCTE = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND XA_ID = :XA_ID
                                                                                          )";
                    sqlParams.Add(new OracleParameter("XA_ID", SearchParam.XA_ID));
                }
            }
            // The CTE text goes before the SELECT, so its placeholder comes first in the query.
            // This is why its parameter was added before the dates.
            sqlTemp += "WITH " + sqlCTE;

            string sQuery = sqlTemp + @"SELECT COUNT (DISTINCT (lst.DOI_TUONG_ID)) AS SoDoiTuongTiem, vx.VACXIN_ID AS VACXIN_ID, "
                + " vx.TEN_VACXIN AS TEN_VACXIN, NVL2(vx.STT_TCMR,vx.STT_TCMR,0) AS STT ";

            sQuery += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, VACXIN_2 vx ";



            // Shots are selected through lst.CO_SO_ID. The child's registration location plays no
            // part in this report.
            sQuery += " WHERE lst.CO_SO_ID IN (SELECT COSO_ID FROM  CO_SO_TIEM_CHUNG_tbl) ";

            sQuery += " AND dt.IS_ACTIVE=0"
                + "  AND lst.IS_ACTIVE=0"
                + "  AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID"
                + " AND lst.TRANG_THAI_MUI_TIEM = 2"
                + " AND lst.VACXIN_ID=vx.VACXIN_ID ";
            sQuery += " AND lst.NGAY_TIEM IS NOT NULL "
                + " AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";

            if (SearchParam.VACXIN_IDs != null && SearchParam.VACXIN_IDs.Trim() != "")
            {
                sQuery += " AND vx.VACXIN_ID IN (" + BuildSafeIdList(SearchParam.VACXIN_IDs) + ")";
            }

            sQuery += " GROUP BY vx.VACXIN_ID,vx.TEN_VACXIN, vx.STT_TCMR  ORDER BY vx.STT_TCMR ASC ";


            // The dates are added last because :TU_NGAY and :TOI_NGAY appear after the CTE
            // placeholder in the text.
            sqlParams.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            sqlParams.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));

            return context.Database.SqlQuery<BaoCaoSoDTTiemVacxin>(sQuery, sqlParams.ToArray()).ToList();
        }

        /// <summary>
        /// Chỉ giữ lại các ID dạng số trong danh sách phân cách bằng dấu phẩy
        /// </summary>
        private static string BuildSafeIdList(string ids)
        {
            // Splits on commas, trims each item and keeps it only if it parses as a long under the
            // invariant culture. NumberStyles.Integer allows surrounding whitespace and a leading
            // sign. Kept ids are written back in canonical form. For example, "5, abc,+07,
            // 99999999999999999999" gives "5,7": the last item overflows long and is dropped. When
            // nothing survives, "NULL" is returned so the caller's IN clause stays valid and
            // matches nothing.
            List<string> safeIds = new List<string>();
            foreach (string item in ids.Split(','))
            {
                long id;
                if (long.TryParse(item.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    safeIds.Add(id.ToString(CultureInfo.InvariantCulture));
                }
            }
            return safeIds.Count > 0 ? string.Join(",", safeIds) : "NULL";
        }
    }
}
