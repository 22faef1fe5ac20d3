using AutoMapper;
using Business.CommonBusiness.KeHoachTiem;
using Dapper;
using Model.TCMR;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Business.Business.NiisBusiness
{
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        public bool ThemThongTinKhamSangLocTren1ThangTuoiTaiBenhVien(KhamSangLocDto input, long userId)
        {
            //ket qua phan loai khi kham sang loc = Khong du dieu kien tiem
            int PHAN_LOAI_KHAM_SANG_LOC_KHONG_DUOC_TIEM = 5;
            // Parsing comes first, so a null or malformed NoiDung throws before any database read
            // or write.
            var phanLoaiThanNhiens = JObject.Parse(input.NoiDung);

            // The child must be on the vaccination list. Otherwise a user-facing error is thrown
            // and nothing is saved.
            var checkExitsTreTiem = context.DANH_SACH_TRE_TIEM
                .Where(x => x.DANH_SACH_TRE_TIEM_ID == input.DanhSachTreTiemId).FirstOrDefault();
            if (checkExitsTreTiem == null)
            {
                throw new Exceptions.UserFriendlyException("Đối tượng không tồn tại hoặc đã bị xóa");
            }

            // Only rows with IS_ACTIVE = 0 count as an existing screening for this plan and
            // subject. The lookup matches on DOI_TUONG_ID of the list row, the value the saved
            // record takes.
            var kqKhamSangLoc = context.KHAM_SANG_LOC
                .Where(x => x.KE_HOACH_TIEM_ID == input.KeHoachTiemId && x.DOI_TUONG_ID == checkExitsTreTiem.DOI_TUONG_ID && x.IS_ACTIVE == 0).FirstOrDefault();
            // When a screening already exists, it is overwritten in place rather than a second
            // one being added. This branch never updates the list status, and it returns true
            // whatever Save returns.
            if (kqKhamSangLoc != null)
            {
                kqKhamSangLoc.KE_HOACH_TIEM_ID = input.KeHoachTiemId;
                kqKhamSangLoc.DOI_TUONG_ID = checkExitsTreTiem.DOI_TUONG_ID;
                kqKhamSangLoc.IS_ACTIVE = 0;
                kqKhamSangLoc.CAN_BO_KHAM_SANG_LOC_ID = input.CanBoKhamSangLocId;
                //ngay kham sang loc
                kqKhamSangLoc.NGAY_KHAM_SANG_LOC = DateTime.ParseExact(input.NgayKhamSangLoc, "dd/MM/yyyy HH:mm", null);
                //Can nang
                kqKhamSangLoc.CAN_NANG = phanLoaiThanNhiens["CAN_NANG"].Value<decimal?>();
                //Than nhiet
                kqKhamSangLoc.THAN_NHIET = phanLoaiThanNhiens["THAN_NHIET"].Value<decimal?>();
                // Each question ID from 1 to 8 must appear in KHAM_SANG_LOC. If one is missing,
                // First throws. If an ID repeats, the first entry wins. A TRA_LOI of true is
                // stored as 1 and false as 0.
                var ketQuaKhamSangLocThems = phanLoaiThanNhiens["KHAM_SANG_LOC"];
                // cau hoi 1
                kqKhamSangLoc.CAU_HOI_1 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 1).First()["TRA_LOI"].Value<bool>());
                // cau hoi 2
                kqKhamSangLoc.CAU_HOI_2 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 2).First()["TRA_LOI"].Value<bool>());
                // cau hoi 3
                kqKhamSangLoc.CAU_HOI_3 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 3).First()["TRA_LOI"].Value<bool>());
                // cau hoi 4
                kqKhamSangLoc.CAU_HOI_4 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 4).First()["TRA_LOI"].Value<bool>());
                // cau hoi 5
                kqKhamSangLoc.CAU_HOI_5 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 5).First()["TRA_LOI"].Value<bool>());
                // cau hoi 6
                kqKhamSangLoc.CAU_HOI_6 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 6).First()["TRA_LOI"].Value<bool>());
                // cau hoi 7
                kqKhamSangLoc.CAU_HOI_7 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 7).First()["TRA_LOI"].Value<bool>());
                // cau hoi 8
                kqKhamSangLoc.CAU_HOI_8 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 8).First()["TRA_LOI"].Value<bool>());
                // Neu co dap an 1
                if (kqKhamSangLoc.CAU_HOI_8 == 1)
                {
                    // The free-text note goes into CAU_HOI_9_GHI_CHU, and only when question 8 is
                    // answered yes.
                    kqKhamSangLoc.CAU_HOI_9_GHI_CHU = phanLoaiThanNhiens["CHONG_CHI_DINH_KHAC"].Value<string>();
                }
                else
                {
                    // Clearing the note keeps text out of the record unless question 8 is yes.
                    kqKhamSangLoc.CAU_HOI_9_GHI_CHU = null;
                }
                kqKhamSangLoc.DU_DIEU_KIEN_TIEM = input.DuDieuKienTiem;
                // PHAN_LOAI is always 5 here, whatever DuDieuKienTiem says. Eligibility is carried
                // only by DU_DIEU_KIEN_TIEM.
                kqKhamSangLoc.PHAN_LOAI = PHAN_LOAI_KHAM_SANG_LOC_KHONG_DUOC_TIEM;
                // For an existing screening, the result of Save is not checked.
                GetBusiness<KhamSangLocBusiness>().Save(kqKhamSangLoc);
                return true;
            }
            else
            {
                // The new-screening path fills the same fields in the same order as the branch
                // above. Changes to one usually need the same change in the other.
                kqKhamSangLoc = new KHAM_SANG_LOC();
                kqKhamSangLoc.KE_HOACH_TIEM_ID = input.KeHoachTiemId;
                kqKhamSangLoc.DOI_TUONG_ID = checkExitsTreTiem.DOI_TUONG_ID;
                kqKhamSangLoc.IS_ACTIVE = 0;
                kqKhamSangLoc.CAN_BO_KHAM_SANG_LOC_ID = input.CanBoKhamSangLocId;
                //ngay kham sang loc
                kqKhamSangLoc.NGAY_KHAM_SANG_LOC = DateTime.ParseExact(input.NgayKhamSangLoc, "dd/MM/yyyy HH:mm", null);
                //Can nang
                kqKhamSangLoc.CAN_NANG = phanLoaiThanNhiens["CAN_NANG"].Value<decimal?>();
                //Than nhiet
                kqKhamSangLoc.THAN_NHIET = phanLoaiThanNhiens["THAN_NHIET"].Value<decimal?>();
                var ketQuaKhamSangLocThems = phanLoaiThanNhiens["KHAM_SANG_LOC"];
                // cau hoi 1
                kqKhamSangLoc.CAU_HOI_1 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 1).First()["TRA_LOI"].Value<bool>());
                // cau hoi 2
                kqKhamSangLoc.CAU_HOI_2 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 2).First()["TRA_LOI"].Value<bool>());
                // cau hoi 3
                kqKhamSangLoc.CAU_HOI_3 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 3).First()["TRA_LOI"].Value<bool>());
                // cau hoi 4
                kqKhamSangLoc.CAU_HOI_4 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 4).First()["TRA_LOI"].Value<bool>());
                // cau hoi 5
                kqKhamSangLoc.CAU_HOI_5 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 5).First()["TRA_LOI"].Value<bool>());
                // cau hoi 6
                kqKhamSangLoc.CAU_HOI_6 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 6).First()["TRA_LOI"].Value<bool>());
                // cau hoi 7
                kqKhamSangLoc.CAU_HOI_7 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 7).First()["TRA_LOI"].Value<bool>());
                // cau hoi 8
                kqKhamSangLoc.CAU_HOI_8 = Convert.ToInt16(ketQuaKhamSangLocThems.Where(x => x["ID"].Value<int>() == 8).First()["TRA_LOI"].Value<bool>());
                // Neu co dap an 1
                if (kqKhamSangLoc.CAU_HOI_8 == 1)
                {
                    kqKhamSangLoc.CAU_HOI_9_GHI_CHU = phanLoaiThanNhiens["CHONG_CHI_DINH_KHAC"].Value<string>();
                }
                else
                {
                    kqKhamSangLoc.CAU_HOI_9_GHI_CHU = null;
                }
                kqKhamSangLoc.DU_DIEU_KIEN_TIEM = input.DuDieuKienTiem;
                kqKhamSangLoc.PHAN_LOAI = PHAN_LOAI_KHAM_SANG_LOC_KHONG_DUOC_TIEM;
                // The list status is changed only after Save reports at least one affected row. A
                // failed save returns false and leaves the child's status untouched.
                if (GetBusiness<KhamSangLocBusiness>().Save(kqKhamSangLoc) > 0)
                {
                    // Sau khi da luu thong tin bien tinh kham sang loc
                    // Tu dong cap nhat trang thai benh nhan = kham sang loc co kiem tra
                    string sql = @"update danh_sach_tre_tiem
                                            set trang_thai = :TrangThai,
                                                ngay_sua = sysdate, 
                                                nguoi_sua = :NguoiSua
                                            where 
                                                danh_sach_tre_tiem_id = :DanhSachTreTiemId 
                                                and is_active = 0";
                    // Named Oracle bind parameters are matched by the names used in the SQL text,
                    // without the colon.
                    DynamicParameters _params = new DynamicParameters();
                    // Status 2 marks the child as having had a checked screening.
                    _params.Add("TrangThai", 2);
                    _params.Add("NguoiSua", userId);
                    _params.Add("DanhSachTreTiemId", input.DanhSachTreTiemId);
                    // This returns true only if an active list row was updated. If no row matches,
                    // it returns false even though the screening record is already saved, because
                    // the two writes are separate.
                    return Execute(sql, param: _params, commandType: System.Data.CommandType.Text) > 0;
                }
                return false;
            }

        }
    }
}
