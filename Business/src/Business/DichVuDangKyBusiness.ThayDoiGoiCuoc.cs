/*
 * Changes the state of a DICH_VU_DANG_KY subscription. Reopening sets its khoa column back to 0.
 * Switching package validates the move, rewrites message counts and expiry, and charges the agent
 * the fee difference. It then writes an audit record to MongoDB and regenerates the messaging
 * schedule. The Oracle writes for a switch share one command inside a ReadCommitted transaction,
 * which is committed only after the audit insert completes. GuiTinNhanHuyLichOutput is a plain
 * property holder with no logic here.
 */
using Business.Exceptions;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using DAL.Mongo;
using Model.TCMR;
using AutoMapper;
using System.Data;
using DAL.Repository;
using DAL;

namespace Business.Business
{
    public partial class DichVuDangKyBusiness : GenericBussiness<DICH_VU_DANG_KY>
    {

        public void MoDichVu(decimal dichVuDangKyId, decimal userId)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // Only rows with is_active = 0 are changed, and ngay_sua is taken from the
                // database clock.
                string query = @"UPDATE dich_vu_dang_ky
                            SET khoa                 = :Khoa,
                                ngay_sua               = sysdate,
                                nguoi_sua              = :UserId
                            WHERE dich_vu_dang_ky_id = :DichVuDangKyId
                            AND is_active            = 0";

                DynamicParameters queryParameter = new DynamicParameters();
                queryParameter.Add("Khoa", 0);
                queryParameter.Add("DichVuDangKyId", dichVuDangKyId);
                queryParameter.Add("UserId", userId);

                int i = connection.Execute(query, queryParameter);
                connection.Close();

