/*
 * Stores and queries invitation SMS records in the MongoDB collection inherited from
 * MongoDbRepository. Lookups match IS_ACTIVE == 0 plus a list id, subject id or phone number,
 * converting decimal ids to UInt64 to compare with stored values. Queue queries pick records with
 * status 0 or 2 whose planned date NGAY_DU_DINH_TIEM falls in a window, oldest-created first.
 * Status 1 is queried separately. Changes are written back by replacing the whole document by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Business.CommonBusiness.MongoDB;
using DAL.Mongo;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Business.Business.DichVuTinNhan
{
    public class TinNhanMoiTiemBusiness
       : MongoDbRepository<TIN_NHAN_MOI_TIEM>
    {
        public async Task<TIN_NHAN_MOI_TIEM> FindByID(ObjectId ID)
        {

            return await this.Collection
                   .Find(s => s.id == ID)
                 
                   .FirstOrDefaultAsync();

        }
        /// <summary>
        /// Returns only the first match with status 0 or 2, or null when none exists. A negative id
        /// cannot be converted to UInt64 and throws.
        /// </summary>
        public async Task<TIN_NHAN_MOI_TIEM> FindByDanhSachTreTiemID(decimal DanhSachTreTiemId)
        {

            return await this.Collection
                   .Find(s => s.IS_ACTIVE == 0
                   && (s.TRANG_THAI == 0 || s.TRANG_THAI == 2)
                   && s.DANH_SACH_TRE_TIEM_ID == Convert.ToUInt64(DanhSachTreTiemId))

                   .FirstOrDefaultAsync();

        }


        /// <summary>
        /// Unlike FindByDanhSachTreTiemID, this ignores TRANG_THAI, so records of every status for
        /// the list id are returned.
        /// </summary>
        public async Task<List<TIN_NHAN_MOI_TIEM>> KiemTraBanGhiMoiTiem(decimal DanhSachTreTiemId)
        {

            return await this.Collection
                   .Find(s => s.IS_ACTIVE == 0
                   && s.DANH_SACH_TRE_TIEM_ID == Convert.ToUInt64(DanhSachTreTiemId))

                   .ToListAsync();


        }

        /// <summary>
        /// Equals is an exact, case-sensitive comparison, so phone numbers must be stored and
        /// passed in the same format.
        /// </summary>
        public async Task<TIN_NHAN_MOI_TIEM> KiemTraBanGhiMoiTiemTheoSDT(decimal DanhSachTreTiemId, string SoDienThoai)
        {

            return await this.Collection
                   .Find(s => s.IS_ACTIVE == 0
                   && s.DANH_SACH_TRE_TIEM_ID == Convert.ToUInt64(DanhSachTreTiemId)
                   && s.SO_DIEN_THOAI.Equals(SoDienThoai))

                   .FirstOrDefaultAsync();


        }

        public async Task<TIN_NHAN_MOI_TIEM> KiemTraBanGhiMoiTiemTheoDoiTuongVaSDT(decimal DoiTuongId, string SoDienThoai)
        {
            return await this.Collection
                   .Find(s => s.IS_ACTIVE == 0
                   && s.DOI_TUONG_ID == Convert.ToUInt64(DoiTuongId)
                   && s.SO_DIEN_THOAI.Equals(SoDienThoai))
                   .FirstOrDefaultAsync();
        }

        public async Task<TIN_NHAN_MOI_TIEM> InsertOne(TIN_NHAN_MOI_TIEM sms)
        {
            await this.Collection.InsertOneAsync(sms);
            return sms;
        }

        /// <summary>
        /// Window starts 15 hours ago and ends at the last tick of the day after that start's date.
        /// Example: now 10:00 on day D gives 19:00 on D-1 through the end of D. Now 20:00 on D
        /// gives 05:00 on D through the end of D+1.
        /// </summary>
        public async Task<List<TIN_NHAN_MOI_TIEM>> GetDsTinNhanChuaGui(int LimitNumber)
        {

            var minDate = DateTime.Now.AddHours(-15);
            var maxDate = minDate.Date.AddDays(2).AddTicks(-1);
            return await this.Collection
                .Find(s => s.IS_ACTIVE == 0 && (s.TRANG_THAI == 0 || s.TRANG_THAI == 2) && s.NGAY_DU_DINH_TIEM >= minDate && s.NGAY_DU_DINH_TIEM <= maxDate)
                .SortBy(s => s.NGAY_TAO)
                .Limit(LimitNumber)
                .ToListAsync();
        }
        /// <summary>
        /// Both bounds are inclusive and no limit is applied.
        /// </summary>
        public async Task<List<TIN_NHAN_MOI_TIEM>> GetDsTinNhanChuaGuiHomNay(DateTime FromDate, DateTime ToDate)
        {
            return await this.Collection
                .Find(s => s.IS_ACTIVE == 0 && (s.TRANG_THAI == 0 || s.TRANG_THAI == 2) && s.NGAY_DU_DINH_TIEM >= FromDate && s.NGAY_DU_DINH_TIEM <= ToDate)
                .SortBy(s => s.NGAY_TAO)
                .ToListAsync();
        }
        public async Task<List<TIN_NHAN_MOI_TIEM>> GetDsTinNhanDaGui()
        {
            return await this.Collection
                .Find(s => s.TRANG_THAI == 1)
                .ToListAsync();
        }

        /// <summary>
        /// Replaces the entire stored document whose id matches. If no document matches, nothing is
        /// written.
        /// </summary>
        public async Task UpdateOne(TIN_NHAN_MOI_TIEM sms)
        {
            await this.Collection.ReplaceOneAsync(s => s.id == sms.id, sms);
        }

        /// <summary>
        /// Range is half-open, excluding ToDate. Records of any status or IS_ACTIVE value are
        /// included.
        /// </summary>
        public async Task<List<TIN_NHAN_MOI_TIEM>> GetDsTinNhanTheoKhoangThoiGian(DateTime FromDate, DateTime ToDate)
        {
            return await this.Collection
                .Find(s => s.NGAY_DU_DINH_TIEM >= FromDate && s.NGAY_DU_DINH_TIEM < ToDate)
                .ToListAsync();
        }
    }
}
