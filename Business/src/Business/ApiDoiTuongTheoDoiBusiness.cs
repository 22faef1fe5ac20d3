/*
 * Answers whether a logged-in subscriber follows a given subject, either directly by subject id or
 * through a vaccination history row. Both checks send raw SQL with Oracle parameters through
 * context.Database.SqlQuery and return true as soon as the first matching row exists. They only
 * read data.
 */
using Business.CommonBusiness;
using DAL.Repository;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using Payment.Utility;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace Business.Business
{
    public class ApiDoiTuongTheoDoiBusiness : GenericBussiness<DOI_TUONG_THEO_DOI>
    {
        /// <summary>
        /// The repository is built from the context argument after the base constructor receives
        /// null, so a caller may pass an existing Entities instance to share it.
        /// </summary>
        public ApiDoiTuongTheoDoiBusiness(Entities context = null) : base(null)
        {
            this.repository = new GenericRepository<DOI_TUONG_THEO_DOI>(context);
        }

        /// <summary>
        /// True only when a DOI_TUONG_THEO_DOI row links userId to the subject with IS_ACTIVE 0 and
        /// DANG_THEO_DOI 1. One matching row is enough, and extra rows change nothing.
        /// </summary>
        public bool KiemTraDoiTuongTheoDoiThuocUserLogin(string userId, decimal? doi_tuong_id)
        {
            //raw query
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT * ");
            sqlQuery.Append("FROM DOI_TUONG_THEO_DOI dt ");
            sqlQuery.Append("WHERE dt.IS_ACTIVE  = 0 ");
            sqlQuery.Append("AND dt.DANG_THEO_DOI = 1 ");
            sqlQuery.Append("AND dt.THUE_BAO_ID  = :pUSER_ID ");
            sqlQuery.Append("AND dt.DOI_TUONG_ID = :pDOI_TUONG_ID");
            //create param list
            List<OracleParameter> paramlst = new List<OracleParameter>();
            // Parameters are added in the order their placeholders appear in the SQL text. This
            // matters if the provider binds by position rather than by name.
            paramlst.Add(new OracleParameter("pUSER_ID", userId));
            paramlst.Add(new OracleParameter("pDOI_TUONG_ID", doi_tuong_id));
            //execute raw query
            var doi_tuong_theo_doi = this.context.Database.SqlQuery<DOI_TUONG_THEO_DOI>(sqlQuery.ToString(), paramlst.ToArray()).FirstOrDefault();
            if (doi_tuong_theo_doi == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Goes from a LICH_SU_TIEM_2 row to its subject and applies the same follow check, so it
        /// is true only when the history row has IS_ACTIVE 0 and the follow row has IS_ACTIVE 0 and
        /// DANG_THEO_DOI 1.
        /// </summary>
        public bool KiemTraDoiTuongTheoDoiThuocUserLoginByLichSuTiemID(string userId, decimal? lich_su_tiem_id)
        {
            //raw query
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT * ");
            sqlQuery.Append("FROM DOI_TUONG_THEO_DOI dt ");
            sqlQuery.Append("JOIN LICH_SU_TIEM_2 lst ");
            sqlQuery.Append("ON dt.DOI_TUONG_ID      = lst.DOI_TUONG_ID ");
            sqlQuery.Append("WHERE dt.IS_ACTIVE      = 0 ");
            sqlQuery.Append("AND lst.IS_ACTIVE       = 0 ");
            sqlQuery.Append("AND dt.DANG_THEO_DOI    = 1 ");
            sqlQuery.Append("AND lst.LICH_SU_TIEM_ID = :pLICH_SU_TIEM_ID ");
            sqlQuery.Append("AND dt.THUE_BAO_ID      = :pUSER_ID");
            //create param list
            List<OracleParameter> paramlst = new List<OracleParameter>();
            // The order here, history id first and then user id, follows the order of the
            // placeholders in the query above.
            paramlst.Add(new OracleParameter("pLICH_SU_TIEM_ID", lich_su_tiem_id));
            paramlst.Add(new OracleParameter("pUSER_ID", userId));
            //execute raw query
            var doi_tuong_theo_doi = this.context.Database.SqlQuery<DOI_TUONG_THEO_DOI>(sqlQuery.ToString(), paramlst.ToArray()).FirstOrDefault();
            if (doi_tuong_theo_doi == null)
            {
                return false;
            }

            return true;
        }
    }
}
