/*
 * Builds and runs one Oracle query that reports, for each locality and warehouse, the stock of
 * every active item with TCMR = 1 as of the end of a chosen month. It then reshapes the flat rows
 * into one entry per warehouse, each with its item list. The query's CTEs have separate roles:
 * tbl1 picks the facilities and their warehouses at the selected level, and tbl2 lists the items.
 * tbl3 computes the running balance held at each facility's own warehouse, and tbl4 the balance
 * held by facilities whose parent is at that level. SearchParam.VUNG_MIEN_ID decides the level in
 * several places, and those branches must stay in step so that the parent filter in tbl4 matches
 * the rows of tbl1.
 */
using System;
using System.Collections.Generic;
using Business.Business;
using Model;
using Dapper;
using System.Linq;
using System.Text;
using NPOI.Util;
using System.Globalization;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// baocao
        /// </summary>
        public List<SoLieuBomKimTiemBO> BaoCaoTonVacxinVaVatTu(BaoCaoSearchBO SearchParam)
        {
            // Collects the bind values. Every placeholder in the SQL text has its own name
            // (pTOI_NGAY1..4, pVUNG_MIEN_ID1..3), so a new placeholder needs a matching p.Add
            // under a new name.
            DynamicParameters p = new DynamicParameters();
            StringBuilder str = new StringBuilder();
            // Finds the last day of the requested month; THANG_NAM must be exactly "MM/yyyy" or
            // ParseExact throws. For "04/…" the parse gives the 1st of April, AddMonths(1) gives
            // the 1st of May and AddDays(-1) gives the 30th of April; for "02/…" in a leap year
            // the result is the 29th.
            DateTime maxdate = DateTime.ParseExact(SearchParam.THANG_NAM, "MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1);
            DateTime current = DateTime.Now.Date;
            // The cut-off is the earlier of today and that month end, so a report for the current
            // or a future month counts transactions only up to today. It is passed as text and
            // turned back into a date by to_date with the matching 'DD/MM/YYYY' mask.
            String toDate = current < maxdate ? current.ToString("dd/MM/yyyy") : maxdate.ToString("dd/MM/yyyy");
            str.Append("WITH tbl1 AS ");
            // A region id other than -1 or 0 narrows the report to one region and labels rows by
            // province name. With -1 or 0, every region is reported and rows are labelled by
            // region name. Both branches alias to DIA_PHUONG_ID and TEN_DIA_PHUONG, so the rest of
            // the query is the same either way.
            if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
            {
                str.Append("  (SELECT t.TINH_ID DIA_PHUONG_ID, ");
                str.Append("    t.TENTINH TEN_DIA_PHUONG, ");
            }
            else
            {
                str.Append("  (SELECT v.VUNG_MIEN_ID DIA_PHUONG_ID, ");
                str.Append("    v.TEN_VUNG_MIEN TEN_DIA_PHUONG, ");
            }
            // KHO comes from a LEFT JOIN. A facility with no active warehouse still gives a row,
            // with a null KHO_ID, and a facility with several active warehouses gives one row per
            // warehouse.
            str.Append("    k.KHO_ID, ");
            str.Append("    cs.COSO_ID ");
            str.Append("  FROM COSOTIEMCHUNG cs ");
            str.Append("  LEFT JOIN KHO k ");
            str.Append("  ON k.IS_ACTIVE      = 0 ");
            str.Append("  AND k.CO_SO_QUAN_LY = cs.COSO_ID ");
            str.Append("  LEFT JOIN VUNG_MIEN v ");
            str.Append("  ON v.IS_ACTIVE     = 0 ");
            str.Append("  AND v.VUNG_MIEN_ID = cs.VUNG_MIEN_ID ");
            str.Append("  LEFT JOIN tinh t ");
            str.Append("  ON t.IS_ACTIVE = 0 ");
            str.Append("  AND t.TINH_ID  = cs.TINH_ID ");
            str.Append("  LEFT JOIN huyen h ");
            str.Append("  ON h.IS_ACTIVE = 0 ");
            str.Append("  AND h.HUYEN_ID = cs.HUYEN_ID ");
            str.Append("  LEFT JOIN xa x ");
            str.Append("  ON x.IS_ACTIVE    = 0 ");
            str.Append("  AND x.XA_ID       = cs.XA_ID ");
            // Only active facilities with PHANLOAI = 0 and LINH_VUC = 1 are listed. The same
            // filters recur in tbl3 and tbl4, so the balances are computed over the same kind of
            // facility.
            str.Append("  WHERE cs.PHANLOAI = 0 ");
            str.Append("  AND cs.LINH_VUC   = 1 ");
            str.Append("  AND cs.IS_ACTIVE  = 0 ");
            // Same region test as above: the selected level is HINHTHUC = 2 inside the given
            // region, otherwise HINHTHUC = 1 everywhere.
            if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
            {
                str.Append("  AND cs.HINHTHUC   = 2 ");
                str.Append("  AND cs.VUNG_MIEN_ID  = :pVUNG_MIEN_ID1 ");
                p.Add("pVUNG_MIEN_ID1", SearchParam.VUNG_MIEN_ID);
            }
            else
                str.Append("  AND cs.HINHTHUC   = 1 ");
            str.Append("  ), ");
            #region tbl2
            // tbl2 is the item list. Every row of tbl1 is later paired with every row here.
            str.Append("  tbl2 AS ");
            str.Append("  (SELECT vt.VAT_TU_ID, ");
            str.Append("    vt.TEN_VAT_TU, ");
            str.Append("    vt.STT_TCMR ");
            str.Append("  FROM VAT_TU vt ");
            str.Append("  WHERE vt.TCMR    = 1 ");
            str.Append("  AND vt.IS_ACTIVE = 0 ");
            str.Append("  ) , ");
            #endregion tbl2
            #region tbl3
            // tbl3 is the balance per warehouse, item and facility up to the cut-off. The inner
            // UNION has an incoming half and an outgoing half, and the outer SUM adds them.
            // Example: 100 received through types 1 and 2 and 30 issued through type 5 give rows
            // of 100 and -30, so TON_CO_SO is 70.
            str.Append("  tbl3 AS ");
            str.Append("  (SELECT x.KHO_ID, ");
            str.Append("    x.VAT_TU_ID, ");
            str.Append("    x.COSO_ID, ");
            str.Append("    SUM(x.TON_CO_SO) TON_CO_SO ");
            str.Append("  FROM ");
            str.Append("    (SELECT k.KHO_ID, ");
            str.Append("      gdvt.VAT_TU_ID, ");
            str.Append("      cs.COSO_ID, ");
            str.Append("      SUM( ");
            str.Append("      CASE ");
            // Incoming half: transaction types 1, 2 and 3 add their quantity to the receiving
            // warehouse (KHO_NHAP). The WHERE below already limits the types to this set, so the
            // CASE never reaches ELSE 0.
            str.Append("        WHEN gd.LOAI_GIAO_DICH IN (1,2,3) ");
            str.Append("        THEN gdvt.SO_LUONG ");
            str.Append("        ELSE 0 ");
            str.Append("      END) TON_CO_SO ");
            str.Append("    FROM GIAO_DICH gd ");
            str.Append("    JOIN GIAO_DICH_VAT_TU gdvt ");
            str.Append("    ON gdvt.IS_ACTIVE     = 0 ");
            str.Append("    AND gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID ");
            str.Append("    JOIN VAT_TU vt ");
            str.Append("    ON vt.IS_ACTIVE  = 0 ");
            str.Append("    AND vt.VAT_TU_ID = gdvt.VAT_TU_ID ");
            str.Append("    JOIN KHO k ");
            str.Append("    ON k.IS_ACTIVE = 0 ");
            // Only warehouses with LOAI_KHO = 0 are counted.
            str.Append("    AND k.LOAI_KHO = 0 ");
            str.Append("    AND k.KHO_ID   = gd.KHO_NHAP ");
            str.Append("    JOIN COSOTIEMCHUNG cs ");
            str.Append("    ON k.CO_SO_QUAN_LY = cs.COSO_ID ");
            str.Append("    AND cs.IS_ACTIVE   = 0 ");
            str.Append("    AND cs.PHANLOAI    = 0 ");
            str.Append("    AND cs.LINH_VUC    = 1 ");
            // The CASE returns the facility's own HINHTHUC only when it is 3, 2 or 1 and the
            // matching district, province or region row exists and is active. Otherwise it yields
            // NULL, the equality is not true, and that facility's transactions are left out of the
            // balance.
            str.Append("    AND cs.HINHTHUC    = ( ");
            str.Append("      CASE ");
            str.Append("        WHEN cs.HINHTHUC = 3 ");
            str.Append("        AND EXISTS ");
            str.Append("          (SELECT * FROM HUYEN WHERE is_active =0 AND huyen_id = cs.huyen_id ");
            str.Append("          ) ");
            str.Append("        THEN 3 ");
            str.Append("        WHEN cs.HINHTHUC = 2 ");
            str.Append("        AND EXISTS ");
            str.Append("          (SELECT * FROM TINH WHERE is_active =0 AND tinh_id = cs.tinh_id ");
            str.Append("          ) ");
            str.Append("        THEN 2 ");
            str.Append("        WHEN cs.HINHTHUC = 1 ");
            str.Append("        AND EXISTS ");
            str.Append("          (SELECT * ");
            str.Append("          FROM VUNG_MIEN ");
            str.Append("          WHERE is_active  =0 ");
            str.Append("          AND vung_mien_id = cs.vung_mien_id ");
            str.Append("          ) ");
            str.Append("        THEN 1 ");
            str.Append("      END) ");
            str.Append("    WHERE gd.IS_ACTIVE            = 0 ");
            // TRUNC drops the time part of the transaction date, so every transaction on the
            // cut-off day is included.
            str.Append("    AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY1, 'DD/MM/YYYY') ");
            p.Add("pTOI_NGAY1", toDate);
            str.Append("    AND gd.loai_giao_dich        IN (1, 2, 3) ");
            // Limits the counted warehouses to those managed by facilities with PHANLOAI 0 and
            // LINH_VUC 1, at any level.
            str.Append("    AND k.CO_SO_QUAN_LY          IN ");
            str.Append("      (SELECT COSO_ID ");
            str.Append("      FROM COSOTIEMCHUNG ");
            str.Append("      WHERE PHANLOAI = 0 ");
            str.Append("      AND IS_ACTIVE  = 0 ");
            str.Append("      AND LINH_VUC   = 1 ");
            str.Append("      ) ");
            str.Append("    GROUP BY k.KHO_ID, ");
            str.Append("      gdvt.VAT_TU_ID, ");
            str.Append("      cs.COSO_ID ");
            str.Append("    UNION ");
            // Outgoing half: types 4 to 8 are summed against the issuing warehouse (KHO_XUAT) and
            // negated, so they subtract in the outer SUM.
            str.Append("    SELECT k.KHO_ID, ");
            str.Append("      gdvt.VAT_TU_ID, ");
            str.Append("      cs.COSO_ID, ");
            str.Append("      -SUM( ");
            str.Append("      CASE ");
            str.Append("        WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) ");
            str.Append("        THEN gdvt.SO_LUONG ");
            str.Append("        ELSE 0 ");
            str.Append("      END) TON_CO_SO ");
            str.Append("    FROM GIAO_DICH gd ");
            str.Append("    JOIN GIAO_DICH_VAT_TU gdvt ");
            str.Append("    ON gdvt.IS_ACTIVE     = 0 ");
            str.Append("    AND gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID ");
            str.Append("    JOIN VAT_TU vt ");
            str.Append("    ON vt.IS_ACTIVE  = 0 ");
            str.Append("    AND vt.VAT_TU_ID = gdvt.VAT_TU_ID ");
            str.Append("    JOIN KHO k ");
            str.Append("    ON k.IS_ACTIVE = 0 ");
            str.Append("    AND k.LOAI_KHO = 0 ");
            str.Append("    AND k.KHO_ID   = gd.KHO_XUAT ");
            str.Append("    JOIN COSOTIEMCHUNG cs ");
            str.Append("    ON k.CO_SO_QUAN_LY = cs.COSO_ID ");
            str.Append("    AND cs.IS_ACTIVE   = 0 ");
            str.Append("    AND cs.PHANLOAI    = 0 ");
            str.Append("    AND cs.LINH_VUC    = 1 ");
            str.Append("    AND cs.HINHTHUC    = ( ");
            str.Append("      CASE ");
            str.Append("        WHEN cs.HINHTHUC = 3 ");
            str.Append("        AND EXISTS ");
            str.Append("          (SELECT * FROM HUYEN WHERE is_active =0 AND huyen_id = cs.huyen_id ");
            str.Append("          ) ");
            str.Append("        THEN 3 ");
            str.Append("        WHEN cs.HINHTHUC = 2 ");
            str.Append("        AND EXISTS ");
            str.Append("          (SELECT * FROM TINH WHERE is_active =0 AND tinh_id = cs.tinh_id ");
            str.Append("          ) ");
            str.Append("        THEN 2 ");
            str.Append("        WHEN cs.HINHTHUC = 1 ");
            str.Append("        AND EXISTS ");
            str.Append("          (SELECT * ");
            str.Append("          FROM VUNG_MIEN ");
            str.Append("          WHERE is_active  =0 ");
            str.Append("          AND vung_mien_id = cs.vung_mien_id ");
            str.Append("          ) ");
            str.Append("        THEN 1 ");
            str.Append("      END) ");
            str.Append("    WHERE gd.IS_ACTIVE            = 0 ");
            str.Append("    AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY2, 'DD/MM/YYYY') ");
            p.Add("pTOI_NGAY2", toDate);
            str.Append("    AND gd.loai_giao_dich        IN (4,5,6,7,8) ");
            str.Append("    AND k.CO_SO_QUAN_LY          IN ");
            str.Append("      (SELECT COSO_ID ");
            str.Append("      FROM COSOTIEMCHUNG ");
            str.Append("      WHERE PHANLOAI = 0 ");
            str.Append("      AND IS_ACTIVE  = 0 ");
            str.Append("      AND LINH_VUC   = 1 ");
            str.Append("      ) ");
            str.Append("    GROUP BY k.KHO_ID, ");
            str.Append("      gdvt.VAT_TU_ID, ");
            str.Append("      cs.COSO_ID ");
            str.Append("    ) x ");
            // The outer grouping merges the incoming and outgoing rows for the same warehouse,
            // item and facility into one net figure. A warehouse with only issues ends up
            // negative.
            str.Append("  GROUP BY x.KHO_ID, ");
            str.Append("    x.VAT_TU_ID, ");
            str.Append("    x.COSO_ID ");
            str.Append("  ), ");
            #endregion tbl3
            #region tbl4
            // tbl4 is the net balance per item, summed over all warehouses of child facilities and
            // keyed by the parent facility (COSO_ID_CHA) rather than by warehouse. The balancing
            // rules match tbl3; only the set of qualifying facilities differs.
            str.Append("  tbl4 AS ");
            str.Append("  (SELECT y.VAT_TU_ID, ");
            str.Append("    y.COSO_ID_CHA, ");
            str.Append("    SUM(y.TON_TUYEN_DUOI) TON_TUYEN_DUOI ");
            str.Append("  FROM ");
            str.Append("    (SELECT gdvt.VAT_TU_ID, ");
            str.Append("      cs.COSO_ID_CHA, ");
            str.Append("      SUM( ");
            str.Append("      CASE ");
            str.Append("        WHEN gd.LOAI_GIAO_DICH IN (1,2,3) ");
            str.Append("        THEN gdvt.SO_LUONG ");
            str.Append("        ELSE 0 ");
            str.Append("      END) TON_TUYEN_DUOI ");
            str.Append("    FROM GIAO_DICH gd ");
            str.Append("    JOIN GIAO_DICH_VAT_TU gdvt ");
            str.Append("    ON gdvt.IS_ACTIVE     = 0 ");
            str.Append("    AND gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID ");
            str.Append("    JOIN VAT_TU vt ");
            str.Append("    ON vt.IS_ACTIVE  = 0 ");
            str.Append("    AND vt.VAT_TU_ID = gdvt.VAT_TU_ID ");
            str.Append("    JOIN KHO k ");
            str.Append("    ON k.IS_ACTIVE = 0 ");
            str.Append("    AND k.LOAI_KHO = 0 ");
            str.Append("    AND k.KHO_ID   = gd.KHO_NHAP ");
            str.Append("    JOIN COSOTIEMCHUNG cs ");
            str.Append("    ON k.CO_SO_QUAN_LY = cs.COSO_ID ");
            str.Append("    AND cs.IS_ACTIVE   = 0 ");
            str.Append("    AND cs.PHANLOAI    = 0 ");
            str.Append("    AND cs.LINH_VUC    = 1 ");
            str.Append("    AND cs.HINHTHUC    = ( ");
            str.Append("      CASE ");
            str.Append("        WHEN cs.HINHTHUC = 3 ");
            str.Append("        AND EXISTS ");
            str.Append("          (SELECT * FROM HUYEN WHERE is_active =0 AND huyen_id = cs.huyen_id ");
            str.Append("          ) ");
            str.Append("        THEN 3 ");
            str.Append("        WHEN cs.HINHTHUC = 2 ");
            str.Append("        AND EXISTS ");
            str.Append("          (SELECT * FROM TINH WHERE is_active =0 AND tinh_id = cs.tinh_id ");
            str.Append("          ) ");
            str.Append("        THEN 2 ");
            str.Append("        WHEN cs.HINHTHUC = 1 ");
            str.Append("        AND EXISTS ");
            str.Append("          (SELECT * ");
            str.Append("          FROM VUNG_MIEN ");
            str.Append("          WHERE is_active  =0 ");
            str.Append("          AND vung_mien_id = cs.vung_mien_id ");
            str.Append("          ) ");
            str.Append("        THEN 1 ");
            str.Append("      END) ");
            str.Append("    WHERE gd.IS_ACTIVE            = 0 ");
            str.Append("    AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY3, 'DD/MM/YYYY') ");
            p.Add("pTOI_NGAY3", toDate);
            str.Append("    AND gd.loai_giao_dich        IN (1, 2, 3) ");
            // Keeps only children whose parent is a facility at the selected level. It uses the
            // same region branch as tbl1, so the parent ids here line up with COSO_ID in tbl1.
            str.Append("    AND cs.COSO_ID_CHA           IN ");
            str.Append("      (SELECT COSO_ID ");
            str.Append("      FROM COSOTIEMCHUNG ");
            str.Append("      WHERE PHANLOAI = 0 ");
            str.Append("      AND IS_ACTIVE  = 0 ");
            if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
            {
                str.Append("      AND HINHTHUC   = 2 ");
                str.Append("  AND VUNG_MIEN_ID  = :pVUNG_MIEN_ID2 ");
                p.Add("pVUNG_MIEN_ID2", SearchParam.VUNG_MIEN_ID);
            }
            else
                str.Append("      AND HINHTHUC   = 1 ");
            str.Append("      AND LINH_VUC   = 1 ");
            str.Append("      ) ");
            str.Append("    GROUP BY gdvt.VAT_TU_ID, ");
            str.Append("      cs.COSO_ID_CHA ");
            // Outgoing half for the child facilities, negated as in tbl3.
            str.Append("    UNION ");
            str.Append("    SELECT gdvt.VAT_TU_ID, ");
            str.Append("      cs.COSO_ID_CHA, ");
            str.Append("      -SUM( ");
            str.Append("      CASE ");
            str.Append("        WHEN gd.LOAI_GIAO_DICH IN (4,5,6,7,8) ");
            str.Append("        THEN gdvt.SO_LUONG ");
            str.Append("        ELSE 0 ");
            str.Append("      END) TON_TUYEN_DUOI ");
            str.Append("    FROM GIAO_DICH gd ");
            str.Append("    JOIN GIAO_DICH_VAT_TU gdvt ");
            str.Append("    ON gdvt.IS_ACTIVE     = 0 ");
            str.Append("    AND gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID ");
            str.Append("    JOIN VAT_TU vt ");
            str.Append("    ON vt.IS_ACTIVE  = 0 ");
            str.Append("    AND vt.VAT_TU_ID = gdvt.VAT_TU_ID ");
            str.Append("    JOIN KHO k ");
            str.Append("    ON k.IS_ACTIVE = 0 ");
            str.Append("    AND k.LOAI_KHO = 0 ");
            str.Append("    AND k.KHO_ID   = gd.KHO_XUAT ");
            str.Append("    JOIN COSOTIEMCHUNG cs ");
            str.Append("    ON k.CO_SO_QUAN_LY = cs.COSO_ID ");
            str.Append("    AND cs.IS_ACTIVE   = 0 ");
            str.Append("    AND cs.PHANLOAI    = 0 ");
            str.Append("    AND cs.LINH_VUC    = 1 ");
            str.Append("    AND cs.HINHTHUC    = ( ");
            str.Append("      CASE ");
            str.Append("        WHEN cs.HINHTHUC = 3 ");
            str.Append("        AND EXISTS ");
            str.Append("          (SELECT * FROM HUYEN WHERE is_active =0 AND huyen_id = cs.huyen_id ");
            str.Append("          ) ");
            str.Append("        THEN 3 ");
            str.Append("        WHEN cs.HINHTHUC = 2 ");
            str.Append("        AND EXISTS ");
            str.Append("          (SELECT * FROM TINH WHERE is_active =0 AND tinh_id = cs.tinh_id ");
            str.Append("          ) ");
            str.Append("        THEN 2 ");
            str.Append("        WHEN cs.HINHTHUC = 1 ");
            str.Append("        AND EXISTS ");
            str.Append("          (SELECT * ");
            str.Append("          FROM VUNG_MIEN ");
            str.Append("          WHERE is_active  =0 ");
            str.Append("          AND vung_mien_id = cs.vung_mien_id ");
            str.Append("          ) ");
            str.Append("        THEN 1 ");
            str.Append("      END) ");
            str.Append("    WHERE gd.IS_ACTIVE            = 0 ");
            str.Append("    AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY4, 'DD/MM/YYYY') ");
            p.Add("pTOI_NGAY4", toDate);
            str.Append("    AND gd.loai_giao_dich        IN (4,5,6,7,8) ");
            str.Append("    AND cs.COSO_ID_CHA           IN ");
            str.Append("      (SELECT COSO_ID ");
            str.Append("      FROM COSOTIEMCHUNG ");
            str.Append("      WHERE PHANLOAI = 0 ");
            str.Append("      AND IS_ACTIVE  = 0 ");
            // Must match the branch in the incoming half above, or the two halves would be summed
            // over different sets of parents.
            if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
            {
                str.Append("      AND HINHTHUC   = 2 ");
                str.Append("  AND VUNG_MIEN_ID  = :pVUNG_MIEN_ID3 ");
                p.Add("pVUNG_MIEN_ID3", SearchParam.VUNG_MIEN_ID);
            }
            else
                str.Append("      AND HINHTHUC   = 1 ");
            str.Append("      AND LINH_VUC   = 1 ");
            str.Append("      ) ");
            str.Append("    GROUP BY gdvt.VAT_TU_ID, ");
            str.Append("      cs.COSO_ID_CHA ");
            str.Append("    ) y ");
            str.Append("  GROUP BY y.VAT_TU_ID, ");
            str.Append("    y.COSO_ID_CHA ");
            str.Append("  ) ");
            #endregion tbl4
            // In the final select, the cross join of tbl1 and tbl2 gives one row per facility
            // warehouse and item. Items with no transactions still appear, and NVL turns their
            // missing balances into 0.
            str.Append("SELECT temp.KHO_ID, ");
            str.Append("  temp.VAT_TU_ID, ");
            str.Append("  temp.TEN_DIA_PHUONG, ");
            str.Append("  temp.TEN_VAT_TU, ");
            str.Append("  NVL(tbl3.TON_CO_SO, 0) TON_CO_SO, ");
            str.Append("  NVL(tbl4.TON_TUYEN_DUOI, 0) TON_TUYEN_DUOI ");
            str.Append("FROM ");
            str.Append("  (SELECT tbl1.KHO_ID, ");
            str.Append("    tbl1.COSO_ID, ");
            str.Append("    tbl1.TEN_DIA_PHUONG, ");
            str.Append("    tbl2.TEN_VAT_TU, ");
            str.Append("    tbl2.VAT_TU_ID, ");
            str.Append("    tbl2.STT_TCMR ");
            str.Append("  FROM tbl1, ");
            str.Append("    tbl2 ");
            str.Append("  ) temp ");
            str.Append("LEFT JOIN tbl3 ");
            str.Append("ON temp.COSO_ID    = tbl3.COSO_ID ");
            str.Append("AND temp.VAT_TU_ID = tbl3.VAT_TU_ID ");
            // tbl3 is also matched on KHO_ID, so a tbl1 row whose KHO_ID is null finds no match
            // and shows TON_CO_SO 0.
            str.Append("AND temp.KHO_ID    = tbl3.KHO_ID ");
            str.Append("LEFT JOIN tbl4 ");
            // tbl4 has no warehouse column, so every warehouse row of the same facility gets the
            // same TON_TUYEN_DUOI for a given item.
            str.Append("ON temp.COSO_ID    = tbl4.COSO_ID_CHA ");
            str.Append("AND temp.VAT_TU_ID = tbl4.VAT_TU_ID ");
            // No aggregate is computed here; grouping on every selected column plus STT_TCMR only
            // collapses identical rows. COSO_ID is not in the key, so rows are told apart by
            // warehouse rather than by facility.
            str.Append("GROUP BY temp.KHO_ID, ");
            str.Append("  temp.VAT_TU_ID, ");
            str.Append("  temp.TEN_DIA_PHUONG, ");
            str.Append("  temp.TEN_VAT_TU, ");
            str.Append("  temp.STT_TCMR, ");
            str.Append("  tbl3.TON_CO_SO, ");
            str.Append("  tbl4.TON_TUYEN_DUOI ");
            // Locality names are ordered with Oracle's Vietnamese linguistic sort, then items by
            // STT_TCMR and then by id. The grouping below keeps this order.
            str.Append("ORDER BY NLSSORT(temp.TEN_DIA_PHUONG, 'NLS_SORT=vietnamese'), ");
            str.Append("  temp.STT_TCMR, ");
            str.Append("  temp.VAT_TU_ID");

            // Runs the SQL text with the bound values in p and reads each result row into a
            // SuDungBomKimTiemBO.
            List<SuDungBomKimTiemBO> tmp = Query<SuDungBomKimTiemBO>(str.ToString(), p).ToList(); ;
            // Groups by warehouse and locality name together, so two warehouses in one locality
            // give two separate entries with the same name. Rows with a null KHO_ID share one
            // group per name. LINQ GroupBy keeps groups in the order their keys first appear and
            // keeps rows in their original order, so the SQL ordering carries through. The key is
            // an anonymous object, hence item.TEN_DIA_PHUONG.TEN_DIA_PHUONG below.
            var groupResults =
    from male in tmp
    group male by new { male.KHO_ID, male.TEN_DIA_PHUONG }
        into g
        select new { TEN_DIA_PHUONG = g.Key, records = g.ToList() };
            List<SoLieuBomKimTiemBO> lst = new List<SoLieuBomKimTiemBO>();
            // Each group becomes one SoLieuBomKimTiemBO holding the locality name and its items;
            // the warehouse id from the key is not copied over. An empty query result returns an
            // empty list.
            foreach (var item in groupResults)
            {
                SoLieuBomKimTiemBO bomTiem = new SoLieuBomKimTiemBO();
                bomTiem.TEN_DIA_PHUONG = item.TEN_DIA_PHUONG.TEN_DIA_PHUONG;
                List<DsVatTuBO> lstVatTu = new List<DsVatTuBO>();
                foreach (var value in item.records)
                {
                    // Copies only the item id, the item name and the two balances from each row.
                    DsVatTuBO vattu = new DsVatTuBO();
                    vattu.VAT_TU_ID = value.VAT_TU_ID;
                    vattu.TEN_VAT_TU = value.TEN_VAT_TU;
                    vattu.TON_CO_SO = value.TON_CO_SO;
                    vattu.TON_TUYEN_DUOI = value.TON_TUYEN_DUOI;
                    lstVatTu.Add(vattu);
                }
                bomTiem.DS_VAT_TU = lstVatTu;
                lst.Add(bomTiem);
            }
            return lst;
        }
    }
}
