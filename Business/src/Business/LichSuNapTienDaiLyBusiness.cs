/*
 * Manages agents' top-up history records: it counts successful top-ups for an agent, reads one
 * record, and transfers a record's amount from one agent to another. The transfer runs on its own
 * Oracle connection under one ReadCommitted transaction. It reads both balances, reassigns the
 * history row, debits the sender, credits the receiver and writes one balance-change row for each
 * side, committing only if every step succeeds. Failures come back as a message string rather than
 * an exception, and an empty string means success.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.DichVuVAS;
using Dapper;
using DAL;
using DAL.Repository;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Configuration;
using System.Data;
using System.Linq;

namespace Business.Business
{
    public class LichSuNapTienDaiLyBusiness : GenericBussiness<LICH_SU_NAP_TIEN_DAI_LY>
    {
        /// <summary>
        /// The base receives null, and the repository is then built from the context argument,
        /// which defaults to null.
        /// </summary>
        public LichSuNapTienDaiLyBusiness(Entities context = null) : base(null)
        {
            repository = new GenericRepository<LICH_SU_NAP_TIEN_DAI_LY>(context);
        }
        /// <summary>
        /// Counts the agent's history rows whose CODE is '00'. FirstOrDefault yields 0 if the query
        /// returns no rows.
        /// </summary>
        public int KiemTraLichSuNapTienDaiLy(decimal daiLyId)
        {
            string query = @"SELECT COUNT(*) FROM LICH_SU_NAP_TIEN_DAI_LY WHERE DAI_LY_ID = :daiLyId  AND CODE = '00'";
            var parameters = new DynamicParameters();
            parameters.Add("daiLyId", daiLyId);
            return this.Query<int>(query, parameters, null, true, null, CommandType.Text).FirstOrDefault();

        }
        /// <summary>
        /// Columns map by name through SELECT *, and the result is the default of LichSuNapTienBO
        /// when the id matches no row.
        /// </summary>
        public LichSuNapTienBO GetById(decimal lichSuNapTienDaiLyId)
        {
            string query = "SELECT * FROM LICH_SU_NAP_TIEN_DAI_LY WHERE LICH_SU_NAP_TIEN_DAI_LY_ID = :lichSuNapTienDaiLyId";
            var parameters = new DynamicParameters();
            parameters.Add("lichSuNapTienDaiLyId", lichSuNapTienDaiLyId);
            return this.Query<LichSuNapTienBO>(query, parameters, null, true, null, CommandType.Text).FirstOrDefault();

        }
        public string ChuyenTienNap(decimal lichSuNapTienId, decimal daiLyChuyen, decimal daiLyNhan, decimal? soTien, UserInfoBO userInfo)
        {
            // Multiplier that turns the transferred amount negative on the sender's balance-change
            // row.
            int revertNumber = -1;
            // A dedicated OracleConnection is opened from the DapperContext connection string so
            // that every command below shares one explicit transaction.
            using (OracleConnection conn = new OracleConnection(ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString))
            {
                conn.Open();
                var command = conn.CreateCommand();
                var oraTransaction = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                command.Transaction = oraTransaction;
                try
                {
                    // Both balances are read before any update so the balance-change rows can
                    // record each agent's balance as it stood before the transfer. ExecuteScalar
                    // gives null when the agent id has no row.
                    command.CommandText = "select SO_DU_TAI_KHOAN from DAI_LY where DAI_LY_ID = :daiLyId";
                    command.Parameters.Clear();
                    command.Parameters.Add(new OracleParameter("daiLyId", daiLyChuyen));
                    object oldAmountFrom = command.ExecuteScalar();

                    command.CommandText = "select SO_DU_TAI_KHOAN from DAI_LY where DAI_LY_ID = :daiLyId";
                    command.Parameters.Clear();
                    command.Parameters.Add(new OracleParameter("daiLyId", daiLyNhan));
                    object oldAmountTo = command.ExecuteScalar();

                    #region Thông tin chuyển
                    // Moves the history row itself to the receiving agent, records the sender, and
                    // marks the row with transaction type 2, the same type written on both
                    // balance-change rows.
                    command.CommandText = @"UPDATE LICH_SU_NAP_TIEN_DAI_LY
                                                        SET NGAY_CHUYEN = SYSDATE, DAI_LY_CHUYEN = :daiLyChuyen, LOAI_GIAO_DICH = 2, DAI_LY_ID = :daiLyNhan
                                                        WHERE  LICH_SU_NAP_TIEN_DAI_LY_ID       = :lichSuNapTienId";

                    // Parameters are added in placeholder order throughout, because OracleCommand
                    // binds by position unless BindByName is set. That is also why each
                    // placeholder below gets its own parameter even when two carry the same agent
                    // id.
                    command.Parameters.Clear();
                    command.Parameters.Add(new OracleParameter("daiLyChuyen", daiLyChuyen));
                    command.Parameters.Add(new OracleParameter("daiLyNhan", daiLyNhan));
                    command.Parameters.Add(new OracleParameter("lichSuNapTienId", lichSuNapTienId));
                    command.ExecuteNonQuery();
                    #endregion

                    // The balance check below goes through DaiLyBusiness and a new Entities
                    // context rather than the open command.
                    DaiLyBusiness daiLyBus = new DaiLyBusiness(new Entities());

                    #region Số dư đại lý chuyển phát
                    var daiLyChuyenModel = daiLyBus.GetDaiLyByID(daiLyChuyen);
                    // Exits early when the sender's balance is below the amount. With a balance of
                    // 500 and soTien 700, the history-row update is rolled back and the shortage
                    // message is returned. A missing sender or a null soTien passes this check,
                    // which leaves the conditional UPDATE below as the guard.
                    if (daiLyChuyenModel != null && daiLyChuyenModel.SO_DU_TAI_KHOAN < soTien)
                    {
                        oraTransaction.Rollback();
                        conn.Close();
                        return "Số dư của đại lý không đủ để thực hiện giao dịch này";
                    }
                    // Only agents with IS_ACTIVE = 0 and enough balance are changed. When no row
                    // is changed the whole transfer is rolled back.
                    command.CommandText = @"UPDATE DAI_LY
                                                        SET SO_DU_TAI_KHOAN = SO_DU_TAI_KHOAN - :amount
                                                        WHERE IS_ACTIVE     = 0
                                                        AND DAI_LY_ID       = :daiLyId
                                                        AND SO_DU_TAI_KHOAN >= :minAmount";

                    command.Parameters.Clear();
                    command.Parameters.Add(new OracleParameter("amount", soTien));
                    command.Parameters.Add(new OracleParameter("daiLyId", daiLyChuyen));
                    command.Parameters.Add(new OracleParameter("minAmount", soTien));
                    // The thrown exception is caught below, so a zero row count ends in a rollback
                    // and the generic error message. With a balance of 500 and an amount of 300,
                    // one row changes and the balance becomes 200.
                    if (command.ExecuteNonQuery() == 0) throw new InvalidOperationException();
                    #endregion

                    #region Số dư đại lý nhận chuyển
                    // The receiver must also have IS_ACTIVE = 0, but no balance floor applies to a
                    // credit.
                    command.CommandText = @"UPDATE DAI_LY
                                                        SET SO_DU_TAI_KHOAN = SO_DU_TAI_KHOAN + :amount
                                                        WHERE IS_ACTIVE     = 0
                                                        AND DAI_LY_ID       = :daiLyId";

                    command.Parameters.Clear();
                    command.Parameters.Add(new OracleParameter("amount", soTien));
                    command.Parameters.Add(new OracleParameter("daiLyId", daiLyNhan));
                    if (command.ExecuteNonQuery() == 0) throw new InvalidOperationException();
                    #endregion
                    #region Thêm biến động số dư
                    // Each balance-change row takes a fresh id from the TCMR_BIEN_DONG_SO_DU_SEQ
                    // sequence through the base class.
                    var biendongsodu = GetNextSEQValue("TCMR_BIEN_DONG_SO_DU_SEQ");
                    // SO_DU_SAU_GIAO_DICH is read by a subquery inside the same transaction, so it
                    // already reflects the debit or credit made above.
                    command.CommandText = @"INSERT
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
                                        2,
                                        :P_DAI_LY_ID
                                      ) ";
                    // For lichSuNapTienId 15 the metadata becomes [{lichSuNapTienId:15}], which
                    // links both balance-change rows to the history record.
                    var metadata = string.Format(@"lichSuNapTienId:{0}", lichSuNapTienId.ToString());
                    metadata = "[{" + metadata + "}]";

                    command.Parameters.Clear();
                    command.Parameters.Add(new OracleParameter("P_TCMR_BIEN_DONG_SO_DU_ID", biendongsodu));
                    // On the sender row, a balance of 500 and soTien 300 give SO_TIEN -300, a
                    // before balance of 500 and an after balance of 200.
                    command.Parameters.Add(new OracleParameter("P_SO_TIEN", soTien * revertNumber));
                    command.Parameters.Add(new OracleParameter("P_SO_DU_TRUOC_GIAO_DICH", oldAmountFrom));
                    command.Parameters.Add(new OracleParameter("P_DAILYID", daiLyChuyen));
                    command.Parameters.Add(new OracleParameter("P_META_DATA", metadata));
                    // A null userInfo throws here, and like any other exception that ends in the
                    // rollback path below.
                    command.Parameters.Add(new OracleParameter("P_NGUOI_TAO", userInfo.UserID));
                    command.Parameters.Add(new OracleParameter("P_DAI_LY_ID", daiLyChuyen));
                    command.ExecuteNonQuery();

                    biendongsodu = GetNextSEQValue("TCMR_BIEN_DONG_SO_DU_SEQ");
                    command.CommandText = @"INSERT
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
                                        2,
                                        :P_DAI_LY_ID
                                      ) ";

                    metadata = string.Format(@"lichSuNapTienId:{0}", lichSuNapTienId.ToString());
                    metadata = "[{" + metadata + "}]";

                    command.Parameters.Clear();
                    command.Parameters.Add(new OracleParameter("P_TCMR_BIEN_DONG_SO_DU_ID", biendongsodu));
                    // The receiver row records the positive amount: with a balance of 100 and
                    // soTien 300 it shows 100 before and 400 after.
                    command.Parameters.Add(new OracleParameter("P_SO_TIEN", soTien));
                    command.Parameters.Add(new OracleParameter("P_SO_DU_TRUOC_GIAO_DICH", oldAmountTo));
                    command.Parameters.Add(new OracleParameter("P_DAILYID", daiLyNhan));
                    command.Parameters.Add(new OracleParameter("P_META_DATA", metadata));
                    command.Parameters.Add(new OracleParameter("P_NGUOI_TAO", userInfo.UserID));
                    command.Parameters.Add(new OracleParameter("P_DAI_LY_ID", daiLyNhan));
                    command.ExecuteNonQuery();
                    #endregion

                    // Commit happens only after every statement above has succeeded, and the empty
                    // string tells the caller the transfer went through.
                    oraTransaction.Commit();
                    conn.Close();
                    return string.Empty;
                }
                catch (Exception)
                {
                    // Any exception, including the zero-row checks above and failures in
                    // DaiLyBusiness or the sequence reads, undoes every change in the transaction
                    // and is reported only as a generic message.
                    oraTransaction.Rollback();
                    conn.Close();
                    return "Có lỗi xảy ra trong quá trình chuyển tiền";
                }
            }

        }

    }


}
