/*
 * Handles COVID vaccination bookings (DANH_SACH_TRE_TIEM rows) and their nutrition counterparts
 * (DANH_SACH_TRE_DINH_DUONG), and runs the SMS invitation flow built on them. Simple lookups and
 * soft deletes go through the inherited All query, the Entity Framework context and the repository
 * behind CovidSave. Lists, counts and updates run as Oracle SQL, either through Dapper on a
 * connection from GetDbConnection or on a connection the caller passes in. The sending paths chain
 * together: a list query picks people still to invite, CovidKiemTraDoituongDangKyDichVu confirms a
 * usable registration, CovidGetNoiDungMoiTiem resolves the booking and fills a template, and after
 * a send the quota is reduced and the booking flagged as invited.
 */
using Business;
using Business.CommonBusiness;
using Business.CommonBusiness.DichVuTinNhan;
using Business.CommonBusiness.MongoDB;
using Business.CommonHelper;
using static Business.CommonHelper.Constant;
using Dapper;
using DAL.Repository;
using Model.TCMR;
using TIN_NHAN_MOI_TIEM = Model.TCMR.TIN_NHAN_MOI_TIEM;
using Nest;
using NiisCore.Validation;
using MongoDB.Driver;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;

namespace Business.Business
{
    /// <summary>
    /// Business logic for COVID bookings. Across this class, IS_ACTIVE 0 marks a live row and 1 a
    /// soft-deleted one.
    /// </summary>
    public class DanhSachCovidTiemBusiness : GenericBussiness<DANH_SACH_TRE_TIEM>
    {
        /// <summary>
        /// The context argument defaults to null and is handed both to the base class and to the
        /// booking repository. Reads through All and context, and writes through CovidSave,
        /// therefore start from the same argument.
        /// </summary>
        public DanhSachCovidTiemBusiness(Entities context = null)
            : base(context)
        {
            // Replaces the base repository with a booking-specific one built on the same context.
            // CovidSave calls Insert, Update and Save on this field, so every soft delete in this
            // class passes through it.
            this.repository = new DanhSachTreTiemRepository(context);
        }
        /// <summary>
        /// Returns the first active booking on this plan detail, or null when there is none.
        /// </summary>
        public DANH_SACH_TRE_TIEM CovidGetByKeHoachTiemChiTietID(decimal KeHoachTiemChiTietID)
        {
            // The query is deferred and runs only at FirstOrDefault. If several active bookings
            // share one plan detail, which one comes back depends on the database's row order,
            // because no ordering is applied.
            var query = All.Where(o => o.IS_ACTIVE == CommonConstant.STATUS_ACTIVE && o.KE_HOACH_TIEM_CHI_TIET_ID == KeHoachTiemChiTietID);

            if (query != null)
            {
                // The null check always passes, because Where returns a query object and never
                // null. An empty match is reported through FirstOrDefault returning null.
                return query.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Finds one person's active booking on one plan detail, or returns null. If duplicate
        /// active rows exist for that pair, only the first one the database returns is used, and
        /// the others are ignored.
        /// </summary>
        public DANH_SACH_TRE_TIEM CovidGetByKeHoachTiemChiTietAndDoiTuong(decimal KeHoachTiemChiTietID, decimal DoiTuongID)
        {
            // All three conditions must hold. A booking that was soft-deleted (IS_ACTIVE 1) is
            // invisible here even if it matches the detail and person.
            var query = All.Where(o => o.IS_ACTIVE == CommonConstant.STATUS_ACTIVE
                                        && o.KE_HOACH_TIEM_CHI_TIET_ID == KeHoachTiemChiTietID
                                        && o.DOI_TUONG_ID == DoiTuongID);

            if (query != null)
            {
                return query.FirstOrDefault();
            }
            return null;
        }
        /// <summary>
        /// The multi-detail form returns every active booking the person holds across the listed
        /// plan details, not just the first, so a person booked on two listed details gives two
        /// rows.
        /// </summary>
        public List<DANH_SACH_TRE_TIEM> CovidGetByKeHoachTiemChiTietAndDoiTuongNew(List<decimal> ListKeHoachTiemChiTietID, decimal DoiTuongID)
        {
            // Contains on the in-memory list becomes an SQL IN condition. No detail id can match
            // an empty list, so an empty list yields an empty result, not null.
            var query = All.Where(o => o.IS_ACTIVE == CommonConstant.STATUS_ACTIVE
                                        && ListKeHoachTiemChiTietID.Contains(o.KE_HOACH_TIEM_CHI_TIET_ID)
                                        && o.DOI_TUONG_ID == DoiTuongID);

            if (query != null)
            {
                return query.ToList();
            }
            return null;
        }
        /// <summary>
        /// An id of 0 means a new row and goes to Insert; any other id goes to Update. The id is
        /// read after Save, so a new row returns the key the database assigned.
        /// </summary>
        public decimal CovidSave(DANH_SACH_TRE_TIEM dstt)
        {
            try
            {
                // Zero is the unsaved-key value: a booking built in code without an id is
                // inserted. Soft-delete callers pass rows loaded from the database, which carry a
                // real id and so take the Update branch.
                if (dstt.DANH_SACH_TRE_TIEM_ID == 0)
                {
                    this.repository.Insert(dstt);
                }
                else
                {
                    this.repository.Update(dstt);
                }

                repository.Save();
                return dstt.DANH_SACH_TRE_TIEM_ID;
            }
            catch (Exception ex)
            {
                // The new exception keeps only the message text. The original exception type,
                // stack trace and inner exception are not passed on, so callers see a plain
                // Exception with the same message.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Both the booking and its plan detail must be active (0) for a row to be returned.
        /// </summary>
        public List<DANH_SACH_TRE_TIEM> CovidGetDanhSachTreTiemTrongKeHoachTiem(decimal KE_HOACH_TIEM_ID)
        {
            // The inner join drops any booking whose plan-detail row cannot be found. Only the
            // booking side is projected, so the plan-detail columns are used for filtering and
            // then discarded.
            var query = context.DANH_SACH_TRE_TIEM.Join(context.KE_HOACH_TIEM_CHI_TIET,
                                dst => dst.KE_HOACH_TIEM_CHI_TIET_ID,
                                khtct => khtct.KE_HOACH_TIEM_CHI_TIET_ID,
                                (dst, khtct) => new { dst, khtct }
                                ).Where(
                                   x => (((x.khtct.KE_HOACH_TIEM_ID      == KE_HOACH_TIEM_ID)
                                                && (x.khtct.IS_ACTIVE                          == (short)0))
                                                && (x.dst.IS_ACTIVE                            == (decimal)0))).Select(
                                        x => x.dst
                                        );

            if (query != null)
            {
                return query.ToList();
            }
            return null;
        }

    /// <summary>
    /// NGAY_DU_DINH_TIEM must be text in DD/MM/YYYY form. TRUNC drops the time, so any time on that
    /// day matches. Every table in the chain must be active.
    /// </summary>
    public List<decimal> CovidGetListKeHoachTiemChiTietID(string NGAY_DU_DINH_TIEM, decimal DOI_TUONG_ID, int CO_SO_ID)
        {
            // Finds the plan-detail ids on which this person holds a booking at the given facility
            // on the given day. The same joins and filters are reused by
            // CovidGetDsTreTiemKeHoachPhatSinh, which returns whole rows instead of ids.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT khtct.KE_HOACH_TIEM_CHI_TIET_ID ");
            strSql.Append("FROM KE_HOACH_TIEM kht ");
            strSql.Append("JOIN KE_HOACH_TIEM_CHI_TIET khtct ");
            strSql.Append("ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID ");
            strSql.Append("JOIN DANH_SACH_TRE_TIEM dstt ");
            strSql.Append("ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID ");
            strSql.Append("WHERE kht.CO_SO_ID                 = :pCO_SO_ID ");
            // The day is compared as a date on both sides: TRUNC strips the time from the stored
            // value and to_date turns the text into midnight of that day. Text such as 05/03
            // followed by a four-digit year matches any time on that day.
            strSql.Append("AND TRUNC(khtct.NGAY_DU_DINH_TIEM) = to_date(:pNGAY_DU_DINH_TIEM, 'DD/MM/YYYY') ");
            strSql.Append("AND dstt.DOI_TUONG_ID              = :pDOI_TUONG_ID ");
            strSql.Append("AND kht.IS_ACTIVE                  = 0 ");
            strSql.Append("AND khtct.IS_ACTIVE                = 0 ");
            strSql.Append("AND dstt.IS_ACTIVE                 = 0 ");

            // OracleParameter is used here because the query runs through
            // context.Database.SqlQuery rather than Dapper. The names are given without the colon
            // that marks them in the SQL text.
            List<OracleParameter> objParams = new List<OracleParameter>();
            objParams.Add(new OracleParameter("pCO_SO_ID", CO_SO_ID));
            objParams.Add(new OracleParameter("pNGAY_DU_DINH_TIEM", NGAY_DU_DINH_TIEM));
            objParams.Add(new OracleParameter("pDOI_TUONG_ID", DOI_TUONG_ID));

            // SqlQuery maps the single selected column onto decimal. A person booked on several
            // details that day yields several ids, and more than one active booking on the same
            // detail yields the same id more than once.
            return context.Database.SqlQuery<decimal>(strSql.ToString(), objParams.ToArray()).ToList();
        }

        /// <summary>
        /// Same filter as CovidGetByKeHoachTiemChiTietAndDoiTuong, but read directly from the
        /// context's booking set instead of All. The status constant is cast to decimal to match
        /// the column's type in the comparison.
        /// </summary>
        public DANH_SACH_TRE_TIEM CovidGetThongTinTreByParams(decimal KE_HOACH_TIEM_CT_ID, decimal DOI_TUONG_ID)
        {
            var query = context.DANH_SACH_TRE_TIEM.Where(
                             dst => dst.KE_HOACH_TIEM_CHI_TIET_ID == KE_HOACH_TIEM_CT_ID
                                 && dst.DOI_TUONG_ID == DOI_TUONG_ID
                                 && dst.IS_ACTIVE == (decimal)CommonConstant.STATUS_ACTIVE);

            if (query != null)
            {
                return query.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Soft-deletes by setting IS_ACTIVE to 1, then removes the booking's messages. Each
        /// booking is saved on its own, so an exception midway leaves the earlier ones deleted. The
        /// error is logged and returned as a message, not thrown.
        /// </summary>
        public string CovidDeleteDanhSachTreTiemByKeHoachTiemID(long objectId, UserInfoBO user = null)
        {
            // 1 is the soft-deleted value described on the class; it is written into each booking
            // before CovidSave.
            int isActive = 1;
            string msg = string.Empty;
            // One message business object is created and reused for every booking in the loop
            // below.
            TinNhanMoiTiemOrcBusiness tinNhanMoiTiemBO = new TinNhanMoiTiemOrcBusiness();
            try
            {
                // Only bookings still active are touched. The plan-detail rows themselves may be
                // in any state.
                List<DANH_SACH_TRE_TIEM> lstTreTiem = CovidGetDanhSachTreTiemTrongKeHoachTiemAllIsActive(objectId);
                // A null result and an empty list both take the else branch, so the caller gets
                // the "nothing found" text rather than an error.
                if (lstTreTiem != null && lstTreTiem.Count > 0)
                {
                    foreach (var treTiem in lstTreTiem)
                    {
                        // Null entries are skipped silently and do not change the final message.
                        if (treTiem != null)
                        {
                            treTiem.IS_ACTIVE = (decimal)isActive;
                            // Loaded rows have a nonzero id, so CovidSave updates rather than
                            // inserts. CovidSave saves at once, so each booking costs one round
                            // trip.
                            this.CovidSave(treTiem);

                            // Messages are removed after the booking is saved, so a failure here
                            // leaves that booking already soft-deleted.
                            tinNhanMoiTiemBO.DeleteByDanhSachTreTiemId(treTiem.DANH_SACH_TRE_TIEM_ID);
                        }
                    }
                    // The success text is set only after every booking has been processed. If the
                    // loop throws, the catch replaces the message with the error text instead.
                    msg = "Xóa Trẻ tiêm thành công";
                }
                else
                {
                    msg = "Không có trẻ tiêm nào trong hệ thống";
                }
            }
            catch (Exception ex)
            {
                // Message and stack trace are written to the log. The exception is not rethrown,
                // so the returned string is the only sign of failure.
                log.Error(ex.Message + "\n" + ex.StackTrace);
                msg = "Có lỗi khi xóa trẻ tiêm";
            }
            return msg;
        }
        /// <summary>
        /// Unlike the method above, plan-detail rows of any state are included. Only the booking
        /// must be active.
        /// </summary>
        public List<DANH_SACH_TRE_TIEM> CovidGetDanhSachTreTiemTrongKeHoachTiemAllIsActive(decimal KE_HOACH_TIEM_ID)
        {
            // This is the lookup used by CovidDeleteDanhSachTreTiemByKeHoachTiemID. The join is
            // still inner, so a booking whose plan-detail row no longer exists is not returned and
            // therefore never soft-deleted by that method.
            var query = context.DANH_SACH_TRE_TIEM.Join(context.KE_HOACH_TIEM_CHI_TIET,
                                dst => dst.KE_HOACH_TIEM_CHI_TIET_ID,
                                khtct => khtct.KE_HOACH_TIEM_CHI_TIET_ID,
                                (dst, khtct) => new { dst, khtct }).Where(
                                    x => x.khtct.KE_HOACH_TIEM_ID == KE_HOACH_TIEM_ID &&
                                                        x.dst.IS_ACTIVE == (decimal)0)
                                                    .Select(x => x.dst);
                                                

            // As in the other lookups, this null check always passes; an empty match gives an
            // empty list.
            if (query != null)
            {
                return query.ToList();
            }
            return null;
        }
        /// <summary>
        /// Returns an empty list, never null, when nothing matches.
        /// </summary>
        public List<DANH_SACH_TRE_TIEM> CovidGetListByKeHoachTiemChiTietID(decimal KeHoachTiemChiTietID)
        {
            // Returns all active bookings on the detail, in database order. This is the same set
            // that CovidGetSoDoiTuongCungVacxin counts in SQL without loading the rows.
            var query = All.Where(o => o.IS_ACTIVE == CommonConstant.STATUS_ACTIVE
                                        && o.KE_HOACH_TIEM_CHI_TIET_ID == KeHoachTiemChiTietID);
            return query.ToList();
        }
    /// <summary>
    /// Soft-deletes only the first active match. If there is no match nothing happens.
    /// </summary>
    public void CovidDeleteByKeHoachTiemChiTietAndDoiTuong(decimal KeHoachTiemChiTietID, decimal DoiTuongID)
        {
            // 1 is the soft-deleted marker written into the matching row.
            int isActive = 1;
            var query = All.Where(o => o.IS_ACTIVE == CommonConstant.STATUS_ACTIVE
                                        && o.KE_HOACH_TIEM_CHI_TIET_ID == KeHoachTiemChiTietID
                                        && o.DOI_TUONG_ID == DoiTuongID).FirstOrDefault();
            // With no active match, query is null and the method returns without touching the
            // database.
            if (query != null)
            {
                query.IS_ACTIVE = (decimal)isActive;
                // Only IS_ACTIVE changes. Unlike the New variant below, NGAY_SUA and NGUOI_SUA are
                // not stamped, so the row keeps its previous modifier.
                this.CovidSave(query);
            }
        }

        /// <summary>
        /// Soft-deletes the given booking and stamps who changed it and when. A null booking is
        /// ignored.
        /// </summary>
        public void CovidDeleteByKeHoachTiemChiTietAndDoiTuongNew(DANH_SACH_TRE_TIEM dsTreTiemOld, decimal userId)
        {
            // 1 is the soft-deleted marker, as elsewhere in the class.
            int isActive = 1;
            if (dsTreTiemOld != null)
            {
                dsTreTiemOld.IS_ACTIVE = (decimal)isActive;
                // DateTime.Now is the application server's clock, whereas the raw SQL updates in
                // this class stamp NGAY_SUA with the database's SYSDATE. The two can differ if the
                // clocks are not aligned.
                dsTreTiemOld.NGAY_SUA = DateTime.Now;
                dsTreTiemOld.NGUOI_SUA = userId;
                // The row passed in must carry its real id, or CovidSave would insert a new
                // soft-deleted copy instead of updating it.
                this.CovidSave(dsTreTiemOld);
            }
        }
        /// <summary>
        /// Lists people booked in one plan who have not yet been invited and who hold an active,
        /// unlocked, unexpired registration with quota left on an active service. Optional vaccine
        /// and hamlet arguments narrow the list, and the result is sorted by name.
        /// </summary>
        public List<DoiTuongMoiTiemBO> CovidGetDsDoiTuongMoiTiem(decimal KeHoachTiemID, List<int> dsVacxinIds = null, int[] dsThonApIds = null)
        {

            // DISTINCT is needed because the joins to vaccine rows and service registrations can
            // repeat the same booking. THON_AP_ID is -2 for a person registered at a different
            // facility from the plan's, and -1 for a person with no registered hamlet. The hamlet
            // filter below relies on these two codes.
            var strSql = @"SELECT distinct dstt.DANH_SACH_TRE_TIEM_ID ,
                                    dstt.DOI_TUONG_ID,
                                    dt.MA_DOI_TUONG,
                                    dt.HO_TEN ,
                                    (CASE WHEN dt.CO_SO_ID != kht.CO_SO_ID THEN -2
                                    ELSE NVL(dt.THON_AP_DANG_KY_ID, -1) END) THON_AP_ID,
                                    dvdk.DIEN_THOAI_NHAN_TIN ,
                                    NVL(dvdk.SO_TIN_NHAN_CON_LAI, 0) SO_TIN_NHAN_CON_LAI,
                                    (
                                    CASE
                                    WHEN dstt.THOI_GIAN_TIEM = 1
                                    THEN '08:00'
                                    WHEN dstt.THOI_GIAN_TIEM = 2
                                    THEN '13:30'
                                    END ) GIO_TIEM,
                                    dstt.LOAI_GIO_HEN_TIEM,
                                    dstt.NGAY_GIO_HEN_TIEM,
                                    dstt.THOI_GIAN_TIEM,
                                    to_char(kct.NGAY_DU_DINH_TIEM,'dd/mm/yyyy') as NGAY_TIEM,
                                    NVL((SELECT LISTAGG (TO_CHAR (vacxin_id), ',')
                                                WITHIN GROUP (ORDER BY vacxin_id)
                                        FROM vacxin_2
                                        WHERE vacxin_id IN
                                                (SELECT vacxin_id
                                                    FROM danh_sach_vacxin_tiem
                                                WHERE ke_hoach_tiem_chi_tiet_id =
                                                            kct.ke_hoach_tiem_chi_tiet_id)), -1)
                                        AS DS_VACXIN_ID,
                                     NVL(
                                      (SELECT LISTAGG (TO_CHAR (v2.TEN_VACXIN) || ' ' || dsvt.THU_TU_MUI_TIEM, ',') WITHIN GROUP (
                                      ORDER BY v2.vacxin_id)
                                      FROM vacxin_2 v2
                                      LEFT JOIN DANH_SACH_VACXIN_TIEM dsvt ON dsvt.VACXIN_ID = V2.VACXIN_ID
                                      WHERE kct.KE_HOACH_TIEM_CHI_TIET_ID = dsvt.KE_HOACH_TIEM_CHI_TIET_ID and dsvt.IS_ACTIVE = 0
                                      ), ' ') AS DS_VACXIN
                                FROM DANH_SACH_TRE_TIEM dstt
                                    JOIN KE_HOACH_TIEM_CHI_TIET kct
                                        ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = kct.KE_HOACH_TIEM_CHI_TIET_ID
                                            AND kct.IS_ACTIVE                 = 0
                                    LEFT JOIN DANH_SACH_VACXIN_TIEM vx on vx.KE_HOACH_TIEM_CHI_TIET_ID = kct.KE_HOACH_TIEM_CHI_TIET_ID AND (vx.vacxin_id IN :dsVacxinIds OR vx.vacxin_id IS NULL)
                                    JOIN KE_HOACH_TIEM kht
                                        ON kct.KE_HOACH_TIEM_ID = kht.KE_HOACH_TIEM_ID
                                            AND kht.IS_ACTIVE       = 0
                                    JOIN DOI_TUONG_2 dt
                                        ON dstt.DOI_TUONG_ID = dt.DOI_TUONG_2_ID
                                    JOIN DICH_VU_DANG_KY dvdk
                                        ON dstt.DOI_TUONG_ID         = dvdk.DOI_TUONG_ID
                                            AND dvdk.IS_ACTIVE           = 0 AND dvdk.KHOA = 0
                                            AND dvdk.SO_TIN_NHAN_CON_LAI > 0
                                            AND (dvdk.NGAY_HET_HAN      IS NULL
                                                OR TRUNC(dvdk.NGAY_HET_HAN) >= SYSDATE)
                                    JOIN DICH_VU dv
                                        ON dvdk.DICH_VU_ID       = dv.DICH_VU_ID
                                        AND dv.IS_ACTIVE         = 0
                                WHERE dstt.IS_ACTIVE     = 0
                                    AND (dstt.DA_MOI_TIEM   IS NULL
                                        OR dstt.DA_MOI_TIEM      = 0)
                                    AND kct.KE_HOACH_TIEM_ID = :KE_HOACH_TIEM_ID ";

            // The list of vaccine ids is expanded by Dapper into an IN list. Rows whose vaccine id
            // is null still pass that LEFT JOIN condition.
            var args = new DynamicParameters();
            // KE_HOACH_TIEM_ID is the only required bind. In the SELECT, DS_VACXIN_ID falls back
            // to -1 and DS_VACXIN to a single space when the detail lists no vaccines, and
            // GIO_TIEM is null for any THOI_GIAN_TIEM other than 1 or 2.
            args.Add("KE_HOACH_TIEM_ID", KeHoachTiemID);
            args.Add("dsVacxinIds", dsVacxinIds);
            /*
            * Lọc thôn/ấp
            */

            var str = "";

            // The hamlet filter applies only when at least one id is given; a null or empty array
            // returns everyone. -1 in the array means "people with no registered hamlet".
            if (dsThonApIds != null && dsThonApIds.Length > 0)
            {

                // Example: [-1, 5, 7] takes this branch with thonApIds1 bound to [5, 7]; [-1]
                // alone takes the inner else branch; [5, 7] skips to the outer else branch and
                // binds the whole array.
                if (dsThonApIds.Contains(-1))
                {
                    // Strips the -1 marker so only real hamlet ids are bound to the IN list; -1 is
                    // never a stored hamlet id in this filter.
                    var firstWhere = dsThonApIds.Where(t => t != -1).ToArray();
                    if (firstWhere.Length > 0)
                    {
                        // -1 mixed with real hamlet ids keeps people with no hamlet or one of
                        // those hamlets. People from another facility are always kept, matching
                        // their THON_AP_ID of -2.
                        str = " And ((dt.thon_ap_dang_ky_id is null) OR (dt.thon_ap_dang_ky_id IN :thonApIds1) OR (dt.CO_SO_ID != kht.CO_SO_ID)) ";
                        // Bound only in this branch and the last one. The -1-only branch adds no
                        // parameter because its SQL has no placeholder.
                        args.Add("thonApIds1", firstWhere);
                    }
                    else
                    {
                        // Only -1 was given, so only people with no hamlet, plus people from other
                        // facilities, are kept.
                        str =
                            "AND (dt.thon_ap_dang_ky_id is null OR dt.CO_SO_ID != kht.CO_SO_ID)";
                    }
                }
                else
                {
                    // No -1 in the array, so people with no hamlet are dropped, but people from
                    // another facility still pass.
                    str = " AND (dt.thon_ap_dang_ky_id IN :thonApIds1 OR dt.CO_SO_ID != kht.CO_SO_ID)";
                    // No -1 is present, so the whole array is bound as given and expanded into the
                    // IN list.
                    args.Add("thonApIds1", dsThonApIds);
                }

            }


            // str is empty when no hamlet ids were given, so the SQL text is left unchanged and
            // every hamlet is kept.
            strSql += str;

            // The ORDER BY must come after the optional filter, because the filter is appended as
            // a further WHERE condition.
            strSql += " ORDER BY dt.HO_TEN";

            // Columns map by name onto DoiTuongMoiTiemBO. Because DISTINCT covers the phone number
            // too, a person with two messaging numbers appears once per number.
            return this.Query<DoiTuongMoiTiemBO>(strSql, args).ToList();

        }

        /// <summary>
        /// Returns how many usable registrations this person has for this number: active, unlocked,
        /// not expired, with quota left. Callers treat 0 as "do not send".
        /// </summary>
        public int CovidKiemTraDoituongDangKyDichVu(decimal doiTuongId, string soDienThoai)
        {

            // Opens its own connection for one scalar query. The overload that takes a
            // DbConnection runs the identical SQL on a connection the caller already holds.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // STATUS_ACTIVE and KHOA_MO are placed into the SQL text as literals; only the
                // person id and phone number are bound. The phone comparison is exact, so a number
                // with extra spaces or a different format does not match.
                string sql =
                    $@"SELECT count(*) FROM DICH_VU_DANG_KY  
                        WHERE DOI_TUONG_ID = :DoiTuongId 
                        AND (NGAY_HET_HAN      IS NULL  OR TRUNC(NGAY_HET_HAN) >= SYSDATE)
                        AND IS_ACTIVE = {CommonConstant.STATUS_ACTIVE}  AND SO_TIN_NHAN_CON_LAI > 0 AND KHOA = {CommonConstant.KHOA_MO} AND DIEN_THOAI_NHAN_TIN = :SoDienThoai";
                var args = new DynamicParameters();
                args.Add("DoiTuongId", doiTuongId);
                args.Add("SoDienThoai", soDienThoai);

                // count(*) always returns exactly one row, so the result is the count itself, 0
                // when nothing matches. A null phone never equals a column value in SQL, so it
                // also gives 0.
                int countResult = connection.QueryFirstOrDefault<int>(sql, args);
                connection.Close();
                return countResult;
            }
        }

        /// <summary>
        /// Only active bookings are updated, and the invitation time is set to the database clock.
        /// </summary>
        public void CovidSetTrangThaiDaMoiTiem(decimal DanhSachTreTiemID, Int16 TrangThai)
        {
            // Uses a fresh connection, so this update is not part of any transaction the caller
            // holds on the context.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Câu query
                StringBuilder strWhere = new StringBuilder();
                strWhere.Append("UPDATE DANH_SACH_TRE_TIEM ");
                strWhere.Append("SET DA_MOI_TIEM              = :TrangThai, ");
                strWhere.Append("  THOI_GIAN_MOI_TIEM         = SYSDATE ");
                // An unknown or soft-deleted id updates zero rows and no error is raised; the
                // affected-row count returned by Execute is discarded.
                strWhere.Append("WHERE IS_ACTIVE = 0 " + " AND " + " DANH_SACH_TRE_TIEM_ID = :danhSachTreTiemId");
                var args = new DynamicParameters();
                args.Add("TrangThai", TrangThai);
                args.Add("danhSachTreTiemId", DanhSachTreTiemID);
                // The change is written immediately on this connection; nothing is staged in the
                // Entity Framework context.
                connection.Execute(strWhere.ToString(), args);
                connection.Close();
            }
        }
        /// <summary>
        /// Same update as CovidSetTrangThaiDaMoiTiem, but on nutrition bookings.
        /// </summary>
        public void CovidSetTrangThaiDaMoiUong(decimal DanhSachTreTiemID, Int16 TrangThai)
        {
            // Same connection handling as the vaccination version above.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Câu query
                StringBuilder strWhere = new StringBuilder();
                // Targets the nutrition table, keyed by DANH_SACH_TRE_DINH_DUONG_ID, although the
                // parameter keeps the booking name.
                strWhere.Append("UPDATE DANH_SACH_TRE_DINH_DUONG ");
                strWhere.Append("SET DA_MOI_TIEM              = :TrangThai, ");
                strWhere.Append("  THOI_GIAN_MOI_TIEM         = SYSDATE ");
                // As in the vaccination version, an inactive or unknown id updates nothing and no
                // error is raised.
                strWhere.Append("WHERE IS_ACTIVE = 0 " + " AND " + " DANH_SACH_TRE_DINH_DUONG_ID = :danhSachTreTiemId");
                var args = new DynamicParameters();
                args.Add("TrangThai", TrangThai);
                args.Add("danhSachTreTiemId", DanhSachTreTiemID);
                connection.Execute(strWhere.ToString(), args);
                connection.Close();
            }
        }
        /// <summary>
        /// Builds the invitation text. The facility's own template is used first, with template -1
        /// as the fallback when it has none or it is empty.
        /// </summary>
        private async Task<string> CovidGetNoiDungMoiTiem(ThongTinDoiTuongMoiTiem doiTuong)
        {
            int mauTinNhanDefault = -1;
            // The contact number is shown in parentheses, e.g. "(0123)". With no number the
            // placeholder becomes an empty string.
            var soDienThoai = doiTuong.DienThoaiLienHe != null ? "(" + doiTuong.DienThoaiLienHe + ")" : "";
            // A new template business object is created on each call, so building texts for a list
            // performs one template lookup per row.
            MauTinNhanBusiness mauTinNhanBusiness = new MauTinNhanBusiness();
            // DaiLyID must already be set on doiTuong. CovidGetNoiDungMoiTiem(decimal) sets it
            // from the facility's agent before calling here; the list methods use the value read
            // by their SQL.
            var noiDung = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(doiTuong.DaiLyID, (short)NoiDungSms.LOAI_TIN_NHAN_MOI_TIEM);
            // An empty string is treated the same as no template, so a facility template saved
            // blank also falls back.
            if (string.IsNullOrEmpty(noiDung))
            {
                // If the fallback lookup also returns null, the Replace chain below throws a
                // NullReferenceException instead of returning text.
                noiDung = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(mauTinNhanDefault, (short)NoiDungSms.LOAI_TIN_NHAN_MOI_TIEM);
            }

            // string.Replace with a null new value removes the placeholder, so missing fields
            // vanish from the text instead of failing. Placeholders absent from the template are
            // left untouched.
            return noiDung.Replace("{HO_TEN}", doiTuong.HoTen).Replace("{DIA_DIEM}", doiTuong.DiaDiemTiem)
                .Replace("{KHANG_NGUYEN}", doiTuong.TenKhangNguyen).Replace("{GIO}", doiTuong.GioHenTiem)
                .Replace("{NGAY}", doiTuong.NgayHenTiem).Replace("{TEN_CO_SO}", doiTuong.TenCoSo)
                .Replace("{SO_DIEN_THOAI}", soDienThoai).ToString();
        }

        /// <summary>
        /// Nutrition counterpart of the invitation builder. It follows the same steps and fills the
        /// same placeholders, but it asks for the LOAI_TIN_NHAN_MOI_UONG template type.
        /// </summary>
        private async Task<string> CovidGetNoiDungMoiUong(ThongTinDoiTuongMoiTiem doiTuong)
        {
            int mauTinNhanDefault = -1;
            // The contact number is wrapped in parentheses exactly as in the invitation builder.
            var soDienThoai = doiTuong.DienThoaiLienHe != null ? "(" + doiTuong.DienThoaiLienHe + ")" : "";
            MauTinNhanBusiness mauTinNhanBusiness = new MauTinNhanBusiness();
            // The agent's own template of the nutrition type is tried first; the -1 template is
            // the fallback when it is null or empty.
            var noiDung = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(doiTuong.DaiLyID, (short)NoiDungSms.LOAI_TIN_NHAN_MOI_UONG);
            if (string.IsNullOrEmpty(noiDung))
            {
                noiDung = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(mauTinNhanDefault, (short)NoiDungSms.LOAI_TIN_NHAN_MOI_UONG);
            }

            // {KHANG_NGUYEN} is filled from TenKhangNguyen, which CovidGetNoiDungMoiUong_VTM_A
            // sets to one of two fixed phrases depending on the person's age.
            return noiDung.Replace("{HO_TEN}", doiTuong.HoTen).Replace("{DIA_DIEM}", doiTuong.DiaDiemTiem)
                .Replace("{KHANG_NGUYEN}", doiTuong.TenKhangNguyen).Replace("{GIO}", doiTuong.GioHenTiem)
                .Replace("{NGAY}", doiTuong.NgayHenTiem).Replace("{TEN_CO_SO}", doiTuong.TenCoSo)
                .Replace("{SO_DIEN_THOAI}", soDienThoai).ToString();
        }
        /// <summary>
        /// Flags each listed booking as invited inside a context transaction and records a message
        /// row for it through TinNhanMoiTiemOrcBusiness.InsertOne. The message text and date come
        /// from CovidGetNoiDungMoiTiem, looked up by booking id.
        /// </summary>
        public async Task CovidGuiTinNhanMoiTiem(List<ThongTinDoiTuongMoiTiem> DanhSachDoiTuongMoiTiem, UserInfoBO user)
        {
            XaBusiness xaBusiness = new XaBusiness(context);
            // Shared by all iterations; each InsertOne call goes through this object rather than
            // through the transaction's context.
            TinNhanMoiTiemOrcBusiness tinNhanMoiTiemBo = new TinNhanMoiTiemOrcBusiness();
            // One parameter list is reused; it is cleared before each person so only the current
            // booking id is bound.
            List<OracleParameter> args = new List<OracleParameter>();
            // This update has no IS_ACTIVE condition, so the booking id alone selects the row.
            // DA_MOI_TIEM is set to 1 and the invitation time is taken from the database clock.
            string sqlCapNhatDsTreTiem = $@"UPDATE DANH_SACH_TRE_TIEM 
                                        SET DA_MOI_TIEM = 1, THOI_GIAN_MOI_TIEM = SYSDATE
                                        WHERE DANH_SACH_TRE_TIEM_ID = :DANH_SACH_TRE_TIEM_ID ";
            // The transaction opened on context.Database covers the ExecuteSqlCommandAsync updates
            // issued through the same context.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Each person is checked for a usable registration before their booking is
                    // flagged as invited. The flag updates run inside the transaction and are
                    // undone together if any step throws.
                    foreach (var item in DanhSachDoiTuongMoiTiem)
                    {
                        // The registration check opens its own connection through GetDbConnection,
                        // separate from the transaction's connection.
                        var KiemTraDoituongDangKyDichVu = this.CovidKiemTraDoituongDangKyDichVu(item.DoiTuongID, item.SoDienThoai);
                        // A count of 0 means no usable registration for this number, so the person
                        // is skipped and nothing is written for them.
                        if (KiemTraDoituongDangKyDichVu != 0)
                        {
                            args.Clear();
                            args.Add(new OracleParameter("DANH_SACH_TRE_TIEM_ID", item.DanhSachTreTiemID));
                            // Cập nhật Danh sách tre tiêm
                            int TraVe = await context.Database.ExecuteSqlCommandAsync(sqlCapNhatDsTreTiem, args.ToArray());

                            //Ghi tin nhắn vào Database
                            if (TraVe > 0)
                            {
                                // Builds the text from the booking's current data.
                                // NgayDuDinhTiem.Value below assumes the booking resolved to a
                                // date.
                                var doiTuong = await this.CovidGetNoiDungMoiTiem(item.DanhSachTreTiemID);
                                // The message starts with TRANG_THAI 0 and IS_ACTIVE 0. Its send
                                // time and later status are set elsewhere, not in this method.
                                TinNhanMoiTiemBO tinNhanMoiTiemHttpBO = new TinNhanMoiTiemBO();
                                tinNhanMoiTiemHttpBO.DOI_TUONG_ID = item.DoiTuongID;
                                // user must not be null; the cast and property reads here would
                                // throw, and the catch below would turn that into the generic
                                // error.
                                tinNhanMoiTiemHttpBO.CO_SO_TAO = (decimal)user.CoSoTiemID;
                                tinNhanMoiTiemHttpBO.NGUOI_TAO = user.UserID;
                                tinNhanMoiTiemHttpBO.IS_ACTIVE = 0;
                                tinNhanMoiTiemHttpBO.NGAY_TAO = DateTime.Now;
                                // A null number cannot reach this line: the registration check
                                // compares with a null parameter, matches nothing and returns 0,
                                // so the person was skipped earlier.
                                tinNhanMoiTiemHttpBO.SO_DIEN_THOAI = item.SoDienThoai.Trim();
                                tinNhanMoiTiemHttpBO.TRANG_THAI = 0;
                                tinNhanMoiTiemHttpBO.NGAY_DU_DINH_TIEM = doiTuong.NgayDuDinhTiem.Value;
                                tinNhanMoiTiemHttpBO.DANH_SACH_TRE_TIEM_ID = doiTuong.DanhSachTreTiemID;
                                tinNhanMoiTiemHttpBO.NOI_DUNG = doiTuong.NoiDung;
                                // NOI_DUNG_EN holds the unaccented copy of NOI_DUNG, produced by
                                // CommonConvert.ConvertToUnSign.
                                tinNhanMoiTiemHttpBO.NOI_DUNG_EN = CommonConvert.ConvertToUnSign(tinNhanMoiTiemHttpBO.NOI_DUNG);
                                // The message record is written through a separate business
                                // object, not through the transaction's context.
                                tinNhanMoiTiemBo.InsertOne(tinNhanMoiTiemHttpBO);
                            }
                        }
                    }
                    // Commit happens only after every person has been processed. Any exception
                    // rolls back all the flag updates and is replaced by a generic message.
                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    // Callers receive a new Exception with fixed text and no inner exception, so
                    // the original cause is not available to them.
                    throw new Exception("Không thể gửi tin nhắn mời tiêm");
                }
            }
        }

        /// <summary>
        /// Loads one active booking's display details and builds its invitation text. It returns
        /// null when the booking, its plan detail, its plan or the facility is inactive or not
        /// found, or when the person row is not found.
        /// </summary>
        public async Task<ThongTinDoiTuongMoiTiem> CovidGetNoiDungMoiTiem(decimal DanhSachTreTiemID)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // The time text depends on LOAI_GIO_HEN_TIEM: morning, afternoon, empty for whole
                // day, or the exact clock time. The doubled quotes become "h" in Oracle, so 14:30
                // reads "14h30". When no type is set, it falls back to THOI_GIAN_TIEM, where 1
                // means morning and 2 afternoon. A booked date and time overrides the plan day for
                // both NgayHenTiem and NgayDuDinhTiem. The plan's venue overrides the facility
                // name.
                var sql = @"SELECT d.HO_TEN AS HoTen, c.TENCOSO AS TenCoSo,
                                    c.DIENTHOAI AS DienThoaiLienHe,
                                    (SELECT LISTAGG (TO_CHAR (khang_nguyen), ',')
                                                WITHIN GROUP (ORDER BY ten_vacxin)
                                        FROM vacxin_2
                                        WHERE vacxin_id IN
                                                (SELECT vacxin_id
                                                    FROM danh_sach_vacxin_tiem
                                                WHERE ke_hoach_tiem_chi_tiet_id =
                                                            kct.ke_hoach_tiem_chi_tiet_id))
                                        AS TenKhangNguyen,
                                    (CASE
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiSang
                                        THEN
                                            'Buổi sáng'
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiChieu
                                        THEN
                                            'Buổi chiều'
                                        WHEN LOAI_GIO_HEN_TIEM = :CaNgay
                                        THEN
                                            ''
                                        WHEN LOAI_GIO_HEN_TIEM = :Gio
                                        THEN
                                            TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'HH24""h""MI')
                                        ELSE
                                            (CASE
                                                WHEN THOI_GIAN_TIEM = 1 THEN 'Buổi Sáng,'
                                                WHEN THOI_GIAN_TIEM = 2 THEN 'Buổi Chiều,'
                                                ELSE ''
                                            END)
                                    END)
                                        AS GioHenTiem,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'DD/MM/YYYY')
                                        ELSE
                                            TO_CHAR (kct.ngay_du_dinh_tiem, 'DD/MM/YYYY')
                                    END)
                                        AS NgayHenTiem,
                                    (CASE
                                        WHEN kht.DIA_DIEM_TIEM IS NOT NULL
                                        THEN
                                            TO_CHAR (kht.DIA_DIEM_TIEM)
                                        ELSE
                                            TO_CHAR (c.TENCOSO)
                                    END)
                                        AS DiaDiemTiem,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            dstt.NGAY_GIO_HEN_TIEM
                                        ELSE
                                            kct.ngay_du_dinh_tiem
                                    END)
                                        NgayDuDinhTiem,
                                    dstt.DANH_SACH_TRE_TIEM_ID DanhSachTreTiemID, c.COSO_ID CoSoId
                                FROM danh_sach_tre_tiem dstt
                                    JOIN ke_hoach_tiem_chi_tiet kct
                                        ON     kct.is_active = 0
                                            AND dstt.ke_hoach_tiem_chi_tiet_id =
                                                kct.ke_hoach_tiem_chi_tiet_id
                                    JOIN ke_hoach_tiem kht
                                        ON     kht.is_active = 0
                                            AND kht.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                    JOIN cosotiemchung c ON c.coso_id = kht.co_so_id AND c.is_active = 0
                                    JOIN doi_tuong_2 d ON dstt.doi_tuong_id = d.doi_tuong_2_id
                                WHERE     dstt.IS_ACTIVE = 0
                                    AND dstt.DANH_SACH_TRE_TIEM_ID = :DANH_SACH_TRE_TIEM_ID";

                var args = new DynamicParameters();
                args.Add("DANH_SACH_TRE_TIEM_ID", DanhSachTreTiemID);
                // The HenTiem members are bound as shorts and compared with LOAI_GIO_HEN_TIEM in
                // the CASE, so the labels depend on those members' values. The same four binds
                // appear in every query that builds GioHenTiem.
                args.Add("BuoiSang", (short) HenTiem.BUOISANG);
                args.Add("BuoiChieu", (short) HenTiem.BUOICHIEU);
                args.Add("CaNgay", (short) HenTiem.CANGAY);
                args.Add("Gio", (short)HenTiem.GIO);

                // Columns map onto ThongTinDoiTuongMoiTiem by their aliases. The booking id
                // identifies one row and the vaccine list is a scalar subquery, so the query
                // returns at most one row.
                var result = await connection.QueryFirstOrDefaultAsync<ThongTinDoiTuongMoiTiem>(sql, args);
                // Only a found booking gets its agent id and text. With no match the method
                // returns null, and callers treat null as "skip".
                if (result != null)
                {
                    // A new agent business object shares this class's context.
                    DaiLyBusiness daiLyBusiness = new DaiLyBusiness(this.context);
                    // The agent linked to the facility decides which template is used. Without
                    // one, DaiLyID keeps its mapped value.
                    var daiLy = daiLyBusiness.GetDaiLyByCoSoID(result.CoSoId);
                    if (daiLy != null)
                    {
                        result.DaiLyID = daiLy.DAI_LY_ID;
                    }
                    // The text is built only after DaiLyID is settled, so the template lookup uses
                    // the facility's agent whenever one exists.
                    result.NoiDung = await this.CovidGetNoiDungMoiTiem(result);
                }
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Nutrition counterpart of the loader above. The inner join to dich_vu_dang_ky requires an
        /// active, unexpired registration with quota, so a booking without one returns null. With
        /// several such registrations only the first row is used, and its SoDienThoai comes from
        /// that row.
        /// </summary>
        public async Task<ThongTinDoiTuongMoiTiem> CovidGetNoiDungMoiUong_VTM_A(decimal DanhSachTreTiemID)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // People born less than 37 months before today get the Vitamin A wording; older
                // people get the measuring-only wording. A child aged 36 months is in the first
                // group, a child aged 37 months in the second. The date falls back to the
                // nutrition plan's start day, and the venue to the facility name.
                var sql = @"  SELECT d.HO_TEN AS HoTen,
                                      d.doi_tuong_2_id as DoiTuongID,
                                      c.TENCOSO     AS TenCoSo,
                                      c.DIENTHOAI   AS DienThoaiLienHe,
                                      (
                                      CASE
                                        WHEN ADD_MONTHS(d.NGAY_SINH,37) > sysdate
                                        THEN 'uống Vitamin A phòng bệnh khô mắt và cân đo'
                                      ELSE 'cân đo' END
                                      ) AS TenKhangNguyen,   
                                      (
                                      CASE
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiSang
                                        THEN 'Buổi sáng'
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiChieu
                                        THEN 'Buổi chiều'
                                        WHEN LOAI_GIO_HEN_TIEM = :CaNgay
                                        THEN ''
                                        WHEN LOAI_GIO_HEN_TIEM = :Gio
                                        THEN TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'HH24""h""MI')
                                        ELSE (
                                          CASE
                                            WHEN THOI_GIAN_TIEM = 1
                                            THEN 'Buổi Sáng,'
                                            WHEN THOI_GIAN_TIEM = 2
                                            THEN 'Buổi Chiều,'
                                            ELSE ''
                                          END)
                                      END) AS GioHenTiem,
                                      (
                                      CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'DD/MM/YYYY')
                                        ELSE TO_CHAR (kh.NGAY_BAT_DAU, 'DD/MM/YYYY')
                                      END) AS NgayHenTiem,
                                      (
                                      CASE
                                        WHEN kh.DIA_DIEM IS NOT NULL
                                        THEN TO_CHAR (kh.DIA_DIEM)
                                        ELSE TO_CHAR (c.TENCOSO)
                                      END) AS DiaDiemTiem,
                                      dvdk.DIEN_THOAI_NHAN_TIN SoDienThoai,
                                      dvdk.DAI_LY_ID DaiLyID,
                                      (
                                      CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN dstt.NGAY_GIO_HEN_TIEM
                                        ELSE kh.NGAY_BAT_DAU
                                      END) NgayDuDinhTiem,
                                      dstt.DANH_SACH_TRE_DINH_DUONG_ID DanhSachTreTiemID,
                                      c.COSO_ID CoSoId
                                    FROM DANH_SACH_TRE_DINH_DUONG dstt
                                    JOIN KE_HOACH_DINH_DUONG kh
                                    ON kh.is_active                   = 0
                                    AND dstt.KE_HOACH_DINH_DUONG_ID = kh.KE_HOACH_DINH_DUONG_ID
                                    JOIN cosotiemchung c
                                    ON c.coso_id    = kh.CO_SO_ID
                                    AND c.is_active = 0
                                    JOIN doi_tuong_2 d
                                    ON dstt.doi_tuong_id           = d.doi_tuong_2_id
                                    JOIN dich_vu_dang_ky dvdk
                                        ON     dvdk.is_active = 0
                                            AND dvdk.so_tin_nhan_con_lai > 0
                                            AND (   dvdk.ngay_het_han IS NULL
                                                OR TRUNC (dvdk.ngay_het_han) >= SYSDATE)
                                            AND dvdk.doi_tuong_id = dstt.doi_tuong_id

                                    WHERE dstt.IS_ACTIVE           = 0
                                    AND dstt.DANH_SACH_TRE_DINH_DUONG_ID = :DANH_SACH_TRE_DINH_DUONG_ID ";

                // Same HenTiem binds as the vaccination loader, plus the nutrition booking id
                // under its own key name.
                var args = new DynamicParameters();
                args.Add("DANH_SACH_TRE_DINH_DUONG_ID", DanhSachTreTiemID);
                args.Add("BuoiSang", (short) HenTiem.BUOISANG);
                args.Add("BuoiChieu", (short) HenTiem.BUOICHIEU);
                args.Add("CaNgay", (short) HenTiem.CANGAY);
                args.Add("Gio", (short)HenTiem.GIO);

                // At most the first row is taken; with several registrations, which one supplies
                // the phone number depends on database order.
                var result = await connection.QueryFirstOrDefaultAsync<ThongTinDoiTuongMoiTiem>(sql, args);
                if (result != null)
                {
                    DaiLyBusiness daiLyBusiness = new DaiLyBusiness(this.context);
                    // The registration's DAI_LY_ID read in the SQL is replaced by the facility's
                    // agent when the facility has one; otherwise the registration's value stays.
                    var daiLy = daiLyBusiness.GetDaiLyByCoSoID(result.CoSoId);
                    if (daiLy != null)
                    {
                        result.DaiLyID = daiLy.DAI_LY_ID;
                    }
                    // Uses the nutrition template type through CovidGetNoiDungMoiUong.
                    result.NoiDung = await this.CovidGetNoiDungMoiUong(result);
                }
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Builds the cancellation text. It also writes the facility's agent id into the passed
        /// object, which changes the caller's instance.
        /// </summary>
        public async Task<string> CovidGetNoiDungHuyLichTiem(ThongTinDoiTuongMoiTiem doiTuong, string lyDoHuyLich)
        {
            // -1 names the fallback template owner used when the agent's own cancellation template
            // is absent or empty.
            int mauTinNhanDefault = -1;

            //Get Đại lý
            DaiLyBusiness daiLyBusiness = new DaiLyBusiness(this.context);
            // doiTuong.CoSoId must be set. CovidGetThongTinMoiTiem and CovidGetThongTinMoiUong
            // both select CoSoId, which makes their results usable here.
            var daiLy = daiLyBusiness.GetDaiLyByCoSoID(doiTuong.CoSoId);
            if (daiLy != null)
            {
                doiTuong.DaiLyID = daiLy.DAI_LY_ID;
            }

            // The same parenthesised contact number as in the invitation texts; a null contact
            // becomes an empty string.
            var soDienThoai = doiTuong.DienThoaiLienHe != null ? "(" + doiTuong.DienThoaiLienHe + ")" : "";

            MauTinNhanBusiness mauTinNhanBusiness = new MauTinNhanBusiness();
            // LOAI_TIN_NHAN_HUY_TIEM selects the cancellation template. The agent id set just
            // above decides whose template is tried first.
            var noiDung = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(doiTuong.DaiLyID, (short)NoiDungSms.LOAI_TIN_NHAN_HUY_TIEM);
            if (string.IsNullOrEmpty(noiDung))
            {
                // If the fallback is also null, the Replace chain below throws.
                noiDung = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(mauTinNhanDefault, (short)NoiDungSms.LOAI_TIN_NHAN_HUY_TIEM);
            }

            // Only name, reason, date, facility and contact placeholders are filled. Other
            // placeholders in a cancellation template stay as written.
            return noiDung.Replace("{HO_TEN}", doiTuong.HoTen).Replace("{LY_DO}", lyDoHuyLich)
                .Replace("{NGAY}", doiTuong.NgayHenTiem).Replace("{TEN_CO_SO}", doiTuong.TenCoSo)
                .Replace("{SO_DIEN_THOAI}", soDienThoai).ToString();
        }

        /// <summary>
        /// Nutrition version of the cancellation text. It uses the LOAI_TIN_NHAN_HUY_UONG template
        /// type and, like the vaccination version, writes the facility's agent id into the passed
        /// object.
        /// </summary>
        public async Task<string> CovidGetNoiDungHuyLichUong(ThongTinDoiTuongMoiTiem doiTuong, string lyDoHuyLich)
        {
            int mauTinNhanDefault = -1;

            //Get Đại lý
            DaiLyBusiness daiLyBusiness = new DaiLyBusiness(this.context);
            // The agent comes from the facility; without one, DaiLyID keeps whatever the caller's
            // object already held.
            var daiLy = daiLyBusiness.GetDaiLyByCoSoID(doiTuong.CoSoId);
            if (daiLy != null)
            {
                doiTuong.DaiLyID = daiLy.DAI_LY_ID;
            }

            var soDienThoai = doiTuong.DienThoaiLienHe != null ? "(" + doiTuong.DienThoaiLienHe + ")" : "";

            MauTinNhanBusiness mauTinNhanBusiness = new MauTinNhanBusiness();
            // The agent's nutrition-cancellation template is tried first, then the -1 template
            // when the result is null or empty.
            var noiDung = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(doiTuong.DaiLyID, (short)NoiDungSms.LOAI_TIN_NHAN_HUY_UONG);
            if (string.IsNullOrEmpty(noiDung))
            {
                noiDung = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(mauTinNhanDefault, (short)NoiDungSms.LOAI_TIN_NHAN_HUY_UONG);
            }

            // A null lyDoHuyLich removes the {LY_DO} placeholder from the text rather than
            // failing.
            return noiDung.Replace("{HO_TEN}", doiTuong.HoTen).Replace("{LY_DO}", lyDoHuyLich)
                .Replace("{NGAY}", doiTuong.NgayHenTiem).Replace("{TEN_CO_SO}", doiTuong.TenCoSo)
                .Replace("{SO_DIEN_THOAI}", soDienThoai).ToString();
        }

        /// <summary>
        /// Returns the person's first active booking anywhere in the given plan, or null. Plan,
        /// plan detail and booking must all be active.
        /// </summary>
        public DANH_SACH_TRE_TIEM CovidGetDsTreTiemByKeHoachVaDoiTuong(decimal keHoachTiemId, decimal doiTuongId)
        {
            // No ORDER BY is given, so when the person has bookings on several days of the plan,
            // which one comes back is not fixed.
            string sql = @"SELECT dstt.*
                            FROM KE_HOACH_TIEM kht
                            JOIN KE_HOACH_TIEM_CHI_TIET khtct
                            ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                            JOIN DANH_SACH_TRE_TIEM dstt
                            ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                            WHERE kht.IS_ACTIVE                = 0
                            AND khtct.IS_ACTIVE                = 0
                            AND dstt.IS_ACTIVE                 = 0
                            AND kht.KE_HOACH_TIEM_ID           = :pKE_HOACH_TIEM_ID
                            AND dstt.DOI_TUONG_ID              = :pDOI_TUONG_ID";
            // Dapper parameters bind by name to the :p placeholders in the SQL.
            var args = new DynamicParameters();
            args.Add("pKE_HOACH_TIEM_ID", keHoachTiemId);
            args.Add("pDOI_TUONG_ID", doiTuongId);
            // FirstOrDefault returns null when nothing matches, and the first row when several do.
            return this.Query<DANH_SACH_TRE_TIEM>(sql, args).FirstOrDefault();
        }

        /// <summary>
        /// Same filter as CovidGetListKeHoachTiemChiTietID, but it returns the whole booking rows.
        /// </summary>
        public List<DANH_SACH_TRE_TIEM> CovidGetDsTreTiemKeHoachPhatSinh(string NGAY_DU_DINH_TIEM, decimal DOI_TUONG_ID, int CO_SO_ID)
        {
            // The SQL repeats CovidGetListKeHoachTiemChiTietID's joins and filters, so a change to
            // one query should be made to both to keep them consistent.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT dstt.* ");
            strSql.Append("FROM KE_HOACH_TIEM kht ");
            strSql.Append("JOIN KE_HOACH_TIEM_CHI_TIET khtct ");
            strSql.Append("ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID ");
            strSql.Append("JOIN DANH_SACH_TRE_TIEM dstt ");
            strSql.Append("ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID ");
            strSql.Append("WHERE kht.CO_SO_ID                 = :pCO_SO_ID ");
            strSql.Append("AND TRUNC(khtct.NGAY_DU_DINH_TIEM) = to_date(:pNGAY_DU_DINH_TIEM, 'DD/MM/YYYY') ");
            strSql.Append("AND dstt.DOI_TUONG_ID              = :pDOI_TUONG_ID ");
            strSql.Append("AND kht.IS_ACTIVE                  = 0 ");
            strSql.Append("AND khtct.IS_ACTIVE                = 0 ");
            strSql.Append("AND dstt.IS_ACTIVE                 = 0 ");

            // Dapper parameters replace the OracleParameter list used by the id-only version; the
            // bind names are the same.
            var args = new DynamicParameters();
            args.Add("pCO_SO_ID", CO_SO_ID);
            args.Add("pNGAY_DU_DINH_TIEM", NGAY_DU_DINH_TIEM);
            args.Add("pDOI_TUONG_ID", DOI_TUONG_ID);

            // Each row is mapped onto the booking entity by column name through dstt.*.
            return this.Query<DANH_SACH_TRE_TIEM>(strSql.ToString(), args).ToList();
        }

        /// <summary>
        /// ThoiGian must match 'DD/MM/YYYY HH24:MI'. Only active bookings are changed, and an
        /// unknown id changes nothing. A null type clears LOAI_GIO_HEN_TIEM.
        /// </summary>
        public void CovidCapNhatThoiGianHenTiem(decimal DanhSachTreTiemID, string ThoiGian, int? LoaiGioHenTiem, decimal NguoiSua)
        {
            // SYSDATE stamps the change with the database clock, and NGUOI_SUA takes the caller's
            // id. The appointment type is overwritten on every call.
            string strSql = @"UPDATE DANH_SACH_TRE_TIEM
                                SET NGAY_GIO_HEN_TIEM     = TO_DATE(:ThoiGian, 'DD/MM/YYYY HH24:MI'),
                                  NGAY_SUA                = SYSDATE,
                                  NGUOI_SUA               = :NguoiSua,
                                  LOAI_GIO_HEN_TIEM       = :LoaiGioHenTiem
                                WHERE IS_ACTIVE           = 0
                                AND DANH_SACH_TRE_TIEM_ID = :DanhSachTreTiemId";
            var args = new DynamicParameters();
            // Text that does not fit the mask makes TO_DATE raise an Oracle error, which reaches
            // the caller from Execute.
            args.Add("ThoiGian", ThoiGian);
            args.Add("NguoiSua", NguoiSua);
            args.Add("LoaiGioHenTiem", LoaiGioHenTiem);
            args.Add("DanhSachTreTiemId", DanhSachTreTiemID);
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // The affected-row count is ignored, so the caller cannot tell whether a row
                // changed.
                connection.Execute(strSql, args);
                connection.Close();
            }
        }

        /// <summary>
        /// All rows are updated on one connection inside one transaction. An empty or null list
        /// returns before a connection is opened.
        /// </summary>
        public void CovidCapNhatThoiGianHenTiem_Multi(List<ThongTinDoiTuongMoiTiem> data, decimal NguoiSua)
        {
            if (data == null || data.Count == 0)
            {
                return;
            }
            // One connection serves every row, so the transaction below can span the whole list.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Either every listed row gets its new time or, after an exception, none does.
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        foreach (var item in data)
                        {
                            // The same SQL text is rebuilt for each item; only the bound values
                            // differ from row to row.
                            string strSql = @"UPDATE DANH_SACH_TRE_TIEM
                                SET NGAY_GIO_HEN_TIEM     = TO_DATE(:ThoiGian, 'DD/MM/YYYY HH24:MI'),
                                  NGAY_SUA                = SYSDATE,
                                  NGUOI_SUA               = :NguoiSua,
                                  LOAI_GIO_HEN_TIEM       = :LoaiGioHenTiem
                                WHERE IS_ACTIVE           = 0
                                AND DANH_SACH_TRE_TIEM_ID = :DanhSachTreTiemId";
                            var args = new DynamicParameters();
                            // NgayGioHenTiem must be text in 'DD/MM/YYYY HH24:MI' form, e.g.
                            // "05/03/YYYY 14:30" with a real year.
                            args.Add("ThoiGian", item.NgayGioHenTiem);
                            args.Add("NguoiSua", NguoiSua);
                            args.Add("LoaiGioHenTiem", item.LoaiGioHenTiem);
                            args.Add("DanhSachTreTiemId", item.DanhSachTreTiemID);
                            // An inactive or unknown id updates nothing and does not throw, so it
                            // does not cause a rollback.
                            connection.Execute(strSql, args);
                        }
                    }
                    catch
                    {
                        // Rows updated so far are undone, and the exception is rethrown with its
                        // original stack trace.
                        transaction.Rollback();
                        throw;
                    }
                    // Commit runs only when the loop finishes without throwing.
                    transaction.Commit();
                }
                connection.Close();
            }
        }

        /// <summary>
        /// Counts active bookings on one plan-detail row, i.e. how many people share that vaccine
        /// session.
        /// </summary>
        public int CovidGetSoDoiTuongCungVacxin(decimal KeHoachTiemChiTietId)
        {
            string sql = @"select count(*) from DANH_SACH_TRE_TIEM
                            where KE_HOACH_TIEM_CHI_TIET_ID = :KeHoachTiemChiTietId and IS_ACTIVE = 0";
            var args = new DynamicParameters();
            args.Add("KeHoachTiemChiTietId", KeHoachTiemChiTietId);

            // count(*) always yields one row, so QueryFirst cannot fail for lack of rows. 0 means
            // no active bookings on the detail.
            return QueryFirst<int>(sql, args);
        }

        /// <summary>
        /// Counts history records of the booked person with a nonzero status that match the plan
        /// and one of the vaccines on the booking's plan day. A result above zero means the person
        /// was already vaccinated under this plan.
        /// </summary>
        public int CovidCheckDoiTuongDaTiemTheoKeHoach(decimal DanhSachTreTiemId, DateTime NgayDuDinhTiem)
        {
            // Joins booking, active plan detail, the detail's active vaccine rows and the person's
            // active history rows for the same plan and vaccine. Each matching history row is
            // counted, so two such vaccines already recorded give 2. A booking whose plan day
            // differs from NgayDuDinhTiem counts 0 even with history.
            var args = new DynamicParameters();
            string sql = @"select count(lst.LICH_SU_TIEM_ID) from DANH_SACH_TRE_TIEM dstt 
                        join KE_HOACH_TIEM_CHI_TIET kct on kct.IS_ACTIVE = 0 and kct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                        join DANH_SACH_VACXIN_TIEM vx on vx.IS_ACTIVE = 0 and vx.KE_HOACH_TIEM_CHI_TIET_ID = kct.KE_HOACH_TIEM_CHI_TIET_ID
                        join LICH_SU_TIEM_2 lst on lst.IS_ACTIVE = 0 and lst.KE_HOACH_TIEM_ID = kct.KE_HOACH_TIEM_ID and lst.VACXIN_ID = vx.VACXIN_ID and lst.DOI_TUONG_ID = dstt.DOI_TUONG_ID
                        where dstt.IS_ACTIVE = 0 and lst.TRANG_THAI_MUI_TIEM != 0
                        and dstt.DANH_SACH_TRE_TIEM_ID = :danhSachTreTiemId
                        and TRUNC(kct.NGAY_DU_DINH_TIEM) = TO_DATE(:ngayDuDinhTiem, 'dd/MM/yyyy')";

            // The booking id limits the count to one person's booking.
            args.Add("danhSachTreTiemId", DanhSachTreTiemId);
            // The date is sent as text in the same dd/MM/yyyy layout the TO_DATE mask expects.
            // Changing either one alone breaks the match.
            args.Add("ngayDuDinhTiem", NgayDuDinhTiem.ToString("dd/MM/yyyy"));
            // QueryFirst returns the single count row.
            return QueryFirst<int>(sql, args);
        }

        /// <summary>
        /// Counts distinct people in a running, not-done plan who still await an invitation and
        /// hold an active, unlocked registration with quota. A plan-detail IS_ACTIVE filter
        /// applies, but no filter on the plan's own IS_ACTIVE.
        /// </summary>
        public int CovidGetTongDoiTuongChuaNhanTinNhan(decimal keHoachTiemId)
        {
            // Counts people, not rows. A person with several registrations counts once. A plan
            // counts only while it is not done and start day plus number of days is later than
            // now: with 3 days, the third day still counts, the fourth does not. Comparing
            // NGAY_HET_HAN with >= leaves out registrations with no expiry date.
            string sql = $@"SELECT COUNT (distinct dstt.DOI_TUONG_ID)
                              FROM KE_HOACH_TIEM k
                                   JOIN KE_HOACH_TIEM_CHI_TIET kct
                                      ON k.KE_HOACH_TIEM_ID = kct.KE_HOACH_TIEM_ID
                                   JOIN DANH_SACH_TRE_TIEM dstt
                                      ON kct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                                   JOIN DICH_VU_DANG_KY dvdk ON dstt.DOI_TUONG_ID = dvdk.DOI_TUONG_ID
                             WHERE     kct.IS_ACTIVE = {CommonConstant.STATUS_ACTIVE}
                                   AND k.KE_HOACH_TIEM_ID = :KeHoachTiemId
                                   AND dstt.IS_ACTIVE = {CommonConstant.STATUS_ACTIVE} AND (dstt.DA_MOI_TIEM = {CommonConstant.TRANG_THAI_CHUA_MOI_TIEM} OR dstt.DA_MOI_TIEM IS NULL)
                                   AND dvdk.IS_ACTIVE = {CommonConstant.STATUS_ACTIVE} AND dvdk.SO_TIN_NHAN_CON_LAI > 0 AND dvdk.KHOA = {CommonConstant.KHOA_MO}
                                   AND k.DONE = 0
                                   AND k.NGAY_BAT_DAU + k.SO_NGAY_TIEM > SYSDATE  AND dvdk.NGAY_HET_HAN >= Trunc(sysdate)";
            // Only KeHoachTiemId is a bind parameter. The other values are constants put into the
            // SQL text.
            var args = new
            {
                KeHoachTiemId = keHoachTiemId
            };
            // Opens its own connection for this one count.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // A COUNT always returns one row, so the result is 0 when nothing qualifies.
                int result = connection.QueryFirstOrDefault<int>(sql, args);
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Lists bookings on one day of a plan, chosen by THU_TU_NGAY_TIEM, filtered by invited
        /// status and joined to each person's usable registrations. Person, plan and plan detail
        /// must be active.
        /// </summary>
        public async Task<List<DoiTuongMoiTiemBO>> CovidGetDanhSachDoiTuongMoiTiemNhanTinNhan(decimal KeHoachTiemId, Int16 ThuTuNgayTiem, Int16 NhanTinNhan)
        {
            // AppendFormat treats any brace as a format item, so literal braces added to this SQL
            // would need doubling. Here {0} is replaced by STATUS_ACTIVE before the query runs.
            StringBuilder strSql = new StringBuilder();
            // The CTE groups registrations by person and phone number, so someone with two
            // messaging numbers appears once per number. Each row carries the largest remaining
            // quota among that pair's registrations.
            strSql.AppendFormat(@"WITH TBL_DVDK AS
                                  (SELECT dvdk.DOI_TUONG_ID,
                                    dvdk.DIEN_THOAI_NHAN_TIN,
                                    MAX(dvdk.SO_TIN_NHAN_CON_LAI) SO_TIN_NHAN_CON_LAI
                                  FROM dich_vu_dang_ky dvdk
                                  JOIN dich_vu dv
                                  ON dv.DICH_VU_ID = dvdk.DICH_VU_ID
                                  AND dv.IS_ACTIVE = {0}
                                  WHERE dvdk.IS_ACTIVE         = {0}
                                  AND dvdk.SO_TIN_NHAN_CON_LAI > 0
                                  AND (dvdk.NGAY_HET_HAN      IS NULL
                                  OR TRUNC(dvdk.NGAY_HET_HAN) >= TRUNC(sysdate))
                                  GROUP BY dvdk.DIEN_THOAI_NHAN_TIN,
                                    dvdk.DOI_TUONG_ID
                                  )
                                SELECT dstt.DANH_SACH_TRE_TIEM_ID,
                                  dstt.DOI_TUONG_ID,
                                  dt.MA_DOI_TUONG,
                                  dt.HO_TEN,
                                  dt.NGAY_SINH,
                                  dvdk.DIEN_THOAI_NHAN_TIN,
                                  NVL(dvdk.SO_TIN_NHAN_CON_LAI, 0) SO_TIN_NHAN_CON_LAI,
                                  TO_CHAR(khtct.NGAY_DU_DINH_TIEM, 'DD/MM/YYYY') NGAY_TIEM,
                                  dstt.NGAY_GIO_HEN_TIEM,
                                  dstt.THOI_GIAN_TIEM,
                                  TO_CHAR(dstt.THOI_GIAN_MOI_TIEM, 'DD/MM/YYYY HH24:MI') THOI_GIAN_MOI_TIEM,
                                  dstt.LOAI_GIO_HEN_TIEM,
                                  (
                                  CASE
                                    WHEN dstt.THOI_GIAN_TIEM = 1
                                    THEN '08:00'
                                    WHEN dstt.THOI_GIAN_TIEM = 2
                                    THEN '13:30'
                                  END ) GIO_TIEM
                                FROM danh_sach_tre_tiem dstt
                                JOIN ke_hoach_tiem_chi_tiet khtct
                                ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                AND khtct.IS_ACTIVE               = {0}
                                JOIN ke_hoach_tiem kht
                                ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                                AND kht.IS_ACTIVE       = {0}
                                JOIN doi_tuong_2 dt
                                ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID
                                AND dt.IS_ACTIVE = {0}
                                JOIN TBL_DVDK dvdk
                                ON dvdk.DOI_TUONG_ID = dstt.DOI_TUONG_ID
                                WHERE dstt.IS_ACTIVE = {0}
                                AND kht.KE_HOACH_TIEM_ID    = :keHoachTiemId
                                AND khtct.THU_TU_NGAY_TIEM  = :thuTuNgayTiem
                                AND NVL(dstt.DA_MOI_TIEM,0) = :daMoiTiem", CommonConstant.STATUS_ACTIVE);
            // The named binds are the plan, the day number and the invited status; the active
            // status is already written into the text.
            var args = new DynamicParameters();
            args.Add("keHoachTiemId", KeHoachTiemId);
            args.Add("thuTuNgayTiem", ThuTuNgayTiem);
            // NhanTinNhan is compared with NVL(DA_MOI_TIEM, 0), so passing 0 also matches bookings
            // whose flag was never set.
            args.Add("daMoiTiem", NhanTinNhan);

            // CommandType.Text marks the string as SQL rather than a procedure name. No DISTINCT
            // is applied, but the CTE already gives one row per person and phone.
            var list = await QueryAsync<DoiTuongMoiTiemBO>(strSql.ToString(), args, commandType: CommandType.Text);
            
            return list.ToList();
        }
        /// <summary>
        /// The list of people not yet invited on one plan day, with optional vaccine and hamlet
        /// filters and sorted by name. THON_AP_ID is -1 for no hamlet, and unlike
        /// CovidGetDsDoiTuongMoiTiem there is no -2 case.
        /// </summary>
        public async Task<List<DoiTuongMoiTiemBO>> CovidGetDanhSachDoiTuongMoiTiemChuaNhanTinNhan(decimal KeHoachTiemId, Int16 ThuTuNgayTiem, List<int> dsVacxinIds = null, int[] dsThonApIds = null)
        {
            // The text receives two format items: {0} for active status and {1} for the
            // not-invited value, which DA_MOI_TIEM is compared with after NVL turns null into 0.
            StringBuilder strSql = new StringBuilder();
            // {0} and {1} are filled by AppendFormat from constants before the query runs. Only
            // the ':' names are real bind parameters. The CTE groups registrations by person and
            // phone and keeps the largest remaining quota, so a person with two phones comes back
            // as two rows.
            strSql.AppendFormat(@"WITH TBL_DVDK AS
                              (SELECT dvdk.DOI_TUONG_ID,
                                dvdk.DIEN_THOAI_NHAN_TIN,
                                MAX(dvdk.SO_TIN_NHAN_CON_LAI) SO_TIN_NHAN_CON_LAI
                              FROM dich_vu_dang_ky dvdk
                              JOIN dich_vu dv
                              ON dv.DICH_VU_ID             = dvdk.DICH_VU_ID
                              AND dv.IS_ACTIVE             = {0}
                              WHERE dvdk.IS_ACTIVE         = {0}
                              AND dvdk.SO_TIN_NHAN_CON_LAI > 0
                              AND (dvdk.NGAY_HET_HAN      IS NULL
                              OR TRUNC(dvdk.NGAY_HET_HAN) >= TRUNC(sysdate))
                              GROUP BY dvdk.DIEN_THOAI_NHAN_TIN,
                                dvdk.DOI_TUONG_ID
                              )
                            SELECT DISTINCT dstt.DANH_SACH_TRE_TIEM_ID,
                              dstt.DOI_TUONG_ID,
                              dt.MA_DOI_TUONG,
                              dt.HO_TEN,
                              NVL(dt.THON_AP_DANG_KY_ID, -1) THON_AP_ID,
                              dt.NGAY_SINH,
                              dvdk.DIEN_THOAI_NHAN_TIN,
                              NVL(dvdk.SO_TIN_NHAN_CON_LAI, 0) SO_TIN_NHAN_CON_LAI,
                              TO_CHAR(khtct.NGAY_DU_DINH_TIEM, 'DD/MM/YYYY') NGAY_TIEM,
                              dstt.NGAY_GIO_HEN_TIEM,
                              dstt.THOI_GIAN_TIEM,
                              TO_CHAR(dstt.THOI_GIAN_MOI_TIEM, 'DD/MM/YYYY HH24:MI') THOI_GIAN_MOI_TIEM,
                              dstt.LOAI_GIO_HEN_TIEM,
                              (
                              CASE
                                WHEN dstt.THOI_GIAN_TIEM = 1
                                THEN '08:00'
                                WHEN dstt.THOI_GIAN_TIEM = 2
                                THEN '13:30'
                              END ) GIO_TIEM,
                              NVL(
                              (SELECT LISTAGG (TO_CHAR (vacxin_id), ',') WITHIN GROUP (
                              ORDER BY vacxin_id)
                              FROM vacxin_2
                              WHERE vacxin_id IN
                                (SELECT vacxin_id
                                FROM danh_sach_vacxin_tiem
                                WHERE ke_hoach_tiem_chi_tiet_id = khtct.ke_hoach_tiem_chi_tiet_id
                                )
                              ), -1) AS DS_VACXIN_ID
                            FROM danh_sach_tre_tiem dstt
                            JOIN ke_hoach_tiem_chi_tiet khtct
                            ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                            AND khtct.IS_ACTIVE               = {0}
                            LEFT JOIN DANH_SACH_VACXIN_TIEM vx
                            ON vx.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                            AND (vx.vacxin_id              IN :dsVacxinIds
                            OR vx.vacxin_id                IS NULL)
                            JOIN ke_hoach_tiem kht
                            ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                            AND kht.IS_ACTIVE       = {0}
                            JOIN doi_tuong_2 dt
                            ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID
                            AND dt.IS_ACTIVE     = {0}
                            JOIN TBL_DVDK dvdk
                            ON dvdk.DOI_TUONG_ID        = dstt.DOI_TUONG_ID
                            WHERE dstt.IS_ACTIVE        = {0}
                            AND kht.KE_HOACH_TIEM_ID    = :keHoachTiemId
                            AND khtct.THU_TU_NGAY_TIEM  = :thuTuNgayTiem
                            AND NVL(dstt.DA_MOI_TIEM,0) = {1}", CommonConstant.STATUS_ACTIVE, CommonConstant.TRANG_THAI_CHUA_MOI_TIEM);
            // dsVacxinIds is bound even when null; it appears only in the LEFT JOIN condition on
            // the vaccine rows.
            var args = new DynamicParameters();
            // Bound first, although Dapper matches parameters by name, so the order of the Add
            // calls does not matter.
            args.Add("dsVacxinIds", dsVacxinIds);
            args.Add("keHoachTiemId", KeHoachTiemId);
            args.Add("thuTuNgayTiem", ThuTuNgayTiem);
            /*
             * Lọc thôn/ấp
             */

            var str = "";

            // A null or empty array leaves str empty and returns every hamlet.
            if (dsThonApIds != null && dsThonApIds.Length > 0)
            {
                // Same meaning of -1 as in CovidGetDsDoiTuongMoiTiem, but here there is no
                // other-facility exception, so the filter applies to everyone.
                if (dsThonApIds.Contains(-1))
                {
                    var firstWhere = dsThonApIds.Where(t => t != -1).ToArray();
                    if (firstWhere.Length > 0)
                    {
                        // Example: [-1, 4] keeps people with no registered hamlet and people in
                        // hamlet 4.
                        str = " And ((dt.thon_ap_dang_ky_id is null) OR (dt.thon_ap_dang_ky_id IN :thonApIds1)) ";
                        args.Add("thonApIds1", firstWhere);
                    }
                    else
                    {
                        // [-1] alone keeps only people with no registered hamlet.
                        str =
                            "AND dt.thon_ap_dang_ky_id is null ";
                    }
                }
                else
                {
                    // Example: [4, 9] keeps hamlets 4 and 9 only; people with no registered hamlet
                    // drop out.
                    str = " AND dt.thon_ap_dang_ky_id IN :thonApIds1 ";
                    args.Add("thonApIds1", dsThonApIds);
                }
            }
            // The filter text begins with AND, so it extends the WHERE clause of the formatted
            // query. It must be appended before ORDER BY.
            strSql.Append(str);
            strSql.Append(" ORDER BY dt.HO_TEN");
            // The awaited result is materialised into a list before returning.
            return (await QueryAsync<DoiTuongMoiTiemBO>(strSql.ToString(), args, commandType: CommandType.Text)).ToList();
        }

        /// <summary>
        /// Sends invitations one by one over the context's connection. Every message row and log
        /// row is held in the context and written by a single SaveChanges after the loop. Quota and
        /// invited-flag updates run directly on the connection as each message goes out.
        /// </summary>
        public async Task CovidGuiTinNhanMoiTiemTaiDanhSachHenTiem(List<ThongTinDoiTuongMoiTiem> DanhSachDoiTuongMoiTiem,int XaId, decimal CoSoId, decimal NguoiTao)
        {
            
                // The context's own connection serves the Dapper calls below while the context's
                // change tracker holds the message and log entities. Dapper opens a closed
                // connection for each call and closes it again afterwards. The using block
                // disposes this connection when the method ends.
                using (var connection = context.Database.Connection)
                {
                    // Items are handled in order and independently; a skipped item affects nothing
                    // else.
                    foreach (var item in DanhSachDoiTuongMoiTiem)
                    {
                        // People with no unexpired, unlocked registration that has quota left for
                        // this phone number are skipped entirely.
                        var KiemTraDoituongDangKyDichVu = this.CovidKiemTraDoituongDangKyDichVu(connection, item.DoiTuongID, item.SoDienThoai);
                        if (KiemTraDoituongDangKyDichVu == 0)
                        {
                            continue;
                        }

                            // Looks for an active message for this booking and number. If one
                            // exists it is reused and updated rather than duplicated, so sending
                            // again for the same booking leaves one record.
                            var sms = context.TIN_NHAN_MOI_TIEM.Where(o => o.IS_ACTIVE == 0 && o.DANH_SACH_TRE_TIEM_ID == item.DanhSachTreTiemID && o.SO_DIEN_THOAI == item.SoDienThoai).FirstOrDefault();

                            // Records which path built sms, and decides whether the entity is
                            // marked Added or Modified at the end of the iteration.
                            var bNewRecord = false;
                            if (sms == null)
                            {
                                // Returns null when the booking, plan detail, plan or facility is
                                // no longer active, and the item is then skipped.
                                var doiTuong = await this.CovidGetNoiDungMoiTiem(item.DanhSachTreTiemID);
                                // A new message is created only if the booking's details resolve
                                // and its appointment day is today or later. Past appointments are
                                // skipped.
                                if (doiTuong == null || DateTime.Now.Date > doiTuong.NgayDuDinhTiem.Value.Date)
                                {
                                    continue;
                                }

                                // A new message entity, not yet attached; it is attached as Added
                                // after the send attempt.
                                sms = new TIN_NHAN_MOI_TIEM();
                                // The entity holds unsigned 64-bit ids, so the decimal ids are
                                // converted. A negative value would make the conversion throw.
                                sms.DOI_TUONG_ID = Convert.ToUInt64(item.DoiTuongID);
                                // CoSoId and NguoiTao come from the caller and must be
                                // non-negative to convert to unsigned ids.
                                sms.CO_SO_TAO = Convert.ToUInt64(CoSoId);
                                sms.NGUOI_TAO = Convert.ToUInt64(NguoiTao);
                                sms.IS_ACTIVE = 0;
                                sms.NGAY_TAO = DateTime.Now;
                                // The number is stored trimmed; the registration check above
                                // matched the untrimmed value.
                                sms.SO_DIEN_THOAI = item.SoDienThoai.Trim();
                                sms.NGAY_DU_DINH_TIEM = doiTuong.NgayDuDinhTiem.Value;
                                // The booking id comes from the loaded details rather than the
                                // item, but both refer to the same booking.
                                sms.DANH_SACH_TRE_TIEM_ID =  Convert.ToUInt64(doiTuong.DanhSachTreTiemID);
                                sms.NOI_DUNG = doiTuong.NoiDung;
                                // The SMS body is the unaccented form of the text; the accented
                                // text is kept alongside it.
                                sms.NOI_DUNG_EN = CommonConvert.ConvertToUnSign(sms.NOI_DUNG);

                                bNewRecord = true;
                            }
                            else
                            {
                                // The text and date of a reused message are rebuilt from the
                                // booking's current data, so a changed appointment time is picked
                                // up.
                                var noiDung = await this.CovidGetNoiDungMoiTiem(item.DanhSachTreTiemID);
                                // If the booking no longer resolves, the stored text and date are
                                // kept, and the date check below decides whether to send.
                                if (noiDung != null)
                                {
                                    sms.NOI_DUNG = noiDung.NoiDung;
                                    sms.NOI_DUNG_EN = CommonConvert.ConvertToUnSign(sms.NOI_DUNG);
                                    // A booked time, when present, overrides the plan day, so a
                                    // rescheduled appointment moves the stored date too.
                                    sms.NGAY_DU_DINH_TIEM = noiDung.NgayDuDinhTiem.Value;
                                }

                                // Reused messages whose appointment day is past are skipped before
                                // anything is sent.
                                if (sms.NGAY_DU_DINH_TIEM == null || DateTime.Now.Date > sms.NGAY_DU_DINH_TIEM.Value.Date)
                                    continue;
                            }

                            // A return value of 1 is taken as a successful send. Any other value
                            // goes down the failure branch.
                            var rs = new NiisCore.BulkSms().Send(sms.SO_DIEN_THOAI, sms.NOI_DUNG_EN);
                            // Only status 1 counts as success. Quota, flag and log updates happen
                            // only in this branch.
                            if (rs == 1)
                            {
                                // DOI_TUONG_ID is nullable on the entity; when it is null no quota
                                // is charged and no log is written, though the message is still
                                // marked sent.
                                if (sms.DOI_TUONG_ID != null)
                                {
                                    // -1 lets the decrement take any service that matches this
                                    // person and number.
                                    await this.CovidTruSoTinNhanConLaiSauKhiGuiTin(connection, (decimal) sms.DOI_TUONG_ID, -1, sms.SO_DIEN_THOAI);
                                }
                                // Status 1 means sent. THOI_GIAN_GUI records when that happened.
                                sms.TRANG_THAI = 1;
                                // The send time comes from the application clock, not the database
                                // clock.
                                sms.THOI_GIAN_GUI = DateTime.Now;
                                // Marks the booking as invited so the lists of people still to
                                // invite no longer return it.
                                this.CovidCapNhatTrangThaiDaMoiTiem(connection, item.DanhSachTreTiemID, 1);

                                //Lưu log Tin Nhắn
                                if (sms.DOI_TUONG_ID != null)
                                {
                                    // Links the log to an active registration for this person and
                                    // number when one exists. Otherwise the log keeps a null
                                    // registration id.
                                    var dichVu = context.DICH_VU_DANG_KY.Where(o =>
                                        o.DOI_TUONG_ID == sms.DOI_TUONG_ID &&
                                        o.DIEN_THOAI_NHAN_TIN.Equals(sms.SO_DIEN_THOAI) && o.IS_ACTIVE == 0).FirstOrDefault();
                                    // DetectNetwork derives the carrier field of the log row from
                                    // the phone number.
                                    ICoreValidation phoneValidation = new MobilePhoneValidation();
                                    // The log stores the unaccented text that was actually sent,
                                    // with a null registration id when no active registration
                                    // matched.
                                    LOG_TIN_NHAN logTinNhan = new LOG_TIN_NHAN()
                                    {
                                        DOI_TUONG_ID = (decimal) sms.DOI_TUONG_ID,
                                        LOAI_TIN_NHAN = 1,
                                        THOI_GIAN_GUI = DateTime.Now,
                                        NOI_DUNG = sms.NOI_DUNG_EN,
                                        SO_DIEN_THOAI = sms.SO_DIEN_THOAI,
                                        DICH_VU_DANG_KY_ID = dichVu == null ? (decimal?) null : dichVu.DICH_VU_DANG_KY_ID,
                                        MOBILE_NETWORK = phoneValidation.DetectNetwork(sms.SO_DIEN_THOAI)
                                    };
                                    // The log row is only marked as added here; it reaches the
                                    // database with the final SaveChanges.
                                    context.Entry<LOG_TIN_NHAN>(logTinNhan).State = System.Data.Entity.EntityState.Added;
                                }
                            }
                            else
                            {
                                // A failure never overwrites status 1, so a message that was sent
                                // earlier stays marked as sent.
                                if (sms.TRANG_THAI != 1)
                                {
                                    sms.TRANG_THAI = 2; // Gui khong thanh cong
                                    log.ErrorFormat("Loi gui tin nhan MOI TIEM DSHT cho so dien thoai {0}, noi dung {1}", item.SoDienThoai, sms.NOI_DUNG_EN);
                                }
                            }

                            // The entity state has to match how the record was obtained: Modified
                            // for a reused message, Added for a new one.
                            if (!bNewRecord)
                            {
                                // Modified marks every column of the reused row for update,
                                // including text and date rebuilt above and the new status.
                                context.Entry<TIN_NHAN_MOI_TIEM>(sms).State = System.Data.Entity.EntityState.Modified;
                            }
                            else
                            {
                                // Added inserts the new row at SaveChanges. Failed sends are
                                // stored too, with status 2.
                                context.Entry<TIN_NHAN_MOI_TIEM>(sms).State = System.Data.Entity.EntityState.Added;
                            }
                       }
                       // One SaveChanges writes all Added and Modified rows together. An exception
                       // earlier in the loop means none of them are saved, while quota and
                       // invited-flag updates already run on the connection stay in place.
                       context.SaveChanges();
                    connection.Close();
                }
            
        }

        /// <summary>
        /// No IS_ACTIVE filter is applied to the booking or the plans here, so details still
        /// resolve for bookings that were already cancelled or soft-deleted.
        /// </summary>
        public async Task<ThongTinDoiTuongMoiTiem> CovidGetThongTinMoiTiem(decimal DanhSachTreTiemID)
        {

            // Opens its own connection; the context is not used for this read.
            using (IDbConnection connection = this.GetDbConnection())
            {

                connection.Open();


                // Selects only the fields the cancellation builders use: name, facility, contact,
                // CoSoId and the two date forms. GioHenTiem, TenKhangNguyen and DaiLyID are not
                // selected and stay at their defaults.
                var sql = @"SELECT d.HO_TEN AS HoTen, c.TENCOSO AS TenCoSo, c.coso_id CoSoId, 
                                    c.DIENTHOAI AS DienThoaiLienHe,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'DD/MM/YYYY')
                                        ELSE
                                            TO_CHAR (kct.ngay_du_dinh_tiem, 'DD/MM/YYYY')
                                    END)
                                        AS NgayHenTiem,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            dstt.NGAY_GIO_HEN_TIEM
                                        ELSE
                                            kct.ngay_du_dinh_tiem
                                    END)
                                        NgayDuDinhTiem,
                                    dstt.DANH_SACH_TRE_TIEM_ID DanhSachTreTiemID
                                FROM danh_sach_tre_tiem dstt
                                    JOIN ke_hoach_tiem_chi_tiet kct
                                        ON   dstt.ke_hoach_tiem_chi_tiet_id =
                                                kct.ke_hoach_tiem_chi_tiet_id
                                    JOIN ke_hoach_tiem kht
                                        ON    kht.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                    JOIN cosotiemchung c ON c.coso_id = kht.co_so_id AND c.is_active = 0
                                    JOIN doi_tuong_2 d ON dstt.doi_tuong_id = d.doi_tuong_2_id
                                WHERE    dstt.DANH_SACH_TRE_TIEM_ID = :DANH_SACH_TRE_TIEM_ID";

                var args = new DynamicParameters();
                args.Add("DANH_SACH_TRE_TIEM_ID", DanhSachTreTiemID);
                
                // Returns null when the id matches no booking or the facility is inactive.
                var result = await connection.QueryFirstOrDefaultAsync<ThongTinDoiTuongMoiTiem>(sql, args);
                connection.Close();
                return result;

            }
        }

        /// <summary>
        /// Like CovidGetThongTinMoiTiem, this reads nutrition bookings without IS_ACTIVE filters.
        /// The date falls back to the plan's start day.
        /// </summary>
        public async Task<ThongTinDoiTuongMoiTiem> CovidGetThongTinMoiUong(decimal DanhSachTreTiemID)
        {

            // Opens its own connection for this one read.
            using (IDbConnection connection = GetDbConnection())
            {

                connection.Open();

                // Same shape as CovidGetThongTinMoiTiem but read from the nutrition tables.
                // DanhSachTreTiemID carries the nutrition booking id, and only the facility must
                // be active.
                var sql = @"SELECT d.HO_TEN AS HoTen,
                              c.TENCOSO     AS TenCoSo,
                              c.coso_id CoSoId,
                              c.DIENTHOAI AS DienThoaiLienHe,
                              (
                              CASE
                                WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                THEN TO_CHAR(dstt.NGAY_GIO_HEN_TIEM, 'DD/MM/YYYY')
                                ELSE TO_CHAR(kh.NGAY_BAT_DAU, 'DD/MM/YYYY')
                              END) AS NgayHenTiem,
                              (
                              CASE
                                WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                THEN dstt.NGAY_GIO_HEN_TIEM
                              ELSE kh.NGAY_BAT_DAU
                              END) NgayDuDinhTiem,
                              dstt.DANH_SACH_TRE_DINH_DUONG_ID DanhSachTreTiemID
                            FROM DANH_SACH_TRE_DINH_DUONG dstt
                            JOIN KE_HOACH_DINH_DUONG kh
                            ON kh.KE_HOACH_DINH_DUONG_ID = dstt.KE_HOACH_DINH_DUONG_ID
                            JOIN cosotiemchung c
                            ON c.coso_id    = kh.co_so_id
                            AND c.is_active = 0
                            JOIN doi_tuong_2 d
                            ON dstt.doi_tuong_id             = d.doi_tuong_2_id
                            WHERE dstt.DANH_SACH_TRE_DINH_DUONG_ID = :DANH_SACH_TRE_DINH_DUONG_ID ";

                var args = new DynamicParameters();
                args.Add("DANH_SACH_TRE_DINH_DUONG_ID", DanhSachTreTiemID);
                // Returns null when the id matches no nutrition booking or its facility is
                // inactive.
                var result = await connection.QueryFirstOrDefaultAsync<ThongTinDoiTuongMoiTiem>(sql, args);
                connection.Close();
                return result;

            }
        }

        /// <summary>
        /// Loads details for a reschedule message for one active booking. Only data is returned: no
        /// template text is built and DaiLyID is not set.
        /// </summary>
        public async Task<ThongTinDoiTuongMoiTiem> CovidGetNoiDungChuyenLichTiem(decimal DanhSachTreTiemID)
        {
            // c.tencoso has no alias, but Dapper matches columns to properties without regard to
            // case, so it still fills TenCoSo. GioHenTiem is null for any THOI_GIAN_TIEM other
            // than 1 or 2.
            using (IDbConnection connection = GetDbConnection())
            {
                // The time here comes only from THOI_GIAN_TIEM, where 1 means morning and 2
                // afternoon. A custom booked time is not used, and the date is always the plan
                // day.
                var sql = @"SELECT (SELECT listagg(TO_CHAR(khang_nguyen), ',') within GROUP (
                                        ORDER BY ten_vacxin)
                                        FROM vacxin_2
                                        WHERE vacxin_id IN
                                        (SELECT vacxin_id
                                        FROM danh_sach_vacxin_tiem
                                        WHERE ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                                        )
                                        ) as TenKhangNguyen,
                                        d.ho_ten as HoTen,
                                        c.tencoso, c.coso_id CoSoId,
                                         (
                                            CASE
                                            WHEN thoi_gian_tiem = 1
                                            THEN 'Buổi sáng'
                                            WHEN thoi_gian_tiem = 2
                                            THEN 'Buổi chiều'
                                            END ) as GioHenTiem, 
                                        TO_CHAR(kct.ngay_du_dinh_tiem,'DD/MM/YYYY') NgayHenTiem,
                                        kct.ngay_du_dinh_tiem NgayDuDinhTiem,
                                        dstt.DANH_SACH_TRE_TIEM_ID DanhSachTreTiemID
                                    FROM ke_hoach_tiem k
                                    JOIN cosotiemchung c
                                    ON k.co_so_id = c.coso_id
                                    JOIN ke_hoach_tiem_chi_tiet kct
                                    ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                    JOIN danh_sach_tre_tiem dstt
                                    ON dstt.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                                    JOIN doi_tuong_2 d
                                    ON dstt.doi_tuong_id           = d.doi_tuong_2_id
                                    WHERE dstt.IS_ACTIVE           = 0
                                    AND k.is_active                = 0
                                    AND kct.is_active              = 0
                                    AND c.is_active                = 0
                                    AND dstt.DANH_SACH_TRE_TIEM_ID = :DANH_SACH_TRE_TIEM_ID";
                // Only the booking id is bound; this SQL uses no HenTiem parameters.
                var args = new DynamicParameters();
                args.Add("DANH_SACH_TRE_TIEM_ID", DanhSachTreTiemID);

                connection.Open();
                // At most one row comes back, since the booking id picks one booking and the
                // vaccine list is a scalar subquery.
                var result = await connection.QueryFirstOrDefaultAsync<ThongTinDoiTuongMoiTiem>(sql, args);
                connection.Close();
                return result;
            }
        }
        /// <summary>
        /// The plan day is returned under the name ngay_gio_hen_tiem so it maps onto the result
        /// object. Only bookings not yet invited are included.
        /// </summary>
        public List<DoiTuongMoiTiemBO> CovidGetDsDoiTuongDkdvTrongKeHoach(decimal KeHoachTiemId)
        {
            // DISTINCT collapses a booking that has several qualifying registrations with the same
            // phone; different phones give separate rows. KHOA is not checked here, unlike
            // CovidKiemTraDoituongDangKyDichVu.
            string sqlQuery = @"select distinct dstt.danh_sach_tre_tiem_id ,
                                    dvdk.dien_thoai_nhan_tin,  kct.ngay_du_dinh_tiem as ngay_gio_hen_tiem
                           from danh_sach_tre_tiem dstt
                           join ke_hoach_tiem_chi_tiet kct on dstt.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id and kct.is_active = 0
                           join dich_vu_dang_ky dvdk on dstt.doi_tuong_id  = dvdk.doi_tuong_id
                           and dvdk.is_active   = 0
                           and dvdk.so_tin_nhan_con_lai > 0
                           and (dvdk.ngay_het_han      is null
                               or trunc(dvdk.ngay_het_han) >= sysdate)
                           where dstt.is_active     = 0
                           and (dstt.da_moi_tiem   is null or dstt.da_moi_tiem      = 0)
                           and kct.ke_hoach_tiem_id = :keHoachTiemId";
            // Opens a connection for this synchronous read and closes it before returning.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var args = new DynamicParameters();
                args.Add("keHoachTiemId", KeHoachTiemId);
                // The plan-day column fills the result's appointment-time property by name.
                var result = connection.Query<DoiTuongMoiTiemBO>(sqlQuery, args).ToList();
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Lists every active booking in the plan, whether or not the person has an SMS
        /// registration. No phone number is returned. Each row's text is built afterwards, one
        /// template lookup per row.
        /// </summary>
        public async Task<List<ThongTinDoiTuongMoiTiem>> CovidGetTinNhanMoiTiemTheoKeHoach(decimal KeHoachTiemId)
        {
            // Filled by the query below and then enriched row by row with template text.
            List<ThongTinDoiTuongMoiTiem> result = null;
            // Joins doi_tuong_2_covid rather than the doi_tuong_2 used by the other queries, and
            // requires the person row to be active. No phone number and no agent id are selected.
            using (IDbConnection connection = this.GetDbConnection())
            {
                // Câu query
                StringBuilder strSql = new StringBuilder();
                //covid
                strSql.Append(@"SELECT d.HO_TEN AS HoTen,
                                    (CASE
                                        WHEN kht.DIA_DIEM_TIEM IS NOT NULL
                                        THEN
                                            kht.DIA_DIEM_TIEM
                                        ELSE
                                            c.TENCOSO
                                    END)
                                        AS DiaDiemTiem,
                                    c.TENCOSO AS TenCoSo,
                                    c.DIENTHOAI AS DienThoaiLienHe,
                                    (SELECT LISTAGG (TO_CHAR (khang_nguyen), ',')
                                                WITHIN GROUP (ORDER BY ten_vacxin)
                                        FROM vacxin_2
                                        WHERE vacxin_id IN
                                                (SELECT vacxin_id
                                                    FROM danh_sach_vacxin_tiem
                                                WHERE ke_hoach_tiem_chi_tiet_id =
                                                            kct.ke_hoach_tiem_chi_tiet_id))
                                        AS TenKhangNguyen,
                                    (CASE
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiSang
                                        THEN
                                            'Buổi sáng'
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiChieu
                                        THEN
                                            'Buổi chiều'
                                        WHEN LOAI_GIO_HEN_TIEM = :CaNgay
                                        THEN
                                            ''
                                        WHEN LOAI_GIO_HEN_TIEM = :Gio
                                        THEN
                                            TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'HH24""h""MI')
                                        ELSE
                                            (CASE
                                                WHEN THOI_GIAN_TIEM = 1 THEN 'Buổi Sáng,'
                                                WHEN THOI_GIAN_TIEM = 2 THEN 'Buổi Chiều,'
                                                ELSE ''
                                            END)
                                    END)
                                        AS GioHenTiem,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'DD/MM/YYYY')
                                        ELSE
                                            TO_CHAR (kct.ngay_du_dinh_tiem, 'DD/MM/YYYY')
                                    END)
                                        AS NgayHenTiem,
                                    -- dvdk.DIEN_THOAI_NHAN_TIN SoDienThoai,
                                    dstt.DOI_TUONG_ID DoiTuongID,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            dstt.NGAY_GIO_HEN_TIEM
                                        ELSE
                                            kct.ngay_du_dinh_tiem
                                    END)
                                        NgayDuDinhTiem,
                                    dstt.DANH_SACH_TRE_TIEM_ID DanhSachTreTiemID
                                    --, dvdk.DAI_LY_ID DaiLyID
                                FROM danh_sach_tre_tiem dstt
                                    JOIN ke_hoach_tiem_chi_tiet kct
                                        ON (    kct.is_active = 0
                                            AND dstt.ke_hoach_tiem_chi_tiet_id =
                                                    kct.ke_hoach_tiem_chi_tiet_id)
                                    JOIN ke_hoach_tiem kht
                                        ON (    kht.is_active = 0
                                            AND kht.ke_hoach_tiem_id = kct.ke_hoach_tiem_id)
                                    JOIN cosotiemchung c
                                        ON (kht.co_so_id = c.coso_id AND c.is_active = 0)
                                    JOIN doi_tuong_2_covid d
                                        ON dstt.doi_tuong_id = d.doi_tuong_2_id AND d.is_active = 0
                                    --JOIN dich_vu_dang_ky dvdk
                                    --    ON     dvdk.is_active = 0
                                    --        AND dvdk.so_tin_nhan_con_lai > 0
                                    --        AND (   dvdk.ngay_het_han IS NULL
                                    --            OR TRUNC (dvdk.ngay_het_han) >= SYSDATE)
                                    --        AND dvdk.doi_tuong_id = dstt.doi_tuong_id
                                WHERE dstt.is_active = 0 AND kct.ke_hoach_tiem_id = :ke_hoach_tiem_id");

                // The connection is opened after the SQL is built; the HenTiem binds match the
                // GioHenTiem CASE.
                connection.Open();
                // Câu lệnh
                var args = new DynamicParameters();
                args.Add("ke_hoach_tiem_id", KeHoachTiemId);
                args.Add("BuoiSang", (short) HenTiem.BUOISANG);
                args.Add("BuoiChieu", (short) HenTiem.BUOICHIEU);
                args.Add("CaNgay", (short) HenTiem.CANGAY);
                args.Add("Gio", (short)HenTiem.GIO);
                // Thực hiện và trả về kết quả
                result = connection.Query<ThongTinDoiTuongMoiTiem>(strSql.ToString(), args).ToList();
                connection.Close();
            }

            // An empty result skips template building and is returned as an empty list.
            if (result != null && result.Count > 0)
            {
                foreach (var item in result)
                {
                    // DaiLyID is not selected by this query, so each template lookup uses whatever
                    // the property holds by default.
                    item.NoiDung = await this.CovidGetNoiDungMoiTiem(item);
                }
            }

            // Each row has NoiDung filled; SoDienThoai stays unset because the query does not
            // select it.
            return result;
        }

        /// <summary>
        /// Only registrations whose service has UONG_VITAMIN_A = 1 are included. A person with
        /// several matching registrations appears once per registration.
        /// </summary>
        public async Task<List<ThongTinDoiTuongMoiTiem>> CovidGetTinNhanMoiUongTheoKeHoach(decimal KeHoachDinhDuongId)
        {
            // Filled by the query below, then each row gets its nutrition invitation text.
            List<ThongTinDoiTuongMoiTiem> result = null;
            using (IDbConnection connection = this.GetDbConnection())
            {
                // Câu query
                StringBuilder strSql = new StringBuilder();
                // Joins the nutrition plan, facility, person, usable registrations and their
                // service. Unlike CovidGetNoiDungMoiUong_VTM_A, TenKhangNguyen is not selected, so
                // {KHANG_NGUYEN} is removed from these texts.
                strSql.Append(@" SELECT d.HO_TEN AS HoTen,
                                    d.doi_tuong_2_id as DoiTuongID,
                                      c.TENCOSO     AS TenCoSo,
                                      c.DIENTHOAI   AS DienThoaiLienHe,
                                      (
                                      CASE
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiSang
                                        THEN 'Buổi sáng'
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiChieu
                                        THEN 'Buổi chiều'
                                        WHEN LOAI_GIO_HEN_TIEM = :CaNgay
                                        THEN ''
                                        WHEN LOAI_GIO_HEN_TIEM = :Gio
                                        THEN TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'HH24""h""MI')
                                        ELSE (
                                          CASE
                                            WHEN THOI_GIAN_TIEM = 1
                                            THEN 'Buổi Sáng,'
                                            WHEN THOI_GIAN_TIEM = 2
                                            THEN 'Buổi Chiều,'
                                            ELSE ''
                                          END)
                                      END) AS GioHenTiem,
                                      (
                                      CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'DD/MM/YYYY')
                                        ELSE TO_CHAR (kh.NGAY_BAT_DAU, 'DD/MM/YYYY')
                                      END) AS NgayHenTiem,
                                      (
                                      CASE
                                        WHEN kh.DIA_DIEM IS NOT NULL
                                        THEN TO_CHAR (kh.DIA_DIEM)
                                        ELSE TO_CHAR (c.TENCOSO)
                                      END) AS DiaDiemTiem,
                                      dvdk.DIEN_THOAI_NHAN_TIN SoDienThoai,
                                      dvdk.DAI_LY_ID DaiLyID,
                                      (
                                      CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN dstt.NGAY_GIO_HEN_TIEM
                                        ELSE kh.NGAY_BAT_DAU
                                      END) NgayDuDinhTiem,
                                      dstt.DANH_SACH_TRE_DINH_DUONG_ID DanhSachTreTiemID,
                                      c.COSO_ID CoSoId
                                    FROM DANH_SACH_TRE_DINH_DUONG dstt
                                    JOIN KE_HOACH_DINH_DUONG kh
                                    ON kh.is_active                   = 0
                                    AND dstt.KE_HOACH_DINH_DUONG_ID = kh.KE_HOACH_DINH_DUONG_ID
                                    JOIN cosotiemchung c
                                    ON c.coso_id    = kh.CO_SO_ID
                                    AND c.is_active = 0
                                    JOIN doi_tuong_2 d
                                    ON dstt.doi_tuong_id           = d.doi_tuong_2_id
                                    JOIN dich_vu_dang_ky dvdk
                                        ON     dvdk.is_active = 0
                                            AND dvdk.so_tin_nhan_con_lai > 0
                                            AND (   dvdk.ngay_het_han IS NULL
                                                OR TRUNC (dvdk.ngay_het_han) >= SYSDATE)
                                            AND dvdk.doi_tuong_id = dstt.doi_tuong_id
                                    JOIN DICH_VU dv on dv.DICH_VU_ID = dvdk.DICH_VU_ID");
                // The WHERE clause is appended separately; UONG_VITAMIN_A = 1 on the joined
                // service limits the rows to matching registrations.
                strSql.Append( " WHERE dstt.is_active = 0 AND kh.KE_HOACH_DINH_DUONG_ID = :KE_HOACH_DINH_DUONG_ID and dv.UONG_VITAMIN_A = 1  ");
                // The HenTiem binds added next match the GioHenTiem CASE in the SQL.
                connection.Open();
                // Câu lệnh
                var args = new DynamicParameters();
                args.Add("KE_HOACH_DINH_DUONG_ID", KeHoachDinhDuongId);
                args.Add("BuoiSang", (short) HenTiem.BUOISANG);
                args.Add("BuoiChieu", (short) HenTiem.BUOICHIEU);
                args.Add("CaNgay", (short) HenTiem.CANGAY);
                args.Add("Gio", (short)HenTiem.GIO);
                // Thực hiện và trả về kết quả
                result = connection.Query<ThongTinDoiTuongMoiTiem>(strSql.ToString(), args).ToList();
                connection.Close();
            }

            // An empty result skips template building and is returned as an empty list.
            if (result != null && result.Count > 0)
            {
                foreach (var item in result)
                {
                    // DaiLyID here is the registration's agent read in SQL, not the facility's
                    // agent that CovidGetNoiDungMoiUong_VTM_A substitutes.
                    item.NoiDung = await this.CovidGetNoiDungMoiUong(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns pending invitations for one person. The plan must still be running (start day
        /// plus number of days on or after today), the booking must not yet be invited, and the
        /// session must not have started.
        /// </summary>
        public async Task<List<ThongTinDoiTuongMoiTiem>> CovidGetTinNhanMoiTiemChoDoiTuongMoiDangKy(decimal DoiTuongId)
        {
            // Filled by the query below; each row then gets its invitation text.
            List<ThongTinDoiTuongMoiTiem> result = null;
            using (IDbConnection connection = this.GetDbConnection())
            {
                // Câu query
                StringBuilder strSql = new StringBuilder();
                // One row per qualifying registration, so a person with two usable registrations
                // gets two rows for each booking. Person, plan, plan detail and facility must be
                // active.
                strSql.Append(@"SELECT d.HO_TEN AS HoTen,
                                    (CASE
                                        WHEN kht.DIA_DIEM_TIEM IS NOT NULL
                                        THEN
                                            kht.DIA_DIEM_TIEM
                                        ELSE
                                            c.TENCOSO
                                    END)
                                        AS DiaDiemTiem,
                                    c.TENCOSO AS TenCoSo,
                                    c.DIENTHOAI AS DienThoaiLienHe,
                                    (SELECT LISTAGG (TO_CHAR (khang_nguyen), ',')
                                                WITHIN GROUP (ORDER BY ten_vacxin)
                                        FROM vacxin_2
                                        WHERE vacxin_id IN
                                                (SELECT vacxin_id
                                                    FROM danh_sach_vacxin_tiem
                                                WHERE ke_hoach_tiem_chi_tiet_id =
                                                            kct.ke_hoach_tiem_chi_tiet_id))
                                        AS TenKhangNguyen,
                                    (CASE
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiSang
                                        THEN
                                            'Buổi sáng'
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiChieu
                                        THEN
                                            'Buổi chiều'
                                        WHEN LOAI_GIO_HEN_TIEM = :CaNgay
                                        THEN
                                            ''
                                        WHEN LOAI_GIO_HEN_TIEM = :Gio
                                        THEN
                                            TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'HH24""h""MI')
                                        ELSE
                                            (CASE
                                                WHEN THOI_GIAN_TIEM = 1 THEN 'Buổi Sáng,'
                                                WHEN THOI_GIAN_TIEM = 2 THEN 'Buổi Chiều,'
                                                ELSE ''
                                            END)
                                    END)
                                        AS GioHenTiem,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'DD/MM/YYYY')
                                        ELSE
                                            TO_CHAR (kct.ngay_du_dinh_tiem, 'DD/MM/YYYY')
                                    END)
                                        AS NgayHenTiem,
                                    dvdk.DIEN_THOAI_NHAN_TIN SoDienThoai,
                                    dstt.DOI_TUONG_ID DoiTuongID,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            dstt.NGAY_GIO_HEN_TIEM
                                        ELSE
                                            kct.ngay_du_dinh_tiem
                                    END)
                                        NgayDuDinhTiem,
                                    dstt.DANH_SACH_TRE_TIEM_ID DanhSachTreTiemID, dvdk.DAI_LY_ID DaiLyID
                                FROM danh_sach_tre_tiem dstt
                                    JOIN ke_hoach_tiem_chi_tiet kct
                                        ON (    kct.is_active = 0
                                            AND dstt.ke_hoach_tiem_chi_tiet_id =
                                                    kct.ke_hoach_tiem_chi_tiet_id)
                                    JOIN ke_hoach_tiem kht
                                        ON (    kht.is_active = 0
                                            AND kht.ke_hoach_tiem_id = kct.ke_hoach_tiem_id)
                                    JOIN cosotiemchung c
                                        ON (kht.co_so_id = c.coso_id AND c.is_active = 0)
                                    JOIN doi_tuong_2 d
                                        ON dstt.doi_tuong_id = d.doi_tuong_2_id AND d.is_active = 0
                                    JOIN dich_vu_dang_ky dvdk
                                        ON     dvdk.is_active = 0
                                            AND dvdk.so_tin_nhan_con_lai > 0
                                            AND (   dvdk.ngay_het_han IS NULL
                                                OR TRUNC (dvdk.ngay_het_han) >= SYSDATE)
                                            AND dvdk.doi_tuong_id = dstt.doi_tuong_id");
                // With a start day D and 3 days, the plan qualifies while D + 3 >= today.
                strSql.Append(@" WHERE dstt.is_active = 0 AND kht.ngay_bat_dau + kht.so_ngay_tiem >= trunc(sysdate) 
                                    AND dstt.doi_tuong_id = :DoiTuongId AND (dstt.da_moi_tiem IS NULL OR dstt.da_moi_tiem = 0) 
                                    AND (dstt.trang_thai IS NULL OR dstt.trang_thai = :TrangThaiChuaBatDau)");
                // Câu lệnh
                var args = new DynamicParameters();
                // The four HenTiem binds match the GioHenTiem CASE in the SQL.
                args.Add("BuoiSang", (short) HenTiem.BUOISANG);
                args.Add("BuoiChieu", (short) HenTiem.BUOICHIEU);
                args.Add("CaNgay", (short) HenTiem.CANGAY);
                args.Add("Gio", (short)HenTiem.GIO);
                // The person id limits every row to this one person.
                args.Add("DoiTuongId", DoiTuongId);
                // A null session status also counts as not started.
                args.Add("TrangThaiChuaBatDau", (short)TrangThaiBuoiTiem.CHUA_BAT_DAU);
                // Thực hiện và trả về kết quả
                result = connection.Query<ThongTinDoiTuongMoiTiem>(strSql.ToString(), args).ToList();
                connection.Close();
            }

            // An empty result is returned as an empty list without any template lookup.
            if (result != null && result.Count > 0)
            {
                foreach (var item in result)
                {
                    // The template is chosen by the registration's DAI_LY_ID from the SQL.
                    item.NoiDung = await this.CovidGetNoiDungMoiTiem(item);
                }
            }

            return result;
        }


        /// <summary>
        /// Charges one message against the person's registrations after a successful send, on the
        /// caller's connection. Example: with two matching registrations expiring in 10 and 30
        /// days, the 10-day one loses one message.
        /// </summary>
        public async Task<int> CovidTruSoTinNhanConLaiSauKhiGuiTin(DbConnection connection, decimal doiTuongId, int dichVuId, string sdtNhanTin)
        {
            // Takes one message off exactly one registration: the active, unexpired one with quota
            // left whose expiry comes first. ROWNUM = 1 sits outside the ordered subquery, so it
            // picks the first row after sorting, not an arbitrary one. In an ascending Oracle sort
            // NULL expiries come last, so a registration with no expiry is used only when no dated
            // one matches. If no registration matches, the subquery yields no row and nothing is
            // updated.
            string sql = @"UPDATE DICH_VU_DANG_KY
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
            // Parameters bind by name to the placeholders in the UPDATE and its subquery.
            var parameters = new DynamicParameters();
            // The person id limits the candidate registrations to this person.
            parameters.Add("doiTuongId", doiTuongId);
            // The service id is bound twice, once for the "-1 means any service" test and once for
            // the equality, so both placeholders get the same value.
            parameters.Add("dichVuId1", dichVuId);
            parameters.Add("dichVuId2", dichVuId);
            // The number must equal DIEN_THOAI_NHAN_TIN exactly; the sending loop passes the
            // trimmed number stored on the message row.
            parameters.Add("soDienThoai", sdtNhanTin);

            // Returns the number of rows updated: 1 when a registration was charged, 0 when none
            // qualified.
            return await connection.ExecuteAsync(sql, parameters);
        }

        /// <summary>
        /// Runs on the caller's connection and opens or closes nothing, so the connection must
        /// already be open.
        /// </summary>
        public void CovidCapNhatTrangThaiDaMoiTiem(DbConnection connection, decimal DanhSachTreTiemID, Int16 TrangThai)
        {
            // Câu query
            StringBuilder strWhere = new StringBuilder();
            // Same UPDATE as CovidSetTrangThaiDaMoiTiem, issued on the caller's connection instead
            // of a new one.
            strWhere.Append("UPDATE DANH_SACH_TRE_TIEM ");
            strWhere.Append("SET DA_MOI_TIEM              = :TrangThai, ");
            strWhere.Append("  THOI_GIAN_MOI_TIEM         = SYSDATE ");
            // An inactive or unknown booking id updates nothing and raises no error.
            strWhere.Append("WHERE IS_ACTIVE = 0 " + " AND " + " DANH_SACH_TRE_TIEM_ID = :danhSachTreTiemId");

            // Biến
            var args = new DynamicParameters();
            args.Add("TrangThai", TrangThai);
            // TrangThai is written as given; the sending loop passes 1 after a successful send.
            args.Add("danhSachTreTiemId", DanhSachTreTiemID);

            // Thực thi
            connection.Execute(strWhere.ToString(), args);
        }
        /// <summary>
        /// Same check as the other overload, but it reuses an open connection supplied by the
        /// caller.
        /// </summary>
        public int CovidKiemTraDoituongDangKyDichVu(DbConnection connection, decimal doiTuongId, string soDienThoai)
        {
            // Identical SQL to the self-connecting overload, so the two checks should be changed
            // together to keep them consistent.
            string sql =
                $@"SELECT count(*) FROM DICH_VU_DANG_KY  
                        WHERE DOI_TUONG_ID = :DoiTuongId 
                        AND (NGAY_HET_HAN      IS NULL  OR TRUNC(NGAY_HET_HAN) >= SYSDATE)
                        AND IS_ACTIVE = {CommonConstant.STATUS_ACTIVE}  AND SO_TIN_NHAN_CON_LAI > 0 AND KHOA = {CommonConstant.KHOA_MO} AND DIEN_THOAI_NHAN_TIN = :SoDienThoai";
            // Only the person id and phone are bound; the status constants are in the text.
            var args = new DynamicParameters();
            args.Add("DoiTuongId", doiTuongId);
            args.Add("SoDienThoai", soDienThoai);

            // count(*) returns one row, so the result is 0 when nothing matches, including for a
            // null phone.
            int countResult = connection.QueryFirstOrDefault<int>(sql, args);
            return countResult;
        }
    }

}
