/*
 * Two Oracle tables are managed through Dapper here: an IP whitelist (list, existence check,
 * insert, delete by id) and software service packages (insert, update, delete, list). Package
 * insert and update first look for a clashing code through KiemTraMaDichVuPhanMemTonTai, and they
 * turn zero affected rows into a UserFriendlyException. Delete picks a soft path (IS_ACTIVE set to
 * 1) when any registration references the package and a hard DELETE otherwise. Both delete
 * statements refuse when an active registration exists. Across these queries IS_ACTIVE = 0 marks a
 * live package, and each package method opens its own connection from GetDbConnection.
 */
using Business.CommonBusiness.DichVuTCDV;
using Dapper;
using System.Collections.Generic;
using System.Linq;
using Business.Exceptions;
using Model.TCMR;

namespace Business.Business.DichVuTCDV
{
    public partial class TcdvDichVuBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Returns every whitelist row with no filter and no ORDER BY, so row order is whatever the
        /// database gives; an empty table yields an empty list.
        /// </summary>
        public List<TCDV_IP_WHITE_LIST> LayDSCauHinh()
        {
            var sql = @"
                        SELECT 
                        TCDV_IP_WHITE_LIST_ID,
                        IP,
                        MO_TA
                        FROM TCDV_IP_WHITE_LIST
                        ";
            // The null argument means the SQL runs without bind parameters through the inherited
            // Query helper.
            return Query<TCDV_IP_WHITE_LIST>(sql, null).ToList();
        }

        /// <summary>
        /// True when at least one row has this IP and a MO_TA other than 'KTIP'. Under SQL
        /// comparison rules a row whose MO_TA is null also fails the != test, so such rows are not
        /// counted either.
        /// </summary>
        public bool KiemTraCauHinhDaTonTaiChua(string IP)
        {
            var sql = " SELECT count(*) FROM TCDV_IP_WHITE_LIST where ip = :P_IP and MO_TA != 'KTIP' ";
            var param = new DynamicParameters();
            param.Add("P_IP", IP);

            var dem = QueryFirst<int>(sql, param);
            if (dem > 0)
                return true;
            return false;
        }

        /// <summary>
        /// The primary key comes from TCDV_IP_WHITE_LIST_SEQ.nextval. No existence check is made
        /// here, so callers can use KiemTraCauHinhDaTonTaiChua first when a duplicate IP matters.
        /// </summary>
        public int ThemMoiCauHinhIpWhiteList(string IP, string MO_TA)
        {
            //Them moi
            var sql = @" INSERT INTO TCDV_IP_WHITE_LIST
                        (TCDV_IP_WHITE_LIST_ID, IP, MO_TA )
                        VALUES
                        (TCDV_IP_WHITE_LIST_SEQ.nextval, :P_IP, :P_MO_TA )";
            var param = new DynamicParameters();
            param.Add("P_IP", IP);
            param.Add("P_MO_TA", MO_TA);

            // Runs the INSERT through Execute, which returns the number of affected rows.
            using (var conn = GetDbConnection())
            {
                conn.Open();
                return conn.Execute(sql, param);
            }
        }

        /// <summary>
        /// Returns 0 when no row has the id, otherwise the number of rows removed.
        /// </summary>
        public int XoaCauHinh(decimal TCDV_IP_WHITE_LIST_ID)
        {
            var sql = " DELETE TCDV_IP_WHITE_LIST where TCDV_IP_WHITE_LIST_ID = :P_TCDV_IP_WHITE_LIST_ID ";
            var param = new DynamicParameters();
            param.Add("P_TCDV_IP_WHITE_LIST_ID", TCDV_IP_WHITE_LIST_ID);

            // The DELETE is run through Execute, which returns the number of affected rows.
            using (var conn = GetDbConnection())
            {
                conn.Open();
                return conn.Execute(sql, param);
            }
        }

