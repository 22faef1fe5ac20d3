/*
 * Drives the account endpoints and the permission filter over HTTP against the running site,
 * checking both the JSON answer and the rows left in the database. Each test builds its own user
 * and facility through JobSite. New gives a site without a token, so those tests sign in through
 * Login; Create hands back one that is already signed in. Code 100 in the body means success, 201
 * a rejected sign-in, 401 an inactive account, 403 a missing grant and 500 a refused request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using Model.TCMR;
using NiisApiGateway.Filters;
using NiisApiGateway.Resources;
using Oracle.ManagedDataAccess.Client;
using Xunit;

// AccountController and the PhanQuyenApi filter over HTTP against the started site
// (scripts/start.sh), with the rows of JobSite; mail goes to the mail stand-in (stubs/RemoteStandIn).
public class AccountJobsTests
{
    private static JobSite.Reply Login(string usr, string pwd)
    {
        return JobSite.Send(HttpMethod.Post, "auth", new { usr, pwd }, null);
    }

    /// <summary>
    /// Returns the first value of the query, or the default of T when no row comes back. The SQL
    /// names its placeholders :a, :b while the parameters are named p0, p1, so values are matched
    /// by their order, not their names.
    /// </summary>
    private static T Sql<T>(string sql, params object[] values)
    {
        using (var db = new Entities())
            return db.Database.SqlQuery<T>(sql, values.Select((v, i) => new OracleParameter("p" + i, v)).ToArray()).FirstOrDefault();
    }

    /// <summary>
    /// Uses the same positional binding as Sql; it puts accounts into states the API cannot reach,
    /// such as having no facility or being deactivated.
    /// </summary>
    private static void Exec(string sql, params object[] values)
    {
        using (var db = new Entities())
            db.Database.ExecuteSqlCommand(sql, values.Select((v, i) => new OracleParameter("p" + i, v)).ToArray());
    }

    [Fact]
    public void Login_IssuesATokenWithTheAccountsFacility_AndWritesTheHistory()
    {
        var site = JobSite.New(new string[0]);
        // The user name is sent upper-cased to show that sign-in ignores its case; the history row
        // is then looked up under the upper-cased name.
        var r = Login(site.UserName.ToUpper(), JobSite.MatKhau);
        Assert.Equal(100, r.Code);
        Assert.Equal("bearer", (string)r.Data["tokenType"]);
        var user = r.Data["user_info"];
        Assert.Equal(site.UserId, (decimal)user["nguoi_dung_id"]);
        Assert.Equal(site.CoSoId, (int)user["co_so"]["co_so_id"]);
        Assert.Equal("Huyen " + site.Name, (string)user["co_so"]["ten_huyen"]);
        Assert.Equal("X" + site.Name, (string)user["co_so"]["geo_code"]);
        site.Token = (string)r.Data["token"];
        Assert.Equal(site.UserId, (decimal)site.Get("tai_khoan").Data["nguoi_dung_id"]);
        Assert.Equal(1, Sql<int>("SELECT COUNT(*) FROM LICH_SU_DANG_NHAP_2 WHERE TENDANGNHAP = :a AND COSO_ID = :b", site.UserName.ToUpper(), site.CoSoId));
        // an account without a facility signs in too
        var noFacility = JobSite.New(new string[0]);
        // With COSO_ID NULL the reply has no facility to describe, yet code 100 is still expected.
        Exec("UPDATE DM_NGUOIDUNG SET COSO_ID = NULL WHERE DM_NGUOIDUNG_ID = :a", noFacility.UserId);
        Assert.Equal(100, Login(noFacility.UserName, JobSite.MatKhau).Code);
    }

    [Fact]
    public void Login_RefusesUnknownUsersWrongPasswordsAndInactiveAccounts_WithoutHistory()
    {
        // trangThai: 0 makes the account inactive. An unknown name or a wrong password is refused
        // with 201 before the inactive check, so only the right credentials reach the 401.
        var site = JobSite.New(new string[0], trangThai: 0);
        Action<JobSite.Reply, int, string> refused = (r, code, message) =>
        {
            Assert.Equal(code, r.Code);
            Assert.Equal(message, (string)r.Json["message"]);
            Assert.Null(r.Data);
        };
        refused(Login(site.UserName + "x", JobSite.MatKhau), 201, NiisResources.ERROR_WRONG_USERNAME_OR_PASS);
        refused(Login(site.UserName, JobSite.MatKhau + "x"), 201, NiisResources.ERROR_WRONG_USERNAME_OR_PASS);
        refused(Login(site.UserName, JobSite.MatKhau), 401, NiisResources.ERROR_USER_IS_LOCK_OR_INACTIVE);
        refused(Login(site.UserName, ""), 201, NiisResources.ERROR_LACK_OF_INFO);
        // None of the four refusals may write a history row for the facility.
        Assert.Equal(0, Sql<int>("SELECT COUNT(*) FROM LICH_SU_DANG_NHAP_2 WHERE COSO_ID = :a", site.CoSoId));
    }

    [Fact]
    public void AuthByToken_AnswersTheTokensAccount_UntilItIsDeactivated()
    {
        var site = JobSite.Create(new string[0]);
        var r = site.Get("auth_by_token");
        Assert.Equal(100, r.Code);
        Assert.Equal(site.Token, (string)r.Data["token"]);
        Assert.Equal(site.UserName, (string)r.Data["user_info"]["ten_dang_nhap"]);
        Assert.Equal("Tinh " + site.Name, (string)r.Data["user_info"]["co_so"]["ten_tinh"]);

        // Deactivating the account after the token was issued makes the same token fail with 401,
        // so the account state is read on each call.
        Exec("UPDATE DM_NGUOIDUNG SET TRANGTHAI = 0 WHERE DM_NGUOIDUNG_ID = :a", site.UserId);
        Assert.Equal(401, site.Get("auth_by_token").Code);
    }

    [Fact]
    public void XemChiTiet_AnswersTheAccountAndItsFacility()
    {
        var site = JobSite.Create(new string[0], hinhThuc: 3);
        var r = site.Get("tai_khoan");
        Assert.Equal(100, r.Code);
        Assert.Equal(site.UserName, (string)r.Data["ten_dang_nhap"]);
        var coSo = r.Data["co_so"];
        Assert.Equal(site.Email, (string)coSo["email"]);
        Assert.Equal(site.Phone, (string)coSo["so_dien_thoai"]);
        Assert.Equal("Xa " + site.Name, (string)coSo["ten_xa"]);
        // The hinhThuc: 3 passed to Create comes back as cap_co_so 3.
        Assert.Equal(3, (int)coSo["cap_co_so"]);
        Assert.Equal("H" + site.Name, (string)coSo["geo_code"]);
    }

    [Fact]
    public void CapNhatTaiKhoan_ChangesTheFacilitysContacts_AndNeedsTheFacility()
    {
        var site = JobSite.Create(new string[0]);
        // The body also carries UserId = 1, but the assertions below read the token's own
        // facility, which is where the change must land.
        Assert.Equal(100, site.Post("tai_khoan/cap_nhat", new { email = "moi." + site.Email, so_dien_thoai = "0911222333", UserId = 1 }).Code);
        Assert.Equal("moi." + site.Email, Sql<string>("SELECT EMAIL FROM COSOTIEMCHUNG WHERE COSO_ID = :a", site.CoSoId));
        Assert.Equal("0911222333", Sql<string>("SELECT DIENTHOAI FROM COSOTIEMCHUNG WHERE COSO_ID = :a", site.CoSoId));

        // Pointing the account at facility -1, which no row has, turns the next update into a 500
        // with this message.
        Exec("UPDATE DM_NGUOIDUNG SET COSO_ID = -1 WHERE DM_NGUOIDUNG_ID = :a", site.UserId);
        var r = site.Post("tai_khoan/cap_nhat", new { email = site.Email });
        Assert.Equal(500, r.Code);
        Assert.Equal("Cơ sở không tồn tại hoặc đã bị xóa", (string)r.Json["message"]);
    }

    [Fact]
    public void ThayDoiMatKhau_ChangesThePasswordThatLoginChecks()
    {
        var site = JobSite.Create(new string[0]);
        Assert.Equal(100, site.Post("thay_doi_mat_khau", new { mat_khau_cu = JobSite.MatKhau, mat_khau_moi = "Moi#2024x" }).Code);
        Assert.Equal(100, Login(site.UserName, "Moi#2024x").Code);
        Assert.Equal(201, Login(site.UserName, JobSite.MatKhau).Code);
    }

    [Fact]
    public void NewPasswords_MustBeStrong_AndTheOldOneRight()
    {
        var site = JobSite.Create(new string[0]);
        // Each candidate breaks one rule: it has seven characters, or no upper case, no lower
        // case, no digit, no symbol, or no value at all. Both routes must refuse every one with
        // the same message.
        foreach (var weak in new[] { "Ab#4567", "ab#45678", "AB#45678", "Abc#efgh", "Abc45678", null })
        {
            foreach (var route in new[] { "thay_doi_mat_khau", "thiet_lap_mat_khau" })
            {
                var r = site.Post(route, new { mat_khau_cu = JobSite.MatKhau, mat_khau_moi = weak });
                Assert.Equal(500, r.Code);
                Assert.Equal(NiisResources.ACCOUNT_INVALID_NEW_PASSWORD, (string)r.Json["message"]);
            }
        }
        var wrongOld = site.Post("thay_doi_mat_khau", new { mat_khau_cu = "Sai#2024x", mat_khau_moi = "Moi#2024x" });
        Assert.Equal(500, wrongOld.Code);
        Assert.Equal("Mật khẩu cũ không đúng", (string)wrongOld.Json["message"]);
        // After all these refusals, the original password must still sign in.
        Assert.Equal(100, Login(site.UserName, JobSite.MatKhau).Code);
    }

    [Fact]
    public void QuenMatKhau_MailsAResetCodeToTheFacilitysAddress()
    {
        var site = JobSite.New(new string[0]);
        // The address is sent upper-cased, so the lookup of the facility's e-mail must ignore
        // case.
        Assert.Equal(100, JobSite.Send(HttpMethod.Get, "quen_mat_khau?email=" + site.Email.ToUpper(), null, null).Code);
        var code = Sql<string>("SELECT PASSWORD_RESET_CODE FROM DM_NGUOIDUNG WHERE DM_NGUOIDUNG_ID = :a", site.UserId);
        Assert.Equal(6, code.Length);
        // The mail service lists every message it has received as XML; this test's mail is picked
        // by its recipient, which is the upper-cased address as it was sent.
        var mails = XElement.Parse(new HttpClient().GetStringAsync("http://127.0.0.1:8093/mail").Result);
        var mail = mails.Elements("mail").Last(m => (string)m.Element("to").Element("address") == site.Email.ToUpper());
        Assert.Equal("Khôi phục mật khẩu", (string)mail.Element("subject"));
        // The body must carry, in bold, the same six-character code stored on the user row.
        Assert.Contains("<b>" + code + "</b>", (string)mail.Element("body"));

        var unknown = JobSite.Send(HttpMethod.Get, "quen_mat_khau?email=x" + site.Email, null, null);
        Assert.Equal(500, unknown.Code);
        Assert.Equal("Email không tồn tại", (string)unknown.Json["message"]);
    }

    [Fact]
    public void XacNhanQuenMatKhau_TradesALiveCodeOnceForAToken()
    {
        var site = JobSite.New(new string[0]);
        // The reset code and its expiry, two minutes ahead, are written straight to the user row,
        // so the test does not depend on mail.
        Exec("UPDATE DM_NGUOIDUNG SET PASSWORD_RESET_CODE = 'ABC123', PASSWORD_RESET_CODE_EXPIRE = :a WHERE DM_NGUOIDUNG_ID = :b", DateTime.Now.AddMinutes(2), site.UserId);
        Func<string, JobSite.Reply> confirm = code => JobSite.Send(HttpMethod.Post, "quen_mat_khau", new { email = site.Email, reset_password_code = code }, null);
        Assert.Equal(500, confirm("ABC124").Code);
        var r = confirm("ABC123");
        Assert.Equal(100, r.Code);
        // A valid code answers with a token under the key Token, with a capital T, and that token
        // then works on guarded routes.
        site.Token = (string)r.Data["Token"];
        Assert.Equal(site.UserName, (string)site.Get("tai_khoan").Data["ten_dang_nhap"]);
        // A second use of the same code is refused, so a successful confirm spends the code.
        var again = confirm("ABC123");
        Assert.Equal(500, again.Code);
        Assert.Equal("Mã khôi phục tài khoản không hợp lệ hoặc đã hết hạn", (string)again.Json["message"]);

        // The same code, now expired a minute ago, must be refused as well.
        Exec("UPDATE DM_NGUOIDUNG SET PASSWORD_RESET_CODE = 'ABC123', PASSWORD_RESET_CODE_EXPIRE = :a WHERE DM_NGUOIDUNG_ID = :b", DateTime.Now.AddMinutes(-1), site.UserId);
        Assert.Equal(500, confirm("ABC123").Code);
    }

    [Fact]
    public void ThietLapMatKhau_SetsThePasswordWithoutTheOldOne()
    {
        var site = JobSite.Create(new string[0]);
        Assert.Equal(100, site.Post("thiet_lap_mat_khau", new { mat_khau_moi = "Lap#2024x" }).Code);
        Assert.Equal(100, Login(site.UserName, "Lap#2024x").Code);
        Assert.Equal(201, Login(site.UserName, JobSite.MatKhau).Code);
    }

    [Fact]
    public void PhanQuyenApi_RefusesEveryActionItGuards_ToAUserWithoutItsGrant()
    {
        // The user holds only the dan_toc grant, and the first call proves that the token and that
        // grant work. Any 403 below therefore comes from a missing grant.
        var site = JobSite.Create(new[] { "dan_toc" });
        Assert.Equal(100, site.Get("dan_toc").Code);
        var wrong = new List<string>();
        // RouteTests.Routes holds entries of the form method, space, path; RouteTests.Select maps
        // each one to its controller action, or to null.
        foreach (var route in RouteTests.Routes.Select(r => r.Split(' ')))
        {
            string error;
            var action = RouteTests.Select(route[0], route[1], out error);
            // AuthorizeAttribute (so PhanQuyenApi) lets [AllowAnonymous] actions through: co_so_tiem_chung/tim_kiem
            if (action == null || action.ActionName == "DanhSachDanToc" || !action.GetCustomAttributes<PhanQuyenApi>().Any()
                || action.GetCustomAttributes<System.Web.Http.AllowAnonymousAttribute>().Any())
                continue;
            var r = JobSite.Send(new HttpMethod(route[0]), route[1], new { }, site.Token);
            // Failures are collected instead of asserted one by one, so a single run names every
            // guarded route that lets the user through.
            if (r.Status != HttpStatusCode.Forbidden || r.Code != 403 || (string)r.Json["message"] != NiisResources.ERROR_NOT_AUTHORIZED)
                wrong.Add(string.Join(" ", route) + " -> " + (int)r.Status + " " + r.Text);
        }
        Assert.True(wrong.Count == 0, string.Join("\n", wrong));
    }
}
