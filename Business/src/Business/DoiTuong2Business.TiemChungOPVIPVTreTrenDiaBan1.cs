/*
 * Builds and runs Oracle report queries that return one SoTiemChungOPVIPV row per child, with that
 * child's dose dates placed into numbered OPV and IPV slots. The two period overloads first
 * collect, in a CTE named dtbc, the children that have a dated dose row with TRANG_THAI_MUI_TIEM 2
 * between TU_NGAY and TOI_NGAY, optionally narrowed by CAP_ID to a registered area. They then
 * spread those children's doses over the slots with CASE expressions and take MAX per child. The
 * id-list method skips the period and area steps and reads doses for the ids it is given. Each
 * method builds its own SQL and DynamicParameters, runs it through the inherited Query and shares
 * no state with the others, so the methods can be called in any order.
 */
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns one row per child in dtbc, keyed by DOI_TUONG_ID, with OPV_1..OPV_3 and
        /// IPV_1..IPV_3 as DD/MM/YYYY text or null. The period only decides which children appear.
        /// Once a child is in dtbc, the outer query takes all of that child's active dose rows with
        /// TRANG_THAI_MUI_TIEM 2, including rows dated outside TU_NGAY..TOI_NGAY.
        /// </summary>
        public List<CommonBusiness.SoTiemChungOPVIPV> LayDanhSachTiemChungOPVIPVTreTrenDiaBan_1(CommonBusiness.BaoCaoSearchBO searchBO, CommonBusiness.UserInfoBO userInfo)
        {
            // Area parameters are added inside the CAP_ID branches below and the period parameters
            // after the SQL is complete. Every placeholder left in the final SQL needs a matching
            // Add call on this object.
            DynamicParameters p = new DynamicParameters();
            // dtbc holds one row per matching dose and antigen pair, not one per child, because it
            // joins doses to their antigen rows without DISTINCT. The outer query groups by child,
            // so the repeats only add rows that MAX collapses. Birth year must be at least P_NAM -
            // 1 and the birth date no later than TOI_NGAY. With P_NAM 2024, a child born in 2023
            // or later, up to TOI_NGAY, qualifies. NVL turns a null NGUNG_THEO_DOI into 0, so
            // those children are kept.
            string sql = @"with dtbc as (
                                SELECT d.DOI_TUONG_2_ID AS DOI_TUONG_ID                                  
                                        FROM DOI_TUONG_2 d
                                        JOIN LICH_SU_TIEM_2 lst
                                        ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                        JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn
                                        ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID
                                        WHERE  lst.IS_ACTIVE = 0 and d.IS_ACTIVE = 0
                                        AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1
                                        AND trunc(d.ngay_sinh) <= TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')
                                        AND NVL(d.NGUNG_THEO_DOI,0) = 0
                                        AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                        AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                                ";
            // CAP_ID picks the area column: 4 filters on XA_DANG_KY_ID, 3 on HUYEN_DANG_KY_ID and
            // 2 on TINH_DANG_KY_ID. Any other value adds no area filter, and the report then
            // covers every child that passes the other conditions. The clause is appended inside
            // dtbc, so it must come before the closing parenthesis added next.
            if (searchBO.CAP_ID == 4)
            {
                sql += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                p.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                p.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                p.Add("P_TINH_ID", searchBO.TINH_ID);
            }

            // Closes dtbc and pivots. Each joined dose row fills at most one of six columns, and
            // only when the antigen id is 2. The column is picked by lstkn.STT (1, 2, or above 2)
            // and VX.duong_dung (2 for the OPV columns, 1 for the IPV columns). MAX per child
            // keeps the latest date in each slot. A child with STT 3 on one date and STT 4 on a
            // later date therefore shows the later date in OPV_3. MAX runs on date values and
            // to_char formats afterwards, so the comparison is chronological. A child whose joined
            // rows match no CASE still gets a row, with all six columns null.
            sql += @"
                               ) 

                                SELECT x.DOI_TUONG_ID,
                                          to_char(MAX(OPV1),'DD/MM/YYYY') as OPV_1,
                                          to_char(MAX(OPV2),'DD/MM/YYYY') as OPV_2,
                                          to_char(MAX(OPV3),'DD/MM/YYYY') as OPV_3,
                                          to_char(MAX(IPV1),'DD/MM/YYYY') as IPV_1,
                                          to_char(MAX(IPV2),'DD/MM/YYYY') as IPV_2,
                                          to_char(MAX(IPV3),'DD/MM/YYYY') as IPV_3
                                        FROM
                                          (SELECT d.DOI_TUONG_ID,
                                            (
                                            CASE
                                              WHEN lstkn.STT = 1 AND VX_KN.khang_nguyen_id = 2 AND VX.duong_dung = 2
                                              THEN lst.ngay_tiem
                                            END) AS OPV1,
                                            (
                                            CASE
                                              WHEN lstkn.STT  = 2 AND VX_KN.khang_nguyen_id = 2 AND VX.duong_dung = 2
                                              THEN lst.ngay_tiem
                                            END) AS OPV2,
                                            (
                                            CASE
                                              WHEN lstkn.STT  > 2 AND VX_KN.khang_nguyen_id = 2 AND VX.duong_dung = 2
                                              THEN lst.ngay_tiem
                                            END) AS OPV3,
                                            (
                                            CASE
                                              WHEN lstkn.STT = 1 AND VX_KN.khang_nguyen_id = 2 AND VX.duong_dung = 1
                                              THEN lst.ngay_tiem
                                            END) AS IPV1,
                                            (
                                            CASE
                                              WHEN lstkn.STT  = 2 AND VX_KN.khang_nguyen_id = 2 AND VX.duong_dung = 1
                                              THEN lst.ngay_tiem
                                            END) AS IPV2,
                                            (
                                            CASE
                                              WHEN lstkn.STT  > 2 AND VX_KN.khang_nguyen_id = 2 AND VX.duong_dung = 1
                                              THEN lst.ngay_tiem
                                            END) AS IPV3
                                          FROM dtbc d
                                          JOIN LICH_SU_TIEM_2 lst ON d.DOI_TUONG_ID = lst.DOI_TUONG_ID and lst.IS_ACTIVE = 0
                                          JOIN VACXIN_2 VX ON VX.VACXIN_ID = LST.VACXIN_ID AND VX.IS_ACTIVE = 0
                                          JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn on lstkn.lich_su_tiem_id = lst.lich_su_tiem_id
                                          JOIN VACXIN_KHANG_NGUYEN VX_KN ON VX_KN.KHANG_NGUYEN_ID = lstkn.KHANG_NGUYEN_ID AND VX_KN.IS_ACTIVE = 0
                                          WHERE  
                                          lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                        )x
                                            GROUP BY x.DOI_TUONG_ID
                                            ORDER BY x.DOI_TUONG_ID";
            // TOI_NGAY is added once but used twice in dtbc, as the birth-date cap and as the end
            // of the period. TU_NGAY and TOI_NGAY are read by TO_DATE with the DD/MM/YYYY format,
            // so they must arrive in that form.
            p.Add("P_NAM", searchBO.YEAR);
            p.Add("TU_NGAY", searchBO.TU_NGAY);
            p.Add("TOI_NGAY", searchBO.TOI_NGAY);
            sql += " ";
            // Starts empty but is returned only when Query succeeds. A failure is rethrown, so an
            // error never reaches the caller as this empty list.
            List<CommonBusiness.SoTiemChungOPVIPV> lst = new List<CommonBusiness.SoTiemChungOPVIPV>();
            // If the query throws, for example on a timeout, the error is written to the console
            // and then passed on to the caller.
            try
            {
                lst = this.Query<CommonBusiness.SoTiemChungOPVIPV>(sql, p).ToList();
            }
            catch (Exception sqlException)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(sqlException);
                throw;
            }

            // An empty list means no child passed the dtbc conditions and the outer joins.
            return lst;
        }

        /// <summary>
        /// Looks up dose dates for the given child ids without any period or area filter. It has no
        /// try/catch, so database errors reach the caller, as in the period queries.
        /// </summary>
        public List<CommonBusiness.SoTiemChungOPVIPV> LayDanhSachTiemChungOPVIPVA2KhangNguyen(List<decimal> Lst_DoiTuong)
        {
            // Both branches of the UNION ALL are limited to the given ids. The first reads
            // LICH_SU_TIEM_2 rows for VACXIN_ID 4 and fills OPV1..OPV3 by thu_tu_mui_tiem 1, 2 or
            // above 2. The second reads LICH_SU_IPV and fills IPV1..IPV5 by 1 to 4 or above 4.
            // Each branch leaves the other branch's columns as ''. The WHERE conditions on lst
            // reject the rows a LEFT JOIN would add for a child without doses, so such a child is
            // absent from the output. Dates are formatted before MAX, so MAX compares dd/MM/yyyy
            // text. Rows are grouped by MA_DOI_TUONG and are not ordered.
            string sql = @"
                                 SELECT x.MA_DOI_TUONG,
                                          MAX(OPV1) as OPV_1,
                                          MAX(OPV2) as OPV_2,
                                          MAX(OPV3) as OPV_3,
                                          MAX(IPV1) as IPV_1,
                                          MAX(IPV2) as IPV_2,
                                          MAX(IPV3) as IPV_3,
                                          MAX(IPV4) as IPV_4,
                                          MAX(IPV5) as IPV_5
                                        FROM
                                          (SELECT d.MA_DOI_TUONG,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 1
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS OPV1,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 2
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS OPV2,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem > 2
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS OPV3,
                                            ''   AS IPV1,
                                            ''   AS IPV2,
                                            ''   AS IPV3,
                                            ''   AS IPV4,
                                            ''   AS IPV5
                                          FROM DOI_TUONG_2 d
                                          LEFT JOIN LICH_SU_TIEM_2 lst
                                          ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID

                                          WHERE  d.IS_ACTIVE = 0 
                                              and lst.ngay_tiem is not null 
                                              AND lst.TRANG_THAI_MUI_TIEM = 2
                                              AND lst.VACXIN_ID = 4 
                                              and  d.DOI_TUONG_2_ID IN :LST_DOI_TUONG_ID 
                                          
                                          UNION ALL
                                          SELECT d.MA_DOI_TUONG,
                                            '' AS OPV1,
                                            '' AS OPV2,
                                            '' AS OPV3,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 1
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS IPV1,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 2
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS IPV2,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 3
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS IPV3,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 4
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS IPV4,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem > 4
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS IPV5
                                          FROM DOI_TUONG_2 d
                                          LEFT JOIN LICH_SU_IPV lst
                                          ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                           WHERE  lst.ngay_tiem is not null and  d.DOI_TUONG_2_ID IN :LST_DOI_TUONG_ID ) x
                                           
                                           GROUP BY x.MA_DOI_TUONG
            ";
            DynamicParameters p = new DynamicParameters();
            // Because a List is passed, Dapper expands :LST_DOI_TUONG_ID into one bind parameter
            // per element, which is what lets both IN clauses take the whole list. The same list
            // serves both branches.
            p.Add("LST_DOI_TUONG_ID", Lst_DoiTuong);
            return this.Query<CommonBusiness.SoTiemChungOPVIPV>(sql, p).ToList();
        }

        /// <summary>
        /// Overload of the period query with different conditions and a different key. Birth year
        /// only needs to be at least P_NAM - 2, with no cap at TOI_NGAY. Dose rows in dtbc and the
        /// first branch must have HINH_THUC_TIEM_CHUNG 1. Rows come back keyed by MA_DOI_TUONG.
        /// Unlike the first overload, both outer branches reapply the period and the area filter,
        /// so only in-period doses fill the slots.
        /// </summary>
        public List<CommonBusiness.SoTiemChungOPVIPV> LayDanhSachTiemChungOPVIPVTreTrenDiaBan_1(TCMR_TYPE cnn, CommonBusiness.BaoCaoSearchBO searchBO, CommonBusiness.UserInfoBO userInfo)
        {
            // Area parameters are added only once, at the end, although their placeholder can
            // appear in three places in the SQL.
            DynamicParameters p = new DynamicParameters();
            // The joins on TINH, HUYEN and XA through the registered ids are inner joins. A child
            // whose TINH_DANG_KY_ID, HUYEN_DANG_KY_ID or XA_DANG_KY_ID has no matching row is
            // therefore left out. The other lookups are LEFT JOINs and drop no rows. dtbc selects
            // no column from any of these tables. As in the other overload, dtbc has one row per
            // dose and antigen pair rather than one per child.
            string sql = @"with dtbc as (
                                SELECT d.DOI_TUONG_2_ID AS DOI_TUONG_ID                                  
                                        FROM DOI_TUONG_2 d
                                        JOIN LICH_SU_TIEM_2 lst
                                        ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                        JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn
                                        ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID
                                
                                        LEFT JOIN TINH t
                                        ON d.TINH_ID = t.TINH_ID
                                        LEFT JOIN HUYEN h
                                        ON d.HUYEN_ID = h.HUYEN_ID
                                        LEFT JOIN XA x
                                        ON d.XA_ID = x.XA_ID
                                        LEFT JOIN THON_AP ta
                                        ON d.THON_AP_ID = ta.THON_AP_ID

                                        JOIN TINH t_dk
                                        ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                                        JOIN HUYEN h2
                                        ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                                        JOIN XA x2
                                        ON d.XA_DANG_KY_ID = x2.XA_ID
                                        LEFT JOIN THON_AP ta2
                                        ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID

                                        LEFT JOIN DAN_TOC dtoc
                                        ON d.DAN_TOC_ID = dtoc.DAN_TOC_ID

                                        WHERE  lst.IS_ACTIVE = 0 and d.IS_ACTIVE = 0 and lst.HINH_THUC_TIEM_CHUNG = 1
                                        and EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 2 AND NVL(d.NGUNG_THEO_DOI,0) = 0
                                        AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                        AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                                ";
            // These clauses only place the placeholder inside dtbc. The matching P_XA_ID,
            // P_HUYEN_ID or P_TINH_ID value is added in the last CAP_ID chain. All three chains
            // test the same CAP_ID values, so a change to one chain must be made to all three, or
            // a placeholder is left without a value.
            if (searchBO.CAP_ID == 4)
            {
                sql += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
            }

            // Closes dtbc and starts the first branch, which reads dose rows from LICH_SU_TIEM_2
            // with VACXIN_ID 4. It spreads them by thu_tu_mui_tiem into OPV1 (1), OPV2 (2) and
            // OPV3 (above 2) as dd/MM/yyyy text, with '' in the IPV columns. The join to dtbc
            // limits the branch to children chosen above. Since dtbc repeats a child once per dose
            // and antigen pair, the same dose row can appear several times, and MAX later
            // collapses the copies. The WHERE tests lst columns, so the LEFT JOIN to lst keeps
            // only children with a matching dose.
            sql += @"
                               ) 

                                SELECT x.MA_DOI_TUONG,
                                          MAX(OPV1) as OPV_1,
                                          MAX(OPV2) as OPV_2,
                                          MAX(OPV3) as OPV_3,
                                          MAX(IPV1) as IPV_1,
                                          MAX(IPV2) as IPV_2,
                                          MAX(IPV3) as IPV_3
                                        FROM
                                          (SELECT d.MA_DOI_TUONG,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 1
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS OPV1,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 2
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS OPV2,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem > 2
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS OPV3,
                                            ''   AS IPV1,
                                            ''   AS IPV2,
                                            ''   AS IPV3
                                          FROM DOI_TUONG_2 d
                                          LEFT JOIN LICH_SU_TIEM_2 lst
                                          ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID

                                          LEFT JOIN TINH t
                                          ON d.TINH_ID = t.TINH_ID
                                          LEFT JOIN HUYEN h
                                          ON d.HUYEN_ID = h.HUYEN_ID
                                          LEFT JOIN XA x
                                          ON d.XA_ID = x.XA_ID
                                          LEFT JOIN THON_AP ta
                                          ON d.THON_AP_ID = ta.THON_AP_ID
                                          JOIN TINH t_dk
                                          ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                                          JOIN HUYEN h2
                                          ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                                          JOIN XA x2
                                          ON d.XA_DANG_KY_ID = x2.XA_ID
                                          LEFT JOIN THON_AP ta2
                                          ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID
                                          LEFT JOIN DAN_TOC dtoc
                                          ON d.DAN_TOC_ID   = dtoc.DAN_TOC_ID
                                          join dtbc dtg on dtg.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                                          WHERE  lst.IS_ACTIVE = 0
                                          AND lst.VACXIN_ID = 4 
                                          and d.IS_ACTIVE = 0
                                          and lst.HINH_THUC_TIEM_CHUNG = 1
                                          and EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 2
                                          AND NVL(d.NGUNG_THEO_DOI,0) = 0
                                          AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                   AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')) 

                                            ";
            // Applies the same area clause as in dtbc to this branch. It reuses the single
            // parameter value added at the end.
            if (searchBO.CAP_ID == 4)
            {
                sql += " AND d.XA_DANG_KY_ID = :P_XA_ID ";                
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";                
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
            }

            // The second branch reads rows from LICH_SU_IPV for the same children and period. It
            // places them into IPV1 (1), IPV2 (2) and IPV3 (above 2), with '' in the OPV columns.
            // For UNION ALL it must keep the same seven columns, in the same order, as the first
            // branch. Its area clause is appended by the final CAP_ID chain, which also supplies
            // the parameter value for all three places.
            sql += @" UNION ALL
                                          SELECT d.MA_DOI_TUONG,
                                            '' AS OPV1,
                                            '' AS OPV2,
                                            '' AS OPV3,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 1
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS IPV1,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 2
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS IPV2,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem > 2
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS IPV3
                                          FROM DOI_TUONG_2 d
                                          LEFT JOIN LICH_SU_IPV lst
                                          ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                          LEFT JOIN TINH t
                                          ON d.TINH_ID = t.TINH_ID
                                          LEFT JOIN HUYEN h
                                          ON d.HUYEN_ID = h.HUYEN_ID
                                          LEFT JOIN XA x
                                          ON d.XA_ID = x.XA_ID
                                          LEFT JOIN THON_AP ta
                                          ON d.THON_AP_ID = ta.THON_AP_ID
                                          JOIN TINH t_dk
                                          ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                                          JOIN HUYEN h2
                                          ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                                          JOIN XA x2
                                          ON d.XA_DANG_KY_ID = x2.XA_ID
                                          LEFT JOIN THON_AP ta2
                                          ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID
                                          LEFT JOIN DAN_TOC dtoc
                                          ON d.DAN_TOC_ID   = dtoc.DAN_TOC_ID
                                          join dtbc dtg on dtg.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                                          WHERE d.IS_ACTIVE = 0
                                          AND lst.NGAY_TIEM IS NOT NULL                                         
                                          and EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 2 
                                          AND NVL(d.NGUNG_THEO_DOI, 0) = 0
                                      AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')) 
                                        ";


            // One value binds every use of each name. P_NAM, TU_NGAY and TOI_NGAY each appear in
            // dtbc and in both branches. With P_NAM 2024, the birth-year filter keeps children
            // born in 2022 or later.
            p.Add("P_NAM", searchBO.YEAR);
            p.Add("TU_NGAY", searchBO.TU_NGAY);
            p.Add("TOI_NGAY", searchBO.TOI_NGAY);
            // Appends the area clause for the second branch and registers the single value that
            // dtbc and the first branch also refer to.
            if (searchBO.CAP_ID == 4)
            {
                sql += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                p.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                p.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                p.Add("P_TINH_ID", searchBO.TINH_ID);
            }
           
            // Closes the subquery opened in the first branch's FROM and groups the union by
            // MA_DOI_TUONG. A child with rows in both LICH_SU_TIEM_2 and LICH_SU_IPV becomes one
            // row, and MAX fills each slot from whichever branch supplied it, comparing the
            // dd/MM/yyyy text. The \r\n sequences only add line breaks to the SQL text.
            sql += " )x\r\n                                        GROUP BY x.MA_DOI_TUONG\r\n                                        ORDER BY x.MA_DOI_TUONG ";
                                        
            List<CommonBusiness.SoTiemChungOPVIPV> lst = new List<CommonBusiness.SoTiemChungOPVIPV>();
            try
            {
                // cnn.NIIS_VALUE is handed to the inherited Query together with the SQL and
                // parameters. What it selects is decided there.
                lst = this.Query<CommonBusiness.SoTiemChungOPVIPV>(sql, cnn.NIIS_VALUE, p).ToList();
            }
            catch (Exception sqlException)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(sqlException);
                // The exception is written to the console first, and throw; rethrows it with its
                // original stack trace.
                throw;
            }

            // The list is empty when neither branch finds a dose row for any child in dtbc. A
            // child who is in dtbc only through a dose of another vaccine, and has no LICH_SU_IPV
            // row in the period, does not appear.
            return lst;
        }
    }
}
