/*
 * Builds screening-exam DTOs from hospital screening records of two kinds, over one year and
 * newborn, and sends a save request to one of four handlers based on a classification value inside
 * its JSON. Both read methods follow the same steps: they copy the scalar fields, pack the
 * measurements and an ordered checklist into a JObject, serialize it into NoiDung, and then look
 * up the screening staff member's name through context. ThemThongTinKhamSangLoc reads the same
 * PHAN_LOAI key that both builders write. Every validation or dispatch failure there ends as a
 * UserFriendlyException with one shared message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web;
using Business.CommonBusiness.KeHoachTiem;
using Business.Exceptions;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;


namespace Business.Business.NiisBusiness
{
    using System.Data.SqlClient;

    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// DOI_TUONG_ID, NGAY_KHAM_SANG_LOC, PHAN_LOAI and KE_HOACH_TIEM_ID must all have values.
        /// Each is read with .Value, so a null throws InvalidOperationException even where the
        /// target property is nullable. The date is formatted as day/month/year with 24-hour time,
        /// for example 05/03/2021 14:30.
        /// </summary>
        public KhamSangLocDto LayThongTinKhamSangLocTren1TuoiBenhVien(KHAM_SANG_LOC khamSangLocEntity, DOI_TUONG_2 doiTuongEntity, long? danhSachTreTiemId)
        {
            KhamSangLocDto KhamSangLocInfo = new KhamSangLocDto
            {
                CanBoKhamSangLocId = khamSangLocEntity.CAN_BO_KHAM_SANG_LOC_ID,
                DanhSachTreTiemId = danhSachTreTiemId,
                DoiTuongId = (long)khamSangLocEntity.DOI_TUONG_ID.Value,
                DuDieuKienTiem = khamSangLocEntity.DU_DIEU_KIEN_TIEM,
                KhamSangLocId = (long)khamSangLocEntity.KHAM_SANG_LOC_ID,
                NgayKhamSangLoc = khamSangLocEntity.NGAY_KHAM_SANG_LOC.Value.ToString("dd/MM/yyyy HH:mm"),
                PhanLoai = (int?)khamSangLocEntity.PHAN_LOAI.Value,
                KeHoachTiemId = (long?)khamSangLocEntity.KE_HOACH_TIEM_ID.Value,
                MaDoiTuong = doiTuongEntity.MA_DOI_TUONG,
            };
            // The JSON has top-level keys PHAN_LOAI, CAN_NANG and THAN_NHIET, then a KHAM_SANG_LOC
            // array of checklist items, then the free-text CHONG_CHI_DINH_KHAC.
            var noiDungKhamSangLoc = new JObject();
            noiDungKhamSangLoc.Add("PHAN_LOAI", khamSangLocEntity.PHAN_LOAI);
            noiDungKhamSangLoc.Add("CAN_NANG", khamSangLocEntity.CAN_NANG);
            noiDungKhamSangLoc.Add("THAN_NHIET", khamSangLocEntity.THAN_NHIET);
            var khamSangLocArr = new JArray();
            // Each item's value is true only when the matching CAU_HOI field equals 1; null or any
            // other number gives false. For example, CAU_HOI_1 = 1 yields {"stt":1,"tieuDe":"1.
            // ...","value":true}. The array order follows stt 1 to 8.
            khamSangLocArr.Add(JObject.FromObject(new { stt = 1, tieuDe = "1. Sốc, phản ứng nặng sau lần tiêm trước", value = khamSangLocEntity.CAU_HOI_1 == 1 }));
            khamSangLocArr.Add(JObject.FromObject(new { stt = 2, tieuDe = "2. Đang mắc bệnh cấp tính hoặc bệnh mạn tính tiến triển*", value = khamSangLocEntity.CAU_HOI_2 == 1 }));
            khamSangLocArr.Add(JObject.FromObject(new { stt = 3, tieuDe = "3. Đang hoặc mới kết thúc đợt điều trị corticoid liều cao (tương đương prednison > 2mg/kg/ngày), hóa trị, xạ trị, gammaglobulin**", value = khamSangLocEntity.CAU_HOI_3 == 1 }));
            khamSangLocArr.Add(JObject.FromObject(new { stt = 4, tieuDe = "4. Sốt/Hạ thân nhiệt (sốt: nhiệt độ ≥ 37,5°C; Hạ thân nhiệt: nhiệt độ ≤ 35,5°C)", value = khamSangLocEntity.CAU_HOI_4 == 1 }));
            khamSangLocArr.Add(JObject.FromObject(new { stt = 5, tieuDe = "5. Nghe tim bất thường***", value = khamSangLocEntity.CAU_HOI_5 == 1 }));
            khamSangLocArr.Add(JObject.FromObject(new { stt = 6, tieuDe = "6. Nhịp thở, nghe phổi bất thường", value = khamSangLocEntity.CAU_HOI_6 == 1 }));
            khamSangLocArr.Add(JObject.FromObject(new { stt = 7, tieuDe = "7.Tri giác bất thường (li bì hoặc kích thích)", value = khamSangLocEntity.CAU_HOI_7 == 1 }));
            khamSangLocArr.Add(JObject.FromObject(new { stt = 8, tieuDe = "8. Các chống chỉ định khác, nếu có ghi rõ", value = khamSangLocEntity.CAU_HOI_8 == 1 }));
            noiDungKhamSangLoc.Add("KHAM_SANG_LOC", khamSangLocArr);
            // Only the note for question 9 is stored here. Question 9 itself gets no boolean item
            // in this variant.
            noiDungKhamSangLoc.Add("CHONG_CHI_DINH_KHAC", khamSangLocEntity.CAU_HOI_9_GHI_CHU);
            // JToken.ToString writes indented JSON, so NoiDung carries line breaks and spacing.
            KhamSangLocInfo.NoiDung = noiDungKhamSangLoc.ToString();

            // When no staff id is set, no query runs and TenCanBoKhamSangLoc keeps its default.
            if (khamSangLocEntity.CAN_BO_KHAM_SANG_LOC_ID != null)
            {
                // Only rows with IS_ACTIVE equal to 0 match. If none match, FirstOrDefault returns
                // null and the name stays null.
                var tenCanBoKhamSangLoc = context.CAN_BO.Where(x => x.IS_ACTIVE == 0
                                            && x.CAN_BO_ID == khamSangLocEntity.CAN_BO_KHAM_SANG_LOC_ID)
                                            .Select(x => x.TEN_CAN_BO).FirstOrDefault();
                KhamSangLocInfo.TenCanBoKhamSangLoc = tenCanBoKhamSangLoc;
            }

            return KhamSangLocInfo;
        }

        /// <summary>
        /// This newborn variant has the same null preconditions on the .Value reads as the
        /// over-one-year builder. Its JSON also adds TUOI_THAI and two HBsAg fields, a nine-item
        /// checklist, and the hospital referral, reason, result and conclusion fields.
        /// </summary>
        public KhamSangLocDto LayThongTinKhamSangLocSoSinhBenhVien(KHAM_SANG_LOC khamSangLocEntity, DOI_TUONG_2 doiTuongEntity, long? danhSachTreTiemId)
        {
            // This is the value of KSL_CHUYEN_KHOA that marks a referral for screening at the
            // hospital. It is compared in the DE_NGHI key below.
            int isDeNghiKhamSangLocBenhVien = 1;
            KhamSangLocDto KhamSangLocInfo = new KhamSangLocDto
            {
                CanBoKhamSangLocId = khamSangLocEntity.CAN_BO_KHAM_SANG_LOC_ID,
                DanhSachTreTiemId = danhSachTreTiemId,
                DoiTuongId = (long)khamSangLocEntity.DOI_TUONG_ID.Value,
                DuDieuKienTiem = khamSangLocEntity.DU_DIEU_KIEN_TIEM,
                KhamSangLocId = (long)khamSangLocEntity.KHAM_SANG_LOC_ID,
                NgayKhamSangLoc = khamSangLocEntity.NGAY_KHAM_SANG_LOC.Value.ToString("dd/MM/yyyy HH:mm"),
                PhanLoai = (int?)khamSangLocEntity.PHAN_LOAI.Value,
                KeHoachTiemId = (long?)khamSangLocEntity.KE_HOACH_TIEM_ID.Value,
                MaDoiTuong = doiTuongEntity.MA_DOI_TUONG,
            };
            var noiDungKhamSangLoc = new JObject();
            noiDungKhamSangLoc.Add("PHAN_LOAI", khamSangLocEntity.PHAN_LOAI);
            noiDungKhamSangLoc.Add("TUOI_THAI", khamSangLocEntity.TUOI_THAI);
            noiDungKhamSangLoc.Add("CAN_NANG", khamSangLocEntity.CAN_NANG);
            noiDungKhamSangLoc.Add("THAN_NHIET", khamSangLocEntity.THAN_NHIET);
            noiDungKhamSangLoc.Add("ME_XN_HBSAg", khamSangLocEntity.DA_XET_NGHIEM_HBSAG);
            noiDungKhamSangLoc.Add("KQ_XN_HBSAg", khamSangLocEntity.KET_QUA_HBSAG);

            var khamSangLocArr = new JArray();
            khamSangLocArr.Add(JObject.FromObject(new { stt = 1, tieuDe = "1. Tình trạng sức khỏe chưa ổn định", value = khamSangLocEntity.CAU_HOI_1 == 1 }));
            khamSangLocArr.Add(JObject.FromObject(new { stt = 2, tieuDe = "2. Sốt/Hạ thân nhiệt (sốt: nhiệt độ ≥ 37,5°C; Hạ thân nhiệt: nhiệt độ ≤ 35,5°C)", value = khamSangLocEntity.CAU_HOI_2 == 1 }));
            khamSangLocArr.Add(JObject.FromObject(new { stt = 3, tieuDe = "3. Khóc bé hoặc không khóc được", value = khamSangLocEntity.CAU_HOI_3 == 1 }));
            khamSangLocArr.Add(JObject.FromObject(new { stt = 4, tieuDe = "4. Da, môi không hồng", value = khamSangLocEntity.CAU_HOI_4 == 1 }));
            khamSangLocArr.Add(JObject.FromObject(new { stt = 5, tieuDe = "5. Bú kém hoặc bỏ bú", value = khamSangLocEntity.CAU_HOI_5 == 1 }));
            khamSangLocArr.Add(JObject.FromObject(new { stt = 6, tieuDe = "6. Tuổi thai < 28 tuần", value = khamSangLocEntity.CAU_HOI_6 == 1 }));
            khamSangLocArr.Add(JObject.FromObject(new { stt = 7, tieuDe = "7. Tuổi thai < 34 tuần", value = khamSangLocEntity.CAU_HOI_7 == 1 }));
            khamSangLocArr.Add(JObject.FromObject(new { stt = 8, tieuDe = "8. Trẻ < 2000 g", value = khamSangLocEntity.CAU_HOI_8 == 1 }));
            // CAU_HOI_9 is compared with the string "1", unlike the numeric comparisons above.
            // Only exactly "1" gives true; null, "0" or " 1" give false.
            khamSangLocArr.Add(JObject.FromObject(new { stt = 9, tieuDe = "9. Các chống chỉ định khác, nếu có ghi rõ", value = khamSangLocEntity.CAU_HOI_9 == "1" }));
            noiDungKhamSangLoc.Add("KHAM_SANG_LOC", khamSangLocArr);
            noiDungKhamSangLoc.Add("CHONG_CHI_DINH_KHAC", khamSangLocEntity.CAU_HOI_9_GHI_CHU);
            // This stores a boolean rather than the raw KSL_CHUYEN_KHOA value. For example, 1
            // gives true, while 0 or null gives false.
            noiDungKhamSangLoc.Add("DE_NGHI_KHAM_SANG_LOC_TAI_BENH_VIEN", khamSangLocEntity.KSL_CHUYEN_KHOA == isDeNghiKhamSangLocBenhVien);
            noiDungKhamSangLoc.Add("LY_DO_KHAM_SANG_LOC_TAI_BENH_VIEN", khamSangLocEntity.LY_DO);
            noiDungKhamSangLoc.Add("KET_QUA_KHAM_SANG_LOC", khamSangLocEntity.KET_QUA_CHUYEN_KHOA);
            noiDungKhamSangLoc.Add("KET_LUAN_KHAM_SANG_LOC", khamSangLocEntity.KET_LUAN);

            KhamSangLocInfo.NoiDung = noiDungKhamSangLoc.ToString();

            if (khamSangLocEntity.CAN_BO_KHAM_SANG_LOC_ID != null)
            {
                var tenCanBoKhamSangLoc = context.CAN_BO.Where(x => x.IS_ACTIVE == 0
                                        && x.CAN_BO_ID == khamSangLocEntity.CAN_BO_KHAM_SANG_LOC_ID)
                                        .Select(x => x.TEN_CAN_BO).FirstOrDefault();
                KhamSangLocInfo.TenCanBoKhamSangLoc = tenCanBoKhamSangLoc;
            }

            return KhamSangLocInfo;
        }

        /// <summary>
        /// The save handler is chosen by the PHAN_LOAI number inside input.NoiDung, not by
        /// input.PhanLoai. A DTO built by the methods above carries both, and they hold the same
        /// value.
        /// </summary>
        public bool ThemThongTinKhamSangLoc(KhamSangLocDto input, long userId)
        {
            // A null or empty NoiDung is rejected before any parsing.
            if (!string.IsNullOrEmpty(input.NoiDung))
            {
                try
                {
                    // Malformed JSON throws here, and so does a missing or non-integer PHAN_LOAI
                    // on the next line. Both are caught below and reported with the generic
                    // message.
                    var noiDungKhamSangLocJObj = JObject.Parse(input.NoiDung);
                    // Khám sàng lọc trên 1 tuổi tại BV
                    int? loaiDoiTuong = noiDungKhamSangLocJObj["PHAN_LOAI"].ToObject<int>();
                    if (loaiDoiTuong == 3)
                    {
                        return ThemThongTinKhamSangLocTren1ThangTuoiTaiBenhVien(input, userId);
                    }

                    // Khám sàng lọc trên 1 tuổi tại ngoài BV
                    else if (loaiDoiTuong == 5)
                    {
                        return ThemThongTinKhamSangLocTren1ThangTuoiNgoaiBenhVien(input, userId);
                    }

                    // Khám sàng lọc trẻ sơ sinh tại BV
                    else if (loaiDoiTuong == 2)
                    {
                        return ThemThongTinKhamSangLocSoSinhTaiBenhVien(input, userId);
                    }

                    // Khám sàng lọc trẻ sơ sinh tại trạm y tế
                    else if (loaiDoiTuong == 4)
                    {
                        return ThemThongTinKhamSangLocSoSinhNgoaiBenhVien(input, userId);
                    }
                    else
                    {
                        // This throw happens inside the try, so it also passes through the catch
                        // and gets logged before being rethrown.
                        throw new UserFriendlyException("Nội dung khám sàng lọc không hợp lệ");
                    }
                }
                catch (Exception ex)
                {
                    // The catch wraps every exception, including those raised by the four
                    // handlers. Any more specific message from a handler is logged but replaced
                    // with the generic one for the caller.
                    log.Error(ex);
                    throw new UserFriendlyException("Nội dung khám sàng lọc không hợp lệ");
                }
            }
            else
            {
                // This path skips logging because no exception happened.
                throw new UserFriendlyException("Nội dung khám sàng lọc không hợp lệ");
            }
        }
    }
}
