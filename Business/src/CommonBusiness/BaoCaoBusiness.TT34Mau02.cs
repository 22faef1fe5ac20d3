/*
 * Builds a per-facility vaccination coverage report as Oracle SQL run through Dapper.
 * BuildCSTiemChung turns the area level (CAP_ID) and the facility types into a facility SELECT,
 * which both report methods embed as the data_coso CTE. Each method then adds a data1 CTE that
 * counts distinct vaccinated children in a date range and a data2 CTE that counts children in
 * birth cohorts derived from YEAR. The main method returns one row per facility and then calls the
 * totals method with the same SearchParam after rewriting TU_NGAY, so the totals row uses a
 * different start date. Both methods bind the same seven parameters.
 */
using Business.CommonBusiness.BaoCao;
using Nest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Dynamic;
using System.Data;
using DAL;
using Business.Business;
using Dapper;
using Model;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using Payment.Utility;
using Hl7.Fhir.Model;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung> 
    {
        /// <summary>
        /// Returns the facility rows from the main query, in PHANLOAI, coso_id order, followed by
        /// the totals entry. SearchParam supplies the SQL filters as text and the bound values, and
        /// this call changes it, so a second run with the same object starts on 1 January.
        /// </summary>
        public async Task<List<BaoCaoTT34BOMau2>> LayDuLieuBaoCao_TT34_Mau02_Async(BaoCaoSearchBO SearchParam)
        {
            // The facility SELECT is spliced into the SQL as text. Its :P_ placeholders are filled
            // by the parameters bound below, so CAP_ID and LST_LOAI_CO_SO decide which facilities
            // appear as rows.
            string csTiemChung = BuildCSTiemChung(SearchParam);

            // This fragment goes only into the WHERE clause of data1, after where_loai_ty_le, so
            // it narrows the dose counts and leaves the cohort counts in data2 unchanged.
            string where_loai_bao_cao = "";
            // Any LOAI_BAO_CAO other than 1 or 2 takes both HINH_THUC_TIEM_CHUNG values 1 and 2.
            // Rows with any other value are never counted.
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                where_loai_bao_cao = " AND lst.HINH_THUC_TIEM_CHUNG = 1 ";
            }
            else if (SearchParam.LOAI_BAO_CAO == 2)
            {
                where_loai_bao_cao = " AND lst.HINH_THUC_TIEM_CHUNG = 2 ";
            }
            else //3.tat ca
            {
                where_loai_bao_cao = " AND (lst.HINH_THUC_TIEM_CHUNG = 1 or lst.HINH_THUC_TIEM_CHUNG = 2)";

            }

            // LOAI_TY_LE compares the child's facility in doi_tuong_2 (dt.co_so_id) with the
            // facility on the dose record (lst.co_so_id). A value of 1 keeps matching pairs and 2
            // keeps differing ones. Any other value leaves the string empty, so both kinds count.
            // Like the fragment above, it affects only data1.
            string where_loai_ty_le = "";
            if (SearchParam.LOAI_TY_LE == 1)
            {
                // The text after -- is an SQL line comment that ends at the newline following
                // {where_loai_ty_le} in the template. That is why {where_loai_bao_cao} sits on its
                // own line: putting both on one line would comment out the HINH_THUC_TIEM_CHUNG
                // filter.
                where_loai_ty_le = " AND dt.co_so_id = lst.co_so_id --Đối tượng quản lý";
            }
            else if (SearchParam.LOAI_TY_LE == 2)
            {
                // Doses given outside the chosen area still never count, because lst.co_so_id must
                // match a data_coso row. Only the child's own facility may lie outside the area.
                where_loai_ty_le = " AND dt.co_so_id != lst.co_so_id --Đối tượng vãng lai";
            }

            // data_coso is the facility list from BuildCSTiemChung. Both LEFT JOINs keep every
            // listed facility even when it has no doses or no children in the cohorts, so those
            // counts come back NULL rather than the row dropping out.
            string sqlQuery = $@"WITH data_coso AS ({csTiemChung} ), data1 AS (
                        SELECT
                            data_coso.coso_id id,
                            COUNT(DISTINCT CASE WHEN vx.vacxin_id = 10 AND lstkn.KHANG_NGUYEN_ID = 8 AND lstkn.STT = 2 THEN lst.doi_tuong_id END) SOI_RUBELLA,
                            COUNT(DISTINCT CASE WHEN vx.vacxin_id = 5 AND lstkn.STT = 4 THEN lst.doi_tuong_id END) DPT4,
                            COUNT(DISTINCT CASE WHEN vx.vacxin_id = 7 AND LSTKN.KHANG_NGUYEN_ID = 9 AND LSTKN.STT = 1 THEN lst.doi_tuong_id END) VNNB_MUI_1,
                            COUNT(DISTINCT CASE WHEN vx.vacxin_id = 7 AND LSTKN.KHANG_NGUYEN_ID = 9 AND LSTKN.STT = 2 THEN lst.doi_tuong_id END) VNNB_MUI_2,
                            COUNT(DISTINCT CASE WHEN vx.vacxin_id = 7 AND LSTKN.KHANG_NGUYEN_ID = 9 AND LSTKN.STT = 3 THEN lst.doi_tuong_id END) VNNB_MUI_3
                            FROM
                                data_coso
                                JOIN lich_su_tiem_2              lst ON lst.co_so_id = data_coso.coso_id
                                JOIN doi_tuong_2                 dt ON dt.doi_tuong_2_id = lst.doi_tuong_id
                                                       AND lst.is_active = 0
                                                   AND lst.trang_thai_mui_tiem = 2
                                                   AND dt.is_active = 0
                                JOIN cosotiemchung               c ON c.coso_id = dt.co_so_id
                                JOIN vacxin_2                    vx ON lst.vacxin_id = vx.vacxin_id
                                                AND vx.tcmr = 1
                                                AND vx.is_active = 0
                                LEFT JOIN lich_su_tiem_khang_nguyen   lstkn ON lst.lich_su_tiem_id = lstkn.lich_su_tiem_id
                            WHERE
                                lst.ngay_tiem BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY, 'dd/mm/yyyy')
                                 {where_loai_ty_le}
                                 {where_loai_bao_cao} 
                            GROUP BY
                                data_coso.coso_id
                        ), data2 AS (
                            SELECT
                                coso_id id,
                                COUNT(
                                DISTINCT
                                    CASE
                                        WHEN 
                                            TRUNC(d.NGAY_sinh) >= to_date('01/07/'|| (:p_nam - 2),'dd/mm/yyyy') and TRUNC(d.NGAY_sinh)  <= to_date('30/06/'|| (:p_nam - 1),'dd/mm/yyyy')
                                             THEN d.doi_tuong_2_id
                                    END
                                ) TRE_18_THANG,
                                   COUNT(
                                DISTINCT
                                    CASE
                                        WHEN 
                                            TRUNC(d.NGAY_sinh) >= to_date('01/01/'|| (:p_nam - 1),'dd/mm/yyyy') and TRUNC(d.NGAY_sinh)  <= to_date('31/12/'|| (:p_nam - 1),'dd/mm/yyyy')
                                             THEN d.doi_tuong_2_id
                                    END
                                ) VNNB_MUI_1_2_SO_DOI_TUONG,
                                 COUNT(
                                DISTINCT
                                    CASE
                                        WHEN 
                                            TRUNC(d.NGAY_sinh) >= to_date('01/01/'|| (:p_nam - 2),'dd/mm/yyyy') and TRUNC(d.NGAY_sinh)  <= to_date('31/12/'|| (:p_nam - 2),'dd/mm/yyyy')
                                             THEN d.doi_tuong_2_id
                                    END
                                ) VNNB_MUI_3_SO_DOI_TUONG
                            FROM
                                doi_tuong_2   d
                                JOIN data_coso     c ON c.coso_id = d.co_so_id
                            WHERE
                                d.is_active = 0
                                AND nvl(d.ngung_theo_doi, 0) = 0
                            GROUP BY
                                c.coso_id
                        ) 

                        SELECT
                            data_coso.tencoso   as TEN_DIA_PHUONG,
                            data2.TRE_18_THANG          as TRE_18_THANG,
                            data1.soi_rubella as soi_rubella,
                            data1.dpt4   as dpt4,
                            data2.VNNB_MUI_1_2_SO_DOI_TUONG,
                            data1.VNNB_MUI_1 as VNNB_MUI_1,
                            data1.VNNB_MUI_2 as VNNB_MUI_2,
                            data2.VNNB_MUI_3_SO_DOI_TUONG,
                            data1.VNNB_MUI_3 as VNNB_MUI_3,
                            data_coso.ma_cskcb as MA_CSKCB
                        FROM
                            data_coso
                            LEFT JOIN data2 ON data2.id = data_coso.coso_id
                            LEFT JOIN data1 ON data1.id = data_coso.coso_id 
                         ORDER BY data_coso.PHANLOAI,data_coso.coso_id";

            // Every parameter is bound even when BuildCSTiemChung leaves its placeholder out of
            // the SQL. The main query passes 360 as the timeout argument.
            DynamicParameters dynamicParameters = new DynamicParameters();
            // P_XA_ID, P_HUYEN_ID, P_TINH_ID and P_VUNG_MIEN_ID feed the area filter of the
            // facility SELECT for CAP_ID 4, 3, 2 and 1 respectively. CAP_ID 0 uses none of them.
            dynamicParameters.Add("P_XA_ID", SearchParam.XA_ID);
            // TU_NGAY and TOI_NGAY are bound as strings and converted by TO_DATE with 'dd/mm/yyyy'
            // in data1, so both must use that layout. BETWEEN includes both ends, and the range
            // filters only the dose date, never the birth cohorts.
            dynamicParameters.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            dynamicParameters.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            // YEAR becomes :p_nam in data2, where each cohort bound joins a fixed day and month to
            // a year offset. With YEAR 2024, TRE_18_THANG covers births from 01/07/2022 to
            // 30/06/2023, VNNB_MUI_1_2_SO_DOI_TUONG covers births in 2023, and
            // VNNB_MUI_3_SO_DOI_TUONG covers births in 2022. Cohorts count active children with
            // ngung_theo_doi null or 0 at their own facility, whether or not they were vaccinated.
            dynamicParameters.Add("P_NAM", SearchParam.YEAR);
            dynamicParameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            dynamicParameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            dynamicParameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);

            List<BaoCaoTT34BOMau2> lstResult = new List<BaoCaoTT34BOMau2>();

            try
            {
                // Dapper maps each result column to BaoCaoTT34BOMau2 by its alias. Each dose
                // column counts distinct children, so a child with two matching dose records at
                // one facility adds only 1. Because the CASE tests lstkn columns, doses with no
                // row in lich_su_tiem_khang_nguyen never count, despite the LEFT JOIN. DPT4 checks
                // only vaccine 5 and STT 4, with no antigen id.
                lstResult = (await QueryAsync<BaoCaoTT34BOMau2>(sqlQuery, dynamicParameters, null, 360, CommandType.Text)).ToList();

                // TU_NGAY must be dd/MM/yyyy or ParseExact throws, and the outer catch rethrows
                // it, even though the main query already succeeded. Example: "15/05/2024"
                // becomes "01/01/2024".
                DateTime dt = DateTime.ParseExact(SearchParam.TU_NGAY, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                // This overwrites the caller's SearchParam, so anything reading TU_NGAY after this
                // call sees 1 January of the same year.
                SearchParam.TU_NGAY = dt.ToString("01/01/yyyy");

                // The totals query rebuilds the facility SELECT from the same CAP_ID and
                // LST_LOAI_CO_SO, so it covers the same facilities, but its dose range now starts
                // on 1 January. With TU_NGAY 15/05/2024 and TOI_NGAY 31/05/2024, the facility rows
                // count doses from 15 to 31 May while the totals row counts from 1 January to 31
                // May, so the totals row is not the sum of the rows above it.
                var conDon = await LayDuLieuBaoCao_TT34_Mau02_ConDon_Async(SearchParam);
                // The totals row is always appended last, after the facility rows in PHANLOAI,
                // coso_id order. Its TEN_DIA_PHUONG is an empty string. If the totals query
                // returns no row, the helper returns null and a null entry is added here.
                lstResult.Add(conDon);


            }
            catch (Exception ex)
            {

                // Every exception ends here, not only timeouts, and is rethrown to the caller.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                // The exception is written only to standard output. Nothing here sends it to a
                // logger.
                Console.WriteLine(ex);
                // throw; keeps the original stack trace, and the caller never receives a partial
                // list.
                throw;
            }
            // When no facility matches the area, the list holds only the totals entry. Its counts
            // are 0, because its aggregates have no GROUP BY.
            return lstResult;






        }

        /// <summary>
        /// Builds the single totals row across all facilities in the chosen area. The caller has
        /// already moved TU_NGAY to 1 January, so the dose counts run year to date while the cohort
        /// counts stay the same as in the per-facility rows.
        /// </summary>
        public async Task<BaoCaoTT34BOMau2> LayDuLieuBaoCao_TT34_Mau02_ConDon_Async(BaoCaoSearchBO SearchParam)
        {
            // This is rebuilt from the same SearchParam, so it yields the main query's facility
            // set as long as CAP_ID, the area ids and LST_LOAI_CO_SO are unchanged between the two
            // calls.
            string csTiemChung = BuildCSTiemChung(SearchParam);

            string where_loai_bao_cao = "";
            // This is the same mapping as in the main method. The two copies must stay in step, or
            // the totals row filters on a different HINH_THUC_TIEM_CHUNG set than the facility
            // rows.
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                where_loai_bao_cao = " AND lst.HINH_THUC_TIEM_CHUNG = 1";
            }
            else if (SearchParam.LOAI_BAO_CAO == 2)
            {
                where_loai_bao_cao = " AND lst.HINH_THUC_TIEM_CHUNG = 2 ";
            }
            else
            {
                //3.tat ca
                where_loai_bao_cao = " AND  (lst.HINH_THUC_TIEM_CHUNG = 2  or lst.HINH_THUC_TIEM_CHUNG = 1 ) ";

            }


            // The rules match the main method, but these fragments carry no -- comment. Here
            // {where_loai_ty_le}{where_loai_bao_cao} share one line of the template, so a line
            // comment in the first would hide the second.
            string where_loai_ty_le = "";
            if (SearchParam.LOAI_TY_LE == 1)
            {
                where_loai_ty_le = " AND dt.co_so_id = lst.co_so_id ";
            }
            else if (SearchParam.LOAI_TY_LE == 2)
            {
                where_loai_ty_le = " AND dt.co_so_id != lst.co_so_id ";
            }
            


            // Unlike the per-facility query, neither CTE has a GROUP BY, so each returns exactly
            // one row even when nothing matches. The cross join "data2,data1" therefore yields one
            // row.
            string sqlQuery = $@"WITH data_coso AS ({csTiemChung}), data1 AS (
                        SELECT
                            COUNT(DISTINCT CASE WHEN vx.vacxin_id = 10 AND lstkn.KHANG_NGUYEN_ID = 8 AND lstkn.STT = 2 AND vx.tcmr = 1 AND vx.is_active = 0 THEN lst.doi_tuong_id END) SOI_RUBELLA,
                            COUNT(DISTINCT CASE WHEN vx.vacxin_id = 5 AND lstkn.STT = 4 THEN lst.doi_tuong_id END) DPT4,
                            COUNT(DISTINCT CASE WHEN vx.vacxin_id = 7 AND LSTKN.KHANG_NGUYEN_ID = 9 AND LSTKN.STT = 1 AND vx.tcmr = 1 AND vx.is_active = 0 THEN lst.doi_tuong_id END) VNNB_MUI_1,
                            COUNT(DISTINCT CASE WHEN vx.vacxin_id = 7 AND LSTKN.KHANG_NGUYEN_ID = 9 AND LSTKN.STT = 2 AND vx.tcmr = 1 AND vx.is_active = 0 THEN lst.doi_tuong_id END) VNNB_MUI_2,
                            COUNT(DISTINCT CASE WHEN vx.vacxin_id = 7 AND LSTKN.KHANG_NGUYEN_ID = 9 AND LSTKN.STT = 3 AND vx.tcmr = 1 AND vx.is_active = 0 THEN lst.doi_tuong_id END) VNNB_MUI_3
                            FROM
                                data_coso
                                JOIN lich_su_tiem_2              lst ON lst.co_so_id = data_coso.coso_id
                                JOIN doi_tuong_2                 dt ON dt.doi_tuong_2_id = lst.doi_tuong_id
                                                       AND lst.is_active = 0
                                                   AND lst.trang_thai_mui_tiem = 2
                                                   AND dt.is_active = 0
                                JOIN cosotiemchung               c ON c.coso_id = dt.co_so_id
                                JOIN vacxin_2                    vx ON lst.vacxin_id = vx.vacxin_id
                                LEFT JOIN lich_su_tiem_khang_nguyen   lstkn ON lst.lich_su_tiem_id = lstkn.lich_su_tiem_id
                            WHERE
                                lst.ngay_tiem BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY, 'dd/mm/yyyy')
                                 {where_loai_ty_le}{where_loai_bao_cao}
                        ), data2 AS (
                            SELECT
                                COUNT(
                                DISTINCT
                                    CASE
                                        WHEN 
                                            TRUNC(d.NGAY_sinh) >= to_date('01/07/'|| (:p_nam - 2),'dd/mm/yyyy') and TRUNC(d.NGAY_sinh)  <= to_date('30/06/'|| (:p_nam - 1),'dd/mm/yyyy')
                                             THEN d.doi_tuong_2_id
                                    END
                                ) TRE_18_THANG,
                                   COUNT(
                                DISTINCT
                                    CASE
                                        WHEN 
                                            TRUNC(d.NGAY_sinh) >= to_date('01/01/'|| (:p_nam - 1),'dd/mm/yyyy') and TRUNC(d.NGAY_sinh)  <= to_date('31/12/'|| (:p_nam - 1),'dd/mm/yyyy')
                                             THEN d.doi_tuong_2_id
                                    END
                                ) VNNB_MUI_1_2_SO_DOI_TUONG,
                                 COUNT(
                                DISTINCT
                                    CASE
                                        WHEN 
                                            TRUNC(d.NGAY_sinh) >= to_date('01/01/'|| (:p_nam - 2),'dd/mm/yyyy') and TRUNC(d.NGAY_sinh)  <= to_date('31/12/'|| (:p_nam - 2),'dd/mm/yyyy')
                                             THEN d.doi_tuong_2_id
                                    END
                                ) VNNB_MUI_3_SO_DOI_TUONG
                            FROM
                                doi_tuong_2   d
                                JOIN data_coso     c ON c.coso_id = d.co_so_id
                            WHERE
                                d.is_active = 0
                                AND nvl(d.ngung_theo_doi, 0) = 0
                        ) 

                        SELECT
                            ''   as TEN_DIA_PHUONG,
                            data2.TRE_18_THANG          as TRE_18_THANG,
                            data1.soi_rubella as soi_rubella,
                            data1.dpt4   as dpt4,
                            data2.VNNB_MUI_1_2_SO_DOI_TUONG,
                            data1.VNNB_MUI_1 as VNNB_MUI_1,
                            data1.VNNB_MUI_2 as VNNB_MUI_2,
                            data2.VNNB_MUI_3_SO_DOI_TUONG,
                            data1.VNNB_MUI_3 as VNNB_MUI_3
                        FROM
                            data2,data1 ";

            // These are the same seven parameters as in the main query. When the main method makes
            // this call, P_TU_NGAY holds the 1 January date while P_NAM, and so every cohort, is
            // unchanged.
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("P_XA_ID", SearchParam.XA_ID);
            dynamicParameters.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            dynamicParameters.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            dynamicParameters.Add("P_NAM", SearchParam.YEAR);
            dynamicParameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            dynamicParameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            dynamicParameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            BaoCaoTT34BOMau2 result = new BaoCaoTT34BOMau2();

            try
            {
                // Runs synchronously inside the async method. FirstOrDefault returns null if no
                // row comes back, and that null replaces the empty object created above.
                result = this.Query<BaoCaoTT34BOMau2>(sqlQuery, dynamicParameters, null, true, 360, CommandType.Text).FirstOrDefault();
            }
            catch (Exception ex)
            {

                // The handling matches the main method: the exception is printed and rethrown with
                // throw;. The main method's catch then prints it a second time and rethrows it
                // again.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            // The SELECT has no MA_CSKCB column, so that property of the returned row is never set
            // from the query.
            return result;


        }



        /// <summary>
        /// Returns a SELECT of facilities, with coso_id, tencoso, PHANLOAI and ma_cskcb, for the
        /// level in CAP_ID, to be used as the data_coso CTE. CAP_ID 4 filters by XA, 3 by HUYEN, 2
        /// by TINH, 1 by VUNG_MIEN, and 0 has no area filter.
        /// </summary>
        public string BuildCSTiemChung(BaoCaoSearchBO SearchParam)
        {
            // Every branch returns the columns COSO_ID, TENCOSO, ID, PHANLOAI and ma_cskcb. The
            // report queries read all of them except ID, so a new branch must keep those names.
            string CSTiemChung = "";
            if (SearchParam.CAP_ID == 4)
            {
                // At CAP_ID 4, only facilities with phanloai 0 and hinhthuc 4 are returned, and
                // LST_LOAI_CO_SO is ignored.
                CSTiemChung = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID , cs.PHANLOAI, cs.ma_cskcb
                              FROM COSOTIEMCHUNG cs
                              WHERE IS_ACTIVE = 0
                              and phanloai = 0 and hinhthuc = 4
                              AND cs.XA_ID = :P_XA_ID ";
            }

            else if (SearchParam.CAP_ID == 3)
            {

                // The LEFT JOIN with NVL(x.IS_ACTIVE,0) = 0 keeps facilities whose XA_ID matches
                // no XA row. It drops those whose XA row has a non-zero IS_ACTIVE.
                CSTiemChung = @"SELECT cs.COSO_ID,
                                cs.TENCOSO TENCOSO,   
                                x.XA_ID ID , cs.PHANLOAI, cs.ma_cskcb
                              FROM COSOTIEMCHUNG cs 
                              LEFT JOIN XA x ON cs.XA_ID = x.XA_ID 
                              WHERE 
                                cs.IS_ACTIVE = 0 AND NVL(x.IS_ACTIVE,0) = 0
                              AND cs.HUYEN_ID  = :P_HUYEN_ID ";

                // Each requested type of 1, 2 or 3 adds one (PHANLOAI, hinhthuc) pair joined with
                // OR. The outer parentheses keep the ORs from escaping the AND. An empty or null
                // list selects all three pairs. A list holding only other values leaves condition
                // empty, giving "AND ()", which Oracle rejects.
                if (SearchParam.LST_LOAI_CO_SO != null && SearchParam.LST_LOAI_CO_SO.Count() > 0)
                {
                    // The condition is built as a run of parenthesised pairs. The ternary places
                    // OR only between pairs, never before the first one.
                    string condition = "";
                    if (SearchParam.LST_LOAI_CO_SO.Exists(x => x == 1))
                    {
                        // At this level, type 1 maps to PHANLOAI 0 with hinhthuc 4, and types 2
                        // and 3 map to hinhthuc 3. Each level up lowers the hinhthuc values by
                        // one, as the other branches show.
                        condition += (condition.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 0 AND cs.hinhthuc = 4) ";
                    }
                    if (SearchParam.LST_LOAI_CO_SO.Exists(x => x == 2))
                    {
                        condition += (condition.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 1 AND cs.hinhthuc = 3) ";
                    }

                    if (SearchParam.LST_LOAI_CO_SO.Exists(x => x == 3))
                    {
                        condition += (condition.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 2 AND cs.hinhthuc = 3 ) ";
                    }

                    // With LST_LOAI_CO_SO {2, 3}, this appends AND followed by the PHANLOAI 1 and
                    // PHANLOAI 2 pairs, both with hinhthuc 3, joined by OR and wrapped in
                    // parentheses. Repeated values add nothing, because each type is tested once
                    // with Exists.
                    CSTiemChung += $" AND ({condition})";

                }
                else
                {
                    // This selects the same three pairs that choosing types 1, 2 and 3 would.
                    CSTiemChung += " AND ( (cs.PHANLOAI = 0 AND cs.hinhthuc = 4 ) OR (cs.PHANLOAI = 1 AND cs.hinhthuc = 3 ) OR (cs.PHANLOAI=2 AND cs.hinhthuc = 3 ) ) ";
                }


            }
            else if (SearchParam.CAP_ID == 2)
            {
                // CAP_ID 2 filters by TINH_ID. It drops facilities whose HUYEN row is inactive,
                // the same way CAP_ID 3 treats XA.
                CSTiemChung = @"SELECT cs.COSO_ID,
                                cs.TENCOSO TENCOSO,
                                 HUYEN.HUYEN_ID ID , cs.PHANLOAI, cs.ma_cskcb 
                              FROM COSOTIEMCHUNG cs
                              LEFT JOIN HUYEN ON cs.HUYEN_ID = HUYEN.HUYEN_ID 
                              WHERE  cs.IS_ACTIVE = 0  AND NVL(HUYEN.IS_ACTIVE,0) = 0
                              AND cs.TINH_ID    = :P_TINH_ID ";

                // The construction matches CAP_ID 3. Type 1 gives PHANLOAI 0 with hinhthuc 3, type
                // 2 gives PHANLOAI 1 with hinhthuc 2, and type 3 gives PHANLOAI 2 with hinhthuc 2.
                if (SearchParam.LST_LOAI_CO_SO != null && SearchParam.LST_LOAI_CO_SO.Count() > 0)
                {
                    string condition = "";
                    if (SearchParam.LST_LOAI_CO_SO.Exists(x => x == 1))
                    {
                        condition += (condition.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 0 AND cs.hinhthuc = 3) ";
                    }
                    // Type 3 is tested before type 2 here. That only changes the order of the OR
                    // terms, not which rows match.
                    if (SearchParam.LST_LOAI_CO_SO.Exists(x => x == 3))
                    {
                        condition += (condition.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 2 AND cs.hinhthuc = 2 ) ";
                    }
                    if (SearchParam.LST_LOAI_CO_SO.Exists(x => x == 2))

                    {
                        condition += (condition.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 1 AND cs.hinhthuc = 2) ";
                    }

                    CSTiemChung += $" AND ({condition})";

                }
                else
                {
                    CSTiemChung += " AND ( (cs.PHANLOAI = 0 AND cs.hinhthuc = 3 ) OR (cs.PHANLOAI = 2 AND cs.hinhthuc = 2 ) OR (cs.PHANLOAI= 1 AND cs.hinhthuc = 2 ) ) ";
                }
            }
            else if (SearchParam.CAP_ID == 1)
            {
                // CAP_ID 1 filters by VUNG_MIEN_ID and drops facilities whose TINH row is
                // inactive.
                CSTiemChung = @"SELECT cs.COSO_ID, cs.TENCOSO TENCOSO, TINH.TINH_ID ID, cs.PHANLOAI, cs.ma_cskcb
                            FROM COSOTIEMCHUNG cs
                            LEFT JOIN TINH ON cs.TINH_ID = TINH.TINH_ID
                            WHERE cs.IS_ACTIVE = 0   AND NVL(TINH.IS_ACTIVE,0) = 0
                            AND cs.VUNG_MIEN_ID = :P_VUNG_MIEN_ID ";

                // At this level, type 1 gives PHANLOAI 0 with hinhthuc 2, type 2 gives PHANLOAI 1
                // with hinhthuc 1, and type 3 gives PHANLOAI 2 with hinhthuc 1.
                if (SearchParam.LST_LOAI_CO_SO != null && SearchParam.LST_LOAI_CO_SO.Count() > 0)
                {
                    string condition = "";
                    if (SearchParam.LST_LOAI_CO_SO.Exists(x => x == 1))
                    {
                        condition += (condition.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 0 AND cs.hinhthuc = 2)";
                    }
                    if (SearchParam.LST_LOAI_CO_SO.Exists(x => x == 3))
                    {
                        condition += (condition.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 2 AND cs.hinhthuc = 1 )";
                    }
                    if (SearchParam.LST_LOAI_CO_SO.Exists(x => x == 2))
                    {
                        condition += (condition.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 1 AND cs.hinhthuc = 1)";
                    }

                    CSTiemChung += $" AND ({condition})";

                }
                else
                {
                    CSTiemChung += " AND ( (cs.PHANLOAI = 0 AND cs.hinhthuc = 2 ) OR (cs.PHANLOAI = 2 AND cs.hinhthuc = 1 ) OR (cs.PHANLOAI= 1 AND cs.hinhthuc = 1 ) ) ";
                }


            }          
            else if (SearchParam.CAP_ID == 0)
            {
                // CAP_ID 0 has no area condition and no placeholder. It lists every active
                // facility whose TINH row is active or absent, and none of the bound area
                // parameters is used.
                CSTiemChung = @"SELECT cs.COSO_ID, cs.TENCOSO TENCOSO, TINH.TINH_ID ID, cs.PHANLOAI, cs.ma_cskcb
                            FROM COSOTIEMCHUNG cs
                            LEFT JOIN TINH ON cs.TINH_ID = TINH.TINH_ID  
                            WHERE cs.IS_ACTIVE = 0  AND NVL(TINH.IS_ACTIVE,0)  = 0";

                if (SearchParam.LST_LOAI_CO_SO != null && SearchParam.LST_LOAI_CO_SO.Count() > 0)
                {
                    string condition = "";
                    if (SearchParam.LST_LOAI_CO_SO.Exists(x => x == 1))
                    {
                        condition += (condition.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 0 AND cs.hinhthuc = 2)";
                    }
                    if (SearchParam.LST_LOAI_CO_SO.Exists(x => x == 3))
                    {
                        // At CAP_ID 0, types 2 and 3 use hinhthuc 0 while type 1 stays at hinhthuc
                        // 2, the same as at CAP_ID 1.
                        condition += (condition.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 2 AND cs.hinhthuc = 0 )";
                    }
                    if (SearchParam.LST_LOAI_CO_SO.Exists(x => x == 2))
                    {
                        condition += (condition.Length > 0 ? " OR " : "") + " (cs.PHANLOAI = 1 AND cs.hinhthuc = 0)";
                    }

                    // The construction is the same as at the other levels, so a list holding only
                    // values other than 1, 2 or 3 again leaves the parentheses empty.
                    CSTiemChung += $" AND ({condition})";

                }
                else
                {
                    // This fragment has no leading space. It works only because the text before it
                    // ends in whitespace inside the verbatim string.
                    CSTiemChung += "AND ( (cs.PHANLOAI = 0 AND cs.hinhthuc = 2 ) OR (cs.PHANLOAI = 2 AND cs.hinhthuc = 0 ) OR (cs.PHANLOAI= 1 AND cs.hinhthuc = 0 ) ) ";
                }


            }

            // Every CAP_ID branch ends in a WHERE clause, so this ORDER BY always follows the
            // filters. If CAP_ID is not 0–4, the string is only this clause, and the WITH query
            // that embeds it fails in the database.
            CSTiemChung += " ORDER BY cs.PHANLOAI,cs.COSO_ID";
            // The string is a complete SELECT with no trailing semicolon, because the callers wrap
            // it in parentheses as the body of the data_coso CTE.
            return CSTiemChung;

        }


    }
}
