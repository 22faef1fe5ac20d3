/*
 * Drives the vaccination-history routes over HTTP and checks both the JSON replies and the rows
 * they leave in Oracle. Each test calls Given to build a fresh site, a subject born a year ago, a
 * vaccine, an antigen and one given dose linked to that antigen. It then reaches the subject
 * through its MA_DOI_TUONG code in the URL. The private helpers write rows straight into the
 * tables, so the routes find them already present. Sql reads single values back to confirm what a
 * call stored, changed or left alone. Reply code 100 is success, 500 a refusal, and 301 a refusal
 * raised only when warnings are asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using Newtonsoft.Json.Linq;
using NiisApiGateway.Resources;
using Oracle.ManagedDataAccess.Client;
using Xunit;

// LichSuTiemController over HTTP against the started site (scripts/start.sh): a subject, vaccines,
// antigens and doses inserted first, with the rows of JobSite.
public class LichSuTiemJobsTests
{
    /// <summary>
    /// Runs one insert through JobSite.Insert on a context that is disposed at once, so each helper
    /// call opens a fresh connection. Its return value is what the tests use as the new row's id.
    /// </summary>
    private static long Insert(string sql, params object[] values)
    {
        using (var db = new Entities())
        {
            db.Database.Connection.Open();
            return JobSite.Insert(db, sql, values);
        }
    }

    /// <summary>
    /// Binds the values in order as p0, p1 and so on, and returns the first row's value. With no
    /// row, FirstOrDefault gives default(T), for example 0 for int or null for string.
    /// </summary>
    private static T Sql<T>(string sql, params object[] values)
    {
        using (var db = new Entities())
            return db.Database.SqlQuery<T>(sql, values.Select((v, i) => new OracleParameter("p" + i, v)).ToArray()).FirstOrDefault();
    }

    /// <summary>An active subject living and registered in the site's commune, born on the given date.</summary>
    public static long DoiTuong(JobSite site, string ma, DateTime ngaySinh, short gioiTinh = 1)
    {
        // Sets both the living and the registered commune to the site's, so the site can see the
        // subject. IS_ACTIVE 0 marks a live row; a deleted dose turns 1.
        return Insert(@"INSERT INTO DOI_TUONG_2 (MA_DOI_TUONG, HO_TEN, NGAY_SINH, GIOI_TINH, TINH_ID, HUYEN_ID, XA_ID, TINH_DANG_KY_ID, HUYEN_DANG_KY_ID, XA_DANG_KY_ID, IS_ACTIVE)
            VALUES (:a, :b, :c, :d, :e, :f, :g, :h, :i, :j, 0)", ma, "Tre " + ma, ngaySinh, gioiTinh, site.TinhId, site.HuyenId, site.XaId, site.TinhId, site.HuyenId, site.XaId);
    }

    private static int Vacxin(string ten, int covid = 0)
    {
        // A COVID flag of 1 gives a vaccine that the plain dose route refuses and the COVID route
        // accepts.
        return (int)Insert("INSERT INTO VACXIN_2 (TEN_VACXIN, IS_ACTIVE, COVID) VALUES (:a, 0, :b)", ten, covid);
    }

    private static long Mui(long doiTuongId, int vacxinId, short stt, DateTime ngay, JobSite site, short trangThai = 2, long? keHoachTiemId = null)
    {
        // Status 2 is the state the dose check counts as given; a status-3 row reads as not given.
        // NGUOI_TAO is the site's user, which decides whose dose that user may delete.
        // KE_HOACH_TIEM_ID is how the screening route finds a dose's examination.
        return Insert(@"INSERT INTO LICH_SU_TIEM_2 (DOI_TUONG_ID, VACXIN_ID, THU_TU_MUI_TIEM, NGAY_TIEM, TRANG_THAI_MUI_TIEM, LOAI_CO_SO_TIEM, CO_SO_ID, NGUOI_TAO, KE_HOACH_TIEM_ID, IS_ACTIVE)
            VALUES (:a, :b, :c, :d, :e, 0, :f, :g, :h, 0)", doiTuongId, vacxinId, stt, ngay, trangThai, site.CoSoId, site.UserId, keHoachTiemId);
    }

    /// <summary>
    /// Carries the ids Given creates, so a test can build URLs from Ma and compare replies with Id,
    /// Vacxin, KhangNguyen and Mui1.
    /// </summary>
    private class Subject
    {
        public JobSite Site;
        public string Ma;
        public long Id;
        public int Vacxin;
        public short KhangNguyen;
        public long Mui1;
    }

    /// <summary>A signed-in user, a subject born a year ago, a vaccine with one antigen and its first dose.</summary>
    private static Subject Given()
    {
        // Every name and code below is built from Site.Name, which lets a test pick out its own
        // rows among those of other tests.
        var s = new Subject { Site = JobSite.Create() };
        s.Ma = "DT" + s.Site.Name;
        // A birth date one year back is what the date checks compare against: a dose two years
        // back falls before birth and is refused.
        s.Id = DoiTuong(s.Site, s.Ma, DateTime.Today.AddYears(-1));
        s.Vacxin = Vacxin("Vacxin " + s.Site.Name);
        s.KhangNguyen = (short)Insert("INSERT INTO KHANGNGUYEN (TENKHANGNGUYEN, IS_ACTIVE) VALUES (:a, 0)", "KN " + s.Site.Name);
        // The first dose is ten months back at 08:00, after the birth date. Tests that later move
        // it or compare its time rely on this value.
        s.Mui1 = Mui(s.Id, s.Vacxin, 1, DateTime.Today.AddMonths(-10).AddHours(8), s.Site);
        // Links the dose to the antigen as antigen dose 1, on the same date; this link row is what
        // the antigen route lists.
        Insert("INSERT INTO LICH_SU_TIEM_KHANG_NGUYEN (LICH_SU_TIEM_ID, KHANG_NGUYEN_ID, STT, DOI_TUONG_ID, NGAY_TIEM) VALUES (:a, :b, 1, :c, :d)",
            s.Mui1, s.KhangNguyen, s.Id, DateTime.Today.AddMonths(-10).AddHours(8));
        return s;
    }

    [Fact]
    public void XemLichSuTiemVacXin_ListsTheSubjectsDoses()
    {
        var s = Given();
        var r = s.Site.Get("lich_su_tiem/" + s.Ma + "/vacxin");
        Assert.Equal(100, r.Code);
        var mui = Assert.Single(r.Data);
        Assert.Equal(s.Mui1, (long)mui["lich_su_tiem_id"]);
        Assert.Equal("Vacxin " + s.Site.Name, (string)mui["ten_vacxin"]);
        Assert.Equal("Co so " + s.Site.Name, (string)mui["co_so_tiem_chung"]);
        // In the format string the digits 0 and 8 are not specifiers and are copied as text. The
        // pattern therefore yields 08:00 followed by day/month/year, the form the route uses for
        // dates.
        Assert.Equal(DateTime.Today.AddMonths(-10).ToString("08:00 dd/MM/yyyy"), (string)mui["ngay_tiem"]);
        // A code no subject has, made by prefixing "khong", is answered with 500.
        Assert.Equal(500, s.Site.Get("lich_su_tiem/khong" + s.Ma + "/vacxin").Code);
    }

    [Fact]
    public void XemLichSuTiemKhangNguyen_ListsTheAntigenDoses()
    {
        var s = Given();
        var r = s.Site.Get("lich_su_tiem/" + s.Ma + "/khang_nguyen");
        Assert.Equal(100, r.Code);
        var kn = Assert.Single(r.Data);
        Assert.Equal(s.KhangNguyen, (int)kn["khang_nguyen_id"]);
        Assert.Equal("KN " + s.Site.Name, (string)kn["ten_khang_nguyen"]);
        Assert.Equal(1, (int)kn["thu_tu_mui_tiem"]);
    }

    [Fact]
    public void XemLichSuTiemVacxinKhangNguyen_GivesBothLists()
    {
        var s = Given();
        // Without a suffix the route answers with one object holding both lists: doses under
        // LichSuTiem and antigen doses under TienSuBenh.
        var r = s.Site.Get("lich_su_tiem/" + s.Ma);
        Assert.Equal(100, r.Code);
        Assert.Equal(s.Mui1, (long)Assert.Single(r.Data["LichSuTiem"])["lich_su_tiem_id"]);
        Assert.Equal(s.KhangNguyen, (int)Assert.Single(r.Data["TienSuBenh"])["khang_nguyen_id"]);
        Assert.Equal(500, s.Site.Get("lich_su_tiem/khong" + s.Ma).Code);
    }

    /// <summary>A reaction of the given kind (parent 2 ordinary, 3 severe), numbered past the codes the program gives a meaning (1 to 14).</summary>
    private static long PhanUng(string moTa, short cha)
    {
        // Chooses the id as the highest existing id plus one, but never below 100, so codes 1 to
        // 14 stay free. An empty table gives GREATEST(1, 100) = 100; a highest id of 120 gives
        // 121.
        Insert("INSERT INTO PHAN_UNG_SAU_TIEM (PHAN_UNG_SAU_TIEM_ID, MO_TA, PHAN_UNG_CHA_ID, IS_ACTIVE) SELECT GREATEST(NVL(MAX(PHAN_UNG_SAU_TIEM_ID), 0) + 1, 100), :a, :b, 0 FROM PHAN_UNG_SAU_TIEM", moTa, cha);
        // The id is read back by its description, so each description must be unique;
        // FirstOrDefault takes whichever row comes first.
        return Sql<long>("SELECT PHAN_UNG_SAU_TIEM_ID FROM PHAN_UNG_SAU_TIEM WHERE MO_TA = :a", moTa);
    }

    private static object Dose(Subject s, short stt, string ngay, object phanUng = null, int? vacxin = null)
    {
        // Builds the JSON body of a dose at the subject's site. phan_ung_sau_tiem stays null
        // unless a reaction is passed, and vacxin overrides the subject's vaccine.
        return new { vacxin_id = vacxin ?? s.Vacxin, trang_thai = 2, ngay_tiem = ngay, thu_tu_mui_tiem = stt, loai_co_so = 0, co_so_id = s.Site.CoSoId, lo_vacxin = "LO1", phan_ung_sau_tiem = phanUng };
    }

    [Fact]
    public void ThemLichSuTiem_AddsTheDose_AndReadsItBack()
    {
        var s = Given();
        var ngay = DateTime.Today.AddMonths(-8).ToString("09:30 dd/MM/yyyy");
        var r = s.Site.Post("lich_su_tiem/" + s.Ma + "/vacxin", Dose(s, 2, ngay));
        Assert.Equal(100, r.Code);
        var id = (long)r.Data["lich_su_tiem_id"];
        Assert.Equal(ngay, (string)r.Data["ngay_tiem"]);
        Assert.Equal("Co so " + s.Site.Name, (string)r.Data["co_so_tiem_chung"]);
        // No reaction was sent, and the reply reports reaction type 1.
        Assert.Equal(1, (int)r.Data["phan_ung_sau_tiem"]["loai_phan_ung"]);
        // Confirms the stored row belongs to this subject and names the site's user as its
        // creator.
        Assert.Equal(2, Sql<int>("SELECT THU_TU_MUI_TIEM FROM LICH_SU_TIEM_2 WHERE LICH_SU_TIEM_ID = :a AND DOI_TUONG_ID = :b AND NGUOI_TAO = :c", id, s.Id, s.Site.UserId));
    }

    [Fact]
    public void ThemLichSuTiemCovid_AddsTheDoseOfTheHealthRecordsSubject()
    {
        var s = Given();
        // Takes the clock ticks modulo 10^12 to get an id of at most twelve digits. For example,
        // ticks of 638123456789012345 give 456789012345.
        var hssk = DateTime.Now.Ticks % 1000000000000;
        // the subject's COVID record (same DOI_TUONG_2_ID), found by its health-record id
        Insert("INSERT INTO DOI_TUONG_2_COVID (DOI_TUONG_2_ID, MA_DOI_TUONG, NGAY_SINH, TINH_ID, HUYEN_ID, XA_ID, HSSK_ID, IS_ACTIVE) VALUES (:a, :b, :c, :d, :e, :f, :g, 0)",
            s.Id, s.Ma, DateTime.Today.AddYears(-1), s.Site.TinhId, s.Site.HuyenId, s.Site.XaId, hssk);
        // The COVID route is keyed by the health-record id, not by the subject code, and resolves
        // it to the subject through DOI_TUONG_2_COVID.
        var r = s.Site.Post("lich_su_tiem_covid/" + hssk + "/vacxin", Dose(s, 1, DateTime.Today.AddDays(-3).ToString("10:00 dd/MM/yyyy")));
        Assert.Equal(100, r.Code);
        Assert.Equal(s.Id, (long)r.Data["doi_tuong_id"]);
        // Doses added through this route come back with hinh_thuc_tiem_chung 3.
        Assert.Equal(3, (int)r.Data["hinh_thuc_tiem_chung"]);
        // a COVID vaccine is what this route is for
        var covid = s.Site.Post("lich_su_tiem_covid/" + hssk + "/vacxin", Dose(s, 1, DateTime.Today.AddDays(-2).ToString("10:00 dd/MM/yyyy"), vacxin: Vacxin("Covid " + s.Ma, 1)));
        Assert.Equal(100, covid.Code);
        // hssk + 1 has no COVID record, so the route answers 500.
        Assert.Equal(500, s.Site.Post("lich_su_tiem_covid/" + (hssk + 1) + "/vacxin", Dose(s, 1, DateTime.Today.ToString("10:00 dd/MM/yyyy"))).Code);
    }

    [Fact]
    public void CapNhatLichSuTiem_RewritesTheDose()
    {
        var s = Given();
        var ngay = DateTime.Today.AddMonths(-9).ToString("07:15 dd/MM/yyyy");
        // lich_su_tiem_id in the body picks the dose to rewrite; the new lot LO2 is how the test
        // sees the change in the table.
        var body = new { lich_su_tiem_id = s.Mui1, vacxin_id = s.Vacxin, trang_thai = 2, ngay_tiem = ngay, thu_tu_mui_tiem = 1, loai_co_so = 0, co_so_id = s.Site.CoSoId, lo_vacxin = "LO2" };
        var r = s.Site.Put("lich_su_tiem/" + s.Ma + "/vacxin", body);
        Assert.Equal(100, r.Code);
        Assert.Equal(ngay, (string)r.Data["ngay_tiem"]);
        Assert.Equal("LO2", Sql<string>("SELECT LO_VACXIN FROM LICH_SU_TIEM_2 WHERE LICH_SU_TIEM_ID = :a", s.Mui1));
    }

    [Fact]
    public void CapNhatLichSuTiem_SavesTheDose_WhenNoActiveRowHasTheId()
    {
        var s = Given();
        // An id a million past the first dose matches no active row. The route still answers 100
        // and stores the body as a live row with lot LO3.
        var body = new { lich_su_tiem_id = s.Mui1 + 1000000, vacxin_id = s.Vacxin, trang_thai = 2, ngay_tiem = DateTime.Today.AddMonths(-9).ToString("07:15 dd/MM/yyyy"),
            thu_tu_mui_tiem = 2, loai_co_so = 0, co_so_id = s.Site.CoSoId, lo_vacxin = "LO3" };
        var r = s.Site.Put("lich_su_tiem/" + s.Ma + "/vacxin", body);
        Assert.Equal(100, r.Code);
        Assert.Equal(1, Sql<int>("SELECT COUNT(*) FROM LICH_SU_TIEM_2 WHERE DOI_TUONG_ID = :a AND LO_VACXIN = 'LO3' AND IS_ACTIVE = 0", s.Id));
        Assert.Equal("LO3", (string)r.Data["lo_vacxin"]);
    }

    [Fact]
    public void CapNhatPhanUngSauTiem_RecordsTheReaction()
    {
        var s = Given();
        // Parent 2 makes this an ordinary reaction, so it is sent under phan_ung_thong_thuong with
        // type 2.
        var phanUng = PhanUng("Sot " + s.Site.Name, 2);
        var ngay = DateTime.Today.AddMonths(-10).ToString("20:00 dd/MM/yyyy");
        var r = s.Site.Post("lich_su_tiem/" + s.Ma + "/vacxin/" + s.Mui1 + "/phan_ung_sau_tiem",
            new { loai_phan_ung = 2, phan_ung_thong_thuong = new { ngay_phan_ung = ngay, ket_qua = new[] { new { ma_ket_qua = phanUng } } } });
        Assert.Equal(100, r.Code);
        // Data[0] is the first dose, since Given's subject has only that one dose.
        var pu = s.Site.Get("lich_su_tiem/" + s.Ma + "/vacxin").Data[0]["phan_ung_sau_tiem"];
        Assert.Equal(2, (int)pu["loai_phan_ung"]);
        Assert.Equal("Sot " + s.Site.Name, (string)pu["phan_ung_thong_thuong"]["ket_qua"][0]["ten_ket_qua"]);
        // A dose id no row has is refused with 500.
        Assert.Equal(500, s.Site.Post("lich_su_tiem/" + s.Ma + "/vacxin/" + (s.Mui1 + 1000000) + "/phan_ung_sau_tiem", new { loai_phan_ung = 1 }).Code);
    }

    [Fact]
    public void XemThongTinKhamSangLoc_GivesTheScreeningOfTheDosesPlan()
    {
        var s = Given();
        // Adding the milliseconds gives a plan id from 900000 to 900999, apart from the 800000
        // range of the newborn screening test.
        var keHoach = 900000 + DateTime.Now.Millisecond;
        var mui = Mui(s.Id, s.Vacxin, 2, DateTime.Today.AddMonths(-5), s.Site, keHoachTiemId: keHoach);
        // The examination matches the dose through the subject and the same plan id; PHAN_LOAI 5
        // comes with the first question and eligibility set.
        var ksl = Insert("INSERT INTO KHAM_SANG_LOC (DOI_TUONG_ID, KE_HOACH_TIEM_ID, PHAN_LOAI, NGAY_KHAM_SANG_LOC, CAU_HOI_1, DU_DIEU_KIEN_TIEM, IS_ACTIVE) VALUES (:a, :b, 5, :c, 1, 1, 0)",
            s.Id, keHoach, DateTime.Today.AddMonths(-5));
        var r = s.Site.Get("lich_su_tiem/" + s.Ma + "/vacxin/" + mui + "/kham_sang_loc");
        Assert.Equal(100, r.Code);
        Assert.Equal(ksl, (long)r.Data["KHAM_SANG_LOC_ID"]);
        Assert.Equal(500, s.Site.Get("lich_su_tiem/khong" + s.Ma + "/vacxin/" + mui + "/kham_sang_loc").Code);
    }

    [Fact]
    public void XoaLichSuTiem_DeletesTheUsersOwnDose()
    {
        var s = Given();
        // The dose to delete is named in the query string, not in a body.
        var r = s.Site.Delete("lich_su_tiem/" + s.Ma + "/vacxin?lich_su_tiem_id=" + s.Mui1);
        Assert.Equal(100, r.Code);
        // The row is kept with IS_ACTIVE set to 1, so a second delete of the same id finds no live
        // dose and gets 500.
        Assert.Equal(1, Sql<int>("SELECT IS_ACTIVE FROM LICH_SU_TIEM_2 WHERE LICH_SU_TIEM_ID = :a", s.Mui1));
        Assert.Equal(500, s.Site.Delete("lich_su_tiem/" + s.Ma + "/vacxin?lich_su_tiem_id=" + s.Mui1).Code);
    }

    [Fact]
    public void KiemTraMuiTiem_TellsWhichSubjectsHaveTheDose()
    {
        var s = Given();
        // Results come back in the order of ds_ma_doi_tuong: 1 for the subject holding dose 1 of
        // the vaccine, 0 for the unknown code.
        var r = s.Site.Post("lich_su_tiem/kiem_tra_mui_tiem", new { ds_ma_doi_tuong = new[] { s.Ma, "khong" + s.Ma }, vacxin_id = s.Vacxin, thu_tu_mui_tiem = 1 });
        Assert.Equal(100, r.Code);
        Assert.Equal(1, (int)r.Data[0]["trang_thai_mui_tiem"]);
        Assert.Equal(0, (int)r.Data[1]["trang_thai_mui_tiem"]);
    }

    /// <summary>
    /// Checks the code, 500 unless told otherwise, and returns the messages from Data as strings,
    /// or an empty list when Data is null.
    /// </summary>
    private static List<string> Refused(JobSite.Reply r, int code = 500)
    {
        Assert.Equal(code, r.Code);
        return r.Data?.Select(x => (string)x).ToList() ?? new List<string>();
    }

    [Fact]
    public void ThemLichSuTiem_RefusesDosesTheRulesForbid_AndWritesNothing()
    {
        var s = Given();
        var url = "lich_su_tiem/" + s.Ma + "/vacxin";
        var homQua = DateTime.Today.AddDays(-1).ToString("08:00 dd/MM/yyyy");
        Func<object, List<string>> post = body => Refused(s.Site.Post(url, body));
        // A COVID vaccine is refused on the plain route even though the rest of the body is valid.
        Assert.Contains(NiisResources.IMMUNIZATION_RECORD_COVID_VACCINE_IS_NOT_ALLOWED,
            post(new { vacxin_id = Vacxin("Covid " + s.Site.Name, covid: 1), trang_thai = 2, ngay_tiem = homQua, loai_co_so = 0, co_so_id = s.Site.CoSoId }));
        Assert.Contains(NiisResources.IMMUNIZATION_RECORD_INVALID_STATUS, post(new { vacxin_id = s.Vacxin, trang_thai = 9, ngay_tiem = homQua }));
        // Only the "HH:mm dd/MM/yyyy" form is read; an ISO date is refused as badly formatted.
        Assert.Contains(NiisResources.IMMUNIZATION_RECORD_INVALID_OCCURRENCE_DATE_FORMAT, post(new { vacxin_id = s.Vacxin, trang_thai = 2, ngay_tiem = "2024-01-01" }));
        Assert.Contains(NiisResources.IMMUNIZATION_RECORD_OCCURRENCE_DATE_SHOULD_NOT_BE_AFTER_CURRENT_DATE,
            post(Dose(s, 2, DateTime.Today.AddDays(1).ToString("08:00 dd/MM/yyyy"))));
        // Two years back is before the birth date set one year back by Given.
        Assert.Contains(NiisResources.IMMUNIZATION_RECORD_OCCURRENCE_DATE_SHOULD_BE_AFTER_BIRTHDATE,
            post(Dose(s, 2, DateTime.Today.AddYears(-2).ToString("08:00 dd/MM/yyyy"))));
        // Type 2 needs its phan_ung_thong_thuong block, which this body leaves out.
        Assert.Contains(NiisResources.IMMUNIZATION_RECORD_NORMAL_REACTION_INFORMATION_IS_REQUIRED, post(Dose(s, 2, homQua, new { loai_phan_ung = 2 })));
        // The reaction, two days back, comes before the dose given yesterday.
        Assert.Contains(NiisResources.IMMUNIZATION_RECORD_REACTION_DATE_SHOULD_NOT_BE_BEFORE_OCCURRENCE_DATE,
            post(Dose(s, 2, homQua, new { loai_phan_ung = 4, phan_ung_khac = new { ngay_phan_ung = DateTime.Today.AddDays(-2).ToString("08:00 dd/MM/yyyy") } })));
        Assert.Contains(NiisResources.IMMUNIZATION_RECORD_INVALID_REACTION_TYPE, post(Dose(s, 2, homQua, new { loai_phan_ung = 9 })));
        // With loai_co_so 7 and no co_so_id, the reply carries the generic server-error message in
        // its JSON rather than a list of rules.
        var r = s.Site.Post(url, new { vacxin_id = s.Vacxin, trang_thai = 2, ngay_tiem = homQua, thu_tu_mui_tiem = 2, loai_co_so = 7 });
        Assert.Equal(NiisResources.ERROR_SERVER, (string)Assert.IsType<JObject>(r.Json)["message"]);
        Assert.Equal(NiisResources.ERROR_NOT_EXIST_OBJECT, (string)s.Site.Post("lich_su_tiem/khong" + s.Ma + "/vacxin", Dose(s, 2, homQua)).Json["message"]);
        // A count of one is Given's dose alone, so no refused request wrote a row.
        Assert.Equal(1, Sql<int>("SELECT COUNT(*) FROM LICH_SU_TIEM_2 WHERE DOI_TUONG_ID = :a", s.Id));
    }

    [Fact]
    public void ThemLichSuTiem_WithWarning_RefusesARepeatedDoseAndADoseAheadOfItsTurn()
    {
        var s = Given();
        // canh_bao=true turns on the order checks, which answer 301 with their message.
        var url = "lich_su_tiem/" + s.Ma + "/vacxin?canh_bao=true";
        var ngay = DateTime.Today.AddMonths(-6).ToString("08:00 dd/MM/yyyy");
        // Dose 1 of this vaccine already exists from Given.
        Assert.Equal(new[] { "Đối tượng đã có mũi 1 của vắc xin này" }, Refused(s.Site.Post(url, Dose(s, 1, ngay)), 301));
        // Dose 3 is refused because dose 2 is still missing; dose 2 itself is the next in turn and
        // is accepted.
        Assert.Equal(new[] { "Đối tượng chưa có mũi 2 của vắc xin này" }, Refused(s.Site.Post(url, Dose(s, 3, ngay)), 301));
        Assert.Equal(100, s.Site.Post(url, Dose(s, 2, ngay)).Code);
    }

    [Fact]
    public void Reactions_AreKeptWithTheirTreatment_AndReplacedWhole()
    {
        var s = Given();
        var sot = PhanUng("Sot " + s.Site.Name, 2);
        var soc = PhanUng("Soc " + s.Site.Name, 3);
        var ngay = DateTime.Today.AddMonths(-6);
        var r = s.Site.Post("lich_su_tiem/" + s.Ma + "/vacxin", Dose(s, 2, ngay.ToString("08:00 dd/MM/yyyy"),
            new { loai_phan_ung = 2, phan_ung_thong_thuong = new { ngay_phan_ung = ngay.ToString("10:00 dd/MM/yyyy"), ket_qua = new[] { new { ma_ket_qua = sot } } } }));
        Assert.Equal(100, r.Code);
        var pu = r.Data["phan_ung_sau_tiem"];
        Assert.Equal(2, (int)pu["loai_phan_ung"]);
        Assert.Equal(ngay.ToString("10:00 dd/MM/yyyy"), (string)pu["phan_ung_thong_thuong"]["ngay_phan_ung"]);
        Assert.Equal("Sot " + s.Site.Name, (string)pu["phan_ung_thong_thuong"]["ket_qua"][0]["ten_ket_qua"]);

        var id = (long)r.Data["lich_su_tiem_id"];
        // Posting to a dose's reaction route replaces the ordinary reaction with a severe one
        // carrying its current state, treatment and places of treatment.
        Assert.Equal(100, s.Site.Post("lich_su_tiem/" + s.Ma + "/vacxin/" + id + "/phan_ung_sau_tiem", new
        {
            loai_phan_ung = 3,
            phan_ung_nang = new
            {
                ngay_phan_ung = ngay.ToString("11:00 dd/MM/yyyy"), ket_qua = new[] { new { ma_ket_qua = soc } }, tinh_trang_hien_tai = 4, ghi_chu_tinh_trang_hien_tai = "On dinh",
                xu_tri_sau_tiem = 1, noi_xu_tri = new object[] { new { noi_xu_tri_id = 2, cach_xu_tri = "Truyen dich" }, new { noi_xu_tri_id = 6, ten_noi_xu_tri = "Nha rieng" } }
            }
        }).Code);
        // The subject now has two doses, so the new one is found by id rather than by position.
        pu = s.Site.Get("lich_su_tiem/" + s.Ma + "/vacxin").Data.Single(x => (long)x["lich_su_tiem_id"] == id)["phan_ung_sau_tiem"];
        Assert.Equal(3, (int)pu["loai_phan_ung"]);
        var nang = pu["phan_ung_nang"];
        // Only the severe result remains; the ordinary one sent with the dose is gone.
        Assert.Equal(soc, (long)Assert.Single(nang["ket_qua"])["ma_ket_qua"]);
        Assert.Equal("On dinh", (string)nang["ghi_chu_tinh_trang_hien_tai"]);
        Assert.Equal(1, (int)nang["xu_tri_sau_tiem"]);
        // The second place was sent with ten_noi_xu_tri, yet its text is read back from
        // cach_xu_tri.
        Assert.Equal(new[] { "Truyen dich", "Nha rieng" }, nang["noi_xu_tri"].Select(x => (string)x["cach_xu_tri"]));
    }

    [Fact]
    public void XoaLichSuTiem_TakesOnlyTheUsersOwnDose_AndRenumbersTheRest()
    {
        var s = Given();
        // Linking the vaccine to the antigen lets the antigen history follow the vaccine's doses
        // after renumbering.
        Insert("INSERT INTO VACXIN_KHANG_NGUYEN (VACXIN_ID, KHANG_NGUYEN_ID, IS_ACTIVE) VALUES (:a, :b, 0)", s.Vacxin, s.KhangNguyen);
        var mui2 = Mui(s.Id, s.Vacxin, 2, DateTime.Today.AddMonths(-8), s.Site);
        // A dose created at another site belongs to another user, so the subject's site may not
        // delete it.
        var khac = Mui(s.Id, s.Vacxin, 3, DateTime.Today.AddMonths(-6), JobSite.New(new string[0]));
        Assert.Equal(500, s.Site.Delete("lich_su_tiem/" + s.Ma + "/vacxin?lich_su_tiem_id=" + khac).Code);

        Assert.Equal(100, s.Site.Delete("lich_su_tiem/" + s.Ma + "/vacxin?lich_su_tiem_id=" + s.Mui1).Code);
        // Deleting dose 1 shifts the later doses down: dose 2 becomes 1, and the other user's dose
        // 3 becomes 2.
        Assert.Equal(1, Sql<int>("SELECT THU_TU_MUI_TIEM FROM LICH_SU_TIEM_2 WHERE LICH_SU_TIEM_ID = :a", mui2));
        Assert.Equal(2, Sql<int>("SELECT THU_TU_MUI_TIEM FROM LICH_SU_TIEM_2 WHERE LICH_SU_TIEM_ID = :a", khac));
        // The antigen history now lists the two remaining doses numbered 1 and 2; the deleted
        // dose's antigen row is no longer listed.
        var kn = s.Site.Get("lich_su_tiem/" + s.Ma + "/khang_nguyen").Data.OrderBy(x => (int)x["thu_tu_mui_tiem"]).ToList();
        Assert.Equal(new[] { mui2, khac }, kn.Select(x => (long)x["lich_su_tiem_id"]));
        Assert.Equal(new[] { 1, 2 }, kn.Select(x => (int)x["thu_tu_mui_tiem"]));
    }

    [Fact]
    public void KiemTraMuiTiem_CountsOnlyGivenDoses_PrefersTheVaccine_AndNeedsItsFields()
    {
        var s = Given();
        Mui(s.Id, s.Vacxin, 2, DateTime.Today.AddMonths(-8), s.Site, trangThai: 3);
        Func<object, JToken> check = body => s.Site.Post("lich_su_tiem/kiem_tra_mui_tiem", body).Data[0];
        // Dose 2 exists with status 3, which does not count as given.
        Assert.Equal(0, (int)check(new { ds_ma_doi_tuong = new[] { s.Ma }, vacxin_id = s.Vacxin, thu_tu_mui_tiem = 2 })["trang_thai_mui_tiem"]);
        Assert.Equal(1, (int)check(new { ds_ma_doi_tuong = new[] { s.Ma }, khang_nguyen_id = s.KhangNguyen, thu_tu_mui_tiem = 1 })["trang_thai_mui_tiem"]);
        // With both a vaccine and an antigen given, the vaccine decides. The new vaccine has no
        // doses, so the answer is 0 even though the antigen has dose 1.
        Assert.Equal(0, (int)check(new { ds_ma_doi_tuong = new[] { s.Ma }, vacxin_id = Vacxin("Khac " + s.Site.Name), khang_nguyen_id = s.KhangNguyen, thu_tu_mui_tiem = 1 })["trang_thai_mui_tiem"]);
        // An empty code list and no vaccine, antigen or dose number give all three messages, in
        // this order.
        Assert.Equal(new[] { NiisResources.IMMUNIZATION_RECORD_OBJECT_IDS_ARE_REQUIRED, NiisResources.IMMUNIZATION_RECORD_VACCINE_OR_ANTIGEN_IS_REQUIRED, NiisResources.IMMUNIZATION_RECORD_DOSE_NUMBER_IS_REQUIRED },
            Refused(s.Site.Post("lich_su_tiem/kiem_tra_mui_tiem", new { ds_ma_doi_tuong = new string[0] })));
    }

    [Fact]
    public void XemThongTinKhamSangLoc_ShapesANewbornsScreening_AndGivesNothingForADoseWithoutAPlan()
    {
        var s = Given();
        var keHoach = 800000 + DateTime.Now.Millisecond;
        var mui = Mui(s.Id, s.Vacxin, 2, DateTime.Today.AddMonths(-11), s.Site, keHoachTiemId: keHoach);
        // PHAN_LOAI 4 is stored without the question columns.
        Insert("INSERT INTO KHAM_SANG_LOC (DOI_TUONG_ID, KE_HOACH_TIEM_ID, PHAN_LOAI, NGAY_KHAM_SANG_LOC, IS_ACTIVE) VALUES (:a, :b, 4, :c, 0)", s.Id, keHoach, DateTime.Today.AddMonths(-11));
        var r = s.Site.Get("lich_su_tiem/" + s.Ma + "/vacxin/" + mui + "/kham_sang_loc");
        Assert.Equal(4, (int)r.Data["PHAN_LOAI"]);
        // NOI_DUNG comes back as a JSON string whose own PHAN_LOAI matches the row's.
        Assert.Equal(4, (int)JObject.Parse((string)r.Data["NOI_DUNG"])["PHAN_LOAI"]);
        // The first dose has no plan id, so the route answers 100 with null data instead of
        // refusing.
        r = s.Site.Get("lich_su_tiem/" + s.Ma + "/vacxin/" + s.Mui1 + "/kham_sang_loc");
        Assert.Equal(100, r.Code);
        Assert.Null(r.Data);
    }

    [Fact]
    public void CapNhatLichSuTiem_NeedsTheDoseId_AndADateAfterBirth()
    {
        var s = Given();
        var url = "lich_su_tiem/" + s.Ma + "/vacxin";
        // A body without lich_su_tiem_id is refused; only the code is checked here.
        Refused(s.Site.Put(url, Dose(s, 1, DateTime.Today.ToString("08:00 dd/MM/yyyy"))));
        Assert.Contains(NiisResources.IMMUNIZATION_RECORD_OCCURRENCE_DATE_SHOULD_BE_AFTER_BIRTHDATE, Refused(s.Site.Put(url,
            new { lich_su_tiem_id = s.Mui1, vacxin_id = s.Vacxin, trang_thai = 2, ngay_tiem = DateTime.Today.AddYears(-2).ToString("08:00 dd/MM/yyyy"), thu_tu_mui_tiem = 1, loai_co_so = 0, co_so_id = s.Site.CoSoId })));
        // The refused update left the first dose at its original date and hour.
        Assert.Equal(DateTime.Today.AddMonths(-10).AddHours(8), Sql<DateTime>("SELECT NGAY_TIEM FROM LICH_SU_TIEM_2 WHERE LICH_SU_TIEM_ID = :a", s.Mui1));
    }
}
