/*
 * Each test signs in one facility and uses a second facility, which is never signed in, only as
 * the other end of each notification. THONG_BAO rows are inserted directly before the route is
 * called. Results are read back from the listing's JSON, or, for the state updates, from
 * TRANG_THAI in the database.
 */
using System;
using System.Linq;
using Xunit;

// ThongBaoController over HTTP against the started site (scripts/start.sh): the notifications
// that the caller's facility received, rows inserted first.
public class ThongBaoJobsTests
{
    /// <summary>
    /// Inserts one notification from facility gui to facility nhan and returns its id. The content
    /// carries the time's ticks so that rows differ, and isActive 1 makes a row that the listing
    /// leaves out as deleted.
    /// </summary>
    private static long ThongBao(int gui, int nhan, DateTime thoiGian, short? trangThai = 0, short isActive = 0)
    {
        return DatTiemJobsTests.Insert(@"INSERT INTO THONG_BAO (TIEU_DE, NOI_DUNG, CO_SO_GUI, CO_SO_NHAN, LOAI_THONG_BAO, TRANG_THAI, THOI_GIAN_GUI, IS_ACTIVE)
            VALUES ('Tieu de', :a, :b, :c, 1, :d, :e, :f)", "Noi dung " + thoiGian.Ticks, gui, nhan, trangThai, thoiGian, isActive);
    }

    /// <summary>
    /// Reads the states in the order the ids are given and keeps NULL as null, so the result can be
    /// compared position by position.
    /// </summary>
    private static short?[] TrangThai(params long[] ids)
    {
        return ids.Select(id => DatTiemJobsTests.Sql<short?>("SELECT TRANG_THAI FROM THONG_BAO WHERE THONG_BAO_ID = :a", id)).ToArray();
    }

    [Fact]
    public void TimKiem_ListsTheReceivedNotificationsNewestFirst_WithBothFacilities()
    {
        var site = JobSite.Create(new[] { "thong_bao/tim_kiem" });
        // The route list is empty rather than null, because null would grant the sender every
        // [PhanQuyenApi] route.
        var gui = JobSite.New(new string[0]);
        var old = ThongBao(gui.CoSoId, site.CoSoId, DateTime.Now.AddDays(-2), null);
        var recent = ThongBao(gui.CoSoId, site.CoSoId, DateTime.Now, 1);
        var r = site.Post("thong_bao/tim_kiem", new { page_number = 1, page_size = 10 });
        Assert.Equal(100, r.Code);
        Assert.Equal(2, (int)r.Data["total_items"]);
        var list = r.Data["data_list"];
        Assert.Equal(new[] { recent, old }, list.Select(t => (long)t["thong_bao_id"]));
        // The older row was stored with a NULL state and is listed as 0.
        Assert.Equal(new[] { 1, 0 }, list.Select(t => (int)t["trang_thai"]));
        Assert.Equal("Co so " + gui.Name, (string)list[0]["ten_co_so_gui"]);
        Assert.Equal("Co so " + site.Name, (string)list[0]["ten_co_so_nhan"]);
    }

    [Fact]
    public void TimKiem_PagesAndLeavesOutDeletedNotificationsAndOtherReceivers()
    {
        var site = JobSite.Create(new[] { "thong_bao/tim_kiem" });
        var gui = JobSite.New(new string[0]);
        var first = ThongBao(gui.CoSoId, site.CoSoId, DateTime.Now.AddHours(-3));
        var second = ThongBao(gui.CoSoId, site.CoSoId, DateTime.Now.AddHours(-2));
        // Neither the deleted row nor the one this facility sent counts, so total_items is 2.
        ThongBao(gui.CoSoId, site.CoSoId, DateTime.Now, 0, 1);
        ThongBao(site.CoSoId, gui.CoSoId, DateTime.Now);
        // The list runs newest first with one item per page, so page 1 holds second (two hours
        // ago) and page 2 holds first (three hours ago).
        var r = site.Post("thong_bao/tim_kiem", new { page_number = 2, page_size = 1 });
        Assert.Equal(100, r.Code);
        Assert.Equal(2, (int)r.Data["total_items"]);
        Assert.Equal(first, (long)r.Data["data_list"].Single()["thong_bao_id"]);
        Assert.Equal(second, (long)site.Post("thong_bao/tim_kiem", new { page_number = 1, page_size = 1 }).Data["data_list"].Single()["thong_bao_id"]);
    }

    [Fact]
    public void CapNhatTrangThai_SetsTheStateOfTheGivenNotificationsOnly()
    {
        // An empty route list grants nothing, yet the update is still expected to answer 100.
        var site = JobSite.Create(new string[0]);
        var gui = JobSite.New(new string[0]);
        var a = ThongBao(gui.CoSoId, site.CoSoId, DateTime.Now);
        var b = ThongBao(gui.CoSoId, site.CoSoId, DateTime.Now);
        var c = ThongBao(gui.CoSoId, site.CoSoId, DateTime.Now);
        // Only a and c are listed, so b keeps the 0 it was inserted with.
        Assert.Equal(100, site.Post("thong_bao/cap_nhat_trang_thai", new { thong_bao_id = new[] { a, c }, trang_thai = 1 }).Code);
        Assert.Equal(new short?[] { 1, 0, 1 }, TrangThai(a, b, c));
    }

    [Fact]
    public void CapNhatTrangThaiToanBo_SetsTheStateOfEveryNotificationTheFacilityReceived()
    {
        var site = JobSite.Create(new string[0]);
        var gui = JobSite.New(new string[0]);
        var a = ThongBao(gui.CoSoId, site.CoSoId, DateTime.Now, null);
        var b = ThongBao(gui.CoSoId, site.CoSoId, DateTime.Now, 1);
        var sent = ThongBao(site.CoSoId, gui.CoSoId, DateTime.Now);
        Assert.Equal(100, site.Post("thong_bao/cap_nhat_trang_thai_toan_bo", new { trang_thai = 2 }).Code);
        // The NULL and the 1 both become 2, while the row this facility sent keeps 0, since only
        // received notifications change.
        Assert.Equal(new short?[] { 2, 2, 0 }, TrangThai(a, b, sent));
    }
}
