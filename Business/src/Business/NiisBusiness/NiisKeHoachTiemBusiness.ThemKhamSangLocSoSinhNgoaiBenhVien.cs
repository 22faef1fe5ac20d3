/*
 * Records an out-of-hospital newborn screening exam for a child in a vaccination plan.
 * Measurements and checklist answers are read from a JSON string into a KHAM_SANG_LOC entity. The
 * child is first resolved through DANH_SACH_TRE_TIEM. Then an existing exam for the same subject
 * and plan is overwritten, or a new one is inserted, with the same field mapping on both paths.
 * Only an insert goes on to set the child's list row to status 2 with raw SQL.
 */
using Business.CommonBusiness.KeHoachTiem;
using Business.Exceptions;
using Dapper;
using log4net;
using Model.TCMR;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Linq;

namespace Business.Business.NiisBusiness
{
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Returns true when an existing exam is updated, or when a new exam is saved and the list
        /// row is updated. Otherwise it returns false. userId is used only as the editor in that
        /// status update.
        /// </summary>
        public bool ThemThongTinKhamSangLocSoSinhNgoaiBenhVien(KhamSangLocDto input, long userId)
        {
            // NoiDung is parsed up front, so malformed JSON throws before any lookup or write.
            JObject d = JObject.Parse(input.NoiDung);
            // Only a list row with IS_ACTIVE 0 is accepted; any other row is treated as missing
            // and raises the user-facing error.
            var danhSachTreTiemEntity = context.DANH_SACH_TRE_TIEM.Where(x => x.DANH_SACH_TRE_TIEM_ID == input.DanhSachTreTiemId && x.IS_ACTIVE == 0).FirstOrDefault();
            if (danhSachTreTiemEntity == null)
            {
                throw new UserFriendlyException("Thông tin đối tượng tiêm không tồn tại hoặc đã bị xóa");
            }

            // The match uses DOI_TUONG_ID from the list row plus KeHoachTiemId, and takes the
            // first row if several have IS_ACTIVE 0.
            var khamSangLocEntity = context.KHAM_SANG_LOC.Where(x => x.DOI_TUONG_ID == danhSachTreTiemEntity.DOI_TUONG_ID && x.IS_ACTIVE == 0 && x.KE_HOACH_TIEM_ID == input.KeHoachTiemId).FirstOrDefault();
            if (khamSangLocEntity != null)
            {
                khamSangLocEntity.KE_HOACH_TIEM_ID = input.KeHoachTiemId;
                khamSangLocEntity.DOI_TUONG_ID = danhSachTreTiemEntity.DOI_TUONG_ID;
                khamSangLocEntity.IS_ACTIVE = 0;

                khamSangLocEntity.CAN_BO_KHAM_SANG_LOC_ID = input.CanBoKhamSangLocId;
                // The exact format "dd/MM/yyyy HH:mm" is required; a string without the time part
                // or with other separators throws FormatException.
                khamSangLocEntity.NGAY_KHAM_SANG_LOC = DateTime.ParseExact(input.NgayKhamSangLoc, "dd/MM/yyyy HH:mm", null);

                khamSangLocEntity.CAN_NANG = d["CAN_NANG"].Value<decimal?>();
                khamSangLocEntity.THAN_NHIET = d["THAN_NHIET"].Value<decimal?>();
                khamSangLocEntity.TUOI_THAI = d["TUOI_THAI"].Value<decimal?>();
                khamSangLocEntity.DA_XET_NGHIEM_HBSAG = d["ME_XN_HBSAg"].Value<decimal?>();
                khamSangLocEntity.KET_QUA_HBSAG = d["KQ_XN_HBSAg"].Value<decimal?>();

                // KHAM_SANG_LOC is read as an array of objects with ID and TRA_LOI, and each
                // question takes the first element whose ID matches.
                JToken fields = d["KHAM_SANG_LOC"];
                // First throws InvalidOperationException when no element has the ID, so IDs 1 to 8
                // must all be present. Convert.ToInt16 turns a TRA_LOI of true into 1 and false
                // into 0.
                khamSangLocEntity.CAU_HOI_1 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 1).First()["TRA_LOI"].Value<bool>());
                khamSangLocEntity.CAU_HOI_2 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 2).First()["TRA_LOI"].Value<bool>());
                khamSangLocEntity.CAU_HOI_3 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 3).First()["TRA_LOI"].Value<bool>());
                khamSangLocEntity.CAU_HOI_4 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 4).First()["TRA_LOI"].Value<bool>());
                khamSangLocEntity.CAU_HOI_5 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 5).First()["TRA_LOI"].Value<bool>());
                khamSangLocEntity.CAU_HOI_6 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 6).First()["TRA_LOI"].Value<bool>());
                khamSangLocEntity.CAU_HOI_7 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 7).First()["TRA_LOI"].Value<bool>());
                khamSangLocEntity.CAU_HOI_8 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 8).First()["TRA_LOI"].Value<bool>());
                // The note is kept only when question 8 is answered true. Otherwise it is cleared,
                // so an earlier note does not survive an update.
                if (khamSangLocEntity.CAU_HOI_8 == 1)
                {
                    khamSangLocEntity.CAU_HOI_9_GHI_CHU = d["CHONG_CHI_DINH_KHAC"].Value<string>();
                }
                else
                {
                    khamSangLocEntity.CAU_HOI_9_GHI_CHU = null;
                }

                // The referral flag is stored as 1 or 0, like the question answers.
                khamSangLocEntity.KSL_CHUYEN_KHOA = Convert.ToInt16(d["DE_NGHI_KHAM_SANG_LOC_TAI_BENH_VIEN"].Value<bool>());
                khamSangLocEntity.LY_DO = d["LY_DO_KHAM_SANG_LOC_TAI_BENH_VIEN"].Value<string>();
                khamSangLocEntity.DU_DIEU_KIEN_TIEM = input.DuDieuKienTiem;

                khamSangLocEntity.PHAN_LOAI = 4;

                // The save result is not checked on this path, and the list row's status is left
                // unchanged.
                GetBusiness<KhamSangLocBusiness>().Save(khamSangLocEntity);
                return true;
            }
            else
            {
                // No exam exists yet for this subject and plan, so a new entity gets the same
                // mapping as the update path.
                khamSangLocEntity = new KHAM_SANG_LOC();
                khamSangLocEntity.KE_HOACH_TIEM_ID = input.KeHoachTiemId;
                khamSangLocEntity.DOI_TUONG_ID = danhSachTreTiemEntity.DOI_TUONG_ID;
                khamSangLocEntity.IS_ACTIVE = 0;

                khamSangLocEntity.CAN_BO_KHAM_SANG_LOC_ID = input.CanBoKhamSangLocId;
                khamSangLocEntity.NGAY_KHAM_SANG_LOC = DateTime.ParseExact(input.NgayKhamSangLoc, "dd/MM/yyyy HH:mm", null);

                khamSangLocEntity.CAN_NANG = d["CAN_NANG"].Value<decimal?>();
                khamSangLocEntity.THAN_NHIET = d["THAN_NHIET"].Value<decimal?>();
                khamSangLocEntity.TUOI_THAI = d["TUOI_THAI"].Value<decimal?>();
                khamSangLocEntity.DA_XET_NGHIEM_HBSAG = d["ME_XN_HBSAg"].Value<decimal?>();
                khamSangLocEntity.KET_QUA_HBSAG = d["KQ_XN_HBSAg"].Value<decimal?>();

                JToken fields = d["KHAM_SANG_LOC"];
                khamSangLocEntity.CAU_HOI_1 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 1).First()["TRA_LOI"].Value<bool>());
                khamSangLocEntity.CAU_HOI_2 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 2).First()["TRA_LOI"].Value<bool>());
                khamSangLocEntity.CAU_HOI_3 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 3).First()["TRA_LOI"].Value<bool>());
                khamSangLocEntity.CAU_HOI_4 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 4).First()["TRA_LOI"].Value<bool>());
                khamSangLocEntity.CAU_HOI_5 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 5).First()["TRA_LOI"].Value<bool>());
                khamSangLocEntity.CAU_HOI_6 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 6).First()["TRA_LOI"].Value<bool>());
                khamSangLocEntity.CAU_HOI_7 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 7).First()["TRA_LOI"].Value<bool>());
                khamSangLocEntity.CAU_HOI_8 = Convert.ToInt16(fields.Where(x => x["ID"].Value<Int32>() == 8).First()["TRA_LOI"].Value<bool>());
                if (khamSangLocEntity.CAU_HOI_8 == 1)
                {
                    khamSangLocEntity.CAU_HOI_9_GHI_CHU = d["CHONG_CHI_DINH_KHAC"].Value<string>();
                }
                else
                {
                    khamSangLocEntity.CAU_HOI_9_GHI_CHU = null;
                }
                khamSangLocEntity.KSL_CHUYEN_KHOA = Convert.ToInt16(d["DE_NGHI_KHAM_SANG_LOC_TAI_BENH_VIEN"].Value<bool>());
                khamSangLocEntity.LY_DO = d["LY_DO_KHAM_SANG_LOC_TAI_BENH_VIEN"].Value<string>();
                khamSangLocEntity.DU_DIEU_KIEN_TIEM = input.DuDieuKienTiem;
                khamSangLocEntity.PHAN_LOAI = 4;

                // The status update runs only when Save returns a value greater than zero;
                // otherwise control falls through to return false.
                if (GetBusiness<KhamSangLocBusiness>().Save(khamSangLocEntity) > 0)
                {
                    //Cập nhật lại trạng thái danh sách trẻ tiêm
                    string strSQLNiis = $@"update danh_sach_tre_tiem
                                            set trang_thai = :TrangThai,
                                                ngay_sua = sysdate, 
                                                nguoi_sua = :NguoiSua
                                            where 
                                                danh_sach_tre_tiem_id = :DanhSachTreTiemId 
                                                and is_active = 0";

                    var p = new DynamicParameters();
                    // The :name placeholders in the SQL are bound by name from these parameters.
                    p.Add("TrangThai", 2);

                    p.Add("NguoiSua", userId);
                    p.Add("DanhSachTreTiemId", input.DanhSachTreTiemId);

                    // The WHERE clause filters on IS_ACTIVE 0 again. If no row matches, the method
                    // returns false even though the exam is already saved.
                    return Execute(strSQLNiis, p, null, null, CommandType.Text) > 0;
                }
            }
            // This is reached only from the insert path, when saving the new exam did not return a
            // value greater than zero.
            return false;
        }
    }
}
