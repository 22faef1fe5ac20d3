/*
 * Checks the booking, time-slot and holiday endpoints end to end. Each test builds its own
 * signed-in site with an agency row, writes the rows it needs straight into the Oracle tables,
 * calls the site over HTTP, and then checks both the reply and the rows left in the database. Sql
 * and Insert each open their own Entities context per call, so every row is written before the
 * request that reads it. A second site in many tests shows that one facility neither sees nor
 * changes another facility's rows.
 */
using System;
using System.Linq;
using Model.TCMR;
using NiisApiGateway.Resources;
using Oracle.ManagedDataAccess.Client;
using Xunit;

// DatTiemController over HTTP against the started site (scripts/start.sh): bookings, time slots and
// holidays of the caller's facility (its agency TCDV_DAI_LY), rows inserted first.
public class DatTiemJobsTests
{
    /// <summary>
    /// Route templates handed to JobSite.Create for every site these tests build; the tests append
    /// an id after the segments that carry one, as in dat_tiem/ followed by a booking id.
    /// </summary>
    private static readonly string[] Routes = { "dat_tiem/tim_kiem", "dat_tiem/phe_duyet", "dat_tiem/tu_choi", "dat_tiem/{lich_dat_tiem_id}",
        "khung_thoi_gian_dat_tiem", "khung_thoi_gian_dat_tiem/{khung_thoi_gian_dat_tiem_id}", "ngay_le", "ngay_le/{ngay_le_id}" };

    /// <summary>
    /// Gives back the first column of the first row, or default(T) when no row matches, so a
    /// missing row reads as 0 for int and null for string. Values are bound in order as p0, p1 and
    /// so on, so they must follow the order of the :a, :b placeholders.
    /// </summary>
    internal static T Sql<T>(string sql, params object[] values)
    {
        using (var db = new Entities())
            return db.Database.SqlQuery<T>(sql, values.Select((v, i) => new OracleParameter("p" + i, v)).ToArray()).FirstOrDefault();
    }

    /// <summary>
    /// Opens the connection, then writes through JobSite.Insert and hands back what that call
    /// returns, which callers treat as the new row's id; it also runs an UPDATE below, where the
    /// result is ignored.
    /// </summary>
    internal static long Insert(string sql, params object[] values)
    {
        using (var db = new Entities())
        {
            db.Database.Connection.Open();
            return JobSite.Insert(db, sql, values);
        }
    }

    /// <summary>A signed-in user whose facility has an active agency (the id of which is given back).</summary>
    private static JobSite Site(out long daiLyId)
    {
        var site = JobSite.Create(Routes);
        // The agency row is live with a zero balance, and its code is built from the site's name.
        // IS_ACTIVE 0 is the value the listings keep, while 1 hides a row, as the holiday and
        // vaccine tests show.
        daiLyId = Insert("INSERT INTO TCDV_DAI_LY (CO_SO_ID, MA_DAI_LY, IS_ACTIVE, SO_DU_TAI_KHOAN) VALUES (:a, :b, 0, 0)", site.CoSoId, "DL" + site.Name);
        return site;
    }

    /// <summary>A booking (status 1, new) of the facility for a new person, with the given vaccines.</summary>
    private static long Booking(JobSite site, string maDoiTuong, DateTime ngay, short trangThai = 1, params string[] vacxins)
    {
        // Each booking gets a new person in the site's province, district and commune, with a
        // fixed birth date that the listing test reads back in dd/MM/yyyy form.
        var doiTuong = Insert("INSERT INTO DOI_TUONG_2 (MA_DOI_TUONG, HO_TEN, NGAY_SINH, GIOI_TINH, TINH_ID, HUYEN_ID, XA_ID, IS_ACTIVE) VALUES (:a, :b, :c, 1, :d, :e, :f, 0)",
            maDoiTuong, "Be " + maDoiTuong, new DateTime(2023, 1, 15), site.TinhId, site.HuyenId, site.XaId);
        // The slot text is fixed, and the detail test expects it back as thoi_gian_dat_tiem.
        var id = Insert("INSERT INTO LICH_DAT_TIEM (DOI_TUONG_ID, SO_DIEN_THOAI, NGAY_DAT_TIEM, KHUNG_THOI_GIAN, TRANG_THAI, IS_ACTIVE, CO_SO_ID) VALUES (:a, :b, :c, '08:00-08:30', :d, 0, :e)",
            doiTuong, site.Phone, ngay, trangThai, site.CoSoId);
        foreach (var v in vacxins)
        {
            // A new vaccine row is written for each name, even a name another booking already
            // used, so two bookings each given V link to separate vaccines.
            var vacxin = Insert("INSERT INTO VACXIN_2 (TEN_VACXIN, KHANG_NGUYEN, IS_ACTIVE) VALUES (:a, :b, 0)", v, "KN " + v);
            Insert("INSERT INTO LICH_DAT_TIEM_VACXIN (LICH_DAT_TIEM_ID, VACXIN_ID, IS_ACTIVE) VALUES (:a, :b, 0)", id, vacxin);
        }
        return id;
    }

