/*
 * Exercises the shared business base through the staff classes against the database. Each test
 * files staff under a fresh facility id and reads them back through the list methods, checking
 * that the fields round-trip. A second staff member goes to the neighbouring id coSo + 1, so a
 * correct filter returns exactly one row.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Business.Business;
using Business.Business.NiisBusiness;
using Model.TCMR;
using Xunit;

// The base that the business classes stand on (GenericBussiness<T> with its repository and Dapper
// helpers), through the staff classes behind GET /can_bo, on the Oracle database stand-in.
public class GenericBussinessTests
{
    static long next;
    /// <summary>
    /// Ticks / 1000 counts units of 100 microseconds, so ids grow with time and rows left in the
    /// shared database by earlier runs sit under other ids. The Interlocked counter in next adds 1,
    /// 2, 3 and so on, so calls within one unit still differ.
    /// </summary>
    static decimal NewCoSo() => DateTime.UtcNow.Ticks / 1000 + Interlocked.Increment(ref next);

    [Fact]
    public void AddedStaff_IsListedThroughAll_UntilDeleted()
    {
        var coSo = NewCoSo();
        new CanBoBusiness(new Entities()).AddCanBo("Nguyễn Văn An", 2, "ca sáng", 1, 7, DateTime.Now, coSo, "0912345678");
        // Nulls for every optional field show that AddCanBo accepts a bare record.
        new CanBoBusiness(new Entities()).AddCanBo("Trần Thị Bình", null, null, null, 7, DateTime.Now, coSo + 1, null);

        var list = new CanBoBusiness(new Entities()).GetListCanBoByCoSoID(coSo);

        var canBo = Assert.Single(list);
        Assert.Equal(("Nguyễn Văn An", (short?)2, "0912345678"), (canBo.TEN_CAN_BO, canBo.CHUC_VU, canBo.DIENTHOAI));
        Assert.True(canBo.CAN_BO_ID > 0);

        // DeleteCanBo only flags the row (repository.Update + Save); All then leaves it out.
        new CanBoBusiness(new Entities()).DeleteCanBo(canBo.CAN_BO_ID);
        Assert.Empty(new CanBoBusiness(new Entities()).GetListCanBoByCoSoID(coSo));
    }

    [Fact]
    public async Task StaffList_QueryAsync_BindsTheFacilityByName()
    {
        var coSo = NewCoSo();
        new CanBoBusiness(new Entities()).AddCanBo("Lê Văn Cường", null, "trực", 3, 7, DateTime.Now, coSo, null);
        new CanBoBusiness(new Entities()).AddCanBo("Phạm Thị Dung", null, null, null, 7, DateTime.Now, coSo + 1, null);

        var list = (await new NiisCanBoBusiness().DanhSachCanBo(coSo)).ToList();

        var canBo = Assert.Single(list);
        Assert.Equal(("Lê Văn Cường", "trực"), (canBo.HO_TEN, canBo.GHI_CHU));
        Assert.True(canBo.CAN_BO_ID > 0);
    }

    [Fact]
    public void GetNextSEQValue_ReadsTheNamedSequence_Increasing()
    {
        var business = new CanBoBusiness(new Entities());
        var first = business.GetNextSEQValue("GIAO_DICH_SEQ");
        var second = business.GetNextSEQValue("GIAO_DICH_SEQ");
        // Only the order is checked, not a step of 1, because other sessions may draw from the
        // same sequence in between.
        Assert.True(second > first);
    }
}
