using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Model.TCMR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NiisApiGateway.Filters;
using Oracle.ManagedDataAccess.Client;

/// <summary>
/// The shared fixture of the job tests: a fresh province, district and commune, a facility in
/// them, an active user of that facility (password stored the way AccountController.Login checks
/// it) with API permission and grants for the given routes (every [PhanQuyenApi] route when none
/// is given), signed in through POST /auth on the started site. Names are unique per call.
/// </summary>
public class JobSite
{
    /// <summary>The site's own address, as the site's token settings give it (tests/App.config).</summary>
    public static readonly string Url = "http://" + ConfigurationManager.AppSettings["OAUTH_URL"] + ":" + ConfigurationManager.AppSettings["OAUTH_PORT"];
    public const string MatKhau = "Niis@2024";
    private static readonly HttpClient Http = new HttpClient();
    private static int _seq;

    public string Name, UserName, Email, Phone, Token;
    public decimal UserId;
    public int CoSoId, HuyenId, XaId;
    public short TinhId;

    /// <summary>A signed-in user. hinhThuc is the facility's level (2 province, 3 district, 4 commune); trangThai 1 is active.</summary>
    public static JobSite Create(string[] routes = null, short hinhThuc = 4, short phanLoai = 1, short trangThai = 1, short? vaiTro = 1)
    {
        var site = New(routes, hinhThuc, phanLoai, trangThai, vaiTro);
        var login = Send(HttpMethod.Post, "auth", new { usr = site.UserName, pwd = MatKhau }, null);
        if (login.Code != 100) throw new InvalidOperationException("POST /auth: " + login.Json);
        site.Token = (string)login.Json["data"]["token"];
        return site;
    }

