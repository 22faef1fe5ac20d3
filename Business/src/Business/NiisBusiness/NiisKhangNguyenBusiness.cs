/*
 * Loads the rows of the khangnguyen table whose is_active column is 0 and returns them as
 * KhangNguyenBO objects through Dapper.
 */
using System.Collections.Generic;
using System.Linq;
using Business.CommonBusiness.NiisBO;
using Dapper;
using Model.TCMR;

namespace Business.Business.NiisBusiness
{
    public class NiisKhangNguyenBusiness : GenericBussiness<object>
    {
        public NiisKhangNguyenBusiness() : base((Entities)null)
        {
        }

        public List<KhangNguyenBO> GetDsKhangNguyen()
        {
            // The aliases set the column names Dapper matches against KhangNguyenBO members.
            string sql = "select khangnguyen_id as khang_nguyen_id, tenkhangnguyen as ten_khang_nguyen from khangnguyen where is_active = 0";
            using (var dbScoped = GetDbConnection())
            {
                dbScoped.Open();
                // ToList builds the returned List while the connection is still open, before the
                // using block disposes it.
                var khangNguyenList = SqlMapper.Query<KhangNguyenBO>(dbScoped, sql).ToList();
                dbScoped.Close();
                return khangNguyenList;
            }
        }
    }
}
