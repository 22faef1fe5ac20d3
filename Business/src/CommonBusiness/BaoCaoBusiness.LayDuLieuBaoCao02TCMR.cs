/*
 * Builds and runs one Oracle query for a vaccination report. It returns one row per location with
 * dose counts by vaccine, fully-vaccinated and protection counts and reaction counts, then a total
 * row, each as a TCTEMau02TCMR. LayDuLieuBaoCao_02TCMR first picks a location subquery from
 * BaoCaoSearchBO: a single facility, or facilities grouped by facility, district or province. It
 * splices that text into one of two report queries chosen by LOAI_TY_LE, binds the search values
 * through Dapper DynamicParameters and runs the text through Query. The location subquery's ID
 * column is the key that every later step groups and joins on.
 */
namespace Business.CommonBusiness {
    using global::Business.Business;
    using Dapper;
    using Model;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung> {
        /// <summary>
        /// Fills two strings in a fixed order and then runs one query. coso must be settled before
        /// baocao, because baocao concatenates it inside the cs_temp CTE. Only the location
        /// subquery and the report variant change the shape of the SQL. Search values never enter
        /// the text; they travel as bind parameters. The result has one element per distinct
        /// TENCOSO and ID of cs_temp, plus a total row whose TEN_DIA_PHUONG is null.
        /// </summary>
        public List<TCTEMau02TCMR> LayDuLieuBaoCao_02TCMR(BaoCaoSearchBO SearchParam) {
            // Stays empty when CO_SO_ID is not positive and CAP_ID is none of 0 to 3. The cs_temp
            // CTE body is then blank, and the database rejects the statement before any row is
            // read.
            string coso = "";
            // A positive CO_SO_ID wins over any CAP_ID. A single-facility search therefore ignores
            // the level selector, and the district, province and region values are bound but never
            // referenced.
            if (SearchParam.CO_SO_ID > 0) {
                // Yields at most one row: the chosen facility, if its IS_ACTIVE is 0. The ID
                // column is taken from XA_ID. dt_1t groups on that ID and the final outer join
                // matches on it, so this facility's registered-children counts are keyed by its
                // XA_ID value, not by its COSO_ID.
                coso = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.COSO_ID = :P_COSO_ID";
            }
            else if (SearchParam.CAP_ID == 3) {
                // At CAP_ID 3 each row is one facility of the district, limited to PHANLOAI 0 and
                // HINHTHUC 4. The row ID comes from COSO_ID, so each facility keeps its own
                // figures in dt_1t.
                coso = @"SELECT COSO_ID,
                                TENCOSO,   
                                COSO_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND HUYEN_ID    = :P_HUYEN_ID
                              AND TINH_ID = :P_TINH_ID
                              AND PHANLOAI    = 0
                              AND HINHTHUC = 4
                            ";
            }
            else if (SearchParam.CAP_ID == 2) {
                // District level. Each IS_ACTIVE 0, PHANLOAI 0 facility of the province gives one
                // row carrying its district's TENHUYEN and HUYEN_ID, with no HINHTHUC filter. Rows
                // of one district share TENCOSO and ID, so dt_1t's GROUP BY c.id and the outer
                // GROUP BY t1.tencoso, t1.id fold them together. For example, a district with
                // three such facilities yields three cs_temp rows but one report row summing all
                // three. A district with no qualifying facility gets no row.
                coso = @"SELECT COSOTIEMCHUNG.COSO_ID,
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
            else if (SearchParam.CAP_ID == 1) {
                // Province level within one region. P_VUNG_MIEN_ID selects provinces by
                // TINH.VUNG_MIEN. Every active PHANLOAI 0 facility of a province maps to that
                // province's TINH_ID and TENTINH, so the facilities fold into one report row per
                // province, as in the district case.
                coso = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";
            }
            else if (SearchParam.CAP_ID == 0) {
                // Province level with no region filter. It has the same shape as the CAP_ID 1 text
                // but covers every active province. It names no bind parameter and yields one
                // report row per province that has at least one matching facility.
                coso = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";
            }
            // Both report variants share one layout. cs_temp is the location subquery. dt_1t
            // counts active, still-followed children per location ID. data_temp counts injections
            // with trang_thai_mui_tiem 2 per facility and day. The final SELECT joins a
            // per-location aggregate of data_temp to dt_1t. The LEFT JOINs to the follow-up and
            // reaction tables can repeat an injection row, so every dose column uses
            // COUNT(DISTINCT lich_su_tiem_id); an injection with two reaction records still counts
            // once. The aggregate starts from cs_temp with a LEFT JOIN, so a location with no
            // injections still appears, with zeros from NVL.
            string baocao = "";
            // In this variant dt_1t computes each figure twice. The _tk columns cover p_Tu_Ngay to
            // p_Toi_Ngay and feed the location rows. The unsuffixed columns run from January 1 of
            // p_Tu_Ngay's year to p_Toi_Ngay and feed the total row. The _tk fully-vaccinated and
            // polio counts also require completion before 365 days of life: completing 364 days
            // after birth counts, while completing at 365 days counts only in the _ng_tk column.
            // The total row has no dt_1t match, so its CASE sums the year-to-date columns over all
            // of dt_1t.
            if (SearchParam.LOAI_TY_LE == 1) {
                // data_temp is a UNION ALL of two halves with identical column order; the
                // placeholder zeros keep the positions aligned. The first half groups by the
                // child's registered facility d.co_so_id. Its unsuffixed columns count doses given
                // to those children anywhere, and its _ng columns count only doses given at that
                // same facility. The second half groups by the injecting facility, covers children
                // registered elsewhere, and fills only the _ng and reaction columns. Example: a
                // child of facility A given BCG dose 1 at facility B adds 1 to A's BCG and 1 to
                // B's BCG_CS, but 0 to A's BCG_CS.
                baocao = @"WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap
  ("
                            + coso
                            + @"
  ),
 dt_1t AS
  (SELECT c.id ,
    SUM(
    CASE
      WHEN d.TIEM_CHUNG_DAY_DU                                 = 1
      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU)                                                                                  - TRUNC(d.ngay_sinh) < 365
      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') 
      THEN 1
      ELSE 0
    END) tcdd_tk,
    SUM(
    CASE
      WHEN d.TIEM_CHUNG_DAY_DU = 1
      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') 
      THEN 1
      ELSE 0
    END) tcdd_ng_tk,

    SUM(
    CASE
      WHEN d.DU_MUI_BAI_LIET                                 = 1
      AND TRUNC(d.NGAY_DU_MUI_BAI_LIET)                                                                                  - TRUNC(d.ngay_sinh) < 365
      AND TRUNC(d.NGAY_DU_MUI_BAI_LIET) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') 
      THEN 1
      ELSE 0
    END) du_bl_tk,
    SUM(
    CASE
      WHEN d.DU_MUI_BAI_LIET = 1
      AND TRUNC(d.NGAY_DU_MUI_BAI_LIET) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') 
      THEN 1
      ELSE 0
    END) du_bl_ng_tk,

    SUM(
    CASE
      WHEN d.TRE_DUOC_BAO_VE_UVSS = 1
      AND TRUNC(d.ngay_sinh) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') 
      THEN 1
      ELSE 0
    END) dpv_tk,
    SUM(
    CASE
      WHEN d.TIEM_CHUNG_DAY_DU                                 = 1
      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU)                                                                                                - TRUNC(d.ngay_sinh) < 365
      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
      THEN 1
      ELSE 0
    END) tcdd,
    SUM(
    CASE
      WHEN d.TIEM_CHUNG_DAY_DU = 1
      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') 
      THEN 1
      ELSE 0
    END) tcdd_ng,


     SUM(
    CASE
      WHEN d.DU_MUI_BAI_LIET                                 = 1
      AND TRUNC(d.NGAY_DU_MUI_BAI_LIET)                                                                                                - TRUNC(d.ngay_sinh) < 365
      AND TRUNC(d.NGAY_DU_MUI_BAI_LIET) BETWEEN TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
      THEN 1
      ELSE 0
    END) du_bl,
    SUM(
    CASE
      WHEN d.DU_MUI_BAI_LIET = 1
      AND TRUNC(d.NGAY_DU_MUI_BAI_LIET) BETWEEN TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') 
      THEN 1
      ELSE 0
    END) du_bl_ng,



    SUM(
    CASE
      WHEN d.TRE_DUOC_BAO_VE_UVSS = 1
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
  ),
  data_temp AS
  (SELECT d.co_so_id,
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
      WHEN l.vacxin_id      = 3
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q1,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 3
      AND l.thu_tu_mui_tiem = 2
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q2,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 3
      AND l.thu_tu_mui_tiem = 3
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
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 2
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) bcg_ng,
   COUNT( DISTINCT
    CASE
      WHEN l.co_so_id = d.co_so_id
      AND lskh.KHANG_NGUYEN_ID = 3
      AND lskh.VGBSS_24H = 0
      THEN lskh.lich_su_tiem_id
      ELSE NULL
    END) vgb24_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id = d.co_so_id
      AND lskh.KHANG_NGUYEN_ID = 3
      AND lskh.VGBSS_24H = 1
      THEN lskh.lich_su_tiem_id
      ELSE NULL
    END) vgbs24_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 3
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q1_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 3
      AND l.thu_tu_mui_tiem = 2
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q2_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 3
      AND l.thu_tu_mui_tiem = 3
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q3_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 4
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )BL1_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 4
      AND l.thu_tu_mui_tiem = 2
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) BL2_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 4
      AND l.thu_tu_mui_tiem = 3
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )BL3_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 52
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )ipv_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 6
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )soi_ng
  FROM LICH_SU_TIEM_2 l
  JOIN DOI_TUONG_2 d
  ON l.doi_tuong_id = d.DOI_TUONG_2_ID
  AND EXISTS
    (SELECT 1 FROM cs_temp WHERE d.co_so_id = cs_temp.coso_id
    )
  JOIN LICH_SU_TIEM_KHANG_NGUYEN lskh on lskh.LICH_SU_TIEM_ID = l.LICH_SU_TIEM_ID  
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
  WHERE d.is_active                  = 0
  AND l.trang_thai_mui_tiem          = 2
  AND l.is_active                    = 0
  AND extract(YEAR FROM l.Ngay_tiem) = :P_Nam
  AND l.Ngay_Tiem                    < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
  GROUP BY d.co_so_id,
    TRUNC(l.NGAY_TIEM)
  UNION ALL
  SELECT l.co_so_id,
    TRUNC(l.NGAY_TIEM) ngay_tiem,
    0 bcg,
    0 vgb24,
    0 vgbs24,
    0 Q1,
    0 Q2,
    0 Q3,
    0 BL1,
    0 BL2,
    0 BL3,
    0 ipv,
    0 soi,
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
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 2
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) bcg_ng,
    COUNT( DISTINCT
    CASE
      WHEN lskh.KHANG_NGUYEN_ID = 3
      AND lskh.VGBSS_24H  = 0
      THEN lskh.lich_su_tiem_id
      ELSE NULL
    END) vgb24_ng,
    COUNT( DISTINCT
    CASE
      WHEN lskh.KHANG_NGUYEN_ID = 3
      AND lskh.VGBSS_24H  = 1
      THEN lskh.lich_su_tiem_id
      ELSE NULL
    END) vgbs24_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 3
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q1_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 3
      AND l.thu_tu_mui_tiem = 2
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q2_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 3
      AND l.thu_tu_mui_tiem = 3
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q3_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 4
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )BL1_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 4
      AND l.thu_tu_mui_tiem = 2
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) BL2_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 4
      AND l.thu_tu_mui_tiem = 3
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )BL3_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 52
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )ipv_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 6
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )soi_ng
  FROM LICH_SU_TIEM_2 l
  JOIN DOI_TUONG_2 d
  ON l.doi_tuong_id = d.DOI_TUONG_2_ID
  AND EXISTS
    (SELECT 1 FROM cs_temp WHERE cs_temp.coso_id = l.co_so_id
    )
  JOIN LICH_SU_TIEM_KHANG_NGUYEN lskh on lskh.LICH_SU_TIEM_ID = l.LICH_SU_TIEM_ID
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
  WHERE l.co_so_id                  != d.co_so_id
  AND l.is_active                    = 0
  AND l.trang_thai_mui_tiem          = 2
  AND d.is_active                    = 0
  AND extract(YEAR FROM l.Ngay_tiem) = :P_Nam
  AND l.Ngay_Tiem                    < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
  GROUP BY l.co_so_id,
    TRUNC(l.NGAY_TIEM)
  )
