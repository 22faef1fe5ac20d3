/*
 * Handles staff (CAN_BO) records: lists, looks up, adds, edits and soft-deletes them through a
 * CanBoRepository, which the constructor builds on the same context that the direct context.CAN_BO
 * queries read. Edits and deletes first load the row through the context with an active-status
 * filter, then change it and call repository.Update followed by repository.Save. A missing or
 * inactive row raises an exception with a Vietnamese message. Name lookups differ in how they
 * report a miss: GetTenCanBoById returns an empty string, and GetTenCanBoByTheoDoiId runs raw SQL
 * through Dapper and yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using DAL.Repository;
using System.Linq.Expressions;
using Dapper;
using System.Data;
namespace Business.Business
{
    public class CanBoBusiness : GenericBussiness<Model.TCMR.CAN_BO>
    {
        public CanBoBusiness(Model.TCMR.Entities context = null)
           : base(context)
        {
            this.repository = new CanBoRepository(context);
        }

        /// <summary>
        /// Active staff of one facility, sorted by name; any exception during the query is
        /// swallowed and an empty list is returned, so callers cannot tell an error from a facility
        /// with no staff.
        /// </summary>
        public List<Model.TCMR.CAN_BO> GetListCanBoByCoSoID(decimal CoSoID)
        {
            try
            {
                return All.Where(o => o.CO_SO_ID == CoSoID && o.IS_ACTIVE==EntityHelper.ActiveStatus.ISACTIVE).OrderBy(p => p.TEN_CAN_BO).ToList();

            }
            catch (Exception)
            {
            }
            return new List<Model.TCMR.CAN_BO>();
        }


        /// <summary>
        /// Overwrites every editable field, including setting them to null when nullable arguments
        /// are null; it never touches CO_SO_ID.
        /// </summary>
        public void SaveCanBoInfo(decimal canboId, string tencanbo, short? chucvu, string ghichu, short? trinhdo,
            decimal nguoisua, DateTime ngaysua,string dienthoai)
        {
            // Only an active row qualifies, so editing a soft-deleted staff member fails with the
            // exception below rather than reviving it.
            var cb = context.CAN_BO.Where(c => c.CAN_BO_ID == canboId && c.IS_ACTIVE == EntityHelper.ActiveStatus.ISACTIVE).FirstOrDefault();
            if (cb != null)
            {
                cb.TEN_CAN_BO = tencanbo;
                cb.CHUC_VU = chucvu;
                cb.GHI_CHU = ghichu;
                cb.TRINH_DO_CHUYEN_MON_ID = trinhdo;           
                cb.NGUOI_SUA = nguoisua;
                cb.NGAY_SUA = ngaysua;
                cb.DIENTHOAI = dienthoai;
                repository.Update(cb);
                repository.Save();
            }
            else
            {
                throw new Exception("Không tìm thấy cán bộ với CAN_BO_ID = " + canboId);
            }
        }

        /// <summary>
        /// Same as SaveCanBoInfo, but it can also move the staff member to another facility when
        /// coso is given.
        /// </summary>
        public void SaveCanBoTiemCovidInfo(decimal canboId, string tencanbo, short? chucvu, string ghichu, short? trinhdo,
            decimal nguoisua, DateTime ngaysua, string dienthoai,string coso)
        {
            var cb = context.CAN_BO.Where(c => c.CAN_BO_ID == canboId && c.IS_ACTIVE == EntityHelper.ActiveStatus.ISACTIVE).FirstOrDefault();
            if (cb != null)
            {
                cb.TEN_CAN_BO = tencanbo;
                cb.CHUC_VU = chucvu;
                cb.GHI_CHU = ghichu;
                cb.TRINH_DO_CHUYEN_MON_ID = trinhdo;
                cb.NGUOI_SUA = nguoisua;
                cb.NGAY_SUA = ngaysua;
                cb.DIENTHOAI = dienthoai;
                // A null or empty coso keeps the current facility; a non-numeric value makes
                // int.Parse throw FormatException before anything is saved.
                if (!string.IsNullOrEmpty(coso))
                {
                    cb.CO_SO_ID = int.Parse(coso);
                }
                repository.Update(cb);
                repository.Save();
            }
            else
            {
                throw new Exception("Không tìm thấy cán bộ với CAN_BO_ID = " + canboId);
            }
        }


        /// <summary>
        /// Unlike AddCanBo, the facility comes from the coso string; cosoId is not stored.
        /// </summary>
        public void AddCanBoTiemCovid(string tencanbo, short? chucvu, string ghichu, short? trinhdo, 
            decimal nguoitao, DateTime ngaytao, decimal cosoId,string dienthoai,string coso)
        {
            // The new row gets NGUOI_TAO/NGAY_TAO but no NGUOI_SUA/NGAY_SUA, and IS_ACTIVE is set
            // to 0.
            Model.TCMR.CAN_BO cb = new Model.TCMR.CAN_BO();
            cb.TEN_CAN_BO = tencanbo;
            cb.CHUC_VU = chucvu;
            cb.GHI_CHU = ghichu;
            cb.TRINH_DO_CHUYEN_MON_ID = trinhdo;         
            cb.NGUOI_TAO = nguoitao;
            cb.NGAY_TAO = ngaytao;
            cb.IS_ACTIVE = 0;
            // When coso is empty, CO_SO_ID stays at its default.
            if (!string.IsNullOrEmpty(coso))
            {
                cb.CO_SO_ID = int.Parse(coso);
            }
            cb.DIENTHOAI = dienthoai;
            try
            {
                repository.Insert(cb);
                repository.Save();
            }
            catch (Exception)
            {
                // The original exception is replaced by a generic message, so the cause (for
                // example, a constraint violation) is not passed on.
                throw new Exception("Có lỗi xảy ra. Không thể thêm mới cán bộ.");
            }
        }


        /// <summary>
        /// Creates a staff row under facility cosoId with IS_ACTIVE 0, stamped with the creator and
        /// creation time.
        /// </summary>
        public void AddCanBo(string tencanbo, short? chucvu, string ghichu, short? trinhdo, decimal nguoitao, DateTime ngaytao, decimal cosoId, string dienthoai)
        {
            Model.TCMR.CAN_BO cb = new Model.TCMR.CAN_BO();
            cb.TEN_CAN_BO = tencanbo;
            cb.CHUC_VU = chucvu;
            cb.GHI_CHU = ghichu;
            cb.TRINH_DO_CHUYEN_MON_ID = trinhdo;
            cb.NGUOI_TAO = nguoitao;
            cb.NGAY_TAO = ngaytao;
            cb.IS_ACTIVE = 0;
            cb.CO_SO_ID = cosoId;
            cb.DIENTHOAI = dienthoai;
            try
            {
                repository.Insert(cb);
                repository.Save();
            }
            catch (Exception)
            {
                throw new Exception("Có lỗi xảy ra. Không thể thêm mới cán bộ.");
            }
        }

        /// <summary>
        /// A soft delete: the row is kept and IS_ACTIVE is set to 1, so active-filtered lookups
        /// here no longer find it.
        /// </summary>
        public void DeleteCanBo(decimal canboId)
        {
            const short _daxoa = (short)1;
            var cb = context.CAN_BO.Where(c => c.CAN_BO_ID == canboId && c.IS_ACTIVE == EntityHelper.ActiveStatus.ISACTIVE).FirstOrDefault();

            if (cb != null)
            {
                cb.IS_ACTIVE = _daxoa;
                repository.Update(cb);
                repository.Save();
            }
            else
            {
                // Reached both when the id does not exist and when the row is already deleted; the
                // message covers only the latter.
                throw new Exception("Cán bộ đã bị xóa.");
            }
        }

        /// <summary>
        /// Returns an empty string in three cases: the id is unknown, the row is inactive, or its
        /// name is null or empty. It never returns null.
        /// </summary>
        public string GetTenCanBoById(decimal canboId)
        {
            var cb = context.CAN_BO.Where(c => c.IS_ACTIVE == EntityHelper.ActiveStatus.ISACTIVE && c.CAN_BO_ID == canboId).FirstOrDefault();
            if (cb != null)
            {
                if (!string.IsNullOrEmpty(cb.TEN_CAN_BO))
                {
                    return cb.TEN_CAN_BO;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Has no active filter, so unlike the other lookups it also returns soft-deleted staff; it
        /// yields null when no row matches.
        /// </summary>
        public CAN_BO GetCanBoByID(decimal? canBoId)
        {           
            return this.All.Where(o => o.CAN_BO_ID == canBoId).FirstOrDefault();
        }

        /// <summary>
        /// Finds the name of the staff member who did the follow-up for one post-vaccination
        /// monitoring record. Only active monitoring rows count, and null is returned when none
        /// matches.
        /// </summary>
        public string GetTenCanBoByTheoDoiId(decimal theoDoiSauTiemId)
        {
            string sql = @"SELECT cb.TEN_CAN_BO
                            FROM CAN_BO cb
                            JOIN THEO_DOI_SAU_TIEM tdst
                            ON cb.CAN_BO_ID               = tdst.CAN_BO_THEO_DOI_ID
                            WHERE tdst.IS_ACTIVE          = 0
                            AND tdst.THEO_DOI_SAU_TIEM_ID = :pTHEO_DOI_ID";
            // The name pTHEO_DOI_ID must match the :pTHEO_DOI_ID placeholder in the SQL for Dapper
            // to bind it.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("pTHEO_DOI_ID", theoDoiSauTiemId);

            return base.Query<string>(sql, parameters).FirstOrDefault();
        }

        /// <summary>
        /// Live staff holding a role (THANH_PHAN_BUOI_TIEM.VAI_TRO) in a vaccination plan.
        /// </summary>
        public List<CAN_BO> GetCanBoByKeHoachTiemIdAndVaiTro(decimal keHoachTiemId, short vaiTro)
        {
            // A join written as two from clauses plus a where condition. If the same staff member
            // has two active rows with the same role in one plan, they appear twice in the result.
            return (from tp in context.THANH_PHAN_BUOI_TIEM
                    from cb in context.CAN_BO
                    where tp.CAN_BO_ID == cb.CAN_BO_ID && tp.KE_HOACH_TIEM_ID == keHoachTiemId && tp.VAI_TRO == vaiTro
                        && tp.IS_ACTIVE == Constants.IS_ACTIVE && cb.IS_ACTIVE == Constants.IS_ACTIVE
                    select cb).ToList();
        }
    }
}
