/*
 * Applies an edited copy of a subject's data to the stored DOI_TUONG_2_COVID row one field at a
 * time. For each field whose value changes, it writes a DATA_AUDIT document to MongoDB and then
 * overwrites the field. Helper classes (DanTocBusiness, TinhBusiness, HuyenBusiness, XaBusiness,
 * ThonApBusiness) turn changed IDs into names, so many audit entries hold readable text instead of
 * numbers. After the personal and home-address fields, it may raise notifications through
 * ThongBaoBusiness and reassigns the owning facility from the registration location via
 * CosotiemchungBusiness. It then audits and copies the registration-location IDs, saves the row
 * through the repository and pushes it to Elasticsearch, where failures are only logged.
 */
using Business.Business.Elasticsearch;
using Business.CommonBusiness;
using Business.CommonHelper;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;
using Model.TCMR;
using MongoDB.Driver;
using Newtonsoft.Json;
using Nest;
using System;
using System.Data.Entity;
using System.Globalization;
using System.Runtime.Remoting.Contexts;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Takes the edited values, the ID of the acting user's facility and the acting user. The
        /// order of steps matters: the info-change notice and the location-change notice both read
        /// the registration IDs before they are overwritten near the end. Audits are awaited one at
        /// a time, so an edit that changes N fields makes N sequential MongoDB inserts before
        /// anything is saved.
        /// </summary>
        public async Task CapNhatThongTinDoiTuongKhac(DoiTuongBO doiTuongBO, int cosoId, UserInfoBO userInfo)
        {
            // Set by every audited change, but read only at the notification check that follows
            // the personal and home-address fields, so the registration-location changes made
            // later cannot influence it.
            bool isDirty = false;
            // One timestamp shared by every audit document of this call, so all entries from a
            // single edit carry the same CHANGED_DATE and can be grouped together.
            DateTime ChangeDate = DateTime.Now;
            // Shared by the lookup of the caller's facility and the later search for a facility
            // matching the new registration location.
            CosotiemchungBusiness cosoBusiness = new CosotiemchungBusiness(context);
            COSOTIEMCHUNG cosotiemchungmoi;
            // .Value throws InvalidOperationException when the business object carries no ID; this
            // method only edits an existing row.
            decimal doiTuongId = doiTuongBO.DoiTuongId.Value;
            // The loaded entity is changed in place by every step below and is written back only
            // at the end.
            var doiTuong = this.GetDoiTuongByID(doiTuongId);
            // Compares against the trimmed input, so a name that differs only by surrounding
            // spaces is not audited. TenDoiTuong must be non-null or Trim throws. The audit's
            // NEW_VALUE keeps the untrimmed text.
            if (doiTuong.HO_TEN != doiTuongBO.TenDoiTuong.Trim())
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.HO_TEN),
                    CHANGED_COLUMN_DISPLAY_NAME = "Họ và tên",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.HO_TEN,
                    NEW_VALUE = doiTuongBO.TenDoiTuong
                };
                // Each audited field creates its own repository and awaits its insert before the
                // method moves on to the next field.
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            // Assigned whether or not it changed; every block below follows the same
            // audit-then-assign pattern.
            doiTuong.HO_TEN = doiTuongBO.TenDoiTuong.Trim();
            // Search copy of the name: lower-cased, trimmed and passed through ConvertToUnSign, so
            // it holds an unaccented form of the input.
            doiTuong.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.ToLower().Trim());
            // Dates are compared as dd/MM/yyyy text, so only the day counts; for example, a stored
            // 05/03/1990 14:00 equals the input "05/03/1990". The stored date must have a value or
            // .Value throws.
            if (doiTuong.NGAY_SINH.Value.ToString("dd/MM/yyyy").Equals(doiTuongBO.NgaySinh, StringComparison.CurrentCulture) == false)
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2_COVID.NGAY_SINH),
                    CHANGED_COLUMN_DISPLAY_NAME = "Ngày sinh",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.NGAY_SINH.Value.ToString("dd/MM/yyyy"),
                    NEW_VALUE = doiTuongBO.NgaySinh,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            // An empty birth date leaves the stored date as it is. Any other text must match
            // dd/MM/yyyy exactly or ParseExact throws FormatException, which ends the call after
            // the earlier audits were already inserted.
            if (string.IsNullOrEmpty(doiTuongBO.NgaySinh) == false)
            {
                doiTuong.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            }

            // Audited as on/off labels rather than raw numbers.
            if (doiTuong.NGUNG_THEO_DOI != doiTuongBO.NgungTheoDoi)
            {
                isDirty = true;
                // 0 reads as "Tắt"; any other value, for example 1, reads as "Bật".
                string oldValue = doiTuong.NGUNG_THEO_DOI == 0 ? "Tắt" : "Bật";
                string newValue = doiTuongBO.NgungTheoDoi == 0 ? "Tắt" : "Bật";
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.NGUNG_THEO_DOI),
                    CHANGED_COLUMN_DISPLAY_NAME = "Ngừng theo dõi",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            // The raw number is stored, while the audit above holds only the label.
            doiTuong.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;
            // Null-aware test used for the optional text fields: a change is counted when either
            // side is non-null and differs from the other. Both null means no change, while null
            // versus "" is a change. For example, old "0901" with new null is logged with a null
            // NEW_VALUE.
            if ((doiTuong.SO_DIEN_THOAI != null && doiTuong.SO_DIEN_THOAI.Equals(doiTuongBO.DienThoai) == false) ||
                    (doiTuongBO.DienThoai != null && doiTuongBO.DienThoai.Equals(doiTuong.SO_DIEN_THOAI) == false))
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.SO_DIEN_THOAI),
                    CHANGED_COLUMN_DISPLAY_NAME = "Số điện thoại",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.SO_DIEN_THOAI,
                    NEW_VALUE = doiTuongBO.DienThoai,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            // A null input clears the stored phone number; the change was already audited above.
            doiTuong.SO_DIEN_THOAI = doiTuongBO.DienThoai;

            // Same two-sided null-aware test, applied to the identity number.
            if ((doiTuong.MA_DINH_DANH != null && doiTuong.MA_DINH_DANH.Equals(doiTuongBO.CMT) == false) ||
                    (doiTuongBO.CMT != null && doiTuongBO.CMT.Equals(doiTuong.MA_DINH_DANH) == false))
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT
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
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.MA_DINH_DANH = doiTuongBO.CMT;

            // Same two-sided test as the phone number. This audit and the next several are
            // recorded under the DOI_TUONG_2_COVID table label.
            if ((doiTuong.THE_BHYT != null && doiTuong.THE_BHYT.Equals(doiTuongBO.TheBHYT) == false) ||
                    (doiTuongBO.TheBHYT != null && doiTuongBO.TheBHYT.Equals(doiTuong.THE_BHYT) == false))
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.THE_BHYT),
                    CHANGED_COLUMN_DISPLAY_NAME = "THE BHYT",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.THE_BHYT,
                    NEW_VALUE = doiTuongBO.TheBHYT,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.THE_BHYT = doiTuongBO.TheBHYT;

            // String.Equals here is ordinal and case-sensitive, so "GV" and "gv" count as
            // different occupations.
            if ((doiTuong.NGHE_NGHIEP != null && doiTuong.NGHE_NGHIEP.Equals(doiTuongBO.NgheNghiep) == false) ||
                    (doiTuongBO.NgheNghiep != null && doiTuongBO.NgheNghiep.Equals(doiTuong.NGHE_NGHIEP) == false))
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.NGHE_NGHIEP),
                    CHANGED_COLUMN_DISPLAY_NAME = "Nghề nghiệp",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.NGHE_NGHIEP,
                    NEW_VALUE = doiTuongBO.NgheNghiep,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.NGHE_NGHIEP = doiTuongBO.NgheNghiep;

            // Workplace, using the same null-aware test.
            if ((doiTuong.NOI_CONG_TAC != null && doiTuong.NOI_CONG_TAC.Equals(doiTuongBO.NoiCongTac) == false) ||
                    (doiTuongBO.NoiCongTac != null && doiTuongBO.NoiCongTac.Equals(doiTuong.NOI_CONG_TAC) == false))
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.NOI_CONG_TAC),
                    CHANGED_COLUMN_DISPLAY_NAME = "Nơi công tác",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.NOI_CONG_TAC,
                    NEW_VALUE = doiTuongBO.NoiCongTac,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.NOI_CONG_TAC = doiTuongBO.NoiCongTac;
            // Compared with != and logged as the raw values turned into text by ToString, not as
            // looked-up names.
            if (doiTuong.NOI_QUAN_LY != doiTuongBO.NoiQuanLyId)
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.NOI_QUAN_LY),
                    CHANGED_COLUMN_DISPLAY_NAME = "Nơi quản lý",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.NOI_QUAN_LY.ToString(),
                    NEW_VALUE = doiTuongBO.NoiQuanLyId.ToString(),
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);

            }
            doiTuong.NOI_QUAN_LY = doiTuongBO.NoiQuanLyId;
            // Same raw-value audit as the managing place.
            if (doiTuong.DT_T_COVID != doiTuongBO.DtTCovid)
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.DT_T_COVID),
                    CHANGED_COLUMN_DISPLAY_NAME = "DT_T_COVID",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.DT_T_COVID.ToString(),
                    NEW_VALUE = doiTuongBO.DtTCovid.ToString(),
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.DT_T_COVID = doiTuongBO.DtTCovid;

            // Email, using the same null-aware test; a difference only in letter case is also
            // counted as a change.
            if ((doiTuong.EMAIL != null && doiTuong.EMAIL.Equals(doiTuongBO.Email) == false) ||
                    (doiTuongBO.Email != null && doiTuongBO.Email.Equals(doiTuong.EMAIL) == false))
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.EMAIL),
                    CHANGED_COLUMN_DISPLAY_NAME = "Email",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.EMAIL,
                    NEW_VALUE = doiTuongBO.Email,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.EMAIL = doiTuongBO.Email;
            // Country is audited as raw IDs in text form, not as names.
            if (doiTuong.QUOC_GIA_ID != doiTuongBO.QuocGiaId)
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "QUOC_GIA",
                    CHANGED_COLUMN_DISPLAY_NAME = "Quốc Gia",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.QUOC_GIA_ID.ToString(),
                    NEW_VALUE = doiTuongBO.QuocGiaId.ToString(),
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.QUOC_GIA_ID = doiTuongBO.QuocGiaId;

            // Ethnicity changes are logged by name: each non-null ID is cast to short and looked
            // up through GetDanTocById. A null side is logged as an empty string.
            if (doiTuong.DAN_TOC_ID != doiTuongBO.DanTocId)
            {
                isDirty = true;
                DanTocBusiness danTocBusiness = new DanTocBusiness(context);
                string oldValue = doiTuong.DAN_TOC_ID != null ? danTocBusiness.GetDanTocById((short)doiTuong.DAN_TOC_ID).TEN_DAN_TOC : string.Empty;
                string newValue = doiTuongBO.DanTocId != null ? danTocBusiness.GetDanTocById((short)doiTuongBO.DanTocId).TEN_DAN_TOC : string.Empty;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DAN_TOC",
                    CHANGED_COLUMN_DISPLAY_NAME = "Dân tộc",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.DAN_TOC_ID = doiTuongBO.DanTocId;

            // A home province change is logged with the names returned by GetTenTinhByTinhID for
            // both the old and the new ID, each passed as it is.
            if (doiTuong.TINH_ID != doiTuongBO.TinhId)
            {
                isDirty = true;
                TinhBusiness tinhBusiness = new TinhBusiness(context);
                var oldValue = tinhBusiness.GetTenTinhByTinhID(doiTuong.TINH_ID);
                var newValue = tinhBusiness.GetTenTinhByTinhID(doiTuongBO.TinhId);
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.TINH_ID),
                    CHANGED_COLUMN_DISPLAY_NAME = "Tỉnh/Thành phố (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.TINH_ID = doiTuongBO.TinhId;
            // Same name-based audit for the home district.
            if (doiTuong.HUYEN_ID != doiTuongBO.HuyenId)
            {
                isDirty = true;
                HuyenBusiness huyenBusiness = new HuyenBusiness(context);
                var oldValue = huyenBusiness.GetTenHuyenByHuyenID(doiTuong.HUYEN_ID);
                var newValue = huyenBusiness.GetTenHuyenByHuyenID(doiTuongBO.HuyenId);
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.HUYEN_ID),
                    CHANGED_COLUMN_DISPLAY_NAME = "Quận/Huyện (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.HUYEN_ID = doiTuongBO.HuyenId;

            // Same name-based audit for the home commune.
            if (doiTuong.XA_ID != doiTuongBO.XaId)
            {
                isDirty = true;
                XaBusiness xaBusiness = new XaBusiness(context);
                var oldValue = xaBusiness.GetTenXaByXaID(doiTuong.XA_ID);
                var newValue = xaBusiness.GetTenXaByXaID(doiTuongBO.XaId);
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.XA_ID),
                    CHANGED_COLUMN_DISPLAY_NAME = "Xã/Phường (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.XA_ID = doiTuongBO.XaId;

            // For the hamlet, a null ID is logged as an empty string; only non-null IDs are
            // unwrapped with Value and looked up.
            if (doiTuong.THON_AP_ID != doiTuongBO.ThonApId)
            {
                isDirty = true;
                ThonApBusiness thonApBusiness = new ThonApBusiness(context);
                var oldValue = doiTuong.THON_AP_ID != null ? thonApBusiness.GetTenThonByThonID(doiTuong.THON_AP_ID.Value) : string.Empty;
                var newValue = doiTuongBO.ThonApId != null ? thonApBusiness.GetTenThonByThonID(doiTuongBO.ThonApId.Value) : string.Empty;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.THON_AP_ID),
                    CHANGED_COLUMN_DISPLAY_NAME = "Thôn/Ấp (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);

            }
            doiTuong.THON_AP_ID = doiTuongBO.ThonApId;
            // The stored-side check uses culture-sensitive comparison, while the input-side check
            // uses ordinal Equals; a difference seen by either check counts as a change.
            if ((doiTuong.DIA_CHI != null && doiTuong.DIA_CHI.Equals(doiTuongBO.DiaChiChiTiet, StringComparison.CurrentCulture) == false) ||
                    (doiTuongBO.DiaChiChiTiet != null && doiTuongBO.DiaChiChiTiet.Equals(doiTuong.DIA_CHI) == false))
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.DIA_CHI),
                    CHANGED_COLUMN_DISPLAY_NAME = "Địa chỉ chi tiết (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.DIA_CHI,
                    NEW_VALUE = doiTuongBO.DiaChiChiTiet,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.DIA_CHI = doiTuongBO.DiaChiChiTiet;
            // Same mixed comparison, applied to the registration address text.
            if ((doiTuong.DIA_CHI_DANG_KY != null && doiTuong.DIA_CHI_DANG_KY.Equals(doiTuongBO.DiaChiDangKyChiTiet, StringComparison.CurrentCulture) == false)
                || (doiTuongBO.DiaChiDangKyChiTiet != null && doiTuongBO.DiaChiDangKyChiTiet.Equals(doiTuong.DIA_CHI_DANG_KY) == false))
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.DIA_CHI_DANG_KY),
                    CHANGED_COLUMN_DISPLAY_NAME = "Địa chỉ chi tiết (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.DIA_CHI_DANG_KY,
                    NEW_VALUE = doiTuongBO.DiaChiDangKyChiTiet,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;
            // Audited as labels: 0 is "Nam", 1 is "Nữ" and anything else is "Không xác định". For
            // example, a change from 1 to 2 logs "Nữ" to "Không xác định".
            if (doiTuong.GIOI_TINH != doiTuongBO.GioiTinh)
            {
                isDirty = true;
                string oldValue = doiTuong.GIOI_TINH == 0 ? "Nam"
                : doiTuong.GIOI_TINH == 1 ? "Nữ" : "Không xác định";
                string newValue = doiTuongBO.GioiTinh == 0 ? "Nam" : doiTuongBO.GioiTinh == 1 ? "Nữ" : "Không xác định";
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.GIOI_TINH),
                    CHANGED_COLUMN_DISPLAY_NAME = "Giới tính",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            // Cast to short for the entity column.
            doiTuong.GIOI_TINH = (short)doiTuongBO.GioiTinh;
            // String != is null-safe value equality, so unlike the other text fields this check
            // needs no explicit null tests. Null versus "" still counts as a change.
            if ((doiTuong.GHI_CHU != doiTuongBO.GhiChu))
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.GHI_CHU),
                    CHANGED_COLUMN_DISPLAY_NAME = "Ghi chú",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.GHI_CHU,
                    NEW_VALUE = doiTuongBO.GhiChu
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.GHI_CHU = doiTuongBO.GhiChu;
            // The acting user's facility, looked up by the cosoId parameter; its location and name
            // are used by the notifications below.
            COSOTIEMCHUNG coso = cosoBusiness.GetCoSoByCoSoID(cosoId);
            ThongBaoBusiness thongBaoBusiness = new ThongBaoBusiness(context);

            // Only when a field above changed: if the acting facility's province, district and
            // commune do not all equal the subject's registration location, a
            // change-of-information notice is created. The registration IDs are still the stored
            // ones at this point, because they are overwritten only further down.
            if (isDirty == true)
            {
                if (!(((coso.TINH_ID == doiTuong.TINH_DANG_KY_ID)
                    && (coso.HUYEN_ID == doiTuong.HUYEN_DANG_KY_ID)
                    && (coso.XA_ID == doiTuong.XA_DANG_KY_ID))))
                {
                    // Passes the subject's current facility, before it may be reassigned below.
                    thongBaoBusiness.TaoThongBaoThayDoiThongTinDoiTuong(userInfo.UserID, cosoId, (int)doiTuong.CO_SO_ID, coso.TENCOSO, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
                }
            }

            // Searches for a facility at the incoming registration location; the constant
            // arguments are passed as they stand.
            cosotiemchungmoi = cosoBusiness.GetCoSoByParams(
                     doiTuongBO.TinhDangKyId,
                     doiTuongBO.HuyenDangKyId,
                     doiTuongBO.XaDangKyId,
                     4, null, 0);
            // When no facility matches, the subject keeps its current CO_SO_ID.
            if (cosotiemchungmoi != null)
            {
                doiTuong.CO_SO_ID = cosotiemchungmoi.COSO_ID;
            }
            // Runs before the registration IDs are overwritten, so it compares stored values with
            // incoming ones; a difference in any of the three triggers the location-change notice.
            if (!((doiTuong.TINH_DANG_KY_ID == doiTuongBO.TinhDangKyId)
                && (doiTuong.HUYEN_DANG_KY_ID == doiTuongBO.HuyenDangKyId)
                && (doiTuong.XA_DANG_KY_ID == doiTuongBO.XaDangKyId)))
            {
                thongBaoBusiness = new ThongBaoBusiness(context);
                // Unlike the earlier notice, CO_SO_ID here may already be the newly matched
                // facility.
                thongBaoBusiness.TaoThongBaoThayDoiDiaDiemTiem(userInfo.UserID, cosoId, (int)doiTuong.CO_SO_ID, coso.TENCOSO, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
            }

            // The old registration IDs are cast or unwrapped with int and .Value. A null ID on
            // either side is logged as an empty string instead of being looked up.
            if (doiTuong.TINH_DANG_KY_ID != doiTuongBO.TinhDangKyId)
            {
                isDirty = true;
                TinhBusiness tinhBusiness = new TinhBusiness(context);
                var oldValue = doiTuong.TINH_DANG_KY_ID != null ? tinhBusiness.GetTenTinhByTinhID((int)doiTuong.TINH_DANG_KY_ID) : string.Empty;
                var newValue = doiTuongBO.TinhDangKyId != null ? tinhBusiness.GetTenTinhByTinhID(doiTuongBO.TinhDangKyId.Value) : string.Empty;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.TINH_DANG_KY_ID),
                    CHANGED_COLUMN_DISPLAY_NAME = "Tỉnh/Thành phố (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            // Assigned after auditing, in the same way as the home-address fields.
            doiTuong.TINH_DANG_KY_ID = doiTuongBO.TinhDangKyId;
            if (doiTuong.HUYEN_DANG_KY_ID != doiTuongBO.HuyenDangKyId)
            {
                isDirty = true;
                HuyenBusiness huyenBusiness = new HuyenBusiness(context);
                var oldValue = doiTuong.HUYEN_DANG_KY_ID != null ? huyenBusiness.GetTenHuyenByHuyenID((int)doiTuong.HUYEN_DANG_KY_ID) : string.Empty;
                var newValue = doiTuongBO.HuyenDangKyId != null ? huyenBusiness.GetTenHuyenByHuyenID(doiTuongBO.HuyenDangKyId.Value) : string.Empty;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.HUYEN_DANG_KY_ID),
                    CHANGED_COLUMN_DISPLAY_NAME = "Quận/Huyện (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.HUYEN_DANG_KY_ID = doiTuongBO.HuyenDangKyId;
            if (doiTuong.XA_DANG_KY_ID != doiTuongBO.XaDangKyId)
            {
                isDirty = true;
                XaBusiness xaBusiness = new XaBusiness(context);
                var oldValue = doiTuong.XA_DANG_KY_ID != null ? xaBusiness.GetTenXaByXaID((int)doiTuong.XA_DANG_KY_ID) : string.Empty;
                var newValue = doiTuongBO.XaDangKyId != null ? xaBusiness.GetTenXaByXaID(doiTuongBO.XaDangKyId.Value) : string.Empty;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.XA_DANG_KY_ID),
                    CHANGED_COLUMN_DISPLAY_NAME = "Xã/Phường (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.XA_DANG_KY_ID = doiTuongBO.XaDangKyId;
            // The registration hamlet follows the home hamlet: a null ID is logged as an empty
            // string and only non-null IDs are looked up.
            if (doiTuong.THON_AP_DANG_KY_ID != doiTuongBO.ThonApDangKyId)
            {
                isDirty = true;
                ThonApBusiness thonApBusiness = new ThonApBusiness(context);
                var oldValue = doiTuong.THON_AP_DANG_KY_ID != null ? thonApBusiness.GetTenThonByThonID(doiTuong.THON_AP_DANG_KY_ID.Value) : string.Empty;
                var newValue = doiTuongBO.ThonApDangKyId != null ? thonApBusiness.GetTenThonByThonID(doiTuongBO.ThonApDangKyId.Value) : string.Empty;
                DATA_AUDIT dataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = nameof(DOI_TUONG_2.THON_AP_DANG_KY_ID),
                    CHANGED_COLUMN_DISPLAY_NAME = "Thôn/Ấp (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue,
                };
                MongoDbRepository<DATA_AUDIT> audit = new MongoDbRepository<DATA_AUDIT>();
                await audit.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;
            doiTuong.IS_ACTIVE = 0; //1 la da dong bo, 0 or null là chưa đồng bộ
            // The edit time is taken fresh here, so it can differ slightly from the CHANGED_DATE
            // on the audits.
            doiTuong.NGAY_SUA = DateTime.Now;
            doiTuong.NGUOI_SUA = userInfo.UserID;
            // Update and Save run synchronously. Audit documents already written to MongoDB remain
            // there whether or not this save succeeds.
            repository.Update(doiTuong);
            repository.Save();

            //tam thoi cap nhat dodiTuong vao ES truc tiep sau khi update vao DB
            try
            {
                // Runs only after the save and is given the row's DOI_TUONG_2_ID.
                ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                elasticsearchBusiness.CovidDongBoTheoDoiTuong(doiTuong.DOI_TUONG_2_ID);
            }
            catch (Exception ex)
            {
                // Indexing errors are logged and swallowed, so the saved database change stands
                // and the caller sees success.
                log.Error(ex);
            }
        }
    }
}
