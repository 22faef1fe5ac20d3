/*
 * Manages user accounts in the DM_NGUOIDUNG table. It reads them through raw Oracle SQL mapped
 * onto NguoiDung and writes them through the repository that the constructor installs. Listing,
 * detail and existence checks only see live rows. Raw SQL filters on IS_ACTIVE = 0, while the LINQ
 * queries compare with the NOT_DELETE constant. Deletion is soft: the row is kept and marked with
 * IS_ACTIVE = 1. Writes take an entity the caller has already loaded, usually from
 * GetNguoiDungByID, change it, then call Update and Save on the shared repository.
 */
using Business.CommonBusiness.API;
using Business.CommonHelper;
using static Business.CommonHelper.Constant;
using DAL.Repository;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Business.Business
{
    public class ApiNguoiDungBusiness : GenericBussiness<DM_NGUOIDUNG>
    {
        public ApiNguoiDungBusiness(Entities context = null) : base(context)
        {
            // Replaces the base repository with the user-specific one over the same context, so
            // Insert, Update and Save below act on DM_NGUOIDUNG.
            this.repository = new DmNguoidungRepository(context);
        }

        /// <summary>
        /// Returns one page of live users ordered by login, or every live user when page_number is
        /// -1. For paging, the ordered query is wrapped so ROWNUM is numbered after sorting. For
        /// example, page_number 3 with page_size 10 keeps RowNo 21 to 30.
        /// </summary>
        public List<NguoiDung> LayDanhSachNguoiDung(int? page_number, int page_size)
        {   
            #region SQL
            StringBuilder Sql = new StringBuilder();

            Sql.Append("SELECT nd.DM_NGUOIDUNG_ID NGUOI_DUNG_ID, ");
            Sql.Append("  nd.TENDANGNHAP TEN_DANG_NHAP, ");
            Sql.Append("  nd.EMAIL EMAIL, ");
            Sql.Append("  nd.DIENTHOAI DIEN_THOAI, ");
            Sql.Append("  nd.TRANGTHAI TRANG_THAI, ");
            Sql.Append("  nd.COSO_ID CO_SO_ID, ");
            Sql.Append("  nd.DM_VAITRO_ID DM_VAI_TRO_ID ");
            Sql.Append("FROM DM_NGUOIDUNG nd ");
            Sql.Append("WHERE nd.IS_ACTIVE = 0 ");
            Sql.Append("ORDER BY nd.TENDANGNHAP ");
            #endregion

            string StrQuery = string.Empty;

            if (page_number == -1)
            {
                StrQuery = Sql.ToString();
            }
            else
            {
                StrQuery = "SELECT * FROM (SELECT DT3.*, ROWNUM AS RowNo FROM ("
                             + Sql.ToString()
                             + ") DT3) DT4 WHERE RowNo >= "
                             + ((page_number - 1) * page_size + 1)
                             + " AND RowNo <= "
                             + (page_size * page_number);
            }

            // SqlQuery matches result columns to NguoiDung properties by name, which is why each
            // column is aliased in the SELECT.
            return context.Database.SqlQuery<NguoiDung>(StrQuery).ToList();
        }

        public int CountDanhSachNguoiDung()
        {
            // Counts the same live rows the listing returns, so callers can work out the page
            // count.
            return All.Where(o => o.IS_ACTIVE == (short)CommonHelper.Constant.CommonConstant.ACTIVE_STATUS.NOT_DELETE).Count();
        }

        /// <summary>
        /// The caller supplies the password already hashed, along with its salt and algorithm, and
        /// they are stored unchanged. The login is lowercased and trimmed before it is stored. A
        /// blank email or phone leaves the column null. If the insert or save fails, the caller
        /// gets only this generic message.
        /// </summary>
        public void ThemMoiNguoiDung(NguoiDung req)
        {
            DM_NGUOIDUNG nguoiDung = new DM_NGUOIDUNG();
            nguoiDung.TENDANGNHAP = req.TEN_DANG_NHAP.ToLower().Trim();
            nguoiDung.MAHOA_MK = req.MAT_KHAU_SALT;
            nguoiDung.THUAT_TOAN = req.THUAT_TOAN;
            nguoiDung.MATKHAU = req.MAT_KHAU_MA_HOA;
            if (!string.IsNullOrWhiteSpace(req.EMAIL))
            {
                nguoiDung.EMAIL = req.EMAIL.Trim();
            }
            if (!string.IsNullOrWhiteSpace(req.DIEN_THOAI))
            {
                nguoiDung.DIENTHOAI = req.DIEN_THOAI.Trim();
            }
            nguoiDung.TRANGTHAI = req.TRANG_THAI;
            nguoiDung.COSO_ID = req.CO_SO_ID;
            nguoiDung.DM_VAITRO_ID = req.DM_VAI_TRO_ID;
            nguoiDung.NGAYTAO = DateTime.Now;
            nguoiDung.IS_ACTIVE = (short)0;
            
            try
            {
                this.repository.Insert(nguoiDung);
                this.repository.Save();
            }
            catch (Exception)
            {
                throw new Exception("Có lỗi xảy ra. Không thể thêm mới người dùng.");
            }
        }

        /// <summary>
        /// Overwrites fields on an entity the caller has loaded. A blank email or phone keeps the
        /// stored value instead of clearing it. Password, salt and algorithm are not touched, and
        /// NGAYSUA records the edit time.
        /// </summary>
        public void CapNhatNguoiDung(DM_NGUOIDUNG nguoiDung, NguoiDung nguoiDungEditReq)
        {
            nguoiDung.TENDANGNHAP = nguoiDungEditReq.TEN_DANG_NHAP.ToLower().Trim();
            if (!string.IsNullOrWhiteSpace(nguoiDungEditReq.EMAIL))
            {
                nguoiDung.EMAIL = nguoiDungEditReq.EMAIL.Trim();
            }
            if (!string.IsNullOrWhiteSpace(nguoiDungEditReq.DIEN_THOAI))
            {
                nguoiDung.DIENTHOAI = nguoiDungEditReq.DIEN_THOAI.Trim();
            }
            nguoiDung.TRANGTHAI = nguoiDungEditReq.TRANG_THAI;
            nguoiDung.COSO_ID = nguoiDungEditReq.CO_SO_ID;
            nguoiDung.DM_VAITRO_ID = nguoiDungEditReq.DM_VAI_TRO_ID;
            nguoiDung.NGAYSUA = DateTime.Now;
            try
            {
                this.repository.Update(nguoiDung);
                this.repository.Save();
            }
            catch (Exception ex)
            {
                // As with insert, delete and password reset, a failed update is reported to the
                // caller; it is also logged.
                log.Error(ex?.ToString() + "Có lỗi xảy ra. Không thể cập nhật người dùng.");
                throw new Exception("Có lỗi xảy ra. Không thể cập nhật người dùng.");
            }
        }

        /// <summary>
        /// Returns true when a live user other than nguoiDungId already has this login, compared
        /// case-insensitively. Create passes 0 and edit passes the user's own id.
        /// </summary>
        public bool KiemTraTonTaiTenDangNhap(string tenDangNhap, decimal? nguoiDungId)
        {
            DM_NGUOIDUNG nguoiDung = null;
            if (nguoiDungId == 0)
            {
                // For id 0 any active user with the login counts; for any other id, including
                // null, that user itself is excluded from the lookup.
                nguoiDung = All.Where(o => o.TENDANGNHAP.ToLower().Equals(tenDangNhap.ToLower()) && o.IS_ACTIVE == (short)CommonHelper.Constant.CommonConstant.ACTIVE_STATUS.NOT_DELETE).FirstOrDefault();
            }
            else
            {
                nguoiDung = All.Where(o => o.TENDANGNHAP.ToLower().Equals(tenDangNhap.ToLower()) && o.IS_ACTIVE == (short)CommonHelper.Constant.CommonConstant.ACTIVE_STATUS.NOT_DELETE && o.DM_NGUOIDUNG_ID != nguoiDungId).FirstOrDefault();
            }
            // FirstOrDefault yields null when no row matches, which means the login is free.
            if (nguoiDung == null) return false;
            return true;
        }

        /// <summary>
        /// Same pattern as the login check, used for email uniqueness. Rows with a null EMAIL are
        /// skipped before ToLower is applied.
        /// </summary>
        public bool KiemTraTonTaiEmail(string email, decimal? nguoiDungId)
        {
            DM_NGUOIDUNG nguoiDung = null;
            if (nguoiDungId == 0)
            {
                // This compares the email against the EMAIL column; like the login check, for a
                // nonzero id that user itself is excluded.
                nguoiDung = All.Where(o => o.EMAIL != null && o.EMAIL.ToLower().Equals(email.ToLower()) && o.IS_ACTIVE == (short)CommonHelper.Constant.CommonConstant.ACTIVE_STATUS.NOT_DELETE).FirstOrDefault();
            }
            else
            {
                nguoiDung = All.Where(o => o.EMAIL != null && o.EMAIL.ToLower().Equals(email.ToLower()) && o.IS_ACTIVE == (short)CommonHelper.Constant.CommonConstant.ACTIVE_STATUS.NOT_DELETE && o.DM_NGUOIDUNG_ID != nguoiDungId).FirstOrDefault();
            }
            if (nguoiDung == null) return false;
            return true;
        }

        /// <summary>
        /// Returns true when a live facility row in COSOTIEMCHUNG has this id, so a user is not
        /// linked to a missing or deleted facility.
        /// </summary>
        public bool KiemTraTonTaiCoSo(int? coSoId)
        {
            var coSo = context.COSOTIEMCHUNG.Where(o => o.COSO_ID == coSoId 
                && o.IS_ACTIVE == (short)CommonHelper.Constant.CommonConstant.ACTIVE_STATUS.NOT_DELETE).FirstOrDefault();
            if (coSo == null) return false;
            return true;
        }

        /// <summary>
        /// Returns null when the id does not exist or the row is soft-deleted. The id is bound as a
        /// named Oracle parameter, not concatenated into the SQL.
        /// </summary>
        public NguoiDung LayChiTietNguoiDung(decimal? nguoi_dung_id)
        {
            #region SQL
            StringBuilder Sql = new StringBuilder();

            Sql.Append("SELECT nd.DM_NGUOIDUNG_ID NGUOI_DUNG_ID, ");
            Sql.Append("  nd.TENDANGNHAP TEN_DANG_NHAP, ");
            Sql.Append("  nd.EMAIL EMAIL, ");
            Sql.Append("  nd.DIENTHOAI DIEN_THOAI, ");
            Sql.Append("  nd.TRANGTHAI TRANG_THAI, ");
            Sql.Append("  nd.COSO_ID CO_SO_ID, ");
            Sql.Append("  nd.DM_VAITRO_ID DM_VAI_TRO_ID ");
            Sql.Append("FROM DM_NGUOIDUNG nd ");
            Sql.Append("WHERE nd.IS_ACTIVE     = 0 ");
            Sql.Append("AND nd.DM_NGUOIDUNG_ID = :pNGUOI_DUNG_ID");
            #endregion

            List<OracleParameter> parlst = new List<OracleParameter>();
            parlst.Add(new OracleParameter("pNGUOI_DUNG_ID", nguoi_dung_id));

            return context.Database.SqlQuery<NguoiDung>(Sql.ToString(), parlst.ToArray()).FirstOrDefault();
        }
        
        /// <summary>
        /// The login is compared as given, without the lowering the LINQ checks apply. Because
        /// insert and update store logins lowercased, a caller passing other casing may get null.
        /// </summary>
        public NguoiDung LayChiTietNguoiDungTheoTenDangNhap(string ten_dang_nhap)
        {
            #region SQL
            StringBuilder Sql = new StringBuilder();

            Sql.Append("SELECT nd.DM_NGUOIDUNG_ID NGUOI_DUNG_ID, ");
            Sql.Append("  nd.TENDANGNHAP TEN_DANG_NHAP, ");
            Sql.Append("  nd.EMAIL EMAIL, ");
            Sql.Append("  nd.DIENTHOAI DIEN_THOAI, ");
            Sql.Append("  nd.TRANGTHAI TRANG_THAI, ");
            Sql.Append("  nd.COSO_ID CO_SO_ID, ");
            Sql.Append("  nd.DM_VAITRO_ID DM_VAI_TRO_ID ");
            Sql.Append("FROM DM_NGUOIDUNG nd ");
            Sql.Append("WHERE nd.IS_ACTIVE     = 0 ");
            Sql.Append("AND nd.TENDANGNHAP = :pTEN_DANG_NHAP");
            #endregion

            List<OracleParameter> parlst = new List<OracleParameter>();
            parlst.Add(new OracleParameter("pTEN_DANG_NHAP", ten_dang_nhap));

            return context.Database.SqlQuery<NguoiDung>(Sql.ToString(), parlst.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Soft delete: setting IS_ACTIVE to 1 hides the user from every live-only query in this
        /// class. NGAYSUA records when this happened.
        /// </summary>
        public void XoaNguoiDung(DM_NGUOIDUNG nguoiDung)
        {
            nguoiDung.NGAYSUA = DateTime.Now;
            nguoiDung.IS_ACTIVE = (short)1;

            try
            {
                this.repository.Update(nguoiDung);
                this.repository.Save();
            }
            catch (Exception)
            {
                throw new Exception("Có lỗi xảy ra. Không thể xóa người dùng.");
            }
        }
        
        /// <summary>
        /// Returns the entity itself, not a NguoiDung projection, so it can be passed to
        /// CapNhatNguoiDung, XoaNguoiDung or ResetMatKhauNguoiDung. Returns null if the user is
        /// missing or deleted.
        /// </summary>
        public DM_NGUOIDUNG GetNguoiDungByID(decimal? nguoi_dung_id)
        {
            return All.Where(o => o.DM_NGUOIDUNG_ID == nguoi_dung_id
                   && o.IS_ACTIVE == (short)CommonHelper.Constant.CommonConstant.ACTIVE_STATUS.NOT_DELETE).FirstOrDefault();
        }
        
        public DM_NGUOIDUNG GetNguoiDungByTenDangNhap(string ten_dang_nhap)
        {
            // Plain equality on the login, unlike GetNguoiDungByTenDangNhapNew, which uppercases
            // both sides.
            return All.Where(o => o.TENDANGNHAP == ten_dang_nhap
                   && o.IS_ACTIVE == (short)CommonHelper.Constant.CommonConstant.ACTIVE_STATUS.NOT_DELETE).FirstOrDefault();
        }

        /// <summary>
        /// A blank or whitespace-only new password makes this a no-op with no error.
        /// </summary>
        public void ResetMatKhauNguoiDung(DM_NGUOIDUNG nguoiDung, string matKhauMoi)
        {
            if (!string.IsNullOrWhiteSpace(matKhauMoi))
            {
                // A fresh 5-character salt each reset means the same password gives a different
                // stored hash each time.
                string salt = MaHoaMatKhau.GenerateRandomString(5);
                nguoiDung.MAHOA_MK = salt;
                // The algorithm has to be assigned before hashing, because Encode_Data reads it
                // from the entity.
                nguoiDung.THUAT_TOAN = THUAT_TOAN.SHA256;
                // Hashes the trimmed password with the salt appended. For example, "abc " with
                // salt s is hashed as "abcs".
                nguoiDung.MATKHAU = MaHoaMatKhau.Encode_Data(matKhauMoi.Trim() + salt, nguoiDung.THUAT_TOAN);

                try
                {
                    this.repository.Update(nguoiDung);
                    this.repository.Save();
                }
                catch (Exception)
                {
                    throw new Exception("Có lỗi xảy ra. Không thể reset mật khẩu người dùng.");
                }
            }
        }

        /// <summary>
        /// A role is valid only if a DM_VAITRO row has this id and TRANGTHAI equals 1. Both columns
        /// are cast to Int32? so they can be compared with the nullable short argument.
        /// </summary>
        public bool KiemTraVaiTroIDHopLe(short? vaiTroId)
        {
            var DmVaiTro = context.DM_VAITRO.Where(o => (Int32?)o.DM_VAITRO_ID == vaiTroId
                && (Int32?)o.TRANGTHAI == 1).FirstOrDefault();
            if (DmVaiTro == null) return false;
            return true;
        }
        
        public DM_NGUOIDUNG GetNguoiDungByTenDangNhapNew(string tenDangNhap)
        {
            // Uppercases both sides, so any casing of the login matches. It queries
            // context.DM_NGUOIDUNG directly instead of going through All.
            return this.context.DM_NGUOIDUNG.Where(o => o.TENDANGNHAP.ToUpper().Equals(tenDangNhap.ToUpper()) && o.IS_ACTIVE == (short)CommonHelper.Constant.CommonConstant.ACTIVE_STATUS.NOT_DELETE).FirstOrDefault();
        }
    }
}