SELECT TENCOSO TEN_DIA_PHUONG,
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
            }
            else {
                // This variant differs from the LOAI_TY_LE 1 text in four ways. dt_1t keeps only
                // the range-based tcdd, tcdd_ng and dpv, with no polio columns. sodt counts births
                // in P_Nam minus 1 whatever the current year. Hepatitis B doses come from
                // l.vacxin_id 1 with l.VGBSS_24H, with no join to LICH_SU_TIEM_KHANG_NGUYEN that
                // could drop injections lacking an antigen row. The total row reads b.tcdd,
                // b.tcdd_ng and b.dpv directly; having no dt_1t row for ID 99999999999, those come
                // out as 0 there, and no SO_DU_BL columns are returned.
                baocao = @"WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap
  ("
                            + coso
                            + @"
  ),
  dt_1t AS
  (SELECT c.id ,
    SUM(
    CASE
      WHEN d.TIEM_CHUNG_DAY_DU           = 1
      AND trunc(d.NGAY_TIEM_CHUNG_DAY_DU) - trunc(d.ngay_sinh) < 365
      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
      THEN 1
      ELSE 0
    END) tcdd,
    SUM(
    CASE
      WHEN d.TIEM_CHUNG_DAY_DU = 1
      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
      THEN 1
      ELSE 0
    END) tcdd_ng,
    SUM(
    CASE
      WHEN d.TRE_DUOC_BAO_VE_UVSS                = 1
      AND TRUNC(d.ngay_sinh) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
      THEN 1
      ELSE 0
    END) dpv,
    SUM(
    CASE
      WHEN extract (YEAR FROM d.NGAY_SINH) = :P_Nam - 1
      THEN 1
      ELSE 0
    END) sodt
  FROM DOI_TUONG_2 d,
    cs_temp c
  WHERE d.co_so_id = c.COSO_ID
  AND d.is_active  = 0
    AND  NVL(d.NGUNG_THEO_DOI,0) = 0 
  GROUP BY c.id
  ),
  data_temp AS
  (SELECT d.co_so_id,
    TRUNC(l.NGAY_TIEM) ngay_tiem,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id = 2
       AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) bcg,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id = 1
      AND l.VGBSS_24H  = 0
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) vgb24,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id = 1
      AND l.VGBSS_24H  = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) vgbs24,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 3
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q1,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 3
      AND l.thu_tu_mui_tiem = 2
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q2,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 3
      AND l.thu_tu_mui_tiem = 3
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
      WHEN l.vacxin_id = 52
       AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )ipv,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id = 6
       AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )soi,
    0 tcdd,
    0 tcdd_ng,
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
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id = d.co_so_id
      AND l.vacxin_id = 2
       AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) bcg_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id = d.co_so_id
      AND l.vacxin_id = 1
      AND l.VGBSS_24H = 0
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) vgb24_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id = d.co_so_id
      AND l.vacxin_id = 1
      AND l.VGBSS_24H = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) vgbs24_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 3
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q1_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 3
      AND l.thu_tu_mui_tiem = 2
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q2_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 3
      AND l.thu_tu_mui_tiem = 3
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q3_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 4
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )BL1_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 4
      AND l.thu_tu_mui_tiem = 2
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) BL2_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id       = d.co_so_id
      AND l.vacxin_id       = 4
      AND l.thu_tu_mui_tiem = 3
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )BL3_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id = d.co_so_id
      AND l.vacxin_id = 52
       AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )ipv_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.co_so_id = d.co_so_id
      AND l.vacxin_id = 6
       AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )soi_ng
  FROM LICH_SU_TIEM_2 l
  JOIN DOI_TUONG_2 d
  ON l.doi_tuong_id = d.DOI_TUONG_2_ID
  and EXISTS
    (SELECT 1 FROM cs_temp WHERE d.co_so_id = cs_temp.coso_id
    )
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
  WHERE d.is_active   = 0
  AND l.trang_thai_mui_tiem          = 2
  AND l.is_active                    = 0
  AND extract(YEAR FROM l.Ngay_tiem) = :P_Nam
  AND l.Ngay_Tiem                    < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
  GROUP BY d.co_so_id,
    TRUNC(l.NGAY_TIEM)
  UNION ALL
  SELECT l.co_so_id,
    TRUNC(l.NGAY_TIEM) ngay_tiem,
    0 bcg,
    0 vgb24,
    0 vgbs24,
    0 Q1,
    0 Q2,
    0 Q3,
    0 BL1,
    0 BL2,
    0 BL3,
    0 ipv,
    0 soi,
    0 tcdd,
    0 tcdd_ng,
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
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id = 2
       AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) bcg_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id = 1
      AND l.VGBSS_24H  = 0
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) vgb24_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id = 1
      AND l.VGBSS_24H  = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) vgbs24_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 3
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q1_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 3
      AND l.thu_tu_mui_tiem = 2
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q2_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 3
      AND l.thu_tu_mui_tiem = 3
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) Q3_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 4
      AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )BL1_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 4
      AND l.thu_tu_mui_tiem = 2
      THEN l.lich_su_tiem_id
      ELSE NULL
    END) BL2_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id      = 4
      AND l.thu_tu_mui_tiem = 3
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )BL3_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id = 52
       AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )ipv_ng,
    COUNT( DISTINCT
    CASE
      WHEN l.vacxin_id = 6
       AND l.thu_tu_mui_tiem = 1
      THEN l.lich_su_tiem_id
      ELSE NULL
    END )soi_ng
  FROM LICH_SU_TIEM_2 l
  JOIN DOI_TUONG_2 d
  ON l.doi_tuong_id = d.DOI_TUONG_2_ID
  and EXISTS
    (SELECT 1 FROM cs_temp WHERE cs_temp.coso_id = l.co_so_id
    )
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
  WHERE l.co_so_id                    != d.co_so_id
  AND l.is_active                    = 0
  AND l.trang_thai_mui_tiem          = 2
  AND d.is_active                    = 0
  AND extract(YEAR FROM l.Ngay_tiem) = :P_Nam
  AND l.Ngay_Tiem                    < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
  GROUP BY l.co_so_id,
    TRUNC(l.NGAY_TIEM)
  )
