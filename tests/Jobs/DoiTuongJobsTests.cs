/*
 * Runs the subject endpoints end to end: create, update, view, delete, pregnancy history, search,
 * paged sync and the COVID variants. Each test first calls NewArea for its own site, district,
 * commune, facility code and search word, so codes and index matches cannot collide across tests.
 * Fixture rows go straight into Oracle through Exec, Insert, Subject and Pregnancy, and requests
 * go through JobSite. Outcomes are read back with Sql, from the MongoDB audit and booking
 * collections, and from the SMS message log. Writes that the program makes after it answers are
 * polled with Wait rather than read once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using DAL.Mongo;
using DAL.Mongo.DoiTuong;
using Model.TCMR;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using NiisApiGateway.Resources;
using Oracle.ManagedDataAccess.Client;
using Xunit;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;

// DoiTuongController over HTTP against the started site (scripts/start.sh), with the rows of JobSite
// and a district and commune numbered as the subject rules want (commune / 100 = district,
// district / 100 = province). Searches go to the Elasticsearch stand-in that the program's own sync
// fills; audits go to the MongoDB stand-in, follow-ups to the SMS stand-in.
public class DoiTuongJobsTests
{
    private static readonly string[] Routes = { "doi_tuong", "doi_tuong/{ma_doi_tuong}", "doi_tuong/{ma_doi_tuong}/lich_su_mang_thai",
        "doi_tuong/{ma_doi_tuong}/lich_su_mang_thai/{lich_su_mang_thai_id}", "doi_tuong/tim_kiem", "doi_tuong/dong_bo" };

    /// <summary>
    /// One test's own data: its site, the district and commune ids NewArea created for it, and its
    /// search word.
    /// </summary>
    private class Area
    {
        public JobSite Site;
        public int Huyen, Xa;
        /// <summary>Letters only, unique: a name word the search index can match.</summary>
        public string Word;
    }

    /// <summary>A signed-in user whose facility (MA_CSKCB = its name) stands in a new district and commune of its province.</summary>
    private static Area NewArea()
    {
        var s = JobSite.Create(Routes);
        // Huyen = TinhId·100 + 1 keeps district / 100 = province, e.g. province 12 gives district
        // 1201. Word maps each digit of the site name to a letter from 'b' ('0') to 'k' ('9') and
        // drops every other character, so a name whose digits are 407 yields "fbi".
        var a = new Area { Site = s, Huyen = s.TinhId * 100 + 1, Word = new string(s.Name.Where(char.IsDigit).Select(c => (char)('b' + c - '0')).ToArray()) };
        // Commune = district·100 + 1, e.g. 120101, so commune / 100 gives the district back.
        a.Xa = a.Huyen * 100 + 1;
        // The H-, X- and T-prefixed GSO codes are what the COVID portal and booking tests send in
        // their registration fields, and they resolve back to these rows and their names.
        Exec("INSERT INTO HUYEN (HUYEN_ID, MAHUYEN, TINH_ID, TENHUYEN, IS_ACTIVE, GSO_ID) VALUES (:a, :b, :c, :d, 0, :e)", a.Huyen, s.Name, s.TinhId, "Huyen " + s.Name, "H" + s.Name);
        Exec("INSERT INTO XA (XA_ID, MAXA, HUYEN_ID, TENXA, IS_ACTIVE, GSO_ID) VALUES (:a, :b, :c, :d, 0, :e)", a.Xa, s.Name, a.Huyen, "Xa " + s.Name, "X" + s.Name);
        Exec("UPDATE TINH SET GSO_ID = :a WHERE TINH_ID = :b", "T" + s.Name, s.TinhId);
        // Moves the site's facility into the new commune and gives it the site name as MA_CSKCB,
        // which the booking test sends as ma_coso_kcb_dat_tiem and on which the address-based
        // create test depends.
        Exec("UPDATE COSOTIEMCHUNG SET HUYEN_ID = :a, XA_ID = :b, MA_CSKCB = :c WHERE COSO_ID = :d", a.Huyen, a.Xa, s.Name, s.CoSoId);
        return a;
    }

    /// <summary>
    /// Values bind as p0, p1, … in argument order; a null becomes DBNull.Value, which Pregnancy
    /// needs when there is no NGAY_SINH_EM_BE.
    /// </summary>
    private static void Exec(string sql, params object[] values)
    {
        using (var db = new Entities())
            db.Database.ExecuteSqlCommand(sql, values.Select((v, i) => new OracleParameter("p" + i, v ?? DBNull.Value)).ToArray());
    }

    /// <summary>
    /// Returns the first row mapped to T, or default(T) when the query finds none.
    /// </summary>
    private static T Sql<T>(string sql, params object[] values)
    {
        using (var db = new Entities())
            return db.Database.SqlQuery<T>(sql, values.Select((v, i) => new OracleParameter("p" + i, v)).ToArray()).FirstOrDefault();
    }

    /// <summary>
    /// The connection is opened before JobSite.Insert runs, and its result is what Subject uses as
    /// DOI_TUONG_2_ID.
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
    /// Shared by every test of the class; Interlocked.Increment keeps parallel calls from drawing
    /// the same number.
    /// </summary>
    private static int _serial;

    /// <summary>A live subject row of the area (code = commune, birth year, serial), as the API's own writes leave it.</summary>
    private static (long id, string ma) Subject(Area a, string hoTen, DateTime ngaySinh, short gioiTinh, string nguonSua = "api", string ma = null)
    {
        // The serial is 5000 + n % 5000, always four digits in 5000–9999 (n 1 gives 5001, n 5000
        // gives 5000), so a code is commune + year + serial, e.g. 12010120205001, and never equals
        // the 0001 codes that the API's own creates are expected to receive.
        ma = ma ?? a.Xa + ngaySinh.Year.ToString() + (5000 + Interlocked.Increment(ref _serial) % 5000).ToString("D4");
        // MA_DINH_DANH is the code's last 12 characters, which the duplicate test reuses as a
        // national id. NGUON_SUA defaults to 'api', the value that delete requires, and null
        // leaves it empty. The mother's name, phone and NGUOI_CHAM_SOC 1 are fixed here and come
        // back as the only caregiver.
        var id = Insert(@"INSERT INTO DOI_TUONG_2 (MA_DOI_TUONG, HO_TEN, HO_TEN_EN, NGAY_SINH, GIOI_TINH, TINH_ID, HUYEN_ID, XA_ID, TINH_DANG_KY_ID, HUYEN_DANG_KY_ID, XA_DANG_KY_ID,
            TEN_ME, NAM_SINH_ME, DIEN_THOAI_ME, NGUOI_CHAM_SOC, SO_DIEN_THOAI, MA_DINH_DANH, CO_SO_ID, NGUOI_TAO, NGAY_TAO, NGUON_TAO, NGUON_SUA, NGUNG_THEO_DOI, IS_ACTIVE)
            VALUES (:a, :b, :c, :d, :e, :f, :g, :h, :i, :j, :k, 'Tran Thi Me', 1970, '0987000111', 1, '0912000111', :l, :m, :n, SYSDATE, 'api', :o, 0, 0)",
            ma, hoTen, hoTen.ToLower(), ngaySinh, gioiTinh, a.Site.TinhId, a.Huyen, a.Xa, a.Site.TinhId, a.Huyen, a.Xa, ma.Substring(ma.Length - 12), a.Site.CoSoId, a.Site.UserId, nguonSua);
        return (id, ma);
    }

    /// <summary>A live pregnancy record, numbered from the sequence the program numbers them with.</summary>
    private static decimal Pregnancy(long doiTuongId, short lan, DateTime ngayMangThai, short trangThai, DateTime? ngaySinhEmBe)
    {
        // The id is drawn from the sequence before the insert, so the caller knows it without
        // reading the row back.
        var id = Sql<decimal>("SELECT LICH_SU_MANG_THAI_SEQ.NEXTVAL FROM DUAL");
        Exec("INSERT INTO LICH_SU_MANG_THAI (LICH_SU_MANG_THAI_ID, DOI_TUONG_ID, LAN_MANG_THAI, NGAY_MANG_THAI, TRANG_THAI, NGAY_SINH_EM_BE, IS_ACTIVE) VALUES (:a, :b, :c, :d, :e, :f, 0)",
            id, doiTuongId, lan, ngayMangThai, trangThai, ngaySinhEmBe);
        return id;
    }

    /// <summary>
    /// cmnd is passed per call ("0" + commune, "1" + commune, …) so children of one area don't
    /// share a national id. The one caregiver, named "tran thi " + Word and marked as default, is
    /// what fills TEN_ME and what the mother-name search finds.
    /// </summary>
    private static object Child(Area a, string hoTen, string ngaySinh, string cmnd)
    {
        return new
        {
            ho_ten = hoTen, ngay_sinh = ngaySinh, gioi_tinh = 0, so_dien_thoai = "0912345678", cmnd,
            ho_khau_tinh_id = a.Site.TinhId, ho_khau_huyen_id = a.Huyen, ho_khau_xa_id = a.Xa,
            tam_tru_tinh_id = a.Site.TinhId, tam_tru_huyen_id = a.Huyen, tam_tru_xa_id = a.Xa,
            ds_nguoi_cham_soc = new[] { new { ho_ten = "tran thi " + a.Word, nam_sinh = 1990, so_dien_thoai = "0987654321", quan_he = 1, mac_dinh = 1 } }
        };
    }

    /// <summary>Waits for what the program writes after it has answered (index sync, audits).</summary>
    private static T Wait<T>(Func<T> read, Func<T, bool> done)
    {
        // Reads up to 51 times, 100 ms apart (about 5 s), and returns the last read even if done
        // never held, so the caller's asserts report the failure.
        var r = read();
        for (int i = 0; i < 50 && !done(r); i++) { Thread.Sleep(100); r = read(); }
        return r;
    }

    private static List<DATA_AUDIT> Audits(JobSite site, string table, decimal rowId)
    {
        // Limited to the site's user name, so audits that other tests write for equal row ids
        // don't count.
        return Wait(() => new MongoDbRepository<DATA_AUDIT>().Collection.Find(x => x.CHANGED_TABLE == table && x.ROW_ID == rowId && x.CHANGED_BY_USER == site.UserName).ToList(), l => l.Count > 0);
    }

    /// <summary>The phones of the subject that the SMS job service was asked to follow (the SMS stand-in records the calls).</summary>
    private static List<string> SmsFollowUps(decimal doiTuongId)
    {
        // The SMS client's configured endpoint supplies the host; the log at /messages is XML
        // whose message elements carry an operation attribute and doiTuongId and dienThoai
        // children.
        var address = new Uri(new NiisCore.SmsBrandname.CcApiClient().Endpoint.Address.Uri, "/messages");
        return XDocument.Parse(new WebClient().DownloadString(address)).Root.Elements("message")
            .Where(m => (string)m.Attribute("operation") == "ThemMoiDoiTuongTheoDoi" && m.Element("doiTuongId").Value == doiTuongId.ToString())
            .Select(m => m.Element("dienThoai").Value).ToList();
    }

    private static JobSite.Reply Search(JobSite site, string tuKhoa, int pageSize = 10, int pageNumber = 1)
    {
        return site.Post("doi_tuong/tim_kiem", new { tu_khoa = tuKhoa, page_size = pageSize, page_number = pageNumber });
    }

    [Fact]
    public void ThemMoi_CreatesTheChildWithCodeCaregiverAndFacility_AuditsAndFollowsIt()
    {
        var a = NewArea();
        var r = a.Site.Post("doi_tuong", Child(a, "Nguyen Van " + a.Word, "05/01/2020", "0" + a.Xa));

        Assert.Equal(100, r.Code);
        var ma = (string)r.Data["ma_doi_tuong"];
        // The first subject of a fresh commune born in 2020 gets commune + "2020" + "0001".
        Assert.Equal(a.Xa + "20200001", ma);
        var row = Sql<DOI_TUONG_2>("SELECT * FROM DOI_TUONG_2 WHERE MA_DOI_TUONG = :a", ma);
        // TEN_ME comes from the default caregiver with each word capitalised ("tran thi fbi"
        // becomes "Tran Thi Fbi"); facility and creator are the site's.
        Assert.Equal(("Nguyen Van " + a.Word, "Tran Thi " + char.ToUpper(a.Word[0]) + a.Word.Substring(1), (short?)1, (decimal?)a.Site.CoSoId, (decimal?)a.Site.UserId, "api"),
            (row.HO_TEN, row.TEN_ME, row.NGUOI_CHAM_SOC, row.CO_SO_ID, row.NGUOI_TAO, row.NGUON_TAO));
        // A create writes one audit for the whole row rather than one per column.
        var audit = Assert.Single(Audits(a.Site, "DOI_TUONG_2", row.DOI_TUONG_2_ID));
        Assert.Equal(("Tạo mới", "Toàn bộ"), (audit.NEW_VALUE, audit.CHANGED_COLUMN));
        // The child's own so_dien_thoai is the phone handed to the SMS job service for follow-up.
        Assert.Contains("0912345678", SmsFollowUps(row.DOI_TUONG_2_ID));
    }

    [Fact]
    public void ThemMoi_ByAUserWithoutAFacility_CreatesTheChildAtTheFacilityOfItsAddress()
    {
        var a = NewArea();
        // With no facility on the user, the facility must come from the child's address, which
        // NewArea placed in this commune.
        Exec("UPDATE DM_NGUOIDUNG SET COSO_ID = NULL WHERE DM_NGUOIDUNG_ID = :a", a.Site.UserId);
        var r = a.Site.Post("doi_tuong", Child(a, "Nguyen Van " + a.Word, "05/01/2020", "4" + a.Xa));

        Assert.Equal(100, r.Code);
        Assert.Equal((decimal?)a.Site.CoSoId, Sql<DOI_TUONG_2>("SELECT * FROM DOI_TUONG_2 WHERE MA_DOI_TUONG = :a", (string)r.Data["ma_doi_tuong"]).CO_SO_ID);
    }

    [Fact]
    public void CapNhat_RewritesTheRow_AuditsEachChangedField_AndFollowsTheNewPhone()
    {
        var a = NewArea();
        // nguonSua is null, so the NGUON_SUA 'api' checked later can only come from the update.
        var s = Subject(a, "Nguyen Van Cu", new DateTime(2020, 1, 5), 0, nguonSua: null);
        var body = JObject.FromObject(Child(a, "Nguyen Van Moi", "05/01/2020", "0" + a.Xa));
        body["ma_doi_tuong"] = s.ma;
        // "09" plus the commune's last eight digits, zero-padded, gives a phone unique to this
        // area.
        var phone = "09" + (a.Xa % 100000000).ToString("D8");
        body["so_dien_thoai"] = phone;

        Assert.Equal(100, a.Site.Put("doi_tuong", body).Code);
        var row = Sql<DOI_TUONG_2>("SELECT * FROM DOI_TUONG_2 WHERE DOI_TUONG_2_ID = :a", s.id);
        Assert.Equal(("Nguyen Van Moi", phone, "api", (decimal?)a.Site.UserId), (row.HO_TEN, row.SO_DIEN_THOAI, row.NGUON_SUA, row.NGUOI_SUA));
        // Updates are audited column by column; HO_TEN has exactly one entry, carrying old and new
        // values.
        var hoTen = Audits(a.Site, "DOI_TUONG_2", s.id).Single(x => x.CHANGED_COLUMN == "HO_TEN");
        Assert.Equal(("Nguyen Van Cu", "Nguyen Van Moi"), (hoTen.OLD_VALUE, hoTen.NEW_VALUE));
        Assert.Contains(phone, SmsFollowUps(s.id));
    }

    [Fact]
    public void XemChiTiet_GivesTheSubjectWithPlaceNamesCaregiverAndPregnancies()
    {
        var a = NewArea();
        var s = Subject(a, "Le Thi Hoa", new DateTime(1995, 2, 10), 1);
        // A pregnancy of 01/03/2020, delivered 01/12/2020 with status 3, which the detail must
        // return with dd/MM/yyyy dates.
        Pregnancy(s.id, 1, new DateTime(2020, 3, 1), 3, new DateTime(2020, 12, 1));

        var r = a.Site.Get("doi_tuong/" + s.ma);

        Assert.Equal(100, r.Code);
        // The place names are the "Huyen …", "Xa …" and "Tinh …" texts that NewArea wrote, looked
        // up from the row's ids.
        Assert.Equal(("Le Thi Hoa", "10/02/1995", "Huyen " + a.Site.Name, "Xa " + a.Site.Name, "Tinh " + a.Site.Name),
            ((string)r.Data["ho_ten"], (string)r.Data["ngay_sinh"], (string)r.Data["ho_khau_ten_huyen"], (string)r.Data["tam_tru_ten_xa"], (string)r.Data["tam_tru_ten_tinh"]));
        // The only caregiver is built from the mother fields that Subject fixes.
        var me = Assert.Single(r.Data["ds_nguoi_cham_soc"]);
        Assert.Equal(("Tran Thi Me", 1, 1), ((string)me["ho_ten"], (int)me["quan_he"], (int)me["mac_dinh"]));
        var lan = Assert.Single(r.Data["ds_lich_su_mang_thai"]);
        Assert.Equal(("01/03/2020", "01/12/2020", 3), ((string)lan["ngay_mang_thai"], (string)lan["ngay_sinh_em_be"], (int)lan["trang_thai"]));
    }

    [Fact]
    public void Xoa_DeactivatesTheSubject()
    {
        var a = NewArea();
        var s = Subject(a, "Nguyen Van Xoa", new DateTime(2021, 6, 1), 0);

        Assert.Equal(100, a.Site.Delete("doi_tuong/" + s.ma).Code);
        // Deleting sets IS_ACTIVE to 1 and keeps the row; afterwards the code reads as not
        // existing.
        Assert.Equal((short)1, Sql<short>("SELECT IS_ACTIVE FROM DOI_TUONG_2 WHERE DOI_TUONG_2_ID = :a", s.id));
        Assert.Equal(NiisResources.ERROR_NOT_EXIST_OBJECT, (string)a.Site.Get("doi_tuong/" + s.ma).Json["message"]);
    }

    [Fact]
    public void CovidXemChiTiet_GivesTheCovidSubject()
    {
        var a = NewArea();
        // A code in the commune + year + serial layout for a subject born in 1980; MA_COSO_DUYET
        // is set to the user's name.
        var ma = a.Xa + "1980" + "0001";
        Exec(@"INSERT INTO DOI_TUONG_2_COVID (MA_DOI_TUONG, HO_TEN, NGAY_SINH, GIOI_TINH, TINH_ID, HUYEN_ID, XA_ID, TINH_DANG_KY_ID, HUYEN_DANG_KY_ID, XA_DANG_KY_ID, DT_T_COVID, MA_COSO_DUYET, IS_ACTIVE)
            VALUES (:a, 'Pham Van Covid', :b, 0, :c, :d, :e, :f, :g, :h, 3, :i, 0)", ma, new DateTime(1980, 1, 2), a.Site.TinhId, a.Huyen, a.Xa, a.Site.TinhId, a.Huyen, a.Xa, a.Site.UserName);

        var r = a.Site.Get("doi_tuong_tiem_covid/" + ma);

        Assert.Equal(100, r.Code);
        Assert.Equal(("Pham Van Covid", "02/01/1980", 3, a.Site.UserName, a.Xa),
            ((string)r.Data["ho_ten"], (string)r.Data["ngay_sinh"], (int)r.Data["dt_t_covid"], (string)r.Data["ma_coso_duyet"], (int)r.Data["tam_tru_xa_id"]));
        // One extra digit makes an unknown code, which is answered with reply code 500.
        Assert.Equal(500, a.Site.Get("doi_tuong_tiem_covid/" + ma + "9").Code);
    }

    [Fact]
    public void LichSuMangThai_ListsTheLivePregnanciesInOrder()
    {
        var a = NewArea();
        var s = Subject(a, "Le Thi Lan", new DateTime(1990, 1, 1), 1);
        Pregnancy(s.id, 2, new DateTime(2018, 1, 1), 1, null);
        Pregnancy(s.id, 1, new DateTime(2015, 1, 1), 3, new DateTime(2015, 10, 1));
        // The third pregnancy is inserted and at once deactivated, so it must not be listed.
        Exec("UPDATE LICH_SU_MANG_THAI SET IS_ACTIVE = 1 WHERE LICH_SU_MANG_THAI_ID = :a", Pregnancy(s.id, 3, new DateTime(2020, 1, 1), 1, null));

        var r = a.Site.Get("doi_tuong/" + s.ma + "/lich_su_mang_thai");

        Assert.Equal(100, r.Code);
        // The records were inserted as number 2, then 1; the reply lists 1, then 2, an order that
        // agrees by number and by date here.
        Assert.Equal(new[] { "1 01/01/2015 " + s.ma, "2 01/01/2018 " + s.ma }, r.Data.Select(x => x["lan_mang_thai"] + " " + x["ngay_mang_thai"] + " " + x["ma_doi_tuong"]));
    }

    [Fact]
    public void ThemLichSuMangThai_AddsTheRecord()
    {
        var a = NewArea();
        var s = Subject(a, "Le Thi Mai", new DateTime(1990, 1, 1), 1);

        var r = a.Site.Post("doi_tuong/" + s.ma + "/lich_su_mang_thai", new { ma_doi_tuong = s.ma, lan_mang_thai = 1, ngay_mang_thai = "01/03/2022", trang_thai = 1 });

        Assert.Equal(100, r.Code);
        var id = (decimal)r.Data["lich_su_mang_thai_id"];
        // The new record must be live, carry the given number, and have the site user as
        // NGUOI_TAO.
        Assert.Equal(s.id, Sql<decimal>("SELECT DOI_TUONG_ID FROM LICH_SU_MANG_THAI WHERE LICH_SU_MANG_THAI_ID = :a AND IS_ACTIVE = 0 AND LAN_MANG_THAI = 1 AND NGUOI_TAO = :b", id, a.Site.UserId));
    }

    [Fact]
    public void CapNhatLichSuMangThai_RecordsTheDelivery()
    {
        var a = NewArea();
        var s = Subject(a, "Le Thi Cuc", new DateTime(1990, 1, 1), 1);
        var id = Pregnancy(s.id, 1, new DateTime(2022, 3, 1), 1, null);

        var r = a.Site.Put("doi_tuong/" + s.ma + "/lich_su_mang_thai", new { lich_su_mang_thai_id = id, ma_doi_tuong = s.ma, lan_mang_thai = 1, ngay_mang_thai = "01/03/2022", ngay_sinh_em_be = "01/12/2022", trang_thai = 3 });

        Assert.Equal(100, r.Code);
        // The row is found only if the update set both the delivery date and status 3.
        Assert.Equal(new DateTime(2022, 12, 1), Sql<DateTime>("SELECT NGAY_SINH_EM_BE FROM LICH_SU_MANG_THAI WHERE LICH_SU_MANG_THAI_ID = :a AND TRANG_THAI = 3", id));
    }

    [Fact]
    public void XoaLichSuMangThai_DeactivatesTheRecord()
    {
        var a = NewArea();
        var s = Subject(a, "Le Thi Dao", new DateTime(1990, 1, 1), 1);
        var id = Pregnancy(s.id, 1, new DateTime(2022, 3, 1), 1, null);

        // Delete answers with the SUCCESS message and, as with subjects, only deactivates the row.
        Assert.Equal(NiisResources.SUCCESS, (string)a.Site.Delete("doi_tuong/" + s.ma + "/lich_su_mang_thai/" + id).Json["message"]);
        Assert.Equal((short)1, Sql<short>("SELECT IS_ACTIVE FROM LICH_SU_MANG_THAI WHERE LICH_SU_MANG_THAI_ID = :a", id));
    }

    [Fact]
    public void TimKiemNangCao_FindsTheSubjectsTheProgramIndexed_NewestBirthFirstByPage()
    {
        var a = NewArea();
        Assert.Equal(100, a.Site.Post("doi_tuong", Child(a, "Nguyen Van " + a.Word, "05/01/2020", "1" + a.Xa)).Code);
        Assert.Equal(100, a.Site.Post("doi_tuong", Child(a, "Tran Van " + a.Word, "01/03/2021", "2" + a.Xa)).Code);

        // Page size 1: polls until the index holds both children, then the first page must hold
        // the later birth (2021).
        var first = Wait(() => Search(a.Site, "van " + a.Word, 1), r => (int?)r.Data?["total_items"] == 2);

        Assert.Equal(100, first.Code);
        Assert.Equal(2, (int)first.Data["total_items"]);
        Assert.Equal(new[] { "Tran Van " + a.Word + " 01/03/2021" }, first.Data["data_list"].Select(x => x["ho_ten"] + " " + x["ngay_sinh"]));
        var second = Search(a.Site, "van " + a.Word, 1, 2).Data["data_list"];
        // Page 2 holds the 2020 child, the first created in the commune, hence its code ending in
        // 20200001.
        Assert.Equal(a.Xa + "20200001", (string)Assert.Single(second)["ma_doi_tuong"]);
    }

    [Fact]
    public void TimKiem_FindsTheSubjectByItsMothersName()
    {
        var a = NewArea();
        // "Nguyen Van An" is not a unique word, so only the mother's name "tran thi " + Word can
        // single this child out.
        Assert.Equal(100, a.Site.Post("doi_tuong", Child(a, "Nguyen Van An", "05/01/2020", "3" + a.Xa)).Code);
        // The GET form sends every filter, most of them empty, with gioi_tinh 0 and the same
        // paging fields as the POST.
        var query = "doi_tuong/tim_kiem?keyword=tran%20thi%20" + a.Word + "&loai_dia_chi=&vung_mien_id=&tinh_id=&huyen_id=&xa_id=&gioi_tinh=0"
            + "&ngay_sinh_tu_ngay=&ngay_sinh_toi_ngay=&don_vi_tao=&dan_toc_id=&page_size=10&page_number=1";

        var r = Wait(() => a.Site.Get(query), x => (int?)x.Data?["total_items"] == 1);

        Assert.Equal(100, r.Code);
        var found = Assert.Single(r.Data["data_list"]);
        Assert.Equal((a.Xa + "20200001", "Nguyen Van An"), ((string)found["ma_doi_tuong"], (string)found["ho_ten"]));
    }

    [Fact]
    public void DongBo_PagesTheUsersSubjects_WithAWomansPregnancies()
    {
        var a = NewArea();
        var child = Subject(a, "Nguyen Van Be", new DateTime(2020, 1, 5), 0);
        var me = Subject(a, "Le Thi Me", new DateTime(1990, 1, 1), 1);
        Pregnancy(me.id, 1, new DateTime(2019, 4, 1), 3, new DateTime(2020, 1, 5));

        var r = a.Site.Get("doi_tuong/dong_bo?page_number=1&page_size=10");

        Assert.Equal(100, r.Code);
        // Both subjects belong to the site's user and come back child first, as inserted; the
        // child's pregnancy list is null and the woman's holds her record.
        Assert.Equal(new[] { child.ma, me.ma }, r.Data.Select(x => (string)x["ma_doi_tuong"]));
        Assert.Equal(JTokenType.Null, r.Data[0]["ds_lich_su_mang_thai"].Type);
        Assert.Equal("01/04/2019", (string)Assert.Single(r.Data[1]["ds_lich_su_mang_thai"])["ngay_mang_thai"]);
        // Page 2 of size 1 is the second subject.
        Assert.Equal(new[] { me.ma }, a.Site.Get("doi_tuong/dong_bo?page_number=2&page_size=1").Data.Select(x => (string)x["ma_doi_tuong"]));
        // A page size over 100 is refused with reply code 500.
        Assert.Equal(500, a.Site.Get("doi_tuong/dong_bo?page_number=1&page_size=101").Code);
    }

    [Fact]
    public void CovidPortal_AddsTheValidSubjects_ReportsTheOthers_AndAuditsThem()
    {
        var a = NewArea();
        var s = a.Site.Name;
        // The first entry is complete and uses the area's GSO codes and the facility code in lower
        // case. The second has an empty name, a year-only birth date, gender 5, a malformed phone,
        // an unknown facility and only a commune code, which yields eight messages.
        var r = a.Site.Post("doi_tuong_tiem_covid/portal/danh_sach", new object[]
        {
            new { dat_tiem_id = "P1" + s, ho_ten = "pham van " + a.Word, ngay_sinh = "19800102", gioi_tinh = 0, ma_nhom_doi_tuong_uu_tien = 3, so_dien_thoai = "0911000222",
                  cmnd = "1" + a.Xa.ToString("D8").Substring(0, 8), ma_xa_dang_ky = "X" + s, ma_huyen_dang_ky = "H" + s, ma_tinh_dang_ky = "T" + s, ma_coso_duyet = s.ToLower() },
            new { dat_tiem_id = "P2" + s, ho_ten = "", ngay_sinh = "1980", gioi_tinh = 5, so_dien_thoai = "09x", ma_coso_duyet = "?" + s, ma_xa_dang_ky = "X" + s }
        });

        Assert.Equal(100, r.Code);
        // Each entry is answered on its own, 201 when added and 400 with messages when refused,
        // while the reply as a whole stays 100.
        var added = r.Data.Single(x => (string)x["DAT_TIEM_ID"] == "P1" + s);
        Assert.Equal(201, (int)added["STATUS"]);
        var refused = r.Data.Single(x => (string)x["DAT_TIEM_ID"] == "P2" + s);
        Assert.Equal(400, (int)refused["STATUS"]);
        Assert.Equal(8, refused["MESSAGES"].Count());
        var row = Sql<DOI_TUONG_2_COVID>("SELECT * FROM DOI_TUONG_2_COVID WHERE PORTAL_ID = :a", "P1" + s);
        // The code is commune + 1980 + 0001, MA_COSO_DUYET holds the site's user name, and the
        // priority group 3 lands in DT_T_COVID.
        Assert.Equal((a.Xa + "19800001", "pham van " + a.Word, a.Xa, a.Site.UserName, (decimal?)3),
            (row.MA_DOI_TUONG, row.HO_TEN, row.XA_ID, row.MA_COSO_DUYET, row.DT_T_COVID));
        // COVID audits use the subject code, parsed as a number, as ROW_ID.
        Assert.Equal("Tạo mới", Assert.Single(Audits(a.Site, "DOI_TUONG_2_COVID", decimal.Parse(row.MA_DOI_TUONG))).NEW_VALUE);
    }

    [Fact]
    public void CovidDatTiem_KeepsTheBookingsWithTheirPlaceNames()
    {
        var a = NewArea();
        var s = a.Site.Name;
        // The *_dang_ky_id fields carry GSO codes rather than ids, and dates are written yyyyMMdd.
        var r = a.Site.Post("doi_tuong_tiem_covid/dat_tiem/danh_sach", new[]
        {
            new { dat_tiem_id = 11, ho_ten = "vo thi " + a.Word, ngay_sinh = "19900304", gioi_tinh = 1, so_dien_thoai = "0911000333", xa_dang_ky_id = "X" + s,
                  huyen_dang_ky_id = "H" + s, tinh_dang_ky_id = "T" + s, ma_coso_kcb_dat_tiem = s, ngay_dang_ky_tiem = "20261220", buoi_tiem = 1 }
        });

        Assert.Equal(100, r.Code);
        Assert.Equal(201, (int)Assert.Single(r.Data)["STATUS"]);
        // The booking lands in MongoDB after the reply, so the collection is polled by the unique
        // name.
        var booking = Assert.Single(Wait(() => new MongoDbRepository<DOI_TUONG_COVID_TELECARE>().Collection.Find(x => x.HO_TEN == "vo thi " + a.Word).ToList(), l => l.Count > 0));
        // Names are resolved from the GSO codes; the date is compared after ToLocalTime because
        // the driver returns MongoDB dates in UTC.
        Assert.Equal(("Xa " + s, "Huyen " + s, "Tinh " + s, new DateTime(2026, 12, 20)), (booking.TEN_XA_DANG_KY, booking.TEN_HUYEN_DANG_KY, booking.TEN_TINH_DANG_KY, booking.NGAY_DANG_KY_TIEM.Value.ToLocalTime()));
    }

    [Fact]
    public void CovidXoaTheoHssk_DeactivatesTheSubject_AndRefusesBadOrUnknownIds()
    {
        var a = NewArea();
        // Ten times the user id gives an HSSK id that no other area's user yields.
        var hssk = a.Site.UserId * 10;
        Exec(@"INSERT INTO DOI_TUONG_2_COVID (MA_DOI_TUONG, HO_TEN, NGAY_SINH, GIOI_TINH, TINH_ID, HUYEN_ID, XA_ID, HSSK_ID, IS_ACTIVE)
            VALUES (:a, 'Pham Van Hssk', :b, 0, :c, :d, :e, :f, 0)", a.Xa + "19800002", new DateTime(1980, 1, 2), a.Site.TinhId, a.Huyen, a.Xa, hssk);

        Assert.Equal(100, a.Site.Delete("doi_tuong_tiem_covid/" + hssk).Code);
        Assert.Equal((short)1, Sql<short>("SELECT IS_ACTIVE FROM DOI_TUONG_2_COVID WHERE HSSK_ID = :a", hssk));
        // A second delete finds no live row and gets 404; a non-numeric id gets 400.
        Assert.Equal(404, a.Site.Delete("doi_tuong_tiem_covid/" + hssk).Code);
        Assert.Equal(400, a.Site.Delete("doi_tuong_tiem_covid/x" + hssk).Code);
    }

    [Fact]
    public void SubjectRules_RefuseBadInputDuplicatesAndUnknownCodes()
    {
        var a = NewArea();
        // Validation failures come back as reply code 500 with Data holding the message texts in
        // order.
        Func<JobSite.Reply, string[]> messages = r => { Assert.Equal(500, r.Code); return r.Data.Select(x => (string)x).ToArray(); };
        var bad = JObject.FromObject(Child(a, " ", DateTime.Now.AddDays(1).ToString("dd/MM/yyyy"), "1" + a.Xa));
        // Commune + 100 lies in another district (120101 + 100 = 120201, whose /100 is 1202, not
        // 1201), so the permanent address no longer matches; with the blank name and tomorrow's
        // birth date that makes three messages.
        bad["ho_khau_xa_id"] = a.Xa + 100;
        Assert.Equal(new[] { NiisResources.PATIENT_FULLNAME_IS_REQUIRED, NiisResources.PATIENT_BIRTHDATE_SHOULD_NOT_BE_AFTER_CURRENT_DATE, NiisResources.PATIENT_PERMANENT_RESIDENCE_PROVINCE_DISTRICT_COMMUNE_DOES_NOT_MATCH },
            messages(a.Site.Post("doi_tuong", bad)));
        var orphan = JObject.FromObject(Child(a, "Nguyen Van Mo Coi", "05/01/2020", "1" + a.Xa));
        orphan.Remove("ds_nguoi_cham_soc");
        // A PUT body without ma_doi_tuong still receives the caregiver message.
        Assert.Equal(new[] { NiisResources.PATIENT_CAREGIVER_IS_REQUIRED }, messages(a.Site.Put("doi_tuong", orphan)));

        var s = Subject(a, "Nguyen Van Trung", new DateTime(2020, 1, 5), 0, nguonSua: null);
        // The same name in capitals, the same birth date, and the subject's MA_DINH_DANH as cmnd
        // are refused as a duplicate, with name and id in the message.
        var twin = a.Site.Post("doi_tuong", Child(a, "NGUYEN VAN TRUNG", "05/01/2020", s.ma.Substring(s.ma.Length - 12)));
        Assert.Equal(string.Format(NiisResources.PATIENT_EXIST_CHILD_WITH_NATIONAL_ID, "NGUYEN VAN TRUNG", s.ma.Substring(s.ma.Length - 12)), (string)twin.Json["message"]);

        var unknown = JObject.FromObject(Child(a, "Nguyen Van Khong", "05/01/2020", "2" + a.Xa));
        // An appended digit gives a code that matches no subject.
        unknown["ma_doi_tuong"] = s.ma + "0";
        Assert.Equal(NiisResources.PATIENT_THE_CHILD_WAS_DELETED_OR_DOES_NOT_EXIST, (string)a.Site.Put("doi_tuong", unknown).Json["message"]);
        Assert.Equal(NiisResources.ERROR_NOT_EXIST_OBJECT, (string)a.Site.Delete("doi_tuong/" + s.ma + "0").Json["message"]);
        // only a subject last written through the API (NGUON_SUA 'api') is deleted through it
        Assert.Equal(NiisResources.ERROR_SERVER, (string)a.Site.Delete("doi_tuong/" + s.ma).Json["message"]);
        Assert.Equal((short)0, Sql<short>("SELECT IS_ACTIVE FROM DOI_TUONG_2 WHERE DOI_TUONG_2_ID = :a", s.id));
    }

    [Fact]
    public void PregnancyRules_RefuseRepeatsOutOfOrderDatesUnderagePregnanciesAndLinkedRecords()
    {
        var a = NewArea();
        var s = Subject(a, "Le Thi Hong", new DateTime(2000, 1, 1), 1);
        var first = Pregnancy(s.id, 1, new DateTime(2019, 1, 1), 3, new DateTime(2019, 10, 1));
        // Each refused add answers 500 with PARAM_INVALID and exactly one detailed message, which
        // is returned.
        Func<object, string> add = body =>
        {
            var r = a.Site.Post("doi_tuong/" + s.ma + "/lich_su_mang_thai", body);
            Assert.Equal((500, NiisResources.PARAM_INVALID), (r.Code, (string)r.Json["message"]));
            return (string)Assert.Single(r.Data);
        };

        // A second record numbered 1.
        Assert.Equal(NiisResources.PATIENT_PREGNANT_DATES_SHOULD_NOT_BE_THE_SAME, add(new { ma_doi_tuong = s.ma, lan_mang_thai = 1, ngay_mang_thai = "01/03/2022", trang_thai = 1 }));
        // Number 2 dated 2018, before pregnancy 1 of 2019.
        Assert.Equal(NiisResources.PATIENT_INVALID_PREGNANT_DATES, add(new { ma_doi_tuong = s.ma, lan_mang_thai = 2, ngay_mang_thai = "01/01/2018", trang_thai = 1 }));
        // Number 2 dated 2011, when the subject born in 2000 was 11.
        Assert.Equal(NiisResources.PATIENT_PREGNANT_NOT_ENOUGH_AGE_TO_BE_PREGNANT, add(new { ma_doi_tuong = s.ma, lan_mang_thai = 2, ngay_mang_thai = "01/01/2011", trang_thai = 1 }));

        var other = Subject(a, "Le Thi Khac", new DateTime(2000, 1, 1), 1);
        // A record of s addressed through another subject is not found.
        var put = a.Site.Put("doi_tuong/" + other.ma + "/lich_su_mang_thai", new { lich_su_mang_thai_id = first, ma_doi_tuong = other.ma, lan_mang_thai = 1, ngay_mang_thai = "01/01/2019", trang_thai = 1 });
        Assert.Equal((500, NiisResources.PATIENT_PREGNANT_RECORD_DOES_NOT_EXIST), (put.Code, (string)put.Data));

        // A vaccination row that points at the record blocks its deletion.
        Exec("INSERT INTO LICH_SU_TIEM_2 (DOI_TUONG_ID, LICH_SU_MANG_THAI_ID, NGAY_TIEM, IS_ACTIVE) VALUES (:a, :b, :c, 0)", s.id, first, new DateTime(2019, 2, 1));
        Assert.Equal(NiisResources.PATIENT_CANNOT_DELETE_THE_PREGNANT_RECORD_THAT_WAS_BE_LINKED_TO_IMMUNIZATION_RECORD, (string)a.Site.Delete("doi_tuong/" + s.ma + "/lich_su_mang_thai/" + first).Json["message"]);
        Assert.Equal(NiisResources.PATIENT_PREGNANT_RECORD_DOES_NOT_EXIST, (string)a.Site.Delete("doi_tuong/" + other.ma + "/lich_su_mang_thai/" + first).Json["message"]);
    }

    [Fact]
    public void SearchRules_NeedAConditionAndSmallPages_DropDeletedSubjects_AndMatchLongCodesInTheDatabase()
    {
        var a = NewArea();
        // A missing keyword and a page size of 101 each yield one message.
        Assert.Equal(new[] { NiisResources.PATIENT_YOU_SHOULD_PROVIDE_AT_LEAST_ONE_SEARCH_CONDITION }, Search(a.Site, null).Data.Select(x => (string)x));
        Assert.Equal(new[] { NiisResources.PATIENT_PAGE_SIZE_SHOULD_NOT_BE_GREATER_THAN_100 }, Search(a.Site, "an", 101).Data.Select(x => (string)x));

        var body = JObject.FromObject(Child(a, "Nguyen Van " + a.Word, "05/01/2020", "1" + a.Xa));
        // The assigned code is copied into the body so that the later PUT updates this same child.
        body["ma_doi_tuong"] = (string)a.Site.Post("doi_tuong", body).Data["ma_doi_tuong"];
        Assert.Equal(1, (int)Wait(() => Search(a.Site, a.Word), r => (int?)r.Data?["total_items"] == 1).Data["total_items"]);
        Assert.Equal(100, a.Site.Put("doi_tuong", body).Code);
        Assert.Equal(100, a.Site.Delete("doi_tuong/" + body["ma_doi_tuong"]).Code);
        // After the delete the index sync must drop the child, so the count falls to 0.
        Assert.Equal(0, (int)Wait(() => Search(a.Site, a.Word), r => (int?)r.Data?["total_items"] == 0).Data["total_items"]);

        // 15 digits or more: the code, looked up in the database rather than the index
        var s = Subject(a, "Nguyen Van Dai", new DateTime(2020, 1, 5), 0, ma: a.Xa.ToString("D9") + "20209" + a.Site.UserId.ToString("F0").PadLeft(5, '0'));
        // The code is the commune padded to 9 digits, then "20209", then the user id padded to 5,
        // 19 digits in all; the row was written directly and never indexed, so a hit shows that
        // the lookup went to the database.
        var found = Search(a.Site, s.ma);
        Assert.Equal((1, "Nguyen Van Dai"), ((int)found.Data["total_items"], (string)Assert.Single(found.Data["data_list"])["ho_ten"]));
    }
}
