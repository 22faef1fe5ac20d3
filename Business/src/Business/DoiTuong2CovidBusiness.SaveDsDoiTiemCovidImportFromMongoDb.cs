/*
 * Inserts a list of DOI_TUONG_2_COVID records into the Oracle table of the same name in a single
 * round trip, using ODP.NET array binding inside one read-committed transaction. Each column's
 * values are projected from the list into an array and attached to a named parameter, and
 * ArrayBindCount makes the driver run the one INSERT statement once per list element. The
 * transaction commits only when the affected-row count returned by the driver equals the list
 * length. Otherwise, or when a data or database exception is raised, it rolls back, writes the
 * message to the class's log and returns false.
 */
using DAL;
using Dapper;
using Model;
using Model.TCMR;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Returns true only when the affected-row count equals the list length and the transaction
        /// is committed. For an empty list no statement runs, effectedRow stays 0, and 0 equals
        /// Count, so an empty transaction is committed and the result is true. Callers cannot tell
        /// from the result how many rows were written, because a mismatch rolls back the whole
        /// batch.
        /// </summary>
        public async Task<bool> SaveDsDoiTiemCovidImportFromMongoDb(List<DOI_TUONG_2_COVID> lstDoiTuong)
        {
            // Starts false and becomes true only on the commit path. Both the rollback branch and
            // the catch block leave it false.
            bool isSuccess = false;
            // Reads the "DapperContext" entry from the application configuration. The indexer
            // returns null for an unknown name, so that entry must exist or the ConnectionString
            // access throws before any connection is made.
            var connString = ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString;
            using (var conn = new OracleConnection(connString))
            {
                // The connection must be open before BeginTransaction below can be called on it.
                conn.Open();
                using (OracleCommand cmd = conn.CreateCommand())
                {
                    // Every array-bound row runs inside this single transaction. A later Commit or
                    // Rollback therefore applies to the whole batch at once, never to part of it.
                    using (OracleTransaction oraTrans = conn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                    {
                        // Binding the transaction to the command makes the insert part of
                        // oraTrans. The commit or rollback decision made after execution then
                        // covers these rows.
                        cmd.Transaction = oraTrans;
                        try
                        {                            
                            // Holds the total affected-row count reported by the driver. It stays
                            // 0 when the list is empty and the insert block is skipped.
                            var effectedRow = 0;
                            if (lstDoiTuong != null && lstDoiTuong.Count > 0)
                            {                                                          
                                // Each :NAME placeholder must have a parameter with the same name
                                // added below. The parameters are added in a different order from
                                // the placeholders (HO_TEN first, MA_DOI_TUONG fourth), which only
                                // works because BindByName is set.
                                var sql = @"insert into DOI_TUONG_2_COVID (
                                        ma_doi_tuong,
                                        ho_ten,
                                        ngay_sinh,
                                        gioi_tinh,
                                        dia_chi,
                                        xa_id,
                                        huyen_id,
                                        tinh_id,
                                        co_so_id,
                                        dan_toc_id,
                                        so_dien_thoai,
                                        ma_dinh_danh,
                                        ngay_tao,
                                        nguoi_tao,
                                        tinh_dang_ky_id,
                                        huyen_dang_ky_id,
                                        xa_dang_ky_id,
                                        is_active,
                                        ho_ten_en,
                                        dia_chi_dang_ky,
                                        ghi_chu,
                                        dt_t_covid,
                                        the_bhyt,
                                        ma_dd_yte,
                                        ma_coso_duyet,
                                        nghe_nghiep,
                                        noi_cong_tac,
                                        noi_quan_ly,
                                        email,
                                        quoc_gia_id
                                    ) values 
                                    (
                                    :MA_DOI_TUONG,
                                    :HO_TEN,
                                    :NGAY_SINH,
                                    :GIOI_TINH,
                                    :DIA_CHI,
                                    :XA_ID,
                                    :HUYEN_ID,
                                    :TINH_ID,
                                    :CO_SO_ID,
                                    :DAN_TOC_ID,
                                    :SO_DIEN_THOAI,
                                    :MA_DINH_DANH,
                                    :NGAY_TAO,
                                    :NGUOI_TAO,
                                    :TINH_DANG_KY_ID,
                                    :HUYEN_DANG_KY_ID,
                                    :XA_DANG_KY_ID,
                                    :IS_ACTIVE,
                                    :HO_TEN_EN,
                                    :DIA_CHI_DANG_KY,
                                    :GHI_CHU,
                                    :DT_T_COVID,
                                    :THE_BHYT,
                                    :MA_DD_YTE,
                                    :MA_COSO_DUYET,
                                    :NGHE_NGHIEP,
                                    :NOI_CONG_TAC,
                                    :NOI_QUAN_LY,
                                    :EMAIL,
                                    :QUOC_GIA_ID
                                    )								
                                    ";
                                cmd.CommandText = sql;
                                cmd.CommandType = System.Data.CommandType.Text;
                                // Without name binding Oracle binds parameters by position. The
                                // HO_TEN array, added first, would then fill the first
                                // placeholder, :MA_DOI_TUONG, and every column would be shifted.
                                cmd.BindByName = true;
                                // Turns the single statement into a batch. With 500 elements,
                                // every parameter Value must be an array of 500 entries, and
                                // execution i takes entry i from each array. The arrays all come
                                // from the same list through Select, so their lengths always match
                                // this count.
                                cmd.ArrayBindCount = lstDoiTuong.Count;
                                OracleParameter hoTenParameter = new OracleParameter("HO_TEN", OracleDbType.NVarchar2, System.Data.ParameterDirection.Input);
                                // HO_TEN and the three area IDs (TINH_ID, HUYEN_ID, XA_ID) are the
                                // only parameters flagged non-nullable. Every other parameter is
                                // flagged nullable.
                                hoTenParameter.IsNullable = false;                      
                                // Select keeps list order, so index i of this array and of every
                                // other parameter array describes the same element. The whole row
                                // is assembled from the same position across all the arrays.
                                hoTenParameter.Value = lstDoiTuong.Select(c => c.HO_TEN).ToArray();
                                cmd.Parameters.Add(hoTenParameter);

                                OracleParameter hoTenEnParameter = new OracleParameter("HO_TEN_EN", OracleDbType.NVarchar2, System.Data.ParameterDirection.Input);
                                hoTenEnParameter.IsNullable = true;                               
                                hoTenEnParameter.Value = lstDoiTuong.Select(c => c.HO_TEN_EN).ToArray();
                                cmd.Parameters.Add(hoTenEnParameter);

                                // Passed as Oracle DATE. Each element's NGAY_SINH becomes one
                                // entry of the date array.
                                OracleParameter ngaySinhParameter = new OracleParameter("NGAY_SINH", OracleDbType.Date, System.Data.ParameterDirection.Input);
                                ngaySinhParameter.IsNullable = true;                              
                                ngaySinhParameter.Value = lstDoiTuong.Select(c => c.NGAY_SINH).ToArray();
                                cmd.Parameters.Add(ngaySinhParameter);

                                // MA_DOI_TUONG is taken from each element as given. It is not
                                // generated here, so the caller must supply it.
                                OracleParameter maDtParameter = new OracleParameter("MA_DOI_TUONG", OracleDbType.Varchar2, System.Data.ParameterDirection.Input);
                                maDtParameter.IsNullable = true;                             
                                maDtParameter.Value = lstDoiTuong.Select(c => c.MA_DOI_TUONG).ToArray();
                                cmd.Parameters.Add(maDtParameter);

                                OracleParameter soDienThoaiParameter = new OracleParameter("SO_DIEN_THOAI", OracleDbType.Varchar2, System.Data.ParameterDirection.Input);
                                soDienThoaiParameter.IsNullable = true;                              
                                soDienThoaiParameter.Value = lstDoiTuong.Select(c => c.SO_DIEN_THOAI).ToArray();
                                cmd.Parameters.Add(soDienThoaiParameter);

                                OracleParameter maDinhDanhParameter = new OracleParameter("MA_DINH_DANH", OracleDbType.NVarchar2, System.Data.ParameterDirection.Input);
                                maDinhDanhParameter.IsNullable = true;
                                maDinhDanhParameter.Value = lstDoiTuong.Select(c => c.MA_DINH_DANH).ToArray();
                                cmd.Parameters.Add(maDinhDanhParameter);

                                // DAN_TOC_ID, GIOI_TINH and IS_ACTIVE are bound as Int16. The
                                // other numeric columns use Int32 or Decimal.
                                OracleParameter danTocIdParameter = new OracleParameter("DAN_TOC_ID", OracleDbType.Int16, System.Data.ParameterDirection.Input);
                                danTocIdParameter.IsNullable = true;
                                danTocIdParameter.Value = lstDoiTuong.Select(c => c.DAN_TOC_ID).ToArray();
                                cmd.Parameters.Add(danTocIdParameter);

                                OracleParameter tinhIdParameter = new OracleParameter("TINH_ID", OracleDbType.Int32, System.Data.ParameterDirection.Input);
                                tinhIdParameter.IsNullable = false;                               
                                // The explicit cast produces an int[] to match the Int32 parameter
                                // type. The same pattern is repeated for HUYEN_ID and XA_ID.
                                tinhIdParameter.Value = lstDoiTuong.Select(c => (int)c.TINH_ID).ToArray();
                                cmd.Parameters.Add(tinhIdParameter);

                                OracleParameter huyenIdParameter = new OracleParameter("HUYEN_ID", OracleDbType.Int32, System.Data.ParameterDirection.Input);
                                huyenIdParameter.IsNullable = false;                               
                                huyenIdParameter.Value = lstDoiTuong.Select(c => (int)c.HUYEN_ID).ToArray();
                                cmd.Parameters.Add(huyenIdParameter);

                                OracleParameter xaIdParameter = new OracleParameter("XA_ID", OracleDbType.Int32, System.Data.ParameterDirection.Input);
                                xaIdParameter.IsNullable = false;                               
                                xaIdParameter.Value = lstDoiTuong.Select(c => (int)c.XA_ID).ToArray();
                                cmd.Parameters.Add(xaIdParameter);

                                OracleParameter diaChiParameter = new OracleParameter("DIA_CHI", OracleDbType.NVarchar2, System.Data.ParameterDirection.Input);
                                diaChiParameter.IsNullable = true;                               
                                diaChiParameter.Value = lstDoiTuong.Select(c => c.DIA_CHI).ToArray();
                                cmd.Parameters.Add(diaChiParameter);

                                // The registration-area IDs are bound as Decimal, and their values
                                // are passed from the elements without any cast.
                                OracleParameter maTinhDkParameter = new OracleParameter("TINH_DANG_KY_ID", OracleDbType.Decimal, System.Data.ParameterDirection.Input);
                                maTinhDkParameter.IsNullable = true;                               
                                maTinhDkParameter.Value = lstDoiTuong.Select(c => c.TINH_DANG_KY_ID).ToArray();
                                cmd.Parameters.Add(maTinhDkParameter);

                                OracleParameter maHuyenDkParameter = new OracleParameter("HUYEN_DANG_KY_ID", OracleDbType.Decimal, System.Data.ParameterDirection.Input);
                                maHuyenDkParameter.IsNullable = true;                                
                                maHuyenDkParameter.Value = lstDoiTuong.Select(c => c.HUYEN_DANG_KY_ID).ToArray();
                                cmd.Parameters.Add(maHuyenDkParameter);

                                OracleParameter maXaDkParameter = new OracleParameter("XA_DANG_KY_ID", OracleDbType.Decimal, System.Data.ParameterDirection.Input);
                                maXaDkParameter.IsNullable = true;                          
                                maXaDkParameter.Value = lstDoiTuong.Select(c => c.XA_DANG_KY_ID).ToArray();
                                cmd.Parameters.Add(maXaDkParameter);

                                OracleParameter diaChiDkParameter = new OracleParameter("DIA_CHI_DANG_KY", OracleDbType.NVarchar2, System.Data.ParameterDirection.Input);
                                diaChiDkParameter.IsNullable = true;                                
                                diaChiDkParameter.Value = lstDoiTuong.Select(c => c.DIA_CHI_DANG_KY).ToArray();
                                cmd.Parameters.Add(diaChiDkParameter);                               

                                OracleParameter maDdYteParameter = new OracleParameter("MA_DD_YTE", OracleDbType.NVarchar2, System.Data.ParameterDirection.Input);
                                maDdYteParameter.IsNullable = true;                                
                                maDdYteParameter.Value = lstDoiTuong.Select(c => c.MA_DD_YTE).ToArray();
                                cmd.Parameters.Add(maDdYteParameter);

                                // CO_SO_ID is bound as Decimal. It goes into co_so_id, while
                                // MA_COSO_DUYET is bound separately below as text.
                                OracleParameter maCoSoParameter = new OracleParameter("CO_SO_ID", OracleDbType.Decimal, System.Data.ParameterDirection.Input);
                                maCoSoParameter.IsNullable = true;                                
                                maCoSoParameter.Value = lstDoiTuong.Select(c => c.CO_SO_ID).ToArray();
                                cmd.Parameters.Add(maCoSoParameter);

                                OracleParameter ghiChuParameter = new OracleParameter("GHI_CHU", OracleDbType.NVarchar2, System.Data.ParameterDirection.Input);
                                ghiChuParameter.IsNullable = true;                              
                                ghiChuParameter.Value = lstDoiTuong.Select(c => c.GHI_CHU).ToArray();
                                cmd.Parameters.Add(ghiChuParameter);

                                OracleParameter gioiTinhParameter = new OracleParameter("GIOI_TINH", OracleDbType.Int16, System.Data.ParameterDirection.Input);
                                gioiTinhParameter.IsNullable = true;                               
                                gioiTinhParameter.Value = lstDoiTuong.Select(c => c.GIOI_TINH).ToArray();
                                cmd.Parameters.Add(gioiTinhParameter);

                                OracleParameter isActiveParameter = new OracleParameter("IS_ACTIVE", OracleDbType.Int16, System.Data.ParameterDirection.Input);
                                isActiveParameter.IsNullable = true;                             
                                isActiveParameter.Value = lstDoiTuong.Select(c => c.IS_ACTIVE).ToArray();
                                cmd.Parameters.Add(isActiveParameter);

                                // The creation date and creator are copied from each element. They
                                // are not set by this method, so the caller fills them before
                                // saving.
                                OracleParameter ngayTaoParameter = new OracleParameter("NGAY_TAO", OracleDbType.Date, System.Data.ParameterDirection.Input);
                                ngayTaoParameter.IsNullable = true;                               
                                ngayTaoParameter.Value = lstDoiTuong.Select(c => c.NGAY_TAO).ToArray();
                                cmd.Parameters.Add(ngayTaoParameter);

                                OracleParameter nguoiTaoParameter = new OracleParameter("NGUOI_TAO", OracleDbType.Decimal, System.Data.ParameterDirection.Input);
                                nguoiTaoParameter.IsNullable = true;                                
                                nguoiTaoParameter.Value = lstDoiTuong.Select(c => c.NGUOI_TAO).ToArray();
                                cmd.Parameters.Add(nguoiTaoParameter);

                                OracleParameter maCoSoDuyetParameter = new OracleParameter("MA_COSO_DUYET", OracleDbType.NVarchar2, System.Data.ParameterDirection.Input);
                                maCoSoDuyetParameter.IsNullable = true;                             
                                maCoSoDuyetParameter.Value = lstDoiTuong.Select(c => c.MA_COSO_DUYET).ToArray();
                                cmd.Parameters.Add(maCoSoDuyetParameter);

                                OracleParameter theBhytParameter = new OracleParameter("THE_BHYT", OracleDbType.NVarchar2, System.Data.ParameterDirection.Input);
                                theBhytParameter.IsNullable = true;                               
                                theBhytParameter.Value = lstDoiTuong.Select(c => c.THE_BHYT).ToArray();
                                cmd.Parameters.Add(theBhytParameter);

                                OracleParameter ngheNghiepParameter = new OracleParameter("NGHE_NGHIEP", OracleDbType.NVarchar2, System.Data.ParameterDirection.Input);
                                ngheNghiepParameter.IsNullable = true;                      
                                ngheNghiepParameter.Value = lstDoiTuong.Select(c => c.NGHE_NGHIEP).ToArray();
                                cmd.Parameters.Add(ngheNghiepParameter);

                                OracleParameter noiCongTacParameter = new OracleParameter("NOI_CONG_TAC", OracleDbType.NVarchar2, System.Data.ParameterDirection.Input);
                                noiCongTacParameter.IsNullable = true;  
                                noiCongTacParameter.Value = lstDoiTuong.Select(c => c.NOI_CONG_TAC).ToArray();
                                cmd.Parameters.Add(noiCongTacParameter);

                                // NOI_QUAN_LY, DT_T_COVID and QUOC_GIA_ID are also bound as
                                // Decimal and passed through uncast.
                                OracleParameter noiQuanLyParameter = new OracleParameter("NOI_QUAN_LY", OracleDbType.Decimal, System.Data.ParameterDirection.Input);
                                noiQuanLyParameter.IsNullable = true;                                
                                noiQuanLyParameter.Value = lstDoiTuong.Select(c => c.NOI_QUAN_LY).ToArray();
                                cmd.Parameters.Add(noiQuanLyParameter);

                                OracleParameter dtTCovidParameter = new OracleParameter("DT_T_COVID", OracleDbType.Decimal, System.Data.ParameterDirection.Input);
                                dtTCovidParameter.IsNullable = true;                                
                                dtTCovidParameter.Value = lstDoiTuong.Select(c => c.DT_T_COVID).ToArray();
                                cmd.Parameters.Add(dtTCovidParameter);  

                                OracleParameter emailParameter = new OracleParameter("EMAIL", OracleDbType.NVarchar2, System.Data.ParameterDirection.Input);
                                emailParameter.IsNullable = true;                               
                                emailParameter.Value = lstDoiTuong.Select(c => c.EMAIL).ToArray();
                                cmd.Parameters.Add(emailParameter);

                                OracleParameter quocGiaParameter = new OracleParameter("QUOC_GIA_ID", OracleDbType.Decimal, System.Data.ParameterDirection.Input);
                                quocGiaParameter.IsNullable = true;
                                quocGiaParameter.Value = lstDoiTuong.Select(c => c.QUOC_GIA_ID).ToArray();
                                cmd.Parameters.Add(quocGiaParameter);

                                // With array binding, the returned value is the total number of
                                // rows affected across all executions. For example, 500 elements
                                // that each insert one row return 500. A row that fails at the
                                // database raises an OracleException, which is a DbException, so
                                // control goes to the catch block rather than to the count check.
                                effectedRow = await cmd.ExecuteNonQueryAsync();                                                          
                            }

                            // Compares the reported total with the list length. For example, 500
                            // elements and 500 rows commits, while 500 elements and 499 rows rolls
                            // back all 499. For an empty list, 0 equals 0 and the empty
                            // transaction is committed.
                            if(effectedRow == lstDoiTuong.Count)
                            {
                                // Commit happens before Close, because closing the connection
                                // first would leave no open connection for the transaction to
                                // commit on.
                                oraTrans.Commit();
                                // Closes the connection early. The enclosing using block still
                                // disposes it afterwards.
                                conn.Close();
                                isSuccess = true;
                            }
                            else
                            {
                                // Discards every row inserted by the batch, so a partial count
                                // never leaves partial data behind.
                                oraTrans.Rollback();
                                isSuccess = false;
                                conn.Close();
                            }                            
                        }
                        catch (Exception ex) when (ex is System.Data.DataException || ex is System.Data.Common.DbException)
                        {
                            // The filter admits only DataException and DbException. Any other
                            // exception skips this rollback and logging, propagates to the caller,
                            // and the using blocks dispose the transaction, command and
                            // connection.
                            oraTrans.Rollback();
                            isSuccess = false;
                            // Only the exception message is logged. The stack trace and the number
                            // of rows that had been processed are not recorded.
                            log.ErrorFormat("Có lỗi xảy ra. Chi tiết: {0}", ex.Message);
                            conn.Close();
                        }
                    }
                }
            }

            // Returned after all using blocks have disposed the connection, command and
            // transaction. True means the whole list was committed, and false means nothing from
            // this call remains in the table.
            return isSuccess;
        }
    }
}
