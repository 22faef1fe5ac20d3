/*
 * Builds one Oracle SQL statement from the search parameters and runs it with Dapper, returning
 * one report row per facility or area unit plus a final total row. The statement is assembled in a
 * fixed order. cs_temp maps each facility to the unit it is grouped under. dt_1t counts tracked
 * children per unit. data_temp counts completed injections per facility and day. A closing SELECT
 * folds these into the report columns. CAP_ID picks the cs_temp text, LOAI_TY_LE picks which
 * facility an injection is credited to, and LOAI_BAO_CAO adds a filter on HINH_THUC_TIEM_CHUNG;
 * only values travel as bind parameters, the rest is string concatenation.
 */
using Business.Business;
using Dapper;
using Model;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {



        /// <summary>
        /// Returns the report rows for SearchParam, with cnn supplying NIIS_VALUE for the query
        /// call. The rows come back ordered by unit ID, and the total row uses ID 99999999999, so
        /// it lands after every unit whose ID is smaller. The SQL column aliases must match
        /// TCTEMau02TCMR property names, because Dapper fills properties by column name and ignores
        /// any column that has no matching property.
        /// </summary>
        public List<TCTEMau02TCMR> LayDuLieuBaoCao_02TCMR_02(TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {

            // Holds the SELECT that becomes cs_temp. Every variant must return COSO_ID, TENCOSO
            // and ID, because later parts join on COSO_ID, group on ID and print TENCOSO as the
            // row name. At levels 0 to 3 many facilities share one ID, so their counts add up into
            // a single row for the commune, district or province.
            string coso_condition = "";
            // CAP_ID chooses the grouping level. 4 lists single facilities in one commune, 3
            // groups a district's facilities by commune, 2 groups a province's facilities by
            // district, 1 groups a region's facilities by province, and 0 groups the whole country
            // by province. With any other value cs_temp stays empty and the SQL cannot run, so the
            // catch below rethrows the error.
            if (SearchParam.CAP_ID == 4)
            {
                // At level 4 the report goes facility by facility, so ID simply repeats COSO_ID
                // and each unit row is one facility of the commune bound to :P_XA_ID. At every
                // level only rows with IS_ACTIVE = 0 are kept.
                coso_condition = @"SELECT COSO_ID,
                                TENCOSO,   
                                COSO_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                // The commune level keeps only facilities with PHANLOAI = 0 and HINHTHUC = 4 in
                // the given district and province. The join on XA_ID supplies the commune name and
                // ID that the facilities are grouped under.
                coso_condition = @"SELECT cs.COSO_ID,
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
                // The district level joins on both HUYEN_ID and TINH_ID and requires the district
                // row itself to be active, so facilities of an inactive district drop out of the
                // report entirely. Only facilities with PHANLOAI = 0 are taken.
                coso_condition = @"SELECT COSOTIEMCHUNG.COSO_ID,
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
                // The region level takes active provinces whose VUNG_MIEN equals :P_VUNG_MIEN_ID
                // and groups their PHANLOAI = 0 facilities under the province ID and name.
                coso_condition = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";
            }
            else if (SearchParam.CAP_ID == 0)
            {
                // The country level differs from the region level only by dropping the VUNG_MIEN
                // filter. A province with no qualifying facility gets no cs_temp row and therefore
                // no report row.
                coso_condition = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";
            }



            // Collects the whole statement. The WITH list opened next stays open after dt_1t with
            // a trailing comma, so exactly one data_temp block and then the closing SELECT must
            // always be appended after it.
            string query = "";

            // dt_1t works per unit ID over children in DOI_TUONG_2 who belong to a cs_temp
            // facility, are active and are not marked NGUNG_THEO_DOI, where a NULL counts as 0.
            // Columns ending in _tk need the completion date inside the requested range. Those
            // without _tk start from 1 January of the start date's year, and only du_bl also needs
            // polio completion under 365 days after birth. sodt counts children born in Y - 1 when
            // P_NAM = Y is asked during year Y, and children born in Y otherwise.
            query = @"WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap
                  ("
                  + coso_condition +
                  @"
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

            // LOAI_TY_LE = 1 credits the child's own facility and counts only injections given
            // there. A value of 2 credits the facility that gave the injection when it is not the
            // child's own, and any other value adds both through UNION ALL. Every block must
            // define data_temp with the same columns in the same order, because the closing SELECT
            // reads them by name.
            if (SearchParam.LOAI_TY_LE == 1)
            {
                // data_temp gives one row per facility and injection day. The inner join to
                // LICH_SU_TIEM_KHANG_NGUYEN can repeat an injection once per antigen row, which is
                // why each count uses COUNT(DISTINCT …). That same join drops injections with no
                // such row from every column. Dose order for Q1 to Q3 comes from
                // LICH_SU_DPT_VGB_HIB when a row exists and falls back to thu_tu_mui_tiem
                // otherwise. The constant zero columns keep the column list identical across
                // blocks.
                query += @" 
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
                      WHEN l.vacxin_id       = 52
                      AND l.thu_tu_mui_tiem = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )ipv2,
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

                // LOAI_BAO_CAO narrows by l.HINH_THUC_TIEM_CHUNG. A value of 1 keeps type 1 for
                // children born in P_NAM - 1 or later, 2 keeps type 2 with no birth-year limit,
                // and any other value keeps both under the same rules. The text starts with AND
                // because it extends the WHERE just appended, and it has to come before the
                // closing filters and GROUP BY.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    // With P_NAM = Y, a child born in Y - 2 is dropped here even when the
                    // injection itself falls in year Y.
                    query += " AND l.HINH_THUC_TIEM_CHUNG = 1  AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1  ";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    // No birth-year condition applies to type 2, so these injections count for
                    // children of any age.
                    query += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
                else
                {
                    // The outer parentheses keep the OR inside the AND chain. Without them, type 1
                    // rows would be split off from the closing filters, so they would escape the
                    // status, vaccine and year checks that follow.
                    query += " AND ( (l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1  AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1) )  ";
                }

                // Only injections with trang_thai_mui_tiem = 2 are counted; they must also be
                // active, of a vaccine with tcmr = 1, and given in year P_NAM. The upper bound is
                // the next midnight with a strict <, so an injection stamped in the afternoon of
                // the end date still counts, and TRUNC files it under that day. The period start
                // is not applied here: data_temp holds every injection of the year up to the end
                // date, and the closing SELECT narrows it.
                query += @" AND l.trang_thai_mui_tiem          = 2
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
                // Here rows are grouped by l.co_so_id, the facility that gave the injection, and
                // the EXISTS checks that facility against cs_temp. The WHERE keeps only children
                // registered at a different facility. Reaction counts work the same in every
                // block. The reaction join only brings reactions dated from 1 January of the start
                // date's year to the end date. pu_nhe and Pu_Nang count all of those with
                // Phan_Ung_Cha_Id 2 or 3, and the _TK versions narrow them to the requested range.
                // Unit rows report the _TK counts, and the total row reports the wider ones.
                query += @"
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
                      WHEN l.vacxin_id      = 52
                      AND l.thu_tu_mui_tiem = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END )ipv2,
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

         

                // Same LOAI_BAO_CAO filter as in the LOAI_TY_LE = 1 block, now applied to
                // injections given to children of other facilities. It must sit between the WHERE
                // and the closing filters.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    query += " AND l.HINH_THUC_TIEM_CHUNG = 1   AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1  ";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    query += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
                else
                {
                    query += " AND ( (l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1  AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1) )  ";
                }

                // d.is_active is checked here because this block's WHERE opens with the facility
                // comparison instead. The remaining conditions and the day bound match the
                // LOAI_TY_LE = 1 block.
                query += @" AND l.is_active                    = 0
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
                // Any other LOAI_TY_LE stacks the own-facility query and the other-facility query
                // with UNION ALL inside data_temp. No injection appears in both halves: the first
                // needs l.CO_SO_ID equal to d.co_so_id and the second needs them to differ. One
                // facility and day can still yield two rows, and the SUMs in the closing SELECT
                // add them together.
                query += @"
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
                      WHEN l.vacxin_id = 52
                      AND l.thu_tu_mui_tiem = 2
                      THEN l.lich_su_tiem_id
                      ELSE NULL
                    END)ipv2,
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
                // Filter for the first half. Each half carries its own copy, so a rule change has
                // to be made in both to keep the halves consistent.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {                    
                    query += " AND l.HINH_THUC_TIEM_CHUNG = 1   AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1  ";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    query += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
                else
                {
                    query += " AND ( (l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1  AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1) )  ";
                }

                // Closes the first half with its own GROUP BY and opens the second with UNION ALL.
                // The second SELECT must keep the same column count and order for the union to
                // line up.
                query += @" AND l.trang_thai_mui_tiem = 2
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
                    WHEN l.vacxin_id      = 52
                    AND l.thu_tu_mui_tiem = 2
                    THEN l.lich_su_tiem_id
                    ELSE NULL
                END )ipv2,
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

                // Same LOAI_BAO_CAO filter for the second half.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    query += " AND l.HINH_THUC_TIEM_CHUNG = 1   AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1  ";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    query += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
                else
                {
                    query += " AND ( (l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1  AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1) )  ";
                }

                // Closing filters of the second half, then the parenthesis that ends data_temp. No
                // comma follows because data_temp is the last entry of the WITH list.
                query += @" AND l.is_active                    = 0
                AND l.trang_thai_mui_tiem          = 2
                AND d.is_active                    = 0             and vx.tcmr=1 
                AND extract(YEAR FROM l.Ngay_tiem) = :P_Nam
                AND l.Ngay_Tiem                    < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                GROUP BY l.co_so_id,
                TRUNC(l.NGAY_TIEM)
                )
                
                ";
            }

            // Subquery a has one row per cs_temp ID, built by LEFT JOIN so units without
            // injections still appear with zeros, and it counts only injection days between the
            // two dates. A UNION ALL adds a row with NULL name and ID 99999999999 that sums all of
            // data_temp, meaning the whole year up to the end date. dt_1t attaches through the (+)
            // outer join. The total row finds no partner, so its child count becomes 0 and its
            // completion columns switch to year-to-date sums of dt_1t, while unit rows use the _tk
            // values.
            query += @"   SELECT TENCOSO TEN_DIA_PHUONG,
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
                  ipv2 IPV2,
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
                    NVL(SUM(t.ipv2 ),0)ipv2,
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
                    NVL(SUM(ipv2 ),0)ipv2,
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

            // Values are bound by the names the SQL text uses. The two dates pass through To_Date
            // with the DD/MM/RRRR mask inside the statement.
            var parameters = new DynamicParameters();
            // Commune ID read by the level 4 cs_temp.
            parameters.Add("P_XA_ID", SearchParam.XA_ID);
            // Start of the period. Besides bounding the _tk and _TK counts and the unit-row
            // injection days, it fixes the 1 January start of the year-to-date columns through
            // TRUNC(..., 'year').
            parameters.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            // End date, inclusive as a whole day. TRUNC compares dates against it, and injections
            // are taken below the following midnight.
            parameters.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            // Report year. Injections must fall in it, completion and type 1 counts need a birth
            // year of P_NAM - 1 or later, and sodt compares it with the current year.
            parameters.Add("P_NAM", SearchParam.YEAR);
            // Province ID, read by the level 3 and level 2 cs_temp.
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            // District ID, read by the level 3 cs_temp.
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            // Region ID, compared with TINH.VUNG_MIEN at level 1.
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);


            // After a successful query this is never empty. The total row is an aggregate without
            // GROUP BY, so it exists with all counts 0 even when data_temp has no rows.
            List<TCTEMau02TCMR> data = new List<TCTEMau02TCMR>();
            try
            {
                // Query, reached through this, runs the text with the bound parameters and
                // cnn.NIIS_VALUE. ToList materialises every row before the method returns.
                data = this.Query<TCTEMau02TCMR>(query, cnn.NIIS_VALUE, parameters, null, true, 30, CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                // Every exception lands here, not only a timeout, and this message is printed in
                // all cases before the exception itself.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                // A bare throw rethrows with the original stack trace, so a failed run never
                // returns the empty list.
                throw;
            }
            // Returns the unit rows sorted by ID, followed by the total row whenever every unit ID
            // is below 99999999999.
            return data;
        }
    }
}
