/*
 * Business logic for DM_VAITRO records on top of GenericBussiness, using a DmVaitroRepository.
 * Save sets a timestamp, then inserts or updates by ID. GetListByParam filters All by exact role
 * name. GetAllByTinhHuyenXa runs raw SQL for a fixed set of role codes.
 */
using Business.CommonHelper;
using DAL.Repository;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    public class DmVaitroBusiness : GenericBussiness<DM_VAITRO>
    {
        public DmVaitroBusiness(Entities context = null)
            : base(context)
        {
            repository = new DmVaitroRepository(context);
        }

        public void Save(DM_VAITRO vaitro)
        {
            try
            {
                vaitro.TIMESTAMP = CommonConvert.GetTimestampSecond();
                // An ID of 0 means a new role to insert; otherwise the existing row is updated.
                if (vaitro.DM_VAITRO_ID == 0)
                {
                    repository.Insert(vaitro);
                }
                else
                {
                    repository.Update(vaitro);
                }
                repository.Save();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public List<DM_VAITRO> GetListByParam(string TENVAITRO = "")
        {
            // A null or empty TENVAITRO returns every row; otherwise TEN_VAITRO must equal it
            // exactly.
            return All.Where(x => !string.IsNullOrEmpty(TENVAITRO) ? x.TEN_VAITRO == TENVAITRO : true).ToList();
        }
        public List<DM_VAITRO> GetAllByTinhHuyenXa()
        {
            List<OracleParameter> parameters = new List<OracleParameter>();

            // Selects roles whose MA_VAITRO is one of five fixed codes; the parameter list passed
            // with it stays empty.
            String sql = @"SELECT * FROM DM_VAITRO vt
                            WHERE vt.MA_VAITRO IN ('ADM_TINH','ADM_HUYEN','ADM_XA','DICH_VU','ADM_BV')
                            ";
            try
            {
                return context.Database.SqlQuery<DM_VAITRO>(sql, parameters.ToArray()).ToList();
            }
            catch (Exception)
            {
                // Any query failure returns null instead of throwing, so callers must check for
                // null.
                return null;
            }
        }
    }
}
