/*
 * Reads agent top-up log records from a MongoDB collection, returning either every record or only
 * those whose top-up result error code is "00".
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DAL.Mongo;
using DAL.Mongo.TinNhan;
using MongoDB.Driver;

namespace Business.Business.DichVuTinNhan
{
    public class LogNapTienBusiness : MongoDbRepository<LOG_NAP_TIEN_DAI_LY>
    {
        public async Task<List<LOG_NAP_TIEN_DAI_LY>> GetDsLogNapTienThanhCong()
        {
            // Only an exact "00" error code matches, and all matches are loaded into one list.
            return await Collection.Find(s => s.TOP_UP_RESULT.ErrorCode.Equals("00")).ToListAsync();
        }
        public async Task<List<LOG_NAP_TIEN_DAI_LY>> GetDsLogNapTien()
        {
            // The always-true filter matches every document, so the whole collection comes back
            // unpaged.
            return await Collection.Find(_ => true).ToListAsync();
        }
    }
}