    /// <summary>The same rows as Create, not signed in.</summary>
    public static JobSite New(string[] routes = null, short hinhThuc = 4, short phanLoai = 1, short trangThai = 1, short? vaiTro = 1)
    {
        var s = new JobSite { Name = "job" + DateTime.Now.ToString("HHmmssfff") + "_" + ++_seq };
        s.UserName = s.Name;
        s.Email = s.Name + "@niis.test";
        s.Phone = "09" + (DateTime.Now.Ticks / 1000 % 100000000).ToString("D8");
        using (var db = new Entities())
        {
            db.Database.Connection.Open();
            s.TinhId = (short)Insert(db, "INSERT INTO TINH (MATINH, TENTINH, IS_ACTIVE, GEO_CODE) VALUES (:a, :b, 0, :c)", s.Name, "Tinh " + s.Name, "T" + s.Name);
            s.HuyenId = (int)Insert(db, "INSERT INTO HUYEN (MAHUYEN, TINH_ID, TENHUYEN, IS_ACTIVE, GEO_CODE) VALUES (:a, :b, :c, 0, :d)", s.Name, s.TinhId, "Huyen " + s.Name, "H" + s.Name);
            s.XaId = (int)Insert(db, "INSERT INTO XA (MAXA, HUYEN_ID, TENXA, IS_ACTIVE, GEO_CODE) VALUES (:a, :b, :c, 0, :d)", s.Name, s.HuyenId, "Xa " + s.Name, "X" + s.Name);
            s.CoSoId = (int)Insert(db, @"INSERT INTO COSOTIEMCHUNG (MACOSO, TENCOSO, DIACHI, DIENTHOAI, EMAIL, TINH_ID, HUYEN_ID, XA_ID, PHANLOAI, HINHTHUC, IS_ACTIVE, NGAYTAO)
                VALUES (:a, :b, :c, :d, :e, :f, :g, :h, :i, :j, 0, SYSDATE)", s.Name, "Co so " + s.Name, "Dia chi " + s.Name, s.Phone, s.Email, s.TinhId, s.HuyenId, s.XaId, phanLoai, hinhThuc);
            s.UserId = Insert(db, @"INSERT INTO DM_NGUOIDUNG (TENDANGNHAP, MATKHAU, MAHOA_MK, THUAT_TOAN, TRANGTHAI, DM_VAITRO_ID, COSO_ID, EMAIL, DIENTHOAI, IS_ACTIVE, PHANQUYEN_API, NGAYTAO)
                VALUES (:a, :b, :c, :d, :e, :f, :g, :h, :i, 0, 1, SYSDATE)", s.UserName, NiisApiGateway.FwCore.VtEncodeData.Encode_Data(MatKhau + "salt1"), "salt1",
                Business.CommonHelper.Constant.THUAT_TOAN.MD5_SHA1, trangThai, vaiTro, s.CoSoId, s.Email, s.Phone);
            foreach (var route in routes ?? AllRoutes())
            {
                var apiId = db.Database.SqlQuery<int>("SELECT API_ID FROM DM_API WHERE LINK_API = :a AND IS_ACTIVE = 0", new OracleParameter("a", route)).FirstOrDefault();
                if (apiId == 0)
                    apiId = (int)Insert(db, "INSERT INTO DM_API (TEN_API, LINK_API, NHOM_ID, IS_ACTIVE, NGAY_TAO) VALUES (:a, :b, 0, 0, SYSDATE)", route, route);
                Insert(db, "INSERT INTO DM_NGUOIDUNG_API (API_ID, NGUOIDUNG_ID, IS_ACTIVE, NGAY_TAO, NGUOITAO) VALUES (:a, :b, 0, SYSDATE, 1)", apiId, s.UserId);
            }
        }
        return s;
    }

    /// <summary>Every LINK_API that a [PhanQuyenApi] of the site asks for.</summary>
    public static string[] AllRoutes()
    {
        var link = typeof(PhanQuyenApi).GetField("_linkApi", BindingFlags.NonPublic | BindingFlags.Instance);
        return typeof(PhanQuyenApi).Assembly.GetTypes().SelectMany(t => t.GetMethods())
            .SelectMany(m => m.GetCustomAttributes<PhanQuyenApi>()).Select(a => (string)link.GetValue(a)).Distinct().ToArray();
    }

    /// <summary>Runs one INSERT (binds in the order they stand) and gives the number the database gave the row.</summary>
    public static long Insert(Entities db, string sql, params object[] values)
    {
        db.Database.ExecuteSqlCommand(sql, values.Select((v, i) => new OracleParameter("p" + i, v ?? DBNull.Value)).ToArray());
        return db.Database.SqlQuery<long>("SELECT LAST_INSERT_ID()").First();
    }

    public Reply Get(string route) { return Send(HttpMethod.Get, route, null, Token); }
    public Reply Post(string route, object body) { return Send(HttpMethod.Post, route, body, Token); }
    public Reply Put(string route, object body) { return Send(HttpMethod.Put, route, body, Token); }
    public Reply Delete(string route, object body = null) { return Send(HttpMethod.Delete, route, body, Token); }

    public static Reply Send(HttpMethod method, string route, object body, string token)
    {
        var request = new HttpRequestMessage(method, Url + "/" + route.TrimStart('/'));
        if (body != null)
            request.Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        if (token != null)
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        var response = Http.SendAsync(request).Result;
        var text = response.Content.ReadAsStringAsync().Result;
        JObject json = null;
        // numbers as decimal: ids past 2^53 (the database numbers past others' explicit ids) stay exact
        try { json = JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { FloatParseHandling = FloatParseHandling.Decimal }); }
        catch (JsonException) { }
        return new Reply { Status = response.StatusCode, Json = json, Text = text };
    }

    public class Reply
    {
        public HttpStatusCode Status;
        public JObject Json;
        public string Text;
        /// <summary>The envelope's code (JsonResultObject.Code), -1 without one.</summary>
        public int Code { get { return (int?)Json?["code"] ?? -1; } }
        public JToken Data { get { return Json?["data"]; } }
    }
}
