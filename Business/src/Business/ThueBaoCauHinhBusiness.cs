/*
 * Stores subscriber configuration entries, each a key and value with extra data tied to a
 * subscriber ID. Save inserts or updates and then commits. Reads either project all of a
 * subscriber's entries through raw SQL or fetch one entry by key.
 */
using DAL.Repository;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Business.Business
{
    public class ThueBaoCauHinhBusiness : GenericBussiness<Model.TCMR.THUE_BAO_CAU_HINH>
    {
        public ThueBaoCauHinhBusiness(Model.TCMR.Entities context = null) : base()
        {
            this.repository = new ThueBaoCauHinhRepository(context);
        }
        public void Save(THUE_BAO_CAU_HINH tb)
        {
            try
            {
                // ID 0 means a new entry to insert. Any other ID updates the existing row before
                // the single commit.
                if (tb.THUE_BAO_CAU_HINH_ID == 0)
                {
                    this.repository.Insert(tb);
                }
                else
                {
                    this.repository.Update(tb);
                }
                this.repository.Save();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public List<CommonBusiness.API.CauHinh> GetDsCauHinhCuaThueBao(decimal ThueBaoID)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT tb.THUE_BAO_ID, tb.KEY, tb.VALUE, tb.EXTRA ");
            sbSql.Append("FROM THUE_BAO_CAU_HINH tb ");
            sbSql.Append("WHERE tb.THUE_BAO_ID = :pTHUE_BAO_ID ");
            List<OracleParameter> parList = new List<OracleParameter>();

            parList.Add(new OracleParameter("pTHUE_BAO_ID", ThueBaoID));

            // Only the four selected columns feed CauHinh. A subscriber with no entries yields an
            // empty list.
            return this.context.Database.SqlQuery<CommonBusiness.API.CauHinh>(sbSql.ToString(), parList.ToArray()).ToList();
        }

        public THUE_BAO_CAU_HINH GetByThueBaoIDAndKey(decimal ThueBaoID, String Key)
        {
            // The key must match exactly. Null is returned when the subscriber has no entry with
            // that key.
            return this.All.Where(x => x.THUE_BAO_ID == ThueBaoID && x.KEY == Key).FirstOrDefault();
        }
    }
}
