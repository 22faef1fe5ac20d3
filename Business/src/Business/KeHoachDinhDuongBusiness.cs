/*
 * Creates, reads, updates and soft-deletes plan rows in KE_HOACH_DINH_DUONG, together with their
 * child list entries in DANH_SACH_TRE_DINH_DUONG, their villages in DIA_DIEM_DINH_DUONG and the
 * measurement rows in SO_DO_CO_THE that carry a plan id. A plan is created first, and its id,
 * drawn from a sequence, is the key the other methods take to reach the same rows. Writes go
 * either through the inherited context.Database.ExecuteSqlCommand with OracleParameter lists or
 * through Dapper's Execute on an open connection, while reads mostly use the inherited Query and
 * QueryFirst with Dapper DynamicParameters. No row is physically removed: deletes move IS_ACTIVE
 * from 0 to 1 and most reads keep only 0, so deleted plans and entries drop out of every list. The
 * single-row deletes touch one child or one measurement, while the plan-wide delete walks the
 * plan, its measurements and its list entries in that order.
 */
using Business.CommonBusiness;
using Business.Exceptions;
using Dapper;
using Newtonsoft.Json.Linq;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Business.CommonHelper;

namespace Business.Business
{
    /// <summary>
    /// Inherits from GenericBussiness&lt;object&gt; the members it uses but does not declare:
    /// context, log, GetDbConnection, GetNextSEQValue, Query and QueryFirst. The class declares no
    /// fields of its own, so each method builds its SQL text and its parameters from scratch on
    /// every call and no state carries over between calls.
    /// </summary>
    public class KeHoachDinhDuongBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Creates a plan, its child list and its villages, and returns the new plan id. The id is
        /// taken from KE_HOACH_DINH_DUONG_SEQ before the insert so the child and village rows can
        /// point at it. Child creation time comes from the database clock (Sysdate), while
        /// NGUOI_TAO is always the calling user whatever the child objects hold. Empty child or
        /// village lists insert just the plan.
        /// </summary>
        public decimal ThemMoiKeHoachDinhDuong(KE_HOACH_DINH_DUONG_BO KeHoachDinhDuong,
            List<DANH_SACH_TRE_DINH_DUONG_BO> DsTreDD,
            List<DIA_DIEM_DINH_DUONG_BO> DDDD,
            decimal UserID)
        {
            // The using block disposes the connection on every way out of the block, including an
            // exception thrown by one of the inserts, in which case the caller gets the exception
            // and no plan id.
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // The id is drawn before any statement runs because it is needed three times: as
                // the plan's own key, and as the parent key bound into every child row and every
                // village row inserted below.
                decimal KEY = GetNextSEQValue("KE_HOACH_DINH_DUONG_SEQ"); // Mã kế hoạch dinh dưỡng.
                // Insert kế hoạch dinh dưỡng
                var sql = @"
                    INSERT INTO KE_HOACH_DINH_DUONG
                    (KE_HOACH_DINH_DUONG_ID, NGAY_BAT_DAU, CO_SO_ID, DIA_DIEM, NGAY_SINH_TU_NGAY, NGAY_SINH_TOI_NGAY, NGUOI_KY_THU_MOI, TRANG_THAI, IS_ACTIVE )
                    VALUES
                    (:KE_HOACH_DINH_DUONG_ID, :NGAY_BAT_DAU, :CO_SO_ID, :DIA_DIEM, :NGAY_SINH_TU_NGAY, :NGAY_SINH_TOI_NGAY, :NGUOI_KY_THU_MOI, :TRANG_THAI, :IS_ACTIVE )
                    ";
                // The parameters are added in the same order as their placeholders appear in the
                // statement. When a column is added to the INSERT, add its parameter at the
                // matching position and with the matching name so both stay in step.
                List<OracleParameter> p = new List<OracleParameter>();
                p.Add(new OracleParameter("KE_HOACH_DINH_DUONG_ID", KEY));
                // Every plan column except the id is copied from the plan object as given. This
                // method does no checking of the start date, the facility id or the place before
                // the insert.
                p.Add(new OracleParameter("NGAY_BAT_DAU", KeHoachDinhDuong.NGAY_BAT_DAU));
                p.Add(new OracleParameter("CO_SO_ID", KeHoachDinhDuong.CO_SO_ID));
                p.Add(new OracleParameter("DIA_DIEM", KeHoachDinhDuong.DIA_DIEM));
                // The two birth-date bounds are stored as passed. Nothing here checks that
                // NGAY_SINH_TU_NGAY comes before NGAY_SINH_TOI_NGAY, and the inserts below never
                // use these bounds to pick children.
                p.Add(new OracleParameter("NGAY_SINH_TU_NGAY", KeHoachDinhDuong.NGAY_SINH_TU_NGAY));
                p.Add(new OracleParameter("NGAY_SINH_TOI_NGAY", KeHoachDinhDuong.NGAY_SINH_TOI_NGAY));
                p.Add(new OracleParameter("NGUOI_KY_THU_MOI", KeHoachDinhDuong.NGUOI_KY_THU_MOI));
                p.Add(new OracleParameter("TRANG_THAI", KeHoachDinhDuong.TRANG_THAI));
                // IS_ACTIVE is taken from the plan object rather than forced to 0. A caller that
                // passes 1 creates a plan that the reads in this class, which keep only 0, will
                // never return.
                p.Add(new OracleParameter("IS_ACTIVE", KeHoachDinhDuong.IS_ACTIVE));
                // Throughout this class IS_ACTIVE 0 marks a live row and 1 a soft-deleted one.
                // Reads filter on 0 and deletes set 1.
                context.Database.ExecuteSqlCommand(sql, p.ToArray());
                // Thêm trẻ vào danh sách trẻ dinh dưỡng
                for (int i = 0; i < DsTreDD.Count(); i++)
                {
                    // The statement text is the same on every pass; only the parameter values
                    // change from one child to the next. NGAY_TAO is the only column the database
                    // fills, while NGAY_SUA and NGUOI_SUA are copied from each child object as
                    // they are.
                    var sql_nd = @"
                        INSERT INTO DANH_SACH_TRE_DINH_DUONG
                        (DANH_SACH_TRE_DINH_DUONG_ID, KE_HOACH_DINH_DUONG_ID, DOI_TUONG_ID, TRANG_THAI, LOAI_DOI_TUONG, NGAY_TAO, NGUOI_TAO, NGAY_SUA, NGUOI_SUA, IS_ACTIVE)
                        VALUES
                        (:DANH_SACH_TRE_DINH_DUONG_ID, :KE_HOACH_DINH_DUONG_ID, :DOI_TUONG_ID, :TRANG_THAI, :LOAI_DOI_TUONG, Sysdate, :NGUOI_TAO, :NGAY_SUA, :NGUOI_SUA, :IS_ACTIVE)
                        ";
                    // A fresh parameter list is built for each child, so no value from one child
                    // row can carry over into the next.
                    List<OracleParameter> p_nd = new List<OracleParameter>();
                    // Each child and each village row draws its own sequence value, so an insert
                    // of n children makes n sequence calls.
                    p_nd.Add(new OracleParameter("DANH_SACH_TRE_DINH_DUONG_ID", GetNextSEQValue("DANH_SACH_TRE_DINH_DUONG_SEQ")));
                    // Every child row is tied to the new plan through KEY, the plan id drawn at
                    // the top of this method.
                    p_nd.Add(new OracleParameter("KE_HOACH_DINH_DUONG_ID", KEY));
                    // DOI_TUONG_ID is copied without any check for repeats. The same child listed
                    // twice in DsTreDD gets two list rows, each with its own list id from the
                    // sequence.
                    p_nd.Add(new OracleParameter("DOI_TUONG_ID", DsTreDD[i].DOI_TUONG_ID));
                    // TRANG_THAI and LOAI_DOI_TUONG come from the child object, whereas NhapBoSung
                    // always writes 0 and 2 for the same two columns.
                    p_nd.Add(new OracleParameter("TRANG_THAI", DsTreDD[i].TRANG_THAI));
                    p_nd.Add(new OracleParameter("LOAI_DOI_TUONG", DsTreDD[i].LOAI_DOI_TUONG));
                    p_nd.Add(new OracleParameter("NGUOI_TAO", UserID));
                    p_nd.Add(new OracleParameter("NGAY_SUA", DsTreDD[i].NGAY_SUA));
                    p_nd.Add(new OracleParameter("NGUOI_SUA", DsTreDD[i].NGUOI_SUA));
                    // Each child's IS_ACTIVE is taken from its object. A child passed with 1 is
                    // stored, but it is skipped by every read in this class that filters on
                    // IS_ACTIVE 0.
                    p_nd.Add(new OracleParameter("IS_ACTIVE", DsTreDD[i].IS_ACTIVE));
                    // One statement runs per child, so a list of n children costs n inserts on top
                    // of the n sequence calls.
                    context.Database.ExecuteSqlCommand(sql_nd, p_nd.ToArray());
                }
                // Thêm địa điểm dinh dưỡng
                for (int i = 0; i < DDDD.Count(); i++)
                {
                    // Villages with THON_AP_ID 0 or less are skipped and never stored.
                    if (DDDD[i].THON_AP_ID > 0)
                    {
                        // Village rows hold only their own id, the plan id, the village id and
                        // IS_ACTIVE. No name or address is copied, so later reads must join on
                        // THON_AP_ID to get anything readable.
                        var sql_ghi_chu = @"
                        INSERT INTO DIA_DIEM_DINH_DUONG
                        (DIA_DIEM_DINH_DUONG_ID, KE_HOACH_DINH_DUONG_ID, THON_AP_ID, IS_ACTIVE)
                        VALUES
                        (:DIA_DIEM_DINH_DUONG_ID, :KE_HOACH_DINH_DUONG_ID, :THON_AP_ID, :IS_ACTIVE)
                        ";
                        List<OracleParameter> p_ghi_chu = new List<OracleParameter>();
                        // The village id is drawn inside the positive-id branch, so a skipped
                        // village with THON_AP_ID 0 or less uses no sequence value.
                        p_ghi_chu.Add(new OracleParameter("DIA_DIEM_DINH_DUONG_ID", GetNextSEQValue("DIA_DIEM_DINH_DUONG_SEQ")));
                        p_ghi_chu.Add(new OracleParameter("KE_HOACH_DINH_DUONG_ID", KEY));
                        // Example: a village list with ids 5, 0 and 7 stores two rows, for 5 and
                        // 7, both pointing at KEY.
                        p_ghi_chu.Add(new OracleParameter("THON_AP_ID", DDDD[i].THON_AP_ID));
                        // As with the plan and the children, IS_ACTIVE is copied from the village
                        // object rather than set here.
                        p_ghi_chu.Add(new OracleParameter("IS_ACTIVE", DDDD[i].IS_ACTIVE));
                        // Each village is its own insert, so k positive villages mean k inserts
                        // and k sequence calls.
                        context.Database.ExecuteSqlCommand(sql_ghi_chu, p_ghi_chu.ToArray());
                    }
                }
                // The connection is closed before returning the id; the using block would also
                // dispose it if this line were skipped by an exception.
                conn.Close();
                // The returned KEY is the plan id that the other methods in this class take as
                // KE_HOACH_DINH_DUONG_ID or a like-named parameter.
                return KEY;
            }
        }

        /// <summary>
        /// Reads one plan only while it is active, with the active marker taken from
        /// Constant.IS_ACTIVE.
        /// </summary>
        public Model.TCMR.KE_HOACH_DINH_DUONG GetKeHoachTiemByIdForRead(decimal KE_HOACH_DINH_DUONG_ID)
        {
            // Lấy thông tin kế hoạch.
            var sql = string.Format(@"SELECT * FROM KE_HOACH_DINH_DUONG WHERE KE_HOACH_DINH_DUONG_ID = :KE_HOACH_DINH_DUONG_ID AND IS_ACTIVE = {0}", Constant.IS_ACTIVE);
            // Only Constant.IS_ACTIVE is written into the SQL text by string.Format; the plan id
            // is sent as a bound parameter.
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("KE_HOACH_DINH_DUONG_ID", KE_HOACH_DINH_DUONG_ID);
            // The result is the single plan row fetched by the inherited QueryFirst, keyed by the
            // bound id.
            return QueryFirst<Model.TCMR.KE_HOACH_DINH_DUONG>(sql, dynamicParameters);
        }

        /// <summary>
        /// Lists the active children of one active plan at one facility, with a composed address,
        /// carer names, a contact phone and the body measurements recorded for this plan. TrangThai
        /// -1 returns every status. DOI_TUONG_ID 0 returns every child, any other value only that
        /// child. RBo, RMe, RBoEn and RMeEn are the labels put in front of the father's and
        /// mother's names in the carer columns.
        /// </summary>
        public List<DanhSachThongTinTreDinhDuongBO> GetDanhSachTreDinhDuong(decimal KE_HOACH_DINH_DUONG_ID, int CO_SO_ID, int Xa_id, short TrangThai,string RBo, string RMe, string RBoEn, string RMeEn, decimal DOI_TUONG_ID = 0, int SORT_NAME = 0, int SORT_TYPE = 0)
        {
            // The query is built in three pieces appended in order: the main select below, a GROUP
            // BY over all its columns, then an optional ORDER BY with an optional DESC. The DESC
            // must come last because it only modifies the ORDER BY before it. In the select,
            // GIOI_TINH 1 becomes 'Nữ' and any other value, null included, becomes 'Nam'.
            string sql = string.Empty;
            // VANG_LAI is 1 when the child has no registered commune or a commune other than
            // Xa_id, and 0 only when it equals Xa_id.
            sql = @" SELECT           DOI_TUONG_2_ID,
                                           XA_DANG_KY_ID,
                                           THON_AP_DANG_KY_ID,
                                           MA_DOI_TUONG,
                                           HO_TEN,
                                           HO_TEN_EN,
                                           NGAY_SINH,
                                           TO_CHAR(NGAY_SINH,'dd/MM/yyyy') as NGAY_SINH_STR,
                                           GIOI_TINH,
                                           (Case when GIOI_TINH = 1 THEN 'Nữ'
                                                 else 'Nam' end) as GIOI_TINH_STR,
                                           DIA_CHI,
                                           TEN_BO, TEN_ME,NGUOI_CHAM_SOC,
                                           TEN_NGUOI_CHAM_SOC,
                                           TEN_NGUOI_CHAM_SOC_EN,
                                           SO_DIEN_THOAI,
                                           LOAI_DOI_TUONG,
                                           (Case when XA_DANG_KY_ID is null then 1
                                                 when XA_DANG_KY_ID is not null and XA_DANG_KY_ID != :Xa_id then 1
                                                 else 0 end) as VANG_LAI,
                                           CAN_NANG, 
                                           CHIEU_CAO, 
                                           UONG_VITAMIN_A,
                                           SO_DO_CO_THE_ID,
                                           TRANG_THAI,
                                           DA_MOI_TIEM,
                                           DANH_SACH_TRE_DINH_DUONG_ID
                                      FROM (SELECT 
                                                   dt2.DOI_TUONG_2_ID,
                                                   dt2.XA_DANG_KY_ID,
                                                   dt2.THON_AP_DANG_KY_ID,
                                                   dt2.MA_DOI_TUONG,
                                                   dt2.HO_TEN,
                                                   dt2.HO_TEN_EN,
                                                   dt2.NGAY_SINH,
                                                   dt2.GIOI_TINH,
                                                   CASE
                                                      WHEN dt2.DIA_CHI_DANG_KY IS NOT NULL
                                                      THEN
                                                            dt2.DIA_CHI_DANG_KY
                                                         || (CASE
                                                                WHEN ta.TEN_THON_AP IS NOT NULL
                                                                THEN
                                                                      ', '
                                                                   || ta.TEN_THON_AP
                                                                   || (CASE
                                                                          WHEN x.TENXA IS NOT NULL
                                                                          THEN
                                                                                ', '
                                                                             || x.TENXA
                                                                             || (CASE
                                                                                    WHEN h.TENHUYEN
                                                                                            IS NOT NULL
                                                                                    THEN
                                                                                          ', '
                                                                                       || h.TENHUYEN
                                                                                       || (CASE
                                                                                              WHEN t.TENTINH
                                                                                                      IS NOT NULL
                                                                                              THEN
                                                                                                    ', '
                                                                                                 || t.TENTINH
                                                                                              ELSE
                                                                                                 NULL
                                                                                           END)
                                                                                    ELSE
                                                                                       (CASE
                                                                                           WHEN t.TENTINH
                                                                                                   IS NOT NULL
                                                                                           THEN
                                                                                                 ', '
                                                                                              || t.TENTINH
                                                                                           ELSE
                                                                                              NULL
                                                                                        END)
                                                                                 END)
                                                                          ELSE
                                                                             (CASE
                                                                                 WHEN h.TENHUYEN
                                                                                         IS NOT NULL
                                                                                 THEN
                                                                                       ', '
                                                                                    || h.TENHUYEN
                                                                                    || (CASE
                                                                                           WHEN t.TENTINH
                                                                                                   IS NOT NULL
                                                                                           THEN
                                                                                                 ', '
                                                                                              || t.TENTINH
                                                                                           ELSE
                                                                                              (CASE
                                                                                                  WHEN t.TENTINH
                                                                                                          IS NOT NULL
                                                                                                  THEN
                                                                                                        ', '
                                                                                                     || t.TENTINH
                                                                                                  ELSE
                                                                                                     NULL
                                                                                               END)
                                                                                        END)
                                                                                 ELSE
                                                                                    (CASE
                                                                                        WHEN t.TENTINH
                                                                                                IS NOT NULL
                                                                                        THEN
                                                                                              ', '
                                                                                           || t.TENTINH
                                                                                        ELSE
                                                                                           NULL
                                                                                     END)
                                                                              END)
                                                                       END)
                                                                ELSE
                                                                   (CASE
                                                                       WHEN x.TENXA IS NOT NULL
                                                                       THEN
                                                                             ', '
                                                                          || x.TENXA
                                                                          || (CASE
                                                                                 WHEN h.TENHUYEN
                                                                                         IS NOT NULL
                                                                                 THEN
                                                                                       ', '
                                                                                    || h.TENHUYEN
                                                                                    || (CASE
                                                                                           WHEN t.TENTINH
                                                                                                   IS NOT NULL
                                                                                           THEN
                                                                                                 ', '
                                                                                              || t.TENTINH
                                                                                           ELSE
                                                                                              NULL
                                                                                        END)
                                                                                 ELSE
                                                                                    (CASE
                                                                                        WHEN t.TENTINH
                                                                                                IS NOT NULL
                                                                                        THEN
                                                                                              ', '
                                                                                           || t.TENTINH
                                                                                        ELSE
                                                                                           NULL
                                                                                     END)
                                                                              END)
                                                                       ELSE
                                                                          (CASE
                                                                              WHEN h.TENHUYEN IS NOT NULL
                                                                              THEN
                                                                                    ', '
                                                                                 || h.TENHUYEN
                                                                                 || (CASE
                                                                                        WHEN t.TENTINH
                                                                                                IS NOT NULL
                                                                                        THEN
                                                                                              ', '
                                                                                           || t.TENTINH
                                                                                        ELSE
                                                                                           (CASE
                                                                                               WHEN t.TENTINH
                                                                                                       IS NOT NULL
                                                                                               THEN
                                                                                                     ', '
                                                                                                  || t.TENTINH
                                                                                               ELSE
                                                                                                  NULL
                                                                                            END)
                                                                                     END)
                                                                              ELSE
                                                                                 (CASE
                                                                                     WHEN t.TENTINH
                                                                                             IS NOT NULL
                                                                                     THEN
                                                                                        ', ' || t.TENTINH
                                                                                     ELSE
                                                                                        NULL
                                                                                  END)
                                                                           END)
                                                                    END)
                                                             END)
                                                      ELSE
                                                         (CASE
                                                             WHEN ta.TEN_THON_AP IS NOT NULL
                                                             THEN
                                                                   ta.TEN_THON_AP
                                                                || (CASE
                                                                       WHEN x.TENXA IS NOT NULL
                                                                       THEN
                                                                             ', '
                                                                          || x.TENXA
                                                                          || (CASE
                                                                                 WHEN h.TENHUYEN
                                                                                         IS NOT NULL
                                                                                 THEN
                                                                                       ', '
                                                                                    || h.TENHUYEN
                                                                                    || (CASE
                                                                                           WHEN t.TENTINH
                                                                                                   IS NOT NULL
                                                                                           THEN
                                                                                                 ', '
                                                                                              || t.TENTINH
                                                                                           ELSE
                                                                                              NULL
                                                                                        END)
                                                                                 ELSE
                                                                                    (CASE
                                                                                        WHEN t.TENTINH
                                                                                                IS NOT NULL
                                                                                        THEN
                                                                                              ', '
                                                                                           || t.TENTINH
                                                                                        ELSE
                                                                                           NULL
                                                                                     END)
                                                                              END)
                                                                       ELSE
                                                                          (CASE
                                                                              WHEN h.TENHUYEN IS NOT NULL
                                                                              THEN
                                                                                    ', '
                                                                                 || h.TENHUYEN
                                                                                 || (CASE
                                                                                        WHEN t.TENTINH
                                                                                                IS NOT NULL
                                                                                        THEN
                                                                                              ', '
                                                                                           || t.TENTINH
                                                                                        ELSE
                                                                                           (CASE
                                                                                               WHEN t.TENTINH
                                                                                                       IS NOT NULL
                                                                                               THEN
                                                                                                     ', '
                                                                                                  || t.TENTINH
                                                                                               ELSE
                                                                                                  NULL
                                                                                            END)
                                                                                     END)
                                                                              ELSE
                                                                                 (CASE
                                                                                     WHEN t.TENTINH
                                                                                             IS NOT NULL
                                                                                     THEN
                                                                                        ', ' || t.TENTINH
                                                                                     ELSE
                                                                                        NULL
                                                                                  END)
                                                                           END)
                                                                    END)
                                                             ELSE
                                                                (CASE
                                                                    WHEN x.TENXA IS NOT NULL
                                                                    THEN
                                                                          x.TENXA
                                                                       || (CASE
                                                                              WHEN h.TENHUYEN IS NOT NULL
                                                                              THEN
                                                                                    ', '
                                                                                 || h.TENHUYEN
                                                                                 || (CASE
                                                                                        WHEN t.TENTINH
                                                                                                IS NOT NULL
                                                                                        THEN
                                                                                              ', '
                                                                                           || t.TENTINH
                                                                                        ELSE
                                                                                           NULL
                                                                                     END)
                                                                              ELSE
                                                                                 (CASE
                                                                                     WHEN t.TENTINH
                                                                                             IS NOT NULL
                                                                                     THEN
                                                                                        ', ' || t.TENTINH
                                                                                     ELSE
                                                                                        NULL
                                                                                  END)
                                                                           END)
                                                                    ELSE
                                                                       (CASE
                                                                           WHEN h.TENHUYEN IS NOT NULL
                                                                           THEN
                                                                                 ', '
                                                                              || h.TENHUYEN
                                                                              || (CASE
                                                                                     WHEN t.TENTINH
                                                                                             IS NOT NULL
                                                                                     THEN
                                                                                        ', ' || t.TENTINH
                                                                                     ELSE
                                                                                        (CASE
                                                                                            WHEN t.TENTINH
                                                                                                    IS NOT NULL
                                                                                            THEN
                                                                                                  ', '
                                                                                               || t.TENTINH
                                                                                            ELSE
                                                                                               NULL
                                                                                         END)
                                                                                  END)
                                                                           ELSE
                                                                              (CASE
                                                                                  WHEN t.TENTINH
                                                                                          IS NOT NULL
                                                                                  THEN
                                                                                     ', ' || t.TENTINH
                                                                                  ELSE
                                                                                     NULL
                                                                               END)
                                                                        END)
                                                                 END)
                                                          END)
                                                   END
                                                      AS DIA_CHI,
                                                    dt2.TEN_ME,
                                                    dt2.TEN_BO,
                                                    dt2.NGUOI_CHAM_SOC,
                                                   CASE       
                                                    WHEN dt2.NGUOI_CHAM_SOC = 3
                                                    THEN dt2.TEN_NGUOI_BAO_HO
                                                    WHEN (dt2.NGUOI_CHAM_SOC = 1 OR dt2.NGUOI_CHAM_SOC = 2)
                                                    THEN NVL2(dt2.TEN_BO, '(' || :rBo || ') ' || dt2.TEN_BO || NVL2(dt2.TEN_ME, chr(10) || ' (' || :RMe1 || ') ' || dt2.TEN_ME,''),
                                                                        NVL2(dt2.TEN_ME, '(' || :RMe2 || ') ' || dt2.TEN_ME, NULL))      
        
                                                  END AS TEN_NGUOI_CHAM_SOC,
                                                  CASE
                                                    WHEN dt2.NGUOI_CHAM_SOC = 3
                                                    THEN dt2.TEN_NGUOI_BAO_HO_EN
                                                    WHEN (dt2.NGUOI_CHAM_SOC = 1 OR dt2.NGUOI_CHAM_SOC = 2)
                                                    THEN NVL2(dt2.TEN_BO_EN, '(' || :rBoEn || ') ' || dt2.TEN_BO_EN || NVL2(dt2.TEN_ME_EN, chr(10) || ' (' || :RMeEn1 || ') ' || dt2.TEN_ME_EN,''),
                                                                        NVL2(dt2.TEN_ME_EN, '(' || :RMeEn2 || ') ' || dt2.TEN_ME_EN, NULL)) 
                                                  END AS TEN_NGUOI_CHAM_SOC_EN,
                                                   CASE
                                                      WHEN dt2.NGUOI_CHAM_SOC = 1
                                                      THEN
                                                         dt2.DIEN_THOAI_ME
                                                      WHEN dt2.NGUOI_CHAM_SOC = 2
                                                      THEN
                                                         dt2.DIEN_THOAI_BO
                                                      WHEN dt2.NGUOI_CHAM_SOC = 3
                                                      THEN
                                                         dt2.DIEN_THOAI_NGUOI_BAO_HO
                                                      ELSE dt2.SO_DIEN_THOAI
                                                   END
                                                      AS SO_DIEN_THOAI,
                                                   dstdd.LOAI_DOI_TUONG,
                                                   sd.CAN_NANG, 
                                                   sd.CHIEU_CAO,
                                                   sd.SO_DO_CO_THE_ID, 
                                                   NVL(sd.UONG_VITAMIN_A, 0) as UONG_VITAMIN_A,
                                                   dstdd.TRANG_THAI,
                                                   dstdd.DA_MOI_TIEM,
                                                   dstdd.DANH_SACH_TRE_DINH_DUONG_ID
                                              FROM KE_HOACH_DINH_DUONG khdd
                                                   JOIN DANH_SACH_TRE_DINH_DUONG dstdd
                                                      ON khdd.KE_HOACH_DINH_DUONG_ID = dstdd.KE_HOACH_DINH_DUONG_ID
                                                   JOIN DOI_TUONG_2 dt2
                                                      ON dstdd.DOI_TUONG_ID = dt2.DOI_TUONG_2_ID
                                                   LEFT JOIN (SELECT
                                                    DOI_TUONG_ID, SO_DO_CO_THE_ID, UONG_VITAMIN_A,
                                                    (case when DON_VI_CHIEU_CAO = 2 then CHIEU_CAO * 100  else CHIEU_CAO end) as CHIEU_CAO,
                                                    (case when DON_VI_CAN_NANG = 2 then CAN_NANG * 100  else CAN_NANG end) as CAN_NANG,
                                                    IS_ACTIVE
                                                    FROM (

                                                    SELECT 
                                                    DOI_TUONG_ID, SO_DO_CO_THE_ID, UONG_VITAMIN_A,  CHIEU_CAO, CAN_NANG, DON_VI_CHIEU_CAO, DON_VI_CAN_NANG, IS_ACTIVE, KE_HOACH_DINH_DUONG_ID, DANH_SACH_TRE_DINH_DUONG_ID
                                                    FROM SO_DO_CO_THE where IS_ACTIVE = 0
                                                    ) where KE_HOACH_DINH_DUONG_ID    = :KE_HOACH_TIEM_ID
                                                    ) sd 
                                                      ON dt2.DOI_TUONG_2_ID = sd.DOI_TUONG_ID and sd.IS_ACTIVE = 0
                                                   LEFT JOIN THON_AP ta
                                                      ON dt2.THON_AP_DANG_KY_ID = ta.THON_AP_ID
                                                   LEFT JOIN XA x ON dt2.XA_DANG_KY_ID = x.XA_ID
                                                   LEFT JOIN HUYEN h ON dt2.HUYEN_DANG_KY_ID = h.HUYEN_ID
                                                   LEFT JOIN TINH t ON dt2.TINH_DANG_KY_ID = t.TINH_ID

                                             WHERE    
                                                   khdd.KE_HOACH_DINH_DUONG_ID = :KE_HOACH_TIEM_ID
                                                   AND dt2.IS_ACTIVE = 0
                                                   AND khdd.CO_SO_ID = :CO_SO_ID
                                                   AND khdd.IS_ACTIVE = 0
                                                   AND dstdd.IS_ACTIVE = 0
                                                   AND (-1 = :TRANG_THAI1 OR dstdd.TRANG_THAI = :TRANG_THAI2)
                                                   AND (0 = :DOI_TUONG_ID1 OR dt2.DOI_TUONG_2_ID = :DOI_TUONG_ID2)

                                  ORDER BY HO_TEN) ";
            // Each placeholder that appears more than once under a different name, such as RMe1
            // and RMe2 or TRANG_THAI1 and TRANG_THAI2, gets its own parameter holding the same
            // value.
            var dynamicParameters = new DynamicParameters();
            // Xa_id only feeds the VANG_LAI column and never filters rows. It appears twice in the
            // text, once in the select and once in the GROUP BY, under the same name, so it is
            // added only once. Example: with Xa_id 12, a child registered in commune 12 gets
            // VANG_LAI 0, and one registered in commune 30 or with no commune gets 1.
            dynamicParameters.Add("Xa_id", Xa_id);
            // The four labels are placed in brackets in front of the names when NGUOI_CHAM_SOC is
            // 1 or 2. With father X, mother Y and labels F and M, the carer column becomes "(F)
            // X", a line break, then " (M) Y". With only the mother known, it is "(M) Y".
            // NGUOI_CHAM_SOC 3 gives the guardian's name instead, and any other value gives null.
            dynamicParameters.Add("rBo", RBo);
            // RMe is bound twice because the mother's label is used in two places: after the
            // father's name when both are known, and on its own when only the mother is known.
            dynamicParameters.Add("RMe1", RMe);
            dynamicParameters.Add("RMe2", RMe);
            // The English labels build TEN_NGUOI_CHAM_SOC_EN in the same way from the _EN name
            // columns.
            dynamicParameters.Add("rBoEn", RBoEn);
            dynamicParameters.Add("RMeEn1", RMeEn);
            dynamicParameters.Add("RMeEn2", RMeEn);
            // KE_HOACH_TIEM_ID carries the plan id. It appears twice in the text under that name,
            // once in the measurement subquery and once in the outer WHERE, so it is added once.
            // The subquery keeps only active SO_DO_CO_THE rows of this plan. When DON_VI_CHIEU_CAO
            // or DON_VI_CAN_NANG is 2, the value is multiplied by 100, so 0.85 becomes 85. Other
            // unit codes leave the value as stored.
            dynamicParameters.Add("KE_HOACH_TIEM_ID", KE_HOACH_DINH_DUONG_ID);
            // The plan must belong to CO_SO_ID. A plan id from another facility therefore returns
            // an empty list rather than an error.
            dynamicParameters.Add("CO_SO_ID", CO_SO_ID);
            // The sd join is a left join, so a child with no active measurement for this plan
            // still appears, with null CAN_NANG, CHIEU_CAO and SO_DO_CO_THE_ID and with
            // UONG_VITAMIN_A shown as 0 through NVL. The join matches on the child id only, so two
            // active measurement rows for one child give two rows unless every listed column
            // matches. The phone is the mother's for NGUOI_CHAM_SOC 1, the father's for 2, the
            // guardian's for 3, and otherwise the child record's own SO_DIEN_THOAI.
            dynamicParameters.Add("TRANG_THAI1", TrangThai);
            dynamicParameters.Add("TRANG_THAI2", TrangThai);
            // With DOI_TUONG_ID left at its default of 0, the second condition is always true and
            // the whole list comes back. Any other id limits the result to that one child.
            dynamicParameters.Add("DOI_TUONG_ID1", DOI_TUONG_ID);
            dynamicParameters.Add("DOI_TUONG_ID2", DOI_TUONG_ID);


            // The GROUP BY runs over the finished subquery and collapses rows that are identical
            // in every listed column. It must repeat the select list's expressions exactly,
            // including the VANG_LAI case with :Xa_id, or Oracle rejects the query.
            sql += @"GROUP BY DOI_TUONG_2_ID,
                                 XA_DANG_KY_ID,
                                 THON_AP_DANG_KY_ID,
                                 MA_DOI_TUONG,
                                 HO_TEN,
                                 HO_TEN_EN,
                                 NGAY_SINH,
                                 TO_CHAR(NGAY_SINH,'dd/MM/yyyy'),
                                 GIOI_TINH,
                                 (Case when GIOI_TINH = 1 THEN 'Nữ'
                                 else 'Nam' end), 
                                 DIA_CHI,
                                 TEN_BO, 
                                 TEN_ME, 
                                 NGUOI_CHAM_SOC,
                                 TEN_NGUOI_CHAM_SOC,
                                 TEN_NGUOI_CHAM_SOC_EN,
                                 SO_DIEN_THOAI,
                                 LOAI_DOI_TUONG,
                                 (Case when XA_DANG_KY_ID is null then 1
                                                 when XA_DANG_KY_ID is not null and XA_DANG_KY_ID != :Xa_id then 1
                                                 else 0 end),
                                 CAN_NANG, 
                                 CHIEU_CAO, 
                                 UONG_VITAMIN_A,
                                 SO_DO_CO_THE_ID,
                                 TRANG_THAI,
                                 DA_MOI_TIEM,
                                 DANH_SACH_TRE_DINH_DUONG_ID
                                ";
            // Only SORT_NAME 0 to 3 appends an ORDER BY: 0 sorts by name, 1 by code, 2 by birth
            // date and 3 by address.
            if (SORT_NAME == 0)
            {
                // An ORDER BY is appended here because the ORDER BY inside the subquery does not
                // fix the order of rows after the outer GROUP BY. With SORT_NAME outside 0 to 3,
                // no ORDER BY is added, so the row order is not set by the query.
                sql += " ORDER BY HO_TEN ";
            }
            else if (SORT_NAME == 1)
            {
                // MA_DOI_TUONG is compared as the column's own type, so the order follows the
                // database's rules for that column's type.
                sql += " ORDER BY MA_DOI_TUONG ";
            }
            else if (SORT_NAME == 2)
            {
                // NGAY_SINH is sorted as a date, not by NGAY_SINH_STR. Sorting by the dd/MM/yyyy
                // text would put 02/01/2020 before 01/02/2020's later months out of date order.
                sql += " ORDER BY NGAY_SINH ";
            }
            else if (SORT_NAME == 3)
            {
                // DIA_CHI is the composed address. The address joins the non-null parts with ", "
                // in the order registered address, village, commune, district, province. For
                // example, a registered address "12 A", no village, commune "X", no district and
                // province "T" give "12 A, X, T", and the sort uses that whole string.
                sql += " ORDER BY DIA_CHI ";
            }
            // SORT_TYPE 1 reverses the chosen order. Any other value keeps it ascending.
            if (SORT_TYPE == 1)
            {
                // Example: SORT_NAME 2 with SORT_TYPE 1 yields ORDER BY NGAY_SINH DESC, so the
                // youngest children come first.
                sql += " DESC ";
            }
            // The rows are mapped to DanhSachThongTinTreDinhDuongBO through the inherited Query,
            // and the result is an empty list, not null, when nothing matches.
            return Query<DanhSachThongTinTreDinhDuongBO>(sql, dynamicParameters).ToList();
            
        }

        /// <summary>
        /// Soft-deletes one child from one plan by setting IS_ACTIVE to 1, and also deactivates
        /// that child's body measurements for the same plan. The return value counts only the list
        /// rows changed, so 0 means the child was not active in the plan, even if measurement rows
        /// were changed.
        /// </summary>
        public int XoaDoiTuongKhoiKeHoach(decimal KE_HOACH_DINH_DUONG_ID, decimal DOI_TUONG_ID, decimal UserID)
        {
            // The using block disposes the connection on every way out, including an exception
            // from either update.
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // Because of IS_ACTIVE = 0 in the WHERE clause, a second call for the same child
                // and plan changes no list row and returns 0. NGAY_SUA comes from the database
                // clock, while the editor is the calling user.
                string sql = @" UPDATE DANH_SACH_TRE_DINH_DUONG SET IS_ACTIVE = 1, NGUOI_SUA = :NGUOI_SUA, NGAY_SUA = sysdate WHERE DOI_TUONG_ID = :DOI_TUONG_ID AND KE_HOACH_DINH_DUONG_ID =:KE_HOACH_DINH_DUONG_ID AND IS_ACTIVE = 0 ";
                List<OracleParameter> p = new List<OracleParameter>();

                // The parameters are added in the same order as the placeholders in both updates:
                // NGUOI_SUA, DOI_TUONG_ID, then KE_HOACH_DINH_DUONG_ID. The second statement
                // relies on that same order.
                p.Add(new OracleParameter("NGUOI_SUA", UserID));
                p.Add(new OracleParameter("DOI_TUONG_ID", DOI_TUONG_ID));
                p.Add(new OracleParameter("KE_HOACH_DINH_DUONG_ID", KE_HOACH_DINH_DUONG_ID));
                // Only this first row count is kept. It is the value the method returns.
                var result = context.Database.ExecuteSqlCommand(sql, p.ToArray());
                // The measurement update runs whatever the first count was, so it still
                // deactivates active measurements of this child in this plan even when the list
                // row was already inactive.
                sql = @"
                    UPDATE SO_DO_CO_THE SET IS_ACTIVE = 1, NGUOI_SUA = :NGUOI_SUA, NGAY_SUA = sysdate WHERE DOI_TUONG_ID = :DOI_TUONG_ID AND KE_HOACH_DINH_DUONG_ID =:KE_HOACH_DINH_DUONG_ID AND IS_ACTIVE = 0
                ";
                // The same parameter array as the list update is used, so both statements must
                // keep the names NGUOI_SUA, DOI_TUONG_ID and KE_HOACH_DINH_DUONG_ID.
                context.Database.ExecuteSqlCommand(sql, p.ToArray());
                // The connection is closed before returning; the using block also disposes it.
                conn.Close();
                // Example: a child with one active list row and two active measurements in the
                // plan returns 1, not 3.
                return result;
            }
        }

        /// <summary>
        /// Soft-deletes one measurement record, matched by both its id and the child id, and
        /// returns the number of rows changed. It does not check IS_ACTIVE, so a record that is
        /// already inactive is counted again.
        /// </summary>
        public int XoaThongTinDinhDuongDoiTuong(decimal SO_DO_CO_THE_ID, decimal DOI_TUONG_ID,decimal UserID)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // The record is matched on both ids. A SO_DO_CO_THE_ID paired with another child's
                // id matches no row, changes nothing and returns 0.
                string sql = @" UPDATE SO_DO_CO_THE SET IS_ACTIVE = 1, NGUOI_SUA = :NGUOI_SUA, NGAY_SUA = sysdate WHERE DOI_TUONG_ID = :DOI_TUONG_ID and SO_DO_CO_THE_ID = :SO_DO_CO_THE_ID";
                List<OracleParameter> p = new List<OracleParameter>();
                // The parameters are added in placeholder order: NGUOI_SUA, DOI_TUONG_ID, then
                // SO_DO_CO_THE_ID.
                p.Add(new OracleParameter("NGUOI_SUA", UserID));
                p.Add(new OracleParameter("DOI_TUONG_ID", DOI_TUONG_ID));
                p.Add(new OracleParameter("SO_DO_CO_THE_ID", SO_DO_CO_THE_ID));
                // The row count is returned as is. It is 1 for a matching record, whether or not
                // that record was already inactive, and 0 when the pair of ids matches nothing.
                var result = context.Database.ExecuteSqlCommand(sql, p.ToArray());
                // The connection is closed before returning; the using block also disposes it.
                conn.Close();
                return result;
            }
        }

        /// <summary>
        /// Returns the plan's place, or an empty string when the plan is not active or has no place
        /// set, so callers never receive null.
        /// </summary>
        public string LayDiaDiemTiemTrongKeHoachDinhDuong(decimal KeHoachDinhDuongId)
        {
            // The query reads only DIA_DIEM, and only from an active plan, so a soft-deleted plan
            // is treated here the same as one that does not exist.
            string sql = @" SELECT DIA_DIEM FROM KE_HOACH_DINH_DUONG
                                where IS_ACTIVE = 0 and KE_HOACH_DINH_DUONG_ID = :KE_HOACH_DINH_DUONG_ID ";
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("KE_HOACH_DINH_DUONG_ID", KeHoachDinhDuongId);
            // FirstOrDefault gives null both when no row matches and when the matching row's
            // DIA_DIEM is null. The check below folds both cases into one.
            string address = Query<string>(sql, dynamicParameters).FirstOrDefault();
            // Example: an active plan with DIA_DIEM "Hall" returns "Hall". A deleted plan, or one
            // with a null place, returns "".
            if (address != null)
            {
                return address;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Sets the place of a plan whether or not the plan is active. Errors are logged and turned
        /// into 0, so 0 means either a failure or no matching plan.
        /// </summary>
        public int UpdateKeHoachDinhDuong(decimal KE_HOACH_DINH_DUONG_ID, string diadiem)
        {
            // The try block covers opening the connection as well as the update, so a failure to
            // connect is also logged and returned as 0.
            try
            {
                using (IDbConnection conn = GetDbConnection())
                {
                    conn.Open();
                    // The WHERE clause has no IS_ACTIVE condition, so this also changes the place
                    // of a soft-deleted plan. A read through LayDiaDiemTiemTrongKeHoachDinhDuong
                    // will still return "" for such a plan.
                    var sql = @"
                    UPDATE KE_HOACH_DINH_DUONG SET DIA_DIEM = :DIA_DIEM WHERE KE_HOACH_DINH_DUONG_ID = :KE_HOACH_DINH_DUONG_ID
                    ";
                    List<OracleParameter> p = new List<OracleParameter>();
                    // diadiem is bound as given; this method does not trim or check it.
                    p.Add(new OracleParameter("DIA_DIEM", diadiem));
                    p.Add(new OracleParameter("KE_HOACH_DINH_DUONG_ID", KE_HOACH_DINH_DUONG_ID));
                    // The count is 1 when the plan id exists and 0 when it does not.
                    var result = context.Database.ExecuteSqlCommand(sql, p.ToArray());
                    conn.Close();
                    return result;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged through the inherited log and never passed on, so
                // callers see only the 0.
                log.Error(ex);
                return 0;
            }
        }
        /// <summary>
        /// Returns the active list rows of a plan without checking whether the plan itself is still
        /// active.
        /// </summary>
        public List<Model.TCMR.DANH_SACH_TRE_DINH_DUONG> GetDanhSachTreTiemTrongKeHoachDinhDuong(decimal KE_HOACH_DINH_DUONG_ID)
        {
            // Only the list rows' IS_ACTIVE is checked. The rows of a plan whose own row is
            // inactive but whose entries are still 0 would still come back.
            string sql = @" SELECT * FROM DANH_SACH_TRE_DINH_DUONG where KE_HOACH_DINH_DUONG_ID = :P_KE_HOACH_DINH_DUONG_ID AND IS_ACTIVE = 0";
            var dynamicParameters = new DynamicParameters();
            // The parameter is named P_KE_HOACH_DINH_DUONG_ID to match the placeholder in the
            // text; renaming one means renaming the other.
            dynamicParameters.Add("P_KE_HOACH_DINH_DUONG_ID", KE_HOACH_DINH_DUONG_ID);
            // SELECT * is mapped to Model.TCMR.DANH_SACH_TRE_DINH_DUONG by the inherited Query,
            // and the result is an empty list when the plan has no active entries.
            return Query<Model.TCMR.DANH_SACH_TRE_DINH_DUONG>(sql, dynamicParameters).ToList();
        }

        /// <summary>
        /// Adds one child to an existing plan as an extra entry and returns the new list id. The
        /// row is always stored with TRANG_THAI 0, LOAI_DOI_TUONG 2 and IS_ACTIVE 0, and both the
        /// creator and the last editor are set to UserID.
        /// </summary>
        public decimal NhapBoSung(decimal DOI_TUONG_ID, decimal KE_HOACH_DINH_DUONG_ID, decimal UserID)
        {
            // The using block disposes the connection on every way out, including a failed insert.
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // NGAY_TAO and NGAY_SUA both come from the database clock here, so a new extra
                // entry starts with its creation and edit times equal.
                var sql = @"
                        INSERT INTO DANH_SACH_TRE_DINH_DUONG
                        (DANH_SACH_TRE_DINH_DUONG_ID, KE_HOACH_DINH_DUONG_ID, DOI_TUONG_ID, TRANG_THAI, LOAI_DOI_TUONG, NGAY_TAO, NGUOI_TAO, NGAY_SUA, NGUOI_SUA, IS_ACTIVE)
                        VALUES
                        (:DANH_SACH_TRE_DINH_DUONG_ID, :KE_HOACH_DINH_DUONG_ID, :DOI_TUONG_ID, 0, 2, Sysdate, :NGUOI_TAO, Sysdate, :NGUOI_SUA, 0)
                        ";
                // The list id is drawn before the insert so that the same value can be bound into
                // the row and returned to the caller.
                decimal DANH_SACH_TRE_DINH_DUONG_ID = GetNextSEQValue("DANH_SACH_TRE_DINH_DUONG_SEQ");
                // Tạo tham số
                List<OracleParameter> p = new List<OracleParameter>();
                // The parameters are added in the order of the placeholders that are not literals
                // in the VALUES clause.
                p.Add(new OracleParameter("DANH_SACH_TRE_DINH_DUONG_ID", DANH_SACH_TRE_DINH_DUONG_ID));
                p.Add(new OracleParameter("KE_HOACH_DINH_DUONG_ID", KE_HOACH_DINH_DUONG_ID));
                // The method does not check whether the plan exists, is active, or already lists
                // this child. A second call for the same child adds a second entry with a new id.
                p.Add(new OracleParameter("DOI_TUONG_ID", DOI_TUONG_ID));
                p.Add(new OracleParameter("NGUOI_TAO", UserID));
                p.Add(new OracleParameter("NGUOI_SUA", UserID));
                // The row count of the insert is not used; success is shown only by returning
                // without an exception.
                context.Database.ExecuteSqlCommand(sql, p.ToArray());

                conn.Close();
                // The returned value is the new DANH_SACH_TRE_DINH_DUONG_ID, the key used by
                // CapNhatThoiGianHenTiem and returned by the plan-wide delete.
                return DANH_SACH_TRE_DINH_DUONG_ID;
            }

        }
        /// <summary>
        /// Same lookup as GetKeHoachTiemByIdForRead under another parameter name.
        /// </summary>
        public Model.TCMR.KE_HOACH_DINH_DUONG Get_KH_DinhDuong(decimal KeHoach_dd_Id)
        {
            // Lấy thông tin kế hoạch.
            var sql = string.Format(@"SELECT * FROM KE_HOACH_DINH_DUONG WHERE KE_HOACH_DINH_DUONG_ID = :KeHoach_dd_Id AND IS_ACTIVE = {0}", Constant.IS_ACTIVE);
            // The plan id is sent as a bound parameter named KeHoach_dd_Id to match its
            // placeholder, while the active marker is written into the text.
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("KeHoach_dd_Id", KeHoach_dd_Id);
            // The result is the single plan row fetched by the inherited QueryFirst.
            return QueryFirst<Model.TCMR.KE_HOACH_DINH_DUONG>(sql, dynamicParameters);
        }

        /// <summary>
        /// dsThonApIds defaults to null, which the filter code below treats the same as an empty
        /// array: no village filter at all.
        /// </summary>
        public List<DoiTuongMoiTiemBO> GetDsDoiTuongUongVTMA(decimal KeHoachTiemID, int[] dsThonApIds = null)
        {
            // Lists the children in one plan whose registered service sends vitamin A messages and
            // who have not been invited yet. DISTINCT keeps one row per list entry when a child
            // has more than one matching service. THON_AP_ID is -2 for a child registered at
            // another facility than the plan's, -1 for a child with no registered village, else
            // the village id. GIO_TIEM turns the slot code into a clock time: 1 gives 08:00, 2
            // gives 13:30, and anything else, including null, falls back to 08:00. Only active
            // services with more than zero messages left and either no expiry or an expiry day
            // still reached are joined, so a child with no such service never appears.
            string sql = @" SELECT DISTINCT dstt.DANH_SACH_TRE_DINH_DUONG_ID as DANH_SACH_TRE_TIEM_ID ,
                                  dstt.DOI_TUONG_ID,
                                  dt.MA_DOI_TUONG,
                                  dt.HO_TEN ,
                                  (
                                  CASE
                                    WHEN dt.CO_SO_ID != kh.CO_SO_ID
                                    THEN                            -2
                                    ELSE NVL(dt.THON_AP_DANG_KY_ID, -1)
                                  END) THON_AP_ID,
                                  dvdk.DIEN_THOAI_NHAN_TIN ,
                                  NVL(dvdk.SO_TIN_NHAN_CON_LAI, 0) SO_TIN_NHAN_CON_LAI,
                                  (
                                  CASE
                                    WHEN dstt.THOI_GIAN_TIEM = 1
                                    THEN '08:00'
                                    WHEN dstt.THOI_GIAN_TIEM = 2
                                    THEN '13:30'
                                    ELSE '08:00'
                                  END ) GIO_TIEM,
                                  dstt.THOI_GIAN_TIEM,
                                  dstt.LOAI_GIO_HEN_TIEM,
                                  dstt.NGAY_GIO_HEN_TIEM,
                                  TO_CHAR(kh.NGAY_BAT_DAU,'dd/mm/yyyy') AS NGAY_TIEM
                                FROM DANH_SACH_TRE_DINH_DUONG dstt
                                JOIN KE_HOACH_DINH_DUONG kh
                                ON dstt.KE_HOACH_DINH_DUONG_ID = kh.KE_HOACH_DINH_DUONG_ID
                                AND kh.IS_ACTIVE                 = 0
                                JOIN DOI_TUONG_2 dt
                                ON dstt.DOI_TUONG_ID = dt.DOI_TUONG_2_ID
                                JOIN DICH_VU_DANG_KY dvdk
                                ON dstt.DOI_TUONG_ID         = dvdk.DOI_TUONG_ID
                                AND dvdk.IS_ACTIVE           = 0
                                AND dvdk.SO_TIN_NHAN_CON_LAI > 0
                                AND (dvdk.NGAY_HET_HAN      IS NULL
                                OR TRUNC(dvdk.NGAY_HET_HAN) >= SYSDATE)
                                JOIN DICH_VU dv
                                ON dvdk.DICH_VU_ID       = dv.DICH_VU_ID
                                AND dv.IS_ACTIVE         = 0
                                WHERE dstt.IS_ACTIVE     = 0
                                AND dv.UONG_VITAMIN_A    = 1
                                AND (dstt.DA_MOI_TIEM   IS NULL
                                OR dstt.DA_MOI_TIEM      = 0)
                                AND kh.KE_HOACH_DINH_DUONG_ID = :KE_HOACH_DINH_DUONG_ID ";
            // The plan id is bound under KE_HOACH_DINH_DUONG_ID to match the last condition of the
            // query above. In the expiry test, TRUNC cuts NGAY_HET_HAN to midnight and compares it
            // with the current time. A service that expires on the current day therefore fails the
            // test once the day has begun, while one expiring on a later day passes.
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("KE_HOACH_DINH_DUONG_ID", KeHoachTiemID);

            // filterSql stays empty unless a village list is given, and it is appended after the
            // plan condition, so every branch below starts its text with AND.
            string filterSql = "";
            // A null or empty village list adds no filter, so every eligible child in the plan
            // comes back. When a filter is given, children from another facility always pass it,
            // matching the -2 code above.
            if (dsThonApIds != null && dsThonApIds.Length > 0)
            {
                // -1 in the list stands for children with no registered village. It is taken out
                // before binding, and if nothing else remains only those children and children
                // from other facilities are kept.
                if (dsThonApIds.Contains(-1))
                {
                    // Example: a list of -1 alone leaves temp empty, so the else branch below is
                    // used and no array is bound. A list of -1 and 4 leaves temp holding just 4.
                    var temp = dsThonApIds.Where(t => t != -1).ToArray();
                    if (temp.Length > 0)
                    {
                        // Dapper expands the array bound to IN into one parameter per element.
                        // Example: a list of -1, 4 and 9 keeps children with no village, children
                        // in village 4 or 9, and children from other facilities.
                        filterSql = $@" And ((dt.thon_ap_dang_ky_id is null) OR (dt.thon_ap_dang_ky_id IN :thonApIds1) OR (dt.CO_SO_ID != kh.CO_SO_ID)) ";
                        // Only the cleaned array, without -1, is bound, so -1 never takes part in
                        // the IN comparison.
                        dynamicParameters.Add("thonApIds1", temp);
                    }
                    else
                    {
                        // No parameter is added in this branch, because the text has no
                        // placeholder.
                        filterSql = $@"AND (dt.thon_ap_dang_ky_id is null OR dt.CO_SO_ID != kh.CO_SO_ID)";
                    }

                }
                else
                {
                    // Without -1 in the list, a child with no registered village fails the IN
                    // test, since a null never matches IN, and is dropped unless it belongs to
                    // another facility. Example: a list of 4 and 9 keeps children in village 4 or
                    // 9 and children from other facilities.
                    filterSql = $@" AND (dt.thon_ap_dang_ky_id IN :thonApIds1 OR dt.CO_SO_ID != kh.CO_SO_ID)";
                    // The array is bound as given, because here it holds no -1 to remove.
                    dynamicParameters.Add("thonApIds1", dsThonApIds);
                }
            }
            // The filter joins the WHERE clause only after the fixed conditions, so its leading
            // AND links it to them.
            sql = sql + filterSql;

            // ORDER BY is appended after the filter because it must be the last clause of the
            // statement.
            sql = sql + " ORDER BY dt.HO_TEN";
            // The rows are mapped to DoiTuongMoiTiemBO, whose list-id column arrives under the
            // alias DANH_SACH_TRE_TIEM_ID. An empty list is returned when nothing matches.
            return Query<DoiTuongMoiTiemBO>(sql, dynamicParameters).ToList();
        }


        /// <summary>
        /// Stores an appointment time for one active list entry. ThoiGian must match Oracle's
        /// 'DD/MM/YYYY HH24:MI' mask, with day, month and year followed by a 24-hour time such as
        /// 13:30. Otherwise TO_DATE raises an error. An id that is unknown or inactive changes
        /// nothing and raises no error.
        /// </summary>
        public void CapNhatThoiGianHenTiem(decimal DanhSachTreTiemID, string ThoiGian, int? LoaiGioHenTiem, decimal NguoiSua)
        {
            // Example: ThoiGian "05/03/2024 13:30" with the mask 'DD/MM/YYYY HH24:MI' gives the
            // fifth of March at half past one in the afternoon. NGAY_SUA is set from the database
            // clock, and the editor comes from NguoiSua.
            string sql = @"UPDATE DANH_SACH_TRE_DINH_DUONG
                                SET NGAY_GIO_HEN_TIEM     = TO_DATE(:ThoiGian, 'DD/MM/YYYY HH24:MI'),
                                  NGAY_SUA                = SYSDATE,
                                  NGUOI_SUA               = :NguoiSua,
                                  LOAI_GIO_HEN_TIEM       = :LoaiGioHenTiem
                                WHERE IS_ACTIVE           = 0
                                AND DANH_SACH_TRE_DINH_DUONG_ID = :DanhSachTreTiemId";
            // The parameter names match the placeholders, with DanhSachTreTiemId spelled in the
            // case used in the statement text.
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("ThoiGian", ThoiGian);
            dynamicParameters.Add("NguoiSua", NguoiSua);
            // LoaiGioHenTiem is nullable. Dapper sends a null as a database null, so passing null
            // clears LOAI_GIO_HEN_TIEM on the matching row.
            dynamicParameters.Add("LoaiGioHenTiem", LoaiGioHenTiem);
            dynamicParameters.Add("DanhSachTreTiemId", DanhSachTreTiemID);

            // Unlike most writes in this class, this statement runs through Dapper's Execute on
            // the connection opened here.
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // The affected row count from Execute is not kept, so the caller cannot tell
                // whether any row changed.
                conn.Execute(sql, dynamicParameters);
                // The connection is closed after the update; the using block also disposes it.
                conn.Close();
            }
        }

        /// <summary>
        /// Returns 1 when at least one active child in the active plan has DA_MOI_TIEM set to 1,
        /// and 0 otherwise, including when the plan does not exist.
        /// </summary>
        public int KiemTraHoachDaMoiUongChua(decimal KeHoachDinhDuongId)
        {
            // COUNT(*) always returns exactly one row, zero included, so the read that follows
            // always has a value to take.
            string sql = @"  SELECT COUNT(*)
                            FROM KE_HOACH_DINH_DUONG kh
                            JOIN DANH_SACH_TRE_DINH_DUONG dstt
                            ON kh.KE_HOACH_DINH_DUONG_ID = dstt.KE_HOACH_DINH_DUONG_ID
                            WHERE kh.KE_HOACH_DINH_DUONG_ID         = :KeHoachDinhDuongId
                            AND kh.IS_ACTIVE                  = 0
                            AND dstt.IS_ACTIVE                = 0
                            AND dstt.DA_MOI_TIEM              = 1 ";
            // The plan id is bound under KeHoachDinhDuongId to match the placeholder in the text.
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("KeHoachDinhDuongId", KeHoachDinhDuongId);
            // The count covers only entries with DA_MOI_TIEM 1. Entries with null or 0 are not
            // counted.
            var count = QueryFirst<int>(sql, dynamicParameters);
            // Example: three invited children give a count of 3, and the method returns 1. No
            // invited child, or no such plan, gives a count of 0 and a return of 0.
            if (count > 0)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Soft-deletes a whole plan inside one transaction. The plan row goes first, then its body
        /// measurements, then its child list entries. On success it returns the ids of the list
        /// entries this call switched to inactive. On any failure, including a plan that is missing
        /// or already deleted, the work is rolled back, the error is logged and null is returned,
        /// so callers must check for null rather than expect the exception.
        /// </summary>
        public List<decimal> XuLyXoaKeHoachDinhDuong(decimal KeHoachDD_Id, decimal UserId)
        {
            // The list fills only with ids whose update changed a row, and it reaches the caller
            // only when the commit succeeds.
            List<decimal> DanhSachTreDD_Id = new List<decimal>();
            // The using block disposes the connection after both the success and the failure
            // paths.
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // BeginTransaction is called only after Open, because a transaction needs an open
                // connection.
                IDbTransaction transaction = conn.BeginTransaction();
                // The plan row is switched off first, so a missing or already deleted plan stops
                // the work before anything else changes. The id query further down joins the plan
                // but does not filter the plan's IS_ACTIVE. That matters because the plan row is
                // already 1 by then, and a filter on it would find no entries to switch off.
                try
                {
                    // Xoá bản ghi kê hoạch dinh dưỡng
                    if (conn.Execute(@"UPDATE KE_HOACH_DINH_DUONG
                                SET IS_ACTIVE = 1, NGAY_SUA = SYSDATE, NGUOI_SUA = :nguoiSua
                                WHERE KE_HOACH_DINH_DUONG_ID = :KeHoachDD_Id AND IS_ACTIVE = 0",
                                        new
                                        {
                                            nguoiSua = UserId,
                                            KeHoachDD_Id = KeHoachDD_Id
                                        }
                        ) < 1)
                    {
                        // A zero row count means there was no active plan with this id. The
                        // exception is caught by this method's own catch, which turns it into a
                        // rollback and a null result.
                        throw new UserFriendlyException(@"Kế hoạch dinh dưỡng không tồn tại");
                    };

                    // Xoá bản ghi số đo cơ thể
                    conn.Execute(@" UPDATE SO_DO_CO_THE
                                SET IS_ACTIVE = 1, NGAY_SUA = SYSDATE, NGUOI_SUA = :nguoiSua
                                WHERE KE_HOACH_DINH_DUONG_ID = :KeHoachDD_Id AND IS_ACTIVE = 0",
                                        new
                                        {
                                            nguoiSua = UserId,
                                            KeHoachDD_Id = KeHoachDD_Id
                                        }
                        );

                    // Xóa những đối tượng được tham gia trong kế hoạch dinh dưỡng
                    string sqlLstDanhSachTreDinhDuong = @"SELECT dstt.DANH_SACH_TRE_DINH_DUONG_ID
                                    FROM DANH_SACH_TRE_DINH_DUONG dstt
                                    JOIN KE_HOACH_DINH_DUONG kh ON kh.KE_HOACH_DINH_DUONG_ID = dstt.KE_HOACH_DINH_DUONG_ID
                                    WHERE dstt.IS_ACTIVE = 0
                                    AND kh.KE_HOACH_DINH_DUONG_ID = :KeHoachDD_Id ";
                    // The ids are read into a list before the updates so the reader is finished
                    // before the same connection runs the updates.
                    foreach (var danhSachTreDDId in conn.Query<decimal>(sqlLstDanhSachTreDinhDuong, new { KeHoachDD_Id = KeHoachDD_Id }).ToList())
                    {
                        // An id is recorded only when its update changed at least one row, so
                        // entries already inactive are left out of the result.
                        if (conn.Execute(@" UPDATE DANH_SACH_TRE_DINH_DUONG
                                SET IS_ACTIVE = 1, NGAY_SUA = SYSDATE, NGUOI_SUA = :nguoiSua
                                WHERE DANH_SACH_TRE_DINH_DUONG_ID = :danhSachTreDDId AND IS_ACTIVE = 0",
                        new
                        {
                            nguoiSua = UserId,
                            danhSachTreDDId = danhSachTreDDId
                        }
                        ) >= 1)
                        {
                            // Only ids whose update changed a row are recorded. Example: a plan
                            // with four active entries, all switched off here, returns a list of
                            // four ids.
                            DanhSachTreDD_Id.Add(danhSachTreDDId);
                        }
                    }

                    // Commit query to DB
                    transaction.Commit();
                    // Close is called on the success path before returning. The finally block
                    // calls it again, and the using block then disposes the connection.
                    conn.Close();

                    // The list can be empty but never null on this path. Null is kept for failure
                    // only.
                    return DanhSachTreDD_Id;
                }
                catch (Exception e)
                {
                    // The error is logged first, and the rollback then undoes whatever updates had
                    // already run in this call.
                    log.Error(e);
                    transaction.Rollback();
                    conn.Close();
                    // Returning null here, rather than passing on the exception, is what tells the
                    // caller the delete failed.
                    return null;
                }
                finally
                {
                    // The finally block runs after either return, so Close runs here again after
                    // the close already done on that path.
                    conn.Close();
                }
            }

        }
    }
}