    /// <summary>A row numbered from the sequence the program numbers the table with.</summary>
    private static long FromSeq(string seq, string sql, params object[] values)
    {
        // The id is drawn before the insert and put in front of the other values, so the SQL's
        // first placeholder must be the id column, as in KhungSql and NgayLeSql.
        var id = Sql<long>("SELECT " + seq + ".NEXTVAL FROM DUAL");
        Insert(sql, new object[] { id }.Concat(values).ToArray());
        return id;
    }

    [Fact]
    public void TimKiem_ListsTheFacilitysBookingsWithPersonAndVaccines()
    {
        long daiLy;
        var site = Site(out daiLy);
        var id = Booking(site, "A" + site.Name, new DateTime(2024, 5, 10), 1, "Vac A", "Vac B");
        var r = site.Post("dat_tiem/tim_kiem", new { page_number = 1, page_size = 10 });
        Assert.Equal(100, r.Code);
        // One booking with two vaccines: total_items is expected to be 2, while data_list holds a
        // single entry whose ds_vacxin carries both names.
        Assert.Equal(2, (int)r.Data["total_items"]);
        var b = r.Data["data_list"].Single();
        Assert.Equal(id, (long)b["lich_dat_tiem_id"]);
        Assert.Equal("10/05/2024", (string)b["ngay_dat_tiem"]);
        Assert.Equal("Be A" + site.Name, (string)b["doi_tuong"]["ho_ten"]);
        Assert.Equal("15/01/2023", (string)b["doi_tuong"]["ngay_sinh"]);
        // The names are sorted before comparing, so the order the endpoint lists the vaccines in
        // does not matter.
        Assert.Equal(new[] { "Vac A", "Vac B" }, b["ds_vacxin"].Select(v => (string)v["ten_vacxin"]).OrderBy(v => v));
    }

