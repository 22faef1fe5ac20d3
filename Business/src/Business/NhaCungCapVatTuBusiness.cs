/*
 * Reads material-supplier data through the inherited context. It lists NHA_CUNG_CAP rows whose
 * IS_ACTIVE is 0, joins the VAT_TU_NHA_CUNG_CAP link table to NHA_CUNG_CAP for one material or for
 * all materials, and loads a single NGUON_CUNG_CAP row by id. The constructor stores a
 * NhaCungCapNewRepository built on the optional context in the inherited repository field.
 */
using Dapper;
using DAL;
using DAL.Repository;
using Model.TCMR;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Business.CommonBusiness;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    public class NhaCungCapVatTuBusiness : GenericBussiness<NHA_CUNG_CAP>
    {
        /// <summary>
        /// The context argument may be omitted; it is passed unchanged to the repository.
        /// </summary>
        public NhaCungCapVatTuBusiness(Entities context = null)
        {
            this.repository = new NhaCungCapNewRepository(context);
        }

        public List<NHA_CUNG_CAP> GetListNhaCungCap()
        {
            return this.context.NHA_CUNG_CAP.Where(nhacungcap => nhacungcap.IS_ACTIVE == 0).ToList();
        }

        public List<NHA_CUNG_CAP> GetListNhaCungCapByVatTuID(int VatTuID)
        {
            // Only the link row's IS_ACTIVE is filtered here; the supplier's own IS_ACTIVE is not
            // checked, unlike in GetListNhaCungCapByVatTuAll.
            string sqlQuery = @"SELECT ncc.*
                            FROM VAT_TU_NHA_CUNG_CAP vtncc 
                            JOIN NHA_CUNG_CAP ncc ON vtncc.NHA_CUNG_CAP_ID = ncc.NHA_CUNG_CAP_ID
                            WHERE vtncc.VAT_TU_ID = :VAT_TU_ID 
                            AND vtncc.IS_ACTIVE = 0";
            List<OracleParameter> paramList = new List<OracleParameter>();
            // The parameter name must match the :VAT_TU_ID placeholder in the query text.
            paramList.Add(new OracleParameter("VAT_TU_ID", VatTuID));
            // lấy dữ liệu
            var listVTNCC = context.Database.SqlQuery<NHA_CUNG_CAP>(sqlQuery, paramList.ToArray()).ToList();
            // When no link row matches, the method returns null rather than an empty list, so
            // callers must check for null.
            if (listVTNCC != null && listVTNCC.Count > 0)
            {
                return listVTNCC.ToList();
            }
            return null;
        }

        public List<NhaCungCapVatTuBO> GetListNhaCungCapByVatTuAll()
        {
            // DISTINCT collapses repeated link rows, so each supplier and material pair appears
            // once; the columns map onto NhaCungCapVatTuBO by name.
            string sqlQuery = @"SELECT DISTINCT ncc.NHA_CUNG_CAP_ID,ncc.TEN_NHA_CUNG_CAP, vtncc.VAT_TU_ID
                            FROM VAT_TU_NHA_CUNG_CAP vtncc 
                            JOIN NHA_CUNG_CAP ncc ON vtncc.NHA_CUNG_CAP_ID = ncc.NHA_CUNG_CAP_ID
                            WHERE ncc.IS_ACTIVE = 0 
                            AND vtncc.IS_ACTIVE = 0";
            // lấy dữ liệu
            var listVTNCC = context.Database.SqlQuery<NhaCungCapVatTuBO>(sqlQuery).ToList();
            // As in GetListNhaCungCapByVatTuID, an empty result becomes null.
            if (listVTNCC != null && listVTNCC.Count > 0)
            {
                return listVTNCC.ToList();
            }
            return null;
        }

        public NGUON_CUNG_CAP GetNguonCungCapById(decimal nguonCungCapId)
        {
            var sqlQuery = "SELECT * FROM NGUON_CUNG_CAP WHERE NGUON_CUNG_CAP_ID =: nguonCungCapId";
            List<OracleParameter> paramList = new List<OracleParameter>();
            paramList.Add(new OracleParameter("nguonCungCapId", nguonCungCapId));
            // FirstOrDefault gives null when no row has this id.
            return context.Database.SqlQuery<NGUON_CUNG_CAP>(sqlQuery, paramList.ToArray()).FirstOrDefault();
        }


    }
}
