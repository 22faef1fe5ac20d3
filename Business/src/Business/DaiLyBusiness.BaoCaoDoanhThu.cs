/*
 * Builds Oracle-style SQL text (NVL2, TO_DATE, TRUNC, colon-prefixed binds) for revenue reports,
 * runs it through the inherited Query method with Dapper DynamicParameters, and returns typed
 * rows. Three methods count DICH_VU_DANG_KY registrations per service and location and multiply
 * the count by the service fee. The other two sum SO_TIEN from LICH_SU_NAP_TIEN_DAI_LY. The
 * registration queries share the same steps: the service id list in STRING_DS_DICH_VU_ID goes
 * through ToSafeIdList before it is concatenated, TU_NGAY and TOI_NGAY are bound as DD/MM/YYYY
 * strings, and the location filter comes from BuildLocationBaoCaoKinhDoanh, with PARENTID bound
 * whenever TINH_ID is not -1.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Dapper;
using Business.CommonBusiness;
using System.Text;
using System.Data;

namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<Model.TCMR.DAI_LY>
    {
        /// <summary>
        /// Returns one report row per province, district, commune and MA_CONG_TAC_VIEN, each
        /// holding a per-service breakdown that covers every service in dsDichVuDaChon, including
        /// those with no registrations.
        /// </summary>
        public List<BaoCaoKinhDoanhBO> GetDsBaoCaoDoanhThuChiTiet(BaoCaoSearchBO SearchParam, List<DichVuBO> dsDichVuDaChon)
        {
            // Each SQL row is one location, collaborator code and service. SO_LUONG is the number
            // of matching registrations, and THANH_TIEN is that count times PHI_DICH_VU. For
            // example, 3 registrations of a service with a fee of 50000 give SO_LUONG 3 and
            // THANH_TIEN 150000.
            StringBuilder query = new StringBuilder();
            query.Append("SELECT t.tentinh TEN_TINH, t.ma_bccs AS MA_CHI_NHANH, ");
            query.Append("  h.tenhuyen TEN_HUYEN, ");
            query.Append("  x.tenxa TEN_XA, ");
            query.Append("  dvdk.MA_CONG_TAC_VIEN, ");
            query.Append("  dv.DICH_VU_ID, ");
            query.Append("  dv.TEN_DICH_VU, ");
            // The inner joins on DICH_VU_DANG_KY make DICH_VU_ID non-null in every grouped row, so
            // NVL2 here yields the COUNT of registrations in the group.
            query.Append(" NVL2(dv.DICH_VU_ID, COUNT(dv.DICH_VU_ID),0) SO_LUONG, ");
            query.Append(" dv.PHI_DICH_VU DON_GIA, ");
            query.Append(" NVL2(dv.DICH_VU_ID, COUNT(dv.DICH_VU_ID),0) * dv.PHI_DICH_VU AS THANH_TIEN ");
            query.Append("FROM DICH_VU dv ");
            query.Append("JOIN DICH_VU_DANG_KY dvdk ");
            query.Append("ON dv.DICH_VU_ID = dvdk.DICH_VU_ID ");
            query.Append("JOIN DOI_TUONG_2 d ");
            query.Append("ON dvdk.DOI_TUONG_ID = d.DOI_TUONG_2_ID ");
            query.Append("JOIN DM_NGUOIDUNG u ");
            query.Append("ON u.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO ");
            query.Append("JOIN COSOTIEMCHUNG c ");
            query.Append("ON c.COSO_ID = u.COSO_ID ");
            // Because of DISTINCT this subquery yields at most one row per CO_SO_ID, so the LEFT
            // JOIN cannot multiply registration rows or inflate the counts.
            query.Append("LEFT JOIN (SELECT DISTINCT CO_SO_ID FROM DAI_LY WHERE IS_ACTIVE = 0) dl ");
            query.Append("ON c.COSO_ID = dl.CO_SO_ID ");
            query.Append("JOIN TINH t ");
            query.Append(" ON c.TINH_ID = t.TINH_ID ");
            // HUYEN and XA are LEFT joined, so a facility with no matching district or commune is
            // still counted, with a null TEN_HUYEN or TEN_XA.
            query.Append("LEFT JOIN HUYEN h ");
            query.Append(" ON c.HUYEN_ID = h.HUYEN_ID ");
            query.Append("LEFT JOIN XA x ");
            query.Append(" ON c.XA_ID = x.XA_ID ");
            // Every joined table except the location tables must have IS_ACTIVE = 0 for a
            // registration to be counted.
            query.Append("WHERE  dv.IS_ACTIVE              = 0 ");
            query.Append("AND dvdk.IS_ACTIVE            = 0 ");
            query.Append("AND u.IS_ACTIVE               = 0 ");
            query.Append("AND c.IS_ACTIVE               = 0 ");
            query.Append("  AND dv.DICH_VU_ID in (  ");
            // Only numeric ids survive ToSafeIdList, so the IN list contains only numbers and no
            // raw text from the caller.
            query.Append(ToSafeIdList(SearchParam.STRING_DS_DICH_VU_ID));
            query.Append("    )");
            // Both bounds are inclusive, and TRUNC drops the time of day. With TU_NGAY 01/03/2024
            // and TOI_NGAY 31/03/2024, a registration starting at 23:59 on 31 March is still
            // included.
            query.Append("AND TRUNC(dvdk.NGAY_BAT_DAU) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) ");
            query.Append("AND TRUNC(dvdk.NGAY_BAT_DAU) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ");
            // The location fragment is inserted between the date filter and GROUP BY, so it has to
            // start with AND and end with a space.
            query.Append(BuildLocationBaoCaoKinhDoanh(SearchParam));
            // GROUP BY has to list every non-aggregated column in the SELECT, including
            // dv.PHI_DICH_VU, which feeds THANH_TIEN.
            query.Append("GROUP BY t.tentinh, t.ma_bccs,  ");
            query.Append("  h.tenhuyen, ");
            query.Append("  x.tenxa, ");
            query.Append("  dvdk.MA_CONG_TAC_VIEN, ");
            query.Append("  dv.DICH_VU_ID, ");
            query.Append("  dv.TEN_DICH_VU, ");
            query.Append("  dv.PHI_DICH_VU ");
            query.Append("ORDER BY t.TENTINH, ");
            query.Append("  h.TENHUYEN, ");
            query.Append("  x.TENXA, ");
            query.Append("  dv.TEN_DICH_VU");

            var s = new DynamicParameters();
            s.Add("TU_NGAY", SearchParam.TU_NGAY);
            s.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            // TINH_ID of -1 means no province is chosen, and in that case PARENTID is not bound at
            // all.
            if (SearchParam.TINH_ID != -1)
            {
                s.Add("PARENTID", GetParentIdBaoCaoKinhDoanh(SearchParam));
            }
            // Rows are grouped again in memory by location plus collaborator code, so each group
            // holds one row per service that had registrations for that pair.
            var temp = Query<BaoCaoKinhDoanhBO>(query.ToString(), s).ToList().GroupBy(z => new { z.TEN_TINH, z.MA_CHI_NHANH, z.TEN_HUYEN, z.TEN_XA, z.MA_CONG_TAC_VIEN });
            var data = new List<BaoCaoKinhDoanhBO>();
            foreach (var item in temp)
            {
                var itemBC = new BaoCaoKinhDoanhBO()
                {
                    TEN_TINH = item.Key.TEN_TINH,
                    MA_CHI_NHANH = item.Key.MA_CHI_NHANH,
                    TEN_HUYEN = item.Key.TEN_HUYEN,
                    TEN_XA = item.Key.TEN_XA,
                    MA_CONG_TAC_VIEN = item.Key.MA_CONG_TAC_VIEN
                };
                // lstTempDichVu is a fresh copy of dsDichVuDaChon for every group. Removals
                // therefore leave the caller's list untouched, and the next group starts again
                // from the full selection.
                List<BC_DOANH_THU_DICH_VU> lstBcDv = new List<BC_DOANH_THU_DICH_VU>();
                List<DichVuBO> lstTempDichVu = new List<DichVuBO>(dsDichVuDaChon);
                foreach (var itemDichVu in item)
                {
                    var itemBcDv = new BC_DOANH_THU_DICH_VU()
                    {
                        DICH_VU_ID = itemDichVu.DICH_VU_ID,
                        TEN_DICH_VU = itemDichVu.TEN_DICH_VU,
                        SO_LUONG = itemDichVu.SO_LUONG,
                        DON_GIA = itemDichVu.DON_GIA,
                        THANH_TIEN = itemDichVu.THANH_TIEN
                    };
                    lstBcDv.Add(itemBcDv);
                    // Each service found in the SQL rows is crossed off the copy. RemoveAll also
                    // drops duplicate entries with the same DICH_VU_ID, so none of them is padded
                    // later.
                    if (lstTempDichVu.Find(o => o.DICH_VU_ID == itemDichVu.DICH_VU_ID) != null)
                    {
                        lstTempDichVu.RemoveAll(x => x.DICH_VU_ID == itemDichVu.DICH_VU_ID);
                    }
                }
                // The selected services still left had no registrations for this group. They are
                // added with only DICH_VU_ID and DON_GIA set (PHI_DICH_VU, or 0 when null), so
                // SO_LUONG and THANH_TIEN keep their default values.
                foreach (var itemDvDaChon in lstTempDichVu)
                {

                    lstBcDv.Add(new BC_DOANH_THU_DICH_VU()
                    {
                        DICH_VU_ID = itemDvDaChon.DICH_VU_ID,
                        DON_GIA = itemDvDaChon.PHI_DICH_VU ?? 0
                    });
                }
                // Sorting by DICH_VU_ID gives every group its services in the same order. For
                // example, with selected ids 1, 2 and 3, and SQL rows only for 1 and 3, the padded
                // entry for 2 lands between them.
                itemBC.DS_DOANH_THU_DICH_VU = lstBcDv.OrderBy(z => z.DICH_VU_ID).ToList();
                data.Add(itemBC);
            };
            return data;
        }

        /// <summary>
        /// Returns one total row per selected active service: the summed count and summed revenue
        /// over every location that matches the search.
        /// </summary>
        public List<SUM_DOANH_THU_DICH_VU> GetSumBaoCaoDoanhThuTongQuan(BaoCaoSearchBO SearchParam)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT DV.TEN_DICH_VU, ");
            query.Append("  DV.PHI_DICH_VU DON_GIA, ");
            query.Append("  SUM(DATA.SO_LUONG) SUM_SO_LUONG, ");
            query.Append("  SUM(DATA.THANH_TIEN) SUM_THANH_TIEN ");
            query.Append("FROM ");
            // DV is the driving set of selected services with IS_ACTIVE = 0. Because of the LEFT
            // JOIN below, a service with no registrations still appears, but with SUM_SO_LUONG and
            // SUM_SUM_THANH_TIEN null rather than 0.
            query.Append("  (SELECT * FROM DICH_VU WHERE IS_ACTIVE = 0 AND DICH_VU_ID IN ( ");
            query.Append(ToSafeIdList(SearchParam.STRING_DS_DICH_VU_ID));
            query.Append("    )");
            query.Append("  ) DV ");
            query.Append("LEFT JOIN ");
            // How fine the inner grouping is depends on the search. TINH_ID -1 groups by province,
            // HUYEN_ID -1 by province and district, and otherwise by province, district and
            // commune. The SELECT, GROUP BY and ORDER BY branches below must stay in step.
            if (SearchParam.TINH_ID == -1)
            {
                query.Append("(SELECT t.tentinh TEN_TINH, ");
            }
            else if (SearchParam.HUYEN_ID == -1)
            {
                query.Append("(SELECT t.tentinh TEN_TINH, ");
                query.Append("  h.tenhuyen TEN_HUYEN, ");
            }
            else
            {
                query.Append("(SELECT t.tentinh TEN_TINH, ");
                query.Append("  h.tenhuyen TEN_HUYEN, ");
                query.Append("  x.tenxa TEN_XA, ");
            }
            // The location branch above ends with a comma, which this service column continues.
            query.Append("  dv.DICH_VU_ID, ");
            query.Append("  dv.TEN_DICH_VU, ");
            query.Append(" NVL2(dv.DICH_VU_ID, COUNT(dv.DICH_VU_ID),0) SO_LUONG, ");
            query.Append(" dv.PHI_DICH_VU DON_GIA, ");
            query.Append(" NVL2(dv.DICH_VU_ID, COUNT(dv.DICH_VU_ID),0) * dv.PHI_DICH_VU AS THANH_TIEN ");
            query.Append("FROM DICH_VU dv ");
            query.Append("JOIN DICH_VU_DANG_KY dvdk ");
            query.Append("ON dv.DICH_VU_ID = dvdk.DICH_VU_ID ");
            query.Append("JOIN DOI_TUONG_2 d ");
            query.Append("ON dvdk.DOI_TUONG_ID = d.DOI_TUONG_2_ID ");
            query.Append("JOIN DM_NGUOIDUNG u ");
            query.Append("ON u.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO ");
            query.Append("JOIN COSOTIEMCHUNG c ");
            query.Append("ON c.COSO_ID = u.COSO_ID ");
            query.Append("JOIN TINH t ");
            query.Append("ON c.TINH_ID = t.TINH_ID ");
            query.Append(" LEFT JOIN HUYEN h ");
            query.Append("ON c.HUYEN_ID = h.HUYEN_ID ");
            query.Append(" LEFT JOIN XA x ");
            query.Append("ON c.XA_ID                    = x.XA_ID ");
            query.Append("WHERE  dv.IS_ACTIVE              = 0 ");
            query.Append("AND dvdk.IS_ACTIVE            = 0 ");
            query.Append("AND u.IS_ACTIVE               = 0 ");
            query.Append("AND c.IS_ACTIVE               = 0 ");
            query.Append("  AND dv.DICH_VU_ID in (  ");
            query.Append(ToSafeIdList(SearchParam.STRING_DS_DICH_VU_ID));
            query.Append("    )");
            query.Append("AND TRUNC(dvdk.NGAY_BAT_DAU) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) ");
            query.Append("AND TRUNC(dvdk.NGAY_BAT_DAU) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ");
            query.Append(BuildLocationBaoCaoKinhDoanh(SearchParam));
            // Each branch lists the same location columns as the matching SELECT branch; a
            // mismatch would make Oracle reject the non-grouped column.
            if (SearchParam.TINH_ID == -1)
            {
                query.Append("GROUP BY t.tentinh, ");
            }
            else if (SearchParam.HUYEN_ID == -1)
            {
                query.Append("GROUP BY t.tentinh, ");
                query.Append("  h.tenhuyen, ");
            }
            else
            {
                query.Append("GROUP BY t.tentinh, ");
                query.Append("  h.tenhuyen, ");
                query.Append("  x.tenxa, ");
            }
            query.Append("  dv.DICH_VU_ID, ");
            query.Append("  dv.TEN_DICH_VU, ");
            query.Append("  dv.PHI_DICH_VU ");
            // An ORDER BY inside the DATA subquery does not set the final order; only the outer
            // ORDER BY DV.DICH_VU_ID does.
            if (SearchParam.TINH_ID == -1)
            {
                query.Append("ORDER BY t.TENTINH, ");
            }
            else if (SearchParam.HUYEN_ID == -1)
            {
                query.Append("ORDER BY t.TENTINH, ");
                query.Append("  h.TENHUYEN, ");
            }
            else
            {
                query.Append("ORDER BY t.TENTINH, ");
                query.Append("  h.TENHUYEN, ");
                query.Append("  x.TENXA, ");
            }
            query.Append("  dv.TEN_DICH_VU ");
            // The outer query folds the per-location rows back into one row per service. For
            // example, rows of (2, 100000) in one province and (1, 50000) in another sum to
            // SUM_SO_LUONG 3 and SUM_THANH_TIEN 150000.
            query.Append("  ) DATA ON DV.DICH_VU_ID = DATA.DICH_VU_ID ");
            query.Append("GROUP BY DV.DICH_VU_ID, dv.ten_dich_vu, ");
            query.Append("  DV.PHI_DICH_VU ");
            query.Append("ORDER BY DV.DICH_VU_ID");

            var s = new DynamicParameters();
            s.Add("TU_NGAY", SearchParam.TU_NGAY);
            s.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            // PARENTID is bound under the same TINH_ID condition as in the other registration
            // queries.
            if (SearchParam.TINH_ID != -1)
            {
                s.Add("PARENTID", GetParentIdBaoCaoKinhDoanh(SearchParam));
            }
            var data = Query<SUM_DOANH_THU_DICH_VU>(query.ToString(), s);
            var list = data.ToList();
            return list;
        }

        /// <summary>
        /// Same per-service totals as GetSumBaoCaoDoanhThuTongQuan, except that the inner query
        /// always groups by province, district and commune.
        /// </summary>
        public List<SUM_DOANH_THU_DICH_VU> GetSumBaoCaoDoanhThuChiTiet(BaoCaoSearchBO SearchParam)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT DV.TEN_DICH_VU, ");
            query.Append("  DV.PHI_DICH_VU DON_GIA, ");
            query.Append("  SUM(DATA.SO_LUONG) SUM_SO_LUONG, ");
            query.Append("  SUM(DATA.THANH_TIEN) SUM_THANH_TIEN ");
            query.Append("FROM ");
            query.Append("  (SELECT * FROM DICH_VU WHERE IS_ACTIVE = 0 AND DICH_VU_ID IN ( ");
            query.Append(ToSafeIdList(SearchParam.STRING_DS_DICH_VU_ID));
            query.Append("    )");
            query.Append("  ) DV ");
            query.Append("LEFT JOIN ");
            query.Append("(SELECT t.tentinh TEN_TINH, ");
            query.Append("  h.tenhuyen TEN_HUYEN, ");
            query.Append("  x.tenxa TEN_XA, ");
            query.Append("  dv.DICH_VU_ID, ");
            query.Append("  dv.TEN_DICH_VU, ");
            query.Append(" NVL2(dv.DICH_VU_ID, COUNT(dv.DICH_VU_ID),0) SO_LUONG, ");
            query.Append(" dv.PHI_DICH_VU DON_GIA, ");
            query.Append(" NVL2(dv.DICH_VU_ID, COUNT(dv.DICH_VU_ID),0) * dv.PHI_DICH_VU AS THANH_TIEN ");
            query.Append("FROM DICH_VU dv ");
            query.Append("JOIN DICH_VU_DANG_KY dvdk ");
            query.Append("ON dv.DICH_VU_ID = dvdk.DICH_VU_ID ");
            query.Append("JOIN DOI_TUONG_2 d ");
            query.Append("ON dvdk.DOI_TUONG_ID = d.DOI_TUONG_2_ID ");
            query.Append("JOIN DM_NGUOIDUNG u ");
            query.Append("ON u.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO ");
            query.Append("JOIN COSOTIEMCHUNG c ");
            query.Append("ON c.COSO_ID = u.COSO_ID ");
            // Here HUYEN and XA are inner joined, unlike in the overview query. Registrations at
            // facilities without a matching district or commune are left out of these totals.
            query.Append("JOIN TINH t ");
            query.Append("ON c.TINH_ID = t.TINH_ID ");
            query.Append("JOIN HUYEN h ");
            query.Append("ON c.HUYEN_ID = h.HUYEN_ID ");
            query.Append("JOIN XA x ");
            query.Append("ON c.XA_ID                    = x.XA_ID ");
            query.Append("WHERE  dv.IS_ACTIVE              = 0 ");
            query.Append("AND dvdk.IS_ACTIVE            = 0 ");
            query.Append("AND u.IS_ACTIVE               = 0 ");
            query.Append("AND c.IS_ACTIVE               = 0 ");
            query.Append("  AND dv.DICH_VU_ID in (  ");
            query.Append(ToSafeIdList(SearchParam.STRING_DS_DICH_VU_ID));
            query.Append("    )");
            query.Append("AND TRUNC(dvdk.NGAY_BAT_DAU) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) ");
            query.Append("AND TRUNC(dvdk.NGAY_BAT_DAU) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ");
            query.Append(BuildLocationBaoCaoKinhDoanh(SearchParam));
            query.Append("GROUP BY t.tentinh, ");
            query.Append("  h.tenhuyen, ");
            query.Append("  x.tenxa, ");
            query.Append("  dv.DICH_VU_ID, ");
            query.Append("  dv.TEN_DICH_VU, ");
            query.Append("  dv.PHI_DICH_VU ");
            query.Append("ORDER BY t.TENTINH, ");
            query.Append("  h.TENHUYEN, ");
            query.Append("  x.TENXA, ");
            query.Append("  dv.TEN_DICH_VU ");
            query.Append("  ) DATA ON DV.DICH_VU_ID = DATA.DICH_VU_ID ");
            // The outer GROUP BY includes DV.DICH_VU_ID, so two services that share a name and fee
            // still stay separate rows.
            query.Append("GROUP BY DV.DICH_VU_ID, DV.TEN_DICH_VU, ");
            query.Append("  DV.PHI_DICH_VU ");
            query.Append("ORDER BY DV.DICH_VU_ID");

            var s = new DynamicParameters();
            s.Add("TU_NGAY", SearchParam.TU_NGAY);
            s.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            if (SearchParam.TINH_ID != -1)
            {
                s.Add("PARENTID", GetParentIdBaoCaoKinhDoanh(SearchParam));
            }
            var data = Query<SUM_DOANH_THU_DICH_VU>(query.ToString(), s);
            var list = data.ToList();
            return list;
        }

        /// <summary>
        /// Sums SO_TIEN per province, district and commune over LICH_SU_NAP_TIEN_DAI_LY rows within
        /// the date range, with CODE '00' and an active DAI_LY. Location filters are bound as
        /// parameters here instead of coming from BuildLocationBaoCaoKinhDoanh.
        /// </summary>
        public List<DoanhThuTheCaoBO> GetDoanhThuTheCaoTongQuan(BaoCaoSearchBO SearchParam)
        {
            // The parameters are created first because the location conditions below add their
            // binds while the SQL is being built.
            var s = new DynamicParameters();
            StringBuilder query = new StringBuilder();
            query.Append("SELECT t.TENTINH TEN_TINH, ");
            query.Append("  h.TENHUYEN TEN_HUYEN, ");
            query.Append("  x.TENXA TEN_XA, ");
            // NVL turns null amounts into 0 before summing, so a group with only null amounts
            // reports 0 rather than null.
            query.Append("  SUM(NVL(ntdl.SO_TIEN, 0)) TONG_TIEN ");
            query.Append("FROM LICH_SU_NAP_TIEN_DAI_LY ntdl ");
            query.Append("JOIN DAI_LY dl ");
            query.Append("ON ntdl.DAI_LY_ID = dl.DAI_LY_ID ");
            query.Append("JOIN COSOTIEMCHUNG cstc ");
            query.Append("ON dl.CO_SO_ID = cstc.COSO_ID ");
            query.Append("JOIN TINH t ");
            // The IS_ACTIVE check sits in the ON clause of the LEFT JOINs. An inactive district or
            // commune leaves TEN_HUYEN or TEN_XA null, and the amount still counts. An inactive
            // province, because of the inner join, drops the row.
            query.Append(" ON cstc.TINH_ID = t.TINH_ID AND t.IS_ACTIVE    = 0 ");
            query.Append("LEFT JOIN HUYEN h ");
            query.Append(" ON cstc.HUYEN_ID = h.HUYEN_ID AND h.IS_ACTIVE    = 0 ");
            query.Append("LEFT JOIN XA x ");
            query.Append(" ON cstc.XA_ID      = x.XA_ID AND x.IS_ACTIVE    = 0 ");
            query.Append("WHERE dl.IS_ACTIVE = 0 ");
            query.Append("AND ntdl.CODE      = '00' ");
            if (SearchParam.TINH_ID != -1)
            {
                query.Append("AND cstc.TINH_ID   = :pTINH_ID ");
                s.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            // Both 0 and -1 mean no district filter; any other value restricts the rows to that
            // HUYEN_ID.
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                query.Append("AND cstc.HUYEN_ID   = :pHUYEN_ID ");
                s.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (SearchParam.XA_ID != 0 && SearchParam.XA_ID != -1)
            {
                query.Append("AND cstc.XA_ID   = :pXA_ID ");
                s.Add("pXA_ID", SearchParam.XA_ID);
            }
            // Same inclusive, date-only range as the registration reports, but applied to
            // NGAY_NAP.
            query.Append("AND TRUNC(ntdl.NGAY_NAP) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) ");
            query.Append("AND TRUNC(ntdl.NGAY_NAP) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ");
            query.Append("GROUP BY t.TENTINH, ");
            query.Append("  h.TENHUYEN, ");
            query.Append("  x.TENXA ");
            query.Append("ORDER BY t.TENTINH, ");
            query.Append("  h.TENHUYEN, ");
            query.Append("  x.TENXA");

            // The date binds are added after the SQL is complete. They appear in the text in every
            // case, so they are always needed.
            s.Add("TU_NGAY", SearchParam.TU_NGAY);
            s.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            return Query<DoanhThuTheCaoBO>(query.ToString(), s).ToList();
        }

        /// <summary>
        /// Returns one grand total of SO_TIEN across all locations for the date range, using the
        /// same CODE and DAI_LY.IS_ACTIVE filters as GetDoanhThuTheCaoTongQuan. No location filter
        /// is applied.
        /// </summary>
        public decimal? GetSumDoanhThuTheCaoTongQuan(BaoCaoSearchBO SearchParam)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT SUM(NVL(ntdl.SO_TIEN, 0)) TONG_TIEN ");
            query.Append("FROM LICH_SU_NAP_TIEN_DAI_LY ntdl ");
            query.Append("JOIN DAI_LY dl ");
            query.Append("ON ntdl.DAI_LY_ID         = dl.DAI_LY_ID ");
            query.Append("WHERE dl.IS_ACTIVE        = 0 ");
            query.Append("AND ntdl.CODE             = '00' ");
            query.Append("AND TRUNC(ntdl.NGAY_NAP) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) ");
            query.Append("AND TRUNC(ntdl.NGAY_NAP) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))");

            var s = new DynamicParameters();
            s.Add("TU_NGAY", SearchParam.TU_NGAY);
            s.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            // The aggregate always returns one row. SUM over no matching rows is NULL, so the
            // method returns null instead of 0 when nothing was topped up in the range.
            return Query<decimal?>(query.ToString(), s).FirstOrDefault();
        }

        /// <summary>
        /// Cleans a comma-separated id list before it is concatenated into SQL. Each part is
        /// trimmed of spaces and single quotes, and kept only if it parses as an invariant-culture
        /// decimal. For example, "'12', 7,abc" becomes "12, 7". Null or empty input is returned
        /// unchanged, and input with no numeric part becomes an empty string.
        /// </summary>
        private static string ToSafeIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                return ids;
            }
            var safeIds = new List<string>();
            foreach (var part in ids.Split(','))
            {
                decimal id;
                if (decimal.TryParse(part.Trim().Trim('\''), NumberStyles.Number, CultureInfo.InvariantCulture, out id))
                {
                    // Re-formatting the parsed value, instead of reusing the trimmed text, means
                    // only digits, a sign and a decimal point can reach the SQL.
                    safeIds.Add(id.ToString(CultureInfo.InvariantCulture));
                }
            }
            return string.Join(", ", safeIds);
        }
    }
}
