/*
 * Records the outcome of a vaccination visit for one child in a vaccination plan, and the
 * follow-up after it. Per-vaccine rows in DANH_SACH_VACXIN_TIEM are matched on child-list id, plan
 * id, vaccine id and dose order, then switched inactive or active. The child's DANH_SACH_TRE_TIEM
 * row receives the visit or follow-up details and is saved last in the methods that update it.
 * CapNhatThongThucHienTiem also passes each given dose's lot and QR data to
 * VacXin2Business.InUiTiem, and TinhToanThuTuMuiTiem works out the next dose number for a vaccine.
 */
using Business.CommonBusiness.KeHoachTiem;
using Model.TCMR;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Business.Business.NiisBusiness
{
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<Model.TCMR.KE_HOACH_TIEM>
    {
        /// <summary>
        /// Runs two loops over the DTO's lists, then updates the child row. In the first loop, each
        /// matched dose row is set inactive, saved and reported. The second loop does the same for
        /// monitored vaccines and also flags their rows for post-vaccination monitoring.
        /// </summary>
        public async Task CapNhatThongThucHienTiem(long ke_hoach_tiem_id, long danh_sach_tre_tiem_id,
           ThucHienTiemDto thucHienTiemDto, long userId, int coSoId)
        {
            foreach (var vacxin in thucHienTiemDto.vaccin_list)
            {
                // The match does not filter on IS_ACTIVE, so a row that is already inactive can
                // still be found; a vaccine with no matching row is skipped and is not reported.
                var vacxinTiem = GetBusiness<DanhSachVacxinTiemBusiness>().Table.FirstOrDefault(i => i.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id && i.KE_HOACH_TIEM_ID == ke_hoach_tiem_id
                   && i.VACXIN_ID == vacxin.vacxin_id && i.THU_TU_MUI_TIEM == vacxin.thu_tu_mui_tiem);
                if (vacxinTiem == null) continue;
                vacxinTiem.IS_ACTIVE = 0;
                await GetBusiness<DanhSachVacxinTiemBusiness>().SaveAsync(vacxinTiem);


                // Each report is sent only after its row has been saved, and it carries the lot
                // number both as batch and as QR code. The vaccine id is turned into a string for
                // productCode, and the stored QR code of the matched row is sent as QRYTE.
                await GetBusiness<VacXin2Business>().InUiTiem(new Model.MongoDbQueryObj.TheoDoiController.Baocao_Tiem_dto
                {
                    DanvanvphanId = 0,
                    batchNumber = vacxin.so_lo,
                    expiryDate = vacxin.han_dung,
                    model = "updated",
                    Page = -1,
                    PageSize = -1,
                    QRcode = vacxin.so_lo,
                    YTENV = coSoId,
                    Userid = userId,
                    productCode = vacxin.vacxin_id + "",
                    QRYTE = vacxinTiem.vaccin_qrcode,
                });
            }
            foreach (var vacxin in thucHienTiemDto.vaccin_monitored_list)
            {
                var vacxinTiem = GetBusiness<DanhSachVacxinTiemBusiness>().Table.FirstOrDefault(i => i.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id && i.KE_HOACH_TIEM_ID == ke_hoach_tiem_id
                  && i.VACXIN_ID == vacxin.vacxin_id && i.THU_TU_MUI_TIEM == vacxin.thu_tu_mui_tiem);
                if (vacxinTiem == null) continue;
                vacxinTiem.IS_ACTIVE = 0;
                // This flag is what separates monitored rows from ordinary dose rows in the
                // filters of TinhToanThuTuMuiTiem and CapNhatTheoDoiSauTiem.
                vacxinTiem.IS_THEO_DOI_PHAN_UNG_SAU_TIEM = true;
                await GetBusiness<DanhSachVacxinTiemBusiness>().SaveAsync(vacxinTiem);
                await GetBusiness<VacXin2Business>().InUiTiem(new Model.MongoDbQueryObj.TheoDoiController.Baocao_Tiem_dto
                {
                    DanvanvphanId = 0,
                    batchNumber = vacxin.so_lo,
                    expiryDate = vacxin.han_dung,
                    model = "updated",
                    Page = -1,
                    PageSize = -1,
                    QRcode = vacxin.so_lo,
                    YTENV = coSoId,
                    Userid = userId,
                    productCode = vacxin.vacxin_id + "",
                    QRYTE = vacxinTiem.vaccin_qrcode,
                });
            }
            // First throws if the child has no active row with this id; by then every dose row
            // from both lists has already been saved and reported.
            var dsttModel = Context.DANH_SACH_TRE_TIEM.First(i => i.IS_ACTIVE == 1 && i.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id);
            dsttModel.IS_DA_DI_TIEM = true;
            dsttModel.NGUOI_THUC_HIEN_TIEM_ID = thucHienTiemDto.nguoi_thuc_hien_tiem_id;
            dsttModel.NGAY_THUC_HIEN_TIEM = thucHienTiemDto.ngay_thuc_hien_tiem;
            // A type id of zero or below leaves the stored TYPE_ID unchanged, while every other
            // field is overwritten even when the DTO value is empty.
            if (thucHienTiemDto.LoaiTiemId > 0)
                dsttModel.TYPE_ID = thucHienTiemDto.LoaiTiemId;
            dsttModel.TINH_TRANG_TIEM_MUI_TIEM = thucHienTiemDto.TINH_TRANG_TIEM_MUI_TIEM;
            dsttModel.DIA_DIEM_TIEM_NGOAI_NHOM_VAC = thucHienTiemDto.DIA_DIEM_TIEM_NGOAI_NHOM_VAC;
            dsttModel.GHI_CHU = thucHienTiemDto.ghi_chu;
            await GetBusiness<DANH_SACH_TRE_TIEMBusiness>().SaveAsync(dsttModel);
        }
        public async Task<DanhSachVacxinTiemDto> TinhToanThuTuMuiTiem(long ke_hoach_tiem_id, long danh_sach_tre_tiem_id, DanhSachVacxinTiemDto vacxinTiem)
        {
            var hdvvbizz = GetBusiness<HuongDanVatVanBusiness>();
            var dstttidbn = GetBusiness<DanhSachVacxinTiemBusiness>();
            int thuTuThucHien = 0;
            // The query runs on a worker thread, and it sets the captured local thuTuThucHien,
            // which starts at zero.
            var item = await Task.Run(() =>
            {
                // This looks for the highest-numbered earlier dose of the same vaccine for this
                // child that is active, not a monitoring row, and has an actual vaccination date.
                var mui_truoc_do = dstttidbn.Context.DANH_SACH_VACXIN_TIEM
                    .Where(i => i.VACXIN_ID == vacxinTiem.vacxin_id
                    && i.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id
                    && !i.IS_THEO_DOI_PHAN_UNG_SAU_TIEM
                    && i.IS_ACTIVE == 1
                    && i.NGAY_THUC_TE_TIEM != null)
                    .OrderByDescending(i => i.THU_TU_MUI_TIEM)
                    .FirstOrDefault();

                var hd = hdvvbizz.Context.HUONG_DAN_VAC_XIN.FirstOrDefault(i => i.IS_ACTIVE == 1 && i.VAC_XIN_ID == vacxinTiem.vacxin_id);
                // A vaccine with no active HUONG_DAN_VAC_XIN row keeps the default value, which a
                // previous dose, when one exists, overrides.
                if (hd != null)
                    thuTuThucHien = hd.MUI_THU_MAY;
                // An earlier dose takes priority over the guidance value: an earlier dose numbered
                // 2 gives 3, and an earlier dose with no number gives 1.
                if (mui_truoc_do != null)
                    thuTuThucHien = mui_truoc_do.THU_TU_MUI_TIEM == null ? 1 : mui_truoc_do.THU_TU_MUI_TIEM.Value + 1;
                return new DanhSachVacxinTiemDto
                {
                    thu_tu_mui_tiem = thuTuThucHien,
                    vacxin_id = vacxinTiem.vacxin_id
                };
            });
            // Every requested date is copied onto the result, whatever dose number was computed.
            foreach (var idx in vacxinTiem.ngay_thuc_hien_tiem)
            {
                item.Dates.Add(idx);
            }
            return item;
        }
        /// <summary>
        /// Moves the child to a new inactive plan-detail row copied from its current one. It then
        /// creates one inactive vaccine row per DTO under that new detail. The saves here are
        /// synchronous.
        /// </summary>
        public void CapNhatDanhSachVacxinTiem(List<DanhSachVacxinTiemDto> vacxinTiems, long keHoachTiemId, long danhSachTreTiemId)
        {
            var tbDstt = GetBusiness<LichSuTiem2Business>();
            var dọiTuongbizz = GetBusiness<DoiTuong2Business>();
            var vacxinbizz = GetBusiness<VacXin2Business>();
            var dsvtbiz = GetBusiness<DanhSachVacxinTiemBusiness>();
            var dsttbiz = GetBusiness<DanhSachTreTiemBusiness>();
            var kht = GetBusiness<KeHoachTiemBusiness>();
            var khtct = GetBusiness<KeHoachTiemChiTietBusiness>();
            // Both lookups use First, so a missing active child row or a missing plan-detail row
            // throws before anything is written.
            var oldDstt = context.DANH_SACH_TRE_TIEM.First(x => x.IS_ACTIVE == 1 && x.DANH_SACH_TRE_TIEM_ID == danhSachTreTiemId);
            var oldKHTCT = context.KE_HOACH_TIEM_CHI_TIET.First(x => x.KE_HOACH_TIEM_CHI_TIET_ID == oldDstt.KE_HOACH_TIEM_CHI_TIET_ID);

            // The copy keeps the plan id, the planned date and the day order, but it is created
            // with IS_ACTIVE set to 0.
            var oldKhtct = new KE_HOACH_TIEM_CHI_TIET()
            {
                IS_ACTIVE = 0,
                KE_HOACH_TIEM_ID = oldKHTCT.KE_HOACH_TIEM_ID,
                NGAY_DU_DINH_TIEM = oldKHTCT.NGAY_DU_DINH_TIEM,
                THU_TU_NGAY_TIEM = oldKHTCT.THU_TU_NGAY_TIEM,
            };
            khtct.Save(oldKhtct);



            // The new detail id is read only after Save, so the order of these steps matters:
            // relinking before saving would not use the saved row's id.
            oldDstt.KE_HOACH_TIEM_CHI_TIET_ID = oldKhtct.KE_HOACH_TIEM_CHI_TIET_ID;
            dsttbiz.Save(oldDstt);

            foreach (var vacxin in vacxinTiems)
            {
                var mm = new DANH_SACH_VACXIN_TIEM()
                {
                    IS_ACTIVE = 0,
                    KE_HOACH_TIEM_CHI_TIET_ID = oldKhtct.KE_HOACH_TIEM_CHI_TIET_ID,
                    VACXIN_ID = vacxin.vacxin_id,
                    THU_TU_MUI_TIEM = (short)vacxin.thu_tu_mui_tiem
                };

                dsvtbiz.Save(mm);

            }

        }
        /// <summary>
        /// Deactivates every active vaccine row for this child and plan, then turns back on only
        /// the monitored vaccines listed in the DTO, creating monitoring rows where none match. The
        /// follow-up details are then written onto the child row.
        /// </summary>
        public async Task CapNhatTheoDoiSauTiem(long ke_hoach_tiem_id, long danh_sach_tre_tiem_id,
         TheoDoiSauTiemDto theoDoiSauTiemDto, long userId, int coSoId)
        {
            var dsttbiz = Context.DANH_SACH_TRE_TIEM.FirstOrDefault(i => i.IS_ACTIVE == 1 && i.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id);
            // The two queries split the active rows on the monitoring flag, and together they
            // cover all active rows for this child and plan.
            var dsvttbiz = Context.DANH_SACH_VACXIN_TIEM.Where(i => i.IS_ACTIVE == 1 && i.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id && i.KE_HOACH_TIEM_ID == ke_hoach_tiem_id && !i.IS_THEO_DOI_PHAN_UNG_SAU_TIEM);
            var dsvttbizzTD = Context.DANH_SACH_VACXIN_TIEM.Where(i => i.IS_ACTIVE == 1 && i.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id && i.KE_HOACH_TIEM_ID == ke_hoach_tiem_id && i.IS_THEO_DOI_PHAN_UNG_SAU_TIEM);

            foreach (var item in dsvttbiz)
            {
                item.IS_ACTIVE = 0;
                Context.DANH_SACH_VACXIN_TIEM.Update(item);
            }
            foreach (var item in dsvttbizzTD)
            {
                item.IS_ACTIVE = 0;
                Context.DANH_SACH_VACXIN_TIEM.Update(item);
            }
            foreach (var vacxin in theoDoiSauTiemDto.monitored_vaccin_list)
            {
                var vacxinTiem = GetBusiness<DanhSachVacxinTiemBusiness>().Table.FirstOrDefault(i => i.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id && i.KE_HOACH_TIEM_ID == ke_hoach_tiem_id
                 && i.VACXIN_ID == vacxin.vacxin_id && i.THU_TU_MUI_TIEM == vacxin.thu_tu_mui_tiem);
                // An existing row is found whatever its active state, so a row that was just
                // turned off in the loops above is turned back on here.
                if (vacxinTiem != null)
                {
                    vacxinTiem.IS_ACTIVE = 1;
                    continue;
                }
                // A new row is linked only through the child's plan-detail id and is flagged as a
                // monitoring row.
                vacxinTiem = new DANH_SACH_VACXIN_TIEM()
                {
                    IS_ACTIVE = 1,
                    KE_HOACH_TIEM_CHI_TIET_ID = dsttbiz.KE_HOACH_TIEM_CHI_TIET_ID,
                    IS_THEO_DOI_PHAN_UNG_SAU_TIEM = true,
                    VACXIN_ID = vacxin.vacxin_id,
                    THU_TU_MUI_TIEM = (short)vacxin.thu_tu_mui_tiem
                };
                Context.DANH_SACH_VACXIN_TIEM.Update(vacxinTiem);
            }

            // The child row comes from FirstOrDefault, so these assignments need an active row
            // with this id to exist.
            dsttbiz.NGAY_TD_PUNG_SAU_TIEM = theoDoiSauTiemDto.ngay_tiem_ung_phat_sau_tiem;
            dsttbiz.TINH_TRANG_TREEM_SAU_TIEM = theoDoiSauTiemDto.TINH_TRANG_TREEM_SAU_TIEM;
            dsttbiz.MUC_TD_IMD_SAU_TIEM = theoDoiSauTiemDto.MUC_TD_IMD_SAU_TIEM;
            dsttbiz.NOI_DUNG_TD_IMD_SAU_TIEM = theoDoiSauTiemDto.NOI_DUNG_TD_IMD_SAU_TIEM;
            dsttbiz.XU_TRI_TD_IMD_SAU_TIEM = theoDoiSauTiemDto.XU_TRI_TD_IMD_SAU_TIEM;
            dsttbiz.DIEU_TRI_NGOAI_TRU_TIEM = theoDoiSauTiemDto.DIEU_TRI_NGOAI_TRU_TIEM;
            dsttbiz.GHI_CHU_SAU_TIEM = theoDoiSauTiemDto.GHI_CHU_SAU_TIEM;

            await GetBusiness<DanhSachTreTiemBusiness>().SaveAsync(dsttbiz);

        }
    }
}
