/*
 * Builds one Oracle SQL statement from the search object and runs it through the inherited Query
 * method, returning TCTEMau03TCMR rows for facilities or areas. The statement is a chain of CTEs.
 * cs_temp picks the active facilities for the level in CAP_ID. dt_2 counts tracked subjects per
 * facility by birth-date window. l_s_t gathers the doses given in the date range, and data sums
 * those doses per facility as LOAI_TY_LE selects. The final SELECT outer-joins data and dt_2 onto
 * cs_temp and rolls facility rows up by area; each optional SQL fragment must stay paired with its
 * bind parameter added at the end.
 */
using Business.Business;
using DAL;
using Dapper;
using Microsoft.CSharp.RuntimeBinder;
using Model;
using NiisCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Never throws for a failed query; it yields one row per ID and name pair of the final
        /// GROUP BY, with zeros where a facility had no subjects or doses.
        /// </summary>
        public List<TCTEMau03TCMR> LayDuLieuBaoCao_03TCMR_02_New(BaoCaoSearchBO SearchParam)
        {
            // Body of cs_temp. It stays empty when CAP_ID is not 0 to 4, which leaves an empty
            // WITH clause below; the database then rejects the statement and the catch returns an
            // empty list.
            string strSQL_COSO = "";
            if (SearchParam.CAP_ID == 4)
            {
                // Facility level: one row per active facility of commune :P_XA_ID. ID here holds
                // the commune id, which is why the final SELECT switches to COSO_ID at this level.
                // No LOAI_CO_SO filter is applied.
                strSQL_COSO = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                // Commune rows for district :P_HUYEN_ID: each facility carries its commune's name
                // and id, so facilities of one commune later fold into a single report row.
                strSQL_COSO = @" SELECT cs.COSO_ID,
                                x.TENXA TENCOSO,   
                                x.XA_ID ID
                              FROM COSOTIEMCHUNG cs, XA x
                              WHERE cs.XA_ID = x.XA_ID
                              AND cs.IS_ACTIVE =0
                              AND cs.HUYEN_ID    = :P_HUYEN_ID
                              AND cs.TINH_ID = :P_TINH_ID ";
                // LOAI_CO_SO picks which PHANLOAI and hinhthuc pairs count. Case 0 is the union of
                // cases 1 to 3, and any other value adds no filter, keeping every active facility
                // of the area.
                switch (SearchParam.LOAI_CO_SO)
                {
                    case 0:
                        strSQL_COSO += "AND ( (cs.PHANLOAI=0 AND cs.hinhthuc=4 ) OR (cs.PHANLOAI=1 AND cs.hinhthuc=3 ) OR (cs.PHANLOAI=2 AND cs.hinhthuc=3 ) ) ";
                        break;
                    case 1:
                        strSQL_COSO += "AND cs.PHANLOAI=0 AND cs.hinhthuc=4 ";
                        break;
                    case 2:
                        strSQL_COSO += "AND cs.PHANLOAI=1 AND cs.hinhthuc=3 ";
                        break;
                    case 3:
                        strSQL_COSO += "AND cs.PHANLOAI=2 AND cs.hinhthuc=3 ";
                        break;
                }
            }
            else if (SearchParam.CAP_ID == 2)
            {
                // District rows for province :P_TINH_ID. The join also matches TINH_ID, and a
                // district whose IS_ACTIVE is not 0 takes its facilities out of the report.
                strSQL_COSO = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TENCOSO,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE =0
                              AND HUYEN.IS_ACTIVE = 0
                              AND HUYEN.TINH_ID    = :P_TINH_ID ";
                // The hinhthuc paired with each PHANLOAI differs from the commune level, so each
                // level's switch has to be edited on its own.
                switch (SearchParam.LOAI_CO_SO)
                {
                    case 0:
                        strSQL_COSO += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=3 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=2 ) ) ";
                        break;
                    case 1:
                        strSQL_COSO += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=3 ";
                        break;
                    case 2:
                        strSQL_COSO += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=2 ";
                        break;
                    case 3:
                        strSQL_COSO += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=2 ";
                        break;
                }
            }
            else if (SearchParam.CAP_ID == 1)
            {
                // Province rows limited to the region :P_VUNG_MIEN_ID.
                strSQL_COSO = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID  ";
                switch (SearchParam.LOAI_CO_SO)
                {
                    case 0:
                        strSQL_COSO += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=1) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=1) ) ";
                        break;
                    case 1:
                        strSQL_COSO += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ";
                        break;
                    case 2:
                        strSQL_COSO += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=1";
                        break;
                    case 3:
                        strSQL_COSO += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=1";
                        break;
                }
            }
            else if (SearchParam.CAP_ID == 0)
            {
                // No area filter at this level: every active province, one row per province.
                strSQL_COSO = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE = 0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0  ";
                switch (SearchParam.LOAI_CO_SO)
                {
                    case 0:
                        // Same PHANLOAI 0 pair as CAP_ID 1, but PHANLOAI 1 and 2 use hinhthuc 0
                        // here.
                        strSQL_COSO += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=0) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=0) ) ";
                        break;
                    case 1:
                        strSQL_COSO += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2  ";
                        break;
                    case 2:
                        strSQL_COSO += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=0";
                        break;
                    case 3:
                        strSQL_COSO += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=0";
                        break;
                }
            }
            // dt_2 counts, per facility, active subjects whose NGUNG_THEO_DOI is null or 0, in
            // three birth windows for :P_Nam = N. The first runs from 1 July of N-2 through 30
            // June of N-1, with the added day making that end inclusive; the second is calendar
            // year N-1 and the third calendar year N-2. It is grouped by COSO_ID, so it yields at
            // most one row per facility.
            string strSQL = "";
            // cs_temp is spliced in as raw text, so its bind names become part of this statement.
            // The first branch of l_s_t keeps doses from p_tu_ngay through p_toi_ngay, where the
            // +1 takes in the whole last day. It keeps only rows with trang_thai_mui_tiem 2 from
            // vaccines with tcmr = 1. It emits one row per antigen 8 or 9 in the dose, putting the
            // antigen id in vacxin_id and its order in stt, so a dose holding both antigens yields
            // two rows.
            strSQL = @"WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap
                      (" + strSQL_COSO +
                        @" ),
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
                          THEN 1
                          ELSE 0
                        END ) SO_DOI_TUONG_TIEM_VNNB_3
                      FROM DOI_TUONG_2 d
                      JOIN cs_temp c
                      ON d.co_so_id               = c.COSO_ID
                      WHERE d.IS_ACTIVE           = 0
                      AND NVL(d.NGUNG_THEO_DOI,0) = 0
                      GROUP BY c.COSO_ID
                      ),
                l_s_t AS
                  ( 
                      select 
                        l.lich_su_tiem_id,
                        l.doi_tuong_id,
                        l.co_so_id,
                        kn.khang_nguyen_id vacxin_id,
                        cs.tencoso,
                        kn.stt   stt,
                        l.dt_co_so_id       dt_coso

                      from 
                        lich_su_tiem_2_full   l
                        JOIN vacxin_2       vx ON l.vacxin_id = vx.vacxin_id
                        JOIN lich_su_tiem_khang_nguyen_full kn on l.lich_su_tiem_id = kn.lich_su_tiem_id
                        JOIN cs_temp   cs ON l.co_so_id = cs.coso_id
                    Where
                        l.is_active = 0
                        AND vx.is_active = 0
                        AND vx.tcmr = 1
                        AND l.ngay_tiem >= to_date(:p_tu_ngay, 'dd/MM/yyyy')
                        AND l.ngay_tiem < to_date(:p_toi_ngay, 'DD/MM/RRRR') + 1
                        AND l.trang_thai_mui_tiem = 2
                        AND kn.khang_nguyen_id in (8, 9) ";
            // Birth-date filter. It must be appended under the same condition as the NGAYSINH_*
            // parameters added below, or the statement names a bind value that was never supplied.
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                strSQL += " AND l.NGAY_SINH >= TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND l.NGAY_SINH < TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') + 1 ";
            }
            // LOAI_BAO_CAO 1, 2 or 3 keeps that single HINH_THUC_TIEM_CHUNG, and any other value
            // keeps all three. The same chain is repeated for the second branch, and the two must
            // stay identical.
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                strSQL += " AND l.HINH_THUC_TIEM_CHUNG = 1";
            }
            else if (SearchParam.LOAI_BAO_CAO == 2)
            {
                strSQL += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
            }
            else if (SearchParam.LOAI_BAO_CAO == 3)
            {
                strSQL += " AND l.HINH_THUC_TIEM_CHUNG = 3 ";
            }
            else
            {
                strSQL += " AND (l.HINH_THUC_TIEM_CHUNG = 2  or l.HINH_THUC_TIEM_CHUNG = 1  or l.HINH_THUC_TIEM_CHUNG = 3) ";
            }
            // Second branch: fourth doses (thu_tu_mui_tiem 4) of vaccine 5, read without the
            // vacxin_2 or antigen tables, with vacxin_id fixed to 5. The first branch only yields
            // 8 and 9, so vacxin_id = 5 in data matches only these rows. UNION ALL keeps every row
            // of both branches, so each one is counted.
            strSQL += @"
                      union all
                      SELECT
                        l.lich_su_tiem_id,
                        l.doi_tuong_id,
                        l.co_so_id,
                        5 vacxin_id,
                        cs.tencoso,
                        l.thu_tu_mui_tiem stt,
                        l.dt_co_so_id dt_coso
                    FROM
                        lich_su_tiem_2_full              l
                        JOIN cs_temp                     cs ON l.co_so_id = cs.coso_id
                    WHERE
                        l.is_active = 0
                        AND l.ngay_tiem >= to_date(:p_tu_ngay, 'DD/MM/RRRR')
                        AND l.ngay_tiem < to_date(:p_toi_ngay, 'DD/MM/RRRR') + 1
                        AND l.trang_thai_mui_tiem = 2
                        AND l.vacxin_id = 5
                        AND l.thu_tu_mui_tiem = 4

                        ";
            // Same birth-date filter as the first branch, so both halves of l_s_t cover the same
            // children.
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                strSQL += " AND l.NGAY_SINH >= TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND l.NGAY_SINH < TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') + 1 ";
            }
            // Mirrors the chain of the first branch, here applied to the vaccine 5 rows.
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                strSQL += " AND l.HINH_THUC_TIEM_CHUNG = 1";
            }
            else if (SearchParam.LOAI_BAO_CAO == 2)
            {
                strSQL += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
            }
            else if (SearchParam.LOAI_BAO_CAO == 3)
            {
                strSQL += " AND l.HINH_THUC_TIEM_CHUNG = 3 ";
            }
            else
            {
                strSQL += " AND (l.HINH_THUC_TIEM_CHUNG = 2  or l.HINH_THUC_TIEM_CHUNG = 1 or l.HINH_THUC_TIEM_CHUNG = 3 ) ";
            }
            // Closes l_s_t and leaves a trailing comma, because each of the three branches below
            // appends the data CTE next.
            strSQL += @"  
                      
                ), ";
            // ty le dung tai CS
            if (SearchParam.LOAI_TY_LE == 1)
            {
                // LOAI_TY_LE 1 counts only rows where the giving facility co_so_id equals the
                // subject's facility dt_coso. MR_CS counts antigen 8 order 2. DPT4_CS counts every
                // vaccine 5 row, which are already fourth doses. VNNB1_CS to VNNB3_CS count
                // antigen 9 orders 1 to 3. Example: three antigen 9 order 2 rows at one facility,
                // two with matching dt_coso, give VNNB2_CS = 2.
                strSQL += @"
                 data as (
                        select l.co_so_id id, 
                               l.TENCOSO TEN_DIA_PHUONG, 

                            SUM(
                            CASE
                              WHEN l.vacxin_id  = 8 and l.stt = 2
                               AND l.co_so_id                    = l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) MR_CS,
                           
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 5
                              AND l.co_so_id                      = l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) DPT4_CS,
                      
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 9
                              AND l.stt               = 1
                               AND l.co_so_id                      = l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) VNNB1_CS,
                           
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 9
                              AND l.stt               = 2
                            AND l.co_so_id                      = l.dt_coso      
                              THEN 1
                              ELSE 0
                            END) VNNB2_CS,
                      
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 9
                              AND l.stt               = 3
                              AND l.co_so_id                      = l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) VNNB3_CS
                        from l_s_t l
                        group by l.co_so_id, l.TENCOSO )
            ";
            }
            // ty le dung tai CS nhưng khác đối tượng
            else if (SearchParam.LOAI_TY_LE == 2)
            {
                // LOAI_TY_LE 2 counts the opposite set: doses given to subjects of another
                // facility. A row with null dt_coso compares as unknown under both = and !=, so it
                // falls into neither mode 1 nor mode 2 and is counted only by the default mode.
                strSQL += @"
                 data as (
                        select l.co_so_id id, l.TENCOSO TEN_DIA_PHUONG, 
                        
                            SUM(
                            CASE
                              WHEN l.vacxin_id  = 8 and l.stt = 2
                               AND l.co_so_id                      != l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) MR_CS,
                           
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 5
                              AND l.co_so_id                      != l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) DPT4_CS,
                       
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 9
                              AND l.stt               = 1
                               AND l.co_so_id                      != l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) VNNB1_CS,
                           
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 9
                              AND l.stt               = 2
                            AND l.co_so_id                      != l.dt_coso      
                              THEN 1
                              ELSE 0
                            END) VNNB2_CS,
                      
                            SUM(
                            CASE
                              WHEN l.vacxin_id                    = 9
                              AND l.stt               = 3
                              AND l.co_so_id                      != l.dt_coso    
                              THEN 1
                              ELSE 0
                            END) VNNB3_CS
                        from l_s_t l
                        group by l.co_so_id, l.TENCOSO 
                       )
            ";
            }
            // ty le buoi tiem
            else
            {
                // Any other LOAI_TY_LE counts every row whatever its dt_coso, so for rows with
                // non-null dt_coso each total equals mode 1 plus mode 2.
                strSQL += @"
                data as (
                    select l.co_so_id id, 
                    l.TENCOSO TEN_DIA_PHUONG, 

                        SUM(
                        CASE
                          WHEN l.vacxin_id  = 8 and l.stt = 2           
                          THEN 1
                          ELSE 0
                        END) MR_CS,
                       
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 5                          
                          THEN 1
                          ELSE 0
                        END) DPT4_CS,
                  
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 9
                          AND l.stt               = 1                             
                          THEN 1
                          ELSE 0
                        END) VNNB1_CS,
                    
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 9
                          AND l.stt               = 2                            
                          THEN 1
                          ELSE 0
                        END) VNNB2_CS,
                  
                        SUM(
                        CASE
                          WHEN l.vacxin_id                    = 9
                          AND l.stt               = 3                          
                          THEN 1
                          ELSE 0
                        END) VNNB3_CS
                    from l_s_t l
                    group by l.co_so_id, l.TENCOSO 
                   
                    )
            ";
            }
            // The Oracle (+) outer joins keep every cs_temp row, and NVL turns missing counts into
            // 0. At CAP_ID 4 the row ID is the facility id. At other levels it is the area id, and
            // the outer GROUP BY adds up the facilities of one area. Example: at CAP_ID 2, two
            // facilities of one district with MR_CS 4 and 6 become one district row with MR_CS 10.
            strSQL += @" select    ID, 
                                TEN_DIA_PHUONG,
                                sum(SO_TRE_18_THANG) SO_TRE_18_THANG,
                                sum(MR_CS) MR_CS,
                                sum( DPT4_CS)  DPT4_CS, 
                                sum(SO_DOI_TUONG_TIEM_VNNB_1_2) SO_DOI_TUONG_TIEM_VNNB_1_2,
                                sum(VNNB1_CS) VNNB1_CS,
                                sum(VNNB2_CS) VNNB2_CS, 
                                sum(SO_DOI_TUONG_TIEM_VNNB_3) SO_DOI_TUONG_TIEM_VNNB_3,
                                sum(VNNB3_CS) VNNB3_CS
                                from (
                                SELECT " + (SearchParam.CAP_ID == 4 ? "c.COSO_ID" : "c.ID") + @" ID,
                                  c.TENCOSO TEN_DIA_PHUONG,
                                  NVL(dt_2.SO_TRE_18_THANG,0) SO_TRE_18_THANG,
                                  NVL(a.MR_CS,0) MR_CS,
                                  NVL(a.DPT4_CS,0) DPT4_CS,
                                  NVL(dt_2.SO_DOI_TUONG_TIEM_VNNB_1_2,0) SO_DOI_TUONG_TIEM_VNNB_1_2,
                                  NVL(a.VNNB1_CS,0) VNNB1_CS,
                                  NVL(a.VNNB2_CS,0) VNNB2_CS,
                                  NVL(dt_2.SO_DOI_TUONG_TIEM_VNNB_3,0) SO_DOI_TUONG_TIEM_VNNB_3,
                                  NVL(a.VNNB3_CS,0) VNNB3_CS
                                FROM data a,
                                  cs_temp c,
                                  dt_2
                                WHERE a.id(+)       = c.coso_id
                                AND dt_2.coso_id(+) = c.coso_id
                                ) GROUP BY  ID, TEN_DIA_PHUONG
                
                      ";
            // send parameter
            DynamicParameters dy = new DynamicParameters();
            // Every area parameter is added whatever CAP_ID is, though each cs_temp variant
            // references only some of them.
            dy.Add("P_XA_ID", SearchParam.XA_ID);
            dy.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            dy.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            // Feeds all six year expressions in dt_2.
            dy.Add("P_NAM", SearchParam.YEAR);
            dy.Add("P_TINH_ID", SearchParam.TINH_ID);
            dy.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            dy.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            // Bound only when the birth-date filter was appended to both branches above.
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                dy.Add("NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                dy.Add("NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);
            }
            var ds = new List<TCTEMau03TCMR>();

            try
            {
                // Runs the assembled text as a plain command with the parameters in dy.
                ds = this.Query<TCTEMau03TCMR>(strSQL, dy, null, true, null, CommandType.Text).ToList();
            }
            catch (Exception e)
            {
                // Only the inner exception is logged and nothing is rethrown, so the method
                // returns the empty list created above. Callers get the same result for a failed
                // query as for an area with no facilities.
                log.Error(e.InnerException);
            }

            return ds;
        }
    }
}
