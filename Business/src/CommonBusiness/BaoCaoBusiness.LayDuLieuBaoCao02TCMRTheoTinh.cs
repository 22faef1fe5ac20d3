/*
 * Builds the 02TCMR report rows for one province, one row per district plus one summary row, from
 * a single SQL statement run through Query. The C# side only binds four search values and returns
 * the rows. The SQL first computes per-district counts in common table expressions over HUYEN and
 * several MVW_ views, then counts vaccination records from BIG_LICH_SU_TIEM_2 per district, and
 * joins both on HUYEN_ID. Most figures are computed twice: once for the from/to date window, and
 * once (the _CD columns) from the start of the from-date's year to the to-date. District rows show
 * the window figures, and the summary row sums the _CD ones.
 */
using Business.Business;
using Business.CommonBusiness.BaoCao;
using Dapper;
using System.Collections.Generic;
using System.Linq;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns the report rows for SearchParam.TinhId. TuNgay and ToiNgay are parsed inside the
        /// SQL with To_Date and the DD/MM/RRRR mask, so they have to reach the database as
        /// day/month/year text; a value in another format can fail to parse or be read as a
        /// different day. Year only affects the SO_TRE_DUOI_1_TUOI count. The UNION ALL has no
        /// ORDER BY, so the summary row is recognised by its null TEN_DIA_PHUONG, not by its
        /// position in the list.
        /// </summary>
        public List<TCTEMau02TCMR> LayDuLieuBaoCao_02TCMR_TheoTinh(GetTcte02InputViewBO SearchParam)
        {
            // Each per-district expression (temp1, temp2, temptcdd_ng, temp3, temppu) starts from
            // HUYEN and LEFT JOINs its source with the date limits in the ON clause rather than in
            // WHERE, so a district with no matching rows still keeps a row. For such a district, a
            // SUM over CASE ... ELSE 0 gives 0, while a plain SUM of the joined column gives NULL.
            // temp3 dates its counts by NGAY_SINH, and the others use their own date columns.
            // Every window ends at To_Date(:p_Toi_Ngay) + 1 with a strict less-than, so the whole
            // to-date day counts even for values that carry a time of day.
            string sqlQuery = $@"
            
                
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
                    END) SO_TRE_DUOI_1_TUOI
                  FROM HUYEN h
                  LEFT JOIN MVW_DOI_TUONG_SINH_THEO_NAM ns
                  ON h.HUYEN_ID   = ns.HUYEN_DANG_KY_ID
                  AND h.TINH_ID   = ns.TINH_DANG_KY_ID
                  AND (ns.NAM_SINH = :P_Nam or ns.NAM_SINH = :P_Nam - 1)
                  WHERE h.TINH_ID = :P_TINH_ID
                  GROUP BY h.TENHUYEN,
                    h.HUYEN_ID
                  ),
                  temp2 AS
                  (SELECT h.TENHUYEN,
                    h.HUYEN_ID,
                    SUM(case when tcdd.NGAY_TIEM_CHUNG_DAY_DU >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND tcdd.NGAY_TIEM_CHUNG_DAY_DU < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                    then tcdd.TIEM_CHUNG_DAY_DU else 0 end) as SO_TCDD,
                    SUM(tcdd.TIEM_CHUNG_DAY_DU) AS SO_TCDD_CD
                  FROM HUYEN h
                  LEFT JOIN MVW_DOI_TUONG_TCDD_DUOI_1T tcdd
                  ON h.HUYEN_ID = tcdd.HUYEN_DANG_KY_ID
                  AND h.TINH_ID = tcdd.TINH_DANG_KY_ID

                  AND tcdd.NGAY_TIEM_CHUNG_DAY_DU >= TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND tcdd.NGAY_TIEM_CHUNG_DAY_DU <  To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                  WHERE h.TINH_ID = :P_TINH_ID
                  GROUP BY h.TENHUYEN,
                    h.HUYEN_ID
                  ),

            temptcdd_ng AS
                  (SELECT h.TENHUYEN,
                    h.HUYEN_ID,
                    SUM(case when tcdd.NGAY_TIEM_CHUNG_DAY_DU >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND tcdd.NGAY_TIEM_CHUNG_DAY_DU < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                    then tcdd.TIEM_CHUNG_DAY_DU else 0 end) as SO_TCDD,
                    SUM(tcdd.TIEM_CHUNG_DAY_DU) AS SO_TCDD_CD
                  FROM HUYEN h
                  LEFT JOIN MVW_DOI_TUONG_TCDD tcdd
                  ON h.HUYEN_ID = tcdd.HUYEN_DANG_KY_ID
                  AND h.TINH_ID = tcdd.TINH_DANG_KY_ID

                  AND tcdd.NGAY_TIEM_CHUNG_DAY_DU >= TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND tcdd.NGAY_TIEM_CHUNG_DAY_DU < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                  WHERE h.TINH_ID = :P_TINH_ID
                  GROUP BY h.TENHUYEN,
                    h.HUYEN_ID
                  ),

                  temp3 AS
                  (SELECT h.TENHUYEN,
                    h.HUYEN_ID,
                    SUM(case when uv.NGAY_SINH >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND uv.NGAY_SINH < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                    then uv.BV_UVSS else 0 end) as SO_TRE_DUOC_BAO_VE_UVSS,
                    SUM(uv.BV_UVSS) AS SO_TRE_DUOC_BAO_VE_UVSS_CD
                  FROM HUYEN h
                  LEFT JOIN MVW_DOI_TUONG_BVUVSS uv
                  ON h.HUYEN_ID = uv.HUYEN_DANG_KY_ID
                  AND h.TINH_ID = uv.TINH_DANG_KY_ID
                  AND uv.NGAY_SINH >= TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND uv.NGAY_SINH < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                  WHERE h.TINH_ID = :P_TINH_ID
                  GROUP BY h.TENHUYEN,
                    h.HUYEN_ID
                  ),
                  
                  temppu as (
                  SELECT h.TENHUYEN,
                    h.HUYEN_ID,
                    SUM(CASE when phan_ung_id in (5,6,7)
                    and (pu.NGAY_PHAN_UNG >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND pu.NGAY_PHAN_UNG < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1)
                    then 1 else 0 end ) as PU_NHE,
                    SUM(CASE when phan_ung_id in (5,6,7)
                    and (pu.NGAY_PHAN_UNG >= TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND pu.NGAY_PHAN_UNG < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1)
                    then 1 else 0 end ) as PU_NHE_CD,
                    
                    SUM(CASE when phan_ung_id in (8,9,10,11,12,13,14)
                    and (pu.NGAY_PHAN_UNG >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND pu.NGAY_PHAN_UNG < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1)
                    then 1 else 0 end ) as PU_NANG,
                    SUM(CASE when phan_ung_id in (8,9,10,11,12,13,14)
                    and (pu.NGAY_PHAN_UNG >= TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND pu.NGAY_PHAN_UNG < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1)
                    then 1 else 0 end ) as PU_NANG_CD
                    
                  FROM HUYEN h
                  LEFT JOIN MVW_PHAN_UNG_SAU_TIEM pu
                  ON h.HUYEN_ID = pu.HUYEN_ID
                  AND h.TINH_ID = pu.TINH_ID
                  AND pu.NGAY_TIEM >= TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND pu.NGAY_TIEM < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                  WHERE h.TINH_ID = :P_TINH_ID
                  GROUP BY h.TENHUYEN,
                    h.HUYEN_ID
                  ),
                  
                  
                  temp4 AS
                  (SELECT temp1.TENHUYEN,
                    temp1.HUYEN_ID,
                    temp1.SO_TRE_DUOI_1_TUOI,
                    temp2.SO_TCDD,
                    temp2.SO_TCDD_CD,
                    temp3.SO_TRE_DUOC_BAO_VE_UVSS,
                    temp3.SO_TRE_DUOC_BAO_VE_UVSS_CD,
                    temppu.PU_NHE,
                    temppu.PU_NHE_CD,
                    temppu.PU_NANG,
                    temppu.PU_NANG_CD,

                    temptcdd_ng.SO_TCDD tcdd_ng,
                    temptcdd_ng.SO_TCDD_CD tcdd_ng_cd
                    
                  FROM temp1
                  JOIN temp2
                  ON temp1.HUYEN_ID = temp2.HUYEN_ID
                  JOIN temp3
                  ON temp1.HUYEN_ID = temp3.HUYEN_ID
                  JOIN temppu
                  ON temp1.HUYEN_ID = temppu.HUYEN_ID
                  JOIN temptcdd_ng
                  ON temp1.HUYEN_ID = temptcdd_ng.HUYEN_ID
                  ),
  
                  temp5 AS
                  (SELECT 
                  l.huyen_id,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 2
                      AND l.thu_tu_mui_tiem = 1
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) bcg,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id = 1
                      AND l.VGBSS_24H  = 0
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) vgb24,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id = 1
                      AND l.VGBSS_24H  = 1
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) vgbs24,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 3
                      AND l.thu_tu_mui_tiem = 1
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q1,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 3
                      AND l.thu_tu_mui_tiem = 2
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q2,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 3
                      AND l.thu_tu_mui_tiem = 3
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q3,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 4
                      AND l.thu_tu_mui_tiem = 1
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )BL1,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 4
                      AND l.thu_tu_mui_tiem = 2
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) BL2,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 4
                      AND l.thu_tu_mui_tiem = 3
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )BL3,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 52
                      AND l.thu_tu_mui_tiem = 1
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )ipv,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 6
                      AND l.thu_tu_mui_tiem = 1
                      AND l.Ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )soi,
    
                     COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 2
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) bcg_cd,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id = 1
                      AND l.VGBSS_24H  = 0
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) vgb24_cd,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id = 1
                      AND l.VGBSS_24H  = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) vgbs24_cd,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 3
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q1_cd,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 3
                      AND l.thu_tu_mui_tiem = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q2_cd,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 3
                      AND l.thu_tu_mui_tiem = 3
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q3_cd,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 4
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )BL1_cd,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 4
                      AND l.thu_tu_mui_tiem = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) BL2_cd,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 4
                      AND l.thu_tu_mui_tiem = 3
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )BL3_cd,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 52
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )ipv_cd,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 6
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )soi_cd
                  FROM BIG_LICH_SU_TIEM_2 l
                  WHERE l.tinh_id           = :P_TINH_ID
                  AND l.trang_thai_mui_tiem = 2
                  AND l.is_active           = 0
                  AND l.Ngay_tiem >= TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'), 'year') AND l.Ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                  GROUP BY l.huyen_id
                  )
  
                SELECT temp4.TENHUYEN AS TEN_DIA_PHUONG,
                  temp4.SO_TRE_DUOI_1_TUOI,
                  temp5.BCG,
                  temp5.vgb24  AS VGBSS_TRUOC_24,
                  temp5.vgbs24 AS VGBSS_SAU_24,
                  temp5.Q1     AS DPT1,
                  temp5.Q2     AS DPT2,
                  temp5.Q3     AS DPT3,
                  temp5.BL1    AS OPV1,
                  temp5.BL2    AS OPV2,
                  temp5.BL3    AS OPV3,
                  temp5.ipv    AS IPV,
                  temp5.soi SOI1,
                  temp4.SO_TCDD,
                  temp4.SO_TRE_DUOC_BAO_VE_UVSS,
                  temp4.PU_NHE,
                  temp4.PU_NANG,
                  temp4.tcdd_ng  SO_TIEM_DU_8MUI
                FROM temp4
                JOIN temp5
                ON temp4.huyen_id = temp5.huyen_id 

                UNION ALL

                SELECT 
                  null AS TEN_DIA_PHUONG,
                  0 as SO_TRE_DUOI_1_TUOI,
                  SUM(temp5.BCG_cd) as BCG,
                  SUM(temp5.vgb24_cd)  AS VGBSS_TRUOC_24,
                  SUM(temp5.vgbs24_cd) AS VGBSS_SAU_24,
                  SUM(temp5.Q1_cd)     AS DPT1,
                  SUM(temp5.Q2_cd)     AS DPT2,
                  SUM(temp5.Q3_cd)     AS DPT3,
                  SUM(temp5.BL1_cd)    AS OPV1,
                  SUM(temp5.BL2_cd)    AS OPV2,
                  SUM(temp5.BL3_cd)    AS OPV3,
                  SUM(temp5.ipv_cd)    AS IPV,
                  SUM(temp5.soi_cd)    as SOI1,
                  SUM(temp4.SO_TCDD_cd) as SO_TCDD,
                  SUM(temp4.SO_TRE_DUOC_BAO_VE_UVSS_CD) as SO_TRE_DUOC_BAO_VE_UVSS,
                  SUM(temp4.PU_NHE_CD) as PU_NHE,
                  SUM(temp4.PU_NANG_CD) as PU_NANG,
                  SUM(temp4.tcdd_ng_cd) as SO_TIEM_DU_8MUI
                FROM temp4
                JOIN temp5
                ON temp4.huyen_id = temp5.huyen_id 

            ";
            // One bound value serves every occurrence of its marker in the SQL text. For example,
            // the from-date drives both the window start and, through TRUNC(...,'year'), the start
            // of the year-to-date span.
            var parameters = new DynamicParameters();
            // TuNgay sets two starts. Window counts need the date on or after it, while
            // year-to-date counts and the join conditions use TRUNC of it to the year, so a
            // from-date in March still gives _CD figures counted from January of that year. temppu
            // uses both: its join keeps injections whose NGAY_TIEM falls in the year-to-date span.
            // PU_NHE and PU_NANG then count those rows by NGAY_PHAN_UNG, with phan_ung_id 5–7
            // feeding PU_NHE and 8–14 feeding PU_NANG, each matching row adding 1.
            parameters.Add("P_TU_NGAY", SearchParam.TuNgay);
            // ToiNgay ends both spans. For example, a from-date on the 1st and a to-date on the
            // 31st of one month gives window counts for that month, and _CD counts from the start
            // of the year through the 31st. If the to-date is earlier than the from-date but in
            // the same year, the window is empty and the district rows show zeros. The _CD counts
            // still cover the start of the year up to the to-date.
            parameters.Add("P_TOI_NGAY", SearchParam.ToiNgay);
            // Year only decides which births count toward SO_TRE_DUOI_1_TUOI in temp1, and the
            // choice also depends on the database clock (sysdate). If Year equals the current
            // year, rows with NAM_SINH = Year - 1 are summed; otherwise rows with NAM_SINH = Year
            // are summed. So a Year of N run during year N counts NAM_SINH N - 1, while the same
            // Year run in a later year counts NAM_SINH N. The summary row does not sum this column
            // and carries a literal 0 instead.
            parameters.Add("P_NAM", SearchParam.Year);
            // TinhId limits HUYEN in every per-district expression, and it also limits
            // BIG_LICH_SU_TIEM_2 in temp5. There, only records with trang_thai_mui_tiem = 2 and
            // is_active = 0 that are dated in the year-to-date span are kept. temp5 counts
            // distinct lich_su_tiem_id per district for each vacxin_id and thu_tu_mui_tiem pair
            // (for vacxin_id 1, by VGBSS_24H instead of dose order), once within the window and
            // once as _cd. Because both final SELECTs inner-join temp4 to temp5, a district with
            // no such record in the year-to-date span is left out of both the district rows and
            // the summary totals.
            parameters.Add("P_TINH_ID", SearchParam.TinhId);

            // The SQL always yields at least one row. The second UNION ALL branch aggregates
            // without GROUP BY, so even when no district matches, it returns the summary row with
            // a null TEN_DIA_PHUONG, 0 for SO_TRE_DUOI_1_TUOI and NULL sums. Its sums use the _CD
            // columns, so the summary row is a year-to-date total and generally differs from the
            // sum of the district rows, which hold window figures. SO_TIEM_DU_8MUI comes from
            // MVW_DOI_TUONG_TCDD through temptcdd_ng, while SO_TCDD comes from
            // MVW_DOI_TUONG_TCDD_DUOI_1T.
            var lstData = Query<TCTEMau02TCMR>(sqlQuery, parameters, commandType: System.Data.CommandType.Text).ToList();
            // Callers get a list in every case and never null, so they can iterate the result
            // without a null check.
            if (lstData != null)
                return lstData;
            return new List<TCTEMau02TCMR>();
        }
    }
}
