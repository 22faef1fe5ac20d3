/*
 * Builds Oracle report queries with Dapper over service registrations and card top-up history,
 * each filtered by a date range, location and other optional search fields. The first two methods
 * share one join and filter chain over service registrations. One returns a row per collaborator
 * holding a per-service list padded with the caller's chosen services, and the other returns
 * per-service totals for the same filters. The last two read top-up rows whose CODE is '00', one
 * summed per province, district and commune and one listed row by row. Each method grows its SQL
 * in a StringBuilder, adds named parameters alongside it, and runs it through this.Query.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Linq;
using Business.CommonBusiness;
using Dapper;
using Business.CommonHelper;

namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<Model.TCMR.DAI_LY>
    {
        /// <summary>
        /// Returns one report row per province, district and collaborator code, each with a list of
        /// services sold in the date range. Every service in dsDichVuDaChon is also in that list,
        /// with zero-count entries for ones the collaborator had none of. dsDichVuDaChon must not
        /// be null, because it is copied with the List constructor for each collaborator.
        /// </summary>
        public List<BaoCaoKinhDoanhBO> GetBaoCaoDoanhThuTieuDungCTV(BaoCaoSearchBO SearchParam, List<DichVuBO> dsDichVuDaChon)
        {
            var sql = new StringBuilder();
            var param = new DynamicParameters();
            // AppendFormat writes the short 0 into every {0}, so only rows whose IS_ACTIVE is 0
            // pass. SO_LUONG counts registration rows in a group, and THANH_TIEN multiplies that
            // count by the fee: 3 registrations of a service costing 50000 give 150000. The inner
            // join to doi_tuong_2 drops registrations with no matching DOI_TUONG_ID. Both date
            // bounds are inclusive and compared by day after TRUNC, with TO_DATE reading the
            // values through the DD/MM/YYYY mask.
            sql.AppendFormat(@"SELECT t.TENTINH TEN_TINH,
                                  h.TENHUYEN TEN_HUYEN,
                                  dvdk.MA_CONG_TAC_VIEN,
                                  dv.DICH_VU_ID,
                                  dv.TEN_DICH_VU,
                                  NVL2(dv.DICH_VU_ID,COUNT(dv.DICH_VU_ID),0) SO_LUONG,
                                  dv.PHI_DICH_VU DON_GIA,
                                  NVL2(dv.DICH_VU_ID,COUNT(dv.DICH_VU_ID),0) * dv.PHI_DICH_VU AS THANH_TIEN
                                FROM dich_vu dv
                                JOIN dich_vu_dang_ky dvdk
                                ON dv.DICH_VU_ID = dvdk.DICH_VU_ID
                                JOIN doi_tuong_2 dt
                                ON dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID
                                JOIN dm_nguoidung dmnd
                                ON dmnd.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO
                                JOIN COSOTIEMCHUNG cs
                                ON cs.COSO_ID = dmnd.COSO_ID
                                LEFT JOIN dai_ly dl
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
            param.Add("TU_NGAY", SearchParam.TU_NGAY);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            // Null or -1 means any service type. Otherwise the value is written into the SQL text
            // rather than bound as a parameter.
            if (SearchParam.LOAI_DICH_VU != null && SearchParam.LOAI_DICH_VU != -1)
            {
                sql.AppendFormat("AND dv.LOAI_DICH_VU = {0} ", SearchParam.LOAI_DICH_VU);
            }
            if (SearchParam.DS_DICH_VU_ID != null && SearchParam.DS_DICH_VU_ID.Count > 0)
            {
                // The returned text goes inside the IN list, and param is passed by ref so the
                // call can extend it.
                var placeholders = CommonConvert.InsertDapperParameters(ref param, SearchParam.DS_DICH_VU_ID, "dsDichVuId");
                sql.AppendFormat("AND dv.DICH_VU_ID IN ( " + placeholders + ") ");
            }

            // Accepts a comma-separated ID list and trims each token. Tokens that fail to parse
            // are dropped, so "3, 7,x" filters on 3 and 7. If no token parses, as with "x,y", the
            // query gets AND 1 = 0 and returns nothing rather than losing the filter. When
            // DS_DICH_VU_ID is also set, both IN filters apply and a service must appear in both
            // lists.
            if (!string.IsNullOrEmpty(SearchParam.STRING_DS_DICH_VU_ID) && SearchParam.STRING_DS_DICH_VU_ID.Length > 0)
            {
                var dsDichVuIdTuChuoi = new List<decimal>();
                foreach (var item in SearchParam.STRING_DS_DICH_VU_ID.Split(','))
                {
                    decimal dichVuId;
                    if (decimal.TryParse(item.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out dichVuId))
                        dsDichVuIdTuChuoi.Add(dichVuId);
                }
                if (dsDichVuIdTuChuoi.Count > 0)
                {
                    var stringPlaceholders = CommonConvert.InsertDapperParameters(ref param, dsDichVuIdTuChuoi, "strDsDichVuId");
                    sql.Append("AND dv.DICH_VU_ID IN ( " + stringPlaceholders + ") ");
                }
                else
                {
                    sql.Append("AND 1 = 0 ");
                }
            }
            // -1 means all provinces. 0 is not treated as "all" here, unlike the district check
            // below.
            if (SearchParam.TINH_ID != -1)
            {
                sql.Append("AND cs.TINH_ID   = :pTINH_ID ");
                param.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            // Both 0 and -1 skip the district filter.
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql.Append("AND cs.HUYEN_ID   = :pHUYEN_ID ");
                param.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }

            if (!string.IsNullOrEmpty(SearchParam.MA_CONG_TAC_VIEN) && SearchParam.MA_CONG_TAC_VIEN.Length > 0)
            {
                // Case-insensitive substring match, with the column lowered in SQL and the input
                // lowered here. Input "ab" matches code "XAB12".
                sql.Append("AND INSTR(LOWER(dvdk.MA_CONG_TAC_VIEN),:maCTV) > 0 ");
                param.Add("maCTV", SearchParam.MA_CONG_TAC_VIEN.ToLower());
            }

            // One SQL row per province, district, collaborator and service. The rows are sorted by
            // those keys first, using Vietnamese linguistic order for the names.
            sql.Append(@"GROUP BY t.TENTINH,
                          h.TENHUYEN,
                          dvdk.MA_CONG_TAC_VIEN,
                          dv.DICH_VU_ID,
                          dv.TEN_DICH_VU,
                          dv.PHI_DICH_VU
                        ORDER BY NLSSORT(t.TENTINH,'NLS_SORT=vietnamese'),
                          NLSSORT(h.TENHUYEN,'NLS_SORT=vietnamese'),
                          dvdk.MA_CONG_TAC_VIEN,
                          NLSSORT(dv.TEN_DICH_VU,'NLS_SORT=vietnamese') ");
            var query = sql.ToString();
            // Regroups the rows in memory by province, district and collaborator. GroupBy keeps
            // groups in order of first appearance, so the SQL ORDER BY carries over to the result.
            // The anonymous-type key compares by value, so a null district name still forms its
            // own group.
            var data = this.Query<BaoCaoKinhDoanhBO>(query, param).ToList().GroupBy(z => new
            {
                z.TEN_TINH,
                z.TEN_HUYEN,
                z.MA_CONG_TAC_VIEN
            });
            var rtnData = new List<BaoCaoKinhDoanhBO>();
            foreach (var tempData in data) // data by ctv
            {
                var tempItem = new BaoCaoKinhDoanhBO()
                {
                    TEN_TINH = tempData.Key.TEN_TINH,
                    TEN_HUYEN = tempData.Key.TEN_HUYEN,
                    MA_CONG_TAC_VIEN = tempData.Key.MA_CONG_TAC_VIEN
                };
                var TEMP_DOANH_THU_DICH_VU = new List<BC_DOANH_THU_DICH_VU>();
                // A fresh copy for each collaborator, so removals below neither touch the caller's
                // list nor leak into the next group.
                var DSDICHVUDACHON = new List<DichVuBO>(dsDichVuDaChon);
                foreach (var doanhThuDichVu in tempData)
                {
                    var TEMP_DS_DOANH_THU_DICH_VU = new BC_DOANH_THU_DICH_VU()
                    {
                        DICH_VU_ID = doanhThuDichVu.DICH_VU_ID,
                        TEN_DICH_VU = doanhThuDichVu.TEN_DICH_VU,
                        SO_LUONG = doanhThuDichVu.SO_LUONG,
                        DON_GIA = doanhThuDichVu.DON_GIA,
                        THANH_TIEN = doanhThuDichVu.THANH_TIEN
                    };
                    TEMP_DOANH_THU_DICH_VU.Add(TEMP_DS_DOANH_THU_DICH_VU);

                    // RemoveAll also clears duplicate entries with the same ID, so a service that
                    // has sales is never padded again below.
                    var pop = DSDICHVUDACHON.Find(o => o.DICH_VU_ID == doanhThuDichVu.DICH_VU_ID);
                    if (pop != null)
                    {
                        DSDICHVUDACHON.RemoveAll(x => x.DICH_VU_ID == doanhThuDichVu.DICH_VU_ID);
                    }
                }
                // Whatever is left had no registrations for this collaborator. Each gets an entry
                // carrying its fee as DON_GIA (0 when PHI_DICH_VU is null), with name, count and
                // amount left unset. Chosen {1,2,5} with sales only for 2 gives padding entries
                // for 1 and 5.
                foreach (var DICH_VU_THIEU in DSDICHVUDACHON)
                {
                    TEMP_DOANH_THU_DICH_VU.Add(new BC_DOANH_THU_DICH_VU
                    {
                        DICH_VU_ID = DICH_VU_THIEU.DICH_VU_ID,
                        DON_GIA = DICH_VU_THIEU.PHI_DICH_VU ?? 0
                    });
                }
                // Sorted by service ID, not by the SQL's name order, so padded and sold entries
                // interleave by ID: 1, 2, 5 in the example above.
                tempItem.DS_DOANH_THU_DICH_VU = TEMP_DOANH_THU_DICH_VU.OrderBy(z => z.DICH_VU_ID).ToList();
                rtnData.Add(tempItem);
            }
            // A collaborator with no registration rows in range appears nowhere, even when
            // dsDichVuDaChon is non-empty.
            return rtnData;
        }

        /// <summary>
        /// Per-service totals over all collaborators and locations. It uses the same joins and
        /// filters as GetBaoCaoDoanhThuTieuDungCTV, so its rows can act as the grand total for that
        /// report. Any change to one filter chain needs the same change in the other. Services are
        /// not padded here, so only services with registrations come back.
        /// </summary>
        public List<BC_DOANH_THU_DICH_VU> GetSumBaoCaoDoanhThuTieuDungCTV(BaoCaoSearchBO SearchParam)
        {
            var sql = new StringBuilder();
            var param = new DynamicParameters();
            sql.AppendFormat(@"SELECT dv.TEN_DICH_VU,
                                  dv.DICH_VU_ID,
                                  dv.PHI_DICH_VU DON_GIA,
                                  NVL2(dv.DICH_VU_ID, COUNT(dv.DICH_VU_ID),0) SO_LUONG,
                                  NVL2(dv.DICH_VU_ID,COUNT(dv.DICH_VU_ID),0) * dv.PHI_DICH_VU AS THANH_TIEN
                                FROM DICH_VU dv
                                JOIN dich_vu_dang_ky dvdk
                                ON dv.DICH_VU_ID = dvdk.DICH_VU_ID
                                JOIN doi_tuong_2 dt
                                ON dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID
                                JOIN dm_nguoidung dmnd
                                ON dmnd.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO
                                JOIN COSOTIEMCHUNG cs
                                ON cs.COSO_ID = dmnd.COSO_ID
                                LEFT JOIN dai_ly dl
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
            param.Add("TU_NGAY", SearchParam.TU_NGAY);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            // Same rule as above: null or -1 skips the filter, and the value is formatted into the
            // SQL text.
            if (SearchParam.LOAI_DICH_VU != null && SearchParam.LOAI_DICH_VU != -1)
            {
                sql.AppendFormat("AND dv.LOAI_DICH_VU = {0} ", SearchParam.LOAI_DICH_VU);
            }

            if (SearchParam.DS_DICH_VU_ID != null && SearchParam.DS_DICH_VU_ID.Count > 0)
            {
                var placeholders = CommonConvert.InsertDapperParameters(ref param, SearchParam.DS_DICH_VU_ID, "dsDichVuId");
                sql.AppendFormat("AND dv.DICH_VU_ID IN ( " + placeholders + ") ");
            }
            // Same parsing as in the per-collaborator report: unparsable tokens are skipped, and
            // if none parse the filter becomes AND 1 = 0.
            if (!string.IsNullOrEmpty(SearchParam.STRING_DS_DICH_VU_ID) && SearchParam.STRING_DS_DICH_VU_ID.Length > 0)
            {
                var dsDichVuIdTuChuoi = new List<decimal>();
                foreach (var item in SearchParam.STRING_DS_DICH_VU_ID.Split(','))
                {
                    decimal dichVuId;
                    if (decimal.TryParse(item.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out dichVuId))
                        dsDichVuIdTuChuoi.Add(dichVuId);
                }
                if (dsDichVuIdTuChuoi.Count > 0)
                {
                    var stringPlaceholders = CommonConvert.InsertDapperParameters(ref param, dsDichVuIdTuChuoi, "strDsDichVuId");
                    sql.Append("AND dv.DICH_VU_ID IN ( " + stringPlaceholders + ") ");
                }
                else
                {
                    sql.Append("AND 1 = 0 ");
                }
            }

            if (SearchParam.TINH_ID != -1)
            {
                sql.Append("AND cs.TINH_ID   = :pTINH_ID ");
                param.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql.Append("AND cs.HUYEN_ID   = :pHUYEN_ID ");
                param.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }

            if (!string.IsNullOrEmpty(SearchParam.MA_CONG_TAC_VIEN) && SearchParam.MA_CONG_TAC_VIEN.Length > 0)
            {
                sql.Append("AND INSTR(LOWER(dvdk.MA_CONG_TAC_VIEN),:maCTV) > 0 ");
                param.Add("maCTV", SearchParam.MA_CONG_TAC_VIEN.ToLower());
            }

            // Grouping only by service collapses every location and collaborator into one count
            // per service, ordered by Vietnamese name sort.
            sql.Append(@"GROUP BY dv.DICH_VU_ID,
                          dv.TEN_DICH_VU,
                          dv.PHI_DICH_VU
                        ORDER BY NLSSORT(dv.TEN_DICH_VU,'NLS_SORT=vietnamese') ");
            var query = sql.ToString();
            return this.Query<BC_DOANH_THU_DICH_VU>(query, param).ToList();
        }

        /// <summary>
        /// Sums top-up amounts from tcdv_lich_su_nap_tien per province, district and commune,
        /// counting only rows with CODE '00'. Null amounts count as 0 through NVL.
        /// </summary>
        public List<DoanhThuTheCaoBO> GetThongKeNapTienCoSoDichVuTongQuan(BaoCaoSearchBO SearchParam)
        {
            var param = new DynamicParameters();
            var sql = new StringBuilder();
            // The province join is inner with IS_ACTIVE in its ON clause, so top-ups at sites in
            // an inactive province are dropped. District and commune are left joins with IS_ACTIVE
            // in the ON clause, so an inactive or missing one only blanks its name and the row
            // stays. Rows with a blank name can then merge into a single group for that level.
            sql.AppendFormat(@"SELECT t.TENTINH TEN_TINH,
                                  h.TENHUYEN TEN_HUYEN,
                                  x.TENXA TEN_XA,
                                  SUM(NVL(lsnt.SO_TIEN,0)) TONG_TIEN
                                FROM tcdv_lich_su_nap_tien lsnt
                                JOIN tcdv_dai_ly dl
                                ON lsnt.DAI_LY_ID = dl.DAI_LY_ID
                                JOIN COSOTIEMCHUNG cstc
                                ON dl.CO_SO_ID = cstc.COSO_ID
                                JOIN TINH t
                                ON cstc.TINH_ID = t.TINH_ID
                                AND t.IS_ACTIVE = {0}
                                LEFT JOIN huyen h
                                ON cstc.HUYEN_ID = h.HUYEN_ID
                                AND h.IS_ACTIVE  = {0}
                                LEFT JOIN xa x
                                ON x.XA_ID         = cstc.XA_ID
                                AND x.IS_ACTIVE    = {0}
                                WHERE dl.IS_ACTIVE = {0}
                                AND cstc.IS_ACTIVE = {0}
                                AND lsnt.CODE      = '00' ", (short)0);

            if (SearchParam.TINH_ID != -1)
            {
                sql.Append("AND cstc.TINH_ID   = :pTINH_ID ");
                param.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql.Append("AND cstc.HUYEN_ID   = :pHUYEN_ID ");
                param.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            // Like the district, a commune ID of 0 or -1 means no commune filter.
            if (SearchParam.XA_ID != 0 && SearchParam.XA_ID != -1)
            {
                sql.Append("AND cstc.XA_ID   = :pXA_ID ");
                param.Add("pXA_ID", SearchParam.XA_ID);
            }

            // The date clause comes after the optional location filters, and its parameters are
            // added afterwards. This works because Dapper binds by name, not by position.
            sql.Append(@"AND TRUNC(lsnt.NGAY_NAP) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY'))
                            AND TRUNC(lsnt.NGAY_NAP) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))
                            GROUP BY t.TENTINH,
                              h.TENHUYEN,
                              x.TENXA
                            ORDER BY NLSSORT(t.TENTINH,'NLS_SORT=vietnamese'),
                              NLSSORT(h.TENHUYEN,'NLS_SORT=vietnamese'),
                              NLSSORT(x.TENXA,'NLS_SORT=vietnamese')");
            param.Add("TU_NGAY", SearchParam.TU_NGAY);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            return this.Query<DoanhThuTheCaoBO>(sql.ToString(), param).ToList();
        }

        /// <summary>
        /// Lists individual top-ups under the same joins and filters as
        /// GetThongKeNapTienCoSoDichVuTongQuan, so the amounts here add up to that method's totals
        /// per location.
        /// </summary>
        public List<DoanhThuTheCaoChiTietBO> GetThongKeNapTienCoSoDichVuChiTiet(BaoCaoSearchBO SearchParam)
        {
            var param = new DynamicParameters();
            var sql = new StringBuilder();
            // NGAY_NAP is turned into DD/MM/YYYY text for display, while the grouping below uses
            // the full stored value.
            sql.AppendFormat(@"SELECT t.TENTINH TEN_TINH,
                                  h.TENHUYEN TEN_HUYEN,
                                  x.TENXA TEN_XA,
                                  lsnt.TEN_DANG_NHAP,
                                  lsnt.MA_CONG_TAC_VIEN,
                                  lsnt.MA_THE_CAO,
                                  lsnt.SO_SERI,
                                  NVL(lsnt.SO_TIEN,0) GIA_TRI_THE_CAO,
                                  TO_CHAR(lsnt.NGAY_NAP, 'DD/MM/YYYY') NGAY_NAP
                                FROM tcdv_lich_su_nap_tien lsnt
                                JOIN tcdv_dai_ly dl
                                ON lsnt.DAI_LY_ID = dl.DAI_LY_ID
                                JOIN COSOTIEMCHUNG cstc
                                ON dl.CO_SO_ID = cstc.COSO_ID
                                JOIN TINH t
                                ON cstc.TINH_ID = t.TINH_ID
                                AND t.IS_ACTIVE = {0}
                                LEFT JOIN huyen h
                                ON cstc.HUYEN_ID = h.HUYEN_ID
                                AND h.IS_ACTIVE  = {0}
                                LEFT JOIN xa x
                                ON x.XA_ID         = cstc.XA_ID
                                AND x.IS_ACTIVE    = {0}
                                WHERE dl.IS_ACTIVE = {0}
                                AND cstc.IS_ACTIVE = {0}
                                AND lsnt.CODE      = '00' ", (short)0);

            if (SearchParam.TINH_ID != -1)
            {
                sql.Append("AND cstc.TINH_ID   = :pTINH_ID ");
                param.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql.Append("AND cstc.HUYEN_ID   = :pHUYEN_ID ");
                param.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (SearchParam.XA_ID != 0 && SearchParam.XA_ID != -1)
            {
                sql.Append("AND cstc.XA_ID   = :pXA_ID ");
                param.Add("pXA_ID", SearchParam.XA_ID);
            }

            // Grouping on every selected source column merges top-ups that match in all of them,
            // including the exact NGAY_NAP, into one row. The ORDER BY covers only the location
            // names, so the order of rows within one commune is not set by the query.
            sql.Append(@"AND TRUNC(lsnt.NGAY_NAP) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY'))
                            AND TRUNC(lsnt.NGAY_NAP) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))
                            GROUP BY t.TENTINH,
                              h.TENHUYEN,
                              x.TENXA,
                              lsnt.TEN_DANG_NHAP,
                              lsnt.MA_CONG_TAC_VIEN,
                              lsnt.MA_THE_CAO,
                              lsnt.SO_SERI,
                              lsnt.SO_TIEN,
                              lsnt.NGAY_NAP
                            ORDER BY NLSSORT(t.TENTINH,'NLS_SORT=vietnamese'),
                              NLSSORT(h.TENHUYEN,'NLS_SORT=vietnamese'),
                              NLSSORT(x.TENXA,'NLS_SORT=vietnamese')");
            param.Add("TU_NGAY", SearchParam.TU_NGAY);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            return this.Query<DoanhThuTheCaoChiTietBO>(sql.ToString(), param).ToList();
        }
    }
}
