/*
 * Two report queries list, for each child that passes the filters, the dates of OPV and IPV doses
 * side by side, one row per MA_DOI_TUONG. Each method builds one Oracle SQL string in stages. A
 * CTE picks the children, then a UNION ALL joins an OPV branch read from LICH_SU_TIEM_2 with an
 * IPV branch read from LICH_SU_IPV, each turning the dose number into a column. GROUP BY with MAX
 * then folds both branches into one row per child. Filters taken from searchBO are appended to
 * every stage, and their bind values go into a DynamicParameters object before the text runs
 * through the inherited Query.
 */
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Business.CommonBusiness;
namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns three OPV and three IPV date columns per child. A child is listed only if the
        /// CTE finds a dose record dated between TU_NGAY and TOI_NGAY. Once a child is listed, the
        /// OPV and IPV branches print that child's dates without that range. Birth year must be at
        /// least YEAR - 1, so with YEAR = Y the report covers children born in Y-1 or later.
        /// </summary>
        public List<SoTiemChungOPVIPV> LayDanhSachTiemChungOPVIPVTreTrenDiaBan_1_New(TCMR_TYPE cnn, BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // Bind values are added further down, after all the text that uses them has been
            // written. Each is added by name, so one entry serves every placeholder of that name
            // in the CTE and both branches.
            DynamicParameters p = new DynamicParameters();
            // CTE dtbc uses inner joins to LICH_SU_TIEM_KHANG_NGUYEN and to the TINH, HUYEN and XA
            // rows of the registered area, so a child is listed only when those rows exist. It
            // yields one row per matching record rather than per child. A child with several
            // records therefore appears several times, the later join on dtbc repeats that child's
            // rows, and the final MAX removes the repeats. The range is tested on
            // TRUNC(NGAY_TIEM), so a dose given at any hour on TOI_NGAY still counts.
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

                                        WHERE  lst.IS_ACTIVE = 0 and d.IS_ACTIVE = 0
                                        --AND lst.HINH_THUC_TIEM_CHUNG = 1
                                        AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 AND NVL(d.NGUNG_THEO_DOI,0) = 0
                                        AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                        AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                                ";

            // This is the area filter for the CTE: CAP_ID 4, 3 and 2 compare XA_DANG_KY_ID,
            // HUYEN_DANG_KY_ID and TINH_DANG_KY_ID respectively. Any other CAP_ID adds no area
            // condition, so every area is included. The filter must be appended before the CTE is
            // closed below.
            if (searchBO.CAP_ID == 4)
            {
                // The :P_XA_ID value itself is bound only in the last area block, at the end of
                // the IPV branch.
                sql += @" AND d.XA_DANG_KY_ID = :P_XA_ID ";
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += @" AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += @" AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
            }
            // This closes dtbc and opens the OPV branch. The LEFT JOIN to LICH_SU_TIEM_2 behaves
            // as an inner join, because WHERE tests lst.IS_ACTIVE and lst.VACXIN_ID, which are
            // null for a child with no match. Dose numbers 1 and 2 each get their own column, and
            // any higher number goes to OPV3, so doses 3, 4 and 5 all compete for OPV3. The ''
            // placed in the other branch's columns is NULL in Oracle, which MAX skips, so the real
            // date wins in each column.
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
                                          --and lst.HINH_THUC_TIEM_CHUNG = 1
                                          and EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1
                                          AND NVL(d.NGUNG_THEO_DOI,0) = 0
                                          AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                          --AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')) 

                                            ";

            // The same area filter now applies inside the OPV branch. It has to be appended before
            // the UNION ALL so that it limits only OPV rows. The CTE already limits children by
            // area, and this block repeats the test against d.
            if (searchBO.CAP_ID == 4)
            {
                sql += @" AND d.XA_DANG_KY_ID = :P_XA_ID ";
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += @" AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += @" AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
            }

            // IPV branch. A dose number of 1 or 2 maps to its own column; any higher number goes
            // into IPV3. The date printed comes from LICH_SU_IPV itself; LICH_SU_TIEM_KHANG_NGUYEN
            // is joined by child only, so a child with several rows there produces repeated rows
            // with the same dates, which MAX collapses.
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
                                          LEFT JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn
                                          ON lstkn.DOI_TUONG_ID = d.DOI_TUONG_2_ID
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
                                          and EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 
                                          AND NVL(d.NGUNG_THEO_DOI, 0) = 0
                                          --AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')) 
                                        ";

            // These three values serve the CTE and both branches, and one Add each covers every
            // placeholder with that name. TU_NGAY and TOI_NGAY are read only by the CTE, because
            // the date range appears nowhere else in the active text. TO_DATE parses them with the
            // DD/MM/YYYY mask, so they must be in that form.
            p.Add("P_NAM", searchBO.YEAR);
            p.Add("TU_NGAY", searchBO.TU_NGAY);
            p.Add("TOI_NGAY", searchBO.TOI_NGAY);


            // This block ends the IPV branch's WHERE, whose only condition on LICH_SU_IPV rows is
            // a non-null NGAY_TIEM, with no IS_ACTIVE or TRANG_THAI_MUI_TIEM test. It is also the
            // only place area values are bound. All three area blocks test the same CAP_ID values,
            // so a placeholder is written exactly when its value is added here. Changing the
            // conditions in one block without the others would leave a placeholder unbound.
            if (searchBO.CAP_ID == 4)
            {
                sql += @" AND d.XA_DANG_KY_ID = :P_XA_ID ";
                p.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += @" AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                p.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += @" AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                p.Add("P_TINH_ID", searchBO.TINH_ID);
            }

            // GROUP BY folds each child's OPV and IPV rows into one row, sorted by child code, and
            // a column with no dose is NULL. When one column receives several dates, for example
            // doses 3 and 4 both going into OPV3, MAX compares the dd/MM/yyyy text. The kept date
            // is then the one with the greatest day of month, then month, which is not necessarily
            // the latest date.
            sql += @" )x
                                        GROUP BY x.MA_DOI_TUONG
                                        ORDER BY x.MA_DOI_TUONG ";


            // Starts as an empty list; a failed or timed-out query is passed on to the caller.
            List<SoTiemChungOPVIPV> data = new List<SoTiemChungOPVIPV>();
            try
            {
                // The query text and bind values go to the inherited Query together with
                // cnn.NIIS_VALUE, and the rows read are copied into a list with ToList.
                data = this.Query<SoTiemChungOPVIPV>(sql, cnn.NIIS_VALUE, p, null, true, 20, CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                // Every exception lands here, not only timeouts; it is written to the console and
                // then rethrown to the caller.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                // A throw with no operand keeps the original stack trace, so the caller sees where
                // the query failed.
                throw;
            }
            // This line is reached only when the query succeeded; an empty list means no child
            // passed the filters.
            return data;

        }

        /// <summary>
        /// Builds the same kind of report with four OPV and four IPV columns and more options from
        /// searchBO. LOAI_BAO_CAO 1 selects children born between NGAYSINH_TU_NGAY and
        /// NGAYSINH_TOI_NGAY, and any other value requires a birth year of at least YEAR - 2.
        /// LOAI_SO_LIEU 1 limits the CTE to doses dated between TU_NGAY and TOI_NGAY, and any other
        /// value adds no dose date range. As in the first report, that range decides only which
        /// children appear, not which dates are printed.
        /// </summary>
        public List<SoTiemChungOPVIPV> LayDanhSachTiemChungOPVIPVTreTrenDiaBan_2(TCMR_TYPE cnn, BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // Bind values are added inside conditionals that mirror the ones that write the text,
            // so each Add must stay paired with the condition that writes its placeholder. TU_NGAY
            // and TOI_NGAY are added only when LOAI_SO_LIEU is 1, and P_NAM only when LOAI_BAO_CAO
            // is not 1.
            DynamicParameters p = new DynamicParameters();
            // CTE dsdtbc returns lstkn.DOI_TUONG_ID, taken from LICH_SU_TIEM_KHANG_NGUYEN rather
            // than from the child row, and both branches match it against d.DOI_TUONG_2_ID. It
            // yields one row per matching record, so each branch's rows repeat per record and the
            // final MAX collapses them. The birth and area filters for the CTE are appended next.
            string sql = @" 
                                with dsdtbc as (
                                        SELECT lstkn.DOI_TUONG_ID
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
                                        ON d.DAN_TOC_ID                      = dtoc.DAN_TOC_ID
                                        WHERE lst.IS_ACTIVE                  = 0
                                        AND lst.TRANG_THAI_MUI_TIEM          = 2
                                        AND lst.NGAY_TIEM                   IS NOT NULL
                                        AND NVL(d.NGUNG_THEO_DOI,0)          = 0
                                        AND d.IS_ACTIVE                      =0
                        ";
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                // The upper bound is the end day converted by TO_DATE, plus one, with a strict <.
                // Any birth time on NGAYSINH_TOI_NGAY itself is included, while the following day
                // is not.
                sql += @" AND d.NGAY_SINH  >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH  < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
            }
            else
            {
                // With YEAR = Y, children born in Y-2 or later qualify, one year further back than
                // the first report's Y-1.
                sql += @" AND EXTRACT(YEAR FROM d.NGAY_SINH) >= :P_NAM - 2 ";
            }

            // This is the area filter for the CTE, using the same CAP_ID mapping as the first
            // report. Values other than 2, 3 and 4 add no area condition. It must come before the
            // CTE is closed.
            if (searchBO.CAP_ID == 4)
            {
                sql += @" AND d.XA_DANG_KY_ID = :P_XA_ID ";
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += @" AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += @" AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
            }
            // Only this filter restricts dose dates, and only inside the CTE. When LOAI_SO_LIEU is
            // not 1, TU_NGAY and TOI_NGAY are neither referenced nor bound, so every dose that
            // meets the other conditions counts.
            if (searchBO.LOAI_SO_LIEU == 1)
            {
                sql += @" AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')) ";

                p.Add("TU_NGAY", searchBO.TU_NGAY);
                p.Add("TOI_NGAY", searchBO.TOI_NGAY);

            }

            // The OPV branch uses four columns: dose numbers 1, 2 and 3 each have their own
            // column, and anything above 3 goes to OPV4, so dose number 5 lands in OPV4. The WHERE
            // conditions on lst make the LEFT JOIN behave as an inner join. The IPV columns here
            // are '', which is NULL in Oracle, so MAX keeps the IPV branch's values.
            sql += @"  
                                )
                                SELECT x.MA_DOI_TUONG,
                                          MAX(OPV1) as OPV_1,
                                          MAX(OPV2) as OPV_2,
                                          MAX(OPV3) as OPV_3,
                                          MAX(OPV4) as OPV_4,
                                          MAX(IPV1) as IPV_1,
                                          MAX(IPV2) as IPV_2,
                                          MAX(IPV3) as IPV_3,
                                          MAX(IPV4) as IPV_4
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
                                              WHEN lst.thu_tu_mui_tiem = 3
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS OPV3,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem > 3
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS OPV4,
                                            ''   AS IPV1,
                                            ''   AS IPV2,
                                            ''   AS IPV3,
                                            ''   AS IPV4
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
                                          join dsdtbc dsdtg on d.DOI_TUONG_2_ID = dsdtg.DOI_TUONG_ID
                                          WHERE d.IS_ACTIVE = 0
                                          AND lst.IS_ACTIVE = 0
                                          AND lst.VACXIN_ID = 4 
                                          AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                          AND NVL(d.NGUNG_THEO_DOI,0) = 0                                          
                                       
                                            ";
            // The birth filter is repeated in each branch against d, with the same condition as in
            // the CTE. It has to sit in the branch text before the area filter and before the
            // UNION ALL.
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                sql += @" AND d.NGAY_SINH  >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH  < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
            }
            else
            {
                sql += @" AND EXTRACT(YEAR FROM d.NGAY_SINH) >= :P_NAM - 2 ";
            }

            // This area filter belongs to the OPV branch only. It is written before the UNION ALL,
            // so it does not touch IPV rows.
            if (searchBO.CAP_ID == 4)
            {
                sql += @" AND d.XA_DANG_KY_ID = :P_XA_ID ";
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += @" AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += @" AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
            }
            // The IPV branch uses the same four-column split as the OPV branch. Unlike the first
            // report's IPV branch, it has no join to LICH_SU_TIEM_KHANG_NGUYEN, so its rows repeat
            // only through dsdtbc. The only condition on LICH_SU_IPV rows is a non-null NGAY_TIEM,
            // with no IS_ACTIVE or TRANG_THAI_MUI_TIEM test as in the OPV branch.
            sql += @" UNION ALL
                                          SELECT d.MA_DOI_TUONG,
                                            '' AS OPV1,
                                            '' AS OPV2,
                                            '' AS OPV3,
                                            '' AS OPV4,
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
                                              WHEN lst.thu_tu_mui_tiem > 3
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS IPV4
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
                                          join dsdtbc dsdtg on d.DOI_TUONG_2_ID = dsdtg.DOI_TUONG_ID
                                          WHERE d.IS_ACTIVE = 0
                                          AND lst.NGAY_TIEM IS NOT NULL
                                          AND NVL(d.NGUNG_THEO_DOI, 0) = 0
                                       
                                        ";
            // This is the third copy of the birth filter, for the IPV branch. It is the last block
            // that writes :P_NAM, so P_NAM is bound here in the else case.
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                sql += @" AND d.NGAY_SINH >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
            }
            else
            {
                sql += @" AND EXTRACT(YEAR FROM d.NGAY_SINH) >= :P_NAM - 2 ";
                // One Add serves all three :P_NAM placeholders written when LOAI_BAO_CAO is not 1.
                // When it is 1, no :P_NAM appears in the text and none is added.
                p.Add("P_NAM", searchBO.YEAR);
            }




            // The birth-date bounds are added under the same condition that wrote their three
            // pairs of placeholders. TO_DATE reads them with the dd/MM/yyyy mask.
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                p.Add("NGAYSINH_TU_NGAY", searchBO.NGAYSINH_TU_NGAY);
                p.Add("NGAYSINH_TOI_NGAY", searchBO.NGAYSINH_TOI_NGAY);
            }

            // This is the area filter for the IPV branch and the only place area values are bound.
            // CAP_ID is tested the same way in all three area blocks, so a placeholder exists
            // exactly when its value is added.
            if (searchBO.CAP_ID == 4)
            {
                sql += @" AND d.XA_DANG_KY_ID = :P_XA_ID ";
                p.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += @" AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                p.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += @" AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                p.Add("P_TINH_ID", searchBO.TINH_ID);
            }

            // This closes the union and folds each child's rows into one with MAX, ordered by
            // MA_DOI_TUONG, and a column with no dose is NULL. Where several doses share OPV4 or
            // IPV4, MAX keeps the greatest dd/MM/yyyy string, which compares by day first.
            sql += @" )x
                                        GROUP BY x.MA_DOI_TUONG
                                        ORDER BY x.MA_DOI_TUONG ";


            // Starts as an empty list; a failed or timed-out query is passed on to the caller.
            List<SoTiemChungOPVIPV> data = new List<SoTiemChungOPVIPV>();
            try
            {
                // The call works as in the first report: the text, bind values and cnn.NIIS_VALUE
                // go to the inherited Query, and the rows are copied into a list.
                data = this.Query<SoTiemChungOPVIPV>(sql, cnn.NIIS_VALUE, p, null, true, 20, CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                // Every exception lands here, not only timeouts; it is written to the console and
                // then rethrown to the caller.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                // A throw with no operand keeps the original stack trace for the caller.
                throw;
            }
            // An empty list means no child passed the filters.
            return data;

        }
    }

}
