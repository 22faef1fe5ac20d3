/*
 * Builds a revenue report of registrations in tcdv_dich_vu_dang_ky whose NGAY_BAT_DAU falls in a
 * date range. Rows can be filtered by service type, by service ids, and by the province, district
 * or commune of the COSOTIEMCHUNG row reached through the registration's NGUOI_TAO user.
 * GetBaoCaoDoanhThuTheoGoiCuocTCDV returns one entry per location and MA_CONG_TAC_VIEN with a
 * per-service breakdown, padded with zero-count rows for the caller's selected services.
 * GetSumBaoCaoDoanhThuTheoGoiCuocTCDV applies the same filter chain but groups by service only, so
 * it yields the matching totals. Both use ParseDichVuIds to turn a comma-separated id string into
 * bound parameters.
 */
using Business.CommonBusiness;
using Business.CommonHelper;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<DAI_LY>
    {
        /// <summary>
        /// Returns one BaoCaoKinhDoanhBO per distinct (TEN_TINH, TEN_HUYEN, TEN_XA,
        /// MA_CONG_TAC_VIEN) found by the query, in the SQL sort order. dsDichVuDaChon is copied
        /// for every group, so it must not be null; passing null makes the List constructor throw
        /// ArgumentNullException.
        /// </summary>
        public List<BaoCaoKinhDoanhBO> GetBaoCaoDoanhThuTheoGoiCuocTCDV(BaoCaoSearchBO SearchParam, List<DichVuBO> dsDichVuDaChon)
        {
            var sql = new StringBuilder();
            var paramList = new DynamicParameters();
            // {0} is filled with 0, so all four IS_ACTIVE checks require the value 0. The date
            // bounds are compared by day through TRUNC and include both ends. They are parsed with
            // 'DD/MM/YYYY', so TU_NGAY and TOI_NGAY must arrive as text in that form. THANH_TIEN
            // is the row count times the fee; for example, 3 registrations at a PHI_DICH_VU of
            // 50000 give 150000.
            sql.AppendFormat(@"SELECT t.TENTINH TEN_TINH,
                                  h.TENHUYEN TEN_HUYEN,
                                  x.TENXA TEN_XA,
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
                                LEFT JOIN xa x
                                ON x.XA_ID                    = cs.XA_ID
                                WHERE dv.IS_ACTIVE            = {0}
                                AND dvdk.IS_ACTIVE            = {0}
                                AND dmnd.IS_ACTIVE            = {0}
                                AND cs.IS_ACTIVE              = {0}
                                AND TRUNC(dvdk.NGAY_BAT_DAU) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY'))
                                AND TRUNC(dvdk.NGAY_BAT_DAU) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ", (short)0);
            paramList.Add("TU_NGAY", SearchParam.TU_NGAY);
            paramList.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            // A LOAI_DICH_VU of null or -1 means no type filter. Any other value is formatted
            // straight into the SQL text rather than bound.
            if ((SearchParam.LOAI_DICH_VU != null) && (SearchParam.LOAI_DICH_VU != -1))
            {
                sql.AppendFormat("AND dv.LOAI_DICH_VU = {0} ", SearchParam.LOAI_DICH_VU);
            }
            if (SearchParam.DS_DICH_VU_ID != null && SearchParam.DS_DICH_VU_ID.Count > 0)
            {
                // When both DS_DICH_VU_ID and STRING_DS_DICH_VU_ID are given, both IN conditions
                // are appended. Only ids present in both lists survive.
                string dsDonViId = CommonConvert.InsertDapperParameters(ref paramList, SearchParam.DS_DICH_VU_ID, "dsDichVuId");
                sql.AppendFormat("AND dv.DICH_VU_ID IN ( " + dsDonViId + ") ");
            }
            // If a string is given but none of its parts parses, "AND 1 = 0" returns no rows
            // instead of dropping the filter. For example, "a,b" gives an empty report, while "1,
            // 2,x" filters on ids 1 and 2.
            if (!string.IsNullOrEmpty(SearchParam.STRING_DS_DICH_VU_ID) && SearchParam.STRING_DS_DICH_VU_ID.Length > 0)
            {
                List<decimal> dsDichVuIdChuoi = ParseDichVuIds(SearchParam.STRING_DS_DICH_VU_ID);
                if (dsDichVuIdChuoi.Count > 0)
                {
                    string dsChuoiId = CommonConvert.InsertDapperParameters(ref paramList, dsDichVuIdChuoi, "strDsDichVuId");
                    sql.Append("AND dv.DICH_VU_ID IN ( " + dsChuoiId + ") ");
                }
                else
                {
                    sql.Append("AND 1 = 0 ");
                }
            }
            // Only -1 means all provinces here, whereas district and commune below treat both 0
            // and -1 as no filter.
            if (SearchParam.TINH_ID != -1)
            {
                sql.Append("AND cs.TINH_ID   = :pTINH_ID ");
                paramList.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql.Append("AND cs.HUYEN_ID   = :pHUYEN_ID ");
                paramList.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (SearchParam.XA_ID != 0 && SearchParam.XA_ID != -1)
            {
                sql.Append("AND cs.XA_ID   = :pXA_ID ");
                paramList.Add("pXA_ID", SearchParam.XA_ID);
            }
            // The location names and MA_CONG_TAC_VIEN are in the GROUP BY, so each row counts one
            // service at one location and code. Names are ordered with the Vietnamese linguistic
            // sort.
            sql.Append(@"GROUP BY t.TENTINH,
                          h.TENHUYEN,
                          x.TENXA,
                          dvdk.MA_CONG_TAC_VIEN,
                          dv.DICH_VU_ID,
                          dv.TEN_DICH_VU,
                          dv.PHI_DICH_VU
                        ORDER BY NLSSORT(t.TENTINH,'NLS_SORT=vietnamese'),
                          NLSSORT(h.TENHUYEN,'NLS_SORT=vietnamese'),
                          NLSSORT(x.TENXA,'NLS_SORT=vietnamese'),
                          dvdk.MA_CONG_TAC_VIEN,
                          NLSSORT(dv.TEN_DICH_VU,'NLS_SORT=vietnamese') ");

            // LINQ GroupBy keeps keys in order of first appearance and keeps row order within each
            // group. Because the SQL orders by the same location and code columns first, the
            // groups come out in report order.
            var result1 = Query<CommonBusiness.BaoCaoKinhDoanhBO>(sql.ToString(), paramList, commandType: System.Data.CommandType.Text).ToList().GroupBy(z => new { z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.MA_CONG_TAC_VIEN });
            List<BaoCaoKinhDoanhBO> result = new List<BaoCaoKinhDoanhBO>();
            // xuong cua tinh huyen xa
            foreach (var item in result1)
            {
                var model1 = new BaoCaoKinhDoanhBO
                {
                    TEN_TINH = item.Key.TEN_TINH,
                    TEN_HUYEN = item.Key.TEN_HUYEN,
                    TEN_XA = item.Key.TEN_XA,
                    MA_CONG_TAC_VIEN = item.Key.MA_CONG_TAC_VIEN,
                };

                List<BC_DOANH_THU_DICH_VU> result2 = new List<BC_DOANH_THU_DICH_VU>();
                // A fresh copy is made for each group, so services removed in one group are still
                // padded into the next one.
                List<DichVuBO> dsDichVuChonCon = new List<DichVuBO>(dsDichVuDaChon);
                // bang tu clause group by
                foreach (BaoCaoKinhDoanhBO item2 in item)
                {
                    var model2 = new BC_DOANH_THU_DICH_VU
                    {
                        DICH_VU_ID = item2.DICH_VU_ID,
                        TEN_DICH_VU = item2.TEN_DICH_VU,
                        SO_LUONG = item2.SO_LUONG,
                        DON_GIA = item2.DON_GIA,
                        THANH_TIEN = item2.THANH_TIEN
                    };
                    // After a returned service is added, every entry with that DICH_VU_ID is
                    // removed from the copy, duplicates included. This keeps a service the query
                    // already returned from being padded a second time.
                    result2.Add(model2);
                    // tim xem dich vu da chon truoc do co trong query vua bat ra k, neu tim thay xoa?
                    if (dsDichVuChonCon.Find(o => (o.DICH_VU_ID == item2.DICH_VU_ID)) != null)
                    {
                        // tim thay->xoa
                        dsDichVuChonCon.RemoveAll(x => x.DICH_VU_ID == item2.DICH_VU_ID);
                    }
                }
                // bang tu danh sach dich vu da tich chon
                foreach (DichVuBO item3 in dsDichVuChonCon)
                {

                    // Padding rows set only DICH_VU_ID and DON_GIA, which falls back to 0 when
                    // PHI_DICH_VU is null, so their count and amount keep default values. For
                    // example, with services 1, 2 and 3 selected and only 1 and 3 returned for a
                    // location, a row for 2 is added with its fee.
                    var model4 = new BC_DOANH_THU_DICH_VU
                    {
                        DICH_VU_ID = item3.DICH_VU_ID,
                        DON_GIA = item3.PHI_DICH_VU ?? 0
                    };
                    result2.Add(model4);
                }

                // Sorting by DICH_VU_ID gives every group the same column order, whichever
                // services it actually had. The SQL ordered the rows by service name instead.
                model1.DS_DOANH_THU_DICH_VU = result2.OrderBy(z => z.DICH_VU_ID).ToList();
                result.Add(model1);
            }
            return result;
        }

        /// <summary>
        /// Totals per service across all matching locations, with no padding for unselected
        /// services. The WHERE chain mirrors the method above, so a change to one filter needs the
        /// same change here for the sums to match the per-location rows.
        /// </summary>
        public List<BC_DOANH_THU_DICH_VU> GetSumBaoCaoDoanhThuTheoGoiCuocTCDV(BaoCaoSearchBO SearchParam)
        {
            var sql = new StringBuilder();
            var paramList = new DynamicParameters();
            sql.AppendFormat(@"SELECT dv.TEN_DICH_VU,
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
                                LEFT JOIN xa x
                                ON x.XA_ID                    = cs.XA_ID
                                WHERE dv.IS_ACTIVE            = {0}
                                AND dvdk.IS_ACTIVE            = {0}
                                AND dmnd.IS_ACTIVE            = {0}
                                AND cs.IS_ACTIVE              = {0}
                                AND TRUNC(dvdk.NGAY_BAT_DAU) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY'))
                                AND TRUNC(dvdk.NGAY_BAT_DAU) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ", (short)0);
            paramList.Add("TU_NGAY", SearchParam.TU_NGAY);
            paramList.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            if ((SearchParam.LOAI_DICH_VU != null) && (SearchParam.LOAI_DICH_VU != -1))
            {
                sql.AppendFormat("AND dv.LOAI_DICH_VU = {0} ", SearchParam.LOAI_DICH_VU);
            }
            if (SearchParam.DS_DICH_VU_ID != null && SearchParam.DS_DICH_VU_ID.Count > 0)
            {
                string dsDonViId = CommonConvert.InsertDapperParameters(ref paramList, SearchParam.DS_DICH_VU_ID, "dsDichVuId");
                sql.AppendFormat("AND dv.DICH_VU_ID IN ( " + dsDonViId + ") ");
            }
            if (!string.IsNullOrEmpty(SearchParam.STRING_DS_DICH_VU_ID) && SearchParam.STRING_DS_DICH_VU_ID.Length > 0)
            {
                List<decimal> dsDichVuIdChuoi = ParseDichVuIds(SearchParam.STRING_DS_DICH_VU_ID);
                if (dsDichVuIdChuoi.Count > 0)
                {
                    string dsChuoiId = CommonConvert.InsertDapperParameters(ref paramList, dsDichVuIdChuoi, "strDsDichVuId");
                    sql.Append("AND dv.DICH_VU_ID IN ( " + dsChuoiId + ") ");
                }
                else
                {
                    sql.Append("AND 1 = 0 ");
                }
            }
            if (SearchParam.TINH_ID != -1)
            {
                sql.Append("AND cs.TINH_ID   = :pTINH_ID ");
                paramList.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql.Append("AND cs.HUYEN_ID   = :pHUYEN_ID ");
                paramList.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (SearchParam.XA_ID != 0 && SearchParam.XA_ID != -1)
            {
                sql.Append("AND cs.XA_ID   = :pXA_ID ");
                paramList.Add("pXA_ID", SearchParam.XA_ID);
            }

            // Only the service columns are grouped here, so SO_LUONG and THANH_TIEN add up across
            // every province, district, commune and MA_CONG_TAC_VIEN.
            sql.Append(@"GROUP BY dv.DICH_VU_ID,
                          dv.TEN_DICH_VU,
                          dv.PHI_DICH_VU
                        ORDER BY NLSSORT(dv.TEN_DICH_VU,'NLS_SORT=vietnamese') ");

            return Query<CommonBusiness.BC_DOANH_THU_DICH_VU>(sql.ToString(), paramList, commandType: System.Data.CommandType.Text).ToList();
        }

        /// <summary>
        /// Splits on commas, trims each part and parses it with the invariant culture, so "1.5"
        /// reads as 1.5 whatever the server locale. Parts that fail to parse, including empty ones,
        /// are skipped without error; "3, ,x,4" yields [3, 4], and an input with no valid part
        /// yields an empty list.
        /// </summary>
        private static List<decimal> ParseDichVuIds(string dsDichVuId)
        {
            var ids = new List<decimal>();
            foreach (var part in dsDichVuId.Split(','))
            {
                decimal id;
                if (decimal.TryParse(part.Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out id))
                {
                    ids.Add(id);
                }
            }
            return ids;
        }
    }
}