        #region Thêm gói phần mềm
        /// <summary>
        /// The duplicate check runs without an IS_ACTIVE filter, so a code held by a soft-deleted
        /// package also blocks the insert. New rows start live (IS_ACTIVE = 0) with NGAY_TAO set by
        /// the database clock.
        /// </summary>
        public void ThemMoiDichVuPhanMem(TcdvDichVu_PM_BO input)
        {
            if (KiemTraMaDichVuPhanMemTonTai(input.MA_DICH_VU))
            {
                throw new UserFriendlyException("Mã gói cước đã tồn tại");
            }

            const string sql = @"INSERT
                                INTO TCDV_DICH_VU_PHAN_MEM
                                  (
                                    MA_DICH_VU,
                                    TEN_DICH_VU,
                                    PHI_DICH_VU,
                                    MO_TA,
                                    NGAY_TAO,
                                    NGUOI_TAO,
                                    IS_ACTIVE,
                                    THOI_GIAN_SU_DUNG,
                                    DON_VI_THOI_GIAN,
                                    LOAI_DICH_VU,
                                    TCDV_QUY_MO_PHAN_MEM_ID
                                  )
                                  VALUES
                                  (
                                    :MaDichVu,
                                    :TenDichVu,
                                    :PhiDichVu,
                                    :MoTa,
                                    sysdate,
                                    :UserId,
                                    0,
                                    :ThoiGianSuDung,
                                    :DonViThoiGian,
                                    :LoaiDichVu,
                                    :TcdvQuyMoPhanMemId
                                  )";

            var param = new DynamicParameters();
            param.Add("MaDichVu", input.MA_DICH_VU);
            param.Add("TenDichvu", input.TEN_DICH_VU);
            param.Add("PhiDichVu", input.PHI_DICH_VU);
            param.Add("MoTa", input.MO_TA);
            param.Add("UserId", input.NGUOI_TAO);
            param.Add("ThoiGianSuDung", input.THOI_GIAN_SU_DUNG);
            param.Add("DonViThoiGian", input.DON_VI_THOI_GIAN_SU_DUNG);
            param.Add("LoaiDichVu", input.LOAI_DICH_VU);
            param.Add("TcdvQuyMoPhanMemId", input.TCDV_QUY_MO_PHAN_MEM_ID);

            using (var conn = GetDbConnection())
            {
                conn.Open();
                // Zero affected rows means nothing was written, which is reported to the user
                // rather than returned.
                var affectedRows = conn.Execute(sql, param);
                conn.Close();
                if (affectedRows == 0)
                {
                    throw new UserFriendlyException("Không thể thêm mới gói cước phần mềm");
                }
            }
        }

