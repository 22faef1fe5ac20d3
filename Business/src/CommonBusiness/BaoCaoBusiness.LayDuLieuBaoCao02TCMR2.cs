/*
 * Builds a per-site report of vaccinations, post-injection reactions and full-vaccination counts
 * from one Oracle query run through the base class's Query. The method first picks a
 * site-selection subquery from the search input and splices it in as the cs_temp common table
 * expression. It then binds the search values as named parameters. Inside the query, dt_1t totals
 * subject-level flags per site, data_temp counts shots and reactions per site and day, and the
 * final select joins the two per site and appends one totals row. The result holds one row per
 * site name and id in cs_temp, plus that totals row.
 */
using Business.Business;
using System.Collections.Generic;
using System.Linq;

using Dapper;
using System.Data;
using Business.CommonBusiness.BaoCao;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// CoSoId and CapId choose the site set, Year (P_Nam) limits shots to one calendar year,
        /// and TuNgay/ToiNgay bound the reporting period. Per-site columns cover the period only.
        /// The totals row is cumulative: its shot counts run from 1 January of P_Nam and its
        /// completion and reaction counts from 1 January of the from-date's year, both up to the
        /// to-date. So the last row is a year-to-date figure, not the sum of the site rows above
        /// it.
        /// </summary>
        public List<TCTEMau02TCMR> LayDuLieuBaoCao_02TCMR_2(GetTcte02InputViewBO SearchParam)
        {
            // The text chosen here becomes the body of cs_temp. It must return COSO_ID, TENCOSO
            // and an ID column, because the query later joins on cs_temp.coso_id and groups by
            // t1.id and tencoso. Only the two branches below fill it.
            string filter_coSo = "";
            // A specific site takes precedence over the level check. The site id is compared
            // against COSO_ID, and XA_ID is returned as ID, so output rows are keyed and joined by
            // that column.
            if (SearchParam.CoSoId > 0)
            {
                // Takes the active (IS_ACTIVE = 0) row for the requested site, bound through
                // :P_COSO_ID. HUYEN_ID and TINH_ID are not tested in this mode.
                filter_coSo = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.COSO_ID = :P_COSO_ID";
            }
            else if (SearchParam.CapId == 3)
            {
                // Takes every active site with matching HUYEN_ID and TINH_ID, PHANLOAI = 0 and
                // HINHTHUC = 4. Here ID is the site's own COSO_ID, so each site becomes its own
                // report row and dt_1t matches it one to one.
                filter_coSo = @"SELECT COSO_ID,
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

            // The query's date tests take the form TRUNC(x) >= To_Date(:p_Tu_Ngay) and TRUNC(x) <
            // To_Date(:p_Toi_Ngay) + 1, which includes the whole to-date. For 01/03/2024 to
            // 31/03/2024 the upper bound is 01/04/2024, so an event at 31/03/2024 23:00 counts.
            // TRUNC(To_Date(:p_Tu_Ngay),'year') moves the lower bound to 1 January of that year,
            // e.g. 15/03/2024 becomes 01/01/2024; this gives the year-to-date variants.
            string sql = "";
            // dt_1t joins each active subject in DOI_TUONG_2 to cs_temp on the subject's COSO_ID
            // and groups by cs_temp's id. Each _tk column counts within the period, and its
            // unsuffixed twin counts year to date. tcdd needs TIEM_CHUNG_DAY_DU = 1 with
            // completion fewer than 365 days after birth, tcdd_ng drops that age test, and dpv
            // counts TRE_DUOC_BAO_VE_UVSS = 1 by birth date instead of completion date.
            sql = @"WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap
                  (" + filter_coSo + @"
                  ),
                 dt_1t AS
                  (SELECT c.id ,
                    SUM(
                    CASE
                      WHEN d.TIEM_CHUNG_DAY_DU                                 = 1
                      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU)                      - TRUNC(d.ngay_sinh) < 365
                      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') 
                      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN 1
                      ELSE 0
                    END) tcdd_tk,
                    SUM(
                    CASE
                      WHEN d.TIEM_CHUNG_DAY_DU = 1
                      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') 
                      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN 1
                      ELSE 0
                    END) tcdd_ng_tk,
                    SUM(
                    CASE
                      WHEN d.TRE_DUOC_BAO_VE_UVSS = 1
                      AND TRUNC(d.ngay_sinh) >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') 
                      AND TRUNC(d.ngay_sinh) < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN 1
                      ELSE 0
                    END) dpv_tk,
                    SUM(
                    CASE
                      WHEN d.TIEM_CHUNG_DAY_DU                                 = 1
                      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU)                    - TRUNC(d.ngay_sinh) < 365
                      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) >= TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') 
                      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN 1
                      ELSE 0
                    END) tcdd,
                    SUM(
                    CASE
                      WHEN d.TIEM_CHUNG_DAY_DU = 1
                      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) >= TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') 
                      AND TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN 1
                      ELSE 0
                    END) tcdd_ng,
                    SUM(
                    CASE
                      WHEN d.TRE_DUOC_BAO_VE_UVSS = 1
                      AND TRUNC(d.ngay_sinh) >= TRUNC(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') 
                      AND TRUNC(d.ngay_sinh) < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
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
                      WHEN Phan_Ung_Cha_Id = 2 AND TRUNC(Lsst.Ngay_Phan_Ung) >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND TRUNC(Lsst.Ngay_Phan_Ung) < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) pu_nhe_TK,
                    COUNT(DISTINCT
                    CASE
                      WHEN Phan_Ung_Cha_Id = 3 AND TRUNC(Lsst.Ngay_Phan_Ung) >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND TRUNC(Lsst.Ngay_Phan_Ung) < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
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
                  LEFT JOIN Theo_Doi_Sau_Tiem St
                  ON l.Ke_Hoach_Tiem_Id = St.Ke_Hoach_Tiem_Id
                  AND l.Doi_Tuong_Id    = St.Doi_Tuong_Id
                  AND 0                 = St.Is_Active
                  LEFT JOIN Lich_Su_Phan_Ung_Sau_Tiem Lsst
                  ON St.Theo_Doi_Sau_Tiem_Id = Lsst.Theo_Doi_Sau_Tiem_Id
                  AND 0                      = Lsst.Is_Active
                  AND TRUNC(Lsst.Ngay_Phan_Ung) >= trunc(To_Date(:p_Tu_Ngay, 'DD/MM/RRRR'),'year') AND TRUNC(Lsst.Ngay_Phan_Ung) < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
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
                      WHEN Phan_Ung_Cha_Id = 2 AND TRUNC(Lsst.Ngay_Phan_Ung) >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND TRUNC(Lsst.Ngay_Phan_Ung) < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) pu_nhe_TK,
                    COUNT(DISTINCT
                    CASE
                      WHEN Phan_Ung_Cha_Id = 3 AND TRUNC(Lsst.Ngay_Phan_Ung) >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND TRUNC(Lsst.Ngay_Phan_Ung) < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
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
                      LEFT JOIN Theo_Doi_Sau_Tiem St
                  ON l.Ke_Hoach_Tiem_Id = St.Ke_Hoach_Tiem_Id
                  AND l.Doi_Tuong_Id    = St.Doi_Tuong_Id
                  AND 0                 = St.Is_Active
                  LEFT JOIN Lich_Su_Phan_Ung_Sau_Tiem Lsst
                  ON St.Theo_Doi_Sau_Tiem_Id = Lsst.Theo_Doi_Sau_Tiem_Id
                  AND 0                      = Lsst.Is_Active
                  AND TRUNC(Lsst.Ngay_Phan_Ung) >= TRUNC(to_date(:p_Tu_Ngay,'dd/mm/rrrr'),'year') AND TRUNC(Lsst.Ngay_Phan_Ung) < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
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
                    0 dpv,
                    NVL(SUM(t.pu_nhe_tk),0) pu_nhe,
                    NVL(SUM(t.pu_nang_tk),0) pu_nang
                  FROM cs_temp t1
                  LEFT JOIN data_temp t
                  ON t1.coso_id = t.co_so_id
                  AND t.ngay_tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND t.ngay_tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + 1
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
                    NVL(SUM(dpv),0) dpv,
                    NVL(SUM(pu_nhe),0) pu_nhe,
                    NVL(SUM(pu_nang),0) pu_nang
                  FROM data_temp t
                  ) a,
                  dt_1t b
                WHERE a.id = b.id (+)
                ORDER BY a.id";
            // Every search value is bound whichever mode was chosen. The query reads P_COSO_ID
            // only in single-site mode and P_HUYEN_ID and P_TINH_ID only in level-3 mode, while
            // P_TU_NGAY, P_TOI_NGAY and P_NAM appear in every mode.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_COSO_ID", SearchParam.CoSoId);
            // The query passes p_Tu_Ngay and p_Toi_Ngay through To_Date with the DD/MM/RRRR mask,
            // so these values are read in day/month/year order.
            parameters.Add("P_TU_NGAY", SearchParam.TuNgay);
            parameters.Add("P_TOI_NGAY", SearchParam.ToiNgay);
            // P_NAM is compared with the extracted calendar year of shot dates, birth dates and
            // the server date, so a two-digit year would match nothing.
            parameters.Add("P_NAM", SearchParam.Year);
            parameters.Add("P_TINH_ID", SearchParam.TinhId);
            parameters.Add("P_HUYEN_ID", SearchParam.HuyenId);
            parameters.Add("P_XA_ID", SearchParam.XaId);

            // Rows come back under the final select's aliases (TEN_DIA_PHUONG, BCG, DPT1_CS and so
            // on), with site rows first in id order and the totals row last.
            var rd = this.Query<TCTEMau02TCMR>(sql, parameters, null, true, null, CommandType.Text).ToList();

            // An empty result comes back from ToList as an empty list and is returned as is.
            if (rd != null) return rd;

            return new List<TCTEMau02TCMR>();

        }
    }
}
