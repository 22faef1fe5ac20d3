/*
 * Compares the stored subject record with its edited form and writes one Mongo audit document for
 * each field that differs. Each document records the old and new display values, the user, the
 * user's organisation and one shared timestamp. The checks run in a fixed order: name, birth date,
 * contact and card numbers, ethnicity, home and registration places, tetanus fields and carer
 * code, then the mother, father and guardian, taken from the edited carer list. Ethnicity and
 * place ids are turned into names through lookup businesses built on this class's context.
 * doiTuong must still hold the values from before the edit, because it supplies every OLD_VALUE.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.NiisBO;
using DAL.Mongo;
using Model;
using Model.TCMR;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Serialization;
using DoiTuongBO = Business.CommonBusiness.NiisBO.DoiTuongBO;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;

namespace Business.Business.NiisBusiness
{
    public partial class NiisDoiTuongBusiness : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Compares the stored subject with the edited business object field by field and inserts
        /// one DATA_AUDIT document per differing field. Returns true if at least one entry was
        /// written. Both doiTuong and doiTuongBO must be non-null, and doiTuongBO.DS_NGUOI_CHAM_SOC
        /// must be non-null because the parent sections query it.
        /// </summary>
        public async Task<bool> GhiLogTacDongDuLieuDoiTuong(DOI_TUONG_2 doiTuong, DoiTuongBO doiTuongBO, UserInfoBO userInfo)
        {
            // Each branch sets this before its insert runs, and nothing sets it back to false. It
            // records that some difference was found, not how many: one changed field and ten
            // changed fields both return true.
            bool isDirty = false;
            // One timestamp is taken up front so every entry from a single call carries the same
            // CHANGED_DATE, which lets them be grouped as one edit.
            DateTime ChangeDate = DateTime.Now;
            // These are declared once and reassigned section by section, so each value must be set
            // just before the check that reads it. A check moved above its assignment would
            // compare against the previous person's value.
            string hoTenMe, tenCSY, tenBo, hoTenNguoiBaoHo, mailCSY;
            // These are nullable because a carer may be missing or may have no birth year. The
            // lifted != below treats null as a value of its own, distinct from any year.
            int? namSinhMe, namSinhBo, namSinhNguoiBaoHo;

            // The edited name is trimmed only for the comparison, so a change made only of leading
            // or trailing spaces writes no entry. When there is a real change, NEW_VALUE stores
            // the untrimmed text. doiTuongBO.HO_TEN must not be null, or Trim throws.
            if (doiTuong.HO_TEN != doiTuongBO.HO_TEN.Trim())
            {
                // Each changed field sets the flag again before its entry is built and inserted,
                // so the flag does not depend on the insert succeeding.
                isDirty = true;
                // ROW_ID ties the entry to the subject's primary id. CHANGED_TABLE and
                // CHANGED_COLUMN name the stored column, and CHANGED_COLUMN_DISPLAY_NAME carries
                // the Vietnamese label. OLD_VALUE always comes from the stored record and
                // NEW_VALUE from the edited object.
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "HO_TEN",
                    CHANGED_COLUMN_DISPLAY_NAME = "Họ và tên",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.HO_TEN,
                    NEW_VALUE = doiTuongBO.HO_TEN
                };
                // A new repository is created for every entry, and no instance is shared between
                // branches.
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                // Inserts are awaited one after another. If one throws, the entries already
                // inserted stay written, the later fields are not checked, and no result is
                // returned.
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // The birth date is compared as text in dd/MM/yyyy form, so the time part of the
            // stored value is ignored. doiTuongBO.NGAY_SINH must use the same form, for example
            // "05/03/2020". In a custom .NET format the "/" becomes the current culture's date
            // separator. NGAY_SINH on the stored record must have a value, or .Value throws.
            if (!doiTuong.NGAY_SINH.Value.ToString("dd/MM/yyyy").Equals(doiTuongBO.NGAY_SINH, StringComparison.CurrentCulture))
            {
                // If the edited date string is null, Equals returns false, so an entry is written
                // with a null NEW_VALUE.
                isDirty = true;
                // OLD_VALUE is formatted with the same pattern the comparison used, so the two
                // logged strings differ exactly as the check saw them.
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NGAY_SINH",
                    CHANGED_COLUMN_DISPLAY_NAME = "Ngày sinh",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.NGAY_SINH.Value.ToString("dd/MM/yyyy"),
                    NEW_VALUE = doiTuongBO.NGAY_SINH
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                // Unlike the name, the edited birth date is logged as given, with no trimming.
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // This two-sided check writes an entry when exactly one side is null, or when both are
            // set and differ under ordinal Equals. Both null writes nothing. The same pattern is
            // used for the ID number, the insurance card and the parent and guardian text fields
            // below.
            if ((doiTuong.SO_DIEN_THOAI != null && !doiTuong.SO_DIEN_THOAI.Equals(doiTuongBO.SO_DIEN_THOAI)) || (doiTuongBO.SO_DIEN_THOAI != null && !doiTuongBO.SO_DIEN_THOAI.Equals(doiTuong.SO_DIEN_THOAI)))
            {
                // For example, a stored "0912" with an edited null writes an entry whose NEW_VALUE
                // is null. A stored null with an edited "" also writes one, because the second
                // test sees a non-null edited value that does not equal null.
                isDirty = true;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "SO_DIEN_THOAI",
                    CHANGED_COLUMN_DISPLAY_NAME = "Số điện thoại",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.SO_DIEN_THOAI,
                    NEW_VALUE = doiTuongBO.SO_DIEN_THOAI
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // The stored MA_DINH_DANH is compared with the edited CMND. The column names differ,
            // but they hold the same value.
            if ((doiTuong.MA_DINH_DANH != null && !doiTuong.MA_DINH_DANH.Equals(doiTuongBO.CMND)) 
                || (doiTuongBO.CMND != null && !doiTuongBO.CMND.Equals(doiTuong.MA_DINH_DANH)))
            {
                // The entry is labelled with the stored column MA_DINH_DANH, even though the new
                // value is read from the edited CMND property.
                isDirty = true;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "MA_DINH_DANH",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.MA_DINH_DANH,
                    NEW_VALUE = doiTuongBO.CMND
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // Both directions use ordinal Equals, which is case-sensitive, so a card number that
            // differs only in letter case still writes an entry.
            if ((doiTuong.THE_BHYT != null && !doiTuong.THE_BHYT.Equals(doiTuongBO.THE_BHYT)) 
                || (doiTuongBO.THE_BHYT != null && !doiTuongBO.THE_BHYT.Equals(doiTuong.THE_BHYT)))
            {
                isDirty = true;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "THE_BHYT",
                    CHANGED_COLUMN_DISPLAY_NAME = "Thẻ BHYT",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.THE_BHYT,
                    NEW_VALUE = doiTuongBO.THE_BHYT
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }

            // Ethnicity is compared by id, but the log records names looked up through
            // DanTocBusiness. A null id on either side logs an empty string. The edited id is cast
            // to short for the lookup.
            if (doiTuong.DAN_TOC_ID != doiTuongBO.DAN_TOC_ID)
            {
                // The lookup business is created only when the ids differ, so unchanged ethnicity
                // makes no name lookup at all.
                isDirty = true;
                // The lookup business is given this class's context, so it resolves names through
                // the same context as the rest of this business.
                DanTocBusiness danTocBusiness = new DanTocBusiness(context);
                // TEN_DAN_TOC is read directly from the lookup result, so the stored id must
                // resolve to an ethnic group for its name to be logged.
                string oldValue = doiTuong.DAN_TOC_ID != null ? danTocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID.Value).TEN_DAN_TOC : string.Empty;
                // For example, a change from a stored id to null logs the old group's name as
                // OLD_VALUE and an empty NEW_VALUE.
                string newValue = doiTuongBO.DAN_TOC_ID != null ? danTocBusiness.GetDanTocById((short)doiTuongBO.DAN_TOC_ID.Value).TEN_DAN_TOC : string.Empty;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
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
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // Home-address ids are compared directly. The log stores the province, district or
            // commune names resolved from each id, not the ids.
            if (doiTuong.TINH_ID != doiTuongBO.HO_KHAU_TINH_ID)
            {
                // A move to another home province writes one entry holding the two province names.
                // The district and commune are checked on their own below, so moving a whole
                // address writes up to three entries, all with the same CHANGED_DATE.
                isDirty = true;
                TinhBusiness tinhBusiness = new TinhBusiness(context);
                // The stored TINH_ID is passed to the lookup without a null check. The
                // registration ids below are checked for null and cast to int first.
                string oldValue = tinhBusiness.GetTenTinhByTinhID(doiTuong.TINH_ID);
                // The edited id is passed as it stands, and whatever the lookup returns for it
                // becomes NEW_VALUE.
                string newValue = tinhBusiness.GetTenTinhByTinhID(doiTuongBO.HO_KHAU_TINH_ID);
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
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
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // The district follows the same pattern as the province: it is compared by id and
            // logged by name, and it is checked whether or not the province changed.
            if (doiTuong.HUYEN_ID != doiTuongBO.HO_KHAU_HUYEN_ID)
            {
                isDirty = true;
                HuyenBusiness huyenBusiness = new HuyenBusiness(context);
                // The stored district id, like the stored province id, goes to the lookup with no
                // null guard.
                string oldValue = huyenBusiness.GetTenHuyenByHuyenID(doiTuong.HUYEN_ID);
                string newValue = huyenBusiness.GetTenHuyenByHuyenID(doiTuongBO.HO_KHAU_HUYEN_ID);
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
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
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // The commune check uses the same pattern and is likewise independent of the two
            // checks above.
            if (doiTuong.XA_ID != doiTuongBO.HO_KHAU_XA_ID)
            {
                isDirty = true;
                XaBusiness xaBusiness = new XaBusiness(context);
                string oldValue = xaBusiness.GetTenXaByXaID(doiTuong.XA_ID);
                string newValue = xaBusiness.GetTenXaByXaID(doiTuongBO.HO_KHAU_XA_ID);
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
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
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // The stored dose count is compared with SO_MUI_UVSS_ME_TIEM from the edited object. A
            // null count on either side logs an empty string.
            if (doiTuong.SO_MUI_UV_DA_TIEM != doiTuongBO.SO_MUI_UVSS_ME_TIEM)
            {
                // CHANGED_COLUMN records the stored column name SO_MUI_UV_DA_TIEM, not the edited
                // property SO_MUI_UVSS_ME_TIEM.
                isDirty = true;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "SO_MUI_UV_DA_TIEM",
                    CHANGED_COLUMN_DISPLAY_NAME = "Số mũi uốn ván đã tiêm",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.SO_MUI_UV_DA_TIEM != null ? doiTuong.SO_MUI_UV_DA_TIEM.ToString() : "",
                    NEW_VALUE = doiTuongBO.SO_MUI_UVSS_ME_TIEM != null ? doiTuongBO.SO_MUI_UVSS_ME_TIEM.ToString() : ""
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // The registration-address ids are compared against the edited TAM_TRU ids.
            if (doiTuong.TINH_DANG_KY_ID != doiTuongBO.TAM_TRU_TINH_ID)
            {
                // Registration entries carry "Đăng ký tiêm" in the display name. That is what
                // separates them from the home-address entries, which name the same table.
                isDirty = true;
                // A fresh TinhBusiness is created here even if the home-province branch already
                // made one, because that variable is scoped to its own block.
                TinhBusiness tinhBusiness = new TinhBusiness(context);
                // A null stored registration id logs an empty string. The same holds for the
                // district and commune checks that follow.
                string oldValue = doiTuong.TINH_DANG_KY_ID != null ? tinhBusiness.GetTenTinhByTinhID((int)doiTuong.TINH_DANG_KY_ID) : string.Empty;
                // The edited registration id is passed without the null guard that the stored id
                // gets on the line above.
                string newValue = tinhBusiness.GetTenTinhByTinhID(doiTuongBO.TAM_TRU_TINH_ID);
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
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
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            if (doiTuong.HUYEN_DANG_KY_ID != doiTuongBO.TAM_TRU_HUYEN_ID)
            {
                isDirty = true;
                HuyenBusiness huyenBusiness = new HuyenBusiness(context);
                // The stored registration district is null-checked and cast to int before the
                // lookup. The home district check above passes HUYEN_ID directly.
                string oldValue = doiTuong.HUYEN_DANG_KY_ID != null ? huyenBusiness.GetTenHuyenByHuyenID((int)doiTuong.HUYEN_DANG_KY_ID) : string.Empty;
                string newValue = huyenBusiness.GetTenHuyenByHuyenID(doiTuongBO.TAM_TRU_HUYEN_ID);
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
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
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            if (doiTuong.XA_DANG_KY_ID != doiTuongBO.TAM_TRU_XA_ID)
            {
                isDirty = true;
                XaBusiness xaBusiness = new XaBusiness(context);
                // The stored registration commune gets the same null guard and int cast as the
                // registration province and district.
                string oldValue = doiTuong.XA_DANG_KY_ID != null ? xaBusiness.GetTenXaByXaID((int)doiTuong.XA_DANG_KY_ID) : string.Empty;
                string newValue = xaBusiness.GetTenXaByXaID(doiTuongBO.TAM_TRU_XA_ID);
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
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
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // The raw values are compared, but the log only shows 1 as "Có" and anything else as
            // "Không". So null versus 0 writes an entry whose old and new text are both "Không".
            if (doiTuong.TRE_DUOC_BAO_VE_UVSS != doiTuongBO.TRE_DUOC_BAO_VE_UVSS)
            {
                isDirty = true;
                // A null value fails the == 1 test as well, so it shows as "Không", the same as 0
                // or any other number.
                string oldValue = doiTuong.TRE_DUOC_BAO_VE_UVSS != null && doiTuong.TRE_DUOC_BAO_VE_UVSS == 1 ? "Có" : "Không";
                string newValue = doiTuongBO.TRE_DUOC_BAO_VE_UVSS != null && doiTuongBO.TRE_DUOC_BAO_VE_UVSS == 1 ? "Có" : "Không";
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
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
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // The raw codes are compared with lifted !=. Null against 1 writes an entry, and null
            // against null writes nothing.
            if(doiTuong.NGUOI_CHAM_SOC != doiTuongBO.NGUOI_CHAM_SOC)
            {
                isDirty = true;
                // Code 2 maps to "Bố", 1 to "Mẹ", and null or any other value to "Khác". A change
                // from 3 to null is therefore logged as "Khác" to "Khác".
                string oldValue = doiTuong.NGUOI_CHAM_SOC != null && doiTuong.NGUOI_CHAM_SOC == 2 ? "Bố" : doiTuong.NGUOI_CHAM_SOC != null && doiTuong.NGUOI_CHAM_SOC == 1 ? "Mẹ" : "Khác";
                string newValue = doiTuongBO.NGUOI_CHAM_SOC != null && doiTuongBO.NGUOI_CHAM_SOC == 2 ? "Bố" : doiTuongBO.NGUOI_CHAM_SOC != null && doiTuongBO.NGUOI_CHAM_SOC == 1 ? "Mẹ" : "Khác";
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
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
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            #region Mẹ
            // Only the first carer with the mother relation is used; any further matches are
            // ignored. With no match, the name becomes "" rather than null. A stored null TEN_ME
            // then still logs an entry from null to "", because "" does not equal null.
            NGUOI_CHAM_SOC me = doiTuongBO.DS_NGUOI_CHAM_SOC.Where(x => x.QUAN_HE != null && x.QUAN_HE == (int)QuanHe.ME).FirstOrDefault();
            // If the matched mother has a null HO_TEN, hoTenMe becomes null rather than "". Then
            // only the stored-side test can write an entry.
            hoTenMe = me != null ? me.HO_TEN : "";
            // For example, a stored mother's name with no mother in the edited list gives hoTenMe
            // as "". The first test is then true, and the entry keeps the old name with an empty
            // NEW_VALUE.
            if ((doiTuong.TEN_ME != null && !doiTuong.TEN_ME.Equals(hoTenMe, StringComparison.CurrentCulture)) 
                || (hoTenMe != null && !hoTenMe.Equals(doiTuong.TEN_ME)))
            {
                isDirty = true;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TEN_ME",
                    CHANGED_COLUMN_DISPLAY_NAME = "Họ tên Mẹ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.TEN_ME,
                    NEW_VALUE = hoTenMe
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // The nullable years are compared with lifted !=, so null against null writes nothing,
            // and null against 1990 does write an entry.
            namSinhMe = me == null ? null : me.NAM_SINH;
            if (doiTuong.NAM_SINH_ME != namSinhMe)
            {
                isDirty = true;
                // ToString on the nullable year gives its digits, so 1990 is logged as "1990" and
                // a missing year as an empty string.
                string oldValue = doiTuong.NAM_SINH_ME != null ? doiTuong.NAM_SINH_ME.ToString() : string.Empty;
                string newValue = namSinhMe != null ? namSinhMe.ToString() : string.Empty;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NAM_SINH_ME",
                    CHANGED_COLUMN_DISPLAY_NAME = "Năm sinh mẹ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // tenCSY and mailCSY are reused as scratch variables. Here they hold the mother's
            // phone and ID number, and later the father's and guardian's values.
            tenCSY = me != null ? me.SO_DIEN_THOAI : null;
            // The stored-side check uses current-culture comparison, while the reverse check uses
            // ordinal Equals. Values equal under one rule but not the other still write an entry.
            if ((doiTuong.DIEN_THOAI_ME != null && !doiTuong.DIEN_THOAI_ME.Equals(tenCSY, StringComparison.CurrentCulture))
                || (tenCSY != null && !tenCSY.Equals(doiTuong.DIEN_THOAI_ME)))
            {
                isDirty = true;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIEN_THOAI_ME",
                    CHANGED_COLUMN_DISPLAY_NAME = "Điện thoại mẹ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.DIEN_THOAI_ME,
                    NEW_VALUE = tenCSY
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // Unlike the mother's name, a missing mother leaves the phone and the ID number null.
            // So a stored null with no mother writes nothing for these two fields.
            mailCSY = me != null ? me.CMND : null;
            if ((doiTuong.CMT_ME != null && !doiTuong.CMT_ME.Equals(mailCSY, StringComparison.CurrentCulture))
                || (mailCSY != null && !mailCSY.Equals(doiTuong.CMT_ME)))
            {
                isDirty = true;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "CMT_ME",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD Mẹ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.CMT_ME,
                    NEW_VALUE = mailCSY
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            #endregion
            #region Bố
            // The father is found the same way as the mother: the first carer with the father
            // relation. A missing father gives an empty name.
            NGUOI_CHAM_SOC bo = doiTuongBO.DS_NGUOI_CHAM_SOC.Where(x => x.QUAN_HE != null && x.QUAN_HE == (int)QuanHe.BO).FirstOrDefault();
            // The father's name defaults to "" like the mother's. A stored null father name with
            // no father in the list therefore still writes an entry from null to "".
            tenBo = bo != null ? bo.HO_TEN : "";
            if ((doiTuong.TEN_BO != null && !doiTuong.TEN_BO.Equals(tenBo, StringComparison.CurrentCulture))
                || (tenBo != null && !tenBo.Equals(doiTuong.TEN_BO)))
            {
                isDirty = true;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TEN_BO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tên Bố",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.TEN_BO,
                    NEW_VALUE = tenBo
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // A father with no birth year and no father at all both give null here. With a stored
            // null year, neither case writes an entry.
            namSinhBo = bo != null ? bo.NAM_SINH : null;
            if (doiTuong.NAM_SINH_BO != namSinhBo)
            {
                isDirty = true;
                string oldValue = doiTuong.NAM_SINH_BO != null ? doiTuong.NAM_SINH_BO.ToString() : string.Empty;
                string newValue = namSinhBo != null ? namSinhBo.ToString() : string.Empty;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NAM_SINH_BO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Năm sinh Bố",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // When there is no father, the phone defaults to "" rather than null. A stored null
            // DIEN_THOAI_BO then logs an entry from null to "", unlike the ID number below, which
            // defaults to null.
            mailCSY = bo != null ? bo.SO_DIEN_THOAI : "";
            // Both tests here use ordinal Equals, while the father's name check above uses
            // current-culture comparison on the stored side.
            if ((doiTuong.DIEN_THOAI_BO != null && !doiTuong.DIEN_THOAI_BO.Equals(mailCSY))
                || (mailCSY != null && !mailCSY.Equals(doiTuong.DIEN_THOAI_BO)))
            {
                isDirty = true;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIEN_THOAI_BO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Điện thoại Bố",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.DIEN_THOAI_BO,
                    NEW_VALUE = mailCSY
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // The father's ID number defaults to null, so no father plus a stored null CMT_BO
            // writes nothing.
            mailCSY = bo != null ? bo.CMND : null;
            if ((doiTuong.CMT_BO != null && !doiTuong.CMT_BO.Equals(mailCSY))
                || (mailCSY != null && !mailCSY.Equals(doiTuong.CMT_BO)))
            {
                isDirty = true;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "CMT_BO",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD Bố",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.CMT_BO,
                    NEW_VALUE = mailCSY
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            #endregion
            #region NGUOI_BAO_HO
            // For the guardian, all fields default to null when no carer has the other-guardian
            // relation. A stored null with no guardian therefore writes nothing.
            NGUOI_CHAM_SOC nguoiBaoHo = doiTuongBO.DS_NGUOI_CHAM_SOC.Where(x => x.QUAN_HE != null && x.QUAN_HE == (int)QuanHe.GIAM_HO_KHAC).FirstOrDefault();
            // Only the mother, father and other-guardian relations are read in this method, and
            // carers with any other relation are never logged. Unlike the parents' names, a
            // missing guardian gives a null name here.
            hoTenNguoiBaoHo = nguoiBaoHo != null ? nguoiBaoHo.HO_TEN : null;
            if ((doiTuong.TEN_NGUOI_BAO_HO != null && !doiTuong.TEN_NGUOI_BAO_HO.Equals(hoTenNguoiBaoHo))
                || (hoTenNguoiBaoHo != null && !hoTenNguoiBaoHo.Equals(doiTuong.TEN_NGUOI_BAO_HO)))
            {
                isDirty = true;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TEN_NGUOI_BAO_HO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tên người bảo hộ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.TEN_NGUOI_BAO_HO,
                    NEW_VALUE = hoTenNguoiBaoHo
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // As with the parents, the guardian's year goes through the lifted != compare, so a
            // guardian with no year counts as unchanged against a stored null.
            namSinhNguoiBaoHo = nguoiBaoHo != null ? nguoiBaoHo.NAM_SINH : null;
            if (doiTuong.NAM_SINH_NGUOI_BAO_HO != namSinhNguoiBaoHo)
            {
                isDirty = true;
                string oldValue = doiTuong.NAM_SINH_NGUOI_BAO_HO != null ? doiTuong.NAM_SINH_NGUOI_BAO_HO.ToString() : string.Empty;
                string newValue = namSinhNguoiBaoHo != null ? namSinhNguoiBaoHo.ToString() : string.Empty;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NAM_SINH_NGUOI_BAO_HO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Năm sinh người giám hộ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = oldValue,
                    NEW_VALUE = newValue
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // tenCSY now holds the guardian's phone, replacing the mother's phone it held earlier.
            tenCSY = nguoiBaoHo != null ? nguoiBaoHo.SO_DIEN_THOAI : null;
            if ((doiTuong.DIEN_THOAI_NGUOI_BAO_HO != null && !doiTuong.DIEN_THOAI_NGUOI_BAO_HO.Equals(tenCSY))
                || (tenCSY != null && !tenCSY.Equals(doiTuong.DIEN_THOAI_NGUOI_BAO_HO)))
            {
                isDirty = true;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIEN_THOAI_NGUOI_BAO_HO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Điện thoại người giám hộ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.DIEN_THOAI_NGUOI_BAO_HO,
                    NEW_VALUE = tenCSY
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            // mailCSY is set for the last time here, to the guardian's ID number, and it gets the
            // same null-defaulting two-sided check as the phone.
            mailCSY = nguoiBaoHo != null ? nguoiBaoHo.CMND : null;
            if ((doiTuong.CMT_NGUOI_BAO_HO != null && !doiTuong.CMT_NGUOI_BAO_HO.Equals(mailCSY))
                || (mailCSY != null && !mailCSY.Equals(doiTuong.CMT_NGUOI_BAO_HO)))
            {
                // This is the final check. Every earlier entry has already been inserted by the
                // time it runs, so a failure here leaves those entries written.
                isDirty = true;
                DATA_AUDIT data_audit_item = new DATA_AUDIT()
                {
                    ROW_ID = doiTuong.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "CMT_NGUOI_BAO_HO",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD Người giám hộ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = doiTuong.CMT_NGUOI_BAO_HO,
                    NEW_VALUE = mailCSY
                };
                MongoDbRepository<DATA_AUDIT> MongoRepository = new MongoDbRepository<DATA_AUDIT>();
                await MongoRepository.Collection.InsertOneAsync(data_audit_item);
            }
            #endregion

            // The result is true if any field differed, even if nothing else was saved.
            return isDirty;
        }
    }
}
