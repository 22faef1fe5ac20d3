/*
 * Stores SMS reminder schedules (LICH_NHAN_TIN) in MongoDB and reads them back by send status,
 * reminder day, time window or service registration. SinhLaiLichNhanTin rebuilds a registration's
 * reminders from Oracle: a SQL query computes each vaccine dose's due date, rows sharing a due age
 * are merged into one reminder, and each message is filled from a template chosen by
 * GetNoiDungNhacLich. The merged reminders go to LichNhanTinOrcBusiness, and the registration's
 * Mongo documents are deleted afterwards. The other methods are thin wrappers over the inherited
 * Collection.
 */
using Business.CommonBusiness.DichVuTinNhan;
using Business.CommonHelper;
using DAL.Mongo;
using DAL.Mongo.TinNhan;
using log4net;
using MongoDB.Bson;
using MongoDB.Driver;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Business.Business.DichVuTinNhan
{
    /// <summary>
    /// Gets its Mongo Collection from MongoDbRepository, typed to LICH_NHAN_TIN documents.
    /// </summary>
    public class LichNhanTinBusiness : DAL.Mongo.MongoDbRepository<LICH_NHAN_TIN>
    {
        /// <summary>
        /// Logger named after the class, used when a schedule rebuild fails.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(LichNhanTinBusiness).Name);

        /// <summary>
        /// Inserts all reminders in one InsertManyAsync batch.
        /// </summary>
        public async Task ThemLichNhanTin(List<LICH_NHAN_TIN> dsNhanTin)
        {
            await Collection.InsertManyAsync(dsNhanTin);
        }
        public async Task InsertOne(LICH_NHAN_TIN lichNhanTin)
        {
            await Collection.InsertOneAsync(lichNhanTin);
        }

        /// <summary>
        /// Returns at most LimitNumber reminders whose TRANG_THAI_GUI is 0 or 2 and whose NGAY_NHAC
        /// falls today, tomorrow or the day after.
        /// </summary>
        public async Task<List<LICH_NHAN_TIN>> GetDsTinNhanChuaGui(int LimitNumber)
        {
            // The three days are built as local-time yyyyMMdd strings and compared as strings, so
            // NGAY_NHAC only matches if it is stored in that exact format.
            var SecondDate = DateTime.Now.AddDays(2).ToString("yyyyMMdd");
            var FirstDate = DateTime.Now.AddDays(1).ToString("yyyyMMdd");
            var Now = DateTime.Now.ToString("yyyyMMdd");
            return await Collection.Find(s => (s.TRANG_THAI_GUI == 0 || s.TRANG_THAI_GUI == 2) && (Now.Equals(s.NGAY_NHAC) || FirstDate.Equals(s.NGAY_NHAC) || SecondDate.Equals(s.NGAY_NHAC))).Limit(LimitNumber).ToListAsync();
        }

        public async Task<List<LICH_NHAN_TIN>> GetDsTinNhanDaGui()
        {
            return await Collection.Find(s => s.TRANG_THAI_GUI == 1).ToListAsync();
        }        

        /// <summary>
        /// Replaces the whole stored document whose id matches sms.id; no fields are merged, and
        /// nothing is inserted if no document has that id.
        /// </summary>
        public async Task UpdateOne(LICH_NHAN_TIN sms)
        {
            await Collection.ReplaceOneAsync(s => s.id == sms.id, sms);
        }

        public async Task<List<LICH_NHAN_TIN>> GetDsLichNhanTin(decimal dichVuDangKyId)
        {
            return await Collection.Find(x => x.DICH_VU_DANG_KY_ID == dichVuDangKyId).ToListAsync();
        }
        /// <summary>
        /// Returns null when the query finds no rows, for example an unknown registration or one
        /// whose person or detail rows are all filtered out.
        /// </summary>
        public async Task<List<LichNhanTinBO>> SinhLaiLichNhanTin(decimal dichVuDangKyId)
        {
            // THOI_GIAN_NHAC is the truncated birth date plus TUOI_TIEM in the unit
            // DON_VI_TUOI_TIEM: 0 means days, 1 months, 2 years (months times 12), and any other
            // value falls back to days. For example, unit 1 with TUOI_TIEM 2 gives the birth date
            // plus two months. Only rows whose IS_ACTIVE is 0 are kept.
            string sql = @"SELECT dvdk.DOI_TUONG_ID, dvdk.DIEN_THOAI_NHAN_TIN SO_DIEN_THOAI,
                                                  dvdk.DAI_LY_ID,
                                                  d.HO_TEN,
                                                  d.NGAY_SINH,
                                                  dvct.DICH_VU_ID,
                                                  dv.TEN_DICH_VU,
                                                  dvct.DICH_VU_CHI_TIET_ID,
                                                  dvct.VACXIN_ID,
                                                  dvct.TEN_VACXIN,
                                                  dvct.KHANG_NGUYEN,
                                                  dvct.THU_TU_MUI_TIEM,
                                                  dvct.TUOI_TIEM,
                                                  dvct.DON_VI_TUOI_TIEM,
                                                  (CASE dvct.DON_VI_TUOI_TIEM 
                                                    WHEN 0 THEN TRUNC(d.NGAY_SINH) + dvct.TUOI_TIEM
                                                    WHEN 1 THEN TRUNC(ADD_MONTHS(d.NGAY_SINH, dvct.TUOI_TIEM))
                                                    WHEN 2 THEN TRUNC(ADD_MONTHS(d.NGAY_SINH, dvct.TUOI_TIEM * 12))
                                                    ELSE TRUNC(d.NGAY_SINH) + dvct.TUOI_TIEM
                                                   END) AS THOI_GIAN_NHAC
                                                FROM DICH_VU dv
                                                JOIN DICH_VU_CHI_TIET dvct
                                                ON dv.DICH_VU_ID = dvct.DICH_VU_ID
                                                JOIN DICH_VU_DANG_KY dvdk
                                                ON dvct.DICH_VU_ID = dvdk.DICH_VU_ID
                                                JOIN DOI_TUONG_2 d
                                                ON d.DOI_TUONG_2_ID         = dvdk.DOI_TUONG_ID
                                                WHERE d.IS_ACTIVE           = 0
                                                AND dvct.IS_ACTIVE          = 0
                                                AND dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId";

            List<OracleParameter> param = new List<OracleParameter>();
            // The parameter name must match the :dichVuDangKyId placeholder in the SQL.
            param.Add(new OracleParameter("dichVuDangKyId", dichVuDangKyId));
            var db = new Model.TCMR.Entities();
            List<ThongTinNhacLich> lichNhac = await db.Database.SqlQuery<ThongTinNhacLich>(sql, param.ToArray()).ToListAsync();
            if (lichNhac != null && lichNhac.Count > 0)
            {
                try
                {
                    LichNhanTinOrcBusiness lntBusiness = new LichNhanTinOrcBusiness();
                    List<LichNhanTinBO> dsLichNhanTin = new List<LichNhanTinBO>();
                    // Creates one reminder per distinct age and unit pair. Two detail rows due at
                    // 2 months fall into one group, while 12 months and 1 year become separate
                    // groups even though their dates agree.
                    var dsThongTinNhanLich = lichNhac.GroupBy(x => new { x.TUOI_TIEM, x.DON_VI_TUOI_TIEM });
                    // Declared outside the loop but set from each group's first row, so every
                    // message uses the agent of its own group.
                    decimal daiLyId=default(decimal);
                    foreach (var group in dsThongTinNhanLich)
                    {
                        LichNhanTinBO lichNhanTin =new LichNhanTinBO();
                        StringBuilder TenVacxinThuTuSoMui = new StringBuilder();
                        foreach(ThongTinNhacLich thongTinNhacLich in group)
                        {
                            // The header fields are copied from the first row in the group whose
                            // HO_TEN is not empty; later rows only add their detail id and vaccine
                            // text.
                            if (String.IsNullOrEmpty(lichNhanTin.HO_TEN))
                            {
                                lichNhanTin.DICH_VU_DANG_KY_ID = dichVuDangKyId;
                                lichNhanTin.DICH_VU_ID = thongTinNhacLich.DICH_VU_ID;
                                lichNhanTin.DOI_TUONG_ID = thongTinNhacLich.DOI_TUONG_ID;
                                lichNhanTin.HO_TEN = thongTinNhacLich.HO_TEN;
                                lichNhanTin.NGAY_SINH = thongTinNhacLich.NGAY_SINH;
                                lichNhanTin.SO_DIEN_THOAI = thongTinNhacLich.SO_DIEN_THOAI;
                                lichNhanTin.TEN_DICH_VU = thongTinNhacLich.TEN_DICH_VU;
                                lichNhanTin.THOI_GIAN_NHAC = thongTinNhacLich.THOI_GIAN_NHAC;
                                lichNhanTin.TRANG_THAI_GUI = (int)TrangThai.ChuaGui;
                                daiLyId = thongTinNhacLich.DAI_LY_ID;
                            }
                            lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET += "," + thongTinNhacLich.DICH_VU_CHI_TIET_ID.ToString();
                            // Joins entries as "name dose", so two rows produce text like "A 1, B
                            // 2".
                            if (TenVacxinThuTuSoMui.Length == 0)
                            {
                                TenVacxinThuTuSoMui.AppendFormat("{0} {1}", thongTinNhacLich.TEN_VACXIN, thongTinNhacLich.THU_TU_MUI_TIEM);
                            }
                            else
                            {
                                TenVacxinThuTuSoMui.AppendFormat(", {0} {1}", thongTinNhacLich.TEN_VACXIN, thongTinNhacLich.THU_TU_MUI_TIEM);
                            }                                

                        }
                        // The vaccine and dose text is passed in as the {KHANG_NGUYEN}
                        // substitution.
                        lichNhanTin.NOI_DUNG = await GetNoiDungNhacLich(daiLyId,lichNhanTin.HO_TEN, TenVacxinThuTuSoMui.ToString());
                        lichNhanTin.NOI_DUNG_EN = CommonConvert.ConvertToUnSign(lichNhanTin.NOI_DUNG);
                        lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET = lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET.Remove(0, 1);                            
                        // Each reminder is handed to LichNhanTinOrcBusiness one at a time and also
                        // collected in the returned list.
                        lntBusiness.InsertOne(lichNhanTin);
                        dsLichNhanTin.Add(lichNhanTin);
                    }
                    // The subscription's existing Mongo reminders are deleted only once the
                    // rebuild has succeeded, so an empty query or a failed rebuild keeps them.
                    await Collection.DeleteManyAsync(Builders<LICH_NHAN_TIN>.Filter.Eq(a => a.DICH_VU_DANG_KY_ID, dichVuDangKyId));
                    return dsLichNhanTin;
                }
                catch (Exception ex)
                {
                    // The original error is logged with the registration id, then replaced by a
                    // generic exception carrying only a fixed message.
                    logger.Error($"Không thể tạo lại lịch nhắc nhở DICH_VU_DANG_KY_ID = {dichVuDangKyId}. Chi tiết: {ex.Message}");
                    throw new Exception("Không thể tạo lại lịch nhắc nhở");
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up the reminder-type template for the given agent and falls back to the shared
        /// template stored under agent id -1 when the first lookup returns null or empty.
        /// </summary>
        private async Task<string> GetNoiDungNhacLich(decimal DaiLyId, string HoTen, string TenKhangNguyen)
        {
            int maDaiLyChung = -1;
            MauTinNhanBusiness mauTinNhanBusiness = new MauTinNhanBusiness();
            string MauTinNhan = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(DaiLyId, (int)ConNoiDungTinNhan.TinNhanNhacLich);
            if (string.IsNullOrEmpty(MauTinNhan))
            {
                MauTinNhan = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(maDaiLyChung, (int)ConNoiDungTinNhan.TinNhanNhacLich);
            }
            // Only the {HO_TEN} and {KHANG_NGUYEN} placeholders are replaced; any other
            // placeholder stays in the text unchanged.
            return MauTinNhan.Replace("{HO_TEN}", HoTen).Replace("{KHANG_NGUYEN}", TenKhangNguyen).ToString();
        }

        /// <summary>
        /// Half-open window: a reminder at exactly FromDate is included, one at exactly ToDate is
        /// not.
        /// </summary>
        public async Task<List<LICH_NHAN_TIN>> GetDsTinNhanTheoKhoangThoiGian(DateTime FromDate, DateTime ToDate)
        {
            return await Collection.Find(s => s.THOI_GIAN_NHAC >= FromDate && s.THOI_GIAN_NHAC < ToDate).ToListAsync();
        }
    }
}
