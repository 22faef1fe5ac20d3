/*
 * Reads and maintains a subject's vaccination history rows (LICH_SU_TIEM_2): the latest planned
 * injection date, adding, editing and soft-deleting dose records, and listing doses for one
 * antigen. Each write saves first and then awaits a renumbering call for the subject, either the
 * regular or the Covid version, so renumbering always sees the saved change. The import variants
 * wrap the entity insert and a raw SQL insert into a sync table in one database transaction and
 * renumber only after it commits. The deletions also call SoDoCoTheBusiness on the same context
 * before saving.
 */
using Model;
using Model.TCMR;
using Business;
using Business.CommonBusiness;
using DAL;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Dynamic;
using System.Data;
using Dapper;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Lấy ngày dự định tiêm gần nhất của đối tượng
        /// </summary>
        /// <param name="DoiTuongID"></param>
        /// <returns></returns>
        public DateTime? GetNgayHenTiemGanNhat(decimal DoiTuongID)
        {
            var _DoiTuongID = DoiTuongID;
            // Joins the subject's active schedule rows to their active plan-detail rows and sorts
            // newest planned date first, loading the whole list.
            List<KE_HOACH_TIEM_CHI_TIET> khct = (from dstt in context.DANH_SACH_TRE_TIEM
                                                 join kct in context.KE_HOACH_TIEM_CHI_TIET on dstt.KE_HOACH_TIEM_CHI_TIET_ID equals kct.KE_HOACH_TIEM_CHI_TIET_ID
                                                 where (dstt.DOI_TUONG_ID == _DoiTuongID
                                                 && dstt.IS_ACTIVE == (decimal)ACTIVE.NORMAL
                                                 && kct.IS_ACTIVE == (int)ACTIVE.NORMAL)
                                                 select kct
                                        ).OrderByDescending(o => o.NGAY_DU_DINH_TIEM).ToList();

            // An empty list means the subject has no active plan entry, so the caller gets null.
            if (khct == null || khct.ToList().Count == 0)

            {
                return null;
            }

            // After the descending sort the first row holds the latest date; planned dates of 1
            // March and 15 March return 15 March.
            return khct.FirstOrDefault().NGAY_DU_DINH_TIEM;
        }

        /// <summary>
        /// Them lich su mui tiem 28/08/2019
        /// </summary>
        /// <param name="lichSuTiem"></param>
        /// <returns></returns>
        public async Task ThemLichSuMuiTiem(LICH_SU_TIEM_2 lichSuTiem)
        {
            // The record is saved before renumbering; if DOI_TUONG_ID is null, .Value throws after
            // the row is already saved.
            this.repository.Insert(lichSuTiem);
            this.repository.Save();
            await this.CapNhatThuTuMuiTiem_LichSuTiemKhangNguyen_TCDD(lichSuTiem.DOI_TUONG_ID.Value);
        }

        /// <summary>
        /// Covid - Them lich su mui tiem 03/12/2020
        /// </summary>
        /// <param name="lichSuTiem"></param>
        /// <returns></returns>
        public async Task Covid_ThemLichSuMuiTiem(LICH_SU_TIEM_2 lichSuTiem)
        {
            // Same order as the regular add, but it uses the Covid renumbering.
            this.repository.Insert(lichSuTiem);
            this.repository.Save();
            await this.CovidCapNhatThuTuMuiTiem_LichSuTiemKhangNguyen_TCDD(lichSuTiem.DOI_TUONG_ID.Value);
        }

        /// <summary>
        /// Covid - Them lich su mui tiem import 09/12/2020
        /// </summary>
        /// <param name="lichSuTiem"></param>
        /// <returns></returns>
        public async Task Covid_ThemLichSuMuiTiem_Import(LICH_SU_TIEM_2 lichSuTiem, UserInfoBO userInfo)
        {
            // The transaction covers the entity insert and the sync-table insert, so a failure in
            // either leaves neither committed.
            using (DbContextTransaction tran = context.Database.BeginTransaction())
            {
                try
                {
                    this.repository.Insert(lichSuTiem);
                    // The sync row reads LICH_SU_TIEM_ID after this Save, so it gets the key the
                    // record holds once it is saved.
                    this.repository.Save();

                    //thêm vào bảng đồng bộ hssk
                    var sql1 = "insert into lich_su_tiem_cv_sync_hssk(lich_su_tiem_2_id, doi_tuong_2_id, co_so_id, ngay_tiem, so_lan_gui)\r\n" +
                               "values(:lich_su_tiem_2_id, :doi_tuong_2_id, :co_so_id, :ngay_tiem, :so_lan_gui)\r\n";

                    // Names match the colon placeholders in the SQL. so_lan_gui starts at 0, and
                    // the facility comes from the user's CoSoTiemID.
                    DynamicParameters parameters = new DynamicParameters();
                    parameters.Add("lich_su_tiem_2_id", lichSuTiem.LICH_SU_TIEM_ID);
                    parameters.Add("doi_tuong_2_id", lichSuTiem.DOI_TUONG_ID);
                    parameters.Add("co_so_id", userInfo.CoSoTiemID);
                    parameters.Add("ngay_tiem", lichSuTiem.NGAY_TIEM);
                    parameters.Add("so_lan_gui", 0);

                    // A failure here goes to the catch, which rolls back the entity insert as
                    // well.
                    this.Execute(sql1, parameters);

                    tran.Commit();
                }
                catch
                {
                    // Rolls back and rethrows the original exception, so the renumbering below is
                    // skipped.
                    tran.Rollback();
                    throw;
                }
            }

            // Renumbering runs outside the transaction and only after a commit; a null
            // DOI_TUONG_ID throws here.
            await this.CovidCapNhatThuTuMuiTiem_LichSuTiemKhangNguyen_TCDD((decimal)lichSuTiem.DOI_TUONG_ID);
        }

        /// <summary>
        /// Same steps as the other import overload, but the facility id is passed in directly
        /// instead of read from user info.
        /// </summary>
        public async Task Covid_ThemLichSuMuiTiem_Import(LICH_SU_TIEM_2 lichSuTiem, int CoSoTiemID)
        {
            using (DbContextTransaction tran = context.Database.BeginTransaction())
            {
                try
                {
                    this.repository.Insert(lichSuTiem);
                    this.repository.Save();

                    //thêm vào bảng đồng bộ hssk
                    var sql1 = "insert into lich_su_tiem_cv_sync_hssk(lich_su_tiem_2_id, doi_tuong_2_id, co_so_id, ngay_tiem, so_lan_gui)\r\n" +
                               "values(:lich_su_tiem_2_id, :doi_tuong_2_id, :co_so_id, :ngay_tiem, :so_lan_gui)\r\n";

                    DynamicParameters parameters = new DynamicParameters();
                    parameters.Add("lich_su_tiem_2_id", lichSuTiem.LICH_SU_TIEM_ID);
                    parameters.Add("doi_tuong_2_id", lichSuTiem.DOI_TUONG_ID);
                    // The caller's facility id goes into the sync row.
                    parameters.Add("co_so_id", CoSoTiemID);
                    parameters.Add("ngay_tiem", lichSuTiem.NGAY_TIEM);
                    parameters.Add("so_lan_gui", 0);

                    this.Execute(sql1, parameters);

                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }

            // Runs only after the insert was committed.
            await this.CovidCapNhatThuTuMuiTiem_LichSuTiemKhangNguyen_TCDD((decimal)lichSuTiem.DOI_TUONG_ID);
        }

        /// <summary>
        /// Sửa lich su mui tiem 28/08/2019
        /// </summary>
        /// <param name="lichSuTiem"></param>
        /// <returns></returns>
        public async Task CapNhatLichSuMuiTiem(LICH_SU_TIEM_2 lichSuTiem)
        {
            this.repository.Update(lichSuTiem);
            this.repository.Save();
            // The (int) cast throws if DOI_TUONG_ID is null, drops any fraction, and throws
            // OverflowException beyond the int range.
            await this.CapNhatThuTuMuiTiem_LichSuTiemKhangNguyen_TCDD((int)lichSuTiem.DOI_TUONG_ID);
        }

        /// <summary>
        /// 28/05/2019
        /// </summary>
        /// <param name="lichSuTiemId"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public async Task<LICH_SU_TIEM_2> XoaMuiTiem(decimal lichSuTiemId, decimal userID)
        {
            // If the lookup returns null, the next line throws before anything changes.
            var lichSuTiem = this.GetLichSuTiemById(lichSuTiemId);

            lichSuTiem.NGUOI_SUA = userID;
            lichSuTiem.NGAY_SUA = DateTime.Now;
            // Soft delete: the row stays in the table, marked deleted, with the editing user and
            // time.
            lichSuTiem.IS_ACTIVE = (short)ACTIVE.DELETED;

            SoDoCoTheBusiness sdct = new SoDoCoTheBusiness(context);

            // Clears the subject's SoDoCoThe data through a helper on the same context before this
            // record is saved.
            sdct.XoaSoDoCoTheSoSinh((decimal)lichSuTiem.DOI_TUONG_ID);

            this.Update(lichSuTiem);
            this.Save();

            // Renumbering runs after the save, so the deleted dose is seen with its deleted mark;
            // the updated entity is returned.
            await this.CapNhatThuTuMuiTiem_LichSuTiemKhangNguyen_TCDD((int)lichSuTiem.DOI_TUONG_ID);

            return lichSuTiem;
        }

        /// <summary>
        /// Covid - 03/12/2020
        /// </summary>
        /// <param name="lichSuTiemId"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public async Task<LICH_SU_TIEM_2> CovidXoaMuiTiem(decimal lichSuTiemId, decimal userID)
        {
            // Same steps as XoaMuiTiem, but it finishes with the Covid renumbering.
            var lichSuTiem = this.GetLichSuTiemById(lichSuTiemId);

            lichSuTiem.NGUOI_SUA = userID;
            lichSuTiem.NGAY_SUA = DateTime.Now;
            lichSuTiem.IS_ACTIVE = (short)ACTIVE.DELETED;

            SoDoCoTheBusiness sdct = new SoDoCoTheBusiness(context);

            sdct.XoaSoDoCoTheSoSinh((decimal)lichSuTiem.DOI_TUONG_ID);

            this.Update(lichSuTiem);
            this.Save();

            await this.CovidCapNhatThuTuMuiTiem_LichSuTiemKhangNguyen_TCDD((int)lichSuTiem.DOI_TUONG_ID);

            return lichSuTiem;
        }

        /// <summary>
        /// Lấy list mui tiem thep khang nguyen
        /// </summary>
        /// <param name="DoiTuongID"></param>
        /// <param name="VacXinID"></param>
        /// <param name="KhangNguyenID"></param>
        /// <returns></returns>
        public List<LICH_SU_TIEM_2> GetListLichSuTiemKhangNguyen(decimal DoiTuongID, int VacXinID, int KhangNguyenID)
        {
            var _KhangNguyenID = KhangNguyenID;
            var _DoiTuongID = DoiTuongID;
            // Collects the ids of every active vaccine linked to the antigen; a vaccine with
            // several antigens can match several antigen ids.
            List<int> listVacXinID = (from vxkn in context.VACXIN_KHANG_NGUYEN
                                      where vxkn.IS_ACTIVE == (decimal)ACTIVE.NORMAL
                                      && vxkn.KHANG_NGUYEN_ID == _KhangNguyenID
                                      select vxkn.VACXIN_ID
                        ).ToList();

            // Keeps active doses of the subject whose VGBSS_24H is null, whose TRANG_THAI_MUI_TIEM
            // is 2 and whose vaccine is in the list, newest first. An empty vaccine list gives an
            // empty result.
            List<LICH_SU_TIEM_2> lst_return = (from lst in context.LICH_SU_TIEM_2
                                               where lst.IS_ACTIVE == (int)ACTIVE.NORMAL
                                               && lst.DOI_TUONG_ID == _DoiTuongID
                                               && lst.VGBSS_24H == null
                                               && lst.TRANG_THAI_MUI_TIEM == 2
                                               && listVacXinID.Contains((int)lst.VACXIN_ID)
                                               select lst
                        ).OrderByDescending(p => p.NGAY_TIEM).ToList();

            return lst_return;
        }

    }
}
