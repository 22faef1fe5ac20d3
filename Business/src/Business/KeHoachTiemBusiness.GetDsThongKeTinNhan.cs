/*
 * Reads per-day text-message statistics for a vaccination plan, and moves a plan's start date and
 * its scheduled days in one transaction. The three read methods build Oracle SQL text and run it
 * through the inherited Dapper-style QueryAsync. They return one ThongKeTinNhanBO per planned day,
 * ordered by that day's date. The update method uses its own Oracle connection and transaction to
 * change the plan, its detail days and the children's appointments together. It then writes one
 * audit document to MongoDB for each changed field, after the commit succeeds.
 */
using Business.CommonBusiness;
using Dapper;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Business.Business
{
    /// <summary>
    /// Des  : Quản lý các chức năng liên quan kế hoạch tiêm 
    /// </summary>
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        #region GET

        /// <summary>
        /// Lấy danh sách theo dõi và gửi tin nhắn theo kế hoạch tiêm
        /// </summary>
        /// <param name="KeHoachTiemId">Kế hoạch tiêm</param>        
        /// <returns></returns>
        public async Task<List<ThongKeTinNhanBO>> GetDsThongKeTinNhan(decimal KeHoachTiemId)
        {
            // The statement is built in one AppendFormat call, so any literal brace added to the
            // SQL later must be doubled or the formatting throws.
            StringBuilder sql = new StringBuilder();
            // Placeholders {0}, {1} and {2} are filled with enum values cast to short and written
            // into the SQL text; only :keHoachTiemId is a real bind. The inner query gives one row
            // per child and registration, because the LEFT JOIN keeps children with no
            // registration. DANG_KY_DICH_VU is 1 only when messages remain and the expiry is empty
            // or not before today, with both dates truncated to days. TongSoTre counts distinct
            // children per day, while the three SUMs count joined registration rows.
            sql.AppendFormat(
                                @"SELECT TO_CHAR(kht.NGAY_BAT_DAU, 'dd/MM/yyyy') NgayBatDau,
                                  TO_CHAR(khtct.NGAY_DU_DINH_TIEM, 'dd/MM/yyyy') NgayKeHoach,
                                  khtct.THU_TU_NGAY_TIEM ThuTuNgayTiem,
                                  COUNT(DISTINCT dstt.DOI_TUONG_ID) TongSoTre,
                                  SUM(
                                  CASE
                                    WHEN dstt.DICH_VU_DANG_KY_ID IS NOT NULL AND DANG_KY_DICH_VU = 1
                                    THEN 1
                                    ELSE 0
                                  END) TongSoDangKyDichVu,
                                  SUM(
                                  CASE
                                    WHEN dstt.DA_MOI_TIEM        = {0}
                                    AND dstt.DICH_VU_DANG_KY_ID IS NOT NULL
                                    AND DANG_KY_DICH_VU = 1
                                    THEN 1
                                    ELSE 0
                                  END) DaNhanTinNhan,
                                  SUM(
                                  CASE
                                    WHEN dstt.DA_MOI_TIEM        = {1}
                                    AND dstt.DICH_VU_DANG_KY_ID IS NOT NULL
                                    AND DANG_KY_DICH_VU = 1
                                    THEN 1
                                    ELSE 0
                                  END) ChuaNhanTinNhan
                                FROM ke_hoach_tiem kht
                                JOIN ke_hoach_tiem_chi_tiet khtct
                                ON kht.ke_hoach_tiem_id = khtct.ke_hoach_tiem_id
                                AND khtct.IS_ACTIVE     = {2}
                                JOIN
                                  (SELECT dstt.doi_tuong_id,
                                    dstt.ke_hoach_tiem_chi_tiet_id,
                                    NVL(dstt.DA_MOI_TIEM,0) DA_MOI_TIEM,
                                    dvdk.DICH_VU_DANG_KY_ID,
                                    CASE WHEN dvdk.SO_TIN_NHAN_CON_LAI > 0
                                    AND (dvdk.NGAY_HET_HAN      IS NULL
                                    OR TRUNC(dvdk.NGAY_HET_HAN) >= TRUNC(sysdate)) THEN 1 ELSE 0 END AS DANG_KY_DICH_VU
                                  FROM danh_sach_tre_tiem dstt
                                  JOIN doi_tuong_2 dt
                                  ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID
                                  AND dt.IS_ACTIVE     = 0
                                  LEFT JOIN dich_vu_dang_ky dvdk
                                  ON dt.DOI_TUONG_2_ID                      = dvdk.DOI_TUONG_ID
                                  AND dvdk.IS_ACTIVE                        = {2}
                                  WHERE dstt.IS_ACTIVE                      = {2}
                                  ) dstt ON khtct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id
                                WHERE kht.IS_ACTIVE                         = {2}
                                AND kht.KE_HOACH_TIEM_ID                    = :keHoachTiemId
                                GROUP BY khtct.NGAY_DU_DINH_TIEM,
                                  khtct.THU_TU_NGAY_TIEM,
                                  TO_CHAR(kht.NGAY_BAT_DAU, 'dd/MM/yyyy'),
                                  TO_CHAR(khtct.NGAY_DU_DINH_TIEM, 'dd/MM/yyyy')
                                ORDER BY khtct.NGAY_DU_DINH_TIEM"
                , (short)ENUM_TrangThaiTinNhanMoiTiem.DaMoiTiem
                , (short)ENUM_TrangThaiTinNhanMoiTiem.ChuaMoiTiem
                , (short)ENUM_TrangThaiHoatDong.Active);


            // The parameter name matches the :keHoachTiemId bind in the SQL text.
            DynamicParameters parrams = new DynamicParameters();
            parrams.Add("keHoachTiemId", KeHoachTiemId);

            // Columns are mapped onto ThongKeTinNhanBO through their aliases, such as NgayBatDau
            // and TongSoTre. The dates arrive already formatted as dd/MM/yyyy text.
            var lstDanhSach = (await QueryAsync<ThongKeTinNhanBO>(sql.ToString(), parrams, commandType: CommandType.Text)).ToList();

            // An empty list comes back when the plan is inactive or has no active detail days with
            // active children.
            return lstDanhSach;
        }

        /// <summary>
        /// Lấy danh sách theo dõi và gửi tin nhắn theo kế hoạch tiêm
        /// </summary>
        /// <param name="KeHoachTiemId">Kế hoạch tiêm</param>        
        /// <returns></returns>
        public async Task<List<ThongKeTinNhanBO>> CovidGetDsThongKeTinNhan(decimal KeHoachTiemId)
        {
            // The SQL differs from GetDsThongKeTinNhan only in reading children from
            // doi_tuong_2_covid instead of doi_tuong_2.
            StringBuilder sql = new StringBuilder();
            // Same placeholder scheme as the non-COVID query: {0} and {1} are the two message
            // states, {2} is the active flag, and :keHoachTiemId is bound.
            sql.AppendFormat(
                                @"SELECT TO_CHAR(kht.NGAY_BAT_DAU, 'dd/MM/yyyy') NgayBatDau,
                                  TO_CHAR(khtct.NGAY_DU_DINH_TIEM, 'dd/MM/yyyy') NgayKeHoach,
                                  khtct.THU_TU_NGAY_TIEM ThuTuNgayTiem,
                                  COUNT(DISTINCT dstt.DOI_TUONG_ID) TongSoTre,
                                  SUM(
                                  CASE
                                    WHEN dstt.DICH_VU_DANG_KY_ID IS NOT NULL AND DANG_KY_DICH_VU = 1
                                    THEN 1
                                    ELSE 0
                                  END) TongSoDangKyDichVu,
                                  SUM(
                                  CASE
                                    WHEN dstt.DA_MOI_TIEM        = {0}
                                    AND dstt.DICH_VU_DANG_KY_ID IS NOT NULL
                                    AND DANG_KY_DICH_VU = 1
                                    THEN 1
                                    ELSE 0
                                  END) DaNhanTinNhan,
                                  SUM(
                                  CASE
                                    WHEN dstt.DA_MOI_TIEM        = {1}
                                    AND dstt.DICH_VU_DANG_KY_ID IS NOT NULL
                                    AND DANG_KY_DICH_VU = 1
                                    THEN 1
                                    ELSE 0
                                  END) ChuaNhanTinNhan
                                FROM ke_hoach_tiem kht
                                JOIN ke_hoach_tiem_chi_tiet khtct
                                ON kht.ke_hoach_tiem_id = khtct.ke_hoach_tiem_id
                                AND khtct.IS_ACTIVE     = {2}
                                JOIN
                                  (SELECT dstt.doi_tuong_id,
                                    dstt.ke_hoach_tiem_chi_tiet_id,
                                    NVL(dstt.DA_MOI_TIEM,0) DA_MOI_TIEM,
                                    dvdk.DICH_VU_DANG_KY_ID,
                                    CASE WHEN dvdk.SO_TIN_NHAN_CON_LAI > 0
                                    AND (dvdk.NGAY_HET_HAN      IS NULL
                                    OR TRUNC(dvdk.NGAY_HET_HAN) >= TRUNC(sysdate)) THEN 1 ELSE 0 END AS DANG_KY_DICH_VU
                                  FROM danh_sach_tre_tiem dstt
                                  JOIN doi_tuong_2_covid dt
                                  ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID
                                  AND dt.IS_ACTIVE     = 0
                                  LEFT JOIN dich_vu_dang_ky dvdk
                                  ON dt.DOI_TUONG_2_ID                      = dvdk.DOI_TUONG_ID
                                  AND dvdk.IS_ACTIVE                        = {2}
                                  WHERE dstt.IS_ACTIVE                      = {2}
                                  ) dstt ON khtct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id
                                WHERE kht.IS_ACTIVE                         = {2}
                                AND kht.KE_HOACH_TIEM_ID                    = :keHoachTiemId
                                GROUP BY khtct.NGAY_DU_DINH_TIEM,
                                  khtct.THU_TU_NGAY_TIEM,
                                  TO_CHAR(kht.NGAY_BAT_DAU, 'dd/MM/yyyy'),
                                  TO_CHAR(khtct.NGAY_DU_DINH_TIEM, 'dd/MM/yyyy')
                                ORDER BY khtct.NGAY_DU_DINH_TIEM"
                , (short)ENUM_TrangThaiTinNhanMoiTiem.DaMoiTiem
                , (short)ENUM_TrangThaiTinNhanMoiTiem.ChuaMoiTiem
                , (short)ENUM_TrangThaiHoatDong.Active);


            // Only the plan id is bound; the enum values are already part of the SQL text.
            DynamicParameters parrams = new DynamicParameters();
            parrams.Add("keHoachTiemId", KeHoachTiemId);

            // Rows are mapped by column alias and materialised into a list before returning.
            var lstDanhSach = (await QueryAsync<ThongKeTinNhanBO>(sql.ToString(), parrams, commandType: CommandType.Text)).ToList();

            // Rows come back ordered by planned date, one per detail day.
            return lstDanhSach;
        }

        /// <summary>
        /// Lấy danh sách theo dõi và gửi tin nhắn theo kế hoạch tiêm
        /// </summary>
        /// <param name="KeHoachTiemId">Kế hoạch tiêm</param>        
        /// <returns></returns>
        public async Task<List<ThongKeTinNhanBO>> Covid_GetDsThongKeTinNhan(decimal KeHoachTiemId, List<int> dsVacxinIds = null)
        {
            // When dsVacxinIds is null or empty, the vaccine filter is left out and the query
            // covers all vaccines in the plan.
            StringBuilder sql = new StringBuilder();
            // The EXISTS clause is placed right after the danh_sach_tre_tiem join, so it extends
            // that join's ON condition. A detail day passes if it has any vaccine row in the given
            // list or any row with no vaccine. Dapper expands the list bound to :dsVacxinIds into
            // one bind per item.
            string dieuKienVacxin = dsVacxinIds != null && dsVacxinIds.Count > 0
                ? "AND EXISTS (SELECT 1 FROM DANH_SACH_VACXIN_TIEM vx WHERE vx.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID AND (vx.vacxin_id IN :dsVacxinIds OR vx.vacxin_id IS NULL))"
                : string.Empty;
            // Only {3} is used in this SQL; the literal 0 and 1 checks stand in the text itself.
            // tongsotre is an uncorrelated scalar subquery, so every returned day carries the same
            // plan-wide child total. The main query keeps only children that have active message
            // rows with TRANG_THAI 0. Days without such rows are not returned. The two SUMs count
            // joined message rows, while tongsodangkydichvu counts distinct children.
            sql.AppendFormat(
                                @"SELECT
                                    TO_CHAR(kht.ngay_bat_dau,'dd/MM/yyyy') ngaybatdau,
                                    TO_CHAR(khtct.ngay_du_dinh_tiem,'dd/MM/yyyy') ngaykehoach,
                                    khtct.thu_tu_ngay_tiem   thutungaytiem,
                                    (
                                    select COUNT(DISTINCT dstt.doi_tuong_id)
                                    FROM
                                        ke_hoach_tiem kht
                                        JOIN ke_hoach_tiem_chi_tiet khtct ON kht.ke_hoach_tiem_id = khtct.ke_hoach_tiem_id
                                                                             AND khtct.is_active = 0
                                        JOIN danh_sach_tre_tiem dstt ON khtct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id AND dstt.is_active = 0
                                        {3}
                                        JOIN doi_tuong_2_covid dt ON dstt.doi_tuong_id = dt.doi_tuong_2_id
                                    WHERE
                                        kht.is_active = 0
                                        AND kht.ke_hoach_tiem_id =:kehoachtiemid
                                    ) tongsotre,
                                    COUNT(DISTINCT dstt.doi_tuong_id) tongsodangkydichvu,
                                    SUM(
                                      CASE
                                        WHEN dstt.DA_MOI_TIEM        = 1
                                        THEN 1
                                        ELSE 0
                                      END) DaNhanTinNhan,
                                      SUM(
                                      CASE
                                        WHEN NVL(dstt.DA_MOI_TIEM,0)        = 0
                                        THEN 1
                                        ELSE 0
                                      END) ChuaNhanTinNhan
                                FROM
                                    ke_hoach_tiem kht
                                    JOIN ke_hoach_tiem_chi_tiet khtct ON kht.ke_hoach_tiem_id = khtct.ke_hoach_tiem_id
                                                                         AND khtct.is_active = 0
                                    JOIN danh_sach_tre_tiem dstt ON khtct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id AND dstt.is_active = 0
                                    {3}
                                    JOIN tin_nhan_moi_tiem tnmt ON tnmt.danh_sach_tre_tiem_id = dstt.danh_sach_tre_tiem_id
                                    JOIN doi_tuong_2_covid dt ON dstt.doi_tuong_id = dt.doi_tuong_2_id AND dt.is_active = 0
                                WHERE
                                    kht.is_active = 0
                                    AND kht.ke_hoach_tiem_id =:kehoachtiemid
                                    AND tnmt.TRANG_THAI = 0
                                    and tnmt.is_active = 0
                                GROUP BY
                                    khtct.ngay_du_dinh_tiem,
                                    khtct.thu_tu_ngay_tiem,
                                    TO_CHAR(kht.ngay_bat_dau,'dd/MM/yyyy'),
                                    TO_CHAR(khtct.ngay_du_dinh_tiem,'dd/MM/yyyy')
                                ORDER BY
                                    khtct.ngay_du_dinh_tiem"
                , (short)ENUM_TrangThaiTinNhanMoiTiem.DaMoiTiem
                , (short)ENUM_TrangThaiTinNhanMoiTiem.ChuaMoiTiem
                , (short)ENUM_TrangThaiHoatDong.Active
                , dieuKienVacxin);


            // The same name binds both :kehoachtiemid occurrences, in the subquery and in the main
            // query.
            DynamicParameters parrams = new DynamicParameters();
            parrams.Add("keHoachTiemId", KeHoachTiemId);
            // dsVacxinIds is added only when the filter text was put into the SQL, so no unused
            // bind is sent.
            if (dieuKienVacxin.Length > 0)
                parrams.Add("dsVacxinIds", dsVacxinIds);

            // Results map onto ThongKeTinNhanBO through the lower-case aliases.
            var lstDanhSach = (await QueryAsync<ThongKeTinNhanBO>(sql.ToString(), parrams, commandType: CommandType.Text)).ToList();

            // Order follows khtct.ngay_du_dinh_tiem.
            return lstDanhSach;
        }

        /// <summary>
        /// Cập nhật ngày tiêm kế hoạch
        /// Date : 11/11/2019
        /// </summary>
        public void CapNhatNgayTiemKeHoach(decimal KeHoachTiemId, string NgayTiemMoi, int SoNgayTiemMoi, UserInfoBO UserInfo, DateTime NgayTiemCu, int SoNgayTiemCu)
        {
            // A dedicated connection from the "DapperContext" connection string is used here,
            // instead of the inherited query helpers, so that all three updates share one
            // transaction.
            using (OracleConnection connection = new OracleConnection(ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString))
            {
                connection.Open();
                OracleCommand command = connection.CreateCommand();
                // ReadCommitted transaction: the three updates below either all commit or are all
                // rolled back in the catch block.
                OracleTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);

                // The command must be enlisted before executing, or its statements would run
                // outside the transaction.
                command.Transaction = transaction;

                try
                {
                    // NgayTiemMoi must be dd/MM/yyyy text, or TO_DATE fails and the whole update
                    // is rolled back.
                    command.CommandText = @"UPDATE KE_HOACH_TIEM
                                SET NGAY_BAT_DAU = TO_DATE(:ngayBatDau, 'dd/MM/yyyy'), SO_NGAY_TIEM = :soNgayTiem, NGAY_SUA = SYSDATE, NGUOI_SUA = :nguoiSua
                                WHERE KE_HOACH_TIEM_ID = :keHoachTiemId";
                    // The command object is reused for each statement, so old parameters are
                    // cleared first. ODP.NET binds by position by default, so parameters are added
                    // in the order their placeholders appear in the SQL.
                    command.Parameters.Clear();
                    command.Parameters.Add(new OracleParameter("ngayBatDau", NgayTiemMoi));
                    command.Parameters.Add(new OracleParameter("soNgayTiem", SoNgayTiemMoi));
                    // UserInfo must not be null; its UserID is recorded as the modifier.
                    command.Parameters.Add(new OracleParameter("nguoiSua", UserInfo.UserID));
                    command.Parameters.Add(new OracleParameter("keHoachTiemId", KeHoachTiemId));
                    command.ExecuteNonQuery();

                    // Every detail row of the plan, active or not, is re-dated from the new start
                    // date. Days beyond the new day count are clamped onto the last day. With
                    // start date D and SoNgayTiemMoi 3, day 2 gets D+1, and day 5 becomes day 3
                    // with date D+2.
                    command.CommandText = @"UPDATE KE_HOACH_TIEM_CHI_TIET
                                SET NGAY_DU_DINH_TIEM = TO_DATE(:ngayBatDau, 'dd/MM/yyyy') + (CASE WHEN THU_TU_NGAY_TIEM > :soNgayTiem1 THEN :soNgayTiem2 -1 ELSE  THU_TU_NGAY_TIEM -1 END),
                                THU_TU_NGAY_TIEM = (CASE WHEN THU_TU_NGAY_TIEM > :soNgayTiem3 THEN :soNgayTiem4 ELSE  THU_TU_NGAY_TIEM END)
                                WHERE KE_HOACH_TIEM_ID = :keHoachTiemId";
                    command.Parameters.Clear();
                    command.Parameters.Add(new OracleParameter("ngayBatDau", NgayTiemMoi));
                    // The same value is added four times because positional binding needs one
                    // parameter per placeholder occurrence.
                    command.Parameters.Add(new OracleParameter("soNgayTiem1", SoNgayTiemMoi));
                    command.Parameters.Add(new OracleParameter("soNgayTiem2", SoNgayTiemMoi));
                    command.Parameters.Add(new OracleParameter("soNgayTiem3", SoNgayTiemMoi));
                    command.Parameters.Add(new OracleParameter("soNgayTiem4", SoNgayTiemMoi));
                    command.Parameters.Add(new OracleParameter("keHoachTiemId", KeHoachTiemId));
                    command.ExecuteNonQuery();

                    // Each non-null appointment on an active detail day is shifted by the gap
                    // between the new and old start dates, keeping its time of day. With old start
                    // D, an appointment at D+2 08:30 and new start D+7, the appointment becomes
                    // D+9 08:30. Oracle allows updating this join view only while
                    // DANH_SACH_TRE_TIEM stays key-preserved in it.
                    command.CommandText = @"update
                                                (select ds.NGAY_GIO_HEN_TIEM oldNgayTiem, (TO_DATE(:ngayBatDauMoi, 'dd/MM/yyyy') + (ds.NGAY_GIO_HEN_TIEM  -  :ngayBatDauCu)) newNgayTiem
                                                from DANH_SACH_TRE_TIEM ds
                                            join  KE_HOACH_TIEM_CHI_TIET kct on kct.is_active = 0 and kct.KE_HOACH_TIEM_CHI_TIET_ID = ds.KE_HOACH_TIEM_CHI_TIET_ID
                                            WHERE kct.KE_HOACH_TIEM_ID = :keHoachTiemId
                                            and ds.NGAY_GIO_HEN_TIEM is not null) ds
                                            set ds.oldNgayTiem = ds.newNgayTiem";
                    command.Parameters.Clear();
                    command.Parameters.Add(new OracleParameter("ngayBatDauMoi", NgayTiemMoi));
                    // NgayTiemCu is bound as a date, so any time part it carries enters the
                    // subtraction.
                    command.Parameters.Add(new OracleParameter("ngayBatDauCu", NgayTiemCu));
                    command.Parameters.Add(new OracleParameter("keHoachTiemId", KeHoachTiemId));
                    // Appointments are shifted by the date offset only; they are not clamped to
                    // the new day count the way detail rows are.
                    command.ExecuteNonQuery();

                    // The audit records are written only after this commit succeeds.
                    transaction.Commit();
                    connection.Close();

                    //Ghi log thay doi
                    MongoDbRepository<DATA_AUDIT> _dataAudit = new MongoDbRepository<DATA_AUDIT>();

                    // The old date is formatted and compared as text with the new string. An equal
                    // date written with different padding therefore still counts as a change. The
                    // '/' in the format uses the current culture's date separator.
                    if (!NgayTiemCu.ToString("dd/MM/yyyy").Equals(NgayTiemMoi))
                    {
                        // One audit document per changed column, keyed by the plan id and holding
                        // old and new values as text.
                        DATA_AUDIT _ngayTiemCu = new DATA_AUDIT()
                        {
                            ROW_ID = KeHoachTiemId,
                            CHANGED_BY_USER = UserInfo.Username,
                            CHANGED_BY_ORG = UserInfo.TenCoSo,
                            CHANGED_COLUMN = "NGAY_BAT_DAU",
                            CHANGED_COLUMN_DISPLAY_NAME = "Ngày tiêm kế hoạch",
                            CHANGED_DATE = DateTime.Now,
                            CHANGED_TABLE = "KE_HOACH_TIEM",
                            OLD_VALUE = NgayTiemCu.ToString("dd/MM/yyyy"),
                            NEW_VALUE = NgayTiemMoi
                        };

                        // The returned task is not awaited, so this method can return before the
                        // insert finishes.
                        _dataAudit.Collection.InsertOneAsync(_ngayTiemCu);
                    }


                    // The day count is audited separately, so changing only one field produces a
                    // single record.
                    if (SoNgayTiemCu != SoNgayTiemMoi)
                    {
                        DATA_AUDIT _soNgayTiemCu = new DATA_AUDIT()
                        {
                            ROW_ID = KeHoachTiemId,
                            CHANGED_BY_USER = UserInfo.Username,
                            CHANGED_BY_ORG = UserInfo.TenCoSo,
                            CHANGED_COLUMN = "SO_NGAY_TIEM",
                            CHANGED_COLUMN_DISPLAY_NAME = "Số ngày tiêm",
                            CHANGED_DATE = DateTime.Now,
                            CHANGED_TABLE = "KE_HOACH_TIEM",
                            OLD_VALUE = SoNgayTiemCu.ToString(),
                            NEW_VALUE = SoNgayTiemMoi.ToString()
                        };

                        // Like the date audit, this insert is started without waiting for it.
                        _dataAudit.Collection.InsertOneAsync(_soNgayTiemCu);
                    }

                }
                catch (Exception ex)
                {
                    // Any failure undoes all three updates. If the error happens after the commit,
                    // such as during audit creation, this rollback runs on an already committed
                    // transaction.
                    transaction.Rollback();
                    connection.Close();
                    // Callers receive a plain Exception carrying only the original message; the
                    // original exception type and stack trace are not kept.
                    throw new Exception(ex.Message);
                }
            }
        }

        #endregion
    }
}
