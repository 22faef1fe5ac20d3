/*
 * Builds one Oracle SQL statement for a report of completed vaccine doses and target-population
 * counts, runs it through Dapper, and returns one row per reporting unit plus a summary row keyed
 * 9999999999. CAP_ID picks the facility list and how facilities are grouped and named.
 * LOAI_NGAY_SINH and LOAI_BAO_CAO add the same filter block to each dose source, and LOAI_TY_LE
 * picks how the *_CS columns are counted. All the text goes into one string in a fixed order, with
 * each piece closing what the one before it opened. Parameters are then added to match the
 * placeholders, and a failed query is logged and yields an empty list.
 */
using AutoMapper;
using Business.Business;
using Dapper;
using Model;
using Model.TCMR;
using NPOI.SS.UserModel;
using NPOI.XSSF.Streaming;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {


        #region biểu 03
        /// <summary>
        /// Dapper maps result columns to TCTEMau03TCMR properties by name. The aliases in the final
        /// SELECT (ID, TEN_DIA_PHUONG, SO_TRE_18_THANG, MR, MR_CS and the rest) must therefore keep
        /// matching those property names, or the values stay at their defaults. SearchParam is read
        /// from the first statement on, so it must not be null. cnn is used only for its
        /// NIIS_VALUE, which is passed to Query unchanged.
        /// </summary>
        public List<TCTEMau03TCMR> LayDuLieuBaoCao_03TCMR_02_NgaySinh(TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            // Each level's query must return COSO_ID, TENCOSO and ID in that order, because the
            // sentinel row is UNION ALLed onto it by position. TENCOSO becomes the display name:
            // the facility name at level 4, the commune at 3, the district at 2, and the province
            // at 1 and 0. A CAP_ID outside 0..4 leaves this string unchanged.
            string DIEU_KIEN_CO_SO = "";
            // Level 4 takes every facility with IS_ACTIVE 0 in one commune, with no PHANLOAI
            // filter.
            if (SearchParam.CAP_ID == 4)
            {
                // At this level the final SELECT reads COSO_ID instead of ID, so each facility in
                // the commune becomes its own row under its own name. At the other levels,
                // facilities that share a commune, district or province fold into one row for that
                // unit. P_XA_ID is the only parameter this text reads.
                DIEU_KIEN_CO_SO = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                // Level 3 keeps only facilities with PHANLOAI 0 and HINHTHUC 4 in the district. It
                // filters on both HUYEN_ID and TINH_ID, so both parameters must be supplied.
                DIEU_KIEN_CO_SO = @" SELECT cs.COSO_ID,
                                x.TENXA TENCOSO,   
                                x.XA_ID ID
                              FROM COSOTIEMCHUNG cs, XA x
                              WHERE cs.XA_ID = x.XA_ID
                              AND cs.IS_ACTIVE =0
                              AND cs.HUYEN_ID    = :P_HUYEN_ID
                              AND cs.TINH_ID = :P_TINH_ID
                              AND cs.PHANLOAI    = 0
                              AND cs.HINHTHUC = 4 ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                // Level 2 joins on both HUYEN_ID and TINH_ID and requires the district itself to
                // have IS_ACTIVE 0.
                DIEU_KIEN_CO_SO = @"SELECT COSOTIEMCHUNG.COSO_ID,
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
            }
            else if (SearchParam.CAP_ID == 1)
            {
                // Level 1 selects the provinces whose VUNG_MIEN matches P_VUNG_MIEN_ID.
                DIEU_KIEN_CO_SO = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";
            }
            else if (SearchParam.CAP_ID == 0)
            {
                // Level 0 is the same as level 1 without the region filter, so it covers every
                // active province.
                DIEU_KIEN_CO_SO = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";
            }

            // Every later append extends this string. Each piece after the first starts with the
            // closing text of the CTE or subquery that the previous piece left open, such as "),".
            // Dropping or reordering a piece therefore breaks the whole statement, not just one
            // column. Each filter fragment begins with a space so that it does not run into the
            // token before it.
            string CAU_LENH_SQL = "";
            // The query is a chain of CTEs. cs_temp is the facility list for the chosen level.
            // vnb_2 and vnb_2_c_d hold doses of vaccine 7 over the period and year-to-date
            // respectively. dt_2 holds target-population counts. l_s_t and l_s_t_2 stack the dose
            // rows for vaccines 7, 10 and 5. data aggregates those dose rows. The CTE order
            // matters, because each one reads the ones before it.
            CAU_LENH_SQL = @"WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap
                      (" + DIEU_KIEN_CO_SO + @"
                    UNION ALL
                      SELECT 9999999999, NULL, 9999999999 FROM dual
                      ),
                    vnb_2_c_d AS
                      (SELECT 
                        l.LICH_SU_TIEM_ID,
                        l.doi_tuong_id,
                        l.co_so_id,
                        7 vacxin_id,
                        cs.TENCOSO,
                        kn.STT,
                        d.co_so_id dt_coso
                      FROM LICH_SU_TIEM_2 l
                      JOIN LICH_SU_TIEM_KHANG_NGUYEN kn
                      ON kn.LICH_SU_TIEM_ID      = l.LICH_SU_TIEM_ID
                      JOIN cs_temp cs
                      ON l.CO_SO_ID = cs.COSO_ID
                      JOIN DOI_TUONG_2 d
                      ON d.doi_tuong_2_id                 = l.doi_tuong_id
                      WHERE l.IS_ACTIVE          = 0
                      AND l.ngay_tiem    >= To_date('01/01/'
                        || (:P_Nam), 'dd/MM/yyyy' )
                      AND l.ngay_tiem            < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                      AND l.HINH_THUC_TIEM_CHUNG = 1
                      AND l.trang_thai_mui_tiem  = 2
                      AND l.VACXIN_ID            = 7
                        ";
            // This birth-date and vaccination-type block is repeated after each dose source, and
            // every copy must stay identical. The birth-date range is inclusive on both ends, and
            // TRUNC drops any time of day. When LOAI_NGAY_SINH is 1 and LOAI_BAO_CAO is neither 1
            // nor 2, no extra type filter is added.
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                // This fragment lands inside the WHERE of vnb_2_c_d, ahead of the "),", that the
                // next piece starts with, so d here is the DOI_TUONG_2 join of that CTE. The two
                // birth-date strings are parsed with a four-digit-year format, unlike the dose
                // dates, which use RRRR.
                CAU_LENH_SQL += " AND (TRUNC(d.NGAY_SINH) BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') ) ";
                // The outer branches below test the same LOAI_BAO_CAO values again. The nesting
                // only decides whether the birth-date condition is written before the type
                // condition.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    // Unlike most fragments, this one has no trailing space. The SQL still parses
                    // because the next appended piece begins with a line break.
                    CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 1";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    // The same condition is appended in five more places below. Each copy refers
                    // to the aliases l and d, so any CTE that names its tables differently would
                    // need its own text.
                    CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
            }
            else if (SearchParam.LOAI_BAO_CAO == 1)
            {
                // This branch is reached only when LOAI_NGAY_SINH is not 1. In that case the
                // NGAYSINH placeholders appear nowhere in the SQL and are not added to p later.
                CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 1 ";
            }
            else if (SearchParam.LOAI_BAO_CAO == 2)
            {
                // Value 2 selects type 2. Any LOAI_BAO_CAO other than 1 or 2 falls through to the
                // else below.
                CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
            }
            else
            {
                // With no report type chosen, types 1 and 2 are both allowed.
                CAU_LENH_SQL += " AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1)) ";
            }
            // vnb_2 repeats vnb_2_c_d with one difference: its lower dose-date bound is p_Tu_Ngay
            // instead of 1 January of P_Nam. With P_Nam 2024, TU_NGAY 01/03/2024 and TOI_NGAY
            // 31/03/2024, vnb_2 covers 1 to 31 March, while vnb_2_c_d covers 1 January to 31
            // March. Both give one row per LICH_SU_TIEM_KHANG_NGUYEN row of a dose and carry that
            // row's STT, which the data CTE later splits into VNNB1, VNNB2 and VNNB3.
            CAU_LENH_SQL += @"
                      ),
                    vnb_2 AS
                      (SELECT 
                        l.LICH_SU_TIEM_ID,
                        l.doi_tuong_id,
                        l.co_so_id,
                        7 vacxin_id,
                        cs.TENCOSO,
                        kn.STT,
                        d.co_so_id dt_coso
                      FROM LICH_SU_TIEM_2 l
                      JOIN LICH_SU_TIEM_KHANG_NGUYEN kn
                      ON kn.LICH_SU_TIEM_ID      = l.LICH_SU_TIEM_ID
                      JOIN cs_temp cs
                      ON l.CO_SO_ID = cs.COSO_ID
                      JOIN DOI_TUONG_2 d
                      ON d.doi_tuong_2_id                 = l.doi_tuong_id
                      WHERE l.IS_ACTIVE          = 0
                      AND l.ngay_tiem           >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR')
                      AND l.ngay_tiem            < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                      AND l.HINH_THUC_TIEM_CHUNG = 1
                      AND l.trang_thai_mui_tiem  = 2
                      AND l.VACXIN_ID            = 7
                        ";
            // This is the second copy of the filter block, for the period window of vnb_2. Its
            // conditions have to match the vnb_2_c_d copy so that the unit rows and the total row
            // are filtered alike.
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                // This uses the same birth-date range as vnb_2_c_d. Both CTEs read the same two
                // named placeholders, which are added once to p.
                CAU_LENH_SQL += " AND (TRUNC(d.NGAY_SINH) BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') ) ";
                // As in the first copy, a type condition is added under a birth-date range only
                // when LOAI_BAO_CAO is 1 or 2.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    // Like its counterpart above, this fragment has no trailing space. The dt_2
                    // piece that follows starts on a new line.
                    CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 1";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    // This is the type 2 condition for vnb_2, kept identical to the one in
                    // vnb_2_c_d.
                    CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
            }
            else if (SearchParam.LOAI_BAO_CAO == 1)
            {
                // This branch runs only when no birth-date range is in force, so vnb_2 then
                // accepts any birth date.
                CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 1 ";
            }
            else if (SearchParam.LOAI_BAO_CAO == 2)
            {
                // This is the same type 2 condition as in the birth-date branch, here without the
                // range.
                CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
            }
            else
            {
                // Both types pass here. The piece appended next closes vnb_2 and defines dt_2.
                // With P_Nam 2024, dt_2 counts births from 01/07/2022 to 30/06/2023 for
                // SO_TRE_18_THANG, births during 2023 for SO_DOI_TUONG_TIEM_VNNB_1_2, and births
                // during 2022 for SO_DOI_TUONG_TIEM_VNNB_3. No birth-date or type fragment is ever
                // appended to dt_2, so those counts ignore LOAI_NGAY_SINH and LOAI_BAO_CAO.
                CAU_LENH_SQL += " AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 )) ";
            }

            // dt_2 counts children registered at each facility (DOI_TUONG_2.co_so_id), not doses.
            // Only active rows whose NGUNG_THEO_DOI is 0 or null are counted. For report year N:
            // SO_TRE_18_THANG is births from 1 July of N-2 through 30 June of N-1 inclusive.
            // SO_DOI_TUONG_TIEM_VNNB_1_2 is births during N-1. SO_DOI_TUONG_TIEM_VNNB_3 is births
            // during N-2 that also have a KHANG_NGUYEN_ID 9, STT 2 record. The DISTINCT in the lnb
            // join keeps a child with several such records from being counted more than once.
            CAU_LENH_SQL += @"
                      ),
                    dt_2 AS
                      (SELECT c.COSO_ID,
                        SUM (
                        CASE
                          WHEN d.ngay_sinh >= To_date('01/07/'
                            || (:P_Nam - 2), 'dd/MM/yyyy' )
                          AND d.ngay_sinh < To_date('30/06/'
                            || (:P_Nam -1), 'dd/MM/yyyy' ) + INTERVAL '1' DAY
                          THEN 1
                          ELSE 0
                        END ) SO_TRE_18_THANG,
                        SUM (
                        CASE
                          WHEN d.ngay_sinh >= To_date('01/01/'
                            || (:P_Nam - 1), 'dd/MM/yyyy' )
                          AND d.ngay_sinh < To_date('01/01/'
                            || (:P_Nam), 'dd/MM/yyyy' )
                          THEN 1
                          ELSE 0
                        END ) SO_DOI_TUONG_TIEM_VNNB_1_2,
                        SUM (
                        CASE
                          WHEN d.ngay_sinh >= To_date('01/01/'
                            || (:P_Nam - 2), 'dd/MM/yyyy' )
                          AND d.ngay_sinh < To_date('01/01/'
                            || (:P_Nam -1), 'dd/MM/yyyy' )
                          AND lnb.doi_tuong_id = d.doi_tuong_2_id 
                          THEN 1
                          ELSE 0
                        END ) SO_DOI_TUONG_TIEM_VNNB_3
                      FROM DOI_TUONG_2 d
                      JOIN cs_temp c
                      ON d.co_so_id               = c.COSO_ID
                      left join (select DISTINCT DOI_TUONG_ID from lich_su_tiem_khang_nguyen where lich_su_tiem_khang_nguyen.KHANG_NGUYEN_ID =9 and lich_su_tiem_khang_nguyen.STT = 2) lnb on lnb.doi_tuong_id = d.doi_tuong_2_id
                      WHERE d.IS_ACTIVE           = 0
                      AND NVL(d.NGUNG_THEO_DOI,0) = 0
                      GROUP BY c.COSO_ID
                      ),
                l_s_t AS
                  ( 
                      select LICH_SU_TIEM_ID,
                        doi_tuong_id,
                        co_so_id,
                        vacxin_id,
                        TENCOSO,
                        STT,
                        dt_coso
                      from vnb_2
                      union all
                      SELECT l.LICH_SU_TIEM_ID,
                        l.doi_tuong_id,
                        l.co_so_id,
                        l.vacxin_id,
                        cs.TENCOSO,
                        1 stt,
                        d.co_so_id dt_coso
                      FROM LICH_SU_TIEM_2 l
                      JOIN cs_temp cs
                      ON l.CO_SO_ID = cs.COSO_ID 
                      JOIN DOI_TUONG_2 d
                      ON d.doi_tuong_2_id                 = l.doi_tuong_id
                      WHERE l.IS_ACTIVE                   = 0
                      AND d.IS_ACTIVE                     = 0
                      AND l.ngay_tiem                    >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR')
                      AND l.ngay_tiem                     < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                      AND l.HINH_THUC_TIEM_CHUNG          = 1
                      AND l.trang_thai_mui_tiem           = 2
                      AND l.VACXIN_ID                     = 10
                      AND l.HINH_THUC_TIEM_CHUNG          = 1
                       ";
            // This is the third copy, appended inside the vaccine 10 leg of l_s_t. It goes after
            // that leg's last WHERE condition and before the UNION ALL that the next piece opens
            // with.
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                // Here d is the DOI_TUONG_2 join of the vaccine 10 leg, so the range filters the
                // child's birth date, not the dose date.
                CAU_LENH_SQL += " AND (TRUNC(d.NGAY_SINH) BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') ) ";
                // LOAI_BAO_CAO is chosen the same way as for vaccine 7, so vaccine 10 doses are
                // narrowed by the same rule.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    // This condition affects only the vaccine 10 leg. The vnb_2 rows that l_s_t
                    // reuses were already filtered when vnb_2 was built.
                    CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 1";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    // This is the type 2 condition for the vaccine 10 leg in the period window.
                    CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
            }
            else if (SearchParam.LOAI_BAO_CAO == 1)
            {
                // Without a birth-date range, the vaccine 10 leg is narrowed by type alone.
                CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 1 ";
            }
            else if (SearchParam.LOAI_BAO_CAO == 2)
            {
                // This is the same as the branch above, with value 2.
                CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
            }
            else
            {
                // Both types are allowed for the vaccine 10 leg of l_s_t.
                CAU_LENH_SQL += " AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 )) ";
            }
            // The vaccine 5 leg reads doses through their antigen rows and keeps only antigens
            // 290, 291 and 5, so at first an injection appears once per matching antigen. Its
            // filters are appended inside the inner subquery, before the ")where row_num = 3" that
            // closes it. Because those filters test only l and d, they keep or drop all antigen
            // rows of one injection together. Every row gets STT 1 and vacxin_id 5, which the data
            // CTE counts as DPT4.
            CAU_LENH_SQL += @"  
                      union all
                      select
                      LICH_SU_TIEM_ID,
                      doi_tuong_id,
                      co_so_id,
                      vacxin_id,
                      TENCOSO,
                      stt,
                      dt_coso
                      from (
                        SELECT 
                        l.LICH_SU_TIEM_ID,
                        l.doi_tuong_id,
                        l.co_so_id,
                        5 vacxin_id,
                        cs.TENCOSO,
                        1 stt,
                        d.co_so_id dt_coso,
                        ROW_NUMBER() OVER (
                              PARTITION BY kn.LICH_SU_TIEM_ID
                              ORDER BY kn.LICH_SU_TIEM_ID
                           ) row_num
                        FROM LICH_SU_TIEM_2 l
                        join LICH_SU_TIEM_KHANG_NGUYEN kn on kn.LICH_SU_TIEM_ID = l.LICH_SU_TIEM_ID
                        JOIN cs_temp cs
                        ON l.CO_SO_ID = cs.COSO_ID 
                        JOIN DOI_TUONG_2 d
                        ON d.doi_tuong_2_id                 = l.doi_tuong_id
                        WHERE l.IS_ACTIVE          = 0
                        AND d.IS_ACTIVE            = 0
                        AND l.ngay_tiem           >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR')
                        AND l.ngay_tiem            < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                        AND l.HINH_THUC_TIEM_CHUNG = 1
                        AND l.trang_thai_mui_tiem  = 2
                        AND l.VACXIN_ID            = 5
                        AND kn.khang_nguyen_id in (290, 291, 5)
                        ";
            // This is the fourth copy, placed inside the inner vaccine 5 subquery ahead of the
            // row_num wrapper.
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                // WHERE is applied before ROW_NUMBER. An injection whose child falls outside the
                // range therefore has no antigen rows left to number and drops out entirely.
                CAU_LENH_SQL += " AND (TRUNC(d.NGAY_SINH) BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') ) ";
                // The type choice is the same as in the other copies. It tests l, which is the
                // same for every antigen row of one injection.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    // This is type 1 for vaccine 5 in the period window.
                    CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 1";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    // This is type 2 for vaccine 5 in the period window.
                    CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
            }
            else if (SearchParam.LOAI_BAO_CAO == 1)
            {
                // Without a birth-date range, only the type narrows vaccine 5 doses.
                CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 1 ";
            }
            else if (SearchParam.LOAI_BAO_CAO == 2)
            {
                // This is the value 2 branch with no birth-date range.
                CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
            }
            else
            {
                // Both types are allowed for vaccine 5. After this, the row_num wrapper closes the
                // subquery and, with it, l_s_t.
                CAU_LENH_SQL += " AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 )) ";
            }
            // ROW_NUMBER restarts for each LICH_SU_TIEM_ID over its antigen rows in (290, 291, 5).
            // Keeping row_num = 3 therefore counts an injection only when it has at least three
            // such antigen rows, and counts it once. The ORDER BY uses the partition key itself,
            // so which row is kept is arbitrary. That does not matter, because no kn column is
            // selected.
            CAU_LENH_SQL += @"  
                        )where row_num = 3
                ),            
            l_s_t_2 AS
              ( 

                      select LICH_SU_TIEM_ID,
                        doi_tuong_id,
                        co_so_id,
                        vacxin_id,
                        TENCOSO,
                        STT,
                        dt_coso
                      from vnb_2_c_d
                      union all
                      SELECT l.LICH_SU_TIEM_ID,
                        l.doi_tuong_id,
                        l.co_so_id,
                        l.vacxin_id,
                        cs.TENCOSO,
                        1 stt,
                        d.co_so_id dt_coso
                      FROM LICH_SU_TIEM_2 l
                      JOIN cs_temp cs
                      ON l.CO_SO_ID = cs.COSO_ID 
                      JOIN DOI_TUONG_2 d
                      ON d.doi_tuong_2_id                 = l.doi_tuong_id
                      WHERE l.IS_ACTIVE                   = 0
                      AND d.IS_ACTIVE                     = 0
                      AND l.ngay_tiem    >= To_date('01/01/'
                        || (:P_Nam), 'dd/MM/yyyy' )
                      AND l.ngay_tiem                     < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                      AND l.HINH_THUC_TIEM_CHUNG          = 1
                      AND l.trang_thai_mui_tiem           = 2
                      AND l.VACXIN_ID                     = 10
                      AND l.HINH_THUC_TIEM_CHUNG          = 1
                       ";
            // This is the fifth copy, for the vaccine 10 leg of l_s_t_2. Its dose dates run from 1
            // January of P_Nam to TOI_NGAY rather than from TU_NGAY.
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                // This is the birth-date range for year-to-date vaccine 10 doses, the same as for
                // the period doses.
                CAU_LENH_SQL += " AND (TRUNC(d.NGAY_SINH) BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') ) ";
                // LOAI_BAO_CAO is chosen the same way as in l_s_t, so the total row and the unit
                // rows follow one type rule.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    // This is type 1. There is no trailing space, and the next piece begins with
                    // whitespace before union all.
                    CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 1";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    // This is type 2 for year-to-date vaccine 10 doses.
                    CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
            }
            else if (SearchParam.LOAI_BAO_CAO == 1)
            {
                // No birth-date range applies here; this is type 1.
                CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 1 ";
            }
            else if (SearchParam.LOAI_BAO_CAO == 2)
            {
                // No birth-date range applies here; this is type 2.
                CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
            }
            else
            {
                // Both types are allowed for year-to-date vaccine 10 doses.
                CAU_LENH_SQL += " AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 )) ";
            }
            // This is the year-to-date twin of the vaccine 5 leg in l_s_t. It uses the same
            // antigen list and row_num wrapper, but the lower dose-date bound moves from p_Tu_Ngay
            // to 1 January of P_Nam. For example, with P_Nam 2024, TU_NGAY 01/03/2024 and TOI_NGAY
            // 31/03/2024, an injection on 10/02/2024 is counted here. It reaches the total row but
            // no unit row.
            CAU_LENH_SQL += @"  
                      union all
                      select
                      LICH_SU_TIEM_ID,
                      doi_tuong_id,
                      co_so_id,
                      vacxin_id,
                      TENCOSO,
                      stt,
                      dt_coso
                      from (
                        SELECT 
                        l.LICH_SU_TIEM_ID,
                        l.doi_tuong_id,
                        l.co_so_id,
                        5 vacxin_id,
                        cs.TENCOSO,
                        1 stt,
                        d.co_so_id dt_coso,
                        ROW_NUMBER() OVER (
                              PARTITION BY kn.LICH_SU_TIEM_ID
                              ORDER BY kn.LICH_SU_TIEM_ID
                           ) row_num
                        FROM LICH_SU_TIEM_2 l
                        join LICH_SU_TIEM_KHANG_NGUYEN kn on kn.LICH_SU_TIEM_ID = l.LICH_SU_TIEM_ID
                        JOIN cs_temp cs
                        ON l.CO_SO_ID = cs.COSO_ID 
                        JOIN DOI_TUONG_2 d
                        ON d.doi_tuong_2_id                 = l.doi_tuong_id
                        WHERE l.IS_ACTIVE          = 0
                        AND d.IS_ACTIVE            = 0
                        AND l.ngay_tiem    >= To_date('01/01/'
                        || (:P_Nam), 'dd/MM/yyyy' )
                        AND l.ngay_tiem            < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                        AND l.HINH_THUC_TIEM_CHUNG = 1
                        AND l.trang_thai_mui_tiem  = 2
                        AND l.VACXIN_ID            = 5
                        AND kn.khang_nguyen_id in (290, 291, 5)
                        ";
            // This is the sixth and last copy, inside the year-to-date vaccine 5 subquery.
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                // As before, the range is applied before ROW_NUMBER, so it decides which
                // injections get numbered at all.
                CAU_LENH_SQL += " AND (TRUNC(d.NGAY_SINH) BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') ) ";
                // This follows the same LOAI_BAO_CAO rule as every other copy.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    // This is type 1. The next piece starts with a line break before ")where".
                    CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 1";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    // This is type 2 for year-to-date vaccine 5.
                    CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
            }
            else if (SearchParam.LOAI_BAO_CAO == 1)
            {
                // No birth-date range applies here; this is type 1.
                CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 1 ";
            }
            else if (SearchParam.LOAI_BAO_CAO == 2)
            {
                // No birth-date range applies here; this is type 2.
                CAU_LENH_SQL += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
            }
            else
            {
                // Both types are allowed. This is the last filter block before the data CTE is
                // chosen.
                CAU_LENH_SQL += " AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 )) ";
            }
            // Same "third antigen row" rule as in l_s_t, applied to the year-to-date window used
            // for the total row.
            CAU_LENH_SQL += @"  
                        )where row_num = 3
                  ),
            ";
            // LOAI_TY_LE decides what the *_CS columns mean. With 1, they count doses given at the
            // child's own facility (co_so_id = dt_coso). With 2, they count doses given at any
            // other facility. With anything else, they repeat the plain totals. The MR, DPT4 and
            // VNNB totals are the same in all three branches, so only the *_CS conditions differ
            // between them.
            if (SearchParam.LOAI_TY_LE == 1)
            {
                // The first half of data groups l_s_t by the facility where the dose was given
                // (co_so_id), while dt_2 groups children by the facility where they are
                // registered. For example, a child registered at A who gets vaccine 10 at B during
                // the period adds 1 to MR for B. Because B is not A, MR_CS stays 0 in this branch,
                // but it would be 1 under LOAI_TY_LE 2. The second half reads l_s_t_2, so the
                // total row's dose counts are year-to-date, while unit rows cover only TU_NGAY to
                // TOI_NGAY.
                CAU_LENH_SQL += @"
                 data as (
                        select l.co_so_id id, l.TENCOSO TEN_DIA_PHUONG, 
                         SUM(
                            CASE
                              WHEN l.vacxin_id                   = 10
                              THEN 1
                              ELSE 0
                            END) MR,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                   = 10
                               AND l.co_so_id                      = l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) MR_CS,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 5  
                              THEN 1
                              ELSE 0
                            END) DPT4,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 5
                              AND l.co_so_id                      = l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) DPT4_CS,
                        SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 1      
                              THEN 1
                              ELSE 0
                            END) VNNB1,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 1
                               AND l.co_so_id                      = l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) VNNB1_CS,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 2      
                              THEN 1
                              ELSE 0
                            END) VNNB2,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 2
                            AND l.co_so_id                      = l.dt_coso      
                              THEN 1
                              ELSE 0
                            END) VNNB2_CS,
                        SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 3      
                              THEN 1
                              ELSE 0
                            END) VNNB3,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 3
                              AND l.co_so_id                      = l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) VNNB3_CS
                        from l_s_t l
                        group by l.co_so_id, l.TENCOSO 
                        UNION all
                        select 9999999999 id, null TEN_DIA_PHUONG, 
                         SUM(
                            CASE
                              WHEN l.vacxin_id                   = 10
                              THEN 1
                              ELSE 0
                            END) MR,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                   = 10
                               AND l.co_so_id                      = l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) MR_CS,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 5  
                              THEN 1
                              ELSE 0
                            END) DPT4,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 5
                              AND l.co_so_id                      = l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) DPT4_CS,
                        SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 1      
                              THEN 1
                              ELSE 0
                            END) VNNB1,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 1
                               AND l.co_so_id                      = l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) VNNB1_CS,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 2      
                              THEN 1
                              ELSE 0
                            END) VNNB2,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 2
                            AND l.co_so_id                      = l.dt_coso      
                              THEN 1
                              ELSE 0
                            END) VNNB2_CS,
                        SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 3      
                              THEN 1
                              ELSE 0
                            END) VNNB3,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 3
                              AND l.co_so_id                      = l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) VNNB3_CS
                        from l_s_t_2 l
                        group by l.co_so_id, l.TENCOSO
                        )
            ";
            }
            else if (SearchParam.LOAI_TY_LE == 2)
            {
                // Same shape as the LOAI_TY_LE 1 branch, but with != instead of =.
                CAU_LENH_SQL += @"
                 data as (
                        select l.co_so_id id, l.TENCOSO TEN_DIA_PHUONG, 
                         SUM(
                            CASE
                              WHEN l.vacxin_id                   = 10
                              THEN 1
                              ELSE 0
                            END) MR,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                   = 10
                               AND l.co_so_id                      != l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) MR_CS,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 5  
                              THEN 1
                              ELSE 0
                            END) DPT4,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 5
                              AND l.co_so_id                      != l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) DPT4_CS,
                        SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 1      
                              THEN 1
                              ELSE 0
                            END) VNNB1,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 1
                               AND l.co_so_id                      != l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) VNNB1_CS,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 2      
                              THEN 1
                              ELSE 0
                            END) VNNB2,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 2
                            AND l.co_so_id                      != l.dt_coso      
                              THEN 1
                              ELSE 0
                            END) VNNB2_CS,
                        SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 3      
                              THEN 1
                              ELSE 0
                            END) VNNB3,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 3
                              AND l.co_so_id                      != l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) VNNB3_CS
                        from l_s_t l
                        group by l.co_so_id, l.TENCOSO 
                        UNION all
                        select 9999999999 id, null TEN_DIA_PHUONG, 
                         SUM(
                            CASE
                              WHEN l.vacxin_id                   = 10
                              THEN 1
                              ELSE 0
                            END) MR,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                   = 10
                               AND l.co_so_id                      != l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) MR_CS,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 5  
                              THEN 1
                              ELSE 0
                            END) DPT4,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 5
                              AND l.co_so_id                      != l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) DPT4_CS,
                        SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 1      
                              THEN 1
                              ELSE 0
                            END) VNNB1,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 1
                               AND l.co_so_id                      != l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) VNNB1_CS,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 2      
                              THEN 1
                              ELSE 0
                            END) VNNB2,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 2
                            AND l.co_so_id                      != l.dt_coso      
                              THEN 1
                              ELSE 0
                            END) VNNB2_CS,
                        SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 3      
                              THEN 1
                              ELSE 0
                            END) VNNB3,
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 7
                              AND l.stt               = 3
                              AND l.co_so_id                      != l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) VNNB3_CS
                        from l_s_t_2 l
                        group by l.co_so_id, l.TENCOSO
                        )
            ";
            }
            else
            {
                // In this branch the *_CS columns carry no facility condition, so each one equals
                // its total column.
                CAU_LENH_SQL += @"
                data as (
                    select l.co_so_id id, l.TENCOSO TEN_DIA_PHUONG, 
                     SUM(
                        CASE
                          WHEN l.vacxin_id                   = 10
                          THEN 1
                          ELSE 0
                        END) MR,
                        SUM(
                        CASE
                          WHEN l.vacxin_id                   = 10                          
                          THEN 1
                          ELSE 0
                        END) MR_CS,
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 5  
                          THEN 1
                          ELSE 0
                        END) DPT4,
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 5                          
                          THEN 1
                          ELSE 0
                        END) DPT4_CS,
                    SUM(
                        CASE
                          WHEN l.vacxin_id                    = 7
                          AND l.stt               = 1      
                          THEN 1
                          ELSE 0
                        END) VNNB1,
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 7
                          AND l.stt               = 1                             
                          THEN 1
                          ELSE 0
                        END) VNNB1_CS,
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 7
                          AND l.stt               = 2      
                          THEN 1
                          ELSE 0
                        END) VNNB2,
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 7
                          AND l.stt               = 2                            
                          THEN 1
                          ELSE 0
                        END) VNNB2_CS,
                    SUM(
                        CASE
                          WHEN l.vacxin_id                    = 7
                          AND l.stt               = 3      
                          THEN 1
                          ELSE 0
                        END) VNNB3,
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 7
                          AND l.stt               = 3                          
                          THEN 1
                          ELSE 0
                        END) VNNB3_CS
                    from l_s_t l
                    group by l.co_so_id, l.TENCOSO 
                    UNION all
                    select 9999999999 id, null TEN_DIA_PHUONG, 
                     SUM(
                        CASE
                          WHEN l.vacxin_id                   = 10
                          THEN 1
                          ELSE 0
                        END) MR,
                        SUM(
                        CASE
                          WHEN l.vacxin_id                   = 10                         
                          THEN 1
                          ELSE 0
                        END) MR_CS,
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 5  
                          THEN 1
                          ELSE 0
                        END) DPT4,
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 5                          
                          THEN 1
                          ELSE 0
                        END) DPT4_CS,
                    SUM(
                        CASE
                          WHEN l.vacxin_id                    = 7
                          AND l.stt               = 1      
                          THEN 1
                          ELSE 0
                        END) VNNB1,
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 7
                          AND l.stt               = 1                              
                          THEN 1
                          ELSE 0
                        END) VNNB1_CS,
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 7
                          AND l.stt               = 2      
                          THEN 1
                          ELSE 0
                        END) VNNB2,
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 7
                          AND l.stt               = 2                         
                          THEN 1
                          ELSE 0
                        END) VNNB2_CS,
                    SUM(
                        CASE
                          WHEN l.vacxin_id                    = 7
                          AND l.stt               = 3      
                          THEN 1
                          ELSE 0
                        END) VNNB3,
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 7
                          AND l.stt               = 3                       
                          THEN 1
                          ELSE 0
                        END) VNNB3_CS
                    from l_s_t_2 l
                    group by l.co_so_id, l.TENCOSO
                    )
            ";
            }
            // The outer GROUP BY ID, TEN_DIA_PHUONG is what turns the total into a single row. The
            // total branch of data groups l_s_t_2 by co_so_id and TENCOSO, so it emits one row per
            // facility, all with id 9999999999. Each of those rows joins to the sentinel and is
            // summed here, with one more row under that id that carries the target counts of
            // every facility from dt_2. Facility rows that share an ID and name are merged the
            // same way.
            CAU_LENH_SQL += @" select    ID, TEN_DIA_PHUONG,sum(SO_TRE_18_THANG) SO_TRE_18_THANG,sum(MR) MR, sum(MR_CS) MR_CS,
                                sum(DPT4)  DPT4, sum( DPT4_CS)  DPT4_CS, sum(SO_DOI_TUONG_TIEM_VNNB_1_2) SO_DOI_TUONG_TIEM_VNNB_1_2,
                                sum(VNNB1) VNNB1, sum(VNNB1_CS) VNNB1_CS, sum(VNNB2) VNNB2,
                                sum(VNNB2_CS) VNNB2_CS, sum(SO_DOI_TUONG_TIEM_VNNB_3) SO_DOI_TUONG_TIEM_VNNB_3,
                                sum(VNNB3) VNNB3, sum(VNNB3_CS) VNNB3_CS
                                from (
                                SELECT " + (SearchParam.CAP_ID == 4 ? "c.COSO_ID" : "c.ID") + @" ID,
                                  c.TENCOSO TEN_DIA_PHUONG,
                                  NVL(dt_2.SO_TRE_18_THANG,0) SO_TRE_18_THANG,
                                  NVL(a.MR,0) MR,
                                  NVL(a.MR_CS,0) MR_CS,
                                  NVL(a.DPT4,0) DPT4,
                                  NVL(a.DPT4_CS,0) DPT4_CS,
                                  NVL(dt_2.SO_DOI_TUONG_TIEM_VNNB_1_2,0) SO_DOI_TUONG_TIEM_VNNB_1_2,
                                  NVL(a.VNNB1,0) VNNB1,
                                  NVL(a.VNNB1_CS,0) VNNB1_CS,
                                  NVL(a.VNNB2,0) VNNB2,
                                  NVL(a.VNNB2_CS,0) VNNB2_CS,
                                  NVL(dt_2.SO_DOI_TUONG_TIEM_VNNB_3,0) SO_DOI_TUONG_TIEM_VNNB_3,
                                  NVL(a.VNNB3,0) VNNB3,
                                  NVL(a.VNNB3_CS,0) VNNB3_CS
                                FROM data a,
                                  cs_temp c,
                                  dt_2
                                WHERE a.id(+)       = c.coso_id
                                AND dt_2.coso_id(+) = c.coso_id
                                UNION ALL
                                SELECT 9999999999, NULL, SUM(SO_TRE_18_THANG), 0, 0, 0, 0, SUM(SO_DOI_TUONG_TIEM_VNNB_1_2), 0, 0, 0, 0, SUM(SO_DOI_TUONG_TIEM_VNNB_3), 0, 0 FROM dt_2
                                ) GROUP BY  ID, TEN_DIA_PHUONG
                                ORDER BY 1  
                      ";






            // Every parameter is added whatever the chosen level is, even though each level's
            // query only uses some of them.
            DynamicParameters p = new DynamicParameters();
            // This is bound on every call, but only the level 4 text reads it. If the bound value
            // is null, XA_ID = NULL matches no facility, so cs_temp holds only the 9999999999 row
            // and the result is the total row alone.
            p.Add("P_XA_ID", SearchParam.XA_ID);
            // TU_NGAY and TOI_NGAY are parsed as DD/MM/RRRR. Because the upper bound is TOI_NGAY
            // plus one day with a strict <, doses at any time on the last day are included.
            p.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            // TOI_NGAY bounds every dose window, including the year-to-date ones that start on 1
            // January of P_Nam. With YEAR 2024 and TOI_NGAY 31/03/2024, those windows run from 1
            // January to 31 March 2024. A TOI_NGAY before 1 January of YEAR leaves them empty, so
            // the total row then shows no doses. The RRRR format also accepts a two-digit year,
            // which Oracle reads with its RR century rule.
            p.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            // P_Nam sets both the year-to-date start (1 January) and the birth-year windows in
            // dt_2.
            p.Add("P_NAM", SearchParam.YEAR);
            // The level 3 and level 2 texts read this parameter. Levels 4, 1 and 0 ignore it.
            p.Add("P_TINH_ID", SearchParam.TINH_ID);
            // Only the level 3 text reads this, together with P_TINH_ID.
            p.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            // Only the level 1 text reads this, comparing it with TINH.VUNG_MIEN. Level 0 has no
            // region filter at all.
            p.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);

            // These two are added only when LOAI_NGAY_SINH is 1, which is the only case in which
            // the SQL contains their placeholders. The condition here must match the one used when
            // building the SQL.
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                // The SQL converts these with TO_DATE in DD/MM/YYYY. With 01/01/2023 and
                // 31/12/2023, a child born at any hour of 31/12/2023 is kept, and one born on
                // 01/01/2024 is not.
                p.Add("NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                // Only the birth-date range needs parameters here. The type choice is written into
                // the SQL text as literal values.
                p.Add("NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);
            }
            // The list is created before the try, so the method returns a list and never null,
            // even when Query throws.
            List<TCTEMau03TCMR> result = new List<TCTEMau03TCMR>();
            // If the query fails, the error is logged and an empty list is returned, so the caller
            // cannot tell a failure apart from an area with no data.
            try
            {
                // cnn.NIIS_VALUE is passed as the second argument of the inherited Query, p
                // supplies the named values, and CommandType.Text is used because the string is
                // plain SQL. ToList reads all rows before returning. The outer GROUP BY yields one
                // row per ID and TEN_DIA_PHUONG. At level 3, for example, two facilities in the
                // same commune both carry that commune's XA_ID and TENXA, so their counts are
                // summed into one row.
                result = this.Query<TCTEMau03TCMR>(CAU_LENH_SQL, cnn.NIIS_VALUE, param: p, commandType: CommandType.Text).ToList();
            }
            catch (Exception e)
            {
                // Only the inner exception is passed to the logger, not e itself.
                log.Error(e.InnerException);
            }
            // ORDER BY 1 sorts by ID ascending, so the 9999999999 total row comes last whenever
            // every real ID is smaller. A level whose facility query finds nothing still returns
            // one total row with zero counts. That is because the sentinel in cs_temp and the
            // ungrouped SUM over dt_2 each produce a row in every case.
            return result;
        }
        #endregion
    }
}
