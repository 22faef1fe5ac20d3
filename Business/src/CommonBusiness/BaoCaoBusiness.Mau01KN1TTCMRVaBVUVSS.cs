/*
 * Builds and runs Oracle report queries that count, per location, children with
 * TRE_DUOC_BAO_VE_UVSS set, and per-antigen vaccination counts from LICH_SU_TIEM_2 and
 * LICH_SU_TIEM_KHANG_NGUYEN. Every query has the same shape: a full list of locations from
 * BuildQueryAllLocations is LEFT JOINed on LocationId to a grouped count subquery, so locations
 * with no matching records still appear, with zeros. The location-dependent SQL pieces (select,
 * from, where, group by, order by) come from the class's Build helpers, each fed the same
 * SearchParam, and their outputs are glued between fixed text in a set order. Date and year limits
 * are bound through Dapper DynamicParameters. The variants differ in which date filter they apply,
 * which SearchParam fields feed it, and the timeout or connection passed to Query.
 */
using Business.CommonBusiness.BaoCao;
using Dapper;
using DAL;
using Model.TCMR;
using Payment.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Counts children flagged with TRE_DUOC_BAO_VE_UVSS whose ngay_bvuvss falls in the
        /// TU_NGAY–TOI_NGAY range, grouped per location.
        /// </summary>
        public List<TCTEBVUVSS> LayDuLieuBaoCao_01KN1TTCMR_BVUVSS(BaoCaoSearchBO SearchParam)
        {
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG,  ";
            // NVL2(x, x, 0) yields x when it is not null, else 0. A location with no DATA2 row
            // after the LEFT JOIN therefore shows 0 instead of NULL.
            query += " NVL2(DATA2.SO_TRE_DUOC_BAO_VE_UVSS,DATA2.SO_TRE_DUOC_BAO_VE_UVSS,0) AS SO_TRE_DUOC_BAO_VE_UVSS  ";
            query += "FROM (SELECT ";
            query += BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT ";
            // The helper's text sits directly before COUNT, so it has to end with a comma. It must
            // also expose a LocationId column, because the join at the end matches on
            // DATA2.LocationId.
            query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query += " COUNT (dt.DOI_TUONG_2_ID) AS SO_TRE_DUOC_BAO_VE_UVSS ";
            query += " FROM DOI_TUONG_2 dt , COSOTIEMCHUNG cs ";
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The active flag for dt is concatenated into the SQL as a number rather than bound.
            // The facility flag is compared with the literal 0.
            query += " WHERE dt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND dt.IS_ACTIVE=" + (short)ActiveType.HOAT_DONG + "";
            query += " AND dt.TRE_DUOC_BAO_VE_UVSS=1 ";
            // TO_DATE uses the DD/MM/YYYY mask, so tu_ngay and toi_ngay must be strings in that
            // form. trunc drops the time part, so records on the last day are included.
            query += " AND (trunc(dt.ngay_bvuvss) BETWEEN TO_DATE(:tu_ngay,'DD/MM/YYYY') AND TO_DATE(:toi_ngay,'DD/MM/YYYY')) ";
            query += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 ";
            // With YEAR = Y, only children born in year Y-1 or later, and no later than toi_ngay,
            // are counted.
            query += " AND EXTRACT(year FROM dt.NGAY_SINH) >= :YEAR - 1 AND TRUNC(dt.NGAY_SINH) <= TO_DATE(:toi_ngay,'DD/MM/YYYY')";
            query += " AND cs.XA_ID = ";
            // The helper's output is the right-hand side of "cs.XA_ID =", so it must begin with a
            // value or expression that completes that comparison.
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            // "GROUP BY " is followed straight by the helper's text, which must list the grouping
            // columns. The ORDER BY fragment comes after it, inside the DATA2 subquery.
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            DynamicParameters param = new DynamicParameters();
            // PARENTID is bound only when CAP_ID is positive. The fixed SQL here never names it,
            // so any :PARENTID reference must come from the Build helper fragments.
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            param.Add("tu_ngay", SearchParam.TU_NGAY);
            param.Add("toi_ngay", SearchParam.TOI_NGAY);
            param.Add("YEAR", SearchParam.YEAR);
            return this.Query<TCTEBVUVSS>(query, param).ToList();
        }
        /// <summary>
        /// Counts the same flagged children, but the only date limit is an optional birth-date
        /// range. It runs with a 20-second command timeout.
        /// </summary>
        public List<TCTEBVUVSS> LayDuLieuBaoCao_01KN1TTCMR_BVUVSS_02(BaoCaoSearchBO SearchParam)
        {
            var param = new DynamicParameters();
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG,  ";
            query += " NVL2(DATA2.SO_TRE_DUOC_BAO_VE_UVSS,DATA2.SO_TRE_DUOC_BAO_VE_UVSS,0) AS SO_TRE_DUOC_BAO_VE_UVSS  ";
            query += "FROM (SELECT ";
            query += BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT ";
            query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query += " COUNT (dt.DOI_TUONG_2_ID) AS SO_TRE_DUOC_BAO_VE_UVSS ";
            query += " FROM DOI_TUONG_2 dt , COSOTIEMCHUNG cs ";
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            query += " WHERE dt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND dt.IS_ACTIVE=" + (short)ActiveType.HOAT_DONG + "";
            query += " AND dt.TRE_DUOC_BAO_VE_UVSS=1 ";
            // When LOAI_BAO_CAO is 1, children are limited to birth dates between NGAYSINH_TU_NGAY
            // and NGAYSINH_TOI_NGAY, and those two parameters are bound. For any other value no
            // date filter is added and no date parameters are bound.
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                query += " AND (TRUNC(dt.NGAY_SINH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
                param.Add("TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                param.Add("TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);
            }
            query += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 ";
            query += " AND cs.XA_ID = ";
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            var data = new List<TCTEBVUVSS>();
            try
            {
                // Runs with a 20-second command timeout. Any exception, including a timeout, is
                // written to the console and rethrown.
                data = this.Query<TCTEBVUVSS>(query, param, null, true, 20).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            return data;
        }
        /// <summary>
        /// Same query and parameters as the overload above. It differs only in passing
        /// cnn.NIIS_VALUE as an extra argument to Query.
        /// </summary>
        public List<TCTEBVUVSS> LayDuLieuBaoCao_01KN1TTCMR_BVUVSS_02(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            var param = new DynamicParameters();
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG,  ";
            query += " NVL2(DATA2.SO_TRE_DUOC_BAO_VE_UVSS,DATA2.SO_TRE_DUOC_BAO_VE_UVSS,0) AS SO_TRE_DUOC_BAO_VE_UVSS  ";
            query += "FROM (SELECT ";
            query += BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT ";
            query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query += " COUNT (dt.DOI_TUONG_2_ID) AS SO_TRE_DUOC_BAO_VE_UVSS ";
            query += " FROM DOI_TUONG_2 dt , COSOTIEMCHUNG cs ";
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            query += " WHERE dt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND dt.IS_ACTIVE=" + (short)ActiveType.HOAT_DONG + "";
            query += " AND dt.TRE_DUOC_BAO_VE_UVSS=1 ";
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                query += " AND (TRUNC(dt.NGAY_SINH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
                param.Add("TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                param.Add("TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);
            }
            query += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 ";
            query += " AND cs.XA_ID = ";
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            var data = new List<TCTEBVUVSS>();
            try
            {
                // Uses the same 20-second timeout as the other overload. Any exception is written
                // to the console and rethrown.
                data = this.Query<TCTEBVUVSS>(query, cnn.NIIS_VALUE, param, null, true, 20).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            return data;
        }

        /// <summary>
        /// Counts flagged children cumulatively: everyone born in YEAR or later up to TOI_NGAY.
        /// There is no ngay_bvuvss range.
        /// </summary>
        public List<TCTEBVUVSS> LayDuLieuBaoCao_01KN1TTCMR_BVUVSS_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
        {
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG,  ";
            query += " NVL2(DATA2.SO_TRE_DUOC_BAO_VE_UVSS,DATA2.SO_TRE_DUOC_BAO_VE_UVSS,0) AS SO_TRE_DUOC_BAO_VE_UVSS ";
            query += "FROM (SELECT ";
            query += BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT ";
            query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query += " COUNT (dt.DOI_TUONG_2_ID) AS SO_TRE_DUOC_BAO_VE_UVSS ";
            query += " FROM DOI_TUONG_2 dt , COSOTIEMCHUNG cs ";
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            query += " WHERE dt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND dt.IS_ACTIVE=" + (short)ActiveType.HOAT_DONG + "";
            query += " AND dt.TRE_DUOC_BAO_VE_UVSS=1 ";
            // The comparison is >= :YEAR, with no minus one as in the first method. With YEAR = Y,
            // births from the start of Y through TOI_NGAY count.
            query += " AND EXTRACT(year FROM dt.NGAY_SINH) >= :YEAR ";
            query += " AND TRUNC(dt.NGAY_SINH) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ";
            query += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 ";
            query += " AND cs.XA_ID = ";
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            DynamicParameters param = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            param.Add("YEAR", SearchParam.YEAR);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            return this.Query<TCTEBVUVSS>(query, param).ToList();
        }

        /// <summary>
        /// Like the method above, but limited to children born in exactly YEAR. The upper bound
        /// comes from NGAYSINH_TOI_NGAY rather than TOI_NGAY.
        /// </summary>
        public List<TCTEBVUVSS> LayDuLieuBaoCao_01KN1TTCMR_BVUVSS_CongDonByDiaPhuong_02(BaoCaoSearchBO SearchParam)
        {
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG,  ";
            query += " NVL2(DATA2.SO_TRE_DUOC_BAO_VE_UVSS,DATA2.SO_TRE_DUOC_BAO_VE_UVSS,0) AS SO_TRE_DUOC_BAO_VE_UVSS ";
            query += "FROM (SELECT ";
            query += BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT ";
            query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query += " COUNT (dt.DOI_TUONG_2_ID) AS SO_TRE_DUOC_BAO_VE_UVSS ";
            query += " FROM DOI_TUONG_2 dt , COSOTIEMCHUNG cs ";
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            query += " WHERE dt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND dt.IS_ACTIVE=" + (short)ActiveType.HOAT_DONG + "";
            query += " AND dt.TRE_DUOC_BAO_VE_UVSS=1 ";
            query += " AND EXTRACT(year FROM dt.NGAY_SINH) = :YEAR ";
            query += " AND TRUNC(dt.NGAY_SINH) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ";
            query += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 ";
            query += " AND cs.XA_ID = ";
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            DynamicParameters param = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            param.Add("YEAR", SearchParam.YEAR);
            // NGAYSINH_TOI_NGAY is bound under the name TOI_NGAY. The SQL only knows the :TOI_NGAY
            // placeholder.
            param.Add("TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);

            return this.Query<TCTEBVUVSS>(query, param).ToList();
        }

        /// <summary>
        /// Builds the per-location antigen report from completed injections (TRANG_THAI_MUI_TIEM =
        /// 2) dated within TU_NGAY–TOI_NGAY. Rows are matched to the commune where the child is
        /// registered.
        /// </summary>
        public List<TCTETheoKhangNguyenMau01KN1T> LayDuLieuBaoCao_01KN1TTCMR(BaoCaoSearchBO SearchParam)
        {
            // The four leading count columns are literal zeros in this method. Only the antigen
            // columns come from DATA2, through the NVL2 list.
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG,0 AS SO_TRE_DUOI_1_TUOI, ";
            query += " 0 AS SO_TCDD ,0 AS SO_TIEM_DU_8MUI, 0 AS SO_TRE_DUOC_BAO_VE_UVSS , ";
            query += BuildQuerySelectDataTCTE01KN1TTCMRFromJoin();
            query += "FROM (SELECT ";
            query += BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT ";
            query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // Its column names must match the DATA2 names that
            // BuildQuerySelectDataTCTE01KN1TTCMRFromJoin reads: VGBSS_TRUOC_24 through SOI.
            query += BuildQuerySelectDataTCTE01KN1TTCMRFromTable();
            query += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            query += " WHERE dt.IS_ACTIVE=" + (short)ActiveType.HOAT_DONG + "";
            // The alias l is not declared in the fixed FROM text. It must be introduced by the
            // BuildQueryFromLocationsForLichSuTiem fragment added above.
            query += " AND l.IS_ACTIVE=" + (short)ActiveType.HOAT_DONG + "";
            query += "  AND lst.IS_ACTIVE=" + (short)ActiveType.HOAT_DONG + "";
            query += "  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID ";
            query += "  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID ";
            query += " AND  (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
            // Keeps injections given within 365 × DO_TUOI days of birth. For example, DO_TUOI = 1
            // allows up to 365 days and DO_TUOI = 2 up to 730.
            query += " AND TRUNC(lst.NGAY_TIEM) - TRUNC(dt.NGAY_SINH)  <= 365 * :DO_TUOI ";
            query += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 ";
            query += " AND dt.XA_DANG_KY_ID= "; // where theo xã dang ký.
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            DynamicParameters param = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            param.Add("TU_NGAY", SearchParam.TU_NGAY);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            param.Add("DO_TUOI", SearchParam.DO_TUOI);
            return this.Query<TCTETheoKhangNguyenMau01KN1T>(query, param).ToList();
        }

        /// <summary>
        /// Same antigen report, but for injections in year YEAR up to TOI_NGAY. It adds
        /// SO_TRE_DUOI_1_TUOI, computed by a correlated scalar subquery for each location row.
        /// </summary>
        public List<TCTETheoKhangNguyenMau01KN1T> LayDuLieuBaoCao_01KN1TTCMR_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
        {
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, ";
            query += " (SELECT COUNT(*) FROM DOI_TUONG_2 dt2 ";
            // The scalar subquery reuses the same location FROM fragment. It uses alias dt2 so it
            // does not collide with dt in the DATA2 subquery.
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            query += "  WHERE dt2.IS_ACTIVE=" + (short)ActiveType.HOAT_DONG + "";
            query += " AND l.IS_ACTIVE=" + (short)ActiveType.HOAT_DONG + "";
            query += "  AND dt2.XA_DANG_KY_ID                      = ";
            // The right-hand side of XA_DANG_KY_ID here comes from
            // BuildQueryWhereLocationsForLichSuTiemNew, not the helper used in the main subquery.
            query += BuildQueryWhereLocationsForLichSuTiemNew(SearchParam);
            // Ties the count to the outer location row by report level. CAP_ID 0 or 1 compares
            // l.TINH_ID, CAP_ID 2 compares l.HUYEN_ID, and anything higher compares l.XA_ID.
            query += " AND " + (SearchParam.CAP_ID < 2 ? "l.TINH_ID" : SearchParam.CAP_ID == 2 ? "l.HUYEN_ID" : "l.XA_ID") + " = AllLocation.LocationId ";
            // If the database's current year equals YEAR, children born in YEAR-1 are counted.
            // Otherwise, children born in YEAR itself are counted. For example, with YEAR = Y run
            // during Y, births in Y-1 count.
            query += "  AND ((EXTRACT (YEAR FROM sysdate) = :YEAR1 AND EXTRACT(YEAR FROM dt2.NGAY_SINH) = :YEAR2 - 1)";
            query += "   OR (EXTRACT (YEAR FROM sysDATE) != :YEAR3 AND EXTRACT(YEAR FROM dt2.NGAY_SINH) = :YEAR4))";
            query += "   ) AS SO_TRE_DUOI_1_TUOI, ";
            query += " 0 AS SO_TCDD ,0 AS SO_TIEM_DU_8MUI, 0 AS SO_TRE_DUOC_BAO_VE_UVSS , ";
            query += BuildQuerySelectDataTCTE01KN1TTCMRFromJoin();
            query += "FROM (SELECT ";
            query += BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT ";
            query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query += BuildQuerySelectDataTCTE01KN1TTCMRFromTable();
            query += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            query += " WHERE dt.IS_ACTIVE=" + (short)ActiveType.HOAT_DONG + "";
            query += " AND l.IS_ACTIVE=" + (short)ActiveType.HOAT_DONG + "";
            query += "  AND lst.IS_ACTIVE=" + (short)ActiveType.HOAT_DONG + "";
            query += "  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID ";
            query += "  AND lst.NGAY_TIEM IS NOT NULL ";
            query += "  AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID ";
            // Injections must fall in calendar year YEAR5 and not after TOI_NGAY. YEAR5 is bound
            // to the same SearchParam.YEAR.
            query += " AND   EXTRACT(year FROM lst.NGAY_TIEM)=:YEAR5 ";
            query += " AND TRUNC(lst.NGAY_TIEM) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ";
            query += " AND TRUNC(lst.NGAY_TIEM) - TRUNC(dt.NGAY_SINH)  <= 365 * :DO_TUOI ";
            query += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 ";
            query += " AND dt.XA_DANG_KY_ID= "; // where theo xã dang ký.
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            DynamicParameters param = new DynamicParameters();
            // YEAR1 to YEAR5 all hold SearchParam.YEAR. Each placeholder in the SQL has its own
            // name and its own binding.
            param.Add("YEAR1", SearchParam.YEAR);
            param.Add("YEAR2", SearchParam.YEAR); // ngay_sinh = nam - 1
            param.Add("YEAR3", SearchParam.YEAR);
            param.Add("YEAR4", SearchParam.YEAR);
            param.Add("YEAR5", SearchParam.YEAR);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            param.Add("DO_TUOI", SearchParam.DO_TUOI);
            // When CAP_ID is positive, the same BuildQueryGetParentId result is bound twice, as
            // PARENT_ID and as PARENTID.
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENT_ID", BuildQueryGetParentId(SearchParam));
            }
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }            
            return this.Query<TCTETheoKhangNguyenMau01KN1T>(query, param).ToList();
        }

        /// <summary>
        /// Returns the outer select list for the antigen columns, mapping each DATA2 value through
        /// NVL2 to 0 when the LEFT JOIN found no row. The aliases must match the result type's
        /// property names, since Dapper maps by column name. The leading and trailing spaces keep
        /// the concatenated SQL tokens apart.
        /// </summary>
        private string BuildQuerySelectDataTCTE01KN1TTCMRFromJoin()
        {
            string query = " NVL2(DATA2.VGBSS_TRUOC_24,DATA2.VGBSS_TRUOC_24,0) AS VGBSS_TRUOC_24,NVL2(DATA2.VGBSS_SAU_24,DATA2.VGBSS_SAU_24,0) AS VGBSS_SAU_24,NVL2(DATA2.BCG,DATA2.BCG,0) AS BCG,NVL2(DATA2.VGB1,DATA2.VGB1,0) AS VGB1,NVL2(DATA2.VGB2,DATA2.VGB2,0) AS VGB2,NVL2(DATA2.VGB3,DATA2.VGB3,0) AS VGB3,NVL2(DATA2.BACHHAU1,DATA2.BACHHAU1,0) AS BACHHAU1,NVL2(DATA2.BACHHAU2,DATA2.BACHHAU2,0) AS BACHHAU2,NVL2(DATA2.BACHHAU3,DATA2.BACHHAU3,0) AS BACHHAU3,NVL2(DATA2.HOGA1,DATA2.HOGA1,0) AS HOGA1,NVL2(DATA2.HOGA2,DATA2.HOGA2,0) AS HOGA2,NVL2(DATA2.HOGA3,DATA2.HOGA3,0) AS HOGA3,NVL2(DATA2.UONVAN1,DATA2.UONVAN1,0) AS UONVAN1,NVL2(DATA2.UONVAN2,DATA2.UONVAN2,0) AS UONVAN2,NVL2(DATA2.UONVAN3,DATA2.UONVAN3,0) AS UONVAN3,NVL2(DATA2.HIB1,DATA2.HIB1,0) AS HIB1,NVL2(DATA2.HIB2,DATA2.HIB2,0) AS HIB2,NVL2(DATA2.HIB3,DATA2.HIB3,0) AS HIB3,NVL2(DATA2.OPV1,DATA2.OPV1,0) AS OPV1,NVL2(DATA2.OPV2,DATA2.OPV2,0) AS OPV2,NVL2(DATA2.OPV3,DATA2.OPV3,0) AS OPV3,NVL2(DATA2.IPV,DATA2.IPV,0) AS IPV,NVL2(DATA2.SOI,DATA2.SOI,0) AS SOI ";
            return query;
        }
    }
}
