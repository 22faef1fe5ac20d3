using DAL.Mongo;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Threading.Tasks;
using Xunit;

// The audit log that the business classes write on each change (new MongoDbRepository<DATA_AUDIT>(),
// which reads TIEMCHUNG_MONGODB from the config, then Collection.InsertOneAsync), read back with the
// Find(x => ...) form that the business code uses.
public class AuditMongoTests
{
    [Fact]
    public async Task AuditInsert_IsFoundAgainByTableAndRow()
    {
        var table = "DOI_TUONG_2_" + Guid.NewGuid().ToString("N");
        var changed = new DateTime(2024, 3, 5, 9, 30, 0, DateTimeKind.Utc);
        var audit = new MongoDbRepository<DATA_AUDIT>();
        await audit.Collection.InsertOneAsync(new DATA_AUDIT { CHANGED_TABLE = table, CHANGED_COLUMN = "HO_TEN", ROW_ID = 42, CHANGED_DATE = changed, CHANGED_BY_USER = "admin", OLD_VALUE = "A", NEW_VALUE = "B" });
        await audit.Collection.InsertOneAsync(new DATA_AUDIT { CHANGED_TABLE = table, CHANGED_COLUMN = "HO_TEN", ROW_ID = 43, CHANGED_DATE = changed, CHANGED_BY_USER = "admin", OLD_VALUE = "C", NEW_VALUE = "D" });

        var found = await new MongoDbRepository<DATA_AUDIT>().Collection.Find(x => x.CHANGED_TABLE == table && x.ROW_ID == 42).ToListAsync();

        var row = Assert.Single(found);
        Assert.NotEqual(ObjectId.Empty, row.id);
        Assert.Equal(("HO_TEN", "admin", "A", "B", changed), (row.CHANGED_COLUMN, row.CHANGED_BY_USER, row.OLD_VALUE, row.NEW_VALUE, row.CHANGED_DATE));
    }
}
