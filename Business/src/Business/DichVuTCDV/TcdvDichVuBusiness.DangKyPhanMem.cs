/*
 * Charges an agent's wallet for a software service package and creates or extends the facility's
 * subscription, using Oracle SQL through Dapper inside one transaction. Class helpers first check
 * the quantity, the agent linked to the facility and the package. A conditional UPDATE then debits
 * the chosen wallet, and the subscription row is either inserted or has its package and expiry
 * updated. A registration history row and a balance-movement ledger row follow, and only then is
 * the transaction committed. After commit the method reads the new wallet balance into the ref
 * argument and returns the subscription expiry as text.
 */
using Business.CommonBusiness.DichVuTCDV;
using Dapper;
using System;
using System.Data;
using System.Linq;

namespace Business.Business.DichVuTCDV
{
    public partial class TcdvDichVuBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Registers SoLuong units of package MaDichVu for facility coSoId and charges the agent
        /// linked to that facility. LoaiVi picks the wallet: 2 selects the SO_DU_TAI_KHOAN_VTPAY
        /// column, and any other value, null included, selects SO_DU_TAI_KHOAN. On success SO_DU_TK
        /// holds the wallet balance read after commit, and the return value is the subscription's
        /// expiry date formatted as text.
        /// </summary>
        public string DangKyPhanMem(string userName, string userId, decimal coSoId, string MaDichVu, int SoLuong, int? LoaiVi, ref decimal SO_DU_TK)
        {
            // SO_DU_TK starts at zero and keeps that value whenever the method throws.
            SO_DU_TK = 0;
            string ngay_het_han = "";
            // Zero or negative quantities are rejected before any database work, because the
            // quantity multiplies both the fee and the usage period.
            if (SoLuong <= 0)
            {
                throw new ArgumentException("Số lượng không hợp lệ");
            }
            // The agent and package lookups run before the connection is opened, so a facility
            // without an agent or an unmatched package code throws before anything is debited.
            var daiLy = GetDaiLyByCoSoId(coSoId);
            if(daiLy == null)
            {
                throw new ArgumentException("Cơ sở chưa được đăng ký làm đại lý");
            }
            log.Error(coSoId.ToString() + " - " + MaDichVu);
            // When GetDichVuPM returns several rows, only the first one is used.
            var dichVu = GetDichVuPM(coSoId, MaDichVu).FirstOrDefault();
            if(dichVu == null)
            {
                throw new ArgumentException("Gói cước không hợp lệ");
            }

            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // Each failure check below calls Rollback before throwing, and Commit runs only
                // after the debit, subscription, history and ledger writes.
                using (var transaction = conn.BeginTransaction())
                {
                    // This is read before the debit so it can be stored as the ledger's
                    // balance-before value. It does not decide whether funds suffice; the UPDATE's
                    // WHERE clause makes that check.
                    decimal soDuHienTai = LaySoDuTaiKhoan(daiLy.DaiLyId, LoaiVi);
                    string query = "";
                    // Both branches are the same statement against different balance columns. The
                    // row changes only if the agent row has IS_ACTIVE = 0 and TRANG_THAI = 1 and
                    // the column holds at least the fee, so the check and the debit happen in one
                    // statement.
                    if (LoaiVi == 2)
                    {
                        query = @"UPDATE TCDV_DAI_LY
                                                SET SO_DU_TAI_KHOAN_VTPAY  = SO_DU_TAI_KHOAN_VTPAY - :PhiDichVu,
                                                    NGAY_SUA           = sysdate,
                                                    NGUOI_SUA          = :UserId
                                                WHERE IS_ACTIVE      = 0 AND DAI_LY_ID = :DaiLyId
                                                AND TRANG_THAI       = 1
                                                AND SO_DU_TAI_KHOAN_VTPAY >= :PhiDichVu";
                    }
                    else
                    {
                        query = @"UPDATE TCDV_DAI_LY
                                                SET SO_DU_TAI_KHOAN  = SO_DU_TAI_KHOAN - :PhiDichVu,
                                                    NGAY_SUA           = sysdate,
                                                    NGUOI_SUA          = :UserId
                                                WHERE IS_ACTIVE      = 0 AND DAI_LY_ID = :DaiLyId
                                                AND TRANG_THAI       = 1
                                                AND SO_DU_TAI_KHOAN >= :PhiDichVu";
                    }

                    var parameters = new DynamicParameters();
                    // The total fee is unit price times quantity. For example, PHI_DICH_VU 50000
                    // with SoLuong 3 gives a debit of 150000.
                    parameters.Add("PhiDichVu", dichVu.PHI_DICH_VU * SoLuong);
                    parameters.Add("UserId", userId);
                    parameters.Add("DaiLyId", daiLy.DaiLyId);

                    int rowAffected = conn.Execute(query, parameters);

                    // Zero rows can mean a low balance, an inactive agent or a TRANG_THAI other
                    // than 1. All three cases report the same insufficient-funds message.
                    if (rowAffected == 0)
                    {
                        transaction.Rollback();
                        throw new ArgumentException("Tài khoản không đủ để thực hiện giao dịch này. Vui lòng nạp thêm tiền.");
                    }

                    // Finds the facility's active subscription under this agent. If there are
                    // several, only the first id returned is used.
                    var sqlCheck = @"
                            SELECT 
                            TCDV_THUE_BAO_PHAN_MEM_ID
                            FROM TCDV_THUE_BAO_PHAN_MEM
                            where IS_ACTIVE = 0 
                            and CO_SO_ID = :P_CO_SO_ID
                            and DAI_LY_ID = :P_DAI_LY_ID
                    ";
                    var parameters_checkExist = new DynamicParameters();
                    parameters_checkExist.Add("P_CO_SO_ID", coSoId);
                    parameters_checkExist.Add("P_DAI_LY_ID", daiLy.DaiLyId);

                    // FirstOrDefault on decimal yields 0 when no row exists, and the check below
                    // treats 0 as the signal to create a new subscription.
                    decimal id_thuebao = conn.Query<decimal>(sqlCheck, parameters_checkExist, buffered: true).FirstOrDefault();
                    // This expiry, computed in C#, is used only when a new subscription is
                    // inserted; the update branch computes expiry in SQL. Unit 1 adds days, 2 adds
                    // months and 3 adds years, each multiplied by SoLuong. Any other unit leaves
                    // the expiry at the current time, and THOI_GIAN_SU_DUNG.Value throws
                    // InvalidOperationException if the period is null.
                    DateTime HAN_SU_DUNG = DateTime.Now;
                    if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == 1)
                    {
                        HAN_SU_DUNG = HAN_SU_DUNG.AddDays(dichVu.THOI_GIAN_SU_DUNG.Value * SoLuong);
                    }
                    else if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == 2)
                    {
                        // AddMonths clamps to the end of a shorter month. For example, 31 January
                        // plus one month gives the last day of February.
                        HAN_SU_DUNG = HAN_SU_DUNG.AddMonths(dichVu.THOI_GIAN_SU_DUNG.Value * SoLuong);
                    }
                    else if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == 3)
                    {
                        HAN_SU_DUNG = HAN_SU_DUNG.AddYears(dichVu.THOI_GIAN_SU_DUNG.Value * SoLuong);
                    }
                    if (id_thuebao == 0)
                    {
                        // The new id is taken from the sequence first so the same value can be
                        // reused by the history and ledger rows below.
                        id_thuebao = conn.QueryFirst<decimal>(@"SELECT TCDV_THUE_BAO_PHAN_MEM_SEQ.nextval FROM DUAL");
                        var query_insert_thuebao = @"INSERT
                                                    INTO TCDV_THUE_BAO_PHAN_MEM
                                                      ( TCDV_THUE_BAO_PHAN_MEM_ID,
                                                        CO_SO_ID,
                                                        DAI_LY_ID,
                                                        NGAY_TAO,
                                                        NGUOI_TAO,
                                                        IS_ACTIVE,
                                                        TCDV_DICH_VU_PHAN_MEM_ID,
                                                        NGAY_BAT_DAU,
                                                        HAN_SU_DUNG
                                                      )
                                                      VALUES
                                                      ( :P_TCDV_THUE_BAO_PHAN_MEM_ID,
                                                        :P_CO_SO_ID,
                                                        :P_DAI_LY_ID,
                                                        sysdate,
                                                        :P_NGUOI_TAO,
                                                        0,
                                                        :P_TCDV_DICH_VU_PHAN_MEM_ID,
                                                        sysdate,
                                                        :P_HAN_SU_DUNG
                                                      )";
                        var parameters_insert_thuebao = new DynamicParameters();
                        parameters_insert_thuebao.Add("P_TCDV_THUE_BAO_PHAN_MEM_ID", id_thuebao);
                        parameters_insert_thuebao.Add("P_CO_SO_ID", coSoId);
                        parameters_insert_thuebao.Add("P_DAI_LY_ID", daiLy.DaiLyId);
                        parameters_insert_thuebao.Add("P_NGUOI_TAO", userId);
                        parameters_insert_thuebao.Add("P_TCDV_DICH_VU_PHAN_MEM_ID", dichVu.DICH_VU_ID);
                        parameters_insert_thuebao.Add("P_HAN_SU_DUNG", HAN_SU_DUNG);

                        rowAffected = conn.Execute(query_insert_thuebao, parameters_insert_thuebao);
                        if (rowAffected == 0)
                        {
                            transaction.Rollback();
                            throw new ArgumentException("Đăng ký thuê bao phần mềm không thành công");
                        }

                    }
                    else
                    {
                        // Reads the package currently attached to the subscription by joining to
                        // the package table. The existing package's LOAI_DICH_VU, not the new
                        // package's, decides whether the period restarts or extends. QueryFirst
                        // throws if the joined package row is not active, and the transaction is
                        // then left uncommitted.
                        var queryCheck_upgrade = @"SELECT pm.TCDV_DICH_VU_PHAN_MEM_ID AS DICH_VU_ID,
                                                        pm.LOAI_DICH_VU
                                                    FROM TCDV_THUE_BAO_PHAN_MEM tb
                                                    JOIN TCDV_DICH_VU_PHAN_MEM pm
                                                    ON tb.TCDV_DICH_VU_PHAN_MEM_ID = pm.TCDV_DICH_VU_PHAN_MEM_ID
                                                    WHERE tb.IS_ACTIVE = 0
                                                    AND pm.IS_ACTIVE = 0
                                                    AND tb.CO_SO_ID = :P_CO_SO_ID
                                                    AND tb.DAI_LY_ID = :P_DAI_LY_ID";
                        var tcdv = conn.QueryFirst<TcdvDichVu_PM_BO>(queryCheck_upgrade, new { P_CO_SO_ID = coSoId, P_DAI_LY_ID = daiLy.DaiLyId });
                        var queryHan = string.Empty;
                        // LOAI_DICH_VU 0 restarts the period from sysdate, while any other value
                        // adds to the existing HAN_SU_DUNG and keeps the remaining time. For
                        // example, period 1, unit 3 and SoLuong 2 become ADD_MONTHS(HAN_SU_DUNG,
                        // 24).
                        if (tcdv.LOAI_DICH_VU == 0)
                        {
                            if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == 1)
                            {
                                // In Oracle, adding a number to a date adds that many days.
                                queryHan = "HAN_SU_DUNG = sysdate + " + (dichVu.THOI_GIAN_SU_DUNG * SoLuong).ToString();
                            }
                            else if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == 2)
                            {
                                queryHan = "HAN_SU_DUNG = ADD_MONTHS(sysdate, " + (dichVu.THOI_GIAN_SU_DUNG * SoLuong).ToString() + ") ";
                            }
                            else if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == 3)
                            {
                                // Years are written as ADD_MONTHS with the count multiplied by 12.
                                // For example, period 1 with SoLuong 3 gives ADD_MONTHS(sysdate,
                                // 36).
                                queryHan = "HAN_SU_DUNG = ADD_MONTHS(sysdate, " + (dichVu.THOI_GIAN_SU_DUNG * SoLuong * 12).ToString() + ") ";
                            }
                        }
                        else
                        {
                            if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == 1)
                            {
                                queryHan = "HAN_SU_DUNG = HAN_SU_DUNG + " + (dichVu.THOI_GIAN_SU_DUNG * SoLuong).ToString();
                            }
                            else if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == 2)
                            {
                                queryHan = "HAN_SU_DUNG = ADD_MONTHS(HAN_SU_DUNG, " + (dichVu.THOI_GIAN_SU_DUNG * SoLuong).ToString() + ") ";
                            }
                            else if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == 3)
                            {
                                queryHan = "HAN_SU_DUNG = ADD_MONTHS(HAN_SU_DUNG, " + (dichVu.THOI_GIAN_SU_DUNG * SoLuong * 12).ToString() + ") ";
                            }
                        }
                        // The expiry fragment is spliced into the SET list as text, while the
                        // other values stay bind parameters. The same statement also switches the
                        // package id to the one just bought.
                        var query_update_pm = " Update TCDV_THUE_BAO_PHAN_MEM\r\n" +
                                                  "SET   TCDV_DICH_VU_PHAN_MEM_ID = :P_TCDV_DICH_VU_PHAN_MEM_ID, " + queryHan + " ,\r\n" +
                                                        "NGAY_SUA = sysdate,\r\n" +
                                                        "NGUOI_SUA = :P_NGUOI_SUA\r\n" +
                                                 "WHERE  \r\n" +
                                                        "TCDV_THUE_BAO_PHAN_MEM_ID   = :P_TCDV_THUE_BAO_PHAN_MEM_ID   \r\n" +
                                                        "AND IS_ACTIVE = 0      \r\n" +
                                                     "";
                        var parameters_update_pm = new DynamicParameters();
                        parameters_update_pm.Add("P_TCDV_DICH_VU_PHAN_MEM_ID", dichVu.DICH_VU_ID);
                        parameters_update_pm.Add("P_NGUOI_SUA", userId);
                        parameters_update_pm.Add("P_TCDV_THUE_BAO_PHAN_MEM_ID", id_thuebao);

                        rowAffected = conn.Execute(query_update_pm, parameters_update_pm);
                        if (rowAffected == 0)
                        {
                            transaction.Rollback();
                            throw new ArgumentException("Cập nhật thuê bao phần mềm không thành công");
                        }

                    }

                    // Each purchase adds one history row, whether the subscription was created or
                    // extended. Its id comes inline from the sequence, and the row links back to
                    // id_thuebao.
                    var query_insert_dang_ky_phan_mem = @"INSERT
                                                    INTO TCDV_DANG_KY_PHAN_MEM
                                                      ( TCDV_DANG_KY_PHAN_MEM_ID,
                                                        TCDV_THUE_BAO_PHAN_MEM_ID,
                                                        CO_SO_ID,
                                                        DAI_LY_ID,
                                                        TCDV_PHAN_MEM_DICH_VU_ID,
                                                        NGAY_BAT_DAU,
                                                        NGAY_TAO,
                                                        NGUOI_TAO,
                                                        IS_ACTIVE,
                                                        SO_LUONG, MA_CONG_TAC_VIEN
                                                      )
                                                      VALUES
                                                      ( TCDV_DANG_KY_PHAN_MEM_SEQ.nextval,
                                                        :P_TCDV_THUE_BAO_PHAN_MEM_ID,
                                                        :P_CO_SO_ID,
                                                        :P_DAI_LY_ID,
                                                        :P_TCDV_PHAN_MEM_DICH_VU_ID,
                                                        sysdate,
                                                        sysdate,
                                                        :P_NGUOI_TAO,
                                                        0,
                                                        :P_SO_LUONG, :MA_CONG_TAC_VIEN
                                                      )";
                    var parameters_insert_dang_ky = new DynamicParameters();
                    parameters_insert_dang_ky.Add("P_TCDV_THUE_BAO_PHAN_MEM_ID", id_thuebao);
                    parameters_insert_dang_ky.Add("P_CO_SO_ID", coSoId);
                    parameters_insert_dang_ky.Add("P_DAI_LY_ID", daiLy.DaiLyId);
                    parameters_insert_dang_ky.Add("P_TCDV_PHAN_MEM_DICH_VU_ID", dichVu.DICH_VU_ID);
                    parameters_insert_dang_ky.Add("P_NGUOI_TAO", userId);
                    parameters_insert_dang_ky.Add("P_SO_LUONG", SoLuong);
                    // The agent's MaCongTacVien is copied onto the history row.
                    parameters_insert_dang_ky.Add("MA_CONG_TAC_VIEN", daiLy.MaCongTacVien);


                    rowAffected = conn.Execute(query_insert_dang_ky_phan_mem, parameters_insert_dang_ky);
                    if (rowAffected == 0)
                    {
                        transaction.Rollback();
                        throw new ArgumentException("Đăng ký phần mềm không thành công");
                    }
                    // The ledger id is fetched through GetNextSEQValue rather than taken inline
                    // with nextval.
                    var id_biendong_sodu = GetNextSEQValue("TCDV_BIEN_DONG_SO_DU_SEQ");
                    // This text stops after the balance-before value; the balance-after subquery
                    // and the remaining values are appended below, depending on the wallet.
                    // SO_TIEN stores the fee as a negative number.
                    var query_insert_so = @"INSERT
                                    INTO TCDV_BIEN_DONG_SO_DU
                                      (
                                        TCDV_BIEN_DONG_SO_DU_ID,
                                        THOI_GIAN_GIAO_DICH,
                                        SO_TIEN,
                                        SO_DU_TRUOC_GIAO_DICH,
                                        SO_DU_SAU_GIAO_DICH,
                                        META_DATA,
                                        NGAY_TAO,
                                        NGUOI_TAO,
                                        LOAI_GIAO_DICH,
                                        DAI_LY_ID,
                                        LOAI_VI
                                      )
                                      VALUES
                                      (
                                        :P_TCDV_BIEN_DONG_SO_DU_ID,
                                        Sysdate,
                                        0 - (:P_PHI_DICH_VU),
                                        :P_SO_DU_TRUOC_GIAO_DICH,";
                    // The metadata records the subscription, package, facility and agent ids in
                    // the form
                    // [{TCDV_THUE_BAO_PHAN_MEM_ID:5,DICH_VU_ID:7,CO_SO_ID:10,DAI_LY_ID:3}].
                    var goi_cuoi = string.Format("TCDV_THUE_BAO_PHAN_MEM_ID:{0},DICH_VU_ID:{1},CO_SO_ID:{2},DAI_LY_ID:{3}", id_thuebao.ToString(), dichVu.DICH_VU_ID.ToString(), coSoId.ToString(), daiLy.DaiLyId.ToString());
                    goi_cuoi = "[{" + goi_cuoi + "}]";
                    // The subquery reads the same column that was debited, which already holds the
                    // reduced amount, so it becomes the balance-after value. For example, a
                    // balance-before of 500000 and a fee of 150000 give a balance-after of 350000.
                    if (LoaiVi == 2)
                    {
                        query_insert_so += "  (select SO_DU_TAI_KHOAN_VTPAY from TCDV_DAI_LY where DAI_LY_ID = :P_DAILYID), ";
                    }
                    else
                    {
                        query_insert_so += "  (select SO_DU_TAI_KHOAN from TCDV_DAI_LY where DAI_LY_ID = :P_DAILYID), ";
                    }
                    // LOAI_GIAO_DICH is written as the constant 2, and LOAI_VI stores the wallet
                    // selector as passed in, null included.
                    query_insert_so += " :P_META_DATA,\r\n" +
                                        "Sysdate,\r\n" +
                                        ":P_NGUOI_TAO,\r\n" +
                                        "2,\r\n" +
                                        ":P_DAI_LY_ID,\r\n" +
                                        ":P_LOAI_VI\r\n" +
                                      ") ";
                    var parameters_insert_so = new DynamicParameters();
                    parameters_insert_so.Add("P_TCDV_BIEN_DONG_SO_DU_ID", id_biendong_sodu);
                    parameters_insert_so.Add("P_PHI_DICH_VU", dichVu.PHI_DICH_VU * SoLuong);
                    parameters_insert_so.Add("P_SO_DU_TRUOC_GIAO_DICH", soDuHienTai);
                    parameters_insert_so.Add("P_DAILYID", daiLy.DaiLyId);
                    parameters_insert_so.Add("P_META_DATA", goi_cuoi);
                    parameters_insert_so.Add("P_NGUOI_TAO", userId);
                    parameters_insert_so.Add("P_DAI_LY_ID", daiLy.DaiLyId);
                    parameters_insert_so.Add("P_LOAI_VI", LoaiVi);
                    conn.Execute(query_insert_so, parameters_insert_so);

                    // Commit makes the debit, subscription, history and ledger rows take effect
                    // together. Any exception from the reads below arrives after the purchase is
                    // already recorded.
                    transaction.Commit();
                    var query_get_so_du = "";
                    // Reads the balance of the same wallet column for the ref argument. Unlike the
                    // ledger subquery, this read also requires IS_ACTIVE = 0, and QueryFirst
                    // throws if no such row exists.
                    if (LoaiVi == 2)
                    {
                        query_get_so_du = " SELECT SO_DU_TAI_KHOAN_VTPAY \r\n" +
                                                "FROM TCDV_DAI_LY\r\n" +
                                                "WHERE IS_ACTIVE  = 0\r\n" +
                                                "AND DAI_LY_ID = :DaiLyId\r\n" +
                                               "";
                    }
                    else
                    {
                        query_get_so_du = " SELECT SO_DU_TAI_KHOAN \r\n" +
                                                "FROM TCDV_DAI_LY\r\n" +
                                                "WHERE IS_ACTIVE  = 0\r\n" +
                                                "AND DAI_LY_ID = :DaiLyId\r\n" +
                                               "";
                    }
                    var parameters_getsodu = new DynamicParameters();
                    parameters_getsodu.Add("DaiLyId", daiLy.DaiLyId);
                    SO_DU_TK = conn.QueryFirst<decimal>(query_get_so_du, parameters_getsodu);
                    // Oracle formats the expiry as a two-digit day, a two-digit month and a
                    // four-digit year separated by slashes. It is read back from the row because
                    // the update branch computes the expiry in SQL.
                    string query_get_ngayhethan = " SELECT TO_CHAR(HAN_SU_DUNG, 'dd/MM/yyyy') as  NGAY_HET_HAN\r\n" +
                                                "FROM TCDV_THUE_BAO_PHAN_MEM\r\n" +
                                                "WHERE IS_ACTIVE  = 0\r\n" +
                                                "AND TCDV_THUE_BAO_PHAN_MEM_ID   = :P_TCDV_THUE_BAO_PHAN_MEM_ID  \r\n" +
                                               "";
                    var parameters_ngayhethan = new DynamicParameters();
                    parameters_ngayhethan.Add("P_TCDV_THUE_BAO_PHAN_MEM_ID", id_thuebao);
                    ngay_het_han = conn.QueryFirst<string>(query_get_ngayhethan, parameters_ngayhethan);
                }
                conn.Close();
            }
            // This is reached only when every step has succeeded; each failure path throws before
            // it.
            return ngay_het_han;
        }
    }
}
