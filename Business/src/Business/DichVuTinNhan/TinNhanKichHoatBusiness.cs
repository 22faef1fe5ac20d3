/*
 * Reads and replaces TIN_NHAN_KICH_HOAT documents in the MongoDB collection held by the base
 * repository: lookups filter on TRANG_THAI, optionally capped at a count, and updates replace a
 * whole document matched by Id.
 */
using Business.CommonBusiness.MongoDB;
using DAL.Mongo;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business.DichVuTinNhan
{
    public class TinNhanKichHoatBusiness : MongoDbRepository<TIN_NHAN_KICH_HOAT>
    {
        public TinNhanKichHoatBusiness() : base()
        {
        }
        public TinNhanKichHoatBusiness(string connectionString) : base(connectionString)
        {
        }

        public List<TIN_NHAN_KICH_HOAT> FindByTrangThai(short trangThai)
        {
            return Collection.Find(t=>t.TRANG_THAI==trangThai).ToList();
        }

        /// <summary>
        /// No sort is applied, so which documents fill the limit is not fixed; a limit of 0 means
        /// no cap in MongoDB.
        /// </summary>
        public async Task<List<TIN_NHAN_KICH_HOAT>> FindByTrangThai(short trangThai, int limit)
        {
            return await Collection.Find(t=>t.TRANG_THAI==trangThai).Limit(limit).ToListAsync();
        }

        public async Task UpdateAsync(TIN_NHAN_KICH_HOAT t)
        {
            // Replaces the whole stored document without upsert, so an Id with no match writes
            // nothing.
            await Collection.ReplaceOneAsync(x => x.Id == t.Id, t);
        }

        public void Update(TIN_NHAN_KICH_HOAT t)
        {
            Collection.ReplaceOne(x => x.Id == t.Id, t);
        }


    }
}
