/*
 * Manages SMS-service registration rows in the Oracle table DICH_VU_DANG_KY, and writes change
 * audits to a MongoDB collection. Reads go through Dapper via this.Query or a fresh connection.
 * Writes use raw SQL on the EF context, or on an OracleCommand the caller supplies. The two change
 * methods follow the same order: normalize the new phone, reject it if the subject already has an
 * unexpired active registration with it, update the row inside an EF transaction, then update the
 * message schedules and insert audit documents. Throughout, IS_ACTIVE = 0 marks a live row, and
 * setting it to 1 removes the row from every query here.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.DichVuTinNhan;
using DAL;
using DAL.Mongo;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Business.Business.DichVuTinNhan;
using MongoDB.Driver;
using Model;

namespace Business.Business
{
    public partial class DichVuDangKyBusiness : GenericBussiness<DICH_VU_DANG_KY>
    {
         /// <summary>
         /// Runs on the caller's command, so the caller owns its connection and any transaction.
         /// Parameters are cleared first so a reused command does not carry bindings from an
         /// earlier statement. They are added in the same order as the placeholders, which keeps
         /// them matched if the command binds by position, as ODP.NET does by default. NGAY_SUA
         /// comes from the database clock, not from the entity.
         /// </summary>
         public void CapNhatDichVuDangKy(DICH_VU_DANG_KY dichVuDangKy, Oracle.ManagedDataAccess.Client.OracleCommand command)
        {
            command.CommandText = @"update DICH_VU_DANG_KY
                              set DICH_VU_ID = :dichVuId,
                                  SO_TIN_NHAN = :soTinNhan,
                                  SO_TIN_NHAN_CON_LAI = :soTinNhanConLai,
                                  NGAY_HET_HAN = :ngayHetHan,
                                  NGUOI_SUA = :nguoiSua,
                                  NGAY_SUA = SYSDATE
                              WHERE DICH_VU_DANG_KY_ID = :dichVuDangKyId";
            // Without this Clear, a second call on the same command would append six more
            // parameters after the previous six.
            command.Parameters.Clear();
            command.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("dichVuId", dichVuDangKy.DICH_VU_ID));
            command.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("soTinNhan", dichVuDangKy.SO_TIN_NHAN));
            command.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("soTinNhanConLai", dichVuDangKy.SO_TIN_NHAN_CON_LAI));
            command.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("ngayHetHan", dichVuDangKy.NGAY_HET_HAN));
            command.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("nguoiSua", dichVuDangKy.NGUOI_SUA));
            command.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("dichVuDangKyId", dichVuDangKy.DICH_VU_DANG_KY_ID));

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Soft delete: sets IS_ACTIVE to 1 and stamps the modifier, without removing the row. The
        /// returned count is 0 when the id does not exist, so callers can use it to detect a
        /// missing row.
        /// </summary>
        public async Task<int> XoaDichVuDangKyById(decimal dichVuDangKyId, decimal NguoiXoa)
        {
            var sql = @"UPDATE DICH_VU_DANG_KY
                              SET NGAY_SUA = SYSDATE, NGUOI_SUA = :nguoiXoa, IS_ACTIVE = 1
                              WHERE DICH_VU_DANG_KY_ID = :dichVuDangKyId";
            var listParam = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            listParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("nguoiXoa", NguoiXoa));
            listParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("dichVuDangKyId", dichVuDangKyId)); ;
            return await this.context.Database.ExecuteSqlCommandAsync(sql, listParam.ToArray());
        }

        /// <summary>
        /// Returns null unless the registration, its service (DICH_VU) and its subject
        /// (DOI_TUONG_2) all have IS_ACTIVE = 0, because all three joins are inner joins.
        /// </summary>
        public DichVuDangKyBO GetThongTinDangKyDichVu(decimal dichVuDangKyId)
        {
            string sosql = @"select dt.MA_DOI_TUONG, dvdk.DOI_TUONG_ID, dt.HO_TEN, dvdk.DICH_VU_DANG_KY_ID, dvdk.DIEN_THOAI_NHAN_TIN, dv.TEN_DICH_VU, dvdk.NGAY_HET_HAN, dvdk.TEN_NGUOI_DANG_KY, dvdk.DAI_LY_ID, dv.PHI_DICH_VU  from DICH_VU_DANG_KY dvdk
                            join DICH_VU dv on dv.IS_ACTIVE = 0 and dv.DICH_VU_ID = dvdk.DICH_VU_ID
                            join DOI_TUONG_2 dt on dt.IS_ACTIVE = 0 and dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID
                            where dvdk.IS_ACTIVE = 0 and dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId";
            DynamicParameters sosqlParam = new DynamicParameters();
            sosqlParam.Add("dichVuDangKyId", dichVuDangKyId);
            // If several rows match, the first one returned is used.
            var data = this.Query<DichVuDangKyBO>(sosql, sosqlParam);
            return data.FirstOrDefault();
        }

        /// <summary>
        /// Builds the package details used for messaging. DAI_LY_ID here is not read from the
        /// registration itself; it is reached through the creating user (NGUOI_TAO) to that user's
        /// facility and then to the agent row of that facility.
        /// </summary>
        public DichVuDangKyBO GetThongTinGoiCuoc(decimal dichVuDangKyId)
        {
            string sosql = @"SELECT dvdk.DOI_TUONG_ID,
                          dvdk.DICH_VU_DANG_KY_ID,
                          dvdk.DIEN_THOAI_NHAN_TIN,
                          dv.TEN_DICH_VU,
                          dv.THOI_GIAN_NHAN,
                          dv.GIA_BAN,
                          dvdk.SO_TIN_NHAN,
                          dv.MA_DICH_VU,
                          dv.PHI_DICH_VU,
                          dv.DICH_VU_ID,
                          dv.LOAI_DICH_VU,
                          dl.DAI_LY_ID,
                          dvdk.NGAY_BAT_DAU
                        FROM DICH_VU_DANG_KY dvdk
                        JOIN DICH_VU dv
                        ON dv.IS_ACTIVE   = 0
                        AND dv.DICH_VU_ID = dvdk.DICH_VU_ID
                        JOIN DM_NGUOIDUNG dmnd
                        ON dvdk.NGUOI_TAO = dmnd.DM_NGUOIDUNG_ID
                        JOIN COSOTIEMCHUNG cstc
                        ON dmnd.COSO_ID = cstc.COSO_ID
                        JOIN DAI_LY dl
                        ON cstc.COSO_ID             = dl.CO_SO_ID
                        WHERE dvdk.IS_ACTIVE        = 0
                        AND dmnd.IS_ACTIVE          = 0
                        AND cstc.IS_ACTIVE          = 0
                        AND dl.IS_ACTIVE            = 0
                        AND dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId";
            // If the creating user, facility or agent is inactive, the inner joins drop the row
            // and the method returns null. If a facility has several active agents, several rows
            // come back and FirstOrDefault takes whichever the database returns first.
            DynamicParameters sosqlParam = new DynamicParameters();
            sosqlParam.Add("dichVuDangKyId", dichVuDangKyId);
            var data = this.Query<DichVuDangKyBO>(sosql, sosqlParam);
            return data.FirstOrDefault();
        }

        /// <summary>
        /// Changes only the receiving phone and resets the message quota. The database update, the
        /// schedule updates and the Mongo audit all run before Commit. If any of them throws, the
        /// transaction is disposed without being committed, and EF rolls back the SQL update.
        /// </summary>
        public async Task CapNhatSoDienThoaiNhanTin(decimal DichVuDangKyId, decimal DoiTuongId, string SoDienThoaiCu, string SoDienThoaiMoi, UserInfoBO userInfo)
        {
            using (var transaction = context.Database.BeginTransaction())
            {

                // Converts the country-code form to the local form, so duplicate checks and stored
                // values use one format: "84912345678" becomes "0912345678". Only the new number
                // is normalized; SoDienThoaiCu is used exactly as passed. A null SoDienThoaiMoi
                // throws here.
                if (SoDienThoaiMoi.StartsWith("84"))
                {
                    SoDienThoaiMoi = String.Format("0{0}", SoDienThoaiMoi.Substring(2));
                }

                // Counts this subject's active, unexpired registrations that already use the new
                // number. The row being edited is included, so resubmitting its current number
                // also fails the check.
                var sql = @"SELECT COUNT (dich_vu_dang_ky_id)
                                                     FROM dich_vu_dang_ky
                                                    WHERE     doi_tuong_id = :doiTuongId
                                                        AND is_active = 0
                                                        AND ngay_het_han >= SYSDATE
                                                        AND dien_thoai_nhan_tin = :soDienThoai";

                var lstParams = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
                lstParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("doiTuongId", DoiTuongId));
                lstParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("soDienThoai", SoDienThoaiMoi));

                // COUNT always returns one row, so FirstOrDefault yields the count itself, not a
                // default.
                var checkExists = await this.context.Database.SqlQuery<int>(sql, lstParams.ToArray()).FirstOrDefaultAsync();

                if (checkExists > 0)
                {
                    transaction.Rollback();
                    throw new Exception(String.Format("Đối tượng đã được đăng ký dịch vụ tin nhắn tiêm chủng với số điện thoại {0}. Để tiếp tục đăng ký vui lòng cung cấp số điện thoại khác.", SoDienThoaiMoi));
                }

                // Besides the phone, this refills SO_TIN_NHAN_CON_LAI to the full SO_TIN_NHAN and
                // clears KHOA. For example, SO_TIN_NHAN 12 with 3 left becomes 12 left, which
                // makes the row eligible again in KiemTraDieuKienGuiTinNhanMoiTiem.
                var sql2 = @"UPDATE DICH_VU_DANG_KY
                                    SET DIEN_THOAI_NHAN_TIN = :soDienThoai, NGAY_SUA = SYSDATE, NGUOI_SUA = :nguoiSua, SO_TIN_NHAN_CON_LAI = SO_TIN_NHAN, KHOA = 0
                                    WHERE IS_ACTIVE = 0 AND DICH_VU_DANG_KY_ID = :dichVuDangKyId";
                // The list is reused, so it must be cleared or the two check parameters would be
                // sent ahead of the update's three.
                lstParams.Clear();
                lstParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("soDienThoai", SoDienThoaiMoi));
                lstParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("nguoiSua", userInfo.UserID));
                lstParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("dichVuDangKyId", DichVuDangKyId));

                var effectedRows = await this.context.Database.ExecuteSqlCommandAsync(sql2, lstParams.ToArray());

                // Zero rows means the id is missing or already soft-deleted (IS_ACTIVE not 0).
                // Anything other than exactly one row aborts the change.
                if (effectedRows != 1)
                {
                    transaction.Rollback();
                    throw new Exception("Không thể cập nhật số điện thoại nhận tin. Vui lòng thử lại sau.");
                }

                // Propagates the new number to the schedule rows of this registration and to
                // pending invitation messages. Those messages are matched by subject and old
                // number.
                var lichNhanTinBusiness = new LichNhanTinOrcBusiness();
                lichNhanTinBusiness.CapNhatSoDienThoai(DichVuDangKyId, SoDienThoaiMoi);

                var tinNhanMoiTiemBusiness = new TinNhanMoiTiemOrcBusiness();
                tinNhanMoiTiemBusiness.CapNhatSoDienThoai(DoiTuongId, SoDienThoaiCu, SoDienThoaiMoi);

                var dichVuAuditData = new DICH_VU_AUDIT()
                {
                    ROW_ID = DichVuDangKyId,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIEN_THOAI_NHAN_TIN",
                    CHANGED_COLUMN_DISPLAY_NAME = "Số điện thoại",
                    CHANGED_DATE = DateTime.Now,
                    CHANGED_TABLE = "DICH_VU_DANG_KY",
                    OLD_VALUE = SoDienThoaiCu,
                    NEW_VALUE = SoDienThoaiMoi
                };

                var dichVuAuditRepository = new MongoDbRepository<DICH_VU_AUDIT>();
                await dichVuAuditRepository.Collection.InsertOneAsync(dichVuAuditData);

                // Committed only after the Mongo audit insert has succeeded.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Moves a registration to another subject, phone and registrant name. Unlike
        /// CapNhatSoDienThoaiNhanTin, it does not reset the quota or KHOA. It commits right after
        /// the SQL update, so the schedule rebuild, the deletion of old messages and the three
        /// audits run outside the transaction. A failure in any of them does not undo the committed
        /// row change.
        /// </summary>
        public async Task CapNhatDoiTuongDangKyDichVu(decimal DichVuDangKyId, decimal DoiTuongIdCu,
            decimal DoiTuongIdMoi, string SoDienThoaiCu, string SoDienThoaiMoi, string TenNguoiDangKyCu,
            string TenNguoiDangKyMoi, UserInfoBO userInfo)
        {
            using (var transaction = context.Database.BeginTransaction())
            {

                // Same normalization as in CapNhatSoDienThoaiNhanTin; for example, "84987..."
                // becomes "0987...".
                if (SoDienThoaiMoi.StartsWith("84"))
                {
                    SoDienThoaiMoi = String.Format("0{0}", SoDienThoaiMoi.Substring(2));
                }

                var sql = @"SELECT COUNT (dich_vu_dang_ky_id)
                                                     FROM dich_vu_dang_ky
                                                    WHERE     doi_tuong_id = :doiTuongId
                                                        AND is_active = 0
                                                        AND ngay_het_han >= SYSDATE
                                                        AND dien_thoai_nhan_tin = :soDienThoai";

                var lstParams = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
                // The duplicate check targets the new subject, because that is the subject the row
                // will belong to after the update.
                lstParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("doiTuongId", DoiTuongIdMoi));
                lstParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("soDienThoai", SoDienThoaiMoi));

                var checkExists = await this.context.Database.SqlQuery<int>(sql, lstParams.ToArray()).FirstOrDefaultAsync();

                if (checkExists > 0)
                {
                    transaction.Rollback();
                    throw new Exception(String.Format("Đối tượng đã được đăng ký dịch vụ tin nhắn tiêm chủng với số điện thoại {0}. Để tiếp tục đăng ký vui lòng cung cấp số điện thoại khác.", SoDienThoaiMoi));
                }

                var sql2 = @"UPDATE DICH_VU_DANG_KY
                                    SET DIEN_THOAI_NHAN_TIN = :soDienThoai, NGAY_SUA = SYSDATE, NGUOI_SUA = :nguoiSua, DOI_TUONG_ID = :doiTuongId, TEN_NGUOI_DANG_KY = :tenNguoiDangKy
                                    WHERE IS_ACTIVE = 0 AND DICH_VU_DANG_KY_ID = :dichVuDangKyId";
                lstParams.Clear();
                lstParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("soDienThoai", SoDienThoaiMoi));
                lstParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("nguoiSua", userInfo.UserID));
                lstParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("doiTuongId", DoiTuongIdMoi));
                lstParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("tenNguoiDangKy", TenNguoiDangKyMoi));
                lstParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("dichVuDangKyId", DichVuDangKyId));

                var effectedRows = await this.context.Database.ExecuteSqlCommandAsync(sql2, lstParams.ToArray());

                if (effectedRows != 1)
                {
                    transaction.Rollback();
                    throw new Exception("Không thể cập nhật số điện thoại nhận tin. Vui lòng thử lại sau.");
                }

                // Committed before the follow-up steps below, which therefore see the new
                // DOI_TUONG_ID and phone.
                transaction.Commit();

                var lichNhanTinBusiness = new LichNhanTinOrcBusiness();
                // The schedule is regenerated from the updated row, not patched. Unsent
                // invitations tied to the old subject and old number are removed.
                await lichNhanTinBusiness.SinhLaiLichNhanTin(DichVuDangKyId);

                var tinNhanMoiTiemBusiness = new TinNhanMoiTiemOrcBusiness();
                tinNhanMoiTiemBusiness.XoaTinNhanChuaGui(DoiTuongIdCu, SoDienThoaiCu);

                // Three audit documents are written, one for each changed column, each with its
                // own DateTime.Now. All of them are written even if a value did not actually
                // change.
                var dichVuAuditData = new DICH_VU_AUDIT()
                {
                    ROW_ID = DichVuDangKyId,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIEN_THOAI_NHAN_TIN",
                    CHANGED_COLUMN_DISPLAY_NAME = "Số điện thoại",
                    CHANGED_DATE = DateTime.Now,
                    CHANGED_TABLE = "DICH_VU_DANG_KY",
                    OLD_VALUE = SoDienThoaiCu,
                    NEW_VALUE = SoDienThoaiMoi
                };

                var dichVuAuditRepository = new MongoDbRepository<DICH_VU_AUDIT>();
                await dichVuAuditRepository.Collection.InsertOneAsync(dichVuAuditData);

                var doiTuongAuditData = new DICH_VU_AUDIT()
                {
                    ROW_ID = DichVuDangKyId,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DOI_TUONG_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Đối tượng",
                    CHANGED_DATE = DateTime.Now,
                    CHANGED_TABLE = "DICH_VU_DANG_KY",
                    OLD_VALUE = DoiTuongIdCu.ToString(),
                    NEW_VALUE = DoiTuongIdMoi.ToString()
                };

                await dichVuAuditRepository.Collection.InsertOneAsync(doiTuongAuditData);

                var tenNguoiDangKyAuditData = new DICH_VU_AUDIT()
                {
                    ROW_ID = DichVuDangKyId,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TEN_NGUOI_DANG_KY",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tên người đăng ký",
                    CHANGED_DATE = DateTime.Now,
                    CHANGED_TABLE = "DICH_VU_DANG_KY",
                    OLD_VALUE = TenNguoiDangKyCu,
                    NEW_VALUE = TenNguoiDangKyMoi
                };

                await dichVuAuditRepository.Collection.InsertOneAsync(tenNguoiDangKyAuditData);
            }
        }

        /// <summary>
        /// True only when the registration is active, has messages left, is not locked (KHOA = 0),
        /// and has not expired by calendar day. trunc drops the time on both sides, so an expiry of
        /// today at 08:00 still passes at 15:00.
        /// </summary>
        public bool KiemTraDieuKienGuiTinNhanMoiTiem(decimal dichVuDangKyId)
        {
            // Opens its own Dapper connection instead of the EF context, so it does not see
            // uncommitted changes from an open transaction on the context.
            using (IDbConnection dbConnection = GetDbConnection())
            {
                dbConnection.Open();
                var sql = @"SELECT count(*) FROM DICH_VU_DANG_KY WHERE IS_ACTIVE = 0 AND SO_TIN_NHAN_CON_LAI > 0 AND KHOA = 0 AND trunc(NGAY_HET_HAN) >= trunc(sysdate) AND DICH_VU_DANG_KY_ID = :DICH_VU_DANG_KY_ID";
                var count = dbConnection.QueryFirst<int>(sql, new
                {
                    DICH_VU_DANG_KY_ID = dichVuDangKyId
                });
                dbConnection.Close();
                return count > 0;
            }
        }

        /// <summary>
        /// Looks up the facility's login name, collaborator code and place names. Province is an
        /// inner join, but district and commune are left joins, so a facility without them still
        /// returns a row, with null TEN_HUYEN or TEN_XA.
        /// </summary>
        public CoSoDangKyDichVuBO GetThongTinCoSoDangKyDichVuByCoSoId(decimal coSoId)
        {
            // GROUP BY over every selected column removes duplicate rows from the user and agent
            // joins. Different login names still produce separate rows, and FirstOrDefault keeps
            // one of them with no defined order.
            string sosql = @"SELECT nd.TENDANGNHAP TEN_DANG_NHAP,
                              dl.MA_CONG_TAC_VIEN,
                              cstc.TENCOSO TEN_CO_SO,
                              t.TENTINH TEN_TINH,
                              h.TENHUYEN TEN_HUYEN,
                              x.TENXA TEN_XA
                            FROM DM_NGUOIDUNG nd
                            JOIN DAI_LY dl ON nd.COSO_ID = dl.CO_SO_ID
                            JOIN COSOTIEMCHUNG cstc ON dl.CO_SO_ID = cstc.COSO_ID
                            JOIN TINH t ON cstc.TINH_ID = t.TINH_ID and t.IS_ACTIVE = 0
                            LEFT JOIN HUYEN h ON cstc.HUYEN_ID = h.HUYEN_ID and h.IS_ACTIVE = 0
                            LEFT JOIN XA x ON cstc.XA_ID      = x.XA_ID and x.IS_ACTIVE = 0
                            WHERE dl.IS_ACTIVE = 0
                            AND nd.IS_ACTIVE = 0
                            AND cstc.IS_ACTIVE = 0
                            AND cstc.COSO_ID     = :coSoId
                            GROUP BY nd.TENDANGNHAP,
                              dl.MA_CONG_TAC_VIEN,
                              cstc.TENCOSO,
                              t.TENTINH,
                              h.TENHUYEN,
                              x.TENXA";
            DynamicParameters sosqlParam = new DynamicParameters();
            sosqlParam.Add("coSoId", coSoId);
            var data = this.Query<CoSoDangKyDichVuBO>(sosql, sosqlParam);
            return data.FirstOrDefault();
        }
        /// <summary>
        /// The same lookup keyed by commune id. Here the province, district and commune joins are
        /// all inner and have no IS_ACTIVE filter, so a facility without a district or commune is
        /// not returned.
        /// </summary>
        public CoSoDangKyDichVuBO GetThongTinCoSoDangKyDichVu(int? xaId)
        {
            string sosql = @"SELECT nd.TENDANGNHAP TEN_DANG_NHAP,
                              dl.MA_CONG_TAC_VIEN,
                              cstc.TENCOSO TEN_CO_SO,
                              t.TENTINH TEN_TINH,
                              h.TENHUYEN TEN_HUYEN,
                              x.TENXA TEN_XA
                            FROM DM_NGUOIDUNG nd
                            JOIN DAI_LY dl
                            ON nd.COSO_ID = dl.CO_SO_ID
                            JOIN COSOTIEMCHUNG cstc
                            ON dl.CO_SO_ID = cstc.COSO_ID
                            JOIN TINH t
                            ON cstc.TINH_ID = t.TINH_ID
                            JOIN HUYEN h
                            ON cstc.HUYEN_ID = h.HUYEN_ID
                            JOIN XA x
                            ON cstc.XA_ID      = x.XA_ID
                            WHERE dl.IS_ACTIVE = 0
                            AND nd.IS_ACTIVE = 0
                            AND cstc.IS_ACTIVE = 0
                            AND cstc.XA_ID     = :pXA_ID
                            GROUP BY nd.TENDANGNHAP,
                              dl.MA_CONG_TAC_VIEN,
                              cstc.TENCOSO,
                              t.TENTINH,
                              h.TENHUYEN,
                              x.TENXA";
            DynamicParameters sosqlParam = new DynamicParameters();
            // A null xaId is bound as NULL, and "XA_ID = NULL" never matches in SQL, so the method
            // returns null.
            sosqlParam.Add("pXA_ID", xaId);
            var data = this.Query<CoSoDangKyDichVuBO>(sosql, sosqlParam);
            return data.FirstOrDefault();
        }

        /// <summary>
        /// Recomputes the remaining-message counter for registrations that appear to have used more
        /// than 8 messages. The used count is recalculated as the number of distinct (content,
        /// phone) pairs in the message log for the registration's subject and phone, so repeated
        /// sends of the same text count once.
        /// </summary>
        public async Task CongLaiSoTinNhanBiGuiLap()
        {
            var logTinNhanBusiness = new LogTinNhanOrcBusiness();
            // Selects registrations whose used count (SO_TIN_NHAN - SO_TIN_NHAN_CON_LAI) is over
            // 8. For example, 20 total with 11 left (9 used) is selected; 20 total with 12 left is
            // not.
            var sql = @"select * From DICH_VU_DANG_KY where IS_ACTIVE = 0 and (SO_TIN_NHAN - SO_TIN_NHAN_CON_LAI > 8)";
            var dichVuDangKyLst = await this.context.Database.SqlQuery<DICH_VU_DANG_KY>(sql).ToListAsync();

            if(dichVuDangKyLst!= null && dichVuDangKyLst.Count > 0)
            {
                string updateSql = "Update DICH_VU_DANG_KY SET SO_TIN_NHAN_CON_LAI = SO_TIN_NHAN - :soLuongTinNhanDaSuDung where DICH_VU_DANG_KY_ID = :dichVuDangKyId";
                var lstParams = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
                foreach (var dichVuDK in dichVuDangKyLst)
                {
                    // DOI_TUONG_ID.Value throws if a selected row has no subject id.
                    var logTinNhanLst = await logTinNhanBusiness.GetByDoiTuongAndSoDienThoai(dichVuDK.DOI_TUONG_ID.Value, dichVuDK.DIEN_THOAI_NHAN_TIN);
                    if (logTinNhanLst != null && logTinNhanLst.Count > 0)
                    {
                        // Worked case: 15 log rows holding 10 distinct texts to one number give
                        // soLuongGroup 10. With SO_TIN_NHAN 20, the row's remaining count is then
                        // set to 10.
                        int soLuongGroup = logTinNhanLst.GroupBy(x => new { x.NOI_DUNG, x.SO_DIEN_THOAI }).Count();
                        if(soLuongGroup > 0)
                        {
                            // Parameters are rebuilt for every registration, because the list is
                            // shared across loop iterations.
                            lstParams.Clear();
                            lstParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("soLuongTinNhanDaSuDung", soLuongGroup));
                            lstParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("dichVuDangKyId", dichVuDK.DICH_VU_DANG_KY_ID));
                            // Each update runs and commits on its own, not in one transaction. If
                            // a later row fails, the earlier corrections remain.
                            await this.context.Database.ExecuteSqlCommandAsync(updateSql, lstParams.ToArray());
                        }
                    }
                }
            }
        }
    }
}
