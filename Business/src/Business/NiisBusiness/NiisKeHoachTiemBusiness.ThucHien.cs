using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Business.CommonBusiness.KeHoachTiem;
using Business.Exceptions;
using Model.TCMR;

namespace Business.Business.NiisBusiness
{
    /// <summary>
    /// The session steps the plan controller calls: the staff of a session, adding children, a
    /// child's screening, vaccine list and follow-up.
    /// </summary>
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// The live staff of a plan grouped by role (THANH_PHAN_BUOI_TIEM.VAI_TRO), with the staff
        /// member who signs the invitations.
        /// </summary>
        public ThanhPhanBuoiTiemOutputDto GetThanhPhanBuoiTiem(long keHoachTiemId)
        {
            var dsCanBo = (from tp in context.THANH_PHAN_BUOI_TIEM
                           from cb in context.CAN_BO
                           where tp.CAN_BO_ID == cb.CAN_BO_ID && tp.KE_HOACH_TIEM_ID == keHoachTiemId && tp.IS_ACTIVE == Constants.IS_ACTIVE
                           select new { tp.VAI_TRO, cb.CAN_BO_ID, cb.TEN_CAN_BO, cb.CO_SO_ID, cb.DIENTHOAI, cb.CHUC_VU, cb.TRINH_DO_CHUYEN_MON_ID })
                .ToList()
                .Select(x => new CanBoBuoiTiemDto
                {
                    CanBoId = (long)x.CAN_BO_ID,
                    TenCanBo = x.TEN_CAN_BO,
                    CoSoId = (long)(x.CO_SO_ID ?? 0),
                    SoDienThoai = x.DIENTHOAI,
                    ChucVuId = x.CHUC_VU,
                    TrinhDoChuyenMonId = x.TRINH_DO_CHUYEN_MON_ID,
                    VaiTroId = x.VAI_TRO
                }).ToList();
            Func<VaiTroThanhPhanBuoiTiem, List<CanBoBuoiTiemDto>> theoVaiTro = vaiTro => dsCanBo.Where(x => x.VaiTroId == (short)vaiTro).ToList();
            var nguoiKyThuMoi = context.KE_HOACH_TIEM.Where(x => x.KE_HOACH_TIEM_ID == keHoachTiemId).Select(x => x.NGUOI_KY_THU_MOI).FirstOrDefault();
            return new ThanhPhanBuoiTiemOutputDto
            {
                PhuTrach = theoVaiTro(VaiTroThanhPhanBuoiTiem.phuTrach).FirstOrDefault(),
                TiepDon = theoVaiTro(VaiTroThanhPhanBuoiTiem.tiepDon),
                KhamSangLoc = theoVaiTro(VaiTroThanhPhanBuoiTiem.khamSangLoc),
                ThucHienTiem = theoVaiTro(VaiTroThanhPhanBuoiTiem.thucHienTiem),
                TheoDoiSauTiem = theoVaiTro(VaiTroThanhPhanBuoiTiem.theoDoiSauTiem),
                KyThuMoi = context.CAN_BO.Where(x => x.CAN_BO_ID == nguoiKyThuMoi).ToList()
                    .Select(x => new CanBoBuoiTiemDto { CanBoId = (long)x.CAN_BO_ID, TenCanBo = x.TEN_CAN_BO, CoSoId = (long)(x.CO_SO_ID ?? 0), SoDienThoai = x.DIENTHOAI })
                    .FirstOrDefault()
            };
        }

