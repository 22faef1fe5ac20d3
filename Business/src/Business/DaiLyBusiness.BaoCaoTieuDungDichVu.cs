/*
 * Builds and runs Oracle report queries through Dapper: a detailed list of LICH_SU_NAP_TIEN_DAI_LY
 * rows, the province, district and commune names for one DAI_LY row, and a paged list plus a count
 * of DICH_VU_DANG_KY registrations. Each report method appends fixed SQL to a StringBuilder and
 * adds optional location filters from a BaoCaoSearchBO with their bind variables. It then binds
 * the two date bounds and hands the text and a DynamicParameters bag to Query or QueryFirst. The
 * registration list and its count are built from the same joins and filters.
 */
using Business.CommonBusiness;
using Dapper;
using Model;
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
        /// Returns one row per grouped recharge record for active DAI_LY rows, with location names
        /// taken from the DAI_LY row's COSOTIEMCHUNG facility.
        /// </summary>
        public List<DoanhThuTheCaoChiTietBO> GetDoanhThuTheCaoChiTiet(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters param = new DynamicParameters();
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT t.TENTINH TEN_TINH, ");
            sql.Append("  h.TENHUYEN TEN_HUYEN, ");
            sql.Append("  x.TENXA TEN_XA, ");
            sql.Append("  ntdl.TEN_DANG_NHAP, ");
            sql.Append("  dl.MA_CONG_TAC_VIEN, ");
            sql.Append("  ntdl.MA_THE_CAO, ntdl.SO_SERI, ");
            sql.Append("  NVL(ntdl.SO_TIEN, 0) GIA_TRI_THE_CAO, ");
            sql.Append("  TO_CHAR(ntdl.NGAY_NAP, 'DD/MM/YYYY') NGAY_NAP ");
            sql.Append("FROM LICH_SU_NAP_TIEN_DAI_LY ntdl ");
            sql.Append("JOIN DAI_LY dl ");
            sql.Append("ON ntdl.DAI_LY_ID = dl.DAI_LY_ID ");
            sql.Append("JOIN COSOTIEMCHUNG cstc ");
            sql.Append("ON dl.CO_SO_ID = cstc.COSO_ID ");
            // TINH is an inner join, so a recharge whose facility has no TINH row with IS_ACTIVE 0
            // is dropped. HUYEN and XA are left joins, so their names come back null instead.
            sql.Append("JOIN TINH t  ON cstc.TINH_ID = t.TINH_ID AND t.IS_ACTIVE    = 0  ");
            sql.Append("LEFT JOIN HUYEN h  ON cstc.HUYEN_ID = h.HUYEN_ID AND h.IS_ACTIVE    = 0 ");
            sql.Append("LEFT JOIN XA x  ON cstc.XA_ID      = x.XA_ID AND x.IS_ACTIVE    = 0 ");
            sql.Append("WHERE dl.IS_ACTIVE = 0 ");
            sql.Append("AND ntdl.CODE      = '00' ");
            // Only -1 skips the province filter; a TINH_ID of 0 still adds the clause and matches
            // TINH_ID = 0. District and commune below skip on both 0 and -1.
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
            // Both sides are truncated to whole days, so the bounds are inclusive. For example,
            // TU_NGAY 01/03/2024 and TOI_NGAY 01/03/2024 match every recharge made at any time on
            // that day. The dates must be text in DD/MM/YYYY form or TO_DATE raises an error.
            sql.Append("AND TRUNC(ntdl.NGAY_NAP) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) ");
            sql.Append("AND TRUNC(ntdl.NGAY_NAP) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ");
            // The GROUP BY lists every selected column with no aggregate, so it collapses
            // identical rows. NGAY_NAP is grouped by its full value rather than the formatted day,
            // so two recharges differing only in time of day stay separate.
            sql.Append("GROUP BY t.TENTINH, ");
            sql.Append("  h.TENHUYEN, ");
            sql.Append("  x.TENXA, ");
            sql.Append("  ntdl.TEN_DANG_NHAP, ");
            sql.Append("  dl.MA_CONG_TAC_VIEN, ");
            sql.Append("  ntdl.MA_THE_CAO, ntdl.SO_SERI, ");
            sql.Append("  ntdl.SO_TIEN, ");
            sql.Append("  ntdl.NGAY_NAP ");
            sql.Append("ORDER BY t.TENTINH, ");
            sql.Append("  h.TENHUYEN, ");
            sql.Append("  x.TENXA");
            // Dapper binds by name, so adding the date parameters after the optional ones does not
            // matter.
            param.Add("TU_NGAY", SearchParam.TU_NGAY);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            return Query<DoanhThuTheCaoChiTietBO>(sql.ToString(), param).ToList();
        }

        /// <summary>
        /// Result shape for LayThongTinDaiLy. The property names equal the selected column names,
        /// which is how Dapper maps them.
        /// </summary>
        public class THONG_TIN_DAI_LY
        {
            public String TENTINH { get; set; }
            public String TENHUYEN { get; set; }
            public String TENXA { get; set; }
            public String MA_CONG_TAC_VIEN { get; set; }
        }


        public THONG_TIN_DAI_LY LayThongTinDaiLy(Decimal DaiLyId)
        {
            // Starts from XA, so only facilities tied to a commune with a district and province
            // are found. The facility join also requires PHANLOAI 0 and HINHTHUC 4. The DAI_LY
            // join is written as a left join, but the WHERE test on dl.DAI_LY_ID discards
            // unmatched rows.
            string sql = @"select t.TENTINH, h.TENHUYEN, x.TENXA, dl.MA_CONG_TAC_VIEN
                        from xa x
                        join huyen h on (x.HUYEN_ID = h.HUYEN_ID)
                        join tinh t on (t.TINH_ID = h.TINH_ID)
                        left join COSOTIEMCHUNG cs on (cs.XA_ID = x.XA_ID and cs.PHANLOAI = 0 and cs.HINHTHUC = 4 and cs.IS_ACTIVE = 0)
                        left join DAI_LY dl on (cs.COSO_ID = dl.CO_SO_ID and dl.IS_ACTIVE = 0)
                        where x.IS_ACTIVE = 0 and h.IS_ACTIVE = 0 and x.IS_ACTIVE = 0 and dl.DAI_LY_ID = :daiLyID
                        order by NLSSORT(t.tentinh, 'NLS_SORT=vietnamese'),NLSSORT(h.TENHUYEN, 'NLS_SORT=vietnamese'),NLSSORT(x.TENXA, 'NLS_SORT=vietnamese')";
            var param = new DynamicParameters();
            param.Add("daiLyID", DaiLyId);
            // Returns null when no row matches. If several match, the first under the Vietnamese
            // linguistic sort of province, district and commune names is used.
            return Query<THONG_TIN_DAI_LY>(sql, param).FirstOrDefault();
        }
        /// <summary>
        /// Lists service registrations created in the date range by users whose facility matches
        /// the location filters. When PageNumber is positive, only one page is returned.
        /// </summary>
        public List<TieuDungDichVuBO> GetSoLieuBaoCaoTieuDungDichVu(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters param = new DynamicParameters();
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT t.TENTINH TEN_TINH, t.ma_bccs AS MA_CHI_NHANH,  h.TENHUYEN TEN_HUYEN,  cstc.TENCOSO TEN_CO_SO,  ");
            sql.Append("  nd.TENDANGNHAP TEN_DANG_NHAP, dvdk.MA_CONG_TAC_VIEN, ");
            sql.Append("  dt.MA_DOI_TUONG, dt.HO_TEN, dvdk.TEN_NGUOI_DANG_KY, dvdk.DIEN_THOAI_NHAN_TIN SO_DIEN_THOAI, ");
            // DECODE maps LOAI_VI 1 to the first label, and any other value, including null, to
            // the second.
            sql.Append("  TO_CHAR(dvdk.NGAY_TAO, 'DD/MM/YYYY') NGAY_DANG_KY, dv.MA_DICH_VU, dv.TEN_DICH_VU, dv.PHI_DICH_VU, decode(dvdk.LOAI_VI,1,'Thẻ cào','Viettel PAY') LOAI_VI, ");
            // The window is evaluated after GROUP BY, so rn numbers the grouped rows 1, 2, 3 in
            // the order of all grouped columns. The paging wrapper filters on rn.
            sql.Append(" ROW_NUMBER () OVER (ORDER BY t.TENTINH,h.TENHUYEN, cstc.TENCOSO, t.ma_bccs, nd.TENDANGNHAP, dvdk.MA_CONG_TAC_VIEN, dt.MA_DOI_TUONG, dt.HO_TEN, dvdk.TEN_NGUOI_DANG_KY, dvdk.DIEN_THOAI_NHAN_TIN, TO_CHAR(dvdk.NGAY_TAO, 'DD/MM/YYYY'), dv.MA_DICH_VU, dv.TEN_DICH_VU, dv.PHI_DICH_VU, dvdk.LOAI_VI) AS rn ");
            sql.Append("FROM DICH_VU_DANG_KY dvdk ");
            sql.Append("JOIN DICH_VU dv on dv.DICH_VU_ID = dvdk.DICH_VU_ID ");
            sql.Append("JOIN DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID ");
            sql.Append("JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO ");
            sql.Append("JOIN COSOTIEMCHUNG cstc ON nd.COSO_ID = cstc.COSO_ID ");
            sql.Append("JOIN TINH t ON t.IS_ACTIVE = 0 AND cstc.TINH_ID = t.TINH_ID ");
            sql.Append("LEFT JOIN HUYEN h ON h.IS_ACTIVE = 0 AND cstc.HUYEN_ID = h.HUYEN_ID ");
            sql.Append("LEFT JOIN XA x ON x.IS_ACTIVE = 0 AND cstc.XA_ID = x.XA_ID ");
            sql.Append("WHERE dvdk.IS_ACTIVE = 0  AND cstc.IS_ACTIVE = 0 ");
            // Here the filters apply only to positive ids, so both 0 and -1 mean no filter.
            if (SearchParam.TINH_ID > 0)
            {
                sql.Append("AND cstc.TINH_ID   = :pTINH_ID ");
                param.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID > 0)
            {
                sql.Append("AND cstc.HUYEN_ID   = :pHUYEN_ID ");
                param.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (SearchParam.XA_ID > 0)
            {
                sql.Append("AND cstc.XA_ID   = :pXA_ID ");
                param.Add("pXA_ID", SearchParam.XA_ID);
            }
            // TO_DATE with this mask yields midnight, so comparing against the truncated creation
            // date includes the whole last day.
            sql.Append("AND TRUNC(dvdk.NGAY_TAO) >= TO_DATE(:TU_NGAY,'DD/MM/YYYY') ");
            sql.Append("AND TRUNC(dvdk.NGAY_TAO) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ");
            sql.Append("GROUP BY t.TENTINH, t.ma_bccs, h.TENHUYEN,  cstc.TENCOSO, nd.TENDANGNHAP, dvdk.MA_CONG_TAC_VIEN, ");
            sql.Append("dt.MA_DOI_TUONG, dt.HO_TEN, dvdk.TEN_NGUOI_DANG_KY, dvdk.DIEN_THOAI_NHAN_TIN, ");
            sql.Append("TO_CHAR(dvdk.NGAY_TAO, 'DD/MM/YYYY'), dv.MA_DICH_VU, dv.TEN_DICH_VU, dv.PHI_DICH_VU, dvdk.LOAI_VI ");
            param.Add("TU_NGAY", SearchParam.TU_NGAY);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            // Zero or negative PageNumber returns every row. That query has no ORDER BY, so its
            // row order is not fixed.
            if (SearchParam.PageNumber > 0)
            {
                var sqlRow = "select p.* from (" + sql.ToString() + ") p where p.rn >= :fromRn and p.rn <= :toRn order by p.rn";
                // Page bounds are inclusive. For example, PageSize 20 and PageNumber 3 give rows
                // 41 to 60, and PageNumber 1 gives rows 1 to 20.
                int f = SearchParam.PageSize * (SearchParam.PageNumber - 1) + 1;
                int t = SearchParam.PageSize * (SearchParam.PageNumber);

                param.Add("fromRn", f);
                param.Add("toRn", t);

                return Query<TieuDungDichVuBO>(sqlRow, param).ToList();
            }

            return Query<TieuDungDichVuBO>(sql.ToString(), param).ToList();
        }
        /// <summary>
        /// Counts the grouped registration rows under the same joins and location and date filters
        /// as GetSoLieuBaoCaoTieuDungDichVu, ignoring paging.
        /// </summary>
        public decimal GetTongSoTieuDungDichVu(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters param = new DynamicParameters();
            StringBuilder sql = new StringBuilder();
            // COUNT(*) over the grouped subquery counts groups, not raw registrations, so
            // identical rows count once.
            sql.Append("SELECT COUNT(*) FROM ( ");
            sql.Append(" SELECT  dt.MA_DOI_TUONG ");
            sql.Append("FROM DICH_VU_DANG_KY dvdk ");
            sql.Append("JOIN DICH_VU dv on dv.DICH_VU_ID = dvdk.DICH_VU_ID ");
            sql.Append("JOIN DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID ");
            sql.Append("JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO ");
            sql.Append("JOIN COSOTIEMCHUNG cstc ON nd.COSO_ID = cstc.COSO_ID ");
            sql.Append("JOIN TINH t ON t.IS_ACTIVE = 0 AND cstc.TINH_ID = t.TINH_ID ");
            sql.Append("LEFT JOIN HUYEN h ON h.IS_ACTIVE = 0 AND cstc.HUYEN_ID = h.HUYEN_ID ");
            sql.Append("LEFT JOIN XA x ON x.IS_ACTIVE = 0 AND cstc.XA_ID = x.XA_ID ");
            sql.Append("WHERE dvdk.IS_ACTIVE = 0  AND cstc.IS_ACTIVE = 0 ");
            if (SearchParam.TINH_ID > 0)
            {
                sql.Append("AND cstc.TINH_ID   = :pTINH_ID ");
                param.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID > 0)
            {
                sql.Append("AND cstc.HUYEN_ID   = :pHUYEN_ID ");
                param.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (SearchParam.XA_ID > 0)
            {
                sql.Append("AND cstc.XA_ID   = :pXA_ID ");
                param.Add("pXA_ID", SearchParam.XA_ID);
            }
            sql.Append("AND TRUNC(dvdk.NGAY_TAO) >= TO_DATE(:TU_NGAY,'DD/MM/YYYY') ");
            sql.Append("AND TRUNC(dvdk.NGAY_TAO) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ");
            sql.Append("GROUP BY t.TENTINH, h.TENHUYEN,  cstc.TENCOSO, nd.TENDANGNHAP, dvdk.MA_CONG_TAC_VIEN, ");
            sql.Append("dt.MA_DOI_TUONG, dt.HO_TEN, dvdk.TEN_NGUOI_DANG_KY, dvdk.DIEN_THOAI_NHAN_TIN, ");
            sql.Append("TO_CHAR(dvdk.NGAY_TAO, 'DD/MM/YYYY'), dv.MA_DICH_VU, dv.TEN_DICH_VU, dv.PHI_DICH_VU ");
            sql.Append(") ");
            param.Add("TU_NGAY", SearchParam.TU_NGAY);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            // COUNT always yields exactly one row, so QueryFirst has a value to return even when
            // nothing matches, giving 0.
            return QueryFirst<decimal>(sql.ToString(), param);
        }
    }
}
