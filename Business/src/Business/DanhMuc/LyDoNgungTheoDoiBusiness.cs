/*
 * Reads all rows of ly_do_ngung_theo_doi with a raw SQL query on the inherited context; the
 * constructor builds a GenericRepository over the given context.
 */
using DAL.Repository;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Business.Business.DanhMuc
{
    public class LyDoNgungTheoDoiBusiness : GenericBussiness<LY_DO_NGUNG_THEO_DOI>
    {
        public LyDoNgungTheoDoiBusiness(Model.TCMR.Entities context = null) : base(null)
        {
            this.repository = new GenericRepository<LY_DO_NGUNG_THEO_DOI>(context);
        }

        public List<LY_DO_NGUNG_THEO_DOI> GetAll()
        {
            try
            {
                // Rows come back ordered by id, and only these four columns are mapped onto each
                // entity.
                string commandText = "select ID, TEN, MO_TA, RESOURCE_KEY from ly_do_ngung_theo_doi order by id";
                return context.Database.SqlQuery<LY_DO_NGUNG_THEO_DOI>(commandText).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
