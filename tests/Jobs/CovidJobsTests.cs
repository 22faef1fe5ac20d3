/*
 * Drives the COVID listing, login and intake routes over HTTP, and each test builds its own data
 * through NewPlan before checking replies and table contents. NewPlan stores one person in both
 * person tables under one shared id, then adds an open one-day plan, one list entry and one
 * session staff member. The health-record id and the person code come from a static counter, so
 * plans made in one run do not collide. Order matters in the intake tests: reception moves the
 * list entry's TRANG_THAI from 0 to 1, screening moves it to 2, and a recorded shot makes later
 * screenings fail.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Model.TCMR;
using NiisApiGateway.Resources;
using Oracle.ManagedDataAccess.Client;
using Xunit;

// DanhSachDoiTuongTiemCovidController and the three health-record (HSSK) intake controllers over
// HTTP against the started site (scripts/start.sh), with a COVID plan (type 4) listing one person.
public class CovidJobsTests
{
    /// <summary>
    /// Seeded from the clock in microseconds (Ticks are 100 ns units, divided by 10) and kept to at
    /// most 12 digits by the modulo. Every NewPlan pre-increments it, so within one run each plan
    /// gets a distinct health-record id and person code.
    /// </summary>
    private static long _hssk = DateTime.Now.Ticks / 10 % 1000000000000;

    /// <summary>
    /// Ids of the rows NewPlan inserts, kept so tests can post to the routes and query the tables
    /// for them. Ma is the person code that the listing and the lookup route match on.
    /// </summary>
    private class Plan { public long DoiTuongId, KeHoachId, ChiTietId, DsttId, Hssk; public string Ma; }

    /// <summary>An open plan of the site's facility with one session staff member, listing one person (in DOI_TUONG_2 and, under the same id, DOI_TUONG_2_COVID with a health-record id).</summary>
    private static Plan NewPlan(JobSite site, short loai = 4, short done = 0)
    {
        // The code joins the site name and the counter, so it is unique per plan and tells apart
        // plans of different sites.
        var p = new Plan { Hssk = ++_hssk, Ma = "DT" + site.Name + "_" + _hssk };
        using (var db = new Entities())
        {
            // An explicitly opened connection stays open for the context's lifetime, so all the
            // inserts below run on one connection.
            db.Database.Connection.Open();
            const string doiTuong = @" (MA_DOI_TUONG, HO_TEN, NGAY_SINH, GIOI_TINH, XA_ID, HUYEN_ID, TINH_ID, IS_ACTIVE, HSSK_ID, DOI_TUONG_2_ID)
                VALUES (:a, :b, TO_DATE('01/05/1990', 'dd/mm/yyyy'), 1, :c, :d, :e, 0, :f, :g)";
            // The next id is taken above the maximum of both person tables, so the same value is
            // free in each. For example, with maxima 40 and 55 the id is 56, and both rows below
            // use it.
            p.DoiTuongId = db.Database.SqlQuery<long>("SELECT GREATEST((SELECT NVL(MAX(DOI_TUONG_2_ID), 0) FROM DOI_TUONG_2), (SELECT NVL(MAX(DOI_TUONG_2_ID), 0) FROM DOI_TUONG_2_COVID)) + 1 FROM DUAL").First();
            // The same column list and values go into both tables, so the COVID row and the
            // general row describe one person with one id and one health-record id.
            foreach (var table in new[] { "DOI_TUONG_2", "DOI_TUONG_2_COVID" })
                JobSite.Insert(db, "INSERT INTO " + table + doiTuong, p.Ma, "Ho ten " + site.Name, site.XaId, site.HuyenId, site.TinhId, p.Hssk, p.DoiTuongId);
            // LOAI_KE_HOACH defaults to 4 and DONE to 0, which is the plan kind and state the
            // listing route shows. Tests pass done 1 or loai 1 to get plans it leaves out.
            // IS_ACTIVE 0 is the value these tests use for live rows.
            p.KeHoachId = JobSite.Insert(db, @"INSERT INTO KE_HOACH_TIEM (NGAY_BAT_DAU, SO_NGAY_TIEM, CO_SO_ID, IS_ACTIVE, DONE, LOAI_KE_HOACH, DIA_DIEM_TIEM, HINH_THUC_TIEM_CHUNG)
                VALUES (TO_DATE('02/09/2024', 'dd/mm/yyyy'), 1, :a, 0, :b, :c, :d, 1)", site.CoSoId, done, loai, "Dia diem " + site.Name);
            p.ChiTietId = JobSite.Insert(db, "INSERT INTO KE_HOACH_TIEM_CHI_TIET (THU_TU_NGAY_TIEM, NGAY_DU_DINH_TIEM, KE_HOACH_TIEM_ID, IS_ACTIVE) VALUES (1, SYSDATE, :a, 0)", p.KeHoachId);
            // TRANG_THAI starts at 0. The intake tests expect 1 after a reception and 2 after a
            // screening of a received entry.
            p.DsttId = JobSite.Insert(db, "INSERT INTO DANH_SACH_TRE_TIEM (KE_HOACH_TIEM_CHI_TIET_ID, DOI_TUONG_ID, THOI_GIAN_TIEM, IS_ACTIVE, TRANG_THAI) VALUES (:a, :b, 1, 0, 0)", p.ChiTietId, p.DoiTuongId);
            var canBo = JobSite.Insert(db, "INSERT INTO CAN_BO (TEN_CAN_BO, CO_SO_ID, IS_ACTIVE) VALUES (:a, :b, 0)", "Can bo " + site.Name, site.CoSoId);
            // VAI_TRO 2 links the staff member to the plan. The listing test expects exactly this
            // one name in ds_can_bo.
            JobSite.Insert(db, "INSERT INTO THANH_PHAN_BUOI_TIEM (CAN_BO_ID, KE_HOACH_TIEM_ID, VAI_TRO, IS_ACTIVE) VALUES (:a, :b, 2, 0)", canBo, p.KeHoachId);
        }
        return p;
    }

    /// <summary>
    /// Returns the first column of the first row, or default(T) when there is no row. The
    /// parameters are named p0, p1 and so on while the SQL uses :a, :b, so the values must be given
    /// in the order the placeholders appear.
    /// </summary>
    private static T Sql<T>(string sql, params object[] values)
    {
        using (var db = new Entities())
            return db.Database.SqlQuery<T>(sql, values.Select((v, i) => new OracleParameter("p" + i, v)).ToArray()).FirstOrDefault();
    }

    /// <summary>The field names an intake's "missing fields" message lists.</summary>
    private static string Missing(JobSite.Reply r)
    {
        // The message text is read as a string from the reply's JSON.
        var message = (string)r.Json["message"];
        // Keeps only what follows the first colon and collapses any run of whitespace to one
        // space, so "...: a  b c" gives "a b c". With no colon, IndexOf returns -1 and the whole
        // message is kept.
        return string.Join(" ", message.Substring(message.IndexOf(':') + 1).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Builds a screening body for the plan's person and plan. The default date has the "dd/MM/yyyy
    /// HH:mm" shape that the route accepts, and tests override it to check refusal.
    /// </summary>
    private static object Screening(Plan p, decimal temperature, string examinationDate = "02/09/2024 09:45")
    {
        return new { examinationDate = examinationDate, personalId = p.Hssk, planIdTC = p.KeHoachId, doctorid = 7, isDiseases = 0, isallergyHistory = 1,
            allergyHistory = "penicillin", injectionEligible = 1, bodyTemperature = temperature, pulse = 80, bloodPressureMax = 120, bloodPressureMin = 80, breath = 18, spo2Score = 98 };
    }

    [Fact]
    public void DsDoiTuongTiemCovid_ListsThePeopleOfOpenCovidPlans_WithTheSessionStaff()
    {
        var site = JobSite.Create(new string[0]);
        var p = NewPlan(site);
        // Without a token the listing route answers 401 at the HTTP level, before any business
        // code is returned.
        Assert.Equal(HttpStatusCode.Unauthorized, JobSite.Send(HttpMethod.Get, "ds_doi_tuong_tiem_covid", null, null).Status);
        var r = site.Get("ds_doi_tuong_tiem_covid");
        Assert.Equal(100, r.Code);
        // Single both finds the new person among the facility's other listed people and checks
        // that the person is listed only once.
        var row = r.Data.Single(d => (string)d["ma_doi_tuong"] == p.Ma);
        // Plan ids come back as strings while hssk_id comes back as a number, so the casts differ.
        Assert.Equal(p.KeHoachId.ToString(), (string)row["ke_hoach_tiem_id"]);
        Assert.Equal(p.ChiTietId.ToString(), (string)row["ke_hoach_tiem_chi_tiet_id"]);
        Assert.Equal(p.Hssk, (long)row["hssk_id"]);
        Assert.Equal("Can bo " + site.Name, (string)row["ds_can_bo"].Single()["ho_ten_can_bo"]);
    }

    [Fact]
    public void DsDoiTuongTiemCovid_ById_FindsThePersonsPlanEntry()
    {
        var site = JobSite.Create(new string[0]);
        var p = NewPlan(site);
        var r = site.Get("ds_doi_tuong_tiem_covid/" + p.Ma);
        Assert.Equal(100, r.Code);
        Assert.Equal(p.DoiTuongId, (long)r.Data["doi_tuong_2_id"]);
        Assert.Equal("Dia diem " + site.Name, (string)r.Data["dia_diem_tiem"]);
    }

    [Fact]
    public void DsDoiTuongTiemCovid_ListsNeitherFinishedNorOtherPlans_WhileTheLookupFindsFinishedOnes()
    {
        var site = JobSite.Create(new string[0]);
        // A finished plan of the right kind, and an open plan of another kind (1), with one person
        // each.
        var finished = NewPlan(site, done: 1);
        var other = NewPlan(site, loai: 1);
        var list = site.Get("ds_doi_tuong_tiem_covid").Data.Select(d => (string)d["ma_doi_tuong"]).ToList();
        Assert.DoesNotContain(finished.Ma, list);
        Assert.DoesNotContain(other.Ma, list);
        // The lookup by code still finds a person whose plan is finished.
        Assert.Equal(finished.DoiTuongId, (long)site.Get("ds_doi_tuong_tiem_covid/" + finished.Ma).Data["doi_tuong_2_id"]);
        // For a plan of another kind, the lookup succeeds with code 100 but returns null data
        // rather than an error.
        var none = site.Get("ds_doi_tuong_tiem_covid/" + other.Ma);
        Assert.Equal(100, none.Code);
        Assert.Null(none.Data);
    }

    [Fact]
    public void GetToken_IssuesATokenWithTheAccountsFacility()
    {
        var site = JobSite.New(new string[0]);
        var r = JobSite.Send(HttpMethod.Post, "getToken", new { usr = site.UserName, pwd = JobSite.MatKhau }, null);
        Assert.Equal(100, r.Code);
        Assert.Equal(site.CoSoId, (int)r.Data["user_info"]["co_so"]["co_so_id"]);
        // Storing the reply's token on the site makes the following lookup prove that this token
        // is accepted.
        site.Token = (string)r.Data["token"];
        Assert.Equal(100, site.Get("ds_doi_tuong_tiem_covid/none").Code);
    }

    [Fact]
    public void LayToken_IssuesTheTokenTheIntakeTakes_AndTheOtherTwoLoginsAnswerUnderTheirControllers()
    {
        var site = JobSite.New(new string[0]);
        var p = NewPlan(site);
        // All three login routes answer with the same reply shape. The token from the last one,
        // lay_token, is kept for the reception post.
        foreach (var route in new[] { "api/NhanAPITienDonCovidTuHSSK/Login", "api/NhanApiKetQuaTiemCovidTuAppHSSK/Login", "lay_token" })
        {
            var r = JobSite.Send(HttpMethod.Post, route, new { usr = site.UserName, pwd = JobSite.MatKhau }, null);
            Assert.Equal(100, r.Code);
            Assert.Equal(site.UserId, (decimal)r.Data["user_info"]["nguoi_dung_id"]);
            site.Token = (string)r.Data["token"];
        }
        Assert.Equal(100, site.Post("nhan_tiep_don", new { ngay_tiep_don = "02/09/2024 08:30", can_bo_tiep_don_id = 7, hssk_id = p.Hssk, ke_hoach_tiem_id = p.KeHoachId }).Code);
        // Each login adds one history row for the user name, so three logins give 3 rows for this
        // new account.
        Assert.Equal(3, Sql<int>("SELECT COUNT(*) FROM LICH_SU_DANG_NHAP_2 WHERE TENDANGNHAP = :a", site.UserName));
    }

    [Fact]
    public void CovidLogins_RefuseMissingFieldsWrongPasswordsAndInactiveAccounts()
    {
        // The account is created with trangThai 0, so correct credentials reach the
        // inactive-account check.
        var site = JobSite.New(new string[0], trangThai: 0);
        foreach (var route in new[] { "getToken", "lay_token", "api/NhanAPITienDonCovidTuHSSK/Login", "api/NhanApiKetQuaTiemCovidTuAppHSSK/Login" })
        {
            Func<string, string, JobSite.Reply> login = (usr, pwd) => JobSite.Send(HttpMethod.Post, route, new { usr, pwd }, null);
            // An empty password is refused as missing information before any credential check.
            Assert.Equal(NiisResources.ERROR_LACK_OF_INFO, (string)login(site.UserName, "").Json["message"]);
            // A wrong password and an unknown user name both give 201. Only the correct pair on
            // the inactive account gives 401.
            Assert.Equal(201, login(site.UserName, JobSite.MatKhau + "x").Code);
            Assert.Equal(201, login(site.UserName + "x", JobSite.MatKhau).Code);
            Assert.Equal(401, login(site.UserName, JobSite.MatKhau).Code);
        }
    }

    [Fact]
    public void NhanTiepDon_RecordsTheReception_AndMarksTheListEntryReceived()
    {
        var site = JobSite.Create(new string[0]);
        var p = NewPlan(site);
        var r = site.Post("nhan_tiep_don", new { ngay_tiep_don = "02/09/2024 08:30", can_bo_tiep_don_id = 7, hssk_id = p.Hssk, ke_hoach_tiem_id = p.KeHoachId });
        Assert.Equal(100, r.Code);
        // The stored reception time must equal the posted "02/09/2024 08:30" read as
        // day/month/year with a 24-hour clock.
        Assert.Equal(new DateTime(2024, 9, 2, 8, 30, 0), Sql<DateTime>("SELECT NGAY_TIEP_DON FROM TIEP_DON WHERE DOI_TUONG_ID = :a AND KE_HOACH_TIEM_ID = :b AND CAN_BO_TIEP_DON = 7", p.DoiTuongId, p.KeHoachId));
        Assert.Equal(1, Sql<short>("SELECT TRANG_THAI FROM DANH_SACH_TRE_TIEM WHERE DANH_SACH_TRE_TIEM_ID = :a", p.DsttId));
    }

    [Fact]
    public void NhanTiepDon_UpdatesARepeatedReception_NamesMissingFields_AndFailsForUnknownRecords()
    {
        var site = JobSite.Create(new string[0]);
        var p = NewPlan(site);
        site.Post("nhan_tiep_don", new { ngay_tiep_don = "02/09/2024 08:30", can_bo_tiep_don_id = 7, hssk_id = p.Hssk, ke_hoach_tiem_id = p.KeHoachId });
        // Posting the same person and plan again with another time and staff member succeeds.
        Assert.Equal(100, site.Post("nhan_tiep_don", new { ngay_tiep_don = "02/09/2024 09:15", can_bo_tiep_don_id = 8, hssk_id = p.Hssk, ke_hoach_tiem_id = p.KeHoachId }).Code);
        Assert.Equal(1, Sql<int>("SELECT COUNT(*) FROM TIEP_DON WHERE DOI_TUONG_ID = :a AND CAN_BO_TIEP_DON = 8 AND NGAY_TIEP_DON = TO_DATE('02/09/2024 09:15', 'dd/mm/yyyy hh24:mi')", p.DoiTuongId));
        // The second reception replaced the first instead of adding a row, so exactly one row
        // remains with the later values.
        Assert.Equal(1, Sql<int>("SELECT COUNT(*) FROM TIEP_DON WHERE DOI_TUONG_ID = :a", p.DoiTuongId));

        var missing = site.Post("nhan_tiep_don", new { hssk_id = p.Hssk });
        Assert.Equal(500, missing.Code);
        // With only hssk_id given, the three other fields are named in this order. The second one
        // is named can_bo_tiep_don, not the body key can_bo_tiep_don_id.
        Assert.Equal("ke_hoach_tiem_id can_bo_tiep_don ngay_tiep_don", Missing(missing));
        // Adding 1000000 gives a health-record id that matches no person, and the route fails with
        // the generic server message.
        var unknown = site.Post("nhan_tiep_don", new { ngay_tiep_don = "02/09/2024 08:30", can_bo_tiep_don_id = 7, hssk_id = p.Hssk + 1000000, ke_hoach_tiem_id = p.KeHoachId });
        Assert.Equal(NiisResources.ERROR_SERVER, (string)unknown.Json["message"]);
    }

    [Fact]
    public void NhanKhamSangLoc_RecordsTheScreeningTwice_AndMarksTheReceivedEntryScreened()
    {
        var site = JobSite.Create(new string[0]);
        var p = NewPlan(site);
        site.Post("nhan_tiep_don", new { ngay_tiep_don = "02/09/2024 08:30", can_bo_tiep_don_id = 7, hssk_id = p.Hssk, ke_hoach_tiem_id = p.KeHoachId });
        // a date in another format is refused, not stored as the first day of year 1
        Assert.Equal(HttpStatusCode.BadRequest, site.Post("nhan_kham_sang_loc", Screening(p, 36.8m, "2024-09-02 09:45")).Status);
        // Nothing was stored for the refused date, so the later counts start from zero.
        Assert.Equal(0, Sql<int>("SELECT COUNT(*) FROM KHAM_SANG_LOC WHERE DOI_TUONG_ID = :a", p.DoiTuongId));
        Assert.Equal(100, site.Post("nhan_kham_sang_loc", Screening(p, 36.8m)).Code);
        // One screening post stores two rows, with PHAN_LOAI 1 and 5. LISTAGG in PHAN_LOAI order
        // joins them to "1,5".
        Assert.Equal("1,5", Sql<string>("SELECT LISTAGG(CAST(PHAN_LOAI AS INT), ',') WITHIN GROUP (ORDER BY PHAN_LOAI) FROM KHAM_SANG_LOC WHERE DOI_TUONG_ID = :a AND KE_HOACH_TIEM_ID = :b AND HUYET_AP = '120/80' AND THAN_NHIET = 36.8 AND CAN_BO_KHAM_SANG_LOC_ID = 7", p.DoiTuongId, p.KeHoachId));
        // Because the entry was received first, the screening moves it from 1 to 2.
        Assert.Equal(2, Sql<short>("SELECT TRANG_THAI FROM DANH_SACH_TRE_TIEM WHERE DANH_SACH_TRE_TIEM_ID = :a", p.DsttId));
    }

    [Fact]
    public void NhanKhamSangLoc_LeavesAnEntryNotReceived_UpdatesAnExistingScreening_AndTakesNoneAfterTheShot()
    {
        var site = JobSite.Create(new string[0]);
        var p = NewPlan(site);
        site.Post("nhan_kham_sang_loc", Screening(p, 36.8m));
        // Without a prior reception, a screening leaves the list entry at 0.
        Assert.Equal(0, Sql<short>("SELECT TRANG_THAI FROM DANH_SACH_TRE_TIEM WHERE DANH_SACH_TRE_TIEM_ID = :a", p.DsttId));
        Assert.Equal(100, site.Post("nhan_kham_sang_loc", Screening(p, 37.5m)).Code);
        Assert.Equal(1, Sql<int>("SELECT COUNT(*) FROM KHAM_SANG_LOC WHERE DOI_TUONG_ID = :a AND THAN_NHIET = 37.5", p.DoiTuongId));
        // The second screening updated the existing pair: one row now has 37.5, and the total is
        // still the 2 rows of one post.
        Assert.Equal(2, Sql<int>("SELECT COUNT(*) FROM KHAM_SANG_LOC WHERE DOI_TUONG_ID = :a", p.DoiTuongId));

        site.Post("ket_qua_doi_tuong_tiem_covid", new { doi_tuong_id = p.DoiTuongId, ke_hoach_tiem_id = p.KeHoachId, lo_vacxin = "LOT1", vacxin_id = 5, ngay_tiem = "2024-09-02T11:00:00", co_so_id = site.CoSoId });
        // Once a shot result is recorded for the person and plan, a further screening fails with
        // 500 and stores nothing.
        Assert.Equal(HttpStatusCode.InternalServerError, site.Post("nhan_kham_sang_loc", Screening(p, 38.5m)).Status);
        Assert.Equal(0, Sql<int>("SELECT COUNT(*) FROM KHAM_SANG_LOC WHERE DOI_TUONG_ID = :a AND THAN_NHIET = 38.5", p.DoiTuongId));
    }

    [Fact]
    public void KetQuaDoiTuongTiemCovid_RecordsTheShotAsGiven()
    {
        var site = JobSite.Create(new string[0]);
        var p = NewPlan(site);
        var r = site.Post("ket_qua_doi_tuong_tiem_covid", new { doi_tuong_id = p.DoiTuongId, ke_hoach_tiem_id = p.KeHoachId, lo_vacxin = "LOT1", vacxin_id = 5, ngay_tiem = "2024-09-02T11:00:00", co_so_id = site.CoSoId, mui_tiem_id = 1 });
        Assert.Equal(100, r.Code);
        // The shot is stored as an active history row with TRANG_THAI_MUI_TIEM 2, matched on the
        // posted lot, vaccine and facility.
        Assert.Equal(2, Sql<short>("SELECT TRANG_THAI_MUI_TIEM FROM LICH_SU_TIEM_2 WHERE DOI_TUONG_ID = :a AND KE_HOACH_TIEM_ID = :b AND LO_VACXIN = 'LOT1' AND VACXIN_ID = 5 AND CO_SO_ID = :c AND IS_ACTIVE = 0", p.DoiTuongId, p.KeHoachId, site.CoSoId));

        var missing = site.Post("ket_qua_doi_tuong_tiem_covid", new { doi_tuong_id = p.DoiTuongId, ke_hoach_tiem_id = p.KeHoachId, vacxin_id = 5 });
        Assert.Equal(500, missing.Code);
        // Fields are named in this order, even though only vacxin_id of the required ones plus the
        // ids were sent.
        Assert.Equal("lo_vacxin ngay_tiem co_so_id", Missing(missing));
    }
}
