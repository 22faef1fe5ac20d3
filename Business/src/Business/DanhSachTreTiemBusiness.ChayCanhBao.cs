/*
 * Sends vaccination-invitation text messages to a list of recipients and records each outcome. For
 * each recipient with a registered service, it reuses a matching active message row or builds a
 * new one, with its text and date from GetNoiDungMoiTiem. Recipients whose planned vaccination
 * date has passed are skipped. A successful send lowers the remaining message count, marks the
 * list entry as invited and queues a log row, while a failed send sets status 2. All entity
 * changes are saved together after the loop.
 */
using Business.CommonBusiness.MongoDB;
using TIN_NHAN_MOI_TIEM = Model.TCMR.TIN_NHAN_MOI_TIEM;
using Model;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DanhSachTreTiemBusiness : GenericBussiness<DANH_SACH_TRE_TIEM>
    {
        /// <summary>
        /// CoSoId and NguoiTao are stamped only on message rows created here, not on reused ones.
        /// </summary>
        public async Task ChayCanhBao(decimal CoSoId, decimal NguoiTao, List<ThongTinDoiTuongMoiTiem> DanhSachDoiTuongMoiTiem)
        {
            // The context's own connection is handed to the helper calls that take one, and the
            // using block disposes it at the end.
            using (DbConnection connection = context.Database.Connection)
            {
                bool isUpdate = true;
                foreach (var item in DanhSachDoiTuongMoiTiem)
                {
                    // A registration check result of 0 skips the recipient completely, so no
                    // message row is created and nothing is sent.
                    if (KiemTraDoituongDangKyDichVu(connection, item.DoiTuongID, item.SoDienThoai) == 0)
                        continue;
                    // Only active rows (IS_ACTIVE 0) for the same list entry and phone number
                    // match, and the first one found is reused.
                    var sms = context.TIN_NHAN_MOI_TIEM.Where(o => o.IS_ACTIVE == 0
                    && o.DANH_SACH_TRE_TIEM_ID == item.DanhSachTreTiemID
                    && o.SO_DIEN_THOAI == item.SoDienThoai)
                    .FirstOrDefault();

                    if (sms == null)
                    {
                        isUpdate = false;
                        var noiDung = await GetNoiDungMoiTiem(item.DanhSachTreTiemID);
                        // A null result skips the recipient without creating a row. For the date
                        // check, a planned date of yesterday gives TotalDays 1 > 0 and is skipped,
                        // while today gives 0 and is still sent.
                        if (noiDung == null || (DateTime.Now.Date - noiDung.NgayDuDinhTiem.Value.Date).TotalDays > 0)
                        {
                            continue;
                        }

                        sms = new TIN_NHAN_MOI_TIEM();
                        sms.DOI_TUONG_ID = Convert.ToUInt64(item.DoiTuongID);
                        sms.CO_SO_TAO = Convert.ToUInt64(CoSoId);
                        sms.NGUOI_TAO = Convert.ToUInt64(NguoiTao);
                        sms.IS_ACTIVE = (short)0;
                        sms.NGAY_TAO = DateTime.Now;
                        sms.SO_DIEN_THOAI = item.SoDienThoai.Trim();
                        sms.NGAY_DU_DINH_TIEM = noiDung.NgayDuDinhTiem.Value;
                        sms.DANH_SACH_TRE_TIEM_ID = Convert.ToUInt64(noiDung.DanhSachTreTiemID);
                        sms.NOI_DUNG = noiDung.NoiDung;
                        // The text actually sent is NOI_DUNG_EN, which ConvertToUnSign derives
                        // from NOI_DUNG.
                        sms.NOI_DUNG_EN = CommonHelper.CommonConvert.ConvertToUnSign(sms.NOI_DUNG);
                    }
                    else
                    {
                        isUpdate = true;
                        // Fresh content overwrites the stored text and date. If none is found, the
                        // row keeps its stored date, which is checked next.
                        var noiDung = await GetNoiDungMoiTiem(item.DanhSachTreTiemID);
                        if (noiDung != null)
                        {
                            sms.NOI_DUNG = noiDung.NoiDung;
                            sms.NOI_DUNG_EN = CommonHelper.CommonConvert.ConvertToUnSign(sms.NOI_DUNG);
                            sms.NGAY_DU_DINH_TIEM = noiDung.NgayDuDinhTiem.Value;
                        }

                        // This is the same past-date rule as for new rows, and an existing row
                        // with no stored date is skipped as well.
                        if (!sms.NGAY_DU_DINH_TIEM.HasValue || (DateTime.Now.Date - sms.NGAY_DU_DINH_TIEM.Value.Date).TotalDays > 0)
                        {
                            continue;
                        }
                    }

                    // Only a send result of 1 counts as success; any other value takes the failure
                    // branch.
                    if (new NiisCore.BulkSms().Send(sms.SO_DIEN_THOAI, sms.NOI_DUNG_EN) == 1)
                    {
                        if (sms.DOI_TUONG_ID != null)
                        {
                            // The -1 is the change applied to the remaining message count for this
                            // subject and phone.
                            await TruSoTinNhanConLaiSauKhiGuiTin(connection, sms.DOI_TUONG_ID.Value, -1, sms.SO_DIEN_THOAI);
                        }
                        sms.TRANG_THAI = 1;
                        sms.THOI_GIAN_GUI = DateTime.Now;

                        CapNhatTrangThaiDaMoiTiem(connection, item.DanhSachTreTiemID, 1);

                        if (sms.DOI_TUONG_ID != null)
                        {
                            // If no active registration matches the subject and phone, the log
                            // row's DICH_VU_DANG_KY_ID stays null.
                            var dichVuDangKy = context.DICH_VU_DANG_KY.Where(o => o.DOI_TUONG_ID == sms.DOI_TUONG_ID
                                && o.DIEN_THOAI_NHAN_TIN.Equals(sms.SO_DIEN_THOAI)
                                && o.IS_ACTIVE == (short)0)
                                .FirstOrDefault();
                            NiisCore.Validation.ICoreValidation ivalid = new NiisCore.Validation.MobilePhoneValidation();
                            // The log row is only queued as Added here and is written by the
                            // single SaveChanges after the loop.
                            context.Entry(new LOG_TIN_NHAN
                            {
                                DOI_TUONG_ID = sms.DOI_TUONG_ID.Value,
                                DICH_VU_DANG_KY_ID = dichVuDangKy?.DICH_VU_DANG_KY_ID,
                                LOAI_TIN_NHAN = 1,
                                THOI_GIAN_GUI = DateTime.Now,
                                NOI_DUNG = sms.NOI_DUNG_EN,
                                SO_DIEN_THOAI = sms.SO_DIEN_THOAI,
                                MOBILE_NETWORK = ivalid.DetectNetwork(sms.SO_DIEN_THOAI)
                            }).State = System.Data.Entity.EntityState.Added; ;
                        }
                    }
                    else
                    {
                        // A row already at status 1 keeps that status after a failed resend.
                        // Otherwise it is set to 2 and the failure is logged.
                        if (sms.TRANG_THAI != 1)
                        {
                            sms.TRANG_THAI = 2;
                            log.ErrorFormat("Loi gui tin nhan MOI TIEM DSHT cho so dien thoai {0}, noi dung {1}", item.SoDienThoai, sms.NOI_DUNG_EN);
                        }
                    }

                    // New rows must be attached as Added and reused rows as Modified, or the final
                    // save would not persist them.
                    if (!isUpdate)
                    {
                        context.Entry(sms).State = System.Data.Entity.EntityState.Added;
                    }
                    else
                    {
                        context.Entry(sms).State = System.Data.Entity.EntityState.Modified;
                    }
                }


                // A single save covers every item, so nothing is persisted if the loop throws
                // before this point.
                context.SaveChanges();

                connection.Close();
            }
        }

        /// <summary>
        /// The invitation of one list entry: the appointment read as DanhSachCovidTiemBusiness
        /// reads it, with the vaccination template's text. Null when the entry is not found.
        /// </summary>
        public async Task<ThongTinDoiTuongMoiTiem> GetNoiDungMoiTiem(decimal DanhSachTreTiemID)
        {
            // The appointment data comes from DanhSachCovidTiemBusiness, and the overload that
            // takes the result object then fills in the text.
            var doiTuong = await GetBusiness<DanhSachCovidTiemBusiness>().CovidGetNoiDungMoiTiem(DanhSachTreTiemID);
            if (doiTuong != null)
            {
                // This calls the overload taking the object, not this method itself.
                doiTuong.NoiDung = await GetNoiDungMoiTiem(doiTuong);
            }
            return doiTuong;
        }
    }
}
