/*
 * Builds and runs one Oracle report query that lists the NGAY_TIEM dates of each qualifying
 * DOI_TUONG_2 record in the columns OPV_1 to OPV_4 and IPV_1 to IPV_4. It also supplies a helper
 * that joins address parts into one string. The SQL is assembled in four blocks. Two UNION ALL
 * branches inside the lstid CTE collect the qualifying IDs. Two UNION ALL branches in the main
 * SELECT spread each LICH_SU_TIEM_2 or LICH_SU_IPV row into a column by its thu_tu_mui_tiem, and
 * an outer GROUP BY folds them into one row per MA_DOI_TUONG. Every block appends the same
 * optional filters from searchBO, but parameter values are added in only some blocks and are
 * shared by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {

        /// <summary>
        /// Returns one row per MA_DOI_TUONG, sorted by it, with each of the eight columns holding a
        /// dd/MM/yyyy date string or blank. A record is included when IS_ACTIVE is 0,
        /// NGUNG_THEO_DOI is null or 0, and it has a dated row in LICH_SU_TIEM_2 (VACXIN_ID 4,
        /// TRANG_THAI_MUI_TIEM 2) or in LICH_SU_IPV that passes the chosen filters.
        /// </summary>
        public List<SoTiemChungOPVIPV> LayDanhSachTiemChungOPVIPVTreTrenDiaBanKhongNgaySinh_2(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // Collects the bound values. Placeholders such as :P_XA_ID and :TU_NGAY recur in all
            // four blocks, but their values are added only inside some of them, so every block
            // must keep the same placeholder names.
            DynamicParameters parameters = new DynamicParameters();

            // First lstid branch, for IDs with a qualifying LICH_SU_TIEM_2 row. The WHERE
            // conditions on lst make the LEFT JOIN act as a match requirement, so IDs without such
            // a row drop out. The inner JOINs on t_dk, h2 and x2 drop records whose registered
            // TINH, HUYEN or XA row is missing, and x2 must also have IS_ACTIVE 0.
            string query = @" with lstid as (
                                    select d.DOI_TUONG_2_ID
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

                                          WHERE d.IS_ACTIVE = 0  AND x2.IS_ACTIVE             =0
                                          AND lst.IS_ACTIVE = 0
                                          AND lst.VACXIN_ID = 4 
                                          AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                          AND NVL(d.NGUNG_THEO_DOI,0) = 0
                                ";
            // LOAI_NGAY_SINH 1 turns on the birth-date window. Adding one day to the end and
            // comparing with < keeps births at any time on the last day. For example, an end of
            // 31/12/2020 accepts anything before 01/01/2021 00:00. The values for these
            // placeholders are added only in the fourth block.
            if (searchBO.LOAI_NGAY_SINH == 1)
            {
                query += @"  AND d.NGAY_SINH  >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH  < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
            }

            // CAP_ID 4 filters on XA_DANG_KY_ID, 3 on HUYEN_DANG_KY_ID and 2 on TINH_DANG_KY_ID.
            // Any other value adds no area filter, so the query spans every registered area.
            if (searchBO.CAP_ID == 4)
            {
                query = query + " AND d.XA_DANG_KY_ID = :P_XA_ID ";
            }
            else if (searchBO.CAP_ID == 3)
            {
                query = query + " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
            }
            else if (searchBO.CAP_ID == 2)
            {
                query = query + " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
            }

            // LOAI_SO_LIEU 1 limits rows to a NGAY_TIEM window, and BETWEEN includes both ends.
            // Values for these placeholders are added in the second block.
            if (searchBO.LOAI_SO_LIEU == 1)
            {
                query = query + " AND ((lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')) ";
            }
            // Second lstid branch, for IDs with a dated LICH_SU_IPV row. Unlike the first branch,
            // it has no lst.IS_ACTIVE, VACXIN_ID, TRANG_THAI_MUI_TIEM or x2.IS_ACTIVE condition.
            // UNION ALL keeps duplicates, so an ID with several matching rows appears several
            // times in lstid.
            query += @" UNION ALL select d.DOI_TUONG_2_ID FROM DOI_TUONG_2 d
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
                                          ON d.DAN_TOC_ID = dtoc.DAN_TOC_ID
                                          WHERE d.IS_ACTIVE = 0
                                          AND lst.NGAY_TIEM IS NOT NULL
                                          AND NVL(d.NGUNG_THEO_DOI, 0) = 0";

            if (searchBO.LOAI_NGAY_SINH == 1)
            {
                query += @"  AND d.NGAY_SINH  >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH  < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
            }

            // The area value is bound here for the first time. The first and third blocks use the
            // same placeholder without adding a value.
            if (searchBO.CAP_ID == 4)
            {
                query = query + " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                parameters.Add("P_XA_ID", searchBO.XA_ID, null, null, null, null, null);
            }
            else if (searchBO.CAP_ID == 3)
            {
                query = query + " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                parameters.Add("P_HUYEN_ID", searchBO.HUYEN_ID, null, null, null, null, null);
            }
            else if (searchBO.CAP_ID == 2)
            {
                query = query + " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                parameters.Add("P_TINH_ID", searchBO.TINH_ID, null, null, null, null, null);
            }

            // This is the only place TU_NGAY and TOI_NGAY receive values. The NGAY_TIEM filters in
            // all four blocks depend on it, so it must stay under the same LOAI_SO_LIEU condition
            // as those filters.
            if (searchBO.LOAI_SO_LIEU == 1)
            {
                query = query + " AND ((lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')) ";
                parameters.Add("TU_NGAY", searchBO.TU_NGAY, null, null, null, null, null);
                parameters.Add("TOI_NGAY", searchBO.TOI_NGAY, null, null, null, null, null);
            }
            // Closes the lstid CTE. Everything appended after this is the main SELECT that joins
            // against it.
            query += "  ) ";

            // Each inner row comes from one history row and carries a date in at most one of its
            // four own columns, because the CASE tests =1, =2, =3 and >3 exclude each other; every
            // other column is ''. Oracle treats '' as NULL, so MAX per column skips the blanks.
            // For example, rows with thu_tu_mui_tiem 1 and 2 give (d1,'',…) and ('',d2,…), which
            // fold to OPV_1=d1 and OPV_2=d2. Orders 4, 5 and above all land in OPV_4, where MAX
            // keeps one of them.
            query += @" SELECT x.MA_DOI_TUONG,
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
                                          JOIN lstid lsid on lsid.DOI_TUONG_2_ID = d.DOI_TUONG_2_ID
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

                                          WHERE d.IS_ACTIVE = 0
                                          AND lst.IS_ACTIVE = 0
                                          AND lst.VACXIN_ID = 4 
                                          AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                          AND NVL(d.NGUNG_THEO_DOI,0) = 0

                                            ";
            // The OPV branch repeats the lstid filters, so only rows inside the same windows fill
            // the OPV columns. An ID kept in lstid only through its LICH_SU_IPV rows still shows
            // blank OPV columns when its LICH_SU_TIEM_2 rows fall outside the windows.
            if (searchBO.LOAI_NGAY_SINH == 1)
            {
                query += @"  AND d.NGAY_SINH  >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH  < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
            }

            if (searchBO.CAP_ID == 4)
            {
                query = query + " AND d.XA_DANG_KY_ID = :P_XA_ID ";
            }
            else if (searchBO.CAP_ID == 3)
            {
                query = query + " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
            }
            else if (searchBO.CAP_ID == 2)
            {
                query = query + " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
            }

            if (searchBO.LOAI_SO_LIEU == 1)
            {
                query = query + " AND ((lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')) ";
            }
            // The IPV branch has the same shape with the blank and filled columns swapped, so both
            // branches line up column by column for UNION ALL. Like the second lstid branch, it
            // applies no IS_ACTIVE or status condition to LICH_SU_IPV.
            query += @" UNION ALL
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
                                          JOIN lstid lsid on lsid.DOI_TUONG_2_ID = d.DOI_TUONG_2_ID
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
                                          WHERE d.IS_ACTIVE = 0
                                          AND lst.NGAY_TIEM IS NOT NULL
                                          AND NVL(d.NGUNG_THEO_DOI, 0) = 0
                                           
                                        ";
            if (searchBO.LOAI_NGAY_SINH == 1)
            {
                query += @"  AND d.NGAY_SINH  >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH  < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
                // This is the only place the birth-date values are added. All four birth-date
                // filters above rely on these two names, so these adds must stay in step with the
                // LOAI_NGAY_SINH condition.
                parameters.Add("NGAYSINH_TU_NGAY", searchBO.NGAYSINH_TU_NGAY, null, null, null, null, null);
                parameters.Add("NGAYSINH_TOI_NGAY", searchBO.NGAYSINH_TOI_NGAY, null, null, null, null, null);
            }

            if (searchBO.CAP_ID == 4)
            {
                query = query + " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                parameters.Add("P_XA_ID", searchBO.XA_ID, null, null, null, null, null);
            }
            else if (searchBO.CAP_ID == 3)
            {
                query = query + " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                parameters.Add("P_HUYEN_ID", searchBO.HUYEN_ID, null, null, null, null, null);
            }
            else if (searchBO.CAP_ID == 2)
            {
                query = query + " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                parameters.Add("P_TINH_ID", searchBO.TINH_ID, null, null, null, null, null);
            }

            // The values for this filter were already added in the second block under the same
            // names.
            if (searchBO.LOAI_SO_LIEU == 1)
            {
                query = query + " AND ((lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')) ";
            }

            // Joining lstid repeats each history row once per lstid entry with the same ID. For
            // example, an ID listed 5 times in lstid with 3 matching OPV rows yields 15 inner
            // rows. GROUP BY folds these back to one row. Rows are grouped by MA_DOI_TUONG rather
            // than DOI_TUONG_2_ID, so records sharing a code merge into one output row.
            query += @" )x
                                        GROUP BY x.MA_DOI_TUONG
                                        ORDER BY x.MA_DOI_TUONG ";

            // Runs the assembled text with the collected parameters through the base class Query
            // and materialises the rows into a list.
            return this.Query<SoTiemChungOPVIPV>(query, parameters, null, true, null, CommandType.Text).ToList();
        }

        /// <summary>
        /// Joins the non-null parts with ", " in the order DIA_CHI, TEN_THON_AP, TEN_XA, TEN_HUYEN,
        /// TEN_TINH. Only null is skipped, and an empty string still takes a slot. For example,
        /// (null, "A", "", null, "B") gives "A, , B", and all null gives an empty string.
        /// </summary>
        public string GetDiaChi(string DIA_CHI,
                                string TEN_THON_AP,
                                string TEN_XA,
                                string TEN_HUYEN,
                                string TEN_TINH)
        {
            List<string> listDiaChi = new List<string>();
            if (DIA_CHI != null)
            {
                listDiaChi.Add(DIA_CHI);
            }
            if (TEN_THON_AP != null)
            {
                listDiaChi.Add(TEN_THON_AP);
            }
            if (TEN_XA != null)
            {
                listDiaChi.Add(TEN_XA);
            }
            if (TEN_HUYEN != null)
            {
                listDiaChi.Add(TEN_HUYEN);
            }
            if (TEN_TINH != null)
            {
                listDiaChi.Add(TEN_TINH);
            }
            return String.Join(", ", listDiaChi);
        }
    }
}