SELECT TENCOSO TEN_DIA_PHUONG,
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
  NVL(b.tcdd,0) SO_TCDD,
  NVL(b.tcdd_ng,0) SO_TIEM_DU_8MUI,
  NVL(b.dpv,0) SO_TRE_DUOC_BAO_VE_UVSS,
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
    0 dpv,
    NVL(SUM(t.pu_nhe_tk),0) pu_nhe,
    NVL(SUM(t.pu_nang_tk),0) pu_nang
  FROM cs_temp t1
  LEFT JOIN data_temp t
  ON t1.coso_id = t.co_so_id
  AND t.ngay_tiem BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
  GROUP BY t1.tencoso,
    t1.id
  UNION ALL
  SELECT null TENCOSO,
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
    NVL(SUM(dpv),0) dpv,
    NVL(SUM(pu_nhe),0) pu_nhe,
    NVL(SUM(pu_nang),0) pu_nang
  FROM data_temp t
  ) a, dt_1t b
  where a.id = b.id (+)
ORDER BY a.id";
            }
            // All eight values are bound whichever branch built the text. Each SQL variant names
            // only some of them; the CAP_ID 0 text, for instance, uses none of the location
            // parameters. Adding a new bind name to the SQL therefore needs a matching Add here.
            DynamicParameters data = new DynamicParameters();
            // Read only by the single-facility subquery, which is chosen when CO_SO_ID is
            // positive.
            data.Add("P_COSO_ID", SearchParam.CO_SO_ID);
            // The SQL parses both dates with To_Date(..., 'DD/MM/RRRR'), so the values are
            // expected in day/month/year form. p_Tu_Ngay bounds the location rows, and truncated
            // to its year it opens every year-to-date window. The reaction join keeps reactions
            // from that January 1 onward. pu_nhe_TK and Pu_Nang_TK narrow these to the range for
            // the location rows, while the total row sums the wider pu_nhe and Pu_Nang.
            data.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            // p_Toi_Ngay becomes a midnight date, so injections are kept with Ngay_Tiem <
            // p_Toi_Ngay + 1 day. A dose given at 17:30 on the end day counts; one at 00:00 the
            // next day does not. Day-level tests elsewhere apply TRUNC to the column first for the
            // same reason.
            data.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            // P_Nam keeps only injections whose Ngay_Tiem falls in that year, so a range lying in
            // another year returns zero doses. It also picks the cohort for sodt. In the
            // LOAI_TY_LE 1 text, with P_Nam = N, a run during year N counts children born in N
            // minus 1, and a run in any other year counts those born in N. The other text always
            // counts N minus 1. The total row has no dt_1t match, so its sodt is 0.
            data.Add("P_NAM", SearchParam.YEAR);
            // Referenced by the CAP_ID 3 and CAP_ID 2 subqueries.
            data.Add("P_TINH_ID", SearchParam.TINH_ID);
            data.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            data.Add("P_XA_ID", SearchParam.XA_ID);
            data.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            // The Oracle (+) in the final WHERE makes dt_1t the optional side of the join. Every
            // location row and the total row therefore survive, and a location with no followed
            // children gets its dt_1t-based figures from NVL as 0. The final SELECT's aliases,
            // such as TEN_DIA_PHUONG, DPT1_CS and SO_TCDD, are the names the rows are returned
            // under.
            var re = Query<TCTEMau02TCMR>(baocao, data, commandType: CommandType.Text).ToList();
            // The total row comes from an aggregate SELECT with no GROUP BY, so the query returns
            // it even when no location matches or data_temp is empty. ORDER BY a.id puts it last
            // as long as real location IDs stay below 99999999999.
            return re != null ? re : new List<TCTEMau02TCMR>();
        }
    }
}
