/*
 * Reads VUNG_MIEN rows through the inherited Entity Framework context, filtered by IS_ACTIVE,
 * including looking up a province's region by joining TINH.
 */
using AutoMapper;
using DAL.Repository;
using Model;
using Model.TCMR;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Web;

namespace Business.Business
{
    public class VungMienBusiness : GenericBussiness<VUNG_MIEN>
    {
        #region Contructors
        public VungMienBusiness(Entities context = null)
            : base(context)
        {
            // The repository gets the same context argument that is passed to the base.
            repository = new VungMienRepository(context);
        }
        #endregion Contructors

        #region Method
        public List<VUNG_MIEN> GetAllVungMien()
        {
            return context.VUNG_MIEN.Where(v => v.IS_ACTIVE == 0).ToList(); ;
        }
        public VUNG_MIEN GetVungMienById(int vungmienId)
        {
            // Yields null when no row matches both the id and the IS_ACTIVE filter.
            return context.VUNG_MIEN.Where(v => (v.IS_ACTIVE == 0) && v.VUNG_MIEN_ID == vungmienId).FirstOrDefault();
        }
        public VUNG_MIEN GetVungMienByTinhId(int tinhId)
        {
            // Joins the province's VUNG_MIEN column to the region id and filters on
            // Constants.IS_ACTIVE, returning null if the province or its region is not found.
            return context.TINH.Join(context.VUNG_MIEN, t => t.VUNG_MIEN, v => v.VUNG_MIEN_ID, (t, v) => new { t, v })
                .Where(h => (h.v.IS_ACTIVE == Constants.IS_ACTIVE) && h.t.TINH_ID == tinhId).Select(h => h.v).FirstOrDefault();
        }

        #endregion
    }
}
