/*
 * Builds and runs one Oracle SQL statement that yields the rows of report 02 TCMR: per-area dose
 * counts, child-based completion counts and post-vaccination reaction counts, followed by a
 * grand-total row. LayDuLieuBaoCao_02TCMR_02 assembles the text in a fixed order. First comes an
 * area CTE chosen by CAP_ID, then the child-based CTE dt_1t, then the dose CTE data_temp chosen by
 * LOAI_TY_LE with a form and age filter chosen by LOAI_BAO_CAO, and finally the outer SELECT that
 * joins them. Every value is bound through Dapper's DynamicParameters, and the statement runs
 * through this.Query with a 30-second timeout.
 */
using Business.Business;
using Dapper;
using System.Collections.Generic;
using System.Linq;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /********************************** TCMR02 ********************************/
        /// <summary>
        /// Báo cáo 02 TCMR
        /// </summary>
        public List<TCTEMau02TCMR> LayDuLieuBaoCao_02TCMR_02(BaoCaoSearchBO SearchParam)
        {
            // sLocTheoDiaBan holds the area subquery that becomes cs_temp, and sBaoCao collects
            // the whole statement piece by piece. Whatever level is chosen, the subquery must
            // return the columns COSO_ID, TENCOSO and ID, because dt_1t and the outer query join
            // on COSO_ID, group by ID and print TENCOSO. Filter values reach the SQL only as bind
            // parameters; the C# branches only choose among fixed text fragments. If CAP_ID is
            // none of 0 to 4, sLocTheoDiaBan stays empty and cs_temp is written with nothing
            // between its parentheses.
            string sLocTheoDiaBan = "", sBaoCao = "";
            // CAP_ID picks the level at which rows are grouped. At 4, each row is a facility in
            // the commune, with ID = COSO_ID. At 3, each row is a commune in the district, limited
            // to PHANLOAI 0 and HINHTHUC 4. At 2, each row is a district in the province. At 1,
            // each row is a province in the region. At 0, each row is any active province. Each
            // level binds only the parameters its own SQL names.
            if (SearchParam.CAP_ID == 4)
            {
                // At this level each facility is its own row, so ID equals COSO_ID and TENCOSO is
                // the facility's own name. Only :P_XA_ID is referenced. IS_ACTIVE = 0 is the value
                // kept as active here and in every other active-flag test of this statement.
                // Unlike levels 3 to 0, no PHANLOAI or HINHTHUC condition applies, so every active
                // facility of the commune is listed, and a commune with no active facility yields
                // only the total row.
                sLocTheoDiaBan = @"SELECT COSO_ID,
                                TENCOSO,   
                                COSO_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                // Several facilities can belong to one commune, so cs_temp holds one row per
                // facility, with the commune's ID and TENCOSO repeated. dt_1t groups by id and the
                // outer query groups by TENCOSO and id, which adds those facilities into a single
                // commune row. Example: two qualifying facilities in one commune with 3 and 5 BCG
                // doses in range give one commune row showing 8. Both :P_HUYEN_ID and :P_TINH_ID
                // must match the facility.
                sLocTheoDiaBan = @"SELECT cs.COSO_ID,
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
            }
            else if (SearchParam.CAP_ID == 2)
            {
                // The HINHTHUC filter is commented out inside the SQL text at this level. District
                // rows therefore include facilities of every HINHTHUC.
                sLocTheoDiaBan = @"SELECT COSOTIEMCHUNG.COSO_ID,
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
                // Each province whose VUNG_MIEN equals :P_VUNG_MIEN_ID becomes one row, built from
                // all its active facilities with PHANLOAI 0. No HINHTHUC condition applies at this
                // level. A province with no such facility has no row in cs_temp. It is therefore
                // absent from the report, because every output row comes either from cs_temp or
                // from the total.
                sLocTheoDiaBan = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";
            }
            else if (SearchParam.CAP_ID == 0)
            {
                // This is the level 1 query without the region condition, so cs_temp references no
                // bind parameter at all. The report then lists every active province that has at
                // least one active facility with PHANLOAI 0, and the total row sums over all of
                // them.
                sLocTheoDiaBan = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";
            }
            // dt_1t counts children, not doses. Each active DOI_TUONG_2 row whose NGUNG_THEO_DOI
            // is 0 or NULL, at a facility in cs_temp, adds to that facility's area id, and every
            // column also needs a birth year of P_NAM - 1 or later. Columns ending in _tk bound
            // the event date by p_Tu_Ngay..p_Toi_Ngay; the others start on 1 January of
            // p_Tu_Ngay's year. dpv tests NGAY_SINH itself against the range. du_bl alone also
            // needs NGAY_DU_MUI_BAI_LIET to fall under 365 days after NGAY_SINH. The trailing
            // comma lets data_temp follow.
            sBaoCao = @"WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap
                  (" + sLocTheoDiaBan + @"
                  ),
                 dt_1t AS
                  (

                    SELECT c.id ,
                    SUM(
                    CASE
                      WHEN d.TIEM_CHUNG_DAY_DU                                 = 1 AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 
                      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') 
                      THEN 1
                      ELSE 0
                    END) tcdd_tk,
                    SUM(
                    CASE
                      WHEN d.TIEM_CHUNG_DAY_DU = 1 AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 
                      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') 
                      THEN 1
                      ELSE 0
                    END) tcdd_ng_tk,

                    SUM(
                    CASE
                      WHEN d.DU_MUI_BAI_LIET                                 = 1 AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 
                      AND TRUNC(d.NGAY_DU_MUI_BAI_LIET) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') 
                      THEN 1
                      ELSE 0
                    END) du_bl_tk,
                    SUM(
                    CASE
                      WHEN d.DU_MUI_BAI_LIET = 1 AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 
                      AND TRUNC(d.NGAY_DU_MUI_BAI_LIET) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') 
                      THEN 1
                      ELSE 0
                    END) du_bl_ng_tk,

                    SUM(
                    CASE
                      WHEN d.TRE_DUOC_BAO_VE_UVSS = 1 AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 
                      AND TRUNC(d.ngay_sinh) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') 
                      THEN 1
                      ELSE 0
                    END) dpv_tk,
                    SUM(
                    CASE
                      WHEN d.TIEM_CHUNG_DAY_DU                                 = 1 AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 
                      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                      THEN 1
                      ELSE 0
                    END) tcdd,
                    SUM(
                    CASE
                      WHEN d.TIEM_CHUNG_DAY_DU = 1 AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 
                      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') 
                      THEN 1
                      ELSE 0
                    END) tcdd_ng,


                     SUM(
                    CASE
                      WHEN d.DU_MUI_BAI_LIET                                 = 1 AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 
                      AND TRUNC(d.NGAY_DU_MUI_BAI_LIET)                                                                                                - TRUNC(d.ngay_sinh) < 365
                      AND TRUNC(d.NGAY_DU_MUI_BAI_LIET) BETWEEN TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                      THEN 1
                      ELSE 0
                    END) du_bl,
                    SUM(
                    CASE
                      WHEN d.DU_MUI_BAI_LIET = 1 AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 
                      AND TRUNC(d.NGAY_DU_MUI_BAI_LIET) BETWEEN TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') 
                      THEN 1
                      ELSE 0
                    END) du_bl_ng,
                    SUM(
                    CASE
                      WHEN d.TRE_DUOC_BAO_VE_UVSS = 1 AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 
                      AND TRUNC(d.ngay_sinh) BETWEEN TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                      THEN 1
                      ELSE 0
                    END) dpv,
                     SUM(
                        CASE
                            WHEN extract (YEAR FROM sysdate) = :P_Nam and extract (YEAR FROM d.NGAY_SINH) = :P_Nam - 1
                            THEN 1
                            WHEN extract (YEAR FROM sysdate) != :P_Nam and extract (YEAR FROM d.NGAY_SINH) = :P_Nam
                            Then 1
                            ELSE 0
                        END) sodt
                  FROM DOI_TUONG_2 d,
                    cs_temp c
                  WHERE d.co_so_id = c.COSO_ID
                  AND d.is_active  = 0
                  AND  NVL(d.NGUNG_THEO_DOI,0) = 0 
                  GROUP BY c.id
                  ), ";

            // LOAI_TY_LE decides which doses are counted. At 1, only doses given at the child's
            // own facility are counted (d.co_so_id = l.CO_SO_ID), grouped by that facility. At 2,
            // only doses given at an in-scope facility to children registered elsewhere are
            // counted, grouped by the facility that gave the dose. Any other value counts both,
            // through UNION ALL. The two halves cannot overlap because one needs equal facility
            // ids and the other needs different ones.
            if (SearchParam.LOAI_TY_LE == 1)
            {
                // Every count here uses COUNT(DISTINCT id). The joins to antigens, the DPT record
                // and post-vaccination follow-ups can repeat a dose row many times, and a plain
                // COUNT would inflate the result. vgb24 and vgbs24 count dose records whose
                // antigen 3 entry has VGBSS_24H set to 0 or to 1 respectively. The tcdd..dpv
                // columns and all _ng columns are fixed at 0 in this CTE. The child-based counts
                // come from dt_1t instead, and every *_CS output column is therefore 0.
                sBaoCao += " " + @"
                  data_temp AS
                  (
                    SELECT d.co_so_id,
                    TRUNC(l.NGAY_TIEM) ngay_tiem,
                    
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id       = 2
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) bcg,
                   COUNT( DISTINCT
                    CASE
                      WHEN  lskh.KHANG_NGUYEN_ID = 3
                      AND lskh.VGBSS_24H = 0
                      THEN lskh.lich_su_tiem_id
                      ELSE NULL
                    END) vgb24,
                    COUNT( DISTINCT
                    CASE
                      WHEN lskh.KHANG_NGUYEN_ID = 3
                      AND lskh.VGBSS_24H = 1
                      THEN lskh.lich_su_tiem_id
                      ELSE NULL
                    END) vgbs24,
                    COUNT( DISTINCT
                    CASE
                      WHEN vx.DPT_VGB_HIB       = 1
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q1,
                    COUNT( DISTINCT
                    CASE
                      WHEN  vx.DPT_VGB_HIB       = 1
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q2,
                    COUNT( DISTINCT
                    CASE
                      WHEN vx.DPT_VGB_HIB       = 1
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 3
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q3,
                    COUNT( DISTINCT
                    CASE
                      WHEN  l.vacxin_id       = 4
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )BL1,
                    COUNT( DISTINCT
                    CASE
                      WHEN  l.vacxin_id       = 4
                      AND l.thu_tu_mui_tiem = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) BL2,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id       = 4
                      AND l.thu_tu_mui_tiem = 3
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )BL3,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id       = 52
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )ipv,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id       = 6
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )soi,
                    0 tcdd,
                    0 tcdd_ng,
                    0 du_bl,
                    0 du_bl_ng,
                    0 dpv,
                    COUNT(DISTINCT
                    CASE
                      WHEN Phan_Ung_Cha_Id = 2
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) pu_nhe,
                    COUNT(DISTINCT
                    CASE
                      WHEN Phan_Ung_Cha_Id = 3
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) Pu_Nang ,
                    COUNT(DISTINCT
                    CASE
                      WHEN Phan_Ung_Cha_Id = 2 AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) pu_nhe_TK,
                    COUNT(DISTINCT
                    CASE
                      WHEN Phan_Ung_Cha_Id = 3 AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) Pu_Nang_TK ,
                    0 bcg_ng,
                    0 vgb24_ng,
                    0 vgbs24_ng,
                    0 Q1_ng,
                    0 Q2_ng,
                    0 Q3_ng,
                    0 BL1_ng,
                    0 BL2_ng,
                    0 BL3_ng,
                    0 ipv_ng,
                    0 soi_ng
                  FROM LICH_SU_TIEM_2 l
                  JOIN DOI_TUONG_2 d
                  ON l.doi_tuong_id = d.DOI_TUONG_2_ID
                  AND EXISTS
                    (
						SELECT 1 FROM cs_temp WHERE d.co_so_id = cs_temp.coso_id and d.co_so_id = l.CO_SO_ID
                    )
                  JOIN LICH_SU_TIEM_KHANG_NGUYEN lskh on lskh.LICH_SU_TIEM_ID = l.LICH_SU_TIEM_ID  
                  JOIN VACXIN_2 vx ON l.VACXIN_ID = vx.VACXIN_ID
                  LEFT JOIN LICH_SU_DPT_VGB_HIB ls_dpt
                  ON l.LICH_SU_TIEM_ID = ls_dpt.LICH_SU_TIEM_ID
                  LEFT JOIN Theo_Doi_Sau_Tiem St
                  ON l.Ke_Hoach_Tiem_Id = St.Ke_Hoach_Tiem_Id
                  AND l.Doi_Tuong_Id    = St.Doi_Tuong_Id
                  AND 0                 = St.Is_Active
                  LEFT JOIN Lich_Su_Phan_Ung_Sau_Tiem Lsst
                  ON St.Theo_Doi_Sau_Tiem_Id = Lsst.Theo_Doi_Sau_Tiem_Id
                  AND 0                      = Lsst.Is_Active
                  AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN trunc(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                  LEFT JOIN Phan_Ung_Sau_Tiem Pu
                  ON Lsst.Phan_Ung_Id                = Pu.Phan_Ung_Sau_Tiem_Id
                  AND 0                              = Pu.Is_Active
                  WHERE d.is_active                  = 0 ";
                // LOAI_BAO_CAO 1 keeps only HINH_THUC_TIEM_CHUNG 1 doses for children born in
                // P_NAM - 1 or later. A value of 2 keeps form 2 doses at any age. Any other value
                // keeps both under the same age rule for form 1. The same three-way rule is
                // repeated in each branch below, and they must stay identical.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    // The form and age clause is appended right after the WHERE above, so it
                    // begins with AND, and its leading and trailing spaces keep it from running
                    // into the neighbouring text. With P_NAM = N, a form 1 dose counts only when
                    // the child was born in year N - 1 or later. A child born in N - 2 is dropped
                    // even though the dose was given in N. dt_1t uses the same birth-year floor,
                    // so for form 1 the dose counts and the child counts cover the same birth
                    // years.
                    sBaoCao += " AND l.HINH_THUC_TIEM_CHUNG = 1  AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1  ";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    // Form 2 doses carry no birth-year floor, so with P_NAM = N a form 2 dose
                    // given in N counts whatever the child's age; the year of the dose is still
                    // fixed afterwards by the EXTRACT on Ngay_tiem. The join to
                    // LICH_SU_TIEM_KHANG_NGUYEN in the text above is an inner join. A dose with no
                    // antigen row is therefore left out of every column, bcg and BL included. A
                    // dose with several antigen rows is still counted once because every count is
                    // DISTINCT.
                    sBaoCao += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
                else sBaoCao += " AND ( (l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1  AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1) )  ";

                // Only doses with status 2 on active TCMR vaccines, given in calendar year P_Nam,
                // are kept. The Ngay_Tiem bound uses "< end date + 1 day" so that doses with a
                // time of day on the end date are still included. Grouping by TRUNC(NGAY_TIEM)
                // keeps a per-day granularity. This lets the outer query apply the exact
                // p_Tu_Ngay..p_Toi_Ngay range afterwards.
                sBaoCao += " " + @" AND l.trang_thai_mui_tiem          = 2
                  AND l.is_active                    = 0
                  and vx.tcmr=1
                  AND extract(YEAR FROM l.Ngay_tiem) = :P_Nam
                  AND l.Ngay_Tiem                    < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                  GROUP BY d.co_so_id,
                    TRUNC(l.NGAY_TIEM)
                )
                ";
            }
            else if (SearchParam.LOAI_TY_LE == 2)
            {
                // Here the rows are grouped by l.co_so_id, the facility that gave the dose, not by
                // the child's registered facility. The EXISTS filter tests only the giving
                // facility against cs_temp.
                sBaoCao += @"
                  data_temp AS
                  (
                    SELECT l.co_so_id,
                    TRUNC(l.NGAY_TIEM) ngay_tiem,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 2
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) bcg,
                    COUNT( DISTINCT
                    CASE
                      WHEN lskh.KHANG_NGUYEN_ID = 3
                      AND lskh.VGBSS_24H  = 0
                      THEN lskh.lich_su_tiem_id
                      ELSE NULL
                    END) vgb24,
                    COUNT( DISTINCT
                    CASE
                      WHEN lskh.KHANG_NGUYEN_ID = 3
                      AND lskh.VGBSS_24H  = 1
                      THEN lskh.lich_su_tiem_id
                      ELSE NULL
                    END) vgbs24,
                    COUNT( DISTINCT
                    CASE
                      WHEN vx.DPT_VGB_HIB       = 1
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q1,
                    COUNT( DISTINCT
                    CASE
                      WHEN vx.DPT_VGB_HIB       = 1
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q2,
                    COUNT( DISTINCT
                    CASE
                      WHEN vx.DPT_VGB_HIB       = 1
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 3
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q3,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 4
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )BL1,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 4
                      AND l.thu_tu_mui_tiem = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) BL2,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 4
                      AND l.thu_tu_mui_tiem = 3
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )BL3,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 52
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )ipv,
                    COUNT( DISTINCT
                    CASE
                      WHEN l.vacxin_id      = 6
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )soi,
                    
                    0 tcdd,
                    0 tcdd_ng,
                    0 du_bl,
                    0 du_bl_ng,
                    0 dpv,
                    COUNT(DISTINCT
                    CASE
                      WHEN Phan_Ung_Cha_Id = 2
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) pu_nhe,
                    COUNT(DISTINCT
                    CASE
                      WHEN Phan_Ung_Cha_Id = 3
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) Pu_Nang ,
                    COUNT(DISTINCT
                    CASE
                      WHEN Phan_Ung_Cha_Id = 2 AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) pu_nhe_TK,
                    COUNT(DISTINCT
                    CASE
                      WHEN Phan_Ung_Cha_Id = 3 AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) Pu_Nang_TK ,
                    0 bcg_ng,
                    0 vgb24_ng,
                    0 vgbs24_ng,
                    0 Q1_ng,
                    0 Q2_ng,
                    0 Q3_ng,
                    0 BL1_ng,
                    0 BL2_ng,
                    0 BL3_ng,
                    0 ipv_ng,
                    0 soi_ng
                  FROM LICH_SU_TIEM_2 l
                  JOIN DOI_TUONG_2 d
                  ON l.doi_tuong_id = d.DOI_TUONG_2_ID
                  AND EXISTS
                    (SELECT 1 FROM cs_temp WHERE cs_temp.coso_id = l.co_so_id
                    )
                  JOIN LICH_SU_TIEM_KHANG_NGUYEN lskh on lskh.LICH_SU_TIEM_ID = l.LICH_SU_TIEM_ID
                  JOIN VACXIN_2 vx ON l.VACXIN_ID = vx.VACXIN_ID
                  LEFT JOIN LICH_SU_DPT_VGB_HIB ls_dpt
                  ON l.LICH_SU_TIEM_ID = ls_dpt.LICH_SU_TIEM_ID
                  LEFT JOIN Theo_Doi_Sau_Tiem St
                  ON l.Ke_Hoach_Tiem_Id = St.Ke_Hoach_Tiem_Id
                  AND l.Doi_Tuong_Id    = St.Doi_Tuong_Id
                  AND 0                 = St.Is_Active
                  LEFT JOIN Lich_Su_Phan_Ung_Sau_Tiem Lsst
                  ON St.Theo_Doi_Sau_Tiem_Id = Lsst.Theo_Doi_Sau_Tiem_Id
                  AND 0                      = Lsst.Is_Active
                  AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN TRUNC(to_date(:p_Tu_Ngay,'dd/mm/rrrr'),'year') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                  LEFT JOIN Phan_Ung_Sau_Tiem Pu
                  ON Lsst.Phan_Ung_Id = Pu.Phan_Ung_Sau_Tiem_Id
                  AND 0               = Pu.Is_Active
                  WHERE l.co_so_id                  != d.co_so_id ";

                // The same form and age filter as the own-facility branch.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    // In this branch the clause follows WHERE l.co_so_id != d.co_so_id. The
                    // birth-year test still reads d, the child's own record, even though the child
                    // is registered at a facility that may lie outside cs_temp; only the facility
                    // that gave the dose is checked against cs_temp. Example: a dose given at
                    // facility A to a child registered at facility B adds 1 to A's row here and
                    // nothing to B's. This holds even when B is also in cs_temp.
                    sBaoCao += " AND l.HINH_THUC_TIEM_CHUNG = 1   AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1  ";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    // Reaction counts follow the same pattern in every data_temp query.
                    // Theo_Doi_Sau_Tiem is matched on the dose's plan id and child, and each
                    // follow-up is counted once by its Theo_Doi_Sau_Tiem_Id according to the
                    // unqualified Phan_Ung_Cha_Id value 2 or 3. The LEFT JOINs keep doses that
                    // have no follow-up, and those doses add nothing to the pu columns. The Lsst
                    // join already limits reactions to 1 January of p_Tu_Ngay's year through
                    // p_Toi_Ngay; the _TK columns narrow that to p_Tu_Ngay..p_Toi_Ngay.
                    sBaoCao += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
                else sBaoCao += " AND ( (l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1  AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1) )  ";

                // d.is_active is tested here because this branch's WHERE starts with the facility
                // inequality instead of the active flag.
                sBaoCao += " "  + @"  AND l.is_active                    = 0
                  AND l.trang_thai_mui_tiem          = 2
                  AND d.is_active                    = 0
                  and vx.tcmr=1
                  AND extract(YEAR FROM l.Ngay_tiem) = :P_Nam
                  AND l.Ngay_Tiem                    < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                  GROUP BY l.co_so_id,
                    TRUNC(l.NGAY_TIEM)
                )

            ";
            }
            else
            {
                // This branch is the own-facility query followed by the other-facility query,
                // joined with UNION ALL. Both halves must keep the same column list and order, or
                // the union fails or misaligns columns.
                sBaoCao += @"
                  data_temp AS
                  (
                    SELECT d.co_so_id,
                    TRUNC(l.NGAY_TIEM) ngay_tiem,

                    COUNT(DISTINCT
                    CASE
                      WHEN  l.vacxin_id = 2
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) bcg,
                   COUNT(DISTINCT
                    CASE
                      WHEN lskh.KHANG_NGUYEN_ID = 3
                      AND lskh.VGBSS_24H = 0
                      THEN lskh.lich_su_tiem_id
                      ELSE NULL
                    END) vgb24,
                    COUNT(DISTINCT
                    CASE
                      WHEN lskh.KHANG_NGUYEN_ID = 3
                      AND lskh.VGBSS_24H = 1
                      THEN lskh.lich_su_tiem_id
                      ELSE NULL
                    END) vgbs24,
                    COUNT(DISTINCT
                    CASE
                      WHEN vx.DPT_VGB_HIB       = 1
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q1,
                    COUNT(DISTINCT
                    CASE
                      WHEN vx.DPT_VGB_HIB       = 1
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q2,
                    COUNT(DISTINCT
                    CASE
                      WHEN vx.DPT_VGB_HIB       = 1
                      AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 3
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) Q3,
                    COUNT(DISTINCT
                    CASE
                      WHEN l.vacxin_id = 4
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END)BL1,
                    COUNT(DISTINCT
                    CASE
                      WHEN l.vacxin_id = 4
                      AND l.thu_tu_mui_tiem = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END) BL2,
                    COUNT(DISTINCT
                    CASE
                      WHEN l.vacxin_id = 4
                      AND l.thu_tu_mui_tiem = 3
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END)BL3,
                    COUNT(DISTINCT
                    CASE
                      WHEN l.vacxin_id = 52
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END)ipv,
                    COUNT(DISTINCT
                    CASE
                      WHEN l.vacxin_id = 6
                      AND l.thu_tu_mui_tiem = 1
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END)soi,
                    0 tcdd,
                    0 tcdd_ng,
                    0 du_bl,
                    0 du_bl_ng,
                    0 dpv,
                    COUNT(DISTINCT
                    CASE
                      WHEN Phan_Ung_Cha_Id = 2
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) pu_nhe,
                    COUNT(DISTINCT
                    CASE
                      WHEN Phan_Ung_Cha_Id = 3
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) Pu_Nang,
                    COUNT(DISTINCT
                    CASE
                      WHEN Phan_Ung_Cha_Id = 2 AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) pu_nhe_TK,
                    COUNT(DISTINCT
                    CASE
                      WHEN Phan_Ung_Cha_Id = 3 AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) Pu_Nang_TK ,
                    0 bcg_ng,
                    0 vgb24_ng,
                    0 vgbs24_ng,
                    0 Q1_ng,
                    0 Q2_ng,
                    0 Q3_ng,
                    0 BL1_ng,
                    0 BL2_ng,
                    0 BL3_ng,
                    0 ipv_ng,
                    0 soi_ng
                  FROM LICH_SU_TIEM_2 l
                  JOIN DOI_TUONG_2 d
                  ON l.doi_tuong_id = d.DOI_TUONG_2_ID
                  AND EXISTS
                    (
                        SELECT 1 FROM cs_temp WHERE d.co_so_id = cs_temp.coso_id and d.co_so_id = l.CO_SO_ID
                    )
                  JOIN LICH_SU_TIEM_KHANG_NGUYEN lskh on lskh.LICH_SU_TIEM_ID = l.LICH_SU_TIEM_ID
                  JOIN VACXIN_2 vx ON l.VACXIN_ID = vx.VACXIN_ID
                  LEFT JOIN LICH_SU_DPT_VGB_HIB ls_dpt
                  ON l.LICH_SU_TIEM_ID = ls_dpt.LICH_SU_TIEM_ID
                  LEFT JOIN Theo_Doi_Sau_Tiem St
                  ON l.Ke_Hoach_Tiem_Id = St.Ke_Hoach_Tiem_Id
                  AND l.Doi_Tuong_Id = St.Doi_Tuong_Id
                  AND 0 = St.Is_Active
                  LEFT JOIN Lich_Su_Phan_Ung_Sau_Tiem Lsst
                  ON St.Theo_Doi_Sau_Tiem_Id = Lsst.Theo_Doi_Sau_Tiem_Id
                  AND 0 = Lsst.Is_Active
                  AND TRUNC(Lsst.Ngay_Phan_Ung)BETWEEN trunc(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                  LEFT JOIN Phan_Ung_Sau_Tiem Pu
                  ON Lsst.Phan_Ung_Id = Pu.Phan_Ung_Sau_Tiem_Id
                  AND 0 = Pu.Is_Active
                  WHERE d.is_active = 0 ";

                // The same form and age filter, applied to the first half of the union.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    // This is the first half of the union: doses given at the child's own
                    // facility, grouped by d.co_so_id. The Q1..Q3 columns take the dose order from
                    // LICH_SU_DPT_VGB_HIB when such a row exists and fall back to the dose's own
                    // thu_tu_mui_tiem otherwise. Example: a dose stored with order 1 whose DPT
                    // record says 2 is counted in Q2, not Q1. A dose with no DPT record keeps its
                    // own order.
                    sBaoCao += " AND l.HINH_THUC_TIEM_CHUNG = 1   AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1  ";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    // Form 2 is accepted here without a birth-year floor, as in the other
                    // branches. The form and age rule exists in four copies: one in each
                    // single-query branch and one in each half of this union. A change to the rule
                    // must reach all four copies, or the combined report stops matching the sum of
                    // the own-facility and other-facility reports.
                    sBaoCao += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
                else sBaoCao += " AND ( (l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1  AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1) )  ";

                // The GROUP BY closes the first half. The second half, after UNION ALL, groups by
                // the facility that gave the dose.
                sBaoCao += " " + @" AND l.trang_thai_mui_tiem = 2
                  AND l.is_active = 0
                  and vx.tcmr=1
                  AND extract(YEAR FROM l.Ngay_tiem) = :P_Nam
                  AND l.Ngay_Tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                  GROUP BY d.co_so_id,
                  TRUNC(l.NGAY_TIEM)

                  UNION ALL
                    
              SELECT l.co_so_id,
                TRUNC(l.NGAY_TIEM) ngay_tiem,
                COUNT( DISTINCT
                CASE
                    WHEN l.vacxin_id      = 2
                    AND l.thu_tu_mui_tiem = 1
                    THEN l.lich_su_tiem_id
                    ELSE NULL
                END) bcg,
                COUNT( DISTINCT
                CASE
                    WHEN lskh.KHANG_NGUYEN_ID = 3
                    AND lskh.VGBSS_24H  = 0
                    THEN lskh.lich_su_tiem_id
                    ELSE NULL
                END) vgb24,
                COUNT( DISTINCT
                CASE
                    WHEN lskh.KHANG_NGUYEN_ID = 3
                    AND lskh.VGBSS_24H  = 1
                    THEN lskh.lich_su_tiem_id
                    ELSE NULL
                END) vgbs24,
                COUNT( DISTINCT
                CASE
                    WHEN vx.DPT_VGB_HIB       = 1
                    AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 1
                    THEN l.lich_su_tiem_id
                    ELSE NULL
                END) Q1,
                COUNT( DISTINCT
                CASE
                    WHEN vx.DPT_VGB_HIB       = 1
                    AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 2
                    THEN l.lich_su_tiem_id
                    ELSE NULL
                END) Q2,
                COUNT( DISTINCT
                CASE
                    WHEN vx.DPT_VGB_HIB       = 1
                    AND NVL(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 3
                    THEN l.lich_su_tiem_id
                    ELSE NULL
                END) Q3,
                COUNT( DISTINCT
                CASE
                    WHEN l.vacxin_id      = 4
                    AND l.thu_tu_mui_tiem = 1
                    THEN l.lich_su_tiem_id
                    ELSE NULL
                END )BL1,
                COUNT( DISTINCT
                CASE
                    WHEN l.vacxin_id      = 4
                    AND l.thu_tu_mui_tiem = 2
                    THEN l.lich_su_tiem_id
                    ELSE NULL
                END) BL2,
                COUNT( DISTINCT
                CASE
                    WHEN l.vacxin_id      = 4
                    AND l.thu_tu_mui_tiem = 3
                    THEN l.lich_su_tiem_id
                    ELSE NULL
                END )BL3,
                COUNT( DISTINCT
                CASE
                    WHEN l.vacxin_id      = 52
                    AND l.thu_tu_mui_tiem = 1
                    THEN l.lich_su_tiem_id
                    ELSE NULL
                END )ipv,
                COUNT( DISTINCT
                CASE
                    WHEN l.vacxin_id      = 6
                    AND l.thu_tu_mui_tiem = 1
                    THEN l.lich_su_tiem_id
                    ELSE NULL
                END )soi,
                    
                0 tcdd,
                0 tcdd_ng,
                0 du_bl,
                0 du_bl_ng,
                0 dpv,
                COUNT(DISTINCT
                CASE
                    WHEN Phan_Ung_Cha_Id = 2
                    THEN St.Theo_Doi_Sau_Tiem_Id
                    ELSE NULL
                END) pu_nhe,
                COUNT(DISTINCT
                CASE
                    WHEN Phan_Ung_Cha_Id = 3
                    THEN St.Theo_Doi_Sau_Tiem_Id
                    ELSE NULL
                END) Pu_Nang ,
                COUNT(DISTINCT
                CASE
                    WHEN Phan_Ung_Cha_Id = 2 AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                    THEN St.Theo_Doi_Sau_Tiem_Id
                    ELSE NULL
                END) pu_nhe_TK,
                COUNT(DISTINCT
                CASE
                    WHEN Phan_Ung_Cha_Id = 3 AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                    THEN St.Theo_Doi_Sau_Tiem_Id
                    ELSE NULL
                END) Pu_Nang_TK ,
                0 bcg_ng,
                0 vgb24_ng,
                0 vgbs24_ng,
                0 Q1_ng,
                0 Q2_ng,
                0 Q3_ng,
                0 BL1_ng,
                0 BL2_ng,
                0 BL3_ng,
                0 ipv_ng,
                0 soi_ng
                FROM LICH_SU_TIEM_2 l
                JOIN DOI_TUONG_2 d
                ON l.doi_tuong_id = d.DOI_TUONG_2_ID
                AND EXISTS
                (SELECT 1 FROM cs_temp WHERE cs_temp.coso_id = l.co_so_id
                )
                JOIN LICH_SU_TIEM_KHANG_NGUYEN lskh on lskh.LICH_SU_TIEM_ID = l.LICH_SU_TIEM_ID
                JOIN VACXIN_2 vx ON l.VACXIN_ID = vx.VACXIN_ID
                LEFT JOIN LICH_SU_DPT_VGB_HIB ls_dpt
                ON l.LICH_SU_TIEM_ID = ls_dpt.LICH_SU_TIEM_ID
                LEFT JOIN Theo_Doi_Sau_Tiem St
                ON l.Ke_Hoach_Tiem_Id = St.Ke_Hoach_Tiem_Id
                AND l.Doi_Tuong_Id    = St.Doi_Tuong_Id
                AND 0                 = St.Is_Active
                LEFT JOIN Lich_Su_Phan_Ung_Sau_Tiem Lsst
                ON St.Theo_Doi_Sau_Tiem_Id = Lsst.Theo_Doi_Sau_Tiem_Id
                AND 0                      = Lsst.Is_Active
                AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN TRUNC(to_date(:p_Tu_Ngay,'dd/mm/rrrr'),'year') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                LEFT JOIN Phan_Ung_Sau_Tiem Pu
                ON Lsst.Phan_Ung_Id = Pu.Phan_Ung_Sau_Tiem_Id
                AND 0               = Pu.Is_Active
                WHERE l.co_so_id                  != d.co_so_id ";

                // The same form and age filter, applied to the second half of the union.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    // This is the second half of the union: the child is registered elsewhere, but
                    // the dose was given at a facility in cs_temp, and the row is grouped under
                    // the giving facility. Example: a dose at A to a child registered at A lands
                    // in the first half under A. A dose at A to a child registered at B lands
                    // here, also under A. Both reach A's report row through the outer LEFT JOIN on
                    // co_so_id.
                    sBaoCao += " AND l.HINH_THUC_TIEM_CHUNG = 1   AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1  ";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    // The two halves can each produce a row for the same facility and day, and
                    // UNION ALL keeps both. The outer query's SUM then adds them. Example:
                    // facility A with 4 BCG doses to its own children and 2 to children from other
                    // facilities on the same day shows 6 BCG in its row.
                    sBaoCao += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
                else sBaoCao += " AND ( (l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1  AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1) )  ";

                // This tail ends the second half. The closing parenthesis ends data_temp, the last
                // CTE, with no trailing comma, so the outer SELECT appended next becomes the main
                // statement. Together, EXTRACT(YEAR) = :P_Nam and the bound Ngay_Tiem < p_Toi_Ngay
                // + 1 day keep doses from 1 January of P_Nam through the whole end day. If
                // p_Toi_Ngay lies in a later year, the year test still stops at the end of P_Nam.
                // If p_Toi_Ngay lies before P_Nam, data_temp is empty and every dose column shows
                // 0.
                sBaoCao += " " + @" AND l.is_active                    = 0
                AND l.trang_thai_mui_tiem          = 2
                AND d.is_active                    = 0             and vx.tcmr=1 
                AND extract(YEAR FROM l.Ngay_tiem) = :P_Nam
                AND l.Ngay_Tiem                    < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                GROUP BY l.co_so_id,
                TRUNC(l.NGAY_TIEM)
                )
                
                ";
            }
            // The result has one row per cs_temp ID plus a grand-total row with ID 99999999999 and
            // a NULL name. ORDER BY a.id puts the total last only while every real ID stays below
            // that number. The outer join to dt_1t leaves the total row unmatched, so its
            // SO_TRE_DUOI_1_TUOI becomes 0 through NVL. For the five child-based columns, area
            // rows show the in-range _tk values. The total row instead sums dt_1t's year-to-date
            // columns through scalar subqueries. Reactions follow the same split: area rows sum
            // pu_*_tk, which is limited to the date range, and the total row sums pu_nhe and
            // pu_nang over everything in data_temp. Area dose counts apply the exact date range in
            // the LEFT JOIN, so facilities with no doses still appear with zeros. The total row
            // reads data_temp without that range filter.
            sBaoCao += @"   SELECT TENCOSO TEN_DIA_PHUONG,
                  NVL(b.sodt,0) SO_TRE_DUOI_1_TUOI,
                  bcg BCG,
                  bcg_ng BCG_CS,
                  vgb24 VGBSS_TRUOC_24,
                  vgb24_ng VGBSS_TRUOC_24_CS,
                  vgbs24 VGBSS_SAU_24,
                  vgbs24_ng VGBSS_SAU_24_CS,
                  Q1 DPT1,
                  Q1_ng DPT1_CS,
                  Q2 DPT2,
                  Q2_ng DPT2_CS,
                  Q3 DPT3,
                  Q3_ng DPT3_CS,
                  BL1 OPV1,
                  BL1_ng OPV1_CS,
                  BL2 OPV2,
                  BL2_ng OPV2_CS,
                  BL3 OPV3,
                  BL3_ng OPV3_CS,
                  ipv IPV,
                  ipv_ng IPV_CS,
                  soi SOI1,
                  soi_ng SOI1_CS,
                  NVL(case when a.id = 99999999999 then (select sum(tcdd) from dt_1t) else  b.tcdd_tk end ,0) SO_TCDD,
                  NVL(case when a.id = 99999999999 then (select sum(tcdd_ng) from dt_1t) else  b.tcdd_ng_tk end,0) SO_TIEM_DU_8MUI,
                  NVL(case when a.id = 99999999999 then (select sum(du_bl) from dt_1t) else  b.du_bl_tk end ,0) SO_DU_BL,
                  NVL(case when a.id = 99999999999 then (select sum(du_bl_ng) from dt_1t) else  b.du_bl_ng_tk end,0) SO_DU_BL_NG,
                  NVL(case when a.id = 99999999999 then (select sum(dpv) from dt_1t) else  b.dpv_tk end,0) SO_TRE_DUOC_BAO_VE_UVSS,
                  pu_nhe,
                  pu_nang
                FROM
                  (SELECT t1.TENCOSO,
                    t1.id,
                    0 sodt,
                    NVL(SUM(t.bcg),0) bcg,
                    NVL(SUM(t.bcg_ng) ,0) bcg_ng,
                    NVL(SUM(t.vgb24),0) vgb24,
                    NVL(SUM(t.vgb24_ng) ,0) vgb24_ng,
                    NVL(SUM(t.vgbs24),0) vgbs24,
                    NVL(SUM(t.vgbs24_ng) ,0) vgbs24_ng,
                    NVL(SUM(t.Q1),0) Q1,
                    NVL(SUM(t.Q1_ng) ,0) Q1_ng,
                    NVL(SUM(t.Q2),0) Q2,
                    NVL(SUM(t.Q2_ng) ,0) Q2_ng,
                    NVL(SUM(t.Q3),0) Q3,
                    NVL(SUM(t.Q3_ng) ,0) Q3_ng,
                    NVL(SUM(t.BL1 ),0)BL1,
                    NVL(SUM(t.BL1_ng) ,0)BL1_ng,
                    NVL(SUM(t.BL2),0) BL2,
                    NVL(SUM(t.BL2_ng) ,0) BL2_ng,
                    NVL(SUM(t.BL3 ),0)BL3,
                    NVL(SUM(t.BL3_ng ) ,0)BL3_ng,
                    NVL(SUM(t.ipv ),0)ipv,
                    NVL(SUM(t.ipv_ng ) ,0)ipv_ng,
                    NVL(SUM(t.soi ),0)soi,
                    NVL(SUM(t.soi_ng ),0) soi_ng,
                    0 tcdd,
                    0 tcdd_ng,
                    0 du_bl,
                    0 du_bl_ng,
                    0 dpv,
                    NVL(SUM(t.pu_nhe_tk),0) pu_nhe,
                    NVL(SUM(t.pu_nang_tk),0) pu_nang
                  FROM cs_temp t1
                  LEFT JOIN data_temp t
                  ON t1.coso_id = t.co_so_id
                  AND t.ngay_tiem BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
                  GROUP BY t1.tencoso,
                    t1.id
                  UNION ALL
                  SELECT NULL TENCOSO,
                    99999999999 id,
                    0 sodt,
                    NVL(SUM(bcg),0) bcg,
                    NVL(SUM(bcg_ng),0) bcg_ng,
                    NVL(SUM(vgb24),0) vgb24,
                    NVL(SUM(vgb24_ng),0) vgb24_ng,
                    NVL(SUM(vgbs24),0) vgbs24,
                    NVL(SUM(vgbs24_ng),0) vgbs24_ng,
                    NVL(SUM(Q1),0) Q1,
                    NVL(SUM(Q1_ng),0) Q1_ng,
                    NVL(SUM(Q2),0) Q2,
                    NVL(SUM(Q2_ng),0) Q2_ng,
                    NVL(SUM(Q3),0) Q3,
                    NVL(SUM(Q3_ng),0) Q3_ng,
                    NVL(SUM(BL1 ),0)BL1,
                    NVL(SUM(BL1_ng ),0)BL1_ng,
                    NVL(SUM(BL2),0) BL2,
                    NVL(SUM(BL2_ng),0) BL2_ng,
                    NVL(SUM(BL3 ),0)BL3,
                    NVL(SUM(BL3_ng ),0)BL3_ng,
                    NVL(SUM(ipv ),0)ipv,
                    NVL(SUM(ipv_ng ),0)ipv_ng,
                    NVL(SUM(soi ),0)soi,
                    NVL(SUM(soi_ng ),0) soi_ng,
                    NVL(SUM(tcdd),0) tcdd,
                    NVL(SUM(tcdd_ng),0) tcdd_ng,
                    NVL(SUM(du_bl),0) du_bl,
                    NVL(SUM(du_bl_ng),0) du_bl_ng,
                    NVL(SUM(dpv),0) dpv,
                    NVL(SUM(pu_nhe),0) pu_nhe,
                    NVL(SUM(pu_nang),0) pu_nang
                  FROM data_temp t
                  ) a,
                  dt_1t b
                WHERE a.id = b.id (+)
                ORDER BY a.id";

            // The To_Date calls in the SQL read TU_NGAY and TOI_NGAY as DD/MM/RRRR text.
            // Parameters a given level does not reference are still added.
            DynamicParameters Paras = new DynamicParameters();
            // Read only by the level 4 area query, which lists the facilities of this commune.
            Paras.Add("P_XA_ID", SearchParam.XA_ID);
            // p_Tu_Ngay starts every _tk column of dt_1t, the area dose counts in the outer LEFT
            // JOIN, and the pu_*_TK reaction columns. TRUNC of it to 'year' gives 1 January of the
            // same year, which starts the year-to-date columns of dt_1t and the reaction join
            // window. Example: a start in March of year N gives year-to-date child counts from 1
            // January of N. The area rows still count doses from March onwards only.
            Paras.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            // p_Toi_Ngay closes every range. BETWEEN compares it with TRUNC-ed dates or with
            // day-granular ngay_tiem, so the whole end day is included. data_temp compares raw
            // Ngay_Tiem against p_Toi_Ngay plus one day for the same reason, so a dose late on the
            // end day still counts.
            Paras.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            // YEAR feeds :P_NAM, which sets three things: the birth-year floor P_NAM - 1, the
            // calendar year of counted doses, and sodt. sodt counts children born in P_Nam - 1
            // when the database clock's year equals P_Nam, and children born in P_Nam otherwise.
            // Example: with P_Nam = N, a run during year N counts children born in N - 1, while a
            // run during year N + 1 counts children born in N.
            Paras.Add("P_NAM", SearchParam.YEAR);
            // Read by the level 3 and level 2 area queries; at level 2 it alone chooses the
            // province whose districts become report rows.
            Paras.Add("P_TINH_ID", SearchParam.TINH_ID);
            // Read only by the level 3 query, together with P_TINH_ID, to choose the district
            // whose communes become report rows.
            Paras.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            // Read only by the level 1 query, where it is compared with TINH.VUNG_MIEN to choose
            // the provinces listed.
            Paras.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            // Starts empty and is replaced by the query result. A failed query rethrows below, so
            // this empty list is never returned as a failure marker. The total branch of the outer
            // UNION ALL is an aggregate with no GROUP BY, and such an aggregate always yields one
            // row, so a successful run returns at least the total row.
            List<TCTEMau02TCMR> res = new List<TCTEMau02TCMR>();
            // Any failure, including a timeout after 30 seconds, is written to the console and
            // rethrown.
            try
            {
                // Set command timeout 30 seconds
                res = this.Query<TCTEMau02TCMR>(sBaoCao, Paras, commandTimeout: 30).ToList();
            }
            catch (System.Exception ee)
            {
                // Writes a fixed message and then the exception to standard output. The
                // exception's text includes its type, message and stack trace, which shows the
                // database error behind a failed or timed-out query.
                System.Console.WriteLine("Query for report 02 TCMR failed");
                System.Console.WriteLine(ee);
                // A bare throw rethrows the same exception with its original stack trace. The
                // caller sees the database error itself rather than a wrapped one and gets no
                // partial list.
                throw;
            }
            // Dapper maps each column alias, such as TEN_DIA_PHUONG or SO_TCDD, onto the
            // TCTEMau02TCMR property of the same name, matching without regard to case. If an
            // alias is renamed without renaming the property, that property keeps its default
            // value. Rows arrive ordered by id, with one row per distinct TENCOSO and ID pair of
            // cs_temp, and the total row comes last with a null TEN_DIA_PHUONG.
            return res;
        }
    }
}
