/*
 * Updates one DOI_TUONG_2_COVID record from an edit form, one field at a time: the stored value is
 * compared with the incoming DoiTuongBO value, a DATA_AUDIT document is written to MongoDB when
 * they differ, and the incoming value is then copied onto the entity. Every audit document from
 * one call shares one timestamp and the caller's organisation name and username. After the
 * personal and home-address fields, notices go out through ThongBaoBusiness when data changed or
 * the registration location moved, and the facility id is reassigned from the registration
 * location. The entity is then saved, message schedules are rebuilt when the name or birth date
 * changed, and the record is pushed to Elasticsearch, where a failure is only logged.
 */
using System;
using System.Collections.Generic;
using Model.TCMR;
using Business.CommonBusiness;
using Business.CommonHelper;
using Dapper;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    { 
        /// <summary>
        /// cosoId is the facility acting on the record; it supplies the sender and the facility
        /// name for the notices. userInfo fills CHANGED_BY_ORG and CHANGED_BY_USER on every audit
        /// entry and NGUOI_SUA on the saved row. Any exception from an awaited audit insert, a date
        /// parse, the save or the schedule rebuild propagates to the caller. Only the Elasticsearch
        /// step is caught.
        /// </summary>
        public async System.Threading.Tasks.Task CapNhatThongTinTreEm(DoiTuongBO doiTuongBO, int cosoId, UserInfoBO userInfo)
        {
            // Set by every audited difference, but read only once, at the notice check after the
            // home-address and parent fields. Differences in the registration-location blocks
            // further down are found after that check, so they cannot trigger the change-of-data
            // notice.
            bool isDirty = false;
            // Only the full-name and birth-date blocks set this flag. Those two fields alone
            // decide whether the message schedules are rebuilt after saving.
            bool isUpdateSms = false;
            // Captured once so that all audit documents from this call carry the same
            // CHANGED_DATE, which lets a reader group them as one edit. NGAY_SUA is taken
            // separately at save time.
            DateTime ChangeDate = DateTime.Now;
            // Built on the same context as this class, so its lookups share this call's data
            // context.
            var cosoBusiness = new CosotiemchungBusiness(this.context);
            COSOTIEMCHUNG coso;
            ThongBaoBusiness thongbaoBus;
            COSOTIEMCHUNG csTiem;
            // Receives the facility id as it was before any reassignment, so both the old and the
            // new facility can be named in the move notices.
            decimal? noiCu;

            // DoiTuongId must have a value, or .Value throws InvalidOperationException before any
            // work is done. The returned entity is used without a null check, and all later
            // changes are made on it in memory until Save near the end.
            DOI_TUONG_2_COVID doiTuong = this.GetDoiTuongByID(doiTuongBO.DoiTuongId.Value);

            // Xử lý ghi log
            if (doiTuong.HO_TEN != doiTuongBO.TenDoiTuong.Trim())
            {
                // The stored name is compared with the trimmed input, so padding alone does not
                // count as a change. For example, stored "Nguyen An" and input " Nguyen An "
                // compare equal and nothing is logged. When a change is logged, NEW_VALUE keeps
                // the untrimmed input.
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                // A fresh repository is made for each audit entry, and each insert is awaited
                // before the method moves on. Audit documents are therefore written one by one in
                // field order, and they are already stored before the row is saved. If a later
                // step throws, the entries written so far stay in the collection.
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
                // A changed name marks the message schedules for rebuilding after the save.
                isUpdateSms = true;
            }

            // Assigned whether or not it changed. A null TenDoiTuong has already thrown at the
            // Trim in the comparison above.
            doiTuong.HO_TEN = doiTuongBO.TenDoiTuong.Trim();
            // HO_TEN_EN is derived from the lower-cased, trimmed name through
            // CommonConvert.ConvertToUnSign. Rebuilding it here on every call keeps it in step
            // with HO_TEN. The parent and guardian names below get their _EN copies the same way.
            doiTuong.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.ToLower().Trim());

            // The stored date is formatted as text and compared with the raw input string, not
            // parsed first. In both this format and ParseExact below, "/" means the current
            // culture's date separator, so both sides follow the same culture. NGAY_SINH must have
            // a value or .Value throws. A null input never equals the formatted text, so it is
            // logged with a null NEW_VALUE.
            if (!doiTuong.NGAY_SINH.Value.ToString("dd/MM/yyyy").Equals(doiTuongBO.NgaySinh, StringComparison.CurrentCulture))
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
                // A changed birth date also marks the message schedules for rebuilding.
                isUpdateSms = true;
            }

            // A null or empty input leaves the stored birth date unchanged, even though the block
            // above may have logged a change. Any other text must match "dd/MM/yyyy" in the
            // current culture, or ParseExact throws FormatException, after that audit entry was
            // already inserted.
            if(!string.IsNullOrEmpty(doiTuongBO.NgaySinh))
            {
                doiTuong.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            }
            // NgayBvuvss has three outcomes: text is parsed with the same exact format and stored;
            // an empty string clears the date (next block); null leaves the stored date as it was.
            // This field is assigned without an audit entry.
            if (!string.IsNullOrEmpty(doiTuongBO.NgayBvuvss))
            {
                doiTuong.NGAY_BVUVSS = DateTime.ParseExact(doiTuongBO.NgayBvuvss, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            }
            // Compared with "" rather than checked with IsNullOrEmpty, so only an empty string
            // clears the date. A null input skips both blocks.
            if (doiTuongBO.NgayBvuvss == "")
            {
                doiTuong.NGAY_BVUVSS = null;
            }

            // The audit text turns the flag into words: 0 is written as "Tắt" and any other value
            // as "Bật". For example, 0 to 1 is logged as "Tắt" to "Bật".
            if (doiTuong.NGUNG_THEO_DOI != doiTuongBO.NgungTheoDoi)
            {
                isDirty = true;
                string oldValue = doiTuong.NGUNG_THEO_DOI == 0 ? "Tắt" : "Bật";
                string newValue = doiTuongBO.NgungTheoDoi == 0 ? "Tắt" : "Bật";

                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NGUNG_THEO_DOI",
                    CHANGED_COLUMN_DISPLAY_NAME = "Ngừng theo dõi",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            // Copied even when equal, like every field here, so the entity always ends up holding
            // the form's values.
            doiTuong.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;

            // This two-sided test is used for most string fields below. A change is found when the
            // stored value is non-null and unequal, or the input is non-null and unequal. Both
            // null gives no entry. Stored null with input "" gives an entry, because "" does not
            // equal null. Stored "0901" with input null is caught by the first half.
            if ((doiTuong.SO_DIEN_THOAI != null && !(doiTuong.SO_DIEN_THOAI).Equals(doiTuongBO.DienThoai))
                || (doiTuongBO.DienThoai != null && !(doiTuongBO.DienThoai).Equals(doiTuong.SO_DIEN_THOAI))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            // Stored as received, without trimming. The parent and guardian phone fields further
            // down are trimmed instead.
            doiTuong.SO_DIEN_THOAI = doiTuongBO.DienThoai;

            // The audit entries from this block through the QUOC_GIA block carry CHANGED_TABLE
            // "DOI_TUONG_2_COVID", while the other blocks write "DOI_TUONG_2". A query over the
            // audit collection by table name has to include both values to see every change to one
            // record.
            if ((doiTuong.MA_DINH_DANH != null && !(doiTuong.MA_DINH_DANH).Equals(doiTuongBO.CMT))
                || (doiTuongBO.CMT != null && !(doiTuongBO.CMT).Equals(doiTuong.MA_DINH_DANH))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "MA_DINH_DANH",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.MA_DINH_DANH,
                    NEW_VALUE = doiTuongBO.CMT
                };
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.MA_DINH_DANH = doiTuongBO.CMT;

            // Same null-aware string test as the phone number. The value is stored untrimmed and
            // logged with its raw old and new text.
            if ((doiTuong.THE_BHYT != null && !(doiTuong.THE_BHYT).Equals(doiTuongBO.TheBHYT))
                || (doiTuongBO.TheBHYT != null && !(doiTuongBO.TheBHYT).Equals(doiTuong.THE_BHYT))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "THE_BHYT",
                    CHANGED_COLUMN_DISPLAY_NAME = "THE BHYT",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.THE_BHYT,
                    NEW_VALUE = doiTuongBO.TheBHYT
                };
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.THE_BHYT = doiTuongBO.TheBHYT;

            // Same two-sided test. A switch between null and an empty string is logged as a
            // change.
            if ((doiTuong.NGHE_NGHIEP != null && !(doiTuong.NGHE_NGHIEP).Equals(doiTuongBO.NgheNghiep))
                || (doiTuongBO.NgheNghiep != null && !(doiTuongBO.NgheNghiep).Equals(doiTuong.NGHE_NGHIEP))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NGHE_NGHIEP",
                    CHANGED_COLUMN_DISPLAY_NAME = "Nghề nghiệp",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.NGHE_NGHIEP,
                    NEW_VALUE = doiTuongBO.NgheNghiep
                };
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.NGHE_NGHIEP = doiTuongBO.NgheNghiep;

            // Same pattern. The audit entry and the stored value both use the raw input.
            if ((doiTuong.NOI_CONG_TAC != null && !(doiTuong.NOI_CONG_TAC).Equals(doiTuongBO.NoiCongTac))
                || (doiTuongBO.NoiCongTac != null && !(doiTuongBO.NoiCongTac).Equals(doiTuong.NOI_CONG_TAC))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NOI_CONG_TAC",
                    CHANGED_COLUMN_DISPLAY_NAME = "Nơi công tác",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.NOI_CONG_TAC,
                    NEW_VALUE = doiTuongBO.NoiCongTac
                };
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.NOI_CONG_TAC = doiTuongBO.NoiCongTac;

            // Uses the != operator on the ids. The audit records the ids as text through ToString,
            // not as looked-up names, unlike the home-address blocks further down.
            if (doiTuong.NOI_QUAN_LY != doiTuongBO.NoiQuanLyId)
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NOI_QUAN_LY",
                    CHANGED_COLUMN_DISPLAY_NAME = "Nơi quản lý",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.NOI_QUAN_LY.ToString(),
                    NEW_VALUE = doiTuongBO.NoiQuanLyId.ToString()
                };
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.NOI_QUAN_LY = doiTuongBO.NoiQuanLyId;

            // The audit text shows a missing DT_T_COVID value on either side as an empty string.
            if (doiTuong.DT_T_COVID != doiTuongBO.DtTCovid)
            {
                // When the values differ, the entity takes the form's value right after the entry
                // is inserted, like the other fields.
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DT_T_COVID",
                    CHANGED_COLUMN_DISPLAY_NAME = "DT_T_COVID",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.DT_T_COVID.ToString(),
                    NEW_VALUE = doiTuongBO.DtTCovid.ToString()
                };
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.DT_T_COVID = doiTuongBO.DtTCovid;

            if ((doiTuong.EMAIL != null && !(doiTuong.EMAIL).Equals(doiTuongBO.Email))
                || (doiTuongBO.Email != null && !(doiTuongBO.Email).Equals(doiTuong.EMAIL))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "EMAIL",
                    CHANGED_COLUMN_DISPLAY_NAME = "Email",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.EMAIL,
                    NEW_VALUE = doiTuongBO.Email
                };
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.EMAIL = doiTuongBO.Email;

            // The audit column is written as "QUOC_GIA" although the entity field is QUOC_GIA_ID,
            // and the values are logged as raw id text rather than names.
            if (doiTuong.QUOC_GIA_ID != doiTuongBO.QuocGiaId)
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "QUOC_GIA",
                    CHANGED_COLUMN_DISPLAY_NAME = "Quốc Gia",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuong.QUOC_GIA_ID.ToString(),
                    NEW_VALUE = doiTuongBO.QuocGiaId.ToString()
                };
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.QUOC_GIA_ID = doiTuongBO.QuocGiaId;

            if (doiTuong.DAN_TOC_ID != doiTuongBO.DanTocId)
            {
                // The audit stores names, not ids. Each side is looked up through DanTocBusiness
                // only when it has a value; a missing side becomes string.Empty. For example, null
                // to 5 is logged as "" to the TEN_DAN_TOC of 5.
                isDirty = true;
                DanTocBusiness danTocBusiness = new DanTocBusiness(this.context);
                string oldValue = doiTuong.DAN_TOC_ID.HasValue ? danTocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID.Value).TEN_DAN_TOC : string.Empty;
                string newValue = doiTuongBO.DanTocId.HasValue ? danTocBusiness.GetDanTocById(doiTuongBO.DanTocId.Value).TEN_DAN_TOC : string.Empty;

                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DAN_TOC",
                    CHANGED_COLUMN_DISPLAY_NAME = "Dân tộc",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.DAN_TOC_ID = doiTuongBO.DanTocId;

            if (doiTuong.TINH_ID != doiTuongBO.TinhId)
            {
                // Both the old and the new province ids are turned into names with
                // GetTenTinhByTinhID, so the audit shows readable text. The ids are passed
                // straight to the lookup. Two lookups run only when a change is found.
                isDirty = true;
                TinhBusiness tinhBus = new TinhBusiness(this.context);
                string oldValue = tinhBus.GetTenTinhByTinhID(doiTuong.TINH_ID);
                string newValue = tinhBus.GetTenTinhByTinhID(doiTuongBO.TinhId);

                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.TINH_ID = doiTuongBO.TinhId;

            if (doiTuong.HUYEN_ID != doiTuongBO.HuyenId)
            {
                // Same name-based audit as the province, using GetTenHuyenByHuyenID for both
                // sides.
                isDirty = true;
                HuyenBusiness huyenBus = new HuyenBusiness(this.context);
                string oldValue = huyenBus.GetTenHuyenByHuyenID(doiTuong.HUYEN_ID);
                string newValue = huyenBus.GetTenHuyenByHuyenID(doiTuongBO.HuyenId);

                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.HUYEN_ID = doiTuongBO.HuyenId;

            if (doiTuong.XA_ID != doiTuongBO.XaId)
            {
                // Same name-based audit as the district, using GetTenXaByXaID for both sides.
                isDirty = true;
                XaBusiness xaBus = new XaBusiness(this.context);
                string oldValue = xaBus.GetTenXaByXaID(doiTuong.XA_ID);
                string newValue = xaBus.GetTenXaByXaID(doiTuongBO.XaId);

                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.XA_ID = doiTuongBO.XaId;

            if (doiTuong.THON_AP_ID != doiTuongBO.ThonApId)
            {
                // Hamlet ids are checked with HasValue before the lookup, so a missing id on
                // either side is logged as string.Empty rather than looked up.
                isDirty = true;
                ThonApBusiness thonBus = new ThonApBusiness(this.context);
                string oldValue = doiTuong.THON_AP_ID.HasValue ? thonBus.GetTenThonByThonID(doiTuong.THON_AP_ID.Value) : string.Empty;
                string newValue = doiTuongBO.ThonApId.HasValue ? thonBus.GetTenThonByThonID(doiTuongBO.ThonApId.Value) : string.Empty;

                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.THON_AP_ID = doiTuongBO.ThonApId;

            // The first half compares with StringComparison.CurrentCulture and the second with
            // plain Equals. The rule is otherwise the same two-sided null-aware test: both null
            // gives no entry, and one null side is logged.
            if ((doiTuong.DIA_CHI != null && !(doiTuong.DIA_CHI).Equals(doiTuongBO.DiaChiChiTiet, StringComparison.CurrentCulture))
                || (doiTuongBO.DiaChiChiTiet != null && !(doiTuongBO.DiaChiChiTiet).Equals(doiTuong.DIA_CHI))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.DIA_CHI = doiTuongBO.DiaChiChiTiet;

            // Registration address detail uses the same comparison as the home address. It is
            // assigned here, before the registration-location ids further down.
            if ((doiTuong.DIA_CHI_DANG_KY != null && !(doiTuong.DIA_CHI_DANG_KY).Equals(doiTuongBO.DiaChiDangKyChiTiet, StringComparison.CurrentCulture))
            || (doiTuongBO.DiaChiDangKyChiTiet != null && !(doiTuongBO.DiaChiDangKyChiTiet).Equals(doiTuong.DIA_CHI_DANG_KY))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;

            // Null counts are written to the audit as "" instead of calling ToString on null, so a
            // cleared count appears as an empty NEW_VALUE.
            if (doiTuong.SO_MUI_UVSS_ME_TIEM != doiTuongBO.SoMuiUVSS)
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "SO_MUI_UVSS_ME_TIEM",
                    CHANGED_COLUMN_DISPLAY_NAME = "Số mũi UVSS mẹ tiêm",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.SO_MUI_UVSS_ME_TIEM != null ? doiTuong.SO_MUI_UVSS_ME_TIEM.ToString() : "",
                    NEW_VALUE = doiTuongBO.SoMuiUVSS != null ? doiTuongBO.SoMuiUVSS.ToString() : ""
                };
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.SO_MUI_UVSS_ME_TIEM = doiTuongBO.SoMuiUVSS;

            if (doiTuong.TRE_DUOC_BAO_VE_UVSS != doiTuongBO.BVUVSS)
            {
                isDirty = true;
                // Only 1 is written as "Có"; 0, null or any other value becomes "Không". A change
                // from null to 0 is therefore logged as "Không" to "Không".
                string oldValue = doiTuong.TRE_DUOC_BAO_VE_UVSS == 1 ? "Có" : "Không";
                string newValue = doiTuongBO.BVUVSS == 1 ? "Có" : "Không";

                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.TRE_DUOC_BAO_VE_UVSS = doiTuongBO.BVUVSS;

            if (doiTuong.NGUOI_CHAM_SOC != doiTuongBO.NguoiChamSoc)
            {
                isDirty = true;
                // The audit text maps 2 to "Bố", 1 to "Mẹ" and any other value to "Khác". For
                // example, 1 to 3 is logged as "Mẹ" to "Khác".
                string oldValue = doiTuong.NGUOI_CHAM_SOC == 2 ? "Bố" : doiTuong.NGUOI_CHAM_SOC == 1 ? "Mẹ" : "Khác";
                string newValue = doiTuongBO.NguoiChamSoc == 2 ? "Bố" : doiTuongBO.NguoiChamSoc == 1 ? "Mẹ" : "Khác";

                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.NGUOI_CHAM_SOC = doiTuongBO.NguoiChamSoc;

            // The comparison uses the untrimmed input, while the value stored below is trimmed.
            // For example, stored "Lan" and input "Lan " give an audit entry, yet TEN_ME stays
            // "Lan" after the save.
            if ((doiTuong.TEN_ME != null && !(doiTuong.TEN_ME).Equals(doiTuongBO.TenMe, StringComparison.CurrentCulture))
            || (doiTuongBO.TenMe != null && !(doiTuongBO.TenMe).Equals(doiTuong.TEN_ME))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            // An empty or null input clears both TEN_ME and TEN_ME_EN to null rather than storing
            // "". A non-empty input is trimmed, and its _EN copy is built the same way as
            // HO_TEN_EN.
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

            // Uses the != operator, so null and a year compare as different. In the audit text, a
            // null year becomes string.Empty.
            if (doiTuong.NAM_SINH_ME != doiTuongBO.NamSinhMe)
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NAM_SINH_ME",
                    CHANGED_COLUMN_DISPLAY_NAME = "Năm sinh mẹ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.NAM_SINH_ME != null ? (doiTuong.NAM_SINH_ME).ToString() : string.Empty,
                    NEW_VALUE = doiTuongBO.NamSinhMe != null ? (doiTuongBO.NamSinhMe).ToString() : string.Empty
                };
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            // Both branches leave NAM_SINH_ME equal to the input, null included.
            if (doiTuongBO.NamSinhMe != null)
            {
                doiTuong.NAM_SINH_ME = doiTuongBO.NamSinhMe;
            }
            else
            {
                doiTuong.NAM_SINH_ME = null;
            }

            // Same comparison shape as the mother's name, with the culture-aware test on the first
            // half and plain Equals on the second.
            if ((doiTuong.DIEN_THOAI_ME != null && !(doiTuong.DIEN_THOAI_ME).Equals(doiTuongBO.DienThoaiMe, StringComparison.CurrentCulture))
            || (doiTuongBO.DienThoaiMe != null && !(doiTuongBO.DienThoaiMe).Equals(doiTuong.DIEN_THOAI_ME))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            // Empty input is stored as null and other input is trimmed. For example, "" replaces a
            // stored number with null, and " 0912 " is stored as "0912".
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiMe))
            {
                doiTuong.DIEN_THOAI_ME = doiTuongBO.DienThoaiMe.Trim();
            }
            else
            {
                doiTuong.DIEN_THOAI_ME = null;
            }

            // Compared and logged with the raw input text. The stored value below is trimmed or
            // set to null.
            if ((doiTuong.CMT_ME != null && !(doiTuong.CMT_ME).Equals(doiTuongBO.CmtMe, StringComparison.CurrentCulture))
            || (doiTuongBO.CmtMe != null && !(doiTuongBO.CmtMe).Equals(doiTuong.CMT_ME))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            // The same empty-to-null and trim rule as the mother's phone number.
            if (!string.IsNullOrEmpty(doiTuongBO.CmtMe))
            {
                doiTuong.CMT_ME = doiTuongBO.CmtMe.Trim();
            }
            else
            {
                doiTuong.CMT_ME = null;
            }

            // Father's name follows the mother's name pattern: a culture-aware first test, and a
            // raw-input comparison against a stored value that is trimmed below.
            if ((doiTuong.TEN_BO != null && !(doiTuong.TEN_BO).Equals(doiTuongBO.TenBo, StringComparison.CurrentCulture))
                || (doiTuongBO.TenBo != null && !(doiTuongBO.TenBo).Equals(doiTuong.TEN_BO))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            // Empty input clears TEN_BO and TEN_BO_EN together. A non-empty input refreshes both,
            // so they never disagree after this step.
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

            // Same nullable-year handling as the mother's year: != comparison, and string.Empty in
            // the audit for a missing year.
            if (doiTuong.NAM_SINH_BO != doiTuongBO.NamSinhBo)
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NAM_SINH_BO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Năm sinh Bố",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.NAM_SINH_BO != null ? (doiTuong.NAM_SINH_BO).ToString() : string.Empty,
                    NEW_VALUE = doiTuongBO.NamSinhBo != null ? (doiTuongBO.NamSinhBo).ToString() : string.Empty
                };
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            // As with the mother's year, both branches end with NAM_SINH_BO equal to the input.
            if (doiTuongBO.NamSinhBo != null)
            {
                doiTuong.NAM_SINH_BO = doiTuongBO.NamSinhBo;
            }
            else
            {
                doiTuong.NAM_SINH_BO = null;
            }


            // Uses plain Equals on both halves, unlike the mother's phone number. The null-aware
            // two-sided rule is the same.
            if ((doiTuong.DIEN_THOAI_BO != null && !(doiTuong.DIEN_THOAI_BO).Equals(doiTuongBO.DienThoaiBo)) ||
                (doiTuongBO.DienThoaiBo != null && !(doiTuongBO.DienThoaiBo).Equals(doiTuong.DIEN_THOAI_BO))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT()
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            // Empty input becomes null and other input is trimmed before storing.
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiBo))
            {
                doiTuong.DIEN_THOAI_BO = doiTuongBO.DienThoaiBo.Trim();
            }
            else
            {
                doiTuong.DIEN_THOAI_BO = null;
            }

            // Same two-sided test with plain Equals. The raw input goes into the audit entry.
            if ((doiTuong.CMT_BO != null && !(doiTuong.CMT_BO).Equals(doiTuongBO.CmtBo)) ||
                (doiTuongBO.CmtBo != null && !(doiTuongBO.CmtBo).Equals(doiTuong.CMT_BO))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            // Empty input becomes null and other input is trimmed before storing.
            if (!string.IsNullOrEmpty(doiTuongBO.CmtBo))
            {
                doiTuong.CMT_BO = doiTuongBO.CmtBo.Trim();
            }
            else
            {
                doiTuong.CMT_BO = null;
            }

            // The input field TenNguoiGiamHo maps to the entity column TEN_NGUOI_BAO_HO. The
            // guardian blocks below follow the same naming pair.
            if ((doiTuong.TEN_NGUOI_BAO_HO != null && !(doiTuong.TEN_NGUOI_BAO_HO).Equals(doiTuongBO.TenNguoiGiamHo))
                || (doiTuongBO.TenNguoiGiamHo != null && !(doiTuongBO.TenNguoiGiamHo).Equals(doiTuong.TEN_NGUOI_BAO_HO))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }

            // Empty input clears the guardian name and its _EN copy. Otherwise both are refreshed
            // from the trimmed input.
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

            // The operands are written in reverse order here, which does not change the != result.
            // A null year is written to the audit as string.Empty.
            if (doiTuongBO.NamSinhNguoiGiamHo != doiTuong.NAM_SINH_NGUOI_BAO_HO)
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NAM_SINH_NGUOI_BAO_HO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Năm sinh người giám hộ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.NAM_SINH_NGUOI_BAO_HO != null ? (doiTuong.NAM_SINH_NGUOI_BAO_HO).ToString() : string.Empty,
                    NEW_VALUE = doiTuongBO.NamSinhNguoiGiamHo != null ? (doiTuongBO.NamSinhNguoiGiamHo).ToString() : string.Empty
                };
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            // Both branches leave the stored guardian year equal to the input.
            if (doiTuongBO.NamSinhNguoiGiamHo != null)
            {
                doiTuong.NAM_SINH_NGUOI_BAO_HO = doiTuongBO.NamSinhNguoiGiamHo;
            }
            else
            {
                doiTuong.NAM_SINH_NGUOI_BAO_HO = null;
            }

            // Same null-aware test. The stored value below is trimmed, or set to null when the
            // input is empty.
            if ((doiTuong.DIEN_THOAI_NGUOI_BAO_HO != null && !(doiTuong.DIEN_THOAI_NGUOI_BAO_HO).Equals(doiTuongBO.DienThoaiNguoiGiamHo))
                || (doiTuongBO.DienThoaiNguoiGiamHo != null && !(doiTuongBO.DienThoaiNguoiGiamHo).Equals(doiTuong.DIEN_THOAI_NGUOI_BAO_HO))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            // Empty input becomes null and other input is trimmed.
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiNguoiGiamHo))
            {
                doiTuong.DIEN_THOAI_NGUOI_BAO_HO = doiTuongBO.DienThoaiNguoiGiamHo.Trim();
            }
            else
            {
                doiTuong.DIEN_THOAI_NGUOI_BAO_HO = null;
            }

            // Same pattern for the guardian's identity number.
            if ((doiTuong.CMT_NGUOI_BAO_HO != null && !(doiTuong.CMT_NGUOI_BAO_HO).Equals(doiTuongBO.CmtNguoiGiamHo))
            || (doiTuongBO.CmtNguoiGiamHo != null && !(doiTuongBO.CmtNguoiGiamHo).Equals(doiTuong.CMT_NGUOI_BAO_HO))
            )
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            // Empty input becomes null and other input is trimmed.
            if (!string.IsNullOrEmpty(doiTuongBO.CmtNguoiGiamHo))
            {
                doiTuong.CMT_NGUOI_BAO_HO = doiTuongBO.CmtNguoiGiamHo.Trim();
            }
            else
            {
                doiTuong.CMT_NGUOI_BAO_HO = null;
            }

            if (doiTuong.GIOI_TINH != doiTuongBO.GioiTinh)
            {
                isDirty = true;
                // The audit text maps 0 to "Nam", 1 to "Nữ" and anything else, null included, to
                // "Không xác định". For example, 1 to 0 is logged as "Nữ" to "Nam".
                string oldValue = doiTuong.GIOI_TINH == 0 ? "Nam" : doiTuong.GIOI_TINH == 1 ? "Nữ" : "Không xác định";
                string newValue = doiTuongBO.GioiTinh == 0 ? "Nam" : doiTuongBO.GioiTinh == 1 ? "Nữ" : "Không xác định";

                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }

            doiTuong.GIOI_TINH = doiTuongBO.GioiTinh;

            // On strings, != compares values, not references. A switch between null and "" counts
            // as a change and is logged.
            if (doiTuong.GHI_CHU != doiTuongBO.GhiChu)
            {
                isDirty = true;
                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.GHI_CHU = doiTuongBO.GhiChu;

            // Gửi thông báo đổi đến cơ sở tiêm
            coso = cosoBusiness.GetCoSoByCoSoID(cosoId);
            // Made once for the change-of-data notice. It is created again before the move notices
            // below.
            thongbaoBus = new ThongBaoBusiness(this.context);

            // At this point isDirty reflects only the fields handled above. The
            // registration-location blocks run later and cannot affect this check.
            if (isDirty)
            {
                // The record's registration ids have not been overwritten yet, so this compares
                // the acting facility with the old registration location. For example, a facility
                // at province 1, district 10, commune 100 and a record registered at 1, 10, 101 do
                // not match, so a notice is sent. A full match sends nothing.
                if (!(coso.TINH_ID == doiTuong.TINH_DANG_KY_ID && coso.HUYEN_ID == doiTuong.HUYEN_DANG_KY_ID && coso.XA_ID == doiTuong.XA_DANG_KY_ID))
                {
                    // The notice goes from cosoId to the record's current CO_SO_ID, which is still
                    // the facility before reassignment. The cast requires CO_SO_ID to have a
                    // value.
                    thongbaoBus.TaoThongBaoThayDoiThongTinDoiTuong(userInfo.UserID, cosoId, (int)doiTuong.CO_SO_ID, coso.TENCOSO, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
                }
            }

            // Looks up a facility for the incoming registration province, district and commune.
            // The remaining arguments are passed as they stand. If nothing is found, the record
            // keeps its facility id.
            csTiem = cosoBusiness.GetCoSoByParams(doiTuongBO.TinhDangKyId, doiTuongBO.HuyenDangKyId, doiTuongBO.XaDangKyId, 4, null, 0);
            // Saved before the possible reassignment, so the move notices below can name the old
            // facility.
            noiCu = doiTuong.CO_SO_ID;
            if (csTiem != null)
            {
                doiTuong.CO_SO_ID = csTiem.COSO_ID;
            }

            // The stored registration ids are still the old ones here, so this detects a change in
            // province, district or commune. A change of hamlet alone does not trigger the move
            // notices.
            if (doiTuong.TINH_DANG_KY_ID != doiTuongBO.TinhDangKyId
                || doiTuong.HUYEN_DANG_KY_ID != doiTuongBO.HuyenDangKyId
                || doiTuong.XA_DANG_KY_ID != doiTuongBO.XaDangKyId)
            {
                thongbaoBus = new ThongBaoBusiness(this.context);
                // The first notice passes the old facility as both facility arguments. The second
                // goes from the old facility to the current CO_SO_ID. When no facility was found,
                // both calls carry the same pair. The casts require noiCu and CO_SO_ID to have
                // values.
                thongbaoBus.TaoThongBaoThayDoiDiaDiemTiem(userInfo.UserID, (int)noiCu, (int)noiCu, coso.TENCOSO, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
                thongbaoBus.TaoThongBaoThayDoiDiaDiemTiem(userInfo.UserID, (int)noiCu, (int)doiTuong.CO_SO_ID, coso.TENCOSO, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
            }

            // The registration audit entries are written after the notices. They use the same
            // ChangeDate and the same name-based logging as the home address.
            if (doiTuong.TINH_DANG_KY_ID != doiTuongBO.TinhDangKyId)
            {
                isDirty = true;
                TinhBusiness tinhBus = new TinhBusiness(this.context);
                // A null stored or input registration id is logged as string.Empty.
                string oldValue = doiTuong.TINH_DANG_KY_ID != null ? tinhBus.GetTenTinhByTinhID((int)doiTuong.TINH_DANG_KY_ID) : string.Empty;
                string newValue = doiTuongBO.TinhDangKyId != null ? tinhBus.GetTenTinhByTinhID(doiTuongBO.TinhDangKyId.Value) : string.Empty;

                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.TINH_DANG_KY_ID = doiTuongBO.TinhDangKyId;

            if (doiTuong.HUYEN_DANG_KY_ID != doiTuongBO.HuyenDangKyId)
            {
                isDirty = true;
                HuyenBusiness huyenBus = new HuyenBusiness(this.context);
                // A null district id on either side is logged as string.Empty instead of being
                // looked up.
                string oldValue = doiTuong.HUYEN_DANG_KY_ID != null ? huyenBus.GetTenHuyenByHuyenID((int)doiTuong.HUYEN_DANG_KY_ID) : string.Empty;
                string newValue = doiTuongBO.HuyenDangKyId != null ? huyenBus.GetTenHuyenByHuyenID(doiTuongBO.HuyenDangKyId.Value) : string.Empty;

                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.HUYEN_DANG_KY_ID = doiTuongBO.HuyenDangKyId;

            if (doiTuong.XA_DANG_KY_ID != doiTuongBO.XaDangKyId)
            {
                isDirty = true;
                XaBusiness xaBus = new XaBusiness(this.context);
                // Commune names are looked up only for sides that have an id. A missing side is
                // logged as string.Empty.
                string oldValue = doiTuong.XA_DANG_KY_ID != null ? xaBus.GetTenXaByXaID((int)doiTuong.XA_DANG_KY_ID) : string.Empty;
                string newValue = doiTuongBO.XaDangKyId != null ? xaBus.GetTenXaByXaID(doiTuongBO.XaDangKyId.Value) : string.Empty;

                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.XA_DANG_KY_ID = doiTuongBO.XaDangKyId;

            if (doiTuong.THON_AP_DANG_KY_ID != doiTuongBO.ThonApDangKyId)
            {
                isDirty = true;
                ThonApBusiness thonBus = new ThonApBusiness(this.context);
                // The registration hamlet is audited and stored, but it does not take part in the
                // facility lookup or the move-notice check above.
                string oldValue = doiTuong.THON_AP_DANG_KY_ID.HasValue ? thonBus.GetTenThonByThonID(doiTuong.THON_AP_DANG_KY_ID.Value) : string.Empty;
                string newValue = doiTuongBO.ThonApDangKyId.HasValue ? thonBus.GetTenThonByThonID(doiTuongBO.ThonApDangKyId.Value) : string.Empty;

                DAL.Mongo.DATA_AUDIT audit = new DAL.Mongo.DATA_AUDIT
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
                DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT> repoDataAudit = new DAL.Mongo.MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
                await repoDataAudit.Collection.InsertOneAsync(audit);
            }
            doiTuong.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;


            //Phần thực thi chính
            doiTuong.IS_ACTIVE = 0;
            // NGAY_SUA takes a fresh DateTime.Now rather than ChangeDate, so it can be later than
            // the audit timestamps by the time spent on the awaited inserts.
            doiTuong.NGAY_SUA = DateTime.Now;
            doiTuong.NGUOI_SUA = userInfo.UserID;
            // All field changes reach the store only through this single Update and Save. Until
            // here everything has been done on the in-memory entity, while the audit entries and
            // notices have already been written.
            base.repository.Update(doiTuong);
            base.repository.Save();

            // Cập nhật sms theo dõi theo điều kiện nếu có thay đổi
            if (isUpdateSms)
            {
                // Runs only after Save returns, and only when the name or birth date changed. A
                // failure while saving skips the rebuild, and the exception reaches the caller.
                Business.DichVuTinNhan.LichNhanTinOrcBusiness lntBusiness = new Business.DichVuTinNhan.LichNhanTinOrcBusiness();
                DichVuDangKyBusiness dvBus = new DichVuDangKyBusiness(this.context);
                List<DichVuDangKyBO> ds = dvBus.GetDsDichVuDangKyByDoiTuongId(doiTuong.DOI_TUONG_2_ID);
                // A null or empty list of registered services means there is nothing to rebuild.
                if (ds != null && ds.Count > 0)
                {
                    foreach (DichVuDangKyBO dangkyItem in ds)
                    {
                        // Each rebuild is awaited in turn. An exception stops the loop and
                        // propagates, leaving the remaining services unprocessed even though the
                        // record is already saved.
                        await lntBusiness.SinhLaiLichNhanTin(dangkyItem.DICH_VU_DANG_KY_ID);
                    }
                }
            }

            // Only the Elasticsearch sync is guarded. If it throws, the error is logged through
            // log and swallowed, so the method still completes normally with the record saved.
            try
            {
                Business.Elasticsearch.ElasticsearchBusiness svBusiness = new Business.Elasticsearch.ElasticsearchBusiness();
                svBusiness.CovidDongBoTheoDoiTuong(doiTuong.DOI_TUONG_2_ID);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

    }
}
