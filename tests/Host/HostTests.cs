/*
 * Checks the site's token endpoint in two ways. HostTests posts over real HTTP to the running
 * site. BearerTests drives Startup's OWIN pipeline in memory through InMemorySite, against the
 * test actions of BearerTestController. Jwt rebuilds, from the same app settings, the audience,
 * key and HMAC-SHA256 signature the site should use, so tokens are checked and forged without the
 * site's own code. TestConfiguration runs when the module loads, before any test, so that
 * ConfigurationManager still reads tests/App.config after System.Web has started.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Microsoft.Owin;
using Microsoft.Owin.Builder;
using Model.TCMR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NiisApiGateway;
using NiisApiGateway.Filters;
using Xunit;

// The site as scripts/svc/50-site.sh starts it (nginx, fastcgi-mono-server4, Global.asax,
// Web.config, the OWIN module, Startup): the token endpoint over HTTP. tests/App.config holds the
// site's token settings.
public class HostTests
{
    /// <summary>
    /// Also the address InMemorySite gives Startup and each in-memory request, and the issuer the
    /// first test expects in "iss".
    /// </summary>
    internal const string Site = "http://127.0.0.1:8091";
    private static readonly HttpClient Http = new HttpClient();

    /// <summary>
    /// Blocks on .Result for the status and the JSON body; JObject.Parse throws if the body is not
    /// JSON, so error answers must be JSON too.
    /// </summary>
    private static Tuple<HttpStatusCode, JObject> PostToken(string form)
    {
        var response = Http.PostAsync(Site + "/oauth/token", new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result;
        return Tuple.Create(response.StatusCode, JObject.Parse(response.Content.ReadAsStringAsync().Result));
    }

    [Fact]
    public void TokenEndpoint_IssuesJwtSignedWithTheSubscriberSecret()
    {
        // client_id 42 comes back as the token's userId claim.
        var answer = PostToken("grant_type=password&username=cb_hanoi&password=secret&client_id=42&client_secret=" + Jwt.Secret);
        Assert.Equal(HttpStatusCode.OK, answer.Item1);
        Assert.Equal("bearer", (string)answer.Item2["token_type"]);
        var parts = ((string)answer.Item2["access_token"]).Split('.');
        Assert.Equal(3, parts.Length);
        Assert.Equal("HS256", (string)Jwt.Decode(parts[0])["alg"]);
        // Recomputes HMAC-SHA256 over header.payload with Jwt.Key and compares it with the
        // signature, so this passes only if the site signs with the base64url-decoded secret.
        Assert.Equal(Jwt.Sign(parts[0] + "." + parts[1], Jwt.Key), parts[2]);

        var payload = Jwt.Decode(parts[1]);
        Assert.Equal(Site, (string)payload["iss"]);
        Assert.Equal(Jwt.Audience, (string)payload["aud"]);
        // 86400 s is one day: exp minus now must lie between 86340 and 86400, leaving a minute for
        // the call.
        Assert.InRange((long)payload["exp"] - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 86400 - 60, 86400);
        Assert.Equal("cb_hanoi", (string)payload[ClaimTypes.Name]);
        Assert.Equal("cb_hanoi", (string)payload["sub"]);
        Assert.Equal("42", (string)payload["userId"]);
    }

    [Fact]
    public void TokenEndpoint_AnswersTheOAuthError_ForNoClientIdOrSecretOrAnotherGrant()
    {
        var noClient = PostToken("grant_type=password&username=cb_hanoi&password=secret&client_secret=" + Jwt.Secret);
        Assert.Equal(HttpStatusCode.BadRequest, noClient.Item1);
        Assert.Equal("invalid", (string)noClient.Item2["error"]);
        Assert.Equal("Invalid data", (string)noClient.Item2["error_description"]);

        // Any user name and password with a client id but without the subscriber secret, or with
        // another one, get no token.
        foreach (var secret in new[] { "", "&client_secret=another" })
        {
            var noSecret = PostToken("grant_type=password&username=cb_hanoi&password=anything&client_id=42" + secret);
            Assert.Equal(HttpStatusCode.BadRequest, noSecret.Item1);
            Assert.Equal("invalid", (string)noSecret.Item2["error"]);
        }

        // Even with the right secret, client_credentials is refused, which shows that only the
        // password grant is served.
        var otherGrant = PostToken("grant_type=client_credentials&client_id=42&client_secret=" + Jwt.Secret);
        Assert.Equal(HttpStatusCode.BadRequest, otherGrant.Item1);
        Assert.Equal("unsupported_grant_type", (string)otherGrant.Item2["error"]);
    }
}

// Startup's pipeline in memory with [Authorize] and [PhanQuyenApi] actions of this test: the token
// from /oauth/token lets the request in; without it, or with one forged, expired or for another
// audience or issuer, the answer is 401. PhanQuyenApi reads the grants in the database (MariaDB).
public class BearerTests
{
    /// <summary>
    /// Built once per class load and shared by every test here; its constructor runs
    /// Startup.Configuration.
    /// </summary>
    private static readonly InMemorySite Site = new InMemorySite();

    private static Tuple<int, string> Send(string method, string path, string form = null, string bearer = null)
    {
        string body;
        var status = Site.Send(method, path, form, bearer, out body);
        return Tuple.Create(status, body);
    }

    private static string[] Token(decimal userId = 42)
    {
        // The userId goes in as client_id and comes back as the token's userId claim, which
        // PhanQuyenApi then looks up.
        var body = Send("POST", "/oauth/token", "grant_type=password&username=cb_hanoi&password=secret&client_id=" + userId + "&client_secret=" + Jwt.Secret).Item2;
        return ((string)JObject.Parse(body)["access_token"]).Split('.');
    }

    private static int Status(string bearer, string path = "/test/nguoi_dung")
    {
        return Send("GET", path, bearer: bearer).Item1;
    }

    [Fact]
    public void AuthorizeAction_AnswersWithTheToken_And401WithoutIt()
    {
        var ok = Send("GET", "/test/nguoi_dung", bearer: string.Join(".", Token()));
        Assert.Equal(200, ok.Item1);
        Assert.Equal("\"cb_hanoi 42\"", ok.Item2);
        // With no bearer, no Authorization header is sent at all.
        Assert.Equal(401, Status(null));
    }

    [Fact]
    public void AuthorizeAction_Refuses_ForgedExpiredOrForeignTokens()
    {
        var token = Token();
        // Decodes the real token's payload, sets one claim, re-encodes it without whitespace and
        // signs header.payload with the given key, keeping the original header.
        Func<string, object, byte[], string> resign = (claim, value, key) =>
        {
            var payload = Jwt.Decode(token[1]);
            payload[claim] = JToken.FromObject(value);
            var signed = token[0] + "." + Jwt.Base64Url(Encoding.UTF8.GetBytes(payload.ToString(Formatting.None)));
            return signed + "." + Jwt.Sign(signed, key);
        };

        var changed = resign("userId", "43", Jwt.Key).Split('.');
        // A re-signed token with the right key passes, so each 401 below comes from what was
        // changed, not from the re-encoding.
        Assert.Equal(200, Status(string.Join(".", changed)));
        // The changed payload keeps the original signature, which no longer matches.
        Assert.Equal(401, Status(changed[0] + "." + changed[1] + "." + token[2]));
        Assert.Equal(401, Status(resign("userId", "43", Encoding.UTF8.GetBytes("a key that is not the subscriber secret"))));
        // exp ten minutes in the past.
        Assert.Equal(401, Status(resign("exp", DateTimeOffset.UtcNow.AddMinutes(-10).ToUnixTimeSeconds(), Jwt.Key)));
        Assert.Equal(401, Status(resign("aud", "another-subscriber", Jwt.Key)));
        Assert.Equal(401, Status(resign("iss", "http://another-issuer", Jwt.Key)));
    }

    // Beside AccountJobsTests.PhanQuyenApi_RefusesEveryActionItGuards_ToAUserWithoutItsGrant
    // (a user with no grant at all): only this case fails if the filter honours a grant switched off
    // (IS_ACTIVE 1) or a user whose API permission (PHANQUYEN_API) is off.
    [Fact]
    public void PhanQuyenApiAction_NeedsApiPermission_AndAnActiveGrantOfItsRoute()
    {
        var userId = JobSite.New(new string[0]).UserId;
        // Grants the new user the DM_API whose LINK_API is the route the PhanQuyenApi attribute
        // names. IS_ACTIVE is left at its default, which the 200 below needs to count as active.
        var grant = new DM_NGUOIDUNG_API { NGUOIDUNG_ID = userId, NGAY_TAO = DateTime.Now, NGUOITAO = 1,
            DM_API = new DM_API { LINK_API = "test/phan_quyen", NGAY_TAO = DateTime.Now, DM_NHOM_API = new DM_NHOM_API { TEN_NHOM = "test", NGAY_TAO = DateTime.Now } } };
        using (var db = new Entities())
        {
            db.DM_NGUOIDUNG_API.Add(grant);
            db.SaveChanges();
        }
        var token = string.Join(".", Token(userId));
        Assert.Equal(200, Status(token, "/test/phan_quyen"));

        // Each edit loads and saves through its own context, so the filter, reading the database
        // on the next request, sees it.
        Action<Action<Entities>> change = edit =>
        {
            using (var db = new Entities())
            {
                edit(db);
                db.SaveChanges();
            }
        };
        // IS_ACTIVE 1 switches the grant off; the filter answers 403 with a JSON body carrying
        // code and message.
        change(db => db.DM_NGUOIDUNG_API.Find(grant.NGUOIDUNG_API_ID).IS_ACTIVE = 1);
        var refused = Send("GET", "/test/phan_quyen", bearer: token);
        Assert.Equal(403, refused.Item1);
        var answer = JObject.Parse(refused.Item2);
        Assert.Equal(403, (int)answer["code"]);
        Assert.Equal(NiisApiGateway.Resources.NiisResources.ERROR_NOT_AUTHORIZED, (string)answer["message"]);

        change(db => db.DM_NGUOIDUNG_API.Find(grant.NGUOIDUNG_API_ID).IS_ACTIVE = 0);
        Assert.Equal(200, Status(token, "/test/phan_quyen"));
        // With the grant active again, turning off the user's API permission alone must still give
        // 403.
        change(db => db.DM_NGUOIDUNG.Find(userId).PHANQUYEN_API = 0);
        Assert.Equal(403, Status(token, "/test/phan_quyen"));
    }
}

/// <summary>Startup's pipeline in memory (Startup reads the request's address from HttpContext.Current).</summary>
public class InMemorySite
{
    private readonly OwinMiddleware _pipeline;

    public InMemorySite()
    {
        // Set only while Startup.Configuration runs, since Startup reads the request's address
        // from it. It is cleared afterwards, because System.Web with HttpContext.Current set fails
        // to read settings.
        HttpContext.Current = new HttpContext(new HttpRequest("", HostTests.Site + "/", ""), new HttpResponse(TextWriter.Null));
        var app = new AppBuilder();
        new Startup().Configuration(app);
        // NotFound ends the pipeline: a path no middleware handles answers 404.
        _pipeline = app.Build(new NotFound());
        HttpContext.Current = null;
    }

    public int Send(string method, string path, string form, string bearer, out string body)
    {
        var context = new OwinContext();
        context.Request.Method = method;
        context.Request.Uri = new Uri(HostTests.Site + path);
        // The body is set only for a form, so a GET carries none.
        if (form != null)
            context.Request.Body = new MemoryStream(Encoding.UTF8.GetBytes(form));
        if (bearer != null)
            context.Request.Headers["Authorization"] = new[] { "Bearer " + bearer };
        // Runs the whole pipeline synchronously; the status and body are read after it completes.
        _pipeline.Invoke(context).GetAwaiter().GetResult();
        body = Encoding.UTF8.GetString(context.Response.Body.ToArray());
        return context.Response.StatusCode;
    }

    private sealed class NotFound : OwinMiddleware
    {
        public NotFound() : base(null)
        {
        }

        public override Task Invoke(OwinContext context)
        {
            context.Response.StatusCode = 404;
            return Task.FromResult(0);
        }
    }
}

/// <summary>
/// Used only by BearerTests; the Route attributes give the paths /test/nguoi_dung and
/// /test/phan_quyen.
/// </summary>
public class BearerTestController : ApiController
{
    [HttpGet, Authorize, Route("test/nguoi_dung")]
    public string NguoiDung()
    {
        var user = (ClaimsPrincipal)User;
        // FindFirst gives null without a userId claim, and .Value would then throw. The result is
        // serialized as JSON, hence the quotes in "\"cb_hanoi 42\"".
        return user.Identity.Name + " " + user.FindFirst("userId").Value;
    }

    [HttpGet, Authorize, PhanQuyenApi("test/phan_quyen"), Route("test/phan_quyen")]
    public string PhanQuyen()
    {
        return "ok";
    }
}

internal static class Jwt
{
    public static readonly string Audience = ConfigurationManager.AppSettings["as:SubscriberId"];
    public static readonly string Secret = ConfigurationManager.AppSettings["as:SubscriberSecret"];
    /// <summary>
    /// The secret is base64url text; its decoded bytes are the HMAC key.
    /// </summary>
    public static readonly byte[] Key = Convert.FromBase64String(Base64(Secret));

    private static string Base64(string base64Url)
    {
        var s = base64Url.Replace('-', '+').Replace('_', '/');
        // Pads to a multiple of 4: length 22 gives (4 - 2) % 4 = 2 '=', 23 gives 1 and 24 gives 0.
        return s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
    }

    public static JObject Decode(string part)
    {
        return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(Base64(part))));
    }

    public static string Base64Url(byte[] bytes)
    {
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    public static string Sign(string signed, byte[] key)
    {
        // Signs the ASCII bytes of header.payload and returns the digest in base64url without
        // padding, as a JWT signature is written.
        using (var hmac = new HMACSHA256(key))
            return Base64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(signed)));
    }
}

/// <summary>
/// Mono's System.Web, once started (by HttpContext, WebConfigurationManager ...), reads every
/// setting from a hosted site's tree, which the test process is not: it finds none (or, with
/// HttpContext.Current set, fails). Before any test runs, it is started and the process's own
/// configuration (tests/App.config) put back.
/// </summary>
internal static class TestConfiguration
{
    /// <summary>
    /// The C# compiler recognizes this attribute by its full name (declared below), so the method
    /// runs when the module loads, before any test class.
    /// </summary>
    [ModuleInitializer]
    internal static void KeepTheTestConfiguration()
    {
        // ConfigurationManager's private static field holding the configuration system it
        // currently reads from.
        var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        var own = configSystem.GetValue(null);
        // Running HttpRuntime's static constructor starts System.Web, which replaces that field;
        // the next line puts the saved one back.
        RuntimeHelpers.RunClassConstructor(typeof(HttpRuntime).TypeHandle);
        configSystem.SetValue(null, own);
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
