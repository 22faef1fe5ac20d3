/*
 * Registers a subscriber for an automatic vaccination reminder service and later confirms their
 * payment, working on the Oracle tables DOI_TUONG_NHAC_LICH_VAS and DICH_VU_DANG_KY_NHAC_LICH_VAS.
 * DangKyDichVuVAS writes the subject row and its service registration inside one transaction, then
 * derives reminder dates from the service's detail rows and hands one grouped reminder per due
 * date to LichNhanTinOrcBusiness. The caller's command value stored in the COMMAND column links
 * the calls: CheckTrungDoiTuongDangKyVAS tests whether that value already exists, and
 * CapNhatDoiTuongDangKyDichVuVAS finds the row by it, marks it paid and builds the confirmation
 * text. Each method returns a Tuple whose first item is "0" on success and "1" on any failure,
 * with a message or exception text second.
 */
using Business.Business;
using Business.Business.DichVuTinNhan;
using Business.CommonBusiness.DichVuTinNhan;
using Business.CommonHelper;
using DAL.Mongo.TinNhan;
using Dapper;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using Payment.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        #region Cung cap dich vu tin nhan nhac co tiem chung tu dong
        /// <summary>
        /// Creates the subject, its registration and its reminder schedule in that order, because
        /// each later step needs the ids and rows written by the earlier one. The birth date must
        /// be a dd/MM/yyyy string. The command value is stored in COMMAND so the payment update can
        /// find this row later. On success the result is ("0", message); any failed step gives
        /// ("1", reason).
        /// </summary>
        public async Task<Tuple<string, string>> DangKyDichVuVAS(string _hoten, string _ngay_sinh,
         string msisdn, string billcode, string command)
        {
            // Both inserts and the read-back query run on this context, so they share this
            // transaction and the query can see the rows before they are committed.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Day comes first, so 07/11/yyyy means 7 November. Any other layout throws
                    // FormatException, which the outer catch returns as ("1", exception text)
                    // before anything has been written.
                    DateTime ngay_sinh = DateTime.ParseExact(_ngay_sinh, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    List<OracleParameter> lstParams = new List<OracleParameter>();
                    // The same sequence value becomes DOI_TUONG_2_ID here, doi_tuong_id in the
                    // registration insert and the doiTuongId filter of the reminder query, tying
                    // all three together.
                    decimal doiTuongNhacLichId = GetNextSEQValue("DOI_TUONG_NHAC_LICH_VAS_SEQ");
                    // IS_ACTIVE is written as 0 and DICHVU_DANGKY_ID as 94, and the reminder query
                    // below filters on exactly d.IS_ACTIVE = 0 and service 94, so changing either
                    // value here drops this subject from the schedule. The payment columns start
                    // without values; CapNhatDoiTuongDangKyDichVuVAS later sets PAYMENT_STATUS to
                    // 1 and copies BILLCODE into VT_TRANSACTION_ID.
                    string strCommand = $@"
                                                            INSERT
                                                            INTO DOI_TUONG_NHAC_LICH_VAS
                                                              (
                                                                DOI_TUONG_2_ID,
                                                                HO_TEN,
                                                                NGAY_SINH,
                                                                NGAY_TAO,
                                                                NGAY_SUA,
                                                                NGUOI_TAO,
                                                                NGUOI_SUA,
                                                                IS_ACTIVE,
                                                                DICHVU_DANGKY_ID,
                                                                SO_DIEN_THOAI_NHAN_TIN,
                                                                NGAY_DANG_KY_DICH_VU,
                                                                AMOUNT,
                                                                BILLCODE,
                                                                PAYMENT_STATUS,
                                                                VT_TRANSACTION_ID,
                                                                DIA_CHI,
                                                                HO_TEN_NHAN_HOADON,
                                                                XUAT_HOADON,
                                                                VAS,
                                                                COMMAND
                                                              )
                                                              VALUES
                                                              (
                                                                :DOI_TUONG_2_ID,
                                                                :HO_TEN,
                                                                :NGAY_SINH,
                                                                SYSDATE,
                                                                SYSDATE,
                                                                1412,
                                                                1412,
                                                                0,
                                                                94,
                                                                :SO_DIEN_THOAI_NHAN_TIN,
                                                                SYSDATE,
                                                                50000,
                                                                :BILLCODE,
                                                                :PAYMENT_STATUS,
                                                                :VT_TRANSACTION_ID,
                                                                :DIA_CHI,
                                                                :HO_TEN_NHAN_HOADON,
                                                                :XUAT_HOADON,
                                                                1,
                                                                :COMMAND
                                                              )";
                    // The one parameter list is reused for all three commands, so it is cleared
                    // before each set of bind values is added.
                    lstParams.Clear();
                    lstParams.Add(new OracleParameter("DOI_TUONG_2_ID", doiTuongNhacLichId));
                    lstParams.Add(new OracleParameter("HO_TEN", _hoten));
                    lstParams.Add(new OracleParameter("NGAY_SINH", ngay_sinh));
                    lstParams.Add(new OracleParameter("SO_DIEN_THOAI_NHAN_TIN", msisdn));
                    lstParams.Add(new OracleParameter("BILLCODE", billcode));
                    // These five columns get no value at registration.
                    lstParams.Add(new OracleParameter("PAYMENT_STATUS", null));
                    lstParams.Add(new OracleParameter("VT_TRANSACTION_ID", null));
                    lstParams.Add(new OracleParameter("DIA_CHI", null));
                    lstParams.Add(new OracleParameter("HO_TEN_NHAN_HOADON", null));
                    lstParams.Add(new OracleParameter("XUAT_HOADON", null));
                    lstParams.Add(new OracleParameter("COMMAND", command));
                    // Anything other than exactly one inserted row rolls the transaction back and
                    // returns ("1", ...) without going on.
                    if (await context.Database.ExecuteSqlCommandAsync(strCommand, lstParams.ToArray()) != 1)
                    {
                        transaction.Rollback();
                        return new Tuple<string, string>("1", "Không thể tạo đối tượng đăng ký dịch vụ");
                    }

                    // insert dich vu dang ky nhac lich
                    string maCongTacVien = "CTV_DEMO_HNI";
                    // Second sequence value, used as the registration's own key and later as the
                    // dichVuDangKyId filter and the DICH_VU_DANG_KY_ID copied onto every reminder.
                    decimal dichVuDangKyId = GetNextSEQValue("DICH_VU_DANG_KY_NHAC_LICH_VAS_SEQ");
                    // The registration points at the subject just inserted and uses service 94,
                    // matching the dvdk.DICH_VU_ID = 94 filter below. ngay_het_han is SYSDATE +
                    // 1825, which in Oracle date arithmetic is 1825 days after now, and
                    // so_tin_nhan and so_tin_nhan_con_lai both start at 70.
                    string strInsert = "INSERT INTO DICH_VU_DANG_KY_NHAC_LICH_VAS (dich_vu_dang_ky_id,\r\n                                                                         doi_tuong_id,\r\n                                                                         dich_vu_id,\r\n                                                                         ngay_bat_dau,\r\n                                                                         ngay_het_han,\r\n                                                                         is_active,\r\n                                                                         so_tin_nhan,\r\n                                                                         dien_thoai_nhan_tin,\r\n                                                                         ten_nguoi_dang_ky,\r\n                                                                         ma_cong_tac_vien,\r\n                                                                         so_tin_nhan_con_lai,\r\n                                                                         nguoi_tao,\r\n                                                                         ngay_tao, \r\n                                                                         mobile_network,\r\n                                                                         GUI_BCCS,\r\n                                                                         NGAY_GUI_BCCS,\r\n                                                                         dai_ly_id, loai_vi)\r\n                                                 VALUES ( :dichVuDangKyId,\r\n                                                         :doiTuongId,\r\n                                                         94,\r\n                                                         SYSDATE,\r\n                                                         SYSDATE + 1825,\r\n                                                         1,\r\n                                                         70,\r\n                                                         :dienThoaiNhanTin,\r\n                                                         :tenNguoiDangKy,\r\n                                                         :maCongTacVien,\r\n                                                         70,\r\n                                                         999999,\r\n                                                         SYSDATE, \r\n                                                         :mobileNetwork, \r\n                                                         :GUI_BCCS,\r\n                                                         :NGAY_GUI_BCCS,\r\n                                                         999999,\r\n                                                         4) ";
                    lstParams.Clear();
                    lstParams.Add(new OracleParameter("dichVuDangKyId", dichVuDangKyId));
                    lstParams.Add(new OracleParameter("doiTuongId", doiTuongNhacLichId));
                    lstParams.Add(new OracleParameter("dienThoaiNhanTin", msisdn));
                    lstParams.Add(new OracleParameter("tenNguoiDangKy", billcode));
                    lstParams.Add(new OracleParameter("maCongTacVien", maCongTacVien));
                    lstParams.Add(new OracleParameter("mobileNetwork", 1));
                    lstParams.Add(new OracleParameter("GUI_BCCS", null));
                    lstParams.Add(new OracleParameter("NGAY_GUI_BCCS", null));
                    // Same one-row check as the first insert; a failure here also undoes the
                    // subject row because both share the transaction.
                    if (await context.Database.ExecuteSqlCommandAsync(strInsert, lstParams.ToArray()) != 1)
                    {
                        transaction.Rollback();
                        return new Tuple<string, string>("1", "Không thể tạo dịch vụ đối tượng đăng ký dịch vụ");
                    }

                    // Tạo nhanh lịch tạm cho đối tượng đăng ký
                    #region Tạo lịch đóng gói
                    string sqlStrNhacLich = @"SELECT dvdk.DOI_TUONG_ID,
                                               dvdk.DIEN_THOAI_NHAN_TIN SO_DIEN_THOAI,
                                               d.HO_TEN,
                                               d.NGAY_SINH,
                                               dvct.DICH_VU_ID,
                                               dv.TEN_DICH_VU,
                                               dvct.DICH_VU_CHI_TIET_ID,
                                               dvct.VACXIN_ID,
                                               dvct.TEN_VACXIN,
                                               dvct.KHANG_NGUYEN,
                                               dvct.THU_TU_MUI_TIEM,
                                               dvct.TUOI_TIEM,
                                               dvct.DON_VI_TUOI_TIEM,
                                               (CASE dvct.DON_VI_TUOI_TIEM
                                                   WHEN 0 THEN TRUNC (d.NGAY_SINH) + dvct.TUOI_TIEM
                                                   WHEN 1 THEN TRUNC (ADD_MONTHS (d.NGAY_SINH, dvct.TUOI_TIEM))
                                                   WHEN 2 THEN TRUNC (ADD_MONTHS (d.NGAY_SINH, dvct.TUOI_TIEM * 12))
                                                   ELSE TRUNC (d.NGAY_SINH) + dvct.TUOI_TIEM
                                                END)
                                                  AS THOI_GIAN_NHAC
                                          FROM DICH_VU dv
                                               JOIN DICH_VU_CHI_TIET dvct ON dv.DICH_VU_ID = dvct.DICH_VU_ID
                                               JOIN DICH_VU_DANG_KY_NHAC_LICH_VAS dvdk ON dvct.DICH_VU_ID = dvdk.DICH_VU_ID
                                               JOIN DOI_TUONG_NHAC_LICH_VAS d ON d.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID
                                         WHERE     d.IS_ACTIVE = 0
                                               AND dvct.IS_ACTIVE = 0
                                               AND dvct.DICH_VU_ID = 94
                                               AND dvdk.DICH_VU_ID = 94                                             
                                               AND dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId
                                               AND d.DOI_TUONG_2_ID = :doiTuongId ";
                    // The query joins the service, its detail rows, this registration and this
                    // subject, keeping only active detail rows (IS_ACTIVE = 0) of service 94, so
                    // it yields one row per scheduled dose for this single subject.
                    lstParams.Clear();
                    lstParams.Add(new OracleParameter("dichVuDangKyId", dichVuDangKyId));
                    lstParams.Add(new OracleParameter("doiTuongId", doiTuongNhacLichId));
                    // THOI_GIAN_NHAC is computed in SQL from the birth date by DON_VI_TUOI_TIEM: 0
                    // adds TUOI_TIEM days, 1 adds TUOI_TIEM months, 2 adds TUOI_TIEM × 12 months,
                    // and any other unit falls back to days. For a birth on 15 January, TUOI_TIEM
                    // 2 with unit 1 gives 15 March, and TUOI_TIEM 1 with unit 2 gives 15 January a
                    // year later.
                    var data = await context.Database.SqlQuery<ThongTinNhacLich>(sqlStrNhacLich, lstParams.ToArray()).ToListAsync();
                    // With no detail rows the schedule step is skipped and the registration is
                    // still committed as a success.
                    if (data != null && data.Count > 0)
                    {
                        // Failures while building or storing reminders are caught here so the two
                        // inserts can be rolled back and the reason returned with a prefix.
                        try
                        {
                            // One LichNhanTinOrcBusiness instance is created per call and receives
                            // every reminder built below.
                            LichNhanTinOrcBusiness lntBusiness = new LichNhanTinOrcBusiness();
                            // Doses due at the same age and unit are merged into one reminder.
                            // Since every row belongs to one subject and so to one birth date,
                            // each group has a single THOI_GIAN_NHAC. For example, two doses at
                            // (2, 1) and one at (4, 1) produce two reminders.
                            var grBusiness = data.GroupBy(x => new { x.TUOI_TIEM, x.DON_VI_TUOI_TIEM });
                            foreach (var group in grBusiness)
                            {
                                LichNhanTinBO lichNhanTin = new LichNhanTinBO();
                               
                                StringBuilder strVacxin = new StringBuilder();
                                foreach (var item in group)
                                {
                                    // Header fields are filled from the first row of the group;
                                    // later rows only add their detail id and vaccine text.
                                    if (string.IsNullOrEmpty(lichNhanTin.HO_TEN))
                                    {
                                        lichNhanTin.DICH_VU_DANG_KY_ID = dichVuDangKyId;
                                        lichNhanTin.DICH_VU_ID = item.DICH_VU_ID;
                                        lichNhanTin.DOI_TUONG_ID = item.DOI_TUONG_ID;
                                        lichNhanTin.HO_TEN = item.HO_TEN;
                                        lichNhanTin.NGAY_SINH = item.NGAY_SINH;
                                        lichNhanTin.SO_DIEN_THOAI = item.SO_DIEN_THOAI.Trim();
                                        lichNhanTin.TEN_DICH_VU = item.TEN_DICH_VU;
                                        lichNhanTin.THOI_GIAN_NHAC = item.THOI_GIAN_NHAC;
                                        lichNhanTin.TRANG_THAI_GUI = 0;
                                    }
                                    // Each detail id is appended with a leading comma, so a group
                                    // with ids 12 and 15 builds ",12,15" at this point.
                                    lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET += ("," + item.DICH_VU_CHI_TIET_ID.ToString());
                                    // The first dose is written without a separator and later ones
                                    // with ", ", giving text like "A 1, B 2" from vaccine name and
                                    // dose number pairs.
                                    if (strVacxin.Length == 0)
                                    {
                                        strVacxin.AppendFormat("{0} {1}", item.TEN_VACXIN, item.THU_TU_MUI_TIEM);
                                    }
                                    else
                                    {
                                        strVacxin.AppendFormat(", {0} {1}", item.TEN_VACXIN, item.THU_TU_MUI_TIEM);
                                    }
                                }
                                // Tạo nội dung 
                                lichNhanTin.NOI_DUNG = await GetNoiDungNhacLich(999999, lichNhanTin.HO_TEN, strVacxin.ToString());
                                // NOI_DUNG_EN is derived from the finished NOI_DUNG via
                                // CommonConvert.ConvertToUnSign, so it must run after the content
                                // is built.
                                lichNhanTin.NOI_DUNG_EN = CommonConvert.ConvertToUnSign(lichNhanTin.NOI_DUNG);
                                // Strips the leading comma added before the first id, turning
                                // ",12,15" into "12,15".
                                lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET = lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET.Remove(0, 1);
                                // Lưu tạm vào mongo
                                lntBusiness.InsertOneNhacLich(lichNhanTin);
                            }
                        }
                        catch(Exception ex)
                        {
                            // Undoes both inserts so a subject is not left registered without its
                            // reminders.
                            transaction.Rollback();
                            return new Tuple<string, string>("1", "Lỗi tạo lịch nhắc nhở tiêm chủng cho đối tượng Chi tiết:" + ex.ToString());
                        }                        
                    }
                    #endregion
                    // Commit happens only after every group has been passed to InsertOneNhacLich
                    // without an exception.
                    transaction.Commit();
                    return new Tuple<string, string>("0", "Thêm mới đối tượng đăng ký dịch vụ thành công");
                }
                catch (Exception ex)
                {
                    // Covers the date parse and database errors outside the reminder block; the
                    // full exception text is returned as the message with code "1".
                    return new Tuple<string, string>("1", ex.ToString());
                }
            }               
        }
        #endregion
        #region
        /// <summary>
        /// Checks for an earlier registration by its COMMAND value: the transaction_id argument is
        /// compared with the command stored by DangKyDichVuVAS. Returns ("1", ...) when a row
        /// exists and ("0", ...) when none does. Because "1" also marks an exception, code alone
        /// cannot tell a duplicate from a failed check.
        /// </summary>
        public async Task<Tuple<string, string>> CheckTrungDoiTuongDangKyVAS(string transaction_id, string msisdn)
        {
            try
            {                
                // Selecting the constant 1 is enough: only whether a row comes back matters.
                string strCommand = @" select 1  from DOI_TUONG_NHAC_LICH_VAS WHERE COMMAND  = :COMMAND";
                using (IDbConnection connection = GetDbConnection())
                {
                    var data = await connection.QueryFirstOrDefaultAsync<string>(strCommand, new
                    {
                        COMMAND = transaction_id,
                        SO_DIEN_THOAI_NHAN_TIN = msisdn
                    });
                    // QueryFirstOrDefaultAsync yields null when no row matches, so a non-empty
                    // result means the COMMAND is already stored.
                    if (!string.IsNullOrEmpty(data))
                    {
                        return new Tuple<string, string>("1", "Đối tượng đã tồn tại");
                    }                    
                }
                return new Tuple<string, string>("0", "Không tồn tại đối tượng");
            }
            catch (Exception ex)
            {
                return new Tuple<string, string>("1", ex.ToString());
            }
        }
        #endregion
        #region
        /// <summary>
        /// Marks the registration found by its COMMAND value as paid and returns the confirmation
        /// text to send. The row must already exist, normally created by DangKyDichVuVAS with the
        /// same value, otherwise ("1", ...) is returned. The subject's name read from the row is
        /// put into the message.
        /// </summary>
        public async Task<Tuple<string, string>> CapNhatDoiTuongDangKyDichVuVAS(string transaction_id)
        {
            try
            {
                string _hoten = "";
                using (IDbConnection connection = GetDbConnection())
                {
                    // The connection is opened once so that the existence check, update and two
                    // read-backs below run on the same open connection.
                    connection.Open();
                    // Kiểm tra có dữ liệu theo transactionid chưa
                    var data = connection.QueryFirstOrDefault<string>(" select COMMAND  from DOI_TUONG_NHAC_LICH_VAS WHERE COMMAND  = :COMMAND", new { COMMAND = transaction_id });
                    if (!string.IsNullOrEmpty(data))
                    {
                        // Thực hiện update thông tin đối tượng
                        string strCommand = @"UPDATE DOI_TUONG_NHAC_LICH_VAS
                                                            SET PAYMENT_STATUS = 1, VT_TRANSACTION_ID = BILLCODE
                                                            WHERE COMMAND           = :COMMAND ";
                        // Every row with this COMMAND gets PAYMENT_STATUS 1, and VT_TRANSACTION_ID
                        // takes that row's own BILLCODE value.
                        await connection.ExecuteAsync(strCommand, new { COMMAND = transaction_id });                        
                        // Reads the status back and accepts only the text "1"; any other value, or
                        // no value, ends with the error result.
                        var paynemtStatus = connection.QueryFirstOrDefault<string>(" select PAYMENT_STATUS  from DOI_TUONG_NHAC_LICH_VAS WHERE COMMAND  = :COMMAND", new { COMMAND = transaction_id });
                        if (!string.IsNullOrEmpty(paynemtStatus) && paynemtStatus == "1")
                        {
                             // Only the first matching row's HO_TEN is used, and it goes straight
                             // into the confirmation text.
                             _hoten = connection.QueryFirstOrDefault<string>(" select HO_TEN  from DOI_TUONG_NHAC_LICH_VAS WHERE COMMAND  = :COMMAND", new { COMMAND = transaction_id });
                        }
                        else
                        {
                            // Closes the connection before returning, since this return leaves the
                            // using block early.
                            connection.Close();
                            return new Tuple<string, string>("1", "Thông tin đối tượng không đúng hoặc có lỗi khi cập nhật giao dịch, vui lòng thử lại");
                        }
                    }
                    else
                    {
                        // Closes the connection on the not-found path before returning.
                        connection.Close();
                        return new Tuple<string, string>("1", "Không tồn tại đối tượng đăng ký dịch vụ");
                    }
                    // Closes the connection once the name has been read on the success path.
                    connection.Close();
                } 
                string error_code = "0";
                // The expiry shown is today's date plus five calendar years in dd/MM/yyyy,
                // computed when the message is built, not read from ngay_het_han. AddYears keeps
                // day and month, except that 29 February becomes 28 February when the target year
                // is not a leap year.
                string message = "Quy khach da dang ky thanh cong dich vu tin nhan nhac lich tiem chung (50.000d/5 nam), Han su dung goi cuoc den het ngay " +
                DateTime.Now.AddYears(5).ToString("dd/MM/yyyy") + ". Truoc 5 ngay khi chau " + _hoten + " den lich tiem (theo phac do cua Bo Y te), he thong se gui tin thong bao cho KH biet thong tin. Chi tiet LH  18000000 nhanh 4 (mien phi).";
                return new Tuple<string, string>(error_code, message);
            }
            catch (Exception ex)
            {
                // Any database error ends here with code "1" and the full exception text.
                return new Tuple<string, string>("1", ex.ToString());
            }
        }
        #endregion
    }
}
