/*
 * Records a screening exam for a child on a vaccination list, reading the exam details from the
 * JSON string in input.NoiDung. It first loads the active list entry, then either updates the
 * active KHAM_SANG_LOC row for that plan and subject or creates a new one. Both branches fill the
 * same fields and set PHAN_LOAI to 5. Only the create path, after a successful save, runs a SQL
 * update that sets the list entry's trang_thai to 2 and records userId as the editor.
 */
using Business.CommonBusiness.KeHoachTiem;
using Business.Exceptions;
using Model.TCMR;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
namespace Business.Business.NiisBusiness
{

    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        public bool ThemThongTinKhamSangLocTren1ThangTuoiNgoaiBenhVien(KhamSangLocDto input, long userId)
        {
            // Stored unchanged into PHAN_LOAI in both branches.
            var ts = 5;
            // Malformed JSON throws here, before any database lookup.
            var jo = JObject.Parse(input.NoiDung);
            // Only rows with IS_ACTIVE equal to 0 are found, so an entry with any other IS_ACTIVE
            // value is reported as not existing.
            var danhSachTreTiemEntity = context.DANH_SACH_TRE_TIEM.Where(x => x.DANH_SACH_TRE_TIEM_ID == input.DanhSachTreTiemId && x.IS_ACTIVE == 0).FirstOrDefault();
            if (danhSachTreTiemEntity == null)
            {
                throw new UserFriendlyException($"Đối tượng không tồn tại hoặc đã bị xóa");
            }
            // The subject id comes from the list entry rather than from the input, so the match is
            // on plan plus that entry's subject.
            var entity = context.KHAM_SANG_LOC.Where(x => x.KE_HOACH_TIEM_ID == input.KeHoachTiemId && x.IS_ACTIVE == 0 && x.DOI_TUONG_ID == danhSachTreTiemEntity.DOI_TUONG_ID).FirstOrDefault();
            if (entity != null)
            {
                entity.KE_HOACH_TIEM_ID = input.KeHoachTiemId;
                entity.DOI_TUONG_ID = danhSachTreTiemEntity.DOI_TUONG_ID;
                entity.IS_ACTIVE = 0;
                entity.CAN_BO_KHAM_SANG_LOC_ID = input.CanBoKhamSangLocId;
                // The text must be day/month/year with 24-hour hours and minutes, for example
                // "dd/MM/yyyy 14:30" filled in with digits. A null provider means the current
                // culture is used, and any other layout throws FormatException.
                entity.NGAY_KHAM_SANG_LOC = DateTime.ParseExact(input.NgayKhamSangLoc, "dd/MM/yyyy HH:mm", null);

                // A JSON null here leaves the nullable column empty instead of zero.
                entity.CAN_NANG = jo["CAN_NANG"].Value<decimal?>();
                entity.THAN_NHIET = jo["THAN_NHIET"].Value<decimal?>();

                var khamSangLoc = jo["KHAM_SANG_LOC"];
                // Each question is looked up by its ID in the KHAM_SANG_LOC array, so the order of
                // the array does not matter. If an ID from 1 to 9 is missing, First throws. A true
                // TRA_LOI is stored as 1 and false as 0.
                entity.CAU_HOI_1 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 1).First()["TRA_LOI"].Value<bool>());
                entity.CAU_HOI_2 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 2).First()["TRA_LOI"].Value<bool>());
                entity.CAU_HOI_3 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 3).First()["TRA_LOI"].Value<bool>());
                entity.CAU_HOI_4 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 4).First()["TRA_LOI"].Value<bool>());
                entity.CAU_HOI_5 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 5).First()["TRA_LOI"].Value<bool>());
                entity.CAU_HOI_6 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 6).First()["TRA_LOI"].Value<bool>());
                entity.CAU_HOI_7 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 7).First()["TRA_LOI"].Value<bool>());
                entity.CAU_HOI_8 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 8).First()["TRA_LOI"].Value<bool>());

                // Question 9 is stored as text, so true becomes "1" and false becomes "0", which
                // is the value the check below compares.
                entity.CAU_HOI_9 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 9).First()["TRA_LOI"].Value<bool>()).ToString();

                // The note is cleared whenever the answer is not "1", so an update also drops a
                // note left from an earlier save.
                if (entity.CAU_HOI_9 == "1")
                {
                    entity.CAU_HOI_9_GHI_CHU = jo["CHONG_CHI_DINH_KHAC"].Value<string>();
                }
                else
                {
                    entity.CAU_HOI_9_GHI_CHU = null;
                }

                // The boolean is converted to 1 or 0 in the same way as the question answers.
                entity.KSL_CHUYEN_KHOA = Convert.ToInt16(jo["DE_NGHI_KHAM_SANG_LOC_TAI_BENH_VIEN"].Value<bool>());
                entity.LY_DO = jo["LY_DO_KHAM_SANG_LOC_TAI_BENH_VIEN"].Value<string>();
                entity.DU_DIEU_KIEN_TIEM = input.DuDieuKienTiem;
                entity.PHAN_LOAI = ts;
                // The update path returns true whatever Save returns and leaves the list entry's
                // status unchanged.
                GetBusiness<KhamSangLocBusiness>().Save(entity);

                return true;
            }
            else
            {
                // This branch fills the same fields as the update branch, so a field change has to
                // be made in both.
                entity = new KHAM_SANG_LOC();
                entity.KE_HOACH_TIEM_ID = input.KeHoachTiemId;
                entity.DOI_TUONG_ID = danhSachTreTiemEntity.DOI_TUONG_ID;
                entity.IS_ACTIVE = 0;
                entity.CAN_BO_KHAM_SANG_LOC_ID = input.CanBoKhamSangLocId;
                entity.NGAY_KHAM_SANG_LOC = DateTime.ParseExact(input.NgayKhamSangLoc, "dd/MM/yyyy HH:mm", null);

                entity.CAN_NANG = jo["CAN_NANG"].Value<decimal?>();
                entity.THAN_NHIET = jo["THAN_NHIET"].Value<decimal?>();

                var khamSangLoc = jo["KHAM_SANG_LOC"];
                entity.CAU_HOI_1 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 1).First()["TRA_LOI"].Value<bool>());
                entity.CAU_HOI_2 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 2).First()["TRA_LOI"].Value<bool>());
                entity.CAU_HOI_3 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 3).First()["TRA_LOI"].Value<bool>());
                entity.CAU_HOI_4 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 4).First()["TRA_LOI"].Value<bool>());
                entity.CAU_HOI_5 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 5).First()["TRA_LOI"].Value<bool>());
                entity.CAU_HOI_6 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 6).First()["TRA_LOI"].Value<bool>());
                entity.CAU_HOI_7 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 7).First()["TRA_LOI"].Value<bool>());
                entity.CAU_HOI_8 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 8).First()["TRA_LOI"].Value<bool>());

                entity.CAU_HOI_9 = Convert.ToInt16(khamSangLoc.Where(x => x["ID"].Value<int>() == 9).First()["TRA_LOI"].Value<bool>()).ToString();

                if (entity.CAU_HOI_9 == "1")
                {
                    entity.CAU_HOI_9_GHI_CHU = jo["CHONG_CHI_DINH_KHAC"].Value<string>();
                }
                else
                {
                    entity.CAU_HOI_9_GHI_CHU = null;
                }

                entity.KSL_CHUYEN_KHOA = Convert.ToInt16(jo["DE_NGHI_KHAM_SANG_LOC_TAI_BENH_VIEN"].Value<bool>());
                entity.LY_DO = jo["LY_DO_KHAM_SANG_LOC_TAI_BENH_VIEN"].Value<string>();
                entity.DU_DIEU_KIEN_TIEM = input.DuDieuKienTiem;
                entity.PHAN_LOAI = ts;
                // The list entry's status changes only when the exam row was actually saved.
                if (GetBusiness<KhamSangLocBusiness>().Save(entity) > 0)
                {
                    //Cập nhật danh sách trẻ cần khám sàng lọc đã đc khám xong
                    var commandText = @"update danh_sach_tre_tiem
                                            set trang_thai = :TrangThai,
                                                ngay_sua = sysdate, 
                                                nguoi_sua = :NguoiSua
                                            where 
                                                danh_sach_tre_tiem_id = :DanhSachTreTiemId 
                                                and is_active = 0";

                    // These names bind to the colon-prefixed placeholders in the SQL text above.
                    var parameters = new Dapper.DynamicParameters();
                    parameters.Add("TrangThai", 2);
                    parameters.Add("NguoiSua", userId);
                    parameters.Add("DanhSachTreTiemId", input.DanhSachTreTiemId);

                    // Gives false if no active row matched, for example when the entry was
                    // deactivated after the lookup, even though the exam row is already saved.
                    return Execute(commandText, param: parameters, commandTimeout: null, commandType: System.Data.CommandType.Text) > 0;
                }
                else
                {
                    // Save reported no rows written, so the list entry is left unchanged.
                    return false;
                }
            }
        }
    }
}
