/*
 * Writes rows into two Oracle log tables and reads rows back from LOG_TIN_NHAN by DOI_TUONG_ID.
 * The inserts run through the inherited context at once, while each read opens its own connection
 * from GetDbConnection and maps rows to LogTinNhanBO with Dapper. GetByDoiTuongId and
 * CountByDoiTuongId use the same filter, so the count gives the total behind the pages.
 */
using Business.CommonBusiness.DichVuTinNhan;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business.DichVuTinNhan
{
    public class LogTinNhanOrcBusiness : GenericBussiness<Object>
    {
        /// <summary>
        /// Inserts one log_tin_nhan row from the fields of logTinNhan; log_tin_nhan_id is not in
        /// the column list, so it is not supplied here.
        /// </summary>
        public void InsertOne(LogTinNhanBO logTinNhan)
        {
            var sql = @"INSERT INTO log_tin_nhan (
                                    doi_tuong_id,
                                    loai_tin_nhan,
                                    thoi_gian_gui,
                                    noi_dung,
                                    so_dien_thoai,
                                    dich_vu_dang_ky_id,
                                    mobile_network
                                ) VALUES (
                                    :doi_tuong_id,
                                    :loai_tin_nhan,
                                    :thoi_gian_gui,
                                    :noi_dung,
                                    :so_dien_thoai,
                                    :dich_vu_dang_ky_id,
                                    :mobile_network)";
            // Parameters are added in the same order as the placeholders, which keeps them matched
            // even if the provider binds by position; reorder both together.
            var p = new List<OracleParameter>();
            p.Add(new OracleParameter("doi_tuong_id", logTinNhan.DOI_TUONG_ID));
            p.Add(new OracleParameter("loai_tin_nhan", logTinNhan.LOAI_TIN_NHAN));
            p.Add(new OracleParameter("thoi_gian_gui", logTinNhan.THOI_GIAN_GUI));
            p.Add(new OracleParameter("noi_dung", logTinNhan.NOI_DUNG));
            p.Add(new OracleParameter("so_dien_thoai", logTinNhan.SO_DIEN_THOAI));
            p.Add(new OracleParameter("dich_vu_dang_ky_id", logTinNhan.DICH_VU_DANG_KY_ID));
            p.Add(new OracleParameter("mobile_network", logTinNhan.MOBILE_NETWORK));
            // ExecuteSqlCommand runs the statement immediately, not as part of a later
            // SaveChanges.
            this.context.Database.ExecuteSqlCommand(sql, p.ToArray());
        }

        /// <summary>
        /// Same columns and parameters as InsertOne, but the row goes to LOG_TIN_NHAN_NHACLICH, so
        /// a column change has to be made in both methods.
        /// </summary>
        public void InsertOneTinNhanNhacLich(LogTinNhanBO logTinNhan)
        {
            var sql = @"INSERT INTO LOG_TIN_NHAN_NHACLICH (
                                    doi_tuong_id,
                                    loai_tin_nhan,
                                    thoi_gian_gui,
                                    noi_dung,
                                    so_dien_thoai,
                                    dich_vu_dang_ky_id,
                                    mobile_network
                                ) VALUES (
                                    :doi_tuong_id,
                                    :loai_tin_nhan,
                                    :thoi_gian_gui,
                                    :noi_dung,
                                    :so_dien_thoai,
                                    :dich_vu_dang_ky_id,
                                    :mobile_network)";
            var p = new List<OracleParameter>();
            p.Add(new OracleParameter("doi_tuong_id", logTinNhan.DOI_TUONG_ID));
            p.Add(new OracleParameter("loai_tin_nhan", logTinNhan.LOAI_TIN_NHAN));
            p.Add(new OracleParameter("thoi_gian_gui", logTinNhan.THOI_GIAN_GUI));
            p.Add(new OracleParameter("noi_dung", logTinNhan.NOI_DUNG));
            p.Add(new OracleParameter("so_dien_thoai", logTinNhan.SO_DIEN_THOAI));
            p.Add(new OracleParameter("dich_vu_dang_ky_id", logTinNhan.DICH_VU_DANG_KY_ID));
            p.Add(new OracleParameter("mobile_network", logTinNhan.MOBILE_NETWORK));
            this.context.Database.ExecuteSqlCommand(sql, p.ToArray());
        }

        /// <summary>
        /// Returns the first row for this DOI_TUONG_ID and SO_DIEN_THOAI with LOAI_TIN_NHAN 0, or
        /// null when none matches; with no ORDER BY, which of several matches comes back is not
        /// fixed.
        /// </summary>
        public async Task<LogTinNhanBO> KiemTraTinNhanKichHoat(decimal DoiTuongId,string SoDienThoai)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string sql = "SElECT * FROM LOG_TIN_NHAN WHERE DOI_TUONG_ID = :doiTuongId and SO_DIEN_THOAI = :soDienThoai and LOAI_TIN_NHAN = :loaiTinNhan";
                var dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("doiTuongId", DoiTuongId);
                dynamicParameters.Add("soDienThoai", SoDienThoai);
                dynamicParameters.Add("loaiTinNhan", (short)0);
                LogTinNhanBO result = await connection.QueryFirstOrDefaultAsync<LogTinNhanBO>(sql, dynamicParameters);
                // The using block's Dispose closes the connection again and also covers the case
                // where the query throws.
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Returns every row for the DOI_TUONG_ID and SO_DIEN_THOAI pair in no set order, or an
        /// empty list.
        /// </summary>
        public async Task<List<LogTinNhanBO>> GetByDoiTuongAndSoDienThoai(decimal DoiTuongId,string SoDienThoai)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string sql = "SElECT * FROM LOG_TIN_NHAN WHERE DOI_TUONG_ID = :doiTuongId and SO_DIEN_THOAI = :soDienThoai";
                var dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("doiTuongId", DoiTuongId);
                dynamicParameters.Add("soDienThoai", SoDienThoai);
                IEnumerable<LogTinNhanBO> result = await connection.QueryAsync<LogTinNhanBO>(sql, dynamicParameters);
                connection.Close();
                return result.ToList();
            }
        }

        public async Task<List<LogTinNhanBO>> GetByDoiTuongId(decimal DoiTuongId,int PageNumber, int PageSize)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // SUBSTR from position 7 keeps the number from its seventh character on behind six
                // x's, so 0912345678 becomes xxxxxx5678; in the masks MM is month and MI is
                // minutes.
                string sql = @"SElECT log_tin_nhan_id, doi_tuong_id, loai_tin_nhan, thoi_gian_gui,
                                   To_char(thoi_gian_gui ,'dd/MM/yyyy') ngay_gui,  To_char(thoi_gian_gui ,'HH24:MI:SS') gio_gui,
                                 noi_dung, 'xxxxxx'|| SUBSTR(so_dien_thoai,7) so_dien_thoai, dich_vu_dang_ky_id,  mobile_network 
                                 FROM LOG_TIN_NHAN WHERE DOI_TUONG_ID = :doiTuongId ORDER BY THOI_GIAN_GUI DESC";
                var dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("doiTuongId", DoiTuongId);
                // All rows for the DOI_TUONG_ID are fetched here; paging happens below in memory,
                // not in SQL.
                IEnumerable<LogTinNhanBO> result = await connection.QueryAsync<LogTinNhanBO>(sql, dynamicParameters);
                connection.Close();
                // PageNumber is 1-based: page 3 of size 10 skips 20 and returns rows 21 to 30.
                // PageNumber 0 or less gives a negative skip, which Skip treats as zero, and
                // PageSize 0 gives an empty list.
                var resultPage = result.Skip(PageSize * (PageNumber - 1)).Take(PageSize);
                return resultPage.ToList();
            }
        }

        /// <summary>
        /// COUNT(*) always returns one row, so a DOI_TUONG_ID with no rows yields 0.
        /// </summary>
        public async Task<long> CountByDoiTuongId(decimal DoiTuongId)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string sql = @"SElECT count(*)
                                 FROM LOG_TIN_NHAN WHERE DOI_TUONG_ID = :doiTuongId";
                var dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("doiTuongId", DoiTuongId);
                var result = await connection.QueryFirstOrDefaultAsync<long>(sql, dynamicParameters);
                connection.Close();
                return result;
            }
        }
    }
}
