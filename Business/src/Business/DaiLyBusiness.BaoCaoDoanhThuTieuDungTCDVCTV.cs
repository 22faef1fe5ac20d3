/*
 * Builds Oracle revenue reports of registered services, filtered by a start-date range and
 * optional service, location and collaborator-code filters, with values bound through Dapper
 * parameters. Both public methods assemble the same joins, active-flag checks and filters, then
 * differ in grouping: the first groups by province, district, collaborator code and service, and
 * the second groups by service alone. The detail method regroups rows in memory per province,
 * district and collaborator, and pads each group with zero-count entries for selected services
 * that had no registrations. ParseDsDichVuId turns a comma-separated id string into decimals for
 * an IN list.
 */
using Business.CommonBusiness;
using Business.CommonHelper;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<DAI_LY>
    {
        /// <summary>
        /// Returns one report per province, district and collaborator code, each holding its
        /// service rows plus a zero-quantity row for every service in dsDichVuDaChon that the group
        /// lacks. The filter steps are duplicated in GetSumBaoCaoDoanhThuTieuDungTCDVCTV, so a
        /// filter changed here must also be changed there to keep the totals consistent.
        /// </summary>
        public List<BaoCaoKinhDoanhBO> GetBaoCaoDoanhThuTieuDungTCDVCTV(BaoCaoSearchBO SearchParam, List<DichVuBO> dsDichVuDaChon)
        {
            // AppendFormat replaces every {0} with the short 0, so each IS_ACTIVE check compares
            // against the literal 0. SO_LUONG counts registrations per group, and THANH_TIEN
            // multiplies that count by the fee; three registrations at a fee of 50000 give 150000.
            // TRUNC on both sides makes the date range inclusive of whole days.
            StringBuilder sb = new StringBuilder();
            DynamicParameters parameters = new DynamicParameters();

            //1 Default condition
            sb.AppendFormat(@"SELECT t.TENTINH TEN_TINH,
                                  h.TENHUYEN TEN_HUYEN,
                                  dvdk.MA_CONG_TAC_VIEN,
                                  dv.DICH_VU_ID,
                                  dv.TEN_DICH_VU,
                                  NVL2(dv.DICH_VU_ID,COUNT(dv.DICH_VU_ID),0) SO_LUONG,
                                  dv.PHI_DICH_VU DON_GIA,
                                  NVL2(dv.DICH_VU_ID,COUNT(dv.DICH_VU_ID),0) * dv.PHI_DICH_VU AS THANH_TIEN
                                FROM dich_vu dv
                                JOIN tcdv_dich_vu_dang_ky dvdk
                                ON dv.DICH_VU_ID = dvdk.DICH_VU_ID
                                JOIN doi_tuong_2 dt
                                ON dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID
                                JOIN dm_nguoidung dmnd
                                ON dmnd.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO
                                JOIN COSOTIEMCHUNG cs
                                ON cs.COSO_ID = dmnd.COSO_ID
                                LEFT JOIN tcdv_dai_ly dl
                                ON cs.COSO_ID    = dl.CO_SO_ID
                                AND dl.IS_ACTIVE = 0
                                JOIN tinh t
                                ON cs.TINH_ID = t.TINH_ID
                                LEFT JOIN huyen h
                                ON h.HUYEN_ID = cs.HUYEN_ID
                                WHERE dv.IS_ACTIVE            = {0}
                                AND dvdk.IS_ACTIVE            = {0}
                                AND dmnd.IS_ACTIVE            = {0}
                                AND cs.IS_ACTIVE              = {0}
                                AND TRUNC(dvdk.NGAY_BAT_DAU) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY'))
                                AND TRUNC(dvdk.NGAY_BAT_DAU) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ", (short)0);
            // TU_NGAY and TOI_NGAY are bound as text and parsed by TO_DATE, so they must be in
            // DD/MM/YYYY form.
            parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            //2 Add search condition
            if (SearchParam.LOAI_DICH_VU != null)
            {
                // -1 means all service types; any other value is written into the SQL text as a
                // literal instead of being bound.
                if ((int?)SearchParam.LOAI_DICH_VU != -1)
                {
                    sb.AppendFormat("AND dv.LOAI_DICH_VU = {0} ", SearchParam.LOAI_DICH_VU);
                }
            }
            if (SearchParam.DS_DICH_VU_ID != null && SearchParam.DS_DICH_VU_ID.Count > 0)
            {
                // The helper adds one parameter per id and returns the placeholder text that goes
                // inside IN ( ... ).
                string inSql = CommonConvert.InsertDapperParameters(ref parameters, SearchParam.DS_DICH_VU_ID, "dsDichVuId");
                sb.AppendFormat("AND dv.DICH_VU_ID IN ( " + inSql + ") ");
            }
            if (!string.IsNullOrEmpty(SearchParam.STRING_DS_DICH_VU_ID) && SearchParam.STRING_DS_DICH_VU_ID.Length > 0)
            {
                // The two id lists use different prefixes and their IN conditions are ANDed, so
                // when both are given a service must appear in each.
                string inSqlString = CommonConvert.InsertDapperParameters(ref parameters, ParseDsDichVuId(SearchParam.STRING_DS_DICH_VU_ID), "strDsDichVuId");
                sb.AppendFormat("AND dv.DICH_VU_ID IN ( " + inSqlString + ") ");
            }
            // -1 means all provinces.
            if (SearchParam.TINH_ID != -1)
            {
                sb.Append("AND cs.TINH_ID   = :pTINH_ID ");
                parameters.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            // Both 0 and -1 mean all districts.
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sb.Append("AND cs.HUYEN_ID   = :pHUYEN_ID ");
                parameters.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (!string.IsNullOrEmpty(SearchParam.MA_CONG_TAC_VIEN) && SearchParam.MA_CONG_TAC_VIEN.Length > 0)
            {
                // Case-insensitive substring match, because both sides are lowercased; a search of
                // "ab" matches a code of "XAB12".
                sb.Append("AND INSTR(LOWER(dvdk.MA_CONG_TAC_VIEN),:maCTV) > 0 ");
                parameters.Add("maCTV", SearchParam.MA_CONG_TAC_VIEN.ToLower());
            }
            // Name and fee are in GROUP BY so they can be selected. The Vietnamese linguistic sort
            // orders names by that language's alphabet rather than by byte value.
            sb.Append(@"GROUP BY t.TENTINH,
                          h.TENHUYEN,
                          dvdk.MA_CONG_TAC_VIEN,
                          dv.DICH_VU_ID,
                          dv.TEN_DICH_VU,
                          dv.PHI_DICH_VU
                        ORDER BY NLSSORT(t.TENTINH,'NLS_SORT=vietnamese'),
                          NLSSORT(h.TENHUYEN,'NLS_SORT=vietnamese'),
                          dvdk.MA_CONG_TAC_VIEN,
                          NLSSORT(dv.TEN_DICH_VU,'NLS_SORT=vietnamese') ");

            //3 Do query
            string sql = sb.ToString();
            // LINQ GroupBy keeps the order in which each key first appears, so groups follow the
            // SQL ordering. A null district name from the left join still forms its own key.
            var listRp = this.Query<BaoCaoKinhDoanhBO>(sql, parameters).ToList()
                        .GroupBy(z => new { z.TEN_TINH, z.TEN_HUYEN, z.MA_CONG_TAC_VIEN });

            List<BaoCaoKinhDoanhBO> DsBaoCaoKinhDoanh = new List<BaoCaoKinhDoanhBO>();
            foreach (var t in listRp)
            {
                // One report row per group, carrying only the grouping key; the service rows are
                // attached below.
                BaoCaoKinhDoanhBO baoCao = new BaoCaoKinhDoanhBO()
                {
                    TEN_TINH = t.Key.TEN_TINH,
                    TEN_HUYEN = t.Key.TEN_HUYEN,
                    MA_CONG_TAC_VIEN = t.Key.MA_CONG_TAC_VIEN
                };
                List<BC_DOANH_THU_DICH_VU> DS_DOANH_THU_DICH_VU = new List<BC_DOANH_THU_DICH_VU>();
                // A fresh copy per group, so removals here leave other groups and the caller's
                // list untouched.
                List<DichVuBO> dsDichVuChuaLapBaoCao = new List<DichVuBO>(dsDichVuDaChon);
                foreach (var c in t)
                {
                    BC_DOANH_THU_DICH_VU doanhThu = new BC_DOANH_THU_DICH_VU()
                    {
                        DICH_VU_ID = c.DICH_VU_ID,
                        TEN_DICH_VU = c.TEN_DICH_VU,
                        SO_LUONG = c.SO_LUONG,
                        DON_GIA = c.DON_GIA,
                        THANH_TIEN = c.THANH_TIEN
                    };
                    DS_DOANH_THU_DICH_VU.Add(doanhThu);
                    // RemoveAll drops every entry with this id, duplicates included. Services
                    // returned by the query but absent from dsDichVuDaChon are kept as rows
                    // without affecting the padding.
                    if (dsDichVuChuaLapBaoCao.Find(o => o.DICH_VU_ID == c.DICH_VU_ID) != null)
                    {
                        dsDichVuChuaLapBaoCao.RemoveAll(x => x.DICH_VU_ID == c.DICH_VU_ID);
                    }
                }

                foreach (var i in dsDichVuChuaLapBaoCao)
                {
                    // Padding rows set only the id and the unit price, with a null fee becoming 0.
                    // Quantity, amount and name keep their defaults.
                    DS_DOANH_THU_DICH_VU.Add(new BC_DOANH_THU_DICH_VU()
                    {
                        DICH_VU_ID = i.DICH_VU_ID,
                        DON_GIA = i.PHI_DICH_VU ?? 0
                    });
                }

                // Sorting by id gives every group the same service order whenever the groups hold
                // the same set of ids.
                baoCao.DS_DOANH_THU_DICH_VU = DS_DOANH_THU_DICH_VU.OrderBy(z => z.DICH_VU_ID).ToList();
                DsBaoCaoKinhDoanh.Add(baoCao);
            }

            // Empty when no registrations match, whatever dsDichVuDaChon contains.
            return DsBaoCaoKinhDoanh;
        }

        /// <summary>
        /// Totals per service across every matching location and collaborator, using the same
        /// filters as the detail report. Services with no registrations are absent here rather than
        /// padded, and rows are ordered by service name.
        /// </summary>
        public List<BC_DOANH_THU_DICH_VU> GetSumBaoCaoDoanhThuTieuDungTCDVCTV(BaoCaoSearchBO SearchParam)
        {
            StringBuilder sb = new StringBuilder();
            DynamicParameters parameters = new DynamicParameters();

            //1 Default condition
            sb.AppendFormat(@"SELECT dv.TEN_DICH_VU,
                                  dv.DICH_VU_ID,
                                  dv.PHI_DICH_VU DON_GIA,
                                  NVL2(dv.DICH_VU_ID, COUNT(dv.DICH_VU_ID),0) SO_LUONG,
                                  NVL2(dv.DICH_VU_ID,COUNT(dv.DICH_VU_ID),0) * dv.PHI_DICH_VU AS THANH_TIEN
                                FROM DICH_VU dv
                                JOIN tcdv_dich_vu_dang_ky dvdk
                                ON dv.DICH_VU_ID = dvdk.DICH_VU_ID
                                JOIN doi_tuong_2 dt
                                ON dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID
                                JOIN dm_nguoidung dmnd
                                ON dmnd.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO
                                JOIN COSOTIEMCHUNG cs
                                ON cs.COSO_ID = dmnd.COSO_ID
                                LEFT JOIN tcdv_dai_ly dl
                                ON cs.COSO_ID    = dl.CO_SO_ID
                                AND dl.IS_ACTIVE = 0
                                JOIN tinh t
                                ON cs.TINH_ID = t.TINH_ID
                                LEFT JOIN huyen h
                                ON h.HUYEN_ID = cs.HUYEN_ID
                                WHERE dv.IS_ACTIVE            = {0}
                                AND dvdk.IS_ACTIVE            = {0}
                                AND dmnd.IS_ACTIVE            = {0}
                                AND cs.IS_ACTIVE              = {0}
                                AND TRUNC(dvdk.NGAY_BAT_DAU) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY'))
                                AND TRUNC(dvdk.NGAY_BAT_DAU) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ", (short)0);
            // Same date format and inclusive whole-day range as the detail query.
            parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            //2 Add search condition
            if (SearchParam.LOAI_DICH_VU != null)
            {
                // -1 means all service types, as in the detail query.
                if ((int?)SearchParam.LOAI_DICH_VU != -1)
                {
                    sb.AppendFormat("AND dv.LOAI_DICH_VU = {0} ", SearchParam.LOAI_DICH_VU);
                }
            }

            // Same IN-list binding and prefixes as the detail query, so the totals use the same
            // service filter.
            if (SearchParam.DS_DICH_VU_ID != null && SearchParam.DS_DICH_VU_ID.Count > 0)
            {
                string inSql = CommonConvert.InsertDapperParameters(ref parameters, SearchParam.DS_DICH_VU_ID, "dsDichVuId");
                sb.AppendFormat("AND dv.DICH_VU_ID IN ( " + inSql + ") ");
            }
            if (!string.IsNullOrEmpty(SearchParam.STRING_DS_DICH_VU_ID) && SearchParam.STRING_DS_DICH_VU_ID.Length > 0)
            {
                string inSqlString = CommonConvert.InsertDapperParameters(ref parameters, ParseDsDichVuId(SearchParam.STRING_DS_DICH_VU_ID), "strDsDichVuId");
                sb.AppendFormat("AND dv.DICH_VU_ID IN ( " + inSqlString + ") ");
            }
            // Same location filters as the detail query: -1 means all provinces, and 0 or -1 means
            // all districts.
            if (SearchParam.TINH_ID != -1)
            {
                sb.Append("AND cs.TINH_ID   = :pTINH_ID ");
                parameters.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sb.Append("AND cs.HUYEN_ID   = :pHUYEN_ID ");
                parameters.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            // Same case-insensitive substring match on collaborator code.
            if (!string.IsNullOrEmpty(SearchParam.MA_CONG_TAC_VIEN) && SearchParam.MA_CONG_TAC_VIEN.Length > 0)
            {
                sb.Append("AND INSTR(LOWER(dvdk.MA_CONG_TAC_VIEN),:maCTV) > 0 ");
                parameters.Add("maCTV", SearchParam.MA_CONG_TAC_VIEN.ToLower());
            }
            // Without location or collaborator columns in GROUP BY, each row sums a service over
            // the whole filtered range.
            sb.Append(@"GROUP BY dv.DICH_VU_ID,
                          dv.TEN_DICH_VU,
                          dv.PHI_DICH_VU
                        ORDER BY NLSSORT(dv.TEN_DICH_VU,'NLS_SORT=vietnamese') ");

            //3 Do query
            string sql = sb.ToString();
            // Maps columns onto BC_DOANH_THU_DICH_VU by the column aliases.
            return this.Query<BC_DOANH_THU_DICH_VU>(sql, parameters).ToList();
        }

        /// <summary>
        /// Splits on commas, trims each item and keeps only items that parse as numbers under the
        /// invariant culture, dropping the rest; "3, 5,x,7" gives [3, 5, 7]. An empty string gives
        /// an empty list. Callers check for null or empty text before calling, because Split on
        /// null would throw.
        /// </summary>
        private static List<decimal> ParseDsDichVuId(string value)
        {
            List<decimal> dsId = new List<decimal>();
            foreach (string item in value.Split(','))
            {
                decimal id;
                // NumberStyles.Number accepts a decimal point and a sign, so "2.5" yields 2.5.
                if (decimal.TryParse(item.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out id))
                {
                    dsId.Add(id);
                }
            }
            return dsId;
        }
    }
}
