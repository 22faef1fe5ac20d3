/*
 * Finds DOI_TUONG_2 rows with IS_ACTIVE = 0 whose own, mother's, father's or guardian's phone
 * column equals a given number. It runs raw SQL through the Entity Framework context that each
 * instance creates in its constructor.
 */
using Model.TCMR;
using System.Collections.Generic;
using Oracle.ManagedDataAccess.Client;
using System.Data.Entity;
using System.Linq;

namespace Business.Business
{
    public class ApiRegisterBussiness
    {
        public Entities context;

        public ApiRegisterBussiness()
        {
            context = new Entities();
        }
        public List<DOI_TUONG_2> checkExistSoDienThoai(string phoneNumber)
        {
            string sql = "SELECT * FROM DOI_TUONG_2 d WHERE d.IS_ACTIVE = 0 ";
            List<OracleParameter> parameters = new List<OracleParameter>();

            // With a null or empty number no condition is appended, so every row with IS_ACTIVE =
            // 0 is returned.
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                sql += "and (d.SO_DIEN_THOAI = :phoneNumber OR d.DIEN_THOAI_ME = :phoneNumberMe OR d.DIEN_THOAI_BO = :phoneNumberBo OR d.DIEN_THOAI_NGUOI_BAO_HO = :phoneNumberNCS)";
                // The same number is bound once for each of the four placeholders, so a match in
                // any one of the four phone columns returns the row.
                parameters.Add(new OracleParameter("phoneNumber", phoneNumber));
                parameters.Add(new OracleParameter("phoneNumberMe", phoneNumber));
                parameters.Add(new OracleParameter("phoneNumberBo", phoneNumber));
                parameters.Add(new OracleParameter("phoneNumberNCS", phoneNumber));
            }


            List<DOI_TUONG_2> dsDoiTuongRegister = new List<DOI_TUONG_2>();
            dsDoiTuongRegister = context.Database.SqlQuery<DOI_TUONG_2>(sql, parameters.ToArray()).ToList();
            return dsDoiTuongRegister;
        }
    }
}
