/*
 * Reads and writes rows of the DICH_VU_CHI_TIET table in two ways: through the Entity Framework
 * context and repository inherited from the generic base, and through SQL run with Dapper on a
 * connection from GetDbConnection. Rows are soft-deleted. IS_ACTIVE 0 marks a live row and 1 a
 * deleted one, and GetById and GetDichVuChiTietByDichVuId return only live rows.
 * ThemMoiDichVuChiTiet takes its key from a database sequence through GetNextSEQValue before
 * inserting, while the entity-based paths leave the key to the entity.
 */
using Business.CommonBusiness;
using Dapper;
using DAL.Repository;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Business.Business
{
    public class DichVuChiTietBusiness : GenericBussiness<DICH_VU_CHI_TIET>
    {
        /// <summary>
        /// The base constructor receives null, and the repository is then replaced with one built
        /// on the given context, which may itself be null.
        /// </summary>
        public DichVuChiTietBusiness(Entities context = null) : base(null)
        {
            this.repository = new DichVuChiTietRepository(context);
        }
        /// <summary>
        /// A key of 0 marks a new entity to insert, and any other key is updated. In both cases
        /// repository.Save commits. A failure is rethrown as a plain Exception that carries only
        /// the message, so the original exception type and inner exception are not kept.
        /// </summary>
        public void Save(DICH_VU_CHI_TIET dvct)
        {
            try
            {
                if (dvct.DICH_VU_CHI_TIET_ID == 0)
                {
                    repository.Insert(dvct);
                }
                else
                {
                    repository.Update(dvct);
                }
                repository.Save();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Copies the vaccine fields of the business object into a new live entity (IS_ACTIVE 0).
        /// The key and LOAI_TIN_NHAN_ID are not copied. The entity is then queued and committed
        /// with the inherited Insert and parameterless Save.
        /// </summary>
        public void SaveNewDVChiTiet(DichVuBO dvNewBO)
        {
            DICH_VU_CHI_TIET dVChiTietNew = new DICH_VU_CHI_TIET();
            dVChiTietNew.DICH_VU_ID = dvNewBO.DICH_VU_ID;
            dVChiTietNew.VACXIN_ID = dvNewBO.VAC_XIN_ID;
            dVChiTietNew.TEN_VACXIN = dvNewBO.TEN_VAC_XIN;
            dVChiTietNew.KHANG_NGUYEN = dvNewBO.KHANG_NGUYEN;
            dVChiTietNew.THU_TU_MUI_TIEM = dvNewBO.THU_TU_MUI_TIEM;
            dVChiTietNew.TUOI_TIEM = dvNewBO.TUOI_TIEM;
            dVChiTietNew.DON_VI_TUOI_TIEM = dvNewBO.DON_VI_TUOI_TIEM;
            dVChiTietNew.IS_ACTIVE = 0;
            
            Insert(dVChiTietNew);
            Save();
        }

        /// <summary>
        /// The key written is the next sequence value, so any DICH_VU_CHI_TIET_ID already set on
        /// dvct is ignored. The sequence is read through the Entity Framework context, not through
        /// this Dapper connection.
        /// </summary>
        public void ThemMoiDichVuChiTiet(DICH_VU_CHI_TIET dvct)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var ID = GetNextSEQValue("DICH_VU_CHI_TIET_SEQ");

                string query = @" 
                                 INSERT INTO dich_vu_chi_tiet 
                                    (dich_vu_chi_tiet_id, loai_tin_nhan_id, dich_vu_id, is_active, vacxin_id, ten_vacxin, khang_nguyen,
                                     thu_tu_mui_tiem, tuoi_tiem, don_vi_tuoi_tiem
                                    )
                                    VALUES
                                    (
                                     :P_dich_vu_chi_tiet_id, :P_loai_tin_nhan_id, :P_dich_vu_id, :P_is_active, :P_vacxin_id, :P_ten_vacxin, :P_khang_nguyen,
                                     :P_thu_tu_mui_tiem, :P_tuoi_tiem, :P_don_vi_tuoi_tiem
                                    )
                                ";
                DynamicParameters parameter = new DynamicParameters();
                parameter.Add("P_dich_vu_chi_tiet_id", ID);
                parameter.Add("P_loai_tin_nhan_id", dvct.LOAI_TIN_NHAN_ID);
                parameter.Add("P_dich_vu_id", dvct.DICH_VU_ID);
                // Every row inserted here starts live, whatever IS_ACTIVE dvct carries.
                parameter.Add("P_is_active", (short)0);
                parameter.Add("P_vacxin_id", dvct.VACXIN_ID);
                parameter.Add("P_ten_vacxin", dvct.TEN_VACXIN);
                parameter.Add("P_khang_nguyen", dvct.KHANG_NGUYEN);
                parameter.Add("P_thu_tu_mui_tiem", dvct.THU_TU_MUI_TIEM);
                parameter.Add("P_tuoi_tiem", dvct.TUOI_TIEM);
                parameter.Add("P_don_vi_tuoi_tiem", dvct.DON_VI_TUOI_TIEM);
                var result = connection.Execute(query, parameter);
                connection.Close();
            }
        }

        /// <summary>
        /// Changes only the six vaccine fields of the row with dvct's key. DICH_VU_ID,
        /// LOAI_TIN_NHAN_ID and IS_ACTIVE are left as they are, so a soft-deleted row can still be
        /// edited. A key that matches no row updates nothing and raises no error.
        /// </summary>
        public void SuaDichVuChiTiet(DICH_VU_CHI_TIET dvct)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string query = @" 
                                 Update dich_vu_chi_tiet 
                                    set vacxin_id = :P_vacxin_id,
                                        ten_vacxin = :P_ten_vacxin,
                                        khang_nguyen = :P_khang_nguyen,
                                        thu_tu_mui_tiem = :P_thu_tu_mui_tiem,
                                        tuoi_tiem = :P_tuoi_tiem,
                                        don_vi_tuoi_tiem = :P_don_vi_tuoi_tiem
                                    where dich_vu_chi_tiet_id = :P_dich_vu_chi_tiet_id
                                ";
                DynamicParameters parameter = new DynamicParameters();
                parameter.Add("P_vacxin_id", dvct.VACXIN_ID);
                parameter.Add("P_ten_vacxin", dvct.TEN_VACXIN);
                parameter.Add("P_khang_nguyen", dvct.KHANG_NGUYEN);
                parameter.Add("P_thu_tu_mui_tiem", dvct.THU_TU_MUI_TIEM);
                parameter.Add("P_tuoi_tiem", dvct.TUOI_TIEM);
                parameter.Add("P_don_vi_tuoi_tiem", dvct.DON_VI_TUOI_TIEM);
                parameter.Add("P_dich_vu_chi_tiet_id", dvct.DICH_VU_CHI_TIET_ID);
                var result = connection.Execute(query, parameter);
                connection.Close();
            }
        }

        /// <summary>
        /// A sequence name cannot be bound as a parameter, so it is concatenated into the SQL. The
        /// pattern admits only an identifier with an optional schema prefix. For example,
        /// "DICH_VU_CHI_TIET_SEQ" passes, while a name with spaces, quotes or a semicolon is
        /// rejected with ArgumentException before any query runs.
        /// </summary>
        public decimal GetNextSEQValue(string SEQName)
        {
            try
            {
                if (SEQName == null || !Regex.IsMatch(SEQName, @"^[A-Za-z_][A-Za-z0-9_$#]*(\.[A-Za-z_][A-Za-z0-9_$#]*)?$"))
                {
                    throw new ArgumentException("Invalid sequence name.", "SEQName");
                }
                // FirstOrDefault yields 0 if the query returns no row.
                return context.Database.SqlQuery<decimal>("select " + SEQName + ".nextval from dual").FirstOrDefault();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Looks the row up by key without checking IS_ACTIVE. If no row matches, FirstOrDefault
        /// gives null and the next assignment throws NullReferenceException.
        /// </summary>
        public void SaveUpdateDVChiTiet(DichVuBO dvUpdateBO)
        {
            DICH_VU_CHI_TIET dVChiTietUpdate = context.DICH_VU_CHI_TIET.Where(i => i.DICH_VU_CHI_TIET_ID == dvUpdateBO.DICH_VU_CHI_TIET_ID).FirstOrDefault();
            dVChiTietUpdate.TEN_VACXIN = dvUpdateBO.TEN_VAC_XIN;
            dVChiTietUpdate.VACXIN_ID = dvUpdateBO.VAC_XIN_ID;
            dVChiTietUpdate.KHANG_NGUYEN = dvUpdateBO.KHANG_NGUYEN;
            dVChiTietUpdate.THU_TU_MUI_TIEM = dvUpdateBO.THU_TU_MUI_TIEM;
            dVChiTietUpdate.TUOI_TIEM = dvUpdateBO.TUOI_TIEM;
            dVChiTietUpdate.DON_VI_TUOI_TIEM = dvUpdateBO.DON_VI_TUOI_TIEM;
            Update(dVChiTietUpdate);
            Save();
        }

        /// <summary>
        /// Returns null both for a missing key and for a soft-deleted row.
        /// </summary>
        public DICH_VU_CHI_TIET GetById(decimal DICH_VU_CHI_TIET_ID)
        {
            return context.DICH_VU_CHI_TIET.Where(c => c.DICH_VU_CHI_TIET_ID == DICH_VU_CHI_TIET_ID && c.IS_ACTIVE == 0).FirstOrDefault();
        }

        public List<DICH_VU_CHI_TIET> GetDichVuChiTietByDichVuId(decimal DICH_VU_ID)
        {
            // Returns an empty list when the parent has no live rows.
            return context.DICH_VU_CHI_TIET.Where(c => c.DICH_VU_ID == DICH_VU_ID && c.IS_ACTIVE == 0).ToList();
        }

        /// <summary>
        /// Soft delete that sets IS_ACTIVE to 1 and commits. Deleting an already deleted row writes
        /// 1 again. A missing key throws NullReferenceException on the next line.
        /// </summary>
        public void DeleteDichVuChiTiet(decimal DICH_VU_CHI_TIET_ID)
        {
            DICH_VU_CHI_TIET xoaDV = context.DICH_VU_CHI_TIET.Where(i => i.DICH_VU_CHI_TIET_ID == DICH_VU_CHI_TIET_ID).FirstOrDefault();
            xoaDV.IS_ACTIVE = 1;
            Update(xoaDV);
            Save();
        }

        /// <summary>
        /// Unlike the other reads, this one applies no IS_ACTIVE filter, so soft-deleted rows are
        /// returned as well.
        /// </summary>
        public List<DICH_VU_CHI_TIET> GetDichVuChiTietByListId(List<decimal> lstDichVuChiTietId)
        {
            StringBuilder sql = new StringBuilder();
            DynamicParameters parameter = new DynamicParameters();
            sql.Append("SELECT * FROM DICH_VU_CHI_TIET");
            // A null or empty list matches no rows, so an empty list is returned.
            if (lstDichVuChiTietId == null || lstDichVuChiTietId.Count == 0)
            {
                return new List<DICH_VU_CHI_TIET>();
            }
            if (lstDichVuChiTietId != null && lstDichVuChiTietId.Count > 0)
            {
                // The helper receives the parameter object by reference along with the ids and a
                // name prefix. The string it returns is placed inside IN ( ... ), and the same
                // parameter object is sent with the query.
                string convert = CommonHelper.CommonConvert.InsertDapperParameters(ref parameter, lstDichVuChiTietId, "dsDichVuChiTietId");
                sql.AppendFormat(" WHERE DICH_VU_CHI_TIET_ID IN ( " + convert + ") ");
            }
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var data = connection.Query<DICH_VU_CHI_TIET>(sql.ToString(), parameter).ToList();
                connection.Close();
                return data;
            }
        }
    }
}
