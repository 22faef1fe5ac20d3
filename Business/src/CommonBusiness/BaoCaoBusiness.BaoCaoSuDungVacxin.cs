/*
 * Builds and runs one Oracle query that reports, for a chosen month, supply stock movements per
 * locality, then reshapes the flat rows into one entry per locality holding its list of supplies.
 * BaoCaoSuDungVacxin first derives the month's first and last day from SearchParam.THANG_NAM. It
 * then appends SQL text piece by piece, switching between district rows (when TINH_ID is set) and
 * province rows (otherwise), and adds a bind value to the shared DynamicParameters for each
 * placeholder as it is appended. The query pairs every locality with every qualifying supply and
 * left-joins the summed transaction figures, so pairs without transactions still appear with
 * zeros. The rows come back through this.Query and are grouped in memory by locality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Business.Business;
using Model;
using System.Data.Entity;
using System.Globalization;
using System.Runtime.Serialization.Json;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {       
        /// <summary>
        /// Returns one SoLieuBomKimTiemBO per locality, in the order the SQL sorts them. TINH_ID
        /// and VUNG_MIEN_ID each treat both -1 and 0 as "not set", and TINH_ID takes precedence
        /// when both are set.
        /// </summary>
        public List<SoLieuBomKimTiemBO> BaoCaoSuDungVacxin(BaoCaoSearchBO SearchParam)
        {
            // Collects the bind values; every :name placeholder appended below needs a dp.Add with
            // the same name before the query runs, or the statement fails with an unbound
            // variable.
            DynamicParameters dp = new DynamicParameters();
            // THANG_NAM must be exactly a two-digit month, a slash and a four-digit year; anything
            // else makes ParseExact throw before any SQL is sent. The parsed value is midnight on
            // the first day of that month.
            DateTime dt = DateTime.ParseExact(SearchParam.THANG_NAM, "MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            string TU_NGAY = dt.ToString("dd/MM/yyyy");
            string TOI_NGAY, sql ;
            // The last day of the month is found by adding one month and stepping back one day.
            // For month 02 of a non-leap year, TU_NGAY is 01/02/yyyy and TOI_NGAY is 28/02/yyyy.
            // Both travel as strings and are parsed again in SQL by to_date with the matching
            // DD/MM/YYYY mask.
            TOI_NGAY = dt.AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");           
            // tbl1 lists the localities that become report rows, together with their facilities'
            // warehouse ids. A locality with several warehouses appears once per warehouse, and
            // the final GROUP BY collapses these repeats.
            sql = " WITH tbl1 AS ";
            // With a province chosen, the rows are that province's districts; otherwise they are
            // provinces. This same test recurs throughout the method, and every branch must agree,
            // or the locality ids in tbl1 and tbl3 will not line up.
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += "  (SELECT h.HUYEN_ID DIA_PHUONG_ID, h.TENHUYEN TEN_DIA_PHUONG, ";
            }
            else {
                sql += "   (SELECT t.TINH_ID DIA_PHUONG_ID, t.TENTINH TEN_DIA_PHUONG, ";
            }
            // Only active facilities with PHANLOAI 0 and LINH_VUC 1 that own an active warehouse
            // qualify, because the inner join to KHO drops facilities without one. The id and name
            // come from LEFT JOINs, so a facility whose province or district record is missing or
            // inactive yields a null id and name.
            sql += "    k.KHO_ID \r\n" +
                      "                      FROM COSOTIEMCHUNG cs \r\n" +
                      "                      JOIN KHO k \r\n" +
                      "                      ON k.IS_ACTIVE      = 0 \r\n" +
                      "                      AND k.CO_SO_QUAN_LY = cs.COSO_ID \r\n" +
                      "                      LEFT JOIN VUNG_MIEN v \r\n" +
                      "                      ON v.IS_ACTIVE     = 0\r\n" +
                      "                      AND v.VUNG_MIEN_ID = cs.VUNG_MIEN_ID \r\n" +
                      "                      LEFT JOIN tinh t \r\n" +
                      "                      ON t.IS_ACTIVE = 0 \r\n" +
                      "                      AND t.TINH_ID  = cs.TINH_ID \r\n" +
                      "                      LEFT JOIN huyen h \r\n" +
                      "                      ON h.IS_ACTIVE = 0 \r\n" +
                      "                      AND h.HUYEN_ID = cs.HUYEN_ID \r\n" +
                      "                      LEFT JOIN xa x \r\n" +
                      "                      ON x.IS_ACTIVE    = 0 \r\n" +
                      "                      AND x.XA_ID       = cs.XA_ID \r\n" +
                      "                      WHERE cs.PHANLOAI = 0 \r\n" +
                      "                      AND cs.LINH_VUC   = 1 \r\n" +
                      "                      AND cs.IS_ACTIVE  = 0 ";

            // The scope filter uses HINHTHUC 3 when a province is chosen and HINHTHUC 2 otherwise.
            // It narrows further by region when VUNG_MIEN_ID is set; with neither id set, every
            // HINHTHUC 2 facility counts.
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += " AND cs.HINHTHUC = 3 \r\n" +
                       " AND cs.TINH_ID = :pTINH_ID1 ";
                dp.Add("pTINH_ID1", SearchParam.TINH_ID);
            }
            else if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
            {
                sql += "  AND cs.HINHTHUC = 2 \r\n" +
                           " AND cs.VUNG_MIEN_ID = :pVUNG_MIEN_ID1";
                dp.Add("pVUNG_MIEN_ID1", SearchParam.VUNG_MIEN_ID);
            }
            else
            {
                sql += "  AND cs.HINHTHUC = 2 ";
            }
            // tbl2 holds the supplies shown for every locality (TCMR 1, active, LOAI_VAT_TU_ID 1
            // to 4). tbl3 sums the figures of the inner UNION ALL per locality and supply, so the
            // incoming and outgoing branches net out into a single row.
            sql += "  ), \r\n" +
                 " tbl2 AS \r\n" +
                 "(SELECT vt.VAT_TU_ID, \r\n" +
                 "   vt.TEN_VAT_TU, \r\n" +
                 "   vt.STT_TCMR \r\n" +
                 "  FROM VAT_TU vt \r\n" +
                 "  WHERE vt.TCMR          = 1 \r\n" +
                 "  AND vt.IS_ACTIVE       = 0 \r\n" +
                 "  AND vt.LOAI_VAT_TU_ID in( 1, 2, 3, 4)\r\n" +
                 "  ) ,\r\n" +
                 "tbl3 AS \r\n" +
                 "(SELECT x.DIA_PHUONG_ID, \r\n" +
                 "   x.VAT_TU_ID, \r\n" +
                 "   SUM(x.SO_TON) SO_TON, \r\n" +
                 "   SUM(x.TON_TUYEN_DUOI) TON_TUYEN_DUOI, \r\n" +
                 "   SUM(x.SO_NHAN) SO_NHAN, \r\n" +
                 "   SUM(x.SO_CAP) SO_CAP, \r\n" +
                 "   SUM(x.SO_DUNG) SO_DUNG, \r\n" +
                 "   SUM(x.SO_DUNG_TUYEN_DUOI) SO_DUNG_TUYEN_DUOI, \r\n" +
                 "   SUM(x.SO_HUY) SO_HUY, \r\n" +
                 "   SUM(x.SO_HUY_TUYEN_DUOI) SO_HUY_TUYEN_DUOI, \r\n" +
                 "   SUM(x.SO_HIEN_CON) SO_HIEN_CON ,\r\n" +
                 "   SUM(x.SO_HIEN_CON_TUYEN_DUOI) SO_HIEN_CON_TUYEN_DUOI\r\n" +
                 "FROM (";

            // First branch: transaction lines received into a warehouse (KHO_NHAP) with
            // LOAI_GIAO_DICH 1, 2 or 3, all counted as positive quantities. The locality id comes
            // from the warehouse's own HUYEN_ID or TINH_ID, not from the facility as in tbl1.
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += "  SELECT k.HUYEN_ID DIA_PHUONG_ID, ";
            }
            else
            {
                sql += " SELECT k.TINH_ID DIA_PHUONG_ID, ";
            }
            sql += "      gdvt.VAT_TU_ID, \r\n" +
                    "(SUM( \r\n" +
                    " CASE \r\n" +
                    "   WHEN  ";
            // SO_TON covers the locality's own-level warehouses: in district mode those with no
            // XA_ID, in province mode those with no HUYEN_ID, and in both cases only for
            // facilities with PHANLOAI 0.
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += "    k.XA_ID is null and cs.PHANLOAI = 0 ";
            }
            else
            {
                sql += "   k.HUYEN_ID is null and cs.PHANLOAI = 0 ";
            }
            // TRUNC drops the time of day, so "before the first day" excludes everything on that
            // day and the <= TOI_NGAY tests below still include transactions made late on the
            // month's last day.
            sql +=" \r\n" +
                   "   AND TRUNC(gd.NGAY_GIAO_DICH) < to_date(:pTU_NGAY1, 'DD/MM/YYYY') \r\n" +
                   "   THEN gdvt.SO_LUONG \r\n" +
                    "  ELSE 0 \r\n" +
                    "  END))\r\n " +
                "SO_TON,\r\n" +
                "       (SUM( \r\n" +
                "       CASE \r\n" +
                "         WHEN  ";
            dp.Add("pTU_NGAY1", TU_NGAY);
            // TON_TUYEN_DUOI takes the other warehouses: those with the lower-level id set, or
            // those at this level that belong to PHANLOAI 1 or 2 facilities. Warehouses at this
            // level whose facility has any other PHANLOAI fall into neither column.
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += " ((k.XA_ID is not null) OR (k.XA_ID is null and cs.PHANLOAI in (1,2) )) ";
            }
            else
            {
                sql += "   ((k.HUYEN_ID is not null) OR (k.HUYEN_ID is null and cs.PHANLOAI in (1,2) ))";
            }
            // SO_NHAN counts receipts dated within the month, both ends inclusive. It only counts
            // receipts into facilities from the LINH_VUC and scope subset built just below, and
            // that subquery does not look at PHANLOAI or warehouse level.
            sql += " \r\n" +
                   "   AND TRUNC(gd.NGAY_GIAO_DICH) < to_date(:pTU_NGAY3, 'DD/MM/YYYY') \r\n" +
                   "   THEN gdvt.SO_LUONG \r\n" +
                   "  ELSE 0 \r\n" +
                   "  END)) TON_TUYEN_DUOI,\r\n" +
                   " SUM( \r\n" +
                   " CASE \r\n" +
                   "    WHEN \r\n" +
                   "    cs.COSO_ID         IN \r\n" +
                   "      (SELECT COSO_ID \r\n" +
                   "      FROM COSOTIEMCHUNG \r\n" +
                   "      WHERE \r\n" +
                   "      LINH_VUC   = 1 ";
            dp.Add("pTU_NGAY3", TU_NGAY);
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += "   AND HINHTHUC = 3 \r\n" +
                  "  AND TINH_ID = :pTINH_ID2";
                dp.Add("pTINH_ID2", SearchParam.TINH_ID);
            }
            else if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
            {
                sql += "  AND HINHTHUC = 2 \r\n" +
                        "  AND VUNG_MIEN_ID = :pVUNG_MIEN_ID2 ";
                dp.Add("pVUNG_MIEN_ID2", SearchParam.VUNG_MIEN_ID);
            }
            else
            {
                sql += "  AND HINHTHUC = 2 ";
            }
            sql+= " AND IS_ACTIVE = 0) \r\n" +
                   "       AND TRUNC(gd.NGAY_GIAO_DICH) >= to_date(:pTU_NGAY5, 'DD/MM/YYYY') \r\n" +
                   "       AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY3, 'DD/MM/YYYY') ";
            dp.Add("pTU_NGAY5", TU_NGAY);
            dp.Add("pTOI_NGAY3", TOI_NGAY);
            // The incoming branch has no SO_CAP, SO_DUNG or SO_HUY figures, so it emits zeros for
            // them. UNION ALL matches columns by position, so both branches must list the same
            // twelve columns in the same order.
            sql += " THEN gdvt.SO_LUONG\r\n" +
                " ELSE 0\r\n" +
                "      END) SO_NHAN, \r\n" +

                "    0 SO_CAP,\r\n" +
                "    0 SO_DUNG,\r\n" +
                "    0 SO_DUNG_TUYEN_DUOI,\r\n" +
                "    0 SO_HUY,\r\n" +
                "    0 SO_HUY_TUYEN_DUOI,\r\n" +

                 "SUM(\r\n" + 
                "CASE\r\n" +
                 "WHEN  ";
            // SO_HIEN_CON is the running balance up to and including the month's last day, using
            // the same warehouse split as SO_TON. The outgoing branch later subtracts its share of
            // this balance.
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += "  k.XA_ID is  null and cs.PHANLOAI = 0";
            }
            else
            {
                sql += "  k.HUYEN_ID is  null and cs.PHANLOAI = 0 ";
            }
            sql +="\r\n" +
                    "        AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY7, 'DD/MM/YYYY') \r\n" +
                    "    THEN gdvt.SO_LUONG\r\n" +
                    "       ELSE 0\r\n" +
                    "    END " +
                  ")  SO_HIEN_CON,\r\n" +
                  "    SUM(\r\n" +
                  "         CASE\r\n" +
                  "           WHEN  ";
            dp.Add("pTOI_NGAY7", TOI_NGAY);
            // SO_HIEN_CON_TUYEN_DUOI is the balance counterpart of TON_TUYEN_DUOI and covers the
            // same other warehouses.
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += " ((k.XA_ID is not null) OR (k.XA_ID is null and cs.PHANLOAI in (1,2) )) ";
            }
            else
            {
                sql += " ((k.HUYEN_ID is not null) OR (k.HUYEN_ID is null and cs.PHANLOAI in (1,2) ))";
            }
            sql += " \r\n" +
                        "        AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY9, 'DD/MM/YYYY') \r\n" +
                         "       THEN gdvt.SO_LUONG\r\n" +

                        "       ELSE 0\r\n" +
                        "        END\r\n" +
                        "      ) SO_HIEN_CON_TUYEN_DUOI\r\n" +
                        " ";
            dp.Add("pTOI_NGAY9", TOI_NGAY);
            // The joins carry each transaction line to its supply, its receiving warehouse and
            // that warehouse's facility; a row that is inactive at any of these levels is skipped.
            sql += " FROM GIAO_DICH gd\r\n" +
                 " JOIN GIAO_DICH_VAT_TU gdvt\r\n" +
                " ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID\r\n" +
                " JOIN VAT_TU vt\r\n" +
               " ON gdvt.VAT_TU_ID = vt.VAT_TU_ID\r\n" +
              "  AND vt.LOAI_VAT_TU_ID in (1, 2, 3, 4)\r\n" +
             "   JOIN KHO k\r\n" +
              "  ON k.KHO_ID = gd.KHO_NHAP\r\n" +
              "  JOIN COSOTIEMCHUNG cs\r\n" +
               " ON k.CO_SO_QUAN_LY = cs.COSO_ID\r\n" +
               "WHERE gd.IS_ACTIVE = 0\r\n" +
               "AND gdvt.IS_ACTIVE = 0\r\n" +
               "AND vt.IS_ACTIVE = 0\r\n" +
               "AND k.IS_ACTIVE = 0\r\n" +
              "AND gd.LOAI_GIAO_DICH IN (1, 2, 3)\r\n" +
              "AND cs.IS_ACTIVE = 0\r\n";
            // The GROUP BY column must be the one this branch selects as DIA_PHUONG_ID. With
            // neither province nor region set, no facility filter is added here, so transactions
            // of all active facilities feed the balances.
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += "  AND cs.TINH_ID = :pTINH_ID3 \r\n" +
                "                          GROUP BY k.HUYEN_ID, ";
                dp.Add("pTINH_ID3", SearchParam.TINH_ID);
            }
            else if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
            {
                sql += "   AND cs.VUNG_MIEN_ID = :pVUNG_MIEN_ID3 \r\n" +
            "                            GROUP BY k.TINH_ID, ";
                dp.Add("pVUNG_MIEN_ID3", SearchParam.VUNG_MIEN_ID);
            }
            else
            {
                sql += "  GROUP BY k.TINH_ID, ";
            }
            sql+= "     gdvt.VAT_TU_ID ";
            // Second branch: transaction lines issued from a warehouse (KHO_XUAT) with
            // LOAI_GIAO_DICH 4 to 8.
            sql += " UNION ALL ";

            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += "  SELECT k.HUYEN_ID DIA_PHUONG_ID, ";
            }
            else
            {
                sql += " SELECT k.TINH_ID DIA_PHUONG_ID, ";
            }
            sql += "      gdvt.VAT_TU_ID, \r\n" +
                 " SUM(\r\n" +
                 " CASE\r\n" +
                    "    WHEN ";
            dp.Add("pTU_NGAY1", TU_NGAY);

            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += "   k.XA_ID is null and cs.PHANLOAI = 0 ";
            }
            else
            {
                sql += "  k.HUYEN_ID is null and cs.PHANLOAI = 0  ";
            }
            // Balances in this branch use negated quantities, so after tbl3 sums both branches
            // each balance is receipts minus issues. Example: 100 received and 30 issued before
            // the month give SO_TON 70. Adding 50 received (counted in SO_NHAN) and 20 issued as
            // type 4 within the month gives SO_CAP 20 and SO_HIEN_CON 100.
            sql += " \r\n" +
                    "    AND TRUNC(gd.NGAY_GIAO_DICH) < to_date(:pTU_NGAY22, 'DD/MM/YYYY')\r\n" +
                    "    THEN -gdvt.SO_LUONG\r\n" +
                    "    ELSE 0\r\n" +
                    "  END)\r\n" +
                    "SO_TON, ";
            dp.Add("pTU_NGAY22", TU_NGAY);
            sql += "   SUM(\r\n" +
                   "      CASE\r\n" +
                    "        WHEN  ";
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += " ((k.XA_ID is not null) OR (k.XA_ID is null and cs.PHANLOAI in (1,2) )) ";
            }
            else
            {
                sql += "   ((k.HUYEN_ID is not null) OR (k.HUYEN_ID is null and cs.PHANLOAI in (1,2) ))";
            }
            sql += "  \r\n" +
                    "    AND TRUNC(gd.NGAY_GIAO_DICH) < to_date(:pTU_NGAY42, 'DD/MM/YYYY')\r\n" +
                    "    THEN -gdvt.SO_LUONG\r\n" +
                    "    ELSE 0\r\n" +
                    "  END) TON_TUYEN_DUOI,";
            dp.Add("pTU_NGAY42", TU_NGAY);
            // SO_CAP, SO_DUNG and SO_HUY are positive in-month totals of LOAI_GIAO_DICH 4, 5 and 6
            // respectively. They are taken over every warehouse in scope regardless of level,
            // while types 7 and 8 only lower the balances.
            sql += "    0 SO_NHAN, \r\n" +

                    "    SUM(\r\n" +
                    "      CASE\r\n" +
                    "        WHEN gd.LOAI_GIAO_DICH        = 4\r\n" +
                    "        AND TRUNC(gd.NGAY_GIAO_DICH) >= to_date(:pTU_NGAY62, 'DD/MM/YYYY')\r\n" +
                    "        AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY42, 'DD/MM/YYYY')\r\n" +
                    "        THEN gdvt.SO_LUONG\r\n" +
                    "        ELSE 0\r\n" +
                    "      END) SO_CAP,";
            dp.Add("pTU_NGAY62", TU_NGAY);
            dp.Add("pTOI_NGAY42", TOI_NGAY);
            sql += " SUM(\r\n" +
                    "      CASE\r\n" +
                    "        WHEN gd.LOAI_GIAO_DICH        = 5\r\n" +
                    "        AND TRUNC(gd.NGAY_GIAO_DICH) >= to_date(:pTU_NGAY72, 'DD/MM/YYYY')\r\n" +
                    "        AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY52, 'DD/MM/YYYY')\r\n" +
                    "        THEN gdvt.SO_LUONG\r\n" +
                    "        ELSE 0\r\n" +
                    "      END) SO_DUNG,";
            dp.Add("pTU_NGAY72", TU_NGAY);
            dp.Add("pTOI_NGAY52", TOI_NGAY);
            // SO_DUNG_TUYEN_DUOI and SO_HUY_TUYEN_DUOI are literal zeros in both branches, so they
            // always come out as 0.
            sql += "	0 SO_DUNG_TUYEN_DUOI,\r\n" +
                    "    SUM(                      \r\n" +
                    "     CASE\r\n" +
                    "        WHEN gd.LOAI_GIAO_DICH        = 6 \r\n" +
                    "        AND TRUNC(gd.NGAY_GIAO_DICH) >= to_date(:pTU_NGAY82, 'DD/MM/YYYY')\r\n" +
                    "        AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY62, 'DD/MM/YYYY')\r\n" +
                    "        THEN gdvt.SO_LUONG\r\n" +
                    "        ELSE 0\r\n" +
                    "      END) SO_HUY,";
            dp.Add("pTU_NGAY82", TU_NGAY);
            dp.Add("pTOI_NGAY62", TOI_NGAY);
            sql += " 0 SO_HUY_TUYEN_DUOI,\r\n" +
            "SUM(\r\n" +
            "    CASE\r\n" +
            "    WHEN  ";
            // This is the same own-level warehouse test as the incoming SO_HIEN_CON, so the issues
            // subtracted here match the receipts added there.
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += "    k.XA_ID is  null and cs.PHANLOAI = 0 ";
            }
            else
            {
                sql += "   k.HUYEN_ID is  null  and cs.PHANLOAI = 0 ";
            }
            sql += "\r\n" +
                    "        AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY82, 'DD/MM/YYYY')\r\n" +
                    "        THEN -gdvt.SO_LUONG\r\n" +
                    "        ELSE 0\r\n" +
                    "      END) SO_HIEN_CON,";
            dp.Add("pTOI_NGAY82", TOI_NGAY);
            sql += " SUM(\r\n" +
                    "      CASE\r\n" +
                    "         WHEN  ";
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += " ((k.XA_ID is not null) OR (k.XA_ID is null and cs.PHANLOAI in (1,2) )) ";
            }
            else
            {
                sql += "   ((k.HUYEN_ID is not null) OR (k.HUYEN_ID is null and cs.PHANLOAI in (1,2) ))";
            }
            sql += " \r\n" +
                    "        AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pTOI_NGAY102, 'DD/MM/YYYY')\r\n" +
                    "        THEN -gdvt.SO_LUONG\r\n" +
                    "        ELSE 0\r\n" +
                    "      END) SO_HIEN_CON_TUYEN_DUOI\r\n" +
                    " ";
            dp.Add("pTOI_NGAY102", TOI_NGAY);
            // These are the same joins and active-row filters as the first branch, but reached
            // through the issuing warehouse.
            sql += " FROM GIAO_DICH gd\r\n" +
                 " JOIN GIAO_DICH_VAT_TU gdvt\r\n" +
                 " ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID\r\n" +
                 " JOIN VAT_TU vt\r\n" +
                " ON gdvt.VAT_TU_ID = vt.VAT_TU_ID\r\n" +
                "  AND vt.LOAI_VAT_TU_ID in (1, 2, 3, 4)\r\n" +
                "   JOIN KHO k\r\n" +
                 "  ON k.KHO_ID = gd.KHO_XUAT\r\n" +
                 "  JOIN COSOTIEMCHUNG cs\r\n" +
                 " ON k.CO_SO_QUAN_LY = cs.COSO_ID\r\n" +
                "WHERE gd.IS_ACTIVE = 0\r\n" +
                "AND gdvt.IS_ACTIVE = 0\r\n" +
                "AND vt.IS_ACTIVE = 0\r\n" +
                "AND k.IS_ACTIVE = 0\r\n" +
                "AND gd.LOAI_GIAO_DICH IN (4,5,6,7,8)\r\n" +
                "AND cs.IS_ACTIVE = 0\r\n";
            // Scope and grouping here must mirror the first branch exactly, or the two halves
            // would be keyed on different locality ids.
            if (SearchParam.TINH_ID != -1 && SearchParam.TINH_ID != 0)
            {
                sql += "  AND cs.TINH_ID = :pTINH_ID32 \r\n" +
                  "                          GROUP BY k.HUYEN_ID, ";
                 dp.Add("pTINH_ID32", SearchParam.TINH_ID);
            }
            else if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
            {
                sql += "   AND cs.VUNG_MIEN_ID = :pVUNG_MIEN_ID32 \r\n" +
                  "                            GROUP BY k.TINH_ID, ";
                dp.Add("pVUNG_MIEN_ID32", SearchParam.VUNG_MIEN_ID);
            }
            else
            {
                sql += "  GROUP BY k.TINH_ID, ";
            }
            // The final SELECT closes tbl3. Crossing tbl1 with tbl2 gives every locality–supply
            // pair, the LEFT JOIN to tbl3 attaches the figures, and NVL turns missing ones into 0.
            // Grouping by every selected column removes the duplicates tbl1 creates per warehouse.
            // Rows are sorted by locality name under Vietnamese collation, then STT_TCMR, then
            // VAT_TU_ID.
            sql += "     gdvt.VAT_TU_ID \r\n" +
                   @"

    )x 


            Group by   x.DIA_PHUONG_ID, 
                   x.VAT_TU_ID
            )

            SELECT temp.DIA_PHUONG_ID, 
              temp.VAT_TU_ID, 
              temp.TEN_DIA_PHUONG, 
              temp.TEN_VAT_TU, 
              NVL(tbl3.SO_TON, 0) SO_TON, 
              NVL(tbl3.TON_TUYEN_DUOI, 0) TON_TUYEN_DUOI,
              NVL(tbl3.SO_NHAN, 0) SO_NHAN, 
              NVL(tbl3.SO_CAP, 0) SO_CAP, 
              NVL(tbl3.SO_DUNG, 0) SO_DUNG, 
              NVL(tbl3.SO_DUNG_TUYEN_DUOI, 0) SO_DUNG_TUYEN_DUOI,
              NVL(tbl3.SO_HUY, 0) SO_HUY, 
              NVL(tbl3.SO_HUY_TUYEN_DUOI, 0) SO_HUY_TUYEN_DUOI, 
              NVL(tbl3.SO_HIEN_CON, 0) SO_HIEN_CON,
              NVL(tbl3.SO_HIEN_CON_TUYEN_DUOI, 0) SO_HIEN_CON_TUYEN_DUOI
            FROM
              (SELECT tbl1.DIA_PHUONG_ID,
                tbl1.TEN_DIA_PHUONG,
                tbl2.TEN_VAT_TU,
                tbl2.VAT_TU_ID,
                tbl2.STT_TCMR
              FROM tbl1,
                tbl2
              ) temp
            LEFT JOIN tbl3
            ON temp.DIA_PHUONG_ID = tbl3.DIA_PHUONG_ID
            AND temp.VAT_TU_ID = tbl3.VAT_TU_ID
            GROUP BY temp.DIA_PHUONG_ID, 
              temp.VAT_TU_ID, 
              temp.TEN_DIA_PHUONG, 
              temp.TEN_VAT_TU, 
              temp.STT_TCMR, 
              tbl3.SO_TON,
              tbl3.TON_TUYEN_DUOI,  
              tbl3.SO_NHAN, 
              tbl3.SO_CAP, 
              tbl3.SO_DUNG, 
              tbl3.SO_DUNG_TUYEN_DUOI,
              tbl3.SO_HUY, 
              tbl3.SO_HUY_TUYEN_DUOI,
              tbl3.SO_HIEN_CON,
              tbl3.SO_HIEN_CON_TUYEN_DUOI
            ORDER BY NLSSORT(temp.TEN_DIA_PHUONG, 'NLS_SORT=vietnamese'), 
              temp.STT_TCMR, 
              temp.VAT_TU_ID ";

            // In-memory GroupBy keeps the order in which each locality first appears and the row
            // order inside each group, so the SQL sort carries through to the result.
            var pds = this.Query<SuDungBomKimTiemBO>(sql, dp).ToList()
             .GroupBy(z => new { z.DIA_PHUONG_ID, z.TEN_DIA_PHUONG });
            List<SoLieuBomKimTiemBO> results = new List<SoLieuBomKimTiemBO>();
            // An empty query result yields an empty list. Each group becomes one
            // SoLieuBomKimTiemBO; DIA_PHUONG_ID is part of the key but only the name is copied, so
            // two localities that share a name stay separate entries.
            foreach (var p in pds)
            {
                SoLieuBomKimTiemBO sl = new SoLieuBomKimTiemBO();
                sl.TEN_DIA_PHUONG = p.Key.TEN_DIA_PHUONG;
                List<DsVatTuBO> lsVatTu = new List<DsVatTuBO>();
                // Each row's figures are copied field by field into a DsVatTuBO. The locality
                // columns are dropped because the parent entry already holds the name.
                foreach(SuDungBomKimTiemBO kim in p)
                {
                    DsVatTuBO dts = new DsVatTuBO();
                    dts.VAT_TU_ID = kim.VAT_TU_ID;
                    dts.TEN_VAT_TU = kim.TEN_VAT_TU;
                    dts.SO_TON = kim.SO_TON;
                    dts.TON_TUYEN_DUOI = kim.TON_TUYEN_DUOI;
                    dts.SO_NHAN = kim.SO_NHAN;
                    dts.SO_CAP = kim.SO_CAP;
                    dts.SO_DUNG = kim.SO_DUNG;
                    dts.SO_DUNG_TUYEN_DUOI = kim.SO_DUNG_TUYEN_DUOI;
                    dts.SO_HUY = kim.SO_HUY;
                    dts.SO_HUY_TUYEN_DUOI = kim.SO_HUY_TUYEN_DUOI;
                    dts.SO_HIEN_CON = kim.SO_HIEN_CON;
                    dts.SO_HIEN_CON_TUYEN_DUOI = kim.SO_HIEN_CON_TUYEN_DUOI;
                    lsVatTu.Add(dts);
                }
                sl.DS_VAT_TU = lsVatTu;
                results.Add(sl);

            }
            // Each entry holds one item per supply in tbl2, since the SQL emits every
            // locality–supply pair.
            return results;
        }
    }
}
