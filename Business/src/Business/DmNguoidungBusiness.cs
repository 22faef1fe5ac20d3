/*
 * Manages user accounts in DM_NGUOIDUNG: it creates, updates and soft-deletes them, hashes their
 * passwords with a per-account string stored in MAHOA_MK, looks them up, links them to API entries
 * and runs a two-step password reset. Account writes go through Entity Framework via the
 * repository and context, while most reads and link-table changes run hand-written Oracle SQL
 * through Dapper. When the SyncLDAP app setting is true, the two-argument Insert and Update,
 * Delete and DeleteNguoiDung first mirror the change to a directory account and stop with a
 * BusinessException if that fails. Most queries treat a row as live when IS_ACTIVE is 0, and both
 * delete methods set it to 1. The reset flow needs GetPasswordResetCode to store a code before
 * XacNhanQuenMatKhau can accept it.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.NiisBO;
using Business.CommonBusiness.TaiKhoan;
using Business.CommonHelper;
using Business.Exceptions;
using Dapper;
using DAL.Repository;
using NiisCore.Common;
using Oracle.ManagedDataAccess.Client;
using log4net;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Business.Business
{
    public class DmNguoidungBusiness : GenericBussiness<DM_NGUOIDUNG>
    {
        /// <summary>
        /// Used only by ThucHienMapCasId, to record a failed CAS_ID update.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger("DmNguoidungBusiness");
        /// <summary>
        /// Cached result of the SyncLDAP setting; it stays null until isSyncLDAP first reads
        /// configuration, so each instance reads the setting at most once.
        /// </summary>
        private bool? IsSyncLDAP;

        /// <summary>
        /// The base constructor gets null, and the repository is then replaced with a
        /// DmNguoidungRepository built on the given context, which defaults to null.
        /// </summary>
        public DmNguoidungBusiness(Entities context = null) : base(null)
        {
            this.repository = new DmNguoidungRepository(context);
        }

        private bool isSyncLDAP()
        {
            // Configuration is read only on the first call; later calls reuse the cached flag, so
            // an existing instance does not see a changed setting.
            if (!IsSyncLDAP.HasValue)
            {
                string setting = ConfigurationManager.AppSettings["SyncLDAP"];
                // The comparison ignores case, so "True" or "TRUE" turns sync on, while a missing
                // key or any other text such as "1" turns it off.
                IsSyncLDAP = (setting != null && setting.ToLower() == "true") ? true : false;
            }
            return IsSyncLDAP.Value ? true : false;
        }

        /// <summary>
        /// Creates the directory account first, with the password as given, and adds the row only
        /// if that succeeds; with sync off it goes straight to the base Insert. A failed directory
        /// call throws before anything is added to the database.
        /// </summary>
        public DM_NGUOIDUNG Insert(DM_NGUOIDUNG user, string MatKhau)
        {
            if (isSyncLDAP())
            {
                SyncLDAP.LdapHelper helper = new SyncLDAP.LdapHelper();
                DirectoryEntry directoryEntry = helper.createDirectoryEntry();
                if (!helper.CreateUser(user.TENDANGNHAP, MatKhau, directoryEntry, true))
                {
                    throw new BusinessException("Không tạo được tài khoản VPN");
                }
            }
            base.Insert(user);
            return user;
        }

        /// <summary>
        /// Before the base update, passes true as the third argument of UpdateUser only when
        /// TRANGTHAI is 1; a null TRANGTHAI becomes 0 through GetValueOrDefault and so passes
        /// false. MatKhau may be null or blank when the password is unchanged, and it is handed on
        /// as is.
        /// </summary>
        public DM_NGUOIDUNG Update(DM_NGUOIDUNG user, string MatKhau)
        {
            if (isSyncLDAP())
            {
                SyncLDAP.LdapHelper helper = new SyncLDAP.LdapHelper();
                DirectoryEntry directoryEntry = helper.createDirectoryEntry();
                if (!helper.UpdateUser(user.TENDANGNHAP, MatKhau, user.TRANGTHAI.GetValueOrDefault() == 1, directoryEntry))
                {
                    throw new BusinessException("Không cập nhật được tài khoản VPN");
                }
            }
            return base.Update(user);
        }
        /// <summary>
        /// Updates and saves in one call. On failure the caller receives a new plain Exception that
        /// carries only the original message, without the original type or inner exception.
        /// </summary>
        public void update(DM_NGUOIDUNG item)
        {
            try
            {
                repository.Update(item);
                repository.Save();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Soft delete. It accepts either an entity or a key that Find looks up, removes the
        /// directory account first when sync is on, then sets IS_ACTIVE to 1 and stamps NGAYSUA.
        /// Because the row keeps its nonzero id, Save(DM_NGUOIDUNG) takes its update branch. A
        /// directory failure throws before the row is touched.
        /// </summary>
        public override void Delete(object model)
        {
            DM_NGUOIDUNG existing = null;
            if (!(model is DM_NGUOIDUNG))
            {
                existing = this.Find(model);
            }
            else
            {
                existing = (DM_NGUOIDUNG)model;
            }
            if (isSyncLDAP())
            {
                SyncLDAP.LdapHelper helper = new SyncLDAP.LdapHelper();
                DirectoryEntry directoryEntry = helper.createDirectoryEntry();
                if (!helper.DeleteUser(existing.TENDANGNHAP, directoryEntry))
                {
                    throw new BusinessException("Không xóa được tài khoản VPN");
                }
            }
            existing.IS_ACTIVE = 1;
            existing.NGAYSUA = DateTime.Now;
            Save(existing);
        }
        /// <summary>
        /// Takes the same steps as Delete and also records the acting user's Username in NGUOISUA,
        /// so userInfo is dereferenced and must be supplied.
        /// </summary>
        public void DeleteNguoiDung(object model, UserInfoBO userInfo)
        {
            DM_NGUOIDUNG existing = null;
            if (!(model is DM_NGUOIDUNG))
            {
                existing = this.Find(model);
            }
            else
            {
                existing = (DM_NGUOIDUNG)model;
            }
            if (isSyncLDAP())
            {
                SyncLDAP.LdapHelper helper = new SyncLDAP.LdapHelper();
                DirectoryEntry directoryEntry = helper.createDirectoryEntry();
                if (!helper.DeleteUser(existing.TENDANGNHAP, directoryEntry))
                {
                    throw new BusinessException("Không xóa được tài khoản VPN");
                }
            }
            existing.IS_ACTIVE = 1;
            existing.NGAYSUA = DateTime.Now;
            existing.NGUOISUA = userInfo.Username;
            Save(existing);
        }
        /// <summary>
        /// Deletes the entities one at a time through Delete, each with its own directory call and
        /// save. If one throws, the entities before it stay deleted and the rest are left alone.
        /// </summary>
        public override void DeleteAll(List<DM_NGUOIDUNG> entities)
        {
            foreach (DM_NGUOIDUNG entity in entities)
            {
                this.Delete(entity);
            }
        }

        /// <summary>
        /// Chooses insert or update from the id alone: an entity with DM_NGUOIDUNG_ID 0 is
        /// inserted, any other value is updated, and the change is saved at once. Unlike the
        /// two-argument Insert and Update, it never touches the directory.
        /// </summary>
        public void Save(DM_NGUOIDUNG nguoidung)
        {
            try
            {
                if (nguoidung.DM_NGUOIDUNG_ID == 0)
                {
                    repository.Insert(nguoidung);
                }
                else
                {
                    repository.Update(nguoidung);
                }
                repository.Save();
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        public List<TypeBO> DonViList(UserInfoBO userInfo, int type)
        {
            List<TypeBO> list = new List<TypeBO>();
            return list;
        }

        /// <summary>
        /// Creates or edits an account from form data. ValidateForm runs first and requires MATKHAU
        /// of 8 to 100 characters on every call, edits included. The branch is chosen by the form's
        /// id, not by whether Find matched a row. A new account hashes MATKHAU, while an edit
        /// rehashes only when MATKHAUMOI is not blank.
        /// </summary>
        public void Save(NguoiDungBO NguoiDungBO)
        {
            ValidateForm(NguoiDungBO);

            string valueHash = "";
            DM_NGUOIDUNG entity = Find(NguoiDungBO.DM_NGUOIDUNG_ID);
            if (entity == null)
            {
                entity = new DM_NGUOIDUNG();
            }
            if (NguoiDungBO != null)
            {
                // The login name is trimmed here, after ValidateForm has checked its trimmed form
                // against the character rule.
                entity.TENDANGNHAP = NguoiDungBO.TENDANGNHAP.Trim();
                entity.TRANGTHAI = NguoiDungBO.TRANGTHAI;
                if (NguoiDungBO.DIENTHOAI != null) { entity.DIENTHOAI = NguoiDungBO.DIENTHOAI.Trim(); }
                else { entity.DIENTHOAI = NguoiDungBO.DIENTHOAI; }
                if (NguoiDungBO.EMAIL != null) { entity.EMAIL = NguoiDungBO.EMAIL.Trim(); }
                else { entity.EMAIL = NguoiDungBO.EMAIL; }
                entity.COSO_ID = NguoiDungBO.COSO_ID;
                entity.DM_VAITRO_ID = NguoiDungBO.DM_VAITRO_ID;
                // Every save through this method leaves the row live, including a row that was
                // marked deleted.
                entity.IS_ACTIVE = 0;
                //Tạo
                if (NguoiDungBO.DM_NGUOIDUNG_ID == 0)
                {
                    // A new account gets its own MAHOA_MK string, which is appended to the trimmed
                    // password before hashing with SHA256. THUAT_TOAN records the algorithm so
                    // that ThayDoiMatKhau can later rehash the same way. Insert receives the
                    // unhashed trimmed password only for the directory account.
                    valueHash = MaHoaMatKhau.GenerateRandomString(5);
                    entity.MAHOA_MK = valueHash;
                    entity.THUAT_TOAN = Constant.THUAT_TOAN.SHA256;
                    entity.MATKHAU = MaHoaMatKhau.Encode_Data(NguoiDungBO.MATKHAU.Trim() + valueHash, Constant.THUAT_TOAN.SHA256);
                    this.Insert(entity, NguoiDungBO.MATKHAU.Trim());

                }
                //Cập nhật
                if (NguoiDungBO.DM_NGUOIDUNG_ID != 0)
                {
                    if (!string.IsNullOrWhiteSpace(NguoiDungBO.MATKHAUMOI))
                    {
                        // On an edit, a non-blank MATKHAUMOI replaces both the MAHOA_MK string and
                        // the hash. When MATKHAUMOI is blank the stored hash stays, and Update
                        // still calls the directory with the blank value.
                        valueHash = MaHoaMatKhau.GenerateRandomString(5);
                        entity.MAHOA_MK = valueHash;
                        entity.THUAT_TOAN = Constant.THUAT_TOAN.SHA256;
                        entity.MATKHAU = MaHoaMatKhau.Encode_Data(NguoiDungBO.MATKHAUMOI.Trim() + valueHash, Constant.THUAT_TOAN.SHA256);
                    }
                    Update(entity, NguoiDungBO.MATKHAUMOI);

                }
                // Reached after either branch, so the base Save runs once whether the account was
                // inserted or updated.
                this.Save();
            }

        }

        /// <summary>
        /// Returns the GIA_TRI of the TAO_TK_QLTHI config row whose MA_CAU_HINH is "01" for
        /// loaitruong 1 or "02" for loaitruong 2. Any other loaitruong returns an empty string,
        /// while a matching loaitruong with no config row returns null from FirstOrDefault.
        /// </summary>
        public string getCauHinhVaiTro(int loaitruong)
        {
            string returnValue = "";
            if (loaitruong == 1)
            {
                returnValue = GetBusiness<CauhinhHethongBusiness>().All.Where(o => o.LOAI_CAU_HINH == "TAO_TK_QLTHI" && o.MA_CAU_HINH == "01").Select(o => o.GIA_TRI).FirstOrDefault();
            }
            if (loaitruong == 2)
            {
                returnValue = GetBusiness<CauhinhHethongBusiness>().All.Where(o => o.LOAI_CAU_HINH == "TAO_TK_QLTHI" && o.MA_CAU_HINH == "02").Select(o => o.GIA_TRI).FirstOrDefault();
            }
            return returnValue;
        }

        /// <summary>
        /// A case-insensitive check among live rows only. A nonzero NguoiDungId leaves that account
        /// out, so editing user 12 without changing its name gives false. With 0, every live row
        /// counts, as for a new account.
        /// </summary>
        public bool isTenDangNhapExist(string TenDangNhap, decimal NguoiDungId = 0)
        {
            bool returnValue = false;
            System.Collections.Generic.IEnumerable<DM_NGUOIDUNG> dm_nguoidung = null;
            if (NguoiDungId != 0)
            {
                dm_nguoidung = this.All.Where(o => (o.TENDANGNHAP.ToLower().Equals(TenDangNhap.ToLower())) && o.DM_NGUOIDUNG_ID != NguoiDungId && (int?)(o.IS_ACTIVE) == (int?)(0));
            }
            else
            {
                dm_nguoidung = this.All.Where(o => (o.TENDANGNHAP.ToLower().Equals(TenDangNhap.ToLower())) && (int?)(o.IS_ACTIVE) == (int?)(0));
            }
            if (dm_nguoidung.Any())
            {
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Throws a BusinessException at the first rule that fails; when every rule holds it
        /// returns normally and changes nothing.
        /// </summary>
        public void ValidateForm(NguoiDungBO NguoiDungBO)
        {
            // Allows only ASCII letters, digits and underscore. The "*" would accept an empty
            // string, but the empty check below runs first and rejects it.
            var regex = new Regex("^[a-zA-Z0-9_]*$");
            var regexdigit = new Regex("^[0-9.]+$");
            if (string.IsNullOrEmpty(NguoiDungBO.TENDANGNHAP))
            {
                throw new BusinessException("Bạn chưa nhập Tên đăng nhập");
            }

            if (!string.IsNullOrEmpty(NguoiDungBO.TENDANGNHAP) && !regex.IsMatch(NguoiDungBO.TENDANGNHAP.Trim()))
            {
                throw new BusinessException("Tên đăng nhập không được chứa kí tự đặc biệt");
            }
            // Length is checked on the untrimmed name, while the character check above used the
            // trimmed one.
            if (NguoiDungBO.TENDANGNHAP.Length > 50)
            {
                throw new BusinessException("Tên đăng nhập không được quá 50 kí tự");
            }


            // The bounds are inclusive: 8 and 100 characters pass, while 7 and 101 fail. A null or
            // empty password skips this check and is rejected just below.
            if (!string.IsNullOrEmpty(NguoiDungBO.MATKHAU))
            {
                if (NguoiDungBO.MATKHAU.Length > 100 || NguoiDungBO.MATKHAU.Length < 8)
                {
                    throw new BusinessException("Mật khẩu phải lớn hơn 7 và nhỏ hơn 100 ký tự");
                }
            }
            if (string.IsNullOrEmpty(NguoiDungBO.MATKHAU))
            {
                throw new BusinessException("Bạn chưa nhập mật khẩu");
            }


            // The phone number is optional. When given, its trimmed form must contain only digits
            // and dots and be at least 10 long, while the 20-character limit applies to the
            // untrimmed text. For example, " 0912.345.678 " passes because its trimmed form has 12
            // characters.
            if (!string.IsNullOrEmpty(NguoiDungBO.DIENTHOAI))
            {
                if (!regexdigit.IsMatch(NguoiDungBO.DIENTHOAI.Trim()))
                {
                    throw new BusinessException("Số điện thoại nhập sai định dạng");
                }
                if (NguoiDungBO.DIENTHOAI.Trim().Length < 10)
                {
                    throw new BusinessException("Điện thoại phải nhập ít nhất 10 kí tự");
                }
                if (NguoiDungBO.DIENTHOAI.Length > 20)
                {
                    throw new BusinessException("Số điện thoại không được nhập quá 20 kí tự");
                }
            }
        }

        /// <summary>
        /// An admin password reset. Unlike Save(NguoiDungBO) it skips ValidateForm, so no length
        /// rule applies to the new password here. A non-blank MATKHAUMOI gets a new MAHOA_MK string
        /// and hash and sets DOI_MAT_KHAU to 0, while a blank one leaves the hash as it is. The
        /// two-argument Update then calls the directory when sync is on.
        /// </summary>
        public void SaveResetMK(NguoiDungBO nguoidungBO)
        {
            if (nguoidungBO != null)
            {
                DM_NGUOIDUNG entity = Find(nguoidungBO.DM_NGUOIDUNG_ID);
                if (entity.DM_NGUOIDUNG_ID != 0)
                {
                    string valueHash = "";
                    if (!string.IsNullOrWhiteSpace(nguoidungBO.MATKHAUMOI))
                    {
                        valueHash = MaHoaMatKhau.GenerateRandomString(5);
                        entity.MAHOA_MK = valueHash;
                        entity.THUAT_TOAN = Constant.THUAT_TOAN.SHA256;
                        entity.MATKHAU = MaHoaMatKhau.Encode_Data(nguoidungBO.MATKHAUMOI.Trim() + valueHash, Constant.THUAT_TOAN.SHA256);
                        entity.DOI_MAT_KHAU = 0;
                    }

                    Update(entity, nguoidungBO.MATKHAUMOI);
                    this.Save();
                }
            }
        }
        /// <summary>
        /// Returns null rather than an empty list when the facility has no live account, so callers
        /// must check for null.
        /// </summary>
        public List<DM_NGUOIDUNG> GetListByCoSoID(decimal CoSoTiemID)
        {
            List<DM_NGUOIDUNG> query = this.All.Where(o => (int?)(o.IS_ACTIVE) == (int?)(0)
                                                                && o.COSO_ID == CoSoTiemID
                                                     ).ToList();
            if (query.Count > 0)
            {
                return query;
            }
            return null;
        }
        /// <summary>
        /// Matches the login name regardless of case by upper-casing both sides, and takes the
        /// first live row; the result is null when nothing matches.
        /// </summary>
        public DM_NGUOIDUNG GetNguoiDungByTenDangNhap(string tenDangNhap)
        {
            return context.DM_NGUOIDUNG.Where(o => o.TENDANGNHAP.ToUpper().Equals(tenDangNhap.ToUpper())
                                                     && o.IS_ACTIVE == 0).FirstOrDefault();
        }

        /// <summary>
        /// The stored time comes from the database's SYSDATE, which is the database server's clock
        /// rather than this application's. The statement runs directly through the context without
        /// loading the entity.
        /// </summary>
        public void CapNhatThoiGianDangNhapGanNhat(decimal DmNguoiDungID)
        {
            string queryUpdate = @"UPDATE DM_NGUOIDUNG SET LAST_LOGIN_DATE = SYSDATE
                                WHERE DM_NGUOIDUNG_ID = :pDM_NGUOIDUNG_ID";
            List<OracleParameter> queryParams = new List<OracleParameter>();
            queryParams.Add(new OracleParameter("pDM_NGUOIDUNG_ID", DmNguoiDungID));

            this.context.Database.ExecuteSqlCommand(queryUpdate, queryParams.ToArray());
        }
        /// <summary>
        /// Returns one live account of the facility. The SQL has no ORDER BY, so when several rows
        /// match, the database decides which one comes back.
        /// </summary>
        public DM_NGUOIDUNG GetByCoSoId(decimal CoSoId)
        {
            DynamicParameters p = new DynamicParameters();
            string sql = @"SELECT * FROM DM_NGUOIDUNG 
                         WHERE is_active = 0 and coso_id = :coso_id";
            p.Add("coso_id", CoSoId);
            return this.QueryFirst<DM_NGUOIDUNG>(sql, p, null, null, CommandType.Text);
        }
        /// <summary>
        /// Looks up the id among live rows only, so a soft-deleted account is not returned.
        /// </summary>
        public DM_NGUOIDUNG GetByUserId(decimal UserId)
        {
            DynamicParameters p = new DynamicParameters();
            string sql = @"SELECT * FROM DM_NGUOIDUNG 
                         WHERE is_active = 0 and DM_NGUOIDUNG_ID = :user_id";
            p.Add("user_id", UserId);
            return this.QueryFirst<DM_NGUOIDUNG>(sql, p, null, null, CommandType.Text);
        }
        /// <summary>
        /// Lists the live API groups sorted by TEN_NHOM.
        /// </summary>
        public List<DmNhomApiBO> GetAllNhomApi()
        {
            string sql = string.Empty;
            var result = new List<DmNhomApiBO>();
            sql = @"SELECT NHOM_ID,
                                TEN_NHOM,
                                LOAI_NHOM,
                                IS_ACTIVE,
                                NGAY_TAO,
                                NGAY_SUA,
                                NGUOITAO,
                                NGUOISUA
                         FROM DM_NHOM_API 
                         WHERE IS_ACTIVE = 0
                         ORDER BY TEN_NHOM ASC
                        ";
            return this.Query<DmNhomApiBO>(sql).ToList();
        }
        /// <summary>
        /// Returns one page of live APIs whose group is also live. Both filters are optional: an
        /// empty ten_api, or a nhom_api_id of -1, leaves that filter off. Paging uses Oracle ROWNUM
        /// in two nested selects, and pageNumber counts from 1.
        /// </summary>
        public List<DanhSachApiBO> GetListApi(int pageSize, int pageNumber, string ten_api, decimal nhom_api_id)
        {
            string sql = string.Empty;
            string sqlByPage = string.Empty;
            string sqlPaging = string.Empty;
            var result = new List<DanhSachApiBO>();
            sql = @"SELECT api.API_ID,
                                api.TEN_API,
                                api.LINK_API,
                                napi.TEN_NHOM,
                                api.IS_ACTIVE,
                                api.NHOM_ID
                         FROM DM_API api
                         JOIN DM_NHOM_API napi
                         ON api.NHOM_ID = napi.NHOM_ID AND napi.IS_ACTIVE = 0
                         WHERE api.IS_ACTIVE = 0
                        ";
            if (!String.IsNullOrEmpty(ten_api))
            {
                // ten_api is bound in upper case and compared with "=", so this is an exact match
                // against the stored name, not a partial search.
                sql = sql + " and api.ten_api = :ten_api ";
            }
            if (nhom_api_id != -1)
            {
                sql = sql + " and api.nhom_id = :nhom_api_id ";
            }
            sql = sql + " ORDER BY napi.TEN_NHOM ASC, api.TEN_API ASC ";
            // ROWNUM is taken over the already sorted inner query, so it numbers the rows in
            // sorted order. The outer layer then drops every row numbered at or below low_limit.
            sqlByPage = sqlByPage + @"select
                                API_ID,
                                TEN_API,
                                LINK_API,
                                TEN_NHOM,
                                IS_ACTIVE,
                                NHOM_ID,
                                rownum as r
                            from (" + sql + @" )
                            where rownum <= :high_limit
                            ";
            sqlPaging = sqlPaging + @"select
                                API_ID,
                                TEN_API,
                                LINK_API,
                                TEN_NHOM,
                                IS_ACTIVE,
                                NHOM_ID
                            from (" + sqlByPage + @" )
                            where r > :low_limit
                            ";
            var p = new DynamicParameters();
            // For pageSize 10 and pageNumber 3, high_limit is 30 and low_limit is 20, so rows 21
            // to 30 are returned.
            var highLimit = (pageNumber) * pageSize;
            var lowLimit = (pageNumber - 1) * pageSize;
            p.Add("high_limit", highLimit);
            p.Add("low_limit", lowLimit);
            p.Add("ten_api", ten_api?.ToUpper());
            p.Add("nhom_api_id", nhom_api_id);
            return this.Query<DanhSachApiBO>(sqlPaging, p).ToList();
        }
        /// <summary>
        /// Counts the rows GetListApi would page through by loading them all and taking Count. Its
        /// filters must stay identical to those in GetListApi so that the count matches the pages.
        /// </summary>
        public Int32 GetSoLuongApi(string ten_api, decimal nhom_api_id)
        {
            string sql = string.Empty;
            sql = @"SELECT api.API_ID,
                                api.TEN_API,
                                api.LINK_API,
                                napi.TEN_NHOM,
                                api.IS_ACTIVE,
                                api.NHOM_ID
                         FROM DM_API api
                         JOIN DM_NHOM_API napi
                         ON api.NHOM_ID = napi.NHOM_ID AND napi.IS_ACTIVE = 0
                         WHERE api.IS_ACTIVE = 0
                        ";
            if (!String.IsNullOrEmpty(ten_api))
            {
                sql = sql + " and api.ten_api = :ten_api ";
            }
            if (nhom_api_id != -1)
            {
                sql = sql + " and api.nhom_id = :nhom_api_id ";
            }
            sql = sql + " ORDER BY napi.TEN_NHOM ASC, api.TEN_API ASC ";
            var p = new DynamicParameters();
            p.Add("ten_api", ten_api?.ToUpper());
            p.Add("nhom_api_id", nhom_api_id);
            var result = this.Query<DanhSachApiBO>(sql, p).ToList();
            return result.Count;
        }
        /// <summary>
        /// Returns the live APIs linked to the user through live rows of DM_NGUOIDUNG_API.
        /// </summary>
        public List<DanhSachApiBO> GetApiByNguoiDungId(decimal NGUOIDUNG_ID)
        {
            string sql = string.Empty;
            var result = new List<DanhSachApiBO>();
            sql = @"SELECT API_ID,
                                TEN_API,
                                LINK_API
                          FROM  DM_API
                          WHERE API_ID IN (
                                    SELECT ndapi.API_ID
                                     FROM DM_NGUOIDUNG_API ndapi
                                     WHERE ndapi.NGUOIDUNG_ID = :NGUOIDUNG_ID
                                     AND ndapi.IS_ACTIVE = 0)
                                AND IS_ACTIVE = 0
                        ";
            var p = new DynamicParameters();
            p.Add("NGUOIDUNG_ID", NGUOIDUNG_ID);
            return this.Query<DanhSachApiBO>(sql, p).ToList();
        }
        /// <summary>
        /// Returns the login names of live accounts in the facility, leaving out DM_VAITRO_ID 5 and
        /// 7. A null cosoID binds as NULL, and COSO_ID = NULL is never true in SQL, so no name
        /// matches.
        /// </summary>
        public List<string> GetListTenDangNhapByCoSoID(int? cosoID)
        {
            var result = new List<string>();
            var p = new DynamicParameters();
            p.Add("cosoID", cosoID);

            string query = "";
            query = "SELECT TENDANGNHAP FROM DM_NGUOIDUNG WHERE COSO_ID = :cosoID AND IS_ACTIVE = 0 AND DM_VAITRO_ID NOT IN (5,7)";
            return this.Query<string>(query, p).ToList();
        }
        /// <summary>
        /// Removes only the user's listed links, as hard deletes, unlike the soft delete used for
        /// accounts.
        /// </summary>
        public void DeleteNguoiDungApi(decimal NGUOIDUNG_ID, List<decimal> LIST_API_ID)
        {
            string sql = string.Empty;
            sql = @"DELETE 
                        FROM
                        DM_NGUOIDUNG_API
                        WHERE NGUOIDUNG_ID = :NGUOIDUNG_ID
                        AND API_ID IN :LIST_API_ID
                    ";
            // An empty list returns before any SQL runs.
            if (LIST_API_ID.Count == 0)
            {
                return;
            }
            var p = new DynamicParameters();
            p.Add("NGUOIDUNG_ID", NGUOIDUNG_ID);
            p.Add("LIST_API_ID", LIST_API_ID);
            this.Query(sql, p);
        }
        /// <summary>
        /// Removes every API link of the user. Together with InsertNguoiDungApi, this lets a caller
        /// replace the whole set.
        /// </summary>
        public void DeleteAllNguoiDungApi(decimal NGUOIDUNG_ID)
        {
            string sql = string.Empty;
            sql = @"DELETE 
                        FROM
                        DM_NGUOIDUNG_API
                        WHERE NGUOIDUNG_ID = :NGUOIDUNG_ID
                    ";
            var p = new DynamicParameters();
            p.Add("NGUOIDUNG_ID", NGUOIDUNG_ID);
            this.Query(sql, p);
        }
        /// <summary>
        /// Inserts one live link row per id, each as its own statement. NGAY_TAO comes from the
        /// database clock, and NGAY_SUA and NGUOISUA are left NULL. An empty list runs nothing.
        /// </summary>
        public void InsertNguoiDungApi(decimal NGUOIDUNG_ID, decimal NGUOITAO, List<decimal> LIST_API_ID)
        {
            foreach (decimal apiid in LIST_API_ID)
            {
                string sql = string.Empty;
                sql = @"INSERT INTO DM_NGUOIDUNG_API(API_ID, NGUOIDUNG_ID, IS_ACTIVE, NGAY_TAO, NGAY_SUA, NGUOITAO, NGUOISUA)
                            VALUES(:API_ID, :NGUOIDUNG_ID, 0, sysdate, NULL, :NGUOITAO, NULL)
                        ";
                var p = new DynamicParameters();
                p.Add("NGUOIDUNG_ID", NGUOIDUNG_ID);
                p.Add("API_ID", apiid);
                p.Add("NGUOITAO", NGUOITAO);
                this.Query(sql, p);
            }

        }
        /// <summary>
        /// Sets the PHANQUYEN_API value on the account row; the row does not have to be live.
        /// </summary>
        public void UpdatePhanQuyenApi(decimal NGUOIDUNG_ID, Int16 PHANQUYEN_API)
        {
            string sql = string.Empty;
            sql = @"UPDATE DM_NGUOIDUNG
                        SET 
                            PHANQUYEN_API = :PHANQUYEN_API
                        WHERE DM_NGUOIDUNG_ID = :NGUOIDUNG_ID
                    ";
            var p = new DynamicParameters();
            p.Add("NGUOIDUNG_ID", NGUOIDUNG_ID);
            p.Add("PHANQUYEN_API", PHANQUYEN_API);
            this.Query(sql, p);
        }
        /// <summary>
        /// Unlike isTenDangNhapExist, this compares the exact text, case included, and has no
        /// IS_ACTIVE filter, so a soft-deleted account's name still counts as taken. Dapper opens
        /// the closed connection for the query.
        /// </summary>
        public bool trungTenDangNhap(string tenDangNhap)
        {
            using (IDbConnection cnn = GetDbConnection())
            {
                //Check xem username moi do co trung cua user khac hay ko 
                string queryTenDangNhapMoi = @"select dm_nguoidung_id from dm_nguoidung where tendangnhap = :tenDangNhapMoi";
                var parammeterTenDangNhapMoi = new DynamicParameters();
                parammeterTenDangNhapMoi.Add("tenDangNhapMoi", tenDangNhap);
                var listTenDangNhapTrung = cnn.Query(queryTenDangNhapMoi, parammeterTenDangNhapMoi).FirstOrDefault();
                if (listTenDangNhapTrung != null)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Sets CAS_ID on the accounts that match both the facility and the login name, inside a
        /// transaction. A result of true means the statement ran and was committed, not that a row
        /// changed, so an update that touches no row still returns true. Any exception rolls back,
        /// is logged and returns false.
        /// </summary>
        public bool ThucHienMapCasId(int maCoso, string casId, string tenDangNhap)
        {
            using (IDbConnection cnn = GetDbConnection())
            {
                cnn.Open();
                using (var trans = cnn.BeginTransaction())
                {
                    try
                    {
                        DynamicParameters p = new DynamicParameters();
                        p.Add("casId", casId);
                        p.Add("maCoso", maCoso);
                        p.Add("tenDangNhap", tenDangNhap);
                        string queryInsert = @"UPDATE  DM_NGUOIDUNG SET CAS_ID =: casId WHERE COSO_ID =:maCoso and TENDANGNHAP = :tenDangNhap ";

                        cnn.Execute(queryInsert, p);

                        trans.Commit();
                        cnn.Close();
                        return true;
                    }
                    catch (Exception e)
                    {
                        trans.Rollback();
                        log.Error("Lỗi map tài khoản: " + e.Message);
                        cnn.Close();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Lists the id and login name of live accounts whose facility lies in the given area. Each
        /// of tinhId, huyenId and xaId adds an AND filter unless it is null or -1, so with all
        /// three unset every live account that has a facility is returned. Any exception returns
        /// null, which callers can tell apart from an empty list meaning no match.
        /// </summary>
        public List<NguoiDungBO> GetDsNguoiDungByKhuVuc(int? tinhId, int? huyenId, int? xaId)
        {
            using (IDbConnection cnn = GetDbConnection())
            {
                try
                {
                    cnn.Open();
                    string sql = $@"
                            SELECT
                                dm_nguoidung_id,
                                tendangnhap
                            FROM
                                dm_nguoidung d
                                JOIN cosotiemchung c ON d.coso_id = c.coso_id
                            WHERE
                                d.is_active = 0
                            ";
                    var p = new DynamicParameters();
                    // Each parameter is added only together with its SQL condition, so the bound
                    // names always match the text.
                    if (tinhId != null && tinhId != -1)
                    {
                        sql += " and c.tinh_id = :tinhId";
                        p.Add("tinhId", tinhId);
                    }
                    if (huyenId != null && huyenId != -1)
                    {
                        sql += " and c.huyen_id = :huyenId";
                        p.Add("huyenId", huyenId);
                    }
                    if (xaId != null && xaId != -1)
                    {
                        sql += " and c.xa_id = :xaId";
                        p.Add("xaId", xaId);
                    }

                    List<NguoiDungBO> data = cnn.Query<NguoiDungBO>(sql, p).ToList();
                    cnn.Close();
                    return data;
                }
                catch
                {
                    cnn.Close();
                    return null;
                }
            }
        }
        /// <summary>
        /// A self-service password change. The old password plus the stored MAHOA_MK is hashed with
        /// the stored THUAT_TOAN and compared with MATKHAU, so accounts hashed under another
        /// algorithm still verify. The new hash keeps the same MAHOA_MK string but always uses
        /// SHA256, and THUAT_TOAN is updated to match. The directory is not updated here.
        /// </summary>
        public void ThayDoiMatKhau(decimal userId, ThayDoiMatKhauInputDto input)
        {
            DM_NGUOIDUNG currentUser =
                context.DM_NGUOIDUNG.AsNoTracking().FirstOrDefault(x => x.DM_NGUOIDUNG_ID == userId);
            if (currentUser != null)
            {
                string CurrentPassWord = MaHoaMatKhau.Encode_Data(input.MatKhauCu + currentUser.MAHOA_MK, currentUser.THUAT_TOAN);
                if (CurrentPassWord == currentUser.MATKHAU)
                {
                    string passwordHash = MaHoaMatKhau.Encode_Data(input.MatKhauMoi + currentUser.MAHOA_MK, Constant.THUAT_TOAN.SHA256);
                    currentUser.MATKHAU = passwordHash;
                    currentUser.THUAT_TOAN = Constant.THUAT_TOAN.SHA256;
                    currentUser.NGUOISUA = userId.ToString();
                    currentUser.NGAYSUA = DateTime.Now;
                    Update(currentUser);
                    Save();
                }
                else
                {
                    throw new UserFriendlyException("Mật khẩu cũ không đúng");
                }
            }
            else
            {
                throw new UserFriendlyException("Tài khoản không tồn tại hoặc đã bị xóa");
            }
        }
        /// <summary>
        /// Sets a new password without checking the old one. Only a null or empty MatKhauMoi is
        /// refused, and no length rule applies. The hash reuses the account's MAHOA_MK string with
        /// SHA256 and is saved through another instance from GetBusiness via Save(DM_NGUOIDUNG),
        /// which takes the update branch because the id is nonzero. The directory is not updated.
        /// </summary>
        public void ThietLapMatKhau(decimal userId, ThayDoiMatKhauInputDto input)
        {
            var bo = GetBusiness<DmNguoidungBusiness>();
            if (string.IsNullOrEmpty(input.MatKhauMoi))
            {
                throw new UserFriendlyException("Mật khẩu mới không hợp lệ");
            }
            DM_NGUOIDUNG currentUser = context.DM_NGUOIDUNG.FirstOrDefault(x => x.DM_NGUOIDUNG_ID == userId);
            if (currentUser != null)
            {
                string passwordHash = MaHoaMatKhau.Encode_Data(input.MatKhauMoi + currentUser.MAHOA_MK, Constant.THUAT_TOAN.SHA256);
                currentUser.MATKHAU = passwordHash;
                currentUser.THUAT_TOAN = Constant.THUAT_TOAN.SHA256;
                currentUser.NGUOISUA = userId.ToString();
                currentUser.NGAYSUA = DateTime.Now;
                bo.Save(currentUser);
            }
            else
            {
                throw new UserFriendlyException("Tài khoản không tồn tại hoặc đã bị xóa");
            }
        }

        /// <summary>
        /// Although it takes a user id, it writes the phone number and email to the user's facility
        /// row in COSOTIEMCHUNG, not to DM_NGUOIDUNG. The user is looked up without an IS_ACTIVE
        /// filter. A missing user or a missing facility throws a UserFriendlyException.
        /// </summary>
        public void CapNhatTaiKhoan(CapNhatTaiKhoanInputDto input)
        {
            var currentUser = context.DM_NGUOIDUNG.AsNoTracking().FirstOrDefault(x => x.DM_NGUOIDUNG_ID == input.UserId);
            if (currentUser != null)
            {
                var coSoBo = GetBusiness<CosotiemchungBusiness>();
                var coSo = context.COSOTIEMCHUNG.FirstOrDefault(x => x.COSO_ID == currentUser.COSO_ID);
                if (coSo != null)
                {
                    coSo.DIENTHOAI = input.SoDienThoai;
                    coSo.EMAIL = input.Email;
                    coSoBo.Update(coSo);
                    coSoBo.Save();
                }
                else
                {
                    throw new UserFriendlyException("Cơ sở không tồn tại hoặc đã bị xóa");
                }
            }
            else
            {
                throw new UserFriendlyException("Tài khoản không tồn tại hoặc đã bị xóa");
            }
        }

        /// <summary>
        /// First step of the reset flow. It finds the first live facility whose email equals the
        /// given one after both sides are trimmed and lower-cased, then the first live account of
        /// that facility. It stores a code from GenerateRandomString(6) with an expiry five minutes
        /// ahead, emails the code in an HTML body and returns the account id.
        /// </summary>
        public async Task<long> GetPasswordResetCode(string email)
        {
            var coSoEntity =
                context.COSOTIEMCHUNG.FirstOrDefault(x =>
                    x.IS_ACTIVE == 0 && x.EMAIL.ToLower().Trim() == email.ToLower().Trim());
            if (coSoEntity != null)
            {
                var taiKhoanCoSoEntity =
                    context.DM_NGUOIDUNG.FirstOrDefault(x =>
                        x.IS_ACTIVE == 0 && x.COSO_ID == coSoEntity.COSO_ID);
                if (taiKhoanCoSoEntity != null)
                {
                    var resetPasswordCode = MaHoaMatKhau.GenerateRandomString(6);
                    // The expiry is stamped from this server's clock, while XacNhanQuenMatKhau
                    // compares it with the database's SYSDATE, so the two clocks together decide
                    // the effective window.
                    var resetPasswordCodeExpire = DateTime.Now.AddMinutes(5);
                    var query =
                        $"update dm_nguoidung set password_reset_code = :resetPasswordCode, password_reset_code_expire = :resetPasswordCodeExpire where dm_nguoidung_id = :userId";
                    // The code is stored before the email is sent, so if sending throws, the
                    // stored code remains valid until it expires.
                    await ExecuteAsync(query, new
                    {
                        resetPasswordCode = resetPasswordCode,
                        resetPasswordCodeExpire = resetPasswordCodeExpire,
                        userId = taiKhoanCoSoEntity.DM_NGUOIDUNG_ID
                    }).ConfigureAwait(false);

                    var subject = "Khôi phục mật khẩu";
                    var body = string.Format("Mã khôi phục mật khẩu của bạn là: <b>{0}</b>", resetPasswordCode);
                    await new EmailSender().Send(email, subject, body, true).ConfigureAwait(false);

                    return (long)taiKhoanCoSoEntity.DM_NGUOIDUNG_ID;
                }
                else
                {
                    throw new UserFriendlyException("Tài khoản không tồn tại");
                }
            }
            throw new UserFriendlyException("Email không tồn tại");
        }

        /// <summary>
        /// Second step of the reset flow. It reaches the account the same way as
        /// GetPasswordResetCode, checks the given code against the stored one and its expiry, then
        /// clears both so that a code works only once. The result carries the account's id, login
        /// name, facility and role.
        /// </summary>
        public async Task<NguoiDungDto> XacNhanQuenMatKhau(string email, string resetPasswordCode)
        {
            var coSoEntity =
                context.COSOTIEMCHUNG.FirstOrDefault(x =>
                    x.IS_ACTIVE == 0 && x.EMAIL.ToLower().Trim() == email.ToLower().Trim());
            if (coSoEntity != null)
            {
                var entity =
                    context.DM_NGUOIDUNG.FirstOrDefault(x =>
                        x.IS_ACTIVE == 0 && x.COSO_ID == coSoEntity.COSO_ID);
                if (entity != null)
                {
                    var existsResetPassword = await QueryAsync<long>(
                            @"select dm_nguoidung_id 
                                     from dm_nguoidung 
                                     where is_active = 0 and dm_nguoidung_id = :userId and password_reset_code = :resetPasswordCode and password_reset_code_expire >= sysdate",
                            new
                            {
                                userId = entity.DM_NGUOIDUNG_ID,
                                resetPasswordCode = resetPasswordCode
                            })
                        .ConfigureAwait(false);
                    // FirstOrDefault yields 0 when no row matched the code and time, so 0 means
                    // the code is wrong or expired.
                    var count = existsResetPassword.FirstOrDefault();
                    if (count > 0)
                    {
                        var soDongCapNhat = await ExecuteAsync(
                                "update dm_nguoidung set password_reset_code = null, password_reset_code_expire = null where dm_nguoidung_id = :userId and is_active = 0",
                                new { userId = count })
                            .ConfigureAwait(false);
                        // Exactly one cleared row confirms that the code was used up; any other
                        // count is refused with the same message as a wrong code.
                        if (soDongCapNhat == 1)
                        {
                            return new NguoiDungDto()
                            {
                                nguoi_dung_id = entity.DM_NGUOIDUNG_ID,
                                ten_dang_nhap = entity.TENDANGNHAP,
                                co_so = new CoSoDto() { co_so_id = entity.COSO_ID.Value },
                                ma_vai_tro = entity.DM_VAITRO_ID
                            };
                        }
                        throw new UserFriendlyException("Mã khôi phục tài khoản không hợp lệ hoặc đã hết hạn");
                    }
                    else
                    {
                        throw new UserFriendlyException("Mã khôi phục tài khoản không hợp lệ hoặc đã hết hạn");
                    }
                }
                else
                {
                    throw new UserFriendlyException("Tài khoản không tồn tại");
                }
            }
            else
            {
                throw new UserFriendlyException("Email không tồn tại");
            }
        }

        /// <summary>
        /// The live account of this login name with its facility; null when there is none.
        /// </summary>
        public UserInfoBO GetUserInfoNew(string userName)
        {
            // The left join keeps an account that has no facility row; its facility fields come
            // back null, and PhanLoai and HinhThuc fall back to 0. The login name is compared with
            // "=" without changing the case of either side, unlike in GetNguoiDungByTenDangNhap.
            // RoleID falls back to 0 when the account has no role.
            var row = (from nd in context.DM_NGUOIDUNG
                       join cs in context.COSOTIEMCHUNG on nd.COSO_ID equals cs.COSO_ID into dsCoSo
                       from cs in dsCoSo.DefaultIfEmpty()
                       where nd.TENDANGNHAP == userName && nd.IS_ACTIVE == Constants.ACTIVE
                       select new { nd, cs }).FirstOrDefault();
            if (row == null) return null;
            return new UserInfoBO
            {
                UserID = row.nd.DM_NGUOIDUNG_ID,
                Username = row.nd.TENDANGNHAP,
                DM_VAITRO_ID = row.nd.DM_VAITRO_ID?.ToString(),
                RoleID = row.nd.DM_VAITRO_ID ?? 0,
                THUAT_TOAN = row.nd.THUAT_TOAN,
                DOI_MAT_KHAU = row.nd.DOI_MAT_KHAU,
                CoSoTiemID = row.nd.COSO_ID,
                MaCoSo = row.cs?.MACOSO,
                TenCoSo = row.cs?.TENCOSO,
                VungMienID = row.cs?.VUNG_MIEN_ID,
                TinhID = row.cs?.TINH_ID,
                HuyenID = row.cs?.HUYEN_ID,
                XaID = row.cs?.XA_ID,
                PhanLoai = row.cs?.PHANLOAI ?? 0,
                HinhThuc = row.cs?.HINHTHUC ?? 0,
                SO_DIEN_THOAI_CO_SO = row.cs?.DIENTHOAI
            };
        }

        /// <summary>
        /// The live account with its facility and the names of the facility's areas; geo_code is
        /// the code of the area at the facility's level. Null when there is no such account.
        /// </summary>
        public NguoiDungDto ThongTinTaiKhoan(decimal nguoiDungId)
        {
            // For geo_code, a hinhthuc of 2 takes the code from the tinh row, 3 from the huyen row
            // and 4 from the xa row. Any other value, or an account without a facility, gives
            // null.
            string sql = @"SELECT nd.dm_nguoidung_id AS nguoi_dung_id, nd.tendangnhap AS ten_dang_nhap,
                                  nd.dm_vaitro_id AS ma_vai_tro, nd.trangthai AS trang_thai,
                                  cs.coso_id AS co_so_id, cs.tencoso AS ten_co_so, cs.tinh_id, t.tentinh AS ten_tinh,
                                  cs.huyen_id, h.tenhuyen AS ten_huyen, cs.xa_id, x.tenxa AS ten_xa,
                                  cs.hinhthuc AS cap_co_so, cs.phanloai AS loai_co_so, cs.diachi AS dia_chi,
                                  cs.email, cs.dienthoai AS so_dien_thoai,
                                  CASE cs.hinhthuc WHEN 2 THEN t.geo_code WHEN 3 THEN h.geo_code WHEN 4 THEN x.geo_code END AS geo_code
                             FROM dm_nguoidung nd
                             LEFT JOIN cosotiemchung cs ON nd.coso_id = cs.coso_id
                             LEFT JOIN tinh t ON cs.tinh_id = t.tinh_id
                             LEFT JOIN huyen h ON cs.huyen_id = h.huyen_id
                             LEFT JOIN xa x ON cs.xa_id = x.xa_id
                            WHERE nd.dm_nguoidung_id = :NguoiDungId AND nd.is_active = 0";
            using (IDbConnection connection = GetDbConnection())
            {
                // Dapper multi-mapping splits each row at co_so_id. The columns before it fill
                // NguoiDungDto, and the columns from co_so_id onward, geo_code included, fill
                // CoSoDto, which is then attached as co_so. Each column alias must match a DTO
                // property name for its value to be set.
                return connection.Query<NguoiDungDto, CoSoDto, NguoiDungDto>(sql, (nguoiDung, coSo) =>
                {
                    nguoiDung.co_so = coSo;
                    return nguoiDung;
                }, new { NguoiDungId = nguoiDungId }, splitOn: "co_so_id").FirstOrDefault();
            }
        }
    }
}
