/*
 * Builds Oracle SQL text for vaccination reports: the number of distinct people vaccinated per
 * vaccine item at a set of facilities, and per-location counts for children under 1 year and for
 * children above 1 year. Each report method concatenates literal SQL with fragments from the
 * class's BuildQuery helpers, then runs it either through the Entity Framework context with
 * OracleParameter values or through Query with Dapper DynamicParameters. The location reports
 * share one shape: an AllLocation list is LEFT JOINed to an aggregate DATA2 keyed by LocationId,
 * so a location with no matching vaccinations still yields a row. Each query keeps only
 * vaccination rows with TRANG_THAI_MUI_TIEM = 2.
 */
#region Using System
using Business.Business;
using Dapper;
using MongoDB.Driver;
using Nest;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
#endregion

namespace Business.CommonBusiness
{

    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {

        #region Báo cáo số đối tượng tiêm theo địa phương

        /// <summary>
        /// Builds a CTE of facility ids from the caller's scope, counts distinct vaccinated people
        /// per vaccine item in the TU_NGAY..TOI_NGAY window, and optionally narrows to a
        /// comma-separated list of item ids.
        /// </summary>
        public List<BaoCaoSoDTTiemVacxin> BaoCaoSoDTTiemVacxinTaiCoSoTheoVatTu(BaoCaoSearchBO SearchParam, int PHAN_LOAI_CO_SO)
        {
            #region Query
            string strQuery = string.Empty;
            string strQueryCoSoTheCanhTinh = string.Empty;
            List<OracleParameter> ListParam = new List<OracleParameter>();
            List<OracleParameter> ListParamVatTu = new List<OracleParameter>();
            #region Lấy điều kiện cơ sở : Tùy vào quyền
            // Any facility type other than TINH is limited to its own facility CO_SO_ID. A TINH
            // caller instead chooses the scope with CAP_ID: nationwide, by VUNG_MIEN_ID, TINH_ID,
            // HUYEN_ID or XA_ID.
            if (PHAN_LOAI_CO_SO != (int)CoSoTiemChung.TINH)
            {
                // The CTE must be named CO_SO_TIEM_CHUNG_tbl, because the main WHERE clause
                // selects COSO_ID from that name.
                strQueryCoSoTheCanhTinh =
                                        @"    CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND  COSO_ID =:CO_SO_ID_1 )
                                                                            ";
                ListParam.Add(new OracleParameter("CO_SO_ID_1", SearchParam.CO_SO_ID));
            }
            //Tuyến xã, bệnh viện huyện, trạm y tế xã, tiêm chưng ngoài, tiêm chủng của viện, khu vực, tỉnh
            else if (PHAN_LOAI_CO_SO == (int)CoSoTiemChung.TINH)
            {
                //Tổng hợp toàn quốc
                if (SearchParam.CAP_ID == (int)CapTongHopBaoCao.CẤP_TOÀN_QUỐC)
                {
                    // The nationwide scope binds no value, so the first entries in ListParam are
                    // then the two dates.
                    strQueryCoSoTheCanhTinh =
                                    @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0  
                                                                                          )";
                }
                //Tổng hợp cấp viện
                else if (SearchParam.CAP_ID == (int)CapTongHopBaoCao.CẤP_VIỆN_VỆ_SINH_DỊCH_TỄ)
                {
                    strQueryCoSoTheCanhTinh =
                               @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND VUNG_MIEN_ID = :VUNG_MIEN_ID
                                                                                          )";
                    ListParam.Add(new OracleParameter("VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID));
                }
                //Tổng hợp cấp tỉnh
                else if (SearchParam.CAP_ID == (int)CapTongHopBaoCao.CẤP_TỈNH)
                {
                    strQueryCoSoTheCanhTinh =
                               @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND TINH_ID = :TINH_ID
                                                                                          )";
                    ListParam.Add(new OracleParameter("TINH_ID", SearchParam.TINH_ID));
                }
                //Tổng hợp cấp huyện
                else if (SearchParam.CAP_ID == (int)CapTongHopBaoCao.CẤP_HUYỆN)
                {
                    strQueryCoSoTheCanhTinh =
                               @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND  HUYEN_ID = :HUYEN_ID
                                                                                          )";
                    ListParam.Add(new OracleParameter("HUYEN_ID", SearchParam.HUYEN_ID));
                }
                //Tổng hợp cấp xã
                else if (SearchParam.CAP_ID == (int)CapTongHopBaoCao.CẤP_XÃ)
                {
                    strQueryCoSoTheCanhTinh =
                               @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND XA_ID = :XA_ID
                                                                                          )";
                    ListParam.Add(new OracleParameter("XA_ID", SearchParam.XA_ID));
                }
            }


            #endregion

            // The chosen CTE text follows WITH directly, and the SELECT appended next becomes the
            // main query that uses it.
            strQuery += "WITH " + strQueryCoSoTheCanhTinh;

            // COUNT(DISTINCT DOI_TUONG_ID) counts a person once per vaccine item. Three doses of
            // one item count as 1, and doses of two different items count once in each group. NVL2
            // reports STT as 0 when STT_TCMR is null.
            strQuery += @"SELECT COUNT (DISTINCT (lst.DOI_TUONG_ID)) AS SoDoiTuongTiem,  vt.VAT_TU_ID  AS VACXIN_ID,  vt.TEN_VAT_TU  AS TEN_VACXIN, NVL2(vt.STT_TCMR,vt.STT_TCMR,0)  AS STT ";
            strQuery +=
                      @" FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, VAT_TU vt, VACXIN_2 vx ";

            // The ActiveType.ACTIVE value is concatenated as a numeric literal, not bound. The
            // joins tie each dose to its person and, through VACXIN_2, to its VAT_TU item.
            strQuery +=
                    @" WHERE lst.CO_SO_ID IN (SELECT COSO_ID FROM  CO_SO_TIEM_CHUNG_tbl) "
                    + " AND dt.IS_ACTIVE="
                    + (short)ActiveType.ACTIVE
                    + @"  AND lst.IS_ACTIVE="
                    + (short)ActiveType.ACTIVE
                    + @" AND vt.IS_ACTIVE ="
                    + (short)ActiveType.ACTIVE
                    + @" AND vx.IS_ACTIVE ="
                    + (short)ActiveType.ACTIVE
                    + @" AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID AND lst.TRANG_THAI_MUI_TIEM = 2 AND lst.VACXIN_ID=vx.VACXIN_ID ";

            // TRUNC drops the time of day, so a dose at any hour of TOI_NGAY falls in the window.
            // Both bounds are strings that TO_DATE reads as DD/MM/YYYY.
            strQuery +=
                       @"AND vx.VAT_TU_ID = vt.VAT_TU_ID AND lst.NGAY_TIEM IS NOT NULL  AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
            // Each non-blank id gets its own bind variable, named from the running count of item
            // parameters. For example, "12, ,34" gives ":VAT_TU_ID_0,:VAT_TU_ID_1" with values
            // "12" and "34", because the blank entry is skipped without using an index. A list
            // with only blanks adds no IN filter, so every item is reported.
            if (SearchParam.VAT_TU_ID != null && SearchParam.VAT_TU_ID.Trim() != "")
            {
                List<string> vatTuParamNames = new List<string>();
                foreach (string vatTuId in SearchParam.VAT_TU_ID.Split(','))
                {
                    if (vatTuId.Trim() == "") continue;
                    string paramName = "VAT_TU_ID_" + ListParamVatTu.Count;
                    vatTuParamNames.Add(":" + paramName);
                    ListParamVatTu.Add(new OracleParameter(paramName, vatTuId.Trim()));
                }
                if (vatTuParamNames.Count > 0)
                {
                    strQuery = strQuery + " AND vt.VAT_TU_ID IN (" + string.Join(",", vatTuParamNames) + ")";
                }
            }
            // STT_TCMR is grouped so it can be sorted. In an Oracle ascending sort, items with a
            // null STT_TCMR come last, even though their STT column shows 0.
            strQuery +=
                       @" GROUP BY vt.VAT_TU_ID,  vt.TEN_VAT_TU,  vt.STT_TCMR  ORDER BY vt.STT_TCMR ASC ";

            // The values are appended in the order their placeholders appear in the text: the
            // CTE's facility value, then TU_NGAY and TOI_NGAY, then the item ids from the trailing
            // IN list. The item ids are kept in a separate list for this reason.
            ListParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            ListParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            ListParam.AddRange(ListParamVatTu);
            // SqlQuery maps each column alias, such as SoDoiTuongTiem, VACXIN_ID, TEN_VACXIN and
            // STT, to the property of the same name on BaoCaoSoDTTiemVacxin.
            return context.Database.SqlQuery<BaoCaoSoDTTiemVacxin>(strQuery, ListParam.ToArray()).ToList();
            #endregion
        }

        #endregion

        #region TCT-TE-P01
        #region TE<1Tuổi CỘNG DỒN

        /// <summary>
        /// Returns one row per location for the under-1 report. A scalar subquery counts the
        /// children in the target group, and the joined DATA2 aggregate supplies the vaccination
        /// columns for doses in SearchParam.YEAR up to TOI_NGAY.
        /// </summary>
        public List<TCTEDuoi1Tuoi> BaoCaoTCTEDuoi1Tuoi_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
        {
            DateTime dtimeNow = DateTime.Now;
            // The start of the year is taken from the server clock, so NGAY_DAU_NAM always falls
            // in the current calendar year, whatever SearchParam.YEAR holds.
            DateTime dtimeNgayDauNam = new DateTime(dtimeNow.Year, 1, 1);

            #region Query
            // Runs once per AllLocation row. It matches the location through l.TINH_ID when CAP_ID
            // < 2, l.HUYEN_ID when CAP_ID = 2, and l.XA_ID otherwise. A child counts if they are
            // at least 270 days old today and born no more than 365 days before NGAY_DAU_NAM. A
            // child born 300 days before 1 January passes both tests; one born 400 days before
            // fails the second.
            string strQuery = @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG,  (SELECT COUNT(*) FROM DOI_TUONG_2 dt2 " +
                 BuildQueryFromLocationsForLichSuTiem(SearchParam)
              + @"  WHERE dt2.IS_ACTIVE=" + (short)ActiveType.ACTIVE + @" AND l.IS_ACTIVE=" + (short)ActiveType.ACTIVE + @"  AND dt2.XA_DANG_KY_ID                      = "
              + BuildQueryWhereLocationsForLichSuTiemNew(SearchParam) + " AND " + (SearchParam.CAP_ID < 2 ? "l.TINH_ID" : SearchParam.CAP_ID == 2 ? "l.HUYEN_ID" : "l.XA_ID") + " = AllLocation.LocationId "
              + @"  AND TRUNC(sysdate)                     - TRUNC(dt2.NGAY_SINH) >= 270 "
              + @"  AND TO_DATE(:NGAY_DAU_NAM,'DD/MM/YYYY') - TRUNC(dt2.NGAY_SINH) <= 365   ) AS SO_TRE_DUOI_1_TUOI,"
              + @"  0 AS SO_TCDD , 0 AS SO_TIEM_DU_8MUI, 0 AS SO_TRE_DUOC_BAO_VE_UVSS , 0 AS PU_NHE , 0 AS PU_NANG , ";
            strQuery += BuildQuerySelectDataTCTEDuoi1TuoiFromJoin();
            strQuery += @"FROM (SELECT ";
            strQuery += BuildQueryAllLocations(SearchParam);
            strQuery += @") AllLocation ";
            // The LEFT JOIN keeps every location in AllLocation, even one with no matching DATA2
            // group.
            strQuery += @" LEFT JOIN (SELECT ";
            strQuery += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            strQuery += BuildQuerySelectDataTCTEDuoi1TuoiFromTable();
            strQuery += @" FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
            strQuery += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            strQuery +=
                        @" WHERE dt.IS_ACTIVE=" + (short)ActiveType.ACTIVE + @" AND l.IS_ACTIVE=" + (short)ActiveType.ACTIVE + @"  AND lst.IS_ACTIVE=" + (short)ActiveType.ACTIVE +
                        @"  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL "
                      + @"  AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID AND   EXTRACT(year FROM lst.NGAY_TIEM)=:YEAR  AND TRUNC(lst.NGAY_TIEM) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') "
                      + @"  AND dt.XA_DANG_KY_ID= ";
            strQuery += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            strQuery += @"GROUP BY ";
            strQuery += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            strQuery += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            strQuery += @") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // The list follows the order in which placeholders occur in the assembled text: the
            // scalar subquery's parent filter and :NGAY_DAU_NAM, the parent value for the location
            // list, then :YEAR and :TOI_NGAY, then the inner location filter. The three parent
            // entries are added only when CAP_ID > 0.
            List<OracleParameter> ListParam = new List<OracleParameter>();
            // BuildQueryGetParentId is called again for each parent entry, so all three receive
            // the same SearchParam-based value.
            if (SearchParam.CAP_ID > 0) ListParam.Add(new OracleParameter("PARENT_ID", BuildQueryGetParentId(SearchParam)));
            ListParam.Add(new OracleParameter("NGAY_DAU_NAM", dtimeNgayDauNam.ToString("dd/MM/yyyy")));
            if (SearchParam.CAP_ID > 0) ListParam.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            ListParam.Add(new OracleParameter("YEAR", SearchParam.YEAR));
            ListParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0) ListParam.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));

            return context.Database.SqlQuery<TCTEDuoi1Tuoi>(strQuery, ListParam.ToArray()).ToList();

            #endregion
        }
        #endregion

        #region Trẻ em từ trên 1 tuổi
        /// <summary>
        /// Returns one row per location for the over-1 report, through the Entity Framework
        /// context. It counts vaccinations given between TU_NGAY and TOI_NGAY to children still
        /// being followed and younger than 5 at the time of the dose.
        /// </summary>
        public List<TCTETren1Tuoi> BaoCaoTCTETren1Tuoi(BaoCaoSearchBO SearchParam)
        {
            #region Query
            // The first four count columns are constant zeros. The remaining columns come from
            // BuildQuerySelectDataTCTETren1TuoiFromJoin over DATA2.
            string strQuery = @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, 0 AS SO_TRE_18_THANG,  0 AS SO_DOI_TUONG_TIEM_VNNB_1_2 , 0 AS SO_DOI_TUONG_TIEM_VNNB_3, 0 AS SO_DOI_TUONG_TIEM_THUONG_HAN, ";
            strQuery += BuildQuerySelectDataTCTETren1TuoiFromJoin();
            strQuery += @"FROM (SELECT ";
            strQuery += BuildQueryAllLocations(SearchParam);
            strQuery += @") AllLocation ";
            strQuery += @" LEFT JOIN (SELECT ";
            strQuery += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            strQuery += BuildQuerySelectDataTCTETren1Tuoi_03_01();
            strQuery += @" FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
            strQuery += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // NVL treats a null NGUNG_THEO_DOI as 0, so people with no value are kept. The age
            // test uses months divided by 12: a dose at 59 months gives 4.92 and is included,
            // while one at exactly 60 months gives 5 and is excluded.
            strQuery +=
                        @" WHERE dt.IS_ACTIVE=" + (short)ActiveType.ACTIVE + @"  AND NVL(dt.NGUNG_THEO_DOI,0) = 0 AND l.IS_ACTIVE=" + (short)ActiveType.ACTIVE + @"  AND lst.IS_ACTIVE=" + (short)ActiveType.ACTIVE +
                        @"  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL "
                      + @"AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID  "
                      + @" AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) "
                      + @" AND (MONTHS_BETWEEN (lst.NGAY_TIEM , dt.NGAY_SINH ) / 12) < 5"
                      + @" AND dt.XA_DANG_KY_ID= ";
            strQuery += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            strQuery += @"GROUP BY ";
            strQuery += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            strQuery += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            strQuery += @") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            List<OracleParameter> ListParam = new List<OracleParameter>();
            // PARENTID comes before the dates and PARENTID2 after them, matching where their
            // fragments sit around the date placeholders. Both are added only when CAP_ID > 0.
            if (SearchParam.CAP_ID > 0) ListParam.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));

            ListParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            ListParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0) ListParam.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            List<TCTETren1Tuoi> ret = new List<TCTETren1Tuoi>();
            try
            {
                // CommandTimeout is in seconds and is set on the shared context's Database, so the
                // 20-second limit also applies to later queries run through the same context.
                context.Database.CommandTimeout = 20;
                return context.Database.SqlQuery<TCTETren1Tuoi>(strQuery, ListParam.ToArray()).ToList();
            }
            catch (Exception timeoutEx)
            {
                // Any exception, not only a timeout, is written to the console. It is then
                // rethrown with throw;, which keeps the original stack trace for the caller.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(timeoutEx);
                throw;
            }
            return ret;
            #endregion
        }
        #endregion
        #region Trẻ em từ trên 1 tuổi

        /// <summary>
        /// Runs the same SQL as the context-based overload, but through Dapper's Query on the
        /// connection selected by cnn.NIIS_VALUE, with a 20-second timeout for this call only.
        /// </summary>
        public List<TCTETren1Tuoi> BaoCaoTCTETren1Tuoi(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            #region Query
            string strQuery = @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, 0 AS SO_TRE_18_THANG,  0 AS SO_DOI_TUONG_TIEM_VNNB_1_2 , 0 AS SO_DOI_TUONG_TIEM_VNNB_3, 0 AS SO_DOI_TUONG_TIEM_THUONG_HAN, ";
            strQuery += BuildQuerySelectDataTCTETren1TuoiFromJoin();
            strQuery += @"FROM (SELECT ";
            strQuery += BuildQueryAllLocations(SearchParam);
            strQuery += @") AllLocation ";
            strQuery += @" LEFT JOIN (SELECT ";
            strQuery += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            strQuery += BuildQuerySelectDataTCTETren1Tuoi_03_01();
            strQuery += @" FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
            strQuery += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            strQuery +=
                        @" WHERE dt.IS_ACTIVE=" + (short)ActiveType.ACTIVE + @"  AND NVL(dt.NGUNG_THEO_DOI,0) = 0 AND l.IS_ACTIVE=" + (short)ActiveType.ACTIVE + @"  AND lst.IS_ACTIVE=" + (short)ActiveType.ACTIVE +
                        @"  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL "
                      + @"AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID  "
                      + @" AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) "
                      + @" AND (MONTHS_BETWEEN (lst.NGAY_TIEM , dt.NGAY_SINH ) / 12) < 5"
                      + @" AND dt.XA_DANG_KY_ID= ";
            strQuery += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            strQuery += @"GROUP BY ";
            strQuery += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            strQuery += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            strQuery += @") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // The values go into DynamicParameters under the placeholder names used in the text:
            // PARENTID only when CAP_ID > 0, then TU_NGAY and TOI_NGAY.
            DynamicParameters dyParam = new DynamicParameters();
            if (SearchParam.CAP_ID > 0) dyParam.Add("PARENTID", BuildQueryGetParentId(SearchParam));

            dyParam.Add("TU_NGAY", SearchParam.TU_NGAY);
            dyParam.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            List<TCTETren1Tuoi> ret = new List<TCTETren1Tuoi>();
            try
            {
                return Query<TCTETren1Tuoi>(strQuery, cnn.NIIS_VALUE, dyParam, commandTimeout: 20).ToList(); ;
            }
            catch (Exception timeoutEx)
            {
                // As in the other overload, the exception is written to the console and rethrown
                // unchanged.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(timeoutEx);
                throw;
            }
            return ret;
            #endregion
        }
        /// <summary>
        /// Counts vaccinations for children born between NGAYSINH_TU_NGAY and NGAYSINH_TOI_NGAY.
        /// When LOAI_SO_LIEU is 1, the doses are also limited to TU_NGAY..TOI_NGAY. Unlike
        /// BaoCaoTCTETren1Tuoi, it has no under-5 age test and no NGUNG_THEO_DOI filter, and it
        /// uses the ...FromTable select fragment.
        /// </summary>
        public List<TCTETren1Tuoi> BaoCaoTCTETren1Tuoi_02(BaoCaoSearchBO SearchParam)
        {
            #region Query
            string strQuery = @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, 0 AS SO_TRE_18_THANG,  0 AS SO_DOI_TUONG_TIEM_VNNB_1_2 , 0 AS SO_DOI_TUONG_TIEM_VNNB_3, 0 AS SO_DOI_TUONG_TIEM_THUONG_HAN, ";
            strQuery += BuildQuerySelectDataTCTETren1TuoiFromJoin();
            strQuery += @"FROM (SELECT ";
            strQuery += BuildQueryAllLocations(SearchParam);
            strQuery += @") AllLocation ";
            strQuery += @" LEFT JOIN (SELECT ";
            strQuery += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            strQuery += BuildQuerySelectDataTCTETren1TuoiFromTable();
            strQuery += @" FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
            strQuery += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            strQuery +=
                        @" WHERE dt.IS_ACTIVE=" + (short)ActiveType.ACTIVE + @" AND l.IS_ACTIVE=" + (short)ActiveType.ACTIVE + @"  AND lst.IS_ACTIVE=" + (short)ActiveType.ACTIVE +
                        @"  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID "
                      + @" AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID "
                      + @" AND  (TRUNC(dt.NGAY_SINH) BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') ) ";
            // With any other LOAI_SO_LIEU, every qualifying dose ever given to a child in the
            // birth window counts, whatever its date.
            if (SearchParam.LOAI_SO_LIEU == 1) //Nếu số liệu tính từ ngày sinh và ngày tiêm thì phải có điều kiện ngày tiêm.
            {
                strQuery += " AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
            }
            strQuery += " AND dt.XA_DANG_KY_ID= ";
            strQuery += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            strQuery += @"GROUP BY ";
            strQuery += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            strQuery += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            strQuery += @") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            List<OracleParameter> ListParam = new List<OracleParameter>();
            // PARENTID must stay first, then the birth dates, then TU_NGAY and TOI_NGAY, then
            // PARENTID2, matching the order the placeholders appear in the text.
            if (SearchParam.CAP_ID > 0) ListParam.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));

            // The birth-date bounds are bound in every case because their placeholders are always
            // in the text.
            ListParam.Add(new OracleParameter("NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY));
            ListParam.Add(new OracleParameter("NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY));
            // The dose-date values are added under the same LOAI_SO_LIEU test that adds their
            // placeholders, so the text and the parameter list stay in step.
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                ListParam.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
                ListParam.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }
            if (SearchParam.CAP_ID > 0) ListParam.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            return context.Database.SqlQuery<TCTETren1Tuoi>(strQuery, ListParam.ToArray()).ToList();

            #endregion
        }
        /// <summary>
        /// Builds the over-1 report with explicit ANSI joins and BuildQueryAllLocationsEdit for the
        /// location list. It filters by birth-date range when LOAI_NGAY_SINH is 1, and otherwise by
        /// birth year relative to YEAR. It runs through Dapper and retries once on failure.
        /// </summary>
        public List<TCTETren1Tuoi> BaoCaoTCTETren1TuoiKhongNgaySinh_02(BaoCaoSearchBO SearchParam)
        {
            var parameters = new DynamicParameters();
            #region Query
            string strQuery = @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, 0 AS SO_TRE_18_THANG,  0 AS SO_DOI_TUONG_TIEM_VNNB_1_2 , 0 AS SO_DOI_TUONG_TIEM_VNNB_3, 0 AS SO_DOI_TUONG_TIEM_THUONG_HAN, ";
            strQuery += BuildQuerySelectDataTCTETren1TuoiFromJoin();
            strQuery += @"FROM (SELECT ";
            strQuery += BuildQueryAllLocationsEdit(SearchParam);
            strQuery += @") AllLocation ";
            strQuery += @" LEFT JOIN (SELECT ";
            strQuery += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            strQuery += BuildQuerySelectDataTCTETren1TuoiFromTable();
            // The left join keeps a dose that has no LICH_SU_TIEM_KHANG_NGUYEN row; its kn columns
            // are null. Here l is joined to XA through the registered commune, and no
            // location-where fragment is appended.
            strQuery += @" FROM DOI_TUONG_2 dt join LICH_SU_TIEM_2 lst on dt.DOI_TUONG_2_ID       =lst.DOI_TUONG_ID
                        left join LICH_SU_TIEM_KHANG_NGUYEN kn on  lst.LICH_SU_TIEM_ID     =kn.LICH_SU_TIEM_ID
                        join  XA l on dt.XA_DANG_KY_ID                  = l.XA_ID ";
            strQuery +=
                        @" WHERE dt.IS_ACTIVE=" + (short)ActiveType.ACTIVE + @" AND l.IS_ACTIVE=" + (short)ActiveType.ACTIVE + @"  AND lst.IS_ACTIVE=" + (short)ActiveType.ACTIVE +
                        @"  AND lst.TRANG_THAI_MUI_TIEM = 2   AND lst.NGAY_TIEM IS NOT NULL  ";
            if (SearchParam.LOAI_SO_LIEU == 1) //Nếu số liệu tính từ ngày sinh và ngày tiêm thì phải có điều kiện ngày tiêm.
            {
                // TRUNC drops the time of day, so a vaccination at any hour of TOI_NGAY is
                // included.
                strQuery += " AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
            }
            // LOAI_NGAY_SINH chooses between an explicit birth-date window and a birth-year
            // cutoff, and only the chosen branch's values are added to parameters.
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                // Unlike the dose-date filter, NGAY_SINH is compared with its time part, so a
                // stored value later than midnight on NGAYSINH_TOI_NGAY falls outside the range.
                strQuery += " AND ((dt.NGAY_SINH) BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') ) ";
            }
            else
            {
                //SO_TRE_DUOI_1_TUOI
                // 1. Số trẻ em dưới 1 tuổi là toàn bộ số trẻ em trên địa bàn có tuổi trên 9 tháng lũy kế + Số trẻ em dưới 12 tháng tuổi tiêm từ 1/1->31/12/2016 năm báo cáo. 
                strQuery += " AND EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1 ";
                // With YEAR = Y, children born in year Y − 1 or later pass. P_NAM is added here,
                // before the other values, because Dapper binds the parameters by name.
                parameters.Add("P_NAM", SearchParam.YEAR);
            }

            strQuery += "GROUP BY ";
            strQuery += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            strQuery += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            strQuery += @") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // Each value is added only under the same condition that placed its placeholder in the
            // text: PARENTID when CAP_ID > 0, the dose dates when LOAI_SO_LIEU is 1, and the birth
            // dates when LOAI_NGAY_SINH is 1.
            if (SearchParam.CAP_ID > 0) parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
                parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            }
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                parameters.Add("NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                parameters.Add("NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);
            }
            try
            {
                // Uses the Query overload without an explicit connection or timeout.
                return Query<TCTETren1Tuoi>(strQuery, parameters).ToList();
            }
            catch (Exception timeoutEx)
            {
                // The first failure is logged and the identical query is run once more. If the
                // second attempt fails, its exception reaches the caller.
                log.Error(timeoutEx);
                return Query<TCTETren1Tuoi>(strQuery, parameters).ToList();
            }
            #endregion
        }
        #endregion

        #endregion

    }

}
