/*
 * Builds and runs Oracle reports that count registered people per location for a year or a date
 * range, plus a count of rows with TRE_DUOC_BAO_VE_UVSS = 1 that match a vaccination record. Each
 * method builds the same shape of query. BuildQueryAllLocations lists every location at the
 * requested level. That list is LEFT JOINed on LocationId to a grouped DATA2 subquery, whose
 * where, group-by and order-by fragments come from the shared BuildQuery…ForLichSuTiem helpers.
 * The date or year parameters are added in the order their placeholders occur in the text.
 * PARENTID comes first and PARENTID2 last, both only when CAP_ID > 0. Report 3.1 runs through
 * Dapper on the connection chosen by cnn, and the others use context.Database.SqlQuery.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Business.Business;
using DAL;


using System.Data.OleDb;
using Oracle.ManagedDataAccess.Client;
using AutoMapper;
using Dapper;
using System.Data;
using Model;
using static Model.TCMR.TCMR_TYPE;
using System.Data.Entity.Infrastructure;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        #region 3.1_BC
        /// <summary>
        /// Counts people in DOI_TUONG_2 per location by birth windows derived from YEAR. It skips
        /// inactive rows and rows with NGUNG_THEO_DOI set, and a null NGUNG_THEO_DOI counts as 0.
        /// YEAR is concatenated into the SQL text rather than bound, so only PARENTID is passed as
        /// a parameter.
        /// </summary>
        public List<BaoCaoSoDoiTuongBO> BaoCao_SoDoiTuong_03_01(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            // NVL2(x, x, 0) returns x when it is not null and 0 otherwise. Locations that the LEFT
            // JOIN leaves without a DATA2 row therefore still appear, with zero counts.
            var strQuery = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, " + SearchParam.YEAR + " AS NAM, NVL2(DATA2.SO_TRE_18_THANG,DATA2.SO_TRE_18_THANG,0) AS SO_TRE_18_THANG,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,0) AS SO_DOI_TUONG_TIEM_VNNB_1_2,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_3,DATA2.SO_DOI_TUONG_TIEM_VNNB_3,0) AS SO_DOI_TUONG_TIEM_VNNB_3 ";
            strQuery += " FROM (SELECT ";
            strQuery += this.BuildQueryAllLocations(SearchParam);
            strQuery += ") AllLocation ";
            strQuery += " LEFT JOIN (SELECT ";
            strQuery += this.BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // Birth windows are built from YEAR. For YEAR = 2020, SO_TRE_18_THANG counts births
            // from 01/07/2018 up to and including 30/06/2019. SO_DOI_TUONG_TIEM_VNNB_1_2
            // counts births from 01/01/2019 up to and including 31/12/2019.
            // SO_DOI_TUONG_TIEM_VNNB_3 uses the 2018 window and counts only people who also match
            // a row in lnb.
            strQuery += " SUM (CASE WHEN sdt.NGAY_SINH >= TO_DATE('01/07/' || " + (SearchParam.YEAR - 2) + " , 'dd/MM/yyyy') AND sdt.NGAY_SINH < TO_DATE('01/07/' || " + (SearchParam.YEAR - 1) + " , 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS SO_TRE_18_THANG,   SUM (CASE WHEN sdt.NGAY_SINH >= TO_DATE('01/01/' || " + (SearchParam.YEAR - 1) + " , 'dd/MM/yyyy') AND sdt.NGAY_SINH < TO_DATE('01/01/' || " + (SearchParam.YEAR) + " , 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS SO_DOI_TUONG_TIEM_VNNB_1_2,   SUM (CASE WHEN sdt.NGAY_SINH >= TO_DATE('01/01/' || " + (SearchParam.YEAR - 2) + " , 'dd/MM/yyyy') AND sdt.NGAY_SINH < TO_DATE('01/01/' || " + (SearchParam.YEAR - 1) + " , 'dd/MM/yyyy') " +
                "  AND lnb.doi_tuong_id = sdt.doi_tuong_2_id THEN 1 ELSE 0 END) AS SO_DOI_TUONG_TIEM_VNNB_3  ";
            strQuery += " FROM DOI_TUONG_2 sdt ";
            strQuery += this.BuildQueryFromLocationsForLichSuTiem_Join(SearchParam);
            // DISTINCT keeps one lnb row per person, so the left join adds no duplicate rows to
            // the sums. People without a matching record keep their row with a null lnb id and
            // still count in the other columns.
            strQuery += @"left join (select DISTINCT DOI_TUONG_ID from lich_su_tiem_khang_nguyen where lich_su_tiem_khang_nguyen.KHANG_NGUYEN_ID =9 and lich_su_tiem_khang_nguyen.STT = 2) lnb on lnb.doi_tuong_id = sdt.doi_tuong_2_id  
                        WHERE l.IS_ACTIVE=0 AND NVL(sdt.NGUNG_THEO_DOI,0) = 0  AND sdt.IS_ACTIVE = 0 AND sdt.XA_DANG_KY_ID= ";
            // The where fragment completes the XA_DANG_KY_ID equality left open at the end of the
            // previous string, so the two pieces must stay adjacent.
            strQuery += this.BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            strQuery += "GROUP BY ";
            strQuery += this.BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            strQuery += this.BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            strQuery += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            // PARENTID is bound only when CAP_ID > 0; at level 0 the query runs with no
            // parameters.
            var para = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                para.Add("PARENTID", this.BuildQueryGetParentId(SearchParam));
            }
            var lstData = new List<BaoCaoSoDoiTuongBO>();
            // Any error, including a timeout, is written to the console and rethrown.
            try
            {
                // Runs as plain text on the connection selected by cnn.NIIS_VALUE. ToList
                // materialises every row inside the try, so a failure while reading rows is also
                // caught and logged.
                lstData = this.Query<BaoCaoSoDoiTuongBO>(strQuery, cnn.NIIS_VALUE, para,commandType:CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            return lstData;
        }
        #endregion
        #region 3.2_BC
        /// <summary>
        /// Uses the same per-location layout as 3.1, adding a count over a date range. For YEAR =
        /// 2020, SO_TRE_18_THANG counts births in 2018–2019, and both VNNB columns use the
        /// identical 2016–2019 window. BAO_CAO_ID, XA_ID and CO_SO_ID are emitted as fixed zeros.
        /// </summary>
        public List<BaoCaoSoDoiTuongBO> BaoCao_SoDoiTuong_03_02(BaoCaoSearchBO SearchParam)
        {
            var strQuery = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, 0 AS BAO_CAO_ID,  0 AS XA_ID , 0 AS CO_SO_ID, " + SearchParam.YEAR + " AS NAM, NVL2(DATA2.SO_TRE_DUOI_1T,DATA2.SO_TRE_DUOI_1T,0) AS SO_TRE_DUOI_1T,NVL2(DATA2.SO_TRE_18_THANG,DATA2.SO_TRE_18_THANG,0) AS SO_TRE_18_THANG,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,0) AS SO_DOI_TUONG_TIEM_VNNB_1_2,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_3,DATA2.SO_DOI_TUONG_TIEM_VNNB_3,0) AS SO_DOI_TUONG_TIEM_VNNB_3 ";
            strQuery += " FROM (SELECT ";
            strQuery += this.BuildQueryAllLocations(SearchParam);
            strQuery += ") AllLocation ";
            strQuery += " LEFT JOIN (SELECT ";
            strQuery += this.BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // Subtracting Oracle dates gives days. SO_TRE_DUOI_1T needs an age of at most 365 days
            // at TU_NGAY1 and at least 270 days at TOI_NGAY1. For 01/01/2020 to 31/12/2020 that
            // counts births from 01/01/2019 through 05/04/2020, and TRUNC drops the time part of
            // NGAY_SINH.
            strQuery += "  SUM (CASE WHEN (TO_DATE(:TU_NGAY1,'DD/MM/YYYY') - TRUNC(sdt.NGAY_SINH) <= 365)  AND (TO_DATE(:TOI_NGAY1,'DD/MM/YYYY') - TRUNC(sdt.NGAY_SINH) >= 270) THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T,  SUM (CASE WHEN sdt.NGAY_SINH >= TO_DATE('01/01/' || " + (SearchParam.YEAR - 2) + " , 'dd/MM/yyyy') AND sdt.NGAY_SINH < TO_DATE('01/01/' || " + (SearchParam.YEAR) + " , 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS SO_TRE_18_THANG,   SUM (CASE WHEN sdt.NGAY_SINH >= TO_DATE('01/01/' || " + (SearchParam.YEAR - 4) + " , 'dd/MM/yyyy') AND sdt.NGAY_SINH < TO_DATE('01/01/' || " + (SearchParam.YEAR) + " , 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS SO_DOI_TUONG_TIEM_VNNB_1_2,   SUM (CASE WHEN sdt.NGAY_SINH >= TO_DATE('01/01/' || " + (SearchParam.YEAR - 4) + " , 'dd/MM/yyyy') AND sdt.NGAY_SINH < TO_DATE('01/01/' || " + (SearchParam.YEAR) + " , 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS SO_DOI_TUONG_TIEM_VNNB_3  ";
            strQuery += " FROM DOI_TUONG_2 sdt ";
            strQuery += this.BuildQueryFromLocationsForLichSuTiem(SearchParam);
            strQuery += " WHERE l.IS_ACTIVE=0 AND NVL(sdt.NGUNG_THEO_DOI,0) = 0  AND sdt.IS_ACTIVE = 0 AND sdt.XA_DANG_KY_ID= ";
            strQuery += this.BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            strQuery += "GROUP BY ";
            strQuery += this.BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            strQuery += this.BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            strQuery += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // Parameters follow placeholder order: PARENTID, then TU_NGAY1 and TOI_NGAY1, then
            // PARENTID2. TU_NGAY and TOI_NGAY must be dd/MM/yyyy strings for TO_DATE to parse.
            var para = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                para.Add(new OracleParameter("PARENTID", this.BuildQueryGetParentId(SearchParam)));
            }
            para.Add(new OracleParameter("TU_NGAY1", SearchParam.TU_NGAY));
            para.Add(new OracleParameter("TOI_NGAY1", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                para.Add(new OracleParameter("PARENTID2", this.BuildQueryGetParentId(SearchParam)));
            }


            return context.Database.SqlQuery<BaoCaoSoDoiTuongBO>(strQuery, para.ToArray()).ToList();
        }
        #endregion
        #region 3.3.1_BC
        /// <summary>
        /// Counts the under-one and 18-month groups per location from the start of the current year
        /// to today, ignoring the dates the caller passed in. Every other count column is a fixed
        /// zero. Unlike 3.1 and 3.2, rows with NGUNG_THEO_DOI set are not excluded.
        /// </summary>
        public List<BaoCaoSoDoiTuongBO> BaoCao_SoDoiTuongCongDon(BaoCaoSearchBO SearchParam)
        {
            var strQuery = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, 0 AS BAO_CAO_ID,  0 AS XA_ID , 0 AS CO_SO_ID, " + SearchParam.YEAR + " AS NAM, NVL2(DATA2.SO_TRE_DUOI_1T,DATA2.SO_TRE_DUOI_1T,0) AS SO_TRE_DUOI_1T,NVL2(DATA2.SO_TRE_18_THANG,DATA2.SO_TRE_18_THANG,0) AS SO_TRE_18_THANG,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,0) AS SO_DOI_TUONG_TIEM_VNNB_1_2,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_3,DATA2.SO_DOI_TUONG_TIEM_VNNB_3,0) AS SO_DOI_TUONG_TIEM_VNNB_3,0 AS SO_DOI_TUONG_TIEM_THUONG_HAN,0 AS SO_DOI_TUONG_TIEM_TA,0 AS SO_PHU_NU_CO_THAI,0 AS SO_PHU_NU_DO_TUOI_SINH_DE,0 AS DAN_SO_TRUNG_BINH ";
            strQuery += " FROM (SELECT ";
            strQuery += this.BuildQueryAllLocations(SearchParam);
            strQuery += ") AllLocation ";
            strQuery += " LEFT JOIN (SELECT ";
            strQuery += this.BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // A person counts when their age in days at either end of the range falls inside the
            // window: 0–365 for SO_TRE_DUOI_1T and 540–720 for SO_TRE_18_THANG. For example, a
            // child born 01/03/2023 is 306 days old at 01/01/2024, so they count as under one for
            // any run during 2024.
            strQuery += "  SUM (CASE WHEN (TO_DATE(:TU_NGAY1,'DD/MM/YYYY') - sdt.NGAY_SINH BETWEEN 0 AND 365)  OR (TO_DATE(:TOI_NGAY1,'DD/MM/YYYY') - sdt.NGAY_SINH BETWEEN 0 AND 365) THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T,  SUM (CASE WHEN (TO_DATE(:TU_NGAY2,'DD/MM/YYYY') - sdt.NGAY_SINH BETWEEN 540 AND 720) OR (TO_DATE(:TOI_NGAY2,'DD/MM/YYYY') - sdt.NGAY_SINH BETWEEN 540 AND 720) THEN 1 ELSE 0 END) AS SO_TRE_18_THANG,   0 AS SO_DOI_TUONG_TIEM_VNNB_1_2,   0 AS SO_DOI_TUONG_TIEM_VNNB_3,   0 AS SO_DOI_TUONG_TIEM_THUONG_HAN,   0 AS SO_DOI_TUONG_TIEM_TA,   0 AS SO_PHU_NU_CO_THAI,   0 AS SO_PHU_NU_DO_TUOI_SINH_DE,   0 AS DAN_SO_TRUNG_BINH ";
            strQuery += " FROM DOI_TUONG_2 sdt ";
            strQuery += this.BuildQueryFromLocationsForLichSuTiem(SearchParam);
            strQuery += " WHERE l.IS_ACTIVE=0  AND sdt.IS_ACTIVE = 0 AND sdt.XA_DANG_KY_ID= ";
            strQuery += this.BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            strQuery += "GROUP BY ";
            strQuery += this.BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            strQuery += this.BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            strQuery += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            var para = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                para.Add(new OracleParameter("PARENTID", this.BuildQueryGetParentId(SearchParam)));
            }
            // The range is recomputed from the clock: TU_NGAY becomes 1 January of the current
            // year and TOI_NGAY becomes today. Both are written back into SearchParam, so the
            // caller sees the changed values after the call.
            DateTime now = DateTime.Now;
            var dt = new DateTime(now.Year, 1, 1); //first date of year
            var tungay = now.ToString("dd/MM/yyyy");
            var toingay = dt.ToString("dd/MM/yyyy");
            SearchParam.TU_NGAY = toingay;
            SearchParam.TOI_NGAY = tungay;
            // Each placeholder name gets its own entry even when two carry the same value, because
            // TU_NGAY1, TU_NGAY2, TOI_NGAY1 and TOI_NGAY2 each occur once in the text.
            para.Add(new OracleParameter("TU_NGAY1", SearchParam.TU_NGAY));
            para.Add(new OracleParameter("TOI_NGAY1", SearchParam.TOI_NGAY));
            para.Add(new OracleParameter("TU_NGAY2", SearchParam.TU_NGAY));
            para.Add(new OracleParameter("TOI_NGAY2", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                para.Add(new OracleParameter("PARENTID2", this.BuildQueryGetParentId(SearchParam)));
            }


            return context.Database.SqlQuery<BaoCaoSoDoiTuongBO>(strQuery, para.ToArray()).ToList();
        }
        #endregion
        #region 3.3.2_BC
        /// <summary>
        /// Counts per location among rows with GIOI_TINH = 1. The first count is people with an
        /// active LICH_SU_MANG_THAI record whose truncated NGAY_MANG_THAI falls within
        /// TU_NGAY..TOI_NGAY. The second is people aged 5475 to 12775 days (15×365 to 35×365) at
        /// TU_NGAY. Every other column is a fixed zero.
        /// </summary>
        public List<BaoCaoSoDoiTuongBO> BaoCao_SoDoiTuongPhuNu(BaoCaoSearchBO SearchParam)
        {
            var strQuery = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, 0 AS BAO_CAO_ID,  0 AS XA_ID , 0 AS CO_SO_ID, " + SearchParam.YEAR + " AS NAM, 0 AS SO_TRE_DUOI_1T,0 AS SO_TRE_18_THANG,0 AS SO_DOI_TUONG_TIEM_VNNB_1_2,0 AS SO_DOI_TUONG_TIEM_VNNB_3,0 AS SO_DOI_TUONG_TIEM_THUONG_HAN,0 AS SO_DOI_TUONG_TIEM_TA,NVL2(DATA2.SO_PHU_NU_CO_THAI,DATA2.SO_PHU_NU_CO_THAI,0) AS SO_PHU_NU_CO_THAI,NVL2(DATA2.SO_PHU_NU_DO_TUOI_SINH_DE,DATA2.SO_PHU_NU_DO_TUOI_SINH_DE,0) AS SO_PHU_NU_DO_TUOI_SINH_DE,0 AS DAN_SO_TRUNG_BINH ";
            strQuery += " FROM (SELECT ";
            strQuery += this.BuildQueryAllLocations(SearchParam);
            strQuery += ") AllLocation ";
            strQuery += " LEFT JOIN (SELECT ";
            strQuery += this.BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // COUNT DISTINCT is needed because the left join yields one row per matching pregnancy
            // record. A person with two records in range still counts once in both columns, and
            // the null lsmt id of an unmatched row is not counted.
            strQuery += "  0 AS SO_TRE_DUOI_1T,  0 AS SO_TRE_18_THANG,   0 AS SO_DOI_TUONG_TIEM_VNNB_1_2,   0 AS SO_DOI_TUONG_TIEM_VNNB_3,   0 AS SO_DOI_TUONG_TIEM_THUONG_HAN,   0 AS SO_DOI_TUONG_TIEM_TA,   COUNT(DISTINCT(lsmt.DOI_TUONG_ID)) AS SO_PHU_NU_CO_THAI,   COUNT (DISTINCT CASE WHEN TO_DATE(:TU_NGAY2,'DD/MM/YYYY') - sdt.NGAY_SINH BETWEEN 5475 AND 12775 THEN sdt.DOI_TUONG_2_ID END) AS SO_PHU_NU_DO_TUOI_SINH_DE,   0 AS DAN_SO_TRUNG_BINH ";
            strQuery += " FROM ";
            // This method writes its own table list instead of using the from helper. In each
            // branch the table at the reporting level gets alias l, which the WHERE's l.IS_ACTIVE
            // relies on. Only CAP_ID values 0 to 4 add any tables.
            if(SearchParam.CAP_ID==0 || SearchParam.CAP_ID==1)
                strQuery += "XA x,HUYEN h,VUNG_MIEN m, TINH l, ";
            else if(SearchParam.CAP_ID==2)
                strQuery += "XA x,HUYEN l,TINH t, ";
            else if(SearchParam.CAP_ID==3)
                strQuery += "XA l,HUYEN h, ";
            else if(SearchParam.CAP_ID==4)
                strQuery += "XA l, ";

            strQuery += " DOI_TUONG_2 sdt ";
            // The date filter sits in the ON clause rather than WHERE. People with no pregnancy in
            // range keep their row, so they are still counted in SO_PHU_NU_DO_TUOI_SINH_DE.
            strQuery += " LEFT JOIN LICH_SU_MANG_THAI lsmt ON lsmt.IS_ACTIVE=0 AND lsmt.DOI_TUONG_ID=sdt.DOI_TUONG_2_ID " +
                " AND (TRUNC(lsmt.NGAY_MANG_THAI) BETWEEN TO_DATE(:TU_NGAY1,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ";
            strQuery += " WHERE l.IS_ACTIVE=0  AND sdt.IS_ACTIVE = 0 AND sdt.GIOI_TINH=1 AND sdt.XA_DANG_KY_ID= ";
            strQuery += this.BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            strQuery += "GROUP BY ";
            strQuery += this.BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            strQuery += this.BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            strQuery += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            var para = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                para.Add(new OracleParameter("PARENTID", this.BuildQueryGetParentId(SearchParam)));
            }
            // The order follows the text: TU_NGAY2 appears in the select, before TU_NGAY1 and
            // TOI_NGAY in the join.
            para.Add(new OracleParameter("TU_NGAY2", SearchParam.TU_NGAY));
            para.Add(new OracleParameter("TU_NGAY1", SearchParam.TU_NGAY));
            para.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                para.Add(new OracleParameter("PARENTID2", this.BuildQueryGetParentId(SearchParam)));
            }


            return context.Database.SqlQuery<BaoCaoSoDoiTuongBO>(strQuery, para.ToArray()).ToList();
        }
        #endregion
        #region 3.3.3_BC
        /// <summary>
        /// Sums counts already stored in BAO_CAO_SO_DOI_TUONG for NAM = YEAR instead of computing
        /// them from DOI_TUONG_2. It filters on XA_ID rather than XA_DANG_KY_ID. YEAR is bound as
        /// :YEAR in the subquery but still concatenated into the outer NAM column.
        /// </summary>
        public List<BaoCaoSoDoiTuongBO> BaoCao_SoDoiTuong_TuBCTongHop(BaoCaoSearchBO SearchParam)
        {
            var strQuery = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, 0 AS BAO_CAO_ID,  0 AS XA_ID , 0 AS CO_SO_ID, " + SearchParam.YEAR + " AS NAM, NVL2(DATA2.SO_TRE_DUOI_1T,DATA2.SO_TRE_DUOI_1T,0) AS SO_TRE_DUOI_1T,NVL2(DATA2.SO_TRE_18_THANG,DATA2.SO_TRE_18_THANG,0) AS SO_TRE_18_THANG,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,0) AS SO_DOI_TUONG_TIEM_VNNB_1_2,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_3,DATA2.SO_DOI_TUONG_TIEM_VNNB_3,0) AS SO_DOI_TUONG_TIEM_VNNB_3,NVL2(DATA2.SO_DOI_TUONG_TIEM_THUONG_HAN,DATA2.SO_DOI_TUONG_TIEM_THUONG_HAN,0) AS SO_DOI_TUONG_TIEM_THUONG_HAN,NVL2(DATA2.SO_DOI_TUONG_TIEM_TA,DATA2.SO_DOI_TUONG_TIEM_TA,0) AS SO_DOI_TUONG_TIEM_TA,NVL2(DATA2.SO_PHU_NU_CO_THAI,DATA2.SO_PHU_NU_CO_THAI,0) AS SO_PHU_NU_CO_THAI,NVL2(DATA2.SO_PHU_NU_DO_TUOI_SINH_DE,DATA2.SO_PHU_NU_DO_TUOI_SINH_DE,0) AS SO_PHU_NU_DO_TUOI_SINH_DE,NVL2(DATA2.DAN_SO_TRUNG_BINH,DATA2.DAN_SO_TRUNG_BINH,0) AS DAN_SO_TRUNG_BINH ";
            strQuery += " FROM (SELECT ";
            strQuery += this.BuildQueryAllLocations(SearchParam);
            strQuery += ") AllLocation ";
            strQuery += " LEFT JOIN (SELECT ";
            strQuery += this.BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            strQuery += " SUM (sdt.SO_TRE_DUOI_1T) AS SO_TRE_DUOI_1T,  SUM (sdt.SO_TRE_18_THANG) AS SO_TRE_18_THANG,   SUM (sdt.SO_DOI_TUONG_TIEM_VNNB_1_2) AS SO_DOI_TUONG_TIEM_VNNB_1_2,   SUM (sdt.SO_DOI_TUONG_TIEM_VNNB_3) AS SO_DOI_TUONG_TIEM_VNNB_3,   SUM (sdt.SO_DOI_TUONG_TIEM_THUONG_HAN) AS SO_DOI_TUONG_TIEM_THUONG_HAN,   SUM (sdt.SO_DOI_TUONG_TIEM_TA) AS SO_DOI_TUONG_TIEM_TA,   SUM (sdt.SO_PHU_NU_CO_THAI) AS SO_PHU_NU_CO_THAI,   SUM (sdt.SO_PHU_NU_DO_TUOI_SINH_DE) AS SO_PHU_NU_DO_TUOI_SINH_DE,   SUM (sdt.DAN_SO_TRUNG_BINH) AS DAN_SO_TRUNG_BINH ";
            strQuery += " FROM BAO_CAO_SO_DOI_TUONG sdt ";
            strQuery += this.BuildQueryFromLocationsForLichSuTiem(SearchParam);
            strQuery += " WHERE l.IS_ACTIVE=0  AND sdt.IS_ACTIVE = 0 AND sdt.NAM=:YEAR AND sdt.XA_ID= ";
            strQuery += this.BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            strQuery += "GROUP BY ";
            strQuery += this.BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            strQuery += this.BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            strQuery += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            var para = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                para.Add(new OracleParameter("PARENTID", this.BuildQueryGetParentId(SearchParam)));
            }
            para.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            if (SearchParam.CAP_ID > 0)
            {
                para.Add(new OracleParameter("PARENTID2", this.BuildQueryGetParentId(SearchParam)));
            }


            return context.Database.SqlQuery<BaoCaoSoDoiTuongBO>(strQuery, para.ToArray()).ToList();
        }
        #endregion

        /// <summary>
        /// Counts per location the joined rows where TRE_DUOC_BAO_VE_UVSS = 1 and a
        /// LICH_SU_TIEM_KHANG_NGUYEN row has KHANG_NGUYEN_ID 172, STT 1 and a truncated NGAY_TIEM
        /// within TU_NGAY..TOI_NGAY.
        /// </summary>
        public List<TCTEBVUVSS> BaoCaoTCTE_BVUVSS(BaoCaoSearchBO SearchParam)
        {
            var strQuery = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, "
                            + " NVL2(DATA2.SO_TRE_DUOC_BAO_VE_UVSS,DATA2.SO_TRE_DUOC_BAO_VE_UVSS,0) AS SO_TRE_DUOC_BAO_VE_UVSS "
                            + " ";
            strQuery += "FROM (SELECT ";
            strQuery += this.BuildQueryAllLocations(SearchParam);
            strQuery += ") AllLocation ";
            strQuery += " LEFT JOIN (SELECT ";
            strQuery += this.BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // COUNT counts joined rows, not distinct people, so a person with two qualifying
            // vaccination rows adds 2.
            strQuery += " COUNT (dt.DOI_TUONG_2_ID) AS SO_TRE_DUOC_BAO_VE_UVSS "
                        + " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_KHANG_NGUYEN kn  ";
            strQuery += this.BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The age limit is 730 days at TOI_NGAY, so for TOI_NGAY 31/12/2020 only births on or
            // after 01/01/2019 pass. This query applies neither an l.IS_ACTIVE nor an
            // NGUNG_THEO_DOI filter.
            strQuery += " WHERE dt.IS_ACTIVE=0"
                        + " AND kn.DOI_TUONG_ID=dt.DOI_TUONG_2_ID "
                        + " AND dt.TRE_DUOC_BAO_VE_UVSS=1 "
                        + " AND kn.KHANG_NGUYEN_ID=172 AND kn.STT=1 AND kn.NGAY_TIEM IS NOT NULL AND "
                        + " (TRUNC(kn.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) "
                        + " AND TO_DATE(:TOI_NGAY2,'DD/MM/YYYY')  - TRUNC(dt.NGAY_SINH)  <= 2 * 365 "
                        + " AND dt.XA_DANG_KY_ID= ";
            strQuery += this.BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            strQuery += "GROUP BY ";
            strQuery += this.BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            strQuery += this.BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            strQuery += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            var para = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                para.Add(new OracleParameter("PARENTID", this.BuildQueryGetParentId(SearchParam)));
            }
            // TOI_NGAY is bound twice, as TOI_NGAY and TOI_NGAY2, because each placeholder name in
            // the text needs its own entry in the list.
            para.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            para.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            para.Add(new OracleParameter("TOI_NGAY2", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                para.Add(new OracleParameter("PARENTID2", this.BuildQueryGetParentId(SearchParam)));
            }

            return context.Database.SqlQuery<TCTEBVUVSS>(strQuery, para.ToArray()).ToList();
        }
    }
}
