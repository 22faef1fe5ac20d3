/*
 * Turns a stored screening record and its subject into a KhamSangLocDto for screening done outside
 * hospital, with one method for children over one month old and one for newborns. Both methods
 * copy identifiers and header values from the entity. They then build a JSON object holding
 * measurements, a numbered checklist and the referral fields, and store its text in NoiDung. Each
 * checklist flag comes from comparing a stored answer with the HuongDan classification. Lastly
 * each method makes one database query through context to fetch the screening officer's name.
 */
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using AutoMapper;
using Business.CommonBusiness;
using Business.CommonBusiness.KeHoachTiem;
using Dapper;
using DAL;
using Hl7.Fhir.Model;
using Hl7.Fhir.Serialization;
using log4net;
using Model;
using Model.TCMR;
using Nest;
using Newtonsoft.Json.Linq;
using Z.EntityFramework.Plus;

namespace Business.Business.NiisBusiness
{
    /// <summary>
    /// Dịch vụ kế hoạch tiêm
    /// </summary>
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        #region Khám sàng lọc - Có thể dùng chung 2 api: api/TuVan/LayThongTinKhamSangLoc | api/ChoDoi/LayThongTinKhamSangLoc
        /// <summary>
        /// Lấy thông tin khám sàng lọc của trẻ trên 1 tháng tuổi ngoài bệnh viện
        /// </summary>
        /// <param name="khamSangLocEntity"></param>
        /// <param name="doiTuongEntity"></param>
        /// <param name="danhSachTreTiemId"></param>
        /// <returns></returns>
        public KhamSangLocDto LayThongTinKhamSangLocTren1ThangTuoiNgoaiBenhVien(KHAM_SANG_LOC khamSangLocEntity,
            DOI_TUONG_2 doiTuongEntity, long? danhSachTreTiemId)
        {
            // Checklist answers equal to this compile-time constant from PhanLoaiKSL are written
            // as result true; any other stored answer gives false.
            const int huongDan = (int)PhanLoaiKSL.HuongDan;
            // Only the officer id and the caller's list id are set here; the remaining header
            // values are copied from the entity in the steps below.
            var khamSangLoc = new KhamSangLocDto
            {
                CanBoKhamSangLocId = khamSangLocEntity.CAN_BO_KHAM_SANG_LOC_ID,
                DanhSachTreTiemId = danhSachTreTiemId
            };

            khamSangLoc.DoiTuongId = (long)khamSangLocEntity.DOI_TUONG_ID;
            khamSangLoc.DuDieuKienTiem = khamSangLocEntity.DU_DIEU_KIEN_TIEM;
            khamSangLoc.KhamSangLocId = (long)khamSangLocEntity.KHAM_SANG_LOC_ID;
            // NGAY_KHAM_SANG_LOC, PHAN_LOAI and KE_HOACH_TIEM_ID are read with .Value, so a record
            // with any of them null makes this method throw InvalidOperationException rather than
            // return a partial DTO. The date becomes two-digit day, month and four-digit year,
            // then 24-hour hours and minutes; the slash is the current culture's date separator.
            khamSangLoc.NgayKhamSangLoc = khamSangLocEntity.NGAY_KHAM_SANG_LOC.Value.ToString("dd/MM/yyyy HH:mm");
            khamSangLoc.PhanLoai = (int)khamSangLocEntity.PHAN_LOAI.Value;
            khamSangLoc.KeHoachTiemId = (long)khamSangLocEntity.KE_HOACH_TIEM_ID.Value;
            // doiTuongEntity is read only here, for the subject code.
            khamSangLoc.MaDoiTuong = doiTuongEntity.MA_DOI_TUONG;

            #region Tạo nội dung khám sàng lọc

            // Properties keep their insertion order, so NoiDung lists them in the order they are
            // added below.
            var noiDungKhamShaLoc = new JObject();
            noiDungKhamShaLoc.Add("PHAN_LOAI", khamSangLocEntity.PHAN_LOAI);
            noiDungKhamShaLoc.Add("CAN_NANG", khamSangLocEntity.CAN_NANG);
            noiDungKhamShaLoc.Add("THAN_NHIET", khamSangLocEntity.THAN_NHIET);
            // Each checklist entry carries STT as its position, noiDung as the question text and
            // result as the boolean flag; this age group gets nine entries.
            var khamSangLocs = new JArray();
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 1,
                noiDung = "1. Sốc, phản ứng nặng sau lần tiêm trước",
                result = khamSangLocEntity.CAU_HOI_1 == huongDan
            }));
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 2,
                noiDung = "2. Đang mắc bệnh cấp tính hoặc bệnh mạn tính tiến triển*",
                result = khamSangLocEntity.CAU_HOI_2 == huongDan
            }));
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 3,
                noiDung = "3. Đang hoặc mới kết thúc đợt điều trị corticoid liều cao (tương đương prednison > 2mg/kg/ngày), hóa trị, xạ trị, gammaglobulin**",
                result = khamSangLocEntity.CAU_HOI_3 == huongDan
            }));
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 4,
                noiDung =
                    "4. Sốt/Hạ thân nhiệt (sốt: nhiệt độ ≥ 37,5°C; Hạ thân nhiệt: nhiệt độ ≤ 35,5°C)",
                result = khamSangLocEntity.CAU_HOI_4 == huongDan
            }));
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 5,
                noiDung = "5. Nghe tim bất thường***",
                result = khamSangLocEntity.CAU_HOI_5 == huongDan
            }));
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 6,
                noiDung = "6. Nhịp thở, nghe phổi bất thường",
                result = khamSangLocEntity.CAU_HOI_6 == huongDan
            }));
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 7,
                noiDung = "7. Tri giác bất thường (li bì hoặc kích thích)",
                result = khamSangLocEntity.CAU_HOI_7 == huongDan
            }));
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 8,
                noiDung = "8. Cân nặng < 2000 g",
                result = khamSangLocEntity.CAU_HOI_8 == huongDan
            }));
            // Unlike items one to eight, this item compares CAU_HOI_9 with the text "1", so it is
            // true only when that stored answer is exactly "1"; the free-text detail goes under
            // CHONG_CHI_DINH_KHAC below.
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 9,
                noiDung = "9. Các chống chỉ định khác, nếu có ghi rõ",
                result = khamSangLocEntity.CAU_HOI_9 == "1"
            }));
            noiDungKhamShaLoc.Add("KHAM_SANG_LOC", khamSangLocs);
            noiDungKhamShaLoc.Add("CHONG_CHI_DINH_KHAC", khamSangLocEntity.CAU_HOI_9_GHI_CHU);

            // Written as true only when KSL_CHUYEN_KHOA equals DeNghiKslTaiBv, otherwise false;
            // LY_DO follows as the stated reason.
            noiDungKhamShaLoc.Add("DE_NGHI_KHAM_SANG_LOC_TAI_BENH_VIEN",
                khamSangLocEntity.KSL_CHUYEN_KHOA == (int)YglKslChuyenKhoa.DeNghiKslTaiBv);
            noiDungKhamShaLoc.Add("LY_DO_KHAM_SANG_LOC_TAI_BENH_VIEN", khamSangLocEntity.LY_DO);

            #endregion Tạo nội dung khám sàng lọc

            // JToken.ToString produces indented JSON, so NoiDung holds the formatted text of the
            // whole object built above.
            khamSangLoc.NoiDung = noiDungKhamShaLoc.ToString();

            // Cán bộ khám sàng lọc
            if (khamSangLocEntity.CAN_BO_KHAM_SANG_LOC_ID != null)
            {
                // The query filters on both IS_ACTIVE and the id, so an inactive or unknown
                // officer makes FirstOrDefault return null; TenCanBoKhamSangLoc then stays null
                // while CanBoKhamSangLocId still holds the id.
                var tenCanBoKhamSangLoc = context.CAN_BO.Where(x => x.IS_ACTIVE == Constants.ACTIVE
                                                                    && x.CAN_BO_ID ==
                                                                    khamSangLocEntity.CAN_BO_KHAM_SANG_LOC_ID)
                    .Select(x => x.TEN_CAN_BO).FirstOrDefault();
                khamSangLoc.TenCanBoKhamSangLoc = tenCanBoKhamSangLoc;
            }

            // A new DTO is returned on each call; the entities passed in are only read.
            return khamSangLoc;
        }

        /// <summary>
        /// Lấy thông tin khám sàng lọc của trẻ sơ sinh ngoài bệnh viện
        /// </summary>
        /// <param name="khamSangLocEntity"></param>
        /// <param name="doiTuongEntity"></param>
        /// <param name="danhSachTreTiemId"></param>
        /// <returns></returns>
        public KhamSangLocDto LayThongTinKhamSangLocSoSinhNgoaiBenhVien(KHAM_SANG_LOC khamSangLocEntity,
            DOI_TUONG_2 doiTuongEntity, long? danhSachTreTiemId)
        {
            // Same flag value as in the over-one-month method; here every checklist item, the last
            // included, is compared with it.
            const int huongDan = (int)PhanLoaiKSL.HuongDan;
            var khamSangLoc = new KhamSangLocDto
            {
                CanBoKhamSangLocId = khamSangLocEntity.CAN_BO_KHAM_SANG_LOC_ID,
                DanhSachTreTiemId = danhSachTreTiemId
            };

            khamSangLoc.DoiTuongId = (long)khamSangLocEntity.DOI_TUONG_ID;
            khamSangLoc.DuDieuKienTiem = khamSangLocEntity.DU_DIEU_KIEN_TIEM;
            khamSangLoc.KhamSangLocId = (long)khamSangLocEntity.KHAM_SANG_LOC_ID;
            // As above, a null date, PHAN_LOAI or KE_HOACH_TIEM_ID throws at its .Value access,
            // and the date uses the same format.
            khamSangLoc.NgayKhamSangLoc = khamSangLocEntity.NGAY_KHAM_SANG_LOC.Value.ToString("dd/MM/yyyy HH:mm");
            khamSangLoc.PhanLoai = (int)khamSangLocEntity.PHAN_LOAI.Value;
            khamSangLoc.KeHoachTiemId = (long)khamSangLocEntity.KE_HOACH_TIEM_ID.Value;
            khamSangLoc.MaDoiTuong = doiTuongEntity.MA_DOI_TUONG;

            #region Tạo nội dung khám sàng lọc

            // The newborn content adds gestational age and the mother's HBsAg test fields next to
            // weight and temperature. The two shapes therefore differ in keys and in checklist
            // length: eight entries here against nine in the other method.
            var noiDungKhamShaLoc = new JObject();
            noiDungKhamShaLoc.Add("PHAN_LOAI", khamSangLocEntity.PHAN_LOAI);
            noiDungKhamShaLoc.Add("CAN_NANG", khamSangLocEntity.CAN_NANG);
            noiDungKhamShaLoc.Add("TUOI_THAI", khamSangLocEntity.TUOI_THAI);
            noiDungKhamShaLoc.Add("THAN_NHIET", khamSangLocEntity.THAN_NHIET);
            noiDungKhamShaLoc.Add("ME_XN_HBSAg", khamSangLocEntity.DA_XET_NGHIEM_HBSAG);
            noiDungKhamShaLoc.Add("KQ_XN_HBSAg", khamSangLocEntity.KET_QUA_HBSAG);
            var khamSangLocs = new JArray();
            // Item texts and numbering differ from the over-one-month checklist, so CAU_HOI_1 to
            // CAU_HOI_8 carry different questions depending on which method reads the record.
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 1,
                noiDung = "1. Tình trạng sức khỏe chưa ổn định",
                result = khamSangLocEntity.CAU_HOI_1 == huongDan
            }));
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 2,
                noiDung = "2. Sốt/Hạ thân nhiệt (sốt: nhiệt độ ≥ 37,5°C; Hạ thân nhiệt: nhiệt độ ≤ 35,5°C)",
                result = khamSangLocEntity.CAU_HOI_2 == huongDan
            }));
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 3,
                noiDung = "3. Khóc bé hoặc không khóc được",
                result = khamSangLocEntity.CAU_HOI_3 == huongDan
            }));
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 4,
                noiDung = "4. Da, môi không hồng",
                result = khamSangLocEntity.CAU_HOI_4 == huongDan
            }));
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 5,
                noiDung = "5. Bú kém hoặc bỏ bú",
                result = khamSangLocEntity.CAU_HOI_5 == huongDan
            }));
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 6,
                noiDung = "6. Tuổi thai < 34 tuần",
                result = khamSangLocEntity.CAU_HOI_6 == huongDan
            }));
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 7,
                noiDung = "7. Trẻ < 2000 g",
                result = khamSangLocEntity.CAU_HOI_7 == huongDan
            }));
            // Item eight is compared with huongDan like the others; the free-text detail under
            // CHONG_CHI_DINH_KHAC is read from CAU_HOI_9_GHI_CHU.
            khamSangLocs.Add(JObject.FromObject(new
            {
                STT = 8,
                noiDung = "8. Các chống chỉ định khác, nếu có ghi rõ",
                result = khamSangLocEntity.CAU_HOI_8 == huongDan
            }));
            noiDungKhamShaLoc.Add("KHAM_SANG_LOC", khamSangLocs);
            noiDungKhamShaLoc.Add("CHONG_CHI_DINH_KHAC", khamSangLocEntity.CAU_HOI_9_GHI_CHU);

            // Written as true only when KSL_CHUYEN_KHOA equals DeNghiKslTaiBv; the reason text
            // from LY_DO is added next.
            noiDungKhamShaLoc.Add("DE_NGHI_KHAM_SANG_LOC_TAI_BENH_VIEN",
                khamSangLocEntity.KSL_CHUYEN_KHOA == (int)YglKslChuyenKhoa.DeNghiKslTaiBv);
            noiDungKhamShaLoc.Add("LY_DO_KHAM_SANG_LOC_TAI_BENH_VIEN", khamSangLocEntity.LY_DO);

            #endregion Tạo nội dung khám sàng lọc

            // NoiDung receives the indented JSON text of the newborn object.
            khamSangLoc.NoiDung = noiDungKhamShaLoc.ToString();

            // Cán bộ khám sàng lọc
            if (khamSangLocEntity.CAN_BO_KHAM_SANG_LOC_ID != null)
            {
                // The lookup is the same as in the other method: only an active officer with a
                // matching id supplies a name, otherwise the name stays null.
                var tenCanBoKhamSangLoc = context.CAN_BO.Where(x => x.IS_ACTIVE == Constants.ACTIVE
                                                                    && x.CAN_BO_ID ==
                                                                    khamSangLocEntity.CAN_BO_KHAM_SANG_LOC_ID)
                    .Select(x => x.TEN_CAN_BO).FirstOrDefault();
                khamSangLoc.TenCanBoKhamSangLoc = tenCanBoKhamSangLoc;
            }

            // The result has the same DTO shape as the over-one-month method; only the NoiDung
            // content differs.
            return khamSangLoc;
        }
        #endregion Khám sàng lọc - Có thể dùng chung 2 api: api/TuVan/LayThongTinKhamSangLoc | api/ChoDoi/LayThongTinKhamSangLoc
    }
}
