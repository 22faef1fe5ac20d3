/*
 * Stores and looks up login-device records, each pairing a login name with an optional device
 * code. Save inserts or updates through the repository and commits at once. The two lookups run
 * raw Oracle SQL on the base context and return the first match or null.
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
    public class ThietBiDangNhapBusiness : GenericBussiness<Model.TCMR.THIET_BI_DANG_NHAP>
    {
        public ThietBiDangNhapBusiness(Model.TCMR.Entities context = null) : base()
        {
            this.repository = new ThietBiDangNhapRepository(context);
        }

        public void Save(THIET_BI_DANG_NHAP tbdn)
        {
            try
            {
                // An ID of 0 marks a record not yet stored, so it is inserted. Any other ID is
                // treated as an existing row and updated.
                if (tbdn.THIET_BI_DANG_NHAP_ID == 0)
                {
                    this.repository.Insert(tbdn);
                }
                else
                {
                    this.repository.Update(tbdn);
                }
                this.repository.Save();
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception carrying only the original message, not the
                // original exception type.
                throw new Exception(ex.Message);
            }
        }

        public THIET_BI_DANG_NHAP CheckThietBiDangNhapExist(string TenDangNhap, string MaThietBi)
        {
            StringBuilder sbSql = new StringBuilder();
            List<OracleParameter> parlist = new List<OracleParameter>();
            sbSql.Append(@"SELECT * FROM THIET_BI_DANG_NHAP 
                               WHERE TEN_DANG_NHAP LIKE :TDN ESCAPE '\'");
            parlist.Add(new OracleParameter("TDN", CommonHelper.CommonConvert.ToOracleSearchEqualNameText(TenDangNhap)));
            // With a device code, both columns must match. With a null or empty code, only rows
            // without a device code qualify.
            if (!String.IsNullOrEmpty(MaThietBi))
            {
                // The regular string's double backslash yields the same single-backslash escape as
                // the verbatim string above.
                sbSql.Append(" AND MA_THIET_BI LIKE :MTB ESCAPE '\\' ");
                parlist.Add(new OracleParameter("MTB", CommonHelper.CommonConvert.ToOracleSearchEqualNameText(MaThietBi)));
            }
            else
            {
                sbSql.Append(" AND MA_THIET_BI IS NULL ");
            }
            return this.context.Database.SqlQuery<THIET_BI_DANG_NHAP>(sbSql.ToString(), parlist.ToArray()).FirstOrDefault();
        }

        public THIET_BI_DANG_NHAP GetThietBiDangNhapByPhoneNumber(string phoneNumber)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT * ");
            sbSql.Append("FROM THIET_BI_DANG_NHAP tbdn ");
            // Unlike the check above, the name is compared by plain equality, and only rows
            // without a device code are considered.
            sbSql.Append("WHERE tbdn.MA_THIET_BI IS NULL ");
            sbSql.Append("AND tbdn.TEN_DANG_NHAP  = :pTEN_DANG_NHAP");

            List<OracleParameter> parList = new List<OracleParameter>();
            parList.Add(new OracleParameter("pTEN_DANG_NHAP", phoneNumber));

            return this.context.Database.SqlQuery<THIET_BI_DANG_NHAP>(sbSql.ToString(), parList.ToArray()).FirstOrDefault();
        }
    }
}
