/*
 * Sums so_tien from lich_su_nap_tien_dai_ly over rows with code '00' for three report windows: one
 * day, a month up to and including a given day, and a whole month. Each method opens its own
 * connection and runs one aggregate query. It returns zero through NVL when nothing matches, so
 * QueryFirstAsync always has a row to read.
 */
using Business.DTO;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Threading.Tasks;

namespace Business.Business.Billing
{
    public class BillingBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// ngayBaoCao must be dd/mm/yyyy. The range runs from midnight up to, but not including,
        /// the next midnight. With no matching rows the total is zero.
        /// </summary>
        public async Task<decimal> GetDoanhThuTheCaoNgay(string ngayBaoCao)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                string sql = @"SELECT NVL (SUM (so_tien), 0)
                              FROM lich_su_nap_tien_dai_ly
                             WHERE     code = '00'
                                   AND ngay_nap >= TO_DATE ( :ngayBaoCao, 'dd/mm/yyyy')
                                   AND ngay_nap < TO_DATE ( :ngayBaoCao, 'dd/mm/yyyy') + 1";
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("ngayBaoCao", ngayBaoCao);
                var result = await connection.QueryFirstAsync<decimal>(sql, parameters);
                connection.Close();

                return result;
            }
        }

        /// <summary>
        /// Sums from the first day of ngayBaoCao's month through the end of ngayBaoCao itself,
        /// using the same exclusive next-midnight bound as the daily total. ngayBaoCao must be
        /// dd/mm/yyyy.
        /// </summary>
        public async Task<decimal> GetDoanhThuTheCaoNgayLuyKe(string ngayBaoCao)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                string sql = @"SELECT NVL (SUM (so_tien), 0)
                                  FROM lich_su_nap_tien_dai_ly
                                 WHERE     code = '00'
                                       AND ngay_nap >= TO_DATE ( :thangBaoCao, 'dd/mm/yyyy')
                                       AND ngay_nap < TO_DATE ( :ngayBaoCao, 'dd/mm/yyyy') + 1";
                DynamicParameters parameters = new DynamicParameters();
                // The month start is built by replacing the first two characters with 01, which
                // relies on a two-digit day: 15/mm/yyyy becomes 01/mm/yyyy. A null string, or one
                // shorter than two characters, throws here.
                parameters.Add("thangBaoCao",$"01{ngayBaoCao.Substring(2)}");
                parameters.Add("ngayBaoCao", ngayBaoCao);
                var result = await connection.QueryFirstAsync<decimal>(sql, parameters);
                connection.Close();
                
                return result;
            }
        }

        /// <summary>
        /// thangBaoCao must be mm/yyyy, and the 01/ prefix turns it into the first day of that
        /// month. ADD_MONTHS gives the exclusive upper bound on the first day of the next month, so
        /// months of any length are covered whole.
        /// </summary>
        public async Task<decimal> GetDoanhThuTheCaoThang(string thangBaoCao)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                string sql = @"SELECT NVL (SUM (so_tien), 0)
                                  FROM lich_su_nap_tien_dai_ly
                                 WHERE     code = '00'
                                       AND ngay_nap >= TO_DATE ( :thangBaoCao, 'dd/mm/yyyy')
                                       AND ngay_nap < ADD_MONTHS(TO_DATE ( :thangBaoCao, 'dd/mm/yyyy'),1)";
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("thangBaoCao", $"01/{thangBaoCao}");
                var result = await connection.QueryFirstAsync<decimal>(sql, parameters);
                connection.Close();
                return result;
            }
        }


    }
}
