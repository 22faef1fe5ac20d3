using System.Linq;
using System.Net.Http;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using Xunit;

// AccountController over HTTP against the started site (scripts/start.sh), rows from JobSite.
public class AccountJobsTests
{
    private static JobSite.Reply Anonymous(HttpMethod method, string route, object body = null)
    {
        return JobSite.Send(method, route, body, null);
    }

    [Fact]
    public void Login_IssuesATokenWithTheAccountsFacility_AndWritesTheHistory()
    {
        var site = JobSite.New(new string[0]);
        var r = Anonymous(HttpMethod.Post, "auth", new { usr = site.UserName.ToUpper(), pwd = JobSite.MatKhau });
        Assert.Equal(100, r.Code);
        Assert.Equal("bearer", (string)r.Data["tokenType"]);
        var user = r.Data["user_info"];
        Assert.Equal(site.UserId, (decimal)user["nguoi_dung_id"]);
        Assert.Equal(site.CoSoId, (int)user["co_so"]["co_so_id"]);
        Assert.Equal("Tinh " + site.Name, (string)user["co_so"]["ten_tinh"]);
        Assert.Equal("X" + site.Name, (string)user["co_so"]["geo_code"]);
        site.Token = (string)r.Data["token"];
        Assert.Equal(100, site.Get("tai_khoan").Code);
        using (var db = new Entities())
            Assert.Equal(1, db.Database.SqlQuery<int>("SELECT COUNT(*) FROM LICH_SU_DANG_NHAP_2 WHERE TENDANGNHAP = :a AND COSO_ID = :b",
                new OracleParameter("a", site.UserName.ToUpper()), new OracleParameter("b", site.CoSoId)).First());
    }
}
