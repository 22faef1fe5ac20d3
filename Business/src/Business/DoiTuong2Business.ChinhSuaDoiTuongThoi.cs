/*
 * Applies an edit form to one stored subject record of type DOI_TUONG_2. For each editable field,
 * it compares the stored value with the incoming DoiTuongBO value. When they differ, it writes a
 * DATA_AUDIT entry to MongoDB with old and new values, then copies the incoming value onto the
 * entity. Province, district, commune, hamlet and ethnicity IDs are logged by name through
 * lookups, not by raw ID. After the field pass, it may raise notifications, may reassign the
 * owning facility, and saves the entity in one repository call. It then reconciles the
 * pregnancy-history rows against the submitted arrays and resyncs the subject and its vaccination
 * history into Elasticsearch.
 */
using Business.CommonBusiness;
using Business.CommonHelper;
using Business.Business.Elasticsearch;
using DAL;
using DAL.Repository;
using log4net;
using Model.TCMR;
using Nest;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel.Dispatcher;
using System.Data.Entity;
using System.Threading.Tasks;
using Dapper;
using Hl7.Fhir.Utility;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;
using System.Globalization;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Edits the subject identified by doiTuongBO.DoiTuongId on behalf of userInfo, acting from
        /// facility cosoId. Audit entries are inserted one by one as each difference is found,
        /// before the SQL save. If the save throws, the MongoDB entries already written stay in
        /// place.
        /// </summary>
        public async Task ChinhSuaDoiTuongThoi(DoiTuongBO doiTuongBO, UserInfoBO userInfo, int cosoId)
        {
            // Lưu nhật ký	
            bool isUpdateDoiTuong = false;
            // Captured once so that every audit entry from this call carries the same
            // CHANGED_DATE. NGAY_SUA further down reads the clock again, so it can differ slightly
            // from this value.
            DateTime dateTime = DateTime.Now;

            CosotiemchungBusiness cosotiemchungBusiness = new CosotiemchungBusiness(context);
            // DoiTuongId must be non-null because .Value is read directly. The loaded entity is
            // mutated in place and saved once near the end.
            DOI_TUONG_2 docObject = GetDoiTuongByID(doiTuongBO.DoiTuongId.Value);

            // TenDoiTuong must be non-null because Trim is called on it. The comparison uses the
            // trimmed form, so a name that differs only by surrounding spaces writes no audit
            // entry, while NEW_VALUE records the untrimmed input.
            if (docObject.HO_TEN != doiTuongBO.TenDoiTuong.Trim())
            {
                // Raised by any audited difference. It is read only once, at the notification
                // check after the address fields, so changes found after that point do not affect
                // that check.
                isUpdateDoiTuong = true;
                // A fresh repository is created per changed field, and each insert is awaited
                // before the next comparison runs.
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "HO_TEN",
                    CHANGED_COLUMN_DISPLAY_NAME = "Họ và tên",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = docObject.HO_TEN,
                    NEW_VALUE = doiTuongBO.TenDoiTuong
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            // The name is assigned whether or not it changed. HO_TEN_EN gets a lowercased, trimmed
            // copy passed through CommonConvert.ConvertToUnSign, and that derived column is not
            // audited separately.
            docObject.HO_TEN = doiTuongBO.TenDoiTuong.Trim();
            docObject.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.ToLower().Trim());

            // The stored birth date must be non-null because .Value is read. The date is formatted
            // as text and compared with the incoming string, so "05/03/2020" against a stored 5
            // March 2020 counts as unchanged. An empty NgaySinh still differs from the formatted
            // date and writes an entry, although the step below then keeps the stored date.
            if (!docObject.NGAY_SINH.Value.ToString("dd/MM/yyyy").Equals(doiTuongBO.NgaySinh, StringComparison.CurrentCulture))
            {
                isUpdateDoiTuong = true;
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NGAY_SINH",
                    CHANGED_COLUMN_DISPLAY_NAME = "Ngày sinh",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = docObject.NGAY_SINH.Value.ToString("dd/MM/yyyy"),
                    NEW_VALUE = doiTuongBO.NgaySinh
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            // An empty or null NgaySinh leaves NGAY_SINH untouched. Otherwise, the value must
            // match the pattern exactly or ParseExact throws, after earlier audit entries have
            // already been inserted.
            if (!string.IsNullOrEmpty(doiTuongBO.NgaySinh))
            {
                // In a .NET custom format, "/" stands for the current culture's date separator.
                // Both this parse and the formatting in the comparison above therefore depend on
                // the server culture. With "/" as separator, "05/03/2020" parses to day 5, month
                // 3.
                docObject.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            }

            // The audit maps a value of 0 to one label and any other value to the other. A change
            // from 1 to 2 therefore logs the same text on both sides even though an entry is
            // written.
            if (docObject.NGUNG_THEO_DOI != doiTuongBO.NgungTheoDoi)
            {
                isUpdateDoiTuong = true;
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NGUNG_THEO_DOI",
                    CHANGED_COLUMN_DISPLAY_NAME = "Ngừng theo dõi",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = (docObject.NGUNG_THEO_DOI == 0) ? "Tắt" : "Bật",
                    NEW_VALUE = (doiTuongBO.NgungTheoDoi == 0) ? "Tắt" : "Bật"
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            // Copied unconditionally, like every audited field, so the entity always ends up
            // holding the incoming value.
            docObject.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;

            // This two-sided test treats null safely on either side. Stored null against "0901"
            // fires through the second clause. Stored "0901" against null fires through the first
            // clause. Both null fires neither, and equal strings fire neither.
            if ((docObject.SO_DIEN_THOAI != null && !docObject.SO_DIEN_THOAI.Equals(doiTuongBO.DienThoai)) || (doiTuongBO.DienThoai != null && !doiTuongBO.DienThoai.Equals(docObject.SO_DIEN_THOAI)))
            {
                isUpdateDoiTuong = true;
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "SO_DIEN_THOAI",
                    CHANGED_COLUMN_DISPLAY_NAME = "Số điện thoại",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = docObject.SO_DIEN_THOAI,
                    NEW_VALUE = doiTuongBO.DienThoai
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.SO_DIEN_THOAI = doiTuongBO.DienThoai;

            // The identity-document value uses the same two-sided null-aware ordinal comparison as
            // the phone number.
            if ((docObject.MA_DINH_DANH != null && !docObject.MA_DINH_DANH.Equals(doiTuongBO.CMT)) || (doiTuongBO.CMT != null && !doiTuongBO.CMT.Equals(docObject.MA_DINH_DANH)))
            {
                isUpdateDoiTuong = true;
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "MA_DINH_DANH",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = docObject.MA_DINH_DANH,
                    NEW_VALUE = doiTuongBO.CMT
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.MA_DINH_DANH = doiTuongBO.CMT;

            // Nullable ID comparison: null against 5 differs, and null against null is equal.
            if (docObject.DAN_TOC_ID != doiTuongBO.DanTocId)
            {
                isUpdateDoiTuong = true;
                // Ethnicity names are looked up only for the non-null side. A null side is logged
                // as string.Empty.
                DanTocBusiness dantocBusiness = new DanTocBusiness(context);
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DAN_TOC",
                    CHANGED_COLUMN_DISPLAY_NAME = "Dân tộc",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = (docObject.DAN_TOC_ID != null) ? dantocBusiness.GetDanTocById(docObject.DAN_TOC_ID).TEN_DAN_TOC : string.Empty,
                    NEW_VALUE = (doiTuongBO.DanTocId != null) ? dantocBusiness.GetDanTocById(doiTuongBO.DanTocId).TEN_DAN_TOC : string.Empty
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.DAN_TOC_ID = doiTuongBO.DanTocId;

            // Same null-aware pattern as the phone and identity fields, for the health-insurance
            // card value.
            if ((docObject.THE_BHYT != null && !docObject.THE_BHYT.Equals(doiTuongBO.TheBHYT)) || (doiTuongBO.TheBHYT != null && !doiTuongBO.TheBHYT.Equals(docObject.THE_BHYT)))
            {
                isUpdateDoiTuong = true;
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "THE_BHYT",
                    CHANGED_COLUMN_DISPLAY_NAME = "THE BHYT",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = docObject.THE_BHYT,
                    NEW_VALUE = doiTuongBO.TheBHYT
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.THE_BHYT = doiTuongBO.TheBHYT;

            // Both the stored and incoming province IDs are passed straight to GetTenTinhByTinhID
            // with no null check, unlike the registration-address counterparts further down.
            if (docObject.TINH_ID != doiTuongBO.TinhId)
            {
                isUpdateDoiTuong = true;
                TinhBusiness tinhBusiness = new TinhBusiness(context);
                string oldValue = tinhBusiness.GetTenTinhByTinhID(docObject.TINH_ID);
                string newValue = tinhBusiness.GetTenTinhByTinhID(doiTuongBO.TinhId);
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TINH_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tỉnh/Thành phố (Hộ khẩu)",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.TINH_ID = doiTuongBO.TinhId;

            // District change: same lookup-by-name logging as the province block, using
            // HuyenBusiness.
            if (docObject.HUYEN_ID != doiTuongBO.HuyenId)
            {
                isUpdateDoiTuong = true;
                HuyenBusiness huyenBusiness = new HuyenBusiness(context);
                string oldValue = huyenBusiness.GetTenHuyenByHuyenID(docObject.HUYEN_ID);
                string newValue = huyenBusiness.GetTenHuyenByHuyenID(doiTuongBO.HuyenId);
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "HUYEN_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Quận/Huyện (Hộ khẩu)",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.HUYEN_ID = doiTuongBO.HuyenId;

            // Commune change: same lookup-by-name logging as the province block, using XaBusiness.
            if (docObject.XA_ID != doiTuongBO.XaId)
            {
                isUpdateDoiTuong = true;
                XaBusiness xaBusiness = new XaBusiness(context);
                string oldValue = xaBusiness.GetTenXaByXaID(docObject.XA_ID);
                string newValue = xaBusiness.GetTenXaByXaID(doiTuongBO.XaId);
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "XA_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Xã/Phường (Hộ khẩu)",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.XA_ID = doiTuongBO.XaId;

            // Hamlet IDs are nullable and unwrapped with .Value only after a null check. A missing
            // side is logged as string.Empty.
            if (docObject.THON_AP_ID != doiTuongBO.ThonApId)
            {
                isUpdateDoiTuong = true;
                ThonApBusiness thonapBusiness = new ThonApBusiness(context);
                string oldValue = (docObject.THON_AP_ID != null) ? thonapBusiness.GetTenThonByThonID(docObject.THON_AP_ID.Value) : string.Empty;
                string newValue = (doiTuongBO.ThonApId != null) ? thonapBusiness.GetTenThonByThonID(doiTuongBO.ThonApId.Value) : string.Empty;

                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "THON_AP_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Thôn/Ấp (Hộ khẩu)",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.THON_AP_ID = doiTuongBO.ThonApId;

            // The first clause compares with CurrentCulture rules and the second with ordinal
            // rules, so the two directions can disagree on strings that differ only in
            // culture-sensitive ways. Either clause being true writes the entry.
            if ((docObject.DIA_CHI != null && !docObject.DIA_CHI.Equals(doiTuongBO.DiaChiChiTiet, StringComparison.CurrentCulture)) || (doiTuongBO.DiaChiChiTiet != null && !doiTuongBO.DiaChiChiTiet.Equals(docObject.DIA_CHI)))
            {
                isUpdateDoiTuong = true;
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIA_CHI",
                    CHANGED_COLUMN_DISPLAY_NAME = "Địa chỉ chi tiết (Hộ khẩu)",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = docObject.DIA_CHI,
                    NEW_VALUE = doiTuongBO.DiaChiChiTiet
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.DIA_CHI = doiTuongBO.DiaChiChiTiet;

            // Registration detailed address uses the same mixed-comparison pattern as DIA_CHI.
            if ((docObject.DIA_CHI_DANG_KY != null && !docObject.DIA_CHI_DANG_KY.Equals(doiTuongBO.DiaChiDangKyChiTiet, StringComparison.CurrentCulture)) || (doiTuongBO.DiaChiDangKyChiTiet != null && !doiTuongBO.DiaChiDangKyChiTiet.Equals(docObject.DIA_CHI_DANG_KY)))
            {
                isUpdateDoiTuong = true;
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIA_CHI_DANG_KY",
                    CHANGED_COLUMN_DISPLAY_NAME = "Địa chỉ chi tiết (Đăng ký tiêm)",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = docObject.DIA_CHI_DANG_KY,
                    NEW_VALUE = doiTuongBO.DiaChiDangKyChiTiet
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;

            // The gender column is set to 1 on every save, whatever the form or stored value
            // holds, and no audit entry is written for it.
            docObject.GIOI_TINH = (short)1;

            // The string != operator is ordinal and null-aware here, so a change between null and
            // "" counts as a change and is logged.
            if (docObject.GHI_CHU != doiTuongBO.GhiChu)
            {
                isUpdateDoiTuong = true;
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "GHI_CHU",
                    CHANGED_COLUMN_DISPLAY_NAME = "Ghi chú",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = docObject.GHI_CHU,
                    NEW_VALUE = doiTuongBO.GhiChu
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.GHI_CHU = doiTuongBO.GhiChu;

            // The dose count is nullable. A null side is logged as an empty string, so null to 2
            // logs "" to "2".
            if (docObject.SO_MUI_UV_DA_TIEM != doiTuongBO.SoMuiUVDaTiem)
            {
                isUpdateDoiTuong = true;
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "SO_MUI_UV_DA_TIEM",
                    CHANGED_COLUMN_DISPLAY_NAME = "Số mũi uốn ván đã tiêm",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = docObject.SO_MUI_UV_DA_TIEM == null ? "" : docObject.SO_MUI_UV_DA_TIEM.ToString(),
                    NEW_VALUE = doiTuongBO.SoMuiUVDaTiem == null ? "" : doiTuongBO.SoMuiUVDaTiem.ToString(),
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.SO_MUI_UV_DA_TIEM = doiTuongBO.SoMuiUVDaTiem;

            // The acting facility, resolved from cosoId, supplies the name used in notifications
            // and the location compared in the next check.
            var coso = cosotiemchungBusiness.GetCoSoByCoSoID(cosoId);
            var _thongBaoBusiness = new ThongBaoBusiness(context);

            // Only differences found in the fields above count at this point;
            // registration-location changes are audited later.
            if (isUpdateDoiTuong)
            {
                // Compares the acting facility's province, district and commune with the subject's
                // stored registration location. These are still the old values here, because the
                // registration IDs are overwritten only below. A notification is sent when any of
                // the three differs.
                if (!(coso.TINH_ID == docObject.TINH_DANG_KY_ID && coso.HUYEN_ID == docObject.HUYEN_DANG_KY_ID && coso.XA_ID == docObject.XA_DANG_KY_ID))
                {
                    // Tạo thông báo
                    _thongBaoBusiness.TaoThongBaoThayDoiThongTinDoiTuong(decimal.Parse(userInfo.UserID.ToString()), cosoId, (int)docObject.CO_SO_ID.Value, coso.TENCOSO, docObject.HO_TEN, docObject.MA_DOI_TUONG);
                }
            }

            // Looks up a facility from the incoming registration location. When one is found, it
            // becomes the subject's CO_SO_ID. When none is found, CO_SO_ID keeps its previous
            // value.
            var cosoLanCan = cosotiemchungBusiness.GetCoSoByParams(doiTuongBO.TinhDangKyId, doiTuongBO.HuyenDangKyId, doiTuongBO.XaDangKyId, 4, null, 0);
            if (cosoLanCan != null)
            {
                docObject.CO_SO_ID = cosoLanCan.COSO_ID;
            }

            // Runs before the registration IDs are overwritten, so it sees stored against
            // incoming. Any one of the three levels differing triggers a location-change
            // notification, which receives CO_SO_ID as possibly just reassigned above.
            if (docObject.TINH_DANG_KY_ID != doiTuongBO.TinhDangKyId || docObject.HUYEN_DANG_KY_ID != doiTuongBO.HuyenDangKyId || docObject.XA_DANG_KY_ID != doiTuongBO.XaDangKyId)
            {
                // Tạo thông báo
                _thongBaoBusiness = new ThongBaoBusiness(context);
                _thongBaoBusiness.TaoThongBaoThayDoiDiaDiemTiem(decimal.Parse(userInfo.UserID.ToString()), cosoId, (int)docObject.CO_SO_ID, coso.TENCOSO, docObject.HO_TEN, docObject.MA_DOI_TUONG);
            }

            // The registration-location audits follow the notification logic, so the order here
            // matters. Moving the assignments at the end of these blocks above the check at the
            // notification step would hide every change from it.
            if (docObject.TINH_DANG_KY_ID != doiTuongBO.TinhDangKyId)
            {
                isUpdateDoiTuong = true;
                TinhBusiness tinhBusiness = new TinhBusiness(context);
                // The registration province ID is nullable. A null side is logged as string.Empty
                // rather than being looked up.
                string oldValue = (docObject.TINH_DANG_KY_ID != null) ? tinhBusiness.GetTenTinhByTinhID((int)docObject.TINH_DANG_KY_ID) : string.Empty;
                string newValue = (doiTuongBO.TinhDangKyId != null) ? tinhBusiness.GetTenTinhByTinhID(doiTuongBO.TinhDangKyId.Value) : string.Empty;
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TINH_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tỉnh/Thành phố (Đăng ký tiêm)",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            // Assigned after the audit so that the audit's OLD_VALUE lookup still sees the stored
            // ID.
            docObject.TINH_DANG_KY_ID = doiTuongBO.TinhDangKyId;

            if (docObject.HUYEN_DANG_KY_ID != doiTuongBO.HuyenDangKyId)
            {
                isUpdateDoiTuong = true;
                HuyenBusiness huyenBusiness = new HuyenBusiness(context);
                // Same handling as the registration province, for the district level.
                string oldValue = (docObject.HUYEN_DANG_KY_ID != null) ? huyenBusiness.GetTenHuyenByHuyenID((int)docObject.HUYEN_DANG_KY_ID) : string.Empty;
                string newValue = (doiTuongBO.HuyenDangKyId != null) ? huyenBusiness.GetTenHuyenByHuyenID(doiTuongBO.HuyenDangKyId.Value) : string.Empty;
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "HUYEN_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Quận/Huyện (Đăng ký tiêm)",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.HUYEN_DANG_KY_ID = doiTuongBO.HuyenDangKyId;

            if (docObject.XA_DANG_KY_ID != doiTuongBO.XaDangKyId)
            {
                isUpdateDoiTuong = true;
                XaBusiness xaBusiness = new XaBusiness(context);
                // Same handling as the registration province, for the commune level.
                string oldValue = (docObject.XA_DANG_KY_ID != null) ? xaBusiness.GetTenXaByXaID((int)docObject.XA_DANG_KY_ID) : string.Empty;
                string newValue = (doiTuongBO.XaDangKyId != null) ? xaBusiness.GetTenXaByXaID(doiTuongBO.XaDangKyId.Value) : string.Empty;
                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "XA_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Xã/Phường (Đăng ký tiêm)",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.XA_DANG_KY_ID = doiTuongBO.XaDangKyId;

            if (docObject.THON_AP_DANG_KY_ID != doiTuongBO.ThonApDangKyId)
            {
                isUpdateDoiTuong = true;

                ThonApBusiness thonapBusiness = new ThonApBusiness(context);
                // Hamlet IDs are unwrapped with .Value only when non-null. This is the last
                // audited field before the entity is saved.
                string oldValue = (docObject.THON_AP_DANG_KY_ID != null) ? thonapBusiness.GetTenThonByThonID(docObject.THON_AP_DANG_KY_ID.Value) : string.Empty;
                string newValue = (doiTuongBO.ThonApDangKyId != null) ? thonapBusiness.GetTenThonByThonID(doiTuongBO.ThonApDangKyId.Value) : string.Empty;

                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                var auditLog = new DATA_AUDIT
                {
                    ROW_ID = docObject.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "THON_AP_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Thôn/Ấp (Đăng ký tiêm)",
                    CHANGED_DATE = dateTime,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                await mongo.Collection.InsertOneAsync(auditLog);
            }
            docObject.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;

            // END: Lưu lịch sử
            docObject.IS_ACTIVE = 0;
            // NGAY_SUA and NGUOI_SUA are stamped on every call, even when no field differed and no
            // audit entry was written.
            docObject.NGAY_SUA = DateTime.Now;
            docObject.NGUOI_SUA = userInfo.UserID;
            repository.Update(docObject);
            // A single Save persists every assignment above. The pregnancy-history work below runs
            // only after this succeeds.
            repository.Save();

            // Lịch sử mang thai/sinh hoat dong
            if (doiTuongBO.LanMangThai != null && doiTuongBO.NgayMangThai != null && doiTuongBO.LanMangThai.Length > 0 && doiTuongBO.NgayMangThai.Length > 0)
            {
                // Chinh sua lich su qua trinh mang thai dua theo mang lan mang thai
                LichSuMangThaiRepository lsmtRepo = new LichSuMangThaiRepository(this.context);
                // LanMangThai, NgayMangThai, TrangThai and NgaySinhEmBe are treated as parallel
                // arrays indexed by lan. The last three must have at least as many entries as
                // LanMangThai, or indexing throws partway through, after earlier rows are already
                // saved.
                for (int lan = 0; lan < doiTuongBO.LanMangThai.Length; lan++)
                {
                    // Each element is turned into a short through its text form. For LanMangThai =
                    // [1, 2], the first pass looks for pregnancy number 1 and the second for
                    // number 2.
                    short lanMangThai = short.Parse(doiTuongBO.LanMangThai[lan].ToString());
                    // Matches a live row, where IS_ACTIVE is 0, by pregnancy number and subject.
                    // If one exists it is updated in place; otherwise a new row is inserted. Two
                    // live rows with the same number would leave the second untouched because
                    // FirstOrDefault takes one.
                    LICH_SU_MANG_THAI getLichSuMangThai = this.context.LICH_SU_MANG_THAI.Where(l => l.IS_ACTIVE == (short)0 && l.LAN_MANG_THAI == lanMangThai && l.DOI_TUONG_ID == doiTuongBO.DoiTuongId).FirstOrDefault();
                    if (getLichSuMangThai != null)
                    {
                        getLichSuMangThai.DOI_TUONG_ID = docObject.DOI_TUONG_2_ID;
                        getLichSuMangThai.LAN_MANG_THAI = short.Parse(doiTuongBO.LanMangThai[lan].ToString());
                        getLichSuMangThai.NGAY_MANG_THAI = DateTime.ParseExact(doiTuongBO.NgayMangThai[lan], "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        getLichSuMangThai.IS_ACTIVE = 0;
                        getLichSuMangThai.TRANG_THAI = short.Parse(doiTuongBO.TrangThai[lan].ToString());
                        getLichSuMangThai.NGAY_SUA = DateTime.Now;
                        getLichSuMangThai.NGUOI_SUA = decimal.Parse(userInfo.UserID.ToString());
                        if (!string.IsNullOrEmpty(doiTuongBO.NgaySinhEmBe[lan]))
                        {
                            getLichSuMangThai.NGAY_SINH_EM_BE = DateTime.ParseExact(doiTuongBO.NgaySinhEmBe[lan], "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            // On update, an empty baby birth date clears the stored value. The
                            // insert branch simply leaves the property unset.
                            getLichSuMangThai.NGAY_SINH_EM_BE = null;
                        }
                        lsmtRepo.Update(getLichSuMangThai);
                        // Each updated or inserted row is saved immediately inside the loop, so a
                        // failure on a later index leaves earlier rows committed.
                        lsmtRepo.Save();
                    }
                    else
                    {
                        getLichSuMangThai = new LICH_SU_MANG_THAI();
                        getLichSuMangThai.DOI_TUONG_ID = docObject.DOI_TUONG_2_ID;
                        getLichSuMangThai.LAN_MANG_THAI = short.Parse(doiTuongBO.LanMangThai[lan].ToString());
                        getLichSuMangThai.NGAY_MANG_THAI = DateTime.ParseExact(doiTuongBO.NgayMangThai[lan], "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        getLichSuMangThai.IS_ACTIVE = 0;
                        getLichSuMangThai.TRANG_THAI = short.Parse(doiTuongBO.TrangThai[lan].ToString());
                        getLichSuMangThai.NGAY_TAO = DateTime.Now;
                        getLichSuMangThai.NGUOI_TAO = decimal.Parse(userInfo.UserID.ToString());
                        if (!string.IsNullOrEmpty(doiTuongBO.NgaySinhEmBe[lan]))
                        {
                            getLichSuMangThai.NGAY_SINH_EM_BE = DateTime.ParseExact(doiTuongBO.NgaySinhEmBe[lan], "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        }
                        lsmtRepo.Insert(getLichSuMangThai);
                        lsmtRepo.Save();
                    }
                }
                // Selects this subject's rows whose pregnancy number is absent from the submitted
                // array, live or not. Example: stored numbers 1, 2, 3 with LanMangThai = [1, 2]
                // selects row 3.
                List<LICH_SU_MANG_THAI> historyMangThai = this.context.LICH_SU_MANG_THAI.Where(l => !doiTuongBO.LanMangThai.Contains((int)l.LAN_MANG_THAI) && l.DOI_TUONG_ID == doiTuongBO.DoiTuongId).ToList();

                if (historyMangThai != null && historyMangThai.Count > 0)
                {
                    foreach (var hisMT in historyMangThai)
                    {
                        hisMT.NGAY_SUA = DateTime.Now;
                        hisMT.NGUOI_SUA = decimal.Parse(userInfo.UserID.ToString());
                        // Retired rows are marked with IS_ACTIVE = 1, the opposite of the 0 that
                        // the lookup above treats as live. Already-retired rows are re-stamped
                        // with a new NGAY_SUA each call.
                        hisMT.IS_ACTIVE = 1;
                        lsmtRepo.Update(hisMT);
                    }
                    // A single Save covers all retirements, unlike the per-row saves in the loop
                    // above.
                    lsmtRepo.Save();
                }
            }

            // Search-index sync runs after the database work is saved. The subject document is
            // resynced first, then its vaccination history. Any exception is logged and swallowed,
            // so the edit stands even if the index is left stale.
            try
            {
                ElasticsearchBusiness elasticsearch = new ElasticsearchBusiness();
                // ConfigureAwait(false) lets the continuation run off the captured context, so
                // nothing after this point should rely on the request context.
                await elasticsearch.DongBoTheoDoiTuong(docObject.DOI_TUONG_2_ID).ConfigureAwait(false);
                await elasticsearch.DongBoLichSuTiemTheoDoiTuong(docObject.DOI_TUONG_2_ID, 0).ConfigureAwait(false);
                elasticsearch = null;
            }
            catch (Exception exx)
            {
                log.Error(exx.Message, exx);
            }
        }
    }
}
