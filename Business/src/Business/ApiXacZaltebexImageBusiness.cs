/*
 * Stores and manages image rows that hang off a parent record identified by XAC_ZALTEBEX_ID, all
 * through the inherited context. Reads go through a LINQ query, and edits and deletes use the
 * inherited Update/Delete/DeleteBy helpers followed by Save. Inserts and the bulk active-flag
 * change are raw Oracle SQL that run at once, outside the change tracker. ThemMoi adds photos one
 * by one, and UpdateActiveByXacZaltebexID later flips the whole group for that parent.
 */
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    public class ApiXacZaltebexImageBusiness : GenericBussiness<THUE_BAO_XAC_ZALTEBEX_IMAGE>
    {
        public ApiXacZaltebexImageBusiness() : base((Entities)null)
        {
        }

        public List<THUE_BAO_XAC_ZALTEBEX_IMAGE> GetImageByIDXacZaltebex(int idXacZaltebex)
        {
            try
            {
                // ToList runs the query immediately and yields an empty list when the parent has
                // no images.
                return context.THUE_BAO_XAC_ZALTEBEX_IMAGE.Where(x => x.XAC_ZALTEBEX_ID == idXacZaltebex).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ThemMoi(THUE_BAO_XAC_ZALTEBEX_IMAGE img)
        {
            try
            {
                StringBuilder sql = new StringBuilder();
                string sqlstring = "SELECT THUE_BAO_XAC_ZALTEBEX_IMAGE_SEQ.NEXTVAL  FROM DUAL";
                // The sequence value is fetched in its own round trip before the insert so that
                // the key is known up front. It is not written back to img, so callers cannot
                // learn the new IMAGE_ID from this method.
                decimal ID = context.Database.SqlQuery<decimal>(sqlstring).FirstOrDefault();
                sql.Append(" INSERT INTO THUE_BAO_XAC_ZALTEBEX_IMAGE (IMAGE_ID, IMAGE_URL, IS_ACTIVE,XAC_ZALTEBEX_ID ) ");
                // The parameters below are added in the same order as these placeholders, so
                // changing one list means changing the other.
                sql.Append(" VALUES (:IMAGE_ID, :IMAGE_URL, :IS_ACTIVE, :XAC_ZALTEBEX_ID) ");

                List<OracleParameter> parameterList = new List<OracleParameter>();
                parameterList.Add(new OracleParameter("IMAGE_ID", ID));
                parameterList.Add(new OracleParameter("IMAGE_URL", img.IMAGE_URL));
                // New photos always start inactive (0); UpdateActiveByXacZaltebexID is what switches
                // them on.
                parameterList.Add(new OracleParameter("IS_ACTIVE", (object)0));
                parameterList.Add(new OracleParameter("XAC_ZALTEBEX_ID", img.XAC_ZALTEBEX_ID));

                // This runs directly against the database, so no Save is needed and pending
                // tracked changes are not flushed by it.
                context.Database.ExecuteSqlCommand(sql.ToString(), parameterList.ToArray());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public THUE_BAO_XAC_ZALTEBEX_IMAGE CapNhat(THUE_BAO_XAC_ZALTEBEX_IMAGE img)
        {
            try
            {
                // Update only stages the change; Save commits it, and the object returned by
                // Update is handed back.
                THUE_BAO_XAC_ZALTEBEX_IMAGE objUpdate = this.Update(img);
                this.Save();
                return objUpdate;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Xoa(int id)
        {
            try
            {
                this.Delete(id);
                this.Save();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void XoaTheoIDXacZaltebex(int idxacminh)
        {
            try
            {
                // Every image of that parent is removed, and none when nothing matches.
                this.DeleteBy(x => x.XAC_ZALTEBEX_ID == idxacminh);
                this.Save();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void UpdateActiveByXacZaltebexID(decimal idxacminh, int isactive)
        {
            try
            {
                StringBuilder sql = new StringBuilder();
                // Raw SQL means entities already loaded into the context keep their old IS_ACTIVE
                // values.
                sql.Append(" UPDATE THUE_BAO_XAC_ZALTEBEX_IMAGE SET IS_ACTIVE = :IS_ACTIVE ");
                sql.Append(" WHERE  XAC_ZALTEBEX_ID = :XAC_ZALTEBEX_ID ");

                List<OracleParameter> parameterList = new List<OracleParameter>();
                parameterList.Add(new OracleParameter("IS_ACTIVE", isactive));
                parameterList.Add(new OracleParameter("XAC_ZALTEBEX_ID", idxacminh));

                context.Database.ExecuteSqlCommand(sql.ToString(), parameterList.ToArray());
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
    }
}
