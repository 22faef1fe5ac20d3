/*
 * Builds and runs one parameterised Oracle query that reports, for each locality and each supply
 * with LOAI_VAT_TU_ID 3 or 4, the opening balance, the receipts, the amounts used and discarded,
 * and the closing balance for one month, then nests the flat rows by locality. The query is
 * assembled in a StringBuilder while matching named parameters are added to a Dapper
 * DynamicParameters object, so each placeholder text and its dp.Add call must stay paired. A
 * province filter switches the locality level from province to district. A region filter only
 * narrows the province-level report.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Dapper;
using System.Text;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Reads THANG_NAM, TINH_ID and VUNG_MIEN_ID from SearchParam and returns one
        /// SoLieuBomKimTiemBO per locality, each holding a DsVatTuBO per supply, in the SQL ORDER
        /// BY order. TINH_ID or VUNG_MIEN_ID equal to -1 or 0 is treated as no filter at that
        /// level.
        /// </summary>
        public List<SoLieuBomKimTiemBO> BaoCaoSuDungBomKimTiem(BaoCaoSearchBO SearchParam)
        {
            // Every placeholder appended below has its own numbered name (pTINH_ID1..4,
            // pTU_NGAY1..6 and so on), and each gets its own Add, so moving a fragment means
            // moving its Add with it.
            var dp = new DynamicParameters();

            StringBuilder query = new StringBuilder();

            #region DB_With

            // THANG_NAM must be exactly "MM/yyyy". Anything else makes ParseExact throw, and null
            // throws ArgumentNullException. The parsed value is day 1 of that month, so TU_NGAY is
            // the month's first day as dd/MM/yyyy.
            string TU_NGAY = DateTime.ParseExact(SearchParam.THANG_NAM, "MM/yyyy", System.Globalization.CultureInfo.InvariantCulture).ToString("dd/MM/yyyy");
            // Adding one month and then subtracting one day gives the last day of the same month:
            // 28 or 29 for February, 30 or 31 otherwise. Because the SQL compares TRUNC'd dates
            // with <=, that whole last day is included.
            string TOI_NGAY = DateTime.ParseExact(SearchParam.THANG_NAM, "MM/yyyy", System.Globalization.CultureInfo.InvariantCulture).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
            // tbl1 lists the localities that make up the report's rows. It gives one row per
            // matching warehouse, so a locality can repeat here until the final GROUP BY collapses
            // it.
            query.Append("WITH tbl1 AS ");
            // With a province selected, the rows are that province's districts (HUYEN). Otherwise
            // the rows are provinces (TINH).
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                query.Append("  (SELECT h.HUYEN_ID DIA_PHUONG_ID, h.TENHUYEN TEN_DIA_PHUONG, ");
            }
            else
            {
                query.Append("  (SELECT t.TINH_ID DIA_PHUONG_ID, t.TENTINH TEN_DIA_PHUONG, ");
            }
            query.Append("    k.KHO_ID ");
            // Facilities join to their warehouses through KHO.CO_SO_QUAN_LY. The tinh/huyen/xa
            // joins are LEFT joins, so a facility whose matching row is filtered out still
            // appears, with a null locality ID and name.
            query.Append("  FROM COSOTIEMCHUNG cs ");
            query.Append("  JOIN KHO k ");
            query.Append("  ON k.IS_ACTIVE      = 0 ");
            query.Append("  AND k.CO_SO_QUAN_LY = cs.COSO_ID ");
            query.Append("  LEFT JOIN VUNG_MIEN v ");
            query.Append("  ON v.IS_ACTIVE     = 0 ");
            query.Append("  AND v.VUNG_MIEN_ID = cs.VUNG_MIEN_ID ");
            query.Append("  LEFT JOIN tinh t ");
            query.Append("  ON t.IS_ACTIVE = 0 ");
            query.Append("  AND t.TINH_ID  = cs.TINH_ID ");
            query.Append("  LEFT JOIN huyen h ");
            query.Append("  ON h.IS_ACTIVE = 0 ");
            query.Append("  AND h.HUYEN_ID = cs.HUYEN_ID ");
            query.Append("  LEFT JOIN xa x ");
            query.Append("  ON x.IS_ACTIVE    = 0 ");
            query.Append("  AND x.XA_ID       = cs.XA_ID ");
            // PHANLOAI = 0, LINH_VUC = 1 and IS_ACTIVE = 0 are repeated in tbl1, in the SO_NHAN
            // subquery and in both tbl3 branches, and must stay consistent among them.
            query.Append("  WHERE cs.PHANLOAI = 0 ");
            query.Append("  AND cs.LINH_VUC   = 1 ");
            query.Append("  AND cs.IS_ACTIVE  = 0 ");
            // The province branch keeps facilities with HINHTHUC 3 inside that province. The other
            // branch keeps HINHTHUC 2 facilities, optionally limited to one region. This same
            // three-way choice recurs at each later filter point.
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                query.Append("  AND cs.HINHTHUC = 3 ");
                query.Append("  AND cs.TINH_ID = :pTINH_ID1 ");
                dp.Add("pTINH_ID1", SearchParam.TINH_ID);
            }
            else
            {
                if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
                {
                    query.Append("  AND cs.HINHTHUC = 2 ");
                    query.Append("  AND cs.VUNG_MIEN_ID = :pVUNG_MIEN_ID1 ");
                    dp.Add("pVUNG_MIEN_ID1", SearchParam.VUNG_MIEN_ID);
                }
                else
                {
                    query.Append("  AND cs.HINHTHUC = 2 ");
                }
            }

            query.Append("  ), ");
            // tbl2 is the supply list: TCMR = 1, IS_ACTIVE = 0 and type 3 or 4. STT_TCMR is
            // carried only for ordering the final rows.
            query.Append("  tbl2 AS ");
            query.Append("  (SELECT vt.VAT_TU_ID, ");
            query.Append("    vt.TEN_VAT_TU, ");
            query.Append("    vt.STT_TCMR ");
            query.Append("  FROM VAT_TU vt ");
            query.Append("  WHERE vt.TCMR          = 1 ");
            query.Append("  AND vt.IS_ACTIVE       = 0 ");
            query.Append("  AND (vt.LOAI_VAT_TU_ID = 3 ");
            query.Append("  OR vt.LOAI_VAT_TU_ID   = 4) ");
            query.Append("  ) , ");
            // tbl3 nets the movements per locality and supply. An inner UNION produces one
            // positive row set from warehouses receiving goods (KHO_NHAP, transaction types 1, 2,
            // 3) and one set from warehouses issuing goods (KHO_XUAT, types 4–8), with opening and
            // closing sums negated. The outer SUM then adds them. Example: 100 received and 30
            // issued before the month give SO_TON 100 + (-30) = 70.
            query.Append("  tbl3 AS ");
            query.Append("  (SELECT x.DIA_PHUONG_ID, ");
            query.Append("    x.VAT_TU_ID, ");
            query.Append("    SUM(x.SO_TON) SO_TON, ");
            query.Append("    SUM(x.SO_NHAN) SO_NHAN, ");
            query.Append("    SUM(x.SO_DUNG) SO_DUNG, ");
            query.Append("    SUM(x.SO_HUY) SO_HUY, ");
            query.Append("    SUM(x.SO_HIEN_CON) SO_HIEN_CON ");
            query.Append("  FROM ");
            // The locality level of this column must match tbl1 (district under a province filter,
            // province otherwise), or the final LEFT JOIN finds no matches and every figure
            // becomes 0.
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                query.Append("  (SELECT k.HUYEN_ID DIA_PHUONG_ID, ");
            }
            else
            {
                query.Append("  (SELECT k.TINH_ID DIA_PHUONG_ID, ");
            }
            query.Append("      gdvt.VAT_TU_ID, ");
            // SO_TON counts receipts strictly before the first day of the month, so the opening
            // balance excludes the month itself.
            query.Append("      SUM( ");
            query.Append("      CASE ");
            query.Append("        WHEN gd.LOAI_GIAO_DICH      IN (1,2,3) ");
            query.Append("        AND TRUNC(gd.NGAY_GIAO_DICH) < to_date(:pTU_NGAY1, 'DD/MM/YYYY') ");
            dp.Add("pTU_NGAY1", TU_NGAY);
            query.Append("        THEN gdvt.SO_LUONG ");
            query.Append("        ELSE 0 ");
            query.Append("      END) SO_TON, ");
            // SO_NHAN counts only receipts dated inside the month, and only for facilities that
            // pass the same PHANLOAI, LINH_VUC, HINHTHUC and area filter as tbl1.
            query.Append("      SUM( ");
            query.Append("      CASE ");
            query.Append("        WHEN gd.LOAI_GIAO_DICH IN (1,2,3) ");
            query.Append("        AND cs.COSO_ID         IN ");
            query.Append("          (SELECT COSO_ID ");
            query.Append("          FROM COSOTIEMCHUNG ");
            query.Append("          WHERE PHANLOAI = 0 ");
            query.Append("          AND LINH_VUC   = 1 ");
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                query.Append("  AND HINHTHUC = 3 ");
                query.Append("  AND TINH_ID = :pTINH_ID2 ");
                dp.Add("pTINH_ID2", SearchParam.TINH_ID);
            }
            else
            {
                if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
                {
                    query.Append("  AND HINHTHUC = 2 ");
                    query.Append("  AND VUNG_MIEN_ID = :pVUNG_MIEN_ID2 ");
                    dp.Add("pVUNG_MIEN_ID2", SearchParam.VUNG_MIEN_ID);
                }
                else
                {
                    query.Append("  AND HINHTHUC = 2 ");
                }
            }

            query.Append("          AND IS_ACTIVE  = 0 ");
            query.Append("          ) ");
            // The TRUNC on NGAY_GIAO_DICH drops any time part, so both bounds compare whole days,
            // inclusive at each end.
            query.Append("        AND TRUNC(gd.NGAY_GIAO_DICH) >= to_date(:pTU_NGAY2, 'DD/MM/YYYY') ");
            query.Append("        AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY2, 'DD/MM/YYYY') ");
            dp.Add("pTU_NGAY2", TU_NGAY);
            dp.Add("pTOI_NGAY2", TOI_NGAY);

            query.Append("        THEN gdvt.SO_LUONG ");
            query.Append("        ELSE 0 ");
            query.Append("      END) SO_NHAN, ");
            // The receipt branch puts constant zeros in the two issue-only columns, so the UNION
            // column lists line up and the outer SUM is unaffected.
            query.Append("      0 AS SO_DUNG, ");
            query.Append("      0 AS SO_HUY, ");
            // SO_HIEN_CON counts receipts up to and including the last day of the month. Together
            // with the negated issues it gives the closing balance.
            query.Append("      SUM( ");
            query.Append("      CASE ");
            query.Append("        WHEN gd.LOAI_GIAO_DICH       IN (1,2,3) ");
            query.Append("        AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY3, 'DD/MM/YYYY') ");
            dp.Add("pTOI_NGAY3", TOI_NGAY);
            query.Append("        THEN gdvt.SO_LUONG ");
            query.Append("        ELSE 0 ");
            query.Append("      END) SO_HIEN_CON ");
            query.Append("    FROM GIAO_DICH gd ");
            query.Append("    JOIN GIAO_DICH_VAT_TU gdvt ");
            query.Append("    ON gdvt.IS_ACTIVE     = 0 ");
            query.Append("    AND gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID ");
            query.Append("    JOIN VAT_TU vt ");
            query.Append("    ON gdvt.VAT_TU_ID      = vt.VAT_TU_ID ");
            query.Append("    AND vt.IS_ACTIVE       = 0 ");
            query.Append("    AND vt.LOAI_VAT_TU_ID IN (3,4) ");
            // Only warehouses with LOAI_KHO = 0 count. In this branch the warehouse is the
            // receiving side, gd.KHO_NHAP.
            query.Append("    JOIN KHO k ");
            query.Append("    ON k.IS_ACTIVE         = 0 ");
            query.Append("    AND k.LOAI_KHO         = 0 ");
            query.Append("    AND k.KHO_ID           = gd.KHO_NHAP ");
            query.Append("    AND gd.LOAI_GIAO_DICH IN (1,2,3) ");
            query.Append("    JOIN COSOTIEMCHUNG cs ");
            query.Append("    ON k.CO_SO_QUAN_LY = cs.COSO_ID ");
            query.Append("    AND cs.IS_ACTIVE   = 0 ");
            query.Append("    AND cs.PHANLOAI    = 0 ");
            query.Append("    WHERE gd.IS_ACTIVE = 0 ");
            query.Append("    AND cs.LINH_VUC    = 1 ");
            // The CASE yields the facility's own HINHTHUC only when the matching XA, HUYEN, TINH
            // or VUNG_MIEN row exists with is_active = 0. Otherwise it yields NULL, the equality
            // is not true, and the transaction is dropped.
            query.Append("    AND cs.HINHTHUC    = ( ");
            query.Append("      CASE ");
            query.Append("        WHEN cs.HINHTHUC = 4 ");
            query.Append("        AND EXISTS ");
            query.Append("          (SELECT * FROM XA WHERE is_active =0 AND xa_id = cs.Xa_id ");
            query.Append("          ) ");
            query.Append("        THEN 4 ");
            query.Append("        WHEN cs.HINHTHUC = 3 ");
            query.Append("        AND EXISTS ");
            query.Append("          (SELECT * FROM HUYEN WHERE is_active =0 AND huyen_id = cs.huyen_id ");
            query.Append("          ) ");
            query.Append("        THEN 3 ");
            query.Append("        WHEN cs.HINHTHUC = 2 ");
            query.Append("        AND EXISTS ");
            query.Append("          (SELECT * FROM TINH WHERE is_active =0 AND tinh_id = cs.tinh_id ");
            query.Append("          ) ");
            query.Append("        THEN 2 ");
            query.Append("        WHEN cs.HINHTHUC = 1 ");
            query.Append("        AND EXISTS ");
            query.Append("          (SELECT * ");
            query.Append("          FROM VUNG_MIEN ");
            query.Append("          WHERE is_active  =0 ");
            query.Append("          AND vung_mien_id = cs.vung_mien_id ");
            query.Append("          ) ");
            query.Append("        THEN 1 ");
            query.Append("      END) ");
            // Unlike tbl1, this filter does not restrict HINHTHUC here; it restricts only the
            // province or region. The GROUP BY level mirrors the DIA_PHUONG_ID chosen above.
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                query.Append("  AND cs.TINH_ID = :pTINH_ID3 ");
                query.Append("  GROUP BY k.HUYEN_ID, ");
                dp.Add("pTINH_ID3", SearchParam.TINH_ID);
            }
            else
            {
                if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
                {
                    query.Append("  AND cs.VUNG_MIEN_ID = :pVUNG_MIEN_ID3 ");
                    query.Append("  GROUP BY k.TINH_ID, ");
                    dp.Add("pVUNG_MIEN_ID3", SearchParam.VUNG_MIEN_ID);
                }
                else
                {
                    query.Append("  GROUP BY k.TINH_ID, ");
                }
            }

            query.Append("      gdvt.VAT_TU_ID ");
            // The issue branch uses the same joins and filters as the receipt branch. It differs
            // in the issuing warehouse, the transaction types and the sign of the balance columns.
            query.Append("    UNION ");
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                query.Append("  SELECT k.HUYEN_ID DIA_PHUONG_ID, ");
            }
            else
            {
                query.Append("  SELECT k.TINH_ID DIA_PHUONG_ID, ");
            }
            query.Append("      gdvt.VAT_TU_ID, ");
            // Issues of types 4–8 before the month are summed and negated, reducing the opening
            // balance.
            query.Append("      -SUM( ");
            query.Append("      CASE ");
            query.Append("        WHEN gd.LOAI_GIAO_DICH      IN (4,5,6,7,8) ");
            query.Append("        AND TRUNC(gd.NGAY_GIAO_DICH) < to_date(:pTU_NGAY4, 'DD/MM/YYYY') ");
            dp.Add("pTU_NGAY4", TU_NGAY);
            query.Append("        THEN gdvt.SO_LUONG ");
            query.Append("        ELSE 0 ");
            query.Append("      END) SO_TON, ");
            query.Append("      0 AS SO_NHAN, ");
            // SO_NHAN is 0 here. SO_DUNG sums only type 5 issues inside the month and stays
            // positive.
            query.Append("      SUM( ");
            query.Append("      CASE ");
            query.Append("        WHEN gd.LOAI_GIAO_DICH        = 5 ");
            query.Append("        AND TRUNC(gd.NGAY_GIAO_DICH) >= to_date(:pTU_NGAY5, 'DD/MM/YYYY') ");
            query.Append("        AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY5, 'DD/MM/YYYY') ");
            dp.Add("pTU_NGAY5", TU_NGAY);
            dp.Add("pTOI_NGAY5", TOI_NGAY);
            query.Append("        THEN gdvt.SO_LUONG ");
            query.Append("        ELSE 0 ");
            query.Append("      END) SO_DUNG, ");
            // SO_HUY sums only type 6 issues inside the month, also positive.
            query.Append("      SUM( ");
            query.Append("      CASE ");
            query.Append("        WHEN gd.LOAI_GIAO_DICH        = 6 ");
            query.Append("        AND TRUNC(gd.NGAY_GIAO_DICH) >= to_date(:pTU_NGAY6, 'DD/MM/YYYY') ");
            query.Append("        AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY6, 'DD/MM/YYYY') ");
            dp.Add("pTU_NGAY6", TU_NGAY);
            dp.Add("pTOI_NGAY6", TOI_NGAY);
            query.Append("        THEN gdvt.SO_LUONG ");
            query.Append("        ELSE 0 ");
            query.Append("      END) SO_HUY, ");
            // All type 4–8 issues up to the month's last day are negated, reducing the closing
            // balance.
            query.Append("      -SUM( ");
            query.Append("      CASE ");
            query.Append("        WHEN gd.LOAI_GIAO_DICH       IN (4,5,6,7,8) ");
            query.Append("        AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY7, 'DD/MM/YYYY') ");
            dp.Add("pTOI_NGAY7", TOI_NGAY);
            query.Append("        THEN gdvt.SO_LUONG ");
            query.Append("        ELSE 0 ");
            query.Append("      END) SO_HIEN_CON ");
            query.Append("    FROM GIAO_DICH gd ");
            query.Append("    JOIN GIAO_DICH_VAT_TU gdvt ");
            query.Append("    ON gdvt.IS_ACTIVE     = 0 ");
            query.Append("    AND gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID ");
            query.Append("    JOIN VAT_TU vt ");
            query.Append("    ON gdvt.VAT_TU_ID      = vt.VAT_TU_ID ");
            query.Append("    AND vt.IS_ACTIVE       = 0 ");
            query.Append("    AND vt.LOAI_VAT_TU_ID IN (3,4) ");
            query.Append("    JOIN KHO k ");
            query.Append("    ON k.IS_ACTIVE         = 0 ");
            query.Append("    AND k.LOAI_KHO         = 0 ");
            // Here the warehouse is matched on gd.KHO_XUAT, and the type restriction sits in the
            // join condition, as in the receipt branch.
            query.Append("    AND k.KHO_ID           = gd.KHO_XUAT ");
            query.Append("    AND gd.LOAI_GIAO_DICH IN (4,5,6,7,8) ");
            query.Append("    JOIN COSOTIEMCHUNG cs ");
            query.Append("    ON k.CO_SO_QUAN_LY = cs.COSO_ID ");
            query.Append("    AND cs.IS_ACTIVE   = 0 ");
            query.Append("    AND cs.PHANLOAI    = 0 ");
            query.Append("    WHERE gd.IS_ACTIVE = 0 ");
            query.Append("    AND cs.LINH_VUC    = 1 ");
            query.Append("    AND cs.HINHTHUC    = ( ");
            query.Append("      CASE ");
            query.Append("        WHEN cs.HINHTHUC = 4 ");
            query.Append("        AND EXISTS ");
            query.Append("          (SELECT * FROM XA WHERE is_active =0 AND xa_id = cs.Xa_id ");
            query.Append("          ) ");
            query.Append("        THEN 4 ");
            query.Append("        WHEN cs.HINHTHUC = 3 ");
            query.Append("        AND EXISTS ");
            query.Append("          (SELECT * FROM HUYEN WHERE is_active =0 AND huyen_id = cs.huyen_id ");
            query.Append("          ) ");
            query.Append("        THEN 3 ");
            query.Append("        WHEN cs.HINHTHUC = 2 ");
            query.Append("        AND EXISTS ");
            query.Append("          (SELECT * FROM TINH WHERE is_active =0 AND tinh_id = cs.tinh_id ");
            query.Append("          ) ");
            query.Append("        THEN 2 ");
            query.Append("        WHEN cs.HINHTHUC = 1 ");
            query.Append("        AND EXISTS ");
            query.Append("          (SELECT * ");
            query.Append("          FROM VUNG_MIEN ");
            query.Append("          WHERE is_active  =0 ");
            query.Append("          AND vung_mien_id = cs.vung_mien_id ");
            query.Append("          ) ");
            query.Append("        THEN 1 ");
            query.Append("      END) ");
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                query.Append("  AND cs.TINH_ID = :pTINH_ID4 ");
                query.Append("  GROUP BY k.HUYEN_ID, ");
                dp.Add("pTINH_ID4", SearchParam.TINH_ID);
            }
            else
            {
                if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
                {
                    query.Append("  AND cs.VUNG_MIEN_ID = :pVUNG_MIEN_ID4 ");
                    query.Append("  GROUP BY k.TINH_ID, ");
                    dp.Add("pVUNG_MIEN_ID4", SearchParam.VUNG_MIEN_ID);
                }
                else
                {
                    query.Append("  GROUP BY k.TINH_ID, ");
                }
            }
            query.Append("      gdvt.VAT_TU_ID ");
            // Receipt and issue rows for the same locality and supply meet here and are summed
            // into a single tbl3 row.
            query.Append("    ) x ");
            query.Append("  GROUP BY x.DIA_PHUONG_ID, ");
            query.Append("    x.VAT_TU_ID ");
            query.Append("  ) ");
            // NVL turns missing tbl3 values into 0, so a locality–supply pair with no transactions
            // still reports zeros rather than nulls.
            query.Append("SELECT temp.DIA_PHUONG_ID, ");
            query.Append("  temp.VAT_TU_ID, ");
            query.Append("  temp.TEN_DIA_PHUONG, ");
            query.Append("  temp.TEN_VAT_TU, ");
            query.Append("  NVL(tbl3.SO_TON,0) SO_TON, ");
            query.Append("  NVL(tbl3.SO_NHAN,0) SO_NHAN, ");
            query.Append("  NVL(tbl3.SO_DUNG,0) SO_DUNG, ");
            query.Append("  NVL(tbl3.SO_HUY,0) SO_HUY, ");
            query.Append("  NVL(tbl3.SO_HIEN_CON,0) SO_HIEN_CON ");
            query.Append("FROM ");
            query.Append("  (SELECT tbl1.DIA_PHUONG_ID, ");
            query.Append("    tbl1.TEN_DIA_PHUONG, ");
            query.Append("    tbl2.TEN_VAT_TU, ");
            query.Append("    tbl2.VAT_TU_ID, ");
            query.Append("    tbl2.STT_TCMR ");
            // The comma join is a cross product of tbl1 and tbl2, so every locality is paired with
            // every supply whether or not it has any movements.
            query.Append("  FROM tbl1, ");
            query.Append("    tbl2 ");
            query.Append("  ) temp ");
            // LEFT JOIN keeps every pair from the cross product; tbl3 only fills in figures where
            // transactions exist.
            query.Append("LEFT JOIN tbl3 ");
            query.Append("ON temp.DIA_PHUONG_ID = tbl3.DIA_PHUONG_ID ");
            query.Append("AND temp.VAT_TU_ID    = tbl3.VAT_TU_ID ");
            // Grouping on all selected columns plus STT_TCMR collapses the repeats that tbl1
            // produces for localities with several warehouses. Each tbl3 key occurs at most once,
            // so the figures are not multiplied.
            query.Append("GROUP BY temp.DIA_PHUONG_ID, ");
            query.Append("  temp.VAT_TU_ID, ");
            query.Append("  temp.TEN_DIA_PHUONG, ");
            query.Append("  temp.TEN_VAT_TU, ");
            query.Append("  temp.STT_TCMR, ");
            query.Append("  tbl3.SO_TON, ");
            query.Append("  tbl3.SO_NHAN, ");
            query.Append("  tbl3.SO_DUNG, ");
            query.Append("  tbl3.SO_HUY, ");
            query.Append("  tbl3.SO_HIEN_CON ");
            // Localities are sorted with Oracle's Vietnamese linguistic sort, and supplies within
            // a locality by STT_TCMR and then VAT_TU_ID. The C# grouping below keeps this order.
            query.Append("ORDER BY NLSSORT(temp.TEN_DIA_PHUONG, 'NLS_SORT=vietnamese'), ");
            query.Append("  temp.STT_TCMR, ");
            query.Append("  temp.VAT_TU_ID");
                       
            #endregion

            // ToList runs the query once. LINQ GroupBy keeps groups in order of first appearance
            // and rows in their original order within each group, so the SQL ordering carries
            // through to the output.
            var lstResults = from tb in Query<SuDungBomKimTiemBO>(query.ToString(), dp).ToList()
                             group tb by new
                             {
                                 tb.DIA_PHUONG_ID,
                                 tb.TEN_DIA_PHUONG
                             };
            // A locality with rows in the query always has at least one supply entry, because the
            // cross join gives it every tbl2 supply. If tbl1 or tbl2 is empty the list stays
            // empty.
            List<SoLieuBomKimTiemBO> lstDataResult = new List<SoLieuBomKimTiemBO>();
            foreach (var item in lstResults)
            {
                SoLieuBomKimTiemBO objLe = new SoLieuBomKimTiemBO();
                // DIA_PHUONG_ID is used only as part of the grouping key; only the name is copied
                // to the result object.
                objLe.TEN_DIA_PHUONG = item.Key.TEN_DIA_PHUONG;
                
                List<DsVatTuBO> lstDsVatTu = new List<DsVatTuBO>();
                // Each flat row becomes one DsVatTuBO with all five figures copied as they are.
                foreach (var it in item)
	            {
		            DsVatTuBO objKq = new DsVatTuBO();
                        objKq.VAT_TU_ID = it.VAT_TU_ID;
                        objKq.TEN_VAT_TU = it.TEN_VAT_TU;
                        objKq.SO_TON = it.SO_TON;
                        objKq.SO_NHAN = it.SO_NHAN;
                        objKq.SO_DUNG = it.SO_DUNG;
                        objKq.SO_HUY = it.SO_HUY;
                        objKq.SO_HIEN_CON = it.SO_HIEN_CON;
			            lstDsVatTu.Add(objKq);
	            }
                
                objLe.DS_VAT_TU = lstDsVatTu;

                lstDataResult.Add(objLe);
            }

            // The list holds one entry per distinct locality ID and name pair returned by the
            // query.
            return lstDataResult;
        }

    }
}
