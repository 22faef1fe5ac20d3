/*
 * Records the result of a vaccination session for one child in a plan. The method loads the
 * child's active list row, any existing execution record for that child and plan, the plan itself
 * and the facility. It then updates or creates the execution record and writes one
 * vaccination-history row per submitted vaccine. History rows that already exist are updated
 * through CapNhatLichSuMuiTiem, and new ones go through ThemLichSuMuiTiem. The list row's status
 * is changed only when a new execution record is created. Every read filters on IS_ACTIVE == 0.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Business.CommonBusiness;
using Business.CommonBusiness.KeHoachTiem;
using Model.TCMR;
using Newtonsoft.Json;
using Payment.Utility;
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Business.Business.NiisBusiness
{
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// The execution record is keyed by plan id plus the child's DOI_TUONG_ID, and that id is
        /// taken from the list row, not passed in. History rows are awaited one at a time, in the
        /// order of DsVacxinTiem.
        /// </summary>
        public async Task CapNhatThongThucHienTiem(long ke_hoach_tiem_id, long danh_sach_tre_tiem_id,
            ThucHienTiemDto thucHienTiemDto, long userId, int coSoId)
        {
            var thucHienTiemBu = GetBusiness<ThucHienTiemBusiness>();
            var danhsachtrebus = GetBusiness<DanhSachTreTiemBusiness>();
            var lichSuTiemBu2 = GetBusiness<LichSuTiem2Business>();

            // First throws InvalidOperationException when no active list row matches, so an
            // unknown or inactive id fails here before anything is saved.
            var danhSachTreTiemEntity =
                context.DANH_SACH_TRE_TIEM.First(x =>
                    x.IS_ACTIVE == 0 && x.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id);
            // FirstOrDefault is used because a missing record is a normal case: null selects the
            // create branch below, and anything else selects the update branch.
            var thucHienTiemEntity =
                context.THUC_HIEN_TIEM.FirstOrDefault(x =>
                    x.IS_ACTIVE == 0 && x.KE_HOACH_TIEM_ID == ke_hoach_tiem_id &&
                    x.DOI_TUONG_ID == danhSachTreTiemEntity.DOI_TUONG_ID);
            var dsVacxinTiemEntity = context.DANH_SACH_VACXIN_TIEM.Where(x =>
                x.IS_ACTIVE == 0 &&
                x.KE_HOACH_TIEM_CHI_TIET_ID == danhSachTreTiemEntity.KE_HOACH_TIEM_CHI_TIET_ID).ToList();
            // The plan row supplies HINH_THUC_TIEM_CHUNG for every history row, and it must exist
            // or First throws.
            var kehoachtiemEntity =
                context.KE_HOACH_TIEM.First(x => x.IS_ACTIVE == 0 && x.KE_HOACH_TIEM_ID == ke_hoach_tiem_id);
            // The facility supplies PHANLOAI, copied into LOAI_CO_SO_TIEM; an unknown coSoId
            // throws here.
            var cosoEntity = context.COSOTIEMCHUNG.First(x =>
                x.IS_ACTIVE == 0 && x.COSO_ID == coSoId);

            if (thucHienTiemEntity != null)
            {
                // The DTO flag is stored as a short: true becomes 1 and false becomes 0.
                thucHienTiemEntity.HOAN_THANH_TIEM = thucHienTiemDto.HoanThanhTiem ? (short)1 : (short)0;
                // The text must match "dd/MM/yyyy HH:mm" exactly, with two-digit day and month and
                // a 24-hour clock. A value with seconds or a one-digit day throws FormatException
                // before this record is saved.
                thucHienTiemEntity.THOI_GIAN_HOAN_THANH = DateTime.ParseExact(thucHienTiemDto.ThoiGianHoanThanh, "dd/MM/yyyy HH:mm", null);
                thucHienTiemBu.Save(thucHienTiemEntity);

                // One timestamp is taken for the whole loop, so every history row touched in this
                // call gets the same NGAY_SUA or NGAY_TAO.
                var dateSysNow = DateTime.Now;
                foreach (var vacxin in thucHienTiemDto.DsVacxinTiem)
                {
                    // A positive lich_su_tiem_id means the DTO points at an existing history row.
                    // Zero or a negative value means no row exists yet.
                    if (vacxin.lich_su_tiem_id > 0)
                    {
                        // The DOI_TUONG_ID condition means the referenced row must belong to this
                        // same child; otherwise First throws and the remaining vaccines are not
                        // processed.
                        var lichSuTiem = context.LICH_SU_TIEM_2.First(x =>
                            x.IS_ACTIVE == 0 && x.LICH_SU_TIEM_ID == vacxin.lich_su_tiem_id &&
                            x.DOI_TUONG_ID == danhSachTreTiemEntity.DOI_TUONG_ID);
                        lichSuTiem.IS_ACTIVE = 0;
                        lichSuTiem.NGAY_SUA = dateSysNow;
                        lichSuTiem.NGUOI_SUA = userId;
                        lichSuTiem.KE_HOACH_TIEM_ID = ke_hoach_tiem_id;
                        lichSuTiem.HINH_THUC_TIEM_CHUNG = kehoachtiemEntity.HINH_THUC_TIEM_CHUNG;
                        lichSuTiem.DOI_TUONG_ID = danhSachTreTiemEntity.DOI_TUONG_ID;
                        // The injection date is the parsed completion time from the DTO, not the
                        // current clock.
                        lichSuTiem.NGAY_TIEM = thucHienTiemEntity.THOI_GIAN_HOAN_THANH;
                        lichSuTiem.VACXIN_ID = vacxin.vacxin_id;
                        lichSuTiem.LO_VACXIN = vacxin.so_lo_vat_tu_vacxin;
                        lichSuTiem.LO_DUNG_MOI = vacxin.so_lo_vat_tu_dung_moi;
                        lichSuTiem.TRANG_THAI_MUI_TIEM = (short)vacxin.trang_thai_mui_tiem;
                        // Nullable ints map to nullable shorts, so a missing value stays null
                        // rather than becoming 0.
                        lichSuTiem.VGBSS_24H = vacxin.vgbss_24h != null ? (short)vacxin.vgbss_24h : (short?)null;
                        lichSuTiem.SO_MUI_UV = vacxin.so_mui_uv != null ? (short)vacxin.so_mui_uv : (short?)null;
                        lichSuTiem.CAN_BO_TIEM = thucHienTiemDto.CanBoTiemId;
                        // The (short) casts on status and dose order narrow int values from the
                        // DTO.
                        lichSuTiem.THU_TU_MUI_TIEM_KE_HOACH = (short)vacxin.thu_tu_mui_tiem;
                        lichSuTiem.CO_SO_ID = coSoId;
                        lichSuTiem.LOAI_CO_SO_TIEM = cosoEntity.PHANLOAI;
                        // Awaiting each call keeps the updates sequential. A failure stops the
                        // loop, but the execution record saved above is not rolled back here.
                        await lichSuTiemBu2.CapNhatLichSuMuiTiem(lichSuTiem).ConfigureAwait(false);
                    }
                    else
                    {
                        // Without an existing row, a history row is created only for statuses 2
                        // and 3. For any other status the vaccine is skipped, so nothing is
                        // written for it.
                        if (vacxin.trang_thai_mui_tiem == 2 ||
                            vacxin.trang_thai_mui_tiem == 3)
                        {
                            // A new row gets NGAY_TAO and NGUOI_TAO, while the update path sets
                            // NGAY_SUA and NGUOI_SUA instead.
                            var lichSuTiem = new LICH_SU_TIEM_2();
                            lichSuTiem.IS_ACTIVE = 0;
                            lichSuTiem.NGAY_TAO = dateSysNow;
                            lichSuTiem.NGUOI_TAO = userId;
                            lichSuTiem.KE_HOACH_TIEM_ID = ke_hoach_tiem_id;
                            lichSuTiem.HINH_THUC_TIEM_CHUNG = kehoachtiemEntity.HINH_THUC_TIEM_CHUNG;
                            lichSuTiem.DOI_TUONG_ID = danhSachTreTiemEntity.DOI_TUONG_ID;
                            lichSuTiem.NGAY_TIEM = thucHienTiemEntity.THOI_GIAN_HOAN_THANH;
                            lichSuTiem.VACXIN_ID = vacxin.vacxin_id;
                            lichSuTiem.LO_VACXIN = vacxin.so_lo_vat_tu_vacxin;
                            lichSuTiem.LO_DUNG_MOI = vacxin.so_lo_vat_tu_dung_moi;
                            lichSuTiem.TRANG_THAI_MUI_TIEM = (short)vacxin.trang_thai_mui_tiem;
                            lichSuTiem.VGBSS_24H = vacxin.vgbss_24h != null ? (short)vacxin.vgbss_24h : (short?)null;
                            lichSuTiem.SO_MUI_UV = vacxin.so_mui_uv != null ? (short)vacxin.so_mui_uv : (short?)null;
                            lichSuTiem.CAN_BO_TIEM = thucHienTiemDto.CanBoTiemId;
                            lichSuTiem.THU_TU_MUI_TIEM_KE_HOACH = (short)vacxin.thu_tu_mui_tiem;
                            lichSuTiem.CO_SO_ID = coSoId;
                            lichSuTiem.LOAI_CO_SO_TIEM = cosoEntity.PHANLOAI;
                            // ThemLichSuMuiTiem receives the fully populated row; its id is not
                            // set here.
                            await lichSuTiemBu2.ThemLichSuMuiTiem(lichSuTiem).ConfigureAwait(false);
                        }
                    }
                }
            }
            else
            {
                // The create path builds the execution record from the same DTO fields as the
                // update path. It also sets the plan and child ids, because no row carries them
                // yet.
                thucHienTiemEntity = new THUC_HIEN_TIEM();
                thucHienTiemEntity.IS_ACTIVE = 0;
                thucHienTiemEntity.HOAN_THANH_TIEM = thucHienTiemDto.HoanThanhTiem ? (short)1 : (short)0;
                thucHienTiemEntity.THOI_GIAN_HOAN_THANH = DateTime.ParseExact(thucHienTiemDto.ThoiGianHoanThanh, "dd/MM/yyyy HH:mm", null);
                thucHienTiemEntity.KE_HOACH_TIEM_ID = ke_hoach_tiem_id;
                thucHienTiemEntity.DOI_TUONG_ID = danhSachTreTiemEntity.DOI_TUONG_ID;
                // Saving before the loop means the record exists even if a later history write
                // throws.
                thucHienTiemBu.Save(thucHienTiemEntity);

                // Any one vaccine with status 2 moves the child's list row to status 3. For
                // example, statuses [1, 2] set it, while [1, 3] leave it unchanged. The update
                // branch above does not touch the list row.
                if (thucHienTiemDto.DsVacxinTiem.Any(x => x.trang_thai_mui_tiem == 2))
                {
                    danhSachTreTiemEntity.TRANG_THAI = 3;
                    danhsachtrebus.Save(danhSachTreTiemEntity);
                }

                // As in the update branch, one shared timestamp is used for all history rows
                // written in this pass.
                var dateSysNow = DateTime.Now;
                foreach (var vacxin in thucHienTiemDto.DsVacxinTiem)
                {
                    if (vacxin.lich_su_tiem_id > 0)
                    {
                        // The child id from the list row is again required to match, which keeps a
                        // DTO from editing another child's history.
                        var lichSuTiem = context.LICH_SU_TIEM_2.First(x =>
                            x.IS_ACTIVE == 0 && x.LICH_SU_TIEM_ID == vacxin.lich_su_tiem_id &&
                            x.DOI_TUONG_ID == danhSachTreTiemEntity.DOI_TUONG_ID);
                        lichSuTiem.IS_ACTIVE = 0;
                        lichSuTiem.NGAY_SUA = dateSysNow;
                        lichSuTiem.NGUOI_SUA = userId;
                        lichSuTiem.KE_HOACH_TIEM_ID = ke_hoach_tiem_id;
                        lichSuTiem.HINH_THUC_TIEM_CHUNG = kehoachtiemEntity.HINH_THUC_TIEM_CHUNG;
                        lichSuTiem.DOI_TUONG_ID = danhSachTreTiemEntity.DOI_TUONG_ID;
                        // NGAY_TIEM reads the completion time just set on the new execution
                        // record.
                        lichSuTiem.NGAY_TIEM = thucHienTiemEntity.THOI_GIAN_HOAN_THANH;
                        lichSuTiem.VACXIN_ID = vacxin.vacxin_id;
                        lichSuTiem.LO_VACXIN = vacxin.so_lo_vat_tu_vacxin;
                        lichSuTiem.LO_DUNG_MOI = vacxin.so_lo_vat_tu_dung_moi;
                        lichSuTiem.TRANG_THAI_MUI_TIEM = (short)vacxin.trang_thai_mui_tiem;
                        lichSuTiem.VGBSS_24H = vacxin.vgbss_24h != null ? (short)vacxin.vgbss_24h : (short?)null;
                        lichSuTiem.SO_MUI_UV = vacxin.so_mui_uv != null ? (short)vacxin.so_mui_uv : (short?)null;
                        lichSuTiem.CAN_BO_TIEM = thucHienTiemDto.CanBoTiemId;
                        lichSuTiem.THU_TU_MUI_TIEM_KE_HOACH = (short)vacxin.thu_tu_mui_tiem;
                        lichSuTiem.CO_SO_ID = coSoId;
                        lichSuTiem.LOAI_CO_SO_TIEM = cosoEntity.PHANLOAI;
                        // Existing rows are updated even when the execution record itself is new.
                        await lichSuTiemBu2.CapNhatLichSuMuiTiem(lichSuTiem).ConfigureAwait(false);
                    }
                    else
                    {
                        // Only statuses 2 and 3 produce a new history row; other statuses are
                        // dropped silently.
                        if (vacxin.trang_thai_mui_tiem == 2 ||
                            vacxin.trang_thai_mui_tiem == 3)
                        {
                            var lichSuTiem = new LICH_SU_TIEM_2();
                            lichSuTiem.IS_ACTIVE = 0;
                            lichSuTiem.NGAY_TAO = dateSysNow;
                            lichSuTiem.NGUOI_TAO = userId;
                            lichSuTiem.KE_HOACH_TIEM_ID = ke_hoach_tiem_id;
                            lichSuTiem.HINH_THUC_TIEM_CHUNG = kehoachtiemEntity.HINH_THUC_TIEM_CHUNG;
                            lichSuTiem.DOI_TUONG_ID = danhSachTreTiemEntity.DOI_TUONG_ID;
                            lichSuTiem.NGAY_TIEM = thucHienTiemEntity.THOI_GIAN_HOAN_THANH;
                            lichSuTiem.VACXIN_ID = vacxin.vacxin_id;
                            lichSuTiem.LO_VACXIN = vacxin.so_lo_vat_tu_vacxin;
                            lichSuTiem.LO_DUNG_MOI = vacxin.so_lo_vat_tu_dung_moi;
                            lichSuTiem.TRANG_THAI_MUI_TIEM = (short)vacxin.trang_thai_mui_tiem;
                            lichSuTiem.VGBSS_24H = vacxin.vgbss_24h != null ? (short)vacxin.vgbss_24h : (short?)null;
                            lichSuTiem.SO_MUI_UV = vacxin.so_mui_uv != null ? (short)vacxin.so_mui_uv : (short?)null;
                            lichSuTiem.CAN_BO_TIEM = thucHienTiemDto.CanBoTiemId;
                            lichSuTiem.THU_TU_MUI_TIEM_KE_HOACH = (short)vacxin.thu_tu_mui_tiem;
                            lichSuTiem.CO_SO_ID = coSoId;
                            lichSuTiem.LOAI_CO_SO_TIEM = cosoEntity.PHANLOAI;
                            // Each new row is awaited before the next vaccine is handled, so rows
                            // are added in DTO order.
                            await lichSuTiemBu2.ThemLichSuMuiTiem(lichSuTiem).ConfigureAwait(false);
                        }
                    }
                }
            }
        }

    }
}
