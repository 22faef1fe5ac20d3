/*
 * Reads and writes SMS log records (LOG_TIN_NHAN) in the MongoDB collection inherited from
 * MongoDbRepository. Each method builds a filter on that Collection and awaits the driver's async
 * call. Filters use the record id, DOI_TUONG_ID, SO_DIEN_THOAI, LOAI_TIN_NHAN or a THOI_GIAN_GUI
 * range. No state is kept beyond the inherited collection.
 */
using DAL;
using DAL.Mongo;
using DAL.Mongo.TinNhan;
using MongoDB.Bson;
using MongoDB.Driver;
using Payment.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business.DichVuTinNhan
{
    public class LogTinNhanBusiness : MongoDbRepository<LOG_TIN_NHAN>
    {

        public async Task<LOG_TIN_NHAN> FindByID(ObjectId ID)
        {
            // FirstOrDefaultAsync yields null when no record has this id.
            return await Collection.Find(s => s.id == ID).FirstOrDefaultAsync();
        }

        public async Task<List<LOG_TIN_NHAN>> GetAll()
        {
               
            // The filter matches every document, so the whole collection is loaded into memory.
            return await Collection.Find(_id => true).ToListAsync();
        }

        public async Task<List<LOG_TIN_NHAN>> GetDsTinNhanChuaMigrateTuNgay()
        {
            // Both fixed bounds are shifted back by the same number of hours; the upper bound is
            // exclusive, so records from the final calendar day itself fall outside the window.
            DateTime fromDate = DateTime.ParseExact("01/10/2017", "dd/MM/yyyy", null).AddHours(-7);
            DateTime toDate = DateTime.ParseExact("31/10/2017", "dd/MM/yyyy", null).AddHours(-7);
            return await Collection.Find(s => s.THOI_GIAN_GUI >= fromDate && s.THOI_GIAN_GUI < toDate).ToListAsync();
        }

        public async Task<LOG_TIN_NHAN> InsertOne(LOG_TIN_NHAN sms)
        {
            await Collection.InsertOneAsync(sms);
            // Returns the same object instance that was passed in.
            return sms;
        }

        public async Task<List<LOG_TIN_NHAN>> GetByDoiTuongId(decimal DoiTuongId, int PageNumber, int PageSize)
        {
            // Pages are 1-based: PageNumber 3 with PageSize 20 skips 40 records and returns the
            // next 20, newest send time first.
            return await Collection.Find(s => s.DOI_TUONG_ID == DoiTuongId)
                                           .SortByDescending(s => s.THOI_GIAN_GUI)
                                           .Skip(PageSize * (PageNumber - 1))
                                           .Limit(PageSize)
                                           .ToListAsync();
        }

        public async Task<List<LOG_TIN_NHAN>> GetByDoiTuongAndSoDienThoai(decimal DoiTuongId, string SoDienThoai)
        {
            // Equals is matched exactly against the stored phone number.
            return await Collection.Find(s => s.DOI_TUONG_ID == DoiTuongId && s.SO_DIEN_THOAI.Equals(SoDienThoai))
                                   .ToListAsync();
        }
        
        public async Task<long> CountByDoiTuongId(decimal DoiTuongId)
        {
            // The count is computed by the server without loading the documents.
            return await Collection.Find(s => s.DOI_TUONG_ID == DoiTuongId).CountAsync();
        }
        public async Task UpdateOne(LOG_TIN_NHAN sms)
        {
            // Replaces the whole stored document whose id matches, so fields left unset on sms
            // overwrite stored values; if no id matches, nothing is replaced.
            await Collection.ReplaceOneAsync(s => s.id == sms.id, sms);
        }

        public async Task<LOG_TIN_NHAN> KiemTraTinNhanKichHoat(decimal DoiTuongId, string SoDienThoai)
        {
            // The enum is compared by its integer value; returns the first match or null.
            var log = await Collection.Find(s => s.DOI_TUONG_ID == DoiTuongId && s.SO_DIEN_THOAI.Equals(SoDienThoai) && (int)s.LOAI_TIN_NHAN == 0)
                                      .FirstOrDefaultAsync();
            return log;
        }

        public async Task GetCountLog()
        {
            DateTime fromDate = DateTime.ParseExact("01/11/2017", "dd/MM/yyyy", null).AddHours(-7);
            DateTime toDate = DateTime.ParseExact("30/11/2017", "dd/MM/yyyy", null).AddHours(-7);
            // Runs three separate queries over the same window, one each for LOAI_TIN_NHAN values
            // 0, 1 and 2, loading matches into local lists; the method returns nothing.
            var count = await Collection.Find(s => s.THOI_GIAN_GUI >= fromDate && s.THOI_GIAN_GUI < toDate && (int)s.LOAI_TIN_NHAN == 0).ToListAsync();
            var count1 = await Collection.Find(s => s.THOI_GIAN_GUI >= fromDate && s.THOI_GIAN_GUI < toDate && (int)s.LOAI_TIN_NHAN == 1).ToListAsync();
            var count2 = await Collection.Find(s => s.THOI_GIAN_GUI >= fromDate && s.THOI_GIAN_GUI < toDate && (int)s.LOAI_TIN_NHAN == 2).ToListAsync();
        }

        public async Task<List<LOG_TIN_NHAN>> GetTop100()
        {

            // Newest 100 records by send time.
            return await Collection.Find(_id => true).SortByDescending(s=>s.THOI_GIAN_GUI).Limit(100).ToListAsync();
        }
        public async Task<List<LOG_TIN_NHAN>> GetDsTinNhanTheoKhoangThoiGian(DateTime FromDate, DateTime ToDate)
        {
            // Caller bounds are used without any hour shift; FromDate is inclusive and ToDate
            // exclusive.
            return await Collection.Find(s => s.THOI_GIAN_GUI >= FromDate && s.THOI_GIAN_GUI < ToDate).ToListAsync();
        }
    }
}
