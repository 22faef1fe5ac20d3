/*
 * Updates one DOI_TUONG_2 record from a DoiTuongBO, one field at a time. For each field whose
 * value differs, it first writes an audit document to the MongoDB DATA_AUDIT collection and then
 * copies the incoming value onto the loaded entity. After the personal and household-address
 * fields, it may raise a notification about changed details through ThongBaoBusiness. It then
 * reassigns CO_SO_ID from a facility lookup on the incoming registration location and may raise a
 * notification about the changed location. Next it audits and copies the registration-location
 * fields, resets IS_ACTIVE and saves through the repository. Last, it pushes the saved record and
 * its history to Elasticsearch, logging any failure instead of throwing it.
 */
using Business.Business.Elasticsearch;
using Business.CommonBusiness;
using Business.CommonHelper;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;
using Model;
using Model.TCMR;
using log4net;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// doiTuongBO holds the new values and identifies the record. cosoId is the acting user's
        /// facility, used for notifications. userInfo supplies the organisation, the username and
        /// the user id stamped on audit rows and on NGUOI_SUA. Each field is assigned from
        /// doiTuongBO whether or not it changed, so the stored record ends up matching the input in
        /// every field handled here. If an audit insert throws, the method stops before the save,
        /// and any audit rows already inserted stay in MongoDB.
        /// </summary>
        public async Task CapNhatThongTinDoiTuongKhac(DoiTuongBO doiTuongBO, int cosoId, UserInfoBO userInfo)
        {

            // Set by every detected difference, but read only at the first notification check. So
            // only the fields compared before that point (name through note) decide whether the
            // changed-details notification is sent.
            bool isDirty = false;
            // One timestamp is taken once and shared by every audit row from this call, so all
            // rows of one edit carry the same CHANGED_DATE.
            var ChangeDate = DateTime.Now;
            var cosoBusiness = new CosotiemchungBusiness(context);
            // Throws InvalidOperationException when DoiTuongId has no value, before any audit or
            // update happens.
            var doiTuong = GetDoiTuongByID(doiTuongBO.DoiTuongId.Value);
            var dataAuditMongo = new MongoDbRepository<DATA_AUDIT>();
            // The stored name is compared with the trimmed input. For example, stored "Lan" and
            // input " Lan " give no audit row. NEW_VALUE still records the untrimmed input. A null
            // TenDoiTuong throws at Trim.
            if (doiTuong.HO_TEN != doiTuongBO.TenDoiTuong.Trim())
            {
                isDirty = true;
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "HO_TEN",
                    CHANGED_COLUMN_DISPLAY_NAME = "Họ và tên",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.HO_TEN,
                    NEW_VALUE = doiTuongBO.TenDoiTuong,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            // The name is always overwritten with its trimmed form. HO_TEN_EN is rebuilt from the
            // lowercased, trimmed name through CommonConvert.ConvertToUnSign, so the two columns
            // stay in step.
            doiTuong.HO_TEN = doiTuongBO.TenDoiTuong.Trim();
            doiTuong.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.ToLower().Trim());
            // The comparison is textual. The stored date is formatted as dd/MM/yyyy and compared
            // with the input string, so stored 2020-03-05 becomes "05/03/2020", and an input of
            // "5/3/2020" counts as a change. The "/" in the format is the current culture's date
            // separator. NGAY_SINH.Value throws if the stored birth date is null.
            if (doiTuong.NGAY_SINH.Value.ToString("dd/MM/yyyy").Equals(doiTuongBO.NgaySinh, StringComparison.CurrentCulture) == false)
            {
                isDirty = true;
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NGAY_SINH",
                    CHANGED_COLUMN_DISPLAY_NAME = "Ngày sinh",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.NGAY_SINH.Value.ToString("dd/MM/yyyy"),
                    NEW_VALUE = doiTuongBO.NgaySinh,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            // A null or empty input keeps the stored date. Any other text must match dd/MM/yyyy
            // under the current culture, or ParseExact throws FormatException after the audit row
            // above was already written.
            if (!string.IsNullOrEmpty(doiTuongBO.NgaySinh))
            {
                doiTuong.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            }
            // The flag is compared as a number. In the audit row, 0 is shown as "Tắt" and every
            // other value as "Bật".
            if (doiTuong.NGUNG_THEO_DOI != doiTuongBO.NgungTheoDoi)
            {
                isDirty = true;
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NGUNG_THEO_DOI",
                    CHANGED_COLUMN_DISPLAY_NAME = "Ngừng theo dõi",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = (doiTuong.NGUNG_THEO_DOI == 0 ? "Tắt" : "Bật"),
                    NEW_VALUE = (doiTuongBO.NgungTheoDoi == 0 ? "Tắt" : "Bật"),
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;
            // This is a null-aware, two-sided, ordinal string check. Both null means no change.
            // Stored null with input "0912" trips the second clause. Stored "0912" with input null
            // trips the first clause, because Equals(null) is false. Null and an empty string
            // count as different.
            if ((doiTuong.SO_DIEN_THOAI != null && !doiTuong.SO_DIEN_THOAI.Equals(doiTuongBO.DienThoai))
                || (doiTuongBO.DienThoai != null && !doiTuongBO.DienThoai.Equals(doiTuong.SO_DIEN_THOAI)))
            {
                isDirty = true;
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "SO_DIEN_THOAI",
                    CHANGED_COLUMN_DISPLAY_NAME = "Số điện thoại",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.SO_DIEN_THOAI,
                    NEW_VALUE = doiTuongBO.DienThoai,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.SO_DIEN_THOAI = doiTuongBO.DienThoai;
            // The same two-sided check as the phone number. Audit rows for this field are recorded
            // under CHANGED_COLUMN "MA_DINH_DANG", so queries over the audit collection must use
            // that exact string.
            if ((doiTuong.MA_DINH_DANH != null && !doiTuong.MA_DINH_DANH.Equals(doiTuongBO.CMT))
                || (doiTuongBO.CMT != null && !doiTuongBO.CMT.Equals(doiTuong.MA_DINH_DANH)))
            {
                isDirty = true;
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "MA_DINH_DANG",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.MA_DINH_DANH,
                    NEW_VALUE = doiTuongBO.CMT,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.MA_DINH_DANH = doiTuongBO.CMT;
            // Both ids are nullable, and the lifted != treats null vs 5 as a change and null vs
            // null as equal.
            var danTocId1 = doiTuong.DAN_TOC_ID;
            var danTocId2 = doiTuongBO.DanTocId;
            if (danTocId1 != danTocId2)
            {
                isDirty = true;
                // Names are looked up only for the side that has an id, cast to short. A null side
                // is logged as an empty string.
                var business = new DanTocBusiness(context);
                string danTocTen1 = string.Empty;
                if (doiTuong.DAN_TOC_ID != null)
                {
                    danTocTen1 = business.GetDanTocById((short)doiTuong.DAN_TOC_ID).TEN_DAN_TOC;
                }
                string danTocTen2 = string.Empty;
                if (doiTuongBO.DanTocId != null)
                {
                    danTocTen2 = business.GetDanTocById((short)doiTuongBO.DanTocId).TEN_DAN_TOC;
                }
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DAN_TOC",
                    CHANGED_COLUMN_DISPLAY_NAME = "Dân tộc",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = danTocTen1,
                    NEW_VALUE = danTocTen2,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.DAN_TOC_ID = doiTuongBO.DanTocId;
            // Same null-aware, two-sided ordinal check as the phone and identity fields.
            if ((doiTuong.THE_BHYT != null && !doiTuong.THE_BHYT.Equals(doiTuongBO.TheBHYT))
                || (doiTuongBO.TheBHYT != null && !doiTuongBO.TheBHYT.Equals(doiTuong.THE_BHYT)))
            {
                isDirty = true;
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "THE_BHYT",
                    CHANGED_COLUMN_DISPLAY_NAME = "THE BHYT",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.THE_BHYT,
                    NEW_VALUE = doiTuongBO.TheBHYT,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.THE_BHYT = doiTuongBO.TheBHYT;
            // Province names for both the old and the new id are fetched and stored in the audit
            // row, so the audit row records readable names rather than ids.
            if (doiTuong.TINH_ID != doiTuongBO.TinhId)
            {
                isDirty = true;
                var business = new TinhBusiness(context);
                var name1 = business.GetTenTinhByTinhID(doiTuong.TINH_ID);
                var name2 = business.GetTenTinhByTinhID(doiTuongBO.TinhId);
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TINH_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tỉnh/Thành phố (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = name1,
                    NEW_VALUE = name2,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.TINH_ID = doiTuongBO.TinhId;
            // District change, audited by name through HuyenBusiness. The same pattern as the
            // province.
            if (doiTuong.HUYEN_ID != doiTuongBO.HuyenId)
            {
                isDirty = true;
                var business = new HuyenBusiness(context);
                var name1 = business.GetTenHuyenByHuyenID(doiTuong.HUYEN_ID);
                var name2 = business.GetTenHuyenByHuyenID(doiTuongBO.HuyenId);
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "HUYEN_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Quận/Huyện (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = name1,
                    NEW_VALUE = name2,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.HUYEN_ID = doiTuongBO.HuyenId;
            // Commune change, audited by name through XaBusiness. The same pattern as the province
            // and district.
            if (doiTuong.XA_ID != doiTuongBO.XaId)
            {
                isDirty = true;
                var business = new XaBusiness(context);
                var name1 = business.GetTenXaByXaID(doiTuong.XA_ID);
                var name2 = business.GetTenXaByXaID(doiTuongBO.XaId);
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "XA_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Xã/Phường (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = name1,
                    NEW_VALUE = name2,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.XA_ID = doiTuongBO.XaId;
            if (doiTuong.THON_AP_ID != doiTuongBO.ThonApId)
            {
                isDirty = true;
                var business = new ThonApBusiness(context);
                // Unlike the province, district and commune lookups above, the hamlet lookup
                // guards each side with HasValue and logs an empty string for a missing id.
                string name1 = doiTuong.THON_AP_ID.HasValue
                    ? business.GetTenThonByThonID(doiTuong.THON_AP_ID.Value)
                    : string.Empty;
                string name2 = doiTuongBO.ThonApId.HasValue
                    ? business.GetTenThonByThonID(doiTuongBO.ThonApId.Value)
                    : string.Empty;
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "THON_AP_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Thôn/Ấp (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = name1,
                    NEW_VALUE = name2,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.THON_AP_ID = doiTuongBO.ThonApId;
            // The first clause compares with CurrentCulture and the second with ordinal Equals. A
            // difference under either comparison produces an audit row. Both null produces none.
            if ((doiTuong.DIA_CHI != null && !doiTuong.DIA_CHI.Equals(doiTuongBO.DiaChiChiTiet, StringComparison.CurrentCulture))
                || (doiTuongBO.DiaChiChiTiet != null) && (!doiTuongBO.DiaChiChiTiet.Equals(doiTuong.DIA_CHI)))
            {
                isDirty = true;
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIA_CHI",
                    CHANGED_COLUMN_DISPLAY_NAME = "Địa chỉ chi tiết (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.DIA_CHI,
                    NEW_VALUE = doiTuongBO.DiaChiChiTiet,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.DIA_CHI = doiTuongBO.DiaChiChiTiet;
            // Same mixed culture/ordinal two-sided check, applied to the registration address
            // text.
            if ((doiTuong.DIA_CHI_DANG_KY != null && !doiTuong.DIA_CHI_DANG_KY.Equals(doiTuongBO.DiaChiDangKyChiTiet, StringComparison.CurrentCulture))
                || (doiTuongBO.DiaChiDangKyChiTiet != null && !doiTuongBO.DiaChiDangKyChiTiet.Equals(doiTuong.DIA_CHI_DANG_KY)))
            {
                isDirty = true;
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIA_CHI_DANG_KY",
                    CHANGED_COLUMN_DISPLAY_NAME = "Địa chỉ chi tiết (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.DIA_CHI_DANG_KY,
                    NEW_VALUE = doiTuongBO.DiaChiDangKyChiTiet,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;
            // Codes are rendered for the audit row as 0 → "Nam", 1 → "Nữ", and any other value →
            // "Không xác định". For example, 2 changing to 0 logs "Không xác định" → "Nam".
            if (doiTuong.GIOI_TINH != doiTuongBO.GioiTinh)
            {
                isDirty = true;
                var gioiTinh1 = (doiTuong.GIOI_TINH == 0 ? "Nam" : (doiTuong.GIOI_TINH == 1 ? "Nữ" : "Không xác định"));
                var gioiTinh2 = doiTuongBO.GioiTinh == 0 ? "Nam" : (doiTuongBO.GioiTinh == 1 ? "Nữ" : "Không xác định");
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "GIOI_TINH",
                    CHANGED_COLUMN_DISPLAY_NAME = "Giới tính",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = gioiTinh1,
                    NEW_VALUE = gioiTinh2,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.GIOI_TINH = (short)doiTuongBO.GioiTinh;
            // String == is ordinal and null-aware, so changing a null note to "" produces an audit
            // row.
            if (doiTuong.GHI_CHU != doiTuongBO.GhiChu)
            {
                isDirty = true;
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "GHI_CHU",
                    CHANGED_COLUMN_DISPLAY_NAME = "Ghi chú",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.GHI_CHU,
                    NEW_VALUE = doiTuongBO.GhiChu,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.GHI_CHU = doiTuongBO.GhiChu;
            // Loads the acting user's facility. Its location and name feed both notifications
            // below.
            var coso = cosoBusiness.GetCoSoByCoSoID((int?)cosoId);
            var thongBaoBusiness = new ThongBaoBusiness(context);
            if (isDirty)
            {
                // The changed-details notification is sent only when something differed above and
                // the acting facility's province, district and commune do not all equal the
                // subject's registration location as stored before this call's update. It is not
                // sent when they match. CO_SO_ID here is still the value held before the
                // reassignment below, and .Value throws if it is null.
                if ((coso.TINH_ID == doiTuong.TINH_DANG_KY_ID)
                    && (coso.HUYEN_ID == doiTuong.HUYEN_DANG_KY_ID)
                    && (coso.XA_ID == doiTuong.XA_DANG_KY_ID))
                { }
                else
                {
                    thongBaoBusiness.TaoThongBaoThayDoiThongTinDoiTuong(userInfo.UserID,
                   cosoId, (int)doiTuong.CO_SO_ID.Value, coso.TENCOSO, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
                }

            }
            // Looks for a facility at the incoming registration location, using the fixed
            // arguments 4, null and 0 as given. When nothing is found, CO_SO_ID keeps its previous
            // value.
            var diaDiemTiem = cosoBusiness.GetCoSoByParams(doiTuongBO.TinhDangKyId, doiTuongBO.HuyenDangKyId, doiTuongBO.XaDangKyId, 4, null, 0);
            if (diaDiemTiem != null)
            {
                doiTuong.CO_SO_ID = diaDiemTiem.COSO_ID;
            }
            // This check must run before the registration ids are overwritten further down;
            // otherwise stored and incoming values would always be equal and no notification would
            // be sent. The notification receives the CO_SO_ID just possibly reassigned, so it
            // names the facility found for the new location.
            if ((doiTuong.TINH_DANG_KY_ID != doiTuongBO.TinhDangKyId)
                || (doiTuong.HUYEN_DANG_KY_ID != doiTuongBO.HuyenDangKyId)
                || (doiTuong.XA_DANG_KY_ID != doiTuongBO.XaDangKyId))
            {
                thongBaoBusiness = new ThongBaoBusiness(context);
                thongBaoBusiness.TaoThongBaoThayDoiDiaDiemTiem(userInfo.UserID,
                    cosoId, (int)doiTuong.CO_SO_ID.Value, 
                    coso.TENCOSO, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
            }
            // From here, differences still set isDirty, but the flag is no longer read. These
            // fields produce audit rows only and do not affect the notifications above.
            if (doiTuong.TINH_DANG_KY_ID != doiTuongBO.TinhDangKyId)
            {
                isDirty = true;
                var business = new TinhBusiness(context);
                // The stored id is cast to int for the name lookup. A missing id on either side is
                // logged as an empty string.
                var name1 = doiTuong.TINH_DANG_KY_ID.HasValue
                    ? business.GetTenTinhByTinhID((int)doiTuong.TINH_DANG_KY_ID.Value)
                    : string.Empty;
                var name2 = doiTuongBO.TinhDangKyId.HasValue
                    ? business.GetTenTinhByTinhID(doiTuongBO.TinhDangKyId.Value)
                    : string.Empty;
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TINH_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tỉnh/Thành phố (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = name1,
                    NEW_VALUE = name2,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.TINH_DANG_KY_ID = doiTuongBO.TinhDangKyId;
            // Registration district, audited by name through HuyenBusiness, with the same HasValue
            // guards as the province.
            if (doiTuong.HUYEN_DANG_KY_ID != doiTuongBO.HuyenDangKyId)
            {
                isDirty = true;
                var business = new HuyenBusiness(context);
                var name1 = doiTuong.HUYEN_DANG_KY_ID.HasValue
                    ? business.GetTenHuyenByHuyenID((int)doiTuong.HUYEN_DANG_KY_ID.Value)
                    : string.Empty;
                var name2 = doiTuongBO.HuyenDangKyId.HasValue
                    ? business.GetTenHuyenByHuyenID(doiTuongBO.HuyenDangKyId.Value)
                    : string.Empty;
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "HUYEN_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Quận/Huyện (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = name1,
                    NEW_VALUE = name2,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.HUYEN_DANG_KY_ID = doiTuongBO.HuyenDangKyId;
            // Registration commune, audited by name through XaBusiness, with the same HasValue
            // guards.
            if (doiTuong.XA_DANG_KY_ID != doiTuongBO.XaDangKyId)
            {
                isDirty = true;
                var business = new XaBusiness(context);
                var name1 = doiTuong.XA_DANG_KY_ID.HasValue
                    ? business.GetTenXaByXaID((int)doiTuong.XA_DANG_KY_ID.Value)
                    : string.Empty;
                var name2 = doiTuongBO.XaDangKyId.HasValue
                    ? business.GetTenXaByXaID(doiTuongBO.XaDangKyId.Value)
                    : string.Empty;
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "XA_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Xã/Phường (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = name1,
                    NEW_VALUE = name2,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.XA_DANG_KY_ID = doiTuongBO.XaDangKyId;
            // Registration hamlet, audited by name through ThonApBusiness, with the same HasValue
            // guards.
            if (doiTuong.THON_AP_DANG_KY_ID != doiTuongBO.ThonApDangKyId)
            {
                isDirty = true;
                var business = new ThonApBusiness(context);
                var name1 = doiTuong.THON_AP_DANG_KY_ID.HasValue
                    ? business.GetTenThonByThonID(doiTuong.THON_AP_DANG_KY_ID.Value)
                    : string.Empty;
                var name2 = doiTuongBO.ThonApDangKyId.HasValue
                    ? business.GetTenThonByThonID(doiTuongBO.ThonApDangKyId.Value)
                    : string.Empty;
                var dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "THON_AP_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Thôn/Ấp (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = name1,
                    NEW_VALUE = name2,
                };
                await dataAuditMongo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;
            doiTuong.IS_ACTIVE = 0; // Sua doi tuong thi phai xac thuc lai
            // Takes a fresh DateTime.Now rather than ChangeDate, so NGAY_SUA can differ slightly
            // from the audit timestamps. IS_ACTIVE above is reset on every call, even when no
            // field differed.
            doiTuong.NGAY_SUA = DateTime.Now;
            doiTuong.NGUOI_SUA = userInfo.UserID;
            // The relational write happens only here, after all audit documents have been
            // inserted. Nothing is persisted to the main store until Save runs.
            repository.Update(doiTuong);
            repository.Save();
            // The search index is refreshed only after Save, so it reads the committed state. A
            // failure in either call is logged and swallowed: the caller sees success while the
            // index may lag behind the database.
            try
            {
                var elasticsearchBusiness = new ElasticsearchBusiness();
                // The record is indexed first and its history second. If the first call throws,
                // the history sync is skipped.
                await elasticsearchBusiness.DongBoTheoDoiTuong(doiTuong.DOI_TUONG_2_ID).ConfigureAwait(false);
                await elasticsearchBusiness.DongBoLichSuTiemTheoDoiTuong(doiTuong.DOI_TUONG_2_ID, 0).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The exception is logged through log.Error and not rethrown, so the method
                // completes normally after a sync failure.
                log.Error(ex);
            }
        }
    }
}
