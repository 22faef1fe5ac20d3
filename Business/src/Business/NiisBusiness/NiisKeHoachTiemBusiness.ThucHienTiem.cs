/*
 * Records one completed vaccination session for a child and brings that child's immunisation plans
 * into line with it. An event row is written first, and then the selected plan is marked as done;
 * for the same-administrative-unit case, every matching pending in-facility plan is marked done as
 * well. For each vaccine given, a helper works out the vaccine grouping and history flag. The code
 * then either closes a matching in-facility plan or adds a new plan row, and adds a history row
 * linked to the event. All work goes through the one shared context, so the points at which it
 * saves decide which changes later queries can see.
 */
using Business.CommonBusiness.KeHoachTiem;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity;
using Business.Business.NiisBusiness;
using Z.EntityFramework.Plus;
using Business.CommonBusiness;

namespace Business.Business.NiisBusiness
{
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        public async Task ThucHienTiem(ThucHienTiemDto thucHienTiemDto, long userId, int coSoId, long danh_sach_tre_tiem_id, long ke_hoach_tiem_id)
        {
            // The history helper is built on this class's context, so its reads run on the same
            // unit of work as the inserts and updates below.
            var lichSuTiemBusiness = new LichSuTiem2Business(context, thucHienTiemBusiness);

            var thuc_hien_tiem = new THUC_HIEN_TIEM
            {
                danhSachTreTiemId = danh_sach_tre_tiem_id,
                ketQuaTiem = 1,
                ngayThucHien = thucHienTiemDto.ThongTinTreUpdate?.NgayTiem,
                userId = userId,
                nguoiThucHien = thucHienTiemDto.ThongTinTreUpdate.NguoiThuchien,
                theTiemChungId = thucHienTiemDto.ThongTinTreUpdate.theTiemChungId,
                shareTable = thucHienTiemDto.ThongTinTreUpdate.shareTable,
                verionOfData = thucHienTiemDto.ThongTinTreUpdate.verionOfData,
                coSoDaTiemId = thucHienTiemDto.ThongTinTreUpdate.coSoDaTiemId,
                nuocTiem = thucHienTiemDto.ThongTinTreUpdate.nuocTiem,
                dungTuyen = thucHienTiemDto.ThongTinTreUpdate.dungTuyen,
                cachThucHienId = thucHienTiemDto.ThongTinTreUpdate.cachThucHienId,
                nghiTiemTruoc = thucHienTiemDto.ThongTinTreUpdate.nghiTiemTruoc,
                ghiChu = thucHienTiemDto.ThongTinTreUpdate.ghiChu,
                trangThaiXoa = 0,
                lyDo = thucHienTiemDto.ThongTinTreUpdate.lydo,
            };
            // This replaces the coSoDaTiemId copied from the DTO just above, so the facility
            // passed in by the caller is always the one stored on the event.
            thuc_hien_tiem.coSoDaTiemId = coSoId;
            await thucHienTiemBusiness.InsertAsync(thuc_hien_tiem).ConfigureAwait(false);

            // Plans are updated only when a plan id is given; with 0 or less, this block is
            // skipped and only the per-vaccine work below runs.
            if (ke_hoach_tiem_id > 0)
            {
                var ke_hoach_tiem = context.KE_HOACH_TIEM.FirstOrDefault(x => x.Id == ke_hoach_tiem_id);
                if (ke_hoach_tiem != null)
                {
                    ke_hoach_tiem.trangThai = ((int)EnumTrangThaiKeHoach.DaTiem);
                    // Flagging only trangThai as modified limits the update to that column on this
                    // tracked entity.
                    context.Entry(ke_hoach_tiem).Property(x => x.trangThai).IsModified = true;
                    await this.UpdateAsync(ke_hoach_tiem).ConfigureAwait(false);
                }

                // In this case, all active, still-untaken plans for the child that have trungDen 1
                // and were made inside the facility are closed too, not just the selected one.
                if (thucHienTiemDto.ThongTinTreUpdate.TruongHop == "TRE_CUNG_DBHC")
                {
                    var kehoachtiem = context.KE_HOACH_TIEM.Where(p => p.thongTinTreId == danh_sach_tre_tiem_id && p.ketQua == (int)ETrangThaiThucHienTiem.ChuaTiem && p.trangThaiXoa == (int)ETrangThaiXoa.Active && p.trungDen == 1 && p.injectedInsideCSTC == true).ToList();
                    if (kehoachtiem != null && kehoachtiem.Count() > 0)
                    {
                        foreach (var item in kehoachtiem)
                        {
                            item.trangThai = ((int)EnumTrangThaiKeHoach.DaTiem);
                            context.Entry(item).Property(x => x.trangThai).IsModified = true;
                            await base.UpdateAsync(item).ConfigureAwait(false);
                        }
                    }
                }
            }
            // Saving here writes the event row and the plan changes, so thuc_hien_tiem.Id holds
            // its generated key before the history rows use it.
            await context.SaveChangesAsync().ConfigureAwait(false);
            List<DanhSachVacxinTiemDto> danh_sach_vacxin = thucHienTiemDto.ThongTinTreUpdate.DanhSachVacxinTiem;
            // This cast throws InvalidOperationException when NgayTiem is null, so a session date
            // is required.
            DateTime ngayTiem = (DateTime)thucHienTiemDto.ThongTinTreUpdate.NgayTiem;
            // History rows are added to this collection and not inserted one by one, so they are
            // written with the final save through the event's relationship.
            thuc_hien_tiem.LicHSuTiem = new List<LICH_SU_TIEM>();
            foreach (var item in danh_sach_vacxin)
            {
                // Falls back to 0 when LoaiVacxinTiemIds is null or empty; the first id is also
                // stored as vaccineTiemPhong below.
                var determinationVaccine = item.LoaiVacxinTiemIds?.FirstOrDefault() ?? 0;
                var injectionInfo = await lichSuTiemBusiness.GetListLichSuTiemUpdate(danh_sach_tre_tiem_id, item.MuiVacxin.Value, ngayTiem, determinationVaccine).ConfigureAwait(false);
                // The helper's result is read by member name; a null or empty determination list,
                // or a null first element, becomes 0, and a null inHistory converts to false.
                var determination = ((List<Nullable<int>>)injectionInfo.determination)?.FirstOrDefault() ?? 0;
                var inHistory = Convert.ToBoolean(injectionInfo.inHistory);
                // A plan matches on grouping and dose, or as a wildcard with trangThai 1 whose
                // grouping is 0 and dose 0 or 5; for grouping 7, dose 2, a plan (7, 2) matches,
                // and so does (trangThai 1, 0, 5).
                var another = await context.KE_HOACH_TIEM.FirstOrDefaultAsync(x => x.injectedInsideCSTC == true && x.danhSachTreTiemId == danh_sach_tre_tiem_id &&
                (x.determinationVaccine == determination || (x.trangThai == 1 && x.determinationVaccine == 0)) &&
                (x.mui == item.MuiVacxin || (x.trangThai == 1 && (x.mui == 0 || x.mui == 5)))).ConfigureAwait(false);
                if (another != null)
                {
                    another.trangThai = ((int)EnumTrangThaiKeHoach.DaTiem);
                    context.Entry(another).Property(x => x.trangThai).IsModified = true;
                    await this.UpdateAsync(another).ConfigureAwait(false);
                    // Saving now lets the next vaccine's database query see this plan as already
                    // updated.
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
                else
                {
                    // Id is left unset, like the event and history rows of this method, so the
                    // key is generated on save and each new plan row gets its own.
                    var keHoachTiem = new KE_HOACH_TIEM
                    {
                        danhSachTreTiemId = danh_sach_tre_tiem_id,
                        thongTinTreId = danh_sach_tre_tiem_id,
                        determinationVaccine = determination,
                        inHistory = inHistory,
                        ngayTiemDuTinh = ngayTiem,
                        trangThai = (int)EnumTrangThaiKeHoach.DaTiem,
                        mui = item.MuiVacxin,
                        ketQua = ((int)EnumTrangThaiKeHoach.ChuaTiem),
                        trangThaiXoa = ((int)ETrangThaiXoa.Active),
                        ngayTao = DateTime.Now,
                        loaiIch = (int)ELoaiQuanLy.TRETHEO_SOSANH,
                        injectedInsideCSTC = false,
                    };
                    // The new plan is only tracked here and is written by the final save.
                    await base.InsertAsync(keHoachTiem).ConfigureAwait(false);
                }
                // keHoachTiemId is the plan id the caller passed in, not the plan matched or
                // created above.
                LICH_SU_TIEM lichSuTiem = new LICH_SU_TIEM
                {
                    danhSachTreTiemId = danh_sach_tre_tiem_id,
                    thongTinTreId = danh_sach_tre_tiem_id,
                    determinationVaccine = determination,
                    inHistory = inHistory,
                    ketQuaTiem = ((int)ETrangThaiThucHienTiem.DaTiem),
                    mui = item.MuiVacxin,
                    thucHienTiemId = thuc_hien_tiem.Id,
                    vaccineTiemPhong = item.LoaiVacxinTiemIds?.FirstOrDefault() ?? 0,
                    ngayTiem = ngayTiem,
                    theoLich = 1,
                    soLo = item.SoLo,
                    ngayHetHan = item.NgayHetHan,
                    danhSachVacxinPhanBoId = item.Id,
                    shareTable = item.ShareTable,
                    keHoachTiemId = ke_hoach_tiem_id,
                    lieuLuongId = item.LieuLuongId ?? 0,
                    coSoTiemId = coSoId,
                    ngayTao = DateTime.Now,
                    trangThai = ((int)ETrangThaiLichSu.HoanThanh),
                    injectedInsideCSTC = ((int)EnumTrangThaiKeHoach.DaTiem),
                    shareTmp = null,
                    vaiTroNguoiTiem = item.VaiTroNguoiTiem,
                    toaNhaTiemId = item.ToaNhaTiemId,
                    phongTiemId = item.PhongTiemId,
                    voTricoBcgSAu = item.OSanhTay,
                    lotChongHangGia = item.lotChongHangGia == true ? true : false,
                    ngayTu = thucHienTiemDto.ThongTinTreUpdate.NgayTiemTu,
                    ngayToi = thucHienTiemDto.ThongTinTreUpdate.NgayTiemToi,
                    namUong = thucHienTiemDto.ThongTinTreUpdate.NamUong,
                    soLanUong = thucHienTiemDto.ThongTinTreUpdate.SoLanUong
                };
                thuc_hien_tiem.LicHSuTiem.Add(lichSuTiem);
            }
            // Writes the new plan rows and every history row gathered in the loop.
            await context.SaveChangesAsync().ConfigureAwait(false);
        }
    }
}
