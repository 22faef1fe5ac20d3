/*
 * Manages target-population reports (BAO_CAO_SO_DOI_TUONG) per facility and year: it counts
 * existing reports for a duplicate check, saves new or edited reports, and reads them back. Reads
 * use raw Oracle SQL through context.Database.SqlQuery with named OracleParameters, and the
 * active-status value is concatenated into the SQL text. Writes go through the
 * BaoCaoSoDoiTuongRepository built in the constructor, whose Save commits them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.CommonBusiness;
using DAL.Repository;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    public class NhapSoLieuDoiTuongBusiness : GenericBussiness<BAO_CAO_SO_DOI_TUONG>
    {
        public NhapSoLieuDoiTuongBusiness(Model.TCMR.Entities context = null)
            : base(context)
        {
            repository = new BaoCaoSoDoiTuongRepository(context);
        }

        /// <summary>
        /// Counts active reports for a facility and year. A positive BAO_CAO_ID excludes that
        /// report, so an edit does not count itself. Example: editing report 5 for year 2021 counts
        /// only the other reports; a new report (id 0) counts all of them.
        /// </summary>
        public int GetSoBaoCaoDoiTuong(decimal CoSoId, short NAM, decimal BAO_CAO_ID)
        {
            var strSql = @"SELECT COUNT(BAO_CAO_ID) AS Total FROM BAO_CAO_SO_DOI_TUONG WHERE IS_ACTIVE= " + EntityHelper.ActiveStatus.ISACTIVE + @" AND CO_SO_ID = :CO_SO_ID AND NAM = :NAM ";
            if (BAO_CAO_ID > 0)
            {
                strSql = strSql + " AND BAO_CAO_ID != :BAO_CAO_ID";
            }
            var parames = new List<OracleParameter>();
            parames.Add(new OracleParameter("CO_SO_ID", CoSoId));
            parames.Add(new OracleParameter("NAM", NAM));
            // The parameter is added under the same condition as its SQL clause, so the
            // placeholders and parameters always match.
            if (BAO_CAO_ID > 0)
            {
                parames.Add(new OracleParameter("BAO_CAO_ID", BAO_CAO_ID));
            }

            return context.Database.SqlQuery<int>(strSql, parames.ToArray()).Single();
        }

        public decimal Save(Model.TCMR.BAO_CAO_SO_DOI_TUONG BaoCao, UserInfoBO user = null)
        {
            try
            {
                // An id of 0 marks a new report. Only inserts set AUTHOR_ID (when a user is
                // given), CREATED_DATE and the active flag; updates set only MODIFIED_DATE.
                if (BaoCao.BAO_CAO_ID == 0)
                {
                    if (user != null)
                    {
                        BaoCao.AUTHOR_ID = user.UserID;
                    }
                    BaoCao.CREATED_DATE = DateTime.Now;
                    BaoCao.IS_ACTIVE = EntityHelper.ActiveStatus.ISACTIVE;
                    this.repository.Insert(BaoCao);
                }
                else
                {
                    BaoCao.MODIFIED_DATE = DateTime.Now;
                    this.repository.Update(BaoCao);
                }
                this.repository.Save();
                // Read after Save, so the caller gets the id the entity holds once the commit has
                // run.
                return BaoCao.BAO_CAO_ID;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception that carries only the original
                // message.
                throw new Exception(ex.Message);
            }
        }

        public List<BaoCaoSoDoiTuongBO> GetDsBaoCaoDaNhap(decimal CoSoId)
        {
            // The implicit join with COSOTIEMCHUNG adds the facility name as TEN_CO_SO. A report
            // whose CO_SO_ID has no facility row is left out.
            var strSql = @"SELECT BC.*, COSO.TENCOSO AS TEN_CO_SO  FROM BAO_CAO_SO_DOI_TUONG BC, COSOTIEMCHUNG COSO WHERE BC.IS_ACTIVE= " + EntityHelper.ActiveStatus.ISACTIVE + @" AND BC.CO_SO_ID = COSO.COSO_ID AND BC.CO_SO_ID= :CO_SO_ID ";
            var parames = new List<OracleParameter>();
            parames.Add(new OracleParameter("CO_SO_ID", CoSoId));

            return context.Database.SqlQuery<BaoCaoSoDoiTuongBO>(strSql, parames.ToArray()).ToList();
        }

        public BAO_CAO_SO_DOI_TUONG GetBaoCao(decimal BAO_CAO_ID)
        {
            var strSql = @"SELECT * FROM BAO_CAO_SO_DOI_TUONG BC WHERE IS_ACTIVE= " + EntityHelper.ActiveStatus.ISACTIVE + @" AND BC.BAO_CAO_ID= :BAO_CAO_ID ";
            var parames = new List<OracleParameter>();
            parames.Add(new OracleParameter("BAO_CAO_ID", BAO_CAO_ID));

            // Single throws when no active report has this id, so a deleted or unknown id raises
            // an exception instead of returning null.
            return context.Database.SqlQuery<BAO_CAO_SO_DOI_TUONG>(strSql, parames.ToArray()).Single();
        }
    }

}