    [Fact]
    public void TimKiem_FiltersByDaysStatusAndSubject_PagesNewestFirst_AndSeesNoOtherFacility()
    {
        long daiLy;
        var site = Site(out daiLy);
        var early = Booking(site, "E" + site.Name, new DateTime(2024, 5, 9), 1, "V1");
        // The middle booking is at 23:00 with status 2, so the day filter must reach the end of
        // that day and the status filter can tell it apart from the two status-1 bookings.
        var late = Booking(site, "L" + site.Name, new DateTime(2024, 5, 10, 23, 0, 0), 2, "V2");
        var after = Booking(site, "F" + site.Name, new DateTime(2024, 5, 11), 1, "V3");
        long otherDaiLy;
        var other = Site(out otherDaiLy);
        // A booking of the second facility on the same middle day; it must never appear in any
        // list below.
        Booking(other, "O" + other.Name, new DateTime(2024, 5, 10), 1, "V4");
        // Ids of the returned page, or an empty array when data_list comes back null.
        Func<object, long[]> ids = body => site.Post("dat_tiem/tim_kiem", body).Data["data_list"]?.Select(b => (long)b["lich_dat_tiem_id"]).ToArray() ?? new long[0];

        // Newest booking day first: after, late, early.
        Assert.Equal(new[] { after, late, early }, ids(new { page_number = 1, page_size = 10 }));
        // Page 2 with a page size of 1 is the second entry of that order, the late booking.
        Assert.Equal(new[] { late }, ids(new { page_number = 2, page_size = 1 }));
        // The same day as both bounds, with spaces around the upper one, still yields the 23:00
        // booking, so the bound is trimmed and covers the whole day.
        Assert.Equal(new[] { late }, ids(new { page_number = 1, page_size = 10, tu_ngay = "10/05/2024", toi_ngay = " 10/05/2024 " }));
        // Statuses 1 and 3 keep the two new bookings, newest first, and drop late, which has
        // status 2.
        Assert.Equal(new[] { after, early }, ids(new { page_number = 1, page_size = 10, trang_thai = new[] { 1, 3 } }));
        Assert.Equal(new[] { early }, ids(new { page_number = 1, page_size = 10, ma_doi_tuong = "E" + site.Name }));
        // No booking has status 3, so the reply is still 100, with a zero total and a null
        // data_list rather than an empty array.
        var none = site.Post("dat_tiem/tim_kiem", new { page_number = 1, page_size = 10, trang_thai = new[] { 3 } });
        Assert.Equal(100, none.Code);
        Assert.Equal(0, (int)none.Data["total_items"]);
        Assert.Null(none.Data["data_list"].ToObject<object>());
        // A date not in dd/MM/yyyy form makes the search fail with 500.
        Assert.Equal(500, site.Post("dat_tiem/tim_kiem", new { page_number = 1, page_size = 10, tu_ngay = "2024-05-10" }).Code);
    }

    [Fact]
    public void XemChiTiet_ShowsTheBookingWithItsActiveVaccines()
    {
        long daiLy;
        var site = Site(out daiLy);
        var id = Booking(site, "X" + site.Name, new DateTime(2024, 5, 10), 1, "Vac A", "Vac B");
        // Setting IS_ACTIVE to 1 on the Vac B link hides it, so the detail must list only Vac A.
        // The subquery matches by name, but the booking id limits the change to this booking's
        // links.
        Insert("UPDATE LICH_DAT_TIEM_VACXIN SET IS_ACTIVE = 1 WHERE LICH_DAT_TIEM_ID = :a AND VACXIN_ID IN (SELECT VACXIN_ID FROM VACXIN_2 WHERE TEN_VACXIN = 'Vac B')", id);
        var r = site.Get("dat_tiem/" + id);
        Assert.Equal(100, r.Code);
        Assert.Equal("08:00-08:30", (string)r.Data["thoi_gian_dat_tiem"]);
        Assert.Equal("X" + site.Name, (string)r.Data["doi_tuong"]["ma_doi_tuong"]);
        Assert.Equal("Vac A", (string)r.Data["ds_vacxin"].Single()["ten_vacxin"]);
    }

    [Fact]
    public void XemChiTiet_RefusesUnknownAndOtherFacilitiesBookings()
    {
        long daiLy;
        var site = Site(out daiLy);
        var other = Site(out daiLy);
        var theirs = Booking(other, "O" + other.Name, new DateTime(2024, 5, 10), 1, "V");
        // Another facility's booking and an id that does not exist are refused with the same
        // message.
        foreach (var id in new[] { theirs, -1 })
        {
            var r = site.Get("dat_tiem/" + id);
            Assert.Equal(500, r.Code);
            Assert.Equal("Lịch đặt tiêm không tồn tại hoặc đã bị xóa hoặc bạn không có quyền xem lịch đặt tiêm này", (string)r.Json["message"]);
        }
    }

    [Fact]
    public void PheDuyet_ApprovesANewBookingWithTheNote()
    {
        long daiLy;
        var site = Site(out daiLy);
        var id = Booking(site, "P" + site.Name, new DateTime(2024, 5, 10), 1, "V");
        Assert.Equal(100, site.Post("dat_tiem/phe_duyet", new { lich_dat_tiem_id = id, ghi_chu = "Dong y" }).Code);
        Assert.Equal(2, Sql<int>("SELECT TRANG_THAI FROM LICH_DAT_TIEM WHERE LICH_DAT_TIEM_ID = :a", id));
        // The NGAY_SUA condition makes the query return null unless the approval also stamped the
        // change time.
        Assert.Equal("Dong y", Sql<string>("SELECT GHI_CHU FROM LICH_DAT_TIEM WHERE LICH_DAT_TIEM_ID = :a AND NGAY_SUA IS NOT NULL", id));
    }

