/*
 * Bulk-inserts a batch of COVID vaccination subjects into the Oracle table DOI_TUONG_2_COVID, then
 * writes one creation audit document per row to a MongoDB collection. Each incoming business
 * object is first mapped to a table record. All records then go into the database through one
 * Oracle array-bound INSERT inside a read-committed transaction, where each named parameter
 * carries an array holding one value per record. The transaction is committed only when the
 * affected-row count equals the record count. The audit documents are written only after that
 * commit, outside the transaction, and the caller gets the mapped records on success or an empty
 * list otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using Model.TCMR;
using DAL;

using System.Data;
using Oracle.ManagedDataAccess.Client;
using Business.CommonBusiness;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Formatting;
using Business.CommonBusiness.NiisBO;
using DoiTuongCovidBO = Business.CommonBusiness.NiisBO.DoiTuongCovidBO;
using MongoDB.Driver;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Takes the incoming subjects and the login name of the user creating them. It returns the
        /// mapped records that were inserted, or a new empty list after a rollback. An empty input
        /// also yields an empty list, so the return value alone does not tell an empty batch from a
        /// failed one. Exceptions other than DataException and DbException leave the method
        /// uncaught, including those from mapping or from the audit write.
        /// </summary>
        public List<DOI_TUONG_2_COVID> SaveDsDoiTiemCovidApi(List<DoiTuongCovidBO> lstDoiTuongBO, string userName)
        {
            // Set to true only on the commit path, and it decides at the end whether the mapped
            // list or an empty list is returned.
            bool flag = false;
            // Looked up once for the whole batch. The same user object is passed into every
            // mapping call and later supplies Username and TenCoSo for every audit document.
            var userInfo = GetBusiness<DmNguoidungBusiness>().GetUserInfoNew(userName);
            // If the configuration has no "DapperContext" entry, the ConnectionStrings indexer
            // returns null and reading ConnectionString throws before any insert is attempted.
            string connectionString = ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString;

            var tdBus = new CosotiemchungBusiness(context);

            // Holds the mapped records in input order. This one list feeds every parameter array,
            // the row-count check, the audit loop and the return value, so element k of every
            // parameter array describes the same record.
            List<DOI_TUONG_2_COVID> lstDoiTuongOracle = new List<DOI_TUONG_2_COVID>();
            for (int i = 0; i < lstDoiTuongBO.Count; i++)
            {
                // Mapping runs before the connection is opened, so an exception thrown while
                // mapping stops the method without touching the database.
                DOI_TUONG_2_COVID doiTuongOracle = DtCovidBo_MapTo_Dt2Covid(lstDoiTuongBO[i], userInfo);
                lstDoiTuongOracle.Add(doiTuongOracle);
            }
            // The nested using blocks dispose the transaction, command and connection even when an
            // uncaught exception leaves the method.
            using (var conn = new OracleConnection(connectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // The rows of the batch become visible to other sessions only at the commit
                    // below, or never if the transaction is rolled back.
                    using (var transaction = conn.BeginTransaction(IsolationLevel.ReadCommitted))
                    {
                        // Assign transaction object for a pending local transaction
                        cmd.Transaction = transaction;
                        try
                        {
                            // Stays 0 when there are no records, so the comparison below becomes 0
                            // == 0. An empty batch therefore commits an empty transaction and
                            // returns the empty mapped list.
                            int count = 0;
                            if (lstDoiTuongOracle != null && lstDoiTuongOracle.Count > 0)
                            {
                                // The statement names 31 columns, each with a :NAME placeholder,
                                // and 31 parameters with exactly those names are added below. The
                                // interpolated string contains no braces, so the SQL text is fixed
                                // and every value travels only as a bind parameter.
                                string sql = $@"insert into DOI_TUONG_2_COVID (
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
                                        quoc_gia_id,
                                        portal_id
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
                                    :QUOC_GIA_ID,
                                    :PORTAL_ID
                                    )								
                                    ";
                                cmd.CommandText = sql;
                                cmd.CommandType = CommandType.Text;
                                // Parameters are added in a different order from the placeholders:
                                // HO_TEN is added first and MA_DOI_TUONG fourth, while the SQL
                                // lists MA_DOI_TUONG first. Binding by name is what pairs each
                                // array with its column. With positional binding the arrays would
                                // land in the wrong columns.
                                cmd.BindByName = true;
                                // Array binding runs the single INSERT once per array element. For
                                // example, with 3 records ArrayBindCount is 3, each parameter's
                                // Value is an array of 3 values, and row k is built from element k
                                // of every array. Every array must have exactly this length, which
                                // holds because all of them are projected from the same list.
                                cmd.ArrayBindCount = lstDoiTuongOracle.Count;

                                // Each Value is an array projected from the mapped list in list
                                // order. The OracleDbType tells the driver how to convert each
                                // element; NVarchar2 sends the text in the national character set.
                                OracleParameter hoTenPara = new OracleParameter("HO_TEN", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = false,
                                    Value = lstDoiTuongOracle.Select(c => c.HO_TEN).ToArray()
                                };
                                cmd.Parameters.Add(hoTenPara);

                                OracleParameter hoTenEnPara = new OracleParameter("HO_TEN_EN", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.HO_TEN_EN).ToArray()
                                };
                                cmd.Parameters.Add(hoTenEnPara);

                                // Oracle DATE stores date and time down to whole seconds, so any
                                // fractional seconds in these values are not kept.
                                OracleParameter ngaySinhPara = new OracleParameter("NGAY_SINH", OracleDbType.Date, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.NGAY_SINH).ToArray()
                                };

                                cmd.Parameters.Add(ngaySinhPara);

                                // Bound as text here. After the commit, the same values are
                                // converted to decimal for the audit ROW_ID.
                                OracleParameter maDoiTuongPara = new OracleParameter("MA_DOI_TUONG", OracleDbType.Varchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.MA_DOI_TUONG).ToArray()
                                };

                                cmd.Parameters.Add(maDoiTuongPara);

                                OracleParameter soDienThoaiPara = new OracleParameter("SO_DIEN_THOAI", OracleDbType.Varchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.SO_DIEN_THOAI).ToArray()
                                };

                                cmd.Parameters.Add(soDienThoaiPara);

                                OracleParameter maDinhDanhPara = new OracleParameter("MA_DINH_DANH", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.MA_DINH_DANH).ToArray()
                                };

                                cmd.Parameters.Add(maDinhDanhPara);

                                // DAN_TOC_ID, GIOI_TINH and IS_ACTIVE are bound as Int16, so their
                                // values must fit in -32768 to 32767. The location ids use Int32,
                                // and the registration ids use Decimal.
                                OracleParameter danTocIdPara = new OracleParameter("DAN_TOC_ID", OracleDbType.Int16, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.DAN_TOC_ID).ToArray()
                                };

                                cmd.Parameters.Add(danTocIdPara);

                                // TINH_ID, HUYEN_ID, XA_ID and HO_TEN are the only parameters
                                // marked IsNullable = false; all the others are marked nullable.
                                OracleParameter tinhIdPara = new OracleParameter("TINH_ID", OracleDbType.Int32, ParameterDirection.Input)
                                {
                                    IsNullable = false,
                                    Value = lstDoiTuongOracle.Select(c => c.TINH_ID).ToArray()
                                };

                                cmd.Parameters.Add(tinhIdPara);

                                OracleParameter huyenIdPara = new OracleParameter("HUYEN_ID", OracleDbType.Int32, ParameterDirection.Input)
                                {
                                    IsNullable = false,
                                    Value = lstDoiTuongOracle.Select(c => c.HUYEN_ID).ToArray()
                                };
                                cmd.Parameters.Add(huyenIdPara);

                                OracleParameter xaIdPara = new OracleParameter("XA_ID", OracleDbType.Int32, ParameterDirection.Input)
                                {
                                    IsNullable = false,
                                    Value = lstDoiTuongOracle.Select(c => c.XA_ID).ToArray()
                                };
                                cmd.Parameters.Add(xaIdPara);

                                OracleParameter diaChiPara = new OracleParameter("DIA_CHI", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.DIA_CHI).ToArray()
                                };

                                cmd.Parameters.Add(diaChiPara);

                                OracleParameter tinhDangKyIdPara = new OracleParameter("TINH_DANG_KY_ID", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.TINH_DANG_KY_ID).ToArray()
                                };

                                cmd.Parameters.Add(tinhDangKyIdPara);

                                OracleParameter huyenDangKyIdPara = new OracleParameter("HUYEN_DANG_KY_ID", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.HUYEN_DANG_KY_ID).ToArray()
                                };

                                cmd.Parameters.Add(huyenDangKyIdPara);

                                OracleParameter xaDangKyIdPara = new OracleParameter("XA_DANG_KY_ID", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.XA_DANG_KY_ID).ToArray()
                                };

                                cmd.Parameters.Add(xaDangKyIdPara);
                                OracleParameter diaChiDangKyPara = new OracleParameter("DIA_CHI_DANG_KY", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.DIA_CHI_DANG_KY).ToArray()
                                };

                                cmd.Parameters.Add(diaChiDangKyPara);
                                OracleParameter maDDYteParam = new OracleParameter("MA_DD_YTE", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.MA_DD_YTE).ToArray()
                                };
                                cmd.Parameters.Add(maDDYteParam);

                                OracleParameter coSoIdParam = new OracleParameter("CO_SO_ID", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.CO_SO_ID).ToArray()
                                };
                                cmd.Parameters.Add(coSoIdParam);

                                OracleParameter ghiChuParam = new OracleParameter("GHI_CHU", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.GHI_CHU).ToArray()
                                };
                                cmd.Parameters.Add(ghiChuParam);

                                OracleParameter gioiTinhParam = new OracleParameter("GIOI_TINH", OracleDbType.Int16, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.GIOI_TINH).ToArray()
                                };
                                cmd.Parameters.Add(gioiTinhParam);

                                OracleParameter isActiveParam = new OracleParameter("IS_ACTIVE", OracleDbType.Int16, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.IS_ACTIVE).ToArray()
                                };
                                cmd.Parameters.Add(isActiveParam);
                                // The creation date and creator are taken from the mapped records
                                // rather than from the database clock, so they hold whatever
                                // values the mapping set.
                                OracleParameter ngayTaoParam = new OracleParameter("NGAY_TAO", OracleDbType.Date, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.NGAY_TAO).ToArray()
                                };
                                cmd.Parameters.Add(ngayTaoParam);
                                OracleParameter nguoiTaoParam = new OracleParameter("NGUOI_TAO", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.NGUOI_TAO).ToArray()
                                };
                                cmd.Parameters.Add(nguoiTaoParam);

                                OracleParameter maCoSoDuyetParam = new OracleParameter("MA_COSO_DUYET", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.MA_COSO_DUYET).ToArray()
                                };
                                cmd.Parameters.Add(maCoSoDuyetParam);

                                OracleParameter theBhytParam = new OracleParameter("THE_BHYT", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.THE_BHYT).ToArray()
                                };
                                cmd.Parameters.Add(theBhytParam);


                                OracleParameter ngheNghiepParam = new OracleParameter("NGHE_NGHIEP", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.NGHE_NGHIEP).ToArray()
                                };
                                cmd.Parameters.Add(ngheNghiepParam);

                                OracleParameter noiCongTacParam = new OracleParameter("NOI_CONG_TAC", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.NOI_CONG_TAC).ToArray()
                                };
                                cmd.Parameters.Add(noiCongTacParam);

                                OracleParameter noiQuanLyParam = new OracleParameter("NOI_QUAN_LY", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.NOI_QUAN_LY).ToArray()
                                };
                                cmd.Parameters.Add(noiQuanLyParam);


                                OracleParameter dtTCovidParam = new OracleParameter("DT_T_COVID", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.DT_T_COVID).ToArray()
                                };
                                cmd.Parameters.Add(dtTCovidParam);

                                OracleParameter emailParam = new OracleParameter("EMAIL", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.EMAIL).ToArray()
                                };
                                cmd.Parameters.Add(emailParam);

                                OracleParameter quocGiaIdParam = new OracleParameter("QUOC_GIA_ID", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.QUOC_GIA_ID).ToArray()
                                };
                                cmd.Parameters.Add(quocGiaIdParam);

                                // PORTAL_ID is the last of the 31 parameters. A column added to
                                // the SQL needs a parameter of the same name here, with an array
                                // of the same length.
                                OracleParameter portalIdParam = new OracleParameter("PORTAL_ID", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuongOracle.Select(c => c.PORTAL_ID).ToArray()
                                };
                                cmd.Parameters.Add(portalIdParam);

                                // A single round trip inserts the whole array. The returned value
                                // is the total number of rows affected across all elements.
                                count = cmd.ExecuteNonQuery();
                            }
                            // The transaction is committed only when every record produced a row.
                            // For example, 3 records with 3 affected rows commit, while any other
                            // count rolls back all 3.
                            if (count == lstDoiTuongOracle.Count)
                            {
                                transaction.Commit();
                                // Closing right after the commit releases the Oracle connection
                                // before the audit documents are built and written. The enclosing
                                // using blocks then dispose objects that are already closed.
                                conn.Close();
                                var lsAudit = new List<DATA_AUDIT>();
                                // A new repository is created on each call, and the audit
                                // documents go to its Collection.
                                var auditRepository = new MongoDbRepository<DATA_AUDIT>();

                                foreach (var item in lstDoiTuongOracle)
                                {
                                    // ROW_ID requires MA_DOI_TUONG to convert to a decimal; a
                                    // value that does not parse throws here, after the commit, so
                                    // the rows stay in the table without audit documents.
                                    // CHANGED_DATE is local time read separately for each item, so
                                    // times within one batch can differ slightly.
                                    var audit = new DATA_AUDIT()
                                    {
                                        ROW_ID = Convert.ToDecimal(item.MA_DOI_TUONG),
                                        CHANGED_BY_USER = userInfo.Username,
                                        CHANGED_BY_ORG = userInfo.TenCoSo,
                                        CHANGED_COLUMN = "Toàn bộ",
                                        CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ",
                                        CHANGED_DATE = DateTime.Now,
                                        CHANGED_TABLE = "DOI_TUONG_2_COVID",
                                        OLD_VALUE = "",
                                        NEW_VALUE = "Tạo mới"
                                    };
                                    // Builds one audit document per inserted record. Every
                                    // document in the batch has the same user, facility name and
                                    // fixed column, table and value texts.
                                    lsAudit.Add(audit);
                                }
                                // The audit write is a separate call to the document store,
                                // outside the Oracle transaction, and gets one document per
                                // inserted record. With an empty input, count and list size are
                                // both 0 and the call is skipped, because InsertMany rejects an
                                // empty list.
                                if (lsAudit.Count > 0)
                                {
                                    auditRepository.Collection.InsertMany(lsAudit);
                                }
                                // Set only after the audit write returns. If the audit write
                                // throws, that exception is not one the catch below handles, so it
                                // leaves the method while the Oracle rows stay committed.
                                flag = true;

                            }
                            else
                            {
                                // Reached when the affected-row count differs from the record
                                // count. None of the batch is kept, no audit is written, and the
                                // method returns an empty list.
                                transaction.Rollback();
                                flag = false;
                                conn.Close();
                            }
                        }
                        catch (Exception ex) when (ex is DataException || ex is System.Data.Common.DbException)
                        {

                            // Only DataException and DbException are handled here, and
                            // OracleException derives from DbException. The rollback undoes the
                            // whole batch, so an error on any one row leaves none of the rows
                            // inserted.
                            transaction.Rollback();
                            flag = false;
                            // The full exception text, including its stack trace, goes to the log,
                            // while the caller only receives the empty list.
                            log.ErrorFormat($"Có lỗi xảy ra. Chi tiết: {ex}");
                            conn.Close();
                        }
                    }
                }
            }

            // flag is true only when the commit succeeded and the audit write returned.
            if (flag)
            {
                // Returns the same mapped objects that were built before the insert. No values are
                // read back from the database into them.
                return lstDoiTuongOracle;
            }
            // Both the rollback paths end here with a new empty list rather than null.
            return new List<DOI_TUONG_2_COVID>();
        }

    }
}
