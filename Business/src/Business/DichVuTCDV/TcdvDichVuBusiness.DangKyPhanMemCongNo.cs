/*
 * Registers or renews a software subscription for a facility that acts as an agent, and reports
 * the charge to an external revenue service. DangKyPhanMemCongNo first resolves the agent and the
 * requested package, then opens one connection and transaction. Inside it, it either inserts a new
 * subscription or moves the expiry of the existing one, adds a registration row, and reads the
 * stored expiry back. It then sends a revenue record and logs the service response. It commits
 * only when the response code is "0" and returns a message carrying either the expiry date or the
 * service's error description.
 */
using System;
using System.Linq;

using Dapper;

using log4net;
using System.Data;
using System.Data.Common;
using Newtonsoft.Json;
using Business.CommonBusiness.DichVuTCDV;

namespace Business.Business.DichVuTCDV
{
    public partial class TcdvDichVuBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Dăng ký phần mềm thu cước
        /// </summary>
        public string DangKyPhanMemCongNo(string userName, decimal userId, decimal coSoId, string MaDichVu, int SoLuong, int? LoaiVi,TCDV_DAILY_BO daiLyBO)
        {
            // Holds the expiry date formatted as dd/MM/yyyy once it is read back, and is later
            // replaced or prefixed with the final success or failure message.
            string result = "";
            // The facility must already be registered as an agent; its DaiLyId and MaCongTacVien
            // are reused in every query and insert below.
            TcdvDaiLyBO daiLyId = GetDaiLyByCoSoId(coSoId);
            if (daiLyId == null)
            {
                throw new ArgumentException("Cơ sở chưa được đăng ký làm đại lý");
            }

            // Only the first package matching the facility and service code is used; an empty
            // result rejects the request before any connection is opened.
            var dichVu = GetDichVuPM(coSoId, MaDichVu, null).FirstOrDefault();
            if (dichVu == null)
            {
                throw new ArgumentException("Gói cước không hợp lệ");
            }

            using (IDbConnection connection = GetDbConnection())
            {
                // The connection is opened explicitly so the transaction can be started on it; the
                // transaction is what the later Commit and Rollback act on.
                connection.Open();
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    //Kiểm tra thuê bao đã được tạo trước đó hay chưa
                    string strCheckLogQuery = @"
                            SELECT 
                            TCDV_THUE_BAO_PHAN_MEM_ID
                            FROM TCDV_THUE_BAO_PHAN_MEM
                            where IS_ACTIVE = 0 
                            and CO_SO_ID = :P_CO_SO_ID
                            and DAI_LY_ID = :P_DAI_LY_ID
                    ";
                    // The lookup uses the facility and agent pair, so each pair is expected to
                    // have at most one subscription flagged IS_ACTIVE = 0. That is the same flag
                    // every query in this method filters on.
                    DynamicParameters p = new DynamicParameters();
                    p.Add("P_CO_SO_ID", coSoId);
                    p.Add("P_DAI_LY_ID", daiLyId.DaiLyId);

                    // Dapper's FirstOrDefault yields 0 for a decimal when no row matches, so 0 is
                    // taken below as meaning no subscription exists yet.
                    decimal thueBaoId = connection.Query<decimal>(strCheckLogQuery, p, commandType: CommandType.Text).FirstOrDefault();
                    // The expiry for a brand-new subscription is computed here from the current
                    // time; the renewal path instead lets the database compute it with sysdate or
                    // the stored HAN_SU_DUNG. If the unit matches none of the three, hanSuDung
                    // stays at the current time.
                    DateTime hanSuDung = DateTime.Now;
                    //Tính ha sử dụng
                    if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == TcdvDictionary.DON_VI_TINH_THOI_GIAN_SU_DUNG.NGAY)
                    {
                        // Duration per unit times quantity, e.g. THOI_GIAN_SU_DUNG 30 days and
                        // SoLuong 2 gives now plus 60 days.
                        hanSuDung = hanSuDung.AddDays(dichVu.THOI_GIAN_SU_DUNG.Value * SoLuong);
                    }
                    else if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == TcdvDictionary.DON_VI_TINH_THOI_GIAN_SU_DUNG.THANG)
                    {
                        // E.g. a 3-month package bought twice gives now plus 6 months; AddMonths
                        // clamps to the last valid day of the target month.
                        hanSuDung = hanSuDung.AddMonths(dichVu.THOI_GIAN_SU_DUNG.Value * SoLuong);
                    }
                    else if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == TcdvDictionary.DON_VI_TINH_THOI_GIAN_SU_DUNG.NAM)
                    {
                        // E.g. a 1-year package with SoLuong 3 gives now plus 3 years.
                        hanSuDung = hanSuDung.AddYears(dichVu.THOI_GIAN_SU_DUNG.Value * SoLuong);
                    }

                    if (thueBaoId == 0)
                    {
                        // A new key is drawn from the sequence only on the insert path; on renewal
                        // the existing id from the lookup is kept.
                        thueBaoId = connection.QueryFirst<decimal>("SELECT TCDV_THUE_BAO_PHAN_MEM_SEQ.nextval FROM DUAL");
                        //Tạo mới thuê bao phần mềm
                        string strInsertLogQuery = @"INSERT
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
                        // A fresh parameter set is built for each statement, since the parameter
                        // names differ between queries.
                        p = new DynamicParameters();
                        p.Add("P_TCDV_THUE_BAO_PHAN_MEM_ID", thueBaoId);
                        p.Add("P_CO_SO_ID", coSoId);
                        p.Add("P_DAI_LY_ID", daiLyId.DaiLyId);
                        p.Add("P_NGUOI_TAO", userId);
                        p.Add("P_TCDV_DICH_VU_PHAN_MEM_ID", dichVu.DICH_VU_ID);
                        p.Add("P_HAN_SU_DUNG", hanSuDung);

                        // Execute returns the affected row count; zero rows rolls back and throws,
                        // which leaves the method before any registration or revenue call.
                        if (connection.Execute(strInsertLogQuery, p) == 0)
                        {
                            transaction.Rollback();
                            throw new ArgumentException("Đăng ký thuê bao phần mềm không thành công");
                        }
                    }
                    else
                    {
                        // Lấy loại dịch vụ của thuê bao để cập nhật hạn sử dụng
                        string strCheckDichVu = @"SELECT pm.TCDV_DICH_VU_PHAN_MEM_ID AS DICH_VU_ID,
                                                        pm.LOAI_DICH_VU
                                                    FROM TCDV_THUE_BAO_PHAN_MEM tb
                                                    JOIN TCDV_DICH_VU_PHAN_MEM pm
                                                    ON tb.TCDV_DICH_VU_PHAN_MEM_ID = pm.TCDV_DICH_VU_PHAN_MEM_ID
                                                    WHERE tb.IS_ACTIVE = 0
                                                    AND pm.IS_ACTIVE = 0
                                                    AND tb.CO_SO_ID = :P_CO_SO_ID
                                                    AND tb.DAI_LY_ID = :P_DAI_LY_ID";

                        // QueryFirst throws when nothing matches. The join also requires the
                        // current package row to carry IS_ACTIVE = 0, so a subscription found
                        // above can still fail here.
                        var thuebao = connection.QueryFirst<TcdvDichVu_PM_BO>(strCheckDichVu, new { P_CO_SO_ID = coSoId, P_DAI_LY_ID = daiLyId.DaiLyId });


                        // Holds the SET fragment for HAN_SU_DUNG, built from the package duration
                        // and spliced into the update text.
                        string strCommand = string.Empty;

                        // The existing subscription's current package type decides the base date.
                        // Type 0 restarts the expiry from sysdate, while any other type extends
                        // the stored HAN_SU_DUNG. E.g. 30 days with SoLuong 1 gives "HAN_SU_DUNG =
                        // sysdate + 30" versus "HAN_SU_DUNG = HAN_SU_DUNG + 30".
                        if (thuebao.LOAI_DICH_VU == 0)
                        {
                            if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == TcdvDictionary.DON_VI_TINH_THOI_GIAN_SU_DUNG.NGAY)
                            {
                                // Oracle date plus a number adds that many days.
                                strCommand = "HAN_SU_DUNG = sysdate + " + dichVu.THOI_GIAN_SU_DUNG * SoLuong;
                            }
                            else if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == TcdvDictionary.DON_VI_TINH_THOI_GIAN_SU_DUNG.THANG)
                            {
                                strCommand = "HAN_SU_DUNG = ADD_MONTHS(sysdate, " + dichVu.THOI_GIAN_SU_DUNG * SoLuong + ") ";
                            }
                            else if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == TcdvDictionary.DON_VI_TINH_THOI_GIAN_SU_DUNG.NAM)
                            {
                                // Years are expressed as months for ADD_MONTHS, e.g. 1 year with
                                // SoLuong 2 gives ADD_MONTHS(sysdate, 24).
                                strCommand = "HAN_SU_DUNG = ADD_MONTHS(sysdate, " + dichVu.THOI_GIAN_SU_DUNG * SoLuong * 12 + ") ";
                            }
                        }
                        else
                        {
                            if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == TcdvDictionary.DON_VI_TINH_THOI_GIAN_SU_DUNG.NGAY)
                            {
                                // Extends from the current stored expiry rather than from now, so
                                // remaining time is kept.
                                strCommand = "HAN_SU_DUNG = HAN_SU_DUNG + " + dichVu.THOI_GIAN_SU_DUNG * SoLuong;
                            }
                            else if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == TcdvDictionary.DON_VI_TINH_THOI_GIAN_SU_DUNG.THANG)
                            {
                                strCommand = "HAN_SU_DUNG = ADD_MONTHS(HAN_SU_DUNG, " + dichVu.THOI_GIAN_SU_DUNG * SoLuong + ") ";
                            }
                            else if (dichVu.DON_VI_THOI_GIAN_SU_DUNG == TcdvDictionary.DON_VI_TINH_THOI_GIAN_SU_DUNG.NAM)
                            {
                                // Same years-to-months conversion as the sysdate branch, e.g. 2
                                // years with SoLuong 1 gives ADD_MONTHS(HAN_SU_DUNG, 24).
                                strCommand = "HAN_SU_DUNG = ADD_MONTHS(HAN_SU_DUNG, " + dichVu.THOI_GIAN_SU_DUNG * SoLuong * 12 + ") ";
                            }
                        }
                        // Besides the expiry, the update switches the subscription to the newly
                        // chosen package and stamps the modifier.
                        string strUpdateLogQuery = @" Update TCDV_THUE_BAO_PHAN_MEM
                                                  SET   TCDV_DICH_VU_PHAN_MEM_ID = :P_TCDV_DICH_VU_PHAN_MEM_ID, " + strCommand + @" ,
                                                        NGAY_SUA = sysdate,
                                                        NGUOI_SUA = :P_NGUOI_SUA
                                                 WHERE  
                                                        TCDV_THUE_BAO_PHAN_MEM_ID   = :P_TCDV_THUE_BAO_PHAN_MEM_ID   
                                                        AND IS_ACTIVE = 0      
                                                     ";
                        p = new DynamicParameters();
                        p.Add("P_TCDV_DICH_VU_PHAN_MEM_ID", dichVu.DICH_VU_ID);
                        p.Add("P_NGUOI_SUA", userId);
                        p.Add("P_TCDV_THUE_BAO_PHAN_MEM_ID", thueBaoId);
                        // Zero affected rows rolls back and throws, so no registration row or
                        // revenue call follows a failed update.
                        if (connection.Execute(strUpdateLogQuery, p) == 0)
                        {
                            transaction.Rollback();
                            throw new ArgumentException("Cập nhật thuê bao phần mềm không thành công");
                        }
                    }
                    // This id becomes both the registration key and, below, the transCode sent to
                    // the revenue service. That links the registration row, the service call and
                    // its log row.
                    decimal logSeqValue = GetNextSEQValue("TCDV_DANG_KY_PHAN_MEM_SEQ");
                    //Tạo mới đăng ký phần mềm
                    string strQuery = @"INSERT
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
                                                      ( :TCDV_DANG_KY_PHAN_MEM_ID,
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
                    // Records the quantity and the agent's collaborator code alongside the
                    // subscription id, so every purchase keeps its own row even when the
                    // subscription row is only updated.
                    p = new DynamicParameters();
                    p.Add("TCDV_DANG_KY_PHAN_MEM_ID", logSeqValue);
                    p.Add("P_TCDV_THUE_BAO_PHAN_MEM_ID", thueBaoId);
                    p.Add("P_CO_SO_ID", coSoId);
                    p.Add("P_DAI_LY_ID", daiLyId.DaiLyId);
                    p.Add("P_TCDV_PHAN_MEM_DICH_VU_ID", dichVu.DICH_VU_ID);
                    p.Add("P_NGUOI_TAO", userId);
                    p.Add("P_SO_LUONG", SoLuong);
                    p.Add("MA_CONG_TAC_VIEN", daiLyId.MaCongTacVien);

                    // Same rule as the earlier writes: zero rows inserted rolls back and throws.
                    if (connection.Execute(strQuery, p) == 0)
                    {
                        transaction.Rollback();
                        throw new ArgumentException("Đăng ký phần mềm không thành công");
                    }

                    // Reads the expiry back after the insert or update, so the date reported is
                    // whatever the database stored, including the sysdate-based renewal
                    // arithmetic.
                    string strCheckLogQuery2 = @" SELECT TO_CHAR(HAN_SU_DUNG, 'dd/MM/yyyy') as  NGAY_HET_HAN
                                                FROM TCDV_THUE_BAO_PHAN_MEM
                                                WHERE IS_ACTIVE  = 0
                                                AND TCDV_THUE_BAO_PHAN_MEM_ID   = :P_TCDV_THUE_BAO_PHAN_MEM_ID  
                                               ";
                    p = new DynamicParameters();
                    p.Add("P_TCDV_THUE_BAO_PHAN_MEM_ID", thueBaoId);
                    result = connection.QueryFirst<string>(strCheckLogQuery2, p, commandType: CommandType.Text);

                    // doReceiveRevenueCongNo
                    string strGetCustomerInfo = " SELECT b.TENCOSO as custName, b.TENCOSO as companyName, b.DIACHI address, a.SO_DIEN_THOAI telNumber, a.MA_CONG_TAC_VIEN revenueObjectCode FROM TCDV_DAI_LY a\r\n                                    join COSOTIEMCHUNG b on a.CO_SO_ID = b.COSO_ID WHERE DAI_LY_ID = :DAI_LY_ID ";
                    p = new DynamicParameters();
                    p.Add("DAI_LY_ID", daiLyId.DaiLyId);
                    RevenueInforDTOCongNo model = connection.QueryFirstOrDefault<RevenueInforDTOCongNo>(strGetCustomerInfo, p, commandType: CommandType.Text);
                    // The registration sequence value is sent as the transaction code, and
                    // payMethodType is sent as the fixed string "0".
                    model.transCode = logSeqValue.ToString();
                    model.payMethodType = "0";
                    // The charged amount is the package fee times the quantity, e.g. fee 100000
                    // with SoLuong 3 is sent as "300000".
                    var maS = dichVu.PHI_DICH_VU * SoLuong;
                    model.amount = maS.ToString();
                    model.createUserCode = userName;

                    // The external revenue call happens while the transaction is still open, so
                    // its answer decides whether the subscription and registration changes are
                    // kept.
                    var response = callServiceDoReceiveRevenueGeneralOnBCCSCongNo(model);
                    string strLogDbBCCS = @"INSERT INTO TCDV_LS_DB_BCCS_CONGNO_DV
                                                            (CREATEUSERCODE,CUSTNAME,COMPANYNAME,ADDRESS,TIN,TELNUMBER,TRANSCODE,PAYMETHOD,EMAIL,PAYMETHODTYPE,STOCKMODELCODE,AMOUNT,SALETRANSDATE,REVENUEOBJECTCODE,TRANSTYPE,SALETRANSTYPE,RETURN,RESPONSECODE,TRANSACTIONID,DESCRIPTION)
                                                            VALUES
                                                            (:CREATEUSERCODE,:CUSTNAME,:COMPANYNAME,:ADDRESS,:TIN,:TELNUMBER,:TRANSCODE,:PAYMETHOD,:EMAIL,:PAYMETHODTYPE,:STOCKMODELCODE,:AMOUNT,:SALETRANSDATE,:REVENUEOBJECTCODE,:TRANSTYPE,:SALETRANSTYPE,:RETURN,:RESPONSECODE,:TRANSACTIONID,:DESCRIPTION)
                                                        ";
                    // The full service response is logged for both outcomes, with each response
                    // field mapped to a column of the log table.
                    connection.ExecuteAsync(strLogDbBCCS, new { createUserCode = response.createUserCode, custName = response.custName, companyName = response.companyName, address = response.address, tin = response.tin, telNumber = response.telNumber, transCode = response.transCode, payMethod = response.payMethod, email = response.email, payMethodType = response.payMethodType, stockModelCode = response.stockModelCode, amount = response.amount, saleTransDate = response.saleTransDate, revenueObjectCode = response.revenueObjectCode, transType = response.transType, saleTransType = response.saleTransType, _return = response._return, responseCode = response.responseCode, transactionId = response.transactionId, description = response.description }, commandType: CommandType.Text);
                    
                    //kiểm tra kết quả trả về
                    if (response.responseCode == "0") { 
                        // Response code "0" is the only outcome that commits the insert or update
                        // and the registration row; the message then gets the expiry date read
                        // earlier.
                        transaction.Commit();
                        result = "Đăng ký dịch vụ phần mềm thành công. Ngày hết hạn " + result;
                    } 
                    else
                    {
                        // Any other code discards the subscription and registration changes, and
                        // the message carries the service's description. The trial-package call
                        // after this block runs in both cases. It receives this result text and
                        // the agent's login name, with TenTaiKhoan used when TEN_DANG_NHAP is
                        // null.
                        transaction.Rollback();
                        result = "Đăng ký dịch vụ phần mềm thất bại. " + response.description;
                    }
                }
                //Đăng ký gói cước trải nghiệm
                DangKyGoiCuocTraiNghiemAPI(result,dichVu,daiLyBO.TEN_DANG_NHAP != null ? daiLyBO.TEN_DANG_NHAP.ToString() : daiLyBO.TenTaiKhoan, SoLuong);

                connection.Close();
            }
            // Returns only the success or failure text; the validation and write failures above
            // surface as ArgumentException instead.
            return result;
        }

    }
}