    [Fact]
    public void TuChoi_RefusesANewBookingWithTheNote()
    {
        long daiLy;
        var site = Site(out daiLy);
        var id = Booking(site, "T" + site.Name, new DateTime(2024, 5, 10), 1, "V");
        Assert.Equal(100, site.Post("dat_tiem/tu_choi", new { lich_dat_tiem_id = id, ghi_chu = "Het cho" }).Code);
        // Refusal moves the booking from status 1 to 3 and stores the note.
        Assert.Equal(3, Sql<int>("SELECT TRANG_THAI FROM LICH_DAT_TIEM WHERE LICH_DAT_TIEM_ID = :a", id));
        Assert.Equal("Het cho", Sql<string>("SELECT GHI_CHU FROM LICH_DAT_TIEM WHERE LICH_DAT_TIEM_ID = :a", id));
    }

    [Fact]
    public void PheDuyetAndTuChoi_TouchOnlyNewBookingsOfTheirOwnFacility()
    {
        long daiLy;
        var site = Site(out daiLy);
        var other = Site(out daiLy);
        var mine = Booking(site, "M" + site.Name, new DateTime(2024, 5, 10), 1, "V");
        var theirs = Booking(other, "O" + other.Name, new DateTime(2024, 5, 10), 1, "V");
        // Approving mine first moves it to status 2. In the loop it is then no longer a new
        // booking, and both actions must refuse it, just as they refuse the other facility's
        // booking and the id -1.
        Assert.Equal(100, site.Post("dat_tiem/phe_duyet", new { lich_dat_tiem_id = mine }).Code);
        foreach (var id in new[] { mine, theirs, -1 })
        {
            var approve = site.Post("dat_tiem/phe_duyet", new { lich_dat_tiem_id = id });
            Assert.Equal(500, approve.Code);
            Assert.Equal("Không thể duyệt kế hoạch. Lý do: kế hoạch đã bị xóa, hoặc không tồn tại hoặc bạn không có quyền phê duyệt", (string)approve.Json["message"]);
            var refuse = site.Post("dat_tiem/tu_choi", new { lich_dat_tiem_id = id });
            Assert.Equal(500, refuse.Code);
            Assert.Equal("Không thể từ chối kế hoạch. Lý do: kế hoạch đã bị xóa, hoặc không tồn tại hoặc bạn không có quyền phê duyệt", (string)refuse.Json["message"]);
        }
        // None of the refused calls changed anything: mine stays at 2 and theirs stays new at 1.
        Assert.Equal(2, Sql<int>("SELECT TRANG_THAI FROM LICH_DAT_TIEM WHERE LICH_DAT_TIEM_ID = :a", mine));
        Assert.Equal(1, Sql<int>("SELECT TRANG_THAI FROM LICH_DAT_TIEM WHERE LICH_DAT_TIEM_ID = :a", theirs));
    }

    /// <summary>
    /// Slot insert whose first placeholder takes the id from FromSeq, with :b, :c and :d taking the
    /// agency, start and end; the weekday is fixed at 2 and the step at 30.
    /// </summary>
    private const string KhungSql = "INSERT INTO KHUNG_THOI_GIAN_DAT_TIEM (KHUNG_THOI_GIAN_DAT_TIEM_ID, DAI_LY_ID, NGAY_TRONG_TUAN, THOI_GIAN_BAT_DAU, THOI_GIAN_KET_THUC, KHOANG_THOI_GIAN) VALUES (:a, :b, 2, :c, :d, 30)";
    /// <summary>
    /// Holiday insert whose last placeholder sets IS_ACTIVE, so a test can add a hidden holiday.
    /// </summary>
    private const string NgayLeSql = "INSERT INTO NGAY_LE (NGAY_LE_ID, DAI_LY_ID, NGAY, IS_ACTIVE) VALUES (:a, :b, :c, :d)";

