/*
 * Builds Oracle report queries for agents and facilities, each method starting from a fixed
 * SELECT, appending optional location and search filters together with named Dapper parameters,
 * then running it through the inherited Query or QueryFirst and returning a list. The VTPay
 * methods come in pairs that differ only in their source tables (TCDV_ or TCMR_ history and agent
 * tables): one pair sums successful top-ups per location, the other lists each top-up. A further
 * method lists top-ups from TCDV_LICH_SU_NAP_TIEN with whole-day date bounds. The last returns one
 * page of facility contact data plus a total count from a second query that repeats the same
 * filters. No state is shared between calls; each method creates its own parameter set.
 */
using Business.CommonBusiness;
using Business.DTO;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<Model.TCMR.DAI_LY>
    {
        #region Doanh thu VTPay

        //Doanh thu tổng quan VTPay
        public List<DoanhThuTheCaoBO> GetDoanhThuVTPayTongQuanDichVu(BaoCaoSearchBO SearchParam)
        {
            // Sums successful VTPay top-ups read from the TCDV_ tables and returns one row per
            // province, district and commune name combination with its total; the _TCMR method
            // below is the same apart from its tables, so filter or grouping changes belong in
            // both.
            DynamicParameters parameters = new DynamicParameters();
            // The inner join on TINH drops any top-up whose facility has no active province, while
            // the left joins on HUYEN and XA keep such rows with null names, and those nulls form
            // their own group. NVL makes a null AMOUNT add 0. The upper bound is the day after
            // TOI_NGAY, exclusive, so a top-up at any time on the TOI_NGAY day is included; both
            // bounds must be DD/MM/YYYY strings or TO_DATE fails when the query runs.
            string sql = @" SELECT 
                         t.TENTINH TEN_TINH,
                         h.TENHUYEN TEN_HUYEN,
                         x.TENXA TEN_XA, 
                         SUM(NVL(nt.AMOUNT, 0)) TONG_TIEN 
                        FROM TCDV_LICH_SU_NAP_TIEN_VTPAY nt
                        JOIN TCDV_DAI_LY dl
                        on nt.DAI_LY_ID = dl.DAI_LY_ID
                        JOIN COSOTIEMCHUNG cs
                        on cs.COSO_ID = dl.CO_SO_ID
                        JOIN TINH t  ON cs.TINH_ID = t.TINH_ID AND t.IS_ACTIVE    = 0
                        LEFT JOIN HUYEN h  ON cs.HUYEN_ID = h.HUYEN_ID AND h.IS_ACTIVE    = 0 
                        LEFT JOIN XA x  ON cs.XA_ID      = x.XA_ID AND x.IS_ACTIVE    = 0 
                        WHERE dl.IS_ACTIVE = 0
                        and nt.ERROR_CODE = '00'
                        and nt.PAYMENT_STATUS = 1
                        AND nt.NGAY_NAP >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')
                        AND nt.NGAY_NAP < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1
                    ";
            // A TINH_ID of -1 skips the province filter, but 0 is not skipped here, so 0 filters
            // on province id 0; HUYEN_ID and XA_ID skip on either 0 or -1. The filters are
            // independent, so a district given without its province still narrows by district
            // alone.
            if (SearchParam.TINH_ID != -1)
            {
                sql += " AND cs.TINH_ID   = :pTINH_ID ";
                parameters.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql += " AND cs.HUYEN_ID   = :pHUYEN_ID ";
                parameters.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (SearchParam.XA_ID != 0 && SearchParam.XA_ID != -1)
            {
                sql += "AND cs.XA_ID   = :pXA_ID ";
                parameters.Add("pXA_ID", SearchParam.XA_ID);
            }
            // Every non-aggregated column in the SELECT must be listed in this GROUP BY, so a new
            // output column has to be added here too.
            sql += " GROUP BY t.TENTINH, h.TENHUYEN, x.TENXA  ORDER BY t.TENTINH, h.TENHUYEN, x.TENXA ";
            parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            return Query<DoanhThuTheCaoBO>(sql.ToString(), parameters).ToList();
        }

        //Doanh thu tổng quan VTPay
        public List<DoanhThuTheCaoBO> GetDoanhThuVTPayTongQuanDichVu_TCMR(BaoCaoSearchBO SearchParam)
        {
            // Same summary as the method above, read from TCMR_LICH_SU_NAP_TIEN_VTPAY and DAI_LY,
            // with the same filter and date rules.
            DynamicParameters parameters = new DynamicParameters();
            string sql = @" SELECT 
                         t.TENTINH TEN_TINH,
                         h.TENHUYEN TEN_HUYEN,
                         x.TENXA TEN_XA, 
                         SUM(NVL(nt.AMOUNT, 0)) TONG_TIEN 
                        FROM TCMR_LICH_SU_NAP_TIEN_VTPAY nt
                        JOIN DAI_LY dl
                        on nt.DAI_LY_ID = dl.DAI_LY_ID
                        JOIN COSOTIEMCHUNG cs
                        on cs.COSO_ID = dl.CO_SO_ID
                        JOIN TINH t  ON cs.TINH_ID = t.TINH_ID AND t.IS_ACTIVE    = 0
                        LEFT JOIN HUYEN h  ON cs.HUYEN_ID = h.HUYEN_ID AND h.IS_ACTIVE    = 0 
                        LEFT JOIN XA x  ON cs.XA_ID      = x.XA_ID AND x.IS_ACTIVE    = 0 
                        WHERE dl.IS_ACTIVE = 0
                        and nt.ERROR_CODE = '00'
                        and nt.PAYMENT_STATUS = 1
                        AND nt.NGAY_NAP >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')
                        AND nt.NGAY_NAP < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1
                    ";
            if (SearchParam.TINH_ID != -1)
            {
                sql += " AND cs.TINH_ID   = :pTINH_ID ";
                parameters.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql += " AND cs.HUYEN_ID   = :pHUYEN_ID ";
                parameters.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (SearchParam.XA_ID != 0 && SearchParam.XA_ID != -1)
            {
                sql += "AND cs.XA_ID   = :pXA_ID ";
                parameters.Add("pXA_ID", SearchParam.XA_ID);
            }
            sql += " GROUP BY t.TENTINH, h.TENHUYEN, x.TENXA  ORDER BY t.TENTINH, h.TENHUYEN, x.TENXA ";
            parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            return Query<DoanhThuTheCaoBO>(sql.ToString(), parameters).ToList();
        }

        //Doanh thu chi tiet VTPay
        public List<DoanhThuVTPayChiTietBO> GetDoanhThuVTPayChiTiet(BaoCaoSearchBO SearchParam)
        {
            // Lists each successful VTPay top-up on its own row with collaborator code, order id,
            // customer number, day and amount, under the same location and date filters as the
            // summary and without grouping.
            DynamicParameters parameters = new DynamicParameters();
            // The nd subquery cuts DM_NGUOIDUNG down to one row per COSO_ID by taking the smallest
            // TENDANGNHAP, so a facility with several users does not repeat each top-up; because
            // it is an inner join, top-ups of facilities with no user at all are left out.
            // NGAY_NAP comes back as a dd/MM/yyyy string, without the time of day.
            string sql = @" SELECT 
                         t.TENTINH TEN_TINH,
                         h.TENHUYEN TEN_HUYEN,
                         x.TENXA TEN_XA,
                         nd.TENDANGNHAP as TEN_DANG_NHAP,
                         nt.MA_CONG_TAC_VIEN,
                         nt.ORDER_ID,
                         nt.CUST_MSISDN,
                         TO_CHAR(nt.NGAY_NAP, 'dd/MM/yyyy') as NGAY_NAP ,
                         nt.AMOUNT TONG_TIEN 
                        FROM TCDV_LICH_SU_NAP_TIEN_VTPAY nt
                        JOIN TCDV_DAI_LY dl
                        on nt.DAI_LY_ID = dl.DAI_LY_ID
                        JOIN COSOTIEMCHUNG cs
                        on cs.COSO_ID = dl.CO_SO_ID
                        JOIN (SELECT COSO_ID, MIN(TENDANGNHAP) TENDANGNHAP FROM DM_NGUOIDUNG GROUP BY COSO_ID) nd 
                        on nd.COSO_ID = cs.COSO_ID
                        JOIN TINH t  ON cs.TINH_ID = t.TINH_ID AND t.IS_ACTIVE    = 0
                        LEFT JOIN HUYEN h  ON cs.HUYEN_ID = h.HUYEN_ID AND h.IS_ACTIVE    = 0 
                        LEFT JOIN XA x  ON cs.XA_ID      = x.XA_ID AND x.IS_ACTIVE    = 0 
                        WHERE dl.IS_ACTIVE = 0
                        and nt.ERROR_CODE = '00'
                        and nt.PAYMENT_STATUS = 1
                        AND nt.NGAY_NAP >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')
                        AND nt.NGAY_NAP < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1
                    ";
            if (SearchParam.TINH_ID != -1)
            {
                sql += " AND cs.TINH_ID   = :pTINH_ID ";
                parameters.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql += " AND cs.HUYEN_ID   = :pHUYEN_ID ";
                parameters.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (SearchParam.XA_ID != 0 && SearchParam.XA_ID != -1)
            {
                sql += "AND cs.XA_ID   = :pXA_ID ";
                parameters.Add("pXA_ID", SearchParam.XA_ID);
            }
            // Ordering uses only location names, so rows within one commune come back in no
            // guaranteed order.
            sql += "  ORDER BY t.TENTINH, h.TENHUYEN, x.TENXA ";
            parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            return Query<DoanhThuVTPayChiTietBO>(sql.ToString(), parameters).ToList();

        }

        //Doanh thu chi tiet VTPay
        public List<DoanhThuVTPayChiTietBO> GetDoanhThuVTPayChiTiet_TCMR(BaoCaoSearchBO SearchParam)
        {
            // TCMR counterpart of the detail query above, differing only in the history and agent
            // tables it reads.
            DynamicParameters parameters = new DynamicParameters();
            string sql = @" SELECT 
                         t.TENTINH TEN_TINH,
                         h.TENHUYEN TEN_HUYEN,
                         x.TENXA TEN_XA,
                         nd.TENDANGNHAP as TEN_DANG_NHAP,
                         nt.MA_CONG_TAC_VIEN,
                         nt.ORDER_ID,
                         nt.CUST_MSISDN,
                         TO_CHAR(nt.NGAY_NAP, 'dd/MM/yyyy') as NGAY_NAP ,
                         nt.AMOUNT TONG_TIEN 
                        FROM TCMR_LICH_SU_NAP_TIEN_VTPAY nt
                        JOIN DAI_LY dl
                        on nt.DAI_LY_ID = dl.DAI_LY_ID
                        JOIN COSOTIEMCHUNG cs
                        on cs.COSO_ID = dl.CO_SO_ID
                        JOIN (SELECT COSO_ID, MIN(TENDANGNHAP) TENDANGNHAP FROM DM_NGUOIDUNG GROUP BY COSO_ID) nd 
                        on nd.COSO_ID = cs.COSO_ID
                        JOIN TINH t  ON cs.TINH_ID = t.TINH_ID AND t.IS_ACTIVE    = 0
                        LEFT JOIN HUYEN h  ON cs.HUYEN_ID = h.HUYEN_ID AND h.IS_ACTIVE    = 0 
                        LEFT JOIN XA x  ON cs.XA_ID      = x.XA_ID AND x.IS_ACTIVE    = 0 
                        WHERE dl.IS_ACTIVE = 0
                        and nt.ERROR_CODE = '00'
                        and nt.PAYMENT_STATUS = 1
                        AND nt.NGAY_NAP >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')
                        AND nt.NGAY_NAP < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1
                    ";
            if (SearchParam.TINH_ID != -1)
            {
                sql += " AND cs.TINH_ID   = :pTINH_ID ";
                parameters.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql += " AND cs.HUYEN_ID   = :pHUYEN_ID ";
                parameters.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (SearchParam.XA_ID != 0 && SearchParam.XA_ID != -1)
            {
                sql += "AND cs.XA_ID   = :pXA_ID ";
                parameters.Add("pXA_ID", SearchParam.XA_ID);
            }
            sql += "  ORDER BY t.TENTINH, h.TENHUYEN, x.TENXA ";
            parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            return Query<DoanhThuVTPayChiTietBO>(sql.ToString(), parameters).ToList();

        }


        #endregion


        /// <summary>
        /// Lists successful top-ups from TCDV_LICH_SU_NAP_TIEN with card code, serial and amount,
        /// using the same location filter rules as the VTPay methods; the text is built piece by
        /// piece, so each appended fragment must end with a space to keep SQL words apart.
        /// </summary>
        public List<DoanhThuTheCaoChiTietBO> GetDoanhThuTheCaoChiTietChiTiet(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters parameters = new DynamicParameters();
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT t.TENTINH TEN_TINH, ");
            sql.Append("  h.TENHUYEN TEN_HUYEN, ");
            sql.Append("  x.TENXA TEN_XA, ");
            sql.Append("  ntdl.TEN_DANG_NHAP, ");
            sql.Append("  dl.MA_CONG_TAC_VIEN, ");
            sql.Append("  ntdl.MA_THE_CAO, ntdl.SO_SERI, ");
            // NVL only affects the output value; the GROUP BY below uses the raw SO_TIEN, so a
            // null amount and a 0 amount stay in separate rows.
            sql.Append("  NVL(ntdl.SO_TIEN, 0) GIA_TRI_THE_CAO, ");
            sql.Append("  TO_CHAR(ntdl.NGAY_NAP, 'DD/MM/YYYY') NGAY_NAP ");
            sql.Append("FROM TCDV_LICH_SU_NAP_TIEN ntdl ");
            sql.Append("JOIN TCDV_DAI_LY dl ");
            sql.Append("ON ntdl.DAI_LY_ID = dl.DAI_LY_ID ");
            sql.Append("JOIN COSOTIEMCHUNG cstc ");
            sql.Append("ON dl.CO_SO_ID = cstc.COSO_ID ");
            sql.Append("JOIN TINH t  ON cstc.TINH_ID = t.TINH_ID AND t.IS_ACTIVE    = 0  ");
            sql.Append("LEFT JOIN HUYEN h  ON cstc.HUYEN_ID = h.HUYEN_ID AND h.IS_ACTIVE    = 0 ");
            sql.Append("LEFT JOIN XA x  ON cstc.XA_ID      = x.XA_ID AND x.IS_ACTIVE    = 0 ");
            sql.Append("WHERE dl.IS_ACTIVE = 0 "); //chi lay san phan hoat dong
            sql.Append("AND ntdl.CODE      = '00' "); // chi tinh don giao dich thanh cong
            if (SearchParam.TINH_ID != -1)
            {
                sql.Append("AND cstc.TINH_ID   = :pTINH_ID ");
                parameters.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql.Append("AND cstc.HUYEN_ID   = :pHUYEN_ID ");
                parameters.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (SearchParam.XA_ID != 0 && SearchParam.XA_ID != -1)
            {
                sql.Append("AND cstc.XA_ID   = :pXA_ID ");
                parameters.Add("pXA_ID", SearchParam.XA_ID);
            }
            // TRUNC on both sides compares whole days, so both TU_NGAY and TOI_NGAY are inclusive
            // and a top-up late on the TOI_NGAY day still passes.
            sql.Append("AND TRUNC(ntdl.NGAY_NAP) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) ");
            sql.Append("AND TRUNC(ntdl.NGAY_NAP) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ");
            // Grouping by every selected column, including the full NGAY_NAP timestamp, merges
            // only rows equal in all of them, so two records with the same user, card, serial,
            // amount and exact time come back as one row.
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
            parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            return Query<DoanhThuTheCaoChiTietBO>(sql.ToString(), parameters).ToList();
        }

        /// <summary>
        /// Builds two queries side by side: sql with parameters for the page of rows, and sqlCount
        /// with parameters1 for the total. Every filter is appended to both, so the count matches
        /// the rows the pager can reach.
        /// </summary>
        public PagedList<ThongTinLienHeBO> GetThongTinLienHeCSYT(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters parameters = new DynamicParameters();
            StringBuilder sql = new StringBuilder();
            DynamicParameters parameters1 = new DynamicParameters();
            StringBuilder sqlCount = new StringBuilder();
            // ROW_NUMBER numbers the rows by province, district, commune and facility name inside
            // the inner select, after all WHERE filters, and the outer select keeps one band of
            // numbers. The filters appended below end up inside the parentheses because the
            // closing one is added only after them. The left join to dai_ly gives one row per
            // agent, so a facility with two active agents appears and counts twice, and one whose
            // only agents are inactive drops out.
            sql.Append(@"select * from (SELECT
                            ROW_NUMBER() OVER(ORDER BY cstc.tinh_id, cstc.huyen_id, cstc.xa_id, cstc.tencoso) AS RowNo,
                            cstc.coso_id CO_SO_ID,
                            cstc.tencoso as TEN_CO_SO,
                            cstc.vung_mien_id as VUNG_MIEN_ID,
                            vm.ten_vung_mien as TEN_VUNG_MIEN,
                            cstc.tinh_id as TINH_ID,
                            t.tentinh as TEN_TINH,
                            cstc.huyen_id as HUYEN_ID,
                            h.tenhuyen as TEN_HUYEN,
                            cstc.xa_id as XA_ID,
                            x.tenxa as TEN_XA,
                            cstc.hinhthuc as HINH_THUC,
                            dl.ma_cong_tac_vien as MA_CONG_TAC_VIEN,
                            cstc.dienthoai as SO_DIEN_THOAI_CSTC,
                            cstc.ngay_cap_nhat_sdt as NGAY_CAP_NHAT_SDT
                        FROM
                            cosotiemchung cstc
                            inner join vung_mien vm on vm.vung_mien_id = cstc.vung_mien_id
                            left join tinh t on t.tinh_id = cstc.tinh_id
                            left join huyen h on h.huyen_id = cstc.huyen_id
                            left join xa x on x.xa_id = cstc.xa_id
                            left join dai_ly dl on dl.co_so_id = cstc.coso_id
                        WHERE
                            cstc.is_active = 0
                            AND vm.is_active = 0
                            AND (t.is_active = 0 or t.is_active is null)
                            AND (h.is_active = 0 or h.is_active is null)
                            AND (x.is_active = 0 or x.is_active is null)
                            AND (dl.is_active = 0 or dl.is_active is null)
                            AND cstc.phanloai IN(0, 1, 2) ");


            sqlCount.Append(@"SELECT
                            Count(*)
                        FROM
                            cosotiemchung cstc
                            inner join vung_mien vm on vm.vung_mien_id = cstc.vung_mien_id
                            left join tinh t on t.tinh_id = cstc.tinh_id
                            left join huyen h on h.huyen_id = cstc.huyen_id
                            left join xa x on x.xa_id = cstc.xa_id
                            left join dai_ly dl on dl.co_so_id = cstc.coso_id
                        WHERE
                            cstc.is_active = 0
                            AND vm.is_active = 0
                            AND (t.is_active = 0 or t.is_active is null)
                            AND (h.is_active = 0 or h.is_active is null)
                            AND (x.is_active = 0 or x.is_active is null)
                            AND (dl.is_active = 0 or dl.is_active is null)
                            AND cstc.phanloai IN(0, 1, 2) ");

            // CAP_ID picks the location filter: 2 narrows by province, 3 by district and 4 by a
            // single facility, each only when its id is neither 0 nor -1. Any other CAP_ID adds no
            // location filter, and TINH_ID is ignored unless CAP_ID is 2.
            if (SearchParam.CAP_ID == 2 && SearchParam.TINH_ID != 0 && SearchParam.TINH_ID != -1)
            {
                sql.Append(" AND cstc.tinh_id = :P_TINH_ID ");
                parameters.Add("P_TINH_ID", SearchParam.TINH_ID);

                sqlCount.Append(" AND cstc.tinh_id = :P_TINH_ID ");
                parameters1.Add("P_TINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.CAP_ID == 3 && SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql.Append(" AND cstc.huyen_id = :P_HUYEN_ID ");
                parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);

                sqlCount.Append(" AND cstc.huyen_id = :P_HUYEN_ID ");
                parameters1.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (SearchParam.CAP_ID == 4 && SearchParam.CO_SO_ID != 0 && SearchParam.CO_SO_ID != -1)
            {
                sql.Append(" AND  cstc.COSO_ID = :P_COSO_ID ");
                parameters.Add("P_COSO_ID", SearchParam.CO_SO_ID);

                sqlCount.Append(" AND  cstc.COSO_ID = :P_COSO_ID ");
                parameters1.Add("P_COSO_ID", SearchParam.CO_SO_ID);
            }
            // TRANG_THAI 1 keeps only facilities with a phone number and 2 only those without; any
            // other value applies neither filter.
            if (SearchParam.TRANG_THAI == 1)
            {
                sql.Append(" AND cstc.dienthoai is not null ");

                sqlCount.Append(" AND cstc.dienthoai is not null ");
            }
            else if (SearchParam.TRANG_THAI == 2)
            {
                sql.Append(" AND cstc.dienthoai is null ");

                sqlCount.Append(" AND cstc.dienthoai is null ");
            }
            // The trimmed value is bound as a parameter and wrapped in % on both sides for a
            // substring match, so a % or _ in the value still acts as a LIKE wildcard;
            // whitespace-only input adds no filter.
            if (SearchParam.MA_CONG_TAC_VIEN != null && SearchParam.MA_CONG_TAC_VIEN.Trim() != "")
            {
                sql.Append(" AND dl.ma_cong_tac_vien like '%' || :P_MA_CONG_TAC_VIEN || '%' ");
                parameters.Add("P_MA_CONG_TAC_VIEN", SearchParam.MA_CONG_TAC_VIEN.Trim());

                sqlCount.Append(" AND dl.ma_cong_tac_vien like '%' || :P_MA_CONG_TAC_VIEN || '%' ");
                parameters1.Add("P_MA_CONG_TAC_VIEN", SearchParam.MA_CONG_TAC_VIEN.Trim());
            }
            // Same substring match on the facility phone; combined with TRANG_THAI 2 it returns
            // nothing, since those rows have a null phone.
            if (SearchParam.SO_DIEN_THOAI_CSTC != null && SearchParam.SO_DIEN_THOAI_CSTC.Trim() != "")
            {
                sql.Append(" AND cstc.dienthoai like '%' || :P_SO_DIEN_THOAI || '%' ");
                parameters.Add("P_SO_DIEN_THOAI", SearchParam.SO_DIEN_THOAI_CSTC.Trim());

                sqlCount.Append(" AND cstc.dienthoai like '%' || :P_SO_DIEN_THOAI || '%' ");
                parameters1.Add("P_SO_DIEN_THOAI", SearchParam.SO_DIEN_THOAI_CSTC.Trim());
            }

            sql.Append(@")
                            WHERE RowNo >= :FromRn AND RowNo <= :ToRn ORDER BY RowNo");

            // Page bounds are inclusive row numbers: PageNumber 3 with PageSize 20 gives FromRn =
            // 2*20+1 = 41 and ToRn = 3*20 = 60. A PageNumber or PageSize of 0 makes ToRn 0 or
            // less, so no row is returned.
            parameters.Add("FromRn", (SearchParam.PageNumber - 1) * SearchParam.PageSize + 1);
            parameters.Add("ToRn", (SearchParam.PageNumber * SearchParam.PageSize));

            List<ThongTinLienHeBO> result = Query<ThongTinLienHeBO>(sql.ToString(), parameters).ToList();

            // The count uses parameters1, which has no FromRn or ToRn, so TotalItem is the number
            // of matching rows over all pages, not the length of DataList.
            int TotalItem = QueryFirst<int>(sqlCount.ToString(), parameters1);
            return new PagedList<ThongTinLienHeBO>
            {
                PageNumber = SearchParam.PageNumber,
                PageSize = SearchParam.PageSize,
                DataList = result,
                TotalItem = TotalItem
            };
        }
    }
}
