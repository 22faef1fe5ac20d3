/*
 * Soft-delete maintenance for vaccination plans (KE_HOACH_TIEM) on an Oracle database, where every
 * query here treats rows with IS_ACTIVE = 0 as current and the writes move rows to IS_ACTIVE = 1.
 * The two reset methods walk the records under one plan id in a fixed order: intake, screening and
 * injection rows by plan, then follow-up rows and their children by follow-up id, then shot
 * history through LichSuTiem2Business, and last the plan's child-list statuses. Helper businesses
 * are built on the same context as this class. XuLyXoaKeHoachTiem flips a plan and its dependent
 * rows inside one ADO.NET transaction and reports which child-list rows it flipped. The remaining
 * methods are date-filtered lookups, plus a pair that lists and bulk-flips active plans of type 1
 * or 2 that have no active detail row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using Dapper;
using AutoMapper;
using System.Data;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using Business.CommonBusiness;
using Business.Exceptions;
using Business.Business;
using System.Web;
using System.Net.Http;
using DAL;
using System.Transactions;
using log4net;
using System.Data.Common;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Moves everything recorded against plan KE_HOACH_TIEM_ID from IS_ACTIVE 0 to 1, and puts
        /// the plan's qualifying child-list rows back to TRANG_THAI 0. userId is stamped as
        /// NGUOI_SUA only on rows saved through entity objects; the plain UPDATE statements change
        /// only IS_ACTIVE. No transaction is opened in this method, so whether the steps succeed or
        /// fail together depends on the caller and on how Execute and Save commit.
        /// </summary>
        public void CapNhatDuLieu_ResetKeHoachTiem(decimal KE_HOACH_TIEM_ID, decimal userId)
        {
            try
            {
                // The helpers receive this.context so their Save calls run against the same
                // context as the Execute and Query calls of this class.
                var TiepDonBus = new TiepDonBusiness(this.context);
                var TheoDoiSauTiemBus = new TheoDoiSauTiemBusiness(this.context);
                var LichSuTiemBus = new LichSuTiem2Business(this.context);
                var DanhSachTreTiemBus = new DanhSachTreTiemBusiness(this.context);

                // One parameter set is reused by every plan-level statement below; its name must
                // match the :pKE_HOACH_TIEM_ID placeholder in each SQL string.
                var parameters = new DynamicParameters();
                parameters.Add("pKE_HOACH_TIEM_ID", KE_HOACH_TIEM_ID);

                // The first three statements update by plan id directly. The AND IS_ACTIVE = 0
                // guard means a rerun of the reset changes no row that is already at 1.
                var sqlCommand1 = "UPDATE TIEP_DON td\r\n" +
                "                                SET td.IS_ACTIVE          = 1\r\n" +
                "                                WHERE td.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID                               \r\n" +
                "                                AND td.IS_ACTIVE = 0";
                Execute(sqlCommand1, parameters, null, null, System.Data.CommandType.Text);

                var sqlCommand2 = "UPDATE KHAM_SANG_LOC ksl\r\n" +
                "                            SET ksl.IS_ACTIVE          = 1\r\n" +
                "                            WHERE ksl.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID \r\n" +
                "                            AND ksl.IS_ACTIVE = 0";
                Execute(sqlCommand2, parameters, null, null, System.Data.CommandType.Text);

                var sqlCommand3 = "UPDATE THUC_HIEN_TIEM tht\r\n" +
                "                                    SET tht.IS_ACTIVE          = 1\r\n" +
                "                                    WHERE tht.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID\r\n" +
                "                                    AND tht.IS_ACTIVE = 0";
                Execute(sqlCommand3, parameters, null, null, System.Data.CommandType.Text);

                // Follow-up rows are loaded as objects rather than updated in SQL because each
                // row's THEO_DOI_SAU_TIEM_ID is needed to reach its reaction-history and treatment
                // rows.
                var sqlCommand4 = "select *\r\n" +
                "                                from THEO_DOI_SAU_TIEM tdst\r\n" +
                "                                where tdst.IS_ACTIVE = 0 \r\n" +
                "                                and tdst.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID ";
                // ToList reads every row before the loop body starts writing to the same table
                // through Save and Execute.
                foreach (var item in Query<THEO_DOI_SAU_TIEM>(sqlCommand4, parameters).ToList())
                {
                    if (item != null)
                    {
                        // Audit fields are set together with IS_ACTIVE so that Save persists who
                        // changed the row and when.
                        item.IS_ACTIVE = 1;
                        item.NGAY_SUA = DateTime.Now;
                        item.NGUOI_SUA = userId;
                        TheoDoiSauTiemBus.Save(item);

                        // A fresh parameter set per follow-up row carries only that row's id; both
                        // child updates below share it.
                        var xoaparameters = new DynamicParameters();
                        var sqlCommand5 = "UPDATE LICH_SU_PHAN_UNG_SAU_TIEM lspu\r\n" +
                        "                                    SET lspu.IS_ACTIVE              = 1\r\n" +
                        "                                    WHERE lspu.THEO_DOI_SAU_TIEM_ID = :pTHEO_DOI_ID\r\n" +
                        "                                    AND lspu.IS_ACTIVE             = 0";
                        xoaparameters.Add("pTHEO_DOI_ID", item.THEO_DOI_SAU_TIEM_ID);
                        Execute(sqlCommand5, xoaparameters, null, null, System.Data.CommandType.Text);

                        var sqlCommand6 = "UPDATE XU_TRI_SAU_TIEM xt\r\n" +
                        "                                    SET xt.IS_ACTIVE              = 1\r\n" +
                        "                                    WHERE xt.THEO_DOI_SAU_TIEM_ID = :pTHEO_DOI_ID\r\n" +
                        "                                    AND xt.IS_ACTIVE              = 0";
                        Execute(sqlCommand6, xoaparameters, null, null, System.Data.CommandType.Text);
                    }
                }
                // Shot-history rows are not updated here. Each LICH_SU_TIEM_ID is handed to
                // XoaMuiTiem together with userId, and what that call changes is defined in
                // LichSuTiem2Business.
                var sqlCommand7 = "SELECT *\r\n" +
                "                                FROM LICH_SU_TIEM_2 lst\r\n" +
                "                                WHERE lst.IS_ACTIVE      = 0\r\n" +
                "                                AND lst.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID ";
                foreach (var item in Query<LICH_SU_TIEM_2>(sqlCommand7, parameters).ToList())
                {
                    if (item != null)
                    {
                        LichSuTiemBus.XoaMuiTiem(item.LICH_SU_TIEM_ID, userId);
                    }
                }

                // Picks only child-list rows that are still active, hang off an active detail row
                // of this plan and have a nonzero TRANG_THAI. Rows already at 0 are skipped, so a
                // second run saves nothing. Neither the detail rows nor the child-list IS_ACTIVE
                // values are changed by this step.
                var sqlCommand8 = "select dstt.* \r\n" +
                "                                from DANH_SACH_TRE_TIEM dstt\r\n" +
                "                                join KE_HOACH_TIEM_CHI_TIET khct on dstt.KE_HOACH_TIEM_CHI_TIET_ID = khct.KE_HOACH_TIEM_CHI_TIET_ID\r\n" +
                "                                where dstt.IS_ACTIVE = 0\r\n" +
                "                                and khct.IS_ACTIVE = 0\r\n" +
                "                                and khct.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID and dstt.TRANG_THAI !=0 ";
                foreach (var item in Query<DANH_SACH_TRE_TIEM>(sqlCommand8, parameters).ToList())
                {
                    if (item != null)
                    {
                        // Example: a row with TRANG_THAI 2 is saved with TRANG_THAI 0, its
                        // IS_ACTIVE left at 0, and the current time and userId in the audit
                        // fields.
                        item.TRANG_THAI = 0;
                        item.NGAY_SUA = DateTime.Now;
                        item.NGUOI_SUA = userId;
                        DanhSachTreTiemBus.Save(item);
                    }
                }
            }
            catch (Exception)
            {
                // The catch rethrows the original exception unchanged, so callers see any database
                // or Save failure with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// Runs the same sequence with the same guards as CapNhatDuLieu_ResetKeHoachTiem, step for
        /// step. The only difference is that shot-history rows go to CovidXoaMuiTiem instead of
        /// XoaMuiTiem. Any edit to the shared steps has to be made in both methods for them to keep
        /// behaving alike.
        /// </summary>
        public void CovidCapNhatDuLieu_ResetKeHoachTiem(decimal KE_HOACH_TIEM_ID, decimal userId)
        {
            try
            {
                var TiepDonBus = new TiepDonBusiness(this.context);
                var TheoDoiSauTiemBus = new TheoDoiSauTiemBusiness(this.context);
                var LichSuTiemBus = new LichSuTiem2Business(this.context);
                var DanhSachTreTiemBus = new DanhSachTreTiemBusiness(this.context);

                var parameters = new DynamicParameters();
                parameters.Add("pKE_HOACH_TIEM_ID", KE_HOACH_TIEM_ID);

                var sqlCommand1 = "UPDATE TIEP_DON td\r\n" +
                "                                SET td.IS_ACTIVE          = 1\r\n" +
                "                                WHERE td.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID                               \r\n" +
                "                                AND td.IS_ACTIVE = 0";
                Execute(sqlCommand1, parameters, null, null, System.Data.CommandType.Text);

                var sqlCommand2 = "UPDATE KHAM_SANG_LOC ksl\r\n" +
                "                            SET ksl.IS_ACTIVE          = 1\r\n" +
                "                            WHERE ksl.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID \r\n" +
                "                            AND ksl.IS_ACTIVE = 0";
                Execute(sqlCommand2, parameters, null, null, System.Data.CommandType.Text);

                var sqlCommand3 = "UPDATE THUC_HIEN_TIEM tht\r\n" +
                "                                    SET tht.IS_ACTIVE          = 1\r\n" +
                "                                    WHERE tht.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID\r\n" +
                "                                    AND tht.IS_ACTIVE = 0";
                Execute(sqlCommand3, parameters, null, null, System.Data.CommandType.Text);

                var sqlCommand4 = "select *\r\n" +
                "                                from THEO_DOI_SAU_TIEM tdst\r\n" +
                "                                where tdst.IS_ACTIVE = 0 \r\n" +
                "                                and tdst.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID ";
                foreach (var item in Query<THEO_DOI_SAU_TIEM>(sqlCommand4, parameters).ToList())
                {
                    if (item != null)
                    {
                        item.IS_ACTIVE = 1;
                        item.NGAY_SUA = DateTime.Now;
                        item.NGUOI_SUA = userId;
                        TheoDoiSauTiemBus.Save(item);

                        var xoaparameters = new DynamicParameters();
                        var sqlCommand5 = "UPDATE LICH_SU_PHAN_UNG_SAU_TIEM lspu\r\n" +
                        "                                    SET lspu.IS_ACTIVE              = 1\r\n" +
                        "                                    WHERE lspu.THEO_DOI_SAU_TIEM_ID = :pTHEO_DOI_ID\r\n" +
                        "                                    AND lspu.IS_ACTIVE             = 0";
                        xoaparameters.Add("pTHEO_DOI_ID", item.THEO_DOI_SAU_TIEM_ID);
                        Execute(sqlCommand5, xoaparameters, null, null, System.Data.CommandType.Text);

                        var sqlCommand6 = "UPDATE XU_TRI_SAU_TIEM xt\r\n" +
                        "                                    SET xt.IS_ACTIVE              = 1\r\n" +
                        "                                    WHERE xt.THEO_DOI_SAU_TIEM_ID = :pTHEO_DOI_ID\r\n" +
                        "                                    AND xt.IS_ACTIVE              = 0";
                        Execute(sqlCommand6, xoaparameters, null, null, System.Data.CommandType.Text);
                    }
                }
                var sqlCommand7 = "SELECT *\r\n" +
                "                                FROM LICH_SU_TIEM_2 lst\r\n" +
                "                                WHERE lst.IS_ACTIVE      = 0\r\n" +
                "                                AND lst.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID ";
                foreach (var item in Query<LICH_SU_TIEM_2>(sqlCommand7, parameters).ToList())
                {
                    if (item != null)
                    {
                        // Shot rows from this plan take the CovidXoaMuiTiem path of
                        // LichSuTiem2Business.
                        LichSuTiemBus.CovidXoaMuiTiem(item.LICH_SU_TIEM_ID, userId);
                    }
                }

                var sqlCommand8 = "select dstt.* \r\n" +
                "                                from DANH_SACH_TRE_TIEM dstt\r\n" +
                "                                join KE_HOACH_TIEM_CHI_TIET khct on dstt.KE_HOACH_TIEM_CHI_TIET_ID = khct.KE_HOACH_TIEM_CHI_TIET_ID\r\n" +
                "                                where dstt.IS_ACTIVE = 0\r\n" +
                "                                and khct.IS_ACTIVE = 0\r\n" +
                "                                and khct.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID and dstt.TRANG_THAI !=0 ";
                foreach (var item in Query<DANH_SACH_TRE_TIEM>(sqlCommand8, parameters).ToList())
                {
                    if (item != null)
                    {
                        item.TRANG_THAI = 0;
                        item.NGAY_SUA = DateTime.Now;
                        item.NGUOI_SUA = userId;
                        DanhSachTreTiemBus.Save(item);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Flips plan KeHoachTiemId to IS_ACTIVE 1, together with its vaccine rows, child-list
        /// rows, detail rows, per-detail vaccine rows and session-member rows, on one new
        /// connection and transaction. It returns the ids of the child-list rows this call flipped.
        /// When anything fails, including the plan or its vaccine rows having no active row, the
        /// transaction is rolled back and null is returned.
        /// </summary>
        public List<decimal> XuLyXoaKeHoachTiem(decimal KeHoachTiemId, decimal UserId)
        {

            // Only ids whose UPDATE actually affected a row are collected, so the caller gets
            // exactly the child-list rows flipped by this call.
            var ds_danh_sach_tre_tiem_id_bi_xoa = new List<decimal>();
            // This method opens its own connection from GetDbConnection instead of using
            // this.context, which the other methods here use.
            using (IDbConnection con = GetDbConnection())
            {

                con.Open();
                IDbTransaction transaction = con.BeginTransaction();
                try
                {

                    var sqlCommand1 = @"UPDATE KE_HOACH_TIEM
                                SET IS_ACTIVE = 1, NGAY_SUA = SYSDATE, NGUOI_SUA = :nguoiSua
                                WHERE KE_HOACH_TIEM_ID = :keHoachTiemId AND IS_ACTIVE = 0";

                    // Zero affected rows means the plan id does not exist or is already at
                    // IS_ACTIVE = 1. The guard below then throws before any dependent row is
                    // touched.
                    int result = con.Execute(sqlCommand1, new
                    {
                        nguoiSua = UserId,
                        keHoachTiemId = KeHoachTiemId,
                    });
                    if (result < 1)
                    {
                        throw new UserFriendlyException("Kế hoạch tiêm không tồn tại");
                    }
                    var sqlCommand3 = @"UPDATE KE_HOACH_TIEM_VACXIN 
                                SET IS_ACTIVE  = 1
                                WHERE KE_HOACH_TIEM_ID = :keHoachTiemId  AND IS_ACTIVE = 0";
                    var resultXoaKeHoachTiemVacXin = con.Execute(sqlCommand3, new
                    {
                        keHoachTiemId = KeHoachTiemId
                    });

                    // A plan with no active KE_HOACH_TIEM_VACXIN row is rejected the same way; the
                    // catch then calls Rollback for the plan update above as well.
                    if (resultXoaKeHoachTiemVacXin < 1)
                    {
                        throw new UserFriendlyException("Kế hoạch tiêm không tồn tại");
                    }

                    // The child-list ids are read before the detail rows are flipped because the
                    // join requires khtct.IS_ACTIVE = 0. Run after the detail loop, this query
                    // would find no rows and the method would return an empty list.
                    var sqlCommand4 = @"SELECT dstt.DANH_SACH_TRE_TIEM_ID
                                    FROM DANH_SACH_TRE_TIEM dstt
                                    JOIN KE_HOACH_TIEM_CHI_TIET khtct ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID 
                                    WHERE dstt.IS_ACTIVE = 0 AND khtct.IS_ACTIVE = 0
                                    AND khtct.KE_HOACH_TIEM_ID = :keHoachTiemId ";
                    // Each child-list row gets its own UPDATE, with audit fields and the IS_ACTIVE
                    // = 0 guard, rather than one bulk statement. This lets the affected-row count
                    // show, for each id, whether that row was flipped.
                    foreach (var DanhSachTreTiemId in con.Query<decimal>(sqlCommand4,new { keHoachTiemId = KeHoachTiemId }).ToList())
                    {
                        var resultXoaDanhSachTreTiem = con.Execute(@"UPDATE DANH_SACH_TRE_TIEM
                                SET IS_ACTIVE = 1, NGAY_SUA = SYSDATE, NGUOI_SUA = :nguoiSua
                                WHERE DANH_SACH_TRE_TIEM_ID = :danhSachTreTiemId AND IS_ACTIVE = 0", new
                        {
                            nguoiSua = UserId,
                            danhSachTreTiemId = DanhSachTreTiemId,
                        });
                        // Example: if the query returns ids 10 and 11 and both updates affect one
                        // row, the returned list is [10, 11]; an id whose update affects 0 rows is
                        // left out.
                        if (resultXoaDanhSachTreTiem >= 1) ds_danh_sach_tre_tiem_id_bi_xoa.Add(DanhSachTreTiemId);
                    }
                    var sqlCommand2 = @"select *
                                from KE_HOACH_TIEM_CHI_TIET khtct
                                where khtct.IS_ACTIVE = 0 
                                and khtct.KE_HOACH_TIEM_ID = :keHoachTiemId ";
                    // Each pass sets IS_ACTIVE = 1 on every detail row of the plan, because that
                    // statement filters by plan id only. It also flips the DANH_SACH_VACXIN_TIEM
                    // rows of the current id. With three active detail rows the plan-wide update
                    // runs three times, and the later runs write the same value again.
                    foreach (var KeHoachTiemChiTietId in con.Query<decimal>(sqlCommand2,new { keHoachTiemId = KeHoachTiemId }).ToList())
                    {
                        //Xóa chi tiết Kế hoạch
                        var sqlCommand5 = @"UPDATE KE_HOACH_TIEM_CHI_TIET 
                                SET IS_ACTIVE  = 1
                                WHERE KE_HOACH_TIEM_ID = :keHoachTiemId";
                        con.Execute(sqlCommand5, new
                        {
                            keHoachTiemId = KeHoachTiemId
                        });

                        // These vaccine-list rows are keyed by detail id, not plan id, which is
                        // why they are updated inside the per-detail loop.
                        var sqlCommand6 = @"UPDATE DANH_SACH_VACXIN_TIEM 
                                    SET IS_ACTIVE = 1
                                    WHERE KE_HOACH_TIEM_CHI_TIET_ID = :keHoachTiemChiTietId";
                        con.Execute(sqlCommand6, new
                        {
                            keHoachTiemChiTietId = KeHoachTiemChiTietId
                        });
                    }
                    // Session-member rows are keyed by plan id, so they are updated once, after
                    // both loops.
                    var sqlCommand7 = @"UPDATE THANH_PHAN_BUOI_TIEM 
                                                SET IS_ACTIVE  = 1
                                                WHERE KE_HOACH_TIEM_ID = :keHoachTiemId                               
                                                AND IS_ACTIVE = 0";
                    con.Execute(sqlCommand7, new { keHoachTiemId = KeHoachTiemId });
                    // Commit is reached only after every statement above succeeded, and the id
                    // list is returned only on this path.
                    transaction.Commit();
                    con.Close();
                    return ds_danh_sach_tre_tiem_id_bi_xoa;

                }
                catch (Exception ex)
                {
                    // Any exception ends up here, including the UserFriendlyException thrown
                    // above. It is logged, Rollback is called and null is returned, so the
                    // exception's message never reaches the caller.
                    log.Error(ex);
                    transaction.Rollback();
                    con.Close();
                    return null;
                }
                finally
                {
                    con.Close();
                }
            }

        }
        /// <summary>
        /// Lists distinct KE_HOACH_TIEM_ID, XA_ID, CO_SO_ID, NGUOI_TAO combinations for active
        /// plans with LOAI_KE_HOACH 1 at an active COSOTIEMCHUNG. The plan's start day must fall in
        /// a five-day window from ngayBatDau. Each plan also needs an active child-list row whose
        /// DOI_TUONG_ID has an active DICH_VU_DANG_KY row. ngayBatDau must be DD/MM/YYYY text,
        /// because TO_DATE parses it with that mask.
        /// </summary>
        public List<KeHoachTiemCoSo> GetDsKeHoachTiemDkDvBiLoi(string ngayBatDau)
        {
            // Window example: for a start day D, TRUNC drops the time of day, so plans starting on
            // D, D+1 up to D+4 match, which is five calendar days inclusive. The same bound value
            // is used for both ends.
            var sqlCommand = @"select DISTINCT k.KE_HOACH_TIEM_ID, cs.XA_ID, k.CO_SO_ID, k.NGUOI_TAO from KE_HOACH_TIEM k
                                JOIN COSOTIEMCHUNG cs on cs.IS_ACTIVE = 0 and k.CO_SO_ID = cs.COSO_ID
                                JOIN ke_hoach_tiem_chi_tiet kct ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id and kct.IS_ACTIVE = 0
                                JOIN danh_sach_tre_tiem dstt ON dstt.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id and dstt.IS_ACTIVE = 0
                                JOIN dich_vu_dang_ky dvdk ON dstt.doi_tuong_id = dvdk.doi_tuong_id and dvdk.IS_ACTIVE = 0
                                where k.IS_ACTIVE = 0 and k.LOAI_KE_HOACH =1   and TRUNC(k.NGAY_BAT_DAU) >= TO_DATE(:ngayBatDau, 'DD/MM/YYYY')
                                    and TRUNC(k.NGAY_BAT_DAU) <= TO_DATE(:ngayBatDau, 'DD/MM/YYYY') + 4 ";
            var param = new DynamicParameters();
            param.Add("ngayBatDau", ngayBatDau);
            var list = Query<KeHoachTiemCoSo>(sqlCommand, param).ToList();
            return list;
        }
        /// <summary>
        /// Returns child-list ids for plans of type 1 whose start day is exactly ngayBatDau and
        /// whose KE_HOACH_TIEM row is already at IS_ACTIVE = 1. The detail and child-list rows
        /// under the plan must still be at 0, and the child must have an active DICH_VU_DANG_KY
        /// row. With no DISTINCT, an id repeats once for each matching DICH_VU_DANG_KY row.
        /// </summary>
        public List<decimal> GetDsTreThuocKeHoachTiemBiXoa(string ngayBatDau)
        {
            var sqlCommand = @"select dstt.danh_sach_tre_tiem_id from KE_HOACH_TIEM k
                                JOIN COSOTIEMCHUNG cs on cs.IS_ACTIVE = 0 and k.CO_SO_ID = cs.COSO_ID
                                JOIN ke_hoach_tiem_chi_tiet kct ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id and kct.IS_ACTIVE = 0
                                JOIN danh_sach_tre_tiem dstt ON dstt.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id and dstt.IS_ACTIVE = 0
                                JOIN dich_vu_dang_ky dvdk ON dstt.doi_tuong_id = dvdk.doi_tuong_id and dvdk.IS_ACTIVE = 0
                                where k.IS_ACTIVE = 1 and k.LOAI_KE_HOACH =1   and TRUNC(k.NGAY_BAT_DAU) = TO_DATE(:ngayBatDau, 'DD/MM/YYYY')";
            var param = new DynamicParameters();
            param.Add("ngayBatDau", ngayBatDau);
            var list = Query<decimal>(sqlCommand, param).ToList();
            return list;
        }
        /// <summary>
        /// For one MA_DOI_TUONG, looks up HO_TEN, the code and the creation time of an active plan
        /// starting on ngayKeHoach that reaches that code through active detail and child-list
        /// rows. The creation time is formatted as DD/MM/YYYY HH24:MI text.
        /// </summary>
        public ThongTinKeHoachModel GetNgayTaoKeHoachByMaDoiTuong(string maDoiTuong, string ngayKeHoach)
        {
            var sqlCommand = @"SELECT dt.HO_TEN TEN_DOI_TUONG, dt.MA_DOI_TUONG, TO_CHAR(kht.NGAY_TAO, 'DD/MM/YYYY HH24:MI') NGAY_TAO_KE_HOACH
                            FROM KE_HOACH_TIEM kht
                            JOIN KE_HOACH_TIEM_CHI_TIET khtct
                            ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                            JOIN DANH_SACH_TRE_TIEM dstt
                            ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                            JOIN DOI_TUONG_2 dt
                            ON dstt.DOI_TUONG_ID        = dt.DOI_TUONG_2_ID
                            WHERE kht.IS_ACTIVE         = 0
                            AND khtct.IS_ACTIVE         = 0
                            AND dstt.IS_ACTIVE          = 0
                            AND TRUNC(kht.NGAY_BAT_DAU) = TO_DATE(:ngayKeHoach, 'DD/MM/YYYY')
                            AND dt.MA_DOI_TUONG         = :maDoiTuong";
            var param = new DynamicParameters();
            param.Add("ngayKeHoach", ngayKeHoach);
            param.Add("maDoiTuong", maDoiTuong);
            // When several plans match, FirstOrDefault keeps the first row in whatever order
            // Oracle returns, since the query has no ORDER BY.
            var obj = Query<ThongTinKeHoachModel>(sqlCommand, param).FirstOrDefault();
            // No match yields an empty ThongTinKeHoachModel rather than null. Callers therefore
            // never get null, but they must recognise an empty result by its unset fields.
            if (obj == null)
            {
                obj = new ThongTinKeHoachModel();
            }
            return obj;
        }
        /// <summary>
        /// Lists active plans with LOAI_KE_HOACH 1 or 2 that have no active detail row, giving the
        /// start date as dd/mm/yyyy text plus TENTINH, TENHUYEN, TENXA and TENCOSO. The plan filter
        /// is the same as in XoaDanhSachKeHoachTiemRong. The inner joins here also drop plans
        /// without matching cosotiemchung, tinh, huyen and xa rows, which that method does not
        /// require.
        /// </summary>
        public List<KeHoachTiemRongBO> LayDanhSachKeHoachTiemRong()
        {
            var sql = @"select kht.KE_HOACH_TIEM_ID,  TO_CHAR(kht.NGAY_BAT_DAU, 'dd/mm/yyyy') NGAY_BAT_DAU, t.TENTINH, h.TENHUYEN, x.TENXA, c.TENCOSO
                                from ke_hoach_tiem kht
                                join cosotiemchung c on c.coso_id = kht.co_so_id
                                join tinh t on t.tinh_id = c.tinh_id
                                join huyen h on h.huyen_id = c.huyen_id
                                join xa x on x.xa_id = c.xa_id
                                where kht.KE_HOACH_TIEM_ID not in (select ke_hoach_tiem_id from KE_HOACH_TIEM_CHI_TIET where is_active = 0) 
                                and kht.is_active = 0 
                                and loai_ke_hoach in (1, 2)";
            return Query<KeHoachTiemRongBO>(sql).ToList();
        }
        /// <summary>
        /// Flips, in one UPDATE, every plan that matches the same filter as
        /// LayDanhSachKeHoachTiemRong, stamping userId and SYSDATE, inside a transaction on the
        /// context's database. It returns 1 after commit whatever number of rows changed, including
        /// none, and 0 when the statement fails.
        /// </summary>
        public int XoaDanhSachKeHoachTiemRong(decimal userId)
        {
            using(global::System.Data.Entity.DbContextTransaction trans = context.Database.BeginTransaction())
            {
                try
                {
                    // In the middle select, the unqualified is_Active refers to kht, the only
                    // table in that FROM. The innermost is_active belongs to
                    // KE_HOACH_TIEM_CHI_TIET.
                    string sql = "update ke_hoach_tiem " +
                                            "set is_active = 1, NGUOI_SUA = :pNGUOI_SUA, ngay_sua = sysdate " +
                                            "where ke_hoach_tiem_id in (" +
                                                 "select kht.KE_HOACH_TIEM_ID " +
                                                 "from ke_hoach_tiem kht " +
                                                 "where kht.KE_HOACH_TIEM_ID not in (select ke_hoach_tiem_id from KE_HOACH_TIEM_CHI_TIET where is_active = 0) " + 
                                                 "and is_Active = 0 " +
                                                 "and loai_ke_hoach in (1, 2)" +
                                               ")";
                    List<OracleParameter> parms = new List<OracleParameter>();
                    // pNGUOI_SUA is the only bound value and matches the :pNGUOI_SUA placeholder
                    // in the SQL above.
                    parms.Add(new OracleParameter("pNGUOI_SUA", userId));
                    var result = context.Database.ExecuteSqlCommand(sql, parms.ToArray());
                    trans.Commit();
                    return 1;
                }
                catch(Exception e)
                {
                    // The exception is discarded after rollback, so callers see only the 0 return
                    // value and no error detail.
                    trans.Rollback();
                    return 0;
                }
            }
        }

    }
}