        /// <summary>
        /// True when any row carries the code. When excludeDichVuId is given, that package's own
        /// row is skipped, so an update that keeps its code passes. Example: package 5 holds code
        /// "A". Updating 5 with "A" finds no other row and returns false; if package 7 also held
        /// "A", the query returns a value and the method returns true.
        /// </summary>
        private bool KiemTraMaDichVuPhanMemTonTai(string maDichVu, decimal? excludeDichVuId = null)
        {
            const string sql = "SELECT MA_DICH_VU FROM TCDV_DICH_VU_PHAN_MEM WHERE MA_DICH_VU = :MaDichVu";

            var param = new DynamicParameters();
            param.Add("MaDichVu", maDichVu);
            
            var sql1 = sql;
            // The id filter is appended only for updates; inserts compare against every row.
            if (excludeDichVuId != null)
            {
                sql1 += " AND TCDV_DICH_VU_PHAN_MEM_ID != :DichVuId";
                param.Add("DichVuId", excludeDichVuId);
            }
            

            using (var conn = GetDbConnection())
            {
                conn.Open();
                // QueryFirstOrDefault yields null when no row matches, and that null is what makes
                // the result false.
                var ten = conn.QueryFirstOrDefault<string>(sql1, param);
                conn.Close();
                if (ten != null)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Cập nhật gói phần mềm
        /// <summary>
        /// Uniqueness of input.MA_DICH_VU is checked against other packages only. MA_DICH_VU is not
        /// in the SET list, so the stored code itself is not written by this update.
        /// </summary>
        public void CapNhatDichVuPhanMem(TcdvDichVu_PM_BO input)
        {
            if (KiemTraMaDichVuPhanMemTonTai(input.MA_DICH_VU, input.DICH_VU_ID))
            {
                throw new UserFriendlyException("Không thể cập nhật gói cước. Lý do: mã gói cước đã tồn tại");
            }
            
            // The IS_ACTIVE = 0 condition leaves soft-deleted packages untouched, so updating one
            // affects 0 rows and raises the not-found message below.
            const string sql = @"  UPDATE TCDV_DICH_VU_PHAN_MEM
                                  SET NGAY_SUA                   = sysdate,
                                    NGUOI_SUA                    = :UserId,
                                    TEN_DICH_VU                  = :TenDichVu,
                                    PHI_DICH_VU                  = :PhiDichVu,
                                    MO_TA                        = :MoTa,
                                    THOI_GIAN_SU_DUNG            = :ThoiGianSuDung,
                                    DON_VI_THOI_GIAN             = :DonViThoiGian,
                                    LOAI_DICH_VU                 = :LoaiDichVu,
                                    TCDV_QUY_MO_PHAN_MEM_ID      = :TcdvQuyMoPhanMemId
                                  WHERE TCDV_DICH_VU_PHAN_MEM_ID = :DichVuId
                                  AND IS_ACTIVE                  = 0";

            var param = new DynamicParameters();
            param.Add("TenDichvu", input.TEN_DICH_VU);
            param.Add("PhiDichVu", input.PHI_DICH_VU);
            param.Add("MoTa", input.MO_TA);
            param.Add("UserId", input.NGUOI_SUA);
            param.Add("ThoiGianSuDung", input.THOI_GIAN_SU_DUNG);
            param.Add("DonViThoiGian", input.DON_VI_THOI_GIAN_SU_DUNG);
            param.Add("LoaiDichVu", input.LOAI_DICH_VU);
            param.Add("TcdvQuyMoPhanMemId", input.TCDV_QUY_MO_PHAN_MEM_ID);
            param.Add("DichVuId", input.DICH_VU_ID);

            using (var conn = GetDbConnection())
            {
                conn.Open();
                var affectedRows = conn.Execute(sql, param);
                conn.Close();
                if (affectedRows == 0)
                {
                    throw new UserFriendlyException(
                        "Không thể cập nhật gói cước. Lý do: gói cước không tồn tại hoặc đã bị xóa");
                }
            }
        }
        #endregion

        #region xóa gói phần mềm
        /// <summary>
        /// Packages that have ever been registered are soft-deleted so their row survives. Packages
        /// that never were are removed outright.
        /// </summary>
        public void XoaDichVuPhanMem(TcdvDichVu_PM_BO input)
        {
            int affectedRows = 0;

            // Xóa gói cước nào đã được đăng ký
            if (GoiCuocDaDuocDangKy(input.DICH_VU_ID))
            {
                affectedRows = XoaMemDichVuPhanMem(input);
            }
            else
            {
                affectedRows = XoaCungDichVuPhanMem(input);
            }
            // Both paths return 0 when the id does not exist or when an active registration
            // (IS_ACTIVE = 0) references the package.
            if (affectedRows == 0)
            {
                throw new UserFriendlyException("Không thể xóa gói cước. Lý do: Gói cước không tồn tại hoặc bị xóa hoặc đã được đăng ký");
            }
        }

        /// <summary>
        /// Sets IS_ACTIVE to 1 and stamps NGAY_SUA and NGUOI_SUA. The NOT EXISTS clause makes the
        /// update affect 0 rows while an active registration points at the package. There is no
        /// filter on dv1.IS_ACTIVE, so soft-deleting an already soft-deleted row affects 1 row and
        /// succeeds again.
        /// </summary>
        public int XoaMemDichVuPhanMem(TcdvDichVu_PM_BO input)
        {
            const string sql = @"UPDATE TCDV_DICH_VU_PHAN_MEM dv1
                                SET dv1.IS_ACTIVE                  = 1,
                                  dv1.NGAY_SUA                     = sysdate,
                                  dv1.NGUOI_SUA                    = :UserId
                                WHERE dv1.TCDV_DICH_VU_PHAN_MEM_ID = :DichVuId
                                AND NOT EXISTS
                                  (SELECT 1
                                  FROM TCDV_DANG_KY_PHAN_MEM dv2
                                  WHERE dv2.IS_ACTIVE              = 0
                                  AND dv2.TCDV_PHAN_MEM_DICH_VU_ID = :DichVuId
                                  )";

            var param = new DynamicParameters();
            param.Add("DichVuId", input.DICH_VU_ID);
            param.Add("UserId", input.NGUOI_SUA);
            using (var conn = GetDbConnection())
            {
                conn.Open();
                var affectedRows = conn.Execute(sql, param);
                conn.Close();
                return affectedRows;
            }
        }

        /// <summary>
        /// Physically removes the package under the same NOT EXISTS guard as the soft delete. The
        /// single DichVuId value binds both placeholders.
        /// </summary>
        public int XoaCungDichVuPhanMem(TcdvDichVu_PM_BO input)
        {
            const string sql = @"DELETE
                            FROM TCDV_DICH_VU_PHAN_MEM
                            WHERE TCDV_DICH_VU_PHAN_MEM_ID = :DichVuId
                            AND NOT EXISTS
                                (SELECT 1
                                FROM TCDV_DANG_KY_PHAN_MEM dv2
                                WHERE dv2.IS_ACTIVE              = 0
                                AND dv2.TCDV_PHAN_MEM_DICH_VU_ID = :DichVuId
                                )";

            using (var conn = GetDbConnection())
            {
                conn.Open();
                var affectedRows = conn.Execute(sql, new { DichVuId = input.DICH_VU_ID });
                conn.Close();
                return affectedRows;
            }
        }

        /// <summary>
        /// SELECT 1 yields 1 when any registration row, active or not, references the id; with no
        /// row, QueryFirstOrDefault&lt;int?&gt; gives null. Only the value 1 maps to true, so no
        /// rows gives false.
        /// </summary>
        public bool GoiCuocDaDuocDangKy(decimal dichVuId)
        {
            const string sql = "SELECT 1 FROM TCDV_DANG_KY_PHAN_MEM WHERE TCDV_PHAN_MEM_DICH_VU_ID = :DichVuId";
            using (var conn = GetDbConnection())
            {
                conn.Open();
                var value = conn.QueryFirstOrDefault<int?>(sql, new { DichVuId = dichVuId });
                conn.Close();
                if (value != null)
                {
                    switch (value)
                    {
                        case 1:
                            return true;
                    }
                }

                return false;
            }
        }
        #endregion

        #region Lấy danh sách gói cước phần mềm

        /// <summary>
        /// Lists live packages (IS_ACTIVE = 0) with LOAI_DICH_VU = 1, sorted by fee ascending. The
        /// inner JOIN drops packages whose TCDV_QUY_MO_PHAN_MEM_ID has no row in the scale table,
        /// and SO_MUI_TIEM_TOI_DA comes from that scale row.
        /// </summary>
        public List<TcdvDichVu_PM_BO> GetAllDichVuPM_CongNo()
        {
            // The aliases DICH_VU_ID and DON_VI_THOI_GIAN_SU_DUNG let Dapper map the columns onto
            // the TcdvDichVu_PM_BO property names used by the insert and update methods above.
            const string sql = @"SELECT dv.TCDV_DICH_VU_PHAN_MEM_ID AS DICH_VU_ID,
                                  dv.MA_DICH_VU,
                                  dv.TEN_DICH_VU,
                                  dv.THOI_GIAN_SU_DUNG,
                                  dv.DON_VI_THOI_GIAN AS DON_VI_THOI_GIAN_SU_DUNG,
                                  dv.PHI_DICH_VU,
                                  dv.LOAI_DICH_VU AS LOAI_DICH_VU,
                                  dv.MO_TA,
                                  qm.TCDV_QUY_MO_PHAN_MEM_ID,
                                  qm.SO_MUI_TIEM_TOI_DA
                                FROM TCDV_DICH_VU_PHAN_MEM dv
                                JOIN TCDV_QUY_MO_PHAN_MEM qm
                                ON dv.TCDV_QUY_MO_PHAN_MEM_ID = qm.TCDV_QUY_MO_PHAN_MEM_ID
                                WHERE dv.IS_ACTIVE            = 0
                                and dv.LOAI_DICH_VU = 1
                                ORDER BY dv.PHI_DICH_VU";

            using (var conn = GetDbConnection())
            {
                conn.Open();
                var dt = conn.Query<TcdvDichVu_PM_BO>(sql).ToList();
                conn.Close();
                return dt;
            }
        }

        #endregion
    }
}