    [Fact]
    public void GetKhungThoiGian_ListsTheFacilitysSlotsByStart()
    {
        long daiLy, otherDaiLy;
        var site = Site(out daiLy);
        Site(out otherDaiLy);
        // The afternoon slot is inserted first and so gets the lower id. The listing must still
        // put the morning slot first, ordering by start time rather than by id.
        var afternoon = FromSeq("KHUNG_THOI_GIAN_DAT_TIEM_SEQ", KhungSql, daiLy, "13:30", "16:30");
        var morning = FromSeq("KHUNG_THOI_GIAN_DAT_TIEM_SEQ", KhungSql, daiLy, "07:30", "11:00");
        // A slot of the second site's agency, which must not appear.
        FromSeq("KHUNG_THOI_GIAN_DAT_TIEM_SEQ", KhungSql, otherDaiLy, "08:00", "09:00");
        var r = site.Get("khung_thoi_gian_dat_tiem");
        Assert.Equal(100, r.Code);
        Assert.Equal(new[] { morning, afternoon }, r.Data.Select(k => (long)k["khung_thoi_gian_dat_tiem_id"]));
        // The first entry is the morning slot, whose end is 11:00.
        Assert.Equal("11:00", (string)r.Data[0]["thoi_gian_ket_thuc"]);
    }

    [Fact]
    public void ThemKhungThoiGian_AddsASlotUnderTheFacilitysAgency()
    {
        long daiLy;
        var site = Site(out daiLy);
        var r = site.Post("khung_thoi_gian_dat_tiem", new { ngay_trong_tuan = 3, thoi_gian_bat_dau = "08:00", thoi_gian_ket_thuc = "10:00", khoang_thoi_gian = 15 });
        Assert.Equal(100, r.Code);
        var id = (long)r.Data["khung_thoi_gian_dat_tiem_id"];
        // The new row must carry the caller's agency id and the weekday and step sent in the body.
        Assert.Equal(daiLy, Sql<long>("SELECT DAI_LY_ID FROM KHUNG_THOI_GIAN_DAT_TIEM WHERE KHUNG_THOI_GIAN_DAT_TIEM_ID = :a AND NGAY_TRONG_TUAN = 3 AND KHOANG_THOI_GIAN = 15", id));
        // The agency is new, so the listing right after shows exactly this one slot.
        Assert.Equal(id, (long)site.Get("khung_thoi_gian_dat_tiem").Data.Single()["khung_thoi_gian_dat_tiem_id"]);
    }

    [Fact]
    public void ThemKhungThoiGianAndNgayLe_NeedAnAgencyOfTheFacility()
    {
        // A site built without an agency row; both adds are refused.
        var site = JobSite.Create(Routes);
        Assert.Equal(500, site.Post("khung_thoi_gian_dat_tiem", new { ngay_trong_tuan = 3, thoi_gian_bat_dau = "08:00", thoi_gian_ket_thuc = "10:00", khoang_thoi_gian = 15 }).Code);
        var r = site.Post("ngay_le", new { ngay = "02/09/2024" });
        Assert.Equal(500, r.Code);
        // The holiday add reports the generic server error text from NiisResources.
        Assert.Equal(NiisResources.ERROR_SERVER, (string)r.Json["message"]);
    }

    [Fact]
    public void XoaKhungThoiGian_DeletesTheSlot_OnlyOnceAndOnlyAtItsFacility()
    {
        long daiLy, otherDaiLy;
        var site = Site(out daiLy);
        Site(out otherDaiLy);
        var mine = FromSeq("KHUNG_THOI_GIAN_DAT_TIEM_SEQ", KhungSql, daiLy, "07:30", "11:00");
        var theirs = FromSeq("KHUNG_THOI_GIAN_DAT_TIEM_SEQ", KhungSql, otherDaiLy, "07:30", "11:00");
        Assert.Equal(100, site.Delete("khung_thoi_gian_dat_tiem/" + mine).Code);
        // The row is removed outright, not just flagged.
        Assert.Equal(0, Sql<int>("SELECT COUNT(*) FROM KHUNG_THOI_GIAN_DAT_TIEM WHERE KHUNG_THOI_GIAN_DAT_TIEM_ID = :a", mine));
        // Deleting it a second time, or deleting the other agency's slot, is refused.
        foreach (var id in new[] { mine, theirs })
        {
            var r = site.Delete("khung_thoi_gian_dat_tiem/" + id);
            Assert.Equal(500, r.Code);
            // This endpoint puts its refusal text in Data, not in the message field that the
            // holiday delete uses.
            Assert.Equal("Không thể xóa khung thời gian đặt tiêm. Lý do: khung thời gian không tồn tại hoặc bị xóa hoặc bạn không có quyền xóa", (string)r.Data);
        }
        // The other agency's slot is still there.
        Assert.Equal(1, Sql<int>("SELECT COUNT(*) FROM KHUNG_THOI_GIAN_DAT_TIEM WHERE KHUNG_THOI_GIAN_DAT_TIEM_ID = :a", theirs));
    }

