/*
 * Runs a raw SQL query through the inherited QueryAsync to list DAN_TOC rows as DanTocBO objects;
 * the base is built with a null Entities context.
 */
using Business.CommonBusiness.NiisBO;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business.NiisBusiness
{
    public class NiisDanTocBusiness : GenericBussiness<object>
    {
        public NiisDanTocBusiness() : base((Entities)null)
        {
        }

        public async Task<List<DanTocBO>> GetDsDanToc()
        {
            // Only rows whose IS_ACTIVE column is 0 are selected, and the query takes no
            // parameters.
            string select = @"SElECT DAN_TOC_ID, TEN_DAN_TOC, TEN_GOI_KHAC FROM DAN_TOC WHERE IS_ACTIVE = 0";
            return (await QueryAsync<DanTocBO>(select, null, null, null, CommandType.Text)).ToList();
        }
    }
}