                // Execute returns the affected row count, so zero means no active subscription has
                // this id, and that is reported to the user.
                if (i == 0)
                {
                    throw new UserFriendlyException("Kh\u00F4ng thể mở dịch vụ. L\u00FD do: thu\u00EA bao kh\u00F4ng tồn tại hoặc đã bị x\u00F3a");
                }
            }
        }

        
        public async Task ThayDoiGoiCuoc(decimal dichVuDangKyId, int goiCuocMoiId, CommonBusiness.UserInfoBO user)
        {
            using (OracleConnection connection = new OracleConnection(ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString))
            {
                connection.Open();

                OracleCommand command = connection.CreateCommand();
                // The transaction is attached to the command that CapNhatDichVuDangKy and
                // TruTienDaiLyKhiNangCapGoiCuoc both receive, so the subscription update and the
                // agent charge commit together.
                OracleTransaction transaction = connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                command.Transaction = transaction;

                DichVuBusiness dichVuBusiness = GetBusiness<DichVuBusiness>();
                CommonBusiness.DichVuDangKyBO thongTinGoiHienTai = GetThongTinGoiCuoc(dichVuDangKyId);
                if (thongTinGoiHienTai != null)
                {
                    // check gói cước đăng ký mới có khác gói cước hiện tại hay không, không khác dậy quăng ngoại lệ
                    CommonBusiness.DichVuBO toPackage = await dichVuBusiness.GetDichVuById(goiCuocMoiId);
                    // Equal service codes mean the same package, so the switch is refused before
                    // anything is written.
                    if (toPackage.MA_DICH_VU.Equals(thongTinGoiHienTai.MA_DICH_VU))
                    {
                        connection.Close();
                        throw new UserFriendlyException("G\u00F3i cước mới kh\u00F4ng được tr\u00F9ng g\u00F3i cước cũ");
                    }
                    // A move counts as an upgrade when the new package has at least the same
                    // receive period and at least the same sale price. For example, 30/100000 to
                    // 60/150000 is an upgrade and skips both checks below, while 60/150000 to
                    // 30/100000 must pass them.
                    bool laNangCapGoi = toPackage.THOI_GIAN_NHAN >= thongTinGoiHienTai.THOI_GIAN_NHAN && toPackage.GIA_BAN >= thongTinGoiHienTai.GIA_BAN;
                    if (!laNangCapGoi)
                    {
                        // kiểm tra phải trong cùng tháng hiện tại
                        if (thongTinGoiHienTai.NGAY_BAT_DAU.Value.Year != DateTime.Now.Year || thongTinGoiHienTai.NGAY_BAT_DAU.Value.Month != DateTime.Now.Month)
                        {
                            connection.Close();
                            throw new UserFriendlyException("Bạn chỉ thay đổi được g\u00F3i cước đăng k\u00FD trong th\u00E1ng hiện tại");
                        }
                        // kiểm tra phải nằm cùng nhóm gói cước mới được phép dăng ký gói thế( TC1,TC2,TC5,TC1S,TC2S,TC5S )
                        if (new string[] { "TC5N", "TC2N", "TC1N" }.Contains(thongTinGoiHienTai.MA_DICH_VU) && new string[] { "TC5NS", "TC2NS", "TC1NS" }.Contains(toPackage.MA_DICH_VU)
                            || new string[] { "TC5NS", "TC2NS", "TC1NS" }.Contains(thongTinGoiHienTai.MA_DICH_VU) && new string[] { "TC5N", "TC2N", "TC1N" }.Contains(toPackage.MA_DICH_VU))
                        {
                            connection.Close();
                            throw new UserFriendlyException("Bạn chỉ được đổi qua g\u00F3i cước thấp hơn c\u00F9ng loại");
                        }
                    }

                    // tính hiệu số tin nhắn của 2 gói cước cũ và gói cước mới để lấy số lượng tin nhắn cộng hoặc trừ khi upgrade gói cước
                    int? soSmsDieuChinh = toPackage.SO_TIN_NHAN - thongTinGoiHienTai.SO_TIN_NHAN;
                    decimal? thoiGianNhan = toPackage.THOI_GIAN_NHAN - thongTinGoiHienTai.THOI_GIAN_NHAN;
                    DICH_VU_DANG_KY dvdkHienTai = GetDvDangKyById(dichVuDangKyId);
                    dvdkHienTai.DICH_VU_ID = toPackage.DICH_VU_ID;
                    // Example: current 20 messages and 60 days, new 10 messages and 30 days. The
                    // differences are -10 and -30, so both message counts drop by 10 and
                    // NGAY_HET_HAN moves 30 days earlier.
                    dvdkHienTai.SO_TIN_NHAN = dvdkHienTai.SO_TIN_NHAN + soSmsDieuChinh;
                    dvdkHienTai.SO_TIN_NHAN_CON_LAI = dvdkHienTai.SO_TIN_NHAN_CON_LAI + soSmsDieuChinh;
                    // .Value throws InvalidOperationException if NGAY_HET_HAN or either
                    // THOI_GIAN_NHAN is null.
                    dvdkHienTai.NGAY_HET_HAN = dvdkHienTai.NGAY_HET_HAN.Value.AddDays((double)thoiGianNhan.Value);
                    dvdkHienTai.NGUOI_SUA = user.UserID;
                    CapNhatDichVuDangKy(dvdkHienTai, command);

                    // trừ tiền đại lý.
                    decimal phiDichVuGoiChenhLechGiaGiaOCu = toPackage.PHI_DICH_VU.Value - thongTinGoiHienTai.PHI_DICH_VU;
                    TruTienDaiLyKhiNangCapGoiCuoc(thongTinGoiHienTai, phiDichVuGoiChenhLechGiaGiaOCu, user.UserID, toPackage.DICH_VU_ID, dvdkHienTai.LOAI_VI.Value, command, transaction);
                    DICH_VU_AUDIT dvAudit = new DICH_VU_AUDIT
                    {
                        ROW_ID = dichVuDangKyId,
                        CHANGED_BY_ORG = user.TenCoSo,
                        CHANGED_BY_USER = user.Username,
                        CHANGED_COLUMN = "DICH_VU_ID",
                        CHANGED_COLUMN_DISPLAY_NAME = "G\u00F3i dịch vụ",
                        CHANGED_DATE = DateTime.Now,
                        CHANGED_TABLE = "DICH_VU_DANG_KY",
                        OLD_VALUE = thongTinGoiHienTai.TEN_DICH_VU,
                        NEW_VALUE = toPackage.TEN_DICH_VU
                    };

                    MongoDbRepository<DICH_VU_AUDIT> dvAuditRepo = new MongoDbRepository<DICH_VU_AUDIT>();
                    // The audit document is inserted before Commit, so a failing Mongo insert
                    // leaves the Oracle changes uncommitted.
                    await dvAuditRepo.Collection.InsertOneAsync(dvAudit);
                    transaction.Commit();

                    DichVuTinNhan.LichNhanTinOrcBusiness lichTinOrcBusiness = new DichVuTinNhan.LichNhanTinOrcBusiness();
                    // The messaging schedule is regenerated only after the commit.
                    await lichTinOrcBusiness.SinhLaiLichNhanTin(dichVuDangKyId);

                    connection.Close();
                    return;
                }
                // Reached only when no current package info is found for the id; nothing has been
                // written, so the rollback just ends the transaction.
                transaction.Rollback();
                connection.Close();

                throw new UserFriendlyException("Gói cước đối tượng không tồn tại");
            }
        }
    }

    /// <summary>
    /// Plain property holder with a nullable send date and sender; nothing in this file fills or
    /// reads it.
    /// </summary>
    public class GuiTinNhanHuyLichOutput
    {
        public decimal KE_HOACH_TIEM_ID { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public decimal DANH_SACH_TRE_TIEM_ID { get; set; }
        public int TINH_ID { get; set; }
        public DateTime? NGAY_GUI { get; set; }
        public decimal? NGUOI_GUI { get; set; }
    }
}
