using System;
using System.Linq;
using System.Threading.Tasks;
using Model.TCMR;
using Xunit;
using Z.EntityFramework.Plus;

namespace Niis.Tests.Libs
{
    // The Z.EntityFramework.Plus batch deletes as NiisKeHoachTiemBusiness and NiisLichSuTiemBusiness
    // call them: the rows of one plan go at once, straight to the database, without SaveChanges.
    public class BatchDeleteTests
    {
        static decimal AddRoles(decimal keHoachTiemId, int count)
        {
            using (var context = new Entities())
            {
                for (int i = 0; i < count; i++)
                    context.THANH_PHAN_BUOI_TIEM.Add(new THANH_PHAN_BUOI_TIEM { KE_HOACH_TIEM_ID = keHoachTiemId, CAN_BO_ID = i, VAI_TRO = 1, IS_ACTIVE = 1 });
                context.SaveChanges();
            }
            return keHoachTiemId;
        }

        [Fact]
        public async Task Delete_RemovesThePlansRowsOnly_WithoutSavingPendingChanges()
        {
            decimal plan = DateTime.UtcNow.Ticks / 100, other = plan + 1;
            AddRoles(plan, 2);
            AddRoles(other, 1);
            using (var context = new Entities())
            {
                var kept = context.THANH_PHAN_BUOI_TIEM.Single(x => x.KE_HOACH_TIEM_ID == other);
                kept.VAI_TRO = 9; // pending, never saved

                Assert.Equal(2, context.THANH_PHAN_BUOI_TIEM.Where(x => x.KE_HOACH_TIEM_ID == plan).Delete());
                Assert.Equal(0, await context.THANH_PHAN_BUOI_TIEM.Where(x => x.KE_HOACH_TIEM_ID == plan).DeleteFromQueryAsync());
            }
            using (var context = new Entities())
            {
                Assert.False(context.THANH_PHAN_BUOI_TIEM.Any(x => x.KE_HOACH_TIEM_ID == plan));
                Assert.Equal((short?)1, context.THANH_PHAN_BUOI_TIEM.Single(x => x.KE_HOACH_TIEM_ID == other).VAI_TRO);
                Assert.Equal(1, await context.THANH_PHAN_BUOI_TIEM.Where(x => x.KE_HOACH_TIEM_ID == other).DeleteFromQueryAsync());
            }
        }
    }
}
