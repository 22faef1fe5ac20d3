/*
 * Builds and runs one Oracle query that lists, for each qualifying DOI_TUONG_2 subject, the dates
 * of up to four OPV and four IPV doses as text columns. A common table expression first picks the
 * subjects that qualify. Two UNION ALL branches then spread each OPV or IPV record's date into a
 * column chosen by its dose order. An outer GROUP BY folds each subject's rows into one. The
 * birth-date and area filters are appended three times, once per section, but most bind values are
 * added only in the last section, so the three copies must stay in step.
 */
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns one SoTiemChungOPVIPV per MA_DOI_TUONG, ordered by it. Three switches on
        /// searchBO choose the appended filters: LOAI_BAO_CAO picks a birth-date range or a year
        /// bound, CAP_ID picks the area column, and LOAI_SO_LIEU turns on an injection-date window.
        /// </summary>
        public List<SoTiemChungOPVIPV> LayDanhSachTiemChungOPVIPVTreTrenDiaBan_2(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // Dapper binds by name, so a single Add serves every occurrence of that placeholder
            // across all three sections of the SQL.
            DynamicParameters parameters = new DynamicParameters();
           
            // dsdtbc yields a subject id for every matching LICH_SU_TIEM_KHANG_NGUYEN row of a
            // LICH_SU_TIEM_2 record with IS_ACTIVE 0, TRANG_THAI_MUI_TIEM 2 and a NGAY_TIEM. No
            // vaccine filter applies here, so a dose of any vaccine qualifies a subject. A subject
            // can appear several times, which multiplies later joined rows, but the outer MAX
            // makes those duplicates harmless. The inner joins on the registration TINH, HUYEN and
            // XA drop subjects whose registration ids match no row.
            string sql = $@" 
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

            // LOAI_BAO_CAO 1 filters on an explicit birth-date range. Any other value keeps births
            // from two years before YEAR onward.
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                // Adding 1 to the end date takes in the whole last day. For example,
                // NGAYSINH_TOI_NGAY 31/12/2020 becomes < 01/01/2021, so a birth at any time on
                // 31/12 is kept.
                sql += @" AND d.NGAY_SINH  >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH  < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
            }
            else
            {
                // For example, YEAR 2024 keeps birth years 2022 and later. There is no upper
                // bound.
                sql += @" AND EXTRACT(YEAR FROM d.NGAY_SINH) >= :P_NAM - 2 ";
            }


            // CAP_ID 4, 3 and 2 narrow on XA_DANG_KY_ID, HUYEN_DANG_KY_ID and TINH_DANG_KY_ID. Any
            // other value, such as 1, adds no area filter. The matching bind value is added only
            // in the last section.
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
            
            // The injection-date window limits only dsdtbc. A subject with one qualifying dose
            // inside the window still shows all its OPV and IPV dates, including dates outside the
            // window. TRUNC drops the time, so every dose given on TOI_NGAY is inside the window.
            if (searchBO.LOAI_SO_LIEU == 1)
            {
                sql += @" AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')) ";
                parameters.Add("TU_NGAY", searchBO.TU_NGAY);
                parameters.Add("TOI_NGAY", searchBO.TOI_NGAY);
            }
            // Closes dsdtbc and starts the OPV branch: one row per LICH_SU_TIEM_2 record with
            // VACXIN_ID 4. thu_tu_mui_tiem 1, 2 and 3 fill OPV1 to OPV3, and any higher order
            // fills OPV4. The IPV columns are blank so the UNION columns line up. The WHERE
            // conditions on lst drop subjects with no matching record, as an inner join would. The
            // join to dsdtbc keeps only qualifying subjects.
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

            // Each UNION branch has its own WHERE, so the birth-date filter is repeated here. It
            // reuses the same named binds added further down.
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                sql += @" AND d.NGAY_SINH  >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH  < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
            }
            else
            {
                sql += @" AND EXTRACT(YEAR FROM d.NGAY_SINH) >= :P_NAM - 2 ";
            }


            // This second copy of the area filter must use the same CAP_ID mapping as the other
            // two copies.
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
            // The IPV branch mirrors the OPV one over LICH_SU_IPV, putting the dates in IPV1 to
            // IPV4 and leaving the OPV columns blank. Its rows are filtered only on having a
            // NGAY_TIEM, with no IS_ACTIVE, TRANG_THAI_MUI_TIEM or VACXIN_ID condition.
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

            // This third copy of the birth-date filter is also where P_NAM gets bound. One value
            // serves all three ":P_NAM - 2" occurrences.
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                sql += @" AND d.NGAY_SINH >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
            }
            else
            {
                sql += @" AND EXTRACT(YEAR FROM d.NGAY_SINH) >= :P_NAM - 2 ";
                parameters.Add("P_NAM", searchBO.YEAR);
            }

            // The birth-date range binds are added once here and are used by all three copies of
            // the range filter.
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                parameters.Add("NGAYSINH_TU_NGAY", searchBO.NGAYSINH_TU_NGAY);
                parameters.Add("NGAYSINH_TOI_NGAY", searchBO.NGAYSINH_TOI_NGAY);
            }
            // The third area filter also adds the only bind for P_XA_ID, P_HUYEN_ID or P_TINH_ID.
            // When CAP_ID is not 2, 3 or 4, no area placeholder appears in the SQL and none is
            // bound.
            if (searchBO.CAP_ID == 4)
            {
                sql += @" AND d.XA_DANG_KY_ID = :P_XA_ID ";
                parameters.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += @" AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                parameters.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += @" AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                parameters.Add("P_TINH_ID", searchBO.TINH_ID);
            }
            // The outer query groups by MA_DOI_TUONG, and MAX keeps the filled date for each
            // column. For example, a subject with OPV doses 1 and 2 and IPV dose 1 gives three
            // branch rows. These merge into one row with OPV_1, OPV_2 and IPV_1 set and the other
            // columns blank.
            sql += @" )x
                                        GROUP BY x.MA_DOI_TUONG
                                        ORDER BY x.MA_DOI_TUONG ";
            List<SoTiemChungOPVIPV> soTiemChungOPVIPVList = new List<SoTiemChungOPVIPV>();
            // On any failure the exception is written to the console and passed on to the caller.
            try
            {
                soTiemChungOPVIPVList = Query<SoTiemChungOPVIPV>(sql, parameters, null, true, 20, CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Got expected SqlException due to command timeout " );
                Console.WriteLine(ex);
                // A bare throw rethrows the original exception with its stack trace, so the caller
                // sees the failure instead of getting the empty list.
                throw;
            }
            return soTiemChungOPVIPVList;
        }
    }
}
