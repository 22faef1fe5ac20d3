/*
 * Builds and runs three Oracle reports over vaccination records, each by assembling SQL text
 * according to the search object and running it through Dapper's DynamicParameters and the
 * inherited Query method. ThongKeSoLieuTiem counts doses per vaccine and dose order, rolled up to
 * the child units of the chosen administrative level. LayDuLieuBaoCao_21KQTCMR_SoDoiTuong joins a
 * full location list to per-location subject counts, with most SQL fragments supplied by
 * BuildQuery helper methods. LayDanhSachTiemChungTreTrenDiaBan pulls one antigen's dose history,
 * walks it per subject in a fixed sort order, and tallies first, second and third doses that pass
 * spacing and age rules.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dapper;
using Business.Business;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per named unit under the selected level, each with summed dose counts
        /// for every vaccine column. A CAP_ID-specific facility query becomes CTE cs_temp,
        /// per-facility counts become data_tempt, and the final SELECT left-joins the two and sums
        /// by unit name.
        /// </summary>
        public List<ThongKeSoLieuTiemMoiBO> ThongKeSoLieuTiem(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters parameters = new DynamicParameters();
            // Only CAP_ID values 0 through 4 give cs_temp a body. Each branch yields COSO_ID,
            // TENCOSO and ID for the facilities of the child units inside the selected area, so
            // the bind variables each branch needs differ.
            string select = "";
            if (SearchParam.CAP_ID == 4) //XÃ
                select = @"SELECT cs.COSO_ID,
                                XA.TENXA TENCOSO,   
                                cs.XA_ID ID
                              FROM COSOTIEMCHUNG cs, XA                                
                              WHERE cs.IS_ACTIVE =0 and xa.is_active=0 and xa.xa_id = cs.xa_id
                              AND cs.XA_ID = :P_XA_ID";
            else if (SearchParam.CAP_ID == 3)//Huyá»n
                select = @"SELECT cs.COSO_ID,
                                x.TENXA TENCOSO,   
                                x.XA_ID ID
                              FROM COSOTIEMCHUNG cs, XA x
                              WHERE cs.XA_ID = x.XA_ID
                              AND cs.IS_ACTIVE =0
                              AND cs.HUYEN_ID    = :P_HUYEN_ID
                              AND cs.TINH_ID = :P_TINH_ID
                              AND cs.PHANLOAI    = 0
                              AND cs.HINHTHUC = 4
                            ";
            else if (SearchParam.CAP_ID == 2)//Tá»nh
                select = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TENCOSO,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE =0
                              AND HUYEN.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                              --AND COSOTIEMCHUNG.HINHTHUC = 3
                              AND HUYEN.TINH_ID    = :P_TINH_ID";
            else if (SearchParam.CAP_ID == 1) //VÃ¹ng miá»n
                select = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";
            else if (SearchParam.CAP_ID == 0) // Quá»c gia
                select = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";



            // COUNT(DISTINCT ... lich_su_tiem_id) counts each dose record once, even when the left
            // join to LICH_SU_DPT_VGB_HIB returns several rows for it. NVL takes the dose order
            // from that table when present and otherwise from the dose record itself. The IPV
            // columns read l.thu_tu_mui_tiem directly, and TD_1 to TD_3 are constant zeros.
            var query = @"WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap
                  (" + select + @"
                  ),
                 data_tempt AS 
                (
                SELECT l.CO_SO_ID,
                    COUNT( DISTINCT
                    CASE
                      WHEN vx.vacxin_id       = 3
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Quinvaxem_1,
                    COUNT( DISTINCT
                    CASE
                      WHEN  vx.vacxin_id       = 3
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Quinvaxem_2,
                    COUNT( DISTINCT
                    CASE
                      WHEN vx.vacxin_id       = 3
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 3
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Quinvaxem_3,
                    COUNT( DISTINCT
                    CASE
                      WHEN vx.vacxin_id = 372
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Combefive_1,
                    COUNT( DISTINCT
                    CASE
                      WHEN  vx.vacxin_id = 372
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Combefive_2,
                    COUNT( DISTINCT
                    CASE
                      WHEN vx.vacxin_id = 372
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 3
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Combefive_3,
                    COUNT( DISTINCT
                    CASE
                      WHEN vx.vacxin_id = 376
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) DPT_VGB_HIB_1,
                    COUNT( DISTINCT
                    CASE
                      WHEN  vx.vacxin_id = 376
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) DPT_VGB_HIB_2,
                    COUNT( DISTINCT
                    CASE
                      WHEN vx.vacxin_id = 376
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 3
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) DPT_VGB_HIB_3,
                    0 TD_1,
                    0 TD_2,
                    0 TD_3,
                    COUNT( DISTINCT
                    CASE
                      WHEN vx.vacxin_id = 52
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) IPV_1,
                    COUNT( DISTINCT
                    CASE
                      WHEN vx.vacxin_id = 52
                      AND l.thu_tu_mui_tiem = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) IPV_2,
                    COUNT( DISTINCT
                    CASE
                      WHEN vx.vacxin_id = 52
                      AND l.thu_tu_mui_tiem = 3
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) IPV_3
                FROM LICH_SU_TIEM_2 l
                  JOIN DOI_TUONG_2 d ON l.doi_tuong_id = d.DOI_TUONG_2_ID ";

            // These fragments extend the ON clause of the DOI_TUONG_2 join, so they must be
            // appended before the next JOIN. A value of 1 keeps doses recorded at the subject's
            // own facility, 2 keeps doses recorded elsewhere, and any other value adds no
            // condition.
            if (SearchParam.LOAI_TY_LE == 1)
            {
                query += " AND l.CO_SO_ID = d.CO_SO_ID ";
            }
            else if (SearchParam.LOAI_TY_LE == 2)
            {
                query += " AND l.CO_SO_ID != d.CO_SO_ID ";
            }

            // Only doses with TRANG_THAI_MUI_TIEM = 2 count. Adding one day to the end date lets
            // doses timed later on that day fall inside BETWEEN; the bound is inclusive, so a dose
            // stamped exactly midnight of the following day is also counted.
            query += @" JOIN VACXIN_2 vx ON l.VACXIN_ID = vx.VACXIN_ID
                  LEFT JOIN LICH_SU_DPT_VGB_HIB ls_dpt ON l.LICH_SU_TIEM_ID = ls_dpt.LICH_SU_TIEM_ID                                    
                  WHERE d.is_active = 0 And l.IS_ACTIVE = 0 And l.TRANG_THAI_MUI_TIEM = 2
                  AND l.Ngay_Tiem BETWEEN To_Date(:P_TU_NGAY, 'DD/MM/RRRR') And To_Date(:P_TOI_NGAY, 'DD/MM/RRRR') + INTERVAL '1' DAY ";

            // Type 1 keeps HINH_THUC_TIEM_CHUNG 1 and, with YEAR = Y, subjects born in Y-1 or Y.
            // Type 2 keeps form 2 with no birth-year limit and never binds P_NAM. Any other type
            // keeps both forms under the same birth-year window.
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                query += @" AND l.HINH_THUC_TIEM_CHUNG = 1 AND extract (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1
                  AND extract(YEAR FROM d.NGAY_SINH) <= :P_NAM ";
                parameters.Add("P_NAM", SearchParam.YEAR);
            }
            else if (SearchParam.LOAI_BAO_CAO == 2)
            {
                query += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
            }
            else
            {
                query += " AND l.HINH_THUC_TIEM_CHUNG IN (1, 2) ";
                query += @" AND extract (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1
                  AND extract(YEAR FROM d.NGAY_SINH) <= :P_NAM ";
                parameters.Add("P_NAM", SearchParam.YEAR);
            }

            // Grouping by facility gives one row per CO_SO_ID here. The outer query then sums
            // those rows by TENCOSO, so facilities in the same unit add together. A unit whose
            // facilities have no matching doses still appears because of the left join, with NULL
            // sums.
            query += @" GROUP BY l.co_so_id 
                  ) ";
            query += @"SELECT TENCOSO TEN_DIA_PHUONG, SUM(Quinvaxem_1) Quinvaxem_1, SUM(Quinvaxem_2) Quinvaxem_2,SUM(Quinvaxem_3) Quinvaxem_3, 
                        SUM(Combefive_1) Combefive_1,SUM(Combefive_2) Combefive_2,SUM(Combefive_3) Combefive_3,
                        SUM(DPT_VGB_HIB_1) DPT_VGB_HIB_1 ,SUM(DPT_VGB_HIB_2) DPT_VGB_HIB_2,SUM(DPT_VGB_HIB_3) DPT_VGB_HIB_3 ,
                        SUM(TD_1) TD_1,SUM(TD_2) TD_2,SUM(TD_3) TD_3,
                        SUM(IPV_1) IPV_1, SUM(IPV_2) IPV_2, SUM(IPV_3) IPV_3
                        FROM cs_temp c 
                        LEFT JOIN data_tempt dt on c.coso_id = dt.co_so_id
                     group by TENCOSO ";

            // These location values are bound for every level. Each cs_temp branch uses only the
            // placeholders present in its own text, and the level 0 branch uses none.
            parameters.Add("P_XA_ID", SearchParam.XA_ID);
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            parameters.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            // The list comes straight from ToList on the query result.
            List<ThongKeSoLieuTiemMoiBO> rs = this.Query<ThongKeSoLieuTiemMoiBO>(query, parameters).ToList();
            if (rs != null)
            {
                return rs;
            }
            return new List<ThongKeSoLieuTiemMoiBO>();

        }
        /// <summary>
        /// BÃ¡o cÃ¡o sá» Äá»i tÆ°á»£ng tiÃªm phÃ²ng
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        public List<BaoCaoSoDoiTuongBO> LayDuLieuBaoCao_21KQTCMR_SoDoiTuong(BaoCaoSearchBO SearchParam)
        {
            //Query load thông tin của all địa phương: Info Name...
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, 0 AS BAO_CAO_ID,  0 AS XA_ID , 0 AS CO_SO_ID, " + SearchParam.YEAR + " AS NAM, " +
              " NVL2(DATA2.SO_TCDD,DATA2.SO_TCDD,0) AS SO_TCDD, " +
              " NVL2(DATA2.SO_TIEM_DU_8MUI,DATA2.SO_TIEM_DU_8MUI,0) AS SO_TIEM_DU_8MUI, " +
              " NVL2(DATA2.SO_TRE_DUOC_BAO_VE_UVSS, DATA2.SO_TRE_DUOC_BAO_VE_UVSS, 0) AS SO_TRE_DUOC_BAO_VE_UVSS, " +
              " NVL2(DATA2.SO_TRE_DUOI_1T,DATA2.SO_TRE_DUOI_1T,0) AS SO_TRE_DUOI_1T ";
            //Join query cho All Locations Table
            query += @" FROM (SELECT ";
            // The location list is wrapped as derived table AllLocation. The outer SELECT reads
            // TEN_DIA_PHUONG from it and joins on LocationId, so the fragment has to expose both
            // columns.
            query += BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            //Join query Lá»ch sá»­ tiÃªm
            query += @" LEFT JOIN (SELECT ";
            // The SUM expressions follow this fragment directly, and the join below reads
            // DATA2.LocationId. The fragment therefore has to provide that column and end ready
            // for another select item.
            query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // SO_TCDD and SO_TIEM_DU_8MUI use the same condition: fully vaccinated, a completion
            // date whose truncated day falls within the inclusive range, and a birth year no
            // earlier than P_NAM - 1. TRUNC drops the time, so completions at any hour on the end
            // date count.
            query += @"
                     SUM (
                    CASE
                      WHEN sdt.TIEM_CHUNG_DAY_DU=1  AND sdt.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL AND (TRUNC(sdt.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )
                      AND EXTRACT (YEAR FROM sdt.NGAY_SINH) >= :P_NAM - 1
                      THEN 1
                      ELSE 0
                    END)                     AS SO_TCDD,
                     SUM (
                    CASE
                      WHEN sdt.TIEM_CHUNG_DAY_DU=1  AND sdt.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL AND (TRUNC(sdt.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )
                      AND EXTRACT (YEAR FROM sdt.NGAY_SINH) >= :P_NAM - 1
                      THEN 1
                      ELSE 0
                    END) AS SO_TIEM_DU_8MUI,
                  SUM (
                    CASE
                      WHEN sdt.TRE_DUOC_BAO_VE_UVSS=1
                      THEN 1
                      ELSE 0
                    END) AS SO_TRE_DUOC_BAO_VE_UVSS,
                    ";

            // With YEAR = Y, a report run during year Y counts children born in Y-1, and a report
            // for any other year counts children born in Y itself. The four names are bound to the
            // same value, each used once.
            query += "  SUM (CASE WHEN EXTRACT (YEAR FROM sysdate) = :P_NAM1 AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM2 - 1 THEN 1 " +
            " WHEN EXTRACT (YEAR FROM sysdate) != :P_NAM3 AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM4 THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T ";
            query += @" FROM DOI_TUONG_2 sdt, COSOTIEMCHUNG cs ";
            // The WHERE clause below reads l.IS_ACTIVE, and l is neither sdt nor cs, so the text
            // appended here has to introduce alias l.
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The active flag is written into the SQL as a literal short value rather than bound
            // as a parameter.
            query += @" WHERE sdt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND l.IS_ACTIVE=" + (short)HeThongConstant.IS_ACTIVE.ACTIVE;
            query += @"  AND sdt.IS_ACTIVE = " + (short)HeThongConstant.IS_ACTIVE.ACTIVE;
            // The text ends with "cs.XA_ID  =", so the where fragment appended next must begin
            // with the value or subquery being compared.
            query += " AND NVL(sdt.NGUNG_THEO_DOI,0) = 0 AND cs.XA_ID  = ";
            query += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";
            query += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // The left join keeps every location from AllLocation. The NVL2 calls in the outer
            // SELECT then turn the missing counts of locations without data into 0.
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            //Add Parameters Query
            DynamicParameters parameters = new DynamicParameters();
            // A parent id is bound only below the national level, where CAP_ID is 0.
            if (SearchParam.CAP_ID > 0)
            {
                // BuildQueryGetParentId gives the value bound to PARENTID.
                parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            parameters.Add("P_NAM", SearchParam.YEAR);
            parameters.Add("P_NAM1", SearchParam.YEAR);
            parameters.Add("P_NAM2", SearchParam.YEAR);
            parameters.Add("P_NAM3", SearchParam.YEAR);
            parameters.Add("P_NAM4", SearchParam.YEAR);

            // The list starts empty, but any exception from the query is rethrown below, so an
            // empty list is only returned when the query itself returns no rows.
            List<BaoCaoSoDoiTuongBO> rs = new List<BaoCaoSoDoiTuongBO>();
            try
            {
                // The command timeout is 10 seconds. Any exception, including a timeout, is
                // written to the console and rethrown.
                rs = this.Query<BaoCaoSoDoiTuongBO>(query, parameters, commandTimeout: 10).ToList();
            }
            catch (Exception ex)
            {
                // The message is printed for every exception type, not only timeouts.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }

            // Returns the rows from the query.
            return rs;
        }
        /// <summary>
        /// Danh sách tiêm chung trẻ trên địa bàn
        /// </summary>
        /// <param name="searchBO"></param>
        /// <returns></returns>
        public VNNB LayDanhSachTiemChungTreTrenDiaBan(BaoCaoSearchBO searchBO, int? DonViId)
        {
            // ParseExact requires the dd/MM/yyyy form and throws FormatException otherwise. The
            // start date's year also replaces searchBO.YEAR, so the caller's object is changed.
            DateTime tungay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            DateTime denngay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            searchBO.YEAR = tungay.Year;
            // The range runs from 00:00:00 on the start day to 23:59:59 on the end day. It is
            // passed to CheckNgay for every counted dose.
            tungay = new DateTime(tungay.Year, tungay.Month, tungay.Day, 0, 0, 0);
            denngay = new DateTime(denngay.Year, denngay.Month, denngay.Day, 23, 59, 59);
            // CAP_ID is moved one level down in place, except at XA. QUOC_GIA and BO_VUNG both map
            // to TINH, and a null CAP_ID stays null after += 1.
            if (searchBO.CAP_ID != (int?)HeThongConstant.CAP_HANH_CHINH.XA)
                if (searchBO.CAP_ID == (int?)HeThongConstant.CAP_HANH_CHINH.QUOC_GIA || searchBO.CAP_ID == (int?)HeThongConstant.CAP_HANH_CHINH.BO_VUNG)
                    searchBO.CAP_ID = (int)HeThongConstant.CAP_HANH_CHINH.TINH;
                else
                    searchBO.CAP_ID += 1;

            // Holds the three dose tallies this method returns.
            VNNB soLuongMuiTiem = new VNNB();

            // Fetches completed, active routine doses of antigen 9 for followed subjects born from
            // P_NAM - 5 on, along with their registered province, district and commune names.
            string queryString = @"SELECT
                                 kn.doi_tuong_id AS doi_tuong_id,
                                 dt.ngay_sinh,
                                 dt.ho_ten,
                                 kn.lich_su_tiem_id,
                                 kn.ngay_tiem,
                                 kn.stt,
                                 t_dk.TENTINH  AS TEN_TINH_DANG_KY,
                                 h2.TENHUYEN AS TEN_HUYEN_DANG_KY,
                                 x2.TENXA    AS TEN_XA_DANG_KY
                             FROM
                                 doi_tuong_2 dt
                                 JOIN lich_su_tiem_2 lst ON dt.doi_tuong_2_id = lst.doi_tuong_id
                                 JOIN lich_su_tiem_khang_nguyen kn ON lst.lich_su_tiem_id = kn.lich_su_tiem_id
                                 JOIN tinh t_dk ON dt.tinh_dang_ky_id = t_dk.tinh_id
                                 JOIN huyen h2 ON dt.huyen_dang_ky_id = h2.huyen_id
                                 JOIN xa x2 ON dt.xa_dang_ky_id = x2.xa_id
                                 LEFT JOIN thon_ap ta2 ON dt.thon_ap_dang_ky_id = ta2.thon_ap_id
                             WHERE
                                 lst.hinh_thuc_tiem_chung = 1 
                                 AND lst.NGAY_TIEM IS NOT NULL 
                                 AND dt.is_active = 0 
                                 AND kn.khang_nguyen_id = 9 
                                 AND EXTRACT(YEAR FROM dt.ngay_sinh) >= :P_NAM - 5 
                                 AND nvl(dt.ngung_theo_doi,0) = 0 
                                 AND lst.TRANG_THAI_MUI_TIEM = 2 
                                 AND lst.IS_ACTIVE = 0 
                            
                    ";
            // P_NAM is the start year set above, not any year the caller passed in.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_NAM", searchBO.YEAR);
            // F: Xã
            if (searchBO.CAP_ID == 4)
            {
                // DonViId is bound as the registered commune, district or province depending on
                // the adjusted CAP_ID. Other CAP_ID values add no location filter.
                queryString += " AND dt.XA_DANG_KY_ID = :P_XA_ID ";
                parameters.Add("P_XA_ID", DonViId);
            }
            else if (searchBO.CAP_ID == 3)
            {
                queryString += " AND dt.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                parameters.Add("P_HUYEN_ID", DonViId);
            }
            else if (searchBO.CAP_ID == 2)
            {
                queryString += " AND dt.TINH_DANG_KY_ID = :P_TINH_ID ";
                parameters.Add("P_TINH_ID", DonViId);
            }
            // Sorting by subject, then STT, then date keeps each subject's rows together and in
            // dose order. The loop below depends on this to detect a change of subject and to see
            // dose 1 before dose 2.
            queryString += " order by doi_tuong_id, kn.STT, kn.ngay_tiem  ASC";
            var listData = this.Query<DoiTuongTiem>(queryString, parameters).ToList();
            List<DoiTuongTiem> listDoiTuong = new List<DoiTuongTiem>();
            DoiTuongTiem DoiTuong_Temp = new DoiTuongTiem();
            // Holds the most recent dose-2 date seen for the current subject. It anchors the
            // one-year rule for dose 3 and is reset when a new subject starts.
            DateTime? lan3SearchParam = null;
            listData.ForEach(e =>
            {
                // The time of day is dropped so that the spacing checks compare whole days.
                DateTime _ngaytiem = e.NGAY_TIEM.Value;
                DateTime dngay = new DateTime(_ngaytiem.Year, _ngaytiem.Month, _ngaytiem.Day);
                // A DOI_TUONG_ID of 0 marks an unused accumulator. When the id changes, the
                // previous subject is stored and a fresh accumulator begins.
                if (DoiTuong_Temp.DOI_TUONG_ID != 0 && DoiTuong_Temp.DOI_TUONG_ID != e.DOI_TUONG_ID)
                {
                    listDoiTuong.Add(DoiTuong_Temp);
                    DoiTuong_Temp = new DoiTuongTiem();
                }

                if (DoiTuong_Temp.DOI_TUONG_ID == 0)
                {
                    DoiTuong_Temp.DOI_TUONG_ID = e.DOI_TUONG_ID;
                    DoiTuong_Temp.NGAY_SINH = e.NGAY_SINH;
                    lan3SearchParam = null;
                }
                // Dose 1 counts for subjects born from YEAR-5 through YEAR-1. This branch does not
                // check whether VNNB1 is already set, so each LAN1 row overwrites it and may add
                // to the count.
                if (e.STT == (int)HeThongConstant.LICH_SU_TIEM_KHANG_NGUYEN_STT_NB.LAN1
                    && DoiTuong_Temp.NGAY_SINH.Value.Year >= searchBO.YEAR - 5 && DoiTuong_Temp.NGAY_SINH.Value.Year < searchBO.YEAR)
                {
                    DoiTuong_Temp.VNNB1 = dngay;
                    if(CheckNgay(tungay, denngay, e.NGAY_TIEM))
                        soLuongMuiTiem.VNNB1 += 1; ;
                }
                else if (DoiTuong_Temp.VNNB2 == null
                    && e.STT == (int)HeThongConstant.LICH_SU_TIEM_KHANG_NGUYEN_STT_NB.LAN2
                    && DoiTuong_Temp.NGAY_SINH.Value.Year >= searchBO.YEAR - 5 && DoiTuong_Temp.NGAY_SINH.Value.Year < searchBO.YEAR)
                {
                    // The anchor is set before the seven-day check. A dose 2 skipped below still
                    // sets the date that dose 3 is measured from.
                    lan3SearchParam = dngay;
                    //edit:nếu lần 2 > lần 1 7 ngày thì lấy lần 2 để hiển thị
                    if (DoiTuong_Temp.VNNB1 != null)
                    {
                        // The return skips only this row, because it leaves the lambda rather than
                        // the method. For example, dose 1 on day 0 and dose 2 on day 5 gives 5 <
                        // 7, so VNNB2 stays null and a later LAN2 row is still considered.
                        if ((dngay - (DateTime)DoiTuong_Temp.VNNB1).Days < 7)
                        {
                            return;
                        }
                    }
                    DoiTuong_Temp.VNNB2 = dngay;
                    if(CheckNgay(tungay, denngay, e.NGAY_TIEM))
                        soLuongMuiTiem.VNNB2 += 1;
                }
                else if (DoiTuong_Temp.VNNB3 == null && e.STT == (int)HeThongConstant.LICH_SU_TIEM_KHANG_NGUYEN_STT_NB.LAN3)
                {
                    // Dose 3 is ignored when it falls less than a year after the anchored dose-2
                    // date. For example, a dose 3 eleven months after dose 2 gives negative days
                    // and returns, leaving VNNB3 null for a later row.
                    if (lan3SearchParam != null && ((dngay - ((DateTime)lan3SearchParam).AddYears(1)).Days < 0)) return;
                    // The birth-year window for dose 3 is narrower than for the earlier doses:
                    // YEAR-5 through YEAR-2.
                    if (DoiTuong_Temp.NGAY_SINH.Value.Year >= searchBO.YEAR - 5 && DoiTuong_Temp.NGAY_SINH.Value.Year < searchBO.YEAR - 1)
                    {
                        DoiTuong_Temp.VNNB3 = dngay;
                        if (CheckNgay(tungay, denngay, e.NGAY_TIEM))
                            soLuongMuiTiem.VNNB3 += 1;
                    }
                }
            });
            // Only the tallies are returned.
            return soLuongMuiTiem;
        }
    }
}
