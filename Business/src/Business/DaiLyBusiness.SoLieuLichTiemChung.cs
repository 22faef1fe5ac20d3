/*
 * Builds and runs two Oracle report queries over vaccination plans: one returns per-plan rows with
 * subject counts, the other counts those grouped rows. Both use the same joins, the same optional
 * date and area filters, and the same rule that a grouped row needs at least one listed subject.
 * Filter values reach the SQL only as bound parameters, and each is added in the same branch that
 * appends its clause. The list method can also cut out one page of its ordered rows by row number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dapper;

using Model;
using Model.TCMR;
using Business.CommonBusiness;
using System.Data;
using System.Net.Sockets;

namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<Model.TCMR.DAI_LY>
    {
        #region Các hàm phục vụ cho tìm kiếm

        /// <summary>
        /// Returns one row per group of area names, start date, day count and plan type label, with
        /// five subject counts. When PageNumber is positive, only that page is returned.
        /// </summary>
        public List<LichTiemChungBO> GetSoLieuLichTiemChung(BaoCaoSearchBO SearchParam)
        {
            // Gets a value only for each optional filter that is set, so every placeholder left in
            // the SQL has a bound value.
            var parameters = new DynamicParameters();
            // The inner query LEFT JOINs each plan to its listed subjects (tt) and to the distinct
            // subject ids in dich_vu_dang_ky (dv); the DISTINCT stops a subject with several rows
            // there from being counted more than once. The five SUMs split the rows: total =
            // registered + not registered, and registered = DA_MOI_TIEM equal to 1 + the rest,
            // where NVL makes a null flag count as not 1. A plan with no listed subjects still
            // yields one row of nulls that sums to zero, and the outer TONG_SO_DOI_TUONG > 0 drops
            // it.
            var where = new StringBuilder();
            where.Append("SELECT ds.*,TO_CHAR(ds.ngay_bat_dau,'dd/MM/yyyy') ngay_tiem_chung, ");
            where.Append(" ROW_NUMBER () OVER (ORDER BY NLSSORT(ds.TEN_TINH, 'NLS_SORT=vietnamese'), NLSSORT(ds.TEN_HUYEN, 'NLS_SORT=vietnamese'), NLSSORT(ds.TEN_XA, 'NLS_SORT=vietnamese'), ds.NGAY_BAT_DAU desc) AS rn ");
            where.Append("FROM ");
            where.Append("  (SELECT t.TENTINH TEN_TINH, ");
            where.Append("    h.TENHUYEN TEN_HUYEN, ");
            where.Append("    x.TENXA TEN_XA, ");
            where.Append("    k.NGAY_BAT_DAU, ");
            where.Append("    k.SO_NGAY_TIEM, ");
            where.Append("    ( ");
            where.Append("    CASE ");
            where.Append("      WHEN k.LOAI_KE_HOACH = 1 ");
            where.Append("      THEN 'Trẻ em' ");
            where.Append("      WHEN k.LOAI_KE_HOACH = 2 ");
            where.Append("      THEN 'Phụ nữ' ELSE 'Tiêm dịch vụ' ");
            where.Append("    END) LOAI_KE_HOACH, ");
            where.Append("    SUM ( ");
            where.Append("    CASE ");
            where.Append("      WHEN tt.DOI_TUONG_ID IS NOT NULL ");
            where.Append("      THEN 1 ");
            where.Append("      ELSE 0 ");
            where.Append("    END) AS TONG_SO_DOI_TUONG, ");
            where.Append("    SUM ( ");
            where.Append("    CASE ");
            where.Append("      WHEN tt.DOI_TUONG_ID IS NOT NULL ");
            where.Append("      AND dv.DOI_TUONG_ID  IS NOT NULL ");
            where.Append("      THEN 1 ");
            where.Append("      ELSE 0 ");
            where.Append("    END) AS SO_DOI_TUONG_DA_DKDV, ");
            where.Append("    SUM ( ");
            where.Append("    CASE ");
            where.Append("      WHEN tt.DOI_TUONG_ID IS NOT NULL ");
            where.Append("      AND dv.DOI_TUONG_ID  IS NULL ");
            where.Append("      THEN 1 ");
            where.Append("      ELSE 0 ");
            where.Append("    END) AS SO_DOI_TUONG_CHUA_DKDV, ");
            where.Append("    SUM ( ");
            where.Append("    CASE ");
            where.Append("      WHEN tt.DOI_TUONG_ID IS NOT NULL ");
            where.Append("      AND dv.DOI_TUONG_ID  IS NOT NULL ");
            where.Append("      AND tt.DA_MOI_TIEM = 1 ");
            where.Append("      THEN 1 ");
            where.Append("      ELSE 0 ");
            where.Append("    END) AS SO_DOI_TUONG_DA_NHAN_SMS, ");
            where.Append("    SUM ( ");
            where.Append("    CASE ");
            where.Append("      WHEN tt.DOI_TUONG_ID IS NOT NULL ");
            where.Append("      AND dv.DOI_TUONG_ID  IS NOT NULL ");
            where.Append("      AND  NVL(tt.da_moi_tiem, 0) != 1 ");
            where.Append("      THEN 1 ");
            where.Append("      ELSE 0 ");
            where.Append("    END) AS SO_DOI_TUONG_CHUA_NHAN_SMS ");
            where.Append("  FROM KE_HOACH_TIEM k ");
            where.Append("  JOIN COSOTIEMCHUNG cs  ON cs.IS_ACTIVE = 0 AND cs.COSO_ID  = k.CO_SO_ID ");
            where.Append("  JOIN tinh t  ON t.TINH_ID = cs.TINH_ID ");
            where.Append("  LEFT JOIN huyen h  ON h.HUYEN_ID = cs.HUYEN_ID ");
            where.Append("  LEFT JOIN xa x  ON x.XA_ID = cs.XA_ID ");
            where.Append("  LEFT JOIN ");
            where.Append("    (SELECT dstt.DOI_TUONG_ID, dstt.DA_MOI_TIEM,  ");
            where.Append("      kct.KE_HOACH_TIEM_ID ");
            where.Append("    FROM danh_sach_tre_tiem dstt ");
            where.Append("    JOIN ke_hoach_tiem_chi_tiet kct  ON kct.IS_ACTIVE = 0  AND kct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID ");
            where.Append("    JOIN DOI_TUONG_2 dt  ON dt.DOI_TUONG_2_ID  = dstt.DOI_TUONG_ID AND dt.is_active = 0 ");
            where.Append("    WHERE dstt.is_active = 0 ");
            where.Append("    ) tt ON tt.KE_HOACH_TIEM_ID = k.KE_HOACH_TIEM_ID ");
            where.Append("  LEFT JOIN (select distinct DOI_TUONG_ID from dich_vu_dang_ky where IS_ACTIVE = 0 ) dv ");
            where.Append("  ON  dv.DOI_TUONG_ID = tt.DOI_TUONG_ID ");
            where.Append("  WHERE k.IS_ACTIVE   = 0 ");
            //Từ ngày
            if (!string.IsNullOrEmpty(SearchParam.TU_NGAY))
            {
                where.Append("  AND k.NGAY_BAT_DAU + k.SO_NGAY_TIEM -1 >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')  ");
                // Keeps a plan whose last day reaches the start of the range. A plan starting on
                // day 10 with SO_NGAY_TIEM 3 ends on day 12, so a TU_NGAY of day 12 keeps it and
                // day 13 drops it. The text must be in dd/MM/yyyy form for TO_DATE.
                parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            }
            //Đến ngày
            if (!string.IsNullOrEmpty(SearchParam.TOI_NGAY))
            {
                where.Append("  AND k.NGAY_BAT_DAU <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY')  ");
                // Together with the TU_NGAY clause, this keeps every plan whose days overlap the
                // range; leaving either bound empty leaves that side open.
                parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            }
            //Tỉnh / thành phố
            if (SearchParam.TINH_ID > 0)
            {
                where.Append("AND t.TINH_ID   = :tinhId ");
                // A zero or negative id means no province filter; the district and commune filters
                // below follow the same rule.
                parameters.Add("tinhId", SearchParam.TINH_ID);
            }

            //Quận/huyện
            if (SearchParam.HUYEN_ID > 0)
            {
                where.Append("AND h.HUYEN_ID   = :huyenId ");
                // h is LEFT JOINed, but once a district id is given, this WHERE test drops
                // facilities with no matching district.
                parameters.Add("huyenId", SearchParam.HUYEN_ID);
            }

            //Xã /phường
            if (SearchParam.XA_ID > 0)
            {
                where.Append("AND x.XA_ID   = :xaId ");
                // Likewise drops facilities with no matching commune. The GROUP BY that follows
                // repeats the plan type CASE text so the grouped expression matches the selected
                // one. It groups by names rather than ids, so plans that share area names, start
                // date, day count and type merge into one row.
                parameters.Add("xaId", SearchParam.XA_ID);
            }
            where.Append("  GROUP BY t.TENTINH, h.TENHUYEN, x.TENXA, k.NGAY_BAT_DAU,   k.SO_NGAY_TIEM, ");
            where.Append("    ( ");
            where.Append("    CASE ");
            where.Append("      WHEN k.LOAI_KE_HOACH = 1 ");
            where.Append("      THEN 'Trẻ em' ");
            where.Append("      WHEN k.LOAI_KE_HOACH = 2 ");
            where.Append("      THEN 'Phụ nữ' ELSE 'Tiêm dịch vụ'  ");
            where.Append("    END) ");
            where.Append("  ) ds ");
            where.Append("WHERE ds.TONG_SO_DOI_TUONG > 0 ");
            // rn orders by province, district and commune name under Vietnamese collation, then by
            // newest start date. Only this paged branch sorts the result by rn; the unpaged query
            // returns rn without an ORDER BY.
            if (SearchParam.PageNumber > 0)
            {
                var pagedSql = "select p.* from (" + where.ToString() + ") p where p.rn >= :fromRn and p.rn <= :toRn order by p.rn";
                // Pages are 1-based: PageSize 20 and PageNumber 3 give rows 41 to 60. A PageSize
                // of 0 gives the range 1 to 0 and returns no rows.
                var fromRn = SearchParam.PageSize * (SearchParam.PageNumber - 1) + 1;
                var toRn = SearchParam.PageSize * SearchParam.PageNumber;
                // fromRn and toRn are bound only here, because only the paged SQL uses them.
                parameters.Add("fromRn", fromRn);
                parameters.Add("toRn", toRn);
                return Query<LichTiemChungBO>(pagedSql, param: parameters, commandType: CommandType.Text).ToList();
            }

            // When PageNumber is zero or negative, every matching row is returned at once.
            return Query<LichTiemChungBO>(where.ToString(), param: parameters, commandType: CommandType.Text).ToList();
        }

        /// <summary>
        /// Counts grouped plan rows that have at least one listed subject, under the same filters
        /// as the list method; the paging fields are ignored.
        /// </summary>
        public int GetTongSoLichTiemChung(BaoCaoSearchBO SearchParam)
        {
            var parameters = new DynamicParameters();
            // The inner query computes only TONG_SO_DOI_TUONG, because the outer filter needs
            // nothing else. The joins and filters repeat the list query, so both start from the
            // same plan rows.
            var where = new StringBuilder();
            where.Append("SELECT COUNT(*) ");
            where.Append("FROM( ");
            where.Append("  SELECT  SUM ( ");
            where.Append("    CASE ");
            where.Append("      WHEN tt.DOI_TUONG_ID IS NOT NULL ");
            where.Append("      THEN 1 ");
            where.Append("      ELSE 0 ");
            where.Append("    END) AS TONG_SO_DOI_TUONG ");
            where.Append("  FROM KE_HOACH_TIEM k ");
            where.Append("  JOIN COSOTIEMCHUNG cs  ON cs.IS_ACTIVE = 0 AND cs.COSO_ID  = k.CO_SO_ID ");
            where.Append("  JOIN tinh t  ON t.TINH_ID = cs.TINH_ID ");
            where.Append("  LEFT JOIN huyen h  ON h.HUYEN_ID = cs.HUYEN_ID ");
            where.Append("  LEFT JOIN xa x  ON x.XA_ID = cs.XA_ID ");
            where.Append("  LEFT JOIN ");
            where.Append("    (SELECT dstt.DOI_TUONG_ID, ");
            where.Append("      kct.KE_HOACH_TIEM_ID ");
            where.Append("    FROM danh_sach_tre_tiem dstt ");
            where.Append("    JOIN ke_hoach_tiem_chi_tiet kct  ON kct.IS_ACTIVE = 0  AND kct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID ");
            where.Append("    JOIN DOI_TUONG_2 dt  ON dt.DOI_TUONG_2_ID  = dstt.DOI_TUONG_ID AND dt.is_active = 0 ");
            where.Append("    WHERE dstt.is_active = 0 ");
            where.Append("    ) tt ON tt.KE_HOACH_TIEM_ID = k.KE_HOACH_TIEM_ID ");
            where.Append("  LEFT JOIN (select distinct DOI_TUONG_ID from dich_vu_dang_ky where IS_ACTIVE = 0 ) dv ");
            where.Append("  ON  dv.DOI_TUONG_ID = tt.DOI_TUONG_ID ");
            where.Append("  WHERE k.IS_ACTIVE   = 0 ");
            //Từ ngày
            if (!string.IsNullOrEmpty(SearchParam.TU_NGAY))
            {
                where.Append("  AND k.NGAY_BAT_DAU + k.SO_NGAY_TIEM -1 >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')  ");
                // Same overlap rule as the list query: the plan's last day (NGAY_BAT_DAU +
                // SO_NGAY_TIEM - 1) must be on or after TU_NGAY.
                parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            }
            //Đến ngày
            if (!string.IsNullOrEmpty(SearchParam.TOI_NGAY))
            {
                where.Append("  AND k.NGAY_BAT_DAU <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY')  ");
                parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            }
            //Tỉnh / thành phố
            if (SearchParam.TINH_ID > 0)
            {
                where.Append("AND t.TINH_ID   = :tinhId ");
                parameters.Add("tinhId", SearchParam.TINH_ID);
            }

            //Quận/huyện
            if (SearchParam.HUYEN_ID > 0)
            {
                where.Append("AND h.HUYEN_ID   = :huyenId ");
                parameters.Add("huyenId", SearchParam.HUYEN_ID);
            }

            //Xã /phường
            if (SearchParam.XA_ID > 0)
            {
                where.Append("AND x.XA_ID   = :xaId ");
                // In the grouping below, the start date is grouped by its dd/MM/yyyy text, not by
                // the raw date value used in the list query.
                parameters.Add("xaId", SearchParam.XA_ID);
            }
            where.Append("  GROUP BY t.TENTINH, h.TENHUYEN, x.TENXA, TO_CHAR(k.NGAY_BAT_DAU, 'dd/MM/yyyy'),   k.SO_NGAY_TIEM, ");
            where.Append("    ( ");
            where.Append("    CASE ");
            where.Append("      WHEN k.LOAI_KE_HOACH = 1 ");
            where.Append("      THEN 'Trẻ em' ");
            where.Append("      WHEN k.LOAI_KE_HOACH = 2 ");
            where.Append("      THEN 'Phụ nữ' ELSE 'Tiêm dịch vụ'  ");
            where.Append("    END) ");
            where.Append("  ) ds ");
            where.Append("WHERE ds.TONG_SO_DOI_TUONG > 0 ");
            // The single COUNT(*) row is read as an int, and it is 0 when no group passes the
            // outer filter.
            var total = QueryFirst<int>(where.ToString(), parameters, commandType: CommandType.Text);
            return total;
        }

        #endregion
    }
}
