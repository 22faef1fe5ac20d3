/*
 * Builds SMS reminder schedules for a service registration, charges an agent's wallet when a
 * package is upgraded and logs that balance change, and runs several lookups and updates on
 * registrations and agent balances. SinhLichNhanTinTheoGoiDangKy turns the registration's vaccine
 * detail rows into one reminder per vaccination age, with the message text produced by
 * GetNoiDungNhacLich. TruTienDaiLyKhiNangCapGoiCuoc works on an Oracle command and transaction
 * owned by the caller. It debits the chosen wallet, reads the balance through LaySoDuTaiKhoan,
 * then inserts a TCMR_BIEN_DONG_SO_DU row on the same command. The remaining methods each use
 * their own connection or the shared context, and none needs another to run first.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.DichVuTinNhan;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Model.TCMR;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using DAL.Mongo.TinNhan;
using Business.Exceptions;
using System.Text;
using System.Data.SqlTypes;
using System.Transactions;
using Business.CommonHelper;
using Newtonsoft.Json;
using MONGOMODEL = DAL.Mongo;
using Business.Business.DichVuTinNhan;
using System.Xml.Serialization;
using Dapper;
namespace Business.Business
{
    public partial class DichVuDangKyBusiness : GenericBussiness<Model.TCMR.DICH_VU_DANG_KY>
    {

        /// <summary>
        /// Lay ke hoach tiem theo loai vac xin
        /// </summary>
        /// <param name="DichVuDangKyId"></param>
        /// <returns></returns>
        public async Task<List<LichNhanTinBO>>
                SinhLichNhanTinTheoGoiDangKy(decimal DichVuDangKyId)
        {
            // Runs one joined query over the registration, its service's active detail rows and
            // the child, then groups the rows by vaccination age so that all doses due at the same
            // age share one reminder. Returns null when the query yields no rows; otherwise it
            // returns one LichNhanTinBO per distinct (TUOI_TIEM, DON_VI_TUOI_TIEM) pair.
            List<LichNhanTinBO> dsLichNhanTin;
            List<OracleParameter> param = new List<OracleParameter>();
            //join dich_vu_chi_tiet vs dich_vu de lay duoc loai -> de tinh toan ngay sinh tre

            string sql = @"SELECT dvdk.DOI_TUONG_ID,
                                               dvdk.DIEN_THOAI_NHAN_TIN SO_DIEN_THOAI, dvdk.DAI_LY_ID,
                                               d.HO_TEN,
                                               d.NGAY_SINH,
                                               dvct.DICH_VU_ID,
                                               dv.TEN_DICH_VU,
                                               dvct.DICH_VU_CHI_TIET_ID,
                                               dvct.VACXIN_ID,
                                               dvct.TEN_VACXIN,
                                               dvct.KHANG_NGUYEN,
                                               dvct.THU_TU_MUI_TIEM,
                                               dvct.TUOI_TIEM,
                                               dvct.DON_VI_TUOI_TIEM,
                                               (CASE dvct.DON_VI_TUOI_TIEM
                                                   WHEN 0 THEN TRUNC (d.NGAY_SINH) + dvct.TUOI_TIEM
                                                   WHEN 1 THEN TRUNC (ADD_MONTHS (d.NGAY_SINH, dvct.TUOI_TIEM))
                                                   WHEN 2 THEN TRUNC (ADD_MONTHS (d.NGAY_SINH, dvct.TUOI_TIEM * 12))
                                                   ELSE TRUNC (d.NGAY_SINH) + dvct.TUOI_TIEM
                                                END)
                                                  AS THOI_GIAN_NHAC
                                          FROM DICH_VU dv
                                               JOIN DICH_VU_CHI_TIET dvct ON dv.DICH_VU_ID = dvct.DICH_VU_ID and dvct.IS_ACTIVE = 0
                                               JOIN DICH_VU_DANG_KY dvdk ON dvct.DICH_VU_ID = dvdk.DICH_VU_ID
                                               JOIN DOI_TUONG_2 d ON d.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID
                                         WHERE     d.IS_ACTIVE = 0
                                               AND dvct.IS_ACTIVE = 0
                                               AND dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId";
            #region Begin parameter
            param.Clear();
            param.Add(new OracleParameter("dichVuDangKyId", DichVuDangKyId));
            #endregion
            // THOI_GIAN_NHAC is computed in SQL from the birth date: unit 0 adds TUOI_TIEM days,
            // unit 1 adds TUOI_TIEM months, unit 2 adds TUOI_TIEM years, and any other unit falls
            // back to days. For example, TUOI_TIEM 2 with unit 1 gives the birth date plus two
            // months, truncated to midnight. Only rows where both the detail and the child have
            // IS_ACTIVE 0 are returned.
            var result = await context.Database.SqlQuery<MONGOMODEL.TinNhan.ThongTinNhacLich>(sql, param.ToArray()).ToListAsync();
            try
            {
                // An empty result skips this block and falls through to the null return after the
                // try block.
                if (result != null && result.Count > 0)
                {
                    LichNhanTinOrcBusiness _lichNhanTinOrcBusiness = new LichNhanTinOrcBusiness();
                    dsLichNhanTin = new List<LichNhanTinBO>();
                    // Groups by the age value and its unit together, so 2 months and 2 days form
                    // different groups. Example: detail rows 11 and 12, both at age 2 with unit 1,
                    // become one group and therefore one reminder.
                    var data = result.GroupBy(x => new { x.TUOI_TIEM, x.DON_VI_TUOI_TIEM });
                    // Declared outside the group loop and set from the first row inside the block
                    // below, before GetNoiDungNhacLich reads it for that group.
                    decimal daiLyId = 0;
                    foreach (var IG in data)
                    {
                        LichNhanTinBO lichNhanTin = new LichNhanTinBO();
                        StringBuilder noiDung = new StringBuilder();
                        foreach (var item in IG)
                        {
                            // An empty HO_TEN marks a reminder whose shared fields are not yet
                            // filled, so they are copied from the group's first row. If the
                            // child's HO_TEN is itself empty, this block runs again for every row
                            // of the group.
                            if (string.IsNullOrEmpty(lichNhanTin.HO_TEN))
                            {
                                //lay nhung thong tin chung chi can add lan dau tien
                                lichNhanTin.DICH_VU_DANG_KY_ID = DichVuDangKyId;
                                lichNhanTin.DICH_VU_ID = item.DICH_VU_ID;
                                lichNhanTin.DOI_TUONG_ID = item.DOI_TUONG_ID;
                                lichNhanTin.HO_TEN = item.HO_TEN;
                                lichNhanTin.NGAY_SINH = item.NGAY_SINH;
                                // A null phone number throws here. The catch below passes the
                                // exception on to the caller.
                                lichNhanTin.SO_DIEN_THOAI = item.SO_DIEN_THOAI.Trim();
                                lichNhanTin.TEN_DICH_VU = item.TEN_DICH_VU;
                                // Every row in a group has the same age, unit and birth date (one
                                // registration, one child), so the first row's reminder time holds
                                // for the whole group.
                                lichNhanTin.THOI_GIAN_NHAC = item.THOI_GIAN_NHAC;
                                // New reminders start with send status 0.
                                lichNhanTin.TRANG_THAI_GUI = 0;
                                //lay bien dai ly id
                                daiLyId = item.DAI_LY_ID;

                            }
                            // Builds a comma-prefixed id list. Concatenating onto null yields
                            // ",11" for the first row and ",11,12" after the second, and the
                            // leading comma is stripped after the loop.
                            lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET = lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET + "," + item.DICH_VU_CHI_TIET_ID.ToString();
                            // Example: rows for vaccine A dose 1 and vaccine B dose 2 give the
                            // text "A 1, B 2", with no leading separator.
                            if (noiDung.Length == 0)
                            {
                                //con trong tuc la them lan dau
                                noiDung.AppendFormat("{0} {1}", item.TEN_VACXIN, item.THU_TU_MUI_TIEM);
                            }
                            else
                            {
                                //con co noi dung roi thi them vao dang sau
                                noiDung.AppendFormat(", {0} {1}", item.TEN_VACXIN, item.THU_TU_MUI_TIEM);
                            }


                        }
                        // The vaccine list and child name go with the agent id to
                        // GetNoiDungNhacLich, which returns the final message. NOI_DUNG_EN stores
                        // that same text passed through CommonConvert.ConvertToUnSign.
                        lichNhanTin.NOI_DUNG = await GetNoiDungNhacLich(daiLyId, lichNhanTin.HO_TEN, noiDung.ToString());
                        lichNhanTin.NOI_DUNG_EN = CommonConvert.ConvertToUnSign(lichNhanTin.NOI_DUNG);
                        // Strips the leading comma added for the group's first row, turning
                        // ",11,12" into "11,12". Each group has at least one row, so the string is
                        // never empty at this point.
                        lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET = lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET.Remove(0, 1);
                        dsLichNhanTin.Add(lichNhanTin);
                    }
                    return dsLichNhanTin;
                }

            }
            catch (Exception)
            {
                // Rethrows the caught exception unchanged, which keeps its original stack trace.
                throw;
            }
            // Reached only when the query returned no rows.
            return null;

        }

        /// <summary>
        /// Debits the upgrade fee from the agent wallet chosen by loaiVi (1 for SO_DU_TAI_KHOAN, 2
        /// for SO_DU_TAI_KHOAN_VTPAY) and records the movement in TCMR_BIEN_DONG_SO_DU, all through
        /// the caller's command and transaction. The caller owns the commit; this method only rolls
        /// back, and only when the debit fails.
        /// </summary>
        public void TruTienDaiLyKhiNangCapGoiCuoc(DichVuDangKyBO thongtingoihientai, decimal phiDichVuChenhLech, decimal userId, decimal dich_vu_id_moi, int loaiVi, OracleCommand command, OracleTransaction transaction)
        {
            if (loaiVi == 1)
            {
                // The balance check sits in the WHERE clause, so the subtraction and the
                // sufficiency test happen in a single statement. If the balance is lower than the
                // fee, no row matches.
                command.CommandText = @"UPDATE dai_ly
                                               SET so_du_tai_khoan =
                                                      (  so_du_tai_khoan
                                                       - :phiDichVuChenhLech1),
                                                   NGAY_SUA = SYSDATE,
                                                   NGUOI_SUA = :nguoiSua
                                             WHERE     dai_ly_id = :daiLyId
                                                   AND so_du_tai_khoan >=
                                                          :phiDichVuChenhLech2";
                command.Parameters.Clear();
                command.Parameters.Add(new OracleParameter("phiDichVuChenhLech", phiDichVuChenhLech));
                command.Parameters.Add(new OracleParameter("nguoiSua", userId));
                command.Parameters.Add(new OracleParameter("daiLyId", thongtingoihientai.DAI_LY_ID));
                command.Parameters.Add(new OracleParameter("phiDichVuChenhLech2", phiDichVuChenhLech));
                // Any count other than exactly one updated row means either the agent row is
                // missing or its balance is below the fee. The transaction is rolled back before
                // the user-facing error is thrown.
                if (command.ExecuteNonQuery() != 1)
                {
                    transaction.Rollback();
                    throw new UserFriendlyException(
                                               "Tài khoản của đại lý không đủ để thực hiện nâng cấp gói cước.");
                }
            }
            else if (loaiVi == 2)
            {
                // Same guarded debit as the branch above, applied to the VTPAY balance column.
                command.CommandText = @"UPDATE dai_ly
                                               SET SO_DU_TAI_KHOAN_VTPAY =
                                                      (  SO_DU_TAI_KHOAN_VTPAY
                                                       - :phiDichVuChenhLech1),
                                                   NGAY_SUA = SYSDATE,
                                                   NGUOI_SUA = :nguoiSua
                                             WHERE     dai_ly_id = :daiLyId
                                                   AND SO_DU_TAI_KHOAN_VTPAY >=
                                                          :phiDichVuChenhLech2";
                command.Parameters.Clear();
                command.Parameters.Add(
                    new OracleParameter("phiDichVuChenhLech", phiDichVuChenhLech));
                command.Parameters.Add(new OracleParameter("nguoiSua", userId));
                command.Parameters.Add(
                    new OracleParameter("daiLyId", thongtingoihientai.DAI_LY_ID));
                command.Parameters.Add(
                    new OracleParameter("phiDichVuChenhLech2", phiDichVuChenhLech));
                if (command.ExecuteNonQuery() != 1)
                {
                    transaction.Rollback();
                    throw new UserFriendlyException(
                                               "Tài khoản của đại lý không đủ để thực hiện nâng cấp gói cước.");
                }
            }
            else
            {
                // A wallet type other than 1 or 2 is rejected before this method runs any SQL.
                throw new UserFriendlyException($"Loai vi = {loaiVi} khong hop le");
            }

            // The balance comes from LaySoDuTaiKhoan, which opens its own connection from
            // GetDbConnection rather than using the caller's command. Its task is waited on
            // through Result below, and the value is stored as the before-transaction balance.
            var soDuTaiKhoan = LaySoDuTaiKhoan((int)thongtingoihientai.DAI_LY_ID, loaiVi);

            // The id for the new history row is taken from the TCMR_BIEN_DONG_SO_DU_SEQ sequence
            // before the insert runs.
            decimal tcmrBienDongSoDuId = this.GetNextSEQValue("TCMR_BIEN_DONG_SO_DU_SEQ");

            //Loại giao dịch = 5 (Nang cap goi cuoc) hoặc =6 (Nâng cấp goi cuoc chenh lech)
            int loaiGiaoDich = 5;
            // Example: a fee difference of 0 keeps type 5, while a difference of 50000 sets type
            // 6.
            if (phiDichVuChenhLech > 0)
                loaiGiaoDich = 6;

            // The after-transaction balance is read by a subquery inside the insert. That subquery
            // runs in the same transaction as the debit above, so it sees the deducted amount. Its
            // CASE picks the column by wallet type and yields 0 for any other value.
            string sqlInsertTransaction = @"INSERT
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
                                        :P_SO_TIEN,
                                        :P_SO_DU_TRUOC_GIAO_DICH,
                                        (SELECT
                                          CASE
                                            WHEN :LOAI_VI1 = :THE_CAO
                                            THEN SO_DU_TAI_KHOAN
                                            WHEN :LOAI_VI2 = :VTPAY
                                            THEN SO_DU_TAI_KHOAN_VTPAY
                                            ELSE 0
                                          END
                                        FROM DAI_LY
                                        WHERE DAI_LY_ID = :DAI_LY_ID),
                                        :P_META_DATA,
                                        Sysdate,
                                        :P_NGUOI_TAO,
                                        :P_LOAI_GIAO_DICH,
                                        :P_DAI_LY_ID, :LOAI_VI
                                      ) ";
            // Records the registration, child, phone, and old and new service ids. Example:
            // registration 10, child 20, phone P, old service 3 and new service 4 give
            // "[{DICH_VU_DANG_KY_ID:10,DOI_TUONG_ID:20,SO_DIEN_THOAI:P,DICH_VU_ID_CU:3,DICH_VU_ID_MOI:4}]"
            // after the wrapping on the next line.
            string metaData = ($"DICH_VU_DANG_KY_ID:{Convert.ToString(thongtingoihientai.DICH_VU_DANG_KY_ID)},DOI_TUONG_ID:{Convert.ToString(thongtingoihientai.DOI_TUONG_ID)},SO_DIEN_THOAI:{Convert.ToString(thongtingoihientai.DIEN_THOAI_NHAN_TIN)},DICH_VU_ID_CU:{Convert.ToString(thongtingoihientai.DICH_VU_ID)},DICH_VU_ID_MOI:{Convert.ToString(dich_vu_id_moi)}");
            metaData = "[{" + metaData + "}]";


            command.CommandText = sqlInsertTransaction;
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("P_TCMR_BIEN_DONG_SO_DU_ID", tcmrBienDongSoDuId));
            // The amount is stored as a negative number because it is a debit, so a fee of 50000
            // is recorded as -50000.
            command.Parameters.Add(new OracleParameter("SO_TIEN", phiDichVuChenhLech * (-1)));
            command.Parameters.Add(new OracleParameter("P_SO_DU_TRUOC_GIAO_DICH", soDuTaiKhoan.Result));
            command.Parameters.Add(new OracleParameter("LOAI_VI1", loaiVi));
            // The codes 1 and 2 are passed as parameters so that the CASE in the subquery compares
            // the wallet type against the same codes the UPDATE branches above use.
            command.Parameters.Add(new OracleParameter("THE_CAO", 1));
            command.Parameters.Add(new OracleParameter("LOAI_VI2", loaiVi));
            command.Parameters.Add(new OracleParameter("VTPAY", 2));
            command.Parameters.Add(new OracleParameter("DAI_LY_ID", thongtingoihientai.DAI_LY_ID));
            command.Parameters.Add(new OracleParameter("P_META_DATA", metaData));
            command.Parameters.Add(new OracleParameter("P_NGUOI_TAO", userId));
            command.Parameters.Add(new OracleParameter("P_LOAI_GIAO_DICH", loaiGiaoDich));
            command.Parameters.Add(new OracleParameter("P_DAI_LY_ID", thongtingoihientai.DAI_LY_ID));
            command.Parameters.Add(new OracleParameter("LOAI_VI", loaiVi));
            // The insert runs on the caller's transaction, so it is committed or rolled back
            // together with the debit.
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Lists active registrations created on one calendar day, with child and service names.
        /// Results are filtered by the area of the facility that belongs to the user who created
        /// each registration.
        /// </summary>
        public async Task<List<CommonBusiness.DichVuDangKyBO>> GetDsDangKyTuNgay(int? TinhId, int? HuyenId, int? XaId, string NgayDangKyTuNgay)
        {
            // NgayDangKyTuNgay must be text in DD/MM/YYYY form for TO_DATE. NGAY_TAO is truncated,
            // so any time on that day matches. Each area filter is off when its id is null or not
            // above 0; for example, TinhId 5 with HuyenId null and XaId 0 keeps only facilities in
            // province 5.
            string sqlQuery = @"SELECT dvdk.DOI_TUONG_ID, dt.HO_TEN, dt.MA_DOI_TUONG, dvdk.DIEN_THOAI_NHAN_TIN SO_DIEN_THOAI,
                            dvdk.NGAY_BAT_DAU, dvdk.TEN_NGUOI_DANG_KY, dv.TEN_DICH_VU 
                            FROM dich_vu_dang_ky dvdk
                            join DOI_TUONG_2 dt on dt.IS_ACTIVE = 0 and dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID
                            join DICH_VU dv on dv.DICH_VU_ID = dvdk.DICH_VU_ID
                            join DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO
                            join COSOTIEMCHUNG cs on cs.COSO_ID = nd.COSO_ID
                            WHERE dvdk.is_active = 0 
                            and TRUNC(dvdk.NGAY_TAO) = TO_DATE(:ngayDangKy,'DD/MM/YYYY')
                            and (NVL(:xaId1, 0) <= 0 OR cs.xa_id = :xaId2)
                            and (NVL(:huyenId1, 0) <= 0 OR cs.huyen_id = :huyenId2)
                            and (NVL(:tinhId1, 0) <= 0 OR cs.tinh_id = :tinhId2)";

            // Each id is bound under two names because it appears twice in the SQL, once in the
            // NVL test and once in the comparison.
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("ngayDangKy", NgayDangKyTuNgay);
            dynamicParameters.Add("xaId1", XaId);
            dynamicParameters.Add("xaId2", XaId);
            dynamicParameters.Add("huyenId1", HuyenId);
            dynamicParameters.Add("huyenId2", HuyenId);
            dynamicParameters.Add("tinhId1", TinhId);
            dynamicParameters.Add("tinhId2", TinhId);

            // Runs through the class's QueryAsync helper with a plain-text command type and
            // materializes the rows into a list.
            return (await QueryAsync<CommonBusiness.DichVuDangKyBO>(sqlQuery, dynamicParameters, null, null, CommandType.Text)).ToList();
        }

        /// <summary>
        /// Returns the agent's balance for the wallet type: 1 reads SO_DU_TAI_KHOAN, 2 reads
        /// SO_DU_TAI_KHOAN_VTPAY, and any other value gives 0.
        /// </summary>
        public async Task<decimal> LaySoDuTaiKhoan(int daiLyId, int loaiVi)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();


                string sqlGetInfoDichVu = @"SELECT (
                              CASE
                                WHEN :LoaiVi = 1
                                THEN SO_DU_TAI_KHOAN
                                WHEN: LoaiVi = 2
                                THEN SO_DU_TAI_KHOAN_VTPAY
                                ELSE 0
                              END) AS SO_DU_TAI_KHOAN
                            FROM DAI_LY
                            WHERE DAI_LY_ID = :DaiLyId";

                // Dapper's QueryFirstAsync throws when no DAI_LY row has this id, so a missing
                // agent surfaces as an exception rather than as 0.
                var result = await connection.QueryFirstAsync<decimal>(sqlGetInfoDichVu, new { DaiLyId = daiLyId, LoaiVi = loaiVi });

                connection.Close();

                return result;
            } 
        }

        /// <summary>
        /// Finds the wallet balance tied to a registration by walking from the registration to the
        /// user who created it, then to that user's facility, then to the active agent attached to
        /// that facility. The registration's own loai_vi picks the balance column.
        /// </summary>
        public async Task<decimal> LaySoDuTruocGiaoDich(decimal? DichVuDangKyId)
        {

            string sql = @"SELECT (
                              CASE
                                WHEN dvdk.loai_vi = :TheCao
                                THEN dl.SO_DU_TAI_KHOAN
                                WHEN dvdk.loai_vi = :VtPay
                                THEN dl.SO_DU_TAI_KHOAN_VTPAY
                                ELSE 0
                              END)
                            FROM DAI_LY dl
                            JOIN COSOTIEMCHUNG cs
                            ON cs.COSO_ID = dl.CO_SO_ID
                            JOIN DM_NGUOIDUNG nd
                            ON nd.COSO_ID = cs.COSO_ID
                            JOIN DICH_VU_DANG_KY dvdk
                            ON dvdk.NGUOI_TAO           = nd.DM_NGUOIDUNG_ID
                            WHERE dl.IS_ACTIVE          = 0
                            AND dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId";
            List<OracleParameter> param = new List<OracleParameter>();
            #region Begin parameters
            param.Add(new OracleParameter("TheCao", 1));
            param.Add(new OracleParameter("VtPay", 2));
            param.Add(new OracleParameter("dichVuDangKyId", DichVuDangKyId));

            #endregion

            // FirstOrDefaultAsync returns 0 when nothing matches, so a registration with no linked
            // active agent reads as a zero balance. If several agents share the facility,
            // whichever row comes back first is used.
            return await context.Database.SqlQuery<decimal>(sql, param.ToArray()).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Sends a fixed cancellation SMS to the registered phone of each child listed in a
        /// vaccination plan that falls in the query's fixed province id and start-date window. Each
        /// send is logged in TIN_NHAN_HUY_LICH.
        /// </summary>
        public void GuiTinNhanHuyLich()
        {
            // This is a SELECT despite the variable name. The joins produce one row per matching
            // plan entry and registration, so the same phone can be selected, and texted, more
            // than once.
            string sqlUpdate = @"SELECT k.ke_hoach_tiem_id,
                              c.tinh_id,
                              dvdk.doi_tuong_id,
                              dstt.danh_sach_tre_tiem_id,
                              dvdk.dien_thoai_nhan_tin AS so_dien_thoai
                            FROM ke_hoach_tiem k
                            JOIN cosotiemchung c
                            ON k.co_so_id = c.coso_id
                            JOIN ke_hoach_tiem_chi_tiet kct
                            ON kct.ke_hoach_tiem_id = k.ke_hoach_tiem_id
                            JOIN danh_sach_tre_tiem dstt
                            ON kct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id
                            JOIN dich_vu_dang_ky dvdk
                            ON dstt.doi_tuong_id = dvdk.doi_tuong_id
                            WHERE k.is_active    = 0
                            AND c.is_active      = 0
                            AND kct.is_active    = 0
                            AND dstt.is_active   = 0
                            AND dvdk.is_active   = 0
                            AND c.hinhthuc       = 4
                            AND c.phanloai       = 0
                            AND k.ngay_bat_dau  >= to_date('25/12/2017','dd/mm/yyyy')
                            AND k.ngay_bat_dau   < to_date('27/12/2017','dd/mm/yyyy')
                            AND c.tinh_id        = :tinhId";
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // Get danh sách tre                
                var result = connection.Query<GuiTinNhanHuyLichOutput>(sqlUpdate, new { tinhId = 807 }).ToList();
                // Dapper's Query returns an empty list when nothing matches, and the loop then
                // sends nothing.
                if (result != null)
                {
                    string noiDung = "Thong bao huy lich tiem chung ngay 25-26/12 do dien bien cua Bao So 16. De nghi bo/me luu y khong dua tre di tiem trong cac ngay nay. Lien he TYT de biet lich tiem ke tiep";
                    // One BulkSms instance sends every message in the loop.
                    NiisCore.BulkSms bulkSms = new NiisCore.BulkSms();
                    foreach (var tinNhanHuyLich in result)
                    {
                        // The id returned by Send is stored as TRANG_THAI in the log row below.
                        long msgid = bulkSms.Send(tinNhanHuyLich.SO_DIEN_THOAI, noiDung);

                        string sql = @"INSERT INTO TIN_NHAN_HUY_LICH(
                                                        KE_HOACH_TIEM_ID,
                                                        SO_DIEN_THOAI,
                                                        DOI_TUONG_ID,
                                                        DANH_SACH_TRE_TIEM_ID,
                                                        TINH_ID,
                                                        NGAY_GUI,
                                                        TRANG_THAI
                                                    ) VALUES (
                                                        :KE_HOACH_TIEM_ID,
                                                        :SO_DIEN_THOAI,
                                                        :DOI_TUONG_ID,
                                                        :DANH_SACH_TRE_TIEM_ID,
                                                        :TINH_ID,
                                                        sysdate, :TRANG_THAI
                                                    )";
                        // Only the log insert is guarded. The SMS has already been sent when an
                        // insert fails; the error is logged and the loop moves on to the next
                        // child.
                        try
                        {
                            connection.Execute(sql,
                                                new
                                                {
                                                    KE_HOACH_TIEM_ID = tinNhanHuyLich.KE_HOACH_TIEM_ID,
                                                    SO_DIEN_THOAI = tinNhanHuyLich.SO_DIEN_THOAI,
                                                    DOI_TUONG_ID = tinNhanHuyLich.DOI_TUONG_ID,
                                                    DANH_SACH_TRE_TIEM_ID = tinNhanHuyLich.DANH_SACH_TRE_TIEM_ID,
                                                    TINH_ID = 807,
                                                    TRANG_THAI = msgid
                                                });
                        }
                        catch (Exception e)
                        {
                            log.ErrorFormat("Loi gui tin nhan huy lich: {0}", e.Message);
                        }



                    }
                }


                connection.Close();
            }
        }

        /// <summary>
        /// Loads the data for a service receipt, keyed by the registration id: facility name and
        /// address, registrant, phone, child details, and service name and price.
        /// </summary>
        public InPhieuThuDichVuBO GetThongTinInPhieuThuDichVu(decimal DichVuDangKyId)
        {
            StringBuilder sql = new StringBuilder();

            var dynamicParameters = new DynamicParameters();

            // AppendFormat puts 0 in place of every {0}, so the query keeps only rows where the
            // registration, the creating user, the facility and the service all have IS_ACTIVE 0.
            // The registration id stays a bind parameter.
            sql.AppendFormat(@"SELECT cs.TENCOSO DON_VI,
                                  cs.DIACHI DIA_CHI_DON_VI,
                                  dvdk.TEN_NGUOI_DANG_KY,
                                  dvdk.DIEN_THOAI_NHAN_TIN SO_DIEN_THOAI,
                                  dt.DIA_CHI DIA_CHI_DOI_TUONG,
                                  dv.GIA_BAN,
                                  dvdk.NGAY_BAT_DAU NGAY_DANG_KY,
                                  dv.TEN_DICH_VU,
                                  dt.HO_TEN,
                                  dt.MA_DOI_TUONG
                                FROM dich_vu_dang_ky dvdk
                                JOIN dich_vu dv
                                ON dv.DICH_VU_ID = dvdk.DICH_VU_ID
                                JOIN doi_tuong_2 dt
                                ON dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID
                                JOIN dm_nguoidung dmnd
                                ON dmnd.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO
                                JOIN cosotiemchung cs
                                ON cs.COSO_ID               = dmnd.COSO_ID
                                WHERE dvdk.IS_ACTIVE        = {0}
                                AND dmnd.IS_ACTIVE          = {0}
                                AND cs.IS_ACTIVE            = {0}
                                AND dv.IS_ACTIVE            = {0}
                                AND dvdk.DICH_VU_DANG_KY_ID = :dich_vu_dang_ky_id",
                                  (short)0);
            dynamicParameters.Add("dich_vu_dang_ky_id", DichVuDangKyId);


            // QueryFirst throws when no row matches, for example when the registration, its
            // service or its facility is inactive.
            return QueryFirst<CommonBusiness.InPhieuThuDichVuBO>(sql.ToString(), dynamicParameters, null, null, CommandType.Text);
        }

        /// <summary>
        /// Locks a registration by setting khoa to 1 and stamping the editing user and the edit
        /// time.
        /// </summary>
        public void ChanDichVu(decimal dichVuDangKyId, decimal userId)
        {
            using (IDbConnection connection = GetDbConnection())

            {
                // Only registrations with is_active 0 can be locked; a deleted or unknown id
                // updates no rows.
                string sqlUpdate = @"UPDATE dich_vu_dang_ky
                            SET khoa                 = :Khoa,
                                ngay_sua               = sysdate,
                                nguoi_sua              = :UserId
                            WHERE dich_vu_dang_ky_id = :DichVuDangKyId
                            AND is_active            = 0";

                var dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("Khoa", 1);
                dynamicParameters.Add("DichVuDangKyId", dichVuDangKyId);
                dynamicParameters.Add("UserId", userId);


                connection.Open();

                // Execute returns the number of updated rows, which is checked after the
                // connection is closed.
                int result = connection.Execute(sqlUpdate, dynamicParameters);

                connection.Close();

                // Zero rows means the id was not found or the registration is not active, and this
                // is reported to the user as an error.
                if (result == 0)
                {
                    throw new UserFriendlyException("Không thể chặn dịch vụ. Lý do: thuê bao không tồn tại hoặc đã bị xóa");
                }
            }
        }

    }

}
