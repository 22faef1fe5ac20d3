/*
 * Records a newborn screening examination taken at a hospital for one entry of a vaccination list.
 * It parses the JSON form in input.NoiDung, loads the list entry, then updates the KHAM_SANG_LOC
 * row with IS_ACTIVE 0 for that plan and subject, or inserts one if none exists. Both paths copy
 * the same fields, set PHAN_LOAI to 2 and save through KhamSangLocBusiness. Only the insert path,
 * after a save that returns more than zero, also sets the list entry's trang_thai to 2 with a raw
 * SQL update.
 */
using Business.CommonBusiness.KeHoachTiem;
using Business.Exceptions;
using Dapper;
using Model;
using Model.TCMR;
using Newtonsoft.Json.Linq;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Linq;
using System.Web.Hosting;

namespace Business.Business.NiisBusiness
{
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        public bool ThemThongTinKhamSangLocSoSinhTaiBenhVien(KhamSangLocDto input, long userId)
        {
            // Malformed JSON throws here, before any database read or write.
            var noi_dung = JObject.Parse(input.NoiDung);
            var danhSachTreTiemEntity = context.DANH_SACH_TRE_TIEM.FirstOrDefault(x => x.DANH_SACH_TRE_TIEM_ID == input.DanhSachTreTiemId);

            // A missing entry stops the call with a user-facing message, and nothing is saved.
            if (danhSachTreTiemEntity == null)
                throw new UserFriendlyException("Đối tượng không tồn tại hoặc đã bị xóa");



            // The row is matched by plan id and the entry's DOI_TUONG_ID, not by list id. A second
            // submission for the same subject and plan therefore overwrites the first row instead
            // of adding another.
            var item = context.KHAM_SANG_LOC.FirstOrDefault(x => x.KE_HOACH_TIEM_ID == input.KeHoachTiemId && x.DOI_TUONG_ID == danhSachTreTiemEntity.DOI_TUONG_ID && x.IS_ACTIVE == 0);
            // Both branches write this same value into PHAN_LOAI.
            int PHAN_LOAI = 2;
            if (item != null)
            {
                item.KE_HOACH_TIEM_ID = input.KeHoachTiemId;
                item.DOI_TUONG_ID = danhSachTreTiemEntity.DOI_TUONG_ID;
                item.IS_ACTIVE = 0;
                item.CAN_BO_KHAM_SANG_LOC_ID = input.CanBoKhamSangLocId;
                // The text must match exactly: two-digit day and month, four-digit year, then
                // 24-hour time. Any other shape throws FormatException, and nothing is written.
                item.NGAY_KHAM_SANG_LOC = DateTime.ParseExact(input.NgayKhamSangLoc, "dd/MM/yyyy HH:mm", null);
                // A JSON null here becomes a null decimal, so the measurements may be left empty.
                item.CAN_NANG = noi_dung["CAN_NANG"].Value<decimal?>();
                item.THAN_NHIET = noi_dung["THAN_NHIET"].Value<decimal?>();
                item.TUOI_THAI = noi_dung["TUOI_THAI"].Value<decimal?>();
                // Each boolean flag is stored as a short: true becomes 1 and false becomes 0.
                item.DA_XET_NGHIEM_HBSAG = Convert.ToInt16(noi_dung["ME_XN_HBSAg"].Value<Boolean>());
                item.KET_QUA_HBSAG = Convert.ToInt16(noi_dung["KQ_XN_HBSAg"].Value<Boolean>());
                var KHAM_SANG_LOC = noi_dung["KHAM_SANG_LOC"];
                // Each answer is found by its ID in the KHAM_SANG_LOC array, whatever its
                // position. If an ID from 1 to 9 is missing, First throws. If an ID appears twice,
                // the first match wins.
                item.CAU_HOI_1 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 1).First()["TRA_LOI"].Value<Boolean>());
                item.CAU_HOI_2 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 2).First()["TRA_LOI"].Value<Boolean>());
                item.CAU_HOI_3 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 3).First()["TRA_LOI"].Value<Boolean>());
                item.CAU_HOI_4 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 4).First()["TRA_LOI"].Value<Boolean>());
                item.CAU_HOI_5 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 5).First()["TRA_LOI"].Value<Boolean>());
                item.CAU_HOI_6 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 6).First()["TRA_LOI"].Value<Boolean>());
                item.CAU_HOI_7 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 7).First()["TRA_LOI"].Value<Boolean>());
                item.CAU_HOI_8 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 8).First()["TRA_LOI"].Value<Boolean>());
                // Question 9 is kept as the string "1" or "0", which is why the test below
                // compares it with "1".
                item.CAU_HOI_9 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 9).First()["TRA_LOI"].Value<Boolean>()).ToString();
                if (item.CAU_HOI_9 == "1")
                {
                    item.CAU_HOI_9_GHI_CHU = noi_dung["CHONG_CHI_DINH_KHAC"].Value<string>();
                }
                else
                {
                    // Clearing the note when the answer is false stops a note saved earlier from
                    // staying on the updated row.
                    item.CAU_HOI_9_GHI_CHU = null;
                }
                item.KSL_CHUYEN_KHOA = Convert.ToInt16(noi_dung["KSL_CHUYEN_KHOA"].Value<Boolean>());
                // CHUYEN_KHOA is stored as the text "1" or "0", while KSL_CHUYEN_KHOA above is
                // stored as a number.
                item.CHUYEN_KHOA = Convert.ToInt16(noi_dung["CHUYEN_KHOA"].Value<Boolean>()).ToString();
                item.LY_DO = noi_dung["LY_DO_KHAM_SANG_LOC"].Value<string>();
                item.KET_QUA_CHUYEN_KHOA = noi_dung["KET_QUA_KHAM_SANG_LOC"].Value<string>();
                item.KET_LUAN = noi_dung["KET_LUAN_KHAM_SANG_LOC"].Value<string>();
                item.DU_DIEU_KIEN_TIEM = input.DuDieuKienTiem;
                item.PHAN_LOAI = PHAN_LOAI;
                // The result of Save is not checked on this path. The list entry's status is also
                // left as it is, because only a new row changes it.
                GetBusiness<KhamSangLocBusiness>().Save(item);
                return true;
            }
            else
            {
                // This branch fills the same fields as the update branch, in the same order. A
                // change to one branch needs the same change in the other.
                var khamSangLoc = new KHAM_SANG_LOC();
                khamSangLoc.KE_HOACH_TIEM_ID = input.KeHoachTiemId;
                khamSangLoc.DOI_TUONG_ID = danhSachTreTiemEntity.DOI_TUONG_ID;
                khamSangLoc.IS_ACTIVE = 0;
                khamSangLoc.CAN_BO_KHAM_SANG_LOC_ID = input.CanBoKhamSangLocId;
                khamSangLoc.NGAY_KHAM_SANG_LOC = DateTime.ParseExact(input.NgayKhamSangLoc, "dd/MM/yyyy HH:mm", null);
                khamSangLoc.CAN_NANG = noi_dung["CAN_NANG"].Value<decimal?>();
                khamSangLoc.THAN_NHIET = noi_dung["THAN_NHIET"].Value<decimal?>();
                khamSangLoc.TUOI_THAI = noi_dung["TUOI_THAI"].Value<decimal?>();
                khamSangLoc.DA_XET_NGHIEM_HBSAG = Convert.ToInt16(noi_dung["ME_XN_HBSAg"].Value<Boolean>());
                khamSangLoc.KET_QUA_HBSAG = Convert.ToInt16(noi_dung["KQ_XN_HBSAg"].Value<Boolean>());
                var KHAM_SANG_LOC = noi_dung["KHAM_SANG_LOC"];
                khamSangLoc.CAU_HOI_1 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 1).First()["TRA_LOI"].Value<Boolean>());
                khamSangLoc.CAU_HOI_2 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 2).First()["TRA_LOI"].Value<Boolean>());
                khamSangLoc.CAU_HOI_3 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 3).First()["TRA_LOI"].Value<Boolean>());
                khamSangLoc.CAU_HOI_4 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 4).First()["TRA_LOI"].Value<Boolean>());
                khamSangLoc.CAU_HOI_5 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 5).First()["TRA_LOI"].Value<Boolean>());
                khamSangLoc.CAU_HOI_6 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 6).First()["TRA_LOI"].Value<Boolean>());
                khamSangLoc.CAU_HOI_7 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 7).First()["TRA_LOI"].Value<Boolean>());
                khamSangLoc.CAU_HOI_8 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 8).First()["TRA_LOI"].Value<Boolean>());
                khamSangLoc.CAU_HOI_9 = Convert.ToInt16(KHAM_SANG_LOC.Where(x => x["ID"].Value<int>() == 9).First()["TRA_LOI"].Value<Boolean>()).ToString();
                if (khamSangLoc.CAU_HOI_9 == "1")
                {
                    khamSangLoc.CAU_HOI_9_GHI_CHU = noi_dung["CHONG_CHI_DINH_KHAC"].Value<string>();
                }
                else
                {
                    khamSangLoc.CAU_HOI_9_GHI_CHU = null;
                }
                khamSangLoc.KSL_CHUYEN_KHOA = Convert.ToInt16(noi_dung["KSL_CHUYEN_KHOA"].Value<Boolean>());
                khamSangLoc.CHUYEN_KHOA = Convert.ToInt16(noi_dung["CHUYEN_KHOA"].Value<Boolean>()).ToString();
                khamSangLoc.LY_DO = noi_dung["LY_DO_KHAM_SANG_LOC"].Value<string>();
                khamSangLoc.KET_QUA_CHUYEN_KHOA = noi_dung["KET_QUA_KHAM_SANG_LOC"].Value<string>();
                khamSangLoc.KET_LUAN = noi_dung["KET_LUAN_KHAM_SANG_LOC"].Value<string>();
                khamSangLoc.DU_DIEU_KIEN_TIEM = input.DuDieuKienTiem;
                khamSangLoc.PHAN_LOAI = PHAN_LOAI;
                // The list status is changed only when Save reports a positive result.
                if (GetBusiness<KhamSangLocBusiness>().Save(khamSangLoc) > 0)
                {

                    // This sets the list entry's status to 2 and stamps ngay_sua and nguoi_sua,
                    // using the database clock and the calling user. Only a row with is_active = 0
                    // is affected.
                    var query = @"update danh_sach_tre_tiem
                                            set trang_thai = :TrangThai,
                                                ngay_sua = sysdate, 
                                                nguoi_sua = :NguoiSua
                                            where 
                                                danh_sach_tre_tiem_id = :DanhSachTreTiemId 
                                                and is_active = 0";
                    var param = new DynamicParameters();
                    param.Add("TrangThai", 2);
                    param.Add("NguoiSua", userId);
                    param.Add("DanhSachTreTiemId", input.DanhSachTreTiemId);
                    // The method returns true only if the update touched at least one row. If the
                    // entry no longer matches, the screening row stays saved but the method
                    // returns false.
                    return (Execute(query, param) > 0) ;
                }
                // A save result of zero or less leaves the list entry unchanged and returns false.
                return false;
            }
        }
    }
}
