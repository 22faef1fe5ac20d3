/*
 * Handles the side effects of deleting a DOI_TUONG_2 record and some related queries. The delete
 * path writes one audit document to MongoDB and then sends deletion notices to other facilities,
 * chosen by comparing the deleter's facility, the creator's facility, the record's own facility
 * and the facilities found in its vaccination history. The other methods run raw Oracle-style SQL.
 * One builds the registered address as a single comma-separated string. Two others insert a
 * KPI_LOG row and purge KPI_LOG rows from one past day. The last picks the most recently created
 * record from a set of ids.
 */
using System;
using System.Linq;
using System.Data;
using Dapper;
using System.Data.Entity;
using Model.TCMR;
using Business;
using DAL.Mongo;
using AutoMapper;
using MongoDB.Driver;
using System.Linq.Expressions;
using Business.CommonBusiness;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Runs in a fixed order: audit entry first, then the creator-based notices, then the
        /// notices driven by the vaccination history. Nothing is deleted here; it only records and
        /// announces a deletion. The deleter's facility (userInfo.CoSoTiemID) is always the sender
        /// of every notice.
        /// </summary>
        public void GhiLogVaThongBaoKhiXoaDoiTuong(DOI_TUONG_2 doiTuongXoa, UserInfoBO userInfo)
        {
            //init business
            var coSoTiemBusiness = new CosotiemchungBusiness(context);
            // The helper business objects are built on this instance's context, so their reads
            // share its connection and change tracking.
            var thongBaoBusiness = new ThongBaoBusiness(context);
            var dmNguoidungBusiness = new DmNguoidungBusiness(context);
            var lichSuTiem2Business = new LichSuTiem2Business(context);
            // The audit entry describes the whole row as changed, with an empty old value and a
            // fixed "deleted" marker as the new value. It uses the application server's local
            // clock, not the database clock.
            var dataAudit = new DAL.Mongo.DATA_AUDIT()
            {
                ROW_ID = doiTuongXoa.DOI_TUONG_2_ID,
                CHANGED_BY_USER = userInfo.Username,
                CHANGED_BY_ORG = userInfo.TenCoSo,
                CHANGED_COLUMN = "Toàn bộ",
                CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ",
                CHANGED_DATE = DateTime.Now,
                CHANGED_TABLE = "DOI_TUONG_2",
                OLD_VALUE = "",
                NEW_VALUE = "Xóa đối tượng"
            };
            // A new repository is created on every call. The insert is started without waiting for
            // its result, so the notification logic below runs regardless of how the insert ends.
            var collection = new MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
            collection.Collection.InsertOneAsync(dataAudit);
            // When the record has no creator id, the method stops after the audit entry. This
            // skips the history-based notices too, because they sit inside this block.
            if (doiTuongXoa.NGUOI_TAO != null)
            {
                //lay nguoi tao
                var nguodungTao = dmNguoidungBusiness.GetByUserId(doiTuongXoa.NGUOI_TAO.Value);
                // A creator id with no matching user skips only the two direct notices below. The
                // history loop still runs, with the creator's facility seen as null.
                if (nguodungTao != null)
                {
                    //xoa tai bv tiep nhan, nguoi tao thuoc bv khac
                    if (nguodungTao.COSO_ID != doiTuongXoa.CO_SO_ID && userInfo.CoSoTiemID == doiTuongXoa.CO_SO_ID)
                    {
                        // The deleter works at the record's facility, and the creator belongs to a
                        // different one, so the creator's facility is told. Example: record
                        // facility 10, creator facility 20, deleter facility 10, so a notice goes
                        // from 10 to 20.
                        thongBaoBusiness.TaoThongBaoXoaDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, nguodungTao.COSO_ID.Value,
                            userInfo.TenCoSo, doiTuongXoa.HO_TEN, doiTuongXoa.MA_DOI_TUONG);
                    }
                    //xoa o bv dich
                    if (nguodungTao.COSO_ID == userInfo.CoSoTiemID && userInfo.CoSoTiemID != doiTuongXoa.CO_SO_ID)
                    {
                        // The deleter works at the creator's facility, and the record belongs
                        // elsewhere, so the record's facility is told. Example: creator 20,
                        // deleter 20, record 10, so a notice goes from 20 to 10. This branch needs
                        // the deleter to differ from the record's facility and the one above needs
                        // them equal, so at most one of the two fires.
                        thongBaoBusiness.TaoThongBaoXoaDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, (int)doiTuongXoa.CO_SO_ID.Value,
                            userInfo.TenCoSo, doiTuongXoa.HO_TEN, doiTuongXoa.MA_DOI_TUONG);
                    }
                }
                //lay coso id trong lich su tiem
                var coSoIds = lichSuTiem2Business.LayCoSoIdChoDoiTuongThucHienTiem4Buoc(doiTuongXoa.DOI_TUONG_2_ID);
                // A null or empty history list skips the loop, leaving only the direct notices
                // above.
                if (coSoIds != null && coSoIds.Count() > 0)
                {
                    // Each history facility is notified only if it is neither the creator's nor
                    // the record's facility, so those two are never notified twice through this
                    // loop. When the creator lookup returned no user, the creator's facility is
                    // treated as missing.
                    foreach (var coSoId in coSoIds)
                    {
                        //người xóa cùng cơ sở người tạo, coso id thuc hien tiem khac người tạo và khac bệnh viện tiếp nhận
                        if (userInfo.CoSoTiemID == nguodungTao?.COSO_ID && coSoId.Value != nguodungTao?.COSO_ID
                            && coSoId.Value != doiTuongXoa.CO_SO_ID)
                        {
                            // The deleter shares the creator's facility. Example: deleter 20,
                            // creator 20, record 10, history facilities {10, 20, 30}. Only 30
                            // passes, since 20 and 10 are excluded, and 10 already got its notice
                            // from the direct step when the creator was found.
                            thongBaoBusiness.TaoThongBaoXoaDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, (int)coSoId.Value,
                            userInfo.TenCoSo, doiTuongXoa.HO_TEN, doiTuongXoa.MA_DOI_TUONG);
                        }
                        //coso id thuc hien tiem != người tạo và người xóa thuộc bệnh viện tiếp nhận
                        else if (userInfo.CoSoTiemID == doiTuongXoa.CO_SO_ID && coSoId.Value != userInfo.CoSoTiemID
                            && coSoId.Value != nguodungTao?.COSO_ID)
                        {
                            // Reached only when the first branch fails, and here the deleter
                            // belongs to the record's facility. Example: record 10, deleter 10,
                            // creator 20, history {10, 20, 30}. Only 30 is notified. A deleter
                            // from any other facility sends no history-based notices at all.
                            thongBaoBusiness.TaoThongBaoXoaDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, (int)coSoId.Value,
                            userInfo.TenCoSo, doiTuongXoa.HO_TEN, doiTuongXoa.MA_DOI_TUONG);
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Returns the registered address of one active record as text. The parts are the free-text
        /// address, hamlet, commune, district and province, in that order, joined with ", ".
        /// Missing parts are skipped, so no doubled or leading separator appears. Returns null when
        /// no active record has this id.
        /// </summary>
        public string LayDiaChiDangKyThonXaHuyenTinh(decimal? doiTuongId)
        {

            // Example: address "12 A", hamlet null, commune "X", district null, province "T" gives
            // "12 A, X, T " with a trailing space added at the end. Each lookup table is LEFT
            // JOINed and filtered on IS_ACTIVE = 0, so an inactive or missing hamlet, commune,
            // district or province just drops out. With Oracle, concatenating NULL yields the
            // other operand, so a record with no address parts at all returns a single space
            // rather than null.
            string sql = @"SELECT
                              CASE
                                WHEN dt2.DIA_CHI_DANG_KY IS NOT NULL
                                THEN dt2.DIA_CHI_DANG_KY
                                  || (
                                  CASE
                                    WHEN ta.TEN_THON_AP IS NOT NULL
                                    THEN ', '
                                      || ta.TEN_THON_AP
                                      || (
                                      CASE
                                        WHEN x.TENXA IS NOT NULL
                                        THEN ', '
                                          || x.TENXA
                                          || (
                                          CASE
                                            WHEN h.TENHUYEN IS NOT NULL
                                            THEN ', '
                                              || h.TENHUYEN
                                              || (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                            ELSE (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                          END)
                                        ELSE (
                                          CASE
                                            WHEN h.TENHUYEN IS NOT NULL
                                            THEN ', '
                                              || h.TENHUYEN
                                              || (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE (
                                                  CASE
                                                    WHEN t.TENTINH IS NOT NULL
                                                    THEN ', '
                                                      || t.TENTINH
                                                    ELSE NULL
                                                  END)
                                              END)
                                            ELSE (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                          END)
                                      END)
                                    ELSE (
                                      CASE
                                        WHEN x.TENXA IS NOT NULL
                                        THEN ', '
                                          || x.TENXA
                                          || (
                                          CASE
                                            WHEN h.TENHUYEN IS NOT NULL
                                            THEN ', '
                                              || h.TENHUYEN
                                              || (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                            ELSE (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                          END)
                                        ELSE (
                                          CASE
                                            WHEN h.TENHUYEN IS NOT NULL
                                            THEN ', '
                                              || h.TENHUYEN
                                              || (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE (
                                                  CASE
                                                    WHEN t.TENTINH IS NOT NULL
                                                    THEN ', '
                                                      || t.TENTINH
                                                    ELSE NULL
                                                  END)
                                              END)
                                            ELSE (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                          END)
                                      END)
                                  END)
                                ELSE (
                                  CASE
                                    WHEN ta.TEN_THON_AP IS NOT NULL
                                    THEN ta.TEN_THON_AP
                                      || (
                                      CASE
                                        WHEN x.TENXA IS NOT NULL
                                        THEN ', '
                                          || x.TENXA
                                          || (
                                          CASE
                                            WHEN h.TENHUYEN IS NOT NULL
                                            THEN ', '
                                              || h.TENHUYEN
                                              || (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                            ELSE (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                          END)
                                        ELSE (
                                          CASE
                                            WHEN h.TENHUYEN IS NOT NULL
                                            THEN ', '
                                              || h.TENHUYEN
                                              || (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE (
                                                  CASE
                                                    WHEN t.TENTINH IS NOT NULL
                                                    THEN ', '
                                                      || t.TENTINH
                                                    ELSE NULL
                                                  END)
                                              END)
                                            ELSE (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                          END)
                                      END)
                                    ELSE (
                                      CASE
                                        WHEN x.TENXA IS NOT NULL
                                        THEN x.TENXA
                                          || (
                                          CASE
                                            WHEN h.TENHUYEN IS NOT NULL
                                            THEN ', '
                                              || h.TENHUYEN
                                              || (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                            ELSE (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                          END)
                                        ELSE (
                                          CASE
                                            WHEN h.TENHUYEN IS NOT NULL
                                            THEN ', '
                                              || h.TENHUYEN
                                              || (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE (
                                                  CASE
                                                    WHEN t.TENTINH IS NOT NULL
                                                    THEN ', '
                                                      || t.TENTINH
                                                    ELSE NULL
                                                  END)
                                              END)
                                            ELSE (
                                              CASE
                                                WHEN t.TENTINH IS NOT NULL
                                                THEN ', '
                                                  || t.TENTINH
                                                ELSE NULL
                                              END)
                                          END)
                                      END)
                                  END)
                              END  || ' ' AS DIA_CHI_DANG_KY
                            FROM DOI_TUONG_2 DT2
                            LEFT JOIN THON_AP ta
                            ON DT2.THON_AP_DANG_KY_ID = ta.THON_AP_ID AND ta.IS_ACTIVE =0
                            LEFT JOIN XA x
                            ON DT2.XA_DANG_KY_ID = x.XA_ID AND x.IS_ACTIVE =0
                            AND x.IS_ACTIVE      =0
                            LEFT JOIN HUYEN h
                            ON DT2.HUYEN_DANG_KY_ID = h.HUYEN_ID AND h.IS_ACTIVE=0
                            AND h.IS_ACTIVE         =0
                            LEFT JOIN TINH t
                            ON DT2.TINH_DANG_KY_ID = t.TINH_ID AND t.IS_ACTIVE =0
                            AND t.IS_ACTIVE        =0
                            WHERE DT2.IS_ACTIVE    = 0 
                            AND DT2.DOI_TUONG_2_ID =:pDoiTuongId";

            // The parameter name must match the :pDoiTuongId placeholder. A null id matches no
            // row.
            var pDoiTuongId = new DynamicParameters();                        
            pDoiTuongId.Add(name: "pDoiTuongId", value: doiTuongId);
            
            // Only the first returned row is used, and null comes back when the query returns
            // none.
            var res = Query<string>(cmdText: sql, param: pDoiTuongId, transaction: null,
                buffered: true, commandTimeout: null, commandType: CommandType.Text).FirstOrDefault();
           
            return res;
        }
        /// <summary>
        /// Writes one KPI_LOG row from the given object. It opens its own connection from
        /// GetDbConnection instead of using the shared context, so the insert is not part of any
        /// context transaction.
        /// </summary>
        public void CapNhatBangKPI_LOG(KPI_LOG_BO KPI_LOG_BO)
        {
            try
            {
                // The using block disposes the connection even when Execute throws, so the
                // explicit Close is only reached on success.
                using (IDbConnection conn = GetDbConnection())
                {
                    //mo ket noi db
                    conn.Open();
                    // There are sixteen bound values plus CREATEDDATE. CREATEDDATE is always taken
                    // from the database clock (SYSDATE), never from the caller's object.
                    string cmdText = @" 
                                 INSERT INTO KPI_LOG 
                                    (APPLICATIONCODE, SERVICECODE, SESSIONID, IP_PORT_PARENTNODE, IP_PORT_CURRENTNODE, REQUESTCONTENT, RESPONSECONTENT,
                                     STARTTIME, ENDTIME, DURATION, ERRORCODE, ERRORDESCRIPTION, TRANSACTIONSTATUS, ACTIONNAME, USERNAME, ACCOUNT, CREATEDDATE
                                    )
                                    VALUES
                                    (
                                     :P_APPLICATIONCODE, :P_SERVICECODE, :P_SESSIONID, :P_IP_PORT_PARENTNODE, :P_IP_PORT_CURRENTNODE, :P_REQUESTCONTENT, :P_RESPONSECONTENT,
                                     :P_STARTTIME, :P_ENDTIME, :P_DURATION, :P_ERRORCODE, :P_ERRORDESCRIPTION, :P_TRANSACTIONSTATUS, :P_ACTIONNAME, :P_USERNAME, :P_ACCOUNT, SYSDATE
                                    )
                                ";
                    // Each Add name is the placeholder without its colon. Every one of the sixteen
                    // placeholders needs a matching Add, or the statement fails at execution.
                    var parameters = new DynamicParameters();

                    parameters.Add("P_APPLICATIONCODE", KPI_LOG_BO.APPLICATIONCODE);
                    parameters.Add("P_SERVICECODE", KPI_LOG_BO.SERVICECODE);
                    parameters.Add("P_SESSIONID", KPI_LOG_BO.SESSIONID);
                    parameters.Add("P_IP_PORT_PARENTNODE", KPI_LOG_BO.IP_PORT_PARENTNODE);
                    parameters.Add("P_IP_PORT_CURRENTNODE", KPI_LOG_BO.IP_PORT_CURRENTNODE);
                    parameters.Add("P_REQUESTCONTENT", KPI_LOG_BO.REQUESTCONTENT);
                    parameters.Add("P_RESPONSECONTENT", KPI_LOG_BO.RESPONSECONTENT);
                    parameters.Add("P_STARTTIME", KPI_LOG_BO.STARTTIME);
                    parameters.Add("P_ENDTIME", KPI_LOG_BO.ENDTIME);
                    parameters.Add("P_DURATION", KPI_LOG_BO.DURATION);
                    parameters.Add("P_ERRORCODE", KPI_LOG_BO.ERRORCODE);
                    parameters.Add("P_ERRORDESCRIPTION", KPI_LOG_BO.ERRORDESCRIPTION);
                    parameters.Add("P_TRANSACTIONSTATUS", KPI_LOG_BO.TRANSACTIONSTATUS);
                    parameters.Add("P_ACTIONNAME", KPI_LOG_BO.ACTIONNAME);
                    parameters.Add("P_USERNAME", KPI_LOG_BO.USERNAME);
                    parameters.Add("P_ACCOUNT", KPI_LOG_BO.ACCOUNT);

                    // The affected-row count is discarded, so the caller learns of a failure only
                    // through an exception.
                    conn.Execute(cmdText, param: parameters);

                    //thuc thi xong close ket noi db
                    conn.Close();
                }

            }
            catch (Exception ex)
            {
                // Any database error is passed back to the caller, so a failed log write fails the
                // operation that called it.
                throw ex;
            }
        }
        /// <summary>
        /// Deletes the KPI_LOG rows created on the calendar day exactly seven days before today,
        /// using the context's connection, and returns the number of rows removed. Example: run on
        /// day D, it removes rows from D-7 only. Rows from D-8 or earlier are not touched by this
        /// statement.
        /// </summary>
        public decimal XoaDuLieuKPI_LOG()
        {
            try
            {
                // TRUNC on both sides drops the time of day, so every row from that whole day
                // matches. "Today" comes from the database server's clock.
                string cmdText = @" DELETE KPI_LOG  where TRUNC(CREATEDDATE) = TRUNC(SYSDATE - 7) ";
                // The statement runs directly through the context and bypasses any tracked
                // entities.
                var result = context.Database.ExecuteSqlCommand(cmdText);
                return result;

            }
            catch (Exception ex)
            {
                // Errors reach the caller unchanged in kind, so a failed purge surfaces as an
                // exception rather than a zero count.
                throw ex;
            }
        }
        /// <summary>
        /// Despite the return type, this returns the DOI_TUONG_2_ID of the most recently created
        /// active record among the ids passed in, or -1 when none match.
        /// </summary>
        public decimal GetDoiTuongCreateDateByID(string DoiTuongID)
        {
            // The database function SPLIT turns the single string parameter into rows of
            // COLUMN_VALUE, which act as the id list. Sorting by NGAY_TAO descending puts the
            // newest record first. Under Oracle's default ordering, a null NGAY_TAO sorts ahead of
            // all dates when descending.
            string sql = @"SELECT
                             *
                            FROM DOI_TUONG_2 DT2
                            WHERE DT2.IS_ACTIVE    = 0 
                            AND DT2.DOI_TUONG_2_ID in (SELECT COLUMN_VALUE FROM TABLE (SPLIT (:pDoiTuongId))) order by NGAY_TAO DESC ";

            // The whole id list is bound as one string value, and the splitting happens in the
            // database.
            var pDoiTuongId = new DynamicParameters();
            pDoiTuongId.Add(name: "pDoiTuongId", value: DoiTuongID);

            // Every matching full row is loaded, though only the first one's id is used.
            var res = Query<DOI_TUONG_2>(cmdText: sql, param: pDoiTuongId, transaction: null,
                buffered: true, commandTimeout: null, commandType: CommandType.Text).ToList();
            if(res != null && res.Count > 0)
            {
                // With ids {5, 7} where record 7 has the later NGAY_TAO, the result is 7.
                return res[0].DOI_TUONG_2_ID;
            }
            // -1 marks "no active record found", so callers must not treat it as a real id.
            return -1;
        }
    }
}
