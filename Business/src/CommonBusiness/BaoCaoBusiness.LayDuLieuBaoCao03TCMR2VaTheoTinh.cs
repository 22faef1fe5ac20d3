/*
 * Builds report rows on vaccination counts, each method sending one Oracle SQL statement and
 * returning its rows as a list. LayDuLieuBaoCao_03TCMR_TheoTinh counts per HUYEN of one TINH, and
 * LayDuLieuBaoCao_03TCMR_2 counts per COSO site; both bind DynamicParameters, map rows into
 * TCTEMau03TCMR through the inherited Query method, and append a summary row whose ID is
 * 9999999999. LayDuLieuBaoCao_01KN1TTCMR_TCDD instead concatenates SQL from the class's BuildQuery
 * helpers and runs it through context.Database.SqlQuery with OracleParameter objects. Date inputs
 * are text that the SQL parses with TO_DATE as day/month/year. The methods share no state beyond
 * the inherited context and query helper.
 */
using AutoMapper.QueryableExtensions;
using Dapper;
using Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Oracle.ManagedDataAccess.Client;
using Business.Business;
using AutoMapper;
namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {



        /// <summary>
        /// Returns one row for each district of province SearchParam.TinhId that has at least one
        /// matching injection, then one summary row. Group sizes come from temp1 and injection
        /// counts from temp2. These are inner-joined on district ID, so a district with births but
        /// no qualifying injection since January 1 of the from-date's year drops out of both the
        /// list and the summary. The end bound To_Date(toi) + 1 is exclusive, so injections on the
        /// to-date itself still count.
        /// </summary>
        public List<TCTEMau03TCMR> LayDuLieuBaoCao_03TCMR_TheoTinh(BaoCao.GetTcte03InputViewBO SearchParam)
        {
            // temp1 picks the birth cohort by comparing P_Nam with the year of the database clock.
            // With P_Nam = N and the clock in year N, SO_TRE_18_THANG sums births of N-1 and
            // SO_TRE_24_THANG births of N-2; in any other clock year these shift to N and N-1. The
            // LEFT JOIN keeps districts that have no birth rows, where every CASE falls to 0.
            // temp2 reads only active injections with status 2 from January 1 of the from-date's
            // year on. Each column is counted once for the requested range and once, suffixed _cd,
            // for the whole year-to-date span.
            string myQuery = @"
            
                
                 WITH temp1 AS
                  (SELECT h.TENHUYEN,
                    h.HUYEN_ID,
                   SUM(
                        CASE
                          WHEN extract (YEAR FROM sysdate) = :P_Nam and ns.NAM_SINH = :P_Nam - 1
                          THEN ns.SO_DOI_TUONG
                          WHEN extract (YEAR FROM sysdate) != :P_Nam and ns.NAM_SINH = :P_Nam
                          Then ns.SO_DOI_TUONG
                          ELSE 0
                    END) as SO_TRE_18_THANG,

                    SUM(
                        CASE
                          WHEN extract (YEAR FROM sysdate) = :P_Nam and ns.NAM_SINH = :P_Nam - 2
                          THEN ns.SO_DOI_TUONG
                          WHEN extract (YEAR FROM sysdate) != :P_Nam and ns.NAM_SINH = :P_Nam - 1
                          Then ns.SO_DOI_TUONG
                          ELSE 0
                    END) as SO_TRE_24_THANG

                  FROM HUYEN h
                  LEFT JOIN MVW_DOI_TUONG_SINH_THEO_NAM ns
                  ON h.HUYEN_ID   = ns.HUYEN_DANG_KY_ID
                  AND h.TINH_ID   = ns.TINH_DANG_KY_ID
                  WHERE h.TINH_ID = :P_TINH_ID
                  GROUP BY h.TENHUYEN,
                    h.HUYEN_ID
                  ),
                  temp2 AS
                  (SELECT l.huyen_id,
                    SUM(
                    CASE
                      WHEN ((l.vacxin_id     = 6
                      AND l.thu_tu_mui_tiem = 2)
                      OR (l.vacxin_id       = 10
                      AND l.thu_tu_mui_tiem = 1))
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') 
                      AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN 1
                      ELSE 0
                    END) soi2,
                    SUM(
                    CASE
                      WHEN l.vacxin_id = 5
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') 
                      AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN 1
                      ELSE 0
                    END) dpt4,
                    SUM(
                    CASE
                      WHEN l.vacxin_id      = 7
                      AND l.thu_tu_mui_tiem = 1
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') 
                      AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN 1
                      ELSE 0
                    END) vnnb1,
                    SUM(
                    CASE
                      WHEN l.vacxin_id      = 7
                      AND l.thu_tu_mui_tiem = 2
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') 
                      AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN 1
                      ELSE 0
                    END) vnnb2,
                    SUM(
                    CASE
                      WHEN l.vacxin_id      = 7
                      AND l.thu_tu_mui_tiem = 3
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') 
                      AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN 1
                      ELSE 0
                    END) vnnb3,
                    SUM(
                    CASE
                      WHEN l.vacxin_id = 9
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') 
                      AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN 1
                      ELSE 0
                    END) thuonghan,
                    SUM(
                    CASE
                      WHEN (l.vacxin_id     = 6
                      AND l.thu_tu_mui_tiem = 2)
                      OR (l.vacxin_id       = 10
                      AND l.thu_tu_mui_tiem = 1)
                      THEN 1
                      ELSE 0
                    END) soi2_cd,
                    SUM(
                    CASE
                      WHEN l.vacxin_id = 5
                      THEN 1
                      ELSE 0
                    END) dpt4_cd,
                    SUM(
                    CASE
                      WHEN l.vacxin_id      = 7
                      AND l.thu_tu_mui_tiem = 1
                      THEN 1
                      ELSE 0
                    END) vnnb1_cd,
                    SUM(
                    CASE
                      WHEN l.vacxin_id      = 7
                      AND l.thu_tu_mui_tiem = 2
                      THEN 1
                      ELSE 0
                    END) vnnb2_cd,
                    SUM(
                    CASE
                      WHEN l.vacxin_id      = 7
                      AND l.thu_tu_mui_tiem = 3
                      THEN 1
                      ELSE 0
                    END) vnnb3_cd,
                    SUM(
                    CASE
                      WHEN l.vacxin_id = 9
                      THEN 1
                      ELSE 0
                    END) thuonghan_cd
                  FROM BIG_LICH_SU_TIEM_2 l
                  WHERE l.tinh_id           = :P_TINH_ID
                  AND l.trang_thai_mui_tiem = 2
                  AND l.is_active           = 0
                  AND l.Ngay_tiem >= TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'), 'year') 
                  AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                  GROUP BY l.huyen_id
                  )
                SELECT temp1.HUYEN_ID AS ID,
                  temp1.TENHUYEN      AS TEN_DIA_PHUONG,
                  temp1.SO_TRE_18_THANG,
                  temp1.SO_TRE_24_THANG,
                  temp2.soi2 AS MR,
                  temp2.dpt4,
                  temp1.SO_TRE_18_THANG AS SO_DOI_TUONG_TIEM_VNNB_1_2,
                  temp2.vnnb1,
                  temp2.vnnb2,
                  temp1.SO_TRE_24_THANG AS SO_DOI_TUONG_TIEM_VNNB_3,
                  temp2.VNNB3,
                  temp1.SO_TRE_24_THANG AS SO_DOI_TUONG_TIEM_THUONG_HAN,
                  temp2.thuonghan
                FROM temp1
                JOIN temp2
                ON temp1.huyen_id = temp2.huyen_id

                UNION ALL
                SELECT 
                  9999999999 as ID,
                  NULL                             AS TEN_DIA_PHUONG,
                  0 as SO_TRE_18_THANG,
                  0 as SO_TRE_24_THANG,
                  SUM(temp2.soi2_cd) AS MR,
                  SUM(temp2.dpt4_cd) as DPT4,
                  0 as SO_DOI_TUONG_TIEM_VNNB_1_2,
                  SUM(temp2.vnnb1_cd) as VNNB1,
                  SUM(temp2.vnnb2_cd) as VNNB2,
                  0 AS SO_DOI_TUONG_TIEM_VNNB_3,
                  SUM(temp2.vnnb3_cd) as VNNB3,
                  0 AS SO_DOI_TUONG_TIEM_THUONG_HAN,
                  SUM(temp2.thuonghan_cd) as thuonghan
                FROM temp1
                JOIN temp2
                ON temp1.huyen_id = temp2.huyen_id

            ";
            // The summary half of the UNION ALL aggregates without GROUP BY, so it always yields
            // exactly one row, with NULL counts when the join is empty. Its group sizes are fixed
            // at 0, and its counts come from the _cd columns, so they span January 1 of the
            // from-date's year through the to-date rather than the requested range. 'RRRR' takes
            // four-digit years as written.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_TU_NGAY", SearchParam.TuNgay);
            parameters.Add("P_TOI_NGAY", SearchParam.ToiNgay);
            parameters.Add("P_NAM", SearchParam.Year);
            parameters.Add("P_TINH_ID", SearchParam.TinhId);
            // Because of the summary row, the list holds at least one element.
            List<TCTEMau03TCMR> result = Query<TCTEMau03TCMR>(myQuery, parameters).ToList();

            if (result != null)
            {
                return result;
            }
            return new List<TCTEMau03TCMR>();

        }

        /// <summary>
        /// Returns one row per site chosen by SearchParam, plus a totals row, pairing group sizes
        /// from DOI_TUONG_2 with injection counts from LICH_SU_TIEM_2. Plain columns such as MR or
        /// VNNB1 count injections received by subjects registered at the site, wherever they were
        /// given. The _CS columns count injections given at the site, to its own subjects or to
        /// those registered elsewhere. Example: a site whose subjects got 3 qualifying doses there
        /// and 1 at another site, and which gave 2 doses to outside subjects, shows MR = 4 and
        /// MR_CS = 5.
        /// </summary>
        public List<TCTEMau03TCMR> LayDuLieuBaoCao_03TCMR_2(BaoCao.GetTcte03InputViewBO SearchParam)
        {
            // queryGocCS becomes the site list inside cs_temp. A positive CoSoId selects one site
            // and takes priority over CapId.
            string queryGocCS = "";
            if(SearchParam.CoSoId > 0)
            {
                // Selects the active site whose COSO_ID equals the CoSoId value. XA_ID is returned as
                // ID, and that is the key the result rows carry.
                queryGocCS = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.COSO_ID = :P_COSO_ID";
            } 
            else if(SearchParam.CapId == 3)
            {
                // For CapId 3, the list holds every active site of the given district and province
                // with PHANLOAI 0 and HINHTHUC 4.
                queryGocCS = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND HUYEN_ID    = :P_HUYEN_ID
                              AND TINH_ID = :P_TINH_ID
                              AND PHANLOAI    = 0
                              AND HINHTHUC = 4
                                                ";
            }
            // cs_temp appends a pseudo site whose COSO_ID and ID are both 9999999999, and the
            // outer joins attach the totals to that row. dt_temp counts active subjects per site
            // born in P_NAM - 1 (te18) and P_NAM - 2 (te24). Unlike the province query, it makes
            // no shift for the current year.
            string myQuery = "";
            // data_temp has two UNION ALL branches, each grouped by site and calendar day. The
            // first joins injections to subjects registered at the site; it fills the plain
            // columns, and fills the _CS ones only when the injection's site equals the subject's
            // site. The second takes injections given at the site to subjects registered at
            // another site and fills only the _CS columns, leaving the plain ones 0. Both read
            // from January 1 of the from-date's year through the whole to-date, since the end
            // bound adds one day.
            myQuery = @"WITH cs_temp AS 
                          ("+queryGocCS+@"
                        UNION ALL
                          SELECT 9999999999, NULL, 9999999999 FROM dual
                          ),
                        dt_temp AS
                          (SELECT c.COSO_ID,
                            SUM(
                            CASE
                              WHEN extract(YEAR FROM d.ngay_sinh) = :p_nam - 1
                              THEN 1
                              ELSE 0
                            END) te18,
                            SUM(
                            CASE
                              WHEN extract(YEAR FROM d.ngay_sinh) = :p_nam - 2
                              THEN 1
                              ELSE 0
                            END) te24
                          FROM DOI_TUONG_2 d,
                            cs_temp c
                          WHERE d.co_so_id = c.COSO_ID
                          AND d.IS_ACTIVE  = 0
                          GROUP BY c.COSO_ID
                          ),
                          data_temp AS
                          (
                          -- Dia ban quan ly
                          SELECT c.coso_id,
                            TRUNC(l.ngay_tiem) ngay_tiem,
                            SUM(
                            CASE
                              WHEN (l.vacxin_id     = 6
                              AND l.thu_tu_mui_tiem = 2)
                              OR (l.vacxin_id       = 10
                              AND l.thu_tu_mui_tiem = 1)
                              THEN 1
                              ELSE 0
                            END) soi2,
                            SUM(
                            CASE
                              WHEN ((l.vacxin_id     = 6
                              AND l.thu_tu_mui_tiem = 2)
                              OR (l.vacxin_id       = 10
                              AND l.thu_tu_mui_tiem = 1))
                              AND l.co_so_id        = d.co_so_id
                              THEN 1
                              ELSE 0
                            END) soi2_CS,
                            SUM(
                            CASE
                              WHEN l.vacxin_id = 5
                                --AND l.thu_tu_mui_tiem = 4
                              THEN 1
                              ELSE 0
                            END) dpt4,
                            SUM(
                            CASE
                              WHEN l.vacxin_id = 5
                                --AND l.thu_tu_mui_tiem = 4
                              AND l.co_so_id = d.co_so_id
                              THEN 1
                              ELSE 0
                            END) dpt4_CS,
                            SUM(
                            CASE
                              WHEN l.vacxin_id      = 7
                              AND l.thu_tu_mui_tiem = 1
                              THEN 1
                              ELSE 0
                            END) vnnb1,
                            SUM(
                            CASE
                              WHEN l.vacxin_id      = 7
                              AND l.thu_tu_mui_tiem = 1
                              AND l.co_so_id        = d.co_so_id
                              THEN 1
                              ELSE 0
                            END) vnnb1_CS,
                            SUM(
                            CASE
                              WHEN l.vacxin_id      = 7
                              AND l.thu_tu_mui_tiem = 2
                              THEN 1
                              ELSE 0
                            END) vnnb2,
                            SUM(
                            CASE
                              WHEN l.vacxin_id      = 7
                              AND l.thu_tu_mui_tiem = 2
                              AND l.co_so_id        = d.co_so_id
                              THEN 1
                              ELSE 0
                            END) vnnb2_CS,
                            SUM(
                            CASE
                              WHEN l.vacxin_id      = 7
                              AND l.thu_tu_mui_tiem = 3
                              THEN 1
                              ELSE 0
                            END) vnnb3,
                            SUM(
                            CASE
                              WHEN l.vacxin_id      = 7
                              AND l.thu_tu_mui_tiem = 3
                              AND l.co_so_id        = d.co_so_id
                              THEN 1
                              ELSE 0
                            END) vnnb3_CS,
                            SUM(
                            CASE
                              WHEN l.vacxin_id = 9
                              THEN 1
                              ELSE 0
                            END) thuonghan,
                            SUM(
                            CASE
                              WHEN l.vacxin_id = 9
                              AND l.co_so_id   = d.co_so_id
                              THEN 1
                              ELSE 0
                            END) thuonghan_CS
                          FROM LICH_SU_TIEM_2 l,
                            DOI_TUONG_2 d,
                            cs_temp c
                          WHERE l.doi_tuong_id      = d.doi_tuong_2_id
                          AND d.co_so_id            = c.COSO_ID
                          AND l.is_active           = 0
                          AND l.trang_thai_mui_tiem = 2
                          AND d.is_active           = 0
                          AND l.ngay_tiem          >= TRUNC(to_date(:p_Tu_Ngay,'dd/mm/rrrr'),'year')
                          AND l.ngay_tiem           < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                          GROUP BY c.coso_id,
                            TRUNC(l.ngay_tiem)
                          UNION ALL
                          -- Doi tuong cho khac den co so tiem
                          SELECT c.coso_id,
                            TRUNC(l.ngay_tiem) ngay_tiem,
                            0 soi2,
                            SUM(
                            CASE
                              WHEN (l.vacxin_id     = 6
                              AND l.thu_tu_mui_tiem = 2)
                              OR (l.vacxin_id       = 10
                              AND l.thu_tu_mui_tiem = 1)
                              THEN 1
                              ELSE 0
                            END) soi2_CS,
                            0 dpt4,
                            SUM(
                            CASE
                              WHEN l.vacxin_id = 5
                                --AND l.thu_tu_mui_tiem = 4
                              THEN 1
                              ELSE 0
                            END) dpt4_CS,
                            0 vnnb1,
                            SUM(
                            CASE
                              WHEN l.vacxin_id      = 7
                              AND l.thu_tu_mui_tiem = 1
                              THEN 1
                              ELSE 0
                            END) vnnb1_CS,
                            0 vnnb2,
                            SUM(
                            CASE
                              WHEN l.vacxin_id      = 7
                              AND l.thu_tu_mui_tiem = 2
                              THEN 1
                              ELSE 0
                            END) vnnb2_CS,
                            0 vnnb3,
                            SUM(
                            CASE
                              WHEN l.vacxin_id      = 7
                              AND l.thu_tu_mui_tiem = 3
                              THEN 1
                              ELSE 0
                            END) vnnb3_CS,
                            0 thuonghan,
                            SUM(
                            CASE
                              WHEN l.vacxin_id = 9
                              THEN 1
                              ELSE 0
                            END) thuonghan_CS
                          FROM LICH_SU_TIEM_2 l,
                            cs_temp c,
                            DOI_TUONG_2 d
                          WHERE l.co_so_id          = c.COSO_ID
                          AND l.doi_tuong_id        = d.doi_tuong_2_id
                          AND l.co_so_id           != d.co_so_id
                          AND l.is_active           = 0
                          AND l.trang_thai_mui_tiem = 2
                          AND d.is_active           = 0
                          AND l.ngay_tiem          >= TRUNC(to_date(:p_Tu_Ngay,'dd/mm/rrrr'),'year')
                          AND l.ngay_tiem           < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                          GROUP BY c.coso_id,
                            TRUNC(l.ngay_tiem)
                          )
                        SELECT c.id,
                          c.TENCOSO TEN_DIA_PHUONG,
                          NVL(SUM(dt_temp.Te18),0) SO_TRE_18_THANG,
                          NVL(SUM(soi2),0) MR,
                          NVL(SUM(soi2_CS),0) MR_CS,
                          NVL(SUM(dpt4),0) DPT4,
                          NVL(SUM(dpt4_CS),0) DPT4_CS,
                          NVL(SUM(dt_temp.Te18),0) SO_DOI_TUONG_TIEM_VNNB_1_2,
                          NVL(SUM(vnnb1),0) VNNB1,
                          NVL(SUM(vnnb1_CS),0) VNNB1_CS,
                          NVL(SUM(vnnb2),0) VNNB2,
                          NVL(SUM(vnnb2_CS),0) VNNB2_CS,
                          NVL(SUM(dt_temp.te24),0) SO_DOI_TUONG_TIEM_VNNB_3,
                          NVL(SUM(vnnb3),0) VNNB3,
                          NVL(SUM(vnnb3_CS),0) VNNB3_CS,
                          NVL(SUM(dt_temp.te24),0) SO_DOI_TUONG_TIEM_THUONG_HAN,
                          NVL(SUM(thuonghan),0) THUONGHAN,
                          NVL(SUM(thuonghan_CS),0) THUONGHAN_CS
                        FROM
                          (SELECT coso_id,
                            SUM(soi2) soi2,
                            SUM(soi2_CS) soi2_CS,
                            SUM(dpt4) dpt4,
                            SUM(dpt4_CS) dpt4_CS,
                            SUM(vnnb1) vnnb1,
                            SUM(vnnb1_CS) vnnb1_CS,
                            SUM(vnnb2) vnnb2,
                            SUM(vnnb2_CS) vnnb2_CS,
                            SUM(vnnb3) vnnb3,
                            SUM(vnnb3_CS) vnnb3_CS,
                            SUM(thuonghan) thuonghan,
                            SUM(thuonghan_CS) thuonghan_CS
                          FROM data_temp
                          WHERE ngay_tiem >= to_date(:p_Tu_Ngay,'dd/mm/rrrr') AND ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                          GROUP BY coso_id
                          UNION ALL
                          SELECT 9999999999 coso_id,
                            SUM(soi2) soi2,
                            SUM(soi2_CS) soi2_CS,
                            SUM(dpt4) dpt4,
                            SUM(dpt4_CS) dpt4_CS,
                            SUM(vnnb1) vnnb1,
                            SUM(vnnb1_CS) vnnb1_CS,
                            SUM(vnnb2) vnnb2,
                            SUM(vnnb2_CS) vnnb2_CS,
                            SUM(vnnb3) vnnb3,
                            SUM(vnnb3_CS) vnnb3_CS,
                            SUM(thuonghan) thuonghan,
                            SUM(thuonghan_CS) thuonghan_CS
                          FROM data_temp
                          ) dt,
                          cs_temp c,
                          dt_temp
                        WHERE dt.coso_id(+)    = c.coso_id
                        AND dt_temp.coso_id(+) = c.coso_id
                        GROUP BY c.id,
                          c.TENCOSO
                        ORDER BY 1
                          ";
            // In the outer query, per-site rows keep only days from the from-date on. The
            // 9999999999 row sums data_temp with no lower date filter, so its counts run from
            // January 1 of the from-date's year across all listed sites. Every cs_temp row
            // survives the (+) outer joins, and NVL turns a site with no subjects or injections
            // into zeros. Rows are grouped by ID and site name and sorted by ID.
            DynamicParameters parameters = new DynamicParameters();
            // P_COSO_ID, P_HUYEN_ID and P_TINH_ID feed whichever site-list branch was chosen.
            // P_NAM sets the birth years in dt_temp, and the two dates bound data_temp.
            parameters.Add("P_COSO_ID", SearchParam.CoSoId);
            parameters.Add("P_TU_NGAY", SearchParam.TuNgay);
            parameters.Add("P_TOI_NGAY", SearchParam.ToiNgay);
            parameters.Add("P_NAM", SearchParam.Year);
            parameters.Add("P_TINH_ID", SearchParam.TinhId);
            parameters.Add("P_HUYEN_ID", SearchParam.HuyenId);
            parameters.Add("P_XA_ID", SearchParam.XaId);
            // Since the pseudo site always passes through the outer joins and the grouping, the
            // list holds at least the totals row whenever the statement runs.
            List<TCTEMau03TCMR> result = Query<TCTEMau03TCMR>(myQuery, parameters).ToList();

            if (result != null)
            {
                return result;
            }
            return new List<TCTEMau03TCMR>();

        }

        /// <summary>
        /// Counts, per location, subjects with tiem_chung_day_du = 1 whose NGAY_TIEM_CHUNG_DAY_DU
        /// falls in the range, and returns 0 where nothing matches. The text is assembled in order:
        /// a table of all locations, then a LEFT JOIN to a grouped count over DOI_TUONG_2, joined
        /// on LocationId. The location columns, FROM joins, WHERE tail, GROUP BY and ORDER BY all
        /// come from BuildQuery helpers that read SearchParam.
        /// </summary>
        public List<TCTETCDD> LayDuLieuBaoCao_01KN1TTCMR_TCDD(BaoCaoSearchBO SearchParam)
        {

            // NVL2 returns the count when DATA2 matched and 0 otherwise, so every location from
            // the left side carries a number.
            String sSQL = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, NVL2(DATA2.SO_TCDD,DATA2.SO_TCDD,0) AS SO_TCDD,NVL2(DATA2.SO_TIEM_DU_8MUI,DATA2.SO_TIEM_DU_8MUI,0) AS SO_TIEM_DU_8MUI ";
            sSQL += "FROM (SELECT ";
            // The AllLocation derived table must expose TEN_DIA_PHUONG and LocationId, which the
            // outer select and the ON clause read.
            sSQL += this.BuildQueryAllLocations(SearchParam);
            sSQL += ") AllLocation ";

            // The grouped side must also yield LocationId from its select-list fragment. The COUNT
            // columns follow that fragment directly, so it has to end with a comma.
            sSQL += " LEFT JOIN (SELECT ";
            sSQL += this.BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // SO_TCDD and SO_TIEM_DU_8MUI are the same COUNT over the same rows, so the two result
            // columns are always equal.
            sSQL += " COUNT(c.doi_tuong_2_id) as so_tcdd,"
                        + "COUNT(c.doi_tuong_2_id) AS so_tiem_du_8mui "; 
            sSQL += " FROM DOI_TUONG_2 c ";
            // The alias l used in the filter below is not declared in the text built so far, so
            // this FROM fragment must introduce it alongside c.
            sSQL += this.BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // A subject counts when it and the joined l row are active, its completion date is set
            // and, taken as a whole day, lies between TU_NGAY and TOI_NGAY inclusive, it was born
            // in year P_NAM - 1 or later and no later than TOI_NGAY, NGUNG_THEO_DOI is 0 or null,
            // and tiem_chung_day_du is 1. Example: with P_NAM = N, a child born in N-2 is excluded
            // whatever its completion date.
            sSQL += " WHERE l.IS_ACTIVE="+ "0"
                    +"  AND c.IS_ACTIVE="+"0"
                    + "  AND c.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL"
                    +  " AND (TRUNC(c.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) "
                    +" and EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1 "
                    +" AND TRUNC(c.NGAY_SINH) <= TO_DATE(:TOI_NGAY_2,'DD/MM/YYYY')"
                    + " AND NVL(c.NGUNG_THEO_DOI,0) = 0"
                    + " AND c.tiem_chung_day_du = 1" +
                    "  AND c.XA_DANG_KY_ID= ";

            // The WHERE text ends with "c.XA_DANG_KY_ID= ", so this fragment has to begin with the
            // value it is compared to.
            sSQL += this.BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            // The GROUP BY keyword is followed directly by the helper's text, and the ORDER BY
            // fragment is appended right after it with no separator, so each fragment must carry
            // its own spacing.
            sSQL += "GROUP BY ";
            sSQL += this.BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sSQL += this.BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // The LEFT JOIN on LocationId keeps locations that have no counts; their DATA2 columns
            // are null and become 0 in the outer select.
            sSQL += ") DATA2 "
                    +" ON DATA2.LocationId=AllLocation.LocationId ";

            // The to-date and the parent ID are each bound under two names with equal values, so
            // each placeholder occurrence in the text gets its own parameter.
            List<OracleParameter> prms = new List<OracleParameter>();

            // When CAP_ID is 0 or less, no parent value is bound. In that case the location
            // fragments must contain no PARENTID or PARENTID2 placeholder.
            if (SearchParam.CAP_ID > 0)
            {
                prms.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            prms.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            prms.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            prms.Add(new OracleParameter("P_NAM", SearchParam.YEAR));
            // TOI_NGAY_2 binds the same text as TOI_NGAY and serves as the upper limit on birth
            // date.
            prms.Add(new OracleParameter("TOI_NGAY_2", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
            {
                prms.Add(new OracleParameter("PARENTID2", BuildQueryGetParentId(SearchParam)));
            }
            // Parameters go through Entity Framework as OracleParameter objects. The name keys
            // here must match the :TU_NGAY, :TOI_NGAY, :P_NAM and :TOI_NGAY_2 placeholders above.
            return context.Database.SqlQuery<TCTETCDD>(sSQL, prms.ToArray()).ToList();
        }

    }
}
