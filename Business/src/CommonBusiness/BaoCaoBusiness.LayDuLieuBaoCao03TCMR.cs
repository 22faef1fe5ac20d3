/*
 * Builds and runs an Oracle report query that picks a set of vaccination facilities for the
 * requested level, counts tracked children by birth year and completed doses by vaccine and dose
 * order, and returns one row per place plus a total row keyed 9999999999. The method first chooses
 * the facility subquery from CO_SO_ID or CAP_ID. It then splices that subquery into one of two
 * near-identical query texts chosen by LOAI_TY_LE. Finally it binds the search values through
 * Dapper and maps the rows to TCTEMau03TCMR.
 */
using System.Linq;
using System.Collections.Generic;
using Business.Business;
using DAL;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using MongoDB.Driver;
using System.Web.UI.WebControls;
using DAL.Mongo;
using Dapper;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Lop xu ly cac nghiep vu dung chung
    /// </summary>
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        #region So dang ky tiem chong vac xin
        /// <summary>
        /// Each row's ID and TEN_DIA_PHUONG come from the facility subquery, so facilities that
        /// share an ID are summed into one row. Places with no subjects or doses still appear with
        /// zeros, because every count is outer-joined to cs_temp and wrapped in NVL.
        /// </summary>
        public List<TCTEMau03TCMR> LayDuLieuBaoCao_03TCMR(BaoCaoSearchBO SearchParam)
        {
            // Holds the facility subquery. It must return three columns in the order COSO_ID,
            // name, ID, because cs_temp unions it with a three-column sentinel row and the final
            // select reads c.TENCOSO and c.id.
            string query_coso = "";
            // A positive CO_SO_ID wins over CAP_ID, so a single facility is reported even when a
            // level is also set.
            if(SearchParam.CO_SO_ID>0)
            {
                // Single facility: its XA_ID becomes the grouping ID, so the report has one row
                // for it plus the total row.
                query_coso = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.COSO_ID = :P_COSO_ID";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                // Level 3 lists each facility in the given district and province with PHANLOAI 0
                // and HINHTHUC 4, keyed by its XA_ID. Facilities sharing an XA_ID are merged into
                // one output row.
                query_coso = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND HUYEN_ID    = :P_HUYEN_ID
                              AND TINH_ID = :P_TINH_ID
                              AND PHANLOAI    = 0
                              AND HINHTHUC = 4
                              --AND COSOTIEMCHUNG.COSO_ID = :P_COSO_ID";

            }
            else if (SearchParam.CAP_ID == 2)
            {
                // Level 2 joins facilities to HUYEN so that every facility of the province is
                // labelled with its district. The outer GROUP BY on ID then sums all facilities of
                // a district into a single row.
                query_coso = @"SELECT COSOTIEMCHUNG.COSO_ID,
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
                // Level 1 groups facilities by province, limited to provinces whose VUNG_MIEN
                // equals the bound region id.
                query_coso = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";
            }
            else if (SearchParam.CAP_ID == 0)
            {
                // Level 0 takes every active province, with no region filter. If CAP_ID matches
                // none of these levels and CO_SO_ID is not positive, query_coso stays empty.
                query_coso = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";
            }

            // The two query texts differ only in how the soi2 columns count doses, so a change to
            // one usually has to be copied to the other.
            string query = "";
            // With LOAI_TY_LE 1, vaccine 10 dose 1 also counts toward soi2 and soi2_CS, alongside
            // vaccine 6 dose 2. The other branch counts only vaccine 6 dose 2.
            if (SearchParam.LOAI_TY_LE == 1)
            {
                // cs_temp adds a sentinel facility 9999999999 with no name. dt_temp counts, per
                // facility, active subjects whose NGUNG_THEO_DOI is null or 0, split by birth
                // year. data_temp counts doses with trang_thai_mui_tiem 2 per facility and day, in
                // two parts. The first part covers subjects managed by the facility wherever they
                // were dosed: the plain columns take every such dose, and the _CS columns take it
                // only when it was given at the subject's own facility. The second part covers
                // subjects from other facilities dosed here, and these add to the _CS columns
                // only.
                query = @"WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap
  (" + query_coso + @"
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
  AND  NVL(d.NGUNG_THEO_DOI,0) = 0 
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
      AND l.co_so_id   = c.coso_id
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
  WHERE ngay_tiem BETWEEN to_date(:p_Tu_Ngay,'dd/mm/rrrr') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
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
            }
            else
            {
                // Dose dates are read from the first day of TU_NGAY's year up to the end of
                // TOI_NGAY. The per-facility branch of dt then keeps only TU_NGAY to TOI_NGAY,
                // while the 9999999999 branch sums data_temp without that filter. So the total row
                // carries counts from the start of that year across all listed facilities. dt and
                // dt_temp each hold one row per coso_id, so outer-joining both to cs_temp does not
                // multiply counts. ORDER BY 1 sorts by ID, which puts the sentinel after any
                // smaller ID.
                query = @"WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap
  (" + query_coso + @"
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
  AND  NVL(d.NGUNG_THEO_DOI,0) = 0 
  GROUP BY c.COSO_ID
  ),
  data_temp AS
  (
  -- Dia ban quan ly
  SELECT c.coso_id,
    TRUNC(l.ngay_tiem) ngay_tiem,
    SUM(
    CASE
      WHEN l.vacxin_id      = 6
      AND l.thu_tu_mui_tiem = 2
      THEN 1
      ELSE 0
    END) soi2,
    SUM(
    CASE
      WHEN l.vacxin_id      = 6
      AND l.thu_tu_mui_tiem = 2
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
      WHEN l.vacxin_id      = 6
      AND l.thu_tu_mui_tiem = 2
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
      AND l.co_so_id   = c.coso_id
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
  WHERE ngay_tiem BETWEEN to_date(:p_Tu_Ngay,'dd/mm/rrrr') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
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
            }
            // All eight values are bound on every call, whichever subquery was chosen. The SQL
            // parses TU_NGAY and TOI_NGAY with to_date in day/month/year order, so text values
            // must arrive in that form.
            DynamicParameters par = new DynamicParameters();
            // P_COSO_ID is the filter of the single-facility subquery.
            par.Add("P_COSO_ID", SearchParam.CO_SO_ID);
            par.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            par.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            // P_NAM drives the birth-year buckets. For YEAR Y, te18 counts births in Y-1, which
            // feeds SO_TRE_18_THANG and SO_DOI_TUONG_TIEM_VNNB_1_2. te24 counts births in Y-2,
            // which feeds SO_DOI_TUONG_TIEM_VNNB_3 and SO_DOI_TUONG_TIEM_THUONG_HAN.
            par.Add("P_NAM", SearchParam.YEAR);
            // TINH_ID is used by levels 3 and 2; HUYEN_ID is used only by level 3.
            par.Add("P_TINH_ID", SearchParam.TINH_ID);
            par.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            par.Add("P_XA_ID", SearchParam.XA_ID);
            // VUNG_MIEN_ID is read only by the level 1 subquery.
            par.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            // Dapper fills TCTEMau03TCMR by matching column aliases to member names. Renaming an
            // alias in either query text changes which member receives the value.
            var list = Query<TCTEMau03TCMR>(query, par).ToList();
            if (list != null)
                return list;
            return new List<TCTEMau03TCMR>();
        }
        #endregion
    }
}
