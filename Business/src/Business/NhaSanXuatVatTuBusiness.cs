/*
 * Reads manufacturer data for materials through the inherited context. It lists NHA_SAN_XUAT rows
 * whose IS_ACTIVE is 0, finds the manufacturers linked to one material through
 * VAT_TU_NHA_SAN_XUAT, finds the manufacturers linked to the materials of one transaction through
 * GIAO_DICH_VAT_TU, and loads a manufacturer by id. The constructor stores a
 * NhaSanXuatNewRepository built on the optional context in the inherited repository field.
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
    public class NhaSanXuatVatTuBusiness : GenericBussiness<NHA_SAN_XUAT>
    {
        public NhaSanXuatVatTuBusiness(Entities context = null)
        {
            this.repository = new NhaSanXuatNewRepository(context);
        }

        public List<NHA_SAN_XUAT> GetListNhaSanXuat()
        {
            return this.context.NHA_SAN_XUAT.Where(nsx => nsx.IS_ACTIVE == 0).ToList();
        }
        public List<NHA_SAN_XUAT> GetListNhaSanXuatByVatTuID(int VatTuID)
        {
            // Both the link row and the manufacturer must have IS_ACTIVE 0 to be returned.
            string sqlQuery = @"SELECT nsx.*
                             FROM VAT_TU_NHA_SAN_XUAT vtnsx 
                             JOIN NHA_SAN_XUAT nsx ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID
                             WHERE vtnsx.VAT_TU_ID = :VAT_TU_ID 
                             AND vtnsx.IS_ACTIVE = 0 AND nsx.IS_ACTIVE = 0";
            List<OracleParameter> paramList = new List<OracleParameter>();
            paramList.Add(new OracleParameter("VAT_TU_ID", VatTuID));
            // lấy dữ liệu
            var listNSX = context.Database.SqlQuery<NHA_SAN_XUAT>(sqlQuery, paramList.ToArray()).ToList();
            // An empty result is returned as null, not as an empty list.
            if (listNSX != null && listNSX.Count > 0)
            {
                return listNSX.ToList();
            }
            return null;
        }

        public List<ThongTinNSXBO> GetListNhaSanXuatByGiaoDichID(decimal GiaoDichID)
        {
            // The query walks from the transaction's material rows to their manufacturers.
            // DISTINCT keeps one row per material and manufacturer pair even when a material
            // appears on several transaction rows.
            string sqlQuery = @"SELECT DISTINCT vtnsx.VAT_TU_ID, nsx.NHA_SAN_XUAT_ID, nsx.TEN_NHA_SAN_XUAT
                                FROM VAT_TU_NHA_SAN_XUAT vtnsx 
                                JOIN NHA_SAN_XUAT nsx ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID
                                JOIN GIAO_DICH_VAT_TU gdvt ON gdvt.VAT_TU_ID = vtnsx.VAT_TU_ID AND gdvt.IS_ACTIVE = 0
                                WHERE gdvt.GIAO_DICH_ID = :pGIAO_DICH_ID
                                AND vtnsx.IS_ACTIVE = 0 AND nsx.IS_ACTIVE = 0";
            List<OracleParameter> paramList = new List<OracleParameter>();
            paramList.Add(new OracleParameter("pGIAO_DICH_ID", GiaoDichID));
            // Unlike GetListNhaSanXuatByVatTuID, this method returns an empty list when nothing
            // matches.
            return context.Database.SqlQuery<ThongTinNSXBO>(sqlQuery, paramList.ToArray()).ToList();
        }
        public NHA_SAN_XUAT GetNhaSanXuatById(decimal nhaSanXuatId)
        {
            // There is no IS_ACTIVE filter, so a row is returned whatever its IS_ACTIVE value;
            // FirstOrDefault gives null when the id is not found.
            var sqlQuery = "SELECT * FROM NHA_SAN_XUAT WHERE NHA_SAN_XUAT_ID = :nhaSanXuatId";
            List<OracleParameter> paramList = new List<OracleParameter>();
            paramList.Add(new OracleParameter("nhaSanXuatId", nhaSanXuatId));
            return context.Database.SqlQuery<NHA_SAN_XUAT>(sqlQuery, paramList.ToArray()).FirstOrDefault();
        }
    }
}