        /// <summary>
        /// Adds children to a day (THU_TU_NGAY_TIEM) of their plan at the given session time. An
        /// unknown child or day, or a child already in the plan, stops the call before anything is
        /// saved. Returns the ids of the new list entries.
        /// </summary>
        public List<decimal> BoSungDoiTuongVaoKeHoach(List<BoSungDoiTuongInputDto> input, long userId)
        {
            var dsMoi = new List<DANH_SACH_TRE_TIEM>();
            // The list ids are numbered by the database, so the rows are written with plain inserts
            // and their ids read back.
            foreach (var item in input)
            {
                var doiTuong = context.DOI_TUONG_2.FirstOrDefault(x => x.MA_DOI_TUONG == item.MaDoiTuong && x.IS_ACTIVE == Constants.ACTIVE);
                if (doiTuong == null)
                    throw new UserFriendlyException("Đối tượng " + item.MaDoiTuong + " không tồn tại hoặc đã bị xóa");
                var ngayTiem = context.KE_HOACH_TIEM_CHI_TIET.FirstOrDefault(x => x.KE_HOACH_TIEM_ID == item.KeHoachTiemId && x.THU_TU_NGAY_TIEM == item.ThuTuNgayTiem && x.IS_ACTIVE == Constants.ACTIVE);
                if (ngayTiem == null)
                    throw new UserFriendlyException("Ngày tiêm không thuộc kế hoạch");
                var daCoTrongKeHoach = (from ds in context.DANH_SACH_TRE_TIEM
                                        join ct in context.KE_HOACH_TIEM_CHI_TIET on ds.KE_HOACH_TIEM_CHI_TIET_ID equals ct.KE_HOACH_TIEM_CHI_TIET_ID
                                        where ct.KE_HOACH_TIEM_ID == item.KeHoachTiemId && ds.DOI_TUONG_ID == doiTuong.DOI_TUONG_2_ID
                                            && ds.IS_ACTIVE == Constants.IS_ACTIVE && ct.IS_ACTIVE == Constants.ACTIVE
                                        select ds).Any();
                if (daCoTrongKeHoach || dsMoi.Any(x => x.DOI_TUONG_ID == doiTuong.DOI_TUONG_2_ID))
                    throw new UserFriendlyException("Đối tượng " + item.MaDoiTuong + " đã có trong kế hoạch");
                dsMoi.Add(new DANH_SACH_TRE_TIEM
                {
                    KE_HOACH_TIEM_CHI_TIET_ID = ngayTiem.KE_HOACH_TIEM_CHI_TIET_ID,
                    DOI_TUONG_ID = doiTuong.DOI_TUONG_2_ID,
                    THOI_GIAN_TIEM = item.ThoiGianTiem,
                    IS_ACTIVE = Constants.IS_ACTIVE,
                    TRANG_THAI = 0,
                    NGAY_TAO = DateTime.Now,
                    NGUOI_TAO = userId
                });
            }
            foreach (var moi in dsMoi)
            {
                Execute(@"INSERT INTO DANH_SACH_TRE_TIEM (KE_HOACH_TIEM_CHI_TIET_ID, DOI_TUONG_ID, THOI_GIAN_TIEM, IS_ACTIVE, TRANG_THAI, NGAY_TAO, NGUOI_TAO)
                          VALUES (:KE_HOACH_TIEM_CHI_TIET_ID, :DOI_TUONG_ID, :THOI_GIAN_TIEM, 0, 0, :NGAY_TAO, :NGUOI_TAO)", moi);
            }
            return dsMoi.Select(x => QueryFirst<decimal>(@"SELECT MAX(DANH_SACH_TRE_TIEM_ID) FROM DANH_SACH_TRE_TIEM
                                                            WHERE KE_HOACH_TIEM_CHI_TIET_ID = :KE_HOACH_TIEM_CHI_TIET_ID AND DOI_TUONG_ID = :DOI_TUONG_ID AND IS_ACTIVE = 0", x)).ToList();
        }

        /// <summary>
        /// The screening of a child in the plan, shaped by its kind (KHAM_SANG_LOC.PHAN_LOAI: 2 and
        /// 3 at a hospital, 4 and 5 outside); null when the child has not been screened.
        /// </summary>
        public KhamSangLocDto LayThongTinKhamSangLoc(long keHoachTiemId, long danhSachTreTiemId)
        {
            var danhSachTreTiem = context.DANH_SACH_TRE_TIEM.FirstOrDefault(x => x.IS_ACTIVE == Constants.IS_ACTIVE && x.DANH_SACH_TRE_TIEM_ID == danhSachTreTiemId);
            if (danhSachTreTiem == null)
                throw new UserFriendlyException("Đối tượng không nằm trong kế hoạch");
            var doiTuong = context.DOI_TUONG_2.First(x => x.DOI_TUONG_2_ID == danhSachTreTiem.DOI_TUONG_ID);
            var khamSangLoc = context.KHAM_SANG_LOC.FirstOrDefault(x => x.IS_ACTIVE == Constants.ACTIVE && x.KE_HOACH_TIEM_ID == keHoachTiemId && x.DOI_TUONG_ID == danhSachTreTiem.DOI_TUONG_ID);
            if (khamSangLoc == null)
                return null;
            switch ((int?)khamSangLoc.PHAN_LOAI)
            {
                case 2:
                    return LayThongTinKhamSangLocSoSinhBenhVien(khamSangLoc, doiTuong, danhSachTreTiemId);
                case 3:
                    return LayThongTinKhamSangLocTren1TuoiBenhVien(khamSangLoc, doiTuong, danhSachTreTiemId);
                case (int)KhamSangLocPhanLoai.SO_SINH:
                    return LayThongTinKhamSangLocSoSinhNgoaiBenhVien(khamSangLoc, doiTuong, danhSachTreTiemId);
                case (int)KhamSangLocPhanLoai.TREN_1_THANG_TUOI:
                    return LayThongTinKhamSangLocTren1ThangTuoiNgoaiBenhVien(khamSangLoc, doiTuong, danhSachTreTiemId);
                default:
                    throw new UserFriendlyException("Nội dung khám sàng lọc không hợp lệ");
            }
        }

        /// <summary>
        /// Gives the child a vaccine list of its own: the child moves to a copy of its plan day and
        /// the vaccines are listed under that copy, so the other children of the day keep theirs.
        /// </summary>
        public void CapNhatDanhSachVacxinTiem(List<DanhSachVacxinTiemDto> vacxinTiems, long keHoachTiemId, long danhSachTreTiemId)
        {
            var danhSachTreTiem = context.DANH_SACH_TRE_TIEM.FirstOrDefault(x => x.IS_ACTIVE == Constants.IS_ACTIVE && x.DANH_SACH_TRE_TIEM_ID == danhSachTreTiemId);
            if (danhSachTreTiem == null)
                throw new UserFriendlyException("Đối tượng không nằm trong kế hoạch");
            var ngayCu = context.KE_HOACH_TIEM_CHI_TIET.First(x => x.KE_HOACH_TIEM_CHI_TIET_ID == danhSachTreTiem.KE_HOACH_TIEM_CHI_TIET_ID);
            // The new rows are numbered by the database: plain inserts, then the day is read back.
            var ngay = new { KeHoachTiemId = ngayCu.KE_HOACH_TIEM_ID, NgayDuDinhTiem = ngayCu.NGAY_DU_DINH_TIEM, ThuTuNgayTiem = ngayCu.THU_TU_NGAY_TIEM };
            Execute(@"INSERT INTO KE_HOACH_TIEM_CHI_TIET (KE_HOACH_TIEM_ID, NGAY_DU_DINH_TIEM, THU_TU_NGAY_TIEM, IS_ACTIVE)
                      VALUES (:KeHoachTiemId, :NgayDuDinhTiem, :ThuTuNgayTiem, 0)", ngay);
            var ngayMoiId = QueryFirst<decimal>(@"SELECT MAX(KE_HOACH_TIEM_CHI_TIET_ID) FROM KE_HOACH_TIEM_CHI_TIET
                                                  WHERE KE_HOACH_TIEM_ID = :KeHoachTiemId AND THU_TU_NGAY_TIEM = :ThuTuNgayTiem", ngay);
            foreach (var vacxin in vacxinTiems)
            {
                Execute(@"INSERT INTO DANH_SACH_VACXIN_TIEM (KE_HOACH_TIEM_CHI_TIET_ID, MUI_TIEM_ID, VACXIN_ID, THU_TU_MUI_TIEM, IS_ACTIVE)
                          VALUES (:Id, 0, :VacxinId, :ThuTuMuiTiem, 0)", new { Id = ngayMoiId, VacxinId = vacxin.vacxin_id, ThuTuMuiTiem = vacxin.thu_tu_mui_tiem });
            }
            danhSachTreTiem.KE_HOACH_TIEM_CHI_TIET_ID = ngayMoiId;
            context.SaveChanges();
        }

        /// <summary>
        /// Records who followed the child up after the plan's doses and the reaction seen. The
        /// follow-up of the plan and child is created or updated and tied to the doses given in the
        /// plan; the reaction is then written as for a single dose.
        /// </summary>
        public async Task CapNhatTheoDoiSauTiem(long ke_hoach_tiem_id, long danh_sach_tre_tiem_id, TheoDoiSauTiemDto theoDoiSauTiemDto, long userId, int coSoId)
        {
            var danhSachTreTiem = context.DANH_SACH_TRE_TIEM.FirstOrDefault(x => x.IS_ACTIVE == Constants.IS_ACTIVE && x.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id);
            if (danhSachTreTiem == null)
                throw new UserFriendlyException("Đối tượng không nằm trong kế hoạch");
            var dsLichSuTiem = context.LICH_SU_TIEM_2.Where(x => x.IS_ACTIVE == Constants.ACTIVE && x.KE_HOACH_TIEM_ID == ke_hoach_tiem_id && x.DOI_TUONG_ID == danhSachTreTiem.DOI_TUONG_ID).ToList();
            if (dsLichSuTiem.Count == 0)
                throw new UserFriendlyException("Đối tượng chưa được tiêm trong kế hoạch");
            var theoDoiSauTiem = context.THEO_DOI_SAU_TIEM.FirstOrDefault(x => x.IS_ACTIVE == Constants.ACTIVE && x.KE_HOACH_TIEM_ID == ke_hoach_tiem_id && x.DOI_TUONG_ID == danhSachTreTiem.DOI_TUONG_ID);
            if (theoDoiSauTiem == null)
            {
                // Numbered by the database: a plain insert, then the row is read back.
                Execute(@"INSERT INTO THEO_DOI_SAU_TIEM (KE_HOACH_TIEM_ID, DOI_TUONG_ID, IS_ACTIVE, NGUOI_TAO, NGAY_TAO) VALUES (:KeHoachTiemId, :DoiTuongId, 0, :UserId, :NgayTao)",
                    new { KeHoachTiemId = ke_hoach_tiem_id, DoiTuongId = danhSachTreTiem.DOI_TUONG_ID, UserId = userId, NgayTao = DateTime.Now });
                theoDoiSauTiem = context.THEO_DOI_SAU_TIEM.First(x => x.IS_ACTIVE == Constants.ACTIVE && x.KE_HOACH_TIEM_ID == ke_hoach_tiem_id && x.DOI_TUONG_ID == danhSachTreTiem.DOI_TUONG_ID);
            }
            theoDoiSauTiem.CAN_BO_THEO_DOI_ID = theoDoiSauTiemDto.CanBoTheoDoiId;
            context.SaveChanges();
            dsLichSuTiem.ForEach(x => x.THEO_DOI_SAU_TIEM_ID = theoDoiSauTiem.THEO_DOI_SAU_TIEM_ID);
            context.SaveChanges();
            var maDoiTuong = context.DOI_TUONG_2.Where(x => x.DOI_TUONG_2_ID == danhSachTreTiem.DOI_TUONG_ID).Select(x => x.MA_DOI_TUONG).First();
            await GetBusiness<NiisLichSuTiemBusiness>().CapNhatPhanUngSauTiem(maDoiTuong, (long)dsLichSuTiem[0].LICH_SU_TIEM_ID, theoDoiSauTiemDto.PhanUngSauTiem, userId, coSoId);
        }
    }
}
