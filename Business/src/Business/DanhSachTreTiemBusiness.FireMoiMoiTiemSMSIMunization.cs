/*
 * Sends vaccination-invitation SMS messages for a list of people and records the outcome in the
 * database. For each person it reuses an active stored message for the same list entry and phone
 * number, or builds a new one, only when the planned vaccination date is today or later. Each
 * message is sent through the bulk SMS gateway. A successful send marks the message as sent,
 * updates the list entry and adds a send log. All tracked inserts and updates are written with one
 * SaveChanges after the loop.
 */
using Business.CommonBusiness.MongoDB;
using TIN_NHAN_MOI_TIEM = Model.TCMR.TIN_NHAN_MOI_TIEM;
using Business.CommonHelper;
using Model.TCMR;
using NiisCore;
using NiisCore.Validation;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DanhSachTreTiemBusiness : GenericBussiness<DANH_SACH_TRE_TIEM>
    {
        public virtual async Task FireMoiMoiTiemSMSIMunization(List<ThongTinDoiTuongMoiTiem> DanhSachDoiTuongMoiTiem, decimal CoSoId, decimal NguoiTao)
        {
            // The connection comes from the same context and is passed to
            // CapNhatTrangThaiDaMoiTiem, so both share it until the using block ends.
            using(DbConnection cnn = context.Database.Connection)
            {
                foreach(var item in DanhSachDoiTuongMoiTiem)
                {
                    bool isNew;
                    // Looks for an active stored message (IS_ACTIVE 0) for this list entry and
                    // this phone number.
                    var sms = context.TIN_NHAN_MOI_TIEM.Where(o => o.IS_ACTIVE == 0 && o.DANH_SACH_TRE_TIEM_ID == item.DanhSachTreTiemID && o.SO_DIEN_THOAI == item.SoDienThoai).FirstOrDefault();
                    if(sms == null)
                    {
                        // Here isNew false means the record is created in this pass, which maps to
                        // the Added state at the end.
                        isNew = false;
                        var noidung = await GetBusiness<DanhSachCovidTiemBusiness>().CovidGetNoiDungMoiTiem(item.DanhSachTreTiemID);
                        // A difference of zero or below means the planned date is today or later.
                        // With today the 10th and a planned date of the 12th, the difference is
                        // -2, so a message is built. With a planned date of the 9th it is 1, so
                        // sms stays null and the item is skipped.
                        if(noidung != null && (DateTime.Now.Date - noidung.NgayDuDinhTiem.Value.Date).TotalDays <= 0)
                        {
                            sms = new TIN_NHAN_MOI_TIEM();
                            sms.DOI_TUONG_ID = Convert.ToUInt64(item.DoiTuongID);
                            sms.CO_SO_TAO = Convert.ToUInt64(CoSoId);
                            sms.NGUOI_TAO = Convert.ToUInt64(NguoiTao);
                            sms.IS_ACTIVE = 0;
                            sms.NGAY_TAO = DateTime.Now;
                            sms.SO_DIEN_THOAI = item.SoDienThoai.Trim();
                            sms.NGAY_DU_DINH_TIEM = noidung.NgayDuDinhTiem.Value;
                            sms.DANH_SACH_TRE_TIEM_ID = Convert.ToUInt64(noidung.DanhSachTreTiemID);
                            sms.NOI_DUNG = noidung.NoiDung;
                            sms.NOI_DUNG_EN = CommonConvert.ConvertToUnSign(sms.NOI_DUNG);
                        }
                    }
                    else
                    {
                        isNew = true;
                        // The stored text and planned date are refreshed from the current content
                        // before the date check below.
                        var noidung = await GetBusiness<DanhSachCovidTiemBusiness>().CovidGetNoiDungMoiTiem(item.DanhSachTreTiemID);
                        if(noidung != null)
                        {
                            sms.NOI_DUNG = noidung.NoiDung;
                            sms.NOI_DUNG_EN = CommonConvert.ConvertToUnSign(sms.NOI_DUNG);
                            sms.NGAY_DU_DINH_TIEM = noidung.NgayDuDinhTiem.Value;
                        }
                        if(sms.NGAY_DU_DINH_TIEM != null && (DateTime.Now.Date - sms.NGAY_DU_DINH_TIEM.Value.Date).TotalDays <= 0)
                        {
                            // ignore
                        }
                        else
                        {
                            // A stored message whose planned date has passed is neither sent nor
                            // saved.
                            sms = null;
                        }
                    }
                    if (sms != null)
                    {
                        NiisCore.BulkSms smsgw = new NiisCore.BulkSms();
                        // Only a return value of 1 counts as a successful send; any other value
                        // goes to the failure branch.
                        var inserted = smsgw.Send(sms.SO_DIEN_THOAI, sms.NOI_DUNG_EN);
                        if (inserted == 1)
                        {
                            sms.TRANG_THAI = 1;
                            sms.THOI_GIAN_GUI = DateTime.Now;
                            CapNhatTrangThaiDaMoiTiem(cnn, item.DanhSachTreTiemID, 1);
                            if(sms.DOI_TUONG_ID != null)
                            {
                                // Finds an active service registration for this person and phone
                                // number. If there is none, the log entry gets a null registration
                                // id.
                                var dangkydv = context.DICH_VU_DANG_KY.Where(o => o.DOI_TUONG_ID == sms.DOI_TUONG_ID && o.DIEN_THOAI_NHAN_TIN.Equals(sms.SO_DIEN_THOAI) && o.IS_ACTIVE == 0).FirstOrDefault();
                                var cv = new NiisCore.Validation.MobilePhoneValidation() as ICoreValidation;
                                var log_tinnhan_moitiem = new LOG_TIN_NHAN
                                {
                                    DOI_TUONG_ID = sms.DOI_TUONG_ID.Value,
                                    LOAI_TIN_NHAN = 1,
                                    THOI_GIAN_GUI = DateTime.Now,
                                    NOI_DUNG = sms.NOI_DUNG_EN,
                                    SO_DIEN_THOAI = sms.SO_DIEN_THOAI,
                                    DICH_VU_DANG_KY_ID = dangkydv == null ? (decimal?)null : dangkydv.DICH_VU_DANG_KY_ID,
                                    MOBILE_NETWORK = cv.DetectNetwork(sms.SO_DIEN_THOAI),
                                };
                                // The log entry is only added to the context here; it is written
                                // by the SaveChanges after the loop.
                                context.Entry(log_tinnhan_moitiem).State = System.Data.Entity.EntityState.Added;
                            }
                        }
                        else
                        {
                            // A message already marked as sent (1) keeps that status, so a failed
                            // resend does not mark it as failed (2).
                            if (sms.TRANG_THAI != 1)
                            {
                                sms.TRANG_THAI = 2;
                                log.ErrorFormat("Loi gui tin nhan MOI TIEM DSHT cho so dien thoai {0}, noi dung {1}", item.SoDienThoai, sms.NOI_DUNG_EN);
                            }
                        }
                        // New records are inserted and reused ones are updated.
                        if (!isNew) context.Entry(sms).State = System.Data.Entity.EntityState.Added;
                        else context.Entry(sms).State = System.Data.Entity.EntityState.Modified;
                    }
                }
                // Inserts, updates and logs for every item are saved in this single call.
                context.SaveChanges();
                cnn.Close();
            }
        }
    }
}
