/*
 * Loads the rows of TCDV_QUY_MO_PHAN_MEM whose IS_ACTIVE equals 0 through Dapper, using a
 * connection from GetDbConnection, and returns them as a list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using Business.CommonBusiness.DichVuTCDV;
using Model;
using Dapper;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Business.Business.DichVuTCDV
{
    public class TcdvQuyMoPhanMemBusiness : GenericBussiness<Object>
    {
        public async Task<List<TcdvQuyMoPhanMemBO>> GetDsQuyMoPhanMem()
        {
            // Rows come back sorted ascending by SO_MUI_TIEM_TOI_DA, and no match gives an empty
            // list.
            var sql_cmd = "SELECT * FROM TCDV_QUY_MO_PHAN_MEM WHERE IS_ACTIVE = 0 ORDER BY SO_MUI_TIEM_TOI_DA ASC";

            // The using block disposes the connection even when the query throws.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                IEnumerable<TcdvQuyMoPhanMemBO> DsQuyMo = await connection.QueryAsync<TcdvQuyMoPhanMemBO>(sql_cmd);
                connection.Close();

                return DsQuyMo.ToList();
            }
        }
    }
}
