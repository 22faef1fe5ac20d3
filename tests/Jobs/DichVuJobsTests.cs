/*
 * Drives the message-service and software-package endpoints end to end and checks how money moves.
 * The Tcdv helpers write agent, subject and package rows directly, the tests call the site over
 * HTTP, and the results are read back from the wallet columns of TCDV_DAI_LY, from the balance and
 * history logs, and from the messages the SMS service received for a number. Each test makes fresh
 * phone numbers and codes from the site name, so message lists and row counts see only what that
 * test caused.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Business.NiisSmsGateway;
using Model.TCMR;
using NiisCore.SmsBrandname;
using Oracle.ManagedDataAccess.Client;
using Xunit;

/// <summary>Rows of the message-service tests: an agent (TCDV_DAI_LY) of the site's facility, a subject, a package.</summary>
internal static class Tcdv
{
    /// <summary>
    /// Gives back the first column of the first row, or default(T) when no row matches; values bind
    /// in order as p0, p1 and so on.
    /// </summary>
    public static T Sql<T>(string sql, params object[] values)
    {
        using (var db = new Entities())
            return db.Database.SqlQuery<T>(sql, values.Select((v, i) => new OracleParameter("p" + i, v)).ToArray()).FirstOrDefault();
    }

    /// <summary>
    /// Opens the connection, inserts through JobSite.Insert and returns its result, which callers
    /// use as the new row's id.
    /// </summary>
    public static long Insert(string sql, params object[] values)
    {
        using (var db = new Entities())
        {
            db.Database.Connection.Open();
            return JobSite.Insert(db, sql, values);
        }
    }

    public static long DaiLy(JobSite site, decimal soDu, decimal soDuVtpay, long? quyMoId = null)
    {
        // The agent row is live with TRANG_THAI 1. soDu fills the main wallet SO_DU_TAI_KHOAN,
        // soDuVtpay fills the second wallet, and quyMoId, when given, ties the agent to a software
        // tier; every other code is built from the site name.
        return Insert(@"INSERT INTO TCDV_DAI_LY (CO_SO_ID, MA_DAI_LY, IS_ACTIVE, TRANG_THAI, SO_DU_TAI_KHOAN, SO_DU_TAI_KHOAN_VTPAY, MA_CONG_TAC_VIEN, TCDV_QUY_MO_PHAN_MEM_ID, MA_SO_THUE, NDD_HO_TEN)
            VALUES (:a, :b, 0, 1, :c, :d, :e, :f, :g, :h)", site.CoSoId, "DL" + site.Name, soDu, soDuVtpay, "CTV" + site.Name, quyMoId, "MST" + site.Name, "Dai dien " + site.Name);
    }

    /// <summary>
    /// Used for UPDATE statements: it runs the command and returns nothing.
    /// </summary>
    public static void Exec(string sql, params object[] values)
    {
        using (var db = new Entities())
            db.Database.ExecuteSqlCommand(sql, values.Select((v, i) => new OracleParameter("p" + i, v)).ToArray());
    }

    public static string DoiTuong(JobSite site)
    {
        // The subject's code is the site name itself, and both its home and its registration
        // places are the site's.
        Insert(@"INSERT INTO DOI_TUONG_2 (MA_DOI_TUONG, HO_TEN, TINH_ID, HUYEN_ID, XA_ID, TINH_DANG_KY_ID, HUYEN_DANG_KY_ID, XA_DANG_KY_ID, IS_ACTIVE)
            VALUES (:a, :b, :c, :d, :e, :f, :g, :h, 0)", site.Name, "Tre " + site.Name, site.TinhId, site.HuyenId, site.XaId, site.TinhId, site.HuyenId, site.XaId);
        return site.Name;
    }

    /// <summary>A message package (DICH_VU, type 1) of its own code; DON_VI_THOI_GIAN 2 is months.</summary>
    public static string DichVu(JobSite site, decimal phi, int thang, string ma = null)
    {
        // Without a given code, one is built from the site name, so a second package for the same
        // site needs its own code, as the renewal test passes.
        ma = ma ?? "SMS" + site.Name;
        // THOI_GIAN_NHAN takes the month count: a package made with thang 12 gives an expiry
        // twelve months out.
        Insert("INSERT INTO DICH_VU (MA_DICH_VU, TEN_DICH_VU, PHI_DICH_VU, IS_ACTIVE, THOI_GIAN_NHAN, LOAI_DICH_VU, DON_VI_THOI_GIAN) VALUES (:a, :b, :c, 0, :d, 1, 2)", ma, "Goi " + ma, phi, thang);
        return ma;
    }

    /// <summary>
    /// Counter added to the millisecond count so that two numbers made in the same millisecond
    /// differ. The sum is taken modulo 10000000 and padded to seven digits, so a sum of 41234567
    /// gives 0981234567.
    /// </summary>
    private static int _phone;
    /// <summary>A Viettel number (one part per 160 characters) of its own.</summary>
    public static string Phone() { return "098" + ((DateTime.Now.Ticks / 10000 + ++_phone) % 10000000).ToString("D7"); }

    /// <summary>What the SMS stand-in got for a number, oldest first.</summary>
    public static string[] Sms(string phone)
    {
        // The path /messages is absolute, so it replaces any path of the SMS client's endpoint and
        // is fetched from the same host.
        var listing = new WebClient { Encoding = Encoding.UTF8 }.DownloadString(new Uri(new CcApiClient().Endpoint.Address.Uri, "/messages"));
        // Receivers are stored with the leading 0 dropped and 84 put in front, so 0981234567 is
        // matched as 84981234567.
        return XDocument.Parse(listing).Root.Elements("message").Where(m => (string)m.Element("ReceiverID") == "84" + phone.Substring(1))
            .Select(m => m.Element("Content").Value).ToArray();
    }
}

// DichVuController over HTTP against the started site: message packages, messages (to the SMS
// stand-in), card top-up (the payment stand-in of stubs/RemoteStandIn), software packages.
public class DichVuJobsTests
{
    private static readonly string[] Routes = { "dich_vu/dang_ky", "dich_vu/huy_dang_ky", "dich_vu/doi_so_dien_thoai", "dich_vu/gui_tin_nhan_theo_goi",
        "dich_vu/gui_tin_nhan_chu_dong", "dich_vu/nap_tien", "dich_vu/so_du", "phan_mem/dich_vu", "phan_mem/dang_ky" };

    /// <summary>
    /// Reads the message field of a reply, where these endpoints put their refusal text.
    /// </summary>
    private static string Message(JobSite.Reply r) { return (string)r.Json["message"]; }

    /// <summary>
    /// The column name is pasted into the SQL, and only the two wallet columns are passed in; the
    /// agent is looked up by its id.
    /// </summary>
    private static decimal Vi(long daiLy, string column) { return Tcdv.Sql<decimal>("SELECT " + column + " FROM TCDV_DAI_LY WHERE DAI_LY_ID = :a", daiLy); }

    /// <summary>
    /// Runs once before the first test of the class. NOT EXISTS keeps reruns from adding a second
    /// live template with DAI_LY_ID -1 and type 1.
    /// </summary>
    static DichVuJobsTests()
    {
        // the activation message's template (GetNoiDungTheoLoaiTinNhan(-1, 1))
        Tcdv.Insert(@"INSERT INTO TCMR_MAU_TIN_NHAN (NOI_DUNG, LOAI_TIN_NHAN, DAI_LY_ID, IS_ACTIVE) SELECT 'Chao {HO_TEN}, goi tin nhan het han {NGAY}', 1, -1, 0 FROM DUAL
            WHERE NOT EXISTS (SELECT 1 FROM TCMR_MAU_TIN_NHAN WHERE DAI_LY_ID = -1 AND LOAI_TIN_NHAN = 1 AND IS_ACTIVE = 0)");
    }

    [Fact]
    public void DangKy_ChargesTheChosenWallet_Subscribes_AndSendsTheActivationMessage()
    {
        var site = JobSite.Create(Routes);
        // Main wallet 100000, second wallet 50000; loai_vi 2 in the request charges the second
        // one.
        var daiLy = Tcdv.DaiLy(site, 100000, 50000);
        var ma = Tcdv.DoiTuong(site);
        var phone = Tcdv.Phone();
        var r = site.Post("dich_vu/dang_ky", new { ma_dich_vu = Tcdv.DichVu(site, 20000, 12), ma_doi_tuong = ma, so_dien_thoai = phone, loai_vi = 2 });
        Assert.Equal(100, r.Code);
        // The expiry is today plus the package's twelve months, in dd/MM/yyyy.
        var hetHan = DateTime.Now.AddMonths(12).ToString("dd/MM/yyyy");
        Assert.Equal(hetHan, (string)r.Data["NgayHetHan"]);
        // The 20000 fee came only from the second wallet: 50000 - 20000 = 30000, while the main
        // wallet keeps 100000.
        Assert.Equal((30000m, 100000m), (Vi(daiLy, "SO_DU_TAI_KHOAN_VTPAY"), Vi(daiLy, "SO_DU_TAI_KHOAN")));
        // The balance log row reads amount, balance before and balance after as
        // -20000|50000|30000. The Replace drops a .00000000 tail if the numbers are printed with
        // one.
        Assert.Equal("-20000|50000|30000", Tcdv.Sql<string>("SELECT SO_TIEN || '|' || SO_DU_TRUOC_GIAO_DICH || '|' || SO_DU_SAU_GIAO_DICH FROM TCDV_BIEN_DONG_SO_DU WHERE DAI_LY_ID = :a AND LOAI_GIAO_DICH = 2 AND LOAI_VI = 2", daiLy)
            .Replace(".00000000", ""));
        Assert.Equal(1, Tcdv.Sql<int>("SELECT COUNT(*) FROM TCDV_DICH_VU_DANG_KY WHERE DAI_LY_ID = :a AND MA_DOI_TUONG = :b AND IS_ACTIVE = 0", daiLy, ma));
        var mau = Tcdv.Sql<string>("SELECT NOI_DUNG FROM TCMR_MAU_TIN_NHAN WHERE DAI_LY_ID = -1 AND LOAI_TIN_NHAN = 1 AND IS_ACTIVE = 0");
        // The single message to this fresh number is the template with the subject's name and the
        // expiry filled in.
        Assert.Equal(mau.Replace("{HO_TEN}", "Tre " + site.Name).Replace("{NGAY}", hetHan), Tcdv.Sms(phone).Single());
    }

    [Fact]
    public void DangKy_RenewsFromTheCurrentExpiry_AndRefusesWhatTheCodeChecks()
    {
        var site = JobSite.Create(Routes);
        // Only the main wallet has money, 30000, so the first one-month purchase at 20000 leaves
        // 10000.
        var daiLy = Tcdv.DaiLy(site, 30000, 0);
        var ma = Tcdv.DoiTuong(site);
        var phone = Tcdv.Phone();
        var goi = Tcdv.DichVu(site, 20000, 1);
        Func<string, string, JobSite.Reply> dangKy = (dichVu, doiTuong) => site.Post("dich_vu/dang_ky", new { ma_dich_vu = dichVu, ma_doi_tuong = doiTuong, so_dien_thoai = phone, loai_vi = 1 });
        Assert.Equal(100, dangKy(goi, ma).Code);
        // the wallet holds 10000 of the 20000 the renewal costs: nothing is written
        var r = dangKy(goi, ma);
        Assert.Equal((500, "Tài khoản không đủ để thực hiện giao dịch này. Vui lòng nạp thêm tiền."), (r.Code, Message(r)));
        Tcdv.Exec("UPDATE TCDV_DAI_LY SET SO_DU_TAI_KHOAN = 20000 WHERE DAI_LY_ID = :a", daiLy);
        // With the wallet set to 20000 the renewal succeeds, and its expiry is two months from
        // today: the new month is added to the current expiry, not to today.
        Assert.Equal(DateTime.Now.AddMonths(2).ToString("dd/MM/yyyy"), (string)dangKy(goi, ma).Data["NgayHetHan"]);
        // 20000 - 20000 leaves the main wallet at 0.
        Assert.Equal(0m, Vi(daiLy, "SO_DU_TAI_KHOAN"));

        // The refusals here are an unknown package code, an unknown subject, and a second package,
        // with its own code and a fee of 0, for a subject already registered on the first.
        Assert.Equal("Gói cước không hợp lệ", Message(dangKy("x" + goi, ma)));
        Assert.Equal("Đối tượng không tồn tại", Message(dangKy(goi, "x" + ma)));
        Assert.Equal("Dịch vụ đăng ký không cùng dịch vụ đã đăng ký.", Message(dangKy(Tcdv.DichVu(site, 0, 1, "SMS2" + site.Name), ma)));
        // A site with no agent row is refused with its own message.
        var khongDaiLy = JobSite.Create(Routes);
        r = khongDaiLy.Post("dich_vu/dang_ky", new { ma_dich_vu = goi, ma_doi_tuong = ma, so_dien_thoai = phone });
        Assert.Equal((500, "Cơ sở tiêm chủng chưa được kích hoạt tính năng đại lý"), (r.Code, Message(r)));
    }

    [Fact]
    public void HuyDangKy_RefundsTheWalletThatPaid_OnlyForASingleRegistration()
    {
        var site = JobSite.Create(Routes);
        // Money only in the second wallet, 50000, which the registration with loai_vi 2 cuts to
        // 30000.
        var daiLy = Tcdv.DaiLy(site, 0, 50000);
        var ma = Tcdv.DoiTuong(site);
        var phone = Tcdv.Phone();
        var goi = Tcdv.DichVu(site, 20000, 12);
        var body = new { ma_dich_vu = goi, ma_doi_tuong = ma, so_dien_thoai = phone, loai_vi = 2 };
        Assert.Equal(100, site.Post("dich_vu/dang_ky", body).Code);
        // The cancel request names no wallet.
        var r = site.Post("dich_vu/huy_dang_ky", new { ma_dich_vu = goi, ma_doi_tuong = ma, so_dien_thoai = phone });
        Assert.Equal(100, r.Code);
        // Id carries the refunded amount, the full 20000 fee, and the second wallet is back at
        // 50000.
        Assert.Equal(20000m, (decimal)r.Data["Id"]);
        Assert.Equal(50000m, Vi(daiLy, "SO_DU_TAI_KHOAN_VTPAY"));
        // the refund's log names the wallet that paid, not the request's (none here)
        Assert.Equal((short?)2, Tcdv.Sql<short?>("SELECT LOAI_VI FROM TCDV_BIEN_DONG_SO_DU WHERE DAI_LY_ID = :a AND LOAI_GIAO_DICH = 3", daiLy));
        // No live subscription row is left for the agent.
        Assert.Equal(0, Tcdv.Sql<int>("SELECT COUNT(*) FROM TCDV_THUE_BAO_SMS WHERE DAI_LY_ID = :a AND IS_ACTIVE = 0", daiLy));

        // none left, or two: refused with Id 0
        r = site.Post("dich_vu/huy_dang_ky", body);
        // A second cancel, with nothing registered, gives 500 and an Id of 0.
        Assert.Equal((500, 0), (r.Code, (int)r.Data["Id"]));
        // Two registrations take 2 × 20000 from 50000, leaving 10000.
        site.Post("dich_vu/dang_ky", body);
        site.Post("dich_vu/dang_ky", body);
        r = site.Post("dich_vu/huy_dang_ky", body);
        // With two registrations the cancel is refused, and the unchanged 10000 shows that no
        // refund was made.
        Assert.Equal((500, "Hệ thống chưa hỗ trợ hủy dịch vụ cho thuê bao đăng ký dịch vụ nhiều lần"), (r.Code, Message(r)));
        Assert.Equal(10000m, Vi(daiLy, "SO_DU_TAI_KHOAN_VTPAY"));
    }

    [Fact]
    public void DoiSoDienThoai_MovesTheSubscription_ThatMessagesThenFollow()
    {
        var site = JobSite.Create(Routes);
        Tcdv.DaiLy(site, 20000, 0);
        var ma = Tcdv.DoiTuong(site);
        var (cu, moi) = (Tcdv.Phone(), Tcdv.Phone());
        // Registered on the old number without naming a wallet.
        Assert.Equal(100, site.Post("dich_vu/dang_ky", new { ma_dich_vu = Tcdv.DichVu(site, 20000, 12), ma_doi_tuong = ma, so_dien_thoai = cu }).Code);
        // Moves the subscription from the old number to the new one.
        Assert.Equal(100, site.Post("dich_vu/doi_so_dien_thoai", new { ma_doi_tuong = ma, so_dien_thoai_cu = cu, so_dien_thoai_moi = moi }).Code);

        // A package message to the new number is accepted and is the only message that number
        // received.
        Assert.Equal(100, site.Post("dich_vu/gui_tin_nhan_theo_goi", new { ma_doi_tuong = ma, so_dien_thoai = moi, noi_dung = "Lich tiem " + site.Name }).Code);
        Assert.Equal("Lich tiem " + site.Name, Tcdv.Sms(moi).Single());
        // The old number no longer holds a subscription, so a second move from it is refused.
        var r = site.Post("dich_vu/doi_so_dien_thoai", new { ma_doi_tuong = ma, so_dien_thoai_cu = cu, so_dien_thoai_moi = moi });
        Assert.Equal((500, "Thuê bao chưa đăng ký dịch vụ hoặc đã quá thời gian sử dụng"), (r.Code, Message(r)));
        // Without ma_doi_tuong the move is refused with the subject-code message.
        r = site.Post("dich_vu/doi_so_dien_thoai", new { so_dien_thoai_cu = moi, so_dien_thoai_moi = cu });
        Assert.Equal((500, "Mã đối tượng không được để trống"), (r.Code, Message(r)));
    }

    [Fact]
    public void GuiTinNhan_ByPackageIsFreeForSubscribers_ProactiveCostsAPart_AndBothAreRecorded()
    {
        var site = JobSite.Create(Routes);
        // Main wallet 21000: the 20000 registration leaves 1000, exactly the price of one
        // proactive single-part message.
        var daiLy = Tcdv.DaiLy(site, 21000, 0);
        var ma = Tcdv.DoiTuong(site);
        var phone = Tcdv.Phone();
        Assert.Equal(100, site.Post("dich_vu/dang_ky", new { ma_dich_vu = Tcdv.DichVu(site, 20000, 12), ma_doi_tuong = ma, so_dien_thoai = phone, loai_vi = 1 }).Code);
        Func<string, JobSite.Reply> chuDong = text => site.Post("dich_vu/gui_tin_nhan_chu_dong", new { so_dien_thoai = phone, noi_dung = text, loai_vi = 1 });
        // proactive, by package, proactive: the history rows number from one sequence
        Assert.Equal(100, chuDong("Tin 1").Code);
        Assert.Equal(100, site.Post("dich_vu/gui_tin_nhan_theo_goi", new { ma_doi_tuong = ma, so_dien_thoai = phone, noi_dung = "Tin 2" }).Code);
        Tcdv.Exec("UPDATE TCDV_DAI_LY SET SO_DU_TAI_KHOAN = 2000 WHERE DAI_LY_ID = :a", daiLy);
        // 161 characters need two 160-character parts. With the wallet set to 2000 at 1000 a part,
        // it ends at 0.
        Assert.Equal(100, chuDong(new string('a', 161)).Code);
        Assert.Equal(0m, Vi(daiLy, "SO_DU_TAI_KHOAN"));
        // Skip(1) drops the activation message sent at registration; the three texts follow in the
        // order they were sent.
        Assert.Equal(new[] { "Tin 1", "Tin 2", new string('a', 161) }, Tcdv.Sms(phone).Skip(1));
        // The history reads parts:amount for each message: 1 part for 1000, the package message
        // with no amount, and 2 parts for 2000.
        Assert.Equal("1:1000,1:,2:2000", Tcdv.Sql<string>("SELECT LISTAGG(SO_TIN_NHAN || ':' || SO_TIEN, ',') WITHIN GROUP (ORDER BY LICH_SU_GUI_TIN_ID) FROM TCDV_LICH_SU_GUI_TIN WHERE DAI_LY_ID = :a AND TRANG_THAI = 1", daiLy));

        // The wallet is now empty, so a further proactive message is refused.
        var r = chuDong("Tin 4");
        Assert.Equal(500, r.Code);
        Assert.StartsWith("Số dư tài khoản không đủ để gửi tin nhắn", Message(r));
        // A fresh number has no subscription, so a package message to it is refused.
        r = site.Post("dich_vu/gui_tin_nhan_theo_goi", new { ma_doi_tuong = ma, so_dien_thoai = Tcdv.Phone(), noi_dung = "Tin 5" });
        Assert.Equal((500, "Thuê bao chưa đăng ký dịch vụ hoặc đã quá thời gian sử dụng"), (r.Code, Message(r)));
        Assert.Equal("Mã đối tượng không được để trống", Message(site.Post("dich_vu/gui_tin_nhan_theo_goi", new { so_dien_thoai = phone, noi_dung = "Tin 6" })));
        // No refused call reached the SMS service: there are still three messages after the
        // activation one.
        Assert.Equal(3, Tcdv.Sms(phone).Length - 1);
    }

    [Fact]
    public void NapTien_CreditsOnlyACardThePaymentServiceAccepts_AndKeepsEveryAttempt()
    {
        var site = JobSite.Create(Routes);
        // Main wallet 10000 before any top-up.
        var daiLy = Tcdv.DaiLy(site, 10000, 0);
        var (the, seri) = ("THE" + site.Name, "SERI" + site.Name);
        var body = new { ma_the_cao = the, so_seri = seri };
        // the stand-in answers unpaid for a card no test has put in
        var r = site.Post("dich_vu/nap_tien", body);
        // A card the payment service was never told of is refused, and the wallet keeps its 10000.
        Assert.Equal((500, "The khong hop le hoac da su dung"), (r.Code, Message(r)));
        Assert.Equal(10000m, Vi(daiLy, "SO_DU_TAI_KHOAN"));

        var payment = new PaymentServiceClient().Endpoint.Address.Uri;
        // Registers the card with the payment service at a face value of 50000, so the next top-up
        // with it succeeds.
        new WebClient().UploadString(new Uri(payment, "/payment/the_cao?ma_the_cao=" + the + "&so_seri=" + seri + "&menh_gia=50000"), "");
        r = site.Post("dich_vu/nap_tien", body);
        Assert.Equal(100, r.Code);
        // The reply gives the face value and the new balance: 10000 + 50000 = 60000.
        Assert.Equal((50000m, 60000m), ((decimal)r.Data["MenhGia"], (decimal)r.Data["SoDu"]));
        // The same card a second time is refused.
        Assert.Equal(500, site.Post("dich_vu/nap_tien", body).Code);
        // Every attempt is logged in order: the refused ones with code 01 and the accepted one
        // with 00.
        Assert.Equal("01,00,01", Tcdv.Sql<string>("SELECT LISTAGG(CODE, ',') WITHIN GROUP (ORDER BY LICH_SU_NAP_TIEN_ID) FROM TCDV_LICH_SU_NAP_TIEN WHERE DAI_LY_ID = :a", daiLy));
        // The balance log row for the credit shows 60000 after the top-up.
        Assert.Equal(60000m, Tcdv.Sql<decimal>("SELECT SO_DU_SAU_GIAO_DICH FROM TCDV_BIEN_DONG_SO_DU WHERE DAI_LY_ID = :a AND LOAI_GIAO_DICH = 1", daiLy));

        Assert.Equal("Bạn phải nhập Mã thẻ cào", Message(site.Post("dich_vu/nap_tien", new { so_seri = seri })));
        // A serial made of only a space counts as missing.
        Assert.Equal("Bạn phải nhập số Seri", Message(site.Post("dich_vu/nap_tien", new { ma_the_cao = the, so_seri = " " })));
    }

    [Fact]
    public void SoDu_IsTheAgentsMainWallet()
    {
        var site = JobSite.Create(Routes);
        Tcdv.DaiLy(site, 123000, 5000);
        var r = site.Get("dich_vu/so_du");
        // The balance is the main wallet's 123000, not the second wallet's 5000.
        Assert.Equal((100, 123000m), (r.Code, (decimal)r.Data["SoDu"]));
        // A site with no agent row gets 500.
        Assert.Equal(500, JobSite.Create(Routes).Get("dich_vu/so_du").Code);
    }

    /// <summary>
    /// A software tier whose SO_MUI_TIEM_TOI_DA is the given number; the tests pass -3, -2 and -1,
    /// so the middle tier sits between the other two by that value.
    /// </summary>
    private static long QuyMo(int soMui) { return Tcdv.Insert("INSERT INTO TCDV_QUY_MO_PHAN_MEM (SO_MUI_TIEM_TOI_DA, IS_ACTIVE) VALUES (:a, 0)", soMui); }

    private static long PhanMem(string ma, decimal phi, int thang, int loai, long quyMo)
    {
        // Months go into THOI_GIAN_SU_DUNG with DON_VI_THOI_GIAN 2, which the listing reports back
        // as DonViThoiGianSuDung 2.
        return Tcdv.Insert(@"INSERT INTO TCDV_DICH_VU_PHAN_MEM (MA_DICH_VU, TEN_DICH_VU, PHI_DICH_VU, IS_ACTIVE, THOI_GIAN_SU_DUNG, DON_VI_THOI_GIAN, LOAI_DICH_VU, TCDV_QUY_MO_PHAN_MEM_ID)
            VALUES (:a, :b, :c, 0, :d, 2, :e, :f)", ma, "Phan mem " + ma, phi, thang, loai, quyMo);
    }

    [Fact]
    public void PhanMemDichVu_OffersTheAgentsTierAndLarger_OrTheFacilitysConfiguredPackages()
    {
        var site = JobSite.Create(Routes);
        var (nho, vua, lon) = (QuyMo(-3), QuyMo(-2), QuyMo(-1));
        // The agent sits on the middle tier, -2.
        Tcdv.DaiLy(site, 0, 0, vua);
        PhanMem("B" + site.Name, 90000, 12, 1, lon);
        var a = PhanMem("A" + site.Name, 30000, 6, 1, vua);
        PhanMem("C" + site.Name, 10000, 6, 1, nho);
        var r = site.Get("phan_mem/dich_vu");
        Assert.Equal(100, r.Code);
        // Keeps only this test's packages, picked out by the site name at the end of their codes.
        var mine = r.Data.Where(x => ((string)x["MaDichVu"]).EndsWith(site.Name)).ToList();
        // A, on the agent's tier, and B, on the larger one, are offered; C, on the smaller tier,
        // is not.
        Assert.Equal(new[] { "A" + site.Name, "B" + site.Name }, mine.Select(x => (string)x["MaDichVu"]));
        // A reports its six months, unit 2, fee 30000, and its tier's -2 as SoMuiTiemToiDa.
        Assert.Equal((6, 2, 30000m, -2m), ((int)mine[0]["ThoiGianSuDung"], (int)mine[0]["DonViThoiGianSuDung"], (decimal)mine[0]["PhiDichVu"], (decimal)mine[0]["SoMuiTiemToiDa"]));

        // a commune facility's configuration is keyed by the facility
        var d = PhanMem("D" + site.Name, 70000, 12, 2, lon);
        // Rows in TCDV_CH_DV_PHAN_MEM with CAP 4, keyed by the facility id, replace the tier rule:
        // only the two configured packages, A and D, are listed, and B drops out.
        Tcdv.Insert("INSERT INTO TCDV_CH_DV_PHAN_MEM (DIA_PHUONG_ID, CAP, DICH_VU_PHAN_MEM_ID) VALUES (:a, 4, :b)", site.CoSoId, d);
        Tcdv.Insert("INSERT INTO TCDV_CH_DV_PHAN_MEM (DIA_PHUONG_ID, CAP, DICH_VU_PHAN_MEM_ID) VALUES (:a, 4, :b)", site.CoSoId, a);
        Assert.Equal(new[] { "A" + site.Name, "D" + site.Name }, site.Get("phan_mem/dich_vu").Data.Select(x => (string)x["MaDichVu"]).OrderBy(x => x));
    }

    [Fact]
    public void PhanMemDangKy_BuysFromTheWalletChosen_ThenExtendsTheSubscription()
    {
        var site = JobSite.Create(Routes);
        var quyMo = QuyMo(-2);
        // Main wallet 40000, second wallet 100000, middle tier.
        var daiLy = Tcdv.DaiLy(site, 40000, 100000, quyMo);
        var ma = "P" + site.Name;
        PhanMem(ma, 30000, 6, 1, quyMo);
        // no wallet given: the payment wallet (2); the ref parameter hands back the balance left
        var r = site.Post("phan_mem/dang_ky", new { ma_dich_vu = ma, so_luong = 2 });
        Assert.Equal(100, r.Code);
        Assert.Equal((40000m, DateTime.Now.AddMonths(12).ToString("dd/MM/yyyy")), ((decimal)r.Data["Id"], (string)r.Data["HSD"]));
        // One unit from the main wallet leaves 40000 - 30000 = 10000, and the expiry moves six
        // months past the current one, eighteen months from today.
        r = site.Post("phan_mem/dang_ky", new { ma_dich_vu = ma, so_luong = 1, loai_vi = 1 });
        Assert.Equal((10000m, DateTime.Now.AddMonths(18).ToString("dd/MM/yyyy")), ((decimal)r.Data["Id"], (string)r.Data["HSD"]));
        // Each purchase writes its own row.
        Assert.Equal(2, Tcdv.Sql<int>("SELECT COUNT(*) FROM TCDV_DANG_KY_PHAN_MEM WHERE DAI_LY_ID = :a", daiLy));

        // The 10000 left in the main wallet is less than the 30000 price, so this purchase is
        // refused.
        Assert.Equal("Tài khoản không đủ để thực hiện giao dịch này. Vui lòng nạp thêm tiền.", Message(site.Post("phan_mem/dang_ky", new { ma_dich_vu = ma, so_luong = 1, loai_vi = 1 })));
        // A quantity of 0 is refused.
        Assert.Equal("Số lượng không hợp lệ", Message(site.Post("phan_mem/dang_ky", new { ma_dich_vu = ma, so_luong = 0 })));
        Assert.Equal("Gói cước không hợp lệ", Message(site.Post("phan_mem/dang_ky", new { ma_dich_vu = "x" + ma, so_luong = 1 })));
        // None of the three refusals touched the main wallet.
        Assert.Equal(10000m, Vi(daiLy, "SO_DU_TAI_KHOAN"));
    }
}
