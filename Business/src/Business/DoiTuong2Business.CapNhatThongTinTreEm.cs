/*
 * Applies one edit of a child's record, held in a DoiTuongBO, to the stored DOI_TUONG_2 row and
 * records each change. Fields are handled one after another. Each is compared with its stored
 * value, a DATA_AUDIT document is inserted into MongoDB when they differ, and only then is the
 * stored field overwritten, so every old value must be read before its assignment. The shared
 * ChangeDate and the isDirty and isUpdateSms flags carry results from the field steps to the later
 * steps. After the personal, household and parent fields come the site notifications, the
 * reassignment of CO_SO_ID from the registration area, the registration-area audits, the SQL save,
 * the message-schedule rebuild and the search-index sync, in that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Model;
using DAL;
using Business.CommonBusiness;
using Model.TCMR;
using Business.CommonHelper;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;
using MongoDB.Driver;
using Business.Business.DichVuTinNhan;
using System.Data.SqlClient;
using Z.EntityFramework.Plus;
using System.Threading.Tasks;
using Business.Business.Elasticsearch;

namespace Business.Business
{
    /// <summary>
    /// Business logic for DOI_TUONG_2 records, on top of the generic repository from
    /// GenericBussiness.
    /// </summary>
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Applies an edit from doiTuongBO to the stored DOI_TUONG_2 row. Each field is compared
        /// with its stored value first, and any difference is written to the audit collection
        /// before the field is overwritten. Afterwards the method notifies sites, reassigns
        /// CO_SO_ID from the registration area, saves, rebuilds message schedules and re-indexes.
        /// Audit documents go to MongoDB one by one as changes are found, separately from the SQL
        /// save near the end, so they are not part of one transaction with it.
        /// </summary>
        public async Task CapNhatThongTinTreEm(DoiTuongBO doiTuongBO, int cosoId, UserInfoBO userInfo)
        {
            // Set by any field step that finds a difference. It is read only once, at the
            // notification check that follows the guardian and note fields.
            bool isDirty = false;
            // Read once, after the SQL save, to decide whether the message schedules of the
            // child's registered services are regenerated.
            bool isUpdateSms = false;
            // Every audit entry from this one edit gets this same timestamp, so the entries can be
            // grouped as a single change.
            var ChangeDate = DateTime.Now;
            // Shares this.context with the other business objects created below. It first loads
            // the editing site and later finds the site that serves the requested registration
            // area.
            var cosoBusiness = new CosotiemchungBusiness(this.context);

            // Assigned only after all personal fields are processed. It comes from cosoId, not
            // from the child's own CO_SO_ID.
            COSOTIEMCHUNG coso;
            ThongBaoBusiness thongBaoBusiness;

            // Holds the site found for the new registration area, or null when none matches.
            COSOTIEMCHUNG coSoByParams;
            // Both move notices cast this to int. When the registration area changes, the stored
            // CO_SO_ID must therefore hold a value, or the cast throws.
            decimal? coSoMoi;
            // The cast requires DoiTuongId to be non-null. Every later step dereferences doiTuong,
            // so the record must exist.
            DOI_TUONG_2 doiTuong = this.GetDoiTuongByID((decimal)doiTuongBO.DoiTuongId);
            // The stored name is always trimmed when saved, so it is compared with the trimmed
            // input. A change in surrounding whitespace alone writes no audit entry. The audit
            // NEW_VALUE keeps the untrimmed input.
            if (doiTuong.HO_TEN != doiTuongBO.TenDoiTuong.Trim())
            {
                isDirty = true;
                // Every audit entry in this method has this shape: the row's ID, the editing
                // site's name and the username from userInfo, the table name, the shared
                // ChangeDate, the column with a display label, and the old and new values as text.
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "HO_TEN",
                    CHANGED_COLUMN_DISPLAY_NAME = "Họ và tên",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.HO_TEN,
                    NEW_VALUE = doiTuongBO.TenDoiTuong
                };
                // A new repository is created for each audit insert. The insert is awaited before
                // the method goes on to the next field.
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                // If an insert throws, the method ends here. Entries already inserted for earlier
                // fields stay in MongoDB, and the row itself is never saved.
                await repo.Collection.InsertOneAsync(dataAudit);

                // Only a change of name or birth date sets isUpdateSms, which rebuilds the message
                // schedules after the save. Other field changes do not.
                isUpdateSms = true;
            }

            // TenDoiTuong must not be null, or the Trim in the comparison above throws first. For
            // example, an input of " An " is saved as "An".
            doiTuong.HO_TEN = doiTuongBO.TenDoiTuong.Trim();
            // HO_TEN_EN is the lower-cased, accent-stripped form of the name, kept in step with
            // HO_TEN on every save.
            doiTuong.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.ToLower().Trim());


            // The comparison uses the day-month-year text, so the time part of NGAY_SINH is
            // ignored. For example, 5 March 2020 becomes "05/03/2020". .Value requires a stored
            // birth date; a null one throws here.
            if (doiTuong.NGAY_SINH.Value.ToString("dd/MM/yyyy").Equals(doiTuongBO.NgaySinh, StringComparison.CurrentCulture) == false)
            {
                // An empty NgaySinh also counts as different here. It is audited with an empty
                // NEW_VALUE, even though the parse step below then keeps the stored date.
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NGAY_SINH",
                    CHANGED_COLUMN_DISPLAY_NAME = "Ngày sinh",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.NGAY_SINH.Value.ToString("dd/MM/yyyy"),
                    NEW_VALUE = doiTuongBO.NgaySinh
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                // This insert comes before the parse below. A NgaySinh that later fails ParseExact
                // therefore still leaves this audit entry behind, although the new date is never
                // saved.
                await repo.Collection.InsertOneAsync(dataAudit);

                isUpdateSms = true;
            }
            // A null or empty NgaySinh leaves the stored date as it is. Any text not in dd/MM/yyyy
            // form makes ParseExact throw.
            if (!string.IsNullOrEmpty(doiTuongBO.NgaySinh))
            {
                // The "/" in the format stands for the current culture's date separator, both here
                // and in the ToString used for the comparison. Both sides therefore follow
                // CultureInfo.CurrentCulture.
                doiTuong.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "dd/MM/yyyy", CultureInfo.CurrentCulture);

            }
            // There are three cases for NgayBvuvss. Null keeps the stored date, an empty string
            // clears it, and a dd/MM/yyyy string replaces it.
            if (!string.IsNullOrEmpty(doiTuongBO.NgayBvuvss))
            {
                // Parsed with the same dd/MM/yyyy rule as the birth date, so text in any other
                // form throws before the save. No audit entry is written for this field, whatever
                // the change.
                doiTuong.NGAY_BVUVSS = DateTime.ParseExact(doiTuongBO.NgayBvuvss, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            }
            // An empty string has already skipped the parse above, so this branch is the one that
            // clears the date.
            if (doiTuongBO.NgayBvuvss == "")
            {
                doiTuong.NGAY_BVUVSS = null;
            }
            // This flag is not one of the fields that set isUpdateSms. Changing it alone leaves
            // the message schedules as they are.
            if (doiTuong.NGUNG_THEO_DOI != doiTuongBO.NgungTheoDoi)
            {
                isDirty = true;
                // 0 is shown as "Tắt" and any other value as "Bật" in the audit text.
                string oldSwitch = doiTuong.NGUNG_THEO_DOI == 0 ? "Tắt" : "Bật";
                string newSwitch = doiTuongBO.NgungTheoDoi == 0 ? "Tắt" : "Bật";
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NGUNG_THEO_DOI",
                    CHANGED_COLUMN_DISPLAY_NAME = "Ngừng theo dõi",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldSwitch,
                    NEW_VALUE = newSwitch
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            // Assigned whether or not a change was found. When nothing differs, this writes back
            // the same value.
            doiTuong.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;
            // This two-sided check catches a change in either direction: old value to null, null
            // to a value, or one value to another. Both null counts as no change. String.Equals
            // without a comparison argument is ordinal and case-sensitive.
            if (
                (doiTuong.SO_DIEN_THOAI != null && doiTuong.SO_DIEN_THOAI.Equals(doiTuongBO.DienThoai) == false)
                || (doiTuongBO.DienThoai != null && doiTuongBO.DienThoai.Equals(doiTuong.SO_DIEN_THOAI) == false)
                )
            {
                isDirty = true;

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "SO_DIEN_THOAI",
                    CHANGED_COLUMN_DISPLAY_NAME = "Số điện thoại",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.SO_DIEN_THOAI,
                    NEW_VALUE = doiTuongBO.DienThoai
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            // The phone number is stored exactly as given. It gets no trimming and no
            // empty-to-null step, unlike the parent and guardian phone fields below.
            doiTuong.SO_DIEN_THOAI = doiTuongBO.DienThoai;

            // Both sides are compared ordinally, so "a1" and "A1" count as different IDs and are
            // audited.
            if (
                (doiTuong.MA_DINH_DANH != null && doiTuong.MA_DINH_DANH.Equals(doiTuongBO.CMT) == false)
                || (doiTuongBO.CMT != null && doiTuongBO.CMT.Equals(doiTuong.MA_DINH_DANH) == false)
                )
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "MA_DINH_DANH",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.MA_DINH_DANH,
                    NEW_VALUE = doiTuongBO.CMT
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            // Also stored as given, so an empty input is saved as an empty string, not null.
            doiTuong.MA_DINH_DANH = doiTuongBO.CMT;

            // DAN_TOC_ID and DanTocId are nullable, so != also treats null versus a value as a
            // change.
            if (doiTuong.DAN_TOC_ID != doiTuongBO.DanTocId)
            {
                isDirty = true;
                // Created only when the ethnicity differs, so an unchanged value costs no lookups.
                var dantocBusiness = new DanTocBusiness(this.context);
                // A null ID is logged as an empty string rather than looked up. A non-null ID is
                // expected to exist, since .TEN_DAN_TOC is read from the lookup result.
                string oldDanToc = doiTuong.DAN_TOC_ID == null ? string.Empty : dantocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID.Value).TEN_DAN_TOC;
                // For example, a change from null to an existing ID logs an empty OLD_VALUE and
                // that ethnicity's name as NEW_VALUE.
                string newDanToc = doiTuongBO.DanTocId == null ? string.Empty : dantocBusiness.GetDanTocById(doiTuongBO.DanTocId.Value).TEN_DAN_TOC;

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DAN_TOC",
                    CHANGED_COLUMN_DISPLAY_NAME = "Dân tộc",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldDanToc,
                    NEW_VALUE = newDanToc
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.DAN_TOC_ID = doiTuongBO.DanTocId;

            // This uses the same ordinal two-sided test as the identity number. For example, a
            // stored null with a new card number logs OLD_VALUE as null, not as an empty string,
            // because the raw values go into the audit.
            if (
                (doiTuong.THE_BHYT != null && doiTuong.THE_BHYT.Equals(doiTuongBO.TheBHYT) == false)
                || (doiTuongBO.TheBHYT != null && doiTuongBO.TheBHYT.Equals(doiTuong.THE_BHYT) == false)
                )
            {
                isDirty = true;

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "THE_BHYT",
                    CHANGED_COLUMN_DISPLAY_NAME = "THE BHYT",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.THE_BHYT,
                    NEW_VALUE = doiTuongBO.TheBHYT
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            // Stored as given, like the other identity fields above.
            doiTuong.THE_BHYT = doiTuongBO.TheBHYT;

            // The household IDs are passed to the name lookups as they are, with no null test,
            // unlike the registration-area lookups further down.
            if (doiTuong.TINH_ID != doiTuongBO.TinhId)
            {
                isDirty = true;
                var tinhBusiness = new TinhBusiness(this.context);
                string oldValue = tinhBusiness.GetTenTinhByTinhID(doiTuong.TINH_ID);
                string newValue = tinhBusiness.GetTenTinhByTinhID(doiTuongBO.TinhId);

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TINH_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tỉnh/Thành phố (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.TINH_ID = doiTuongBO.TinhId;

            if (doiTuong.HUYEN_ID != doiTuongBO.HuyenId)
            {
                isDirty = true;
                // This follows the province pattern: the names of both districts are logged rather
                // than their IDs.
                var huyenBusiness = new HuyenBusiness(this.context);
                string oldValue = huyenBusiness.GetTenHuyenByHuyenID(doiTuong.HUYEN_ID);
                string newValue = huyenBusiness.GetTenHuyenByHuyenID(doiTuongBO.HuyenId);

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "HUYEN_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Quận/Huyện (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.HUYEN_ID = doiTuongBO.HuyenId;

            // The commune names come from an XaBusiness that is created only when the commune
            // differs.
            if (doiTuong.XA_ID != doiTuongBO.XaId)
            {
                isDirty = true;
                var xaBusiness = new XaBusiness(this.context);
                string oldValue = xaBusiness.GetTenXaByXaID(doiTuong.XA_ID);
                string newValue = xaBusiness.GetTenXaByXaID(doiTuongBO.XaId);

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "XA_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Xã/Phường (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.XA_ID = doiTuongBO.XaId;

            // A stored -1 and an input null are different values here, so a change between them is
            // audited. Both sides are then logged as empty strings.
            if (doiTuong.THON_AP_ID != doiTuongBO.ThonApId)
            {
                isDirty = true;
                var thonapBusiness = new ThonApBusiness(this.context);
                // Both null and -1 mean that no hamlet is set. Either one is logged as an empty
                // string without a lookup.
                string oldValue = doiTuong.THON_AP_ID != null && doiTuong.THON_AP_ID != (-1) ? thonapBusiness.GetTenThonByThonID(doiTuong.THON_AP_ID.Value) : string.Empty;
                string newValue = doiTuongBO.ThonApId != null && doiTuongBO.ThonApId != (-1) ? thonapBusiness.GetTenThonByThonID(doiTuongBO.ThonApId.Value) : string.Empty;

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "THON_AP_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Thôn/Ấp (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            // A -1 that is sent is stored as it is. Only the audit text treats it as empty.
            doiTuong.THON_AP_ID = doiTuongBO.ThonApId;

            // The stored side is compared with the current culture and the input side ordinally.
            // The two sides can therefore disagree on strings that are culturally equal.
            if (
                (doiTuong.DIA_CHI != null && doiTuong.DIA_CHI.Equals(doiTuongBO.DiaChiChiTiet, StringComparison.CurrentCulture) == false)
                || (doiTuongBO.DiaChiChiTiet != null && doiTuongBO.DiaChiChiTiet.Equals(doiTuong.DIA_CHI) == false)
                )
            {
                isDirty = true;

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIA_CHI",
                    CHANGED_COLUMN_DISPLAY_NAME = "Địa chỉ chi tiết (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.DIA_CHI,
                    NEW_VALUE = doiTuongBO.DiaChiChiTiet
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            // Stored untrimmed and without turning empty into null. The registration address below
            // is handled the same way.
            doiTuong.DIA_CHI = doiTuongBO.DiaChiChiTiet;

            if (
                (doiTuong.DIA_CHI_DANG_KY != null && doiTuong.DIA_CHI_DANG_KY.Equals(doiTuongBO.DiaChiDangKyChiTiet, StringComparison.CurrentCulture) == false)
                || (doiTuongBO.DiaChiDangKyChiTiet != null && doiTuongBO.DiaChiDangKyChiTiet.Equals(doiTuong.DIA_CHI_DANG_KY) == false)
                )
            {
                isDirty = true;

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIA_CHI_DANG_KY",
                    CHANGED_COLUMN_DISPLAY_NAME = "Địa chỉ chi tiết (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.DIA_CHI_DANG_KY,
                    NEW_VALUE = doiTuongBO.DiaChiDangKyChiTiet
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;

            // A null count is logged as an empty string.
            if (doiTuong.SO_MUI_UVSS_ME_TIEM != doiTuongBO.SoMuiUVSS)
            {
                // The counts are compared with !=, so null against a number counts as a change.
                // For example, null to 2 is logged as "" to "2".
                isDirty = true;

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "SO_MUI_UVSS_ME_TIEM",
                    CHANGED_COLUMN_DISPLAY_NAME = "Số mũi UVSS mẹ tiêm",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.SO_MUI_UVSS_ME_TIEM == null ? "" : doiTuong.SO_MUI_UVSS_ME_TIEM.ToString(),
                    NEW_VALUE = doiTuongBO.SoMuiUVSS == null ? "" : doiTuongBO.SoMuiUVSS.ToString()
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.SO_MUI_UVSS_ME_TIEM = doiTuongBO.SoMuiUVSS;

            if (doiTuong.TRE_DUOC_BAO_VE_UVSS != doiTuongBO.BVUVSS)
            {
                isDirty = true;
                // Only 1 is shown as "Có". Null and every other value show "Không", so a change
                // from null to 0 is logged as "Không" to "Không".
                string oldValue = doiTuong.TRE_DUOC_BAO_VE_UVSS.GetValueOrDefault() == 1 ? "Có" : "Không";
                string newValue = doiTuongBO.BVUVSS.GetValueOrDefault() == 1 ? "Có" : "Không";

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TRE_DUOC_BAO_VE_UVSS",
                    CHANGED_COLUMN_DISPLAY_NAME = "Bảo vệ UVSS",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.TRE_DUOC_BAO_VE_UVSS = doiTuongBO.BVUVSS;

            // The raw values are compared, not their labels. For example, 3 to 4 is audited as
            // "Khác" to "Khác".
            if (doiTuong.NGUOI_CHAM_SOC != doiTuongBO.NguoiChamSoc)
            {
                isDirty = true;
                // 2 is shown as "Bố", 1 as "Mẹ", and anything else, null included, as "Khác".
                string oldValue = doiTuong.NGUOI_CHAM_SOC == 2 ? "Bố" : doiTuong.NGUOI_CHAM_SOC == 1 ? "Mẹ" : "Khác";
                string newValue = doiTuongBO.NguoiChamSoc == 2 ? "Bố" : doiTuongBO.NguoiChamSoc == 1 ? "Mẹ" : "Khác";

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NGUOI_CHAM_SOC",
                    CHANGED_COLUMN_DISPLAY_NAME = "Người chăm sóc",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.NGUOI_CHAM_SOC = doiTuongBO.NguoiChamSoc;

            // The comparison is made against the raw input, before trimming. A value that differs
            // from the stored one only by surrounding spaces is audited, even though the trimmed
            // value saved is the same.
            if (
                (doiTuong.TEN_ME != null && doiTuong.TEN_ME.Equals(doiTuongBO.TenMe, StringComparison.CurrentCulture) == false)
                || (doiTuongBO.TenMe != null && doiTuongBO.TenMe.Equals(doiTuong.TEN_ME) == false)
                )
            {
                // For example, a stored "Lan" with an input of "" is audited from "Lan" to "", and
                // the field is then cleared to null. A stored null with an input of "" is audited
                // too, since "" is not null, although the field stays null.
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TEN_ME",
                    CHANGED_COLUMN_DISPLAY_NAME = "Họ tên Mẹ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.TEN_ME,
                    NEW_VALUE = doiTuongBO.TenMe
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            // The parent and guardian text fields all follow this rule: an empty input is stored
            // as null, otherwise it is trimmed. The _EN field follows the name and is cleared with
            // it.
            if (!string.IsNullOrEmpty(doiTuongBO.TenMe))
            {
                doiTuong.TEN_ME = doiTuongBO.TenMe.Trim();
                doiTuong.TEN_ME_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenMe.Trim().ToLower());
            }
            else
            {
                doiTuong.TEN_ME = null;
                doiTuong.TEN_ME_EN = null;
            }

            if (doiTuong.NAM_SINH_ME != doiTuongBO.NamSinhMe)
            {
                isDirty = true;
                // For example, a stored year of 1990 changed to null is logged as "1990" to "".
                // Two nulls compare equal and log nothing.
                string strOld = doiTuong.NAM_SINH_ME != null ? doiTuong.NAM_SINH_ME.Value.ToString() : string.Empty;
                string strNew = doiTuongBO.NamSinhMe != null ? doiTuongBO.NamSinhMe.Value.ToString() : string.Empty;
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NAM_SINH_ME",
                    CHANGED_COLUMN_DISPLAY_NAME = "Năm sinh mẹ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = strOld,
                    NEW_VALUE = strNew
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }

            // Both branches give the same result as assigning NamSinhMe directly. Null clears the
            // year.
            if (doiTuongBO.NamSinhMe != null)
            {
                doiTuong.NAM_SINH_ME = doiTuongBO.NamSinhMe;
            }
            else
            {
                doiTuong.NAM_SINH_ME = null;
            }

            if (
                (doiTuong.DIEN_THOAI_ME != null && doiTuong.DIEN_THOAI_ME.Equals(doiTuongBO.DienThoaiMe, StringComparison.CurrentCulture) == false)
                || (doiTuongBO.DienThoaiMe != null && doiTuongBO.DienThoaiMe.Equals(doiTuong.DIEN_THOAI_ME) == false)
                )
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIEN_THOAI_ME",
                    CHANGED_COLUMN_DISPLAY_NAME = "Điện thoại mẹ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.DIEN_THOAI_ME,
                    NEW_VALUE = doiTuongBO.DienThoaiMe
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);

            }
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiMe))
            {
                // Whitespace-only input is not empty, so "   " passes the test, is trimmed to "",
                // and is stored as an empty string rather than null. The same holds for every
                // other trimmed parent and guardian field.
                doiTuong.DIEN_THOAI_ME = doiTuongBO.DienThoaiMe.Trim();

            }
            else
            {
                doiTuong.DIEN_THOAI_ME = null;
            }


            if (
                (doiTuong.CMT_ME != null && doiTuong.CMT_ME.Equals(doiTuongBO.CmtMe, StringComparison.CurrentCulture) == false)
                || (doiTuongBO.CmtMe != null && doiTuongBO.CmtMe.Equals(doiTuong.CMT_ME) == false)
                )
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "CMT_ME",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD Mẹ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.CMT_ME,
                    NEW_VALUE = doiTuongBO.CmtMe
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            if (!string.IsNullOrEmpty(doiTuongBO.CmtMe))
            {
                doiTuong.CMT_ME = doiTuongBO.CmtMe.Trim();

            }
            else
            {
                doiTuong.CMT_ME = null;
            }


            if (
                   (doiTuong.TEN_BO != null && doiTuong.TEN_BO.Equals(doiTuongBO.TenBo, StringComparison.CurrentCulture) == false)
                   || (doiTuongBO.TenBo != null && doiTuongBO.TenBo.Equals(doiTuong.TEN_BO) == false)
                   )
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TEN_BO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tên Bố",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.TEN_BO,
                    NEW_VALUE = doiTuongBO.TenBo
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            if (!string.IsNullOrEmpty(doiTuongBO.TenBo))
            {
                doiTuong.TEN_BO = doiTuongBO.TenBo.Trim();
                doiTuong.TEN_BO_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenBo.Trim().ToLower());
            }
            else
            {
                doiTuong.TEN_BO = null;
                doiTuong.TEN_BO_EN = null;
            }
            // This follows the mother's year step. The new year replaces the stored one, or null
            // clears it.
            if (doiTuong.NAM_SINH_BO != doiTuongBO.NamSinhBo)
            {
                isDirty = true;
                string strOld = doiTuong.NAM_SINH_BO != null ? doiTuong.NAM_SINH_BO.Value.ToString() : string.Empty;
                string strNew = doiTuongBO.NamSinhBo != null ? doiTuongBO.NamSinhBo.Value.ToString() : string.Empty;
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NAM_SINH_BO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Năm sinh Bố",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = strOld,
                    NEW_VALUE = strNew
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            if (doiTuongBO.NamSinhBo != null)
            {
                doiTuong.NAM_SINH_BO = doiTuongBO.NamSinhBo;
            }
            else
            {
                doiTuong.NAM_SINH_BO = null;
            }
            // Unlike the mother's phone, the father's phone and the parent and guardian fields
            // after it compare ordinally on both sides.
            if (
                (doiTuong.DIEN_THOAI_BO != null && doiTuong.DIEN_THOAI_BO.Equals(doiTuongBO.DienThoaiBo) == false)
                || (doiTuongBO.DienThoaiBo != null && doiTuongBO.DienThoaiBo.Equals(doiTuong.DIEN_THOAI_BO) == false)
                )
            {
                isDirty = true;

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIEN_THOAI_BO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Điện thoại Bố",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.DIEN_THOAI_BO,
                    NEW_VALUE = doiTuongBO.DienThoaiBo
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiBo))
            {
                doiTuong.DIEN_THOAI_BO = doiTuongBO.DienThoaiBo.Trim();

            }
            else
            {
                doiTuong.DIEN_THOAI_BO = null;
            }
            if (
                (doiTuong.CMT_BO != null && doiTuong.CMT_BO.Equals(doiTuongBO.CmtBo) == false)
                || (doiTuongBO.CmtBo != null && doiTuongBO.CmtBo.Equals(doiTuong.CMT_BO) == false)
                )
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "CMT_BO",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD Bố",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.CMT_BO,
                    NEW_VALUE = doiTuongBO.CmtBo
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            if (!string.IsNullOrEmpty(doiTuongBO.CmtBo))
            {
                doiTuong.CMT_BO = doiTuongBO.CmtBo.Trim();

            }
            else
            {
                doiTuong.CMT_BO = null;
            }

            // TEN_NGUOI_BAO_HO is fed from TenNguoiGiamHo. The audit column keeps the stored
            // column name.
            if (
                (doiTuong.TEN_NGUOI_BAO_HO != null && doiTuong.TEN_NGUOI_BAO_HO.Equals(doiTuongBO.TenNguoiGiamHo) == false)
                || (doiTuongBO.TenNguoiGiamHo != null && doiTuongBO.TenNguoiGiamHo.Equals(doiTuong.TEN_NGUOI_BAO_HO) == false)
                )
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TEN_NGUOI_BAO_HO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tên người bảo hộ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.TEN_NGUOI_BAO_HO,
                    NEW_VALUE = doiTuongBO.TenNguoiGiamHo
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            if (!string.IsNullOrEmpty(doiTuongBO.TenNguoiGiamHo))
            {
                doiTuong.TEN_NGUOI_BAO_HO = doiTuongBO.TenNguoiGiamHo.Trim();
                doiTuong.TEN_NGUOI_BAO_HO_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenNguoiGiamHo.Trim().ToLower());
            }
            else
            {
                doiTuong.TEN_NGUOI_BAO_HO = null;
                doiTuong.TEN_NGUOI_BAO_HO_EN = null;
            }

            // Compared with !=, so a stored null and an input null are equal and write nothing.
            if (doiTuong.NAM_SINH_NGUOI_BAO_HO != doiTuongBO.NamSinhNguoiGiamHo)
            {
                isDirty = true;
                string strOld;
                string strNew;
                strOld = doiTuong.NAM_SINH_NGUOI_BAO_HO != null ? doiTuong.NAM_SINH_NGUOI_BAO_HO.Value.ToString() : string.Empty;
                strNew = doiTuongBO.NamSinhNguoiGiamHo != null ? doiTuongBO.NamSinhNguoiGiamHo.Value.ToString() : string.Empty;
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NAM_SINH_NGUOI_BAO_HO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Năm sinh người giám hộ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = strOld,
                    NEW_VALUE = strNew
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            if (doiTuongBO.NamSinhNguoiGiamHo != null)
            {
                doiTuong.NAM_SINH_NGUOI_BAO_HO = doiTuongBO.NamSinhNguoiGiamHo;
            }
            else
            {
                doiTuong.NAM_SINH_NGUOI_BAO_HO = null;
            }
            if (
                (doiTuong.DIEN_THOAI_NGUOI_BAO_HO != null && doiTuong.DIEN_THOAI_NGUOI_BAO_HO.Equals(doiTuongBO.DienThoaiNguoiGiamHo) == false)
                || (doiTuongBO.DienThoaiNguoiGiamHo != null && doiTuongBO.DienThoaiNguoiGiamHo.Equals(doiTuong.DIEN_THOAI_NGUOI_BAO_HO) == false)
                )
            {
                isDirty = true;

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIEN_THOAI_NGUOI_BAO_HO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Điện thoại người giám hộ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.DIEN_THOAI_NGUOI_BAO_HO,
                    NEW_VALUE = doiTuongBO.DienThoaiNguoiGiamHo
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiNguoiGiamHo))
            {
                doiTuong.DIEN_THOAI_NGUOI_BAO_HO = doiTuongBO.DienThoaiNguoiGiamHo.Trim();

            }
            else
            {
                doiTuong.DIEN_THOAI_NGUOI_BAO_HO = null;
            }
            if (
                (doiTuong.CMT_NGUOI_BAO_HO != null && doiTuong.CMT_NGUOI_BAO_HO.Equals(doiTuongBO.CmtNguoiGiamHo) == false)
                || (doiTuongBO.CmtNguoiGiamHo != null && doiTuongBO.CmtNguoiGiamHo.Equals(doiTuong.CMT_NGUOI_BAO_HO) == false)
                )
            {
                isDirty = true;
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "CMT_NGUOI_BAO_HO",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD Người giám hộ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.CMT_NGUOI_BAO_HO,
                    NEW_VALUE = doiTuongBO.CmtNguoiGiamHo
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            if (!string.IsNullOrEmpty(doiTuongBO.CmtNguoiGiamHo))
            {
                doiTuong.CMT_NGUOI_BAO_HO = doiTuongBO.CmtNguoiGiamHo.Trim();
            }
            else
            {
                doiTuong.CMT_NGUOI_BAO_HO = null;
            }

            // For example, 0 to 1 is logged as "Nam" to "Nữ".
            if (doiTuong.GIOI_TINH != doiTuongBO.GioiTinh)
            {
                isDirty = true;
                // 0 is shown as "Nam", 1 as "Nữ", and anything else, null included, as "Không xác
                // định".
                string oldValue = doiTuong.GIOI_TINH == 0 ? "Nam" : doiTuong.GIOI_TINH == 1 ? "Nữ" : "Không xác định";
                string newValue = doiTuongBO.GioiTinh == 0 ? "Nam" : doiTuongBO.GioiTinh == 1 ? "Nữ" : "Không xác định";
                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "GIOI_TINH",
                    CHANGED_COLUMN_DISPLAY_NAME = "Giới tính",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            // Stored directly, so a GioiTinh other than 0 or 1 is kept as it is. Only the audit
            // text groups such values together.
            doiTuong.GIOI_TINH = doiTuongBO.GioiTinh;

            // string != compares values, not references. Null versus "" still counts as a change
            // and is audited.
            if (doiTuong.GHI_CHU != doiTuongBO.GhiChu)
            {
                isDirty = true;

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "GHI_CHU",
                    CHANGED_COLUMN_DISPLAY_NAME = "Ghi chú",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.GHI_CHU,
                    NEW_VALUE = doiTuongBO.GhiChu
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            // Stored as given. A note changed from null to "" is audited and then saved as "".
            doiTuong.GHI_CHU = doiTuongBO.GhiChu;

            // coso is the site doing the edit (cosoId), not the site the child belongs to. It
            // supplies the site name in both notifications below.
            coso = cosoBusiness.GetCoSoByCoSoID(cosoId);
            // This instance serves only the information-change notice. The move notices below use
            // a fresh one.
            thongBaoBusiness = new ThongBaoBusiness(this.context);

            // Notifications are only considered when at least one household or personal field
            // changed above. Registration-area changes are detected further down and are not
            // counted here.
            if (isDirty == true)
            {
                // This reads the stored registration area, which is still the old one at this
                // point. The child's own site is notified only when the editing site lies outside
                // that area.
                if (coso.TINH_ID == doiTuong.TINH_DANG_KY_ID && coso.HUYEN_ID == doiTuong.HUYEN_DANG_KY_ID && coso.XA_ID == doiTuong.XA_DANG_KY_ID)
                {

                }
                else
                {
                    // The cast requires the stored CO_SO_ID to hold a value. HO_TEN was already
                    // overwritten above, so the notice carries the new name.
                    thongBaoBusiness.TaoThongBaoThayDoiThongTinDoiTuong(userInfo.UserID, cosoId, (int)doiTuong.CO_SO_ID, coso.TENCOSO, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
                }

            }

            //CapNhatCoSoDangKy
            coSoByParams = cosoBusiness.GetCoSoByParams(doiTuongBO.TinhDangKyId, doiTuongBO.HuyenDangKyId, doiTuongBO.XaDangKyId, 4, null, 0);
            // coSoMoi keeps the CO_SO_ID from before reassignment, so both the old and the new
            // site can be notified.
            coSoMoi = doiTuong.CO_SO_ID;
            // If no site matches the new registration area, CO_SO_ID stays as it was.
            if (coSoByParams != null)
            {
                // From here on, CO_SO_ID can differ from coSoMoi. The registration IDs themselves
                // are still the stored ones.
                doiTuong.CO_SO_ID = coSoByParams.COSO_ID;
            }

            // This comparison must run before the registration IDs are overwritten below. If those
            // assignments were moved above it, the area would always look unchanged and no move
            // notification would be sent.
            if (doiTuong.TINH_DANG_KY_ID == doiTuongBO.TinhDangKyId && doiTuong.HUYEN_DANG_KY_ID == doiTuongBO.HuyenDangKyId && doiTuong.XA_DANG_KY_ID == doiTuongBO.XaDangKyId)
            {

            }
            else
            {
                // Reached when any of the three registration IDs differs. For example, a stored
                // area of province 1, district 10, commune 100 against an input of 1, 10, 101
                // differs in the commune, so both notices are sent. An input of 1, 10, 100 sends
                // none.
                thongBaoBusiness = new ThongBaoBusiness(this.context);
                // The first call goes to the site recorded before reassignment.
                thongBaoBusiness.TaoThongBaoThayDoiDiaDiemTiem(userInfo.UserID, (int)coSoMoi, (int)coSoMoi, coso.TENCOSO, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
                // The second call goes to the site now in CO_SO_ID. If the area matched no site,
                // this is the same site as the first call.
                thongBaoBusiness.TaoThongBaoThayDoiDiaDiemTiem(userInfo.UserID, (int)coSoMoi, (int)doiTuong.CO_SO_ID, coso.TENCOSO, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
            }


            // Registration-area audits are written after the notifications, because the stored
            // values are still needed above. A null stored or new ID is logged as string.Empty.
            if (doiTuong.TINH_DANG_KY_ID != doiTuongBO.TinhDangKyId)
            {
                isDirty = true;
                var tinhBusiness = new TinhBusiness(this.context);
                // The nullable IDs are cast to int only after the null test, so a missing value is
                // never looked up.
                string oldValue = doiTuong.TINH_DANG_KY_ID != null ? tinhBusiness.GetTenTinhByTinhID((int)doiTuong.TINH_DANG_KY_ID) : string.Empty;
                string newValue = doiTuongBO.TinhDangKyId != null ? tinhBusiness.GetTenTinhByTinhID((int)doiTuongBO.TinhDangKyId) : string.Empty;

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TINH_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tỉnh/Thành phố (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            // Overwritten only after the audit, so OLD_VALUE above still names the previous
            // province.
            doiTuong.TINH_DANG_KY_ID = doiTuongBO.TinhDangKyId;

            // District and commune follow the same order: audit from the stored ID, then
            // overwrite.
            if (doiTuong.HUYEN_DANG_KY_ID != doiTuongBO.HuyenDangKyId)
            {
                isDirty = true;
                var huyenBusiness = new HuyenBusiness(this.context);
                string oldValue = doiTuong.HUYEN_DANG_KY_ID != null ? huyenBusiness.GetTenHuyenByHuyenID((int)doiTuong.HUYEN_DANG_KY_ID) : string.Empty;
                string newValue = doiTuongBO.HuyenDangKyId != null ? huyenBusiness.GetTenHuyenByHuyenID((int)doiTuongBO.HuyenDangKyId) : string.Empty;

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "HUYEN_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Quận/Huyện (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.HUYEN_DANG_KY_ID = doiTuongBO.HuyenDangKyId;

            if (doiTuong.XA_DANG_KY_ID != doiTuongBO.XaDangKyId)
            {
                isDirty = true;
                var xaBusiness = new XaBusiness(this.context);
                string oldValue = doiTuong.XA_DANG_KY_ID != null ? xaBusiness.GetTenXaByXaID((int)doiTuong.XA_DANG_KY_ID) : string.Empty;
                string newValue = doiTuongBO.XaDangKyId != null ? xaBusiness.GetTenXaByXaID((int)doiTuongBO.XaDangKyId) : string.Empty;

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "XA_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Xã/Phường (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.XA_DANG_KY_ID = doiTuongBO.XaDangKyId;

            // As for the household hamlet, null and -1 are logged as empty.
            if (doiTuong.THON_AP_DANG_KY_ID != doiTuongBO.ThonApDangKyId)
            {
                isDirty = true;
                var thonapBusiness = new ThonApBusiness(this.context);
                string oldValue = doiTuong.THON_AP_DANG_KY_ID != null && doiTuong.THON_AP_DANG_KY_ID != (-1) ? thonapBusiness.GetTenThonByThonID((int)doiTuong.THON_AP_DANG_KY_ID) : string.Empty;
                string newValue = doiTuongBO.ThonApDangKyId != null && doiTuongBO.ThonApDangKyId != (-1) ? thonapBusiness.GetTenThonByThonID((int)doiTuongBO.ThonApDangKyId) : string.Empty;

                DATA_AUDIT dataAudit = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "THON_AP_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Thôn/Ấp (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> repo = new MongoDbRepository<DATA_AUDIT>();
                await repo.Collection.InsertOneAsync(dataAudit);
            }
            doiTuong.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;

            // These fields are set on every save, whether or not anything changed.
            doiTuong.IS_ACTIVE = 0;
            // NGAY_SUA takes its own DateTime.Now, a little later than ChangeDate. It need not
            // exactly match the CHANGED_DATE of this edit's audit entries.
            doiTuong.NGAY_SUA = DateTime.Now;
            // NGUOI_SUA stores the user ID, while the audit entries store the username.
            doiTuong.NGUOI_SUA = userInfo.UserID;
            // The SQL save happens before the schedules are rebuilt and before indexing, so both
            // read the updated row.
            this.repository.Update(doiTuong);
            // Nothing reaches SQL before this call. If it throws, this method does not undo the
            // audit entries or the notifications created above.
            this.repository.Save();

            if (isUpdateSms)
            {
                // Built without the shared context, unlike the other business objects in this
                // method.
                var lntBusiness = new Business.DichVuTinNhan.LichNhanTinOrcBusiness();
                var dichvudkBus = new DichVuDangKyBusiness(context);
                // Fetches the registered services of this child by DOI_TUONG_2_ID. Each one's
                // DICH_VU_DANG_KY_ID drives one schedule rebuild.
                var dangkashtes = dichvudkBus.GetDsDichVuDangKyByDoiTuongId(doiTuong.DOI_TUONG_2_ID);
                // A null or empty list skips the rebuild.
                if (dangkashtes != null && dangkashtes.Count > 0)
                {
                    foreach (var dk in dangkashtes)
                    {
                        // Each registered service's schedule is rebuilt one at a time. An
                        // exception here stops the rest and skips indexing, after the save has
                        // already been made.
                        await lntBusiness.SinhLaiLichNhanTin(dk.DICH_VU_DANG_KY_ID);
                    }
                }
            }

            // Search-index sync is best effort. The row is already saved, so a failure is logged
            // and not rethrown, and the index may lag the database until the next sync.
            try
            {
                // A new ElasticsearchBusiness is made for each call, without the shared context.
                ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                // ConfigureAwait(false) lets the continuation run off the caller's context.
                // Nothing after this point needs that context.
                await elasticsearchBusiness.DongBoTheoDoiTuong(doiTuong.DOI_TUONG_2_ID).ConfigureAwait(false);
                // The second argument, 0, is passed as it stands.
                await elasticsearchBusiness.DongBoLichSuTiemTheoDoiTuong(doiTuong.DOI_TUONG_2_ID, 0).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The method returns normally after logging, so a caller cannot tell that the
                // index sync failed.
                log.Error(ex);
            }
        }
    }
}
