/*
 * Builds and runs Oracle reports that count vaccination doses for children over one year old, per
 * location, as one SQL string pieced together from fragment methods. Each public method selects
 * every location in scope and LEFT JOINs a grouped subquery over subjects (DOI_TUONG_2),
 * injections (LICH_SU_TIEM_2) and per-antigen records (LICH_SU_TIEM_KHANG_NGUYEN). The outer
 * column list wraps each count in NVL2, so locations with no matching rows still show 0. The first
 * method filters by injection year, then replaces each row's VNNB1–VNNB3 with values from
 * LayDanhSachTiemChungTreTrenDiaBan. The second filters by birth year and returns the SQL counts
 * as they are. The private fragments hold SUM(CASE ...) column lists for several report shapes,
 * and their aliases must match the outer list they are paired with.
 */
using System.Collections.Generic;
using System.Linq;
using DAL.Repository;
using DAL;
using System.Transactions;
using System.Web.Security;
using System.DirectoryServices.Protocols;
using log4net;
using Oracle.ManagedDataAccess.Client;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per location, each holding counts of antigen records from injections
        /// given in SearchParam.YEAR up to SearchParam.TOI_NGAY. Subjects, injections and antigen
        /// rows are joined by plain WHERE conditions, so every SUM counts antigen-dose records, not
        /// people. One child with two qualifying doses adds 2.
        /// </summary>
        public List<TCTETren1Tuoi> BaoCaoTCTETren1Tuoi_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
        {            
            // The four SO_... columns are literal 0 here, so callers always get 0 for them from
            // this query. DIA_PHUONG_ID is selected because the loop after the query needs it to
            // look up each location.
            string sql = "SELECT AllLocation.LocationId AS DIA_PHUONG_ID, AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, 0 AS SO_TRE_18_THANG,  0 AS SO_DOI_TUONG_TIEM_VNNB_1_2 , 0 AS SO_DOI_TUONG_TIEM_VNNB_3, 0 AS SO_DOI_TUONG_TIEM_THUONG_HAN, ";
            // These outer names (SOI2, Rubella, BH4, VNNB1–3, THUONGHAN) must match the aliases
            // built inside DATA2 by the _03_01 fragment. Oracle folds unquoted names to upper
            // case, so soi2 there matches DATA2.SOI2 here.
            sql += BuildQuerySelectDataTCTETren1TuoiFromJoin();
            sql += "FROM (SELECT ";
            sql += BuildQueryAllLocations(SearchParam);
            sql += ") AllLocation ";

            //Lich su tiem
            sql += " LEFT JOIN (SELECT ";
            // The location columns come first in the subquery's SELECT, ahead of the count
            // columns. The ON DATA2.LocationId condition and the GROUP BY below depend on them.
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            //Tiêm phòng 03/01
            sql += BuildQuerySelectDataTCTETren1TuoiFromTable_03_01(SearchParam.YEAR);
            sql += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
            // The alias l tested in the WHERE clause is not in the FROM list written above, so it
            // has to come from this appended fragment. Changing one without the other breaks the
            // query.
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // Only rows with IS_ACTIVE = 0 on subject, location and injection, TRANG_THAI_MUI_TIEM
            // = 2 and hinh_thuc_tiem_chung = 1 are counted. :YEAR is compared with the injection
            // year. TRUNC drops the time, so a shot given late on TOI_NGAY still passes; TOI_NGAY
            // is read with the DD/MM/YYYY mask.
            sql += " WHERE dt.IS_ACTIVE=" + 0 + " AND l.IS_ACTIVE=" + 0 + "  AND lst.IS_ACTIVE=" + 0 + "  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID "
                + " AND lst.hinh_thuc_tiem_chung = " + 1 + " "
                + " AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID AND "
                + "  EXTRACT(year FROM lst.NGAY_TIEM)=:YEAR" + " "
                + " AND TRUNC(lst.NGAY_TIEM) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') "
                + " AND dt.XA_DANG_KY_ID= ";
            // The WHERE text ends with "dt.XA_DANG_KY_ID=", so this fragment has to supply the
            // right-hand side that ties each subject's registered commune to the location filter.
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);

            // Grouping by the location columns makes each SUM a per-location total, one DATA2 row
            // per location that has data.
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);

            // DATA2 is closed and LEFT JOINed, so locations without any qualifying injection stay
            // in the result with null counts, which the NVL2 wrappers turn into 0.
            sql += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";


            //Parameter
            List<OracleParameter> lstParams = new List<OracleParameter>();	        

            // PARENTID and PARENTID2 are bound only when CAP_ID > 0. With CAP_ID 0 or less the
            // list holds just YEAR and TOI_NGAY, so the placeholders in the built SQL must match
            // that count.
            if (SearchParam.CAP_ID > 0)
            {                
                lstParams.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }


            // ODP.NET binds by position unless BindByName is set, so the order here must follow
            // the order of the placeholders in sql: PARENTID first, then :YEAR, then :TOI_NGAY,
            // then PARENTID2 for the location filter.
            lstParams.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            // YEAR is bound as the int from SearchParam. The same value is also concatenated as
            // literals into the _03_01 birth-date windows.
            lstParams.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                // BuildQueryGetParentId is called again for the second placeholder, so both parent
                // parameters carry what it returns for the same SearchParam.
                lstParams.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            
            //GetData
            List<TCTETren1Tuoi> lstReturn = context.Database.SqlQuery<TCTETren1Tuoi>(sql, lstParams.ToArray()).ToList();   
            


            // For each location row, LayDanhSachTiemChungTreTrenDiaBan is called once with that
            // row's DIA_PHUONG_ID, and its VNNB1–VNNB3 overwrite the SQL values. A report of N
            // locations therefore makes N more calls after the main query; all other columns keep
            // their SQL results.
            lstReturn.ForEach(e =>  
            {
                var lstBlance = LayDanhSachTiemChungTreTrenDiaBan(SearchParam, e.DIA_PHUONG_ID);

                e.VNNB1 =lstBlance.VNNB1;
                e.VNNB2 =lstBlance.VNNB2;
                e.VNNB3 =lstBlance.VNNB3;
               
            });            

            return lstReturn;
        }

        /// <summary>
        /// Same query shape as the method above, but subjects are chosen by birth year:
        /// EXTRACT(year FROM NGAY_SINH) = :YEAR, with NGAY_SINH up to TOI_NGAY. There is no
        /// hinh_thuc_tiem_chung filter. DIA_PHUONG_ID is not selected and nothing is
        /// post-processed, so VNNB1–VNNB3 come straight from SQL.
        /// </summary>
        public List<TCTETren1Tuoi> BaoCaoTCTETren1Tuoi_CongDonByDiaPhuong_02(BaoCaoSearchBO SearchParam)
        {
            string sql = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, 0 AS SO_TRE_18_THANG,  0 AS SO_DOI_TUONG_TIEM_VNNB_1_2 , 0 AS SO_DOI_TUONG_TIEM_VNNB_3, 0 AS SO_DOI_TUONG_TIEM_THUONG_HAN, ";
            sql += BuildQuerySelectDataTCTETren1TuoiFromJoin();
            sql += "FROM (SELECT ";
            sql += BuildQueryAllLocations(SearchParam);
            sql += ") AllLocation ";

            //Lich su tiem
            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // Uses the count fragment without birth-date or age windows, so any qualifying antigen
            // record of a subject born in the year counts, whatever their age at the shot.
            sql += BuildQuerySelectDataTCTETren1TuoiFromTable();
            sql += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The filter mirrors the first method except for the year test, which here uses
            // dt.NGAY_SINH instead of lst.NGAY_TIEM.
            sql += " WHERE dt.IS_ACTIVE=" + 0 + " AND l.IS_ACTIVE=" + 0 + "  AND lst.IS_ACTIVE=" + 0 + "  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID " // Đối tương được chỉnh sửa - active
                + " AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID AND "
                + "  EXTRACT(year FROM dt.NGAY_SINH)=:YEAR" + " "
                + " AND TRUNC(dt.NGAY_SINH) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') "
                + " AND dt.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);

            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);

            sql += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";


            //Parameter
            List<OracleParameter> lstParams = new List<OracleParameter>();	        

            if (SearchParam.CAP_ID > 0)
            {                
                lstParams.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }


            // Parameters are added in the same order as in the first method, following the
            // placeholder order described there.
            lstParams.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            lstParams.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                lstParams.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            
            //GetData
            return context.Database.SqlQuery<TCTETren1Tuoi>(sql, lstParams.ToArray()).ToList();
        }

        #region 01
        /// <summary>
        /// Outer column list for another report shape (VGBSS split, BCG, DPT/OPV 1–3, IPV, SOI1).
        /// NVL2(x, x, 0) returns x when x is not null and 0 otherwise, which turns the LEFT JOIN's
        /// missing rows into zeros.
        /// </summary>
        private string BuildQuerySelectDataTCTE02FromJoin()
        {
            return " NVL2(DATA2.VGBSS_TRUOC_24,DATA2.VGBSS_TRUOC_24,0) AS VGBSS_TRUOC_24,NVL2(DATA2.VGBSS_SAU_24,DATA2.VGBSS_SAU_24,0) AS VGBSS_SAU_24,NVL2(DATA2.BCG,DATA2.BCG,0) AS BCG,NVL2(DATA2.DPT1,DATA2.DPT1,0) AS DPT1,NVL2(DATA2.OPV1,DATA2.OPV1,0) AS OPV1,NVL2(DATA2.DPT2,DATA2.DPT2,0) AS DPT2,NVL2(DATA2.OPV2,DATA2.OPV2,0) AS OPV2,NVL2(DATA2.DPT3,DATA2.DPT3,0) AS DPT3,NVL2(DATA2.OPV3,DATA2.OPV3,0) AS OPV3,NVL2(DATA2.IPV,DATA2.IPV,0) AS IPV,NVL2(DATA2.SOI1,DATA2.SOI1,0) AS SOI1 ";
        }
        /// <summary>
        /// Outer list paired with BuildQuerySelectDataTCTEDuoi1TuoiFromTable. Every alias read from
        /// DATA2 here must be produced by that fragment.
        /// </summary>
        private string BuildQuerySelectDataTCTEDuoi1TuoiFromJoin()
        {
            return " NVL2(DATA2.VGBSS_TRUOC_24,DATA2.VGBSS_TRUOC_24,0) AS VGBSS_TRUOC_24,NVL2(DATA2.VGBSS_SAU_24,DATA2.VGBSS_SAU_24,0) AS VGBSS_SAU_24,NVL2(DATA2.BCG,DATA2.BCG,0) AS BCG,NVL2(DATA2.VGB1,DATA2.VGB1,0) AS VGB1,NVL2(DATA2.VGB2,DATA2.VGB2,0) AS VGB2,NVL2(DATA2.VGB3,DATA2.VGB3,0) AS VGB3,NVL2(DATA2.BH1,DATA2.BH1,0) AS BH1,NVL2(DATA2.BH2,DATA2.BH2,0) AS BH2,NVL2(DATA2.BH3,DATA2.BH3,0) AS BH3,NVL2(DATA2.OPV1,DATA2.OPV1,0) AS OPV1,NVL2(DATA2.HG1,DATA2.HG1,0) AS HG1,NVL2(DATA2.HG2,DATA2.HG2,0) AS HG2,NVL2(DATA2.HG3,DATA2.HG3,0) AS HG3,NVL2(DATA2.Hib1,DATA2.Hib1,0) AS Hib1,NVL2(DATA2.Hib2,DATA2.Hib2,0) AS Hib2,NVL2(DATA2.Hib3,DATA2.Hib3,0) AS Hib3,NVL2(DATA2.OPV2,DATA2.OPV2,0) AS OPV2,NVL2(DATA2.UV1,DATA2.UV1,0) AS UV1,NVL2(DATA2.UV2,DATA2.UV2,0) AS UV2,NVL2(DATA2.UV3,DATA2.UV3,0) AS UV3,NVL2(DATA2.OPV3,DATA2.OPV3,0) AS OPV3,NVL2(DATA2.OPV4,DATA2.OPV4,0) AS OPV4,NVL2(DATA2.SOI1,DATA2.SOI1,0) AS SOI1 ";
        }
        private string BuildQuerySelectDataTCTETren1TuoiFromJoin()
        {
            // Carries seven count columns out of DATA2. HG4 and UV4, which the inner fragments
            // also compute, are not selected in the outer query.
            return " NVL2(DATA2.SOI2,DATA2.SOI2,0) AS SOI2,NVL2(DATA2.Rubella,DATA2.Rubella,0) AS Rubella,NVL2(DATA2.BH4,DATA2.BH4,0) AS BH4,NVL2(DATA2.VNNB1,DATA2.VNNB1,0) AS VNNB1,NVL2(DATA2.VNNB2,DATA2.VNNB2,0) AS VNNB2,NVL2(DATA2.VNNB3,DATA2.VNNB3,0) AS VNNB3,NVL2(DATA2.THUONGHAN,DATA2.THUONGHAN,0) AS THUONGHAN ";
        }

        //Select cơ bản
        private string BuildQuerySelectDataTCTE02FromTable()
        {
            // Counts by lst.VACXIN_ID and THU_TU_MUI_TIEM on the injection row rather than by
            // antigen record. Dose 1 of vaccine 1 is split by VGBSS_24H: 0 goes to VGBSS_TRUOC_24
            // and 1 to VGBSS_SAU_24. Any other VGBSS_24H value falls in neither column.
            return " SUM (CASE WHEN lst.VACXIN_ID=1 AND lst.THU_TU_MUI_TIEM=1 AND lst.VGBSS_24H=0 THEN 1 ELSE 0 END) AS VGBSS_TRUOC_24,  SUM (CASE WHEN lst.VACXIN_ID=1 AND lst.THU_TU_MUI_TIEM=1 AND lst.VGBSS_24H=1 THEN 1 ELSE 0 END) AS VGBSS_SAU_24,   SUM (CASE WHEN lst.VACXIN_ID=2 AND lst.THU_TU_MUI_TIEM=1 THEN 1 ELSE 0 END) AS BCG,   SUM (CASE WHEN lst.VACXIN_ID=3 AND lst.THU_TU_MUI_TIEM=1 THEN 1 ELSE 0 END) AS DPT1,   SUM (CASE WHEN lst.VACXIN_ID=4 AND lst.THU_TU_MUI_TIEM=1 THEN 1 ELSE 0 END) AS OPV1,   SUM (CASE WHEN lst.VACXIN_ID=3 AND lst.THU_TU_MUI_TIEM=2 THEN 1 ELSE 0 END) AS DPT2,   SUM (CASE WHEN lst.VACXIN_ID=4 AND lst.THU_TU_MUI_TIEM=2 THEN 1 ELSE 0 END) AS OPV2,   SUM (CASE WHEN lst.VACXIN_ID=3 AND lst.THU_TU_MUI_TIEM=3 THEN 1 ELSE 0 END) AS DPT3,   SUM (CASE WHEN lst.VACXIN_ID=4 AND lst.THU_TU_MUI_TIEM=3 THEN 1 ELSE 0 END) AS OPV3,   SUM (CASE WHEN lst.VACXIN_ID=52 AND lst.THU_TU_MUI_TIEM=1 THEN 1 ELSE 0 END) AS IPV,   SUM (CASE WHEN lst.VACXIN_ID=6 AND lst.THU_TU_MUI_TIEM=1 THEN 1 ELSE 0 END) AS SOI1  ";
        }
        private string BuildQuerySelectDataTCTEDuoi1TuoiFromTable()
        {
            // Counts by antigen record. Antigen 3 is numbered by STT_VGB while the others use STT.
            // Dose 1 of antigen 3 lands in exactly one of VGBSS_TRUOC_24, VGBSS_SAU_24 or VGB1,
            // for VGBSS_24H 0, 1 or null.
            return " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=3 AND kn.STT_VGB=1 AND kn.VGBSS_24H=0 THEN 1 ELSE 0 END) AS VGBSS_TRUOC_24,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=3 AND kn.STT_VGB=1 AND kn.VGBSS_24H=1 THEN 1 ELSE 0 END) AS VGBSS_SAU_24,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=3 AND kn.STT_VGB=1 AND kn.VGBSS_24H is null THEN 1 ELSE 0 END) AS VGB1,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=3 AND kn.STT_VGB=2 THEN 1 ELSE 0 END) AS VGB2,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=3 AND kn.STT_VGB=3 THEN 1 ELSE 0 END) AS VGB3,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=270 AND kn.STT=1 THEN 1 ELSE 0 END) AS BCG,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=5 AND kn.STT=1 THEN 1 ELSE 0 END) AS BH1,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=5 AND kn.STT=2 THEN 1 ELSE 0 END) AS BH2,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=5 AND kn.STT=3 THEN 1 ELSE 0 END) AS BH3,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=290 AND kn.STT=1 THEN 1 ELSE 0 END) AS HG1,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=290 AND kn.STT=2 THEN 1 ELSE 0 END) AS HG2,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=290 AND kn.STT=3 THEN 1 ELSE 0 END) AS HG3,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=291 AND kn.STT=1 THEN 1 ELSE 0 END) AS UV1,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=291 AND kn.STT=2 THEN 1 ELSE 0 END) AS UV2,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=291 AND kn.STT=3 THEN 1 ELSE 0 END) AS UV3,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=172 AND kn.STT=1 THEN 1 ELSE 0 END) AS Hib1,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=172 AND kn.STT=2 THEN 1 ELSE 0 END) AS Hib2,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=172 AND kn.STT=3 THEN 1 ELSE 0 END) AS Hib3,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=2 AND kn.STT=1 THEN 1 ELSE 0 END) AS OPV1,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=2 AND kn.STT=2 THEN 1 ELSE 0 END) AS OPV2,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=2 AND kn.STT=3 THEN 1 ELSE 0 END) AS OPV3,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=2 AND kn.STT=4 THEN 1 ELSE 0 END) AS OPV4,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=8 AND kn.STT=1 THEN 1 ELSE 0 END) AS SOI1 ";
        }
        private string BuildQuerySelectDataTCTETren1TuoiFromTable()
        {
            // The VNNB columns are cumulative. An antigen-9 dose 1 given with vaccine 171 adds 1
            // to VNNB1, VNNB2 and VNNB3. A dose 2 with 171 adds to VNNB2 and VNNB3; a dose 2 with
            // another vaccine adds to VNNB2 only, and a dose 3 to VNNB3 only. CASE stops at the
            // first matching WHEN, so one record adds at most 1 per column.
            return " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=8 AND kn.STT=2 THEN 1 ELSE 0 END) AS SOI2,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=176 AND kn.STT=1 THEN 1 ELSE 0 END) AS Rubella,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=5 AND kn.STT=4 THEN 1 ELSE 0 END) AS BH4,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=290 AND kn.STT=4 THEN 1 ELSE 0 END) AS HG4,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=291 AND kn.STT=4 THEN 1 ELSE 0 END) AS UV4,  SUM (CASE " +
                                         @"
                            WHEN kn.KHANG_NGUYEN_ID=9 
                                AND kn.STT=1 THEN 1 
                            ELSE 0 END) AS VNNB1,  SUM (CASE 
                            WHEN kn.KHANG_NGUYEN_ID=9 
                                AND kn.STT=1
                                AND lst.VACXIN_ID=171 THEN 1 
                            WHEN kn.KHANG_NGUYEN_ID=9 
                                AND kn.STT=2 THEN 1
                            ELSE 0 END) AS VNNB2,  SUM (CASE 
                            WHEN kn.KHANG_NGUYEN_ID=9 
                                AND kn.STT=1
                                AND lst.VACXIN_ID=171 THEN 1
                            WHEN kn.KHANG_NGUYEN_ID=9 
                                AND kn.STT=2
                                AND lst.VACXIN_ID=171 THEN 1
                            WHEN kn.KHANG_NGUYEN_ID=9 
                                AND kn.STT=3 THEN 1 
                            ELSE 0 END) AS VNNB3,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=13 AND kn.STT=1 THEN 1 ELSE 0 END) AS THUONGHAN ";
        }
        /// <summary>
        /// Birth-date windows are computed in C# from Nam and concatenated as literals. For Nam
        /// 2024: soi2, rubella and bh4 need birth after 01/01/2022 and on or before 30/06/2023.
        /// vnnb1 and vnnb3 need birth after 01/01/2018 and before 31/12/2023, and vnnb2 before
        /// 31/12/2022. Oracle turns '01/01/' || 2022 into '01/01/2022' before TO_DATE.
        /// </summary>
        private string BuildQuerySelectDataTCTETren1TuoiFromTable_03_01(int Nam)
        {            
            // vnnb2 and vnnb3 also run a correlated subquery over the same subject's active,
            // still-followed (ngung_theo_doi null or 0), administered antigen-9 records. vnnb2
            // needs a dose-1 record that passes the day-difference test against this record's
            // NGAY_TIEM. vnnb3 needs a dose-2 record with MONTHS_BETWEEN of at least 12. With no
            // such record the subquery SUM is null, null >= 1 is not true, and the record adds 0.
            string query = "SUM(CASE WHEN kn.khang_nguyen_id = 8 AND kn.stt = 2 AND dt.ngay_sinh > TO_DATE('01/01/' || " + (Nam - 2).ToString() + ", 'dd/MM/yyyy') AND dt.ngay_sinh <= TO_DATE('30/06/' || " + (Nam - 1).ToString() + ", 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS soi2,  SUM(CASE WHEN kn.khang_nguyen_id = 176 AND kn.stt = 1 AND dt.ngay_sinh > TO_DATE('01/01/' || " + (Nam - 2).ToString() + ", 'dd/MM/yyyy') AND dt.ngay_sinh <= TO_DATE('30/06/' || " + (Nam - 1).ToString() + ", 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS rubella,  SUM(CASE WHEN kn.khang_nguyen_id = 5 AND kn.stt = 4 AND dt.ngay_sinh > TO_DATE('01/01/' || " + (Nam - 2).ToString() + ", 'dd/MM/yyyy') AND dt.ngay_sinh <= TO_DATE('30/06/' || " + (Nam - 1).ToString() + ", 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS bh4,  SUM(CASE WHEN kn.khang_nguyen_id = 9 AND kn.stt = 1 AND dt.ngay_sinh > TO_DATE('01/01/' || " + (Nam - 6).ToString() + ", 'dd/MM/yyyy') AND dt.ngay_sinh < TO_DATE('31/12/' || " + (Nam - 1).ToString() + ", 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS vnnb1,  SUM(CASE\r\n                        WHEN kn.khang_nguyen_id = 9\r\n                             AND kn.stt = 2\r\n                             AND dt.ngay_sinh > TO_DATE('01/01/' || " + (Nam - 6).ToString() + ", 'dd/MM/yyyy') AND dt.ngay_sinh < TO_DATE('31/12/' || " + (Nam - 2).ToString() + ", 'dd/MM/yyyy')\r\n                              --thêm điều kiện khoảng cách với mũi 1 >= 7 ngày\r\n                             AND(\r\n                            SELECT\r\n                                SUM(CASE\r\n                                    WHEN kns.khang_nguyen_id = 9\r\n                                            AND kns.stt = 1\r\n                                            AND ( kns.ngay_tiem - kn.ngay_tiem = null or kns.ngay_tiem - kn.ngay_tiem >= 7)\r\n                                    THEN 1\r\n                                    ELSE 0\r\n                                END)\r\n                            FROM\r\n                                doi_tuong_2 dts, lich_su_tiem_2 lsts, lich_su_tiem_khang_nguyen kns\r\n                            WHERE\r\n                                dts.doi_tuong_2_id = dt.doi_tuong_2_id\r\n                                AND dts.is_active = 0\r\n                                 AND nvl(dts.ngung_theo_doi, 0) = 0\r\n                                 AND lsts.is_active = 0\r\n                                 AND lsts.trang_thai_mui_tiem = 2\r\n                                 AND dts.doi_tuong_2_id = lsts.doi_tuong_id\r\n                                 AND lsts.ngay_tiem IS NOT NULL\r\n                                 AND lsts.lich_su_tiem_id = kns.lich_su_tiem_id\r\n                        ) >= 1\r\n                        THEN 1\r\n                        ELSE 0\r\n                    END) AS vnnb2,  SUM(CASE\r\n                        WHEN kn.khang_nguyen_id = 9\r\n                             AND kn.stt = 3\r\n                             AND dt.ngay_sinh > TO_DATE('01/01/' || " + (Nam - 6).ToString() + ", 'dd/MM/yyyy') AND dt.ngay_sinh < TO_DATE('31/12/' || " + (Nam - 1).ToString() + ", 'dd/MM/yyyy')\r\n                              --thêm điều kiện khoảng cách với mũi 2 >= 1 năm\r\n                             AND(\r\n                            SELECT\r\n                                SUM(CASE\r\n                                    WHEN kns.khang_nguyen_id = 9\r\n                                            AND kns.stt = 2\r\n                                            AND MONTHS_BETWEEN(kns.NGAY_TIEM, kn.NGAY_TIEM) >= 12" + @"
                                    THEN 1
                                    ELSE 0
                                END)
                            FROM
                                doi_tuong_2 dts, lich_su_tiem_2 lsts, lich_su_tiem_khang_nguyen kns
                            WHERE
                                dts.doi_tuong_2_id = dt.doi_tuong_2_id
                                AND dts.is_active = 0
                                 AND nvl(dts.ngung_theo_doi, 0) = 0
                                 AND lsts.is_active = 0
                                 AND lsts.trang_thai_mui_tiem = 2
                                 AND dts.doi_tuong_2_id = lsts.doi_tuong_id
                                 AND lsts.ngay_tiem IS NOT NULL
                                 AND lsts.lich_su_tiem_id = kns.lich_su_tiem_id
                        ) >= 1
                              THEN 1
                        ELSE 0
                    END) AS vnnb3,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=13 AND kn.STT=1 THEN 1 ELSE 0 END) AS THUONGHAN ";
            // Nam is an int, so the values concatenated into the text are only digits and an
            // optional minus sign.
            return query;
        }
        private string BuildQuerySelectDataTCTETren1Tuoi_03_01()
        {
            
            // Age-at-injection windows. SOI2, Rubella and BH4 need FLOOR(months) >= 18 and raw
            // months <= 25: 18.4 months passes, while 17.9 and 25.3 fail. VNNB doses need
            // FLOOR(months) > 11 and raw months < 72, so 12 full months up to just under 72. HG4,
            // UV4 and THUONGHAN have no window. The cumulative vaccine-171 pattern matches the
            // plain fragment.
            return @" SUM (CASE WHEN kn.KHANG_NGUYEN_ID=8 AND kn.STT=2 AND FLOOR(MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH)) >=18 AND MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH) <=25 THEN 1 ELSE 0 END) AS SOI2,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=176 AND kn.STT=1 AND FLOOR(MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH)) >=18 AND MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH) <=25  THEN 1 ELSE 0 END) AS Rubella,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=5 AND kn.STT=4 AND FLOOR(MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH)) >=18 AND MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH) <=25 THEN 1 ELSE 0 END) AS BH4,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=290 AND kn.STT=4 THEN 1 ELSE 0 END) AS HG4,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=291 AND kn.STT=4 THEN 1 ELSE 0 END) AS UV4,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=9 AND kn.STT=1 AND FLOOR(MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH)) >11 AND MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH) <72 THEN 1 ELSE 0 END) AS VNNB1,  SUM (CASE 
                                WHEN kn.KHANG_NGUYEN_ID=9 
                                    AND kn.stt = 1
                                    AND lst.vacxin_id = 171
                                    AND FLOOR(MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH)) >11 
                                    AND MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH) <72 THEN 1
                                WHEN kn.KHANG_NGUYEN_ID=9 
                                    AND kn.stt = 2
                                    AND FLOOR(MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH)) >11 
                                    AND MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH) <72 THEN 1 
                                ELSE 0 END) AS VNNB2,  SUM (CASE 
                            WHEN kn.KHANG_NGUYEN_ID=9 
                                AND kn.stt = 1
                                AND lst.vacxin_id = 171
                                AND FLOOR(MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH)) >11 
                                AND MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH) <72 THEN 1 
                            WHEN kn.KHANG_NGUYEN_ID=9 
                                AND kn.stt = 2
                                AND lst.vacxin_id = 171
                                AND FLOOR(MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH)) >11 
                                AND MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH) <72 THEN 1
                            WHEN kn.KHANG_NGUYEN_ID=9 
                                AND kn.stt = 3
                                AND FLOOR(MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH)) >11 
                                AND MONTHS_BETWEEN(lst.NGAY_TIEM,dt.NGAY_SINH) <72 THEN 1
                            ELSE 0 END) AS VNNB3,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=13 AND kn.STT=1 THEN 1 ELSE 0 END) AS THUONGHAN ";
        }
        /// <summary>
        /// Overload taking Nam. It applies the same birth windows as the _03_01 fragment to soi2,
        /// rubella and bh4, fixes the three VNNB columns at 0, and counts THUONGHAN with no window.
        /// A call without arguments gets the age-window version above instead.
        /// </summary>
        private string BuildQuerySelectDataTCTETren1Tuoi_03_01(int Nam)
        {
            return "SUM(CASE WHEN kn.khang_nguyen_id = 8 AND kn.stt = 2 AND dt.ngay_sinh > TO_DATE('01/01/' || " + (Nam - 2).ToString() + ", 'dd/MM/yyyy') AND dt.ngay_sinh <= TO_DATE('30/06/' || " + (Nam - 1).ToString() + ", 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS soi2,  SUM(CASE WHEN kn.khang_nguyen_id = 176 AND kn.stt = 1 AND dt.ngay_sinh > TO_DATE('01/01/' || " + (Nam - 2).ToString() + ", 'dd/MM/yyyy') AND dt.ngay_sinh <= TO_DATE('30/06/' || " + (Nam - 1).ToString() + ", 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS rubella,  SUM(CASE WHEN kn.khang_nguyen_id = 5 AND kn.stt = 4 AND dt.ngay_sinh > TO_DATE('01/01/' || " + (Nam - 2).ToString() + ", 'dd/MM/yyyy') AND dt.ngay_sinh <= TO_DATE('30/06/' || " + (Nam - 1).ToString() + ", 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS bh4,  0 AS vnnb1,  0 AS vnnb2,  0 AS vnnb3,  SUM (CASE WHEN kn.KHANG_NGUYEN_ID=13 AND kn.STT=1 THEN 1 ELSE 0 END) AS THUONGHAN ";
        }
        #endregion 01
    }
}
