/*
 * Cancels a paid service registration and refunds its fee to an agent balance, builds activation
 * message text from templates, and deducts one message from a registration's remaining quota. Both
 * cancel methods share the context field and run the same steps in one transaction: delete the
 * registration, read the prior balance, credit the agent, insert a balance-movement row, remove
 * reminder messages, then commit. They differ in the balance column they credit and the LOAI_VI
 * value they log. The two message builders read registration data, pick the agent's template or
 * the one stored under agent -1, and fill its placeholders. The quota method uses its own Dapper
 * connection, outside any transaction here.
 */
using Business.Business.DichVuTinNhan;
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DichVuDangKyBusiness : GenericBussiness<DICH_VU_DANG_KY>
    {
        /// <summary>
        /// Refunds into so_du_tai_khoan and logs the movement with LOAI_VI 1. Every failure check
        /// rolls back and throws, so the caller sees an exception and no partial change persists.
        /// dvdk supplies the service, subject and phone, and dichVuDangKyId is the key the SQL
        /// lookups use.
        /// </summary>
        public async Task HuyDangKyDichVuThanhToanBangTheCao(DICH_VU_DANG_KY dvdk, decimal userId, decimal? dichVuDangKyId)
        {
            // The using block disposes this transaction, so an exception from an awaited call
            // before Commit leaves nothing committed.
            using (var transaction = context.Database.BeginTransaction())
            {
                // A result below 1 means no row was removed, so there is nothing to refund.
                // Rolling back here keeps the fee from being credited for a registration that was
                // not found.
                if (await XoaDichVuDangKyById(dvdk.DICH_VU_DANG_KY_ID, userId) < 1)
                {
                    transaction.Rollback();
                    throw new Exception("Không tìm thấy dịch vụ đăng ký cần hủy.");
                }

                // Called before the credit UPDATE, so its value is taken before the fee is added;
                // it is later stored as SO_DU_TRUOC_GIAO_DICH.
                decimal soDuTruocGiaoDich = await LaySoDuTruocGiaoDich(dichVuDangKyId);

                // The agent is reached through the registration's creator: the creator user, that
                // user's facility, then the facility's agent row. In SQL, NULL plus a number is
                // NULL, so without the final IS NOT NULL guard a missing fee row would blank the
                // balance instead of matching no rows. Example: a balance of 500000 and a fee of
                // 50000 give 550000. The agent subquery must yield one row, because Oracle raises
                // an error when a scalar subquery returns several.
                string sqlCong = @"UPDATE dai_ly
                                               SET so_du_tai_khoan =
                                                      (  so_du_tai_khoan
                                                       + (SELECT phi_dich_vu
                                                            FROM dich_vu
                                                           WHERE is_active = 0 AND dich_vu_id = :dichVuId)),
                                                   NGAY_SUA = SYSDATE,
                                                   NGUOI_SUA = :nguoiSua
                                             WHERE     dai_ly_id = (SELECT dl.DAI_LY_ID FROM DAI_LY dl
                                                                    JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = dl.CO_SO_ID
                                                                    JOIN DM_NGUOIDUNG nd ON nd.COSO_ID = cs.COSO_ID
                                                                    JOIN DICH_VU_DANG_KY dvdk ON dvdk.NGUOI_TAO = nd.DM_NGUOIDUNG_ID
                                                                    WHERE dl.IS_ACTIVE =0 AND dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId)
                                               AND (SELECT phi_dich_vu
                                                            FROM dich_vu
                                                           WHERE is_active = 0 AND dich_vu_id = :dichVuId1) IS NOT NULL";

                // ODP.NET binds by position unless BindByName is set. These parameters must stay
                // in the order the placeholders appear in the SQL: dichVuId, nguoiSua,
                // dichVuDangKyId, dichVuId1.
                List<OracleParameter> parameters = new List<OracleParameter>();
                parameters.Add(new OracleParameter("dichVuId", dvdk.DICH_VU_ID));
                parameters.Add(new OracleParameter("nguoiSua", userId));
                parameters.Add(new OracleParameter("dichVuDangKyId", dichVuDangKyId));
                parameters.Add(new OracleParameter("dichVuId1", dvdk.DICH_VU_ID));

                // Exactly one agent row must change. Zero means no active agent or no active
                // service fee was found for this registration. The registration deletion above is
                // then undone by the rollback.
                if (context.Database.ExecuteSqlCommand(sqlCong, parameters.ToArray()) != 1)
                {
                    // rollback and throw exception
                    transaction.Rollback();
                    throw new Exception("Hủy dịch vụ thất bại. Không thể cộng tiền vào tài khoản đại lý.");
                }

                // The sequence value is taken only after the credit succeeded. A rollback does not
                // return an Oracle sequence value, so a later failure still uses it up.
                decimal nguyenBDSDSequenceValue = GetNextSEQValue("TCMR_BIEN_DONG_SO_DU_SEQ");

                // SO_DU_SAU_GIAO_DICH is read from DAI_LY inside the same transaction after the
                // UPDATE, so it sees the credited balance (550000 in the example above). SO_TIEN
                // repeats the fee lookup, and DAI_LY_ID repeats the creator-to-agent join.
                string strIns = @"INSERT
                                    INTO TCMR_BIEN_DONG_SO_DU
                                      (
                                        TCMR_BIEN_DONG_SO_DU_ID,
                                        THOI_GIAN_GIAO_DICH,
                                        SO_TIEN,
                                        SO_DU_TRUOC_GIAO_DICH,
                                        SO_DU_SAU_GIAO_DICH,
                                        META_DATA,
                                        NGAY_TAO,
                                        NGUOI_TAO,
                                        LOAI_GIAO_DICH,
                                        DAI_LY_ID, LOAI_VI
                                      )
                                      VALUES
                                      (
                                        :P_TCMR_BIEN_DONG_SO_DU_ID,
                                        Sysdate,
                                        (SELECT phi_dich_vu
                                                            FROM dich_vu
                                                           WHERE is_active = 0 AND dich_vu_id = :dichVuId) ,
                                        :P_SO_DU_TRUOC_GIAO_DICH,
                                        ( SELECT dl.so_du_tai_khoan FROM DAI_LY dl
                                                                    JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = dl.CO_SO_ID
                                                                    JOIN DM_NGUOIDUNG nd ON nd.COSO_ID = cs.COSO_ID
                                                                    JOIN DICH_VU_DANG_KY dvdk ON dvdk.NGUOI_TAO = nd.DM_NGUOIDUNG_ID
                                                                    WHERE dl.IS_ACTIVE =0 AND dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId ),
                                        :P_META_DATA,
                                        Sysdate,
                                        :P_NGUOI_TAO,
                                        3,
                                        ( SELECT dl.DAI_LY_ID FROM DAI_LY dl
                                                                    JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = dl.CO_SO_ID
                                                                    JOIN DM_NGUOIDUNG nd ON nd.COSO_ID = cs.COSO_ID
                                                                    JOIN DICH_VU_DANG_KY dvdk ON dvdk.NGUOI_TAO = nd.DM_NGUOIDUNG_ID
                                                                    WHERE dl.IS_ACTIVE =0 AND dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId1 ),
                                        :LOAI_VI
                                      ) ";

                // With registration 12, subject 34 and service 5, this gives
                // "[{DICH_VU_DANG_KY_ID:12,DOI_TUONG_ID:34,SO_DIEN_THOAI:<phone>,DICH_VU_ID_CU:5}]".
                // A null dichVuDangKyId prints as an empty field, because a null nullable decimal
                // gives "" from ToString.
                string metaData = String.Format("DICH_VU_DANG_KY_ID:{0},DOI_TUONG_ID:{1},SO_DIEN_THOAI:{2},DICH_VU_ID_CU:{3}", new object[] { dichVuDangKyId.ToString(), dvdk.DOI_TUONG_ID.ToString(), dvdk.DIEN_THOAI_NHAN_TIN.ToString(), dvdk.DICH_VU_ID.ToString() });
                metaData = "[{" + metaData + "}]";

                // These entries follow the order in which placeholders appear in the INSERT.
                // dichVuDangKyId and dichVuDangKyId1 carry the same value because each placeholder
                // occurrence needs its own entry.
                parameters = new List<OracleParameter>();
                parameters.Add(new OracleParameter("P_TCMR_BIEN_DONG_SO_DU_ID", nguyenBDSDSequenceValue));
                parameters.Add(new OracleParameter("dichVuId", dvdk.DICH_VU_ID));
                parameters.Add(new OracleParameter("P_SO_DU_TRUOC_GIAO_DICH", soDuTruocGiaoDich));
                parameters.Add(new OracleParameter("dichVuDangKyId", dichVuDangKyId));
                parameters.Add(new OracleParameter("P_META_DATA", metaData));
                parameters.Add(new OracleParameter("P_NGUOI_TAO", userId));
                parameters.Add(new OracleParameter("dichVuDangKyId1", dichVuDangKyId));
                // In this method, LOAI_VI 1 goes with the so_du_tai_khoan credit. The other cancel
                // method pairs 2 with so_du_tai_khoan_vtpay.
                parameters.Add(new OracleParameter("LOAI_VI", 1));
                int rs = context.Database.ExecuteSqlCommand(strIns, parameters.ToArray());

                // On a mismatch, the rollback also undoes the credit and the registration deletion
                // made earlier in this transaction.
                if (rs != 1)
                {
                    transaction.Rollback();
                    throw new Exception("Hủy dịch vụ thất bại. Không thể cập nhật biến động số dư.");
                }

                // Xóa tin nhắn nhắc lịch
                LichNhanTinOrcBusiness orcBusiness = new LichNhanTinOrcBusiness();
                // This call runs before Commit. If it throws, the using block disposes the
                // uncommitted transaction.
                orcBusiness.DeleteByDichVuDangKyId(dvdk.DICH_VU_DANG_KY_ID);

                // Only here do the deletion, the credit and the movement row become permanent
                // together.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Follows the same steps as the method above. It differs only in the credited column,
        /// so_du_tai_khoan_vtpay, and in LOAI_VI 2, so keep the two methods' SQL and parameter
        /// order in step when changing either.
        /// </summary>
        public async Task HuyDangKyDichVuThanhToanBangViettelPay(DICH_VU_DANG_KY dvdk, decimal userId, decimal? dichVuDangKyId)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                // Nothing deleted means nothing to refund, so the transaction is rolled back
                // before any balance changes.
                if (await XoaDichVuDangKyById(dvdk.DICH_VU_DANG_KY_ID, userId) < 1)
                {
                    transaction.Rollback();
                    throw new Exception("Không tìm thấy dịch vụ đăng ký cần hủy.");
                }

                // This is the same helper the card path uses, called before the credit so it reads
                // the balance as it stood before the refund.
                decimal soDuTruocGiaoDich = await LaySoDuTruocGiaoDich(dichVuDangKyId);

                // Credits the second wallet column through the same creator-to-agent join. The IS
                // NOT NULL guard again keeps a missing fee from turning the balance into NULL.
                string sqlCong = @"UPDATE dai_ly
                                               SET so_du_tai_khoan_vtpay =
                                                      (  so_du_tai_khoan_vtpay
                                                       + (SELECT phi_dich_vu
                                                            FROM dich_vu
                                                           WHERE is_active = 0 AND dich_vu_id = :dichVuId)),
                                                   NGAY_SUA = SYSDATE,
                                                   NGUOI_SUA = :nguoiSua
                                             WHERE     dai_ly_id = (SELECT dl.DAI_LY_ID FROM DAI_LY dl
                                                                    JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = dl.CO_SO_ID
                                                                    JOIN DM_NGUOIDUNG nd ON nd.COSO_ID = cs.COSO_ID
                                                                    JOIN DICH_VU_DANG_KY dvdk ON dvdk.NGUOI_TAO = nd.DM_NGUOIDUNG_ID
                                                                    WHERE dl.IS_ACTIVE =0 AND dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId)
                                               AND (SELECT phi_dich_vu
                                                            FROM dich_vu
                                                           WHERE is_active = 0 AND dich_vu_id = :dichVuId1) IS NOT NULL";

                // Binding is positional here too, so dichVuId, nguoiSua, dichVuDangKyId and
                // dichVuId1 must stay in placeholder order. The fee placeholder appears twice, so
                // it needs two entries.
                List<OracleParameter> parameters = new List<OracleParameter>();
                parameters.Add(new OracleParameter("dichVuId", dvdk.DICH_VU_ID));
                parameters.Add(new OracleParameter("nguoiSua", userId));
                parameters.Add(new OracleParameter("dichVuDangKyId", dichVuDangKyId));
                parameters.Add(new OracleParameter("dichVuId1", dvdk.DICH_VU_ID));

                // Exactly one agent row must change. Zero rows means no active agent or no active
                // fee was found, and the rollback also restores the deleted registration.
                if (context.Database.ExecuteSqlCommand(sqlCong, parameters.ToArray()) != 1)
                {
                    // rollback and throw exception
                    transaction.Rollback();
                    throw new Exception("Hủy dịch vụ thất bại. Không thể cộng tiền vào tài khoản đại lý.");
                }

                // The value is consumed even if the insert below fails and the transaction rolls
                // back.
                decimal nguyenBDSDSequenceValue = GetNextSEQValue("TCMR_BIEN_DONG_SO_DU_SEQ");

                // The after-balance subquery reads so_du_tai_khoan_vtpay, so the logged balance
                // matches the column credited above.
                string strIns = @"INSERT
                                    INTO TCMR_BIEN_DONG_SO_DU
                                      (
                                        TCMR_BIEN_DONG_SO_DU_ID,
                                        THOI_GIAN_GIAO_DICH,
                                        SO_TIEN,
                                        SO_DU_TRUOC_GIAO_DICH,
                                        SO_DU_SAU_GIAO_DICH,
                                        META_DATA,
                                        NGAY_TAO,
                                        NGUOI_TAO,
                                        LOAI_GIAO_DICH,
                                        DAI_LY_ID, LOAI_VI
                                      )
                                      VALUES
                                      (
                                        :P_TCMR_BIEN_DONG_SO_DU_ID,
                                        Sysdate,
                                        (SELECT phi_dich_vu
                                                            FROM dich_vu
                                                           WHERE is_active = 0 AND dich_vu_id = :dichVuId) ,
                                        :P_SO_DU_TRUOC_GIAO_DICH,
                                        ( SELECT dl.so_du_tai_khoan_vtpay FROM DAI_LY dl
                                                                    JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = dl.CO_SO_ID
                                                                    JOIN DM_NGUOIDUNG nd ON nd.COSO_ID = cs.COSO_ID
                                                                    JOIN DICH_VU_DANG_KY dvdk ON dvdk.NGUOI_TAO = nd.DM_NGUOIDUNG_ID
                                                                    WHERE dl.IS_ACTIVE =0 AND dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId ),
                                        :P_META_DATA,
                                        Sysdate,
                                        :P_NGUOI_TAO,
                                        3,
                                        ( SELECT dl.DAI_LY_ID FROM DAI_LY dl
                                                                    JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = dl.CO_SO_ID
                                                                    JOIN DM_NGUOIDUNG nd ON nd.COSO_ID = cs.COSO_ID
                                                                    JOIN DICH_VU_DANG_KY dvdk ON dvdk.NGUOI_TAO = nd.DM_NGUOIDUNG_ID
                                                                    WHERE dl.IS_ACTIVE =0 AND dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId1 ),
                                        :LOAI_VI
                                      ) ";

                // The metadata format is the same as in the card method. A null dichVuDangKyId
                // leaves the first field empty.
                string metaData = String.Format("DICH_VU_DANG_KY_ID:{0},DOI_TUONG_ID:{1},SO_DIEN_THOAI:{2},DICH_VU_ID_CU:{3}", new object[] { dichVuDangKyId.ToString(), dvdk.DOI_TUONG_ID.ToString(), dvdk.DIEN_THOAI_NHAN_TIN.ToString(), dvdk.DICH_VU_ID.ToString() });
                metaData = "[{" + metaData + "}]";

                // Order must match the INSERT placeholders: id, fee service, prior balance,
                // after-balance key, metadata, creator, agent key, wallet.
                parameters = new List<OracleParameter>();
                parameters.Add(new OracleParameter("P_TCMR_BIEN_DONG_SO_DU_ID", nguyenBDSDSequenceValue));
                parameters.Add(new OracleParameter("dichVuId", dvdk.DICH_VU_ID));
                parameters.Add(new OracleParameter("P_SO_DU_TRUOC_GIAO_DICH", soDuTruocGiaoDich));
                parameters.Add(new OracleParameter("dichVuDangKyId", dichVuDangKyId));
                parameters.Add(new OracleParameter("P_META_DATA", metaData));
                parameters.Add(new OracleParameter("P_NGUOI_TAO", userId));
                parameters.Add(new OracleParameter("dichVuDangKyId1", dichVuDangKyId));
                // LOAI_VI 2 marks this movement as belonging to the so_du_tai_khoan_vtpay wallet.
                parameters.Add(new OracleParameter("LOAI_VI", 2));
                int rs = context.Database.ExecuteSqlCommand(strIns, parameters.ToArray());

                // On a mismatch, the rollback removes the credit and restores the registration
                // along with the missing movement row.
                if (rs != 1)
                {
                    transaction.Rollback();
                    throw new Exception("Hủy dịch vụ thất bại. Không thể cập nhật biến động số dư.");
                }

                // Xóa tin nhắn nhắc lịch
                LichNhanTinOrcBusiness orcBusiness = new LichNhanTinOrcBusiness();
                // If this throws, Commit is skipped and disposal leaves the whole cancellation
                // uncommitted.
                orcBusiness.DeleteByDichVuDangKyId(dvdk.DICH_VU_DANG_KY_ID);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Returns an empty string both when no row passes the query's filters and when any step
        /// throws, so callers cannot tell the two cases apart.
        /// </summary>
        public async Task<string> GetNoiDungTinNhanKichHoat(decimal dichVuDangKyId)
        {
            // Both template lookups below use this message type, first for the agent and then for
            // the -1 entry.
            short maLoaiTinNhan_DichVu = 1;

            try
            {
                // Column aliases must match ThongTinGoiDichVu property names, because SqlQuery
                // maps columns by name. NgayHetHan is formatted in SQL as DD/MM/YYYY, so {NGAY}
                // receives that exact text.
                const string sql = @"SELECT d.HO_TEN as HoTen, dv.MA_DICH_VU MaDichVu, TO_CHAR(dvdk.NGAY_HET_HAN,'DD/MM/YYYY') NgayHetHan, dvdk.DAI_LY_ID DaiLyId                             
                             FROM DICH_VU_DANG_KY dvdk
                             JOIN DICH_VU dv ON dvdk.DICH_VU_ID = dv.DICH_VU_ID AND dv.IS_ACTIVE = 0
                             JOIN DOI_TUONG_2 d ON dvdk.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                             WHERE dvdk.IS_ACTIVE = 0  AND d.IS_ACTIVE = 0
                             AND dvdk.DICH_VU_DANG_KY_ID = :DICH_VU_DANG_KY_ID";

                var parameters = new List<OracleParameter>
                {
                    new OracleParameter("DICH_VU_DANG_KY_ID", dichVuDangKyId)
                };

                // FirstOrDefaultAsync yields null when the registration, its service or its
                // subject row is missing or fails the IS_ACTIVE filters.
                var thongTinGoi = await context.Database.SqlQuery<ThongTinGoiDichVu>(sql, parameters.ToArray()).FirstOrDefaultAsync();

                if (thongTinGoi != null)
                {
                    MauTinNhanBusiness mauTinNhanBus = new MauTinNhanBusiness();
                    string noiDungTinNhan = await mauTinNhanBus.GetNoiDungTheoLoaiTinNhan(thongTinGoi.DaiLyId, maLoaiTinNhan_DichVu);

                    // Dai ly khong co noi dung tin nhan, lay noi dung tin nhan mac dinh
                    if (string.IsNullOrEmpty(noiDungTinNhan))
                    {
                        // The template stored under agent id -1 serves as the fallback whenever
                        // the agent's own template is null or empty.
                        noiDungTinNhan = await mauTinNhanBus.GetNoiDungTheoLoaiTinNhan(-1, maLoaiTinNhan_DichVu);
                    }

                    // String.Replace with a null new value removes the placeholder. For example, a
                    // null HoTen turns "Xin chao {HO_TEN}" into "Xin chao ".
                    string msg = noiDungTinNhan.Replace("{HO_TEN}", thongTinGoi.HoTen).Replace("{NGAY}", thongTinGoi.NgayHetHan).ToString();

                    return msg;
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The empty return matches the no-row
                // result.
                log.Error(string.Format("Lỗi lấy nội dung tin nhắn của dịch vụ đăng ký ID: {0}. Chi tiết: {1}", dichVuDangKyId, ex.Message));
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds the same message as GetNoiDungTinNhanKichHoat. It also fills {TEN_CO_SO} and
        /// {SO_DIEN_THOAI} from the facility behind the registration's agent.
        /// </summary>
        public async Task<string> GetNoiDungTinNhanKichHoatNew(decimal dichVuDangKyId)
        {
            short maLoaiTinNhan_DichVu = 1;

            try
            {
                const string sql = @"SELECT d.HO_TEN as HoTen, dv.MA_DICH_VU MaDichVu, TO_CHAR(dvdk.NGAY_HET_HAN,'DD/MM/YYYY') NgayHetHan, dvdk.DAI_LY_ID DaiLyId                             
                             FROM DICH_VU_DANG_KY dvdk
                             JOIN DICH_VU dv ON dvdk.DICH_VU_ID = dv.DICH_VU_ID AND dv.IS_ACTIVE = 0
                             JOIN DOI_TUONG_2 d ON dvdk.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                             WHERE dvdk.IS_ACTIVE = 0  AND d.IS_ACTIVE = 0
                             AND dvdk.DICH_VU_DANG_KY_ID = :DICH_VU_DANG_KY_ID";

                var parameters = new List<OracleParameter>
                {
                    new OracleParameter("DICH_VU_DANG_KY_ID", dichVuDangKyId)
                };

                var thongTinGoi = await context.Database.SqlQuery<ThongTinGoiDichVu>(sql, parameters.ToArray()).FirstOrDefaultAsync();

                if (thongTinGoi != null)
                {
                    // The facility is reached through the registration's own DAI_LY_ID column, not
                    // through its creator as the cancel methods do. The aliases TEN_CO_SO and
                    // SO_DIEN_THOAI must match DichVuDangKyBO property names.
                    string sqlCoSo = @"select b.TENCOSO TEN_CO_SO, b.DIENTHOAI SO_DIEN_THOAI from DICH_VU_DANG_KY c
                                        join DAI_LY a on a.DAI_LY_ID = c.DAI_LY_ID
                                        join COSOTIEMCHUNG b on a.CO_SO_ID = b.COSO_ID 
                                        WHERE c.IS_ACTIVE = 0  AND c.DICH_VU_DANG_KY_ID = :DICH_VU_DANG_KY_ID";
                    var parametersCoSo = new List<OracleParameter>
                    {
                        new OracleParameter("DICH_VU_DANG_KY_ID", dichVuDangKyId)
                    };
                    var thongTinCs = await context.Database.SqlQuery<DichVuDangKyBO>(sqlCoSo, parametersCoSo.ToArray()).FirstOrDefaultAsync();

                    MauTinNhanBusiness mauTinNhanBus = new MauTinNhanBusiness();
                    // Template selection is the same as in the older variant: the agent's template
                    // first, then the -1 entry if that one is empty.
                    string noiDungTinNhan = await mauTinNhanBus.GetNoiDungTheoLoaiTinNhan(thongTinGoi.DaiLyId, maLoaiTinNhan_DichVu);

                    // Dai ly khong co noi dung tin nhan, lay noi dung tin nhan mac dinh
                    if (string.IsNullOrEmpty(noiDungTinNhan))
                    {
                        noiDungTinNhan = await mauTinNhanBus.GetNoiDungTheoLoaiTinNhan(-1, maLoaiTinNhan_DichVu);
                    }

                    // The four placeholders are distinct, so the replacement order does not change
                    // the result. Any placeholder missing from the template is left alone.
                    string msg = noiDungTinNhan.Replace("{HO_TEN}", thongTinGoi.HoTen).Replace("{NGAY}", thongTinGoi.NgayHetHan).ToString()
                        .Replace("{TEN_CO_SO}",thongTinCs.TEN_CO_SO).Replace("{SO_DIEN_THOAI}",thongTinCs.SO_DIEN_THOAI);

                    return msg;
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Lỗi lấy nội dung tin nhắn của dịch vụ đăng ký ID: {0}. Chi tiết: {1}", dichVuDangKyId, ex.Message));
                return string.Empty;
            }
        }


        /// <summary>
        /// Deducts one message from a single matching registration and returns the number of rows
        /// updated: 1 on success, or 0 when nothing is eligible or an error occurs.
        /// </summary>
        public async Task<int> TruSoTinNhanConLaiSauKhiGuiTin(decimal doiTuongId, int dichVuId, string sdtNhanTin)
        {
            try
            {
                // This uses its own connection rather than the context's transaction, so the
                // decrement commits independently of any cancellation in progress.
                using (IDbConnection connection = GetDbConnection())
                {
                    connection.Open();

                    // ROWNUM = 1 sits in the outer query, so it applies after ORDER BY. Oracle's
                    // ascending order puts NULL expiry dates last, so undated registrations are
                    // used after dated ones. A dichVuId of -1 matches any service. Example: two
                    // registrations with 3 and 5 messages left; the one expiring sooner drops to
                    // 2. If no row qualifies, the subquery is empty and nothing updates.
                    const string sqlCommand = @"UPDATE DICH_VU_DANG_KY
                                                        SET SO_TIN_NHAN_CON_LAI = SO_TIN_NHAN_CON_LAI - 1, NGAY_SUA = sysdate, NGUOI_SUA = NULL
                                                        WHERE 
                                                        DICH_VU_DANG_KY_ID = ( 
                                                            SELECT *
                                                            FROM (
                                                                SELECT DICH_VU_DANG_KY_ID
                                                                FROM DICH_VU_DANG_KY
                                                                WHERE IS_ACTIVE     = 0 AND SO_TIN_NHAN_CON_LAI > 0
                                                                AND (NGAY_HET_HAN  IS NULL  OR TRUNC(NGAY_HET_HAN) >= SYSDATE)
                                                                AND DOI_TUONG_ID       = :doiTuongId
                                                                AND (:dichVuId1 = -1 OR DICH_VU_ID   = :dichVuId2)
                                                                AND DIEN_THOAI_NHAN_TIN       = :soDienThoai
                                                                ORDER BY NGAY_HET_HAN
                                                            ) WHERE ROWNUM = 1
                                                        )";

                    // The service id is added under two names because its placeholder appears
                    // twice in the SQL.
                    DynamicParameters parameters = new DynamicParameters();
                    parameters.Add("doiTuongId", (object)doiTuongId);
                    parameters.Add("dichVuId1", (object)dichVuId);
                    parameters.Add("dichVuId2", (object)dichVuId);
                    parameters.Add("soDienThoai", (object)sdtNhanTin);

                    // The row count comes straight from the UPDATE. The inner query returns at
                    // most one id, so the count never exceeds 1.
                    int rs = await connection.ExecuteAsync(sqlCommand, parameters);

                    connection.Close();

                    return rs;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and reported as 0, the same value as no eligible
                // registration.
                log.Error(string.Format("Lỗi trừ số lượng tin nhắn cho đối tượng {0} và dịch vụ {1}. Chi tiết: {2}", doiTuongId, dichVuId, ex.Message));
                return 0;
            }
        }
    }
}
