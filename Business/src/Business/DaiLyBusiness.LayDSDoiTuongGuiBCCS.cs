/*
 * Selects registration, software-order and message-payment rows to forward to another system,
 * marks them as forwarded, and builds card top-up reports and balance-change records. All of it is
 * Oracle SQL run through Dapper with bind parameters. The LayDSDoiTuong queries take only rows
 * whose GUI_BCCS is not 1 within a date window. The two Update methods set GUI_BCCS to 1, and that
 * flag is what keeps a handled row out of later selections. The detail report and its count build
 * the same filtered query, so the count agrees with the pages.
 */
using Business.CommonBusiness;
using System.Collections.Generic;
using Dapper;
using System.Linq;
using System.Text;
using System.Data;

namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<Model.TCMR.DAI_LY>
    {
        /// <summary>
        /// Marks one software registration as forwarded by setting GUI_BCCS to 1 and stamping
        /// NGAY_GUI_BCCS with the database clock. LayDSDoiTuongGuiBCCS_TCDV_PM then skips it. An id
        /// that matches no row changes nothing and raises no error here.
        /// </summary>
        public void UpdateTCDV_DANG_KY_PHAN_MEM(decimal DangKyPM_ID)
        {
            StringBuilder sql = new StringBuilder();

            sql.Clear();
            sql.Append("  UPDATE TCDV_DANG_KY_PHAN_MEM ");
            sql.Append(" SET GUI_BCCS = 1, ");
            sql.Append(" NGAY_GUI_BCCS = SYSDATE ");
            sql.Append(" WHERE TCDV_DANG_KY_PHAN_MEM_ID = :TCDV_DANG_KY_PHAN_MEM_ID ");

            DynamicParameters p = new DynamicParameters();
            p.Add("TCDV_DANG_KY_PHAN_MEM_ID", DangKyPM_ID);

            // The UPDATE goes through the same Query helper the SELECT methods use; its result is
            // not read.
            this.Query(sql.ToString(), p);
        }

        /// <summary>
        /// Same as the software-registration update, but for a message-history row. Rows listed by
        /// the TNCD_ branch of LayDSDoiTuongGuiBCCS_TCDV carry this id in DICH_VU_DANG_KY_ID.
        /// </summary>
        public void UpdateTCDV_LICH_SU_GUI_TIN(decimal LICH_SU_GUI_TIN_ID)
        {
            StringBuilder sql = new StringBuilder();

            sql.Clear();
            sql.Append("  UPDATE TCDV_LICH_SU_GUI_TIN ");
            sql.Append(" SET GUI_BCCS = 1, ");
            sql.Append(" NGAY_GUI_BCCS = SYSDATE ");
            sql.Append(" WHERE LICH_SU_GUI_TIN_ID = :LICH_SU_GUI_TIN_ID ");

            DynamicParameters p = new DynamicParameters();
            p.Add("LICH_SU_GUI_TIN_ID", LICH_SU_GUI_TIN_ID);

            this.Query(sql.ToString(), p);
        }

        /// <summary>
        /// Lists active service registrations whose NGAY_BAT_DAU falls in the previous calendar
        /// month and that have not been forwarded. NVL makes a null GUI_BCCS count as not sent.
        /// </summary>
        public List<DICH_VU_DANG_KY_BO> LayDSDoiTuongGuiBCCS()
        {
            StringBuilder sql = new StringBuilder();

            sql.Clear();
            // The fee is GIA_BAN multiplied by LOI_NHUAN, so 100000 and 0.1 give 10000. The
            // collaborator code is upper-cased. The 'yyyyMMddhh24miss' mask yields a 14-digit
            // timestamp with no separators. KEY_VALUE is the bare registration id with no prefix.
            // TRUNC(ADD_MONTHS(SYSDATE,-1),'MM') is the first day of last month and
            // TRUNC(SYSDATE,'MM') the first day of this month, so the window holds the whole
            // previous month and nothing from the current one.
            sql.Append(@" SELECT 
                dv.MA_DICH_VU, 
                dv.GIA_BAN * dv.LOI_NHUAN as PHI_DICH_VU,
                upper(dk.MA_CONG_TAC_VIEN) MA_CONG_TAC_VIEN,
                dk.TEN_NGUOI_DANG_KY,
                dk.DICH_VU_DANG_KY_ID as KEY_VALUE,
                dk.DICH_VU_DANG_KY_ID,
                TO_CHAR(dk.NGAY_BAT_DAU, 'yyyyMMddhh24miss') as NGAY_DANG_KY
                FROM DOI_TUONG_2 d 
                JOIN DICH_VU_DANG_KY dk on d.DOI_TUONG_2_ID = dk.DOI_TUONG_ID
                JOIN DICH_VU dv on dk.DICH_VU_ID = dv.DICH_VU_ID
                WHERE dk.IS_ACTIVE = 0
                and NVL(dk.GUI_BCCS,0) != 1 
                and dk.NGAY_BAT_DAU >= TRUNC(ADD_MONTHS(SYSDATE,-1),'MM')
                and dk.NGAY_BAT_DAU < TRUNC(SYSDATE,'MM')
                ");

            // No bind values are needed; the window comes from SYSDATE on the server.
            DynamicParameters p = new DynamicParameters();

            return this.Query<DICH_VU_DANG_KY_BO>(sql.ToString(), p).ToList();
        }
        /// <summary>
        /// Same join and unsent filter as LayDSDoiTuongGuiBCCS. The fee is GIA_BAN alone, the date
        /// is formatted dd/MM/yyyy hh24:mi:ss, and the subject's HO_TEN is added.
        /// </summary>
        public List<DICH_VU_DANG_KY_SEND_PBH_BO> LayDSDoiTuongGuiPBHCNTT()
        {
            StringBuilder sql = new StringBuilder();

            sql.Clear();
            // The window runs from the first day of the current month up to midnight at the start
            // of today, so today's registrations are left out. On the first day of a month both
            // bounds are the same instant and no row qualifies.
            sql.Append(@" SELECT 
                dv.MA_DICH_VU, 
                dv.GIA_BAN  as PHI_DICH_VU,
                upper(dk.MA_CONG_TAC_VIEN) MA_CONG_TAC_VIEN,
                dk.TEN_NGUOI_DANG_KY,
                dk.DICH_VU_DANG_KY_ID as KEY_VALUE,
                dk.DICH_VU_DANG_KY_ID,
                TO_CHAR(dk.NGAY_BAT_DAU, 'dd/MM/yyyy hh24:mi:ss') as NGAY_DANG_KY,
                d.HO_TEN
                FROM DOI_TUONG_2 d 
                JOIN DICH_VU_DANG_KY dk on d.DOI_TUONG_2_ID = dk.DOI_TUONG_ID
                JOIN DICH_VU dv on dk.DICH_VU_ID = dv.DICH_VU_ID
                WHERE dk.IS_ACTIVE = 0
                and NVL(dk.GUI_BCCS,0) != 1 
               -- and dk.NGAY_BAT_DAU >= TRUNC(ADD_MONTHS(SYSDATE,-1),'MM')
               -- and dk.NGAY_BAT_DAU < TRUNC(SYSDATE,'MM')
                and dk.NGAY_BAT_DAU >= TRUNC(SYSDATE,'MM')
                and dk.NGAY_BAT_DAU < TRUNC(SYSDATE)
                ");

            DynamicParameters p = new DynamicParameters();

            return this.Query<DICH_VU_DANG_KY_SEND_PBH_BO>(sql.ToString(), p).ToList();
        }

        /// <summary>
        /// Combines two sources with UNION ALL into one list of the same shape: service
        /// registrations from TCDV_DICH_VU_DANG_KY and positive payments from TCDV_LICH_SU_GUI_TIN.
        /// Both are limited to the previous calendar month and to rows not yet forwarded.
        /// </summary>
        public List<DICH_VU_DANG_KY_BO> LayDSDoiTuongGuiBCCS_TCDV()
        {
            StringBuilder sql = new StringBuilder();

            sql.Clear();
            // KEY_VALUE carries an SMS_ or TNCD_ prefix, so a registration and a payment with the
            // same numeric id stay distinct, for example SMS_15 and TNCD_15. The second branch
            // fills the missing service code and name with NULL. It reuses DICH_VU_DANG_KY_ID for
            // the message-history id, so a TNCD_ row is marked with UpdateTCDV_LICH_SU_GUI_TIN.
            // PHI_DICH_VU and SO_TIEN pass through TO_NUMBER, so both branches return a numeric
            // fee.
            sql.Append(@" SELECT dv.MA_DICH_VU,
                              TO_NUMBER(dv.PHI_DICH_VU) as PHI_DICH_VU,
                              dk.MA_CONG_TAC_VIEN,
                              dk.TEN_NGUOI_DANG_KY,
                              'SMS_' || dk.DICH_VU_DANG_KY_ID as KEY_VALUE,
                              dk.DICH_VU_DANG_KY_ID,
                              TO_CHAR(dk.NGAY_BAT_DAU, 'yyyyMMddhh24miss') AS NGAY_DANG_KY
                            FROM DOI_TUONG_2 d
                            JOIN TCDV_DICH_VU_DANG_KY dk
                            ON d.DOI_TUONG_2_ID = dk.DOI_TUONG_ID
                            JOIN DICH_VU dv
                            ON dk.DICH_VU_ID        = dv.DICH_VU_ID
                            WHERE dk.IS_ACTIVE      = 0
                            AND NVL(dk.GUI_BCCS,0) != 1
                            AND dk.NGAY_BAT_DAU    >= TRUNC(ADD_MONTHS(SYSDATE,-1),'MM')
                            AND dk.NGAY_BAT_DAU     < TRUNC(SYSDATE,'MM')
                            UNION ALL
                            SELECT NULL  AS MA_DICH_VU,
                              TO_NUMBER(ls.SO_TIEN) AS PHI_DICH_VU,
                              ls.MA_CONG_TAC_VIEN,
                              NULL AS TEN_NGUOI_DANG_KY,
                              'TNCD_' || ls.LICH_SU_GUI_TIN_ID as KEY_VALUE,  
                              ls.LICH_SU_GUI_TIN_ID as DICH_VU_DANG_KY_ID,
                              TO_CHAR(ls.NGAY_GUI, 'yyyyMMddhh24miss') AS NGAY_DANG_KY
                            FROM TCDV_LICH_SU_GUI_TIN ls
                            JOIN TCDV_DAI_LY dl
                            ON ls.dai_ly_id    = dl.dai_ly_id
                            WHERE ls.SO_TIEN    > 0
                            AND NVL(ls.GUI_BCCS,0) != 1
                            AND ls.NGAY_GUI    >= TRUNC(ADD_MONTHS(SYSDATE,-1),'MM')
                            AND ls.NGAY_GUI     < TRUNC(SYSDATE,'MM')
                        ");

            DynamicParameters p = new DynamicParameters();

            return this.Query<DICH_VU_DANG_KY_BO>(sql.ToString(), p).ToList();
        }

        /// <summary>
        /// Lists active software orders created last calendar month and not yet forwarded. The fee
        /// is the unit PHI_DICH_VU times SO_LUONG, so 50000 and 3 give 150000. The key is PM_ plus
        /// the order id, and that same id goes to UpdateTCDV_DANG_KY_PHAN_MEM.
        /// </summary>
        public List<DICH_VU_DANG_KY_BO> LayDSDoiTuongGuiBCCS_TCDV_PM()
        {
            StringBuilder sql = new StringBuilder();

            sql.Clear();
            sql.Append(@" SELECT dvpm.MA_DICH_VU,
                                  (dvpm.PHI_DICH_VU * dkpm.SO_LUONG) as PHI_DICH_VU,
                                  dkpm.MA_CONG_TAC_VIEN,
                                  NULL AS TEN_NGUOI_DANG_KY,
                                  'PM_' || dkpm.TCDV_DANG_KY_PHAN_MEM_ID     AS KEY_VALUE,
                                  dkpm.TCDV_DANG_KY_PHAN_MEM_ID              AS DICH_VU_DANG_KY_ID,
                                  TO_CHAR(dkpm.NGAY_TAO, 'yyyyMMddhh24miss') AS NGAY_DANG_KY
                                FROM TCDV_DANG_KY_PHAN_MEM dkpm
                                JOIN TCDV_DICH_VU_PHAN_MEM dvpm
                                ON dkpm.TCDV_PHAN_MEM_DICH_VU_ID = dvpm.TCDV_DICH_VU_PHAN_MEM_ID
                                WHERE dkpm.IS_ACTIVE             = 0
                                AND NVL(dkpm.GUI_BCCS,0)        != 1
                                AND dkpm.NGAY_TAO               >= TRUNC(ADD_MONTHS(SYSDATE,-1),'MM')
                                AND dkpm.NGAY_TAO                < TRUNC(SYSDATE,'MM') 
                        ");

            DynamicParameters p = new DynamicParameters();

            return this.Query<DICH_VU_DANG_KY_BO>(sql.ToString(), p).ToList();
        }

        /// <summary>
        /// Returns card top-up detail rows with code '00', limited to active facilities and agents.
        /// Each facility gets a single login name: the smallest active TENDANGNHAP among its users.
        /// Location filters are added only when an id is greater than 0. With xuatbaocao set, every
        /// row is returned and paging is ignored.
        /// </summary>
        public List<ChiTietTheCaoBO> GetSoLieuBaoCaoChiTietTheCao(BaoCaoSearchBO SearchParam, bool xuatbaocao = false)
        {
            DynamicParameters p = new DynamicParameters();
            // ROW_NUMBER orders rows by province, district, commune name and then top-up time. The
            // paging branch below uses that rn. Province, district and commune use LEFT JOINs, so
            // a facility with no matching place still appears, with null names.
            string sql = @"
                    SELECT DISTINCT t.tentinh TEN_TINH,
                      h.tenhuyen TEN_HUYEN,
                      x.tenxa TEN_XA,
                      dm.TENDANGNHAP as ACC_XA_PHUONG,
                      lsnt.ma_cong_tac_vien as TAI_KHOAN_BCC_CTV,
                      lsnt.ma_the_cao || '/' ||lsnt.so_seri as MA_SERRIAL,
                      lsnt.so_tien as GIA_TRI,
                      TO_CHAR(lsnt.ngay_nap,'dd/mm/yyyy') AS NGAY_NAP,
                      ROW_NUMBER () OVER (ORDER BY t.TENTINH,h.TENHUYEN, x.TENXA, lsnt.ngay_nap ) AS rn
                    FROM (SELECT coso_id, MIN(TENDANGNHAP) TENDANGNHAP FROM dm_nguoidung WHERE is_active = 0 GROUP BY coso_id) dm
                    JOIN cosotiemchung c
                    ON dm.coso_id = c.coso_id
                    JOIN tcdv_dai_ly dl
                    ON c.coso_id = dl.co_so_id
                    JOIN tcdv_lich_su_nap_tien lsnt
                    ON lsnt.dai_ly_id = dl.dai_ly_id
                    LEFT JOIN tinh t
                    ON c.tinh_id = t.tinh_id
                    LEFT JOIN huyen h
                    ON c.huyen_id = h.huyen_id
                    LEFT JOIN xa x
                    ON c.xa_id       = x.xa_id
                   WHERE  c.is_active  =0
                        AND dl.is_active =0
                        AND lsnt.code    = '00' ";

            if (SearchParam.TINH_ID > 0)
            {
                sql += "AND c.TINH_ID   = :pTINH_ID ";
                p.Add("pTINH_ID", SearchParam.TINH_ID);
            }

            if (SearchParam.HUYEN_ID > 0)
            {
                sql += " AND c.HUYEN_ID   = :pHUYEN_ID ";
                p.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }

            if (SearchParam.XA_ID > 0)
            {
                sql += " AND c.XA_ID   = :pXA_ID ";
                p.Add("pXA_ID", SearchParam.XA_ID);
            }

            // Both bounds compare truncated days, so TOI_NGAY is inclusive. The strings must be in
            // DD/MM/YYYY form, or TO_DATE fails in the database.
            sql += @" AND TRUNC(lsnt.ngay_nap) >= TO_DATE(:TU_NGAY,'DD/MM/YYYY') 
                      AND TRUNC(lsnt.ngay_nap) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ";

            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            if (xuatbaocao)
            {
                return this.Query<ChiTietTheCaoBO>(sql, p).ToList();
            }
            // Pages are 1-based. PageSize 20 and PageNumber 3 give rn 41 through 60. A PageNumber
            // of 0 or less falls through and returns every row.
            if (SearchParam.PageNumber > 0)
            {
                // The rn filter has to sit in an outer query, because the row number is not
                // assigned until the inner select runs.
                string sql2 = "select p.* from (" + sql.ToString() + ") p where p.rn >= :fromRn and p.rn <= :toRn order by p.rn ";
                int fromRn = ((SearchParam.PageSize) * (SearchParam.PageNumber - 1)) + 1;
                int toRn = (SearchParam.PageSize) * (SearchParam.PageNumber);
                p.Add("fromRn", fromRn);
                p.Add("toRn", toRn);
                return this.Query<ChiTietTheCaoBO>(sql2, p).ToList();
            }

            return this.Query<ChiTietTheCaoBO>(sql, p).ToList();

        }
        /// <summary>
        /// Counts the rows the detail report would produce without paging, so it can give the total
        /// behind the pages. Its filters and date bounds must stay the same as in
        /// GetSoLieuBaoCaoChiTietTheCao, or the total and the pages will disagree.
        /// </summary>
        public decimal GetTongBaoCaoChiTietTheCao(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters p = new DynamicParameters();
            string sql = @"
                    SELECT COUNT(*) From(

                    SELECT DISTINCT t.tentinh TEN_TINH,
                      h.tenhuyen TEN_HUYEN,
                      x.tenxa TEN_XA,
                      dm.TENDANGNHAP as ACC_XA_PHUONG,
                      lsnt.ma_cong_tac_vien as TAI_KHOAN_BCC_CTV,
                      lsnt.ma_the_cao || '/' ||lsnt.so_seri as MA_SERRIAL,
                      lsnt.so_tien as GIA_TRI,
                      TO_CHAR(lsnt.ngay_nap,'dd/mm/yyyy') AS NGAY_NAP
                    FROM (SELECT coso_id, MIN(TENDANGNHAP) TENDANGNHAP FROM dm_nguoidung WHERE is_active = 0 GROUP BY coso_id) dm
                    JOIN cosotiemchung c
                    ON dm.coso_id = c.coso_id
                    JOIN tcdv_dai_ly dl
                    ON c.coso_id = dl.co_so_id
                    JOIN tcdv_lich_su_nap_tien lsnt
                    ON lsnt.dai_ly_id = dl.dai_ly_id
                    LEFT JOIN tinh t
                    ON c.tinh_id = t.tinh_id
                    LEFT JOIN huyen h
                    ON c.huyen_id = h.huyen_id
                    LEFT JOIN xa x
                    ON c.xa_id       = x.xa_id
                   WHERE  c.is_active  =0
                        AND dl.is_active =0
                        AND lsnt.code    = '00' ";

            if (SearchParam.TINH_ID > 0)
            {
                sql += "AND c.TINH_ID   = :pTINH_ID ";
                p.Add("pTINH_ID", SearchParam.TINH_ID);
            }

            if (SearchParam.HUYEN_ID > 0)
            {
                sql += " AND c.HUYEN_ID   = :pHUYEN_ID ";
                p.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }

            if (SearchParam.XA_ID > 0)
            {
                sql += " AND c.XA_ID   = :pXA_ID ";
                p.Add("pXA_ID", SearchParam.XA_ID);
            }

            // The closing parenthesis here ends the COUNT(*) subquery opened at the top of the
            // statement.
            sql += @" AND TRUNC(lsnt.ngay_nap) >= TO_DATE(:TU_NGAY,'DD/MM/YYYY') 
                      AND TRUNC(lsnt.ngay_nap) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";

            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            // The count comes back as an Oracle NUMBER and is read as a decimal.
            return this.QueryFirst<decimal>(sql, p);
        }

        /// <summary>
        /// Records one balance change for the signed-in user's agent after a top-up. The balance
        /// before comes from the caller. The balance after is read from DAI_LY.SO_DU_TAI_KHOAN when
        /// the INSERT runs, so the agent balance should already be updated by then. LOAI_GIAO_DICH
        /// is always written as 1.
        /// </summary>
        public void ThemMoiBangBienDongSoDu(decimal sotien, decimal sodutruocgiaodich, UserInfoBO userInfo, decimal lichsunaptien_id)
        {
            // The key is drawn from the sequence before the connection opens, and it is used as
            // the new row's id.
            decimal data_id = this.GetNextSEQValue("TCMR_BIEN_DONG_SO_DU_SEQ");

            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Both timestamps use the database's Sysdate rather than the application clock.
                var sql = @"INSERT
                                    INTO TCMR_BIEN_DONG_SO_DU
                                      (
                                        TCMR_BIEN_DONG_SO_DU_ID,
                                        THOI_GIAN_GIAO_DICH,
                                        SO_TIEN,
                                        SO_DU_TRUOC_GIAO_DICH,
                                        SO_DU_SAU_GIAO_DICH,
                                        META_DATA,
                                        NGAY_TAO,
                                        NGUOI_TAO,
                                        LOAI_GIAO_DICH,
                                        DAI_LY_ID
                                      )
                                      VALUES
                                      (
                                        :P_TCMR_BIEN_DONG_SO_DU_ID,
                                        Sysdate,
                                        :P_SO_TIEN,
                                        :P_SO_DU_TRUOC_GIAO_DICH,
                                        (select SO_DU_TAI_KHOAN from DAI_LY where DAI_LY_ID = :P_DAILYID),
                                        :P_META_DATA,
                                        Sysdate,
                                        :P_NGUOI_TAO,
                                        1,
                                        :P_DAI_LY_ID
                                      ) ";
                DynamicParameters p = new DynamicParameters();
                p.Add("P_TCMR_BIEN_DONG_SO_DU_ID", data_id);
                p.Add("P_SO_TIEN", sotien);
                p.Add("P_SO_DU_TRUOC_GIAO_DICH", sodutruocgiaodich);
                p.Add("P_DAILYID", userInfo.DAI_LY_ID);
                // META_DATA holds the top-up history id as text, for example
                // [{LICH_SU_GIAO_DICH:123}] for id 123.
                p.Add("P_META_DATA", "[{LICH_SU_GIAO_DICH:" + lichsunaptien_id.ToString() + "}]");
                p.Add("P_NGUOI_TAO", userInfo.UserID);
                p.Add("P_DAI_LY_ID", userInfo.DAI_LY_ID);
                // The connection is opened here and disposed by the using block. There is no
                // transaction, so the insert stands on its own, separate from any balance update
                // the caller makes.
                connection.Execute(sql, p);
                connection.Close();
            }
        }

        /// <summary>
        /// Sums successful top-ups (code '00') for each province, district and commune within the
        /// date range. It is grouped and ordered by those names. Null amounts count as 0.
        /// </summary>
        public List<DoanhThuTheCaoBO> GetDoanhThuTheCaoTongQuanDichVu(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters p = new DynamicParameters();
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT t.TENTINH TEN_TINH, ");
            sql.Append("  h.TENHUYEN TEN_HUYEN, ");
            sql.Append("  x.TENXA TEN_XA, ");
            sql.Append("  SUM(NVL(ntdl.SO_TIEN, 0)) TONG_TIEN ");
            sql.Append("FROM TCDV_LICH_SU_NAP_TIEN ntdl ");
            sql.Append("JOIN TCDV_DAI_LY dl ");
            sql.Append("ON ntdl.DAI_LY_ID = dl.DAI_LY_ID ");
            sql.Append("JOIN COSOTIEMCHUNG cstc ");
            sql.Append("ON dl.CO_SO_ID = cstc.COSO_ID ");
            // Province is an inner join on an active province, so facilities without one drop out.
            // District and commune are left joins, so their names can be null in a group.
            sql.Append("JOIN TINH t  ON cstc.TINH_ID = t.TINH_ID AND t.IS_ACTIVE    = 0 ");
            sql.Append("LEFT JOIN HUYEN h  ON cstc.HUYEN_ID = h.HUYEN_ID AND h.IS_ACTIVE    = 0 ");
            sql.Append("LEFT JOIN XA x  ON cstc.XA_ID      = x.XA_ID AND x.IS_ACTIVE    = 0 ");
            sql.Append("WHERE dl.IS_ACTIVE = 0 ");
            sql.Append("AND ntdl.CODE      = '00' ");
            // This filter is skipped only when TINH_ID is -1, so a value of 0 filters on province
            // id 0. The district and commune filters below skip both 0 and -1.
            if (SearchParam.TINH_ID != -1)
            {
                sql.Append("AND cstc.TINH_ID   = :pTINH_ID ");
                p.Add("pTINH_ID", SearchParam.TINH_ID);
            }

            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql.Append("AND cstc.HUYEN_ID   = :pHUYEN_ID ");
                p.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }

            if (SearchParam.XA_ID != 0 && SearchParam.XA_ID != -1)
            {
                sql.Append("AND cstc.XA_ID   = :pXA_ID ");
                p.Add("pXA_ID", SearchParam.XA_ID);
            }

            // Both ends are inclusive whole days, and the strings must be DD/MM/YYYY.
            sql.Append("AND TRUNC(ntdl.NGAY_NAP) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) ");
            sql.Append("AND TRUNC(ntdl.NGAY_NAP) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ");
            sql.Append("GROUP BY t.TENTINH, ");
            sql.Append("  h.TENHUYEN, ");
            sql.Append("  x.TENXA ");
            sql.Append("ORDER BY t.TENTINH, ");
            sql.Append("  h.TENHUYEN, ");
            sql.Append("  x.TENXA");

            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            return this.Query<DoanhThuTheCaoBO>(sql.ToString(), p).ToList();


        }
    }
}
