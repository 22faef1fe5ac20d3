/*
 * Soft-deletes, lists and groups the staff rows assigned to a vaccination plan, working through a
 * repository bound to an Entities context plus a raw Oracle SQL query. A row with IS_ACTIVE 0 is
 * live, and deleting one sets IS_ACTIVE to 1 and saves it rather than removing it. The team lookup
 * joins staff and plan rows and splits them by the VAI_TRO role code into one object.
 */
using DAL.Repository;
using Model;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Business.CommonBusiness;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System.Text;

namespace Business.Business
{
    public class ThanhPhanBuoiTiemNewBusiness : GenericBussiness<THANH_PHAN_BUOI_TIEM>
    {
        public ThanhPhanBuoiTiemNewBusiness(Model.TCMR.Entities context = null)
            : base(null)
        {
            // The base constructor receives null, and the repository is then replaced with one
            // built on the given context, which may itself be null.
            repository = new ThanhPhanBuoiTiem2Repository(context);
        }

        public decimal Save(THANH_PHAN_BUOI_TIEM tpbt)
        {
            try
            {
                // An ID of 0 marks a new row. The value returned is the entity's ID as it stands
                // after the save, so for an insert it is whatever key the save wrote back.
                if (tpbt.THANH_PHAN_BUOI_TIEM_ID == 0)
                {
                    repository.Insert(tpbt);
                }
                else
                {
                    repository.Update(tpbt);
                }
                repository.Save();
                return tpbt.THANH_PHAN_BUOI_TIEM_ID;
            }
            catch (Exception ex)
            {
                // Callers get a plain Exception that carries only the original message text.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Xóa Thành phần buổi tiêm
        /// </summary>
        public string DeletDanhSachThanhPhanBuoiTiemByKehoachtiemId(long objectId, UserInfoBO user = null)
        {
            var CheckActive = (short)1;

            string messege = string.Empty;

            try
            {
                // Only live rows (IS_ACTIVE 0) are picked up, so calling this again after a delete
                // finds nothing and returns the "none in system" message.
                var ListThanhPhanBuoiTiem = All.Where(o => o.KE_HOACH_TIEM_ID == objectId && o.IS_ACTIVE == (short)0).ToList();

                if (ListThanhPhanBuoiTiem != null && ListThanhPhanBuoiTiem.Count() > 0)
                {
                    foreach (var buoiTiem in ListThanhPhanBuoiTiem)
                    {
                        if (buoiTiem != null)
                        {
                            buoiTiem.IS_ACTIVE = CheckActive;
                            // Each row goes through Save, so each one is an Update with its own
                            // repository.Save. Rows handled before a failure stay deactivated.
                            Save(buoiTiem);
                        }
                    }

                    messege = "Xóa thành phần buổi tiêm thành công";
                }
                else
                {
                    messege = "Không có thành phần buổi tiêm nào trong hệ thống";
                }
            }
            catch (Exception ex)
            {
                // Errors are not thrown here. They are logged, and the caller only sees the error
                // message string.
                log.Error(ex.Message + "\n" + ex.StackTrace);
                messege = "Có lỗi khi xóa thành phần buổi tiêm";
            }

            return messege;
        }

        /// <summary>
        /// Lấy Ekip tiêm theo Kế hoạch tiêm
        /// </summary>
        public E_KIP_TIEM_DICH_VU GetEkipTiemByKeHoachTiem(decimal KE_HOACH_TIEM_ID)
        {
            var query = new StringBuilder();

            query.Append("SELECT cb.CAN_BO_ID, ");
            query.Append("  cb.TEN_CAN_BO, ");
            query.Append("  tpbt.VAI_TRO, ");
            query.Append("  kht.NGUOI_KY_THU_MOI ");
            query.Append("FROM THANH_PHAN_BUOI_TIEM tpbt ");
            query.Append("JOIN CAN_BO cb ");
            query.Append("ON tpbt.CAN_BO_ID = cb.CAN_BO_ID ");
            query.Append("JOIN KE_HOACH_TIEM kht ");
            query.Append("ON tpbt.KE_HOACH_TIEM_ID = kht.KE_HOACH_TIEM_ID ");
            // Staff, plan and assignment rows must all be live, or that staff member is left out
            // of the team.
            query.Append("WHERE tpbt.IS_ACTIVE     = 0 ");
            query.Append("AND cb.IS_ACTIVE         = 0 ");
            query.Append("AND kht.IS_ACTIVE        = 0 ");
            query.Append("AND kht.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID ");

            var paramList = new List<OracleParameter>();
            paramList.Add(new OracleParameter("pKE_HOACH_TIEM_ID", KE_HOACH_TIEM_ID));

            var result = context.Database.SqlQuery<CAN_BO_MODEL>(query.ToString(), paramList.ToArray()).ToList();

            var dataResult = new E_KIP_TIEM_DICH_VU();

            if (result != null && result.Count > 0)
            {
                // Role codes map as 1 lead, 2 reception, 3 screening, 4 vaccinating, 5
                // post-vaccination. For example, rows with roles [1,4,4] give one lead, two
                // vaccinating staff and empty lists for the rest. If there are no rows, an empty
                // object is returned.
                dataResult.CanBoPhuTrach = result.Where(o => o.VAI_TRO == 1).FirstOrDefault();
                dataResult.ListCanBoTiepDon = result.Where(o => o.VAI_TRO == 2).ToList();
                dataResult.ListCanBoSangLoc = result.Where(o => o.VAI_TRO == 3).ToList();
                dataResult.ListCanBoTiem = result.Where(o => o.VAI_TRO == 4).ToList();
                dataResult.ListCanBoSauTiem = result.Where(o => o.VAI_TRO == 5).ToList();

                // NGUOI_KY_THU_MOI comes from the joined plan row, so it is the same on every row
                // and the first one is enough. A value of 0 or less skips the lookup.
                var NguoiKyThuMoiID = result.FirstOrDefault().NGUOI_KY_THU_MOI;
                if (NguoiKyThuMoiID > 0)
                {
                    // This lookup does not filter on IS_ACTIVE, unlike the query above.
                    dataResult.CanBoKyThuMoi = context.CAN_BO.Where(p => p.CAN_BO_ID == NguoiKyThuMoiID).Select(g => new CAN_BO_MODEL
                    {
                        CAN_BO_ID = g.CAN_BO_ID,
                        TEN_CAN_BO = g.TEN_CAN_BO
                    }).FirstOrDefault();
                }
            }

            return dataResult;
        }

        public List<THANH_PHAN_BUOI_TIEM> GetByKeHoachTiemVaVaiTro(decimal KE_HOACH_TIEM_ID, Int16 VAI_TRO)
        {
            return All.Where(o => o.KE_HOACH_TIEM_ID == KE_HOACH_TIEM_ID && o.VAI_TRO == VAI_TRO
            && o.IS_ACTIVE == (short)0).ToList();
        }

        public void XoaEkipTheoKeHoachTiem(decimal KE_HOACH_TIEM_ID)
        {
            var deactive = (short)1;

            try
            {
                // Each row is updated and saved in turn. Unlike
                // DeletDanhSachThanhPhanBuoiTiemByKehoachtiemId, this method logs the exception
                // and then rethrows it to the caller.
                var danhsachEkip = All.Where(o => o.KE_HOACH_TIEM_ID == KE_HOACH_TIEM_ID && o.IS_ACTIVE == (short)0).ToList();

                foreach (var ekip in danhsachEkip)
                {
                    ekip.IS_ACTIVE = deactive;
                    repository.Update(ekip);
                    repository.Save();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }
    }
}
