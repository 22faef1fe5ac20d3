/*
 * Handles removal and editing of screening records and vaccination-list entries for a vaccination
 * plan, using IS_ACTIVE 0 for live rows and 1 for removed ones rather than deleting rows. The two
 * removal methods load entities through the Entity Framework context, change them and save. The
 * update method writes through a raw SQL statement instead. A missing or already removed record
 * ends in a UserFriendlyException.
 */
using AutoMapper.Mappers;
using Business.CommonBusiness.KeHoachTiem;
using Business.Exceptions;
using Dapper;
using Hl7.Fhir.Model;
using log4net;
using Model;
using Model.TCMR;
using System;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Data.OleDb;
using System.Linq;
using System.Web.Hosting;
using Z.EntityFramework.Plus;

namespace Business.Business.NiisBusiness
{
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Xóa thông tin khám sàng lọc và hẹn nếu có
        /// </summary>
        public int XoaThongTinKhamSangLoc(long keHoachTiemId, long danhSachTreTiemId, long userId)
        {
            // Only a live list entry is found; an entry already removed counts as missing.
            var danhSachTreTiem = context.DANH_SACH_TRE_TIEM.FirstOrDefault(x =>
                x.DANH_SACH_TRE_TIEM_ID == danhSachTreTiemId
                && x.IS_ACTIVE == 0);
            if (danhSachTreTiem != null)
            {
                // The screening record is matched by plan and by the entry's DOI_TUONG_ID, not by
                // the list entry id.
                var khamSangLoc = context.KHAM_SANG_LOC.FirstOrDefault(x =>
                x.KE_HOACH_TIEM_ID == keHoachTiemId
                && x.DOI_TUONG_ID == danhSachTreTiem.DOI_TUONG_ID
                && x.IS_ACTIVE == 0);
                if (khamSangLoc != null)
                {
                    // Both changes go out in the one SaveChanges call below, so the result is the
                    // number of rows written, normally 2.
                    khamSangLoc.IS_ACTIVE = 1;
                    danhSachTreTiem.TRANG_THAI = 1;
                    danhSachTreTiem.NGUOI_SUA = userId;
                    danhSachTreTiem.NGAY_SUA = DateTime.Now;
                    return context.SaveChanges();

                }
            }
            // Reached both when the list entry is missing and when it has no live screening
            // record, so the two cases give the same message.
            throw new UserFriendlyException("Thông tin tiếp đón không tồn tại hoặc đã bị xóa");
        }
        public bool CapNhatThongTinKhamSangLoc(KhamSangLocDto input, long userId)
        {
            // Oracle-style colon parameters and SYSDATE: the edit time comes from the database
            // clock here, while the other methods take DateTime.Now from the application server.
            // Only a live screening row can be changed.
            var sql = @"UPDATE kham_sang_loc
                                                                SET
                                                                    ngay_kham_sang_loc = :ngaykhamsangloc,
                                                                    can_bo_kham_sang_loc_id = :canbokhamsanglocid,
                                                                    du_dieu_kien_tiem = :dudieukientiem,
                                                                    ket_luan = :ketluan,
                                                                    noi_dung = :noidung,
                                                                    ngay_sua = SYSDATE,
                                                                    nguoi_sua = :nguoisua
                                                                WHERE
                                                                    kham_sang_loc_id = :khamsanglocid
                                                                    AND is_active = 0";
            var param = new DynamicParameters();
            // The string must match day/month/year with 24-hour hours and minutes exactly, or
            // ParseExact throws a FormatException before any SQL runs.
            param.Add("ngaykhamsangloc", DateTime.ParseExact(input.NgayKhamSangLoc, "dd/MM/yyyy HH:mm", null));
            param.Add("canbokhamsanglocid", input.CanBoKhamSangLocId);
            param.Add("dudieukientiem", input.DuDieuKienTiem);
            param.Add("ketluan", input.KetLuan);
            param.Add("noidung", input.NoiDung);
            param.Add("nguoisua", userId);
            param.Add("khamsanglocid", input.KhamSangLocId);
            // False when no live row has that id, which covers both a wrong id and a removed
            // record.
            return this.Execute(sql, param, commandType: CommandType.Text) > 0;
        }

        /// <summary>
        /// Xóa đối tượng khỏi kế hoạch tiêm rồi sau đó mới khóa
        /// </summary>
        /// <param name="keHoachTiemId"></param>
        /// <param name="danhSachTreTiemId"></param>
        public bool XoaDoiTuongKhoiKeHoach(long keHoachTiemId, long danhSachTreTiemId)
        {
            // Setting IS_ACTIVE to 1 hides the entry from later lookups that filter on IS_ACTIVE
            // 0.
            short isActive = 1;
            var danhSachTreTiem = context.DANH_SACH_TRE_TIEM.FirstOrDefault(x => x.IS_ACTIVE == 0 && x.DANH_SACH_TRE_TIEM_ID == danhSachTreTiemId);
            if (danhSachTreTiem != null)
            {
                // An entry past TRANG_THAI 0 (received, screened or vaccinated) has gone through the
                // four-step process and is refused; 0 or a null status is allowed through.
                if (danhSachTreTiem.TRANG_THAI != null && danhSachTreTiem.TRANG_THAI != 0)
                {
                    throw new UserFriendlyException(@"Không thể xóa đối tượng đã thực hiện quy trình 4 bước khỏi danh sách hẹn tiêm");
                }

                danhSachTreTiem.IS_ACTIVE = isActive;
                // Marking the entry Modified makes Entity Framework write every column of it, not
                // only IS_ACTIVE.
                context.Entry(danhSachTreTiem).State = EntityState.Modified;
                // True only when exactly one row was saved.
                return context.SaveChanges() == 1 ? true : false;
            }
            // Thrown when no live entry has that id.
            throw new UserFriendlyException(@"Đối tượng không tồn tại hoặc đã bị xóa");
        }
    }
}