    [Fact]
    public void GetNgayLe_ListsTheFacilitysActiveHolidays()
    {
        long daiLy;
        var site = Site(out daiLy);
        var holiday = FromSeq("NGAY_LE_SEQ", NgayLeSql, daiLy, new DateTime(2024, 9, 2), 0);
        // A second holiday of the same agency with IS_ACTIVE 1; only the live one is listed.
        FromSeq("NGAY_LE_SEQ", NgayLeSql, daiLy, new DateTime(2024, 4, 30), 1);
        var r = site.Get("ngay_le");
        Assert.Equal(100, r.Code);
        Assert.Equal(holiday, (long)r.Data.Single()["ngay_le_id"]);
        Assert.Equal("02/09/2024", (string)r.Data.Single()["ngay"]);
    }

    [Fact]
    public void ThemNgayLe_AddsTheDayByTheCaller_AndRefusesABadDate()
    {
        long daiLy;
        var site = Site(out daiLy);
        var r = site.Post("ngay_le", new { ngay = "01/01/2025" });
        Assert.Equal(100, r.Code);
        var id = (long)r.Data["ngay_le_id"];
        // NGUOI_TAO is read as decimal and must equal the signed-in user's id. The match on NGAY
        // checks that the dd/MM/yyyy text was read day first.
        Assert.Equal(site.UserId, Sql<decimal>("SELECT NGUOI_TAO FROM NGAY_LE WHERE NGAY_LE_ID = :a AND DAI_LY_ID = :b AND NGAY = :c", id, daiLy, new DateTime(2025, 1, 1)));

        // An ISO date and a missing date are both refused, and the count after shows that neither
        // left a row.
        foreach (var bad in new[] { "2025-01-01", null })
            Assert.Equal(500, site.Post("ngay_le", new { ngay = bad }).Code);
        Assert.Equal(1, Sql<int>("SELECT COUNT(*) FROM NGAY_LE WHERE DAI_LY_ID = :a", daiLy));
    }

    [Fact]
    public void XoaNgayLe_DeletesTheHoliday_OnlyOnceAndOnlyAtItsFacility()
    {
        long daiLy, otherDaiLy;
        var site = Site(out daiLy);
        Site(out otherDaiLy);
        var mine = FromSeq("NGAY_LE_SEQ", NgayLeSql, daiLy, new DateTime(2024, 9, 2), 0);
        var theirs = FromSeq("NGAY_LE_SEQ", NgayLeSql, otherDaiLy, new DateTime(2024, 9, 2), 0);
        Assert.Equal(100, site.Delete("ngay_le/" + mine).Code);
        // Same pattern as the slot delete, except that the refusal text here is read from the
        // message field.
        Assert.Equal(0, Sql<int>("SELECT COUNT(*) FROM NGAY_LE WHERE NGAY_LE_ID = :a", mine));
        foreach (var id in new[] { mine, theirs })
        {
            var r = site.Delete("ngay_le/" + id);
            Assert.Equal(500, r.Code);
            Assert.Equal("Không thể xóa ngày lễ. Lý do: ngày lễ không tồn tại hoặc đã bị xóa hoặc bạn không có quyền", (string)r.Json["message"]);
        }
        Assert.Equal(1, Sql<int>("SELECT COUNT(*) FROM NGAY_LE WHERE NGAY_LE_ID = :a", theirs));
    }
}
